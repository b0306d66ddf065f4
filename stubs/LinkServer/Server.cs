// LinkServer: a STAND-IN for the link server (tunnel server) that the programs reach through Link.Tunnel (QuateRix's
// Tunnel and UDP-over-tunnel connections, D7's Server connection); no such server exists on these machines. It is the
// plainest server side of the client code in Level.dll (Link.TunnelQueue): the user's 16-byte ID, a challenge that
// comes back through the AES of the user's key, the session key and the two IVs, then the frames of an AesStream.
// It knows the users given on its command line (ID Key128.UserHash of the name, key Key128.PassHash of the password)
// and closes the connection during authentication for another user or a wrong password. Its units are stand-in units
// (stubs/LevelUnit) held in this process: LVL_OPEN opens one (an unknown device ID gets TUNNEL_NACK, code 1: unit
// denied), LVL_DATA carries the host's requests to it and its answers back, echoes are answered. A client that opens
// no unit is in UDP mode: the datagrams that units send to the server's UDP port (the number of its TCP port) go to it
// as TUNNEL_UDP frames, and its TUNNEL_UDP frames go out to the unit's address.
// Usage: LinkServer.exe PORT USER:PASSWORD [USER:PASSWORD ...] [DEVID ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using Level;
using LevelUnit;
using Solvario;

namespace LinkServer
{
	/// <summary>The stand-in link server: its users, its units and its clients.</summary>
	public class Server
	{
		// the frames, as Link.TunnelQueue writes and reads them
		const byte TUNNEL_UDP = 2, TUNNEL_NACK = 249, LVL_OPEN = 10, LVL_CLOSE = 11, LVL_DATA = 12, ECHO_REQ = 14, ECHO_ACK = 15;
		/// <summary>The users: key (password hash) by ID (name hash).</summary>
		public readonly Dictionary<Key128, Key128> users = new Dictionary<Key128, Key128>();
		/// <summary>The units it holds, by device ID.</summary>
		public readonly Dictionary<uint, Unit> units = new Dictionary<uint, Unit>();
		readonly List<Client> clients = new List<Client>();
		static readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();
		TcpListener lsn; Socket udp;

		public static int Main(string[] args)
		{
			if (args.Length < 2) { Console.Error.WriteLine("usage: LinkServer PORT USER:PASSWORD [USER:PASSWORD ...] [DEVID ...]"); return 2; }
			var s = new Server();
			foreach (var a in args.Skip(1))
			{
				int i = a.IndexOf(':');
				if (i > 0) s.User(a.Substring(0, i), a.Substring(i + 1));
				else { var u = new Unit(uint.Parse(a, CultureInfo.InvariantCulture), ""); u.MakeRecords(20); s.units[u.devid] = u; }
			}
			int port = s.Listen(int.Parse(args[0], CultureInfo.InvariantCulture));
			Console.WriteLine("Link server stand-in on 127.0.0.1:{0} (TCP, and UDP for the units), units: {1}", port, string.Join(" ", s.units.Keys));
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		public void User(string name, string password) { users[Key128.UserHash(name)] = Key128.PassHash(password); }

		/// <summary>Listens on 127.0.0.1, TCP for the clients and UDP on the same number for the units (port 0 picks a
		/// free one), and returns the port.</summary>
		public int Listen(int port)
		{
			lsn = new TcpListener(IPAddress.Loopback, port); lsn.Start();
			port = ((IPEndPoint)lsn.LocalEndpoint).Port;
			udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			udp.Bind(new IPEndPoint(IPAddress.Loopback, port));
			new Thread(() => { try { for (;;) { var s = lsn.AcceptSocket(); new Thread(() => Serve(s)) { IsBackground = true }.Start(); } } catch (Exception) { } }) { IsBackground = true }.Start();
			new Thread(Datagrams) { IsBackground = true }.Start();
			return port;
		}

		public void Stop()
		{
			lsn?.Stop(); udp?.Close();
			lock (clients) foreach (var c in clients) c.sock.Close();
		}

		/// <summary>One client connection and the units it opened; its frames are written by several threads.</summary>
		class Client
		{
			public Socket sock; public AesStream tun;
			public readonly HashSet<uint> open = new HashSet<uint>();
			public void Send(Action<Stream> frame) { lock (this) { try { frame(tun); tun.Flush(); } catch (Exception) { sock.Close(); } } }
		}

		static byte[] Random() { var b = new byte[16]; rng.GetBytes(b); return b; }

		void Serve(Socket s)
		{
			var c = new Client { sock = s };
			try
			{
				var ns = new NetworkStream(s);
				var id = new byte[16]; ns.ReadAll(id, 0, 16);
				Key128 key;
				if (!users.TryGetValue(new Key128(id), out key)) return; // another user: closed during authentication
				var aes = new AES(key);
				var challenge = Random(); ns.Write(challenge, 0, 16);
				var answer = new byte[16]; ns.ReadAll(answer, 0, 16);
				aes.eblk(challenge);
				if (!answer.SequenceEqual(challenge)) return; // a wrong password
				// the session key and the IVs are what the client gets through the AES of the user's key
				byte[] k = Random(), iv1 = Random(), iv2 = Random();
				ns.Write(k, 0, 16); ns.Write(iv1, 0, 16); ns.Write(iv2, 0, 16);
				aes.eblk(k); aes.eblk(iv1); aes.eblk(iv2);
				c.tun = new AesStream(ns, new AES(k), iv1, iv2, true);
				c.Send(t => t.Write(id, 0, 16)); // the server proves itself with the ID, the client sends it back
				var ver = new byte[16]; c.tun.ReadAll(ver, 0, 16);
				if (!ver.SequenceEqual(id)) return;
				c.Send(t => t.WriteByte(1)); // authorised
				lock (clients) clients.Add(c);
				var ses = new Unit.Session { access = true }; // the server holds the access to its units
				for (int cmd; (cmd = c.tun.ReadByte()) >= 0; )
				{
					switch (cmd)
					{
						case ECHO_REQ: c.Send(t => t.b(ECHO_ACK)); break;
						case ECHO_ACK: break;
						case LVL_OPEN:
						{
							uint dev = c.tun.U();
							if (units.ContainsKey(dev)) { lock (c) c.open.Add(dev); c.Send(t => t.b(LVL_OPEN).U(dev)); }
							else c.Send(t => t.b(TUNNEL_NACK).b(LVL_OPEN).b((byte)0).b((byte)1).W(4).U(dev)); // code 1: unit denied
							break;
						}
						case LVL_CLOSE: { uint dev = c.tun.U(); lock (c) c.open.Remove(dev); break; }
						case LVL_DATA:
						{
							uint dev = c.tun.U(); var raw = new byte[c.tun.W()]; c.tun.ReadAll(raw, 0, raw.Length);
							Unit u; bool open; lock (c) open = c.open.Contains(dev);
							var a = open && units.TryGetValue(dev, out u) ? Answer(u, raw, ses) : null;
							if (a != null) c.Send(t => t.b(LVL_DATA).U(dev).W((ushort)a.Length).Write(a));
							break;
						}
						case TUNNEL_UDP:
						{
							var addr = new byte[c.tun.ReadByte() - 2]; c.tun.ReadAll(addr, 0, addr.Length);
							var to = new IPEndPoint(new IPAddress(addr), c.tun.W());
							var raw = new byte[c.tun.W()]; c.tun.ReadAll(raw, 0, raw.Length);
							udp.SendTo(raw, to);
							break;
						}
						default: return; // not a frame of the tunnel
					}
				}
			}
			catch (Exception) { }
			finally { lock (clients) clients.Remove(c); s.Close(); }
		}

		/// <summary>The unit's answer to a host request, both in the binary form a tunnel frame carries (without the
		/// unit's ID in front, which the frame holds), or null.</summary>
		static byte[] Answer(Unit u, byte[] raw, Unit.Session ses)
		{
			Packet tx;
			try { lock (u) tx = u.Answer(new Packet.Emul(null, LevelSecurity.Packet, raw), ses); }
			catch (Exception) { return null; } // not a request it can parse
			if (tx == null) return null;
			var b = new Packet.Emul(LevelSecurity.Packet, u.devid, tx.Service, tx.UserByte, tx.ConfCode, tx.Payload).Raw;
			int head = u.devid < 7590000 ? 2 : u.devid < 73000000 ? 3 : 4; // Packet.Emul's ID in front
			return ARR.SubArray(b, head, b.Length - head);
		}

		/// <summary>The units' datagrams go to the clients in UDP mode (no unit opened) as TUNNEL_UDP frames.</summary>
		void Datagrams()
		{
			var buf = new byte[65536];
			for (;;)
			{
				EndPoint ep = new IPEndPoint(IPAddress.Any, 0); int n;
				try { n = udp.ReceiveFrom(buf, ref ep); }
				catch (ObjectDisposedException) { return; }
				catch (SocketException) { if (udp.IsBound) continue; return; }
				var from = (IPEndPoint)ep; var addr = from.Address.GetAddressBytes(); var d = ARR.SubArray(buf, 0, n);
				Client[] to; lock (clients) to = clients.Where(c => { lock (c) return c.open.Count == 0; }).ToArray();
				foreach (var c in to) c.Send(t => t.b(TUNNEL_UDP).b((byte)(addr.Length + 2)).Write(addr).W((ushort)from.Port).W((ushort)d.Length).Write(d));
			}
		}
	}
}
