/*
 * Reads a range of an extra file: the request sends a start and a size, and the reply echoes both,
 * followed by the data.
 */
using System.IO;
using Solvario;
using SU = Solvario.STR;

namespace Level
{
  public class XfRead :Payload
  {
    public ushort at, sz;
    public byte [] data;

    public override SERVICE SERVICE { get { return SERVICE.xfRead; } }

    public XfRead () :base ()
    {
    }

    public XfRead (uint at, uint sz) :base ()
    {
      this.at = (ushort) at;
      this.sz = (ushort) sz;
    }

    public override void Build (Stream s)
    {
      s.bigw (at);
      s.bigw (sz);
    }

    public override void Parse (byte [] data)
    {
      at = ARR.bigw (data, 0);
      sz = ARR.bigw (data, 2);
      // The copy length comes from the reply's size field, so the reply must hold at least sz
      // bytes after its four-byte header.
      ARR.copy (data, 4, this.data = new byte[sz], 0, sz);
    }

    public override bool Accepts (Packet rx)
    {
      if (rx.service != SERVICE.xfRead)
        return false;
      // A False confirmation for this service is accepted without checking its payload.
      if (rx.conf == PacketCode.False)
        return true;
      return rx.payload is XfRead pl && pl.at == at;
    }

    public override string ToString ()
    {
      return SU.Invariant ("offset: {0:X4} size {1}", at, sz);
    }
  }
}
