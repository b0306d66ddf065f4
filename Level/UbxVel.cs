/*
 * Parse reads nine values at four-byte steps from offset 0 to 32 of a NAV-VELNED payload; ToString
 * shows only the speeds and the course.
 */
using Solvario;

namespace Level
{
	/// <summary>
	/// Velocity Solution
	///   タグ: NAV-VELNED
	///  用途: 移動速度と方向
	/// </summary>
	[Payload("NAV-VELNED")]
	public class UbxVel : UbxNav
	{
		public int n, e, d;
		public uint spd3D, gspd;
		public int course;
		public uint sacc, cacc;

		public override void Parse(byte[] data)
		{
			tow = data.getu(0);
			n = data.geti(4);
			e = data.geti(8);
			d = data.geti(12);
			spd3D = data.getu(16);
			gspd = data.getu(20);
			course = data.geti(24);
			sacc = data.getu(28);
			cacc = data.getu(32);
		}

		public override string ToString()
		{
			// Speeds are scaled by 0.036 and course by 1e-5, so gspd 1000 shows 36.0 and course
			// 9000000 shows 90.0; ground speed comes before 3D speed.
			return STR.Invariant("speed: {0:F1}/{1:F1} course: {2:F1}", gspd * 0.036, spd3D * 0.036, course * 1e-5);
		}
	}
}
