/*
 * Reads big-endian values from a byte array as a cursor: each read takes bytes at position i and
 * then advances i by the value's width. A read that would pass either end of the array yields 0
 * but still advances i, so a fixed layout can be read straight through and checked once with Eof.
 */
using System;
using System.Runtime.CompilerServices;

namespace Solvario
{
    /// <summary>
    /// A struct, so each copy keeps its own position while sharing the same array.
    /// </summary>
    public struct ArrayBE
    {
        public byte[] a;
        public int i;

        public bool Eof => i >= a.Length;

        public ArrayBE(byte[] array, int at = 0)
        {
            a = array;
            i = at;
        }

        public ArrayBE(ArrayBE src)
        {
            a = src.a;
            i = src.i;
        }

        public ArrayBE(ArrayLE src)
        {
            a = src.a;
            i = src.i;
        }

        public void Skip(int i) => this.i += i;

        public void Copy(byte[] to, int at, int len)
        {
            ARR.copy(a, i, to, at, len);
            i += len;
        }

        public void Copy(byte[] to)
        {
            ARR.copy(a, i, to, 0, to.Length);
            i += to.Length;
        }

        public byte Byte()
        {
            var c = (byte)(i >= 0 && i < a.Length ? a[i] : 0);
            i++;
            return c;
        }

        public sbyte Sbyte()
        {
            var c = (sbyte)(i >= 0 && i < a.Length ? a[i] : 0);
            i++;
            return c;
        }

        public short Short()
        {
            // Most significant byte first: bytes FF FE give 0xFFFE, which the short cast turns
            // into -2.
            var c = (short)(i < 0 || i + 2 > a.Length ? 0 : ((a[i] << 8) | a[i + 1]));
            i += 2;
            return c;
        }

        public ushort Ushort()
        {
            var c = (ushort)(i < 0 || i + 2 > a.Length ? 0 : ((a[i] << 8) | a[i + 1]));
            i += 2;
            return c;
        }

        public ushort Word()
        {
            var c = (ushort)(i < 0 || i + 2 > a.Length ? 0 : ((a[i] << 8) | a[i + 1]));
            i += 2;
            return c;
        }

        public int Int()
        {
            // Example: bytes 01 02 03 04 give 0x01020304; with only three bytes left the result is
            // 0 and i still moves by 4.
            var c = i < 0 || i + 4 > a.Length ? 0 : ((a[i] << 24) | (a[i + 1] << 16) | (a[i + 2] << 8) | a[i + 3]);
            i += 4;
            return c;
        }

        public uint Uint()
        {
            var c = i < 0 || i + 4 > a.Length ? 0 : ((a[i] << 24) | (a[i + 1] << 16) | (a[i + 2] << 8) | a[i + 3]);
            i += 4;
            return (uint)c;
        }
    }
}
