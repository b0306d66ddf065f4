// Tests of QuateRix.exe's unit-control toolbar (StateTools) against the stand-in unit (stubs/LevelUnit) over TCP,
// through the IDE connected from its own Connection menu: reset, sleep and wake, time sync, the 3D
// sensor calibration, and a firmware file chosen in FirmSelect and written to the unit. Needs a display (xvfb).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Level;
using Solvario;
using Xunit;
using static Helpers;

[Collection("QuateRix")]
public class QuateRixControlTests : IClassFixture<QuateRixOnline>
{
	readonly QuateRixOnline on;
	public QuateRixControlTests(QuateRixOnline on) { this.on = on; }

	/// <summary>The unit-control toolbar (Tools.STATE).</summary>
	static object Bar => typeof(QuateRix).GetNestedType("Tools", BindingFlags.NonPublic).GetField("STATE", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	static ToolStripItem Button(string field) => (ToolStripItem)Get(Bar, field);
	static void Click(string field) => Button(field).PerformClick();
	static string Events => ((Control)QuateRixIde.Get("EVTBAR")).Text;

	[Fact]
	public void ResetSleepWakeAndTimeSyncFromToolbar() => on.Ide.Ui(() =>
	{
		var u = on.Unit;
		u.io = 5; u.clock = TimeSpan.FromHours(1);
		Click("btSleep");
		Assert.True(Until(() => u.sleeping), "not asleep");
		Click("btWake");
		Assert.True(Until(() => !u.sleeping && Events.Contains("Unit woken up")), "not awake");
		Click("btSync");
		Assert.True(Until(() => Math.Abs(u.clock.TotalSeconds) < 2 && Events.Contains("Time synchronized")), "time not set");
		Click("btReset");
		Assert.True(Until(() => u.resets == 1), "not reset");
		Assert.Equal(0, u.io);
	});

	/// <summary>An item of the Unit Control menu, as it shows when the menu opens.</summary>
	static ToolStripItem MenuItem(string field)
	{
		var menu = QuateRixIde.Menu.Ctrl.DropDown;
		menu.Show(); menu.Close();
		return (ToolStripItem)Get(menu, field);
	}

	[Fact]
	public void SensorCalibratedFlatThenUpsideDownFromUnitMenu() => on.Ide.Ui(() =>
	{
		var u = on.Unit;
		u.roll = 0; u.pitch = 0; u.accel = 0;
		QuateRixIde.Menu.SttBasicMode.PerformClick();  // the toolbar is hidden in Basic mode: the menu carries the steps
		try
		{
			MenuItem("miCal3d").PerformClick();
			Assert.True(Until(() => MenuItem("miContinue").Available), "no step: lay flat");
			MenuItem("miContinue").PerformClick();
			Assert.True(Until(() => Events.Contains("Turn the unit upside down")), "no step: turn over");
			u.roll = 180;
			MenuItem("miContinue").PerformClick();
			Assert.True(Until(() => Events.Contains("Calibration written")), "not written: " + Button("lbStep").Text);
		}
		finally { QuateRixIde.Menu.SttFullMode.PerformClick(); }
		// the sensor's own offset (3, -2, 4) and gain 1.1 are taken out: lying flat it reads 1 g down
		Assert.Equal(new sbyte[] { -3, 2, -4 }, new[] { u.icfg.M3Xc, u.icfg.M3Yc, u.icfg.M3Zc });
		Assert.Equal(1 / 1.1, u.icfg.M3Scale, 2);
		u.roll = 0;
		Assert.Equal(new sbyte[] { 0, 0, -50 }, new[] { u.M3d.mx, u.M3d.my, u.M3d.mz });
	});

	[Fact]
	public void FirmwareChosenInFirmSelectWrittenAndNewVersionRead() => on.Ide.Ui(() =>
	{
		// a firmware 5.31 beside the program, where FirmSelect lists them
		string path = Path.Combine(WinApi.AppExeDir, "nxlevel-5.31.fw");
		File.WriteAllBytes(path, Firmware(31));
		// the dialog's Upgrade with the listed file chosen, once it shows
		var t = new Timer { Interval = 100 };
		t.Tick += (s, e) => { var f = Application.OpenForms.OfType<FirmSelect>().FirstOrDefault(); if (f?.Selected == null) return; t.Stop(); f.DialogResult = DialogResult.OK; };
		t.Start();
		try { Click("btFw"); } finally { t.Dispose(); File.Delete(path); }
		Assert.True(Until(() => on.Unit.fwminor == 31 && Events.Contains("Firmware upgraded to 5.31"), 30), "not written: " + Events);
		var cur = QuateRixIde.Cur;
		Assert.True(Until(() => cur.ver?.fwminor == 31, 40), "version read " + cur.ver?.FirmVerStr());
	});
}
