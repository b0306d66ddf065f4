/*
 * Type converters that turn IPv4 addresses, endpoints and lists of numbers, endpoints, strings or
 * bytes into text and back, plus helpers that open and close UDP sockets. Most converters route
 * strings through a pair of static Convert overloads and pass other types to their base converter,
 * so the static methods can also be called directly. The endpoint array converter parses each
 * token with the single-endpoint parser, and the three numeric list converters produce the same
 * comma-joined output. FireConverter and FireListConverter build property lists for
 * TypeDescriptor, the latter adding one read-only Desc per collection item.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;

namespace Solvario
{
/// <summary>
/// Converter for IP address.
/// </summary>
public class IpAddressConverter: UInt32Converter
{
  public static readonly Regex IPNUM = new Regex(@"^\d+\.\d+\.\d+\.\d+$"),
                               HOST  = new Regex(@"^\w+(\.\w+)+$"),
                               IPID  = new Regex(@"^\d+\.\d+\.\d+\.\d+|\w+(\.\w+)+$");

  public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
  {
    if (value is string)
      try
      {
        return IpAddressConverter.Convert((string)value);
      }
      catch
      {
      }
    return base.ConvertFrom(context, culture, value);
  }

  /// <summary>
  /// A null value yields null before any type check; a uint headed for string becomes dotted text,
  /// and everything else is left to UInt32Converter.
  /// </summary>
  public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
  {
    if (value == null)
      return null;
    if (destinationType == typeof(string) && value is uint)
      return IpAddressConverter.Convert((uint)value);
    else
      return base.ConvertTo(context, culture, value, destinationType);
  }

  /// <summary>
  /// IP address string to 32 bit int conversion.
  /// </summary>
  public static uint Convert(string s)
  {
    string[] groups = s.Trim().Split('.');
    if (groups.Length != 4)
      Throw.Arg("IP Address", "Not A.B.C.D format");
    byte      a, b, c, d;
    if (!byte.TryParse(groups[0], out a))
      Throw.Arg("IP Address", "Could not parse first number");
    if (!byte.TryParse(groups[1], out b))
      Throw.Arg("IP Address", "Could not parse second number");
    if (!byte.TryParse(groups[2], out c))
      Throw.Arg("IP Address", "Could not parse third number");
    if (!byte.TryParse(groups[3], out d))
      Throw.Arg("IP Address", "Could not parse fourth number");
    return
      ((uint)a) << 24 |  // big endian
      ((uint)b) << 16 |
      ((uint)c) <<  8 |
               d;
  }

  /// <summary>
  /// IP Address integer to string conversion
  /// </summary>
  public static string Convert(uint ip)
  {
    return STR.Invariant("{0}.{1}.{2}.{3}",
      (byte)(ip >> 24),
      (byte)(ip >> 16),
      (byte)(ip >>  8),
      (byte)ip
    );
  }

  /// <summary>
  /// IP Address and port integer to string conversion
  /// </summary>
  public static string Convert(uint ip, ushort port)
  {
    return STR.Invariant("{0}.{1}.{2}.{3}:{4}",
      (byte)(ip >> 24),
      (byte)(ip >> 16),
      (byte)(ip >>  8),
      (byte)ip,
      port
    );
  }
}


/// <summary>
/// Converter for target address.
/// </summary>
public class IPEndPointConverter: IpAddressConverter
{
  /// <summary>
  /// Resolve uses ADDR to decide whether a string is numeric; NAME and FULL follow the same pattern
  /// with a host name, or either form, before the port.
  /// </summary>
  public static readonly Regex ADDR = new Regex(@"^\d+\.\d+\.\d+\.\d+:\d+$"),
                               NAME = new Regex(@"^\w+(\.\w+)+:\d+$"),
                               FULL = new Regex(@"^(\d+\.\d+\.\d+\.\d+|\w+(\.\w+)+):\d+$");
  protected static readonly char[] AddressSeparators = new char[] { '.', ',', ':', ' ', '\t', '\r', '\n' };

  /// <summary>
  /// Unlike the base class, parse errors are not caught here, so a bad string throws instead of
  /// falling back to a number; non-strings still go to IpAddressConverter and come back as uint.
  /// </summary>
  public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
  {
    if (value is string)
      return IPEndPointConverter.Convert((string)value);
    else
      return base.ConvertFrom(context, culture, value);
  }

  public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
  {
    if (destinationType == typeof(string) && value != null && value is IPEndPoint)
      return IPEndPointConverter.Convert((IPEndPoint)value);
    else
      return base.ConvertTo(context, culture, value, destinationType);
  }

  /// <summary>
  /// IP address string to endpoint address conversion.
	/// </summary>
  public static IPEndPoint Convert(string s)
  {
    s = s.Trim();
    if (s.Length == 0)
      return null;
    string[] groups = s.Split(AddressSeparators, StringSplitOptions.RemoveEmptyEntries);
    if (groups.Length == 1)  // just port spec
      return new IPEndPoint(IPAddress.Any, (int)(UInt16.Parse(s)));
    if (groups.Length < 4)
      Throw.Arg("IP Address", "Less than four numbers");
    byte      a, b, c, d;
    ushort    port = 0x8000;
    if (!byte.TryParse(groups[0], out a))
      Throw.Arg("IP Address", "Could not parse first number");
    if (!byte.TryParse(groups[1], out b))
      Throw.Arg("IP Address", "Could not parse second number");
    if (!byte.TryParse(groups[2], out c))
      Throw.Arg("IP Address", "Could not parse third number");
    if (!byte.TryParse(groups[3], out d))
      Throw.Arg("IP Address", "Could not parse fourth number");
    if (groups.Length > 4 && !UInt16.TryParse(groups[4], out port))
      Throw.Arg("IP Port");
    return new IPEndPoint
    (
      (UInt32)(a | b << 8 | c << 16 | d << 24), // assume little-endian machine
      port
    );
  }

  /// <summary>
  /// Endpoint address to text-form conversion
  /// </summary>
  public static string Convert(IPEndPoint addr)
  {
    if (addr == null)
      return "";
    // IPAddress.Address throws for an IPv6 address, so only IPv4 endpoints can be printed; the
    // swapped value is then read top byte first, the same layout IpAddressConverter.Convert(uint)
    // uses.
    uint ip = FireMath.swap((uint)addr.Address.Address); // use endian-neutral representation
    if (ip == 0)   // 0.0.0.0
      return addr.Port.ToInvariantString();
    else
      return STR.Invariant("{0}.{1}.{2}.{3}:{4}",
        (byte)(ip >> 24),
        (byte)(ip >> 16),
        (byte)(ip >>  8),
        (byte)ip,
        addr.Port
      );
  }

  /// <summary>
  /// Text (name or IP, port) to endpoint conversion
  /// </summary>
  public static IPEndPoint Resolve(string s)
  {
    if (IPEndPointConverter.ADDR.IsMatch(s))
      return IPEndPointConverter.Convert(s);
    else
    {
      // With no ':' in the string, i is -1 and Substring throws ArgumentOutOfRangeException before
      // any lookup.
      int i = s.LastIndexOf(":");
      // If the lookup returns no addresses, addrs[0] below throws; a port that is not a number up
      // to 65535 makes UInt16.Parse throw.
      IPAddress[] addrs = Dns.GetHostAddresses(s.Substring(0, i));
      UInt16 port = UInt16.Parse(s.Substring(i+1));
      // Takes the first IPv4 address returned, or the first address when none is IPv4.
      IPAddress addr = Array.Find(addrs, x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) ?? addrs[0];
      return new IPEndPoint(addr, port);
    }
  }
}

/// <summary>
/// Converter for target addresses.
/// </summary>
public class IPEndPointArrayConverter: IpAddressConverter
{
  /// <summary>
  /// Parse errors in any token propagate from IPEndPointConverter.Convert; non-string values go to
  /// IpAddressConverter.
  /// </summary>
  public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
  {
    if (value is string)
      return IPEndPointArrayConverter.Convert((string)value);
    else
      return base.ConvertFrom(context, culture, value);
  }

  public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
  {
    if (destinationType == typeof(string) && value != null && value is IPEndPoint[])
      return IPEndPointArrayConverter.Convert((IPEndPoint[])value);
    else
      return base.ConvertTo(context, culture, value, destinationType);
  }

  /// <summary>
  /// IP address(es) string to endpoint addresses conversion.
	/// </summary>
  public static IPEndPoint[] Convert(string s)
  {
    s = s.Trim();
    if (s.Length == 0)
      return null;
    // Each token from STR.SplitList is parsed separately with IPEndPointConverter's rules, so each
    // may be a full address with port or a bare port; a token that trims to empty becomes a null
    // entry.
    string[] tokens = STR.SplitList(s);
    if (tokens.Length == 0)
      return null;
    IPEndPoint[] addrs = new IPEndPoint[tokens.Length];
    for (int i = 0; i < addrs.Length; i++)
      addrs[i] = IPEndPointConverter.Convert(tokens[i]);
    return addrs;
  }

  /// <summary>
  /// Endpoint addresses to text-form conversion
  /// </summary>
  public static string Convert(IPEndPoint[] addr)
  {
    if (addr == null)
      return "";
    if (addr.Length == 1)  // special case
      return IPEndPointConverter.Convert(addr[0]);
    StringBuilder sb = new StringBuilder();
    // A separator is added only once sb holds text, so null endpoints, which print as "", vanish
    // when they lead the array but leave an empty slot between commas later on.
    foreach (IPEndPoint a in addr)
    {
      if (sb.Length > 0)
        sb.Append(", ");
      sb.Append(IPEndPointConverter.Convert(a));
    }
    return sb.ToString();
  }
}

/// <summary>
/// TypeDescriptor custom properties provider.
/// </summary> 
public class FireConverter: System.ComponentModel.TypeConverter
{
  public FireConverter()
    : base()
  {
  }

  /// <summary>
  /// Returns false only when the property's type carries a PropsAttribute whose Names is empty; a
  /// missing context, property descriptor or type counts as supported.
  /// </summary>
  public override bool GetPropertiesSupported(ITypeDescriptorContext context)
  {
    if (context == null)
      return true;
    PropertyDescriptor prop = context.PropertyDescriptor;
    if (prop == null)
      return true;
    Type type = prop.PropertyType;
    if (type == null)
      return true;
    PropsAttribute pa = TYPE.GetAttribute<PropsAttribute>(type);
    return pa == null || !STR.IsEmptyOrNull(pa.Names);
  }

  /// <summary>
  /// value must not be null, because its runtime type, not the property's declared type, selects
  /// the descriptors.
  /// </summary>
  public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
  {
    return PropsAttribute.GetProps(value.GetType());
  }
}

/// <summary>
/// Converter for System.Drawing.Font. Remove props that can't be used.
/// </summary>
public class FireFontConverter: FontConverter
{
  public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
  {
    PropertyDescriptorCollection col = base.GetProperties(context, value, attributes);
    // i advances only when nothing is removed, because RemoveAt shifts the next descriptor into
    // slot i.
    for (int i = 0; i < col.Count; )
    {
      string n = col[i].Name;
      if (n == "GdiVerticalFont" || n == "GdiCharSet")
        col.RemoveAt(i);
      else
        i++;
    }
    return col;
  }
}


/// <summary>
/// TypeDescriptor list property provider.
/// </summary> 
public class FireListConverter: CollectionConverter
{
  public override bool GetPropertiesSupported(ITypeDescriptorContext context)
  {
    return true;
  }

  /// <summary>
  /// Type-level descriptors from PropsAttribute come first, then one Desc per item; each Desc takes
  /// desc.Count as its index, so with two type descriptors the first item gets index 2 and name
  /// "3". A null or non-enumerable value throws NullReferenceException at GetType or the foreach.
  /// </summary>
  public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
  {
    IEnumerable list = value as IEnumerable;
    FireList<PropertyDescriptor> desc = new FireList<PropertyDescriptor>();
    Type type = value.GetType();
    PropsAttribute p = TYPE.GetAttribute<PropsAttribute>(type);
    if (p != null && !STR.IsEmptyOrNull(p.Names))
      foreach (PropertyDescriptor d in PropsAttribute.GetDescs(type, null))
        desc.Add(d);
    foreach (object item in list)
      desc.Add(new Desc(list, desc.Count, item));
    return new PropertyDescriptorCollection(desc.ToArray());
  }

  /// <summary>
  /// Desc and Desc&lt;L&gt; only fix the type arguments; all behaviour lives in Desc&lt;L, E&gt;.
  /// </summary>
  public class Desc: Desc<IEnumerable>
  {
    public Desc(IEnumerable list, int idx, object item)
      : base(list, idx, item)
    {
    }
  }

  public class Desc<L>: Desc<L, object>
    where L: IEnumerable
  {
    public Desc(L list, int idx, Object item)
      : base(list, idx, item)
    {
    }
  }

  public class Desc<L, E>: PropertyDescriptor
    where L: IEnumerable
   {
    protected L list;
    protected int idx;
    protected E item;
    /// <summary>
    /// The property name is the 1-based index, so idx 0 gives "1", while DisplayName comes from the
    /// item itself.
    /// </summary>
    public Desc(L list, int idx, E item)
      : base((idx + 1).ToString(), null)
    {
      this.list = list;
      this.idx = idx;
      this.item = item;
    }

    public override bool Equals(object obj)
    {
      if (obj == this)
        return true;
      Desc<L, E> d = obj as Desc<L, E>;
      // Descriptors match only when list, index and item are all equal by Object.Equals, so the
      // same item at two positions gives two distinct descriptors.
      return d != null && Object.Equals(list, d.list) && idx == d.idx && Object.Equals(item, d.item);
    }

    public override int GetHashCode()
    {
      // Only list and index are hashed, and equal descriptors share both, so the hash stays
      // consistent with Equals; the multiplication wraps on overflow in the default unchecked
      // context, and list must not be null.
      return list.GetHashCode() ^ idx * 433494437;
    }

    public L List
    {
      get
      {
        return list;
      }
    }
    
    public int Index
    {
      get
      {
        return idx;
      }
    }

    public E Item
    {
      get
      {
        return item;
      }
    }

#region PropertyDescriptor overrides

    public override bool IsReadOnly { get { return true; } }

    public override bool CanResetValue(object component) { return false; }

    /// <summary>
    /// Component and property types are read from the captured list and item on each call, so a
    /// null item makes PropertyType throw.
    /// </summary>
    public override Type ComponentType
    {
      get { return list.GetType(); }
    }

    /// <summary>
    /// The component argument is ignored, and the item captured at construction is returned even if
    /// the list has changed since.
    /// </summary>
    public override object GetValue(object component)
    {
      return item;
    }

    public override Type PropertyType
    {
      get { return item.GetType(); }
    }

    /// <summary>
    /// Both writers throw NotSupportedException, in line with IsReadOnly and CanResetValue above.
    /// </summary>
    public override void ResetValue(object component)
    {
      throw new NotSupportedException();
    }

    public override void SetValue(object component, object value)
    {
      throw new NotSupportedException();
    }

    public override bool ShouldSerializeValue(object component) { return false; }

    public override string DisplayName
    {
      get { return TYPE.GetDisplayName((object)item); }
    }
#endregion
  }
}

/// <summary>
/// Converts string array to/from comma-delimited strings in text-form.
/// </summary>
public class StringListConverter: TypeConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
  {
    return sourceType == typeof(string);
  }

  /// <summary>
  /// Only strings are accepted: null gives null, the empty string gives null rather than an empty
  /// array, and any other type throws the exception built by GetConvertFromException.
  /// </summary>
  public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
  {
    if (value == null)
      return null;
    string s = value as string;
    if (s == null)
      throw GetConvertFromException(value);
    return s.Length == 0? null: STR.SplitList(s);
  }

  public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
  {
    if (destinationType != typeof(string))
      throw GetConvertToException(value, destinationType);
    // Any destination other than string throws, and value is cast straight to string[], so other
    // types fail with InvalidCastException; items are joined with ", ".
    return value == null? string.Empty: string.Join(", ", (string[])value);
  }
}

/// <summary>
/// Converts integer array to/from comma-delimited strings in text-form.
/// </summary>
public class IntArrayConverter: TypeConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
  {
    return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
  }

  public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
  {
    if (value is string)
      return IntArrayConverter.Convert((string)value);
    else
      return base.ConvertFrom(context, culture, value);
  }

  public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
  {
    if (destinationType == typeof(string) && value != null && value is int[])
    {
      return IntArrayConverter.Convert((int[])value);
    }
    else
      return base.ConvertTo(context, culture, value, destinationType);
  }

  /// <summary>
  /// String to array of integers.
	/// </summary>
  public static int[] Convert(string s)
  {
    // Empty or blank text gives null; tokens are parsed with Int32.Parse under the current
    // culture, so one bad token throws FormatException or OverflowException and no partial array
    // is returned.
    s = s.Trim();
    if (s.Length == 0)
      return null;
    string[] v = STR.SplitList(s);
    if (v.Length == 0)
      return null;
    int[] a = new int[v.Length];
    for (int i = 0; i < a.Length; i++)
      a[i] = Int32.Parse(v[i]);
    return a;
  }

  /// <summary>
  /// Array of integers to text-form.
  /// </summary>
  public static string Convert(int[] a)
  {
    if (a == null)
      return "";
    // A single value prints without a separator, and longer arrays are joined with ", ", e.g. {1,
    // 2, 3} gives "1, 2, 3"; ToString uses the current culture.
    if (a.Length == 1)  // special case
      return a[0].ToString();
    StringBuilder sb = new StringBuilder();
    foreach (int i in a)
    {
      if (sb.Length > 0)
        sb.Append(", ");
      sb.Append(i.ToString());
    }
    return sb.ToString();
  }
}

/// <summary>
/// Converts unsigned integer array to/from comma-delimited strings in text-form.
/// </summary>
public class UIntArrayConverter: TypeConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
  {
    return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
  }

  public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
  {
    if (value is string)
      return UIntArrayConverter.Convert((string)value);
    else
      return base.ConvertFrom(context, culture, value);
  }

  public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
  {
    if (destinationType == typeof(string) && value != null && value is uint[])
      return UIntArrayConverter.Convert((uint[])value);
    else
      return base.ConvertTo(context, culture, value, destinationType);
  }

  /// <summary>
  /// String to array of unsigned integers.
	/// </summary>
  public static uint[] Convert(string s)
  {
    // Same rules as IntArrayConverter, except that a negative token such as "-1" throws
    // OverflowException from UInt32.Parse.
    s = s.Trim();
    if (s.Length == 0)
      return null;
    string[] v = STR.SplitList(s);
    if (v.Length == 0)
      return null;
    uint[] a = new uint[v.Length];
    for (int i = 0; i < a.Length; i++)
      a[i] = UInt32.Parse(v[i]);
    return a;
  }

  /// <summary>
  /// Array of unsigned integers to text-form.
  /// </summary>
  public static string Convert(uint[] a)
  {
    if (a == null)
      return "";
    if (a.Length == 1)  // special case
      return a[0].ToString();
    StringBuilder sb = new StringBuilder();
    foreach (uint u in a)
    {
      if (sb.Length > 0)
        sb.Append(", ");
      sb.Append(u.ToString());
    }
    return sb.ToString();
  }
}

/// <summary>
/// Converts unsigned short array to/from comma-delimited strings in text-form.
/// </summary>
public class UShortArrayConverter: TypeConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
  {
    return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
  }

  public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
  {
    if (value is string)
      return UShortArrayConverter.Convert((string)value);
    else
      return base.ConvertFrom(context, culture, value);
  }

  public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
  {
    if (destinationType == typeof(string) && value != null && value is ushort[])
      return UShortArrayConverter.Convert((ushort[])value);
    else
      return base.ConvertTo(context, culture, value, destinationType);
  }

  /// <summary>
  /// String to array of unsigned shorts.
	/// </summary>
  public static ushort[] Convert(string s)
  {
    // Same rules again with UInt16.Parse, so any token above 65535, e.g. "70000", throws
    // OverflowException.
    s = s.Trim();
    if (s.Length == 0)
      return null;
    string[] v = STR.SplitList(s);
    if (v.Length == 0)
      return null;
    ushort[] a = new ushort[v.Length];
    for (int i = 0; i < a.Length; i++)
      a[i] = UInt16.Parse(v[i]);
    return a;
  }

  /// <summary>
  /// Array of unsigned shorts to text-form.
  /// </summary>
  public static string Convert(ushort[] a)
  {
    if (a == null)
      return "";
    if (a.Length == 1)  // special case
      return a[0].ToString();
    StringBuilder sb = new StringBuilder();
    foreach (ushort u in a)
    {
      if (sb.Length > 0)
        sb.Append(", ");
      sb.Append(u.ToString());
    }
    return sb.ToString();
  }
}


/// <summary>
/// Converts byte array to/from hexadecimal (case-insensitive) text-form.
/// </summary>
public class ByteArrayConverter: TypeConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
  {
    return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
  }

  public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
  {
    if (value is string)
      return ByteArrayConverter.Convert((string)value);
    else
      return base.ConvertFrom(context, culture, value);
  }

  public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
  {
    if (destinationType == typeof(string) && value != null && value is byte[])
      return ByteArrayConverter.Convert((byte[])value);
    else
      return base.ConvertTo(context, culture, value, destinationType);
  }

  /// <summary>
  /// String to array of bytes.
  /// </summary>
  public static byte[] Convert(string s)
  {
    s = s.Trim();
    if (s.Length == 0)
      return null;
    // Half the trimmed length is an upper bound on the byte count, since each byte takes two
    // characters; separators only lower the real count.
    byte[] v = new byte[s.Length>>1];   // each byte is represented by two symbols
    int i = 0;
    for (int j = 0; i < v.Length && j < s.Length; j++)
    {
      // Characters that are not letters or digits, such as spaces, '-' or ':', are skipped between
      // pairs, but each pair is always two adjacent characters.
      if (!Char.IsLetterOrDigit(s, j))
        continue;
      // The j++ below plus the loop's own j++ step past both digits, so "0A-1B" gives {0x0A,
      // 0x1B}. Once the buffer is full the remaining text is ignored, so "ABC" gives {0xAB}. A
      // letter outside A–F throws FormatException, and a lone final digit, as in "0A 1", makes
      // Substring throw.
      v[i] = Byte.Parse(s.Substring(j, 2), System.Globalization.NumberStyles.HexNumber);
      i++;
      j++;
    }
    // When separators are present fewer bytes are found than allotted, so the result is trimmed:
    // "0A 1B 2C" allots 4 and returns the 3 found.
    if (i == v.Length)
      return v;
    byte[] w = new byte[i];
    ARR.copy(v, 0, w, 0, i);
    return w;
  }

  /// <summary>
  /// Array of bytes to text-form.
  /// </summary>
  public static string Convert(byte[] a)
  {
    if (a == null)
      return "";
    StringBuilder sb = new StringBuilder();
    // Each byte is written in the X2 format, two uppercase hex digits with no separator, so {0x0A,
    // 0x1B} gives "0A1B", which the parser above reads back.
    foreach (byte b in a)
      sb.add("{0:X2}", b);
    return sb.ToString();
  }
}

/// <summary>
/// UDP transport.
/// </summary>
public static class SocketUtils
{
  /// <summary>
  /// Create and setup UDP socket on given port, throws SocketException.
  /// </summary>
  public static System.Net.Sockets.Socket CreateUdp(int port)
  {
    // Creates an IPv4 datagram socket and passes it straight to SetupUdp, so exceptions from Bind
    // or IOControl propagate to the caller.
    return new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp).SetupUdp(port);
  }

  /// <summary>
  /// Setup UDP socket on given port, throws SocketException.
  /// </summary>
  public static System.Net.Sockets.Socket SetupUdp(this System.Net.Sockets.Socket sock, int port)
  {
    // Binds on all local IPv4 addresses; port 0 lets the system choose one.
    sock.Bind(new IPEndPoint(IPAddress.Any, port));
    if (WinApi.WinVer != WinVer.Unix)
    {
      // SIO_UDP_CONNRESET: ignore connection reset on ICMP port unreachable
      const uint IOC_IN = 0x80000000, IOC_VENDOR = 0x18000000;
      // The combined code is 0x9800000C, which exceeds int.MaxValue, so the cast must be unchecked
      // and yields a negative int; the one-byte input 0 (false) switches the reset reporting off.
      int unchecked_SIO_UDP_CONNRESET = unchecked((int)(IOC_IN | IOC_VENDOR | 12)); 
      sock.IOControl(unchecked_SIO_UDP_CONNRESET, new byte[1]{ Convert.ToByte(false) }/*in*/, null/*out*/);
    }
    return sock;
  }

  /// <summary>
  /// Sock.Close() wrapper.
  /// </summary>
  public static bool TryClose(this System.Net.Sockets.Socket sock)
  {
    // Returns true only when both Shutdown and Close succeed; Close is still attempted after a
    // failed Shutdown, but the result is then false.
    if (sock == null)
      return false;
    bool r = false;
    try
    {
      sock.Shutdown(System.Net.Sockets.SocketShutdown.Both);
      r = true;
    }
    catch
    {
    }
    try
    {
      sock.Close();
      return r;
    }
    catch
    {
      return false;
    }
  }
}

}
