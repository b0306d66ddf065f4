/*
 * Describes a logic-input record and the expander pins and expander that sit beside it in the same
 * level model. Each part is edited through attributed properties and written to a binary stream.
 * LogicInput combines two Source inputs with an operation. Its two time filters, the inversion and
 * change options, the operation and the output options are packed into one shared ushort flag
 * word, flg, which both Source objects edit through their owner. Prepare must run on every logic
 * record before Write: it assigns offsets and chains each record to the next through root.wrctx.
 * IoExpander owns eight ExtIo pins, and its Kind setter reassigns every pin's mode and rebuilds
 * the pins' tree nodes.
 */
#pragma warning disable 1591

using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using Solvario;

namespace Level
{
public partial class C7 : Notifying.WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7
{
	public partial class LogicInput : Logic, IUserCreated
	{
		/// <summary>
		/// Timer values are stored as whole milliseconds in a uint. The getter scales back to
		/// seconds, and the setter multiplies by 1000 and truncates, so 1.5 s is stored as 1500 and
		/// 0.0004 s becomes 0. The next three properties work the same way.
		/// </summary>
		[Default(0.0)]
		[XmlA("up"), Display("Hi-level Settle [s]", "Doba přechodu do 1 [s]")]
		[ExtendHelp]
		public double SettleUp { get { return up*.001d; } set { Set("SettleUp", ref up, (uint)(value*1000d)); } }
		
		[Default(0.0)]
		[XmlA("down"), Display("Lo-level Settle [s]", "Doba přechodu do 0 [s]"), Grid(Odd=false)]
		[ExtendHelp]
		public double SettleDown { get { return down*.001d; } set { Set("SettleDown", ref down, (uint)(value*1000d)); } }

		[Default(0.0)]
		[XmlA("hiex"), Display("Hi-level Extension [s]", "Prodloužení 1 [s]")]
		[ExtendHelp]
		public double ExtendHi { get { return hiex*.001d; } set { Set("ExtendHi", ref hiex, (uint)(value*1000d)); } }

		[Default(0.0)]
		[XmlA("loex"), Display("Lo-level Extension [s]", "Prodloužení 0 [s]"), Grid(Odd=false)]
		[ExtendHelp]
		public double ExtendLo { get { return loex*.001d; } set { Set("ExtendLo", ref loex, (uint)(value*1000d)); } }
		


		[ReadOnly(true), XmlE("src"), Display("First Input", "První vstup")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Source Source1 { get { return src; } }
		
		[Default(O.None)]
		[XmlA("op"), Display("Operation", "Operace")]
		public O Type
		{
			// The operation is read by shifting the flag word right by 10, so 0x0805 yields 2
			// (Or). The setter clears bits 10–11 (mask F.Xor, 0x0C00) and ORs in value<<10, so Xor
			// becomes 0x0C00.
			get { return (O)(byte)((ushort)flg >> 10); }
			set { Set<F>("Type", ref flg, (F)((ushort)(flg&~F.Xor) | ((byte)value<<10))); }
		}
		
		[ReadOnly(true), XmlE("src2"), Display("Second Input", "Druhý vstup")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Source Source2 { get { return src2; } }
		

		[XmlNo, Default((object)null)]
		[Display("Output", "Výstup"), RefOutput.Direct(true), Grid(Refresh="OutputGroup")]
		public InOut Output
		{
			get { return output; }
			// Assigning an output also decides the record layout: an empty output gives K.OLD,
			// anything else K.NEW. Write and MinimalVersion both depend on this.
			set { output.Set(value); kind = output.IsEmpty ? K.OLD : K.NEW; }
		}
		
		/// <summary>Name for temporary storage.</summary>
		[XmlA("output"), Default("")]
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never)]
		public string OutputName { get { return output.Name; } set { output.Name = value; } }

		[XmlA("outgrp"), Default((byte)255)]
		[TypeConverter(typeof(GroupConverter))]
		[Display("Output To Group", "Výstup do skupiny"), Grid(Refresh="Output",Odd=false)]
		[GroupOutputWarning]
		public byte OutputGroup
		{
			get { return output.Group; }
			set { output.Group = value; kind = output.IsEmpty ? Logic.K.OLD : Logic.K.NEW; }
		}

		[XmlA("outActive"), Default(true)]
		[Display("Use Active Level", "Dle aktivní úrovně"), Grid(Odd=false)]
		public bool Active { get { return (flg&F.OutActive)!=0; } set { Set<F>("Active", ref flg, value?flg|F.OutActive:flg&~F.OutActive); } }
		
		[XmlA("outInvert"), Default(false)]
		[Display("Invert Output", "Negovaný výstup"), Grid(Odd=false)]
		public bool Invert { get { return (flg&F.OutInvert)!=0; } set { Set<F>("Invert", ref flg, value?flg|F.OutInvert:flg&~F.OutInvert); }}
		
		[XmlNo, Browsable(false)]
		public override ushort MinimalVersion { get { return (ushort)FireMath.Max(minver, src.MinimalVersion, src2.MinimalVersion, kind==K.OLD ? 0x1f5 : 0x1a1); } }
		

		/// <summary>
		/// Reads fields in the same order Write emits them, starting at the flag word: flags, both
		/// sources, both handlers, then the four timers in milliseconds. The header and output part
		/// are not read here.
		/// </summary>
		public override void Read(Stream s)
		{
			flg = (F)s.w();
			src.Read(s);
			src2.Read(s);
			onHigh.Read(s);
			onLow.Read(s);
			up = s.u();
			down = s.u();
			hiex = s.u();
			loex = s.u();
		}
		
		public override void Prepare(ref int off)
		{
			// Adjusts off first, so the offset linked into the chain below is the one this record
			// is laid out at.
			PrepareAdjust4(ref off);
			kind = output.IsEmpty ? K.OLD : K.NEW;

			// Patches the previous logic record's next-offset, truncated to ushort, to point at
			// this record. nxoff stays 0 until a later logic record patches it, so the last record
			// in the chain ends with 0.
			if (root.wrctx.prevLogic != null) root.wrctx.prevLogic.nxoff = (ushort)off;
			if (root.wrctx.fstLogic == null) root.wrctx.fstLogic = this;
			root.wrctx.prevLogic = this;
			nxoff = 0;

			// Reserves a fixed 60 bytes for this record.
			off += 3*20;
		}

		public override void Write(Stream s)
		{
			s.b(OID.LOGIC).str(name, 8).b(0);   // type
			s.w(nxoff).u(0);
			// kind is recomputed here because Output may have changed after Prepare. For OLD
			// records, a running counter is written and post-incremented, so such records get
			// consecutive numbers in write order.
			kind = output.IsEmpty ? K.OLD : K.NEW;
			if (kind == K.OLD) s.b(root.wrctx.logic++);
			else output.Write(s);
			s.b((byte)kind).w((ushort)flg);
			// atoms
			src.Write(s);
			src2.Write(s);
			onHigh.Write(s);
			onLow.Write(s);
			s.u(up).u(down).u(hiex).u(loex);
			// Four zero words are written after the timers.
			s.u(0).u(0).u(0).u(0);
		}

		protected override void SetNodeIndex()		{ SetNodeIndex(4); }

		public override string ToString()
		{
			Program onLow = OnLow, onHigh = OnHigh;
			StringBuilder sb = new StringBuilder();
			// Produces text such as "↑P1↓P2 A and B → Out". With Type None it returns after the
			// first source, and neither src2 nor the output is shown.
			if (onHigh != null) sb.add("↑").add(onHigh.Name);
			if (onLow != null)  sb.add("↓").add(onLow.Name);
			sb.space(src.ToString());
			switch (Type)
			{
				case O.None: return sb.ToString();
				case O.And:  sb.add(" and "); break;
				case O.Or:   sb.add(" or ");  break;
				case O.Xor:	 sb.add(" xor "); break;
			}
			sb.add(src2.ToString());
			if (!output.IsEmpty) sb.add(" → {0}", output);
			return sb.ToString();
		}

		/// <summary>
		/// Forwards the type change to both sources.
		/// </summary>
		internal void xutype(UT utype, UT old)
		{
			src.xutype(utype, old);
			src2.xutype(utype, old);
		}

		/// <summary>
		/// A single help text shared by all four timer properties through the [ExtendHelp]
		/// attribute.
		/// </summary>
		public class ExtendHelp : HelpAttribute
		{ public ExtendHelp() : base("Logic inputs have two time-filters embedded. "+
			"Hi-level extension is the same as lo-level settle time. "+
			"Lo-level extension is the same as hi-level settle time, but extending comes first (this filter is closer to input), settling comes next (this filter is closer to output). "+
			"We can use setting 10,120,4,0 for explanation of usage with motion sensor producing signal changes for each vibration. "+
			"Each change is seen as short spike of logic 1 immediatelly followed by logic 0. "+
			"This signal will become logic 1 of at least 4s, thanks to hi-level extension. "+
			"It will become continuous logic 1 if the changes come with intervals not longer than 4s. "+
			"Such signal enters second time-filter wich reacts with delay of 10s for lo-to-high transition and will therefore output logic 1 if there were vibration spikes in time frame of at least 6s (10-4) with spikes with atmost 4s inbetween (that requires at least three spikes, e.g. in times 0s, 3s and 6s). "+
			"The output will fall again to logic 0 whenever there is absolutely no pulse for 124s (120+4).",

			  "Logické vstupy umožňují zařadit dva časové filtry. "+
			  "Doba přechodu do 1 je totéž co prodloužení 0, obráceně je pak doba přechodu do 0 totéž co prodloužení 1, ale prodlužování se provádí první (tento časový filtr je tedy blíže vstupu), zpoždění přechodu až následně (tento filtr je blíže výstupu). "+
			  "K pochopení můžeme použít nastavení 10,120,4,0 pro senzor pohybu, který mění signál při otřesu. "+
			  "Každá změna signálu je pak brána jako kratičký zákmit do logické 1 a okamžitý pád do logické 0. "+
			  "Díky nastavení 4 pro prodloužení 1 se tento signál po průchodu prvním filtrem změní na signál s logickou 1 délky nejméně 4s s počátkem při zákmitu. "+
			  "Pokud dochází k zákmitům s maximálním odstupem 4s, pak do dalšího filtru vstupuje pouze vyhlazená logická 1. "+
			  "Následný filtr reaguje se zpožděním 10s, přejde tedy do logické 1, pokud docházelo k vibracím alespoň 6s (10-4) s odstupem maximálně 4s (jsou tedy potřeba minimálně tři, např. v časech 0s, 3s a 6s). "+
			  "Do logické 0 pak stav spadne pokud nepřijde jediný pulz po dobu 124s (120+4).") {} }

		/// <summary>
		/// One class serves both inputs. The second flag selects the Neg2/Chg2 bits instead of
		/// Neg/Chg in the owner's flag word, so the source keeps no flag state of its own.
		/// </summary>
		[Props("Invert,Change,..")]
		public class Source : Logic.Source, IXmlOptional
		{
			protected bool second;
			internal Source(LogicInput owner, bool second)
				: base(owner, second ? "Source2" : "Source1") { this.second = second; }
			
			protected LogicInput Owner { get { return (LogicInput)owner; } }
			/// <summary>
			/// Returns the sibling source of the same owner; Hook uses it to pair polygons.
			/// </summary>
			protected Source Other { get { return second ? Owner.Source1 : Owner.Source2; } }

			[Display("Invert", "Invertuj"), Default(false)]
			[XmlA("neg")]
			public bool Invert
			{
				get { return (Owner.flg & (second ? F.Neg2 : F.Neg)) != 0; }
				set { Set<F>("Invert", ref Owner.flg, value ? Owner.flg|(second?F.Neg2:F.Neg) : Owner.flg&~(second?F.Neg2:F.Neg)); }
			}
			[Display("Changes", "Změny"), Default(false)]
			[XmlA("chg")]
			public bool Change
			{
				get { return (Owner.flg & (second ? F.Chg2 : F.Chg)) != 0; }
				set { Set<F>("Change", ref Owner.flg, value ? Owner.flg|(second?F.Chg2:F.Chg) : Owner.flg&~(second?F.Chg2:F.Chg)); }
			}

			protected override void SetTextValue(string value)
			{
				// Parses the prefixes in the order ToString writes them: "x:" is outermost and is
				// checked first, then "!".
				if (value.StartsWith("x:")) { Change = true; value = value.Substring(2).TrimStart(); } else Change = false;
				// A prefix that is absent resets its flag to false, so plain text clears both
				// options. Example: "x: ! door" sets Change, leaves "! door", then sets Invert and
				// passes "door" to the base parser.
				if (value.StartsWith("!")) { Invert = true; value = value.Substring(1).TrimStart(); } else Invert = false;
				base.SetTextValue(value);
			}
			
			public override string ToString()
			{
				string text = base.ToString();
				// Builds the inverse of SetTextValue. With both flags set, "door" becomes "x:!
				// door", which parses back to the same flags and text.
				if (Invert) text = "! " + text;
				if (Change) text = "x:" + text;
				return text;
			}
			
			[Browsable(false)]
			public override bool IsDefault { get { return !Invert && !Change && obj==null && off==0; } }
			protected override void Unhook()
			{
				// Before unhooking, breaks the polygon's pairing on both sides. The polygon's
				// logic link is cleared only if it points at this owner, so a link to another
				// logic is kept.
				GpsPoly poly = obj as GpsPoly;
				if (poly != null)
				{
					if (poly.paired != null) { poly.paired.paired = null; poly.paired = null; }
					if (poly.logic == Owner) poly.logic = null;
				}

				base.Unhook();
			}
			
			protected override void Hook()
			{
				// After the base hook, links the polygons of both sources to each other and to the
				// owner. If only one source holds a polygon, its paired is set to null.
				base.Hook();
				GpsPoly poly = obj as GpsPoly;
				GpsPoly other = Other.obj as GpsPoly;
				if (poly != null)
				{
					poly.paired = other;
					poly.logic = Owner;
				}
				
				if (other != null)
				{
					other.paired = poly;
					other.logic = Owner;
				}
			}
		}
		
		/// <summary>
		/// Bit layout of the flag word. Bits 0–3 hold the per-source change and invert flags. Bits
		/// 4–5 hold a two-value initial-state field, Lo/Hi/Signal/Silent. Bits 8–9 hold the output
		/// options and bits 10–11 the operation. Bits 12–15 are F4..F1.
		/// </summary>
		[Flags]
		public enum F : ushort
		{
			Chg = 0x0001, Chg2 = 0x0002, Neg = 0x0004, Neg2 = 0x0008,
			IniLo = 0x0000, IniHi = 0x0010, IniSignal = 0x0020, IniSilent = 0x0030,
			
			OutActive = 0x0100, OutInvert = 0x0200,
			
			/// <summary>
			/// These values equal the O values shifted left by 10, matching the Type accessor.
			/// </summary>
			Wire = 0x0000, And = 0x0400, Or = 0x0800, Xor = 0x0C00,
			
			F1 = 0x8000, F2 = 0x4000, F3 = 0x2000, F4 = 0x1000
		}
		
		public enum O : byte
		{
			[Display("None", "Žádná", "none")]
			None = 0,
			[Display("And (both=1)", "And (zároveň)", "and")]
			And = 1,
			[Display("Or (one=1)", "Or (nebo)", "or")]
			Or = 2,
			[Display("Xor (different)", "Xor (non-ekvivalence)", "xor")]
			Xor = 3
		}
	}

	#region IoExpander
	
	/// <summary>
	/// One pin of an IoExpander. Its record is 24 bytes, and it holds its own mode, an
	/// initial-value field and edge handlers. The dex field is marked NonSerialized.
	/// </summary>
	public class ExtIo : InOut
	{
		[NonSerialized]
		protected internal IoExpander dex;
 
		protected byte idx;
		protected internal MODE mode;
		protected ushort flg;
		protected readonly Ref<Program> onLow, onHigh;

		protected override string acronym { get { return "xio"; } }
		public override string GetUniqueName<T>(Dictionary<string,T> space) { return GetUniqueName(space, AddOne.Yes); }
		
		public ExtIo(IoExpander dex, byte idx) : this(dex, idx, MODE.Input) { }
		
		public ExtIo(IoExpander dex, byte idx, MODE mode)
		{ list = this.dex = dex; this.idx = idx; this.mode = mode; onLow = new Ref<Program>(this, "OnLow"); onHigh = new Ref<Program>(this, "OnHigh"); }
		
		public override void Prepare(ref int off)		{ this.off = off; off += 24; }
		/// <summary>
		/// Discards the header fields and the stored pin index, because idx is fixed by the
		/// constructor. Keeps the name, mode, flags and handlers.
		/// </summary>
		public override void Read(Stream s)
		{
			s.b(); Name = s.str(8); // type
			s.b();
			s.w();
			s.u(); // zero
			s.b(); // idx
			mode = (MODE)s.b();
			flg = s.w();
			onHigh.Read(s);
			onLow.Read(s);
		}

		public override void Write(Stream s)
		{
			// Writes the owning expander's offset dex.off as a back-reference, next to the pin
			// index and mode.
			s.b(OID.XIO).str(name, 8).b(0).w(dex.off).u(0);
			s.b(idx).b((byte)mode);
			s.w(flg);
			onHigh.Write(s);
			onLow.Write(s);
		}
		
		public override string ToString()
		{
			if (mode == MODE.Off) return "-";
			
			Program onLow = OnLow, onHigh = OnHigh;
			StringBuilder sb = new StringBuilder();
			switch (mode)
			{
				// Input, and any other mode not listed, is shown as "IN".
				default: sb.add("IN "); break;
				case MODE.Output0: sb.add("Q0 "); break;
				case MODE.Output1: sb.add("Q1 "); break;
			}
			if (onHigh != null) sb.add("↑").add(onHigh.Name);
			if (onLow != null)  sb.add("↓").add(onLow.Name);
			return sb.ToString();
		}

		[XmlA("mode"), Default(MODE.Input)]
		[Display("Mode", "Režim")]
		public MODE Mode
		{
			get { return mode; }
			set
			{
				// Through the property, a pin can only switch between the two output modes; any
				// other current or requested mode is ignored silently. Other changes go through
				// setMode, which IoExpander.Kind calls.
				if (mode != MODE.Output0 && mode != MODE.Output1) return;
				if (value != MODE.Output0 && value != MODE.Output1) return;
				Set<MODE>("Mode", ref mode, value);
			}
		}

		internal void setMode(MODE value)
		{
			MODE om = mode;
			// Stops if the mode did not change, because Set returned false.
			if (!Set<MODE>("Mode", ref mode, value)) return;
			// InvokeDisposed is called only when the pin leaves an output mode.
			if ((om == MODE.Output0 || om == MODE.Output1) && mode != MODE.Output0 && mode != MODE.Output1) InvokeDisposed();
			IniVal = value == MODE.Output0 ? Logic.I.Hi : Logic.I.Lo;
			// Entering Off removes the pin's name from root.space and blanks it, and leaving Off
			// assigns a fresh unique name. This is skipped while the pin has no root.
			if (root != null && (mode == MODE.Off) != (om == MODE.Off))
			{
				if (mode == MODE.Off)
				{
					root.space.Remove(name);
					name = "";
				}
				else Name = GetUniqueName(root.space);
			}
		}

		/// <summary>
		/// Tree icon index: 1 for input, 3 for either output mode, 0 otherwise.
		/// </summary>
		protected override void SetNodeIndex()		{ SetNodeIndex(mode==MODE.Input?1 : mode==MODE.Output0 || mode==MODE.Output1?3 : 0); }
		
		[XmlA("ini"), Display("After Reset", "Po resetu")]
		public Logic.I IniVal { get { return (Logic.I)((flg>>4) & 3); } set { if (mode == MODE.Input && (byte)value > 1) return; Set<ushort>("IniVal", ref flg, (ushort)((flg&~0x0030) | ((byte)value<<4))); } }

		[XmlNo, Default((object)null)]
		[Display("When going high", "Při vzestupné hraně", XX="onhigh")]
		public Program OnHigh { get { return onHigh; } set { onHigh.Set(value); } }

		[XmlA("hi"), Default("")]
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public string OnHighName { get { return onHigh.Name; } set { onHigh.Name = value; } }

		[XmlNo, Default((object)null)]
		[Display("When going low", "Při sestupné hraně", XX="onlow")]
		public Program OnLow { get { return onLow; } set { onLow.Set(value); } }

		[XmlA("lo"), Default("")]
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public string OnLowName { get { return onLow.Name; } set { onLow.Name = value; } }

		[XmlNo, Browsable(false)]
		public override object Parent { get { return dex; } }
		[XmlNo, Browsable(false)]
		public override bool CanDelete { get { return false; } }
		[XmlNo, Browsable(false)]
		public override bool CanAddSibling { get { return false; } }
		[XmlNo, Browsable(false)]
		public override bool IsMovable { get { return false; } }
		public override bool CanMove(bool up) { return false; }
		/// <summary>
		/// Pins are fixed children of their expander, so Move throws and the other structural
		/// operations report false.
		/// </summary>
		public override void Move(bool up) { throw new NotSupportedException(); }
		
		public enum MODE : byte
		{
			[Display("Input", "Vstup", "in")]
			Input = 5,
			[Display("Output Active Low", "Výstup aktivní v 0", "out0")]
			Output0 = 6,
			[Display("Output Active High", "Výstup aktivní v 1", "out1")]
			Output1 = 7,
			[Display("Disabled", "Vypnut", "off")]
			Off = 0xff
		}
	}

	[XmlRoot("expander"), Display("Expander", "Expandér"), XmlItem(typeof(ExtIo)), Editor(typeof(UITypeEditor), typeof(UITypeEditor))]
	[Props("Name,Address,Kind,OnInvalid,FirstInv,OnValid,FirstVal,IosHeader,AnalogOutput,AnalogReference,MainResistor")]
	[XmlProps("Name,Address,Kind,OnInvalidName,FirstInv,OnValidName,FirstVal,AnalogOutput,AnalogReference,MainResistor")]
	public partial class IoExpander : InOut, IFireList<ExtIo>
	{
		protected ulong addr;					// dallas address
		protected K kind;
		protected F flg;
		protected readonly Ref<Program> onInvalid, onValid;
		protected ExtIo[] ios;
		protected float mres = 62;
		protected Monitor.AnalogRef vout, vref;

		protected override string acronym { get { return "dex"; } }

		/// <summary>
		/// Creates eight pins, indexed 0–7, each starting in Input mode, plus the handler and
		/// analog references.
		/// </summary>
		public IoExpander()
		{
			onInvalid = new Ref<Program>(this, "OnInvalid"); onValid = new Ref<Program>(this, "OnValid");
			ios = new ExtIo[8];
			for (byte i = 0;i < 8; i++) ios[i] = new ExtIo(this, i);
			vout = new Monitor.AnalogRef(this, "AnalogOutput");
			vref = new Monitor.AnalogRef(this, "AnalogReference");
		}
		protected override void CloneCore(object it, Type type, object owner)
		{
			base.CloneCore(it, type, owner);
			// Copies properties pin by pin, in enumeration order; copying stops at the shorter of
			// the two sequences.
			IEnumerator<ExtIo> i = GetEnumerator();
			IEnumerator<ExtIo> j = ((IoExpander)it).GetEnumerator();
			while (i.MoveNext() && j.MoveNext()) CopyProps(i.Current, j.Current, false);
		}
		
		protected internal override void UpdateNode()
		{
			if (node == null) return;
			node.Text = GetLongName();
			SetNodeIndex();
			foreach (ExtIo io in this) io.UpdateNode();
		}
		
		protected internal virtual void ResetNode()
		{
			if (node == null) return;
			// Rebuilds the child nodes between BeginUpdate and EndUpdate when a TreeView is
			// attached. Each node's Tag holds its pin.
			TreeView tv = node.TreeView;
			if (tv != null) tv.BeginUpdate();
			node.Nodes.Clear();
			foreach (ExtIo io in this) { (io.node = node.Nodes.Add(io.GetLongName())).Tag = io; io.UpdateNode(); }
			if (tv != null) tv.EndUpdate();
		}

		[XmlA("addr")]
		[Display("Dallas Address", "Dallas adresa"), Dallas.AddressHelp]
		[Default(0UL), TypeConverter(typeof(Dallas.AddressConverter))]
		public ulong Address { get { return addr; } set { Set("Address", ref addr, value); } }

		[XmlA("type")]
		[Display("Type of Expander", "Typ expandéru")]
		[Grid(Refresh="!")]
		[Help("Nonlinear Analog is experimental and may be removed/replaced without further notice/warning.",
			"Nelineární analog je experimentální a může být odstraněn/nahrazen bez dalšího varování.")]
		public K Kind
		{
			get { return kind; }
			set
			{
				// Does nothing when the kind is unchanged. Otherwise it clears both analog
				// references and reassigns pin modes.
				if (!Set<K>("Kind", ref kind, value)) return;
				vout.Set(null);
				vref.Set(null);
				switch(value)
				{
					case K.Out:
					// Out and Analog make all pins active-low outputs. Sem makes pin 0 an input
					// and the rest outputs. RLE makes pins 0–3 outputs and turns pins 4–7 Off,
					// which drops their names. Any other kind makes all pins inputs.
					case K.Analog: for (int i = 0; i < ios.Length; i++) ios[i].setMode(ExtIo.MODE.Output0); break;
					case K.Sem:  ios[0].setMode(ExtIo.MODE.Input); for (int i = 1; i < ios.Length; i++) ios[i].setMode(ExtIo.MODE.Output0); break;
					case K.RLE: for (int i = 0; i < 4; i++) ios[i].setMode(ExtIo.MODE.Output0); for (int i = 4; i < ios.Length; i++) ios[i].setMode(ExtIo.MODE.Off); break;
					default: for (int i = 0; i < ios.Length; i++) ios[i].setMode(ExtIo.MODE.Input); break;
				}
				// Rebuilds the child tree nodes after the pin modes are reassigned.
				ResetNode();
			}
		}

		[XmlNo, Default((object)null)]
		[Display("When invalid", "Při neplatnosti"), Grid(Ex=true)]
		public Program OnInvalid { get { return onInvalid; } set { onInvalid.Set(value); } }

		[XmlA("iact"), Default("")]
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never)]
		public string OnInvalidName { get { return onInvalid.Name; } set { onInvalid.Name = value; } }

		[XmlA("ifst"), Display("After reset", "Po resetu")]
		[Default(true),Grid(Odd=false)]
		public bool FirstInv { get { return (flg&F.Error)==0; } set { Set<F>("FirstInv", ref flg, (F)(value?flg&~F.Error:flg|F.Error)); } }

		[XmlNo, Default((object)null)]
		[Display("When valid", "Při platnosti"), Grid(Ex=true)]
		public Program OnValid { get { return onValid; } set { onValid.Set(value); } }

		[XmlA("vact"), Default("")]
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never)]
		public string OnValidName { get { return onValid.Name; } set { onValid.Name = value; } }

		[XmlA("vfst"), Display("After reset", "Po resetu")]
		[Default(true),Grid(Odd=false)]
		public bool FirstVal { get { return (flg&F.Valid)==0; } set { Set<F>("FirstVal", ref flg, (F)(value?flg&~F.Valid:flg|F.Valid)); } }
	}
	#endregion
}
}
