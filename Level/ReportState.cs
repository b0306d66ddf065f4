/*
 * Holds report range status: begin, end and count as three 4-byte values, which Parse reads and
 * Build writes in the same order. Old also decodes one record following the 12-byte header under
 * the getLOG service.
 */
using System.IO;
using Solvario;

namespace Level {
	public class ReportState : Payload.Rx {
		public uint begin;
		public uint end;
		public uint count;
		public uint Begin { get { return begin; } }
		public uint End { get { return end; } }

		public ReportState() {}
		public ReportState(uint begin, uint end) { this.begin = begin; this.end = end; }
		public ReportState(uint begin, uint end, uint count) { this.begin = begin; this.end = end; this.count = count; }
		public ReportState(ReportState src) : this(src.begin, src.end, src.count) {}

		public override void Parse(byte[] data) {
			// Payloads under 8 bytes set bad and leave the fields unchanged.
			if (data.Length < 8) { bad = true; return; }
			begin = ARR.bigu(data, 0);
			end = ARR.bigu(data, 4);
			count = ARR.bigu(data, 8);
		}
		public override void Build(Stream s) {
			s	.bigu(this.begin)
				.bigu(this.end)
				.bigu(this.count);
		}
		public override string ToString() {
			return STR.Invariant("range:  {0:D}-{1:D} count: {2:D}", begin, end, count);
		}

		public new class Old : ReportState {
			public Record rec;
			public override SERVICE SERVICE { get { return SERVICE.getLOG; } }
			public override void Parse(byte[] data) {
				base.Parse (data);
				// The record is parsed only when the base parse succeeded and the 12 header bytes
				// exist.
				if (bad || data.Length < 12) return;
				rec = Record.ParseRecord(data, 12, data.Length - 12);
			}
		}
	}
}
