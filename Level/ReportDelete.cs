/*
 * Asks for reports to be deleted; the payload is only delto, written with bigu.
 */
using System.IO;
using Solvario;

namespace Level {
	public class ReportDelete : Payload.Tx {
		public uint delto;

		public override SERVICE SERVICE { get { return SERVICE.llDel; } }

		public ReportDelete(uint delto) { this.delto = delto; }

		public override void Build(Stream s) {
			s.bigu(this.delto);
		}
		public override string ToString() {
			return STR.Invariant("delto:  {0}", delto);
		}
	}
}
