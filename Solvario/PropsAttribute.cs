/*
 * Builds and caches, for each type, the ordered list of property descriptors it exposes, driven by
 * a name list taken from a PropsAttribute or PropsAttrBase on the type, or passed in by the
 * caller. GetDescs reads that list's tokens in order. '..' pulls in the base type's list by
 * recursion, '.' or '...' adds the type's own browsable public properties, a plain name adds or
 * replaces one property, and a '-' name removes one. Attribute-driven results live in a static
 * dictionary shared by all calls until ClearPropDescs resets it. GetProps wraps the same array in
 * a PropertyDescriptorCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace Solvario {
  /// <summary>
  /// Carries the raw name list, which GetDescs reads from the type when the caller passes none.
  /// </summary>
  public abstract class PropsAttrBase : Attribute {
    string names;

    public string Names { get { return names; } set { names = value; } }

    public PropsAttrBase(string names) => this.names = names;
  }

  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
  public class PropsAttribute : PropsAttrBase {
    /// <summary>
    /// Shared zero-length result for every no-properties case, so GetDescs never returns null.
    /// </summary>
    readonly static PropertyDescriptor[] emptyPropDescs = TYPE<PropertyDescriptor>.EmptyArray;
    /// <summary>
    /// Cache keyed by type; string is preseeded with the empty result, so strings list no
    /// properties without any reflection.
    /// </summary>
    readonly static Dictionary<Type, PropertyDescriptor[]> propDescs = init(new Dictionary<Type, PropertyDescriptor[]>());

    private static Dictionary<Type, PropertyDescriptor[]> init(Dictionary<Type, PropertyDescriptor[]> it) {
      it.Clear();
      it[typeof(string)] = emptyPropDescs;
      return it;
    }

    /// <summary>
    /// Empties the cache and reseeds the string entry, so later GetDescs calls rebuild their lists
    /// from the attributes.
    /// </summary>
    public static void ClearPropDescs() => init(propDescs);

    public PropsAttribute(string names) : base(names) { }

    public static PropertyDescriptorCollection GetProps(Type type) => new PropertyDescriptorCollection(GetDescs(type));

    /// <summary>
    /// Default tokens used when a type has no name list: base properties first, then the type's
    /// own.
    /// </summary>
    static string[] stdnlist = { "..", "." };

    /// <summary>
    /// Read-only placeholder for a listed name that could not be resolved; its value is a message
    /// naming the missing property, and it is typed as string unless a type is given.
    /// </summary>
    public class NonexistentProperty : PropertyDescriptor {
      protected Type type;
      protected Type propType;

      public NonexistentProperty(Type type, string name, Type propType, Attribute[] attrs) : base(name, attrs) {
        this.type = type;
        this.propType = propType;
      }
      public NonexistentProperty(Type type, string name) : this(type, name, typeof(string), TYPE<Attribute>.EmptyArray) { }

      public override object GetValue(object component) => Name + " does not exist";

      public override System.Type ComponentType => type;

      public override System.Type PropertyType => propType;

      public override bool CanResetValue(object component) => false;

      public override bool IsReadOnly { get { return true; } }

      public override bool ShouldSerializeValue(object comp) => false;

      public override void ResetValue(object component) { }

      public override void SetValue(object component, object value) { }
    }

    /// <summary>
    /// A caller-supplied names list bypasses the cache both ways: it is neither read from nor
    /// stored, so a one-off list never shadows the attribute-based entry for the type.
    /// </summary>
    public static PropertyDescriptor[] GetDescs(Type type, string names = null) {
      // Primitive types list no properties unless the caller names some explicitly.
      if (type == null || type.IsPrimitive && names == null) return emptyPropDescs;
      PropertyDescriptor[] res;
      bool ign = names != null;
      if (ign || !propDescs.TryGetValue(type, out res)) {
        if (names == null) {
          // PropsAttribute is tried first, then any other PropsAttrBase subclass on the type.
          PropsAttrBase at = TYPE.GetAttribute<PropsAttribute>(type, false);
          if (at == null) at = TYPE.GetAttribute<PropsAttrBase>(type, false);
          if (at != null) names = at.Names;
        }
        // An empty list means no properties and is cached as such, unlike a null list, which falls
        // back to the default tokens.
        if (names != null && names.Length == 0) {
          res = emptyPropDescs;
          if (!ign) propDescs[type] = res;
          return res;
        }
        string[] nl = names != null ? STR.SplitList(names) : stdnlist;
        List<PropertyDescriptor> list = new List<PropertyDescriptor>(nl.Length);
        Dictionary<string, int> map = new Dictionary<string, int>();
        foreach (string nm in nl) {
          if (nm == "..") {
            // Recursing with no names uses and fills the base type's cache entry, and names
            // already in the list win over the base's. Past object the base type is null, which
            // gives an empty list.
            foreach (PropertyDescriptor pd in GetDescs(type.BaseType)) {
              if (!map.ContainsKey(pd.Name)) {
                map.Add(pd.Name, list.Count);
                list.Add(pd);
              }
            }
          } else if (nm == "." || nm == "...") {
            // Only readable, non-indexed, declared properties are taken, and those marked
            // Browsable(false) are skipped. A same-named entry already present, for example from
            // '..', is replaced in place, so a redeclared property keeps the base's position.
            foreach (PropertyInfo pi in TYPE.MetaProps(type, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public)) {
              if (pi.CanRead && pi.GetIndexParameters().Length == 0) {
                var ba = TYPE.GetAttribute<BrowsableAttribute>(pi);
                if (ba == null || ba.Browsable) {
                  PropertyDescriptor pd;
                  // A property that TypeDescriptor cannot build becomes a NonexistentProperty
                  // placeholder rather than aborting the whole list.
                  try { pd = TypeDescriptor.CreateProperty(type, pi.Name, pi.PropertyType); } catch { pd = new NonexistentProperty(type, pi.Name); }
                  if (map.ContainsKey(pd.Name))
                    list[map[pd.Name]] = pd;
                  else {
                    map.Add(pd.Name, list.Count);
                    list.Add(pd);
                  }
                }
              }
            }
          } else {
            string n = nm;
            // A leading '-' turns the token into a removal of that property name.
            bool rem = n[0] == '-';
            if (rem) n = n.Substring(1);
            PropertyDescriptor pd;
            try {
              // Declared members are looked up first, so a derived property wins over a hidden
              // base one. If neither lookup finds the property, pi is null and the resulting
              // exception lands in the catch.
              var pi = type.GetProperty(n, BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy) ??
                       type.GetProperty(n, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
              pd = TypeDescriptor.CreateProperty(type, n, pi.PropertyType);
            } catch {
              // Removing a name that does not resolve is ignored; adding one yields a placeholder
              // instead.
              if (rem) continue; 

              pd = new NonexistentProperty(type, n); 
            }
            n = pd.Name;
            if (map.ContainsKey(n)) {
              int i = map[n];
              if (!rem)
                list[i] = pd;
              else {
                // Every index stored above the removed slot shifts down by one. For example, with
                // list A,B,C and map A=0, B=1, C=2, the token '-B' leaves A,C with C remapped to
                // 1. Keys are collected first because the map cannot change while its keys are
                // enumerated.
                list.RemoveAt(i);
                map.Remove(n);
                FireList<string> keysError = new FireList<string>();
                foreach (string k in map.Keys) {
                  if (map[k] > i) keysError.Add(k);
                }
                foreach (string k in keysError) map[k] = map[k] - 1;
              }
            } else if (!rem) {
              map.Add(n, list.Count);
              list.Add(pd);
            }
          }
        }
        // Only attribute-driven or default results are cached.
        res = list.Count > 0 ? list.ToArray() : emptyPropDescs;
        if (!ign) propDescs[type] = res;
      }
      return res;
    }
  }
}
