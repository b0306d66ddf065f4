/*
 * Decodes the device's report of its current firmware in three parts: a fixed 24-byte header, an
 * optional block table, and up to three strings, each followed by one extra byte.
 * FirmWrite.CreateNext reads fwBlocks, fwAddr and fwSize to find blocks the device already holds,
 * which can be copied instead of sent again.
 */
using Solvario;
using SU = Solvario.STR;

namespace Level
{
  public class FirmState :Payload.Rx
  {
    public     uint   openSize; // fw size on device
    public     uint   fwAddr;   // load address
    public     uint   fwSize;   // image length
    public     ushort fwMajor;  // major version
    public     ushort fwMinor;  // minor version
    public     ushort fwBeta;   // CDMA + GSM
    public     ushort fwSum;    // checksum
    public     ushort hwMajor;  // module id
    public     ushort hwMinor;  // module hcode
    public string fwName = string.Empty;
    public string fwVersion = string.Empty;
    public string fwTime = string.Empty;
    public FirmBlkInfo[] fwBlocks;


    public override void Parse (byte [] data)
    {
      openSize = ARR.bigu (data,  0);
      fwAddr   = ARR.getu (data,  4);
      fwSize   = ARR.getu (data,  8);
      fwMajor  = ARR.getw (data, 12);
      fwMinor  = ARR.getw (data, 14);
      fwBeta   = ARR.getw (data, 16);
      fwSum    = ARR.getw (data, 18);
      hwMajor  = ARR.getw (data, 20);
      hwMinor  = ARR.getw (data, 22);
      // A 24-byte reply holds only the header, so fwBlocks stays null and the strings stay empty.
      if (data.Length <= 24)
        return;

      int p = 24;

      {
        var list = new System.Collections.Generic.List<FirmBlkInfo> ();
        FirmBlkInfo fi = new FirmBlkInfo ();

        // Reads 8-byte entries (address, id, version, checksum) from offset 24 up to 152, which
        // allows at most 16 entries. An entry with id 0 ends the table and is kept as its last
        // element.
        while (p < 152)
        {
          fi.addr = ARR.getu (data, p + 0);
          fi.id   = ARR.getb (data, p + 4);
          fi.ver  = ARR.getb (data, p + 5);
          fi.crc  = ARR.getw (data, p + 6);
          list.Add (fi);
          p += 8;
          if (fi.id == 0)
            break;
        }

        // A table holding only the terminating entry leaves fwBlocks null, and CreateNext treats
        // that as having no block information.
        if (list.Count > 1)
          fwBlocks = list.ToArray ();
      }

      // Each string moves p past its length plus one byte. A reply that ends after the table
      // leaves the strings empty.
      if (data.Length <= p)
        return;
      fwName = ARR.str (data, p);
      p += 1 + fwName.Length;

      fwVersion = ARR.str (data, p);
      p += 1 + fwVersion.Length;

      fwTime = ARR.str (data, p);
      p += 1 + fwTime.Length;
    }

    public override string ToString ()
    {
      if (fwName == null)
        return SU.Invariant ("inSize: {0}\r\nfwAddr: {1:X6} size {2:F1}k\r\nfwVer:  {3}.{4:D2}.{5:D3}",
          openSize, fwAddr, fwSize / 1024.0, fwMajor, fwMinor, fwBeta);
      else
        return SU.Invariant ("inSize: {0}\r\nfwAddr: {1:X6} size {2:F1}k\r\nfwVer:  {3}.{4:D2}.{5:D3} ({6} {7} {8})",
          openSize, fwAddr, fwSize / 1024.0, fwMajor, fwMinor, fwBeta, fwName, fwVersion, fwTime);
    }

    public string FirmVerStr ()
    {
      if (!fwTime.IsEmptyOrNull ())
        return $"{Versions.FirmVerStr ((uint) fwMajor, (uint) fwMinor, (uint) fwBeta)} ({fwTime})";
      else
        return Versions.FirmVerStr ((uint) fwMajor, (uint) fwMinor, (uint) fwBeta);
    }
  }
}
