using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Solvario;

namespace Level
{
	public partial class D7
	{
		#region ViewAnalogSched class

		/// <summary>
		/// Editor of an analog (temperature) schedule, the unit's object 33, one row per point: its
		/// time and its values.
		/// </summary>
		public class ViewAnalogSched : ViewWithData<AnalogSched>
		{
			/// <summary>
			/// Layout of the block read from offset 10 of object 33 (see ExecView.LoadData): byte
			/// COUNT is the number of points, byte VALUES the values per point, and the fixed part
			/// ends at POINTS. Each point is then one time byte (10-minute steps of the day, 0:00
			/// to 24:00) followed by VALUES signed 16-bit values. The fixed part is kept as read.
			/// </summary>
			const int COUNT = 0, VALUES = 1, POINTS = 70;

			protected ViewLabelBase label = new ViewLabelBase { Text = "Waiting for data" };

			/// <summary>
			/// Edit boxes row by row: the time of a point, then its values (cols boxes per row).
			/// </summary>
			protected App.EditBox[] boxes = new App.EditBox[0];

			int cols = 1;
			bool loading;

			internal ViewAnalogSched(D7 cfg, AnalogSched asc)
			{
				UI.AddControls(this, label, btnSave, btnLoad);
				SetDefinition(cfg, asc);
			}

			public override void SetDefinition(D7 cfg, AnalogSched def)
			{
				this.cfg = cfg;
				this.def = def;
				SetData(data);
			}

			protected override void SetData(byte[] data)
			{
				this.data = data;
				int n = data == null || data.Length < POINTS ? 0 : data[COUNT], v = n == 0 ? 0 : data[VALUES], sz = 1 + 2 * v;
				// Points beyond the end of the block are not shown.
				if (n > 0 && data.Length < POINTS + n * sz) n = (data.Length - POINTS) / sz;
				SuspendLayout();
				cols = 1 + v;
				if (boxes.Length != n * cols)
				{
					foreach (var b in boxes) { Controls.Remove(b); b.Dispose(); }
					boxes = new App.EditBox[n * cols];
					for (int i = 0; i < boxes.Length; i++)
					{
						Controls.Add(boxes[i] = new App.EditBox { Tag = i, TextAlign = HorizontalAlignment.Center });
						boxes[i].Box.TextChanged += BoxChanged;
					}
				}
				label.Visible = n == 0;
				loading = true;
				for (int p = 0; p < n; p++)
				{
					int at = POINTS + p * sz;
					boxes[p * cols].Text = FormatTime(data[at]);
					for (int j = 0; j < v; j++) boxes[p * cols + 1 + j].Text = STR.ToInvariantString((short)data.getw(at + 1 + 2 * j));
				}
				loading = false;
				ResumeLayout(false);
				Height = GetPreferredSize(Size).Height;
				PerformLayout();
			}

			/// <summary>
			/// A valid edit goes straight into the block and marks it dirty; text that does not
			/// parse leaves the block as it is.
			/// </summary>
			void BoxChanged(object sender, EventArgs e)
			{
				if (loading || data == null) return;
				var tb = (TextBox)sender;
				int i = (int)tb.Parent.Tag, p = i / cols, j = i % cols, at = POINTS + p * (1 + 2 * (cols - 1));
				if (j == 0)
				{
					int t;
					if (!ParseTime(tb.Text, out t)) return;
					data[at] = (byte)t;
				}
				else
				{
					short s;
					if (!short.TryParse(tb.Text.Trim(), NumberStyles.Integer, Lang.XxInfo, out s)) return;
					data.setw(at + 1 + 2 * (j - 1), (ushort)s);
				}
				Dirty = true;
			}

			/// <summary>
			/// 10-minute steps: 45 shows as 7:30.
			/// </summary>
			static string FormatTime(byte t) { return STR.Invariant("{0}:{1:D2}", t / 6, t % 6 * 10); }

			/// <summary>
			/// "H:MM" or "H"; minutes are cut to the 10-minute step, up to 24:00.
			/// </summary>
			static bool ParseTime(string s, out int t)
			{
				t = 0;
				string[] hm = s.Trim().Split(':');
				int h, m = 0;
				if (hm.Length > 2 || !int.TryParse(hm[0], NumberStyles.Integer, Lang.XxInfo, out h)) return false;
				if (hm.Length == 2 && !int.TryParse(hm[1], NumberStyles.Integer, Lang.XxInfo, out m)) return false;
				if (h < 0 || m < 0 || m > 59 || (t = h * 6 + m / 10) > 144) return false;
				return true;
			}

			public override Size GetPreferredSize(Size proposedSize)
			{
				// One row per point (or the waiting label) plus the Save/Load button row.
				var sty = Styles;
				int rows = boxes.Length == 0 ? 1 : boxes.Length / cols;
				return new Size(proposedSize.Width, rows * (sty.BH + sty.PAD) + sty.BH);
			}

			protected override void OnLayout(LayoutEventArgs levent)
			{
				var sty = Styles;
				int pad = sty.PAD, h = sty.BH, W = Width, y = 0;
				if (boxes.Length == 0) { label.SetBounds(0, 0, W, h); y = h + pad; }
				for (int i = 0; i < boxes.Length; i += cols)
				{
					// The remaining width is shared by the remaining boxes, as in the time switch.
					int x = 0, w = W + pad;
					for (int j = 0; j < cols; j++) { int nx = (w - x) / (cols - j); boxes[i + j].SetBounds(x, y, nx - pad, h); x += nx; }
					y += h + pad;
				}
				int half = (W + pad) >> 1;
				btnSave.SetBounds(0, y, half - pad, h);
				btnLoad.SetBounds(half, y, W - half, h);
			}
		}

		#endregion ViewAnalogSched class
	}
}
