/*
 * Declares the system action slots, each a reference to the action the unit runs on one event, and
 * exposes three of them for editing. Each exposed slot has two properties: a Program property for
 * the grid, excluded from XML, and a hidden string property that stores the referenced action's
 * name as an XML attribute. Both properties read and write through the same readonly Ref, so
 * editing either one changes the same slot.
 */
using System;
using System.ComponentModel;
using Solvario;

namespace Level {
    public partial class C7 {
        public partial class SystemActions {
            /// <summary>One action slot per unit event, created in the constructor (C7.20.cs) and written in this order by C7.Write/Read.</summary>
            protected internal readonly Ref<Program> reset, fstgps, crdlo, ring, logMod, logFull, logDel, badPing;
            protected internal readonly Ref<Program> pingOk, pwr1lo, pwr1ok, pwr2lo, pwr2ok, home, roam, inVip;
            protected internal readonly Ref<Program> notVip, oper, bts, gsmGood, gsmBad, gprsAtt, gprsDet, gprsLim;
            protected internal readonly Ref<Program> gprsWarn, gprsGood, gprsNoLim, badOper, voiceCon, voiceDis, nrfBeat, nrfReset;
            protected internal readonly Ref<Program> nrfAdded, deBrake, deIdle, deHighRpm, deClutch, deAccel, deSpeed, geBrake1;
            protected internal readonly Ref<Program> geBrake2, geBrake3, geAccel1, geAccel2, geAccel3, geLeft1, geLeft2, geLeft3;
            protected internal readonly Ref<Program> geRight1, geRight2, geRight3, geHoriz1, geHoriz2, geHoriz3, geZProt, obdCode;
            protected internal readonly Ref<Program> beOnRoad, batChOff, batChrg, batOn, batOff, batCon, batDis, crSent;
            protected internal readonly Ref<Program> crConf, wizfi, deStart, deStop, deNrStart, deNrStop, geZBump, highG;
            protected internal readonly Ref<Program> highG2, highG3, highG4, sdDecc1, sdDecc2, sdAcc1, sdAcc2, natRoam;
            protected internal readonly Ref<Program> noNatRoam, smsSending, smsSent, smsError, usbPwr, usbOff, usbOpen, usbClose;
            protected internal readonly Ref<Program> motWake, nrfFirst, nrfSecond, nrfLost, canBusOn, canBusOff, canBusWarn, drvIdChg;
            protected internal readonly Ref<Program> drvId1Chg, drvId2Chg, writeReset, gotCredit, lean, motCalZ, motCalXY, motArmXY;
            protected internal readonly Ref<Program> hitWake, jamEarly, jamSure, jamMaybe, noMotWake, gpsNoComm, canGotAddr, canGotVer;
            /// <summary>
            /// Since the declaration order is the write order, a slot inserted among these fields
            /// shifts every slot after it.
            /// </summary>
            protected internal readonly Ref<Program> canGotDM2, canGotDM4, canProfile, pwrReset, alarm, alarm2;

            /// <summary>
            /// The getter converts the reference to the Program it holds. The setter goes through
            /// Set because the field itself is readonly, so even a null assignment is passed on to
            /// the reference rather than replacing it.
            /// </summary>
            [Display("USB Connected (Data)", "USB připojeno (data)"), XmlNo, Default(null)]
            public Program UsbOpen { get { return (Program)usbOpen; } set { usbOpen.Set(value); } }
            /// <summary>
            /// Hidden from the grid and editors; it exists so XML carries the slot as the usbOpen
            /// attribute holding the action's name.
            /// </summary>
            [XmlA("usbOpen"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string UsbOpenName { get { return usbOpen.Name; } set { usbOpen.Name = value; } }

            [Display("USB Disconnected (Data)", "USB odpojeno (data)"), XmlNo, Default(null), Grid(Odd = false)]
            public Program UsbClose { get { return (Program)usbClose; } set { usbClose.Set(value); } }
            [XmlA("usbClose"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string UsbCloseName { get { return usbClose.Name; } set { usbClose.Name = value; } }

            /// <summary>
            /// Same pairing as the USB slots, under the canBusWarn attribute.
            /// </summary>
            [Display("CAN Bus Warning", "CAN Bus varování"), XmlNo, Default(null)]
            public Program CanBusWarn { get { return (Program)canBusWarn; } set { canBusWarn.Set(value); } }
            [XmlA("canBusWarn"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
            public string CanBusWarnName { get { return canBusWarn.Name; } set { canBusWarn.Name = value; } }
        }
    }
}
