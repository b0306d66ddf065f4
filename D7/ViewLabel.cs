using System.ComponentModel;
using Solvario;

namespace Level
{
	public partial class D7 : Notifying.WithDirtyFlag, IClearable, IListSource, IDescriptor
	{
		#region ViewLabel class

		public class ViewLabel : ViewLabelBase, IView
		{
			/// <summary>
			/// Embedded configuration reference.
			/// </summary>
			protected D7 cfg;

			/// <summary>
			/// Embedded row definition reference.
			/// </summary>
			protected Row def;

			/// <summary>
			/// Default ctor sets control parameters.
			/// </summary>
			public ViewLabel(D7 cfg, Row row)
				: base()
			{
				AutoSize = false;
				TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
				AutoEllipsis = true;
				ForeColor = Styles.LblFore;
				BackColor = System.Drawing.Color.Transparent;
				SetDefinition(cfg, row);
			}

			/// <summary>
			/// Access to the configuration document.
			/// </summary>
			public D7 Configuration
			{
				get { return cfg; }
				set { if (cfg != value) SetDefinition(value, def); }
			}

			/// <summary>
			/// This method receives control into this container: The configuration
			/// and the row definition.
			/// </summary>
			/// <param name="cfg">Configuration object to be used.</param>
			/// <param name="def">Row definition object to be used.</param>
			public virtual void SetDefinition(D7 cfg, Row def)
			{
				this.cfg = cfg;
				this.def = def;
				// A null row yields an empty label text instead of throwing.
				Text = def == null ? "" : def.Label;
			}

			/// <summary>
			/// Access to the row definition object.
			/// </summary>
			public Row Definition
			{ get { return def; } set { if (def != value) SetDefinition(cfg, value); } }

			/// <summary>
			/// Wrapping the definition as an Obj to fit the larger scheme.
			/// </summary>
			Obj IView.Definition
			{ get { return def; } }

			/// <summary>
			/// Required by the layout broker to position containers.
			/// </summary>
			/// <param name="proposedSize"></param>
			/// <returns></returns>
			public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
			{
				// A separator row without a label gets a fixed 8-pixel height to fit the
				// three-pixel rule drawn at rows 4 to 6; anything else gets one box height.
				return(def != null && def.Separator != Row.S.None && Solvario.STR.IsEmptyOrNull(def.Label)) ? new System.Drawing.Size(proposedSize.Width, 8) : new System.Drawing.Size(proposedSize.Width, Styles.BH);
			}

			/// <summary>
			/// Column size (thin when mobile, wide otherwise). DO NOT use but layout broker.
			/// </summary>
			int IView.ColumnSpan
			{ get { return (def != null) ? (GetParentMobile() ? def.ThinColSpan : def.WideColSpan) : 0; } }

			/// <summary>
			/// Overrides OnPaint to provide custom rendering.
			/// </summary>
			/// <param name="e">Event argument.</param>
			protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
			{
				if (def == null) return;
				System.Drawing.Rectangle rc = ClientRectangle;
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				Styles s = Styles;
				// Unlabelled rows draw only the separator, centred in the 8-pixel strip.
				if (Solvario.STR.IsEmptyOrNull(def.Label))
				{
					if (def.Separator != Row.S.None)
					{
						Solvario.Draw.FillRectangle(e.Graphics, s.SepTop, 0, 4, rc.Width, 1);
						Solvario.Draw.FillRectangle(e.Graphics, s.SepMiddle, 0, 5, rc.Width, 1);
						Solvario.Draw.FillRectangle(e.Graphics, s.SepBottom, 0, 6, rc.Width, 1);
					}
					return;
				}
				// Down puts the rule at the bottom edge; any other non-None value puts it on top
				// and shifts the text 8 pixels down to clear it.
				if (def.Separator != Row.S.None)
				{
					if (def.Separator == Row.S.Down)
					{
						Solvario.Draw.FillRectangle(e.Graphics, s.SepTop, 0, rc.Height - 6, rc.Width, 1);
						Solvario.Draw.FillRectangle(e.Graphics, s.SepMiddle, 0, rc.Height - 5, rc.Width, 1);
						Solvario.Draw.FillRectangle(e.Graphics, s.SepBottom, 0, rc.Height - 4, rc.Width, 1);
					}
					else
					{
						Solvario.Draw.FillRectangle(e.Graphics, s.SepTop, 0, 4, rc.Width, 1);
						Solvario.Draw.FillRectangle(e.Graphics, s.SepMiddle, 0, 5, rc.Width, 1);
						Solvario.Draw.FillRectangle(e.Graphics, s.SepBottom, 0, 6, rc.Width, 1);
						rc.Height -= 8;
						rc.Y += 8;
					}
				}
				// Bold style selects the bold font; alignment picks the ellipsis format as in
				// ViewLabelBase.
				Solvario.Draw.DrawString(e.Graphics, def.Label, def.Style == Row.K.Bold ? s.BoldFont : s.DefFont, Styles.LblFore, rc, def.Align == Row.A.Center ? Solvario.Draw.sfCenterElli : def.Align == Row.A.Right ? Solvario.Draw.sfRightElli : Solvario.Draw.sfEllipsis);
			}
		}

		#endregion ViewLabel class
	}
}
