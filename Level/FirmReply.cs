/*
 * Decodes the device's answer to a firmware write block: the block's offset, length and checksum,
 * plus an optional copy range. FirmWrite.Accepts compares these fields one by one with what it
 * sent.
 */
using Solvario;
using SU = Solvario.STR;

namespace Level
{
  public class FirmReply :Payload.Rx
  {
    public     uint   offset;  // block address in device's memory
    public     ushort length;  // block length
    public     ushort dataCrc; // block checksum (if the entire
    public     uint   copyAddr;
    public     uint   copySize;
    public     ushort copyCrc;
    // packet's ConfCode is True)


    public override void Parse (byte [] data)
    {
      offset  = ARR.bigu (data, 0);
      length  = ARR.bigw (data, 4);
      dataCrc = ARR.bigw (data, 6);
      // A reply of eight bytes or fewer carries no copy range, so the copy fields keep their zero
      // defaults. ToString reads copySize zero as no copy.
      if (data.Length <= 8)
        return;

      copyAddr = ARR.bigu (data, 8);
      copySize = ARR.bigu (data, 12);
      copyCrc  = ARR.bigw (data, 16);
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
