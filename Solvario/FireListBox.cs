using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Xml.Serialization;

namespace Solvario
{
	/// <summary>
	/// ListBox that allows setting items to a null collection -
	/// fixes SelectedValue and ValueMember
	/// </summary>
	public class FireListBox : ListBox
	{
		/// <summary>
		/// Re-signals the selected value after the item list is replaced, since the selection index
		/// can stay the same while the values behind it have changed.
		/// </summary>
		protected override void SetItemsCore(IList value)
		{
			base.SetItemsCore(value);
			if (DataManager != null && SelectedIndex == DataManager.Position)
			{
				OnSelectedValueChanged(EventArgs.Empty);	// fix needed by SelectedValue and ValueMember
			}
		}

		/// <summary>
		/// Same for a single replaced item at the selected index.
		/// </summary>
		protected override void SetItemCore(int index, object value)
		{
			base.SetItemCore(index, value);
			if (index == SelectedIndex)
			{
				OnSelectedValueChanged(EventArgs.Empty); // fix needed by SelectedValue and ValueMember
			}
		}
	}
}
