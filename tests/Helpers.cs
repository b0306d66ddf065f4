// What the tests share: the programs' own members reached by name, the window messages pumped until a job is
// seen, a firmware file, a host's link and a serial line to the stand-in unit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Level;
using Solvario;
using Xunit;

static class Helpers
{
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy;

	/// <summary>A field or property of the object (the programs keep their controls to themselves).</summary>
	public static object Get(object o, string name) => (object)o.GetType().GetField(name, Any)?.GetValue(o) ?? o.GetType().GetProperty(name, Any).GetValue(o);
	public static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, Any).Invoke(o, args);

	/// <summary>Pumps the window messages until ok holds or the seconds are over; whether it holds.</summary>
	public static bool Until(Func<bool> ok, int seconds = 15)
	{
		for (var end = DateTime.Now.AddSeconds(seconds); !ok() && DateTime.Now < end; Thread.Sleep(20)) Application.DoEvents();
		return ok();
	}

	/// <summary>A firmware image 5.minor for the hardware 7000-7999, as the code's FirmFile parses it.</summary>
	public static byte[] Firmware(ushort minor)
	{
		const uint fwBase = 0x10000; var img = new byte[12000];
		ARR.setu(img, 32, fwBase); ARR.setu(img, 36, (uint)img.Length); ARR.setu(img, 40, fwBase + 64); ARR.setu(img, 48, 0x55334488);
		ARR.setw(img, 64, 5); ARR.setw(img, 66, minor); ARR.setu(img, 72, fwBase + 128); ARR.setu(img, 76, fwBase + 144);
		ARR.setw(img, 80, 7000); ARR.setw(img, 84, 7999); ARR.setw(img, 86, 99);
		ARR.bigw(img, img.Length - 2, CRC.crc16c(img, 0, img.Length - 2));
		return img;
	}

	public static IEnumerable<Control> All(Control c) { foreach (Control k in c.Controls) { yield return k; foreach (var x in All(k)) yield return x; } }
}

/// <summary>A host's link to the stand-in unit's TCP port with its password; the transfers go the way a host writes
/// them, each step answered good.</summary>
sealed class Host : IDisposable
{
	readonly Link.Tcp link;
	public readonly Transmitter Tx;
	public Host(int port, uint id, string psw)
	{
		link = new Link.Tcp { Address = new IPEndPoint(IPAddress.Loopback, port), SecurityProvider = new LevelSecurity(psw, PROTOCOL.Stream) };
		link.Open();
		for (int i = 0; i < 100 && !link.IsOn; i++) Thread.Sleep(50);
		Tx = new Transmitter { Link = link, DeviceId = id };
	}
	public void Configuration(C7 c) { var ms = new MemoryStream(); c.Write(ms); for (CfgTx t = new CfgOpen(new CfgFile(ms.ToArray())); t != null; t = t.CreateNext()) Assert.True(Tx.Send(t)?.Good); }
	public void Display(D7 d) { for (XtraTx t = new XfOpen(new XtraFile(d.ToArray())); t != null; t = t.CreateNext()) Assert.True(Tx.Send(t)?.Good); }
	public void Dispose() { Tx.Dispose(); link.Close(); }
}

/// <summary>A socat serial line /dev/ttyACMn (port n + 20 in the programs) to the stand-in's TCP port, ended on Dispose.</summary>
sealed class Line : IDisposable
{
	readonly Process sc; readonly string tty;
	public Line(int n, int tcp)
	{
		File.Delete(tty = "/dev/ttyACM" + n); // a link left by a killed socat
		sc = Process.Start(new ProcessStartInfo("socat", "PTY,link=" + tty + ",raw,echo=0 TCP:127.0.0.1:" + tcp) { UseShellExecute = false });
		for (int i = 0; i < 100 && !File.Exists(tty); i++) Thread.Sleep(50);
	}
	public void Dispose() { sc.Kill(); sc.WaitForExit(); File.Delete(tty); }
}
