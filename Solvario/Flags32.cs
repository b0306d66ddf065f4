/*
 * A 32-bit flag set stored as an int and addressed with uint masks, offering bit tests, bitwise
 * operators, conversions and lock-free setting and clearing of bits. The Sync and Cond methods
 * update the field with compare-and-swap retries: one attempt, then on multiprocessor machines ten
 * more with growing SpinWait pauses, then unbounded retries with Thread.Sleep between them.
 * Because the type is a struct, those methods change the instance they run on, so they must be
 * called on a variable, field or array element rather than on a copy.
 */
namespace Solvario
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Runtime.CompilerServices;
	using System.Threading;

	public struct Flags32 : IFormattable, IEquatable<Flags32>, IComparable<Flags32>
	{
		public int data;

		#region Placeholders

		/// <summary>
		/// Single-bit masks, from F0 = 1 to F31 = 0x80000000. Combine them with | to test or change
		/// several bits at once.
		/// </summary>
		public const uint F0 = 1u << 0;
		public const uint F1 = 1u << 1;
		public const uint F2 = 1u << 2;
		public const uint F3 = 1u << 3;
		public const uint F4 = 1u << 4;
		public const uint F5 = 1u << 5;
		public const uint F6 = 1u << 6;
		public const uint F7 = 1u << 7;
		public const uint F8 = 1u << 8;
		public const uint F9 = 1u << 9;
		public const uint F10 = 1u << 10;
		public const uint F11 = 1u << 11;
		public const uint F12 = 1u << 12;
		public const uint F13 = 1u << 13;
		public const uint F14 = 1u << 14;
		public const uint F15 = 1u << 15;
		public const uint F16 = 1u << 16;
		public const uint F17 = 1u << 17;
		public const uint F18 = 1u << 18;
		public const uint F19 = 1u << 19;
		public const uint F20 = 1u << 20;
		public const uint F21 = 1u << 21;
		public const uint F22 = 1u << 22;
		public const uint F23 = 1u << 23;
		public const uint F24 = 1u << 24;
		public const uint F25 = 1u << 25;
		public const uint F26 = 1u << 26;
		public const uint F27 = 1u << 27;
		public const uint F28 = 1u << 28;
		public const uint F29 = 1u << 29;
		public const uint F30 = 1u << 30;
		public const uint F31 = 1u << 31;

		#endregion

		public Flags32(uint data)
		{
			this.data = (int)data;
		}

		public Flags32(Flags32 src)
		{
			this.data = src.data;
		}

		#region Gateway

		/// <summary>
		/// The getter is true only when every bit of mask is set; masks are uint so F31 fits. The
		/// setter sets or clears all bits of mask.
		/// </summary>
		public bool this[uint mask]
		{
			get
			{
				return ((uint)this.data & mask) == mask; // in case (mask > int.MaxValue)
			}
			set
			{
				if (value)
					this.data |= (int)mask;
				else
					this.data &= ~(int)mask;
			}
		}

		/// <summary>
		/// With mask 0, All and None return true and Any returns false.
		/// </summary>
		public bool All(uint mask)
		{
			return ((uint)this.data & mask) == mask;
		}

		public bool Any(uint mask)
		{
			return ((uint)this.data & mask) != 0;
		}

		public bool None(uint mask)
		{
			return ((uint)this.data & mask) == 0;
		}

		#endregion

		#region Operators

		public static implicit operator Flags32(uint src)
		{
			return new Flags32(src);
		}

		public static implicit operator uint (Flags32 src)
		{
			return (uint)src.data;
		}

		/// <summary>
		/// True when any bit is set, so a Flags32 can be used directly as a condition.
		/// </summary>
		public static implicit operator bool (Flags32 src)
		{
			return src.data != 0;
		}

		public static Flags32 operator &(Flags32 a, Flags32 b)
		{
			return new Flags32((uint)a.data & (uint)b.data);
		}

		public static Flags32 operator |(Flags32 a, Flags32 b)
		{
			return new Flags32((uint)a.data | (uint)b.data);
		}

		public static Flags32 operator ^(Flags32 a, Flags32 b)
		{
			return new Flags32((uint)a.data ^ (uint)b.data);
		}

		public static Flags32 operator &(Flags32 a, uint b)
		{
			return new Flags32((uint)a.data & b);
		}

		public static Flags32 operator |(Flags32 a, uint b)
		{
			return new Flags32((uint)a.data | b);
		}

		public static Flags32 operator ^(Flags32 a, uint b)
		{
			return new Flags32((uint)a.data ^ b);
		}

		#endregion

		/// <summary>
		/// Retries until the compare-and-swap succeeds. The new value is recomputed from a fresh
		/// read on every attempt, so bits changed by other threads in the meantime are kept.
		/// </summary>
		public void SyncSet(uint msk, bool value)
		{
			var cmp = (uint)this.data;
			var val = value ? cmp | msk : cmp & ~msk;
			if (cmp == Interlocked.CompareExchange(ref this.data, (int)val, (int)cmp))
				return;
			if (Environment.ProcessorCount > 1)
			{
				var spins = 0u;
				do
				{
					cmp = (uint)this.data;
					val = value ? cmp | msk : cmp & ~msk;
					if (cmp == Interlocked.CompareExchange(ref this.data, (int)val, (int)cmp))
						return;
					// SpinWait grows by 20 per attempt, from 20 to 200 iterations, over ten
					// attempts.
					spins += 20;
					Thread.SpinWait((int)spins);
				} while (spins < 200);
			}
			var sleep = 0u;
			do
			{
				cmp = (uint)this.data;
				val = value ? cmp | msk : cmp & ~msk;
				if (cmp == Interlocked.CompareExchange(ref this.data, (int)val, (int)cmp))
					return;
				Thread.Sleep((int)sleep >> 4);
			} while (true);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SyncSet(uint msk)
		{
			this.SyncSet(msk, true);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SyncClr(uint msk)
		{
			this.SyncSet(msk, false);
		}

		/// <summary>
		/// Works like SyncSet, but returns false without writing when the bits are already in the
		/// requested state, and true only when this call changed them. Example: with data 1,
		/// CondSet(F0) returns false, while CondSet(F1) returns true and data becomes 3.
		/// </summary>
		public bool CondSet(uint msk, bool value)
		{
			var cmp = (uint)this.data;
			var val = value ? cmp | msk : cmp & ~msk;
			if (cmp == val)
				return false;
			if (cmp == Interlocked.CompareExchange(ref this.data, (int)val, (int)cmp))
				return true;
			if (Environment.ProcessorCount > 1)
			{
				var spins = 0u;
				do
				{
					cmp = (uint)this.data;
					val = value ? cmp | msk : cmp & ~msk;
					if (cmp == val)
						return false;
					if (cmp == Interlocked.CompareExchange(ref this.data, (int)val, (int)cmp))
						return true;
					spins += 20;
					Thread.SpinWait((int)spins);
				} while (spins < 200);
			}
			var sleep = 0u;
			do
			{
				cmp = (uint)this.data;
				val = value ? cmp | msk : cmp & ~msk;
				if (cmp == val)
					return false;
				if (cmp == Interlocked.CompareExchange(ref this.data, (int)val, (int)cmp))
					return true;
				Thread.Sleep((int)sleep >> 4);
			} while (true);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool CondSet(uint msk)
		{
			return this.CondSet(msk, true);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool CondClr(uint msk)
		{
			return this.CondSet(msk, false);
		}

		public override string ToString()
		{
			// Always eight hex digits; for example, data 255 gives "[000000FF]".
			return string.Format(CultureInfo.InvariantCulture, "[{0:X8}]", this.data);
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			return this.data.ToString(format, formatProvider);
		}

		public bool Equals(Flags32 other)
		{
			return this.data == other.data;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Checked")]
		public override bool Equals(object obj)
		{
			// Accepts a Flags32, a uint, an int, or any other IConvertible converted with ToInt32
			// under the invariant culture. Null and non-convertible objects compare unequal.
			var other = obj as Flags32?;
			if (other.HasValue) return (this.data == other.Value.data);
			var flags = obj as uint?;
			if (flags != null) return (this.data == (int)flags.Value);
			var number = obj as int?;
			if (number != null) return (this.data == number.Value);
			var convert = (obj as IConvertible);
			return (convert != null) ? (this.data == convert.ToInt32(CultureInfo.InvariantCulture)) : false;
		}

		/// <summary>
		/// The comparison is signed: a value with F31 set is negative and sorts before one without
		/// it.
		/// </summary>
		public int CompareTo(Flags32 other)
		{
			return this.data.CompareTo(other.data);
		}

		public override int GetHashCode()
		{
			return this.data;
		}
	}
}
