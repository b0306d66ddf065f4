// Tests of examples/LinkExample (Level.dll's LinkForm, DemoReportStore, Updater and their views) through its own
// form against the stand-in unit started in-process, on a socat serial line (/dev/ttyACM15 = port 35,
// /dev/ttyACM16 = port 36); the test host runs with LD_PRELOAD=bin/ptyioctl.so.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Level;
using Solvario;
using Xunit;

public class ExampleTests
{
	static T Get<T>(object o, string name) => (T)Helpers.Get(o, name);
	static bool Until(Func<bool> done) => Helpers.Until(done, 60);

	/// <summary>The example connected to the unit over a serial line; the job runs; the line is taken down.</summary>
	static void Connected(LevelUnit.Unit unit, int port, string[] args, Action<LinkExample> job)
	{
		var form = new LinkExample(args);
		using (new Line(port - 20, unit.Listen(0)))
			try
			{
				form.Show();
				Get<ToolStripTextBox>(form, "edPort").Text = port.ToString();
				Get<ToolStripTextBox>(form, "edPsw").Text = "1234";
				Get<ToolStripButton>(form, "btOpen").PerformClick();
				job(form);
			}
			finally { form.Close(); unit.Stop(); }
	}

	[Fact]
	public void ReportStoreFilledByTaskAndReadAgainOnlyNew()
	{
		var unit = new LevelUnit.Unit(7560047, "1234");
		unit.MakeRecords(20);
		Connected(unit, 35, new string[0], form =>
		{
			var store = Get<DemoReportStore>(form, "store");
			var box = Get<ToolStripTextBox>(form, "edFwVer");
			Assert.True(Until(() => store.RowCount == 20 && box.Text == "5.23"));
			Assert.Equal(System.Drawing.Color.LightGreen, box.BackColor);
			// three more records; Close and Connect again read only those
			unit.MakeRecords(3);
			var bt = Get<ToolStripButton>(form, "btOpen");
			bt.PerformClick();
			bt.PerformClick();
			Assert.True(Until(() => store.RowCount == 23));
			Thread.Sleep(500); Application.DoEvents();
			Assert.Equal(unit.recs.Select(r => r.offset), store.Rows.Cast<DataGridViewRow>().Select(r => ((DemoReportStore.Row)r.DataBoundItem).Offset));
		});
	}

	[Fact]
	public void UpdaterWritesFirmwareAndUnitReportsNewVersion()
	{
		var path = Path.GetTempFileName() + ".fw";
		File.WriteAllBytes(path, Helpers.Firmware(31));
		var unit = new LevelUnit.Unit(7560048, "1234");
		Connected(unit, 36, new[] { path }, form =>
		{
			var updates = Get<UpdaterProgressTable>(form, "updates");
			var texts = new System.Collections.Generic.List<string>();
			updates.ControlAdded += (s, e) => { var bar = ((UpdaterProgressControl)e.Control).bar; bar.TextChanged += (s2, e2) => texts.Add(bar.Text); };
			Assert.True(Until(() => texts.Contains("5.31")));
			Assert.Equal(new[] { "open firmware", "firmware", "close firmware", "5.31" }, texts.Where(t => t.Contains("firmware") || t == "5.31").Distinct());
			Assert.Equal((ushort)31, unit.fwminor);
			Assert.Equal("5.31", Get<ToolStripTextBox>(form, "edFwVer").Text);
		});
		File.Delete(path);
	}
}
