// Tests of QuateRix.exe (QuateRix) transfers with a unit, through its own bars and menus against the
// stand-in unit (stubs/LevelUnit) over TCP: the configuration, the display configuration and the internal
// configuration written and read back, reports downloaded, exported, imported and deleted, F5 and
// Shift+F5. Needs a display (xvfb).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Level;
using Solvario;
using Xunit;
using static Helpers;

/// <summary>The shared IDE with a TCP connection added from its Connection menu and opened (its Open button) to the
/// stand-in unit, which holds 20 records; closed again when the test class is done.</summary>
public sealed class QuateRixOnline : IDisposable
{
	static uint next = 7560102;
	/// <summary>Each class has a unit of its own: the IDE keeps a unit's records by its id.</summary>
	public readonly uint Id = next++;
	public readonly QuateRixIde Ide = QuateRixIde.Shared;
	public readonly LevelUnit.Unit Unit;

	public QuateRixOnline()
	{
		Unit = new LevelUnit.Unit(Id, "2468");
		int port = Unit.Listen(0);
		Unit.MakeRecords(20);
		Ide.Open(QuateRix.Con.T.TCP, c => { c.Address = new IPEndPoint(IPAddress.Loopback, port); c.Password = "2468"; });
		Ide.Until(() => QuateRixIde.Cur?.ver != null, "the unit connected");
	}

	/// <summary>The connections are closed and the unit is gone from the IDE's list before the next class connects.</summary>
	public void Dispose() { Ide.CloseAll(); Unit.Stop(); }
}

[Collection("QuateRix")]
public class QuateRixTransferTests : IClassFixture<QuateRixOnline>
{
	readonly QuateRixOnline on;
	public QuateRixTransferTests(QuateRixOnline on) { this.on = on; }

	/// <summary>A click on a button of the bar, as a user can make it: only when it is enabled.</summary>
	static void Click(ToolStrip bar, string field)
	{
		var b = (ToolStripItem)Get(bar, field);
		Assert.True(b.Enabled, field + " is disabled");
		b.PerformClick();
	}
	static ToolStripButton Btn(FileBar bar, string field) => (ToolStripButton)Get(bar, field);

	/// <summary>The bar's Write (from the menu item given), until its button shows the result.</summary>
	static void Write(FileBar bar, ToolStripItem item)
	{
		item.PerformClick();
		Assert.True(Until(() => Btn(bar, "btWrite").Enabled), "write did not finish");
		Assert.True((bool)Get(bar, "writeOk"));
	}

	/// <summary>What the bar holds counts as saved: no question before New or Read.</summary>
	static void Saved(FileBar bar) => ((Notifying.WithDirtyFlag)QuateRixIde.It(bar)).IsDirty = false;

	/// <summary>The bar's Read (from the menu item given) of what it holds saved, until the read is in.</summary>
	static void Read(FileBar bar, ToolStripItem item)
	{
		Saved(bar);
		item.PerformClick();
		Assert.True(Until(() => Btn(bar, "btRead").Enabled), "read did not finish");
	}

	static byte[] Bytes(C7 c) { var ms = new MemoryStream(); c.Write(ms); return ms.ToArray(); }

	[Fact]
	public void ConfigurationReadChangedWrittenAndReadAgainEqual() => on.Ide.Ui(() =>
	{
		var bar = QuateRixIde.Bar("C7BAR");
		var menu = QuateRixIde.Menu;
		// the unit's configuration: a GC073 one from a template (more than one block to read), with an APN and an action
		var cfg = (C7)QuateRixIde.It(bar);
		Assert.True(cfg.Read(C7.Embedded.UNI15));
		cfg.UnitType = UT.GC73;
		cfg.Apn = "internet";
		menu.AddAction.PerformClick();
		int actions = cfg.Actions.Count;
		Write(bar, menu.CfgWrite);
		Saved(bar); menu.CfgNew.PerformClick();
		// read into the editor, changed, written back and read again
		Read(bar, menu.CfgRead);
		cfg = (C7)QuateRixIde.It(bar);
		Assert.Equal("internet", cfg.Apn);
		Assert.Equal(actions, cfg.Actions.Count);
		cfg.Apn = "apn.level";
		var sent = Bytes(cfg);
		Write(bar, menu.CfgWrite);
		Saved(bar); menu.CfgNew.PerformClick();
		Read(bar, menu.CfgRead);
		cfg = (C7)QuateRixIde.It(bar);
		Assert.Equal("apn.level", cfg.Apn);
		Assert.Equal(sent, Bytes(cfg));
	});

	[Fact]
	public void DisplayConfigurationWrittenAndReadBack() => on.Ide.Ui(() =>
	{
		var bar = QuateRixIde.Bar("D7BAR");
		QuateRixIde.Menu.AddPage.PerformClick();
		var d = (D7)QuateRixIde.It(bar);
		d.Pages[0].Caption = "Home";
		string xml = d.ToXml();
		Write(bar, QuateRixIde.Menu.DspWrite);
		Saved(bar); QuateRixIde.Menu.DspNew.PerformClick();
		Read(bar, QuateRixIde.Menu.DspRead);
		Assert.Equal(xml, ((D7)QuateRixIde.It(bar)).ToXml());
	});

	[Fact]
	public void InternalConfigurationWrittenAndReadBack() => on.Ide.Ui(() =>
	{
		var bar = QuateRixIde.Bar("ICBAR");
		var ic = (IntCfg7)QuateRixIde.It(bar);
		ic.M3Xc = 11; ic.M3Zc = -5;
		Write(bar, Btn(bar, "btWrite"));
		Saved(bar); Btn(bar, "btNew").PerformClick();
		Assert.Equal(0, ((IntCfg7)QuateRixIde.It(bar)).M3Xc);
		Read(bar, Btn(bar, "btRead"));
		ic = (IntCfg7)QuateRixIde.It(bar);
		Assert.Equal(11, ic.M3Xc);
		Assert.Equal(-5, ic.M3Zc);
	});

	/// <summary>Answers the next file dialog the program opens as a user does: the file name typed, Save/Open pressed
	/// (and OK to Mono's note that the folder it remembered is gone).</summary>
	static void Answer(string path)
	{
		var t = new System.Windows.Forms.Timer { Interval = 200 };
		bool typed = false;
		t.Tick += (s, e) =>
		{
			var forms = Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList();
			var box = forms.FirstOrDefault(x => x.AcceptButton == null);
			var f = forms.FirstOrDefault(x => x.AcceptButton != null);
			if (box != null) box.Close();
			else if (f != null && !typed)
			{
				typed = true;
				All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
				f.BeginInvoke(new Action(((Button)f.AcceptButton).PerformClick));  // after this tick: its answers need the timer again
			}
			else if (f == null && typed) t.Stop();
		};
		t.Start();
	}

	[Fact]
	public void ReportsDownloadedExportedImportedDeleted() => on.Ide.Ui(() =>
	{
		var dbase = (IDictionary)QuateRixIde.Get("DBASE");
		Assert.True(Until(() => dbase.Contains(on.Id) && ((ReportView.Buffer)dbase[on.Id]).TopRecords.Length == 20, 30), "records not downloaded");
		var log = (ReportView.Buffer)dbase[on.Id];
		// the Report node of the tree shows them in the report tree; with the map on, a record's position is shown on the map
		var tree = (TreeView)QuateRixIde.Get("TSTA");
		tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == "Report");
		var report = (ReportAndMap)QuateRixIde.Get("REPORT");
		Assert.Equal(20, report.Nodes.Count);
		var bar = (ToolStrip)QuateRixIde.Get("LOGBAR");
		Click(bar, "MapsXb");
		report.SelectedNode = report.Nodes[3];
		var rec = (Level.Record.IPos)report.Nodes[3].Tag;
		var map = (GMap.NET.WindowsForms.GMapControl)typeof(ReportAndMap).GetField("map", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(report);
		Assert.True(map.Visible);
		Assert.Equal(rec.Latitude, map.Position.Lat, 6);
		Assert.Equal(rec.Longitude, map.Position.Lng, 6);
		// the unit's records exported as CSV and GPX (Export Selected: the tree's unit)
		string csv = Path.Combine(on.Ide.Dir, "rep.csv"), gpx = Path.Combine(on.Ide.Dir, "rep.gpx");
		// (the dialog starts in the test's folder, not in the one Mono remembered from an earlier run)
		((FileDialog)Get(bar, "dlgExport")).InitialDirectory = on.Ide.Dir;
		Answer(csv);
		Click(bar, "btExportSel");
		Assert.Equal(21, File.ReadAllLines(csv).Length);
		Answer(gpx);
		Click(bar, "btExportSel");
		Assert.Equal(20, System.Xml.Linq.XDocument.Load(gpx).Descendants().Count(e => e.Name.LocalName == "trkpt"));
		// the CSV imported: its records join the downloaded ones in the tree
		Answer(csv);
		Click(bar, "ImportBtn");
		Assert.Equal(log.TopRecords.Select(r => r.time), log.imported.Select(r => r.time));  // oldest first, as downloaded
		Assert.Equal(40, report.Nodes.Count);
		Assert.Same(log.imported.Last(), report.Nodes[0].Tag);  // newest at the top, as the downloaded ones
		// deleted in the unit
		Click(bar, "btDelete");
		Assert.True(Until(() => on.Unit.recs.Count == 0), "records not deleted in the unit");
	});

	/// <summary>A key pressed in the IDE's window (its dialog keys: F5, Shift+F5).</summary>
	void Press(Keys k) => typeof(QuateRix).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(on.Ide.Ide, new object[] { k });

	[Fact]
	public void F5TestsTheDisplayConfigurationWithTheUnit() => on.Ide.Ui(() =>
	{
		var bar = QuateRixIde.Bar("D7BAR");
		QuateRixIde.Menu.AddPage.PerformClick();
		var d = (D7)QuateRixIde.It(bar);
		d.Pages[0].Rows.Add(new D7.Button { Text = "Output 1 on", Exec = "out1 1" });
		var node = (TreeNode)Get(bar, "node");
		node.TreeView.SelectedNode = node;
		on.Unit.io = 0;
		Press(Keys.F5);
		var exec = Application.OpenForms.OfType<D7.ExecForm>().Single(f => !(f is D7.App));
		try
		{
			All(exec).OfType<D7.ViewButtonBase>().First(b => b.Text == "Output 1 on").PerformClick();
			Assert.True(Until(() => (on.Unit.io & 1) != 0), "output 1 not set in the unit");
		}
		finally { exec.Close(); }
	});

	[Fact]
	public void ShiftF5OpensD7sApp() => on.Ide.Ui(() =>
	{
		Press(Keys.F5 | Keys.Shift);
		var app = Application.OpenForms.OfType<D7.App>().Single();
		Assert.True(app.Visible);
		app.Close();
	});
}

/// <summary>Two units on serial lines (socat at /dev/ttyACM6 and /dev/ttyACM7 = ports 26, 27), both connections open at
/// once: "All to USB" writes the configuration to both.</summary>
[Collection("QuateRix")]
public class QuateRixMultiUnitTests : IDisposable
{
	readonly QuateRixIde ide = QuateRixIde.Shared;
	readonly LevelUnit.Unit[] units = { new LevelUnit.Unit(7560086, "multi"), new LevelUnit.Unit(7560087, "multi") };
	readonly Line[] lines;
	readonly QuateRix.UIStt ui = (QuateRix.UIStt)QuateRixIde.Get("UISTT");

	public QuateRixMultiUnitTests() { lines = new[] { new Line(6, units[0].Listen(0)), new Line(7, units[1].Listen(0)) }; }

	public void Dispose()
	{
		ide.CloseAll();
		ide.Ui(() => ui.OneConn = ui.OneUnit = true);
		for (int i = 0; i < 2; i++) { lines[i].Dispose(); units[i].Stop(); }
	}

	[Fact]
	public void AllToUsbWritesTheConfigurationToBothLocalUnits()
	{
		ide.Ui(() => ui.OneConn = ui.OneUnit = false);   // as the Settings page sets them
		foreach (var port in new[] { "26", "27" }) ide.Open(QuateRix.Con.T.Serial, c => { c.Ports = port; c.Password = "multi"; });
		ide.Ui(() =>
		{
			var open = ((IDictionary)QuateRixIde.Get("UNITS")).Values;
			Assert.True(Until(() => open.Count == 2 && open.Cast<QuateRix.Unit>().All(u => u.ver != null), 30), "the units did not connect");
			((ComboBox)Get(QuateRixIde.Get("TERM"), "modeCombo")).SelectedIndex = (int)QuateRix.Multi.USB;
			var bar = QuateRixIde.Bar("C7BAR");
			var cfg = (C7)QuateRixIde.It(bar);
			cfg.UnitType = UT.GC73;
			cfg.Apn = "usb.all";
			QuateRixIde.Menu.CfgWrite.PerformClick();
			var btWrite = (ToolStripItem)Get(bar, "btWrite");
			Assert.True(Until(() => btWrite.Enabled, 30), "write did not finish");
			Assert.All(units, u => Assert.Contains("usb.all", System.Text.Encoding.ASCII.GetString(u.basic)));
		});
	}
}
