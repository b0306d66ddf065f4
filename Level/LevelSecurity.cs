/*
 * Holds security parameters (password, protocol, report face, AES cipher and flags) as an
 * immutable LevelSecurity, with CopyOnWrite as a mutable, change-notifying editor for them. The
 * many constructors all fill the same fields and differ only in which values they take and which
 * defaults they use. Each Create overload builds an instance and passes it through MakeUnique and
 * the shared weak set. CopyOnWrite keeps its own editable fields, drops its cached LevelSecurity
 * whenever one of them changes, and rebuilds the cache through Create on the next read of
 * Security. Both types compare, order and hash by face, protocol, key and password.
 */
using Solvario;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml.Serialization;
using F = Solvario.XmlA;

namespace Level
{
    /// <summary>
    /// Every instance field is readonly, so an instance does not change after construction; its
    /// Equals, CompareTo and GetHashCode all read the same four fields.
    /// </summary>
    [Serializable]
    sealed public class LevelSecurity : ILevelSecurityProvider, IEquatable<LevelSecurity>, IComparable<LevelSecurity>, IComparable
    {
        /// <summary>
        /// These are face values a caller may pass. A stored DEFAULT_FACE (0) is never reported as
        /// such, because the Face property replaces it with DefaultFace.
        /// </summary>
        public const sbyte DEFAULT_FACE = 0;
        public const sbyte ONE_BY_ONE = 1;
        public const sbyte LOCK_LOG = 2;
        public const sbyte LOG_LOADER = 3;
        public const sbyte ONLINE_REPORT = 4;
        public const sbyte ONLINE_W_GAPS = 5;
        public const sbyte SIMPLE_OR = -1;
        /// <summary>
        /// This field is not readonly, and Face reads it on every call. Changing it at run time
        /// therefore changes the reported Face of every instance that stored 0, for example from
        /// SIMPLE_OR (-1) to LOG_LOADER (3).
        /// </summary>
        public static sbyte DefaultFace = SIMPLE_OR;
        //---------------
        private static readonly WeakSet<LevelSecurity> unique = new WeakSet<LevelSecurity>();
        /// <summary>Datový protokol s paketovým rámováním</summary>
        public static readonly LevelSecurity Packet = Create(string.Empty, PROTOCOL.Packet);
        /// <summary>Proudový protokol</summary>
        public static readonly LevelSecurity Stream = Create(string.Empty, PROTOCOL.Stream);
        /// <summary>
        /// Static initializers run in textual order, so these instances depend on unique being
        /// declared above them. If the set were declared below them, MakeUnique would call TryAdd
        /// on a null field and the type initializer would throw.
        /// </summary>
        public static readonly LevelSecurity GB060 = Create(string.Empty, PROTOCOL.GB060);
        public static readonly LevelSecurity Tunnel = Create(string.Empty, PROTOCOL.Tunnel);
        /// <summary>
        /// These internal shared instances cover the remaining protocols and are built through
        /// Create the same way as the public ones.
        /// </summary>
        internal static readonly LevelSecurity Text = Create("", PROTOCOL.TEXT);
        internal static readonly LevelSecurity Nmea = Create("", PROTOCOL.NMEA);
        internal static readonly LevelSecurity Ubx = Create("", PROTOCOL.UBX);
        internal static readonly LevelSecurity XModem = Create("", PROTOCOL.XMODEM);

        /// <summary>
        /// UseMark passes this flag to the Flags32 indexer on flg.
        /// </summary>
        public const uint fMark = 1;
        //---------------
        private readonly string psw;
        /// <summary>
        /// This holds either the protocol passed in or the default chosen by the constructor
        /// overload.
        /// </summary>
        private readonly PROTOCOL proto;
        /// <summary>
        /// This is the raw stored face. Only the Face property applies DefaultFace; Equals,
        /// CompareTo and GetHashCode read this raw value, so a stored 0 and a stored -1 differ even
        /// when both report -1.
        /// </summary>
        private readonly sbyte face;
        /// <summary>
        /// Constructors that take no key set this to AES.Empty. Key, Equals, CompareTo and
        /// GetHashCode all go through aes.Key.
        /// </summary>
        private readonly AES aes;
        /// <summary>
        /// Every constructor without a flags parameter leaves this at its default value.
        /// </summary>
        private readonly Flags32 flg;

        /// <summary>
        /// Returns whatever the shared WeakSet's TryAdd returns for ls. Every Create overload and
        /// the static instances go through here, so callers must use the returned reference rather
        /// than the one they passed in.
        /// </summary>
        static public LevelSecurity MakeUnique(LevelSecurity ls)
        {
            return unique.TryAdd(ls);
        }
        /// <summary>
        /// Constructors without a protocol parameter choose PROTOCOL.Packet when no key is given
        /// and PROTOCOL.AES when one is. Constructors that take both a protocol and a key keep the
        /// given protocol.
        /// </summary>
        public LevelSecurity(string psw)
        {
            this.psw = psw;
            proto = PROTOCOL.Packet;
            aes = AES.Empty;
        }
        public LevelSecurity(string psw, AES aes)
        {
            this.psw = psw;
            proto = PROTOCOL.AES;
            this.aes = aes;
        }
        public LevelSecurity(string psw, Key128 key)
        {
            this.psw = psw;
            proto = PROTOCOL.AES;
            aes = new AES(key);
        }
        public LevelSecurity(string psw, string key)
        {
            this.psw = psw;
            proto = PROTOCOL.AES;
            aes = new AES(key);
        }
        public LevelSecurity(string psw, PROTOCOL proto)
        {
            this.psw = psw;
            this.proto = proto;
            aes = AES.Empty;
        }
        public LevelSecurity(string psw, PROTOCOL proto, AES aes)
        {
            this.psw = psw;
            this.proto = proto;
            this.aes = aes;
        }
        public LevelSecurity(string psw, PROTOCOL proto, Key128 key)
        {
            this.psw = psw;
            this.proto = proto;
            aes = new AES(key);
        }
        public LevelSecurity(string psw, PROTOCOL proto, string key)
        {
            this.psw = psw;
            this.proto = proto;
            aes = new AES(key);
        }

        /// <summary>
        /// These overloads repeat the patterns above with an explicit face. The overloads without a
        /// face leave it at 0, which Face reports as DefaultFace.
        /// </summary>
        public LevelSecurity(sbyte face, string psw)
        {
            this.psw = psw;
            proto = PROTOCOL.Packet;
            aes = AES.Empty;
            this.face = face;
        }
        public LevelSecurity(sbyte face, string psw, AES aes)
        {
            this.psw = psw;
            proto = PROTOCOL.AES;
            this.aes = aes;
            this.face = face;
        }
        public LevelSecurity(sbyte face, string psw, Key128 key)
        {
            this.psw = psw;
            proto = PROTOCOL.AES;
            aes = new AES(key);
            this.face = face;
        }
        public LevelSecurity(sbyte face, string psw, string key)
        {
            this.psw = psw;
            proto = PROTOCOL.AES;
            aes = new AES(key);
            this.face = face;
        }
        public LevelSecurity(sbyte face, string psw, PROTOCOL proto)
        {
            this.psw = psw;
            this.proto = proto;
            aes = AES.Empty;
            this.face = face;
        }
        public LevelSecurity(sbyte face, string psw, PROTOCOL proto, AES aes)
        {
            this.psw = psw;
            this.proto = proto;
            this.aes = aes;
            this.face = face;
        }
        public LevelSecurity(sbyte face, string psw, PROTOCOL proto, Key128 key)
        {
            this.psw = psw;
            this.proto = proto;
            aes = new AES(key);
            this.face = face;
        }
        public LevelSecurity(sbyte face, string psw, PROTOCOL proto, string key)
        {
            this.psw = psw;
            this.proto = proto;
            aes = new AES(key);
            this.face = face;
        }

        /// <summary>
        /// These overloads add a Flags32 value on top of the face variants; the protocol and AES
        /// defaults follow the same rules.
        /// </summary>
        public LevelSecurity(Flags32 flg, sbyte face, string psw)
        {
            this.flg = flg;
            this.psw = psw;
            proto = PROTOCOL.Packet;
            aes = AES.Empty;
            this.face = face;
        }
        public LevelSecurity(Flags32 flg, sbyte face, string psw, AES aes)
        {
            this.flg = flg;
            this.psw = psw;
            proto = PROTOCOL.AES;
            this.aes = aes;
            this.face = face;
        }
        public LevelSecurity(Flags32 flg, sbyte face, string psw, Key128 key)
        {
            this.flg = flg;
            this.psw = psw;
            proto = PROTOCOL.AES;
            aes = new AES(key);
            this.face = face;
        }
        public LevelSecurity(Flags32 flg, sbyte face, string psw, string key)
        {
            this.flg = flg;
            this.psw = psw;
            proto = PROTOCOL.AES;
            aes = new AES(key);
            this.face = face;
        }
        public LevelSecurity(Flags32 flg, sbyte face, string psw, PROTOCOL proto)
        {
            this.flg = flg;
            this.psw = psw;
            this.proto = proto;
            aes = AES.Empty;
            this.face = face;
        }
        public LevelSecurity(Flags32 flg, sbyte face, string psw, PROTOCOL proto, AES aes)
        {
            this.flg = flg;
            this.psw = psw;
            this.proto = proto;
            this.aes = aes;
            this.face = face;
        }
        public LevelSecurity(Flags32 flg, sbyte face, string psw, PROTOCOL proto, Key128 key)
        {
            this.flg = flg;
            this.psw = psw;
            this.proto = proto;
            aes = new AES(key);
            this.face = face;
        }
        public LevelSecurity(Flags32 flg, sbyte face, string psw, PROTOCOL proto, string key)
        {
            this.flg = flg;
            this.psw = psw;
            this.proto = proto;
            aes = new AES(key);
            this.face = face;
        }

        /// <summary>
        /// The uint flags are cast to Flags32, so these overloads store the same flags as the
        /// Flags32 ones given the same bits.
        /// </summary>
        public LevelSecurity(uint flg, sbyte face, string psw)
        {
            this.flg = (Flags32)flg;
            this.psw = psw;
            proto = PROTOCOL.Packet;
            aes = AES.Empty;
            this.face = face;
        }
        public LevelSecurity(uint flg, sbyte face, string psw, AES aes)
        {
            this.flg = (Flags32)flg;
            this.psw = psw;
            proto = PROTOCOL.AES;
            this.aes = aes;
            this.face = face;
        }
        public LevelSecurity(uint flg, sbyte face, string psw, Key128 key)
        {
            this.flg = (Flags32)flg;
            this.psw = psw;
            proto = PROTOCOL.AES;
            aes = new AES(key);
            this.face = face;
        }
        public LevelSecurity(uint flg, sbyte face, string psw, string key)
        {
            this.flg = (Flags32)flg;
            this.psw = psw;
            proto = PROTOCOL.AES;
            aes = new AES(key);
            this.face = face;
        }
        public LevelSecurity(uint flg, sbyte face, string psw, PROTOCOL proto)
        {
            this.flg = (Flags32)flg;
            this.psw = psw;
            this.proto = proto;
            aes = AES.Empty;
            this.face = face;
        }
        public LevelSecurity(uint flg, sbyte face, string psw, PROTOCOL proto, AES aes)
        {
            this.flg = (Flags32)flg;
            this.psw = psw;
            this.proto = proto;
            this.aes = aes;
            this.face = face;
        }
        public LevelSecurity(uint flg, sbyte face, string psw, PROTOCOL proto, Key128 key)
        {
            this.flg = (Flags32)flg;
            this.psw = psw;
            this.proto = proto;
            aes = new AES(key);
            this.face = face;
        }
        public LevelSecurity(uint flg, sbyte face, string psw, PROTOCOL proto, string key)
        {
            this.flg = (Flags32)flg;
            this.psw = psw;
            this.proto = proto;
            aes = new AES(key);
            this.face = face;
        }

        /// <summary>Sestaví instanci bezpečnostního rozhraní s danými přístupovými parametry</summary>
        /// <param name="psw">Přístupové heslo</param>
        /// <returns>Instance bezpečnostního rozhraní</returns>
        public static LevelSecurity Create(string psw)
        { return MakeUnique(new LevelSecurity(psw)); }
        /// <summary>
        /// Each Create overload only forwards to the matching constructor and then to MakeUnique,
        /// so its result is whatever MakeUnique returns for the new instance.
        /// </summary>
        public static LevelSecurity Create(string psw, AES aes)
        { return MakeUnique(new LevelSecurity(psw, aes)); }
        public static LevelSecurity Create(string psw, Key128 key)
        { return MakeUnique(new LevelSecurity(psw, key)); }
        public static LevelSecurity Create(string psw, string key)
        { return MakeUnique(new LevelSecurity(psw, key)); }
        public static LevelSecurity Create(string psw, PROTOCOL proto)
        { return MakeUnique(new LevelSecurity(psw, proto)); }
        public static LevelSecurity Create(string psw, PROTOCOL proto, AES aes)
        { return MakeUnique(new LevelSecurity(psw, proto, aes)); }
        public static LevelSecurity Create(string psw, PROTOCOL proto, Key128 key)
        { return MakeUnique(new LevelSecurity(psw, proto, key)); }
        public static LevelSecurity Create(string psw, PROTOCOL proto, string key)
        { return MakeUnique(new LevelSecurity(psw, proto, key)); }

        public static LevelSecurity Create(sbyte face, string psw)
        { return MakeUnique(new LevelSecurity(face, psw)); }
        public static LevelSecurity Create(sbyte face, string psw, AES aes)
        { return MakeUnique(new LevelSecurity(face, psw, aes)); }
        public static LevelSecurity Create(sbyte face, string psw, Key128 key)
        { return MakeUnique(new LevelSecurity(face, psw, key)); }
        public static LevelSecurity Create(sbyte face, string psw, string key)
        { return MakeUnique(new LevelSecurity(face, psw, key)); }
        public static LevelSecurity Create(sbyte face, string psw, PROTOCOL proto)
        { return MakeUnique(new LevelSecurity(face, psw, proto)); }
        public static LevelSecurity Create(sbyte face, string psw, PROTOCOL proto, AES aes)
        { return MakeUnique(new LevelSecurity(face, psw, proto, aes)); }
        public static LevelSecurity Create(sbyte face, string psw, PROTOCOL proto, Key128 key)
        { return MakeUnique(new LevelSecurity(face, psw, proto, key)); }
        public static LevelSecurity Create(sbyte face, string psw, PROTOCOL proto, string key)
        { return MakeUnique(new LevelSecurity(face, psw, proto, key)); }

        public static LevelSecurity Create(Flags32 flg, sbyte face, string psw)
        { return MakeUnique(new LevelSecurity(flg, face, psw)); }
        public static LevelSecurity Create(Flags32 flg, sbyte face, string psw, AES aes)
        { return MakeUnique(new LevelSecurity(flg, face, psw, aes)); }
        public static LevelSecurity Create(Flags32 flg, sbyte face, string psw, Key128 key)
        { return MakeUnique(new LevelSecurity(flg, face, psw, key)); }
        public static LevelSecurity Create(Flags32 flg, sbyte face, string psw, string key)
        { return MakeUnique(new LevelSecurity(flg, face, psw, key)); }
        public static LevelSecurity Create(Flags32 flg, sbyte face, string psw, PROTOCOL proto)
        { return MakeUnique(new LevelSecurity(flg, face, psw, proto)); }
        public static LevelSecurity Create(Flags32 flg, sbyte face, string psw, PROTOCOL proto, AES aes)
        { return MakeUnique(new LevelSecurity(flg, face, psw, proto, aes)); }
        public static LevelSecurity Create(Flags32 flg, sbyte face, string psw, PROTOCOL proto, Key128 key)
        { return MakeUnique(new LevelSecurity(flg, face, psw, proto, key)); }
        public static LevelSecurity Create(Flags32 flg, sbyte face, string psw, PROTOCOL proto, string key)
        { return MakeUnique(new LevelSecurity(flg, face, psw, proto, key)); }

        public static LevelSecurity Create(uint flg, sbyte face, string psw)
        { return MakeUnique(new LevelSecurity(flg, face, psw)); }
        public static LevelSecurity Create(uint flg, sbyte face, string psw, AES aes)
        { return MakeUnique(new LevelSecurity(flg, face, psw, aes)); }
        public static LevelSecurity Create(uint flg, sbyte face, string psw, Key128 key)
        { return MakeUnique(new LevelSecurity(flg, face, psw, key)); }
        public static LevelSecurity Create(uint flg, sbyte face, string psw, string key)
        { return MakeUnique(new LevelSecurity(flg, face, psw, key)); }
        public static LevelSecurity Create(uint flg, sbyte face, string psw, PROTOCOL proto)
        { return MakeUnique(new LevelSecurity(flg, face, psw, proto)); }
        public static LevelSecurity Create(uint flg, sbyte face, string psw, PROTOCOL proto, AES aes)
        { return MakeUnique(new LevelSecurity(flg, face, psw, proto, aes)); }
        public static LevelSecurity Create(uint flg, sbyte face, string psw, PROTOCOL proto, Key128 key)
        { return MakeUnique(new LevelSecurity(flg, face, psw, proto, key)); }
        public static LevelSecurity Create(uint flg, sbyte face, string psw, PROTOCOL proto, string key)
        { return MakeUnique(new LevelSecurity(flg, face, psw, proto, key)); }

        /// <summary>Vlastní přístupové heslo</summary>
        public string Password { get { return psw; } }
        /// <summary>Používaný protokol</summary>
        public PROTOCOL Protocol { get { return proto; } }
        /// <summary>Rozhraní</summary>
        public sbyte Face { get { return face == 0 ? DefaultFace : face; } }

        /// <summary>
        /// This is read from the cipher, so it reflects the key that was given or the key of
        /// AES.Empty.
        /// </summary>
        public Key128 Key { get { return aes.Key; } }
        /// <summary>
        /// Browsable(false) hides the cipher from property grids; the editable key is exposed
        /// through Key instead.
        /// </summary>
        [Browsable(false)]
        public AES Cipher { get { return aes; } }

        /// <summary>
        /// This is true when the flags value holds the fMark flag. Only the constructors that take
        /// flags can set it.
        /// </summary>
        public bool UseMark { get { return flg[fMark]; } }

        /// <summary>
        /// Only the Stream and GB060 protocols count as short-packet protocols; every other
        /// protocol, AES included, gives false.
        /// </summary>
        public bool ShortPackets { get { return Protocol == PROTOCOL.Stream || Protocol == PROTOCOL.GB060; } }
        //------------
        public LevelSecurity GetLevelSecurity(uint devid)
        { return this; }

        /// <summary>
        /// Compares the raw face, protocol, cipher key and password. The flags are not part of the
        /// comparison, so two instances that differ only in flags count as equal here.
        /// </summary>
        public bool Equals(LevelSecurity other)
        {
            return face == other.face && proto == other.proto && aes.Key == other.aes.Key && psw == other.psw;
        }
        /// <summary>
        /// Orders by raw face, then protocol, then key, then password. Each step returns the first
        /// nonzero difference: for faces 2 and 5 the sbytes are promoted to int, and 2 - 5 = -3, so
        /// the first instance sorts before the second.
        /// </summary>
        public int CompareTo(LevelSecurity other)
        {
            int i = face - other.face; if (i != 0) return i;
            i = (int)proto - (int)other.proto; if (i != 0) return i;
            i = aes.Key.CompareTo(other.aes.Key); if (i != 0) return i;
            return psw.CompareTo(other.psw);
        }
        //..........................................................................................
        public override bool Equals(object obj)
        {
            // The as cast yields null for null or for objects of another type, and both cases
            // report inequality.
            LevelSecurity ls = obj as LevelSecurity;
            if (ls == null) return false;
            return Equals(ls);
        }
        /// <summary>
        /// Combines the same four fields used by Equals, so equal instances always hash alike.
        /// Shifting face by 4 moves it off the lowest bits; a negative face sign-extends, so -1
        /// &lt;&lt; 4 gives -16.
        /// </summary>
        public override int GetHashCode()
        {
            return psw.GetHashCode() ^ aes.Key.GetHashCode() ^ (int)proto ^ (face << 4);
        }
        /// <summary>
        /// A non-LevelSecurity argument is ordered without any field comparison. Against null this
        /// instance sorts after it (1), and against an object of another type it sorts before it
        /// (-1).
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            LevelSecurity ls = obj as LevelSecurity;
            if (ls == null) return obj == null ? 1 : -1;
            return CompareTo(ls);
        }

        //----------------------------------- C o p y O n W r i t e ------------------------------------

        [Serializable]
        [DisplayName("Security"), Description("Security Parameters"), XmlRoot("security")]
        public class CopyOnWrite : Notifying, ILevelSecurityProvider, IEquatable<CopyOnWrite>, IComparable<CopyOnWrite>, IComparable
        {
            /// <summary>
            /// This starts non-null so that Password, GetHashCode and CompareTo can use it before
            /// any set. The string SetSec then keeps it non-null.
            /// </summary>
            private string psw = string.Empty;
            private PROTOCOL proto;
            private sbyte face;
            private Key128 key;

            /// <summary>
            /// The cache is excluded from serialization; only the four fields are stored, and
            /// Security rebuilds the cache on the next read after deserialization.
            /// </summary>
            [NonSerialized]
            private LevelSecurity it;

            /// <summary>
            /// Compares through object.Equals so that value types such as PROTOCOL, sbyte and
            /// Key128 work. An unchanged value returns false without clearing the cache or raising
            /// a notification. A changed value is stored first, then the cache is cleared, then the
            /// change is announced, so handlers that read Security get a rebuilt instance.
            /// </summary>
            protected bool SetSec<T>(string prop, ref T field, T value)
            {
                if (object.Equals(field, value)) return false;
                field = value;
                Interlocked.Exchange(ref it, null);
                OnPropertyChanged(prop);
                return true;
            }
            /// <summary>
            /// Null is turned into an empty string, so Password never becomes null through its
            /// setter. The string comparison here is ordinal.
            /// </summary>
            protected bool SetSec(string prop, ref string field, string value)
            {
                if (value == null) value = string.Empty;
                if (field != null && field.Equals(value)) return false;
                field = value;
                Interlocked.Exchange(ref it, null);
                OnPropertyChanged(prop);
                return true;
            }

            /// <summary>
            /// Each property setter goes through SetSec, so any real change to a field invalidates
            /// the cached Security.
            /// </summary>
            [F("psw"), Default(""), Display("Access Password", "Přístupové heslo")]
            public string Password { get { return psw; } set { SetSec("Password", ref psw, value); } }
            [F("proto"), Default(PROTOCOL.Packet), Display("Protocol", "Protokol")]
            public PROTOCOL Protocol { get { return proto; } set { SetSec("Protocol", ref proto, value); } }
            /// <summary>
            /// Unlike LevelSecurity.Face, this returns the raw stored value, so an editor shows 0
            /// rather than DefaultFace.
            /// </summary>
            [F("face"), Default(DEFAULT_FACE), Display("Face", "Rozhraní"),Help("Report interface","Rozhraní reportu")]
            public sbyte Face { get { return face; } set { SetSec("Face", ref face, value); } }

            /// <summary>
            /// Changing the key here only clears the cache. The next read of Security builds a
            /// cipher from this key through the Create overload that takes a Key128.
            /// </summary>
            [F("key"), Display("Cipher Key", "Šifrovací klíč"), Default(typeof(Key128), "00000000000000000000000000000000")]
            public Key128 Key { get { return key; } set { SetSec("Key", ref key, value); } }
            /// <summary>
            /// The getter goes through Security, so reading Cipher builds and caches the instance.
            /// The setter acts only when the new cipher's key differs, and it builds a
            /// LevelSecurity directly with its constructor, so that instance skips MakeUnique
            /// before Security stores it.
            /// </summary>
            [XmlIgnore, Browsable(false), ReadOnly(true)]
            public AES Cipher { get { return Security.Cipher; } set { if (key != value.Key) Security = new LevelSecurity(face, psw, proto, value); } }
            [XmlIgnore, Browsable(false), ReadOnly(true)]
            public LevelSecurity Security
            {
                // The cache is read once into a local so that a concurrent clear cannot turn it
                // into null between the check and the return.
                get
                {
                    LevelSecurity s = it;
                    if (s != null) return s;
                    // CopyOnWrite keeps no flags, so the built instance uses the overload without
                    // flags and UseMark on it depends only on that overload's default.
                    s = LevelSecurity.Create(face, psw, proto, key);
                    // The new instance is published only if the cache is still empty. When another
                    // thread won the race, its instance is returned instead, so concurrent readers
                    // end up sharing one cached object.
                    var n = Interlocked.CompareExchange(ref it, s, null);
                    return n == null ? s : n;
                }
                set
                {
                    // The given instance becomes the cache even when all of its fields already
                    // match, so later reads return exactly this reference.
                    it = value;
                    // Each differing field adds 0x100 to the count in the high byte and its own
                    // bit to the low byte. For example, a different password and key give 0x101 +
                    // 0x108 = 0x209: a count of 2 with bits 1 and 8 set.
                    int ch = 0;
                    if (psw != value.psw) ch += 0x101;
                    if (proto != value.proto) ch += 0x102;
                    if (face != value.face) ch += 0x104;
                    if (key != value.aes.Key) ch += 0x108;
                    // Nothing differs, so no field is written and no notification is raised; only
                    // the cache reference has changed.
                    if (ch == 0) return;
                    psw = value.psw;
                    proto = value.proto;
                    face = value.face;
                    key = value.aes.Key;
                    // When three or four fields changed (ch >> 8 > 2, e.g. 0x307 >> 8 = 3), one
                    // notification with an empty property name replaces the separate ones. With
                    // one or two changes, each changed property is named from its low-byte bit.
                    if (ch >> 8 > 2) OnPropertyChanged(""); else
                    {
                        if ((ch & 1) != 0) OnPropertyChanged("Password");
                        if ((ch & 2) != 0) OnPropertyChanged("Protocol");
                        if ((ch & 4) != 0) OnPropertyChanged("Face");
                        if ((ch & 8) != 0) OnPropertyChanged("Key");
                    }
                }
            }

            /// <summary>
            /// The device id is ignored, and every device gets the cached Security instance.
            /// </summary>
            public LevelSecurity GetLevelSecurity(uint devid)
            { return Security; }
            /// <summary>
            /// Compares the editable fields directly, so two editors with the same values are equal
            /// even if their caches hold different references.
            /// </summary>
            public bool Equals(CopyOnWrite other)
            {
                return face == other.face && proto == other.proto && key == other.key && psw == other.psw;
            }
            /// <summary>
            /// Uses the same order as LevelSecurity.CompareTo (face, protocol, key, password), but
            /// on the editor's own fields.
            /// </summary>
            public int CompareTo(CopyOnWrite other)
            {
                int i = face - other.face; if (i != 0) return i;
                i = (int)proto - (int)other.proto; if (i != 0) return i;
                i = key.CompareTo(other.key); if (i != 0) return i;
                return psw.CompareTo(other.psw);
            }
            //..........................................................................................
            public override bool Equals(object obj)
            {
                CopyOnWrite cow = obj as CopyOnWrite;
                // Casting to object makes this a reference null check even if an equality operator
                // is defined along the type's hierarchy.
                if ((object)cow == null) return false;
                return Equals(cow);
            }
            public override int GetHashCode()
            {
                // Mixes the same fields in the same way as LevelSecurity.GetHashCode, so an editor
                // and its built instance hash alike when their fields match.
                return psw.GetHashCode() ^ key.GetHashCode() ^ (int)proto ^ (face << 4);
            }
            int IComparable.CompareTo(object obj)
            {
                CopyOnWrite cow = obj as CopyOnWrite;
                // Follows the same rule as the LevelSecurity version: the instance sorts after
                // null and before objects of any other type.
                if ((object)cow == null) return obj == null ? 1 : -1;
                return CompareTo(cow);
            }
        }
    }
}
