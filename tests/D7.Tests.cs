// Tests of the display program (006_Level, D7.exe) through its own code: the App's connection list
// in its settings file.
using System;
using System.IO;
using System.Text;
using Level;
using Solvario;
using Xunit;

public class D7Tests
{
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
