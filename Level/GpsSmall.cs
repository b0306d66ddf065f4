/*
 * Decodes a compact position record of at least 12 bytes (packed time, 24-bit latitude and
 * longitude, speed, course and an io byte) and prints it.
 */
using System;
using System.Text;
using Solvario;

namespace Level {
	public class GpsSmall : Payload.Rx {
		public DateTime time;
		public double lat;
		public double lon;
		public float speed;
		public float course;
		public bool valid;
		public byte io;

		public override void Parse( byte[] data ) {
			if( data.Length < 12 ) {
				bad = true;
				return;
			}

			time = Packet.ConvertP2Time( ARR.bigu( data, 0 ) );

			int i = ARR.big3i( data, 4 );
			int j = ARR.big3i( data, 7 );
			valid = i < 0;

			// A negative latitude marks a valid position. Unless bit 22 is also set, masking to 23
			// bits makes it positive. Each unit is 0.000025°, so 2,000,000 gives 50.0°.
			if( valid && (i & 0x400000) == 0 ) {
				i &= 0x7FFFFF;
			}

			lat = i * 0.000025;
			lon = j * 0.000025;

			speed = data[10];
			// Course is stored in 2° steps.
			course = data[11] << 1;
			io = ARR.getb( data, 12 );
		}

		public override string ToString() {
			if( bad ) {
				return "CORRUPTED";
			}

			var sb = new StringBuilder();
			STR.add( sb, "time:   {0:yyyy-MM-dd HH:mm:ss}", time ).AppendLine();

			if( !valid ) {
				sb.AppendLine( "pos:    invalid" );
			}
			else {
				STR.add( sb, "pos:    {0:F6}° {1:F6}°", lat, lon ).AppendLine();
				STR.add( sb, "speed:  {0:F1} km/h course: {1:0}°", speed, course ).AppendLine();
			}

			STR.add( sb, "io:     " );
			for( byte k = 1; k != 0; k <<= 1 ) {
				sb.Append( ( io & k ) != 0 ? '1' : '0', 1 );
			}

			return sb.ToString();
		}
	}
}
