/*
 * Describes a compare command that links two analog sources and one output reference, exposes them
 * as editor properties and XML attributes, and serializes them to a binary stream. Each reference
 * lives in a readonly ref object made in the constructor. The public object property and the
 * hidden name string of each pair both read and write that same ref, so XML loading can fill in
 * names while the editor sets objects. Write emits the shared head and the command code, then the
 * three references, and Read takes the references back in the same order.
 */
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using System.ComponentModel;

using Solvario;

namespace Level
{
	public partial class C7
	{
		[Display("Compare Analogs", "Porovnej analogy")]
		public class AinCompare : Command
		{
			/// <summary>
			/// These are created once in the constructor and never replaced; the setters only
			/// retarget them through Set or Name.
			/// </summary>
			protected readonly Monitor.AnalogRef ain1, ain2;
			protected readonly RefOutput output;

			protected override string acronym { get { return "acmp"; } } 

			[XmlNo]
			[Browsable(false)]
			public override CMD Code { get { return CMD.Compare; } set { } }

			public AinCompare()
			{
				minver = 615; // Level_Compare
				ain1 = new Monitor.AnalogRef(this, "Ain1");
				ain2 = new Monitor.AnalogRef(this, "Ain2");
				output = new RefOutput(this, "Output", false);
			}

			[XmlNo]
			[Display("First Value (LHS)", "První zdroj (levý)")]
			[Default(null)]
			public Analog Ain1
			{
				get { return ain1; }
				set { ain1.Set(value); }
			}

			[XmlA("src")]
			[Default("")]
			[Browsable(false)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public string Ain1Name
			{
				get { return ain1.Name; }
				set { ain1.Name = value; }
			}

			[XmlNo]
			[Display("Source Value (RHS)", "Druhý zdroj (pravý)")]
			[Default(null)]
			public Analog Ain2
			{
				get { return ain2; }
				set { ain2.Set(value); }
			}

			[XmlA("src2")]
			[Default("")]
			[Browsable(false)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public string Ain2Name
			{
				get { return ain2.Name; }
				set { ain2.Name = value; }
			}

			[Display("Output To Group", "Výstup do skupiny")]
			[XmlA("outgrp")]
			[Grid(Refresh = "Output", Odd = false)]
			[GroupOutputWarning]
			[Default((byte)255)]
			[TypeConverter(typeof(GroupConverter))]
			public byte OutputGroup
			{
				get { return output.Group; }
				set { output.Group = value; }
			}

			[Display("Output (>=)", "Výstup (>=)")]
			[RefOutput.Direct(true)]
			[XmlNo]
			[Default(null)]
			[Grid(Refresh = "OutputGroup")]
			public InOut Output
			{
				get { return output; }
				set { output.Set(value); }
			}

			[XmlA("output")]
			[Default("")]
			[Browsable(false)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public string OutputName
			{
				get { return output.Name; }
				set { output.Name = value; }
			}

			[XmlNo]
			[Browsable(false)]
			public override string Params
			{
				// Shows the comparison as LHS >= RHS => output, using the names of the two analogs
				// and the output's own string form.
				get { return string.Format("{0} >= {1} => {2}", ain1.Name, ain2.Name, output); }
			}

			public override void Read(Stream s)
			{
				ain1.Read(s);
				ain2.Read(s);
				output.Read(s);
			}
			/// <summary>
			/// The offset grows by a fixed 16 bytes, whatever the references hold.
			/// </summary>
			public override void Prepare(ref int off) { off += 16; }

			public override void Write(Stream s)
			{
				// The head and the code byte come first, and the reference order after them has to
				// match Read.
				WriteHead(s);
				s.b((byte)CMD.Compare);
				ain1.Write(s);
				ain2.Write(s);
				output.Write(s);
			}
		}
	}
}
