/*
 * Defines the grid's built-in visual style presets, its column headers and column list, the
 * cell-click event data, and the base row type. Each preset is a static StyleDef that takes a
 * source style and overrides a set of fields, and its per-field inherit bits decide whether a
 * getter reads the local field or the source's value. Column headers and the column collection
 * carry table-mode layout, and their setters ask the owning grid to repaint or re-lay rows only
 * when it is in table mode and It is set. Row holds state as flag bits and caches its label and
 * text, rebuilding them through virtual hooks that subclasses override.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

using PT = System.Drawing.Point;
using RC = System.Drawing.Rectangle;

namespace Solvario
{
    public partial class Grid : Control, ILangAware
    {

		#region --- STYLODEF ---

		public partial class StyleDef : Style<StyleDef, Grid>
		{
			/// <summary>
			/// Shared font instance used by the Default preset and by any style that inherits its
			/// font, so it is not disposed per style.
			/// </summary>
			public static readonly Font Arial = new Font(
				"Arial", 9.75f);

			/// <summary>
			/// Bold variant built from Arial, so it keeps that family and size and only adds the
			/// bold style.
			/// </summary>
			public static readonly Font BoldArial = new Font(
				Arial, FontStyle.Bold);

			/// <summary>
			/// Root preset that sets inherit to zero and gives an explicit value for the fields
			/// listed here. Static field initializers run in textual order, so while this
			/// initializer runs the Default field is still null and the parameterless-source
			/// constructor passes null to the base.
			/// </summary>
			public static readonly StyleDef Default =
			new StyleDef("Default")
			{
				inherit = 0,
				lineIndented = true,
				fstEven = true,
				noBackOdd = true,
				addEmpty = true,
				font = Arial,
				fntValue = null,
				fntHeader = BoldArial,
				fntSelect = BoldArial,
				hint = TextRenderingHint.ClearTypeGridFit,
				vhint = TextRenderingHint.ClearTypeGridFit,
				hhint = TextRenderingHint.ClearTypeGridFit,
				shint = TextRenderingHint.ClearTypeGridFit,
				imgExpand = FireImgs.Expand,
				imgCollapse = FireImgs.Collapse,
				indent = 17,
				exSpacing = 4,
				ex = StyleExMode.Selected,
				nwidth = 5,
				lblGrad = 10,
				lblGradEx = 10,
				hdrGrad = 10,
				selGrad = 10,
				cmbGrad = 0,
				fore = Color.Black,
				back = Color.Gainsboro,
				back1 = Color.WhiteSmoke,
				back2 = Color.White,
				lblBack = Color.FromArgb(255, 252, 156),
				lblBack2 = Color.Transparent,
				selBack = Color.FromArgb(242, 231, 88),
				selBack2 = Color.Transparent,
				pseBack = Color.FromArgb(242, 231, 88),
				pseBack2 = Color.FromArgb(242, 231, 88),
				backX = Color.Snow,
				backY = Color.Transparent,
				lblBackX = Color.WhiteSmoke,
				lblBackY = Color.Transparent,
				hdrBack = Color.FromArgb(214, 221, 228),
				foreX = Color.Transparent,
				foreY = Color.Transparent,
				fore2 = Color.Transparent,
				selFore = Color.Transparent,
				selFore2 = Color.Transparent,
				pseFore = Color.Transparent,
				pseFore2 = Color.Transparent,
				lblFore = Color.Transparent,
				lblFore2 = Color.Transparent,
				hdrFore = Color.Transparent,
				boxBack = Color.Transparent,
				boxFore = Color.Transparent,
				lblForeX = Color.Transparent,
				lblForeY = Color.Transparent,
				left = Color.LightGray,
				left2 = Color.Silver,
				line = Color.Silver,
				line2 = Color.Silver,
				mline = Color.Silver,
				nline = Color.Black,
				outer = SystemColors.ControlDark,
				inner = Color.Transparent,
				bOuter = Border.Solid,
				bInner = Border.Solid,
			};

			/// <summary>
			/// Presets built with the name-only constructor take Default as their source; each
			/// inherit constant chooses which fields come from that source and which come from the
			/// values set here.
			/// </summary>
			public static readonly StyleDef Darker =
			new StyleDef("Darker")
			{
				inherit = 18397203893155692543UL,
				back = Color.Silver,
				back1 = Color.Gainsboro,
				back2 = Color.LightGray,
				backX = Color.PowderBlue,
				lblBack = Color.LightGreen,
				lblBackX = Color.Aquamarine,
				line = Color.DarkGray,
				line2 = Color.DarkGray,
				mline = Color.DarkGray,
			};

			public static readonly StyleDef Black =
			new StyleDef("Black")
			{
				inherit = 18393686470310264831UL,
				fore = Color.Silver,
				back = Color.Black,
				fore2 = Color.Transparent,
				back1 = Color.Transparent,
				back2 = Color.FromArgb(30, 30, 30),
				foreX = Color.Transparent,
				foreY = Color.Transparent,
				backX = Color.FromArgb(0, 0, 40),
				backY = Color.Transparent,
				lblBack = Color.FromArgb(20, 20, 40),
				lblBack2 = Color.Transparent,
				lblFore = Color.Transparent,
				lblFore2 = Color.Transparent,
				lblGrad = 110,
				lblForeX = Color.Transparent,
				lblBackX = Color.FromArgb(30, 30, 90),
				lblGradEx = 120,
				lblForeY = Color.Transparent,
				lblBackY = Color.Transparent,
				hdrBack = Color.DarkGreen,
				hdrFore = Color.White,
				hdrGrad = 130,
				selBack = Color.Black,
				selFore = Color.White,
				selGrad = 140,
				pseBack = Color.Transparent,
				pseFore = Color.Transparent,
				line = Color.DimGray,
				line2 = Color.DimGray,
				mline = Color.DimGray,
				left = Color.FromArgb(48, 48, 48),
				left2 = Color.FromArgb(64, 64, 64),
			};

			/// <summary>
			/// Overrides only the gradient amounts; every other value comes through the source
			/// according to the inherit mask.
			/// </summary>
			public static readonly StyleDef Raised =
			new StyleDef("Raised")
			{
				inherit = 18446524162525626367UL,
				lblGrad = 15,
				lblGradEx = 20,
				hdrGrad = 20,
				cmbGrad = 120,
				selGrad = 20,
			};

			public static readonly StyleDef Clean =
			new StyleDef("Clean")
			{
				inherit = 18393606866904023039UL,
				left = SystemColors.Window,
				left2 = Color.Transparent,
				line = Color.Transparent,
				line2 = Color.Transparent,
				mline = Color.Transparent,
				lblGrad = 5,
				lblGradEx = 5,
				hdrGrad = 5,
				selGrad = 5,
				cmbGrad = 0,
			};

			/// <summary>
			/// Sourced from Clean rather than Default. Because statics initialize in textual order,
			/// Clean must stay declared above this line; if it moved below, the constructor would
			/// receive null and quietly fall back to Default.
			/// </summary>
			public static readonly StyleDef Light =
			new StyleDef("Light", Clean)
			{
				inherit = 18445597314398564351UL,
				fstEven = false,
				noBackOdd = false,
				back = Color.Transparent,
				back2 = Color.White,
				back1 = Color.WhiteSmoke,
				fore = Color.Black,
				fore2 = Color.Transparent,
				left = Color.Gainsboro,
				lblBack = Color.Transparent,
				lblBack2 = Color.Transparent,
				lblBackX = Color.Transparent,
				lblBackY = Color.Transparent,
				backX = Color.BlanchedAlmond,
				backY = Color.NavajoWhite,
				hdrBack = Color.LightGray,
				foreX = Color.Transparent,
				foreY = Color.Transparent,
				selBack = Color.WhiteSmoke,
				selBack2 = Color.Transparent,
				selGrad = 20,
				pseBack = Color.Transparent,
				pseBack2 = Color.Transparent,
			};

			/// <summary>
			/// Chained on Light; the same ordering rule applies, so Light must be initialized
			/// first.
			/// </summary>
			public static readonly StyleDef LightLines =
			new StyleDef("LightLines", Light)
			{
				inherit = 18393826778087948287UL,
				left = Color.LightGray,
				left2 = Color.Silver,
				line = Color.Silver,
				line2 = Color.Silver,
				mline = Color.Silver,
			};

			/// <summary>
			/// Chained on Light. DarkLines below depends on this preset being assigned first.
			/// </summary>
			public static readonly StyleDef Dark =
			new StyleDef("Dark", Light)
			{
				inherit = 18445564881844338687UL,
				back = Color.Transparent,
				back2 = Color.LightGray,
				back1 = Color.Silver,
				fore = Color.Black,
				fore2 = Color.Transparent,
				left = Color.Gray,
				backX = Color.YellowGreen,
				backY = Color.LimeGreen,
				foreX = Color.Transparent,
				foreY = Color.Transparent,
				selBack = Color.Black,
				selFore = Color.WhiteSmoke,
				hdrBack = Color.DarkSlateGray,
				hdrFore = Color.WhiteSmoke,
			};

			public static readonly StyleDef DarkLines =
			new StyleDef("DarkLines", Dark)
			{
				inherit = 18429855575106912255UL,
				left = Color.Gray,
				left2 = Color.DarkGray,
				line = Color.Gray,
				line2 = Color.Gray,
			};

			/// <summary>
			/// fntValue is picked once, during static initialization, from the reported Windows
			/// version: Lucida Console at 9.75 on XP and Consolas at 10.5 otherwise. Later changes
			/// to the value of WinApi.WinVer do not affect it.
			/// </summary>
			public static readonly StyleDef Mono =
			new StyleDef("Mono", Light)
			{
				inherit = 18446744073709549571UL,
				indent = 17,
				font = new Font("Tahoma",10.5f),
				fntHeader = new Font("Tahoma", 10.5f, FontStyle.Bold),
				fntSelect = new Font("Tahoma", 10.5f, FontStyle.Bold),
				fntValue = WinApi.WinVer == WinVer.XP ? new Font("Lucida Console",9.75f) : new Font("Consolas",10.5f),
				hint = TextRenderingHint.ClearTypeGridFit,
				vhint = TextRenderingHint.ClearTypeGridFit,
				hhint = TextRenderingHint.ClearTypeGridFit,
				shint = TextRenderingHint.ClearTypeGridFit,
			};

			/// <summary>
			/// Shares its inherit constant with DarkLines but chains on Mono, so inherited fields
			/// resolve through Mono and Light rather than Dark.
			/// </summary>
			public static readonly StyleDef MonoLines =
			new StyleDef("MonoLines", Mono)
			{
				inherit = 18429855575106912255UL,
				left = Color.LightGray,
				left2 = Color.Silver,
				line = Color.Silver,
				line2 = Color.Silver,
			};

			#region --- UserStyle ---

			/// <summary>
			/// Empty-named style whose source is picked from the theme when it is constructed. It
			/// reports to the XML layer whether it can be left out.
			/// </summary>
			public class UserStyle : StyleDef, IXmlOptional
			{
				/// <summary>
				/// Computed on every read, so its result follows the current dark-theme state
				/// rather than the state at construction.
				/// </summary>
				public static StyleDef DefaultBase
				{
					get
					{
						return WinApi.IsDarkTheme ? Black : Default;
					}
				}

				public UserStyle()
				:base("", DefaultBase)
				{
				}

				/// <summary>
				/// Counts as default only while no field is overridden, meaning inherit is still at
				/// its all-bits initial value, and the source still equals DefaultBase. If the
				/// theme changes after construction, DefaultBase changes and a style that was
				/// untouched stops reporting default.
				/// </summary>
				bool IXmlOptional.IsDefault
				{
					get
					{
						return inherit == ulong.MaxValue && Source == DefaultBase;
					}
				}

				/// <summary>
				/// Gives no per-property answer, so the XML layer must rely on IsDefault and its
				/// own rules for each property.
				/// </summary>
				TriState IXmlOptional.IsPropDefault(string name)
				{
					return TriState.Unspecified;
				}
			}

			/// <summary>
			/// Built during StyleDef static initialization, after Black and Default are assigned,
			/// so its source depends on the theme when the type first loads.
			/// </summary>
			public static readonly UserStyle User = new UserStyle();

			#endregion

			/// <summary>
			/// Same pattern as the other style properties: the getter reads Source while the
			/// inherit flag is set, and the setter clears the flag before storing, so an explicit
			/// value is used even when it equals the inherited one.
			/// </summary>
			[XmlA("ocolor")]
			[DisplayAttribute("Outer Color", "Vnější barva")]
			[GridAttribute(Odd = false, Refresh = "Inherit,Specialize")]
			public Color OuterColor
			{
				get
				{
					return Inherits(StyleInherit.OuterColor)
						? Source.OuterColor : outer;
				}
				set
				{
					// Clearing inheritance first matters because otherwise the getter would keep
					// returning Source.OuterColor and the new value would be hidden.
					Inherits(StyleInherit.OuterColor, false);
					Set("OuterColor", ref outer, value);
				}
			}
			/// <summary>
			/// WinForms designer convention: serialize only a locally overridden value.
			/// </summary>
			private bool ShouldSerializeOuterColor()
			{
				return !Inherits(StyleInherit.OuterColor);
			}
			/// <summary>
			/// Resets by turning inheritance back on. The old local value stays in outer but is
			/// masked until a setter clears the flag again.
			/// </summary>
			private void ResetOuterColor()
			{
				Inherits(StyleInherit.OuterColor, true);
			}

			/// <summary>
			/// Follows the OuterColor pattern, with the local field bInner.
			/// </summary>
			[XmlA("iborder")]
			[DisplayAttribute("Inner Border", "Vnitřní okraj")]
			[GridAttribute(Odd = false, Refresh = "Inherit,Specialize")]
			public Border InnerBorder
			{
				get
				{
					return Inherits(StyleInherit.InnerBorder)
						? Source.InnerBorder : bInner;
				}
				set
				{
					Inherits(StyleInherit.InnerBorder, false);
					Set("InnerBorder", ref bInner, value);
				}
			}
			private bool ShouldSerializeInnerBorder()
			{
				return !Inherits(StyleInherit.InnerBorder);
			}
			private void ResetInnerBorder()
			{
				Inherits(StyleInherit.InnerBorder, true);
			}

			/// <summary>
			/// Follows the OuterColor pattern, with the local field inner.
			/// </summary>
			[XmlA("icolor")]
			[DisplayAttribute("Inner Color", "Vnitřní barva")]
			[GridAttribute(Odd = false, Refresh = "Inherit,Specialize")]
			public Color InnerColor
			{
				get
				{
					return Inherits(StyleInherit.InnerColor)
						? Source.InnerColor : inner;
				}
				set
				{
					Inherits(StyleInherit.InnerColor, false);
					Set("InnerColor", ref inner, value);
				}
			}
			private bool ShouldSerializeInnerColor()
			{
				return !Inherits(StyleInherit.InnerColor);
			}
			private void ResetInnerColor()
			{
				Inherits(StyleInherit.InnerColor, true);
			}

			/// <summary>
			/// Unnamed style sourced from Default.
			/// </summary>
			public StyleDef()
			:base(string.Empty, Default)
			{
			}
			public StyleDef(string name)
			:base(name, Default)
			{
			}
			/// <summary>
			/// A null source is replaced with Default, so the base never receives null from this
			/// overload.
			/// </summary>
			public StyleDef(string name, StyleDef src)
			:base(name, src == null ? Default : src)
			{}
			/// <summary>
			/// An empty or null source name becomes "Default". If the base cannot resolve the name
			/// and leaves Source null, the Default object is assigned directly.
			/// </summary>
			public StyleDef(string name, string src)
			:base(name, STR.IsEmptyOrNull(src) ? "Default" : src)
			{
				if (Source == null)
					Source = Default;
			}
			/// <summary>
			/// spec lists the fields this style defines itself; its bitwise complement goes to
			/// SetInherit. Example: with only bit 0x4 set in spec, every bit except 0x4 is passed.
			/// </summary>
			public StyleDef(string name, StyleDef src, StyleInherit spec)
			:base(name, src == null ? Default : src)
			{
				SetInherit(~(ulong) spec);
			}
			/// <summary>
			/// Combines the name-resolving fallback of the string overload with the spec mask.
			/// Source is fixed before SetInherit runs.
			/// </summary>
			public StyleDef(string name, string src, StyleInherit spec)
			:base(name, STR.IsEmptyOrNull(src) ? "Default" : src)
			{
				if (Source == null)
					Source = Default;

				SetInherit(~(ulong) spec);
			}

			/// <summary>
			/// Used inside the assembly to make a style owned by a specific grid.
			/// </summary>
			protected internal StyleDef(Grid owner, StyleDef src)
			:base(owner, src)
			{}

			/// <summary>
			/// Returns the style GetNamed finds. Otherwise it builds a new one with that name and
			/// Default as its source.
			/// </summary>
			public static StyleDef GetNamedOrCreate(string name)
			{
				var now = GetNamed(name);
				if (now != null) return now;

				return new StyleDef(name);
			}

			/// <summary>
			/// Starts with every bit set; UserStyle.IsDefault compares against this starting value.
			/// </summary>
			private ulong inherit = ulong.MaxValue;
		}
		#endregion

		#region --- CHEADER ---

		/// <summary>
		/// Per-column layout and colour settings for table mode. Its flag constants use the same
		/// bit values as the matching Row flags.
		/// </summary>
		public class ColumnHeader
		{
			protected readonly Grid grid;

			internal Flags32 flags;
			internal const uint fReadOnly = 0x08;
			internal const uint fExtra = 0x200;
			internal const uint fAsLabel = 0x400;
			/// <summary>
			/// Mutable bits read through the AsLabel, Extra, Header and ReadOnly properties.
			/// </summary>
			internal const uint fHeader = 0x4000;

			/// <summary>
			/// New columns are 100 wide, span one column and use Transparent colours, which the
			/// brush and colour helpers treat as "not set".
			/// </summary>
			private int width = 100;
			private int index = 0;
			private int span = 1;
			private string label;
			private Color evenBack = Color.Transparent;
			private Color oddBack = Color.Transparent;
			private Color evenFore = Color.Transparent;
			private Color oddFore = Color.Transparent;
			private HorizontalAlignment align;
			internal Brush evenBrushCache;
			internal Brush oddBrushCache;

			#region --- CTOR ---

			internal ColumnHeader(Grid grid, int index)
			{
				this.grid = grid;
				this.index = index;
			}
			internal ColumnHeader(Grid grid, int index, string label)
			{
				this.grid = grid;
				this.index = index;
				this.label = label;
			}
			internal ColumnHeader(Grid grid, int index, string label, int width)
			{
				this.grid = grid;
				this.index = index;
				this.label = label;
				this.width = width;
			}
			#endregion

			#region --- PROPERTIES ---

			public int Width
			{
				get
				{
					return width;
				}
				set
				{
					// Width changes post a RefreshRows message instead of a plain repaint, because
					// column widths affect row layout. The message is only posted in table mode
					// with It set.
					if (width == value) return;
					width = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.AsyncMessage(MSG.RefreshRows);
				}
			}
			public int Index
			{
				get
				{
					return index;
				}
				set
				{
					if (index == value) return;
					index = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.Invalidate();
				}
			}
			public int Span
			{
				get
				{
					return span;
				}
				set
				{
					// Values below one are clamped before the equality check, so for example 0 or
					// -3 becomes 1 and makes no change when span is already 1.
					if (value < 1) value = 1;
					if (span == value) return;
					span = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.Invalidate();
				}
			}
			public string Label
			{
				get
				{
					return label;
				}
				set
				{
					if (label == value) return;
					label = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.Invalidate();
				}
			}

			public bool AsLabel
			{
				get
				{
					return flags[fAsLabel];
				}
				set
				{
					if (AsLabel == value) return;
					flags[fAsLabel] = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.Invalidate();
				}
			}

			public bool Extra
			{
				get
				{
					return flags[fExtra];
				}
				set
				{
					if (Extra == value) return;
					flags[fExtra] = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.Invalidate();
				}
			}

			/// <summary>
			/// The getter needs both flags set. The setter writes both, each through its own
			/// setter, so up to two repaints can be triggered.
			/// </summary>
			public bool AsExtraLabel
			{
				get
				{
					return AsLabel && Extra;
				}
				set
				{
					AsLabel = value;
					Extra = value;
				}
			}

			public bool Header
			{
				get
				{
					return flags[fHeader];
				}
				set
				{
					if (Header == value) return;
					flags[fHeader] = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.Invalidate();
				}
			}

			public bool ReadOnly
			{
				get
				{
					return flags[fReadOnly];
				}
				// Unlike the other setters, this one stores the flag without any repaint or
				// equality check.
				set
				{
					flags[fReadOnly] = value;
				}
			}

			public bool ReadOnlyOrLabel
			{
				get
				{
					return ReadOnly || AsLabel;
				}
			}

			public HorizontalAlignment Align
			{
				get
				{
					return align;
				}
				set
				{
					if (align == value) return;
					align = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.Invalidate();
				}
			}
			public Color EvenBack
			{
				get
				{
					return evenBack;
				}
				set
				{
					if (evenBack == value) return;
					evenBack = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.Invalidate();
				}
			}
			public Color EvenFore
			{
				get
				{
					return evenFore;
				}
				set
				{
					if (evenFore == value) return;
					evenFore = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.Invalidate();
				}
			}
			public Color OddBack
			{
				get
				{
					return oddBack;
				}
				set
				{
					if (oddBack == value) return;
					oddBack = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.Invalidate();
				}
			}
			public Color OddFore
			{
				get
				{
					return oddFore;
				}
				set
				{
					if (oddFore == value) return;
					oddFore = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.Invalidate();
				}
			}

			/// <summary>
			/// Returns null when no even background is set, so callers keep their own background.
			/// Otherwise a SolidBrush is built on first use and cached.
			/// </summary>
			internal Brush EvenBrush
			{
				get
				{
					return evenBack == Color.Transparent ? null :
						evenBrushCache ?? (evenBrushCache = new SolidBrush(evenBack));
				}
			}
			internal Brush OddBrush
			{
				get
				{
					return oddBack == Color.Transparent ? null :
						oddBrushCache ?? (oddBrushCache = new SolidBrush(oddBack));
				}
			}

			#endregion

			#region --- METHODS ---

			/// <summary>
			/// Disposes the cached brushes and nulls them, so the next EvenBrush, OddBrush or
			/// GetBackBrush call creates fresh ones from the current colours.
			/// </summary>
			internal void ClearBrushCache()
			{
				if (evenBrushCache != null)
				{
					evenBrushCache.Dispose();
					evenBrushCache = null;
				}
				if (oddBrushCache != null)
				{
					oddBrushCache.Dispose();
					oddBrushCache = null;
				}
			}
			/// <summary>
			/// Odd rows use oddFore only when it is set and fall back to evenFore otherwise. When
			/// evenFore is Transparent, def is returned for both kinds of row.
			/// </summary>
			internal Color GetForeColor(bool odd, Color def)
			{
				if (evenFore == Color.Transparent)
					return def;
				return odd && oddFore != Color.Transparent ? oddFore : evenFore;
			}
			/// <summary>
			/// Same selection as GetForeColor but for backgrounds, sharing the brush caches.
			/// Example: evenBack White with oddBack Transparent gives the White brush for both even
			/// and odd rows.
			/// </summary>
			internal Brush GetBackBrush(bool odd, Brush def)
			{
				return evenBack == Color.Transparent ? def :
				 (odd && oddBack != Color.Transparent ? oddBrushCache ?? (oddBrushCache = new SolidBrush(oddBack))
					: evenBrushCache ?? (evenBrushCache = new SolidBrush(evenBack)));
			}
			#endregion
		}

		/// <summary>
		/// Column list built on ListCore. Structural changes ask the owning grid to refresh rows
		/// when it is in table mode and It is set.
		/// </summary>
		public class ColumnCollection : ListCore<ColumnHeader>, IEnumerable<ColumnHeader>, IEnumerable
		{
			protected readonly Grid grid;
			internal ColumnCollection(Grid grid)
			{ this.grid = grid; }

			#region --- PROPERTIES ---

			public int Count
			{
				get
				{
					return size;
				}
				set
				{
					if (value == size) return;
					// CountCore performs the resize, and the message is posted afterwards so the
					// grid sees the new size.
					CountCore = value;
					if (!grid.TableMode || grid.It == null) return;
					grid.AsyncMessage(MSG.RefreshRows);
				}
			}

			#endregion

			#region --- METHODS ---

			public void Clear()
			{
				// Goes through the Count setter, so clearing also triggers the table-mode row
				// refresh.
				Count = 0;
			}
			public IEnumerator<ColumnHeader> GetEnumerator()
			{
				return base.GetEnumeratorCore();
			}
			IEnumerator IEnumerable.GetEnumerator()
			{
				return base.GetEnumeratorCore();
			}

			#region - Get/SetItem -

			public ColumnHeader this[int idx]
			{
				get
				{
					return GetCore(idx);
				}
			}

			#endregion - Get/SetItem -

			/// <summary>
			/// Count is read before AddCore, so the new header's Index equals its position at the
			/// time it is appended.
			/// </summary>
			public ColumnHeader Add(string label)
			{
				var hdr = new ColumnHeader(grid, Count, label);
				AddCore(hdr);

				if (!grid.TableMode || grid.It == null) return hdr;
				grid.AsyncMessage(MSG.RefreshRows);
				return hdr;
			}
			public ColumnHeader Add(string label, int width)
			{
				var hdr = new ColumnHeader(grid, Count, label, width);
				AddCore(hdr);

				if (!grid.TableMode || grid.It == null) return hdr;
				grid.AsyncMessage(MSG.RefreshRows);
				return hdr;
			}
			public ColumnHeader Add(string label, int width,
				HorizontalAlignment align)
			{
				// The object initializer runs the Align setter on a header that already points at
				// the grid, so it may also invalidate before the add message is posted.
				var hdr = new ColumnHeader(grid, Count, label, width) { Align = align };
				AddCore(hdr);

				if (!grid.TableMode || grid.It == null) return hdr;
				grid.AsyncMessage(MSG.RefreshRows);
				return hdr;
			}
			public ColumnHeader Add(string label, int width,
				HorizontalAlignment align, int span)
			{
				// Span passes through its setter, so a span below one is stored as 1.
				var hdr = new ColumnHeader(grid, Count, label, width) { Align = align, Span = span };
				AddCore(hdr);

				if (!grid.TableMode || grid.It == null) return hdr;
				grid.AsyncMessage(MSG.RefreshRows);
				return hdr;
			}

			#endregion - METHODS -
		}

		#endregion

		#region --- TABLECLICK ---

		/// <summary>
		/// Cell-level mouse event data. The base row index is shifted down by one, and the base
		/// coordinates are relative to the cell rectangle.
		/// </summary>
		public class CellClickArgs : DataGridViewCellMouseEventArgs
		{
			private RC rc;

			public CellClickArgs(PT hit, MouseEventArgs e, RC rc)
			: base(hit.X, hit.Y - 1, e.X - rc.X, e.Y - rc.Y, e)
			{ this.rc = rc; }

			/// <summary>
			/// Adds the one back, so Hit returns the original point, for example (2,5) again.
			/// </summary>
			public PT Hit
			{ get { return new PT(ColumnIndex, RowIndex + 1); } }
			public RC Bounds
			{ get { return rc; } }
			/// <summary>
			/// Turns cell-relative coordinates back into grid coordinates, for example 30 + 100 =
			/// 130.
			/// </summary>
			public int GridX
			{ get { return this.X + rc.X; } }
			public int GridY
			{ get { return this.Y + rc.Y; } }
			public int CellX
			{ get { return this.X; } }
			public int CellY
			{ get { return this.Y; } }
		}
		#endregion

		#region --- CROW ---

		public partial class Row : ListCore<Row>, IEnumerable<Row>, IEnumerable
		{
			protected string label;
			protected string text;
			protected object value;
			protected object tag;
			protected Grid grid;
			protected Row parent;
			/// <summary>
			/// Holds row state as bits; the constants below are the masks. Several share values
			/// with the ColumnHeader flags.
			/// </summary>
			internal Flags32 flags;
			internal const uint fGetRows = 0x01;
			internal const uint fDirty = 0x02;
			internal const uint fIsOdd = 0x04;
			internal const uint fReadOnly = 0x08;
			internal const uint fExpandable = 0x10;
			internal const uint fExpanded = 0x20;
			internal const uint fEnumerable = 0x40;
			internal const uint fExclusive = 0x80;
			internal const uint fNoOdd = 0x100;
			internal const uint fExtra = 0x200;
			internal const uint fAsLabel = 0x400;
			internal const uint fLabel = 0x800;
			internal const uint fValue = 0x1000;
			internal const uint fEmpty = 0x2000;
			internal const uint fHeader = 0x4000;
			internal const uint fAdvanced = 0x8000;
			internal const uint fBasicOnly = 0x10000;
			private Row _emptyRow;
			/// <summary>
			/// Both start at -1 until set elsewhere; ToString shows the index as-is.
			/// </summary>
			protected int level = -1;
			internal int index = (-1);
			private Color _foreColor = Color.Transparent;
			private Color _backColor = Color.Transparent;

			#region --- CTOR ---

			public Row()
			{
			}
			public Row(Grid grid)
			{
				this.grid = grid;
			}
			#endregion

			#region --- METHODS ---

			/// <summary>
			/// Does nothing for a row that has no grid.
			/// </summary>
			public void Select()
			{
				if (grid == null) return;
				grid.Selected = this;
			}

			#region - ToString -
			public override string ToString()
			{
				return STR.Invariant("#{0}/{1}", index, this.Label);
			}

			#endregion - ToString -

			#endregion - METHODS -

			#region --- PROPERTIES ---

			public int Index { get { return index; } }

			public string Label
			{
				get
				{
					// Fills the cache from GetLabel on the first read. The base returns "", which
					// is cached as well, so GetLabel is not called again until the cache is
					// cleared.
					return label ?? (label = GetLabel());
				}
				set
				{
					if (label == value) return;
					// Setting null clears the cache without a refresh, so the next read calls
					// GetLabel again.
					if (value == null)
					{
						label = null;
						return;
					}
					SetLabel(value);
				}
			}
			public string Text
			{
				get
				{
					return text ?? (text = GetText());
				}
				// There is no equality check here, so setting the same text still goes through
				// SetText and refreshes the row.
				set
				{
					if (value == null)
					{
						text = null;
						return;
					}
					SetText(value);
				}
			}
			public object Value
			{
				get
				{
					return value;
				}
				set
				{
					// Always passes write as true. Subclasses decide what that flag means.
					SetValue(value, true);
				}
			}
			public object Tag
			{
				get
				{
					return tag;
				}
				set
				{
					tag = value;
				}
			}

			public bool Expanded
			{
				get
				{
					return flags[fExpanded];
				}
				set
				{
					// Does nothing on rows that are not expandable, so Expand is never called for
					// them.
					if (!Expandable) return;
					Expand(value);
				}
			}
			public bool ReadOnly
			{
				get
				{
					// A row counts as read-only when its own flag is set, when it has no grid, or
					// when its grid is read-only. The setter compares and changes only the row's
					// own flag.
					return flags[fReadOnly] || grid == null || grid.ReadOnly;
				}
				set
				{
					if (flags[fReadOnly] == value) return;
					SetReadOnly(value);
				}
			}
			public bool OddEven
			{
				get
				{
					return !flags[fNoOdd];
				}
				set
				{
					// Stored inverted, so a fresh row with no flags set takes part in odd/even
					// striping.
					flags[fNoOdd] = !value;
				}
			}
			public bool Extra
			{
				get
				{
					return flags[fExtra];
				}
				set
				{
					flags[fExtra] = value;
				}
			}
			public bool AsLabel
			{
				get
				{
					return flags[fAsLabel];
				}
				set
				{
					flags[fAsLabel] = value;
				}
			}
			public bool LabelOnly
			{
				get
				{
					// Reads true when the row is a header, an empty row or marked as label-only.
					// The setter touches only fLabel, so setting false on a header row still reads
					// true.
					return flags.Any(fHeader | fEmpty | fLabel);
				}
				set
				{
					flags[fLabel] = value;
				}
			}
			public bool ValueOnly
			{
				get
				{
					return flags[fValue];
				}
				set
				{
					flags[fValue] = value;
				}
			}
			public bool Empty
			{
				get
				{
					return flags[fEmpty];
				}
				set
				{
					flags[fEmpty] = value;
				}
			}
			public bool Header
			{
				get
				{
					return flags[fHeader];
				}
				set
				{
					flags[fHeader] = value;
				}
			}
			public bool Advanced
			{
				get
				{
					return flags[fAdvanced];
				}
				set
				{
					flags[fAdvanced] = value;
				}
			}
			public bool BasicOnly
			{
				get
				{
					return flags[fBasicOnly];
				}
				set
				{
					flags[fBasicOnly] = value;
				}
			}

			/// <summary>
			/// Off always gives false. The Expandable and Expanded modes add that state to the
			/// Extra flag, the two "Only" modes ignore Extra, and any other mode, including
			/// Selected, returns Extra alone.
			/// </summary>
			public virtual bool IsExtra(Grid.StyleExMode mode)
			{
				switch (mode)
				{
				case StyleExMode.Off: return false;
				case StyleExMode.Expandable: return Expandable ? true : Extra;
				case StyleExMode.Expanded: return Expanded ? true : Extra;
				case StyleExMode.ExpandableOnly: return Expandable;
				case StyleExMode.ExpandedOnly: return Expanded;
				}
				return Extra;
			}

			#endregion - PROPERTIES -

			#region --- VIRTUAL METHODS ---

			public virtual void RefreshValue()
			{
			}
			/// <summary>
			/// Rebuilds both caches right away, unlike the null setters, which defer the rebuild
			/// until the next read.
			/// </summary>
			public virtual void RefreshText()
			{
				text = GetText();
				label = GetLabel();
			}
			public virtual void RefreshRows()
			{
			}
			protected virtual void CreateRows()
			{
			}
			protected virtual string GetLabel()
			{
				return "";
			}
			protected virtual void SetLabel(string value)
			{
				label = value;
				RefreshGridRow();
			}
			protected virtual string GetText()
			{
				// Text falls back to the value's ToString, and a null value gives "".
				return value != null ? value.ToString() : "";
			}
			protected virtual void SetText(string value)
			{
				text = value;
				RefreshGridRow();
			}
			/// <summary>
			/// Clears the text cache so Text is derived again. Example: setting Value to 42 makes
			/// the next Text read return "42". The base ignores write and always reports success.
			/// </summary>
			protected virtual bool SetValue(object value, bool write)
			{
				this.value = value;
				text = null;
				RefreshGridRow();
				return true;
			}

			#endregion - VIRTUAL METHODS -
		}

		#endregion
	}
}
