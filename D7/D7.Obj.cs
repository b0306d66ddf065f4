/*
 * Models the element tree of a D7 layout document. Every element derives from Obj, containers own
 * a RowList of child elements, and named containers such as Page register in the document's name
 * dictionary. The generic list classes attach items as they are inserted and detach them as they
 * are removed. When a list hooks an item it sets the item's parent and root, and the root setter
 * pushes the same root down through any nested lists, so a whole subtree points at one D7.
 * Property changes, list edits and moves set the root's IsDirty flag whenever a root is present.
 * NList also keeps the root's space dictionary and an optional TreeView branch in step with its
 * items, while D7Converter exposes pages as property descriptors cached in the page list's props
 * array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;

namespace Level
{
	public partial class D7 : Solvario.Notifying.WithDirtyFlag, global::Solvario.IClearable, IListSource, global::Solvario.IDescriptor
	{
        /// <summary>
        /// Base of every layout element: it holds the common presentation fields, tracks its owning
        /// list source and document root, and gives default descriptor answers that subclasses
        /// override. Props lists the grid properties; XmlProps also includes the language-specific
        /// labels that are hidden from the grid.
        /// </summary>
        [global::Solvario.PropsAttribute("Label,Icon,Comment,Visible,Condition,ColSpan,Height,Style")]
        [global::Solvario.XmlPropsAttribute("Label,CzechLabel,EnglishLabel,Icon,Comment,Visible,Condition,ColSpan,Height,Style")]
		[Editor("", typeof(global::System.Drawing.Design.UITypeEditor))]
		public abstract class Obj : Solvario.Notifying, IDeserializationCallback, global::Solvario.IDescriptor
		{
			/// <summary>
			/// Not serialized; it is restored in OnDeserialization from the sender or assigned when
			/// a list hooks the element.
			/// </summary>
			[NonSerialized]
			D7 _root;

			[BrowsableAttribute(false)]
			[global::Solvario.XmlNo]
			public D7 Root { get { return _root; } }

			/// <summary>
			/// The sibling list of this element, or null when the element is detached or its parent
			/// reports no list collection.
			/// </summary>
			[BrowsableAttribute(false)]
			[global::Solvario.XmlNo]
			public IList List
			{
				get
				{
					return parent == null || !parent.ContainsListCollection
						? null
						: parent.GetList();
				}
			}

			/// <summary>
			/// Position among siblings, found by a linear IndexOf; it is -1 when List is null or
			/// the element is not in it.
			/// </summary>
			[BrowsableAttribute(false)]
			[global::Solvario.XmlNo]
			public int Index
			{
				get
				{
					IList list = List;
					return list == null ? -1 : list.IndexOf(this);
				}
			}

			// internal interface

			[NonSerialized]
			protected internal IListSource parent;

			/// <summary>
			/// Setting a different root runs SetRoot. Assigning the current root again does
			/// nothing, which also ends the recursion at children already attached to that root.
			/// </summary>
			protected internal D7 root
			{
				get
				{
					return _root;
				}

				set
				{
					if (root != value)
						SetRoot(value);
				}
			}

			/// <summary>
			/// Stores the root and, when the element is itself a list source, assigns it to every
			/// child; each child's own root setter recurses further. Every item in the child list
			/// must be an Obj or the cast throws.
			/// </summary>
			protected virtual void SetRoot(D7 root)
			{
				_root = root;
				IListSource source = this as IListSource;
				if (source == null)
					return;
				
				foreach (object item in source.GetList())
					((Obj)item).root = root;
			}

			// implementation

			public virtual void OnDeserialization(object sender)
			{
				// Takes the root directly from a D7 sender or inherits it from an Obj sender; any
				// other sender leaves the current root. Then every serialized field whose type
				// implements IDeserializationCallback is notified with this element as the sender,
				// so elements inside nested lists inherit this element's root.
				if (sender is D7)
					root = (D7)sender;
				else if (sender is Obj)
					root = ((Obj)sender).root;
				
				foreach (FieldInfo field in Solvario.TYPE.SerializedFields<IDeserializationCallback>(this.GetType()))
				{
					// Null field values are skipped.
					IDeserializationCallback callback = (IDeserializationCallback)field.GetValue(this);
					if (callback != null)
						callback.OnDeserialization(this);
				}
			}

			/// <summary>
			/// Every property change of an attached element marks the whole document dirty;
			/// detached elements only raise the notification.
			/// </summary>
			protected override void OnPropertyChanged(string prop)
			{
				base.OnPropertyChanged(prop);
				if (root != null)
					root.IsDirty = true;
			}

			// XML members

			protected string l = "";
			/// <summary>
			/// Backing store for Label, which Page reuses as Caption; Obj.ToString returns it.
			/// </summary>
			protected string label = "";
			protected string icon = "";
			protected string comment = "";
			/// <summary>
			/// Language-specific variants of label; Page exposes them as CzechCaption and
			/// EnglishCaption.
			/// </summary>
			protected string label_cz = "";
			protected string label_en = "";
			/// <summary>
			/// Elements start visible, matching the DefaultAttribute(true) on Visible.
			/// </summary>
			protected bool visible = true;
			
			[global::Solvario.XmlA("label")]
			[global::Solvario.DisplayAttribute("Label", "Popisek")]
			[TypeConverter(typeof(D7.LocalizedStringConverter))]
			[global::Solvario.DefaultAttribute("")]
			[global::Solvario.HelpAttribute("Label will be shown on the left side (wide screen) or above (mobile).", "Popisek bude zobrazen vlevo (široká obrazovka) nebo nad (mobil).")]
			public string Label
			{
				get { return label; }
				set { Set("Label", ref label, value); }
			}

			[global::Solvario.XmlA("label.cz")]
			[global::Solvario.DisplayAttribute("Czech Label", "Český popisek")]
			[global::Solvario.DefaultAttribute("")]
			[BrowsableAttribute(false)]
			public string CzechLabel
			{
				get { return label_cz; }
				set { Set("CzechLabel", ref label_cz, value); }
			}

			[global::Solvario.XmlA("label.en")]
			[global::Solvario.DisplayAttribute("English Label", "Anglický popisek")]
            [global::Solvario.DefaultAttribute("")]
			[BrowsableAttribute(false)]
			public string EnglishLabel
			{
				get { return label_en; }
				set { Set("EnglishLabel", ref label_en, value); }
			}

			[global::Solvario.XmlA("icon")]
			[global::Solvario.DisplayAttribute("Icon", "Ikona")]
			[TypeConverter(typeof(D7.IconRefConverter))]
			[global::Solvario.DefaultAttribute("")]
			[global::Solvario.GridAttribute(Odd=false)]
			public string Icon
			{
				get { return icon; }
				set { Set("Icon", ref icon, value); }
			}

			/// <summary>
			/// Returns the raw label, so an unlabelled element shows as an empty string; Container
			/// overrides this with its comment.
			/// </summary>
			public override string ToString()
			{
				return label;
			}

			[global::Solvario.XmlA("comment")]
			[global::Solvario.DisplayAttribute("Comment", "Komentář")]
			[global::Solvario.HelpAttribute("Comment is never used in final display. It is for your notes only.", "Komentář se při zobrazení nijak nepoužívá. Slouží k Vašim poznámkám.")]
			[global::Solvario.DefaultAttribute("")]
			public string Comment
			{
				get { return comment; }
				set { Set("Comment", ref comment, value); }
			}

			[global::Solvario.XmlA("visible")]
			[global::Solvario.DisplayAttribute("Visible", "Viditelný")]
			[global::Solvario.DefaultAttribute(true)]
            [TypeConverter(typeof(global::Solvario.BoolTrueFalseConverter))]
			public bool Visible
			{
				get { return visible; }
				set { Set<bool>("Visible", ref visible, value); }
			}

			[global::Solvario.XmlA("cond")]
			[global::Solvario.DisplayAttribute("Condition", "Podmínka")]
			[global::Solvario.HelpAttribute("Condition of element visibility: wide/landscape vs. thin/portrait/mobile", "Podmínka viditelnosti prvku: wide/landscape vs. thin/portrait/mobile")]
			[global::Solvario.DefaultAttribute("")]
			[global::Solvario.GridAttribute(Odd=false)]
			public string Condition
			{
				get { return cond; }
				set { Set("Condition", ref cond, value); }
			}
			
			/// <summary>
			/// Backing field for Condition; it starts as an empty string even though it is declared
			/// after its property.
			/// </summary>
			protected string cond = "";
			
			/// <summary>
			/// ColSpan is the text form of the thin/wide pair, in invariant culture: a single
			/// number when both spans match, otherwise "thin/wide". For example, colspan 3 and
			/// wcolspan 5 give "3/5", and 2 and 2 give "2".
			/// </summary>
			[global::Solvario.XmlA("colspan")]
			[global::Solvario.DisplayAttribute("Column Span", "Zabrat sloupců")]
			[global::Solvario.HelpAttribute("Number of columns to span this item on. Thin/Wide (e.g. 3/5) can also be used.", "Počet sloupců na které se má prvek roztáhnout. Lze též zadat různé hodnoty pro zobrazení na výšku / na šířku (např. 3/5).")]
			[global::Solvario.DefaultAttribute("1")]
			public string ColSpan
			{
				get
				{
					return colspan != wcolspan ? Solvario.STR.Invariant("{0}/{1}", colspan, wcolspan) : Solvario.STR.ToInvariantString(colspan);
				}

				set
				{
					// Text identical to the current form changes nothing; other spellings of the
					// same pair are caught by the numeric check below.
					if (value == ColSpan)
						return;

                    // Null or empty input resets both spans to 1.
                    int thin = 1;
                    int wide = 1;
					if (value != null && value.Length > 0)
					{
						// Without a slash, one number sets both spans; with a slash, the parts
						// before and after it set thin and wide. Each value is clamped to at least
						// 1, so "0/7" stores 1 and 7. Non-numeric parts, including an empty side
						// such as "3/", make int.Parse throw FormatException before anything is
						// stored.
						int pos = value.IndexOf('/');
						if (pos < 0)
						{
							wide = thin = Math.Max(1, int.Parse(value));
						}
						else
						{
							thin = Math.Max(1, int.Parse(value.Substring(0, pos)));
							wide = Math.Max(1, int.Parse(value.Substring(pos + 1)));
						}
					}

					// Example: with 2/2 stored, setting "2/2" passes the first check because
					// ColSpan reads "2", but it stops here.
					if (colspan == thin && wcolspan == wide)
						return;

					colspan = thin;
					wcolspan = wide;
					// The change is reported under the combined ColSpan name, the same name the
					// two numeric accessors use.
					OnPropertyChanged("ColSpan");
				}
			}

			/// <summary>
			/// Numeric access to the thin span: values below 1 are raised to 1, and the change is
			/// reported as ColSpan.
			/// </summary>
			[global::Solvario.XmlNo]
			[BrowsableAttribute(false)]
			[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public int ThinColSpan
			{
				get { return colspan; }
				set
				{
					if (value < 1)
						value = 1;
					if (value == colspan)
						return;
					colspan = value;
					OnPropertyChanged("ColSpan");
				}
			}

			/// <summary>
			/// Same contract as ThinColSpan, applied to the wide span.
			/// </summary>
			[global::Solvario.XmlNo]
			[BrowsableAttribute(false)]
			[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public int WideColSpan
			{
				get { return wcolspan; }
				set
				{
					if (value < 1)
						value = 1;
					if (value == wcolspan)
						return;
					wcolspan = value;
					OnPropertyChanged("ColSpan");
				}
			}

			/// <summary>
			/// Both spans default to 1, so ColSpan reads "1" on a new element, matching its
			/// DefaultAttribute.
			/// </summary>
			protected int colspan = 1;
			protected int wcolspan = 1;

			[global::Solvario.XmlA("height")]
			[global::Solvario.DisplayAttribute("Height", "Výška")]
			[global::Solvario.DefaultAttribute("")]
			public string Height
			{
				get { return height; }
				set { Set("Height", ref height, value); }
			}
			protected string height = "";

			[global::Solvario.XmlA("style")]
			[global::Solvario.DisplayAttribute("Visual Style", "Visuální styl")]
			[global::Solvario.DefaultAttribute("")]
			public string Style
			{
				// Style keeps its value in the field l.
				get { return l; }
				set { Set("Style", ref l, value); }
			}

			/// <summary>
			/// Base elements have no item name; subclasses may return one.
			/// </summary>
			public virtual string GetItemName()
			{
				return null;
			}

			public virtual bool IsReadOnly
			{
				get { return false; }
			}

			public virtual bool SupportsTextValue
			{
				get { return false; }
			}

			/// <summary>
			/// Only meaningful where SupportsTextValue is true. The base accessors throw
			/// NotSupportedException, and Container and Page override them.
			/// </summary>
			public virtual string TextValue
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public virtual bool CanDelete
			{
				get { return true; }
			}

			/// <summary>
			/// Deletion disposes the element; the base allows it because CanDelete is true.
			/// </summary>
			public virtual void Delete()
			{
				Dispose();
			}

			/// <summary>
			/// Movement is off by default: CanMove and Move throw unless a subclass overrides all
			/// three members together.
			/// </summary>
			public virtual bool IsMovable
			{
				get { return false; }
			}

			public virtual bool CanMove(bool up)
			{
				throw new NotSupportedException();
			}

			public virtual void Move(bool up)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Returns the IListSource that hooked this element, or null when the element is
			/// detached.
			/// </summary>
			public virtual object Parent
			{
				get { return parent; }
			}

			public virtual bool CanAddSibling
			{
				get { return false; }
			}

			/// <summary>
			/// Only elements that are themselves list sources accept inner elements, such as
			/// Container and its subclasses.
			/// </summary>
			public virtual bool CanAddInner
			{
				get { return this is IListSource; }
			}
		}

		/// <summary>
		/// The XmlItem attributes map numeric keys to the element types a container may hold, with
		/// Alt supplying an alternative tag name. Container's children live in its RowList.
		/// </summary>
		[global::Solvario.XmlItemAttribute(-1, typeof(D7.Container))]
		[global::Solvario.XmlItemAttribute(0, typeof(D7.Row))]
		[global::Solvario.XmlItemAttribute(10, typeof(D7.State), Separe=true)]
		[global::Solvario.XmlItemAttribute(11, typeof(D7.StateIcon), Alt="icon")]
		[global::Solvario.XmlItemAttribute(12, typeof(D7.Numeric))]
		[global::Solvario.XmlItemAttribute(20, typeof(D7.Menu), Separe=true)]
		[global::Solvario.XmlItemAttribute(21, typeof(D7.Button))]
		[global::Solvario.XmlItemAttribute(22, typeof(D7.Alter))]
		[global::Solvario.XmlItemAttribute(30, typeof(D7.Editor), Separe=true)]
		[global::Solvario.XmlItemAttribute(31, typeof(D7.Converter), Alt="convertor")]
		[global::Solvario.XmlPropsAttribute("Comment,Condition,ColSpan,Style,Layout,Gap")]
		[global::Solvario.XmlItemAttribute(40, typeof(D7.Switch), Separe=true)]
		[global::Solvario.XmlItemAttribute(41, typeof(D7.AnalogSched))]
		[global::Solvario.XmlItemAttribute(42, typeof(D7.TimeSwitch))]
		[global::Solvario.XmlItemAttribute(50, typeof(D7.Thermostat), Separe=true)]
		[global::Solvario.XmlItemAttribute(51, typeof(D7.Temper))]
		[global::Solvario.PropsAttribute("Comment,Condition,ColSpan,Style,Layout,Gap,Rows")]
		[global::Solvario.DisplayAttribute("Container", "Kontejner")]
		[global::Solvario.HelpAttribute("Invisible flow-layout box with programable number of columns. Elements are laid from top-left corner to bottom-right in columns of same width.", "Neviditelný box plovoucího rozmisťování s nastavitelným počtem sloupců. Prvky jsou umisťovány z levého horního rohu po pravý dolní ve sloupcích stejné šířky.")]
		[TypeConverter(typeof(D7.ContainerConverter))]
		public class Container : Obj, IListSource
		{
			protected string layout = "", gap = "";
			
			// The row list is created with this container as its owner, so the list's Root
			// resolves through this container's root and children hooked into it receive that
			// root.
			public Container()
			{
				rows = new RowList(this);
			}

			// Always reports a list, so Obj.List and Index work for the children of any container.
			bool IListSource.ContainsListCollection { get { return true; } }
			IList IListSource.GetList() { return rows; }

			// XML members

			[global::Solvario.XmlA("layout")]
			[global::Solvario.DisplayAttribute("Layout", "Rozmístění")]
			[global::Solvario.HelpAttribute("Number of columns. Specify different layout for portrait/landscape e.g. 2/4 for two columns in portrait (thin) and four columns in landscape (wide) layout.", "Počet sloupců. Lze definovat různý počet pro zobrazení na výšku / na šířku třeba 2/4 pro dva sloupce na výšsku a 4 na šířku.")]
			[global::Solvario.DefaultAttribute("")]
			public string Layout
			{
				get { return layout; }
				set { Set("Layout", ref layout, value); }
			}

			[global::Solvario.XmlA("gap")]
			[global::Solvario.DisplayAttribute("Gap(s)", "Mezery")]
			[global::Solvario.HelpAttribute("Size of the gap between columns.", "Velikost mezery mezi sloupci.")]
			[global::Solvario.DefaultAttribute("")]
			[global::Solvario.GridAttribute(Odd=false)]
			public string Gap
			{
				get { return gap; }
				set { Set("Gap", ref gap, value); }
			}

			// The list instance lives as long as the container; its contents change, but the
			// reference does not.
			protected internal readonly RowList rows;

			[global::Solvario.DisplayAttribute("Control Elements", "Ovládací prvky")]
			[ReadOnly(true)]
			[global::Solvario.GridAttribute(Header=true)]
			[global::Solvario.XmlNo]
			[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public RowList Rows
			{
				get { return rows; }
			}

			// impl

			public override string ToString()
			{
				// Containers are shown by their comment rather than a label, and TextValue edits
				// the same comment; Page inherits this ToString.
				return this.comment;
			}

			public override bool SupportsTextValue
			{
				get { return true; }
			}

			public override string TextValue
			{
				get { return comment; }
				set { Comment = value; }
			}
		}

        /// <summary>
        /// Page is the top-level named container. Props lists grid properties, while XmlProps also
        /// lists the language captions and Pos, the alternate position attribute.
        /// </summary>
        [global::Solvario.PropsAttribute("Name,Caption,Comment,Layout,Gap,Height,Style,SysMenu,Position,Rows")]
        [global::Solvario.XmlPropsAttribute("Name,Caption,CzechCaption,EnglishCaption,Comment,Layout,Gap,Height,Style,SysMenu,Position,Pos")]
        [global::Solvario.DisplayAttribute("Page", "Stránka", EnWord = "page", CzWord = "stránky", CzWhat = "stránku")]
		[global::Solvario.HelpAttribute("mHouseControl will look for page named \"main\", PC Display App for \"menu\" first, then \"main\". First page (with name not starting with $) will be used otherwise. Page named $topbar defines top status bar (visible on every page).", "mHouseControl hledá stránku nazvanou \"main\", PC aplikace Display stránku \"menu\", pak \"main\", jinak použijí první stránku (se jménem nezačínajícím $). Stránka nazvaná $topbar definuje horní stavový pruh viditelný na všech stránkách.")]
		public class Page : Named
		{
			public override string GetAbbr() { return "pg"; }

            /// <summary>
            /// Each page owns one SysMenu, created with the page as its owner.
            /// </summary>
            protected readonly SysMenu sysmenu;
			public Page()
			{
				sysmenu = new SysMenu(this);
			}

			[global::Solvario.XmlA("name")]
			[global::Solvario.DisplayAttribute("Name", "Jméno")]
			[global::Solvario.HelpAttribute("Name must be unique and is used for references. mHouseControl will look for page named \"main\", PC Display App for \"menu\" first, then \"main\". First page (with name not starting with $) will be used otherwise.", "Jméno musí být unikátní a používá se k odkazování. mHouseControl hledá stránku nazvanou \"main\", PC aplikace Display stránku \"menu\", pak \"main\", jinak použijí první stránku (se jménem nezačínajícím $). Stránka nazvaná $topbar definuje horní stavový pruh viditelný na všech stránkách.")]
			public override string Name
			{
				get { return name; }
				// Only re-declares Name to attach page-specific help; validation and registration
				// still run in Named.Name.
				set { base.Name = value; }
			}

			/// <summary>
			/// Caption shares the label field with Label, so Label and Caption are one value for a
			/// page.
			/// </summary>
			[global::Solvario.XmlA("caption")]
			[global::Solvario.DisplayAttribute("Caption", "Hlavička")]
			[global::Solvario.GridAttribute(Odd=false)]
			[global::Solvario.DefaultAttribute("")]
			[TypeConverter(typeof(D7.LocalizedStringConverter))]
			public string Caption
			{
				get { return label; }
				set { Set("Caption", ref label, value); }
			}

			/// <summary>
			/// Alternative XML attribute names: label, label.cz and label.en read into the caption
			/// fields and report changes under the caption property names. They are hidden from the
			/// grid and marked XmlNoWrite.
			/// </summary>
			[global::Solvario.XmlA("label")]
			[global::Solvario.XmlNoWrite]
			[Browsable(false)]
			[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public string Label
			{
				get { return label; }
				set { Set("Caption", ref label, value); }
			}

			/// <summary>
			/// A page's text value is its caption, whereas a Container's is its comment.
			/// </summary>
			public override string TextValue
			{
				get { return label; }
				set { Caption = value; }
			}

			[global::Solvario.XmlA("caption.cz")]
			[global::Solvario.DisplayAttribute("Czech Caption", "Česká hlavička")]
			[global::Solvario.DefaultAttribute("")]
			public string CzechCaption
			{
				get { return label_cz; }
				set { Set("CzechCaption", ref label_cz, value); }
			}

			[global::Solvario.XmlA("caption.en")]
			[global::Solvario.DisplayAttribute("English Caption", "Anglická hlavička")]
			[global::Solvario.DefaultAttribute("")]
			public string EnglishCaption
			{
				get { return label_en; }
				set { Set("EnglishCaption", ref label_en, value); }
			}

			[global::Solvario.XmlA("label.cz")]
			[global::Solvario.XmlNoWrite]
			[Browsable(false)]
			[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public string CzechLabel
			{
				get { return label_cz; }
				set { Set("CzechCaption", ref label_cz, value); }
			}

			[global::Solvario.XmlA("label.en")]
			[global::Solvario.XmlNoWrite]
			[Browsable(false)]
			[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public string EnglishLabel
			{
				get { return label_en; }
				set { Set("EnglishCaption", ref label_en, value); }
			}

			[global::Solvario.XmlE("sysmenu")]
			[ReadOnly(true)]
			[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			[global::Solvario.DisplayAttribute("System Menu", "Systémové menu")]
			public SysMenu SysMenu
			{
				get { return sysmenu; }
			}

			/// <summary>
			/// Position is stored in XML under pos; Pos below accepts the attribute name position
			/// and forwards to Position.
			/// </summary>
			[global::Solvario.XmlA("pos")]
			[global::Solvario.DefaultAttribute("")]
			[global::Solvario.DisplayAttribute("Position (special)", "Pozice (speciální)")]
			public string Position
			{
				get { return pos; }
				set { Set("Position", ref pos, value); }
			}
			protected string pos = "";

			[global::Solvario.XmlA("position")]
			[global::Solvario.XmlNoWrite]
			[Browsable(false)]
			public string Pos
			{
				get { return Position; }
				set { Position = value; }
			}
		}

        /// <summary>
        /// Named adds a unique name to a container. The name is the key in the root's space
        /// dictionary, and node links the element to its TreeView entry when a tree is shown.
        /// </summary>
        [global::Solvario.PropsAttribute("Name,Label,Icon,Comment,Condition,Style,Layout")]
        [global::Solvario.XmlPropsAttribute("Name,Label,CzechLabel,EnglishLabel,Icon,Comment,Condition,Style,Layout")]
        public abstract class Named : Container, global::Solvario.ILongNamed, global::Solvario.INamed
		{
			/// <summary>
			/// Set by NList when it builds or inserts tree nodes; null when no tree is attached.
			/// </summary>
			public TreeNode node;
			public event EventHandler NameChanged;

			/// <summary>
			/// Short prefix that NList uses to invent a name for an unnamed item.
			/// </summary>
			public abstract string GetAbbr();

			[global::Solvario.XmlA("name")]
			[global::Solvario.DisplayAttribute("Name", "Jméno")]
			[global::Solvario.HelpAttribute("Name must be unique and is used for references.", "Jméno musí být unikátní a používá se k odkazování.")]
			public virtual string Name
			{
				get
				{
					return name;
				}

				set
				{
					// Null becomes empty, and empty is rejected through Solvario.Throw.Arg.
					// Over-long names are cut to D7.MaxNameLength before the comparison, so a long
					// name whose prefix equals the current name is a no-op.
					if (value == null)
						value = "";
					if (value.Length == 0)
						Solvario.Throw.Arg("Name", "Empty");
					if (value.Length > D7.MaxNameLength)
						value = value.Substring(0, D7.MaxNameLength);
					if (name == value)
						return;
					
					// Detached elements just store the name, with no uniqueness check, no
					// registration and no change events; registration happens when NList adds the
					// item.
					if (root == null)
					{
						name = value;
						return;
					}

					// A name already in the space is rejected through Solvario.Throw.Exists before
					// the old name is removed.
					if (root.space.ContainsKey(value))
						Solvario.Throw.Exists("Name");

					// The old entry is removed only if one existed. The element is then registered
					// under the new name, its tree node caption is refreshed, and PropertyChanged
					// and NameChanged are raised in that order.
					if (name.Length > 0)
						root.space.Remove(name);

					root.space[name = value] = this;
					if (node != null)
						node.Text = GetLongName();
					OnPropertyChanged("Name"); NameChanged?.Invoke(this, EventArgs.Empty);
				}
			}
			protected internal string name = "";

			[global::Solvario.XmlNo]
			[Browsable(false)]
			public string LongName
			{
				get { return GetLongName(); }
			}

			/// <summary>
			/// The default long name is just Name; it is used for tree captions and list dumps.
			/// </summary>
			public virtual string GetLongName()
			{
				return Name;
			}

			/// <summary>
			/// Requires node and node.Parent to be set. NList calls it right after inserting the
			/// node under its own node, so the child takes the parent node's icons.
			/// </summary>
			protected internal virtual void UpdateNode()
			{
				node.ImageIndex = node.Parent.ImageIndex;
				node.SelectedImageIndex = node.Parent.SelectedImageIndex;
			}
		}

        /// <summary>
        /// An owned list of elements that ties each inserted item to the owner and the owner's
        /// root. Root is read from the owner on every call: a D7 owner is its own root, an Obj
        /// owner supplies its root, and any other owner gives null.
        /// </summary>
        public class List<T, P> : global::Solvario.FireList<T>.Hooking, IDeserializationCallback, global::Solvario.IClearable where T : global::Level.D7.Obj where P : IListSource
        {
            [NonSerialized]
            protected internal P owner;

            public List(P owner)
            {
                this.owner = owner;
            }

            [BrowsableAttribute(false)]
            [global::Solvario.XmlNo]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public virtual D7 Root
            {
                get
                {
                    D7.Obj obj = owner as D7.Obj;
                    return obj == null ? owner as D7 : obj.root;
                }
            }

            /// <summary>
            /// Cache of property descriptors, built lazily by D7Converter and cleared on every
            /// hook, unhook and move so that index-bound descriptors are rebuilt.
            /// </summary>
            [NonSerialized]
            internal PropertyDescriptor[] props;

            /// <summary>
            /// Sets parent and root before the base hook runs, and the root assignment cascades
            /// into the item's nested lists. Adding to a list that has no root leaves the item
            /// detached from any document.
            /// </summary>
            protected override void HookItem(T item)
            {
                props = null;
                D7 root = Root;

                item.parent = owner;
                item.root = root;
                base.HookItem(item);

                if (root != null)
                    root.IsDirty = true;
            }

            /// <summary>
            /// Clears root first, which detaches the whole subtree through SetRoot, then clears
            /// parent. The dirty flag is read from this list's own Root, which the unhook does not
            /// change.
            /// </summary>
            protected override void UnhookItem(T item)
            {
                props = null;
                item.root = null;
                item.parent = null;
                base.UnhookItem(item);

                D7 root = Root;
                if (root != null)
                    root.IsDirty = true;
            }

            /// <summary>
            /// A move invalidates the descriptors and dirties the document before the base
            /// notification.
            /// </summary>
            protected override void OnItemMoved(T item, int index, int from)
            {
                props = null;
                D7 root = Root;

                if (root != null)
                    root.IsDirty = true;

                base.OnItemMoved(item, index, from);
            }

            /// <summary>
            /// Deletion marks the document dirty before the base notification runs.
            /// </summary>
            protected override void OnItemDeleted(T item, int index)
            {
                D7 root = Root;
                if (root != null)
                    root.IsDirty = true;

                base.OnItemDeleted(item, index);
            }

            /// <summary>
            /// Works in two passes: every item first gets this list's root, then each runs its own
            /// OnDeserialization with the same sender. An Obj sender then replaces that root with
            /// the sender's root, and a D7 sender sets the root directly.
            /// </summary>
            public virtual void OnDeserialization(object sender)
            {
                D7 root = this.Root;
                foreach (T item in this)
                    item.root = root;

                foreach (T item in this)
                    item.OnDeserialization(sender);
            }

            /// <summary>
            /// Produces a numbered dump with one entry per item: a 1-based counter followed by
            /// Solvario.TYPE.GetLongName of the item, with Solvario.STR.ln called between entries.
            /// An empty list gives an empty string.
            /// </summary>
            public override string ToString()
            {
                if (this.Count == 0)
                    return string.Empty;

                StringBuilder sb = new StringBuilder();
                int ictr = 0;
                foreach (T item in this)
                {
                    if (sb.Length > 0)
                        Solvario.STR.ln(sb);

                    Solvario.STR.add(sb, " {0}: {1}", ++ictr, Solvario.TYPE.GetLongName(item));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// A list of named items that also maintains the root's name dictionary and, when Node is
        /// set, a TreeView branch that mirrors the list order.
        /// </summary>
        public class NList<T, P> : List<T, P>, global::Solvario.IDescriptor where T : Named where P : IListSource
        {
            [NonSerialized]
            protected TreeNode node;

            public NList(P owner)
                :
                base(owner)
            {
            }

            /// <summary>
            /// Null when the list has no root, in which case names are neither registered nor
            /// removed.
            /// </summary>
            protected virtual Dictionary<string, Named> GetSpace()
            {
                D7 root = Root;
                return root == null ? null : root.space;
            }

            /// <summary>
            /// Moves the matching tree node from the old index to the new one so the tree order
            /// tracks the list.
            /// </summary>
            protected override void OnItemMoved(T item, int index, int from)
            {
                if (Node != null)
                    global::Solvario.ListUtil.SetIndex(node.Nodes, from, index);

                base.OnItemMoved(item, index, from);
            }

            #region TreeView

            /// <summary>
            /// Removes the item's name from the space and its tree node from the tree before the
            /// base notification.
            /// </summary>
            protected override void OnItemDeleted(T item, int index)
            {
                Dictionary<string, Named> space = GetSpace();
                if (space != null)
                    space.Remove(item.Name);
                if (Node != null && item.node != null)
                    item.node.Remove();

                base.OnItemDeleted(item, index);
            }

            /// <summary>
            /// Unnamed items get a generated name: the GetAbbr prefix alone, then prefix2, prefix3
            /// and so on up to 1023, trimming the prefix so each candidate is at most 8 characters.
            /// For example, prefix pg with pg and pg2 taken yields pg3. A prefix abcdefgh gives
            /// abcdefgh, then abcdefg2, and the trimmed prefix is kept for later numbers. If every
            /// candidate is taken, the name stays empty and nothing is registered.
            /// </summary>
            protected override void OnItemAdded(T item, int index)
            {
                Dictionary<string, Named> space = GetSpace();
                if (space != null)
                {
                    string name = item.Name;
                    if (global::Solvario.STR.IsEmptyOrNull(name))
                    {
                        string pref = item.GetAbbr();
                        string test;
                        for (int num = 1; num < 1024; ++num)
                        {
                            test = num > 1 ? pref + num.ToString() : pref;
                            while (test.Length > 8)
                            {
                                pref = pref.Remove(pref.Length - 1);
                                test = num > 1 ? pref + num.ToString() : pref;
                            }

                            if (!space.ContainsKey(test))
                            {
                                item.Name = test;
                                break;
                            }
                        }
                        name = item.Name;
                    }
                    // Named items are written into the space under their final name here,
                    // replacing any existing entry for that key.
                    if (!global::Solvario.STR.IsEmptyOrNull(name))
                        space[name] = item;
                }

                // With a tree attached, a node is inserted at the list index, tagged with the
                // item, and given the parent's icons.
                if (Node != null)
                {
                    (item.node = node.Nodes.Insert(index, item.GetLongName())).Tag = item;
                    item.UpdateNode();
                }

                base.OnItemAdded(item, index);
            }

            /// <summary>
            /// The tree is rebuilt before the base reset notification.
            /// </summary>
            public override void ResetBindings()
            {
                ResetNode();
                base.ResetBindings();
            }

            /// <summary>
            /// Clears and recreates every child node in list order, wrapping the work in
            /// BeginUpdate and EndUpdate when the node belongs to a tree.
            /// </summary>
            protected virtual void ResetNode()
            {
                if (Node == null)
                    return;

                TreeView tree = node.TreeView;
                if (tree != null)
                    tree.BeginUpdate();

                node.Nodes.Clear();

                foreach (T item in this)
                {
                    (item.node = node.Nodes.Add(item.GetLongName())).Tag = item;
                    item.UpdateNode();
                }

                if (tree != null)
                    tree.EndUpdate();
            }

            #endregion

            [BrowsableAttribute(false)]
            [global::Solvario.XmlNo]
            public virtual TreeNode Node
            {
                get
                {
                    return node;
                }

                // Assigning a new non-null node fills it from the list immediately; assigning null
                // only drops the reference and leaves the old nodes in place.
                set
                {
                    if (node == value)
                        return;

                    node = value;
                    if (value != null)
                        ResetNode();
                }
            }

            #region IDescriptor bridge

            /// <summary>
            /// Descriptor answers for the list itself: it has no text value, cannot be deleted,
            /// moved or given siblings, and has no parent, but it accepts inner items.
            /// </summary>
            bool global::Solvario.IDescriptor.SupportsTextValue { get { return false; } }
            bool global::Solvario.IDescriptor.IsReadOnly { get { return false; } }
            string global::Solvario.IDescriptor.TextValue { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

            bool global::Solvario.IDescriptor.CanDelete { get { return false; } }
            void global::Solvario.IDescriptor.Delete() { throw new NotSupportedException(); }

            bool global::Solvario.IDescriptor.IsMovable { get { return false; } }
            bool global::Solvario.IDescriptor.CanMove(bool up) { return false; }
            void global::Solvario.IDescriptor.Move(bool up) { throw new NotSupportedException(); }

            bool global::Solvario.IDescriptor.CanAddSibling { get { return false; } }
            bool global::Solvario.IDescriptor.CanAddInner { get { return true; } }

            object global::Solvario.IDescriptor.Parent { get { return null; } }

            #endregion
        }

        public partial class D7Converter : global::Solvario.FireConverter
        {
            public partial class Desc<T> : PropertyDescriptor, global::Solvario.IDescriptor where T : Obj
            {
                /// <summary>
                /// Each Desc exposes one list entry as a property descriptor, capturing the list,
                /// the index and the item when it is created.
                /// </summary>
                protected IList list;
                protected int idx;
                protected T item;

                public override string DisplayName
                {
                    // Example: idx 0 with an item whose long name is main gives "1.\tmain"; the
                    // descriptor's own name is the 1-based index text.
                    get { return global::Solvario.STR.Invariant("{0}.\t{1}", idx + 1, global::Solvario.TYPE.GetLongName(item)); }
                }

                /// <summary>
                /// Reads the item from the list at construction; the cast throws if the entry is
                /// not a T.
                /// </summary>
                public Desc(IList list, int idx)
                    : this(list, idx, (T)list[idx])
                {
                }

                public Desc(IList list, int idx, T item)
                    : base((idx + 1).ToString(), EXTRA)
                {
                    this.list = list;
                    this.idx = idx;
                    this.item = item;
                }

                /// <summary>
                /// Two descriptors are equal only when list, index and item all match by reference.
                /// </summary>
                public override bool Equals(object obj)
                {
                    if (obj == this)
                        return true;
                    Desc<T> desc = obj as Desc<T>;
                    return desc != null && this.list == desc.list && this.idx == desc.idx && this.item == desc.item;
                }

                /// <summary>
                /// Uses only the list and the index; equal descriptors share both, so the hash
                /// agrees with Equals.
                /// </summary>
                public override int GetHashCode()
                {
                    return list.GetHashCode() ^ idx * 433494437;
                }

                public IList List { get { return list; } }
                public int Index { get { return idx; } }
                /// <summary>
                /// Item re-reads the list at the stored index, whereas GetValue returns the item
                /// captured at construction, so the two differ after a reorder until the
                /// descriptors are rebuilt.
                /// </summary>
                public object Item { get { return list[idx]; } }

                /// <summary>
                /// Only containers are editable in the grid; SetValue and ResetValue ignore writes.
                /// </summary>
                public override bool IsReadOnly { get { return !(item is Container); } }
                public override bool CanResetValue(object component) { return false; }
                public override Type ComponentType { get { return list.GetType(); } }
                public override object GetValue(object component) { return item; }
                public override Type PropertyType { get { return item.GetType(); } }
                public override void ResetValue(object component) { }
                public override void SetValue(object component, object value) { }
                public override bool ShouldSerializeValue(object component) { return false; }

                public virtual bool SupportsTextValue { get { return item.SupportsTextValue; } }
            }

            public D7Converter()
            {
            }

            /// <summary>
            /// Builds the descriptor array once per page list: the D7 type's basic descriptors
            /// followed by one Desc per page. For example, 5 basic descriptors and 2 pages give 7
            /// entries, with positions 5 and 6 describing pages 0 and 1. The array stays cached in
            /// pgl.props until a hook, unhook or move clears it; context and attributes are not
            /// used.
            /// </summary>
            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                D7 s = (D7)value;
                D7.PageList pgl = s.pages;

                // With no pages, the basic array itself is cached.
                if (pgl.props == null)
                {
                    PropertyDescriptor[] basic = global::Solvario.PropsAttribute.GetDescs(s.GetType(), null);
                    int count = pgl.Count;
                    if (count == 0)
                    {
                        pgl.props = basic;
                    }
                    else
                    {
                        PropertyDescriptor[] decs = new PropertyDescriptor[basic.Length + count];
                        global::Solvario.ARR.CopyTo(basic, decs);
                        for (int idx = 0, i = basic.Length; i < decs.Length; ++i, ++idx)
                            decs[i] = new Desc<Page>(pgl, idx);
                        pgl.props = decs;
                    }
                }

                return new PropertyDescriptorCollection(pgl.props);
            }
        }
	}
}
