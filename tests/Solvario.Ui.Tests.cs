// Tests of Solvario's FireButton check/radio rings and of WinApi's message and timer delivery
// (ProgressLabel and QuateRix animate on WM_TIMER), plus the ComStream choice under Mono.
// Needs a display (xvfb).
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Solvario;
using Xunit;

public class SolvarioUiTests
{
	class Target : Control
	{
		public int timers, posted;
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WinApi.WM_TIMER && m.WParam == (IntPtr)5) timers++;
			else if (m.Msg == 0x400 && m.LParam == (IntPtr)9) posted++;
			else base.WndProc(ref m);
		}
	}

	static void Pump(int ms)
	{
		for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10)) Application.DoEvents();
	}

	[Fact]
	public void ButtonRingsKeepOneChecked()
	{
		FireButton a = new FireButton(), b = new FireButton(), c = new FireButton();
		a.NextRadio = b; b.NextRadio = c; c.NextRadio = a;
		a.Checked = true;
		b.PerformClick();
		Assert.True(b.Checked && !a.Checked && !c.Checked);
		b.PerformClick(); // a radio button stays checked
		Assert.True(b.Checked);

		FireButton x = new FireButton(), y = new FireButton();
		x.NextCheck = y; y.NextCheck = x;
		bool seen = false;
		y.Click += (s, e) => seen = y.Checked; // handlers see the new state
		x.PerformClick();
		y.PerformClick();
		Assert.True(seen && y.Checked && !x.Checked);
		y.PerformClick(); // a check ring may end with none checked
		Assert.False(x.Checked || y.Checked);
	}

	[Fact]
	public void MessagesAndTimersReachWndProc()
	{
		using (var t = new Target())
		{
			t.CreateControl();
			WinApi.SetTimer(t.Handle, 5, 20, IntPtr.Zero);
			Assert.True(WinApi.PostMessage(t, 0x400, 0, 9));
			Assert.Equal(0, t.posted);
			Pump(400);
			Assert.Equal(1, t.posted);
			Assert.True(t.timers > 2);
			Assert.True(WinApi.KillTimer(t.Handle, 5));
			int n = t.timers;
			Pump(200);
			Assert.Equal(n, t.timers);
		}
	}

	[Fact]
	public void ComPortOnUnixUsesSerialPortNames()
	{
		if (WinApi.WinVer != WinVer.Unix) return;
		Assert.Equal(ComStream.IMPL.SERIAL, ComStream.Implementation);
		var e = Assert.Throws<IOException>(() => new ComStream(99));
		Assert.Contains("/dev/ttyUSB49", e.Message);
	}
}
