// Tests of the small programs' jobs against the stand-in unit (stubs/LevelUnit) started in-process on a free
// 127.0.0.1 port, through the programs' own classes: CanbusForm's Task over Link.Tcp; LevelFind's probe, StateForm's
// download, TalreVex's key log and a Terminal macro over a serial line (socat PTY at /dev/ttyACM18, 19 = port 38, 39),
// which needs the test host run with LD_PRELOAD=bin/ptyioctl.so.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Level;
using Solvario;
using Xunit;
using static Helpers;

public class ProgramsUnitTests
{
	/// <summary>
	/// Without FlattenHierarchy; these flags reach LevelFind's nested MyTx constructor even when it
	/// is non-public.
	/// </summary>
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

	[Fact]
	public void CanbusConfiguresBoxesAndListsDecodedMessages()
	{
		// Firmware minor 31 is what the panel must show as "5.31" in edFwVer.
		var unit = new LevelUnit.Unit(7560043, "PASSWORD") { ptid = 1, fwminor = 31 };
		var link = new Link.Tcp { Address = new IPEndPoint(IPAddress.Loopback, unit.Listen(0)), SecurityProvider = new LevelSecurity("PASSWORD", PROTOCOL.Stream) };
		var form = new Form();
		var p = new CanbusForm.CanPanel(true) { Dock = DockStyle.Fill, settings = new CanbusForm.Settings().Main };
		form.Controls.Add(p);
		form.Show();
		// the filter of all boxes (single-box mode): PGNs 0xFExx only
		((ToolStripTextBox)Get(p.cantools[0], "edMsk")).Text = "00FF0000";
		((ToolStripTextBox)Get(p.cantools[0], "edId")).Text = "00FE0000";
		// The task gets the link before it starts, and the link is opened only after the task is
		// running.
		p.task = new CanbusForm.Task(p) { Link = link };
		p.task.Start();
		link.Open();
		// Both ids pass the filter set above: 0x38FEF100 & 0x00FF0000 gives 0x00FE0000, which
		// equals edId; a 0xF0xx PGN would give 0x00F00000 and be dropped.
		ulong ccvs = CanbusForm.MSG.GetHash(0x38FEF100, 8, CanbusForm.V.Any), dd = CanbusForm.MSG.GetHash(0x38FEFC00, 8, CanbusForm.V.Any);
		// Its result is not asserted; the checks below fail if either message never arrived within
		// the default 15 seconds.
		Until(() => p.byidm.ContainsKey(ccvs) && p.byidm.ContainsKey(dd));
		// Read before stop, while the task's version reply is still on the panel.
		var fw = p.edFwVer.Text;
		p.stop();
		unit.Stop();
		form.Close();

		Assert.Equal("5.31", fw);
		// Every listed message carries 0xFE in bits 16 to 23, so the single-box filter held.
		Assert.All(p.byidm.Values, m => Assert.Equal(0xFEu, m.m.id >> 16 & 0xFF));
		Assert.StartsWith("speed= 50.00 km/h", ((TextBox)Get(p.byidm[ccvs].c, "edVals")).Text);
		Assert.StartsWith("fuel-level=62.4%", ((TextBox)Get(p.byidm[dd].c, "edVals")).Text);
	}

	[Fact]
	public void StateFormShowsUnitAndDownloadsAllReportsToTreeAndCsv()
	{
		var unit = new LevelUnit.Unit(7560047, "state5");
		// Twenty records, which the tree must list under the one unit node.
		unit.MakeRecords(20);
		var form = new StateForm();
		try
		{
			using (new Line(18, unit.Listen(0)))
			{
				form.Show();
				((ToolStripItem)Get(form, "edPort")).Text = "38";
				((ToolStripItem)Get(form, "edPsw")).Text = "state5";
				((ToolStripItem)Get(form, "btOpen")).PerformClick();
				var tree = (TreeView)Get(form, "repw");
				// Thirty seconds here, since twenty reports come over the serial line.
				Until(() => tree.Nodes.Count == 1 && tree.Nodes[0].Nodes.Count == 20, 30);
				Assert.Equal("5.23", ((ToolStripItem)Get(form, "edFwVer")).Text);
				Assert.Contains("DID:  07560047", ((TextBox)Get(form, "xsta")).Text);
				Assert.Equal(20, tree.Nodes[0].Nodes.Count);
				// Stopped inside the using, before socat is killed under the open port.
				form.stop();
			}
			var csv = new MemoryStream();
			// The export runs after the line is closed, from the reports already downloaded.
			form.export(csv);
			var lines = Encoding.UTF8.GetString(csv.ToArray()).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal("dev;type;time;data;raw", lines[0]);
			// One header line plus one line per record: 1 + 20.
			Assert.Equal(21, lines.Length);
			// {0,3:D} pads the type to three characters, and recs[19] is the newest record.
			Assert.StartsWith(STR.Invariant("7560047;{0,3:D};{1:yyyy-MM-dd HH:mm:ss};", (byte)Level.Record.TYPE.STATE2, unit.recs[19].time), lines[1]); // newest first
		}
		finally { form.Dispose(); unit.Stop(); }
	}

	[Fact]
	public void LevelFindLogsUnitHwFwOrAccessDenied()
	{
		var find = Type.GetType("Level.LevelFindForm, LevelFind");
		// The instance is made with its non-public constructor allowed; only its security provider
		// is kept, so the probe uses LevelFind's password.
		var lsec = (ILevelSecurityProvider)Get(Activator.CreateInstance(find, true), "lsec");
		var form = new Form();
		var log = new DebugLog();
		form.Controls.Add(log);
		form.Show();
		// a unit with LevelFind's password, then one with another
		foreach (var psw in new[] { "<device-password>", "another" })
		{
			var unit = new LevelUnit.Unit(7560045, psw);
			using (new Line(19, unit.Listen(0)))
				((Transmitter.Closing)Activator.CreateInstance(find.GetNestedType("MyTx", BindingFlags.NonPublic), Any, null, new object[] { log, new Link.Com(new ComStream(39)) { SecurityProvider = lsec } }, null)).Join();
			unit.Stop();
		}
		// The log is filled on the window thread, so messages are pumped until the denial shows.
		Until(() => log.Text.Contains("denied"));
		form.Close();

		Assert.Equal(new[] { "COM39 HW 7300.02 FW 5.23", "COM39 - Access denied" }, log.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
	}

	[Fact]
	public void TalreVexLogsTheKeyTheUnitReadsOnce()
	{
		var unit = new LevelUnit.Unit(7560046, "PASSWORD");
		var form = new TalreVexForm();
		var log = (DebugLog)Get(form, "main");
		using (new Line(18, unit.Listen(0)))
		{
			form.Show();
			((ToolStripItem)Get(form, "edPort")).Text = "38";
			((ToolStripItem)Get(form, "btOpen")).PerformClick();
			Assert.True(Until(() => log.Text.Length > 0), "no key logged");
			// The condition never holds; this only pumps for two seconds so further polls have
			// time to log a duplicate.
			Until(() => false, 2); // more polls read the same key
			form.Close();
		}
		unit.Stop();

		// 7560046 is 0x735B6E, written as twelve hex digits.
		Assert.Equal(new[] { "000000735B6E" }, log.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)); // the key's serial: the unit's id
	}

	[Fact]
	public void TerminalRunsAMacroOnTheSerialLineAndLogsIt()
	{
		// A unique name, so the log starts empty.
		var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
		var unit = new LevelUnit.Unit(7560047, "1234");
		// The macro goes into the shared settings and is removed after the line closes.
		var macro = TerminalForm.settings.Macros.Add("out2on", "login 1234\nout2 1");
		var t = new Terminal { settings = TerminalForm.settings.Main };
		var form = new Form();
		form.Controls.Add(t);
		using (new Line(18, unit.Listen(0)))
		{
			form.Show();
			t.edPort.Text = "38";
			((ToolStripItem)Get(t, "btOpen")).PerformClick();
			Assert.True(Until(() => ((Link)Get(t, "link")).IsOn), "the line is not open");
			((ToolStripItem)Get(t, "edLog")).Text = path;
			Call(t, "LogClick", t, EventArgs.Empty);
			((ToolStrip)Get(t, "cmds")).Items.OfType<ToolStripButton>().Single(b => b.Tag == macro).PerformClick();
			// The unit's io reads 2 once "out2 1" is handled after the login.
			Until(() => ((Control)Get(t, "box")).Text.Contains("WELCOME") && unit.io == 2);
			// The same handler as before, called again ahead of the file being read at the end.
			Call(t, "LogClick", t, EventArgs.Empty);
			t.stop();
			form.Close();
		}
		TerminalForm.settings.Macros.Remove(macro);
		unit.Stop();

		Assert.Contains("WELCOME", ((Control)Get(t, "box")).Text); // the unit's answer to the login line
		Assert.Equal(2, unit.io); // out2 1
		Assert.Contains("WELCOME", File.ReadAllText(path));
		File.Delete(path);
	}
}
