/*
 * Loads a GPS firmware image and reads its header: a fixed signature, the base address, start,
 * length and a version string that is packed into a major/minor word. CheckSize rejects image
 * sizes outside its bounds with an IOException.
 */
using System;
using System.IO;
using Solvario;

namespace Level {
	public class GpsFirmware : FirmBase {
		public uint sig;
		public uint addr;  // base address
		public uint start;
		public uint length;  // relative
		public uint veroff;  // relative
		public string verstr;
		public ushort verword;

		public uint Size => data == null ? 0 : (uint)data.Length;
		public byte Major => (byte)( verword >> 8 );
		public byte Minor => (byte)verword;

		public ushort VersionWord => verword;
		public string VersionString => verstr;

		public GpsFirmware() {
		}

		public GpsFirmware( string path ) {
			Load( path );
		}

		protected override void Parse() {
			sig = ARR.bigu( data, 0 );

			if( sig != 0x55425835 ) {
				throw new IOException( "Bad signature" );
			}

			addr = ARR.getu( data, 12 );
			start = ARR.getu( data, 16 );
			// Length and veroff are turned into values relative to addr, and length drops one
			// more.
			length = ARR.getu( data, 20 ) - addr - 1;
			veroff = ARR.getu( data, 24 ) - addr;

			verstr = ARR.str( data, (int)veroff );

			var j = verstr.IndexOf( '.' );

			if( j < 0 ) {
				j = verstr.Length;
			}

			// Text before the first dot is the major and the digits between that dot and the first
			// space are the minor, so "7.03 (x)" gives 0x0703. Byte.Parse throws on non-digits or
			// on values over 255.
			verword = (ushort)( Byte.Parse( verstr.Substring( 0, j ) ) << 8 );

			var k = verstr.IndexOf( ' ' );
			j++;

			if( k < 0 ) {
				k = verstr.Length;
			}

			if( k > j ) {
				verword |= Byte.Parse( verstr.Substring( j, k - j ) );
			}
		}

		protected override void CheckSize( long sz ) {
			// Accepts sizes above 256 KiB up to and including 512 KiB.
			if( sz <= 0x40000 ) {
				throw new IOException( "File too short" );
			}

			if( sz > 0x80000 ) {
				throw new IOException( "File too long" );
			}
		}
	}
}
