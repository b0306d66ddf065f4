using System;
using System.Windows.Forms;
using Solvario;

partial class QuateRix
{
	/// <summary>Unit-control toolbar shown with the state views: queues reset, sleep, wake and time sync on the current unit.</summary>
	private class StateTools : Strip.Table
	{
		/// <summary>Set while the current configuration is shown (macro buttons of the configuration).</summary>
		internal bool Macros;
		readonly Strip.Table.Button btReset = new Strip.Table.Button("Reset Unit", "Reset jednotky");
		readonly Strip.Table.Button btSleep = new Strip.Table.Button("Sleep", "Uspat");
		readonly Strip.Table.Button btWake  = new Strip.Table.Button("Wake Up", "Probudit");
		readonly Strip.Table.Button btSync  = new Strip.Table.Button("Synchronize Time", "Synchronizovat čas");

		internal StateTools()
		{
			Visible = false;
			GripStyle = ToolStripGripStyle.Hidden;
			LayoutStyle = ToolStripLayoutStyle.Table;
			btReset.Click += (s, e) => Queue(u => u.fullReset);
			btSleep.Click += (s, e) => Queue(u => u.sleep);
			btWake.Click  += (s, e) => Queue(u => u.wake);
			btSync.Click  += (s, e) => Queue(u => u.syncTime);
			Items.AddRange(new ToolStripItem[] { btReset, btSleep, btWake, btSync });
			RefreshView(StateViewRefresh.Generic);
		}

		/// <summary>Runs the handler once on the current unit's thread.</summary>
		internal static void Queue(Func<Unit, EventHandler> handler)
		{
			var u = UNITS.Current;
			if (u != null) u.Once += handler(u);
		}

		public void RefreshView(StateViewRefresh reason)
		{
			bool on = CONNECTED && UNITS.Current != null;
			btReset.Enabled = btSleep.Enabled = btWake.Enabled = btSync.Enabled = on;
		}

		internal void linksOpened() { RefreshView(StateViewRefresh.LinksOpened); }
		internal void linksClosed() { RefreshView(StateViewRefresh.LinksClosed); }

		/// <summary>The same commands as a context menu (state tree, Unit menu).</summary>
		internal class CtxMenu : ContextMenuStrip, ILangAware
		{
			readonly Strip.MenuItem miReset = new Strip.MenuItem("Reset Unit", "Reset jednotky");
			readonly Strip.MenuItem miSleep = new Strip.MenuItem("Sleep", "Uspat");
			readonly Strip.MenuItem miWake  = new Strip.MenuItem("Wake Up", "Probudit");
			readonly Strip.MenuItem miSync  = new Strip.MenuItem("Synchronize Time", "Synchronizovat čas");

			public CtxMenu()
			{
				miReset.Click += (s, e) => Queue(u => u.fullReset);
				miSleep.Click += (s, e) => Queue(u => u.sleep);
				miWake.Click  += (s, e) => Queue(u => u.wake);
				miSync.Click  += (s, e) => Queue(u => u.syncTime);
				Items.AddRange(new ToolStripItem[] { miReset, miSleep, miWake, miSync });
			}

			protected override void OnOpening(System.ComponentModel.CancelEventArgs e)
			{
				bool on = CONNECTED && UNITS.Current != null;
				miReset.Enabled = miSleep.Enabled = miWake.Enabled = miSync.Enabled = on;
				Lang.notify(this);
				base.OnOpening(e);
			}

			bool ILangAware.LangRecursiveNotify { get { return true; } }
			void ILangAware.OnLangChanged(object sender, EventArgs e) { }
		}
	}
}
