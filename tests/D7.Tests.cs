// Tests of the display program (006_Level, D7.exe) through its own code: a display configuration
// in its two file forms, and the App's connection list in its settings file.
using System;
using System.IO;
using System.Text;
using Level;
using Solvario;
using Xunit;

public class D7Tests
{
	static D7 Sample()
	{
		var d = new D7();
		var main = new D7.Page { Name = "main", Caption = "Home", Layout = "1/2" };
		d.Pages.Add(main);
		main.Rows.Add(new D7.Row { Label = "Heating", Separator = D7.Row.S.Down });
		main.Rows.Add(new D7.Switch { Label = "Pump", Item = "out1", Text1 = "On", Text0 = "Off", Invert = true });
		main.Rows.Add(new D7.Converter { Label = "Temp", Item = "t1", Mul = 0.1, Add = -5 });
		var more = new D7.Page { Name = "more", Caption = "More" };
		d.Pages.Add(more);
		more.Rows.Add(new D7.Menu { Text = "Back", GoTo = "main" });
		return d;
	}

	[Fact]
	public void DisplayConfigSavedAsDx7AndDz7ReadsBackEqual()
	{
		var d = Sample();
		string xml = d.ToXml();
		string dir = Path.Combine(Path.GetTempPath(), "d7t" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		try
		{
			string dx7 = Path.Combine(dir, "cfg.dx7"), dz7 = Path.Combine(dir, "cfg.dz7");
			// ToXml gives a UTF-16 document; ToArray the deflated one.
			File.WriteAllText(dx7, xml, Encoding.Unicode);
			File.WriteAllBytes(dz7, d.ToArray());
			var a = new D7();
			using (var s = File.OpenRead(dx7)) a.LoadXml(s);
			var b = new D7().LoadDeflated(File.OpenRead(dz7));
			foreach (var r in new[] { a, b })
			{
				Assert.Equal(2, r.Pages.Count);
				Assert.Same(r.Pages[1], r["more"]);
				Assert.Equal(3, r.Pages[0].Rows.Count);
				var sw = Assert.IsType<D7.Switch>(r.Pages[0].Rows[1]);
				Assert.Equal("out1", sw.Item);
				Assert.True(sw.Invert);
				Assert.Equal(xml, r.ToXml());
			}
		}
		finally { Directory.Delete(dir, true); }
	}

	[Fact]
	public void ConnectionAddedToTheListIsSavedInTheSettings()
	{
		var st = new D7.App.Settings();
		// The server address points at this machine; no link is ever created here.
		st.Connections.Add(new D7.App.Con.Server("Home", "user", "secret", 7560042) { Address = "127.0.0.1:11235" });
		st.Connections.Add(new D7.App.Con.Udp("Cottage", "", new Key128("00112233445566778899AABBCCDDEEFF"), 2000));
		Assert.True(st.IsDirty);
		string path = Path.Combine(Path.GetTempPath(), "d7t" + Guid.NewGuid().ToString("N") + ".cfg");
		try
		{
			st.XmlSerialize(path);
			Assert.False(st.IsDirty);
			var rd = XmlSettingsBase.XmlDeserialize<D7.App.Settings>(path);
			Assert.Equal(2, rd.Connections.Count);
			var srv = Assert.IsType<D7.App.Con.Server>(rd.Connections[0]);
			Assert.Equal("Home", srv.Name);
			Assert.Equal("user", srv.UserName);
			Assert.Equal(7560042u, srv.DeviceId);
			Assert.Equal("127.0.0.1:11235", srv.Address);
			var udp = Assert.IsType<D7.App.Con.Udp>(rd.Connections[1]);
			Assert.Equal((ushort)2000, udp.Port);
			Assert.Equal(PROTOCOL.AES, udp.Protocol);
			Assert.Equal(((D7.App.Con.Udp)st.Connections[1]).Key, udp.Key);
		}
		finally { File.Delete(path); }
	}
}
