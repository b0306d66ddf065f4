using Solvario;

using System;
using System.IO;
using System.Collections.Generic;

namespace Level
{
public partial class RecordStoreBase
{
	public unsafe partial struct Info
	{
		/// <summary>
		/// Start of the unit's block that holds voff; offsets below the first block give its start.
		/// </summary>
		public static uint Nearest(Info* info, uint voff) { return info->voffs[Index(info, voff)]; }
		/// <summary>
		/// Index of the last block starting at or below voff, 0 when there is none.
		/// </summary>
		public static int Index(Info* info, uint voff) { int k = LastBlock(info); while (k > 0 && info->voffs[k] > voff) k--; return k; }
	}
}

/// <summary>
/// File layout: block 0 holds the header (main at 0, backup at Header.SECOND) and 255 unit slots;
/// every other 64 KiB block holds either 256 unit slots or the records of one unit (devid with
/// IDFLAG, next, voff, the 4 KiB index, then the records back to back from Block.DATA). Units are
/// chained from Header.unitAdr, free slots from freeUnits and free blocks from freeBlocks. The
/// block addresses of a unit (Info.addrs) are found again at load by reading the block heads.
/// </summary>
public abstract partial class RecordStore<Store,Unit>
{
	static readonly byte[] zeros = new byte[Block.SIZE];

	/// <summary>
	/// Offsets and sizes of the Info parts written for the UF flags USER .. TABLE (bit order).
	/// </summary>
	static readonly int[] parts = { Info.USER, 4, Info.EXTRA, 8, Info.FWSTA, 4, Info.IPADDR, 20, Info.PHONE, 16, Info.CIPKEY, 16,
		Info.PASS, 16, Info.UPSW, 16, Info.CONFIG, 4, Info.CONFIG+4, 4, Info.CONFIG+8, 4, Info.TABLE, 4+4*Info.MAXOFFS };

	/// <summary>
	/// Reads the header (a new file gets one), the units along the unit list and their blocks, and
	/// sets each unit's top where the records of its last block end.
	/// </summary>
	protected unsafe void Load(byte[] buf) {
		UpdateDiskSize();
		lock (units) units.Clear();
		first = last = default(Unit);
		if (diskSize == 0) InitHeader();
		else {
			Read(0, buf, 0, Header.SIZE);
			fixed (byte* p = buf) hdr = *(Header*)p;
			if (!hdr.IsMain()) {
				Read(Header.SECOND, buf, 0, Header.SIZE);
				fixed (byte* p = buf) hdr = *(Header*)p;
				if (!hdr.IsBackup()) throw new IOException("Not a record store: " + path);
			}
		}
		// block heads: devid -> (voff, block)
		var owned = new Dictionary<uint, List<KeyValuePair<uint,uint>>>();
		for (uint b = 1; Block.Absolute(b) < diskSize; b++) {
			Read(Block.Absolute(b), buf, 0, Block.DATA);
			fixed (byte* p = buf) {
				Block* bh = (Block*)p;
				if ((bh->devid & Block.IDFLAG) == 0) continue;
				List<KeyValuePair<uint,uint>> l;
				if (!owned.TryGetValue(bh->devid & Block.IDMASK, out l)) owned[bh->devid & Block.IDMASK] = l = new List<KeyValuePair<uint,uint>>();
				l.Add(new KeyValuePair<uint,uint>(bh->voff, b));
			}
		}
		var tmp = new byte[Block.SIZE];
		for (uint a = hdr.unitAdr; a != 0; ) {
			Read(Info.Absolute(a), buf, 0, Info.SIZE);
			Unit u;
			fixed (byte* p = buf) {
				Info* inf = (Info*)p;
				List<KeyValuePair<uint,uint>> l;
				owned.TryGetValue(inf->devid, out l);
				int n = (int)Math.Min(inf->nblocks, (uint)Info.MAXOFFS);
				for (int k = 0; k < n; k++) {
					inf->addrs[k] = Info.BADFLAG;
					if (l != null) foreach (var e in l) if (e.Key == inf->voffs[k]) inf->addrs[k] = e.Value;
				}
				u = Create(a, inf);
				a = inf->next;
			}
			lock (units) units[u.DeviceId] = u;
			Append(u);
			u.topoff = u.minoff = u.topdisk = TopOf(u, tmp);
		}
	}

	/// <summary>
	/// A new file: block 0 with both headers and the free unit slots 1..255 chained.
	/// </summary>
	unsafe void InitHeader() {
		hdr = new Header { version = 1, granularity = Info.SIZE, blockSize = Block.SIZE, freeUnits = 1 };
		var b0 = new byte[Block.SIZE];
		for (uint k = 1; k < 255; k++) ARR.setu(b0, (int)Info.Absolute(k, Info.NEXT), k + 1);
		fixed (byte* p = b0) fixed (Header* h = &hdr) {
			*(Header*)p = *h;
			*(Header*)(p + Header.SECOND) = *h;
			for (int i = 0; i < 8; i++) { p[i] = Header.msig[i]; p[Header.SECOND + i] = Header.bsig[i]; }
			*h = *(Header*)p;
		}
		Write(0, b0, 0, b0.Length);
		disk.Flush();
	}

	/// <summary>
	/// Where the records of the unit's last block end (its first zero length byte).
	/// </summary>
	unsafe uint TopOf(Unit u, byte[] tmp) {
		fixed (Info* inf = &u.info) {
			if (inf->nblocks == 0) return inf->voffs[0];
			int k = Info.LastBlock(inf);
			uint voff = inf->voffs[k];
			if ((inf->addrs[k] & Info.BADFLAG) != 0) return voff;
			Read(Block.Absolute(inf->addrs[k]), tmp, 0, Block.SIZE);
			fixed (byte* p = tmp) u.lastBlock = *(Block*)p;
			int pos = Block.DATA;
			for (Record r; (r = Record.ParseRecord(tmp, pos, Block.SIZE - pos)) != null; ) pos += r.data.Length;
			return voff + (uint)(pos - Block.DATA);
		}
	}

	void Append(Unit u) {
		u.prev = last; u.next = default(Unit);
		if (last != null) last.next = u; else first = u;
		last = u;
	}

	void Unlink(Unit u) {
		if (u.prev != null) u.prev.next = u.next; else if (first == u) first = u.next;
		if (u.next != null) u.next.prev = u.prev; else if (last == u) last = u.prev;
		u.next = u.prev = default(Unit);
	}

	/// <summary>
	/// The manager: loads the store when started asynchronously, then writes every queued unit
	/// and answers its pending reads until a null unit arrives.
	/// </summary>
	protected void _manager(object _buffer) {
		var buf = _buffer as byte[];
		if (loaded != null) {
			Load(buf);
			lock (loaded) {
				loaded.Set();
				if (loadedAction != null) loadedAction();
			}
		}
		var wl = new WriteList(buf);
		for (;;) {
			managerAlive = DateTime.UtcNow;
			Unit unit = syncq.Pop();
			if (unit == null) break;
			lock (unit) Sync(unit, wl);
		}
		if (disk != null) disk.Flush();
	}

	unsafe void Sync(Unit unit, WriteList wl) {
		var ch = unit.changes;
		unit.changes = Data.UF.NONE;
		if (ch == Data.UF.DEL) {
			if (unit.addr != 0) FreeUnit(unit, wl);
			Unlink(unit);
			Flush(wl);
			Answer(unit);
			return;
		}
		if (ch == Data.UF.NEW) { NewUnit(unit, wl); ch = Data.UF.NONE; }
		if (unit.topdisk < unit.topoff && WriteRecords(unit, wl)) ch |= Data.UF.TABLE;
		if ((ch & Data.UF.TABLE) != 0) DropBelow(unit);
		for (int i = 0; i < 12; i++)
			if (((int)ch & (1 << i)) != 0) wl.WriteUnit(unit, parts[2*i], parts[2*i+1]);
		Flush(wl);
		// freed blocks join the free list once no table points at them
		foreach (var d in b2del) FreeBlock(d.bid);
		b2del.Clear();
		Flush(wl);
		// the cache keeps about cleanup bytes of what is on disk
		if (unit.topoff - unit.minoff > cleanup) unit.InternalCleanup(Math.Min(unit.topdisk, unit.topoff - cleanup));
		Answer(unit);
	}

	void Flush(WriteList wl) {
		byte[] tmp = null;
		foreach (var c in wl) {
			if (c.at < 0) for (int n = 0; n < c.sz; n += zeros.Length) Write(c.wr + n, zeros, 0, Math.Min(zeros.Length, c.sz - n));
			else if (c.at == 0 && c.rd != 0) {
				if (tmp == null || tmp.Length < c.sz) tmp = new byte[c.sz];
				Read(c.rd, tmp, 0, c.sz); Write(c.wr, tmp, 0, c.sz);
			}
			else Write(c.wr, wl.buf, c.at, c.sz);
		}
		wl.Clear();
		disk.Flush();
	}

	unsafe void WriteHeader(WriteList wl, int field) {
		uint v;
		fixed (Header* h = &hdr) v = *(uint*)((byte*)h + field);
		wl.WriteInt(field, v);
		wl.WriteInt(Header.SECOND + field, v);
	}

	/// <summary>A free unit slot, or a new block of 256 slots at the end of the file.</summary>
	uint AllocSlot(WriteList wl) {
		uint a = hdr.freeUnits;
		if (a != 0) {
			var b = new byte[4];
			Read(Info.Absolute(a, Info.NEXT), b, 0, 4);
			hdr.freeUnits = ARR.getu(b, 0);
		}
		else {
			uint blk = (uint)((diskSize + Block.SIZE - 1) >> Block.SHIFT);
			var b0 = new byte[Block.SIZE];
			a = blk << (Block.SHIFT - Info.SHIFT);
			for (uint k = 1; k < 255; k++) ARR.setu(b0, (int)Info.Absolute(k, Info.NEXT), a + k + 1);
			Write(Block.Absolute(blk), b0, 0, b0.Length);
			hdr.freeUnits = a + 1;
		}
		WriteHeader(wl, Header.FREEUNITS);
		return a;
	}

	/// <summary>A free block (zeroed), or a new one at the end of the file.</summary>
	uint AllocBlock(WriteList wl) {
		Flush(wl);
		uint b = hdr.freeBlocks;
		if (b != 0) {
			var h = new byte[4];
			Read(Block.Absolute(b, Block.NEXT), h, 0, 4);
			hdr.freeBlocks = ARR.getu(h, 0);
			WriteHeader(wl, Header.FREEBLOCKS);
		}
		else b = (uint)((diskSize + Block.SIZE - 1) >> Block.SHIFT);
		if (b == 0) b = 1;
		wl.Zero(Block.Absolute(b), Block.SIZE);
		return b;
	}

	void FreeBlock(uint b) {
		var h = new byte[8];
		ARR.setu(h, 4, hdr.freeBlocks);
		Write(Block.Absolute(b), h, 0, 8);
		hdr.freeBlocks = b;
		var v = new byte[4];
		ARR.setu(v, 0, b);
		Write(Header.FREEBLOCKS, v, 0, 4);
		Write(Header.SECOND + Header.FREEBLOCKS, v, 0, 4);
	}

	/// <summary>A new unit gets a slot, its whole Info and a place at the end of the unit list.</summary>
	unsafe void NewUnit(Unit unit, WriteList wl) {
		unit.addr = AllocSlot(wl);
		unit.info.next = 0;
		unit.info.prev = last != null ? last.addr : 0;
		wl.WriteUnit(unit, 0, Info.TABLE + 4 + 4*Info.MAXOFFS);
		if (last != null) { last.info.next = unit.addr; wl.WriteInt(Info.Absolute(last.addr, Info.NEXT), unit.addr); }
		else { hdr.unitAdr = unit.addr; WriteHeader(wl, Header.UNITLIST); }
		Append(unit);
	}

	/// <summary>A deleted unit leaves the unit list; its blocks and slot become free.</summary>
	unsafe void FreeUnit(Unit unit, WriteList wl) {
		uint a = unit.addr, next = unit.info.next, prev = unit.info.prev;
		if (prev != 0) { if (unit.prev != null) unit.prev.info.next = next; wl.WriteInt(Info.Absolute(prev, Info.NEXT), next); }
		else { hdr.unitAdr = next; WriteHeader(wl, Header.UNITLIST); }
		if (next != 0) { if (unit.next != null) unit.next.info.prev = prev; wl.WriteInt(Info.Absolute(next, Info.PREV), prev); }
		fixed (Info* inf = &unit.info) {
			int n = (int)Math.Min(inf->nblocks, (uint)Info.MAXOFFS);
			for (int k = 0; k < n; k++) if ((inf->addrs[k] & Info.BADFLAG) == 0) b2del.Add(new BlockToDelete { bid = inf->addrs[k], uid = a });
		}
		wl.WriteInt(Info.Absolute(a), 0);
		wl.WriteInt(Info.Absolute(a, Info.NEXT), hdr.freeUnits);
		hdr.freeUnits = a;
		WriteHeader(wl, Header.FREEUNITS);
		Flush(wl);
		foreach (var d in b2del) FreeBlock(d.bid);
		b2del.Clear();
		unit.addr = 0;
	}

	/// <summary>
	/// Writes the cached records from topdisk on. A record that does not fit the last block opens
	/// a new one; past maxblks blocks the oldest goes. Returns whether the block table changed.
	/// </summary>
	unsafe bool WriteRecords(Unit unit, WriteList wl) {
		bool table = false;
		var items = unit.InternalArray;
		int size = unit.InternalCount;
		fixed (Info* inf = &unit.info) {
			for (int i = Record.FindByOffset(items, 0, size, unit.topdisk); i < size; i++) {
				Record r = items[i];
				if (r.offset < unit.topdisk) continue;
				uint sz = r.Size;
				int k = Info.LastBlock(inf);
				if (inf->nblocks == 0 || r.offset + sz - inf->voffs[k] > Block.MAXDATA || (inf->addrs[k] & Info.BADFLAG) != 0) {
					NewBlock(unit, inf, r.offset, wl);
					table = true;
					k = Info.LastBlock(inf);
				}
				uint b = inf->addrs[k];
				int rel = (int)(r.offset - inf->voffs[k]);
				wl.Prepare(r.data);
				wl.ScheduleBlock(b, Block.DATA + rel, r.data.Length);
				// the 4 KiB index: the record holding each slot start
				fixed (uint* io = unit.lastBlock.ioff)
					for (int s = Math.Max(1, (rel + 4095) >> Block.OFFSH); s <= 15 && (s << Block.OFFSH) < rel + (int)sz; s++) {
						io[s-1] = r.offset;
						wl.WriteInt(Block.Absolute(b, Block.IOFF + 4*(s-1)), r.offset);
					}
				unit.topdisk = r.offset + sz;
			}
		}
		return table;
	}

	unsafe void NewBlock(Unit unit, Info* inf, uint voff, WriteList wl) {
		uint b = AllocBlock(wl);
		int n = (int)Math.Min(inf->nblocks, (uint)Info.MAXOFFS);
		if (n > 0 && (inf->addrs[n-1] & Info.BADFLAG) == 0) wl.WriteInt(Block.Absolute(inf->addrs[n-1], Block.NEXT), b);
		if (n >= Math.Min(maxblks, (uint)Info.MAXOFFS)) {
			if ((inf->addrs[0] & Info.BADFLAG) == 0) b2del.Add(new BlockToDelete { bid = inf->addrs[0], uid = unit.addr });
			for (int k = 1; k < n; k++) { inf->addrs[k-1] = inf->addrs[k]; inf->voffs[k-1] = inf->voffs[k]; }
			n--;
			unit.mindisk = n > 0 ? inf->voffs[0] : voff;
			if (unit.minoff < unit.mindisk) unit.InternalCleanup(unit.mindisk);
		}
		inf->addrs[n] = b; inf->voffs[n] = voff; inf->nblocks = (uint)(n + 1);
		if (n == 0) unit.mindisk = voff;
		unit.lastBlock = new Block { devid = unit.DeviceId | Block.IDFLAG, voff = voff };
		wl.WriteInt(Block.Absolute(b), unit.lastBlock.devid);
		wl.WriteInt(Block.Absolute(b, Block.VOFF), voff);
	}

	/// <summary>Blocks that end at or below mindisk (after a clear) are freed.</summary>
	unsafe void DropBelow(Unit unit) {
		fixed (Info* inf = &unit.info) {
			int n = (int)Math.Min(inf->nblocks, (uint)Info.MAXOFFS), d = 0;
			while (d < n && (d + 1 < n ? inf->voffs[d+1] : unit.topdisk) <= unit.mindisk) {
				if ((inf->addrs[d] & Info.BADFLAG) == 0) b2del.Add(new BlockToDelete { bid = inf->addrs[d], uid = unit.addr });
				d++;
			}
			if (d == 0) return;
			for (int k = d; k < n; k++) { inf->addrs[k-d] = inf->addrs[k]; inf->voffs[k-d] = inf->voffs[k]; }
			inf->nblocks = (uint)(n - d);
			if (n == d) inf->voffs[0] = unit.mindisk;
		}
	}

	/// <summary>Pending reads get their records from disk below the cache and from the cache.</summary>
	void Answer(Unit unit) {
		var reqs = unit.reqs;
		if (reqs == null || reqs.Count == 0) return;
		foreach (var req in reqs.ToArray()) {
			var list = new List<Record>();
			uint from = Math.Max(req.From, unit.mindisk), to = Math.Min(req.To, unit.topoff);
			if (unit.addr != 0 && from < Math.Min(to, unit.minoff)) ReadRange(unit, from, Math.Min(to, unit.minoff), list);
			if (to > unit.minoff && unit.minoff != unit.topoff) {
				uint f = Math.Max(from, unit.minoff), t = to;
				var c = unit.InternalGet(ref f, ref t);
				if (c != null) list.AddRange(c);
			}
			req.Data = list.ToArray();
			req.Signal();
		}
		reqs.Clear();
	}

	unsafe void ReadRange(Unit unit, uint a, uint b, List<Record> list) {
		var tmp = new byte[Block.SIZE];
		fixed (Info* inf = &unit.info) {
			int n = (int)Math.Min(inf->nblocks, (uint)Info.MAXOFFS);
			for (int k = Info.Index(inf, a); k < n; k++) {
				uint voff = inf->voffs[k], end = k + 1 < n ? inf->voffs[k+1] : unit.topdisk;
				if (voff >= b) break;
				if (end <= a || (inf->addrs[k] & Info.BADFLAG) != 0) continue;
				int len = Block.DATA + (int)(end - voff);
				Read(Block.Absolute(inf->addrs[k]), tmp, 0, len);
				uint at = Math.Max(a, voff), start;
				fixed (byte* p = tmp) start = ((Block*)p)->Nearest(at);
				if (start < voff || start > at) start = voff;
				for (int pos = Block.DATA + (int)(start - voff); ; ) {
					var r = Record.ParseRecord(tmp, pos, len - pos);
					if (r == null) break;
					r.offset = voff + (uint)(pos - Block.DATA);
					if (r.offset >= b) break;
					if (r.EndOff > a) list.Add(r);
					pos += r.data.Length;
				}
			}
		}
	}

	public abstract partial class Data
	{
		/// <summary>
		/// Empties the cache; with disk the records on disk go too (the manager frees their blocks),
		/// and new records continue from the top offset.
		/// </summary>
		protected internal virtual void InternalClear(bool disk) {
			ClearCore();
			minoff = topoff;
			if (disk) topdisk = mindisk = topoff;
		}
	}
}
}
