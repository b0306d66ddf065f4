/*
 * Connections are modelled by Con, a change-notifying settings object whose properties (name,
 * type, local ports, phone, TCP address, tunnel credentials and units) are edited in a property
 * grid. Small subclasses per link type use XmlRoot and Props to pick the XML element and the
 * visible properties. Con.List keeps a tree node under CONN and a combo item in CONC for each
 * connection at the same index, updating both on every add, delete, move, replace, reset or
 * property change. The context menus act on the selected tree node through CONS. GrpIoData sets up
 * FGRID as a 32-row I/O table and undoes it in Detach.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;
using System.Reflection.Emit;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using GMap.NET;

using Solvario;
using Level;
using static Level.LevelSecurity;
using static Level.Link;

public partial class QuateRix
{
#pragma warning disable 0191, 0659, 1592, 1570, 1573, 1591 // ReadOnly member, no GetHashCode, 
                                                            // not documented, param count mismatch
	#region List.cs - Connections and Startup
	internal partial class Con : CopyOnWrite, IEnumerable<ILink>, IMorphable {
		// Conn
	[XmlA("name"),Display("Name","Jméno"),AmbientValue(""),
	Help("Deleting the name switches to automatic name: usb3, udp7777 or multiple ports.",
		"Smazáním jména zapnete automatické generování: usb3, udp7777 nebo seznam portů.")]
	public string Name {
		// Set reports whether the value changed, and only then is the view renamed. It reads the
		// Name getter, so clearing the name pushes the automatic name to the view.
		set { if(Set("Name",ref name,value) && view!=null) view.Name = Name; }
		// A custom name wins. Otherwise the name is built from the type, e.g. Serial with port 3
		// and no extra ports gives "usb3", UDP 7777 gives "udp7777", and any multi-port setup
		// gives the raw ports text. Universal falls through to the checks below.
		get {
			if(name.Length>0) return name;  // custom name - user defined
			switch(type) {
			case T.Universal: break;
			case T.Serial:	if(ports!=null) return sports; return "usb"+port;
			case T.Dial:	return "dial" + phone;  // phone should not be empty
			case T.UDP:	if(ports!=null) return sports; return "udp"+port;
			// With port 0 the format "tcp:{1}" omits the port and shows only the address.
			// Otherwise it gives "tcp:port:address".
			case T.TCP:	return STR.Invariant(port==0?"tcp:{1}":"tcp:{0}:{1}",port,addr);
			case T.Tunnel:	return "tunnel";
			case T.TunnelUdp:	return "tunnel-udp";
			}
			if(ports!=null) return sports;
			if(addr!=null) return STR.Invariant(port==0?"tcp:{1}":"tcp:{0}:{1}",port,addr);
			// For Universal with no list and no address, the type is guessed from the number, as
			// in the Ports help: 3 gives "usb3" and 7777 gives "udp7777".
			return (port<100?"usb":"udp")+port;
		}
	} bool ShouldSerializeName() { return name.Length > 0; }
		// Settings
	[XmlNo,Display("Connection Type","Typ spojení"),Grid(Ex=true)]
	public T Type { get { return type; } set { if(Set("Type",ref type,value)) Morph(); } }
		// serialized implicitly in Con derived classes (type mapping)
	[Grid(Refresh="Name"),RefreshProperties(RefreshProperties.All),
	Default("0"),XmlA("port"),Display("Local Port(s)","Lokální port(y)"),Help(
"Local COM/IP Port (1..99 COM/USB; 100+ UDP; 0 in TCP = auto)\r\n"+
"Use comma/whitespace separated list for multi-link.",
"Lokální COM/IP port (1..99 COM/USB; 100+ UDP; 0 u TCP = přiděl)\r\n"+
"Použijte seznam oddělený čárkami či mezerami pro vícenásobné spojení.")]
	public string Ports {
		get { return sports; }
		// Changing ports is refused while the link is open. Null or blank text throws, and text
		// equal to the current sports returns without raising PropertyChanged.
		set {
			if(IsOpen) Throw.InvOp("Connection opened");
			if(value==null) Throw.Null("value");
			value = value.Trim();
			if(value.Length==0) Throw.Arg("value","Empty");
			if(value==sports) return;
			string[] a = STR.SplitList(value);
			// The first number is the main port. Any further numbers go to ports, so a list that
			// splits into 3, 4, 5 gives port 3 and ports {4,5}. ushort.Parse throws on non-numeric
			// or over-65535 entries before any field is assigned, which leaves the old state
			// intact.
			ushort p = ushort.Parse(a[0]);
			if(a.Length<2) { port = p;  ports=null;  links=null; } else {
				ushort[] ps = new ushort[a.Length-1];
				for(int i=0; i<ps.Length; i++) ps[i] = ushort.Parse(a[i+1]);
				// Existing links are kept only while their count still matches the extra ports. A
				// single port always drops them.
				port=p; ports=ps; if(links!=null&&links.Length!=ports.Length) links=null;
			}
			// sports is stored only after parsing succeeds. It is the text the getter and the Name
			// fallbacks return.
			sports = value;  OnPropertyChanged("Ports");
		}
	}
	[Grid(Refresh="Name"),RefreshProperties(RefreshProperties.All),XmlA("phone"),Default(""),
	Display("Phone Number","Tel. číslo"),Help("Phone Number for GSM CSD/DATA Call","Tel. číslo pro GSM CSD / Datové volání")]
	public string PhoneNumber {
		get { return phone; }
		set { Set("PhoneNumber",ref phone,value); }
	}
	[Grid(Refresh="Name"),RefreshProperties(RefreshProperties.All),
	XmlA("addr"),Default(null),TypeConverter(typeof(IPEndPointConverter)),
	Display("Address for TCP connection","Adresa pro TCP spojení")]
	public IPEndPoint Address {
		get { return addr; }
		// Setting a non-null address switches short port texts to "0" (auto port for TCP), so "3"
		// becomes "0" while "7777" stays. This goes through the Ports setter and so throws if the
		// link is open.
		set { if(Set("Address",ref addr,value)) if(value!=null && sports.Length<4 && sports!="0") Ports="0"; }
	}
	[Default("picola"),Display("Password","Heslo")]
	public new string Password {
		get { return base.Password; }
		set { base.Password = value; }
	}
	[Default(0u),Display("Baud Rate","Rychlost (Bd)"),
	Help("Irrelevant for USB (Virtual Serial Port), you can leave it set to zero.",
		"Pro USB nepodstatné (virtální sériový port), můžete ponechat nulu.")]
	public uint Rate { get { return rate; } set { Set("Rate",ref rate,value); } }
	[Default(false),Display("Single Unit Mode","Režim jedné jednotky"),Grid(Advanced=true),Help(
"Single Unit Mode must first be disabled globaly in settings for this option to take effect.\n"+
"(Settings: Only One Connected Unit)",
"Režim jedné jednotky musíte nejprve vypnout globálně v nastavení, aby toto mělo vliv.\n"+
"(Nastavení: Pouze jedna spojená jednotka)")]
	public bool SingleUnit { get { return single; } set { Set("SingleUnit",ref single,value); } }
	[Default(false),Display("Auto Search","Auto. vyhledávání"),Help(
"For USB only - will try ports around selected (e.g. 3,4,2,5,1,6,...)",
"Pouze pro USB - zkusí další čísla portů kolem zadaného (např. 3,4,2,5,1,6,...)")]
	public bool AutoSearch { get { return search; } set { Set("AutoSearch",ref search,value); } }
	[Default(""),Display("Connection Command","Příkaz pro spojení"),Help(
"Mainly for Link Server (Tunnel) and Roaming, e.g. callr 10.32.0.1,11235,,1 "+
"or for UNI configuration - online","Převážně pro Link Server (tunel) a roaming, např. "+
"callr 10.32.0.1,11235,,1 nebo pro UNI konfiguraci - online")]
	public string ConnCmd { get { return conncmd; } set { Set("ConnCmd",ref conncmd,value); } }
	[Default(""),Display("Disconnection Command","Příkaz pro odpojení"),Help(
"For UNI configuration - offline","Pro UNI konfiguraci - offline")]
	public string DisConnCmd { get { return disccmd; } set { Set("DisConnCmd",ref disccmd,value); } }
		// Tunnel/Link Server
	[Display(" "),XmlNo,Default(""),ReadOnly(true),EditorBrowsable(EditorBrowsableState.Never),Grid(Empty=true)]
	public string _TUNNEL { get { return ""; } }
	[Default(""),Display("Address of Tunnel","Adresa tunelu")]
	public string Tunnel {
		get { return tunnel; }
		set {
			// Same rule as Address: a non-empty tunnel resets a short, non-"0" port text to "0".
			if(Set("Tunnel",ref tunnel,value,IPEndPointConverter.FULL,true))
				if(tunnel!="" && sports.Length<4 && sports!="0") Ports="0";
		}
	}
	[Browsable(false),XmlNo]
	public Key128 TunnelID { get { return tid; } set { Set("_TunnelID",ref tid,value); } }
	[XmlA("tid"),Default(""),Display("User Name / ID","Jméno / Identifikátor klienta")] // user id / key
	public string _TunnelID {
		// Returns the hash's text form, not what the user typed, because the setter stores only
		// the result of Key128.UserHash.
		get { return tid==Key128.Empty ? "" : tid.ToString(); }
		set { TunnelID = Key128.UserHash(value); }
	}
	[Browsable(false),XmlNo]
	public Key128 TunnelKey { get { return tkey; } set { Set("_TunnelKey",ref tkey,value); } }
	[XmlA("tkey"),Default(""),Display("User Password / Key","Heslo / Šifrovací klíč klienta")] // user password hash / enc key
	public string _TunnelKey { 
		get { return tkey==Key128.Empty ? "" : tkey.ToString(); } 
		// As with _TunnelID, only the PassHash result is kept, and the getter returns its text
		// form. Key128.Empty reads back as "".
		set { TunnelKey = Key128.PassHash(value); }
	}
	[XmlA("units"),Display("Units","Jednotky")]
	[Default(null),TypeConverter(typeof(UIntArrayConverter)),Editor(typeof(System.Drawing.Design.UITypeEditor),typeof(System.Drawing.Design.UITypeEditor))]
	[Help(
"Leave empty for remote UDP (must have assigned on server), "+
"enter unit serial number to connect to it, "+
"enter 0 to connect to all you have assigned, "+
"enter list of numbers to connect to multiple units.",
 
"Nechte prázdné pro vzdálené UDP (musí být přidělen na serveru), "+
"zadejte výrobní číslo pro spojení s jednou jednotkou, "+
"zadejte 0 pro spojení na všechny přidělené jednotky, "+
"zadejte seznam výrobních čísel pro spojení do více jednotek."
 ) ]
	public uint[] TunnelUnits { get { return tu; } set { Set("TunnelUnits",ref tu,value); } }

	/// <summary>
	/// Each constructor fixes type for its subclass. The internal overload copies settings from
	/// another Con through the base constructor.
	/// </summary>
	[XmlRoot("serial"),Props("Name,Type,Password,Ports,Rate,AutoSearch")]
	public class Serial : Con { public Serial() { this.type = T.Serial; } internal Serial(Con src) : base(src) {} }

	[XmlRoot("dial"),Props("Name,Type,PhoneNumber,Password,Ports,Rate")]
	public class Dial : Con { public Dial() { this.type = T.Dial; } internal Dial(Con src) : base(src) {} }
	
	[XmlRoot("udp"),Props("Name,Type,Password,Protocol,Key,Ports,SingleUnit,DisConnCmd")]
	public class Udp : Con { public Udp() { this.type = T.UDP; }    internal Udp(Con src) : base(src) {} }
	
	[XmlRoot("tcp"),Props("Name,Type,Password,Address,SingleUnit")]
	public class Tcp : Con { public Tcp() { this.type = T.TCP; }    internal Tcp(Con src) : base(src) {} }

	[XmlRoot("tunnel"),Props("Name,Type,TunnelUnits,SingleUnit,Tunnel,_TunnelID,_TunnelKey,ConnCmd,DisConnCmd")]
	public class TunnelDev : Con { public TunnelDev() { this.type = T.Tunnel; }    internal TunnelDev(Con src) : base(src) {} }
	
	[XmlRoot("tudp"),Props("Name,Type,Password,Protocol,Key,SingleUnit,_TUNNEL,Tunnel,_TunnelID,_TunnelKey,DisConnCmd")]
	public class TunnelUdp : Con { public TunnelUdp() { this.type = T.TunnelUdp; } internal TunnelUdp(Con src) : base(src) {} }

	/// <summary>
	/// The XmlItem indices 0..6 follow the order of enum T, from Universal (Con itself) to
	/// TunnelUdp.
	/// </summary>
	[XmlPropsAttribute("selidx,SelIdx,expand,_multi"),Props("")]  // default for derived types
	[XmlItemAttribute(0,typeof(Con)),XmlItemAttribute(1,typeof(Serial)),XmlItemAttribute(2,typeof(Dial)),XmlItemAttribute(3,typeof(Udp)),
	 XmlItemAttribute(4,typeof(Tcp)),
	 XmlItemAttribute(5,typeof(TunnelDev)),XmlItemAttribute(6,typeof(TunnelUdp)) ]
	public class List : FireList<Con>.Hooking
	{
	[XmlA("async")]
	public bool ComAsync { get { return ComStream.UseAsync; } set { ComStream.UseAsync = value; } }
	[XmlA("comfs")]
	public bool ComFileStream { get { return ComStream.UseFileStream; } set { ComStream.UseFileStream = value; } }

	[Default(0),XmlA("select")]
	public int selidx;
	/// <summary>
	/// Kept so older files with "idx" still load. Only "select" (selidx) is written back.
	/// </summary>
	[XmlA("idx")/*backw*/, XmlNoWrite]
	public int SelIdx { get { return selidx; } set { selidx = value; } }
	[Default(false),XmlA("expand")]
	public bool expand;
	[Default(false),XmlA("multi"),XmlNoWrite,EditorBrowsable(EditorBrowsableState.Never)]
	public Multi _multi { get { return QuateRix.MULTI; } set {} }
	[NonSerialized]
	public ItemMenu imnu = new ItemMenu();
	
	protected override void OnItemAdded(Con conn,int index)  // treeview and combo
	{
		// The tree node and combo item are inserted at the list index, which keeps all three
		// collections aligned. OnItemDeleted and OnItemMoved depend on that by index.
		TreeNode n = CONN.Nodes.Insert(index,conn.Name);  conn.node = n;  n.Tag = conn;
		n.ContextMenuStrip = imnu;
		CONC.Items.Insert(index,conn.Name);
		base.OnItemAdded(conn,index);
	}
	protected override void OnItemDeleted(Con conn,int index)
	{
		conn.node = null;
		CONN.Nodes.RemoveAt(index);
		CONC.Items.RemoveAt(index);
		// Detaching the view from its parent and dropping the reference stops a deleted connection
		// from keeping its view alive.
		if(conn.view!=null) { conn.view.Parent = null;  conn.view = null; }	// destroy conn view too
		// A null sender makes ConSel re-evaluate the selection, so the deleted connection's view
		// is replaced.
		IDE.ConSel(null,EventArgs.Empty); // force view change
		base.OnItemDeleted(conn,index);
	}
	protected override void OnItemMoved(Con conn,int index,int from)
	{
		// The selected node is saved because reordering the nodes can change the tree's selection.
		// It is restored after EndUpdate.
		TreeNode cur = TCON.SelectedNode;
		TCON.BeginUpdate();
		ListUtil.SetIndex(CONN.Nodes,from,index);
		TCON.EndUpdate();
		TCON.SelectedNode = cur;   // focusing especially when I expand it first
		CONC.BeginUpdate();
		ListUtil.SetIndex(CONC.Items,from,index);
		// The combo selection follows the moved item only if that item was the selected one.
		if(CONC.SelectedIndex==from) CONC.SelectedIndex = index;
		CONC.EndUpdate();
		base.OnItemMoved(conn,index,from);
	}
	public override void ResetBindings()  // source might not even contain anything after this
	{
		TCON.BeginUpdate();
		CONC.BeginUpdate();
		// Both lists are cleared and refilled in list order. Existing TreeNode objects are
		// re-added rather than recreated, so their state and Tag are kept, and only connections
		// without a node get a new one.
		TreeNodeCollection tn = CONN.Nodes; ComboBox.ObjectCollection cn = CONC.Items;
		tn.Clear(); cn.Clear();
		foreach(Con conn in this)
		{
			if(conn.node!=null) tn.Add(conn.node);
			else {
				TreeNode n = tn.Add(conn.Name);  conn.node = n;  n.Tag = conn;
				n.ContextMenuStrip = imnu;
			}
			cn.Add(conn.Name);
		}
		TCON.EndUpdate();
		CONC.EndUpdate();
		base.ResetBindings();
	}
	protected override void ItemPropertyChanged(object sender,PropertyChangedEventArgs a) 
		// also apparently works for Tunnel/UNI id changes
	{
		Con conn = (Con)sender;
		// The display text is refreshed on every property change because Name can be derived from
		// ports, phone, address or type. The current connection (CON) also gets its arguments
		// refilled.
		conn.node.Text = conn.Name;
		CONC.Items[IndexOf(conn)] = conn.Name;
		if(CON==conn) IDE.ConFillArg();
		base.ItemPropertyChanged(sender,a);
	}
	protected override void OnItemChanged(Con item,int index,Con old)  // replace
	{
		// A replace keeps the slot, so the node and combo item are relabelled in place.
		item.node.Text = item.Name;
		CONC.Items[IndexOf(item)] = item.Name;
		if(CON==item) IDE.ConFillArg();
		base.OnItemChanged(item,index,old);
	}
	}
	
	public class MenuBase : ContextMenuStrip, ILangAware
	{
	protected Strip.MenuItem addNew = new Strip.MenuItem("Add New","Vytvoř nové");
	public MenuBase() { 
		Items.Add(addNew); addNew.Click += AddNewClick;
	}
	protected void AddNewClick(object sender,EventArgs e)
	{
		// OnItemAdded has set node on the new connection by the time AddNew returns, so it can be
		// selected at once.
		TCON.SelectedNode = CONS.AddNew().node;
	}
	protected virtual void OnLangChanged(object sender,EventArgs e)
	{
		((ILangAware)addNew).OnLangChanged(sender,e);
	} void ILangAware.OnLangChanged(object sender,EventArgs e) { OnLangChanged(sender,e); }    bool ILangAware.LangRecursiveNotify { get { return false; } }
	}
	public class ItemMenu : MenuBase
	{
	public ItemMenu() {
		Items.AddRange(new ToolStripItem[] { remove,new ToolStripSeparator(),open });
		remove.Click += RemoveClick;
		open.Click += ConnectClick;
	}
	protected Strip.MenuItem remove = new Strip.MenuItem("Remove","Odstraň");
	protected ToolStripMenuItem open = new ToolStripMenuItem();
	protected override void OnLangChanged(object sender,EventArgs e)
	{
		((ILangAware)remove).OnLangChanged(sender,e);
		base.OnLangChanged(sender,e);
	}
	protected override void OnOpening(System.ComponentModel.CancelEventArgs a)
	{
		base.OnOpening(a);
		TreeNode n = TCON.SelectedNode;
		// Only nodes directly under CONN are connections. The root and other nodes leave Remove
		// and Open disabled.
		bool sel = n!=null && n.Parent==CONN;
		remove.Enabled = sel;  open.Enabled = sel;
		// The item reads close or open from the connection's current state. ConnectClick then just
		// toggles it.
		open.Text = sel && ((Con)n.Tag).IsOpen ? szConnClose : szConnOpen;
	}
	protected void RemoveClick(object sender,EventArgs e)
	{
		TreeNode n = TCON.SelectedNode;  if(n==null) return;
		// The as-cast skips nodes whose Tag is not a Con.
		Con c = n.Tag as Con; if(c!=null) CONS.Remove(c);
	}
	protected void ConnectClick(object sender,EventArgs e)
	{
		TreeNode n = TCON.SelectedNode;  if(n==null) return;
		Con c = n.Tag as Con; if(c!=null) c.Toggle();
	}
	}
	public class RootMenu : MenuBase
	{
	public RootMenu() {
		Items.Add(expand);  expand.Checked = CONS.expand;  expand.Click += ExpandClick;
	}
	protected Strip.MenuItem expand = new Strip.MenuItem("Expand on Start","Rozviň při startu");
	protected override void OnLangChanged(object sender,EventArgs e)
	{
		((ILangAware)expand).OnLangChanged(sender,e);
		base.OnLangChanged(sender,e);
	}
	protected void ExpandClick(object sender,EventArgs e)
	{
		// Flips the flag that sets whether the tree expands on start, and marks settings dirty so
		// it gets saved.
		expand.Checked = CONS.expand = !CONS.expand;
		STT.IsDirty = true;
	}
	}
	/// <summary>
	/// The byte values 0..6 must stay in this order to match the XmlItem indices on List.
	/// </summary>
	public enum T : byte {
		[Display("Universal","Univerzální")] Universal,
		[Display("Serial Interface (COM/USB)","Sériové rozhraní (COM/USB)")] Serial,
		[Display("GSM CSD/Data Call","GSM CSD/Datové volání")] Dial,
		[Display("UDP/IP Packets","UDP/IP pakety")] UDP,
		[Display("TCP/IP Data Stream","TCP/IP datový proud")] TCP,
		[Display("Tunnel/Link Server (by Device ID)","Tunel/Spojovací server (na výrobní číslo)")] Tunnel,
		[Display("UDP over Tunnel/Link Server","UDP přes Tunel/Spojovací server")] TunnelUdp
	}
	}
	#endregion

	#region GrpIoData
	#region FireGrid Binding Helper Model
	[TypeConverter(typeof(FireListConverter))]
	partial class GrpIoData : FireList<GrpIoData.Data>, IStateView
	{
	public void Init()
	{
		// The grid is unbound and table mode turned off while columns are rebuilt. Binding and
		// table mode come back only after the rows exist.
		FGRID.It = null;
		FGRID.TableMode = false;
		Grid.ColumnCollection col = FGRID.Columns;
		col.Clear();
		// Column layout: 0 header, 1–4 G/M/S/F, 5 header, 6 Input/Output, 7 State, 8 Counter, 9
		// header, 10 Analog, 11 Value. localize addresses columns 6, 7, 8 and 11 by these indices.
		col.Add(" ",30).Header = true;
		col.Add("G",30);	col.Add("M",30);	col.Add("S",30);	col.Add("F",30);
		col.Add(" ",10).Header = true;
		col.Add("Input/Output",140);
		col.Add("State",40);
		col.Add("Counter",80);
		col.Add(" ",10).Header = true;
		col.Add("Analog",100);
		col.Add("Value",60);
		while(Count<32) Add(new Data { idx = Count });
		localize();
		FGRID.TableMode = true;
		FGRID.It = this;
		// Detach removes these same handlers, so Init and Detach should be called in pairs to
		// avoid duplicate subscriptions.
		FGRID.CellClick += CellMouseClick;
		FGRID.MouseMove += GridMouseMove;
		XBOX.Text = "";
		XBOX.ReadOnly = true;
		XBOX.Font = STYLE.MainFont;
	}
	internal void Detach()
	{
		FGRID.It = null;
		FGRID.Columns.Clear();
		FGRID.CellClick -= CellMouseClick;
		FGRID.MouseMove -= GridMouseMove;
		XBOX.Text = "";
		// Returns XBOX to the monospace font that Init replaced with the main font.
		XBOX.Font = STYLE.MonoFont;
	}
	internal void localize()
	{
		Grid.ColumnCollection col = FGRID.Columns;
		// Requires the columns built by Init, since it indexes them directly.
		col[6].Label = Lang.cz ? "Vstup/Výstup" : "Input/Output";
		col[7].Label = Lang.cz ? "Stav" : "State";
		col[8].Label = Lang.cz ? "Čítač" : "Counter";
		col[11].Label = Lang.cz ? "Hodnota" : "Value";
	}	
	Strip.Ctx OutMenu, CntMenu, GrpMenu;
	int menuCol = -1, menuRow = -1;
	}
	#endregion
	#endregion
	
#pragma warning restore
}
