/*
 * Defines two nested parts of C7. SystemActions exposes a group of program slots: each slot has a
 * Program property for editing and a string property that carries the program's name as an XML
 * attribute, and the class streams a fixed sequence of fields through Read and Write. SysAins
 * presents its system values (sys) and its free/const values (free) as one combined list, with
 * system values first. SysCount and Reset build sys with fixed defaults per index. Prepare and
 * PrepareFree advance a running byte offset, and Write and WriteFree then emit the matching
 * records.
 */
using System;
using System.IO;
using System.Drawing.Design;
using Solvario;

namespace Level
{
	using sd = System.Diagnostics;
	using sc = System.Collections;
	using sl = System.Collections.Generic.List<C7>;
	using st = System.Threading;
	using sm = System.Timers;
	using smc = System.Collections.Specialized;
	using sco = System.Collections.ObjectModel;
	using scg = System.Collections.Generic;
	using sdc = System.ComponentModel.Design.Serialization;
	using sti = System.Runtime.InteropServices;
	using sr = System.Reflection;
	using srs = System.Runtime.Serialization;
	using ssf = System.Windows.Forms;
	using System.Runtime.CompilerServices;
	using System.ComponentModel;




	public partial class C7 : Notifying.WithDirtyFlag, srs.IDeserializationCallback, IMassUpdate, INamed, IC7
	{
		public partial class SystemActions : Params, IClearable
		{
			/// <summary>
			/// The getter returns the slot field, and the setter calls Set on that field instead of
			/// replacing it, so the field object stays the same. XmlNo keeps the Program out of
			/// XML; the companion name property below carries it instead.
			/// </summary>
			[Display("Low Left-Curve", "Mírná levotočivá")]
			[XmlNo] [Default(null)]
			public C7.Program GeLeft1 { get { return geLeft1; } set { geLeft1.Set(value); } }
			/// <summary>
			/// Hidden from the property grid and the editor. It persists the slot as the attribute
			/// "geLeft1" by reading and writing the slot's Name, so loading XML assigns a name to
			/// the existing slot object.
			/// </summary>
			[XmlA("geLeft1")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string GeLeft1Name { get { return geLeft1.Name; } set { geLeft1.Name = value; } }

			/// <summary>
			/// Like the other medium and sharp entries in each group, this one is marked
			/// Grid(Odd=false); the low entries are not.
			/// </summary>
			[Display("Medium Left-Curve", "Střední levotočivá")]
			[XmlNo] [Default(null)]
			[Grid(Odd=false)]
			public C7.Program GeLeft2 { get { return geLeft2; } set { geLeft2.Set(value); } }
			[XmlA("geLeft2")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string GeLeft2Name { get { return geLeft2.Name; } set { geLeft2.Name = value; } }

			[Display("Sharp Left-Curve", "Ostrá levotočivá")]
			[XmlNo] [Default(null)]
			[Grid(Odd=false)]
			public C7.Program GeLeft3 { get { return geLeft3; } set { geLeft3.Set(value); } }
			[XmlA("geLeft3")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string GeLeft3Name { get { return geLeft3.Name; } set { geLeft3.Name = value; } }

			[Display("Low Right-Curve", "Mírná pravotočivá")]
			[XmlNo] [Default(null)]
			public C7.Program GeRight1 { get { return geRight1; } set { geRight1.Set(value); } }
			[XmlA("geRight1")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string GeRight1Name { get { return geRight1.Name; } set { geRight1.Name = value; } }

			[Display("Medium Right-Curve", "Střední pravotočivá")]
			[XmlNo] [Default(null)]
			[Grid(Odd=false)]
			public C7.Program GeRight2 { get { return geRight2; } set { geRight2.Set(value); } }
			[XmlA("geRight2")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string GeRight2Name { get { return geRight2.Name; } set { geRight2.Name = value; } }

			[Display("Sharp Right-Curve", "Ostrá pravotočivá")]
			[XmlNo] [Default(null)]
			[Grid(Odd=false)]
			public C7.Program GeRight3 { get { return geRight3; } set { geRight3.Set(value); } }
			[XmlA("geRight3")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string GeRight3Name { get { return geRight3.Name; } set { geRight3.Name = value; } }

			[Display("Low horizontal force", "Mírná horizontální síla")]
			[XmlNo] [Default(null)]
			public C7.Program GeHoriz1 { get { return geHoriz1; } set { geHoriz1.Set(value); } }
			[XmlA("geHoriz1")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string GeHoriz1Name { get { return geHoriz1.Name; } set { geHoriz1.Name = value; } }

			[Display("Medium horizontal force", "Střední horizontální síla")]
			[XmlNo] [Default(null)]
			[Grid(Odd=false)]
			public C7.Program GeHoriz2 { get { return geHoriz2; } set { geHoriz2.Set(value); } }
			[XmlA("geHoriz2")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string GeHoriz2Name { get { return geHoriz2.Name; } set { geHoriz2.Name = value; } }

			[Display("Sharp horizontal force", "Ostrá horizontální síla")]
			[XmlNo] [Default(null)]
			[Grid(Odd=false)]
			public C7.Program GeHoriz3 { get { return geHoriz3; } set { geHoriz3.Set(value); } }
			[XmlA("geHoriz3")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string GeHoriz3Name { get { return geHoriz3.Name; } set { geHoriz3.Name = value; } }

			[Display("Roadway Bump", "Nerovnost vozovky")]
			[XmlNo] [Default(null)]
			public C7.Program GeZBump { get { return geZBump; } set { geZBump.Set(value); } }
			[XmlA("geZBump")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string GeZBumpName { get { return geZBump.Name; } set { geZBump.Name = value; } }

			[Display("XY Protection", "Blokace XY")]
			[XmlNo] [Default(null)]
			[Grid(Odd=false)]
			public C7.Program GeZProt { get { return geZProt; } set { geZProt.Set(value); } }
			[XmlA("geZProt")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string GeZProtName { get { return geZProt.Name; } set { geZProt.Name = value; } }

			[Display("Unfiltered G-force", "Nefiltrované přetížení")]
			[XmlNo] [Default(null)]
			public C7.Program HighG { get { return highG; } set { highG.Set(value); } }
			[XmlA("highG")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string HighGName { get { return highG.Name; } set { highG.Name = value; } }

			[Display("Unfiltered G-force #2", "Nefiltrované přetížení #2")]
			[XmlNo] [Default(null)]
			[Grid(Odd=false)]
			public C7.Program HighG2 { get { return highG2; } set { highG2.Set(value); } }
			[XmlA("highG2")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string HighG2Name { get { return highG2.Name; } set { highG2.Name = value; } }

			[Display("Unfiltered G-force #3", "Nefiltrované přetížení #3")]
			[XmlNo] [Default(null)]
			public C7.Program HighG3 { get { return highG3; } set { highG3.Set(value); } }
			[XmlA("highG3")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string HighG3Name { get { return highG3.Name; } set { highG3.Name = value; } }

			[Display("Unfiltered G-force #4", "Nefiltrované přetížení #4")]
			[XmlNo] [Default(null)]
			[Grid(Odd=false)]
			public C7.Program HighG4 { get { return highG4; } set { highG4.Set(value); } }
			[XmlA("highG4")] [Default("")] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)]
			public string HighG4Name { get { return highG4.Name; } set { highG4.Name = value; } }

			/// <summary>
			/// Reads fourteen fields in a fixed order, which must stay identical to the order in
			/// Write. The curve, force, bump and G-force slots above are not part of this sequence.
			/// </summary>
			public override void  Read(Stream s)
			{
				reset.Read(s);
				home.Read(s);
				roam.Read(s);
				pwr1lo.Read(s);
				pwr1ok.Read(s);
				pwr2lo.Read(s);
				pwr2ok.Read(s);
				crdlo.Read(s);
				logFull.Read(s);
				inVip.Read(s);
				notVip.Read(s);
				logDel.Read(s);
				logMod.Read(s);
				fstgps.Read(s);
			}

			/// <summary>
			/// Mirrors Read field for field. Reordering, adding or removing a field here requires
			/// the same change in Read, or every later field is read from the wrong position.
			/// </summary>
			public override void  Write(Stream s)
			{
				reset.Write(s);
				home.Write(s);
				roam.Write(s);
				pwr1lo.Write(s);
				pwr1ok.Write(s);
				pwr2lo.Write(s);
				pwr2ok.Write(s);
				crdlo.Write(s);
				logFull.Write(s);
				inVip.Write(s);
				notVip.Write(s);
				logDel.Write(s);
				logMod.Write(s);
				fstgps.Write(s);
			}
		}
		[XmlItem(typeof(Analog), Internal=true)]
		[XmlItem(typeof(SysAins.FreeValue), Internal=true)]
		[Props("SysCount,FreeCount")]
		public partial class SysAins : Device, IBindingList, IClearable
		{
			/// <summary>
			/// Prepare renumbers these entries, and Write emits each entry's off as a word. More
			/// than 64 entries raises MinimalVersion.
			/// </summary>
			protected internal Analog.GlobalList global; // manual references
			/// <summary>
			/// System values whose count SysCount keeps between 2 and 24, except on GC55 and P700
			/// units.
			/// </summary>
			protected internal SysAins.SysList sys;
			protected internal FreeList free;
			[NonSerialized] internal PropertyDescriptor[] props;
			protected override string acronym { get { return "sysains"; } }
			public override bool CanDelete { get { return false; } }
			protected override void  SetNodeIndex() { SetNodeIndex(1); }
			/// <summary>
			/// Stays -1 until PrepareFree records where the free block starts.
			/// </summary>
			internal int freeOff = -1;

			/// <summary>
			/// The lists are created and root is set before SysCount = 13 because the setter reads
			/// root.utype and fills sys. The ListChanged handlers are attached only afterwards, so
			/// the initial fill does not reach listEvent.
			/// </summary>
			protected internal SysAins(C7 root)
			{
				sys = new SysList(this);
				free = new FreeList(this);
				global = new Analog.GlobalList(this);
				name = "sysains";
				this.root = root;
				SysCount = 13;
				sys.ListChanged += listEvent;
				free.ListChanged += listEvent;
			}

			//	Reset SysAins to their default properties.
			public void  Reset()
			{
				// sys.Update is raised for the whole rebuild and dropped at the end. On Is55
				// units, eight fixed entries are added: index 0 becomes "ain1" and index 7 becomes
				// "pwr1". On other units sys is empty at this point, so SysCount = 13 refills it
				// with defaults, unless utype is GC55 or P700, where the setter returns without
				// adding anything.
				sys.Update = true;
				sys.Clear();
				if(root.utype.Is55())
					for(int a = 0;a < 8;a++)
						sys.Add(new Analog(this){ idx=(byte)a, name=(a==7?"pwr1":"ain"+(a+1)), value=float.NaN, ival=float.NaN,
							itmo=6000, vtmo=3000, mul=1, flg=Analog.F.Stay, to=50, width=5, prec=2 });
				else
					SysCount = 13;
				sys.Update = false;
			}

			//	Remove all system values and all free consts.
			public void  Clear()
			{
				// free is emptied first, then Reset rebuilds sys. free.Update stays raised across
				// both steps.
				free.Update = true;
				free.Clear();
				Reset();
				free.Update = false;
			}

			internal void xutype(UT utype, UT old)
			{
				// The values are rebuilt only when the Is55 classification changes, so switching
				// between two types on the same side keeps the current values.
				if(utype.Is55() != old.Is55())
					Reset();
			}

			[XmlA("sys")] [Grid(Refresh="!")] [RefreshProperties(RefreshProperties.All)]
			[Display("Number of System Values [2-24]", "Počet systémových hodnot [2-24]")]
			public int SysCount {
				get { return sys.Count; }
				set {
					// On GC55 and P700 any assignment is ignored, so the sys list keeps whatever
					// Reset built.
					if(root.utype == UT.GC55 || root.utype == UT.P700)
						return;
					// The value is clamped to 2..24; for example, 30 becomes 24 and 0 becomes 2.
					if(value < 2)
						value = 2;
					if(value > 24)
						value = 24;
					sys.Update = true;
					// Slots are created only from the current count upward, so existing slots keep
					// their settings. Each new slot starts with itmo 60000 and vtmo 6000 unless
					// its case overrides them. For example, growing from 13 to 15 adds "temp" (-55
					// to 125) and "bar" (850 to 1100).
					for(int a = sys.Count;a < value;a++) {
						var slot = new Analog(this){ idx=(byte)a, value=float.NaN, ival=float.NaN, itmo=60000, vtmo=6000, mul=1 };
						switch(a) {
						case 0: slot.Name="pwr1"; slot.flg=Analog.F.Stay; slot.ival=0; slot.to=50; slot.itmo=6000; slot.vtmo=3000; slot.width=5; slot.prec=2; break; // AIN1
						case 1: slot.Name="pwr2"; slot.flg=Analog.F.Stay; slot.ival=0; slot.to=50; slot.itmo=6000; slot.vtmo=3000; slot.width=5; slot.prec=2; break; // AIN2
						case 2: slot.Name="speed"; slot.flg=Analog.F.Stay; slot.to=500; slot.width=5; slot.prec=1; break; // speed km/h
						// to, value and ival are all set to positive infinity.
						case 3: slot.Name="spd_inf"; slot.to = slot.value = slot.ival = float.PositiveInfinity; slot.width=5; slot.prec=1; break; // speed km/h infinite on edges
						case 4: slot.Name="speed0"; slot.value = slot.ival = 0; slot.to=500; slot.width=5; slot.prec=1; break; // speed km/h from 0
						case 5: slot.Name="num_sat"; slot.value = slot.ival = 0; slot.to=255; slot.width=2; break; // sat
						// Only m3g gets @add = -1; m3x, m3y and m3z share the same .02 multiplier
						// without an offset.
						case 6: slot.Name="m3g"; slot.from=float.NegativeInfinity; slot.to=float.PositiveInfinity; slot.mul=.02f; slot.@add=-1; slot.width=4; slot.prec=2; break;
						case 7: slot.Name="m3x"; slot.from=float.NegativeInfinity; slot.to=float.PositiveInfinity; slot.mul=.02f; slot.width=4; slot.prec=2; break;
						case 8: slot.Name="m3y"; slot.from=float.NegativeInfinity; slot.to=float.PositiveInfinity; slot.mul=.02f; slot.width=4; slot.prec=2; break;
						case 9: slot.Name="m3z"; slot.from=float.NegativeInfinity; slot.to=float.PositiveInfinity; slot.mul=.02f; slot.width=4; slot.prec=2; break;
						case 10: slot.Name="erpm"; slot.to=10000; slot.width=5; break;
						case 11: slot.Name="pwrout"; slot.flg=Analog.F.Stay; slot.ival=0; slot.to=50; slot.itmo=6000; slot.vtmo=3000; slot.width=5; slot.prec=2; break;
						case 12: slot.Name="wspeed"; slot.flg=Analog.F.Stay; slot.to=500; slot.width=5; slot.prec=1; break;
						case 13: slot.Name="temp"; slot.from=-55; slot.to=125; slot.width=5; slot.prec=1; break;
						case 14: slot.Name="bar"; slot.from=850; slot.to=1100; slot.width=6; slot.prec=1; break;
						case 15: slot.Name="battperc"; slot.to=100; slot.width=3; break;
						case 16: slot.Name="humidity"; slot.to=100; slot.width=3; break;
						case 17: slot.Name="mamps"; slot.flg=Analog.F.Stay; slot.ival=0; slot.from=-3000; slot.to=2000; slot.width=5; break;
						case 18: slot.Name="sysain1"; slot.flg=Analog.F.Stay; slot.ival=0; slot.to=50; slot.itmo=6000; slot.vtmo=3000; slot.width=5; slot.prec=2; break;
						case 19: slot.Name="sysain2"; slot.flg=Analog.F.Stay; slot.ival=0; slot.to=50; slot.itmo=6000; slot.vtmo=3000; slot.width=5; slot.prec=2; break;
						case 20: slot.Name="vsolar"; slot.flg=Analog.F.Stay; slot.ival=0; slot.from=-50; slot.to=50; slot.width=5; slot.prec=2; break;
						case 21: slot.Name="masolar"; slot.flg=Analog.F.Stay; slot.ival=0; slot.from=-3000; slot.to=2000; slot.width=5; break;
						case 22: slot.Name="ehours"; slot.flg=Analog.F.Stay; slot.ival=0; slot.to=200000000; slot.prec=1; break;
						case 23: slot.Name="fuel"; slot.flg=Analog.F.Stay; slot.ival=0; slot.to=256; break;
						}
						sys.Add(slot);
					}
					// Slots are removed from the end, so each remaining index keeps its fixed name
					// and defaults.
					while(sys.Count > value)
						sys.RemoveAt(sys.Count-1);
					sys.Update = false;
				}
			}

			/// <summary>
			/// Read from the XML attribute "count" but never written (XmlNoWrite). It routes to
			/// SysCount, so the clamping and unit-type rules apply.
			/// </summary>
			[XmlA("count")] [XmlNoWrite] [Browsable(false)] [EditorBrowsable(EditorBrowsableState.Never)] [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public int OldXmlCount { get { return SysCount; } set { SysCount = value; } }

			[XmlNo] [Browsable(false)] [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public int Count { // SysAins.Count
				// The total is sys plus free, while the setter changes only free. With 13 system
				// values, setting 20 gives free.Count = 7, and setting 5 gives 0.
				get { return sys.Count + free.Count; }
				set { free.Count = Math.Max(0, value - sys.Count); }
			}

			[XmlA("free")] [Grid(Refresh="!")] [RefreshProperties(RefreshProperties.All)]
			[Display("Number of Free/Const Values", "Počet volných hodnot / konstant")]
			public int FreeCount {
				get { return free.Count; }
				set {
					free.Update = true;
					// Grows through AddNew and shrinks from the end, with free.Update raised for
					// the whole change.
					for(int a = free.Count;a < value;a++)
						AddNew();
					while(free.Count > value)
						free.RemoveAt(free.Count-1);
					free.Update = false;
				}
			}

			/// <summary>
			/// Returns the appended value so callers such as ReadFree can fill it.
			/// </summary>
			public FreeValue AddNew()
			{
				var ain = new FreeValue(this);
				free.Add(ain);
				return ain;
			}

			public void  Add(FreeValue ain) { free.Add(ain); }

			/// <summary>
			/// Yields sys first, then free, in the same order the indexer uses.
			/// </summary>
			public override scg::IEnumerator<Analog> GetEnumerator()
			{
				foreach(var x in sys) yield return x;
				foreach(var x in free) yield return x;
			}

			public Analog this[int index] {
				// Indices below sys.Count select system values; higher indices are shifted into
				// free. With 13 system values, index 15 reads free[2]. The setter always targets
				// free and casts to FreeValue.
				get { return index < sys.Count ? sys[index] : free[index-sys.Count]; }
				set { free[index-sys.Count] = (FreeValue) value; }
			}

			public override void  Prepare(ref int off)
			{
				// Global entries are numbered 0, 1, 2 and so on. The offset then grows by 12 for
				// the header Write emits, by each system value's own size, and by 2 bytes per
				// global entry for the offset words; for example, 5 global entries add 10 bytes.
				int i = 0;
				foreach(var gai in global)
					gai.idx = (byte)i++;
				off += 12; // system sensors
				foreach(var ain in sys) ain.Prepare(ref off);
				off += global.Count << 1; // offsets
			}

			public override void  Write(Stream s)
			{
				// The header is the OID byte, the name in a 9-wide field, the sys count and the
				// global count, which Prepare counts as 12 bytes. Each global entry then emits its
				// off through s.w, matching the two bytes per entry Prepare reserves.
				s.b((byte)OID.SYSAINS).str(name,9).b(sys.Count).b(global.Count);
				foreach(var ain in sys) ain.Write(s);
				foreach(var gai in global) s.w(gai.off);
			}

			public override void  Read(Stream s)
			{
				// Reads 8 characters of name and skips one byte, then reads the count and skips
				// the global-count byte. The global list is not rebuilt here. On GC55 and P700 the
				// count assignment is ignored, so sys keeps its size while the entries are read.
				Name = s.str(8); s.b();
				SysCount = s.b(); s.b();
				foreach(var sa in sys) sa.Read(s);
			}

			internal void  WriteFree(Stream s)
			{
				// The header is the FREEAINS byte, "freeains" in a 9-wide field and the count
				// byte, which PrepareFree counts as 11 bytes.
				s.b((byte)OID.FREEAINS).str("freeains", 9).b(free.Count);
				foreach(var ain in free) ain.Write(s);
			}

			internal void  PrepareFree(ref int off)
			{
				// The start offset is recorded before it is advanced by the header and by each
				// free value's size.
				freeOff = off;
				off += 11;
				foreach(var ain in free) ain.Prepare(ref off);
			}

			internal void  ReadFree(Stream s)
			{
				// Skips the 9-byte name field, reads the count byte and appends one new FreeValue
				// per entry. Values already in free are kept, not replaced.
				s.skip(9);
				for(int i = 0, n = s.b();i < n;i++)
					AddNew().Read(s);
			}

			[XmlNo] [Browsable(false)]
			public override ushort MinimalVersion { get { return global.Count > 64 ? (ushort)999 : base.MinimalVersion; } }
			[XmlNo] [Browsable(false)] [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public Analog.GlobalList Global { get { return global; } }

			public override string ToString()
			{
				// Appends "[too many!]" when the global count exceeds 64, the same limit used by
				// MinimalVersion.
				return global.Count <= 64
					? STR.Invariant("sys:{0} free:{1} all:{2}", sys.Count, free.Count, global.Count)
					: STR.Invariant("sys:{0} free:{1} all:{2} [too many!]", sys.Count, free.Count, global.Count);
			}

			//	IList implementation
			int System.Collections.IList.Add(object value)
			{
				// The returned index is the combined count before the add, which is the new item's
				// position in the combined list.
				var ain = (FreeValue)value;
				int index = Count;
				free.Add(ain);
				return index;
			}

			bool System.Collections.IList.Contains(object value)
			{
				var ain = (Analog)value;
				// A non-FreeValue becomes null in the free lookup, so only sys can match it.
				return sys.Contains(ain) || free.Contains(ain as FreeValue);
			}

			int System.Collections.IList.IndexOf(object value)
			{
				var ain = (Analog)value;
				// sys is searched first. A match in free is shifted by sys.Count; -1 is returned
				// unchanged when the value is in neither.
				int index = sys.IndexOf(ain);
				if(index >= 0) return index;
				index = free.IndexOf(ain as FreeValue);
				return index < 0 ? index : sys.Count + index;
			}

			object System.Collections.IList.this[int index]
			{
				get { return this[index]; }
				set { this[index] = (Analog)value; }
			}

			void System.Collections.IList.Insert(int index, object value)
			{
				// The combined index is converted to a free index, so inserts happen only among
				// free values.
				var ain = (FreeValue)value;
				free.Insert(index - sys.Count, ain);
			}

			bool System.Collections.IList.IsFixedSize { get { return false; } }

			bool System.Collections.IList.IsReadOnly { get { return false; } }

			void System.Collections.IList.Remove(object value)
			{
				var ain = (FreeValue)value;
				free.Remove(ain);
			}

			void System.Collections.IList.RemoveAt(int index)
			{
				// Like Insert, the combined index is shifted by sys.Count into free.
				free.RemoveAt(index - sys.Count);
			}

			/// <summary>
			/// free is copied directly after sys, keeping the same order as the enumerator and the
			/// indexer.
			/// </summary>
			void System.Collections.ICollection.CopyTo(Array array, int index)
			{
				((System.Collections.ICollection)sys).CopyTo(array, index);
				((System.Collections.ICollection)free).CopyTo(array, index + sys.Count);
			}

			bool System.Collections.ICollection.IsSynchronized { get { return false; } }

			/// <summary>
			/// sys serves as the synchronization root.
			/// </summary>
			object System.Collections.ICollection.SyncRoot { get { return sys; } }

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public event ListChangedEventHandler ListChanged;
		}
	}
}
