/*
 * Exposes extended device settings for a property grid, XML attributes and SMS keys, where each
 * property's attributes give its labels, default and key names. Most of the settings live in the
 * shared root object. Boolean settings are single bits in the root.F, root.f1 or root.S flag
 * words. Numeric settings sit in root.ext or root fields, some kept as scaled integers. Every
 * setter passes the property name, a ref to the backing storage and the new value to the inherited
 * Set. NrfCard turns a card's settings into a binary stream and back, and its Prepare pass links
 * the cards by offsets through root.wrctx.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Xml.Serialization;
using Solvario;
using static Solvario.Notifying;
using Level;
using System.Drawing;
using System.Windows.Forms;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Level {
	#region config
	public unsafe partial class C7: WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7 {
		public partial class ExParams: Params, IClearable {
			#region Searching
			/// <summary>
			/// Unlike most settings here, the mode is kept in the ExParams field dlsm and not in
			/// root.
			/// </summary>
			[Display("Dallas (Searching) Mode", "Režim (vyhledávání) Dallas")]
			[Default(DallasMode.Standard), XmlA("dallas"), Grid(Ex = true)]
			public DallasMode Dallas { get { return dlsm; } set { Set("Dallas", ref dlsm, value); } }

			/// <summary>
			/// Bit toggle pattern used for every F2 flag: the word is widened to uint, ORed with
			/// the bit to set it or ANDed with its complement to clear it, then cast back to F2,
			/// leaving all other bits unchanged.
			/// </summary>
			[Display("Swap Bytes in iButton Address", "Prohodit bajty v adresách iButton")]
			[Default(false), XmlA("dlsSwap")]
			public bool DlsSwap { get { return (root.F&F2.DlsSwap) != 0; } set { Set("DlsSwap", ref root.F, (F2)(value ? ((uint)root.F|(uint)F2.DlsSwap) : ((uint)root.F&~(uint)F2.DlsSwap))); } }

			[Display("Convert EM4102 codes to Estelar", "Převádět EM4102 kódy na Estelar")]
			[Default(false), XmlA("toEstelar")]
			public bool EstelarCvt { 
				get { return (root.F&F2.EstelarCvt) != 0; } 
				set { Set("EstelarCvt", ref root.F, (F2)(value ? ((uint)root.F|(uint)F2.EstelarCvt) : ((uint)root.F&~(uint)F2.EstelarCvt))); } 
			}
			#endregion
			#region Analog input averaging and conversion
			/// <summary>
			/// The getter multiplies by 0.001, so root.ext.axrCirc holds thousandths as read back;
			/// for example, a stored value of 2150 reads as 2.15.
			/// </summary>
			[Display("AXR wheel circumference","AXR obvod kola")]
			[Default(0f), XmlA("axrCirc")]
			public float C2Tacho { 
				get { return root.ext.axrCirc*0.001f; }
				set { Set("C2Tacho", ref root.ext.axrCirc, FireMath.w(value, 1000)); }
			}
			[Display("GC055 Average Selected Analog Inputs","GC055 průměrovat vybrané analogové vstupy")]
			[Default(AAS.None), XmlA("aas")]
			public AAS AinAvgSel { 
				// The selection is kept in a single byte, so the setter narrows the enum to byte
				// and the getter casts it back.
				get { return (AAS)root.ext.ainAvgSel; }
				set { Set("AinAvgSel", ref root.ext.ainAvgSel, (byte)value); }
			}
			[Display("GC055 AIN Averaging Sample Count", "GC055 počet vzorků pro průměr")]
			[Default((ushort)0x00), XmlA("aac")]
			public ushort AinAvgCnt { 
				get { return root.ext.ainAvgCnt; }
				set { Set("AinAvgCnt", ref root.ext.ainAvgCnt, value); }
			}

			[Display("GC055 Convert Selected Analog Inputs from AC","GC055 konvertovat vybrané analogové vstupy z AC")]
			[Default(AAS.None), XmlA("acs")]
			public AAS AinAccSel {
				get { return (AAS)root.ext.ainAccSel; }
				set { Set("AinAccSel", ref root.ext.ainAccSel, (byte)value); }
			}
			[Display("GC055 Reference for AC0","GC055 střední hodnota AC")]
			[Default(0f), XmlA("acr")]
			public float AinAccRef {
				// The getter multiplies by 0.01, so the stored integer is in hundredths; for
				// example, a stored value of 1250 reads as 12.5. The setter also passes 0 and 3000
				// to FireMath.w together with the scale of 100.
				get { return root.ext.ainAccRef*0.01f; }
				set { Set("AinAccRef", ref root.ext.ainAccRef, FireMath.w(value, 100, 0, 3000)); }
			}
			#endregion
			#region gps parameter
			/// <summary>
			/// Holds no data: the getter always returns an empty string, the property is read-only,
			/// XmlNo keeps it out of XML, and the blank display name makes it a placeholder row in
			/// the grid ahead of the GPS settings.
			/// </summary>
			[Display(" "), XmlNo, DefaultAttribute(""), ReadOnly(true), Grid(Empty=true), EditorBrowsable(EditorBrowsableState.Never)]
			public string _GPSPARAM { get { return ""; } }

			[Display("GPS after reset", "GPS po resetu")]
			[XmlA("gps"), Sms("eGps"), DefaultAttribute(true), TypeConverter(typeof(BoolEnableDisableConverter))]
			public bool Gps { 
				// Inverted flag: the bit in root.S records that GPS is disabled, so the property
				// reads true when the bit is clear, and setting true clears it. SF values are
				// combined directly, without the uint casts used for F2.
				get { return (root.S & SF.DisGps) == 0; } 
				set { Set("Gps", ref root.S, (SF)(value ? (root.S&~SF.DisGps) : (root.S|SF.DisGps))); } 
			}

			[Display("Forget GPS on reset", "Zapomeň GPS při resetu")]
			[XmlA("forgetGps"), Sms("cfgForgetGps")]
			public bool ForgetGps { 
				get { return (root.F & F2.ForgetGps) != 0; } 
				set { Set("ForgetGps", ref root.F, (F2)(value ? ((uint)root.F|(uint)F2.ForgetGps) : ((uint)root.F&~(uint)F2.ForgetGps))); } 
			}

			[Display("Invalidate GPS older than [s]", "Zneplatňovat pozice starší než [s]")]
			[XmlA("gpsInvAge"), Sms("gpsInvAge")]
			public ushort GpsInvAge {
				get { return root.ext.gpsInvAge; }
				set { Set("GpsInvAge", ref root.ext.gpsInvAge, value); }
			}

			[Display("GPS Sleep Mode", "Režim spánku GPS")]
			[XmlA("gpsSleep"), Default(GpsSleep.Normal)]
			public GpsSleep GpsSleep {
				// The sleep mode occupies bits 6 and 7 of root.f1 (mask 0xC0). The getter shifts
				// them down and masks with 3, giving 0 to 3. The setter clears both bits and ORs
				// in the value shifted left by 6; for example, f1 0x0105 with value 2 becomes
				// 0x0185.
				get { return (GpsSleep)(((ushort)root.f1 >> 6) &3); }
				set { Set("GpsSleep", ref root.f1, (F1)((ushort)(((ushort)root.f1 & ~0xC0) | ((byte)value << 6)))); }
			}

			[Display("Receive data in sleep mode", "Přijímat data ve snížené spotřebě")]
			[XmlA("gpsSleepRx"), Default(false), Grid(Odd=false)]
			public bool GpsSleepRx {
				// Same set/clear pattern as the F2 flags, but on the 16-bit root.f1 word, so the
				// casts go through ushort.
				get { return (root.f1 & F1.GpsSlpListen) != 0; }
				set { Set("GpsSleepRx", ref root.f1, (F1)(value ? ((ushort)root.f1|(ushort)F1.GpsSlpListen) : ((ushort)root.f1 & ~(int)F1.GpsSlpListen))); }
			}

			[Display("Positions per Second (Normal Mode)", "Pozic za vteřinu (za chodu)")]
			[XmlA("gpsFreq"), Default((sbyte)0)]
			public sbyte GpsFreq {
				get { return root.ext.gpsFreq; }
				set { Set("GpsFreq", ref root.ext.gpsFreq, value); }
			}
			[Display("Positions per Second in Sleep Mode", "Pozic za vteřinu ve snížené spotřebě")]
			[XmlA("gpsFreq2"), Default((sbyte)0), Grid(Odd=true)]
			public sbyte GpsFreq2 {
				get { return root.ext.gpsFreq2; }
				set { Set("GpsFreq2", ref root.ext.gpsFreq2, value); }
			}

			/// <summary>
			/// Browsable(false) hides this flag from the grid. Its default is true, unlike the
			/// other f1 flags in this class, which default to false.
			/// </summary>
			[XmlA("syncTime"), XmlNoWrite, Browsable(false), Default(true)]
			public bool SyncTime {
				get { return (root.f1 & F1.SyncTime) != 0; }
				set { Set("SyncTime", ref root.f1, (F1)(value ? ((ushort)root.f1|(ushort)F1.SyncTime) : ((ushort)root.f1 & ~(ushort)F1.SyncTime))); }
			}

			[Display("GPS Debug Records", "GPS debug záznamy")]
			[XmlA("dbgGps"), Sms("ldbgGps"), Default(false)]
			public bool DbgGps {
				get { return (root.F & F2.DbgGps) != 0; }
				set { Set("DbgGps", ref root.F, (F2)(value ? ((uint)root.F|(uint)F2.DbgGps) : ((uint)root.F&~(uint)F2.DbgGps))); }
			}

			[Display("$GPGGA to USB", "$GPGGA po USB")]
			[XmlA("usbGga"), Sms("usbGga"), Default(false)]
			public bool Gga2Usb {
				get { return (root.f1 & F1.UsbGga) != 0; }
				set { Set("Gga2Usb", ref root.f1, (F1)(value ? ((ushort)root.f1|(ushort)F1.UsbGga) : ((ushort)root.f1 & ~(ushort)F1.UsbGga))); }
			}

			[Display("$GPRMC to USB", "$GPRMC po USB")]
			[XmlA("usbRmc"), Sms("usbRmc"), Grid(Odd=false), Default(false)]
			public bool Rmc2Usb {
				get { return (root.f1 & F1.UsbRmc) != 0; }
				set { Set("Rmc2Usb", ref root.f1, (F1)(value ? ((ushort)root.f1|(ushort)F1.UsbRmc) : ((ushort)root.f1 & ~(ushort)F1.UsbRmc))); }
			}

			[Display("Minimal GPS FIX", "Minimální GPS FIX")]
			[XmlA("minFix"), Sms("minGpsFix"), Default((byte)2)]
			public byte MinFix {
				// MinFix, MinSat, MaxDop and MaxAcc are backed by fields of ExParams, not by root.
				get { return minFix; }
				set { Set("MinFix", ref minFix, value); }
			}

			[Display("Minimal Satellites", "Minimálně satelitů")]
			[XmlA("minSat"), Sms("minGpsSat"), Default((byte)3), Grid(Odd=false)]
			public byte MinSat {
				get { return minSat; }
				set { Set("MinSat", ref minSat, value); }
			}
			[Display("Maximal HDOP", "Maximální HDOP")]
			[XmlA("maxDop"), Sms("maxGpsDop"), Default(0f), Grid(Odd=false)]
			public float MaxDop { 
				// Stored in hundredths: a stored 150 reads as 1.5. The default of 0 reads as 0.
				get { return maxDop * 0.01f; } 
				set { Set("MaxDop", ref maxDop, FireMath.w(value, 100, 0, 10)); } 
			}
			[Display("Maximal Accuracy [m]", "Maximální odchylka [m]")]
			[XmlA("maxAcc"), Sms("maxGpsAcc"), Default(100.0f), Grid(Odd=false)]
			public float MaxAcc {
				// Stored in tenths: the default 100.0 m corresponds to a stored 1000, and a stored
				// 25 reads as 2.5 m.
				get { return maxAcc * 0.1f; } 
				set { Set("MaxAcc", ref maxAcc, FireMath.w(value, 10, 0, 1000)); } 			
			}
			#endregion
			#region GSM
			[Display(" "), XmlNo, DefaultAttribute(""), ReadOnly(true), Grid(Empty=true), EditorBrowsable(EditorBrowsableState.Never)]
			public string _GSMPARAM { get { return ""; } }

			[Display("GSM after reset", "GSM po resetu")]
			[XmlA("gsm"), DefaultAttribute(true), TypeConverter(typeof(BoolEnableDisableConverter))]
			public bool Gsm { 
				// Inverted like Gps: the root.S bit means GSM is disabled after reset.
				get { return (root.S & SF.DisGsm) == 0; } 
				set { Set("Gsm", ref root.S, (SF)(value ? (root.S&~SF.DisGsm) : (root.S|SF.DisGsm))); } 
			}

			[Display("GPRS after reset", "GPRS po resetu")]
			[XmlA("gprs"), Sms("gprs"), Grid(Odd=false), DefaultAttribute(true), TypeConverter(typeof(BoolEnableDisableConverter))]
			public bool Gprs { 
				// Inverted: the root.S bit disables GPRS, so a clear bit reads as true.
				get { return (root.S & SF.DisGprs) == 0; } 
				set { Set("Gprs", ref root.S, (SF)(value ? (root.S&~SF.DisGprs) : (root.S|SF.DisGprs))); } 
			}
			#endregion
			#region SMS
			[Display("Reply to control SMS", "Odpovídat na řídící SMS")]
			[XmlA("smsReply"), Sms("gnoreply"), DefaultAttribute(true)]
			public bool SmsReply { 
				// Inverted F2 flag: a set NoReply bit means no reply, so true clears the bit and
				// false sets it.
				get { return (root.F & F2.NoReply) == 0; } 
				set { Set("SmsReply", ref root.F, (F2)(value ? ((uint)root.F&~(uint)F2.NoReply) : ((uint)root.F|(uint)F2.NoReply))); } 
			}
			[Display("Record outgoing SMS content", "Záznam obsahu odchozích SMS")]
			[XmlA("smsPrint"), Grid(Odd=false), Default(false)]
			public bool SmsPrint {
				get { return (root.F & F2.OutSms) != 0; } 
				set { Set("SmsPrint", ref root.F, (F2)(value ? ((uint)root.F|(uint)F2.OutSms) : ((uint)root.F&~(uint)F2.OutSms))); } 
			}
			[Display("Read incomming SMS", "Číst příchozí SMS")]
			[XmlA("smsRead"), DefaultAttribute(true)]
			public bool SmsRead {
				get { return (root.F & F2.SmsNoRecv) == 0; } 
				// Inverted: the SmsNoRecv bit suppresses reading, so true clears it.
				set { Set("SmsRead", ref root.F, (F2)(value ? ((uint)root.F&~(uint)F2.SmsNoRecv) : ((uint)root.F|(uint)F2.SmsNoRecv))); } 
			}
			[Display("Delete non-control SMS", "Mazat neřídící SMS")]
			[XmlA("smsClear"), Grid(Odd=false), DefaultAttribute(true)]
			public bool SmsClear {
				get { return (root.F & F2.SmsCtlOnly) == 0; } 
				// Inverted: a set SmsCtlOnly bit makes the property read false, so the default
				// true corresponds to a clear bit.
				set { Set("SmsClear", ref root.F, (F2)(value ? ((uint)root.F&~(uint)F2.SmsCtlOnly) : ((uint)root.F|(uint)F2.SmsCtlOnly))); } 
			}
			[Display("Reset BGS2 Regularly", "Pravidelně resetovat BGS2")]
			[XmlA("watchBGS2"), Sms("watchBGS2"), DefaultAttribute(false)]
			public bool WatchBGS2 {
				// Kept in root.f1, unlike the other SMS flags, which use root.F.
				get { return (root.f1 & F1.WatchBGS2) != 0; } 
				set { Set("WatchBGS2", ref root.f1, (F1)(value ? ((ushort)root.f1|(ushort)F1.WatchBGS2) : ((ushort)root.f1 & ~(int)F1.WatchBGS2))); } 
			}
			#endregion
			#region logging
			[Display(" "), XmlNo, DefaultAttribute(""), ReadOnly(true), Grid(Empty=true), EditorBrowsable(EditorBrowsableState.Never)]
			public string _EXPARAM { get { return ""; } }

			[Display("Audio Input [%]", "Audio vstup [%]")]
			[XmlA("volumeIn"), Default(-1), Help("GC055/GC076 ONLY. -1 means default. Ranges 0-100 use Gain 30dB, 101-120 ~ 36dB, 121-150 ~ 39dB.", "POUZE GC055/GC076. -1 znamená neměnit. Rozsah 0-100 použije Gain 30dB, 101-120 ~ 36dB, 121-150 ~ 39dB."), Sms("volumeIn, audioIn")]
			public int VolumeIn { get { return volumeIn <= 150 ? volumeIn : -1; } set { Set("VolumeIn", ref volumeIn, (byte)(value < 0 ? 0xff : value > 150 ? 150 : value)); } }

			[Display("Audio Output [%]", "Audio výstup [%]")]
			[XmlA("volumeOut"), Default(-1), Grid(Odd=false), Help("GC055/GC076 ONLY. -1 means default. Ranges 0-100 use Gain 0dB, 101-120 ~ -6dB, 121-150 ~ -12dB, 151-200 ~ -18dB.", "POUZE GC055/GC076. -1 znamená neměnit. Rozsah 0-100 použije Gain 0dB, 101-120 ~ -6dB, 121-150 ~ -12dB, 151-200 ~ -18dB."), Sms("volumeOut, audioOut")]
			public int VolumeOut { get { return volumeOut <= 200 ? volumeOut : -1; } set { Set("VolumeOut", ref volumeOut, (byte)(value < 0 ? 0xff : value > 200 ? 200 : value)); } }

			[Display("Automatic report sending each [B]", "Automatické odesílání reportu každých [B]")]
			[XmlA("logModulo"), Sms("logModulo"), Default(92160), Grid(Advanced=true), Help("Executes system action every time this amount is reached.", "Vykonává systémovou akci při každém dosažení tohoto množství dat.")]
			public int LogModulo {
				// Passed straight through to root.logModulo with no scaling or range check.
				get { return root.logModulo; }
				set { Set("LogModulo", ref root.logModulo, value); }
			}
			[Display("Report nearly full level [B]", "Hranice zaplnění logu [B]")]
			[XmlA("logLimit"), Sms("logLimit"), Default(-5120), Grid(Odd=false, Advanced=true), Help("Obsolete. Executes system action when this level is reached.", "Zastaralé. Vykoná systémovou akci při dosažení této hranice.")]
			public int LogLimit {
				// The default is negative (-5120). The shown code keeps any int unchanged.
				get { return root.logLimit; }
				set { Set("LogLimit", ref root.logLimit, value); }
			}
			#endregion

			#region gprs protokol
			[Display("Packet Size Limit [B; 0=1300B]", "Limit velikosti paketů [B; 0=1300B]")]
			[XmlA("pktMax"), Sms("llsMax"), Default((ushort)0)]
			public ushort PktMax {
				// A stored 0 stays 0. The display name records that 0 means 1300 bytes, but this
				// code does not apply that substitution.
				get { return root.llsMax; }
				set { Set("PktMax", ref root.llsMax, value); }
			}

			[Display("Granularity for Protocol #1 [B; 0=32B]", "Granularita pro protokol #1 [B; 0=32B]")]
			[XmlA("pktGra"), Default((byte)0), Grid(Odd=false, Advanced=true)]
			public byte PktGra {
				// Stored unchanged. According to the display name, 0 stands for 32 bytes, and no
				// conversion happens here.
				get { return root.llsGra; }
				set { Set("PktGra", ref root.llsGra, value); }
			}

			[Display("Big packets", "Velké pakety")]
			[XmlA("bigPkts"), Sms("longPkts"), Default(true), Grid(Advanced=true), Help("Obsolete - leave it set. Enables large LL_START packets.", "Zastaralé - ponechte nastaveno. Povoluje velké LL_START pakety.")]
			public bool BigPkts {
				get { return (root.f1 & F1.BigPkts) != 0; }
				set { Set("BigPkts", ref root.f1, (F1)(value ? ((ushort)root.f1|(ushort)F1.BigPkts) : ((ushort)root.f1 & ~(ushort)F1.BigPkts))); }
			}

			[Display("One keep-alive only", "Pouze jeden keep-alive")]
			[XmlA("oneKeep"), Default(false)]
			public bool OneKeep {
				get { return (root.f1 & F1.OneKeep) != 0; }
				set { Set("OneKeep", ref root.f1, (F1)(value ? ((ushort)root.f1|(ushort)F1.OneKeep) : ((ushort)root.f1 & ~(ushort)F1.OneKeep))); }
			}
			#endregion

			#region credit 
			[Display("Query Credit", "Zjišťovat kredit"), Default(false), XmlA("crd"), Sms("creditMode"), Grid(Advanced=true)]
			public bool QryCredit { get { return crd; } set { Set("QryCredit", ref crd, value); } }

			[Display("USSD Command", "USSD příkaz"), DefaultAttribute(""), XmlA("crdCmd"), Sms("creditUssd, creditCmd"), Grid(Odd=false, Advanced=true)]
			public string CrdCmd { get { return crdCmd; } set { Set("CrdCmd", ref crdCmd, value); } }

			[Display("Search For", "Hledej"), DefaultAttribute(""), XmlA("crdPfx"), Sms("creditPfx"), Grid(Odd=false, Advanced=true)]
			public string CrdPfx { get { return crdPfx; } set { Set("CrdPfx", ref crdPfx, value); } }

			[Display("Query Interval [min]", "Interval zjišťování [min]"), Default((ushort)1440), XmlA("crdInt"), Sms("creditInt"), Grid(Odd=false, Advanced=true)]
			public ushort CrdInt { get { return crdInt; } set { Set("CrdInt", ref crdInt, value); } }

			[Display("Low Limit", "Dolní hranice"), Default(0f), XmlA("crdLow"), Sms("creditLow"), Grid(Odd=false, Advanced=true)]
			public float CrdLow { get { return crdLow; } set { Set("CrdLow", ref crdLow, value); } }
			#endregion
		}

		#region nRF card
		[Display("nRF Card","nRF Karta")]
		public class NrfCard: Device {
			protected override string acronym { get { return "nrf"; } }

			/// <summary>
			/// The program is held by reference. XML stores only its name, through BeatName, while
			/// Beat itself is marked XmlNo.
			/// </summary>
			protected Ref<Program> beat;
			protected bool qry = true;
			/// <summary>
			/// Offset of the next card in the written image. The following card's Prepare fills it
			/// in, and it stays 0 for the last card prepared.
			/// </summary>
			protected internal ushort nxoff;
			protected uint cid;
			protected Key192 key;

			/// <summary>
			/// Readonly, so the same Analog instance built in the constructor is read, written,
			/// prepared and enumerated for the whole life of the card.
			/// </summary>
			protected readonly Analog batt;

			public NrfCard() { 
				beat = new Ref<Program>(this, "Beat");
				batt = new Analog(this) { mul = 0.0142f, to = 25.5f, prec = 1 };
			}

			#region properties
			[Display("Signal accepted","Přijetí signálu"), XmlNo, DefaultAttribute(null)]
			public Program Beat { get { return (Program)beat; } set { beat.Set(value); } }
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DefaultAttribute(""), XmlA("beat")]
			public string BeatName { get { return beat.Name; } set { beat.Name = value; } }

			[Display("Card ID", "Výrobní číslo"), DefaultAttribute(0u), XmlA("cid")]
			public uint CardId { get { return cid; } set { Set("CardId", ref cid, value); } }

			[Display("Query key","Zjistit klíč"), DefaultAttribute(true), XmlA("qry")]
			public bool QueryKey { get { return qry; } set { Set("QueryKey", ref qry, value); } }

			[Display("Key","Klíč"), DefaultAttribute(typeof(Key192),"000000000000000000000000000000000000000000000000"), XmlA("key")]
			public Key192 Key { get { return key; } set { Set("Key", ref key, value); } }

			[Display("Battery","Baterie"), ReadOnly(true), XmlE("batt"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
			public Analog Batt { get { return batt; } }
			#endregion

			/// <summary>
			/// The battery is the only analog channel this device yields.
			/// </summary>
			public override IEnumerator<Analog> GetEnumerator() { yield return batt; }

			#region read/write
			[StructLayout(LayoutKind.Sequential)]
			public struct RAW {
				public byte oid;
				unsafe public fixed sbyte name[9];
				public ushort next;
				public uint cnt;
				public uint tmr;
				public ushort beat;
				public bool vld;
				public bool qry;
				public uint cid;
				unsafe public fixed uint key[6];
				public Analog.RAW bat;
				public const int SIZE = 1+9+2+4+4+2+1+1+4+4*6;
			}

			/// <summary>
			/// After the name, fields are consumed in RAW order. The values in the cnt and tmr
			/// slots and the vld byte are read and discarded, so the stream position still lines up
			/// with the following fields.
			/// </summary>
			public override void Read(Stream s) {
				ReadName(s);
				nxoff = ARR.w(s);
				ARR.u(s);
				ARR.u(s);
				beat.Read(s);
				ARR.b(s);
				qry = ARR.b(s) != 0;
				cid = ARR.u(s);
				// C# evaluates arguments left to right, so the six words are taken in stream order
				// as k0 through k5, which matches Write.
				key = new Key192(ARR.U(s),ARR.U(s),ARR.U(s),ARR.U(s),ARR.U(s),ARR.U(s));
				batt.Read(s);
			}

			public override void Write(Stream s) {
				// Each ARR call's result is passed as the first argument of the enclosing call, so
				// the innermost write happens first: the head with OID.NRFCARD, then nxoff, then
				// zeros in the cnt and tmr slots.
				ARR.u(ARR.u(ARR.w(WriteHead(s, OID.NRFCARD), nxoff),0u),0u);
				beat.Write(s);
				// Writes a zero byte into the vld slot, then qry, then cid. This keeps the byte
				// layout Read expects.
				ARR.u(ARR.b(ARR.b(s,0), qry), cid);
				// Key words are written k0 through k5, the same order in which Read rebuilds the
				// Key192.
				ARR.U(ARR.U(ARR.U(ARR.U(ARR.U(ARR.U(s,key.k0),key.k1),key.k2),key.k3),key.k4),key.k5);
				batt.Write(s);
			}

			/// <summary>
			/// Prepare must run for every card before any Write, because a card's nxoff becomes
			/// final only when the next card's Prepare runs. For example, if the previous card was
			/// prepared and this one lands at offset 160, the previous card's nxoff becomes 160.
			/// The first card is recorded in fstNrfCard, and this card becomes prevNrfCard.
			/// </summary>
			public override void Prepare(ref int off) {
				PrepareAdjust4(ref off);
				if (root.wrctx.prevNrfCard != null) root.wrctx.prevNrfCard.nxoff = (ushort)off;
				if (root.wrctx.fstNrfCard == null) root.wrctx.fstNrfCard = this;
				root.wrctx.prevNrfCard = this;

				// Reset here so that a card left at the end of the chain writes 0, even if an
				// earlier pass had given it an offset.
				nxoff = 0;
				// Reserves this card's fixed fields, and then the battery adds its own record size
				// after them.
				off += RAW.SIZE;

				batt.Prepare(ref off);
			}
			#endregion

			/// <summary>
			/// Shows the battery reading as the card's text.
			/// </summary>
			public override string ToString() { return batt.ToString(); }

			protected override void SetNodeIndex() { SetNodeIndex(5); }
		}
		#endregion
		#region NrfSensor
		[Display("Multi Sensor")]
		public partial class NrfSensor: Device {
			/// <summary>
			/// The acronym differs from NrfCard's ("mss" instead of "nrf").
			/// </summary>
			protected override string acronym { get { return "mss"; } }

			protected A ains;
			protected F flags;
			protected uint id;
			protected internal ushort nxoff;
			protected Ref<Program> beat;

			/// <summary>
			/// Six optional analog readings. Being readonly, each reference can be assigned only in
			/// a constructor.
			/// </summary>
			protected readonly OptAnalog thermo;
			protected readonly OptAnalog humid;
			protected readonly OptAnalog press;
			protected readonly OptAnalog light;
			protected readonly OptAnalog tvoc;
			protected readonly OptAnalog co2eq;
		}
		#endregion
	}
	#endregion
}
