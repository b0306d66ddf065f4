/*
 * A text box whose text can be replaced without losing the current selection.
 */
using Solvario;
using Level;
using System;
using System.Windows.Forms;
using DATABYTE = System.Byte;

partial class QuateRix
{
	class ExtraBox : TextBox
	{
		public void StateText(string text)
		{
			var s = this.SelectionStart;
			var l = this.SelectionLength;
			Text = text;
			this.Select(s, l);
		}
	}
}
