/*
 * Runs firmware, configuration and GPS-receiver updates for every device heard on the attached
 * links, one worker per device id. Updater receives each packet and creates a Task on the first
 * valid packet from a new device id; that Task then takes over the device's traffic through its
 * own link handler. All Tasks share one ContextBase, which supplies the files to send per device
 * id, the option flags and the Progress event. Task.Core runs three phases in a fixed order
 * (firmware, then configuration, then GPS), each with its own retry and delay rules. Progress
 * reports every step, ending in Done or a failure state.
 */
using System;
using System.Threading;
using System.Linq;
using Solvario;

namespace Level
{
	public
	class	Updater
	:	Receiver.Multi, IDebugLog
	{
		/// <summary>
		/// Negative values are failure states and Idle is zero; the remaining values follow on from
		/// Idle, so Done is 1 and Delay is 2.
		/// </summary>
		public enum ProgressState: int { Fail=-1, FirmError=-2, CfgError=-3, GpsError=-4, Idle=0, Done, Delay, QueryVersion,
			FirmOpen, FirmWrite, FirmClose, FirmReconnect,
			CfgOpen, CfgWrite, CfgClose,
			GpsIGPSVer, GpsTerminal, GpsLogin, GpsAccess, GpsVersion,
			GpsOpen, GpsErase, GpsWrite, GpsClose
		}
		/// <summary>
		/// Snapshot of one progress step. Size and Offset are zero unless the step reports a byte
		/// position, and Packet is the last reply, which may be null.
		/// </summary>
		public class	ProgressArgs: EventArgs
		{
			public	ProgressArgs (ProgressState state, uint devid, uint total, uint offset, Packet pkt)
			{
				this.state = state;
				this.devid = devid;
				this.total = total;
				this.offset = offset;
				this.pkt = pkt;
			}
			private ProgressState	state;
			private uint			devid;
			private uint			total;
			private uint			offset;
			private Packet			pkt;
			public ProgressState	State	{ get { return state; } }
			public uint				DeviceId{ get { return devid; } }
			public uint				Size	{ get { return total; } }
			public uint				Offset	{ get { return offset; } }
			public Packet			Packet	{ get { return pkt; } }
		}
		public
		delegate	void ProgressEvent (object s, ProgressArgs a);
		/// <summary>
		/// Every option below is stored on the shared context, so changing it affects all device
		/// tasks, including those already running.
		/// </summary>
		public		Solvario.IDebugLog	DebugLog    { get { return ctx.log; } set { ctx.log = value; } }
		protected	ContextBase ctx;
		public		ContextBase Ctx	{ get { return ctx; } }
		public		bool	FinishOnFirmClose	{ get { return ctx.FinishOnFirmClose; }		set { ctx.FinishOnFirmClose = value; } }
		public		bool	IgnoreFirmVersion	{ get { return ctx.IgnoreFirmVersion; }		set { ctx.IgnoreFirmVersion = value; } }
		public		bool	SinglePackets		{ get { return ctx.SinglePackets; }			set { ctx.SinglePackets = value; } }
		public		bool	SyncWrite			{ get { return ctx.SyncWrite; }				set { ctx.SyncWrite = value; } }
		public		bool	NotClosing			{ get { return ctx.NotClosing; }			set { ctx.NotClosing = value; } }
		public		bool	NoMarks				{ get { return ctx.NoMarks; }				set { ctx.NoMarks = value; } }
		public 	event ProgressEvent Progress	{ add { ctx.Progress += value; }	remove { ctx.Progress -= value; } }
		/// <summary>
		/// Running tasks keyed by device id; one entry per device for as long as the updater exists
		/// or until Reset removes it.
		/// </summary>
		protected	readonly SyncDict<uint,Task>	ups = new SyncDict<uint,Task>();
		/// <summary>
		/// Leaves ctx null, so a derived class must assign it before any packet or option property
		/// is used.
		/// </summary>
		protected	Updater ()
		{
		}
		/// <summary>
		/// String constructors hand file paths to Context, and the FirmFile/CfgFile/GpsFirmware
		/// constructors hand in loaded objects. The three-configuration forms use Context2, which
		/// picks a configuration per device id.
		/// </summary>
		public		Updater (string fw)						{ ctx = new Context (this, fw); }
		public		Updater (string fw, string cfg)			{ ctx = new Context (this, fw, cfg); }
		public		Updater (string fw, string cfg, string gps)
															{ ctx = new Context (this, fw, cfg, gps); }
		public		Updater (FirmFile fw)					{ ctx = new Context (this, fw); }
		public		Updater (CfgFile cfg)					{ ctx = new Context (this, cfg); }
		public		Updater (GpsFirmware gps)				{ ctx = new Context (this, gps); }
		public		Updater (FirmFile fw, CfgFile cfg)		{ ctx = new Context (this, fw, cfg); }
		public		Updater (FirmFile fw, GpsFirmware gps)	{ ctx = new Context (this, fw, gps); }
		public		Updater (FirmFile fw, CfgFile cfg, GpsFirmware gps)
															{ ctx = new Context (this, fw, cfg, gps); }
		public		Updater (CfgFile cfg, CfgFile cfg55, CfgFile cfg76)
															{ ctx = new Context2 (this, cfg, cfg55, cfg76); }
		public		Updater (FirmFile fw, CfgFile cfg, CfgFile cfg55, CfgFile cfg76)
															{ ctx = new Context2 (this, fw, cfg, cfg55, cfg76); }
		public		Updater (FirmFile fw, CfgFile cfg, CfgFile cfg55, CfgFile cfg76, GpsFirmware gps)
															{ ctx = new Context2 (this, fw, cfg, cfg55, cfg76, gps); }
		/// <summary>
		/// The tasks are copied and the map is cleared under its lock, but they are disposed
		/// outside the lock, so a task that touches the map while shutting down cannot block on it.
		/// </summary>
		protected override void	Dispose (bool disposing)
		{
			if (ups.Count > 0) {
				Task[] tasks;
				lock (ups) {
					tasks = ups.Values.ToArray();
					ups.Clear();
				}
				foreach (Task task in tasks)
					task.Dispose();
			}
			base.Dispose (disposing);
		}
		/// <summary>
		/// Handles packets that no task has claimed yet. Device id 0 and corrupted packets never
		/// start a task.
		/// </summary>
		protected override void	Process (object s, Packet pkt)
		{
			Task task;
			// On a local link, a text packet whose only byte is 128, framed by newlines on both
			// sides, is answered with "atz".
			if (pkt.Link.IsLocal) {
				TxtPacket txt = pkt as TxtPacket;
				if (txt != null && txt.Data.Length == 1 && txt.Data[0] == 128 && txt.nlAfter && txt.nlBefore)
					pkt.Link.Send (new TxtPacket ("atz") { nlBefore = true });
			}
			if (pkt.devid == 0 || pkt.Corrupted)
				return;
			// Lock-free check first, then a second check under the lock, so two packets racing for
			// the same new device still create only one Task.
			if (ups.TryGetValue (pkt.devid, out task))
				return;
			using (ups.Lock()) {
				if (ups.TryGetValue (pkt.devid, out task))
					return;
				task = new Task (ctx, pkt);
				ups.Add (pkt.devid, task);
			}
			// Starting happens outside the lock, so a slow start does not hold up packets for
			// other devices.
			Print (this, 2, "{0:D8}: First contact", pkt.devid);
			task.Start (this, EventArgs.Empty);
		}
		/// <summary>
		/// Dropping the task lets the device's next packet start a fresh Task from the beginning;
		/// an unknown id does nothing.
		/// </summary>
		public void	Reset (uint devid)
		{
			Task task;
			if (ups.Remove (devid, out task))
				task.Dispose();
		}
		public void	Print (object who, int kind, StringWrapper fmt, params object[] args)
		{
			ctx.log?.Print (who, kind, fmt, args);
		}
		/// <summary>
		/// Shared state for all tasks: the log, the option flags, the Progress event and the
		/// per-device lookup of files to send. Master is used as the sender of events and log
		/// lines.
		/// </summary>
		public abstract
		class	ContextBase
		{
			public	IDebugLog log;
			protected object master;
			public	object Master	{ get { return master; } }
			public	bool	FinishOnFirmClose;
			public	bool	IgnoreFirmVersion;
			public	bool	SinglePackets;
			/// <summary>
			/// SyncWrite defaults to true and decides the asnew flag sent with the configuration
			/// close packet (asnew = !SyncWrite).
			/// </summary>
			public	bool	SyncWrite = true;
			public	bool	NotClosing;
			public	bool	NoMarks;
			/// <summary>
			/// A null result from any of these getters makes the task skip that phase for the
			/// device.
			/// </summary>
			public abstract	FirmFile GetFirmware	(uint devid);
			public abstract	CfgFile  GetConfig		(uint devid);
			public abstract	GpsFirmware GetGpsFirm	(uint devid);
			public event Updater.ProgressEvent Progress;
			/// <summary>
			/// The event is raised through InvokeUtils.SafeInvoke with master as the sender, not
			/// the task.
			/// </summary>
			protected internal virtual void OnProgress (ProgressArgs a)
			{
				InvokeUtils.SafeInvoke (Progress, master, a);
			}
			public void DebugPrint (int kind, string fmt, params object[] args)
			{
				log?.Print (master, kind, fmt, args);
			}
		}
		/// <summary>
		/// Serves the same firmware, configuration and GPS image to every device id.
		/// </summary>
		public class Context: ContextBase
		{
			protected	FirmFile		fw;
			protected	CfgFile			cfg;
			protected	GpsFirmware		gps;
			public		FirmFile		Firmware		{ get { return fw; } }
			public override FirmFile	GetFirmware (uint devid)
													{ return fw; }
			public		CfgFile			Configuration	{ get { return cfg; } }
			public override CfgFile	GetConfig (uint devid)
													{ return cfg; }
			public		GpsFirmware		GpsFirmware		{ get { return gps; } }
			public override GpsFirmware GetGpsFirm (uint devid)
													{ return gps; }
			protected	Context()
			{
			}
			/// <summary>
			/// This form builds the FirmFile even from a null or empty path; the other string forms
			/// skip empty paths and reject the call only when all of them are empty.
			/// </summary>
			public		Context (object master, string fw)
			{
				this.fw = new FirmFile (fw);
				this.master = master;
			}
			public		Context (object master, string fw, string cfg)
			{
				if (!STR.IsEmptyOrNull (fw))
					this.fw = new FirmFile (fw);
				if (!STR.IsEmptyOrNull (cfg))
					this.cfg = new CfgFile (cfg);
				if (this.fw == null && this.cfg == null)
					Throw.Arg ("Either firmware or configuration must be specified");
				this.master = master;
			}
			public		Context (object master, string fw, string cfg, string gps)
			{
				if (!STR.IsEmptyOrNull (fw))
					this.fw = new FirmFile (fw);
				if (!STR.IsEmptyOrNull (cfg))
					this.cfg = new CfgFile (cfg);
				if (!STR.IsEmptyOrNull (gps))
					this.gps = new GpsFirmware (gps);
				if (this.fw == null && this.cfg == null && this.gps == null)
					Throw.Arg ("Either firmware or configuration or GPS firmware must be specified");
				this.master = master;
			}
			/// <summary>
			/// The single-file forms store the argument before the null check and report a null
			/// file through Throw.Null; the multi-file forms accept nulls as long as at least one
			/// file is given.
			/// </summary>
			public		Context (object master, FirmFile fw)
			{
				this.fw = fw;
				if (fw == null)
					Throw.Null ("fw");
				this.master = master;
			}
			public		Context (object master, CfgFile cfg)
			{
				this.cfg = cfg;
				if (cfg == null)
					Throw.Null ("cfg");
				this.master = master;
			}
			public		Context (object master, GpsFirmware gps)
			{
				this.gps = gps;
				if (gps == null)
					Throw.Null ("gps");
				this.master = master;
			}
			public		Context (object master, FirmFile fw, CfgFile cfg)
			{
				this.fw = fw;
				this.cfg = cfg;
				if (fw == null && cfg == null)
					Throw.Arg ("Either firmware or configuration must be specified");
				this.master = master;
			}
			public		Context (object master, FirmFile fw, GpsFirmware gps)
			{
				this.fw = fw;
				this.gps = gps;
				if (fw == null && gps == null)
					Throw.Arg ("Either firmware or GPS firmware must be specified");
				this.master = master;
			}
			public		Context (object master, FirmFile fw, CfgFile cfg, GpsFirmware gps)
			{
				this.fw = fw;
				this.cfg = cfg;
				this.gps = gps;
				if (fw == null && cfg == null && gps == null)
					Throw.Arg ("Either firmware or configuration or GPS firmware must be specified");
				this.master = master;
			}
		}
		/// <summary>
		/// Adds two configuration files and picks one by device id; firmware and GPS images stay
		/// shared.
		/// </summary>
		public class Context2: Context
		{
			protected	CfgFile			cfg55;
			protected	CfgFile			cfg76;
			public		CfgFile			Config55		{ get { return cfg55; } }
			public		CfgFile			Config76		{ get { return cfg76; } }
			/// <summary>
			/// Ids below 7690000 get cfg, 7690000 to 7699999 get cfg55, and 7700000 and above get
			/// cfg76. For example, devid 7695000 fails the first test (it is below 7700000), fails
			/// the second (it is not below 7690000) and gets cfg55.
			/// </summary>
			public override CfgFile	GetConfig (uint devid)
													{	if (devid < 7700000u) {
															if (devid < 7690000u)
																return cfg;
															return cfg55;
														}
														return cfg76;
													}
			public		Context2 (object master, CfgFile cfg, CfgFile cfg55, CfgFile cfg76)
			{
				this.cfg = cfg;
				this.cfg55 = cfg55;
				this.cfg76 = cfg76;
				if (cfg == null && cfg55 == null && cfg76 == null)
					Throw.Null ("cfg");
				this.master = master;
			}
			public		Context2 (object master, FirmFile fw, CfgFile cfg, CfgFile cfg55, CfgFile cfg76)
			{
				this.fw = fw;
				this.cfg = cfg;
				this.cfg55 = cfg55;
				this.cfg76 = cfg76;
				if (fw == null && cfg == null && cfg55 == null && cfg76 == null)
					Throw.Arg ("Either firmware or configuration must be specified");
				this.master = master;
			}
			public		Context2 (object master, FirmFile fw, CfgFile cfg, CfgFile cfg55, CfgFile cfg76, GpsFirmware gps)
			{
				this.fw = fw;
				this.cfg = cfg;
				this.cfg55 = cfg55;
				this.cfg76 = cfg76;
				this.gps = gps;
				if (fw == null && cfg == null && cfg55 == null && cfg76 == null && gps == null)
					Throw.Arg ("Either firmware or configuration or GPS firmware must be specified");
				this.master = master;
			}
		}
		/// <summary>
		/// Update session for one device. It runs Core, registers its own handler on the link for
		/// its device id, and reports each step through the shared context.
		/// </summary>
		public class	Task: Transmitter.Ahead
		{
			protected	ContextBase	ctx;
			/// <summary>
			/// Most recent reply from the device. Core also uses it as the reference packet for the
			/// next request, and sets it to null to mean "skip closing, go to the next attempt".
			/// </summary>
			protected	Packet		rcv;
			protected	LevelSecurity lsec;
			/// <summary>
			/// Last good version report; it is updated whenever any good version packet passes
			/// through Process, not only replies to Core's own queries.
			/// </summary>
			protected	Versions	ver;
			/// <summary>
			/// The last transfer objects sent in each phase. Each CreateNext call builds the block
			/// after the current one, so stepping back means reassigning these.
			/// </summary>
			protected	FirmTx		fwLast;
			protected	CfgTx		cfgLast;
			protected	GpsFirmTx	gpsLast;
			protected	ProgressState state;
			/// <summary>
			/// Attempt counter of the firmware phase; Finish logs it.
			/// </summary>
			protected	int			trycnt;
			public		ProgressState	State	{ get { return state; } }
			/// <summary>
			/// Registers the handler before passing on the first packet, so replies arriving after
			/// construction are routed to this task and not to Updater.Process.
			/// </summary>
			public	Task (ContextBase ctx, Packet pkt)
			{
				this.ctx = ctx;
				rcv = pkt;
				link = pkt.Link;
				devid = pkt.DeviceId;
				lsec = pkt.Security;
				name = STR.Invariant ("Updater {0:D8} ({1})", devid, link.ToString());
				link.AddHandler (devid, Process);
				Process (link, pkt);
			}
			/// <summary>
			/// Only an exception that ends Core while the task is still live is logged, with state
			/// and last reply, and reported as Fail; disposal never reports.
			/// </summary>
			protected override void	Finish (Exception x)
			{
				if (x != null && !IsDisposed) {
					DebugPrint (-1, "{0:D8}: Exception: {1}", devid, x.Message);
					DebugPrint (-1, "{0:D8}: TryCnt={1} State={2} Rcv='{3}' Conf={4} >>>", devid, trycnt, state, rcv == null ? "None" : rcv.ServiceName, rcv == null ? PacketCode.Lost : rcv.ConfCode);
					DebugPrint (-1, "{0}", STR.GetLongMessage (x));
					DebugPrint (-1, "{0:D8}: <<<", devid);
					Progress (ProgressState.Fail);
				}
			}
			protected override void	Process (object s, Packet pkt)
			{
				// A version payload is captured before ProcessAhead sees the packet, so MarkFlags
				// can use it straight away.
				if (pkt.service == SERVICE.version && pkt.Good && pkt.payload is Versions)
					ver = (Versions) pkt.payload;
				ProcessAhead (s, pkt);
			}
			protected void	DebugPrint (int kind, string fmt, params object[] args)
			{
				ctx.DebugPrint (kind, fmt, args);
			}
			/// <summary>
			/// The state is recorded even after disposal, but the event is raised only while the
			/// task is live.
			/// </summary>
			protected void Progress (ProgressState state, uint total, uint offset, Packet pkt)
			{
				this.state = state;
				if (IsDisposed)
					return;
				ctx.OnProgress (new ProgressArgs (state, devid, total, offset, pkt));
			}
			protected void Progress (ProgressState state)
			{
				Progress (state, 0, 0, null);
			}
			protected void Progress (ProgressState state, Packet pkt)
			{
				Progress (state, 0, 0, pkt);
			}
			/// <summary>
			/// With NotClosing set, bit 2 of syncFlags is cleared and no close-access packet is
			/// produced, so the base implementation is never reached.
			/// </summary>
			protected override Packet ClearAccess()
			{
				if (ctx.NotClosing) {
					syncFlags.SyncClr (2u);
					return null;
				}
				return base.ClearAccess();
			}
			public		FirmFile		Firmware		{ get { return ctx.GetFirmware (devid); } }
			public		CfgFile			Configuration	{ get { return ctx.GetConfig (devid); } }
			public		GpsFirmware		GpsFirmware		{ get { return ctx.GetGpsFirm (devid); } }
			/// <summary>
			/// Ending right after the firmware close is allowed only when the option is set, there
			/// is no configuration for this device, and either there is no GPS image or the link is
			/// not COM (the GPS phase runs only on COM links).
			/// </summary>
			public		bool			FinishOnFirmClose
						{ get { return ctx.FinishOnFirmClose && Configuration == null && (GpsFirmware == null || !LinkIsCom); } }
			/// <summary>
			/// Bit 1 is added to pktflg only when marks are not disabled, a version is known and
			/// reports KnowMarks, and the link is not COM.
			/// </summary>
			protected	uint	MarkFlags
						{ get { return ctx.NoMarks || ver == null || !ver.KnowMarks || LinkIsCom ? pktflg : pktflg | 1u; } }
			/// <summary>
			/// Three phases run in order: firmware (the outer for loop), configuration, then GPS. A
			/// phase ends by breaking into the next one; any return ends the whole session.
			/// </summary>
			protected override void	Core()
			{
				// assumeGps means the GPS receiver itself is answering. It skips the configuration
				// phase and the terminal login in the GPS phase.
				bool assumeGps = false;
				bool ignoreVersion = false;
				UbxPacket pktVer = null;
				trycnt = 0;
				for (;;) {
					// The first attempt lets transport retry 3 times; later attempts allow 10.
					DefaultTryCount = trycnt == 0 ? 3 : 10;
					if (trycnt > 0) {
						if (IsDisposed)
							return;
						//Assume closed communication
						if (!ignoreVersion)
							ignoreVersion = rcv != null && rcv.Good && rcv.service == SERVICE.closeFWS;
						// After a good closeFWS reply, ignoreVersion is set and stays set. Without
						// it the loop gives up at trycnt 5 (retries 1 to 4); with it, at trycnt 6.
						if (trycnt >= 6 || trycnt == 5 && !ignoreVersion) {
							Progress (ProgressState.Fail, rcv);
							return;
						}
						// The delay grows as 3 << trycnt seconds: 6, 12, 24 and 48 s for tries 1
						// to 4. After a firmware close it is 9 + trycnt seconds (10 to 14 s),
						// giving the device a short, steady wait to restart.
						uint delay = (uint)(ignoreVersion ? 9 + trycnt : 3 << trycnt);
						DebugPrint (2, "{0:D8}: Delay {1}s", devid, delay);
						for (uint i = 0; i < delay; i++) {
							if (IsDisposed)
								return;
							Progress (ProgressState.Delay, delay, i, null);
							Thread.Sleep (1000);
						}
						if (IsDisposed)
							return;
						Progress (ProgressState.Delay);
						if (ignoreVersion)
							Receive (0);
						// Waits up to trycnt minutes for any packet from the device; for example,
						// trycnt 3 waits 180000 ms.
						rcv = Receive (60000 * trycnt);
					}
					if (IsDisposed)
						return;
					// A good version reply that is already held, such as the first-contact packet,
					// is used without sending a new query.
					if (rcv == null || rcv.service != SERVICE.version || !rcv.Good) {
						Progress (ProgressState.QueryVersion, rcv);
						rcv = Send (SERVICE.version);
						// A Denied or BadDeviceId reply is queried again, at most three queries in
						// all.
						if (rcv != null && (rcv.conf == PacketCode.Denied || rcv.conf == PacketCode.BadDeviceId))
							rcv = Send (SERVICE.version);
						if (rcv != null && (rcv.conf == PacketCode.Denied || rcv.conf == PacketCode.BadDeviceId))
							rcv = Send (SERVICE.version);
						if (rcv == null) {
							DebugPrint (-1, "{0:D8}: Version Info not received", devid);
							if (LinkIsCom) {	//Possibly GPS connected
								Receive (0);	//GPS might tell us its SW version automatically here
								rcv = Receive (1500);
								// Within 1.5 s, a UBX packet or a "$GP" sentence means the GPS
								// receiver is on the line, so the firmware and configuration
								// phases are skipped.
								if (rcv is UbxPacket || rcv is TxtPacket tp && tp.text.StartsWith ("$GP")) {
									assumeGps = true;
									break;	//gps update
								}
							}
							trycnt++;
							continue;
						}
					}
					// A reply without a Versions payload is logged by its confirmation code. Only
					// a not-Good reply after the second retry fails the session; otherwise the
					// loop retries.
					ver = rcv.payload as Versions;
					if (ver == null) {
						DebugPrint ( -1, rcv.conf == PacketCode.Denied?	"{0:D8}: Bad password" :
										 rcv.conf == PacketCode.Blocked?	"{0:D8}: Access blocked" :
										 rcv.conf == 0?						"{0:D8}: Version Info corrupted" :
																			"{0:D8}: ConfCode: {1}"
									, devid, rcv.conf
									);
						if (!rcv.Good && trycnt > 1) {
							Progress (ProgressState.Fail, rcv);
							return;
						}
					} else {
						if (Firmware == null)
							break;	//configuration update
						// GetAlt chooses the firmware variant for the reported hardware; null
						// means this hardware takes none, so only configuration is done.
						FirmFile fw = Firmware.GetAlt (ver.hwlong);
						if (fw == null) {
							DebugPrint (0, "{0:D8}: firmware {1} not accepted by HW {2}.{3:D2}",
									devid, Firmware.FirmVerStr(), ver.hwmajor, ver.hwminor
									);
							break;	//configuration update
						}
						// The | binds tighter than &&, so the test is SameVer &&
						// (!IgnoreFirmVersion | ignoreVersion). With IgnoreFirmVersion set, a
						// matching version is rewritten once; after a successful close in this
						// session, ignoreVersion lets the match through.
						if (fw.SameVer (ver) && !ctx.IgnoreFirmVersion | ignoreVersion) {
							DebugPrint ( 0, trycnt == 0?	"{0:D8}: Already {1}" :
															"{0:D8}: Updated to {1}"
										, devid, fw.LongVerStr()
										);
							break;	//configuration update
						}
						// During the transfer itself, retries are 3 on the first attempt and then
						// 4 on fast links or 7 otherwise.
						DefaultTryCount = trycnt == 0? 3: LinkIsFast? 4: 7;
						DebugPrint (0, "{0:D8}: Updating from {1} to {2}", devid, ver.FirmVerStr(), fw.FirmVerStr());
						Progress (ProgressState.FirmOpen, rcv);
						SetAccess();
						fwLast = fw.CreateOpen();
						rcv = Send (new Packet (MarkFlags, rcv, SERVICE.openFWS, fwLast));
						if (rcv == null || !rcv.Good) {
							DebugPrint (-1, "{0:D8}: Could not open firmware store (conf: {1})", devid, (short)(rcv == null ? PacketCode.Lost : rcv.conf));
						} else {
							// The firmware state returned by the open is stored on the open object
							// before the first CreateNext.
							fwLast.fwState = rcv.payload as FirmState;
							// First attempt: blocks are pipelined with up to peak requests in
							// flight. Later attempts, or SinglePackets, send one block at a time.
							if (trycnt == 0 && !ctx.SinglePackets) {
								int peak = 2;
								for (;;) {
									// trycount is declared in the round, so it counts failed
									// resends within one round only.
									int trycount = 0;
									// prv is the last block queued before this round's refill, and
									// the one the recovery code resends first.
									FirmTx prv = fwLast;
									// Once the close object has been produced, no more blocks are
									// queued; the loop only collects the replies still
									// outstanding.
									if (!(fwLast is FirmClose))
										while (CountAhead < peak) {
											fwLast = fwLast.CreateNext();
											if (fwLast is FirmClose)
												break;
											if (CountAhead == 0)
												Thread.Sleep (10);
											SendAhead (new Packet (MarkFlags, rcv, SERVICE.writeFWS, fwLast));
										}
									// Nothing left in flight after the refill means every block
									// was acknowledged, so the close step follows.
									if (CountAhead == 0)
										break;
									rcv = ReceiveAhead (LinkIsFast? 500: 3000);
									if (rcv != null && rcv.Good) {
										peak = 2;
									} else {
										PacketCode conf = rcv == null? PacketCode.Lost: rcv.conf;
										// An OutOfOrder reply carries three big-endian uints at
										// bytes 2, 6 and 10: position, size and lost count. Their
										// sum is the end of the data the device has. Example:
										// 0x1000 + 0x200 + 0 gives 0x1200, so prv.offset 0x1100
										// counts as confirmed.
										if (conf == PacketCode.OutOfOrder && rcv.data.Length >= 14) {
											uint pos = ARR.bigu (rcv.data, 2);
											uint size = ARR.bigu (rcv.data, 6);
											uint lost = ARR.bigu (rcv.data, 10);
											uint end = pos + size + lost;
											DebugPrint (-2, "{0:D8}: Firmware bulk {1:X6} {2} {3:X6}+{4:X}+{5:X}",
													devid, prv.offset, prv.offset < end? "confirmed by": "out of order:", pos, size, lost
													);
											if (prv.offset < end) {
												Progress (ProgressState.FirmWrite, prv.Size, prv.offset, rcv);
												continue;
											}
										}
										// If a second request is in flight, its reply is taken at
										// once. A good one confirms everything up to fwLast.
										bool isAhead = CountAhead > 0;
										if (isAhead) {
											rcv = ReceiveAhead (0);
											if (rcv != null && rcv.Good) {
												DebugPrint (-2, "{0:D8}: Firmware bulk {1:X6} confirmed by {2:X6}", devid, prv.offset, fwLast.offset);
												Progress (ProgressState.FirmWrite, fw.Size, fwLast.offset, rcv);
												continue;
											} else if (rcv != null && rcv.conf == PacketCode.OutOfOrder && rcv.data.Length >= 14) {
												DebugPrint (-2, "{0:D8}: Firmware bulk {1:X6} (ahead) out of order: {2:X6}+{3:X}+{4:X}",
														devid, fwLast.offset, ARR.bigu (rcv.data, 2), ARR.bigu (rcv.data, 6), ARR.bigu (rcv.data, 10)
														);
											}
										}
										// After any unrecovered failure, only one block is kept in
										// flight until a reply is good again.
										peak = 1;
										DebugPrint (-2,	conf == PacketCode.Lost && rcv == null?	isAhead? "{0:D8}: Firmware bulk {2:X6} and {3:X6} lost": "{0:D8}: Firmware bulk {2:X6} lost":
														isAhead?								"{0:D8}: Firmware bulk {2:X6} rejected: {1}, {4}":
																								"{0:D8}: Firmware bulk {2:X6} rejected: {1}",
												devid, Packet.ConfStrCorr(conf), prv.offset, fwLast.offset, Packet.ConfStrCorr(rcv == null? PacketCode.Lost: rcv.conf)
												);
										for (;;) {
											trycount++;
											// If the round began at the open object there is no
											// earlier data block, so the newest block is resent
											// instead.
											if (prv is FirmOpen)
												prv = fwLast;
											rcv = Send (new Packet (MarkFlags, link, devid, SERVICE.writeFWS, prv));
											if (rcv != null && rcv.Good) {
												// Rewinding fwLast to prv makes the next CreateNext
												// continue from the block after prv, so later blocks
												// are sent again.
												fwLast = prv;
												break;
											}
											conf = rcv == null? PacketCode.Lost: rcv.conf;
											if (conf == PacketCode.OutOfOrder && rcv.data.Length >= 14 && prv.offset < ARR.bigu (rcv.data, 2) + ARR.bigu (rcv.data, 6) + ARR.bigu (rcv.data, 10)) {
												DebugPrint (-2, "{0:D8}: Firmware bulk {1:X6} confirmed by {2:X6}+{3:X}+{4:X}",
														devid, prv.offset, ARR.bigu (rcv.data, 2), ARR.bigu (rcv.data, 6), ARR.bigu (rcv.data, 10)
														);
												break;
											}
											isAhead = false;
											// If the resent block still fails and a newer one was
											// queued, the newer one is tried as well; its success
											// moves prv forward.
											if (prv != fwLast) {
												rcv = Send (new Packet (MarkFlags, link, devid, SERVICE.writeFWS, fwLast));
												if (rcv != null && rcv.Good) {
													prv = fwLast;
													break;
												}
												isAhead = true;
											}
											DebugPrint (-1, isAhead? "{0:D8}: Firmware bulk {3:X6} rejected: {1}, {2}": "{0:D8}: Firmware bulk {3:X6} rejected: {1}",
													devid, Packet.ConfStrCorr(conf), Packet.ConfStrCorr(rcv == null? PacketCode.Lost: rcv.conf), prv.offset
													);
											// trycount > 3 with a reply present (the device
											// answers but keeps rejecting) ends the attempt, and
											// rcv = null skips the close.
											if (rcv != null && trycount > 3) {
												Progress (ProgressState.FirmError, fw.Size, fwLast.offset, rcv);
												rcv = null;
												break;	//close communication
											}
											Progress (ProgressState.FirmReconnect, fw.Size, fwLast.offset, null);	//check whether the device is re-freshed
											// A lost reply is treated as a possible device
											// restart; the task waits up to 7 minutes for any
											// packet before resending.
											rcv = Receive (420000);	// 7 mins
											if (rcv == null) {
												Progress (ProgressState.FirmError, fw.Size, fwLast.offset, rcv);
												break;	//close communication
											}
										}
										if (rcv == null)
											break;	//close communication
									}
									Progress (ProgressState.FirmWrite, prv.Size, prv.offset, rcv);
								}
							} else {
								// Sequential transfer: each block must be acknowledged, or
								// confirmed through an OutOfOrder report, before the next is
								// built.
								for (;;) {
									FirmTx prv = fwLast;
									fwLast = fwLast.CreateNext();
									if (fwLast is FirmClose)
										break;
									int trycount = 0;
									for (;;) {
										Progress (ProgressState.FirmWrite, fw.Size, fwLast.offset, rcv);
										rcv = Send (new Packet (MarkFlags, rcv, SERVICE.writeFWS, fwLast));
										if (rcv != null && rcv.Good)
											break;	//next data packet
										trycount++;
										PacketCode conf = rcv == null? PacketCode.Lost: rcv.conf;
										// Unlike the pipelined path, the OutOfOrder payload is
										// read here without a length check.
										if (conf == PacketCode.OutOfOrder) {
											uint pos = ARR.bigu (rcv.data, 2);
											uint size = ARR.bigu (rcv.data, 6);
											uint lost = ARR.bigu (rcv.data, 10);
											uint end = pos + size + lost;
											DebugPrint (-2, "{0:D8}: Firmware bulk {1:X6} {2} {3:X6}+{4:X}+{5:X}",
													devid, fwLast.offset, fwLast.offset < end? "confirmed by": "out of order:", pos, size, lost
													);
											if (fwLast.offset < end)
												break;	//next data packet
											// From the third failure on, the block before is
											// resent, and it retries until the fifth try; then it
											// falls through to the rejection handling.
											if (trycount > 2)
												fwLast = prv;
											if (trycount < 5)
												continue;	//retry
										}
										DebugPrint (-1, conf == PacketCode.Lost? "{0:D8}: Firmware bulk {2:X6} lost":
																				 "{0:D8}: Firmware bulk {1:X6} rejected: {2}",
												devid, fwLast.offset, Packet.ConfString(conf)
												);
										// Any reply that still fails ends the attempt. A lost
										// reply waits for the device instead, up to 30000 * (10 +
										// trycnt) ms, for example 330 s at trycnt 1, and then the
										// same block is retried.
										if (rcv != null) {
											Progress (ProgressState.FirmError, fw.Size, fwLast.offset, rcv);
											rcv = null;
											break;	//close communication
										}
										Progress (ProgressState.FirmReconnect, fw.Size, fwLast.offset, null);	//check whether the device is re-freshed
										rcv = Receive (30000 * (10 + trycnt));
										if (rcv == null) {
											Progress (ProgressState.FirmError, fw.Size, fwLast.offset, rcv);
											break;	//close communication
										}
									}
									if (rcv == null)
										break;	//close communication
								}
							}
							// The close is sent only if the transfer did not end with rcv = null.
							// A failed close is reported as FirmError, and the outer loop tries
							// again.
							if (rcv != null) {
								rcv = Send (new Packet (MarkFlags, rcv, SERVICE.closeFWS, fwLast));
								if (rcv == null || !rcv.Good) {
									DebugPrint (-1, "{0:D8}: Firmware close rejected (conf: {1})", devid, (short)(rcv == null ? PacketCode.Lost : rcv.conf));
									Progress (ProgressState.FirmError, fw.Size, fwLast.offset, rcv);
								} else {
									DebugPrint (0, "{0:D8}: Firmware {1} downloaded", devid, fw.FirmVerStr());
									// The device should now restart with the new firmware. The
									// next pass checks its version, and a match is reported as
									// "Updated to".
									ignoreVersion = true;
									if (FinishOnFirmClose) {
										Progress (ProgressState.Done, fw.Size, fwLast.offset, rcv);
										return;
									} else {
										Progress (ProgressState.FirmClose, fw.Size, fwLast.offset, rcv);
										// The firmware close leaves the task to wait for the
										// device to come back in the next pass, so the loop
										// continues.
										ClearAccess();
									}
								}
							}
						}
					}
					trycnt++;
				}
				// Configuration is chosen per device id, so in Context2 different devices on the
				// same updater may get different files or none.
				if (!assumeGps && Configuration != null) {
					for (int trycount = 0;; trycount++) {
						// ver is non-null here, because the firmware loop breaks only after
						// storing a version.
						if (!Configuration.AcceptedBy (ver)) {
							DebugPrint (0, "{0:D8}: Configuration for different unit type ({1})", devid, Configuration.UnitType);
							break;	//gps update
						}
						DefaultTryCount = trycount == 0? 3: 10;
						if (trycount > 0) {
							if (IsDisposed)
								return;
							// At most 10 attempts; the 10th is made only if the last reply was a
							// good closeCFG.
							if (trycount >= 10 || trycount == 9 && (rcv == null || !rcv.Good || rcv.service != SERVICE.closeCFG)) {
								Progress (ProgressState.Fail, rcv);
								return;
							}
							// Delay is 1 << trycount seconds (2, 4, ... up to 256 s on try 8),
							// then up to trycount minutes waiting for the device to send anything.
							uint delay = (uint)(1 << trycount);
							DebugPrint (2, "{0:D8}: Delay {1}s", devid, delay);
							for (uint i = 0; i < delay; i++) {
								if (IsDisposed)
									return;
								Progress (ProgressState.Delay, delay, i, null);
								Thread.Sleep (1000);
							}
							if (IsDisposed)
								return;
							Progress (ProgressState.Delay);
							rcv = Receive (60000 * trycount);
							if (rcv == null) {
								Progress (ProgressState.Fail, rcv);
								return;
							}
						}
						if (IsDisposed)
							return;

						DefaultTryCount = trycount == 0?	3: LinkIsFast?	4: 7;
						DebugPrint (0, "{0:D8}: Opening configuration store", devid);
						Progress (ProgressState.CfgOpen, rcv);
						SetAccess();
						cfgLast = Configuration.CreateOpen();
						rcv = Send (new Packet (MarkFlags, rcv, SERVICE.openCFG, cfgLast));
						if (rcv == null || !rcv.Good) {
							DebugPrint (-1, "{0:D8}: Could not open configuration store (conf: {1})", devid, (short)(rcv == null ? PacketCode.Lost : rcv.conf));
							continue;
						}
						// Extended blocks count their offsets from zero, so progress shifts them
						// by the basic size. Example: BasicSize 0x400 and an extended block at
						// 0x10 report 0x410 of BasicSize + ExtSize.
						uint baseSize = Configuration.BasicSize;
						uint totalSize = baseSize + Configuration.ExtSize;
						// Only the first attempt pipelines, two requests at a time; later attempts
						// send sequentially.
						if (trycount == 0) {
							for (;;) {
								if (!(cfgLast is CfgClose)) {
									while (CountAhead < 2) {
										cfgLast = cfgLast.CreateNext();
										if (cfgLast is CfgClose)
											break;
										if (CountAhead == 0)
											Thread.Sleep (1);
										SendAhead (new Packet (MarkFlags, rcv, cfgLast.Service, cfgLast));
									}
								}
								if (CountAhead == 0)
									break;
									// curLast is the oldest request in flight, which the next
									// received reply belongs to.
									CfgTx curLast = (CfgTx) FirstAhead.payload;
								rcv = ReceiveAhead (3000);
								if (rcv == null || !rcv.Good) {
									DebugPrint (-2, "{0:D8}: Configuration bulk {3}{2:X4} (ahead) rejected (conf: {1})",
											devid, (short)(rcv == null ? PacketCode.Lost : rcv.conf), curLast.offset, curLast.IsExtended? 'X': 'S'
											);
									// If the second request in flight got a good reply, the loop
									// moves on without reporting progress for curLast.
									if (CountAhead > 0) {
										rcv = ReceiveAhead (0);
										if (rcv != null)
											if (rcv.Good)
												continue;
									}
									// Resending curLast and rewinding cfgLast to it makes the
									// following blocks be rebuilt and sent again.
									rcv = Send (new Packet (MarkFlags, link, devid, curLast.Service, curLast));
									if (rcv != null && rcv.Good) {
										cfgLast = curLast;
									} else {
										int conf = (short) (rcv == null ? PacketCode.Lost : rcv.conf);
										bool isAhead = false;
										// If the newer block was already sent, it is retried as
										// well; one success lets the transfer go on from there.
										if (curLast != cfgLast) {
											rcv = Send (new Packet (MarkFlags, link, devid, cfgLast.Service, cfgLast));
											if (rcv != null && rcv.Good)
												curLast = cfgLast;
											else
												isAhead = true;
										}
										if (rcv == null || !rcv.Good) {
											DebugPrint (-1, isAhead? "{0:D8}: Configuration bulk {4}{3:X4} rejected (conf: {1}, {2})":
																				"{0:D8}: Configuration bulk {4}{3:X4} rejected (conf: {1})",
													devid, conf, (short)(rcv == null ? PacketCode.Lost : rcv.conf), curLast.offset, curLast.IsExtended? 'X': 'S'
													);
											// Both failed: CfgError at the combined offset, and
											// rcv = null skips the close so the outer loop
											// retries.
											uint ofs = curLast.offset;
											if (curLast.IsExtended)
												ofs += baseSize;
											Progress (ProgressState.CfgError, totalSize, ofs, rcv);
											rcv = null;
											break;	//termination
										}
									}
								}
								uint offset = curLast.offset;
								if (curLast.IsExtended)
									offset += baseSize;
								Progress (ProgressState.CfgWrite, totalSize, offset, rcv);
							}
						} else {
							// Progress is reported for the block just acknowledged before the next
							// is built, so a failure reports the last good offset.
							uint offset;
							do {
								offset = cfgLast.offset;
								if (cfgLast.IsExtended)
									offset += baseSize;
								Progress (ProgressState.CfgWrite, totalSize, offset, rcv);
								cfgLast = cfgLast.CreateNext();
								if (cfgLast is CfgClose)
									break;
								rcv = Send (new Packet (MarkFlags, rcv, cfgLast.Service, cfgLast));
							} while (rcv != null && rcv.Good);
							// Leaving the loop before reaching the close object means a block was
							// rejected.
							if (!(cfgLast is CfgClose)) {
								DebugPrint (-1, "{0:D8}: Configuration bulk {3}{2:X4} rejected (conf: {1})"
										, devid, (short)(rcv == null ? PacketCode.Lost : rcv.conf), cfgLast.offset, cfgLast.IsExtended? 'X': 'S'
										);
								Progress (ProgressState.CfgError, totalSize, offset, rcv);
								rcv = null;
							}
						}
						// The cast relies on cfgLast having reached CfgClose, which both paths
						// ensure whenever rcv is still non-null here.
						if (rcv != null) {
							((CfgClose)cfgLast).asnew = !ctx.SyncWrite;
							rcv = Send (new Packet (MarkFlags, rcv, SERVICE.closeCFG, cfgLast));
							if (rcv == null || !rcv.Good) {
								DebugPrint (-1, "{0:D8}: Configuration close rejected (conf: {1})", devid, (short)(rcv == null ? PacketCode.Lost : rcv.conf));
								Progress (ProgressState.CfgError, totalSize, totalSize, rcv);
							} else {
								DebugPrint (0, "{0:D8}: Configuration downloaded", devid);
								// Done is reported here only when no GPS step follows; on COM
								// links the GPS phase runs and may report Done itself.
								if (GpsFirmware == null && !LinkIsCom) {
									Progress (ProgressState.Done, totalSize, totalSize, rcv);
									return;
								} else {
									Progress (ProgressState.CfgWrite, totalSize, totalSize, rcv);
									break;
								}
							}
						}
					}
				}
				// assumeGpsFw is set when the last block of a GPS update was accepted, meaning the
				// receiver is expected to restart into the new image.
				bool assumeGpsFw = false;
				// GPS updates run only over COM links.
				if (GpsFirmware != null && LinkIsCom) {
					int trycount = 0;
					for (;;) {
						DefaultTryCount = trycount == 0? 3: 4;
						if (trycount > 0) {
							if (IsDisposed)
								return;
							// Normally at most three attempts; a fourth is allowed only right
							// after a completed image upload.
							if (trycount >= 4 || trycount == 3 && !assumeGpsFw) {
								Progress (ProgressState.Fail, rcv);
								return;
							}
							// The delay is trycount seconds after an upload; otherwise it is 1 <<
							// (1 + trycount) seconds, that is 4 s and then 8 s.
							uint delay = (uint)(assumeGpsFw? trycount: 1 << (1 + trycount));
							DebugPrint (2, "{0:D8}: Delay {1}s", devid, delay);
							for (uint i = 0; i < delay; i++) {
								Progress (ProgressState.Delay, delay, i, null);
								if (IsDisposed)
									return;
								Thread.Sleep (1000);
							}
						}
						if (IsDisposed)
							return;
						// The flag from the previous attempt is used only by the checks above, so
						// it is cleared before this attempt.
						assumeGpsFw = false;
						// The receiver is not yet reachable directly, so its version is read
						// through the logger first and then a terminal session is opened to pass
						// traffic through to it.
						if (!assumeGps) {
							// Up to 7 queries of the internal GPS data.
							for (int c = 0; c < 7; c++) {
								Progress (ProgressState.GpsIGPSVer, rcv);
								rcv = Send (new Packet (link, devid, SERVICE.getIGPS));
								IGPS igps = rcv != null && rcv.Good? rcv.payload as IGPS: null;
								// A reply without a valid software word is retried after 1000 << c
								// ms (1 s, 2 s, 4 s ...). A missing reply is retried without delay
								// for the first three queries and then given up.
								if (igps == null || igps.swWord == 0) {
									DebugPrint (-2, igps == null?	"{0:D8}: Internal GPS data not received (conf: {1}; try: {2}/7)":
																	"{0:D8}: Internal GPS data does not contain valid SW version (conf: {1}; trycnt: {2}/7)",
											devid,  rcv == null? PacketCode.Lost: rcv.conf, c + 1
											);
									if (igps != null && c < 6) {
										Progress (ProgressState.Delay, rcv);
										Thread.Sleep (1000 << c);
										continue;
									}
									if (c > 2)
										break;	//give up
								} else if (igps.swWord == GpsFirmware.verword) {
									// The version already matches, or matches after an upload, so
									// the session ends with Done.
									DebugPrint (0, trycount == 0? "{0:D8}: GPS already {1}": "{0:D8}: Updated to {1}",
											devid, igps.sw
											);
									Progress (ProgressState.Done, rcv);
									return;
								} else if (igps.hwWord > 0 && igps.hwWord != 0x405) {
									DebugPrint (0, "{0:D8}: Update GPS can be done in HW 4.5 only (HW: {1})", devid, igps.hw);
									Progress (ProgressState.Done, rcv);
									return;
								}
							}
							Progress (ProgressState.GpsTerminal, rcv);
							rcv = Send (new TxtGetTerminal());
							if (rcv == null) {
								DebugPrint (-1, "{0:D8}: Could not acquire terminal", devid);
								trycount++;
								continue;
							}
							Progress (ProgressState.GpsLogin, rcv);
							// An exception while sending the login counts as no reply, and it
							// fails the session once trycount exceeds 1.
							try {
								rcv = Send (new TxtLogin (lsec.Password));
							} catch {
								rcv = null;
							}
							if (rcv == null) {
								DebugPrint (-1, "{0:D8}: Could not log into terminal", devid);
								if (trycount > 1) {
									Progress (ProgressState.Fail, rcv);
									return;
								}
								trycount++;
								continue;
							}
							// Any reply to the access request means GPS traffic now passes
							// straight through, so later attempts skip the login.
							Progress (ProgressState.GpsAccess, rcv);
							rcv = Send (new TxtGpsAccess());
							if (rcv == null) {
								DebugPrint (-2, "{0:D8}: Gps not sending anything", devid);
							} else {
								assumeGps = true;
							}
						}
						DefaultTryCount = 5;
						Progress (ProgressState.GpsVersion, rcv);
						// UBX message 0xa04 reads the receiver's version. Without a UbxVer reply
						// the attempt counts as failed.
						rcv = Send (new UbxPacket (0xa04, null));
						if (!(rcv is UbxPacket && rcv.Good && rcv.payload is UbxVer)) {
							DebugPrint (-1, "{0:D8}: Could not retrieve GPS version", devid);
							trycount++;
							continue;	// next try
						}
						assumeGps = true;
						UbxVer verCur = (UbxVer) rcv.payload;
						if (verCur.swWord == GpsFirmware.verword) {
							DebugPrint (0, trycount == 0? "{0:D8}: GPS already {1}": "{0:D8}: Updated to {1}",
									devid, GpsFirmware.verstr
									);
							break;	//done
						}
						// The update goes ahead only on hardware word 0x405; otherwise the phase
						// ends and the session reports Done.
						if (verCur.hwWord != 0x405) {
							DebugPrint ( 0,	"{0:D8}: Update GPS can be done in HW 4.5 only (HW: {1})",
									devid, verCur.hw
									);
							break;	//done
						}
						DefaultTryCount = trycount == 0? 3: 4;
						DebugPrint (0, "{0:D8}: GPS update started", devid);
						Progress (ProgressState.GpsOpen, rcv);
						// The safe-boot message is sent without waiting for a reply, followed by a
						// 100 ms pause. Only the next message must be answered with a UBX packet;
						// the reply to the third is not checked.
						gpsLast = new GpsSafeBoot (GpsFirmware);
						SendNoWait (new UbxPacket (gpsLast.MSG, gpsLast));
						Thread.Sleep (100);
						gpsLast = gpsLast.CreateNext();
						rcv = Send (new UbxPacket (gpsLast.MSG, gpsLast));
						if (!(rcv is UbxPacket)) {
							DebugPrint (-1, "{0:D8}: GPS loader not acknowledged", devid);
							trycount++;
							continue;
						}
						gpsLast = gpsLast.CreateNext();
						rcv = Send (new UbxPacket (gpsLast.MSG, gpsLast));
						bool flashMsg = false;
						// The first attempt pipelines erase and write blocks; later attempts send
						// them one at a time up to the flash check.
						if (trycount == 0) {
							for (;;) {
								gpsLast = gpsLast.CreateNext();
								// Blocks of a different kind than the oldest request in flight are
								// not queued beside it. gpsLast is reset to that oldest request,
								// so the queue drains before the next kind is sent.
								if (CountAhead == 0 || gpsLast.GetType().IsAssignableFrom (FirstAhead.payload.GetType())) {
									SendAhead (new UbxPacket (gpsLast.MSG, gpsLast));
									if (CountAhead < 2 && !(gpsLast is GpsFlashCheck)) {
										gpsLast = gpsLast.CreateNext();
										if (gpsLast.GetType().IsAssignableFrom (FirstAhead.payload.GetType()))
											SendAhead (new UbxPacket (gpsLast.MSG, gpsLast));
										else
											gpsLast = (GpsFirmTx) FirstAhead.payload;
									}
								} else
									gpsLast = (GpsFirmTx) FirstAhead.payload;
								GpsFirmTx curLast = (GpsFirmTx) FirstAhead.payload;	// last got bulk, gpsLast is ahead one or two
								// A missing reply or a UBX NAK rewinds to the oldest request and
								// resends it alone after ResetAhead. A second failure reports
								// GpsError and leaves the loop, with pktVer marking the failure.
								pktVer = (rcv = ReceiveAhead (1000)) as UbxPacket;
								if (pktVer == null || pktVer.conf == PacketCode.UbxNak) {
									gpsLast = curLast;
									DebugPrint (
											-2, curLast is GpsFlashCheck?					"{0:D8}: GPS check (ahead) rejected (conf: {2})":
																							"{0:D8}: GPS {1}{3:X6} (ahead) rejected (conf: {2})",
											devid,
											curLast is GpsFlashCheck?						"check":
												(curLast is GpsFlashErase)? 				"erase ":
																							"write ",
											pktVer != null? (byte)pktVer.conf: -1,
											curLast.RealOffset
											);
									ResetAhead();
									pktVer = (rcv = Send (new UbxPacket (gpsLast.MSG, gpsLast))) as UbxPacket;
									if (pktVer == null || pktVer.conf == PacketCode.UbxNak) {
										DebugPrint (
												-1, curLast is GpsFlashCheck?				"{0:D8}: GPS check (ahead) rejected (conf: {2})":
																							"{0:D8}: GPS {1}{3:X6} (ahead) rejected (conf: {2})",
												devid,
												curLast is GpsFlashCheck?					"check":
													(gpsLast is GpsFlashErase)? 			"erase ":
																							"write ",
												pktVer == null? PacketCode.Lost: pktVer.conf,
												curLast.RealOffset
												);
										Progress (ProgressState.GpsError, GpsFirmware.Size, (uint)gpsLast.RealOffset, rcv);
										break;
									}
								}
								// The flash check is the last pipelined request; the final block
								// is sent separately below.
								if (gpsLast is GpsFlashCheck)
									break;
								// The first write block acknowledged marks the end of erasing, so
								// progress switches from GpsErase to GpsWrite.
								if (!flashMsg && curLast is GpsFlashWrite) {
									flashMsg = true;
									DebugPrint (0, "{0:D8}: GPS FLASH erased", devid);
								}
								Progress (flashMsg? ProgressState.GpsWrite: ProgressState.GpsErase, GpsFirmware.Size, (uint)curLast.RealOffset, rcv);
							}
						} else {
							do {
								if (!flashMsg && gpsLast is GpsFlashWrite) {
									flashMsg = true;
									DebugPrint (0, "{0:D8}: GPS FLASH erased", devid);
								}
								Progress (flashMsg? ProgressState.GpsWrite: ProgressState.GpsErase, GpsFirmware.Size, (uint)gpsLast.RealOffset, rcv);
								gpsLast = gpsLast.CreateNext();				// the next bulk
								pktVer = (rcv = Send (new UbxPacket (gpsLast.MSG, gpsLast))) as UbxPacket;
								if (pktVer == null || pktVer.conf == PacketCode.UbxNak) {
									DebugPrint (
											-1, gpsLast is GpsFlashCheck?					"{0:D8}: GPS check (ahead) rejected (conf: {2})":
																							"{0:D8}: GPS {1}{3:X6} (ahead) rejected (conf: {2})",
											devid,
											gpsLast is GpsFlashCheck?						"check":
												(gpsLast is GpsFlashErase)? 				"erase ":
																							"write ",
											pktVer == null? PacketCode.Lost: pktVer.conf,
											gpsLast.RealOffset
											);
									Progress (ProgressState.GpsError, GpsFirmware.Size, (uint)gpsLast.RealOffset, rcv);
									break;
								}
							} while (!(gpsLast is GpsFlashCheck));
						}
						// A failed block in either path starts a new attempt after the retry
						// delay.
						if (pktVer == null || pktVer.conf == PacketCode.UbxNak) {
							trycount++;
							continue;	// next try
						}
						DefaultTryCount = 5;
						Progress (ProgressState.GpsWrite, GpsFirmware.Size, GpsFirmware.Size, rcv);
						// The last block is sent after progress reports the whole size; its
						// acceptance sets assumeGpsFw, which shortens the next delay and permits a
						// fourth attempt.
						gpsLast = gpsLast.CreateNext();				// the very last one
						pktVer = (rcv = Send (new UbxPacket (gpsLast.MSG, gpsLast))) as UbxPacket;
						if (pktVer == null || pktVer.conf == PacketCode.UbxNak) {
							DebugPrint (-2, "{0:D8}: GPS last bulk rejected (conf: {1})", devid, pktVer == null? PacketCode.Lost: pktVer.conf);
							Progress (ProgressState.GpsError, GpsFirmware.Size, GpsFirmware.Size, rcv);
						} else {
							assumeGpsFw = true;
						}
						// UBX message 0x90e is sent without waiting, and the loop then reads the
						// version again through the direct UBX query to confirm the update.
						SendNoWait (new UbxPacket (0x90e, null));
						trycount++;
					}
				}
				// Reached when the GPS phase is skipped or its version check ends it, so the
				// session reports Done with the last reply.
				Progress (ProgressState.Done, rcv);
			}
		}
	}
}
