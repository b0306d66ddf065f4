/*
 * Models conditional execution groups and phone, IP and sender address entries of the enclosing C7
 * root, for property grids, text conversion and a fixed-width binary record. GroupList owns a
 * fixed array of 127 Group lists. Its converter shows only the non-empty groups, each tagged with
 * one bit taken from the root's G, M, S or F mask. Group.Format and Group.Parse map a group byte
 * to text such as "M9" or "!4" and back. GsmAddr holds the address text, the parsed IP, port and
 * roam values, and a reference to an action Program. Phone normalises phone numbers or
 * "@ip,port,,roam" strings in its Addr setter and reads and writes fixed-width fields, while
 * Sender keeps an IP address with per-network delay and bulk limits and rebuilds its text lazily
 * from the stored IP and port.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Solvario;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.CodeDom;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.IO;

namespace Level {
  public partial class C7 : Notifying.WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7 {

    public partial class Group : ListCore<GroupRef>, ICollection<GroupRef>, ICollection {
      /// <summary>
      /// Lets a property grid expand a Group into one read-only child per entry, and collapse it to
      /// a space-separated list of the distinct objects it targets.
      /// </summary>
      public class Converter : TypeConverter {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
          return true;
        }
        /// <summary>
        /// Descriptors come from the Group's cached Props array, so they are built once per Group
        /// and address entries by position, not by object.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
          Group gr = (Group)value;
          PropertyDescriptor[] props;
          props = gr.Props;
          return new PropertyDescriptorCollection(props);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
          if (destinationType == typeof(string)) {
            Group gr = (Group)value;
            List<Obj> items = new List<Obj>();
            foreach (GroupRef it in gr) {
              Obj o = it.obj;
              // A command is replaced by its action before the duplicate check, so two commands
              // sharing one action give a single name, and names keep their order of first
              // appearance.
              if (o is Command) o = ((Command)o).action; // Zobraz skutecne akce z prikazu, vnorene G1/G2 prikazy nedavej nikam
              if (!items.Contains(o))
                items.Add(o);
            }
            StringBuilder sb = new StringBuilder();
            foreach (Obj it in items) {
              if (sb.Length > 0) sb.Append(' ');
              Named named = it as Named;
              // Named objects show their Name, other objects show their long type name, and a null
              // entry shows the localised "[Parameters]" label.
              sb.add(named != null ? named.Name : it != null ? TYPE.GetLongName(it) : Lang.cz ? "[Parametry]" : "[Parameters]");
            }
            return sb.ToString();
          } else
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Describes the entry at position idx of one Group; the property name is the 1-based
        /// position, so idx 0 is named "1".
        /// </summary>
        public class Desc : PropertyDescriptor {
          private Group grp;
          private int idx;
          public Group Group { get { return this.grp; } }
          public int Index { get { return this.idx; } }
          public Desc(Group grp, int idx) : base((idx + 1).ToString(), null) {
            this.grp = grp;
            this.idx = idx;
          }
          public override bool IsReadOnly { get { return true; } }
          public override bool CanResetValue(object component) { return false; }
          public override Type ComponentType { get { return typeof(Group); } }
          /// <summary>
          /// Ignores the component argument and always reads from the Group given to the
          /// constructor.
          /// </summary>
          public override object GetValue(object component) { return this.grp[this.idx]; }
          public override Type PropertyType { get { return typeof(GroupRef); } }
          public override void ResetValue(object component) { throw new NotSupportedException(); }
          public override void SetValue(object component, object value) { }
          public override bool ShouldSerializeValue(object component) { return false; }
          public override string DisplayName {
            get {
              GroupRef gr = grp[idx];
              // Rereads the entry on every call, so the label follows whatever object currently
              // sits at this index.
              return gr.obj == null ? Lang.cz ? "[Parametry]" : "[Parameters]" : TYPE.GetLongName(gr.obj);
            }
          }
        }//PropertyDescriptor desc

      }//class converter
      [XmlNo]
      [Browsable(false)]
      public int Index { get { return this.index; } }
      [XmlNo]
      [Browsable(false)]
      public int Count { get { return base.CountCore; } }

      public bool Contains(GroupRef item) { return base.ContainsCore(item); }
      public IEnumerator<GroupRef> GetEnumerator() { return base.GetEnumeratorCore(); }

      public GroupRef this[int idx] { get { return base.GetCore(idx); } }
      [XmlNo]
      [Browsable(false)]
      internal PropertyDescriptor[] Props {
        // Built on first access with one descriptor per entry, sized to Count at that moment, and
        // reused on every later access.
        get {
          if (this.props == null) {
            this.props = new Group.Converter.Desc[this.Count];
            for (int x = 0; x < this.props.Length; x++)
              this.props[x] = new Group.Converter.Desc(this, x);
          }
          return this.props;
        }
      }

      bool ICollection.IsSynchronized { get { return false; } }
      object ICollection.SyncRoot { get { return this; } }
      IEnumerator IEnumerable.GetEnumerator() { return base.GetEnumeratorCore(); }
      /// <summary>
      /// Through ICollection&lt;GroupRef&gt; the group is read-only; Add, Clear and Remove all
      /// throw NotSupportedException.
      /// </summary>
      bool ICollection<GroupRef>.IsReadOnly { get { return true; } }
      void ICollection<GroupRef>.Add(GroupRef item) { throw new NotSupportedException(); }
      void ICollection<GroupRef>.Clear() { throw new NotSupportedException(); }
      bool ICollection<GroupRef>.Remove(GroupRef item) { throw new NotSupportedException(); }
      public void CopyTo(Array array, int index) { base.CopyToCore(array, index); }
      public void CopyTo(GroupRef[] array, int index) { base.CopyToCore(array, index); }

      /// <summary>
      /// Prefix letters indexed by the block number in bits 5 and 6; Format never uses entry 0,
      /// because block 0 gets no prefix.
      /// </summary>
      private static char[] gblock = new char[] { 'G', 'M', 'S', 'F' };

      // Convert 0..127 to G#, M# etc.
      public static string Format(int grp) { return Format((byte)grp); }
      /// <summary>
      /// Bits 0 to 4 hold the number within a block minus one, bits 5 and 6 the block, and bit 7
      /// the "!" flag. For example, 40 gives n = 9 and block 1, so "M9", and 131 gives "!4".
      /// </summary>
      public static string Format(byte grp) {
        // A low part of 127 means no group: 255 formats as an empty string and 127 as "0".
        if ((grp & 127) == 127)
          return (grp == 255) ? String.Empty : "0";
        byte n = (byte)((grp & 31) + 1);
        byte b = (byte)((grp >> 5) & 3);
        String gs = n.ToString();
        if (b > 0)
          gs = gblock[b].ToString() + gs;
        if (grp >= 128)
          gs = "!" + gs;
        return gs;
      }

      /// <summary>
      /// Inverse of Format. A null or empty string gives 255, and a leading "!" sets bit 7 on the
      /// result.
      /// </summary>
      public static byte Parse(string it) {
        if (STR.IsEmptyOrNull(it))
          return 255;
        it = it.Trim();
        bool ignore = (it[0] == '!');
        if (ignore)
          it = it.Substring(1).Trim();
        byte baseGrp = 0;
        // A "grp" or "mrk" prefix is skipped whole, but S and F only as one letter. If nothing is
        // left after "!", no prefix is taken and the number parse fails with FormatException.
        switch (it.Length > 0 ? Char.ToUpperInvariant(it[0]) : '0') {
          case 'G': it = it.Substring(STR.StartsWithOIC(it, "grp") ? 3 : 1).Trim(); break;
          case 'M': baseGrp = 32; it = it.Substring(STR.StartsWithOIC(it, "mrk") ? 3 : 1).Trim(); break;
          case 'S': baseGrp = 64; it = it.Substring(1).Trim(); break;
          case 'F': baseGrp = 96; it = it.Substring(1).Trim(); break;
        }
        byte grp;
        if (!byte.TryParse(it, out grp))
          throw new FormatException(Lang.cz ? "Skupiny se značí číslem, případně za prefixem G/M/S/F/grp/mrk" : "Groups are specified by number, possibly after prefix G/M/S/F/grp/mrk");
        // Converts to a 0-based value within 7 bits: "0" becomes (0 - 1) & 127 = 127, "1" becomes
        // 0, and "32" becomes 31.
        grp = (byte)(((grp - 1) & 127));
        // The block base is added only for results below 32, so larger numbers count as absolute:
        // "M40" gives 39, which Format writes as "M8", and a plain "45" gives 44, written "M13".
        if (grp < 32)
          grp += baseGrp;
        // For example, "!M9" parses to 9 - 1 + 32 = 40, then sets bit 7 for 168, which Format
        // turns back into "!M9".
        if (ignore)
          grp |= 128;
        return grp;
      }

    }//class Group

    // Conditional execution group
    [PropsAttribute("")]
    [XmlPropsAttribute("")]
    [TypeConverter(typeof(GroupList.Converter))]
    [DisplayAttribute("Conditional Groups", "Podmíněné skupiny")]
    public class GroupList : ICollection<Group>, ICollection, IC7 {
      /// <summary>
      /// Back reference to the owning C7, read by the converter for the G, M, S and F bit masks.
      /// </summary>
      internal C7 root;
      public C7 Root { get { return root; } }
      /// <summary>
      /// Both IC7 callbacks are deliberately empty, so notifications sent to the list go nowhere.
      /// </summary>
      void IC7.Notify(string prop) { }
      void IC7.Deleting(IC7 obj, string prop) { }
      /// <summary>
      /// Slots 0 to 126 match the group bytes Parse yields below 127. The value 127, written "0",
      /// has no slot.
      /// </summary>
      internal Group[] arr = new Group[127];
      /// <summary>
      /// Every slot is filled at construction with its own index, so a Group's Index equals its
      /// array position.
      /// </summary>
      internal GroupList(C7 root) {
        this.root = root;
        for (int x = 0; x < arr.Length; x++)
          arr[x] = new Group(this, x);
      }
      /// <summary>
      /// Cached descriptors for the non-empty groups; Clear sets this to null so the next
      /// GetProperties rebuilds it.
      /// </summary>
      internal Converter.Desc[] cprops;
      /// <summary>
      /// Clears the cache first, then empties each of the 127 groups.
      /// </summary>
      internal void Clear() {
        this.cprops = null;
        foreach (Group g in this)
          g.Clear();
      }
      [XmlNo]
      [Browsable(false)]
      public int Count { get { return 127; } }
      public IEnumerator<Group> GetEnumerator() {
        foreach (Group item in arr)
          yield return item;
      }
      public Group this[int idx] { get { return this.arr[idx]; } }

      bool ICollection.IsSynchronized { get { return false; } }
      object ICollection.SyncRoot { get { return this; } }
      IEnumerator IEnumerable.GetEnumerator() { return this.arr.GetEnumerator(); }
      bool ICollection<Group>.Contains(Group item) { return ARR.Contains(this.arr, item); }
      bool ICollection<Group>.IsReadOnly { get { return true; } }
      void ICollection<Group>.Add(Group item) { throw new NotSupportedException(); }
      void ICollection<Group>.Clear() { throw new NotSupportedException(); }
      bool ICollection<Group>.Remove(Group item) { throw new NotSupportedException(); }
      public void CopyTo(Array array, int index) { this.arr.CopyTo(array, index); }
      public void CopyTo(Group[] array, int index) { this.arr.CopyTo(array, index); }

      public class Converter : TypeConverter {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
          return true;
        }
        /// <summary>
        /// Builds the descriptor list once and reuses it. It snapshots which groups were non-empty,
        /// and the mask bits, at the moment of building.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
          GroupList gl = (GroupList)value;
          if (gl.cprops == null) {
            C7 n = gl.root;
            uint g = n.G;
            uint m = n.M;
            uint s = (uint)n.S;
            uint f = (uint)n.F;
            if (gl.Count == 0)
              gl.cprops = TYPE<Desc>.EmptyArray;
            else {
              var cprops = new List<Desc>();
              for (byte x = 0; x < 127; x++)
                if (gl[x].Count > 0)
                  cprops.Add(new Desc(x, (byte)(((x < 32) ? g : (x < 64) ? m : (x < 96) ? s : f) >> (x & 31) & 1)));
              gl.cprops = cprops.ToArray();
            }
          }
          PropertyDescriptor[] props = gl.cprops;
          return new PropertyDescriptorCollection(props);
        }

        public class Desc : PropertyDescriptor {
          private byte idx;
          private byte val;
          public byte Index { get { return this.idx; } }
          public byte Value { get { return this.val; } }
          /// <summary>
          /// Named by the 1-based index, and Value holds the mask bit captured when the descriptor
          /// was built.
          /// </summary>
          public Desc(byte idx, byte val) : base((idx + 1).ToString(), NListConverter.Desc.EXTRA) { this.idx = idx; this.val = val; }
          public override bool IsReadOnly { get { return true; } }
          public override bool CanResetValue(object component) { return false; }
          public override Type ComponentType { get { return typeof(GroupList); } }
          public override object GetValue(object component) { return ((GroupList)component)[this.idx]; }
          public override Type PropertyType { get { return typeof(Group); } }
          public override void ResetValue(object component) { throw new NotSupportedException(); }
          public override void SetValue(object component, object value) { throw new NotSupportedException(); }
          public override bool ShouldSerializeValue(object component) { return false; }
          public override string DisplayName {
            get {
              // For idx 40 with val 1, the English label is "M9", a tab, "Group 41", a tab, then
              // "[1]", since the base DisplayName is idx + 1.
              return Lang.lfmt(Lang.cz ? "{2}{3:D}\tSkupina {0}\t[{1}]" : "{2}{3:D}\tGroup {0}\t[{1}]", base.DisplayName, val,
                     idx < 32 ? 'G' : idx < 64 ? 'M' : idx < 96 ? 'S' : 'F', (idx & 31) + 1);
            }
          }
        }//PropertyDescriptor Desc
      }//converter
    }//group list

    [DisplayAttribute("Phone/IP", "Telefon/IP", EnNew = "[New Phone]", CzNew = "[Nové tel. číslo]")]
    public abstract class PhoneBase : Named {
      /// <summary>
      /// Subclasses decide IP-ness; IsPhone is simply its negation unless overridden.
      /// </summary>
      [Browsable(false)]
      [XmlNo]
      public abstract bool IsIp { get; }
      [Browsable(false)]
      [XmlNo]
      public virtual bool IsPhone { get { return !this.IsIp; } }
      [Browsable(false)]
      [XmlNo]
      public virtual bool IsLocal { get { return false; } }
    }

    [DisplayAttribute("Phone/IP", "Telefon/IP", EnNew = "[New Phone]", CzNew = "[Nové tel. číslo]")]
    public abstract class PhoneBaseEx : PhoneBase {
    }

    [PropsAttribute("Name,Addr,Action")]
    [XmlPropsAttribute("Name,Addr,ActionName")]
    [DisplayAttribute(EnNew = "[New IP Address]", CzNew = "[Nová IP adresa]"),]
    public abstract class GsmAddr : PhoneBaseEx {
      /// <summary>
      /// The raw address text as stored, plus the action reference registered under the property
      /// name "Action".
      /// </summary>
      protected string addr;
      protected readonly Ref<Program> act;
      protected GsmAddr() {
        this.act = new Ref<Program>(this, "Action");
      }

      /// <summary>
      /// Parsed forms of an IP address, filled by the Addr setters and excluded from serialization.
      /// </summary>
      [NonSerialized] protected uint ip;
      [NonSerialized] protected ushort port;
      [NonSerialized] protected RoamFlag roam;

      public abstract String Addr { get; set; }

      /// <summary>
      /// Passes 1 for IP entries and 0 otherwise to the naming helpers, so both unique names and
      /// node indexes depend on IsIp.
      /// </summary>
      public override string GetUniqueName<T>(Dictionary<string, T> space) { return base.GetUniqueName<T>(space, (Named.AddOne)(this.IsIp ? 1 : 0)); }
      protected override void SetNodeIndex() { base.SetNodeIndex(this.IsIp ? 1 : 0); }

      [XmlNo]
      [DefaultAttribute(null)]
      [DisplayAttribute(CZ = "Akce")]
      [SmsAttribute(".action")]
      public Program Action {
        // Returns null whenever the entry cannot have an action, even if the reference still holds
        // one.
        get { return this.CanHaveAction ? this.act.obj : null; }
        set { this.act.Set(value); }
      }
      [XmlA("action")]
      [DefaultAttribute("")]
      [Browsable(false)]
      [EditorBrowsable(EditorBrowsableState.Never)]
      public String ActionName {
        get { return this.CanHaveAction ? this.act.Name : ""; }
        // For entries that cannot have an action, the assigned name is ignored without error.
        set { if (this.CanHaveAction) this.act.Name = value; }
      }

      [Browsable(false)]
      [XmlNo]
      public uint IpAddr { get { return this.IsIp ? this.ip : 0u; } }
      [Browsable(false)]
      [XmlNo]
      public UInt16 IpPort { get { return this.IsIp ? this.port : (ushort)0; } }
      [Browsable(false)]
      [XmlNo]
      public RoamFlag Roam { get { return this.IsIp ? this.roam : RoamFlag.Home; } }

      protected internal static readonly char[] AddressSeparators = new char[] { '.', ',', ':', ' ', '\t', '\r', '\n' };
      [Browsable(false)]
      [XmlNo]
      public abstract bool CanHaveAction { get; }
      [Browsable(false)]
      [XmlNo]
      public abstract bool IsData { get; }
    }

    [PropsAttribute("Name,Addr,Action")]
    [XmlPropsAttribute("Name,Addr,ActionName")]
    [DisplayAttribute("Phone/IP", "Telefon/IP", EnNew = "[New Phone]", CzNew = "[Nové tel. číslo]")]
    public class Phone : GsmAddr {
      public Phone() { }
      public Phone(string addr) { this.Addr = addr; }

      protected override string acronym { get { return "phn"; } }
      protected override void ConvertName(ref string value) { ConvertPhoneName(ref value); }
      /// <summary>
      /// Makes a phone name usable as an identifier. A leading "+" is kept, other non-letter starts
      /// get a "_" prefix, the result is cut to 8 characters, and bad characters become "_". For
      /// example, "9 home" becomes "_9_home".
      /// </summary>
      public static void ConvertPhoneName(ref string value) {
        if (value == null)
          value = "";
        if (value.Length == 0)
          return;
        // Make lig letter
        StringBuilder cb = null;
        int i = 0;
        char c = value[0];
        // Reading value[i++] consumes the plus, so the check loop starts at index 1 and the "+"
        // survives; a lone "+" is returned unchanged.
        if (c == '+') {
          if (value.Length == 1)
            return;
          else
            c = value[i++];
        } else if (c > 'z' || c < 'A' || (!Char.IsLetter(c) && c != '_'))
          cb = new StringBuilder("_").add(value);
        // Truncation happens before the character loop, so only the first 8 characters are
        // checked.
        if ((ReferenceEquals(cb, null) ? value.Length : cb.Length) > 8) { // Shorten lig too long
          if (cb == null)
            cb = new StringBuilder(value);
          cb.Length = 8;
        }
        // Replaces any character outside '0'..'z' that is not a letter, digit or '_' with '_'. For
        // example, "+420 777" becomes "+420_777".
        for (int le = ReferenceEquals(cb, null) ? value.Length : cb.Length; i < le; i++) {  // Convert lig letters
          c = ReferenceEquals(cb, null) ? value[i] : cb[i];
          if (c < '0' || c > 'z' || (!Char.IsLetterOrDigit(c) && c != '_')) {
            if (cb == null)
              cb = new StringBuilder(value);
            cb[i] = '_'; // invalid char to underscore
          }
        }
        if (cb != null)
          value = cb.ToString();
      }
      /// <summary>
      /// A leading "+" is stripped only for validation; the stored name keeps it.
      /// </summary>
      protected override bool VerifyName(string value) {
        if (value.Length != 0 && value[0] == '+')
          value = value.Substring(1);
        return base.VerifyName(value);
      }

      [XmlA("addr")]
      [DisplayAttribute("Number / IP Address", "Číslo / IP Adresa")]
      [Sms("*", "Phone Number (write to EEPROM/FLASH)", "Tel. číslo (zápis do EEPROM/FLASH)", ".ram", "Phone Number (write to RAM only)", "Tel. číslo (zápis pouze do RAM)")]
      [HelpAttribute("Telephone number or @ip,port,,roam (roam: 0 = home network only, 1 = in any network, 2 = in home or VIP, 3 = in home or national roaming)",
                     "Telefonní číslo nebo @ip,port,,roam (roam: 0 = pouze v domácí síti, 1 = v jakékoliv, 2 = v domácí či VIP, 3 = v domácí čí národním roamingu)")]
      public override unsafe string Addr {
        get { return this.addr; }
        set {
          unchecked {
            // A null value is a no-op only when both the address and the action are already empty;
            // otherwise it is treated as clearing the address.
            if (value == null) {
              if (this.addr == null && this.act.IsEmpty)
                return;
              value = "";
            }
            value = value.Trim();
            if (this.addr == value)
              return;
            // A leading "@" selects the IP branch. Anything else is normalised as a phone number,
            // and each branch refuses to switch an existing entry to the other kind.
            bool ip = value.Length > 0 && value[0] == '@';
            if (!ip) {
              if (this.addr != null && this.addr.Length > 0 && this.addr[0] == '@')
                this.Error(this.name + ".addr", Lang.CzUi ? "Nelze změnit IP adresu na tel. číslo" : "Cannot change IP address to phone number");
              // The wildcards "*" and "D*", and the empty string, are stored as given without
              // normalisation.
              if (value.Length > 0 && value != "*" && value != "D*") {
                const int max = 16;
                // The loop writes at most 15 characters, so any longer input is cut off silently.
                char* buff = stackalloc char[max];
                int o = 0;  // Char read
                int x = 0;  // Char write
                // The minimum output length is 3, or 4 with a "D" prefix, plus 4 more with "+".
                // For example, "+420" needs 7 and has 4, so it is reported as too short.
                int minLen = 3;  // Minimal length of output buffer
                bool minAst = true; // Can be '*' as wildcard if first char
                bool ast = false;   // Attribute: '*' or '#' directly after plus, use for attribute or special service
                // A "d" or "D" prefix is always stored as uppercase "D".
                if (value[0] == 'D' || value[0] == 'd') {
                  buff[x++] = 'D';
                  ++o;
                  ++minLen;
                  minAst = false; // not Numeric at the first
                }
                if (value.Length > o && value[o] == '+') {
                  buff[x++] = '+';
                  ++o;
                  minLen = minLen + 4;
                  minAst = false; // not Numeric at the first
                }
                bool firstDigit = true;
                for (; o < value.Length && x < max - 1; ++o) {
                  // Whitespace is dropped, so "602 123 456" is stored as "602123456".
                  if (!Char.IsWhiteSpace(value, o)) {
                    if (Char.IsDigit(value, o)) {
                      if (firstDigit)
                        minAst = false;
                      buff[x++] = value[o];
                      firstDigit = false;
                    } else if ((!ast && value[o] == '?') || (minAst && (value[o] == '*' || value[o] == '#'))) {
                      buff[x++] = value[o];
                      firstDigit = false;
                      if (value[o] == '?')
                        minAst = false; // not Numeric at first
                      else
                        ast = true;
                    } else
                      this.Error(this.name + ".addr", Lang.CzUi ? "Nepřípustný znak '{0}' na pozici {1}" : "Bad character '{0}' at position {1}", value[o], o);
                  }
                }
                if (x < minLen)
                  this.Error(this.name + ".addr", Lang.CzUi ? "Příliš krátké" : "Too short");
                value = new String(buff);
              }
            } else {
              if (!this.act.IsEmpty || (this.addr != null && this.addr.Length > 0 && this.addr[0] != '@'))
                this.Error(this.name + ".addr", Lang.CzUi ? "Nelze změnit tel. číslo na IP adresu" : "Cannot change phone number to IP address");
              if (value == "@")
                value = "@0.0.0.0:32768";
              else if (value.StartsWith("@,"))
                value = "@0.0.0.0:" + value.Substring(2);
              // Empty entries are removed, so the "" between ",," in the canonical form does not
              // take a slot.
              String[] ns = value.Substring(1).Split(AddressSeparators, StringSplitOptions.RemoveEmptyEntries);
              if (ns.Length < 4)
                this.Error(this.name + ".addr", Lang.CzUi ? "Méně než 4 čísla" : "Less than four numbers");
              byte n, m, b, f;
              // The port defaults to 32768 and the roam flag to 0 when those parts are absent.
              ushort p = 32768;
              byte rflag = 0;
              if (!byte.TryParse(ns[0], out n))
                this.Error(this.name + ".addr", "Could not parse first number");
              if (!byte.TryParse(ns[1], out m))
                this.Error(this.name + ".addr", "Could not parse second number");
              if (!byte.TryParse(ns[2], out b))
                this.Error(this.name + ".addr", "Could not parse third number");
              if (!byte.TryParse(ns[3], out f))
                this.Error(this.name + ".addr", "Could not parse fourth number");
              if (ns.Length > 4 && !ushort.TryParse(ns[4], out p))
                this.Error(this.name + ".addr", "IP Port");
              if (ns.Length > 5) {
                if (!byte.TryParse(ns[ns.Length > 6 ? 6 : 5], out rflag))    // ,,<flag>
                  this.Error(this.name + ".addr", "Roam Flag");
              }
              this.ip = ((uint)n << 24) | ((uint)m << 16) | ((uint)b << 8) | (uint)f;
              this.port = p;
              this.roam = (RoamFlag)rflag;
              value = STR.Invariant("@{0}.{1}.{2}.{3},{4},,{5}", n, m, b, f, p, rflag);
            }
            // Normalised text is stored through Set under the property name "Addr".
            this.Set("Addr", ref this.addr, value);
          }
        }
      }

      [Browsable(false)]
      [XmlNo]
      public override bool CanHaveAction { get { return this.addr == null || this.addr.Length == 0 || this.addr[0] != '@'; } }
      [Browsable(false)]
      [XmlNo]
      public override bool IsData { get { return !STR.IsEmptyOrNull(this.addr) && this.addr[0] == 'D'; } }
      [Browsable(false)]
      [XmlNo]
      public override bool IsIp { get { return !STR.IsEmptyOrNull(this.addr) && this.addr[0] == '@'; } }

      /// <summary>
      /// The 8-character name plus one byte, and the 31-character address plus one byte, mirror the
      /// 9- and 32-byte fields Write emits; the action follows.
      /// </summary>
      public override void Read(Stream s) {
        this.Name = ARR.str(s, 8);
        ARR.b(s);
        this.Addr = ARR.str(s, 31);
        ARR.b(s);
        this.act.Read(s);
      }
      /// <summary>
      /// Each phone record advances the layout offset by a fixed 44 bytes.
      /// </summary>
      public override void Prepare(ref int off) {
        off += 44;
      }
      public override void Write(Stream s) {
        // A null address is replaced directly, without Set, so Write never passes null to the
        // string writer.
        if (this.addr == null)
          this.addr = "";
        // Writes the OID.PHN tag byte, then the name in 9 bytes and the address in 32, then the
        // action reference.
        ARR.str(ARR.str(ARR.b(s, OID.PHN), this.name, 9), this.addr, 32);
        this.act.Write(s);
      }
    }

    [PropsAttribute("Name,Addr,Enabled,Action,...")]
    [XmlPropsAttribute("Name,Addr,Enabled,ActionName,...")]
    [DisplayAttribute("Sender", "Odesílač", EnNew = "[New Sender]", CzNew = "[Nový odesílač]")]
    public partial class Sender : GsmAddr {
      protected override string acronym { get { return "sndr"; } }

      /// <summary>
      /// Bit 0 of flags means disabled; the delay and bulk fields back the per-network properties
      /// below.
      /// </summary>
      protected UInt16 flags, shome, svip, sroam, nxoff;
      protected uint bhome, bvip, broam;

      [XmlA("addr")]
      [Sms("*", "IP Address", "IP adresa")]
      public override String Addr {
        get {
          // A null address means the text must be regenerated from ip and port; IpAddr's setter
          // clears it for that purpose.
          if (this.addr == null)
            this.addr = IpAddressConverter.Convert(this.ip, this.port);
          return this.addr;
        }
        set {
          if (value == null)
            value = "";
          value = value.Trim();
          if (value.Length > 0 && value[0] == '@')
            value = value.Substring(1);
          if (this.addr == value)
            return;
          // Uses the same octet and port parsing as Phone, but has no roam field.
          String[] ns = value.Split(AddressSeparators, StringSplitOptions.RemoveEmptyEntries);
          if (ns.Length < 4)
            this.Error(this.name + ".addr", "Less than four numbers");
          byte n, m, b, f;
          ushort p = 32768;
          if (!byte.TryParse(ns[0], out n))
            this.Error(this.name + ".addr", "Could not parse first number");
          if (!byte.TryParse(ns[1], out m))
            this.Error(this.name + ".addr", "Could not parse second number");
          if (!byte.TryParse(ns[2], out b))
            this.Error(this.name + ".addr", "Could not parse third number");
          if (!byte.TryParse(ns[3], out f))
            this.Error(this.name + ".addr", "Could not parse fourth number");
          if (ns.Length > 4 && !ushort.TryParse(ns[4], out p))
            this.Error(this.name + ".addr", "IP Port");
          this.ip = ((uint)n << 24) | ((uint)m << 16) | ((uint)b << 8) | (uint)f;
          this.port = p;
          // Assigns the field directly and raises the change event itself, rather than going
          // through Set as Phone does.
          this.addr = value;
          this.OnPropertyChanged("Addr");
        }
      }

      [DisplayAttribute(CZ = "Povolen")]
      [SmsAttribute(".enable")]
      [DefaultAttribute(true)]
      [GridAttribute(Odd=false)]
      public bool Enabled {
        // Enabled is the inverse of bit 0, so a fresh flags value of 0 means enabled.
        get { return (this.flags & 1) == 0; }
        set {
          // Compares the requested disabled state with bit 0 and toggles only on a difference. For
          // example, flags 0 set to false flips bit 0 to 1.
          value = !value;
          if (value == ((this.flags & 1) != 0))
            return;
          this.flags ^= 1;
          this.OnPropertyChanged("Enabled");
        }
      }

      [DefaultAttribute((ushort)0)]
      [SmsAttribute(".homeTime")]
      [DisplayAttribute("Minimal Delay in Home Network [s]", "Minimální prodleva v domácí síti [s]")]
      public ushort HomeDelay {
        // HomeDelay, VipDelay and RoamDelay hold seconds as 16-bit values; the Bulk properties are
        // 32-bit, and each is stored through Set with its own name.
        get { return this.shome; }
        set { this.Set("HomeDelay", ref this.shome, value); }
      }
      [DefaultAttribute(0u)]
      [GridAttribute(Odd=false)]
      [SmsAttribute(".homeLimit")]
      [DisplayAttribute("Minimal Bulk in Home Network", "Minimální velikost v domácí síti")]
      public uint HomeBulk {
        get { return this.bhome; }
        set { this.Set("HomeBulk", ref this.bhome, value); }
      }

      [DefaultAttribute((ushort)0)]
      [SmsAttribute(".vipTime")]
      [DisplayAttribute("Minimal Delay in VIP Network [s]", "Minimální prodleva ve VIP síti [s]")]
      public ushort VipDelay {
        get { return this.svip; }
        set { this.Set("VipDelay", ref this.svip, value); }
      }
      [DefaultAttribute(0u)]
      [GridAttribute(Odd=false)]
      [SmsAttribute(".vipLimit")]
      [DisplayAttribute("Minimal Bulk in VIP Network", "Minimální velikost ve VIP síti")]
      public uint VipBulk {
        get { return this.bvip; }
        set { this.Set("VipBulk", ref this.bvip, value); }
      }

      [DefaultAttribute((ushort)0)]
      [SmsAttribute(".roamTime")]
      [DisplayAttribute("Minimal Delay in Non-VIP Roaming [s]", "Minimální prodleva v ne-VIP roamingu [s]")]
      public ushort RoamDelay {
        get { return this.sroam; }
        set { this.Set("RoamDelay", ref this.sroam, value); }
      }
      [DefaultAttribute(0u)]
      [GridAttribute(Odd=false)]
      [SmsAttribute(".roamLimit")]
      [DisplayAttribute("Minimal Bulk in Non-VIP Roaming", "Minimální velikost v ne-VIP roamingu")]
      public uint RoamBulk {
        get { return this.broam; }
        set { this.Set("RoamBulk", ref this.broam, value); }
      }

      [Browsable(false)]
      [XmlNo]
      public override bool CanHaveAction { get { return true; } }
      [Browsable(false)]
      [XmlNo]
      public override bool IsIp { get { return true; } }
      [Browsable(false)]
      [XmlNo]
      public override bool IsData { get { return false; } }

      [Browsable(false)]
      [XmlNo]
      public new uint IpAddr {
        get { return this.ip; }
        set { if (this.Set("Addr", ref this.ip, value)) this.addr = null; }
      }
    }//sender

  }//C7

}//Level
