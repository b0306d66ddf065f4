/*
 * Declares yes/no and tri-state enums with display text, both stored as signed bytes.
 */
using System;
using System.Xml.Serialization;
using Win32Exception = System.ComponentModel.Win32Exception;
using InvalidOperationException = System.InvalidOperationException;

namespace Solvario
{
    [System.ComponentModel.TypeConverter(typeof(EnumYesNoConverter))]
    public enum YesNo : sbyte
    {
        [Display("No", "Ne", "no")]
        No = 0,
        [Display("Yes", "Ano", "yes")]
        Yes = 1,
    }

    /// <summary>
    /// No and Yes share YesNo's values, so casting between the two keeps them; Unspecified is −1,
    /// which needs the signed type.
    /// </summary>
    public enum TriState : sbyte
    {
        [Display("No", "Ne", "no")]
        No = 0,
        [Display("Yes", "Ano", "yes")]
        Yes = 1,
        [Display("Unspecified", "Nevybráno", "unspec", Alt="unspecified|un|uns|unk|unknown")]
        Unspecified = -1,
    }
}
