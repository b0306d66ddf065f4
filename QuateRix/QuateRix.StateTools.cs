using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Level;
using Solvario;

partial class QuateRix
{
	/// <summary>Unit-control toolbar shown with the state views: queues reset, sleep, wake, time sync, the 3D sensor
	/// calibrations and the firmware upgrade on the unit(s) the writes go to.</summary>
	private class StateTools : Strip.Table
	{
		/// <summary>Set while the current configuration is shown (macro buttons of the configuration).</summary>
		internal bool Macros;
		readonly Strip.Table.Label lbUnit = new Strip.Table.Label("Unit", "Jednotka") { Font = BoldFont };
		readonly Strip.Table.Button btReset = new Strip.Table.Button("Reset Unit", "Reset jednotky");
		readonly Strip.Table.Button btSleep = new Strip.Table.Button("Sleep", "Uspat");
		readonly Strip.Table.Button btWake  = new Strip.Table.Button("Wake Up", "Probudit");
		readonly Strip.Table.Button btSync  = new Strip.Table.Button("Synchronize Time", "Synchronizovat čas");
		readonly Strip.Table.Label lbCal = new Strip.Table.Label("3D Sensor Calibration", "Kalibrace 3D senzoru") { Font = BoldFont };
		readonly Strip.Table.Button btCal3d = new Strip.Table.Button("Calibrate Sensor", "Kalibrovat senzor");
		readonly Strip.Table.Button btCalZ  = new Strip.Table.Button("Mounting Angles", "Úhly montáže");
		readonly Strip.Table.Button btCalXY = new Strip.Table.Button("Driving Direction", "Směr jízdy");
		internal readonly Strip.Table.Button btTruck = new Strip.Table.Button("Truck", "Nákladní vůz") { CheckOnClick = true };
		internal readonly Strip.Table.Label lbStep = new Strip.Table.Label("") { Visible = false };
		internal readonly Strip.Table.Button btContinue = new BoldButton("Continue", "Pokračovat") { Visible = false };
		readonly Strip.Table.Button btCancel = new Strip.Table.Button("Cancel", "Zrušit") { Visible = false };
		readonly Strip.Table.Label lbFw = new Strip.Table.Label("Firmware", "Firmware") { Font = BoldFont };
		readonly Strip.Table.Button btFw = new Strip.Table.Button("Upgrade Firmware...", "Nahrát firmware...") { ToolTipText = "Shift: skip the version check, Ctrl: small packets, Alt: write whole" };

		internal StateTools()
		{
			Visible = false;
			GripStyle = ToolStripGripStyle.Hidden;
			LayoutStyle = ToolStripLayoutStyle.Table;
			btReset.Click += (s, e) => Queue(u => u.fullReset);
			btSleep.Click += (s, e) => Queue(u => u.sleep);
			btWake.Click  += (s, e) => Queue(u => u.wake);
			btSync.Click  += (s, e) => Queue(u => u.syncTime);
			btCal3d.Click += (s, e) => Calibrate(0);
			btCalZ.Click  += (s, e) => Calibrate(1);
			btCalXY.Click += (s, e) => Calibrate(2);
			btContinue.Click += (s, e) => Continue();
			btCancel.Click += (s, e) => Cancel();
			btFw.Click += (s, e) => Upgrade();
			Items.AddRange(new ToolStripItem[] { lbUnit, btReset, btSleep, btWake, btSync, new Strip.Separator(), lbCal, btCal3d, btCalZ, btCalXY, btTruck, lbStep, btContinue, btCancel, new Strip.Separator(), lbFw, btFw });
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
			btReset.Enabled = btSleep.Enabled = btWake.Enabled = btSync.Enabled = btFw.Enabled = on;
			btCal3d.Enabled = btCalZ.Enabled = btCalXY.Enabled = on && calKind < 0;
		}

		internal void linksOpened() { RefreshView(StateViewRefresh.LinksOpened); }
		internal void linksClosed() { RefreshView(StateViewRefresh.LinksClosed); }

		/* 3D sensor calibration: every unit runs its handler in stages; a unit ends a stage by counting itself in
		   Unit._cal3d_ok (or Unit._cal3d_err) and setting Unit._cal3d_gw, then waits on Unit._cal3d_uw for the next one. */
		static int calKind = -1, calStage;
		static volatile bool calCancel;
		static List<Unit> calUnits;

		/// <summary>Starts a calibration on the units the writes go to: 0 the sensor (calib3d: flat, then upside
		/// down), 1 the mounting angles (calibZ), 2 the driving direction (calibXY).</summary>
		internal void Calibrate(int kind)
		{
			if (calKind >= 0 || !CONNECTED) return;
			var list = new List<Unit>();
			foreach (Unit unit in UNITS) if (!unit.MultiSkip) { list.Add(unit); if (unit.MultiLast) break; }
			if (list.Count == 0) return;
			Unit._cal3d_err = Unit._cal3d_ok = 0; Unit._cal3d_uw.Reset(); Unit._cal3d_truck = btTruck.Checked; calCancel = false;
			calKind = kind; calStage = 0; calUnits = list;
			foreach (var u in list) { u._cal3d_ic7 = null; u.Once += kind == 0 ? u.calib3d : kind == 1 ? (EventHandler)u.calibZ : u.calibXY; }
			NextStage();
		}

		/// <summary>Shows what the running stage needs and waits on a worker thread until every unit has ended it.</summary>
		void NextStage()
		{
			int stage = ++calStage, n = calUnits.Count;
			Step(calKind == 1 ? "Measuring angles..." : calKind == 2 ? "Accelerate ahead..." : stage == 1 ? "Reading..." : stage == 2 ? "Measuring flat..." : "Measuring turned...",
				calKind == 1 ? "Měřím úhly..." : calKind == 2 ? "Zrychlete vpřed..." : stage == 1 ? "Čtu..." : stage == 2 ? "Měřím naležato..." : "Měřím obrácenou...", false);
			RefreshView(StateViewRefresh.Generic);
			new Thread(() =>
			{
				// The units were let go by setting Unit._cal3d_uw; it is closed again before they can end this stage
				// (a stage reads the sensor at least three times 100 ms apart).
				if (stage > 1) { Thread.Sleep(50); Unit._cal3d_uw.Reset(); }
				while (Unit._cal3d_ok + Unit._cal3d_err < n * stage && !calCancel) Unit._cal3d_gw.WaitOne();
				BeginInvoke(new Action(StageDone));
			}) { IsBackground = true, Name = "cal3d" }.Start();
		}

		/// <summary>All units ended the stage: on an error the waiting ones are let go to stop; else the next
		/// position is asked for, or the results are told.</summary>
		void StageDone()
		{
			if (calCancel || Unit._cal3d_err > 0)
			{
				Unit._cal3d_uw.Set();
				EVTBAR.push(-1, Lang.cz ? "Kalibrace 3D senzoru se nezdařila" : "3D sensor calibration failed");
				End(Lang.cz ? "Nezdařilo se" : "Failed");
				return;
			}
			if (calKind == 0 && calStage < 3)
			{
				Step(calStage == 1 ? "Lay the unit flat, top up" : "Turn the unit upside down",
					calStage == 1 ? "Položte jednotku rovně" : "Obraťte jednotku", true);
				return;
			}
			string text = null;
			foreach (var u in calUnits)
			{
				var ic = u._cal3d_ic7;
				if (ic == null) continue;
				text = calKind == 0 ? STR.Invariant("{0}, {1}, {2}; {3:F3}", ic.M3Xc, ic.M3Yc, ic.M3Zc, ic.M3Scale) :
					calKind == 1 ? STR.Invariant("{0:F0}°, {1:F0}°", ic.M3Roll, ic.M3Pitch) : STR.Invariant("{0:F0}°", ic.M3Yaw);
				EVTBAR.push(1, Lang.cz ? "{0:D8}: Kalibrace zapsána ({1})" : "{0:D8}: Calibration written ({1})", u.DeviceId, text);
			}
			End((Lang.cz ? "Zapsáno: " : "Written: ") + text);
		}

		/// <summary>The unit(s) lie as asked: the next stage starts.</summary>
		internal void Continue()
		{
			if (calKind < 0 || !btContinue.Available) return;
			btContinue.Visible = false;
			Unit._cal3d_uw.Set();
			NextStage();
		}

		/// <summary>Stops waiting: the units waiting for the next stage stop, and the calibration counts as failed.</summary>
		internal void Cancel()
		{
			if (calKind < 0) return;
			calCancel = true; Unit._cal3d_err++; Unit._cal3d_uw.Set(); Unit._cal3d_gw.Set();
			if (btContinue.Available) StageDone();
		}

		void Step(string en, string cz, bool ask)
		{
			lbStep.Text = lbStep.ToolTipText = Lang.cz ? cz : en; lbStep.Visible = true;
			btContinue.Visible = ask; btCancel.Visible = true;
			if (ask) EVTBAR.push(0, Lang.cz ? "{0}, nehýbejte s ní a pokračujte" : "{0}, keep it still and Continue", lbStep.Text);
		}

		void End(string text)
		{
			calKind = -1;
			lbStep.Text = lbStep.ToolTipText = text; btContinue.Visible = btCancel.Visible = false;
			RefreshView(StateViewRefresh.Generic);
		}

		/// <summary>The firmware is chosen from the .fw files beside the program (FirmSelect) and written to the
		/// units the firmware goes to. Shift skips the version check, Ctrl sends small packets, Alt writes it whole.</summary>
		internal static void Upgrade()
		{
			if (!CONNECTED) return;
			var keys = Control.ModifierKeys;
			FirmFile fw;
			using (var dlg = new FirmSelect())
			{
				if (dlg.ShowDialog(IDE) != DialogResult.OK) return;
				try { fw = dlg.GetFiles(); }
				catch (Exception x) { EVTBAR.push(-1, Lang.cz ? "Chybný soubor firmware: {0}" : "Bad firmware file: {0}", x.Message); return; }
			}
			if (fw != null) Upgrade(fw, (keys & Keys.Shift) != 0, (keys & Keys.Control) != 0, (keys & Keys.Alt) != 0);
		}

		internal static void Upgrade(FirmFile fw, bool force, bool small, bool nocopy)
		{
			int token = EVTBAR.push(2, Lang.cz ? "Zapisuji firmware {0}..." : "Upgrading firmware to {0}...", fw.FirmVerStr());
			foreach (Unit unit in UNITS) if (!unit.MultiSkipFw)
				{
					lock (unit.fwLock) { unit.fw = fw; unit.fwForce = force; unit.fwSmall = small; unit.fwNoCopy = nocopy; unit.fwToken = token; }
					unit.Once += unit.updfw;
					if (unit.MultiLastFw) break;
				}
		}

		/// <summary>The same commands as a context menu (state tree, Unit menu); a calibration shows its steps on the toolbar.</summary>
		internal class CtxMenu : ContextMenuStrip, ILangAware
		{
			readonly Strip.MenuItem miReset = new Strip.MenuItem("Reset Unit", "Reset jednotky");
			readonly Strip.MenuItem miSleep = new Strip.MenuItem("Sleep", "Uspat");
			readonly Strip.MenuItem miWake  = new Strip.MenuItem("Wake Up", "Probudit");
			readonly Strip.MenuItem miSync  = new Strip.MenuItem("Synchronize Time", "Synchronizovat čas");
			readonly Strip.MenuItem miCal3d = new Strip.MenuItem("Calibrate 3D Sensor", "Kalibrovat 3D senzor");
			readonly Strip.MenuItem miCalZ  = new Strip.MenuItem("Calibrate Mounting Angles", "Kalibrovat úhly montáže");
			readonly Strip.MenuItem miCalXY = new Strip.MenuItem("Calibrate Driving Direction", "Kalibrovat směr jízdy");
			readonly Strip.MenuItem miContinue = new Strip.MenuItem("Continue Calibration", "Pokračovat v kalibraci");
			readonly Strip.MenuItem miFw    = new Strip.MenuItem("Upgrade Firmware...", "Nahrát firmware...");

			public CtxMenu()
			{
				miReset.Click += (s, e) => Queue(u => u.fullReset);
				miSleep.Click += (s, e) => Queue(u => u.sleep);
				miWake.Click  += (s, e) => Queue(u => u.wake);
				miSync.Click  += (s, e) => Queue(u => u.syncTime);
				miCal3d.Click += (s, e) => Tools.STATE.Calibrate(0);
				miCalZ.Click  += (s, e) => Tools.STATE.Calibrate(1);
				miCalXY.Click += (s, e) => Tools.STATE.Calibrate(2);
				miContinue.Click += (s, e) => Tools.STATE.Continue();
				miFw.Click    += (s, e) => Upgrade();
				Items.AddRange(new ToolStripItem[] { miReset, miSleep, miWake, miSync, new ToolStripSeparator(), miCal3d, miCalZ, miCalXY, miContinue, new ToolStripSeparator(), miFw });
			}

			protected override void OnOpening(System.ComponentModel.CancelEventArgs e)
			{
				bool on = CONNECTED && UNITS.Current != null;
				miReset.Enabled = miSleep.Enabled = miWake.Enabled = miSync.Enabled = miFw.Enabled = on;
				miCal3d.Enabled = miCalZ.Enabled = miCalXY.Enabled = on && calKind < 0;
				miContinue.Visible = Tools.STATE.btContinue.Available;
				Lang.notify(this);
				base.OnOpening(e);
			}

			bool ILangAware.LangRecursiveNotify { get { return true; } }
			void ILangAware.OnLangChanged(object sender, EventArgs e) { }
		}
	}
}
