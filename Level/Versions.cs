/*
 * Parses a version report whose length decides how much is known. The short form has face and cfg
 * only. The extended form (v21) adds product id, hardware, boot and firmware numbers, and when
 * check is zero it adds a check range, which the v4 form extends with gaps, GPS versions and GSM
 * strings. Parse sets bad on layouts it cannot read, and ToString and Info then print CORRUPTED.
 * The nested ID subclass fills the same fields from a different fixed layout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solvario;

namespace Level
{
  public class Versions: Payload.Rx
  {
    public UInt16 face;
    public UInt16 cfg;
    public bool v21;
    public UInt16 cfgex;
    public ProductId ptid;
    public UInt32 hwlong;    // major:24+minor:8
    public UInt32 hwmajor;
    public byte hwminor;
    public UInt16 bootmajor;
    public UInt16 bootminor;
    public UInt16 fwmajor;
    public UInt16 fwminor;
    public UInt16 fwbeta;
    public UInt16 check;
    public UInt32 lomajor;
    public byte lominor;
    public UInt32 himajor;
    public UInt32 himinor;
    public bool v4;
    public UInt16[] gaps;
    public UInt16 gpsSw;
    public UInt16 gpsHw;
    public UInt16 gpsEx;
    public string gmi;       // Manufacturer Identification
    public string gmr;       // Model Revision Information
    public string gmm;       // Model Identification

    /// <summary>
    /// Major decides first and minor only on a tie, so 5.01 passes AtLeast(4, 9) and 4.08 fails it.
    /// </summary>
    public bool AtLeast(int major, int minor)
    {
      return fwmajor > major || (fwmajor == major && fwminor >= minor);
    }

    /// <summary>
    /// Only set for v4 reports. Any major above 4 qualifies; otherwise the minor alone decides,
    /// whatever the major.
    /// </summary>
    public bool KnowMarks   { get { return v4 && (fwmajor > 4 || fwminor >= 3); } }
    public bool KnowPswPfx  { get { return v4 && (fwmajor > 4 || fwminor >= 7); } }
    public bool NonPlc { get { return ptid.nonPlc; } }

    /// <summary>
    /// Switches on the low byte of the product id only, and ids not listed match no unit type.
    /// </summary>
    public bool CompatibleWith(UT utype)
    {
      switch ((byte)ptid)
      {
        case 1: case 2: case 3: case 79: return utype == UT.VT100 || utype == UT.GC73;
        case 72: case 73: case 75: case 197: return utype == UT.GC73;
        case 55: return utype == UT.GC55 || utype == UT.DAC55;
        case 76: case 198: return utype == UT.GC76;
        case 92: case 95: return utype == UT.GC92 || utype == UT.GC73;
      }
      return false;
    }

    public override void Parse(byte[] data)
    {
      int i = 0, n = data.Length;
      if (i + 4 <= n)
      {
        face = ARR.bigw(data, i);  i += 2;
        cfg  = ARR.bigw(data, i);  i += 2;
        // Four to 23 bytes is the short form: face and cfg only, with v21 left false and bad not
        // set.
        if (i + 20 > n)
          return;
        v21 = true;
        cfgex = ARR.bigw(data, i); i+= 2;
        ptid.combined = ARR.bigw(data, i); i+= 2;
        // Three bytes, most significant first, form hwmajor, and hwlong appends hwminor as its low
        // byte; bytes 00 16 9E with minor 2 give hwmajor 5790 and hwlong 0x169E02.
        hwmajor  = ((UInt32)data[i++]) << 16;  hwmajor |= ((UInt32)data[i++]) << 8;  hwmajor |= data[i++];
        hwminor  = data[i++];
        hwlong = (hwmajor << 8) | hwminor;
        bootmajor = ARR.bigw(data, i);  i += 2;
        bootminor = ARR.bigw(data, i);  i += 2;
        fwmajor = ARR.bigw(data, i);  i += 2;
        fwminor = ARR.bigw(data, i);  i += 2;
        fwbeta = ARR.bigw(data, i);  i += 2;
        check   = ARR.bigw(data, i);  i += 2;
        if (i + 4 <= n)
        {
          lomajor  = ((UInt32)data[i++]) << 16;  lomajor |= ((UInt32)data[i++]) << 8;  lomajor |= data[i++];
          lominor  = data[i++];
          if (check == 0)
          {
            // A zero check promises himajor and himinor, so their absence marks the report bad,
            // while a nonzero check skips everything after lominor.
            if (i + 4 > n)  { bad = true;  return; }
            himajor  = ((UInt32)data[i++]) << 16;  himajor |= ((UInt32)data[i++]) << 8;  himajor |= data[i++];
            himinor  = data[i++];
            // Ending right after himinor is the pre-v4 layout; v4 and the empty defaults are set
            // only when more bytes follow.
            if (i >= n)  return;
            v4 = true;
            gaps = TYPE<UInt16>.EmptyArray;
            gmi = string.Empty;  gmr = string.Empty;  gmm = string.Empty;
            // A leading zero word means no gaps. Otherwise words are read in groups of four until
            // a zero word, which the inner step consumes before the break.
            if (ARR.bigw(data, i) == 0)  i += 2;
            else
            {
              List<UInt16> w = new List<UInt16>(8);
              for (; i < n; i += 2)
              {
                UInt16 a = ARR.bigw(data, i);  i += 2;
                if (a == 0)  break;
                w.Add(a);
                w.Add(ARR.bigw(data, i));  i += 2;
                w.Add(ARR.bigw(data, i));  i += 2;
                w.Add(ARR.bigw(data, i));
              }
              gaps = w.ToArray();
            }
            if (i >= n)  return;
            gpsHw  = ARR.bigw(data, i);  i += 2;
            gpsSw  = ARR.bigw(data, i);  i += 2;
            gpsEx  = ARR.bigw(data, i);  i += 2;
            if (i >= n)  return;
            // Each string is followed by one terminating byte, so i moves past its length plus
            // one; strings not present keep their empty defaults.
            gmi = ARR.str(data, i);  i += gmi.Length + 1;
            if (i >= n)  return;
            gmr = ARR.str(data, i);  i += gmr.Length + 1;
            if (i >= n)  return;
            gmm = ARR.str(data, i);
          }
          return;
        }
      }
      bad = true;
    }

    public override string ToString()
    {
      if (bad)
        return "CORRUPTED";
      StringBuilder sb = new StringBuilder();
      if (!v21)
        sb.add("face:   {0:D}/{1:D2}", face, cfg);
      else
      {
        sb.add("fw:     {0} boot: {1:D}.{2:D2} face: {3:D}/{4:D2}.{5:D2}", FirmVerStr(fwmajor, fwminor, fwbeta), bootmajor, bootminor, face, cfg, cfgex).ln();
        sb.add("hw:     {0}/{1:D4}.{2:D2}", ptid, hwmajor, hwminor).ln();
        if (check == 0)
        {
          if (v4)
          {
            // In v4 each gap group sits between the low and high ends, for example
            // 0001.00..0002.03, 0003.00..0004.00 with one gap.
            sb.add("check:  {0:D4}.{1:D2}..", lomajor, lominor);
            int i = 0;
            while (i < gaps.Length)
              sb.add("{0:D4}.{1:D2}, {2:D4}.{3:D2}..", gaps[i++], gaps[i++], gaps[i++], gaps[i++]);
            sb.add("{0:D4}.{1:D2}", himajor, himinor);
          }
          else
            sb.add("check:  {0:D4}.{1:D2}..{2:D4}.{3:D2}", lomajor, lominor, himajor, himinor);
        }
        else
          sb.Append("chck:  unknown");
        if (v4)
        {
          if (gpsHw != 0)
          {
            // Each GPS word holds the major in the high byte and the minor in the low byte, so
            // 0x0102 prints as 1.02. Software is printed first, although Parse reads hardware
            // first.
            sb.AppendLine().add("gps:    {0:D}.{1:D2}/{2:D}.{3:D2}", gpsSw >> 8, gpsSw & 0xFF, gpsHw >> 8, gpsHw & 0xFF);
            if (gpsEx != 0)
              sb.add("/{0:D}.{1:D2}", gpsEx >> 8, gpsEx & 0xFF);
          }
          if (gmi != null && gmi.Length > 0)
            sb.AppendLine().add("gsm:    {0} {1} {2}", gmi, gmm, gmr);
        }
      }
      return sb.ToString();
    }
    /// <summary>
    /// The beta field picks a suffix letter by hundreds and shows the remainder as two digits: 0
    /// gives 4.07, 5 gives 4.07b05, 120 gives 4.07c20 and 250 gives 4.07d50.
    /// </summary>
    public static string FirmVerStr(UInt32 major, UInt32 minor, UInt32 beta)
    {
      return STR.Invariant(
         beta==0   ? "{0:D}.{1:D2}" :
        (beta<100 ? "{0:D}.{1:D2}b{2:D2}" :
        (beta<200 ? "{0:D}.{1:D2}c{2:D2}" : "{0:D}.{1:D2}d{2:D2}")),
        major, minor, beta % 100);
    }
    public string FirmVerStr() { return FirmVerStr(fwmajor, fwminor, fwbeta); }
    public string Info()
    {
      if (bad)
        return "CORRUPTED";
      StringBuilder sb = new StringBuilder();
      if (!v21)
        sb.add("face {0:D}/{1:D2}", face, cfg);
      else
      {
        sb.add("FW:{0};BOOT:{1:D}.{2:D2};HW:{3}/{4:D4}.{5:D2}", FirmVerStr(fwmajor, fwminor, fwbeta), bootmajor, bootminor, ptid, hwmajor, hwminor);
        if (v4)
        {
          if (gpsHw != 0)
            sb.add(";GPS:{0:D}.{1:D2}/{2:D}.{3:D2}", gpsSw >> 8, gpsSw & 0xFF, gpsHw >> 8, gpsHw & 0xFF);
          if (gmi != null && gmi.Length > 0)
            sb.add(";GSM:{0},{1},{2}", gmi, gmm, gmr);
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Ids 0 to 3 get kind names unless hwmajor is 5790, and ids below 0xC0 print as GC plus three
    /// decimal digits. Ids 0xC0 to 0xCF print as GC07 plus a hex digit and CAN, except 198. Id 0xD0
    /// is MS, and the rest print as two hex digits; id 0xC5 gives GC075 CAN.
    /// </summary>
    public void FormatProductType(StringBuilder sb)
    {
      byte id = (byte)ptid;
      if (id <= 3)
      {
        sb.Append(hwmajor == 5790 ? "GC079" : (id == 3 ? "TT (Total Tracker)" : (id == 2 ? "TF (Total Finder)" : "VT (Vehicle Tracker)")));
        return;
      }
      if (id<0xC0)
        sb.AppendFormat("GC{0:D3}", id);
      else if (id==198)  sb.Append("GC076");
      else if (id < 0xD0)
        sb.AppendFormat("GC07{0:X} CAN", id-0xC0);
      else if (id==0xD0)
        sb.Append("MS");
      else
        sb.AppendFormat("{0:X2}", id);
    }
    public string ProductTypeStr()
    {
      StringBuilder sb = new StringBuilder();
      FormatProductType(sb);
      return sb.ToString();
    }
    public struct ProductId: IFormattable
    {
      public UInt16 combined;
      public byte id { get { return (byte) combined; } }
      public UT    type { get { return (UT)(combined>>8); } }
      /// <summary>
      /// The id refines the type only when the high byte says GC73; other types come back
      /// unchanged.
      /// </summary>
      public UT GetTypeById()
      {
        UT r = (UT)(combined>>8);
        if (r == UT.GC73)
        {
          switch (id)
          {
            case 1: case 2: case 3:
              return UT.VT100;
            case 55:
              return UT.GC55;
            case 76: case 198:
              return UT.GC76;
          }
        }
        return r;
      }
      public static implicit operator byte(ProductId ptid) { return ptid.id; }
      public string ToString(string format, IFormatProvider formatProvider)
      {
        if(!STR.IsNullOrEmpty(format))
        {
          byte b = id <= 9 ? (byte)79 : id;
          return b.ToString(format, formatProvider);
        }
        return ToString();
      }
      public override string ToString()
      {
        if (id <= 9)
          return id == 3 ? "TT" : (id == 2 ? "TF" : "VT");
        if (id == 0xD0)
          return "MS";
        return id.ToString(id < 0xC0 ? "D2" : "X2");
      }
      public bool nonCan  { get { return id > 9 && id != 197; } }
      public bool nonMot  { get { return id > 9 && id < 75; } }
      public bool nonPlc  { get { return id >= 208; } }
      public bool bigMem  { get { return id <= 9; } }
    }

    /// <summary>
    /// Reads a different fixed layout: one-byte firmware numbers, four-byte check and hardware
    /// majors, then a name read through ref i ahead of boot and product id. check is never set here
    /// and v4 stays false, so ToString prints the check range in the pre-v4 form.
    /// </summary>
    public class ID: Versions
    {
      public string name;

      public override void Parse(byte[] data)
      {
        v21 = true;
        fwmajor = ARR.getb(data, 0);
        fwminor = ARR.getb(data, 1);
        lomajor = ARR.bigu(data, 2);  lominor = ARR.getb(data, 6);
        himajor = ARR.bigu(data, 7);  himinor = ARR.getb(data, 11);
        hwmajor = ARR.bigu(data, 12);  hwminor = ARR.getb(data, 16);  hwlong = (hwmajor << 8) | hwminor;
        int i = 17;
        name = ARR.str(data, ref i);
        bootmajor = ARR.bigw(data, i);  i += 2;
        bootminor = ARR.bigw(data, i);  i += 2;
        ptid.combined = ARR.bigw(data, i);
      }
    }
  }
}
