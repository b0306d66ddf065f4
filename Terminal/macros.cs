/*
 * Holds the user-defined command macros that the terminal turns into buttons, each a named list of
 * text lines with a tooltip and two flags. Template marks a macro to be edited in the line before
 * sending, and Split starts a new toolbar row. Properties raise change notifications only when a
 * value really changes, while the constructors set fields directly and raise none.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using Solvario;

namespace Level
{
    /// <summary>
    /// Reports itself as default while empty and leaves every property unspecified.
    /// </summary>
    internal class Macros : FireList<Macro>.Hooking, IXmlOptional
    {
        bool IXmlOptional.IsDefault { get { return Count == 0; } }
        TriState IXmlOptional.IsPropDefault(string name) { return TriState.Unspecified; }
        /// <summary>
        /// Builds the macro, appends it, and returns it so the caller can set further properties.
        /// </summary>
        public Macro Add(string name, string lines)
        {
            Macro macro = new Macro(name, lines);
            Add(macro);
            return macro;
        }
        public Macro Add(string name, string tip, string lines)
        {
            Macro macro = new Macro(name, tip, lines);
            Add(macro);
            return macro;
        }
    }

    /// <summary>
    /// The lines come from the XmlLines base, which the terminal enumerates to send or edit them.
    /// </summary>
    [XmlRoot("macro")] internal class Macro : XmlLines, INamed, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event System.EventHandler NameChanged;
        /// <summary>
        /// Copying the handler to a local keeps a concurrent unsubscribe from nulling it between
        /// the check and the call.
        /// </summary>
        protected virtual void     OnPropertyChanged(string prop) { PropertyChangedEventHandler handler = PropertyChanged; if (handler != null) InvokeUtils.SafeInvoke(handler, this, new PropertyChangedEventArgs(prop)); }

        protected string name = "";
        protected string tip  = "";
        [XmlA("name")]
        public string Name { get { return name; } set {
            // Null becomes "" so Name is never null, and setting an equal value raises no events.
            if(value == null) value = "";
            if(name == value) return;
            name = value;
            // NameChanged is raised along with PropertyChanged, only when the name changes.
            OnPropertyChanged("Name"); NameChanged?.Invoke(this, System.EventArgs.Empty);
        }}
        [XmlA("tip"), Default("")]
        public string ToolTip { get { return tip; } set {
            if(value == null) value = "";
            if(tip == value) return;
            tip = value;
            OnPropertyChanged("ToolTip");
        }}
        protected bool tmp   = false;
        [XmlA("template"), Default(false), TypeConverter(typeof(BoolYesNoConverter))]
        public bool Template { get { return tmp; } set {
            if(tmp == value) return;
            tmp = value;
            OnPropertyChanged("Template");
        }}
        protected bool split = false;
        [XmlA("split"), Default(false), TypeConverter(typeof(BoolYesNoConverter))]
        public bool Split { get { return split; } set {
            if(split == value) return;
            split = value;
            OnPropertyChanged("Split");
        }}

        /// <summary>
        /// Constructors write the fields directly, so no change events fire during construction.
        /// </summary>
        public Macro()                                : base(       ) { }
        public Macro(string name)                     : base(       ) { this.name = name; }
        public Macro(string name, string lines)       : base(lines  ) { this.name = name; }
        public Macro(string name, string tip, string lines) : base(lines)
        {
            this.name = name;
            this.tip  = tip;
        }
    }
}
