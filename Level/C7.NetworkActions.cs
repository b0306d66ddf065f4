/*
 * Records which C7.Program runs for each device event, such as roaming changes, rings, calls, SMS
 * sending, GSM and GPRS state, jamming, USB, battery and supply voltage. Each event has a pair of
 * properties that share one backing field. The first is a C7.Program property marked XmlNo, with a
 * caption in English and Czech. The second is a hidden String property that reads and writes that
 * field's Name under an XmlA key. Setters call Set on the existing field object and never reassign
 * the field. Read-only properties that return an empty string split the list into groups.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Xml.Schema;

using Solvario;
using static Solvario.Notifying;


namespace Level
{
	public partial class C7: WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7
	{
		public partial class SystemActions: C7.Params, IClearable
		{
			/// <summary>
			/// No C7.Program property for home appears in this class, so this name accessor is the
			/// only way home is reached here. It writes home.Name directly under the XmlA key
			/// "home".
			/// </summary>
			[XmlA("home"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String HomeName
			{	
				get { return home.Name; }
				set { home.Name = value; }
			}

			/// <summary>
			/// Grid(Odd = false) sits on the second member of most on/off pairs, but not in a
			/// strict alternation. SmsSent and SmsError both carry it, and none of the three
			/// jamming entries does.
			/// </summary>
			[Display("Roaming"),
			Sms("onRegRoam"), XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program Roam
			{	get { return roam; }
				// The roam field is never replaced: assigning a program hands it to roam.Set, so
				// the field keeps the same instance before and after. What happens with a null
				// value depends entirely on Set.
				set { roam.Set(value); }
			}
			/// <summary>
			/// RoamName and Roam share the roam field. For example, setting RoamName to "x" makes
			/// Roam return the same object, whose Name is now "x".
			/// </summary>
			[XmlA("roam"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String RoamName
			{	
				get { return roam.Name; }
				set { roam.Name = value; }
			}

			/// <summary>
			/// Sms("onRegInVip") links this event to a key. Only some events carry an Sms
			/// attribute; NatRoam, NotNatRoam, VoiceCon, the SMS, jamming, USB, battery and power
			/// entries have none.
			/// </summary>
			[Display("VIP/Home Network", "VIP/Domácí síť"),
			Sms("onRegInVip"), XmlNo, Default(null)]
			public C7.Program InVip
			{	get { return inVip; }
				set { inVip.Set(value); }
			}
			[XmlA("invip"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String InVipName
			{	
				get { return inVip.Name; }
				set { inVip.Name = value; }
			}

			/// <summary>
			/// NotVip follows the same pattern as InVip, but its backing field is notVip and its
			/// XmlA key is "novip". The property name, field name and key are three separate
			/// spellings.
			/// </summary>
			[Display("Not VIP Roaming", "Ne-VIP Roaming"),
			Sms("onRegNoVip"), XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program NotVip
			{	get { return notVip; }
				set { notVip.Set(value); }
			}
			[XmlA("novip"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String NotVipName
			{	
				get { return notVip.Name; }
				set { notVip.Name = value; }
			}

			/// <summary>
			/// National roaming has no Sms attribute, unlike the other roaming events above it.
			/// </summary>
			[Display("National Roaming", "Národní roaming"),
			XmlNo, Default(null)]
			public C7.Program NatRoam
			{	get { return natRoam; }
				set { natRoam.Set(value); }
			}
			[XmlA("natroam"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String NatRoamName
			{	
				get { return natRoam.Name; }
				set { natRoam.Name = value; }
			}

			/// <summary>
			/// The property is NotNatRoam, its field is noNatRoam and its XmlA key is "notnatr".
			/// Renaming one of these leaves the others unchanged, so the name accessor and the key
			/// stay tied only through the field.
			/// </summary>
			[Display("Not National Roaming", "Konec národního roamingu"),
			XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program NotNatRoam
			{	get { return noNatRoam; }
				set { noNatRoam.Set(value); }
			}
			[XmlA("notnatr"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String NotNatRoamName
			{	
				get { return noNatRoam.Name; }
				set { noNatRoam.Name = value; }
			}

			/// <summary>
			/// _RING carries no data and its getter always returns an empty string. Being read-only
			/// with a blank Display and Grid(Empty = true), it serves as a spacer entry ahead of
			/// the ring, call and SMS events.
			/// </summary>
			[XmlNo, Display(" "), Default(""), ReadOnly(true), Grid(Empty = true)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public String _RING
			{
				get {
					return "";
				}
			}

			/// <summary>
			/// The property is ShortRing, but its field is ring and its XmlA key is "shortRing".
			/// </summary>
			[Display("Short GSM Ringing", "Krátké prozvonění"),
			Sms("onRing"), XmlNo, Default(null)]
			public C7.Program ShortRing
			{	get { return ring; }
				set { ring.Set(value); }
			}
			[XmlA("shortRing"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String ShortRingName
			{	
				get { return ring.Name; }
				set { ring.Name = value; }
			}

			/// <summary>
			/// VoiceCon and VoiceDis form a start/end pair with separate fields, voiceCon and
			/// voiceDis. Setting one never touches the other.
			/// </summary>
			[Display("Voice Call in Progress", "Probíhá hovor"),
			XmlNo, Default(null)]
			public C7.Program VoiceCon
			{	get { return voiceCon; }
				set { voiceCon.Set(value); }
			}
			[XmlA("voiceCon"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String VoiceConName
			{	
				get { return voiceCon.Name; }
				set { voiceCon.Name = value; }
			}

			[Display("Voice Call Terminated", "Hovor ukončen"),
			XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program VoiceDis
			{	get { return voiceDis; }
				set { voiceDis.Set(value); }
			}
			[XmlA("voiceDis"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String VoiceDisName
			{	
				get { return voiceDis.Name; }
				set { voiceDis.Name = value; }
			}

			/// <summary>
			/// SmsSending, SmsSent and SmsError cover three stages of sending an SMS, and none of
			/// them has an Sms attribute.
			/// </summary>
			[Display("Sending SMS", "Odesílání SMS"),
			XmlNo, Default(null)]
			public C7.Program SmsSending
			{	get { return smsSending; }
				set { smsSending.Set(value); }
			}
			[XmlA("smsSending"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String SmsSendingName
			{	
				get { return smsSending.Name; }
				set { smsSending.Name = value; }
			}

			[Display("SMS Sent", "SMS odeslána"),
			XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program SmsSent
			{	get { return smsSent; }
				set { smsSent.Set(value); }
			}
			[XmlA("smsSent"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String SmsSentName
			{	
				get { return smsSent.Name; }
				set { smsSent.Name = value; }
			}

			/// <summary>
			/// SmsError carries Grid(Odd = false) just like SmsSent before it, so two consecutive
			/// entries share that setting.
			/// </summary>
			[Display("Sending Error", "Odeslání selhalo"),
			XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program SmsError
			{	get { return smsError; }
				set { smsError.Set(value); }
			}
			[XmlA("smsError"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String SmsErrorName
			{	
				get { return smsError.Name; }
				set { smsError.Name = value; }
			}

			/// <summary>
			/// _GSMEVT follows the same empty, read-only spacer pattern as _RING. The separators
			/// differ only in name, so each one stays a distinct property. It opens the GSM network
			/// group.
			/// </summary>
			[XmlNo, Display(" "), Default(""), ReadOnly(true), Grid(Empty = true)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public String _GSMEVT
			{
				get {
					return "";
				}
			}

			/// <summary>
			/// GsmGood and GsmBad are the registered and unregistered states, each with its own Sms
			/// key: "onGsmGood" and "onGsmBad".
			/// </summary>
			[Display("GSM Registered to Network", "Přihlášení do GSM sítě"),
			Sms("onGsmGood"), XmlNo, Default(null)]
			public C7.Program GsmGood
			{	get { return gsmGood; }
				set { gsmGood.Set(value); }
			}
			[XmlA("gsmGood"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String GsmGoodName
			{	
				get { return gsmGood.Name; }
				set { gsmGood.Name = value; }
			}

			[Display("GSM NOT Registered to Network", "Odhlášení z GSM sítě"),
			Sms("onGsmBad"), XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program GsmBad
			{	get { return gsmBad; }
				set { gsmBad.Set(value); }
			}
			[XmlA("gsmBad"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String GsmBadName
			{	
				get { return gsmBad.Name; }
				set { gsmBad.Name = value; }
			}

			/// <summary>
			/// GprsAtt and GprsDet pair GPRS attach and detach. Their XmlA keys match their field
			/// names, "gprsAtt" and "gprsDet".
			/// </summary>
			[Display("GPRS Activated", "Aktivace GPRS"),
			Sms("onGprsAtt"), XmlNo, Default(null)]
			public C7.Program GprsAtt
			{	get { return gprsAtt; }
				set { gprsAtt.Set(value); }
			}
			[XmlA("gprsAtt"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String GprsAttName
			{	
				get { return gprsAtt.Name; }
				set { gprsAtt.Name = value; }
			}

			[Display("GPRS Detached", "Zrušení GPRS"),
			Sms("onGprsDet"), XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program GprsDet
			{	get { return gprsDet; }
				set { gprsDet.Set(value); }
			}
			[XmlA("gprsDet"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String GprsDetName
			{	
				get { return gprsDet.Name; }
				set { gprsDet.Name = value; }
			}

			/// <summary>
			/// BadOper has no Sms attribute, while the following Operator and BTS change events do.
			/// </summary>
			[Display("GSM Operator Black-listed", "GSM operátor na černou listinu"),
			XmlNo, Default(null)]
			public C7.Program BadOper
			{	get { return badOper; }
				set { badOper.Set(value); }
			}
			[XmlA("badOper"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String BadOperName
			{	
				get { return badOper.Name; }
				set { badOper.Name = value; }
			}

			/// <summary>
			/// The property is Operator, its field is oper and its XmlA key is "oper".
			/// </summary>
			[Display("GSM Operator Change", "Změna GSM Operátora"),
			Sms("onOperChg"), XmlNo, Default(null)]
			public C7.Program Operator
			{	get { return oper; }
				set { oper.Set(value); }
			}
			[XmlA("oper"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String OperatorName
			{	
				get { return oper.Name; }
				set { oper.Name = value; }
			}

			[Display("GSM BTS Change", "Změna GSM BTS"),
			Sms("onBtsChg"), XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program BTS
			{	get { return bts; }
				set { bts.Set(value); }
			}
			[XmlA("bts"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String BTSName
			{	
				get { return bts.Name; }
				set { bts.Name = value; }
			}

			/// <summary>
			/// JamEarly and JamMaybe carry the same two-language Help text. JamSure, between them,
			/// has its own Help text that covers two device variants.
			/// </summary>
			[Display("Early (Possible) Jamming Warning (GC076)", "První varování na (možné) rušení (GC076)"),
			XmlNo, Default(null),
			Help("GSM BGS2 only (GC076, newer GC073, older GC055)", "Pouze pro GSM BGS2 (GC076, novější GC073, starší GC055)")]
			public C7.Program JamEarly
			{	get { return jamEarly; }
				set { jamEarly.Set(value); }
			}
			[XmlA("jamEarly"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String JamEarlyName
			{	
				get { return jamEarly.Name; }
				set { jamEarly.Name = value; }
			}

			/// <summary>
			/// JamSure's getter and setter work on jamSure only. The Help text on this entry does
			/// not change which field is read or written.
			/// </summary>
			[Display("GSM Jammed by Jammer (GC076 or FW 6.00+)", "GSM rušeno rušičkou (GC076 nebo FW 6.00+)"),
			XmlNo, Default(null),
			Help("GC092+/VT executes only this action (implemented in FW 6.00)\nGSM BGS2 executed this action when it is almost certain there is GSM jamming device nearby", "GC092+/VT spouští pouze tuto akci (funkce od FW 6.00)\nGSM BGS2 touto akcí signalizuje, že je téměř jistě v blízkosti rušička GSM")]
			public C7.Program JamSure
			{	get { return jamSure; }
				set { jamSure.Set(value); }
			}
			[XmlA("jamSure"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String JamSureName
			{	
				get { return jamSure.Name; }
				set { jamSure.Name = value; }
			}

			[Display("GSM Signal Iterference (GC076)", "GSM zarušeno (GC076)"),
			XmlNo,	Default(null),
			Help("GSM BGS2 only (GC076, newer GC073, older GC055)", "Pouze pro GSM BGS2 (GC076, novější GC073, starší GC055)")]
			public C7.Program JamMaybe
			{	get { return jamMaybe; }
				set { jamMaybe.Set(value); }
			}
			[XmlA("jamMaybe"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String JamMaybeName
			{	
				get { return jamMaybe.Name; }
				set { jamMaybe.Name = value; }
			}

			/// <summary>
			/// _GSMEVT2 is another empty spacer. It separates the GPRS limit and counter events
			/// from the GSM events above it.
			/// </summary>
			[XmlNo, Display(" "), Default(""), ReadOnly(true), Grid(Empty = true)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public String _GSMEVT2
			{
				get {
					return "";
				}
			}

			/// <summary>
			/// GprsLim and GprsNoLim pair a shutdown with its restoration. Each has its own Sms key
			/// and its own field.
			/// </summary>
			[Display("GPRS Safety Shutdown", "Bezpečnostní vypnutí GPRS"),
			Sms("onGprsLim"), XmlNo, Default(null)]
			public C7.Program GprsLim
			{	get { return gprsLim; }
				set { gprsLim.Set(value); }
			}
			[XmlA("gprsLim"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String GprsLimName
			{	
				get { return gprsLim.Name; }
				set { gprsLim.Name = value; }
			}

			[Display("GPRS Restored", "GPRS obnoveno"),
			Sms("onGprsNoLim"), XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program GprsNoLim
			{	get { return gprsNoLim; }
				set { gprsNoLim.Set(value); }
			}
			[XmlA("gprsNoLim"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String GprsNoLimName
			{	
				get { return gprsNoLim.Name; }
				set { gprsNoLim.Name = value; }
			}

			/// <summary>
			/// GprsWarn and GprsGood pair the counter warning level with the good level. Only
			/// GprsGood carries Grid(Odd = false).
			/// </summary>
			[Display("GPRS Counter Warning Level", "Varování GPRS čítače"),
			Sms("onGprsWarn"), XmlNo, Default(null)]
			public C7.Program GprsWarn
			{	get { return gprsWarn; }
				set { gprsWarn.Set(value); }
			}
			[XmlA("gprsWarn"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String GprsWarnName
			{	
				get { return gprsWarn.Name; }
				set { gprsWarn.Name = value; }
			}

			[Display("GPRS Counter Good Level", "GPRS čítač v pořádku"),
			Sms("onGprsGood"), XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program GprsGood
			{	get { return gprsGood; }
				set { gprsGood.Set(value); }
			}
			[XmlA("gprsGood"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String GprsGoodName
			{	
				get { return gprsGood.Name; }
				set { gprsGood.Name = value; }
			}

			/// <summary>
			/// _BATTERY is a blank spacer. It is followed straight away by _BATTERYH, so two empty
			/// read-only members open the power group.
			/// </summary>
			[XmlNo, Display(" "), Default(""), ReadOnly(true), Grid(Empty = true)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public String _BATTERY
			{
				get {
					return "";
				}
			}

			/// <summary>
			/// Unlike the other separators, _BATTERYH has a caption in both languages, "Power" and
			/// "Napájení", and Grid(Header = true) instead of Grid(Empty = true). Its getter still
			/// returns an empty string.
			/// </summary>
			[XmlNo, Display("Power", "Napájení"), Grid(Header = true), Default(""), ReadOnly(true)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public String _BATTERYH
			{
				get {
					return "";
				}
			}

			/// <summary>
			/// UsbPwr and UsbOff pair USB powered and unpowered states, with fields usbPwr and
			/// usbOff.
			/// </summary>
			[Display("USB Powered", "USB připojeno (napájeno)"),
			XmlNo, Default(null)]
			public C7.Program UsbPwr
			{	get { return usbPwr; }
				set { usbPwr.Set(value); }
			}
			[XmlA("usbPwr"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String UsbPwrName
			{	
				get { return usbPwr.Name; }
				set { usbPwr.Name = value; }
			}

			[Display("USB Off (Unpowered)", "USB odpojeno (nenapájeno)"),
			XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program UsbOff
			{	get { return usbOff; }
				set { usbOff.Set(value); }
			}
			[XmlA("usbOff"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String UsbOffName
			{	
				get { return usbOff.Name; }
				set { usbOff.Name = value; }
			}

			/// <summary>
			/// The charge start and end events use the fields batChrg and batChOff. Their XmlA keys
			/// have the same spelling as those fields.
			/// </summary>
			[Display("Start of Battery Charging", "Baterie se nabíjí"),
			XmlNo, Default(null)]
			public C7.Program BatChrg
			{	get { return batChrg; }
				set { batChrg.Set(value); }
			}
			[XmlA("batChrg"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String BatChrgName
			{	
				get { return batChrg.Name; }
				set { batChrg.Name = value; }
			}

			[Display("End of Battery Charging", "Konec dobíjení baterie"),
			XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program BatChOff
			{	get { return batChOff; }
				set { batChOff.Set(value); }
			}
			[XmlA("batChOff"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String BatChOffName
			{	
				get { return batChOff.Name; }
				set { batChOff.Name = value; }
			}

			/// <summary>
			/// BatCon and BatDis pair battery detected and absent. Like the rest of the power
			/// group, they have no Sms attribute.
			/// </summary>
			[Display("Battery Detected", "Baterie detekována"),
			XmlNo, Default(null)]
			public C7.Program BatCon
			{	get { return batCon; }
				set { batCon.Set(value); }
			}
			[XmlA("batCon"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String BatConName
			{	
				get { return batCon.Name; }
				set { batCon.Name = value; }
			}

			[Display("Battery Not Available", "Baterie nepřítomna"),
			XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program BatDis
			{	get { return batDis; }
				set { batDis.Set(value); }
			}
			[XmlA("batDis"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String BatDisName
			{	
				get { return batDis.Name; }
				set { batDis.Name = value; }
			}

			/// <summary>
			/// BatOn and BatOff name GC076 in their captions only. Unlike the jamming entries, they
			/// carry no Help attribute.
			/// </summary>
			[Display("Battery On-line (GC076)", "Baterie připnuta (GC076)"),
			XmlNo, Default(null)]
			public C7.Program BatOn
			{	get { return batOn; }
				set { batOn.Set(value); }
			}
			[XmlA("batOn"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String BatOnName
			{	
				get { return batOn.Name; }
				set { batOn.Name = value; }
			}

			[Display("Battery Off-line (GC076)", "Baterie odepnuta (GC076)"),
			XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program BatOff
			{	get { return batOff; }
				set { batOff.Set(value); }
			}
			[XmlA("batOff"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String BatOffName
			{	
				get { return batOff.Name; }
				set { batOff.Name = value; }
			}

			/// <summary>
			/// _POWER is an empty spacer that separates the battery events from the two
			/// supply-voltage pairs below it.
			/// </summary>
			[XmlNo, Display(" "), Default(""), ReadOnly(true), Grid(Empty = true)]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public String _POWER
			{
				get {
					return "";
				}
			}

			/// <summary>
			/// Each supply has its own low and restored fields: pwr1lo and pwr1ok for #1, pwr2lo
			/// and pwr2ok for #2. Assigning Pwr1Lo never affects the #2 fields.
			/// </summary>
			[Display("Power #1 Low", "Nízké napětí #1"),
			XmlNo, Default(null)]
			public C7.Program Pwr1Lo
			{	get { return pwr1lo; }
				set { pwr1lo.Set(value); }
			}
			[XmlA("pwr1lo"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String Pwr1LoName
			{	
				get { return pwr1lo.Name; }
				set { pwr1lo.Name = value; }
			}

			[Display("Power #1 Restored", "Napětí #1 obnoveno"),
			XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program Pwr1Ok
			{	get { return pwr1ok; }
				set { pwr1ok.Set(value); }
			}
			[XmlA("pwr1ok"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String Pwr1OkName
			{	
				get { return pwr1ok.Name; }
				set { pwr1ok.Name = value; }
			}

			[Display("Power #2 Low", "Nízké napětí #2"),
			XmlNo, Default(null)]
			public C7.Program Pwr2Lo
			{	get { return pwr2lo; }
				set { pwr2lo.Set(value); }
			}
			[XmlA("pwr2lo"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String Pwr2LoName
			{	
				get { return pwr2lo.Name; }
				set { pwr2lo.Name = value; }
			}

			/// <summary>
			/// Pwr2Ok ends the list with the same Set and Name pairing as every other event. Adding
			/// an event means adding a field, a program property and a name accessor in the same
			/// pattern.
			/// </summary>
			[Display("Power #2 Restored", "Napětí #2 obnoveno"),
			XmlNo, Default(null), Grid(Odd = false)]
			public C7.Program Pwr2Ok
			{	get { return pwr2ok; }
				set { pwr2ok.Set(value); }
			}
			[XmlA("pwr2ok"), Default("")]
			[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
			public String Pwr2OkName
			{	
				get { return pwr2ok.Name; }
				set { pwr2ok.Name = value; }
			}

		} // SystemActions

	} // C7
} // Level
