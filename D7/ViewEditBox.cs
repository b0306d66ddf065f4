using System;
using System.ComponentModel;
using Solvario;

namespace Level
{
	public partial class D7 : Notifying.WithDirtyFlag, IClearable, IListSource, IDescriptor
	{
		#region ViewEditBox class

		public partial class ViewEditBox : ViewCtrl<Editor, System.Windows.Forms.TextBox>
		{
			/// <summary>
			/// Converter (if exists), otherwise null.
			/// </summary>
			protected Converter cvt;

			/// <summary>
			/// State converter (if exists), otherwise null.
			/// </summary>
			private State sta;

			/// <summary>
			/// Numeric converter (if exists), otherwise null.
			/// </summary>
			private Numeric num;

			/// <summary>
			/// Decrement button.
			/// </summary>
			protected ViewButtonBase lbtn;

			/// <summary>
			/// Increment button.
			/// </summary>
			protected ViewButtonBase rbtn;

			/// <summary>
			/// Item value bits (for Item,Item and Lang.X,Item definitions)
			/// </summary>
			protected uint vbits;

			/// <summary>
			/// List of Item values against the State converter.
			/// </summary>
			protected string[] items;

			/// <summary>
			/// List of Format values against the State converter.
			/// </summary>
			protected string[] formats;

			/// <summary>
			/// Takes the first item of Item / Format when None in Fmt only.
			/// </summary>
			protected bool firstOf;

			/// <summary>
			/// View-specific disable flag.
			/// </summary>
			protected bool disable;

			/// <summary>
			/// Waits to enable.
			/// </summary>
			protected bool pending;

			/// <summary>
			/// Standard constructor initializes the control instance.
			/// </summary>
			internal ViewEditBox(D7 cfg, Editor edi)
				: base(new System.Windows.Forms.TextBox())
			{
				// The text box is created in the base constructor before SetDefinition, so box is
				// never null here.
				SetDefinition(cfg, edi);
			}

			/// <summary>
			/// Reflects the internal control's property.
			/// </summary>
			public bool ReadOnly
			{ get { return box.ReadOnly; } }

			/// <summary>
			/// If not null allows cross-translation from/to value/item.
			/// </summary>
			public string[] Items
			{ get { return items; } }

			/// <summary>
			/// Overridden to receive updated properties.
			/// </summary>
			public virtual bool Disable
			{
				// Pending also reports as disabled, so the view stays disabled until a deferred
				// value is applied.
				get { return disable || pending || !Enabled; }
				set
				{
					if (disable == value) return;
					disable = value;
					Invalidate();
					// Re-enabling applies a value that arrived while the view was disabled.
					if (!disable && pending) OnSetValue(EventArgs.Empty);
				}
			}

			/// <summary>
			/// This method receives control into this container: The configuration
			/// and the row definition.
			/// </summary>
			/// <param name="cfg">Configuration object to be used.</param>
			/// <param name="edi">Editor definition object to be used.</param>
			public override void SetDefinition(D7 cfg, Editor edi)
			{
				this.cfg = cfg;
				this.def = edi;
				box.Text = "";
				items = null;
				vbits = 0;
				// One cast chain fills all three converter references; each is null when the
				// editor is not of that type.
				num = (sta = (cvt = edi as Converter) as State) as Numeric;
				box.ForeColor = Styles.BoxFore;
				box.ReadOnly = false;
				// A State that is not Numeric is read-only with the second background; Numeric and
				// plain editors stay editable.
				if (sta == null || num != null) box.BackColor = Styles.BoxBack;
				else
				{
					box.ReadOnly = true;
					box.BackColor = Styles.BoxBack2;
					string s = sta.Item;
					// A comma list in Item maps values to items; the formats come from a matching
					// comma list, otherwise from pipe-separated Format with firstOf set.
					if (s.IndexOf(',') >= 0)
					{
						items = s.Split(',');
						s = sta.Format;
						if (s.IndexOf(',') >= 0)
						{
							firstOf = false;
							formats = s.Split(',');
						}
						else
						{
							firstOf = true;
							formats = Solvario.STR.SplitPipes(s);
						}
					}
				}
				box.BorderStyle =  System.Windows.Forms.BorderStyle.None;
				System.Windows.Forms.KeyEventHandler k = new System.Windows.Forms.KeyEventHandler(BoxKeyDown);
				// Removing before adding keeps a single handler when SetDefinition runs again on a
				// style change.
				box.KeyDown -= k;
				box.KeyDown += k;
				// The stepper buttons are created once and then only shown or hidden as the
				// converter changes.
				if (lbtn != null)
				{
					lbtn.Visible = (num != null);
					rbtn.Visible = (num != null);
				}
				else if (num != null)
				{
					lbtn = new ViewButtonBase() { Text = "-" };
					rbtn = new ViewButtonBase() { Text = "+" };
					Solvario.UI.AddControls(this, new System.Windows.Forms.Control[] { lbtn, rbtn });
					EventHandler h = new EventHandler(ButtonClick);
					lbtn.Click += h;
					rbtn.Click += h;
				}
				// Design mode shows the definition's Item as sample text.
				if (!Design || edi == null) return;
				Value = edi.Item;
			}

			public static string FormatValue(string format, string value)
			{
				return FormatValue(format, value, false);
			}
			
			public static string FormatValue(string format, string value, bool design)
			{
				// An empty format returns the value unchanged.
				if (Solvario.STR.IsEmptyOrNull(format)) return value;
				// A format with {0} is a composite pattern; one with a pipe is a yes|no pair
				// chosen by the truthiness of the value, or in design shown whole after the value;
				// otherwise it is a unit suffix added after a space.
				if (format.Contains("{0}")) return Solvario.STR.Invariant(format, value);
				if (format.Contains("|"))
				{
					if (!design) return Solvario.STR.SplitPipes(format)[Solvario.BoolYesNoConverter.Convert(value) ? 0 : 1];
					return Solvario.STR.Invariant("{0}:{1}", value, format);
				}
				return Solvario.STR.Invariant("{0} {1}", value, format);
			}

			/// <summary>
			/// Overriden: Reconstructs the text box and icon sizes.
			/// </summary>
			public override void OnStylesChanged(string what)
			{
				// Orientation and font changes only need relayout; any other change, including a
				// new parent, rebuilds the definition state.
				if (what != "Mobile" && what != "Font") SetDefinition(cfg, def);
				base.OnStylesChanged(what);
			}

			/// <summary>
			/// Overriden: Adds edit box internal margins to the bounds.
			/// </summary>
			/// <param name="x">Client rectangle X.</param>
			/// <param name="y">Client rectangle Y.</param>
			/// <param name="w">Client rectangle width.</param>
			/// <param name="h">Client rectangle height.</param>
			protected override void SetBoxBounds(int x, int y, int w, int h)
			{
				// Without steppers the box sits 4 pixels inside the area on each side; sizes are
				// clamped so they never go negative.
				if (num == null || lbtn == null) box.SetBounds(x + 4, y + 4, Math.Max(0, w - 8), Math.Max(0, h - 8));
				else
				{
					// Each stepper is square up to a quarter of the width; e.g. width 200 and
					// height 30 give 30-pixel buttons and a 132-pixel box.
					int ww = Math.Min(h, w >> 2);
					int bh = Styles.BH;
					lbtn.SetBounds(x, y, ww, bh);
					box.SetBounds(x + ww + 4, y + 4, Math.Max(0, w - (ww + ww + 8)), Math.Max(0, h - 8));
					rbtn.SetBounds(x + w - ww, y, ww, bh);
				}
			}

			/// <summary>
			/// Override drawing to adjust for adding focus rectangle.
			/// </summary>
			/// <param name="e"></param>
			protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
			{
				base.OnPaint(e);
				System.Drawing.Graphics g = e.Graphics;
				System.Drawing.Rectangle r = box.Bounds;
				bool isact = box.Focused || IsMouseOver;
				// Overpaints the pixel ring around the box in its own background colour before the
				// rounded border is drawn 3 pixels further out.
				using (System.Drawing.Pen p = new System.Drawing.Pen(box.BackColor)) g.DrawRectangle(p, r.X - 1, r.Y - 1, r.Width + 1, r.Height + 1);
				r.Inflate(3, 3);
				Solvario.Draw.DrawRoundRect(g, disable ? Styles.BoxBack2 : isact ? Styles.BoxActive : Styles.BoxBorder, r, 4f, 3f);
			}

			/// <summary>
			/// Expose text value.
			/// </summary>
			public override string Text
			{
				get { return box.Text; }
				set { box.Text = value; }
			}

			/// <summary>
			/// Expose editor format (.NET format style).
			/// </summary>
			public string Format
			{ get { return (sta != null) ? sta.Format : null; } }

			/// <summary>
			/// Read & write converted string value.
			/// </summary>
			public string Value
			{
				get
				{
					string s = Text;
					string f = Format;
					// Strips a trailing unit suffix before parsing; for composite formats this
					// does not match, and the text is used as is.
					if (f != null && s.EndsWith(f)) s = s.Substring(0, s.Length - f.Length);
					// Only scaled or offset converters are inverted: raw = (shown - Add) / Mul,
					// e.g. shown 212 with Mul 1.8 and Add 32 gives 100.
					if (cvt != null) if (cvt.Add != 0 || cvt.Mul != 1)
					{
						double v;
						// Tries the invariant number info first and the current culture second;
						// text that does not parse is returned unconverted.
						if (double.TryParse(s, System.Globalization.NumberStyles.Float, Solvario.Lang.XxInfo, out v) || double.TryParse(s, out v))
							s = Solvario.STR.ToInvariantString((v - cvt.Add) / cvt.Mul);
					}
					return s;
				}
				set
				{
					// The forward conversion is shown = raw * Mul + Add, the reverse of the
					// getter.
					if (cvt != null) if (cvt.Add != 0 || cvt.Mul != 1)
					{
						double v;
						if (double.TryParse(value, System.Globalization.NumberStyles.Float, Solvario.Lang.XxInfo, out v) || double.TryParse(value, out v))
							value = Solvario.STR.ToInvariantString(v * cvt.Mul + cvt.Add);
					}
					Text = (sta == null) ? value : FormatValue(sta.Format, value, Design);
				}
			}
		}

		#endregion ViewEditBox class
	}
}
