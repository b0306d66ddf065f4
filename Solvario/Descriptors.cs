/*
 * Declares two contracts: reacting to language changes, and describing what an editable item
 * allows, such as text editing, deletion, moving up or down, and adding siblings or inner items.
 */
using System;
using System.Xml.Serialization;

namespace Solvario
{
    public interface ILangAware
    {
        void OnLangChanged(object sender, EventArgs e);
        bool LangRecursiveNotify { get; }
    }

    public interface IDescriptor
    {
        bool IsReadOnly { get; }
        bool SupportsTextValue { get; }
        string TextValue { get; set; }
        bool CanDelete { get; }
        void Delete();
        bool IsMovable { get; }
        bool CanMove(bool up);
        void Move(bool up);
        object Parent { get; }
        bool CanAddSibling { get; }
        bool CanAddInner { get; }
    }
}
