/*
 * Holds the visual settings of a tree grid style. Each setting either keeps its own value or falls
 * back to a source style. A ulong inherit mask records which settings fall back. Every getter asks
 * Inherits for its flag and reads the same property on Source when the flag is set, otherwise its
 * private field. Every setter clears the flag before storing through Set with the property name.
 * The ShouldSerialize and Reset pairs tie that mask to component-model persistence, SetInherit
 * copies source values into fields when flags are dropped, and the empty string properties serve
 * as section heading rows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing.Text;
using System.Linq;

namespace Solvario
{
	public partial class Grid : Control,ILangAware,IServiceProvider,IWindowsFormsEditorService
	{

		/// <summary>styly pro TreeGrid</summary>
		public partial class StyleDef:Style<StyleDef,Grid>
		{
			// Inherited Properties
			protected virtual void SetInherit( ulong value)
			{
				// Without a source there is nothing to copy from, and the method returns before
				// the mask is replaced, so the old inherit bits stay in force.
				StyleDef src = Source;
				if (src == null) return;
				// Only bits set in the old mask and clear in the new one are copied. For example,
				// inherit 0b0110 and value 0b0010 give dif 0b0100, so only that one setting takes
				// a local value. Bits being turned on need no copy, because their getters read
				// Source from then on.
				ulong dif = inherit & ~value;
				// Each StyleInherit value is the bit of its setting in the ulong mask.
				if ((dif & (ulong)StyleInherit.ExpandImage) != 0) imgExpand = src.ExpandImage;
				if ((dif & (ulong)StyleInherit.CollapseImage) != 0) imgCollapse = src.CollapseImage;
				if ((dif & (ulong)StyleInherit.Font) != 0) font = src.Font;
				if ((dif & (ulong)StyleInherit.ValueFont) != 0) { fntValue = src.ValueFont; }
				if ((dif & (ulong)StyleInherit.HeaderFont) != 0) { fntHeader = src.HeaderFont; }
				if ((dif & (ulong)StyleInherit.Selected) != 0) { fntSelect = src.Selected; }
				if ((dif & (ulong)StyleInherit.FontHint) != 0) hint = src.FontHint;
				if ((dif & (ulong)StyleInherit.ValueHint) != 0) vhint = src.ValueHint;
				if ((dif & (ulong)StyleInherit.HeaderHint) != 0) hhint = src.HeaderHint;
				if ((dif & (ulong)StyleInherit.SelectHint) != 0) shint = src.SelectHint;
				if ((dif & (ulong)StyleInherit.Indentation) != 0) indent = src.Indentation;
				if ((dif & (ulong)StyleInherit.ExtraSpacing) != 0){ exSpacing = src.ExtraSpacing;}
				if ((dif & (ulong)StyleInherit.FirstAsEven) != 0) fstEven = src.FirstAsEven;
				if ((dif & (ulong)StyleInherit.PreserveOddEven) != 0) noBackOdd = src.PreserveOddEven;
				if ((dif & (ulong)StyleInherit.ForceOddEven) != 0) forceOdd = src.ForceOddEven;
				if ((dif & (ulong)StyleInherit.BackColor) != 0) back = src.BackColor;
				if ((dif & (ulong)StyleInherit.BackEven) != 0) back1 = src.BackEven;
				if ((dif & (ulong)StyleInherit.ForeColor) != 0) fore = src.ForeColor;
				if ((dif & (ulong)StyleInherit.BackOdd) != 0) back2 = src.BackOdd;
				if ((dif & (ulong)StyleInherit.ForeOdd) != 0) fore2 = src.ForeOdd;
				if ((dif & (ulong)StyleInherit.SelBack) != 0) selBack = src.SelBack;
				if ((dif & (ulong)StyleInherit.SelFore) != 0) selFore = src.SelFore;
				if ((dif & (ulong)StyleInherit.SelValBack) != 0) selBack2 = src.SelValBack;
				if ((dif & (ulong)StyleInherit.SelValFore) != 0) selFore2 = src.SelValFore;
				if ((dif & (ulong)StyleInherit.SelPBack) != 0) pseBack = src.SelPBack;
				if ((dif & (ulong)StyleInherit.SelPFore) != 0) pseFore = src.SelPFore;
				if ((dif & (ulong)StyleInherit.SelPValBack) != 0) pseBack2 = src.SelPValBack;
				if ((dif & (ulong)StyleInherit.SelPValFore) != 0) pseFore2 = src.SelPValFore;
				if ((dif & (ulong)StyleInherit.SelGrad) != 0) selGrad = src.SelGrad;
				if ((dif & (ulong)StyleInherit.LblBack) != 0) lblBack = src.LabelBack;
				if ((dif & (ulong)StyleInherit.LblFore) != 0) lblFore = src.LabelFore;
				if ((dif & (ulong)StyleInherit.LblOddBack) != 0) lblBack2 = src.OddLabelBack;
				if ((dif & (ulong)StyleInherit.LblOddFore) != 0) lblFore2 = src.OddLabelFore;
				if ((dif & (ulong)StyleInherit.LblGrad) != 0) lblGrad = src.LabelGrad;
				if ((dif & (ulong)StyleInherit.ExMode) != 0) ex = src.ExMode;
				if ((dif & (ulong)StyleInherit.BackEx) != 0) backX = src.BackEx;
				if ((dif & (ulong)StyleInherit.ForeEx) != 0) foreX = src.ForeEx;
				if ((dif & (ulong)StyleInherit.BackExOdd) != 0) backY = src.BackExOdd;
				if ((dif & (ulong)StyleInherit.ForeExOdd) != 0) foreY = src.ForeExOdd;
				if ((dif & (ulong)StyleInherit.LblBackEx) != 0) lblBackX = src.LabelBackEx;
				if ((dif & (ulong)StyleInherit.LblForeEx) != 0) lblForeX = src.LabelForeEx;
				if ((dif & (ulong)StyleInherit.LblOddBackEx) != 0) lblBackY = src.OddLabelBackEx;
				if ((dif & (ulong)StyleInherit.LblOddForeEx) != 0) lblForeY = src.OddLabelForeEx;
				if ((dif & (ulong)StyleInherit.LblGradEx) != 0) lblGradEx = src.LabelGradEx;
				if ((dif & (ulong)StyleInherit.HdrBack) != 0) hdrBack = src.HeaderBack;
				if ((dif & (ulong)StyleInherit.HdrFore) != 0) hdrFore = src.HeaderFore;
				if ((dif & (ulong)StyleInherit.HdrGrad) != 0) hdrGrad = src.HeaderGrad;
				if ((dif & (ulong)StyleInherit.ComboGrad) != 0) cmbGrad = src.ComboGrad;
				if ((dif & (ulong)StyleInherit.ListBack) != 0) boxBack = src.ListBack;
				if ((dif & (ulong)StyleInherit.ListFore) != 0) boxFore = src.ListFore;
				if ((dif & (ulong)StyleInherit.LeftColor) != 0) left = src.LeftColor;
				if ((dif & (ulong)StyleInherit.LeftOdd) != 0) left2 = src.LeftOdd;
				if ((dif & (ulong)StyleInherit.LineColor) != 0) line = src.LineColor;
				if ((dif & (ulong)StyleInherit.LeftLine) != 0) line2 = src.LeftLine;
				if ((dif & (ulong)StyleInherit.LineIndented) != 0) lineIndented = src.LineIndented;
				if ((dif & (ulong)StyleInherit.MiddleLine) != 0) mline = src.MiddleLine;
				if ((dif & (ulong)StyleInherit.NavLineColor) != 0) nline = src.NavLineColor;
				if ((dif & (ulong)StyleInherit.NavLineWidth) != 0) nwidth = src.NavLineWidth;
				if ((dif & (ulong)StyleInherit.OuterBorder) != 0) bOuter = src.OuterBorder;
				if ((dif & (ulong)StyleInherit.OuterColor) != 0) outer = src.OuterColor;
				if ((dif & (ulong)StyleInherit.InnerBorder) != 0) bInner = src.InnerBorder;
				if ((dif & (ulong)StyleInherit.InnerColor) != 0) inner = src.InnerColor;
				// The mask is replaced only after all copies, once the fields already hold the
				// values the new flags will expose.
				inherit = value;
			}

			/// <summary>
			/// Display carries an English and a Czech caption, and the same attribute set, with its
			/// own names, is repeated on every setting below.
			/// </summary>
			[XmlE("expand"),Display("Expand Image","Obrázek rozbalení"),Grid(Refresh="Inherit,Specialize")]
			public Image ExpandImage
			{
				// While the ExpandImage flag is set, the value comes from Source, which may itself
				// inherit, so a read can walk a chain of styles. The getter needs Source to be
				// non-null whenever the flag is set.
				get { return Inherits(StyleInherit.ExpandImage) ? Source.ExpandImage : imgExpand; }
				// Clearing the flag first matters: otherwise the image stored by Set would sit in
				// imgExpand while the getter kept returning Source.ExpandImage. Every setter below
				// uses the same order.
				set{ Inherits(StyleInherit.ExpandImage,false); Set("ExpandImage",ref imgExpand ,value); }
			}
			/// <summary>
			/// The component model finds this method by name through reflection, so it can stay
			/// private. An inherited image is not written out, since its value belongs to the
			/// source.
			/// </summary>
			private bool ShouldSerializeExpandImage() { return !Inherits(StyleInherit.ExpandImage); }
			/// <summary>
			/// Resetting sets the flag again rather than clearing imgExpand, so the local image is
			/// kept but ignored until the flag is cleared.
			/// </summary>
			private void ResetExpandImage() { Inherits(StyleInherit.ExpandImage,true); }

			[XmlE("collapse"),Display("Collapse Image","Obrázek sbalení"),Grid(Odd=false,Refresh="Inherit,Specialize")]
			public Image CollapseImage
			{
				get { return Inherits(StyleInherit.CollapseImage) ? Source.CollapseImage : imgCollapse; }
				set{ Inherits(StyleInherit.CollapseImage,false); Set("CollapseImage",ref imgCollapse ,value); }
			}
			private bool ShouldSerializeCollapseImage() { return !Inherits(StyleInherit.CollapseImage); }
			private void ResetCollapseImage() { Inherits(StyleInherit.CollapseImage,true); }
			
			/// <summary>
			/// This property is read-only, always empty, hidden from browsing and designer
			/// serialization, and marked XmlNo. It exists only to show its Display caption as a
			/// Header row above the font settings. _MISC, _CLR and _LBL follow the same pattern.
			/// </summary>
			[Display("Font Settings","Nastavení písma"),XmlNo,Default(""),ReadOnly(true),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Grid(Header=true)]
			public string _FONT												{ get {return "";} }

			[XmlE("font"),Display("Main Font","Hlavní písmo"),Grid(AsLabel=true,Refresh="Inherit,Specialize")]
			public Font Font
			{
				// As with the images, an inheriting style returns whatever font its source
				// currently resolves to.
				get { return Inherits(StyleInherit.Font) ? Source.Font : font; }
				// The font is stored before the derived copies are made, so Font itself keeps the
				// style it was given.
				set{ Inherits(StyleInherit.Font,false); Set("Font",ref font ,value);
					// While Lang.Serializing is set, the header and selection fonts are left
					// alone. Values loaded or saved for them are therefore not replaced by a copy
					// derived from the main font.
					if (!Lang.Serializing) {
						// Builds a bold version of the new main font, so outside serialization the
						// setter needs a non-null font here.
						value = new Font(value, FontStyle.Bold);
						// Assigning through the properties also clears the HeaderFont and Selected
						// flags. After a main-font change both stop inheriting, and the two share
						// the one bold Font instance.
						HeaderFont = value;
						Selected = value;
					}
				}
			}
			/// <summary>
			/// Only a non-inherited main font is persisted, and Reset turns inheritance back on
			/// without touching the stored field.
			/// </summary>
			private bool ShouldSerializeFont() { return !Inherits(StyleInherit.Font); }
			private void ResetFont() { Inherits(StyleInherit.Font,true); }

			[XmlE("valueFont"),Display("Value Font","Písmo hodnot"),Grid(AsLabel=true,Odd=false,Refresh="Inherit,Specialize")]
			public Font ValueFont
			{
				// Same inherit-or-local rule as Font, but this setter changes nothing else, so the
				// value font can differ freely from the main font.
				get {return Inherits(StyleInherit.ValueFont)?Source.ValueFont:fntValue;}
				set {Inherits(StyleInherit.ValueFont,false);Set("ValueFont",ref fntValue,value);}
			}
			private bool ShouldSerializeValueFont() { return !Inherits(StyleInherit.ValueFont); }
			private void ResetValueFont() { Inherits(StyleInherit.ValueFont,true); }

			[XmlE("headerFont"),Display("Header Font","Písmo nadpisů"),Grid(AsLabel=true,Odd=false,Refresh="Inherit,Specialize")]
			public Font HeaderFont
			{
				// HeaderFont is overwritten by each Font assignment outside serialization, so a
				// custom header font must be set after the main font.
				get {return Inherits(StyleInherit.HeaderFont)?Source.HeaderFont:fntHeader;}
				set {Inherits(StyleInherit.HeaderFont,false);Set("HeaderFont",ref fntHeader,value);}
			}
			private bool ShouldSerializeHeaderFont() { return !Inherits(StyleInherit.HeaderFont); }
			private void ResetHeaderFont() { Inherits(StyleInherit.HeaderFont,true); }

			[XmlE("selected"),Display("Selection Font","Písmo výběru"),Grid(AsLabel=true,Odd=false,Refresh="Inherit,Specialize")]
			public Font Selected
			{
				// Selected is overwritten the same way as HeaderFont whenever Font is assigned
				// outside serialization.
				get {return Inherits(StyleInherit.Selected)?Source.Selected:fntSelect;}
				set {Inherits(StyleInherit.Selected,false);Set("Selected",ref fntSelect,value);}
			}
			private bool ShouldSerializeSelected() { return !Inherits(StyleInherit.Selected); }
			private void ResetSelected() { Inherits(StyleInherit.Selected,true); }

			/// <summary>
			/// TextRenderingHint is the System.Drawing.Text setting for text rendering quality,
			/// such as antialiasing or grid fitting. The value, header and selection variants below
			/// are separate settings with separate flags, and Font does not change them.
			/// </summary>
			[XmlE("hint"),Display("Font Rendering","Způsob vykreslování"),Grid(Refresh="Inherit,Specialize")]
			public TextRenderingHint FontHint
			{
				get {return Inherits(StyleInherit.FontHint)?Source.FontHint:hint;}
				set {Inherits(StyleInherit.FontHint,false);Set("FontHint",ref hint,value);}
			}
			private bool ShouldSerializeFontHint() { return !Inherits(StyleInherit.FontHint); }
			private void ResetFontHint() { Inherits(StyleInherit.FontHint,true); }

			[XmlE("vhint"),Display("Value Font Rendering","Způsob vykreslování hodnot"),Grid(Odd=false,Refresh="Inherit,Specialize")]
			public TextRenderingHint ValueHint
			{
				get {return Inherits(StyleInherit.ValueHint)?Source.ValueHint:vhint;}
				set {Inherits(StyleInherit.ValueHint,false);Set("ValueHint",ref vhint,value);}
			}
			private bool ShouldSerializeValueHint() { return !Inherits(StyleInherit.ValueHint); }
			private void ResetValueHint() { Inherits(StyleInherit.ValueHint,true); }

			[XmlE("hhint"),Display("Header Font Rendering","Způsob vykreslování nadpisů"),Grid(Odd=false,Refresh="Inherit,Specialize")]
			public TextRenderingHint HeaderHint
			{
				get {return Inherits(StyleInherit.HeaderHint)?Source.HeaderHint:hhint;}
				set {Inherits(StyleInherit.HeaderHint,false);Set("HeaderHint",ref hhint,value);}
			}
			private bool ShouldSerializeHeaderHint() { return !Inherits(StyleInherit.HeaderHint); }
			private void ResetHeaderHint() { Inherits(StyleInherit.HeaderHint,true); }

		    [XmlE("shint"), Display("Selection Font Rendering", "Způsob vykreslování výběru"),Grid(Odd = false, Refresh = "Inherit,Specialize")] 
			public TextRenderingHint SelectHint
			{
				get {
				    return Inherits(StyleInherit.SelectHint)?Source.SelectHint:shint;
				}

				set {Inherits(StyleInherit.SelectHint,false);Set("SelectHint",ref shint,value);}
			}
			private bool ShouldSerializeSelectHint() { return !Inherits(StyleInherit.SelectHint); }
			private void ResetSelectHint() { Inherits(StyleInherit.SelectHint,true); }

			/// <summary>
			/// Heading row for the indentation and row-pattern settings that follow.
			/// </summary>
			[Display("Miscellaneous Settings","Další nastavení"),XmlNo,Default(""),ReadOnly(true),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Grid(Header=true)]
			public string _MISC{ get {return "";}}

			/// <summary>
			/// No range check is made, so any int, including zero or a negative number, is stored
			/// as given.
			/// </summary>
			[XmlA("indent"),Display("Indentation","Odsazení"),Grid(Refresh="Inherit,Specialize")]
			public int Indentation
			{
				get {return Inherits(StyleInherit.Indentation)?Source.Indentation:indent;}
				set {Inherits(StyleInherit.Indentation,false);Set("Indentation",ref indent,value);}
			}
			private bool ShouldSerializeIndentation()	{ return !Inherits(StyleInherit.Indentation); }
			private void ResetIndentation()				{ Inherits(StyleInherit.Indentation,true); }

			/// <summary>
			/// Stored in exSpacing and handled exactly like Indentation: it is inherited until set
			/// and has no bounds.
			/// </summary>
			[XmlA("add"),Display("Extra Spacing","Zvětšení řádků"),Grid(Odd=false,Refresh="Inherit,Specialize")]
			public int ExtraSpacing
			{
				get {return Inherits(StyleInherit.ExtraSpacing)?Source.ExtraSpacing:exSpacing;}
				set {Inherits(StyleInherit.ExtraSpacing,false);Set("ExtraSpacing",ref exSpacing,value);}
			}
			private bool ShouldSerializeExtraSpacing()	{ return !Inherits(StyleInherit.ExtraSpacing); }
			private void ResetExtraSpacing()			{ Inherits(StyleInherit.ExtraSpacing,true); }

			/// <summary>
			/// FirstAsEven, ForceOddEven, PreserveOddEven and OddForSel are bool switches for
			/// odd/even row handling. Each has its own flag, so a style can inherit some of them
			/// and override others.
			/// </summary>
			[XmlA("fstEven"),Display("Force First as Even","První jako sudý"),Grid(Refresh="Inherit,Specialize")]
			public bool FirstAsEven
			{
				get {return Inherits(StyleInherit.FirstAsEven)?Source.FirstAsEven:fstEven;}
				set { Inherits(StyleInherit.FirstAsEven,false); Set("FirstAsEven",ref fstEven,value);}
			}
			private bool ShouldSerializeFirstAsEven() { return !Inherits(StyleInherit.FirstAsEven); }
			private void ResetFirstAsEven() { Inherits(StyleInherit.FirstAsEven,true); }

			[XmlA("oddeven"),Display("Force Odd/Even","Vždy sudý/lichý"),Grid(Odd=false,Refresh="Inherit,Specialize")]
			public bool ForceOddEven
			{
				get {return Inherits(StyleInherit.ForceOddEven)?Source.ForceOddEven:forceOdd;}
				set { Inherits(StyleInherit.ForceOddEven,false); Set("ForceOddEven",ref forceOdd,value);}
			}
			private bool ShouldSerializeForceOddEven() { return !Inherits(StyleInherit.ForceOddEven); }
			private void ResetForceOddEven() { Inherits(StyleInherit.ForceOddEven,true); }

			/// <summary>
			/// The value lives in the field noBackOdd, whose name differs from the property, so
			/// trace reads and writes through that field.
			/// </summary>
			[XmlA("poddeven"),Display("Preserve Odd/Even","Zachovat sudý/lichý"),Help("Preserve Odd/Even event after returning from expanded item.", "Zachovat sudý/lichý i po návratu z rozbalené větve"),Grid(Odd=false,Refresh="Inherit,Specialize")]
			public bool PreserveOddEven
			{
				get {return Inherits(StyleInherit.PreserveOddEven)?Source.PreserveOddEven:noBackOdd;}
				set { Inherits(StyleInherit.PreserveOddEven,false); Set("PreserveOddEven",ref noBackOdd,value);}
			}
			private bool ShouldSerializePreserveOddEven() { return !Inherits(StyleInherit.PreserveOddEven); }
			private void ResetPreserveOddEven() { Inherits(StyleInherit.PreserveOddEven,true); }

			[XmlA("oddForSel"),Display("Odd for Selected Block","Lichá pro vybraný blok"),Help("Switch off normal odd/even and use odd for selected block","Vypnout sudý/lichý a použít nastevení lichých pro vybraný blok"),Grid(Odd=false,Refresh="Inherit,Specialize")]
			public bool OddForSel
			{
				get {return Inherits(StyleInherit.OddForSel)?Source.OddForSel:oddForSel;}
				set { Inherits(StyleInherit.OddForSel,false); Set("OddForSel",ref oddForSel,value);}
			}
			private bool ShouldSerializeOddForSel() { return !Inherits(StyleInherit.OddForSel); }
			private void ResetOddForSel() { Inherits(StyleInherit.OddForSel,true); }

			/// <summary>
			/// AddEmpty follows the same flag, ShouldSerialize and Reset pattern as every other
			/// setting here.
			/// </summary>
			[XmlA("addEmpty"),Display("Add empty row to objects","Přidávat prázdný řádek"),Grid(Refresh="Inherit,Specialize")]
			public bool AddEmpty
			{
				get {return Inherits(StyleInherit.AddEmpty)?Source.AddEmpty:addEmpty;}
				set {Inherits(StyleInherit.AddEmpty,false); Set("AddEmpty",ref addEmpty,value);}
			}
			private bool ShouldSerializeAddEmpty() { return !Inherits(StyleInherit.AddEmpty); }
			private void ResetAddEmpty() { Inherits(StyleInherit.AddEmpty,true); }

			/// <summary>
			/// Heading row for the basic background and text colors.
			/// </summary>
			[Display("Basic Color Settings","Základní nastavení barev"),XmlNo,Default(""),ReadOnly(true),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Grid(Header=true)]
			public string _CLR{ get {return "";}}

			[XmlA("back"),Display("Back Color","Barva pozadí"),Grid(Refresh="Inherit,Specialize")]
			[Help("Color of unused space. Transparent means default control background.","Barva prázdného prostoru. Transparent znamená běžnou barvu pozadí ovládacích prvků.")]
			public Color BackColor
			{
				// Color is a struct, but an inheriting style reads Source.BackColor on every
				// access, so later changes in the source still show through until this flag is
				// cleared.
				get {return Inherits(StyleInherit.BackColor)?Source.BackColor:back;}
				set {Inherits(StyleInherit.BackColor,false);Set("BackColor",ref back,value);}
			}
			private bool ShouldSerializeBackColor() { return !Inherits(StyleInherit.BackColor); }
			private void ResetBackColor() { Inherits(StyleInherit.BackColor,true); }

			/// <summary>
			/// BackEven and BackOdd keep the two alternating row backgrounds in back1 and back2,
			/// with separate flags, so one can be overridden while the other still inherits.
			/// </summary>
			[XmlA("back0"),Display("Even Row Back","Pozadí sudých řádků"),Grid(Refresh="Inherit,Specialize")]
			public Color BackEven
			{
				get {return Inherits(StyleInherit.BackEven)?Source.BackEven:back1;}
				set { Inherits(StyleInherit.BackEven,false); Set("BackEven",ref back1,value);}
			}
			private bool ShouldSerializeBackEven() { return !Inherits(StyleInherit.BackEven); }
			private void ResetBackEven() { Inherits(StyleInherit.BackEven,true); }

			[XmlA("fore"),Display("Fore Color","Barva textu"),Grid(Odd=false,Refresh="Inherit,Specialize")]
			public Color ForeColor
			{
				// ForeColor pairs with ForeOdd the same way the two backgrounds pair, giving even
				// and odd rows separate text colors.
				get {return Inherits(StyleInherit.ForeColor)?Source.ForeColor:fore;}
				set {Inherits(StyleInherit.ForeColor,false);Set("ForeColor",ref fore,value);}
			}
			private bool ShouldSerializeForeColor() { return !Inherits(StyleInherit.ForeColor); }
			private void ResetForeColor() { Inherits(StyleInherit.ForeColor,true); }

			[XmlA("back1"),Display("Odd Row Back","Pozadí lichých řádků"),Grid(Refresh="Inherit,Specialize")]
			public Color BackOdd
			{
				get {return Inherits(StyleInherit.BackOdd)?Source.BackOdd:back2;}
				set { Inherits(StyleInherit.BackOdd,false); Set("BackOdd",ref back2,value);}
			}
			private bool ShouldSerializeBackOdd() { return !Inherits(StyleInherit.BackOdd); }
			private void ResetBackOdd() { Inherits(StyleInherit.BackOdd,true); }

			[XmlA("fore1"),Display("Odd Row Fore","Text lichých řádků"),Grid(Odd=false,Refresh="Inherit,Specialize")]
			public Color ForeOdd
			{
				get {return Inherits(StyleInherit.ForeOdd)?Source.ForeOdd:fore2;}
				set {Inherits(StyleInherit.ForeOdd,false);Set("ForeOdd",ref fore2,value);}
			}
			private bool ShouldSerializeForeOdd() { return !Inherits(StyleInherit.ForeOdd); }
			private void ResetForeOdd() { Inherits(StyleInherit.ForeOdd,true); }

			/// <summary>
			/// Heading row for the label colors, which its caption places in the left part of a
			/// row.
			/// </summary>
			[Display("Label Settings (Left Part)","Nastavení popisků (vlevo)"),XmlNo,Default(""),ReadOnly(true),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Grid(Header=true)]
			public string _LBL{ get {return "";}}

			/// <summary>
			/// Label colors come in an even pair, LabelBack and LabelFore, and an odd pair,
			/// OddLabelBack and OddLabelFore. Each uses its own Lbl flag of StyleInherit.
			/// </summary>
			[XmlA("lblBack"),Display("Label Back","Pozadí popisku"),Grid(Refresh="Inherit,Specialize")]
			public Color LabelBack
			{
				get {return Inherits(StyleInherit.LblBack)?Source.LabelBack:lblBack;}
				set {Inherits(StyleInherit.LblBack,false);Set("LabelBack",ref lblBack,value);}
			}
			private bool ShouldSerializeLabelBack() { return !Inherits(StyleInherit.LblBack); }
			private void ResetLabelBack() { Inherits(StyleInherit.LblBack,true); }

			[XmlA("lblFore"),Display("Label Fore","Text popisku"),Grid(Odd=false,Refresh="Inherit,Specialize")]
			public Color LabelFore
			{
				get {return Inherits(StyleInherit.LblFore)?Source.LabelFore:lblFore;}
				set {Inherits(StyleInherit.LblFore,false);Set("LabelFore",ref lblFore,value);}
			}
			private bool ShouldSerializeLabelFore() { return !Inherits(StyleInherit.LblFore); }
			private void ResetLabelFore() { Inherits(StyleInherit.LblFore,true); }

			[XmlA("lblBack2"),Display("Odd Label Back","Pozadí lichého popisku"),Grid(Refresh="Inherit,Specialize")]
			public Color OddLabelBack
			{
				// As elsewhere, the odd label background is read from Source while LblOddBack is
				// set, and from lblBack2 otherwise.
				get {return Inherits(StyleInherit.LblOddBack)?Source.OddLabelBack:lblBack2;}
				set {Inherits(StyleInherit.LblOddBack,false);Set("LabelOddBack",ref lblBack2,value);}
			}
			private bool ShouldSerializeOddLabelBack() { return !Inherits(StyleInherit.LblOddBack); }
			private void ResetOddLabelBack() { Inherits(StyleInherit.LblOddBack,true); }

			[XmlA("lblFore2"),Display("Odd Label Fore","Text lichého popisku"),Grid(Odd=false,Refresh="Inherit,Specialize")]
			public Color OddLabelFore
			{
				// Same rule for the odd label text color: Source while LblOddFore is set,
				// otherwise lblFore2.
				get {return Inherits(StyleInherit.LblOddFore)?Source.OddLabelFore:lblFore2;}
				set {Inherits(StyleInherit.LblOddFore,false);Set("OddLabelFore",ref lblFore2,value);}
			}
			/// <summary>
			/// The odd label text color is persisted only after it has been set locally, and Reset
			/// returns it to the source's value.
			/// </summary>
			private bool ShouldSerializeOddLabelFore() { return !Inherits(StyleInherit.LblOddFore); }
			private void ResetOddLabelFore() { Inherits(StyleInherit.LblOddFore,true); }
	};
	}
}
