using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Solvario {
	///<summary>
	///Fire.Gui form.
	///Extends standard forms with the following features in additiona to new and modified properties:
	///- Showing in the screen center or above an owner.
	///- Support for bilingual texts.
	///- Support for localized proportional fonts.
	///- Application icon by default.
	///</summary>
	[DesignerCategory("Code")]
	public class FireForm: Form, ILangAware {

		///<summary>
		///Default localized icon valid at the time of Form creation.
		///</summary>
		public static Icon DefaultIcon = GetDefaultIcon();

		///<summary>
		///Default localized small icon valid at the time of Form creation.
		///</summary>
		public static Icon DefaultSmallIcon = GetDefaultSmallIcon();

		private string enText, czText;

		private bool defFont = true;

		///<summary>
		///Initialize a new instance of FireForm.
		///</summary>
		public FireForm() {
			// Assigned to base.Font so that defFont stays true and the form keeps following
			// DefaultFont.
			base.Font = DefaultFont;
			Icon = DefaultIcon;
			SmallIcon = DefaultSmallIcon;
		}

		#region Utility methods

		///<summary>
		///Center over the owner form (with the caller form in flux).
		///</summary>
		public void Center(Form owner) {
			var r = owner.Bounds;
			var s = Size;
			// Manual start position is required, otherwise Show would override the computed
			// Location.
			StartPosition = FormStartPosition.Manual;
			// The top-left sits half the size difference inside the owner; e.g. a 300-wide form
			// over an 800-wide owner at X=100 gets X=350. A larger form yields a position left of
			// or above the owner.
			this.Location = new Point(
				r.X + (r.Width - s.Width) / 2,
				r.Y + (r.Height - s.Height) / 2
			);
		}

		///<summary>
		///Perform a call similar to Show.
		///</summary>
		public void ShowCentered(Form owner) {
			// Owner is set before centring so the form is tied to the owner by the time it
			// appears.
			Owner = owner;
			Center(owner);
			Show(owner);
		}

		///<summary>
		///Perform a call similar to ShowDialog.
		///</summary>
		public DialogResult DialogCentered(Form owner) {
			Owner = owner;
			Center(owner);
			return ShowDialog(owner);
		}

		#endregion

		#region ILangAware

		bool ILangAware.LangRecursiveNotify { get { return true; } }

		///<summary>
		///Handle the LangChanged event for ILangAware forms.
		///</summary>
		public virtual void OnLangChanged(object sender, EventArgs e) {
			// Either text may be null if only one of CzText and EnText was set.
			base.Text = Lang.cz ? czText : enText;
		}

		///<summary>
		///Hides base.Text which is overriden by EnText depending on Lang.
		///</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string Text { get { return base.Text; } set { base.Text = czText = enText = value; } }

		///<summary>
		///CZ text unit for ILangAware.
		///</summary>
		[Default("")]
		public string CzText {
			get { return czText; }
			set {
				if(value == czText) return;
				czText = value;
				// The visible caption changes only when the text of the active language is set.
				if(Lang.cz) base.Text = czText;
			}
		}

		///<summary>
		///EN text unit for ILangAware.
		///</summary>
		[Default("")]
		public string EnText {
			get { return enText; }
			set {
				if(value == enText) return;
				enText = value;
				if(!Lang.cz) base.Text = enText;
			}
		}

		#endregion

		#region Icons

		///<summary>
		///DefaultIcon by default.
		///</summary>
		public new Icon Icon {
			get { return base.Icon; }
			set { base.Icon = value; }
		}

		private bool ShouldSerializeIcon() {
			return Icon != DefaultIcon;
		}

		private static Icon GetDefaultIcon() {
			Icon i = null;
			// In the designer the executable is the design host, so its icon is not used.
			if(LicenseManager.UsageMode != LicenseUsageMode.Designtime) {
				// Any failure to read the executable's icon falls back to the library's
				// application icon.
				try { i = Icon.ExtractAssociatedIcon(Application.ExecutablePath); }
				catch {}
			}
			return i ?? FireImgs.AppIcon;
		}

		private static FieldInfo fiSmallIcon;
		private static FieldInfo FiSmallIcon {
			get {
				// Reads the private small-icon field of Form by reflection; if it is not found the
				// SmallIcon property does nothing.
				if(fiSmallIcon == null) fiSmallIcon = typeof(Form).GetField(
					"smallIcon",
					BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly
				);
				return fiSmallIcon;
			}
		}

		///<summary>
		///Form's small icon (the one used in the title bar).
		///</summary>
		public Icon SmallIcon {
			get { return (Icon) FiSmallIcon?.GetValue(this); }
			set {
				var f = FiSmallIcon;
				if(f == null) return;
				if((Icon) f.GetValue(this) == value) return;
				f.SetValue(this, value);
				// A live window does not reread the field, so the icon is sent with WM_SETICON; a
				// null value sends a zero handle.
				if(IsHandleCreated) WinApi.SendMessage(this, WinApi.WM_SETICON, IntPtr.Zero, value?.Handle ?? IntPtr.Zero);
			}
		}

		private bool ShouldSerializeSmallIcon() {
			// Compares Icon, not SmallIcon, with DefaultSmallIcon.
			return Icon != DefaultSmallIcon;
		}

		private static Icon GetDefaultSmallIcon() {
			Icon i = null;
			if(LicenseManager.UsageMode != LicenseUsageMode.Designtime) {
				try { i = WinApi.GetSmallIcon(Application.ExecutablePath); }
				catch {}
			}
			return i ?? FireImgs.AppIcon;
		}

		#endregion

		#region Fonts

		private bool ShouldSerializeFont() => !defFont;

		///<summary>
		///Get or set whether the DefaultFont (ProgramFont) is used.
		///Default is true, which means reveal DefaultFont, and setting causes current font to be replaced by
		///DefaulFont. Any change of Font makes UseDefaultFont false, and setting it to true causes current
		///form's font to be replaced by DefaultFont.
		///</summary>
		public bool UseDefaultFont {
			get => defFont;
			// Setting false keeps the current font but stops following DefaultFont.
			set { defFont = value; if(value) base.Font = DefaultFont; }
		}

		///<summary>
		///Gest or sets the Font.
		///Setting disables UseDefaultFont's trait and thus changes the form's Font even if a subsequent DefaultFont
		///change occurs. Setting UseDefaultFont to true again enables the font change.
		///</summary>
		public override Font Font {
			// While defFont is true the getter reports the shared DefaultFont whatever base.Font
			// holds.
			get => defFont ? DefaultFont : base.Font;
			// Any explicit font assignment stops the form following DefaultFont.
			set { defFont = false; base.Font = value; }
		}

		///<summary>
		///Measures size of the specified text in the specified font, including trailing spaces.
		///Fix of Graphics.MeasureString or TextRenderer.MeasureText by exploiting text rendering specifics.
		///</summary>
		public static Size MeasureText(string text, Font font) {
			int h = font.Height;
			// An unbounded size with SingleLine and NoPadding keeps wrapping and padding out of
			// the measured width.
			var sz = new Size(int.MaxValue, int.MaxValue);
			var tff = TextFormatFlags.NoClipping | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;
			sz = TextRenderer.MeasureText(text, font, sz, tff);
			// Empty text measures to zero height, so the height is never below the font's line
			// height.
			if(sz.Height < h) sz.Height = h;
			return sz;
		}

		///<summary>
		///For use with DC.
		///</summary>
		public static Size MeasureText(string text, Font font, IDeviceContext dc) {
			int h = font.Height;
			var sz = new Size(int.MaxValue, int.MaxValue);
			var tff = TextFormatFlags.NoClipping | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;
			sz = TextRenderer.MeasureText(dc, text, font, sz, tff);
			if(sz.Height < h) sz.Height = h;
			return sz;
		}

		///<summary>
		///Measures specified text in the DefaultFont.
		///</summary>
		public static Size MeasureFormText(string text) {
			return MeasureText(text, DefaultFont);
		}

		///<summary>
		///Measures specified text in the MenuFont.
		///</summary>
		public static Size MeasureMenuText(string text) {
			return MeasureText(text, MenuFont);
		}

		///<summary>
		///Measures specified text in the BoldFont.
		///</summary>
		public static Size MeasureBoldText(string text) {
			return MeasureText(text, BoldFont);
		}

		///<summary>
		///Measures specified text in the MonoFont.
		///</summary>
		public static Size MeasureMonoText(string text) {
			return MeasureText(text, MonoFont);
		}

		const string measureString = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

		///<summary>
		///Computes font size from formFont.
		///</summary>
		public static Size MeasureFont(Font font) {
			var sz = MeasureText(measureString, font);
			// Average character width rounded to nearest: half the sample length is added before
			// dividing; e.g. a width of 390 over 52 characters gives (390+26)/52 = 8.
			return new Size((sz.Width + (measureString.Length >> 1)) / measureString.Length, sz.Height);
		}

		///<summary>
		///To be used for off-screen rendering (no font metrics from real device).
		///</summary>
		public static Size MeasureFont(Font font, IDeviceContext dc) {
			var sz = MeasureText(measureString, font, dc);
			return new Size((sz.Width + (measureString.Length >> 1)) / measureString.Length, sz.Height);
		}

		#endregion

		#region Programwide fonts and helpers

		static Font formFont = SystemFonts.MessageBoxFont;
		static Font menuFont = SystemFonts.MenuFont;
		static Font strikeFont = null;
		static Font boldFont = new Font(menuFont, FontStyle.Bold);
		static Font monoFont = new Font("Courier New", formFont.SizeInPoints);
		static Size formSize = MeasureFont(formFont);
		static Size menuSize = MeasureFont(menuFont);
		static Size boldSize = MeasureFont(boldFont);
		static Size monoSize = MeasureFont(monoFont);

		///<summary>
		///Get or set the Programwide standard font used in controls (Label, TextBox, Button, CheckBox).
		///Use ToolFont or MenuFont for ToolBar or MenuStrip.
		///Note the following:
		///- The property is Fire.FireForm's only, Font reverts unchanged in all derived classes.
		///- All controls derived from Fire.FonForm use the ProgramFont as their default font.
		///- The ProgramFont is static (unified for all forms).
		///- Change the font only prior any of the derived Form instances are loaded -- otherwise
		///     the effect may be unpredictable.
		///Defaults to Font from SystemFonts.MessageBoxFont.
		///</summary>
		public static Font DefaultFont {
			get { return formFont; }
			set {
				if(formFont == value) return;
				// Assigns the font and refreshes its cached character size in one step, so the
				// size never lags the font.
				formSize = MeasureFont(formFont = value);
				// MonoFont follows DefaultFont's point size, keeping its own family.
				MonoFont = new Font(MonoFont.FontFamily, formFont.SizeInPoints);
			}
		}

		///<summary>
		///Font used in toolbars, note: menuFont is used.
		///</summary>
		public static Font ToolFont { get { return MenuFont; } }

		///<summary>
		///Menus and menu strips.
		///</summary>
		public static Font MenuFont {
			get { return menuFont; }
			set {
				if(menuFont == value) return;
				menuSize = MeasureFont(menuFont = value);
				// The strikeout font is derived from MenuFont, so it is dropped and rebuilt lazily
				// on next use.
				strikeFont = null;
				// BoldFont is regenerated from the new MenuFont, replacing any separately set
				// BoldFont.
				boldSize = MeasureFont(boldFont = new Font(value, FontStyle.Bold));
			}
		}

		///<summary>
		///Autogenerated strikeout font in addition to Font, Font.Bold, Font.Italic, Font.Underline.
		///</summary>
		public static Font StrikeFont {
			get {
				if(strikeFont == null) strikeFont = new Font(menuFont, FontStyle.Strikeout);
				return strikeFont;
			}
		}

		///<summary>
		///Bold font.
		///</summary>
		public static Font BoldFont {
			get { return boldFont; }
			set {
				if(boldFont == value) return;
				boldSize = MeasureFont(boldFont = value);
			}
		}

		///<summary>
		///Font operating with fixed spacings (to arrange tables etc.).
		///</summary>
		public static Font MonoFont {
			get { return monoFont; }
			set {
				if(monoFont == value) return;
				monoSize = MeasureFont(monoFont = value);
			}
		}

		///<summary>
		///Font dimensions for one character in DefaultFont (VariationFont
		///because it might be proportional).
		///</summary>
		public static Size DefaultFontSize { get { return formSize; } }

		///<summary>
		///Font dimensions for one character in MenuFont.
		///</summary>
		public static Size MenuFontSize { get { return menuSize; } }

		///<summary>
		///Font dimensions for one character in BoldFont.
		///</summary>
		public static Size BoldFontSize { get { return boldSize; } }

		///<summary>
		///Font dimensions for one character in MonoFont.
		///</summary>
		public static Size MonoFontSize { get { return monoSize; } }

		///<summary>
		///Width of MonoFont's character. Just short version.
		///</summary>
		public static int W { get { return MonoFontSize.Width; } }

		///<summary>
		///Height of MenuFont.
		///</summary>
		public static int H { get { return MenuFontSize.Height; } }

		///<summary>
		///Height of MenuFont.
		///</summary>
		public static int MH { get { return MenuFontSize.Height; } }

		///<summary>
		///Average of MenuFont.
		///</summary>
		public static int AW { get { return MenuFontSize.Width; } }

		///<summary>
		///Width of BoldFont's character. Just short version.
		///</summary>
		public static int BW { get { return BoldFontSize.Width; } }

		///<summary>
		///Width of DefaultFont/FormFont's character. Just short version.
		///</summary>
		public static int FW { get { return DefaultFontSize.Width; } }

		///<summary>
		///Height of DefaultFont/FormFont's character. Just short version.
		///</summary>
		public static int FH { get { return DefaultFontSize.Height; } }

		#endregion
	}
}
