/*
 * A Windows Forms tool that opens a password-secured port link and lists the device addresses it
 * reports. The Open button toggles: start saves the port and password to settings, builds the
 * link, starts a background Task and then opens the link. While the link is on, the Task loops: it
 * asks for keys, requests a search and then queries for new devices, passing every address to
 * check, which logs each accepted address once. Settings are loaded in the constructor and written
 * on close only when they changed.
 */
using Level;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Solvario;

namespace Level
{
	[DesignerCategory("Code")]
	partial class TalreVexForm : FireForm
	{
		#region Task

		partial class Task : Transmitter.Closing
		{
			TalreVexForm m;
			Dictionary<ulong, ulong> dict;

			/// <summary>
			/// Skips zero addresses, addresses whose low byte is not 0x00, 0x01 or 0x81, and any
			/// address already in dict. It then prints bits 8 to 55. For example,
			/// 0x2D00001234567801 shifts to 0x2D000012345678, and the mask leaves 000012345678.
			/// </summary>
			protected void check(ulong addr)
			{
				if (addr == 0)
					return;

				byte family = (byte)addr;

				if (family != 0x01 && family != 0x81 && family != 0x00)
					return;

				if (dict.ContainsKey(addr))
					return;

				dict[addr] = addr;
				m.main.Push(Color.Black, "{0:X12}\r\n", (addr >> 8) & 0xFFFFFFFFFFFFUL);
			}

			protected override void Core()
			{
				// While the link is off, the loop rechecks every second. SetAccess runs each time
				// the link comes on, before polling starts.
				while (!IsDisposed)
				{
					if (!link.IsOn)
					{
						Thread.Sleep(1000);

						if (IsDisposed)
							return;

						continue;
					}

					SetAccess();

					while (!IsDisposed && link.IsOn)
					{
						if (PacketUtils.GetPayload(Send(SERVICE.getKey)) is DallasKeys keys)
						{
							check(keys.curr.addr);
							check(keys.prev.addr);
						}

						Send(SERVICE.owbSearch);
						// Pauses 100 ms between the search request and the query for new devices.
						Thread.Sleep(100);

						var r = Send(SERVICE.owbNew);
						if (r != null)
						{
							if (r.Payload is DallasFound found)
								check(found.address);
						}
					}
				}
			}
		}

		#endregion
		#region Variables

		Link.Com link;
		Task task;

		#endregion
		#region Controls

		Strip tools;
		Strip.Button btOpen;
		Strip.TextBox edPort;
		Strip.TextBox edPsw;

		DebugLog main;

		Control[] toSuspend;

		#endregion
		#region Settings

		[XmlFile("talrevex", "LEVEL\\dallas.cfg")]
		class Settings : XmlSettingsBase
		{
			#region Fields

			ushort port = 3;
			string psw = "PASSWORD";

			#endregion
			#region Properties

			[XmlAttribute("port")]
			public ushort Port
			{
				get { return port; }
				set { Set("Port", ref port, value); }
			}

			[XmlAttribute("psw")]
			[DefaultValue("PASSWORD")]
			public string Password
			{
				get { return psw; }
				set { Set("Password", ref psw, value); }
			}

			#endregion
		}

		Settings settings = null;

		#endregion
		#region Methods

		[STAThread]
		static void Main()
		{
			UI.Init(false);
			UI.Run(new TalreVexForm());
		}

		void stop()
		{
			if (task != null)
			{
				task.Dispose();
				task = null;
			}

			if (link != null)
			{
				link.Close();
				link = null;
			}

			btOpen.EnText = "Open";
			btOpen.CzText = "Otevři";
		}

		void start(object s, EventArgs a)
		{
			// The caption must be read before stop, because stop always resets it to "Open".
			bool open = btOpen.EnText == "Open";
			stop();

			if (open)
			{
				try
				{
					// On an unparsable port, the box is focused and selected. The link stays
					// closed because stop has already run.
					if (!ushort.TryParse(edPort.Text, out var port))
					{
						edPort.Focus();
						edPort.SelectAll();
						return;
					}

					settings.Port = port;
					settings.Password = edPsw.Text;

					link = new Link.Com
					{
						LocalPort = port,
						SecurityProvider =
							new LevelSecurity(edPsw.Text, PROTOCOL.Packet)
					};

					main.Clear();

					// The task starts before the link opens, and Core idles until link.IsOn
					// becomes true.
					task = new Task(this);
					task.Start(this, EventArgs.Empty);

					link.Open();

					btOpen.EnText = "Close";
					btOpen.CzText = "Zavři";
				}
				catch (Exception x)
				{
					MessageBox.Show(x.GetLongMessage(),
						"Open Exception", MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				}
			}
		}

		#endregion

		internal TalreVexForm()
		{
			tools = new Strip { Dock = DockStyle.Top };

			btOpen = new Strip.BoldButton("Open", "Otevři")
			{
				EnTip = "Open/Close the port",
				CzTip = "Otevři/Zavři port",
				Wx = 7,
			};

			edPort = new Strip.MonoBox()
			{
				EnTip = "Port Number",
				CzTip = "Číslo portu",
				Wx = 3,
				Text = "3",
			};

			edPsw = new Strip.MonoBox()
			{
				EnTip = "Password",
				CzTip = "Heslo",
				Wx = 9,
				Text = "PASSWORD",
			};

			main = new DebugLog { Dock = DockStyle.Fill };

			settings = XmlSettingsBase.XmlDeserialize<Settings>();
			edPsw.Text = settings.Password;
			edPort.Text = settings.Port.ToString();

			UI.AddItems(tools, btOpen, edPort, edPsw);

			toSuspend = new Control[] { main, tools };
			UI.SuspendLayout(this, toSuspend);
			ClientSize = new Size(900, 700);
			Text = "TalreVex Finder";
			UI.AddControls(this, toSuspend);
			UI.ResumeAndPerformLayout(this, toSuspend);

			btOpen.Click += start;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			stop();
			// Settings are written only when a property setter marked them dirty.
			if (settings.IsDirty) settings.XmlSerialize();
			base.OnFormClosed(e);
		}
	}
}
