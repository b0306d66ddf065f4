/*
 * Defines a button look whose eighteen drawing parameters are each either held locally or taken
 * from a primary Source style or, failing that, from a secondary Source2 style, as chosen per
 * parameter by two bit masks. Every property getter asks Inherits which style supplies its flag,
 * then either reads that style's property, which may walk further up the chain, or returns its own
 * field. Turning inheritance off for a bit first copies the value currently inherited into the
 * local field, so the look stays the same. Setters clear the bit before storing. Hover, Press,
 * Focus and Disabled sub-styles are created on first use from this style or from the matching
 * sub-style of Source. The static constructor builds the root Default style and the System, Theme,
 * Custom and User presets on top of it.
 */
using System.Drawing;
using System.ComponentModel;

namespace Solvario
{
	/// <summary>
	/// The second list differs from the first: it names SourceName and Source2Name instead of
	/// Source and Source2, and it leaves out Inherit and Specialize, which are also marked XmlNo.
	/// </summary>
	[PropsAttribute

		(

		"Source,Inherit,Specialize,Source2,Inherit2,Render,Font,ForeColor,BlurColor,BlurAlpha,"

			+ "FillColor,FillGradient,FillSplit,"

			+ "OuterRadius,OuterSpace,OuterColor,OuterBorder,"

			+ "MiddleColor,MiddleBorder,InnerColor,InnerBorder,"

			+ "TextOffset,Hover,Press"

		)

	,XmlPropsAttribute

		(

		"SourceName,Source2Name,Inherit2,Render,Font,ForeColor,BlurColor,BlurAlpha,"

			+ "FillColor,FillGradient,FillSplit,"

			+ "OuterRadius,OuterSpace,OuterColor,OuterBorder,"

			+ "MiddleColor,MiddleBorder,InnerColor,InnerBorder,"

			+ "TextOffset,Hover,Press"

		)

]
	public class ButtonStyle : Style2<ButtonStyle, FireButton>
	{
		#region Inherit

		/// <summary>
		/// A set bit means that parameter is read from Source. It starts all-set, so a new style
		/// mirrors its source completely until something is specialised.
		/// </summary>
		uint inherit = ~0U;

				/// <summary>Parametry převzaté ze Source</summary>
				[Display("Inherit", "Převezmi")]
				[XmlNo]
				[RefreshProperties(RefreshProperties.Repaint)]
				[Default(ButtonInherit.All)]
				[Grid(AsLabel = true, Refresh = "*")]
				[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
				public ButtonInherit Inherit
		{
			get { return (ButtonInherit)inherit; }
			set
			{
				// Without a Source the mask is frozen, so assigning Inherit on a root style is
				// ignored. OnPropertyChanged gets no single name, since any inherited value may
				// have changed.
				if (inherit == (uint)value || Source == null) return;
				SetInherit((uint)value);
				OnPropertyChanged(null);
			}
		}

		/// <summary>Vlastní parametry (doplněk k Inherit)</summary>
		[Display("Specialize", "Vlastní")]
		[XmlNo]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Default(ButtonInherit.None)]
		[Grid(AsLabel = true, Odd = false, Refresh = "*")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ButtonInherit Specialize
		{
			// Specialize is just the complement of the mask. For example, if only the Font bit is
			// cleared in Inherit, Specialize reports Font alone, and assigning it writes the
			// complement back through Inherit.
			get { return (ButtonInherit)~inherit; }
			set { Inherit = (ButtonInherit)~(uint)value; }
		}

		/// <summary>Styl, ze kterého se dané parametry dědí, jinak <see langword="null"/></summary>
		public ButtonStyle Inherits(ButtonInherit flags)
		{
			// Source takes precedence: Source2 is consulted only when Source is absent or lacks at
			// least one requested bit. All requested bits must be inherited from the same style,
			// otherwise null means "use own fields".
			if (Source == null || (inherit & (uint)flags) != (uint)flags)
				if (Source2 == null || (inherit2 & (uint)flags) != (uint)flags) return null;
				else return Source2;
			return Source;
		}

		/// <summary>
		/// This is asymmetric on purpose. True re-enables only Source inheritance, while false
		/// clears the flags from both masks so the local field is what the getter reads.
		/// </summary>
		public void Inherits(ButtonInherit flags, bool value)
		{
			if (value)
			{
				Inherit |= flags;
				return;
			}
			Inherit = (ButtonInherit)(uint)((uint)Inherit & ~(uint)flags);
			Inherit2 = (ButtonInherit)(uint)((uint)Inherit2 & ~(uint)flags);
		}

		protected override void SetSource(ButtonStyle value)
		{
			// Clearing the mask must happen before base.SetSource. While the old Source is still
			// set, the Inherit setter copies its values into the local fields. Done afterwards,
			// the setter would return early and the getters would fall back to fields that were
			// never filled.
			if (value == null) Inherit = ButtonInherit.None;
			base.SetSource(value);
		}

		protected virtual void SetInherit(uint value)
		{
			var src = Source;

			if (src == null) return;
			// Only bits that stop being inherited need copying, because newly inherited bits are
			// read live from Source. For example, with inherit = 0b111 and value = 0b101, what =
			// 0b010, so only the font is copied.
			CopyFrom(src, inherit & ~value);
			inherit = value;
		}

		/// <summary>
		/// The bit positions here decide which field each flag refreshes: what = 5 copies render
		/// and cFore. Each value is read through src's getter, so it is already resolved through
		/// src's own chain.
		/// </summary>
		protected void CopyFrom(ButtonStyle src, uint what)
		{
			if ((what & 1U) != 0) render = src.Render;
			if ((what & 2U) != 0) font = src.Font;
			if ((what & 4U) != 0) cFore = src.ForeColor;
			if ((what & 8U) != 0) cBlur = src.BlurColor;
			if ((what & 16U) != 0) aBlur = src.BlurAlpha;
			if ((what & 32U) != 0) cFill = src.FillColor;
			if ((what & 64U) != 0) gFill = src.FillGradient;
			if ((what & 128U) != 0) xFill = src.FillSplit;
			if ((what & 256U) != 0) rOuter = src.OuterRadius;
			if ((what & 512U) != 0) sOuter = src.OuterSpace;
			if ((what & 1024U) != 0) cOuter = src.OuterColor;
			if ((what & 2048U) != 0) bOuter = src.OuterBorder;
			if ((what & 4096U) != 0) cMiddle = src.MiddleColor;
			if ((what & 8192U) != 0) bMiddle = src.MiddleBorder;
			if ((what & 16384U) != 0) cInner = src.InnerColor;
			if ((what & 32768U) != 0) bInner = src.InnerBorder;
			if ((what & 65536U) != 0) txoff = src.TextOffset;
			if ((what & 131072U) != 0) cLabel = src.LabelColor;
		}

				#endregion

		#region Inherit2

		/// <summary>
		/// This mask starts empty, so nothing comes from Source2 until bits are set explicitly.
		/// </summary>
		uint inherit2;

				/// <summary>Parametry převzaté ze Source2</summary>
				[XmlA("from2")]
		[Display("Inherit #2", "Převezmi #2")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Default(ButtonInherit.None)]
		[Grid(AsLabel = true, Refresh = "*")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ButtonInherit Inherit2
		{
			get { return (ButtonInherit)inherit2; }
			set
			{
				// This has the same guard as Inherit, but against Source2, so without a secondary
				// source the mask is left as is.
				if (inherit2 == (uint)value || Source2 == null) return;
				SetInherit2((uint)value);
				OnPropertyChanged(null);
			}
		}

		/// <summary>Zda se dané parametry dědí ze Source2</summary>
		public bool Inherits2(ButtonInherit flags)
		{
			// Unlike Inherits, this ignores Source. A bit may be set here and still be supplied by
			// Source, which wins in Inherits.
			return Source2 != null && (inherit2 & (uint)flags) == (uint)flags;
		}

		public void Inherits2(ButtonInherit flags, bool value)
		{
			Inherit2 = value ? Inherit2 | flags :
				(ButtonInherit)(uint)((uint)Inherit2 & ~(uint)flags);
		}

		protected override void SetSource2(ButtonStyle value)
		{
			// This has the same ordering reason as SetSource: the values leaving Source2 are
			// captured while it is still assigned.
			if (value == null) Inherit2 = ButtonInherit.None;
			base.SetSource2(value);
		}

		protected virtual void SetInherit2(uint value)
		{
			var src = Source2;

			if (src == null) return;
			// Bits still inherited from Source are skipped, because Source overrides Source2 in
			// Inherits and will refresh the field itself if its bit is later cleared. For example,
			// inherit = 0b01, inherit2 = 0b11 and value = 0 copies only bit 0b10.
			CopyFrom(src, inherit2 & ~value & ~inherit);
			inherit2 = value;
		}

				#endregion

		#region Literal

		/// <summary>
		/// These are the local values, used only while the matching bit is inherited from neither
		/// source. Otherwise they may be stale until SetInherit or SetInherit2 refreshes them.
		/// </summary>
		ButtonRender render;
		Font font;
		Point txoff;
		Color cFore;
		Color cBlur;
		Color cFill;
		Color cOuter;
		Color cMiddle;
		Color cInner;
		Color cLabel;
		int gFill;
		int xFill;
		int sOuter;
		float rOuter;
		byte aBlur;
		Border bOuter;
		Border bMiddle;
		Border bInner;

		/// <summary>Způsob vykreslení</summary>
		public ButtonRender Render
		{
			get
			{
				// If s is non-null its getter is called, which may recurse up several levels of
				// Source until a style with its own value is found.
				var s = Inherits(ButtonInherit.Render);
				return s == null ? render : s.Render;
			}
			set
			{
				// Clearing the bit first pulls the inherited value into render and makes the
				// getter read the field that Set is about to store.
				Inherits(ButtonInherit.Render, false);
				Set(nameof(Render), ref render, value);
			}
		}

		/// <summary>
		/// These follow the designer's ShouldSerialize/Reset pattern. A value is written only when
		/// it is the style's own, and resetting restores inheritance from Source, which has no
		/// effect on a style without Source.
		/// </summary>
		bool ShouldSerializeRender() { return Inherits(ButtonInherit.Render) == null; }
		void ResetRender() { Inherits(ButtonInherit.Render, true); }

		/// <summary>Písmo textu</summary>
		public Font Font
		{
			get
			{
				var s = Inherits(ButtonInherit.Font);
				return s == null ? font : s.Font;
			}
			set
			{
				Inherits(ButtonInherit.Font, false);
				Set(nameof(Font), ref font, value);
			}
		}

		bool ShouldSerializeFont() { return Inherits(ButtonInherit.Font) == null; }
		void ResetFont() { Inherits(ButtonInherit.Font, true); }

		/// <summary>Posun textu</summary>
		public Point TextOffset
		{
			get
			{
				var s = Inherits(ButtonInherit.TextOffset);
				return s == null ? txoff : s.TextOffset;
			}
			set
			{
				Inherits(ButtonInherit.TextOffset, false);
				Set(nameof(TextOffset), ref txoff, value);
			}
		}

		bool ShouldSerializeTextOffset() { return Inherits(ButtonInherit.TextOffset) == null; }
		void ResetTextOffset() { Inherits(ButtonInherit.TextOffset, true); }

		/// <summary>Barva popisku</summary>
		public Color LabelColor
		{
			get
			{
				var s = Inherits(ButtonInherit.LabelColor);
				return s == null ? cLabel : s.LabelColor;
			}
			set
			{
				Inherits(ButtonInherit.LabelColor, false);
				// The stored field is cLabel. The value is then returned by the LabelColor getter
				// unless the LabelColor bit is inherited.
				Set(nameof(ForeColor), ref cLabel, value);
			}
		}

		bool ShouldSerializeLabelColor() { return Inherits(ButtonInherit.LabelColor) == null; }
		void ResetLabelColor() { Inherits(ButtonInherit.LabelColor, true); }

		/// <summary>Barva textu</summary>
		public Color ForeColor
		{
			get
			{
				var s = Inherits(ButtonInherit.ForeColor);
				return s == null ? cFore : s.ForeColor;
			}
			set
			{
				Inherits(ButtonInherit.ForeColor, false);
				Set(nameof(ForeColor), ref cFore, value);
			}
		}

		bool ShouldSerializeForeColor() { return Inherits(ButtonInherit.ForeColor) == null; }
		void ResetForeColor() { Inherits(ButtonInherit.ForeColor, true); }

		/// <summary>Barva podkresu textu</summary>
		[Grid(Odd = false)]
		public Color BlurColor
		{
			get
			{
				var s = Inherits(ButtonInherit.BlurColor);
				return s == null ? cBlur : s.BlurColor;
			}
			set
			{
				Inherits(ButtonInherit.BlurColor, false);
				Set(nameof(BlurColor), ref cBlur, value);
			}
		}

		bool ShouldSerializeBlurColor() { return Inherits(ButtonInherit.BlurColor) == null; }
		void ResetBlurColor() { Inherits(ButtonInherit.BlurColor, true); }

		/// <summary>Průhlednost podkresu textu</summary>
		[Grid(Odd = false)]
		public byte BlurAlpha
		{
			get
			{
				var s = Inherits(ButtonInherit.BlurAlpha);
				return s == null ? aBlur : s.BlurAlpha;
			}
			set
			{
				Inherits(ButtonInherit.BlurAlpha, false);
				Set(nameof(BlurAlpha), ref aBlur, value);
			}
		}

		bool ShouldSerializeBlurAlpha() { return Inherits(ButtonInherit.BlurAlpha) == null; }
		void ResetBlurAlpha() { Inherits(ButtonInherit.BlurAlpha, true); }

		/// <summary>Barva výplně</summary>
		public Color FillColor
		{
			get
			{
				var s = Inherits(ButtonInherit.FillColor);
				return s == null ? cFill : s.FillColor;
			}
			set
			{
				Inherits(ButtonInherit.FillColor, false);
				Set(nameof(FillColor), ref cFill, value);
			}
		}

		bool ShouldSerializeFillColor() { return Inherits(ButtonInherit.FillColor) == null; }
		void ResetFillColor() { Inherits(ButtonInherit.FillColor, true); }

		/// <summary>Přechod barvy výplně</summary>
		public int FillGradient
		{
			get
			{
				var s = Inherits(ButtonInherit.FillGradient);
				return s == null ? gFill : s.FillGradient;
			}
			set
			{
				Inherits(ButtonInherit.FillGradient, false);
				Set(nameof(FillGradient), ref gFill, value);
			}
		}

		bool ShouldSerializeFillGradient() { return Inherits(ButtonInherit.FillGradient) == null; }
		void ResetFillGradient() { Inherits(ButtonInherit.FillGradient, true); }

		/// <summary>Rozdělení přechodu výplně</summary>
		public int FillSplit
		{
			get
			{
				var s = Inherits(ButtonInherit.FillSplit);
				return s == null ? xFill : s.FillSplit;
			}
			set
			{
				Inherits(ButtonInherit.FillSplit, false);
				Set(nameof(FillSplit), ref xFill, value);
			}
		}

		bool ShouldSerializeFillSplit() { return Inherits(ButtonInherit.FillSplit) == null; }
		void ResetFillSplit() { Inherits(ButtonInherit.FillSplit, true); }

		/// <summary>Poloměr rohu</summary>
		public float OuterRadius
		{
			get
			{
				var s = Inherits(ButtonInherit.OuterRadius);
				return s == null ? rOuter : s.OuterRadius;
			}
			set
			{
				Inherits(ButtonInherit.OuterRadius, false);
				Set(nameof(OuterRadius), ref rOuter, value);
			}
		}

		bool ShouldSerializeOuterRadius() { return Inherits(ButtonInherit.OuterRadius) == null; }
		void ResetOuterRadius() { Inherits(ButtonInherit.OuterRadius, true); }

		/// <summary>Mezera od okraje tlačítka</summary>
		public int OuterSpace
		{
			get
			{
				var s = Inherits(ButtonInherit.OuterSpace);
				return s == null ? sOuter : s.OuterSpace;
			}
			set
			{
				Inherits(ButtonInherit.OuterSpace, false);
				Set(nameof(OuterSpace), ref sOuter, value);
			}
		}

		bool ShouldSerializeOuterSpace() { return Inherits(ButtonInherit.OuterSpace) == null; }
		void ResetOuterSpace() { Inherits(ButtonInherit.OuterSpace, true); }

		/// <summary>Styl vnějšího okraje</summary>
		public Border OuterBorder
		{
			get
			{
				var s = Inherits(ButtonInherit.OuterBorder);
				return s == null ? bOuter : s.OuterBorder;
			}
			set
			{
				Inherits(ButtonInherit.OuterBorder, false);
				Set(nameof(OuterBorder), ref bOuter, value);
			}
		}

		bool ShouldSerializeOuterBorder() { return Inherits(ButtonInherit.OuterBorder) == null; }
		void ResetOuterBorder() { Inherits(ButtonInherit.OuterBorder, true); }

		/// <summary>Barva vnějšího okraje</summary>
		[Grid(Odd = false)]
		public Color OuterColor
		{
			get
			{
				var s = Inherits(ButtonInherit.OuterColor);
				return s == null ? cOuter : s.OuterColor;
			}
			set
			{
				Inherits(ButtonInherit.OuterColor, false);
				Set(nameof(OuterColor), ref cOuter, value);
			}
		}

		bool ShouldSerializeOuterColor() { return Inherits(ButtonInherit.OuterColor) == null; }
		void ResetOuterColor() { Inherits(ButtonInherit.OuterColor, true); }

		/// <summary>Styl prostředního okraje</summary>
		public Border MiddleBorder
		{
			get
			{
				var s = Inherits(ButtonInherit.MiddleBorder);
				return s == null ? bMiddle : s.MiddleBorder;
			}
			set
			{
				Inherits(ButtonInherit.MiddleBorder, false);
				Set(nameof(MiddleBorder), ref bMiddle, value);
			}
		}

		bool ShouldSerializeMiddleBorder() { return Inherits(ButtonInherit.MiddleBorder) == null; }
		void ResetMiddleBorder() { Inherits(ButtonInherit.MiddleBorder, true); }

		/// <summary>Barva prostředního okraje</summary>
		[Grid(Odd = false)]
		public Color MiddleColor
		{
			get
			{
				var s = Inherits(ButtonInherit.MiddleColor);
				return s == null ? cMiddle : s.MiddleColor;
			}
			set
			{
				Inherits(ButtonInherit.MiddleColor, false);
				Set(nameof(MiddleColor), ref cMiddle, value);
			}
		}

		bool ShouldSerializeMiddleColor() { return Inherits(ButtonInherit.MiddleColor) == null; }
		void ResetMiddleColor() { Inherits(ButtonInherit.MiddleColor, true); }

		/// <summary>Styl vnitřního okraje</summary>
		public Border InnerBorder
		{
			get
			{
				var s = Inherits(ButtonInherit.InnerBorder);
				return s == null ? bInner : s.InnerBorder;
			}
			set
			{
				Inherits(ButtonInherit.InnerBorder, false);
				Set(nameof(InnerBorder), ref bInner, value);
			}
		}

		bool ShouldSerializeInnerBorder() { return Inherits(ButtonInherit.InnerBorder) == null; }
		void ResetInnerBorder() { Inherits(ButtonInherit.InnerBorder, true); }
		/// <summary>Barva vnitřního okraje</summary>
		[Grid(Odd = false)]
		public Color InnerColor
		{
			get
			{
				var s = Inherits(ButtonInherit.InnerColor);
				return s == null ? cInner : s.InnerColor;
			}
			set
			{
				Inherits(ButtonInherit.InnerColor, false);
				Set(nameof(InnerColor), ref cInner, value);
			}
		}

		bool ShouldSerializeInnerColor() { return Inherits(ButtonInherit.InnerColor) == null; }
		void ResetInnerColor() { Inherits(ButtonInherit.InnerColor, true); }

				#endregion

		#region Submenu

		/// <summary>
		/// These are null until first read, then created by the getters below.
		/// </summary>
		ButtonStyle hover;
		ButtonStyle press;
		ButtonStyle focus;
		ButtonStyle disabled;

		/// <summary>Styl při najetí myší</summary>
		[Grid(Ex = true)]
		[Display("Hover Style")]
		public ButtonStyle Hover
		{
			// With no Source, the hover style derives from this style itself. Otherwise it derives
			// from Source.Hover, so state styles follow the same chain as the base style. Reading
			// it may therefore also create Source's hover style.
			get { return hover ?? (hover = new ButtonStyle("", Source == null ? this : Source.Hover)); }
			set { hover = value; }
		}

		/// <summary>Styl při stisku</summary>
		[Grid(Ex = true)]
		[Display("Pressed Style")]
		public ButtonStyle Press
		{
			get { return press ?? (press = new ButtonStyle("", Source == null ? this : Source.Press)); }
			set { press = value; }
		}

		/// <summary>Styl při zaměření</summary>
		[Grid(Ex = true)]
		[Display("Focused Style")]
		public ButtonStyle Focus
		{
			// Without a Source, focus falls back to Hover, so focus initially looks like hover.
			get { return focus ?? (focus = new ButtonStyle("", Source == null ? Hover : Source.Focus)); }
			set { focus = value; }
		}

		/// <summary>Styl zakázaného tlačítka</summary>
		[Grid(Ex = true)]
		[Display("Disabled Style")]
		public ButtonStyle Disabled
		{
			get { return disabled ?? (disabled = new ButtonStyle("", Source == null ? this : Source.Disabled)); }
			set { disabled = value; }
		}

				#endregion

		#region Statics

		public static readonly ButtonStyle Default;
		public static readonly ButtonStyle System;
		public static readonly ButtonStyle Theme;
		public static readonly ButtonStyle Custom;
		public static readonly ButtonStyle User;

		/// <summary>Vrátí styl podle jména, nebo vytvoří nový</summary>
		public static ButtonStyle GetNamedOrCreate(string name)
		{
			// A style created here gets Default as its Source.
			return GetNamed(name) ?? new ButtonStyle(name);
		}

				#endregion

		/// <summary>
		/// Default is still null while Default itself is being constructed, so the root style
		/// receives no source. All later styles receive the finished Default.
		/// </summary>
		public ButtonStyle() : base("", Default) { }
		public ButtonStyle(string name) : base(name, Default) { }
		public ButtonStyle(string name, ButtonStyle src) : base(name, src == null ? Default : src) { }

		public ButtonStyle(string name, string src) :
			base(name, STR.IsEmptyOrNull(src) ? "Default" : src)
		{
			// The source name defaults to "Default". If the base still leaves Source null, Default
			// is assigned directly so the style always has a root to inherit from.
			if (Source == null) Source = Default;
		}

		public ButtonStyle(string name, ButtonStyle src, ButtonInherit spec) :
			base(name, src == null ? Default : src)
		{
			// spec lists the parameters the style keeps as its own. SetInherit copies exactly
			// those from src into the fields and marks the rest inherited. It is called directly,
			// so no change notification is raised and it works even when the mask is unchanged.
			SetInherit(~(uint)spec);
		}

		public ButtonStyle(string name, string src, ButtonInherit spec) :
			base(name, STR.IsEmptyOrNull(src) ? "Default" : src)
		{
			if (Source == null) Source = Default;
			SetInherit(~(uint)spec);
		}

		internal protected ButtonStyle(FireButton owner, ButtonStyle src) : base(owner, src) { }

		public override string ToString()
		{
			// A style attached to an owner shows the name of its source, and a free-standing style
			// shows its own name.
			return Owner != null ? SourceName : Name;
		}

		static ButtonStyle()
		{
			// The mask is set straight to zero because the Inherit setter ignores changes when
			// Source is null. Every field is filled here, so the chain always ends in concrete
			// values.
			Default = new ButtonStyle("Default")
			{
				inherit = 0,
				render = ButtonRender.Custom,
				cFore = SystemColors.ControlText,
				cBlur = SystemColors.ButtonFace,
				cFill = SystemColors.ButtonFace,
				cOuter = SystemColors.ButtonShadow,
				cMiddle = SystemColors.ButtonHighlight,
				cInner = SystemColors.ButtonFace,
				cLabel = SystemColors.ControlText,
				gFill = 15,
				xFill = 3,
				sOuter = 1,
				rOuter = 2,
				bOuter = Border.Solid,
				bMiddle = Border.Solid,
				bInner = Border.None
			};

			// These must come after Default, since their constructors take Default as Source.
			System = new ButtonStyle("System");
			Theme = new ButtonStyle("Theme");
			Custom = new ButtonStyle("Custom");
			User = new ButtonStyle();

			// Each assignment creates a sub-style of Default on first read and specialises one
			// parameter, leaving the rest inherited from Default.
			Default.Hover.FillColor = SystemColors.ButtonHighlight;
			Default.Press.OuterColor = SystemColors.ButtonHighlight;
			Default.Press.MiddleColor = SystemColors.ButtonShadow;
			Default.Disabled.OuterColor = SystemColors.Control;
			Default.Disabled.FillGradient = 0;
			Default.Disabled.ForeColor = SystemColors.GrayText;
			// System.Hover and the other sub-styles derive from Default's sub-styles, so Render
			// has to be overridden on each one separately.
			System.Render = ButtonRender.System;
			System.Hover.Render = ButtonRender.System;
			System.Press.Render = ButtonRender.System;
			System.Focus.Render = ButtonRender.System;
			System.Disabled.Render = ButtonRender.System;
			Theme.Render = ButtonRender.Theme;
			Theme.Hover.Render = ButtonRender.Theme;
			Theme.Press.Render = ButtonRender.Theme;
			Theme.Focus.Render = ButtonRender.Theme;
			Theme.Disabled.Render = ButtonRender.Theme;
			Custom.OuterSpace = 0;
			Custom.MiddleBorder = Border.None;
			// Custom gets explicit sub-styles built on Custom rather than on Default's sub-styles,
			// so they keep its OuterSpace and MiddleBorder. Focus is built on Custom.Hover, so it
			// adds its colour on top of the hover fill.
			Custom.Hover = new ButtonStyle("", Custom) { FillColor = SystemColors.ButtonHighlight };
			Custom.Press = new ButtonStyle("", Custom)
			{
				OuterColor = SystemColors.ControlDarkDark,
				FillColor = SystemColors.ButtonHighlight,
				FillGradient = -15,
				TextOffset = new Point(0, 1)
			};
			Custom.Focus = new ButtonStyle("", Custom.Hover) { OuterColor = SystemColors.ControlDarkDark };
			Custom.Disabled = new ButtonStyle("", Custom) { OuterBorder = Border.None, FillGradient = 5, ForeColor = SystemColors.GrayText };
		}
	}
}
