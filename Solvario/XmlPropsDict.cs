/*
 * Declares attribute classes that mark members for XML reading and writing. XmlNo, XmlA and XmlE
 * are shorter names for the standard ignore, attribute and element attributes. XmlItemAttribute
 * adds an ordering index, two flag bits and a list of alternative names to array-item attributes.
 * NoInternals filters a list of such attributes and sorts it by that index. XmlNoWriteAttribute is
 * checked in ShouldSerializeValue, which then skips the member.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;

using Solvario;
namespace Solvario {
  // Xml attributes

  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = false)]
  public class XmlNoWriteAttribute : Attribute {
    /// <summary>
    /// Defaults to false, so a bare XmlNoWrite makes ShouldSerializeValue return false for a member
    /// that has a PropertyDescriptor. Setting Write to true keeps the member written.
    /// </summary>
    bool write;
    public bool Write { get { return write; } set { write = value; } }
    public XmlNoWriteAttribute() { }
  }

  /// <summary>
  /// Adds nothing to XmlIgnoreAttribute; it only gives it a shorter name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
  public class XmlNo : XmlIgnoreAttribute {
    public XmlNo() { }
  }

  /// <summary>
  /// AllowMultiple lets one member carry several items, and Index puts them in order.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true)]
  public class XmlItemAttribute : XmlArrayItemAttribute, IComparable<XmlItemAttribute>, IComparable {
    /// <summary>
    /// Holds the Separe and Internal bits.
    /// </summary>
    Flags32 flags;
    /// <summary>
    /// Defaults to 0, so items built without an index compare as equal to each other.
    /// </summary>
    int idx;
    string alt;
    string[] alts;

    public XmlItemAttribute() { }
    public XmlItemAttribute(string elementName) : base(elementName) { }
    public XmlItemAttribute(Type type) : base(type) { }
    public XmlItemAttribute(string elementName, Type type) : base(elementName, type) { }

    /// <summary>
    /// The constructors that take an int first set the sort index. The rest leave it at 0.
    /// </summary>
    public XmlItemAttribute(int i) { idx = i; }
    public XmlItemAttribute(int i, string elementName) : base(elementName) { idx = i; }
    public XmlItemAttribute(int i, Type type) : base(type) { idx = i; }
    public XmlItemAttribute(int i, string elementName, Type type) : base(elementName, type) { idx = i; }
    public XmlItemAttribute(int i, Type type, string elementName) : base(elementName, type) { idx = i; }
    /// <summary>
    /// Alt is stored as a single string. AltNames splits it only when first read.
    /// </summary>
    public XmlItemAttribute(int i, Type type, string name, string alt) : base(name, type) { idx = i; Alt = alt; }

    public int Index { get { return idx; } set { idx = value; } }
    /// <summary>
    /// Bit 1 holds Separe and bit 2 holds Internal, so the two flags are independent.
    /// </summary>
    public bool Separe { get { return flags[1u]; } set { flags[1u] = value; } }
    public bool Internal { get { return flags[2u]; } set { flags[2u] = value; } }
    public string Alt {
      get { return alt; }
      set { alt = value; }
    }
    public string[] AltNames {
      get {
        // Splits the Alt list once and caches the result, with an empty array when Alt is empty or
        // null. Setting Alt afterwards does not refresh this cache.
        if (alts != null) return alts;
        if (STR.IsEmptyOrNull(alt)) alts = TYPE.EmptyStringArray;
        else alts = STR.SplitList(alt);
        return alts;
      }
    }

    /// <summary>
    /// Collects the items of type T, drops those marked Internal, and sorts by
    /// Index. Items that are not a T are skipped.
    /// </summary>
    public static T[] NoInternals<T, O>(IEnumerable<O> list) where T : XmlArrayItemAttribute {
      // A null list gives an empty array instead of throwing.
      if (list == null) return TYPE<T>.EmptyArray;
      FireList<T> alist = new FireList<T>();
      foreach (O o in list) {
        T aa = o as T;
        if (aa == null) continue;
        // A plain XmlArrayItemAttribute has no Internal bit, so it is always kept.
        XmlItemAttribute xa = aa as XmlItemAttribute;
        if (xa == null || !xa.Internal)
          alist.Add(aa);
      }
      T[] atts = alist.ToArray();
      ARR.Sort(atts);
      return atts;
    }
    /// <summary>
    /// Handles lists typed as Object, such as the object[] that reflection attribute lookups
    /// return.
    /// </summary>
    public static T[] NoInternals<T>(IEnumerable<Object> list) where T : XmlArrayItemAttribute => NoInternals<T, Object>(list);

    /// <summary>
    /// A null item sorts before any real item.
    /// </summary>
    public int CompareTo(XmlItemAttribute other) => other != null ? Index.CompareTo(other.Index) : 1;

    /// <summary>
    /// Any other object becomes null through the cast, so this item compares as greater and the
    /// result is 1.
    /// </summary>
    public int CompareTo(object obj) => CompareTo(obj as XmlItemAttribute);
  }

  /// <summary>
  /// Offers the same constructors as XmlAttributeAttribute under a shorter name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
  public class XmlA : XmlAttributeAttribute {
    public XmlA() { }
    public XmlA(string name) : base(name) { }
    public XmlA(Type type) : base(type) { }
    public XmlA(string name, Type type) : base(name, type) { }
  }

  /// <summary>
  /// Offers the same constructors as XmlElementAttribute under a shorter name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
  public class XmlE : XmlElementAttribute {
    public XmlE() { }
    public XmlE(string name) : base(name) { }
    public XmlE(Type type) : base(type) { }
    public XmlE(string name, Type type) : base(name, type) { }
  }
}
