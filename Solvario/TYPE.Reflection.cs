/*
 * Reflection helpers over Type and MemberInfo: attribute lookups that walk the BaseType chain,
 * name and description lookup from DisplayNameAttribute and DescriptionAttribute, and
 * property-or-field lookup by name. Field enumeration builds a type's instance-field list
 * recursively, from its base type's list plus the fields declared at that level. It can filter by
 * NonSerializedAttribute or by assignability, and caches each result per type in SyncDict tables
 * guarded by double-checked locking. MetadataTokenSorter gives these lists a stable order. The
 * display-name helpers call each other, so a dotted property path is named one segment at a time
 * through GetPropOrField.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Dynamic;
using System.Xml.Serialization;
using Par = System.Reflection.ParameterAttributes;

namespace Solvario
{
    /// <summary>
    /// Provides extension methods for <see cref="Type"/>.
    /// </summary>
    public static class TYPE
    {
        /// <summary>
        /// Shared zero-length arrays read from TYPE&lt;T&gt;.EmptyArray, so an empty result can be
        /// returned without building a new array; callers must not treat them as private storage.
        /// </summary>
        public static readonly object[] EmptyObjectArray = TYPE<object>.EmptyArray;
        public static readonly string[] EmptyStringArray = TYPE<string>.EmptyArray;
        public static readonly Type[] EmptyTypeArray = TYPE<Type>.EmptyArray;
        public static readonly FieldInfo[] EmptyFieldInfoArray = TYPE<FieldInfo>.EmptyArray;
        public static readonly PropertyInfo[] EmptyPropertyInfoArray = TYPE<PropertyInfo>.EmptyArray;
        public static readonly MemberInfo[] EmptyMemberInfoArray = TYPE<MemberInfo>.EmptyArray;
        public static readonly byte[] EmptyByteArray = TYPE<byte>.EmptyArray;
        /// <summary>
        /// Prebuilt Type[] parameter signatures for reflection lookups; they are ordinary arrays,
        /// so code that uses them must not change their elements.
        /// </summary>
        public static readonly Type[] StringArg = new Type[] { typeof(string) };
        public static readonly Type[] TypeArg = new Type[] { typeof(Type) };
        public static readonly Type[] FmtArg = new Type[] { typeof(IFormatProvider) };
        public static readonly Type[] StringAndFmtArg = new Type[] { typeof(string), typeof(IFormatProvider) };
        public static readonly Type[] TypeAndStringArgs = new Type[] { typeof(Type), typeof(string) };
        /// <summary>
        /// Three XML serialization attribute types in a form that can be passed as the lastOf list
        /// of GetAttribute(Type, params Type[]).
        /// </summary>
        public static readonly Type[] XmlAttrsTypeArray = new Type[] { typeof(XmlAttributeAttribute), typeof(XmlElementAttribute), typeof(XmlArrayAttribute) };

        /// <summary>
        /// Retrieves custom attributes.
        /// </summary>
        public static T[] GetAttributes<T>(this Type t, bool inherit)
            where T : Attribute
        {
            // Array.Copy casts each element into the T[]; every element is a T because the lookup
            // filters by typeof(T).
            object[] o = t.GetCustomAttributes(typeof(T), inherit);
            T[] r = new T[o.Length];
            Array.Copy(o, r, o.Length);
            return r;
        }

        /// <summary>
        /// Retrieves custom attributes from <paramref name="t"/> or (if not found)
        /// from one of <paramref name="t"/>'s ancestors.
        /// </summary>
        public static T[] GetAttributes<T>(this Type t)
            where T : Attribute
        {
            // Walks from t up the BaseType chain and returns the attributes of the first type that
            // declares any. For example, if only a grandparent has T, its attributes are returned.
            // When no level has one, the shared empty array comes back.
            Type at = typeof(T);
            while (t != null)
            {
                object[] o = t.GetCustomAttributes(at, false);
                if (o.Length != 0)
                {
                    T[] r = new T[o.Length];
                    Array.Copy(o, r, o.Length);
                    return r;
                }
                t = t.BaseType;
            }
            return TYPE<T>.EmptyArray;
        }

        /// <summary>
        /// Retrieves the most-derived custom attribute.
        /// </summary>
        public static T GetAttribute<T>(this Type t)
            where T : Attribute
        {
            // Same upward walk, but returns only the last element found at the first non-empty
            // level; null when no type in the chain declares T or t is null.
            Type at = typeof(T);
            while (t != null)
            {
                object[] o = t.GetCustomAttributes(at, false);
                if (o.Length != 0)
                    return (T)o[o.Length - 1];
                t = t.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Retrieves the most-derived custom attribute.
        /// </summary>
        public static T GetAttribute<T>(this Type t, bool inherit)
            where T : Attribute
        {
            Type at = typeof(T);
            while (t != null)
            {
                object[] o = t.GetCustomAttributes(at, false);
                if (o.Length != 0)
                    return (T)o[o.Length - 1];
                // With inherit false the loop stops after t itself, so only attributes declared
                // directly on t are considered.
                if (!inherit)
                    break;
                t = t.BaseType;
            }
            return null;
        }

        public static T GetAttribute<T>(this MemberInfo m)
            where T : Attribute
        {
            // Reads only attributes declared directly on m (inherit false); no base member is
            // consulted, and null means none was found.
            Type at = typeof(T);
            { // try (normal) inherit-false-only
                object[] o = m.GetCustomAttributes(at, false);
                if (o.Length != 0)
                    return (T)o[o.Length - 1];
            }

            return null;
        }

        public static object GetAttribute(this Type t, params Type[] lastOf)
        {
            // At each level of the chain, scans every attribute declared there and keeps the last
            // one whose type is assignable to any entry of lastOf; the first level with a match
            // wins. An empty lastOf always yields null.
            while (t != null)
            {
                Attribute a = null;
                foreach (Attribute x in t.GetCustomAttributes(false))
                    foreach (Type at in lastOf)
                        if (at.IsAssignableFrom(x.GetType()))
                            a = x;
                if (a != null)
                    return a;
                t = t.BaseType;
            }
            return null;
        }

        public static object GetAttribute(this MemberInfo m, params Type[] lastOf)
        {
            // Same scan as the Type overload, but over m alone and with no base walk.
            Attribute a = null;
            foreach (Attribute x in m.GetCustomAttributes(false))
                foreach (Type at in lastOf)
                    if (at.IsAssignableFrom(x.GetType()))
                        a = x;
            return a;
        }

        public static object New(this Type type)
        {
            // Passing true lets a non-public parameterless constructor be used.
            return Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// Orders members by MetadataToken, with null before any member; the non-generic Compare
        /// uses 'as', so an object that is not a MemberInfo is ordered as null.
        /// </summary>
        public class MetadataTokenSorter : IComparer<MemberInfo>, IComparer, IComparer<FieldInfo>, IComparer<PropertyInfo>
        {
            public static readonly MetadataTokenSorter It = new MetadataTokenSorter();
            public int Compare(MemberInfo x, MemberInfo y)
            {
                if (x == null) return (y == null) ? 0 : -1;
                if (y == null) return 1;
                return x.MetadataToken.CompareTo(y.MetadataToken);
            }
            public int Compare(object x, object y)
            {
                return Compare(x as MemberInfo, y as MemberInfo);
            }
            int IComparer<FieldInfo>.Compare(FieldInfo x, FieldInfo y)
            {
                return Compare(x, y);
            }
            int IComparer<PropertyInfo>.Compare(PropertyInfo x, PropertyInfo y)
            {
                return Compare(x, y);
            }
        }

        public static PropertyDescriptor CreateProperty(this Type type, string name)
        {
            MemberInfo m = type.GetPropOrField(name);
            // The name must resolve through GetPropOrField to a property or a field; that member's
            // type becomes the descriptor's property type.
            return TypeDescriptor.CreateProperty(type, name, m is PropertyInfo ? ((PropertyInfo)m).PropertyType : ((FieldInfo)m).FieldType);
        }

        public static string GetDisplayName(this Type type)
        {
            DisplayNameAttribute dna = type.GetAttribute<DisplayNameAttribute>();
            if (dna != null)
            {
                string dn = dna.DisplayName;
                if (!dn.IsEmptyOrNull())
                    return dn;
            }
            return type.Name;
        }

        public static string GetDescription(this Type type)
        {
            DescriptionAttribute da = type.GetAttribute<DescriptionAttribute>();
            // A missing attribute and a null Description both give the empty string, never null.
            return da == null ? "" : da.Description ?? "";
        }

        public static string GetDisplayName(this object o)
        {
            return o == null ? "(null)" : o.GetType().GetDisplayName();
        }

        public static string GetDisplayName(this MemberInfo pi)
        {
            DisplayNameAttribute dna = pi.GetAttribute<DisplayNameAttribute>();
            if (dna != null)
            {
                string dn = dna.DisplayName;
                if (!dn.IsEmptyOrNull())
                    return dn;
            }
            return pi.Name;
        }

        public static string GetDisplayName(this object o, string prop)
        {
            // prop may be a dotted path: only the first segment is named here, and the rest is
            // resolved against that member's current value. For 'Owner.Name' the result is Owner's
            // display name, a dot, then the display name of Name on o.Owner's value, so each value
            // along the path must be non-null.
            int dot = prop.IndexOf('.');
            string first = dot >= 0 ? prop.Substring(0, dot) : prop;

            MemberInfo m = o.GetType().GetPropOrField(first);

            string first_name = m.GetDisplayName();
            if (dot < 0)
                return first_name;
            else
                return first_name + "." + (m is PropertyInfo ? ((PropertyInfo)m).GetValue(o, null) : ((FieldInfo)m).GetValue(o)).GetDisplayName(prop.Substring(dot + 1));
        }

        public static string GetLongName(this object o)
        {
            if (o == null)
                return "null";
            // Prefers ILongNamed.GetLongName, then INamed.Name, then ToString; ILongNamed is
            // checked only on objects that are INamed.
            INamed n = o as INamed;
            if (n == null)
                return o.ToString();
            ILongNamed ln = n as ILongNamed;
            if (ln == null)
                return n.Name;
            return ln.GetLongName();
        }

        public static TypeConverter GetConverter(this object o)
        {
            return TypeDescriptor.GetConverter(o);
        }

        public static TypeConverter GetConverter(this Type t)
        {
            return TypeDescriptor.GetConverter(t);
        }

        public static FieldInfo[] MetaFields(this Type type, BindingFlags flags)
        {
            FieldInfo[] flds = type.GetFields(flags);
            // GetFields returns members in no guaranteed order, so the array is sorted by metadata
            // token to give a stable order.
            ARR.Sort(flds, MetadataTokenSorter.It);
            return flds;
        }

        public static PropertyInfo[] MetaProps(this Type type, BindingFlags flags)
        {
            PropertyInfo[] props = type.GetProperties(flags);
            ARR.Sort(props, MetadataTokenSorter.It);
            return props;
        }

        /// <summary>
        /// Per-type caches for Fields() and SerializedFields(); the methods here fill them lazily
        /// and never evict entries.
        /// </summary>
        static readonly SyncDict<Type, FieldInfo[]> _flds = new SyncDict<Type, FieldInfo[]>();
        static readonly SyncDict<Type, FieldInfo[]> _sflds = new SyncDict<Type, FieldInfo[]>();

        public static FieldInfo[] Fields(this Type type)
        {
            if (type == null)
                return EmptyFieldInfoArray;
            // Lookup without the lock first; on a miss the lock is taken and the cache checked
            // again, so threads racing on the same type store a single result.
            if (_flds.TryGetValue(type, out FieldInfo[] result))
                return result;
            using (var _ = _flds.Lock())
            {
                if (_flds.TryGetValue(type, out result))
                    return result;
                // The base type's list is built and cached first by recursion, which ends at a
                // null BaseType with the empty array. This level then adds only its DeclaredOnly
                // instance fields. That walk is what brings in a base class's private fields,
                // which GetFields on a derived type does not return.
                result = type.BaseType.Fields();
                FieldInfo[] declared = type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (declared.Length != 0)
                {
                    ARR.Sort(declared, TYPE.MetadataTokenSorter.It);
                    result = ARR.Merge(result, declared);
                }
                _flds[type] = result;
                return result;
            }
        }

        public static FieldInfo[] SerializedFields(this Type type)
        {
            if (type == null)
                return EmptyFieldInfoArray;
            if (_sflds.TryGetValue(type, out FieldInfo[] result))
                return result;
            using (var _ = _sflds.Lock())
            {
                if (_sflds.TryGetValue(type, out result))
                    return result;
                // Same chain walk as Fields(), except declared fields marked NonSerialized are
                // dropped; this level's fields are kept in the order GetFields gives them.
                result = type.BaseType.SerializedFields();
                var declared = type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (declared.Length != 0)
                {
                    List<FieldInfo> list = new List<FieldInfo>(declared.Length);
                    foreach (FieldInfo fi in declared)
                    {
                        if (fi.IsDefined(typeof(NonSerializedAttribute), false))
                            continue;
                        list.Add(fi);
                    }
                    result = ARR.Merge(result, list);
                }
                _sflds[type] = result;
                return result;
            }
        }

        /// <summary>
        /// Two-level caches: the outer key is the inspected type and the inner key is the
        /// assignableTo filter.
        /// </summary>
        static readonly SyncDict<Type, SyncDict<Type, FieldInfo[]>> _flds2 = new SyncDict<Type, SyncDict<Type, FieldInfo[]>>();
        static readonly SyncDict<Type, SyncDict<Type, FieldInfo[]>> _sflds2 = new SyncDict<Type, SyncDict<Type, FieldInfo[]>>();

        /// <summary>
        /// Returns all fields of <paramref name="type"/> that can be cast to type <paramref name="assignableTo"/>.
        /// </summary>
        public static FieldInfo[] Fields(this Type type, Type assignableTo)
        {
            if (type == null)
                return EmptyFieldInfoArray;
            // TryAddNew gets or creates the inner dictionary for type, and locking that inner
            // dictionary only serialises work on the same type.
            var dict = _flds2.TryAddNew(type);
            if (dict.TryGetValue(assignableTo, out FieldInfo[] result))
                return result;
            using (var _ = dict.Lock())
            {
                if (dict.TryGetValue(assignableTo, out result))
                    return result;
                result = type.BaseType.Fields(assignableTo);
                FieldInfo[] declared = type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (declared.Length != 0)
                {
                    List<FieldInfo> list = new List<FieldInfo>(declared.Length);
                    foreach (FieldInfo fi in declared)
                        if (assignableTo.IsAssignableFrom(fi.FieldType))
                            list.Add(fi);
                    result = ARR.Merge(result, list);
                }
                dict[assignableTo] = result;
                return result;
            }
        }

        /// <summary>
        /// Returns all fields of <paramref name="type"/> that can be cast to type <paramref name="assignableTo"/>:
        /// static fields and fields that have <see cref="NonSerializedAttribute"/> are skipped.
        /// </summary>
        public static FieldInfo[] SerializedFields(this Type type, Type assignableTo)
        {
            if (type == null)
                return EmptyFieldInfoArray;
            var dict = _sflds2.TryAddNew(type);
            if (dict.TryGetValue(assignableTo, out FieldInfo[] result))
                return result;
            using (var _ = dict.Lock())
            {
                if (dict.TryGetValue(assignableTo, out result))
                    return result;
                // Applies both filters: NonSerialized fields and fields whose type is not
                // assignable to assignableTo are skipped, and static fields never appear because
                // only Instance fields are requested.
                result = type.BaseType.SerializedFields(assignableTo);
                var declared = type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (declared.Length != 0)
                {
                    List<FieldInfo> list = new List<FieldInfo>(declared.Length);
                    foreach (FieldInfo fi in declared)
                    {
                        if (fi.IsDefined(typeof(NonSerializedAttribute), false))
                            continue;
                        if (!assignableTo.IsAssignableFrom(fi.FieldType))
                            continue;
                        list.Add(fi);
                    }
                    result = ARR.Merge(result, list);
                }
                dict[assignableTo] = result;
                return result;
            }
        }

        /// <summary>
        /// Returns all fields of <paramref name="type"/> that can be cast to type <typeparamref name="AssignableTo"/>.
        /// </summary>
        public static FieldInfo[] Fields<AssignableTo>(this Type type)
        {
            return Fields(type, typeof(AssignableTo));
        }

        /// <summary>
        /// Returns all fields of <paramref name="type"/> that can be cast to type <typeparamref name="AssignableTo"/>:
        /// static fields and fields that have <see cref="NonSerializedAttribute"/> are skipped.
        /// </summary>
        public static FieldInfo[] SerializedFields<AssignableTo>(this Type type)
        {
            return SerializedFields(type, typeof(AssignableTo));
        }

        /// <summary>
        /// First tries to <see cref="Type.GetProperty(string)"/>, then to <see cref="Type.GetField(string)"/>.
        /// </summary>
        public static MemberInfo GetPropOrField(this Type type, string name)
        {
            MemberInfo m = null;
            try
            {
                // GetProperty(name) searches public members and throws AmbiguousMatchException
                // when more than one property has that name, for example when a derived class
                // hides a base property with 'new'.
                m = type.GetProperty(name);
            }
            catch (AmbiguousMatchException)
            {
                // Resolves the ambiguity by walking up from type and returning the first public
                // instance property declared at a level, which is the most-derived one.
                while (type != null)
                {
                    m = type.GetProperty(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
                    if (m != null)
                        return m; //<------ FOUND HERE ---
                    type = type.BaseType;
                }
            }
            // Fields are tried only when no property matched, and GetField(name) finds public
            // fields only.
            if (m == null)
                m = type.GetField(name);
            
            return m;
        }

    }
}
