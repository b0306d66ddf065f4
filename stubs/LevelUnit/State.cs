// LevelUnit state additions: the run log of the actions it ran and the timers it runs (RunLog layout of Level.dll).
using System;
using System.Collections.Generic;
using System.IO;
using Level;
using Solvario;

namespace LevelUnit
{
	public partial class Unit
	{
		/// <summary>Actions run by a text command "NAME 1" naming an action of the held configuration, oldest first.</summary>
		public readonly List<RunLog.ActionInfo> ran = new List<RunLog.ActionInfo>();

		/// <summary>Timers started by a text command "NAME 1" naming a timer of the held configuration: from in centiseconds
		/// (seconds for big timers), tmo its period in the same unit.</summary>
		public readonly List<RunLog.TimerInfo> timers = new List<RunLog.TimerInfo>();

		/// <summary>Centiseconds since the unit started: the clock of its run log.</summary>
		uint Centi { get { return (uint)((DateTime.UtcNow - started).Ticks / 100000); } }

		/// <summary>A line "NAME 1" whose NAME is an action (OID ACT) in the held configuration is logged with the
		/// action's address (its offset in the extended block counted from 0x100); one naming a timer starts it.</summary>
		void Ran(string line)
		{
			var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length != 2 || w[1] != "1" || w[0].Length > 9) return;
			int at = 0; // the object's record: its OID, then its name in 9 bytes (actions are not in the object table)
			while (at + 10 <= extended.Length && !(Array.IndexOf(Started, (C7.OID)extended[at]) >= 0 && ARR.str(extended, at + 1, 9) == w[0])) at++;
			if (at + 10 > extended.Length) return;
			var oid = (C7.OID)extended[at];
			if (oid != C7.OID.ACT)
			{	// a timer: its index, restart flag, then its period (16 bits in 0.1 s or 0.01 s, 32 bits in s for big ones)
				uint p = oid == C7.OID.SECTMR ? ARR.getu(extended, at + 12) : ARR.getw(extended, at + 12);
				timers.RemoveAll(x => x.addr == at + 0x100);
				timers.Add(new RunLog.TimerInfo { addr = (ushort)(at + 0x100), type = (byte)oid, idx = extended[at + 10],
					from = oid == C7.OID.SECTMR ? Centi / 100 : Centi, tmo = oid == C7.OID.TIMER ? p * 10 : p });
				return;
			}
			ran.Add(new RunLog.ActionInfo { time = Centi, addr = (ushort)(at + 0x100) });
			if (ran.Count > 48) ran.RemoveAt(0);
		}

		static readonly C7.OID[] Started = { C7.OID.ACT, C7.OID.TIMER, C7.OID.PTIMER, C7.OID.SECTMR };

		/// <summary>Run log body: version 3, counts of actions, timers and waits, a 16-byte header
		/// (centiseconds, unit time, sync = centiseconds, seconds), then 6 bytes per action, newest first, and 12 per
		/// timer; a periodic timer restarts when its period is over, a one-shot one is gone.</summary>
		Body RunLogBody()
		{
			var ms = new MemoryStream(); uint c = Centi;
			timers.RemoveAll(t => t.tmo == 0);
			for (int i = 0; i < timers.Count; i++)
			{	var t = timers[i]; uint now = t.type == (byte)C7.OID.SECTMR ? c / 100 : c;
				t.from += (now - t.from) / t.tmo * t.tmo; timers[i] = t;
			}
			ms.b((byte)3).b((byte)ran.Count).b((byte)timers.Count).b((byte)0).b((byte)16)
				.writeu(c).writeu(Packet.ConvertP2Time(DateTime.UtcNow + clock)).writeu(c).writeu(c / 100);
			for (int i = ran.Count - 1; i >= 0; i--) ms.writeu(ran[i].time).writew(ran[i].addr);
			foreach (var t in timers) ms.writew(t.addr).b(t.type).b(t.idx).writeu(t.from).writeu(t.tmo);
			return new Body(ms.ToArray());
		}
	}
}
