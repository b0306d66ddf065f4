// Tests of the small programs (CanbusForm, Terminal) through their own classes, where the job runs
// without a unit: CanbusForm's files and box fields, and the lines Terminal sends on a TCP line on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Level;
using Solvario;
using Xunit;
using static Helpers;

public class ProgramsTests
{
	[Fact]
	public void CanbusMessagesSavedAsLctAndLoadedBack()
	{
		var t0 = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
		uint ccvs = 0x20000000 | 0x18FEF100, std = 0x123u << 18;
		var a = new CanbusForm.CanPanel(true);
		// CCVS1 at 50 km/h, repeated once, then 60 km/h; one standard frame
		foreach (var f in new[] { (ccvs, 0x320000ul, 0), (ccvs, 0x320000ul, 1), (ccvs, 0x3C0000ul, 2), (std, 0x0102ul, 3) })
			a.toproc.Add(new CanbusForm.MA { it = new CanReceive.M { id = f.Item1, st = 8u << 16, dta = f.Item2 }, tm = t0.AddSeconds(f.Item3), ft = t0.AddSeconds(f.Item3) });
		a.process();
		((TextBox)Get(a, "edNotes")).Text = "typed";
		Call(a, "InfoAddClick", Get(a, "btInfoAddNow"), EventArgs.Empty); // a value row added before saving
		var path = Path.GetTempFileName();
		a.save(path, 1);
		var b = new CanbusForm.CanPanel(true);
		b.load(path, 1);
		File.Delete(path);

		Assert.Equal(a.byidm.Keys, b.byidm.Keys);
		foreach (var k in a.byidm.Keys)
			Assert.Equal(a.byidm[k].Select(m => (m.lo, m.hi, m.tm, m.ft, m.rep)), b.byidm[k].Select(m => (m.lo, m.hi, m.tm, m.ft, m.rep)));
		var speed = b.byidm[CanbusForm.MSG.GetHash(ccvs, 8, CanbusForm.V.Any)];
		Assert.Equal(new uint[] { 0, 1 }, speed.Select(m => m.rep).ToArray());
		Assert.StartsWith("speed= 60.00 km/h", ((TextBox)Get(speed.c, "edVals")).Text);
		Assert.Equal("typed", ((TextBox)Get(b, "edNotes")).Text);
	}

	[Fact]
	public void CanbusBoxWithABadFieldIsNotWritten()
	{
		var p = new CanbusForm.CanPanel(true);
		p.task = new CanbusForm.Task(p);
		var box = p.cantools[1];
		Assert.NotNull(box.makecfg(true));
		((ToolStripTextBox)Get(box, "edId")).Text = "12G4";
		Assert.Null(box.makecfg(true)); // not the filter built before
		Call(box, "WriteClick", box, EventArgs.Empty);
		Assert.Null(p.task.setbox);
		Assert.True(box.Enabled, "the boxes stay disabled");
	}

	/// <summary>A 127.0.0.1 peer that keeps the lines it gets; returns its port.</summary>
	static int Peer(List<string> got)
	{
		var lsn = new TcpListener(IPAddress.Loopback, 0); lsn.Start();
		new Thread(() =>
		{
			using (var s = lsn.AcceptTcpClient())
			{
				var st = s.GetStream(); var l = new StringBuilder();
				// the terminal ends a line with CR alone
				for (int c; (c = st.ReadByte()) >= 0;)
				{
					if (c != 13 && c != 10) { l.Append((char)c); continue; }
					if (l.Length == 0) continue;
					lock (got) got.Add(l.ToString());
					l.Length = 0;
				}
			}
			lsn.Stop();
		}) { IsBackground = true }.Start();
		return ((IPEndPoint)lsn.LocalEndpoint).Port;
	}

	/// <summary>Opens a terminal on the peer and types each line with Enter.</summary>
	static Terminal Typed(List<string> got, params string[] lines)
	{
		var t = new Terminal { settings = TerminalForm.settings.Main };
		t.edPort.Text = "127.0.0.1:" + Peer(got);
		t.start(null, EventArgs.Empty);
		var link = (Link)Get(t, "link");
		for (int i = 0; i < 100 && !link.IsOn; i++) Thread.Sleep(50);
		foreach (var l in lines)
		{
			((ComboBox)Get(t, "line")).Text = l;
			Call(t, "lineKeyPress", t, new KeyPressEventArgs('\r'));
		}
		for (int i = 0; i < 100 && got.Count < lines.Length; i++) Thread.Sleep(50);
		return t;
	}

	[Fact]
	public void TerminalAddsPmtkChecksumOnlyWhenMissing()
	{
		var got = new List<string>();
		var t = Typed(got, "$PMTK000", "$PMTK000*", "$PMTK000*32");
		t.stop();

		Assert.Equal(new[] { "$PMTK000*32", "$PMTK000*32", "$PMTK000*32" }, got);
	}
}
