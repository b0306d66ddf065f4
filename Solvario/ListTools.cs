/*
 * Provides add, delete and reorder buttons that edit the list behind DataSource through a
 * CurrencyManager obtained from the BindingContext. SetDataConnection follows the source's
 * disposal and deferred initialization, swaps the CurrencyManager and its CurrentChanged
 * subscription, and fills the add button's drop-down from XmlItemAttribute entries on the source
 * type. DataChanged then enables each button from the current position. Each edit button goes
 * through the current CurrencyManager and does nothing while none is bound. The events are kept in
 * the control's Events list under static keys.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Solvario
{
	[DesignerCategory("Code")]
	[DefaultEvent("AddNewClick")]
	public class ListTools : ToolStrip
	{
		protected ToolStripDropDownButton addNewButton;
		protected ToolStripButton deleteButton;
		protected ToolStripSeparator moveSeparator;
		protected ToolStripButton moveFirstButton;
		protected ToolStripButton movePrevButton;
		protected ToolStripButton moveNextButton;
		protected ToolStripButton moveLastButton;

		public ListTools()
		{
			// With drop-down entries the click only opens the menu and an entry does the adding;
			// with none it adds through AddNew.
			this.addNewButton = new ToolStripDropDownButton("Create New", FireImgs.New, (s, e) => {
				if (this.addNewButton.DropDownItems.Count == 0)
				{
					AddNew();
				}
			})
			{
				DisplayStyle = ToolStripItemDisplayStyle.Image,
				ImageScaling = ToolStripItemImageScaling.None,
				ShowDropDownArrow = false,
				DropDownDirection = ToolStripDropDownDirection.BelowRight
			};
			// Removes the current row; DataChanged keeps this button disabled while Position is
			// below zero.
			this.deleteButton = new ToolStripButton("Delete Selected", FireImgs.Delete, (s, e) => {
				if (dataManager != null)
				{
					dataManager.RemoveAt(dataManager.Position);
				}
			})
			{
				DisplayStyle = ToolStripItemDisplayStyle.Image,
				ImageScaling = ToolStripItemImageScaling.None
			};
			this.moveSeparator = new ToolStripSeparator();
			this.moveFirstButton = new ToolStripButton("Make First", FireImgs.MoveTop, (s, e) => { if (dataManager != null) ListUtil.MakeFirst(dataManager); })
			{
				DisplayStyle = ToolStripItemDisplayStyle.Image,
				ImageScaling = ToolStripItemImageScaling.None
			};
			this.movePrevButton = new ToolStripButton("Move Up", FireImgs.MoveUp, (s, e) => { if (dataManager != null) ListUtil.MoveLeft(dataManager); })
			{
				DisplayStyle = ToolStripItemDisplayStyle.Image,
				ImageScaling = ToolStripItemImageScaling.None
			};
			this.moveNextButton = new ToolStripButton("Move Down", FireImgs.MoveDown, (s, e) => { if (dataManager != null) ListUtil.MoveRight(dataManager); })
			{
				DisplayStyle = ToolStripItemDisplayStyle.Image,
				ImageScaling = ToolStripItemImageScaling.None
			};
			this.moveLastButton = new ToolStripButton("Make Last", FireImgs.MoveBottom, (s, e) => { if (dataManager != null) ListUtil.MakeLast(dataManager); })
			{
				DisplayStyle = ToolStripItemDisplayStyle.Image,
				ImageScaling = ToolStripItemImageScaling.None
			};

			this.SuspendLayout();
			this.ImageScalingSize = new System.Drawing.Size(22, 22);
			this.Items.Add(this.addNewButton);
			this.Items.Add(this.deleteButton);
			this.Items.Add(this.moveSeparator);
			this.Items.Add(this.moveFirstButton);
			this.Items.Add(this.movePrevButton);
			this.Items.Add(this.moveNextButton);
			this.Items.Add(this.moveLastButton);
			this.ResumeLayout();
		}

		#region DataSource
		/// <summary>
		/// Stays null with no source, a null or DBNull source, or a source that is not a list.
		/// </summary>
		private CurrencyManager dataManager;
		private object dataSource;

		[DefaultValue(null)]
		[Category("Data")]
		[AttributeProvider(typeof(IListSource))]
		[RefreshProperties(RefreshProperties.Repaint)]
		public object DataSource
		{
			get {
				return dataSource;
			}
			set {
				if (dataSource != value)
				{
					SetDataConnection(value, false);
				}
			}
		}

		private void SetDataConnection(object newSource, bool force)
		{
			// True when the source reference changes; force rebinds the same source once it has
			// finished initializing.
			bool undef = (dataSource != newSource);
			if (!force && !undef)
			{
				return;
			}

			ISupportInitializeNotification sin;

			if (undef)
			{
				// Detaching from the old source first keeps a later Dispose or Initialized on it
				// from rebinding this strip.
				if (dataSource is IComponent ic)
				{
					ic.Disposed -= new EventHandler(DataSourceDisposed);
				}

				sin = dataSource as ISupportInitializeNotification;
				if (sin != null)
				{
					sin.Initialized -= new EventHandler(DataSourceInitialized);
				}

				dataSource = newSource;
				if (newSource is IComponent id)
				{
					id.Disposed += new EventHandler(DataSourceDisposed);
				}
			}

			sin = newSource as ISupportInitializeNotification;
			// An uninitialized source is bound later by DataSourceInitialized; subscribing only on
			// a real change avoids a second handler on forced calls.
			if (sin != null && !sin.IsInitialized)
			{
				if (undef)
				{
					sin.Initialized += new EventHandler(DataSourceInitialized);
				}
			}
			else
			{
				CurrencyManager newManager = null;
				if ((newSource != null) && newSource != DBNull.Value)
				{
					BindingContext context = BindingContext;
					if (context == null)
					{
						BindingContext = context = new BindingContext();
					}
					IListSource source = newSource as IListSource;
					// A non-list object yields a PropertyManager, so the cast leaves newManager
					// null and the buttons disabled.
					newManager = context[source != null ? source.GetList() : newSource] as CurrencyManager;
				}
				if (dataManager != newManager)
				{
					if (dataManager != null)
					{
						EventHandler eh = new EventHandler(DataChanged);
						dataManager.CurrentChanged -= eh;
					}

					dataManager = newManager;

					if (newManager != null)
					{
						EventHandler eh = new EventHandler(DataChanged);
						newManager.CurrentChanged += eh;
					}
				}
				// Called even when the manager is unchanged so a forced rebind still refreshes the
				// button states.
				DataChanged(dataManager, EventArgs.Empty);
			}

			if (undef)
			{
				object[] attrs = dataSource == null ? null : dataSource.GetType().GetCustomAttributes(typeof(XmlItemAttribute), false);
				// With fewer than two item types there is no menu, and a click on the add button
				// calls AddNew.
				if (attrs == null || attrs.Length < 2)
				{
					addNewButton.DropDown = null;
				}
				else
				{
					string[] names = new string[attrs.Length];
					for (int i = 0; i < attrs.Length; i++)
					{
						names[i] = TYPE.GetDisplayName(((XmlArrayItemAttribute)(XmlItemAttribute)attrs[i]).Type);
					}
					// Sorts attrs by their display names, so item types named Zeta and Alpha are
					// listed as Alpha, Zeta.
					Array.Sort(names, attrs);
					addNewButton.DropDown.SuspendLayout();
					ToolStripItemCollection items = addNewButton.DropDownItems;
					// Clears entries left from the previous source before refilling.
					items.Clear();
					foreach (XmlItemAttribute attr in attrs)
					{
						items.Add(new ToolStripButton(TYPE.GetDisplayName(((XmlArrayItemAttribute)attr).Type), null, (s, a) => 
						{
							// The Tag holds the item type; the new item is appended and made
							// current before AddNewClick is raised.
							object item = TYPE.New((Type)((ToolStripItem)s).Tag);
							dataManager.Position = dataManager.List.Add(item);
							OnAddNewClick(EventArgs.Empty);
						})
						{
							DisplayStyle = ToolStripItemDisplayStyle.Text,
							Tag = ((XmlArrayItemAttribute)attr).Type,
						});
					}
					addNewButton.DropDown.ResumeLayout(true);
					addNewButton.DropDown.PerformLayout();
				}
			}

			if (undef)
			{
				// Raised last, after the manager, button states and menu already reflect the new
				// source.
				OnDataSourceChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Make sure we wipe out our data source if its disposed...
		/// </summary>
		private void DataSourceDisposed(object sender, EventArgs e)
		{
			// Rebinding to null drops the CurrencyManager, disables the buttons and removes the
			// add menu.
			SetDataConnection(null, false);
		}

		/// <summary>
		/// If our datasource support initialization notification,  then we didn't
		/// bind to it because it wasn't inited...
		/// </summary>
		private void DataSourceInitialized(object sender, EventArgs e)
		{
			// we should now be able to bind ourselves OK...
			SetDataConnection(this.dataSource, true);
		}

		/// <summary>
		/// Example with three items: Position 0 disables Make First and Move Up, Position 2
		/// disables Move Down and Make Last, and Position -1 leaves only Create New enabled.
		/// </summary>
		private void DataChanged(object sender, EventArgs e)
		{
			if (dataManager == null)
			{
				addNewButton.Enabled = false;
				deleteButton.Enabled = false;
				moveFirstButton.Enabled = false;
				movePrevButton.Enabled = false;
				moveNextButton.Enabled = false;
				moveLastButton.Enabled = false;
			}
			else
			{
				addNewButton.Enabled = true;
				int pos = dataManager.Position;
				deleteButton.Enabled = (pos >= 0);
				bool chk = (pos > 0);
				moveFirstButton.Enabled = chk;
				movePrevButton.Enabled = chk;
				chk = (pos >= 0 && pos < dataManager.Count - 1);
				moveNextButton.Enabled = chk;
				moveLastButton.Enabled = chk;
			}
		}

		/// <summary>
		/// With item attributes it appends an instance of the type from attrs[0] via List.Add
		/// without moving Position; otherwise CurrencyManager.AddNew creates the row. AddNewClick
		/// is raised either way, and nothing happens with no manager.
		/// </summary>
		public void AddNew()
		{
			if (dataManager != null)
			{
				object[] attrs = dataSource == null ? null : dataSource.GetType().GetCustomAttributes(typeof(XmlItemAttribute), false);
				if (attrs != null && attrs.Length > 0)
				{
					dataManager.List.Add(TYPE.New(((XmlArrayItemAttribute)(XmlItemAttribute)attrs[0]).Type));
				}
				else
				{
					dataManager.AddNew();
				}
				OnAddNewClick(EventArgs.Empty);
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Static objects serve as keys into each instance's EventHandlerList, one per event.
		/// </summary>
		static readonly object EVENT_ADDNEWCLICK = new object();
		static readonly object EVENT_DATASOURCECHANGED = new object();
		static readonly object EVENT_DATAMEMBERCHANGED = new object();
		
		public event EventHandler AddNewClick
		{
			add {
				Events.AddHandler(EVENT_ADDNEWCLICK, value);
			}
			remove {
				Events.RemoveHandler(EVENT_ADDNEWCLICK, value);
			}
		}
		
		public event EventHandler DataSourceChanged
		{
			add {
				Events.AddHandler(EVENT_DATASOURCECHANGED, value);
			}
			remove {
				Events.RemoveHandler(EVENT_DATASOURCECHANGED, value);
			}
		}
		
		public event EventHandler DataMemberChanged
		{
			add {
				Events.AddHandler(EVENT_DATAMEMBERCHANGED, value);
			}
			remove {
				Events.RemoveHandler(EVENT_DATAMEMBERCHANGED, value);
			}
		}

		protected virtual void OnAddNewClick(EventArgs e)
		{
			InvokeUtils.Invoke(Events, EVENT_ADDNEWCLICK, this, e);
		}

		protected virtual void OnDataSourceChanged(EventArgs e)
		{
			InvokeUtils.Invoke(Events, EVENT_DATASOURCECHANGED, this, e);
		}

		protected virtual void OnDataMemberChanged(EventArgs e)
		{
			InvokeUtils.Invoke(Events, EVENT_DATAMEMBERCHANGED, this, e);
		}
		#endregion
	}
}
