using System;
using System.Text;
using System.Windows.Forms;
using Solvario;

namespace Level
{
	public partial class D7
	{
		/// <summary>
		/// The rest of ViewEditBox: listing IView makes its own Disable (with pending) the one the
		/// exec view sees.
		/// </summary>
		public partial class ViewEditBox : IView
		{
			/// <summary>
			/// Raised when the user confirms a new value (Enter in the box or a +/- step).
			/// </summary>
			public event EventHandler SetValue;

			/// <summary>
			/// Enter confirms the edited text; a read-only box confirms nothing.
			/// </summary>
			protected void BoxKeyDown(object sender, KeyEventArgs e)
			{
				if (e.KeyCode != Keys.Enter || box.ReadOnly) return;
				e.Handled = e.SuppressKeyPress = true;
				OnSetValue(EventArgs.Empty);
			}

			/// <summary>
			/// The +/- steppers of a Numeric: the shown value moves by Delta (the raw value by
			/// Delta/Mul) and is confirmed at once. Text that is not a number is left as it is.
			/// </summary>
			protected void ButtonClick(object sender, EventArgs e)
			{
				if (num == null) return;
				double v;
				if (!double.TryParse(Value, System.Globalization.NumberStyles.Float, Lang.XxInfo, out v) && !double.TryParse(Value, out v)) return;
				double d = sender == lbtn ? -num.Delta : num.Delta;
				if (num.Mul != 0) d /= num.Mul;
				Value = STR.ToInvariantString(v + d);
				OnSetValue(EventArgs.Empty);
			}

			/// <summary>
			/// While disabled (the previous value is still being sent) the new value waits as
			/// pending; Disable = false raises it then.
			/// </summary>
			protected virtual void OnSetValue(EventArgs e)
			{
				if (disable) { pending = true; Invalidate(); return; }
				pending = false;
				var h = SetValue;
				if (h != null) h(this, e);
			}

			/// <summary>
			/// Shows a value received for one of the items. A plain editor shows it through Value;
			/// a State over several items keeps one bit per item and shows their texts.
			/// </summary>
			public void SetItemValue(string name, string value)
			{
				if (items == null) { Value = value; return; }
				int ix = 0;
				while (ix < items.Length && !STR.EqualsOIC(items[ix].Trim(), name)) ix++;
				if (ix >= items.Length || ix >= 32) return;
				if (BoolYesNoConverter.Convert(value)) vbits |= 1u << ix; else vbits &= ~(1u << ix);
				Text = FormatBits();
			}

			/// <summary>
			/// firstOf (none|first|second|...): the first item set picks its text, none set picks
			/// the first text. Otherwise (true1|false1,true2|false2,...) each item shows its own
			/// yes or no text, joined by commas.
			/// </summary>
			protected string FormatBits()
			{
				if (firstOf)
				{
					for (int i = 0; i < items.Length; i++)
						if ((vbits & (1u << i)) != 0) return i + 1 < formats.Length ? formats[i + 1] : items[i].Trim();
					return formats.Length > 0 ? formats[0] : "";
				}
				var sb = new StringBuilder();
				for (int i = 0; i < items.Length; i++)
				{
					bool on = (vbits & (1u << i)) != 0;
					string[] yn = i < formats.Length ? STR.SplitPipes(formats[i]) : null;
					if (sb.Length > 0) sb.Append(", ");
					sb.Append(yn != null && yn.Length > (on ? 0 : 1) ? yn[on ? 0 : 1] : on ? "1" : "0");
				}
				return sb.ToString();
			}
		}
	}
}
