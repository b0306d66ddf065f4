/*
 * Reads and writes binary values on Streams and byte arrays, in both little-endian and big-endian
 * order, and provides bounds-clipped block copy, fill, compare and move over raw memory. Stream
 * readers assemble each value byte by byte from a few single-byte primitives. `b` turns end of
 * stream into zero, and `rd` passes it to Throw.EndOfStream. Writers return the stream, or the
 * array, so calls can be chained. Array accessors check the offset first: an out-of-range read
 * returns 0, and an out-of-range write zeroes the in-range bytes instead of writing. The pointer
 * routines copy, zero, fill and compare in 16-byte blocks and then handle the remainder by its 8,
 * 4, 2 and 1 bits.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Solvario
{
	public static partial class ARR
	{
		/// <summary>
		/// A single zero-length instance that callers can share instead of allocating one each
		/// time.
		/// </summary>
		public static readonly byte[] EmptyByteArray = new byte[0];
		/// <summary>
		/// WriteZeros writes slices of this buffer, so it relies on the contents being zero;
		/// nothing in this class writes to it.
		/// </summary>
		static internal byte[] Zeros = new byte[256];

		#region Read/Write (FireStream)

		// 32-bit int
		public static uint   Uint (this Stream s) { return readu(s); }
		/// <summary>
		/// Lowercase and full-word names are little-endian. readu builds the value from four calls
		/// to `b`, so a stream that ends early fills the missing high bytes with zero instead of
		/// failing.
		/// </summary>
		public static uint   u    (this Stream s) { return readu(s); }
		public static int    Int  (this Stream s) { return (int)readu(s); }
		public static int    i    (this Stream s) { return (int)readu(s); }
		public static float  Float(this Stream s) { return readf(s); }
		public static float  f    (this Stream s) { return readf(s); }
		public static Stream Uint (this Stream s, uint  v) { writeu(s,v); return s; }
		/// <summary>
		/// The int is cast to uint, so the bits are kept unchanged: -1 is written as FF FF FF FF.
		/// </summary>
		public static Stream Int  (this Stream s, int   v) { writeu(s,(uint)v); return s; }
		public static Stream Float(this Stream s, float v) { writef(s,v); return s; }
		public static Stream u    (this Stream s, uint  v) { writeu(s,v); return s; }
		public static Stream i    (this Stream s, int   v) { writeu(s,(uint)v); return s; }
		public static Stream f    (this Stream s, float v) { writef(s,v); return s; }
		/// <summary>
		/// The argument type picks the width, so s.Write(5), with an int literal, writes four
		/// bytes; writing one byte needs a byte-typed argument.
		/// </summary>
		public static Stream Write(this Stream s, uint  v) { writeu(s, v); return s; }
		public static Stream Write(this Stream s, int   v) { writeu(s, (uint)v); return s; }
		public static Stream Write(this Stream s, float v) { writef(s, v); return s; }

		// 16-bit int
		public static ushort Ushort(this Stream s) { return readw(s); }
		/// <summary>
		/// The 16-bit readers go through readw, which also substitutes zero for bytes past the end
		/// of the stream.
		/// </summary>
		public static ushort Word  (this Stream s) { return readw(s); }
		public static ushort w     (this Stream s) { return readw(s); }
		/// <summary>
		/// These writers take an int and keep only its low 16 bits, so 70000 becomes 4464 (0x1170)
		/// and is written as 70 11.
		/// </summary>
		public static Stream Short (this Stream s, int   v) { writew(s, (ushort)v); return s; }
		public static Stream Ushort(this Stream s, int   v) { writew(s, (ushort)v); return s; }
		public static Stream Word  (this Stream s, int   v) { writew(s, (ushort)v); return s; }
		public static Stream w     (this Stream s, ushort v) { writew(s, v); return s; }
		public static Stream Write (this Stream s, ushort v) { writew(s, v); return s; }

		// 8-bit int
		public static byte   Byte (this Stream s) { int v = s.ReadByte(); if (v < 0) v = 0;	return (byte)v; }
		/// <summary>
		/// End of stream (ReadByte returning -1) is mapped to 0, so an exhausted stream cannot be
		/// told apart from a real zero byte.
		/// </summary>
		public static sbyte  Sbyte(this Stream s) { int v = s.ReadByte(); if (v < 0) v = 0;	return (sbyte)v; }
		public static byte   b    (this Stream s) { int v = s.ReadByte(); if (v < 0) v = 0;	return (byte)v; }
		public static sbyte  sb   (this Stream s) { int v = s.ReadByte(); if (v < 0) v = 0;	return (sbyte)v; }
		/// <summary>
		/// Returns `def` instead of zero when the stream is exhausted.
		/// </summary>
		public static byte   rd   (this Stream s, byte def) { int v = s.ReadByte(); if (v < 0) v = def; return (byte)v; }
		/// <summary>
		/// Hands end of stream to Throw.EndOfStream instead of substituting a value; rdu, rdw and
		/// rdW are built on this.
		/// </summary>
		public static byte   rd   (this Stream s) { int v = s.ReadByte(); if (v < 0) Throw.EndOfStream(); return (byte)v; }
		/// <summary>
		/// Only the low 8 bits are written, so 257 is written as 01.
		/// </summary>
		public static Stream Byte (this Stream s, int   v) { s.WriteByte((byte)v); return s; }
		public static Stream Sbyte(this Stream s, int   v) { s.WriteByte((byte)v); return s; }
		public static Stream b    (this Stream s, byte  v) { s.WriteByte(v);	return s; }
		public static Stream b    (this Stream s, sbyte v) { s.WriteByte((byte)v);	return s; }
		public static Stream Write(this Stream s, byte  v) { s.WriteByte(v);	return s; }
		public static Stream Write(this Stream s, sbyte v) { s.WriteByte((byte)v); return s; }

		// 64-bit int
		public static long   Long (this Stream s) { return readl(s); }
		/// <summary>
		/// Reads through readl: the low 32 bits come first, then the high 32. The unsigned variants
		/// reinterpret the same bits.
		/// </summary>
		public static ulong  Ulong(this Stream s) { return (ulong)readl(s); }
		public static long   l    (this Stream s) { return readl(s); }
		public static ulong  q    (this Stream s) { return (ulong)readl(s); }
		public static Stream Long (this Stream s, long  v) { writel(s, v); return s; }
		public static Stream Ulong(this Stream s, ulong v) { writel(s, (long)v); return s; }
		public static Stream l    (this Stream s, long  v) { writel(s, v); return s; }
		public static Stream q    (this Stream s, ulong v) { writel(s, (long)v); return s; }
		public static Stream Write(this Stream s, long  v) { writel(s, v); return s; }
		public static Stream Write(this Stream s, ulong v) { writel(s, (long)v); return s; }

		// 64-bit fp
		public static double Double(this Stream s) { return readd(s); }
		/// <summary>
		/// readd reinterprets the 64 bits read by readl, so no numeric conversion takes place.
		/// </summary>
		public static double d     (this Stream s) { return readd(s); }
		public static Stream Double(this Stream s, double v) { writed(s, v); return s; }
		public static Stream d     (this Stream s, double v) { writed(s, v); return s; }
		public static Stream Write(this Stream s, double v) { writed(s, v); return s; }

		// big-endian 32-bit int
		public static uint   U      (this Stream s) { return bigu(s); }
		/// <summary>
		/// The single-capital names are the big-endian counterparts, most significant byte first: U
		/// with 0x01020304 writes 01 02 03 04.
		/// </summary>
		public static int    I      (this Stream s) { return (int)bigu(s); }
		public static float  F      (this Stream s) { return bigf(s); }
		public static Stream U      (this Stream s, uint  v) { bigu(s, v); return s; }
		public static Stream I      (this Stream s, int   v) { bigu(s, (uint)v); return s; }
		public static Stream F      (this Stream s, float v) { bigf(s, v); return s; }

		// big-endian 16-bit int
		public static ushort W        (this Stream s) { return bigw(s); }
		/// <summary>
		/// Big-endian 16-bit: 0x1234 is written as 12 34.
		/// </summary>
		public static Stream W        (this Stream s, ushort v) { bigw(s, v); return s; }

		// big-endian 64-bit int
		public static long   L(this Stream s) { return bigl(s); }
		/// <summary>
		/// The 64-bit big-endian value is read as the high 32-bit half followed by the low half.
		/// </summary>
		public static ulong  Q(this Stream s) { return (ulong)bigl(s); }
		public static Stream L(this Stream s, long  v) { bigl(s, v); return s; }
		public static Stream Q(this Stream s, ulong v) { bigl(s, (long)v); return s; }

		// big-endian 64-bit fp
		public static double D(this Stream s) { return bigd(s); }
		public static Stream D(this Stream s, double v) { bigd(s, v); return s; }

		// big-endian only for array
		public static uint   U(this byte[] b, int i) { return bigu(b, i); }
		/// <summary>
		/// Big-endian array accessors. Reads at an offset that does not fit return 0, and writers
		/// return the array so calls can be chained.
		/// </summary>
		public static int    I(this byte[] b, int i) { return (int)bigu(b,i); }
		public static float  F(this byte[] b, int i) { return bigf(b,i); }
		public static ushort W(this byte[] b, int i) { return bigw(b,i); }
		/// <summary>
		/// These go through big8u, which returns 0 unless all eight bytes lie inside the array.
		/// </summary>
		public static long   L(this byte[] b, int i) { return (long)big8u(b,i); }
		public static ulong  Q(this byte[] b, int i) { return big8u(b,i); }
		public static double D(this byte[] b, int i) { return dcast(big8u(b,i)); }
		/// <summary>
		/// A writer whose range does not fit zeroes whatever part lies inside the array and does
		/// not store the value.
		/// </summary>
		public static byte[] U(this byte[] b, int i, uint   v) { bigu(b,i,v); return b; }
		public static byte[] I(this byte[] b, int i, int    v) { bigu(b,i,(uint)v); return b; }
		public static byte[] F(this byte[] b, int i, float  v) { bigf(b,i,v); return b; }
		public static byte[] W(this byte[] b, int i, ushort v) { bigw(b,i,v); return b; }
		/// <summary>
		/// big8u writes its two 32-bit halves with separate checks. With 6 bytes left, the high
		/// half is written and the last two bytes are zeroed.
		/// </summary>
		public static byte[] L(this byte[] b, int i, long   v) { big8u(b,i,(ulong)v); return b; }
		public static byte[] Q(this byte[] b, int i, ulong  v) { big8u(b,i,v); return b; }
		public static byte[] D(this byte[] b, int i, double v) { big8u(b,i,lcast(v)); return b; }

		// little-endian only for array
		public static uint   Uint  (this byte[] b, int i) { return getu(b,i); }
		/// <summary>
		/// Little-endian array accessors with the same out-of-range rules as the big-endian ones.
		/// </summary>
		public static int    Int   (this byte[] b, int i) { return (int)getu(b,i); }
		public static float  Float (this byte[] b, int i) { return getf(b,i); }
		public static ushort Word  (this byte[] b, int i) { return getw(b,i); }
		public static ushort Ushort(this byte[] b, int i) { return getw(b,i); }
		/// <summary>
		/// The 16 bits are reinterpreted as signed, so bytes FE FF read as -2.
		/// </summary>
		public static short  Short (this byte[] b, int i) { return (short)getw(b,i); }
		public static byte   Byte  (this byte[] b, int i) { return getb(b,i); }
		/// <summary>
		/// 0xFF reads as -1.
		/// </summary>
		public static sbyte  Sbyte (this byte[] b, int i) { return (sbyte)getb(b,i); }
		public static long   Long  (this byte[] b, int i) { return (long)get8u(b,i); }
		public static ulong  Ulong (this byte[] b, int i) { return get8u(b,i); }
		public static double Double(this byte[] b, int i) { return dcast(get8u(b,i)); }
		public static byte[] Uint  (this byte[] b, int i, uint   v) { setu(b,i,v); return b; }
		public static byte[] Int   (this byte[] b, int i, int    v) { setu(b,i,(uint)v); return b; }
		public static byte[] Float (this byte[] b, int i, float  v) { setf(b,i,v); return b; }
		/// <summary>
		/// The int is cut to its low 16 bits before it is stored.
		/// </summary>
		public static byte[] Word  (this byte[] b, int i, int    v) { setw(b,i,(ushort)v); return b; }
		public static byte[] Short (this byte[] b, int i, int    v) { setw(b,i,(ushort)v); return b; }
		/// <summary>
		/// setb skips an out-of-range index entirely, unlike the wider setters, which zero the
		/// bytes that fit.
		/// </summary>
		public static byte[] Byte  (this byte[] b, int i, int    v) { setb(b,i,(byte)v); return b; }
		public static byte[] Sbyte (this byte[] b, int i, int    v) { setb(b,i,(byte)v); return b; }
		public static byte[] Long  (this byte[] b, int i, long   v) { set8u(b,i,(ulong)v); return b; }
		/// <summary>
		/// Behaves the same as Ulong; this overload is chosen when a ulong is passed to Long.
		/// </summary>
		public static byte[] Long  (this byte[] b, int i, ulong  v) { set8u(b,i,v); return b; }
		public static byte[] Ulong (this byte[] b, int i, ulong  v) { set8u(b,i,v); return b; }
		public static byte[] Double(this byte[] b, int i, double v) { set8u(b,i,lcast(v)); return b; }

		// generic type
		public static byte        B    (this Stream s) { int v = s.ReadByte(); if (v < 0) v = 0; return (byte)v; }
		/// <summary>
		/// Each B overload writes one byte. The typed casts keep only the low 8 bits, so an int of
		/// 300 writes 44.
		/// </summary>
		public static Stream      B    (this Stream s, byte          v) { s.WriteByte(v);	return s; }
		public static Stream      B    (this Stream s, sbyte         v) { s.WriteByte((byte)v);	return s; }
		/// <summary>
		/// IConvertible.ToByte checks the range, so a long of 300 throws OverflowException instead
		/// of being truncated.
		/// </summary>
		public static Stream      B    (this Stream s, IConvertible  v) { s.WriteByte(v.ToByte(null));	return s; }
		public static Stream      B    (this Stream s, int           v) { s.WriteByte((byte)v); return s; }
		public static Stream      B    (this Stream s, uint          v) { s.WriteByte((byte)v); return s;}
		public static Stream      B    (this Stream s, short         v) { s.WriteByte((byte)v); return s; }
		public static Stream      B    (this Stream s, ushort        v) { s.WriteByte((byte)v); return s; }
		/// <summary>
		/// A bool is written as 1 or 0.
		/// </summary>
		public static Stream      B    (this Stream s, bool          v) { s.WriteByte(v ? (byte)1 : (byte)0);	return s; }
		/// <summary>
		/// These IConvertible overloads take types that have no exact overload. Their conversions
		/// check the range: u(s, -1L) throws OverflowException, while i(s, -1) writes FF FF FF FF.
		/// </summary>
		public static Stream      u    (this Stream s, IConvertible  v) { writeu(s,v.ToUInt32(null)); return s; }
		public static Stream      i    (this Stream s, IConvertible  v) { writeu(s,(uint)v.ToInt32(null)); return s; }
		public static Stream      f    (this Stream s, IConvertible  v) { writef(s,v.ToSingle(null)); return s; }
		public static Stream      w    (this Stream s, IConvertible  v) { writew(s,v.ToUInt16(null)); return s; }
		public static Stream      b    (this Stream s, IConvertible  v) { s.WriteByte(v.ToByte(null)); return s; }
		public static Stream      sb   (this Stream s, IConvertible  v) { s.WriteByte((byte)v.ToSByte(null)); return s; }
		public static Stream      l    (this Stream s, IConvertible  v) { writel(s,v.ToInt64(null)); return s; }
		/// <summary>
		/// The value is converted with ToUInt64 and then reinterpreted as long, so values above
		/// long.MaxValue keep their bit pattern.
		/// </summary>
		public static Stream      q    (this Stream s, IConvertible  v) { writel(s,(long)v.ToUInt64(null)); return s; }
		public static Stream      d    (this Stream s, IConvertible  v) { writed(s,v.ToDouble(null)); return s; }
		public static Stream      b    (this Stream s, int           v) { s.WriteByte((byte)v); return s; }
		public static Stream      b    (this Stream s, uint          v) { s.WriteByte((byte)v); return s; }
		public static Stream      b    (this Stream s, short         v) { s.WriteByte((byte)v); return s; }
		public static Stream      b    (this Stream s, ushort        v) { s.WriteByte((byte)v); return s; }
		public static Stream      b    (this Stream s, bool          v) { s.WriteByte(v ? (byte)1 : (byte)0);	return s; }
		/// <summary>
		/// int and uint are cut to their low 16 bits, matching the typed 16-bit writers.
		/// </summary>
		public static Stream		  w    (this Stream s, int           v) { writew(s, (ushort)v); return s; }
		public static Stream		  w    (this Stream s, uint          v) { writew(s, (ushort)v); return s; }

		/// <summary>
		/// Fills the whole array; the stream must supply arr.Length bytes.
		/// </summary>
		public static Stream ReadAll(this Stream s, byte[] arr) {
			return ReadAll(s, arr, 0, arr.Length); 
		}

		/// <summary>
		/// Loops until exactly n bytes are stored in arr[i..i+n), because a single Read may return
		/// fewer bytes than requested. If n is zero or less, nothing is read.
		/// </summary>
		public static Stream ReadAll(this Stream s, byte[] arr, int i, int n) {
			while (n > 0) {
				int r = s.Read(arr, i, n);
				if (r <= 0) { // flaky very rarely r==0
					if (r < 0) Throw.EndOfStream();
					// A zero returned by Read is checked with one ReadByte. A result of -1
					// confirms end of stream; otherwise the byte is stored and counted, so a
					// spurious zero does not end the loop.
					int v = s.ReadByte();  if (v < 0) Throw.EndOfStream();
					arr[i] = (byte)v;
					r = 1;
				}
				i += r;
				n -= r;
			}
			return s;
		}

		// skip bytes
		public static Stream skip(this Stream s, int sz) {
			// On a seekable stream this seeks relative to the current position, so a negative sz
			// moves backwards. On other streams it reads and discards sz bytes without noticing
			// end of stream, and a negative sz reads nothing.
			if (s.CanSeek) {
				s.Seek(sz, SeekOrigin.Current);
			} else {
				while (sz-- > 0) {
					s.ReadByte();
				}
			}
			return s;
		}

		// pad bytes
		public static Stream align(this Stream s, int sz ) {
			// Pads with zero bytes up to the next multiple of sz, which must be a power of two.
			// For example, Position 13 and sz 8 gives -13 & 7 = 3 bytes written, which reaches 16.
			for (sz = (int)(-s.Position & (sz-1)); sz-- > 0; )
				s.WriteByte(0);
			return s;
		}

		// stream low-level
		public static Stream writeu(this Stream s, uint v) {
			// The low byte is written first: 0x11223344 becomes 44 33 22 11.
			s.WriteByte((byte)(v));
			s.WriteByte((byte)(v >> 8));
			s.WriteByte((byte)(v >> 16));
			s.WriteByte((byte)(v >> 24));
			return s;
		}

		public static Stream bigu(this Stream s, uint v) {
			// The high byte is written first: 0x11223344 becomes 11 22 33 44.
			s.WriteByte((byte)(v>>24));
			s.WriteByte((byte)(v>>16));
			s.WriteByte((byte)(v>>8));
			s.WriteByte((byte)v);
			return s;
		}

		static unsafe public Stream writef(this Stream s, float f) {
			// The float's bit pattern is reinterpreted as a uint with no numeric conversion. 1.0f
			// (0x3F800000) is written as 00 00 80 3F, and NaN payloads survive a round trip
			// through readf.
			return writeu(s, *(uint*)&f);
		}

		static unsafe public Stream bigf(this Stream s, float f) {
			return bigu(s, *(uint*)&f);
		}

		// 16-bit
		public static Stream writew(this Stream s, ushort v) {
			s.WriteByte((byte)(v));
			s.WriteByte((byte)(v>>8));
			return s;
		}

		public static Stream writew(this Stream s, uint v) {
			// The uint and int overloads cut to 16 bits and then share the ushort path.
			return writew(s, (ushort)v);
		}

		public static Stream writew(this Stream s, int v) {
			return writew(s, (ushort)v);
		}

		public static Stream bigw(this Stream s, ushort v) {
			s.WriteByte((byte)(v>>8));
			s.WriteByte((byte)v);
			return s;
		}

		public static Stream bigw(this Stream s, uint v) {
			return bigw(s, (ushort)v);
		}

		public static Stream bigw(this Stream s, int v) {
			return bigw(s, (ushort)v);
		}

		public static Stream big3(this Stream s, uint v) {
			// Writes only the low 24 bits, most significant first; the top byte is dropped, so
			// 0x12345678 becomes 34 56 78.
			s.WriteByte((byte)(v >> 16));
			s.WriteByte((byte)(v >> 8));
			s.WriteByte((byte)(v));
			return s;
		}

		public static uint readu(this Stream s) {
			// C# evaluates operands left to right, so the first byte read lands in bits 0–7 and
			// the fourth in bits 24–31. Bytes missing at end of stream read as 0.
			return (uint)(b(s) | (uint)b(s) << 8 | (uint)b(s) << 16 | (uint)b(s) << 24);
		}

		public static uint rdu(this Stream s) {
			// Same byte order as readu, but through rd, so a short stream goes to
			// Throw.EndOfStream instead of producing zeros.
			return (uint)(rd(s) | rd(s) << 8 | rd(s) << 16 | rd(s) << 24);
		}

		public static uint bigu(this Stream s) {
			// The first byte read becomes bits 24–31.
			return (uint)(b(s) << 24 | b(s) << 16 | b(s) << 8 | b(s));
		}

		/// <summary>
		/// The four little-endian bytes are reinterpreted as a float without conversion.
		/// </summary>
		static unsafe public float readf(this Stream s) { uint v = readu(s); return *(float*)&v; }
		static unsafe public float bigf(this Stream s) { uint v = bigu(s); return *(float*)&v; }

		public static ushort readw(this Stream s) {
			// The first byte is the low one; missing bytes read as 0.
			return (ushort)(b(s) | b(s) << 8);
		}
		public static ushort rdw(this Stream s) {
			// Little-endian like readw, but a short stream goes to Throw.EndOfStream.
			return (ushort)(rd(s) | rd(s) << 8);
		}
		public static ushort bigw(this Stream s) {
			// The first byte is the high one.
			return (ushort)(b(s) << 8 | b(s));
		}
		public static ushort rdW(this Stream s) {
			// Big-endian like bigw, but through rd.
			return (ushort)(rd(s) << 8 | rd(s));
		}

		public static Stream writel(this Stream s, long v) {
			// Writes the low 32-bit half first, then the high half, giving eight little-endian
			// bytes.
			return writeu(writeu(s, (uint)v), (uint)(v >> 32));
		}

		public static long readl(this Stream s) {
			uint l = readu(s);
			// l is a uint, so it widens to long without sign extension and fills exactly the low
			// 32 bits.
			uint h = readu(s);	return (long)h<<32|l;
		}

		public static Stream bigl(this Stream s, long v) {
			// Writes the high half first, then the low half, giving eight big-endian bytes.
			return bigu(bigu(s, (uint)(v >> 32)), (uint)v);
		}

		public static long bigl(this Stream s) {
			uint h = bigu(s);
			uint l = bigu(s);	return (long)h<<32|l;
		}

		/// <summary>
		/// The 64-bit patterns are reinterpreted between long and double in both directions.
		/// </summary>
		static unsafe public double readd(this Stream s) { long v = readl(s); return *(double*)&v; }
		static unsafe public Stream writed(this Stream s, double d) { return writel(s, *(long*)&d); }
		static unsafe public double bigd(this Stream s) { long v = bigl(s); return *(double*)&v; }
		static unsafe public Stream bigd(this Stream s, double d) { return bigl(s, *(long*)&d); }

		public static Stream str(this Stream s, string str) {
			// A null or empty string writes nothing at all, neither terminator nor length, so the
			// reader has to know where the text ends by other means.
			if (STR.IsEmptyOrNull(str)) return s;
			byte[] arr = Encoding.UTF8.GetBytes(str);
			s.Write(arr, 0, arr.Length);
			return s;
		}
		/// <summary>
		/// Writes a field of exactly n bytes: the UTF-8 bytes, cut if they are too long, then zero
		/// padding. A string that fills the field exactly gets no terminating zero, so the reader
		/// needs the width, as str(Stream, int) uses.
		/// </summary>
		public static Stream str(this Stream s, string str, int n) {
			byte[] arr = Encoding.UTF8.GetBytes(str);
			int l = arr.Length;
			if (l > n) { //do not cut-off inside utf8 character
				l = n;
				// Steps back over continuation bytes (10xxxxxx) so the cut falls before a lead
				// byte. For "aéb" (61 C3 A9 62) with n = 2, l goes from 2 to 1, and the field is
				// written as 61 00.
				while (l>0 && (arr[l] & 0xc0) == 0x80)
					l--;
			}
			s.Write(arr, 0, l);
			// What is left of n is padded with zero bytes.
			n -= l;
			while (--n >= 0) s.WriteByte(0);
			return s;
		}
		public static string str(this Stream s) { return str(s, Encoding.UTF8); }
		/// <summary>
		/// Reads up to the first zero byte or end of stream (ReadByte's -1 is also at most zero).
		/// The zero is consumed but not included, and an immediate zero or end gives an empty
		/// string.
		/// </summary>
		public static string str(this Stream s, Encoding enc) {
			FireList<byte> arr = new FireList<byte>();
			while (true) {
				int i = s.ReadByte();
				if (i <= 0) break;
				arr.Add((byte)i);
			}
			return enc.GetString(arr.ToArray());
		}
		public static string str(this Stream s, int n) {
			// Always consumes exactly n bytes through ReadAll, even when the text ends sooner;
			// decoding stops at the first zero within those n bytes.
			byte[] arr = new byte[n];
			s.ReadAll(arr, 0, n);
			return arr.str(0, n);
		}
		public static string str(this Stream s, int n, Encoding enc) {
			byte[] arr = new byte[n];
			s.ReadAll(arr, 0, n);
			return arr.str(enc, 0, n);
		}

		// string with ushort preceding it
		public static Stream pstr(this Stream s, string str) { return pstr(s, str, Encoding.UTF8); }
		/// <summary>
		/// Writes a little-endian ushort length followed by the encoded bytes; a null or empty
		/// string writes only 00 00. The length counts encoded bytes, not characters.
		/// </summary>
		public static Stream pstr(this Stream s, string str, Encoding enc) {
			if (STR.IsEmptyOrNull(str))
				return w(s, 0);
			byte[] arr = enc.GetBytes(str);
			// Text longer than 65535 encoded bytes is cut to 65535 bytes, and the cut can fall
			// inside a multi-byte character.
			ushort n = (ushort)Math.Min(arr.Length, 65535);
			s.w(n);
			s.Write(arr, 0, n);
			return s;
		}
		public static string pstr(this Stream s) { return pstr(s, Encoding.UTF8); }
		/// <summary>
		/// The length is read with w, so a stream that ends inside the length reads it as partly or
		/// wholly zero. The body is read with ReadAll, which does not accept a short body.
		/// </summary>
		public static string pstr(this Stream s, Encoding enc) {
			ushort n = w(s);
			if (n == 0)
				return "";
			byte[] arr = new byte[n];
			s.ReadAll(arr, 0, n);
			return enc.GetString(arr, 0, n);
		}
		public static string rdpstr(this Stream s) { return rdpstr(s, Encoding.UTF8); }
		/// <summary>
		/// Differs from pstr only in reading the length with rdw, so an end of stream inside the
		/// length goes to Throw.EndOfStream.
		/// </summary>
		public static string rdpstr(this Stream s, Encoding enc) {
			ushort n = rdw(s);
			if (n == 0)
				return "";
			byte[] arr = new byte[n];
			s.ReadAll(arr, 0, n);
			return enc.GetString(arr, 0, n);
		}

		// string with big-endian ushort preceding it
		public static Stream bstr(this Stream s, string str) { return bstr(s, str, Encoding.UTF8); }
		/// <summary>
		/// Same layout as pstr, but the ushort length is big-endian: a 5-byte string is preceded by
		/// 00 05.
		/// </summary>
		public static Stream bstr(this Stream s, string str, Encoding enc) {
			if (STR.IsEmptyOrNull(str))
				return W(s, 0);
			byte[] arr = enc.GetBytes(str);
			ushort n = (ushort)Math.Min(arr.Length, 65535);
			s.W(n);
			s.Write(arr, 0, n);
			return s;
		}
		public static string bstr(this Stream s) { return bstr(s, Encoding.UTF8); }
		/// <summary>
		/// Reads the big-endian length with W, which substitutes zero at end of stream.
		/// </summary>
		public static string bstr(this Stream s, Encoding enc) {
			ushort n = W(s);
			if (n == 0)
				return "";
			byte[] arr = new byte[n];
			s.ReadAll(arr, 0, n);
			return enc.GetString(arr, 0, n);
		}
		public static string rdbstr(this Stream s) { return rdbstr(s, Encoding.UTF8); }
		/// <summary>
		/// Reads the big-endian length with rdW, so a short length goes to Throw.EndOfStream.
		/// </summary>
		public static string rdbstr(this Stream s, Encoding enc) {
			ushort n = rdW(s);
			if (n == 0)
				return "";
			byte[] arr = new byte[n];
			s.ReadAll(arr, 0, n);
			return enc.GetString(arr, 0, n);
		}

		/// <summary>
		/// Copies all of m from its beginning, whatever its current Position, so m must support
		/// Length and setting Position. m is left positioned at its end.
		/// </summary>
		public static void Write(this Stream s, Stream m) {
			if (m.Length == 0)
				return;
			m.Position = 0;
			// The buffer is at most 4096 bytes, so a 10000-byte m is copied as 4096, 4096 and
			// 1808.
			byte[] b = new byte[Math.Min(m.Length, 4096)];
			while (m.Position < m.Length) {
				int z = (int)Math.Min(b.Length, m.Length - m.Position);
				m.ReadAll(b, 0, z);
				s.Write(b, 0, z);
			}
		}

		public static Stream Write(this Stream s, byte[] a) {
			s.Write(a, 0, a.Length);
			return s;
		}

		public static Stream Write(this Stream s, MemoryStream m) {
			// MemoryStream.ToArray returns the whole content in a new array, independent of
			// Position.
			s.Write(m.ToArray());
			return s;
		}

		/// <summary>
		/// Same as Write(Stream, MemoryStream).
		/// </summary>
		public static Stream m(this Stream s, MemoryStream m) {
			s.Write(m.ToArray());
			return s;
		}

		public static Stream WriteZeros(this Stream s, int n) {
			// Writes in slices of the 256-byte Zeros buffer, so 600 becomes 256, 256 and 88. If n
			// is zero or less, nothing is written.
			while (n > 0) {
				var z = Math.Min(n, Zeros.Length);
				s.Write(Zeros, 0, z);
				n -= z;
			}
			return s;
		}

		/// <summary>
		/// Copies n bytes from buf into ms at its current Position, overwriting existing bytes and
		/// extending the length as needed, then advances Position by n. Because it writes into
		/// GetBuffer directly, the MemoryStream must expose its buffer.
		/// </summary>
		public static unsafe void write(this MemoryStream ms, void* buf, int n)
		{
			int at = (int)ms.Position;
			var nx = at + n;
			if (ms.Length < nx)
				ms.SetLength(nx);
			// GetBuffer is fetched after SetLength because growing the stream can replace its
			// buffer, which makes the earlier array too short.
			byte[] dst = ms.GetBuffer();
			fixed (byte* p = dst) copy(buf, p + at, n);
			ms.Seek(n, SeekOrigin.Current);
		}

		#endregion Read/Write (FireStream)

		#region Array

		// generc array methods
		public static int IndexOf<T>(this T[] array, T item) { return Array.IndexOf(array, item); }
		public static int IndexOf<T>(this T[] array, T item, int from) { return Array.IndexOf(array, item, from); }
		public static int IndexOf<T>(this T[] array, T item, int from, int count) { return Array.IndexOf(array, item, from, count); }
		public static int LastIndexOf<T>(this T[] array, T item) { return Array.LastIndexOf(array, item); }
		public static int LastIndexOf<T>(this T[] array, T item, int from) { return Array.LastIndexOf(array, item, from); }
		public static int LastIndexOf<T>(this T[] array, T item, int from, int count) { return Array.LastIndexOf(array, item, from, count); }
		/// <summary>
		/// Uses EqualityComparer&lt;T&gt;.Default over [from, from+count). The range is checked
		/// only by array indexing, and the one-argument `from` form searches to the end.
		/// </summary>
		public static bool Contains<T>(this T[] array, T item) { return Contains<T>(array, item, 0, array.Length); }
		public static bool Contains<T>(this T[] array, T item, int from) { return Contains<T>(array, item, from, array.Length - from); }
		public static bool Contains<T>(this T[] array, T item, int from, int count) {
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
				for (int i = from, j = from + count; i < j; i++)
					if (comparer.Equals(array[i], item)) return true;
			return false;
		}

		/// <summary>
		/// These are thin forwards to Array.CopyTo and Array.Copy.
		/// </summary>
		public static void CopyTo(this Array from, Array to) { from.CopyTo(to, 0); }
		public static void CopyTo(this Array from, Array to, int toIndex, int count) { Array.Copy(from, 0, to, toIndex, count); }
		public static void CopyTo(this Array from, int index, Array to, int toIndex, int count) { Array.Copy(from, index, to, toIndex, count); }
		/// <summary>
		/// Returns a shallow copy: the elements themselves are not cloned.
		/// </summary>
		public static T[] Copy<T>(this T[] a) {
			T[] t = new T[a.Length]; Array.Copy(a, 0, t, 0, t.Length); return t;
		}
		public static T[] SubArray<T>(this T[] a, int from) {
			// Returns the elements from `from` to the end as a new array.
			T[] t = new T[a.Length - from]; Array.Copy(a, from , t, 0, t.Length); return t;
		}
		public static T[] SubArray<T>(this T[] a, int from, int len) {
			T[] t = new T[len]; Array.Copy(a, from, t, 0, len); return t;
		}

		/// <summary>
		/// These forward to Array.Sort with the same arguments.
		/// </summary>
		public static void Sort(this Array array) { Array.Sort(array); }
		public static void Sort(this Array array, int from, int count) { Array.Sort(array, from, count); }
		public static void Sort(this Array array, IComparer cmp) { Array.Sort(array, cmp); }
		public static void Sort<T>(this T[] array, IComparer<T> cmp) { Array.Sort(array, cmp); }
		public static void Sort(this Array array, int from, int count, IComparer cmp) { Array.Sort(array, from, count, cmp); }
		public static void Sort<T>(this T[] array, int from, int count, IComparer<T> cmp) { Array.Sort(array, from, count, cmp); }

		/// <summary>
		/// Removes the element at `from`, shifts the elements between, and puts it at `to`,
		/// returning it. For [A,B,C,D], Move(0,2) gives [B,C,A,D]. If from equals to, nothing
		/// changes.
		/// </summary>
		public static T Move<T>(this T[] array, int from, int to) {
			int n = to - from;  if (n == 0) return array[from];
			T o = array[from];
			if (n > 0) {
				// A distance of one is a swap of neighbours, done without Array.Copy.
				if (n == 1)
					array[from] = array[to];
				else
					Array.Copy(array, from + 1, array, from, n);
			} else {
				n = -n;
				if (n == 1)
					array[from] = array[to];
				else {
					// Shifts [to, from) up by one position; Array.Copy handles overlapping ranges
					// in the same array. For [A,B,C,D], Move(3,1) gives [A,B,B,C] and then
					// [A,D,B,C].
					Array.Copy(array, to, array, to + 1, n);
				}
			}
			array[to] = o;
			return o;
		}

		// merge the whole array x with array y
		// returns a new array containing both
		public static T[] Merge<T>(this T[] a, T[] b) {
			// If either array is null or empty, the other array itself is returned rather than a
			// copy, so the result can be the same instance as an input. If both are null, the
			// result is null.
			if (a == null) return b;
			if (b == null) return a;
			if (a.Length == 0) return b;
			if (b.Length == 0) return a;

			T[] r = new T[a.Length + b.Length];
			a.CopyTo(r, 0);
			b.CopyTo(r, a.Length);
			return r;
		}

		// merge the slice [from;from+count) of x with array y
		// returns a new array containing both
		public static T[] Merge<T>(this T[] a, int from, int count, T[] b) {
			// These slice variants do no null or range checks of their own; Array.Copy enforces
			// the ranges.
			T[] r = new T[count + b.Length];
			Array.Copy(a, from, r, 0, count);
			b.CopyTo(r, count);
			return r;
		}

		// merge the whole array x with slice [from;end] of array y
		// returns a new array containing both
		public static T[] Merge<T>(this T[] a, T[] b, int from) { return Merge<T>(a, b, from, b.Length - from); }

		// merge the whole array x with slice [from;from+count) of array y
		// returns a new array containing both
		public static T[] Merge<T>(this T[] a, T[] b, int from, int count) {
			T[] r = new T[a.Length + count];
			a.CopyTo(r, 0);
			Array.Copy(b, from, r, a.Length, count);
			return r;
		}

		// merge the slice [from0;from0+count0) of array x with slice [from1;from1+count1) of array y
		// returns a new array containing both
		public static T[] Merge<T>(this T[] a, int from, int count, T[] b, int from2, int count2) {
			T[] r = new T[count + count2];
			Array.Copy(a, from, r, 0, count);
			Array.Copy(b, from2, r, count, count2);
			return r;
		}

		// merge the whole array x with FireList y
		// returns a new array containing both
		public static T[] Merge<T>(this T[] a, IList<T> b) {
			// If b is null, a is returned as is, possibly null. If a is null or empty, a new array
			// is built from b, which has zero length when b is empty.
			if (b == null) return a; // neither is not converted to array
			if (a == null || a.Length == 0) {
				a = new T[b.Count];
				b.CopyTo(a, 0);
				return a;
			}
			if (b.Count == 0)
				return a;
			T[] r = new T[a.Length + b.Count];
			a.CopyTo(r, 0);
			b.CopyTo(r, a.Length);
			return r;
		}

		// string methods

		public static string Hex(this byte[] a) { return hex(a, 0, a.Length); }
		public static string Hex(this byte[] a, int i) { return hex(a, i, a.Length - i); }
		public static string Hex(this byte[] a, int i, int n) { return hex(a, i, n); }
		public static string hex(this byte[] a) { return hex(a, 0, a.Length); }
		public static string hex(this byte[] a, int i) { return hex(a, i, a.Length - i); }
		/// <summary>
		/// Writes two uppercase hex digits per byte. Positions before 0 or past the end are written
		/// as "00", so the result is always 2n characters: for [0xAB], hex(a, -1, 3) returns
		/// "00AB00".
		/// </summary>
		public static string hex(this byte[] a, int i, int n) {
			if (n <= 0) return string.Empty;

			int e = a.Length;
			System.Text.StringBuilder sb = new StringBuilder(n * 2);
			while (i < 0 && n > 0) { sb.Append("00"); i++; n--; }
			while (i < e && n > 0) { sb.AppendFormat("{0:X2}", a[i++]); n--; }
			while (n-- > 0) { sb.Append("00"); }
			return sb.ToString();
		}

		/// <summary>
		/// These defaults decode UTF-8 from a window of at most 256 bytes and stop at the first
		/// zero.
		/// </summary>
		public static string str(this byte[] read) { return str(read, 0, 256); }
		public static string str(this byte[] read, int i) { return str(read, i, 256); }
		public static string str(this byte[] read, int i, int n) { return str(read, Encoding.UTF8, i, n); }

		public static string str(this byte[] read, Encoding enc) { return str(read, enc, 0, 256); }
		public static string str(this byte[] read, Encoding enc, int i) { return str(read, enc, i, 256); }
		/// <summary>
		/// Decodes [i, i+n), clipped to the array's end, up to the first zero byte. For "hi\0x"
		/// with i = 0 the result is "hi". A negative i, or an i at or past the end, gives an empty
		/// string.
		/// </summary>
		public static string str(this byte[] read, Encoding enc, int i, int n) {
			if (i < 0) return string.Empty;

			int j = i; n += i;
			if (n > read.Length) n = read.Length;
			while (j < n && read[j] != 0) j++;
			if (j > i)
				return enc.GetString(read, i, j - i);
			return string.Empty;
		}

		public static string str(this byte[] read, ref int at) { return str(read, ref at, 256); }
		public static string str(this byte[] read, ref int at, int n) { return str(read, Encoding.UTF8, ref at, n); }

		public static string str(this byte[] read, Encoding enc, ref int at) { return str(read, enc, ref at, 256); }
		/// <summary>
		/// Sets `at` to the index of the terminating zero, or to the window's end, not past it. For
		/// "ab\0cd" with at = 0 the result is "ab" and at becomes 2, so a caller reading strings in
		/// sequence must add 1 itself.
		/// </summary>
		public static string str(this byte[] read, Encoding enc, ref int at, int n) {
			int i = at;
			if (i < 0) return string.Empty;

			int j = i; n += i;
			if (n > read.Length) n = read.Length;
			while (j < n && read[j] != 0) j++;
			at = j;
			if (j > i)
				return enc.GetString(read, i, j - i);
			return string.Empty;
		}

		/// <summary>
		/// Writes the UTF-8 bytes at i with no terminator; a null or empty string writes nothing.
		/// </summary>
		public static void str(this byte[] write, int i, string s) {
			if (s == null || s.Length == 0) return;
			Encoding.UTF8.GetBytes(s, 0, s.Length, write, i);
		}

		// little-endian

		public static uint getu(this byte[] a, int i) {
			// Returns 0 unless all four bytes lie inside the array.
			if (i < 0 || i + 4 > a.Length) return 0;
			return (uint)(a[i++] | a[i++] << 8) | (uint)a[i++] << 16 | (uint)a[i] << 24;
		}
		public static void setu(this byte[] a, int i, uint v) {
			// On a bad range, zero clips to the array, so bytes partly inside it are cleared and
			// the value is lost. With a 6-byte array and i = 4, bytes 4 and 5 become 0.
			if (i < 0 || i + 4 > a.Length) { zero(a, i, 4); return; }
			a[i++] = (byte)(v);
			a[i++] = (byte)(v >> 8);
			a[i++] = (byte)(v >> 16);
			a[i] = (byte)(v >> 24);
		}

		// big-endian

		public static uint bigu(this byte[] a, int i) {
			if (i < 0 || i + 4 > a.Length) return 0;
			// The first byte is shifted up three times, ending in bits 24–31.
			return (uint)((((a[i++] << 8 | a[i++]) << 8 | a[i++]) << 8) | a[i]);
		}
		public static void bigu(this byte[] a, int i, uint v) {
			if (i < 0 || i + 4 > a.Length) { zero(a, i, 4); return; }
			a[i++] = (byte)(v >> 24);
			a[i++] = (byte)(v >> 16);
			a[i++] = (byte)(v >> 8);
			a[i] = (byte)(v);
		}

		/// <summary>
		/// The signed variants reinterpret the same 32 bits as unsigned.
		/// </summary>
		public static int geti(this byte[] a, int i) { return (int)getu(a, i); }
		public static void seti(this byte[] a, int i, int v) { setu(a, i, (uint)v); }
		public static int bigi(this byte[] a, int i) { return (int)bigu(a, i); }
		public static void bigi(this byte[] a, int i, int v) { bigu(a, i, (uint)v); }

		// little-endian

		public static ushort getw(this byte[] a, int i) {
			if (i < 0 || i + 2 > a.Length) return 0;
			// Returns 0 unless both bytes fit.
			return (ushort)(a[i] | a[i + 1] << 8);
		}
		public static void setw(this byte[] a, int i, uint v) {
			// Only the low 16 bits of v are stored; on a bad range the bytes that fit are zeroed.
			if (i < 0 || i + 2 > a.Length) { zero(a, i, 2); return; }
			a[i++] = (byte)(v);
			a[i] = (byte)(v >> 8);
		}

		// big-endian

		public static ushort bigw(this byte[] a, int i) {
			if (i < 0 || i + 2 > a.Length) return 0;
			return (ushort)(a[i] << 8 | a[i + 1]);
		}
		/// <summary>
		/// The int is reinterpreted as uint and then cut to its low 16 bits.
		/// </summary>
		public static void bigw(this byte[] a, int i, int v) { bigw(a, i, (uint)v); }
		public static void bigw(this byte[] a, int i, uint v) {
			if (i < 0 || i + 2 > a.Length) { zero(a, i, 2); return; }
			a[i++] = (byte)(v >> 8);
			a[i] = (byte)v;
		}

		// cast

		static unsafe public float fcast(this uint v) { return *(float*)&v; }
		/// <summary>
		/// These casts reinterpret bit patterns: fcast(0x3F800000) is 1.0f, and lcast(1.0) is
		/// 0x3FF0000000000000.
		/// </summary>
		static unsafe public uint ucast(this float f) { return *(uint*)&f; }
		static unsafe public double dcast(this ulong v) { return *(double*)&v; }
		static unsafe public ulong lcast(this double d) { return (ulong)*(long*)&d; }

		// little endian

		static unsafe public float getf(this byte[] a, int i) { uint u = getu(a, i); return *(float*)&u; }
		/// <summary>
		/// The float's bits go through setu, so the out-of-range rules are those of setu.
		/// </summary>
		static unsafe public void setf(this byte[] a, int i, float v) { uint u = *(uint*)&v; setu(a, i, u); }

		// big-endian

		static unsafe public float bigf(this byte[] a, int i) { uint u = bigu(a, i); return *(float*)&u; }
		/// <summary>
		/// Big-endian float bits go through bigu with the same range rules.
		/// </summary>
		static unsafe public void bigf(this byte[] a, int i, float v) { uint u = *(uint*)&v; bigu(a, i, u); }

		// little endian

		public static byte getb(this byte[] a, int i) {
			// Returns 0 for an index outside the array.
			if (i < 0 || i >= a.Length) return 0;
			return a[i];
		}

		public static void setb(this byte[] a, int i, byte v) {
			// An out-of-range index is ignored.
			if (i < 0 || i >= a.Length) return;
			a[i] = v;
		}

		public static int big3i(this byte[] a, int i) {
			if (i < 0 || i + 3 > a.Length) return 0;
			// The (sbyte) cast on the first byte sign-extends the 24-bit value: FF FF FE reads as
			// -2, and 7F FF FF as 8388607.
			return (((sbyte)a[i++] << 8 | a[i++]) << 8 | a[i]);
		}

		public static void big3i(this byte[] a, int i, int v) {
			if (i < 0 || i + 3 > a.Length) { zero(a, i, 3); return; }
			a[i++] = (byte)(v >> 16);
			a[i++] = (byte)(v >> 8);
			a[i] = (byte)v;
		}

		public static uint big3u(this byte[] a, int i) {
			if (i < 0 || i + 3 > a.Length) return 0;
			// Unsigned 24-bit: FF FF FE reads as 16777214.
			return (uint)((a[i++] << 8 | a[i++]) << 8 | a[i]);
		}

		public static void big3u(this byte[] a, int i, uint v) {
			if (i < 0 || i + 3 > a.Length) { zero(a, i, 3); return; }
			a[i++] = (byte)(v >> 16);
			a[i++] = (byte)(v >> 8);
			a[i] = (byte)v;
		}

		public static ulong big8u(this byte[] a, int i) {
			// Returns 0 unless all eight bytes fit.
			if (i < 0 || i + 8 > a.Length) return 0;
			return (((((((ulong)a[i++] << 8 | a[i++]) << 8 | a[i++]) << 8 | a[i++]) << 8 | a[i++]) << 8 | a[i++]) << 8 | a[i++]) << 8 | a[i];
		}

		public static void big8u(this byte[] a, int i, ulong v) {
			// Each half is checked separately, so a partly fitting range writes the high half and
			// zeroes the rest.
			bigu(a, i, (uint)(v >> 32));
			bigu(a, i + 4, (uint)v);
		}

		public static ulong get8u(this byte[] a, int i) {
			if (i < 0 || i + 8 > a.Length) return 0;
			// Unlike set8u, this requires all eight bytes to fit before reading either half.
			return (ulong)getu(a, i) | (ulong)getu(a, i + 4) << 32;
		}

		public static void set8u(this byte[] a, int i, ulong v) {
			// The low half is written first; each half has its own range check.
			setu(a, i, (uint)v);
			setu(a, i + 4, (uint)(v >> 32));
		}


		// fast copy methods

		public static unsafe void copy(this byte[] src, int i, byte[] dst, int j, int n) {
			// A negative j skips that many source bytes and shortens n, and n is then cut to the
			// end of dst. The source range is handled by the pointer overload, which zero-fills
			// wherever the source index falls outside src. With a 4-byte src, copying 5 bytes from
			// index 2 copies 2 bytes and zeroes 3.
			if (j < 0) { i -= j; n += j; j = 0; }
			if (n <= 0) return;
			int le = dst.Length; if (j >= le) return;
			if (j + n > le) n = le - j;
			fixed (byte* p = dst) copy(src, i, p + j, n);
		}

		public static unsafe void copy(void* src, byte[] dst, int i, int n) {
			byte* s = (byte*)src;
			// Only the destination range is clipped; the source pointer is not checked, so n bytes
			// must be readable there.
			if (i < 0) { s -= i; n += i; i = 0; }
			if (n <= 0) return;
			int le = dst.Length; if (i >= le) return;
			if (i + n > le) n = le - i;
			fixed (byte* p = dst) copy(s, p + i, n);
		}

		public static unsafe void copy(this byte[] src, int i, void* dst, int n) {
			byte* d = (byte*)dst;
			// The destination is not range-checked, so n bytes must be writable at dst. If i is
			// negative, the first -i destination bytes are zeroed; with a 4-byte src, i = -2 and n
			// = 8 gives 2 zeroed bytes, 4 copied bytes and 2 zeroed bytes.
			if (n <= 0) return;
			if (i < 0) { zero(dst, Math.Min(-i, n)); d -= i; n += i; i = 0; if (n <= 0) return; }
			int ls = src.Length;
			if (i < ls) {
				fixed (byte* p = src) {
					if (i + n <= ls) {
						copy(p + i, d, n);
					} else {
						int m = ls - i;
						copy(p + i, d, m);
						zero(d + m, n - m);
					}
				}
			} else
				zero(d, n);
		}

		/// <summary>
		/// Copies forward in 16-byte blocks of four uint moves, then handles the remainder by its
		/// 8, 4, 2 and 1 bits: 23 bytes are one block plus 4 + 2 + 1. Because the copy runs in
		/// ascending order, overlapping use requires dst at or before src, which is how move calls
		/// it.
		/// </summary>
		public static unsafe void copy(void* src, void* dst, int n) {
			byte* s = (byte*)src;
			byte* d = (byte*)dst;

			for (; n >= 16; n -= 16) {
				*(uint*)(d + 0) = *(uint*)(s + 0);
				*(uint*)(d + 4) = *(uint*)(s + 4);
				*(uint*)(d + 8) = *(uint*)(s + 8);
				*(uint*)(d + 12) = *(uint*)(s + 12);
				d += 16;
				s += 16;
			}
			// A negative or zero count copies nothing.
			if (n <= 0) return;
			if ((n & 8) != 0) {
				*(uint*)(d + 0) = *(uint*)(s + 0);
				*(uint*)(d + 4) = *(uint*)(s + 4);
				d += 8;
				s += 8;
			}
			if ((n & 4) != 0) {
				*(uint*)d = *(uint*)s;
				d += 4;
				s += 4;
			}
			if ((n & 2) != 0) {
				*(ushort*)d = *(ushort*)s;
				d += 2;
				s += 2;
			}
			if ((n & 1) != 0) {
				*d = *s;
			}
		}

		public static unsafe void zero(this byte[] dst, int i, int n) {
			// The range is clipped to the array on both sides before the pointer zero runs.
			if (i < 0) { n += i; i = 0; }
			if (n <= 0) return;
			int le = dst.Length; if (i >= le) return;
			if (i + n > le) n = le - i;
			fixed (byte* p = dst) zero(p + i, n);
		}

		/// <summary>
		/// Zeroes n bytes with the same block-then-remainder pattern as copy.
		/// </summary>
		public static unsafe void zero(void* dst, int n) {
			byte* d = (byte*)dst;

			for (; n >= 16; n -= 16) {
				*(uint*)(d + 0) = 0;
				*(uint*)(d + 4) = 0;
				*(uint*)(d + 8) = 0;
				*(uint*)(d + 12) = 0;
				d += 16;
			}
			if (n > 0) {
				if ((n & 8) != 0) {
					*(uint*)(d + 0) = 0;
					*(uint*)(d + 4) = 0;
					d += 8;
				}
				if ((n & 4) != 0) {
					*(uint*)d = 0;
					d += 4;
				}
				if ((n & 2) != 0) {
					*(ushort*)d = 0;
					d += 2;
				}
				if ((n & 1) != 0) {
					*d = 0;
				}
			}
		}

		/// <summary>
		/// The range is clipped to the array like zero before filling.
		/// </summary>
		public static unsafe void fill(this byte[] dst, byte fill, int i, int n) {
			if (i < 0) { n += i; i = 0; }
			if (n <= 0) return;
			int le = dst.Length; if (i >= le) return;
			if (i + n > le) n = le - i;
			fixed (byte* p = dst) ARR.fill(p + i, fill, n);
		}

		public static unsafe void fill(void* dst, byte fill, int n) {
			// The byte is repeated into all four bytes of z, so 0xAB becomes 0xABABABAB and each
			// uint store writes four copies.
			uint z = fill | (uint)fill << 8; z |= z << 16;
			byte* d = (byte*)dst;

			for (; n >= 16; n -= 16) {
				*(uint*)(d + 0) = z;
				*(uint*)(d + 4) = z;
				*(uint*)(d + 8) = z;
				*(uint*)(d + 12) = z;
				d += 16;
			}
			if (n > 0) {
				if ((n & 8) != 0) {
					*(uint*)(d + 0) = z;
					*(uint*)(d + 4) = z;
					d += 8;
				}
				if ((n & 4) != 0) {
					*(uint*)d = z;
					d += 4;
				}
				if ((n & 2) != 0) {
					*(ushort*)d = (ushort)z;
					d += 2;
				}
				if ((n & 1) != 0) {
					*d = (byte)z;
				}
			}
		}

		// src is in the same buffer as dst
		public static unsafe void move(this byte[] arr, int from, int to, int len) {
			// Moves len bytes within arr from `from` to `to`, clipping the destination range to
			// the array; `from` itself is not checked.
			if (to < 0) { len += to; to = 0; }
			if (len <= 0) return;
			int le = arr.Length; if (to >= le) return;
			if (to + len > le) len = le - to;
			fixed (byte* p = arr) move(p + from, to - from, len);
		}

		/// <summary>
		/// If delta is zero or negative, the destination lies before the source, so a forward copy
		/// is correct. If delta is positive, the copy runs backwards from the end, so each
		/// overlapping source byte is read before it is overwritten: [1,2,3,4,5] with move(arr, 0,
		/// 1, 4) becomes [1,1,2,3,4].
		/// </summary>
		public static unsafe void move(void* arr, int delta, int n) {
			if (delta <= 0) {
				copy(arr, (byte*)arr + delta, n);
				return;
			}
			// s and d start one past the end of the source and destination and step down before
			// each store.
			byte* s = (byte*)arr + n;
			byte* d = s + delta;

			for (; n >= 16; n -= 16) {
				d -= 16;
				s -= 16;
				*(uint*)(d + 12) = *(uint*)(s + 12);
				*(uint*)(d + 8) = *(uint*)(s + 8);
				*(uint*)(d + 4) = *(uint*)(s + 4);
				*(uint*)(d + 0) = *(uint*)(s + 0);
			}
			if (n <= 0) return;
			if ((n & 8) != 0) {
				d -= 8;
				s -= 8;
				*(uint*)(d + 4) = *(uint*)(s + 4);
				*(uint*)(d + 0) = *(uint*)(s + 0);
			}
			if ((n & 4) != 0) {
				d -= 4;
				s -= 4;
				*(uint*)d = *(uint*)s;
			}
			if ((n & 2) != 0) {
				d -= 2;
				s -= 2;
				*(ushort*)d = *(ushort*)s;
			}
			if ((n & 1) != 0) {
				*--d = *--s;
			}
		}

		// custom

		public static bool StartsWith(this byte[] src, byte[] pfx) {
			// An empty prefix matches, and a prefix longer than src does not.
			for (int i = 0; i<pfx.Length; i++)
				if (i >= src.Length || src[i] != pfx[i]) return false;
			return true;
		}

		static unsafe public bool Same(this byte[] a, byte[] b) { return same(a, b); }
		static unsafe public bool Same(this byte[] a, int i, byte[] b, int j, int n) { return same(a, i, b, j, n); }

		static unsafe public bool same(this byte[] a, int i, byte[] b, int j, int n) {
			// A negative offset or count gives false; a zero count with valid offsets compares
			// nothing and gives true.
			if (i < 0 || j < 0 || n < 0) return false;
			if (i + n > a.Length) return false;
			if (j + n > b.Length) return false;
			fixed (byte* p = a, q = b) return same(p + i, q + j, n);
		}

		static unsafe public bool same(void* a, byte[] b, int i, int n) {
			if (i < 0 || n < 0) return false;
			if (i + n > b.Length) return false;
			byte* p = (byte*)a;
			fixed (byte* q = b) return same(p, q + i, n);
		}

		static unsafe public bool same(this byte[] a, int i, void* b, int n) {
			if (i < 0 || n < 0) return false;
			if (i + n > a.Length) return false;
			fixed (byte* p = a) return same(p + i, b, n);
		}

		static unsafe public bool same(this byte[] a, byte[] b) {
			// Arrays of different lengths are unequal, and two empty arrays are equal.
			if (a.Length != b.Length) return false;
			fixed (byte* p = a, q = b) return same(p, q, a.Length);
		}

		public static unsafe bool same(void* a, void* b, int n) {
			byte* p = (byte*)a;
			byte* q = (byte*)b;

			for (; n >= 16; n -= 16) {
				// The XORs of four word pairs are ORed together, so any nonzero bit means some
				// byte differs in the 16-byte block.
				if ((*(uint*)q ^ *(uint*)p
					| *(uint*)(q + 4) ^ *(uint*)(p + 4)
					| *(uint*)(q + 8) ^ *(uint*)(p + 8)
					| *(uint*)(q + 12) ^ *(uint*)(p + 12)) != 0)
					return false;
				q += 16;
				p += 16;
			}
			if (n <= 0) return true;

			if ((n & 8) != 0) {
				if (*(uint*)q != *(uint*)p) return false;
				if (*(uint*)(q + 4) != *(uint*)(p + 4)) return false;
				q += 8;
				p += 8;
			}
			if ((n & 4) != 0) {
				if (*(uint*)q != *(uint*)p) return false;
				q += 4;
				p += 4;
			}
			if ((n & 2) != 0) {
				if (*(ushort*)q != *(ushort*)p) return false;
				q += 2;
				p += 2;
			}
			if ((n & 1) != 0 && *q != *p)
				return false;
			return true;
		}

		#endregion Array

		#region BinaryReader

		/// <summary>
		/// These forward to BinaryReader, whose reads throw EndOfStreamException at end of stream,
		/// unlike the zero-filling Stream readers here.
		/// </summary>
		public static Boolean	Bool(this BinaryReader r) { return r.ReadBoolean(); }
		public static Byte		Byte(this BinaryReader r) { return r.ReadByte(); }
		public static SByte		Sbyte(this BinaryReader r) { return r.ReadSByte(); }
		public static Byte[]	Bytes(this BinaryReader r, Int32 n) { return r.ReadBytes(n); }
		public static Char		Char(this BinaryReader r) { return r.ReadChar(); }
		public static Char[]	Chars(this BinaryReader r, Int32 n) { return r.ReadChars(n); }
		public static String	String(this BinaryReader r) { return r.ReadString(); }
		public static Int32		Int(this BinaryReader r) { return r.ReadInt32(); }
		public static UInt32	Uint(this BinaryReader r) { return r.ReadUInt32(); }
		public static Int64		Long(this BinaryReader r) { return r.ReadInt64(); }
		public static UInt64	Ulong(this BinaryReader r) { return r.ReadUInt64(); }
		public static Int16		Short(this BinaryReader r) { return r.ReadInt16(); }
		public static UInt16	Ushort(this BinaryReader r) { return r.ReadUInt16(); }
		public static UInt16	Word(this BinaryReader r) { return r.ReadUInt16(); }
		public static Decimal	Decimal(this BinaryReader r) { return r.ReadDecimal(); }
		public static Double	Double(this BinaryReader r) { return r.ReadDouble(); }
		public static Single	Single(this BinaryReader r) { return r.ReadSingle(); }
		public static Single	Float(this BinaryReader r) { return r.ReadSingle(); }

		#endregion BinaryReader

		#region Marshal-related (CopyTo.)

		/// <summary>
		/// Marshals s into array at `at`, throwing IndexOutOfRangeException when `at` is negative
		/// or fewer than Marshal.SizeOf(T) bytes remain. The marshalled size can differ from the
		/// managed size of T.
		/// </summary>
		public static unsafe byte[] CopyTo<T>(this T s, byte[] array, int at = 0) where T : struct {
			if (at < 0 || array.Length - at < Marshal.SizeOf(typeof(T)))
				throw new IndexOutOfRangeException();
			fixed (byte* b = array)
				Marshal.StructureToPtr<T>(s, (IntPtr)(b + at), true);
			return array;
		}

		/// <summary>
		/// The reverse of CopyTo&lt;T&gt;, with the same bounds check before any memory is read.
		/// </summary>
		public static unsafe T ToStruct<T>(this byte[] array, int at = 0) where T : struct {
			if (at < 0 || array.Length - at < Marshal.SizeOf(typeof(T)))
				throw new IndexOutOfRangeException();
			fixed (byte* b = array)
				return (T)Marshal.PtrToStructure((IntPtr)(b+at), typeof(T));
		}

		/// <summary>
		/// The marshalled layout of the struct as bytes; the inverse of ToStruct.
		/// </summary>
		public static unsafe byte[] ToByteArray<T>(this T it) where T : struct {
			var array = new byte[Marshal.SizeOf(typeof(T))];
			fixed (byte* b = array)
				Marshal.StructureToPtr(it, (IntPtr)b, false);
			return array;
		}

		/// <summary>
		/// Writes only the marshalled bytes, with no type tag or length, so the reader must use the
		/// same T with Read&lt;T&gt;.
		/// </summary>
		public static void Write<T>(this Stream s, T it) where T : struct {
			byte[] arr = it.ToByteArray();
			s.Write(arr, 0, arr.Length);
		}

		public static unsafe T Read<T>(this Stream s) where T : struct {
			// Reads exactly Marshal.SizeOf(T) bytes through ReadAll and then unmarshals them.
			byte[] arr = new byte[Marshal.SizeOf(typeof(T))];
			s.ReadAll(arr, 0, arr.Length);
			fixed (byte* b = arr)
				return (T)Marshal.PtrToStructure((IntPtr)b, typeof(T));
		}
		public static void Read<T>(this Stream s, out T it) where T : struct {
			// Out-parameter form of Read<T>, which lets the compiler infer T from the variable.
			it = s.Read<T>();
		}

		#endregion Marshal-related (CopyTo.)
	}
}
