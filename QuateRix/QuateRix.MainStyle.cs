/*
 * Holds main-window style settings: fonts, the tree background and the run-log column widths. Each
 * setter writes the new value straight into controls or into the shared RunLogData.ColWidth array.
 * The OnPropertyChanged override marks STT dirty on every change. The ShouldSerialize methods and
 * the IXmlOptional members compare against Grid.StyleDef.Arial, Color.Transparent and
 * RunLogData.DefaultColWidths, so that default values can be left out. Reset returns to those
 * defaults by passing null or Transparent through the setters.
 */
using System.ComponentModel;
using System.Drawing;
using Solvario;
using static Solvario.UI;

partial class QuateRix
{
	public class MainStyle : Notifying, IXmlOptional
	{
		[XmlE("font"), AmbientValue(null), Display("Main Font", "Hlavní písmo")]
		public Font MainFont
		{
			get { return font; }
			set
			{
				// Null is replaced by Arial, so font is never null after this line.
				if (!Set( "MainFont", ref font, value ?? Grid.StyleDef.Arial )) return;

				// The chained assignment gives CONP, CONC and IDE the same font, and the bold
				// variant is then built from it.
				bfont = new Font(CONP.Font = CONC.Font = IDE.Font = font??Grid.StyleDef.Arial, FontStyle.Bold);
				CONB.Font = bfont;
				// The height is read from CONC after its font has changed, so CONP follows the new
				// font size.
				CONP.Height = CONC.PreferredHeight;

				// HDR may not exist yet, so the bold font is applied only when it does.
				if (StatusControl.HDR != null) StatusControl.HDR.Font = BoldFont;
			}
		}

		/// <summary>
		/// Font does not overload ==, so this is a reference comparison. A separate Font with the
		/// same face and size still counts as non-default.
		/// </summary>
		private bool ShouldSerializeMainFont() { return !(font == Grid.StyleDef.Arial); }

		[Browsable( false ), XmlNo]
		public Font BoldFont { get { return bfont; } }

		Font font = Grid.StyleDef.Arial, bfont = Grid.StyleDef.BoldArial;


		[AmbientValue(null)]
		[XmlE("mono"), Display("Monospace Font", "Strojový font")]
		public Font MonoFont
		{
			get { return mono; }
			set { Set( "MonoFont", ref mono, value ?? FireForm.MonoFont ); }
		}

		Font mono = FireForm.MonoFont;

		Color treeBg = Color.Transparent, mainBg = SystemColors.Window;

		[Browsable( false ), XmlNo]
		public Color MainBackground { get { return mainBg; } }

		[Display("TreeView Background", "Pozadí levého stromu"), DefaultColor, XmlA("treeBg")]
		public Color TreeBackground
		{
			get { return treeBg; }
			set
			{
				if (!Set( "TreeBackground", ref treeBg, value )) return;
				// Until TCFG exists, only treeBg is stored, and mainBg and the panes keep their
				// old colour.
				if (TCFG == null) return;
				// Transparent maps to the system window colour. A partly transparent colour is
				// made opaque, so ARGB(128,200,0,0) becomes (255,200,0,0). An opaque colour is
				// used unchanged.
				mainBg = treeBg == Color.Transparent ? SystemColors.Window : treeBg.A != 255 ? Color.FromArgb(255, treeBg) : treeBg;
				TSTA.BackColor = TCON.BackColor = TINT.BackColor = TCFG.BackColor = TACT.BackColor
				               = MEMO.BackColor = UTXBOX.BackColor = mainBg;
			}
		}


		[XmlE("wrunlog"), Display("Actions & Timers Table Widths", "Šířky tabulky Akce a časovače"), TypeConverter(typeof(IntArrayConverter))]
		public int[] RunLogWidths
		{
			get { return RunLogData.ColWidth; }
			set
			{
				// Null stands for the default widths.
				if (value == null) value = ARR.SubArray( RunLogData.DefaultColWidths, 0 );
				// An array whose length differs from the default column count is ignored without
				// error.
				if (value.Length != RunLogData.DefaultColWidths.Length) return;
				Set( "RunLogWidths", ref RunLogData.ColWidth, value );
			}
		}

		/// <summary>
		/// Returns true at the first column whose width differs from its default.
		/// </summary>
		private bool ShouldSerializeRunLogWidths()
		{
			int i;
			for (i = 0; i < RunLogData.DefaultColWidths.Length; i++)
				if (RunLogData.ColWidth[i] != RunLogData.DefaultColWidths[i])
					return true;
			return false;
		}


		protected override void OnPropertyChanged(string prop)
		{
			if (STT != null) STT.IsDirty = true;
			base.OnPropertyChanged( prop );
		}

		public override string ToString() { return ""; }

		public void Reset()
		{
			MainFont = null;
			TreeBackground = Color.Transparent;
			RunLogWidths = null;
		}

		/// <summary>
		/// Only the font and the tree background are checked here.
		/// </summary>
		bool IXmlOptional.IsDefault { get { return font == Grid.StyleDef.Arial && treeBg == Color.Transparent; } }

		/// <summary>
		/// For MainFont and RunLogWidths, this returns No when the ShouldSerialize method is false
		/// and Yes when it is true. Any other name gives Unspecified.
		/// </summary>
		TriState IXmlOptional.IsPropDefault(string name)
		{
			switch (name)
			{
				case "MainFont":       if (!ShouldSerializeMainFont()) return TriState.No; break;
				case "RunLogWidths":   if (ShouldSerializeRunLogWidths()) break; else return TriState.No;
				default:               return TriState.Unspecified;
			}
			return TriState.Yes;
		}
	}
}
