/*
 * Defines a set of network-operation enums and a system command that sends one code from the SYS
 * list, with an IP address or an iButton as an optional argument. Both argument kinds share one
 * reference, whose prop records which property set it and whose name string is what XML stores.
 * MinimalVersion maps the command code to a required version and, as a side effect, clears the
 * root's allow523 flag for most codes above 81. A drop-down editor shows the SYS values as a tree,
 * grouped by their localized group names.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Solvario;
using static Solvario.Notifying;

namespace Level
{
	public partial class C7
	{
		public partial class NetOp : Command
		{
			protected byte mode = 128;

			[TypeConverter(typeof(FireEnum))]
			public enum MODE : int
			{
				[Display("No Change", "Zachovat současný", "leave")]
				Leave = 0,
				[Display("Automatic Selection", "Automatický režim", "auto")]
				Auto = 1,
				[Display("Manual Selection", "Manuální výběr", "manual")]
				Manual = 2,
				[Display("Semi-Automatic Mode", "Poloautomatický režim", "semi")]
				Semi = 3,
			}
			
			[TypeConverter(typeof(FireEnum))]
			public enum TECH : int
			{
				[Display("Any technology (GPRS+LTE)", "Libovolná technologie (GPRS+LTE)")]
				Any = 0,
				[Display("GSM/GPRS only", "Pouze GSM/GPRS")]
				GSM = 1,
				[Display("LTE Cat M1 only", "Pouze LTE Cat M1")]
				M1 = 2,
				[Display("Narrowband only (LTE NB)", "Pouze Narrowband (LTE NB)")]
				NB = 3,
			}

			[TypeConverter(typeof(FireEnum))]
			public enum TEST : int
			{
				[Display("No Test", "Bez testu", "no")]
				No = 0,
				[Display("Current Network", "Přihlášená síť", "now")]
				Now = 1,
				[Display("Available Networks", "Dostupné sítě", "avail")]
				Avail = 2,
				[Display("Current or Available", "Přihlášená či dostupná", "any")]
				Any = 3,
			}
		}

		[Display("System Command", "Systémový příkaz", EnWord = "command", CzWord = "příkaz")]
		public class SysCmd : Command
		{
			/// <summary>
			/// Holds either an address or an iButton, and each getter casts it and returns null for
			/// the other kind.
			/// </summary>
			protected readonly RefObj obj;

			protected override string acronym { get { return "sys"; } } 

			[XmlNo]
			[Browsable(false)]
			public override CMD Code { get { return CMD.System; } set { } }

			protected SYS cmd = SYS.LevelPing;

			public SysCmd()
			{
				obj = new RefObj(this, "Addr");
			}

			[Display("Command", "Příkaz")]
			[Default(SYS.LevelPing)]
			[XmlA("cmd")]
			[Editor(typeof(Editor), typeof(UITypeEditor))]
			public SYS Command
			{
				get { return cmd; }
				set { Set<SYS>("Command", ref cmd, value); }
			}

			[XmlNo]
			[Display("IP Address", "IP adresa")]
			[Default(null)]
			[Grid(Odd = false)]
			public GsmAddr Addr
			{
				get { return obj.Obj as GsmAddr; }
				// prop is set before Set so the reference records which property owns it;
				// assigning null leaves prop unchanged.
				set { if (value != null) obj.prop = "Addr"; obj.Set(value); }
			}

			[XmlNo]
			[Display("iButton (ID key)", "iButton (klíčenka)")]
			[Default(null)]
			[Grid(Odd = false)]
			public IdButton Button
			{
				get { return obj.Obj as IdButton; }
				set { if (value != null) obj.prop = "Button"; obj.Set(value); }
			}

			[XmlA("addr")]
			[Default("")]
			[Browsable(false)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public string AddrName
			{
				get { return obj.Name; }
				set { obj.Name = value; }
			}

			public override Obj GetTarget()
			{
				return obj;
			}

			[XmlNo]
			[Browsable(false)]
			public override string Params
			{
				get
				{
					string t = FireEnum.Convert(cmd);
					// The argument is appended only when the reference holds something.
					return !obj.IsEmpty ? STR.Invariant("{0} {1}", t, obj) : t;
				}
			}

			public override void Read(Stream s)
			{
				// The code byte comes before the reference, as in Write.
				cmd = (SYS)ARR.b(s);
				obj.Read(s);
			}
			public override void Prepare(ref int off) { off += 16; }

			public override void Write(Stream s)
			{
				WriteHead(s);
				s.b((byte)CMD.System).b((byte)cmd);
				obj.Write(s);
			}

			[XmlNo]
			[Browsable(false)]
			public override ushort MinimalVersion
			{
				get
				{
					// Codes are checked in rising ranges. For example, code 50 is past 47 but
					// within 53 and gives 500, while code 45 gives 419 unless it is RstWiFi, which
					// gives 614.
					ushort ver = (ushort)(
						(byte)cmd <= 40 ? 417 : // Level_SrvConnect
						(byte)cmd <= 47 ? cmd == SYS.RstWiFi ? 614 : 419 : // Level_GsmAddrSetCurr
						(byte)cmd <= 53 ? 500 : // Level_Bat0NextDateSet
						(byte)cmd <= 60 ? 505 : // Level_GsmAddrTestConnect
						(byte)cmd <= 61 ? 508 : // Level_bExtinputSetForce
						(byte)cmd <= 69 ? 509 : // Level_UsbEnableSet
						(byte)cmd <= 76 ? cmd == SYS.MotCalXY || cmd == SYS.MotUseXY ? 514 : 513 : // Level_ExecCalibrateXY
						(byte)cmd <= 77 ? 516 : // Level_TermProbeSave
						(byte)cmd <= 79 ? 517 : // Level_SaveConfig
						(byte)cmd <= 81 ? 521 : // Level_StatExecClear
						(byte)cmd <= 83 ? 600 : // Level_FileLoad
						(byte)cmd <= 88 ? 601 : // Level_FileStop
						(byte)cmd < 94 ? 605 : // Level_TransPause
						(byte)cmd < 96 ? 608 : // Level_RecvPauseRestart
						(byte)cmd < 98 ? 611 : // Level_CalibInda
						(byte)cmd < 99 ? 612 : // Level_PstnTest
						(byte)cmd < 101 ? 614 : // Level_RstWiFi
						615  // Level_UsbEnableIsdn
					);
					// Reading the version also changes root state: every code above 81 clears
					// allow523 except 87, 88 and 89.
					if (root != null && (byte)cmd > 81) // Level_StatExecClear
						if ((byte)cmd > 89 || (byte)cmd < 87) // Level_TransNow, Level_TransPreempt
							root.allow523 = false;
					return ver;
				}
			}

			public class RefObj : Ref<Named>
			{
				internal RefObj(IC7 owner, string prop) : base(owner, prop) { }

				protected override bool Valid(Named value)
				{
					// Accepts null, any iButton, or an address whose IsIp is true, and refuses all
					// other addresses.
					return value == null || (value is IdButton) || (value as GsmAddr)?.IsIp == true;
				}

				public override string ToString()
				{
					GsmAddr adr = obj as GsmAddr;
					return adr != null ? STR.Invariant("{0} {1}", adr.Name, adr.Addr) : base.ToString();
				}

				public override void OnDeserialization(object sender)
				{
					C7 r;
					// With no name, an offset below 256 is a 1-based index into the server book.
					// Off 3 picks srvs[2], while 0 or an index past the end leaves obj as it was.
					if ((r = Root) != null && name == null && off < 256)
					{
						if (off > 0 && (off - 1) < r.book.srvs.Length)
							obj = r.book.srvs[off - 1];
					}
					else
						base.OnDeserialization(sender);
				}
			}

			public class Editor : UITypeEditor
			{
				public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
				{
					return UITypeEditorEditStyle.DropDown;
				}

				public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
				{
					IWindowsFormsEditorService win;
					// A missing context, a value of another type, an instance that is not a
					// SysCmd, or an absent editor service all return the value unchanged.
					if (context == null || context.PropertyDescriptor == null || !(value is SYS)
					|| !(context.Instance is SysCmd) || (win = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService))) == null)
						return value;
					View view = new View(win, (SYS)value);
					win.DropDownControl(view);
					TreeNode node = view.SelectedNode;
					// Escape clears the selection and group headers carry no Tag, so in both cases
					// the original value is kept.
					return node != null && node.Tag != null ? node.Tag : value;
				}

				private class View : TreeView
				{
					private IWindowsFormsEditorService win;

					public View(IWindowsFormsEditorService win, SYS val)
					{
						this.win = win; 
						TreeNodeCollection nodes = Nodes;
						BeginUpdate();
						foreach (FireEnum.ValueInfo info in FireEnum.GetInfos(typeof(SYS)))
						{
							// A value with a group opens a new top-level node, and later values
							// without a group keep going into the last node that was opened.
							if (info.localized?.Group != null)
								nodes = Nodes.Add(Lang.cz ? info.localized.CzGroup : info.localized.EnGroup).Nodes;
							TreeNode node = nodes.Add(info.display?.DisplayName ?? TYPE.GetDisplayName(info.value));
							node.Tag = info.value; 
							if ((SYS)info.value == val)
								SelectedNode = node;
						}
						EndUpdate();
					}

					public override Size GetPreferredSize(Size proposedSize)
					{
						Size size = base.GetPreferredSize(proposedSize);
						// A non-positive proposal gets eight rows, and any other proposal is
						// capped at thirty rows.
						size.Height = proposedSize.Height <= 0 ? 8 * ItemHeight : Math.Min(proposedSize.Height, 30 * ItemHeight); // <=0 is design time
						return size;
					}

					protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
					{
						// Header nodes have no Tag, so clicking one does not close the drop-down.
						if (e.Node != null && e.Node.Tag != null)
						{
							SelectedNode = e.Node;
							win.CloseDropDown();
						}
					}

					protected override void OnKeyDown(KeyEventArgs e)
					{
						// Return closes the drop-down and keeps the current node, while Escape
						// clears it first so the editor returns the old value.
						if (e.KeyData == Keys.Return || e.KeyData == Keys.Escape)
						{
							if (e.KeyData == Keys.Escape)
								SelectedNode = null;
							win.CloseDropDown();
						}
					}
				}
			}
		}
	}
}
