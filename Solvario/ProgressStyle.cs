/*
 * Holds the look settings of a ProgressLabel (mode, font, colors, borders, spacing, radii,
 * gradients) as a style that inherits each setting from a source style unless it owns it. A bit
 * mask records, per ProgressInherit flag, whether a property reads through Source or from its own
 * field; getters consult the mask, setters clear their bit and then store. Changing the mask goes
 * through SetInherit, which copies the source's current value into each field that stops
 * inheriting, so the visible value stays put. Static presets form chains rooted at Default, each
 * owning a few values and inheriting the rest.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Solvario {
	[Props("Source,Inherit,Specialize,Mode,Render,Font,Align,PercentFormat,"
		+ "FillColor,BarColor,ForeColor,BarForeColor,BlurColor,BlurAlpha,BarBlurColor,BarBlurAlpha,"
		+ "OuterColor,OuterBorder,InnerColor,InnerBorder,InnerSpace,"
		+ "BarBorder,BlockSpace,BlockWidth,MarqueeLeave,MarqueeWidth,MarqueeRestart,AnimationSpeed,"
		+ "OuterRadius,BarRadius,FillGradient,BarGradient,FillSplit,BarSplit")]
	public class ProgressStyle: Style<ProgressStyle,ProgressLabel> {
		/// <summary>
		/// Bit mask over ProgressInherit, where a set bit means that property reads through Source.
		/// All 32 bits start set, so a new style follows its source in everything until a setter or
		/// SetInherit clears bits.
		/// </summary>
		private uint inherit = 0xFFFFFFFF;

		// === Style inheritance ===

		[Display("Inherit","Převezmi")]
		[XmlNo, RefreshProperties(RefreshProperties.Repaint), Default(ProgressInherit.All)]
		[Grid(AsLabel=true,Refresh="*"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ProgressInherit Inherit {
			get { return (ProgressInherit)inherit; }
			set {
				// Same mask or no source means nothing happens; without a source the mask cannot
				// be changed through this setter at all.
				if (inherit==(uint)value || Source==null) return;
				// SetInherit runs before the notification so listeners see final values; null
				// names no single property because any number of effective values may have
				// changed.
				SetInherit((uint)value); OnPropertyChanged(null);
			}
		}
		/// <summary>
		/// Specialize is the complement of Inherit, a set bit marking an own value. Neither mask is
		/// stored by the designer: on load each serialized property is written back, and its setter
		/// clears its own bit, rebuilding the mask.
		/// </summary>
		[Display("Specialize","Vlastní")]
		[XmlNo, RefreshProperties(RefreshProperties.Repaint), Default(ProgressInherit.None)]
		[Grid(AsLabel=true,Odd=false,Refresh="*"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ProgressInherit Specialize {
			get { return (ProgressInherit)~inherit; }
			// Specialize=FillColor, for example, becomes inherit=~FillColor, so FillColor is owned
			// and everything else follows the source.
			set { Inherit=(ProgressInherit)~(uint)value; }
		}

		/// <summary>
		/// True only when every bit in flags is set and a source exists; Inherits(Mode|Render) is
		/// false if only Mode is inherited.
		/// </summary>
		public bool Inherits( ProgressInherit flags ) {
			return Source!=null && (inherit & (uint)flags)==(uint)flags;
		}
		/// <summary>
		/// Turns the bits on or off through the Inherit setter, so leaving inheritance copies
		/// values in, and the call does nothing while Source is null.
		/// </summary>
		public void Inherits( ProgressInherit flags, bool value ) {
			Inherit = value? Inherit|flags: Inherit&~flags;
		}
		protected override void SetSource( ProgressStyle value ) {
			// Must run before base.SetSource: the Inherit setter still sees the old source and
			// freezes its current values into the own fields, so the look survives losing the
			// source. With no old source the call changes nothing.
			if (value==null) Inherit = ProgressInherit.None;
			base.SetSource(value);
		}

		/// <summary>
		/// oldi holds the bits going from inherited to own; for each, the source's current value is
		/// copied into the field, so the property keeps showing the same value once it stops
		/// reading through Source. Bits turned back on need no work, as the getter simply reads
		/// Source again. Example: inherit=~0 and value=~Mode give oldi=Mode, so only mode is
		/// copied.
		/// </summary>
		protected virtual void SetInherit( uint value ) {
			var src = Source; if (src==null) return;
			var oldi = inherit & ~value;
			// Values come through the source's public getters, so one the source inherits itself
			// is taken from further up its chain rather than from the source's own field.
			if ((oldi & (uint)ProgressInherit.Font)!=0) font = src.Font;
			if ((oldi & (uint)ProgressInherit.Align)!=0) align = src.Align;
			if ((oldi & (uint)ProgressInherit.Mode)!=0) mode = src.Mode;
			if ((oldi & (uint)ProgressInherit.Render)!=0) render = src.Render;
			if ((oldi & (uint)ProgressInherit.PercentFormat)!=0) percent = src.PercentFormat;

			if ((oldi & (uint)ProgressInherit.OuterColor)!=0) cOuter = src.OuterColor;
			if ((oldi & (uint)ProgressInherit.OuterBorder)!=0) bOuter = src.OuterBorder;
			if ((oldi & (uint)ProgressInherit.InnerColor)!=0) cInner = src.InnerColor;
			if ((oldi & (uint)ProgressInherit.InnerBorder)!=0) bInner = src.InnerBorder;
			if ((oldi & (uint)ProgressInherit.InnerSpace)!=0) sInner = src.InnerSpace;

			if ((oldi & (uint)ProgressInherit.FillColor)!=0) cFill = src.FillColor;
			if ((oldi & (uint)ProgressInherit.BarColor)!=0) cBar = src.BarColor;
			if ((oldi & (uint)ProgressInherit.BarBorder)!=0) bBar = src.BarBorder;

			if ((oldi & (uint)ProgressInherit.ForeColor)!=0) cFore = src.ForeColor;
			if ((oldi & (uint)ProgressInherit.BlurColor)!=0) cBlur = src.BlurColor;
			if ((oldi & (uint)ProgressInherit.BlurAlpha)!=0) aBlur = src.BlurAlpha;

			if ((oldi & (uint)ProgressInherit.BarForeColor)!=0) cBarFore = src.BarForeColor;
			if ((oldi & (uint)ProgressInherit.BarBlurColor)!=0) cBarBlur = src.BarBlurColor;
			if ((oldi & (uint)ProgressInherit.BarBlurAlpha)!=0) aBarBlur = src.BarBlurAlpha;

			if ((oldi & (uint)ProgressInherit.BlockSpace)!=0) sBlock = src.BlockSpace;
			if ((oldi & (uint)ProgressInherit.BlockWidth)!=0) wBlock = src.BlockWidth;

			if ((oldi & (uint)ProgressInherit.MarqueeLeave)!=0) sMarquee = src.MarqueeLeave;
			if ((oldi & (uint)ProgressInherit.MarqueeWidth)!=0) wMarquee = src.MarqueeWidth;

			if ((oldi & (uint)ProgressInherit.MarqueeRestart)!=0) iRestart = src.MarqueeRestart;
			if ((oldi & (uint)ProgressInherit.AnimationSpeed)!=0) iSpeed = src.AnimationSpeed;

			if ((oldi & (uint)ProgressInherit.OuterRadius)!=0) rOuter = src.OuterRadius;
			if ((oldi & (uint)ProgressInherit.BarRadius)!=0) rBar = src.BarRadius;

			if ((oldi & (uint)ProgressInherit.FillGradient)!=0) gFill = src.FillGradient;
			if ((oldi & (uint)ProgressInherit.BarGradient)!=0) gBar = src.BarGradient;
			if ((oldi & (uint)ProgressInherit.FillSplit)!=0) xFill = src.FillSplit;
			if ((oldi & (uint)ProgressInherit.BarSplit)!=0) xBar = src.BarSplit;

			inherit = value;
		}

		// === Style members ===

		ProgressMode mode;
		/// <summary>
		/// Every property below follows this pattern: the getter reads Source while its bit is set
		/// and the own field otherwise; the setter first makes the property own its value, then
		/// stores it.
		/// </summary>
		public ProgressMode Mode {
			get { return Inherits(ProgressInherit.Mode)? Source.Mode: mode; }
			set {
				// Order matters: clearing the bit makes SetInherit copy Source.Mode into mode,
				// which would overwrite the new value if Set ran first.
				Inherits(ProgressInherit.Mode, false);
				Set( "Mode", ref mode, value );
			}
		}
		/// <summary>
		/// ShouldSerializeX and ResetX follow the designer naming convention: only owned values are
		/// saved, and Reset hands the property back to its source rather than restoring a fixed
		/// value.
		/// </summary>
		private bool ShouldSerializeMode() { return !Inherits(ProgressInherit.Mode); }
		private void ResetMode() { Inherits(ProgressInherit.Mode, true); }

		ProgressRender render;
		public ProgressRender Render {
			// With no source Inherits is false, so the getter reads its own field whatever the
			// mask holds; Default gets the same effect from inherit=0.
			get { return Inherits(ProgressInherit.Render)? Source.Render: render; }
			set {
				Inherits(ProgressInherit.Render, false);
				Set( "Render", ref render, value );
			}
		}
		private bool ShouldSerializeRender() { return !Inherits(ProgressInherit.Render); }
		private void ResetRender() { Inherits(ProgressInherit.Render, true); }

		private string percent;
		public string PercentFormat {
			get { return Inherits(ProgressInherit.PercentFormat)? Source.PercentFormat: percent; }
			set {
				Inherits(ProgressInherit.PercentFormat, false);
				Set( "PercentFormat", ref percent, value );
			}
		}
		private bool ShouldSerializePercentFormat() { return !Inherits(ProgressInherit.PercentFormat); }
		private void ResetPercentFormat() { Inherits(ProgressInherit.PercentFormat, true); }

		private Font font;
		public Font Font {
			// An inherited Font is the source's own object, and SetInherit copies that same
			// reference, so several styles can hold one Font instance.
			get { return Inherits(ProgressInherit.Font)? Source.Font: font; }
			set {
				Inherits(ProgressInherit.Font, false);
				Set( "Font", ref font, value );
			}
		}
		private bool ShouldSerializeFont() { return !Inherits(ProgressInherit.Font); }
		private void ResetFont() { Inherits(ProgressInherit.Font, true); }

		HorizontalAlignment align;
		public HorizontalAlignment Align {
			get { return Inherits(ProgressInherit.Align)? Source.Align: align; }
			set {
				Inherits(ProgressInherit.Align, false);
				Set( "Align", ref align, value );
			}
		}
		private bool ShouldSerializeAlign() { return !Inherits(ProgressInherit.Align); }
		private void ResetAlign() { Inherits(ProgressInherit.Align, true); }

		Color cOuter;
		public Color OuterColor {
			get { return Inherits(ProgressInherit.OuterColor)? Source.OuterColor: cOuter; }
			set {
				Inherits(ProgressInherit.OuterColor, false);
				Set( "OuterColor", ref cOuter, value );
			}
		}
		private bool ShouldSerializeOuterColor() { return !Inherits(ProgressInherit.OuterColor); }
		private void ResetOuterColor() { Inherits(ProgressInherit.OuterColor, true); }

		Border bOuter;
		[Grid(Odd=false)]
		public Border OuterBorder {
			get { return Inherits(ProgressInherit.OuterBorder)? Source.OuterBorder: bOuter; }
			set {
				Inherits(ProgressInherit.OuterBorder, false);
				Set( "OuterBorder", ref bOuter, value );
			}
		}
		private bool ShouldSerializeOuterBorder() { return !Inherits(ProgressInherit.OuterBorder); }
		private void ResetOuterBorder() { Inherits(ProgressInherit.OuterBorder, true); }

		Color cInner;
		public Color InnerColor {
			get { return Inherits(ProgressInherit.InnerColor)? Source.InnerColor: cInner; }
			set {
				Inherits(ProgressInherit.InnerColor, false);
				Set( "InnerColor", ref cInner, value );
			}
		}
		private bool ShouldSerializeInnerColor() { return !Inherits(ProgressInherit.InnerColor); }
		private void ResetInnerColor() { Inherits(ProgressInherit.InnerColor, true); }

		Border bInner;
		[Grid(Odd=false)]
		public Border InnerBorder {
			get { return Inherits(ProgressInherit.InnerBorder)? Source.InnerBorder: bInner; }
			set {
				Inherits(ProgressInherit.InnerBorder, false);
				Set( "InnerBorder", ref bInner, value );
			}
		}
		private bool ShouldSerializeInnerBorder() { return !Inherits(ProgressInherit.InnerBorder); }
		private void ResetInnerBorder() { Inherits(ProgressInherit.InnerBorder, true); }
		
		int sInner;
		[Grid(Odd=false)]
		public int InnerSpace {
			get { return Inherits(ProgressInherit.InnerSpace)? Source.InnerSpace: sInner; }
			set {
				Inherits(ProgressInherit.InnerSpace, false);
				Set( "InnerSpace", ref sInner, value );
			}
		}
		private bool ShouldSerializeInnerSpace() { return !Inherits(ProgressInherit.InnerSpace); }
		private void ResetInnerSpace() { Inherits(ProgressInherit.InnerSpace, true); }

		Color cFill;
		public Color FillColor {
			get { return Inherits(ProgressInherit.FillColor)? Source.FillColor: cFill; }
			set {
				Inherits(ProgressInherit.FillColor, false);
				Set( "FillColor", ref cFill, value );
			}
		}
		private bool ShouldSerializeFillColor() { return !Inherits(ProgressInherit.FillColor); }
		private void ResetFillColor() { Inherits(ProgressInherit.FillColor, true); }

		Color cBar;
		public Color BarColor {
			get { return Inherits(ProgressInherit.BarColor)? Source.BarColor: cBar; }
			set {
				Inherits(ProgressInherit.BarColor, false);
				Set( "BarColor", ref cBar, value );
			}
		}
		private bool ShouldSerializeBarColor() { return !Inherits(ProgressInherit.BarColor); }
		private void ResetBarColor() { Inherits(ProgressInherit.BarColor, true); }

		Border bBar;
		[Grid(Odd=false)]
		public Border BarBorder {
			get { return Inherits(ProgressInherit.BarBorder)? Source.BarBorder: bBar; }
			set {
				Inherits(ProgressInherit.BarBorder, false);
				Set( "BarBorder", ref bBar, value );
			}
		}
		private bool ShouldSerializeBarBorder() { return !Inherits(ProgressInherit.BarBorder); }
		private void ResetBarBorder() { Inherits(ProgressInherit.BarBorder, true); }

		Color cFore;
		public Color ForeColor {
			get { return Inherits(ProgressInherit.ForeColor)? Source.ForeColor: cFore; }
			set {
				Inherits(ProgressInherit.ForeColor, false);
				Set( "ForeColor", ref cFore, value );
			}
		}
		private bool ShouldSerializeForeColor() { return !Inherits(ProgressInherit.ForeColor); }
		private void ResetForeColor() { Inherits(ProgressInherit.ForeColor, true); }

		Color cBlur;
		[Grid(Odd=false)]
		public Color BlurColor {
			get { return Inherits(ProgressInherit.BlurColor)? Source.BlurColor: cBlur; }
			set {
				Inherits(ProgressInherit.BlurColor, false);
				Set( "BlurColor", ref cBlur, value );
			}
		}
		private bool ShouldSerializeBlurColor() { return !Inherits(ProgressInherit.BlurColor); }
		private void ResetBlurColor() { Inherits(ProgressInherit.BlurColor, true); }

		byte aBlur;
		[Grid(Odd=false)]
		public byte BlurAlpha {
			get { return Inherits(ProgressInherit.BlurAlpha)? Source.BlurAlpha: aBlur; }
			set {
				Inherits(ProgressInherit.BlurAlpha, false);
				Set( "BlurAlpha", ref aBlur, value );
			}
		}
		private bool ShouldSerializeBlurAlpha() { return !Inherits(ProgressInherit.BlurAlpha); }
		private void ResetBlurAlpha() { Inherits(ProgressInherit.BlurAlpha, true); }

		Color cBarFore;
		public Color BarForeColor {
			get { return Inherits(ProgressInherit.BarForeColor)? Source.BarForeColor: cBarFore; }
			set {
				Inherits(ProgressInherit.BarForeColor, false);
				Set( "BarForeColor", ref cBarFore, value );
			}
		}
		private bool ShouldSerializeBarForeColor() { return !Inherits(ProgressInherit.BarForeColor); }
		private void ResetBarForeColor() { Inherits(ProgressInherit.BarForeColor, true); }

		Color cBarBlur;
		[Grid(Odd=false)]
		public Color BarBlurColor {
			get { return Inherits(ProgressInherit.BarBlurColor)? Source.BarBlurColor: cBarBlur; }
			set {
				Inherits(ProgressInherit.BarBlurColor, false);
				Set( "BarBlurColor", ref cBarBlur, value );
			}
		}
		private bool ShouldSerializeBarBlurColor() { return !Inherits(ProgressInherit.BarBlurColor); }
		private void ResetBarBlurColor() { Inherits(ProgressInherit.BarBlurColor, true); }

		byte aBarBlur;
		[Grid(Odd=false)]
		public byte BarBlurAlpha {
			get { return Inherits(ProgressInherit.BarBlurAlpha)? Source.BarBlurAlpha: aBarBlur; }
			set {
				Inherits(ProgressInherit.BarBlurAlpha, false);
				Set( "BarBlurAlpha", ref aBarBlur, value );
			}
		}
		private bool ShouldSerializeBarBlurAlpha() { return !Inherits(ProgressInherit.BarBlurAlpha); }
		private void ResetBarBlurAlpha() { Inherits(ProgressInherit.BarBlurAlpha, true); }

		int sBlock;
		public int BlockSpace {
			get { return Inherits(ProgressInherit.BlockSpace)? Source.BlockSpace: sBlock; }
			set {
				Inherits(ProgressInherit.BlockSpace, false);
				Set( "BlockSpace", ref sBlock, value );
			}
		}
		private bool ShouldSerializeBlockSpace() { return !Inherits(ProgressInherit.BlockSpace); }
		private void ResetBlockSpace() { Inherits(ProgressInherit.BlockSpace, true); }

		int wBlock;
		[Grid(Odd=false)]
		public int BlockWidth {
			get { return Inherits(ProgressInherit.BlockWidth)? Source.BlockWidth: wBlock; }
			set {
				Inherits(ProgressInherit.BlockWidth, false);
				Set( "BlockWidth", ref wBlock, value );
			}
		}
		private bool ShouldSerializeBlockWidth() { return !Inherits(ProgressInherit.BlockWidth); }
		private void ResetBlockWidth() { Inherits(ProgressInherit.BlockWidth, true); }

		int sMarquee;
		public int MarqueeLeave {
			get { return Inherits(ProgressInherit.MarqueeLeave)? Source.MarqueeLeave: sMarquee; }
			set {
				Inherits(ProgressInherit.MarqueeLeave, false);
				Set( "MarqueeLeave", ref sMarquee, value );
			}
		}
		private bool ShouldSerializeMarqueeLeave() { return !Inherits(ProgressInherit.MarqueeLeave); }
		private void ResetMarqueeLeave() { Inherits(ProgressInherit.MarqueeLeave, true); }

		int wMarquee;
		[Grid(Odd=false)]
		public int MarqueeWidth {
			get { return Inherits(ProgressInherit.MarqueeWidth)? Source.MarqueeWidth: wMarquee; }
			set {
				Inherits(ProgressInherit.MarqueeWidth, false);
				Set( "MarqueeWidth", ref wMarquee, value );
			}
		}
		private bool ShouldSerializeMarqueeWidth() { return !Inherits(ProgressInherit.MarqueeWidth); }
		private void ResetMarqueeWidth() { Inherits(ProgressInherit.MarqueeWidth, true); }

		int iRestart;
		[Grid(Odd=false)]
		public int MarqueeRestart {
			get { return Inherits(ProgressInherit.MarqueeRestart)? Source.MarqueeRestart: iRestart; }
			set {
				Inherits(ProgressInherit.MarqueeRestart, false);
				Set( "MarqueeRestart", ref iRestart, value );
			}
		}
		private bool ShouldSerializeMarqueeRestart() { return !Inherits(ProgressInherit.MarqueeRestart); }
		private void ResetMarqueeRestart() { Inherits(ProgressInherit.MarqueeRestart, true); }

		int iSpeed;
		public int AnimationSpeed {
			get { return Inherits(ProgressInherit.AnimationSpeed)? Source.AnimationSpeed: iSpeed; }
			set {
				Inherits(ProgressInherit.AnimationSpeed, false);
				Set( "AnimationSpeed", ref iSpeed, value );
			}
		}
		private bool ShouldSerializeAnimationSpeed() { return !Inherits(ProgressInherit.AnimationSpeed); }
		private void ResetAnimationSpeed() { Inherits(ProgressInherit.AnimationSpeed, true); }

		float rOuter;
		public float OuterRadius {
			get { return Inherits(ProgressInherit.OuterRadius)? Source.OuterRadius: rOuter; }
			set {
				Inherits(ProgressInherit.OuterRadius, false);
				Set( "OuterRadius", ref rOuter, value );
			}
		}
		private bool ShouldSerializeOuterRadius() { return !Inherits(ProgressInherit.OuterRadius); }
		private void ResetOuterRadius() { Inherits(ProgressInherit.OuterRadius, true); }

		float rBar;
		[Grid(Odd=false)]
		public float BarRadius {
			get { return Inherits(ProgressInherit.BarRadius)? Source.BarRadius: rBar; }
			set {
				Inherits(ProgressInherit.BarRadius, false);
				Set( "BarRadius", ref rBar, value );
			}
		}
		private bool ShouldSerializeBarRadius() { return !Inherits(ProgressInherit.BarRadius); }
		private void ResetBarRadius() { Inherits(ProgressInherit.BarRadius, true); }

		int gFill;
		public int FillGradient {
			get { return Inherits(ProgressInherit.FillGradient)? Source.FillGradient: gFill; }
			set {
				Inherits(ProgressInherit.FillGradient, false);
				Set( "FillGradient", ref gFill, value );
			}
		}
		private bool ShouldSerializeFillGradient() { return !Inherits(ProgressInherit.FillGradient); }
		private void ResetFillGradient() { Inherits(ProgressInherit.FillGradient, true); }

		int gBar;
		[Grid(Odd=false)]
		public int BarGradient {
			get { return Inherits(ProgressInherit.BarGradient)? Source.BarGradient: gBar; }
			set {
				Inherits(ProgressInherit.BarGradient, false);
				Set( "BarGradient", ref gBar, value );
			}
		}
		private bool ShouldSerializeBarGradient() { return !Inherits(ProgressInherit.BarGradient); }
		private void ResetBarGradient() { Inherits(ProgressInherit.BarGradient, true); }

		int xFill;
		public int FillSplit {
			get { return Inherits(ProgressInherit.FillSplit)? Source.FillSplit: xFill; }
			set {
				Inherits(ProgressInherit.FillSplit, false);
				Set( "FillSplit", ref xFill, value );
			}
		}
		private bool ShouldSerializeFillSplit() { return !Inherits(ProgressInherit.FillSplit); }
		private void ResetFillSplit() { Inherits(ProgressInherit.FillSplit, true); }

		int xBar;
		[Grid(Odd=false)]
		public int BarSplit {
			// Reads can walk several levels: CustomGood.BarSplit passes through CustomLabel and
			// Custom to Default, whose xBar is 3.
			get { return Inherits(ProgressInherit.BarSplit)? Source.BarSplit: xBar; }
			set {
				Inherits(ProgressInherit.BarSplit, false);
				Set( "BarSplit", ref xBar, value );
			}
		}
		private bool ShouldSerializeBarSplit() { return !Inherits(ProgressInherit.BarSplit); }
		private void ResetBarSplit() { Inherits(ProgressInherit.BarSplit, true); }

		// === Constructors ===

		public ProgressStyle(): base("", Default) {}
		/// <summary>
		/// Named styles take Default as source and, with every mask bit set, inherit all of it.
		/// </summary>
		public ProgressStyle( string name ): base(name, Default) {}
		/// <summary>
		/// A null source falls back to Default, so a preset declared above its source in this class
		/// would quietly derive from Default.
		/// </summary>
		public ProgressStyle( string name, ProgressStyle src ): base(name,src??Default) {}
		/// <summary>
		/// An empty or null source name becomes "Default"; if Source is still null after the base
		/// constructor, the Default object is assigned.
		/// </summary>
		public ProgressStyle( string name, string src ): base(name,STR.IsEmptyOrNull(src)?"Default":src) { if (Source==null) Source=Default; }
		/// <summary>
		/// spec lists the properties to own: SetInherit(~spec) clears those bits and copies the
		/// source's current values, so the style starts looking like its source. With
		/// spec=FillColor, cFill gets src.FillColor and the rest stays inherited.
		/// </summary>
		public ProgressStyle( string name, ProgressStyle src, ProgressInherit spec ): base(name,src??Default) { SetInherit(~(uint)spec); }
		/// <summary>
		/// Source is settled before SetInherit, which would do nothing without one.
		/// </summary>
		public ProgressStyle( string name, string src, ProgressInherit spec ): base(
			name,STR.IsEmptyOrNull(src)?"Default":src) { if (Source==null) Source=Default; SetInherit(~(uint)spec); }
		/// <summary>
		/// For a style owned by a label; src is passed on without the Default fallback the public
		/// constructors apply.
		/// </summary>
		protected internal ProgressStyle( ProgressLabel owner, ProgressStyle src ): base(owner,src) {}

		/// <summary>
		/// When no style has that name, a new one is created with Default as its source.
		/// </summary>
		public static ProgressStyle GetNamedOrCreate( string name ) {
			var ret = GetNamed(name);
			if (ret==null) ret=new ProgressStyle(name);
			return ret;
		}
		/// <summary>
		/// Owned styles show their source's name, stand-alone ones their own.
		/// </summary>
		public override string ToString() {
			return Owner==null? Name: SourceName;
		}

		// === Preset styles ===

		public static readonly new ProgressStyle Default = new ProgressStyle("Default") {
			inherit=0, Align=HorizontalAlignment.Center,
			cOuter=SystemColors.ButtonShadow, cInner=SystemColors.ButtonHighlight,
			cFill=SystemColors.ButtonFace, cBar=SystemColors.Highlight,
			cFore=SystemColors.ControlText, cBarFore=SystemColors.ControlText,
			cBlur=SystemColors.ButtonFace, cBarBlur=SystemColors.ButtonFace,
			bOuter=Border.Solid, bInner=Border.Solid,
			mode=ProgressMode.Continuous, render=ProgressRender.Theme,
			sInner=0, sBlock=1, wBlock=8, sMarquee=10, wMarquee=15, iRestart=100, iSpeed=100,
			rOuter=2, rBar=0, gFill=15, gBar=15, xFill=3, xBar=3,
			percent="{0}%"
		};
		/// <summary>
		/// Presets write private fields in their initializers, skipping SetInherit, so nothing is
		/// copied from the source; inherit=~X owns only X and inherits the rest. Default, above,
		/// was constructed while Default was still null, and its inherit=0 makes it read every
		/// value from its own fields.
		/// </summary>
		public static readonly ProgressStyle Marquee = new ProgressStyle("Marquee") {
			mode=ProgressMode.Marquee, inherit=~(uint)ProgressInherit.Mode
		};
		/// <summary>
		/// Owns mode, render, inner border, outer radius, fill gradient and fill split, zeroing the
		/// last three; colors and font still come from Default.
		/// </summary>
		public static readonly ProgressStyle Label = new ProgressStyle("Label") {
			inherit=~(uint)(ProgressInherit.Mode|ProgressInherit.Render|ProgressInherit.InnerBorder
				|ProgressInherit.OuterRadius|ProgressInherit.FillGradient|ProgressInherit.FillSplit),
			mode=ProgressMode.Label, render=ProgressRender.Clean, bInner=Border.None,
			rOuter=0, gFill=0, xFill=0
		};
		/// <summary>
		/// Same as Label except for its own YellowGreen fill color.
		/// </summary>
		public static readonly ProgressStyle Good = new ProgressStyle("Good", Label) {
			inherit=~(uint)ProgressInherit.FillColor,
			cFill=Color.YellowGreen
		};
		/// <summary>
		/// Owns fill, fore, blur color and blur alpha; everything else follows Label and, beyond
		/// it, Default.
		/// </summary>
		public static readonly ProgressStyle Error = new ProgressStyle("Error", Label) {
			inherit=~(uint)(ProgressInherit.FillColor|ProgressInherit.ForeColor|ProgressInherit.BlurColor|ProgressInherit.BlurAlpha),
			cFill=Color.Red, cFore=Color.White, cBlur=Color.Black, aBlur=160
		};

		/// <summary>
		/// Owns render, bar color and inner border; all else follows Default.
		/// </summary>
		public static readonly ProgressStyle Custom = new ProgressStyle("Custom") {
			inherit=~(uint)(ProgressInherit.Render|ProgressInherit.BarColor|ProgressInherit.InnerBorder),
			render=ProgressRender.ClearType, cBar=Color.YellowGreen, bInner=Border.None
		};
		/// <summary>
		/// Custom's derived presets read through Custom, so a run-time change to its render, bar
		/// color or inner border reaches each of them that does not own that value.
		/// </summary>
		public static readonly ProgressStyle CustomBlocks = new ProgressStyle("CustomBlocks",Custom) {
			mode=ProgressMode.Blocks, inherit=~(uint)ProgressInherit.Mode
		};
		public static readonly ProgressStyle CustomMarquee = new ProgressStyle("CustomMarquee", Custom) {
			mode=ProgressMode.Marquee, inherit=~(uint)ProgressInherit.Mode
		};
		/// <summary>
		/// Owns InnerBorder with the same None Custom has, so later changes to Custom's inner
		/// border no longer reach it.
		/// </summary>
		public static readonly ProgressStyle CustomLabel = new ProgressStyle("CustomLabel", Custom) {
			inherit=~(uint)(ProgressInherit.Mode|ProgressInherit.InnerBorder|ProgressInherit.FillGradient|ProgressInherit.FillSplit),
			mode=ProgressMode.Label, bInner=Border.None, gFill=0, xFill=0
		};
		/// <summary>
		/// Like CustomLabel with its own YellowGreen fill, built the same way Good is built on
		/// Label.
		/// </summary>
		public static readonly ProgressStyle CustomGood = new ProgressStyle("CustomGood", CustomLabel) {
			inherit=~(uint)ProgressInherit.FillColor,
			cFill=Color.YellowGreen
		};
		public static readonly ProgressStyle CustomError = new ProgressStyle("CustomError", CustomLabel) {
			inherit=~(uint)(ProgressInherit.FillColor|ProgressInherit.ForeColor|ProgressInherit.BlurColor|ProgressInherit.BlurAlpha),
			cFill=Color.Red, cFore=Color.White, cBlur=Color.Black, aBlur=160
		};

		/// <summary>
		/// Owns nine values; rOuter=2 equals Default's radius but, being owned, stays 2 if
		/// Default's changes.
		/// </summary>
		public static readonly ProgressStyle Clean = new ProgressStyle("Clean") {
			inherit=~(uint)(ProgressInherit.Render|ProgressInherit.BarForeColor|ProgressInherit.InnerBorder
				|ProgressInherit.InnerSpace|ProgressInherit.OuterRadius|ProgressInherit.FillGradient
				|ProgressInherit.BarGradient|ProgressInherit.FillSplit|ProgressInherit.BarSplit),
			render=ProgressRender.Clean, bInner=Border.None, rOuter=2,
			sInner=1, cBarFore=SystemColors.HighlightText, gFill=0, xFill=0, gBar=0, xBar=0
		};
		/// <summary>
		/// Adds its own mode and bar blur color and alpha on top of Clean.
		/// </summary>
		public static readonly ProgressStyle CleanBlocks = new ProgressStyle("CleanBlocks", Clean) {
			inherit=~(uint)(ProgressInherit.Mode|ProgressInherit.BarBlurColor|ProgressInherit.BarBlurAlpha),
			mode=ProgressMode.Blocks, cBarBlur=SystemColors.Highlight, aBarBlur=160
		};
		public static readonly ProgressStyle CleanMarquee = new ProgressStyle("CleanMarquee", Clean) {
			mode=ProgressMode.Marquee, inherit=~(uint)ProgressInherit.Mode
		};
		public static readonly ProgressStyle CleanLabel = new ProgressStyle("CleanLabel", Clean) {
			mode=ProgressMode.Label, inherit=~(uint)ProgressInherit.Mode
		};

		/// <summary>
		/// Owns only Render; SystemMarquee and SystemLabel below add their own mode.
		/// </summary>
		public static readonly ProgressStyle System = new ProgressStyle("System") {
			render=ProgressRender.System, inherit=~(uint)ProgressInherit.Render
		};
		public static readonly ProgressStyle SystemMarquee = new ProgressStyle("SystemMarquee", System) {
			mode=ProgressMode.Marquee, inherit=~(uint)ProgressInherit.Mode
		};
		public static readonly ProgressStyle SystemLabel = new ProgressStyle("SystemLabel", System) {
			mode=ProgressMode.Label, inherit=~(uint)ProgressInherit.Mode
		};
	}
}
