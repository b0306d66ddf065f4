/*
 * Models one configured connection whose fields configure a primary Link.Hybrid, plus one extra
 * link for each entry in ports. Enumerating the object creates these links lazily and, while they
 * are closed, copies the current settings into them. Open enumerates and opens the links. Packets
 * received on them pass through process, which either makes a known unit current or, for a few
 * services, posts newUnit to the UI thread to create one. Close is staged: units are closed,
 * finclose retries on the scheduler, and markclose finally closes the links and disposes the
 * units. Morph swaps this object for a type-specific subclass that shares the same live link, unit
 * and node state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Solvario;
using Level;

public partial class QuateRix
{
	[XmlRoot("connection")]
	[DisplayAttribute  ("Connection", "Spojení")]
	[PropsAttribute  ("Name,Type,Ports,PhoneNumber,Address,Rate,Password,Protocol,Key,SingleUnit,AutoSearch,ConnCmd,DisConnCmd,_TUNNEL,Tunnel,"
					+ "_TunnelID,_TunnelKey,TunnelUnits")]
	[XmlPropsAttribute("Name,Ports,PhoneNumber,Address,Rate,Password,Protocol,Key,SingleUnit,AutoSearch,ConnCmd,DisConnCmd,Tunnel,"
					+ "_TunnelID,_TunnelKey,TunnelUnits")]
	internal partial class Con : Level.LevelSecurity.CopyOnWrite, System.Collections.Generic.IEnumerable<ILink>, IMorphable
	{
		public event MorphEventHandler Morphed;

		/// <summary>
		/// The copy constructor shares link, links, units, node and view by reference, so the
		/// replacement keeps the live connection. CON, the CONS slot, PROPS.It and node.Tag are all
		/// repointed before Morphed fires, so handlers see the new instance everywhere.
		/// </summary>
		protected void Morph( )
		{
			Con nu;
			switch (type)
			{
				// Any type without its own case, such as T.Universal, becomes a plain Con.
				default:               nu = new Con        (this); break;
				case T.Serial:         nu = new Serial     (this); break;
				case T.Dial:           nu = new Dial       (this); break;
				case T.UDP:            nu = new Udp        (this); break;
				case T.TCP:            nu = new Tcp        (this); break;
				case T.Tunnel:         nu = new TunnelDev  (this); break;
				case T.TunnelUdp:      nu = new TunnelUdp  (this); break;
			}
			nu.node.Tag  = nu;
			nu.node.Text = Name;
			if (CON == this)
			{
				CON = nu;
				IDE.ConFillArg();
			}
			// Precondition: this instance must already be in CONS, because the new object takes
			// over its slot.
			CONS [CONS.IndexOf(this)] = nu;
			if (PROPS.It == this)
				PROPS.It = nu;
			// Reading the delegate into a local first means a handler unsubscribing between the
			// null check and the call cannot null it.
			Solvario.MorphEventHandler mr = Morphed;
			if (mr != null)
				mr(this, new MorphEventArgs(nu));
		}

	////////////////////////////////////////////////////////////////////////////
	//                                MEMBERS                                 //
	////////////////////////////////////////////////////////////////////////////
	#region "Private Fields"
		private  T       type;
		private  bool    single;
		private  bool    search;
		private  string  name   = "";
		private  string  phone  = "";
		private  ushort  port;
		/// <summary>
		/// When non-null, each entry becomes the local port of one extra link. When null, only the
		/// primary link exists.
		/// </summary>
		private  ushort[] ports;
		private  string tunnel = "", conncmd = "", disccmd = "";
		private  uint    rate;
		private  IPEndPoint addr;
		private Key128 tid, tkey;
		private    uint[]  tu;
		[NonSerialized]
		private  string sports = "0";  // editační stav pole ports
		[NonSerialized]
		private Link.Hybrid link;
		[NonSerialized]
		private Link.Hybrid[] links;
		[NonSerialized]
		internal readonly SyncDict<uint,Unit> units;
		[NonSerialized]
		internal TreeNode node;
		[NonSerialized]
		internal PacketView view = new PacketView();
		[NonSerialized]
		internal bool closing;
		/// <summary>
		/// Handle of the latest event-bar message pushed by linkStateChange, which markclose drops.
		/// It stays -1 until the first state message.
		/// </summary>
		int token = -1;
		/// <summary>
		/// Number of opened connections over all instances; Open increments it and Close decrements
		/// it.
		/// </summary>
		internal static int nOpened;
	#endregion

	////////////////////////////////////////////////////////////////////////////
	//                               OVERRIDES                                //
	////////////////////////////////////////////////////////////////////////////
		protected override void OnPropertyChanged (string prop)
		{
			// While open, every link receives the current Security provider, so the change applies
			// without reopening. A password change also resets each unit's denied and badpsw state
			// and reports it on the event bar.
			if (IsOpen)
			{
				bool reauth = false;
				using (var guard=UNITS.Lock())
				{
					foreach (ILink lnk in this)
						((Link)lnk).SecurityProvider = Security;
					if (prop == "Password")
					{
						foreach (Unit u in units.Values)
							lock (u)
							{
								u.denied = -1;
								u.badpsw = 0;
								reauth   = true;
							}
					}
				}
				if (reauth)
					EVTBAR.push (4, Lang.cz ? "Heslo změněno" : "New password");
			}
			if (CON == this)
				IDE.ConSel (this, EventArgs.Empty);
			base.OnPropertyChanged (prop);
		}

	////////////////////////////////////////////////////////////////////////////
	//                                METHODS                                 //
	////////////////////////////////////////////////////////////////////////////
		public   bool  IsOpen { get { return link != null && link.IsOpen; } }
		public void Toggle() { if (IsOpen) Close(); else Open(); }

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// The primary link is created on first enumeration. An open link keeps the settings it was
		/// opened with, so edits reach the links only through an enumeration while closed, as Open
		/// does. The primary link is always yielded first, then the per-port links in port order.
		/// </summary>
		public System.Collections.Generic.IEnumerator<ILink> GetEnumerator()
		{
			if (link == null)
			{
				if (view == null)
					view = new Level.PacketView(name);
				view.Link = link = new Link.Hybrid { log = DLOG };
				link.Rx += process;                                       // process data
				link.On += linkOnOff;                                     // the link is ON/OFF notifications
				link.Off+= linkOnOff;                                     // (also happens for reconnect)
				link.StateChanged += linkStateChange;
			}
			if (!link.IsOpen)
			{
				link.AutoKeep = false;
				link.AutoAccess = false;
				link.AutoSearch = search && ports==null && (type==T.Universal || type==T.Serial);  // We don't know how to search for TCP/UDP
				link.LocalPort  = port;
				link.AcceptCall = Type == T.Dial;
				link.PhoneNumber = phone;
				link.Address = addr;
				link.BaudRate = rate;
				link.SecurityProvider = Security;
				link.Tunnel = tunnel;
				link.ID     = tid;
				link.Key    = tkey;
				link.Units  = tu;
				link.ConnCmd     = conncmd;
				if (ports != null)
				{
					if (links == null)
					{
						links = new Link.Hybrid[ports.Length];
						for (int i=0; i<ports.Length; i++)
						{
							links[i] = new Link.Hybrid { log = DLOG };
							view.AddLink (links[i]);                             // create alternate links/tunnels
							links[i].Rx         += process;                      // process data
							links[i].On         += linkOnOff;                    // the link is ON/OFF notifications
							links[i].Off        += linkOnOff;                    // (also happens for reconnect)
							links[i].StateChanged += linkStateChange;
						}
					}
					for (int i=0; i<ports.Length; i++)
					{
						// Extra links receive only port, call acceptance, address, rate and
						// security. Tunnel, phone, command and unit settings stay on the primary
						// link alone.
						Link.Hybrid a = links[i];
						a.AutoKeep = false;
						a.AutoAccess = false;
						a.LocalPort = ports[i];
						a.AcceptCall = Type == T.Dial;
						a.Address = addr;
						a.BaudRate = rate;
						a.SecurityProvider = Security;
					}
				}
			}
			yield return link;
			if (links != null)
				foreach (Link lnk in links)
					yield return lnk;
		}

		/// <summary>
		/// Turns link state codes into localized event-bar messages and ignores codes not listed.
		/// The first push argument is 2 for the connected cases and negative for failures. A
		/// DeviceId of 0 selects the text without a unit number. Otherwise {0:D8} pads the id to
		/// eight digits, so 1234 shows as 00001234.
		/// </summary>
		void linkStateChange (object sender, Link.StateArgs e)
		{
			if (e == null)
				return;
			Link.StateCode code = e.Code;
			switch (code)
			{
				case Link.StateCode.TooManyConnections:
					token = EVTBAR.push (-1, !Lang.cz
						?         (e.DeviceId == 0 ? "Somebody is already connected"     : "Somebody is already connected to {0:D8}")
						: (e.DeviceId == 0 ? "Do jednotky je již někdo spojen" : "Do jednotky {0:D8} je již někdo spojen")
						, e.DeviceId);
					break;
				case Link.StateCode.UnitDenied:
					token = EVTBAR.push (-1, !Lang.cz
						?         (e.DeviceId == 0 ? "Insufficient rights" : "Missing rights for {0:D8}")
						: (e.DeviceId == 0 ? "Nedostatečná práva" : "Nedostatečná práva pro {0:D8}")
						, e.DeviceId);
					break;
				case Link.StateCode.Connected:
					token = EVTBAR.push (2, !Lang.cz
						? ("Connected to server")
						: ("Spojen se serverem"));
					break;
				case Link.StateCode.NoConnection:
					token = EVTBAR.push (-1, !Lang.cz
						? ("Unable to connect to server")
						: ("Nedaří se spojit se serverem"));
					break;
				case Link.StateCode.Closed:
					token = EVTBAR.push (-1, !Lang.cz
						? ("Server closed the connection")
						: ("Server uzavřel spojení"));
					break;
				case Link.StateCode.UserDenied:
					token = EVTBAR.push (-1, !Lang.cz
						? ("User denied")
						: ("Uživatel odmítnut"));
					break;
				case Link.StateCode.UnitConnected:
					token = EVTBAR.push (2, !Lang.cz
						?         (e.DeviceId == 0 ? "Connected to unit"             : "Connection to {0:D8} confirmed")
						: (e.DeviceId == 0 ? "Spojeno do jednotky"             : "Spojení do {0:D8} potvrzeno")
						, e.DeviceId);
					break;
				case Link.StateCode.CallReqNotSent:
					token = EVTBAR.push (-2, !Lang.cz
						?         (e.DeviceId == 0 ? "Connection request (callr) not sent" : "Connection request (callr) to {0:D8} not sent")
						: (e.DeviceId == 0 ? "Žádost o spojení (callr) neodeslána" : "Žádost o spojení (callr) do {0:D8} neodeslána")
						, e.DeviceId);
					break;
			}
		}

		/// <summary>
		/// Handles both On and Off. The color refresh is posted to the UI thread and skipped during
		/// shutdown. If the connection is still open, as after a reconnect, every unit's denied and
		/// badpsw state is cleared.
		/// </summary>
		void linkOnOff (object sender, EventArgs e)
		{
			if (!SHUTDOWN)
				IDE.BeginInvoke (new Action(IDE.updateConColor));
			if (IsOpen)
			{
				using (var _=UNITS.Lock())
					foreach (Unit u in units.Values)
						lock (u)  // Lock in order not to disturb Unit.CoreAction
						{
							u.badpsw = 0;
							u.denied = -1;
						}
			}
		}

		/// <summary>
		/// DeviceId 0 is a broadcast. The first unit gets the packet as passed; each further unit
		/// gets a new Packet built for its own link and id from the previous one. A nonzero id goes
		/// only to that unit and is dropped silently if it is unknown.
		/// </summary>
		public void Send (Packet pkt)
		{
			if (!IsOpen)
				return;
			if (pkt.DeviceId == 0)
			{
				bool first = true;
				foreach (Unit u in units.Values)
				{        // deliver to the units
					if (!first)
						pkt = new Packet (u.mylink, u.DeviceId, pkt);
					u.mylink.Send (pkt);
					first = false;
				}
			}
			else
			{            // or to the protected one
				Unit u;
				if (units.TryGetValue (pkt.DeviceId, out u))
					u.mylink.Send (pkt);
			}
		}

		/// <summary>
		/// The property editor is committed before the links are enumerated, so the links pick up
		/// the edited settings.
		/// </summary>
		public       void Open  ()
		{
			if (IsOpen)
				return;
			if (PROPS.It == this)
				PROPS.AcceptEditor(false);
			closing = false;
			nOpened++;
			DLOG.Print (this, 0, "{0}: Open", Name);
			if (CON == this)
				CONB.Text = szConnClose;
			foreach (ILink lnk in this)
				lnk.Open();              // Open links
			IDE.updateConColor();
			UI.SetImageIndex (node, 2);
			ColorizeNode();
		}

		/// <summary>
		/// Only units whose open is OPN.No are closed here. The first such unit turns the node to
		/// the closing image and schedules finclose with a countdown of 5. If there were none,
		/// markclose runs immediately.
		/// </summary>
		public void Close ()
		{
			if (!IsOpen)
				return;
			closing = true;
			DLOG.Print (this, 0, "{0}: Close", Name);
			bool first = true;
			nOpened --;
			// True when this connection holds at least as many units as UNITS in total, so no
			// other connection still has units.
			if (UNITS.Count <= units.Count)
				IDE.linksClosed();
			foreach (Unit u in units.Values)
			{
				if (u.open == Unit.OPN.No)
				{
					u.Close();
					if (first)
					{
						first = false;
						if (node != null)
						{
							ColorizeNode();
							UI.SetImageIndex (node, 3);
						}
						Scheduler.It.Schedule (1.0, finclose, 5);
					}
				}
			}
			if (first)
				markclose (this, EventArgs.Empty);
			if (CON == this)
				IDE.ConSel (this, EventArgs.Empty);
		}

		/// <summary>
		/// Each scheduled pass closes the units whose open is not OPN.No and reschedules itself
		/// with the decremented count. With a start of 5, passes receiving 5, 4, 3 and 2 may close
		/// units. The pass receiving 1 decrements to 0, skips the loop and posts markclose; so does
		/// any pass that finds nothing to close.
		/// </summary>
		void finclose (object s, object a)
		{
			int  i = (int) a;
			bool first = true;
			if (--i > 0)
			{
				foreach (Unit u in units.Values)
				{
					if (u.open != Unit.OPN.No)
					{
						u.Close();
						if (first)
						{
							first = false;
							Scheduler.It.Schedule (1.0, finclose, i);
						}
					}
				}
			}
			if (first && !SHUTDOWN)
				IDE.BeginInvoke (new EventHandler(markclose));
		}

		/// <summary>
		/// Final close step: closes every link, removes each unit from UNITS (clearing Current if
		/// it pointed to that unit), disposes the units, empties units and drops the last event-bar
		/// message.
		/// </summary>
		void markclose (object s, EventArgs a)
		{
			if (node != null)
			{
				node.BackColor = Color.Empty;
				UI.SetImageIndex (node, 0);
			}
			link.Close();
			closing = false;
			if (links != null)
			{
				foreach (Link.Hybrid lnk in links)
					lnk.Close();
			}
			foreach (Unit u in units.Values)
			{
				UNITS.Remove (u.DeviceId);
				if (UNITS.Current == u)
					UNITS.Current =null;
				u.Dispose();
			}
			units.Clear();
			if (CON == this)
				IDE.ConSel (this, EventArgs.Empty);
			DLOG.Print (this, 0, "{0}: Closed", Name);
			EVTBAR.Drop(token);
			GC.Collect();
		}
	////////////////////////////////////////////////////////////////////////////
	//                               PROTECTED                                //
	////////////////////////////////////////////////////////////////////////////
		internal void ColorizeNode ()
		{
			if (CUROBJ==this || node==null)
				return;
			if (node.TreeView != null && node.TreeView.SelectedNode == node)
			{
				node.BackColor = SystemColors.Highlight;
				node.ForeColor = SystemColors.HighlightText;
			}
			else
			{
				node.ForeColor = SystemColors.ControlText;
				node.BackColor = closing ? Color.Orange : IsOpen ? Color.LightSkyBlue : Color.Empty;
			}
		}
	////////////////////////////////////////////////////////////////////////////
	//                                PRIVATE                                 //
	////////////////////////////////////////////////////////////////////////////
		private void process (object s, Packet a)
		{
			if (a.Corrupted)
				return;
			if (a.Link.IsLocal)                   // Detect `atz' and answer ok
			{
				TxtPacket t = a as TxtPacket;
				if (t != null)
					if (t.Data.Length == 1 && t.Data[0] == 128 && t.nlAfter && t.nlBefore)
						a.Link.Send (new TxtPacket("atz") { nlBefore = true });
			}
			uint id = a.DeviceId;
			if (id == 0)
				return;                           // Filter messages to any unit (allow local potocol Echo)

			Unit u = UNITS[id];
			if (u != null)
			{
				Unit cur = UNITS.Current;
				if (cur == null || (cur.mylink == u.mylink && cur.mylink.IsLocal))
					UNITS.Current = u;
				return;
			}

			switch (a.Service)
			{
				case SERVICE.version:
				case SERVICE.ping:
				case SERVICE.notify:
				case SERVICE.llMove:
				case SERVICE.keep:
					// newUnit checks UNITS again, since another packet may create the unit before
					// the posted call runs.
					if (!UNITS.Contains(id))
						IDE.BeginInvoke (new Action<Packet>(newUnit), a);
				break;
			}
		}

		/// <summary>
		/// Runs on the UI thread under the UNITS lock. In one-unit mode, making a known unit
		/// current closes the previous current unit. In that mode a new unit is refused while a
		/// unit is open, unless its packet came over the current unit's local link.
		/// </summary>
		internal void newUnit (Packet pkt)
		{
			uint id = pkt.DeviceId;

			bool oneUnit = BASIC || SingleUnit || UISTT.OneUnit;
			using (var _=UNITS.Lock())
			{
				Unit cur = UNITS.Current;
				Unit u  = UNITS[id];
				if (u != null)
				{
					if (cur == null || (cur != u && cur.mylink==u.mylink && cur.mylink.IsLocal))
					{             // Allow setting the current unit only for the default communication interface (usually the serial port)
						if (oneUnit && cur != null)
							cur.Close();
						UNITS.Current = u;
					}
					return;
				}

				if (oneUnit && UNITS.open>0 && cur!=null)
					if (cur.mylink != pkt.Link || !pkt.Link.IsLocal)
						return;      // Allow not more than one open unit (ignore source that is not current and local)

				new Unit (this, pkt);
				if (!CONNECTED)
					IDE.linksOpened();
			}
			WinApi.FlashIfAppNotActive (IDE, WinApi.FLASHW.ALL|WinApi.FLASHW.TIMERNOFG, 0, 0);
		}
	#region "Calss CCONList"
		public Con() { base.Password = "picola"; units = new SyncDict<uint,Unit>(); }
		internal Con ( Con src )
		{
			name  =   src.name;
			phone =   src.phone;
			tunnel =  src.tunnel;
			conncmd = src.conncmd;
			disccmd = src.disccmd;
			type  =   src.type;
			single  = src.single;
			search  = src.search;
			port  =   src.port;
			ports =   src.ports;
			rate  =   src.rate;
			addr  =   src.addr;
			tid   =   src.tid;
			tkey  =   src.tkey;
			tu    =   src.tu;
			sports =  src.sports;
			link  =   src.link;
			links =   src.links;
			units =   src.units;
			node  =   src.node;
			view  =   src.view;
			closing = src.closing;
			Security = src.Security;
		}
		/// <summary>
		/// Reference identity, so CONS.IndexOf and the == checks match only this exact instance,
		/// never a morphed copy.
		/// </summary>
		public override bool   Equals (object obj) { return this == obj; }
		public override  int   GetHashCode () { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
	#endregion
	}
}
