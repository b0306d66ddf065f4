/*
 * Converts yes/no values to and from strings for TypeConverter use. EnumYesNoConverter serves
 * either bool or the YesNo enum, depending on the type passed to its constructor, and the Bool*
 * converters serve bool with different display words. Output text depends on the culture: null,
 * neutral or invariant cultures give lowercase words, cultures whose LCID low byte is 0x09 give
 * capitalised words, two specific LCIDs get their own pair, and the rest go to the base converter.
 * String parsing always goes through BoolYesNoConverter.Convert, which looks only at the first
 * significant character.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Solvario
{
public class EnumYesNoConverter : FireEnum
{
	public EnumYesNoConverter(Type type)
		: base(type)
	{
	}

	public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
	{
		// Cached in Values on first call; the element type follows EnumType, so a bool property
		// gets true/false and any other gets Yes/No.
		if (Values == null) {
			if (typeof(bool) == EnumType) {
				Values = new TypeConverter.StandardValuesCollection(bvals);
			} else {
				Values = new TypeConverter.StandardValuesCollection(values);
			}
		}

		return Values;
	}

	public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
	{
		if (destinationType == typeof(bool)) {
			return true;
		}

		return base.CanConvertTo(context, destinationType);
	}

	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		// value must be a boxed bool or YesNo; this cast runs before destinationType is checked,
		// so any other value throws even for non-string targets.
		YesNo yn = (value is bool ? (bool)value ? YesNo.Yes : YesNo.No : (YesNo)value);
		if (destinationType == typeof(string)) {
			if (culture == null || culture.IsNeutralCulture || culture.LCID == CultureInfo.InvariantCulture.LCID) {
				return yn == YesNo.Yes ? "yes" : "no";
			}

			// The cast keeps only the low byte, so 0x0409 and 0x0809 both match 0x9.
			if ((byte)culture.LCID == 0x9) {
				return yn == YesNo.Yes ? "Yes" : "No";
			}
			if (culture.LCID == 0x0405 || culture.LCID == 0x041B) {
				return yn == YesNo.Yes ? "Ano" : "Ne";
			}
		}

		return base.ConvertTo(context, culture, value, destinationType);
	}

	public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
	{
		if (sourceType == typeof(bool)) {
			return true;
		}

		return base.CanConvertFrom(context, sourceType);
	}

	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		if (value is string str) {
			if (BoolYesNoConverter.Convert(str)) {
				// The result type follows EnumType, so a bool property receives a bool and any
				// other receives a YesNo.
				return typeof(bool) == EnumType ? (object)true : YesNo.Yes;
			}
			else {
				return typeof(bool) == EnumType ? (object)false : YesNo.No;
			}
		}

		return base.ConvertFrom(context, culture, value);
	}

	private static YesNo[] values = { YesNo.Yes, YesNo.No };
	private static bool[] bvals = { true, false };
}

public class BoolYesNoConverter : BooleanConverter
{
	static public bool Convert(string str)
	{
		// Whitespace and symbol characters such as '+' are skipped, but '-' is punctuation and is
		// not. The first other character decides, so " +1" gives true, "-1" and "no" give false,
		// and an empty or all-blank string gives false.
		foreach (var c in str) {
			if (char.IsWhiteSpace(c) || char.IsSymbol(c)) continue;
			if (c == 'y' || c == 'Y' || c == 'a' || c == 'A' || c == 't' || c == 'T' ||
					c == 'e' || c == 'E' || c == 'p' || c == 'P' || (c > '0' && c <= '9')) {
				return true;
			}
			// Any other first significant character ends the scan with false, for example the 'o'
			// of "on".
			return false;
		}
		return false;
	}

	/// <summary>
	/// Every string these converters write parses back to its value: each true word starts with a
	/// listed letter, and no false word ("no", "Ne", "false", "disable", "Zakaž") does.
	/// </summary>
	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		if (value is string str) {
			return Convert(str);
		}

		return base.ConvertFrom(context, culture, value);
	}

	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		bool bv = (bool)value;
		if (destinationType == typeof(string)) {
			if (culture == null || culture.IsNeutralCulture || culture.LCID == CultureInfo.InvariantCulture.LCID) {
				return bv ? "yes" : "no";
			}

			if ((byte)culture.LCID == 0x9) {
				return bv ? "Yes" : "No";
			}
			if (culture.LCID == 0x0405 || culture.LCID == 0x041B) {
				return bv ? "Ano" : "Ne";
			}
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}
}

public class BoolTrueFalseConverter : BoolYesNoConverter
{
	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		bool bv = (bool)value;

		if (destinationType == typeof(string)) {
			if (culture == null || culture.IsNeutralCulture || culture.LCID == CultureInfo.InvariantCulture.LCID) {
				// Only this branch uses true/false; the other culture branches still give Yes/No
				// and Ano/Ne.
				return bv ? "true" : "false";
			}

			if ((byte)culture.LCID == 0x9) {
				return bv ? "Yes" : "No";
			}
			if (culture.LCID == 0x0405 || culture.LCID == 0x041B) {
				return bv ? "Ano" : "Ne";
			}
		}

		return base.ConvertTo(context, culture, value, destinationType);
	}
}

public class BoolEnableDisableConverter : BoolYesNoConverter
{
	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		bool bv = (bool)value;
		if (destinationType == typeof(string)) {
			if (culture == null || culture.IsNeutralCulture || culture.LCID == CultureInfo.InvariantCulture.LCID) {
				return bv ? "enable" : "disable";
			}

			if ((byte)culture.LCID == 0x9) {
				return bv ? "Enable" : "Disable";
			}
			if (culture.LCID == 0x0405 || culture.LCID == 0x041B) {
				return bv ? "Povol" : "Zakaž";
			}
		}

		return base.ConvertTo(context, culture, value, destinationType);
	}
}
}
