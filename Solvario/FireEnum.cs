using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Xml.Serialization;

namespace Solvario {
  // cache for enum infos + named info value struct + converter for enums that supports multiple items, localization and alternative names
  public class FireEnum : EnumConverter {

    /// <summary>
    /// Per-type cache of reflected enum values, shared by all instances and threads; an entry is
    /// built once and then only read.
    /// </summary>
    protected static readonly SyncDict<Type,EnumInfo> cache = new SyncDict<Type,EnumInfo>();

    /// <summary>
    /// Signed underlying types are widened through Int64 and reinterpreted, so -1 in an int enum
    /// becomes 0xFFFFFFFFFFFFFFFF; only UInt64 enums go straight through.
    /// </summary>
    public static ulong ToUint64(Enum value) {
      if (value.GetTypeCode() != TypeCode.UInt64) return unchecked((ulong)((IConvertible)value).ToInt64(CultureInfo.InvariantCulture));
      return ((IConvertible)value).ToUInt64(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Inverse reinterpretation: a ulong enum above long.MaxValue comes back negative instead of
    /// overflowing.
    /// </summary>
    public static long ToInt64(Enum value) {
      if (value.GetTypeCode() != TypeCode.UInt64) return ((IConvertible)value).ToInt64(CultureInfo.InvariantCulture);
      return unchecked((long)((IConvertible)value).ToUInt64(CultureInfo.InvariantCulture));
    }

    public class ValueInfo {
      public readonly FieldInfo field;
      public readonly Enum value;
      public readonly string name; // original name as referenced in code
      public readonly DisplayNameAttribute display; // may be null
      public readonly DisplayAttribute localized; // possibly null
      public readonly ulong longval;
      /// <summary>
      /// True only for exactly one set bit: 8 &amp; 7 == 0 passes, 6 &amp; 5 == 4 fails, and 0 is
      /// excluded explicitly.
      /// </summary>
      public bool IsOneBit { get { return (longval & (longval-1)) == 0 && longval != 0; } }

      internal ValueInfo(FieldInfo field, Enum value, string name) {
        longval = FireEnum.ToUint64((this.value = value));
        this.name = name;
        // localized is non-null only when the display attribute found is actually a
        // DisplayAttribute, so every localized entry also has display set.
        localized = (display = TYPE.GetAttribute<DisplayNameAttribute>(this.field = field)) as DisplayAttribute;
      }

      public override string ToString() { return name; }

    }

    // enum infos : individual values (ValueInfo) + flags (whether the enum has a flags attribute): stored in a syncdict
    public class EnumInfo : IEnumerable<ValueInfo> {

      public ValueInfo[] values;

      public readonly bool flags;

      public EnumInfo(ValueInfo[] values, bool flags) {
        this.values = values;
        this.flags = flags;
      }

      /// <summary>
      /// Cast goes through the non-generic array enumerator, so every item passes a cast on the way
      /// out.
      /// </summary>
      public IEnumerator<ValueInfo> GetEnumerator() { return values.Cast<ValueInfo>().GetEnumerator(); }

      IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }

    }

    /// <summary>
    /// Double-checked lookup: the first read is taken without the lock, and the second read under
    /// the lock stops two threads from building the same entry.
    /// </summary>
    public static EnumInfo GetInfos(Type type) {
      EnumInfo info;
      if (cache.TryGetValue(type, out info)) return info; // pokud existují, jsou platné j hnedka
      using (RWLock.UpgradeableGuard g = cache.Lock()) {
        if (cache.TryGetValue(type, out info)) return info; // check once again, in case another thread has added it between previous check and wait for write lock
        List<ValueInfo> values = new List<ValueInfo>();
        PropsAttribute ps = TYPE.GetAttribute<PropsAttribute>(type);
        // Without a props attribute every static field is listed in declaration order; with one,
        // only the listed names are used, in the listed order, and that order decides which match
        // wins in Convert.
        if (ps == null) {
          foreach (FieldInfo field in type.GetFields()) { // all things needed to retrieve useful information about enum: its type, name of value and value itself (through Parse for each name & not GetField)
            if (!field.IsStatic) continue; // for each field in the enum that is static
            // Each value comes from Enum.Parse on the field name, so aliases with equal numbers
            // get separate entries carrying the same value.
            values.Add(new ValueInfo(field, (Enum)Enum.Parse(type, field.Name), field.Name)); // for each xy value type -> reflection - Enum.Parse(Type etype, string name)
          }
        }
        else {
          foreach (string name in ps.Names.SplitList()) {
            FieldInfo field = type.GetField(name);
            values.Add(new ValueInfo(field, (Enum)Enum.Parse(type, name), name));
          }
        }
        // The entry is published only after the array is complete, so lock-free readers never see
        // a partial list.
        cache[type] = info = new EnumInfo(values.ToArray(), type.IsDefined(typeof(FlagsAttribute),false));
      }
      return info;
    }

    public static string Invariant(Enum value) { return Convert(value, CultureInfo.InvariantCulture); }

    public static string Convert(Enum value) { return Convert(value, CultureInfo.CurrentCulture); }

    /// <summary>
    /// Order of lookup: exact defined value first, then a flag decomposition, then a hex fallback;
    /// the result is never null.
    /// </summary>
    public static string Convert(Enum value, CultureInfo culture) { // Enum -> string (global, todle se volá v nejrůznějších místech programu) 
      Type type = value.GetType();
      EnumInfo info = GetInfos(type);
      foreach (ValueInfo vinfo in info.values) {
        if (vinfo.value.Equals(value)) { // if value was directly found, we can return
          string name = vinfo.name;
          // The localized names are read only when the display attribute is present, because
          // localized is derived from display.
          if (vinfo.display == null) return name;
          string s = vinfo.display.DisplayName;
          if (!s.IsEmptyOrNull()) { // replace name with display name if the name is known
            name = s;
          }
          if (vinfo.localized == null) return name;
          // otherwise try to do localization based on lcid
          if (culture.LCID == 1033) { // english
            s = vinfo.localized.EN;
            if (!s.IsEmptyOrNull()) return s; // if there is localized name for english, return it
            // otherwise keep the display name(s) :)
          } else if (culture.LCID == 127) { // XML
            // For the XML culture without XML names, the lower-cased code name is returned rather
            // than any display name, which keeps stored text independent of display wording.
            if (!vinfo.localized.HasXml) return STR.ToLower(vinfo.name, XmlPropsAttribute.DefaultLowerMode); // return lowercase orig name (SingleWord)
            s = vinfo.localized.XX;
            if (!s.IsEmptyOrNull()) return s; // if there is localized name, return it
            // otherwise keep the display name(s)
  } else if (culture.LCID == 1029 || culture.LCID == 1051) { // czech
            s = vinfo.localized.CZ;
            if (!s.IsEmptyOrNull()) return s; // if there is localized name, return it
            // otherwise keep the display name(s) :)
          }
          return name;
        }
      }
      // Reached only when no defined value equals the input, e.g. a flag combination or an
      // undefined number.
      ulong val = ToUint64(value); // split the long value into flags and convert name intersections --- někdy nic nepřijde, třeba SnapTo.None 
      if (info.flags) {
        ulong original = val;
        StringBuilder sb = null; 
        foreach (ValueInfo vinfo in info.values) {
          // Only single-bit members build the text, so composite members never appear, and each
          // bit is cleared once it is named.
          if (vinfo.IsOneBit && (original & vinfo.longval) != 0) {
            string name = vinfo.name;
            // Here the display name takes priority over localization, the reverse of the
            // single-value path above.
            if (vinfo.display != null && !vinfo.display.DisplayName.IsEmptyOrNull()) name = vinfo.display.DisplayName;
            else if (vinfo.localized != null) {
              if (culture.LCID == 1033) { // english
                string s = vinfo.localized.EN;
                if (!s.IsEmptyOrNull()) name = s;
              } else if (culture.LCID == 127) { // xml
                if (!vinfo.localized.HasXml) name = STR.ToLower(vinfo.name, XmlPropsAttribute.DefaultLowerMode);
                else {
                  string s = vinfo.localized.XX;
                  if (!s.IsEmptyOrNull()) name = s;
                }
              } else if (culture.LCID == 1029 || culture.LCID == 1051) { // czech
                string s = vinfo.localized.CZ;
                if (!s.IsEmptyOrNull()) name = s;
              }
            }
            if (sb == null) sb = new StringBuilder();
            else sb.Append('|');
            sb.Append(name);
            original ^= vinfo.longval;
          }
        }
        // If any bit stays unnamed, the whole value falls back to hex instead of a partial list;
        // with flags 1 and 2 defined, 5 gives hex.
        if (original == 0 && sb != null) return sb.ToString();
      }
      // Hex width follows the underlying size, e.g. int 10 gives "$0000000A", and a negative sbyte
      // gives all 16 digits because it was sign-extended.
      type = Enum.GetUnderlyingType(type); // a little different version of value.ToString() - prefixes hexadecimal possibly unknown values
      if (type == typeof(int) || type == typeof(uint)) return STR.Invariant("${0:X8}", val);
      if (type == typeof(byte) || type == typeof(sbyte)) return STR.Invariant("${0:X2}", val);
      if (type == typeof(short) || type == typeof(ushort)) return STR.Invariant("${0:X4}", val);
      return STR.Invariant("${0:X16}", val);
    }

    public static Enum Invariant(Type type, string value) { bool ok; return Convert(type, value, CultureInfo.InvariantCulture, out ok); } // same as convert, success is ignored

    public static Enum Convert(Type type, string value) { bool ok; return Convert(type, value, CultureInfo.CurrentCulture, out ok); }

    public static Enum Convert(Type type, string value, CultureInfo culture) { bool ok; return Convert(type, value, culture, out ok); }

    /// <summary>
    /// On failure, success is false and the default value of the type is returned instead of
    /// throwing.
    /// </summary>
    public static Enum Convert(Type type, string value, CultureInfo culture, out bool success) {   // string -> Enum (type must be an enum type)
      success = true;
      EnumInfo info = FireEnum.GetInfos(type);
      ulong longval = 0;
      // A bar splits the text only for flags enums; in other enums a bar simply finds no name and
      // goes on to the hex attempt.
      if (!(info.flags && value.Contains("|"))) { // single value || single value with display name/localized name
        foreach (ValueInfo vinfo in info.values) {
          if (vinfo.name == value) return vinfo.value;
          if (vinfo.display != null) {
            if (vinfo.display.DisplayName == value) return vinfo.value;

            if (vinfo.localized != null) {
              if (vinfo.localized.CZ == value || vinfo.localized.XX == value || vinfo.localized.EN == value) return vinfo.value;

              // The lower-cased code name is accepted only for entries that have localization.
              if (STR.ToLower(vinfo.name, XmlPropsAttribute.DefaultLowerMode) == value) return vinfo.value;

              if (!vinfo.localized.Alt.IsEmptyOrNull()) {
                foreach (string name in vinfo.localized.Alt.SplitPipes()) {
                  if (value == name) return vinfo.value;
                }
              }
            }
          }
        }
      }
      else {
        bool ok = true;
        foreach (string name in value.SplitPipes()) {
          bool found = false;
          foreach (ValueInfo vinfo in info.values) {
            // An exact code name stops the search for this part, while display or localized
            // matches keep scanning, so aliases with different values can OR in more bits.
            if (vinfo.name == name) { longval |= vinfo.longval; found = true; break; }
            if (vinfo.display != null) {
              if (vinfo.display.DisplayName == name) { longval |= vinfo.longval; found = true; }
              else if (vinfo.localized != null) {
                if (vinfo.localized.CZ == name || vinfo.localized.XX == name || vinfo.localized.EN == name) { longval |= vinfo.longval; found = true; }
                else if (STR.ToLower(vinfo.name, XmlPropsAttribute.DefaultLowerMode) == name) { longval |= vinfo.longval; found = true; }
                else if (!vinfo.localized.Alt.IsEmptyOrNull()) {
                  foreach (string name2 in vinfo.localized.Alt.SplitPipes()) {
                    if (name == name2) { longval |= vinfo.longval; found = true; break; }
                  }
                }
              }
            }
          } // not found?
          // One unknown part rejects the whole list, and the text is then tried as hex.
          if (!found) { ok = false; break; }
        }
        if (ok) return (Enum)Enum.ToObject(type, longval);
      }
      if (!value.IsEmptyOrNull()) {
        // A leading '$' is optional, so both the output of Convert and plain hex digits parse
        // back; "10" means sixteen, not ten.
        if (ulong.TryParse(value[0] == '$' ? value.Substring(1) : value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out longval)) return (Enum)Enum.ToObject(type, longval);
      }
      success = false;
      return (Enum)TYPE.New(type);
    }

    public FireEnum(Type type) : base(type) { }

    // override of base: Enum -> string for all our enums, other destination types are left to base
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
      if (destinationType == typeof(string)) return Convert((Enum)value, culture);
      return base.ConvertTo(context, culture, value, destinationType);
    }

    // převrácená specializovaná metoda pro enumy. Převádí z řetězce na učitý enum (string -> Enum)
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
      if (value is string s) {
        bool ok;
        Enum x = Convert(EnumType, s, culture, out ok);
        // Strings are strict here: text that cannot be read throws, unlike the static Convert,
        // which returns the default.
        if (!ok) throw new FormatException(String.Format(Lang.cz ? "Hodnota '{0}' nerozpoznána jako {1}" : "Value '{0}' not recognized as {1}", s, EnumType));
        return x;
      }
      return base.ConvertFrom(context, culture, value);
    }

    // comparer is used for standard values, bails out by default cuz we use our own custom comparisons
    protected override IComparer Comparer { get { return null; } }

  }

}
