/*
 * Parse fills time of week, accuracy, signed nanoseconds and the calendar fields from fixed
 * payload offsets 0 to 19; ToString shows flg in hex, then the time and the date.
 */
using Solvario;

namespace Level
{
	/// <summary>
	/// UTC
	///   タグ: NAV-TIMEUTC
	///  用途: 協定世界時
	/// </summary>
	[Payload("NAV-TIMEUTC")]
	public class UbxUtc : UbxNav
	{
		public uint tacc; // ns
		public int nano;
		public ushort year;
		public byte month, day, hour, min, sec;
		public byte flg;
		public override void Parse(byte[] data)
		{
			tow = data.getu(0);
			tacc = data.getu(4);
			nano = data.geti(8);
			year = data.getw(12);
			month = data.getb(14);
			day = data.getb(15);
			hour = data.getb(16);
			min = data.getb(17);
			sec = data.getb(18);
			flg = data.getb(19);
		}

		public override string ToString()
		{
			// The date prints as day.month.year: day and month are space-padded to width 2, and
			// the year is zero-padded to 4.
			return STR.Invariant("({0:X2}) {1:D2}:{2:D2}:{3:D2} {4,2:D}.{5,2:D}.{6:D4}", flg, hour, min, sec, day, month, year);
		}
	}
}
