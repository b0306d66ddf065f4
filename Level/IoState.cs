/*
 * Decodes an incoming I/O state report laid out at fixed offsets, and prints its io and hw bytes
 * bit by bit.
 */
using Solvario;

namespace Level
{
  public class IoState: Payload.Rx
  {
    public byte io;
    public byte hw;
    public byte g0;
    public uint[] cntr = new uint[8];        // 8 counters
    public Flags32 G;
    public Flags32 M;
    public Flags32 S;
    public Flags32 F;
    public byte[] xios;

    public override void Parse(byte[] data)
    {
      io = ARR.getb(data, 0);
      hw = ARR.getb(data, 1);
      g0 = ARR.getb(data, 4);
      for (int i = 0; i < 8; ++i)
        cntr[i] = ARR.bigu(data, 5 + 4*i);
      G = (Flags32)ARR.bigu(data, 37);
      M = (Flags32)ARR.bigu(data, 41);
      S = (Flags32)ARR.bigu(data, 45);
      F = (Flags32)ARR.bigu(data, 49);
      // Bytes past offset 53 go to xios; otherwise xios keeps its previous value, which is null on
      // a fresh object.
      if (data.Length <= 53) return;
      xios = new byte[data.Length - 53];
      System.Array.Copy(data, 53, xios, 0, xios.Length);
    }
    public override string ToString()
    {
      // Bits are listed lowest first in groups of five, two and one, so io 0x05 prints as
      // 10100-00-0.
      return STR.Invariant(
        "io:     {0:D}{1:D}{2:D}{3:D}{4:D}-{5:D}{6:D}-{7:D}\r\n"
      + "hw:     {8:D}{9:D}{10:D}{11:D}{12:D}-{13:D}{14:D}-{15:D}",
        io&1,io>>1&1,io>>2&1,io>>3&1,io>>4&1,io>>5&1,io>>6&1,io>>7&1,  hw&1,hw>>1&1,hw>>2&1,hw>>3&1,hw>>4&1,hw>>5&1,hw>>6&1,hw>>7&1);
    }
  }
}
