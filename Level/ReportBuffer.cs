/*
 * Keeps chunks of records, each covering a range of stream offsets, as ordered segments that never
 * overlap, and reports which offset ranges are still missing between them. The lowest segment is
 * held in old, the highest in top, and any segments between them are held in the inherited list,
 * with gaps separating neighbours. Add merges a new chunk into whatever segments it touches, and
 * when a chunk closes a gap the segments on both sides are joined into one. RemoveIncompleteTo and
 * RemoveUpto discard data from the bottom. Every public mutator and the enumerator take the lock
 * on the instance.
 */
using System;
using System.Collections.Generic;
using Solvario;

namespace Level
{	public class ReportBuffer : ListCore<ReportBuffer.Bulk>, IEnumerable<ReportBuffer.Bulk>, System.Collections.IEnumerable
	{	public struct Bulk
		{	public Record[] rc;
			public uint off,sz,end;
			
			public override string ToString()
			{	return STR.Invariant("<{0:D}+{1:D}={2:D};{3:D}>",off,sz,end,rc==null?-1:rc.Length);
			}
		}
		
		public uint devid;
		/// <summary>
		/// When only one segment exists, old and top hold equal values, and each update to one is
		/// copied to the other; the inherited items then stay empty.
		/// </summary>
		protected Bulk top, old;

		/// <summary>
		/// Both segments start with the shared empty array and zero offsets, so IsEmpty and
		/// IsCompact both start true.
		/// </summary>
		public ReportBuffer()
		{	top.rc = old.rc = TYPE<Record>.EmptyArray;
		}
		
		public ReportBuffer(uint devid)
		{	top.rc = old.rc = TYPE<Record>.EmptyArray;
			this.devid = devid;
		}
		
		/// <summary>
		/// Comparing start offsets is enough, because only the single-segment case gives old and
		/// top the same start.
		/// </summary>
		public bool IsCompact		{ get { return top.off==old.off; } }
		public bool IsEmpty			{ get { return top.sz==0; } }
		
		public Bulk TopBulk		{ get { return top; } }
		public Bulk Bottom		{ get { return old; } }
		
		public Record[] TopRecords	{ get { return top.rc; } }
		public Record[] OldRecords	{ get { return old.rc; } }

		public uint TopStart	{ get { return top.off; } }
		public uint OldStart	{ get { return old.off; } }
		public uint TopSize		{ get { return top.sz; } }
		public uint OldSize		{ get { return old.sz; } }
		
		/// <summary>
		/// In the compact case the enumerator yields the shared segment once, so it is counted
		/// once.
		/// </summary>
		public uint TotalSize
		{	get
			{	uint	sz = 0;
				foreach(Bulk b in this) sz += b.sz;
				return sz;
			}
		}
		
		public uint EndOffset		{ get { return top.end; } }
		public uint NextOffset		{ get { return old.end; } }
		
		/// <summary>
		/// TopGapOff is where the gap below top begins: the end of the last middle segment, or
		/// old's end when there are none. OldGapEnd is the matching end of the gap above old.
		/// </summary>
		public uint TopGapOff	{	get { return size==0?old.end:items[size-1].end; } }
		public uint OldGapEnd	{	get { return size==0?top.off:items[0].off; } }
		
		public override string ToString()
		{	if(IsCompact) return top.ToString();
			if(size == 0) return STR.Invariant("[{0}; {1}]",old,top);
			if(size == 1) return STR.Invariant("[{0}; {1}; {2}]",old,items[0],top);
			return STR.Invariant(size==2?"[{0}; {1}; {2}; {3}]":"[{0}; {1}; ...; {2}; {3}]",old,items[0],items[size-1],top);
		}

		/// <summary>
		/// Example: old, one middle item and top give size 1 and a count of 3; a compact buffer
		/// that is not empty gives 1.
		/// </summary>
		public new int Count
			{ get { return size<=0?(IsCompact?(IsEmpty?0:1):2):size+2; } }
		
		/// <summary>
		/// Index 0 is old, 1..size are the middle items and size+1 is top. With size 2, idx 3 gives
		/// top and idx 4 throws.
		/// </summary>
		public  Bulk this[int idx]
		{	get
			{	if(idx == 0) return old;
				if(idx<0  ||  (idx-=1)>size) throw new ArgumentOutOfRangeException("idx");
				if(idx==size) return top;
				return items[idx];
			}
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{ return GetEnumerator(); }

		/// <summary>
		/// Segments are yielded in ascending offset order.
		/// </summary>
		public new IEnumerator<Bulk> GetEnumerator()
		{	lock(this)
			{	if(size == 0)
				{	if(IsEmpty) yield break;
					yield return old;
					if(IsCompact) yield break;
					yield return top;
					yield break;
				}
					
				yield return old;
				for(int i=0; i<size; i++) yield return items[i];
				yield return top;
			}
		}
		
		public new void RemoveAt(int idx)
		{	if(idx<0  ||  idx>=Count) throw new ArgumentOutOfRangeException("idx");
			// When there is one segment, any valid index empties the buffer.
			if(IsCompact)
			{	old.rc = top.rc = TYPE<Record>.EmptyArray;
				old.end = top.end = old.sz = top.sz = old.off = top.off = 0;
				return;
			}
			// With exactly two segments, the survivor is copied into both old and top, which makes
			// the buffer compact.
			if(size == 0)
			{	if(idx==0)
				{	old.rc = top.rc;
					old.off = top.off;
					old.sz = top.sz;
					old.end = top.end;
				}
				else
				{	top.rc = old.rc;
					top.off = old.off;
					top.sz = old.sz;
					top.end = old.end;
				}
				return;
			}
			// The middle segment next to the removed end is promoted into old or top. When top is
			// removed, idx is moved onto the promoted item, so RemoveAtCore deletes the copy
			// rather than a different segment.
			if(idx==0) old=items[0]; else if(--idx==size) { top=items[--idx]; }
			RemoveAtCore(idx);
		}
		
		public bool Add(ReportBulk bulk)
		{	return Add(bulk,null);
		}

		/// <summary>
		/// Returns true only when the buffer changed. Zero-size and already-held chunks give false,
		/// and truncation is only logged.
		/// </summary>
		public bool Add(ReportBulk bulk, IDebugLog log)
		{	if(bulk.trunc && log!=null)
				log.Print(this,-2,"{0:D8}: Report Bulk [{1:D}+{2:D}={3:D}] was truncated from {4:D}",devid,bulk.offset,bulk.size,bulk.offset+bulk.size,bulk.PayData.Length-4);
			if(bulk.size == 0) return false;
			lock(this) return add(bulk,log);
		}
		
		private bool add(ReportBulk bulk, IDebugLog log)
		{	bool chg = false;
			uint off = bulk.offset, end = off + bulk.size;

			// First the part beyond top.end is handled. chg records that this was done, while the
			// part below top.off still has to be checked.
			if(end > top.end)
			{	if(off >= top.end)
				{	if(IsEmpty)
					{	if(log!=null) log.Print(this,2,"{0:D8}: First Report Bulk: {1:D}+{2:D}={3:D}",devid,off,bulk.size,end);
						old.rc = top.rc = bulk.recs;
						old.off = top.off = off;
						old.sz = top.sz = bulk.size;
						old.end = top.end = end;
						return true;
					}
					if(off == top.end)
					{	if(log!=null) log.Print(this,2,"{0:D8}: New Report Bulk: {1:D}+{2:D}+{3:D}={4:D}",devid,top.off,top.sz,bulk.size,top.end+bulk.size);
						top.rc = ARR.Merge(top.rc,bulk.recs);
						top.sz += bulk.size;
						top.end += bulk.size;
						if(IsCompact)
						{	old.rc = top.rc;
							old.sz = top.sz;
							old.end = top.end;
						}
						return true;
					}
					if(log!=null) log.Print(this,-2,"{0:D8}: Report Bulk [{1:D}+{2:D}={3:D}] creates gap after [{4:D}+{5:D}={6:D}]",devid,bulk.offset,bulk.size,end,top.off,top.sz,top.end);
					// A compact buffer's single segment stays as old, so it is not also pushed
					// into the middle list.
					if(!IsCompact) AddCore(top);
					top.rc = bulk.recs;
					top.off = off;
					top.sz = bulk.size;
					top.end = end;
					return true;
				}
				// The chunk overlaps top, so only its records from the index found for top.end
				// onward are appended.
				int a = Record.FindByOffset(bulk.recs,top.end);
				uint b = Record.OffsetOf(bulk.recs,a);
				if(log!=null) log.Print(this,b==top.end?-2:-1,"{0:D8}: Partial Top Report Bulk: {1:D}+{2:D}={3:D} overlaps {4:D}+{5:D}={6:D}, skipping {7:D}, offset {8:D}",
					devid,off,bulk.size,end,top.off,top.sz,top.end,a,b);
				top.rc = ARR.Merge(top.rc, bulk.recs, a);
				top.sz = (top.end=end) - top.off;
				if(IsCompact)
				{	old.rc = top.rc;
					old.sz = top.sz;
					old.end = top.end;
				}
				chg = true;
			}

			if(off >= top.off)
			{	if(chg) return true;
				if(log!=null) log.Print(this,-2,"{0:D8}: Duplicit Top Report Bulk: {1:D}+{2:D}={3:D} contained in {4:D}+{5:D}={6:D}",devid,off,bulk.size,end,top.off,top.sz,top.end);
				return false;
			}

			// Next comes the part below old.off. Each branch checks IsCompact before old.off
			// changes, because that check compares offsets.
			if(off < old.off)
			{	if(end <= old.off)
				{	if(end == old.off)
					{	if(log!=null) log.Print(this,2,"{0:D8}: Old Report Bulk: {1:D}+{2:D}+{3:D}={4:D}",devid,off,bulk.size,old.sz,old.end);
						old.rc = ARR.Merge(bulk.recs,old.rc);
						if(!IsCompact)
						{	old.off = off;
							old.sz += bulk.size;
							return true;
						}
						top.rc = old.rc;
						top.off = old.off = off;
						top.sz = old.sz = old.sz + bulk.size;
						top.end = old.end;
						return true;
					}
					if(log!=null) log.Print(this,-2,"{0:D8}: Report Bulk [{1:D}+{2:D}={3:D}] creates gap before [{4:D}+{5:D}={6:D}]",devid,off,bulk.size,end,old.off,old.sz,old.end);
					if(!IsCompact) InsertCore(0,old);
					old.rc = bulk.recs;
					old.off = off;
					old.sz = bulk.size;
					old.end = end;
					return true;
				}
				// The chunk reaches both below old and past top, so it covers everything and
				// replaces every segment.
				if(chg)
				{	if(log!=null) log.Print(this,2,"{0:D8}: Big Report Bulk: {1:D}+{2:D}={3:D}",devid,off,bulk.size,end);
					old.rc = top.rc = bulk.recs;
					old.off = top.off = off;
					old.sz = top.sz = bulk.size;
					old.end = top.end = end;
					ClearCore();
					return true;
				}
				int a = Record.FindByOffLo(bulk.recs,old.off);
				uint b = Record.OffsetOf(bulk.recs,a);
				if(log!=null) log.Print(this,b==top.end?-2:-1,"{0:D8}: Partial Old Report Bulk: {1:D}+{2:D}={3:D} overlaps {4:D}+{5:D}={6:D}, merging {7:D}, offset {8:D}",
					devid,off,bulk.size,end,old.off,old.sz,old.end,a,b);
				old.rc = ARR.Merge(bulk.recs,0,a,old.rc);
				old.sz = old.end-off;
				if(IsCompact)
				{	top.rc = old.rc;
					top.off = off;
					top.sz = old.sz;
				}
				old.off = off;
				chg = true;
			}

			// From here on, off is at least old.off, end lies past old.end and off lies below
			// top.off.
			if(end <= old.end)
			{	if(chg) return true;
				if(log!=null) log.Print(this,-2,"{0:D8}: Duplicit Old Report Bulk: {1:D}+{2:D}={3:D} contained in {4:D}+{5:D}={6:D}",devid,off,bulk.size,end,old.off,old.sz,old.end);
				return false;
			}

			// The chunk reaches top, so top grows downward. Example: lo [20,30), top [50,60),
			// chunk [25,55). Records from 30 up to 50 are prepended, and top.off becomes
			// max(25,30)=30. Since lo.end is not below off, lo is joined, giving [20,60), and the
			// loop stops because lo.off 20 ≤ 25.
			if(end >= top.off)
			{	for(;;)
				{	Bulk lo = size>0 ? items[size-1] : old;
					int a = lo.end<=off  ? 0 : Record.FindByOffset(bulk.recs,lo.end);
					int z = end==top.off ? bulk.recs.Length : Record.FindByOffLo(bulk.recs,top.off);
					if(log!=null) log.Print(this,2,"{0:D8}: Previous Report Bulk: [{1:D}+{2:D}] + [{3:D}+{4:D}], skip {5}+{6}",devid,off,bulk.size,top.off,top.sz,a,bulk.recs.Length-z);
					top.rc = ARR.Merge(bulk.recs,a,z-a,top.rc);
					top.sz = top.end - (top.off=Math.Max(off,lo.end));
					// A gap still separates lo from the grown top.
					if(lo.end < off) return true;
					if(log!=null) log.Print(this,2,"{0:D8}: Merging Report Bulk [{1:D}+{2:D}] with [{3:D}+{4:D}={5:D}]",devid,lo.off,lo.sz,top.off,top.sz,top.end);
					top.rc = ARR.Merge(lo.rc,top.rc);
					top.off = lo.off;
					top.sz += lo.sz;
					if(size == 0)
					{	old.rc = top.rc;
						old.off = top.off;
						old.sz = top.sz;
						old.end = top.end;
						return true;
					}
					RemoveAtCore(size-1);
					if(lo.off <= off) return true;
				}
			}

			// Mirrors the loop above: old grows upward, joining each following segment that the
			// chunk reaches or touches.
			if(off <= old.end)
			{	for(;;)
				{	Bulk hi = size>0 ? items[0] : top;
					int a = off==old.end ? 0 : Record.FindByOffset(bulk.recs,old.end);
					int z = hi.off>=end  ? bulk.recs.Length : Record.FindByOffLo(bulk.recs,hi.off);
					if(log!=null) log.Print(this,2,"{0:D8}: Next Report Bulk: [{1:D}+{2:D}] + [{3:D}+{4:D}], skip {5}+{6}",devid,old.off,old.sz,off,bulk.size,a,bulk.recs.Length-z);
					old.rc = ARR.Merge(old.rc,bulk.recs,a,z-a);
					old.sz = (old.end=Math.Min(end,hi.off))-old.off;
					if(hi.off > end) return true;
					if(log!=null) log.Print(this,2,"{0:D8}: Merging Report Bulk [{1:D}+{2:D}] with [{3:D}+{4:D}={5:D}]",devid,old.off,old.sz,hi.off,hi.sz,hi.end);
					old.rc = ARR.Merge(old.rc,hi.rc);
					old.end = hi.end;
					old.sz += hi.sz;
					if(size == 0)
					{	top.rc = old.rc;
						top.off = old.off;
						top.sz = old.sz;
						top.end = old.end;
						return true;
					}
					RemoveAtCore(0);
					if(hi.end >= end) return true;
				}
			}
			
			// The chunk lies strictly between old.end and top.off, so only middle items can be
			// touched. lo2 is the first item ending at or after off, and hi2 is the last item
			// starting at or before end.
			int lo2 = 0;
			while(lo2<size && items[lo2].end < off) lo2 += 1;

			int hi2 = size;
			do hi2 -=1; while(hi2>=0 && items[hi2].off>end);
			// Example: items [10,20) and [40,50), chunk [25,30). This gives lo2=1 and hi2=0, so
			// the chunk is inserted at index 1 as a new segment.
			if(hi2 < lo2)
			{	if(log!=null) log.Print(this,2,"{0:D8}: Report Bulk in {4}. gap: {1:D}+{2:D}={3:D}",devid,off,bulk.size,end,lo2+1);
				InsertCore(lo2,new Bulk{rc=bulk.recs,off=off,sz=bulk.size,end=end});
				return true;
			}

			// The chunk touches one item, which may grow at either end.
			if(lo2 == hi2)
			{	Bulk b = items[lo2];
				if(off < b.off)
				{	int a = end==b.off  ? bulk.recs.Length : Record.FindByOffLo(bulk.recs,b.off);
					if(log!=null) log.Print(this,2,"{0:D8}: Previous Report Bulk to {6}.: [{1:D}+{2:D}] + [{3:D}+{4:D}], skip {5}",devid,off,bulk.size,b.off,b.sz,bulk.recs.Length-a,lo2+1);
					b.rc = ARR.Merge(bulk.recs,0,a,b.rc);
					items[lo2] = b = new Bulk{rc=b.rc, off=off, sz=b.end-off, end=b.end};
					chg = true;
				}
				if(end > b.end)
				{	int z = off==b.end ? 0 : Record.FindByOffset(bulk.recs,b.end);
					if(log!=null) log.Print(this,2,"{0:D8}: Next Report Bulk to {6}.: [{1:D}+{2:D}] + [{3:D}+{4:D}], skip {5}",devid,b.off,b.sz,off,bulk.size,z,lo2+1);
					b.rc = ARR.Merge(b.rc,bulk.recs,z);
					items[lo2] = new Bulk{rc=b.rc, off=b.off, sz=(b.end=end)-b.off, end=end};
					return true;
				}
				if(chg) return true;
				if(log!=null) log.Print(this,-2,"{0:D8}: Duplicit Report Bulk: {1:D}+{2:D}={3:D} contained in {4:D}+{5:D}={6:D}",devid,off,bulk.size,end,b.off,b.sz,b.end);
				return false;
			}

			// The chunk spans more than two items, or reaches past the outer ones. The items after
			// lo2 up to hi2 are removed, and the span becomes items[lo2].
			if(hi2>lo2+1 || off<items[lo2].off || end>items[hi2].end)
			{	if(log!=null) log.Print(this,2,"{0:D8}: Big Report Bulk: {1:D}+{2:D}={3:D}, span {4}-{5}",devid,off,bulk.size,end,lo2+1,hi2+1);
				Bulk lo = items[lo2], hi = items[hi2];
				RemoveRangeCore(lo2+1,hi2-lo2);
				// The chunk's records are used, with records of the lower block before the chunk
				// and of the upper block after it kept.
				Record[] rc = lo.off<off ? ARR.Merge(lo.rc,bulk.recs,off==lo.end?0:Record.FindByOffset(bulk.recs,lo.end)) : bulk.recs;
				if(end < hi.end) rc = ARR.Merge(rc,hi.rc,end<=hi.off?0:Record.FindByOffset(hi.rc,end));
				uint o = Math.Min(off,lo.off), e = Math.Max(end,hi.end);
				items[lo2] = new Bulk{rc=rc,off=o,sz=e-o,end=e};
				return true;
			}

			// Otherwise it bridges exactly two adjacent items. Only the chunk's records that fall
			// between them are inserted, and the upper item is then removed.
			int a2 = off==items[lo2].end ? 0                    : Record.FindByOffset(bulk.recs,items[lo2].end);
			int z2 = end<=items[hi2].off ? bulk.recs.Length : Record.FindByOffLo(bulk.recs,items[hi2].off);
			if(log!=null) log.Print(this,2,"{0:D8}: Report Bulk [{1:D}+{2:D}] joins [{3:D}+{4:D}] and [{5:D}+{6:D}]",devid,off,bulk.size,items[lo2].off,items[lo2].sz,items[hi2].off,items[hi2].end);

			items[lo2].rc = ARR.Merge(items[lo2].rc,ARR.Merge(bulk.recs,a2,z2-a2,items[hi2].rc));
			items[lo2].sz = (items[lo2].end=items[hi2].end)-items[lo2].off;
			RemoveAtCore(hi2);
			return true;
		}
		
		public bool RemoveIncompleteTo(uint off)
		{	return RemoveIncompleteTo(off,null);
		}

		/// <summary>
		/// Drops the lowest segments while they end before off, but never drops the last remaining
		/// segment. Example: segments [0,10), [20,30) and [40,50) with off 35 remove the first two.
		/// </summary>
		public bool RemoveIncompleteTo(uint off, IDebugLog log)
		{	lock(this)
			{	uint	n=0, o=old.off;
				while(NextOffset<off && !IsCompact) { RemoveAt(0); n++; }
				if(log!=null && n>0) log.Print(this,0,"{0:D8}: Removed {1} bulk(s) from {2:D} to {3:D}",devid,n,o,off);
				return n != 0;
			}
		}
		
		public bool RemoveUpto(uint off)
		{	return RemoveUpto(off,null);
		}
		
		/// <summary>
		/// After dropping whole segments, cuts the records of old that start below off. If none
		/// remain, old is removed, and in the compact case that empties the buffer.
		/// </summary>
		public bool RemoveUpto(uint off, IDebugLog log)
		{	lock(this)
			{	bool b = RemoveIncompleteTo(off,log);
				if(off > OldStart)
				{	int i = Record.FindByOffLo(OldRecords,off);
					if(i == OldRecords.Length)
					{	if(!IsEmpty) { b=true; RemoveAt(0); }
						return b;
					}
					// IsCompact is read before old.off changes, because afterwards the offsets
					// would differ and the copy into top would be skipped.
					bool ic = IsCompact;
					old.rc = ARR.SubArray(old.rc,i);
					// The new start is taken from the first kept record rather than from off, so a
					// record spanning off keeps its true start.
					old.off = old.rc[0].offset;
					old.sz = old.end-old.off;
					if(ic)
					{	top.rc = old.rc;
						top.off = old.off;
						top.sz = old.sz;
						top.end = old.end;
					}
					b = true;
				}
				return b;
			}
		}
	}
}
