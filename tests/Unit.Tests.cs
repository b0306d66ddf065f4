// Tests of the stand-in Level unit (stubs/LevelUnit), one per answer group, through the project's own
// host side: Link.Tcp with a Transmitter against the stand-in started in-process on a free port.
using System;
using System.Net;
using System.Threading;
using Level;
using Solvario;
using Xunit;

public class UnitTests : IDisposable
{
	const uint Id = 7560042;
	const string Psw = "1234";
	readonly LevelUnit.Unit unit = new LevelUnit.Unit(Id, Psw);
	readonly Link.Tcp link;
	readonly Transmitter tx;

	class Sec : ILevelSecurityProvider { public LevelSecurity GetLevelSecurity(uint devid) => new LevelSecurity(Psw, PROTOCOL.Stream); }

	public UnitTests()
	{
		unit.MakeRecords(20);
		link = new Link.Tcp { Address = new IPEndPoint(IPAddress.Loopback, unit.Listen(0)), SecurityProvider = new Sec() };
		link.Open();
		for (int i = 0; i < 100 && !link.IsOn; i++) Thread.Sleep(50);
		tx = new Transmitter { Link = link, DeviceId = Id };
	}

	public void Dispose() { tx.Dispose(); link.Close(); unit.Stop(); }

	[Fact]
	public void VersionRead()
	{
		var v = tx.Send(SERVICE.version)?.Payload as Versions;
		Assert.NotNull(v);
		Assert.Equal((ushort)5, v.fwmajor); Assert.Equal((ushort)23, v.fwminor); Assert.Equal(7300u, v.hwmajor);
		Assert.True(v.CompatibleWith(UT.GC73));
	}

	[Fact]
	public void ConfigurationWrittenAndReadBack()
	{
		var basic = new byte[300]; var ext = new byte[600];
		new Random(7).NextBytes(basic); new Random(8).NextBytes(ext);
		ext[0] = ext[1] = 0;
		var ms = new System.IO.MemoryStream();
		ms.bigu(CfgFile.MAGIC).bigu(0).writew(1).writeu((uint)basic.Length).Write(basic);
		ms.writeu((uint)ext.Length).Write(ext);
		var file = new CfgFile(ms.ToArray());
		for (CfgTx c = new CfgOpen(file); c != null; c = c.CreateNext())
			Assert.True(tx.Send(c)?.Good, c.GetType().Name);
		Assert.Equal(basic, ReadBack(o => new CfgRead { offset = o, length = 200 }));
		Assert.Equal(ext, ReadBack(o => new CfgReadEx { offset = o, length = 200 }));
	}

	byte[] ReadBack(Func<uint, CfgRead> req)
	{
		var all = new System.IO.MemoryStream();
		CfgRead r;
		do { r = tx.Send(req((uint)all.Length))?.Payload as CfgRead; Assert.NotNull(r); all.Write(r.data, 0, r.length); } while (r.length == 200);
		return all.ToArray();
	}

	[Fact]
	public void SetOutputSeenInIoState()
	{
		Assert.True(tx.Send(new SetIo(0x05))?.Good);
		var io = tx.Send(SERVICE.getIO)?.Payload as IoState;
		Assert.NotNull(io);
		Assert.Equal(0x05, io.io);
	}

	[Fact]
	public void RecordsDownloaded()
	{
		var st = tx.Send(SERVICE.llInfo)?.Payload as ReportState;
		Assert.NotNull(st); Assert.Equal(20u, st.count);
		var rb = tx.Send(new ReportRequest(st.begin, st.end))?.Payload as ReportBulk;
		Assert.NotNull(rb);
		Assert.Equal(20, rb.Records.Length); Assert.Equal(st.end, rb.Top);
		var last = (Level.Record.State2)rb.Records[19];
		Assert.True(last.valid && last.time > rb.Records[0].time);
	}

	[Fact]
	public void FirmwareWrittenAndNewVersionRead()
	{
		const uint fwBase = 0x10000; var img = new byte[12000];
		ARR.setu(img, 32, fwBase); ARR.setu(img, 36, (uint)img.Length); ARR.setu(img, 40, fwBase + 64); ARR.setu(img, 48, 0x55334488);
		ARR.setw(img, 64, 5); ARR.setw(img, 66, 31); ARR.setu(img, 72, fwBase + 128); ARR.setu(img, 76, fwBase + 144);
		ARR.bigw(img, img.Length - 2, CRC.crc16c(img, 0, img.Length - 2));
		var path = System.IO.Path.GetTempFileName();
		System.IO.File.WriteAllBytes(path, img);
		var fw = new FirmFile(path);
		System.IO.File.Delete(path);
		for (FirmTx f = new FirmOpen(fw); f != null; f = f.CreateNext())
			Assert.True(tx.Send(f)?.Good, f.GetType().Name);
		var v = tx.Send(SERVICE.version)?.Payload as Versions;
		Assert.Equal((ushort)31, v?.fwminor);
	}
}
