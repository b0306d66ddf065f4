// Tests of the connection kinds beside serial and TCP, from the programs' own connection lists, against the stand-in
// unit (stubs/LevelUnit) over UDP or on a serial line (/dev/ttyACM10 = port 30) and the stand-in link server
// (stubs/LinkServer). Needs a display (xvfb).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Level;
using Solvario;
using Xunit;
using static Helpers;

/// <summary>The stand-ins of the tests: the link server, a display configuration in a unit.</summary>
static class StandIns
{
	public const string Key = "00112233445566778899AABBCCDDEEFF";
	public const int ComPort = 30, UdpPort = 7731;

	/// <summary>The link server on a free port, with the user demo/demo15 and the units given.</summary>
	public static LinkServer.Server Server(out int port, params LevelUnit.Unit[] units)
	{
		var s = new LinkServer.Server();
		s.User("demo", "demo15");
		foreach (var u in units) s.units[u.devid] = u;
		port = s.Listen(0);
		return s;
	}

	/// <summary>A display configuration of one page written into the unit, the way a host sends it.</summary>
	public static void Display(LevelUnit.Unit unit, string psw)
	{
		var d = new D7();
		var main = new D7.Page { Name = "main", Caption = "Home" }; d.Pages.Add(main);
		main.Rows.Add(new D7.Button { Text = "Output 1 on", Exec = "out1 1" });
		using (var host = new Host(unit.Listen(0), unit.devid, psw)) host.Display(d);
		unit.Stop();
	}
}

[Collection("QuateRix")]
public class QuateRixConnectionTests : IDisposable
{
	const uint Id = 7560151;
	const string Psw = "con15";
	readonly QuateRixIde ide;
	readonly LevelUnit.Unit unit = new LevelUnit.Unit(Id, Psw);
	readonly List<Action> stop = new List<Action>();

	public QuateRixConnectionTests(QuateRixIde ide) { this.ide = ide; }

	public void Dispose()
	{
		ide.CloseAll();
		foreach (var s in stop) s();
		unit.Stop(); unit.StopUdp();
	}

	static QuateRix.Unit Cur => QuateRixIde.Cur;
	static string Bar => ((Control)QuateRixIde.Get("EVTBAR")).Text;
	void Until(Func<bool> ok, string what) => ide.Until(ok, what);

	/// <summary>The unit announced, its version and position read, its state page showing it.</summary>
	void Announced()
	{
		Until(() => Cur?.DeviceId == Id, "the unit announced");
		var u = Cur;
		Until(() => u.ver != null && u.gps != null, "its state");
		ide.Ui(() => { QuateRixIde.Select("TSTA", "nSta"); Assert.StartsWith(Id.ToString("D8"), (string)Get(QuateRixIde.Get("CURSTA"), "DevID")); });
	}

	[Fact]
	public void AesUdpConnectionReceivesTheUnitAndFillsItsState()
	{
		ide.Open(QuateRix.Con.T.UDP, c => { c.Ports = StandIns.UdpPort.ToString(); c.Password = Psw; c.Protocol = PROTOCOL.AES; c.Key = new Key128(StandIns.Key); });
		unit.SendUdp("127.0.0.1:" + StandIns.UdpPort + ":" + StandIns.Key);
		Announced();
	}

	[Fact]
	public void DialConnectionDialsConnectsAndAnnouncesTheUnit()
	{
		stop.Add(new Line(StandIns.ComPort - 20, unit.Listen(0)).Dispose);
		ide.Open(QuateRix.Con.T.Dial, c => { c.Ports = StandIns.ComPort.ToString(); c.PhoneNumber = "+420123456789"; c.Password = Psw; });
		Announced();
	}

	[Fact]
	public void TunnelConnectionOpensTheUnitThroughTheLinkServer()
	{
		int port;
		var server = StandIns.Server(out port, unit);
		stop.Add(server.Stop);
		ide.Open(QuateRix.Con.T.Tunnel, c => { c.Tunnel = "127.0.0.1:" + port; c._TunnelID = "demo"; c._TunnelKey = "demo15"; c.TunnelUnits = new uint[] { Id, 7560999 }; });
		Announced();
		Until(() => Bar.Contains("Missing rights for 07560999"), "the unit the server does not have denied");
	}

	[Fact]
	public void UdpOverTunnelConnectionReceivesTheUnitThroughTheLinkServer()
	{
		int port;
		var server = StandIns.Server(out port);
		stop.Add(server.Stop);
		ide.Open(QuateRix.Con.T.TunnelUdp, c => { c.Tunnel = "127.0.0.1:" + port; c._TunnelID = "demo"; c._TunnelKey = "demo15"; c.Password = Psw; c.Protocol = PROTOCOL.Packet; });
		unit.SendUdp("127.0.0.1:" + port);
		Announced();
	}

	[Fact]
	public void WrongTunnelPasswordRefusedAndSaid()
	{
		int port;
		var server = StandIns.Server(out port, unit);
		stop.Add(server.Stop);
		ide.Open(QuateRix.Con.T.Tunnel, c => { c.Tunnel = "127.0.0.1:" + port; c._TunnelID = "demo"; c._TunnelKey = "wrong"; c.TunnelUnits = new uint[] { Id }; });
		Until(() => Bar.Contains("User denied"), "the refusal");
		Assert.Null(Cur);
	}
}

public class D7ConnectionTests : IDisposable
{
	const uint Id = 7560152;
	const string Psw = "d7con";
	readonly LevelUnit.Unit unit = new LevelUnit.Unit(Id, Psw);
	D7.App app;
	Action stop;

	public D7ConnectionTests() { StandIns.Display(unit, Psw); }

	public void Dispose()
	{
		app?.Close(); app?.Dispose();
		stop?.Invoke();
		unit.Stop(); unit.StopUdp();
	}

	/// <summary>The connection in the App's list (its settings file), its button clicked, until the unit's display configuration shows.</summary>
	void Connects(D7.App.Con con)
	{
		var st = new D7.App.Settings();
		st.Connections.Add(con);
		st.XmlSerialize();
		app = new D7.App();
		app.Show();
		All(app).OfType<D7.App.ConBtn>().Single(b => b.Text == "Unit").PerformClick();
		var view = All(app).OfType<D7.ExecView>().Single();
		Assert.True(Helpers.Until(() => view.Visible && view.Configuration != null, 30), "display configuration not loaded");
		Assert.Equal("main", view.Configuration.Pages.Single().Name);
	}

	[Fact]
	public void ServerConnectionLoadsTheDisplayThroughTheLinkServer()
	{
		int port;
		var server = StandIns.Server(out port, unit);
		stop = server.Stop;
		Connects(new D7.App.Con.Server("Unit", "demo", "demo15", Id) { Address = "127.0.0.1:" + port });
	}

	[Fact]
	public void AesUdpConnectionLoadsTheDisplay()
	{
		unit.SendUdp("127.0.0.1:" + (StandIns.UdpPort + 1) + ":" + StandIns.Key);
		Connects(new D7.App.Con.Udp("Unit", Psw, new Key128(StandIns.Key), (ushort)(StandIns.UdpPort + 1)));
	}

	[Fact]
	public void UsbConnectionLoadsTheDisplay()
	{
		stop = new Line(StandIns.ComPort - 20, unit.Listen(0)).Dispose;
		Connects(new D7.App.Con.Usb("Unit", Psw, StandIns.ComPort));
	}
}
