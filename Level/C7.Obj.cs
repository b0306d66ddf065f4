/*
 * Exposes a C7 configuration's sub-collections and lookups, and defines the nested base class Obj
 * for every item that belongs to a C7 root. An Obj without a root buffers its errors locally. When
 * it is attached, those errors are replayed into the root, and the root is pushed down to every
 * child that is exposed through IListSource. Property changes on an attached Obj mark the root
 * dirty, and their notifications are held back while the root's Update flag is set. Also holds the
 * error and load exception types, the WriteContext shared during a write, and CanParams, which
 * maps CAN and ride-event settings onto packed, scaled fields of the root.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Solvario;

namespace Level
{
public partial class C7 : Solvario.Notifying.WithDirtyFlag, IDeserializationCallback, Solvario.IMassUpdate, Solvario.INamed, IC7
{
	#region Sub Root

	/// <summary>
	/// Devices, monitors and actions are read-only getters over the root's own lists. Designers and
	/// the XML layer serialize their contents as named elements instead of replacing the lists.
	/// </summary>
	[XmlE("devices"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(false), ReadOnly(true)]
	public DeviceList Devices	{ get { return devs; } }

	[XmlE("monitors"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(false), ReadOnly(true)]
	public MonitorList Monitors	{ get { return mons; } }

	[XmlE("actions"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(false), ReadOnly(true)]
	public ActList Actions	{ get { return acts; } }

	/// <summary>
	/// Groups and analog inputs are marked XmlNo and Hidden, so neither the XML nor the designer
	/// serialization writes them.
	/// </summary>
	[XmlNo, DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false), ReadOnly(true)]
	public GroupList Groups	{ get { return grps; } }

	[XmlNo, DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false), ReadOnly(true)]
	public SysAins Ains	{ get { return ains; } }

	#endregion

	/// <summary>
	/// At the root, IC7.Root returns the object itself, so a walk upward through IC7.Root stops
	/// here. Deleting does nothing at this level.
	/// </summary>
	C7 IC7.Root
		{ get { return this; } }
	void IC7.Notify(string prop)
		{ OnPropertyChanged(prop); }
	void IC7.Deleting(IC7 obj, string prop)
	{
	}
	internal void Notify(string prop)
		{ OnPropertyChanged(prop); }

	/// <summary>
	/// Looks up an object by its offset in the offs dictionary. It returns null instead of throwing
	/// when no object sits at that offset.
	/// </summary>
	[Browsable(false), XmlNo]
	public Obj this[ushort off]
		{ get { Obj it; return offs.TryGetValue(off, out it) ? it : null; } }

	/// <summary>
	/// Looks up a named item in the space dictionary. An unknown name yields null.
	/// </summary>
	[Browsable(false), XmlNo]
	public Named this[string name]
		{ get { Named it; return space.TryGetValue(name, out it) ? it : null; } }

	/// <summary>
	/// Base class for configuration items owned by a C7. Subclasses implement Read, Prepare and
	/// Write against a Stream, and may override SetRoot, CloneCore and Deleting.
	/// </summary>
	[TypeConverter(typeof(RefConverter)), Editor("", typeof(System.Drawing.Design.UITypeEditor)), Props("")]
	public abstract class Obj : Notifying, IDeserializationCallback, IC7
	{
	#region Error Info

		/// <summary>
		/// Holds errors only while the object has no root. SetRoot replays them into the root and
		/// then clears the list.
		/// </summary>
		public List<ErrorInfo> ErrorList { get; private set; }
		/// <summary>
		/// If the object is attached, the error goes straight to the root's list. Otherwise the
		/// local list is created on first use and the error is kept until a root is assigned.
		/// </summary>
		internal ErrorInfo Error(ErrorCode code, string format, params object[] args)
		{
			if (Root != null)
				return Root.Error(code, format, args);

			if (ErrorList == null)
				ErrorList = new List<ErrorInfo>();
			var it = new ErrorInfo(code, format, args);
			ErrorList.Add(it);
			return it;
		}
		internal ErrorInfo Error(string name, ErrorCode code, string format, params object[] args)
		{
			if (Root != null)
				return Root.Error(name, code, format, args);

			if (ErrorList == null)
				ErrorList = new List<ErrorInfo>();
			var it = new ErrorInfo(name, code, format, args);
			ErrorList.Add(it);
			return it;
		}
		/// <summary>
		/// This overload has no code parameter and always records ErrorCode.Value.
		/// </summary>
		internal ErrorInfo Error(string name, string format, params object[] args)
		{
			if (Root != null)
				return Root.Error(name, ErrorCode.Value, format, args);

			if (ErrorList == null)
				ErrorList = new List<ErrorInfo>();
			var it = new ErrorInfo(name, ErrorCode.Value, format, args);
			ErrorList.Add(it);
			return it;
		}
	#endregion

		/// <summary>
		/// None of these fields is serialized. The root is restored in OnDeserialization, and the
		/// container, offset and tree node are set again by their owners.
		/// </summary>
		[NonSerialized] private C7 _root;
		[NonSerialized] protected internal Solvario.IFireList list;
		/// <summary>
		/// Offset of the object in the written image, assigned during Prepare. ObjectOffset
		/// truncates it to 16 bits.
		/// </summary>
		[NonSerialized] protected internal int off;
		[NonSerialized] public TreeNode node;
		[NonSerialized] protected int minver;

		[Browsable(false), XmlNo]
		public C7 Root	{ get { return _root; } }
		[Browsable(false), XmlNo]
		public Solvario.IFireList Container	{ get { return list; } }
		[Browsable(false), XmlNo]
		public int Index	{ get { return list == null ? -1 : list.IndexOf(this); } }
		[Browsable(false), XmlNo]
		public ushort ObjectOffset	{ get { return (ushort)off; } }
		[Browsable(false), XmlNo]
		public virtual ushort MinimalVersion	{ get { return (ushort)minver; } }
		/// <summary>
		/// Rounds the running offset up to a multiple of 4 and stores the result both in this
		/// object and in the caller's counter. Because + binds tighter than &amp;, 13 becomes (16
		/// &amp; ~3) = 16, and 16 stays 16.
		/// </summary>
		protected void PrepareAdjust4(ref int off)
			{ this.off = off = off+3 &~3; }

		/// <summary>
		/// The setter calls SetRoot only when the root actually changes, so assigning the same root
		/// again does not replay errors or walk the children a second time.
		/// </summary>
		protected internal C7 root
		{
			get { return _root; }
			set { if (root != value) SetRoot(value); }
		}
		/// <summary>
		/// After storing the new root, any buffered errors are re-raised through it with their
		/// original name, code, format and arguments. The local list is then dropped so each error
		/// is reported once.
		/// </summary>
		protected virtual void SetRoot(C7 root)
		{
			_root = root;

			if (ErrorList != null)
			{
				foreach (var it in ErrorList)
					root.Error(it.Name, it.Code, it.Format, it.Args);
				ErrorList = null;
			}

			// Children are reached only through IListSource with ContainsListCollection set. Every
			// element is cast to Obj, so such lists must hold only Obj instances.
			if (this is System.ComponentModel.IListSource)
			{
				var x = this as System.ComponentModel.IListSource;
				if (x != null && x.ContainsListCollection)
					foreach (Obj it in x.GetList())
						it.root = root;
			}
		}
		/// <summary>
		/// Disposing sets root to null, which runs SetRoot and clears the root from every reachable
		/// child as well.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				root = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Holds the references that point at this object. IsReferenced is true while any reference
		/// remains, and GetRefs returns an array copy that callers can enumerate.
		/// </summary>
		[NonSerialized]
		internal RefList refs = new RefList();
		public bool IsReferenced
			{ get { return refs.Count > 0; } }
		public RefList.Ref[] GetRefs()
			{ return refs.ToArray(); }

		public abstract void Read(Stream s);
		public abstract void Prepare(ref int off);
		public abstract void Write(Stream s);

		/// <summary>
		/// The root comes either from a C7 sender or from the parent Obj sender. Every serialized
		/// field implementing IDeserializationCallback is then called with this object as the
		/// sender, which carries the root down the whole tree.
		/// </summary>
		public virtual void OnDeserialization(object sender)
		{
			if (sender is C7)
				root = (C7)sender;
			else if (sender is Obj)
				root = ((Obj)sender).root;

			var fis = TYPE.SerializedFields<IDeserializationCallback>(GetType());
			foreach (var fi in fis)
			{
				var it = (IDeserializationCallback)fi.GetValue(this);
				if (it != null)
					it.OnDeserialization(this);
			}
		}

		/// <summary>
		/// The root is marked dirty on every change. While root.Update is true the event is
		/// swallowed, but an object with no root always raises it.
		/// </summary>
		protected override void OnPropertyChanged(string prop)
		{
			if (root != null)
			{
				root.IsDirty = true;
				if (root.Update)
					return;
			}
			base.OnPropertyChanged(prop);
		}

		/// <summary>
		/// Creates a fresh instance of the same runtime type. With no owner, the clone joins this
		/// object's own container, which must be non-null. With an IListSource owner, it joins that
		/// owner's list. Properties are copied after insertion, then each child is cloned
		/// recursively with the new clone as its owner.
		/// </summary>
		public virtual Obj Clone(object owner = null)
		{
			var type = GetType();
			var it = (Obj)TYPE.New(type);
			if (owner == null)
				list.Add(it);
			else if (owner is System.ComponentModel.IListSource)
				((System.ComponentModel.IListSource)owner).GetList().Add(it);
			CloneCore(it, type, owner);
			var src = this as System.ComponentModel.IListSource;
			if (src != null)
				foreach (Obj child in src.GetList())
					child.Clone(it);
			return it;
		}
		/// <summary>
		/// Name is copied only when an owner is given. A top-level clone placed beside its source
		/// in the same container keeps the name its constructor set.
		/// </summary>
		protected virtual void CloneCore(object it, Type type, object owner)
		{
			CopyProps(this, it, type, owner != null);
		}
		protected static void CopyProps(object src, object dst, bool name = false)
			{ CopyProps(src, dst, src.GetType(), name); }
		/// <summary>
		/// Copies every writable descriptor returned by PropsAttribute.GetDescs for the given type.
		/// The property called Name is skipped unless the name flag is true.
		/// </summary>
		protected static void CopyProps(object src, object dst, Type type, bool name = false)
		{
			foreach (System.ComponentModel.PropertyDescriptor pd in PropsAttribute.GetDescs(type))
				if (!pd.IsReadOnly && (name || pd.Name != "Name"))
					pd.SetValue(dst, pd.GetValue(src));
		}

		C7 IC7.Root
			{ get { return root; } }
		void IC7.Notify(string prop)
			{ OnPropertyChanged(prop); }
		/// <summary>
		/// Routes IC7.Deleting to a virtual method that does nothing by default, so subclasses can
		/// override it.
		/// </summary>
		void IC7.Deleting(IC7 obj, string prop)
			{ Deleting(obj, prop); }
		internal virtual void Deleting(IC7 obj, string prop)
		{
		}
		internal void Notify(string prop)
			{ OnPropertyChanged(prop); }
	}
	/// <summary>
	/// An Exception that carries an error code, an optional item name, and a format string with its
	/// arguments. The base Message keeps the raw format, exposed as Format.
	/// </summary>
	public class ErrorInfo : Exception
	{
		public ErrorCode Code { get; private set; }
		public string Name { get; set; }
		public string Format { get { return base.Message; } }
		public object[] Args { get; private set; }
		/// <summary>
		/// The message is built on first read and then cached. With no arguments the format is
		/// returned unchanged, so braces are not parsed. Otherwise it is formatted with the
		/// invariant culture, for example "Value {0} too big" with Args [5] gives "Value 5 too
		/// big".
		/// </summary>
		public override string Message {
			get {
				if (_message == null)
					_message = (Args == null || Args.Length == 0) ? Format : string.Format(System.Globalization.CultureInfo.InvariantCulture, Format, Args);
				return _message;
			}
		}
		string _message;

		internal ErrorInfo(ErrorCode code, string format, params object[] args) : base(format)
			{ Code = code; Args = args; }
		internal ErrorInfo(string name, ErrorCode code, string format, params object[] args) : base(format)
			{ Name = name; Code = code; Args = args; }
	}

	/// <summary>
	/// IOException types thrown when a configuration file fails to load. Each one carries a fixed
	/// message.
	/// </summary>
	public class BadSignature : IOException {
		public BadSignature() : base("Bad file signature")	{ }
	}
	public class BadMagicNumber : IOException {
		public BadMagicNumber() : base("Bad magic number")	{ }
	}
	/// <summary>
	/// Keeps the version value that was rejected so callers can report it.
	/// </summary>
	public class BadVersion : IOException {
		public ushort Version	{ get { return ver; } }
		ushort ver;
		public BadVersion(ushort ver) : base("Bad version")	{ this.ver = ver; }
	}
	/// <summary>
	/// The offending size is stored in a private field behind the message, and the four subclasses
	/// below supply the text.
	/// </summary>
	public class BadSize : IOException {
		uint size;
		public BadSize(uint size, string message) : base(message)	{ this.size = size; }
	}
	public class StaticTooSmall : BadSize {
		public StaticTooSmall(uint size) : base(size, "Static too small")	{ }
	}
	public class StaticTooBig : BadSize {
		public StaticTooBig(uint size) : base(size, "Static too big")	{ }
	}
	public class DynamicTooSmall : BadSize {
		public DynamicTooSmall(uint size) : base(size, "Dynamic too small")	{ }
	}
	public class DynamicTooBig : BadSize {
		public DynamicTooBig(uint size) : base(size, "Dynamic too big")	{ }
	}

	/// <summary>
	/// State shared across one write pass. It holds the first and the previous object for each item
	/// kind, plus running indexes, counters, the minimal firmware version and an extension offset.
	/// </summary>
	internal class WriteContext
	{
		public Sender fstSender, prevSender;
		public Logic fstLogic, prevLogic;
		public GpsPoly fstPoly, prevPoly;
		public NrfCard fstNrfCard, prevNrfCard;
		public NrfSensor fstNrfSensor, prevNrfSensor;
		public BleDoor fstBleDoor, prevBleDoor;
		public BleBeacons fstBeacon, prevBeacon;
		public BleThermo fstBleTemp, prevBleTemp;
		public BleFuel fstBleFuel, prevBleFuel;
		public EyeSensor fstEyeSensor, prevEyeSensor;
		public BleMultiSense fstLvlSensor, prevLvlSensor;
		public BleFilter fstBleFilter, prevBleFilter;
		public int stmidx, btmidx;
		public int gpsmon, logic, ainmon, cntmon;
		public ushort minver;
		public ushort extoff;

		/// <summary>
		/// Seeds minver from the configuration's MinimalVersion and registers itself as cfg.wrctx,
		/// so code reached from the configuration during the write can find it.
		/// </summary>
		internal WriteContext(C7 cfg)
		{
			minver = cfg.MinimalVersion;
			cfg.wrctx = this;
		}
	}

	[Solvario.Display("CAN Bus + 3D Sensor", "CAN Bus a 3D senzor")]
	[Solvario.Props(".")]
	public partial class CanParams : Params
	{
		/// <summary>
		/// Holds no settings of its own. Every property reads and writes fields of the root C7
		/// through Set, passing the property name.
		/// </summary>
		internal CanParams(C7 root) { this.root = root; }

		[Solvario.Display("CAN Bus Speed", "Komunikační rychlost CAN BUS")]
		[Solvario.XmlA("can")]
		[Solvario.Default(CS.Disable)]
		[Solvario.GridAttribute(Ex = true)]
		public CS CanSpeed {
			// The CanSpeed enum is stored as a single byte in canbus.
			get { return (CS)root.canbus; }
			set { Set("CanSpeed", ref root.canbus, (byte)value); }
		}
		[Solvario.Display("CAN Bus Mode", "CAN Bus: režim")]
		[Solvario.XmlA("canmde")]
		[Solvario.Default(CM.Basic)]
		[Solvario.GridAttribute(Ex = true, Odd = false)]
		public CM CanMode {
			get { return (CM)root.canmde; }
			set { Set("CanMode", ref root.canmde, (byte)value); }
		}
		[Solvario.Display("Source Address", "Adresa zdroje")]
		[Solvario.XmlA("canadr")]
		[Solvario.Default((byte)0)]
		[Solvario.HelpAttribute("251 = Data Logger")]
		public byte CanAddr {
			get { return root.ext.canAddress; }
			// Addresses below 128 are stored as 0, so 100 becomes 0 while 251 is kept.
			set { Set("CanAddr", ref root.ext.canAddress, value < 128 ? (byte)0 : value); }
		}
		[Solvario.Display("Addresses for SOFT Query [HEX]", "Adresy pro zjišťování verze [HEX]")]
		[Solvario.XmlNo, TypeConverter(typeof(Solvario.ByteArrayConverter))]
		public byte[] CanSwAddrs {
			// Returns a new array holding the first canSwCnt bytes, so edits to the returned array
			// do not reach the root.
			get {
				var it = new byte[root.ext.canSwCnt];
				Array.Copy(root.ext.canSwAdr, 0, it, 0, it.Length);
				return it;
			}
			set {
				// Changes are detected by comparing the converter's string forms. At most 32
				// addresses are kept, copied into a fresh zero-padded 32-byte buffer, so 40
				// addresses keep only the first 32. The change event is raised only when something
				// differs.
				if (Solvario.ByteArrayConverter.Convert(CanSwAddrs) != Solvario.ByteArrayConverter.Convert(value)) {
					root.ext.canSwCnt = (byte)Math.Min(32, value.Length);
					var sw = new byte[32];
					Array.Copy(value, 0, sw, 0, root.ext.canSwCnt);
					root.ext.canSwAdr = sw;
					OnPropertyChanged("CanSwAddrs");
				}
			}
		}
		[XmlE("canswa"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Solvario.Default("")]
		public string CanSwAddrsStr {
			get { return Solvario.ByteArrayConverter.Convert(CanSwAddrs); }
			set { CanSwAddrs = Solvario.ByteArrayConverter.Convert(value); }
		}

		[Solvario.Display("CAN BUS Passive Mode", "Pasivní režim CAN BUS")]
		[Solvario.XmlA("passive")]
		[Solvario.Default(false)]
		[Solvario.HelpAttribute("Yes: Unit will disable its CAN TX pin (listen-only mode).\n No: Unit will confirm received packets (and can ask for error codes if configured).", "Ano: Jednotka si vypne vysílací pin CAN TX (pouze příjem).\n Ne: Jednotka bude potvrzovat přijetí zpráv (a může se dotazovat na chybové kódy).")]
		[Solvario.GridAttribute(Ex = true)]
		public bool CanPassive {
			// Each boolean flag in canflg is set with OR or cleared with AND-NOT through ushort
			// casts, so the other bits are kept.
			get { return (root.canflg & CF.Passive) != 0; }
			set { Set("CanPassive", ref root.canflg, (CF)(value ? (ushort)root.canflg | (ushort)CF.Passive : (ushort)root.canflg &~ (ushort)CF.Passive)); }
		}
		[Solvario.Display("CAN BUS Forced Mode", "Vynucený režim CAN BUS")]
		[Solvario.XmlA("canforce")]
		[Solvario.Default(false)]
		[Solvario.HelpAttribute("Yes: Skip rate-check protection sequence. Use with caution and only when trully needed, mostly for direct connect (e.g. fuel level meter).\n No: Start in passive/listen-only mode until a message is successfully received (requires some other devices already communicating on the bus).", "Ano: Přeskočit kontrolu rychlosti. Používejte jen v případě nutnosti, většinou jen pro přímé spojení, např. s hladinoměrem.\n Ne: Začít v pasivním režimu (pouze příjem) a čekat na úspěšný příjem zprávy (vyžaduje aby na sběrnici komunikovala jiná zařízení).")]
		[Solvario.GridAttribute(Ex = true, Odd = false, Advanced = true)]
		public bool CanForce {
			// Reads true only when the byte is exactly 202. Any other stored value reads false,
			// and setting the property stores 202 or 0.
			get { return root.canforce == 202; }
			set { Set("CanForce", ref root.canforce, value ? (byte)202 : (byte)0); }
		}
		[Solvario.Display("CAN Open Timing (GC075 8xx)", "Časování CAN Open (GC075 8xx)")]
		[Solvario.XmlA("canOpen")]
		[Solvario.Default(false)]
		[Solvario.HelpAttribute("Yes: Sample near 85%. No: Sample near 60%. (GC075 only)", "Ano: Samplování na 85%. Ne: Samplování na 60%. (Pouze pro GC075)")]
		[Solvario.GridAttribute(Odd = false, Advanced = true)]
		public bool CanOpen {
			get { return (root.canflg & CF.CanOpen) != 0; }
			set { Set("CanOpen", ref root.canflg, (CF)(value ? (ushort)root.canflg | (ushort)CF.CanOpen : (ushort)root.canflg &~ (ushort)CF.CanOpen)); }
		}
		[Solvario.Display("Input from Engine Speed (GC075 8xx)", "Vstup dle otáček motoru (GC075 8xx)")]
		[Solvario.XmlA("caneng")]
		[Solvario.Default(false)]
		[Solvario.HelpAttribute("Yes: First input on GC075 CAN will correspond to non-zero engine speed.\n No: Any data triggers high level.", "Ano: První vstup na GC075 CAN bude odrážet nenulovost otáček motmoru.\n Ne: Jakákoliv data nastaví vysokou úroveň.")]
		public bool CanEngIo {
			get { return (root.canflg & CF.EngSpdIo) != 0; }
			set { Set("CanEngIo", ref root.canflg, (CF)(value ? (ushort)root.canflg | (ushort)CF.EngSpdIo : (ushort)root.canflg &~ (ushort)CF.EngSpdIo)); }
		}
		[Solvario.Display("Global Speed Source", "Globální zdroj rychlosti")]
		[Solvario.XmlA("spdsrc")]
		[Solvario.Default(CSS.Old)]
		public CSS CanSpdSrc {
			// The speed source occupies bits 2 and 3 of canflg, so canflg 0x000C reads as 3. The
			// setter clears those two bits and ORs in the value shifted left by 2.
			get { return (CSS)((byte)(ushort)root.canflg >> 2 & 3); }
			set { Set("CanSpdSrc", ref root.canflg, (CF)(((ushort)root.canflg &~ (3<<2)) | ((byte)value<<2))); }
		}
		[Solvario.Display("Speed from TCO", "Rychlost z tachografu")]
		[Solvario.XmlA("tcospd")]
		[Solvario.Default(false)]
		[Solvario.HelpAttribute("Yes: Will use speed from message FE6C TCO1. No: Will use speed from FEF1. (FMS only)", "Ano: Použije rychlost ze zprávy FE6C TCO1. Ne: Použije rychlost z FEF1. (Pouze FMS)")]
		[Solvario.GridAttribute(Odd = false)]
		public bool CanTcoSpd {
			get { return (root.canflg & CF.TcoSpeed) != 0; }
			set { Set("CanTcoSpd", ref root.canflg, (CF)(value ? (ushort)root.canflg | (ushort)CF.TcoSpeed : (ushort)root.canflg &~ (ushort)CF.TcoSpeed)); }
		}
		[Solvario.Display("Driver ID in records", "Identifikátor řidiče v záznamech")]
		[Solvario.XmlA("recDrvId")]
		[Solvario.Default(false)]
		[Solvario.GridAttribute(Odd = false)]
		public bool RecDrvId {
			get { return (root.canflg & CF.RecDrvId) != 0; }
			set { Set("RecDrvId", ref root.canflg, (CF)(value ? (ushort)root.canflg | (ushort)CF.RecDrvId : (ushort)root.canflg &~ (ushort)CF.RecDrvId)); }
		}
		[Solvario.Display("Shorten Driver ID", "Zkracuj Identifikátor řidiče")]
		[Solvario.XmlA("shortDrvId")]
		[Solvario.Default(false)]
		[Solvario.GridAttribute(Odd = false)]
		public bool ShortDrvId {
			get { return (root.canflg & CF.ShortDrvId) != 0; }
			set { Set("ShortDrvId", ref root.canflg, (CF)(value ? (ushort)root.canflg | (ushort)CF.ShortDrvId : (ushort)root.canflg &~ (ushort)CF.ShortDrvId)); }
		}
		[Solvario.Display("Ambient Air Temerature", "Teplota vzduchu")]
		[Solvario.XmlA("airtmp")]
		[Solvario.Default(false)]
		[Solvario.HelpAttribute("Query Ambient Air Temperature from FMS AMB FEF5", "Získat teplotu vzduchu ze zprávy FMS AMB FEF5")]
		public bool CanAirTmp {
			get { return (root.canflg & CF.AirTemp) != 0; }
			set { Set("CanAirTmp", ref root.canflg, (CF)(value ? (ushort)root.canflg | (ushort)CF.AirTemp : (ushort)root.canflg &~ (ushort)CF.AirTemp)); }
		}
		[Solvario.Display("Vehicle Weight", "Hmotnost vozidla")]
		[Solvario.XmlA("weight")]
		[Solvario.Default(true)]
		[Solvario.HelpAttribute("Query Gross Combination Vehicle Weight from FMS CVW FE70", "Získat hmotnost vozidla ze zprávy FMS CVW FE70")]
		public bool Weight {
			// Inverted flag: the NoWeight bit being clear means true, which agrees with the
			// default of true for a zeroed field.
			get { return (root.canflg & CF.NoWeight) == 0; }
			set { Set("Weight", ref root.canflg, (CF)(value ? (ushort)root.canflg & ~(ushort)CF.NoWeight : (ushort)root.canflg | (ushort)CF.NoWeight)); }
		}
		[Solvario.Display("Hybrid Odometer", "Hybridní tachometr")]
		[Solvario.XmlA("canHyOdo")]
		[Solvario.Default(false)]
		[Solvario.HelpAttribute("Get kilometers from FMS (IRQ) and count meters based on GPS", "Kilometry z FMS (IRQ) a metry z GPS")]
		public bool HybridTacho {
			get { return (root.canflg & CF.HybridTacho) != 0; }
			set { Set("HybridTacho", ref root.canflg, (CF)(value ? (ushort)root.canflg | (ushort)CF.HybridTacho : (ushort)root.canflg &~ (ushort)CF.HybridTacho)); }
		}
		/// <summary>
		/// A read-only, always-empty property kept out of XML and marked Grid(Empty = true).
		/// </summary>
		[XmlNo, Solvario.Display(" ")]
		[Solvario.Default("")]
		[ReadOnly(true), Solvario.Grid(Empty = true), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string _RDEVT { get { return ""; } }
		[Solvario.Display("Ride Events", "Události jízdy")]
		[Solvario.XmlA("rdevt")]
		[Sms("drvEvts")]
		[Solvario.Default(false)]
		[Solvario.HelpAttribute("Since FW 4.19.", "Od FW 4.19.")]
		[Solvario.GridAttribute(Ex = true)]
		public bool RideEvts {
			// Ride-event flags live in root.F rather than canflg.
			get { return (root.F & F2.DrvEvts) != 0; }
			set { Set("RideEvts", ref root.F, value ? root.F | F2.DrvEvts : root.F &~ F2.DrvEvts); }
		}

		[Solvario.Display("CAN BUS Events", "Události CAN BUS")]
		[Solvario.XmlA("rdeCan")]
		[Sms("canEvts")]
		[Solvario.Default(true)]
		[Solvario.HelpAttribute("No: Will disable RDE#0..4&6. RDE#5 High speed will still be evaluated.", "Ne: Vypne události RDE#0..4&6. RDE#5 Vysoká rychlost bude nadále vyhodnocována.")]
		public bool RdeCan {
			// Inverted through RdeNoCan, so a cleared bit means CAN events are on.
			get { return (root.F & F2.RdeNoCan) == 0; }
			set { Set("RdeCan", ref root.F, value ? root.F &~ F2.RdeNoCan : root.F | F2.RdeNoCan); }
		}
		[Solvario.Display("Additional Data in Records", "Zapisovat doplňková data")]
		[Solvario.XmlA("recMore")]
		[Solvario.Default(false)]
		public bool RecMore {
			// Stored in the geFlags byte, not in canflg.
			get { return (root.geFlags & GE.RecMore) != 0; }
			set { Set("RecMore", ref root.geFlags, (byte)(value ? root.geFlags | GE.RecMore : root.geFlags &~ GE.RecMore)); }
		}
		[Solvario.Display("Record 41 (RDE2)", "Záznam 41 (RDE2)")]
		[Solvario.XmlA("rec41")]
		[Solvario.Default(false)]
		public bool Rec41 {
			get { return (root.canflg & CF.Rde41) != 0; }
			set { Set("Rec41", ref root.canflg, (CF)(value ? (ushort)root.canflg | (ushort)CF.Rde41 : (ushort)root.canflg &~ (ushort)CF.Rde41)); }
		}

		/// <summary>
		/// The getter reads the stored byte in units of 10 seconds, so a stored 30 gives the
		/// default of 300 s.
		/// </summary>
		[Solvario.Display("Idle running time above [s]", "Doba volnoběhu nad [s]")]
		[Solvario.XmlA("idleTime")]
		[Solvario.Default(300f)]
		[Solvario.HelpAttribute("RDE#1: Zero speed and non-zero engine revolutions. Disable by zero or 255.", "RDE#1: Nulová rychlost a nenulové otáčky motoru. Vypnete nulou nebo 255.")]
		public float IdleTime
			{ get { return root.deIdleTime * 10; } set { Set("IdleTime", ref root.deIdleTime, value.b(0.1f)); } }
		/// <summary>
		/// Clutch and brake thresholds are stored directly as byte seconds or km/h, without
		/// scaling.
		/// </summary>
		[Solvario.Display("Clutch pressed longer than [s]", "Spojka sešlápnuta déle než [s]")]
		[Solvario.XmlA("clutchTm")]
		[Solvario.Default((byte)10)]
		[Solvario.HelpAttribute("RDE#3. Disable by zero or 255.", "RDE#3. Vypnete nulou nebo 255.")]
		public byte ClutchTm
			{ get { return root.deClutchTm; } set { Set("ClutchTm", ref root.deClutchTm, value); } }
		[Solvario.Display("Braking time above [s]", "Doba brždění nad [s]")]
		[Solvario.XmlA("brakeTime")]
		[Solvario.Default((byte)15)]
		[Solvario.HelpAttribute("RDE#0. Disable by value 255", "RDE#0. Vypnete hodnotou 255")]
		public byte BrakeTime
			{ get { return root.deBrakeTime; } set { Set("BrakeTime", ref root.deBrakeTime, value); } }
		[Solvario.Display("...and speed above [km/h]", "...při rychlosti nad [km/h]")]
		[Solvario.XmlA("brakeSpeed")]
		[Solvario.Default((byte)30)]
		[Solvario.HelpAttribute("RDE#0. Disable by value 255", "RDE#0. Vypnete hodnotou 255")]
		[Solvario.GridAttribute(Odd = false)]
		public byte BrakeSpeed
			{ get { return root.deBrakeSpd; } set { Set("BrakeSpeed", ref root.deBrakeSpd, value); } }
		[Solvario.Display("High revolutions above [rpm]", "Vysoké otáčky nad [rpm]")]
		[Solvario.XmlA("highRpm")]
		[Solvario.Default((ushort)1600)]
		[Solvario.HelpAttribute("RDE#2. Disable by zero or 12750", "RDE#2. Vypnete nulou nebo 12750")]
		public ushort HighRpm {
			// Stored in 50 rpm steps, rounded to the nearest step by adding 25 and capped at 255,
			// which is 12750 rpm. For example 1620 gives 32 and reads back as 1600, and 1630 gives
			// 33 and reads back as 1650.
			get { return (ushort)(root.deHighRpm * 50); }
			set { Set("HighRpm", ref root.deHighRpm, (byte)Math.Min(255, (value + 25) / 50)); }
		}
		[Solvario.Display("...and time above [s]", "...po dobu nejméně [s]")]
		[Solvario.XmlA("rpmTime")]
		[Solvario.Default(0.5f)]
		[Solvario.GridAttribute(Odd = false)]
		public float RpmTime {
			// The stored byte is in tenths of a second, so the default of 0.5 s reads from a
			// stored 5.
			get { return root.deRpmTime * 0.1f; }
			set { Set("RpmTime", ref root.deRpmTime, value.b(10f)); }
		}
		[Solvario.Display("...restart after [s]", "...znovu kontrolovat za [s]")]
		[Solvario.XmlA("rpmDelay")]
		[Solvario.Default(5f)]
		[Solvario.GridAttribute(Odd = false)]
		public float RpmDelay {
			get { return root.deRpmDelay * 0.1f; }
			set { Set("RpmDelay", ref root.deRpmDelay, value.b(10f)); }
		}
		[Solvario.Display("...acc. pedal at least [%]", "...plynový pedál nejméně [%]")]
		[Solvario.XmlA("rpmPedal")]
		[Solvario.Default(0f)]
		[Solvario.GridAttribute(Odd = false)]
		public float RpmPedal {
			// Both pedal thresholds read in 0.4 % steps, so MinAccel's default of 90 % reads from
			// a stored 225.
			get { return root.deHiRpmPedal * 0.4f; }
			set { Set("RpmPedal", ref root.deHiRpmPedal, value.b(2.5f)); }
		}
		[Solvario.Display("Acceleration pedal above [%]", "Plynový pedál nad [%]")]
		[Solvario.XmlA("minAccel")]
		[Solvario.Default(90f)]
		[Solvario.HelpAttribute("RDE 4")]
		public float MinAccel
			{ get { return root.deMinAccel * 0.4f; } set { Set("MinAccel", ref root.deMinAccel, value.b(2.5f)); } }
	}
}
}
