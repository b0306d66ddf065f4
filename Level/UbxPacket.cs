/*
 * Builds and parses UBX binary frames: two sync bytes, class and id, a little-endian length,
 * payload and an 8-bit Fletcher checksum. The receive constructor checks the frame and turns
 * ACK/NAK replies into the acknowledged message id. For other frames it creates a payload chosen
 * from UbxTable and then parses it. The send constructor has the payload serialize itself and
 * wraps the bytes in a frame. UbxNames gives display names, and the UbxNav classes decode
 * navigation payloads at fixed offsets.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Solvario;

namespace Level
{
public	class UbxPacket : Packet
{
  /// <summary>
  /// Keyed by class &lt;&lt; 8 | id; CreatePayload instantiates the listed type.
  /// </summary>
  static public  Dictionary<ushort, Type>   UbxTable = LoadTable();
  static public  Dictionary<ushort, string> UbxNames = LoadNames();

  /// <summary>
  /// High byte class, low byte id, e.g. 0x0102 for NAV-POSLLH.
  /// </summary>
  protected internal ushort msg;

  public ushort		Message	{ get {	  return msg; }
				  set {	 CheckWrite(); msg = value; }	}

  public UbxPacket(ILink link, byte[] raw)	// RX packet with bit error check
  {
    state = PacketState.Received;
    this.link = link;
    stime = time = DateTime.UtcNow;
    this.raw = raw;
    data = TYPE<byte>.EmptyArray;
    // A frame is 8 bytes plus payload: sync(2), class, id, length(2), payload, checksum(2).
    if (raw == null || raw.Length < 8) TooShort();
    if (raw[0] != 0xB5 || raw[1] != 0x62) BadHead();
    lsec = LevelSecurity.Ubx;
    service = SERVICE.UBX;
    // Class and id are read big-endian, the length little-endian: bytes 01 02 1C 00 give msg
    // 0x0102 and size 28.
    int msg = (raw[2] << 8) | raw[3];
    int size = raw[4] | (raw[5] << 8);
    if (raw.Length < 8 + size) TooShort();
    // An ACK-class frame takes the id of the acknowledged message from payload bytes 0–1; data
    // stays empty unless the payload is longer than two bytes.
    if ((msg >> 8) == 0x05) {
      if (raw.Length < 8 + 2) TooShort();
      conf = msg == 0x0501 ? PacketCode.UbxAck : PacketCode.UbxNak;
      msg = (raw[6] << 8) | raw[7];
      if (size > 2) {
	this.data = new byte[size];
	Array.Copy(raw, 6, this.data, 0, size);
      }
    } else if (size > 0) {
      this.data = new byte[size];
      Array.Copy(raw, 6, this.data, 0, size);
    }
    // lo sums class, id, length and payload bytes, and hi sums each running lo. Bytes 01 02 00 00
    // give lo 0x03 and hi 0x0A.
    byte lo = 0;
    byte hi = 0;
    for (int i = 2; i < 6 + size; i++)
      hi = (byte)(hi + (lo += raw[i]));
    // Stored with lo as the high byte, then compared with the two bytes after the payload.
    this.checksum = ((uint)lo << 8) | hi;
    if (raw[size + 6] != lo || raw[size + 7] != hi) BadCrc();
    // Set only after the checks; for ACK/NAK it holds the acknowledged id.
    this.msg = (ushort)msg;
    // The payload object has to exist before ParsePayload runs.
    CreatePayload();
    ParsePayload();
  }
  public UbxPacket(ushort msg, Payload payload)	    // TX packet
  {
    stime = time = DateTime.UtcNow;
    lsec = LevelSecurity.Ubx;
    service = SERVICE.UBX;
    conf = PacketCode.UbxReq;
    this.msg = msg;
    // The payload serializes into ms first; its bytes become data, and the stream is emptied and
    // reused for the frame.
    ushort len = 0;
    MemoryStream ms = new MemoryStream(256);
    if (payload != null) {
      this.payload = payload;
      // The back-link is set before Build runs.
      payload.pkt = this;
      payload.Build(ms);
      if (ms.Length > 0)	{ data = ms.ToArray(); len = (ushort)ms.Position; ms.SetLength(0); }
    }
    ms.WriteByte(0xB5);
    ms.WriteByte(0x62);
    byte lo = 0;
    byte hi = 0;
    // Class and id are written big-endian and summed in that same order.
    ARR.bigw(ms, msg);	hi += (lo += (byte)(msg >> 8)); hi += (lo += (byte)(msg));
    // The length is written little-endian but summed high byte first.
    ARR.writew(ms, len); hi += (lo += (byte)(len >> 8)); hi += (lo += (byte)(len));
    if (len > 0) {	 for (int i = 0; i < len; i++) hi = (byte)(hi + (lo += data[i]));
			 ms.Write(data, 0, data.Length); }
    // Summing the length high byte first gives hi an extra H − L compared with wire order. For
    // these five UPD messages, adding L − H makes hi match wire order.
    if (msg >> 8 == 0x09) {
      switch (msg) {
	case 0x0901: case 0x0906: case 0x090B:
	case 0x090C: case 0x090D:
	  hi += (byte)((byte)len - (byte)(len >> 8)); break;
      }
    }
    checksum = ((uint)lo << 8) | hi;
    ms.WriteByte(lo);
    ms.WriteByte(hi);
    raw = ms.ToArray();
    ms.Dispose();
  }

  protected override void CreatePayload()   // use table for request payload loading
  {
    // ACK/NAK frames get no payload object.
    if (conf == PacketCode.UbxAck || conf == PacketCode.UbxNak) return;
    Type type;
    if (UbxTable.TryGetValue(msg, out type)) {
      // An empty frame whose table type is a Payload.X gets no payload object.
      if (data.Length == 0 && typeof(Payload.X).IsAssignableFrom(type)) return;
      payload =	 (Payload)TYPE.New(type);
    }
  }

  // Accepts() routine is called to compare TX(rx) and RX(this) packets
  public override bool	Accepts(Packet rx)
  {
    // With a payload, the payload does the comparison; otherwise any UBX packet with the same id
    // matches.
    if (payload != null) return ProcessAccepts(rx, payload.Accepts(rx));
    UbxPacket ubx = rx as UbxPacket; return ProcessAccepts(rx, ubx != null && ubx.msg == msg);
  }

  public  override string ToString()
  {
    // OK and UbxReq print id:length(checksum). Any other conf prints ACK for UbxAck and NAK
    // otherwise. A positive state prints R, otherwise T.
    return conf == PacketCode.OK || conf == PacketCode.UbxReq ?
	STR.Invariant("{0,-8} {1:HH:mm:ss.fff} {7:D8} {2}X UBX {3:X4}:{4:X4}({5:X4}) {6}",
		link != null ? link.ToString() : "NEW",
		stime, (sbyte)state > 0 ? 'R' : 'T',
		msg, data.Length, checksum, ServiceName, devid) :
	STR.Invariant("{0,-8} {1:HH:mm:ss.fff} {7:D8} {2}X UBX {3:X4} {4} ({5:X4}) {6}",
		link != null ? link.ToString() : "NEW",
		stime, (sbyte)state > 0 ? 'R' : 'T',
		msg, conf == PacketCode.UbxAck ? "ACK" : "NAK", checksum, ServiceName, devid);
  }

  public override string ServiceName	    // packet info route
  {  get { if (sname == null) UbxNames.TryGetValue(msg, out sname);
	   if (sname == null) sname = "Unknown"; return sname; }
  }

  /// <summary>
  /// Only ids listed here get a payload object; other frames keep just their data bytes.
  /// </summary>
  static private  Dictionary<ushort, Type> LoadTable()
  {
    return  new Dictionary<ushort, Type> {
	    { 0x0102, typeof(UbxPos) },
	    { 0x0104, typeof(UbxDop) },
	    { 0x0106, typeof(UbxSol) },
	    { 0x0112, typeof(UbxVel) },
	    { 0x0121, typeof(UbxUtc) },
	    { 0x0A04, typeof(UbxVer) },
	    { 0x0901, typeof(GpsMemWrite)  },
	    { 0x0902, typeof(GpsMemRead)   },
	    { 0x0906, typeof(GpsGetLoader) },
	    { 0x090B, typeof(GpsFlashErase) },
	    { 0x090C, typeof(GpsFlashWrite) },
	    { 0x090D, typeof(GpsFlashCheck) },
    };
  }
  static private  Dictionary<ushort, string> LoadNames()
  {
    return  new Dictionary<ushort, string> {
	    { 0x0101, "NAV-POSECEF" },
	    { 0x0102, "NAV-POSLLH" },
	    { 0x0103, "NAV-STATUS" },
	    { 0x0104, "NAV-DOP"	 },
	    { 0x0106, "NAV-SOL"	 },
	    { 0x0108, "NAV-POSUTM" },
	    { 0x0111, "NAV-VELECEF" },
	    { 0x0112, "NAV-VELNED"  },
	    { 0x0120, "NAV-TIMEGPS" },
	    { 0x0121, "NAV-TIMEUTC" },
	    { 0x0122, "NAV-CLOCK" },
	    { 0x0130, "NAV-SVINFO" },
	    { 0x0131, "NAV-DGPS" },
	    { 0x0132, "NAV-SBAS" },
	    { 0x0140, "NAV-EKFSTATUS" },
	    { 0x0210, "RXM-RAW" },
	    { 0x0211, "RXM-SFRB" },
	    { 0x0220, "RXM-SVSI" },
	    { 0x0230, "RXM-ALM" },
	    { 0x0231, "RXM-EPH" },
	    { 0x0240, "RXM-POSREQ" },
	    { 0x0241, "RXM-PMREQ" },
	    { 0x0400, "INF-ERROR" },
	    { 0x0401, "INF-WARNING" },
	    { 0x0402, "INF-NOTICE" },
	    { 0x0403, "INF-TEST" },
	    { 0x0404, "INF-DEBUG" },
	    { 0x0407, "INF-USER" },
	    { 0x0500, "ACK-NAK" },
	    { 0x0501, "ACK-ACK" },
	    { 0x0600, "CFG-PRT" },
	    { 0x0601, "CFG-MSG" },
	    { 0x0602, "CFG-INF" },
	    { 0x0603, "CFG-NAV" },
	    { 0x0604, "CFG-RST" },
	    { 0x0606, "CFG-DAT" },
	    { 0x0607, "CFG-TP"}, { 0x0608, "CFG-RATE" },
	    { 0x0609, "CFG-CFG" },
	    { 0x060E, "CFG-FXN" },
	    { 0x0610, "CFG-TM" },
	    { 0x0611, "CFG-RXM" },
	    { 0x0612, "CFG-EKF" },
	    { 0x0613, "CFG-ANT" },
	    { 0x0616, "CFG-SBAS" },
	    { 0x0617, "CFG-NMEA" },
	    { 0x061B, "CFG-USB" },
	    { 0x061D, "CFG-TMODE" },
	    { 0x0623, "CFG-NAVX5" },
	    { 0x0624, "CFG-NAV5" },
	    { 0x0631, "CFG-TP5" },
	    { 0x0632, "CFG-PM" },
	    { 0x0634, "CFG-RINV" },
	    { 0x0901, "UPD-DOWNL"  },
	    { 0x0902, "UPD-UPLOAD" },
	    { 0x0903, "UPD-EXEC"   },
	    { 0x0904, "UPD-COPY"   },
	    { 0x0906, "UPD-IDEN" },
	    { 0x0907, "UPD-SAFE" },
	    { 0x0908, "UPD-FLDET" },
	    { 0x0909, "UPD-QSIZE" },
	    { 0x090B, "UPD-ERASE" },
	    { 0x090C, "UPD-FLWRI" },
	    { 0x090D, "UPD-CHECK" },
	    { 0x090E, "UPD-RBOOT" },
	    { 0x090F, "UPD-SETQ"  },
	    { 0x0A01, "MON-SCHD" },
	    { 0x0A02, "MON-IO" },
	    { 0x0A03, "MON-IPC" },
	    { 0x0A04, "MON-VER" },
	    { 0x0A05, "MON-EXCEPT" },
	    { 0x0A06, "MON-MSGPP" },
	    { 0x0A07, "MON-RXBUF" },
	    { 0x0A08, "MON-TXBUF" },
	    { 0x0A09, "MON-HW" },
	    { 0x0A0B, "MON-HW2" },
	    { 0x0A21, "MON-RXR" },
	    { 0x0B00, "AID-REQ" },
	    { 0x0B01, "AID-INI" },
	    { 0x0B02, "AID-HUI" },
	    { 0x0B10, "AID-DATA" },
	    { 0x0B30, "AID-ALM" },
	    { 0x0B31, "AID-EPH" },
	    { 0x0B32, "AID-ALPSRV" },
	    { 0x0B50, "AID-ALP" },
	    { 0x0D01, "TIM-TP" },
	    { 0x0D02, "TIM-TM" },
	    { 0x0D03, "TIM-TM2" },
	    { 0x0D04, "TIM-SVIN" },
    };
  }
}
/// <summary>
/// tow, the first 4 bytes of each navigation payload, is shared by the decoders below.
/// </summary>
public abstract class UbxNav : Payload.Rx { public uint tow;  }
public class UbxPos : UbxNav
{
  public int    lon, lat, geo, alt;
  public uint   hacc, vacc;
  public double longitude, latitude;

  /// <summary>
  /// Reads 28 bytes at fixed offsets. lon and lat are scaled by 1e-7, so lat 473977420 gives
  /// 47.397742.
  /// </summary>
  public override void Parse(byte[] data)
  {
    tow = ARR.getu(data, 0);
    lon = ARR.geti(data, 4);
    lat = ARR.geti(data, 8);
    geo = ARR.geti(data,12);
    alt = ARR.geti(data,16);
    hacc = ARR.getu(data,20);
    vacc = ARR.getu(data,24);
    longitude = (double)lon * 1e-7;
    latitude  = (double)lat * 1e-7;
  }
  public override string ToString()
  {
    // Altitude and both accuracies print at 0.01 of their raw integers; geo is parsed but not
    // printed.
    return STR.Invariant("{0:F6}:{1:F6}:{2:F0} ({3:F1}:{4:F1})", latitude, longitude, (double)alt * 0.01, (double)hacc * 0.01, (double)vacc * 0.01);
  }
}
public class UbxDop : UbxNav
{
  public ushort  g, p, t, v, h, n, e;	// GTPVHNE

  /// <summary>
  /// Seven 16-bit values follow tow. ToString prints only h and p, at 0.01 scale (h 125 gives
  /// 1.25).
  /// </summary>
  public override void Parse(byte[] data)
  {
    tow = ARR.getu(data, 0);
    g = ARR.getw(data, 4);
    p = ARR.getw(data, 6);
    t = ARR.getw(data, 8);
    v = ARR.getw(data,10);
    h = ARR.getw(data,12);
    n = ARR.getw(data,14);
    e = ARR.getw(data,16);
  }
  public override string ToString()
  {
    return STR.Invariant("hdop: {0:F2} pdop: {1:F2}", (double)h * 0.01, (double)p * 0.01);
  }
}
public class UbxSol : UbxNav
{
  public  int	 frac;
  public  ushort week;
  public  byte	 fix, flg;
  public  int	 x, y, z;
  public  uint	 pacc;
  public  int	 vx, vy, vz;
  public  uint	 sacc;
  public  ushort pdop;
  public  byte	 sat;

  /// <summary>
  /// Reads fixed offsets up to byte 47.
  /// </summary>
  public override void Parse(byte[] data)
  {
    tow	 = ARR.getu(data,  0);
    frac = ARR.geti(data,  4);
    week = ARR.getw(data,  8);
    fix	 = ARR.getb(data, 10);
    flg	 = ARR.getb(data, 11);
    x	 = ARR.geti(data, 12);
    y	 = ARR.geti(data, 16);
    z	 = ARR.geti(data, 20);
    pacc = ARR.getu(data, 24);
    vx	 = ARR.geti(data, 28);
    vy	 = ARR.geti(data, 32);
    vz	 = ARR.geti(data, 36);
    sacc = ARR.getu(data, 40);
    pdop = ARR.getw(data, 44);
    sat	 = ARR.getb(data, 47);
  }

  public override string ToString()
  {
    // pacc and pdop print at 0.01 of their raw values, e.g. pdop 250 gives 2.5.
    return STR.Invariant("sat: {0} fix: {1} flg: {2:X2} pacc: {3:F1} pdop: {4:F1}", sat, fix, flg, (double)pacc * 0.01, (double)pdop * 0.01);
  }
}
}
