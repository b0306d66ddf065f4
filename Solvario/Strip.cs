/*
 * Customizes Windows Forms tool strips and a set of strip items: a top-docked ToolStrip base,
 * separators, text, mask and combo boxes, labels, buttons, menu items and a table-layout strip.
 * Most items keep an English and a Czech string for their text and tooltip and implement
 * ILangAware. On a language switch, OnLangChanged copies the string that matches Lang.cz into the
 * base property, and Strip and Ctx pass that call on to each of their top-level items. Fonts and
 * the width units behind the Wx properties are static values forwarded to FireForm and shared by
 * all strips. Fill boxes and combos size themselves from the width their owner's other items leave
 * free, and the masked box paints its own border in the non-client area.
 */
using System;
using WF = System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms.Design;

namespace Solvario {

/// <summary>
/// Tool strip docked to the top whose grip is hidden unless it is built as movable;
/// DesignerCategory Code makes the designer open the class as code rather than as a design surface.
/// </summary>
[DesignerCategory("Code")]
public class Strip: WF.ToolStrip, ILangAware {

	/// <summary>
	/// Docks to the top and hides the grip, matching the DefaultValue attributes on Dock and
	/// GripStyle so the designer does not serialize them.
	/// </summary>
	public
	Strip(
	): base() {
		Dock= WF.DockStyle.Top;
		GripStyle= WF.ToolStripGripStyle.Hidden;
	}

	/// <summary>
	/// With movable true the grip keeps the base ToolStrip setting, so the strip can be dragged
	/// inside a ToolStripPanel; false gives the same result as the parameterless constructor.
	/// </summary>
	public
	Strip(
		bool							movable
	): base() {
		Dock= WF.DockStyle.Top;
		if (!movable)
			GripStyle= WF.ToolStripGripStyle.Hidden;
	}

	protected override void
	WndProc(
		ref WF.Message					m
	) {
		// The base handler runs first and fills m.Result; only after that is the activation answer
		// inspected.
		base.WndProc(ref m);
		// A result of 2 (MA_ACTIVATEANDEAT) makes Windows activate the window and discard the
		// click; replacing it with 1 (MA_ACTIVATE) lets the first click on an inactive window also
		// press the item under the mouse.
		if (m.Msg == 0x0021 && m.Result == (IntPtr)2) // if we received WM_MOUSEACTIVATE for ourselves
			m.Result= (IntPtr)1;
	}

	protected override WF.CreateParams
	CreateParams {
		get {
		WF.CreateParams						cp= base.CreateParams;
			// Composited painting double-buffers the strip together with its child windows, such
			// as hosted text boxes, which reduces flicker while items are laid out again.
			cp.ExStyle|= 0x200_0000; // WS_EX_COMPOSITED
			return cp;
		}
	}

#region ILangAware

	/// <summary>
	/// Reports false; OnLangChanged below already walks the top-level items itself.
	/// </summary>
	bool ILangAware.LangRecursiveNotify {
		get { return false; }
	}

	public virtual void
	OnLangChanged(
		object						sender,
		EventArgs					e
	) {
		// Each top-level ILangAware item receives the new texts inside the LayoutSuspender scope;
		// items that are not ILangAware, such as Strip.Separator, are skipped.
		using (new LayoutSuspender(this, true))
			foreach (object item in Items)
				if (item is ILangAware aware)
					aware.OnLangChanged(sender, e);

		// One explicit layout pass after all texts have changed lets the items resize to the
		// widths of the new strings.
		PerformLayout();
	}

#endregion

	/*  Setting .Visible= true does not implicitly perform layout. This is
	 *  surrealistic. When a control is, say, in a TabPage, and we set visibility
	 *  of the later to true, we need to call to PerformLayout for the contained
	 *  ToolStripItem to reposition themselves according to the new layout. Here
	 *  we do this in OnVisibleChanged, but also it seems that the PerformLayout
	 *  through SuspendLayout/ResumeLayout works (with effect to containing
	 *  Strip); haven't figured out later turns.
	 */
	protected override void
	OnVisibleChanged(
		EventArgs				e
	) {
		// Layout runs before base.OnVisibleChanged raises VisibleChanged, so handlers of that
		// event already see the items in their new positions.
		if (Visible)
			PerformLayout();

		base.OnVisibleChanged(e);
	}

	/// <summary>
	/// Overridden only to attach DefaultValue Top, which matches the constructors, so the designer
	/// does not write the default dock into generated code.
	/// </summary>
	[DefaultValue(WF.DockStyle.Top)]
	public override WF.DockStyle
	Dock {
		get { return base.Dock; }
		set { base.Dock= value; }
	}

///////////////////////////////////////////////////////////////////////

	[DefaultValue(WF.ToolStripGripStyle.Hidden)]
	public new WF.ToolStripGripStyle
	GripStyle {
		// The base property is hidden only to attach DefaultValue Hidden; both accessors pass
		// straight through.
		get { return base.GripStyle; }
		set { base.GripStyle= value; }
	}

	/// <summary>
	/// Backing field for UseMenuFont; while it is true the Font getter returns the shared MenuFont
	/// and ignores any font assigned to the strip.
	/// </summary>
	bool	useMenuFont= true;

	/// <summary>
	/// Changing the flag raises FontChanged only when the effective font really changes, that is
	/// when the stored base font differs from MenuFont. For example, turning the flag off while
	/// base.Font already equals MenuFont leaves the items untouched.
	/// </summary>
	[DefaultValue(true)]
	public bool
	UseMenuFont {
		get { return useMenuFont; }
		set {
			if (value == UseMenuFont)
				return;

			useMenuFont= value;

			if (base.Font != MenuFont)
				OnFontChanged(EventArgs.Empty);
		}
	}

	public override Font
	Font {
		// While UseMenuFont is true, an assignment is stored in base.Font but has no visible
		// effect until the flag is turned off.
		get { return !UseMenuFont ? base.Font: MenuFont; }
		set { base.Font= value; }
	}

///////////////////////////////////////////////////////////////////////

	public static Font
	MenuFont {
		// These static properties forward to FireForm, so every strip and FireForm read and write
		// one shared set of fonts and sizes; nothing here keeps a copy.
		get { return FireForm.MenuFont; }
		set { FireForm.MenuFont= value; }
	}

	public static Font
	BoldFont {
		get { return FireForm.BoldFont; }
		set { FireForm.BoldFont= value; }
	}

	public static Font
	MonoFont {
		get { return FireForm.MonoFont; }
		set { FireForm.MonoFont= value; }
	}

	public static Size
	MenuFontSize { get { return FireForm.MenuFontSize; } }

	public static Size
	BoldFontSize { get { return FireForm.BoldFontSize; } }

	public static Size
	MonoFontSize { get { return FireForm.MonoFontSize; } }

	/// <summary>
	/// W, H, MH, AW and BW are read-only forwarders to the FireForm values of the same names; the
	/// Wx properties below use AW, W or BW as their width unit.
	/// </summary>
	public static int
	W { get { return FireForm.W; } }

	public static int
	H { get { return FireForm.H; } }

	public static int
	MH { get { return FireForm.MH; } }

	public static int
	AW { get { return FireForm.AW; } }

	public static int
	BW { get { return FireForm.BW; } }

///////////////////////////////////////////////////////////////////////

	private static WF.ProfessionalColorTable	professionalColorTable= null;

	public static WF.ProfessionalColorTable
	ProfessionalColorTable {
		get {
			// Created on first use and then shared by all strips; Masked.Box falls back to it when
			// its strip has no professional renderer.
			if (professionalColorTable == null)
				professionalColorTable= new WF.ProfessionalColorTable();
			return professionalColorTable;
		}
	}

///////////////////////////////////////////////////////////////////////

	public class Panel: WF.ToolStripPanel {

		/// <summary>
		/// A ToolStripPanel docked to the top by default; the DefaultValue on Dock keeps the
		/// designer from serializing that default.
		/// </summary>
		public Panel(
		): base() {
			Dock= WF.DockStyle.Top;
		}

		[DefaultValue(typeof(WF.DockStyle), "Top")]
		public override WF.DockStyle
		Dock {
			get { return base.Dock; }
			set { base.Dock= value; }
		}
	}

	/// <summary>
	/// Separator that, inside a Table-layout strip, spans the whole cell as a horizontal line
	/// instead of the short bar it draws in a flowing strip.
	/// </summary>
	public class Separator: WF.ToolStripSeparator {

	// Use the default size when the item is not in a horizontal table.
		public override Size
		GetPreferredSize(
			Size					constrainingSize
		) {
		// Parent is the strip currently showing the item, which can be the overflow drop-down;
		// Owner is the strip whose Items contain it and serves as a fallback before the item is
		// placed.
		WF.ToolStrip					strip=
				Parent ?? Owner;
			// In a table the width comes from the constraint, so the separator fills the cell, and
			// the height is a fixed 6 pixels; for example, a constraint 200 wide yields 200x6.
			return strip != null && strip.LayoutStyle == WF.ToolStripLayoutStyle.Table
				? new Size(constrainingSize.Width, 6)
				: base.GetPreferredSize(constrainingSize);
		}

		protected override void
		OnPaint(
			WF.PaintEventArgs		e
		) {
		WF.ToolStrip					strip=
				Parent ?? Owner;
			// The renderer is asked for a horizontal separator (vertical false) so the line runs
			// across the stretched width; outside a table the base paints as usual.
			if (strip != null && strip.LayoutStyle == WF.ToolStripLayoutStyle.Table)
				strip.Renderer.DrawSeparator(new WF.ToolStripSeparatorRenderEventArgs(e.Graphics, this, false));
			else
				base.OnPaint(e);
		}
	}

	/// <summary>
	/// A separator type with no behaviour of its own, told apart only by its type.
	/// </summary>
	public class Break: Strip.Separator {
		public Break(
		) {
		}
	}

	/// <summary>
	/// Right alignment makes the strip's layout place this break from the right end.
	/// </summary>
	public class RBreak: Strip.Break {
		public RBreak(
		) {
			Alignment= WF.ToolStripItemAlignment.Right;
		}
	}

	/// <summary>
	/// Tool strip text box with a tooltip for each language, an optional Fill mode that takes the
	/// leftover strip width, and a font that follows the strip until one is set explicitly.
	/// </summary>
	public class TextBox: WF.ToolStripTextBox, ILangAware {
		/// <summary>
		/// Becomes true once a non-null font is assigned; the designer reads it through
		/// ShouldSerializeFont to decide whether Font goes into generated code.
		/// </summary>
		protected bool					customFont= false;
		bool							fill= false;
		string						enTip;
		string						czTip;

		public
		TextBox(
		): base() {
			// Clears the font so the box inherits the strip's font and customFont starts false.
			Font= null;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int
		Wx {
			// The width is measured in AW units plus 4 pixels on each side. For example, with AW
			// 7, Wx= 10 sets Width to 78, and reading it back gives (78 - 8) / 7 = 10. The getter
			// truncates, and the setter turns AutoSize off so the width stays fixed.
			get { return (Width - 2 * 4) / AW; }
			set { AutoSize= false; Width= AW * value + 2 * 4; }
		}

		public char
		PasswordChar {
			// Forwards to the hosted System.Windows.Forms.TextBox; the TextBox named here is the
			// base class's hosted control, not this class.
			get { return TextBox.PasswordChar; }
			set { TextBox.PasswordChar= value; }
		}

		/// <summary>
		/// AmbientValue null tells the designer that null means the font comes from the parent,
		/// which is what the constructor assigns.
		/// </summary>
		[AmbientValue(null)]
		public override Font
		Font {
			get { return base.Font; }
			set {
				base.Font= value;
				customFont= value != null;
			}
		}

		bool						ShouldSerializeFont(
		) {
			return customFont;
		}

		/// <summary>
		/// Setting Fill asks the owning strip to lay out again, because the preferred width
		/// computed below depends on this flag.
		/// </summary>
		[DefaultValue(false)]
		public bool
		Fill {
			get { return fill; }
			set {
				if (fill == value)
					return;

				fill= value;

			// Force it to relayout.
				if (Owner != null)
					Owner.PerformLayout();
			}
		}

		/// <summary>
		/// With Fill on a horizontal strip, the width is what the owner's display area leaves after
		/// the overflow button and after the margin and width of every item not on the overflow.
		/// Our own width is left out of that sum, but our own margin is counted, and the result is
		/// never less than DefaultSize.Width. For example, with display width 500, a hidden
		/// overflow button, two other items 100 wide with 2-pixel horizontal margins and our own
		/// 2-pixel margin: 500 - 102 - 102 - 2 = 294.
		/// </summary>
		public override Size
		GetPreferredSize(
			Size					constrainingSize
		) {
		Size							rs;

	/*  Do the normal thing if we do not fill. For some reason, the base
	 *  GetPreferredSize does not get a good width in TextBox.
	 */
			if (!fill)
				return base.GetPreferredSize(constrainingSize);

	// When not in a toolstrip, or the toolstrip is vertical, preferred
	// size is just our size.
			if (IsOnOverflow || Owner.Orientation == WF.Orientation.Vertical)
				return DefaultSize;

		// When on a toolstrip, determine responsible area.
			int							responsibleArea=
					Owner.DisplayRectangle.Width;

	// Subtract out the overflow button, so that, if we are the last
	// visible item, we will not force it to become visible.
			if (Owner.OverflowButton.Visible)
				responsibleArea-= Owner.OverflowButton.Width
					 + Owner.OverflowButton.Margin.Horizontal;

		// Find out how wide the other visible items are
			foreach (WF.ToolStripItem item in Owner.Items)
				if (!item.IsOnOverflow) {
					// Every visible item's margin counts, ours too, because that margin lies
					// outside the width we return.
					responsibleArea-= item.Margin.Horizontal;
					if (item != this)
						responsibleArea-= item.Width;
				}

// We only want to occupy the space we have been allocated but at the same time
// we can live without more, which we assume is given by our designed size.
			if (responsibleArea < DefaultSize.Width)
				responsibleArea= DefaultSize.Width;

		// Ask our native preferred size, override the width with ours
			rs= base.GetPreferredSize(constrainingSize);
			// Only the width is replaced; the height still comes from the native preferred size,
			// so the font metrics decide it.
			rs.Width= responsibleArea;
			return rs;
		}

#region ILangAware

		/// <summary>
		/// Reports false; a text box holds no child items.
		/// </summary>
		bool ILangAware.LangRecursiveNotify {
			get { return false; }
		}

		public virtual void
		OnLangChanged(
			object					sender,
			EventArgs				e
		) {
			// Only the tooltip depends on the language; the text the user typed is left alone.
			base.ToolTipText= Lang.cz ? czTip : enTip;
		}

		/// <summary>
		/// Hides the base tooltip so that one assignment sets both language variants; the getter
		/// picks the variant for Lang.cz instead of reading the base value.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string
		ToolTipText {
			get { return !Lang.cz ? enTip: czTip; }
			set { base.ToolTipText= czTip= enTip= value; }
		}

		/// <summary>
		/// Storing the Czech tooltip shows it at once only when Czech is active; otherwise it waits
		/// for OnLangChanged. EnTip below does the same for English.
		/// </summary>
		[DefaultValue("")]
		public string
		CzTip {
			get { return czTip; }
			set {
				if (value == czTip)
					return;

				czTip= value;

				if (Lang.cz)
					base.ToolTipText= czTip;
			}
		}

		[DefaultValue("")]
		public string
		EnTip {
			get { return enTip; }
			set {
				if (value == enTip)
					return;

				enTip= value;

				if (!Lang.cz)
					base.ToolTipText= enTip;
			}
		}

#endregion
	}

	/// <summary>
	/// Text box fixed to the shared monospace font and sized in W units instead of AW.
	/// </summary>
	public class MonoBox: Strip.TextBox {

		public MonoBox(
		): base() {
			Font= FireForm.MonoFont;
		}

		public override Font
		Font {
			get { return base.Font; }
			// A null assignment, such as a designer reset, falls back to MonoFont instead of
			// inheriting the strip's font.
			set { base.Font= value ?? FireForm.MonoFont; }
		}

		bool						ShouldSerializeFont(
		) {
			// Font is serialized only when it differs from FireForm.MonoFont.
			return Font != FireForm.MonoFont;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int
		Wx {
			// Uses the same framing as TextBox.Wx with W as the unit. This property hides that
			// one, so the unit applied depends on the static type of the reference.
			get { return (Width - 2 * 4) / W; }
			set { AutoSize= false; Width= W * value + 2 * 4; }
		}
	}

/*  ValueBox is a MonoBox, the Value of which is implemented with a
 *  TypeConverter.
 */
	public class ValueBox<T>: Strip.MonoBox {
		/// <summary>
		/// Converts between T and the displayed text; the parameterless constructor takes the
		/// default TypeDescriptor converter for T, and the other constructor takes one from the
		/// caller.
		/// </summary>
		protected TypeConverter			cvt;

		public
		ValueBox(
		): this(TypeDescriptor.GetConverter(typeof(T))) {}

		/// <summary>
		/// Backing field for SelectOnError; when it is true, a failed conversion selects all the
		/// text and focuses the box.
		/// </summary>
		protected bool errsel= true;

		public
		ValueBox(
			TypeConverter				cvt
		): base() {
			this.cvt= cvt;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public T
		Value {
			// Reading converts the current Text and throws whatever the converter throws on bad
			// input; TryGetValue tests the text without an exception.
			get { return (T) cvt.ConvertFrom(Text); }
			set {
				// With SelectOnError on, writing goes through SetValue, so a failed conversion
				// also highlights the box before the exception propagates.
				if (errsel)
					SetValue(value);
				else
					Text= (string) cvt.ConvertTo(value, typeof(string));
			}
		}

		[DefaultValue(true)]
		public bool
		SelectOnError {
			get { return errsel; }
			set { errsel= value; }
		}

		/// <summary>
		/// Catches any exception from the conversion and returns false with default(T). If
		/// SelectOnError is set, it also selects and focuses the text. For example, an int box
		/// containing letters returns false with value 0.
		/// </summary>
		public bool
		TryGetValue(
			out T						value
		) {
			try {
				value= Value;
				return true;
			} catch {
				value= default;
				if (errsel) {
					base.SelectAll();
					base.Select();
				}
				return false;
			}
		}

		/// <summary>
		/// Converts value to text and assigns it. On failure Text stays unchanged and the box is
		/// highlighted if SelectOnError is set. The exception is then rethrown with its original
		/// stack.
		/// </summary>
		protected void
		SetValue(
			T						value
		) {
			try {
				Text= (string) cvt.ConvertTo(value, typeof(string));
			} catch {
				if (errsel) {
					base.SelectAll();
					base.Select();
				}
				throw;
			}
		}
	}

	/// <summary>
	/// Label that holds English and Czech versions of both its text and its tooltip; OnLangChanged
	/// or the per-language setters switch the base values shown.
	/// </summary>
	public class Label: WF.ToolStripLabel, ILangAware {
		/// <summary>
		/// Stores for each language; the base Text and ToolTipText hold only the copy for the
		/// current language.
		/// </summary>
		string						enText;
		string						czText;
		string						enTip;
		string						czTip;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int
		Wx {
			get { return (Width - 2 * 4) / AW; }
			set { AutoSize= false; Width= AW * value + 2 * 4; }
		}

		/// <summary>
		/// The base text is chosen from Lang.cz once, at construction, and later language changes
		/// need OnLangChanged; the text-only display style hides any image.
		/// </summary>
		public
		Label(
			string					en,
			string					cz
		): base(Lang.cz ? cz : en) {
			DisplayStyle= WF.ToolStripItemDisplayStyle.Text;
			enText= en;
			czText= cz;
		}

		public
		Label(
			string					en,
			string					cz,
			Image					img
		): base(Lang.cz ? cz : en, img) {
			DisplayStyle= WF.ToolStripItemDisplayStyle.ImageAndText;
			enText= en;
			czText= cz;
		}

		public
		Label(
			Image					img,
			string					en,
			string					cz
		): base(Lang.cz ? cz : en, img) {
			DisplayStyle= WF.ToolStripItemDisplayStyle.ImageAndText;
			enText= en;
			czText= cz;
		}

		/// <summary>
		/// Empty text in both languages.
		/// </summary>
		public
		Label(
		): this("", "") {
		}

		/// <summary>
		/// One string serves both languages, so a language switch leaves the label unchanged.
		/// </summary>
		public
		Label(
			string					text
		): this(text, text) {
		}

		public
		Label(
			Image					img,
			string					text
		): this(img, text, text) {
		}

		/// <summary>
		/// Only the argument order differs; it forwards to the image-first constructor.
		/// </summary>
		public
		Label(
			string					text,
			Image					img
		): this(img, text, text) {
		}

#region ILangAware

		bool ILangAware.LangRecursiveNotify {
			get { return false; }
		}

		public virtual void
		OnLangChanged(
			object					sender,
			EventArgs				e
		) {
			// Both the text and the tooltip are taken from the stored pair that matches Lang.cz.
			base.Text= Lang.cz ? czText : enText;
			base.ToolTipText= Lang.cz ? czTip : enTip;
		}

		/// <summary>
		/// Assigning Text overwrites both language variants, so a later language switch shows the
		/// same string; CzText and EnText keep them apart.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string
		Text {
			get { return base.Text; }
			set { base.Text= czText= enText= value; }
		}

		/// <summary>
		/// Updates the display at once only when Czech is active; EnText does the same for English.
		/// </summary>
		[DefaultValue("")]
		public string
		CzText {
			get { return czText; }
			set {
				if (value == czText)
					return;

				czText= value;

				if (Lang.cz)
					base.Text= czText;
			}
		}

		[DefaultValue("")]
		public string
		EnText {
			get { return enText; }
			set {
				if (value == enText)
					return;

				enText= value;

				if (!Lang.cz)
					base.Text= enText;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string
		ToolTipText {
			get { return !Lang.cz ? enTip: czTip; }
			set { base.ToolTipText= czTip= enTip= value; }
		}

		[DefaultValue("")]
		public string
		CzTip {
			get { return czTip; }
			set {
				if (value == czTip)
					return;

				czTip= value;

				if (Lang.cz)
					base.ToolTipText= czTip;
			}
		}

		[DefaultValue("")]
		public string
		EnTip {
			get { return enTip; }
			set {
				if (value == enTip)
					return;

				enTip= value;

				if (!Lang.cz)
					base.ToolTipText= enTip;
			}
		}

#endregion

	// Use the default size when the item is not in a horizontal table.
		public override Size
		GetPreferredSize(
			Size					constrainingSize
		) {
		// In a table the label takes the full cell width from the constraint but keeps its own
		// preferred height, so a table column sizes it to the column width.
		WF.ToolStrip					strip=
				Parent ?? Owner;
			return strip != null && strip.LayoutStyle==WF.ToolStripLayoutStyle.Table
				? new Size(constrainingSize.Width, base.GetPreferredSize(constrainingSize).Height)
				: base.GetPreferredSize(constrainingSize);
		}
	}

	/// <summary>
	/// Button with English and Czech text and tooltip, built the same way as Label; every
	/// constructor, directly or through chaining, turns automatic tooltips off.
	/// </summary>
	public class Button: WF.ToolStripButton, ILangAware
	{
		string						enText;
		string						czText;
		string						enTip;
		string						czTip;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int
		Wx {
			get { return (Width - 2 * 4) / AW; }
			set { AutoSize= false; Width= AW * value + 2 * 4; }
		}

		public
		Button(
		) {
			// With AutoToolTip off, the base does not fall back to showing Text as a tooltip, so
			// only the explicit per-language tips appear.
			AutoToolTip= false;
		}

		public
		Button(
			string					en,
			string					cz
		): base(Lang.cz ? cz : en) {
			AutoToolTip= false;
			enText= en;
			czText= cz;
		}

		public
		Button(
			string					en,
			string					cz,
			Image					img
		): base(Lang.cz ? cz : en, img) {
			AutoToolTip= false;
			enText= en;
			czText= cz;
		}

		public
		Button(
			Image					img,
			string					en,
			string					cz
		): base(Lang.cz ? cz : en, img) {
			AutoToolTip= false;
			enText= en;
			czText= cz;
		}

		public
		Button(
			string					text
		): this(text, text) {
		}

		/// <summary>
		/// Image only: empty text in both languages, and the display style is limited to the image.
		/// </summary>
		public
		Button(
			Image					img
		): this(img, "", "") {
			DisplayStyle= WF.ToolStripItemDisplayStyle.Image;
		}

		public
		Button(
			Image					img,
			string					text
		): this(img, text, text) {
		}

		public
		Button(
			string					text,
			Image					img
		): this(img, text, text) {
		}

		/// <summary>
		/// Redeclared only to give the designer DefaultValue false, which matches the constructors.
		/// </summary>
		[DefaultValue(false)]
		public new bool
		AutoToolTip {
			get { return base.AutoToolTip; }
			set { base.AutoToolTip= value; }
		}

#region ILangAware

		bool ILangAware.LangRecursiveNotify {
			get { return false; }
		}

		public virtual void
		OnLangChanged(
			object					sender,
			EventArgs				e
		) {
			base.Text= Lang.cz ? czText : enText;
			base.ToolTipText= Lang.cz ? czTip : enTip;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string
		Text {
			get { return base.Text; }
			set { base.Text= czText= enText= value; }
		}

		[DefaultValue("")]
		public string
		CzText {
			get { return czText; }
			set {
				if (value == czText)
					return;

				// Unlike Label, the base text is set before the field, so a TextChanged handler
				// that reads CzText still sees the old value.
				if (Lang.cz)
					base.Text= value;

				czText= value;
			}
		}

		[DefaultValue("")]
		public string
		EnText {
			get { return enText; }
			set {
				if (value == enText)
					return;

				if (!Lang.cz)
					base.Text= value;

				enText= value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string
		ToolTipText {
			get { return !Lang.cz ? enTip: czTip; }
			set { base.ToolTipText= czTip= enTip= value; }
		}

		[DefaultValue("")]
		public string
		CzTip {
			get { return czTip; }
			set {
				if (value == czTip)
					return;

				czTip= value;

				if (Lang.cz)
					base.ToolTipText= czTip;
			}
		}

		[DefaultValue("")]
		public string
		EnTip {
			get { return enTip; }
			set {
				if (value == enTip)
					return;

				enTip= value;

				if (!Lang.cz)
					base.ToolTipText= enTip;
			}
		}

#endregion

	// Use the default size when the item is not in a horizontal table.
		public override Size
		GetPreferredSize(
			Size					constrainingSize
		) {
		WF.ToolStrip					strip=
				Parent ?? Owner;
			// Same table sizing as Label: full cell width and native height.
			return strip != null && strip.LayoutStyle==WF.ToolStripLayoutStyle.Table
				? new Size(constrainingSize.Width, base.GetPreferredSize(constrainingSize).Height)
				: base.GetPreferredSize(constrainingSize);
		}
	}

	/// <summary>
	/// Button drawn in the shared bold font and sized in BW units.
	/// </summary>
	public class BoldButton: Strip.Button {

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new int
		Wx {
			// Hides Button.Wx and uses BW as the unit; for example, with BW 8, Wx= 10 gives Width
			// 88.
			get { return (Width - 2 * 4) / BW; }
			set { AutoSize= false; Width= BW * value + 2 * 4; }
		}

		public
		BoldButton(
			string					en,
			string					cz
		): base(en, cz) {
			Font= FireForm.BoldFont;
		}

		public
		BoldButton(
			string					en,
			string					cz,
			Image					img
		): base(en, cz, img) {
			Font= FireForm.BoldFont;
		}

		/// <summary>
		/// Only reorders the arguments for the base constructor.
		/// </summary>
		public
		BoldButton(
			Image					img,
			string					en,
			string					cz
		): base(en, cz, img) {
			Font= FireForm.BoldFont;
		}

		public
		BoldButton(
		): this("", "") {
		}

		public
		BoldButton(
			string					text
		): this(text, text) {
		}

		public
		BoldButton(
			Image					img,
			string					text
		): this(img, text, text) {
		}

		public
		BoldButton(
			string					text,
			Image					img
		): this(img, text, text) {
		}
	}

	/// <summary>
	/// Drop-down button with per-language text and tooltip; it follows the same pattern as Button
	/// but leaves AutoToolTip at the base setting.
	/// </summary>
	public class DropButton: WF.ToolStripDropDownButton, ILangAware {
		string						enText;
		string						czText;
		string						enTip;
		string						czTip;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int
		Wx {
			get { return (Width - 2 * 4) / AW; }
			set { AutoSize= false; Width= AW * value + 2 * 4; }
		}

		public
		DropButton(
		): base() {
		}

		public
		DropButton(
			string					en,
			string					cz
		): base(Lang.cz ? cz : en) {
			enText= en;
			czText= cz;
		}

		public
		DropButton(
			string					en,
			string					cz,
			Image					img
		): base(Lang.cz ? cz : en, img) {
			enText= en;
			czText= cz;
		}

		public
		DropButton(
			Image					img,
			string					en,
			string					cz
		): base(Lang.cz ? cz : en, img) {
			enText= en;
			czText= cz;
		}

		public
		DropButton(
			string					text
		): this(text, text) {
		}

		public
		DropButton(
			Image					img,
			string					text
		): this(img, text, text) {
		}

		public
		DropButton(
			string					text,
			Image					img
		): this(img, text, text) {
		}

		/// <summary>
		/// Reports true, unlike the leaf items; OnLangChanged below updates only this button, never
		/// the drop-down items.
		/// </summary>
		bool ILangAware.LangRecursiveNotify {
			get { return true; }
		}

		public virtual void
		OnLangChanged(
			object					sender,
			EventArgs				e
		) {
			base.Text= Lang.cz ? czText : enText;
			base.ToolTipText= Lang.cz ? czTip : enTip;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string
		Text {
			get { return base.Text; }
			set { base.Text= czText= enText= value; }
		}

		[DefaultValue("")]
		public string
		CzText {
			get { return czText; }
			set {
				if (value == czText)
					return;

				czText= value;

				if (Lang.cz)
					base.Text= czText;
			}
		}

		[DefaultValue("")]
		public string
		EnText {
			get { return enText; }
			set {
				if (value == enText)
					return;

				enText= value;

				if (!Lang.cz)
					base.Text= enText;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string
		ToolTipText {
			get { return !Lang.cz ? enTip: czTip; }
			set { base.ToolTipText= czTip= enTip= value; }
		}

		[DefaultValue("")]
		public string
		CzTip {
			get { return czTip; }
			set {
				if (value == czTip)
					return;

				czTip= value;

				if (Lang.cz)
					base.ToolTipText= czTip;
			}
		}

		[DefaultValue("")]
		public string
		EnTip {
			get { return enTip; }
			set {
				if (value == enTip)
					return;

				enTip= value;

				if (!Lang.cz)
					base.ToolTipText= enTip;
			}
		}

	// Use the default size when the item is not in a horizontal table.
		public override Size
		GetPreferredSize(
			Size					constrainingSize
		) {
		// Same table sizing as Label: full cell width and native height.
		WF.ToolStrip					strip=
				Parent ?? Owner;
			return strip != null && strip.LayoutStyle==WF.ToolStripLayoutStyle.Table
				? new Size(constrainingSize.Width, base.GetPreferredSize(constrainingSize).Height)
				: base.GetPreferredSize(constrainingSize);
		}
	}

	/// <summary>
	/// Split button with the same per-language text and tooltip handling as DropButton, including
	/// LangRecursiveNotify true.
	/// </summary>
	public class SplitButton: WF.ToolStripSplitButton, ILangAware {
		string						enText;
		string						czText;
		string						enTip;
		string						czTip;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int
		Wx {
			get { return (Width - 2 * 4) / AW; }
			set { AutoSize= false; Width= AW * value + 2 * 4; }
		}

		public
		SplitButton(
		): base() {
		}

		public
		SplitButton(
			string					en,
			string					cz
		): base(Lang.cz ? cz : en) {
			enText= en;
			czText= cz;
		}

		public
		SplitButton(
			string					en,
			string					cz,
			Image					img
		): base(Lang.cz ? cz : en, img) {
			enText= en;
			czText= cz;
		}

		public
		SplitButton(
			Image					img,
			string					en,
			string					cz
		): base(Lang.cz ? cz : en, img) {
			enText= en;
			czText= cz;
		}

		public
		SplitButton(
			string					text
		): this(text, text) {
		}

		public
		SplitButton(
			Image					img,
			string					text
		): this(img, text, text) {
		}

		public
		SplitButton(
			string					text,
			Image					img
		): this(img, text, text) {
		}

		/// <summary>
		/// Reports true, like DropButton; only this item's own strings change in OnLangChanged.
		/// </summary>
		bool ILangAware.LangRecursiveNotify {
			get { return true; }
		}

		public virtual void
		OnLangChanged(
			object					sender,
			EventArgs				e
		) {
			base.Text= Lang.cz ? czText : enText;
			base.ToolTipText= Lang.cz ? czTip : enTip;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string
		Text {
			get { return base.Text; }
			set { base.Text= czText= enText= value; }
		}

		[DefaultValue("")]
		public string
		CzText {
			get { return czText; }
			set {
				if (value == czText)
					return;

				czText= value;

				if (Lang.cz)
					base.Text= czText;
			}
		}

		[DefaultValue("")]
		public string
		EnText {
			get { return enText; }
			set {
				if (value == enText)
					return;

				enText= value;

				if (!Lang.cz)
					base.Text= enText;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string
		ToolTipText {
			get { return !Lang.cz ? enTip: czTip; }
			set { base.ToolTipText= czTip= enTip= value; }
		}

		[DefaultValue("")]
		public string
		CzTip {
			get { return czTip; }
			set {
				if (value == czTip)
					return;

				czTip= value;

				if (Lang.cz)
					base.ToolTipText= czTip;
			}
		}

		[DefaultValue("")]
		public string
		EnTip {
			get { return enTip; }
			set {
				if (value == enTip)
					return;

				enTip= value;

				if (!Lang.cz)
					base.ToolTipText= enTip;
			}
		}

	// Use the default size when the item is not in a horizontal table.
		public override Size
		GetPreferredSize(
			Size					constrainingSize
		) {
		// Same table sizing as Label: full cell width and native height.
		WF.ToolStrip					strip=
				Parent ?? Owner;
			return strip != null && strip.LayoutStyle==WF.ToolStripLayoutStyle.Table
				? new Size(constrainingSize.Width, base.GetPreferredSize(constrainingSize).Height)
				: base.GetPreferredSize(constrainingSize);
		}
	}

	/// <summary>
	/// Menu item with per-language text and tooltip; the overloads that take an EventHandler also
	/// subscribe it to Click.
	/// </summary>
	public class MenuItem: WF.ToolStripMenuItem, ILangAware {
		string						enText;
		string						czText;
		string						enTip;
		string						czTip;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int
		Wx {
			get { return (Width - 2 * 4) / AW; }
			set { AutoSize= false; Width= AW * value + 2 * 4; }
		}

		public
		MenuItem(
			string					en,
			string					cz
		): base(Lang.cz ? cz : en) {
			enText= en;
			czText= cz;
		}

		public
		MenuItem(
			string					en,
			string					cz,
			Image					img
		): base(Lang.cz ? cz : en, img) {
			enText= en;
			czText= cz;
		}

		public
		MenuItem(
			Image					img,
			string					en,
			string					cz
		): base(Lang.cz ? cz : en, img) {
			enText= en;
			czText= cz;
		}

		public
		MenuItem(
			string					text
		): this(text, text) {
		}

		public
		MenuItem(
			Image					img,
			string					text
		): this(img, text, text) {
		}

		public
		MenuItem(
			string					text,
			Image					img
		): this(img, text, text) {
		}

		/// <summary>
		/// Each constructor that takes a click handler first chains to the matching text
		/// constructor and then subscribes the handler.
		/// </summary>
		public
		MenuItem(
			string					text,
			EventHandler			click
		): this(text, text) {
			Click += click;
		}

		public
		MenuItem(
			Image					img,
			string					text,
			EventHandler			click
		): this(img, text, text) {
			Click += click;
		}

		public
		MenuItem(
			string					text,
			Image					img,
			EventHandler			click
		): this(img, text, text) {
			Click += click;
		}

		public
		MenuItem(
			string					en,
			string					cz,
			EventHandler			click
		): this(en, cz) {
			Click += click;
		}

		public
		MenuItem(
			Image					img,
			string					en,
			string					cz,
			EventHandler			click
		): this(img, en, cz) {
			Click += click;
		}

		public
		MenuItem(
			string					en,
			string					cz,
			Image					img,
			EventHandler			click
		): this(img, en, cz) {
			Click += click;
		}

		/// <summary>
		/// Reports true, like the other items with drop-downs; OnLangChanged still updates only
		/// this item.
		/// </summary>
		bool ILangAware.LangRecursiveNotify {
			get { return true; }
		}

		public virtual void
		OnLangChanged(
			object					sender,
			EventArgs				e
		) {
			base.Text= Lang.cz ? czText : enText;
			base.ToolTipText= Lang.cz ? czTip : enTip;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string
		Text {
			get { return base.Text; }
			set { base.Text= czText= enText= value; }
		}

		[DefaultValue("")]
		public string
		CzText {
			get { return czText; }
			set {
				if (value == czText)
					return;

				czText= value;

				if (Lang.cz)
					base.Text= czText;
			}
		}

		[DefaultValue("")]
		public string
		EnText {
			get { return enText; }
			set {
				if (value == enText)
					return;

				enText= value;

				if (!Lang.cz)
					base.Text= enText;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string
		ToolTipText {
			get { return !Lang.cz ? enTip: czTip; }
			set { base.ToolTipText= czTip= enTip= value; }
		}

		[DefaultValue("")]
		public string
		CzTip {
			get { return czTip; }
			set {
				if (value == czTip)
					return;

				czTip= value;

				if (Lang.cz)
					base.ToolTipText= czTip;
			}
		}

		[DefaultValue("")]
		public string
		EnTip {
			get { return enTip; }
			set {
				if (value == enTip)
					return;

				enTip= value;

				if (!Lang.cz)
					base.ToolTipText= enTip;
			}
		}
	}

	/// <summary>
	/// Tool strip combo box with a tall drop-down list, an optional Fill width like TextBox, and
	/// DataSource exposed on the item.
	/// </summary>
	public class Combo: WF.ToolStripComboBox {
		bool						fill;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int
		Wx {
			get { return (Width - 2 * 4) / AW; }
			// Sets Width in AW units as TextBox.Wx does and makes the drop-down list one pixel
			// wider than the box; for example, AW 7 and Wx= 10 give Width 78 and DropDownWidth 79.
			set { AutoSize= false; DropDownWidth= (Width= AW * value + 2 * 4) + 1; }
		}

		public
		Combo(
		): base() {
			// The list may grow to two thirds of the primary screen's working area, for example
			// 693 pixels for a working area 1040 high; IntegralHeight trims it to whole rows.
			DropDownHeight= WF.Screen.PrimaryScreen.WorkingArea.Height * 2 / 3;
			IntegralHeight= true;
		}

		public
		Combo(
			params object[]			items
		): this() {
			// The items array itself becomes the data source, so with no DisplayMember the list
			// shows each element's ToString text.
			DataSource= items;
		}

		public
		Combo(
			WF.ComboBoxStyle			style,
			params object[]			items
		): this() {
			DataSource= items;
			DropDownStyle= style;
		}

		[DefaultValue(false)]
		public bool
		Fill {
			get { return fill; }
			set {
				if (fill == value)
					return;

				fill= value;

			// Force it to relayout.
				if (Owner != null)
					Owner.PerformLayout();
			}
		}

		[DefaultValue(null)]
		public object
		DataSource {
			// Forwards to the hosted ComboBox, so the data source can be set on the tool strip
			// item itself.
			get { return ComboBox.DataSource; }
			set { ComboBox.DataSource= value; }
		}

		/// <summary>
		/// Uses the same Fill algorithm as TextBox.GetPreferredSize: the leftover owner width, at
		/// least DefaultSize.Width, with the base height.
		/// </summary>
		public override Size
		GetPreferredSize(
			Size					constrainingSize
		) {
		Size							rs;

	/*  Do the normal thing if we do not fill. For some reason, the base
	 *  GetPreferredSize does not get a good width in TextBox.
	 */
			if (!fill)
				return base.GetPreferredSize(constrainingSize);

	// When not in a toolstrip, or the toolstrip is vertical, preferred
	// size is just our size.
			if (IsOnOverflow || Owner.Orientation == WF.Orientation.Vertical)
				return DefaultSize;

		// When on a toolstrip, determine responsible area.
			int							responsibleArea=
					Owner.DisplayRectangle.Width;

	// Subtract out the overflow button, so that, if we are the last
	// visible item, we will not force it to become visible.
			if (Owner.OverflowButton.Visible)
				responsibleArea-= Owner.OverflowButton.Width
					 + Owner.OverflowButton.Margin.Horizontal;

		// Find out how wide the other visible items are
			foreach (WF.ToolStripItem item in Owner.Items)
				if (!item.IsOnOverflow) {
					responsibleArea-= item.Margin.Horizontal;
					if (item != this)
						responsibleArea-= item.Width;
				}

// We only want to occupy the space we have been allocated but at the same time
// we can live without more, which we assume is given by our designed size.
			if (responsibleArea < DefaultSize.Width)
				responsibleArea= DefaultSize.Width;

		// Ask our native preferred size, override the width with ours
			rs= base.GetPreferredSize(constrainingSize);
			rs.Width= responsibleArea;
			return rs;
		}
	}

	/// <summary>
	/// Combo fixed to the shared monospace font and sized in W units.
	/// </summary>
	public class MonoCombo: Strip.Combo {

		public MonoCombo(
		): base() {
			Font= FireForm.MonoFont;
		}

		public override Font
		Font {
			get { return base.Font; }
			set { base.Font= value ?? FireForm.MonoFont; }
		}

		bool						ShouldSerializeFont(
		) {
			return Font != FireForm.MonoFont;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int
		Wx {
			// Hides Combo.Wx; unlike that property, this setter leaves DropDownWidth unchanged.
			get { return (Width - 2 * 4) / W; }
			set { AutoSize= false; Width= W * value + 2 * 4; }
		}
	}

	/// <summary>
	/// Hosts a masked text box in a tool strip, forwards the mask properties to it, and keeps an
	/// English and a Czech tooltip like the other items.
	/// </summary>
	public class Masked: WF.ToolStripControlHost, ILangAware {
		string						enTip;
		string						czTip;

		public
		Masked(
			string					mask
		): this() {
			// The mask is applied after the parameterless constructor has created the box and
			// linked it back to this item.
			TextBox.Mask= mask;
		}

		public
		Masked(
		): base(new Box()) {
			// Gives the box a back reference so it can find the hosting strip and its renderer
			// when it paints its border.
			TextBox.owner= this;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Box
		TextBox {
			// The hosted control cast back to Box; it is the instance the constructor passed to
			// the base.
			get { return (Box) Control; } }

		public WF.MaskFormat
		TextMaskFormat {
			get { return TextBox.TextMaskFormat; }
			set { TextBox.TextMaskFormat= value; }
		}

		[DefaultValue(WF.InsertKeyMode.Default)]
		public WF.InsertKeyMode
		InsertKeyMode {
			get { return TextBox.InsertKeyMode; }
			set { TextBox.InsertKeyMode= value; }
		}

		public override string
		Text {
			// Text, Mask and the other forwarded properties read and write the box directly; the
			// item caches none of them.
			get { return TextBox.Text; }
			set { TextBox.Text= value; }
		}

		public string
		Mask {
			get { return TextBox.Mask; }
			set { TextBox.Mask= value; }
		}

		public bool
		AsciiOnly {
			get { return TextBox.AsciiOnly; }
			set { TextBox.AsciiOnly= value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int
		Wx {
			get { return (Width - 2 * 4) / AW; }
			set { AutoSize= false; Width= AW * value + 2 * 4; }
		}

#region ILangAware

		bool ILangAware.LangRecursiveNotify {
			get { return false; }
		}

		public virtual void
		OnLangChanged(
			object					sender,
			EventArgs				e
		) {
			base.ToolTipText= Lang.cz ? czTip : enTip;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string
		ToolTipText {
			get { return !Lang.cz ? enTip: czTip; }
			set { base.ToolTipText= czTip= enTip= value; }
		}

		[DefaultValue("")]
		public string
		CzTip {
			get { return czTip; }
			set {
				if (value == czTip)
					return;

				czTip= value;

				if (Lang.cz)
					base.ToolTipText= czTip;
			}
		}

		[DefaultValue("")]
		public string
		EnTip {
			get { return enTip; }
			set {
				if (value == enTip)
					return;

				enTip= value;

				if (!Lang.cz)
					base.ToolTipText= enTip;
			}
		}

#endregion

		/// <summary>
		/// Masked text box that, under a professional renderer, paints its own flat border on
		/// WM_NCPAINT and highlights it while hovered or focused.
		/// </summary>
		public class Box: MaskedBox {
			/// <summary>
			/// Set by Masked right after construction; the Strip property below dereferences it, so
			/// it has to be set before the box paints.
			/// </summary>
			protected internal Strip.Masked
									owner;
			/// <summary>
			/// Tracks whether the pointer is over the box; it changes only through MouseOver, so
			/// the border is repainted when it does.
			/// </summary>
			protected bool			mouseOver= false;

			protected internal
			Box(
			): base() {
				BorderStyle= WF.BorderStyle.Fixed3D;
			}

			protected override void
			OnMouseEnter(
				EventArgs				e
			) {
				base.OnMouseEnter(e);

				MouseOver= true;
			}

			protected override void
			OnMouseLeave(
				EventArgs				e
			) {
				base.OnMouseLeave(e);

				MouseOver= false;
			}

			protected bool
			MouseOver {
				get { return mouseOver; }
				set {
					if (mouseOver == value)
						return;

					// While the box is focused, the border already uses the highlight colour
					// whatever MouseOver is, so a hover change needs a repaint only when the box
					// is unfocused.
					mouseOver= value;
		// Since the border painting is suppressed when the Box has focus, we
		// only need to invalidate if the box does not have focus, otherwise
		// someone else will do it (ondemand).
					if (!Focused)
						InvalidateBorder();
				}
			}

			protected override void
			OnGotFocus(
				EventArgs				e
			) {
				// A focus change switches the border colour, so the frame is invalidated before
				// the base raises the focus event.
				InvalidateBorder();
				base.OnGotFocus(e);
			}

			protected override void
			OnLostFocus(
				EventArgs				e
			) {
				InvalidateBorder();
				base.OnLostFocus(e);
			}

			protected WF.ToolStrip
			Strip {
				// The ToolStrip the item is placed on, or null before the item is added; Renderer
				// and ColorTable tolerate that null.
				get { return owner.Parent; }
			}

			protected WF.ToolStripRenderer
			Renderer {
				get { return Strip?.Renderer; }
			}

			protected bool
			IsPopup {
				// Custom painting applies only to the Fixed3D style under a
				// ToolStripProfessionalRenderer; any other style or renderer gets the system
				// border.
				get { return BorderStyle==WF.BorderStyle.Fixed3D && Renderer is WF.ToolStripProfessionalRenderer; }
			}

			protected WF.ProfessionalColorTable
			ColorTable {
				// Falls back to the shared Strip.ProfessionalColorTable when there is no
				// professional renderer; the full Solvario prefix is needed because Strip here
				// names the property above.
				get { return (Renderer as WF.ToolStripProfessionalRenderer)?.ColorTable ?? Solvario.Strip.ProfessionalColorTable; }
			}

			protected void
			InvalidateBorder(
			) {
				// The border lies in the non-client area, so an ordinary client Invalidate would
				// not repaint it; WinApi.InvalidateFrame is used instead.
				WinApi.InvalidateFrame(this);
			}

			protected override void
			WndProc(
				ref WF.Message					m
			) {
				// 0x0085 is WM_NCPAINT; when IsPopup is false, the base draws the standard border.
				if (m.Msg == 0x0085 && IsPopup) // WM_NCPAINT
					ProfiNcPaint(ref m);
				else
					base.WndProc(ref m);
			}

			/// <summary>
			/// Paints the frame through a window DC. The ring between the window bounds and the
			/// client area, inset by Border3DSize, is filled with the back colour, and then a
			/// one-pixel outline is drawn on its outer edge. For example, a 100x22 box with a 2x2
			/// Border3DSize excludes (2, 2, 96, 18), so a ring 2 pixels wide is painted.
			/// </summary>
			protected void
			ProfiNcPaint(
				ref WF.Message			m
			) {
			IntPtr							hdc=
					WinApi.GetWindowDC(m.HWnd);
				try {
					using (Graphics g= Graphics.FromHdc(hdc)) {
					Color					bColor= BackColor;
					// When the box is neither hovered nor focused, the outline uses the back
					// colour and so disappears; a disabled box gets a ControlDark outline on a
					// Control fill.
					Color					aColor= MouseOver || Focused ? ColorTable.ButtonSelectedHighlightBorder : bColor;
						if (!Enabled) {
							aColor= SystemColors.ControlDark;
							bColor= SystemColors.Control;
						}

						Size				border3DSize=
								WF.SystemInformation.Border3DSize;
						Rectangle			rect=
								new Rectangle(0, 0, Width, Height);
						g.SetClip(rect, System.Drawing.Drawing2D.CombineMode.Intersect);
						// Excluding the client rectangle keeps the fill off the text area, which
						// the control paints itself.
						g.ExcludeClip(new Rectangle(border3DSize.Width, border3DSize.Height, Width - 2 * border3DSize.Width, Height - 2 * border3DSize.Height));
						using (Brush brush= new SolidBrush(bColor))
							g.FillRectangle(brush, 0, 0, rect.Width, rect.Height);

						using (Pen pen= new Pen(aColor))
							g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);

						// A zero result reports WM_NCPAINT as handled; the base handler is not
						// called, so the system border is not drawn.
						m.Result= IntPtr.Zero;
					}
				} finally {
					// The window DC is released in finally even if painting throws, after the
					// using has disposed the Graphics built on it.
					WinApi.ReleaseDC(m.HWnd, hdc);
				}
			}
		}
	}

	/// <summary>
	/// Masked box in the shared monospace font, sized in W units.
	/// </summary>
	public class MonoMasked: Strip.Masked {

		public
		MonoMasked(
		): base() {
			Font= FireForm.MonoFont;
		}

		public
		MonoMasked(
			string					mask
		): this() {
			Mask= mask;
		}

		public override Font
		Font {
			get { return base.Font; }
			// Unlike MonoBox, a null assignment is passed through to the base instead of being
			// replaced by MonoFont.
			set { base.Font= value; }
		}

		bool						ShouldSerializeFont(
		) {
			return Font != FireForm.MonoFont;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int
		Wx {
			get { return (Width - 2 * 4) / W; }
			set { AutoSize= false; Width= W * value + 2 * 4; }
		}
	}

	/// <summary>
	/// Context menu that refreshes its items' language each time it opens, so their texts follow
	/// Lang.cz without a separate notification.
	/// </summary>
	[DesignerCategory("Code")]
	public class Ctx: WF.ContextMenuStrip {

		protected override void
		OnOpening(
			System.ComponentModel.CancelEventArgs e
		) {
			// Only the top-level items are refreshed, and this happens before base.OnOpening
			// raises Opening, so Opening handlers can still change texts afterwards.
			foreach (object item in Items)
				if (item is ILangAware aware)
					aware.OnLangChanged(this, EventArgs.Empty);
			base.OnOpening(e);
		}
	}

	/// <summary>
	/// Strip laid out as a table, where Separator, Label, Button, DropButton and SplitButton
	/// stretch to the cell width; the nested types add left alignment and label padding.
	/// </summary>
	[DesignerCategory("Code")]
	public class Table: Strip {

		/// <summary>
		/// Shared padding read by each Table.Label constructor; Padding is a struct copied at
		/// construction, so changing this field affects only labels created afterwards.
		/// </summary>
		public static WF.Padding LabelPadding= new WF.Padding(2);

		public
		Table(
		): base() {
			GripStyle= WF.ToolStripGripStyle.Hidden;
			// Table layout is the style that the items' GetPreferredSize overrides test for when
			// they stretch to the cell width.
			LayoutStyle= WF.ToolStripLayoutStyle.Table;
		}

		/// <summary>
		/// Label with LabelPadding and with its text and image aligned left; each constructor only
		/// forwards its arguments to the matching Strip.Label constructor.
		/// </summary>
		public class Label: Strip.Label {
			public Label(
			): base() {
				Padding= LabelPadding;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public Label(
				string					text
			): base(text) {
				Padding= LabelPadding;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public Label(
				string					en,
				string					cz
			): base(en, cz) {
				Padding= LabelPadding;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public Label(
				Image					img,
				string					text
			): base(img, text) {
				Padding= LabelPadding;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public Label(
				Image					img,
				string					en,
				string					cz
			): base(img, en, cz) {
				Padding= LabelPadding;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public Label(
				string					text,
				Image					img
			): base(img, text) {
				Padding= LabelPadding;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public Label(
				string					en,
				string					cz,
				Image					img
			): base(img, en, cz) {
				Padding= LabelPadding;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}
		}

		/// <summary>
		/// Button with its text and image aligned left inside its stretched cell width.
		/// </summary>
		public class Button: Strip.Button {
			public Button(
			): base() {
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public Button(
				string					text
			): base(text) {
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public Button(
				string					en,
				string					cz
			): base(en, cz) {
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public Button(
				Image					img,
				string					text
			): base(img, text) {
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public Button(
				Image					img,
				string					en,
				string					cz
			): base(img, en, cz) {
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public Button(
				string					text,
				Image					img
			): base(img, text) {
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public Button(
				string					en,
				string					cz,
				Image					img
			): base(img, en, cz) {
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}
		}

		/// <summary>
		/// Bold variant of Table.Button; it hides the inherited Wx and uses BW as the unit.
		/// </summary>
		public class BoldButton: Strip.Table.Button {

			[Browsable(false)]
			[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public new int
			Wx {
				get { return (Width - 2 * 4) / BW; }
				set { AutoSize= false; Width= BW * value + 2 * 4; }
			}

			public
			BoldButton(
			): base() {
				// The bold font replaces the inherited one after the base constructor has set the
				// text and the left alignment.
				Font= FireForm.BoldFont;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public
			BoldButton(
				string					text
			): base(text) {
				Font= FireForm.BoldFont;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public
			BoldButton(
				string					en,
				string					cz
			): base(en, cz) {
				Font= FireForm.BoldFont;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public
			BoldButton(
				Image					img,
				string					text
			): base(img, text) {
				Font= FireForm.BoldFont;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public
			BoldButton(
				Image					img,
				string					en,
				string					cz
			): base(img, en, cz) {
				Font= FireForm.BoldFont;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public
			BoldButton(
				string					text,
				Image					img
			): base(img, text) {
				Font= FireForm.BoldFont;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}

			public
			BoldButton(
				string					en,
				string					cz,
				Image					img
			): base(img, en, cz) {
				// Only the argument order differs; the result is the same as the image-first en,
				// cz constructor.
				Font= FireForm.BoldFont;
				TextAlign= ContentAlignment.MiddleLeft;
				ImageAlign= ContentAlignment.MiddleLeft;
			}
		}
	}
}

}
