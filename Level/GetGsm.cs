/*
 * Decodes a GSM modem status report into public fields and renders a multi-line summary. Parse
 * walks one cursor through a byte layout: a variable-length operator name, traffic counters,
 * identity strings and state bytes, then an optional extension with a zero-terminated operator
 * list, AT-channel state and watchdog counters. A report that ends after the credit value leaves
 * opids empty and the extension fields unset.
 */
using System;
using System.Collections.Generic;
using Solvario;

#pragma warning disable 649

namespace Level {
	public class GetGsm : Payload.Rx {
		public const Byte GsmOff = 0;
		public const Byte GsmSuspend = 1;
		public const Byte GsmStartup = 2;
		public const Byte GsmReady = 3;
		public const Byte GsmSleep = 4;
		public const Byte GsmConnecting = 5;
		public const Byte GsmConnected = 6;
		public const Byte GsmWBRing = 7;
		public const Byte GsmRing = 8;
		public const Byte GsmHanging = 9;
		public const Byte GsmFwUpdate = 10;

		public string operName;
		public UInt32[] opids;
		public UInt32 operId;
		public UInt16 lac;
		public UInt32 bts;
		public UInt32 udpTx;
		public UInt32 udpRx;
		public UInt32 pktTx;
		public UInt32 pktRx;
		public UInt32 pppTx;
		public UInt32 pppRx;
		public UInt32 ctxGood;
		public UInt32 ctxBad;
		public UInt32 bytes;
		public UInt32 glimit;
		public UInt32 ind;
		public UInt32 ip;
		public string imei;
		public string scid;
		public string imsi;
		public string gmi;
		public string gmr;
		public string gmm;
		public string clip;
		public Byte mstg;
		public Byte sstg;
		public Byte module;
		public Byte sigs;
		public Byte staGsm;
		public Byte staSim;
		public Byte staReg;
		public Byte signal;
		public float credit;
		public Byte at0id;
		public Byte at0stg;
		public Byte at1stg;
		public Byte at2stg;
		public Byte muxsig;
		public Byte at0res;
		public Byte at1res;
		public Byte at2res;
		public UInt32 okwdt;
		public UInt32 engwdt;
		public UInt32 req;
		public Byte callReq;
		public Byte callRes;
		public Byte callType;
		public Byte smsReq;
		public Byte smsRes;
		public Byte smsType;
		public UInt16 smsErr;
		public UInt32[] badOps;

		/// <summary>
		/// Placeholder 16 (imsi) is listed out of order on the second line. The watchdog counters
		/// are multiplied by 0.01 and printed with two decimals, so 12345 shows as 123.45.
		/// </summary>
		public override string ToString()
		=> STR.Invariant( "gsm:    {0} {1} {2} ({3:D})\r\nimei:   {4} scid {5} imsi {16}\r\noper:   {6:D} '{7}' BTS {8:X4}:{9:X4} SQ {10}\r\nstate:  {11:D}.{12:D2} {13:D}/{14:D}/{15:D}\r\nat/mux: {17:D}:{18:D},{19:D},{20:D}:{21:D},{22:D},{23:D};{24:X2}\r\nwatch:  ok:{25:F2} eng:{26:F2}",
					gmi, gmm, gmr, module, imei, scid, operId, operName, lac, bts, signal, mstg, sstg, staGsm, staSim, staReg, imsi, at0id, at0stg, at1stg, at2stg, at0res, at1res, at2res, muxsig, okwdt * 0.01, engwdt * 0.01 );

		public override void Parse( Byte[] data ) {
			operName = ARR.str( data, 0, 20 );
			// The next field starts right after the name's terminator, capped at 20 bytes: a name
			// "ABC" puts operId at byte 4.
			int n = Math.Min( 20, operName.Length + 1 );
			operId = ARR.bigu( data, n ); n += 4;
			lac = ARR.bigw( data, n ); n += 2;
			bts = ARR.bigw( data, n ); n += 2;
			udpTx = ARR.bigu( data, n ); n += 4;
			udpRx = ARR.bigu( data, n ); n += 4;
			pktTx = ARR.bigu( data, n ); n += 4;
			pktRx = ARR.bigu( data, n ); n += 4;
			pppTx = ARR.bigu( data, n ); n += 4;
			pppRx = ARR.bigu( data, n ); n += 4;
			ctxGood = ARR.bigu( data, n ); n += 4;
			ctxBad = ARR.bigu( data, n ); n += 4;
			// Identity strings sit in fixed-width slots, so n advances by the slot size whatever
			// FirstDigits keeps.
			imei = STR.FirstDigits( ARR.str( data, n, 20 ) ); n += 20;
			scid = STR.FirstDigits( ARR.str( data, n, 24 ) ); n += 24;
			gmi = ARR.str( data, n, 16 ); n += 16;
			gmr = ARR.str( data, n, 16 ); n += 16;
			clip = ARR.str( data, n, 20 ); n += 20;
			mstg = ARR.getb( data, n++ );
			sstg = ARR.getb( data, n++ );
			module = ARR.getb( data, n++ );
			sigs = ARR.getb( data, n++ );
			staGsm = ARR.getb( data, n++ );
			staSim = ARR.getb( data, n++ );
			staReg = ARR.getb( data, n++ );
			signal = ARR.getb( data, n++ );
			ind = ARR.bigu( data, n ); n += 4;
			credit = ARR.bigf( data, n ); n += 4;

			// Shorter reports end here, and everything from opids onward belongs to the optional
			// extension.
			if( n >= data.Length ) {
				opids = TYPE<UInt32>.EmptyArray;
				return;
			}

			List<UInt32> list = new List<uint>();

			// Reads 32-bit ids until a zero entry, which is consumed but not stored, so the fields
			// after the list start just past that terminator.
			while( true ) {
				uint x = ARR.bigu( data, n ); n += 4;

				if( x == 0 ) {
					break;
				}

				list.Add( x );
			}

			opids = list.ToArray();
			bytes = ARR.bigu( data, n ); n += 4;
			gmm = ARR.str( data, n, 16 ); n += 16;
			glimit = ARR.bigu( data, n ); n += 4;
			imsi = STR.FirstDigits( ARR.str( data, n, 16 ) ); n += 16;
			ip = ARR.bigu( data, n ); n += 4;
			at0id = ARR.getb( data, n++ );
			at0stg = ARR.getb( data, n++ );
			at1stg = ARR.getb( data, n++ );
			at2stg = ARR.getb( data, n++ );
			muxsig = ARR.getb( data, n++ );
			at0res = ARR.getb( data, n++ );
			at1res = ARR.getb( data, n++ );
			at2res = ARR.getb( data, n++ );
			okwdt = ARR.bigu( data, n ); n += 4;
			engwdt = ARR.bigu( data, n ); n += 4;

			// When more bytes follow, bts is read again as a full 32-bit value, replacing the
			// 16-bit one read earlier.
			if( n >= data.Length ) {
				return;
			}

			bts = ARR.bigu( data, n ); n += 4;
		}
	}
}
