/*
 * Declares the global list of monitors and the base classes for its items, along with the
 * reference types that point at their sources. MonitorList holds counter monitors, analog
 * monitors, comparators, analog switches and analog functions, each tied to an XML item index. A
 * source reference is filled in one of three ways: set directly, loaded as a stored name, or
 * loaded as a raw index from the binary stream. Its OnDeserialization later resolves that name or
 * index against the root's symbol space or lists and hooks the result. AinMon adds two thresholds
 * with settle times and actions; it keeps settle times in seconds but writes them as 16-bit counts
 * whose unit depends on the root's precision flag. Comparator extends AinMon with a second source
 * subtracted from the first, an output and an inhibit input.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using Solvario;
using Disp = Solvario.DisplayAttribute;
using Def = Solvario.DefaultAttribute;
using Hlp = Solvario.HelpAttribute;
using Xml = Solvario.XmlA;

namespace Level {
    public partial class C7 {

    /// <summary>
    /// XmlItem indices 0 to 4 map each allowed element type to its XML tag.
    /// </summary>
    [Disp("Monitors and Other","Monitory a ostatní"),Props("")]
    [TypeConverter(typeof(Converter)), XmlItem(0,typeof(CntMon)), XmlItem(1,typeof(AinMon)),XmlItem(2,typeof(Comparator)), XmlItem(3,typeof(AnalogSwitch)), XmlItem(4,typeof(AnalogFunc))]
    public class MonitorList : GlobalObjectList<Named> {
        internal MonitorList(C7 root) : base(root) { }

        public class Converter : NListConverter {
            /// <summary>
            /// Appends extra property entries in this exact order: an empty entry, timers, GPS
            /// objects, another empty entry, I/O and devices.
            /// </summary>
            protected override void AdjustProperties(FireList<PropertyDescriptor> list) {
                list.Add(EmptyDesc);
                list.Add(TimerListDesc);
                list.Add(GpsListDesc);
                list.Add(EmptyDesc);
                list.Add(InOutListDesc);
                list.Add(DeviceListDesc);
            }
        }
    }



    public abstract class Monitor : Named {
        protected Monitor() {
        }

        public abstract class SrcRef<T> : Ref<T> where T : Named {
            /// <summary>
            /// Starts with off at -1, which every reference below treats as no source.
            /// </summary>
            internal SrcRef(IC7 owner,string prop) : base(owner,prop) { off = -1; }
        }

        public class CounterRef : SrcRef<HwIn>, IDeserializationCallback {
            internal CounterRef(CntMon owner,string prop) : base(owner,prop) { off = -1; }
            /// <summary>
            /// Resolves the stored name after deserialization. A name in the symbol space must be a
            /// hardware input. A "[counterN]" name sets off to N-1. Any other name throws.
            /// </summary>
            void IDeserializationCallback.OnDeserialization(object sender) {
                // Without a root nothing can be resolved, so the reference stays as loaded.
                C7 rt = owner.Root;
                if(rt == null) return;
                // Clears any earlier input so the lookup starts again from the name or number.
                obj = null;
                if(!Solvario.STR.IsEmptyOrNull(name)) {
                    Named n;
                    if(!rt.space.TryGetValue(name,out n)) {
                        // A name that is not in the symbol space is accepted only in the
                        // "[counterN]" form, e.g. "[counter4]" parses to 4 and off becomes 3.
                        if(name.StartsWith("[counter") && name[name.Length - 1] == ']' &&
                            int.TryParse(name.Substring(8, name.Length - 9), out off)) off--;
                        else Throw.IO("Bad Reference Name");
                    } else {
                        obj = n as HwIn;
                        if(obj == null) Throw.IO("Bad Reference Type");
                    }
                }
                if(obj == null) {
                    // Both -1 and 255 mean no counter; 255 is normalised to -1.
                    if(off < 0 || off == 255) { off = -1; return; } // none
                    // Only counters 0 to 7 exist, so 8 or more is rejected.
                    if(off >= 8) Throw.IO("Bad Counter Number");
                    IOList iol = rt.io;
                    // A counter past the end of the I/O list, or one whose entry is not a hardware
                    // input, stays unresolved but keeps off, so Counter and Name still report the
                    // number.
                    if(off >= iol.Count || (obj = iol[off] as HwIn) == null)
                        return;
                }
                // Reached only once an input object has been found.
                Hook();
            }
            public override bool Set(HwIn value) {
                // Takes the number from the input's Index so Counter agrees with it; null resets
                // it to none.
                off = value == null ? -1 : value.Index;
                base.Set(value);
                return true;
            }
            public int Counter {
                get => off >= 0 ? off + 1 : 0;
                set {
                    // Accepts 1 to 8; anything else, 0 included, clears the reference.
                    if(value <= 0 || value > 8) { Set(null); return; }
                    C7 rt = owner.Root;
                    // Calls the base Set rather than the override and then sets off from the
                    // requested number. Counter 5 therefore stays 5 even when the I/O list has
                    // fewer than five entries and the object is null.
                    base.Set(rt != null && value <= rt.io.Count ? rt.io[value - 1] as HwIn : null);
                    off = value - 1;
                }
            }
            public string Name {
                get {
                    // Order of preference: the resolved input's current name, then a stored name,
                    // then a "[counterN]" placeholder built from off, and "" for none.
                    if(obj == null) {
                        if(name == null) {
                            if(off >= 0 && off < 8)
                                return Solvario.STR.Invariant("[counter{0}]",off + 1);
                            else return "";
                        } else return name;
                    }
                    return obj.Name;
                }
                // Only stores the text; OnDeserialization does the lookup.
                set => name = value;
            }
        }

        /// <summary>
        /// Non-generic form that accepts any Analog source.
        /// </summary>
        public class AnalogRef : AnalogRef<Analog> {
            internal AnalogRef(IC7 owner, string prop) : base(owner, prop) { }
        }
        public class AnalogRef<T> : SrcRef<T>,IDeserializationCallback where T : Analog {
            internal AnalogRef(IC7 owner,string prop) : base(owner,prop) { }
            public override string ToString() {
                return obj == null ? base.ToString() : obj.ToString();
            }
            public override void Read(Stream s) {
                // A binary load keeps only the index byte; clearing obj and name makes
                // OnDeserialization resolve by index.
                obj = default(T);
                off = s.b();
                name = null;
            }
            public override void Write(Stream s) {
                // Writes the source's position in the root's global analog list, the same list
                // OnDeserialization indexes through rt.ains.global.
                s.b(owner.Root.ains.global.IndexOf(this.Obj));
            }
            void IDeserializationCallback.OnDeserialization(object sender) {
                C7 rt = owner.Root;
                if(rt == null) return;
                // Unlike CounterRef, an object that is already resolved is left as it is.
                if(obj != null) return;
                if(!Solvario.STR.IsEmptyOrNull(name)) {
                    Named n;
                    // Here any name missing from the symbol space is rejected; there is no
                    // placeholder form.
                    if(!rt.space.TryGetValue(name,out n)) 
                        Throw.IO("Bad Reference Name");
                    else {
                        obj = n as T;
                        if(obj == null) Throw.IO("Bad Reference Type");
                    }
                }
                if(obj == null) {
                    // As with counters, -1 and 255 both mean none.
                    if(off < 0 || off == 255) { off = -1; return; } // none
                    C7.Analog.GlobalList gl = rt.ains.global;
                    // The index must fall inside the global analog list, and the entry there must
                    // be a T.
                    if(off >= gl.Count)
                        Throw.IO("Bad Reference Index");
                    else {
                        obj = gl[off] as T;
                        if(obj == null) Throw.IO("Bad Reference Type");
                    }
                }
                Hook();
            }
        }
    }

    [Disp("Analog Monitor","Analogový monitor"),Props("Name,Source,_HI,UpperLimit,UpperSettle,OnHigh,_LO,LowerLimit,LowerSettle,OnLow"),
     Hlp("Analog monitor is in third-state (after reset/write) until it settles in high (upper, logic 1) or low (lower, logic 0) state. It executes associated action when the state is changed. Beware that monitor in third-state disables logic inputs (forcing them in third-state as well) unless in AND/OR operation whose other argument defines the result (zero for AND, one for OR). You can overcome this by using group or marker instead (enabling/disabling it from associated actions and using that in the logic input)."
    ,"Analogový monitor je po resetu/zápise ve třetím stavu dokud se neustálí v horním (logická 1) či dolním (logická 0) stavu. Při změně stavu vykonává příslušnou akci. Mějte však na paměti, že monitor ve třetím stavu použit v logickém vstupu přepne celý tento vstup do třetího stavu, pokud není použit s operací AND/OR, jejíž druhý parametr určuje výsledek (nula pro AND, jedna pro OR). Toto chování lze obejít použitím skupiny/markeru (povol/zakaž z příslušné akce a použití této skupiny/markeru v logickém vstupu)."
    ), XmlProps("Name,SourceName,UpperLimit,UpperSettle,OnHighName,LowerLimit,LowerSettle,OnLowName")]
    public class AinMon : Monitor {
        protected AnalogRef src;
        protected Ref<Program> onLow;
        protected Ref<Program> onHigh;
        /// <summary>
        /// Lower and upper limits, then lower and upper settle times in seconds.
        /// </summary>
        protected float min;
        protected float max;
        protected float slo;
        protected float shi;
        /// <summary>
        /// Raw settle counts as read from or written to the stream; their unit is 0.1 s when the
        /// root has PrecAinMon set, and 1 s otherwise.
        /// </summary>
        protected ushort blo;
        protected ushort bhi;
        /// <summary>
        /// Set by Read to mark that blo and bhi still need converting into slo and shi, which
        /// OnDeserialization does once.
        /// </summary>
        protected bool bcvt;

        protected override string acronym => "amon";

        public AinMon() {
            src = new AnalogRef(this, "Source");
            onLow = new Ref<Program>(this, "OnLow");
            onHigh = new Ref<Program>(this, "OnHigh");
        }
        [Disp("Analog Source","Analog. zdroj (hodnota)"), XmlNo, Sms(".source"), Def(null)]
        public Analog Source
        {
            get => src;
            set => src.Set(value);
        }
        [Xml("src"), Def(""), Browsable(false)]
        public string SourceName {
            get => src.Name;
            set => src.Name = value;
        }
        /// <summary>
        /// Empty read-only entry named in Props, used as a section spacer in the grid; _LO, _OUT
        /// and _INH follow the same pattern.
        /// </summary>
        [Disp(" "), XmlNo, ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Def(""), Grid(Empty=true)]
        public string _HI { get { return ""; } }
        [Disp("Upper limit (>=)","Horní hranice (>=)"), Xml("max"), Sms(".maxVal")]
        public float UpperLimit {
            get => max;
            set => Set("UpperLimit", ref max, value);
        }
        [Disp("Upper Settle Time [s]","Doba přechodu horní hranice [s]"), Xml("shi"), Sms(".maxTmo", "Upper Settle Time [s; FW 5.10]", "Doba přechodu horní hranice [s; FW 5.10]"
            ,".maxTime", "Upper Settle Time [s or 0.1s according to settings]", "Doba přechodu horní hranice [s nebo 0.1s dle nastavení]"), Grid(Odd=false)]
        public float UpperSettle {
            get => shi;
            // The value is clamped by Settle before it is stored.
            set => Set("UpperSettle", ref shi, Settle(value));
        }
        [Disp("When going high","Při vzestupné hraně"), XmlNo, Sms(".maxAct"), Def(null), Grid(Odd = false)]
        public Program OnHigh
        {
            get => onHigh;
            set => onHigh.Set(value);
        }
        [Xml("hi"), Def(""), Browsable(false)]
        public string OnHighName {
            get => onHigh.Name;
            set => onHigh.Name = value;
        }
        [Disp(" "),XmlNo,ReadOnly(true),EditorBrowsable(EditorBrowsableState.Never), Def(""), Grid(Empty = true)]
        public string _LO { get { return ""; } }
        [Disp("Lower limit (<)","Dolní hranice (<)"), Xml("min"), Sms(".minVal")]
        public float LowerLimit {
            get => min;
            set => Set("LowerLimit", ref min, value);
        }
        [Disp("Lower Settle Time [s]","Doba přechodu dolní hranice [s]"), Xml("slo"), Sms(".minTmo", "Lower Settle Time [s; FW 5.10]", "Doba přechodu dolní hranice [s; FW 5.10]"
            ,".minTime", "Lower Settle Time [s or 0.1s according to settings]", "Doba přechodu dolní hranice [s nebo 0.1s dle nastavení]"), Grid(Odd = false)]
        public float LowerSettle {
            get => slo;
            set => Set("LowerSettle", ref slo, Settle(value));
        }
        [Disp("When going low","Při sestupné hraně"), XmlNo, Sms(".minAct"), Def(null), Grid(Odd = false)]
        public Program OnLow
        {
            get => onLow;
            set => onLow.Set(value);
        }
        [Xml("lo"), Def(""), Browsable(false)]
        public string OnLowName {
            get => onLow.Name;
            set => onLow.Name = value;
        }
        /// <summary>
        /// Reads the fields in the order Write emits them after its header. Settle times stay raw
        /// here because their unit depends on the root flag, which is applied later.
        /// </summary>
        public override void Read(Stream s) {
            Name = s.str(8);
            s.b();
            s.b();
            src.Read(s);
            min = s.f();
            blo = s.w();
            onLow.Read(s);
            max = s.f();
            bhi = s.w();
            onHigh.Read(s);
            bcvt = true;
        }
        public override void Write(Stream s) {
            s.b(OID.AINMON).str(name, 9).b(root.wrctx.ainmon++);
            src.Write(s);
            // Counts are recomputed from the seconds values on every write, scaled by 10 when
            // PrecAinMon is set, so the written counts follow the flag's current state.
            blo = Solvario.FireMath.w(slo, (root.F & F2.PrecAinMon) != 0 ? 10f : 1f);
            bhi = Solvario.FireMath.w(shi, (root.F & F2.PrecAinMon) != 0 ? 10f : 1f);
            s.f(min).w(blo);
            onLow.Write(s);
            s.f(max).w(bhi);
            onHigh.Write(s);
        }
        public override void Prepare(ref int off) {
            off += 28;
        }
        public override void OnDeserialization(object sender) {
            base.OnDeserialization(sender);
            // Converts only after a binary Read; e.g. bhi 25 becomes 2.5 s with PrecAinMon set and
            // 25 s without it.
            if(!bcvt) return;
            bcvt = false;
            slo = blo * ((root.F & F2.PrecAinMon) != 0 ? 0.1f : 1.0f);
            shi = bhi * ((root.F & F2.PrecAinMon) != 0 ? 0.1f : 1.0f);
        }
        /// <summary>
        /// Clamps a settle time to at least 0. The upper bound is 6000 s with PrecAinMon (60000
        /// tenths) or 60000 s without it, so the written count fits in the 16-bit blo and bhi. With
        /// no root only the lower bound applies.
        /// </summary>
        protected float Settle(float v) {
            if(v < 0) v = 0;
            if(root != null) {
                float max = (root.F & F2.PrecAinMon) != 0 ? 6000 : 60000;
                if(v > max) v = max;
            }
            return v;
        }
        protected override void SetNodeIndex() {
            SetNodeIndex(2);
        }
        public override string ToString() {
            Program l = OnLow, h = OnHigh;
            // Shows the source, then ↑ with the upper limit, upper settle time and high action,
            // then ↓ with the lower ones; a missing action shows as empty.
            return Lang.lfmt("{0}: ↑{1:G6}:{2:G6}s:{3} ↓{4:G6}:{5:G6}s:{6:G}", src.Name, max, shi, h != null ? h.name : "", min, slo, l != null ? l.name : "");
        }
        /// <summary>
        /// This and Global return null while the monitor has no root.
        /// </summary>
        [XmlNo, Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SysAins SysAins { get {
                C7 rt = Root;
                return rt?.ains;
            } }
        [XmlNo, Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Analog.GlobalList Global { get {
                C7 rt = Root;
                return rt?.ains.Global;
            } }

    } // AinMon

    [Disp("Analog Comparator", "Analogový komparátor"),Props("Name,Source,Second,IniVal,_HI,UpperLimit,UpperSettle,OnHigh,_LO,LowerLimit,LowerSettle,OnLow,_OUT,Output,OutputGroup,Active,Invert,_INH,InhBefore,Inhibit"),
        XmlProps("Name,SourceName,SecondName,IniVal,UpperLimit,UpperSettle,OnHighName,LowerLimit,LowerSettle,OnLowName,OutputName,OutputGroup,Active,Invert,Inhibit")]
    public partial class Comparator : AinMon {
        protected AnalogRef second;
        protected RefOutput output;
        /// <summary>
        /// Inhibit input that is ANDed with the comparator result.
        /// </summary>
        protected InhSource andin;
        /// <summary>
        /// Flag bits: IniVal uses the lowest two, the other properties one bit each. Starts with
        /// Tri and Active set.
        /// </summary>
        protected F flg = F.Tri | F.Active;
        protected float val = float.NaN;

        protected override string acronym => "acmp";

        public Comparator() {
            minver = 501;
            second = new AnalogRef(this, "Second");
            output = new RefOutput(this, "Output", true);
            andin = new InhSource(this, "Inhibit");
        }

        /// <summary>
        /// Detaches the output and the inhibit input from the old root before the base switch and
        /// attaches them after it, so neither stays registered with the old root. A null root
        /// leaves them detached.
        /// </summary>
        protected override void SetRoot(C7 root) {
            if(this.root != null) {
                output.Detach();
                andin.Detach();
            }
            base.SetRoot(root);
            if(root == null) return;
            output.Attach();
            andin.Attach();
        }

        /// <summary>
        /// After the base clone, also copies the inhibit source's properties between this
        /// comparator and the clone.
        /// </summary>
        protected override void CloneCore(object it,Type type,object owner) {
            base.CloneCore(it,type,owner);
            Comparator c = (Comparator)it;
            Obj.CopyProps(andin, c.andin, false);
        }
        /// <summary>
        /// Redeclared so that Sms lists ".source1" next to ".source".
        /// </summary>
        [Disp("Analog Source","Analog. zdroj (hodnota)"),XmlNo,Sms(".source, .source1"),Def(null)]
        public Analog Source {
            get => src;
            set => src.Set(value);
        }
        [Disp("Differential Source","Rozdílový zdroj"),XmlNo,Sms(".source2"),Def(null),Hlp("Value will be substracted from first source","Hodnota bude odečtena od hodnoty prvního zdroje")]
        public Analog Second {
            get => second;
            set => second.Set(value);
        }
        [Xml("second"),Def(""),Browsable(false)]
        public string SecondName {
            get => second.Name;
            set => second.Name = value;
        }

        [Xml("ini"),Disp("After Reset","Po resetu")]
        public Logic.I IniVal {
            // IniVal sits in bits 0-1 of flg; the setter masks them out with 252 and ORs in the
            // new value, so the other flags are untouched.
            get => (Logic.I)((byte)flg & 3);
            set => Set("IniVal", ref flg, (F)(((byte)flg & 252) | (byte)value));
        }

        [Disp(" "),XmlNo,ReadOnly(true),EditorBrowsable(EditorBrowsableState.Never), Def(""), Grid(Empty = true)]
        public string _OUT { get { return ""; } }

        [Disp("Output","Výstup"),RefOutput.Direct(true),XmlNo,Sms(".output"),Def(null),Grid(Refresh = "OutputGroup")]
        public InOut Output {
            get => output;
            set => output.Set(value);
        }

        [Xml("output"),Def(""),Browsable(false),EditorBrowsable(EditorBrowsableState.Never)]
        public string OutputName {
            get => output.Name;
            set => output.Name = value;
        }

        /// <summary>
        /// Reads and writes the group held in the same RefOutput as Output, with 255 as the
        /// default.
        /// </summary>
        [Disp("Output To Group","Výstup do skupiny"),Xml("outgrp"),Def((byte)255),TypeConverter(typeof(C7.GroupConverter)),Grid(Refresh="Output",Odd=false),C7.GroupOutputWarning]
        public byte OutputGroup {
            get => output.Group;
            set => output.Group = value;
        }

        [Disp("Use Active Level","Dle aktivní úrovně"),Xml("active"),Def(true),Grid(Odd=false)]
        public bool Active {
            get => (flg & F.Active) != 0;
            set => Set("Active", ref flg, (value ? flg | F.Active : flg & ~F.Active));
        }

        [Disp("Invert Output", "Negovaný výstup"), Xml("invert"), Def(false), Grid(Odd = false)]
        public bool Invert {
            get => (flg & F.Invert) != 0;
            set => Set("Invert", ref flg, (value ? flg | F.Invert : flg & ~F.Invert));
        }

        [Disp(" "),XmlNo,ReadOnly(true),EditorBrowsable(EditorBrowsableState.Never), Def(""), Grid(Empty = true)]
        public string _INH { get { return ""; } }

        [Def(false),XmlNo,Disp("Before Filter","Před filtrací"),Hlp("Yes: Perform the AND operation before time filter and control actions as well. No: Perform the AND operation after time filter and control output only (actions will be executed as if no input was selected).","Ano: Provádět logický AND ještě před časovou filtrací a ovlivňovat tak i akce. Ne: Provádět logický AND až po časové filtraci a ovládat tak pouze výstup (akce se budou provádět jako by tento vstup nebyl přiřazen).")]
        public bool InhBefore {
            // Kept as the F.Before bit of flg, with no XML entry of its own.
            get => (flg & F.Before) != 0;
            set => Set("InhBefore", ref flg, (value ? flg | F.Before : flg & ~F.Before));
        }
    }

    } // C7

} // Level
