/*
 * Declares validation contracts, in which objects validate themselves into a log that records
 * errors by object and property name, plus obsolete delegate types.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using TC = System.ComponentModel.TypeConverter;
using TD = System.ComponentModel.TypeDescriptor;
using System.Security;

namespace Solvario
{
    /// <summary>
    /// These have the same shapes as System.Action and its generic forms.
    /// </summary>
    [Obsolete]
    public delegate void Procedure();
    [Obsolete]
    public delegate void Procedure<A>(A a);
    [Obsolete]
    public delegate void Procedure<A,B>(A a, B b);
    [Obsolete]
    public delegate void Procedure<A,B,C>(A a, B b, C c);

    public interface IValidating
    {
        void Validate(IValidationLog log);
    }

    public interface IValidationLog
    {
        void Remove(IValidating obj);
        void Validate(IValidating obj);
        void AddValidationError(object obj, string prop, string msg);
    }
}
