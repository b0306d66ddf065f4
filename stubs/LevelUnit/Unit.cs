// LevelUnit: a STAND-IN for the Level tracking unit hardware (no real unit exists on these machines).
// It listens on TCP 127.0.0.1:PORT as one unit with the given device id and answers the host's frames
// through the code's own unit side in Level.dll: Packet.EmulParser parses what the host sends,
// Packet.Emul builds the replies (stream framing, escape, checksum, device id), CRC gives the firmware
// block checksums and the payload classes of Level.dll give the bodies. Every answer comes from what it
// was sent or from its own state. For the serial line, see stubs/unit.sh (socat PTY + ptyioctl.so).
// Usage: LevelUnit.exe PORT DEVID [PASSWORD] [HW major.minor, e.g. 7300.02] [FW major.minor, e.g. 5.23] [product type, e.g. 73]
// (PORT udp:HOST:PORT[:KEY] sends to a host over UDP instead, see Udp.cs)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Level;
using Solvario;

namespace LevelUnit
{
	/// <summary>The stand-in unit: its state and its answers.</summary>
	public partial class Unit
	{
		public readonly uint devid;
		public string psw;
		public ushort ptid = 73, hwminor = 2, fwmajor = 5, fwminor = 23, fwbeta, fwsum; public uint hwmajor = 7300;
		// I/O state: outputs, inputs, group switch, counters
		public byte io, hw; public uint groups; public readonly uint[] cntr = new uint[8];
		public double lat = 50.0755, lon = 14.4378;
		public TimeSpan clock; // set time minus machine time
		// configuration: basic and extended block; objects outside it by id and name; named values set by text commands
		public byte[] basic = new byte[0], extended = new byte[0];
		readonly Dictionary<string, byte[]> objs = new Dictionary<string, byte[]>();
		readonly Dictionary<string, string> vars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		// records held (offsets are byte positions in the unit's report memory)
		public readonly List<Record> recs = new List<Record>(); public uint recEnd;
		// firmware being written and the extra files by channel
		byte[] fwImg; public byte[] firmware;
		readonly Dictionary<byte, byte[]> xfs = new Dictionary<byte, byte[]>(); byte[] xfNew;
		TcpListener lsn; readonly DateTime started = DateTime.UtcNow;
		/// <summary>The iButton attached: family 01, its device id as serial, 1-Wire CRC8 on top.</summary>
		public ulong Key { get { ulong k = 1 | (ulong)devid << 8; return k | (ulong)CRC.crc8d(k, 7) << 56; } }

		public Unit(uint devid, string psw) { this.devid = devid; this.psw = psw ?? ""; }

		public static int Main(string[] args)
		{
			if (args.Length < 2) { Console.Error.WriteLine("usage: LevelUnit PORT DEVID [PASSWORD] [HW 7300.02] [FW 5.23] [PRODUCT TYPE 73]"); return 2; }
			uint id = uint.Parse(args[1], CultureInfo.InvariantCulture);
			if (id < 7560000 || id > 7999999) { Console.Error.WriteLine("DEVID must be in 7560000..7999999"); return 2; }
			var u = new Unit(id, args.Length > 2 ? args[2] : "");
			if (args.Length > 3) Ver(args[3], out u.hwmajor, out u.hwminor);
			if (args.Length > 4) { uint m; Ver(args[4], out m, out u.fwminor); u.fwmajor = (ushort)m; }
			if (args.Length > 5) u.ptid = ushort.Parse(args[5], CultureInfo.InvariantCulture);
			u.MakeRecords(20);
			if (args[0].StartsWith("udp:", StringComparison.Ordinal)) { u.SendUdp(args[0].Substring(4)); Console.WriteLine("Level unit stand-in {0:D8} sending to {1}", id, args[0]); }
			else Console.WriteLine("Level unit stand-in {0:D8} on 127.0.0.1:{1}", id, u.Listen(int.Parse(args[0], CultureInfo.InvariantCulture)));
			new Thread(u.Stdin) { IsBackground = true }.Start(); // moves by its standard input (Control.cs)
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		static void Ver(string s, out uint major, out ushort minor)
		{
			var p = s.Split('.');
			major = uint.Parse(p[0], CultureInfo.InvariantCulture); minor = p.Length > 1 ? ushort.Parse(p[1], CultureInfo.InvariantCulture) : (ushort)0;
		}

		/// <summary>Records made from the unit's state: a short track ending now, one a minute.</summary>
		public void MakeRecords(int n)
		{
			var now = DateTime.UtcNow + clock;
			for (int i = 0; i < n; i++)
			{
				var r = new Record.State2 { type = Record.TYPE.STATE2, time = now.AddMinutes(i - n), valid = true, lat = lat + i * 0.001, lon = lon + i * 0.001, speed = 30 + i, course = 90, io = io, tacho = cntr[0] + (uint)i * 1000, pwr1 = 1200, c2 = cntr[1], c3 = cntr[2] };
				r.gpsTime = r.time; r.Build(); r.offset = recEnd; recEnd += (uint)r.data.Length; recs.Add(r);
			}
		}

		/// <summary>Listens on 127.0.0.1 (port 0 picks a free one) and returns the port.</summary>
		public int Listen(int port)
		{
			lsn = new TcpListener(IPAddress.Loopback, port); lsn.Start();
			new Thread(() => { try { for (;;) { var s = lsn.AcceptSocket(); new Thread(() => Serve(s)) { IsBackground = true }.Start(); } } catch (Exception) { } }) { IsBackground = true }.Start();
			return ((IPEndPoint)lsn.LocalEndpoint).Port;
		}

		public void Stop() { lsn?.Stop(); }

		/// <summary>One host connection: bytes go into the code's EmulParser, answers go back.</summary>
		void Serve(Socket s)
		{
			var ses = new Session { stream = true };
			var parser = new Packet.EmulParser();
			parser.Rx += (o, rx) =>
			{
				Packet tx;
				lock (this) tx = Answer(rx, ses);
				if (tx == null) return;
				s.Send(tx.Raw);
				if (tx is TxtPacket) s.Send(new byte[] { 13, 10 });
			};
			var buf = new byte[4096];
			try { int n; while ((n = s.Receive(buf)) > 0) { parser.Write(buf, 0, n); } }
			catch (Exception) { }
			finally { s.Close(); }
		}

		/// <summary>Per connection: access granted or not; a stream line (a whole block read, length 0, is 512 bytes
		/// there and 1024 in packets).</summary>
		public class Session { public bool access, stream; }

		/// <summary>Reply of the unit (Packet.Emul) to service sv with code and body.</summary>
		Packet Reply(SERVICE sv, PacketCode conf, Payload body) { return new Packet.Emul(LevelSecurity.Stream, devid, sv, 0, conf, body); }
		Packet Reply(Packet rx, Payload body) { return Reply(rx.Service, PacketCode.OK, body); }
		Packet Reply(Packet rx, PacketCode conf) { return Reply(rx.Service, conf, null); }
		Packet Reply(Packet rx, MemoryStream body) { return Reply(rx.Service, PacketCode.OK, new Body(body.ToArray())); }

		/// <summary>Answers one parsed host frame; null when the unit keeps silent.</summary>
		public Packet Answer(Packet rx, Session ses)
		{
			if (rx is TxtPacket) return Text(((TxtPacket)rx).text, ses);
			byte[] d = rx.Data;
			var ms = new MemoryStream();
			switch (rx.Service)
			{
				case SERVICE.access:
					ses.access = ARR.str(d) == psw;
					return Reply(rx, ses.access ? PacketCode.OK : PacketCode.Denied);
				case SERVICE.clrAccess: ses.access = false; return Reply(rx, PacketCode.OK);
			}
			if (psw.Length != 0 && !ses.access) return Reply(rx, PacketCode.Denied);
			switch (rx.Service)
			{
				case SERVICE.version: return Reply(rx, VersionBody());
				// configuration: open starts a new one, writes keep the bytes at their offsets, reads return what it holds
				case SERVICE.openCFG: basic = new byte[0]; extended = new byte[0]; return Reply(rx, PacketCode.OK);
				case SERVICE.setCFG: case SERVICE.setExCFG:
				{
					var w = rx.Service == SERVICE.setCFG ? new CfgRead() : new CfgReadEx(); w.Parse(d);
					if (rx.Service == SERVICE.setCFG) basic = Put(basic, w.offset, w.data); else extended = Put(extended, w.offset, w.data);
					return Reply(rx, rx.Service == SERVICE.setCFG ? new CfgWrite(w.data, 0, w.offset) : new CfgWriteExtended(w.data, 0, w.offset));
				}
				case SERVICE.getCFG: case SERVICE.getExCFG:
				{
					var q = rx.Service == SERVICE.getCFG ? new CfgRead() : new CfgReadEx(); q.Parse(Pad(d, 3 + d[2])); // a read request is a CfgRead without data
					byte[] src = rx.Service == SERVICE.getCFG ? basic : extended;
					int len = d[2] == 0 ? (ses.stream ? 512 : 1024) : d[2], at = (int)Math.Min(q.offset, (uint)src.Length);
					len = Math.Min(len, src.Length - at);
					ms.bigw(rx.Service == SERVICE.getCFG ? q.offset : q.offset + 0x100).b((byte)(len >= 256 ? 0 : len)).Write(src, at, len);
					return Reply(rx, ms);
				}
				case SERVICE.closeCFG: return Reply(rx, PacketCode.OK);
				case SERVICE.getObj: case SERVICE.setObj:
				{
					var o = new GetObject(); o.Parse(rx.Service == SERVICE.getObj ? Pad(d, 12 + d[11]) : d); // a get request is a SetObject without data
					// an object of the held configuration (its record: OID, name[9], data), else one kept as it was sent
					string key = o.id + ":" + o.name; int rec = ObjAt(o.id, o.name); uint at = (uint)(Math.Max(rec, 0) + o.at);
					byte[] held; if (rec >= 0) held = extended; else objs.TryGetValue(key, out held);
					if (rx.Service == SERVICE.setObj) { held = Put(held ?? new byte[0], at, o.data); if (rec >= 0) extended = held; else objs[key] = held; }
					var got = ARR.SubArray(Put(held ?? new byte[0], at + o.sz, new byte[0]), (int)at, o.sz);
					return Reply(rx, new SetObject(o.id, o.name, o.at, got));
				}
				// state
				case SERVICE.setIO: io = hw = d[0]; return Reply(rx, PacketCode.OK);
				case SERVICE.setCounter: { var i = d[0]; if (i >= 8) return Reply(rx, PacketCode.InvalidParam); cntr[i] = ARR.bigu(d, 1); return Reply(rx, PacketCode.OK); }
				case SERVICE.setGroup:
				{
					var g = new SetGroup(); g.Parse(d);
					if (g.grp >= 32) return Reply(rx, PacketCode.InvalidParam);
					groups = g.val != 0 ? groups | 1u << g.grp : groups & ~(1u << g.grp);
					return Reply(rx, new SetGroup(g.grp, (byte)(groups >> g.grp & 1)));
				}
				case SERVICE.getIO:
					ms.b(io).b(hw).b((byte)0).b((byte)0).b((byte)(groups & 1));
					foreach (var c in cntr) ms.bigu(c);
					ms.bigu(groups).bigu(0).bigu(0).bigu(0);
					return Reply(rx, ms);
				case SERVICE.getRTC: case SERVICE.setRTC:
				{
					if (rx.Service == SERVICE.setRTC) clock = TimeState.ParseTime(d, 0, true) - DateTime.UtcNow;
					var t = DateTime.UtcNow + clock;
					return Reply(rx, new SyncTime(t));
				}
				case SERVICE.getAIN:
					ms.bigf(12.0f + (io & 1)).bigf((float)cntr[0]);
					return Reply(rx, ms);
				case SERVICE.getGps:
				{
					var t = DateTime.UtcNow + clock; double la = Math.Abs(lat), lo = Math.Abs(lon);
					ms.b((byte)t.Hour).b((byte)t.Minute).b((byte)t.Second).bigw(t.Millisecond)
						.b((byte)la).bigf((float)((la - (int)la) * 60)).b((byte)(lat < 0 ? 1 : 0)).b((byte)lo).bigf((float)((lo - (int)lo) * 60)).b((byte)(lon < 0 ? 1 : 0))
						.b((byte)3).b((byte)8).bigw(90).bigf(250f).b((byte)0).bigf(45f).b((byte)0).b((byte)1).bigw(0).bigw(0)
						.b((byte)t.Day).b((byte)t.Month).b((byte)(t.Year % 100)).bigf(cntr[0] * 0.001f);
					return Reply(rx, ms);
				}
				case SERVICE.getGsm: // no modem in the stand-in: empty operator, its id as IMEI, module 0
					ms.b((byte)0).WriteZeros(40).str(devid.ToString("D15", CultureInfo.InvariantCulture), 20);
					ms.WriteZeros(24 + 16 + 16 + 20 + 8 + 8);
					return Reply(rx, ms);
				case SERVICE.canState:
					CanStateTo(ms); // from its CAN configuration and vehicle state (Can.cs)
					SensorTo(ms); // its 3D sensor values (Control.cs)
					return Reply(rx, ms);
				case SERVICE.canConfig: case SERVICE.canBoxCfg: case SERVICE.canMessage: case SERVICE.canReceive: return Can(rx, d); // Can.cs
				case SERVICE.motionState: MotionTo(ms); return Reply(rx, ms); // as it lies and is driven (Control.cs)
				case SERVICE.runlog: return Reply(rx, RunLogBody()); // State.cs
				case SERVICE.getKey: // iButton key list: the key attached to the stand-in is the current one
					ms.str("key").b((byte)0).writel((long)Key).str("key").b((byte)0).writel((long)Key);
					return Reply(rx, ms);
				case SERVICE.owbSearch: return Reply(rx, PacketCode.OK);
				case SERVICE.owbNew: ms.writel((long)Key); return Reply(rx, ms);
				case SERVICE.getID:
					ms.b((byte)fwmajor).b((byte)fwminor).bigu(hwmajor).b((byte)hwminor).bigu(hwmajor).b((byte)hwminor).bigu(hwmajor).b((byte)hwminor)
						.str("LevelUnit").bigw(1).bigw(0).bigw(ptid); // the name ends at the zero high byte of the boot major, where Versions.ID reads it
					return Reply(rx, ms);
				case SERVICE.status: // the memory state, then its status in the layout of Status.Parse
				case SERVICE.mem:
				{
					uint begin = recs.Count > 0 ? recs[0].offset : recEnd;
					ms.b((byte)1).bigu(0x80000).bigu(0x80000).bigu((uint)(basic.Length + extended.Length)).bigu(recEnd - begin).bigu(0).bigu(begin)
						.bigu(0).bigu(recEnd).bigu(begin).bigu(recEnd).bigu(0x40000).bigu((uint)recs.Count);
					if (rx.Service == SERVICE.mem) return Reply(rx, ms);
					// no modem, on main power, its sleep flags and groups; its clock (no time zone), up time; the fw 5.08 status
					// (its 3D sensor in it), not the 5.10 one (CAN, GPS and keys by their own services); versions, sizes, its key
					var t = DateTime.UtcNow + clock; uint secs = (uint)(t - Packet.Year2000).TotalSeconds; var m = M3d;
					ms.b((byte)0).b((byte)0).b((byte)0).b((byte)0).b((byte)0).b(Status.PwrMain).b((byte)0).b(Slp).b((byte)groups).b((byte)0).b((byte)0)
						.F(0f).W(0).U(groups).U(0).U(0).U(0)
						.U(0).U(0).U(secs).U(Packet.ConvertP2Time(t)).U((uint)(DateTime.UtcNow - started).TotalSeconds).U(Centi).U(Centi).U(0).U(100)
						.U(0).U(0).U(0).U(0).U(0).b((byte)1).b((byte)0).b((byte)0).b((byte)0).b((byte)0).b((byte)0).U(secs).U(secs)
						.b(m.mg).b(m.mx).b(m.my).b(m.mz).b((byte)ptid).b((byte)fwmajor).b((byte)fwminor).b((byte)fwbeta)
						.W(0).W(0).W((ushort)basic.Length).W((ushort)extended.Length)
						.Q(Key).str("key").b((byte)0).Q(Key).str("key").b((byte)0).Q(0).b((byte)0).Q(0).b((byte)0);
					return Reply(rx, ms);
				}
				// reports: state, range requests, deletion
				case SERVICE.llInfo: return Reply(rx, new ReportState(recs.Count > 0 ? recs[0].offset : recEnd, recEnd, (uint)recs.Count));
				case SERVICE.getLOG: // the oldest record with the range
					new ReportState(recs.Count > 0 ? recs[0].offset : recEnd, recEnd, (uint)recs.Count).Build(ms);
					if (recs.Count > 0) ms.Write(recs[0].data, 0, recs[0].data.Length);
					return Reply(rx, ms);
				case SERVICE.delLOG: if (recs.Count > 0) recs.RemoveAt(0); return Reply(rx, PacketCode.OK);
				case SERVICE.orOne:
				{
					var q = new ReportRequest(); q.Parse(d);
					uint at = q.start; ms.bigu(at);
					foreach (var r in recs)
						if (r.offset >= q.start && r.offset + r.data.Length <= q.stop && ms.Length + r.data.Length <= 3000) ms.Write(r.data, 0, r.data.Length);
					if (ms.Length > 4) { int k = recs.FindIndex(r => r.offset >= q.start); ms.Position = 0; ms.bigu(recs[k].offset); }
					return Reply(rx, ms);
				}
				case SERVICE.llDel:
				{
					uint to = d.Length >= 4 ? ARR.bigu(d, 0) : recEnd; // up to the offset given (ReportDelete), without one the whole log
					recs.RemoveAll(r => r.offset + r.data.Length <= to);
					return Reply(rx, PacketCode.OK);
				}
				// firmware: open, write (answers the crc of each block), close makes the image the firmware
				case SERVICE.openFWS:
				{
					fwImg = new byte[ARR.bigu(d, 0)];
					ms.bigu((uint)fwImg.Length).writeu(0).writeu((uint)(firmware?.Length ?? 0)).writew(fwmajor).writew(fwminor).writew(fwbeta).writew(fwsum).writew((ushort)hwmajor).writew(hwminor);
					return Reply(rx, ms);
				}
				case SERVICE.writeFWS:
				{
					if (fwImg == null) return Reply(rx, PacketCode.Unexpected);
					uint off = ARR.bigu(d, 0); ushort len = ARR.bigw(d, 4);
					if (off + len > fwImg.Length || d.Length < 6 + len) return Reply(rx, PacketCode.InvalidParam);
					Array.Copy(d, 6, fwImg, off, len);
					ms.bigu(off).bigw(len).bigw(CRC.crc16c(fwImg, (int)off, len));
					return Reply(rx, ms);
				}
				case SERVICE.closeFWS:
				{
					if (fwImg == null) return Reply(rx, PacketCode.Unexpected);
					var f = new Image(fwImg); fwImg = null;
					if (f.bad != null) return Reply(rx, PacketCode.CrcError);
					firmware = f.data; fwmajor = f.fwMajor; fwminor = f.fwMinor; fwbeta = f.fwBeta; fwsum = (ushort)f.fwSum;
					return Reply(rx, PacketCode.OK);
				}
				// extra files, kept per channel
				case SERVICE.xfOpen: xfNew = new byte[ARR.bigw(d, 0)]; ms.bigw((ushort)xfNew.Length); return Reply(rx, ms);
				case SERVICE.xfWrite:
				{
					if (xfNew == null) return Reply(rx, PacketCode.Unexpected);
					ushort at = ARR.bigw(d, 0); int len = d.Length - 2;
					if (at + len > xfNew.Length) return Reply(rx, PacketCode.InvalidParam);
					Array.Copy(d, 2, xfNew, at, len);
					ms.bigw(at).bigw((ushort)len).bigw(CRC.crc16c(xfNew, at, len));
					return Reply(rx, ms);
				}
				case SERVICE.xfClose:
					if (xfNew == null) return Reply(rx, PacketCode.Unexpected);
					xfs[rx.UserByte] = xfNew; ms.bigw((ushort)xfNew.Length); xfNew = null;
					return Reply(rx, ms);
				case SERVICE.xfRead:
				{
					byte[] f; if (!xfs.TryGetValue(rx.UserByte, out f)) return Reply(rx, PacketCode.False);
					var q = new XfRead(); q.Parse(Pad(d, 4 + ARR.bigw(d, 2))); // a read request is an XfRead without data
					int at = Math.Min(q.at, f.Length), len = Math.Min(q.sz, f.Length - at);
					ms.bigw(q.at).bigw((ushort)len).Write(f, at, len);
					return Reply(rx, ms);
				}
				case SERVICE.terminal:
				{
					var t = rx.Payload as TextLoad;
					var a = Text(t?.text ?? "", ses) as TxtPacket;
					return Reply(rx, new TextLoad(a.text, t?.id ?? 0));
				}
				case SERVICE.txt: return Reply(rx, new TextLoad(Command((rx.Payload as TextLoad)?.text ?? "")));
				case SERVICE.gfOne: case SERVICE.specCmd: case SERVICE.sleep: case SERVICE.reset: return Control(rx, d); // internal configuration, sleep, reset (Control.cs)
			}
			return Reply(rx, PacketCode.Unsupported);
		}

		/// <summary>Text packet (8E TXTPKT): "name value" pairs set, "name ?" asks; the answer gives "name value" for each
		/// ("." for no value). out1..out8 are the outputs of its I/O state, other names the values it was sent.</summary>
		string Command(string line)
		{
			var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries); var sb = new System.Text.StringBuilder();
			for (int i = 0; i + 1 < w.Length; i += 2)
			{
				string n = w[i], v = w[i + 1]; int k = 0;
				bool isOut = n.StartsWith("out", StringComparison.OrdinalIgnoreCase) && int.TryParse(n.Substring(3), NumberStyles.None, CultureInfo.InvariantCulture, out k) && k >= 1 && k <= 8;
				if (v != "?") { if (isOut) io = (byte)(v == "0" ? io & ~(1 << k - 1) : io | 1 << k - 1); else vars[n] = v; }
				if (!isOut && !vars.TryGetValue(n, out v)) v = ".";
				sb.Append(sb.Length > 0 ? " " : "").Append(n).Append(' ').Append(isOut ? (io >> k - 1 & 1).ToString(CultureInfo.InvariantCulture) : v);
			}
			return sb.ToString();
		}

		/// <summary>Position in the extended block of the object with the OID id and the name in the held configuration
		/// (the object table: count at 4, table offset at 6, offsets counted from 0x100), or -1.</summary>
		int ObjAt(byte id, string name)
		{
			int n = extended.Length < 8 ? 0 : ARR.getw(extended, 4), tab = n == 0 ? 0 : ARR.getw(extended, 6) - 0x100;
			for (int i = 0; i < n && tab >= 0 && tab + 2 * i + 2 <= extended.Length; i++)
			{
				int at = ARR.getw(extended, tab + 2 * i) - 0x100;
				if (at >= 0 && at + 10 <= extended.Length && extended[at] == id && ARR.str(extended, at + 1, 9) == name) return at;
			}
			return -1;
		}

		/// <summary>Text terminal: login with the started password; other lines are answered as text commands (or echoed).</summary>
		Packet Text(string line, Session ses)
		{
			line = line.Trim();
			if (line.Length == 0) return null;
			Ran(line); // State.cs
			if (line.StartsWith("atd", StringComparison.OrdinalIgnoreCase)) return new TxtPacket("CONNECT");
			if (line.StartsWith("login", StringComparison.OrdinalIgnoreCase))
				return new TxtPacket((ses.access = line.Substring(5).Trim() == psw) ? "WELCOME" : "DENIED");
			var answer = Command(line);
			return new TxtPacket(answer.Length > 0 ? answer : line);
		}

		/// <summary>Versions body (layout of Versions.Parse) for the hardware and firmware it holds.</summary>
		Body VersionBody()
		{
			var ms = new MemoryStream();
			ms.bigw(1).bigw(0).bigw(0).bigw(ptid).big3(hwmajor).b((byte)hwminor).bigw(1).bigw(0)
				.bigw(fwmajor).bigw(fwminor).bigw(fwbeta).bigw(0)
				.big3(hwmajor).b((byte)hwminor).big3(hwmajor).b((byte)hwminor)
				.bigw(0).bigw(0).bigw(0).bigw(0);
			return new Body(ms.ToArray());
		}

		static byte[] Put(byte[] held, uint at, byte[] data)
		{
			if (at + data.Length > held.Length) Array.Resize(ref held, (int)at + data.Length);
			Array.Copy(data, 0, held, at, data.Length);
			return held;
		}

		static byte[] Pad(byte[] d, int n) { if (d.Length >= n) return d; var r = new byte[n]; Array.Copy(d, r, d.Length); return r; }

		/// <summary>A reply body written from the unit's state in the layout the host's payload class parses.</summary>
		public class Body : Payload
		{
			readonly byte[] b;
			public Body(byte[] b) { this.b = b; }
			public override SERVICE SERVICE { get { return Packet.Service; } }
			public override void Parse(byte[] data) { throw new NotSupportedException(); }
			public override void Build(Stream s) { s.Write(b, 0, b.Length); }
		}

		/// <summary>The firmware image written, read by the code's own FirmFile parser.</summary>
		class Image : FirmFile
		{
			public Exception bad;
			public Image(byte[] img) { data = img; try { Parse(); } catch (Exception e) { bad = e; } }
		}
	}
}
