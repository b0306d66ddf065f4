using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using Solvario;
using static Solvario.STR;

namespace Level
{
	/// <summary>
	/// Base class for all LEVEL3 communication channels and helpes for protocol.
	/// </summary>
	public abstract class Link : Disposable, ILink, ILevelSecurityProvider, INamed
	{
		/// <summary>
		/// Creates a link which strips echo and access request packets from the TX direction.
		/// </summary>
		protected Link() : this(true) { }

		/// <summary>STR.Invariant (an extension of the format string) in the plain form the links call it.</summary>
		static string Invariant(string format, params object[] args) { return format.Invariant(args); }

		/// <summary>
		/// Creates a link with optionally stripping echo request and optionally automatic
		/// access request packets.
		/// </summary>
		/// <param name="autoEcho">
		/// If <see langword="true"/>, echo request packets are stripped transparently and
		/// automatic responses are sent. Otherwise they are given to the event handlers.
		/// </param>
		protected Link(bool autoEcho)
		{
			AutoEcho = autoEcho;
			AutoAccess = true;
		}

		/// <summary>
		/// Creates a link with optionally stripping echo request and optionally automatic
		/// access request packets.
		/// </summary>
		/// <param name="autoEcho">
		/// If <see langword="true"/>, echo request packets are stripped transparently. Otherwise
		/// they are given to the event handlers.
		/// </param>
		/// <param name="autoAccess">
		/// If <see langword="true"/>, access request packets are stripped transparently and when
		/// the link remains unused, device connection checker packets are sent. Otherwise
		/// they are given to the event handlers.
		/// </param>
		protected Link(bool autoEcho, bool autoAccess)
		{
			AutoEcho = autoEcho;
			AutoAccess = autoAccess;
		}

		/// <summary>
		/// Debug log. If not <see langword="null"/>, debug messages are sent to this.
		/// </summary>
		/// <remarks>
		/// The message formatting is inconsistent. In the next major
		/// revision, it will be rectified.
		/// </remarks>
		public IDebugLog log;

		/// <summary>
		/// Provider of the security settings of the devices.
		/// </summary>
		protected ILevelSecurityProvider lvlsecp;
		/// <summary>
		/// The packet queue of the established channel.
		/// </summary>
		protected BaseQueue txQ;
		/// <summary>
		/// Handlers of the <see cref="On"/> event.
		/// </summary>
		protected EventHandler on;
		/// <summary>
		/// Handlers of the <see cref="Off"/> event.
		/// </summary>
		protected EventHandler off;
		/// <summary>
		/// <see langword="true"/> if the physical layer is active.
		/// </summary>
		protected bool ison;
		/// <summary>
		/// The local port.
		/// </summary>
		protected ushort port;
		/// <summary>
		/// The name set by the user.
		/// </summary>
		protected string name;
		/// <summary>
		/// Packet event handlers by device ID.
		/// </summary>
		protected readonly Dictionary<uint, Packet.Event> evts = new Dictionary<uint, Packet.Event>();

		/// <summary>
		/// Destructor: stops the receive thread if it was created.
		/// </summary>
		protected override void Dispose(bool disposing) { Close(); }

		/// <summary>
		/// <see langword="true"/> if the channel is established; otherwise, <see langword="false"/>.
		/// </summary>
		public bool IsOpen => txQ != null;

		/// <summary>
		/// <see langword="true"/> if the channel is always fast-enough.
		/// </summary>
		/// <remarks>
		/// This is informative for user interfaces. Actually, it is always possible to
		/// send a packet, although when the link is <see cref="IsSlow"/> the time could
		/// be very long.
		/// </remarks>
		public virtual bool IsLocal => false;

		/// <summary>
		/// <see langword="true"/> if the channel is always slow-enough.
		/// </summary>
		/// <remarks>
		/// This is informative for user interfaces. Actually, it is always possible to
		/// send a packet, although when the link is <see cref="IsSlow"/> the time could
		/// be very long.
		/// </remarks>
		public virtual bool IsSlow => false;

		/// <summary>
		/// <see langword="true"/> if the channel is connected to a physical medium; otherwise,
		/// <see langword="false"/>.
		/// </summary>
		/// <remarks>
		/// <para>
		/// When the channel is not opened, this always returns <see langword="false"/>.
		/// </para><para>
		/// This property returns <see langword="true"/> for COM, UDP and TUNNEL transport.
		/// This property may return <see langword="false"/> for TCP transport as the
		/// target may be rebooted before our client is.
		/// </para>
		/// </remarks>
		public bool IsOn => ison;

		/// <summary>
		/// Rises when the physical layer of the channel is activated after being inactive.
		/// </summary>
		public virtual event EventHandler On { add { lock (evts) on += value; } remove { lock (evts) on -= value; } }

		/// <summary>
		/// Rises when the physical layer of the channel is deactivated after being active.
		/// </summary>
		public virtual event EventHandler Off { add { lock (evts) off += value; } remove { lock (evts) off -= value; } }

		/// <summary>
		/// Closes the communication port. You may call <see cref="Open"/>
		/// to reopen it.
		/// </summary>
		public void Close()
		{
			// The check outside the lock is a fast path; it is repeated under the lock. txQ is
			// cleared before Dispose so IsOpen is already false during teardown. Because of that,
			// the queue's own NotifyOff finds txQ != q and does nothing, and Off is raised here
			// instead.
			if (IsOpen == false) return;
			lock (evts)
			{
				if (IsOpen)
				{
					var tmp = txQ;
					txQ = null;
					tmp.Dispose();
					if (ison)
					{
						ison = false;
						off.SafeInvoke(this, EventArgs.Empty);
					}
				}
			}
		}
		/// <summary>
		/// When each subclass implements this, this should open the channel. The function may throw
		/// a platform-dependent exception which can be a <see cref="System.IO.IOException"/>.
		/// </summary>
		public abstract void Open();

		internal void qon(BlockingQueue<Packet> q)
		{
			// Same pattern as Close: a cheap unlocked check, then the same check under the lock. A
			// queue that is no longer txQ, such as one being replaced, can never switch the link
			// on or off.
			if (ison || txQ != q) return;
			lock (evts)
			{
				if (!ison && txQ == q)
				{
					ison = true;
					on.SafeInvoke(this, EventArgs.Empty);
				}
			}
		}

		internal void qoff(BlockingQueue<Packet> q)
		{
			if (!ison || txQ != q) return;
			lock (evts)
			{
				if (ison && txQ == q)
				{
					ison = false;
					off.SafeInvoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the security settings for the specified device.
		/// </summary>
		public virtual LevelSecurity GetLevelSecurity(uint devid)
		{
			// Without a provider, device IDs of 7560000 and above use the Packet protocol and
			// lower IDs use GB060.
			if (lvlsecp == null)
			{
				if (devid >= 7560000) return LevelSecurity.Packet;
				return LevelSecurity.GB060;
			}
			return lvlsecp.GetLevelSecurity(devid);
		}

		/// <summary>
		/// Provider of the security settings of the devices.
		/// </summary>
		public ILevelSecurityProvider SecurityProvider
		{
			get { return lvlsecp; }
			set { lvlsecp = value; }
		}

		/// <summary>
		/// Sends a packet. When the link is not active, the packet is given to the drop handlers.
		/// </summary>
		public virtual void Send(Packet pkt)
		{
			// A packet that has already been sent or received is cloned, so its recorded state and
			// link are not overwritten.
			if (pkt.state != 0) pkt = pkt.Clone();
			pkt.link = this;
			var out_ = txQ;
			// While the physical layer is off, packets are not queued: they go straight to the
			// Drop handlers as NotSent.
			if (out_ == null || !ison)
			{
				pkt.state = PacketState.NotSent;
				InvokeDropHandler(pkt);
				return;
			}
			pkt.state = PacketState.Sent;
			// The lock is held until the packet is queued. The access packet therefore always
			// enters the queue directly before the packet it belongs to, and no other Send can
			// come between them.
			lock (auto)
			{
				if (AutoAccess)
				{
					var x = pkt.DeviceId; Flags32 a;
					// fAutoAccess is set by Handle when a device answered Denied. It is used once:
					// the next non-access packet to that device is preceded by an access packet,
					// and then the flag is cleared.
					if (auto.TryGetValue(x, out a) && a[fAutoAccess])
					{
						a[fAutoAccess] = false;
						// Entries with no flags left are removed, so the dictionary only holds
						// devices with pending automatic actions.
						if (a.data == 0) auto.Remove(x); else auto[x] = a;
						if (pkt.service != SERVICE.access)
						{
							var acq = Access(pkt);
							if (acq != null)
							{
								Handle(acq);
								out_.Push(acq);
							}
						}
					}
				}
				Handle(pkt);
				out_.Push(pkt);
			}
		}

		/// <summary>
		/// Parses a receive packet. Packets of unknown devices are dropped.
		/// </summary>
		protected virtual Packet Parse(byte[] raw, PROTOCOL hint)
		{
			try
			{
				var pkt = new Packet(this, raw, hint);
				// A packet is kept only if a security setting exists for its device. Otherwise it
				// goes to the Drop handlers as Invalid and null is returned.
				if (GetLevelSecurity(pkt.devid) != null) return pkt;
				pkt.state = PacketState.Invalid;
				InvokeDropHandler(pkt);
				return null;
			}
			catch (Exception e)
			{
				// If parsing throws, the raw bytes are passed to the Error handlers as a Bad
				// packet. Failures while building that Bad packet are ignored.
				log?.Print(this, -1, "Exception in Link Parser: " + e.GetLongMessage());
			}
			try
			{
				var bad = new Packet.Bad(this, raw);
				InvokeErrHandler(bad);
			}
			catch (Exception) { }
			return null;
		}

		/// <summary>
		/// Creates the automatic response to an echo request.
		/// </summary>
		protected virtual Packet Echo(Packet rx)
		{
			if (!AutoEcho) return null;
			return new Packet(rx, rx.service);
		}

		/// <summary>
		/// Creates the access packet to be sent prior to the specified packet.
		/// </summary>
		protected virtual Packet Access(Packet tx)
		{
			switch (tx.service)
			{
			case SERVICE.access:
			case SERVICE.clrAccess:
			case SERVICE.disconnect:
				return null;
			}
			var sec = GetLevelSecurity(tx.devid);
			if (sec == null) return null;
			var pwd = sec.Password;
			// No access packet is built when the device has no password; an empty password counts
			// as none.
			if (pwd == null || pwd.Length == 0) return null;
			return new Packet(tx, SERVICE.access, new Level.Access(pwd));
		}

		/// <summary>
		/// Handles a packet, invoking the handlers and answering echo requests.
		/// </summary>
		protected virtual void Handle(Packet pkt)
		{
			pkt.link = this;
			pkt.stime = DateTime.UtcNow;
			var id = pkt.DeviceId;
			var echo = false;
			// && binds tighter than ||: the condition holds for any incoming Denied reply, or for
			// an incoming ping when AutoEcho is on.
			if (pkt.Incomming && (pkt.conf == PacketCode.Denied || pkt.service == SERVICE.ping && AutoEcho))
			{
				lock (auto)
				{
					Flags32 f;
					auto.TryGetValue(id, out f);
					if (pkt.conf != PacketCode.Denied) echo = true;
					// A Denied reply sets fAutoAccess for the next Send; a ping sets fAutoEcho.
					f[echo ? fAutoEcho : fAutoAccess] = true;
					auto[id] = f;
				}
			}
			// Handlers see the ping before the automatic reply is sent.
			InvokeHandler(pkt);
			if (!echo) return;
			lock (auto)
			{
				Flags32 f;
				// The flag is checked and cleared under the lock. If several pings from one device
				// arrive before the flag is cleared, only one reply is sent.
				if (!auto.TryGetValue(id, out f) || !f[fAutoEcho]) return;
				f[fAutoEcho] = false;
				if (f.data == 0) auto.Remove(id); else auto[id] = f;
			}
			var rsp = Echo(pkt);
			if (rsp != null) Send(rsp);
		}

		/// <summary>
		/// Base class for packet queues owned by <see cref="Link"/>s.
		/// </summary>
		protected abstract class BaseQueue : BlockingQueue<Packet>.AutoDispose
		{
			/// <summary>
			/// The queue holds the link only weakly, so a running queue does not keep an abandoned
			/// Link alive. Every use of Link handles null.
			/// </summary>
			readonly WeakRef<Link> link;
			/// <summary>
			/// Debug log. If not <see langword="null"/>, debug messages are sent to this.
			/// </summary>
			/// <remarks>
			/// The message formatting is inconsistent. In the next major
			/// revision, it will be rectified.
			/// </remarks>
			public IDebugLog log;

			/// <summary>
			/// Back-reference to the <see cref="Link"/> who owns this.
			/// </summary>
			protected Link Link => link.Target;

			/// <summary>
			/// Base constructor for the owned packet queue.
			/// </summary>
			public BaseQueue(Link link)
			{
				this.link = new WeakRef<Link>(link);
				log = link.log;
			}

			/// <summary>
			/// Handles a receive packet.
			/// </summary>
			protected virtual void Handle(Packet pkt)
			{
				var link = Link;
				if (link != null) link.Handle(pkt);
			}

			/// <summary>
			/// Parses a receive packet.
			/// </summary>
			protected virtual Packet Parse(byte[] raw) { return Parse(raw, 0); }
			/// <summary>
			/// Parses a receive packet.
			/// </summary>
			protected virtual Packet Parse(byte[] raw, PROTOCOL hint)
			{
				var link = Link;
				if (link != null) return link.Parse(raw, hint);
				return null;
			}

			/// <summary>
			/// Output to the debug log.
			/// </summary>
			protected void DebugPrint(int kind, string fmt, params object[] args)
			{
				if (log == null) return;
				var link = Link;
				if (link == null) return;
				log.Print(link, kind, fmt, args);
			}
			/// <summary>
			/// Notify owned <see cref="Link"/> that this <see cref="BlockingQueue{T}"/> is activated.
			/// </summary>
			protected void NotifyOn() => Link?.qon(this);
			/// <summary>
			/// Notify owned <see cref="Link"/> that this <see cref="BlockingQueue{T}"/> is deactivated.
			/// </summary>
			protected void NotifyOff() => Link?.qoff(this);

			/// <summary>
			/// Notify owned <see cref="Link"/> that this <see cref="BlockingQueue{T}"/> has got a packet from
			/// remote while a unit address to communicate with it changing.
			/// </summary>
			protected void NotifyAddr(Packet rx) => Link?.xaddr(this, rx);

			/// <summary>
			/// The connection state of the queue.
			/// </summary>
			public StateCode State
			{
				get { return _state; }
				protected set
				{
					// The state is changed under the lock, but the notification is raised outside
					// it so handlers cannot deadlock with the queue.
					if (_state == value) return;
					lock (this)
					{
						if (_state == value) return;
						_state = value;
					}
					NotifyState(new StateArgs(value));
				}
			}

			/// <summary>
			/// Used to notify Link of the state change.
			/// </summary>
			protected void NotifyState(StateArgs args) => Link?.notifyState(this, args);

			/// <summary>
			/// This deactivates the Link, stops thread of owned queue, and if <see cref="BlockingQueue{T}.Dispose()"/> was not
			/// called, this calls it.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				// The Link is told first, while the queue is still intact.
				NotifyOff();
				base.Dispose(disposing);
			}

			/// <summary>
			/// Gets peer address to send the specified packet depending on device ID (UDP only)
			/// </summary>
			public abstract object GetAddressOf(uint devid);

			StateCode _state;
		}

		/// <summary>
		/// Serial port.
		/// </summary>
		protected class ComQueue : BaseQueue
		{
			/// <summary>
			/// Creates a packet queue on specified port.
			/// </summary>
			public ComQueue(Link master, ushort port)
				: this(master, port, 0, Handshake.None, "") { }

			/// <summary>
			/// Creates a packet queue on specified port at specified baud rate.
			/// </summary>
			public ComQueue(Link master, ushort port, uint rate)
				: this(master, port, rate, Handshake.None, "") { }

			/// <summary>
			/// Creates a packet queue on specified port at specified baud rate,
			/// dialing the specified phone number.
			/// </summary>
			public ComQueue(Link master, ushort port, uint rate, string phone)
				: this(master, port, rate, Handshake.None, phone) { }

			/// <summary>
			/// Creates a packet queue on specified port at specified baud rate
			/// using specified flow control.
			/// </summary>
			public ComQueue(Link master, ushort port, uint rate, Handshake flow)
				: this(master, port, rate, flow, "") { }

			/// <summary>
			/// Creates a packet queue on specified port at specified baud rate
			/// using specified flow control, dialing the specified phone number.
			/// </summary>
			public ComQueue(Link master, ushort port, uint rate, Handshake flow, string phone)
				: base(master)
			{
				// Port 0 means COM1. aport keeps the configured port as the centre of the search;
				// port follows the port actually opened.
				if (port == 0) port = 1;
				aport = this.port = port; this.rate = rate; Handshake = flow;
				this.phone = phone;
				var tx = new Thread(TxLoop);
				tx.Name = Invariant("COM{0} TX", port);
				tx.IsBackground = true;
				tx.Start();
			}

			private bool waitForOK;

			/// <summary>
			/// Creates a packet queue on already-open port;
			/// </summary>
			public ComQueue(Link master, ComStream com) : this(master, com, "") { }

			/// <summary>
			/// Creates a packet queue on already-open port;
			/// </summary>
			public ComQueue(Link master, ComStream com, string phone)
				: base(master)
			{
				// The stream is already open, so the receive thread starts at once. TxLoop sees a
				// non-null stream and skips the open and dial steps.
				aport = port = com.Port;
				rate = com.BaudRate; Handshake = com.Handshake;
				this.com = com;
				this.phone = phone;
				lastDevId = 0;
				rxT = new Thread(RxLoop);
				rxT.Name = Invariant("COM{0} RX", port);
				rxT.IsBackground = true;
				rxT.Start(com);

				var tx = new Thread(TxLoop);
				tx.Name = Invariant("COM{0} TX", port);
				tx.IsBackground = true;
				tx.Start();
			}

			/// <summary>
			/// <null/>
			/// </summary>
			public override object GetAddressOf(uint devid) => null;

			/// <summary>
			/// <see langword="true"/> if the device is on.
			/// </summary>
			public bool IsOn => com != null;
			/// <summary>
			/// When set, keep-alive packets are sent.
			/// </summary>
			public bool AutoKeep = true;
			/// <summary>
			/// When set, other port numbers are tried while the port is inaccessible.
			/// </summary>
			public bool AutoSearch;
			/// <summary>
			/// The flow control of the port.
			/// </summary>
			public Handshake Handshake;

			#region Implementation

			protected internal static readonly byte[] KEEP = new byte[] { 5, 128, 32, 0, 0, 96, 10 };
			protected internal static readonly byte[] LINE = new byte[] { 13 };

			protected bool CloseStream()
			{
				lock (this)
				{
					// The field is cleared before Dispose, so the RX and TX loops see the stream
					// as gone and stop using it. The return value tells whether this call did the
					// close.
					var com = this.com;
					if (com != null)
					{
						this.com = null;
						try { com.Dispose(); }
						catch { }
						wait.Set();
						DebugPrint(2, "COM{0} closed", port);
						NotifyOff();
						return true;
					}
				}
				return false;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing) CloseStream();
				// wait is also set when not disposing, so a TX thread blocked in Wait wakes and
				// sees IsDisposed.
				wait.Set();
				base.Dispose(disposing);
			}

			public bool AcceptCall;
			public string phone;
			protected Thread rxT;
			protected ComStream com;
			protected AutoResetEvent wait = new AutoResetEvent(false);
			protected Stopwatch watch = new Stopwatch();
			protected internal ushort port;
			protected internal ushort aport;
			protected uint rate;
			protected uint lastDevId;
			protected TriState connected;
			protected AcceptState acceptState;

			protected enum AcceptState
			{
				Waiting, Ringing, Accepting, Connected, Failed,
			}


			bool IsConnected() { return connected == TriState.Yes; }
			protected bool Wait(double sec, Func<bool> until = null, bool needCom = true)
				=> this.Wait((int)Math.Round(sec * 1000), until, needCom);

			protected bool Wait(int ms, Func<bool> until = null, bool needCom = true)
			{
				watch.Reset();
				watch.Start();
				var ok = false;
				// Returns true only when until() reports true. A timeout, disposal, or the stream
				// being closed (when needCom is set) returns false. Each WaitOne sleeps for the
				// remaining time and is woken early by wait.Set() from the receive side or from
				// CloseStream. For example, ms = 3000 with 1200 ms already elapsed waits at most
				// 1800 ms.
				for (; watch.ElapsedMilliseconds <= ms; )
				{
					if (IsDisposed) break;
					if (needCom && com == null) break;
					if (until != null)
					{
						if (until()) { ok = true; break; }
					}
					wait.WaitOne((int)(ms - Math.Min(ms, watch.ElapsedMilliseconds)));
				}
				watch.Stop();
				return ok;
			}

			bool IsCallChanged() { return acceptState != AcceptState.Waiting; }
			bool IsCallResolved() { return connected != TriState.Unspecified; }

			protected void TxLoop()
			{
				var erfreq = false;
				var mport = this.aport;
				while (IsDisposed == false)
				{
					try
					{
						if (com == null)
						{
							connected = TriState.Unspecified;
							if (IsDisposed) return;
							if (rxT != null)
							{
								try
								{
									if (rxT.Join(2000)) rxT = null;
									else
									{
										DebugPrint(-2, "COM{0} RX still running!", mport);
										try { rxT.Abort(); rxT.Interrupt(); }
										catch { }
									}
								}
								catch (Exception e)
								{
									DebugPrint(-2, "COM{0} Join: {1}", mport, e.Message);
								}
							}
							// Packets queued while the port was down are removed and marked
							// NotSent, so they are not sent on the next connection.
							foreach (var p in PopAll(0)) p.state = PacketState.NotSent;


							ComStream com = null;
							try { com = new ComStream(mport, this.rate, this.Handshake); }
							catch (Exception e)
							{
								if (erfreq == false)
								{
									DebugPrint(-3, "COM{0} inaccessible: {1}", mport, e.Message);
									// Without searching, the failure is logged only once per
									// outage. With searching, erfreq stays false so every failure
									// moves to the next candidate.
									if (!AutoSearch) erfreq = true;
									else
									{
										// Search order around the configured port aport alternates
										// below and above it. For example, aport = 5 gives 4, 6,
										// 3, 7, 2, 8, 1, 9, then 10, 11 and so on once the lower
										// side would go below 1. A candidate is accepted if it
										// lies within LowestComPort..HighestComPort, or above 99
										// so that the search ends.
										for (int i = 0; i < 100; i++)
										{
											int d = mport - aport;
											if (d >= 0) ++d;
											if (aport <= d) d = -d;
											mport = (ushort)(aport - d);
											if (mport >= Link.LowestComPort && mport <= Link.HighestComPort || mport > 99)
											{
												break;
											}
										}
										// A candidate of 99 or below is tried at once without
										// sleeping. Once the search runs past 99, it restarts from
										// the port last opened (port).
										if (mport <= 99) continue;
										mport = port;
									}
								}
								Thread.Sleep(1000);
								continue;
							}



							// The stream is published under the same lock as CloseStream and
							// Dispose. A Dispose running concurrently therefore either sees the
							// stream and closes it, or makes this code return before a receive
							// thread is started.
							lock (this)
							{
								if (IsDisposed) return;
								this.com = com; erfreq = false;
								if (AutoSearch == false || mport == aport) DebugPrint(2, "COM{0} opened", mport);
								else DebugPrint(2, "COM{0} opened (searched from {1})", mport, aport);
								port = mport;
								// Per-connection modem state is reset before the receive thread
								// starts, because HandleTxtPkt reads these fields from that
								// thread.
								lastDevId = 0;
								connected = TriState.Unspecified;
								acceptState = AcceptState.Waiting;
								waitForOK = false;
								rxT = new Thread(RxLoop);
								rxT.Name = Invariant("COM{0} RX", mport);
								rxT.IsBackground = true;
								rxT.Start(com);
								NotifyOn();
							}
							var phone = this.phone;
							if (phone != null && phone.Length > 0)
							{
								DebugPrint(2, "Dialing {0}", phone);
								com.Write(Encoding.UTF8.GetBytes(Invariant("\r\nATD{0}\r", phone)));
								// Dialing succeeds only when HandleTxtPkt sees CONNECT within 60
								// s. BUSY, NO CARRIER, an error reply or a timeout throw, which
								// closes the stream and starts a new open attempt.
								if (!Wait(60.0, IsConnected))
									throw new IOException(Invariant("Dialing {0} Failed", phone));
							}
							else if (AcceptCall)
							{
								DebugPrint(2, "Waiting for incomming call");
								// till 10 minutes, polling at CLCC
								var swatch = Stopwatch.StartNew();
								// The modem is polled with AT+CLCC every 3 s for up to 600 s.
								// HandleTxtPkt moves acceptState to Ringing on a +CLCC or +CRING
								// reply, which ends the wait early.
								while (swatch.Elapsed.TotalSeconds < 600 && !IsDisposed && this.com != null && connected == TriState.Unspecified)
								{
									com.Write(Encoding.UTF8.GetBytes("\r\nAT+CLCC\r"));
									if (Wait(3.0, IsCallChanged)) break;
								}
								if (acceptState != AcceptState.Ringing)
									throw new IOException("Waiting for call exceeded 10 minutes");
								acceptState = AcceptState.Accepting; // prevent extra watch point from CLCC
								com.Write(Encoding.UTF8.GetBytes("\r\nATA\r"));
								Wait(60.0, IsCallResolved);
								if (connected != TriState.Yes)
									throw new IOException("Accept Failed");
							}
							// From here on connected is T, so HandleTxtPkt passes all text to the
							// packet handlers instead of reading it as modem replies.
							connected = TriState.Yes;
							// A keep-alive goes out right after connecting whenever keep-alives
							// are enabled or a modem call is in use. The same condition is
							// repeated for the idle case below.
							if (AutoKeep || AcceptCall || phone?.Length > 0)
								com.Write(KEEP, 0, KEEP.Length);
						}


						if (com == null) continue;
						// Pop waits at most 3 s. A null result means the queue was idle, and a
						// keep-alive is sent instead.
						var pkt = Pop(3000);
						// The stream may have been closed by the receive thread during the wait,
						// so it is checked again before any write.
						if (com == null) continue;
						if (pkt == null)
						{
							if (AutoKeep || AcceptCall || phone?.Length > 0)
								com.Write(KEEP, 0, KEEP.Length);
						}
						else
						{
							// Text replies that arrive later are tagged with the last non-zero
							// device ID sent.
							if (pkt.DeviceId != 0)
								lastDevId = pkt.DeviceId;
							var raw = pkt.raw;
							// The line is prone to data corruption if we write too much in one chunk
							if (raw.Length <= 4096 || log == null)
								com.Write(raw, 0, raw.Length);
							else
							{
								// Chunking applies only to packets over 4096 bytes while a debug
								// log is attached. The packet is written in 1024-byte pieces with
								// a 72 ms pause, and progress is logged. For example, 5000 bytes
								// take 5 writes.
								DebugPrint(1, "COM{0} binary 0/{1}", mport, raw.Length);
								for (int i = 0; i < raw.Length; )
								{
									var w = Math.Min(raw.Length - i, 1024);
									com.Write(raw, i, w); i += w;
									DebugPrint(1, "COM{0} binary {1}/{2}", mport, i, raw.Length);
									Thread.Sleep(72);
								}
							}
							// Some Levels cannot bear packets that lack CRLF
							if (pkt is TxtPacket)
							{
								var tp = (TxtPacket)pkt;
								// A CR is appended only when the text packet asks for a trailing
								// break and does not already end with CR or LF.
								if (tp.nlAfter && raw.Length > 0 && raw[raw.Length - 1] != '\r' && raw[raw.Length - 1] != '\n')
									com.Write(LINE, 0, LINE.Length);
							}
						}

						com.Flush();
					}
					catch (Exception e)
					{
						// Exceptions after disposal end the thread. If the stream is already gone,
						// the loop goes straight back to reopening; otherwise the stream is closed
						// first and the loop pauses for 1 s.
						if (IsDisposed) return;
						if (com == null) continue;
						DebugPrint(-2, "COM{0} TXE: {1}", mport, e.Message);
						CloseStream();
						Thread.Sleep(1000);
					}
				}
				if (rxT != null)
				{
					try
					{
						if (rxT.Join(2000)) rxT = null;
						else
						{
							DebugPrint(-2, "COM{0} RX still running!", mport);
							try { rxT.Abort(); rxT.Interrupt(); }
							catch { }
						}
					}
					catch (Exception e)
					{
						DebugPrint(-2, "COM{0} Join: {1}", port, e.Message);
					}
				}
			}

			private void HandleTxtPkt(TxtPacket pkt)
			{
				// Before the connection is established, received text is read as modem replies and
				// is never passed to the packet handlers.
				if (connected == TriState.Yes)
				{
					Handle(pkt);
					return;
				}
				if (connected == TriState.Unspecified)
				{
					var s = pkt.text;
					if (s.Length == 0) return;
					if (s.StartsWithOIC("CONNECT"))
					{
						connected = TriState.Yes;
						acceptState = AcceptState.Connected;
						wait.Set();
						DebugPrint(1, "Connected: {0}", pkt.text);
					}
					else if (s.EqualsOIC("BUSY") || s.StartsWithOIC("ERROR")
						|| s.StartsWithOIC("+CME ERROR") || s.StartsWithOIC("+CMS ERROR")
						|| s.StartsWithOIC("NO DIAL") || s.EqualsOIC("NO CARRIER"))
					{
						// HACK: handle the case when other line has considered the line inactive
						// or there's no call at pick-up
						if (AcceptCall && s.EqualsOIC("+CME ERROR: 100")) return;
						// Any of these failure replies ends a dial or answer attempt and wakes the
						// waiting TX thread through wait.Set().
						connected = TriState.No;
						acceptState = AcceptState.Failed;
						wait.Set();
						DebugPrint(-1, "Received: {0}", pkt.text);
					}
					else
					{
						if (AcceptCall)
						{
							if (s.StartsWithOIC("+CLCC:") || s.EqualsOIC("+CRING: REL ASYNC"))
							{
								acceptState = AcceptState.Ringing;
								waitForOK = true;
								DebugPrint(1, "Ringing: {0}", pkt.text);
								return;
							}
						}
						DebugPrint(2, "Received: {0}", pkt.text);
						// After a ring report, the modem's following OK also wakes the TX thread.
						if (waitForOK && s == "OK")
						{
							waitForOK = false;
							wait.Set();
						}
					}
				}
			}

			protected void RxLoop(object comStream)
			{
				var com = (ComStream)comStream;
				try
				{
					var card = 0;
					int i = 0, j = 0, z;
					var buf = new byte[2048];
					Packet pkt = null;
					byte[] raw;
					bool nlb = false, crlfsent = false;
					while (IsDisposed == false && (object)com == this.com)
					{
						try
						{
							j = i + com.Read(buf, i, buf.Length - i);
							// Read returned no new bytes. A text line still pending in state 1 has
							// no terminator yet; it is given one 100 ms grace read (crlfsent) and
							// then delivered as a line without a trailing break.
							if (i >= j)
							{
								if (IsDisposed || com != this.com) return;
								// Only a half-read text line is flushed on idle. Partial binary
								// packets stay in buf until more bytes arrive.
								if (card == 1 && j > 0)
								{
									for (z = 0; z < j && (buf[z] == 13 || buf[z] == 10 || buf[z] == 0); z++)
										if (buf[z] != 0) { nlb = true; }
									if (z < j)
									{
										if (!crlfsent)
										{
											crlfsent = true;
											Thread.Sleep(100);
											continue;
										}
										raw = new byte[j - z];
										Array.Copy(buf, z, raw, 0, j - z);
										try { pkt = new TxtPacket(Link, raw) { devid = lastDevId, nlBefore = nlb }; }
										catch { }
										nlb = false;
										if (pkt != null)
										{
											HandleTxtPkt((TxtPacket)pkt);
											pkt = null;
										}
									}
									// After the idle flush the buffer is discarded completely,
									// including any bytes the leading-break scan skipped.
									i = 0; j = 0; card = 0;
								}
								Thread.Sleep(100);
								continue;
							}
							// New data arrived, so the next idle period gets another grace read
							// before a pending line is forced out.
							crlfsent = false;
							while (i < j)
							{
								if (IsDisposed || com != this.com) return;
								if (card == 2) card = 0;
								if (card <= 1)
								{
									do
									{
										if (buf[i] == 0x05) { card = 3; break; }
										if (buf[i] == 0xB5) { card = 4; break; }
										// Card states: 0 skips line-break and NUL bytes, and 1 is
										// inside a text line. The XOR turns state 0 into 1 at the
										// first ordinary byte, and state 1 into 2 (line complete)
										// at the first CR, LF or NUL after it. A 0x05 byte starts
										// a binary packet (card 3) and a 0xB5 byte starts a
										// length-prefixed frame (card 4).
										if ((card == 0) != (buf[i] == 13 || buf[i] == 10 || buf[i] == 0))
										{
											if (card == 0) card = 1;
											else { card = 2; break; }
										}
									} while (++i < j);
									if (card <= 1 || i <= 0) continue;

									var nla = false;
									var q = i;
									// When the scan stopped on a 0x05 or 0xB5 marker, q starts one
									// byte before the marker, so the marker stays in the buffer
									// for the binary parser. The backward loop then trims trailing
									// CR/LF/NUL and records in nla whether a real line break
									// followed the text.
									if (card > 2) q--;
									for (; q >= 0 && (buf[q] == 13 || buf[q] == 10 || buf[q] == 0); q--)
										if (buf[q] != 0) nla = true;
									// Leading CR/LF/NUL bytes are skipped and remembered in nlb,
									// so a TxtPacket can be rebuilt with its surrounding line
									// breaks by TextStream.Process.
									for (z = 0; z <= q && (buf[z] == 13 || buf[z] == 10 || buf[z] == 0); z++)
										if (buf[z] != 0) nlb = true;
									if (z <= q)
									{
										raw = new byte[++q - z];
										Array.Copy(buf, z, raw, 0, q - z);
										try { pkt = new TxtPacket(Link, raw) { devid = lastDevId, nlAfter = nla, nlBefore = nlb }; }
										catch { }
										nlb = false;
										if (pkt != null)
										{
											HandleTxtPkt((TxtPacket)pkt);
											pkt = null;
										}
									}
									// The consumed bytes are shifted to the start of buf, so every
									// parse state always sees the current item at index 0.
									j -= i; Array.Copy(buf, i, buf, 0, j); i = 0;
								}
								else if (card == 3)
								{
									for (; i < j; i++)
									{
										// A binary packet is accepted only if its second byte is
										// 128, 160 or 192. Any other value makes the data be
										// handled again as text (card 1), so a stray 0x05 inside
										// modem text does not swallow bytes up to the next LF.
										if (i == 1 && buf[1] != 128 && buf[1] != 160 && buf[1] != 192)
										{
											card = 1;
											break;
										}
										if (buf[i] == 0x0A)
										{
											raw = new byte[++i];
											Array.Copy(buf, raw, i);
											if (i < j) Array.Copy(buf, i, buf, 0, j - i);
											j -= i; i = 0;
											pkt = Parse(raw);
											if (pkt != null)
											{
												// Later text and frame packets carry the device ID
												// of the last parsed binary packet, because they
												// carry no ID of their own.
												lastDevId = pkt.devid;
												Handle(pkt);
												pkt = null;
												if (IsDisposed || com != this.com)
													return;
												// Once a valid packet has been parsed on this port,
												// the port is kept, and port searching is switched
												// off for later reconnects.
												AutoSearch = false; // Closing and reopening makes no sense
											}
											card = 0;
											break;
										}
									}
								}
								else
								{
									i = j;
									if (j > 1)
									{
										if (buf[1] != 0x62) card = 1;
										else if (j >= 8)
										{
											// The frame length is the 16-bit little-endian value
											// in bytes 4 and 5 plus 8 bytes of framing. For
											// example, buf[4] = 0x10 and buf[5] = 0x00 give 16 + 8
											// = 24 bytes. The frame is cut out only once all of it
											// is in the buffer; until then the loop ends with i =
											// j and waits for more data.
											var siz = 8 + (buf[4] | buf[5] << 8);
											if (j >= siz)
											{
												raw = new byte[i = siz];
												Array.Copy(buf, raw, i);
												if (i < j) Array.Copy(buf, i, buf, 0, j - i);
												j -= i; i = 0;
												try { pkt = new UbxPacket(Link, raw) { devid = lastDevId }; }
												catch { }
												if (pkt != null)
												{
													Handle(pkt);
													pkt = null;
												}
												card = 0;
											}
										}
									}
								}
							}
						}
						catch (Exception e)
						{
							if (IsDisposed || com != this.com) return;
							DebugPrint(-2, "COM{0} RXE: {1}", port, e.Message);
							CloseStream();
							return;
						}
					}
				}
				finally
				{
					try { com.Dispose(); }
					catch { }
				}
			}
			#endregion
		}

		/// <summary>
		/// Base class for UDP and TCP sessions.
		/// </summary>
		protected abstract class IpQueue : BaseQueue
		{
			protected Socket sock;

			protected IpQueue(Link link) : this(link, 2048) { }

			protected IpQueue(Link link, int bufSize) : base(link)
				=> buf = new byte[bufSize];

			protected ushort port;
			protected ushort truePort;
			protected Thread rxT;
			protected readonly byte[] buf;
			protected static readonly IPEndPoint Any = new IPEndPoint(IPAddress.Any, 0);

			public ushort TruePort => truePort;
		}

		/// <summary>
		/// Base class for all UDP socket session.
		/// </summary>
		protected abstract class UdpQueueBase : IpQueue
		{
			protected abstract void SetAddressOf(Packet rx, EndPoint ep);

			protected UdpQueueBase(Link link, ushort port) : base(link)
			{
				this.port = port;
				var tx = new Thread(TxLoop);
				tx.Name = Invariant("UDP{0} TX", port);
				tx.IsBackground = true;
				tx.Start();
			}

			protected bool CloseSocket()
			{
				lock (this)
				{
					if (sock != null)
					{
						DebugPrint(2, "UDP{0} closed", port);
						try { sock.Close(); }
						catch (Exception e) { DebugPrint(-1, "UDP{0} close: {1}", port, e.Message); }
						sock = null;
						NotifyOff();
						return true;
					}
				}
				return false;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing) CloseSocket();
				base.Dispose(disposing);
			}

			protected virtual void DoSend(Packet tx)
			{
				var ep = (EndPoint)GetAddressOf(tx.devid);
				if (ep != null) sock.SendTo(tx.raw, ep);
			}

			protected void TxLoop()
			{
				bool erfreq = false;
				while (IsDisposed == false)
				{
					try
					{
						if (sock == null)
						{
							// Packets queued while the socket was down are discarded.
							Clear();
							if (rxT != null)
							{
								try
								{
									if (rxT.Join(2000)) rxT = null;
									else
									{
										DebugPrint(-2, "UDP{0} RX still running!", port);
										try { rxT.Abort(); rxT.Interrupt(); }
										catch { }
									}
								}
								catch (Exception e)
								{
									DebugPrint(-2, "UDP{0} Join: {1}", port, e.Message);
								}
							}

							Socket res = null;
							truePort = 0;
							try
							{
								res = SocketUtils.CreateUdp(port);
								// With port 0 the system picks the port; truePort records the port
								// actually bound.
								truePort = (ushort)((IPEndPoint)res.LocalEndPoint).Port;
							}
							catch (Exception e)
							{
								if (erfreq == false)
								{
									erfreq = true;
									DebugPrint(-3, "UDP{0} inaccessible: {1}", port, e.Message);
								}
								Thread.Sleep(1000);
								continue;
							}
							lock (this)
							{
								if (IsDisposed) return;
								sock = res; erfreq = false;
								DebugPrint(2, "UDP{0} opened", truePort);
								rxT = new Thread(RxLoop);
								rxT.Name = Invariant("UDP{0} RX", truePort);
								rxT.IsBackground = true;
								rxT.Start(sock);
								NotifyOn();
							}
						}

						if (sock == null) continue;
						var pkt = Pop(3000);
						if (sock == null) continue;
						if (pkt != null) DoSend(pkt);
					}
					catch (Exception e)
					{
						if (IsDisposed) return;
						if (sock == null) continue;
						DebugPrint(-2, "UDP{0} TXE {1}", port, e.Message);
						CloseSocket();
						Thread.Sleep(1000);
					}
				}
				if (rxT != null)
				{
					try
					{
						if (rxT.Join(2000)) rxT = null;
						else
						{
							DebugPrint(-2, "UDP{0} RX still running!", port);
							try { rxT.Abort(); rxT.Interrupt(); }
							catch { }
						}
					}
					catch (Exception e)
					{
						DebugPrint(-2, "UDP{0} Join: {1}", port, e.Message);
					}
				}
			}

			protected void RxLoop(object socket)
			{
				var sock = (Socket)socket;
				try
				{
					while (!IsDisposed && this.sock == sock)
					{
						try
						{
							EndPoint ep = Any;
							// Each datagram is parsed on its own. The sender endpoint is stored
							// for the packet's device, so that replies can be addressed.
							int len = sock.ReceiveFrom(buf, ref ep);

							byte[] raw = new byte[len];
							ARR.copy(buf, 0, raw, 0, len);
							var pkt = Parse(raw);
							if (pkt == null) continue;
							SetAddressOf(pkt, ep);
							Handle(pkt);
						}
						catch (Exception e)
						{
							if (IsDisposed || this.sock != sock) return;
							DebugPrint(-2, "UDP{0} RXE: {1}", port, e.Message);
							CloseSocket();
							return;
						}
					}
				}
				finally
				{
					try { sock.Close(); }
					catch { }
				}
			}
		}
		/// <summary>
		/// Datagram.
		/// </summary>
		protected class UdpQueue : UdpQueueBase
		{
			public UdpQueue(Link link, ushort port) : base(link, port) { }

			protected override void SetAddressOf(Packet rx, EndPoint ep)
			{
				lock (eps)
				{
					EndPoint was;
					eps.TryGetValue(rx.devid, out was);
					// The latest sender endpoint is always stored. AddressChanged is raised only
					// for a new device or a changed endpoint.
					eps[rx.devid] = ep;
					if (was == null || was.Equals(ep) == false)
					{
						DebugPrint(2, "UDP{0}: {1:D8} now on {2}", port, rx.devid, ep);
						NotifyAddr(rx);
					}
				}
			}

			public override object GetAddressOf(uint devid)
			{
				lock (eps)
				{
					EndPoint ep;
					eps.TryGetValue(devid, out ep);
					return ep;
				}
			}

			protected readonly Dictionary<uint, EndPoint> eps = new Dictionary<uint, EndPoint>();
		}
		/// <summary>
		/// TCP socket session.
		/// </summary>
		protected class TcpQueue : IpQueue
		{
			/// <summary>
			/// When set, keep-alive packets are sent.
			/// </summary>
			public bool AutoKeep = true;

			#region Implementation

			protected internal static readonly byte[] KEEP = ComQueue.KEEP;
			protected IPEndPoint addr;

			public override object GetAddressOf(uint devid) => addr;

			public TcpQueue(Link link, ushort port, IPEndPoint addr) : base(link, 8192)
			{
				this.port = port;
				this.addr = addr;
				var tx = new Thread(TxLoop);
				tx.Name = Invariant("TCP{0}:{1} TX", port, addr);
				tx.IsBackground = true;
				tx.Start();
			}

			protected bool CloseSocket()
			{
				lock (this)
				{
					if (sock != null)
					{
						DebugPrint(2, "TCP{0}:{1} closed", port, addr);
						try { sock.Close(); }
						catch (Exception e) { DebugPrint(-1, "TCP{0}:{1} close: {2}", port, addr, e.Message); }
						sock = null;
						State = StateCode.Closed;
						NotifyOff();
						return true;
					}
				}
				return false;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing) this.CloseSocket();
				base.Dispose(disposing);
			}

			protected void TxLoop()
			{
				var erfreq = false;
				while (IsDisposed == false)
				{
					try
					{
						if (sock == null)
						{
							Clear();
							if (rxT != null)
							{
								try
								{
									if (rxT.Join(2000)) rxT = null;
									else
									{
										DebugPrint(-2, "TCP{0}:{1} RX still running!", port, addr);
										try { rxT.Abort(); rxT.Interrupt(); }
										catch { }
									}
								}
								catch (Exception e)
								{
									DebugPrint(-2, "TCP{0}:{1} Join: {2}", port, addr, e.Message);
								}
								// The pause happens only on reconnect, so a failed connection is
								// not retried immediately.
								Thread.Sleep(1000);
							}

							Socket s = null;
							try
							{
								s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
								if (port != 0)
									s.Bind(new IPEndPoint(IPAddress.Any, port));
								s.Connect(addr);
								if (s.Connected == false)
									Throw.IO("Could not connect to {0}", addr);
								s.NoDelay = true;
							}
							catch (Exception e)
							{
								s?.Close();
								if (erfreq == false)
								{
									erfreq = true;
									DebugPrint(-3, "TCP{0}:{1} inaccessible: {2}", port, addr, e.Message);
									State = StateCode.NoConnection;
								}
								Thread.Sleep(1000);
								continue;
							}
							lock (this)
							{
								if (IsDisposed) return;
								sock = s; erfreq = false;
								DebugPrint(2, "TCP{0}:{1} opened", port, addr);
								rxT = new Thread(RxLoop);
								rxT.Name = Invariant("TCP{0}:{1} RX", port, addr);
								rxT.IsBackground = true;
								rxT.Start(sock);
								NotifyOn();
								State = StateCode.Connected;
							}
							if (AutoKeep)
								sock.Send(KEEP);
						}

						var pkt = Pop(3000);
						if (sock == null) continue;
						if (pkt == null)
						{
							if (AutoKeep) sock.Send(KEEP);
						}
						else
						{
							var raw = pkt.raw;
							sock.Send(raw);
							if (pkt is TxtPacket)
							{
								var tp = (TxtPacket)pkt;
								if (tp.nlAfter && raw.Length > 0 && raw[raw.Length - 1] != '\r' && raw[raw.Length - 1] != '\n')
									sock.Send(Link.ComQueue.LINE);
							}
						}
					}
					catch (Exception e)
					{
						if (IsDisposed) return;
						if (sock == null) continue;
						DebugPrint(-2, "TCP{0} TXE {1}", port, e.Message);
						CloseSocket();
						Thread.Sleep(1000);
					}
				}
				if (rxT != null)
				{
					try
					{
						if (rxT.Join(2000)) rxT = null;
						else
						{
							DebugPrint(-2, "TCP{0}:{1} RX still running!", port, addr);
							try { rxT.Abort(); rxT.Interrupt(); }
							catch { }
						}
					}
					catch (Exception e)
					{
						DebugPrint(-2, "TCP{0}:{1} Join: {2}", port, addr, e.Message);
					}
				}
			}

			protected void RxLoop(object socket)
			{
				var sock = (Socket)socket;
				try
				{
					Packet pkt = null;
					uint id = 0;
					byte[] raw;
					int i = 0, j = 0, z, card = 0;
					bool nlb = false;
					while (!IsDisposed && this.sock == sock)
					{
						try
						{
							// A return of 0 bytes means the peer closed the connection; it is
							// turned into an exception so the socket is closed and reopened.
							j = i + sock.Receive(buf, i, buf.Length - i, SocketFlags.Partial);
							if (j <= i)
								Throw.EndOfStream();
							while (i < j)
							{
								if (IsDisposed || this.sock != sock) return;
								if (card == 2) card = 0;
								if (card <= 1)
								{
									do
									{
										if (buf[i] == 0x05) { card = 3; break; }
										if (buf[i] == 0xB5) { card = 4; break; }
										if ((card == 0) != (buf[i] == 13 || buf[i] == 10 || buf[i] == 0))
										{
											if (card == 0) card = 1;
											else { card = 2; break; }
										}
									} while (++i < j);
									if (card <= 1 || i <= 0) continue;

									var nla = false;
									var q = i;
									if (card > 2) q--;
									for (; q >= 0 && (buf[q] == 13 || buf[q] == 10 || buf[q] == 0); q--)
										if (buf[q] != 0) nla = true;
									for (z = 0; z <= q && (buf[z] == 13 || buf[z] == 10 || buf[z] == 0); z++)
										if (buf[z] != 0) nlb = true;
									if (z <= q)
									{
										raw = new byte[++q - z];
										Array.Copy(buf, z, raw, 0, q - z);
										try
										{
											pkt = new TxtPacket(Link, raw) { devid = id, nlAfter = nla, nlBefore = nlb };
										}
										catch (Exception)
										{
										}
										nlb = false;
										if (pkt != null)
										{
											Handle(pkt);
											pkt = null;
										}
									}
									j -= i; Array.Copy(buf, i, buf, 0, j); i = 0;
								}
								else if (card == 3)
								{
									for (; i < j; i++)
									{
										if (i == 1 && buf[1] != 128 && buf[1] != 160 && buf[1] != 192)
										{
											card = 1;
											break;
										}
										if (buf[i] == 0x0A)
										{
											raw = new byte[++i];
											Array.Copy(buf, raw, i);
											if (i < j) Array.Copy(buf, i, buf, 0, j - i);
											j -= i; i = 0;
											pkt = Parse(raw);
											if (pkt != null)
											{
												id = pkt.devid;
												// The first parsed binary packet confirms a device
												// on the other end.
												State = StateCode.UnitConnected;
												Handle(pkt);
												pkt = null;
											}
											card = 0;
											break;
										}
									}
								}
								else
								{
									i = j;
									if (j > 1)
									{
										if (buf[1] != 0x62) card = 1;
										else if (j >= 8)
										{
											var siz = 8 + (buf[4] | buf[5] << 8);
											if (j >= siz)
											{
												raw = new byte[i = siz];
												Array.Copy(buf, raw, i);
												if (i < j) Array.Copy(buf, i, buf, 0, j - i);
												j -= i; i = 0;
												try { pkt = new UbxPacket(Link, raw) { devid = id }; }
												catch { }
												if (pkt != null)
												{
													Handle(pkt);
													pkt = null;
												}
												card = 0;
											}
										}
									}
								}
							}
						}
						catch (Exception e)
						{
							if (IsDisposed || this.sock != sock) return;
							DebugPrint(-2, "TCP{0}:{1} RXE: {2}", port, addr, e.Message);
							CloseSocket();
							return;
						}
					}
				}
				finally
				{
					try { sock.Close(); }
					catch { }
				}
			}
			#endregion
		}
		/// <summary>
		/// A TCP socket session carrying multiple UDP sessions.
		/// </summary>
		protected class TunnelQueue : IpQueue
		{
			/// <summary>
			/// Read by the TX loop on each idle wake-up, so changes take effect while connected.
			/// </summary>
			public bool AutoKeep = true;

			protected readonly Dictionary<uint, EndPoint> eps = new Dictionary<uint, EndPoint>();
			protected IPEndPoint addr;
			protected byte[] id;
			protected AES aes;
			protected uint[] units;
			protected bool[] uopen;
			protected string conncmd;
			protected int echoCnt;

			public TunnelQueue(Link link, ushort port, IPEndPoint addr, Key128 id, Key128 key)
				: this(link, port, addr, id, new AES(key), null, null) { }

			public TunnelQueue(Link link, ushort port, IPEndPoint addr, Key128 id, AES aes)
				: this(link, port, addr, id, aes, null, null) { }

			public TunnelQueue(Link link, ushort port, IPEndPoint addr, Key128 id, Key128 key, uint[] units)
				: this(link, port, addr, id, new AES(key), units, null) { }

			public TunnelQueue(Link link, ushort port, IPEndPoint addr, Key128 id, AES aes, uint[] units)
				: this(link, port, addr, id, aes, units, null) { }

			public TunnelQueue(Link link, ushort port, IPEndPoint addr, Key128 id, Key128 key, uint[] units, string conncmd)
				: this(link, port, addr, id, new AES(key), units, conncmd) { }

			public TunnelQueue(Link link, ushort port, IPEndPoint addr, Key128 id, AES aes, uint[] units, string conncmd)
				: base(link, 8192)
			{
				this.port = port;
				this.addr = addr;
				this.id = id.ToByteArray();
				this.aes = aes;
				// An empty unit list is stored as null, which selects UDP mode.
				this.units = (units != null && units.Length == 0) ? null : units;
				this.conncmd = conncmd;

				new Thread(TxLoop) { Name = "TUNNEL TX", IsBackground = true }.Start();
			}

			protected bool CloseSocket(bool signalState = true)
			{
				lock (this)
				{
					if (sock != null)
					{
						DebugPrint(2, "TUNNEL closed", port, addr);
						try { sock.Close(); }
						catch (Exception e) { DebugPrint(-1, "TUNNEL close: {0}", e.Message); }
						sock = null;
						if (signalState) State = StateCode.Closed;
						NotifyOff();
						return true;
					}
				}
				return false;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing) CloseSocket(true);
				base.Dispose(disposing);
			}

			public override object GetAddressOf(uint devid)
			{
				lock (eps)
				{
					EndPoint ep;
					eps.TryGetValue(devid, out ep);
					return ep;
				}
			}

			protected void SetAddressOf(Packet rx, EndPoint ep)
			{
				lock (eps)
				{
					EndPoint was;
					eps.TryGetValue(rx.devid, out was);
					eps[rx.devid] = ep;
					if (was == null || was.Equals(ep) == false)
					{
						DebugPrint(2, "TUNNEL: {0:D8} now on {1}", rx.devid, ep);
						NotifyAddr(rx);
					}
				}
			}

			protected virtual Socket CreateSocket()
			{
				var sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				try
				{
					if (port != 0)
						sock.Bind(new IPEndPoint(IPAddress.Any, port));
					// The timeout bounds the handshake reads so a silent server does not hang the TX
					// thread.
					sock.ReceiveTimeout = 15000; // no need for KEEP; tunnel itself does
					sock.Connect(addr);
					if (sock.Connected == false)
						Throw.IO("Could not connect to {0}", addr);
				}
				catch
				{
					sock.Close();
					throw;
				}
				return sock;
			}

			protected const byte TUNNEL_CLOSE = 0, TUNNEL_OK = 1, TUNNEL_UDP = 2, TUNNEL_NACK = 249, TUNNEL_INFO = 248,
				LVL_OPEN = 10, LVL_CLOSE = 11, LVL_DATA = 12, ECHO_REQ = 14, ECHO_ACK = 15;


			protected void TxLoop()
			{
				byte[] concmd = null;
				if (!string.IsNullOrEmpty(conncmd))
				{
					// The connect command is encoded once as a text payload: the service byte
					// followed by the encoded text.
					concmd = new byte[Payload.Encoding.GetByteCount(conncmd) + 1];
					concmd[0] = (byte)SERVICE.txt;
					Payload.Encoding.GetBytes(conncmd, 0, conncmd.Length, concmd, 1);
				}

				bool erfreq = false;
				// penalty grows with each authentication refusal and lengthens the wait before the
				// next attempt.
				int penalty = 0;
				while (IsDisposed == false)
				{
					try
					{
						Clear();
						if (rxT != null)
						{
							try
							{
								if (rxT.Join(2000)) rxT = null;
								else
								{
									DebugPrint(-2, "TUNNEL RX still running!");
									try { rxT.Abort(); rxT.Interrupt(); }
									catch { }
								}
							}
							catch (Exception e)
							{
								DebugPrint(-2, "TUNNEL Join: {0}", e.Message);
							}
							Thread.Sleep(1000);
						}

						Socket s = null;
						try { s = CreateSocket(); }
						catch (Exception e)
						{
							if (erfreq == false)
							{
								erfreq = true;
								DebugPrint(-3, "TUNNEL inaccessible: {0}", e.Message);
								State = StateCode.NoConnection;
							}
							if (s != null) { try { s.Close(); } catch { } s = null; }
							Thread.Sleep(1000);
							continue;
						}
						lock (this)
						{
							if (IsDisposed) return;
							sock = s; erfreq = false;
							DebugPrint(2, "TUNNEL opened");
							NotifyOn();
							State = StateCode.Connected;
						}
						using (var str = new NetworkStream(sock))
						{
							// Handshake: send the 16-byte ID, read a 16-byte challenge, and return
							// it after passing it through aes.eblk. Then read the session key and
							// two IVs, each also passed through aes.eblk, and build the encrypted
							// stream from them.
							str.Write(id, 0, 16);
							var tmp = new byte[16];
							var k = new byte[16];
							// A wrong key can be refused only after the challenge came back, so the
							// answer and the session key read count as authentication too.
							try { ARR.ReadAll(str, tmp, 0, 16); aes.eblk(tmp); str.Write(tmp, 0, 16); ARR.ReadAll(str, k, 0, 16); }
							catch (EndOfStreamException)
							{
								// When the server closes the connection during authentication, the
								// state becomes UserDenied. Each repeat waits longer: penalty 1
								// sleeps 5 s, penalty 2 sleeps 6 s, and so on. The sleep checks
								// disposal every second, and penalty is never reset while the loop
								// runs.
								if (IsDisposed) return;
								State = StateCode.UserDenied;
								if (sock == null) continue;
								DebugPrint(-2, "TUNNEL TXE: Closed during authentication");
								CloseSocket(false);
								str.Dispose();
								penalty++;
								for (int i = -4; i < penalty; i++)
									if (IsDisposed) return;
									else Thread.Sleep(1000);
								continue;
							}
							aes.eblk(k);
							var iv1 = new byte[16];
							ARR.ReadAll(str, iv1, 0, 16);
							aes.eblk(iv1);
							var iv2 = new byte[16];
							ARR.ReadAll(str, iv2, 0, 16);
							aes.eblk(iv2);
							using (var tun = new AesStream(str, new AES(k), iv2, iv1, true))
							{
								var ver = new byte[16];
								ARR.ReadAll(tun, ver, 0, 16);
								bool same = true;
								for (int i = 0; i < 16; i++)
									same &= id[i] == ver[i];
								if (same == false)
									Throw.IO("Server did not proove itself");
								tun.Write(id, 0, 16);
								if (ARR.rd(tun) != 1)
									Throw.IO("Authorisation failed");

								DebugPrint(3, "TUNNEL connected");

								// The 15 s receive timeout from CreateSocket covers only the
								// handshake. After this the receive thread may block without
								// limit, because the tunnel exchanges echoes itself.
								s.ReceiveTimeout = 0;

								rxT = new Thread(RxLoop) { Name = "TUNNEL RX", IsBackground = true };
								// The receive thread starts only after authentication, so it never
								// competes with the handshake reads on the same stream.
								rxT.Start(new Pair<Socket, AesStream>(sock, tun));
								if (units != null)
								{
									// With configured units, each unit is requested with LVL_OPEN.
									// Without units, the tunnel carries UDP datagrams addressed by
									// endpoint.
									foreach (var un in units)
										ARR.b(tun, LVL_OPEN).U(un);
									tun.Flush();
								}
								while (IsDisposed == false)
								{
									var pkt = Pop(3000);
									// A null sock means the receive thread closed the connection.
									// Leaving this loop disposes the streams, and the outer loop
									// reconnects.
									if (sock == null) break; // Reconnect
									if (pkt == null)
									{
										// Echo requests counted by the receive thread are answered
										// here, one ECHO_ACK per idle wake-up, so only this thread
										// writes to the stream.
										if (echoCnt > 0)
										{
											ARR.b(tun, ECHO_ACK).Flush();
											Interlocked.Decrement(ref echoCnt);
										}
										else if (units == null || uopen == null || (!AutoKeep && concmd == null))
										{
											// Keeps connection.
											ARR.b(tun, ECHO_REQ).Flush();
										}
										else if (AutoKeep || concmd != null)
										{
											// Keep-alives and the connect command go only to units
											// the server has reported open.
											for (int i = 0; i < units.Length; i++)
											{
												var uid = units[i];
												if (uopen[i])
												{
													if (concmd != null)
														ARR.b(tun, LVL_DATA).U(uid).W((ushort)concmd.Length).Write(concmd);
													if (AutoKeep)
														ARR.b(tun, LVL_DATA).U(uid).W((ushort)1).b((IConvertible)SERVICE.version);
												}
											}
											tun.Flush();
										}
									}
									else if (units == null)
									{
										// In UDP mode a packet is sent only if a source endpoint
										// for its device was learned earlier. Otherwise it is
										// silently discarded.
										var ae = (IPEndPoint)GetAddressOf(pkt.devid);
										if (ae != null)
										{
											var port = (ushort)ae.Port;
											var addr = ae.Address.GetAddressBytes();
											// TUNNEL_UDP frame: command, address length + 2,
											// address bytes, then big-endian port, big-endian
											// payload length and the payload.
											ARR.b(ARR.b(tun, TUNNEL_UDP), addr.Length + 2).Write(addr);
											ARR.bigw(ARR.bigw(tun, port), pkt.raw.Length).Write(pkt.raw);
											tun.Flush();
										}
									}
									else
									{
										// LVL_DATA frame: command, big-endian device ID,
										// big-endian payload length, payload.
										ARR.b(tun, LVL_DATA).bigu(pkt.DeviceId);
										ARR.bigw(tun, pkt.raw.Length).Write(pkt.raw);
										tun.Flush();
									}
								}
							}
						}
					}
					catch (Exception e)
					{
						if (IsDisposed) return;
						if (sock == null) continue;
						DebugPrint(-2, "TUNNEL TXE: " + e.Message);
						CloseSocket(true);
						Thread.Sleep(1000);
					}
				}
				if (rxT != null)
				{
					try
					{
						if (rxT.Join(2000)) rxT = null;
						else
						{
							DebugPrint(-2, "TUNNEL RX still running!");
							try { rxT.Abort(); rxT.Interrupt(); }
							catch { }
						}
					}
					catch (Exception e)
					{
						DebugPrint(-2, "TUNNEL Join: " + e.Message);
					}
				}
			}

			protected override Packet Parse(byte[] raw)
				=> Parse(raw, units == null ? PROTOCOL.Packet : PROTOCOL.Tunnel);

			protected void RxLoop(object arg)
			{
				var tmp = ((Pair<Socket, AesStream>)arg);
				var sock = tmp.a;
				var str = tmp.b;
				try
				{
					for (; ; )
					{
						if (IsDisposed || this.sock != sock) return;
						try
						{
							var command = ARR.rd(str);
							if (command == ECHO_ACK)
							{
							}
							else if (command == ECHO_REQ)
							{
								// The answer is sent by the TX thread. The null push wakes its
								// Pop, so the ECHO_ACK is written without waiting for the 3 s
								// timeout.
								Interlocked.Increment(ref echoCnt);
								Push(null);
							}
							else if (command == TUNNEL_NACK || command == TUNNEL_INFO)
							{
								var dom = ARR.rd(str);
								var sub = ARR.rd(str);
								var code = ARR.rd(str);
								var siz = ARR.bigw(str);
								// NACK/INFO layout: domain, subdomain and code bytes, then a
								// big-endian data length and the data. For LVL_OPEN with at least
								// 4 data bytes, the first 4 bytes are the device ID the state
								// change refers to.
								if (siz == 0)
									DebugPrint(-1, "TUNNEL {3}: {0:X2}.{1:X2}: {2}", dom, sub, code, command == TUNNEL_NACK ? "NACK" : "INFO");
								else
								{
									var dat = new byte[siz];
									ARR.ReadAll(str, dat, 0, siz);
									DebugPrint(-1, "TUNNEL {3}: {0:X2}.{1:X2}: {2} {4}", dom, sub, code, command == TUNNEL_NACK ? "NACK" : "INFO", ARR.hex(dat));
									if (dom == LVL_OPEN && siz >= 4)
									{
										switch (code)
										{
										case 0x01: NotifyState(new StateArgs(StateCode.UnitDenied, dat.bigu(0))); break;
										case 0x02: NotifyState(new StateArgs(StateCode.TooManyConnections, dat.bigu(0))); break;
										case 0x03: NotifyState(new StateArgs(StateCode.CallReqNotSent, dat.bigu(0))); break;
										default: break;
										}
									}
								}
							}
							else if (units == null)
							{
								if (command != TUNNEL_UDP) Throw.IO("Unexpected command: {0:X2}", command);
								var addlen = ARR.rd(str);
								// The length byte counts the address plus the 2-byte port that
								// follows it.
								var addr = new byte[addlen - 2];
								ARR.ReadAll(str, addr, 0, addlen - 2);
								var port = ARR.bigw(str);
								var len = ARR.bigw(str);
								var raw = new byte[len];
								ARR.ReadAll(str, raw, 0, len);
								var ep = new IPEndPoint(new IPAddress(addr), port);

								var pkt = Parse(raw, 0);
								if (pkt == null) continue;
								SetAddressOf(pkt, ep);
								Handle(pkt);
							}
							else
							{
								// In unit mode, UDP frames are read past and discarded so that the
								// stream stays in step.
								if (command == TUNNEL_UDP)
								{
									var addlen = ARR.rd(str);
									ARR.skip(str, (int)addlen);
									ARR.skip(str, (int)ARR.bigw(str));
									DebugPrint(-2, "TUNNEL UDP: unexpected when connecting to ID");
									continue;
								}
								if (command == LVL_OPEN || command == LVL_CLOSE)
								{
									var dat = ARR.bigu(str);
									if (command == LVL_OPEN)
									{
										if (uopen == null)
											uopen = new bool[units.Length];
										for (int i = 0; i < units.Length; i++)
										{
											if (units[i] != dat) continue;
											uopen[i] = true;
											if (!string.IsNullOrEmpty(conncmd))
												Push(new Packet(Link, dat, new TextLoad(conncmd)));
											if (AutoKeep)
												Push(new Packet(Link, dat, SERVICE.version));
											NotifyState(new StateArgs(StateCode.UnitConnected, dat));
										}
									}
								}
								else if (command == LVL_DATA)
								{
									var dev = ARR.bigu(str);
									var len = ARR.bigw(str);
									// The received payload is rebuilt with a 4-byte big-endian
									// device ID in front, as the Tunnel protocol parser expects.
									var raw = new byte[len + 4];
									ARR.ReadAll(str, raw, 4, len);
									ARR.bigu(raw, 0, dev);

									var pkt = Parse(raw);
									if (pkt == null) continue;
									Handle(pkt);
								}
								else Throw.IO("Unexpected command: {0:X2}", command);
							}
						}
						catch (Exception e)
						{
							// Any read or format error closes the connection; the TX loop then
							// reconnects. Errors after disposal, or for an older socket, end the
							// thread quietly.
							if (IsDisposed || this.sock != sock) return;
							DebugPrint(-1, "TUNNEL RXE: [{0}, {1}] {2}", e.GetType().Name, (object)(e as SocketException)?.SocketErrorCode ?? "-", e.GetLongMessage());
							CloseSocket();
							return;
						}
					}
				}
				finally
				{
					try { sock.Close(); }
					catch { }
				}
			}
		}

		/// <summary>
		/// <see langword="true"/> if packets are sent with <see cref="Payload.Access"/>
		/// of the reciver device in order for users to understand when the address following
		/// travels around their medias.
		/// </summary>
		/// <remarks>
		/// The translation is performed in <see cref="Link"/> class, method <see cref="Handle"/>.
		/// </remarks>
		public bool AutoAccess { get; set; }

		/// <summary>
		/// <see langword="true"/> if incomming echo requests are silently responsed with echo acknowledgements.
		/// When this is not set, echo requests will be IDed rx events and manual ACKs will have to be sent.
		/// </summary>
		/// <remarks>
		/// The translation is performed in <see cref="Link"/> class, method <see cref="Handle"/>.
		/// </remarks>
		public bool AutoEcho { get; set; }

		protected const uint fAutoEcho = 1, fAutoAccess = 2;
		protected readonly Dictionary<uint, Flags32> auto = new Dictionary<uint,Flags32>();

		/// <summary>
		/// The port number to be used to listen or own.
		/// Ignored after open.
		/// </summary>
		public ushort LocalPort { get { return port; } set { port = value; } }

		/// <summary>
		/// The name that can be appear in LogForm.
		/// </summary>
		public virtual string Name { get { return name ?? ToString(); } set { name = value; NameChanged?.Invoke(this, EventArgs.Empty); } }
		public event EventHandler NameChanged;

		/// <summary>
		/// The name that can be appear in LogForm.
		/// </summary>
		/// <remarks>
		/// This name will be recycled outliving this class.
		/// </remarks>
		public override string ToString() { return GetType().Name + LocalPort.ToString(); }

		/// <summary>
		/// Occurs when received packet contains source address.
		/// </summary>
		public Packet.Event AddressChanged;
		/// <summary>
		/// Occurs when the state of <see cref="Link"/> changes.
		/// </summary>
		public EventHandler<StateArgs> StateChanged;

		#region Implementation
		/// <summary>
		/// Handler ID for rx handler.
		/// </summary>
		public const uint GenericRx = 0u;
		/// <summary>
		/// Handler ID for tx handler.
		/// </summary>
		public const uint GenericTx = 0xFFFFFFFFu;
		/// <summary>
		/// Handler ID for drop handler.
		/// </summary>
		public const uint GenericDrop = 0xFFFFFFFEu;
		/// <summary>
		/// Handler ID for error handler.
		/// </summary>
		public const uint GenericErr = 0xFFFFFFFDu;
		/// <summary>
		/// Rx(<see cref="GenericRx"/>) event.
		/// </summary>
		public event Packet.Event Rx { add { AddHandler(GenericRx, value); } remove { RemoveHandler(GenericRx, value); } }
		/// <summary>
		/// Tx(<see cref="GenericTx"/>) event.
		/// </summary>
		public event Packet.Event Tx { add { AddHandler(GenericTx, value); } remove { RemoveHandler(GenericTx, value); } }
		/// <summary>
		/// Drop(<see cref="GenericDrop"/>) event.
		/// </summary>
		public event Packet.Event Drop { add { AddHandler(GenericDrop, value); } remove { RemoveHandler(GenericDrop, value); } }
		/// <summary>
		/// Error(<see cref="GenericErr"/>) event.
		/// </summary>
		public event Packet.Event Err { add { AddHandler(GenericErr, value); } remove { RemoveHandler(GenericErr, value); } }

		/// <summary>
		/// Adds an event handler with specified <see cref="Packet.devid"/>.
		/// </summary>
		public void AddHandler(uint devid, Packet.Event e)
		{
			lock (evts)
			{
				Packet.Event old;
				evts.TryGetValue(devid, out old);
				// The new handler is placed before the existing ones in the invocation list.
				evts[devid] = (Packet.Event)Delegate.Combine(e, old);
			}
		}

		/// <summary>
		/// Removes an event handler with specified <see cref="Packet.devid"/>.
		/// </summary>
		public void RemoveHandler(uint devid, Packet.Event e)
		{
			lock (evts)
			{
				Packet.Event old;
				evts.TryGetValue(devid, out old);
				// If e is the whole registration for this ID, the key is removed instead of
				// storing a null delegate.
				if (old == e)
					evts.Remove(devid);
				else
					evts[devid] = (Packet.Event)Delegate.Remove(old, e);
			}
		}

		/// <summary>
		/// Removes the event handler with specified <see cref="Packet.devid"/> and adds one with another device id.
		/// </summary>
		public void UpdateHandler(uint from, uint to, Packet.Event e)
		{
			lock (evts)
			{
				Packet.Event old;
				evts.TryGetValue(from, out old);
				if (old == e)
					evts.Remove(from);
				else evts[from] = (Packet.Event)Delegate.Remove(old, e);
				evts.TryGetValue(to, out old);
				evts[to] = (Packet.Event)Delegate.Combine(e, old);
			}
		}

		/// <summary>
		/// Invokes an event handler with specified <see cref="Packet.devid"/>.
		/// </summary>
		protected void InvokeHandler(uint id, Packet pkt)
		{
			Packet.Event h;
			// The delegate is read under the lock and called outside it. A handler may therefore
			// add or remove handlers without deadlocking.
			lock (evts) { evts.TryGetValue(id, out h); }
			if (h == null) return;
			var t = h.GetInvocationList();
			foreach (Packet.Event d in t)
				try
				{
					// Handlers owned by a UI object that needs marshalling are queued with
					// BeginInvoke and not awaited. The others run on the calling thread.
					var s = d.Target as ISynchronizeInvoke;
					if (s == null || s.InvokeRequired == false)
						d(this, pkt);
					else s.BeginInvoke(d, new object[] { this, pkt });
				}
				catch (Exception e)
				{
					if (log == null) continue;
					log.Print(this, -1, "Exception in Link Handler: {0}\n" +
						"Link Type: {1}; Local Port: {2}; Handler ID: {3}\n" +
						"Target Type: {4}\nPacket: {5}\nTrace: {6}\n",
						e.GetType().FullName, GetType().FullName, LocalPort, id, d.Target?.GetType().FullName ?? "null",
						pkt.ToString(), e.GetLongMessage());
				}
		}

		/// <summary>
		/// Invokes Rx event handler of the receiving interface.
		/// </summary>
		protected void InvokeHandler(Packet pkt)
		{
			// Received packets (state > 0) go to the device handlers and then to the generic Rx
			// handlers. Device ID 0 is skipped because it equals GenericRx, which would call those
			// handlers twice. Outgoing packets go to the Tx handlers.
			if (pkt.state > 0)
			{
				if (pkt.devid > 0)
					InvokeHandler(pkt.devid, pkt);
				InvokeHandler(GenericRx, pkt);
			}
			else InvokeHandler(GenericTx, pkt);
		}

		/// <summary>
		/// Invokes Drop event handler of the receiving interface.
		/// </summary>
		protected void InvokeDropHandler(Packet pkt) => InvokeHandler(GenericDrop, pkt);
		/// <summary>
		/// Invokes Error event handler of the receiving interface.
		/// </summary>
		protected void InvokeErrHandler(Packet pkt) => InvokeHandler(GenericErr, pkt);

		void xaddr(BaseQueue q, Packet rx)
		{
			lock (evts)
			{
				// Events from a queue that is no longer current are dropped.
				if (q == txQ)
					AddressChanged.SafeInvoke(this, rx);
			}
		}

		/// <summary>
		/// Gets address of specified device. Of use for UDP connection only.
		/// </summary>
		/// <returns>Address as an <see cref="Object"/></returns>
		public virtual object GetAddressOf(uint devid)
		{
			lock (evts) { return txQ == null ? null : txQ.GetAddressOf(devid); }
		}

		/// <summary>
		/// Arguments of the <see cref="StateChanged"/> event.
		/// </summary>
		public class StateArgs : EventArgs
		{
			/// <summary>
			/// DeviceId is 0 for link-wide states.
			/// </summary>
			public StateArgs(StateCode code) => Code = code;
			public StateArgs(StateCode code, uint devid) { Code = code; DeviceId = devid; }
			public StateCode Code { get; }
			public uint DeviceId { get; }
		}

		/// <summary>
		/// None when closed; otherwise the state of the current queue.
		/// </summary>
		public StateCode State => txQ?.State ?? StateCode.None;

		public enum StateCode
		{
			None,
			Connected,
			NoConnection,
			Closed,
			UserDenied,
			UnitConnected,
			/// <summary>
			/// Negative codes refer to a single unit and are sent with its device ID in StateArgs.
			/// </summary>
			UnitDenied = -1,
			TooManyConnections = -2,
			CallReqNotSent = -3,
			CommandDenied = -4,
			FalseCondition = -5,
		}

		void notifyState(BaseQueue q, StateArgs args)
		{
			lock (evts)
			{
				if (q == txQ)
					StateChanged.SafeInvoke(this, args);
			}
		}
		#endregion

		/// <summary>
		/// Base class for stream-based communication protocols such as COM, TCP and TUNNEL.
		/// </summary>
		/// <remarks>
		/// Derived classes implement property <see cref="AutoKeep"/> which transparently
		/// sends keep-alive packets.
		/// </remarks>
		public abstract class StreamLink : Link
		{
			protected LevelSecurity origLSec, modLSec;

			public override LevelSecurity GetLevelSecurity(uint devid)
			{
				var now = lvlsecp == null ? null : lvlsecp.GetLevelSecurity(devid);
				if (now == null)
				{
					if (devid >= 7560000) return LevelSecurity.Stream;
					return LevelSecurity.GB060;
				}
				// The converted setting is cached by the provider object's reference and rebuilt
				// only when the provider returns a different object. On a stream link, a
				// Packet-type setting is served as Stream; for devices below 7560000 it is served
				// as GB060.
				if (now != origLSec)
				{
					modLSec = origLSec = now;
					if (now.Protocol != PROTOCOL.Stream && now.Protocol != PROTOCOL.GB060)
						modLSec = new LevelSecurity(now.Password, (devid < 7560000 || now.Protocol == PROTOCOL.GB060) ? PROTOCOL.GB060 : PROTOCOL.Stream);
				}
				return modLSec;
			}
		}

		/// <summary>
		/// A Link transferring packets via a serial port, optionally through a modem.
		/// </summary>
		public class Com : StreamLink
		{
			/// <summary>
			/// Initializes a new instance of <see cref="Com"/> class with default values.
			/// </summary>
			public Com() { port = 1; }

			/// <summary>
			/// Creates a <see cref="Com"/> class that transfers packets via a UART communication
			/// device such as serial port.
			/// </summary>
			/// <param name="port">The UART device.</param>
			public Com(int port) { this.port = (ushort)port; }

			/// <summary>
			/// Creates a new <see cref="Com"/> class reusing an existing opened UART port.
			/// </summary>
			public Com(ComStream com)
			{
				port = com.Port; rate = com.BaudRate;
				// The stream is already open, so the link is on from the start. No On event is
				// raised for this.
				ison = true;
				txQ = new ComQueue(this, com);
			}

			/// <summary>
			/// <see langword="true"/> if COM port communicates with a locally connected device.
			/// </summary>
			public override bool IsLocal => phone == null || phone.Length == 0;

			/// <summary>
			/// <see langword="true"/> if COM port communicates with a remote (via a modem) device.
			/// </summary>
			public override bool IsSlow => phone?.Length > 0;

			/// <summary>
			/// The COM port's (hardware) flow-control settings.
			/// </summary>
			[Default(Handshake.None)]
			public Handshake Handshake
			{
				get { return flow; }
				set { flow = value; }
			}

			/// <summary>
			/// The baud rate of the serial port.
			/// When zero, the port settings are not altered.
			/// </summary>
			[Default(0u)]
			public uint BaudRate
			{
				get { return rate; }
				set { rate = value; }
			}

			/// <summary>
			/// Phone number to dial.
			/// </summary>
			[Default("")]
			public string PhoneNumber
			{
				get { return phone; }
				set { phone = value; }
			}


			[Default(false)]
			public bool AcceptCall { get; set; }

			/// <summary>
			/// Setting to <see langword="true"/> allows searching <see cref="Link.LocalPort"/> from the specified one
			/// upto the existing ports until one becomes opened.
			/// </summary>
			public bool AutoSearch
			{
				get { return autoSearch; }
				set
				{
					autoSearch = value;
					if (IsOpen == false) return;
					lock (evts)
					{
						if (txQ is ComQueue)
							((ComQueue)txQ).AutoSearch = autoSearch;
					}
				}
			}

			/// <summary>
			/// This selects the <see cref="ComQueue.AutoKeep"/> mode of the queue.
			/// <para>When set, keep-alive packets are sent.</para>
			/// </summary>
			public bool AutoKeep
			{
				get { return autoKeep; }
				set
				{
					autoKeep = value;
					if (IsOpen == false) return;
					lock (evts)
					{
						if (txQ is ComQueue)
							((ComQueue)txQ).AutoKeep = autoKeep;
					}
				}
			}

			public override string ToString() { return Invariant("COM{0}", port); }

			/// <summary>
			/// Start the comm queue.
			/// </summary>
			public override void Open()
			{
				if (IsOpen) return;
				lock (evts)
				{
					if (txQ == null)
						txQ = new ComQueue(this, port, rate, flow) { AutoKeep = autoKeep, AutoSearch = autoSearch, AcceptCall = AcceptCall, phone = phone ?? "" };
				}
			}

			protected bool autoKeep = true;
			protected uint rate;
			protected bool autoSearch;
			protected Handshake flow = Handshake.RequestToSend;
			protected string phone = "";
		}

		/// <summary>
		/// A Link support for the full features of the TCP sockets.
		/// </summary>
		public class Tcp : StreamLink
		{
			protected IPEndPoint addr;

			/// <summary>
			/// The destination.
			/// </summary>
			public IPEndPoint Address { get { return addr; } set { addr = value; } }

			/// <summary>
			/// Starts the connection.
			/// </summary>
			public override void Open()
			{
				if (IsOpen) return;
				lock (evts)
				{
					if (txQ == null)
						txQ = new TcpQueue(this, port, addr) { AutoKeep = autoKeep };
				}
			}

			/// <summary>
			/// <para>When set, keep-alive packets are sent.</para>
			/// </summary>
			public bool AutoKeep
			{
				get { return autoKeep; }
				set { SetAutoKeep(value); }
			}

			protected virtual void SetAutoKeep(bool value)
			{
				autoKeep = value;
				if (IsOpen == false) return;
				lock (evts)
				{
					if (txQ is TcpQueue)
						((TcpQueue)txQ).AutoKeep = autoKeep;
				}
			}

			public override string ToString()
			{
				return Invariant(port == 0 ? "TCP:{1}" : "TCP{0}:{1}", port, addr);
			}

			protected bool autoKeep = true;
		}

		/// <summary>
		/// A socket for a single packet and offline devices.
		/// </summary>
		public class Udp : Link
		{
			public override void Open()
			{
				if (IsOpen) return;
				lock (evts)
				{
					if (txQ == null)
						txQ = new UdpQueue(this, port);
				}
			}

			public ushort TruePort => (txQ as UdpQueue)?.TruePort ?? 0;

			#region Implementation

			public override string ToString() { return Invariant("UDP{0}", (txQ as UdpQueue)?.TruePort ?? port); }

			/// <summary>
			/// <see cref="Link.Udp.Limiting"/> can automatically drop Tx
			/// request(s) when the amount of communication doesn't fit
			/// into the session billing size.
			/// When qouta is exceeded, calling <see cref="Link.Send"/>
			/// does nothing.
			/// </summary>
			/// <remarks>
			/// To make the avalable amount gradually increse, you can
			/// keep calling <see cref="Link.Send"/> with
			/// <see cref="SERVICE.ping"/>.
			/// </remarks>
			public class Limiting : Udp
			{
				/// <summary>
				/// Bytes to send per second.
				/// <para>The avalable amount increases over time.</para>
				/// <para>If never called, they are regarded transmitted.</para>
				/// </summary>
				public float FloatingFactor = 15;

				/// <summary>
				///  Limits are as follows;
				/// </summary>
				/// <seealso cref="Link.Udp.Limiting.Counters"/>
				public Counters Limits = new Counters
				{
					total = Int32.MaxValue,	// Almost unlimited
					month = 0xA00000,
					day = 0x100000,
					hour = 0x40000,
					flt = 0x40000,
				};

				public Stats this[uint devid]
				{
					get
					{
						lock (stats)
						{
							Stats s;
							// A device's stats are created on first use, with their sync time set
							// to the moment of creation.
							if (stats.TryGetValue(devid, out s) == false)
							{
								s = new Stats();
								s.sync = DateTime.UtcNow;
								stats[devid] = s;
							}
							return s;
						}
					}
				}

				protected override Packet Parse(byte[] raw, PROTOCOL hint)
				{
					var p = base.Parse(raw, hint);
					if (p != null)
						this[p.devid].AddRx(raw.Length);
					return p;
				}

				public override void Send(Packet pkt)
				{
					var s = this[pkt.devid];
					// Pings are never blocked. The counters are brought up to date only when the
					// limit appears exceeded, and the packet is dropped silently if it still is.
					if (pkt.service != SERVICE.ping && s.sum.Under(Limits) == false)
					{
						s.Sync(FloatingFactor);
						if (s.sum.Under(Limits) == false) return;
					}
					// The counters are charged before the base Send, so they also count packets
					// that the base Send then drops as NotSent.
					s.AddTx(pkt.raw.Length);
					base.Send(pkt);
				}

				public struct Counters
				{
					public DateTime time;
					public Int32 total;
					public Int32 month;
					public Int32 week;
					public Int32 day;
					public Int32 hour;
					public Int32 flt;

					public void Add(Int32 amount)
					{
						total += amount;
						month += amount;
						week += amount;
						day += amount;
						hour += amount;
						flt += amount;
					}

					public void Sync(DateTime sync, DateTime now, float ff)
					{
						var ts = now - sync;
						// flt decays by ff bytes per second of elapsed time and never goes below
						// 0. For example, 10 s at 15 gives 150 less.
						flt = Math.Max(flt - (int)(ts.TotalSeconds * ff), 0);
						var fi = DateTimeFormatInfo.CurrentInfo;
						var cal = fi.Calendar;
						if (cal.GetWeekOfYear(sync, fi.CalendarWeekRule, fi.FirstDayOfWeek) !=
							cal.GetWeekOfYear(now, fi.CalendarWeekRule, fi.FirstDayOfWeek))
							week = 0;
						// Counters are reset only when their calendar period changes: the month
						// also resets the day, the day resets the hour, and the hour resets only
						// the hour. week is reset but not compared by Under.
						if (sync.Year == now.Year && sync.Month == now.Month)
						{
							if (sync.Day == now.Day)
							{
								if (sync.Hour == now.Hour)
									return;
							}
							else day = 0;
						}
						else { month = 0; day = 0; }
						hour = 0;
					}

					public bool Under(Counters lim)
					{
						// All compared counters must be strictly below their limits, so a single
						// exceeded window blocks sending.
						return
							total < lim.total &&
							month < lim.month && day < lim.day && hour < lim.hour &&
							flt < lim.flt;
					}
				}

				public class Stats
				{
					public DateTime sync;
					public Counters rx, tx, sum;

					public void AddRx(Int32 amount)
					{
						lock (this)
						{
							rx.Add(amount);
							sum.Add(amount);
							rx.time = sum.time = DateTime.UtcNow;
						}
					}

					public void AddTx(Int32 amount)
					{
						lock (this)
						{
							tx.Add(amount);
							sum.Add(amount);
							tx.time = sum.time = DateTime.UtcNow;
						}
					}

					public void Sync(float ff)
					{
						lock (this)
						{
							var now = DateTime.UtcNow;
							rx.Sync(sync, now, ff);
							tx.Sync(sync, now, ff);
							sum.Sync(sync, now, ff);
							sync = now;
						}
					}
				}

				protected readonly Dictionary<uint, Stats> stats = new Dictionary<uint, Stats>();
			}

			#endregion
		}

		/// <summary>
		/// A TCP with utilizing encryption, compression, bonding and checksum calition.
		/// </summary>
		public class Tunnel : Tcp
		{
			protected Key128 id, key;
			protected AES aes;

			public Key128 ID
			{
				get { return id; }
				set { id = value; }
			}

			public Key128 Key
			{
				get { return key; }
				set { key = value; aes = null; }
			}

			public AES Aes
			{
				get { return aes ?? (aes = new AES(key)); }
				// Setting Aes also updates Key, so later reads of Key match the cipher in use.
				set { key = (aes = value).Key; }
			}

			public uint[] Units
			{
				get { return units; }
				// null is stored as an empty array, so units.Length can always be read.
				set { units = value != null ? value : TYPE<uint>.EmptyArray; }
			}

			public string ConnCmd
			{
				get { return conncmd; }
				set { conncmd = value; }
			}
			protected uint[] units = TYPE<uint>.EmptyArray;
			protected string conncmd = "";

			/// <summary>
			/// <see cref="Tunnel"/> can handle only TUNNEL packets for units unless the link is not configured for connecting with the ID.
			/// </summary>
			/// <param name="devid">Device ID, used when no units are configured.</param>
			/// <returns><see cref="LevelSecurity.Tunnel"/> or <see cref="LevelSecurity.Packet"/></returns>
			/// <seealso cref="ILevelSecurityProvider.GetLevelSecurity(uint)"/>
			public override LevelSecurity GetLevelSecurity(uint devid)
			{
				// With units configured, every device uses the Tunnel setting regardless of the
				// provider.
				if (units.Length != 0) return LevelSecurity.Tunnel;
				if (lvlsecp == null)
				{
					if (devid >= 7560000) return LevelSecurity.Packet;
					return LevelSecurity.GB060;
				}
				return lvlsecp.GetLevelSecurity(devid);
			}

			public override void Open()
			{
				if (IsOpen) return;
				lock (evts)
				{
					if (txQ == null)
						txQ = new TunnelQueue(this, port, addr, id, Aes, units, conncmd) { AutoKeep = autoKeep };
				}
			}

			protected override void SetAutoKeep(bool value)
			{
				autoKeep = value;
				if (IsOpen == false) return;
				lock (evts)
				{
					var tq = txQ as TunnelQueue;
					if (tq != null) tq.AutoKeep = autoKeep;
				}
			}

			public override string ToString() => "TUNNEL";
		}

		/// <summary>
		/// A virtual connection with most features of all functional <see cref="Link"/>s implemented and can be optionally
		/// closed without removal.
		/// </summary>
		public class Hybrid : Com
		{
			protected IPEndPoint addr;
			/// <summary>
			/// The destination.
			/// </summary>
			public IPEndPoint Address { get { return addr; } set { addr = value; } }

			protected string tunnel = "";
			protected Key128 id, key;
			protected AES aes;
			protected uint[] units = TYPE<uint>.EmptyArray;
			protected string conncmd = "";

			/// <summary>
			/// Only ports below 100 without a TCP address, tunnel or phone number count as local.
			/// </summary>
			public override bool IsLocal
				=> port < 100 && addr == null && string.IsNullOrEmpty(tunnel) && string.IsNullOrEmpty(phone);

			public override bool IsSlow
				=> port < 100 && addr == null && string.IsNullOrEmpty(tunnel) && (AcceptCall || !string.IsNullOrEmpty(phone));

			/// <summary>
			/// If set, dials the phone number.
			/// </summary>
			public new string PhoneNumber { get { return phone; } set { phone = value ?? ""; } }
			/// <summary>
			/// If set, tunnels via the specified address.
			/// </summary>
			public string Tunnel { get { return tunnel; } set { tunnel = value ?? ""; } }

			public Key128 ID { get { return id; } set { id = value; } }

			public Key128 Key { get { return key; } set { key = value; aes = null; } }

			public AES Aes { get { return aes ?? (aes = new AES(key)); } set { key = (aes = value).Key; } }

			public uint[] Units { get { return units; } set { units = value != null ? value : TYPE<uint>.EmptyArray; } }

			public string ConnCmd { get { return conncmd; } set { conncmd = value; } }

			public override void Open()
			{
				if (IsOpen) return;
				lock (evts)
				{
					// Queue selection order: a tunnel name first, then a TCP address, then a port
					// of 100 or more for UDP, and otherwise a serial port.
					if (txQ == null)
						txQ = tunnel != ""
							? (BaseQueue)new TunnelQueue(this, port, Solvario.IPEndPointConverter.Resolve(tunnel), id, Aes, units, conncmd)
							: addr != null ? new TcpQueue(this, port, addr)
							: port >= 100 ? new UdpQueue(this, port)
							: new ComQueue(this, port, rate, phone) { AutoSearch = autoSearch, AcceptCall = AcceptCall };
				}
			}

			public override string ToString()
			{
				return tunnel != ""
					? "TUNNEL"
					: addr != null
					? (port != 0 ? Invariant("TCP{0}", port) : "TCP")
					: port >= 100 ? Invariant("UDP{0}", port)
					: Invariant("COM{0}", TruePort);
			}

			private ushort TruePort
			{
				get
				{
					// While searching, the port actually opened by the queue is shown. Port 0 is
					// shown as COM1, as ComQueue treats it.
					var port = (autoSearch ? (txQ as ComQueue)?.port : this.port) ?? this.port;
					return port != 0 ? port : (ushort)1;
				}
			}

			/// <summary>
			/// <see cref="Hybrid"/> handles packets like <see cref="Link"/> except when it is
			/// going as a tunnel entry. <see cref="Hybrid"/> behaves as an <see cref="Link.Tunnel"/>
			/// in this case, as a packet tunnel must support packet handling if remote
			/// patchcords know how to perform <see cref="ILevelSecurityProvider.GetLevelSecurity(uint)"/>.
			/// </summary>
			/// <param name="devid">Device ID of that packet.</param>
			/// <returns>Levelsecurity for that Device ID as determined above.</returns>
			/// <seealso cref="ILevelSecurityProvider.GetLevelSecurity(uint)"/>
			public override LevelSecurity GetLevelSecurity(uint devid)
			{
				// When running as UDP or tunnel without a TCP address, packet-style security is
				// used; otherwise the stream conversion of StreamLink applies.
				if (addr == null && (port >= 100 || tunnel != ""))
				{
					if (tunnel != "" && units.Length != 0) return LevelSecurity.Tunnel;
					return lvlsecp == null
						? (devid >= 7560000 ? LevelSecurity.Packet : LevelSecurity.GB060)
						: lvlsecp.GetLevelSecurity(devid);
				}
				return base.GetLevelSecurity(devid);
			}
		}

		/// <summary>
		/// A virtual connection using the internal pipe.
		/// </summary>
		/// <seealso cref="Emul"/>
		public class Tester : Hybrid
		{
			public int rxDrop = 5, txDrop = 5, rxDelay = 1000, txDelay = 1000;
			protected readonly Random rnd = new Random();
			protected readonly Scheduler shd = new Scheduler();
			protected Scheduler.Signal doSend, doReceive;

			protected override void Dispose(bool disposing)
			{
				if (disposing) shd.Dispose();
				base.Dispose(disposing);
			}

			public override void Send(Packet pkt)
			{
				if (pkt.state != 0) pkt = pkt.Clone();
				pkt.link = this;
				var out_ = txQ;
				// Unlike Link.Send, this does not check whether the physical layer is on.
				if (out_ == null)
				{
					pkt.state = PacketState.NotSent;
					InvokeDropHandler(pkt);
					return;
				}
				pkt.state = PacketState.Sent;
				lock (auto)
				{
					if (AutoAccess)
					{
						var x = pkt.DeviceId; Flags32 a;
						if (auto.TryGetValue(x, out a) && a[fAutoAccess])
						{
							a[fAutoAccess] = false;
							if (a.data == 0) auto.Remove(x); else auto[x] = a;
							if (pkt.service != SERVICE.access)
							{
								var acq = Access(pkt);
								if (acq != null)
									Shedule(acq);
							}
						}
					}
					Shedule(pkt);
				}
			}

			protected override void Handle(Packet pkt)
			{
				pkt.link = this;
				if (pkt.Incomming == false) base.Handle(pkt);
				else
				{
					// rxDrop and txDrop are percentages: the default 5 drops about 1 packet in 20.
					if (rnd.Next(100) < rxDrop)
					{
						pkt.state = PacketState.Invalid;
						InvokeDropHandler(pkt);
						return;
					}
					if (doReceive == null)
						doReceive = DoReceive;
					// The delay is a random fraction of rxDelay, squared, so short delays are more
					// common. For example, rxDelay = 1000 and a random value of 0.5 give 0.5 s
					// squared = 0.25 s. The result is in seconds.
					double d = rnd.NextDouble() * rxDelay * 0.001; d *= d;
					shd.Schedule(d, doReceive, pkt);
				}
			}
			protected void Shedule(Packet pkt)
			{
				if (rnd.Next(100) < txDrop)
				{
					pkt.stime = DateTime.UtcNow;
					pkt.state = PacketState.Invalid;
					InvokeDropHandler(pkt);
					return;
				}
				// The Tx handlers see the packet at once, while it reaches the queue after the
				// random delay.
				Handle(pkt);
				if (doSend == null)
					doSend = DoSend;
				double d = rnd.NextDouble() * txDelay * 0.001; d *= d;
				shd.Schedule(d, doSend, pkt);
			}

			/// <summary>
			/// Delayed packets are discarded if the link was closed meanwhile.
			/// </summary>
			protected void DoSend(object shd, object pkt) { if (txQ != null) txQ.Push((Packet)pkt); }

			protected void DoReceive(object shd, object pkt)
			{
				var p = (Packet)pkt;
				p.stime = DateTime.UtcNow;
				p.state = PacketState.Received;
				base.Handle(p);
			}
		}

		#region TextStream stuff
		/// <summary>
		/// Provides convenient access to a text-based communication devices (e.g. GSM).
		/// </summary>
		/// <remarks>
		/// This provides Stream access to bidirectional text-based communication protocol.
		/// Incomming packets must be text packets, while outgoing ones are either text or the
		/// packet corresponding to the communication protocol. If you want to ignore such
		/// AT command answers as OK or ERROR, you still have to connect it to a BlockingQueue
		/// so that it is dequed and not written to the main serial port.
		/// </remarks>
		public class TextStream : Stream
		{
			protected readonly CyclicBuffer<byte> rx;

			protected TextStream(CyclicBuffer<byte> buf)
			{
				rx = buf; rxHandler = Process;
			}

			/// <summary>
			/// Creates a Stream providing a blocking read from specified blocking queue.
			/// </summary>
			public TextStream() : this(new CyclicBuffer<byte>.ReaderBlocking()) { }

			/// <summary>
			/// Creates a Stream providing a blocking read from the specified blocking queue,
			/// accepting packets from the queue specified between null data device id (0) and
			/// being bond to the specified link.
			/// </summary>
			public TextStream(ILink link) : this() { Link = link; }

			/// <summary>
			/// Creates a Stream providing a read from the specified blocking queue, optionally
			/// with blocking or not.
			/// </summary>
			public TextStream(bool blocking) :
				this(blocking ? new CyclicBuffer<byte>.ReaderBlocking() : new CyclicBuffer<byte>()) { }

			/// <summary>
			/// Creates a Stream providing a read from the specified blocking queue, optionally
			/// with blocking or not, accepting packets from the queue specified between null
			/// data device id (0) and being bond to the specified link.
			/// </summary>
			public TextStream(bool blocking, ILink link) :
				this(blocking ? new CyclicBuffer<byte>.ReaderBlocking() : new CyclicBuffer<byte>()) { this.Link = link; }

			/// <summary>
			/// Creates a Stream providing a read from the specified blocking queue, optionally
			/// with blocking or not, accepting packets from the queue specified between null
			/// data device id (0) and being bond to the specified link.
			/// </summary>
			public TextStream(ILink link, bool blocking) :
				this(blocking ? new CyclicBuffer<byte>.ReaderBlocking() : new CyclicBuffer<byte>()) { this.Link = link; }

			protected ILink link;
			protected uint devid;
			protected readonly Packet.Event rxHandler;

			/// <summary>
			/// The link that sends and receives packets.
			/// </summary>
			[DefaultValue(null)]
			public ILink Link
			{
				get { return link; }
				set { if (link != value) SetLink(value); }
			}

			protected virtual void SetLink(ILink value)
			{
				if (link != null) link.RemoveHandler(devid, rxHandler);
				link = value;
				// Handlers are registered under the current device ID; SetDeviceId moves them when
				// the ID changes.
				if (value != null) value.AddHandler(devid, rxHandler);
			}

			protected override void Dispose(bool disposing)
			{
				this.Link = null;
				base.Dispose(disposing);
			}

			/// <summary>
			/// Device ID(s).
			/// </summary>
			protected uint DeviceId
			{
				get { return devid; }
				set { if (value != devid) SetDeviceId(value); }
			}

			protected virtual void SetDeviceId(uint value)
			{
				if (link != null) link.UpdateHandler(devid, value, rxHandler);
				devid = value;
			}

			public override int Read(byte[] buffer, int offset, int count)
				=> rx.Read(buffer, offset, count);

			public override void Write(byte[] buffer, int offset, int count)
				=> link.Send(new TxtPacket(buffer, offset, count));

			protected virtual void Process(object s, Packet pkt)
			{
				var tp = pkt as TxtPacket;
				if (tp == null) return;
				// Line breaks stripped by the receive parser are restored as CR, so the reader
				// sees line boundaries.
				if (tp.nlBefore) rx.Write(ComQueue.LINE, 0, ComQueue.LINE.Length);
				rx.Write(tp.Data, 0, tp.Data.Length);
				if (tp.nlAfter) rx.Write(ComQueue.LINE, 0, ComQueue.LINE.Length);
			}

			public override bool CanRead => true;

			public override bool CanWrite => true;

			public override bool CanSeek => false;

			public override long Length => throw new NotSupportedException();

			public override void SetLength(long value) => throw new NotSupportedException();

			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

			public override long Position
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public override void Flush() { /* Intentionally left blank */ }

		}
		#endregion

		/// <summary>
		/// Provides an interface for the debug <see cref="Link.Emul"/>.
		/// </summary>
		/// <remarks>
		/// It emurates a Level device with the specified device ID.
		/// Setting different packet hooks controls the behaviour of of the target device.
		/// These hooks may be called on certain packet arrival(s) after translation.
		/// </remarks>
		public class Emul : Hybrid
		{
			/// <summary>
			/// The emulated device ID also decides the security setting used when parsing.
			/// </summary>
			protected uint devid = 7560000;

			protected EndPoint txep;

			public uint DeviceId { get { return devid; } set { devid = value; } }

			public EndPoint TxAddr { get { return txep; } set { txep = value; } }

			public override void Open()
			{
				if (IsOpen) return;
				lock (evts)
				{
					if (txQ == null)
						txQ = addr != null ? (BaseQueue)new TcpEmulator(this, port, addr)
							: port >= 100 ? new UdpEmulator(this, port, txep)
							: new ComEmulator(this, port, rate);
				}
			}

			public override void Send(Packet pkt)
			{
				// Outgoing packets are wrapped as emulated packets, keeping the caller's tag.
				if ((pkt is Packet.Emul) == false)
					pkt = new Packet.Emul(pkt) { tag = pkt.tag };
				if (pkt.state != 0) pkt = pkt.Clone();
				pkt.link = this;
				var out_ = txQ;
				if (out_ == null)
				{
					pkt.state = PacketState.NotSent;
					InvokeDropHandler(pkt);
					return;
				}
				pkt.state = PacketState.Sent;
				Handle(pkt);
				out_.Push(pkt);
			}

			protected override Packet Parse(byte[] raw, PROTOCOL hint)
			{
				try
				{
					// Every received packet is treated as coming from the emulated device ID,
					// whatever its content.
					return new Packet.Emul(this, GetLevelSecurity(devid), raw) { devid = devid };
				}
				catch (Exception)
				{
					return null;
				}
			}

			protected override Packet Echo(Packet rx)
			{
				return null;
			}

			protected override Packet Access(Packet tx)
			{
				return null;
			}

			/// <summary>
			/// Echo and access automation are skipped; handlers get packets as they are.
			/// </summary>
			protected override void Handle(Packet pkt)
			{
				pkt.link = this;
				pkt.stime = DateTime.UtcNow;
				InvokeHandler(pkt);
			}

			#region STATIC DEFINITIOS

			protected class ComEmulator : ComQueue
			{
				public ComEmulator(Link master, ushort port) : this(master, port, 0, Handshake.None) { }
				public ComEmulator(Link master, ushort port, uint rate) : this(master, port, rate, Handshake.None) { }

				public ComEmulator(Link master, ushort port, uint rate, Handshake flow)
					: base(master, port, rate, flow) { AutoKeep = false; }
			}

			protected class TcpEmulator : TcpQueue
			{
				public TcpEmulator(Link link, ushort port, IPEndPoint addr) : base(link, port, addr) { }
			}

			protected class UdpEmulator : UdpQueueBase
			{
				protected EndPoint txep;

				public UdpEmulator(Link link, ushort port, EndPoint ep) : base(link, port) { txep = ep; }

				public override object GetAddressOf(uint id) => txep;

				/// <summary>
				/// The sender endpoint is kept on the packet's tag instead of a table; replies
				/// always go to txep.
				/// </summary>
				protected override void SetAddressOf(Packet rx, EndPoint ep) => rx.tag = ep;

				protected override void DoSend(Packet tx) => sock.SendTo(tx.raw, txep);
			}

			/// <summary>
			/// Datagram.
			/// </summary>
			public class Udp : Emul
			{
				public override void Open()
				{
					if (IsOpen) return;
					lock (evts)
					{
						if (txQ == null)
							txQ = new UdpEmulator(this, port, txep);
					}
				}

				/// <summary>
				/// This override needs SecurityProvider to be set.
				/// </summary>
				public override LevelSecurity GetLevelSecurity(uint devid) { return SecurityProvider.GetLevelSecurity(devid); }

				public override string ToString() { return Invariant("EUDP{0}", port); }
			}

			#endregion
		}

		/// <summary>
		/// The lowest level value for the virtual com.
		/// </summary>
		public static byte LowestComPort = 1;

		/// <summary>
		/// The highest level value for the virtual com.
		/// </summary>
		public static byte HighestComPort = 99;
	}
}
