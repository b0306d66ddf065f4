/*
 * Sends a memory-service request whose payload is one byte 1 when detect is set, and is otherwise
 * empty.
 */
using System.IO;
using Solvario;

namespace Level {
	public class DetectMemory : Payload.Tx {
		public bool detect;
		public override SERVICE SERVICE { get { return SERVICE.mem; } }

		public override void Build(Stream s) { if (detect) s.WriteByte(1); }
		public override string ToString() {
			return STR.Invariant("detect: {0}", detect ? "true" : "false");
		}
	}
}
