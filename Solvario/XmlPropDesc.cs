/*
 * Serves as the base for descriptors that write and read one property as either an XML attribute
 * or a child element named XmlName. The XML name defaults to the property name lowered by
 * STR.ToLower, using XmlPropsAttribute's default mode unless a mode is given. Subclasses supply
 * Write and ReadValue, and WriteValue wraps Write in the matching start and end calls.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

using Solvario;
namespace Solvario {
  public abstract class XmlPropDesc : PropertyDescriptor, IXmlPropDesc {
    protected string xname;
    /// <summary>
    /// Bit flags: isAttr selects attribute output, and subclasses add higher bits.
    /// </summary>
    protected BitVector32 flags;
    protected const int isAttr = 1;

    protected XmlPropDesc(string name) : base(name, null) {
      this.xname = STR.ToLower(name, XmlPropsAttribute.DefaultLowerMode);
    }
    protected XmlPropDesc(string name, string xname) : base(name, null) {
      this.xname = xname == null ? STR.ToLower(name, XmlPropsAttribute.DefaultLowerMode) : xname;
    }
    protected XmlPropDesc(string name, string xname, TextLower lower) : base(name, null) {
      this.xname = xname == null ? STR.ToLower(name, lower) : xname;
    }

    public static readonly XmlPropDesc[] EmptyDescArray = new XmlPropDesc[0];
    public string XmlName { get { return xname; } }
    public bool IsXmlAttribute { get { return flags[isAttr]; } }
    /// <summary>
    /// A value that reports itself default is skipped, and then the owning component can veto the
    /// property; any IsPropDefault answer other than No still means write.
    /// </summary>
    public override bool ShouldSerializeValue(object component) {
      object val = GetValue(component);
      IXmlOptional opt = val as IXmlOptional;
      if (opt != null && opt.IsDefault) return false;
      opt = component as IXmlOptional;
      return opt == null || opt.IsPropDefault(Name) != TriState.No;
    }
    protected abstract void Write(XmlWriter wr, Object obj);
    public abstract void ReadValue(XmlReader rd, Object obj, Func<Exception,bool> err);
    
    public void WriteValue(XmlWriter wr, Object obj) {
      if (IsXmlAttribute) {
        wr.WriteStartAttribute(XmlName);
        Write(wr, obj);
        wr.WriteEndAttribute();
      } else {
        wr.WriteStartElement(XmlName);
        Write(wr, obj);
        wr.WriteEndElement();
      }
    }
  }
}
