/*
 * Value-type wrapper over a Stream that reads and writes single bytes, 16-bit integers in big- or
 * little-endian order, and whole byte ranges. Two-byte values go through a small scratch array
 * created on first use. Reads fill it with FillBuffer, which loops until all bytes arrive and
 * throws EndOfStreamException when the stream ends early. Being a struct, a copy made before the
 * first two-byte call gets its own scratch array while sharing the stream.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Solvario
{
	public struct SlimBinaryStream
	{
		public Stream stream;

		private byte[] buffer;

		public SlimBinaryStream(Stream stream)
		{
			this.stream = stream;
			this.buffer = null;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Write(byte[] buffer, int offset, int count)
		{
			this.stream.Write(buffer, offset, count);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int ReadSome(byte[] buffer, int offset, int count)
		{
			return this.stream.Read(buffer, offset, count);
		}

		/// <summary>
		/// Loops because Stream.Read may return fewer bytes than asked. A zero return means the
		/// stream ended before count bytes arrived, and throws. A count of zero or less returns at
		/// once.
		/// </summary>
		public void ReadAll(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				var actual = this.stream.Read(buffer, offset, count);
				if (actual == count)
					return;
				if (actual <= 0)
					throw new EndOfStreamException();
				offset += actual;
				count -= actual;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Flush()
		{
			this.stream.Flush();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		void EnsureBuffer()
		{
			// Sixteen bytes, though the word methods here use only the first two.
			if (this.buffer == null)
				this.buffer = new byte[8 * 2];
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		void WriteBuffer(int size)
		{
			this.stream.Write(this.buffer, 0, size);
		}

		void FillBuffer(int size)
		{
			this.EnsureBuffer();
			var position = 0;
			do
			{
				// Reads into the part of the scratch array not yet filled, so position grows and
				// size shrinks until all requested bytes are in.
				var actual = this.stream.Read(this.buffer, position, size);
				if (actual == size)
					return;
				if (actual <= 0)
					throw new EndOfStreamException();
				position += actual;
				size -= actual;
			} while (size > 0);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public byte Byte()
		{
			var actual = this.stream.ReadByte();
			if (actual < 0)
				throw new EndOfStreamException();
			return (byte)actual;
		}

		/// <summary>
		/// Returns def at end of stream instead of throwing.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public byte OptionalByte(byte def = 0)
		{
			var actual = this.stream.ReadByte();
			if (actual >= 0)
				return (byte)actual;
			return def;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Byte(byte v)
		{
			this.stream.WriteByte(v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Byte(sbyte v)
		{
			this.stream.WriteByte((byte)v);
		}

		/// <summary>
		/// These overloads keep only the low 8 bits, so Byte(300) writes 44.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Byte(int v)
		{
			this.stream.WriteByte((byte)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Byte(uint v)
		{
			this.stream.WriteByte((byte)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Byte(short v)
		{
			this.stream.WriteByte((byte)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Byte(ushort v)
		{
			this.stream.WriteByte((byte)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Byte(long v)
		{
			this.stream.WriteByte((byte)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Byte(ulong v)
		{
			this.stream.WriteByte((byte)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Byte(bool v)
		{
			this.stream.WriteByte(v ? (byte)1 : (byte)0);
		}

		/// <summary>
		/// Conversion is left to the value's own ToByte. For the built-in numeric types this throws
		/// OverflowException outside 0–255 rather than truncating.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Byte(IConvertible v)
		{
			this.stream.WriteByte(v.ToByte(null));
		}

		public ushort BigWord()
		{
			this.FillBuffer(2);
			// Big-endian: bytes 0x12, 0x34 give 0x1234, while the Little methods give 0x3412 from
			// the same bytes.
			return (ushort)((this.buffer[0] << 8) | (this.buffer[1] << 0));
		}

		public short BigShort()
		{
			this.FillBuffer(2);
			// The cast reinterprets the 16 bits, so bytes 0xFF, 0xFE give -2.
			return (short)((this.buffer[0] << 8) | (this.buffer[1] << 0));
		}

		public ushort LittleWord()
		{
			this.FillBuffer(2);
			return (ushort)((this.buffer[0] << 0) | (this.buffer[1] << 8));
		}

		public short LittleShort()
		{
			this.FillBuffer(2);
			return (short)((this.buffer[0] << 0) | (this.buffer[1] << 8));
		}

		public void BigWord(ushort v)
		{
			this.EnsureBuffer();
			// Writes the high byte first; LittleWord writes the low byte first.
			this.buffer[0] = (byte)(v >> 8);
			this.buffer[1] = (byte)(v >> 0);
			this.WriteBuffer(2);
		}

		public void LittleWord(ushort v)
		{
			this.EnsureBuffer();
			this.buffer[0] = (byte)(v >> 0);
			this.buffer[1] = (byte)(v >> 8);
			this.WriteBuffer(2);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void BigShort(short v)
		{
			this.BigWord((ushort)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void LittleShort(short v)
		{
			this.LittleWord((ushort)v);
		}

		/// <summary>
		/// Wider arguments are cut to their low 16 bits: BigWord(0x12345) writes 0x23, 0x45, and
		/// BigShort(-2) writes 0xFF, 0xFE.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void BigWord(int v)
		{
			this.BigWord((ushort)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void BigShort(int v)
		{
			this.BigWord((ushort)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void LittleWord(int v)
		{
			this.LittleWord((ushort)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void LittleShort(int v)
		{
			this.LittleWord((ushort)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void BigWord(uint v)
		{
			this.BigWord((ushort)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void BigShort(uint v)
		{
			this.BigWord((ushort)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void LittleWord(uint v)
		{
			this.LittleWord((ushort)v);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void LittleShort(uint v)
		{
			this.LittleWord((ushort)v);
		}
	}
}
