/*
 * Keeps one remote or local device session alive: the constructor registers the unit and
 * subscribes polling handlers (getver first, then status, GSM, GPS, IO and the others) to the
 * inherited Online event, plus fast to Fast. getver blocks until a version reply arrives,
 * recovering from password failures and pacing remote polls. getsta reads status, debounces defect
 * flags, announces warnings, syncs the clock and refreshes keys. Close and Disable move the open
 * state and queue close on Once. Process counts access failures that SendAccess and getver react
 * to. The remaining handlers are one-shot device actions that report through ctrl, DLOG and
 * EVTBAR.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Solvario;
using Level;
using System.Windows.Forms;

partial class QuateRix : FireForm, ILangAware, IMessageFilter
{
	internal partial class Unit : OnlineReceiver
	{
		/// <summary>
		/// Held in getver while the configuration handler is re-run after repeated password
		/// failures.
		/// </summary>
		internal object cfgLock = new object();
		internal object dispLock = new object();

		// Other remote units are skipped unless All to all; the loop goes on past a local current unit from All to USB on.
		public bool MultiSkip { get { return this != UNITS.Current && !local && MULTI < QuateRix.Multi.All; } }
		/// <summary>
		/// True when there is no current unit, the current unit is remote, or MULTI is below USB.
		/// </summary>
		public bool MultiLast { get { var cur = UNITS.Current; return (cur == null || !cur.local || MULTI < QuateRix.Multi.USB); } }

		/// <summary>
		/// Same test as MultiSkip, except that Firmware mode never skips a unit.
		/// </summary>
		public bool MultiSkipFw { get { return this != UNITS.Current && !local && MULTI < QuateRix.Multi.All && MULTI != QuateRix.Multi.Firmware; } }
		/// <summary>
		/// Always false in Firmware mode; otherwise identical to MultiLast.
		/// </summary>
		public bool MultiLastFw { get { var cur = UNITS.Current; return MULTI == QuateRix.Multi.Firmware ? false : (cur == null || !cur.local || MULTI < QuateRix.Multi.USB); } }

		/// <summary>
		/// No marks a live unit and is also where a full close ends. Close and Ignore mark a close
		/// queued on Once. Disabled is where an Ignore close ends.
		/// </summary>
		public enum OPN : int { No, Ignore, Disabled, Close };
		/// <summary>
		/// Divisor for the remote pacing span in getver. It drops only while above 3 and rises when
		/// a round overruns.
		/// </summary>
		public int slowdiv = 5;
		/// <summary>
		/// Created signaled so the first remote wait in getver returns at once. Close, Disable and
		/// each Once subscription set it to cut a pending wait short.
		/// </summary>
		public readonly AutoResetEvent refresh = new AutoResetEvent(true);
		/// <summary>
		/// MaxValue means the RTC defect is not currently being seen; otherwise this holds when it
		/// was first seen.
		/// </summary>
		DateTime badRtcSince = DateTime.MaxValue;
		DateTime badNrfSince = DateTime.MaxValue;
		/// <summary>
		/// Compared with afterWrite in getsta to ignore a critical-flag change within 2 s of a
		/// write.
		/// </summary>
		DateTime writeTime = DateTime.MinValue;
		/// <summary>
		/// Time of the last access attempt, used to space attempts 0.5 s apart on local links and 3
		/// s apart on remote ones.
		/// </summary>
		DateTime lastSentAccess = DateTime.MinValue;

		internal object fwLock = new object();

		/// <summary>
		/// QueryAll forces the first version pass to re-read text1 and allows an immediate time
		/// sync. The unit is indexed by devid in both con.units and UNITS before polling handlers
		/// are attached. Delegates run in subscription order, so getver runs first on each Online
		/// pass.
		/// </summary>
		public Unit(Con con, Packet rx)
		{
			this.con = con;
			mylink = rx.Link;
			DeviceId = rx.DeviceId;
			round = DateTime.UtcNow;
			local = mylink.IsLocal;
			minspan = local ? 333 : 1000;
			ctrl = new StatusControl(this);

			QueryAll();
			Interlocked.Increment(ref UNITS.open);
			con.units[devid] = this;
			UNITS[devid] = this;
			DLOG.Print(this, 0, "{0:D8}: Contact", DeviceId);
			Online += getver;
			Online += getsta;
			Online += getgsm;
			Online += getgps;
			Online += getio;
			Online += getains;
			Online += getcan;
			Online += getrun;
			Online += getlog;
			Fast += fast;
			Link = mylink;
			// Clearing bit 2 when the link drops lets SetAccess pass its CondSet test and send the
			// password again on the next pass.
			mylink.Off += (s, e) => { syncFlags.CondClr(2); };
			ctrl.show();
		}

		/// <summary>
		/// Marks version and text1 for re-reading. Resetting lastUtcSync lets the next status poll
		/// sync the clock without waiting 60 s.
		/// </summary>
		void QueryAll()
		{
			updVer = true;
			updText1 = true;
			lastUtcSync = DateTime.MinValue;
		}
		/// <summary>
		/// The first call on a live unit queues close and decrements the open count once. A second
		/// call while a close is pending forces the state back to No, drops the link and hides the
		/// control without waiting for close.
		/// </summary>
		public void Close()
		{
			lock (this)
			{
				if (open == OPN.No)
				{
					open = OPN.Close;
					Once += close;
					Interlocked.Decrement(ref UNITS.open);
				}
				else
				{
					open = OPN.No;
					Link = null;
					ctrl.hide();
				}
			}
			refresh.Set();
		}
		/// <summary>
		/// Acts only on a live unit. The queued close then ends in Disabled, keeping the unit
		/// registered and its control visible.
		/// </summary>
		public void Disable()
		{
			lock (this)
			{
				if (open == OPN.No)
				{
					open = OPN.Ignore;
					Once += close;
					Interlocked.Decrement(ref UNITS.open);
				}
			}
			refresh.Set();
		}
		/// <summary>
		/// Runs from Once after Close or Disable. It sends the connection's own disconnect command
		/// when one is set, then the disconnect service, before dropping the link. Only a full
		/// close removes the unit from UNITS; Closed fires in both cases.
		/// </summary>
		void close(object sender = null, EventArgs e = null)
		{
			if (!string.IsNullOrEmpty(con?.DisConnCmd)) Send(con.DisConnCmd);
			Send(SERVICE.disconnect);
			Link = null;
			if (open == OPN.Ignore)
			{
				DLOG.Print(this, 0, "{0:D8}: Disabled", DeviceId);
				open = OPN.Disabled;
			}
			else
			{
				DLOG.Print(this, 0, "{0:D8}: Closed", DeviceId);
				open = OPN.No;
				ctrl.hide();
				UNITS.Remove(DeviceId);
			}
			Closed.SafeInvoke(this, EventArgs.Empty);
		}
		public event EventHandler Closed;

		/// <summary>
		/// Besides subscribing, it signals refresh so a thread waiting in getver returns without
		/// sitting out its remaining span.
		/// </summary>
		public new event EventHandler Once
		{
			add
			{
				base.Once += value;
				refresh.Set();
			}
			remove
			{
				base.Once -= value;
			}
		}

		/// <summary>
		/// Access failures update two counters under the lock. badpsw takes the nonzero first data
		/// byte of a Denied reply; otherwise it counts up, capped at 100. denied goes from negative
		/// to 0, then 1, 2, 3; reaching 3 counts as unblocked. A Blocked reply sets badpsw to 100.
		/// </summary>
		protected override void Process(object s, Packet pkt)
		{
			if (pkt.ConfCode != PacketCode.OK && pkt.Service == SERVICE.access)
			{
				bool blocked = false, unblocked = false;
				lock (this)
				{
					// Comparing against the old value means the blocked message is pushed only on
					// the transition to 100, or again on the third denial.
					var old = badpsw;
					if (pkt.ConfCode == PacketCode.Denied)
					{
						var b = pkt.Data.getb(0);
						if (b != 0) badpsw = b;
					}
					else if (badpsw < 100) badpsw++;

					if (denied < 0) denied = 0;
					else denied++;

					if (denied == 3) unblocked = true;
					if (pkt.ConfCode == PacketCode.Blocked && (old < 100 || unblocked))
					{ badpsw = 100; blocked = true; }
				}
				// Messages are pushed after the lock is released.
				if (blocked) EVTBAR.push(-1, Lang.cz ? "{0:D8}: Přístup zablokován!!" : "{0:D8}: Access blocked!!", pkt.DeviceId);
				else if (unblocked) EVTBAR.push(-1, Lang.cz ? "{0:D8}: Chybné heslo!" : "{0:D8}: Wrong Password", pkt.DeviceId);
			}
			if (LOGSTT.Fast)
			{
				var rbk = pkt.GetPayload() as ReportBulk;
				if (rbk != null) DBASE[pkt.DeviceId].Add(rbk, lli, DLOG);
			}
			// SendAccess applies its own throttle, so repeated Denied replies do not flood the
			// device with passwords.
			if (pkt.ConfCode == PacketCode.Denied) SendAccess();
			if (_txt_term_await)
			{
				var data = pkt.Payload as TextLoad;
				if (data != null)
				{
					_txt_term_await = false;
					TERM.box.Push(System.Drawing.Color.Black, data.text + "\r\n");
				}
			}
			base.Process(s, pkt);
		}
		/// <summary>
		/// Returns null without sending after three denials, within the spacing interval, or when
		/// the link's security provider has no password. lastSentAccess is stamped before the
		/// password lookup, so a missing password also restarts the interval.
		/// </summary>
		protected Packet SendAccess()
		{
			lock (this)
			{
				if (denied < 0) denied = 0;
				if (denied >= 3) return null;

				var now = DateTime.UtcNow;
				if ((now - lastSentAccess).TotalSeconds < (link.IsLocal ? .5 : 3)) return null;
				lastSentAccess = now;
			}
			var ls = ((ILevelSecurityProvider)link).GetLevelSecurity(devid);
			if (ls == null || string.IsNullOrEmpty(ls.Password)) return null;
			syncFlags.CondSet(2);
			return Send(new Packet(ls, devid, SERVICE.access, new Level.Access(ls.Password)), DefaultTimeout, 0);
		}
		/// <summary>
		/// Sends only when a link exists and syncFlags.CondSet(2) succeeds; the link's Off handler
		/// clears that bit again.
		/// </summary>
		protected override Packet SetAccess()
		{
			if (link == null || !syncFlags.CondSet(2)) return null;
			return SendAccess();
		}

		/// <summary>
		/// Loops until a version reply is accepted, the unit stops being live, or an active pass
		/// fails. Pacing, the password branch and the early return all feed later handlers through
		/// ver, sta and SkipFast.
		/// </summary>
		void getver(object sender, EventArgs e)
		{
			last = Last.VER;

			while (true)
			{
				if (open != OPN.No || link == null) return;

				// At three or more bad passwords, a local unit with a configuration file re-runs
				// cfgHandler directly and retries with badpsw reset to 0. Other units sleep 333 ms
				// and retry.
				if (badpsw >= 3)
				{
					update((STEP)(active ? -2 : -1),
						badpsw >= 50 ? "blocked" : "password");
					QueryAll();
					if (LinkIsLocal && cfgFile != null) using (GetExecGuard()) lock (cfgLock)
						{
							if (cfgFile != null && cfgHandler != null)
							{
								Once -= cfgHandler;
								cfgLikeInit = true;
								cfgHandler(sender, e);
								badpsw = 0;
								continue;
							}
						}
					Thread.Sleep(333);
					continue;
				}

				if (!active)
				{
					if (!local)
					{
						// The span grows every ten rounds through the post-incremented slowdown.
						// Example for remote minspan 1000: slowdown 25 gives span 2000 and
						// normspan 400. If 700 ms have passed since round, the wait is 1300 ms. A
						// refresh signal resets slowdown to 0.
						int span = minspan * Math.Max(1, slowdown++ / 10);
						int normspan = span / slowdiv;
						span -= (int)(DateTime.UtcNow - round).TotalMilliseconds;
						if (span > 0)
						{
							// After 30 slow rounds, a large remaining span lowers slowdiv, raising
							// normspan; an overrun raises it.
							if (slowdown > 30 && slowdiv > 3 && span > normspan * 2) slowdiv--;
							if (refresh.WaitOne(span)) slowdown = 0;
						}
						else if (slowdown > 30) slowdiv++;
					}
					round = DateTime.UtcNow;

					update(STEP.VER, "version");
					SetAccess();
					// Skips the version request when versions are under 60 s old and status under
					// 10 s old on fw510 firmware.
					if (!updVer && ctrl.good && (sta?.fw510) == true)
					{
						if (ver != null && ver.Packet.Good && (DateTime.UtcNow - ver.Packet.Created).TotalSeconds < 60d)
						{
							if ((DateTime.UtcNow - sta.Packet.Created).TotalSeconds < 10d)
							{
								SkipFast = true;
								return;
							}
						}
					}
				}
				// Only active passes retry. A passive failure reports "connect" and loops,
				// sleeping 333 ms while the link is off.
				var pkt = Send(SERVICE.version, DefaultTimeout, active ? DefaultTryCount : 0);
				if (pkt == null)
				{
					QueryAll();
					if (active)
					{
						update(STEP.BAD, "version");
						break;
					}
					update(STEP.ERR, "connect");
					if (!mylink.IsOn) Thread.Sleep(333);
					continue;
				}

				var get = pkt.Payload as Versions;
				if (get == null)
				{
					QueryAll();
					update((STEP)(active ? -2 : -1),
						pkt.ConfCode == PacketCode.Denied ? "password" : "get ver");
					if (active) return;
					Thread.Sleep(1000);
					SendAccess();
					continue;
				}
				// A firmware number change logs the new info and forces text1 to be re-read.
				if (ver == null || ver.fwbeta != get.fwbeta || ver.fwminor != get.fwminor || ver.fwmajor != get.fwmajor)
				{
					DLOG.Print(this, 0, "{0:D8}: {1}", DeviceId, get.Info());
					QueryAll();
				}
				ver = get;

				update(STEP.VER2, "version");

				// The reply "text1 \"abc\"" yields abc, and a bare "text1" clears text1. Any other
				// reply leaves updText1 set, so the next pass asks again.
				if (updText1)
				{
					var textData = Send("^text1").GetPayload() as TextLoad;
					if (textData != null && textData.text != null)
					{
						if (textData.text.StartsWith("text1 "))
						{
							var txt = textData.text.Substring(6);
							// Quotes are stripped only when the first closing quote is the final
							// character; "\"a\"b\"" stays unchanged.
							if (txt.Length >= 2 && txt[0] == '"' && txt.IndexOf('"', 1) == txt.Length - 1) txt = txt.Substring(1, txt.Length - 2);
							text1 = txt;
							updText1 = false;
							EVTBAR.push(0, "{0:D8}: FW {1} {2}", devid, get.FirmVerStr(), text1);
						}
						else if (textData.text == "text1")
						{
							text1 = null;
							updText1 = false;
							EVTBAR.push(0, "{0:D8}: FW {1}", devid, get.FirmVerStr());
						}
					}
				}

				break;
			}
		}
		/// <summary>
		/// Units whose ptid is nonPlc skip status entirely. A failed status read sets Restart and
		/// forces version data to be re-read.
		/// </summary>
		void getsta(object sender = null, EventArgs e = null)
		{
			if (ver.ptid.nonPlc)
			{
				last = Last.SKIP;
				SkipFast = true;
				return;
			}
			last = Last.STA;
			update(STEP.STA, "state");
			var pkt = Send(SERVICE.status).GetPayload() as Status;
			if (pkt == null)
			{
				update(STEP.BAD, "state");
				QueryAll();
				Restart = true;
				return;
			}
			sta = pkt;
			if ((pkt.ble?.Length ?? 0) == 0) bledet = null;
			else
			{
				var src = pkt.ble;
				var arr = new Status.BleDetect[src.Length];
				Array.Copy(src, arr, arr.Length);
				// A copy sorted by formatted address keeps bledet in a stable order between polls.
				Array.Sort(arr, (a, b) => StringComparer.Ordinal.Compare(BleUtils.Format(a), BleUtils.Format(b)));
				bledet = arr;
			}
			ctrl.shutdown = pkt.fw510 && (pkt.S[0x80000000]);

			var flags = pkt.sys?.defects ?? 0;
			// An RTC defect is hidden until it persists for 15 s. If first seen at 0 s, it is
			// hidden at 10 s and shown at 16 s. A clear status resets the timer.
			if ((flags & Status.DefectFlags.RTC) != 0) // RTC.
			{
				var now = DateTime.UtcNow;
				if (badRtcSince > now || (now - badRtcSince).TotalSeconds < 15)
				{
					if (badRtcSince > now) badRtcSince = now;
					flags &= ~Status.DefectFlags.RTC;
				}
			}
			else badRtcSince = DateTime.MaxValue;
			// An nRF defect is hidden for its first second and whenever status bit 0x00010000 or
			// 0x100 is set.
			if ((flags & Status.DefectFlags.NRF) != 0) // nRF.
			{
				var now = DateTime.UtcNow;
				if (badNrfSince > now || ((now - badNrfSince).TotalSeconds < 1 || pkt.S[0x00010000] || pkt.S[0x100]))
				{
					if (badNrfSince > now) badNrfSince = now;
					flags &= ~Status.DefectFlags.NRF;
				}
			}
			else badNrfSince = DateTime.MaxValue;
			// Accelerometer defects are ignored for hwmajor 5000–5999 with hwminor ending in 5,
			// for example 5123 and 15.
			if ((flags & Status.DefectFlags.ACC) != 0 && ver.hwminor % 10 == 5 && ver.hwmajor / 1000 == 5)
			{
				flags &= ~Status.DefectFlags.ACC;
			}
			ctrl.defect = flags != 0;
			// Only defects absent from the previous poll are announced; defects is updated further
			// down.
			if ((flags & ~defects) != 0)
			{
				if ((flags & Status.DefectFlags.RTC) != 0) EVTBAR.Push(-2, Lang.cz ? "{0:D8}: Detekována chyba RTC (32kHz krystal)" : "{0:D8}: RTC problem detected (32kHz crystal)", DeviceId);
				if ((flags & Status.DefectFlags.RECS) != 0) EVTBAR.Push(-2, Lang.cz ? "{0:D8}: Detekováno narušení paměti záznamů" : "{0:D8}: Record store defect detected (memory corrupted)", DeviceId);
				if ((flags & Status.DefectFlags.CFG) != 0) EVTBAR.Push(-2, Lang.cz ? "{0:D8}: Detekována chyba konfigurace (poškození paměti)" : "{0:D8}: Configuration defect detected (memory corrupted)", DeviceId);
				if ((flags & Status.DefectFlags.X32k) != 0) EVTBAR.Push(-2, Lang.cz ? "{0:D8}: Detekována chyba 32kHz krystalu" : "{0:D8}: 32kHz crystal malfunction detected", DeviceId);
				if ((flags & Status.DefectFlags.X12M) != 0) EVTBAR.Push(-2, Lang.cz ? "{0:D8}: Detekována chyba 12MHz krystalu" : "{0:D8}: 12MHz crystal malfunction detected", DeviceId);
				if ((flags & Status.DefectFlags.NRF) != 0) EVTBAR.Push(-2, Lang.cz ? "{0:D8}: Detekována chyba nRF24L přijímače" : "{0:D8}: nRF24L chip malfunction detected", DeviceId);
				if ((flags & Status.DefectFlags.ACC) != 0) EVTBAR.Push(-2, Lang.cz ? "{0:D8}: Detekována chyba akcelerometru" : "{0:D8}: Accelerometer malfunction detected", DeviceId);
				if ((flags & Status.DefectFlags.BAT) != 0) EVTBAR.Push(-2, Lang.cz ? "{0:D8}: Detekována chyba monitoru baterie" : "{0:D8}: Battery monitor malfunction detected", DeviceId);
			}

			bool critical = false, inh = false;
			// Warn bit 32 toggles binCritical, except within 2 s of a write while afterWrite is
			// set.
			if ((pkt.warn & 32) != 0 != binCritical)
			{
				var wt = writeTime;
				if (!afterWrite || (DateTime.UtcNow - wt).TotalSeconds > 2)
				{
					binCritical = !binCritical;
					critical = true;
					afterWrite = false;
				}
			}
			if ((pkt.warn & 16) != 0 != cfgInhibit)
			{
				cfgInhibit = !cfgInhibit;
				inh = true;
			}
			if (binCritical && (critical || inh))
				EVTBAR.Push(-2, cfgInhibit ?
					(Lang.cz ? "{0:D8}: Probíhá zápis konfigurace" : "{0:D8}: Configuration write in progress") :
					(Lang.cz ? "{0:D8}: Probíhá upgrade firmware či zápis konfigurace" : "{0:D8}: Firmware upgrade or configuration write in progress"), DeviceId);

			// When warn bit 128 disagrees with the global BIGTIME option, the option is flipped
			// for every unit and the report view is cleared on the UI thread. The switch counter
			// decays by 1 per 10 s since the last switch and resets after 60 s. Example: counter 3
			// and 25 s elapsed gives 1, then 2 after this switch.
			var inerror = (pkt.warn & 128) != 0;
			if (pkt.fw510 && inerror == ((Record.DefaultOpts & Record.OPTS.BIGTIME) == 0)) lock (_log_fmt_lock)
				{
					var now = DateTime.UtcNow;
					var ds = (now - _log_fmt_last_switch).TotalSeconds;
					if (_log_fmt_switch_counter > 0 && ds >= 10)
					{
						if (ds >= 60) _log_fmt_switch_counter = 0;
						else _log_fmt_switch_counter -= Math.Min(_log_fmt_switch_counter, ((uint)ds / 10));
					}

					if (_log_fmt_switch_counter != uint.MaxValue)
					{
						_log_fmt_last_switch = now;
						_log_fmt_switch_counter++;

						Record.DefaultOpts ^= Record.OPTS.BIGTIME;
						EVTBAR.Push(-2, Lang.cz
							? "{0:D8}: Formátu času přepnut na " + (inerror ? "dlouhý" : "krátký")
							: "{0:D8}: Time format changed to " + (inerror ? "long" : "short"), DeviceId);
						IDE.BeginInvoke(new Action(REPORT.Clear));
					}
				}

			defects = flags;

			// The clock is corrected when it drifts more than 3 s and no sync succeeded in the
			// last 60 s. The sent time is 10 ms ahead locally and 100 ms remotely.
			if (UISTT.AutoSyncTime && sta.time != DateTime.MinValue)
			{
				var now = DateTime.UtcNow;
				if (Math.Abs((sta.time - now).TotalSeconds) > 3)
				{
					if (lastUtcSync == DateTime.MinValue || (now - lastUtcSync).TotalSeconds > 60)
					{
						update(STEP.STA2, "sync");
						var sync = Send(new SyncTime(now.AddMilliseconds(local ? 10 : 100)));
						if (sync?.Good == true) lastUtcSync = now;
					}
				}
			}

			update(STEP.STA2, "keys");

			// fw510 status carries keys itself, so getKey is skipped. A firmware mismatch with ver
			// forces a restart, up to 10 unbalanced mismatches; matches count back down. Past 10,
			// it falls through to getKey.
			if (pkt.fw510)
			{
				if (mem != null)
				{
					// The new status inherits the previous buffer before replacing mem.
					sta.buf = mem.buf;
					mem = pkt;
				}
				lli = pkt;
				key = null;
				update(STEP.STA3, "keys");
				if (pkt.fwMajor == ver.fwmajor && pkt.fwMinor == ver.fwminor && pkt.fwBeta == ver.fwbeta)
				{
					if (_sta_restarts > 0) _sta_restarts--;
					return;
				}
				QueryAll();
				if (_sta_restarts < 10)
				{
					_sta_restarts++;
					Restart = true;
					return;
				}
			}

			var keypkt = Send(SERVICE.getKey).GetPayload() as DallasKeys;
			if (keypkt != null) key = keypkt;
			update(keypkt == null ? STEP.BAD : STEP.STA3, "keys");
		}

		/// <summary>
		/// An Ahead reply to the config read starts from a blank IntCfg7. Otherwise a nonzero yaw
		/// is zeroed and written before sampling. Every exit bumps _cal3d_err or _cal3d_ok and sets
		/// _cal3d_gw.
		/// </summary>
		internal void calibXY(object sender, EventArgs e)
		{
			ctrl.update(200, "calXY: icfg");
			var cfg = Send(new GetFile(uint.MaxValue, 0, 0x100));
			if (cfg == null || cfg.ConfCode != PacketCode.Ahead && (!cfg.Good || !(cfg.Payload is GetFile)))
			{
				DLOG.Print(this, -1, "{0:D8}: Int. Config Read Error (conf: {1})", DeviceId, cfg == null ? -1 : (int)cfg.ConfCode);
				ctrl.update(-3, "icfg: err");
				_cal3d_err++;
				_cal3d_gw.Set();
				return;
			}
			var ic = new IntCfg7();
			if (cfg.ConfCode != PacketCode.Ahead)
			{
				ic.Packed = ((Level.GetFile)cfg.Payload).data;
				if (ic.M3Yaw != 0)
				{
					DLOG.Print(this, 0, "{0:D8}: Original angle: {1:F0}°", DeviceId, ic.M3Yaw);

					ctrl.update(200, "calXY: zero");
					ic.M3Yaw = 0;
					cfg = Send(new IntCfgWrite(ic));
					if (cfg == null || !cfg.Good)
					{
						DLOG.Print(this, -1, "{0:D8}: Int. Config Write Error (conf: {1})", DeviceId, cfg == null ? -1 : (int)cfg.ConfCode);
						ctrl.update(-3, "calXY: err");
						_cal3d_err++;
						_cal3d_gw.Set();
						return;
					}
					Thread.Sleep(500);
				}
			}

			ctrl.update(200, "calXY: get");
			double sum = 0, prev = 0;
			int n = _cal3d_truck ? 5 : 10;
			int radmin = _cal3d_truck ? 36 : 100;
			double nmax = _cal3d_truck ? 4 : 2;
			var m3 = new Level.Status.M3D();
			var first = true;
			int got = 0;
			// Needs n consecutive samples with mz in −75…−45, an XY square of at least radmin, and
			// each angle step within nmax of the running mean. Any bad sample restarts the count;
			// a bad first Z aborts.
			while (got < n)
			{
				if (!first) Thread.Sleep(30);
				if (!get3d(out m3))
				{
					ctrl.update(-3, "calXY: err");
					_cal3d_err++;
					_cal3d_gw.Set();
					return;
				}
				if (first)
				{
					first = false;
					if (m3.mz < -75 || m3.mz > -45)
					{
						DLOG.Print(this, -1, "{0:D8}: Z-axis value {1} is out of expected range", DeviceId, m3.mz);
						ctrl.update(-3, "calXY: bad");
						_cal3d_err++;
						_cal3d_gw.Set();
						return;
					}
				}
				if ((m3.mx * m3.mx + m3.my * m3.my) < radmin || m3.mz < -75 || m3.mz > -45)
				{
					if (got > 0)
						DLOG.Print(this, -3, "{0:D8}: 3D Sensor values #{4:D2}: {1}, {2}, {3}; Square: {5:D}", DeviceId, m3.mx, m3.my, m3.mz, got, m3.mx * m3.mx + m3.my * m3.my);
					got = 0;
					continue;
				}

				var raw = Math.Atan2(m3.my, -m3.mx) * (180.0 / Math.PI);
				// Differences are taken against the first angle and wrapped by IEEERemainder: 179°
				// then −179° gives 2°, not −358°. First 90°, then 92°, gives a mean of 91°.
				var diff = got == 0 ? 0 : Math.IEEERemainder(raw - prev, 360);
				if (got > 0 && Math.Abs(diff - sum / got) > nmax)
				{
					DLOG.Print(this, -3, "{0:D8}: 3D Sensor values #{6:D2}: {1}, {2}, {3}; Angle: {4:F0}° ({5:F0}°) diff: {7:F1}", DeviceId, m3.mx, m3.my, m3.mz, raw, prev + sum / got, got, diff - sum / got);
					got = 0;
					continue;
				}
				if (got++ == 0) { prev = raw; sum = 0; } else sum += diff;
				DLOG.Print(this, got == n ? 1 : 0, "{0:D8}: 3D Sensor values #{6:D2}: {1}, {2}, {3}; Angle: {4:F0}° ({5:F0}°, {7:F1}°)", DeviceId, m3.mx, m3.my, m3.mz, raw, Math.IEEERemainder(prev + sum / got, 360), got, diff - sum / got);
			}

			ctrl.update(200, "calXY: write");
			ic.M3Mode = IntCfg7.M3M.LIS3DH;
			// The stored yaw is the mean angle wrapped into −180…180.
			ic.M3Yaw = (float)Math.IEEERemainder(prev + sum / n, 360);

			cfg = Send(new IntCfgWrite(ic));
			if (cfg == null || !cfg.Good)
			{
				DLOG.Print(this, -1, "{0:D8}: Int. Config Write Error (conf: {1})", DeviceId, cfg == null ? -1 : (int)cfg.ConfCode);
				ctrl.update(-3, "calXY: err");
				_cal3d_err++;
				_cal3d_gw.Set();
				return;
			}

			_cal3d_ic7 = ic;
			_cal3d_ok++;
			_cal3d_gw.Set();
		}
		internal void dellog(object sender, EventArgs e)
		{
			ctrl.update(200, "delete");
			var reply = Send(SERVICE.llDel);
			if (reply == null || !reply.Good)
			{
				DLOG.Print(this, -1, "{0:D8}: Clear Log Error (conf: {1})", DeviceId, reply == null ? -1 : (int)reply.ConfCode);
				ctrl.update(-3, "delete");
				return;
			}
		}
		/// <summary>
		/// Each round starts a search and polls every 100 ms while the reply is Ahead, giving up
		/// after 11 s. A False reply ends the search, and a repeated address stops the loop.
		/// Results go to TOOLS on its thread, or null if none were found.
		/// </summary>
		internal void searchDallas(object sender, EventArgs e)
		{
			ctrl.update(200, "dallas");
			var found = new Dictionary<ulong, DallasFound>();
			while (true)
			{
				var list = Send(SERVICE.owbSearch);
				if (list == null || !list.Good)
				{
					DLOG.Print(this, -1, "{0:D8}: Dallas Search Error (conf: {1})", DeviceId, list == null ? -1 : (int)list.ConfCode);
					ctrl.update(-3, "dallas");
					break;
				}
				var stime = DateTime.UtcNow;
				bool stop = false;
				do
				{
					Thread.Sleep(100);
					list = Send(SERVICE.owbNew);
					if (list == null || list.Corrupted || (list.ConfCode != PacketCode.OK && list.ConfCode != PacketCode.Ahead && list.ConfCode != PacketCode.False))
					{
						DLOG.Print(this, -1, "{0:D8}: Dallas Query Error (conf: {1})", DeviceId, list == null ? -1 : (int)list.ConfCode);
						ctrl.update(-3, "dallas");
						stop = true;
						break;
					}
					if (list.ConfCode == PacketCode.Ahead && (DateTime.UtcNow - stime).TotalSeconds >= 11)
					{
						stop = true;
						break;
					}
				} while (list.ConfCode == PacketCode.Ahead);
				if (stop || list.ConfCode == PacketCode.False) break;

				var one = list.Payload as DallasFound;
				if (one == null)
				{
					DLOG.Print(this, -1, "{0:D8}: Dallas Query Parse Error", DeviceId);
					ctrl.update(-3, "dallas");
					break;
				}
				DLOG.Print(this, 1, "{0:D8}: Found {1:X16}", DeviceId, one.address);
				ctrl.update(200, "dallas");
				if (found.ContainsKey(one.address)) break;
				found[one.address] = one;
			}
			TOOLS.BeginInvoke(TOOLS.enableDallas, null, found.Count > 0 ? found : null);
		}
		internal void fullReset(object sender, EventArgs e)
		{
			ctrl.update(200, "reset");
			Send(SERVICE.reset);
			// fw510 units re-read status at once after the reset.
			if (sta?.fw510 == true) getsta(sender, e);
		}
		internal void sleep(object sender, EventArgs e)
		{
			ctrl.update(200, "sleep");
			var reply = Send(new Sleep(true));
			if (reply == null || !reply.Good)
			{
				ctrl.update(-3, "sleep");
				EVTBAR.push(-1, Lang.cz ? "{0:D8}: Usnutí jednotky se neprovedlo" : "{0:D8}: Sleep mode not entered", DeviceId);
				return;
			}
			else EVTBAR.push(4, Lang.cz ? "{0:D8}: Jednotka přepnuta do spánku" : "{0:D8}: Unit put into Sleep Mode", DeviceId);
		}
		internal void wake(object sender, EventArgs e)
		{
			ctrl.update(200, "wake");
			var reply = Send(new Sleep(false));
			if (reply == null || !reply.Good)
			{
				ctrl.update(-3, "wake");
				EVTBAR.push(-1, Lang.cz ? "{0:D8}: Probuzení jednotky se neprovedlo" : "{0:D8}: Unit wakeup not executed", DeviceId);
				return;
			}
			else EVTBAR.push(4, Lang.cz ? "{0:D8}: Jednotka probuzena" : "{0:D8}: Unit woken up", DeviceId);
		}
		internal void syncTime(object sender = null, EventArgs e = null)
		{
			ctrl.update(200, "time");
			var now = DateTime.UtcNow;
			var reply = Send(new SyncTime(now.AddMilliseconds(local ? 10 : 100)));
			if (reply == null || !reply.Good)
			{
				ctrl.update(-3, "time");
				EVTBAR.push(-1, Lang.cz ? "{0:D8}: Synchronizace času neprovedena" : "{0:D8}: Time Synchronization failed", DeviceId);
				return;
			}
			else EVTBAR.push(4, Lang.cz ? "{0:D8}: Čas nastaven" : "{0:D8}: Time synchronized", DeviceId);
			// Stamped only on success, which holds off automatic sync in getsta for 60 s.
			lastUtcSync = now;
		}

		private void update(STEP step, string what)
		{
			// Control updates are suppressed once SHUTDOWN is set.
			if (!SHUTDOWN) ctrl.update((int)step, what);
		}
	}
}
