/*
 * Debug helpers and an in-memory log that keeps the latest formatted messages, with UTC timestamps
 * and kinds, in a fixed-size ring. Print formats the text outside the lock, then under a lock on
 * the ring stores the entry, wraps the write index and raises the stored count up to capacity,
 * while total counts every message. ToArray copies entries out oldest first, and its ref overload
 * uses total to return only the entries added since the caller's previous call. Defining TRACE
 * keeps the Trace.Assert calls here compiled in.
 */
#define TRACE

namespace Solvario
{
	using System.Text;
	using System;
	using System.Diagnostics;
	using System.Threading;
	using System.Globalization;

	public static class DBG
	{
		/// <summary>
		/// Conditional("DEBUG") drops these calls, including the evaluation of their arguments,
		/// from builds without DEBUG. Verify and Ensure lack it, so their argument expressions
		/// always run.
		/// </summary>
		[Conditional("DEBUG"), DebuggerHidden, DebuggerNonUserCode]
		[DebuggerStepThrough]
		public static void Assert(bool cond)
		{
		}
		[DebuggerHidden, DebuggerNonUserCode]
		[DebuggerStepThrough]
		public static void Verify(bool call)
		{
		}
		[DebuggerHidden, DebuggerNonUserCode]
		[DebuggerStepThrough]
		public static void Ensure(bool call)
		{
			Trace.Assert(call);
		}

		[Conditional("DEBUG"), DebuggerHidden, DebuggerNonUserCode]
		[DebuggerStepThrough]
		public static void Break() { Debugger.Break(); }
		[Conditional("DEBUG"), DebuggerHidden, DebuggerNonUserCode]
		[DebuggerStepThrough]
		public static void Break(bool cond) { if (cond) Debugger.Break(); }

		[Conditional("DEBUG"), DebuggerHidden, DebuggerNonUserCode]
		[DebuggerStepThrough]
		public static void Line(string msg)
		{
		}
		[Conditional("DEBUG"), DebuggerHidden, DebuggerNonUserCode]
		[DebuggerStepThrough]
		public static void Line(string msg, params object[] args)
		{
		}
	}

	public static class DebugLogExtensions
	{
		public static void Print(this IDebugLog self, object who, int kind, FormattableString fmt)
		{
			self.Print(who, kind, (StringWrapper)fmt.Format, fmt.GetArguments());
		}
	}

	public class DebugLogBuffer : BlockingQueue<Pair<int, string>>.AutoDispose, IDebugLog
	{
		protected Triplet<DateTime, int, string>[] buffer;
		protected int index;
		protected int count;
		protected int total;

		public DebugLogBuffer() : this(1024)
		{
		}

		public DebugLogBuffer(int capacity)
		{
			this.buffer = new Triplet<DateTime, int, string>[capacity];
		}

		/// <summary>
		/// Shared scratch builder. Format takes it out with Interlocked.Exchange so two threads
		/// never append to the same instance, and a thread that finds it taken allocates its own.
		/// </summary>
		protected static StringBuilder stringBuilder;

		protected string Format(string fmt, params object[] args)
		{
			// Without arguments the text is returned unchanged, so braces in it are not parsed.
			if (args != null && args.Length > 0)
			{
				var stb = Interlocked.Exchange(ref stringBuilder, null);
				if (stb == null)
					stb = new StringBuilder(fmt.Length + args.Length * 8);
				stb.AppendFormat(CultureInfo.InvariantCulture, fmt, args);
				fmt = stb.ToString();
				stb.Length = 0;
				stringBuilder = stb;
			}
			return fmt;
		}

		public void Print(object who, int kind, FormattableString fmt)
		{
			this.Print(who, kind, (StringWrapper)fmt.Format, fmt.GetArguments());
		}

		public virtual void Print(object who, int kind, StringWrapper fmt, params object[] args)
		{
			fmt = (StringWrapper)this.Format((string)fmt, args);
			lock (this.buffer)
			{
				this.buffer[this.index++] = new Triplet<DateTime, int, string>(DateTime.UtcNow, kind, (string)fmt);
				if (this.index >= this.buffer.Length)
					this.index = 0;
				if (this.count < this.buffer.Length)
					this.count++;
				this.total++;
			}
		}

		public Triplet<DateTime, int, string>[] ToArray()
		{
			lock (this.buffer)
			{
				if (this.count == 0)
					return TYPE<Triplet<DateTime, int, string>>.EmptyArray;
				var array = new Triplet<DateTime, int, string>[this.count];
				// This is the start of the oldest stored entry. Example: capacity 4 after six
				// prints gives index 2 and count 4, so the start is -2 + 4 = 2; slots 2–3 are
				// copied, then slots 0–1.
				var index = this.index - this.count;
				if (index < 0)
					index += this.buffer.Length;
				var length1 = this.buffer.Length - index;
				if (this.count <= length1)
				{
					ARR.CopyTo(this.buffer, index, array, 0, this.count);
				}
				else
				{
					ARR.CopyTo(this.buffer, index, array, 0, length1);
					ARR.CopyTo(this.buffer, 0, array, length1, this.count - length1);
				}
				return array;
			}
		}

		public int Total => this.total;

		public Triplet<DateTime, int, string>[] ToArray(ref int fromTotal)
		{
			lock (this.buffer)
			{
				// Counts the entries added since fromTotal, capped at what the ring still holds.
				// If fromTotal is ahead of total, as after Clear, the negative difference becomes
				// a large unsigned value and the whole ring is returned. Example: total 10,
				// fromTotal 7 and count 4 give the 3 newest entries, and fromTotal becomes 10.
				var count = (int)Math.Min((uint)(this.total - fromTotal), (uint)(this.count));
				if (count == 0)
					return TYPE<Triplet<DateTime, int, string>>.EmptyArray;
				var array = new Triplet<DateTime, int, string>[count];
				var index = this.index - count;
				if (index < 0)
					index += this.buffer.Length;
				var length1 = this.buffer.Length - index;
				if (count <= length1)
				{
					ARR.CopyTo(this.buffer, index, array, 0, count);
				}
				else
				{
					ARR.CopyTo(this.buffer, index, array, 0, length1);
					ARR.CopyTo(this.buffer, 0, array, length1, count - length1);
				}
				fromTotal = this.total;
				return array;
			}
		}

		public override void Clear()
		{
			lock (this.buffer)
			{
				base.Clear();
				this.index = 0;
				this.count = 0;
				this.total = 0;
			}
		}

		public class WithErrorLog : DebugLogBuffer
		{
			public readonly DebugLogBuffer ErrorLog;

			public WithErrorLog() : base()
			{
				this.ErrorLog = new DebugLogBuffer();
			}

			public WithErrorLog(int capacity) : base(capacity)
			{
				this.ErrorLog = new DebugLogBuffer(capacity);
			}

			public WithErrorLog(int capacity, int ecapacity) : base(capacity)
			{
				this.ErrorLog = new DebugLogBuffer(ecapacity);
			}

			public override void Print(object who, int kind, StringWrapper fmt, params object[] args)
			{
				// Error messages are formatted once and the result is passed on without arguments,
				// so neither log formats it again.
				if (kind == -1)
				{
					fmt = (StringWrapper)this.Format((string)fmt, args);
					this.ErrorLog.Print(who, kind, fmt);
					base.Print(who, kind, fmt);
				}
				else
					base.Print(who, kind, fmt, args);
			}
		}
	}
}
