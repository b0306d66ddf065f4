// Tests of the unit protocol (Level) through the project's own code: stream framing between a host
// link and the unit side, the automatic access and echo of a host link, GPX export, the GSM 7-bit text of SMS and a
// firmware file's blocks table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Level;
using Solvario;
using Xunit;
using Record = Level.Record;

public class ProtocolTests
{
	const uint Id = 7560042;

	static Packet Feed(Packet.Parser p, byte[] raw)
	{
		Packet got = null;
		p.Rx += (s, a) => got = a;
		p.Write(raw, 0, raw.Length);
		return got;
	}

	[Fact]
	public void RequestAndReplyOverStreamFraming()
	{
		var host = new Link.Com(1); // a stream link: frames with 0x05 head, 0x09 escapes, checksum, 0x0A end
		// 0x0A, 0x05 and 0x09 in the body must be escaped to keep the frame whole
		var req = new Packet(host, Id, new ReportRequest(0x0A050900, 0x0A0A0A0A));
		Assert.Equal(0x05, req.Raw[0]); Assert.Equal(0x0A, req.Raw[req.Raw.Length - 1]);
		Assert.Contains((byte)0x09, req.Raw);

		var rx = Feed(new Packet.EmulParser(), req.Raw); // the unit side
		Assert.NotNull(rx);
		Assert.Equal(SERVICE.orOne, rx.Service); // the host's stream frame carries no id; the unit's reply does
		var rq = Assert.IsType<ReportRequest>(rx.Payload);
		Assert.Equal(0x0A050900u, rq.start); Assert.Equal(0x0A0A0A0Au, rq.stop);

		var reply = new Packet.Emul(LevelSecurity.Stream, Id, SERVICE.llInfo, 0, PacketCode.OK, new ReportState(0x0509, 0x0A0A, 3));
		var back = Feed(new Packet.Parser { Link = host }, reply.Raw); // the host side
		Assert.NotNull(back);
		Assert.Equal(Id, back.DeviceId); Assert.Equal(SERVICE.llInfo, back.Service); Assert.Equal(PacketCode.OK, back.ConfCode);
		var st = Assert.IsType<ReportState>(back.Payload);
		Assert.Equal(0x0509u, st.begin); Assert.Equal(0x0A0Au, st.end); Assert.Equal(3u, st.count);
	}

	[Fact]
	public void StreamFrameWithBadChecksumIsRejected()
	{
		var host = new Link.Com(1);
		var reply = new Packet.Emul(LevelSecurity.Stream, Id, SERVICE.setGroup, 0, PacketCode.OK, new SetGroup(3, true)).Raw;
		Assert.NotNull(Feed(new Packet.Parser { Link = host }, reply));
		reply[2] ^= 0x01; // one byte changes, the sum over the frame is no longer 0
		Assert.Null(Feed(new Packet.Parser { Link = host }, reply));
		Assert.ThrowsAny<Exception>(() => new Packet(host, reply));
		var req = new Packet(host, Id, new SetGroup(3, true)).Raw;
		Assert.NotNull(Feed(new Packet.EmulParser(), req));
		req[2] ^= 0x01;
		Assert.Null(Feed(new Packet.EmulParser(), req));
	}

	[Fact]
	public void HostLinkSendsOneAccessAfterADenialWhileItAnswersAPing()
	{
		var lsn = new TcpListener(IPAddress.Loopback, 0); lsn.Start();
		var host = new Link.Tcp { Address = (IPEndPoint)lsn.LocalEndpoint, SecurityProvider = new LevelSecurity("pw", PROTOCOL.Stream), AutoEcho = true };
		host.Open();
		using (var unit = lsn.AcceptTcpClient())
		{
			var st = unit.GetStream();
			var got = new List<SERVICE>();
			var parser = new Packet.EmulParser();
			parser.Rx += (s, p) => { lock (got) got.Add(p.Service); };
			new Thread(() => { var b = new byte[512]; for (int n; (n = st.Read(b, 0, b.Length)) > 0;) parser.Write(b, 0, n); }) { IsBackground = true }.Start();
			foreach (var raw in new[] { new Packet.Emul(LevelSecurity.Stream, Id, SERVICE.setGroup, 0, PacketCode.Denied, null).Raw,
				new Packet.Emul(LevelSecurity.Stream, Id, SERVICE.ping, 0, 0, new PingLoad { time = DateTime.UtcNow }).Raw })
				st.Write(raw, 0, raw.Length);
			Assert.True(Helpers.Until(() => { lock (got) return got.Contains(SERVICE.ping); }), "no echo");
			host.Send(new Packet(host, Id, new SetGroup(3, true)));
			host.Send(new Packet(host, Id, new SetGroup(4, true)));
			Assert.True(Helpers.Until(() => { lock (got) return got.Count(x => x == SERVICE.setGroup) == 2; }), "not sent");
			SERVICE[] seen; lock (got) seen = got.ToArray();
			host.Close(); lsn.Stop();
			// the access goes once, before the echo that is sent first
			Assert.Equal("access,ping,setGroup,setGroup", string.Join(",", seen.Skip(Array.IndexOf(seen, SERVICE.access))));
		}
	}

	static Record Rec(int i, byte io)
	{
		var r = new Record.State2 { type = Record.TYPE.STATE2, time = new DateTime(2024, 5, 1, 8, i, 0, DateTimeKind.Utc), valid = true, lat = 50 + i * 0.01, lon = 14 + i * 0.01, speed = 36, io = io };
		r.gpsTime = r.time; r.Build();
		return Record.ParseRecord(r.data, 0);
	}

	[Fact]
	public void GpxSavedFromRecordsSplitsTracksWhenIgnitionComesOn()
	{
		// ignition on, on, off, then on again: the off-to-on change opens a second track
		var recs = new[] { Rec(0, 1), Rec(1, 1), Rec(2, 0), Rec(3, 1), Rec(4, 1) };
		var ms = new MemoryStream();
		new Gpx(recs).Save(ms);
		XNamespace g = "http://www.topografix.com/GPX/1/1";
		var doc = XDocument.Parse(System.Text.Encoding.UTF8.GetString(ms.ToArray()).TrimStart('\uFEFF'));
		var trks = doc.Root.Elements(g + "trk").ToList();
		Assert.Equal(2, trks.Count);
		var pts = doc.Descendants(g + "trkpt").ToList();
		Assert.Equal(5, pts.Count);
		Assert.Equal(((Record.LatLon)recs[3]).Latitude, double.Parse(pts[3].Attribute("lat").Value, System.Globalization.CultureInfo.InvariantCulture), 5);
		Assert.Equal("2024-05-01T08:03:00", trks[1].Descendants(g + "time").First().Value);
	}

	[Fact]
	public void GsmTextEncodesLatinGreekAndEscapedCharacters()
	{
		const string text = "@$Aé{Ω€";
		var bytes = GsmEncoding.GSM7.GetBytes(text);
		Assert.Equal(new byte[] { 0x00, 0x02, 0x41, 0x05, 0x1B, 0x28, 0x15, 0x1B, 0x65 }, bytes);
		Assert.Equal(text, new string(GsmEncoding.Chars(bytes)));
		Assert.Equal(new byte[] { 0x3F }, GsmEncoding.GSM7.GetBytes("Ε")); // a Greek capital GSM lacks
	}

	[Fact]
	public void FirmwareBlocksTableGivesEachBlockItsLength()
	{
		var img = Helpers.Firmware(31);
		const uint fwBase = 0x10000;
		ARR.setu(img, 100, fwBase + 200); // the blocks table: two blocks and the end mark
		foreach (var (i, addr, id) in new[] { (0, 0x1000u, (byte)1), (1, 0x2000u, (byte)2), (2, 0x2800u, (byte)0) })
		{
			ARR.setu(img, 200 + i * 8, fwBase + addr); img[204 + i * 8] = id; img[205 + i * 8] = 3;
		}
		ARR.bigw(img, img.Length - 2, CRC.crc16c(img, 0, img.Length - 2));
		var path = Path.GetTempFileName();
		File.WriteAllBytes(path, img);
		var fw = new FirmFile(path);
		File.Delete(path);
		Assert.Equal(new[] { (fwBase + 0x1000, 1, 0x1000u), (fwBase + 0x2000, 2, 0x800u) }, fw.blks.Select(b => (b.addr, (int)b.id, b.len)));
	}
}
