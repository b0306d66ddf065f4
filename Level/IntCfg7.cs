/*
 * Holds a device configuration block as a fixed 256-byte binary image and exposes its fields as
 * editable, attribute-annotated properties. Numeric settings live directly in the Raw struct. The
 * five strings and the cipher key are kept in separate fields and are written into a copy of that
 * struct only when Packed is read. Packed caches the encoded image, and setters that change a
 * value clear that cache so the next read re-encodes. Read and Write move the 256 bytes through a
 * stream, while assigning Packed checks the header, reloads the fields and raises a change
 * notification with an empty property name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Solvario;
using static Solvario.Notifying;
using static Solvario.FireMath;

namespace Level
{
    /// <summary>
    /// Change notifications with an empty name (from Clear, the Packed setter and the Dallas
    /// setter) tell listeners that every property may have changed.
    /// </summary>
    [Display("Internal Configuration", "Interní konfigurace")]
	[Props(".")]
	public class IntCfg7 : WithDirtyFlag {
		/// <summary>
		/// The Packed getter stamps this into every encoded image, and the Packed setter checks
		/// incoming images against it.
		/// </summary>
		public const uint MAGIC = 0xc1e1af92;
		/// <summary>
		/// Under natural alignment the fields add up to exactly 256 bytes with no padding: an
		/// 8-byte header, 184 bytes of strings and key, then the numeric settings ending with
		/// becrc. The len value of 248 is the 256 bytes minus that header. The Dallas property
		/// relies on da through da5 lying next to each other.
		/// </summary>
		public unsafe struct Raw {
			public UInt32 magic;
			public UInt16 ver;       // 12
			public UInt16 len;       // 248
			public fixed SByte pin[8];
			public fixed SByte psw[16];
			public fixed SByte apn[48];
			public fixed SByte gusr[48];
			public fixed SByte gpsw[48];
			public fixed Byte key[16];
			public Byte proto;      // low nibble proto - 0:neměnit 1:řada1 2=řada2 3=šifrovaný; hight bit 0x80 - Never read AND Always Write
			public Byte roam;
			public UInt16 port;
			public UInt32 ip;       // (0=none)
			public UInt64 da;
			public UInt64 da2;      // look at GUI help window (Dallas)
			public UInt64 da3;
			public UInt64 da4;
			public UInt64 da5;
			public Byte m3mode;
			public Byte m3cval;    // GC075
			public Byte m3ctime;	// GC075
			public Byte m3gval;
			public SByte m3xc;
			public SByte m3yc;
			public SByte m3zc;
			public SByte m3gc;
			public Byte m3scale;
			public Byte m3roll;
			public Byte m3pitch;
			public Byte m3yaw;
			public Byte tfbat;
			public Byte adc55; // GC055
			public UInt16 becrc;
		}

		/// <summary>
		/// Cached encoded image. Null means a field changed since the last encode, so the Packed
		/// getter must rebuild it.
		/// </summary>
		byte[] packed;
		/// <summary>
		/// Writes exactly n bytes, casting the string's characters to SByte one by one. Positions
		/// past the end of the string, or every position for a null string, become zero. A string
		/// of n or more characters fills the slot with no terminating zero, which the Packed setter
		/// tolerates because Split on '\0' then returns the whole slot.
		/// </summary>
		static unsafe void put(SByte* dst, string s, int n) { for (int i = 0; i < n; i++) dst[i] = s != null && i < s.Length ? (SByte)s[i] : (SByte)0; }
		/// <summary>
		/// The cipher key is kept outside raw. The Packed getter overwrites the image's key bytes
		/// from it, so raw.key is never used when encoding.
		/// </summary>
		Key128 key;
		/// <summary>
		/// Live copy of every numeric setting. Its string and key regions are overwritten from the
		/// separate fields on each encode, so those fields, not raw, are authoritative for them.
		/// </summary>
		Raw raw;
		[TypeConverter(typeof(FireEnum))]
		public enum PROTO : byte {
            [Display("No Change", "Neměnit", "def")]
            Default = 0,
            [Display(CZ = "Proud", XX = "stream", Alt = "p1")]
            Stream = 1,                    // řada 1
            [Display(CZ = "Paket", XX = "pkt", Alt = "packet|p2")]
            Packet = 2,                  // nešifrovaná řada 2
            [Display(Alt = "aes|cip")]
            AES = 3,                      // šifrovaná řada 2
		}
		/// <summary>
		/// MMA8452Q takes the implicit value 2, and raw.m3mode holds this number directly.
		/// </summary>
		[TypeConverter(typeof(FireEnum))]
		public enum M3M : byte {
            [Display("No Change", "Neměnit")]
			Default,
            [Display("LIS3DH (GC075)", XX = "lis", Alt = "custom")]
			LIS3DH = 1,
            [Display("MMA8452Q (VT/9X)", XX = "mma")]
			MMA8452Q
		}
		/// <summary>
		/// Declaration order differs from the numeric values (Limited is 1, Disable 2, Medium 3).
		/// Only the number reaches the low nibble of raw.tfbat, so reordering members is harmless
		/// but renumbering changes stored configurations.
		/// </summary>
		public enum TFChrg {
            [Display("Default (1500mA)", "Standardní (1500mA)", "std")]
			Default,
            [Display("Medium (1000mA)", "Nižší (1000mA)", "med", "mid")]
			Medium = 3,
            [Display("Limited (500mA)", "Omezené (500mA)", "lim")]
			Limited = 1,
            [Display("Smallest (100mA; VT+)", "Nejnižší (100mA, VT+)", "extra")]
			Extra = 4,
			[Display("No Charning - 18 Ah (primary)", "Bez dobíjení - 18 Ah (primární)", "no")]
			Disable = 2,
			[Display("No Charning - 50 Ah (primary)", "Bez dobíjení - 50 Ah (primární)", "no5")]
			Primary50 = 5,
			[Display("No Charning - 65 Ah (primary)", "Bez dobíjení - 65 Ah (primární)", "no6")]
			Primary65 = 6,
		}
		/// <summary>
		/// BatCurve stores the values 0 to 3 in the high nibble of raw.tfbat.
		/// </summary>
		public enum TFCurve {
            [Display("Unknown - Linear (4.15-3.35V)", "Neznámá - lineární (4.15-3.35V)", "std")]
			Default,
            [Display("Big (15 600mAh)", "Velká (15 600mAh)", "big")]
			Big,
            [Display("Medium (7 800mAh)", "Střední (7 800mAh)", "med")]
			Medium,
            [Display("Small (1 500mAh)", "Malá (1 500mAh)", "tiny", "small")]
			Small,
		}
		/// <summary>
		/// Separators accepted by the Server setter. The dot inside an IPv4 address is not among
		/// them, so the address stays a single entry.
		/// </summary>
		static char[] delim = new char[] { ':', ',', ';' };
		/// <summary>
		/// Reads 256 bytes and hands them to the Packed setter, so the magic, version and length
		/// checks there apply to whatever the stream supplied.
		/// </summary>
		public void Read(Stream s) {
			var a = new Byte[256];
			ARR.ReadAll(s, a, 0, a.Length);
			Packed = a;
		}
		/// <summary>
		/// Goes through the Packed getter, so pending edits are encoded before the 256 bytes are
		/// written.
		/// </summary>
		public void Write(Stream s) {
			s.Write(Packed, 0, 256);
		}
		/// <summary>
		/// Zeroes the whole 256-byte image, then reapplies the 3D sensor defaults and empties the
		/// string fields. Setting server to null makes the Server getter recompute, which yields ""
		/// because ip is now zero. The key field is not touched here.
		/// </summary>
		public unsafe void Clear() {
			fixed (Raw* r = &raw) ARR.zero(r, 256);
			setdef();
			pin = "";
			psw = "";
			apn = "";
			gusr = "";
			gpsw = "";
			server = null;
			packed = null;
			OnPropertyChanged("");
		}
		/// <summary>
		/// These values match the Default attributes on M3CVal, M3CTime and M3GVal (5, 50, 15).
		/// Both the constructor and Clear call this because a zeroed Raw would otherwise hold 0 in
		/// these fields.
		/// </summary>
		void setdef() {
			raw.m3cval = 5;
			raw.m3ctime = 50;
			raw.m3gval = 15;
		}
		public IntCfg7() {
			setdef();
		}

		/// <summary>
		/// The getter writes each 32-bit key word most significant byte first. Byte i comes from
		/// word i&gt;&gt;2 shifted right by 24-8*(i&amp;3), so byte 0 is the top byte of k0 and
		/// byte 5 is bits 23..16 of k1. The returned array is the cache itself, so modifying it
		/// changes what later reads return.
		/// </summary>
		[System.ComponentModel.Browsable(false), XmlIgnore] // Browsable=false is required for ObjectInspector and XmlIgnore for xml
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] // fixes sequence exception during winform resizing
		public unsafe Byte[] Packed {
			// Encodes the fields over the last raw image (header, strings and key refreshed) and
			// caches the result until a field changes.
			get { if (packed != null) return packed; Raw r = raw; r.magic = MAGIC; r.ver = 12; r.len = 248; put(r.pin, pin, 8); put(r.psw, psw, 16); put(r.apn, apn, 48); put(r.gusr, gusr, 48); put(r.gpsw, gpsw, 48); uint[] k = { key.k0, key.k1, key.k2, key.k3 }; for (int i = 0; i < 16; i++) r.key[i] = (byte)(k[i >> 2] >> (24 - 8 * (i & 3))); var a = new Byte[256]; ARR.copy(&r, a, 0, 256); return packed = a; }
			// Length, magic, version and len are checked before any field is assigned. The
			// caller's array then becomes the cache as it is, not a copy.
			set {
				if (value == null) Throw.Null("value");
				if (value.Length != 256) Throw.Range("Length");
				Raw r;
				ARR.copy(value, 0, &r, 256);
				if (r.magic != MAGIC) Throw.Arg("magic");
				if (r.ver != 12) Throw.Arg("ver");
				if (r.len != 248) Throw.Arg("len");
				// Each string ends at its first zero byte, or takes the whole slot when the slot
				// contains no zero.
				pin = new String(r.pin, 0, 8).Split('\0')[0];
				psw = new String(r.psw, 0, 16).Split('\0')[0];
				apn = new String(r.apn, 0, 48).Split('\0')[0];
				gusr = new String(r.gusr, 0, 48).Split('\0')[0];
				gpsw = new String(r.gpsw, 0, 48).Split('\0')[0];
				// Set to null so the Server getter rebuilds its text from the newly loaded ip,
				// port and roam.
				server = null;
				key = new Key128(r.key);
				raw = r;
				packed = value;
				OnPropertyChanged("");
			}
		}

		/// <summary>
		/// Authoritative string values. They reach the image only through the Packed getter.
		/// </summary>
		string pin = "";
		string psw = "";
		string apn = "";
		string gusr = "";
		string gpsw = "";
		/// <summary>
		/// Null means the Server text must be rebuilt from raw. The initial "" agrees with ip
		/// starting at zero.
		/// </summary>
		string server = "";

		/// <summary>
		/// Hides the base Set so that property setters here clear the packed cache whenever the
		/// base reports a change. A false result leaves the cache valid.
		/// </summary>
		protected bool Set<T>(string prop, ref T field, T value) {
			if (!base.Set<T>(prop, ref field, value)) return false;
			packed = null;
			return true;
		}
		/// <summary>
		/// String counterpart of the generic version above. Overload resolution prefers the
		/// non-generic overload, so string setters land here and also clear the cache.
		/// </summary>
		protected bool Set(string prop, ref string field, string value) {
			if (!base.Set(prop, ref field, value)) return false;
			packed = null;
			return true;
		}

		[Default("")]
		[XmlA("pin")]
		[Display("SIM PIN")]
		[Help("Override SIM PIN (if not empty). Exclamation mark ! as first character blocks reading of this parameter.", "Přepiš SIM PIN (pokud není prázdný). Vykřičník ! jako první znak zamezí vyčtení tohoto parametru.")]
		public String Pin {
			get { return pin; }
			set { Set("Pin", ref pin, value); }
		}

		[Default("")]
		[XmlA("psw")]
		[Display("Access Password", "Přístupové heslo")]
		[Help("Override Password (if not empty). Exclamation mark ! as first character blocks reading of this parameter.", "Přepiš heslo (pokud není prázdné). Vykřičník ! jako první znak zamezí vyčtení tohoto parametru.")]
		public String Psw {
			get { return psw; }
			set { Set("Psw", ref psw, value); }
		}

		[Default("")]
		[XmlA("apn")]
		[Display("GPRS APN")]
		[Help("Override APN (if not empty). Exclamation mark ! as first character blocks reading of APN+USR+PSW.", "Přepiš APN (pokud není prázdné). Vykřičník ! jako první znak zamezí vyčtení APN+USR+PSW.")]
		public String Apn {
			get { return apn; }
			set { Set("Apn", ref apn, value); }
		}

		[Default("")]
		[XmlA("gusr")]
		[Display("GPRS User", "GPRS Uživatel")]
		[Help("Override GPRS PAP User (if APN not empty).", "Přepiš GPRS PAP uživatele (pokud APN není prázdné).")]
		public String GUsr {
			get { return gusr; }
			set { Set("GUsr", ref gusr, value); }
		}

		[Default("")]
		[XmlA("gpsw")]
		[Display("GPRS Password", "GPRS Heslo")]
		[Help("Override GPRS PAP Password (if APN not empty).", "Přepiš GPRS PAP heslo (pokud APN není prázdné).")]
		public String GPsw {
			get { return gpsw; }
			set { Set("GPsw", ref gpsw, value); }
		}

		/// <summary>
		/// Read-only placeholder that always returns an empty string. Only its attributes give it
		/// meaning, and the other underscore-named properties follow the same pattern.
		/// </summary>
		[Display(" ")]
		[XmlNo, Default("")]
		[System.ComponentModel.ReadOnly(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Grid(Empty = true)]
		public string _PROTO { get { return ""; } }

		[Default(PROTO.Default)]
		[XmlA("proto")]
		[Display("Protocol", "Protokol")]
		[Help("Override protocol and cipherkey (if not Default).\r\nPacket = Protocol#2 Plain, AES = Protocol#2 Ciphered, Stream = Protocol#1.", "Přepiš protokol a šifrovací klíč.\r\nPaket = protokol#2 nešifrovaný, AES = šifrovaný protokol#2, Proud = protokol#1.")]
		public PROTO Proto {
			get { return (PROTO)(raw.proto & 15); }
			set {
				// Replaces only the low nibble and keeps the high one, where ProtectKey's 0x80 bit
				// lives. For example, with raw.proto at 0x83, setting Packet gives (2 & 15) | 0x80
				// = 0x82.
				Set("Proto", ref raw.proto, (byte)(((byte)value & 15) | (raw.proto & 240)));
			}
		}

		[XmlE("key")]
		[Default(typeof(Key128), "00000000000000000000000000000000")]
		[Display("Cipher Key", "Šifrovací klíč")]
		[Help("Override cipherkey (if protocol not Default).", "Přepiš šifrovací klíč (pokud není u protokolu vybráno neměnit)")]
		public Key128 Key {
			get { return key; }
			set {
				Set("Key", ref key, value);
			}
		}

		[Default(false)]
		[XmlA("protectKey")]
		[Display("Forbid reading of key", "Zamez vyčtení klíče")]
        [TypeConverter(typeof(BoolYesNoConverter))]
		public bool ProtectKey {
			get { return (raw.proto & 128) != 0; }
			set {
				// Keeps the low seven bits, so the protocol nibble survives: 0x03 with true
				// becomes 0x83, and 0x83 with false becomes 0x03.
				Set("ProtectKey", ref raw.proto, (byte)((value ? 128 : 0) | raw.proto & 127));
			}
		}

        [Display(" ")]
        [XmlNo, Default("")]
        [System.ComponentModel.ReadOnly(true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Grid(Empty = true)]
		public string _SERVER { get { return ""; } }

		[Default("")]
		[XmlA("server")]
		[Display("Emergency Server", "Pohotovostní server")]
		[Help("Address and roaming flag of emergency server. Used after reset if configuration corrupted. Format: ip:port:roam", "Adresa a příznak povolení dle roamingu pohotovostního serveru. Použije se po resetu při zjištění chyby konfigurace. Formát: ip:port:roam")]
		public string Server {
			// Formats ip, port and roam once and caches the text until server is set to null
			// again. An ip of 0 means no server and gives an empty string.
			get {
				if (server == null) {
					if (raw.ip == 0) server = "";
					else server = STR.Invariant("{0}:{1}:{2}", IpAddressConverter.Convert(raw.ip), raw.port, raw.roam);
				}
				return server;
			}
			// Bypasses Set, so it clears packed and raises the notification itself.
			set {
				if (value == null) value = "";
				value = value.Trim();
				// Blank or null input clears ip, port and roam only when a server is set.
				// Otherwise nothing changes and no notification is raised.
				if (value.Length == 0) {
					if (raw.ip != 0) {
						server = value;
						packed = null;
						raw.ip = 0;
						raw.port = 0;
						raw.roam = 0;
						OnPropertyChanged("Server");
					}
					return;
				}
				// Empty entries are dropped, so repeated separators do not shift the positions of
				// later entries.
				var a = value.Split(delim, StringSplitOptions.RemoveEmptyEntries);
				var ip = IpAddressConverter.Convert(a[0]);
				// Port 32768 is used when only an address is given.
				var port = (UInt16)32768;
				var roam = (Byte)0;
				// UInt16.Parse throws on a non-number or on a value above 65535.
				if (a.Length >= 2) port = UInt16.Parse(a[1]);
				if (a.Length >= 4) roam = Byte.Parse(a[3]);
				else if (a.Length >= 3) Byte.TryParse(a[2], out roam);
				// Left null so the getter renders the stored values in ip:port:roam form rather
				// than echoing the input.
				server = null;
				packed = null;
				raw.ip = ip;
				raw.port = port;
				raw.roam = roam;
				OnPropertyChanged("Server");
			}
		}

		[Display(" ")]
        [XmlNo, Default("")]
        [System.ComponentModel.ReadOnly(true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Grid(Empty = true)]
		public string _DALLAS { get { return ""; } }

		/// <summary>
		/// Packs the five Dallas slots so nonzero addresses sit contiguously from DA1 in their
		/// original order. Each pass moves one value down one slot past a zero and restarts. The
		/// dirty mask collects both slots touched by each move (3 is slots 1 and 2, 6 is slots 2
		/// and 3, and so on). Trace: with da=0, da2=0 and da3=X, X first moves to da2 (dirty 6),
		/// then to da (dirty 3), and the third pass stops, notifying DA1 to DA3. Nothing here
		/// clears packed, so callers must do it.
		/// </summary>
		unsafe void chkdls() {
			var dirty = 0U;
			while (true) {
				var zerofound = 0U;
				if (raw.da == 0) zerofound |= 1;
				if (raw.da2 == 0) zerofound |= 2;
				else if (zerofound != 0) { raw.da = raw.da2; raw.da2 = 0; dirty |= 3; continue; }
				if (raw.da3 == 0) zerofound |= 4;
				else if (zerofound != 0) { raw.da2 = raw.da3; raw.da3 = 0; dirty |= 6; continue; }
				if (raw.da4 == 0) zerofound |= 8;
				else if (zerofound != 0) { raw.da3 = raw.da4; raw.da4 = 0; dirty |= 12; continue; }
				// Reaching this line means da through da4 are already compact. The loop stops
				// unless da5 holds a value with a gap somewhere before it.
				if (raw.da5 == 0 || zerofound == 0) break;
				raw.da4 = raw.da5; raw.da5 = 0; dirty |= 24;
			}
			if ((dirty & 1) != 0) OnPropertyChanged("DA1");
			if ((dirty & 2) != 0) OnPropertyChanged("DA2");
			if ((dirty & 4) != 0) OnPropertyChanged("DA3");
			if ((dirty & 8) != 0) OnPropertyChanged("DA4");
			if ((dirty & 16) != 0) OnPropertyChanged("DA5");
		}
		/// <summary>
		/// Each DA setter compacts the list after a change, so clearing DA1 while DA2 is set moves
		/// DA2's address into DA1 and zeroes DA2.
		/// </summary>
		[XmlNo]
		[Default(0UL)]
		[Display("1. Dallas Address", "1. Adresa Dallas zařízení")]
		[Help("List of upto five dallas addresses to be used in configuration - object dallas addresses will be overwritten (by type). Format is 16 hexadecimal digits, CRC in highest byte, family in lowest.", "Seznam až pěti dallas adres pro použití v konfiguraci - dallas adresy objektů budou přepsány (dle typu). Formát je 16 hexadecimálních cifer, CRC v nejvyšším a family (rodina zařízení) v nejnižším bajtu.")]
		[TypeConverter(typeof(Hex64Converter))]
		public UInt64 DA1 { get { return raw.da; } set { if (Set("DA1", ref raw.da, value)) chkdls(); } }
		[XmlNo]
		[Default(0UL)]
		[Display("2. Dallas Address", "2. Adresa Dallas zařízení")]
		[Help("List of upto five dallas addresses to be used in configuration - object dallas addresses will be overwritten (by type). Format is 16 hexadecimal digits, CRC in highest byte, family in lowest.", "Seznam až pěti dallas adres pro použití v konfiguraci - dallas adresy objektů budou přepsány (dle typu). Formát je 16 hexadecimálních cifer, CRC v nejvyšším a family (rodina zařízení) v nejnižším bajtu.")]
		[TypeConverter(typeof(Hex64Converter))]
		public UInt64 DA2 { get { return raw.da2; } set { if (Set("DA2", ref raw.da2, value)) chkdls(); } }
		[XmlNo]
		[Default(0UL)]
		[Display("3. Dallas Address", "3. Adresa Dallas zařízení")]
		[Help("List of upto five dallas addresses to be used in configuration - object dallas addresses will be overwritten (by type). Format is 16 hexadecimal digits, CRC in highest byte, family in lowest.", "Seznam až pěti dallas adres pro použití v konfiguraci - dallas adresy objektů budou přepsány (dle typu). Formát je 16 hexadecimálních cifer, CRC v nejvyšším a family (rodina zařízení) v nejnižším bajtu.")]
		[TypeConverter(typeof(Hex64Converter))]
		public UInt64 DA3 { get { return raw.da3; } set { if (Set("DA3", ref raw.da3, value)) chkdls(); } }
		[XmlNo]
		[Default(0UL)]
		[Display("4. Dallas Address", "4. Adresa Dallas zařízení")]
		[Help("List of upto five dallas addresses to be used in configuration - object dallas addresses will be overwritten (by type). Format is 16 hexadecimal digits, CRC in highest byte, family in lowest.", "Seznam až pěti dallas adres pro použití v konfiguraci - dallas adresy objektů budou přepsány (dle typu). Formát je 16 hexadecimálních cifer, CRC v nejvyšším a family (rodina zařízení) v nejnižším bajtu.")]
		[TypeConverter(typeof(Hex64Converter))]
		public UInt64 DA4 { get { return raw.da4; } set { if (Set("DA4", ref raw.da4, value)) chkdls(); } }
		[XmlNo]
		[Default(0UL)]
		[Display("5. Dallas Address", "5. Adresa Dallas zařízení")]
		[Help("List of upto five dallas addresses to be used in configuration - object dallas addresses will be overwritten (by type). Format is 16 hexadecimal digits, CRC in highest byte, family in lowest.", "Seznam až pěti dallas adres pro použití v konfiguraci - dallas adresy objektů budou přepsány (dle typu). Formát je 16 hexadecimálních cifer, CRC v nejvyšším a family (rodina zařízení) v nejnižším bajtu.")]
		[TypeConverter(typeof(Hex64Converter))]
		public UInt64 DA5 { get { return raw.da5; } set { if (Set("DA5", ref raw.da5, value)) chkdls(); } }
		/// <summary>
		/// XML form of the addresses: up to five 16-digit hex values separated by spaces.
		/// </summary>
		[Default("")]
		[XmlE("dallas")]
		[Browsable(false)]
		public unsafe string Dallas {
			// Walks da through da5 as one UInt64 array through a pointer, which depends on their
			// adjacency in Raw. It stops at the first zero, which still covers every address
			// because the slots are kept compact.
			get {
				fixed (UInt64* p = &raw.da) {
					if (*p == 0) return "";
					var s = STR.ToInvariantString(*p, "X16");
					for (var i = 1; i < 5 && p[i] != 0; i++ ) s += " " + STR.ToInvariantString(p[i], "X16");
					return s;
				}
			}
			// Entries beyond the fifth are ignored and missing ones become zero. A non-hex entry
			// makes UInt64.Parse throw. The result is then compacted, so "0 A" ends up with 0xA in
			// DA1.
			set {
				var a = (value ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				fixed (UInt64* p = &raw.da) for (var i = 0; i < 5; i++) p[i] = i < a.Length ? UInt64.Parse(a[i], System.Globalization.NumberStyles.AllowHexSpecifier) : 0;
				packed = null;
				chkdls();
				OnPropertyChanged("");
			}
		}

		[Display(" ")]
		[XmlNo, Default("")]
		[System.ComponentModel.ReadOnly(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Grid(Empty = true)]
		public string _3D { get { return ""; } }

		[Grid(Ex = true)]
		[Default(M3M.Default)]
		[XmlA("m3mode")]
		[Display("3D Sensor Settings", "Nastavení 3D sensoru")]
		[Help("3D Sensor Overrides (when Custom selected).", "Přenastavení 3D sensoru (pokud je vybráno Vlastní).")]
		public M3M M3Mode {
			get { return (M3M)raw.m3mode; }
			set {
				// Presets apply only when the mode actually changed. They go through the property
				// setters, so each preset takes the same path as a user edit. Default leaves the
				// current values in place.
				if (!Set("M3Mode", ref raw.m3mode, (Byte)value)) return;
				switch (value) {
					case M3M.LIS3DH:
						M3CVal = 5;
						M3CTime = 50;
						break;
					case M3M.MMA8452Q:
						M3CVal = 2;
						M3CTime = 0;
						break;
				}
			}
		}
		/// <summary>
		/// The setter calls the base overload directly with 0, 0xF and true, bypassing this class's
		/// Set. It therefore clears packed itself, even when nothing changed.
		/// </summary>
		[Default((Byte)5)]
		[XmlA("m3cval")]
		[Display("3D: Click/Transient Threshold", "3D: Citlivost na otřes")]
		[Help("Minimal acceleration (per axis) to recognise click. Lower value mean more sensitive.", "Minimální zrychlení (na osu) k identifikaci otřesu. Nižší hodnota znamená vyšší citlivost.")]
		public Byte M3CVal { get { return raw.m3cval; } set { base.Set("M3CVal", ref raw.m3cval, value, (Byte)0, (Byte)0xF, true); packed = null; } }
		/// <summary>
		/// The MMA8452Q preset in M3Mode sets this to 0 and the LIS3DH preset sets it to 50.
		/// </summary>
		[Default((Byte)50)]
		[XmlA("m3ctime")]
		[Display("3D: Click Window / Debounce", "3D: Časové okno otřesu")]
		[Help("LIS: Maximal time frame to recognise click. Higher value mean more sensitive. \nMMA: Debounce counter (Lower means more sensitive).", "LIS: Maximální časové okno k identifikaci otřesu. Vyšší hodnota znamená vyšší citlivost. \nMMA: Počet iterací (nižší znamená vyšší citlivost).")]
		[Grid(Odd = false)]
		public Byte M3CTime { get { return raw.m3ctime; } set { Set("M3CTime", ref raw.m3ctime, value); } }
		[Default((Byte)15)]
		[XmlA("m3gval")]
		[Display("3D: Acceleration Threshold", "3D: Citlivost na zrychlení")]
		[Help("Minimal acceleration (total) to recognise motion/vibration. Lower value mean more sensitive.", "Minimální zrychlení (celkové) k indentifikaci pohybu/vibrace. Nižší hodnota znamená vyšší citlivost.")]
		[Grid(Odd = false)]
		public Byte M3GVal { get { return raw.m3gval; } set { Set("M3GVal", ref raw.m3gval, value); } }

		[Default((SByte)0)]
		[XmlA("m3xc")]
		[Display("3D: X-Correction", "3D: Korekce osy X")]
		public SByte M3Xc { get { return raw.m3xc; } set { Set("M3Xc", ref raw.m3xc, value); } }
		[Default((SByte)0)]
		[XmlA("m3yc")]
		[Display("3D: Y-Correction", "3D: Korekce osy Y")]
		[Grid(Odd = false)]
		public SByte M3Yc { get { return raw.m3yc; } set { Set("M3Yc", ref raw.m3yc, value); } }
		[Default((SByte)0)]
		[XmlA("m3zc")]
		[Display("3D: Z-Correction", "3D: Korekce osy Z")]
		[Grid(Odd = false)]
		public SByte M3Zc { get { return raw.m3zc; } set { Set("M3Zc", ref raw.m3zc, value); } }
		[Default((SByte)0)]
		[XmlA("m3gc")]
		[Display("3D: G-Correction", "3D: Korekce zrychlení")]
		[Grid(Odd = false)]
		public SByte M3Gc { get { return raw.m3gc; } set { Set("M3Gc", ref raw.m3gc, value); } }

		/// <summary>
		/// Converts a stored angle byte to degrees at 360/256 = 1.40625 per step, turning results
		/// above 180 into negatives: 64 gives 90, and 200 gives 281.25 - 360 = -78.75.
		/// </summary>
		private float geta(Byte a) { float x = a * 1.40625f;  return x <= 180f ? x : x - 360f; }

		/// <summary>
		/// The stored byte is read in steps of 1/128 (0.0078125), so a byte of 64 reads back as
		/// 0.5.
		/// </summary>
		[Default(0f)]
		[XmlA("m3scale")]
		[Display("3D: Scaling", "3D: Zvětšení")]
		public float M3Scale { get { return raw.m3scale * 0.0078125f; } set { Set("M3Scale", ref raw.m3scale, FireMath.b(value, 128f)); } }
		/// <summary>
		/// The angle setters multiply by 0.7111111, about 256/360, and round, which is the inverse
		/// of geta: 90 degrees stores 64.
		/// </summary>
		[Default(0f)]
		[XmlA("roll")]
		[Display("3D: Rotation - Roll", "3D: Úhel klopení")]
		[Grid(Odd = false)]
		public float M3Roll { get { return geta(raw.m3roll); } set { Set("M3Roll", ref raw.m3roll, (byte)Math.Round(value * 0.7111111f)); } }
		[Default(0f)]
		[XmlA("pitch")]
		[Display("3D: Rotation - Pitch", "3D: Úhel náklonu")]
		[Grid(Odd = false)]
		public float M3Pitch { get { return geta(raw.m3pitch); } set { Set("M3Pitch", ref raw.m3pitch, (byte)Math.Round(value * 0.7111111f)); } }
		[Default(0f)]
		[XmlA("yaw")]
		[Display("3D: Rotation - Yaw", "3D: Úhel otočení")]
		[Grid(Odd = false)]
		public float M3Yaw { get { return geta(raw.m3yaw); } set { Set("M3Yaw", ref raw.m3yaw, (byte)Math.Round(value * 0.7111111f)); } }

		[Display(" ")]
		[XmlNo, Default("")]
		[System.ComponentModel.ReadOnly(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Grid(Empty = true)]
		public string _92 { get { return ""; } }

		[Display("GC092 TotalFinder, GC095 TotalTracker, GC077 CompactTracker")]
		[XmlNo, Default("")]
		[System.ComponentModel.ReadOnly(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Grid(Header = true)]
		public string _92H { get { return ""; } }

		/// <summary>
		/// Shares raw.tfbat with BatCurve, holding the low nibble while BatCurve holds the high
		/// one. For example, Limited (1) with Small (3) gives 0x31.
		/// </summary>
		[Display("Battery Charging Limit / Primary Capacity", "Omezení dobíjení baterie / velikost primární")]
		public TFChrg MaxCharge { get { return (TFChrg)(raw.tfbat & 15); } set { Set("MaxCharge", ref raw.tfbat, (Byte)((raw.tfbat & 240) | (Byte)value)); } }

		/// <summary>
		/// Shifts the curve into the high nibble and keeps the low one, so changing the curve
		/// leaves the charge limit as it was.
		/// </summary>
		[Display("Rechargeable Battery Capacity (Discharge Curve)", "Kapacita dobíjitelné baterie (Vybíjecí křivka)")]
		public TFCurve BatCurve { get { return (TFCurve)(raw.tfbat >> 4); } set { Set("BatCurve", ref raw.tfbat, (Byte)((raw.tfbat & 15) | ((byte)value << 4))); } }

		[Display(" ")]
		[XmlNo, Default("")]
		[System.ComponentModel.ReadOnly(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Grid(Empty = true)]
		public string _55 { get { return ""; } }

		[Display("GC055 Alarm&HouseControl")]
		[XmlNo, Default("")]
		[System.ComponentModel.ReadOnly(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Grid(Header = true)]
		public string _55H { get { return ""; } }

		/// <summary>
		/// Stored in hundredths of a volt, so a byte of 55 reads as 0.55 V. The setter drops the
		/// sign of the value before converting it.
		/// </summary>
		[Display("Lower Analog Inputs [V]", "Snížení analogových vstupů [V]")]
		public float LowerAins { get { return raw.adc55 * 0.01f; } set { Set("LowerAins", ref raw.adc55, FireMath.b(Math.Abs(value), 100f, 0f, 1f)); } }
    }
}
