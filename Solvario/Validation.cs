using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Solvario
{
    #region Validation.cs 

    /// <summary>
    /// <see cref="IValidationLog"/> utility methods.
    /// </summary>
    public static class ValidationLogUtil
    {
        public static void AddValidationError(this IValidationLog log, object obj, string prop, string msg,
            params object[] args)
        {
            // msg is a composite format string, so braces in literal text must be doubled.
            log.AddValidationError(obj, prop, String.Format(msg, args));
        }
    }

    /// <summary>
    /// Contains information about a validation error.
    /// </summary>
    public struct ValidationLogEntry : INamed
    {
        object obj;
        string prop;
        string msg;
        public ValidationLogEntry(object obj, string prop, string msg)
        {
            this.obj = obj;
            this.prop = prop;
            this.msg = msg;
        }

        /// <summary>
        /// The invalid object.
        /// </summary>
        [Browsable(false)]
        public object Obj // leave it public - useful for external heuristics
        {
            get { return obj; }
        }

        /// <summary>
        /// Name of the invalid property.
        /// </summary>
        [Browsable(false)]
        public string Prop
        {
            get { return prop; }
        }

        /// <summary>
        /// Name of the node.
        /// </summary>
        public string Name
        {
            get
            {
                if (obj == null)
                    return "null";
                INamed n = obj as INamed;
                ILongNamed ln = n as ILongNamed;
                // Uses the same naming order as GetLongName. A property path, if present, is
                // appended with display names, and whitespace is then removed from the result.
                string result = ln != null ? ln.GetLongName() : n != null ? n.Name : obj.ToString();
                if (prop != null && prop.Length > 0)
                    result += '.' + obj.GetDisplayName(prop);
                return result.RemoveWhite();
            }
            set { throw new NotSupportedException(); }
        }

        event EventHandler INamed.NameChanged { add { } remove { } }

        /// <summary>
        /// Validation error bodytext.
        /// </summary>
        [DisplayName("Description")]
        public string Msg
        {
            get { return msg; }
        }
    }

    /// <summary>
    /// List of field validation errors.
    /// </summary>
    [XmlProps("")]
    [Props("")]
    public class ValidationLog : MorphList<ValidationLogEntry>, IValidationLog
    {

        /// <summary>
        /// Add new validation error to list.
        /// </summary>
        /// <param name="prop">Full name of invalid property starting from it's direct parent.</param>
        /// <param name="msg">Error message for user.</param>
        public void AddValidationError(object obj, string prop, string msg)
        {
            // Inserts the new entry right after the last existing entry for the same object, so
            // each object's errors stay grouped. If the object has no entries yet, the entry is
            // appended at the end.
            ValidationLogEntry[] a = list.items;
            int cnt = list.Count, i = cnt - 1;
            for (int n = 0; n < cnt; n++)
                if (a[n].Obj == obj)
                    i = n;
            Insert(++i, new ValidationLogEntry(obj, prop, msg));
        }

        public void Remove(IValidating obj)
        {
            // Events are suspended so that listeners see one change instead of one per removed
            // entry.
            SuspendEvents();
            try
            {
                ValidationLogEntry[] items = list.items; int length = list.Count;
                for (int i = 0; i < length; )
                    if (items[i].Obj != obj)
                        i++;
                    else
                    {
                        // The index is not advanced after a removal, because the next item shifts
                        // into slot i. The array and count are reloaded since removal may change
                        // them.
                        RemoveItem(i);
                        items = list.items; length = list.Count;
                    }
            }
            finally { ResumeEvents(); }
        }

        /// <summary>
        /// Removes old errors applied to <paramref name="obj"/> and validates it again.
        /// </summary>
        public void Validate(IValidating obj)
        {
            SuspendEvents();
            // Old errors must be removed before validation runs again, otherwise entries would be
            // duplicated. Suspending events means the remove and re-add are seen as a single
            // change.
            try { Remove(obj); obj.Validate(this); }
            finally { ResumeEvents(); }
        }

    }

    /// <summary>
    /// Type that could check itself and return list of errors.
    /// </summary>
    public abstract class Validating : Notifying, IValidating
    {
        /// <summary>
        /// Inherited classes should override this method to perform validation. Never call it yourself.
        /// </summary>
        public abstract void Validate(IValidationLog args);
    }
    #endregion
}
