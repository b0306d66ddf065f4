// What the tests share: the programs' own members reached by name, the window messages pumped until a job is
// seen, and a serial line to the stand-in unit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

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

	public static IEnumerable<Control> All(Control c) { foreach (Control k in c.Controls) { yield return k; foreach (var x in All(k)) yield return x; } }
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
