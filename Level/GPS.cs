/*
 * Decodes an extended position record that adds altitude, geoid height, HDOP, a fix byte and a
 * satellite count to the base fields inherited from GpsSmall, then formats it as text. Records
 * under 40 bytes are flagged bad. The bytes from position 39 on hold either a tacho value or an io
 * byte plus a key string, depending on whether the packet's service is getGps.
 */
using System;
using System.Text;
using Solvario;

namespace Level {
	public class GPS : GpsSmall {
		public float alt;
		public float geo;
		public float hdop;
		public byte fix;
		public byte sat;
		public string key;
		public float tacho;

		public override void Parse( byte[] data ) {
			int n;
			int cb = data.Length;

			if( cb >= 40 ) {
				valid = data[31] != 0;

				if( valid ) {
					time = new DateTime( data[38] + 2000, data[37], data[36],
							data[0], data[1], data[2], ARR.bigw( data, 3 ) );

					// Whole degrees plus minutes divided by 60: byte 48 with 30.0 minutes gives
					// 48.5, and a nonzero hemisphere byte at 10 negates it.
					lat = data[5] + ARR.bigf( data, 6 ) * ( 1 / 60.0 );

					if( data[10] != 0 ) {
						lat = -lat;
					}

					lon = data[11] + ARR.bigf( data, 12 ) * ( 1 / 60.0 );

					if( data[16] != 0 ) {
						lon = -lon;
					}

					fix = data[17];
					sat = data[18];
					hdop = ARR.bigw( data, 19 ) * 0.01f;
					alt = ARR.bigf( data, 21 );
					geo = ARR.bigf( data, 26 );
					// A raw value of 1000 becomes 18.52, which ToString prints as km/h.
					speed = ARR.bigw( data, 32 ) * 0.01852f;
					course = ARR.bigw( data, 34 ) * 0.01f;
				}

				n = 39;

				if( pkt != null && pkt.service == SERVICE.getGps ) {
					tacho = ARR.bigf( data, n );
					io = 0;
					key = null;
				}
				else {
					io = data[n++];
					key = ARR.str( data, n, cb - n );
				}

				return;
			}

			bad = true;
		}

		public override string ToString() {
			if( bad ) {
				return "CORRUPTED";
			}

			var sb = new StringBuilder();

			if( !valid ) {
				STR.add( sb, "pos:    invalid" );
			}
			else {
				STR.add(
					STR.ln( STR.add(
						STR.ln( STR.add(
							STR.ln( STR.add( sb, "time:   {0:yyyy-MM-dd HH:mm:ss}", time ) ),
							"pos:    {0:F6}° {1:F6}° {2:0} m ({3:0} m)", lat, lon, alt, geo ) ),
						"speed:  {0:F1} km/h course: {1:0}° hdop: {2:F2}", speed, course, hdop ) ),
					"fix:    {0} sat: {1}", fix, sat );
			}

			if( pkt != null && pkt.service == SERVICE.getGps ) {
				STR.add( sb, " tacho: {0:F3} km", tacho );
			}
			else {
				STR.add( STR.ln( sb ), "io:     " );

				// The byte mask doubles until it overflows to zero, so all eight bits print lowest
				// first: io 0x05 prints 10100000.
				for( byte m = 1; m != 0; m <<= 1 ) {
					sb.Append( ( io & m ) != 0 ? '1' : '0', 1 );
				}

				if( !STR.IsEmptyOrNull( key ) ) {
					sb.AppendLine().AppendFormat( "key:    {0}", key );
				}
			}

			return sb.ToString();
		}
	}
}
