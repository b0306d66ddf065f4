/*
 * Defines the numeric codes that packets use: transport protocol, unit type, report flags, packet
 * state, result codes and service identifiers. Several members share a value with another, so
 * parsing either name yields the same number, while turning that number back into text may give
 * any of its names. Members marked Browsable(false) stay valid values but are hidden from property
 * grids.
 */
using System;
using System.ComponentModel;

using Solvario;

namespace Level
{
/// <summary>
/// The @code{PROTOCOL} enumeration contains values that identify
/// all communication protocols supported by Level product.
/// </summary>
[TypeConverter(typeof(ProtocolConverter))]
public enum PROTOCOL : sbyte
    {
    /// <summary>
    /// The Display arguments are an English label, a localized label and the short key, and Alt,
    /// where present, lists further accepted spellings separated by pipes.
    /// </summary>
    [Display("Packet (Protocol#2 Plain)", "Paket (nešifrovaný protokol#2)", "packet")]
    Packet = 0,
    [Display("AES (Protocol#2 Ciphered)", "AES (šifrovaný protokol#2)", "aes")]
    AES = 1,
    [Display("Stream (Protocol#1)", "Proud (protokol#1)", "stream")]
    Stream = 2,
    [Display("Tunnel (Link Server)", "Tunel (Link Server)", "tunnel")]
    Tunnel = 3,

    [Browsable(false)] GB060 = 4,
    // C7 transmit modes (003): NG/tcp is the standard, udp and meiga the alternatives  //
    [Display("NG (TCP)", "NG (TCP)", "ng", Alt="tcp|p00p07")] NG = 5,
    /// <summary>
    /// tcp and p00p07 are aliases of NG, so all three parse to 5.
    /// </summary>
    [Browsable(false)] tcp = NG,
    [Browsable(false)] p00p07 = NG,
    [Display("UDP", "UDP", "udp")] udp = 6,
    [Display("Meiga", "Meiga", "meiga")] meiga = 7,

    // Special/extended types (pseudo-protocols)  //
    [Browsable(false)] TEXT = -1,
    /// <summary>
    /// With TEXT above, these negative pseudo-protocols use the same numbers as the SERVICE members
    /// of the same names, -1 to -4.
    /// </summary>
    [Browsable(false)] NMEA = -2,
    [Browsable(false)] UBX = -3,
    [Browsable(false)] XMODEM = -4,
    }

/// <summary>
/// The numeric value decides comparisons, not the order of declaration, and the first six types are
/// declared out of order, for example GC55 = 1 and VT100 = 5.
/// </summary>
public enum UT : byte
    {
    [Display("UNIVERSAL", "UNIVERZÁLNÍ", XX="uni", Alt="universal|gc72|gc73|gc75|gc073|gc072|gc075|73|72|75|gc7x|gc07x|7x|073|072|075|07x")]
    GC73 = 0,
    [Display("VT1xx Vehicle Tracker", XX="vt")]
    VT100 = 5,
    [Display("GC076 AAA (nRFid Cards)", "GC076 AAA (nRFid karty)", XX="gc76", Alt="gc076|76|076")]
    GC76 = 2,
    [Display("GC055 PLC (mHouse Standard)", XX="gc55", Alt="gc055|55|055")]
    GC55 = 1,
    [Display("GC055 DAC (mHouse+ with Analog Output)", "GC055 DAC (mHouse+ s analog výstupem)", XX="dac55", Alt="da55|a55|ao55|55a|055a|55ao|055ao|55dac|055dac"), Browsable(false)]
    DAC55= 3,
    [Display("GC09x TF/TT (Battery Powered)", "GC09x TF/TT (s integrovanou baterií)", XX="gc92", Alt="gc092|92|092|finder|gc095|95|095|gc09x|9x|09x"), Browsable(false)]
    GC92 = 4,
    // C7 unit types (003); the order matters: FW thresholds MI200..MI400 and the T series come last  //
    [Display("VaR5 (old layout)", XX="var5"), Browsable(false)] VaR5 = 6,
    [Display("VaR6 (old layout)", XX="var6"), Browsable(false)] VaR6 = 7,
    [Display("GC054", XX="gc54", Alt="gc054|54|054")] GC54 = 8,
    [Display("GC075 Extended", XX="gc75x")] GC75 = 9,
    [Display("GC082", XX="gc82", Alt="gc082|82|082")] GC82 = 10,
    [Display("SD4", XX="sd4")] SD4 = 11,
    [Display("SD8 EX", XX="sd8ex", Alt="sd8")] SD8EX = 12,
    [Display("OpenCAN", XX="opencan")] OpenCan = 13,
    [Display("CM4G", XX="cm4g")] CM4G = 14,
    [Display("OpenCAN 2", XX="opencan2")] OpenCan2 = 15,
    [Display("VISION", XX="vision")] VISION = 16,
    [Display("P700", XX="p700")] P700 = 17,
    [Display("AKL96", XX="akl96")] AKL96 = 18,
    [Display("ExpF", XX="expf")] ExpF = 19,
    [Display("GSM56", XX="gsm56")] GSM56 = 20,
    [Display("GSM65", XX="gsm65")] GSM65 = 21,
    /// <summary>
    /// These aliases add no new values: GC7 and VaR4 equal GC73 (0) and VaR2 equals GC55 (1).
    /// </summary>
    [Browsable(false)] GC7 = GC73,
    [Browsable(false)] VaR2 = GC55,
    [Browsable(false)] VaR3 = DAC55,
    [Browsable(false)] VaR4 = GC73,
    /// <summary>
    /// The threshold aliases sit on existing types: MI200 = SD4 = 11, MI250 = 13, MI300 = 15, MI400
    /// = 17 and T__FIRST = AKL96 = 18. So ut &gt;= UT.MI300 holds for OpenCan2 and every higher
    /// code, and ut &gt;= UT.T__FIRST holds for AKL96 through GSM65.
    /// </summary>
    [Browsable(false)] MI200 = SD4,
    [Browsable(false)] MI250 = OpenCan,
    [Browsable(false)] MI300 = OpenCan2,
    [Browsable(false)] MI400 = P700,
    [Browsable(false)] T__FIRST = AKL96,
    }

/// <summary>
/// Values combine bitwise, for example Begin | End | Confirm = 7, and Access, SetAccess and
/// ClearAccess take the bits 8, 16 and 32.
/// </summary>
[Flags]
public enum ReportFlags : byte
	{
	None = 0,
	Begin = 1,
	End = 2,
	Confirm = 4,

	Access = 8,
	SetAccess = 16,
	ClearAccess = 32,
	}
	
/// <summary>
/// States below zero are the sending states and states above zero the receiving ones, and New is 0,
/// the default value of an unset field.
/// </summary>
public enum PacketState : sbyte
    {
    NotSent = -2,
    Sent = -1,
    New = 0,
    Received = 1,
    Invalid = 2,
    }

/// <summary>
/// The 16-bit base type holds Lost (-1) and the UBX codes 256 to 258 next to the small codes 0 to
/// 13, which a byte could not.
/// </summary>
public enum PacketCode : Int16
    {
    OK = 0,
    False = 1,
    Unsupported = 2,
    Denied = 3,
    InvalidParam = 4,
    Overflow = 5,
    NoDevice = 6,
    Unexpected = 7,
    Blocked = 8,
    Ahead = 9,
    WriteDisabled = 10,
    OutOfOrder = 11,
    CrcError = 12,
    BadDeviceId= 13,
    Lost = -1,
    UbxReq = 256,
    UbxAck = 257,
    UbxNak = 258,
    }

public enum SERVICE : short
    {
    version     = 0x0020,
    access      = 0x0021,
    clrAccess   = 0x0022,
    getID       = 0x0023,
    status		= 0x0024,
    setIO 	= 0x0025,
    getIO 	= 0x0026,
    setCFG	= 0x0027,
    getCFG	= 0x0028,
    readSMS      = 0x0029,
    delSMS       = 0x002A,
    sendSMS      = 0x002B,
    sendSMSX     = 0x002C,
    notify      = 0x002d,
    ping        = 0x002e,
    negative    = 0x002f,
    getRTC 	= 0x0030,
    setRTC 	= 0x0031,
    getIGPS      = 0x0032,
    runlog       = 0x0033,
    getKey      = 0x0034,
    iniCFG      = 0x0035,
    getAIN       = 0x0036,
    owbSearch    = 0x0037,
    owbNew       = 0x0038,
    getGps       = 0x0039,
    getGsm       = 0x003a,
    getAdapterID = 0x003b,
    setCounter   = 0x003c,

	readExSMS	 = 0x003D,
	delExSMS	 = 0x003E,
	delExSMSX	 = 0x003F,

	// configuration
	openCFG		 = 0x0040,
	getExCFG	 = 0x0041,
	setExCFG	 = 0x0042,
	closeCFG	 = 0x0043,
	setIniCFG	 = 0x0044,

	//objects
	getObj		= 0x0045,
	setObj		= 0x0046,

	// filesystem
	openFWS = 0x0048,
	writeFWS = 0x0049,
	closeFWS = 0x004a,

	// universal device operations
	xfRead = 0x004b,
	xfOpen = 0x004c,
	xfWrite = 0x004d,
	xfClose = 0x004e,

	// lowlevel chanel
	chnl = 0x004f,
	mark = 0x0050,
	psw = 0x0051,
	gaps = 0x0052,
	record = 0x0053,
	terminal = 0x0054,
	listAins = 0x0055,
	sensorData = 0x0056,
    tachoReader = 0x0057,

	// log
	getLOG       = 0x0060,
	delLOG       = 0x0061,
	clrLOG       = 0x0062,
	putLOG       = 0x0063,
	closeLOG     = 0x0064,
	sendLOG      = 0x0065,
	openLOG      = 0x0066,

	// linklogs used for sending recorded data
	llMove 	= 0x0067,
	llInfo 	= 0x0068,
	llStart = 0x0069,
	llStop 	= 0x006a,
	llDel		= 0x006b,

	// report selection
	orInner 	= 0x006c,
	orFirst 	= 0x006d,
	orLast 	= 0x006e,
	orOne 		= 0x006f,

	// record selection
	crInner 	  = 0x0070,
	/// <summary>
	/// The record selectors follow the report pattern: crBegin 0x71 = crInner | first, and crAlone
	/// 0x73 = crInner | first | last.
	/// </summary>
	crBegin 	  = 0x0071,
	crCurrent 	= 0x0072,
	crAlone 	  = 0x0073,

	// all records including history
	records 	  = 0x0074,
        	
	// device control
	makeCall 	= 0x0080,
	answerCall = 0x0081,
	dropCall 	 = 0x0082,
	sleep   	 = 0x0084,
	powerOff   = 0x0085,
	setCOM     = 0x0086,
      setTacho   = 0x0087,
      setGroup   = 0x0088,

	// device report data
        keep    = 0x008a,
        /// <summary>
        /// bigGPS shares 0x8A with keep, so the two cannot be told apart by value.
        /// </summary>
        bigGPS  = 0x008a,
	disconnect = 0x008b,
	reset      = 0x008c,
	mem        = 0x008d,
	txt        = 0x008e,
        smallGPS   = 0x008f,

        relGPS     = 0x0090,
        latlon     = 0x0091,

	// device user data
	user1  = 0x00b0,
	user2  = 0x00b1,
	user3  = 0x00b2,
	user4  = 0x00b3,
	user5  = 0x00b4,
	user6  = 0x00b5,
	user7  = 0x00b6,
	user8  = 0x00b7,
	user9  = 0x00b8,
	user10 = 0x00b9,
	user11 = 0x00ba,
	user12 = 0x00bb,
	user13 = 0x00bc,
	user14 = 0x00bd,
	user15 = 0x00be,
        universal = 0x00bf,

	// geofences
	gfInner = 0x00c0,
	/// <summary>
	/// gfOne 0xC3 = gfInner 0xC0 | first | last, the same pattern as the report selectors.
	/// </summary>
	gfFirst = 0x00c1,
	gfLast = 0x00c2,
	gfOne = 0x00c3,

	/// <summary>
	/// Bit masks on the report services: orInner|first = orFirst, |last = orLast, both = orOne.
	/// </summary>
	first = 0x0001,
	last = 0x0002,

	specCmd = 0x0010,
	specReq = 0x0011,
	specAns = 0x0012,

	twiPacket = 0x11B0,

	// CAN
	canConfig = 0x11C0,
	/// <summary>
	/// Each paired CAN code keeps the low byte of its partner and changes the high byte from 0x11
	/// to 0x12, for example canCapture 0x11C6 and canCaptured 0x12C6.
	/// </summary>
	canState = 0x12C0,
	canBoxCfg = 0x11C1,
	canMessage = 0x12C1,
    canReceive = 0x12C2,
    canCapture = 0x11C6,
    canCaptured = 0x12C6,

	// OWB
	owbSilent = 0x11D0,
	owbStrong = 0x11D1,
	owbWeak = 0x11D2,
	/// <summary>
	/// The OWB answers follow the same rule from 0x11 to 0x12: owbStrong 0x11D1 pairs with
	/// owbStrongAns 0x12D1.
	/// </summary>
	owbStrongAns = 0x12D1,
	owbWeakAns = 0x12D2,

	// Motion
	motionState = 0x1230,

	txtMsg	   = 0x00f0,

	order	   = 0x00f1,
	orderSta = 0x00f2,

    /// <summary>
    /// TEXT through XMODEM match the negative PROTOCOL values, while ZMODEM and BINARY have no
    /// PROTOCOL counterpart.
    /// </summary>
    TEXT = -1,
    NMEA = -2,
    UBX = -3,
    XMODEM = -4, // internal service code for XModemPkt
    ZMODEM = -5,
    BINARY = -6,
    }
}
