// Udp.cs: the UDP mode of the STAND-IN unit (stubs/LevelUnit). As a unit on a mobile data line does, it sends its
// position pings to the host's UDP port (a program's UDP connection, or the stand-in link server in UDP mode) and
// answers what comes back, through the code's own unit side in Level.dll: Link.Emul.Udp (its UdpEmulator sends
// every datagram to the one host address), Packet.Emul parses the requests and builds the replies, in the Packet
// protocol, or AES with the key given on its command line.
// Usage: LevelUnit.exe udp:HOST:PORT[:KEY] DEVID [PASSWORD] ...   (KEY: 32 hex digits)
using System;
using System.Threading;
using Level;
using Solvario;

namespace LevelUnit
{
	public partial class Unit
	{
		Link.Emul.Udp udp;

		/// <summary>Starts the UDP mode towards "HOST:PORT[:KEY]": a ping now and every 5 s, the answers to what comes back.</summary>
		public void SendUdp(string to)
		{
			var p = to.Split(':');
			var sec = p.Length > 2 ? new LevelSecurity(psw, PROTOCOL.AES, new Key128(p[2])) : new LevelSecurity(psw, PROTOCOL.Packet);
			udp = new Link.Emul.Udp { DeviceId = devid, TxAddr = IPEndPointConverter.Resolve(p[0] + ":" + p[1]), SecurityProvider = sec };
			var ses = new Session();
			udp.Rx += (o, rx) =>
			{
				if (rx.Service == SERVICE.ping) return; // the host's echo of the unit's ping
				Packet tx;
				lock (this) tx = Answer(rx, ses);
				if (tx != null) udp.Send(new Packet.Emul(sec, devid, tx.Service, tx.UserByte, tx.ConfCode, tx.Payload));
			};
			udp.Open();
			new Thread(() =>
			{
				while (udp.IsOpen && !udp.IsOn) Thread.Sleep(10); // until its socket is open
				for (; udp.IsOpen; Thread.Sleep(5000))
				{
					PingLoad ping;
					lock (this) ping = new PingLoad { time = DateTime.UtcNow + clock, valid = true, lat = lat, lon = lon, io = io, tacho = cntr[0] };
					udp.Send(new Packet.Emul(sec, devid, SERVICE.ping, 0, 0, ping));
				}
			}) { IsBackground = true }.Start();
		}

		public void StopUdp() { udp?.Close(); }
	}
}
