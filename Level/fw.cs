/*
 * Shared base for chained bulk transfers. It holds the whole file buffer, the current offset and
 * the block length, and leaves CreateNext to each step, which returns the following step or null.
 * FirmTx adds the device's reported firmware state and takes its size and data from the firmware
 * file.
 */
using System;
using System.IO;
using Solvario;
using SU = Solvario.STR;

namespace Level
{
  public abstract class BulkTx<F, B> :Payload.Tx where B :BulkTx<F, B>
  {
    protected internal F file;   // fw or xt
    protected internal uint    offset; // actual offset
    protected internal uint    size;   // total size of data
    protected internal ushort  length; // current block length
    protected internal ushort  maxlen; // current block maxlen
    protected internal byte [] data;   // entire file contents
    protected internal int     doff = -1; // file-data starts here

    public F File
    {
      get { return file; }
      set { if ((object) file != (object) value) SetFile (value); }
    }

    public uint Size { get { return size; } }

    public uint Offset
    {
      get { return offset; }
      set { offset = value; }
    }

    public ushort Length {
      get {
        if (data == null)
          return 0;
        return GetLength ();
      }
      set {
        length = value;
      }
    }

    public ushort MaxLength
    {
      get { return maxlen; }
      set { maxlen = value; }
    }

    public byte [] Data
    {
      get { return GetData (); }
      set { data = value; }
    }

    public int DataOffset
    {
      get { return doff; }
      set { doff = value; }
    }

    public int RealOffset
    {
      // When no explicit data offset is set, the buffer position is the low 20 bits of offset, so
      // offset 0x108000 reads from position 0x08000.
      get { return doff < 0 ? ((int) offset & 0x000FFFFF) : doff; }
    }

    protected virtual byte [] GetData () { return data; }

    protected virtual void SetFile (F value)
    {
      file = value;
      if (value != null)
      {
        size = 0;
        offset = 0;
        length = 0;
        data = null;
        doff = -1;
      }
    }

    protected virtual ushort GetLength ()
    {
      int  off = RealOffset;
      // The block size is maxlen, or 512 when maxlen is zero. It rises to 1024 when the packet's
      // security protocol is neither Stream nor GB060, and it is then capped at the bytes left:
      // with 300 bytes left, the block is 300.
      uint len = maxlen != 0 ? maxlen : 512u;

      if (maxlen == 0 && pkt != null)
      {
        var sec = pkt.Security;
        if (sec != null && sec.Protocol != PROTOCOL.Stream && sec.Protocol != PROTOCOL.GB060)
          len = 1024;
      }
      var max = (ushort) Math.Min (len, (uint) (data.Length - off));

      // A length that is already set is kept unless it exceeds that cap, so the first computed
      // value stays for this step.
      if (length == 0 || (length > max))
        length = max;

      return length;
    }

    public abstract B CreateNext ();
  }

  public abstract class FirmTx :BulkTx<FirmFile, FirmTx>
  {
    public FirmState fwState;

    protected override void SetFile (FirmFile value)
    {
      file = value;
      if (value != null)
      {
        size = value.Size;
        offset = 0;
        length = 0;
        data = value.data; // yeah I know it's a friend
        doff = -1;
      }
    }
  }
}
