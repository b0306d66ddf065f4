/*
 * Polls a connected unit in stages and runs its text commands and firmware upload. Each get
 * handler sends one or two service requests, stores the decoded payload in a shared field and
 * reports through update with a start step and then a done or BAD step. fast picks one handler per
 * tick from the FAST mode, skips any whose data the shared last marker shows was just fetched, and
 * sets active around the call so getlog reuses its cached report state. updfw pipelines firmware
 * chunks, shrinking them after rejections. The DataGrid part binds the user-text grid to the text
 * box and editor events.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Concurrent;
using System.Drawing;

using Solvario;
using Level;

public partial class QuateRix: FireForm, ILangAware, IMessageFilter
{
internal partial class Unit: OnlineReceiver
	{
	void getgsm(object sender, EventArgs e)
		{
		// last records which fetch ran most recently so fast can avoid repeating it on its next
		// tick.
		last = Last.GSM;
		update(STEP.GSM, "gsm");
		// The cast yields null for a missing or differently typed reply; the old gsm value is then
		// kept and the step becomes BAD.
		GetGsm m = PacketUtils.GetPayload(Send(SERVICE.getGsm)) as GetGsm;
		if (m is object) gsm = m;
		update(
			(m is null) ? STEP.BAD :
			STEP.GSM2, "gsm");
		}

	void getgps(object sender, EventArgs e)
		{
		// SKIP and SkipFast are set before any early return, so an LG_BZP device, or one whose
		// status already holds GPS, never counts as a fresh GPS fetch.
		last = Last.SKIP;
		SkipFast = true;
		if (ver.ptid == PTID.LG_BZP) return;

		update(STEP.GPS, "gps");
		// When the status report carries GPS, the separate gps and igps values are dropped and the
		// step jumps straight to GPS3.
		if (sta?.hasGps == true)
			{
			gps = null;
			igps = null;
			update(STEP.GPS3, "gps");
			return;
			}
		SkipFast = false;
		last = Last.GPS;

		Packet rep = Send(SERVICE.getGps);
		GPS m = PacketUtils.GetPayload(rep) as GPS;
		if (m is null)
			{
			update(STEP.BAD, "gps");
			return;
			}

		gps = m;
		update(STEP.GPS2, "gps");
		// LG_FOX devices get only the GPS request; others also need IGPS, whose failure reports
		// BAD even though gps is already stored.
		if (ver.ptid != PTID.LG_FOX)
			{
			rep = Send(SERVICE.getIGPS);
			IGPS x = PacketUtils.GetPayload(rep) as IGPS;
			if (x is null)
				{
				update(STEP.BAD, "gps");
				return;
				}
			igps = x;
			}
		update(STEP.GPS3, "gps");
		}

	void getio(object sender, EventArgs e)
		{
		last = Last.IO;
		update(STEP.IO, "io");
		Packet rep = Send(SERVICE.getIO);
		IoState m = PacketUtils.GetPayload(rep) as IoState;
		if (m is object) io = m;
		update(
			(m is null) ? STEP.BAD :
			STEP.IO2, "io");
		}

	void getains(object sender, EventArgs e)
		{
		last = Last.AINS;
		update(STEP.AIN, "ain");
		AnalogValues2 a2 = null;
		// _a2u_cd is a countdown: listAins is tried only at zero, and a failure sets it to 10.
		// Each later fallback call decrements it, so the next ten polls use getAIN alone and the
		// eleventh tries listAins again.
		if (_a2u_cd == 0) a2 = PacketUtils.GetPayload(Send(SERVICE.listAins)) as AnalogValues2;
		string txt;
		if (a2 != null)
			{
			ains = a2;
			txt = a2.ToString();
			}
		else
			{
			if (_a2u_cd == 0) _a2u_cd = 10;
			else _a2u_cd--;
			AnalogValues a = PacketUtils.GetPayload(Send(SERVICE.getAIN)) as AnalogValues;
			if (a is object) ains = a;
			update(
				(a is null) ? STEP.BAD :
				STEP.AIN2, "ain");
			// The text reply must begin with "ains "; the rest is parsed as the same semicolon
			// list that a2.ToString() gives.
			TextLoad b = PacketUtils.GetPayload(Send("^ains")) as TextLoad;
			if (b is null || !b.text.StartsWithOIC("ains "))
				{
				update(STEP.BAD, "ain");
				return;
				}
			txt = b.text.Substring(5);
			}
		// Each entry is split at its first '='. For example, "a=1;b" gives names ["a","b"] and
		// values ["1",""].
		string[] arr = txt.Split(';');
		string[] n = null, v = null;
		// The previous name and value arrays are reused and overwritten in place when their
		// lengths match, so a holder of the earlier xains sees them change; the outer array is
		// always new.
		string[][] jsi = xains;
		if (jsi is object)
			{ n = jsi[1]; v = jsi[2]; }
		if (n is null || n.Length != arr.Length)
			{
			n = new string[arr.Length];
			}
		if (v is null || v.Length != arr.Length)
			{
			v = new string[arr.Length];
			}
		for (int i = 0; i < arr.Length; i++)
			{
			string s = arr[i];
			int j = s.IndexOf('=');
			n[i] = (j < 0) ? s : s.Substring(0, j);
			v[i] = (j < 0) ? "" : s.Substring(j + 1);
			}
		xains = new string[][] { arr, n, v };	
		update(STEP.AIN3, "ain");
		}

	void getcan(object sender, EventArgs e)
		{
		last = Last.SKIP;
		SkipFast = true;
		// Devices with a PTID ordered below BlueHw, and non-PLC devices, have no CAN poll.
		if (ver.ptid < PTID.BlueHw || ver.ptid.nonPlc) return;

		// With fw510 status the separate can value is dropped; only a BlueWire whose status has
		// CAN reports CAN2, without any request.
		if (sta?.fw510 == true)
			{
			can = null;
			if ((ver.ptid == PTID.BlueWire) && sta.hasCan)
				update(STEP.CAN2, "can");
			return;
			}
		SkipFast = false;
		last = Last.CAN;
		Packet rep;

		update(STEP.CAN, "can");
		rep = Send(SERVICE.canState);
		CanState m = PacketUtils.GetPayload(rep) as CanState;
		if (m is object)
			{
			can = m;
			}
		update(
			(m is null) ? STEP.BAD :
			STEP.CAN2, "can");
		}

	void getrun(object sender, EventArgs e)
		{
		if (ver.ptid.nonPlc)
			{
			last = Last.SKIP;
			SkipFast = true;
			return;
			}
		last = Last.RUN;
		update(STEP.RUN, "run");
		// The request flag is true only for version 5.17 or later.
		Packet rep = Send(new RunLogReq(ver?.AtLeast(5, 17) == true));
		RunLog m = PacketUtils.GetPayload(rep) as RunLog;
		if (m is object)
			{
			run = m;
			}
		update(
			(m is null) ? STEP.BAD :
			STEP.RUN2, "run");
		}

	void getlog(object sender, EventArgs e)
		{
		last = Last.LOG;
		update(STEP.LOG, "log");
		ReportState now = null;
		// The regular poll (active false) refreshes the report state here. A call from fast skips
		// this and uses the cached lli, refreshing memory only after the buffer has caught up, in
		// the active block below.
		if (!active)
			{
			// With fw510 status and a known mem, the status itself serves as the report state.
			if ((sta?.fw510 == true) && (mem is object)) now = sta;
			else
				{
				if (!ver.NonPlc)
					{
					MemoryState m1 = PacketUtils.GetPayload(Send(SERVICE.mem)) as MemoryState;
					if (m1 is object) 
						{
						mem = m1;
						// A memory state serves as report state only if it has records or report
						// is zero; otherwise llInfo is asked.
						if ((m1.count > 0) || (m1.report == 0))
							{
							now = m1;
							if (sta?.fw510 == true) ((MemoryState)sta).buf = m1.buf;
							}
						}
					}
				update(STEP.LOG2, "log");
				if (now is null)
					{
					Packet rep = Send(SERVICE.llInfo);
					now = PacketUtils.GetPayload(rep) as ReportState;
					}
				if (now is null)
					{
					update(STEP.BAD, "log");
					return;
					}
				}
			lli = now;
			}
		now = lli;

		ReportView.Buffer b = DBASE[devid];
		LevelSecurity ls = link.GetLevelSecurity(devid);

		// Bulk size is 512 bytes (5 KiB in Fast mode) for local, Stream or GB060 links, and 1 KiB
		// (10 KiB in Fast mode) otherwise.
		uint nomBulk = (uint)((local || ls.Protocol == PROTOCOL.Stream || ls.Protocol == PROTOCOL.GB060) ?
			(LOGSTT.Fast ? 5 * 1024 : 512) :
			(LOGSTT.Fast ? 10 * 1024 : 1024));
		// A zero limit skips all buffer syncing, and only b.info is set.
		uint limBytes = LOGSTT.LimitBytes(local);
		if (limBytes != 0)
			{
			uint limBegin = now.begin;
			// limBegin is the lowest offset worth fetching. For example, begin 0, end 100000 and
			// limit 65536 give limBegin 34464.
			if (now.end > limBytes && now.begin < now.end - limBytes)
				{
				limBegin = now.end - limBytes;
				}

			// Newest data is fetched first: the request always ends at now.end. For example,
			// bottom 90000, end 100000 and bulk 1024 request 98976..100000.
			uint bottom = b.EndOffset;
			if (bottom < limBegin) bottom = limBegin;
			if (bottom < now.end)
				{

				update(STEP.LOG3, "log");
				uint reqLen = Math.Min(now.end - bottom, nomBulk);
				Packet rep = Send(new ReportRequest(now.end - reqLen, now.end));
				ReportBulk rb = PacketUtils.GetPayload(rep) as ReportBulk;
				if (rb is null)
					{
					update(STEP.BAD, "log");
					return;
					}
	
				// In Fast mode the bulk is fetched but not stored.
				if (!LOGSTT.Fast) b.Add(rb, now, DLOG);

				update(STEP.LOG4, "log");
				return;
				}

			// Once the tail is complete, the buffer is filled downward from TopStart toward the
			// higher of TopGapOff and limBegin. The Min with top keeps top - reqLen from going
			// below zero. Each call moves at most one bulk.
			uint top = b.TopStart;
			if (top > limBegin)
				{

				update(STEP.LOG3, "log");
				uint topBegin = (b.TopGapOff > limBegin) ? b.TopGapOff : limBegin;
				uint reqLen = Math.Min(top - topBegin, Math.Min(nomBulk, top));
				Packet rep = Send(new ReportRequest(top - reqLen, top));
				ReportBulk rb = PacketUtils.GetPayload(rep) as ReportBulk;
				if (rb is null)
					{
					update(STEP.BAD, "log");
					return;
					}
	
				if (!LOGSTT.Fast) b.Add(rb, now, DLOG);

				update(STEP.LOG4, "log");
				return;
				}

			// Reached only when the buffer already covers the window; under fast, memory state is
			// refreshed here instead of at the top.
			if (active)
				{
				MemoryState m2 = PacketUtils.GetPayload(Send(SERVICE.mem)) as MemoryState;
				if (m2 is null)
					{
					update(STEP.BAD, "log");
					return;
					}
				mem = m2;
				if ((m2.count > 0) || (m2.report == 0))
					{
					now = m2;
					if (sta is object) ((MemoryState)sta).buf = m2.buf;
					}

				update(STEP.LOG3, "log");
				if (now is null)
					{
					Packet rep = Send(SERVICE.llInfo);
					now = PacketUtils.GetPayload(rep) as ReportState;
					}
				if (now is null)
					{
					update(STEP.BAD, "log");
					return;
					}
				lli = now;
				}
			}

		// b.info is updated only on calls that requested no bulk.
		b.info = now;
		update(STEP.LOG4, "log");
		}

	void fast(object sender, EventArgs e)
		{
		// On a non-local link with slowdown above 30, fast waits for refresh for minspan × max(1,
		// slowdown/10) / slowdiv and does nothing unless signalled. Slowdown 45 gives a factor of
		// 4.
		if ((slowdown > 30) && !local)
			{
			if (!refresh.WaitOne(minspan * Math.Max(1, slowdown / 10) / slowdiv)) return;
			slowdown = 0;
			}

		if (FAST == F.None) return;
		// A previous handler that skipped leaves SKIP, and that blocks every fast fetch.
		if (last == Last.SKIP) return;
		if (!ctrl.good || ctrl.marquee) return;
		// active makes getlog use the cached lli and makes updfw's getver call behave the same
		// way.
		active = true;

		switch (FAST)
			{
		case F.GSM:
			// Each case skips when last shows that its own data, or the data of the step before
			// it, was just fetched.
			if (last != Last.STA && last != Last.GSM) getgsm(sender, e);
			break;
		case F.GPS:
			if (last != Last.GSM && last != Last.GPS)
				{
				if (sta?.hasGps == true) { if (last != Last.STA) getsta(sender, e); }
				else getgps(sender, e);
				}
			break;
		case F.Report:
			if (last != Last.RUN && last != Last.LOG) getlog(sender, e);
			break;
		case F.CAN:
			// motionState is polled on every CAN tick for version 5.15 or later, regardless of the
			// skip checks.
			if (ver?.AtLeast(5, 15) == true)
				{
				Packet rep = Send(SERVICE.motionState);
				MotionState m = PacketUtils.GetPayload(rep) as MotionState;
				if (m is object) msta = m;
				}
			if (last != Last.AINS && last != Last.CAN)
				{
				if (sta?.hasCan == true) { if (last != Last.STA) getsta(sender, e); }
				else getcan(sender, e);
				}
			break;
		case F.RunLog:
			if (last != Last.CAN && last != Last.RUN) getrun(sender, e);
			break;
		case F.IO:
			if (last != Last.GPS && last != Last.IO && last != Last.AINS)
				{
				getio(sender, e);
				getains(sender, e);
				}
			break;
			}

		active = false;
		}

	private static object _log_fmt_lock = new object();
	private static DateTime _log_fmt_last_switch = DateTime.MinValue;

	private byte getTxtTermId()
		{
		// Firmware major below 5 always gets id 0. Otherwise the counter increments and steps past
		// 0 when it wraps, so a counted id is never 0.
		if ((ver?.fwmajor ?? 0) < 5) return 0;
		if (++_txt_term_id == 0) _txt_term_id++;
		return _txt_term_id;
		}

	/// <summary>
	/// Kinds of fetch that fast compares against; SKIP marks a handler that returned without
	/// fetching.
	/// </summary>
	private enum Last { SKIP, VER, STA, GSM, GPS, IO, AINS, CAN, RUN, LOG, }
	/// <summary>
	/// Progress codes passed to update. Negatives are errors, MARQUEE marks indeterminate work, and
	/// PERCENT plus 0..100 reports upload progress.
	/// </summary>
	internal enum STEP
		{
		VER=0, VER2=1, STA, STA2, STA3, GSM,GSM2, GPS,GPS2,GPS3, IO,IO2, AIN,AIN2,AIN3, CAN,CAN2, RUN,RUN2, LOG,LOG2,LOG3,LOG4, MAX = LOG4, ERR=-1, BAD=-2, FAIL=-3,
		MARQUEE=200,
		PERCENT=1000
		}


	/* Firmware upgrade */
	internal static int fwUpdates = 0;

	internal void sendtxt(object sender, EventArgs e)
		{
		// The command is taken and cleared before sending, so it runs once. The reply is not read
		// here; _txt_term_await is set before the send.
		if (txtcmd is null) return;
		string arg = txtcmd;
		txtcmd = null;
		update(STEP.MARQUEE, "command");
		_txt_term_await = true;
		Send(new TextLoad(getTxtTermId(), arg));
		}

	internal void runact(object sender, EventArgs e)
		{
		if (actcmd is null) return;
		string arg = actcmd;
		actcmd = null;
		update(STEP.MARQUEE, "run action");
		TextLoad r = PacketUtils.GetPayload(Send(new TextLoad(getTxtTermId(), arg))) as TextLoad;
		// act is the command's first word. For example, "reset now" gives "reset".
		int x = arg.IndexOf(' ');
		string act = (x < 0) ? arg : arg.Substring(0, x);
		if (r?.text is null)
			{ EVTBAR.push(-1, Lang.cz ? "Akci '{0}' se v {1:D8} nepodařilo spustit (bez odpovědi)" : "Action '{0}' was not executed in {1:D8} (no answer)", act, DeviceId); return; }
		// Success needs the reply to start with act, followed by its end, a '.' or whitespace. So
		// "reset ok" succeeds, while "resetx" fails.
		if (r.text.StartsWithOIC(act) && (r.text.Length == act.Length || r.text[act.Length] == '.' || Char.IsWhiteSpace(r.text[act.Length])))
			EVTBAR.push(5, Lang.cz ? "{1:D8}: Akce '{0}' spuštěna" : "{1:D8}: Action '{0}' executed", act, DeviceId);
		else
			EVTBAR.push(-1, Lang.cz ? "{1:D8}: Akci '{0}' se nepodařilo spustit (odpověď: '{2}')" : "{1:D8}: Action '{0}' was not executed (answer: '{2}')", act, DeviceId, r.text);
		}

	/* Upgrade */
	internal void updfw(object sender, EventArgs e)
		{
		update(STEP.MARQUEE, "firm: ver");
		// The version is fetched on demand, with active set around the call as fast does.
		if (ver is null)
			{
			active = true;
			getver(sender, e);
			active = false;
			}
		if (ver is null) { EVTBAR.push(-1, Lang.cz ? "Nepodařilo se získat verzi rozhraní {0:D8}" : "Could not query interface version from {0:D8}", DeviceId); return; }

		FirmFile fwTop;
		bool fwForceNow, fwSmallNow, fwNoCopyNow;
		int fwTokenNow;
		// Upload settings are snapshotted under fwLock so later changes can't mix into this
		// upload.
		lock (fwLock)
			{
			fwTop = fw;
			fwForceNow = fwForce;
			fwSmallNow = fwSmall;
			fwNoCopyNow = fwNoCopy;
			fwTokenNow = fwToken;
			}
		// GetAlt picks the image matching this hardware; null means none fits.
		FirmFile fwAlt = fwTop.GetAlt(ver.hwlong);
		if (fwAlt is null)
			{
			DLOG.Print(this, -1, "{0:D8}: Firmware {1} does not accept HW {2}.{3:D2}", DeviceId, fwTop.FirmVerStr(), ver.hwmajor, ver.hwminor);
			EVTBAR.push(-1, Lang.cz ? "Verze firmware a hardware se neshodují v {0:D8}" : "Firmware version is different from hardware version in {0:D8}", DeviceId);
			update(STEP.FAIL, "firm: ver");
			return;
			}
		// Unless forced, an image with the same version aborts with FAIL.
		if ((!fwForceNow) && (fwAlt.SameVer(ver)))
			{
			DLOG.Print(this, LogDetail.Info, "{0:D8}: Already {1}", DeviceId, fwAlt.LongVerStr());
			update(STEP.FAIL, "firm: same");
			EVTBAR.push(-2, Lang.cz ? "Verze firmware se shoduje v {0:D8}" : "Firmware version is the same in {0:D8}", DeviceId);
			return;
			}

		DLOG.Print(this, LogDetail.Info, "{0:D8}: Updating from {1} to {2}", DeviceId, ver.FirmVerStr(), fwAlt.FirmVerStr());
		update(STEP.PERCENT, "firm: open");
		FirmTx fwCurr = fwAlt.CreateOpen();

		// fwUpdates counts uploads in progress across all units; the finally always decrements it.
		Interlocked.Increment(ref fwUpdates);
		try
			{
			// Open the stream on the node
			Packet r = Send(fwCurr, DefaultTimeout, 30);
			if (r is null || !r.Good)
				{
				EVTBAR.push(-1, Lang.cz ? "Nepodařilo se zahájit zápis firmware do {0:D8}" : "Could not start upgrading {0:D8}", DeviceId);
				update(STEP.FAIL, "firm: open");
				return;
				}
			// The open reply's FirmState is kept unless fwNoCopy is set.
			if (!fwNoCopyNow) fwCurr.fwState = r.Payload as FirmState;

			// Transfer
			ushort nmax = !fwSmallNow ? (r.Security.ShortPackets ? (ushort)512 : (ushort)1024) :
				fwForceNow && fwNoCopyNow ? (ushort)48 : (ushort)512;
			// Chunks are 1024 bytes, or 512 on short-packet links. Small mode uses 512, or 48 when
			// both forced and no-copy.
			fwCurr.MaxLength = nmax;
			ushort nlim = nmax;
			bool an = (UNITS.open == 1);
			// nahead is how many packets may be outstanding: 2 normally and 1 in small mode. It is
			// restored after every good confirmation.
			for (int nahead = fwSmallNow ? 1 : 2;;)
				{
				int nfails = 0;
				FirmTx lastDone = fwCurr;

				// Feedback
				update((STEP)((int)STEP.PERCENT + (int)(lastDone.Offset * 100 / fwAlt.Size)), "firm");
				// Event-bar progress shows only while exactly one unit is open. Once more open, it
				// is cleared with -1 and stops.
				if (an)
					{
					if (UNITS.open == 1) EVTBAR.Update(fwTokenNow, (int)(lastDone.Offset * 100 / fwAlt.Size));
					else { an = false; EVTBAR.Update(fwTokenNow, -1); }
					}

				// Send
				if (!(fwCurr is FirmClose))
					{
					// Ramp up
					if (nlim != nmax)
						{
						// After a failure, nlim climbs back by doubling each pass, for example
						// 256, 512, 1024, capped at nmax.
						nlim *= 2;
						if (nlim > nmax) nlim = nmax;
						}

					while (CountAhead < nahead)
						{
						// Changing MaxLength needs ResetPayData so the chunk is rebuilt at the new
						// size.
						if (fwCurr.MaxLength != nlim) { fwCurr.MaxLength = nlim; fwCurr.ResetPayData(); }
						fwCurr = fwCurr.CreateNext();
						// With one outstanding packet, progress counts a chunk as soon as it is
						// sent.
						if (nahead == 1) lastDone = fwCurr; // Don't wait for confirmation
						if (fwCurr is FirmClose) break;

						// Detect congestion
						if (CountAhead == 0) Thread.Sleep(10);

						// Keep sending, await confirmation
						SendAhead(new Packet(r, fwCurr));
						}
					}

				// Await confirmation
				if (CountAhead != 0)
					{
					// Waits 500 ms on a fast link, else 3000 ms.
					r = ReceiveAhead(LinkIsFast ? 500 : 3000);
					if (r?.Good == true) { nahead = fwSmallNow ? 1 : 2; nlim = nmax; continue; }
					PacketCode pcc = r?.ConfCode ?? PacketCode.Lost;
					// An OutOfOrder reply carries three values at offsets 2, 6 and 10. The chunk
					// counts as confirmed when its offset is below their sum; for example,
					// 0x1000+0x400+0 confirms offsets below 0x1400.
					if ((pcc == PacketCode.OutOfOrder) && (r.Data.Length >= 14))
						{
						uint cbeg = ARR.bigu(r.Data, 2), clen = ARR.bigu(r.Data, 6), cext = ARR.bigu(r.Data, 10);
						bool confirmed = lastDone.Offset < (cbeg + clen + cext);
						DLOG.Print(this, LogDetail.Debug, "{0:D8}: Firmware bulk {1:X6} {2} {3:X6}+{4:X}+{5:X}", DeviceId, lastDone.Offset, confirmed ? "confirmed by" : "out of order:", cbeg, clen, cext);
						// Last one in queue is confirmed, we can safely endure the latency and change course only on a failed one
						if (confirmed) continue;
						}

					// Failed one exists at least, so break calm and continue linearly
					bool awc = (CountAhead != 0);
					// Any further outstanding reply is drained without waiting.
					if (awc)
						{
						r = ReceiveAhead(0);
						if (r?.Good == true) { DLOG.Print(this, LogDetail.Debug, "{0:D8}: Firmware bulk {1:X6} confirmed by {2:X6}", DeviceId, lastDone.Offset, fwCurr.Offset); continue; }
						if (r?.ConfCode == PacketCode.OutOfOrder && r.Data.Length >= 14) DLOG.Print(this, LogDetail.Debug, "{0:D8}: Firmware bulk {1:X6} (ahead) out of order: {2:X6}+{3:X}+{4:X}", DeviceId, fwCurr.Offset, ARR.bigu(r.Data, 2), ARR.bigu(r.Data, 6), ARR.bigu(r.Data, 10));
						}
					// After a failure, pipelining drops to one packet.
					nahead = 1;
					DLOG.Print(this, LogDetail.Debug, (pcc == PacketCode.Lost && r is null) ? (awc ? "{0:D8}: Firmware bulk {2:X6} and {3:X6} lost" : "{0:D8}: Firmware bulk {2:X6} lost") : (awc ? "{0:D8}: Firmware bulk {2:X6} rejected: {1}, {4}" : "{0:D8}: Firmware bulk {2:X6} rejected: {1}"), DeviceId, Packet.ConfStrCorr(pcc), lastDone.Offset, fwCurr.Offset, Packet.ConfStrCorr(r?.ConfCode ?? PacketCode.Lost));

					// Reject => repeat with decreasing size
					bool resumed = false;
					// Each retry halves nlim down to a 256 floor and resends lastDone directly. A
					// FirmOpen is never resent; fwCurr is retried in its place.
					do
						{
						nfails++;
						if (lastDone is FirmOpen) lastDone = fwCurr;
						if (nlim > 256) nlim >>= 1;
						lastDone.MaxLength = nlim; lastDone.ResetPayData(); r = Send(new Packet(link, devid, lastDone));
						if (r?.Good == true) { fwCurr = lastDone; resumed = true; break; }
						pcc = r?.ConfCode ?? PacketCode.Lost;
						if ((pcc == PacketCode.OutOfOrder) && (r.Data.Length >= 14))
							{
							if (lastDone.Offset < (ARR.bigu(r.Data, 2) + ARR.bigu(r.Data, 6) + ARR.bigu(r.Data, 10)))
								{
								DLOG.Print(this, LogDetail.Debug, "{0:D8}: Firmware bulk {1:X6} confirmed by {2:X6}+{3:X}+{4:X}", DeviceId, lastDone.Offset, ARR.bigu(r.Data, 2), ARR.bigu(r.Data, 6), ARR.bigu(r.Data, 10));
								resumed = true;
								break;
								}
							}
						awc = (lastDone != fwCurr);
						// If a newer chunk was pending, it is resent as well, and its success
						// resumes the upload.
						if (awc) { r = Send(new Packet(link, devid, fwCurr), DefaultTimeout, 30); if (r?.Good == true) { lastDone = fwCurr; resumed = true; break; } }
						DLOG.Print(this, -1, awc ? "{0:D8}: Firmware bulk {3:X6} rejected: {1}, {2}" : "{0:D8}: Firmware bulk {3:X6} rejected: {1}", DeviceId, Packet.ConfStrCorr(pcc), Packet.ConfStrCorr(r?.ConfCode ?? PacketCode.Lost), lastDone.Offset);
						// Gives up after more than ten failures, but only when replies keep
						// arriving. Otherwise it waits up to 420 s for any packet, and a silent
						// link ends the loop as a failure.
						if ((r is object) && (nfails > 10))
							{
							EVTBAR.push(-1, Lang.cz ? "Nepodařilo se zapsat firmware do {0:D8}" : "Could not upgrade firmware in {0:D8}", DeviceId);
							update(STEP.FAIL, "firmware");
							return;
							}
						update(STEP.MARQUEE, "connect");
						r = Receive(420_000);
						}
					while (r is object);
					if (resumed) continue;

					EVTBAR.push(-1, Lang.cz ? "Nepodařilo se zapsat firmware do {0:D8}" : "Could not upgrade firmware in {0:D8}", DeviceId);
					update(STEP.FAIL, "firmware");
					return;
					}
				// Reached only when FirmClose has been built and nothing is outstanding.
				break;
				}

			// Close, check
			update(STEP.MARQUEE, "firm: close");
			r = Send(new Packet(r, fwCurr), DefaultTimeout, 60);
			if (r is null || !r.Good)
				{
				DLOG.Print(this, -1, "{0:D8}: Firmware close rejected (conf: {1})", DeviceId, (r is null) ? -1 : ((int)r.ConfCode));
				EVTBAR.push(-1, Lang.cz ? "Nepodařilo uzavřít firmware v {0:D8}" : "Could not finish firmware upgrade in {0:D8}", DeviceId);
				update(STEP.FAIL, "firm: close");
				return;
				}
			DLOG.Print(this, LogDetail.Info, "{0:D8}: Firmware updated to {1}", DeviceId, fwAlt.FirmVerStr());
			EVTBAR.push(+1, Lang.cz ? "{0:D8}: Firmware {1} zapsán" : "{0:D8}: Firmware upgraded to {1}", DeviceId, fwAlt.FirmVerStr());
			// Access is cleared only after a successful close.
			ClearAccess();
			}
		finally { Interlocked.Decrement(ref fwUpdates); }

		// Workaround ethernet issues
		for (int i = 0; (i < 15) && !IsDisposed; i++) Thread.Sleep(1000);
		// After up to 15 s, ending early if disposed, control flags are cleared and a restart is
		// requested.
		ctrl.good = ctrl.arm = false;
		Restart = true;
		}
	}

	/* Text message subview */
	private partial class DataGrid: Solvario.Grid
		{
		/// <summary>
		/// attached and editorAttached record which handlers are hooked. textUpdating is raised
		/// while code sets the box text. textSelected marks a selected text cell.
		/// </summary>
		private bool attached, editorAttached, textUpdating, textSelected;

		internal void AttachTextView()
			{
			// Detaching first keeps handlers from being added twice. TableMode stays off while the
			// columns are built.
			DetachTextView();
			TableMode = false;
			var cols = Columns;
			cols.Add("Index", 25).Header = true;
			cols.Add("Size", 30).Extra = true;
			cols.Add("Text", 200);
			LocalizeTextView();
			UTXBOX.MaxLength = 255;
			UTXBOX.TextChanged += UserTextMemoChanged;
			Selection += UserTextSelection;
			TableMode = true;
			attached = true;
			editorAttached = false;
			textUpdating = false;
			textSelected = false;
			It = C7BAR.it.Texts;
			}

		internal void LocalizeTextView()
			{
			Columns[1].Label = Lang.cz ? "Velikost" : "Size";
			}

		/// <summary>
		/// Handlers are removed and It is cleared before the columns, leaving the grid empty.
		/// </summary>
		internal void DetachTextView()
			{
			Selection -= UserTextSelection;
			UTXBOX.TextChanged -= UserTextMemoChanged;
			EditorTextChanged -= UserTextEditorChanged;
			attached = false;
			editorAttached = false;
			It = null;
			Columns.Clear();
			}

		private void UserTextSelection(object sender, RowArgs e)
			{
			// The selected row's parent holds the UserText. Rows without one clear the box.
			Row pl = e.Row, pe = pl?.Parent;
			C7.UserText ut = pe?.Value as C7.UserText;
			textUpdating = true;
			UTXBOX.Text = (ut is null) ? "" : ut.Text;
			textUpdating = false;
			// Only the cell at index 2 counts as the text cell. The editor handler is hooked on
			// the first such selection and stays hooked until DetachTextView.
			textSelected = (ut is object) && (pl.Index == 2);
			if (textSelected && !editorAttached)
				{
				EditorTextChanged += UserTextEditorChanged;
				editorAttached = true;
				}
			}
		}
}
