/*
 * Combines a FireListBox filling the control with a ListTools strip stacked vertically on its
 * right, and feeds both from one DataSource. The setter unwraps an IListSource, unbinds both
 * children, and hands them the control's BindingContext so they look up the same CurrencyManager
 * for the list. A writable list gets visible tools and a read-only list hides them, while any
 * other non-null object is shown as one Name/Value row per property. Selection members and events
 * are forwarded to the inner list box, and tool-strip add clicks move the selection to the last
 * item.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;

namespace Solvario
{
	/// <summary>
	/// ListBox and ListTools
	/// </summary>
	[DefaultEvent("AddNewClick")]
	public class ListCtl : Control
	{
		protected ListBox listBox;
		protected ListTools listTools;

		public ListCtl()
		{
			SuspendLayout();
			Controls.Add(listBox = new FireListBox() { Dock = DockStyle.Fill, IntegralHeight = false });
			Controls.Add(listTools = new ListTools() { Dock = DockStyle.Right
				, LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow, GripStyle = ToolStripGripStyle.Hidden });
			// Sizing to the sum of both children keeps the list box at its own default width once
			// the strip takes the right edge.
			Height = listBox.Height;
			Width = listBox.Width + listTools.Width;
			// Outside AddNewClick handlers are added later to the same event, so this runs first
			// and they already see the new last item selected.
			listTools.AddNewClick += (s, e) => listBox.SelectedIndex = (listBox.Items.Count - 1);
			ResumeLayout(false);
		}

		#region DataSource
		public object DataSource
		{
			get {
				return listBox.DataSource;
			}
			set {
				// Reassigning the same reference does nothing, so the bindings are not torn down
				// and rebuilt.
				if (DataSource == value)
				{
					return;
				}
				using (new LayoutSuspender(this))
				{
					IListSource list = value as IListSource;
					if (list != null)
					{
						value = list.GetList();
					}
					listBox.DataSource = null; //fix for ValueMember not being cleared
					// Nulling the strip drops its CurrencyManager and disables its buttons until a
					// writable list is bound again.
					listTools.DataSource = null;
					IList ilist = value as IList;
					if (BindingContext == null)
					{
						BindingContext = new BindingContext();
					}
					listBox.BindingContext = BindingContext;
					listTools.BindingContext = BindingContext;
					if (ilist != null)
					{
						listBox.DisplayMember = "Name";
						listBox.DataSource = value;
						if (ilist.IsReadOnly)
						{
							listTools.Visible = false;
						}
						else
						{
							listTools.DataSource = (list == null ? value : list); //don't pass ilist, it drops the dataManager.EndCurrentEdit() call
							listTools.Visible = true;
						}
					}
					else
					{
						listTools.Visible = false;
						if (value == null)
						{
							// A null source leaves both children unbound with the tools hidden.
							return;
						}
						// Values are read once here, so an object with Width 10 and Height 5 shows
						// two rows whose SelectedValue stays 10 or 5 even if the object later
						// changes.
						PropertyDescriptorCollection props = PropsAttribute.GetProps(value.GetType());
						var valueNameList = new List<NameValuePair>(props.Count);
						foreach (PropertyDescriptor pd in props)
						{
							valueNameList.Add(new NameValuePair(pd.DisplayName, pd.GetValue(value)));
						}
						listBox.DisplayMember = "Name";
						listBox.ValueMember = "Value";
						listBox.DataSource = valueNameList;
					}
				}
			}
		}

		public class NameValuePair
		{
			private string name;
			private object value;
			internal NameValuePair(string name, object value)
			{
				this.name = name;
				this.value = value;
			}
			public string Name
			{
				get
				{
					return this.name;
				}
			}
			public object Value
			{
				get
				{
					return this.value;
				}
			}
			public override string ToString()
			{
				return name;
			}
		}
		#endregion

		public System.Windows.Forms.ListBox ListBox
		{
			get {
				return listBox;
			}
		}

		#region proxy members to ListBox
		public object SelectedValue {
			get {
				return listBox.SelectedValue;
			}
			set {
				listBox.SelectedValue = value;
			}
		}

		public int SelectedIndex
		{
			get {
				return listBox.SelectedIndex;
			}
			set {
				listBox.SelectedIndex = value;
			}
		}

		public ListTools ListTools
		{
			get {
				return listTools;
			}
		}

		public event EventHandler AddNewClick
		{
			add {
				this.listTools.AddNewClick += value;
			}
			remove {
				this.listTools.AddNewClick -= value;
			}
		}
		public event EventHandler ListBoxDoubleClick
		{
			add {
				this.listBox.DoubleClick += value;
			}
			remove {
				this.listBox.DoubleClick -= value;
			}
		}
		public event EventHandler SelectedValueChanged
		{
			add {
				this.listBox.SelectedValueChanged += value;
			}
			remove {
				this.listBox.SelectedValueChanged -= value;
			}
		}

		public event EventHandler SelectedIndexChanged
		{
			add {
				this.listBox.SelectedIndexChanged += value;
			}
			remove {
				this.listBox.SelectedIndexChanged -= value;
			}
		}
		#endregion
	}
}
