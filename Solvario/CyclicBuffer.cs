/*
 * Fixed-capacity ring buffer that copies element ranges in and out, plus variants that make
 * readers, or both readers and writers, wait on AutoResetEvent signals. Running totals of elements
 * written and read give the fill level. Write advances only the write index and total, and Read
 * only the read index and total.
 */
namespace Solvario
{
	using System;
	using System.Threading;

	/// <summary>
	/// Synchronious cyclic buffer.
	/// </summary>
	public class CyclicBuffer : CyclicBuffer<byte>
	{
		public CyclicBuffer() : base() { }
	}

	public class CyclicBuffer<T>
	{
		/// <summary>
		/// These are running totals, not positions: writeCount minus readCount is the number of
		/// stored elements, and the capacity minus that is the free space.
		/// </summary>
		protected volatile int writeCount, readCount;
		protected volatile int writeIndex, readIndex;
		protected T[] buffer;

		public CyclicBuffer()
		{
			this.buffer = new T[2048];
		}

		public CyclicBuffer(int capacity)
		{
			this.buffer = new T[capacity];
		}

		public int Count => this.writeCount - this.readCount;

		public virtual int Write(T[] array, int index, int count)
		{
			var writeCount = this.writeCount;
			var freeCount = writeCount - this.readCount;
			freeCount = this.buffer.Length - freeCount;
			if (count > freeCount)
				count = freeCount;
			if (count > 0)
			{
				var index1 = this.writeIndex;
				var length1 = this.buffer.Length - index1;
				freeCount = count;
				// Example: with capacity 8, writeIndex 6 and count 5, two elements fill slots 6–7,
				// the other three go to slots 0–2, and writeIndex becomes 3. When count equals the
				// tail length exactly, the second copy is empty and the index wraps to 0.
				if (freeCount >= length1)
				{
					ARR.CopyTo(array, index, this.buffer, index1, length1);
					index += length1;
					index1 = 0;
					freeCount -= length1;
				}
				ARR.CopyTo(array, index, this.buffer, index1, freeCount);
				this.writeIndex = index1 + freeCount;
				this.writeCount = writeCount + count;
			}
			return count;
		}

		public virtual int Read(T[] array, int index, int count)
		{
			var readCount = this.readCount;
			var freeCount = this.writeCount - readCount;
			if (count > freeCount)
				count = freeCount;
			if (count > 0)
			{
				var index1 = this.readIndex;
				var length1 = this.buffer.Length - index1;
				freeCount = count;
				if (freeCount >= length1)
				{
					ARR.CopyTo(this.buffer, index1, array, index, length1);
					index += length1;
					index1 = 0;
					freeCount -= length1;
				}
				ARR.CopyTo(this.buffer, index1, array, index, freeCount);
				this.readIndex = index1 + freeCount;
				this.readCount = readCount + count;
			}
			return count;
		}

		public class ReaderBlocking : CyclicBuffer<T>
		{
			protected readonly AutoResetEvent sync = new AutoResetEvent(false);

			public ReaderBlocking() : base() { }
			public ReaderBlocking(int capacity) : base(capacity) { }

			public override int Write(T[] array, int index, int count)
			{
				count = base.Write(array, index, count);
				sync.Set();
				return count;
			}

			public override int Read(T[] array, int index, int count)
			{
				do
				{
					// Each write sets the event, and a read that got data sets it again so another
					// waiting reader can check what remains. A read that finds nothing goes back
					// to waiting while count is positive.
					sync.WaitOne();
					var res = base.Read(array, index, count);
					if (res > 0)
					{
						sync.Set();
						return res;
					}
				} while (count > 0);
				return count;
			}
		}

		public class FullBlocking : ReaderBlocking
		{
			protected readonly AutoResetEvent read = new AutoResetEvent(false);

			public FullBlocking() : base() { }
			public FullBlocking(int capacity) : base(capacity) { }

			public override int Write(T[] array, int index, int count)
			{
				var res = 0;
				for (; ; )
				{
					// Writes whatever fits, then waits for a read to free space and writes the
					// rest. It returns only after all count elements are stored.
					res += base.Write(array, index + res, count - res);
					if (res == count) return res;
					read.WaitOne();
				}
			}

			public override int Read(T[] array, int index, int count)
			{
				if ((count = base.Read(array, index, count)) > 0)
					read.Set();
				return count;
			}
		}
	}
}
