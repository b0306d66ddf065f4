// LevelUnit state additions: the run log of the actions it ran (RunLog layout of Level.dll).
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

		/// <summary>Centiseconds since the unit started: the clock of its run log.</summary>
		uint Centi { get { return (uint)((DateTime.UtcNow - started).Ticks / 100000); } }

		/// <summary>A line "NAME 1" whose NAME is an action (OID ACT) in the held configuration is logged with the
		/// action's address (its offset in the extended block counted from 0x100).</summary>
		void Ran(string line)
		{
			var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length != 2 || w[1] != "1" || w[0].Length > 9) return;
			int at = 0; // the action's record: its OID, then its name in 9 bytes (actions are not in the object table)
			while (at + 10 <= extended.Length && !(extended[at] == (byte)C7.OID.ACT && ARR.str(extended, at + 1, 9) == w[0])) at++;
			if (at + 10 > extended.Length) return;
			ran.Add(new RunLog.ActionInfo { time = Centi, addr = (ushort)(at + 0x100) });
			if (ran.Count > 48) ran.RemoveAt(0);
		}

		/// <summary>Run log body: version 3, counts of actions, timers and waits, a 16-byte header
		/// (centiseconds, unit time, sync = centiseconds, seconds), then 6 bytes per action, newest first.</summary>
		Body RunLogBody()
		{
			var ms = new MemoryStream(); uint c = Centi;
			ms.b((byte)3).b((byte)ran.Count).b((byte)0).b((byte)0).b((byte)16)
				.writeu(c).writeu(Packet.ConvertP2Time(DateTime.UtcNow + clock)).writeu(c).writeu(c / 100);
			for (int i = ran.Count - 1; i >= 0; i--) ms.writeu(ran[i].time).writew(ran[i].addr);
			return new Body(ms.ToArray());
		}
	}
}
