/*
 * Little-endian counterpart of the big-endian reader: each read takes bytes at position i, least
 * significant first, and advances i by the value's width. Out-of-range reads return 0 and still
 * advance, so Eof turns true after overrunning the end.
 */
using System;
using System.Runtime.CompilerServices;

namespace Solvario
{
    public struct ArrayLE
    {
        public byte[] a;
        public int i;

        public bool Eof => i >= a.Length;

        public ArrayLE(byte[] array, int at = 0)
        {
            a = array;
            i = at;
        }

        public ArrayLE(ArrayLE src)
        {
            a = src.a;
            i = src.i;
        }

        /// <summary>
        /// Shares the big-endian reader's array and continues from its position, so a buffer can
        /// switch byte order mid-read.
        /// </summary>
        public ArrayLE(ArrayBE src)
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
            // Least significant byte first: bytes FE FF give 0xFFFE, which becomes -2 after the
            // short cast.
            var c = (short)(i < 0 || i + 2 > a.Length ? 0 : (a[i] | (a[i + 1] << 8)));
            i += 2;
            return c;
        }

        public ushort Ushort()
        {
            var c = (ushort)(i < 0 || i + 2 > a.Length ? 0 : (a[i] | (a[i + 1] << 8)));
            i += 2;
            return c;
        }

        public ushort Word()
        {
            var c = (ushort)(i < 0 || i + 2 > a.Length ? 0 : (a[i] | (a[i + 1] << 8)));
            i += 2;
            return c;
        }

        public int Int()
        {
            // Example: bytes 01 02 03 04 give 0x04030201; with fewer than four bytes left the
            // result is 0 and i still moves by 4.
            var c = i < 0 || i + 4 > a.Length ? 0 : a[i] | (a[i + 1] << 8) | (a[i + 2] << 16) | (a[i + 3] << 24);
            i += 4;
            return c;
        }

        public uint Uint()
        {
            var c = i < 0 || i + 4 > a.Length ? 0 : a[i] | (a[i + 1] << 8) | (a[i + 2] << 16) | (a[i + 3] << 24);
            i += 4;
            return (uint)c;
        }
    }
}
