/*
 * Exposes a fixed set of event slots, each a pair of properties over one backing object. One
 * property is typed Program and carries an English and Czech Display label. The other is a hidden
 * string property that reads and writes that same object's Name under an XML attribute key. The
 * two faces share state only through the backing object: a name written through the string
 * property is the Name of the object the Program getter returns, and a Program assigned through
 * the setter is handed to that object's Set. Read-only properties that always return an empty
 * string sit between the groups and carry Grid flags for spacer and header entries.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using Solvario;
using static Solvario.Notifying;

namespace Level {
	public partial class C7 {

		public partial class SystemActions : Params, IClearable {

			/// <summary>
			/// Spacer entry for the first group. It has a one-space label and Grid(Empty=true), is
			/// tagged XmlNo and ReadOnly(true), and has only a constant getter, so it holds no data
			/// and offers nothing to write through. Advanced=true matches the event slots of this
			/// group.
			/// </summary>
			[XmlNo, Display(" "), Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Empty=true,Advanced=true)]
			public string _OTHER_ { get { return ""; } }
			/// <summary>
			/// Header entry for the "Other" group. It has the same constant empty value as the
			/// spacer above; only the Grid flag differs, Header instead of Empty.
			/// </summary>
			[XmlNo, Display("Other","Ostatní"), Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Header=true,Advanced=true)] 
			public string _OTHER { get { return ""; } }

            /// <summary>
            /// Program face of the low-credit slot. The getter casts the backing object, so it
            /// throws InvalidCastException if that object is not a Program at run time and yields
            /// null if the object is null. The setter delegates to the backing object's Set instead
            /// of replacing the field, so LowCreditName keeps reading the same object.
            /// </summary>
            [Display("Low SIM Credit","Nízký kredit SIM"), XmlNo, Default(null), Grid(Advanced = true)] 
            public Program LowCredit { get { return (Program)crdlo; } set { crdlo.Set(value); } }
			/// <summary>
			/// Stored face of the same slot. Browsable(false) hides it from the property grid and
			/// EditorBrowsable(Never) hides it from code completion. It writes only Name on the
			/// backing object and does not go through Set. The attribute key is given explicitly as
			/// "lowCredit", so changing that string, not the property name, changes what the
			/// attribute is called.
			/// </summary>
			[XmlA("lowCredit"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string LowCreditName { get { return crdlo.Name; } set { crdlo.Name = value; } }

			[Display("Report Full","Přeplnění reportu"), XmlNo, Default(null), Grid(Advanced=true)] 
            public Program LogFull { get { return (Program)logFull; } set { logFull.Set(value); } }
			/// <summary>
			/// The declared default "" pairs with Default(null) on LogFull, so an unassigned slot
			/// is described by an empty name on the string side and null on the Program side.
			/// </summary>
			[XmlA("logFull"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string LogFullName { get { return logFull.Name; } set { logFull.Name = value; } } 
			
			/// <summary>
			/// Grid(Odd=false) sets the odd flag for this entry only, as on several later slots. It
			/// affects how the entry is flagged for the grid, not the stored name.
			/// </summary>
			[Display("Report (Partially) Deleted","Smazání (části) reportu"), XmlNo, Default(null), Grid(Advanced=true,Odd=false)] 
            public Program LogDelete { get { return (Program)logDel; } set { logDel.Set(value); } }
			[XmlA("logDelete"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string LogDeleteName { get { return logDel.Name; } set { logDel.Name = value; } } 

			/// <summary>
			/// This is the only slot here with an Sms attribute. It gives the key "onLogModulo"
			/// alongside the XmlA key "logModulo", and the two strings are separate, so editing one
			/// does not change the other.
			/// </summary>
			[Display("Automatic report transmission","Automatické odeslání reportu"),Sms("onLogModulo"), XmlNo, Default(null), Grid(Advanced=true,Odd=false)] 
            public Program LogModulo { get { return (Program)logMod; } set { logMod.Set(value); } }
			[XmlA("logModulo"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string LogModuloName { get { return logMod.Name; } set { logMod.Name = value; } } 
				
			/// <summary>
			/// The OBD-code slot has the same cast-and-Set shape. A Program assigned here reaches
			/// stored data only through the backing object's Name, which ObdCodeName exposes.
			/// </summary>
			[Display("OBD Codes Received","Přijetí OBD kódů"), XmlNo, Default(null), Grid(Advanced=true)] 
            public Program ObdCode { get { return (Program)obdCode; } set { obdCode.Set(value); } }
			[XmlA("obdCode"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string ObdCodeName { get { return obdCode.Name; } set { obdCode.Name = value; } }

            /// <summary>
            /// Display has only an English label here, unlike every other event slot in this class,
            /// which passes both an English and a Czech string.
            /// </summary>
            [Display("GPS COM Watchdog"), XmlNo, Default(null), Grid(Advanced = true)] 
            public Program GpsNoComm { get { return (Program)gpsNoComm; } set { gpsNoComm.Set(value); } }
            /// <summary>
            /// Each XmlA key is its Program property's name with a lowercase first letter. Backing
            /// object names do not always match (crdlo, logDel, logMod), so the key, not the field
            /// name, links the stored attribute to its slot.
            /// </summary>
            [XmlA("gpsNoComm"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string GpsNoCommName { get { return gpsNoComm.Name; } set { gpsNoComm.Name = value; } }

			/// <summary>
			/// Spacer before the CAN bus and 3D sensor group. Neither it nor the group's slots set
			/// Advanced, unlike the first group.
			/// </summary>
			[XmlNo, Display(" "), Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Empty=true)]
			public string _CANEVT { get { return ""; } }
			/// <summary>
			/// Header entry for this group. Later groups get only a spacer with no header entry.
			/// </summary>
			[XmlNo, Display("CAN Bus + 3D Sensor","CAN Bus a 3D senzor"), Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Header=true)] 
			public string _CANEVTH { get { return ""; } }

            /// <summary>
            /// The Z-axis and XY-axis calibration slots open this group, and both set Odd=false.
            /// </summary>
            [Display("Z-axis Direction Found (Gravity)", "Nalezen směry osy Z (gravitace)"), XmlNo, Default(null), Grid(Odd = false)]
            public Program MotCalZ { get { return (Program)motCalZ; } set { motCalZ.Set(value); } }
            [XmlA("motCalZ"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string MotCalZName { get { return motCalZ.Name; } set { motCalZ.Name = value; } }

            [Display("XY-axis Direction Found (Forward and Side)", "Nalezen směr os XY (vpřed a do strany)"), XmlNo, Default(null), Grid(Odd = false)]
            public Program MotCalXY { get { return (Program)motCalXY; } set { motCalXY.Set(value); } }
            [XmlA("motCalXY"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string MotCalXYName { get { return motCalXY.Name; } set { motCalXY.Name = value; } }

            /// <summary>
            /// The XY estimate slot has its own backing object, separate from motCalXY. The
            /// estimate and the found direction can therefore hold different programs, and
            /// assigning one writes nothing into the other.
            /// </summary>
            [Display("XY-axis Direction Estimate Found","Odhadnut směr os XY"), XmlNo, Default(null), Grid(Odd=false)] 
            public Program MotArmXY { get { return (Program)motArmXY; } set { motArmXY.Set(value); } }
			[XmlA("motArmXY"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string MotArmXYName { get { return motArmXY.Name; } set { motArmXY.Name = value; } } 
			
			/// <summary>
			/// There are three driver-card slots: one general slot and one for each driver number,
			/// each with its own key. Nothing in this class copies a program from the general slot
			/// to driver 1 or driver 2.
			/// </summary>
			[Display("Driver ID/Card Change","Změna karty řidiče"), XmlNo, Default(null)] 
            public Program DrvIdChg { get { return (Program)drvIdChg; } set { drvIdChg.Set(value); } }
			[XmlA("drvIdChg"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DrvIdChgName { get { return drvIdChg.Name; } set { drvIdChg.Name = value; } } 
			
			[Display("1. Driver ID/Card Change","Změna karty 1. řidiče"), XmlNo, Default(null)] 
            public Program DrvId1Chg { get { return (Program)drvId1Chg; } set { drvId1Chg.Set(value); } }
			[XmlA("drvId1Chg"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DrvId1ChgName { get { return drvId1Chg.Name; } set { drvId1Chg.Name = value; } } 
			
			[Display("2. Driver ID/Card Change","Změna karty 2. řidiče"), XmlNo, Default(null)] 
            public Program DrvId2Chg { get { return (Program)drvId2Chg; } set { drvId2Chg.Set(value); } }
			[XmlA("drvId2Chg"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DrvId2ChgName { get { return drvId2Chg.Name; } set { drvId2Chg.Name = value; } } 
			
			/// <summary>
			/// Spacer with no header between the driver-card slots and the CAN bus state slots.
			/// These slots remain under the CAN Bus and 3D Sensor header declared above.
			/// </summary>
			[XmlNo, Display(" "), Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Empty=true)]
			public string _CANEVT2 { get { return ""; } }
            /// <summary>
            /// CanBusOn and CanBusOff are separate slots, so each can hold or lack a program on its
            /// own. Only CanBusOff sets Odd=false.
            /// </summary>
            [Display("CAN Bus Running", "CAN Bus běží"), XmlNo, Default(null)]
            public Program CanBusOn { get { return (Program)canBusOn; } set { canBusOn.Set(value); } }
            [XmlA("canBusOn"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string CanBusOnName { get { return canBusOn.Name; } set { canBusOn.Name = value; } }

            [Display("CAN Bus Off", "CAN Bus vypnut"), XmlNo, Default(null), Grid(Odd = false)]
            public Program CanBusOff { get { return (Program)canBusOff; } set { canBusOff.Set(value); } }
            [XmlA("canBusOff"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string CanBusOffName { get { return canBusOff.Name; } set { canBusOff.Name = value; } }

            /// <summary>
            /// Slots for a claimed source address, recorded software versions and the DM2 and DM4
            /// records. Each record type has its own backing object and key (canGotDM2, canGotDM4),
            /// so they are assigned independently.
            /// </summary>
            [Display("Source Address Claimed", "Získání zdrojové adresy"), XmlNo, Default(null)]
            public Program CanGotAddr { get { return (Program)canGotAddr; } set { canGotAddr.Set(value); } }
            [XmlA("canGotAddr"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string CanGotAddrName { get { return canGotAddr.Name; } set { canGotAddr.Name = value; } }

            [Display("SW Versions Recorded", "SW verze zapsány"), XmlNo, Default(null)]
            public Program CanGotVer { get { return (Program)canGotVer; } set { canGotVer.Set(value); } }
            [XmlA("canGotVer"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string CanGotVerName { get { return canGotVer.Name; } set { canGotVer.Name = value; } }

            [Display("DM2 Recorded", "DM2 zapsány"), XmlNo, Default(null)]
            public Program CanGotDM2 { get { return (Program)canGotDM2; } set { canGotDM2.Set(value); } }
            [XmlA("canGotDM2"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string CanGotDM2Name { get { return canGotDM2.Name; } set { canGotDM2.Name = value; } }

            [Display("DM4 Recorded", "DM4 zapsány"), XmlNo, Default(null)]
            public Program CanGotDM4 { get { return (Program)canGotDM4; } set { canGotDM4.Set(value); } }
            [XmlA("canGotDM4"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string CanGotDM4Name { get { return canGotDM4.Name; } set { canGotDM4.Name = value; } }

			/// <summary>
			/// Spacer opening the driving-events group. Slot properties here start with De, and
			/// their keys with de.
			/// </summary>
			[XmlNo, Display(" "), Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Empty=true)]
			public string _DREVT { get { return ""; } }
			/// <summary>
			/// In this group only DeStop and DeNrStop carry a Grid attribute, setting Odd=false.
			/// The other slots, starting with this long-braking one, use no Grid settings at all.
			/// </summary>
			[Display("Long Braking","Dlouhé brždění"), XmlNo, Default(null)] 
            public Program DeBrake { get { return (Program)deBrake; } set { deBrake.Set(value); } }
			[XmlA("deBrake"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DeBrakeName { get { return deBrake.Name; } set { deBrake.Name = value; } } 
			
			[Display("Long Idling","Volnoběh dlouho"), XmlNo, Default(null)] 
            public Program DeIdle { get { return (Program)deIdle; } set { deIdle.Set(value); } }
			[XmlA("deIdle"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DeIdleName { get { return deIdle.Name; } set { deIdle.Name = value; } } 
				
			[Display("High Revolitions","Vysoké otáčky"), XmlNo, Default(null)] 
            public Program DeHighRpm { get { return (Program)deHighRpm; } set { deHighRpm.Set(value); } }
			[XmlA("deHighRpm"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DeHighRpmName { get { return deHighRpm.Name; } set { deHighRpm.Name = value; } } 
				
			[Display("Clutch Too Long","Spojka dlouho"), XmlNo, Default(null)] 
            public Program DeClutch { get { return (Program)deClutch; } set { deClutch.Set(value); } }
			[XmlA("deClutch"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DeClutchName { get { return deClutch.Name; } set { deClutch.Name = value; } } 
			
			[Display("Rapid Acceleration","Prudké zrychlení"), XmlNo, Default(null)] 
            public Program DeAccel { get { return (Program)deAccel; } set { deAccel.Set(value); } }
			[XmlA("deAccel"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DeAccelName { get { return deAccel.Name; } set { deAccel.Name = value; } } 
				
			[Display("High Speed","Vysoká rychlost"), XmlNo, Default(null)] 
            public Program DeSpeed { get { return (Program)deSpeed; } set { deSpeed.Set(value); } }
			[XmlA("deSpeed"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DeSpeedName { get { return deSpeed.Name; } set { deSpeed.Name = value; } } 
				
			/// <summary>
			/// DeStart/DeStop and DeNrStart/DeNrStop are start and stop pairs kept as separate
			/// objects. In each pair only the stop entry sets Odd=false.
			/// </summary>
			[Display("Ride Start","Rozjezd"), XmlNo, Default(null)] 
            public Program DeStart { get { return (Program)deStart; } set { deStart.Set(value); } }
			[XmlA("deStart"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DeStartName { get { return deStart.Name; } set { deStart.Name = value; } } 
				
			[Display("Ride Stop","Zastavení"), XmlNo, Default(null), Grid(Odd=false)] 
            public Program DeStop { get { return (Program)deStop; } set { deStop.Set(value); } }
			[XmlA("deStop"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DeStopName { get { return deStop.Name; } set { deStop.Name = value; } } 
				
			[Display("Ride with Neutral","Jízda na neutrál"), XmlNo, Default(null)] 
            public Program DeNrStart { get { return (Program)deNrStart; } set { deNrStart.Set(value); } }
			[XmlA("deNrStart"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DeNrStartName { get { return deNrStart.Name; } set { deNrStart.Name = value; } } 
			
			[Display("Ride with Neutral Stop","Konec jízdy na neutrál"), XmlNo, Default(null), Grid(Odd=false)] 
            public Program DeNrStop { get { return (Program)deNrStop; } set { deNrStop.Set(value); } }
			[XmlA("deNrStop"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string DeNrStopName { get { return deNrStop.Name; } set { deNrStop.Name = value; } } 
			
			/// <summary>
			/// Spacer for the Sd group, which holds two deceleration and two acceleration slots. In
			/// each direction the second, stronger slot sets Odd=false and the first sets no Grid
			/// flag.
			/// </summary>
			[XmlNo, Display(" "), Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Empty=true)]
			public string _SDEVT { get { return ""; } }
			[Display("Weaker Decceleration","Slabší zpomalení"), XmlNo, Default(null)] 
            public Program SdDecc1 { get { return (Program)sdDecc1; } set { sdDecc1.Set(value); } }
			[XmlA("sdDecc1"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string SdDecc1Name { get { return sdDecc1.Name; } set { sdDecc1.Name = value; } } 
				
			[Display("Stronger Decceleration","Silnější zpomalení"), XmlNo, Default(null), Grid(Odd=false)] 
            public Program SdDecc2 { get { return (Program)sdDecc2; } set { sdDecc2.Set(value); } }
			[XmlA("sdDecc2"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string SdDecc2Name { get { return sdDecc2.Name; } set { sdDecc2.Name = value; } } 
				
			[Display("Weaker Acceleration","Slabší zrychlení"), XmlNo, Default(null)] 
            public Program SdAcc1 { get { return (Program)sdAcc1; } set { sdAcc1.Set(value); } }
			[XmlA("sdAcc1"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string SdAcc1Name { get { return sdAcc1.Name; } set { sdAcc1.Name = value; } } 
			
			[Display("Stronger Acceleration","Silnější zrychlení"), XmlNo, Default(null), Grid(Odd=false)] 
            public Program SdAcc2 { get { return (Program)sdAcc2; } set { sdAcc2.Set(value); } }
			[XmlA("sdAcc2"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string SdAcc2Name { get { return sdAcc2.Name; } set { sdAcc2.Name = value; } } 
				
			/// <summary>
			/// Spacer for the Ge group of three braking levels followed by three acceleration
			/// levels. Levels 2 and 3 set Odd=false, while level 1 sets no Grid flag.
			/// </summary>
			[XmlNo, Display(" "), Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Empty=true)]
			public string _3DEVT { get { return ""; } }
			/// <summary>
			/// Each level has its own backing object and key, so assigning a program to one level
			/// writes nothing into another level's Name.
			/// </summary>
			[Display("Low Braking","Mírné brždění"), XmlNo, Default(null)] 
            public Program GeBrake1 { get { return (Program)geBrake1; } set { geBrake1.Set(value); } }
			[XmlA("geBrake1"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string GeBrake1Name { get { return geBrake1.Name; } set { geBrake1.Name = value; } } 
				
			[Display("Medium Braking","Střední brždění"), XmlNo, Default(null), Grid(Odd=false)] 
            public Program GeBrake2 { get { return (Program)geBrake2; } set { geBrake2.Set(value); } }
			[XmlA("geBrake2"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string GeBrake2Name { get { return geBrake2.Name; } set { geBrake2.Name = value; } } 
				
			[Display("Strong Braking","Silné brždění"), XmlNo, Default(null), Grid(Odd=false)] 
            public Program GeBrake3 { get { return (Program)geBrake3; } set { geBrake3.Set(value); } }
			[XmlA("geBrake3"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string GeBrake3Name { get { return geBrake3.Name; } set { geBrake3.Name = value; } } 
				
			[Display("Low Acceleration","Mírné zrychlení"), XmlNo, Default(null)] 
            public Program GeAccel1 { get { return (Program)geAccel1; } set { geAccel1.Set(value); } }
			[XmlA("geAccel1"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string GeAccel1Name { get { return geAccel1.Name; } set { geAccel1.Name = value; } } 
				
			[Display("Medium Acceleration","Střední zrychlení"), XmlNo, Default(null), Grid(Odd=false)] 
            public Program GeAccel2 { get { return (Program)geAccel2; } set { geAccel2.Set(value); } }
			[XmlA("geAccel2"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string GeAccel2Name { get { return geAccel2.Name; } set { geAccel2.Name = value; } } 
				
			/// <summary>
			/// This is the last slot. A slot added after it needs the same two faces over its own
			/// backing object to match how every slot here is stored: a Program property tagged
			/// XmlNo with Default(null), and a Name property with an XmlA key and Default("").
			/// </summary>
			[Display("High Acceleration","Velké zrychlení"), XmlNo, Default(null), Grid(Odd=false)] 
            public Program GeAccel3 { get { return (Program)geAccel3; } set { geAccel3.Set(value); } }
			[XmlA("geAccel3"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] 
            public string GeAccel3Name { get { return geAccel3.Name; } set { geAccel3.Name = value; } } 
		}


	}
}
