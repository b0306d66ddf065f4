/*
 * Keeps an append-only list of records for each device id in memory and hands changed units to a
 * background manager thread, which works against one backing stream. A caller's Add goes through
 * GetOrCreate and Data.Add. Put gives each record the next offset, and Update flags the change and
 * queues the unit on syncq once. Get returns records that are still cached. Otherwise it registers
 * a pending Records request on the unit and queues it the same way. Stop pushes a null unit to end
 * the manager and joins it, and only then clears the units and closes the stream.
 */
using Solvario;

using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Level
{
public abstract partial class RecordStore<Store,Unit> : RecordStoreBase, IDisposable
	where Store : RecordStore<Store,Unit>
	where Unit : RecordStore<Store,Unit>.Data
{
	/// <summary>
	/// On Unix this is a fixed path under /var. Elsewhere it is a LEVEL folder under the common
	/// application data directory.
	/// </summary>
	public static string DefaultPath =
		(Environment.OSVersion.Platform == PlatformID.Unix) ? "/var/level/record.store"
		: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LEVEL/record.store");

	/// <summary>
	/// Start(bool) opens this path. The constructors replace it only when they are given a non-null
	/// path.
	/// </summary>
	protected string path = DefaultPath;
	private uint minDevId = 7560000U;
	private uint maxDevId = 7999999U;
	protected DateTime managerAlive = DateTime.MinValue;

	/// <summary>
	/// Maps device id to unit. Every access in this class is made under lock(units).
	/// </summary>
	protected internal readonly Dictionary<uint,Unit> units = new Dictionary<uint, Unit>();
	/// <summary>
	/// Queue of units waiting for the manager thread. A default (null) entry is the stop signal
	/// pushed by Stop and by the finalizer path.
	/// </summary>
	protected internal readonly BlockingQueue<Unit> syncq = new BlockingQueue<Unit>();
	protected internal readonly FireList<BlockToDelete> b2del = new FireList<BlockToDelete>();
	protected uint maxblks = 16U;
	protected uint cleanup = 4096U;

	protected Stream disk;
	protected Header hdr;

	protected Thread mthread;

	/// <summary>
	/// Null after a synchronous start, so IsLoaded, WaitLoaded and the Loaded event treat loading
	/// as already finished. After an asynchronous start it is created unsignaled.
	/// </summary>
	protected ManualResetEvent loaded;
	protected Action loadedAction;

	protected long diskSize;

        protected internal Unit first;
        protected internal Unit last;

	protected abstract Unit Create(uint devid);
	protected abstract unsafe Unit Create(uint addr, Info* buf);

	public bool IsLoaded { get { return loaded == null || loaded.WaitOne(0); } }

	public void WaitLoaded() {
		if (loaded != null) loaded.WaitOne();
	}

	public bool WaitLoaded(int ms) {
		return loaded == null || loaded.WaitOne(ms);
	}

	/// <summary>
	/// A handler added after loading has finished is called at once. With a synchronous start that
	/// is always the case. Otherwise the add and the check of the event both happen under
	/// lock(loaded).
	/// </summary>
	public event Action Loaded {
		add {
			if (loaded == null) {
				loadedAction += value;
				value();
				return;
			}
			lock (loaded) {
				loadedAction += value;
				if (loaded.WaitOne(0)) value();
			}
		}
		remove {
			if (loaded == null) {
				loadedAction -= value;
				return;
			}
			lock (loaded) {
				loadedAction -= value;
			}
		}
	}

	protected RecordStore() {}

	public RecordStore(string path) : this(path, null, false) {}
	public RecordStore(string path, IDebugLog dlog) : this(path, dlog, false) {}
	/// <summary>
	/// Opens the file straight away through Start, so a path that cannot be opened makes the
	/// constructor throw.
	/// </summary>
	public RecordStore(string path, IDebugLog dlog, bool async) {
		DebugLog = dlog;
		if (path != null) this.path = path;
		Start(async);
	}

	protected void Start(bool async) {
		Print(0, "Starting Level Record Store {0} from {1}", async ? "asynchronously" : "synchronously", path);
		// OpenOrCreate creates an empty file if none exists. FileShare.Read lets other readers
		// open the file but not writers.
		FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
		if (async)
			StartAsync(stream);
		else
			Start(stream);
	}

	/// <summary>
	/// Stops any running manager first. It then loads on the calling thread and passes the same 16
	/// KiB buffer on for the manager thread to reuse.
	/// </summary>
	protected void Start(Stream disk) {
		if (mthread != null) Stop();
		this.disk = disk;
		loaded = null;
		var buf = new byte[16384];
		Load(buf);
		mthread = new Thread(Manager){ Name = "Record Store Manager" };
		mthread.Start(buf);
	}

	/// <summary>
	/// Unlike Start(Stream), it calls no Load here. IsLoaded stays false until the new event is
	/// set.
	/// </summary>
	protected void StartAsync(Stream disk) {
		if (mthread != null) Stop();
		this.disk = disk;
		loaded = new ManualResetEvent(false);
		var buf = new byte[16384];
		mthread = new Thread(Manager){ Name = "Record Store Manager" };
		mthread.Start(buf);
	}

	protected void UpdateDiskSize() {
		// Read and Write use this cached length, not the stream's, so it must be refreshed after
		// any change they do not make themselves.
		diskSize = disk.Length;
	}

	/// ret fully read?
	protected bool Read(long at, byte[] buf, int i, int n) {
		// Returns true only when all n bytes came from the stream, and every byte it could not
		// read is zeroed. Example: diskSize 1000, at 990, n 20 reads 10 bytes, zeroes the other 10
		// and returns false.
		if (at < 0 || at >= diskSize) {
			ARR.zero(buf, i, n);
			return false;
		}
		disk.Position = at;
		int rd = (int)Math.Min(n, diskSize-at);
		int x = disk.Read(buf, i, rd);
		if (x == n) return true;
		if (x < 0) x = 0;
		ARR.zero(buf, i+x, n-x);
		return false;
	}

	protected void Write(long at, byte[] buf, int i, int n) {
		disk.Position = at;
		disk.Write(buf, i, n);
		// Grows the cached size when a write runs past the known end.
		var after = at + n;
		if (after > diskSize)
			diskSize = after;
	}

//-----------------------------------------------------------------------

	protected void Stop() {
		var m = mthread;
		if (m == null) return;
		// mthread is cleared before the stop signal is pushed. Join makes the units, queue and
		// stream wait until the manager thread has ended before they are cleared and closed.
		mthread = null;
		syncq.Push(default(Unit));
		m.Join();
		first = default(Unit);
		last = default(Unit);
		units.Clear();
		syncq.Clear();
		disk.Close();
		disk = null;
	}

	protected void Manager(object _buffer) {
		// Any exception from the manager loop ends the thread after it is logged with kind -1.
		try { _manager(_buffer); } catch (Exception ex) {
			STR.GetLongMessage(ex);
			Print(-1, "Manager Exception: "+STR.GetLongMessage(ex));
		}
	}

	protected Unit GetOrCreate(uint devid, bool create=true) {
		Unit unit;
		// Lookup and creation share one lock, so concurrent calls for a new id get the same unit.
		// With create false, an unknown id gives null.
		lock (units) {
			units.TryGetValue(devid, out unit);
			if (unit == null && create) {
				unit = Create(devid);
				units[devid] = unit;
			}
		}
		return unit;
	}

	/// <summary>
	/// Takes the unit out of the map, then, holding the unit's lock, sets the negative DEL state
	/// and calls the Deleted hook. An unknown id returns null. The locks are taken in this order:
	/// units, then the unit.
	/// </summary>
	protected Unit Delete(uint devid) {
		Unit unit;
		lock (units) {
			if (units.TryGetValue(devid, out unit)) {
				units.Remove(unit.DeviceId);
				lock (unit) {
					unit.Update(RecordStore<Store,Unit>.Data.UF.DEL);
					unit.Deleted();
				}
				return unit;
			}
		}
		return null;
	}

	/// <summary>
	/// Each overload creates the unit on first use and then appends through the unit's own locked
	/// Add.
	/// </summary>
	protected void Add(uint devid, Record rec)
	{ GetOrCreate(devid).Add(rec); }

	protected void Add(uint devid, params Record[] recs)
	{ GetOrCreate(devid).Add(recs); }

	protected void Add(uint devid, uint user, Record rec)
	{ GetOrCreate(devid).Add(user, rec); }

	protected void Add(uint devid, uint user, params Record[] recs)
	{ GetOrCreate(devid).Add(user, recs); }

	protected void Add(uint devid, long extra, Record rec)
	{ GetOrCreate(devid).Add(extra, rec); }

	protected void Add(uint devid, long extra, params Record[] recs)
	{ GetOrCreate(devid).Add(extra, recs); }

	protected void Add(uint devid, uint user, long extra, Record rec)
	{ GetOrCreate(devid).Add(user, extra, rec); }

	protected void Add(uint devid, uint user, long extra, params Record[] recs)
	{ GetOrCreate(devid).Add(user, extra, recs); }

//-----------------------------------------------------------------------

	public IDebugLog DebugLog { get; set; }

	protected void Error(string fmt, params object[] args) {
		if (DebugLog != null) DebugLog.Print(this, -1, fmt, args);
	}

	protected void Print(int kind, string fmt, params object[] args) {
		if (DebugLog != null) DebugLog.Print(this, kind, fmt, args);
	}

	public void Dispose() {
		Dispose(true);
	}

	~RecordStore() { Dispose(false); }

	/// <summary>
	/// An explicit Dispose stops the manager and closes the stream. The finalizer only pushes the
	/// stop signal, because other managed objects may already have been finalized.
	/// </summary>
	protected virtual void Dispose(bool disposing) {
		if (disposing)
			Stop();
		else if (mthread != null)
			syncq.Push(default(Unit));
	}

//-----------------------------------------------------------------------

	public abstract partial class Data : Solvario.ListCore<Record>
	{
		protected internal Store store;

		protected internal Unit next;
		protected internal Unit prev;

		/// <summary>
		/// Shifted position of this unit's Info on disk. WriteUnit turns it into a file position
		/// with Info.Absolute.
		/// </summary>
		protected internal uint addr;
		protected internal Info info;

		protected internal Block lastBlock;

		/// <summary>
		/// mindisk and topdisk are bounds of the stored offsets. minoff to topoff is the range held
		/// in items, and topoff is the offset the next appended record will get.
		/// </summary>
		protected internal uint mindisk;
		protected internal uint topdisk;

		protected internal uint minoff;
		protected internal uint topoff;

		/// <summary>
		/// Read requests from Get that the cache could not answer. The list is created on first
		/// use.
		/// </summary>
		protected internal FireList<Records> reqs;
		/// <summary>
		/// NONE means the unit is not waiting on syncq. Negative values mean NEW or DEL.
		/// </summary>
		protected internal UF changes;

	//-------------

		public bool IsNew { get { return topoff == 0; } }
		/// <summary>
		/// True when no record offsets lie between the lowest stored offset and the top.
		/// </summary>
		public bool IsEmpty { get { return mindisk == topoff; } }

	//-------------

		protected Data() {}

		/// <summary>
		/// A new unit queues itself at once in the NEW state, so the manager sees it even before
		/// any record is added.
		/// </summary>
		protected Data(Store store, uint devid) {
			info.devid = devid;
			changes = UF.NEW;
			(this.store = store).syncq.Push((Unit)this);
		}

		/// <summary>
		/// Copies Info.SIZE bytes from the buffer. All four offsets start at the first stored
		/// offset, so the cache starts empty.
		/// </summary>
		protected unsafe Data(Store store, uint addr, Info* info) {
			this.store = store;
			this.addr = addr;
			fixed (Info* inf = &this.info) {
				ARR.copy(info, inf, Info.SIZE);
				topoff = minoff = topdisk = mindisk = inf->voffs[0];
			}
		}

	//-------------

		protected internal void Update(UF what) {
			// NEW and DEL replace whatever flags were set. Positive flags are added together with
			// PENDING, and only while the state is not negative. Example: NONE, then Update(USER),
			// gives USER|PENDING and queues the unit. A later Update(EXTRA) adds EXTRA without
			// queueing the unit again. The unit is pushed only when changes was NONE before the
			// call.
			bool first = (changes == UF.NONE);
			if (what < 0)
				changes = what;
			else if (changes >= 0)
				changes |= what | UF.PENDING;
			if (first)
				store.syncq.Push((Unit)this);
		}

		/// <summary>
		/// For the first record, numbering starts at the offset the caller preset on it. Example:
		/// the first record has offset 100 and size 20, so topoff becomes 120 and the next record
		/// gets 120.
		/// </summary>
		protected internal virtual void Put(Record rec) {
			if (IsNew) {
				topdisk = mindisk = topoff = minoff = rec.offset;
			}
			if (rec.data == null)
				rec.Build();
			rec.offset = topoff;
			AddCore(rec);
			topoff += rec.Size;
		}

		protected internal virtual void Put(params Record[] recs) {
			foreach (var r in recs) {
				Put(r);
			}
		}

		protected internal void Add(Record rec) {
			// Put and the flag update happen under the unit's lock. Even Update(NONE) sets PENDING
			// and queues an idle unit.
			lock (this) {
				Put(rec);
				Update(UF.NONE);
			}
		}

		protected internal void Add(params Record[] recs) {
			lock (this) {
				Put(recs);
				Update(UF.NONE);
			}
		}

		/// <summary>
		/// The user value goes into info, and the USER flag marks that field as changed.
		/// </summary>
		protected internal void Add(uint user, Record rec) {
			lock (this) {
				Put(rec);
				info.user = user;
				Update(UF.USER);
			}
		}

		protected internal void Add(uint user, params Record[] recs) {
			lock (this) {
				Put(recs);
				info.user = user;
				Update(UF.USER);
			}
		}

		protected internal void Add(long extra, Record rec) {
			lock (this) {
				Put(rec);
				info.extra = extra;
				Update(UF.EXTRA);
			}
		}

		protected internal void Add(long extra, params Record[] recs) {
			lock (this) {
				Put(recs);
				info.extra = extra;
				Update(UF.EXTRA);
			}
		}

		protected internal void Add(uint user, long extra, Record rec) {
			lock (this) {
				Put(rec);
				info.user = user;
				info.extra = extra;
				Update(UF.USER|UF.EXTRA);
			}
		}

		protected internal void Add(uint user, long extra, params Record[] recs) {
			lock (this) {
				Put(recs);
				info.user = user;
				info.extra = extra;
				Update(UF.USER|UF.EXTRA);
			}
		}

		public Records Get(uint from, uint to) { return Get(from, to, false); }

		public Records Get(uint from, uint to, bool cacheOnly) {
			// Returns null for an empty range or a unit with no records. The range is clamped in
			// place, so a pending request carries the clamped bounds. A cached result is complete
			// at once. Otherwise, unless cacheOnly is set, the returned request completes later
			// through its wait handle or its Completed event.
			if (from >= to) return null;
			lock (this) {
				if (mindisk == topoff) return null;
				var recs = InternalGet(ref from, ref to);
				if (recs != null)
					return new Records(recs);
				if (cacheOnly) return null;
				var req = new Records(from, to);
				if (reqs == null) reqs = new FireList<Records>();
				reqs.Add(req);
				Update(UF.NONE);
				return req;
			}
		}

		protected internal Record[] InternalGet(ref uint from, ref uint to) {
			// Clamps to mindisk through topoff, and answers from memory only when from is at or
			// above minoff and the cache is not empty. Example: minoff 500 and topoff 900 with a
			// request from 100 goes to disk. A request from 600 to 2000 is served from memory with
			// to cut to 900.
			if (from < mindisk) from = mindisk;
			if (to > topoff) to = topoff;
			if (from >= minoff && minoff != topoff) {
				int i = Record.FindByOffLo(items, 0, size, from);
				var recs = new Record[Record.FindByOffset(items, i, size-i, to)-i];
				ARR.CopyTo(items, i, recs, 0, recs.Length);
				return recs;
			}
			return null;
		}

		protected internal Record InternalGet(uint off) {
			int i = Record.FindByOffLo(items, 0, size, off);
			return items[i];
		}

		protected internal virtual void InternalCleanup(uint upto) {
			// Drops cached records below upto and does nothing when upto is at or below minoff. If
			// nothing is kept, minoff jumps to topoff. Otherwise it becomes the offset of the
			// first record kept.
			if (upto <= minoff) return;
			int i = Record.FindByOffLo(items, 0, size, upto);
			if (i == size) {
				minoff = topoff;
				size = 0;
			}
			else {
				minoff = items[i].offset;
				RemoveRangeCore(0, i);
			}
		}

		public virtual void Clear() {
			lock (this) {
				// Empties the list and then flags TABLE, so the emptied state is queued for the
				// manager.
				InternalClear(true);
				Update(UF.TABLE);
			}
		}

		/// <summary>
		/// Hook called by the store's Delete while it holds both the units lock and this unit's
		/// lock.
		/// </summary>
		protected internal virtual void Deleted() {}

	//-------------

		public uint DeviceId { get { return info.devid; } }
		public uint TopOffset { get { return topoff; } }
		public uint MinimalOffset { get { return mindisk; } }
		/// <summary>
		/// Covers offsets that are no longer cached as well, counted from mindisk.
		/// </summary>
		public uint TotalSize { get { return topoff - mindisk; } }

	//-------------

		[Flags]
		protected internal enum UF : short
		{
			/// <summary>
			/// Bits 0 to 11 mark groups of Info fields, bit 12 is PENDING and ALL covers bits 0 to
			/// 12. NEW and DEL are negative, so Update can tell them apart from flag sets with a
			/// single sign test.
			/// </summary>
			NONE = 0,
			USER = 1<<0, EXTRA = 1<<1, FWSTA = 1<<2, IPADDR = 1<<3,
			PHONE = 1<<4, CIPKEY = 1<<5, PASS = 1<<6, UPSW = 1<<7,
			CONFIG = 1<<8, DISP = 1<<9, CUSTOM = 1<<10, TABLE = 1<<11,
			PENDING = 1<<12, ALL = (1<<13)-1,
			NEW = -1, DEL = -2
		}

		// these two hacks are here to reach the private array and size in the base class
		// normally, these two sould be public, but they are kept internal and the strongly-typed derivative classes are proposed for public use

		internal Record[] InternalArray { get { return items; } }
		internal int InternalCount { get { return size; } }

		internal void InternalInsert(int at, Record[] recs, int i, int n)
		{ InsertRangeCore(at, recs, i, n); }
	}

	/// <summary>
	/// wr is the target file position. Copy stores rd with at 0, Zero stores at -1, and Schedule
	/// stores the offset of the staged bytes within buf.
	/// </summary>
	private struct WriteCommand {
		public long wr, rd; public int at, sz;
		public WriteCommand(long wr, long rd, int at, int sz) { this.wr = wr; this.rd = rd; this.at = at; this.sz = sz; }
	}

	/// <summary>
	/// Stages outgoing bytes in one growing buffer. at marks the end of the staged part, and each
	/// command refers to a slice of the buffer or to a copy or a zero fill.
	/// </summary>
	private class WriteList : ListCore<WriteCommand>, IEnumerable<WriteCommand>, System.Collections.IEnumerable {
		public byte[] buf;
		public int at;
		public WriteList(byte[] buf) {
			this.buf = (buf != null && buf.Length >= 16384) ? buf : new byte[16384];
		}
		/// <summary>
		/// Doubles the length until at+sz fits and keeps only the staged bytes. Example: length
		/// 16384, at 16000 and sz 1000 gives a new buffer of 32768.
		/// </summary>
		public void Ensure(int sz) {
			int len;
			if (at + sz <= buf.Length) return;
			len = buf.Length;
			do len <<= 1; while (at+sz > len);
			byte[] nb = new byte[len];
			ARR.copy(buf, 0, nb, 0, at);
			buf = nb;
		}
		/// <summary>
		/// Copies the bytes at at without moving it. The Schedule call that follows advances at by
		/// the same size.
		/// </summary>
		public unsafe void Prepare(void* src, int sz) {
			Ensure(sz);
			ARR.copy(src, buf, at, sz);
		}
		public void Prepare(byte[] src) {
			Ensure(src.Length);
			ARR.copy(src, 0, buf, at, src.Length);
		}
		public void Prepare(byte[] src, int at) {
			Ensure(at + src.Length);
			ARR.copy(src, 0, buf, this.at+at, src.Length);
		}
		public unsafe void Prepare(uint v) {
			Ensure(sizeof(uint));
			fixed (byte* b = buf) *(uint*)(b+at) = v;
		}
		public void Copy(long wr, long rd, int sz) { AddCore(new WriteCommand(wr, rd, 0, sz)); }
		public void Zero(long wr, int sz) { AddCore(new WriteCommand(wr, 0, -1, sz)); }
		public void Schedule(long wr, int sz) {
			AddCore(new WriteCommand(wr, 0, at, sz));
			at += sz;
		}
		public void WriteInt(long wr, uint v) {
			Prepare(v);
			Schedule(wr, sizeof(uint));
		}
		/// <summary>
		/// Target position is (addr&lt;&lt;8)+add. Example: addr 3 and add 12 give 780.
		/// </summary>
		public void ScheduleUnit(uint addr, int add, int sz) {
			AddCore(new WriteCommand(Info.Absolute(addr,add), 0, at, sz));
			at += sz;
		}
		/// <summary>
		/// Stages sz bytes of the unit's Info, starting at byte offset add, and schedules them at
		/// the same offset in that unit's slot.
		/// </summary>
		public unsafe void WriteUnit(Unit unit, int add, int sz) {
			Ensure(sz);
			fixed (void* u = &unit.info)
				ARR.copy(((byte*)u)+add, buf, at, sz);
			ScheduleUnit(unit.addr, add, sz);
		}
		/// <summary>
		/// Target position is (addr&lt;&lt;16)+add, into the 64 KiB block numbered addr.
		/// </summary>
		public void ScheduleBlock(uint addr, int add, int sz) {
			AddCore(new WriteCommand(Block.Absolute(addr,add), 0, at, sz));
			at += sz;
		}
		public unsafe void WriteBlock(uint addr, int add, void* src, int sz) {
			Prepare(src, sz);
			ScheduleBlock(addr, add, sz);
		}
		public IEnumerator<WriteCommand> GetEnumerator() { return GetEnumeratorCore(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumeratorCore(); }
		public void Clear() { ClearCore(); at = 0; }
		public int Count { get { return size; } }
	}

	protected internal struct BlockToDelete
	{
		public uint bid;
		public uint uid;
	}
}

/// <summary>
/// Record store whose units carry an object tag.
/// </summary>
public class RecordStore : Level.RecordStore<object>
{
	protected RecordStore() {}
	public RecordStore(string path) : base(path) {}
	public RecordStore(string path, Solvario.IDebugLog dlog) : base(path, dlog) {}
	public RecordStore(string path, Solvario.IDebugLog dlog, bool async) : base(path, dlog, async) {}
}

/// <summary>
/// Concrete store. It builds Unit objects in the factory methods and exposes the protected add,
/// delete and stop operations publicly.
/// </summary>
public class RecordStore<TagType> : Level.RecordStore<RecordStore<TagType>, RecordStore<TagType>.Unit>
{
	protected RecordStore() {}
	public RecordStore(string path) : base(path) {}
	public RecordStore(string path, Solvario.IDebugLog dlog) : base(path, dlog) {}
	public RecordStore(string path, Solvario.IDebugLog dlog, bool async) : base(path, dlog, async) {}

	protected override Unit Create(uint devid)
	{ return new Unit(this, devid); }

	protected override unsafe Unit Create(uint addr, Info* info)
	{ return new Unit(this, addr, info); }

	public void Add(uint devid, Record rec)
	{ base.Add(devid, rec); }

	public void Add(uint devid, params Record[] recs)
	{ base.Add(devid, recs); }

	public void Add(uint devid, uint user, Record rec)
	{ base.Add(devid, user, rec); }

	public void Add(uint devid, uint user, params Record[] recs)
	{ base.Add(devid, user, recs); }

	public void Add(uint devid, long extra, Record rec)
	{ base.Add(devid, extra, rec); }

	public void Add(uint devid, long extra, params Record[] recs)
	{ base.Add(devid, extra, recs); }

	public void Add(uint devid, uint user, long extra, Record rec)
	{ base.Add(devid, user, extra, rec); }

	public void Add(uint devid, uint user, long extra, params Record[] recs)
	{ base.Add(devid, user, extra, recs); }

	public string Path { get { return path; } }
	/// <summary>
	/// A lookup only, so an unknown id gives null and no unit is created.
	/// </summary>
	public Unit this[uint devid] { get { Unit u; lock (units) units.TryGetValue(devid, out u); return u; } }

	public void Delete(uint devid) { base.Delete(devid); }
	public void Stop() { base.Stop(); }

	/// <summary>
	/// Stop closes the stream and forgets every unit, and Start then reopens the same path and
	/// loads it again in the chosen mode.
	/// </summary>
	public void Restart(bool async) {
		Stop();
		Start(async);
	}

	public class Unit : Data
	{
		/// <summary>
		/// Caller data held only on the object and not in Info.
		/// </summary>
		public TagType Tag { get; set; }

		protected internal Unit(RecordStore<TagType> store, uint devid) : base(store, devid) {}
		protected internal unsafe Unit(RecordStore<TagType> store, uint addr, Info* info) : base(store, addr, info) {}

		public void Add(Record rec)
		{ base.Add(rec); }

		public void Add(params Record[] recs)
		{ base.Add(recs); }

		public void Add(uint user, Record rec)
		{ base.Add(user, rec); }

		public void Add(uint user, params Record[] recs)
		{ base.Add(user, recs); }

		public void Add(long extra, Record rec)
		{ base.Add(extra, rec); }

		public void Add(long extra, params Record[] recs)
		{ base.Add(extra, recs); }

		public void Add(uint user, long extra, Record rec)
		{ base.Add(user, extra, rec); }

		public void Add(uint user, long extra, params Record[] recs)
		{ base.Add(user, extra, recs); }
	}
}
}
