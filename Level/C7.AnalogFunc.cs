/*
 * Defines device types that read and write a fixed binary layout through the ARR helpers: the
 * comparator's inhibit input and flags, an analog switch, an analog function built as an
 * expression tree, and the fields of a PID regulator. Prepare advances a shared byte offset by the
 * size each device and node will take, and it must agree with what Write emits. Function nodes
 * form a tree in which setting Operation can replace a node with a new object. The replacement is
 * announced through Morphed, and whichever parent holds the node (the function device, a unary
 * node or a binary node's list) moves its reference and its handler to the new node.
 */
using System;
using System.Collections.Generic;
using Solvario;
using IO = System.IO;
using Text = System.Text;
using Runtime = System.Runtime;
using ComponentModel = System.ComponentModel;

namespace Level {

	public partial class C7 : Solvario.Notifying.WithDirtyFlag, Runtime.Serialization.IDeserializationCallback, Solvario.IMassUpdate, Solvario.INamed, IC7 {

		public partial class Comparator : AinMon {
			/// <summary>
			/// Bit flags kept in one byte and stored at offset 09 of the comparator record. Invert
			/// and Before on the inhibitor toggle the NegInh and Before bits, so those two settings
			/// travel with this byte.
			/// </summary>
			[System.Flags]
			public enum F : byte {
				State = 0x01,
				Tri = 0x02,
				Active = 0x04,
				Invert = 0x08,
				NegInh = 0x10,
				Before = 0x20,
				Timing = 0x40
			}

			[Solvario.Display("Inhibitor", "Vypínač")]
			[Solvario.XmlE("inhibit")]
			[Solvario.Help("Logic AND with this input (if set) will be performed before writing resulting value to output. This input can disable the output - tie the output low if the input is low.",
				"Před zápisem do výstupu bude proveden logický AND s tímto vstupem (pokud je přiřazen). Slouží k vypnutí výstupu - stažení do 0/země pokud je vstup v 0/zem.")]
			[ComponentModel.ReadOnly(true), ComponentModel.DesignerSerializationVisibility(ComponentModel.DesignerSerializationVisibility.Content)]
			public InhSource Inhibit { get { return andin; } }

			/// <summary>
			/// The device needs at least the version its inhibit source needs, so assigning an
			/// inhibitor can raise the requirement above the base value.
			/// </summary>
			[Solvario.XmlNo, ComponentModel.Browsable(false)]
			public override ushort MinimalVersion { get { return Math.Max (base.MinimalVersion, andin.MinimalVersion); } }
			[Solvario.Props("Invert,..")]
			[Solvario.XmlProps("Before,Invert,..")]
			public class InhSource : Logic.Source {
				internal InhSource (Comparator cmp, string prop) : base (cmp, prop) {}
				protected Comparator Owner { get { return (Comparator)owner; }}
				[Solvario.Default(false)]
				[Solvario.XmlA("neg")]
				[Solvario.Display("Invert", "Invertuj")]
				public bool Invert {
					get { return (Owner.flg & F.NegInh) != 0; }
					// Sets or clears only the NegInh bit and passes the whole byte through Set by
					// reference. For example, flg 0x05 with Invert=true becomes 0x15, and setting
					// it false again returns 0x05.
					set { Set ("Invert", ref Owner.flg, (F)(value ? Owner.flg | F.NegInh : Owner.flg & ~F.NegInh)); }
				}
				[Solvario.Default(false)]
				[Solvario.XmlA("before")]
				[ComponentModel.Browsable(false)]
				public bool Before {
					get { return (Owner.flg & F.Before) != 0; }
					set { Set ("Before", ref Owner.flg, (F)(value ? Owner.flg | F.Before : Owner.flg & ~F.Before)); }
				}
			}			

			/// <summary>
			/// Consumes fields in the same order Write produces them after the object id. The
			/// compare-type byte and the abs field are read only to skip them.
			/// </summary>
			public override void Read (IO.Stream s) {
				Name = ARR.str (s,8);						// 00 name $A[8] 8B A \0
				ARR.b(s);									// 08 cmp $10 1B cmp type OR - obsolete product flag (not decoded)
				flg = (F) ARR.b(s);							// 09 	    flags YM+1TA mod
				src.Read(s);								// 0A source
				bcvt = false;
				min = ARR.f(s);								// 0E lo n*4B LoVal default: +0x1.0P-26
				// The stored delay is a count of tenths of a second, and slo holds it in seconds.
				// For example, 70 is read as 7.0 s. Write recomputes blo from slo, so slo is the
				// value that survives editing.
				slo = (blo = ARR.w(s)) * 0.1f;				// 12 LoMin n*2B LoMin [s]
				onLow.Read(s);								// 14 LoPrg prg
				max = ARR.f(s);								// 1C hi n*4B HiVal default: +0x1.0P-25
				shi = (bhi = ARR.w(s)) * 0.1f;				// 20 HiMin n*2B HiMin [s]
				onHigh.Read(s);								// 22 HiPrg prg
				ARR.u(s);									// 2A abs $20 -- abs to be loaded
				second.Read(s);								// 2E second
				output.Read(s);								// 32 Out ref mouts bits
				andin.Read(s);								// and
			}

			/// <summary>
			/// Adds the fixed 36-byte block after PrepareAdjust4 has adjusted the offset.
			/// </summary>
			public override void Prepare(ref int off) {  // data have to be already read
				PrepareAdjust4 (ref off); off += 36;
			}
			
			public override void Write (IO.Stream s) {
				// Each ARR writer returns the stream, so this one chained call emits the object
				// id, the name and the flags byte in record order.
				ARR.b(ARR.str(ARR.b(s,OID.COMPARE), name,9),(byte)flg);//	00 name $A[8] 8B A \0
														// 08 cmp $10 1B cmp type OR - obsolete product flag (not decoded)
														// 09         flags YM+1TA OR - TA=ADLL/C070 (4B - occupy? TA name defaults), Y always? 0=OFF 3=error
				src.Write(s);							// 0A source
				// The raw tenth-second counts are rebuilt from the second-based values just before
				// writing, so edits to slo or shi reach the stream.
				blo = FireMath.w (slo, 10);
				bhi = FireMath.w (shi, 10);
				ARR.w(ARR.f(s, min), blo);				// 0E lo n*4B LoVal n*2B LoMin default: 0x10885 +0x1.0P-26
														// 12         LoMin n*2B LoMin default: -65464 = 7s
				onLow.Write(s);							// 14 LoPrg prg
				ARR.w(ARR.f(s, max), bhi);				// 1C hi n*4B HiVal n*2B HiMin default: 0x10884 +0x1.0P-25
														// 20         HiMin n*2B HiMin default: -65464 = 7s
				onHigh.Write(s);						// 22 HiPrg prg
				// Emitted as zero because Read discards this field.
				ARR.u(s, 0);							// 2A abs $20 OR - abs
				second.Write(s);						// 2E second default: "SEC"
				output.Write(s);						// 32 Out ref mouts default: "OUT"
				andin.Write(s);						// and
			}
			protected override void SetNodeIndex() { SetNodeIndex(3); }
			/// <summary>
			/// Builds a one-line summary with each optional segment added only when it is set. A
			/// zero delay, a missing program, an empty output or an empty inhibitor leaves that
			/// part out.
			/// </summary>
			public override string ToString () {
				var ohi = OnHigh;
				var olo = OnLow;
				var str = new Text.StringBuilder();
				if (!this.src.IsEmpty) str.add(this.src.Name);
				if (!this.second.IsEmpty) str.add('-').add(this.second.Name);
				str.ladd(": ↑{0:G6}", max);
				if (this.shi != 0) str.ladd(":{0:G6}s", shi);
				if (ohi != null) str.add('>').add(ohi.name);
				str.ladd(" ↓{0:G6}", min, this.slo);
				if (this.slo != 0) str.ladd(":{0:G6}s", slo);
				if (olo != null) str.add('>').add(olo.name);
				if (!output.IsEmpty) str.add(" -> ").add(this.output.ToString());
				if (!andin.IsEmpty) str.add(" [and: {0}]", andin);
				return str.ToString();
			}
		}

		[Solvario.Display("Analog Switch", "Analogový přepínač")]
		[Solvario.XmlName("aswitch")]
		public class AnalogSwitch : Device {
			protected readonly Monitor.AnalogRef
				first,
				second;
			protected readonly Logic.Source select;
			protected readonly Analog output;
			protected override string acronym { get { return "asw"; }}
			public AnalogSwitch () {
				first = new Monitor.AnalogRef (this,"First");
				second = new Monitor.AnalogRef (this,"Second");
				select = new Logic.Source (this,"Switch");
				// The output range is left unbounded in both directions.
				output = new Analog (this) {from=float.NegativeInfinity,to=float.PositiveInfinity};
			}
			/// <summary>
			/// Detaches the switch source while the old root is still set, then attaches it only if
			/// the new root is not null. Reversing the order would detach against the wrong root.
			/// </summary>
			protected override void SetRoot (C7 root) {
				if (this.root != null) select.Detach ();
				base.SetRoot (root);
				if (root == null) return;
				select.Attach ();
			}
			/// <summary>
			/// Exposes exactly one analog value, the output.
			/// </summary>
			public override IEnumerator<Analog> GetEnumerator () {
				yield return output;
			}

			[Solvario.Display("First Value","První hodnota")]
			[Solvario.XmlNo]
			[Solvario.Default(null)]
			public Analog First { get { return first; } set { first.Set(value); } }
			[Solvario.XmlA("first")]
			[Solvario.Default("")]
			[ComponentModel.Browsable(false)]
			public string FirstName { get { return first.Name; } set { first.Name = value; } }
			[Solvario.Display("Second Value","Druhá hodnota")]
			[Solvario.XmlNo]
			[Solvario.Default(null)]
			public Analog Second { get { return second; } set { second.Set(value); } }
			[Solvario.XmlA("second")]
			[Solvario.Default("")]
			[ComponentModel.Browsable(false)]
			public string SecondName { get { return second.Name; } set { second.Name = value; } }
			[Solvario.Display("Switch","Přepínač")]
			[Solvario.XmlE("switch")]
			[ComponentModel.ReadOnly(true), ComponentModel.DesignerSerializationVisibility(ComponentModel.DesignerSerializationVisibility.Content)]
			public Logic.Source Switch { get { return select; } }
			[Solvario.XmlE("output")]
			[Solvario.Display("Output", "Výstup")]
			[ComponentModel.ReadOnly(true), ComponentModel.DesignerSerializationVisibility(ComponentModel.DesignerSerializationVisibility.Content)]
			public Analog Output { get { return output; } }

			[Solvario.XmlNo]
			[ComponentModel.Browsable(false)]
			public override ushort MinimalVersion { get { return Math.Max (base.MinimalVersion, select.MinimalVersion); } }

			public override void Read (IO.Stream s) {
				Name = ARR.str(s,8);						// name+version
				ARR.b(s);									//              00
				first.Read (s);								// first ///////
				second.Read (s);							// second ///////
				select.Read (s); 							// switch ////////
				output.Read (s);							// output /
			}
			/// <summary>
			/// Skips a fixed 14-byte header and reference area, then lets the output add its own
			/// size.
			/// </summary>
			public override void Prepare(ref int off) {
				off += 2+4+4+2+2;
				output.Prepare (ref off);
			}
			public override void Write (IO.Stream s) {
				ARR.str (ARR.b(s,OID.ASWITCH),name,9);					// name+version // 00
				first.Write (s);							// first
				second.Write (s);							// second
				select.Write (s); 							// switch
				output.Write (s);							// output /
			}
			protected override void SetNodeIndex() { SetNodeIndex(4); }
			public override string ToString () {
				return STR.Invariant ("{0} = {1} <0:{2}:1> {3}",output.Name,FirstName,select.ToString(),SecondName);
			}
		}

		[Solvario.Display("Analog Function", "Analogová funkce")]
		public class AnalogFunc : Device {
			protected readonly Analog output;
			protected Node<AnalogFunc> val;
			protected override string acronym { get { return "afn"; }}
			public AnalogFunc () {
				minver = 502;
				// The output range is unbounded, like the switch's output.
				output = new Analog (this) {kind=175,from=float.NegativeInfinity,to=float.PositiveInfinity};
				val = new Constant<AnalogFunc> (this);
				// The handler lets this device notice when the root node replaces itself, because
				// the field must then point at the new object.
				val.Morphed += NodeMorphed;
			}
			/// <summary>
			/// The root is pushed to the top node. Unary nodes pass it on to their own child in the
			/// same way.
			/// </summary>
			protected override void SetRoot (C7 root) {
				base.SetRoot (root);
				val.root = root;
			}
			/// <summary>
			/// Moves the subscription from the old node to its replacement before raising a change
			/// for Function, so later morphs of the new node are also caught.
			/// </summary>
			void NodeMorphed (object sender, MorphEventArgs e) {
				val.Morphed -= NodeMorphed;
				val = e.NewValue as Node<AnalogFunc>;
				val.Morphed += NodeMorphed;
				OnPropertyChanged ("Function");
			}

			public override IEnumerator<Analog> GetEnumerator () {
				yield return output;
			}
			[Solvario.XmlE("output")]
			[Solvario.Display("Output", "Výstup")]
			[ComponentModel.ReadOnly(true), ComponentModel.DesignerSerializationVisibility(ComponentModel.DesignerSerializationVisibility.Content)]
			public Analog Output { get { return output; } }
			[Solvario.XmlE("function")]
			[Solvario.Display("Function", "Funkce")]
			[ComponentModel.ReadOnly(true), ComponentModel.DesignerSerializationVisibility(ComponentModel.DesignerSerializationVisibility.Content)]
			public Node<AnalogFunc> Function { get { return val; } }
			public override string ToString () {
				// Picks a format from the output's scale and offset. With add 0 and mul 1 it
				// prints "O = f". With mul 2 and add 3 it prints "O = (f) *2+3". A negative add
				// uses the format without a plus, so add -3 prints "O = f -3", with the sign taken
				// from the number.
				return string.Format (
					output.add==0 ? output.mul==1 ? "{0} = {1}" : "{0} = ({1}) *{2}" :
					output.add >0 ? output.mul==1 ? "{0} = {1} +{3}" : "{0} = ({1}) *{2}+{3}" :
					output.mul==1 ? "{0} = {1} {3}" : "{0} = ({1}) *{2}{3}",output.Name,val,output.mul,output.add
					);
			}
			protected override void SetNodeIndex() { SetNodeIndex(5); }
			/// <summary>
			/// The function is read into the existing root node by reference. If the wire code
			/// changes its kind, the morph handler replaces this.val, and the ref keeps pointing at
			/// the field.
			/// </summary>
			public override void Read (IO.Stream s) {
				Name = ARR.str(s,8);						// name+version
				ARR.b(s);									//              00
				output.Read (s);							// output ///////
				ReadNode (s, ref val);						// function /////
			}
			/// <summary>
			/// Header bytes first, then the output, then the whole function tree, matching the
			/// order of Write.
			/// </summary>
			public override void Prepare(ref int off) {
				off += 2+4+4;
				output.Prepare (ref off);
				val.Prepare (ref off);
			}
			public override void Write (IO.Stream s) {
				ARR.str (ARR.b(s,OID.AFUNC),name,9);					// name+version // 00
				output.Write (s);							// output
				val.Write (s);							// function
			}
			/// <summary>
			/// Builds a new node from the code byte: the low 7 bits select the operation and the
			/// high bit marks a multi-operand binary. For example, 0x84 gives a Sum followed by a
			/// count byte. A code outside 0 to 11 makes Create return null, which is reported as an
			/// IO error.
			/// </summary>
			protected internal static Node<Owner> ReadNode<Owner> (Owner owner, IO.Stream s) where Owner : Obj {
				byte code = ARR.b(s);
				Node<Owner> nd = Node<Owner>.Create (owner, (Code)(code & 0x7F));
				if (nd == null) Throw.IO ("Bad AnalogFunc Node Code: {0:X2}", code);
				nd.multi = (code & 0x80) != 0;
				nd.Read (s);
				return nd;
			}
			/// <summary>
			/// Reuses the caller's node. Setting Operation may morph it, and the holder's handler
			/// then writes the replacement into the same field the ref aliases, so multi and Read
			/// below act on the new node. This only works when val is passed as the holder's own
			/// field.
			/// </summary>
			protected internal static void ReadNode<Owner> (IO.Stream s, ref Node<Owner> val) where Owner : Obj {
				byte code = ARR.b(s);
				val.Operation = (Code)(code & 0x7F);
				val.multi = (code & 0x80) != 0;
				val.Read (s);
			}
			protected internal Node<AnalogFunc> ReadNode (IO.Stream s) {
				return ReadNode<AnalogFunc> (this, s);
			}
			protected internal void ReadNode (IO.Stream s, ref Node<AnalogFunc> val) {
				ReadNode<AnalogFunc> (s, ref val);
			}
			protected internal Node<AnalogFunc> Create (Code code) {
				return Node<AnalogFunc>.Create (this, code);
			}
			/// <summary>
			/// The numeric values are the wire codes. The range checks depend on this order: Abs to
			/// Neg are unary, Sum to Avg are binary, and Mul to Pow get a filler constant of 1
			/// instead of 0.
			/// </summary>
			public enum Code {
				[Display("Constant","Konstanta","val", Alt="const|value")] Val=0,
				[Display("Input","Analog. vstup","ref",Alt="ain|input")] Ref=1,
				[Display("Absolute Value","Absolutní hodnota","abs")] Abs=2,
				[Display("Negate","Negace","neg")] Neg=3,
				[Display("Sum (Add)","Součet","sum",Alt="add|+")] Sum=4,
				[Display("Substract","Rozdíl","sub",Alt="-")] Sub=5,
				[Display("Multiply","Součin","mul",Alt="*")] Mul=6,
				[Display("Divide","Podíl","div",Alt="/|:")] Div=7,
				[Display("Power (Exponent)","Mocnina","pow",Alt="^")] Pow=8,
				[Display("Lower (Min)","Nižší (min)","min",Alt="lo")] Min=9,
				[Display("Higher (Max)","Vyšší (max)","max",Alt="hi")] Max=10,
				[Display("Average","Průměr","avg")] Avg=11
			}
			public abstract class Node<Owner> : Obj, Solvario.IMorphable where Owner : Obj {

				[field:NonSerialized]
				protected internal Owner owner;

				public event Solvario.MorphEventHandler Morphed;
				protected internal Code code;
				protected internal bool multi;

				/// <summary>
				/// The node takes the owner's current root when it is created.
				/// </summary>
				protected Node (Owner owner, Code code) { this.owner = owner; root = owner.root; this.code = code; }
				/// <summary>
				/// Code 0 gives a Constant, 1 an Input, 2 and 3 a Unary, and 4 to 11 a Binary. Any
				/// other code gives null.
				/// </summary>
				internal static Node<Owner> Create (Owner owner, Code code) {
					switch (code) {
					case Code.Val: return new Constant<Owner>(owner);
					case Code.Ref: return new Input<Owner>(owner);
					default:
						if (code >= Code.Abs && code <= Code.Neg) return new Unary<Owner>(owner, code);
						if (code >= Code.Sum && code <= Code.Avg) return new Binary<Owner>(owner, code);
						return null;
					}
				}

				[Solvario.XmlA("op")]
				[Solvario.Display("Operation", "Operace")]
				public Code Operation {
					get { return code; }
					// A Morph result of null leaves the node as it is, and this leaves the node in
					// place with only code changed. Any other result is announced to the holder
					// before this node disposes itself, so the holder can rewire while the old
					// node is still intact.
					set {
						if (value==code) return;
						var res = Morph (value);
						if (res == null) return;
						if (res == this) { code = value; OnPropertyChanged("Operation"); return; }
						if (Morphed != null) Morphed (this, new MorphEventArgs (res));
						Dispose ();
					}
				}
				/// <summary>
				/// The default builds a fresh node of the new kind, and existing children are not
				/// carried over.
				/// </summary>
				protected virtual Node<Owner> Morph (Code code) {
					if (code==this.code) return this;
					return Create (owner, code);
				}
			}
			[Solvario.XmlName("const")]
			[Solvario.Props("..,Value")]
			public class Constant<Owner> : Node<Owner> where Owner : Obj {
				protected float val;
				public Constant (Owner owner) : base (owner, Code.Val) {}
				public Constant (Owner owner, float val) : base (owner, Code.Val) { this.val = val; }

				[Solvario.XmlA("value")]
				[Solvario.Display("Value", "Hodnota")]
				public float Value { get { return val; } set { Set ("Value", ref val, value); } }
				public override void Read (IO.Stream s) {
					val = ARR.f(s);
				}
				/// <summary>
				/// One code byte followed by a 4-byte float.
				/// </summary>
				public override void Prepare(ref int off) {
					off += 1+4;
				}
				public override void Write (IO.Stream s) {
					// Writes the code byte itself. Read does not read it because ReadNode has
					// already consumed it.
					ARR.f(ARR.b(s,(byte)code),val);
				}
				public override string ToString () {
					return val.ToString();
				}
			}
			[Solvario.XmlName("input")]
			[Solvario.XmlProps("..,ValueName")]
			[Solvario.Props("..,Value")]
			public class Input<Owner> : Node<Owner> where Owner : Obj {
				protected readonly Monitor.AnalogRef val;
				/// <summary>
				/// The reference is registered on the device under the property name Function, not
				/// on this node.
				/// </summary>
				public Input (Owner owner) : base (owner, Code.Ref) { val = new Monitor.AnalogRef (owner, "Function"); }

				[Solvario.XmlNo]
				[Solvario.Default(null)]
				[Solvario.Display("Value", "Hodnota")]
				public Analog Value { get { return val; } set { val.Set(value); } }
				[Solvario.XmlA("value")]
				[Solvario.Default("")]
				[ComponentModel.Browsable(false), ComponentModel.EditorBrowsable(ComponentModel.EditorBrowsableState.Never)]
				public string ValueName { get { return val.Name; } set { val.Name = value; } }

				public override void Read (IO.Stream s) {
					val.Read (s);
				}
				public override void Prepare(ref int off) {
					// One code byte plus one byte for the reference.
					off += 1+1;
				}
				public override void Write (IO.Stream s) {
					ARR.b(s,(byte)code);
					val.Write (s);
				}
				public override string ToString () {
					return val.Name;
				}
				/// <summary>
				/// Turning an input into a binary operation keeps it as the first operand and adds
				/// a neutral constant. For example, input T1 changed to Mul becomes mul(T1;1), and
				/// changed to Sum it becomes sum(T1;0).
				/// </summary>
				protected override Node<Owner> Morph (Code code) {
					if (code >= Code.Sum && code <= Code.Avg)
						return new Binary<Owner> (owner, code, new Node<Owner>[] {new Input<Owner>(owner){Value=Value}, new Constant<Owner>(owner,code >= Code.Mul && code <= Code.Pow ? 1 : 0)});
					return base.Morph (code);
				}
			}

			[Solvario.XmlName("unary")]
			public class Unary<Owner> : Node<Owner> where Owner : Obj {
				protected Node<Owner> val;

				/// <summary>
				/// Without a given operand, a new unary starts with an empty Input.
				/// </summary>
				public Unary (Owner owner, Code code) : this (owner, code, new Input<Owner>(owner)) {}
				public Unary (Owner owner, Code code, Node<Owner> val) : base (owner, code) { this.val = val; val.Morphed += NodeMorphed; }

				protected override void SetRoot (C7 root) {
					base.SetRoot (root);
					if (val != null) val.root = root;
				}
				void NodeMorphed (object sender, Solvario.MorphEventArgs e) {
					val.Morphed -= NodeMorphed;
					val = e.NewValue as Node<Owner>;
					val.Morphed += NodeMorphed;
					OnPropertyChanged ("Value");
				}

				[Solvario.XmlE("value")]
				[Solvario.Display("Value", "Hodnota")]
				[ComponentModel.ReadOnly(true), ComponentModel.DesignerSerializationVisibility(ComponentModel.DesignerSerializationVisibility.Content)]
				public Node<Owner> Value { get { return val; } }
				/// <summary>
				/// Abs and Neg switch in place. When the node becomes a binary, its child is
				/// unhooked and cleared here, so the new Binary alone holds it as the first
				/// operand.
				/// </summary>
				protected override Node<Owner> Morph (Code code) {
					if (code >= Code.Abs && code <= Code.Neg)
						return this;
					if (code >= Code.Sum && code <= Code.Avg) {
						var fn = val; val.Morphed -= NodeMorphed; val = null;
						return new Binary<Owner> (owner, code, fn);
					}
					return base.Morph (code);
				}
				public override void Read (IO.Stream s) {
					ReadNode<Owner> (s, ref val);								// value
				}
				public override void Prepare(ref int off) {
					// One code byte, then the child's own size.
					off += 1;
					val.Prepare (ref off);
				}
				public override void Write (IO.Stream s) {
					ARR.b(s,(byte)code);												// function code
					val.Write (s);												// value
				}
				public override string ToString () {
					return string.Format ("{0}({1})", code.ToString().ToLowerInvariant(), val);
				}
			}

			[Solvario.XmlName("binary")]
			[Solvario.XmlItem (typeof(Constant<>))]
			[Solvario.XmlItem (typeof(Input<>))]
			[Solvario.XmlItem (typeof(Unary<>))]
			[Solvario.XmlItem (typeof(Binary<>))]

			public class Binary<Owner> : Node<Owner>, ComponentModel.IListSource where Owner : Obj {
				protected internal readonly NodeList nodes;
				public System.Collections.IList GetList () { return nodes; }
				bool ComponentModel.IListSource.ContainsListCollection { get { return nodes != null; } }
				/// <summary>
				/// Subscribes to Morphed on every added node and unsubscribes on removal. When a
				/// node morphs, its slot is found by reference and overwritten with the
				/// replacement.
				/// </summary>
				protected internal class NodeList : List<Node<Owner>,Binary<Owner>> {
					public NodeList (Binary<Owner> owner) : base (owner) {}
					protected override void HookItem (Node<Owner> item) {
						base.HookItem (item);
						item.Morphed += NodeMorphed;
					}
					protected override void UnhookItem (Node<Owner> item) {
						item.Morphed -= NodeMorphed;
						base.UnhookItem (item);
					}
					void NodeMorphed (object sender, Solvario.MorphEventArgs e) {
						var val = e.NewValue as Node<Owner>;
						for (int i=0; i<size; i++) if (items[i] == sender) base[i] = val;
					}
					/// <summary>
					/// Used when Count grows: the filler is neutral for the operation, 1 for Mul,
					/// Div or Pow and 0 otherwise. For example, raising a mul from 2 to 3 operands
					/// appends the constant 1.
					/// </summary>
					protected override Node<Owner> CreateNew () {
						return new Constant<Owner> (owner.owner, owner.code >= Code.Mul && owner.code <= Code.Pow ? 1 : 0);
					}
				}
				public Binary (Owner owner, Code code) : this (owner, code, new Input<Owner>(owner)) {}
				/// <summary>
				/// The given operand comes first and a neutral constant is added, so every binary
				/// starts with two operands.
				/// </summary>
				public Binary (Owner owner, Code code, Node<Owner> first) : this (owner, code, new Node<Owner>[] {first, new Constant<Owner>(owner,code >= Code.Mul && code <= Code.Pow ? 1 : 0)}) {}
				public Binary (Owner owner, Code code, params Node<Owner>[] nodes) : base (owner, code) {
					this.nodes = new NodeList (this);
					foreach (var nd in nodes) this.nodes.Add (nd);
				}

				[Solvario.Display("Value Count","Počet hodnot")]
				[Solvario.Default(2)]
				[Solvario.XmlA("count")]
				public int Count {
					get { return nodes.Count; }
					set {
						// Values below 2 or equal to the current count are ignored. Growing
						// appends filler constants and shrinking removes from the end, with the
						// Update flag set around the whole batch.
						if (value < 2 || value == Count) return;
						nodes.Update = true;
						while (value > nodes.Count)	nodes.AddNew ();
						while (value < nodes.Count)	nodes.RemoveAt (nodes.Count-1);
						nodes.Update = false;
					}
				}
				protected override Node<Owner> Morph (Code code) {
					if (code >= Code.Sum && code <= Code.Avg)
						return this;
					return base.Morph (code);
				}
				/// <summary>
				/// With the multi bit clear there are exactly two operands and no count byte. With
				/// it set, a count byte comes first. For example, 3 is followed by three nodes.
				/// </summary>
				public override void Read (IO.Stream s) {
					nodes.Clear ();
					if (!multi) {
						nodes.Add (ReadNode<Owner> (owner, s));										// first value
						nodes.Add (ReadNode<Owner> (owner, s));										// second value
						return;
					}
					byte count = ARR.b(s);
					while (count-- > 0) nodes.Add (ReadNode<Owner> (owner, s));
				}
				/// <summary>
				/// The extra byte for the operand count is added only when the count is not 2, the
				/// same condition Write uses.
				/// </summary>
				public override void Prepare(ref int off) {
					off += 1;
					if (nodes.Count != 2) off++;
					foreach (var nd in nodes) nd.Prepare (ref off);
				}
				public override void Write (IO.Stream s) {
					// Sets the high bit when the count is not 2. For example, an average of three
					// values writes 0x8B and then 3.
					ARR.b(s,Count==2 ? (int)code : (int)code|0x80);										// ADD ($400 + fn) type of operation
					if (Count != 2) ARR.b(s,Count);
					foreach (var nd in nodes) nd.Write (s);
				}
				public override string ToString () {
					// Prints as name(a;b), and with more operands as name(a;b;c) and so on.
					if (Count == 2) return string.Format ("{0}({1};{2})", code.ToString().ToLowerInvariant(), nodes[0], nodes[1]);
					var ret = new System.Text.StringBuilder (code.ToString().ToLowerInvariant());
					for (int i=0,sz=nodes.Count; i<sz; i++) {
						ret.Append (i==0 ? '(' : ';');
						ret.Append (nodes[i].ToString ());
					}
					ret.Append (')');
					return ret.ToString ();
				}
			}
		}

		[Solvario.Display("PID Regulator", "PID regulátor")]
		public partial class PidRegul : Device {
			protected readonly Analog output;
			/// <summary>
			/// The regulator reads two monitored analog values by reference and drives the single
			/// output declared above.
			/// </summary>
			protected readonly Monitor.AnalogRef feed,setp;
			protected F flags;
			protected override string acronym { get { return "pid"; }}
		}
	}
}
