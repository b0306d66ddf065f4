/*
 * Describes the backing file's layout: a Header with signature and list heads, fixed 256-byte Info
 * slots addressed by number shifted 8 bits, and 64 KiB blocks addressed by number shifted 16 bits.
 * Records is both the result of a read and its completion handle: it is complete at once when
 * built from cached data, and otherwise signaled through its wait handle and Completed handlers.
 */
using System;
using System.Threading;
using Solvario;
using System.Text; 
using System.Runtime.CompilerServices;

namespace Level
{
public partial class RecordStoreBase
{
	public RecordStoreBase() {}

	public unsafe struct Header
	{
		/// <summary>
		/// 8 signature bytes plus seven uints give 36. The list constants are the byte offsets of
		/// their fields, for example unitAdr at 8+4+4+4 = 20.
		/// </summary>
		public const int SIZE = 36;
		public const int SECOND = 128;
		public const int FULLSIZE = 256;

		public fixed byte sig[8];

		public uint version;
		public uint granularity;

		public uint blockSize;

		public const int UNITLIST = 20;
		public uint unitAdr;

		public const int DELULIST = 24;
		public uint delUnits;

		public const int FREEUNITS = 28;
		public uint freeUnits;

		public const int FREEBLOCKS = 32;
		public uint freeBlocks;

		public static readonly string MAINSIG = "LRSTORE\0";
		public static readonly string BCKPSIG = "BLRSHDR\0";
		internal static readonly byte[] msig = Encoding.ASCII.GetBytes(MAINSIG);
		internal static readonly byte[] bsig = Encoding.ASCII.GetBytes(BCKPSIG);

		/// <summary>
		/// Compares all 8 signature bytes against the main or the backup signature.
		/// </summary>
		public unsafe Boolean IsMain() { fixed(byte* s=sig) return ARR.same(msig, 0, s, 8); }
		public unsafe Boolean IsBackup() { fixed(byte* s=sig) return ARR.same(bsig, 0, s, 8); }
	}

//-----------------------------------------------------------------------

	public unsafe partial struct Info
	{
		public const int SIZE = 256;
		public const int SHIFT = 8;

		/// <summary>
		/// Byte offsets of field groups within Info, following the field order, for example extra
		/// at 16 and phone at 48. TABLE at 124 starts with nblocks, and the voffs and addrs tables
		/// that follow fill the slot to 256.
		/// </summary>
		public const int NEXT = 4;
		public const int PREV = 8;
		public const int USER = 12;
		public const int EXTRA = 16;
		public const int FWSTA = 24;
		public const int IPADDR = 28;

		public const int PHONE = 48;
		public const int CIPKEY = 64;
		public const int PASS = 80;
		public const int UPSW = 96;
		public const int CONFIG = 112;
		public const int TABLE = 124;

		public uint devid;
		public uint next, prev;
		public uint user;
		public long extra;
		public byte status, fwMajor, fwMinor, fwBeta;
		public byte flags, ipmask;
		public ushort ipport;
		public uint ipaddr, ipaddr2;
		public long ipaddr3;
		public fixed byte phone[16];
		public fixed byte cipkey[16];
		public fixed byte pass[16];
		public fixed byte upsw[16];
		public uint config;
		public uint display;
		public uint custom;
		public uint nblocks;

		public const int MAXOFFS = 16;
		public fixed uint voffs[MAXOFFS];

		public fixed uint addrs[MAXOFFS];  // RAM only. CONV: bad flag 0x40000000

		public const uint BADFLAG = 0x40000000;
		public const uint IDMASK = 0x0FFFFFFF;

		/// <summary>
		/// One slot is 256 bytes, so absolute 2560 becomes 10, and 10 with add 12 becomes 2572.
		/// </summary>
		public static uint Shifted(long absolute) { return (uint)(absolute>>SHIFT); }
		public static long Absolute(uint shifted) { return ((long)shifted)<<SHIFT; }
		public static long Absolute(uint shifted, int add) { return (((long)shifted)<<SHIFT) + add; }
		/// <summary>
		/// Index of the last used voffs entry, clamped to 0 through 15. For nblocks 0, 5 and 20 it
		/// gives 0, 4 and 15.
		/// </summary>
		public static unsafe int LastBlock(Info* info) { return (info->nblocks <= MAXOFFS) ? (info->nblocks > 0 ? (int)info->nblocks-1 : 0) : MAXOFFS-1; }
		public uint Nearest(uint voff) { fixed (Info* i=&this) return Nearest(i, voff); }
	}

//-----------------------------------------------------------------------

	public unsafe struct Block
	{
		public const int SIZE = 65536;
		public const int SHIFT = 16;
		public const int OFFSH = 12;

		public const int NEXT = 4;
		public const int VOFF = 8;
		public const int IOFF = 12;
		/// <summary>
		/// 12 header bytes plus 15 ioff entries of 4 bytes give 72.
		/// </summary>
		public const int DATA = 72;

		public uint devid;
		public uint next;
		public uint voff;
		public fixed uint ioff[15];

		public const int MAXDATA = SIZE-DATA;
		public const int MAXOFFS = 16;

		public const uint IDFLAG = 0x80000000;
		public const uint IDMASK = 0x0FFFFFFF;

		public static uint Shifted(long absolute) { return (uint)(absolute>>SHIFT); }
		public static long Absolute(uint shifted) { return ((long)shifted)<<SHIFT; }
		public static long Absolute(uint shifted, int add) { return (((long)shifted)<<SHIFT) + add; }
		public static int IndexRelative(int off) { return off>>OFFSH; }
		/// <summary>
		/// Each index covers 4096 offsets above voff, capped at 15, and offsets below voff give 0.
		/// Example: voff 10000 and off 20000 give 2.
		/// </summary>
		public int Index(uint off) { return (off>=voff) ? Math.Min(15, (int)(off-voff)>>OFFSH) : 0; }
		/// <summary>
		/// Reads voff and ioff as one run of 16 uints, so index 0 is voff itself and index i is
		/// ioff[i-1].
		/// </summary>
		public unsafe uint Nearest(uint off) { int i=Index(off); fixed (uint* v = &voff) return v[i]; }
	}
	
//-----------------------------------------------------------------------

	public class Records : Disposable, IAsyncResult
	{
		public uint From { get; protected internal set; }
		public uint To { get; protected internal set; }
		public Record[] Data { get; protected internal set; }
		public Object Tag { get; set; }

		Object IAsyncResult.AsyncState { get { return Data; } }
		public WaitHandle AsyncWaitHandle { get { return waitHandle; } }
		/// <summary>
		/// Only pending requests have a wait handle, so a result built from cached data counts as
		/// completed synchronously.
		/// </summary>
		public Boolean CompletedSynchronously { get { return waitHandle == null; } }
		public Boolean IsCompleted { get { return Data != null; } }

		protected internal ManualResetEvent waitHandle;
		protected internal Action<Records> completed;

		public Record[] WaitForData() {
			if (waitHandle != null) waitHandle.WaitOne();
			return Data;
		}

		public event Action<Records> Completed {
			// A handler added after Data is set is queued to the thread pool right away.
			add {
				lock (this) {
					completed += value;
					if (IsCompleted)
						ThreadPool.QueueUserWorkItem(CallCompleted, value);
				}
			}
			remove {
				lock (this) {
					completed -= value;
				}
			}
		}

		internal void CallCompleted(object state)  { ((Action<Records>)state).Invoke(this); }

		internal void Signal() {
			// Sets the handle and then queues the combined handlers on the thread pool.
			waitHandle.Set();
			if (completed != null) ThreadPool.QueueUserWorkItem(CallCompleted, completed);
		}

		internal Records(uint from, uint to) {
			this.waitHandle = new ManualResetEvent(false);
			this.From = from;
			this.To = to;
		}

		internal Records(uint from, uint to, Record[] data) {
			this.From = from;
			this.To = to;
			this.Data = data;
		}

		internal Records(Record[] data) {
			// The array must not be empty. From is the first record's offset and To is the end of
			// the last record.
			this.From = data[0].offset;
			this.To = data[data.Length-1].EndOff;
			this.Data = data;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && waitHandle != null) waitHandle.Close();
		}
	}
}
}
