// Tests of D7.exe (D7) against the stand-in unit (stubs/LevelUnit) on 127.0.0.1, which holds a configuration
// with a time switch, a display configuration and an analog schedule: the App connects over TCP (a click on the
// connection in its list) and shows the display, a button sends its command, the time switch and the analog schedule
// are read, changed and written back. Needs a display (xvfb).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Level;
using Solvario;
using Xunit;
using static Helpers;

public class D7OnlineTests : IDisposable
{
	const uint Id = 7560077;
	const string Psw = "4321";
	readonly LevelUnit.Unit unit = new LevelUnit.Unit(Id, Psw);
	readonly int port;
	readonly Host host;
	readonly D7.App app;

	public D7OnlineTests()
	{
		host = new Host(port = unit.Listen(0), Id, Psw);
		// the unit's configuration with a time switch on 6-7 h and 16-21 h
		var c = new C7();
		var ts = new C7.TimeSwitch { Name = "tsw1", Mode = C7.TimeSwitch.MODE.Hour };
		c.Timers.Add(ts); ts.Bits = new byte[] { 0xC0, 0x00, 0x3F };
		host.Configuration(c);
		// the display configuration: a button, the state it sets, the schedules on a second page
		var d = new D7();
		var main = new D7.Page { Name = "main", Caption = "Home" }; d.Pages.Add(main);
		main.Rows.Add(new D7.Button { Text = "Output 1 on", Exec = "out1 1" });
		main.Rows.Add(new D7.State { Label = "Output 1", Item = "out1" });
		main.Rows.Add(new D7.Menu { Text = "Schedules", GoTo = "sched" });
		var sched = new D7.Page { Name = "sched", Caption = "Schedules" }; d.Pages.Add(sched);
		sched.Rows.Add(new D7.TimeSwitch { Item = "tsw1" });
		sched.Rows.Add(new D7.AnalogSched { Item = "asch1" });
		host.Display(d);
		// an analog schedule of 3 points with one value each: 6:00 21.0, 22:00 18.0, 24:00 17.0
		var a = new byte[70 + 3 * 3]; a[0] = 3; a[1] = 1;
		a[70] = 36; a.setw(71, 210); a[73] = 132; a.setw(74, 180); a[76] = 144; a.setw(77, 170);
		Assert.True(host.Tx.Send(new SetObject(33, "asch1", 10, a))?.Good);
		// the App's connection list holds the unit's TCP connection
		var st = new D7.App.Settings();
		st.Connections.Add(new D7.App.Con.Tcp("Unit", Psw, "127.0.0.1:" + port));
		st.XmlSerialize();
		app = new D7.App();
		app.Show();
	}

	public void Dispose() { app.Close(); app.Dispose(); host.Dispose(); unit.Stop(); }

	D7.ExecView View => All(app).OfType<D7.ExecView>().Single();

	/// <summary>A click on the unit's connection in the list, until the unit's display configuration shows.</summary>
	D7 Connected()
	{
		All(app).OfType<D7.App.ConBtn>().Single(b => b.Text == "Unit").PerformClick();
		Assert.True(Until(() => View.Visible && View.Configuration != null), "display configuration not loaded");
		return View.Configuration;
	}

	/// <summary>Goes to the schedule page, whose schedules are read from the unit.</summary>
	T OnSchedulePage<T>(Func<T, byte[]> data) where T : Control
	{
		View.GoTo(Connected()["sched"] as D7.Page);
		var v = All(app).OfType<T>().Single();
		Assert.True(Until(() => data(v) != null && v.Enabled), typeof(T).Name + " not read from the unit");
		return v;
	}

	static void Click(Control parent, string text) => All(parent).OfType<D7.ViewButtonBase>().First(b => b.Text == text).PerformClick();

	[Fact]
	public void ConnectsOverTcpAndShowsTheUnitsDisplayConfiguration()
	{
		var cfg = Connected();
		Assert.Equal(new[] { "main", "sched" }, cfg.Pages.Select(p => p.Name));
		Assert.Same(cfg["main"], View.Definition);
		Assert.Contains(All(View), c => c.Visible && (c as D7.IView)?.Definition is D7.Button b && b.Exec == "out1 1");
	}

	[Fact]
	public void ButtonSendsItsCommandToTheUnit()
	{
		Connected();
		Assert.Equal(0, unit.io & 1);
		Click(View, "Output 1 on");
		Assert.True(Until(() => (unit.io & 1) != 0), "output 1 not set in the unit");
		// the state row polls the item and shows the unit's new value
		var state = All(View).OfType<D7.ViewEditBox>().Single(v => v.Definition.Item == "out1");
		Assert.True(Until(() => state.Value == "1"));
	}

	[Fact]
	public void TimeSwitchReadChangedAndWrittenBack()
	{
		var v = OnSchedulePage<D7.ViewTimeSwitch>(t => t.Data);
		Assert.Equal(new byte[] { 0xC0, 0x00, 0x3F }, v.Data.Skip(8).ToArray());
		Click(v, "10h");
		Assert.True(v.Dirty);
		Click(v, "Save");
		// written into the time switch of the unit's configuration, as C7 reads it back
		Assert.True(Until(() => !v.Dirty && v.Enabled));
		var c = new C7();
		c.Read(new MemoryStream(unit.basic), new MemoryStream(unit.extended));
		Assert.Equal(new byte[] { 0xC0, 0x04, 0x3F }, c.Timers.OfType<C7.TimeSwitch>().Single(t => t.Name == "tsw1").Bits);
	}

	[Fact]
	public void AnalogScheduleReadChangedAndWrittenBack()
	{
		var v = OnSchedulePage<D7.ViewAnalogSched>(a => a.Data);
		var boxes = All(v).OfType<D7.App.EditBox>().Select(b => b.Text).ToArray();
		Assert.Equal(new[] { "6:00", "210", "22:00", "180", "24:00", "170" }, boxes);
		All(v).OfType<D7.App.EditBox>().First(b => b.Text == "180").Text = "185";
		All(v).OfType<D7.App.EditBox>().First(b => b.Text == "22:00").Text = "21:30";
		Click(v, "Save");
		Assert.True(Until(() => !v.Dirty && v.Enabled));
		var got = host.Tx.Send(new GetObject(33, 10, 79, "asch1"))?.Payload as GetObject;
		Assert.Equal(new byte[] { 129, 185, 0 }, got.data.Skip(73).Take(3).ToArray());
	}
}
