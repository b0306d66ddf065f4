/*
 * Decodes a memory-service status reply into 4-byte fields read with ARR.bigu, and renders it as
 * text. Parse reads longer and longer layouts and stops wherever the data runs out. It also fills
 * the inherited begin, end and count from the same payload. ToString shows only the sections that
 * the decoded values mark as present.
 */
using Solvario;
using System.Text;

namespace Level {
	public class MemoryState : ReportState {
		public byte type;
		public uint size;
		public uint usable;
		public uint cfg;
		public uint report;
		public uint off;
		public BufferState buf;
		public uint ReportSpace { get { return buf.end - buf.begin; } }

		/// <summary>
		/// Layout: one type byte, then 4-byte values. With only 5 bytes, usable equals size. A zero
		/// usable falls back to size and ends parsing. Input shorter than 5 bytes sets bad.
		/// </summary>
		public override void Parse(byte[] data) {
			int offs = 0, last = data.Length;
			if (offs + 5 <= last) {
				type = data[offs++];
				usable = size = ARR.bigu(data, offs); offs += 4;
				if (offs >= last) return;
				usable = ARR.bigu(data, offs); offs += 4;
				if (usable == 0) { usable = size; return; }
				cfg = ARR.bigu(data, offs); offs += 4;
				if (offs >= last) return;
				report = ARR.bigu(data, offs); offs += 4;
				off = ARR.bigu(data, offs); offs += 4;
				begin = ARR.bigu(data, offs); offs += 4;
				// end is derived rather than read: begin 0x100 with report 0x40 gives end 0x140.
				end = begin + report;
				buf.begin = ARR.bigu(data, offs); offs += 4;
				buf.empty = ARR.bigu(data, offs); offs += 4;
				buf.first = ARR.bigu(data, offs); offs += 4;
				buf.top   = ARR.bigu(data, offs); offs += 4;
				buf.end   = ARR.bigu(data, offs); offs += 4;
				count = ARR.bigu(data, offs); offs += 4;
			} else bad = true;
		}
		public override string ToString() {
			if (bad) return "CORRUPTED";
			StringBuilder sb = new StringBuilder();
			STR.add(sb, "size:   {0:D}", size);
			if (cfg != 0) {
				STR.ln(STR.add(sb, " cfg: {0:D} internal: {1:D}", cfg, size - usable));
				if (buf.begin == buf.end)
					STR.add(sb, "report: {0:D}", report);
				else {
					STR.ln(STR.add(sb, "report: {0:D}/{1:D} off: {2:D} see: {3:D}", report, buf.end - buf.begin, off, begin));
					STR.ln(STR.add(sb, "range:  {0:D}-{1:D} count: {2:D}", begin, end, count));
					STR.add(sb, "state:  {0:X5}-{1:X5}", buf.first, buf.top);
					if (buf.first != buf.begin)
						STR.add(sb, "+{0:X5}-{1:X5}", buf.begin, buf.empty);
					STR.add(sb, " end: {0:X5}", buf.end);
				}
			}
			return sb.ToString();
		}
		public struct BufferState {
			public uint begin;
			public uint empty;
			public uint first;
			public uint top;
			public uint end;
		}
	}
}
