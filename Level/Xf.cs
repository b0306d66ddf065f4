/*
 * XfReply reads three 16-bit words at bytes 0, 2 and 4 as the offset, size and crc. XfClose sends
 * an empty xfClose request and ends its transfer chain by returning a null successor.
 */
using Solvario;
using System.IO;

namespace Level {
	public class XfReply : Payload.Rx {
		public ushort at;
		public ushort sz;
		public ushort crc;
		
		public override void Parse( byte[] data ) {
			at = ARR.bigw( data, 0 );
			sz = ARR.bigw( data, 2 );
			crc = ARR.bigw( data, 4 );
		}
		
		public override string ToString()
		=> STR.Invariant( "offset: {0:X4} size {1:D} crc {2:X4}", at, sz, crc );
	}

	public class XfClose : XtraTx {
		public override SERVICE SERVICE => SERVICE.xfClose;

		public XfClose() {
		}

		public XfClose( XtraFile file ) {
			SetFile( file );
		}

		public override void Build( Stream s ) {
		}

		public override XtraTx CreateNext() {
			return null;
		}
	}
}
