using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Solvario;
using static Solvario.Notifying;

namespace Level
{
    public partial class C7 : WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7
    {   ///////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Collection of all inputs and outputs
        /// </summary>
        public partial class IOList : NList<InOut, C7>, IClearable
        {
            /// <summary>
            /// Resets collection and inserts physical inputs and outputs.
            /// </summary>
            public void Clear()
            {
                base.Clear();
                switch (owner.utype)
                {
                    case UT.AKL96:
                        Add(new HwIn55("in1")); Add(new HwIn55("in2"));
                        Add(new HwIn55("in3")); Add(new HwIn55("in4")); Add(new HwIn("in5")); 
                        Add(new HwOut2("out1")); Add(new HwOut2("out2"));
                        Add(new HwOut2("pull3")); Add(new HwOut2("pull4"));
                        Add(new HwOut2("buzz"));
                        break;
                    default:
                        Add(new HwIn55("in1")); Add(new HwIn55("in2"));
                        Add(new HwIn("in3")); Add(new HwIn("in4")); Add(new HwIn("in5")); 
                        Add(new HwOut("out1")); Add(new HwOut("out2"));
                        break;
                    case UT.ExpF:
                        Add(new HwIn("in1")); Add(new HwIn("in2")); Add(new HwIn("in3"));
                        Add(new HwIn("in4")); Add(new HwIn("in5")); Add(new HwIn("in6"));
                        Add(new HwOut2("out1")); Add(new HwOut2("out2"));
                        Add(new HwOut2("out3")); Add(new HwOut2("out4"));
                        Add(new HwOut2("buzz")); Add(new HwOut2("sysled"));
                        break;
                    case UT.GSM56: case UT.GSM65:
                        Add(new HwIn55("in1")); Add(new HwIn55("in2"));
                        Add(new HwIn55("in3")); Add(new HwIn55("in4"));
                        if (owner.utype == UT.GSM65) Add(new HwVOut("vout"));
                        else Add(new HwIn55("in5"));
                        Add(new HwIn55("in6")); Add(new HwIn55("in7"));
                        Add(new HwOut2("out1")); Add(new HwOut2("out2"));
                        Add(new HwOut2("out3")); Add(new HwOut2("out4"));
                        Add(new HwOut2("sysled"));
                        break;
                }
                // Only the first seven items (or fewer, if StableCount is smaller) refresh their
                // nodes.
                for (int i = 0, n = Math.Min(7, (int)StableCount); i < n; i++) this[i].UpdateNode();
            }

            /// <summary>
            /// Morphs members relevant to given UT type to give "normal C7 appearance".
            /// </summary>
            /// <param name="utype">UT type to morph to</param>
            /// <param name="old">Previous UT type</param>
            internal void xutype(UT utype, UT old)
            {
                // Same type means the layout is already right; the steps below assume the list
                // currently has the layout of the old type.
                if (utype == old) return;

                // The first five slots switch between analog-capable and plain inputs only when
                // the "55" family changes; in1 and in2 stay analog-capable in both cases.
                bool _55 = utype.Is55();
                if (_55 != old.Is55()) for (int i = 0; i < 5; i++)
                    {
                        var io = (HwInOut)this[i];
                        if (_55 || i < 2) io.toIn55(); else io.toIn();
                    }
                // Each branch turns the old type's physical layout into the new one in place, so
                // the indexes are positions at that moment, as changed by earlier Insert/RemoveAt
                // calls. Morphing keeps settings and program links, while inserted items start
                // with defaults.
                switch (utype)
                {
                    case UT.AKL96: switch (old)
                        {
                            default:
                                ((HwInOut)this[5]).toOut2();
                                ((HwInOut)this[6]).toOut2();
                                // With the HwOut2 option the existing out2 slot is kept and three
                                // new outputs go after it; without it the second output is renamed
                                // to buzz and a fresh out2 is placed before it.
                                if ((owner.ext.opts & XO.HwOut2) != 0)
                                {
                                    Insert(7, new HwOut2("pull3"));
                                    Insert(8, new HwOut2("pull4"));
                                    Insert(9, new HwOut2("buzz"));
                                }
                                else
                                {
                                    if (this[6].Name == "out2") this[6].Name = "buzz";
                                    Insert(6, new HwOut2("out2"));
                                    Insert(7, new HwOut2("pull3"));
                                    Insert(8, new HwOut2("pull4"));
                                }
                                break;
                            case UT.ExpF:
                                // After RemoveAt(5) the old index 11 (sysled) has shifted to 10,
                                // so this removes sysled.
                                RemoveAt(5);
                                RemoveAt(10);
                                if (this[7].Name == "out3") this[7].Name = "pull3";
                                if (this[8].Name == "out4") this[8].Name = "pull4";
                                break;
                            case UT.GSM56:
                            case UT.GSM65:
                                // Removing index 5 twice drops in6 and in7, so the outputs move up
                                // to index 5.
                                RemoveAt(5);
                                RemoveAt(5);
                                if (this[7].Name == "out3") this[7].Name = "pull3";
                                if (this[8].Name == "out4") this[8].Name = "pull4";
                                if (this[9].Name == "sysled") this[9].Name = "buzz";
                                break;
                        }
                        break;
                    default: 
                        switch (old)
                        {
                            case UT.AKL96: 
                                ((HwInOut)this[5]).toOut();
                                ((HwInOut)this[6]).toOut();
                                RemoveAt(7);
                                RemoveAt(7);
                                // Which leftover slot is removed depends on where the AKL96 branch
                                // put buzz, which in turn depends on the HwOut2 option.
                                RemoveAt((owner.ext.opts & XO.HwOut2) != 0 ? 7 : 6);
                                break;
                            case UT.ExpF: 
                                // out1 moves to index 5 after in6 is removed; then out3, out4 and
                                // buzz at index 7 are removed while out2 stays at 6; the final
                                // RemoveAt drops sysled.
                                RemoveAt(5);
                                ((HwInOut)this[5]).toOut();
                                RemoveAt(7);
                                RemoveAt(7);
                                RemoveAt(7);
                                ((HwInOut)this[6]).toOut();
                                RemoveAt(7);
                                break;
                            case UT.GSM56:
                            case UT.GSM65:
                                RemoveAt(5);
                                RemoveAt(5);
                                ((HwInOut)this[5]).toOut();
                                ((HwInOut)this[6]).toOut();
                                RemoveAt(7);
                                RemoveAt(7);
                                RemoveAt(7);
                                break;
                        }
                        break;
                    case UT.ExpF:
                        switch (old)
                        {
                            case UT.GSM56: 
                            case UT.GSM65: 
                                ((HwInOut)this[5]).toIn();
                                RemoveAt(6);
                                Insert(10, new HwOut2("buzz"));
                                break;
                            case UT.AKL96:
                                Insert(5, new HwIn());
                                if (this[8].Name == "pull3") this[8].Name = "out3";
                                if (this[9].Name == "pull4") this[9].Name = "out4";
                                Insert(11, new HwOut2("sysled"));
                                break;
                            default:
                                Insert(5, new HwIn());
                                ((HwInOut)this[6]).toOut2();
                                ((HwInOut)this[7]).toOut2();
                                Insert(8, new HwOut2()); Insert(9, new HwOut2()); Insert(10, new HwOut2("buzz"));
                                Insert(11, new HwOut2("sysled"));
                                break;
                        }
                        break;
                    case UT.GSM65: 
                    case UT.GSM56: 
                        // For GSM65 slot 4 becomes the analog output; the GSM65 case below turns
                        // it back into an input, which only matters when the old type is also
                        // GSM65.
                        if (utype == UT.GSM65) ((HwInOut)this[4]).toVOut(); 
                        switch (old)
                        {
                            case UT.GSM65: ((HwInOut)this[4]).toIn55(); break;
                            case UT.GSM56: break;
                            default:
                                // The two extra inputs in6 and in7 are added unnamed; the old
                                // out1/out2 then sit at 7 and 8.
                                Insert(5, new HwIn55());
                                Insert(6, new HwIn55());
                                ((HwInOut)this[7]).toOut2();
                                ((HwInOut)this[8]).toOut2();
                                Insert(9, new HwOut2());
                                Insert(10, new HwOut2());
                                Insert(11, new HwOut2("sysled"));
                                break;
                            case UT.AKL96:
                                Insert(5, new HwIn55());
                                Insert(6, new HwIn55());
                                if(this[9].Name == "pull3") this[9].Name = "out3";
                                if(this[10].Name == "pull4") this[10].Name = "out4";
                                if(this[11].Name == "buzz") this[11].Name = "sysled";
                                break;
                            case UT.ExpF:
                                ((HwIn)this[5]).toIn55();
                                Insert(6, new HwIn55());
                                // After the insert the ExpF buzz item has moved to index 11; it is
                                // removed, and sysled remains last.
                                RemoveAt(11);
                                break;
                        }
                        break;
                }
                // Logic inputs adjust themselves after the physical layout is final.
                foreach (InOut dex in this) if (dex is LogicInput dex2) dex2.xutype(utype, old);

                for (int i = 0, n = Math.Min(7, (int)StableCount); i < n; i++) this[i].UpdateNode();
            }

            /// <summary>
            /// Removes all invisible symbols that belong to deleted one.
            /// </summary>
            /// <remarks>Not for physical I/O</remarks> 
            protected override void OnItemDeleted(InOut item, int index)
            {
                // Expander channels are registered by name in the owner's symbol space, so they
                // are unregistered when their expander is deleted.
                if (item is IoExpander exp) foreach (ExtIo ext in exp) owner.space.Remove(ext.Name);
                base.OnItemDeleted(item, index);
            }

            /// <summary>
            /// New I/Os are automatically inserted in between the two groups of physical and 
            /// logical (or extension) inputs/outputs.
            /// Also inserts all invisible symbols that newly added I/O brings with.
            /// </summary>
            protected override void OnItemAdded(InOut item, int index)
            {
                if (item is IoExpander exp) foreach (ExtIo ext in exp)
                    {
                        string name = ext.Name;
                        // A channel with no name gets a unique one before registration; a name
                        // that is still empty is not registered.
                        if (name.IsEmptyOrNull()) ext.Name = name = ext.GetUniqueName(owner.space);
                        if (!name.IsEmptyOrNull()) owner.space[name] = ext;
                    }

                base.OnItemAdded(item, index);
                // The list holds three groups in order: physical I/O [0, StableCount), expanders
                // [StableCount, StableCount+DexCount), then the others. An added item is moved
                // into its own group.
                int top = StableCount;
                int bot = DexCount + top;
                // Physical items are only placed by Clear and xutype, which set their positions
                // themselves.
                if (item is HwInOut) return;
                else if (index < top) { Move(index, top); return; }
                else if (item is IoExpander) { if (index >= bot) Move(index, bot - 1); }
                else if (index < bot) Move(index, bot);
            }

            /// <summary>
            /// Resets linked actions on the item.
            /// </summary>
            protected override void HookItem(InOut item)
            {
                base.HookItem(item);
                if (item is IoExpander exp) exp.ResetNode();
            }
            /// <summary>
            /// Resets all linked actions on the items.
            /// </summary>
            protected override void ResetNode()
            {
                base.ResetNode();
                foreach (var nam in this) if (nam is IoExpander exp) exp.ResetNode();
            }

            /// <summary>
            /// Converter class adding custom editors to elements in IO list.
            /// </summary>
            public class Converter : NListConverter.NoSort
            {
                /// <summary>
                /// Creates an element, instance of IoDesc.
                /// </summary>
                /// <param name="list">List</param>
                /// <param name="idx">Index</param>
                /// <param name="item">Item</param>
                /// <returns></returns>
                protected override PropertyDescriptor CreateDescriptor(IList list, int idx, Named item)
                {
                    return new IoDesc(list, idx, item);
                }
                /// <summary>
                /// Adds additional functions to inputs and outputs.
                /// </summary>
                /// <param name="list">Descriptor list</param>
                protected override void AdjustProperties(FireList<PropertyDescriptor> list)
                {
                    list.Add(EmptyDesc);
                    list.Add(DeviceListDesc);
                    list.Add(EmptyDesc);
                    list.Add(MonitorListDesc);
                    list.Add(TimerListDesc);
                    list.Add(GpsListDesc);
                }

                /// <summary>
                /// Property descriptor IoDesc, adding possibility to add, delete and move elements in list.
                /// </summary>
                public class IoDesc : Movable
                {
                    /// <summary>
                    /// Constructor
                    /// </summary>
                    /// <param name="it">List</param>
                    /// <param name="idx">Index</param>
                    /// <param name="item">Item</param>
                    public IoDesc(IList it, int idx, Named item) : base(it, idx, item)
                    { }
                    /// <summary>
                    /// Only items behind the physical part can be deleted.
                    /// </summary>
                    public override bool CanDelete
                    {
                        get 
                        {
                            // Physical slots are fixed by the controller type, so only items after
                            // them can be deleted.
                            return idx >= ((IOList)list).StableCount; 
                        }
                    }

                    /// <summary>
                    /// Only items behind the physical part can move.
                    /// </summary>
                    public override bool IsMovable { get { return idx >= ((IOList)list).StableCount; } }

                    /// <summary>
                    /// Move up or down is possible only within the group of the same kind. 
                    /// </summary>
                    /// <param name="up">Direction up</param>
                    /// <returns>True if can move</returns>
                    public override bool CanMove(bool up)
                    {
                        var lst = (IOList)list;
                        int lo = lst.StableCount, hi = lo + lst.DexCount, end = lst.Count;
                        // Expanders can move only inside the expander group, and the other items
                        // only after it.
                        if (item is IoExpander) end = hi; else lo = hi;
                        // For example, with StableCount 7, DexCount 2 and Count 12, a non-expander
                        // item can move within indexes 9 to 11.
                        if (up) return idx > lo; return idx >= lo && idx < end-1;
                    }
                }
            }
        }

        /// <summary>
        /// Abstract class representing any physical I/O. 
        /// A child of NList.
        /// A group of children form NList&lt;InOut,C7&gt;.
        /// </summary>
        [Props("..")]
        public abstract class HwInOut : InOut, IMorphable
        {
            ///////////////////////////////////////////////////////////////////////////
            /// <summary>
            /// I/O mode flags.
            /// </summary>
            [Flags]
            public enum MDEX : byte { Preset = 1, IniVal = 2, CntDown = 4, CntUp = 8, CntChg = 12, Persist = 16, CntEx = 32 }
            /// <summary>
            /// I/O type.
            /// </summary>
            public enum MODE : byte
            {
                [Display("Disabled", "Vypnut", "n/a")] Disabled = 0,
                [Display("Output Active Low", "Výstup aktivní v 0", "out0")] Output0 = 1,
                [Display("Output Active High", "Výstup aktivní v 1", "out1")] Output1 = 2,
                [Display("Input", "Vstup", "in")] Input = 3,
                [Display("Analog Output", "Analog. výstup", "vout", Alt = "aout")] Analog = 4
            }

            /// <summary>
            /// Input/Output mode
            /// </summary>
            protected internal MODE mode;
            /// <summary>
            /// Extra mode bits.
            /// </summary>
            protected MDEX mdex;
            /// <summary>
            /// Settle time and pulse length.
            /// </summary>
            protected byte settle = 50, pulse;
            /// <summary>
            /// Min value of analog input.
            /// </summary>
            protected byte minv = 33;
            /// <summary>
            /// Max value of analog input.
            /// </summary>
            protected byte maxv = 34;
            /// <summary>
            /// Reference to program that is activated on Low level.
            /// </summary>
            protected readonly Ref<Program> onLow, onHigh;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="mode">Mode, for which I/O to make.</param>
            protected HwInOut(MODE mode) 
            { this.mode = mode; onLow = new Ref<Program>(this, "OnLow"); onHigh = new Ref<Program>(this, "OnHigh"); }

            /// <summary>
            /// Reads state from stream.
            /// </summary>
            /// <param name="s">Stream to read from</param>
            public override void Read(Stream s)
            {
                // Field order must match Write exactly: the leading byte is the record tag, the
                // byte after the 8-char name is the zero pad, and the two program references sit
                // between pulse and minv/maxv.
                s.b(); Name = s.str(8); s.b(); mode = (MODE)s.b(); mdex = (MDEX)s.b();
                settle = s.b(); pulse = s.b(); onLow.Read(s); onHigh.Read(s);
                minv = s.b(); maxv = s.b();
            }
            /// <summary>
            /// Adjusts offset according to length.
            /// </summary>
            /// <param name="off">Initial offset</param>
            public override void Prepare(ref int off) { off += 20; }
            /// <summary>
            /// Writes state to stream.
            /// </summary>
            /// <param name="s">Stream to write to</param>
            public override void Write(Stream s)
            {
                // Record layout: tag, 8-char name, zero byte, mode, mdex, settle, pulse, two
                // program references, minv, maxv. Prepare assumes this is 20 bytes in total, so
                // any change here must be mirrored there and in Read.
                s.b(OID.IO).str(name, 8).b(0).b((byte)mode).b((byte)mdex).b(settle).b(pulse);
                onLow.Write(s); onHigh.Write(s);
                s.b(minv).b(maxv);
            }

            /// <summary>
            /// Writes state to stream. Used to temporary change mode.
            /// </summary>
            /// <param name="s">Stream to write to</param>
            /// <param name="mode">Alternative mode to write</param>
            internal void Write(Stream s, MODE mode)
            {
                // The alternative mode is written in place of the stored one; for Analog the pulse
                // byte is replaced by the analog output record taken from io[4], so the record
                // length then depends on that writer.
                s.b(OID.IO).str(name, 8).b(0).b(((byte)mode)).b((byte)mdex).b(settle);
                if (mode != MODE.Analog) s.b(pulse); else ((HwVOut)root.io[4]).vout.Write(s);
                onLow.Write(s); onHigh.Write(s);
                s.b(minv).b(maxv);
            }

            /// <summary>
            /// Morphs this HW IO to HwIn55 type.
            /// </summary>
            /// <returns>New instance</returns>
            internal HwIn55 toIn55()
            {
                // A former "vout" slot becomes "in5" again, the reverse of the renaming done in
                // toVOut.
                HwIn55 target = new HwIn55(name == "vout" ? "in5" : name)
                {
                    mode = MODE.Input, mdex = mdex, settle = settle, pulse = pulse, minv = minv, maxv = maxv
                };
                target.onLow.From(onLow); target.onHigh.From(onHigh);
                // The replacement takes this item's slot in the owner's list before Dispose runs,
                // so Index is still valid at this point; listeners on Morphed get the new
                // instance.
                root.InOuts[Index] = target;
                Morphed?.Invoke(this, new MorphEventArgs(target));
                Dispose();
                return target;
            }
            /// <summary>
            /// Morphs this HW IO to HwIn type.
            /// </summary>
            /// <returns>Newinstance</returns>
            internal HwIn toIn()
            {
                HwIn target = new HwIn(name) { mode = MODE.Input, mdex = mdex, settle = settle, pulse = pulse, minv = minv, maxv = maxv };
                target.onLow.From(onLow); target.onHigh.From(onHigh);
                root.InOuts[Index] = target;
                Morphed?.Invoke(this, new MorphEventArgs(target));
                Dispose();
                return target;
            }
            /// <summary>
            /// Morphs this HW IO to HwOut type.
            /// </summary>
            /// <returns>New instance</returns>
            internal HwOut toOut()
            {
                // Any non-output mode (Input, Analog, Disabled) maps to active-low; only Output1
                // is kept as active-high.
                HwOut target = new HwOut(name) { 
                    mode = mode == MODE.Output1 ? MODE.Output1 : MODE.Output0, 
                    mdex = mdex, settle = settle, pulse = pulse, minv = minv, maxv = maxv
                };
                target.onLow.From(onLow); target.onHigh.From(onHigh);
                root.InOuts[Index] = target;
                Morphed?.Invoke(this, new MorphEventArgs(target));
                Dispose();
                return target;
            }
            /// <summary>
            /// Morphs this HW IO to HwOut2 type.
            /// </summary>
            /// <returns>New instance</returns>
            internal HwOut2 toOut2()
            {
                HwOut2 target = new HwOut2(name) { 
                    mode = mode == MODE.Output1 ? MODE.Output1 : MODE.Output0, 
                    mdex = mdex, settle = settle, pulse = pulse, minv = minv, maxv = maxv
                };
                target.onLow.From(onLow); target.onHigh.From(onHigh);
                root.InOuts[Index] = target;
                Morphed?.Invoke(this, new MorphEventArgs(target));
                Dispose();
                return target;
            }
            /// <summary>
            /// Morphs this HW IO to HwVOut type.
            /// </summary>
            /// <returns>New instance</returns>
            internal HwVOut toVOut()
            {
                // The program references are not carried over here, unlike in the other morphs.
                HwVOut target = new HwVOut(name == "in5" ? "vout" : name)
                { mdex = mdex, settle = settle, minv = minv, maxv = maxv };
                // While reading, the analog output's off value is taken from the pulse byte of
                // io[5], so io[5] must already be read before this morph runs.
                if (root._reading) target.vout.Off = ((HwInOut)root.io[5]).pulse;
                root.InOuts[Index] = target;
                Morphed?.Invoke(this, new MorphEventArgs(target));
                Dispose();
                return target;
            }

            /// <summary>
            /// Analog output or hardware input/output cannot be deleted.
            /// </summary>
            [XmlNo, Browsable(false)]
            public override bool CanDelete { get { return false; } }

            /// <summary>
            /// Hardware input/output cannot be moved.
            /// </summary>
            /// <param name="up">Direction up</param>
            /// <returns>False</returns>
            public override bool CanMove(bool up) { return false; }

            /// <summary>
            /// Unsupported function.
            /// </summary>
            /// <param name="up">Direction</param>
            /// <exception cref="NotSupportedException"/>
            public override void Move(bool up) { throw new NotSupportedException(); }

            /// <summary>
            /// Raises when this IO is converted.
            /// </summary>
            public event MorphEventHandler Morphed;
        }

        /// <summary>
        /// I/O that can act as an input and it is connected to embedded controller pins.
        /// </summary>
        [Props("Name,.")][Display("Input", "Vstup")]
        [XmlItem(typeof(CntMon))]
        [SmsCmdsSkip]
        [SmsCmds("*, .value", "Value/state of the input \\b(ReadOnly)\\b0 ", "Hodnota/stav vstupu \\b(Pro čtení)\\b0 ",
            ".counter", "Value of the counter \\b(ReadOnly)\\b0 ", "Hodnota čítače \\b(Pro čtení)\\b0 ")]
        public class HwIn : HwInOut
        {
            ///////////////////////////////////////////////////////////////////////////
            /// <summary>
            /// Selection of counting direction allowed.
            /// </summary>
            public enum CNT : byte
            {
                [Display("Disabled", "Vypnuto", "no")] None,
                [Display("Falling edges", "Sestupné hrany", "down", Alt = "fall|falling")] Down,
                [Display("Rising edges", "Vzestupné hrany", "up", Alt = "rise|rising")] Up,
                [Display("Both edges", "Obě hrany", "both")] Both,
                [Display("Changes (Non-filtered)", "Změny (nefiltrováno)", "ex")] Extra
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            public HwIn() : base(MODE.Input) { }
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="name">Name of the input</param>
            public HwIn(string name) : this() { this.name = name; }

            /// <summary>
            /// The action to take when input goes high.
            /// </summary>
            [XmlNo, Display("When going high", "Při vzestupné hraně", XX = "onhigh")]
            [Default(null)]
            public Program OnHigh { get { return onHigh; } set { onHigh.Set(value); } }
            /// <summary>
            /// The action to take when input goes low.
            /// </summary>
            [XmlNo, Display("When going low", "Při sestupné hraně", XX = "onlow"), Grid(Odd = false)]
            [Default(null)]
            public Program OnLow { get { return onLow; } set { onLow.Set(value); } }
            /// <summary>
            /// The name of program to take when input goes high.
            /// </summary>
            [XmlA("hi"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string OnHighName { get { return onHigh.Name; } set { onHigh.Name = value; } }
            /// <summary>
            /// The name of program to take when input goes low.
            /// </summary>
            [XmlA("lo"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string OnLowName { get { return onLow.Name; } set { onLow.Name = value; } }
            /// <summary>
            /// The value to set input to after reset.
            /// </summary>
            [XmlA("ini"), Display("After Reset", "Po resetu")]
            public LVL IniVal
            {
                // Bit 1 (IniVal) of mdex holds the level after reset.
                get { return (LVL)((byte)mdex >> 1 & 1); }
                set { Set("IniVal", ref mdex, (MDEX)(value == LVL.Hi ? (byte)mdex | 2 : (byte)mdex & ~2)); }
            }
            /// <summary>
            /// The settle, meaning how long to be in changed state before accepting that is changed, in seconds.
            /// </summary>
            [Default(0.5f), XmlA("settle"), Display("Settle Time [s]", "Doba na ustálení [s]")]
            [Grid(Odd = false)]
            [Help("Inputs are sampled every 10ms (100x/s), settle time specifies additional "
                + "time needed to see same value before accepting. 0 ~ max. 50 Hz (stable for atleast 10ms), "
                + "0.01 ~ max. 25 Hz (stable for atleast 20ms).",
                "Vstupy jsou samplovány každých 10ms (100x/s), doba na ustálení určuje další čas nutný "
                + "k pozorování stejné úrovně před přijetím. 0 ~ max. 50 Hz (stabilní nejméně 10ms), "
                + "0.01 ~ max. 25 Hz (stabilní nejméně 20ms).")]
            [Sms(".settle", "Settle time [0.01s]", "Doba ustálení [0.01s]")]
            public float Settle { get { return settle * 0.01f; } 
                // Stored as hundredths of a second in one byte, so 0.5 s is kept as 50.
                set { Set("Settle", ref settle, value.b(100)); }
            }
            /// <summary>
            /// Counting mode.
            /// </summary>
            [Default(CNT.None), XmlA("cnt"), Display("Counting", "Čítání")]
            [Grid(Odd = false)]
            [Help("Counting is done after settle-filter except last mode which samples "
                + "change-register each 625us ~ 800Hz (1600 changes/s).",
                "Čítá se až po průchodu ustalovacím filtrem krom posledního režimu, který "
                + "vzorkuje registr-změn každých 625us ~ 800Hz (1600 změn/s).")]
            public CNT Count
            {
                get
                {
                    // The counting mode uses bits 2-3 (None/Down/Up/Both). The CntEx bit overrides
                    // them and reads as Extra.
                    if ((mdex & MDEX.CntEx) == 0) return (CNT)((byte)mdex >> 2 & 3);
                    return CNT.Extra;
                }
                set
                {
                    // Extra sets CntEx and clears both edge bits; any other value clears CntEx and
                    // sets the edge bits, so at most one form is ever stored.
                    Set("Count", ref mdex, value == CNT.Extra ?
                        (mdex | MDEX.CntEx) & ~(MDEX.CntChg | MDEX.CntUp) :
                        (mdex & ~(MDEX.CntChg | MDEX.CntEx)) | (MDEX)((byte)value << 2));
                }
            }

            /// <summary>
            /// The name representing type of I/O.
            /// </summary>
            protected override string acronym { get { return "in"; } }

            /// <summary>
            /// Sets node index to one.
            /// </summary>
            protected override void SetNodeIndex() { SetNodeIndex(1); }
            public override string ToString()
            {
                Program lo = OnLow, hi = OnHigh; CNT cnt = Count;
                StringBuilder sb = new StringBuilder();
                sb.add("{0:F2}s", Settle);
                if (hi != null) sb.add(" ↑").add(hi.Name);
                if (lo != null) sb.add(" ↓").add(lo.Name);
                if (cnt != CNT.None) sb.add(" cnt=").add(FireEnum.Convert(cnt, Lang.XxInfo));
                return sb.ToString();
            }

            /// <summary>
            /// Overriden to add pinout specifications.
            /// </summary>
            /// <returns>Name including reference to pin</returns>
            public override string GetLongName()
            {
                UT type = root?.utype ?? 0;
                // Bit 0x100000 of F removes the "75" pin-out differences from in2 and in5.
                bool f75 = root != null && ((uint)root.F & 0x100000) != 0;
                if (type.IsStd()) switch (Index)
                {
                    case 0: return Name + " (+)";
                    case 1: return Name + (f75 ? " (+)" : " (+, 75: -)");
                    case 2: return Name + " (+)"; case 3: return Name + " (-)";
                    case 4: return Name + (f75 ? " (-)" : " (-, 75: N/A)");
                    default: return Name;
                        
                }
                else if (type == UT.AKL96) switch (Index)
                    {
                        case 0: case 1: return Name + " (+)";
                        case 2: case 3: return Name + " (?)";
                        case 4: return Name + " (-)";
                        default: return Name;
                    }
                else if (type == UT.ExpF) switch (Index)
                    {
                        case 0: case 1: case 2: return Name + " (+)";
                        case 3: case 4: case 5: return Name + " (-)";
                        default: return Name;
                    }
                return Name;
            }
        }

        /// <summary>
        /// Logic input with additional analog function.
        /// </summary>
        [SmsCmdsSkip(false)]
        public class HwIn55 : HwIn
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public HwIn55() { }
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="name">Name</param>
            public HwIn55(string name) { this.name = name; }

            /// <summary>
            /// Lower bound of voltage, which represents logical value of zero.
            /// </summary>
            [Default(3.3f), XmlA("minv"), Display("Low Value", "Dolní hranice")]
            public float MinVal { get { return minv * 0.1f; } set { Set("MinVal", ref minv, value.b(10)); } }
            /// <summary>
            /// Upper bound of voltage, which represents logical value of one.
            /// </summary>
            [Default(3.4f), XmlA("maxv"), Display("High Value", "Horní hranice"), Grid(Odd = false)]
            public float MaxVal { get { return maxv * 0.1f; } set { Set("MaxVal", ref maxv, value.b(10)); } }
        }

        /// <summary>
        /// I/O that can act as an output and it is connected to embedded controller pins.
        /// </summary>
        [Display("Output", "Výstup")]
        public class HwOut2 : HwInOut
        {
            /// <summary>
            /// The name representing type of I/O.
            /// </summary>
            protected override string acronym { get { return "out"; } }

            /// <summary>
            /// Constructor.
            /// </summary>
            public HwOut2() : base(HwInOut.MODE.Output0) { }
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="name">Name</param>
            public HwOut2(string name) : base(HwInOut.MODE.Output0) { this.name = name; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="name">Name</param>
            /// <param name="active">Active level</param>
            public HwOut2(string name, LVL active) : base(active == LVL.Hi ? MODE.Output1 : MODE.Output0)
            { this.name = name; }

            /// <summary>
            /// Specifies output value in active state (that means, one has to be set, to activate actuator; zero otherwise).
            /// </summary>
            [XmlA("active")]
            [Display("Active Level", "Aktivní Úroveň")]
            public LVL Active { get { return mode == MODE.Output1 ? LVL.Hi : LVL.Lo;}
                // Active level and output mode are one field: Output1 means high, Output0 means
                // low.
                set { Set("Active", ref mode, value == LVL.Hi ? MODE.Output1 : MODE.Output0); }
            }

            /// <summary>
            /// Sets node index to three.
            /// </summary>
            protected override void SetNodeIndex() { SetNodeIndex(3); }

            public override string ToString() 
            {
                // mode minus one gives 0 for active-low (Output0) and 1 for active-high (Output1).
                return pulse == 0 ?
                    "active={0}".Invariant((byte)mode - 1) :
                    "active={0} pulse={1}s".Invariant((byte)mode - 1, pulse);
            }
        }

        /// <summary>
        /// HwOut2 including config of pulse lenght.
        /// </summary>
        public class HwOut : HwOut2
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public HwOut() { }
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="name">Name</param>
            public HwOut(string name) { this.name = name; }
            /// <summary>
            /// Pulse length, in seconds.
            /// </summary>
            [XmlA("pulse")]
            [Display("Pulse [s]", "Pulz [s]")]
            public byte Pulse { get { return pulse; } set { Set("Pulse", ref pulse, value); } }
        }

        /// <summary>
        /// HwInOut that can act as an analog output (producing voltage, hence the name).
        /// </summary>
        [Display("Analog Output", "Analog. výstup")]
        public partial class HwVOut : HwInOut
        {
            /// <summary>
            /// Reference to Vout instance.
            /// </summary>
            protected internal Monitor.AnalogRef vout;

            /// <summary>
            /// The name representing type of I/O.
            /// </summary>
            protected override string acronym { get { return "vout"; } }

            /// <summary>
            /// Constructor with specified name.
            /// </summary>
            /// <param name="name">Name</param>
            public HwVOut(string name) : this() { this.name = name; }
        }
    }
}
