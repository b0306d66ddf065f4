using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Solvario
{
	/// <summary> Extends Style with an " Source" property and xml serialization. </summary>
	[Props("Source"), XmlProps("SourceName")]
	public abstract class Style<S> : Style where S : Style<S>
	{
		#region From Source
		/// <summary>
		/// Primary source; a setter keeps the chain of src links free of cycles and no more than
		/// ten links deep.
		/// </summary>
		private S src;
		/// <summary>
		/// One registry per closed generic type S, shared by every instance; a later style with the
		/// same name replaces the earlier one.
		/// </summary>
		private static Dictionary<string, S> dict;

		/// <summary> 5.6.2: Allow to inherit from a style in the same style space (highest priority, e.g., button can inherit from button only). </summary>
		[XmlNo, Display("Inherit from", "Přebírat z"), TypeConverter(typeof(SourceConverter)), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Grid(Odd = false, Refresh = "^"), RefreshProperties(RefreshProperties.Repaint)]
		public S Source
		{
			get => src;
			set
			{
				if (ReferenceEquals(value, src)) return;

				// check cycles: the value source chain MUST NOT include this object!
				S ss = value;
				int n = 0; // cycles limit
				while (ss != null)
				{
					// Stops on a loop back to this style and also on any chain past ten links,
					// e.g. a chain of eleven distinct styles is rejected.
					if (ReferenceEquals(ss, this) || ++n > 10) Throw.Recursion();
					ss = ss.src;
				}

				SetSource(value);
				// Null announces that all properties changed, since a new source may change every
				// inherited value.
				OnPropertyChanged(null);
			}
		}
		protected virtual void SetSource(S value) => src = value;
		
		[XmlA("src"), TypeConverter(typeof(SourceConverter))]
		public string SourceName
		{
			get => src != null ? src.Name : string.Empty;
			set
			{
				if (SourceName == value) return;
				// A name that is not registered yields null, which clears the source instead of
				// throwing.
				Source =  GetNamed(value);
			}
		}
		/// <summary>
		/// Sources without a name are left out of XML, as they cannot be found by name again.
		/// </summary>
		protected virtual bool ShouldSerializeSourceName() => src != null && src.Name.Length > 0;
		#endregion

		#region Prime constructors
		/// <summary> Prime constructor. You can add a source immediately (but better not as it is handled wrong). </summary>
		protected Style(string name, S src) : base(name)
		{
			// Only named styles register; owner-bound styles pass a null name and stay out of the
			// dropdown.
			if (!STR.IsEmptyOrNull(name)) // 5.6.4 registration
			{
				if (dict == null) dict = new Dictionary<string, S>();
				// Registered before the source is checked, so a style whose source check throws is
				// still left in the registry.
				dict[name] = (S)this;
			}
			if (src != null)
			{
				// check cycles: the value source chain MUST NOT include this object!
				S ss = src;
				int n = 0; // cycles limit
				while (ss != null)
				{
					// During construction this style cannot yet be anyone's source, so in practice
					// this catches only chains past ten links.
					if (ReferenceEquals(ss, this) || ++n > 10) Throw.Recursion();
					ss = ss.src;
				}

				// Calls the virtual setter from the base constructor, before derived constructors
				// have run.
				SetSource(src);
			}
		}
		#endregion

		#region Toolbox for derived classes
		/// <summary> Gets the named instance of a known root class (does not throw if name not found). </summary>
		public static S GetNamed(string name) => dict != null && dict.TryGetValue(name, out S val) ? val : default;

		/// <summary> 5.3.4: the shortcuts have been nearly always well identified as S objects, not strings -> Source override. </summary>
		protected Style(string name) : this(name, default(S)) { }

		/// <summary> 5.3.4: just calls the static GetNamed() to find the best source (may be null). </summary>
		protected Style(string name, string src) : this(name, GetNamed(src)) { }

		/// <summary> Returns the name, or the source's name for an unnamed style. </summary>
		public override string ToString() => Name.Length != 0 || src == null ? Name : src.Name;
		#endregion

		#region Non-generic helper for the converter
		internal override string[] GetAllNames()
		{
			// With no named style of this type, the dropdown is empty.
			if (dict == null) return TYPE<string>.EmptyArray;

			// Key and value collections are read from the same dictionary, so their orders match
			// while it is unchanged.
			Dictionary<string, S>.KeyCollection keys = dict.Keys;
			string[] names = new string[keys.Count];
			keys.CopyTo(names, 0);
			return names;
		}
		internal override Style[] GetAllStyles()
		{
			if (dict == null) return TYPE<Style>.EmptyArray;

			Dictionary<string, S>.ValueCollection values = dict.Values;
			Style[] styles = new Style[values.Count];
			int i = 0;
			foreach (S si in values)
				styles[i++] = si;
			return styles;
		}
		#endregion
	}

	/// <summary>
	/// This is the name preset for basic control's styles, using the preset property serialization.
	/// Provides also some tool methods for refreshing controls, however only if they implement root C knowledge.
	/// </summary>
	[Props("Source"), XmlProps("SourceName")]
	public abstract class Style<S, C> : Style<S> where S : Style<S, C>
												 where C : Control
	{
		#region Owner
		private C owner;

		/// <summary> Assigned by the control framework on ApplyStyle (styles set in VS specification). </summary>
		[XmlNo, ReadOnly(true), Browsable(false)]
		public C Owner => owner;
		#endregion

		#region Constructors
		/// <summary> All instances built by default constructors do not have owners assigned! </summary>
		protected Style(string name) : base(name) { }

		/// <summary> 5.6.4: handling React-like components (cannot set owner in this place yet). </summary>
		protected Style(string name, S src) : base(name, src) { }

		/// <summary> 5.6.4: handling React-like components (handled just like default source but the owner is missing, yet). </summary>
		protected Style(string name, string src) : base(name, src) { }

		/// <summary> Constructs a controlled style and remembers the control. </summary>
		protected Style(C owner, S src) : base(null, src) => this.owner = owner;
		#endregion

		/// <summary> Plans a repaint on the new style change. </summary>
		public override void Refresh()
		{
			// An owned style repaints just its control; an unowned one repaints every control of
			// type C in all open forms.
			if (owner != null)
				owner.Refresh();
			else
				RefreshAll<C>();
		}
	}

	/// <summary> Extends that with a secondary S2 inheritance chain. </summary>
	[Props("Source,Source2"), XmlProps("SourceName,Source2Name")]
	public abstract class Style2<S, C> : Style<S, C> where S : Style2<S, C>
														 where C : Control
	{
		#region From Source 2
		private S src2;

		/// <summary> 5.6.2: Allow to add an alternative source (second priority, e.g., button can BEGIN with the button init and ADD some semantics). </summary>
		[XmlNo, Display("Inherit from #2", "Přebírat z #2"), TypeConverter(typeof(SourceConverter)), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Grid(Odd = false, Refresh = "^"), RefreshProperties(RefreshProperties.Repaint)]
		public S Source2
		{
			get => src2;
			set
			{
				// Unlike Source, a new secondary source is not checked for cycles.
				if (ReferenceEquals(value, src2)) return;

				// no src2->src2 or src2->src->src2->src2 chain checked
				SetSource2(value);
				OnPropertyChanged(null);
			}
		}
		protected virtual void SetSource2(S value) => src2 = value;

		[XmlA("src2"), TypeConverter(typeof(SourceConverter))]
		public string Source2Name
		{
			get => src2 != null ? src2.Name : string.Empty;
			set
			{
				if (Source2Name == value) return;
				// An unregistered name clears Source2 to null.
				Source2 = GetNamed(value);
			}
		}
		protected virtual bool ShouldSerializeSource2Name() => src2 != null && src2.Name.Length > 0;
		#endregion

		#region Constructors
		/// <summary> All instances built by default constructors do not have owners assigned! </summary>
		protected Style2(string name) : base(name) { }

		/// <summary> 5.6.4: handling React-like components (cannot set owner in this place yet). </summary>
		protected Style2(string name, S src) : base(name, src) { }

		/// <summary> 5.6.4: handling React-like components (handled just like default source but the owner is missing, yet). </summary>
		protected Style2(string name, string src) : base(name, src) { }

		/// <summary> Constructs a controlled style and remembers the control. </summary>
		protected Style2(C owner, S src) : base(owner, src) { }
		#endregion
	}
}
