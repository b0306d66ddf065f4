/*
 * Maps objects to and from XML by reflection. A type's XmlPropsAttribute or PropsAttrBase name
 * list, or a default list, is turned into member descriptors. These are split into XML attributes
 * and child elements and cached per type under one lock. Write emits attribute descriptors, then
 * element descriptors, then any list items, each wrapped in its own tag. Read matches incoming
 * attribute and element names against the cached lookups and fills collections through tag-to-type
 * maps from GetXmlColNames. Stream and file Serialize/Deserialize wrappers open the root element
 * or file, with an optional callback that can suppress per-node read errors.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Collections.Specialized;
using System.Threading;

namespace Solvario {

  public class XmlPropsAttribute : PropsAttrBase {

    /// <summary>
    /// Copies DefaultLowerMode at construction, so changing the static default later does not
    /// affect attributes already built.
    /// </summary>
    public XmlPropsAttribute(string names) : base(names) { Lower = DefaultLowerMode; }

    /// <summary>
    /// Holds the lowering mode as two bit masks; fLowerFirst and fLowerAll are masks for the
    /// BitVector32 indexer, not bit positions.
    /// </summary>
    protected BitVector32 flags;
    protected const int
      fLowerFirst = 1,
      fLowerAll = 2;
    public bool LowerFirst {
      get { return flags[fLowerFirst]; } set { flags[fLowerFirst] = value; }
    }
    public bool LowerAll {
      get { return flags[fLowerAll]; } set { flags[fLowerAll] = value; }
    }
    /// <summary>
    /// The getter gives fLowerAll precedence, so setting All can leave fLowerFirst unchanged and
    /// still read back as All. Any value other than None, First or All, such as TwistFirst, throws.
    /// </summary>
    public TextLower Lower {
      get { return LowerAll ? TextLower.All : (LowerFirst ? TextLower.First : TextLower.None); }
      set { switch (value) {
          case TextLower.None:
          flags[fLowerAll] = flags[fLowerFirst] = false; break;
          case TextLower.First: flags[fLowerAll] = false; flags[fLowerFirst] = true; break;
          case TextLower.All: flags[fLowerAll] = true; break;
          default: throw new ArgumentException("None, first or all accepted only.");
        } }
    }

    /// <summary>
    /// Naming mode used when a type has no XmlPropsAttribute, and when tag names are derived from
    /// type names for roots, list items and item maps.
    /// </summary>
    public static TextLower DefaultLowerMode = TextLower.First;

    /// <summary>
    /// xcache holds a type's full descriptor list, acache and ecache its attribute and element
    /// parts, and adict and edict look those parts up by XmlName. GetDescs stores a type's entries
    /// in all five maps together.
    /// </summary>
    private static readonly Dictionary<Type, XmlPropDesc[]> xcache = new Dictionary<Type, XmlPropDesc[]>();
    private static readonly Dictionary<Type, XmlPropDesc[]> acache = new Dictionary<Type, XmlPropDesc[]>();
    private static readonly Dictionary<Type, XmlPropDesc[]> ecache = new Dictionary<Type, XmlPropDesc[]>();
    private static readonly Dictionary<Type, Dictionary<string, XmlPropDesc>> adict = new Dictionary<Type, Dictionary<string, XmlPropDesc>>();
    private static readonly Dictionary<Type, Dictionary<string, XmlPropDesc>> edict = new Dictionary<Type, Dictionary<string, XmlPropDesc>>();
    /// <summary>
    /// Shared empty lookup stored for every type without attributes or elements, so one instance
    /// serves many types.
    /// </summary>
    private static readonly Dictionary<string, XmlPropDesc> emptyStrDescDict = new Dictionary<string, XmlPropDesc>();

    /// <summary>
    /// On a miss it calls GetDescs, which fills all five caches, and then reads the attribute
    /// lookup that call stored.
    /// </summary>
    public static Dictionary<string, XmlPropDesc> GetAttrsDict(Type type) {
      Dictionary<string, XmlPropDesc> v;
      if(adict == null || !adict.TryGetValue(type, out v)) {
        GetDescs(type);
        v = adict[type];
      }
      return v;
    }
    public static Dictionary<string, XmlPropDesc> GetElemsDict(Type type) {
      Dictionary<string, XmlPropDesc> v;
      if(edict == null || !edict.TryGetValue(type, out v)) {
        GetDescs(type);
        v = edict[type];
      }
      return v;
    }

    public static XmlPropDesc[] GetAttrs(Type type) {
      XmlPropDesc[] v;
      if(acache == null || !acache.TryGetValue(type, out v)) {
        GetDescs(type);
        v = acache[type];
      }
      return v;
    }
    public static XmlPropDesc[] GetElems(Type type) {
      XmlPropDesc[] v;
      if(ecache == null || !ecache.TryGetValue(type, out v)) {
        GetDescs(type);
        v = ecache[type];
      }
      return v;
    }

    /// <summary>
    /// Default name list when no attribute supplies names: base-type descriptors first, then public
    /// properties declared on the type itself, without fields.
    /// </summary>
    private static readonly string[] stdnlist = new string[] { "..", "..." };
    public static readonly XmlPropDesc[] EmptyDescArray = XmlPropDesc.EmptyDescArray;

    /// <summary>
    /// Builds the ordered descriptor list from comma-separated tokens. ".." inherits base-type
    /// descriptors, "." adds declared fields and properties, ".f" adds only fields, "..." only
    /// properties, and any other token names a member. map tracks XmlName to list index, so a later
    /// token replaces an earlier entry in its slot. For example, "..,.,-Id" takes the base members,
    /// adds or overrides the declared ones, then drops Id.
    /// </summary>
    public static XmlPropDesc[] GetDescs(Type type) {

      // Reached when recursion passes object's null BaseType, which ends the ".." chain.
      if(type == null) { return EmptyDescArray; }

      XmlPropDesc[] v;
      // Only the lookup holds the lock; the list is built outside it and stored under the lock at
      // the end.
      lock(xcache) {
        if(xcache.TryGetValue(type, out v)) { return v; }
      }

      // Only an XmlPropsAttribute declared on the type itself supplies a lowering mode; a plain
      // PropsAttrBase supplies names, and lowering then stays at the default.
      XmlPropsAttribute atr = TYPE.GetAttribute<XmlPropsAttribute>(type, false);

      string names = null;
      TextLower lower = DefaultLowerMode;
      if(atr != null) {
        names = atr.Names;
        lower = atr.Lower;
      }
      else {
        PropsAttrBase patr = TYPE.GetAttribute<PropsAttrBase>(type, false);
        if(patr != null) { names = patr.Names; }
      }
      // An empty names string means nothing is serialized, and all five caches get empties. A null
      // string means the default list instead.
      if(names != null && names.Length == 0) {
        v = EmptyDescArray;
        lock(xcache) { xcache[type] = v; acache[type] = v; ecache[type] = v; XmlPropsAttribute.edict[type] = emptyStrDescDict; XmlPropsAttribute.adict[type] = emptyStrDescDict; }
        return v;
      }

      string[] nlist = names == null ? stdnlist : names.Split(',');
      List<XmlPropDesc> list = new List<XmlPropDesc>(nlist.Length);

      Dictionary<string, int> map = new Dictionary<string, int>();

      foreach(string nm in nlist) {
        // Skips empty tokens, such as the one left by a trailing comma.
        if(STR.IsEmptyOrNull(nm)) continue;
        if(nm[0] == '.') {
          if(nm == "..") { // всвё отсюда
            XmlPropDesc[] vv = GetDescs(type.BaseType);
            foreach(XmlPropDesc desc in vv) {
              try {
                // Inherited descriptors never displace an entry already in map. If XmlName is
                // null, the dictionary call throws, and the catch reports it with the type and
                // member name.
                if(!map.ContainsKey(desc.XmlName)) {
                  map.Add(desc.XmlName, list.Count);
                  list.Add(desc);
                }
              }
              catch(Exception ex) { throw new ArgumentException(type.FullName + "." + desc.Name + " (" + desc.XmlName + "): bad property?", ex); }
            }
          }
          else {
            // Fields marked XmlIgnore are skipped. Unlike inherited ones, field descriptors
            // replace an existing entry with the same XmlName.
            if(nm == "." || nm == ".f")
              foreach(FieldInfo info in TYPE.MetaFields(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
                if(info.IsDefined(typeof(XmlIgnoreAttribute), false)) continue;
                try {
                  XmlReflectPropDesc desc = new XmlReflectPropDesc(info, lower);
                  if(map.ContainsKey(desc.XmlName)) list[map[desc.XmlName]] = desc;
                  else {
                    map.Add(desc.XmlName, list.Count);
                    list.Add(desc);
                  }
                }
                catch(Exception ex) { throw new ArgumentException(type.FullName + "." + info.Name + ": bad field??", ex); }
              }
            if(nm == "." || nm == "...")
              foreach(PropertyInfo info in TYPE.MetaProps(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
                // Skips unreadable properties, and read-only ones whose type is primitive or
                // string. A read-only property of another type is kept so that it can be read into
                // in place.
                if(!info.CanRead || !(info.CanWrite || !info.PropertyType.IsPrimitive && !(info.PropertyType == typeof(string))))
                  continue;
                if(info.IsDefined(typeof(XmlIgnoreAttribute), false)) continue;
                try {
                  XmlReflectPropDesc desc = new XmlReflectPropDesc(info, lower);
                  // A second filter on the descriptor's own IsPrimitive can drop read-only
                  // properties that the test above kept.
                  if(!info.CanWrite && desc.IsPrimitive) continue;
                  if(map.ContainsKey(desc.XmlName)) list[map[desc.XmlName]] = desc;
                  else {
                    map.Add(desc.XmlName, list.Count);
                    list.Add(desc);
                  }
                }
                catch(Exception ex) { throw new ArgumentException(type.FullName + "." + info.Name + ": bad property?", ex); }
              }
          }
        }
        else {
          try {
            // Parses "xml=member": "title=Caption" gives XML name "title" for member Caption. The
            // '-' removal prefix is checked after the split. An empty member part makes name[0]
            // throw, which is reported as "does not exist".
            int i = nm.IndexOf('=');
            string name = nm, xml = null;
            if(i >= 0) {
              xml = nm.Substring(0, i);
              name = nm.Substring(i + 1);
            }
            bool ignore = name[0] == '-';
            if(ignore) name = name.Substring(1);
            XmlReflectPropDesc desc = new XmlReflectPropDesc(type, name, xml);
            // With an XmlPropsAttribute, an explicitly named member is included even if marked
            // XmlIgnore. With only a PropsAttrBase, XmlIgnore still excludes it.
            if(atr == null && desc.Info.IsDefined(typeof(XmlIgnoreAttribute), false)) continue;
            if(map.ContainsKey(desc.XmlName)) {
              int j = map[desc.XmlName];
              if(!ignore) list[j] = desc;
              else {
                // Removing slot j shifts every later index down by one. The keys are collected
                // first because a dictionary cannot change while its keys are enumerated. For
                // example, {a:0,b:1,c:2} with b removed becomes {a:0,c:1}. A '-' token for a name
                // not yet present does nothing.
                list.RemoveAt(j);
                map.Remove(desc.XmlName);
                FireList<string> ls = new FireList<string>();
                foreach(string s in map.Keys) if(map[s] > j) ls.Add(s);
                foreach(string s in ls) map[s] = map[s] - 1;
              }
            }
            else if(!ignore) {
              map.Add(desc.XmlName, list.Count);
              list.Add(desc);
            }
          }
          catch(Exception ex) { throw new ArgumentException(type.FullName + "." + nm + " does not exist", ex); }
        }
      }

      // The split into attributes and elements keeps the list order, which Write follows when
      // emitting.
      v = list.ToArray();

      List<XmlPropDesc>
        listA = new List<XmlPropDesc>(list.Count),
        listB = new List<XmlPropDesc>(list.Count);

      foreach(XmlPropDesc desc in v) {
        (desc.IsXmlAttribute ? listA : listB).Add(desc);
      }
      XmlPropDesc[]
        attrs = listA.ToArray(),
        elems = listB.ToArray();

      // Empty parts are replaced by the shared empty array and lookup instead of new empty
      // instances.
      if(attrs.Length == 0) attrs = XmlPropDesc.EmptyDescArray;
      if(elems.Length == 0) elems = XmlPropDesc.EmptyDescArray;
      Dictionary<string, XmlPropDesc>
        adict = emptyStrDescDict,
        edict = emptyStrDescDict;

      if(attrs.Length != 0) {
        adict = new Dictionary<string, XmlPropDesc>();
        // XmlName values are unique here because map was keyed by them, so Add meets no
        // duplicates.
        foreach(XmlPropDesc desc in attrs) adict.Add(desc.XmlName, desc);
      }
      if(elems.Length != 0) {
        edict = new Dictionary<string, XmlPropDesc>();
        foreach(XmlPropDesc desc in elems) edict.Add(desc.XmlName, desc);
      }

      // The locals adict and edict hide the static caches of the same names, hence the qualified
      // names. All five entries are written under one lock.
      lock(xcache) { xcache[type] = v; acache[type] = attrs; ecache[type] = elems; XmlPropsAttribute.adict[type] = adict; XmlPropsAttribute.edict[type] = edict; }

      return v;

    }

    /// <summary>
    /// Shared empty map returned for a null type and for types with no item mapping.
    /// </summary>
    static readonly Dictionary<string, Type> emptyStrTypeDict = new Dictionary<string, Type>();

    /// <summary>
    /// Lazily created caches for the two GetXmlColNames overloads, keyed by type and by property
    /// respectively.
    /// </summary>
    static Dictionary<Type, Dictionary<string, Type>> xcdict; // colName-type fixed tableName-type dictionary
    static Dictionary<PropertyInfo, Dictionary<string, Type>> xcdict2; // colName-type fixed tableName-type dictionary
    /// <summary>
    /// для узнавания типов элементов по именам тегов в упрошенных <XmlArrayItem("column" Type="Company" />>
    /// </summary>
    public static Dictionary<string, Type> GetXmlColNames(Type type) { // colName-type fixed tableName-type dictionary
      if(type == null) return emptyStrTypeDict;

      // CompareExchange installs a single cache instance even if threads race; that instance is
      // then the lock object.
      if(xcdict == null) Interlocked.CompareExchange(ref xcdict, new Dictionary<Type, Dictionary<string, Type>>(), null);
      Dictionary<Type, Dictionary<string, Type>> dic = xcdict; // cache
      Dictionary<string, Type> d;
      lock(dic) { if(dic.TryGetValue(type, out d)) return d; }

      // Without XmlArrayItemAttribute, the element type is taken from an "Item" indexer, tagged by
      // its XmlRoot name or its plain, unlowered type name. If several indexers make GetProperty
      // throw, the empty catch leaves the empty map.
      if(!type.IsDefined(typeof(XmlArrayItemAttribute), true)) {
        d = emptyStrTypeDict;
        try {
          PropertyInfo pi = type.GetProperty("Item");
          if(pi != null) {
            Type t = pi.PropertyType;
            XmlRootAttribute xa = TYPE.GetAttribute<XmlRootAttribute>(t);
            string s = xa == null ? null : xa.ElementName;
            if(s == null || s.Length == 0) s = t.Name;
            d = new Dictionary<string, Type>();
            d[s] = t;
          }
        }
        catch { }
      }
      else {
        d = new Dictionary<string, Type>();
        object[] objs = type.GetCustomAttributes(typeof(XmlArrayItemAttribute), true);
        foreach(XmlArrayItemAttribute xa in objs) {
          string s = xa.ElementName;
          if(s == null || s.Length == 0) {
            XmlRootAttribute xa2 = TYPE.GetAttribute<XmlRootAttribute>(xa.Type, false);
            if(xa2 != null) s = xa2.ElementName;
          }
          // The tag falls back to the XmlArrayItem ElementName, then the item type's XmlRoot name,
          // then the lowered type name. A later attribute with the same tag overwrites an earlier
          // one.
          if(s == null || s.Length == 0) s = STR.ToLower(xa.Type.Name, XmlPropsAttribute.DefaultLowerMode);
          d[s] = xa.Type;
          XmlItemAttribute xa1 = xa as XmlItemAttribute;
          // An XmlItemAttribute with alternative names maps each of them to the same item type, so
          // older or alternate tags still read.
          if(xa1 != null && !STR.IsEmptyOrNull(xa1.Alt) && xa1.AltNames.Length != 0) {
            foreach(string s1 in xa1.AltNames) d[s1] = xa.Type;
          }
        }
      }
      lock(dic) dic[type] = d;
      return d;

    }

    /// <summary>
    /// Per-property variant: without XmlArrayItemAttribute on the property it reuses the property
    /// type's map and caches it under the property. Its last fallback tag is the unlowered type
    /// name, unlike the type overload.
    /// </summary>
    public static Dictionary<string, Type> GetXmlColNames(PropertyInfo pi) { // colName-type fixed tableName-type dictionary
      if(pi == null) return emptyStrTypeDict;

      if(xcdict2 == null) Interlocked.CompareExchange(ref xcdict2, new Dictionary<PropertyInfo, Dictionary<string, Type>>(), null);
      Dictionary<PropertyInfo, Dictionary<string, Type>> dic = xcdict2; // cache
      Dictionary<string, Type> d;
      lock(dic) { if(dic.TryGetValue(pi, out d)) return d; }

      if(!pi.IsDefined(typeof(XmlArrayItemAttribute), true)) {
        d = GetXmlColNames(pi.PropertyType);
        lock(dic) dic[pi] = d;
        return d;
      }
      d = new Dictionary<string, Type>();
      object[] objs = pi.GetCustomAttributes(typeof(XmlArrayItemAttribute), true);
      foreach(XmlArrayItemAttribute xa in objs) {
        string s = xa.ElementName;
        if(s == null || s.Length == 0) {
          XmlRootAttribute xa2 = TYPE.GetAttribute<XmlRootAttribute>(xa.Type);
          if(xa2 != null) s = xa2.ElementName;
        }
        if(s == null || s.Length == 0) s = xa.Type.Name;
        d[s] = xa.Type;
      }
      lock(dic) dic[pi] = d;
      return d;

    }

    /// <summary>
    /// When true, Write and Read set Lang.Serializing for their duration and clear it in their
    /// finally blocks.
    /// </summary>
    public static bool LangConnected = false;

    public static void Write(XmlWriter wr, object obj) { Write(wr, obj, true); }
    /// <summary>
    /// The caller must already have opened the element for obj. Attributes go first because
    /// XmlWriter accepts them only before child content. Items of an IList, or of an IListSource's
    /// list, each get their own element and a recursive Write.
    /// </summary>
    public static void Write(XmlWriter wr, object obj, bool checkIXmlSerializable) {
      try {
        if(LangConnected) Lang.Serializing = true;
        if(checkIXmlSerializable && (obj is IXmlSerializable)) {
          ((IXmlSerializable)obj).WriteXml(wr); return;
        }
        Type type = obj.GetType();
        foreach(XmlPropDesc desc in XmlPropsAttribute.GetAttrs(type)) {
          if(!desc.ShouldSerializeValue(obj)) continue;
          desc.WriteValue(wr, obj);
        }
        foreach(XmlPropDesc desc in XmlPropsAttribute.GetElems(type)) {
          if(!desc.ShouldSerializeValue(obj)) continue;
          desc.WriteValue(wr, obj);
        }
        if(obj is IListSource) obj = ((IListSource)obj).GetList();
        if(obj is IList) {
          foreach(object obj2 in (IList)obj) {
            Type type2 = obj2.GetType();
            XmlNoWriteAttribute xna = TYPE.GetAttribute<XmlNoWriteAttribute>(type2);
            // Item types marked XmlNoWrite with Write false are left out of the output.
            if(xna != null && !xna.Write) continue;

            XmlRootAttribute xa = TYPE.GetAttribute<XmlRootAttribute>(obj2.GetType(), false);

            // The item tag is the XmlRoot ElementName, or the lowered type name when there is no
            // root attribute or its name is empty.
            string s = xa == null || xa.ElementName.Length == 0 ? STR.ToLower(type2.Name, XmlPropsAttribute.DefaultLowerMode) : xa.ElementName;

            wr.WriteStartElement(s);
            Write(wr, obj2);
            wr.WriteEndElement();
          }
        }
      }
      finally {
        if(LangConnected) Lang.Serializing = false;
      }
    }

    /// <summary>
    /// Writes only the attributes, leaving the element content to the caller.
    /// </summary>
    public static void WriteAttrs(XmlWriter wr, object obj) {
      foreach(XmlPropDesc desc in XmlPropsAttribute.GetAttrs(obj.GetType())) {
        if(!desc.ShouldSerializeValue(obj)) continue;
        desc.WriteValue(wr, obj);
      }
    }

    /// <summary>
    /// The callback returns true to swallow an error; with no callback, or with false, the
    /// exception is thrown.
    /// </summary>
    static void Error(Func<Exception, bool> err, Exception ex) {
      if(err == null || !err(ex)) throw ex;
    }

    /// <summary>
    /// Type overloads create an instance with TYPE.New, fill it, and return it.
    /// </summary>
    public static object Read(XmlReader rd, Type type) { object v = TYPE.New(type); Read(rd, v, true, null); return v; }
    public static object Read(XmlReader rd, Type type, bool checkIXmlSerializable) { object v = TYPE.New(type); Read(rd, v, checkIXmlSerializable, null); return v; }
    public static void Read(XmlReader rd, object obj) { Read(rd, obj, true, null); }
    public static void Read(XmlReader rd, object obj, bool checkIXmlSerializable) { Read(rd, obj, checkIXmlSerializable, null); }

    public static object Read(XmlReader rd, Type type, Func<Exception, bool> err) { object v = TYPE.New(type); Read(rd, v, true, err); return v; }
    public static object Read(XmlReader rd, Type type, bool checkIXmlSerializable, Func<Exception, bool> err) { object v = TYPE.New(type); Read(rd, v, checkIXmlSerializable, err); return v; }
    public static void Read(XmlReader rd, object obj, Func<Exception, bool> err) { Read(rd, obj, true, err); }
    /// <summary>
    /// Consumes a whole element: its attributes, its children and its end tag, leaving the reader
    /// after it. Failing names are retried with the TwistFirst case variant before being reported
    /// as unknown.
    /// </summary>
    public static void Read(XmlReader rd, object obj, bool checkIXmlSerializable, Func<Exception, bool> err) {
      try {
        if(LangConnected) Lang.Serializing = true;
        if(checkIXmlSerializable && (obj is IXmlSerializable)) {
          ((IXmlSerializable)obj).ReadXml(rd);
          return;
        }
        Type type = obj.GetType();
        // Advances to the first element node, or stops at the end of input.
        while(rd.NodeType != XmlNodeType.Element && rd.Read()) { }
        if(rd.HasAttributes) {
          Dictionary<string, XmlPropDesc> map = GetAttrsDict(type);
          while(rd.MoveToNextAttribute()) {
            string s = rd.LocalName;
            XmlPropDesc xp;
            try { xp = map[s]; }
            catch(Exception ex) {
              try { xp = map[STR.ToLower(s, TextLower.TwistFirst)]; }
              catch(Exception) {
                Error(err, new InvalidOperationException("Unknown attribute '" + s + "'", ex)); continue;
              }
            }
            try {
              xp.ReadValue(rd, obj, err);
            }
            catch(Exception ex) {
              Error(err, new InvalidOperationException("Error reading attribute '" + s + "'", ex));
            }
          }
        }
        rd.MoveToElement();
        // A self-closing element has no content or end tag, so Skip moves past it and
        // ReadEndElement is not reached.
        if(rd.IsEmptyElement) { rd.Skip(); return; }
        rd.ReadStartElement();
        rd.MoveToContent();
        Dictionary<string, XmlPropDesc> map2 = GetElemsDict(type);
        // For list objects, cur counts matched item tags. An existing item at that index is
        // re-read in place, and past the end a new item is created and added. For example, 2
        // existing items and 3 item tags update two and append one; items beyond the XML count
        // stay.
        IList list = obj is IListSource ? ((IListSource)obj).GetList() : obj as IList;
        if(list != null) {
          Dictionary<string, Type> xm = GetXmlColNames(type);

          int cur = 0;
          while(rd.NodeType == XmlNodeType.Element) {
            string s = rd.LocalName;
            {
              XmlPropDesc xp;
              // A tag is tried first as a list item, then as a member element. On a miss the
              // TwistFirst variant is tried once; otherwise the element is reported and skipped
              // whole with ReadOuterXml.
              while(true) {
                if(xm.ContainsKey(s)) {
                  try {
                    if(cur >= list.Count) list.Add(Read(rd, xm[s], err));
                    else Read(rd, list[cur], err);
                    cur++;
                    goto END;
                  }
                  catch(Exception ex) {
                    Error(err, new InvalidOperationException("Error reading element '" + s + "'", ex));
                    // After a failed item read, Skip is called if the reader was left on an
                    // attribute node.
                    if(rd.NodeType == XmlNodeType.Attribute) rd.Skip();
                    goto END;
                  }
                }
                try { xp = map2[s]; break; }
                catch(Exception ex) {
                  string z = STR.ToLower(s, TextLower.TwistFirst);
                  if(xm.ContainsKey(z) || map2.ContainsKey(z)) { s = z; continue; }
                  Error(err, new InvalidOperationException("Unknown element '" + s + "'", ex));
                  rd.ReadOuterXml();
                  goto END;
                }
              }
              try {
                xp.ReadValue(rd, obj, err);
              }
              catch(Exception ex) {
                Error(err, new InvalidOperationException("Error reading element '" + s + "'", ex));
              }
            }
          END:
            rd.MoveToContent();
          }
          goto X;
        }
        // For non-list objects each child must match a member descriptor. The start depth is
        // recorded so END can consume the member's own end tag.
        while(rd.NodeType == XmlNodeType.Element) {
          string s = rd.LocalName;
          int depth = rd.Depth;
          XmlPropDesc xp;
          try { xp = map2[s]; }
          catch(Exception ex) {
            Error(err, new InvalidOperationException("Unknown element '" + s + "'", ex));
            rd.ReadOuterXml();
            goto END;
          }
          try {
            xp.ReadValue(rd, obj, err);
          }
          catch(Exception ex) {
            Error(err, new InvalidOperationException("Error reading element '" + s + "'", ex));
          }
        END:
          if(rd.NodeType == XmlNodeType.EndElement && rd.Depth >= depth) rd.ReadEndElement();
          rd.MoveToContent();
        }
      X:
        rd.ReadEndElement();
      }
      finally {
        if(LangConnected) Lang.Serializing = false;
      }
    }

    public static void ReadAttrs(XmlReader rd, object obj) { ReadAttrs(rd, obj, null); }
    /// <summary>
    /// Unlike Read, there is no case-variant retry. It ends back on the element so the caller can
    /// read the content.
    /// </summary>
    public static void ReadAttrs(XmlReader rd, object obj, Func<Exception, bool> err) {
      if(rd.HasAttributes) {
        Dictionary<string, XmlPropDesc> map = GetAttrsDict(obj.GetType());
        while(rd.MoveToNextAttribute()) {
          string s = rd.LocalName;
          XmlPropDesc xp;
          try { xp = map[s]; }
          catch(Exception ex) {
            Error(err, new InvalidOperationException("Unknown attribute '" + s + "'", ex)); continue;
          }
          try {
            xp.ReadValue(rd, obj, err);
          }
          catch(Exception ex) {
            Error(err, new InvalidOperationException("Error reading attribute '" + s + "'", ex));
          }
        }
      }
      rd.MoveToElement();
    }

    /// <summary>
    /// The root tag is the XmlRoot ElementName if present and non-empty, otherwise the lowered type
    /// name.
    /// </summary>
    public static void Serialize(Stream s, object it) {
      Type type = it.GetType();
      XmlRootAttribute xa = TYPE.GetAttribute<XmlRootAttribute>(type);
      Serialize(s, it, xa != null && xa.ElementName.Length != 0 ? xa.ElementName : STR.ToLower(type.Name, XmlPropsAttribute.DefaultLowerMode));
    }
    /// <summary>
    /// Opens the root element explicitly, because Write only fills content. Close then ends the
    /// open elements and the document.
    /// </summary>
    public static void Serialize(Stream s, object it, string root) {
      XmlWriterSettings xws = new XmlWriterSettings();
      xws.Indent = true;
      using(XmlWriter wr = XmlWriter.Create(s, xws)) {
        wr.WriteStartDocument();
        wr.WriteStartElement(root);
        Write(wr, it);
        wr.Close();
      }
    }
    public static T Deserialize<T>(Stream s) { return (T)Deserialize(s, typeof(T)); }
    /// <summary>
    /// Any exception from Read is swallowed and null returned; no partly read object comes back.
    /// </summary>
    public static object Deserialize(Stream s, Type t) {
      using(XmlReader rd = XmlReader.Create(s)) {
        object v = null;
        try {
          v = Read(rd, t);
        }
        catch(Exception) { }
        rd.Close();
        return v;
      }
    }
    /// <summary>
    /// Returns the passed object whether or not reading succeeded, so it may be only partly filled.
    /// </summary>
    public static T Deserialize<T>(Stream s, T it) {
      using(XmlReader rd = XmlReader.Create(s)) {
        try { Read(rd, it); }
        catch(Exception) { }
        rd.Close();
        return it;
      }
    }
    public static void Serialize(object it, string path) {
      Type type = it.GetType();
      XmlRootAttribute xa = TYPE.GetAttribute<XmlRootAttribute>(type);
      Serialize(it, path, xa != null && xa.ElementName.Length != 0 ? xa.ElementName : STR.ToLower(type.Name, XmlPropsAttribute.DefaultLowerMode));
    }
    public static void Serialize(object it, string path, string root) {
      Serialize(it, path, root, Environment.SpecialFolder.ApplicationData);
    }
    /// <summary>
    /// A relative path is joined with '/' onto the special folder, ApplicationData by default.
    /// Missing directories are created, and FileMode.Create truncates an existing file.
    /// </summary>
    public static void Serialize(object it, string path, string root, Environment.SpecialFolder fldr) {
      if(!Path.IsPathRooted(path)) path = STR.Invariant("{0}/{1}", Environment.GetFolderPath(fldr), path);

      string dir = Path.GetDirectoryName(path);
      if(dir != null && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
      using(Stream s = new FileStream(path, FileMode.Create)) {
        Serialize(s, it, root);
        s.Close();
      }
    }
    public static object Deserialize(string path, Type t) {
      return Deserialize(path, t, Environment.SpecialFolder.ApplicationData);
    }
    /// <summary>
    /// Failures opening or reading the file yield null.
    /// </summary>
    public static object Deserialize(string path, Type t, Environment.SpecialFolder fldr) {
      try {
        if(!Path.IsPathRooted(path)) path = STR.Invariant("{0}/{1}", Environment.GetFolderPath(fldr), path);
        using(Stream s = new FileStream(path, FileMode.Open, FileAccess.Read)) {
          return Deserialize(s, t);
        }
      }
      catch { }
      return null;
    }
    public static void Deserialize(string path, object it) {
      Deserialize(path, it, Environment.SpecialFolder.ApplicationData);
    }
    /// <summary>
    /// Fills the given object in place; a missing or unreadable file leaves it unchanged, and read
    /// errors can leave it partly filled.
    /// </summary>
    public static void Deserialize(string path, object it, Environment.SpecialFolder fldr) {
      try {
        if(!Path.IsPathRooted(path)) path = STR.Invariant("{0}/{1}", Environment.GetFolderPath(fldr), path);
        using(Stream s = new FileStream(path, FileMode.Open, FileAccess.Read)) {
          Deserialize(s, it);
        }
      }
      catch { }
    }

    /// <summary>
    /// err decides per-node errors inside Read; anything still thrown past it is swallowed here as
    /// in the plain overloads.
    /// </summary>
    public static T Deserialize<T>(Stream s, Func<Exception, bool> err) {
      return (T)Deserialize(s, typeof(T), err);
    }
    public static object Deserialize(Stream s, Type t, Func<Exception, bool> err) {
      using(XmlReader rd = XmlReader.Create(s)) {
        object v = null;
        try {
          v = Read(rd, t, err);
        }
        catch(Exception) { }
        rd.Close();
        return v;
      }
    }
    public static T Deserialize<T>(Stream s, T it, Func<Exception, bool> err) {
      using(XmlReader rd = XmlReader.Create(s)) {
        try { Read(rd, it, err); }
        catch(Exception) { }
        rd.Close();
        return it;
      }
    }    
    public static object Deserialize(string path, Type t, Func<Exception, bool> err) {
      return Deserialize(path, t, Environment.SpecialFolder.ApplicationData, err);
    }
    /// <summary>
    /// Same path resolution as the overload without a callback, with err passed through to Read.
    /// </summary>
    public static object Deserialize(string path, Type t, Environment.SpecialFolder fldr, Func<Exception, bool> err) {
      try {
        if(!Path.IsPathRooted(path)) path = STR.Invariant("{0}/{1}", Environment.GetFolderPath(fldr), path);
        using(Stream s = new FileStream(path, FileMode.Open, FileAccess.Read)) {
          return Deserialize(s, t, err);
        }
      }
      catch { }
      return null;
    }
    public static void Deserialize(string path, object it, Func<Exception, bool> err) {
      Deserialize(path, it, Environment.SpecialFolder.ApplicationData, err);
    }
    public static void Deserialize(string path, object it, Environment.SpecialFolder fldr, Func<Exception, bool> err) {
      try {
        if(!Path.IsPathRooted(path)) path = STR.Invariant("{0}/{1}", Environment.GetFolderPath(fldr), path);
        using(Stream s = new FileStream(path, FileMode.Open, FileAccess.Read)) {
          Deserialize(s, it, err);
        }
      }
      catch { }
    }

  }

}
