/*
 * Defines a counter monitor. It watches one of up to eight hardware counter inputs and holds a
 * modulo and a remainder value, plus a program to run as its action. The source lives in a
 * CounterRef, which can hold a resolved input, a stored name or only a counter number. Counter,
 * SourceName and Source are three views of that one reference. Read and Write move the monitor to
 * and from a binary stream and store the counter zero-based. The nested Converter maps counter
 * numbers to input names for the property grid.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;
using Solvario;
using Disp = Solvario.DisplayAttribute;
using Def = Solvario.DefaultAttribute;
using Xml = Solvario.XmlA;

namespace Level {
    public partial class C7 {

    [Disp("Counter Monitor", "Monitor čítače")]
    public class CntMon : Monitor {
        /// <summary>
        /// Source counter reference; its off field holds the zero-based counter number, or -1 for
        /// none.
        /// </summary>
        protected CounterRef src;
        protected Ref<Program> act;
        /// <summary>
        /// Modulo and remainder; both setters go through Set with the property name.
        /// </summary>
        protected ushort mod;
        protected ushort val;

        protected override string acronym => "cmon";

        public CntMon() {
            src = new CounterRef(this,"Source");
            act = new Ref<Program>(this,"Action");
        }
        /// <summary>
        /// Hidden from the grid and from XML; the reference is saved through SourceName instead.
        /// </summary>
        [XmlNo, Def(null), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public HwIn Source {
            get => src;
            set => src.Set(value);
        }
        [Xml("src"), Def(""), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SourceName {
            get => src.Name;
            set => src.Name = value;
        }
        /// <summary>
        /// Grid view of the same reference as a 1-based counter number, with 0 meaning none.
        /// </summary>
        [Disp("Source (Counter/Input)", "Zdroj (čítač/vstup)"), XmlNo, TypeConverter(typeof(Converter)), Sms(".source")]
        public int Counter {
            get => src.Counter;
            set => src.Counter = value;
        }
        [Disp("Modulo (Divider/Period)", "Modulo (dělitel/perioda)"), Xml("mod"), Sms(".modulo")]
        public ushort Modulo {
            get => mod;
            set => Set("Modulo", ref mod, value);
        }
        [Disp("Value (Remainder)", "Hodnota (zbytek)"), Xml("val"), Grid(Odd=false), Sms(".value")]
        public ushort Value {
            get => val;
            set => Set("Value", ref val, value);
        }
        [Disp("Action", "Akce"), XmlNo, Grid(Odd = false), Def(null), Sms(".action")]
        public Program Action {
            get => act;
            set => act.Set(value);
        }
        [Xml("act"), Def(""), Browsable(false)]
        public string ActionName {
            get => act.Name;
            set => act.Name = value;
        }
        /// <summary>
        /// Reads the 8-byte name, skips two bytes, then reads the counter byte, the modulo and
        /// value words and the action reference.
        /// </summary>
        public override void Read(Stream s) {
            Name = s.str(8);
            s.b();
            s.b();
            // The stream holds the counter zero-based, so a stored 2 becomes counter 3; if the
            // byte reads as 255 the result is 256, which is above 8, so the setter clears the
            // source.
            src.Counter = s.b() + 1;
            mod = s.w();
            val = s.w();
            act.Read(s);
        }
        public override void Write(Stream s) {
            // Writes the object tag, the name in 9 bytes and a running index read from
            // root.wrctx.cntmon and then advanced, so monitors are numbered in write order.
            s.b(OID.CNTMON).str(name, 9).b(root.wrctx.cntmon++);
            // Counter 3 is written as 2, which Read turns back into 3.
            s.b(src.Counter - 1);
            s.w(mod).w(val);
            act.Write(s);
        }
        public override void Prepare(ref int off) {
            off += 18;
        }
        protected override void SetNodeIndex() {
            SetNodeIndex(1);
        }
        /// <summary>
        /// Null while the monitor has no root.
        /// </summary>
        [XmlNo, Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IOList InOuts { get {
                C7 rt = Root;
                return rt?.InOuts;
            } }

        public class Converter : TypeConverter {
            /// <summary>
            /// Offered numbers: 0 for none and 1 to 8, matching the range CounterRef.Counter
            /// accepts.
            /// </summary>
            static readonly int[] values = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };

            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
                if(destinationType != typeof(string)) return base.ConvertTo(context, culture, value, destinationType);
                int v = (int)value;
                if(v <= 0) {
                    // LCID 0x7F is the invariant culture; for it or for a null culture the fixed
                    // word "none" is returned, otherwise a localized label.
                    if(culture != null && culture.LCID != 0x7F)
                        return Lang.IsCzSk(culture) ? "[Žádný]" : "[None]";
                    return "none";
                }
                // Prefers the current name of the I/O entry at v-1 when it is a hardware input;
                // otherwise it falls back to a placeholder, e.g. 3 gives "[counter3]".
                C7 rt = (context?.Instance as IC7)?.Root;
                if(rt != null && v <= rt.io.Count)
                    if(rt.io[v - 1] is HwIn hi)
                        return hi.Name;
                return Solvario.STR.Invariant("[counter{0}]", v);
            }
            public override bool CanConvertFrom(ITypeDescriptorContext context,Type sourceType) {
                if(sourceType == typeof(string)) return true;
                return base.CanConvertFrom(context,sourceType);
            }
            public override object ConvertFrom(ITypeDescriptorContext context,System.Globalization.CultureInfo culture,object value) {
                string s = value as string;
                if(s == null) return base.ConvertFrom(context,culture,value);
                C7 rt = (context?.Instance as IC7)?.Root;
                // A name found in the root's symbol space must be a hardware input; its zero-based
                // Index becomes the 1-based number.
                if(rt != null)
                    if(rt.space.TryGetValue(s, out Named n) && n is HwIn hi)
                        return hi.Index + 1;
                int n2 = 0;
                // "[counter" is 8 characters long, so Substring(8, Length-9) keeps only the
                // digits, e.g. "[counter3]" gives "3". Any other text, "none" included, yields 0.
                if(s.StartsWith("[counter") && s[s.Length - 1] == ']')
                    int.TryParse(s.Substring(8,s.Length - 9),out n2);
                return n2;
            }
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
                return true;
            }
            /// <summary>
            /// Exclusive, so the grid offers only the nine listed numbers.
            /// </summary>
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
                return true;
            }
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
                return new StandardValuesCollection(values);
            }
        }

    } // CntMon

    } // C7

} // Level
