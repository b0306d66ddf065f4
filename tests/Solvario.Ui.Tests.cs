// Tests of Solvario's FireButton check/radio rings and of WinApi's message and timer delivery
// (ProgressLabel and QuateRix animate on WM_TIMER), the grid's drop-down list, plus the ComStream choice under Mono.
// Needs a display (xvfb).
using System;
using System.Drawing;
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

	public class Choices { public DayOfWeek Day { get; set; } public bool Flag { get; set; } }

	static Bitmap Shot(Rectangle r)
	{
		var b = new Bitmap(r.Width, r.Height);
		using (var g = Graphics.FromImage(b)) g.CopyFromScreen(r.Location, Point.Empty, r.Size);
		return b;
	}

	[Fact]
	public void GridDropDownListIsOnScreenEachTimeItOpens()
	{
		using (var form = new Form { Width = 500, Height = 400 })
		{
			var grid = new Grid { Dock = DockStyle.Fill };
			form.Controls.Add(grid);
			form.Show();
			grid.It = new Choices();
			Pump(300);
			for (int k = 0; k < 3; k++)
			{
				grid.Selected = grid.Rows[1 + k % 2];
				grid.AsyncMessage(Grid.MSG.Popup, 0);   // F4 in the value, or its "v" button
				Pump(300);
				var list = grid.DropDownControl;
				Assert.NotNull(list);
				var at = list.Parent.Bounds;
				var open = Shot(at);
				grid.AsyncMessage(Grid.MSG.AcceptPopup, 0);   // Enter in the list
				Pump(300);
				var closed = Shot(at);
				bool differs = false;
				for (int x = 0; x < at.Width && !differs; x += 3) for (int y = 0; y < at.Height && !differs; y += 3) differs = open.GetPixel(x, y) != closed.GetPixel(x, y);
				Assert.True(differs, "drop-down " + (k + 1) + " is not on the screen");
			}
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
