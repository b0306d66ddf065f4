/*
 * Models the C7 phone/IP book: the phone numbers, phone groups and sender entries it stores, and
 * the fixed server and link pseudo-entries that references can point to. Each stored entry reads
 * itself from a binary image. Before writing, Prepare advances a running offset for every entry,
 * and Write then emits the bytes at those offsets. Prepare must therefore run over all entries
 * before any Write, because each Sender's Prepare patches the link field of the sender before it.
 * Book.Read rebuilds the list from an offset table and picks each entry's class by its leading
 * type byte. The converter and descriptor classes expose the entries and group numbers as
 * property-grid rows. IOList reports its input and output counts by unit type.
 */
namespace Level {
	using Solvario;
	using static Solvario.Notifying;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using System.Text.RegularExpressions;
	using Drawing = System.Drawing;
	using Serializable = System.SerializableAttribute;

	//----------------------------------------------------------------------------

	public partial class C7 {

		public partial class Sender : GsmAddr {
			/// <summary>
			/// Changing the port also sets addr back to null, but only when Set reports that the
			/// value actually changed.
			/// </summary>
			[XmlNo][Browsable(false)]
			public ushort IpPort {
				get { return port; }
				set { if (Set(ref port, value)) addr = null; }
			}
			//--------------------------------------------------------------------
			public override void Read(Stream s) {
				// Book.Read has already consumed the type byte, so this starts at the name. The 8
				// name bytes plus the one discarded byte match the 9 name bytes Write emits after
				// its type byte.
				Name = ARR.str(s, 8);
				ARR.b(s);
				nxoff = ARR.w(s);
				ip = ARR.u(s);
				port = ARR.w(s);
				act.Read(s);
				ARR.skip(s, 8);
				flags = ARR.w(s);
				shome = ARR.w(s);
				svip = ARR.w(s);
				sroam = ARR.w(s);
				bhome = ARR.u(s);
				bvip = ARR.u(s);
				broam = ARR.u(s);
			}
			/// <summary>
			/// Links the senders into a chain through the shared root.wrctx. The previous sender's
			/// nxoff receives this sender's aligned offset, and the first sender is remembered.
			/// Senders must be prepared in their write order.
			/// </summary>
			public override void Prepare(ref int off) {
				PrepareAdjust4(ref off);
				if (root.wrctx.prevSender != null)
					root.wrctx.prevSender.nxoff = (ushort)off;
				if (root.wrctx.fstSender == null)
					root.wrctx.fstSender = this;
				root.wrctx.prevSender = this;
				// This is cleared here so the last sender in the chain keeps 0. A later sender's
				// Prepare overwrites it with the next offset.
				nxoff = 0;
				// Reserves a fixed 48-byte record after the 4-byte alignment.
				off += 48;
			}
			public override void Write(Stream s) {
				ARR.str(ARR.b(s, OID.SENDER), name, 9);
				ARR.w(s, nxoff);
				ARR.w(ARR.u(s, ip), port);
				act.Write(s);
				// The two zero uints fill the 8 bytes that Read skips before flags.
				ARR.w(ARR.u(ARR.u(s, 0), 0), flags);
				ARR.w(ARR.w(ARR.w(s, shome), svip), sroam);
				ARR.u(ARR.u(ARR.u(s, bhome), bvip), broam);
			}
		}

		//--------------------
		[XmlNameAttribute("phgroup")]
		[DisplayAttribute("Phone Group", "Tel. čísla")]
		[SmsCmdsAttribute(new string[] {
			"*", "comma-separated list of all numbers (first 16) if capacity is not more than 8", "seznam všech čísel (prvních 16), oddělený čárkou, pokud však kapacita nepřevyšuje 8",
			".all", "comma-separated list of all numbers (first 16) [FW 5.10]","seznam všech čísel (prvních 16), oddělený čárkou [FW 5.10]",
			".\\i n\\i0", "phone number at position \\i n \\i0 (1-based)", "tel. číslo na pocizi \\i n \\i0 (od jedné)",
			".add n1\\i ,n2,...\\i0", "add phone number to group (returns last 16) [FW 5.10]", "přidej tel. číslo (vrací posledních 16) [FW 5.10]",
			".rem, .remove, .del, .delete, .erase n1\\i ,n2,...\\i0", "remove phone number to group (erase the matching slots; returns last 16) [FW 5.10]", "odeber tel. číslo (vymaž odpovídající pozice; vrací posledních 16) [FW 5.10]",
		})]
		public class PhoneGroup : PhoneBaseEx {
			// One slot per group position. The array length is the group's capacity, and slots may
			// be null; Write encodes a null slot as an all-0xFF record.
			protected string[] numbers;
			protected readonly Ref<Program> onLong, onShort;
			[NonSerialized]
			internal PropertyDescriptor[] props;

			public PhoneGroup() : this(1) { }
			// minver 501 is the minimum version stored for this entry type.
			public PhoneGroup(int capacity) {
				minver = 501;
				numbers = new string[capacity];
				onLong = new Ref<Program>(this, "OnLong");
				onShort = new Ref<Program>(this, "OnShort");
			}
			protected override string acronym { get { return "phg"; } }
			[DefaultAttribute(null)]
			[XmlNo]
			[DisplayAttribute("Long Call/Ring", "Dlouhé volání")]
			public Program OnLong {
				get { return onLong; }
				set { onLong.Set(value); }
			}
			[DefaultAttribute("")]
			[XmlA("long")]
			[Browsable(false)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public string OnLongName {
				get { return onLong.Name; }
				set { onLong.Name = value; }
			}
			[DefaultAttribute(null)]
			[XmlNo]
			[GridAttribute(Odd=false)]
			[DisplayAttribute("Short Call/Ring", "Krátké prozvonění")]
			public Program OnShort {
				get { return onShort; }
				set { onShort.Set(value); }
			}
			[DefaultAttribute("")]
			[XmlA("short")]
			[Browsable(false)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public string OnShortName {
				get { return onShort.Name; }
				set { onShort.Name = value; }
			}
			[DefaultAttribute(1)]
			[XmlA("count")]
			[GridAttribute(Refresh="!")]
			[RefreshProperties(RefreshProperties.All)]
			[DisplayAttribute("Count/Capacity", "Počet/Kapacita")]
			public int Count {
				get { return numbers.Length; }
				// The value is clamped to 1..2000. Existing numbers are kept up to the new length,
				// so shrinking from 5 to 3 drops the last two and growing leaves null slots.
				// Clearing props makes PhnCvt rebuild one grid row per slot.
				set {
					// stick underneath our maximum of 2000
					if (value > 2000) value = 2000;
					// no empty groups, keep that minimum
					if (value <= 0) value = 1;
					// avoid unnecessary work
					if (value == numbers.Length) return;
					// kickstart the property descriptors to get regenerated
					props = null;
					var arr = new string[value];
					ARR.CopyTo(numbers, arr, 0, Math.Min(arr.Length, numbers.Length));
					numbers = arr;
					OnPropertyChanged("Count");
					// The group's byte size is 16 + 8 per slot, so any capacity change alters the
					// image size.
					if (root != null)
						root.MarkSizeDirty(true);
				}
			}
			[XmlE("numbers")]
			[Browsable(false)]
			[GridAttribute(Refresh = "!")]
			[RefreshProperties(RefreshProperties.All)]
			[TypeConverter(typeof(StringListConverter))]
			public string[] Numbers {
				get { return numbers; }
				// A new array may differ in length, so the cached per-number descriptors are
				// dropped.
				set { if (Set(ref numbers, value)) props = null; }
			}
			[XmlNo][Browsable(false)]
			public override bool IsIp {
				get { return false; }
			}
			[XmlNo][Browsable(false)]
			public override bool IsPhone {
				get { return true; }
			}
			//--------------------------------------------------------------------
			public void NotifyNumbers() {
				// Call this after editing elements of Numbers in place. That kind of edit does not
				// go through a setter, so the descriptor cache would otherwise keep the old rows.
				props = null;
				Notify(null);
			}
			// Accepts an optional leading D, an optional '+', then only digits or '?'.
			// "+420123456789" and "D123" match, while "12#3" does not.
			public static Regex PATTERN = new Regex(@"^D?\+?[0-9?]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			// The header holds the name, the long and short program references, and a word count.
			// Each number then occupies exactly 8 bytes of packed nibbles.
			public override void Read(Stream s) {
				Name = ARR.str(s, 8);
				ARR.b(s);
				onLong.Read(s);
				onShort.Read(s);
				numbers = new string[ARR.w(s)];
				var sb = new StringBuilder();
				for (int i = 0; i < numbers.Length; i++) {
					int j = 0;
					// Each byte carries two symbols, high nibble first. 0-9 are digits, 10 is '?',
					// 11 '#', 12 '*', 13 'D', 14 '+', and 15 ends the number. For example, E4 20
					// FF... reads as "+420".
					for (; j < 8; ) {
						j++;
						var v = ARR.b(s);
						var ch = (byte)(v >> 4);
						v &= 15;
						// A high nibble of 11 followed by a low 15 at the very start decodes as
						// "-", which is the form Write gives a lone "-". Anywhere else 11 means
						// '#'.
						if (ch < 10) sb.Append((char)('0' + ch));
						else if (ch == 15) break;
						else if (ch == 14) sb.Append('+');
						else if (ch == 13) sb.Append('D');
						else if (ch == 12) sb.Append('*');
						else if (ch == 11) sb.Append(v == 15 && sb.Length == 0 ? '-' : '#');
						else sb.Append('?');
						if (v < 10) sb.Append((char)('0' + v));
						else if (v == 15) break;
						else if (v == 14) sb.Append('+');
						else if (v == 13) sb.Append('D');
						else if (v == 12) sb.Append('*');
						else if (v == 11) sb.Append('#');
						else sb.Append('?');
					}
					// j counts bytes consumed, including the byte holding the terminator. The
					// remaining bytes of the 8-byte slot are read and discarded so the stream
					// lands on the next number.
					for (; j < 8; j++) ARR.b(s);
					numbers[i] = sb.ToString();
					sb.Length = 0;
				}
			}
			public override void Prepare(ref int off) {
				// The header is 16 bytes, plus 8 per slot. A capacity of 4 takes 16 + 32 = 48
				// bytes.
				off += 16 + numbers.Length * 8;
			}
			public override void Write(Stream s) {
				// The field order here must mirror Read, which sees everything after the type
				// byte.
				ARR.str(ARR.b(s, OID.PHGROUP), name, 9);
				onLong.Write(s);
				onShort.Write(s);
				ARR.w(s, numbers.Length);
				// This buffer is reused for every number. Each pass rewrites all 8 bytes, either
				// through a high-nibble store or the 0xFF padding.
				var bytearr = new byte[8];
				foreach (var str in numbers) {
					// j is the byte index and k the character index. state is -1 before any nibble
					// is stored, 0 when a high nibble waits for its low half, and 1 after a full
					// byte.
					int j = 0, k = 0, state = -1;
					if (str != null)
						while (j < 8 && k < str.Length) {
							var ch = str[k++];
							byte @byte;
							// The prefix rules apply only before any nibble is stored. A leading
							// "+" or "00" becomes 14, a 'D' becomes 13, and a "-" that is the only
							// encoded character becomes 11. Unrecognised characters are skipped
							// without changing state.
							if (state < 0 && ch == '+') @byte = 14;
							else if (state < 0 && ch == '0' && k < str.Length && str[k] == '0') { @byte = 14; k++; }
							else if (state < 0 && (ch == 'D' || ch == 'd')) @byte = 13;
							else if (state < 0 && ch == '-' && k == str.Length) @byte = 11;
							else if (ch >= '0' && ch <= '9') @byte = (byte)(ch - '0');
							else if (ch == '?') @byte = 10;
							else if (ch == '#') @byte = 11;
							else if (ch == '*') @byte = 12;
							else if (ch == '+') @byte = 14;
							else continue;
							// Completing a byte ANDs in the low nibble, which works because the
							// pending byte was stored with low bits 0xF. '+','4' gives 0xEF then
							// 0xE4.
							if (state == 0) {
								state = 1;
								bytearr[j++] &= (byte)(@byte | 0xf0);
							} else {
								state = 0;
								// Storing the high nibble with 0xF below means a number that ends
								// here already carries its terminator. "0042" encodes as E4 2F
								// FF....
								bytearr[j] = (byte)((@byte << 4) | 0x0f);
							}
						}
					// A half-filled byte is kept, and its 0xF low half serves as the end mark. At
					// most 16 symbols fit; extra characters are dropped.
					if (state == 0) j++;
					while (j < 8) bytearr[j++] = 0xff;
					s.Write(bytearr, 0, 8);
				}
			}

		}

		//--------------------
		[PropsAttribute("")]
		public abstract class ServerBase : GsmAddr {
			/// <summary>
			/// The server pseudo-entries have empty Read/Prepare/Write, so they take no space in
			/// the image. They exist only as reference targets.
			/// </summary>
			protected override string acronym { get { return "server"; } }
			[XmlNo][Browsable(false)]
			public override bool IsIp {
				get { return true; }
			}
			[XmlNo][Browsable(false)]
			public override bool IsData {
				get { return false; }
			}
			[XmlNo][Browsable(false)]
			public override bool CanHaveAction {
				get { return false; }
			}
			public override void Read(Stream s) {
			}
			public override void Prepare(ref int off) {
			}
			public override void Write(Stream s) {
			}
			/// <summary>
			/// The off passed in (1 to 5) identifies the fixed server. RefIp matches stored
			/// references against these small values.
			/// </summary>
			protected ServerBase(C7 root, int off) {
				this.off = off;
				SetRoot(root);
			}
			protected ServerBase(C7 root, int off, int minver) {
				this.off = off;
				this.minver = minver;
				SetRoot(root);
			}
		}

		//--------------------
		[PropsAttribute("")]
		public class MainServer : ServerBase {
			public MainServer(C7 root) : base(root, 1) { }
			public override string Addr {
				get {
					// When root.crIp is 0, the address of whatever root.server refers to is shown,
					// or "" if it is unset. A self-reference shows an error text instead of
					// recursing. Otherwise root.CrServer is used.
					return root.crIp == 0 ? (root.server.obj != this ? root.server.obj?.Addr ?? "" : "!! error: self-reference !!") : root.CrServer;
				}
				set { }
			}
			public override string Name {
				// While Lang.Serializing is set, the short token is returned instead of the
				// localized display name.
				get { return !Lang.Serializing ? Lang.cz ? "[Hlavní server]" : "[Main Server]" : "[server]"; }
				set { }
			}
		}

		//--------------------
		[PropsAttribute("")]
		public class OnlineServer : ServerBase {
			public OnlineServer(C7 root) : base(root, 2) { }
			public override string Addr {
				// The rule is the same as for MainServer, but without the crIp check.
				get { return root.server.obj != this ? root.server.obj?.Addr ?? "" : "!! error: self-reference !!"; }
				set { }
			}
			public override string Name {
				get { return !Lang.Serializing ? Lang.cz ? "[Online server]" : "[Online Server]" : "[online]"; }
				set { }
			}
		}

		//--------------------
		[PropsAttribute("")]
		public class ConfirmServer : ServerBase {
			public ConfirmServer(C7 root) : base(root, 3) { }
			public override string Addr {
				get { return root.CrServer; }
				set { }
			}
			public override string Name {
				get { return !Lang.Serializing ? Lang.cz ? "[Potvrzovaný server]" : "[Confirmed Server]" : "[confirm]"; }
				set { }
			}
		}

		//--------------------
		[PropsAttribute("")]
		public class CnfMainServer : ServerBase {
			/// <summary>
			/// minver 606 marks the confirmed main and backup servers as requiring a later version
			/// than the other servers.
			/// </summary>
			public CnfMainServer(C7 root) : base(root, 4, 606) { }
			public override string Addr {
				get { return root.CrServer; }
				set { }
			}
			public override string Name {
				get { return !Lang.Serializing ? Lang.cz ? "[Potvrzovaný server - hlavní]" : "[Confirmed Server - Main]" : "[cnf-main]"; }
				set { }
			}
		}

		//--------------------
		[PropsAttribute("")]
		public class CnfBackServer : ServerBase {
			public CnfBackServer(C7 root) : base(root, 5, 606) { }
			public override string Addr {
				get { return root.BcrServer; }
				set { }
			}
			public override string Name {
				get { return !Lang.Serializing ? Lang.cz ? "[Potvrzovaný server - záložní]" : "[Confirmed Server - Backup]" : "[backup]"; }
				set { }
			}
		}

		//--------------------
		public class RefIp : Ref<GsmAddr> {
			internal RefIp(IC7 owner, string prop) : base(owner, prop) { }
			/// <summary>
			/// Only entries whose IsIp is true, or null, may be referenced.
			/// </summary>
			protected override bool Valid(GsmAddr value) {
				return value == null || value.IsIp;
			}
			public override string ToString() {
				return obj != null ? STR.Invariant("{0} {1}", obj.Name, obj.Addr) : base.ToString();
			}
			public override void OnDeserialization(object sender) {
				var root = Root;
				// A nameless reference with an offset below 256 points at a fixed server. It is
				// resolved by matching off against the five servers.
				if (root != null && name == null && off < 256) {
					foreach (var sv in root.book.srvs)
						if (off == sv.off) {
							obj = sv;
							return;
						}
					// If no server has that offset, the reference stays unresolved rather than
					// falling back to the named lookup.
					return;
				}
				base.OnDeserialization(sender);
			}
		}

		//--------------------
		[PropsAttribute("")]
		public class UsbLink : ComBase {
			public UsbLink(C7 root) : base(root, 6, 606) { }
			public override string Name {
				get { return !Lang.Serializing ? "[USB]" : "[usb]"; }
				set { }
			}
		}

		//--------------------
		[PropsAttribute("")]
		public class ExtLink : ComBase {
			public ExtLink(C7 root) : base(root, 7, 606) { }
			public override string Name {
				get { return !Lang.Serializing ? "[EXT UART]" : "[ext]"; }
				set { }
			}
		}

		//--------------------
		[PropsAttribute("")]
		public abstract class ComBase : GsmAddr {
			/// <summary>
			/// The USB and EXT links (offsets 6 and 7) are local pseudo-entries. Like the servers,
			/// they have an empty address and write nothing.
			/// </summary>
			protected override string acronym { get { return "com"; } }
			[XmlNo][Browsable(false)]
			public override bool IsLocal {
				get { return true; }
			}
			[XmlNo][Browsable(false)]
			public override bool IsIp {
				get { return false; }
			}
			[XmlNo][Browsable(false)]
			public override bool IsPhone {
				get { return false; }
			}
			[XmlNo][Browsable(false)]
			public override bool IsData {
				get { return false; }
			}
			[XmlNo][Browsable(false)]
			public override bool CanHaveAction {
				get { return false; }
			}
			public override void Read(Stream s) {
			}
			public override void Prepare(ref int off) {
			}
			public override void Write(Stream s) {
			}
			public override string Addr { 
				get { return ""; }
				set { }
			}
			protected ComBase(C7 root, int off) {
				this.off = off;
				SetRoot(root);
			}
			protected ComBase(C7 root, int off, int minver) {
				this.off = off;
				this.minver = minver;
				SetRoot(root);
			}
		}

		//--------------------
		public class RefPhn : Ref<PhoneBase> {
			internal RefPhn(IC7 owner, string prop) : base(owner, prop) { }
			/// <summary>
			/// Accepts phone entries and local links, but not IP-only entries.
			/// </summary>
			protected override bool Valid(PhoneBase value) {
				return value == null || value.IsPhone || value.IsLocal;
			}
			protected override void Hook() {
				// A referenced Phone with a null address gets "" before hooking.
				var phn = obj as Phone;
				if (phn != null && phn.Addr == null)
					phn.Addr = "";
				base.Hook();
			}
		}

		//--------------------
		public class RefPhnEx : Ref<PhoneBaseEx> {
			internal RefPhnEx(IC7 owner, string prop) : base(owner, prop) { }
			protected override bool Valid(PhoneBaseEx value) {
				return value == null || value.IsPhone || value.IsLocal;
			}
			protected override void Hook() {
				var phn = obj as Phone;
				if (phn != null && phn.Addr == null)
					phn.Addr = "";
				base.Hook();
			}
			public override void OnDeserialization(object sender) {
				var root = Root;
				// Nameless small offsets resolve against the local links, USB (6) and EXT (7). An
				// unmatched offset leaves the reference unset.
				if (root != null && name == null && off < 256) {
					foreach (var cm in root.book.local)
						if (off == cm.off) {
							obj = cm;
							return;
						}
					return;
				}
				base.OnDeserialization(sender);
			}
		}

		//--------------------
		[XmlItemAttribute(0, typeof(Phone))]
		[XmlItemAttribute(1, typeof(PhoneGroup))]
		[XmlItemAttribute(2, typeof(Sender))]
		[TypeConverter(typeof(BookConverter))]
		[DisplayAttribute("Phone/IP Book", "Telefonní/IP seznam")]
		[PropsAttribute("")]
		public class Book : NList<PhoneBase, C7> {
			/// <summary>
			/// phns, phns2, ips, sips and props are lazily filled caches. ClearCache resets them
			/// whenever an item is hooked or unhooked.
			/// </summary>
			internal PhoneBase[] phns, phns2;
			internal GsmAddr[] ips, sips;
			internal ServerBase[] srvs;
			internal ComBase[] local;
			internal MainServer server;
			internal OnlineServer online;
			internal ConfirmServer confirm;
			internal CnfMainServer cnfMain;
			internal CnfBackServer cnfBack;
			internal UsbLink usb;
			internal ExtLink ext;
			protected void ClearCache() {
				phns2 = phns = null;
				sips = ips = null;
				props = null;
			}
			internal Book(C7 root) : base(root) {
				// The fixed servers and links are created once per book, with constant offsets 1
				// to 7. They are never part of the list itself.
				srvs = new ServerBase[] {
					server = new MainServer(root), online = new OnlineServer(root), confirm = new ConfirmServer(root),
					cnfMain = new CnfMainServer(root), cnfBack = new CnfBackServer(root)
				};
				local = new ComBase[] {
					usb = new UsbLink(root), ext = new ExtLink(root)
				};
			}
			public override void Read(Stream s, int n, ushort tab) {
				// The list handler is detached during the bulk load so no per-item change events
				// fire. It is restored and a single ResetBindings runs at the end.
				var lh = listHandler; listHandler = null;
				Clear();
				// An empty table still restores the handler and refreshes bindings, so listeners
				// see the cleared list.
				if (n <= 0) { listHandler += lh; ResetBindings(); return; }
				s.Position = tab;
				var offs = new ushort[n];
				// The table at tab holds n word offsets, one per entry. They are all read first
				// because each entry read moves the stream.
				for (n = 0; n < offs.Length; n++) offs[n] = ARR.w(s);
				foreach (ushort off in offs) {
					s.Position = off;
					var id = (OID)ARR.b(s);
					// The leading type byte picks the class. Any value other than PHGROUP or
					// SENDER is read as a plain Phone.
					PhoneBase obj = id == OID.PHGROUP ? new PhoneGroup() : id == OID.SENDER ? new Sender() : (PhoneBase)new Phone();
					obj.Read(s);
					Add(obj);
					// Each entry records the offset it came from, and Root.offs maps that offset
					// to it. Other stored offsets can then be resolved to entries.
					Root.offs[obj.off = off] = obj;
				}
				listHandler += lh;
				ResetBindings();
			}
			protected override void HookItem(PhoneBase item) {
				// Any membership change invalidates the cached arrays and grid descriptors.
				ClearCache();
				base.HookItem(item);
			}
			protected override void UnhookItem(PhoneBase item) {
				ClearCache();
				base.UnhookItem(item);
			}
			//--------------------------------------------------------------------
			protected override PhoneBase CreateNew() {
				return new Phone("");
			}
		}

		//--------------------
		public class BookConverter : TypeConverter {
			public override bool GetPropertiesSupported(ITypeDescriptorContext context) { return true; }
			public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
				var book = (Book)value;
				// One Desc per entry is built and cached in book.props. ClearCache resets it on
				// add or remove.
				if (book.props == null) {
					if (book.Count == 0)
						book.props = TYPE<PropertyDescriptor>.EmptyArray;
					else {
						var arr = new PropertyDescriptor[book.Count];
						for (int i = 0; i < arr.Length; i++)
							arr[i] = new Desc(book, i);
						book.props = arr;
					}
				}
				return new PropertyDescriptorCollection(book.props);
			}
			//--------------------
			public class PhnCvt : FireConverter {
				public static readonly PhnCvt It = new PhnCvt();
				public override bool GetPropertiesSupported(ITypeDescriptorContext context) { return true; }
				public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
					var phgroup = value as PhoneGroup;
					if (phgroup != null) {
						if (phgroup.props == null) {
							// A group's rows are its fixed property descriptors followed by one
							// PhgDesc per number slot. For example, a capacity of 3 adds three
							// rows.
							var fixd = PropsAttribute.GetDescs(phgroup.GetType());
							var arr = new PropertyDescriptor[fixd.Length + phgroup.Count];
							ARR.CopyTo(fixd, arr);
							for (int i = 0, j = fixd.Length; j < arr.Length; j++, i++)
								arr[j] = new RefConverter.PhgDesc(phgroup, i);
							phgroup.props = arr;
						}
						return new PropertyDescriptorCollection(phgroup.props);
					}
					return base.GetProperties(context, value, attributes);
				}
				public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
					if (destinationType == typeof(string))
						return !(value is GsmAddr) ? "" : ((GsmAddr)value).Addr;
					return base.ConvertTo(context, culture, value, destinationType);
				}
			}
			//--------------------
			public class Desc : PropertyDescriptor, IDescriptor {
				private Book book;
				private int idx;
				/// <summary>
				/// The row name is the 1-based position, so index 0 is named "1".
				/// </summary>
				public Desc(Book book, int idx) : base((idx + 1).ToString(), NListConverter.Desc.EXTRA) {
					this.book = book;
					this.idx = idx;
				}
				public Book Book { get { return book; } }
				public int Index { get { return idx; } }
				public Named Addr { get { return book[idx]; } }
				public override bool IsReadOnly { get { return false; } }
				public override bool CanResetValue(object component) { return false; }
				public override Type ComponentType { get { return typeof(Book); } }
				public override object GetValue(object component) { return Addr; }
				public override Type PropertyType { get { return typeof(Named); } }
				public override void ResetValue(object component) { throw new NotSupportedException(); }
				public override void SetValue(object component, object value) { throw new NotSupportedException(); }
				public override bool ShouldSerializeValue(object component) { return false; }
				public override string DisplayName {
					get {
						var phn = book[idx];
						var addr = phn as GsmAddr;
						var sender = phn as Sender;
						// The text is the position, the name and a status column. A disabled
						// Sender shows "no"/"ne", other GsmAddr entries show their action name,
						// and anything else shows "". The third entry as a disabled sender gives
						// "3.\t<name>\tno".
						return STR.Invariant("{0}.\t{1}\t{2}", idx + 1, phn.name, (sender != null && !sender.Enabled) ? Lang.cz ? "ne" : "no" : addr != null ? addr.ActionName : "");
					}
				}
				public override TypeConverter Converter { get { return PhnCvt.It; } }

				//---- IDescriptor members
				public bool SupportsTextValue {
					// Text editing is offered only for GsmAddr entries, since TextValue casts to
					// that type.
					get { return book[idx] is GsmAddr; }
				}
				public string TextValue {
					get { return ((GsmAddr)book[idx]).Addr; }
					set { ((GsmAddr)book[idx]).Addr = value; }
				}
				public bool CanDelete {
					get { return true; }
				}
				/// <summary>
				/// The entry is removed first, which unhooks it and clears the caches, and only
				/// then disposed. The descriptor keeps a fixed index.
				/// </summary>
				public void Delete() {
					var old = book[idx];
					book.RemoveAt(idx);
					old.Dispose();
				}
				public bool IsMovable {
					get { return true; }
				}
				public bool CanMove(bool up) {
					// Moving up needs a predecessor and moving down needs a successor. With 4
					// entries, index 3 cannot move down.
					return up ? idx > 0 : idx < book.Count - 1;
				}
				public void Move(bool up) {
					book.Move(idx, up ? idx - 1 : idx + 1);
				}
				public object Parent {
					get { return book; }
				}
				public bool CanAddSibling {
					get { return true; }
				}
				public bool CanAddInner {
					get { return false; }
				}
			}
		}

		//--------------------
		public abstract class InOut : Named {
			public enum LVL : byte {
				[DisplayAttribute("0/Lo", "0/Zem", XX = "lo", Alt = "0")]
				Lo,
				[DisplayAttribute("1/Hi", "1/Napětí", XX = "hi", Alt = "1")]
				Hi,
			}
			internal int dirRefs;
			internal int cmdRefs;

			public override string GetLongName() {
				return Name;
			}
			protected InOut() { }
		}

		//--------------------
		[TypeConverter(typeof(IOList.Converter))]
		[XmlItemAttribute(0, typeof(IoExpander))]
		[XmlItemAttribute(1, typeof(LogicInput))]
		[XmlItemAttribute(typeof(HwIn), Internal = true)]
		[XmlItemAttribute(typeof(HwOut), Internal = true)]
		[XmlItemAttribute(typeof(HwIn55), Internal = true)]
		[XmlItemAttribute(typeof(HwOut2), Internal = true)]
		[XmlItemAttribute(typeof(HwVOut), Internal = true)]
		[DisplayAttribute("Inputs and outputs", "Vstupy a výstupy")]
		public partial class IOList : NList<InOut, C7>, IClearable {
			public byte BasicCount {
				// T-family units (utype at or above T__FIRST) report 5 basic items, VISION reports
				// 6, and all others 7.
				get { return (byte)(owner.utype >= UT.T__FIRST ? 5 : owner.utype == UT.VISION ? 6 : 7); }
			}
			public bool HasExtended {
				// This is true unless IsStd() yields true.
				get { return owner.utype.IsStd() != true; }
			}
			public byte ExtendedCount {
				get {
					// T-family and 55 units report 5 extended items, VISION 6, and others 0.
					return (byte)(owner.utype >= UT.T__FIRST || owner.utype.Is55() ? 5 :
					              owner.utype == UT.VISION ? 6 : 0);
				}
			}
			public byte StableCount {
				get {
					// T-family units report 10 stable items, 55 and VISION units 12, and others 7.
					return (byte)(owner.utype >= UT.T__FIRST ? 10 :
					              owner.utype.Is55() ? 12 :
					              owner.utype == UT.VISION ? 12 : 7);
				}
			}
			public int DexCount {
				get {
					// This scans the whole list on every call, counting only IoExpander items.
					int n = 0;
					foreach (var io in this)
						if (io is IoExpander)
							n++;
					return n;
				}
			}
			public IOList(C7 root) : base(root) {
				// The list starts from the state Clear produces.
				Clear();
			}
		}
	}
}
