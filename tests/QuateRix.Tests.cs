// Tests of QuateRix.exe (QuateRix) through its own classes: the IDE window is built once (needs a
// display, xvfb), items are added from its menu, its configuration bars save and reopen their files,
// and its settings file keeps the language and mode from its close to its next start.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Level;
using Solvario;
using Xunit;

/// <summary>All QuateRix test classes share one IDE window: the program keeps its units, connections and
/// terminal in statics that outlive a window.</summary>
[CollectionDefinition("QuateRix")]
public class QuateRixCollection : ICollectionFixture<QuateRixIde> { }

public sealed class QuateRixIde : IDisposable
{
	const BindingFlags S = BindingFlags.NonPublic | BindingFlags.Static, I = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "qrx" + Guid.NewGuid().ToString("N"));
	public QuateRix Ide;
	public static QuateRixIde Shared;
	readonly Thread ui;
	volatile bool closed;

	public QuateRixIde()
	{
		Shared = this;
		Directory.CreateDirectory(Dir);
		// The window lives on its own UI thread with a message loop; the tests run their steps there.
		var ready = new ManualResetEvent(false);
		ui = new Thread(() =>
		{
			Ide = (QuateRix)Activator.CreateInstance(typeof(QuateRix), I, null, new object[] { new string[0] }, null);
			IntPtr h = Ide.Handle;
			// Full mode shows every configuration (Basic hides the internal one).
			Menu.SttFullMode.PerformClick();
			Ide.Show();  // its buttons take clicks only when shown
			ready.Set();
			// A message loop of its own that surely ends with the window: Mono's Application.Run does not always
			// end on ExitThread, and a second live UI thread can take X events another thread waits for.
			while (!closed) { Application.DoEvents(); Thread.Sleep(10); }
		}) { IsBackground = true };
		ui.SetApartmentState(ApartmentState.STA);
		ui.Start();
		ready.WaitOne();
	}

	/// <summary>Runs a test step on the window's thread; its exception is rethrown here. A step still
	/// running after a minute (a message box the program opened waits for a click) fails the test.</summary>
	public void Ui(Action step)
	{
		Exception ex = null;
		var done = Ide.BeginInvoke(new Action(() => { try { step(); } catch (Exception e) { ex = e; } }));
		if (!done.AsyncWaitHandle.WaitOne(60000)) throw new TimeoutException("the window is blocked by a dialog");
		if (ex != null) throw new Exception(ex.Message, ex);
	}

	public static object Get(string field) => typeof(QuateRix).GetField(field, S).GetValue(null);
	public static QuateRix.MainMenu Menu => (QuateRix.MainMenu)Get("MENU");
	public static FileBar Bar(string field) => (FileBar)Get(field);
	public static object It(FileBar bar) => bar.GetType().GetField("it", I | BindingFlags.FlattenHierarchy).GetValue(bar);
	internal static QuateRix.Unit Cur => (QuateRix.Unit)Helpers.Get(Get("UNITS"), "Current");

	/// <summary>Runs ok on the window's thread until it holds; the test fails after the tries.</summary>
	public void Until(Func<bool> ok, string what, int tries = 300)
	{
		for (int i = 0; i < tries; i++) { bool b = false; Ui(() => b = ok()); if (b) return; Thread.Sleep(100); }
		Assert.Fail("not seen: " + what);
	}

	/// <summary>Connection > Add New, its kind and settings, then the Open button.</summary>
	internal void Open(QuateRix.Con.T type, Action<QuateRix.Con> set) => Ui(() =>
	{
		Menu.Conn.DropDownItems[0].PerformClick();
		Select("TCON", ((TreeView)Get("TCON")).SelectedNode); // the new connection's node
		((QuateRix.Con)Get("CON")).Type = type; // the connection morphs into its kind
		set((QuateRix.Con)Get("CON"));
		((Button)Get("CONB")).PerformClick();
	});

	/// <summary>Every connection closed and every link down, so that the next test's unit is not taken for this one.</summary>
	public void CloseAll()
	{
		Ui(() => { foreach (QuateRix.Con c in (IEnumerable)Get("CONS")) c.Close(); });
		Until(() => { foreach (QuateRix.Con c in (IEnumerable)Get("CONS")) if (c.IsOpen) return false; return Cur == null; }, "closed", 600);
	}

	/// <summary>Selects a node of a tree (TCON, TSTA; the node or the name of its field), as a click does.</summary>
	public static void Select(string tree, object node)
	{
		var t = (TreeView)Get(tree);
		t.GetType().GetMethod("Select", new[] { typeof(TreeNode) }).Invoke(t, new[] { node as TreeNode ?? Helpers.Get(t, (string)node) });
	}

	/// <summary>The bar's own Save button, with the file path it would get from its Save dialog.</summary>
	public string SaveAs(FileBar bar, string name)
	{
		string path = Path.Combine(Dir, name);
		typeof(FileBar).GetMethod("SetPath", I, null, new[] { typeof(string) }, null).Invoke(bar, new object[] { path });
		bar.PerformSaveClick();
		Assert.True(File.Exists(path));
		return path;
	}

	public void Dispose()
	{
		// The window's thread ends before the next test class.
		Ide.Invoke(new Action(() => { Ide.Dispose(); closed = true; }));
		Assert.True(ui.Join(30000), "the window's thread runs on");
		try { Directory.Delete(Dir, true); } catch { }
	}
}

[Collection("QuateRix")]
public class QuateRixTests
{
	readonly QuateRixIde ide;
	public QuateRixTests(QuateRixIde ide) { this.ide = ide; }

	static void AddFirst(ToolStripMenuItem add) { foreach (ToolStripItem i in add.DropDownItems) if (i is ToolStripMenuItem m && m.Tag != null) { m.PerformClick(); return; } }
	static int[] Counts(C7 c) => new[] { c.Actions.Count, c.Actions[0].Commands.Count, c.Texts.Count, c.PhoneBook.Count, c.InOuts.Count, c.Devices.Count, c.Monitors.Count, c.Timers.Count, c.Gps.Count };
	static string Xml(C7 c) { var sb = new System.Text.StringBuilder(); using (var w = System.Xml.XmlWriter.Create(sb)) c.Write(w); return sb.ToString(); }

	[Fact]
	public void ConfigurationWithItemsSavedAsGc7AndXc7Reopens() => ide.Ui(() =>
	{
		var menu = QuateRixIde.Menu;
		var bar = QuateRixIde.Bar("C7BAR");
		((Notifying.WithDirtyFlag)QuateRixIde.It(bar)).IsDirty = false;  // a new configuration, no question asked
		menu.CfgNew.PerformClick();
		var cfg = (C7)QuateRixIde.It(bar);
		menu.AddAction.PerformClick();       // the new action is the current object, so a command goes into it
		AddFirst(menu.AddCommand);
		menu.AddText.PerformClick();
		foreach (var add in new[] { menu.AddPhone, menu.AddInOut, menu.AddDevice, menu.AddMonitor, menu.AddTimeObj, menu.AddGpsObj }) AddFirst(add);
		Assert.All(Counts(cfg), n => Assert.True(n > 0));
		string xml = Xml(cfg);
		foreach (var name in new[] { "cfg.gc7", "cfg.xc7" })
		{
			string path = ide.SaveAs(bar, name);
			menu.CfgNew.PerformClick();
			Assert.Empty(((C7)QuateRixIde.It(bar)).Texts);
			Assert.True(bar.Open(path));
			Assert.Equal(xml, Xml((C7)QuateRixIde.It(bar)));
		}
	});

	[Fact]
	public void RecentConfigurationPickedFromTheMenuIsTheOneLoaded() => ide.Ui(() =>
	{
		var menu = QuateRixIde.Menu;
		var bar = QuateRixIde.Bar("C7BAR");
		for (int n = 1; n <= 3; n++)
		{
			((Notifying.WithDirtyFlag)QuateRixIde.It(bar)).IsDirty = false;
			menu.CfgNew.PerformClick();
			for (int t = 0; t < n; t++) menu.AddText.PerformClick();
			ide.SaveAs(bar, "recent" + n + ".gc7");
		}
		menu.CfgLastOpening(null, null);   // Device Configuration > Last Opened: recent3, recent2, recent1
		menu.CfgLast.DropDownItems[2].PerformClick();
		Assert.Single(((C7)QuateRixIde.It(bar)).Texts);
		Assert.Equal("recent1.gc7", Path.GetFileName(bar.FilePath));
		Assert.StartsWith("recent1.gc7", (string)bar.MruItems[0]);
	});

	[Fact]
	public void DisplayConfigurationSavedAsDx7AndDz7Reopens() => ide.Ui(() =>
	{
		var bar = QuateRixIde.Bar("D7BAR");
		QuateRixIde.Menu.AddPage.PerformClick();
		QuateRixIde.Menu.AddPage.PerformClick();
		var d = (D7)QuateRixIde.It(bar);
		int pages = d.Pages.Count;
		string xml = d.ToXml();
		foreach (var name in new[] { "disp.dx7", "disp.dz7" })
		{
			string path = ide.SaveAs(bar, name);
			QuateRixIde.Menu.DspNew.PerformClick();
			Assert.True(bar.Open(path));
			d = (D7)QuateRixIde.It(bar);
			Assert.Equal(pages, d.Pages.Count);
			Assert.Equal(xml, d.ToXml());
		}
	});

	[Fact]
	public void InternalConfigurationSavedAsIc7AndIx7Reopens() => ide.Ui(() =>
	{
		var bar = QuateRixIde.Bar("ICBAR");
		var ic = (IntCfg7)QuateRixIde.It(bar);
		ic.M3Xc = 7; ic.M3Zc = -3; ic.Pin = "12345678"; ic.Psw = "0123456789abcdef"; ic.DA1 = 0x2800000012345628UL;
		foreach (var name in new[] { "int.ic7", "int.ix7" })
		{
			string path = ide.SaveAs(bar, name);
			bar.PerformNewClick();
			Assert.Equal(0, ((IntCfg7)QuateRixIde.It(bar)).M3Xc);
			Assert.True(bar.Open(path));
			ic = (IntCfg7)QuateRixIde.It(bar);
			Assert.Equal(7, ic.M3Xc);
			Assert.Equal(-3, ic.M3Zc);
			Assert.Equal("12345678 0123456789abcdef 2800000012345628", ic.Pin + " " + ic.Psw + " " + ic.Dallas);
		}
	});
}

/// <summary>QuateRix started, its language and mode chosen from its menu, closed, and started again: in an
/// application domain of its own, whose statics are fresh as in a new process, without the shared IDE.</summary>
public class QuateRixSettingsTests
{
	public class Starts : MarshalByRefObject
	{
		static QuateRix Start()
		{
			var q = (QuateRix)Activator.CreateInstance(typeof(QuateRix), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { new string[0] }, null);
			q.Show();
			return q;
		}

		public string Twice()
		{
			string got = null;
			var ui = new Thread(() =>
			{
				var q = Start();
				QuateRixIde.Menu.SttCzech.PerformClick();
				QuateRixIde.Menu.SttFullMode.PerformClick();
				q.Close();
				q = Start();
				var stt = (QuateRix.UIStt)QuateRixIde.Get("UISTT");
				got = stt.Language + " " + stt.Mode + " " + Lang.cz;
				q.Dispose();
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			ui.Join();
			return got;
		}
	}

	[Fact]
	public void LanguageAndModeAreKeptToTheNextStart()
	{
		var dom = AppDomain.CreateDomain("QuateRix", null, AppDomain.CurrentDomain.SetupInformation);
		var starts = (Starts)dom.CreateInstanceAndUnwrap(typeof(Starts).Assembly.FullName, typeof(Starts).FullName);
		// a settings folder of its own, so that the other tests' programs start in English
		var cfg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(cfg, "settings-test"));
		try { Assert.Equal("Czech Full True", starts.Twice()); }
		finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", cfg); }
	}
}
