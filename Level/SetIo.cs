/*
 * Outgoing command carrying a single io byte.
 */
using System.IO;
using System.Text;
using Solvario;

namespace Level
{
  public class SetIo: Payload.Tx
  {
    public byte io;
    public override SERVICE SERVICE { get { return SERVICE.setIO; } }

    public SetIo() {}
    public SetIo(byte io) { this.io = io; }

    public override void Build(Stream s)
    {
      s.b(io);
    }
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      // Lowest bit first; the byte k wraps to 0 after bit 7, which ends the loop, so io 0x03
      // prints 11000000.
      for(byte k = 1;  k != 0;  k <<= 1) sb.Append((io & k) == 0 ? '0' : '1');
      return sb.ToString();
    }
  }
}
