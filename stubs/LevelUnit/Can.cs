// LevelUnit (stand-in unit, see Unit.cs): its CAN side. It keeps the CAN configuration and the eight CAN
// boxes (receive filters or transmit frames) the host sends, and its vehicle state goes out on its CAN bus
// as J1939 frames (speed, engine, fuel ...), which the boxes whose filter matches receive and canReceive
// reports. The host side parses them with the code's own CanConfig, CanMessage and CanReceive.
using System;
using System.IO;
using Level;
using Solvario;

namespace LevelUnit
{
	public partial class Unit
	{
		// vehicle state: speed km/h, engine rpm, pedal and load %, fuel level %, fuel rate L/h, coolant °C; at the start:
		// engine hours, fuel used L (both grow while it runs); distance is counter 0 (m) plus what it drove since the start
		public double speed = 50, rpm = 1400, pedal = 20, load = 35, fuel = 62.4, frate = 12.5, coolant = 85, hours = 1234.5, fuelUsed = 4321;
		// CAN configuration as set by the host (handle 255: no answers, the bus is not listened to) and the boxes
		readonly CanConfig canCfg = new CanConfig();
		readonly CanMessage[] box = { new CanMessage(0, 0), new CanMessage(1, 0), new CanMessage(2, 0), new CanMessage(3, 0), new CanMessage(4, 0), new CanMessage(5, 0), new CanMessage(6, 0), new CanMessage(7, 0) };
		readonly CanReceive.M[] boxGot = new CanReceive.M[8]; // the last frame a receive box got, or the status of a transmit box
		// the frames on the bus with their period in ms and when each is next due
		static readonly uint[] period = { 20, 50, 100, 100, 1000, 1000, 1000, 1000, 1000 };
		readonly DateTime[] due = new DateTime[9]; int busNext;

		double Driven { get { return (DateTime.UtcNow - started).TotalHours; } }
		uint Distance { get { return cntr[0] + (uint)(speed * Driven * 1000); } }
		double Hours { get { return hours + Driven; } }
		double FuelUsed { get { return fuelUsed + frate * Driven; } }

		/// <summary>A J1939 frame of 8 bytes (29-bit id with the extended flag: priority, PGN, source 0): the fields are
		/// given as byte position, length in bytes, value (little-endian); the bytes not given are 0xFF (not available).</summary>
		static CanReceive.M J1939(int prio, uint pgn, params double[] f)
		{
			ulong d = ulong.MaxValue;
			for (int i = 0; i + 2 < f.Length; i += 3) { int at = (int)f[i] * 8, n = (int)f[i + 1] * 8; ulong m = (n == 64 ? ulong.MaxValue : (1ul << n) - 1) << at; d = d & ~m | (ulong)Math.Round(f[i + 2]) << at & m; }
			return new CanReceive.M { id = CanReceive.IDE | (uint)prio << 26 | pgn << 8, st = 8u << 16, dta = d };
		}

		/// <summary>The frames its vehicle state gives now, in the order of <see cref="period"/>.</summary>
		CanReceive.M[] Frames()
		{
			return new[] {
				J1939(3, 0xF004, 2, 1, load + 125, 3, 2, rpm / 0.125), // EEC1: torque, engine speed
				J1939(3, 0xF003, 1, 1, pedal / 0.4, 2, 1, load), // EEC2: pedal, load
				J1939(6, 0xFEF1, 0, 1, 0xF3, 1, 2, speed * 256, 3, 1, 0), // CCVS1: parking brake off, speed, switches off
				J1939(6, 0xFEF2, 0, 2, frate / 0.05, 2, 2, speed / frate * 512), // LFE: fuel rate, economy
				J1939(6, 0xFEEE, 0, 1, coolant + 40), // ET1: coolant
				J1939(6, 0xFEFC, 1, 1, fuel / 0.4), // DD: fuel level
				J1939(6, 0xFEE9, 0, 4, (FuelUsed - fuelUsed) / 0.5, 4, 4, FuelUsed / 0.5), // LFC: trip and total fuel
				J1939(6, 0xFEE5, 0, 4, Hours / 0.05), // HOURS: engine hours
				J1939(6, 0xFEC1, 0, 4, Distance / 5.0, 4, 4, (Distance - cntr[0]) / 5.0), // HRVD: total and trip distance
			};
		}

		/// <summary>Whether receive box i takes a frame with the id (its mask over the id equals its mask over its own id).</summary>
		bool Takes(int i, uint id) { var b = box[i]; return (b.mode == CanMessage.RX1 || b.mode == CanMessage.RXO) && (id & b.msk) == (b.id & b.msk); }

		/// <summary>CAN services: the configuration and the boxes are kept as sent; box queries and canReceive answer
		/// from them and from the frames of its vehicle state.</summary>
		Packet Can(Packet rx, byte[] d)
		{
			var ms = new MemoryStream(); var now = DateTime.UtcNow; ushort tm = (ushort)(now - started).TotalMilliseconds;
			switch (rx.Service)
			{
				case SERVICE.canConfig:
				{
					var c = new CanConfig(); c.Parse(d);
					canCfg.atimes = c.atimes; canCfg.handle = c.handle; canCfg.delay = c.delay; if (c.rate >= 0) canCfg.rate = c.rate;
					return Reply(rx, new CanConfig { atimes = canCfg.atimes, handle = canCfg.handle, delay = canCfg.delay, rate = canCfg.rate });
				}
				case SERVICE.canBoxCfg: // a receive filter (index 255: for all boxes) or a frame to transmit, which goes out at once
				{
					var b = Pad(d, 19); // the layout of CanMessage.Build for canBoxCfg (data words only as long as len needs)
					var m = new CanMessage(b[0], b[1]) { len = b[2], msk = b.getu(3), id = b.getu(7), lo = b[2] > 0 ? b.getu(11) : 0, hi = b[2] > 4 ? b.getu(15) : 0 };
					if (m.idx >= 8 && (m.idx != 0xFF || m.mode == CanMessage.TX)) return Reply(rx, PacketCode.InvalidParam);
					for (int i = 0; i < 8; i++)
						if (i == m.idx || m.idx == 0xFF)
						{
							box[i] = new CanMessage(i, m.mode) { len = m.len, msk = m.msk, id = m.id, dta = m.dta };
							boxGot[i] = m.mode == CanMessage.TX ? new CanReceive.M { id = m.id, st = CanMessage.RDY | (uint)(m.len & 0xF) << 16 | tm, dta = m.dta } : new CanReceive.M { id = m.id };
						}
					return Reply(rx, new CanMessage(m.idx, m.mode) { len = m.len, msk = m.msk, id = m.id, dta = m.dta });
				}
				case SERVICE.canMessage: // a box: its mode and mask, the frame it holds and its status
				{
					int i = d.Length > 0 ? d[0] : 8;
					if (i >= 8) return Reply(rx, PacketCode.InvalidParam);
					var g = boxGot[i];
					ms.b((byte)i).b(box[i].mode).b((byte)(g.st >> 16 & 0xF)).writeu(box[i].msk).writeu(g.id).writeu(g.st).writeu(g.lo).writeu(g.hi);
					return Reply(rx, ms);
				}
				case SERVICE.canReceive: // the boxes that got a frame since the last poll, each with the frame
				{
					byte got = 0;
					if (canCfg.handle != 0xFF)
					{
						var fr = Frames();
						for (int k = 0; k < fr.Length; k++)
						{
							int j = (busNext + k) % fr.Length; if (now < due[j]) continue;
							for (int i = 0; i < 8; i++)
								if ((got >> i & 1) == 0 && Takes(i, fr[j].id)) { fr[j].st |= tm; boxGot[i] = fr[j]; got |= (byte)(1 << i); due[j] = now.AddMilliseconds(period[j]); break; }
						}
						busNext++;
					}
					ms.b(got).writew(tm);
					for (int i = 0; i < 8; i++) if ((got >> i & 1) != 0) ms.writeu(boxGot[i].st).writeu(boxGot[i].id).writeu(boxGot[i].lo).writeu(boxGot[i].hi);
					return Reply(rx, ms);
				}
			}
			return Reply(rx, PacketCode.Unsupported);
		}

		/// <summary>CAN state body (layout of CanState.Parse) from its configuration and vehicle state.</summary>
		void CanStateTo(Stream ms)
		{
			ms.b(canCfg.atimes).b(canCfg.handle).b(canCfg.delay).writeu((uint)canCfg.rate).writeu(0).writeu(0).writeu(0).writeu(0)
				.writeu(Distance).writeu((uint)(FuelUsed * 1000)).b((byte)(fuel / 0.4)).b((byte)0).b((byte)0).b((byte)0)
				.writew((ushort)(rpm / 0.125)).writew((ushort)(speed * 256)).b((byte)0).b((byte)(pedal / 0.4)).b((byte)load).b((byte)(coolant + 40))
				.writew((ushort)(frate / 0.05)).writew((ushort)(speed / frate * 512)).WriteZeros(4).writeu((uint)(Hours / 0.05)).WriteZeros(4);
		}
	}
}
