/*
 * Declares shared enums and small interfaces: among them, the property-descriptor contract that
 * XmlLines calls when reading and writing XML, and the dirty-flag contract behind settings saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml;
using Win32Exception = System.ComponentModel.Win32Exception;
using InvalidOperationException = System.InvalidOperationException;

namespace Solvario
{
    /// <summary>
    /// Stored as a byte; every member carries a Display attribute with two labels and one more
    /// string.
    /// </summary>
    [TypeConverter(typeof(FireEnum))]
    public enum ClickMode : byte
    {
        [Display("Disable", "Vypnout", XX="no")]
        None,
        [Display("Single Click", "Kliknutí", XX="single")]
        Single,
        [Display("Double Click", "Dvojklik", XX="double")]
        Double,
        [Display("Any Click", "Obojí", XX="any")]
        Any,
        [Display("Hybrid", "Hybridní", XX="ex")]
        Hybrid,
    }

    public interface ILongNamed : INamed
    {
        string GetLongName();
    }

    public interface IMassUpdate
    {
        bool Update { set; }
    }

    /// <summary>
    /// XmlLines calls ShouldSerializeValue before each WriteValue, and passes a null err to
    /// ReadValue.
    /// </summary>
    public interface IXmlPropDesc
    {
        void WriteValue(XmlWriter wr, object obj);
        void ReadValue(XmlReader rd, object obj, Func<Exception, bool> err);
        bool ShouldSerializeValue(object obj);
        bool IsXmlAttribute { get; }
        string XmlName { get; }
    }

    public interface IXmlOptional
    {
        bool IsDefault { get; }
        /// <summary>
        /// Returns TriState, so a property's default status can also be reported as Unspecified.
        /// </summary>
        TriState IsPropDefault(string name);
    }

    public interface IDirtyFlag
    {
        bool IsDirty { get; set; }
    }

    public interface IDebugLog
    {
        void Print(object who, int kind, StringWrapper fmt, params object[] args);
    }

    public interface IUserCreated
    {
        void OnCreated(object sender);
    }

    #region KIND Declarations
    public enum ListBindMode
    {
        Unbound,
        UpdateSelf,
        UpdateOther,
        Bidirectional,
    }

    public enum ObjEdKind
    {
        Auto,
        Grid,
        List,
        GridAndList,
    }
    #endregion KIND Declarations
}
