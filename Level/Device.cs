/*
 * Defines timing settings, an expander of inputs and outputs, and an extended configuration
 * record, each with a binary stream form. CrConfig holds a byte threshold and values in hundredths
 * of a second. It converts to and from text, and has a drop-down editor that previews sixteen
 * computed delays. IoExpander owns a fixed set of ExtIo children whose count follows its kind. It
 * passes root, deserialization, deletion and disposal down to them, and places them after its own
 * header when reading, writing and sizing. CFGEXT is a packed struct copied byte for byte, whose
 * action offsets are synced with root.sysact on read and write.
 */
#region Using
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Serialization;

using Solvario;
using static Solvario.Notifying;
#endregion

namespace Level {
	public partial class C7: WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7 {
		#region Crono
		public partial struct CrConfig {
			/// <summary>
			/// Threshold in bytes, kept as a whole number; the fields below hold hundredths, which
			/// ToString and the editor multiply by 0.01 to show seconds or factors.
			/// </summary>
			public uint bytes;
			public int delay;
			public int linear;
			public int quadratic;
      /// <summary>
      /// first and maximal are unsigned, so the parser and editor cast to uint; in the editor
      /// preview a zero means the value is not applied.
      /// </summary>
      public uint first;
      public uint maximal;

      /// <summary>
      /// Zero defaults leave first and maximal unset, so the preview keeps its computed first
      /// attempt and applies no cap.
      /// </summary>
      public void Set(uint bytes, int delay, int linear = 0, int quadratic = 0, uint first = 0, uint maximal = 0) {
				this.bytes = bytes;
				this.delay = delay;
				this.linear = linear;
				this.quadratic = quadratic;
        this.first = first;
        this.maximal = maximal;
      }

			/// <summary>
			/// Consumes bytes, delay, linear and quadratic in this order, matching Write; first and
			/// maximal are not part of the stream and keep their current values.
			/// </summary>
			public void Read(Stream s) {
				bytes = ARR.u(s);
				delay = ARR.i(s);
				linear = ARR.i(s);
				quadratic = ARR.i(s);
			}

			public void Write(Stream s) {
				// Each ARR call returns what the next call writes to, so the nesting writes bytes
				// first and quadratic last.
				ARR.i(ARR.i(ARR.i(ARR.u(s, bytes), delay), linear), quadratic);
			}

			public override string ToString() {
				// Emits the text the parsing constructor accepts: hundredths shown as decimals
				// with B, s, * and ** markers that parsing strips again, so delay 150 prints as
				// 1.5s.
				return Lang.lfmt("{0:D}B {1:G10}s *{2:G10} **{3:G10} {4:G10}s {5:G10}s", bytes, delay * 0.01, linear * 0.01, quadratic * 0.01, first * 0.01, maximal * 0.01);
			}

			/// <summary>
			/// Replaces the whole struct at once, so a parse that throws leaves every field
			/// unchanged.
			/// </summary>
			public void Parse(string s) { this = new CrConfig(s); }

			public CrConfig(string s) {
				var buf = STR.SplitByWhite(s);
        // Three to six whitespace-separated tokens are required; absent fourth to sixth values
        // become zero.
        if (buf.Length < 3 || buf.Length > 6) Throw.Arg("Three to six numbers expected [min bytes, delay, linear, quadratic, first, maximal]");
        // Unit markers are optional, so both 100B and 100 parse; "100B 1.5s *0.25 **0 2s 10s"
        // yields the tokens 100, 1.5, 0.25, 0, 2 and 10.
        if (buf[0][buf[0].Length - 1] == 'B') buf[0] = buf[0].Substring(0, buf[0].Length - 1);
				if (buf[1][buf[1].Length - 1] == 's') buf[1] = buf[1].Substring(0, buf[1].Length - 1);
				if (buf.Length > 2 && buf[2][0] == '*') buf[2] = buf[2].Substring(1);
				// One or two leading stars are accepted here, so both the ** written by ToString
				// and a single * parse.
				if (buf.Length > 3 && buf[3][0] == '*') buf[3] = buf[3].Substring((buf[3].Length > 1 && buf[3][1] == '*') ? 2 : 1);
				if (buf.Length > 4 && buf[4][buf[4].Length - 1] == 's') buf[4] = buf[4].Substring(0, buf[4].Length - 1);
				if (buf.Length > 5 && buf[5][buf[5].Length - 1] == 's') buf[5] = buf[5].Substring(0, buf[5].Length - 1);

				// bytes is parsed as an integer, so a decimal or negative value throws; the other
				// tokens go through Lang.pfloat.
				var b0 = uint   .Parse (buf[0]);
				var b1 = Lang.pfloat(buf[1]);
				var b2 = buf.Length <= 2 ? 0 : Lang.pfloat(buf[2]);
				var b3 = buf.Length <= 3 ? 0 : Lang.pfloat(buf[3]);
        var b4 = buf.Length <= 4 ? 0 : Lang.pfloat(buf[4]);
				var b5 = buf.Length <= 5 ? 0 : Lang.pfloat(buf[5]);

				bytes     = b0;
				// Scales to hundredths and rounds to the nearest, so "1.239s" becomes 124 and the
				// last digit is lost.
				delay     = (int)Math.Round(b1 * 100.0);
				// From the example, 0.25 becomes linear 25 and 0 becomes quadratic 0.
				linear    = (int)Math.Round(b2 * 100.0);
				quadratic = (int)Math.Round(b3 * 100.0);
        // From the example, 2 and 10 become first 200 and maximal 1000.
        first     = (uint)Math.Round(b4 * 100.0);
        maximal   = (uint)Math.Round(b5 * 100.0);
      }

			public bool IsEmpty { get { return
				bytes == 0 && delay == 0 && linear == 0 && quadratic == 0 && first == 0 && maximal == 0
			; } }

			public partial class Editor: UITypeEditor {
				/// <summary>
				/// The value is edited in a drop-down panel under the grid cell, not in a modal
				/// dialog.
				/// </summary>
				public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.DropDown;

				/// <summary>
				/// Only string values are edited; any other value, or a host without the editor
				/// service, is returned unchanged. The box parses the string, so unparsable text
				/// throws here. The result is the box's text form when accept is set, otherwise the
				/// original value.
				/// </summary>
				public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
					var str = value as string; if (str == null) return value;
					var svc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService)); if (svc == null) return value;
					var c = new EditBox(svc, str);
					// Blocks until the drop-down closes, so accept is read only after the user has
					// finished.
					svc.DropDownControl(c);
					return c.accept ? c.ToString() : value;
				}

				/// <summary>
				/// One labelled row holding a text box and a track bar that mirror each other; the
				/// label sits at x 0, the box at 106 and the bar from 172.
				/// </summary>
				class EditLine: Control {
					Label lbl;
					TextBox box;
					TrackBar bar;
					/// <summary>
					/// When true the value is shown as a plain integer; otherwise the bar holds
					/// hundredths and the box shows seconds, so bar 150 shows 1.5.
					/// </summary>
					bool bytes;

					public EditLine(string label, int value, int from, int to, bool bytes) {
						this.bytes = bytes;
						Controls.AddRange(new Control[] {
							lbl = new Label { Text = label, Width = 100, TextAlign = ContentAlignment.MiddleLeft },
							box = new TextBox { Text = bytes ? value.ToString() : (value * 0.01).ToString(), Left = 106, Width = 60 },
							bar = new TrackBar { Minimum = from, Maximum = to, Value = value, Left = 172 }
						});
						bar.ValueChanged += barValueChanged;
						box.TextChanged  += boxTextChanged;
					}

					public int Value { get { return bar.Value; } }

					/// <summary>
					/// Subscribers attach to the bar's own event, so they hear changes from
					/// dragging and from typed text that reaches the bar.
					/// </summary>
					public event EventHandler ValueChanged { add { bar.ValueChanged += value; } remove { bar.ValueChanged -= value; } }

					void barValueChanged(object sender, EventArgs e) { box.Text = bytes ? bar.Value.ToString() : (bar.Value * 0.01).ToString(); }
					/// <summary>
					/// Unparsable text is ignored. A value outside the bar's Minimum and Maximum
					/// makes the setter throw, which is swallowed, so the bar keeps its last value.
					/// In seconds mode the number is rounded to hundredths, so typing 1.5 sets 150.
					/// </summary>
					void boxTextChanged(object sender, EventArgs e) {
						float f;
						if (!FltConverter.Convert(box.Text, out f)) return;
						try { bar.Value = bytes ? (int)f : (int)Math.Round(f * 100); } catch { }
					}

					/// <summary>
					/// Height follows the text box, so EditBox can size itself from a single line.
					/// </summary>
					public override Size GetPreferredSize(Size proposedSize) { return new Size(proposedSize.Width, box.GetPreferredSize(proposedSize).Height); }

					protected override void OnLayout(LayoutEventArgs levent) {
						// Stretches the bar to stop 6 pixels short of the right edge, at the box's
						// height.
						bar.SetBounds(172, 0, this.Width - 178, box.Height);
						base.OnLayout(levent);
					}
				}

				partial class EditBox: Control {
					IWindowsFormsEditorService win;
					EditLine bytes, delay, linear, quadratic, first, maximal;
					TextBox output;
					Button bset, bnot;
					/// <summary>
					/// Working value: parsed from the incoming string, then rebuilt from the lines
					/// on each change.
					/// </summary>
					internal CrConfig cfg;
					internal bool accept;

					internal EditBox(IWindowsFormsEditorService win, string str) {
						this.win = win;
						cfg = new CrConfig(str);
						// Ranges are in each line's units: bytes up to 1048576; delay, first and
						// maximal up to 360000 hundredths (3600 s); linear down to -600 s and
						// quadratic down to -60 s.
						var 
						ls = bytes     = new EditLine(Lang.cz ? "Bajtů" : "Bytes", (int)cfg.bytes, 0, 1048576, true);
						Controls.AddRange(
						new Control[] {
							ls,
						  delay     = new EditLine(Lang.cz ? "Prodleva" : "Delay", cfg.delay, 0, 360000, false),
						  linear    = new EditLine(Lang.cz ? "Lineární" : "Linear", cfg.linear, -60000, 360000, false),
						  quadratic = new EditLine(Lang.cz ? "Kvadratický" : "Quadratic", cfg.quadratic, -6000, 60000, false),
              first     = new EditLine(Lang.cz ? "První (min)" : "First (Min)", (int)cfg.first, 0, 360000, false),
              maximal   = new EditLine(Lang.cz ? "Maximální" : "Maximal", (int)cfg.maximal, 0, 360000, false),
            output    = new TextBox { ReadOnly = true },
							bset      = new Button { Text = Lang.cz ? "Nastav" : "Set It", Left = 6, Width = 95 },
							bnot      = new Button { Text = Lang.cz ? "Zruš" : "Cancel", Left = 105, Width = 95 }
            }
						);
						// Room for eight rows (six lines, the output box and the buttons), each
						// the line height plus 6 pixels, plus a 12-pixel margin.
						Size = new Size(338, (ls.GetPreferredSize(Size.Empty).Height + 6) * 8 + 12);
						// Set It stays disabled until a line changes, so an untouched drop-down
						// cannot be accepted through it.
						bset.Enabled = false;
            bset.Click += ButtonClick;
						bnot.Click += ButtonClick;
						// A change to any line, bytes included, refreshes cfg and enables Set It.
						bytes     .ValueChanged += updateOutput;
						delay     .ValueChanged += updateOutput;
						linear    .ValueChanged += updateOutput;
						quadratic .ValueChanged += updateOutput;
            first     .ValueChanged += updateOutput;
            maximal   .ValueChanged += updateOutput;
            // Fills the preview once from the parsed value; passing this as sender leaves cfg and
            // the disabled button as they are.
            updateOutput(this, EventArgs.Empty);
					}

					void updateOutput(object sender, EventArgs e) {
						if (sender != this) cfg = new CrConfig { bytes = (uint)bytes.Value, delay = delay.Value, linear = linear.Value, quadratic = quadratic.Value, first = (uint)first.Value, maximal = (uint)maximal.Value };
            var str = new System.Text.StringBuilder();
            // Previews sixteen attempts as delay + n*linear + n*n*quadratic in hundredths. A
            // nonzero first replaces attempt 0, a nonzero maximal caps larger values, and negative
            // results pass through. With delay 100, linear 50, quadratic 10 and maximal 500 this
            // gives 1, 1.6, 2.4, 3.4, 4.6, then 5 for every later attempt.
            for (var attempt = 0; attempt < 16; attempt++) {
              var value = cfg.delay + attempt * cfg.linear + attempt * attempt * cfg.quadratic;
              if (attempt == 0 && cfg.first != 0) value = (int)cfg.first;
              // The comparison promotes both sides to long, so a negative value is never counted
              // as above the cap.
              if (cfg.maximal != 0 && value > cfg.maximal) value = (int)cfg.maximal;
              STR.add(STR.cond(str, str.Length > 0, " "), (value * 0.01).ToString("G10"));
            }
            output.Text = str.ToString();
            if (sender != this) bset.Enabled = true;
          }
				}
			}
		}
		#endregion
		#region Expander
		public partial class IoExpander: InOut, IFireList<ExtIo>, IFireList {
			#region Data
			/// <summary>
			/// Not serialized as an object: its name travels in the vout attribute below, and the
			/// setter hands the value to vout.Set instead of replacing the field.
			/// </summary>
			[XmlNo, Default(null), Display("Analog Output", "Analog. výstup"), Help("Analog value to be converted to digital output and back to analog value.", "Analogová hodnota, která bude převedena na digitální hodotu a zpět na analogovou.")]
			public Analog AnalogOutput { get { return vout; } set { vout.Set(value); } }
			[XmlA("vout"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public string AnalogOutputName { get { return vout.Name; } set { vout.Name = value; } }
			[XmlNo, Default(null), Display("Analog Reference", "Analog. reference"), Help("Analog reference of the expander (usually main power - pwr1 ~ 15V)", "Analogová reference expandéru (většinou napájecí napětí - pwr1 ~ 15V)")] public Analog AnalogReference { get { return vref; } set { vref.Set(value); } }
			[XmlA("vref"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] public string AnalogReferenceName { get { return vref.Name; } set { vref.Name = value; } }
			[XmlA("mres"), Default(63.0F), Display("Main Resistor [kOhm]", "Hlavní odpor [kOhm]"), Help("Main resistor between reference and output (usually 62k).", "Hlavní odpor mezi referencí a výstupem (většinou 62k)")]
			public float MainResistor { get { return mres; } set { Set<float>("MainResistor", ref mres, value); } }
			/// <summary>
			/// In, Out and Sem need at least 417, RLE and Analog at least 505, and minver can only
			/// raise that floor.
			/// </summary>
			[Browsable(false), XmlNo] public override ushort MinimalVersion => (ushort)Math.Max(kind < K.RLE ? 417 : 505, minver); // version of first appearance
			#endregion
			#region Flags
			/// <summary>
			/// Silent has both the Valid and Error bits set.
			/// </summary>
			[Flags]
			public enum F: byte {
				Idle  = 0,
				Valid = 1,
				Error = 2,
				Silent = 3
			}
			#endregion
			#region Kinds
			public enum K: int {
				[Display("8 Inputs", "8 vstupů", XX = "in")] In = 0,
				[Display("8 Outputs", "8 výstupů", XX = "out")] Out = 1,
				[Display("1 Input, 7 Outputs", "1 vstup, 7 výstupů", XX = "sem")] Sem = 2,
				[Display("4 RLE", XX = "rle")] RLE = 3,
				[Display("Nonlinear Analog", "Nelineární analog", XX = "nla")] Analog = 4
			}
			#endregion
			#region Obj
			/// <summary>
			/// Each child carries its own root reference, so the root is pushed down whenever the
			/// expander's root changes.
			/// </summary>
			protected override void SetRoot(C7 root) {
				base.SetRoot(root);
				foreach(var c in ios) c.root = root;
			}
			public override void OnDeserialization(object sender) {
				base.OnDeserialization(sender);
				// Registers each child in root.offs under the stream offset recorded in Read.
				foreach(var c in ios) { root.offs[c.off] = c; c.OnDeserialization(sender); }
			}
			public override void Delete() {
				// For each referenced child, every referrer is told through Deleting, with the
				// property that pointed at it, before the expander itself is deleted.
				foreach(var c in ios) if(c.IsReferenced)
				foreach(var r in c.GetRefs())
					r.obj.Deleting(c, r.prop);
				base.Delete();
			}
			protected override void Dispose(bool disposing) {
				// Children are disposed only on explicit disposal, not from a finalizer.
				if(disposing) foreach(var c in ios) c.Dispose();
				base.Dispose(disposing);
			}
			#endregion
			#region I/O
			/// <summary>
			/// Reads the name, one ignored byte, the address, kind, flags, the two event records,
			/// Count children and, for the analog kind, the output, reference and resistor. The
			/// kind comes before the children because Count and the analog tail depend on it.
			/// </summary>
			public override void Read(Stream s) {
				Name = ARR.str(s, 8);
				ARR.b(s);
				addr = ARR.q(s);
				Kind = (K)ARR.b(s);
				flg = (F)ARR.b(s);
				onInvalid.Read(s);
				onValid.Read(s);
				// Each child records the stream position where it starts, cast to 16 bits, which
				// OnDeserialization later uses as its key.
				for(int a = 0, b = Count; a < b; a++) { var c = ios[a]; c.off = (ushort)s.Position; c.Read(s); }
				if(kind == K.Analog) {
					vout.Read(s);
					vref.Read(s);
					mres = ARR.f(s);
				}
			}
			public override void Write(Stream s) {
				// Mirrors Read, but leads with the OID.DEX tag byte and writes the name with a
				// length of 9.
				ARR.q(ARR.str(ARR.b(s, OID.DEX), name, 9), addr);
				ARR.b(ARR.b(s, (byte)kind), (byte)flg);
				onInvalid.Write(s);
				onValid.Write(s);
				for(int a = 0, b = Count; a < b; a++) ios[a].Write(s);
				if(kind == K.Analog) {
					vout.Write(s);
					vref.Write(s);
					ARR.f(s, mres);
				}
			}
			#endregion
			#region ToByteArray
			/// <summary>
			/// Advances off by this expander's size: a 24-byte header, each child's own share, and
			/// 6 more bytes for the analog kind.
			/// </summary>
			public override void Prepare(ref int off) {
				off += 24;
				for(int a = 0, b = Count; a < b; a++) ios[a].Prepare(ref off);
				if(kind == K.Analog) off += 6;
			}
			#endregion
			#region ToString
			public override string ToString() { return FireEnum.Convert(kind); }
			#endregion
			#region Select
			/// <summary>
			/// Moving up is refused at or below root.io.StableCount and moving down is refused at
			/// the end; with StableCount 3, index 4 may move up but index 3 may not.
			/// </summary>
			public override bool CanMove(bool up) {
				int a = ((IList)list).IndexOf(this);
				return up ? a > root.io.StableCount : a < ((ICollection)list).Count - 1;
			}
			#endregion
			#region Children
			/// <summary>
			/// RLE has 4 children, Analog 1 and the other kinds 8; the collection members below
			/// rely on this count.
			/// </summary>
			[XmlNo, Browsable(false)] public int Count { get { return kind == K.RLE ? 4 : (kind == K.Analog ? 1 : 8); } }

			#region Children - Inner
			public override bool CanAddInner { get { return false; } }

			/// <summary>
			/// An empty read-only row used as the grid header above the children.
			/// </summary>
			[Display("Inputs / Outputs", "Vstupy a výstupy"), Grid(Header = true)]
			[XmlNo, TypeConverter(typeof(TypeConverter)), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public string IosHeader { get { return ""; } }

			System.Collections.IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
			public IEnumerator<ExtIo> GetEnumerator() { for(int i = 0, n = Count; i < n; i++) yield return ios[i]; }
			/// <summary>
			/// Bounds are checked against Count, so index 4 on an RLE expander throws.
			/// </summary>
			[Browsable(false)] public ExtIo this[int index] { get { if(index < 0 || index >= Count) Throw.Range("index"); return ios[index]; } set { throw new NotSupportedException(); } }
			public int IndexOf(ExtIo item) { return ARR.IndexOf(ios, item); }
			public bool Contains(ExtIo item) { return ARR.Contains(ios, item); }
			public void CopyTo(ExtIo[] array, int arrayIndex) { ios.CopyTo(array, arrayIndex); }
			object IList.this[int index] { get { return ios[index]; } set { throw new NotSupportedException(); } }
			int IList.IndexOf(object value) { return IndexOf(value as ExtIo); }
			bool IList.Contains(object value) { return Contains(value as ExtIo); }
			public void CopyTo(Array array, int index) { ios.CopyTo(array, index); }
			/// <summary>
			/// Clearing through IClearable does nothing, and the list interfaces below refuse every
			/// change with NotSupportedException, so the children stay fixed.
			/// </summary>
			void IClearable.Clear() {
			}
			bool ICollection.IsSynchronized { get { return false; } }
			object ICollection.SyncRoot { get { return this; } }
			bool IList.IsReadOnly { get { return true; } }
			bool IList.IsFixedSize { get { return true; } }
			int IList.Add(object value) { throw new NotSupportedException(); }
			void IList.Clear() { throw new NotSupportedException(); }
			void IList.Insert(int index, object value) { throw new NotSupportedException(); }
			void IList.Remove(object value) { throw new NotSupportedException(); }
			void IList.RemoveAt(int index) { throw new NotSupportedException(); }
			void ICollection<ExtIo>.Add(ExtIo item) { throw new NotSupportedException(); }
			void ICollection<ExtIo>.Clear() { throw new NotSupportedException(); }
			bool ICollection<ExtIo>.Remove(ExtIo item) { throw new NotSupportedException(); }
			void IList<ExtIo>.Insert(int index, ExtIo item) { throw new NotSupportedException(); }
			void IList<ExtIo>.RemoveAt(int index) { throw new NotSupportedException(); }
			ExtIo IFireList<ExtIo>.Move(int from, int to) { throw new NotSupportedException(); }
			void IFireList<ExtIo>.Sort(IComparer<ExtIo> cmp) { throw new NotSupportedException(); }
			object IFireList.Move(int from, int to) { throw new NotSupportedException(); }
			void IFireList.Sort(IComparer cmp) { throw new NotSupportedException(); }
      #endregion
      #endregion
    }
    #endregion
    #region CFGEXT
    /// <summary>
    /// Packed with no gaps, so the marshalled bytes follow field order exactly; the oid, zero and
    /// size header takes the first 4 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)] struct CFGEXT {
			public byte oid; public byte zero; public ushort size;
			public byte measure, measure2;                                 public sbyte lotemp, hitemp;     public byte lohumid, hihumid;  public byte leanDelta, leanSettle;        public ushort leanAction, leanAgain;
			public C7.XO opts;                                             [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string upsw2, upsw3;
			public ushort motCalZ, motCalXY, motArmXY;                     public byte hitWakeCnt, hitWakeThs;  public ushort hitWake;
      public sbyte gpsFreq, gpsFreq2;                                public ushort batChrg2, batOk2;
      public byte accmPrec, accmRate, highG3, lowG3, highG4, lowG4;  public ushort onHighG3, onHighG4, hiGTmo1, hiGTmo2, hiGTmo3, hiGTmo4;
      public ushort jamEarly, jamSure, jamMaybe;                     public uint loadGroups;  public ushort noMotWake, gpsNoComm, canGotAddr, canGotVer, canGotDM2, canGotDM4;
      public byte canAddress, canSwCnt; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] canSwAdr;
      public byte extProto, extReserved; public uint extRate;
      public ushort nrfSensor, gpsInvAge;
      public ushort onHoriz1, onHoriz2, onHoriz3; public byte geHoriz1, geHoriz2, geHoriz3, _padding606;
      public ushort canProfile; public ushort pwrReset;
      public ushort alarm; public ushort alarm2act, alarm2min;
      public ushort axrCirc;
      public ushort ainAvgCnt; public byte ainAvgSel, ainAccSel; public ushort ainAccRef;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public byte[] netScanSeq; public byte netGsmBands; 
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public uint[] netM1Bands;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public uint[] netNBBands;

			/// <summary>
			/// Marshalled size of the whole struct, used as the stored size, the read limit and the
			/// buffer length.
			/// </summary>
			public static ushort SIZE { get { return (ushort)Marshal.SizeOf(typeof(CFGEXT)); } }

			/// <summary>
			/// Defaults are the widest ranges: -128 to 127 for temperature and 0 to 255 for
			/// humidity. The arrays are allocated at their SizeConst lengths so the struct can be
			/// marshalled.
			/// </summary>
			public void Clear() {
				this = new CFGEXT();
				oid = 41;
				size = SIZE;
				lotemp = -128;
				hitemp = 127;
				lohumid = 0;
				hihumid = 255;
				upsw2 = upsw3 = "";
				canSwAdr = new byte[32];
				netScanSeq = new byte[3]; netM1Bands = new uint[3]; netNBBands = new uint[3];
			}

			public void Read(C7 root, Stream s) {
				// The first 16-bit word is the stored length, header included, clamped to SIZE so
				// only known fields are read.
				var wordsize = Math.Min(ARR.w(s), SIZE);

				// A length under 4 leaves nothing past the header, so the defaults from Clear are
				// used instead.
				if(wordsize < 4) { Clear(); return; }
				var buf = new byte[SIZE];
				// Fills from offset 4 and leaves the header to be set below. Fields past the
				// stored length stay zero rather than taking Clear's defaults; a length of 20
				// fills only bytes 4 to 19.
				ARR.ReadAll(s, buf, 4, wordsize - 4);
				this = ARR.ToStruct<CFGEXT>(buf, 0);
				oid = 41;
				size = SIZE;

				// Each stored action offset goes to the matching entry in root.sysact;
				// ToByteArray(root) copies them back in the same pairs.
				var d = root.sysact;
				d.lean.Off     = leanAction;
				d.motCalZ.Off  = motCalZ;
				d.motCalXY.Off = motCalXY;
				d.motArmXY.Off = motArmXY;
				d.hitWake.Off  = hitWake;
				d.highG3.Off   = onHighG3;
				d.highG4.Off   = onHighG4;
				d.jamEarly.Off = jamEarly;
				d.jamSure.Off  = jamSure;
				d.jamMaybe.Off = jamMaybe;
				d.noMotWake.Off = noMotWake;
				d.gpsNoComm.Off = gpsNoComm;
				d.canGotAddr.Off = canGotAddr;
				d.canGotVer.Off = canGotVer;
				d.canGotDM2.Off = canGotDM2;
				d.canGotDM4.Off = canGotDM4;
				d.geHoriz1.Off = onHoriz1;
				d.geHoriz2.Off = onHoriz2;
				d.geHoriz3.Off = onHoriz3;
				d.canProfile.Off = canProfile;
				d.pwrReset.Off = pwrReset;
				d.alarm.Off = alarm;
				d.alarm2.Off = alarm2act;
			}

			public void Write(C7 root, Stream s) { ARR.Write(s, this.ToByteArray(root)); }
			public byte[] ToByteArray() { return ARR.ToByteArray<CFGEXT>(this); }
			/// <summary>
			/// Overwrites this struct's fields from root before building the image, so the call
			/// changes the instance; with a null root the stored offsets are kept.
			/// </summary>
			public byte[] ToByteArray(C7 root) {
				oid = 41;
				size = SIZE;
				if(root != null) {
					var d = root.sysact;
					leanAction = (ushort)d.lean.Off;
					motCalZ    = (ushort)d.motCalZ.Off;
					motCalXY   = (ushort)d.motCalXY.Off;
					motArmXY   = (ushort)d.motArmXY.Off;
					hitWake    = (ushort)d.hitWake.Off;
					onHighG3   = (ushort)d.highG3.Off;
					onHighG4   = (ushort)d.highG4.Off;
					jamEarly   = (ushort)d.jamEarly.Off;
					jamSure    = (ushort)d.jamSure.Off;
					jamMaybe   = (ushort)d.jamMaybe.Off;
					noMotWake  = (ushort)d.noMotWake.Off;
					gpsNoComm  = (ushort)d.gpsNoComm.Off;
					canGotAddr = (ushort)d.canGotAddr.Off;
					canGotVer  = (ushort)d.canGotVer.Off;
					canGotDM2  = (ushort)d.canGotDM2.Off;
					canGotDM4  = (ushort)d.canGotDM4.Off;
					onHoriz1   = (ushort)d.geHoriz1.Off;
					onHoriz2   = (ushort)d.geHoriz2.Off;
					onHoriz3   = (ushort)d.geHoriz3.Off;
					canProfile = (ushort)d.canProfile.Off;
					pwrReset   = (ushort)d.pwrReset.Off;
					alarm      = (ushort)d.alarm.Off;
					alarm2act  = (ushort)d.alarm2.Off;
				}
				return ToByteArray();
			}

			static readonly CFGEXT Default;
			static readonly byte[] DefaultBytes;

			/// <summary>
			/// Built once from Clear, so IsDefault compares against a fixed byte image.
			/// </summary>
			static CFGEXT() {
				Default.Clear();
				DefaultBytes = Default.ToByteArray();
			}

			/// <summary>
			/// Returns true only if the whole image, after the root's action offsets are copied in,
			/// matches the cleared one byte for byte; any nonzero action offset therefore makes it
			/// non-default.
			/// </summary>
			public bool IsDefault(C7 root) {
				var bytes = ToByteArray(root);
				if(bytes.Length != DefaultBytes.Length) return false;
				for(var a = 0; a < bytes.Length; a++) if(bytes[a] != DefaultBytes[a]) return false;
				return true;
			}
		}
		#endregion
	}
}
