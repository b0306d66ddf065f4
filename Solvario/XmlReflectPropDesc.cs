/*
 * Maps one property or field to XML through reflection. The constructor inspects the member once.
 * It resolves the XML name from XmlElement, XmlArray or XmlAttribute attributes, then picks how
 * the value becomes text: a TypeConverter, plain string, yes/no boolean, a string constructor, a
 * Parse paired with a format-taking ToString, or a static Parse taking a type and the text. That
 * choice is recorded in flag bits, and text-like values default to attribute form. Write and
 * ReadValue branch on those flags and fall back to XmlPropsAttribute.Write and Read for nested
 * objects. The descriptor also acts as its own ITypeDescriptorContext.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Collections;

using Solvario;
namespace Solvario {
  public class XmlReflectPropDesc : XmlPropDesc, ITypeDescriptorContext {
    /// <summary>
    /// Bits above isAttr record the text strategy chosen by the constructor. The qs bits mark that
    /// a lazy lookup in ShouldSerializeValue has already run, and hasDefVal records that lookup's
    /// result.
    /// </summary>
    protected const int isString = 2;
    protected const int useToString = 4;
    protected const int useToString2 = 8;
    protected const int isBoolean = 16;
    protected const int qsDefVal = 32;
    protected const int hasDefVal = 64;
    protected const int qsSSMtd = 128;

    /// <summary>
    /// The constructor sets pi or fi, never both; pd is created only for properties, so field
    /// access goes through fi directly.
    /// </summary>
    protected PropertyInfo pi;
    protected FieldInfo fi;
    protected PropertyDescriptor pd;
    protected Type ptype;
    protected Type ctype;
    /// <summary>
    /// Reflection hooks for the text strategy; on read, strctor, parsemtd and parsemtd2 are tried
    /// in that order.
    /// </summary>
    protected ConstructorInfo strctor;
    protected MethodInfo parsemtd;
    protected MethodInfo tosmtd;
    protected MethodInfo parsemtd2;
    protected MethodInfo ssmtd;
    protected static readonly object noVal = new object();
    protected object defVal;
    protected TypeConverter tcvt;
    /// <summary>
    /// Component being converted, exposed through ITypeDescriptorContext.Instance; it is set only
    /// for the span of a converter call and then reset to null.
    /// </summary>
    protected object ctxInstance = null;

    /// <summary>
    /// True in attribute form or when a plain-text strategy was chosen; the summed constants are
    /// distinct bits, so their sum equals their union.
    /// </summary>
    public bool IsPrimitive { get { return flags[isAttr] || ((flags.Data & (isString + useToString + useToString2 + isBoolean)) != 0); } }
    public MemberInfo Info { get { MemberInfo mbr = null; if ((mbr = pi) == null) mbr = fi; return mbr; } }
    /// <summary>
    /// For properties, an XmlNoWrite attribute with Write false, or the component model's
    /// ShouldSerializeValue, suppresses output. For fields, checks run in turn, and any check that
    /// throws is ignored. An IsPropDefault answer of Yes forces output and No suppresses it;
    /// otherwise a DefaultValue match or a ShouldSerialize&lt;Name&gt;() returning false suppresses
    /// it. A value that is a default IXmlOptional is skipped last.
    /// </summary>
    public override bool ShouldSerializeValue(object component) {
      if (pd != null) {
        XmlNoWriteAttribute noWrite = (XmlNoWriteAttribute)pd.Attributes[typeof(XmlNoWriteAttribute)];
        if (noWrite != null && !noWrite.Write) return false;
        if (!pd.ShouldSerializeValue(component)) return false;
      } else {
        try {
          IXmlOptional opt = component as IXmlOptional;
          if (opt != null) {
            TriState ts = opt.IsPropDefault(Name);
            if (ts != TriState.Unspecified) {
              if (ts == TriState.Yes) return true;
              return false;
            }
          }
        } catch { }
        try {
          // The flag is set before the lookup, so the lookup runs once per descriptor and is not
          // retried if it throws.
          if (!flags[qsDefVal]) {
            flags[qsDefVal] = true;
            var attr = TYPE.GetAttribute<DefaultValueAttribute>(fi);
            if (flags[hasDefVal] = attr != null) defVal = attr.Value;
          }

          if (flags[hasDefVal] && object.Equals(defVal, GetValue(component))) return false;
        } catch { }
        try {
          if (!flags[qsSSMtd]) {
            flags[qsSSMtd] = true;
            // Looked up once and cached in ssmtd, including a null result when the component type
            // has no such method.
            ssmtd = FindMethod(ctype, "ShouldSerialize" + Name, TYPE.EmptyTypeArray, typeof(bool), false);
          }
          if (ssmtd != null) {
            bool? bl = ssmtd.Invoke(component, null) as bool?;
            if (bl != null && !bl.Value)
              return false;
          }
        } catch { }
      }

      return !(GetValue(component) is IXmlOptional xop) || !xop.IsDefault;
    }
    public XmlReflectPropDesc(Type type, string name) : this(TYPE.GetPropOrField(type, name), null, XmlPropsAttribute.DefaultLowerMode, TriState.Unspecified) { }
    public XmlReflectPropDesc(Type type, string name, string xname) : this(TYPE.GetPropOrField(type, name), xname, XmlPropsAttribute.DefaultLowerMode, TriState.Unspecified) { }
    public XmlReflectPropDesc(Type type, string name, string xname, TriState attr) : this(TYPE.GetPropOrField(type, name), xname, XmlPropsAttribute.DefaultLowerMode, attr) { }
    public XmlReflectPropDesc(Type type, string name, TextLower lower) : this(TYPE.GetPropOrField(type, name), null, lower, TriState.Unspecified) { }
    public XmlReflectPropDesc(Type type, string name, TextLower lower, TriState attr) : this(TYPE.GetPropOrField(type, name), null, lower, attr) { }
    public XmlReflectPropDesc(MemberInfo mi) : this(mi, null, TextLower.None, TriState.Unspecified) { }
    public XmlReflectPropDesc(MemberInfo mi, string xname) : this(mi, xname, TextLower.None, TriState.Unspecified) { }
    public XmlReflectPropDesc(MemberInfo mi, string xname, TriState attr) : this(mi, xname, TextLower.None, attr) { }
    public XmlReflectPropDesc(MemberInfo mi, TextLower lower) : this(mi, null, lower, TriState.Unspecified) { }
    public XmlReflectPropDesc(MemberInfo mi, TextLower lower, TriState attr) : this(mi, null, lower, attr) { }

    /// <summary>
    /// Main constructor; the type-and-name overloads resolve the member through TYPE.GetPropOrField
    /// and forward here. A caller's attr value wins over anything the member's attributes imply,
    /// while Unspecified lets those attributes decide.
    /// </summary>
    public XmlReflectPropDesc(MemberInfo mi, string xname, TextLower lower, TriState attr) : base(mi.Name, xname, lower) {
      if (mi is PropertyInfo) pi = (PropertyInfo)mi;
      else if (mi is FieldInfo) fi = (FieldInfo)mi;
      else Throw.Arg("mi", "Bad type (PropertyInfo or FieldInfo expected)");
      ctype = mi.DeclaringType;
      if (pi != null)
        pd = TypeDescriptor.CreateProperty(ctype, pi.Name, pi.PropertyType);

      // An XmlElement or XmlArray attribute defaults the member to element form. Any other match
      // is treated as XmlAttribute and defaults to attribute form, and a non-empty name on the
      // attribute replaces the lowered default name.
      Object attr2 = TYPE.GetAttribute(mi, TYPE.XmlAttrsTypeArray);
      if (attr2 != null) {
        string nm = null;
        if (attr2 is XmlElementAttribute xel) {
          nm = xel.ElementName;
          if (attr == TriState.Unspecified) attr = TriState.No;
        }
        else if (attr2 is XmlArrayAttribute xar) {
          nm = xar.ElementName;
          if (attr == TriState.Unspecified) attr = TriState.No;
        }
        else {
          nm = ((XmlAttributeAttribute)attr2).AttributeName;
          if (attr == TriState.Unspecified) attr = TriState.Yes;
        }
        if (!STR.IsEmptyOrNull(nm)) {
          this.xname = nm;
        }
      }
      // An explicit xname from the caller overrides both the default name and the attribute's
      // name.
      if (xname != null) {
        this.xname = xname;
      }
      bool useStr = false;
      bool defAttr = false;
      ptype = (pi != null ? pi.PropertyType : fi.FieldType);
      TypeConverterAttribute tcv = TYPE.GetAttribute<TypeConverterAttribute>(mi);
      // tcvt is still null at this point, so Converter yields pd's converter or the base one. If
      // the member has no converter attribute or no converter results, the member's type decides
      // the strategy.
      if (
          (tcv == null || STR.IsEmptyOrNull(tcv.ConverterTypeName)
            || (tcvt = Converter) == null
          )
      ) {
        ptype = (pi != null ? pi.PropertyType : fi.FieldType);
        // Strings and booleans are treated as text and default to attribute form. For example, a
        // plain string property ends with isString, useToString and isAttr set.
        if (ptype == typeof(string)) {
          flags[isString] = true;
          useStr = true;
        }
        else if (ptype == typeof(bool)) {
          flags[isBoolean] = true;
          defAttr = true;
        }
        else if (
          (tcv = TYPE.GetAttribute<TypeConverterAttribute>(ptype)) == null || STR.IsEmptyOrNull(tcv.ConverterTypeName) 
          || (tcvt=Converter) == null 
        ) {          
          // A converter attribute on the property type itself is checked the same way as the
          // member's. Failing that, enums get a FireEnum converter, while IXmlSerializable, IList
          // and IListSource types get no text strategy and are left to the nested
          // XmlPropsAttribute path.
          if (typeof(Enum).IsAssignableFrom(ptype)) tcvt = new FireEnum(ptype);
          else if (!typeof(IXmlSerializable).IsAssignableFrom(ptype) && !typeof(IList).IsAssignableFrom(ptype) && !typeof(IListSource).IsAssignableFrom(ptype)) {
            // Order of preference: a public constructor from string, then a declared static Parse
            // returning the property type paired with a declared format-taking ToString returning
            // string, then a static Parse taking a type and the text.
            strctor = ptype.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, TYPE.StringArg, null);
            if (strctor != null)
              useStr = true;
            else {
              parsemtd = ptype.GetMethod("Parse", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, TYPE.StringAndFmtArg, null);
              if (parsemtd != null && parsemtd.ReturnType == ptype) {
                tosmtd = ptype.GetMethod("ToString", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, TYPE.FmtArg, null);
                if (tosmtd != null && tosmtd.ReturnType == typeof(string)) {
                  flags[useToString2] = true;
                  defAttr = true;
                }
              }
              // Without the matching ToString the first Parse is dropped, so reading never uses a
              // Parse whose output cannot be written back.
              if (!defAttr) {
                parsemtd = null;
                parsemtd2 = ptype.GetMethod("Parse", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, null, TYPE.TypeAndStringArgs, null);
                if (parsemtd2 != null)
                  useStr = true;
              }
            }
          }
        }
      }
      if (useStr) {
        flags[useToString] = true;
        defAttr = true;
      }
      // Text-like types become attributes unless the caller, or an XmlElement or XmlArray
      // attribute, chose element form.
      if (defAttr && attr == TriState.Unspecified) attr = TriState.Yes;
      if (attr == TriState.Yes) flags[isAttr] = true;
    }

    /// <summary>
    /// Writes only the content, inside the attribute or element that WriteValue has already opened.
    /// A null value writes nothing and leaves that attribute or element empty.
    /// </summary>
    protected override void Write(XmlWriter wr, object obj) {
      var val = GetValue(obj);
      if (val == null) return;
      if (tcvt != null) {
        ctxInstance = obj;
        // Uses invariant converter text in attribute form, when the converter exposes no
        // sub-properties, or when it can rebuild the value from them; otherwise the code falls
        // through to the flag-driven output.
        if (flags[isAttr] || !tcvt.GetPropertiesSupported(this) || tcvt.GetCreateInstanceSupported(this)) {
          wr.WriteString(tcvt.ConvertToInvariantString(this, val));
          ctxInstance = null;
          return;
        }
        ctxInstance = null;
      }
      else if ((!flags[isAttr]) && (flags.Data & (useToString | useToString2)) != 0) {
        // In element form, a text-typed value first writes its own XML-described properties inside
        // the element, then its text; ReadValue's attribute branch reads the attribute part back.
        foreach (XmlPropDesc pd in XmlPropsAttribute.GetAttrs(val.GetType()))
          if (pd.ShouldSerializeValue(val))
            pd.WriteValue(wr, val);
      }
      if (flags[isBoolean]) {
        // Booleans are written as yes or no; ReadValue also accepts true and false.
        wr.WriteString((bool)val ? "yes" : "no");
      }
      else if (flags[useToString]) {
        wr.WriteString(val.ToString());
      }
      else if (flags[useToString2]) {
        // Uses the invariant culture, matching the Parse call made with the invariant culture on
        // read.
        wr.WriteString(tosmtd.Invoke(val, new object[] { CultureInfo.InvariantCulture }).ToString());
      }
      else
        XmlPropsAttribute.Write(wr, val);
    }
    /// <summary>
    /// The reader sits either on an attribute node, where the text comes from Value, or on an
    /// element's start tag, where ReadElementContentAsString consumes the element.
    /// </summary>
    public override void ReadValue(XmlReader rd, object obj, Func<Exception,bool> err) {
      bool atNodeStart = rd.NodeType == XmlNodeType.Element;
      if (tcvt != null) {
        ctxInstance = obj;
        if (!atNodeStart || !tcvt.GetPropertiesSupported(this) || tcvt.GetCreateInstanceSupported(this)) {
          String val = atNodeStart ? rd.ReadElementContentAsString() : rd.Value;
          this.SetValue(obj, tcvt.ConvertFromInvariantString(this, val));        
          ctxInstance = null;
          return;
        }
        ctxInstance = null;
      }
      else if ((flags.Data & (isString + isBoolean)) != 0) {
        string val = atNodeStart ? rd.ReadElementContentAsString() : rd.Value;
        if (flags[isString])
          SetValue(obj, val);
        else {
          // Text other than these four words leaves the property unchanged.
          if (STR.EqualsOIC(val, "yes") || STR.EqualsOIC(val, "true"))
            SetValue(obj, true);
          else if (STR.EqualsOIC(val, "no") || STR.EqualsOIC(val, "false"))
            SetValue(obj, false);
        }
        return;
      }
      else if ((flags.Data & (useToString + useToString2)) != 0) {
        string val;
        // An element with attributes is buffered with ReadOuterXml and parsed twice. The first
        // pass reads its text to build the value, and the second applies each attribute to that
        // new value through its type's XML descriptors. xmlns is skipped, and an unknown attribute
        // or a failure while reading one is rethrown as InvalidOperationException naming it.
        if (atNodeStart && rd.HasAttributes) {
          var str2 = rd.ReadOuterXml();
          object notimpl;
          using (XmlReader drd2 = XmlReader.Create(new StringReader(str2))) {
            drd2.ReadStartElement();
            val = drd2.Value;
            // Construction order: string constructor, then Parse with the invariant culture, then
            // Parse with the type and the text, and otherwise the raw string.
            SetValue(obj, notimpl = strctor != null ? strctor.Invoke(new object[] { val }) : parsemtd != null ? parsemtd.Invoke(null, new object[] { val, CultureInfo.InvariantCulture }) : parsemtd2 != null ? parsemtd2.Invoke(null, new object[] { ptype, val }) : val);
          }
          using (XmlReader drd1 = XmlReader.Create(new StringReader(str2))) {
            drd1.Read();
            var attrsDict = XmlPropsAttribute.GetAttrsDict(notimpl.GetType());
            while (drd1.MoveToNextAttribute()) {
              string nm = drd1.LocalName;
              if (nm=="xmlns") continue;
              XmlPropDesc prop;
              try {
                prop = attrsDict[nm];
              } catch (Exception exc) {
                throw new InvalidOperationException("Unknown attribute '" + nm + "'", exc);
              }

              try {
                prop.ReadValue(drd1, notimpl, err);
              } catch (Exception exc) {
                throw new InvalidOperationException("Error reading attribute '" + nm + "'", exc);
              }
            }
          }
        } else {
          val = atNodeStart ? rd.ReadElementContentAsString() : rd.Value;
          SetValue(obj, strctor != null ? strctor.Invoke(new object[] { val }) : parsemtd != null ? parsemtd.Invoke(null, new object[] { val, CultureInfo.InvariantCulture }) : parsemtd2 != null ? parsemtd2.Invoke(null, new object[] { ptype, val }) : val);
        }
        return;
      }
      // For a nested object, an existing value is filled in place; a null one is created with
      // TYPE.New, filled, and only then assigned.
      object cur = GetValue(obj);
      bool nw = cur == null;
      if (nw) cur = TYPE.New(ptype);
      XmlPropsAttribute.Read(rd, cur, err);
      if (nw) this.SetValue(obj, cur);
    }

    /// <summary>
    /// Prefers the converter chosen at construction, then the property's component-model converter,
    /// then the base converter for fields.
    /// </summary>
    public override TypeConverter Converter => tcvt == null ? pd == null ? base.Converter : pd.Converter : tcvt;

    public override bool CanResetValue(object component) => pd != null && pd.CanResetValue(component);

    public override Type ComponentType => pd != null ? pd.ComponentType : ctype;

    /// <summary>
    /// Fields have no pd, so reads and writes go straight through FieldInfo.
    /// </summary>
    public override object GetValue(object component) => pd == null ? fi.GetValue(component) : pd.GetValue(component);

    /// <summary>
    /// Fields are always reported as writable.
    /// </summary>
    public override bool IsReadOnly => pd != null && pd.IsReadOnly;

    public override Type PropertyType => pd != null ? pd.PropertyType : ptype;

    public override void ResetValue(object component) {
      if (pd != null) pd.ResetValue(component);
    }

    public override void SetValue(object component, object value) {
      if (pd != null)
        pd.SetValue(component, value);
      else
        fi.SetValue(component, value);
    }
    /// <summary>
    /// Context passed to converter calls; it offers no services or container and never vetoes a
    /// change.
    /// </summary>
    PropertyDescriptor ITypeDescriptorContext.PropertyDescriptor { get { return pd; } }

    object ITypeDescriptorContext.Instance { get { return ctxInstance; } }
    object IServiceProvider.GetService(Type serviceType) { return null; }

    IContainer ITypeDescriptorContext.Container { get { return null; } }
    bool ITypeDescriptorContext.OnComponentChanging() { return true; }

    void ITypeDescriptorContext.OnComponentChanged() { }
  }
}
