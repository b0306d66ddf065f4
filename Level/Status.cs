/*
 * Holds one unit status reply decoded from bytes and renders it as multi-line diagnostic text.
 * Parse lets the MemoryState base read the leading memory state, then reads the GSM, counter,
 * clock, accelerometer, firmware and button fields from a stream over the remaining bytes.
 * ToString prints the memory-state section and the GSM and clock lines. It adds the GPS, satellite
 * and alderio sections only when fw510 and hasGps are both set. Parse never assigns the GPS, CAN,
 * alderio, gsmex or BLE members, so they keep whatever values they already hold, and ToString
 * skips the GPS firmware string, satellite lists and alderio block when they are null.
 */
using System;
using System.Text;
using Solvario;
using Level;

namespace Level
{
	public class Status : MemoryState
	{
		/// <summary>
		/// Codes held in gsm. ToString prints 3 as "dialing", 4 as "connected" and any value above
		/// 4 as its plain number.
		/// </summary>
		public const byte GsmOff        = 0;
		public const byte GsmReady      = 1;
		public const byte GsmRing       = 2;
		public const byte GsmConnecting = 3;
		public const byte GsmConnected  = 4;

		/// <summary>
		/// Codes held in sim. ToString labels 8 as "PIN!" and 9 as "PSW", and prints any value
		/// above 9 as its number.
		/// </summary>
		public const byte SimUnknown  = 0;
		public const byte SimNone     = 1;
		public const byte SimOk       = 2;
		public const byte SimPin      = 3;
		public const byte SimPin2     = 4;
		public const byte SimPuk      = 5;
		public const byte SimErr      = 6;
		public const byte SimPic1     = 7;
		public const byte SimBadPsw   = 8;
		public const byte SimOtherPsw = 9;

		/// <summary>
		/// Codes held in reg, which GsmRegStr turns into four-letter labels.
		/// </summary>
		public const byte RegNone    = 0;
		public const byte RegHome    = 1;
		public const byte RegSearch  = 2;
		public const byte RegDenied  = 3;
		public const byte RegError   = 4;
		public const byte RegRoam    = 5;

		/// <summary>
		/// Each value is a distinct bit of pwr rather than one step in a sequence of codes.
		/// </summary>
		public const byte PwrMain    = 1;
		public const byte PwrBatt    = 2;
		public const byte PwrBattLo  = 4;
		public const byte PwrCharge  = 8;

		/// <summary>
		/// Bit values for slp, which ToString prints as two hex digits.
		/// </summary>
		public const byte SleepGps     = 2;
		public const byte SleepGsm     = 4;
		public const byte Sleeping     = 128;
		public const byte SleepReq     = 64;
		public const byte SleepReqWhat = 32;

		/// <summary>
		/// Codes held in gprs. ToString prints any value above 2 as its number.
		/// </summary>
		public const byte GprsOff    = 0;
		public const byte GprsAttach = 1;
		public const byte GprsOnline = 2;

		public byte gsm;		// 0: off, 1: ready, 2: ring, 3: connecting, 4: connected
		public byte sim;		// 0: ?, 1: none, 2: ok, 3: pin, 4: pin2, 5: puk, 6: err, 7: pic1, 8: bad psw, 9: other psw
		public byte reg;		// 0: none, 1: home, 2: search, 3: denied, 4: error, 5: roaming
		public byte sig;
		public byte wac;
		public byte pwr;		// 1: main, 2: battery, 4: bat.low, 8: charging
		public byte warn;
		public byte slp;
		public byte grp;
		public byte gprs;		// 0: off, 1: attach, 2: online
		/// <summary>
		/// GpsMode reads only the upper nibble of this byte, as a signed value.
		/// </summary>
		public byte gpsSusp;
		public float credit;
		public ushort bts;
		public Flags32 G;
		public Flags32 M;
		public Flags32 S;
		public Flags32 F;

		public uint bytes;
		public uint glimit;
		public uint seconds;
		public uint p2time;
		public uint runsec;
		public uint sync;
		public uint centi;
		public uint incat;
		public uint delta;
		public uint eep_rerr;
		public uint eep_werr;
		public uint eep_rfer;
		public uint eep_wfer;

		public uint ip;
		public bool fw508;
		public bool fw510;
		public bool hasGps;
		public bool hasCan;
		public bool hasCanData;
		public bool gpsExternal;

		/// <summary>
		/// MinValue means the reply carried only the memory state, and ToString then omits the
		/// clock line.
		/// </summary>
		public DateTime time  = DateTime.MinValue;
		public DateTime local = DateTime.MinValue;

		public byte  mg { get { return m3d.mg; } }
		public sbyte mx { get { return m3d.mx; } }
		public sbyte my { get { return m3d.my; } }
		public sbyte mz { get { return m3d.mz; } }
		/// <summary>
		/// Holds three signed axis counts and an unsigned magnitude mg, each printed at 0.02 per
		/// count. The mg to mz properties above read straight through to it.
		/// </summary>
		public M3D m3d;

		public byte ptype;
		public byte fwMajor;
		public byte fwMinor;
		public byte fwBeta;

		public ushort eksz, cfgat, cfgbsz, xcfgsz;

		/// <summary>
		/// Btn fills these in this order, so a reply must carry all four buttons.
		/// </summary>
		public DallasKeys.Button currBtn;
		public DallasKeys.Button lastBtn;
		public DallasKeys.Button prevBtn;
		public DallasKeys.Button connBtn;


		/// <summary>
		/// Formats the raw accelerometer counts. The tilt angles come from atan2 and are converted
		/// from radians to degrees.
		/// </summary>
		public struct M3D
		{
			public byte mg;
			public sbyte mx, my, mz;

			/// <summary>
			/// The sign and magnitude are printed separately, and (int)v is taken before Math.Abs
			/// because Math.Abs throws for the sbyte value -128. For example, v = -50 gives "-1.00
			/// [- 50]".
			/// </summary>
			public static string Axis(sbyte v)
			{
				return Lang.lfmt("{0}{1,4:F2} [{2}{3,3:D}]",
					v < 0 ? '-' : v == 0 ? ' ' : '+', Math.Abs(v*0.02),
					v < 0 ? '-' : v == 0 ? ' ' : '+', Math.Abs((int)v));
			}

			/// <summary>
			/// Works like the one-argument Axis, but also appends the angle a converted to whole
			/// degrees. For example, v = 25 and a = π/2 give "+0.50 [+ 25; 90°]".
			/// </summary>
			public static string Axis(sbyte v, double a)
			{
				return Lang.lfmt("{0}{1,4:F2} [{2}{3,3:D}; {4:F0}°]",
					v < 0 ? '-' : v == 0 ? ' ' : '+', Math.Abs(v*0.02),
					v < 0 ? '-' : v == 0 ? ' ' : '+', Math.Abs((int)v),
					a*(180/Math.PI));
			}

			/// <summary>
			/// mg is unsigned, so no sign is printed. For example, mg = 50 gives " 1.00 [ 50]".
			/// </summary>
			public string GStr { get { return Lang.lfmt(" {0,4:F2} [{1,3:D}]", mg*0.02, mg); } }
			public string XStr { get { return Axis(mx, Math.Atan2(-my, -mz)); } }
			public string YStr
			{ get {
				// a is the same angle that XStr shows. The y angle then projects z and y through a
				// before the atan2, so it accounts for that rotation. For example, mx = 0, my = 0
				// and mz = -50 give a = 0 and a y angle of 0°.
				double a = Math.Atan2(-my, -mz);
				return Axis(my, Math.Atan2(mx, -mz*Math.Cos(a) - my*Math.Sin(a)));
			} }
			public string ZStr { get { return Axis(mz, Math.Atan2(-my, mx)); } }
		}


		// GPS specifics
		public GpsSuspKind GpsMode { get { return (GpsSuspKind)( unchecked((sbyte)gpsSusp) >> 4); } }

		/// <summary>
		/// Each value is the upper nibble of gpsSusp after the byte is cast to sbyte and
		/// arithmetically shifted right by 4. So 0x10 gives Sleeping, 0x20 gives Disabled, 0xF0
		/// gives -1 (SleepDly) and 0xE0 gives -2 (TmpWake).
		/// </summary>
		public enum GpsSuspKind : sbyte
		{
			Running  = 0,
			Sleeping = 1,
			Disabled = 2,
			SleepDly = -1,
			TmpWake  = -2
		}

		#pragma warning disable 0649
		public byte gpsHwMajor, gpsHwMinor, gpsSwMajor, gpsSwMinor;	// internal
		public byte gpsExMajor, gpsExMinor;							// external
		public byte gpsDrvSta, gpsFltSta, gpsDrvSta2, gpsFltSta2;
		public uint gpsTacho;
		public uint gpsLastT;

		public GpsData gpsLast;
		public GpsData gpsCurr;
		public GpsData gpsCurr2;
		/// <summary>
		/// Gives the seconds between the creation of the packet that carried this status and the
		/// gpsLast timestamp, or NaN when pkt is null.
		/// </summary>
		public double GpsLastTimeDiff {	get { return pkt != null ? (pkt.Created-gpsLast.Time).TotalSeconds : double.NaN; } }

		public byte[]     gpsSats;
		public byte[]     gpsSats2;
		public GpsSatInfo[]  gpsInfos;
		public GpsSatInfo[]  gpsInfos2;
		public string     gpsFwStr, gpsFwStr2;
		public bool       gpsDual;

		/// <summary>
		/// flg packs the fix in bits 0–1, the time flag in bits 2–3 and the validity flag in bit 4.
		/// The other fields are raw integers that the properties below scale.
		/// </summary>
		public struct GpsData
		{
			public byte flg;
			public byte sat;
			public byte dir2;
			public byte kmph;
			public int lat, lon;
			public ushort alt, geo, course, speed;
			public ushort hdop, pdop, hacc, pacc;
			public uint seconds;

			/// <summary>
			/// For example, flg = 0x1E gives fix 2, tmf 3 ("UTC") and vld true.
			/// </summary>
			public byte fix { get { return (byte)(flg & 3U); } }
			public byte tmf { get { return (byte)(flg >> 2 & 3U); } }
			public bool vld { get { return (flg >> 4 & 1) != 0; } }

			public bool       Valid               { get { return vld; } }
			/// <summary>
			/// Stored in units of 1e-7 degrees, so lat = 501234567 gives 50.1234567.
			/// </summary>
			public double     Latitude            { get { return lat*1e-7; } }
			public double     Longitude           { get { return lon*1e-7; } }
			public double     Altitude            { get { return alt; } }
			public double     Separation          { get { return geo; } }
			public double     Course              { get { return course*0.01; } }
			/// <summary>
			/// Multiplying by 0.036 turns speed into the km/h that ToString prints. For example,
			/// speed = 1000 gives 36.0.
			/// </summary>
			public double     Speed               { get { return speed*0.036; } }
			public DateTime   Time                { get { return Packet.Year2000.AddSeconds(seconds); } }
			/// <summary>
			/// tmf is only two bits wide, so the default case catches exactly tmf = 2.
			/// </summary>
			public string     TimeFlagStr
			{ get {
				switch (tmf)
				{
				case 3: return "UTC";
				case 0: return Lang.cz ? "neplatný" : "invalid";
				case 1: return Lang.cz ? "bez datumu" : "no date";
				default: return "TAI+";
				}
			} }
		}
		#pragma warning restore

		/// <summary>
		/// ToString prints azm doubled as degrees, and prints any sig above 100 as -1.
		/// </summary>
		public struct GpsSatInfo
		{
			public byte id;
			public sbyte ele;
			public byte azm;
			public byte sig;
		}


		#pragma warning disable 0649
		// CAN (CC) specifics
		public CanState.CanConfig can;

		public uint   canTacho;
		public uint   fuelc, hours;
		public uint   tco1data;

		public ushort erpm, speed, frate, fecon, weight;
		public byte   fuell, lastTacho, lastFuelC, lastFuelL;
		public byte   ccbits;
		public byte   pedal, load, ectemp, brake;
		public sbyte  gear;
		public string drvid1, drvid2;

		/// <summary>
		/// ccbits packs four two-bit fields. For example, ccbits = 0xE4 gives clutch 3, isbrake 2,
		/// pbrake 1 and tempo 0.
		/// </summary>
		public byte   clutch { get { return (byte)(ccbits >> 6); } }
		public byte   isbrake{ get { return (byte)(ccbits >> 4 & 3); } }
		public byte   pbrake { get { return (byte)(ccbits >> 2 & 3); } }
		public byte   tempo  { get { return (byte)(ccbits & 3); } }

		/// <summary>
		/// ToString applies offsets and scales to these raw bytes and words when it prints them.
		/// </summary>
		public class Alderio
		{
			#pragma warning disable 0649
			public byte btbz;
			public byte alderio, alderio2, alderio3;
			public byte oilPress;
			public byte inPress, inTemp;
			public byte dpfSoot, dpfAsh;
			public byte hydraulic1, hydraulic2, hydraulic3, hydraulic4;
			public byte ureaPress, ureaTemp, ureaRatio;
			public ushort rpto, fpto;
			public ushort docTemp1, docTemp2, srcTemp1, srcTemp2;
			public ushort zetBatt;
			#pragma warning restore
		}
		public Alderio alderio;


		/// <summary>
		/// Parse replaces this with a new instance on every call, so every field reads zero unless
		/// something else fills it.
		/// </summary>
		public class SystemBlock
		{
			#pragma warning disable 0649
			public byte blockId;
			public byte blockLen;
			public ushort coreFlags;
			public DefectFlags defects;
			public byte eepChip, accChip;
			public byte battType;
			public byte senseFlags;
			public byte cfgUnitType;
			public byte cfgUnitSubType;
			public byte twdMajor, twdMinor, twdType, twdFlags;
			public byte recsState, fwupState;
			public uint recsErrAddr;
			public byte extBoard;
			public sbyte extVersion;
			public byte extMinor;
			public ushort extBuild;
			public byte hwFlags1;
			public ushort hwFlags2, hwFlags3;
			#pragma warning restore
		}
		public SystemBlock sys;


		public class GsmExtras
		{
			#pragma warning disable 0649
			public byte blockId;
			public byte blockLen;
			public byte tech, band;
			public ushort lac;
			public uint bts;
			public sbyte rssi;
			#pragma warning restore
		}
		public GsmExtras gsmex;

		public byte xuart;
		public byte[] clfw;
		public byte[] trfw;
		public byte[] trhw;
		public byte[] trtm;
		public byte[] clex;
		public ushort tlvCanType;
		public uint tlvCanFwVer;
		public string ul203;
		/// <summary>
		/// mac is a fixed-size inline buffer, so this struct needs an unsafe context and its six
		/// address bytes sit inside each array element.
		/// </summary>
		public unsafe struct BleDetect
		{
			public fixed byte mac[6];
			public sbyte rssi;
			public BLE type;
		}
		public BleDetect[] ble;
		public enum BLE : byte
		{
			MinewI3   = 0,
			MinewE8   = 1,
			MinewS4   = 2,
			FuelLevel = 3,
			EyeSensor = 4,
			LevelMS   = 5
		}
		#pragma warning restore


		/// <summary>
		/// These are bit flags, so several defects can be set at once. For example, 0x80000021
		/// means CFG, BAT and RTC.
		/// </summary>
		[Flags]
		public enum DefectFlags : uint
		{
			NONE   = 0,
			RTC    = 0x00000001,
			X12M   = 0x00000002,
			X32k   = 0x00000004,
			NRF    = 0x00000008,
			ACC    = 0x00000010,
			BAT    = 0x00000020,
			RECS   = 0x40000000,
			CFG    = 0x80000000
		}


		/// <summary>
		/// Used by ToString. A code above 5 is printed as its invariant number, e.g. 7 gives "7".
		/// </summary>
		public static string GsmRegStr(byte reg)
		{	switch (reg)
			{	case 0:  return "none";
				case 1:  return "home";
				case 2:  return "srch";
				case 3:  return "deni";
				case 4:  return "errr";
				case 5:  return "roam";
				default: return reg.ToInvariantString();
		}	}

		/// <summary>
		/// A status reply opens with the memory state (49 bytes). The status follows in the order and
		/// sizes declared above, big-endian: the bytes gsm to gpsSusp, credit, bts, G, M, S, F, the
		/// counters bytes to eep_wfer, ip, the flags fw508 to gpsExternal a byte each, time and local in
		/// seconds from 2000, m3d, ptype, the firmware version, eksz to xcfgsz, then the four buttons
		/// (address, name ended by a zero). A memory state alone keeps the defaults. sys is set on every
		/// parse so ToString can print it.
		/// </summary>
		public override void Parse(byte[] data)
		{	base.Parse(data);
			sys = new SystemBlock();
			if (data.Length <= 49) return;
			// The stream is a view over the same array starting at offset 49, so no bytes are
			// copied.
			var s = new System.IO.MemoryStream(data, 49, data.Length - 49);
			// Each read advances the stream, so these assignments must stay in wire order. Moving
			// or dropping one shifts every field read after it.
			gsm = s.b(); sim = s.b(); reg = s.b(); sig = s.b(); wac = s.b(); pwr = s.b(); warn = s.b(); slp = s.b(); grp = s.b(); gprs = s.b(); gpsSusp = s.b();
			credit = s.F(); bts = s.W(); G = s.U(); M = s.U(); S = s.U(); F = s.U();
			bytes = s.U(); glimit = s.U(); seconds = s.U(); p2time = s.U(); runsec = s.U(); sync = s.U(); centi = s.U(); incat = s.U(); delta = s.U();
			eep_rerr = s.U(); eep_werr = s.U(); eep_rfer = s.U(); eep_wfer = s.U(); ip = s.U();
			fw508 = s.b() != 0; fw510 = s.b() != 0; hasGps = s.b() != 0; hasCan = s.b() != 0; hasCanData = s.b() != 0; gpsExternal = s.b() != 0;
			// A raw value of 0 gives 2000-01-01 00:00:00, not MinValue, so any full reply makes
			// ToString print the clock line.
			time = Packet.Year2000.AddSeconds(s.U()); local = Packet.Year2000.AddSeconds(s.U());
			m3d.mg = s.b(); m3d.mx = s.sb(); m3d.my = s.sb(); m3d.mz = s.sb();
			ptype = s.b(); fwMajor = s.b(); fwMinor = s.b(); fwBeta = s.b();
			eksz = s.W(); cfgat = s.W(); cfgbsz = s.W(); xcfgsz = s.W();
			currBtn = Btn(s); lastBtn = Btn(s); prevBtn = Btn(s); connBtn = Btn(s);
		}

		/// <summary>
		/// Reads the address and then the name, leaving the stream at the next button.
		/// </summary>
		static DallasKeys.Button Btn(System.IO.Stream s) { return new DallasKeys.Button { addr = s.Q(), name = s.str() }; }

		public override string ToString()
		{
			// Builds the text in sections: the memory state, a system-block suffix, two GSM lines,
			// the clock, EEPROM errors, then GPS, satellites and alderio. The last three are
			// reached only past the fw510 and hasGps check.
			var b = new StringBuilder();
			b.add("\nsize:   {0:D}", size);
			// When cfg is 0, only the size is printed for the memory state.
			if (cfg != 0)
			{	b.add(" cfg: {0:D} internal: {1:D}", cfg, size-usable).ln();
				// When begin equals end, only the report count is printed.
				if (buf.begin == buf.end)
					b.add("report: {0:D}", report);
				else
				{	b.add("report: {0:D}/{1:D} off: {2:D} see: {3:D}", report, buf.end-buf.begin,off,begin).ln();
					b.add("range:  {0:D}-{1:D} count: {2:D}", begin, end, count).ln();
					b.add("state:  {0:X5}-{1:X5}", buf.first, buf.top);
					// A second range is added only when buf.first and buf.begin differ.
					if (buf.first != buf.begin)
						b.add("+{0:X5}-{1:X5}", buf.begin, buf.empty);
					b.add(" end: {0:X5}", buf.end);
				}
			}

			// Printed only when the system block has been decoded.
			if (sys != null)
				b.add(" [{0:X2}/{1,3:D}:{2:X6}]", sys.fwupState, sys.recsState, sys.recsErrAddr);

			// GSM status
			b.ln().add("gsm:    {0} sim:{1} reg:{2} sig:{3} bts:{4:X4} credit:{5:F2}\ngprs:   {6} sleep: {7:X2} wac:{8} ppp:{9}/{10}",
				gsm >4 ? gsm.ToInvariantString() : gsm  >2 ? (gsm ==3 ? "dialing" : "connected") : gsm ==1 ? "ready" : gsm==2 ? "ring" : "off",
				sim==0 ? "unk"   : sim==1 ? "none"      : sim==2 ? "ok"      : sim==3 ? "PIN"  : sim==4 ? "PIN2" : sim==5 ? "PUK" : sim==6 ? "ERR"  : sim==7 ? "PIC1" : sim==8 ? "PIN!" : sim==9 ? "PSW" : sim.ToInvariantString(),
				GsmRegStr(reg), sig, bts, credit,
				gprs>2 ? gprs.ToInvariantString() : gprs == 0 ? "off" : gprs==1 ? "attach" : "online",  slp, wac, bytes, glimit);

			if (time != DateTime.MinValue)
				b.add("\ntime:   {0:yyyy-MM-dd HH:mm:ss} local: {1:yyyy-MM-dd HH:mm:ss} runsec: {2}", time, local, runsec);

			// Printed as "rerr+werr;rfer+wfer" when at least one of the four counters is above
			// zero.
			if (eep_rerr>0 || eep_werr>0 || eep_rfer>0 || eep_wfer>0)
				b.add("\nerrors: {0}+{1};{2}+{3}", eep_rerr, eep_werr, eep_rfer, eep_wfer);

			// Returning here also skips the alderio block, even when alderio is set.
			if (!fw510 || !hasGps)
				return b.ToString();

			if (gpsFwStr != null)
				b.add("\ngps fw: " + gpsFwStr);

			// GPS last (cached)
			b.add("\nlast:   {0:yyyy-MM-dd HH:mm:ss}", Packet.Year2000.AddSeconds(gpsLast.seconds));
			// The raw course is integer-divided by 100, so 9050 prints as 90°. The timestamp is
			// printed even when the fix is not valid.
			if (!gpsLast.vld)
				b.AppendLine(" invalid");
			else
				b.add(" {0:F6}° {1:F6}°", gpsLast.Latitude, gpsLast.Longitude)
				 .add(" {0:F1} km/h {1:0}°", gpsLast.Speed, gpsLast.course/100)
				 ;

			// GPS current
			b.add("\ncurr:   {0:yyyy-MM-dd HH:mm:ss}", Packet.Year2000.AddSeconds(gpsCurr.seconds));
			// For an invalid current fix, gpsFltSta is shown.
			if (!gpsCurr.vld)
				b.add(" invalid (filter: {0})", gpsFltSta).AppendLine();
			else
				b.add(" {0:F6}° {1:F6}°", gpsCurr.Latitude, gpsCurr.Longitude)
				 .add(" {0:F1} km/h {1:0}°", gpsCurr.Speed, gpsCurr.course/100)
				 ;

			// The satellite list is zero-terminated: printing stops at the first 0 or at the end
			// of the array, and the "sat:" header appears only when the first entry is non-zero.
			if (gpsSats!=null)
			{	if (gpsSats[0] != 0)
					b.add("\nsat:    ");
				for (int i=0; i<gpsSats.Length && gpsSats[i] !=0; i++)
				{	if (i>0) b.add(',');
					b.add("{0}", gpsSats[i]);
				}
				// (i & 3) == 0 starts a new "info:" line every four satellites, and printing stops
				// at the first id of 0.
				if (gpsInfos != null)
					for (int i=0; i<gpsInfos.Length && gpsInfos[i].id !=0; i++)
						b.add((i&(4-1))==0 ? "\ninfo:   " : ", ")
						 .add("{0}:{1}°/{2}°:{3}%",
						 	gpsInfos[i].id, gpsInfos[i].ele, gpsInfos[i].azm*2, gpsInfos[i].sig <=100 ? gpsInfos[i].sig : -1 );
			}

			// Scaling applied: oilPress×4 kPa, inPress×2 kPa, inTemp−40 °C, ureaPress×8 kPa,
			// ureaTemp−40 °C and ureaRatio×0.25 %. The temperatures use ×0.03125−273, so 9600
			// gives 27.0. zetBatt uses ×0.05, so 240 gives 12.00.
			if (alderio != null)
				b.add("\nalderio:  {0:X2}{1:X2}{2:X2} {3}kPa {4}kPa {5}°C dpf:{6}%,{7}%; hydr:{8},{9},{10},{11}; \nurea:   {12}kPa {13}°C {14:F1}% tmp:{15:F1},{16:F1},{17:F1},{18:F1} bat:{19:F2}",
	                alderio.alderio, alderio.alderio2, alderio.alderio3, alderio.oilPress*4, alderio.inPress*2, alderio.inTemp-40,
	                alderio.dpfSoot, alderio.dpfAsh,
	                alderio.hydraulic1,alderio.hydraulic2,alderio.hydraulic3,alderio.hydraulic4,
	                alderio.ureaPress*8, alderio.ureaTemp-40, alderio.ureaRatio*0.25f,
	                alderio.docTemp1*0.03125f-273.0f,alderio.docTemp2*0.03125f-273.0f,alderio.srcTemp1*0.03125f-273.0f,alderio.srcTemp2*0.03125f-273.0f,
	                alderio.zetBatt*0.05f
	            );

			return b.ToString();
		}
		#pragma warning restore
	}
}
