/*
 * Parses a configuration image (signature, version word, then a length-prefixed basic section and
 * a length-prefixed extended section) into CfgFile, works out which unit type it targets, and
 * picks a matching variant from a linked chain of alternatives. Uploading an image is a chain of
 * transfer payloads: CfgOpen, then 256-byte CfgWrite chunks of the basic section, then
 * CfgWriteExtended chunks of the extended section, then CfgClose. Each step builds the next
 * through CreateNext. Extended-section offsets travel on the wire shifted up by 0x100, and parsed
 * read replies undo that shift. The other payload classes encode or decode single service
 * messages: object get/set, Dallas keys, analog inputs, clock setting and time state.
 */
using System.IO;
using Solvario;

namespace Level {
	/// <summary>
	/// Holds one parsed configuration image; alt links further images, so one file can act as the
	/// head of a list of variants.
	/// </summary>
	public class CfgFile {
		public const uint MAGIC = 0x47433037;
		public string verstr = "";
		public ushort ver;
		public byte[] basic;
		public byte[] extended;
		public CfgFile alt;

		public byte[] Basic {
			get { return basic; }
		}

		public uint BasicSize {
			get { return basic != null ? (uint)basic.Length : 0; }
		}

		public byte[] Extended {
			get { return extended; }
		}

		public uint ExtSize {
			get { return extended != null ? (uint)extended.Length : 0; }
		}

		public string Version {
			get { return verstr; }
		}

		/// <summary>
		/// Reads the unit type from the basic section. A section of 363 bytes or less gives GC73. A
		/// section of at least 924 bytes with a non-zero byte 910 returns that byte as the type.
		/// Otherwise byte 354 decides: 0 gives GC76, and 3 gives DAC55 when byte 334 is 4, else
		/// GC55. Any other value falls back to GC73. Example: a 400-byte section with basic[354]=3
		/// and basic[334]=4 yields DAC55.
		/// </summary>
		public UT UnitType {
			get {
				if (basic == null || basic.Length <= 363)
					return UT.GC73;
				if (basic.Length >= 924 && basic[910] != 0)
					return (UT)basic[910];

				switch (basic[354]) {
				case 0:
					return UT.GC76;
				case 3:
					if (basic[334]==4) {
						return UT.DAC55;
					}
					else {
						return UT.GC55;
					}
				}
				return UT.GC73;
			}
		}

		public bool AcceptedBy(Versions ver) {
			return ver != null && ver.CompatibleWith(UnitType);
		}

		/// <summary>
		/// An extended section of up to 0x4000 bytes is always accepted; up to 0x8000 bytes needs
		/// ptid.bigMem. ver is only dereferenced when ExtSize exceeds 0x4000.
		/// </summary>
		public bool AcceptedSize(Versions ver) {
			return ExtSize <= 0x4000 || ExtSize <= 0x8000 && ver.ptid.bigMem;
		}

		public CfgFile() { }
		public CfgFile(string path) { Load(path); }
		public CfgFile(Stream s, bool close=true) { Load(s, close); }
		public CfgFile(byte[] raw) { Load(raw); }

		/// <summary>
		/// On any failure the version and both sections are cleared before the exception is
		/// rethrown, so a failed load never leaves half-parsed data behind.
		/// </summary>
		public void Load(string path) {
			try {
				using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read)) {
					Load(fs);
				}
			}
			catch {
				ver = 0;
				basic = null;
				extended = null;
				throw;
			}
		}

		public void Load(Stream s, bool close = true) {
			try {
				// Images larger than 0x20000 bytes are rejected before any buffer is allocated.
				if (s.Length > 0x20000)
					throw new System.Exception("File too big");

				byte[] raw = new byte[s.Length];
				ARR.ReadAll(s, raw, 0, raw.Length);
				if (close) {
					s.Close();
					// Cleared so the catch block won't close the stream a second time if parsing
					// of raw fails.
					close = false;
				}
				Load(raw);
			}
			catch {
				ver = 0;
				basic = null;
				extended = null;
				if (close) {
					s.Close();
				}
				throw;
			}
		}

		/// <summary>
		/// Layout: a big-endian signature at 0, a version word at 8, the basic size as a uint at
		/// 10, basic bytes from 14, the extended size as a uint right after them, then the extended
		/// bytes. Each size check leaves room for the header and the other size field.
		/// </summary>
		public void Load(byte[] raw) {
			try {
				if (ARR.bigu(raw, 0) != MAGIC)
					throw new System.Exception("Bad signature");

				ver = ARR.getw(raw, 8);
				uint sbas = ARR.getu(raw, 10);
				if (sbas > raw.Length - 18)
					throw new System.Exception("Basic cfg too big");

				basic = new byte[sbas];
				System.Array.Copy(raw, 14, basic, 0, sbas);

				uint sext = ARR.getu(raw, 14 + (int)sbas);
				if (sext > raw.Length - 18 - sbas)
					throw new System.Exception("Extended cfg too big");

				extended = new byte[sext];
				System.Array.Copy(raw, 18 + sbas, extended, 0, sext);

				// The first two words of the extended section are pointers in the device's
				// extended address space, which starts at 0x100. Subtracting 0x100 turns them into
				// indexes into extended. When o is positive, the word at s points to a record
				// whose string starts 2 bytes in.
				int o = ARR.getw(extended, 0), s = ARR.getw(extended, 2) - 0x100;
				verstr = "";

				if (o > 0) {
					int v = ARR.getw(extended, s) - 0x100 + 2;
					verstr = ARR.str(extended, v);
				}
			}
			catch {
				ver = 0;
				basic = null;
				extended = null;
				throw;
			}
		}

		public CfgOpen CreateOpen() {
			return new CfgOpen(this);
		}

		public CfgFile Alternative {
			get{ return alt; }
		}

		/// <summary>
		/// Inserts next directly after this node, so the alternatives added most recently come
		/// first after the head.
		/// </summary>
		public void AddAlt(CfgFile next) {
			next.alt = alt;
			alt = next;
		}

		/// <summary>
		/// Walks this node and every alternative, keeping the last entry that fits the product's
		/// type. GC76 and VT100 entries fit only an exact type match, and GC55/DAC55 entries fit
		/// either of those two types; both overwrite any earlier choice. A GC73 entry is a
		/// fallback: it is taken only when the target isn't GC55 or GC76 and nothing has been
		/// chosen yet, unless the target type is 0, in which case every GC73 entry overwrites.
		/// Example: chain [GC73, GC55] with target VT100 returns the GC73 entry. The local alt
		/// shadows the field that the loop follows.
		/// </summary>
		public CfgFile GetAlt(Versions.ProductId ptid) {
			CfgFile alt = null;
			UT dst = ptid.GetTypeById();

			for (CfgFile src = this; src != null; src = src.alt) {
				switch (src.UnitType) {
				case UT.GC73:
					if (dst == UT.GC55 || dst == UT.GC76 || (alt != null && dst != 0))
						break;
					alt = src;
					break;
				case UT.GC76:
				case UT.VT100:
					if (dst != src.UnitType)
						break;
					alt = src;
					break;
				case UT.DAC55:
				case UT.GC55:
					if (dst == UT.GC55 || dst == UT.DAC55)
						alt = src;
					break;
				}
			}
			return alt;
		}
	}

	/// <summary>
	/// Common base for the steps of a configuration upload; extended tells whether a step addresses
	/// the extended section.
	/// </summary>
	public abstract class CfgTx : BulkTx<CfgFile, CfgTx> {
		protected bool extended;
		public bool IsExtended {
			get { return extended; }
		}

		/// <summary>
		/// Starts the transfer over the basic section; size counts both sections so progress covers
		/// the whole upload.
		/// </summary>
		protected override void SetFile(CfgFile value) {
			if ((file = value) != null) {
				size = value.BasicSize + value.ExtSize;
				offset = 0;
				length = 0;
				data = value.basic;
				doff = -1;
			}
		}

		/// <summary>
		/// Caps each chunk at 256 bytes or at what remains after RealOffset. Example: 600 bytes at
		/// offset 512 gives 88.
		/// </summary>
		protected override ushort GetLength() {
			int o = RealOffset;
			ushort l = (ushort)System.Math.Min(256u, (uint)(data.Length - o));
			if (length == 0 || length > l)
				length = l;
			return length;
		}
	}

	public class CfgOpen : CfgTx {
		public override SERVICE SERVICE { get { return SERVICE.openCFG; } }

		public CfgOpen() { }
		public CfgOpen(CfgFile file) { SetFile(file); }

		public override void Build(Stream s) { }
		public override string ToString() {
			return file != null ? STR.Invariant("total:  {0}", file.BasicSize + file.ExtSize) : "";
		}
		/// <summary>
		/// Opening is always followed by writing the basic section from offset 0.
		/// </summary>
		public override CfgTx CreateNext() {
			return new CfgWrite(file, 0);
		}
	}

	public class CfgWrite : CfgTx {
		public override SERVICE SERVICE { get { return SERVICE.setCFG; } }

		public CfgWrite() { }
		public CfgWrite(CfgFile file, uint offset) {
			SetFile(file);
			this.offset = offset;
		}

		public CfgWrite(byte[] data, int doff, uint off) {
			this.data = data;
			this.doff = doff;
			this.offset = off;
		}

		/// <summary>
		/// Wire format: a big-endian 16-bit offset, one length byte (0 stands for a full 256-byte
		/// chunk), then the chunk bytes.
		/// </summary>
		public override void Build(Stream s) {
			ARR.bigw(s, (ushort)offset);
			s.WriteByte(Length >= 256 ? (byte)0 : (byte)length);
			s.Write(data, RealOffset, length);
		}

		/// <summary>
		/// Advances by the chunk just sent; once the basic section is exhausted the upload moves on
		/// to the extended section. Example: 600 basic bytes are sent as chunks at 0, 256 and 512
		/// (88 bytes).
		/// </summary>
		public override CfgTx CreateNext() {
			return RealOffset + Length < data.Length
				? new CfgWrite(file, offset + length)
				: (CfgTx)new CfgWriteExtended(file, 0);
		}

		/// <summary>
		/// A reply with a non-zero confirmation code is accepted at once, so an error ends the
		/// wait. Otherwise the reply must echo this chunk's offset.
		/// </summary>
		public override bool Accepts(Packet rx) {
			if (rx.service != pkt.service) return false;
			if ((short)rx.ConfCode != 0) return true;
			var rd = rx.payload as CfgRead;
			return rd != null && rd.offset == offset;
		}

		public override string ToString() {
			return STR.Invariant("offset: {0:X6} size {1}", offset, Length);
		}
	}

	public class CfgWriteExtended : CfgWrite {
		public override SERVICE SERVICE { get { return SERVICE.setExCFG; } }

		public CfgWriteExtended() { extended = true; }
		public CfgWriteExtended(CfgFile file, uint offset) {
			extended = true;
			SetFile(file);
			this.offset = offset;
		}

		public CfgWriteExtended(byte[] data, int doff, uint off) {
			extended = true;
			this.data = data;
			this.doff = doff;
			this.offset = off;
		}

		/// <summary>
		/// Same as the base version, but the chunks come from the extended section.
		/// </summary>
		protected override void SetFile(CfgFile value) {
			if ((file = value) != null) {
				size = value.BasicSize + value.ExtSize;
				offset = 0;
				length = 0;
				data = value.extended;
				doff = -1;
			}
		}

		public override void Build(Stream s) {
			// Offsets in the extended section are sent with 0x100 added, matching the pointers
			// stored inside it.
			ARR.bigw(s, (ushort)(offset + 0x100));
			s.WriteByte(Length >= 256 ? (byte)0 : (byte)length);
			s.Write(data, RealOffset, length);
		}

		/// <summary>
		/// After the last extended chunk, the upload is closed.
		/// </summary>
		public override CfgTx CreateNext() {
			return RealOffset + Length < data.Length
				? new CfgWriteExtended(file, offset + length)
				: (CfgTx)new CfgClose(file);
		}
	}

	/// <summary>
	/// Request and reply for reading configuration bytes; the parser also handles replies to
	/// extended writes.
	/// </summary>
	public class CfgRead : Payload {
		public uint offset;
		public ushort length;
		public byte[] data;

		public override SERVICE SERVICE { get { return SERVICE.getCFG; } }

		public override void Build(Stream s) {
			ARR.bigw(s, (ushort)(Service == SERVICE.getExCFG ? offset + 0x100 : offset));
			ARR.b(s, length >= 256 ? (ushort)0 : length);
		}

		/// <summary>
		/// A length byte of 0 means the rest of the payload after the 3-byte header, e.g. 256 data
		/// bytes in a 259-byte payload.
		/// </summary>
		public override void Parse(byte[] data) {
			offset = ARR.bigw(data, 0);
			if (Service == SERVICE.setExCFG || Service == SERVICE.getExCFG) {
				offset -= 0x100;
			}
			length = data[2];
			if (length == 0) length = (ushort)(data.Length - 3);
			this.data = new byte[length];
			System.Array.Copy(data, 3, this.data, 0, this.data.Length);
		}

		/// <summary>
		/// Unlike CfgWrite, an error reply is never accepted here; only a success reply echoing the
		/// same offset is.
		/// </summary>
		public override bool Accepts(Packet rx) {
			if (rx.service != Service || (short)rx.conf != 0) return false;
			var rd = rx.payload as CfgRead;
			return rd != null && rd.offset == offset;
		}

		public override string ToString() {
			return STR.Invariant("offset: {0:X6} size {1}", offset, length);
		}
	}

	public class CfgReadEx : CfgRead {
		public override SERVICE SERVICE { get { return SERVICE.getExCFG; } }
	}

	public class CfgClose : CfgTx {
		public bool asnew;

		public override SERVICE SERVICE { get { return SERVICE.closeCFG; } }

		public CfgClose() { }
		public CfgClose(CfgFile file) { SetFile(file); }

		/// <summary>
		/// The payload is empty unless asnew is set, in which case it is the single byte 0xAA.
		/// </summary>
		public override void Build(Stream s) {
			if (asnew)
				ARR.b(s, 0xAA);
		}

		/// <summary>
		/// Closing ends the transfer chain.
		/// </summary>
		public override CfgTx CreateNext() { return null; }
	}

	public class GetObject : Payload {
		public byte id, at, sz;
		public string name;
		public byte[] data;

		public override SERVICE SERVICE { get { return SERVICE.getObj; } }

		public GetObject() { }
		/// <summary>
		/// The three constructors differ only in argument order; each truncates the numbers to
		/// bytes.
		/// </summary>
		public GetObject(int id, int at, int sz, string name) {
			this.id = (byte)id;
			this.at = (byte)at;
			this.sz = (byte)sz;
			this.name = name;
		}

		public GetObject(int id, string name, int at, int sz) {
			this.id = (byte)id;
			this.at = (byte)at;
			this.sz = (byte)sz;
			this.name = name;
		}

		public GetObject(string name, int id, int at, int sz) {
			this.id = (byte)id;
			this.at = (byte)at;
			this.sz = (byte)sz;
			this.name = name;
		}

		/// <summary>
		/// Request layout: id byte, name in a 9-byte field, then at and sz bytes.
		/// </summary>
		public override void Build(Stream s) {
			ARR.b(ARR.b(ARR.str(ARR.b(s, id), name, 9), at), sz);
		}

		/// <summary>
		/// Reply layout: id at 0, name of up to 8 characters from 1, at at 10, sz at 11, then sz
		/// data bytes from 12.
		/// </summary>
		public override void Parse(byte[] data) {
			id = ARR.getb(data, 0);
			name = ARR.str(data, 1, 8);
			at = ARR.getb(data, 10);
			sz = ARR.getb(data, 11);
			ARR.copy(data, 12, this.data = new byte[sz], 0, sz);
		}

		/// <summary>
		/// The reply must echo all four request fields and carry a zero confirmation code.
		/// </summary>
		public override bool Accepts(Packet rx) {
			if (rx.service != Service || (short)rx.conf != 0) return false;
			var rd = rx.payload as GetObject;
			return rd != null && rd.id == id && rd.name == name && rd.at == at && rd.sz == sz;
		}

		public override string ToString() {
			return STR.Invariant("id: {0} name: {1} at: {2} sz: {3}", id, name, at, sz);
		}
	}

	public class SetObject : GetObject {
		public override SERVICE SERVICE { get { return SERVICE.setObj; } }

		public SetObject() {}
		public SetObject(int id, string name, int at, byte[] data) {
			this.id = (byte)id;
			this.at = (byte)at;
			this.name = name;
			sz = (byte)(this.data = data).Length;
		}

		public SetObject(string name, int id, int at, byte[] data) {
			this.id = (byte)id;
			this.at = (byte)at;
			this.name = name;
			sz =( byte)(this.data = data).Length;
		}
		/// <summary>
		/// sz is recomputed from data's length before being written, so it always matches the bytes
		/// that follow.
		/// </summary>
		public override void Build(Stream s) {
			ARR.Write(
				ARR.b(ARR.b(ARR.str(ARR.b(s, id), name, 9), at),
				sz = (byte)data.Length),
				data);
		}
	}

	public class DallasFound : Payload.Rx {
		public ulong address;
		public override void Parse(byte[] data) {
			address = ARR.get8u(data, 0);
		}

		public override string ToString() {
			return address.ToString("X16");
		}
	}

	/// <summary>
	/// Decodes back-to-back 4-byte big-endian floats; a trailing remainder shorter than 4 bytes is
	/// ignored, so 10 bytes give 2 values.
	/// </summary>
	public class AnalogValues : Payload.Rx {
		public float[] ains;
		public override void Parse(byte[] data) {
			var values = new System.Collections.Generic.List<float>();
			for (int o = 0; o + 4 <= data.Length; o += 4)
				values.Add(ARR.bigf(data, o));
			ains = values.ToArray();
		}

		public override string ToString() {
			var sb = new System.Text.StringBuilder();
			foreach (var a in ains)
				STR.add(sb, sb.Length > 0 ? " {0:G6}" : "{0:G6}", a);
			return sb.ToString();
		}
	}

	public class AnalogValues2 : AnalogValues {
		public string[] names;
		public uint[] flags;

		public const uint fAinZeroPad = 0x4000;
		public const uint fAinRightPad = 0x8000;

		/// <summary>
		/// Decodes 16-byte records: an 8-byte name, a flags uint at +8 and a float at +12. It stops
		/// at the first empty name or incomplete record, so the three arrays always have equal
		/// length.
		/// </summary>
		public override void Parse(byte[] data) {
			var values = new System.Collections.Generic.List<float>();
			var names = new System.Collections.Generic.List<string>();
			var flags = new System.Collections.Generic.List<uint>();
			const int itsz = 16;

			for (int o = 0; o + itsz <= data.Length; o += itsz) {
				var name = ARR.str(data, o, 8);
				if (name.Length == 0) break;

				names.Add(name);
				flags.Add(ARR.getu(data, o + 8));
				values.Add(ARR.getf(data, o + 12));
			}
			ains = values.ToArray();
			this.names = names.ToArray();
			this.flags = flags.ToArray();
		}

		/// <summary>
		/// Prints name=value pairs separated by ';', with the number of decimals taken from
		/// FireMath.b3 of each input's flags.
		/// </summary>
		public override string ToString() {
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < ains.Length; ++i) {
				STR.add(STR.add(sb, sb.Length > 0 ? ";{0}=" : "{0}=", names[i]),
					STR.ToInvariantString(ains[i], STR.Invariant("F{0:D}", FireMath.b3(flags[i]))));
			}
			return sb.ToString();
		}
	}

	public class DallasKeys : Payload.Rx {
		public struct Button {
			public ulong addr;
			public string name;
			public bool Equals(Button other) {
				return addr == other.addr && name == other.name;
			}
			public override string ToString() {
				return STR.Invariant("{0:X16}/{1}", addr, name);
			}
		}
		public Button curr, last, prev, conn;
		/// <summary>
		/// Reads up to four buttons in order (curr, last, prev, conn), each a zero-terminated name
		/// followed by an 8-byte address. Parsing stops as soon as the data runs out, and buttons
		/// not reached keep their previous values.
		/// </summary>
		public override void Parse(byte[] data) {
			curr.name = ARR.str(data);
			int off = curr.name.Length + 1;
			if (off >= data.Length)
				return;

			curr.addr = ARR.get8u(data, off);
			off += 8;
			if (off >= data.Length)
				return;

			last.name = ARR.str(data, off);
			off += last.name.Length + 1;
			if (off >= data.Length)
				return;

			last.addr = ARR.get8u(data, off);
			off += 8;
			if (off >= data.Length)
				return;

			prev.name = ARR.str(data, off);
			off += prev.name.Length + 1;
			if (off >= data.Length)
				return;

			prev.addr = ARR.get8u(data, off);
			off += 8;
			if (off >= data.Length)
				return;

			conn.name = ARR.str(data, off);
			off += conn.name.Length + 1;
			if (off >= data.Length)
				return;

			conn.addr = ARR.get8u(data, off);
		}

		public override string ToString() {
			return STR.Invariant("{0:X16}/{1}; {2:X16}/{3}; {4:X16}/{5}; {6:X16}/{7}",
				curr.addr, curr.name, last.addr, last.name, prev.addr, prev.name, conn.addr, conn.name);
		}
	}

	public class SyncTime : Payload.Tx {
		public System.DateTime time;
		public override SERVICE SERVICE { get { return SERVICE.setRTC; } }

		public SyncTime() { time = System.DateTime.UtcNow; }
		public SyncTime(System.DateTime time) { this.time = time; }
		/// <summary>
		/// Sends six bytes: day, month, year without its century, hour, minute, second.
		/// </summary>
		public override void Build(Stream s) {
			ARR.b(ARR.b(ARR.b(ARR.b(ARR.b(ARR.b(s, time.Day), time.Month), time.Year % 100), time.Hour), time.Minute), time.Second);
		}

		public override string ToString() {
			return time.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}

	public class TimeState : Payload.Rx {
		public System.DateTime rtc = System.DateTime.MinValue;
		public System.DateTime time = System.DateTime.MinValue;
		public System.DateTime local = System.DateTime.MinValue;

		public uint seconds, p2time, runsec, sync, centi, incat, delta;

		/// <summary>
		/// The RTC layout is day, month, year, hour, minute, second; the other layout puts hour,
		/// minute and second first. Years count from 2000, and a day or month of 0 is raised to 1.
		/// Any invalid combination returns Packet.Year2000 instead of throwing.
		/// </summary>
		public static System.DateTime ParseTime(byte[] data, int i, bool rtcFormat) {
			try {
				return rtcFormat
					? new System.DateTime(2000 + data[i + 2], System.Math.Max(1, (int)data[i + 1]), System.Math.Max(1, (int)data[i]), data[i + 3], data[i + 4], data[i + 5])
					: new System.DateTime(2000 + data[i + 5], System.Math.Max(1, (int)data[i + 4]), System.Math.Max(1, (int)data[i + 3]), data[i], data[i + 1], data[i + 2]);
			}
			catch { }
			return Packet.Year2000;
		}

		/// <summary>
		/// Each block is optional: 6 bytes give only the RTC, 14 add the seconds and p2time
		/// counters, and more than 14 add the device time and five counters. Local time is read
		/// only when more than 40 bytes arrive.
		/// </summary>
		public override void Parse(byte[] data) {
			rtc = ParseTime(data, 0, true);
			if (data.Length == 6) return;

			seconds = ARR.bigu(data, 6);
			p2time = ARR.bigu(data, 10);
			if (data.Length <= 14) return;

			time = ParseTime(data, 14, false);
			runsec = ARR.bigu(data, 20);
			sync = ARR.bigu(data, 24);
			centi = ARR.bigu(data, 28);
			incat = ARR.bigu(data, 32);
			delta = ARR.bigu(data, 36);
			if (data.Length <= 40) return;

			local = ParseTime(data, 40, false);
		}

		/// <summary>
		/// Lines for blocks that weren't received are left out, detected by their fields still
		/// holding MinValue.
		/// </summary>
		public override string ToString() {
			var sb = new System.Text.StringBuilder();
			STR.add(sb, "rtc:    {0:yyyy-MM-dd HH:mm:ss} seconds: {1} p2time: {2:X8}", rtc, seconds, p2time);
			if (time == System.DateTime.MinValue)
				return sb.ToString();

			STR.add(STR.ln(sb), "time:   {0:yyyy-MM-dd HH:mm:ss} runsec: {1} sync: {2} centi: {3}", time, runsec, sync, centi);
			if (local == System.DateTime.MinValue)
				return sb.ToString();

			STR.add(STR.ln(sb), "local:  {0:yyyy-MM-dd HH:mm:ss}", local);
			return sb.ToString();
		}
	}
}
