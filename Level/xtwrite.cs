/*
 * Transfers an extra file in steps: XfOpen, then XfWrite blocks, then XfClose, with offsets
 * written as 16 bits. XfOpen sends the size, and each XfWrite sends its offset and data and
 * records a checksum. XfState decodes the size the device reports.
 */
using System.IO;
using Solvario;
using SU = Solvario.STR;

namespace Level
{
  public abstract class XtraTx :BulkTx<XtraFile, XtraTx>
  {
    protected override void SetFile (XtraFile value)
    {
      file = value;
      if (value != null)
      {
        data = value.data;
        // Unlike the firmware base, this one takes size from the data length, so the file must
        // already hold data.
        size = (uint) data.Length;
        offset = 0;
        length = 0;
        doff = -1;
      }
    }
  }

  public class XfOpen :XtraTx
  {
    public override SERVICE SERVICE { get { return SERVICE.xfOpen; } }

    public XfOpen () :base ()
    {
    }

    public XfOpen (XtraFile file) :base ()
    {
      SetFile (file);
    }

    public override void Build (Stream s)
    {
      s.bigw ((ushort) Size);
    }

    public override string ToString ()
    {
      return SU.Invariant ("size:   {0}", this.Size);
    }

    public override XtraTx CreateNext ()
    {
      return new XfWrite (file, 0);
    }
  }

  public class XfState :Payload.Rx
  {
    public ushort size;

    public override void Parse (byte [] data)
    {
      size = ARR.bigw (data, 0);
    }

    public override string ToString ()
    {
      return SU.Invariant ("size:   {0}", size);
    }
  }

  public class XfWrite :XtraTx
  {
    public ushort crc;

    public override SERVICE SERVICE { get { return SERVICE.xfWrite; } }

    public XfWrite () :base ()
    {
    }

    public XfWrite (XtraFile file, uint off) :base ()
    {
      SetFile (file);

      offset = off;
    }

    public XfWrite (byte [] data, int doff, uint off) :base ()
    {
      this.data = data;
      this.doff = doff;

      offset = off;
    }


    public override void Build (Stream s)
    {
      s.bigw ((ushort) offset);
      var dst = RealOffset;
      // Reading Length here fixes the block length, which the checksum below then reuses.
      s.Write (data, dst, Length);

      crc = CRC.crc16c (data, dst, length);
    }

    public override XtraTx CreateNext ()
    {
      // The next block starts at offset plus this block's length. For example, 1000 bytes with
      // 512-byte blocks give writes at 0 and 512, followed by a close.
      if (Length + RealOffset < data.Length)
        return new XfWrite (file, offset + length);
      else
        return new XfClose (file);
    }

    public override string ToString ()
    {
      return SU.Invariant ("offset: {0:X4} size {1:D} crc: {2:X4}",
        offset, Length, crc);
    }
  }
}
