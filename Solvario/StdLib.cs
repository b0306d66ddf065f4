using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;

namespace Solvario
{
	#region FireMath

	public static class FireMath
	{
		/// <summary>
		/// These are masks for the upper half of each width, used by BitLen to test which half
		/// holds set bits.
		/// </summary>
		public const uint U32TopHalf = 0xffff0000u;
		public const int I32TopHalf = unchecked((int)0xffff0000u);
		public const ushort U16TopByte = 0xff00;
		public const short I16TopByte = unchecked((short)0xff00);
		public const byte U8TopNibble = 0xf0;
		public const sbyte I8TopNibble = unchecked((sbyte)0xf0);

		public const double PI = Math.PI;

		/// <summary>
		/// Conversion from radians to degree (pre-computed to save time).
		/// </summary>
		public const double DEG = 180 / PI;

		/// <summary>
		/// Return the minimum number of bits required to represent n
		/// in binary, assuming 2's complement encoding. For instance:
		///
		/// 	BitLen(0) == 0
		/// 	BitLen(1) == 1
		/// 	BitLen(-1) == 0
		/// 	BitLen(2) == 2
		/// 	BitLen(7) == 3
		/// 	BitLen(8) == 4
		/// 	BitLen(-8) == 3
		/// </summary>
		public static int BitLen(int n)
		{
			// Binary search for the highest significant bit: each test halves the remaining width
			// (16, 8, 4, 2, 1). For example, with n=8, the test against 12 gives c=2 and n=2, the
			// test against 2 gives c=3 and n=1, and the return is 4.
			int c = 0;
			if (n < 0) n = ~n;

			if (0 != (n & I32TopHalf)) {
				n >>= c = 16;
			}

			if (0 != (n & I16TopByte)) {
				c += 8;
				n >>= 8;
			}

			if (0 != (n & I8TopNibble)) {
				c += 4;
				n >>= 4;
			}

			if (0 != (n & 12)) {
				c += 2;
				n >>= 2;
			}

			if (0 != (n & 2)) {
				++c;
				n >>= 1;
			}

			// The last bit left in n adds one for the topmost set bit itself.
			return c + (n & 1);
		}

		#region float/bits conversion

		/// <summary>
		/// Convert floating-point value to bits
		/// </summary>
		public unsafe static uint bits(this float v)
		{
			// This reinterprets the IEEE-754 storage with no numeric conversion. For example, 1.0f
			// gives 0x3F800000. It requires compiling with unsafe code enabled.
			return *(uint*)&v;
		}

		/// <summary>
		/// Convert floating-point value to bits
		/// </summary>
		public unsafe static ulong bits(this double v)
		{
			return *(ulong*)&v;
		}

		/// <summary>
		/// Convert floating-point value to bits
		/// </summary>
		public unsafe static float bits2float(this uint v)
		{
			return *(float*)&v;
		}

		/// <summary>
		/// Convert floating-point value to bits
		/// </summary>
		public unsafe static double bits2double(this ulong v)
		{
			return *(double*)&v;
		}

		#endregion
		#region Integer Conversion Extensions

		public static bool bit(this uint v, int i)
		{
			// C# masks an int shift count to 5 bits, so i should be in 0..31. An i of 32 tests bit
			// 0.
			return 0 != (v & (1 << i));
		}

		public static byte b0(this uint v)
		{
			return unchecked((byte)v);
		}

		public static byte b1(this uint v)
		{
			return unchecked((byte)(v >> 8));
		}

		public static byte b2(this uint v)
		{
			return unchecked((byte)(v >> 16));
		}

		public static byte b3(this uint v)
		{
			return unchecked((byte)(v >> 24));
		}

		public static ushort lo(this uint v)
		{
			return unchecked((ushort)(v));
		}

		public static ushort hi(this uint v)
		{
			return unchecked((ushort)(v >> 16));
		}

		public static ushort w1(this uint v)
		{
			// This takes the middle 16 bits. For example, 0x11223344 gives 0x2233.
			return unchecked((ushort)(v >> 8));
		}

		public static uint lo(this ulong v)
		{
			return unchecked((uint)(v));
		}

		public static uint hi(this ulong v)
		{
			return unchecked((uint)(v >> 32));
		}

		public static ushort swap(this ushort v)
		{
			return unchecked((ushort)(((v >> 8) | (v << 8))));
		}

		/// <summary>
		/// Byte-swap an integer
		/// </summary>
		public static uint swap(this uint v)
		{
			// Each half is byte-swapped and the halves trade places. For example, 0x11223344 gives
			// 0x44332211.
			return unchecked(((((uint)swap(lo(v))) << 16) | (uint)swap(hi(v))));
		}

		/// <summary>
		/// Byte-swap an integer
		/// </summary>
		public static int swap(this int v)
		{
			return unchecked((int)swap((uint)v));
		}

		/// <summary>
		/// Byte-swap a long number
		/// </summary>
		public static ulong swap(this ulong v)
		{
			// This is the 64-bit form of the same scheme: the swapped low word becomes the high
			// word.
			return unchecked((ulong)((ulong)swap(lo(v)) << 32 | (ulong)swap(hi(v))));
		}

		public static double xmul(this uint v, double f)
		{
			// The all-ones value yields NaN instead of a scaled product.
			if (v == uint.MaxValue)
				return double.NaN;
			return unchecked((double)v * f);
		}

		public static double xmul(this uint v, double f, uint max)
		{
			// Any value above max yields NaN. Values equal to max are still scaled.
			if (v > max)
				return double.NaN;
			return unchecked((double)v * f);
		}

		public static double xmul(this ushort v, double f)
		{
			if (v == ushort.MaxValue)
				return double.NaN;
			return unchecked((double)v * f);
		}

		public static double xmul(this ushort v, double f, ushort max)
		{
			if (v > max)
				return double.NaN;
			return unchecked((double)v * f);
		}

		public static double xmul(this byte v, double f)
		{
			if (v == byte.MaxValue)
				return double.NaN;
			return unchecked((double)v * f);
		}

		public static double xmul(this byte v, double f, byte max)
		{
			if (v > max)
				return double.NaN;
			return unchecked((double)v * f);
		}

		#endregion
		#region Float Conversion Extensions

		// float -> byte

		public static byte b(this float v)
		{
			// Clamping comes before the cast, so out-of-range input saturates at 0 or 255 instead
			// of wrapping. Math.Round rounds halves to even, so 2.5 gives 2.
			if (v < byte.MinValue)
				v = byte.MinValue;

			if (v > byte.MaxValue)
				v = byte.MaxValue;

			return ((byte)Math.Round(v));
		}

		public static byte b(this float v, float f)
		{
			return (v * f).b();
		}

		public static byte b(this float v, float f, float min, float max)
		{
			// min and max limit v before scaling by f, so they are in input units. The result
			// after multiplying is then cast unchecked.
			if (v < min)
				v = min;

			if (v > max)
				v = max;

			return unchecked((byte)Math.Round(v * f));
		}

		// float -> sbyte

		public static sbyte sb(this float v)
		{
			if (v < sbyte.MinValue)
				v = sbyte.MinValue;

			if (v > sbyte.MaxValue)
				v = sbyte.MaxValue;

			return (sbyte)Math.Round(v);
		}

		public static sbyte sb(this float v, float f)
		{
			return (v * f).sb();
		}

		public static sbyte sb(this float v, float f, float min, float max)
		{
			if (v < min)
				v = min;

			if (v > max)
				v = max;

			return unchecked((sbyte)Math.Round(v * f));
		}

		// float -> ushort

		public static ushort w(this float v)
		{
			if (v < ushort.MinValue)
				v = ushort.MinValue;

			if (v > ushort.MaxValue)
				v = ushort.MaxValue;

			return (ushort)Math.Round(v);
		}

		public static ushort w(this float v, float f)
		{
			return (v * f).w();
		}

		public static ushort w(this float v, float f, float min, float max)
		{
			if (v < min)
				v = min;

			if (v > max)
				v = max;

			return unchecked((ushort)Math.Round(v * f));
		}

		// float -> uint

		public static uint u(this float v)
		{
			if (v < uint.MinValue)
				v = uint.MinValue;

			if (v > uint.MaxValue)
				v = uint.MaxValue;

			return (uint)Math.Round(v);
		}

		public static uint u(this float v, float f)
		{
			return (v * f).u();
		}

		public static uint u(this float v, float f, float min, float max)
		{
			if (v < min)
				v = min;

			if (v > max)
				v = max;

			return unchecked((uint)Math.Round(v * f));
		}

		// double -> uint

		public static uint u(this double v)
		{
			if (v < uint.MinValue)
				v = uint.MinValue;

			if (v > uint.MaxValue)
				v = uint.MaxValue;

			return unchecked((uint)Math.Round(v));
		}

		public static uint u(this double v, double f)
		{
			return (v * f).u();
		}

		public static uint u(this double v, double f, double min, double max)
		{
			if (v < min)
				v = min;

			if (v > max)
				v = max;

			return unchecked((uint)Math.Round(v * f));
		}

		// float -> int

		public static int i(this float v)
		{
			if (v < int.MinValue)
				v = int.MinValue;

			if (v > int.MaxValue)
				v = int.MaxValue;

			return unchecked((int)Math.Round(v));
		}

		public static int i(this float v, float f)
		{
			return (v * f).i();
		}

		public static int i(this float v, float f, float min, float max)
		{
			if (v < min)
				v = min;

			if (v > max)
				v = max;

			return unchecked((int)Math.Round(v * f));
		}

		// double -> int

		public static int i(this double v)
		{
			if (v < int.MinValue)
				v = int.MinValue;

			if (v > int.MaxValue)
				v = int.MaxValue;

			return unchecked((int)Math.Round(v));
		}

		public static int i(this double v, double f)
		{
			return (v * f).i();
		}

		public static int i(this double v, double f, double min, double max)
		{
			if (v < min)
				v = min;

			if (v > max)
				v = max;

			return unchecked((int)Math.Round(v * f));
		}

		#endregion
		#region Math

		public static double atan(this double val, double div)
		{
			return Math.Atan2(val, div);
		}

		public static double atan(this double val, double div, double minSquare, double minAbs)
		{
			// Components within minAbs of zero are treated as zero, and a vector shorter than
			// sqrt(minSquare) returns angle 0 rather than an unstable direction.
			if (Math.Abs(val) <= minAbs)
				val = 0;

			if (Math.Abs(div) <= minAbs)
				div = 0;

			if (val * val + div * div < minSquare)
				return 0;

			return Math.Atan2(val, div);
		}

		public static int Max(params int[] args)
		{
			// With no arguments, the result is int.MinValue.
			int m = int.MinValue;

			foreach (int e in args) {
				if (e > m)
					m = e;
			}

			return m;
		}

		#endregion
	}
	#endregion
	#region Morphable


	/// <summary>
	/// Arguments for morph event
	///
	/// If NewValue is null, then the item has been disposed of and
	/// old object reference should be simply discarded.
	/// </summary>
	public class MorphEventArgs : EventArgs
	{
		object newValue;

		/// <summary>
		/// Initialize the event argmuents.
		/// </summary>
		/// <param name="newValue">New value of the item or null to indicate disposal.</param>
		public MorphEventArgs(object newValue)
		{
			this.newValue = newValue;
		}

		/// <summary>
		/// Return new value of the item or null to indicate disposal.
		/// </summary>
		public object NewValue
		{
			get { return newValue; }
		}
	}


	public abstract class Morphable<E, T> : Named, IMorphable where T:class
	{
		protected abstract E GetMorphType();
		protected abstract T MorphCore(E type);

		public event MorphEventHandler Morphed;

		protected virtual void OnMorphed(MorphEventArgs args)
		{
			var evt = Morphed;

			if (evt != null) {
				evt(this, args);
			}
		}

		[XmlIgnore]
		public E Type
		{
			get { return GetMorphType(); }
			set { Morph(value); }
		}

		public T Morph(E type)
		{
			// Asking for the current type is a no-op that returns this object, cast with "as". The
			// result is null if this object is not a T.
			if (Equals(type, GetMorphType()))
				return this as T;

			var newObj = MorphCore(type);
			// Morphed is raised only after MorphCore produced the new object. Listeners receive it
			// as NewValue and should drop this one.
			OnMorphed(new MorphEventArgs(newObj));
			return newObj;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				// Disposal is reported as a morph to null, so holders of IMorphable can use one
				// handler for both cases.
				OnMorphed(new MorphEventArgs(null));
			}

			base.Dispose(disposing);
		}
	}
	#endregion
	#region Named

	/// <summary>
	/// Means of accessing name from a generic code.
	/// </summary>
	/// <remarks>
	/// It is recommended to set <c>DefaultProperty</c> attribute to indicate
	/// the item that is used by default within the WinForms layer.
	/// </remarks>
	public interface INamed
	{
		event EventHandler NameChanged;

		string Name { get; set; }
	}

	[DefaultProperty("Name")]
	public abstract class Named : Notifying, INamed
	{
		public event EventHandler NameChanged;

		[XmlAttribute("name")]
		[Help("Name of the object",
			"Jméno objektu")]
		[AmbientValue("")]
		public string Name
		{
			get
			{
				// An empty stored name is never exposed. The getter falls back to GetDefaultName,
				// while the field stays empty so ShouldSerializeName skips it.
				if (name.Length == 0)
					return GetDefaultName();

				return name;
			}

			set
			{
				// Null is stored as empty, so the field is never null and the Length checks in the
				// getter stay valid.
				if (value == null) 
					value = string.Empty;

				if (value == name) 
					return;

				// An override that returns false rejects the name, and neither change event is
				// raised.
				if (SetNameCore(value)) {
					OnNameChanged();
					OnPropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Return name of the object including the name of parent objects.
		///
		/// Default implementation simply returns the <c>Name</c> 
		/// property.
		/// </summary>
		public virtual string GetLongName()
		{
			return Name;
		}

		/// <summary>
		/// Return true if the NAME attribute should be serialized
		///
		/// This function is to avoid serialization of empty strings.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeName()
		{
			return name.Length > 0;
		}

		protected virtual string GetDefaultName()
		{
			return string.Empty;
		}

		/// <summary>
		/// Perform logic to set value of Name (within a transaction)
		/// </summary>
		/// <param name="value">Value of the name.</param>
		/// <returns>True to raise OnPropertyChanged and OnNameChanged.</returns>
		protected virtual bool SetNameCore(string value)
		{
			name = value;
			return true;
		}

		/// <summary>
		/// Fire the NameChanged event.
		///
		/// Normally this is not nessecary as OnPropertyChanged("Name") would
		/// be enough, however it is useful to factor out namespaces or
		/// other complex functionality into a separate class.
		/// </summary>
		protected virtual void OnNameChanged()
		{
			var evt = NameChanged;
			if (evt != null)
				evt(this, EventArgs.Empty);
		}

		/// <summary>
		/// Generate a unique name using given abbreviation
		/// </summary>
		/// <typeparam name="T">Type of the item in space</typeparam>
		/// <param name="space">Space where the name must be unique</param>
		/// <param name="abbr">Base name</param>
		/// <param name="max">Maximum name length.</param>
		/// <returns>A unique name</returns>
		public static string GetUniqueName<T>(Dictionary<string,T> space, string abbr, int max)
		{
			// Example: with abbr "Pump" and the space holding "Pump" and "Pump2", i=1 and i=2 are
			// taken, so the result is "Pump3".
			var name = abbr;
			int i = 1;

			// The loop gives up after 1023 tries and returns the last candidate, which may still
			// be taken.
			while (i < 1024) {
				if (i > 1)
					name = abbr + i;
				else
					name = abbr;

				// When the numbered name is too long, the base is shortened by one character and
				// the same i is retried. The counter is not advanced.
				if (name.Length > max && abbr.Length > 0) {
					abbr = abbr.Remove(abbr.Length - 1);
					continue;
				}

				// The bare name is refused when "name1" already exists, so a plain name is never
				// handed out beside its numbered sibling.
				if (!space.ContainsKey(name) &&
				    !(i == 1 && space.ContainsKey(name + i)))
					break;

				i++;
			}

			return name;
		}

		protected string name = string.Empty;
	}
	#endregion
	#region Maps

	public class Map<K, V> : Dictionary<K, V>
	{
		public new V this[K key]
		{
			get
			{
				V v;

				// A missing key yields default(V) instead of throwing KeyNotFoundException. The
				// setter still adds or overwrites.
				if (TryGetValue(key, out v))
					return v;

				return default(V);
			}
			set
			{
				base[key] = value;
			}
		}
	}
	#endregion
	#region Lists and Extensions

	/// <summary>
	/// Extensions to .NET System.Collections and related classes.
	/// </summary>
	public static class ListUtil
	{
		#region IFireList<> (strongly typed)
		public static int SetIndex<T>(this IFireList<T> list, T item, int to)
		{
			int index = list.IndexOf(item);

			if (index < 0)
				throw new ItemNotFoundException();

			list.Move(index, to);
			return index;
		}

		public static int MoveRelative<T>(this IFireList<T> list, T item, int move)
		{
			int index = list.IndexOf(item);

			if (index < 0)
				throw new ItemNotFoundException();

			list.Move(index, index + move);
			return index;
		}
		#endregion
		#region IList

		public static object TryAdd(this IList list, object item)
		{
			// An existing equal item wins, and that stored instance is returned rather than the
			// argument.
			int index = list.IndexOf(item);

			if (index < 0) {
				list.Add(item);
				return item;
			}
			else {
				return list[index];
			}
		}

		public static object TryAdd<T>(this IList<T> list, T item)
		{
			int index = list.IndexOf(item);

			if (index < 0) {
				list.Add(item);
				return item;
			}
			else {
				return list[index];
			}
		}

		public static object TryAdd(this CurrencyManager mgr, object item)
		{
			return TryAdd(mgr.List, item);
		}

		public static bool AddOnce(this IList list, object item)
		{
			if (list.Contains(item))
				return false;

			list.Add(item);
			return true;
		}

		public static bool AddOnce<T>(this IList<T> list, T item)
		{
			if (list.Contains(item))
				return false;

			list.Add(item);
			return true;
		}

		public static bool AddOnce(this CurrencyManager mgr, object item)
		{
			return AddOnce(mgr.List, item);
		}

		public static bool Replace(this IList list, object oldItem, object newItem)
		{
			int index = list.IndexOf(oldItem);

			if (index < 0)
				return false;

			list[index] = newItem;
			return true;
		}

		public static bool Replace<T>(this IList<T> list, T oldItem, T newItem)
		{
			int index = list.IndexOf(oldItem);

			if (index < 0)
				return false;

			list[index] = newItem;
			return true;
		}

		public static bool Replace(this CurrencyManager mgr, object oldItem, object newItem)
		{
			// Position is captured and reapplied so the current row stays at the same index after
			// the slot is overwritten.
			int pos = mgr.Position;
			bool b = Replace(mgr.List, oldItem, newItem);
			mgr.Position = pos;

			return b;
		}

		/// <summary>
		/// Set array index using <c>Position</c> setter while
		/// adjusting for the move.
		/// </summary>
		public static void SetIndex(this CurrencyManager mgr, int newIndex)
		{
			// This moves the current item and then makes its new index current.
			SetIndex(mgr.List, mgr.Position, newIndex);
			mgr.Position = newIndex;
		}

		/// <summary>
		/// Set array index of a given object using the <c>Move(from, to)</c>
		/// method.
		/// </summary>
		public static void SetIndex(this IList list, object item, int newIndex)
		{
			int index = list.IndexOf(item);

			if (index < 0)
				throw new ItemNotFoundException();

			if (list is IFireList f) {
				f.Move(index, newIndex);
				return;
			}

			list.RemoveAt(index);
			list.Insert(newIndex, item);
		}

		/// <summary>
		/// Set array index of a given object using the <c>Move(from, to)</c>
		/// method.
		/// </summary>
		public static void SetIndex<T>(this IList<T> list, T item, int newIndex)
		{
			int index = list.IndexOf(item);

			if (index < 0)
				throw new ItemNotFoundException();

			if (list is IFireList<T> f) {
				f.Move(index, newIndex);
				return;
			}

			list.RemoveAt(index);
			list.Insert(newIndex, item);
		}

		public static void SetIndex(this CurrencyManager mgr, object item, int newIndex)
		{
			IList list = mgr.List;
			int oldIndex = list.IndexOf(item);

			if (oldIndex < 0)
				throw new ItemNotFoundException();

			int currentIndex = mgr.Position;

			// The current row follows the moved item. Other rows shift by one when the item jumps
			// across them. For example, with Position 2 and item 0 moved to 3, the row at 2 slides
			// to 1.
			if (oldIndex == currentIndex) {
				currentIndex = newIndex;
			}
			else if (oldIndex < currentIndex) {
				if (newIndex >= currentIndex) {
					currentIndex--;
				}
			}
			else {
				if (newIndex <= currentIndex) {
					currentIndex++;
				}
			}

			if (list is IFireList f) {
				f.Move(oldIndex, newIndex);
			}
			else {
				list.RemoveAt(oldIndex);
				list.Insert(newIndex, item);
			}

			// Position is set after the list changes, so it points at the same logical row as
			// before the move.
			mgr.Position = currentIndex;
		}

		/// <summary>
		/// Change array index.
		/// </summary>
		public static void SetIndex(this IList list, int oldIndex, int newIndex)
		{
			if (oldIndex == newIndex)
				return;

			if (list is IFireList f) {
				f.Move(oldIndex, newIndex);
				return;
			}

			var item = list[oldIndex];
			list.RemoveAt(oldIndex);
			list.Insert(newIndex, item);
		}

		/// <summary>
		/// Change array index.
		/// </summary>
		public static void SetIndex<T>(this IList<T> list, int oldIndex, int newIndex)
		{
			if (oldIndex == newIndex)
				return;

			if (list is IFireList<T> f) {
				f.Move(oldIndex, newIndex);
				return;
			}

			var item = list[oldIndex];
			list.RemoveAt(oldIndex);
			list.Insert(newIndex, item);
		}

		/// <summary>
		/// Change array index.
		/// </summary>
		public static void SetIndex(this CurrencyManager mgr, int oldIndex, int newIndex)
		{
			if (oldIndex == newIndex)
				return;

			IList list = mgr.List;

			int position = mgr.Position;

			// This uses the same position bookkeeping as the item-based overload, but works on
			// indices given directly. Moving an index onto itself returns early so the position is
			// not touched.
			if (oldIndex == position) {
				position = newIndex;
			}
			else if (oldIndex < position) {
				if (newIndex >= position) {
					position--;
				}
			}
			else {
				if (newIndex <= position) {
					position++;
				}
			}

			if (list is IFireList f) {
				f.Move(oldIndex, newIndex);
			}
			else {
				var item = list[oldIndex];
				list.RemoveAt(oldIndex);
				list.Insert(newIndex, item);
			}

			mgr.Position = position;
		}

		/// <summary>
		///  Set index of a specific item on the tree
		///  collection.
		/// </summary>
		public static void SetIndex(this TreeNodeCollection col, int oldIndex, int newIndex)
		{
			if (oldIndex == newIndex) {
				return;
			}

			TreeNode node = col[oldIndex];
			TreeView view = node.TreeView;
			// Removing a node during the move can clear the selection. The node is remembered and
			// reselected afterwards. A node not yet in a view has no TreeView, so selection is not
			// tracked for it.
			bool wasSelected = view != null && node == view.SelectedNode;

			SetIndex((IList)col, oldIndex, newIndex);

			if (wasSelected) {
				view.SelectedNode = node;
			}
		}
		#endregion
		#region ListBox/ComboBox

		public static void SetItemIndex(this ListBox box, int oldIndex, int newIndex)
		{
			if (oldIndex == newIndex)
				return;

			// The selected index is read before the move, because removal changes or clears it.
			bool wasSelected = (box.SelectedIndex == oldIndex);
			SetIndex(box.Items, oldIndex, newIndex);

			if (wasSelected) {
				box.SelectedIndex = newIndex;
			}
		}

		public static void SetItemIndex(this ComboBox box, int oldIndex, int newIndex)
		{
			if (oldIndex == newIndex)
				return;

			bool wasSelected = (box.SelectedIndex == oldIndex);
			SetIndex(box.Items, oldIndex, newIndex);

			if (wasSelected) {
				box.SelectedIndex = newIndex;
			}
		}

		#endregion
		#region Move Up/Down/Left/Right: IList

		/// <summary>
		/// Move the given item to the first
		/// position.
		/// </summary>
		public static void MakeFirst(this IList list, object item)
		{
			SetIndex(list, item, 0);
		}

		public static void MakeFirst<T>(this IList<T> list, T item)
		{
			SetIndex(list, item, 0);
		}

		public static void MakeFirst(this CurrencyManager mgr)
		{
			SetIndex(mgr, 0);
		}

		public static void MakeFirst(this CurrencyManager mgr, object item)
		{
			SetIndex(mgr, item, 0);
		}

		/// <summary>
		/// Move the given item to the last
		/// position.
		/// </summary>
		public static void MakeLast(this IList list, object item)
		{
			SetIndex(list, item, list.Count - 1);
		}

		public static void MakeLast<T>(this IList<T> list, T item)
		{
			SetIndex(list, item, list.Count - 1);
		}

		public static void MakeLast(this CurrencyManager mgr)
		{
			SetIndex(mgr, mgr.Count - 1);
		}

		public static void MakeLast(this CurrencyManager mgr, object item)
		{
			SetIndex(mgr, item, mgr.Count - 1);
		}

		/// <summary>
		/// Move an item in the list one position left.
		///
		/// If the item is alreamdy first, the method throws an exception.
		/// </summary>
		public static void MoveLeft(this IList list, object item)
		{
			int index = list.IndexOf(item);

			// A single comparison covers both failures. A negative index means not found, and zero
			// means already first.
			if (index <= 0) {
				if (index < 0)
					throw new ItemNotFoundException();
				else
					throw new ItemAlreadyFirstException();
			}

			if (list is IFireList f) {
				f.Move(index, index - 1);
				return;
			}

			list.RemoveAt(index);
			list.Insert(index - 1, item);
		}

		/// <summary>
		/// Move an item in the list one position left.
		///
		/// If the item is alreamdy first, the method throws an exception.
		/// </summary>
		public static void MoveLeft<T>(this IList<T> list, T item)
		{
			int index = list.IndexOf(item);

			if (index <= 0) {
				if (index < 0)
					throw new ItemNotFoundException();
				else
					throw new ItemAlreadyFirstException();
			}

			if (list is IFireList<T> f) {
				f.Move(index, index - 1);
				return;
			}

			list.RemoveAt(index);
			list.Insert(index - 1, item);
		}

		/// <summary>
		/// Move an item in the list one position left.
		///
		/// If the item is alreamdy first, the method throws an exception.
		/// </summary>
		public static void MoveLeft(this IFireList list, object item)
		{
			int index = list.IndexOf(item);

			if (index <= 0) {
				if (index < 0)
					throw new ItemNotFoundException();
				else
					throw new ItemAlreadyFirstException();
			}

			list.Move(index, index - 1);
		}

		/// <summary>
		/// Move an item in the list one position left.
		///
		/// If the item is alreamdy first, the method throws an exception.
		/// </summary>
		public static void MoveLeft<T>(this IFireList<T> list, T item)
		{
			int index = list.IndexOf(item);

			if (index <= 0) {
				if (index<0)
					throw new ItemNotFoundException();
				else
					throw new ItemAlreadyFirstException();
			}

			list.Move(index, index - 1);
		}

		public static void MoveLeft(this CurrencyManager mgr)
		{
			// No bounds check is made here. The caller must ensure the current item is not first.
			// The pre-decremented index is both the move target and the new Position.
			int index = mgr.Position;
			IList list = mgr.List;
			object item = mgr.Current;

			if (list is IFireList f) {
				f.Move(index, --index);
			}
			else {
				list.RemoveAt(index);
				list.Insert(--index, item);
			}

			mgr.Position = index;
		}

		/// <summary>
		/// Move an item in the list one position right.
		///
		/// If the item is alreamdy last, the method throws an exception.
		/// </summary>
		public static void MoveRight(this IList list, object item)
		{
			int index = list.IndexOf(item);

			if (index < 0)
				throw new ItemNotFoundException();

			// An item at Count-1 has nowhere to go. For a one-item list this always throws
			// ItemAlreadyLastException.
			if (index >= (list.Count - 1))
				throw new ItemAlreadyLastException();

			if (list is IFireList f) {
				f.Move(index, index + 1);
				return;
			}

			list.RemoveAt(index);
			list.Insert(index + 1, item);
		}

		/// <summary>
		/// Move an item in the list one position right.
		///
		/// If the item is alreamdy last, the method throws an exception.
		/// </summary>
		public static void MoveRight<T>(this IList<T> list, T item)
		{
			int index = list.IndexOf(item);

			if (index < 0)
				throw new ItemNotFoundException();

			if (index >= (list.Count - 1))
				throw new ItemAlreadyLastException();

			if (list is IFireList<T> f) {
				f.Move(index, index + 1);
				return;
			}

			list.RemoveAt(index);
			list.Insert(index + 1, item);
		}

		/// <summary>
		/// Move an item in the list one position right.
		///
		/// If the item is alreamdy last, the method throws an exception.
		/// </summary>
		public static void MoveRight(this IFireList list, object item)
		{
			int index = list.IndexOf(item);

			if (index < 0)
				throw new ItemNotFoundException();

			if (index >= (list.Count - 1))
				throw new ItemAlreadyLastException();

			list.Move(index, index + 1);
		}

		/// <summary>
		/// Move an item in the list one position right.
		///
		/// If the item is alreamdy last, the method throws an exception.
		/// </summary>
		public static void MoveRight<T>(this IFireList<T> list, T item)
		{
			int index = list.IndexOf(item);

			if (index < 0)
				throw new ItemNotFoundException();

			if (index >= (list.Count - 1))
				throw new ItemAlreadyLastException();

			list.Move(index, index + 1);
		}

		public static void MoveRight(this CurrencyManager mgr)
		{
			// The caller must ensure the current item is not last. The pre-incremented index
			// becomes the new Position.
			int index = mgr.Position;
			IList list = mgr.List;
			object item = mgr.Current;

			if (list is IFireList f) {
				f.Move(index, ++index);
			}
			else {
				list.RemoveAt(index);
				list.Insert(++index, item);
			}

			mgr.Position = index;
		}
		#endregion
		#region IFireList<>

		public static object Move(this IList list, int from, int to)
		{
			// Both indices are checked against the current count before any change, so a bad index
			// leaves the list untouched.
			if (from < 0 || from >= list.Count)
				throw new ArgumentOutOfRangeException("from");

			if (to < 0 || to >= list.Count)
				throw new ArgumentOutOfRangeException("to");

			if (list is IFireList f) {
				return f.Move(from, to);
			}

			// "to" is treated as a position counted before removal. When moving forward, the item
			// lands one slot before it. For example, with [A,B,C,D], Move(0,3) removes A to give
			// [B,C,D], then inserts at 2 to give [B,C,A,D].
			var obj = list[from];

			if (from != to) {
				list.RemoveAt(from);
				list.Insert((to > from ? to - 1 : to), obj);
			}

			return obj;
		}

		public static object Move<T>(this IList<T> list, int from, int to)
		{
			if (from < 0 || from >= list.Count)
				throw new ArgumentOutOfRangeException("from");

			if (to < 0 || to >= list.Count)
				throw new ArgumentOutOfRangeException("to");

			if (list is IFireList f) {
				return f.Move(from, to);
			}

			var obj = list[from];

			if (from != to) {
				list.RemoveAt(from);
				list.Insert((to > from ? to - 1 : to), obj);
			}

			return obj;
		}

		public static void Swap(this IList list, int a, int b)
		{
			if (a < 0 || a >= list.Count)
				throw new ArgumentOutOfRangeException("a");

			if (b < 0 || b >= list.Count)
				throw new ArgumentOutOfRangeException("b");

			var obj = list[a];
			list[a] = list[b];
			list[b] = obj;
		}

		public static void Swap<T>(this IList<T> list, int a, int b)
		{
			if (a < 0 || a >= list.Count)
				throw new ArgumentOutOfRangeException("a");

			if (b < 0 || b >= list.Count)
				throw new ArgumentOutOfRangeException("b");

			var obj = list[a];
			list[a] = list[b];
			list[b] = obj;
		}
		#endregion
		#region Control Collection: Move/Insert/ReplaceAt

		public static Control.ControlCollection Move
			(this Control.ControlCollection col, int from, int to)
		{
			col.SetChildIndex(col[from], to);
			return col;
		}

		public static Control.ControlCollection SetIndex(this Control.ControlCollection col, Control c, int index)
		{
			col.SetChildIndex(c, index);
			return col;
		}

		/// <summary>
		/// Insert a control into the collection at a specified index.
		/// </summary>
		public static Control.ControlCollection Insert(this Control.ControlCollection col, int index, Control c)
		{
			// Add always appends. The control is then moved only when the target lies before the
			// appended slot, so a negative or too large index leaves it last. Layout is suspended
			// so the append and reorder are laid out once.
			col.Owner.SuspendLayout();
			col.Add(c);

			if (index >= 0 && index < col.Count - 1)
				col.SetChildIndex(c, index);

			col.Owner.ResumeLayout();

			return col;
		}

		/// <summary>
		/// Version with args reversed for compatibility with the
		/// TreeViewCollection.Insert() method.
		/// </summary>
		public static Control.ControlCollection Insert(this Control.ControlCollection col, Control c, int index)
		{
			return Insert(col, index, c);
		}

		/// <summary>
		/// Replace the control at a given position with other control.
		/// </summary>
		public static Control.ControlCollection ReplaceAt
			(this Control.ControlCollection col, int index, Control c)
		{
			col.Owner.SuspendLayout();
			// The old control is removed first, so the count after Add matches the original and
			// index is still valid for SetChildIndex.
			col.RemoveAt(index);
			col.Add(c);

			if (index >= 0 && index < col.Count - 1)
				col.SetChildIndex(c, index);

			col.Owner.ResumeLayout();

			return col;
		}

		/// <summary>
		/// Attach the given control after the other control in the collection
		/// </summary>
		public static Control.ControlCollection AddAfter
			(this Control.ControlCollection col, Control c, Control after)
		{
			// If "after" is absent, IndexOf gives -1, so the control is inserted at 0, the first
			// position.
			return Insert(col, c, col.IndexOf(after)+1);
		}

		/// <summary>
		/// Attach the given control before the other control in the collection
		/// </summary>
		public static Control.ControlCollection AddBefore
			(this Control.ControlCollection col, Control c, Control before)
		{
			// If "before" is absent, the index is -1, and Insert leaves the control appended at
			// the end.
			return Insert(col, c, col.IndexOf(before));
		}
		#endregion
		#region Toolbar/ContextMenu: AddBefore/AddAfter

		/// <summary>
		/// Insert the tool item after the given control.
		/// </summary>
		public static ToolStripItemCollection AddAfter(this ToolStripItemCollection col, ToolStripItem i, ToolStripItem after)
		{
			// If "after" is absent, the item goes in at index 0.
			col.Insert(col.IndexOf(after) + 1, i);
			return col;
		}

		/// <summary>
		/// Insert the tool item before the given control.
		/// </summary>
		public static ToolStripItemCollection AddBefore(this ToolStripItemCollection col, ToolStripItem i, ToolStripItem before)
		{
			col.Insert(col.IndexOf(before), i);
			return col;
		}
		#endregion
	}

	#region MorphList<>

	/// <summary>
	/// Binding list that follows morphing and disposal of its items.
	/// </summary>
	[Props("")]
	public class MorphList<T, L> : BindingList<T>, IFireList<T>, IFireList where L: FireList<T>, new()
	{
		/// <summary>
		/// Underlying containing list.
		/// </summary>
		protected L list;

		/// <summary>
		/// Indicates if inner items that are derived from Component
		/// and are removed from the list should also be disposed.
		/// </summary>
		public bool DisposeRemoved;

		/// <summary>
		/// This flag is set while an item that was disposed or morphed
		/// away is being removed from the list.
		/// </summary>
		bool DisposingRemoved;

		int susp;

		System.ComponentModel.ListChangedEventArgs lxea;

		/// <summary>
		/// Initialize the list.
		/// </summary>
		public MorphList()
			: base(new L())
		{
			// The base list was built from new L(), so Items is always an L and this cast cannot
			// fail.
			list = (L) this.Items;
		}

		public bool EventsSuspended
		{
			get { return susp > 0; }
		}

		public int EventsSuspendedCount
		{
			get { return susp; }
		}

		public void SuspendEvents()
		{
			susp++;
		}

		public void ResumeEvents()
		{
			// Calling this more times than SuspendEvents throws rather than letting the counter go
			// negative.
			if (susp <= 0)
				Throw.InvOp("Events not suspended");

			// Suspensions nest. Only the call that brings the count back to zero flushes the held
			// change, and it goes straight to the base so it is not captured again.
			if (--susp == 0 && lxea != null) {
				System.ComponentModel.ListChangedEventArgs eh = lxea;
				lxea = null;

				base.OnListChanged(eh);
			}
		}

		/// <summary>
		/// While events are suspended, the first change is held as it is. Any second change
		/// collapses the held one into a single Reset, because index-based events could no longer
		/// be replayed in order.
		/// </summary>
		protected override void OnListChanged(System.ComponentModel.ListChangedEventArgs e)
		{
			if (susp == 0) {
				base.OnListChanged(e);
			}
			else if (lxea == null) {
				lxea = e;
			}
			else {
				lxea = new System.ComponentModel.ListChangedEventArgs(
					System.ComponentModel.ListChangedType.Reset, -1);
			}
		}

		/// <summary>
		/// Initialize an item (set event handlers, etc).
		/// </summary>
		protected virtual void Hook(T item)
		{
			if (item is IMorphable f) {
				if (imorph == null) {
					// A single handler instance is created lazily and shared by every item, so
					// Unhook can detach it with the same delegate reference. The sender is looked
					// up again on each event, because a captured item would point at the wrong
					// entry after a morph replaced it.
					imorph = (object s, MorphEventArgs e) => {
						if (!(s is T obj))
							return;

						int i = IndexOf(obj);

						if (i < 0)
							return;
						
						// A null NewValue means the item was disposed rather than morphed, so it
						// is dropped. DisposingRemoved is raised around RemoveAt so that Unhook
						// does not call Dispose on an object that is already going away.
						if (e.NewValue == null) {
							DisposingRemoved = true;
							RemoveAt(i);
							DisposingRemoved = false;
						}
						else {
							// SetItem unhooks the old object and hooks the replacement, so later
							// morphs of the new object are followed too.
							SetItem(i, (T) e.NewValue);
						}
					};
				}

				f.Morphed += imorph;
			}
			
			if (item is IComponent c) {
				if (idisp == null) {
					idisp = (s, e) => {
						if (!(s is T obj))
							return;

						int i = IndexOf(obj);

						if (i < 0)
							return;

						DisposingRemoved = true;
						RemoveAt(i);
						DisposingRemoved = false;
					};
				}

				c.Disposed += idisp;
			}
		}

		/// <summary>
		/// Unitialize an item (remove event handlers, etc).
		/// </summary>
		protected virtual void Unhook(T item)
		{
			if (item is IMorphable f && imorph != null)
				f.Morphed -= imorph;

			if (item is IComponent c && idisp != null)
				c.Disposed -= idisp;

			// Only items removed by a direct list operation are disposed. Removal caused by the
			// item's own Dispose or Morph is skipped, which keeps Dispose from re-entering.
			if (DisposeRemoved && !DisposingRemoved) {
				if (item is IDisposable i) {
					i.Dispose();
				}
			}
		}

		protected override void SetItem(int index, T item)
		{
			// The old item must be unhooked before the base call overwrites the slot, because
			// list[index] is read here and would already hold the new item afterwards.
			Unhook(list[index]);
			Hook(item);
			base.SetItem(index, item);
		}

		protected override void InsertItem(int index, T item)
		{
			Hook(item);
			base.InsertItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			Unhook(list[index]);
			base.RemoveItem(index);
		}

		/// <summary>
		/// Swap position of items in the list
		/// </summary>
		/// <param name="from">Position from which to move item</param>
		/// <param name="to">Position to move item to (computed before removal)</param>
		/// <returns>Item that was moved</returns>
		/// <remarks>
		/// This method fires <c>ItemMoved</c> list changed more event.
		/// </remarks>
		public T Move(int from, int to)
		{
			// The ItemMoved event carries the caller's from/to as given, so listeners see the same
			// indices the underlying list received.
			T r = list.Move(from, to);

			OnListChanged(new ListChangedEventArgs(ListChangedType.ItemMoved, to, from));
			return r;
		}

		public void Sort(IComparer<T> cmp)
		{
			// Sorting the inner list bypasses the per-item events, so a full reset is raised so
			// bound views rebuild.
			list.Sort(cmp);
			ResetBindings();
		}

		void IFireList.Sort(IComparer cmp)
		{
			((IFireList) list).Sort(cmp);
			ResetBindings();
		}

		object IFireList.Move(int from, int to)
		{
			return Move(from, to);
		}

		[NonSerialized]
		MorphEventHandler imorph;
		[NonSerialized]
		EventHandler idisp;
	}

	public class MorphList<T> : MorphList<T, FireList<T>>
	{
	}

	public class MorphList : MorphList<object>
	{
	}
	#endregion
	#region List Exceptions
	public class InvalidListOperationException : InvalidOperationException
	{
		public InvalidListOperationException()
			: base()
		{
		}

		public InvalidListOperationException(string msg)
			: base(msg)
		{
		}

		public InvalidListOperationException(string msg, Exception inner)
			: base(msg, inner)
		{
		}
	}

	public class ItemNotFoundException : InvalidListOperationException
	{
		public ItemNotFoundException()
			: base("Item not found in the list")
		{
		}
	}

	public class ItemAlreadyFirstException : InvalidListOperationException
	{
		public ItemAlreadyFirstException()
			: base("Item is already first in the list")
		{
		}
	}

	public class ItemAlreadyLastException : InvalidListOperationException
	{
		public ItemAlreadyLastException()
			: base("Item is already last in the list")
		{
		}
	}
	#endregion
	#endregion
}
