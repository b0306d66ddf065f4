/*
 * Defines the messages for reading report records: a range request, an offset confirmation, a
 * timestamped reply, and the bulk answer that carries the records. Each Tx class writes its fields
 * in Build and reads them back at fixed offsets in Parse. Accepts tells which received service
 * ranges count as an answer. ReportBulk decodes plain or confirmed answers, which carry their
 * first and last markers in service bits. It also decodes records answers, which carry markers and
 * a count in a flags header. It exposes the result through read-only properties.
 */
using System;
using System.IO;
using Solvario;

namespace Level {
	public class ReportRequest : Payload.Tx {
		public uint start;
		public uint stop;
		public override SERVICE SERVICE { get { return SERVICE.orOne; } }
		public ReportRequest() {}
		public ReportRequest(uint start, uint stop) { this.start = start; this.stop = stop; }
		/// <summary>
		/// The payload is start then stop, matching the offsets 0 and 4 that Parse reads.
		/// </summary>
		public override void Build(Stream s) { s.bigu(this.start).bigu(this.stop); }
		public override void  Parse(byte[] data) { start = ARR.bigu(data, 0); stop = ARR.bigu(data, 4); }
		public override string ToString() {
			return STR.Invariant("range:  {0:D}-{1:D}", start, stop);
		}

		/// <summary>
		/// Answers to a request can arrive as any service from orInner through orOne.
		/// </summary>
		public override bool Accepts(Packet rx) {
			return rx.service >= SERVICE.orInner && rx.service <= SERVICE.orOne;
		}
	}
	public class ReportConfirm : Payload.Tx {
		public uint offset;
		public override SERVICE SERVICE { get { return SERVICE.crCurrent; } }
		public ReportConfirm() {}
		public ReportConfirm(uint offset) { this.offset = offset; }
		public override void Build(Stream s) { s.bigu(this.offset); }
		public override void  Parse(byte[] data) { offset = ARR.bigu(data, 0); }
		public override string ToString() {
			return STR.Invariant("offset: {0:D}", offset);
		}

		/// <summary>
		/// Any confirmation service from crInner through records answers this message.
		/// </summary>
		public override bool Accepts(Packet rx) {
			return rx.service >= SERVICE.crInner && rx.service <= SERVICE.records;
		}
	}
	public class ReportReply : Payload.Tx {
		public ReportFlags flags;
		public uint devid;
		public uint offset;
		public System.DateTime now;
		public override SERVICE SERVICE { get { return SERVICE.records; } }
		public ReportReply() {}
		public ReportReply(ReportFlags flags, uint devid, uint offset) { this.flags = flags; this.devid = devid; this.offset = offset; }
		/// <summary>
		/// Layout: flags byte, devid, offset and time, matching Parse offsets 0, 1, 5 and 9. Each
		/// Build overwrites now with the current UTC time.
		/// </summary>
		public override void Build(Stream s) { s.b((byte)flags).bigu(this.devid).bigu(this.offset).bigu(Packet.ConvertP2Time(now = System.DateTime.UtcNow)); }
		public override void  Parse(byte[] data) {
			flags  = (ReportFlags)ARR.getb(data, 0);
			devid  = ARR.bigu(data, 1);
			offset = ARR.bigu(data, 5);
			now = Packet.ConvertP2Time(ARR.bigu(data, 9));
		}
		public override string ToString() {
			return STR.Invariant("offset: {0:D}, devid: {1:D}, flags: {2}", offset, devid, FireEnum.Invariant(flags));
		}
	}
	public class ReportBulk : Payload.Rx {
		public bool         first;
		public bool         last;
		public bool         trunc;
		public ReportFlags  flags;
		public byte         countByte;
		public uint         offset;
		public uint         size;
		public Record[]     recs;
		public SERVICE      service = SERVICE.orInner;
		public override SERVICE SERVICE {
			get {
				var res = this.service;
				// Records answers keep their markers in the flags header, so only other services
				// get first and last folded back in as service bits.
				if (this.service != SERVICE.records) {
					if (this.first) res |= SERVICE.first;
					if (this.last)  res |= SERVICE.last;
				}
				return res;
			}
		}

		public override void Parse(byte[] data) {
			int offs = 0;
			// When a received packet is attached, its service decides the layout. First and last
			// come from service bits, and confirmed answers also mirror them into flags.
			if (pkt != null) {
				service = pkt.service;
				if (service != SERVICE.records) {
					this.first = (service & SERVICE.first) != 0;
					this.last  = (service & SERVICE.last)  != 0;
					if (this.Confirmed) {
						if (this.first) flags |= ReportFlags.Begin;
						if (this.last) flags |= ReportFlags.End;
					}
				}
			}
			int count = -1;
			// The records layout adds a 2-byte header of flags and declared count, so the offset
			// is read from byte 2 instead of 0.
			if (service == SERVICE.records) {
				flags  = (ReportFlags)ARR.getb(data, offs);
				count = ARR.getb(data, 1);
				offs = 2;
				if ((flags & ReportFlags.Begin) != 0)
					this.first = true;
				if ((flags & ReportFlags.End) != 0)
					this.last = true;
			}
			this.offset = ARR.bigu(data, offs);
			offs += 4;
			this.size = 0;
			var ofsz = data.Length;
			int n = ofsz - offs;
			// Four or fewer bytes after the offset, or a leading zero byte, mean there are no
			// records.
			if (n <= 4 || data[offs] == 0) {
				recs = Record.EmptyArray;
				return;
			}
			var rlist = new System.Collections.Generic.List<Record>();
			// Records are parsed back to back until ParseRecord returns null. Each record gets an
			// absolute offset: offset 1000 with records of 10 and 12 bytes gives 1000 and 1010,
			// and size ends at 22.
			for (;;) {
				var rec = Record.ParseRecord(data, offs, ofsz - offs);
				if (null == rec) break;
				rec.offset = offset + this.size;
				rlist.Add(rec);
				offs += rec.data.Length;
				this.size += (uint)rec.data.Length;
			}
			this.recs = rlist.ToArray();
			// Keeps the declared count, or the parsed count when none is declared, capped at 255.
			countByte = (byte)Math.Min(count >= 0 ? count : recs.Length, 255);
			// A nonzero byte left after parsing stops means data remained that did not parse as a
			// record.
			if (offs < data.Length && data[offs] != 0)
				trunc = true;
		}
		public override void Build(Stream s) {
			s.bigu(this.offset);
			foreach (var rec in recs) s.Write(rec.data, 0, rec.data.Length);
		}
		public override string ToString() {
		// body check
			if (recs == null || recs.Length == 0)
				return STR.Invariant("offset: {0:D} size: {1:D} count: 0", this.offset, this.size);
		// body print
			var hs = this.service == SERVICE.records ? 6 : 4;
			var bs = this.Packet.data.Length - hs;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			STR.add(sb, "offset: {0:D} size: {1:D}", offset, size);
			// bs is the body length after the header. With trunc, the text shows bs, the unparsed
			// remainder and that remainder in hex.
			if (trunc) STR.add(sb, " ({0:D}~{1:D}:{2})", bs, bs - size, this.PayData.hex(hs + (int)size));
			STR.add(STR.ln(sb), "next:   {0:D} count: {1:0}", offset + size, recs.Length);
			// Reports a mismatch between the declared and parsed counts, except when the byte is
			// saturated at 255 and at least 255 records were parsed.
			if (countByte != recs.Length && (countByte != 255 || recs.Length < 255))
				STR.add(sb, " (declared: {0}!)", countByte);
			STR.add(STR.ln(sb), "recs:   {0:d.M. HH:mm} .. {1:d.M. HH:mm}", recs[0].time, recs[recs.Length - 1].time);
			return sb.ToString();
		}

		#region ReportArray
		public uint   DeviceId { get { return null != Packet ? Packet.devid : 0; } }
		public bool   Online   { get { return this.service >= SERVICE.orInner && this.service <= SERVICE.orOne; } }
		public bool   Confirmed{ get { return this.service >= SERVICE.crInner && this.service <= SERVICE.records; } }
		public bool   Hybrid   { get { return this.service == SERVICE.records; } }
		public bool   HybridConfirm { get { return (flags & ReportFlags.Confirm) != 0; } }
		public bool   First    { get { return first; } }
		public bool   Last     { get { return last;  } }
		public bool   Trunc    { get { return trunc; } }
		public uint   Offset   { get { return offset; } }
		public uint   Bottom   { get { return offset; } }
		public uint   Top      { get { return offset + size; } }
		public uint   TopOffset{ get { return offset + size; } }
		public uint   Size     { get { return size;   } }
		public Record[] Records{ get { return recs;   } }
		#endregion

		public new class Old : Payload.Rx {
			public uint offset;
			public uint size;
			public byte flags;
			public byte[] part;
			public override SERVICE SERVICE { get { return SERVICE.llStart; } }
			public override void Parse(byte[] data) {
				offset = ARR.bigu  (data, 0);
				flags  = ARR.getb  (data, 4);
				byte s = ARR.getb  (data, 5);
				// A size byte of 255 means that all data after the 6-byte header is the part.
				size = (uint)(s < 255 ? s : Math.Max(0, data.Length - 6));
				part = (size == 0) ? TYPE.EmptyByteArray : new byte[size];
				if (size > 0) ARR.CopyTo(data, 6, part, 0, part.Length);
			}
			public override string ToString() {
				return STR.Invariant("offset: {0:D} size: {1:D}", offset, size);
			}
		}
	}
}
