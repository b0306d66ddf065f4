/*
 * Defines three commands. One points at a GPS point with RAM and clear flags, one copies a source
 * analog into a free value, and one assigns a function tree to a free value. Each command keeps
 * its references in readonly ref objects that are exposed twice: as an object for the editor and
 * as a hidden name string for XML. Prepare advances a shared byte offset before Write runs. Write
 * emits the common head, the command code and the fields in the same order that Read takes them
 * back.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Solvario;
using static Solvario.Notifying;

namespace Level
{
	public partial class C7
	{
		[Display("Set GPS Point", "Nastav GPS bod", EnWord = "command", CzWord = "příkaz")]
		public class SetDpt : Command
		{
			protected readonly Ref<GpsPoint> pt;
			/// <summary>
			/// Bit flags: 1 is RAM only and 2 is clear, and both boolean properties below edit this
			/// one byte.
			/// </summary>
			protected MODE mode = MODE.Ram;

			protected override string acronym { get { return "pt"; } } 

			[XmlNo]
			[Browsable(false)]
			public override CMD Code { get { return CMD.SetDpt; } set { } }

			public SetDpt()
			{
				pt = new Ref<GpsPoint>(this, "Point");
			}

			[XmlNo]
			[Display("GPS Point", "GPS bod")]
			[Default(null)]
			public GpsPoint Point
			{
				get { return pt; }
				set { pt.Set(value); }
			}

			[XmlA("pt")]
			[Default("")]
			[Browsable(false)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public string PointName
			{
				get { return pt.Name; }
				set { pt.Name = value; }
			}

			public override Obj GetTarget()
			{
				return pt;
			}
		
			[TypeConverter(typeof(FireEnum))]
			[Flags]
			public enum MODE : byte
			{
				[Display("RAM Only", "Pouze v RAM", XX = "ram")]
				Ram = 1,
				[Display("Clear", "Smaž", XX = "clr")]
				Clear = 2,
			}

			[Display("RAM Only", "Pouze v RAM")]
			[Default(true)]
			[XmlA("ram")]
			[Grid(Odd = false)]
			public bool Ram
			{
				get { return (mode & MODE.Ram) != 0; }
				// True ORs in 1 and false masks with 254; for example, mode 3 becomes 2 when Ram
				// is set to false.
				set { Set<Level.C7.SetDpt.MODE>("Ram", ref mode, (MODE)(value ? (byte)mode | 1 : (byte)mode & 254)); }
			}

			[Display("Clear", "Smaž")]
			[Default(false)]
			[XmlA("clr")]
			[Grid(Odd = false)]
			public bool Clr
			{
				get { return (mode & MODE.Clear) != 0; }
				// The same pattern applies for bit 2: mode 1 becomes 3 when Clr is set to true,
				// and false masks with 253.
				set { Set<Level.C7.SetDpt.MODE>("Clr", ref mode, (MODE)(value ? (byte)mode | 2 : (byte)mode & 253)); }
			}

			[XmlNo]
			[Browsable(false)]
			public override string Params
			{
				get
				{
					// With both flags set, the two names are joined by a comma; with neither, only
					// the point is shown.
					string res = pt.ToString();
					if (Ram)
					{
						res += " " + FireEnum.Convert(MODE.Ram);
						if (Clr) res += ",";
					}
					if (Clr)
						res += " " + FireEnum.Convert(MODE.Clear);
					return res;
				}
			}

			public override void Read(Stream s)
			{
				pt.Read(s);
				// The whole flag byte is taken as it is, so bits other than Ram and Clear survive
				// a read followed by a write.
				mode = (MODE)ARR.b(s);
			}
			public override void Prepare(ref int off) { off += 16; }

			public override void Write(Stream s)
			{
				WriteHead(s);
				s.b((byte)CMD.SetDpt);
				pt.Write(s);
				s.b((byte)mode);
			}
		}

		[Display("Copy Analog", "Kopíruj analog", EnWord = "command", CzWord = "příkaz")]
		public class CopyAnalog : Command
		{
			protected readonly Monitor.AnalogRef src;
			protected readonly Monitor.AnalogRef<SysAins.FreeValue> dst;
			/// <summary>
			/// Starts as true, which matches the Default(true) on Ram.
			/// </summary>
			protected bool ram = true;

			protected override string acronym { get { return "copy"; } } 

			[XmlNo]
			[Browsable(false)]
			public override CMD Code { get { return CMD.CopyAnalog; } set { } }

			public CopyAnalog()
			{
				src = new Monitor.AnalogRef(this, "Source");
				dst = new Monitor.AnalogRef<SysAins.FreeValue>(this, "Target");
			}

			[XmlNo]
			[Display("Source (Copy From)", "Zdroj (kopírovat z)")]
			[Default(null)]
			public Analog Source
			{
				get { return src; }
				set { src.Set(value); }
			}

			[XmlA("src")]
			[Default("")]
			[Browsable(false)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public string SourceName
			{
				get { return src.Name; }
				set { src.Name = value; }
			}

			[XmlNo]
			[Display("Target (Copy To)", "Cíl (kopírovat do)")]
			[Default(null)]
			public SysAins.FreeValue Target
			{
				get { return dst; }
				set { dst.Set(value); }
			}

			[XmlA("dst")]
			[Default("")]
			[Browsable(false)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public string TargetName
			{
				get { return dst.Name; }
				set { dst.Name = value; }
			}

			public override Obj GetTarget()
			{
				return dst;
			}

			[Display("RAM Only", "Pouze v RAM")]
			[Default(true)]
			[XmlA("ram")]
			public bool Ram
			{
				get { return ram; }
				set { Set<bool>("Ram", ref ram, value); }
			}

			[XmlNo]
			[Browsable(false)]
			public override string Params
			{
				get { return STR.Invariant("{0} -> {1} {2}", src.Name, dst.Name, ram ? "[RAM]" : ""); }
			}

			public override void Read(Stream s)
			{
				// The RAM flag comes before the references, mirroring Write, which puts it right
				// after the code byte.
				ram = ARR.b(s) != 0;
				src.Read(s);
				dst.Read(s);
			}
			public override void Prepare(ref int off) { off += 16; }

			public override void Write(Stream s)
			{
				WriteHead(s);
				s.b((byte)CMD.CopyAnalog).b(ram);
				src.Write(s);
				dst.Write(s);
			}
		}

		[Display("Set Analog", "Nastav analog")]
		public class SetAnalog : Command
		{
			protected readonly Monitor.AnalogRef<SysAins.FreeValue> dst;
			/// <summary>
			/// Replaced by NodeMorphed whenever the node changes type, so a reference taken earlier
			/// may no longer be the live root.
			/// </summary>
			protected AnalogFunc.Node<SetAnalog> val;
			/// <summary>
			/// The byte length of the function data; Prepare computes it and Write emits it, so
			/// Prepare has to run before Write.
			/// </summary>
			protected byte size;
			protected bool ram = true;

			protected override string acronym { get { return "seta"; } } 

			[XmlNo]
			[Browsable(false)]
			public override CMD Code { get { return CMD.SetAnalog; } set { } }

			public SetAnalog()
			{
				minver = 502; // Level_SetAnalog
				dst = new Monitor.AnalogRef<SysAins.FreeValue>(this, "Target");
				// Starts as a constant node, and the Morphed subscription lets a later change of
				// node type swap val.
				val = new AnalogFunc.Constant<SetAnalog>(this);
				val.Morphed += new MorphEventHandler(NodeMorphed);
			}

			protected override void SetRoot(C7 root)
			{
				base.SetRoot(root);
				// Gives the function tree the same root as the command.
				val.root = root;
			}

			private void NodeMorphed(object sender, MorphEventArgs e)
			{
				// Moves the handler from the old node to the new one, so only the live node can
				// trigger a swap; the change is then reported as Function.
				val.Morphed -= new MorphEventHandler(NodeMorphed);
				val = e.NewValue as AnalogFunc.Node<SetAnalog>;
				val.Morphed += new MorphEventHandler(NodeMorphed);
				OnPropertyChanged("Function");
			}

			[XmlNo]
			[Display("Target (Copy To)", "Cíl (kopírovat do)")]
			[Default(null)]
			public SysAins.FreeValue Target
			{
				get { return dst; }
				set { dst.Set(value); }
			}

			[XmlA("dst")]
			[Default("")]
			[Browsable(false)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public string TargetName
			{
				get { return dst.Name; }
				set { dst.Name = value; }
			}

			public override Obj GetTarget()
			{
				return dst;
			}

			[XmlE("function")]
			[Display("Function", "Funkce")]
			[ReadOnly(true)]
			[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public AnalogFunc.Node<SetAnalog> Function
			{
				get { return val; }
			}

			[XmlNo]
			[Browsable(false)]
			public override string Params
			{
				get { return string.Format(ram ? "{0} = {1} [RAM]" : "{0} = {1}", dst.Name, val); }
			}

			public override void Read(Stream s)
			{
				ram = ARR.b(s) != 0;
				dst.Read(s);
				// The stored size is skipped, and ReadNode rebuilds the tree from the stream
				// instead.
				ARR.b(s); // size
				AnalogFunc.ReadNode(s, ref val);
			}
			public override void Prepare(ref int off)
			{
				off += 16;
				// After the fixed 16 bytes the function takes its own space. For example, off 100
				// becomes 116, the node advances it to 124, and size becomes 8.
				int from = off;
				val.Prepare(ref off);
				size = (byte)(off - from);
			}

			public override void Write(Stream s)
			{
				WriteHead(s);
				s.b((byte)CMD.SetAnalog).b(ram);
				dst.Write(s);
				s.b(size);
				val.Write(s);
			}
		}
	}
}
