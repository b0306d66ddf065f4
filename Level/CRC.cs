namespace Level
{
/// <summary>
/// Checksums of the unit protocol: crc16c is CRC-16/XMODEM (poly 0x1021, init 0, MSB first),
/// crc32 is the zlib CRC-32 (a previous result chains as seed), crc8d the Dallas/1-Wire CRC8.
/// </summary>
public static class CRC
	{
	static readonly ushort[] t16 = T16();
	static readonly uint[] t32 = T32();
	static ushort[] T16() { var t = new ushort[256]; for (int i = 0; i < 256; i++) { int c = i << 8; for (int k = 0; k < 8; k++) c = (c & 0x8000) != 0 ? (c << 1) ^ 0x1021 : c << 1; t[i] = (ushort)c; } return t; }
	static uint[] T32() { var t = new uint[256]; for (uint i = 0; i < 256; i++) { uint c = i; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? (c >> 1) ^ 0xEDB88320 : c >> 1; t[i] = c; } return t; }

	public static ushort crc16c(byte b, ushort seed) { return (ushort)((seed << 8) ^ t16[(byte)(seed >> 8) ^ b]); }
	public static ushort crc16c(byte[] data) { return crc16c(data, 0, data.Length, 0); }
	public static ushort crc16c(byte[] data, int off, int len) { return crc16c(data, off, len, 0); }
	public static ushort crc16c(byte[] data, int off, int len, ushort seed) { for (int i = off, e = off + len; i < e; i++) seed = (ushort)((seed << 8) ^ t16[(byte)(seed >> 8) ^ data[i]]); return seed; }

	public static uint crc32(byte[] data, int off, int len) { return crc32(data, off, len, 0); }
	public static uint crc32(byte[] data, int off, int len, uint seed) { uint c = ~seed; for (int i = off, e = off + len; i < e; i++) c = t32[(byte)(c ^ data[i])] ^ (c >> 8); return ~c; }

	/// <summary>1-Wire CRC8 (poly x^8+x^5+x^4+1, reflected) of the low n bytes of v, byte 0 first.</summary>
	public static byte crc8d(ulong v, int n) { byte c = 0; for (int i = 0; i < n; i++, v >>= 8) { c ^= (byte)v; for (int k = 0; k < 8; k++) c = (byte)((c & 1) != 0 ? (c >> 1) ^ 0x8C : c >> 1); } return c; }
	}
}
