using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Solvario
{
	/// <summary>
	/// Every property typed as a Style subclass gets this converter, so the designer shows a
	/// dropdown of registered style names for it.
	/// </summary>
	[TypeConverter(typeof(Style.Converter))]
	public abstract class Style : Notifying
	{
		#region Construct, Converter
		public class SourceConverter : Converter
		{
			public override bool GetPropertiesSupported(ITypeDescriptorContext context) => false;
		}
		/// <summary>
		/// Shows a list of other styles. Creates a dropdown from the list and 
		/// converts the selection to a proper style. Used internally, do not inherit.
		/// ! Not to be confused with Style.SourceConverter (that's only for internal use).
		/// </summary>
		public class Converter : FireConverter
		{
			/// <summary>
			/// Filled once on first use and never cleared, so styles registered after that stay out
			/// of the list for the life of this converter instance.
			/// </summary>
			protected string[]  keys; // styles keys (does not change once ensured during one Control lifespan)
			/// <summary>
			/// Parallel to keys: vals[n] is the style registered under keys[n], and lookups rely on
			/// both arrays having come from the same registry snapshot.
			/// </summary>
			protected Style[]   vals; // styles values (fast, but not safe if there are more styles with the same name)
			protected StandardValuesCollection keyc, valc; // converted collections of keys and values

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				// if the converter is called by a style, return standard styles
				if (context == null) return false;
				// A style editing itself always offers the registered styles, whatever its
				// property type.
				if (context.Instance is Style) return true;

				// if the converter is called by a property, the descriptor will match the property type
				PropertyDescriptor pdes = context.PropertyDescriptor;
				if (pdes == null) return false;
				Type type = pdes.PropertyType;
				if (type == null) return false;
				return typeof(Style).IsAssignableFrom(type);
			}

			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				// if not styled context or value, return null
				if (!GetStandardValuesSupported(context)) return null;

				// we can have a style available from the context
				Style  si = context.Instance as Style;
				PropertyDescriptor pdes = context.PropertyDescriptor;
				Type   type = pdes != null ? pdes.PropertyType : null; // type of the styled property or null

				// if styles are the desired standard values, return them (they are derived only from supported standard values)
				if (type != null && typeof(Style).IsAssignableFrom(type))
				{
					// When the context instance is not a style, the current property value
					// supplies the registry; if that value is null, the lists stay as they are.
					if (si == null) si = pdes.GetValue(context.Instance) as Style;
					if (keys == null && si != null) // we cache styles but not controls - lists refreshed just once, on the first use, on a custom control
					{
						// Both arrays are taken from the same registry one after the other, so
						// their order matches as long as the registry does not change in between.
						keyc = new StandardValuesCollection(keys = si.GetAllNames());
						valc = new StandardValuesCollection(vals = si.GetAllStyles());
					}
					// Style properties get style objects as standard values; keyc is returned only
					// when the property type is not a style.
					return valc;
				}
				// actually no scenario planned when context IS a style but type is NOT (so it's unneeded), however...
				if (si != null && keys == null)
				{
					keyc = new StandardValuesCollection(keys = si.GetAllNames());
					valc = new StandardValuesCollection(vals = si.GetAllStyles());
				}
				return keyc;
			}

			public override bool GetPropertiesSupported(ITypeDescriptorContext context) => true;

			/// <summary>
			/// Yet there is no nested properties support, but let's at least make Style.Name shown as plaintext.
			/// This way the converter actually works just like an editor (but you can select values, lol).
			/// Implemented without notifications. Used privately.
			/// </summary>
			public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
			{
				// Throws on a null value; callers are expected to pass the style being edited.
				return PropsAttribute.GetProps(value.GetType());
			}

			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
			{
				// within style environment, a string may be as styles name, and clicking Yes in its own editor sends the style too - so we need to allow these
				if (sourceType == typeof(string) || typeof(Style).IsAssignableFrom(sourceType)) return true;
				return base.CanConvertFrom(context, sourceType);
			}

			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
			{
				// if it's already target, accept
				if (value is Style) return value;
				// try to convert string
				if (value is string)
				{
					// A string property edited under this converter keeps its text unchanged
					// instead of being looked up as a style name.
					string text = (string)value;
					// we cannot convert to string if we need it!!!
					if (context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.PropertyType == typeof(string))
						return text;
					// any other string must be a style name -> get context target
					if (keys == null)
					{
						// Fills keys and vals as a side effect; if the context supports no
						// standard values, keys stays null and the lookup below cannot run.
						GetStandardValues(context);
						// Reached when the context is null, has no style instance, or has a
						// property not typed as a style.
						if (keys == null) Throw.Arg("Bad converter context");
					}
					// find by name and return value
					for (int n = 0; n < keys.Length; n++)
						if (keys[n] == text)
							return vals[n];
					// styles must exist in this context
					Throw.Arg("There is no style with name " + value);
				}
				// other destinations supported that way too
				return base.ConvertFrom(context, culture, value);
			}
		}
		#endregion

		#region Name, Update
		private string name;
		/// <summary>
		/// A null name becomes empty, so Name and ToString never return null.
		/// </summary>
		protected Style(string name)
		{
			if (name == null) name = string.Empty;
			this.name = name;
		}
		// name MUST be read-only!!! -> but the field is read-write so let's make it inaccessible by default
		/// <remarks> This property must be read-only. Hacks to write this property cannot make the style work! </remarks>
		[XmlNo, ReadOnly(true), Browsable(false)]
		public string Name => name;
		/// <summary> Not shown as a property. See Name. </summary>
		public override string ToString() => name;

		internal abstract string[] GetAllNames();
		internal abstract Style[] GetAllStyles();
		#endregion

		#region Notifies, Handling, Deep Refresh
		private int nUpdate;
		public void BeginUpdate() => nUpdate++;
		public void EndUpdate()
		{
			// The repaint fires when the outermost EndUpdate closes; an unmatched EndUpdate also
			// fires it and drops the counter below zero.
			if (--nUpdate <= 0)
				OnPropertyChanged(null);
		}

		/// <summary> Schedules a voluntary or non-voluntary repaint after each property change.
		/// Batch the changes using BeginUpdate() and EndUpdate(). </summary>
		protected override void OnPropertyChanged(string prop)
		{
			// While a batch is open, changes are neither announced nor repainted; EndUpdate
			// announces them once with a null property name.
			if (nUpdate > 0) return;
			// Resets any negative count left by extra EndUpdate calls back to zero.
			nUpdate = 0; // unprofessional hack but it cannot get negative for sure
			base.OnPropertyChanged(prop);
			Refresh();
		}

		/// <summary> If there is an owner and it implements this method, plan its OWN refresh.
		/// Otherwise, just scan all open forms. Who invokes this preferably should exclude child styles itself. </summary>
		public virtual void Refresh() // here the default just invalidates everything
		{
			RefreshAll();
		}

		/// <summary> ONE-TIME RUN ONLY! </summary>
		public static void DeepRefresh(Control ctl)
		{
			// Refresh repaints at once, and the recursion then walks the whole child tree, so
			// every call costs a full pass over it.
			ctl.Refresh();
			foreach (Control c in ctl.Controls)
				DeepRefresh(c);
		}

		/// <summary> ONE-TIME RUN ONLY, and the desired results are inherited on all levels... </summary>
		public static void DeepRefresh<T>(Control ctl) where T : Control
		{
			// Only controls of type T are repainted, but the whole tree is still walked, so T
			// controls nested under other controls are reached too.
			if (ctl is T) ctl.Refresh();
			foreach (Control c in ctl.Controls)
				DeepRefresh<T>(c);
		}

		/// <summary> Usually we do not want to notify BK:F, PH:F etc... Care of this method by unique calls! </summary>
		public static void RefreshAll()
		{
			// Repaints every control in every open form; calling it for each change in a tight
			// loop repaints everything each time.
			foreach (Form f in Application.OpenForms)
				DeepRefresh(f);
		}

		/// <summary> Usually we do not want to notify BK:F, PH:F etc... Care of this method by unique calls! </summary>
		public static void RefreshAll<T>() where T : Control
		{
			foreach (Form f in Application.OpenForms)
				DeepRefresh<T>(f);
		}
		#endregion
	}
}
