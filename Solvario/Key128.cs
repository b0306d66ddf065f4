/*
 * Defines fixed-size binary keys that compare by value and sort word by word: Key128 holds four
 * 32-bit words and Key192 holds six. Bytes map to words most significant first, so the byte[] and
 * pointer constructors and ToBytePtr all share one layout. Key128 can also derive a key from free
 * text through UserHash or PassHash, which hash the text unless it already is a 32-digit hex key.
 * Nested TypeConverter classes let property editors turn a blank entry into a fresh random key
 * from NewKey, and turn any other text into a parsed or hashed key.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Solvario
{
    /*
	Key128 is 128-bit (16 byte) key with value semantics for equal operators and it can be construct from hexadecimal string or array of bytes or image from stream.
	Implementation of operator== is not constant time to improve speed in light of we use this only in single user scenarios to improve usability.
	Use SecureEquals if you care. This solution allows multi-user scenarios with exact comparison on low cost.
	*/
    [Serializable]
    [TypeConverter(typeof(Key128.Converter))]
    [HelpAttribute("Enter empty string to generate new key", "Zadejte prázdný řetězec pro vygenerování nového klíče")]
    public readonly struct Key128 : IComparable, IComparable<Key128>, IEquatable<Key128>
    {
		/// <summary>
		/// Accepts either a key or a user name. Exactly 32 hex digits are parsed as the key itself,
		/// so text such as ToString output is read as hex rather than hashed. Any other text is
		/// UTF-8 encoded and passed to SHA1.hash between usrpfx and usrsfx. That includes a
		/// 32-digit key with spaces around it, because the regex allows nothing else. A null s
		/// makes Regex.IsMatch throw ArgumentNullException.
		/// </summary>
		public static Key128 UserHash(string s)
		{
			if (IsHash.IsMatch(s))
				return new(s);
			else
			{
				// Only the first 16 bytes of the hash result are copied, and they become the key
				// through the byte[] constructor.
				byte[] b = new byte[16];
				ARR.copy(SHA1.hash(usrpfx, Encoding.UTF8.GetBytes(s), usrsfx), 0, b, 0, 16);
				return new(b);
			}
		}

		/// <summary>
		/// Follows the same rule as UserHash but hashes with pswpfx and pswsfx, so password keys
		/// depend on those arrays rather than on the user ones.
		/// </summary>
		public static Key128 PassHash(string s)
		{
			if (IsHash.IsMatch(s))
				return new(s);
			else
			{
				byte[] b = new byte[16];
				ARR.copy(SHA1.hash(pswpfx, Encoding.UTF8.GetBytes(s), pswsfx), 0, b, 0, 16);
				return new(b);
			}
		}
		/// <summary>
		/// Bytes hashed before and after the user name in UserHash. Any change to these public
		/// arrays changes every key derived from a user name afterwards, for all callers.
		/// </summary>
		public static byte[] usrpfx = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		public static byte[] usrsfx = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		/// <summary>
		/// Password counterparts of usrpfx and usrsfx, used only by PassHash, with the same effect
		/// when changed.
		/// </summary>
		public static byte[] pswpfx = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		public static byte[] pswsfx = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		/// <summary>
		/// Matches exactly 32 hexadecimal digits in either case with nothing around them. UserHash
		/// and PassHash use it to choose between parsing and hashing.
		/// </summary>
		public static readonly Regex IsHash = new("^[0-9a-fA-F]{32}$");

		/// <summary>
		/// Both Empty and Zero are the default value with all four words zero, which is the state
		/// IsEmpty and IsZero test for.
		/// </summary>
		public static readonly Key128 Empty = default;

        public static readonly Key128 Zero = default;

        public bool IsEmpty { get { return k0 == 0 && k1 == 0 && k2 == 0 && k3 == 0; } }
        public bool IsZero { get { return k0 == 0 && k1 == 0 && k2 == 0 && k3 == 0; } }


        // Let`s expose key items as public fields since they are not mutable anyway. (Should be). Remember that this is value type.
        public readonly uint k0;
        public readonly uint k1;
        public readonly uint k2;
        public readonly uint k3;


        /// <summary>Default attribute.</summary>
        [AttributeUsage(AttributeTargets.All)]
        public class DefaultAttribute : DefaultValueAttribute
        {
            /// <summary>
            /// Marks a Key128 member's default as Empty.
            /// </summary>
            public DefaultAttribute() : base(Empty) { }
            /// <summary>
            /// Passes the text with typeof(Key128) to DefaultValueAttribute, which converts it
            /// through the type's registered converter, so it follows Converter.ConvertFrom.
            /// </summary>
            public DefaultAttribute(string value) : base(typeof(Key128), value) { }
        }


        /// <summary>
        /// Lets TypeDescriptor users such as property grids edit a Key128 as text. String input is
        /// the only addition to what the base converter accepts.
        /// </summary>
        public class Converter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return (sourceType == typeof(string) || base.CanConvertFrom(context, sourceType));
            }


            public override object ConvertFrom(
                    ITypeDescriptorContext context,
                    CultureInfo culture,
                    object value)
            {
                // Null input, and text that is blank after trimming, create a fresh random key, as
                // the HelpAttribute text tells the user. Other text goes through the lenient hex
                // constructor, so "12-34" becomes a key starting 0x12 0x34 followed by zeros.
                if (value == null)
                    return NewKey();
                if (value is string)
                {
                    string s = ((string)value).Trim();
                    if (s.Length == 0)
                        return NewKey();
                    else
                        return new Key128(s);
                }
                // Non-string values fall to the base converter, which throws NotSupportedException
                // for types it cannot handle.
                return base.ConvertFrom(context, culture, value);
            }

			/// <summary>
			/// Convert string to Key128 using UserHash(string)
			/// </summary>
			public class User : TypeConverter
			{
				public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
				{
					return (sourceType == typeof(string) || base.CanConvertFrom(context, sourceType));
				}

				public override object ConvertFrom(
					   ITypeDescriptorContext context,
					   CultureInfo culture,
					   object value)
				{
					// Handles null and blank input like Converter, but other text goes through
					// UserHash. A user name becomes its hash, while a 32-digit hex string is taken
					// as the key.
					if (value == null)
						return NewKey();
					if (value is string)
					{
						string s = ((string)value).Trim();
						if (s.Length == 0)
							return NewKey();
						else
							return UserHash(s);
					}
					return base.ConvertFrom(context, culture, value);
				}
			}

			/// <summary>
			/// Convert string to Key128 using PassHash(string)
			/// </summary>
			public class Pass : TypeConverter
			{
				public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
				{
					return (sourceType == typeof(string) || base.CanConvertFrom(context, sourceType));
				}

				public override object ConvertFrom(
					   ITypeDescriptorContext context,
					   CultureInfo culture,
					   object value)
				{
					// Handles null and blank input like Converter, but other text goes through
					// PassHash.
					if (value == null)
						return NewKey();
					if (value is string)
					{
						string s = ((string)value).Trim();
						if (s.Length == 0)
							return NewKey();
						else
							return PassHash(s);
					}
					return base.ConvertFrom(context, culture, value);
				}
			}
		}


		public Key128(uint a0, uint a1, uint a2, uint a3)
        {
            k0 = a0;
            k1 = a1;
            k2 = a2;
            k3 = a3;
        }


        /// <summary>
        /// Takes the words in order k0 to k3. Any length other than exactly 4 is rejected rather
        /// than truncated or padded.
        /// </summary>
        public Key128(uint[] a)
        {
            if (a == null)
                throw new ArgumentNullException("a");
			if (a.Length != 4)
				throw new ArgumentException("Input array must be 4 (unsigned) integers.");
            k0 = a[0];
            k1 = a[1];
            k2 = a[2];
            k3 = a[3];
        }


        /// <summary>
        /// Packs the bytes four per word, most significant first. For example, bytes 0x12, 0x34,
        /// 0x56, 0x78 at the start give k0 = 0x12345678. The length must be exactly 16.
        /// </summary>
        public Key128(byte[] b)
        {
            if (b == null)
                throw new ArgumentNullException("b");
			if (b.Length != 16)
				throw new ArgumentException("Input array must be 16 bytes.");
            k0 = (uint)(((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | (uint)b[3]);
            k1 = (uint)(((uint)b[4] << 24) | ((uint)b[5] << 16) | ((uint)b[6] << 8) | (uint)b[7]);
            k2 = (uint)(((uint)b[8] << 24) | ((uint)b[9] << 16) | ((uint)b[10] << 8) | (uint)b[11]);
            k3 = (uint)(((uint)b[12] << 24) | ((uint)b[13] << 16) | ((uint)b[14] << 8) | (uint)b[15]);
		}


		/// <summary>
		/// Reads 16 bytes starting at from, one word per ARR.bigu call. The check only requires
		/// from + 16 to fit, so longer buffers are accepted.
		/// </summary>
		public Key128(byte[] b, int from)
		{
			if (b == null)
				throw new ArgumentNullException("b");
			if (from + 16 > b.Length)
				throw new ArgumentException("Input array must be 16 bytes.");
			k0 = ARR.bigu(b, from);
			k1 = ARR.bigu(b, from + 4);
			k2 = ARR.bigu(b, from + 8);
			k3 = ARR.bigu(b, from + 12);
		}


		/// <summary>
		/// Create Key128 from stream by reading 16 bytes.
		/// </summary>
		public Key128(Stream s)
        {
            // Each word comes from one ARR.U call on s, in the order k0 to k3, so the stream must
            // hold the words in that order.
            if (s == null)
                throw new ArgumentNullException("s");
            k0 = ARR.U(s);
            k1 = ARR.U(s);
            k2 = ARR.U(s);
            k3 = ARR.U(s);
        }


        /// <summary>
        /// Reads exactly 16 bytes from b in the same layout as the byte[] constructor. Nothing
        /// checks the length, so the caller must guarantee 16 readable bytes.
        /// </summary>
        unsafe public Key128(byte* b)
        {
            k0 = *b++;
            k0 = (k0 << 8) | *b++;
            k0 = (k0 << 8) | *b++;
            k0 = (k0 << 8) | *b++;
            k1 = *b++;
            k1 = (k1 << 8) | *b++;
            k1 = (k1 << 8) | *b++;
            k1 = (k1 << 8) | *b++;
            k2 = *b++;
            k2 = (k2 << 8) | *b++;
            k2 = (k2 << 8) | *b++;
            k2 = (k2 << 8) | *b++;
            k3 = *b++;
            k3 = (k3 << 8) | *b++;
            k3 = (k3 << 8) | *b++;
            k3 = (k3 << 8) | *b++;
        }


        /// <summary>
        /// Parses hex leniently. A character that is not a hex digit is skipped, but if it comes
        /// right after a first digit the whole pair is lost. Parsing stops after 16 bytes, a lone
        /// final digit is ignored, and bytes never filled stay zero. For example, "1G23" gives a
        /// first byte of 0x23, and "ab" gives 0xAB followed by fifteen zero bytes.
        /// </summary>
        public Key128(string s)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            byte[] b = new byte[16];
            for (int i = 0, j = 0; i < s.Length && j < 16; i++)
            {
                char c = s[i];
                if (c >= '0')
                {
                    byte B;
                    if (c <= '9')
                        B = (byte)(c - '0');
                    else if (((c = (char)(c & ~32)) >= 'A') && (c <= 'F'))
                        B = (byte)((c - 'A') + 10);
                    else
                        continue;
                    // Consumes the next character as the low nibble; the for loop's own increment
                    // then moves past it.
                    i++;
                    if (i >= s.Length)
                        break;
                    c = s[i];
                    B <<= 4;
                    if (c >= '0')
                    {
                        if (c <= '9')
                            B |= (byte)(c - '0');
                        else if (((c = (char)(c & ~32)) >= 'A') && (c <= 'F'))
                            B |= (byte)((c - 'A') + 10);
                        else
                            continue;
                        b[j++] = B;
                    }
                }
            }
            // Words are formed through ARR.bigu at offsets 0, 4, 8 and 12 of the parsed bytes.
            k0 = ARR.bigu(b, 0);
            k1 = ARR.bigu(b, 4);
            k2 = ARR.bigu(b, 8);
            k3 = ARR.bigu(b, 12);
        }


        /// <summary>
        /// Writes each word through ARR.bigu at offsets 0, 4, 8 and 12. A new array is built on
        /// every call, so callers may modify it freely.
        /// </summary>
        public unsafe byte[] ToByteArray()
        {
            byte[] b = new byte[16];
            ARR.bigu(b, 0, k0);
            ARR.bigu(b, 4, k1);
            ARR.bigu(b, 8, k2);
            ARR.bigu(b, 12, k3);
            return b;
        }


        /// <summary>
        /// Writes the 16 bytes most significant first, the reverse of the byte* constructor.
        /// Nothing checks the bounds of b.
        /// </summary>
        unsafe public void ToBytePtr(byte* b)
        {
            *b++ = (byte)(k0 >> 24);
            *b++ = (byte)(k0 >> 16);
            *b++ = (byte)(k0 >> 8);
            *b++ = (byte)k0;
            *b++ = (byte)(k1 >> 24);
            *b++ = (byte)(k1 >> 16);
            *b++ = (byte)(k1 >> 8);
            *b++ = (byte)k1;
            *b++ = (byte)(k2 >> 24);
            *b++ = (byte)(k2 >> 16);
            *b++ = (byte)(k2 >> 8);
            *b++ = (byte)k2;
            *b++ = (byte)(k3 >> 24);
            *b++ = (byte)(k3 >> 16);
            *b++ = (byte)(k3 >> 8);
            *b++ = (byte)k3;
        }


        /// <summary>
        /// Produces 32 uppercase hex digits without separators from ToByteArray, a form IsHash
        /// accepts and the string constructor parses.
        /// </summary>
        public override string ToString()
        {
            byte[] b = ToByteArray();
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}{7:X2}{8:X2}{9:X2}{10:X2}{11:X2}{12:X2}{13:X2}{14:X2}{15:X2}",
                            b[0], b[1], b[2], b[3], b[4], b[5], b[6], b[7], b[8], b[9], b[10], b[11], b[12], b[13], b[14], b[15]);
        }


        /// <summary>
        /// XORs the four words, so keys that Equals treats as equal always share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)(k0 ^ k1 ^ k2 ^ k3);
        }


		/// <summary>
		/// Only a boxed Key128 can be equal; null and other types give false.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			return (obj is Key128) && Equals((Key128)obj);
		}


		/// <summary>
		/// Compares word by word with short-circuit &amp;&amp;. Both operator == and operator !=
		/// route here.
		/// </summary>
		public bool Equals(Key128 key)
        {
            return (k0 == key.k0) &&
                   (k1 == key.k1) &&
                   (k2 == key.k2) &&
                   (k3 == key.k3);
        }


        /// <summary>
        /// A null argument counts as smaller, so the result is 1. Objects that are not Key128 throw
        /// instead of comparing.
        /// </summary>
        public int CompareTo(object rhs)
        {
            if (rhs == null)
                return 1;
            if (!(rhs is Key128))
                throw new ArgumentException("Comparer is not Key128", "rhs");
            return CompareTo((Key128)rhs);
        }
        /// <summary>
        /// Orders by k0, then k1, k2 and k3, as unsigned values. This matches comparing the 16-byte
        /// forms byte by byte. For example, k0 = 0x80000000 sorts after k0 = 0x7FFFFFFF.
        /// </summary>
        public int CompareTo(Key128 rhs)
        {
            if (k0 < rhs.k0)
                return -1;
            if (k0 > rhs.k0)
                return 1;
            if (k1 < rhs.k1)
                return -1;
            if (k1 > rhs.k1)
                return 1;
            if (k2 < rhs.k2)
                return -1;
            if (k2 > rhs.k2)
                return 1;
            if (k3 < rhs.k3)
                return -1;
            if (k3 > rhs.k3)
                return 1;
            return 0;
        }


        public static bool operator ==(Key128 a, Key128 b)
        {
            return a.Equals(b);
        }


        public static bool operator !=(Key128 a, Key128 b)
        {
            return !a.Equals(b);
        }


        /// <summary>
        /// Uses the 16 bytes of a new Guid through the byte[] constructor, giving a different key
        /// on each call.
        /// </summary>
        public static Key128 NewKey()
        {
            return new Key128(Guid.NewGuid().ToByteArray());
        }


        /// <summary>
        /// XORs each pair of words and ORs the four results, so every word is always processed and
        /// any differing bit leaves a nonzero value. For example, keys differing only by 1 in k3
        /// give x3 = 1 and y2 = 1, hence false.
        /// </summary>
        public bool SecureEquals(Key128 rhs)
        {
            uint x0 = k0 ^ rhs.k0;
            uint x1 = k1 ^ rhs.k1;
            uint x2 = k2 ^ rhs.k2;
            uint x3 = k3 ^ rhs.k3;
            uint y0 = x0 | x1;
            uint y1 = x2 | x3;
            uint y2 = y0 | y1;
            return (y2 == 0);
        }
    }

    // Key192
    [Serializable]
    [TypeConverter(typeof(Key192.Converter))]
    [HelpAttribute("Enter empty string to generate new key", "Zadejte prázdný řetězec pro vygenerování nového klíče")]
    public struct Key192 : IComparable, IComparable<Key192>, IEquatable<Key192>
    {
		/// <summary>
		/// Converts text like Key128.Converter: null or blank text makes a new random key, and
		/// other text is parsed as hex into 24 bytes.
		/// </summary>
		public class Converter : TypeConverter
		{
			public override bool CanConvertFrom(
					ITypeDescriptorContext context,
					Type sourceType)
			{
				return (sourceType == typeof(string) || base.CanConvertFrom(context, sourceType));
			}


			public override object ConvertFrom(
					ITypeDescriptorContext context,
					CultureInfo culture,
					object value)
			{
				if (value == null)
				{
					return NewKey();
				}
				if (value is string)
				{
					string s = ((string)value).Trim();
					if (s.Length == 0)
					{
						return NewKey();
					}
					else
					{
						return new Key192(s);
					}
				}
				return base.ConvertFrom(context, culture, value);
			}
		}


		/// <summary>
		/// Default value with all six words zero.
		/// </summary>
		public static readonly Key192 Empty = default;


        // Let`s expose key items as public fields since they are not mutable anyway. (Should be). Remember that this is value type.
        public uint k0;
        public uint k1;
        public uint k2;
        public uint k3;
        public uint k4;
        public uint k5;


        public Key192(uint a0, uint a1, uint a2, uint a3, uint a4, uint a5)
        {
            k0 = a0;
            k1 = a1;
            k2 = a2;
            k3 = a3;
            k4 = a4;
            k5 = a5;
        }


        /// <summary>
        /// Requires exactly six words, taken in order k0 to k5.
        /// </summary>
        public Key192(uint[] a)
        {
            if (a == null)
                throw new ArgumentNullException("a");
			if (a.Length != 6)
				throw new ArgumentException("Input array must be 6 (unsigned) integers.");
            k0 = a[0];
            k1 = a[1];
            k2 = a[2];
            k3 = a[3];
            k4 = a[4];
            k5 = a[5];
        }

        /// <summary>
        /// Uses the same most-significant-first packing as Key128, over exactly 24 bytes into six
        /// words.
        /// </summary>
        public Key192(byte[] b)
        {
            if (b == null)
                throw new ArgumentNullException("b");
			if (b.Length != 24)
				throw new ArgumentException("Input array must be 24 bytes.");
            k0 = (uint)(((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | (uint)b[3]);
            k1 = (uint)(((uint)b[4] << 24) | ((uint)b[5] << 16) | ((uint)b[6] << 8) | (uint)b[7]);
            k2 = (uint)(((uint)b[8] << 24) | ((uint)b[9] << 16) | ((uint)b[10] << 8) | (uint)b[11]);
            k3 = (uint)(((uint)b[12] << 24) | ((uint)b[13] << 16) | ((uint)b[14] << 8) | (uint)b[15]);
            k4 = (uint)(((uint)b[16] << 24) | ((uint)b[17] << 16) | ((uint)b[18] << 8) | (uint)b[19]);
            k5 = (uint)(((uint)b[20] << 24) | ((uint)b[21] << 16) | ((uint)b[22] << 8) | (uint)b[23]);
        }

        /// <summary>
        /// Reads 24 bytes from b without bounds checks, most significant byte of each word first.
        /// </summary>
        unsafe public Key192(byte* b)
        {
            k0 = *b++;
            k0 = (k0 << 8) | *b++;
            k0 = (k0 << 8) | *b++;
            k0 = (k0 << 8) | *b++;
            k1 = *b++;
            k1 = (k1 << 8) | *b++;
            k1 = (k1 << 8) | *b++;
            k1 = (k1 << 8) | *b++;
            k2 = *b++;
            k2 = (k2 << 8) | *b++;
            k2 = (k2 << 8) | *b++;
            k2 = (k2 << 8) | *b++;
            k3 = *b++;
            k3 = (k3 << 8) | *b++;
            k3 = (k3 << 8) | *b++;
            k3 = (k3 << 8) | *b++;
            k4 = *b++;
            k4 = (k4 << 8) | *b++;
            k4 = (k4 << 8) | *b++;
            k4 = (k4 << 8) | *b++;
            k5 = *b++;
            k5 = (k5 << 8) | *b++;
            k5 = (k5 << 8) | *b++;
            k5 = (k5 << 8) | *b++;
        }

        /// <summary>
        /// Parses hex with the same lenient rules as Key128's string constructor but fills up to 24
        /// bytes. Digits beyond the 24th byte are ignored, and unfilled bytes stay zero.
        /// </summary>
        public Key192(string s)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            byte[] b = new byte[24];
            for (int i = 0, j = 0; i < s.Length && j < 24; i++)
            {
                char c = s[i];
                if (c >= '0')
                {
                    byte B;
                    if (c <= '9')
                        B = (byte)(c - '0');
                    else if (((c = (char)(c & ~32)) >= 'A') && (c <= 'F'))
                        B = (byte)((c - 'A') + 10);
                    else
                        continue;
                    i++;
                    if (i >= s.Length)
                        break;
                    c = s[i];
                    B <<= 4;
                    if (c >= '0')
                    {
                        if (c <= '9')
                            B |= (byte)(c - '0');
                        else if (((c = (char)(c & ~32)) >= 'A') && (c <= 'F'))
                            B |= (byte)((c - 'A') + 10);
                        else
                            continue;
                        b[j++] = B;
                    }
                }
            }
            k0 = ARR.bigu(b, 0);
            k1 = ARR.bigu(b, 4);
            k2 = ARR.bigu(b, 8);
            k3 = ARR.bigu(b, 12);
            k4 = ARR.bigu(b, 16);
            k5 = ARR.bigu(b, 20);
        }

        /// <summary>
        /// Writes six words at offsets 0 to 20 and returns them as a new 24-byte array.
        /// </summary>
        public unsafe byte[] ToByteArray()
        {
            byte[] b = new byte[24];
            ARR.bigu(b, 0, k0);
            ARR.bigu(b, 4, k1);
            ARR.bigu(b, 8, k2);
            ARR.bigu(b, 12, k3);
            ARR.bigu(b, 16, k4);
            ARR.bigu(b, 20, k5);
            return b;
        }

        /// <summary>
        /// Writes 24 bytes without bounds checks, the reverse of the byte* constructor.
        /// </summary>
        unsafe public void ToBytePtr(byte* b)
        {
            *b++ = (byte)(k0 >> 24);
            *b++ = (byte)(k0 >> 16);
            *b++ = (byte)(k0 >> 8);
            *b++ = (byte)k0;
            *b++ = (byte)(k1 >> 24);
            *b++ = (byte)(k1 >> 16);
            *b++ = (byte)(k1 >> 8);
            *b++ = (byte)k1;
            *b++ = (byte)(k2 >> 24);
            *b++ = (byte)(k2 >> 16);
            *b++ = (byte)(k2 >> 8);
            *b++ = (byte)k2;
            *b++ = (byte)(k3 >> 24);
            *b++ = (byte)(k3 >> 16);
            *b++ = (byte)(k3 >> 8);
            *b++ = (byte)k3;
            *b++ = (byte)(k4 >> 24);
            *b++ = (byte)(k4 >> 16);
            *b++ = (byte)(k4 >> 8);
            *b++ = (byte)k4;
            *b++ = (byte)(k5 >> 24);
            *b++ = (byte)(k5 >> 16);
            *b++ = (byte)(k5 >> 8);
            *b++ = (byte)k5;
        }

        /// <summary>
        /// Gives 48 uppercase hex digits, a form the string constructor parses.
        /// </summary>
        public override string ToString()
        {
            byte[] b = ToByteArray();
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}{7:X2}{8:X2}{9:X2}{10:X2}{11:X2}{12:X2}{13:X2}{14:X2}{15:X2}{16:X2}{17:X2}{18:X2}{19:X2}{20:X2}{21:X2}{22:X2}{23:X2}",
                            b[0], b[1], b[2], b[3], b[4], b[5], b[6], b[7], b[8], b[9], b[10], b[11], b[12], b[13], b[14], b[15], b[16], b[17], b[18], b[19], b[20], b[21], b[22], b[23]);
        }




        /// <summary>
        /// XORs all six words, which stays consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)(k0 ^ k1 ^ k2 ^ k3 ^ k4 ^ k5);
        }


		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			return (obj is Key192) && Equals((Key192)obj);
		}


		public bool Equals(Key192 key)
        {
            return (k0 == key.k0) &&
                   (k1 == key.k1) &&
                   (k2 == key.k2) &&
                   (k3 == key.k3) &&
                   (k4 == key.k4) &&
                   (k5 == key.k5);
        }


        /// <summary>
        /// Null sorts before every key; other objects that are not Key192 throw.
        /// </summary>
        public int CompareTo(object rhs)
        {
            if (rhs == null)
                return 1;
            if (!(rhs is Key192))
                throw new ArgumentException("Comparer is not Key192", "rhs");
            return CompareTo((Key192)rhs);
        }
        /// <summary>
        /// Orders lexicographically over k0 to k5 as unsigned words.
        /// </summary>
        public int CompareTo(Key192 rhs)
        {
            if (k0 < rhs.k0)
                return -1;
            if (k0 > rhs.k0)
                return 1;
            if (k1 < rhs.k1)
                return -1;
            if (k1 > rhs.k1)
                return 1;
            if (k2 < rhs.k2)
                return -1;
            if (k2 > rhs.k2)
                return 1;
            if (k3 < rhs.k3)
                return -1;
            if (k3 > rhs.k3)
                return 1;
            if (k4 < rhs.k4)
                return -1;
            if (k4 > rhs.k4)
                return 1;
            if (k5 < rhs.k5)
                return -1;
            if (k5 > rhs.k5)
                return 1;
            return 0;
        }


        public static bool operator ==(Key192 a, Key192 b)
        {
            return a.Equals(b);
        }


        public static bool operator !=(Key192 a, Key192 b)
        {
            return !a.Equals(b);
        }


        /// <summary>
        /// Takes all four words of the first new key and the first two words of the second. The
        /// second key's k2 and k3 are discarded.
        /// </summary>
        public static Key192 NewKey()
        {
            Key128 k0 = Key128.NewKey();
            Key128 k1 = Key128.NewKey();
            return new Key192(k0.k0, k0.k1, k0.k2, k0.k3, k1.k0, k1.k1);
        }
    }
}
