/*
 * Defines attributes that attach metadata to properties: localized display names and help text,
 * default values, and grid layout options. Display names and descriptions switch to Czech text
 * when Lang.cz is set and a Czech string exists, and otherwise fall back to English. Default
 * values can come from a plain object, a color, a type converter applied to a string, or a static
 * property or field found by reflection. NoValue is the marker default for a property that has no
 * real default.
 */
using System;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

namespace Solvario {
    /// <summary>
    /// DefaultAttribute.None holds one shared instance of this class, so the default can be told
    /// apart from null. ToString gives "none" while Lang.Serializing is set, and otherwise a
    /// placeholder in Czech or English depending on Lang.cz.
    /// </summary>
    public class NoValue {
        public override string ToString()
        => Lang.Serializing ? "none" : Lang.cz ? "(žádná)" : "(none)";
    }

    [AttributeUsage(AttributeTargets.All)]
    public class FormatAttribute : Attribute {
        string format;
        public FormatAttribute(string format) {
            this.format = format;
        } // ctor
        public string Format {
            get { return format;  }
            set { format = value; }
        } // Format
    } // class FormatAttribute

    [AttributeUsage(AttributeTargets.All)]
    public class DisplayAttribute:DisplayNameAttribute {
        string cz;
        string xx;
        string alt;
        string czNew;
        string enNew;
        string czWord;
        string czWhat;
        string enWord;
        string czItem;
        string enItem;
        string group;
        string czGroup;
        string enGroup;

        // constructors
        public DisplayAttribute()
        {    } // ctor

        public DisplayAttribute(string name)
        : base(name)
        {    } // ctor

        public DisplayAttribute(string en, string cz)
        : base(en) {
            this.cz = cz;
        } // ctor

        public DisplayAttribute(string en, string cz, string xx)
        : base(en) {
            this.cz = cz;
            this.xx = xx;
        } // ctor

        public DisplayAttribute(string en, string cz, string xx, string alt)
        : base(en) {
            this.cz  = cz;
            this.xx  = xx;
            this.alt = alt;
        } // ctor

        // properties
        public string EN {
            get          => base.DisplayName;
            set { DisplayNameValue = value; }
        } // EN

        public string CZ {
            get { return cz; }
            set { cz       = value; }
        } // CZ

        public string XX {
            // When xx is null, the value is built from the English name with STR.ToLower and
            // TextLower.First, then cached in xx. A null or empty English name leaves xx null, and
            // it is tried again on the next read.
            get {
                if(xx == null) {
                    string name = base.DisplayName;
                    if(name != null && name.Length > 0)
                        xx = STR.ToLower(name, TextLower.First);
                }
                return xx;
            }
            set { xx  = value; }
        } // XX

        /// <summary>
        /// Czech wins only when Lang.cz is true and cz is non-empty. For example, Display("Width",
        /// "Šířka") shows "Šířka" under Czech and "Width" otherwise.
        /// </summary>
        public override
        string DisplayName
        => (Lang.cz && !STR.IsEmptyOrNull(cz)) ? cz : base.DisplayName;

        public string Alt {
            get { return alt; }
            set { alt = value; }
        } // Alt

        /// <summary>
        /// This checks the field, not the XX getter. It becomes true once XX is assigned, or once
        /// XX has been read while the English name is non-empty, because that read caches the
        /// derived value.
        /// </summary>
        public bool HasXml {
            get { return xx != null; }
        }

        // Word functions       
        public string CzNew {
            get => czNew;
            set => czNew = value;
        }

        public string EnNew {
            get => enNew;
            set => enNew = value;
        }

        public string CzWord {
            get => czWord;
            set => czWord = value;
        }

        public string CzWhat {
            // An unset czWhat falls back to czWord, so setting only CzWord fills both.
            get => czWhat ?? czWord;
            set => czWhat = value;
        }

        public string EnWord {
            get => enWord;
            set => enWord = value;
        }

        public string CzItem {
            get => czItem;
            set => czItem = value;
        }

        public string EnItem {
            get => enItem;
            set => enItem = value;
        }

        public string Group {
            get => group;
            set => group = value;
        }

        public string CzGroup {
            // Fallback chain is czGroup, then enGroup, then group. With only Group = "Layout" set,
            // EnGroup and CzGroup both return "Layout".
            get => czGroup ?? EnGroup;
            set => czGroup = value;
        }

        public string EnGroup {
            get => enGroup ?? group;
            set => enGroup = value;
        }

    } // class DisplayAttribute

    [AttributeUsage(AttributeTargets.All)]
    public class HelpAttribute : DescriptionAttribute {
        string cz;
        
        // constructors
        public HelpAttribute()
        {    } // ctor

        public HelpAttribute(string description)
        :base(description)
        {    } // ctor

        public HelpAttribute(string en, string cz)
        : base(en) {
            this.cz = cz;
        } // ctor
               
        public string CZ {
            get        => cz;
            set { cz = value; }
        } // CZ

        public string EN {
            get              => DescriptionValue;
            set { DescriptionValue = value; }
        } // EN

        public override
        string Description
        => (Lang.cz && !STR.IsEmptyOrNull(cz)) ? cz : DescriptionValue;
        
    } // class HelpAttribute

    [AttributeUsage(AttributeTargets.All)]
    public class DefaultAttribute : DefaultValueAttribute {
        /// <summary>
        /// The parameterless constructor uses this shared marker, so a bare [Default] still has a
        /// non-null default value.
        /// </summary>
        static public readonly object None = new NoValue();
        public DefaultAttribute()
        : base(None) { }

        public DefaultAttribute(object value)
        : base(value) { }

        public DefaultAttribute(Type type, string value)
        : base(type, value) { }

        /// <summary>
        /// Passing null as string selects the string overload, so the value starts as null. The
        /// converter type is instantiated through TYPE.New and parses the text with the invariant
        /// culture. Any exception is swallowed, which leaves the default null.
        /// </summary>
        public DefaultAttribute(string value, Type converter)
        : base(null as string) {
            try {
                TypeConverter tc = TYPE.New(converter) as TypeConverter;
                SetValue(tc.ConvertFromInvariantString(value));
            } catch { }
        } // ctor

    } // DefaultAttribute

    [AttributeUsage(AttributeTargets.All)]
    public class DefaultColorAttribute : DefaultAttribute {
        /// <summary>
        /// With no arguments the default color is Color.Transparent.
        /// </summary>
        public DefaultColorAttribute()
        : base(Color.Transparent) { }
        public DefaultColorAttribute(KnownColor color)
        : base(Color.FromKnownColor(color)) { }
        public DefaultColorAttribute(string name)
        : base(Color.FromName(name)) { }
        public DefaultColorAttribute(int argb)
        : base(Color.FromArgb(argb)) { }

        public DefaultColorAttribute(int r, int g, int b)
        : base(Color.FromArgb(r, g, b)) { }

        public DefaultColorAttribute(int a, int r, int g, int b)
        : base(Color.FromArgb(a, r, g, b)) { }
    } // class DefaultColorAttribute

    [AttributeUsage(AttributeTargets.All)]
    public class DefaultFromAttribute : DefaultAttribute {
        /// <summary>
        /// The base constructor first sets the value to DefaultAttribute.None. A static property
        /// (public or not) is tried first, then a static field with that name. The value is read
        /// once, when the attribute is constructed.
        /// </summary>
        public DefaultFromAttribute(Type cls, string name) {
            PropertyInfo pi = cls.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if(pi != null) SetValue(pi.GetValue(null, null));
            else {
                FieldInfo fi = cls.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                SetValue(fi.GetValue(null));                
            }
        }
    } // class DefaultFromAttribute

    [AttributeUsage(AttributeTargets.All)]
    public class GridAttribute : Attribute {
        /// <summary>
        /// Bit set holding the boolean options below, one bit per constant.
        /// </summary>
        Flags32 flags;

        const uint fNoOdd      = 0x00000100;
        const uint fExtra      = 0x00000200;
        const uint fAsLabel    = 0x00000400;
        const uint fLabel      = 0x00000800;
        const uint fValue      = 0x00001000;
        const uint fEmpty      = 0x00002000;
        const uint fHeader     = 0x00004000;
        const uint fAdvanced   = 0x00008000;
        const uint fBasicOnly  = 0x00010000;

        /// <summary>
        /// Odd is stored inverted as fNoOdd, so a fresh attribute with no bits set reports Odd as
        /// true.
        /// </summary>
        public bool Odd {
            get => !flags[fNoOdd];
            set => flags[fNoOdd] = !value;
        }

        public bool Ex {
            get => flags[fExtra];
            set => flags[fExtra] = value;
        }

        public bool AsLabel {
            get => flags[fAsLabel];
            set => flags[fAsLabel] = value;
        }

        public bool LabelOnly{
            get => flags[fLabel];
            set => flags[fLabel] = value;
        }

        public bool ValueOnly {
            get => flags[fValue];
            set => flags[fValue] = value;
        }

        public bool Empty {
            get => flags[fEmpty];
            set => flags[fEmpty] = value;
        }

        public bool Header {
            get => flags[fHeader];
            set => flags[fHeader] = value;
        }

        public bool Advanced {
            get => flags[fAdvanced];
            set => flags[fAdvanced] = value;
        }

        public bool BasicOnly {
            get => flags[fBasicOnly];
            set => flags[fBasicOnly] = value;
        }

        string refresh;
        string[] fresh;
        public static readonly string[] Repaint = new string[0];
        public static readonly string[] AllNew = new string[0];
        /// <summary>
        /// Setting Refresh clears the cached array, so RefreshArray parses the new text on its next
        /// read.
        /// </summary>
        public string Refresh {
            get => refresh;
            set { refresh = value; fresh = null; }
        }
        public string[] RefreshArray {
            get {
                // A single "*" yields the Repaint array and a single "!" yields AllNew. Both are
                // empty, so callers must compare them by reference. Any other text goes through
                // STR.SplitList. A null or empty string leaves the result null. The parsed array
                // is cached until Refresh is set again.
                if(fresh == null && refresh != null && refresh.Length > 0) {
                    if(refresh.Length == 1) switch(refresh[0]) {
                        case '*': return fresh = Repaint;
                        case '!': return fresh = AllNew;
                    }
                    fresh = STR.SplitList(refresh);
                }
                return fresh;
            }
        }

        string text;
        public string Text { get => text; set => text = value; }
        /// <summary>
        /// Shared presets. Setting a property on one of them changes it for every place that uses
        /// that instance.
        /// </summary>
        public static readonly GridAttribute EXTRA = new GridAttribute() { Ex = true };
        public static readonly GridAttribute EMPTY = new GridAttribute() { Empty = true };
        public static readonly GridAttribute HEADER = new GridAttribute() { Header = true };

        public GridAttribute() {}
    }
}
