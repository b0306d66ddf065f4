/*
 * Requests a byte range of a numbered file and decodes the reply, which either states a range or
 * carries the bytes themselves. The reply's service code is one of four values; IsFirst and IsLast
 * read its low two bits.
 */
using System.IO;
using Solvario;
using SU = Solvario.STR;

namespace Level
{
  public class GetFile :Payload
  {
    public uint           fileId;
    public uint           offset;
    public uint           length;
    public byte []        data;

    const short gfFirstCode = 0xC0;
    const short gfLastCode  = 0xC3;

    public override SERVICE SERVICE { get { return SERVICE.gfOne; } }

    public bool IsFirst { get { return ((byte) pkt.service & 1) != 0; } }
    public bool IsLast { get { return ((byte) pkt.service & 2) != 0; } }

    public GetFile () :base ()
    {
    }

    public GetFile (uint fileId, uint offset, uint length) :base ()
    {
      this.fileId = fileId;
      this.offset = offset;
      this.length = length;
    }

    public override void Build (Stream s)
    {
      s.bigu (fileId);
      s.bigu (offset);
      s.bigu (length);
    }

    public override void Parse (byte [] data)
    {
      fileId = ARR.bigu (data, 0);
      offset = ARR.bigu (data, 4);

      // The third field is read as a length only for ids below 0xFF000000 that arrive on a Com
      // link whose local port is under 100. Otherwise the bytes after the offset are taken as
      // data, and length becomes their count, or zero when there are none.
      if (fileId < 0xFF000000 &&
        pkt != null &&
        pkt.link is Link.Com &&
        ((Link.Com) pkt.link).LocalPort < 100)
      {
        length = ARR.bigu (data, 8);
      }
      else
      {
        length = 0;
        if (data.Length > 8)
        {
          this.data = new byte [length = (uint) (data.Length - 8)];
          ARR.copy (data, 8, this.data, 0, (int) length);
        }
      }
    }

    public override string ToString ()
    {
      return SU.Invariant ("fileId: {0:X8} range: {1:D}+{2:D} ", fileId, offset, length);
    }

    public override bool Accepts (Packet rx)
    {
      var code = (short) rx.service;
      return code >= gfFirstCode &&
      code <= gfLastCode;
    }
  } // GetFile
}
