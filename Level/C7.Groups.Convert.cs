/*
 * Turns group numbers stored as bytes into text and back for the property grid, and lists a
 * group's member properties as expandable sub-properties. The low seven bits pick the group, and
 * 127 stands for no group. GroupTargetConverter also strips the high bit from parsed input and
 * shows a group of 127 or 255 as blank text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

using Solvario;

namespace Level
{
	public partial class C7
	{
		public class GroupConverter : TypeConverter
		{
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
			{
				return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
			}

			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
			{
				string text = value as string;
				if (text != null) return Group.Parse(text);
				return base.ConvertFrom(context, culture, value);
			}

			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				if (destinationType == typeof(string))
					return Group.Format((byte)value);
				return base.ConvertTo(context, culture, value, destinationType);
			}

			public override bool GetPropertiesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
			{
				// The high bit is masked off before indexing, so 130 opens group 2. A value of
				// 127, or a missing context, owner or root, yields an empty list.
				byte grp = (byte)((byte)value & 127);
				if (context == null || grp == 127) return PropertyDescriptorCollection.Empty;
				IC7 obj = context.Instance as IC7;
				if (obj == null) return PropertyDescriptorCollection.Empty;
				C7 root = obj.Root;
				if (root == null) return PropertyDescriptorCollection.Empty;
				return new PropertyDescriptorCollection(root.grps[grp].Props);
			}
		}

		public class GroupTargetConverter : GroupConverter
		{
			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
			{
				// The parsed byte loses its high bit, so a target never stores the high-bit form.
				byte grp = (byte)base.ConvertFrom(context, culture, value);
				return (byte)(grp & 127);
			}

			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				// Both 127 and 255 display as empty text.
				if (destinationType == typeof(string) && ((byte)value & 127) == 127)
					return "";
				return base.ConvertTo(context, culture, value, destinationType);
			}
		}
	}
}
