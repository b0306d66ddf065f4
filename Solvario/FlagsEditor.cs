/*
 * A property-grid drop-down editor that shows every value of a flags enum as a check box and
 * returns their combination. EditValue converts the current value to a ulong held in the value
 * field and fills the list. When the drop-down closes, it ORs together the items left fully
 * checked. While the list is open, ItemCheck updates that field on each click and recomputes the
 * other items' states from it.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Solvario
{
    // Flags editor
    public class FlagsEditor : UITypeEditor
    {
        private CheckedListBox box;
        /// <summary>
        /// The working bit mask, shared by EditValue and ItemCheck during one edit.
        /// </summary>
        private ulong value;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var type = value.GetType();
            this.value = FireEnum.ToUint64((Enum)value);
            if (provider != null)
            {
                IWindowsFormsEditorService svr;
                if ((svr = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService))) != null)
                {
                    box = new CheckedListBox();
                    box.BorderStyle = BorderStyle.None;
                    box.ItemCheck += ItemCheck;
                    foreach (var info in FireEnum.GetInfos(type))
                    {
                        var flag = info.longval;
                        var state = this.value & flag;
                        // An item is checked when all its bits are set, indeterminate when only
                        // some are, and unchecked when none are. A zero item counts as checked
                        // only when the whole value is zero. Example with A=1, B=2, AB=3 and value
                        // 1: A is checked, B unchecked, AB indeterminate.
                        box.Items.Add(info, state == flag && (flag != 0 || this.value == 0) ? CheckState.Checked : (state == 0 ? CheckState.Unchecked : CheckState.Indeterminate));
                    }
                    svr.DropDownControl(box);
                    // The value is rebuilt from fully checked items only, so indeterminate items
                    // add nothing.
                    this.value = 0;
                    for (var i = 0; i < box.Items.Count; i++)
                    {
                        if (box.GetItemCheckState(i) == CheckState.Checked)
                        {
                            this.value |= ((FireEnum.ValueInfo)box.Items[i]).longval;
                        }
                    }
                    return Enum.ToObject(type, this.value);
                }
            }
            // Without an editor service, falls back to the base editor.
            return base.EditValue(context, provider, value);
        }

        private void ItemCheck(object sender, ItemCheckEventArgs e)
        {
            var info = (FireEnum.ValueInfo)box.Items[e.Index];
            // Checking the zero item clears all bits; unchecking it changes nothing.
            if (info.longval == 0)
            {
                if (e.NewValue == CheckState.Checked)
                {
                    value = 0;
                }
            }
            else if (e.NewValue == CheckState.Checked)
            {
                value |= info.longval;
            }
            else if (e.NewValue == CheckState.Unchecked)
            {
                value &= ~info.longval;
            }
            // The handler is detached while the other items are updated, so SetItemCheckState does
            // not re-enter it. Continuing the example, checking B makes value 3, so AB turns
            // checked.
            box.ItemCheck -= ItemCheck;
            for (var i = 0; i < box.Items.Count; i++)
            {
                if (i != e.Index)
                {
                    info = (FireEnum.ValueInfo)box.Items[i];
                    var flag = info.longval;
                    var state = value & flag;
                    box.SetItemCheckState(i, state == flag && (flag != 0 || value == 0) ? CheckState.Checked : (state == 0 ? CheckState.Unchecked : CheckState.Indeterminate));
                }
            }
            box.ItemCheck += ItemCheck;
        }
    }
}
