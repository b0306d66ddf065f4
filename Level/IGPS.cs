/*
 * Unpacks a receiver status payload by copying raw bytes straight into a row of structs in order:
 * position, dilution, solution, velocity, UTC time, a driver flag word and three fixed-width
 * version strings. The software version string is then packed into a major/minor word. ToString
 * converts the integer units into degrees, metres and km/h.
 */
using System;
using System.Globalization;
using System.Text;
using Solvario;

#pragma warning disable 649

namespace Level {
	public unsafe class IGPS : Payload.X {
		public struct POSLLH {
			public uint tow;
			public int lon;
			public int lat;
			public int geo;
			public int alt;
			public uint hacc;  // mm
			public uint vacc;  // mm
		}

		public struct DOP {
			public uint tow;
			public ushort g;  // 0.01
			public ushort p;
			public ushort t;
			public ushort v;
			public ushort h;
			public ushort n;
			public ushort e;
			public ushort _r;
		}

		public struct SOL {
			public uint tow;
			public int frac;
			public ushort week;
			public byte fix;
			public byte flg;
			public int x;
			public int y;
			public int z;
			public uint pacc;  // cm
			public int vx;
			public int vy;
			public int vz;
			public uint sacc;  // cm/s
			public ushort pdop;  // 0.01
			public byte _r1;
			public byte sat;
			public uint _r2;
		}

		public struct VELNED {
			public uint tow;
			public int n;
			public int e;
			public int d;
			public uint speed3D;
			public uint gspeed;
			public int course;  // 1e-5 deg
			public uint sacc;
			public uint cacc;
		}

		public struct TIMEUTC {
			public uint tow;
			public uint tacc;
			public int nano;
			public ushort year;
			public byte month;
			public byte day;
			public byte hour;
			public byte min;
			public byte sec;
			public byte flg;
		}

		public struct VER {
			public fixed char sw[30];
			public fixed char hw[10];
			public fixed char ex[30];
		}

		public POSLLH pos;
		public DOP dop;
		public SOL sol;
		public VELNED vel;
		public TIMEUTC utc;
		public uint drvflg;
		public VER ver;

		public string sw;
		public string hw;
		public string ex;
		public ushort swWord;
		public ushort hwWord;

		public override void Parse( byte[] data ) {
			int offset = 0;
			// Each block is copied byte for byte using sizeof of its struct, so field order and
			// widths must match the payload. The blocks start at offsets 0, 28, 48, 100 and 136,
			// the flag word is at 156 and the version text is at 160.
			fixed( POSLLH* p = &pos ) {
				ARR.copy( data, offset, p, sizeof( POSLLH ) );
			}
			offset += sizeof( POSLLH );

			fixed( DOP* p = &dop ) {
				ARR.copy( data, offset, p, sizeof( DOP ) );
			}
			offset += sizeof( DOP );

			fixed( SOL* p = &sol ) {
				ARR.copy( data, offset, p, sizeof( SOL ) );
			}
			offset += sizeof( SOL );

			fixed( VELNED* p = &vel ) {
				ARR.copy( data, offset, p, sizeof( VELNED ) );
			}
			offset += sizeof( VELNED );

			fixed( TIMEUTC* p = &utc ) {
				ARR.copy( data, offset, p, sizeof( TIMEUTC ) );
			}
			offset += sizeof( TIMEUTC );

			drvflg = ARR.getu( data, offset );
			offset += sizeof( uint );

			fixed( VER* p = &ver ) {
				// The version area is read as three strings from 30-, 10- and 30-byte slots.
				ARR.copy( data, offset, p, 70 );
				sw = ARR.str( data, offset );
				offset += 30;
				hw = ARR.str( data, offset );
				offset += 10;
				ex = ARR.str( data, offset );
				offset += 30;
			}

			// Version parsing runs only for a software string longer than one character, where
			// "7.03 (x)" gives 0x0703. hwWord is computed only inside this branch.
			if( sw.Length > 1 ) {
				var i = sw.IndexOf( '.' );

				if( i < 0 ) {
					i = sw.Length;
				}

				swWord = (ushort)( Byte.Parse( sw.Substring( 0, i ) ) << 8 );

				var j = sw.IndexOf( ' ' );
				i++;

				if( j < 0 ) {
					j = sw.Length;
				}

				if( j > i ) {
					swWord |= Byte.Parse( sw.Substring( i, j - i ) );
				}

				if( hw.Length > 1 ) {
					// The hardware string is read as hex: for "00080000", v is 0x80000 and hwWord
					// becomes 0x800 | 0x00 = 0x800.
					var v = UInt32.Parse( hw, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo );

					hwWord = (ushort)( ( v >> 8 ) | (byte)v );
				}
			}
		}

		public override string ToString() {
			var sb = new StringBuilder();

			if( !STR.IsEmptyOrNull( sw ) ) {
				sb.Append( "module: " ).Append( sw );

				if( !STR.IsEmptyOrNull( hw ) ) {
					sb.Append( " hw: " ).Append( hw );

					if( !STR.IsEmptyOrNull( ex ) ) {
						sb.Append( " ex: " ).Append( ex );
					}
				}

				sb.AppendLine();
			}

			sb.AppendFormat( "time:   {0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}",
					utc.year, utc.month, utc.day, utc.hour, utc.min, utc.sec ).AppendLine();

			// Position values are scaled by 1e-7 for degrees and 0.001 for metres, so a lat of
			// 481234567 prints as 48.123457.
			sb.AppendFormat( NumberFormatInfo.InvariantInfo, "pos:    {0:F6}° {1:F6}° {2:0} m ({3:0} m)",
					pos.lat * 1e-7, pos.lon * 1e-7, pos.alt * 0.001, pos.geo * 0.001 ).AppendLine();

			// Speeds are in cm/s and are converted to km/h for printing.
			sb.AppendFormat( NumberFormatInfo.InvariantInfo,
					"speed:  {0:F1} km/h ({1:F1} km/h) course: {2:0}° hdop: {3:F2} pdop: {4:F2}",
					vel.gspeed * 0.036, vel.speed3D * 0.036, vel.course * 1e-5, dop.h * 0.01, dop.p * 0.01 ).AppendLine();

			// hacc is taken as millimetres, and pacc and sacc as centimetres, and each is printed
			// in metres.
			sb.AppendFormat( NumberFormatInfo.InvariantInfo,
					"fix:    {0} sat: {1} hacc: {2:F2} m pacc: {3:F2} m sacc: {4:F2} m/s",
					sol.fix, sol.sat, pos.hacc * 0.001, sol.pacc * 0.01, sol.sacc * 0.01 ).AppendLine();

			return sb.ToString();
		}
	}
}
