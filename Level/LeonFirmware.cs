/*
 * A firmware image loaded from a path. CheckSize accepts files from 1 MiB to 16 MiB inclusive and
 * throws an IOException otherwise.
 */
using System.IO;

namespace Level {
	public partial class LeonFirmware : FirmBase {
		public LeonFirmware() {
		}

		public LeonFirmware( string path ) {
			Load( path );
		}

		protected override void CheckSize( long sz ) {
			if( sz < 0x100000 ) {
				throw new IOException( "File too short" );
			}

			if( sz > 0x1000000 ) {
				throw new IOException( "File too long" );
			}
		}
	}
}
