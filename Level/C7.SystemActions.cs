/*
 * Binds named device events (reset, wakeups, alarms, GPS fix, SIM credit, incoming packets, nRF
 * cards, PING, confirmed reports and network registration) each to a Program, with one
 * Ref<Program> field per event. The constructor keeps the owning root and then creates every Ref,
 * passing this instance and a key string. Each event is exposed through two properties over the
 * same Ref. The Program-typed one returns the field and hands new values to Ref.Set. The string
 * one reads and writes Ref.Name, so a binding can be made by object or by name. A few empty,
 * read-only string properties hold no data and differ only in their attributes, which sit between
 * the groups of actions.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using INT = System.Int32;
using STR = System.String;
using BOL = System.Boolean;
using BYT = System.Byte;
using U16 = System.UInt16;
using U32 = System.UInt32;
using FLT = System.Single;

using Solvario;
using static Solvario.Notifying;

#pragma warning disable CS0612
namespace Level
{
    public partial class C7 : WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7
    {
        public partial class SystemActions : Params, IClearable
        {

            /// <summary>
            /// Builds the whole action set in one pass. It stores the root first, then gives every
            /// Ref this SystemActions instance, not the root, as its first argument.
            /// </summary>
            public SystemActions(C7 root)
            {
                // Assigned ahead of all the Ref creations below, so the root is already stored
                // when each Ref is constructed with this instance.
                this.root = root;
                // The properties below use their Ref fields with no null check in both getter and
                // setter, so each field has to be created here before use. A new action needs a
                // line in this list as well as its two properties; otherwise reading its Name or
                // calling its setter throws NullReferenceException.
                reset = new Ref<Program>(this, "Reset");
                // The key string given to a Ref need not match its field or property name. Here
                // the field is fstgps, the property FirstGps, the XmlA name firstGps and the key
                // FirstGps, so these identifiers are independent and each must be changed on its
                // own when renaming.
                fstgps = new Ref<Program>(this, "FirstGps");
                crdlo = new Ref<Program>(this, "LowCredit");
                ring = new Ref<Program>(this, "ShortRing");
                logMod = new Ref<Program>(this, "LogModulo");
                logFull = new Ref<Program>(this, "LogFull");
                logDel = new Ref<Program>(this, "LogDelete");
                badPing = new Ref<Program>(this, "BadPing");
                pingOk = new Ref<Program>(this, "PingOk");
                pwr1lo = new Ref<Program>(this, "Pwr1Lo");
                pwr1ok = new Ref<Program>(this, "Pwr1Ok");
                pwr2lo = new Ref<Program>(this, "Pwr2Lo");
                pwr2ok = new Ref<Program>(this, "Pwr2Ok");
                home = new Ref<Program>(this, "Home");
                roam = new Ref<Program>(this, "Roam");
                inVip = new Ref<Program>(this, "InVip");
                notVip = new Ref<Program>(this, "NotVip");
                oper = new Ref<Program>(this, "Operator");
                bts = new Ref<Program>(this, "BTS");
                gsmGood = new Ref<Program>(this, "GsmGood");
                gsmBad = new Ref<Program>(this, "GsmBad");
                gprsAtt = new Ref<Program>(this, "GprsAtt");
                gprsDet = new Ref<Program>(this, "GprsDet");
                gprsLim = new Ref<Program>(this, "GprsLim");
                gprsWarn = new Ref<Program>(this, "GprsWarn");
                gprsGood = new Ref<Program>(this, "GprsGood");
                gprsNoLim = new Ref<Program>(this, "GprsNoLim");
                badOper = new Ref<Program>(this, "BadOper");
                voiceCon = new Ref<Program>(this, "VoiceCon");
                voiceDis = new Ref<Program>(this, "VoiceDis");
                nrfBeat = new Ref<Program>(this, "NrfBeat");
                nrfReset = new Ref<Program>(this, "NrfReset");
                nrfAdded = new Ref<Program>(this, "NrfAdded");
                deBrake = new Ref<Program>(this, "DeBrake");
                deIdle = new Ref<Program>(this, "DeIdle");
                deHighRpm = new Ref<Program>(this, "DeHighRpm");
                deClutch = new Ref<Program>(this, "DeClutch");
                deAccel = new Ref<Program>(this, "DeAccel");
                deSpeed = new Ref<Program>(this, "DeSpeed");
                geBrake1 = new Ref<Program>(this, "GeBrake1");
                geBrake2 = new Ref<Program>(this, "GeBrake2");
                geBrake3 = new Ref<Program>(this, "GeBrake3");
                geAccel1 = new Ref<Program>(this, "GeAccel1");
                geAccel2 = new Ref<Program>(this, "GeAccel2");
                geAccel3 = new Ref<Program>(this, "GeAccel3");
                geLeft1 = new Ref<Program>(this, "GeLeft1");
                geLeft2 = new Ref<Program>(this, "GeLeft2");
                geLeft3 = new Ref<Program>(this, "GeLeft3");
                geRight1 = new Ref<Program>(this, "GeRight1");
                geRight2 = new Ref<Program>(this, "GeRight2");
                geRight3 = new Ref<Program>(this, "GeRight3");
                geHoriz1 = new Ref<Program>(this, "GeHoriz1");
                geHoriz2 = new Ref<Program>(this, "GeHoriz2");
                geHoriz3 = new Ref<Program>(this, "GeHoriz3");
                geZProt = new Ref<Program>(this, "GeZProt");
                obdCode = new Ref<Program>(this, "ObdCode");
                beOnRoad = new Ref<Program>(this, "BeOnRoad");
                batChOff = new Ref<Program>(this, "BatChOff");
                batChrg = new Ref<Program>(this, "BatChrg");
                batOn = new Ref<Program>(this, "BatOn");
                batOff = new Ref<Program>(this, "BatOff");
                batCon = new Ref<Program>(this, "BatCon");
                batDis = new Ref<Program>(this, "BatDis");
                crSent = new Ref<Program>(this, "CrSent");
                crConf = new Ref<Program>(this, "CrConf");
                // The field wizfi gets the key WizFiPkt, which is spelled like the property
                // WizFiPkt, while the XmlA name further down stays wizfi.
                wizfi = new Ref<Program>(this, "WizFiPkt");
                deStart = new Ref<Program>(this, "DeStart");
                deStop = new Ref<Program>(this, "DeStop");
                deNrStart = new Ref<Program>(this, "DeNrStart");
                deNrStop = new Ref<Program>(this, "DeNrStop");
                geZBump = new Ref<Program>(this, "GeZBump");
                highG = new Ref<Program>(this, "HighG");
                highG2 = new Ref<Program>(this, "HighG2");
                highG3 = new Ref<Program>(this, "HighG3");
                highG4 = new Ref<Program>(this, "HighG4");
                sdDecc1 = new Ref<Program>(this, "SdDecc1");
                sdDecc2 = new Ref<Program>(this, "SdDecc2");
                sdAcc1 = new Ref<Program>(this, "SdAcc1");
                sdAcc2 = new Ref<Program>(this, "SdAcc2");
                natRoam = new Ref<Program>(this, "NatRoam");
                noNatRoam = new Ref<Program>(this, "NotNatRoam");
                smsSending = new Ref<Program>(this, "SmsSending");
                smsSent = new Ref<Program>(this, "SmsSent");
                smsError = new Ref<Program>(this, "SmsError");
                usbPwr = new Ref<Program>(this, "UsbPwr");
                usbOff = new Ref<Program>(this, "UsbOff");
                usbOpen = new Ref<Program>(this, "UsbOpen");
                usbClose = new Ref<Program>(this, "UsbClose");
                motWake = new Ref<Program>(this, "MotWake");
                nrfFirst = new Ref<Program>(this, "NrfFirst");
                nrfSecond = new Ref<Program>(this, "NrfSecond");
                nrfLost = new Ref<Program>(this, "NrfLost");
                canBusOn = new Ref<Program>(this, "CanBusOn");
                canBusOff = new Ref<Program>(this, "CanBusOff");
                canBusWarn = new Ref<Program>(this, "CanBusWarn");
                drvIdChg = new Ref<Program>(this, "DrvIdChg");
                drvId1Chg = new Ref<Program>(this, "DrvId1Chg");
                drvId2Chg = new Ref<Program>(this, "DrvId2Chg");
                writeReset = new Ref<Program>(this, "WriteReset");
                gotCredit = new Ref<Program>(this, "GotCredit");
                lean = new Ref<Program>(this, "Lean");
                motCalZ = new Ref<Program>(this, "MotCalZ");
                motCalXY = new Ref<Program>(this, "MotCalXY");
                motArmXY = new Ref<Program>(this, "MotArmXY");
                hitWake = new Ref<Program>(this, "HitWake");
                jamEarly = new Ref<Program>(this, "JamEarly");
                jamSure = new Ref<Program>(this, "JamSure");
                jamMaybe = new Ref<Program>(this, "JamMaybe");
                noMotWake = new Ref<Program>(this, "NoMotWake");
                gpsNoComm = new Ref<Program>(this, "GpsNoComm");
                canGotAddr = new Ref<Program>(this, "CanGotAddr");
                canGotVer = new Ref<Program>(this, "CanGotVer");
                canGotDM2 = new Ref<Program>(this, "CanGotDM2");
                canGotDM4 = new Ref<Program>(this, "CanGotDM4");
                canProfile = new Ref<Program>(this, "CanProfile");
                // This binding has the widest spread of names in the class: field pwrReset, key
                // PwrReset, property PowerReset and XmlA name power. All four have to be looked up
                // together when one of them is renamed.
                pwrReset = new Ref<Program>(this, "PwrReset");
                alarm = new Ref<Program>(this, "Alarm");
                alarm2 = new Ref<Program>(this, "Alarm2");
            }

            /// <summary>
            /// Returns a display name for the whole action set instead of the default type name, by
            /// passing this instance to TYPE.GetDisplayName.
            /// </summary>
            public override string ToString()
            {
                return TYPE.GetDisplayName(this);
            }

            //-----------------------------------------------------------------------
            [Display("After Reset", "Po resetu")]
            [Sms("onReset"), XmlNo]
            [Default((Program)null)]
            [Grid(Ex=true)]
            [Help("Action executed first after unit reset (or configuration write).",
               "Akce spuštěná první po resetu jednotky (nebo po zápise konfigurace).")]
            public Program Reset
            {
                // Returns the Ref field where a Program is declared, so callers get whatever
                // Ref<Program> converts to as a Program. No separate Program field exists for this
                // action.
                get { return reset; }
                // Passes the new Program to Ref.Set rather than replacing the field. The Ref built
                // in the constructor, with its owner and key, therefore stays the one object
                // behind this action for the life of the instance.
                set { reset.Set(value); }
            }

            /// <summary>
            /// This is the name view of the same Ref that Reset exposes. Reading or writing
            /// Ref.Name here and calling Set through Reset both act on the reset field, so the text
            /// form and the Program form are two routes to one binding. Browsable(false) and
            /// EditorBrowsable(Never) keep this property out of property grids and IntelliSense,
            /// which leaves Reset as the visible entry; XmlA sits here while Reset carries XmlNo.
            /// </summary>
            [XmlA("reset"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR ResetName
            {
                // Default("") here pairs with Default((Program)null) on Reset, so an empty name
                // and a null Program are the matching defaults of one binding.
                get { return reset.Name; }
                // Writes the name straight onto the Ref without any Program object, which lets a
                // binding be carried as plain text. Nothing in this setter checks whether the name
                // is empty or names an existing program.
                set { reset.Name = value; }
            }

            //-----------------------------------------------------------------------
            [Display("Reset after Config. Write", "Reset po zápise konfigurace")]
            [XmlNo]
            [Default((Program)null)]
            [Grid(Odd=false)]
            [Help("Executed after configuration write as second action",
               "Akce spuštěna po zápise konfigurace jako druhá")]
            public Program WriteReset
            {
                // Same get and Set pattern as Reset. Per its Help text, this action runs second
                // after a configuration write, following Reset.
                get { return writeReset; }
                set { writeReset.Set(value); }
            }

            /// <summary>
            /// Its XmlA name, write, differs from both the property name and the Ref key (both
            /// WriteReset), so the stored name and the key are separate strings.
            /// </summary>
            [XmlA("write"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR WriteResetName
            {
                get { return writeReset.Name; }
                set { writeReset.Name = value; }
            }

            //-----------------------------------------------------------------------
            [Display("Power reset", "Reset napájením")]
            [XmlNo]
            [Default((Program)null)]
            [Grid(Odd = false)]
            [Help("Executed after power-up as second action",
               "Akce spuštěna po resetu připojením napájení (jako druhá)")]
            public Program PowerReset
            {
                // The property PowerReset reads the field pwrReset. Its display, help and XmlA
                // name power all refer to this one Ref.
                get { return pwrReset; }
                set { pwrReset.Set(value); }
            }

            [XmlA("power"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR PowerResetName
            {
                get { return pwrReset.Name; }
                set { pwrReset.Name = value; }
            }

            //-----------------------------------------------------------------------
            [Display("Wakeup by hit", "Probuzení nárazem")]
            [XmlNo]
            [Default((Program)null)]
            [Grid(Odd = false)]
            [Help("Executed after hit (high G) wakeup as second action, third will be wakeup for different reason " +
                "than motion unless changed by option: Hit as Motion.",
               "Akce spuštěna po probuzní nárazem (high G) jako druhá, třetí je pak probuzení jinak než " +
                "pohybem, pokud není určeno jinak volbou: Náraz jako pohyb.")]
            public Program HitWake
            {
                // The Help text gives this a place in the wakeup order: it runs second after a hit
                // wakeup, and the no-motion action may follow third unless the Hit as Motion
                // option says otherwise. That order is stated only in the text; this class just
                // stores the binding.
                get { return hitWake; }
                set { hitWake.Set(value); }
            }

            [XmlA("hitWake"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR HitWakeName
            {
                get { return hitWake.Name; }
                set { hitWake.Name = value; }
            }

            //-----------------------------------------------------------------------
            [Display("Woken by Motion Sensor", "Probuzení pohybem")]
            [XmlNo]
            [Default((Program)null)]
            [Help("Executed after waking up by motion (as second action, unless after hit).",
               "Akce spuštěná po probuzení pohybem (jako druhá akce, pokud nešlo o náraz).")]
            public Program MotWake
            {
                // MotWake carries no Grid attribute, unlike HitWake before it and NoMotWake after
                // it, which both set Grid(Odd = false). Its Help text places it second unless the
                // wakeup was caused by a hit.
                get { return motWake; }
                set { motWake.Set(value); }
            }

            [XmlA("motWake"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR MotWakeName
            {
                get { return motWake.Name; }
                set { motWake.Name = value; }
            }

            //-----------------------------------------------------------------------
            [Display("Reset/Wakeup for different reason than motion", "Reset/probuzení jinak než pohybem")]
            [XmlNo]
            [Default((Program)null)]
            [Grid(Odd=false)]
            [Help("Executed in GC092+ if not executing the action above (second or third).",
               "Akce spuštěná v GC092+, pokud se nespouští ta uvedena výše (druhá nebo třetí).")]
            public Program NoMotWake
            {
                // The Help text makes this the counterpart of MotWake: it runs when the motion
                // action does not, as the second or third action depending on whether a hit came
                // first.
                get { return noMotWake; }
                set { noMotWake.Set(value); }
            }

            [XmlA("noMotWake"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR NoMotWakeName
            {
                get { return noMotWake.Name; }
                set { noMotWake.Name = value; }
            }

            //-----------------------------------------------------------------------
            [Display("RTC Alarm", "Budík")]
            [XmlNo]
            [Default((Program)null)]
            [Grid(Odd = false)]
            [Help("Executed after 'Alarm Wakeup' (before above motion/no-motion actions) and when wakeup without " +
                "motion period is reached (during normal run).",
               "Akce spuštěna po probuzení budíkem (Alarm Wakeup, před akcemi výše - pohybem/jinak) a " +
                "též každou periodu probuzení bez pohybu (během normálního chodu).")]
            public Program Alarm
            {
                // The Help text gives this action two triggers: an alarm wakeup, where it runs
                // before the motion and no-motion actions, and each no-motion wakeup period during
                // normal run. One bound Program therefore serves both cases.
                get { return alarm; }
                set { alarm.Set(value); }
            }

            [XmlA("alarm"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR AlarmName
            {
                get { return alarm.Name; }
                set { alarm.Name = value; }
            }

            //-----------------------------------------------------------------------
            [Display("RTC Alarm #2", "Budík #2")]
            [XmlNo]
            [Default((Program)null)]
            [Grid(Odd = false)]
            [Help("Executed periodically if the action is enabled. Will wakeup the device.",
               "Akce spuštěna pravidelně, pokud je akce povolena. Probudí zařízení.")]
            public Program Alarm2
            {
                // Per its Help text, this second alarm runs periodically once the action is
                // enabled and wakes the device, independently of the first alarm.
                get { return alarm2; }
                set { alarm2.Set(value); }
            }

            [XmlA("alarm2"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR Alarm2Name
            {
                get { return alarm2.Name; }
                set { alarm2.Name = value; }
            }

            //-----------------------------------------------------------------------
            [XmlNo]
            [Display(" ")]
            [Default(""), ReadOnly(true), Grid(Empty = true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public STR _RST
            {
                // Always returns the empty string and has no setter, so it holds no configuration
                // value. Only its attributes set it apart: ReadOnly(true), a blank Display name
                // and Grid(Empty = true). It sits between the reset and wakeup group and the
                // actions that follow.
                get { return ""; }
            }

            //-----------------------------------------------------------------------
            [Display("CAN BUS / EXT settings changed (canprofile)", "Změna nastavení CAN BUS / EXT (canprofile)")]
            [XmlNo]
            [Default((Program)null)]
            public Program CanProfile
            {
                // CanProfile and Lean carry only Display, XmlNo and Default, with no Help or Grid
                // attributes. Binding still works as for Reset, through Set on the Program
                // property or through Name on the companion.
                get { return canProfile; }
                set { canProfile.Set(value); }
            }

            [XmlA("canProfile"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR CanProfileName
            {
                get { return canProfile.Name; }
                set { canProfile.Name = value; }
            }

            //-----------------------------------------------------------------------
            [Display("Lean Detected", "Detekován náklon")]
            [XmlNo]
            [Default((Program)null)]
            public Program Lean
            {
                // Lean follows the same get and Set pattern over the lean field, with
                // leanName-style access through LeanName below.
                get { return lean; }
                set { lean.Set(value); }
            }

            [XmlA("lean"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR LeanName
            {
                get { return lean.Name; }
                set { lean.Name = value; }
            }


            //-----------------------------------------------------------------------
            [Display("First GPS position", "První GPS pozice")]
            [Sms("onFirstGps"), XmlNo]
            [Default((Program)null)]
            [Help("First valid GPS position after wakeup", "První platná GPS pozice po probuzení")]
            public Program FirstGps
            {
                // FirstGps exposes the fstgps field and also carries Sms("onFirstGps"). That gives
                // one binding an Sms name, an XmlA name, a property name and a Ref key that are
                // not all spelled alike.
                get { return fstgps; }
                set { fstgps.Set(value); }
            }
            [XmlA("firstGps"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR FirstGpsName
            {
                get { return fstgps.Name; }
                set { fstgps.Name = value; }
            }

            //-----------------------------------------------------------------------
            [Display("SIM Credit/Balance Update", "SIM kredit zjištěn")]
            [Help("Executed whenever new SIM credit/balance is received (even if not changed)",
               "Akce spuštěna při zjištění kreditu SIM (i když se nezměnil)")]
            [XmlNo]
            [Default((Program)null)]
            public Program GotCredit
            {
                // Per its Help text, this runs each time a credit or balance value is received,
                // even if unchanged. A bound Program may therefore run repeatedly with the same
                // value.
                get { return gotCredit; }
                set { gotCredit.Set(value); }
            }

            [XmlA("gotCredit"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR GotCreditName
            {
                get { return gotCredit.Name; }
                set { gotCredit.Name = value; }
            }

            /// <summary>
            /// BeOnRoad and WizFiPkt are the two actions in this class marked Grid(Advanced =
            /// true), and both concern incoming packets.
            /// </summary>
            [Display("Incomming Be-On-Road UDP", "Příchozí Be-On-Road UDP")]
            [XmlNo]
            [Default((Program)null), Grid(Advanced = true)]
            public Program BeOnRoad
            {
                get { return beOnRoad; }
                set { beOnRoad.Set(value); }
            }
            [XmlA("beOnRoad"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR BeOnRoadName
            {
                get { return beOnRoad.Name; }
                set { beOnRoad.Name = value; }
            }

            /// <summary>
            /// Field wizfi and XmlA name wizfi share one spelling, while the property and the Ref
            /// key share the other, WizFiPkt.
            /// </summary>
            [Display("Incomming WizFi Packet", "Příchozí WizFi paket")]
            [XmlNo]
            [Default((Program)null), Grid(Advanced = true)]
            public Program WizFiPkt
            {
                get { return wizfi; }
                set { wizfi.Set(value); }
            }
            [XmlA("wizfi"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR WizFiPktName
            {
                get { return wizfi.Name; }
                set { wizfi.Name = value; }
            }

            /// <summary>
            /// A spacer of the same shape as _RST: it always reads empty and stands just before the
            /// nRF card group.
            /// </summary>
            [XmlNo]
            [Display(" ")]
            [Default(""), ReadOnly(true), Grid(Empty = true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public STR _NRF
            {
                get { return ""; }
            }

            /// <summary>
            /// NrfBeat opens the nRF group with Grid(Ex = true), the same flag Reset carries at the
            /// head of the first group.
            /// </summary>
            [Display("nRF Card Beat Signal", "Signál nRF karty")]
            [XmlNo]
            [Default((Program)null), Grid(Ex = true)]
            public Program NrfBeat
            {
                get { return nrfBeat; }
                set { nrfBeat.Set(value); }
            }
            [XmlA("nrfBeat"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR NrfBeatName
            {
                get { return nrfBeat.Name; }
                set { nrfBeat.Name = value; }
            }

            [Display("nRF Card Reset", "Reset nRF karty")]
            [XmlNo]
            [Default((Program)null)]
            public Program NrfReset
            {
                get { return nrfReset; }
                set { nrfReset.Set(value); }
            }
            [XmlA("nrfReset"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR NrfResetName
            {
                get { return nrfReset.Name; }
                set { nrfReset.Name = value; }
            }
           
            [Display("nRF Card Added", "Nová nRF karta")]
            [XmlNo]
            [Default((Program)null), Grid(Odd = false)]
            public Program NrfAdded
            {
                get { return nrfAdded; }
                set { nrfAdded.Set(value); }
            }
            [XmlA("nrfAdded"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR NrfAddedName
            {
                get { return nrfAdded.Name; }
                set { nrfAdded.Name = value; }
            }

            /// <summary>
            /// The property names do not say what NrfFirst and NrfSecond react to; the Display
            /// strings do. NrfFirst is for a card different from the last one seen, and NrfSecond
            /// for the same card as last time.
            /// </summary>
            [Display("Different nRF Card Detected", "Detekována jiná nRF karta (než posleně)")]
            [XmlNo]
            [Default((Program)null), Grid(Odd = false)]
            public Program NrfFirst
            {
                get { return nrfFirst; }
                set { nrfFirst.Set(value); }
            }
            [XmlA("nrfFirst"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR NrfFirstName
            {
                get { return nrfFirst.Name; }
                set { nrfFirst.Name = value; }
            }

            [Display("Same nRF Card Detected", "Detekována stejná nRF karta (jako posledně)")]
            [XmlNo]
            [Default((Program)null)]
            public Program NrfSecond
            {
                get { return nrfSecond; }
                set { nrfSecond.Set(value); }
            }
            [XmlA("nrfSecond"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR NrfSecondName
            {
                get { return nrfSecond.Name; }
                set { nrfSecond.Name = value; }
            }

            /// <summary>
            /// NrfLost closes the nRF group; its display text says no card is in range.
            /// </summary>
            [Display("nRF Card Signal Lost", "Žádná nRF karta v dosahu")]
            [XmlNo]
            [Default((Program)null), Grid(Odd = false)]
            public Program NrfLost
            {
                get { return nrfLost; }
                set { nrfLost.Set(value); }
            }
            [XmlA("nrfLost"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR NrfLostName
            {
                get { return nrfLost.Name; }
                set { nrfLost.Name = value; }
            }
            
            /// <summary>
            /// Another empty, read-only spacer like _RST and _NRF, placed before the GSM and GPRS
            /// group.
            /// </summary>
            [XmlNo]
            [Display(" ")]
            [Default(""), ReadOnly(true), Grid(Empty = true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public STR _PING
            {
                get { return ""; }
            }

            /// <summary>
            /// Unlike the spacers, this one has a non-blank Display and Grid(Header = true) instead
            /// of Grid(Empty = true). The group title exists only in its attributes, since the
            /// getter always returns the empty string.
            /// </summary>
            [XmlNo]
            [Display("GSM and GPRS", "GSM a GPRS")]
            [Grid(Header = true)]
            [Default(""), ReadOnly(true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public STR _PINGH
            {
                get { return ""; }
            }

            /// <summary>
            /// BadPing and PingOk form a pair with the Sms names onPingErr and onPingOk. Each
            /// remains a single Ref, reached either as a Program or by name.
            /// </summary>
            [Display("Bad PING", "Neúspěšný PING")]
            [Sms("onPingErr"), XmlNo]
            [Default((Program)null)]
            public Program BadPing
            {
                get { return badPing; }
                set { badPing.Set(value); }
            }
            [XmlA("badPing"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR BadPingName
            {
                get { return badPing.Name; }
                set { badPing.Name = value; }
            }

            [Display("PING Successful", "Úspěšný PING")]
            [Sms("onPingOk"), XmlNo]
            [Default((Program)null), Grid(Odd = false)]
            public Program PingOk
            {
                get { return pingOk; }
                set { pingOk.Set(value); }
            }
            [XmlA("pingOk"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR PingOkName
            {
                get { return pingOk.Name; }
                set { pingOk.Name = value; }
            }

            /// <summary>
            /// Per their display names, CrSent and CrConf mark the two ends of a confirmed report:
            /// CrSent when the report packet is sent, CrConf when it is confirmed.
            /// </summary>
            [Display("Conf. Report Packet Sent", "Odeslán paket potvrzovaného reportu")]
            [XmlNo]
            [Default((Program)null)]
            public Program CrSent
            {
                get { return crSent; }
                set { crSent.Set(value); }
            }
            [XmlA("crSent"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR CrSentName
            {
                get { return crSent.Name; }
                set { crSent.Name = value; }
            }

            [Display("Report Packet Confirmed", "Paket reportu potvrzen")]
            [XmlNo]
            [Default((Program)null), Grid(Odd = false)]
            public Program CrConf
            {
                get { return crConf; }
                set { crConf.Set(value); }
            }
            [XmlA("crConf"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public STR CrConfName
            {
                get { return crConf.Name; }
                set { crConf.Name = value; }
            }
            
            /// <summary>
            /// A spacer ahead of the network registration actions; like the others it has no setter
            /// and always reads empty.
            /// </summary>
            [XmlNo]
            [Display(" ")]
            [Default(""), ReadOnly(true), Grid(Empty=true)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public STR _GSMREG
            {
                get { return ""; }
            }

            /// <summary>
            /// Binds the home-network registration event to a Program through the home field, and
            /// carries the Sms name onRegHome.
            /// </summary>
            [Display("Home Network", "Domácí síť")]
            [Sms("onRegHome"), XmlNo]
            [Default((Program)null)]
            public Program Home
            {
                get { return home; }
                // Nothing here rejects null before Set. Since Default((Program)null) makes null
                // the default, clearing the binding means passing null through this setter.
                set { home.Set(value); }
            }
            
        }
    }
}
#pragma warning restore CS0612
