/*
 * Sends firmware one block at a time, and each step builds the next until a FirmClose. A block may
 * also ask the device to copy a range it already holds. That range is chosen by matching the
 * file's block table against the device's reported blocks by id, version, checksum and end
 * address. Accepts checks the device's echo against what Build sent.
 */
using System.IO;
using Solvario;
using SU = Solvario.STR;

namespace Level
{
  public class FirmWrite :FirmTx
  {
    public uint     copyAddr;
    public uint     copySize;
    public ushort   dataCrc;
    public ushort   copyCrc;

    public override SERVICE SERVICE { get { return SERVICE.writeFWS; } }

    public FirmWrite () :base ()
    {
    }

    public FirmWrite (FirmFile file, uint off) :base ()
    {
      SetFile (file);

      offset = off;
    }

    public FirmWrite (byte [] data, int doff, uint off) :base ()
    {
      this.data = data;
      this.doff = doff;

      offset = off;
    }

    public override void Build (Stream s)
    {
      s.bigu (offset);
      s.bigw (Length);
      // The checksums are set only here, so Accepts gives a correct answer only after Build has
      // run.
      int off = RealOffset;
      s.Write (data, off, length);
      dataCrc = CRC.crc16c (data, off, length);

      if (copySize == 0)
        return;
      s.bigu (copyAddr);
      s.bigu (copySize);
      // The copy checksum covers the file bytes right after this block, which is the range the
      // device copies instead of receiving.
      copyCrc = CRC.crc16c (data, off + length, (int) copySize);
    }

    public override FirmTx CreateNext ()
    {
      var start = (uint) RealOffset;
      // Once this block and its copy range reach the end of the data, the next step closes the
      // transfer and asks the device to reconnect.
      if (Length + start + copySize >= data.Length) // end of file
      {
        return new FirmClose (file, true) { fwState = fwState }; // Wait, then Close-and-reconnect
      }

      start += length + copySize;
      var next = new FirmWrite (file, start) { fwState = fwState };
      next.maxlen = maxlen;
      start += next.Length;

      // decide if there's copy-op/s involved
      if (start >= data.Length || fwState == null || fwState.fwBlocks == null || file.blks == null)
          return next;

      start += file.fwBase; // now both addresses are aboslute, not file-relative
      // Finds the file block that starts right after the next block. If the device reports no
      // block with the same id, the search stops and no copy is added.
      for (int j = 0 ; j < file.blks.Length ; )
      {
        var b1 = file.blks [j++];
        if (b1.addr != start)
          continue;

        for (int i = 0 ; i < fwState.fwBlocks.Length ; )
        {
            var b0 = fwState.fwBlocks [i++];
            if (b0.id != b1.id)
              continue;

// Mind you, the condition b0.ver > b1.ver is not only absent but actually opposite
// when it comes to re-used block since those carry 00 which happens > 3.00
            if (b0.ver != b1.ver || b0.crc != b1.crc)
              return next;

            var e0 = (i == fwState.fwBlocks.Length) ? fwState.fwAddr + fwState.fwSize : fwState.fwBlocks [i].addr;
            var e1 = (j == file.blks.Length) ? file.fwBase + file.fwLength : file.blks [j].addr;
            if (e0 != e1)
              return next;
            next.copyAddr = b0.addr;
            // Extends the copy over the following block pairs for as long as they keep matching.
            while (j < file.blks.Length && i < fwState.fwBlocks.Length)
            {
              b1 = file.blks [j++];
              b0 = fwState.fwBlocks [i++];
              if (b0.id != b1.id || b0.ver != b1.ver || b0.crc != b1.crc)
                break;
              var ee0 = (i == fwState.fwBlocks.Length) ? fwState.fwAddr + fwState.fwSize : fwState.fwBlocks [i].addr;
              var ee1 = (j == file.blks.Length) ? file.fwBase + file.fwLength : file.blks [j].addr;
              if (ee0 != ee1)
                break;
              e0 = ee0;
            }
            // For example, copyAddr 0x8000 and a run ending at 0xC000 give copySize 0x4000.
            next.copySize = e0 - next.copyAddr;
            return next; // only one outer iteration has to do

        } // for i
        break;

      } // for j
      return next;
    }

    public override bool Accepts (Packet rx)
    {
      // An out-of-order reply whose second byte is 2 and first byte is 1 lists three offsets, each
      // built by adding a length to the one before. This block is accepted only if its offset is
      // none of them. Any other first byte is accepted as is.
      if (rx.ConfCode == PacketCode.OutOfOrder && rx.data [1] == 2)
      {
        if (rx.data [0] != 1)
          return true;

        var at1 = ARR.bigu (rx.data, 2);
        var at2 = at1 + ARR.bigu (rx.data, 6);
        var at3 = at2 + ARR.bigu (rx.data, 10);

        return offset != at1 && offset != at2 && offset != at3;
      }

      var r = rx.payload as FirmReply;
      return r != null &&
        r.offset == offset &&
        r.length == length &&
        r.copyAddr == copyAddr &&
        r.copySize == copySize &&
        r.dataCrc == dataCrc &&
        r.copyCrc == copyCrc;
    }

    public override string ToString ()
    {
      if (copySize != 0)
        return SU.Invariant ("offset: {0:X6} size {1,3:F1}k crc {2:X4}\r\ncopy:   {3:X6} size {4,3:F0}k crc {5:X4}",
          offset, length / 1024.0, dataCrc,
          copyAddr, copySize / 1024.0, copyCrc);
      else if (length >= 1024)
        return SU.Invariant ("offset: {0:X6} size {1,3:F1}k crc {2:X4}",
          offset, length / 1024.0, dataCrc);
      else
        return SU.Invariant ("offset: {0:X6} size {1,4:D} crc {2:X4}",
          offset, length, dataCrc);
    }
  }
}
