// Tests of QuateRix.exe's unit state jobs through its own classes against the stand-in unit (stubs/LevelUnit) on
// 127.0.0.1: a TCP connection added from the Connection menu and opened with the Open button, the state pages, the
// I/O grid menus, the action log, the terminal, and a wrong password. Needs a display (xvfb).
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Level;
using Solvario;
using Xunit;
using static Helpers;

[Collection("QuateRix")]
public class QuateRixStateTests : IDisposable
{
	const uint Id = 7560321;
	const string Psw = "state7";
	readonly QuateRixIde ide;
	// a product with CAN (BlueWire) so the CAN page is polled too
	readonly LevelUnit.Unit unit = new LevelUnit.Unit(Id, Psw) { ptid = 0xC5 };
	readonly int port;

	public QuateRixStateTests(QuateRixIde ide) { this.ide = ide; port = unit.Listen(0); }

	public void Dispose() { ide.CloseAll(); unit.Stop(); }

	static QuateRix.Unit Cur => QuateRixIde.Cur;
	void Until(Func<bool> ok, string what, int tries = 300) => ide.Until(ok, what, tries);

	/// <summary>Connection > Add New, type TCP, the stand-in's address and the password, then the Open button.</summary>
	void Connect(string psw)
	{
		ide.Open(QuateRix.Con.T.TCP, c => { c.Address = new IPEndPoint(IPAddress.Loopback, port); c.Password = psw; });
		Until(() => Cur?.DeviceId == Id, "unit");
	}

	QuateRix.Unit Online()
	{
		Connect(Psw);
		var u = Cur;
		Until(() => u.ver != null && u.sta != null && u.gsm != null && u.gps != null && u.io != null && u.ains != null && u.can != null && u.run != null, "state");
		return u;
	}

	/// <summary>Selects a node of the state tree, as a click does, and returns the view it shows.</summary>
	static object Show(string node)
	{
		QuateRixIde.Select("TSTA", node);
		return QuateRixIde.Get("CURSTA");
	}

	[Fact]
	public void TcpConnectionFromMenuFillsStatePages()
	{
		unit.clock = new DateTime(2031, 5, 6, 7, 8, 9, DateTimeKind.Utc) - DateTime.UtcNow;
		unit.sleeping = true;
		var u = Online();
		ide.Ui(() =>
		{
			Assert.Equal("5.23", u.ver.FirmVerStr());
			Assert.StartsWith("07560321", (string)Get(Show("nSta"), "DevID"));
			Assert.Contains("12.00 V", (string)Get(Show("nSta"), "Power"));
			Assert.Equal("Sleeping", (string)Get(Show("nSta"), "Sleep"));  // the unit's status
			Assert.StartsWith("2031-05-06 07:0", (string)Get(Show("nSta"), "InternalTime"));
			Assert.Equal("000000007560321", ((string)Get(Show("nStaGsm"), "IMEI")).Trim());
			Assert.Contains("50.0755", (string)Get(Show("nStaGps"), "Latitude"));
			Assert.Contains("km/h", (string)Get(Show("nStaCan"), "Speed"));
			var io = (IList)Show("nIo");
			Assert.Equal("12.00", Get(io[0], "Value"));
			Assert.Equal(0, ((IList)Show("nRun")).Count); // no action run yet
		});
	}

	[Fact]
	public void DeleteInIdeDropsTheRecordsHeldUntilTheNextDownload()
	{
		unit.MakeRecords(20);
		Online();
		var dbase = (IDictionary)QuateRixIde.Get("DBASE");
		Func<int> held = () => dbase.Contains(Id) ? ((ReportView.Buffer)dbase[Id]).TopRecords.Length : 0;
		Until(() => held() == 20, "the records downloaded");
		lock (unit)   // the unit answers nothing meanwhile, so no bulk refills the buffer between the delete and the checks
		{
			Thread.Sleep(300);   // a bulk already sent is taken in first
			ide.Ui(() =>
			{
				var report = (ReportAndMap)Show("nLog");
				Assert.Equal(20, report.Nodes.Count);
				((ToolStripItem)Get(QuateRixIde.Get("LOGBAR"), "btDelHere")).PerformClick();
				Assert.Equal(0, held());
				((QuateRix.IStateView)report).RefreshView(QuateRix.StateViewRefresh.ViewChange);   // as the view refreshes
				Assert.Equal(0, report.Nodes.Count);
			});
		}
		Until(() => held() == 20, "the records downloaded again");
	}

	[Fact]
	public void MultiUnitSwitchShownAsSoonAsOneUnitAtATimeIsOff()
	{
		Online();
		ide.Ui(() =>
		{
			var ui = (QuateRix.UIStt)QuateRixIde.Get("UISTT");
			var combo = (Control)Get(QuateRixIde.Get("TERM"), "modeCombo");
			ui.OneUnit = false;   // as the Settings page sets it
			Assert.True(combo.Visible);
			ui.OneUnit = true;
			Assert.False(combo.Visible);
		});
	}

	[Fact]
	public void OldOverviewShowsTheUnit()
	{
		Online();
		ide.Ui(() => Show("nStaOld"));
		Until(() => ((Control)QuateRixIde.Get("SMEMO")).Text.Contains("7560321"), "the unit in the old overview");
		ide.Ui(() => Assert.Contains("12.00 V", ((Control)QuateRixIde.Get("SMEMO")).Text));
	}

	[Fact]
	public void OutputCounterAndGroupSetFromIoGridSeenInNextState()
	{
		Online();
		object io = null;
		ide.Ui(() =>
		{
			io = Show("nIo");
			var grid = QuateRixIde.Get("FGRID");
			Grid.CellClickArgs Click(MouseButtons b, int col, int row) => new Grid.CellClickArgs(new System.Drawing.Point(col, row + 1), new MouseEventArgs(b, 1, 0, 0, 0), System.Drawing.Rectangle.Empty);
			Call(io, "CellMouseClick", grid, Click(MouseButtons.Left, 7, 1));      // output 2 toggled on
			Call(io, "CellMouseClick", grid, Click(MouseButtons.Right, 8, 2));     // counter 3: its menu
			((ToolStripItem)((ToolStrip)Get(io, "CntMenu")).Items[0]).Text = "4321";
			((ToolStrip)Get(io, "CntMenu")).Items[1].PerformClick();
			Call(io, "CellMouseClick", grid, Click(MouseButtons.Right, 1, 3));     // group 4: its menu
			((ToolStrip)Get(io, "GrpMenu")).Items[0].PerformClick();
		});
		Until(() => Get(((IList)io)[1], "State") as string == "1" && (uint?)Get(((IList)io)[2], "Counter") == 4321 && (bool)Get(((IList)io)[3], "G"), "set in the next state");
		Assert.Equal(2, unit.hw); Assert.Equal(4321u, unit.cntr[2]); Assert.Equal(8u, unit.groups);
	}

	[Fact]
	public void ActionRunAndTimerStartedShowInActionAndTimerLog()
	{
		var u = Online();
		string name = null, timer = null; C7 cfg = null;
		ide.Ui(() =>
		{
			QuateRixIde.Menu.AddAction.PerformClick();
			foreach (ToolStripItem i in QuateRixIde.Menu.AddTimeObj.DropDownItems) if (i.Tag != null) { i.PerformClick(); break; }
			cfg = (C7)QuateRixIde.It(QuateRixIde.Bar("C7BAR"));
			name = cfg.Actions[cfg.Actions.Count - 1].Name;
			var t = (C7.Timer)cfg.Timers[cfg.Timers.Count - 1];
			t.Period = 60; timer = t.Name;
		});
		// the unit holds the editor's configuration, sent the way a host writes it
		using (var host = new Host(port, Id, Psw)) host.Configuration(cfg);
		ide.Ui(() => { u.actcmd = name + " 1"; u.Once += u.runact; });
		Until(() => unit.ran.Count == 1, "the action run");
		ide.Ui(() => { u.txtcmd = timer + " 1"; u.Once += u.sendtxt; });
		object run = null;
		ide.Ui(() => run = Show("nRun"));
		Until(() => ((IList)run).Count == 1 && (string)Get(((IList)run)[0], "Action") == name && (string)Get(((IList)run)[0], "Timer") == timer, "the action and the timer in the log");
	}

	[Fact]
	public void TextCommandFromTerminalAnswerShown()
	{
		Online();
		object term = null;
		ide.Ui(() =>
		{
			term = QuateRixIde.Get("TERM");
			var h = ((Control)Get(term, "box")).Handle; // the log shows what it gets once it has a window
			unit.io = 2;
			((TextBox)Get(term, "cmd")).Text = "out2 ?";  // the unit answers with the output's state
			Call(term, "cmdKeyPress", term, new KeyPressEventArgs('\r'));
		});
		Until(() => ((Control)Get(term, "box")).Text.Contains("out2 1"), "the answer");
	}

	[Fact]
	public void WrongPasswordRefusedAndSaid()
	{
		Connect("wrong");
		var u = Cur;
		Until(() => ((Control)QuateRixIde.Get("EVTBAR")).Text.Contains("Wrong Password"), "the refusal");
		Assert.Null(u.ver);
	}
}
