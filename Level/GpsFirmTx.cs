/*
 * Defines the chain of UBX commands that moves a GPS firmware image onto the receiver. Each step
 * shares the firmware's byte array, builds its own request body, recognises its reply in Accepts
 * and names the following step in CreateNext. One chain runs from safe boot to a loader query to a
 * zero write at BBRADDR. Another runs from a self-repeating flash erase through chunked flash
 * writes and a flash check to a final four-byte write at the image start, after which CreateNext
 * returns null.
 */
using System;
using System.IO;
using Solvario;

namespace Level {
	public abstract class GpsFirmTx : BulkTx<GpsFirmware, GpsFirmTx> {
		public UbxPacket Packet => (UbxPacket)pkt;
		public abstract UInt16 MSG { get; }

		/// <summary>
		/// Points the step at the firmware's own byte array and resets offset and length. doff is
		/// -1 here, while GpsMemWrite with its own buffer and GpsMemRead's Parse set it to 0.
		/// </summary>
		protected override void SetFile( GpsFirmware value ) {
			file = value;

			if( value != null ) {
				size = value.Size;
				offset = 0;
				length = 0;
				data = value.data;
				doff = -1;
			}
		}

		/// <summary>
		/// Chunks are at most 512 bytes and never run past the data from RealOffset, and a preset
		/// length is kept only if it fits. With 1000 bytes and RealOffset 800 the limit is 200, so
		/// a preset of 300 drops to 200 and a preset of 4 stays 4.
		/// </summary>
		protected override UInt16 GetLength() {
			var off = RealOffset;
			var sz = (UInt16)Math.Min( 512u, (uint)( data.Length - off ) );

			if( length == 0 || length > sz ) {
				length = sz;
			}

			return length;
		}

		public override bool Accepts( Packet rx ) {
			var p = rx as UbxPacket;
			return p != null && p.msg == Packet.msg;
		}

		public override SERVICE SERVICE => SERVICE.UBX;
	}

	// start

	public class GpsSafeBoot : GpsFirmTx {
		public override ushort MSG => 0x0907;

		public GpsSafeBoot() {
		}

		public GpsSafeBoot( GpsFirmware file ) {
			SetFile( file );
		}

		public override void Build( Stream s ) {
		}

		public override string ToString() {
			return "";
		}

		public override GpsFirmTx CreateNext() {
			return new GpsGetLoader( file );
		}
	}

	public class GpsGetLoader : GpsFirmTx {
		public byte loader = 0x69;

		public override ushort MSG => 0x906;

		public GpsGetLoader() {
		}

		public GpsGetLoader( GpsFirmware file ) {
			SetFile( file );
		}

		public override void Parse( byte[] data ) {
			loader = ARR.getb( data, 0 );
		}

		public override void Build( Stream s ) {
			s.WriteByte( loader );
		}

		public override string ToString() {
			return STR.Invariant( "loader: {0:X2}", loader );
		}

		public override GpsFirmTx CreateNext() {
			return new GpsMemWrite( file, GpsMemWrite.BBRADDR, 0, GpsMemWrite.ZERO2x4 );
		}
	}

	// protocol

	public partial class GpsMemRead : GpsFirmTx {
		public uint flg;

		public override ushort MSG => 0x0902;

		public GpsMemRead() {
		}

		public GpsMemRead( GpsFirmware file ) {
			SetFile( file );
		}

		public GpsMemRead( GpsFirmware file, uint off, UInt16 len, uint flg ) {
			SetFile( file );
			offset = off;
			length = len;
			this.flg = flg;
		}

		public override void Parse( byte[] data ) {
			doff = 0;
			offset = ARR.getu( data, 0 );
			length = (ushort)ARR.getu( data, 4 );
			flg = ARR.getu( data, 8 );

			// Read data is copied only when the payload holds exactly the 12-byte header plus
			// length bytes; otherwise the previous buffer stays.
			if( length > 0 && data.Length == 12 + length ) {
				this.data = new byte[length];
				Array.Copy( data, 12, this.data, 0, length );
			}
		}

		public override void Build( Stream s ) {
			ARR.writeu( s, offset );
			ARR.writeu( s, length );
			ARR.writeu( s, flg );
		}

		public override string ToString() {
			return STR.Invariant( "off: {0:X6} len: {1} flg: {2:X2}", offset, length, flg );
		}

		public override bool Accepts( Packet rx ) {
			var p = rx as UbxPacket;

			if( p == null || p.msg != Packet.msg ) {
				return false;
			}

			// A reply without payload counts only when this step's own packet is Incomming.
			if( p.payload == null ) {
				return pkt.Incomming;
			}

			var r = p.payload as GpsMemRead;
			return r != null && r.offset == offset;
		}
	}

	public partial class GpsMemWrite : GpsFirmTx {
		public const uint BBRADDR = 0xFFEC1000;

		public uint flg;

		public override ushort MSG => 0x0901;
		/// <summary>
		/// Eight zero bytes, written at BBRADDR by the step that follows GpsGetLoader.
		/// </summary>
		public static readonly byte[] ZERO2x4 = new byte[8];

		public GpsMemWrite() {
		}

		public GpsMemWrite( GpsFirmware file ) {
			SetFile( file );
		}

		public GpsMemWrite( GpsFirmware file, uint off, uint flg, byte[] mem ) {
			SetFile( file );
			offset = off;
			this.flg = flg;
			// Replaces the firmware array with the caller's buffer, so Build writes from mem.
			data = mem;
			doff = 0;
		}

		public override void Parse( byte[] data ) {
			offset = ARR.getu( data, 0 );
			flg = ARR.getu( data, 4 );
		}

		public override void Build( Stream s ) {
			ARR.writeu( s, offset );
			ARR.writeu( s, flg );
			s.Write( data, RealOffset, (int)Length );
		}

		public override string ToString() {
			return STR.Invariant( "off: {0:X6} flg: {1:X2}", offset, flg );
		}

		public override bool Accepts( Packet rx ) {
			var p = rx as UbxPacket;

			if( p == null || p.msg != Packet.msg ) {
				return false;
			}

			if( p.payload == null ) {
				// A bare reply is also accepted when it carries a positive confirmation code.
				return rx.conf > 0 || pkt.Incomming;
			}

			var r = p.payload as GpsMemWrite;
			return r != null && r.offset == offset;
		}
	}

	public class GpsFlashErase : GpsFirmTx {
		public override UInt16 MSG => 0x090B;

		public GpsFlashErase() {
		}

		public GpsFlashErase( GpsFirmware file ) {
			SetFile( file );
		}

		public GpsFlashErase( GpsFirmware file, uint off ) {
			SetFile( file );
			offset = off;
		}

		public override void Parse( byte[] data ) {
			offset = ARR.getu( data, 0 );
			// Byte 4 equal to 1 marks the packet as acknowledged, and any other value marks it as
			// rejected.
			pkt.conf = ARR.getb( data, 4 ) == 1 ? PacketCode.UbxAck : PacketCode.UbxNak;
		}

		public override void Build( Stream s ) {
			ARR.writeu( s, offset );
		}

		public override string ToString() {
			return STR.Invariant( "off: {0:X6}", offset );
		}

		public override bool Accepts( Packet rx ) {
			var p = rx as UbxPacket;

			if( p == null || p.msg != Packet.msg ) {
				return false;
			}

			if( p.payload == null ) {
				return pkt.Incomming;
			}

			var r = p.payload as GpsFlashErase;
			return r != null && r.offset == offset;
		}

		public override GpsFirmTx CreateNext() {
			// Rounds the data length up to a multiple of 1024, so a 0x40001-byte image gives
			// 0x40400. Erasing repeats with the offset advanced by 0x100 until RealOffset reaches
			// that bound, and then writing starts at the image's base address.
			if( RealOffset < ( ( data.Length + 1023 ) & ~1023 ) ) {
				return new GpsFlashErase( file, offset + 0x100 );
			}

			return new GpsFlashWrite( file, file.addr );
		}
	}

	public class GpsFlashWrite : GpsFirmTx {
		public override UInt16 MSG => 0x090C;

		public GpsFlashWrite() {
		}

		public GpsFlashWrite( GpsFirmware file ) {
			SetFile( file );
		}

		public GpsFlashWrite( GpsFirmware file, uint off ) {
			SetFile( file );
			offset = off;
		}

		public GpsFlashWrite( GpsFirmware file, uint off, UInt16 len ) {
			SetFile( file );
			offset = off;
			length = len;
		}

		public override void Parse( byte[] data ) {
			offset = ARR.getu( data, 0 );
			pkt.conf = ARR.getb( data, 4 ) == 1 ? PacketCode.UbxAck : PacketCode.UbxNak;
		}

		public override void Build( Stream s ) {
			ARR.writeu( s, offset );
			ARR.writeu( s, Length );

			var off = RealOffset;

			// The first chunk sends 0xFFFFFFFF in place of the image's first four bytes. Those
			// bytes are written last, by the four-byte GpsFlashWrite that GpsFlashCheck creates.
			if( off == 0 && length > 4 ) {
				ARR.writeu( s, 0xFFFFFFFF );
				s.Write( data, off + 4, length - 4 );
			}
			else {
				s.Write( data, off, length );
			}
		}

		public override string ToString() {
			if( pkt.state > 0 ) {
				return STR.Invariant( "off: {0:X6}", offset );
			}

			return STR.Invariant( "off: {0:X6} len: {1}", offset, length );
		}

		public override bool Accepts( Packet rx ) {
			var p = rx as UbxPacket;

			if( p == null || p.msg != Packet.msg ) {
				return false;
			}

			if( p.payload == null ) {
				// The closing four-byte write at the start also accepts a payload-free reply with
				// a positive confirmation.
				return pkt.Incomming || ( RealOffset == 0 && length == 4 && rx.conf > 0 );
			}

			var r = p.payload as GpsFlashWrite;
			return r != null && r.offset == offset;
		}

		public override GpsFirmTx CreateNext() {
			var len = Length;
			var off = RealOffset;

			// The closing four-byte write at the start ends the chain.
			if( off == 0 && len == 4 ) {
				return null;
			}

			// The next chunk begins where this one ends. Once the end of the data is reached, the
			// image is checked.
			if( off + len < data.Length ) {
				return new GpsFlashWrite( file, offset + length );
			}

			return new GpsFlashCheck( file );
		}
	}

	public class GpsFlashCheck : GpsFirmTx {
		public uint fwlen;

		public override UInt16 MSG => 0x090D;

		public GpsFlashCheck() {
		}

		public GpsFlashCheck( GpsFirmware file ) {
			SetFile( file );
		}

		/// <summary>
		/// The check skips the first four bytes, which still hold the 0xFFFFFFFF sent by the first
		/// chunk.
		/// </summary>
		protected override void SetFile( GpsFirmware value ) {
			base.SetFile( value );

			if( value != null ) {
				offset = value.addr + 4;
				fwlen = value.length - 4;
			}
		}

		public override void Parse( byte[] data ) {
			offset = ARR.getu( data, 0 );
			pkt.conf = ARR.getb( data, 4 ) == 1 ? PacketCode.UbxAck : PacketCode.UbxNak;
		}

		public override void Build( Stream s ) {
			ARR.writeu( s, offset );
			ARR.writeu( s, fwlen );
		}

		public override string ToString() {
			return "";
		}

		public override bool Accepts( Packet rx ) {
			var p = rx as UbxPacket;

			if( p == null || p.msg != Packet.msg ) {
				return false;
			}

			// Any reply with the same message id and a positive confirmation completes the check.
			return rx.conf > 0;
		}

		public override GpsFirmTx CreateNext() {
			return new GpsFlashWrite( file, file.addr, 4 );
		}
	}
}
