/*
 * Parse reads the MON-VER payload's three fixed-width strings, then packs sw and hw into the
 * 16-bit swWord and hwWord; ToString prints those strings.
 */
using System;
using Solvario;

namespace Level
{
	/// <summary>
	/// タグ: MON-*
	/// 用途: ハードウェアなどのメッセージ
	/// </summary>
	public abstract class UbxMon : Payload.Rx
	{
	}


	/// <summary>
	/// version
	/// </summary>
	[Payload("MON-VER")]
	public class UbxVer : UbxMon
	{
		public string sw;
		public string hw;
		public string ex;
		public ushort swWord;
		public ushort hwWord;

		public override void Parse(byte[] data)
		{
			sw = data.str(0, 30);
			hw = data.str(30, 10);
			ex = data.str(40, 30);
			int i = sw.IndexOf('.');
			if (i < 0) i = sw.Length;
			// The high byte is the number before the first '.', so "7.03 (1)" gives 0x0700, and
			// the low byte 3 then makes 0x0703.
			swWord = (ushort)(byte.Parse(sw.Substring(0, i)) << 8);
			int j = sw.IndexOf(' ');
			i++;
			if (j < 0) j = sw.Length;
			// With no '.', i ends up past the string's end, so the low byte stays 0.
			if (j > i) swWord |= byte.Parse(sw.Substring(i, j - i));
			uint v = uint.Parse(hw, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo);
			// hw is parsed as hex, so "00040007" gives 0x400 | 0x07 = 0x407.
			hwWord = (ushort)((v >> 8) | ((byte)v));
		}

		public override string ToString()
		{
			// The ex part is left out when that string is empty.
			return STR.Invariant(ex.Length == 0 ? "sw: {0} hw: {1}" : "sw: {0} hw: {1} ex: {2}", sw, hw, ex);
		}
	}
}
