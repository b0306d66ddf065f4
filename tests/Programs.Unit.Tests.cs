// Tests of the small programs' jobs against the stand-in unit (stubs/LevelUnit) started in-process on a free
// 127.0.0.1 port, through the programs' own classes: CanbusForm's Task over Link.Tcp; LevelFind's probe and StateForm's
// download over a serial line (socat PTY at /dev/ttyACM19 = port 39, /dev/ttyACM5 = port 25), which needs the test
// host run with LD_PRELOAD=bin/ptyioctl.so.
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

public class ProgramsUnitTests
{
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
	static object Get(object o, string name) => o.GetType().GetField(name, Any).GetValue(o);

	[Fact]
	public void CanbusConfiguresBoxesListsDecodedMessagesAndSavesThem()
	{
		var unit = new LevelUnit.Unit(7560043, "PASSWORD") { ptid = 1 };
		var link = new Link.Tcp { Address = new IPEndPoint(IPAddress.Loopback, unit.Listen(0)), SecurityProvider = new LevelSecurity("PASSWORD", PROTOCOL.Stream) };
		var form = new Form();
		var p = new CanbusForm.CanPanel(true) { Dock = DockStyle.Fill, settings = new CanbusForm.Settings().Main };
		form.Controls.Add(p);
		form.Show();
		// the filter of all boxes (single-box mode): PGNs 0xFExx only
		((ToolStripTextBox)Get(p.cantools[0], "edMsk")).Text = "00FF0000";
		((ToolStripTextBox)Get(p.cantools[0], "edId")).Text = "00FE0000";
		p.task = new CanbusForm.Task(p) { Link = link };
		p.task.Start();
		link.Open();
		ulong ccvs = CanbusForm.MSG.GetHash(0x38FEF100, 8, CanbusForm.V.Any), dd = CanbusForm.MSG.GetHash(0x38FEFC00, 8, CanbusForm.V.Any);
		for (int i = 0; i < 200 && !(p.byidm.ContainsKey(ccvs) && p.byidm.ContainsKey(dd)); i++) { Application.DoEvents(); Thread.Sleep(50); }
		p.stop();
		unit.Stop();

		Assert.NotEqual("OFF", p.edFwVer.Text);
		Assert.All(p.byidm.Values, m => Assert.Equal(0xFEu, m.m.id >> 16 & 0xFF));
		Assert.StartsWith("speed= 50.00 km/h", ((TextBox)Get(p.byidm[ccvs].c, "edVals")).Text);
		Assert.StartsWith("fuel-level=62.4%", ((TextBox)Get(p.byidm[dd].c, "edVals")).Text);
		var path = Path.GetTempFileName();
		p.save(path, 1);
		var b = new CanbusForm.CanPanel(true);
		b.load(path, 1);
		File.Delete(path);
		form.Close();
		Assert.Equal(p.byidm.Keys, b.byidm.Keys);
		Assert.Equal(p.byidm[ccvs].Select(m => m.dta), b.byidm[ccvs].Select(m => m.dta));
	}

	[Fact]
	public void StateFormShowsUnitAndDownloadsAllReportsToTreeAndCsv()
	{
		var unit = new LevelUnit.Unit(7560047, "state5");
		unit.MakeRecords(20);
		File.Delete("/dev/ttyACM5");
		var sc = Process.Start(new ProcessStartInfo("socat", "PTY,link=/dev/ttyACM5,raw,echo=0 TCP:127.0.0.1:" + unit.Listen(0)) { UseShellExecute = false });
		var form = new StateForm();
		try
		{
			for (int i = 0; i < 100 && !File.Exists("/dev/ttyACM5"); i++) Thread.Sleep(50);
			form.Show();
			((ToolStripItem)Get(form, "edPort")).Text = "25";
			((ToolStripItem)Get(form, "edPsw")).Text = "state5";
			((ToolStripItem)Get(form, "btOpen")).PerformClick();
			var tree = (TreeView)Get(form, "repw");
			for (int i = 0; i < 600 && !(tree.Nodes.Count == 1 && tree.Nodes[0].Nodes.Count == 20); i++) { Application.DoEvents(); Thread.Sleep(50); }
			Assert.Equal("5.23", ((ToolStripItem)Get(form, "edFwVer")).Text);
			Assert.Contains("DID:  07560047", ((TextBox)Get(form, "xsta")).Text);
			Assert.Equal(20, tree.Nodes[0].Nodes.Count);
			var csv = new MemoryStream();
			form.export(csv);
			Assert.Equal(21, Encoding.UTF8.GetString(csv.ToArray()).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Length);
		}
		finally { form.stop(); form.Dispose(); sc.Kill(); sc.WaitForExit(); File.Delete("/dev/ttyACM5"); unit.Stop(); }
	}

	[Fact]
	public void LevelFindLogsUnitHwFwOrAccessDenied()
	{
		var find = Type.GetType("Level.LevelFindForm, LevelFind");
		var lsec = (ILevelSecurityProvider)Get(Activator.CreateInstance(find, true), "lsec");
		var form = new Form();
		var log = new DebugLog();
		form.Controls.Add(log);
		form.Show();
		// a unit with LevelFind's password, then one with another
		foreach (var psw in new[] { "<device-password>", "another" })
		{
			var unit = new LevelUnit.Unit(7560045, psw);
			File.Delete("/dev/ttyACM19"); // a link left by a killed socat
			var sc = Process.Start(new ProcessStartInfo("socat", "PTY,link=/dev/ttyACM19,raw,echo=0 TCP:127.0.0.1:" + unit.Listen(0)) { UseShellExecute = false });
			try
			{
				for (int i = 0; i < 100 && !File.Exists("/dev/ttyACM19"); i++) Thread.Sleep(50);
				((Transmitter.Closing)Activator.CreateInstance(find.GetNestedType("MyTx", BindingFlags.NonPublic), Any, null, new object[] { log, new Link.Com(new ComStream(39)) { SecurityProvider = lsec } }, null)).Join();
			}
			finally { sc.Kill(); sc.WaitForExit(); File.Delete("/dev/ttyACM19"); unit.Stop(); }
		}
		for (int i = 0; i < 100 && !log.Text.Contains("denied"); i++) { Application.DoEvents(); Thread.Sleep(50); }
		form.Close();

		Assert.Equal(new[] { "COM39 HW 7300.02 FW 5.23", "COM39 - Access denied" }, log.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
	}
}
