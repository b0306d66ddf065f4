/*
 * Loads a firmware image file into memory and parses its header into version, checksum and
 * hardware-range fields, and for major version 4 and above into block, device-lock and
 * hardware-gap tables. FirmBase.Load reads the whole file after a size check and then calls the
 * abstract Parse. Any exception in either step goes through OnError, which drops the bytes and
 * rethrows. FirmFile.Parse picks one of two layouts by magic values, fills the public fields and
 * verifies the stored checksum. Callers then use Accepts, AcceptsDevId and GetAlt to match an
 * image, or one in its chain of alternatives, to a hardware value or device id.
 */
using System;
using System.IO;
using Solvario;
using Level;
using SU = Solvario.STR;

namespace Level
{
  /// <summary>
  /// Base for a loader that keeps the raw file bytes and its path; subclasses supply Parse and may
  /// tighten CheckSize and OnError.
  /// </summary>
  public abstract class FirmBase
  {
    public byte [] data;
    public string path;

    public byte[] Data { get { return data; } }
    public string Path { get { return path; } }

    protected abstract void Parse ();

    protected virtual void CheckSize (long sz)
    {
      if (sz > 1024*1024) throw new System.IO.IOException ("File too long");
    }

    protected virtual void OnError (Exception ex)
    {
      data = null;
      throw ex;
    }

    /// <summary>
    /// Clears data before reading, so a failed load never leaves bytes from an earlier file. Parse
    /// runs only after the whole file is in data, and both steps report failure through OnError.
    /// </summary>
    public void Load (string path)
    {
      data = null;
      this.path = path;
      try {
        using (var file = new FileStream (path, FileMode.Open, FileAccess.Read)) {
          CheckSize (file.Length);
          // The size is checked before the buffer is allocated, so the int cast only sees lengths
          // that CheckSize accepted.
          data = new byte [(int) file.Length];
          file.ReadAll (data, 0, data.Length);
          file.Close ();
        }
        Parse ();
      }
      catch (Exception ex) {
        OnError (ex);
      }
    }
  }

  /// <summary>
  /// One entry of the block table read by ParseCommon. len is not stored in the file; it is worked
  /// out from the address of the next entry.
  /// </summary>
  public struct FirmBlkInfo :IEquatable<FirmBlkInfo>
  {
    public uint  addr;
    public byte  id;
    public byte  ver;
    public ushort crc;
    public uint  len;

    public FirmBlkInfo (uint addr, byte id, byte ver, ushort crc, uint len)
    { this.addr = addr; this.id = id; this.ver = ver; this.crc = crc; this.len = len; }

	  /// <summary>
	  /// Equality ignores addr, so the same block at a different address compares equal.
	  /// </summary>
	  public bool Equals (FirmBlkInfo other) { return id == other.id && crc == other.crc && ver == other.ver && len == other.len; }
	  public override bool Equals(Object obj) { return obj is FirmBlkInfo && Equals((FirmBlkInfo) obj); }

    public override int GetHashCode()
    { return ((ver << 8 | (int) addr | id) << 16) | crc; }
  }

  public class FirmFile :FirmBase
  {
    public enum K
    {
      Unknown,
      Common, // aka DualMagic - loadable on both T4 and T7 devices.
      Sensor, // aka GB060
    }

    public K        kind; // file type
    public uint     fwBase;
    public uint     fwLength;
    public uint     fwInfoOff; // = fwinfo - fwbase
    public uint     fwSum;
    public ushort   fwMajor;
    public ushort   fwMinor;
    public ushort   fwBeta;
    public ushort   fwBuild;

    public uint     fwNameOff;
    public uint     fwTimeOff;
    public string   fwName;
    public string   fwTimeStr;

    // Hardware ranges
    public ushort loMajor;
    public ushort loMinor;
    public ushort hiMajor;
    public ushort hiMinor;
    public uint   hwLoLong;
    public uint   hwHiLong;

    // new in v4.xx
    public uint   fwFullOff; // "04E11" - full fw version (4.xx)
    public uint   fwVerOff;  // "M02.04E11 ROM 1.25", aka branded version
    public string fwFull;
    public string fwVer;
    public byte   ptid;
    public byte   face;
    public byte   cver;
    public byte   cvex;
    public uint   fwBlksOff; // blocks info (table)
    public uint   fwLocksOff; // devids info (table)
    public uint   fwGapsOff; // bad hwids info (table)
    public FirmBlkInfo [] blks;
    public int [] locks;
    public uint [] hwgaps;

    public uint Size { get { return fwLength; } }


    #region  Construction

    public FirmFile ()
    {
    }

    public FirmFile (string path)
    {
      Load (path);
    }
    #endregion Construction

    /// <summary>
    /// Checks for the sensor layout first, by two magic words at offsets 0 and 16, then for the
    /// common layout by a single word at offset 48.
    /// </summary>
    protected override void Parse ()
    {
      uint magic =  ARR.getu (data, 0);
      uint magic2 = ARR.getu (data, 16);
      uint magic3 = ARR.getu (data, 48);

      if (magic == 0x4D4F4455 && magic2 == 0xDC465A5F)
        ParseSensor ();
      else if (magic3 == 0x55334488)
        ParseCommon ();
      else
        throw new Exception ("Bad magic number");
    }

    /// <summary>
    /// Header words at 32, 36 and 40 give a base address, the image length and an absolute pointer
    /// to the info record. Each pointer read here has fwBase subtracted to turn it into an index
    /// into data.
    /// </summary>
    protected void ParseCommon ()
    {
      kind    = K.Common;
      fwBase  = ARR.getu (data, 32);
      fwLength = ARR.getu (data, 36);
      // Example: base 0x10000 and an info pointer of 0x10200 give fwInfoOff 0x200.
      fwInfoOff =  ARR.getu (data, 40) - fwBase;

      fwMajor = ARR.getw (data, (int) fwInfoOff + 0);
      fwMinor = ARR.getw (data, (int) fwInfoOff + 2);
      fwBeta  = ARR.getw (data, (int) fwInfoOff + 4);
      fwBuild = ARR.getw (data, (int) fwInfoOff + 6);
      // The checksum is kept in the last two bytes of the image and covers every byte before them.
      fwSum =   ARR.bigw (data, (int) fwLength-2);

      fwNameOff = ARR.getu (data, (int) fwInfoOff + 8) - fwBase;
      fwTimeOff = ARR.getu (data, (int) fwInfoOff + 12) - fwBase;

      loMajor  = ARR.getw (data, (int) fwInfoOff + 16);
      loMinor  = ARR.getw (data, (int) fwInfoOff + 18);
      // The major word goes in the upper bits: major 3, minor 5 gives 0x305. hwHiLong is built the
      // same way, and Accepts compares against both.
      hwLoLong = ((uint) loMajor << 8) | loMinor;

      hiMajor  = ARR.getw (data, (int) fwInfoOff + 20);
      hiMinor  = ARR.getw (data, (int) fwInfoOff + 22);
      hwHiLong = ((uint) hiMajor << 8) | hiMinor;

      // kind is already Common at this point, so the common bounds apply, and fwLength must also
      // equal the file length.
      CheckSize (fwLength);

      ushort sum = CRC.crc16c (data, 0, (int) fwLength - 2);
      if (sum != fwSum)
      throw new System.IO.IOException (FormattableString.Invariant($"Checksum ({sum:X4}) does not match stored ({fwSum:X4})"));

      fwName = ARR.str (data, (int) fwNameOff);
      fwTimeStr = ARR.str (data, (int) fwTimeOff);

      // Every v4 field is reset first, so a pre-4 image never keeps tables from an earlier parse
      // of this object.
      fwFullOff = 0;
      fwVerOff = 0;
      fwFull = null;
      fwVer = null;
      ptid = 0;
      face = 0;
      cver = 0;
      cvex = 0;
      fwBlksOff  = 0;
      fwLocksOff = 0;
      fwGapsOff  = 0;
      blks  = null;
      locks = null;
      hwgaps = null;

      if (fwMajor < 4)
        return;

      // In v4 pointers a zero means absent, so only non-zero values are rebased.
      fwFullOff = ARR.getu (data, (int) fwInfoOff + 24);
      if (fwFullOff != 0)
        fwFullOff -= fwBase;
      fwVerOff  = ARR.getu (data, (int) fwInfoOff + 28);
      if (fwVerOff != 0)
        fwVerOff -= fwBase;
      ptid      = ARR.getb (data, (int) fwInfoOff + 32);
      face      = ARR.getb (data, (int) fwInfoOff + 33);
      cver      = ARR.getb (data, (int) fwInfoOff + 34);
      cvex      = ARR.getb (data, (int) fwInfoOff + 35);

      fwFull = fwFullOff == 0 ? "" : ARR.str (data, (int) fwFullOff);
      fwVer = fwVerOff == 0 ? "" : ARR.str (data, (int) fwVerOff);


      fwBlksOff = ARR.getu (data, (int) fwInfoOff + 36);
      if (fwBlksOff != 0)
      fwBlksOff -= fwBase;

      fwLocksOff = ARR.getu (data, (int) fwInfoOff + 40);
      if (fwLocksOff != 0)
      fwLocksOff -= fwBase;

      fwGapsOff = ARR.getu (data, (int) fwInfoOff + 44);
      if (fwGapsOff != 0)
      fwGapsOff -= fwBase;

      // Entries are 8 bytes: a 4-byte address, id, ver and a 2-byte crc. An entry is added only
      // once the next one is read, because its length comes from that next address. An entry with
      // id 0 ends the table and only supplies the final end address. Example: addresses 0x1000 (id
      // 1), 0x3000 (id 2), 0x8000 (id 0) give lengths 0x2000 and 0x5000. With no id 0 in 16
      // entries, the 16th is dropped.
      if (fwBlksOff != 0)
      {
        var list = new System.Collections.Generic.List<FirmBlkInfo> ();
        FirmBlkInfo bi = new FirmBlkInfo ();
        FirmBlkInfo ln = new FirmBlkInfo ();
        int offset = (int) fwBlksOff;

        for (int i = 0 ; i < 16 ; ++i)
        {
          bi.addr = ARR.getu (data, offset + 0);
          bi.id   = ARR.getb (data, offset + 4);
          bi.ver  = ARR.getb (data, offset + 5);
          bi.crc  = ARR.getw (data, offset + 6);

          if (i > 0)
            {
              ln.len = bi.addr - ln.addr;
              list.Add (ln);
            }
          ln = bi;
          if (bi.id == 0)
            break;

          offset += 8;
        }
        blks = list.ToArray ();
      }

      // Reads 32-bit values up to a zero terminator; AcceptsDevId interprets them.
      if (fwLocksOff != 0)
      {
        var list = new System.Collections.Generic.List<int> ();
        int offset = (int) fwLocksOff;

        for (;;)
        {
          int dev = ARR.geti (data, offset);
          if (dev == 0)
            break;

          list.Add (dev);
          offset += 4;
        }
        locks = list.ToArray ();
      }

      // Each 8-byte record holds four 16-bit words and is stored as two values, start and end,
      // built the same way as hwLoLong. A zero first word ends the table.
      if (fwGapsOff != 0)
      {
        var list = new System.Collections.Generic.List<uint> ();
        int offset = (int) fwGapsOff;

        for (;;)
        {
          var startHi = ARR.getw (data, offset + 0);
          if (startHi == 0)
            break;

          list.Add (((uint) startHi << 8) | ARR.getw (data, offset + 2));
          list.Add (((uint) ARR.getw (data, offset + 4) << 8) | ARR.getw (data, offset + 6));
          offset += 8;
        }
        hwgaps = list.ToArray ();
      }
    }

    /// <summary>
    /// The sensor layout has fixed offsets and no info record. Name, time and v4 table fields are
    /// set to fixed values or cleared.
    /// </summary>
    protected void ParseSensor ()
    {
      kind    = K.Sensor;
      fwBase  = ARR.getu (data, 64);
      fwLength = ARR.getu (data, 128);
      fwInfoOff = 0;

      fwSum   = ARR.getu (data, 132);
      fwMajor = ARR.getb (data, 136);
      fwMinor = ARR.getb (data, 137);
      fwBeta  = ARR.getw (data, 138);
      fwBuild = 0;

      fwNameOff = 0;
      fwTimeOff = 0;
      fwName    = "SENSOR";
      fwTimeStr = null;

      fwFullOff = 0;
      fwVerOff  = ARR.getu (data, 140);

      loMajor  = ARR.getw (data, 144);
      loMinor  = ARR.getw (data, 146);
      hwLoLong = ((uint) loMajor << 8) | loMinor;

      hiMajor  = ARR.getw (data, 148);
      hiMinor  = ARR.getw (data, 150);
      hwHiLong = ((uint) hiMajor << 8) | hiMinor;

      CheckSize (fwLength);

      // The CRC of bytes 0 to 131 is passed into the CRC of bytes 136 onward, so the four stored
      // checksum bytes at 132 are left out.
      var sum = CRC.crc32 (data, 136, (int) fwLength - 136, CRC.crc32 (data, 0, 132));
      if (sum != fwSum)
      throw new System.IO.IOException (FormattableString.Invariant($"Checksum ({sum:X8}) does not match stored ({fwSum:X8})"));

      fwVer = null;
      // The version pointer is rebased only after the checksum passes and only when non-zero.
      if (fwVerOff != 0)
      {
        fwVerOff -= fwBase;
        fwVer = ARR.str (data, (int) fwVerOff);
      }

      ptid = 0xD0;
      face = 0x05;
      cver = 0;
      cvex = 0;

      fwBlksOff  = 0;
      fwLocksOff = 0;
      fwGapsOff  = 0;
      blks  = null;
      locks = null;
      hwgaps = null;
    }

    /// <summary>
    /// The bounds depend on kind at the time of the call. Inside Load it is still the value from
    /// any earlier parse, Unknown on a new object, so the sensor bounds of 10 KiB to 1 MiB apply.
    /// The second call from the parser uses the bounds of the detected layout: 1024 to 507904 bytes
    /// for Common.
    /// </summary>
    protected override void CheckSize (long sz)
    {
      int min  = kind == K.Common ? 1024 : 10 * 1024;
      int max  = kind == K.Common ? 495000 + 12904 : 1024 * 1024;
      if (sz < min)
      {
        throw new System.IO.IOException(FormattableString.Invariant($"File too short ({sz} < {min})"));
      }
      if (sz > max)
      {
        throw new System.IO.IOException(FormattableString.Invariant($"File too long ({sz} > {max})"));
      }
      // Skipped when data is null, as during the first check in Load. Afterwards it forces the
      // header length to equal the file length.
      if (data != null && data.Length != sz)
      {
        throw new System.IO.IOException (FormattableString.Invariant($"File length ({data.Length}) does not match firmware length ({sz})"));
      }
    }

    /// <summary>
    /// Also zeroes fwLength, so Size reads 0 after a failed load.
    /// </summary>
    protected override void OnError (Exception ex)
    {
      fwLength = 0;
      data = null;
      throw ex;
    }

    public FirmOpen CreateOpen () { return new FirmOpen (this); }

    public string FirmVerStr ()
    { return Versions.FirmVerStr ((uint) fwMajor, (uint) fwMinor, (uint) fwBeta); }

    public string LongVerStr () // with date string
    {
      if (!fwTimeStr.IsEmptyOrNull ())
       return $"{FirmVerStr ()} ({fwTimeStr})";
      else
       return FirmVerStr ();
    }


    /// <summary>
    /// The hardware range is inclusive at both ends. Gaps apply only to common images of major 4 or
    /// above that have a gap table.
    /// </summary>
    public virtual bool Accepts (uint hwLong)
    {
      if (hwLong < hwLoLong || hwLong > hwHiLong)
        return false;

      if (kind != K.Common || fwMajor < 4 || hwgaps == null)
        return true;

      // Gaps are exclusive: with the pair (0x400, 0x410), 0x405 is rejected but 0x400 and 0x410
      // pass.
      for (int i = 0 ; i < hwgaps.Length ; i += 2)
      {
        if (hwLong > hwgaps [i] && hwLong < hwgaps [i + 1])
          return false;
      }
      return true;
    }

    /// <summary>
    /// A null table accepts every id, but a present, empty table accepts none.
    /// </summary>
    public bool AcceptsDevId (uint devid)
    {
      if (locks == null)
        return true;

      int i = (int) devid;
      // A non-negative entry is a single id. A negative entry is the negated lower bound of an
      // inclusive range, and the next entry is its upper bound. Example: [5, -100, 200] accepts 5
      // and 100 through 200.
      for (int j = 0 ; j < locks.Length ; )
      {
        int id = locks [j++];
        if (id >= 0)
        {
          if (id == i)
            return true;
        }
        else
        {
          int lo = -id;
          int hi = locks [j++];
          if (i >= lo && i <= hi)
            return true;
        }
      }
      return false;
    }

    public bool SameVer (Versions ver)
    {
      return ver.fwmajor == fwMajor && ver.fwminor == fwMinor && ver.fwbeta == fwBeta;
    }

    /// <summary>
    /// Unlike the overload above, this one also requires the checksum to match.
    /// </summary>
    public bool SameVer (FirmState ver)
    {
      return ver.fwMajor == fwMajor && ver.fwMinor == fwMinor && ver.fwBeta == fwBeta && ver.fwSum == fwSum;
    }

    // A small linked list of firmware alternatives goes in here.
    // Needed (mostly) to accept modules w/fake addresses,
    // the ones that have actual firmware content for the locally supported
    // cdma/gsm bands.
    public FirmFile alt;
    public FirmFile Alternative { get {return alt;} }

    /// <summary>
    /// Inserts next right after this file, so later additions come first. Adding B then C to A
    /// gives A, C, B. Any chain already on next is replaced.
    /// </summary>
    public void AddAlt (FirmFile next)
    {
      next.alt = alt;
      alt = next;
    }

    /// <summary>
    /// Walks from this file through the chain and returns the first file whose Accepts passes, or
    /// null if none does.
    /// </summary>
    public FirmFile GetAlt (uint hwLong)
    {
      FirmFile f = this;
      while (f != null)
      {
        if (f.Accepts (hwLong))
          return f;
        f = f.alt;
      }
      return null;
    }
  } // FirmFile
} // Level
