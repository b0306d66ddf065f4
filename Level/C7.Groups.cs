/*
 * Tracks which object properties refer to each group. GroupRef pairs an object with a property
 * name, compares by both parts, and renders a readable label for the grid. Group holds these pairs
 * for one group index inside its owning list. Every change drops the group's cached descriptors,
 * and a change that turns the group from empty to non-empty or back also drops the owner's cache.
 */
using System;
using System.Drawing.Design;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Solvario;
using static Solvario.Notifying;

namespace Level
{
	public partial class C7
	{
		[TypeConverter(typeof(GroupRef.Converter))]
		[Editor(typeof(UITypeEditor), typeof(UITypeEditor))]
		public struct GroupRef
		{
			internal Obj obj;
			internal string prop;
			
			public Obj Object { get { return obj; } }
			public string Property { get { return prop; } }

			public string Info
			{
				get
				{
					// Without an object, the bare property name is the label.
					if (obj == null) return prop;
					string info = TYPE.GetDisplayName(obj, prop);
					if (prop == "Target")
					{
						EnableGroup cmd = obj as EnableGroup;
						// Enable commands that target the group show their mode in brackets, and
						// executables whose group is above 127 get a [NOT] suffix.
						if (cmd != null) info = STR.Invariant("{0} ({1})", info, FireEnum.Convert(cmd.Mode));
					}
					else if (prop == "Group")
					{
						Executable ex = obj as Executable;
						if (ex != null && ex.Group > 127) info += " [NOT]";
					}
					return info;
				}
			}

			public override bool Equals(object it)
			{
				if (it == null || !(it is GroupRef)) return false; 
				GroupRef item = (GroupRef)it;
				return obj == item.obj && prop == item.prop;
			}

			public override int GetHashCode()
			{
				// Combines the same two parts that Equals checks, with a null object counting as
				// 0.
				return (obj != null ? obj.GetHashCode() : 0) ^ prop.GetHashCode();
			}

			public class Converter : TypeConverter
			{
				public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
				{
					return destinationType == typeof(string) ? ((GroupRef)value).Info : base.ConvertTo(context, culture, value, destinationType);
				}

				public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
				{
					// Text input is not supported, so any value converts to null.
					return null;
				}
			}
		}

		[Props("")]
		[XmlPropsAttribute("")]
		[TypeConverter(typeof(Group.Converter))]
		[Editor(typeof(UITypeEditor), typeof(UITypeEditor))]
		public partial class Group : ListCore<GroupRef>, ICollection<GroupRef>
		{
			internal GroupList owner;
			internal int index;
			/// <summary>
			/// Cached descriptors for this group, reset by every change.
			/// </summary>
			PropertyDescriptor[] props;


			internal Group(GroupList owner, int index)
			{
				this.owner = owner;
				this.index = index;
			}

			internal void Clear()
			{
				// Only a non-empty group touches the caches, so clearing an empty group changes
				// nothing.
				if (Count == 0) return;
				owner.cprops = null;
				props = null;
				ClearCore();
			}

			internal void Add(Obj obj, string prop)
			{
				// The owner cache is dropped only for the first entry, since only then does the
				// group start to count as non-empty.
				if (Count == 0) owner.cprops = null;
				props = null;
				AddCore(new GroupRef() { obj = obj, prop = prop });
			}

			internal void Remove(Obj obj, string prop)
			{
				props = null;
				RemoveCore(new GroupRef() { obj = obj, prop = prop });
				// Checked after removal, so the owner cache resets when the last entry leaves.
				if (Count == 0) owner.cprops = null;
			}
		}
	}
}
