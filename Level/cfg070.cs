using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Solvario;
using static Solvario.Notifying;
#if !PARSER
#endif

namespace Level
{
	public partial class C7: WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7
	{
		#region enums ////////////////////////////////////////////////////////////////////////////////////////////////////////

		[TypeConverterAttribute(typeof(FireEnum))]
		public enum TimeDst : byte
		{
			[DisplayAttribute("Disable / None", "Zakázat / Žádný", "off", Alt="no|false|none")]
			Off = 0,
			[DisplayAttribute("European (Last Sunady in March/October)", "Evropský (poslední neděle v březnu a říjnu)", "europe", Alt="european")]
			Europe = 2,
			[DisplayAttribute("North America (Second Sunday in March, First Sunday in November)", "Severoamerický (druhá neděle v březnu, první neděle v listopadu)", "north", Alt="northern|usa|namerica|america|american")]
			North = 3,
		}

		public enum XP : int
		{
			[DisplayAttribute("Disable", "Zakázat")]
			Disable               =  0,
			[DisplayAttribute("X1: Formula CAN-Logistic / TachoReader (XON-XOFF)")]
			CanLogistic           =  1,
			[DisplayAttribute("X2: Teltonika LVCAN/ALLCAN")]
			AllCan300             =  2,
			[DisplayAttribute("X3: UL203 Fuel Level")]
			Ul203fuel             =  3,
			[DisplayAttribute("GPS NMEA/Quectel")]
			GpsNmea               = 208,
			[DisplayAttribute("Loop-back (test)", "Zpětná smyčka (test)")]
			Loop = 0xFE,
			[DisplayAttribute("Print to debug", "Vypisovat do debug portu")]
			Debug = 0xFD,
			[DisplayAttribute("Internal terminal (like USB)", "Vnitřní terminál (jako USB)")]
			Term = 0xFC,
			[DisplayAttribute("Simple terminal (for automation)", "Jednoduchý terminál (k automatizaci)")]
			SimpleTerm = 0xFB,
		}

		[Flags] public enum XO:UInt32
		{
			BackupLean   = 0x00000001,
			InvBin5Wake  = 0x00000002,
			HitAsMotion  = 0x00000004,
			AmpsIn38     = 0x00000008,
			HwOut2       = 0x00000010,
			NoXYRde      = 0x00000020,
			NoHorizRde   = 0x00000040,
		}

		[TypeConverterAttribute(typeof(FireEnum))]
		public enum SYS:byte
		{
			[DisplayAttribute("Full Reset", "Reset jednotky", XX="reset", Group="basic", CzGroup="Základní", EnGroup="Basic")]
			Reset          = 17,
			[DisplayAttribute("Backup/System Record", "Záložní/systémový záznam", XX="sys", Alt="backup|rec|record")]
			Record         = 13,
			[DisplayAttribute("Level/2E Ping", XX = "ping")]
			LevelPing      = 2,
			[DisplayAttribute("No-Reset Level Ping", "Neresetující Level Ping", XX = "norstLevel")]
			NoRstLvlp         = 23,
			[DisplayAttribute("ICMP Ping", XX = "icmp")]
			ICMPPing       = 1,
			[DisplayAttribute("No-Reset ICMP Ping", "Neresetující ICMP Ping", XX = "norstIcmp")]
			NoRstIcmp         = 22,
			[DisplayAttribute("PPP/LCP Ping", XX = "ppp", Alt="pppp|lcp|lcpp")]
			PPPPing        =  0,
			[DisplayAttribute("Send Confirmed Report", "Odeslat potvrzovaný report", "confrep", "cr")]
			ConfRep        = 56,
			[DisplayAttribute("Send Report (Online/Confirmed)", "Odešli report (online/potvrzovaný)", "sendlog")]
			SendLog        = 69,
			[DisplayAttribute("Activate GPRS", "Aktivuj GPRS", XX = "attach", Alt="gprsAtt")]
			GprsAtt        = 24,
			[DisplayAttribute("Get GPS Position", "Získej GPS pozici", XX = "getGps")]
			GpsPosReq      = 25,
			[DisplayAttribute("New GSM Registration", "Přeregistrování GSM sítě", XX = "reg", Alt="newreg|rereg", Group="reset", CzGroup="Reset a přeregistrace", EnGroup="Reset and New Registration")]
			NewReg         = 14,
			[DisplayAttribute("Reset GSM", XX = "rstGsm")]
			ResetGSM       =  3,
			[DisplayAttribute("Reset GPRS", XX = "rstGprs")]
			ResetGPRS      =  4,
			[DisplayAttribute("Reset SMS", XX = "rstSms")]
			ResetSMS       =  5,
			[DisplayAttribute("Reset CAN Bus", XX = "rstCan", Alt="rstCanBus|resetCan|resetCanBus")]
			RstCanBus      = 60,
			[DisplayAttribute("Reset nRF/BLE/WiFi", XX = "rstWiFi", Alt="rstBle|resetBle|rstNrf|resetNrf")]
			RstWiFi        = 47,
			[DisplayAttribute("Clear BLE sensor table", "Vymazat tabulku BLE senzorů", XX = "cleanBlue", Alt="clearBlue|cleanBle|clearBle")]
			CleanBlue      = 99,
			[DisplayAttribute("Invalidate BLE analogs", "Znaplatnit BLE hodnoty", XX = "invBleAins")]
			InvBlueAins    =100,
			[DisplayAttribute("Reset GPS", XX = "rstGps")]
			RstGps         = 82,
			[DisplayAttribute("Disable report sending", "Zakaž odesílání reportu", XX = "noReport", Alt="disReport", Group="enable", CzGroup="Povolení/zakázání komponent", EnGroup="Enable/Disable Driver")]
			DisReport      = 96,
			[DisplayAttribute("Enable report sending", "Povol odesílání reportu", XX = "enaReport")]
			EnaReport      = 97,
			[DisplayAttribute("Disable GSM", "Zakaž GSM", XX = "noGsm", Alt="disGsm")]
			DisGSM         = 15,
			[DisplayAttribute("Enable GSM", "Povol GSM", XX = "gsm", Alt="enaGsm")]
			EnaGSM         = 16,
			[DisplayAttribute("Disable GPRS", "Zakaž GPRS", XX = "noGprs", Alt="disGprs")]
			DisGPRS        =  7,
			[DisplayAttribute("Enable GPRS", "Povol GPRS", XX = "gprs", Alt="enaGprs")]
			EnaGPRS        =  8,
			[DisplayAttribute("Disable GPS", "Zakaž GPS", XX = "nogps", Alt="disGps")]
			DisGPS         = 11,
			[DisplayAttribute("Enable GPS", "Povol GPS", XX = "gps", Alt="enaGps")]
			EnaGPS         = 12,
			[DisplayAttribute("Disable CAN Bus", "Zakaž CAN Bus", XX = "noCan", Alt="disCan")]
			DisCan         = 26,
			[DisplayAttribute("Enable CAN Bus", "Povol CAN Bus", XX = "can", Alt="enaCan")]
			EnaCan         = 27,
			[DisplayAttribute("Disable nRF/BLE/WiFi", "Zakaž nRF/BLE/WiFi", XX = "disWiFi", Alt="disBle|disNrf")]
			DisWiFi        = 45,
			[DisplayAttribute("Enable nRF/BLE/WiFi", "Povol nRF/BLE/WiFi", XX = "enaWiFi", Alt="enaBle|enaNrf")]
			EnaWiFi        = 46,

			[DisplayAttribute("Disable Charging", "Zakaž dobíjení", XX = "disCharge")]
			DisCharge      = 78,
			[DisplayAttribute("Enable Charging", "Povol dobíjení", XX = "enaCharge")]
			EnaCharge      = 79,

			[DisplayAttribute("Disable Ride Events", "Vypni události jízdy", XX = "disRde")]
			DisRde         = 75,
			[DisplayAttribute("Enable Ride Events", "Zapni události jízdy", XX = "enaRde")]
			EnaRde         = 76,
			[DisplayAttribute("Disable X/Y Ride Events - 50-61", "Vypni události jízdy os X a Y - 50-51", XX = "disXYRde")]
			DisXYRde       = 90,
			[DisplayAttribute("Enable X/Y Ride Events - 50-61", "Zapni události jízdy os X a Y - 50-51", XX = "enaXYRde")]
			EnaXYRde       = 91,
			[DisplayAttribute("Disable Horizontal Ride Events - 77-79", "Vypni horizontální události jízdy - 77-79", XX = "disHorizRde")]
			DisHorizRde    = 92,
			[DisplayAttribute("Enable Horizontal Ride Events - 77-79", "Zapni horizontální události jízdy - 77-79", XX = "enaHorizRde")]
			EnaHorizRde    = 93,

			[DisplayAttribute("Disable Odometer (and GPS monitors and tracers)", "Vypni tachometr (a GPS monitory a trasovače)", XX = "notacho", Alt="disTacho", Group="tacho", CzGroup="GPS a CAN BUS - tachometr apod.", EnGroup="GPS and CAN BUS - odometer etc.")]
			DisTacho       = 18,
			[DisplayAttribute("Enable Odometer (and GPS monitors and tracers)", "Zapni tachometr (a GPS monitory a trasovače)", XX = "tacho", Alt="enaTacho")]
			EnaTacho       = 19,
			[DisplayAttribute("Save Odometer (RAM)", "Ulož tachometr (RAM)", XX = "saveTacho")]
			SaveTacho      = 20,
			[DisplayAttribute("Load Odometer (RAM)", "Obnov tachometr (RAM)", XX = "loadTacho")]
			LoadTacho      = 21,
			[DisplayAttribute("CAN: Query SW versions (Alderio)", "CAN: Zjisti verze SW (Alderio)", XX = "canGetVer")]
			CanGetVer      = 84,
			[DisplayAttribute("CAN: Query DM2 (FMS/Alderio)", "CAN: Získej DM2 (FMS/Alderio)", XX = "canGetDM2")]
			CanGetDM2      = 85,
			[DisplayAttribute("CAN: Query DM4 (FMS/Alderio)", "CAN: Získej DM4 (FMS/Alderio)", XX = "canGetDM4")]
			CanGetDM4      = 86,
			[DisplayAttribute("Query OBD-II Codes", "Vyčti OBD-II kódy", XX = "obdCodes")]
			ObdCodes       = 43,
			[DisplayAttribute("Forget GPS data", "Zapomeň GPS data", XX = "forgetGps")]
			ForgetGps      = 89,

			[DisplayAttribute("Clear Counter #1", "Vynuluj 1. čítač", XX = "clrc1", Group="counter", CzGroup="Čítače", EnGroup="Counters")]
			ClrCntr1       = 30,
			[DisplayAttribute("Clear Counter #2", "Vynuluj 2. čítač", XX = "clrc2")]
			ClrCntr2       = 31,
			[DisplayAttribute("Clear Counter #3", "Vynuluj 3. čítač", XX = "clrc3")]
			ClrCntr3       = 32,
			[DisplayAttribute("Clear Counter #4", "Vynuluj 4. čítač", XX = "clrc4")]
			ClrCntr4       = 33,
			[DisplayAttribute("Clear Counter #5", "Vynuluj 5. čítač", XX = "clrc5")]
			ClrCntr5       = 34,
			[DisplayAttribute("Clear Counter #6", "Vynuluj 6. čítač", XX = "clrc6")]
			ClrCntr6       = 48,
			[DisplayAttribute("Clear Counter #7", "Vynuluj 7. čítač", XX = "clrc7")]
			ClrCntr7       = 49,
			[DisplayAttribute("Clear Counter #8", "Vynuluj 8. čítač", XX = "clrc8")]
			ClrCntr8       = 50,
			[DisplayAttribute("Incremet Counter #1", "Zvyš 1. čítač", XX = "incc1")]
			IncCntr1       = 35,
			[DisplayAttribute("Incremet Counter #2", "Zvyš 2. čítač", XX = "incc2")]
			IncCntr2       = 36,
			[DisplayAttribute("Incremet Counter #3", "Zvyš 3. čítač", XX = "incc3")]
			IncCntr3       = 37,
			[DisplayAttribute("Incremet Counter #4", "Zvyš 4. čítač", XX = "incc4")]
			IncCntr4       = 38,
			[DisplayAttribute("Incremet Counter #5", "Zvyš 5. čítač", XX = "incc5")]
			IncCntr5       = 39,
			[DisplayAttribute("Incremet Counter #6", "Zvyš 6. čítač", XX = "incc6")]
			IncCntr6       = 51,
			[DisplayAttribute("Incremet Counter #7", "Zvyš 7. čítač", XX = "incc7")]
			IncCntr7       = 52,
			[DisplayAttribute("Incremet Counter #8", "Zvyš 8. čítač", XX = "incc8")]
			IncCntr8       = 53,

			[DisplayAttribute("Delete All SMS", "Smaž všechny SMS", XX = "delSms", Group="gsm", CzGroup="GSM nastavení/operace", EnGroup="GSM Settings/Actions")]
			CleanSMS       =  6,
			[DisplayAttribute("SMS No Reply", "SMS bez odpovědí", XX = "noreply")]
			NoReply        =  9,
			[DisplayAttribute("SMS Do Reply", "SMS s odpovědmi", XX = "reply", Alt="doreply")]
			SmsReply       = 10,
			[DisplayAttribute("Network/GPRS problem", "Problém sítě/GPRS", XX = "badop")]
			BadOper        = 40,
			[DisplayAttribute("Update Credit (SIM Balance)", "Zjisti kredit (SIM)", XX = "crd", Alt="credit")]
			GetCredit = 61,

			[DisplayAttribute("iButton/nRF Card Learn Mode", "Učící režim iButton/nRF karet", XX="nrfLearn", Alt="btnLearn", Group="nrf", CzGroup="iButton (Dallas) a nRF karty (GC076)", EnGroup="iButton (Dallas) and nRF Cards (GC076)")]
			NrfLearn       = 41,
			[DisplayAttribute("iButton/nRF Card Normal Mode", "Normální režim iButton/nRF karet", XX="nrfNormal", Alt="btnNormal")]
			NrfNormal      = 42,
			[DisplayAttribute("Clear iButtons/nRF Cards", "Vymaž iButtony/nRF karty", XX="nrfClear", Alt="btnClear")]
			NrfClear       = 44,
			[DisplayAttribute("Logout current key", "Odhlášení klíče", XX="btnLogout")]
			BtnLogout      = 74,

			[DisplayAttribute("Extra Low Power", "Extra snížená spotřeba", XX = "xlp", Alt="lowPower", Group="sleep", CzGroup="Snížení spotřeby (VT/79/92/95)", EnGroup="Power Consumption Reduction (VT/79/92/95)")]
			LowPower         = 28,
			[DisplayAttribute("Extra Low with Motion Detection", "Extra snížená s detekcí pohybu", XX = "mxlp")]
			LowWithMot       = 57,
			[DisplayAttribute("Normal Power Mode", "Obnov spotřebu", XX = "normal", Alt="normPower|nolp|noxlp")]
			NormPower        = 29,
			[DisplayAttribute("Shutdown (Backup Mode, Deep Sleep)", "Vypni (Záložní režim / Hluboký spánek)", XX = "shutdown", Alt="xlpbm")]
			XlpBackup        = 54,
			[DisplayAttribute("Shutdown with Motion Detection", "Vypni s detekcí pohybu", XX = "shutwmot", Alt="xlpmot")]
			XlpWithMot       = 55,
			[DisplayAttribute("Shutdown for shorter time (with detection)", "Vypni na kratší čas (s detekcí)", XX = "shutShort", Alt="xlpShort")]
			XlpShort         = 77,
			[DisplayAttribute("Set Ref. Time for Shutdown", "Nastav ref. čas pro vypnutí", XX = "markXlp")]
			MarkXlp          = 80,
			[DisplayAttribute("Clear Ref. Time for Shutdown", "Vymaž ref. čas pro vypnutí", XX = "unmarkXlp")]
			UnmarkXlp        = 81,

			[DisplayAttribute("Low Power for GSM", "Snížená spotřeba GSM", "lowGsm")]
			LowGsm           = 58,
			[DisplayAttribute("Normal Power for GSM", "Normální spotřeba GSM", "normGsm")]
			NormGsm          = 59,

			[DisplayAttribute("Enable immediate wakeup after motion detection", "Povol okamžité probuzení od pohybu", "motNow")]
			EnaMotNow        = 62,
			[DisplayAttribute("Disable immediate wakeup after motion detection", "Zakaž okamžité probuzení od pohybu", "noMotNow")]
			DisMotNow        = 63,
			[DisplayAttribute("Disable next wakeup from IN5", "Zakaž příští probuzení od IN5")]
			NoIn5Wake        = 83,
			[DisplayAttribute("Invert IN5 for next wakeup", "Změnit úroveň příštího buzení od IN5")]
			InvB5Wake        = 98,

			[DisplayAttribute("Enable GSM debugs (RAM only)", "Povol GSM debugy (pouze v RAM)", "enaGsmDbg", Group="debug", CzGroup="Debug (ladění)", EnGroup="Debug")]
			EnaGsmDbg        = 64,
			[DisplayAttribute("Disable GSM debugs (RAM only)", "Zakaž GSM debugy (pouze v RAM)", "disGsmDbg")]
			DisGsmDbg        = 65,
			[DisplayAttribute("Enable GPRS debugs (RAM only)", "Povol GPRS debugy (pouze v RAM)", "enaGprsDbg")]
			EnaGprsDbg       = 66,
			[DisplayAttribute("Disable GPRS debugs (RAM only)", "Zakaž GPRS debugy (pouze v RAM)", "disGprsDbg")]
			DisGprsDbg       = 67,
			[DisplayAttribute("Clear System Run Counters", "Smaž systémové běhové čítače", "clrsys", Group="other", CzGroup="Ostatní", EnGroup="Other")]
			ClrRunTmrs       = 68,

			[DisplayAttribute("Set reference for lean detection", "Nastav referenci pro detekci náklonu", "setLean")]
			SetLean          = 70,
			[DisplayAttribute("Find direction of Z-axis (gravity)", "Najdi směr osy Z (gravitace)", "motCalZ")]
			MotCalZ          = 71,
			[DisplayAttribute("Find direction of XY-axes (forward and side)", "Najdi směr os XY (vpřed a do strany)", "motCalXY")]
			MotCalXY         = 72,
			[DisplayAttribute("Force use of XY-axes direction estimate", "Vynucené použití odhadu směru os XY", "motUseXY")]
			MotUseXY         = 73,
			[DisplayAttribute("Uphill XY calibration", "Kalibrace XY do kopce", "motCalUpXY")]
			MotCalUpXY       = 87,
			[DisplayAttribute("Downhill XY calibration", "Kalibrace XY z kopce", "motCalDwnXY")]
			MotCalDwnXY      = 88,

			[DisplayAttribute("System LED for charging status", "Sys. LED dle stavu dobíjení")]
			BattLed          = 94,
			[DisplayAttribute("System LED for GSM+GPS status", "Sys. LED dle stavu GSM+GPS")]
			SysLed           = 95,

			[DisplayAttribute("Start recording acceleration (REC 39)", "Spustit záznam zrychlení (REC 39)")]
			StartRec39       = 101,
			[DisplayAttribute("Stop recording acceleration (REC 39)", "Zastavit záznam zrychlení (REC 39)")]
			StopRec39        = 102,

			[DisplayAttribute("Start recording engine data (REC 41:113)", "Spustit záznam dat motoru (REC 41:113)")]
			AutozitkaOn      = 103,
			[DisplayAttribute("Stop recording engine data (REC 41:113)", "Zastavit záznam dat motoru (REC 41:113)")]
			AutozitkaOff     = 104,
		}
		#endregion

		private struct TABLE
		{
			public ushort ntext, texts;
			public ushort ndev, devs;
			public ushort nact, acts;
			public ushort nphn, phns;
			public ushort xend;
			public ushort nvip;
		}
	}

	public class IntCfgWrite : Payload.Tx
	{
		private const uint ICFG_WRITE = 0xF5CFB24C;
		private const uint FLASH_CMD  = 0x5A007F01;
		internal const uint EFC_BASE  = 0xFFFFFF60;

		internal static readonly byte[] FLASH_CODE = new byte[]
		{
			72, 96,		// str	r0, [r1, #4]		// cmd
			136, 104,	// ldr	r0, [r1, #8]		// param
			192,  7,	// lsls	r0, r0, #31		// testEQ
			252, 213,	// bpl.n	<strt_wr>
			112, 71,	// bx	lr			// fine
		};

		public IntCfg7 icfg;

		public override SERVICE SERVICE { get { return SERVICE.specCmd; } }

		public IntCfgWrite()
		{
			icfg = new IntCfg7();
		}
		public IntCfgWrite(IntCfg7 cfg)
		{
			icfg = cfg;
		}

		public override void Build(System.IO.Stream s)
		{
			ARR.bigu(s, ICFG_WRITE);
			ARR.writeu(s, FLASH_CMD);
			ARR.writeu(s, EFC_BASE);
			ARR.writew(s, (ushort)10);			// #ps_parts
			s.Write(FLASH_CODE, 0, FLASH_CODE.Length);	// Part #1
			icfg.Write(s);					// Part #2
		}
	}
}
