/*
 * Shows the run log of the last unit as grid rows, with executed actions on the left and running
 * timers and waits on the right. RefreshView reads the unit's RunLog arrays, turns controller
 * times into DateTime values with cs2dt, and reuses existing Data rows. Only the properties whose
 * values changed raise notifications. The grid columns follow the Display order of the Data
 * properties, so OnLangChanged, CellMouseClick and DefaultColWidths all index the same nine
 * columns. Detach undoes the grid hookup and click handler.
 */
using Solvario;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Level;
using static Level.C7;
using Number = System.Double;
using C7 = Level.C7;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;

public partial class QuateRix : FireForm, ILangAware, IMessageFilter
{
	#region Run Log
	partial class RunLogData : FireList<RunLogData.Data>.Hooking, IStateView, ILangAware
	{
		/// <summary>
		/// One grid row; the action side and the timer/wait side are filled independently, so
		/// either half may be blank.
		/// </summary>
		public class Data : Notifying
		{
			/// <summary>
			/// Both times are already converted to display time by cs2dt.
			/// </summary>
			internal DateTime atime, start;
			internal string action, timer, tact;
			/// <summary>
			/// Chooses the time unit of tmo and dly: SECTMR counts whole seconds, anything else
			/// counts centiseconds.
			/// </summary>
			internal C7.OID toid;
			/// <summary>
			/// Remaining time and total delay; uint.MaxValue makes Remains and Delay show nothing.
			/// </summary>
			internal uint tmo, dly;
			/// <summary>
			/// Object offsets into C7BAR.it, kept so a middle click can open the action, timer or
			/// timer action in the IDE.
			/// </summary>
			internal ushort aoff, toff, taoff;
			/// <summary>
			/// Unspecified leaves the Enabled column empty.
			/// </summary>
			internal TriState tena = TriState.Unspecified;

			internal void notify(string prop)
			{
				OnPropertyChanged(prop);
			}

			[Display("Time", "Čas")]
			public string ActRun { get { return action != null ? Lang.lfmt("{0:yy-MM-dd HH:mm:ss}", atime) : ""; } }
			[Display("Action", "Akce")]
			public string Action { get { return action != null ? action : ""; } }
			[Display(" ")]
			public string Separator { get { return ""; } }
			[Display("Timer", "Časovač")]
			public string Timer { get { return timer != null ? timer : ""; } }
			[Display("Remains", "Zbývá")]
			public string Remains { get {
				// Centisecond values: below 6000 as seconds with two decimals, below one hour as
				// m:ss.cc, e.g. 12345 gives 2:03.45.
				if (timer == null || tmo == uint.MaxValue) return "";
				if (toid != C7.OID.SECTMR) {
					if (tmo < 360000)
						return tmo < 6000 ? Lang.lfmt("{0:F2}s", tmo*0.01) :
							Lang.lfmt("{0:D}:{1:D2}.{2:D2}", tmo/6000, tmo/100%60, tmo%100);
					return Lang.lfmt("{0:D}:{1:D2}:{2:D2}.{3:D2}", tmo/360000, tmo/6000%60, tmo/100%60, tmo%100);
				}
				// SECTMR values are whole seconds, e.g. 3725 gives 1:02:05 and 75 gives 1:15.
				if (tmo < 3600)
					return tmo < 60 ? Lang.lfmt("{0:D}s", tmo) : Lang.lfmt("{0:D}:{1:D2}", tmo/60, tmo%60);
				return Lang.lfmt("{0:D}:{1:D2}:{2:D2}", tmo/3600, tmo/60%60, tmo%60);
			} }
			[Display("Started", "Spuštěn")]
			public string Started { get { return timer != null ? Lang.lfmt("{0:yy-MM-dd HH:mm:ss}", start) : ""; } }
			[Display("Delay", "Doba")]
			public string Delay { get {
				// Same formatting as Remains, applied to the total delay.
				if (timer == null || dly == uint.MaxValue) return "";
				if (toid != C7.OID.SECTMR) {
					if (dly < 360000)
						return dly < 6000 ? Lang.lfmt("{0:F2}s", dly*0.01) :
							Lang.lfmt("{0:D}:{1:D2}.{2:D2}", dly/6000, dly/100%60, dly%100);
					return Lang.lfmt("{0:D}:{1:D2}:{2:D2}.{3:D2}", dly/360000, dly/6000%60, dly/100%60, dly%100);
				}
				if (dly < 3600)
					return dly < 60 ? Lang.lfmt("{0:D}s", dly) : Lang.lfmt("{0:D}:{1:D2}", dly/60, dly%60);
				return Lang.lfmt("{0:D}:{1:D2}:{2:D2}", dly/3600, dly/60%60, dly%60);
			} }
			[Display("Action", "Akce")]
			public string TmrAction { get { return tact; } }
			[Display("Enabled", "Povolen(a)")]
			public string TmrEnabled { get { return tena == TriState.Unspecified ? "" : Lang.cz ? tena == TriState.Yes ? "Ano" : "Ne" : tena == TriState.Yes ? "Yes" : "No"; } }
		}

		public void OnLangChanged(object sender, EventArgs e)
		{
			// Indexes match the Display order of Data properties; column 2 is the separator and
			// has no label.
			var cols = FGRID.Columns;
			cols[0].Label = Lang.cz ? "Čas" : "Time";
			cols[1].Label = Lang.cz ? "Akce" : "Action";
			cols[3].Label = Lang.cz ? "Časovač" : "Timer";
			cols[4].Label = Lang.cz ? "Zbývá" : "Remains";
			cols[5].Label = Lang.cz ? "Spuštěn" : "Started";
			cols[6].Label = Lang.cz ? "Doba" : "Delay";
			cols[7].Label = Lang.cz ? "Akce" : "Action";
			cols[8].Label = Lang.cz ? "Povolen(a)" : "Enabled";
		}

		/// <summary>
		/// Clears the grid's source and columns and removes the click handler.
		/// </summary>
		internal void Detach()
		{
			FGRID.It = null;
			FGRID.Columns.Clear();
			FGRID.CellClick -= CellMouseClick;
		}
		private void CellMouseClick(object sender, Grid.CellClickArgs e)
		{
			// Only a middle click navigates; columns 1, 3 and 7 map to aoff, toff and taoff.
			if (e.Button != MouseButtons.Middle) return;
			switch (e.ColumnIndex) {
			case 1: if (C7BAR.it[this[e.RowIndex].aoff] is C7.Executable exe) IDE.select(exe); break;
			case 3: if (C7BAR.it[this[e.RowIndex].toff] is C7.Timer tmr) IDE.select(tmr); break;
			case 7: if (C7BAR.it[this[e.RowIndex].taoff] is C7.Executable texe) IDE.select(texe); break;
			}
		}

		/// <summary>
		/// One width per column, in the same nine-column order as the Data properties.
		/// </summary>
		internal static readonly int[] DefaultColWidths = { 120, 120, 10, 120, 80, 120, 80, 100, 80 };
		internal static int[] ColWidth = ARR.SubArray(DefaultColWidths, 0);
		static readonly long y2000 = new DateTime(2000, 1, 1).Ticks, y2010 = new DateTime(2010, 1, 1).Ticks;
		static readonly long y2000cs = y2000 / CSTICKS;

		static DateTime cs2dt(long cs)
		{
			// Values smaller than the year-2000 count are treated as offsets from 2000-01-01.
			if (cs < y2000cs) cs += y2000cs;
			var dt = new DateTime(cs * CSTICKS);
			// Converts to local time only when UISTT.ConvertTime is set.
			if (UISTT.ConvertTime) dt = dt.ToLocalTime();
			return dt;
		}

		public void RefreshView(StateViewRefresh reason)
		{
			int cnt = 0;
			var u = UNITS.Last;
			if (u != null) {
				var run = u.run;
				if (run != null) {
					// Missing arrays count as empty, so a run with no actions or timers still
					// works.
					var runActs = run.acts ?? TYPE<RunLog.ActionInfo>.EmptyArray;
					var runTmrs = run.tmrs ?? TYPE<RunLog.TimerInfo>.EmptyArray;
					var runWait = run.wait ?? TYPE<RunLog.WaitInfo>.EmptyArray;
					// Reference point in centiseconds; event times are derived by subtracting
					// their age from it, measured against run.sync.
					var p2t = Packet.ConvertP2Time(run.p2time).Ticks / CSTICKS;
					// Waits come after the timers with two blank timer rows in between, e.g. 3
					// actions, 2 timers, 1 wait gives max(3, 2+2+1) = 5 rows, with the wait in row
					// 4.
					cnt = Math.Max(runActs.Length,
						runWait.Length == 0 ? runTmrs.Length : runTmrs.Length + 2 + runWait.Length);
					// Extra rows are cut first; rows below cnt are reused in place.
					if (cnt < Count) Count = cnt;
					for (var i = 0; i < cnt; i++) {
						var atime = DateTime.MinValue;
						string action = null;
						ushort aoff = 0;
						if (i < runActs.Length) {
							var run_act = runActs[i];
							atime = cs2dt(p2t - (int)(run.sync - run_act.time));
							// The low 15 bits are the object offset; bit 15 set makes the name
							// appear in parentheses.
							aoff = (ushort)(run_act.addr & 32767);
							var ao = C7BAR.it[aoff] as C7.Executable;
							var aax = ao as C7.Command;
							if ((run_act.addr & 32768) != 0) {
								if (ao == null) action = STR.Invariant("(@{0:X4})", aoff);
								else if (aax == null) action = STR.Invariant("({0})", ao.Name);
								else action = STR.Invariant("({0}.{1})", ((C7.Named)aax.Parent).Name, aax.Name);
							} else {
								if (ao == null) action = STR.Invariant("@{0:X4}", aoff);
								else if (aax == null) action = ao.Name;
								else action = STR.Invariant("{0}.{1}", ((C7.Named)aax.Parent).Name, aax.Name);
							}
						}
						var start = DateTime.MinValue;
						string timer = null, tact = null;
						C7.OID toid = (C7.OID)255;
						TriState tena = TriState.Unspecified;
						uint tmo = 0, dly = 0;
						ushort toff = 0, taoff = 0;
						if (i < runTmrs.Length) {
							var run_tmr = runTmrs[i];
							if (C7BAR.it[toff = run_tmr.addr] is C7.Timer tmr) {
								timer = tmr.Name;
								if (tmr.Action is C7.Program prg) {
									taoff = prg.ObjectOffset;
									tact = prg.GetLongName();
									tena = prg.Enabled ? TriState.Yes : TriState.No;
									// With a full Status, the program group bit can override
									// Enabled.
									if (u.sta is Status big) {
										var groupId = prg.Group;
										// Bit 7 of the group byte gives the bit value that means
										// disabled; the low 7 bits select G (0-31), M (32-63), S
										// (64-95) or F (96+).
										var off = (groupId & 0x80) != 0;
										groupId &= 0x7f;
										var grp = groupId < 32 ? big.G : groupId < 64 ? big.M :
											groupId < 96 ? big.S : big.F;
										// C# uses only the low five bits of a uint shift count, so
										// group 40 tests bit 8 of M.
										if (grp[1u << groupId] == off) tena = TriState.No;
									}
								}
							} else timer = STR.Invariant("@{0:X4}", run_tmr.addr);
							toid = (C7.OID)run_tmr.type;
							if (run_tmr.type == (byte)C7.OID.SECTMR) {
								// A zero timeout shows 0 remaining; otherwise remaining = start +
								// timeout - current second count.
								tmo = run_tmr.tmo == 0 ? 0 : (uint)(run_tmr.from + run_tmr.tmo - run.seconds);
								// Second-based ages are scaled by 100 to centiseconds before being
								// subtracted from p2t.
								start = cs2dt(p2t - (int)(run.seconds - run_tmr.from) * 100L);
							}
							else {
								tmo = run_tmr.tmo == 0 ? 0 : (uint)(run_tmr.from + run_tmr.tmo - run.centi);
								start = cs2dt(p2t - (int)(run.sync - run_tmr.from));
							}
							dly = run_tmr.tmo;
						}
						else if (i >= runTmrs.Length + 2) {
							var xi = i - runTmrs.Length - 2;
							if (xi < runWait.Length) {
								var run_wait = runWait[xi];
								var wcmd = C7BAR.it[toff = run_wait.addr] as C7.Command;
								if (wcmd != null) {
									timer = wcmd.GetLongName();
								} else timer = STR.Invariant("@{0:X4}", run_wait.addr);
								toid = C7.OID.CMD;
								// Waits without a usable timeout show blank Remains and Delay.
								tmo = dly = uint.MaxValue;
								start = cs2dt(p2t - (int)(run.sync - run_wait.from));
								if (wcmd is C7.Wait wait) {
									if (wait.Timeout >= 0) {
										// The wait timeout is in seconds and is scaled to
										// centiseconds to match run.centi.
										dly = (uint)(wait.Timeout * 100);
										if (dly != 0) tmo = run_wait.from + dly - run.centi;
									}
								}
							}
						}
						var r = i < Count ? this[i] : new RunLogData.Data();
						if (i >= Count) {
							Add(new RunLogData.Data {
								atime = atime,
								action = action,
								aoff = aoff,
								toid = toid,
								timer = timer,
								toff = toff,
								tmo = tmo,
								start = start,
								dly = dly,
								tact = tact,
								taoff = taoff,
								tena = tena
							});
						} else {
							r.aoff = aoff;
							r.toff = toff;
							r.taoff = taoff;
							// Time changes under 0.1 ms are ignored, which avoids needless
							// notifications.
							if (r.action != action || Math.Abs((atime - r.atime).TotalMilliseconds) >= 0.1) {
								r.action = action;
								r.atime = atime;
								r.notify("ActRun");
								r.notify("Action");
							}
							// A different timer or type in the row replaces and re-notifies every
							// timer column; otherwise only the changed fields are updated.
							if (r.timer != timer || r.toid != toid) {
								r.toid = toid;
								r.timer = timer;
								r.tmo = tmo;
								r.start = start;
								r.dly = dly;
								r.tact = tact;
								r.tena = tena;
								r.notify("Timer");
								r.notify("Remains");
								r.notify("Started");
								r.notify("Delay");
								r.notify("TmrAction");
								r.notify("TmrEnabled");
							} else {
								if (r.tmo != tmo) {
									r.tmo = tmo;
									r.notify("Remains");
								}
								if (r.dly != dly || Math.Abs((start - r.start).TotalMilliseconds) >= 0.1) {
									r.start = start;
									r.dly = dly;
									r.notify("Started");
									r.notify("Delay");
								}
								if (r.tact != tact) {
									r.tact = tact;
									r.notify("TmrAction");
								}
								if (r.tena != tena) {
									r.tena = tena;
									r.notify("TmrEnabled");
								}
							}
						}
					}
					return;
				}
			}
			// With no unit or no run data, the grid is emptied.
			if (Count != 0) Count = 0;
		}
	}
	#endregion
}
