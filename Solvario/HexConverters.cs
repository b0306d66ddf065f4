using System;
using System.ComponentModel;
using System.Globalization;

namespace Solvario
{
    /// <summary>
    /// Shows an unsigned number as hexadecimal digits, padded to its width, and reads it back with
    /// or without a 0x prefix.
    /// </summary>
    public class Hex64Converter : UInt64Converter
    {
        protected virtual int Digits { get { return 16; } }

        protected virtual object FromUInt64(ulong v) { return v; }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Non-string values go to UInt64Converter unchanged.
            if (!(value is string s)) return base.ConvertFrom(context, culture, value);
            s = s.Trim();
            // The prefix is optional and case-insensitive; a blank string or a bare "0x" reads as
            // 0.
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) s = s.Substring(2);
            // ulong.Parse throws on non-hex digits or on more than 16 significant digits.
            return FromUInt64(s.Length == 0 ? 0 : ulong.Parse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Strings are excluded so that they are not converted as numbers. Digits is a minimum
            // width, so 255 with Digits 8 gives "000000FF".
            if (destinationType == typeof(string) && value is IConvertible c && !(value is string))
                return c.ToUInt64(CultureInfo.InvariantCulture).ToString("X" + Digits, CultureInfo.InvariantCulture);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    public class Hex32Converter : Hex64Converter
    {
        protected override int Digits { get { return 8; } }
        /// <summary>
        /// The checked cast throws OverflowException for values wider than 32 bits, such as
        /// "1FFFFFFFF".
        /// </summary>
        protected override object FromUInt64(ulong v) { return checked((uint)v); }
    }

    public class Hex16Converter : Hex64Converter
    {
        protected override int Digits { get { return 4; } }
        protected override object FromUInt64(ulong v) { return checked((ushort)v); }
    }

    public class Hex8Converter : Hex64Converter
    {
        protected override int Digits { get { return 2; } }
        protected override object FromUInt64(ulong v) { return checked((byte)v); }
    }
}
