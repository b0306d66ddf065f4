/*
 * Decodes a runtime log snapshot: a header of timing counters followed by lists of actions, timers
 * and waiting entries. The first byte is a level that decides how many lists are present, and the
 * following bytes give each list's length. ToString reports the list counts and the counters.
 */
using Solvario;

namespace Level {
	public class RunLog : Payload.Rx {
		public RunLog.ActionInfo[] acts;
		public RunLog.TimerInfo[] tmrs;
		public RunLog.WaitInfo[]  wait;
		public uint centi;
		public uint sync;
		public uint p2time;
		public uint seconds;
		public override void Parse(byte[] data) {
			// Level 0 leaves everything empty, and levels 1, 2 and 3 add actions, timers and waits
			// in turn.
			byte v = ARR.getb(data, 0);
			if (v == 0) return;
			// The header size byte sits after the v count bytes, so v=3 places it at byte 4 with
			// the counters from byte 5. Counters beyond hsz stay zero.
			byte hsz = ARR.getb(data, 1 + v);
			if (hsz >= 4) centi   = ARR.getu(data,  2 + v);
			if (hsz >= 8) p2time  = ARR.getu(data,  6 + v);
			if (hsz >= 12) sync   = ARR.getu(data, 10 + v);
			if (hsz >= 16) seconds= ARR.getu(data, 14 + v);
			// Entries start right after the header: v=3 with hsz=16 gives offset 21. Actions take
			// 6 bytes each, timers 12 and waits 8.
			int offs = 2 + v + hsz;
		// actions
			acts = new RunLog.ActionInfo[ARR.getb(data, 1)];
			for (int n = 0; n < acts.Length; ++n, offs += 6) {
				acts[n] = new RunLog.ActionInfo() {
					time = ARR.getu(data, offs), addr = ARR.getw(data, offs + 4)
				};
			}
			if (v == 1) return;
		// timers
			tmrs = new RunLog.TimerInfo[ARR.getb(data, 2)];
			for (int n = 0; n < tmrs.Length; ++n, offs += 12) {
				tmrs[n] = new RunLog.TimerInfo() {
					addr = ARR.getw(data, offs), type = ARR.getb(data, offs + 2),
					idx  = ARR.getb(data, offs + 3), from = ARR.getu(data, offs + 4),
					tmo  = ARR.getu(data, offs + 8)
				};
			}
			if (v == 2) return;
		// waiting
			wait = new RunLog.WaitInfo[ARR.getb(data, 3)];
			for (int n = 0; n < wait.Length; ++n, offs += 8) {
				wait[n] = new RunLog.WaitInfo() {
					addr = ARR.getw(data, offs),
					tmo  = ARR.getw(data, offs + 2), from = ARR.getu(data, offs + 4)
				};
			}
		}
		public override string ToString() {
			return STR.Invariant(
				"runlog  acts:{0:D} tmrs:{1:D} wait:{5:D} centi:{2:D} seconds:{3:D} p2time:{4:D}",
				null == acts ? 0 : acts.Length, null == tmrs ? 0 : tmrs.Length,
				centi, seconds, p2time   , null == wait ? 0 : wait.Length
			);
		}
		public struct ActionInfo {
			public uint   time;
			public ushort addr;

			public bool Equals(RunLog.ActionInfo o) { return time == o.time && addr == o.addr; }
		}
		public struct   TimerInfo {
			public ushort addr;
			public byte   type;
			public byte   idx;
			public uint   from;
			public uint   tmo;

			public bool Equals(RunLog.TimerInfo o) {
				return addr == o.addr && type == o.type && idx == o.idx && from == o.from && tmo == o.tmo;
			}
		}
		public struct   WaitInfo {
			public ushort addr;
			public ushort tmo;
			public uint   from;

			public bool Equals(RunLog.WaitInfo o) {
				return addr == o.addr && tmo == o.tmo && from == o.from;
			}
		}
	}
}
