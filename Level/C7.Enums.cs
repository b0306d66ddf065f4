/*
 * Defines, inside C7, the code tables its configuration uses: byte object type identifiers,
 * bit-flag sets for status and feature words, and selection enums whose Display attributes carry
 * English and Czech captions. UserText holds one user string together with a reserved size in
 * UTF-8 bytes. Its Size and Text setters keep the two consistent and mark the root's size dirty.
 * Prepare adds the record's byte length to a running offset, and Read and Write handle the record
 * as a type byte, a size byte and size + 1 text bytes. TextList holds these texts and, as a
 * descriptor, permits only adding items inside it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Security.Policy;
using System.Security.Cryptography;
using System.Drawing;
using System.Threading;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using Microsoft.Win32;

using Level;
using Solvario;
using static Solvario.Notifying;

namespace Level
{
    public partial class C7 : WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7
    {
        /// <summary>
        /// One byte per object type; codes 0x05 and 0x06 have no member. TEXT is the code
        /// UserText.Write puts in front of its record.
        /// </summary>
        public enum OID : byte
        {
            NONE = 0x00,
            TEXT = 0x01,
            PHN = 0x02,
            ACT = 0x03,
            CMD = 0x04,
            IO = 0x07,
            XIO = 0x08,
            AIN = 0x09,
            RTS = 0x0A,
            GPSMON = 0x0B,
            DEX = 0x0C,
            THRM_B = 0x0D,
            THRM_S = 0x0E,
            QAIN = 0x0F,
            IBTN = 0x10,
            NRFCARD = 0x11,
            TIMER = 0x12,
            AINMON = 0x13,
            CNTMON = 0x14,
            LOGIC = 0x15,
            XTR = 0x16,
            DPT = 0x17,
            SECTMR = 0x18,
            SYSAINS = 0x19,
            FCM = 0x1A,
            POLY = 0x1B,
            SENDER = 0x1C,
            BATMON = 0x1D,
            BLINKER = 0x1E,
            TSWITCH = 0x1F,
            COMPARE = 0x20,
            TSCHED = 0x21,
            FREEAINS = 0x22,
            ASWITCH = 0x23,
            PHGROUP = 0x24,
            AFUNC = 0x25,
            PIDREG = 0x26,
            FILTER = 0x27,
            MBUTTON = 0x28,
            CFGEXT = 0x29,
            NRFSENSOR = 0x2A,
            ACTGRP = 0x2B,
            PTIMER = 0x2C,
            BLE_S4 = 0x2D,
            BEACONS = 0x2E,
            BLE_TEMP = 0x2F,
            BLE_FUEL = 0x30,
            EYE_SENSOR = 0x31,
            SUN_RISE = 0x32,
            BLE_MS = 0x33,
            BLE_FILTER = 0x34,
        }

        /// <summary>
        /// Bits 0 to 23 are named one by one, then bit 29 (NoReport) and bit 31 (Shutdown); bits 24
        /// to 28 and 30 have no name. Shutdown is 2^31, which needs the uint base type.
        /// </summary>
        [FlagsAttribute]
        public enum SF : uint
        {
            DisGps = 1U,
            DisGsm = 2U,
            DisGprs = 4U,

            GpsValid = 8U,
            Roam = 16U,
            BadRoam = 32U,
            DisTacho = 64U,
            DisCan = 128U,
            LowPower = 256U,
            Gsm = 512U,
            Gprs = 1024U,
            GprsLim = 2048U,
            GprsWarn = 4096U,

            Voice = 8192U,
            NrfLearn = 16384U,
            BorOnLine = 32768U,
            DisWiFi = 65536U,

            NatRoam = 131072U,

            ValidTime = 262144U,

            UsbPwr = 524288U,

            ConfNeed = 1048576U,

            ConfBckp = 2097152U,

            LowGsm = 4194304U,

            CanBus = 8388608U,

            NoReport = 536870912U,
            Shutdown = 2147483648U,
        }

        /// <summary>
        /// Bits 6 and 7 form one two-bit field rather than two flags; every other member is a
        /// single bit, and Map32 takes the top bit of the ushort.
        /// </summary>
        [FlagsAttribute]
        public enum F1 : ushort
        {
            OneKeep = 1,
            AccessPsw = 2,
            LocalAccess = 4,
            SyncTime = 8,
            PackTime = 16,

            BigPkts = 32,

            /// <summary>
            /// Test the field by masking, e.g. (f &amp; GpsSlpMask) == GpsSlp5. Because GpsSlp30 is
            /// 0, HasFlag(GpsSlp30) is true for every value. The four field values 0, 64, 128 and
            /// 192 are 0 to 3 shifted left by six.
            /// </summary>
            GpsSlpMask = 64 + 128,

            GpsSlp30 = 0,
            GpsSlp5 = 64,
            GpsSlpNo = 128,
            GpsSlpFull = 64 + 128,

            UsbGga = 256,
            UsbRmc = 512,

            WatchBGS2 = 1024,
            AutoPing = 2048,

            SyncNitz = 4096,

            GpsSlpListen = 8192,

            Map25 = 16384,
            Map32 = 32768,
        }

        /// <summary>
        /// Bit 0 has no member; the named flags run from bit 1 (value 2) up to bit 31 (GrpZero),
        /// which needs the uint base.
        /// </summary>
        [FlagsAttribute]
        public enum F2 : uint
        {
            ExtPwrWake = 2,
            WakeBin5 = 4,

            DbgMore = 8,
            BsMotNow = 16,

            BsMaxMode = 32,

            BsMinMode = 64,

            DlsSwap = 128,

            EstelarCvt = 256,

            PhnUpAfter = 512,
            MatchLocal = 1024,

            RdeNoCan = 2048,

            DrvEvts = 4096,

            ForgetGps = 8192,

            IqOpReSel = 16384,

            BeOnRoad = 32768,

            NoHang = 65536,

            PrecAinMon = 131072,

            DbgReduce = 262144,

            DbgGsm = 524288,

            Swap25 = 1048576,
            NrfLess = 2097152,

            NeedMark = 4194304,

            OrAcc = 8388608,

            SmsCtlOnly = 16777216,

            SmsNoRecv = 33554432,

            DbgGps = 67108864,

            DbgGprs = 134217728,
            NoReply = 268435456,

            OutSms = 536870912,
            InvVIP = 1073741824,
            GrpZero = 2147483648,
        }

        /// <summary>
        /// AIN1 to AIN7 take bits 0 to 6 and PWR1 takes bit 7, so any combination fits in the low
        /// byte of the int.
        /// </summary>
        [FlagsAttribute]
        public enum AAS : int
        {
            [Display("None", "Žádný")]
            None = 0,

            AIN1 = 0x01, // AIN1
            AIN2 = 0x02, // AIN2
            AIN3 = 0x04, // AIN3
            AIN4 = 0x08, // AIN4
            AIN5 = 0x10, // AIN5
            AIN6 = 0x20, // AIN6
            AIN7 = 0x40, // AIN7
            PWR1 = 0x80, // PWR1
        }

        /// <summary>
        /// Bit 7 (0x80) is skipped; after AirTemp the flags continue at 0x100.
        /// </summary>
        [FlagsAttribute]
        public enum CF : ushort
        {
            EngSpdIo = 0x01,
            NoWeight = 0x02,
            SpdCan = 0x04,
            SpdGps = 0x08,
            Passive = 0x10,
            TcoSpeed = 0x20,
            AirTemp = 0x40,
            CanOpen = 0x100,
            RecDrvId = 0x200,
            ShortDrvId = 0x400,
            HybridTacho = 0x800,
            Rde41 = 0x1000,
        }

        /// <summary>
        /// BS1 and BS2 share value 0 for Grid, but value 1 means maximal sleep time here and
        /// minimal sleep time in BS2, so the two are not interchangeable by number.
        /// </summary>
        public enum BS1 : byte
        {
            [Display("Time Grid", "Časová mřížka", "grid")]
            Grid = 0, // na časové mřížce

            [Display("Maximal Sleep Time", "Maximální doba spánku", "max")]
            Max = 1,
        }

        public enum BS2 : byte
        {
            [Display("Time Grid", "Časová mřížka", "grid")]
            Grid = 0, // na časové mřížce

            [Display("Minimal Sleep Time", "Minimální doba spánku", "min")]
            Min = 1,
        }

        /// <summary>
        /// Members are declared out of numeric order, but together they cover every value from 0 to
        /// 20 exactly once. Each English caption starts with the member's numeric value, with
        /// single digits padded by a space. Some members give only one caption plus the XX or Alt
        /// named values.
        /// </summary>
        public enum CM : byte
        {
            [Display(" 0: Basic (VW+FMS)", " 0: Základní (VW+FMS)", "basic")]
            Basic = 0,

            [Display(" 2: OLD Volkswagen/Skoda (Octavia II)", " 2: Starší Volkswagen/Škoda (Octavia II)", "vw", Alt = "skoda")]
            VW = 2,

            [Display("10: NEW Volkswagen/Skoda (Octavia III)", "10: Novější Volkswagen/Škoda (Octavia III)", "vw2", Alt = "skoda2")]
            VW2 = 10,

            [Display("17: Volkswagen E-UP", "17: Volkswagen E-UP", "eup")]
            VwEup = 17,

            [Display("12: FMS - Interrupt Driven (fast read)", "12: FMS řízené přerušením (rychlé čtení)", "irqFms")]
            IrqFms = 12,
            [Display("13: FMS w/o total consumption (IRQ, fast read)", "13: FMS bez celkové spotřeby (IRQ - rychlé čtení)", "irqFms2")]
            IrqFms2 = 13,

            [Display(" 1: FMS (trucks and busses, older slower read)", " 1: FMS (nákladní vozy a autobusy, starší pomalejší čtení)", "fms")]
            FMS = 1,
            [Display(" 4: FMS w/o total consumption (slow read)", " 4: FMS bez celkové spotřeby (starší pomalejší čtení)", "fms2")]
            FMS2 = 4,
            [Display(" 7: FMS Alternative (dedicated odometer, slow read)", " 7: FMS alternativní (samostatný tachometr, starší pomalejší čtení)", "fms3")]
            FMS3 = 7,

            [Display("15: CanLab CAR2FMS (IRQ - Fast Read, Driver's Identification)", "15: CanLab CAR2FMS (IRQ - rychlé čtení, identifikace řidiče)", Alt = "car2fms", XX = "canlab")]
            CanLab = 15,

            [Display("11: Alderio (FMS)", XX = "alderio")]
            Alderio = 11,
            [Display("18: DAKO CZ", XX = "dako")]
            Dako = 18,

            [Display(" 9: Volvo (S80)", XX = "volvo")]
            Volvo = 9,
            [Display(" 8: Mercedes (Actros)", XX = "mercedes")]
            Mercedes = 8,
            [Display(" 5: Ford (Focus)", XX = "ford")]
            Ford = 5,
            [Display(" 6: Citroen/Peugeot", XX = "citroen", Alt = "peugeot")]
            Citroen = 6,
            [Display(" 3: Toyota (Yaris)", XX = "toyota")]
            Toyota = 3,

            [Display("14: MobilEye", Alt = "mobilEye", XX = "meye")]
            MobilEye = 14,
            [Display("16: Curtis 1232e-2121", XX = "curtis")]
            Curtis = 16,
            /// <summary>
            /// The two modes whose fuel level the unit reports in litres only.
            /// </summary>
            [Display("19: JDF (fuel in litres)", XX = "jdf")]
            MOD_jdf = 19,
            [Display("20: JDE (fuel in litres)", XX = "jde")]
            MOD_jde = 20,
        }

        /// <summary>
        /// Codes run contiguously from 0x00 to 0x19. ListenGprs, TxtCmd and Ping have no Display
        /// attribute. Captions repeat: "Wait" for Wait and WaitTmo, "Run Timer" for RunTimer,
        /// RunBigTimer and RunPrecTmr, and "Record" for RecLog and Record. A caption alone
        /// therefore does not identify a command.
        /// </summary>
        [TypeConverter(typeof(Solvario.FireEnum))]
        public enum CMD : byte
        {
            [Display("Group Enabling", "Povolení skupiny")]
            EnableGroup = 0x00,

            [Display("Object Enabling", "Povolení objektu")]
            EnableObject = 0x01,

            [Display("Set Output", "Nastav výstup")]
            SetOut = 0x02,

            [Display("Record", "Zapiš")]
            RecLog = 0x03,

            [Display("Sleep", "Snížená spotřeba")]
            EnterSleep = 0x04,

            [Display("Logout Key", "Odhlaš klíč")]
            LogoutKey = 0x05,

            [Display("Send SMS", "Odešli SMS")]
            SendSms = 0x06,

            [Display("GSM Call", "GSM volání")]
            Call = 0x07,

            ListenGprs = 0x08,

            [Display("Run Timer", "Spusť časovač")]
            RunTimer = 0x09,

            [Display("Hang Call", "Zavěš")]
            HangCall = 0x0A,

            [Display("Run Action / Jump", "Spusť akci / skok")]
            RunAction = 0x0B,

            [Display("Send Packet", "Pošli paket")]
            SendPkt = 0x0C,

            TxtCmd = 0x0D,

            [Display("Wait", "Čekej")]
            Wait = 0x0E,

            [Display("Set GPS Point", "Nastav GPS bod")]
            SetDpt = 0x0F,

            [Display("System Command", "Systémový příkaz")]
            System = 0x10,

            [Display("Wait", "Čekej")]
            WaitTmo = 0x11,

            [Display("Run Timer", "Spusť časovač")]
            RunBigTimer = 0x12,

            [Display("Record", "Zapiš")]
            Record = 0x13,

            Ping = 0x14,

            [Display("Network Test/Set", "Test/volba sítě")]
            NetOp = 0x15,

            [Display("Copy Analog", "Kopíruj analog")]
            CopyAnalog = 0x16,

            [Display("Set Analog", "Nastav analog")]
            SetAnalog = 0x17,

            [Display("Run Timer", "Spusť časovač")]
            RunPrecTmr = 0x18,

            [Display("Compare Analogs", "Porovnej analogy")]
            Compare = 0x19,
        }

        /// <summary>
        /// Numeric order is not speed order: Low (125 kb/s) is 4, placed after Fast (500 kb/s) at
        /// 3.
        /// </summary>
        public enum CS : byte
        {
            [Display("Disable", "Zakázat", "no")]
            Disable = 0,
            [Display("100 kb/s", XX = "100", Alt = "slow")]
            Slow = 1,
            [Display("250 kb/s", XX = "250", Alt = "std")]
            Standard = 2,
            [Display("500 kb/s", XX = "500", Alt = "fast")]
            Fast = 3,
            [Display("125 kb/s", XX = "125", Alt = "low")]
            Low = 4,
        }

        public enum CSS : byte
        {
            [Display("Original (mixed)", "Původní (hybridní)", "old")]
            Old = 0,
            [Display("All from CAN BUS", "Vše z CAN BUS", "can")]
            Can = 1,
            [Display("All from GPS", "Vše z GPS", "gps")]
            Gps = 2,
            [Display("Ride Events from GPS", "Události jízdy z GPS", "rde")]
            Rde = 3,
        }

        /// <summary>
        /// Uses the default int base, unlike the byte-based selection enums around it.
        /// </summary>
        public enum DallasMode
        {
            [Display("Standard (Multi-Slave with $F0 Search ROM)", "Standardní (pro více zařízení, vyhledávání pomocí $F0)", "std")]
            Standard = 0,
            [Display("iButton Searching (Multi-Slave with $0F Read ROM)", "iButton vyhledávání (pro více zařízení, vyhledávání $0F)", "ibtn", Alt = "btn")]
            Search0F = 1,
            [Display("Read ROM Searching (Single-Slave with $33 Read ROM)", "Vyhledávání čtením adresy (pouze pro jedno zařízení, vyhledávání $33)", "33")]
            Search33 = 2,
        }

        /// <summary>
        /// Numbers run opposite to versions: 1 is UNI v15 and 8 is UNI v8, so a higher value names
        /// an older version.
        /// </summary>
        public enum Embedded
        {
            [Display("No", "Ne", "no", "none")]
            NONE = 0,
            [Display("UNI v15")]
            UNI15 = 1,
            [Display("UNI v14")]
            UNI14 = 2,
            [Display("UNI v13")]
            UNI13 = 3,
            [Display("UNI v12")]
            UNI12 = 4,
            [Display("UNI v11")]
            UNI11 = 5,
            [Display("UNI v10")]
            UNI10 = 6,
            [Display("UNI v9")]
            UNI9 = 7,
            [Display("UNI v8")]
            UNI8 = 8,
        }

        public enum ErrorCode
        {
            Unknown = 0,
            Exists = 1,

            Value = 2,
            Reference = 3,
            DirectOutput = 4,
        }

        /// <summary>
        /// Each non-default option is captioned as valid for only one of the hardware types named,
        /// and Default is captioned with a different range per type.
        /// </summary>
        public enum AP : int
        {
            [Display("Default (4g for VT/9x, 2g for GC075)", "Přednastavené (4g pro VT/9x, 2g pro GC075)")]
            Default = 0,

            [Display("2.56g, 8 bits (GC075/76 only)", "2.56g, 8 bitů (pouze GC075/76)")]
            G2_8 = 1, // 2.56g 8bit

            [Display("4g, 12 bits (VT/9x only)", "4g, 12 bitů (pouze VT/9x)")]
            G4_12 = 2, // 4g 12bit

            [Display("8g, 12 bits (VT/9x only)", "8g, 12 bitů (pouze VT/9x)")]
            G8_12 = 3, // 8g 12bit
        }

        /// <summary>
        /// S12 stands for 12.5 Hz. R100 samples at 100 Hz but averages pairs of samples down to 50
        /// Hz. S200 and S400 are captioned as needing FW 6+.
        /// </summary>
        public enum AR : int
        {
            [Display("Default (50Hz for GC092, 100Hz reduced to 50Hz for GC075)", "Přednastavená (50Hz pro GC092, 100Hz redukovaných na 50Hz pro GC075)")]
            Default = 0, // 50Hz (GC092), 100Hz (GC075)

            [Display("50Hz")]
            S50 = 1, // 50Hz

            [Display("100Hz reduced to 50Hz (two sample average)", "100Hz redukovaných na 50Hz (průměr dvou vzorků)")]
            R100 = 2, // 100Hz redukováno na 50Hz

            [Display("100Hz")]
            S100 = 3, // 100Hz

            [Display("12.5Hz")]
            S12 = 4, // 12.5Hz

            [Display("200Hz (FW 6+)")]
            S200 = 5, // 200Hz (FW 6+)

            [Display("400Hz (FW 6+)")]
            S400 = 6, // 400Hz (FW 6+)
        }

        /// <summary>
        /// Shifted left by six, its values 0 to 3 equal GpsSlp30, GpsSlp5, GpsSlpNo and GpsSlpFull
        /// in F1.
        /// </summary>
        public enum GpsSleep : byte
        {
            [Display("30' period, 2' run", "30' cyklus, 2' chod", "normal")]
            Normal = 0,

            [Display("5' period, 2' run", "5' cyklus, 2' chod", "short")]
            Short = 1,

            [Display("Sleep after 4 days", "Uspat za 4 dny", "long")]
            Long = 2,

            [Display("Sleep immediately", "Uspat ihned", "full")]
            Full = 3,
        }

        /// <summary>
        /// RAS numbers the same choices differently (Home is 0 here and 1 there, Nation is 3 here
        /// and 4 there). Convert between the two by member, not by casting the number.
        /// </summary>
        public enum RoamFlag : byte
        {
            [Display("Home Network", "Domácí síť", XX = "home")]
            Home = 0,

            [Display("Any Network", "Všechny sítě", XX = "any")]
            Any = 1,

            [Display("VIP Network", "VIP síť", XX = "vip")]
            Vip = 2,

            [Display("Home/National Roaming", "V domácí / národním roamingu", "nation")]
            Nation = 3,
        }

        /// <summary>
        /// Adds No = 0 ahead of the RoamFlag choices, and VIP and Any swap their relative order.
        /// </summary>
        public enum RAS : byte
        {
            [Display("Disabled", "Zakázáno", "no")]
            No = 0, // zakázáno

            [Display("Home Network Only", "Jen v domácí síti", "home")]
            Home = 1, // jen v domácí síti

            [Display("VIP Network Only", "Jen ve VIP síti", "vip")]
            VIP = 2, // jen v VIP síti

            [Display("Enabled (Any Network)", "Povoleno (ve všech sítích)", "any")]
            Any = 3, // povoleno

            [Display("Home/National Roaming", "V domácí / národním roamingu", "nation")]
            Nation = 4,
        }

        /// <summary>
        /// A mutable value type with public fields: copies are independent, and the default value
        /// has every field zero or false.
        /// </summary>
        public struct FwVersion
        {
            public ushort ver;
            public byte major;
            public byte minor;
            public bool allow523;
        }

        public partial class UserText : Obj, ILongNamed, INamed, IXmlSerializable
        {
            /// <summary>
            /// Starts empty, and the Text setter turns null into an empty string, so the length and
            /// byte-count calls below do not meet null through that path.
            /// </summary>
            protected string text = "";

            /// <summary>
            /// One-based position of the item in its list. The setter clamps the value to
            /// 1..list.Count and moves the item from its current index to value - 1. In a list of
            /// three, setting 7 moves the item last (index 2), and setting 0 moves it first.
            /// </summary>
            [XmlNo]
            [Display("Index")]
            public int Idx { get => Index + 1; set { int x = Index; if (value < 1) value = 1; if (value > list.Count) value = list.Count; ListUtil.SetIndex(list, x, value - 1); } }

            /// <summary>
            /// Number of bytes reserved for the text, which may exceed the text's own UTF-8 length.
            /// A new size marks the root's size dirty and cuts the text down to that many bytes.
            /// </summary>
            [Display("Size", "Velikost")]
            public byte Size
            {
                get => size;
                set
                {
                    if (size == value) return;
                    size = value;
                    if (root != null) root.MarkSizeDirty(true);
                    // When the cut shortens the text, size is reset to the byte count of the
                    // shortened text rather than the requested value, and Text is reported as
                    // changed as well.
                    string s = STR.LimitUtf8ByteCount(text, value);
                    if (s.Length != text.Length)
                    {
                        size = (byte)Encoding.UTF8.GetByteCount(text = s);
                        OnPropertyChanged("Text");
                    }
                    OnPropertyChanged("Size");
                }
            }

            #region XML
            /// <summary>
            /// Size needs writing only when it is larger than the text: for "Hi" with size 2 this
            /// is false, and with size 10 it is true. The comparison is against the character
            /// count, so "č" with size 2 (two UTF-8 bytes, one char) also gives true.
            /// </summary>
            bool ShouldSerializeSize()
            {
                return size > text.Length;
            }

            [XmlNo]
            [Editor(typeof(MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public string Text
            {
                get => text;
                set
                {
                    if (value == null) value = "";
                    // Line endings are normalized and the text is capped at 255 UTF-8 bytes, the
                    // most a byte size can describe, so the later cast to byte cannot overflow.
                    value = STR.LimitUtf8ByteCount(STR.NormalizeLines(value), 255);
                    if (text == value) return;
                    // This is decided before the text is replaced. If size equalled the old text's
                    // byte count, size follows the new text up or down; otherwise it only grows
                    // when the new text needs more room. With size 5 and "Hello", setting "Hi"
                    // gives size 2; with size 20, "Hi" keeps 20 and a 25-byte text raises it to
                    // 25.
                    bool autosize = size == Encoding.UTF8.GetByteCount(text);
                    text = value;
                    if (root != null) root.MarkSizeDirty(true);
                    OnPropertyChanged("Text");
                    int s = Encoding.UTF8.GetByteCount(text);
                    if (autosize || size < s) { size = (byte)s; OnPropertyChanged("Size"); }
                }
            }

            /// <summary>
            /// Skips the leading type byte, reads the size byte, then reads the text from size + 1
            /// bytes. Fields are set directly, so no change notification or dirty marking happens.
            /// </summary>
            public override void Read(Stream s)
            {
                ARR.b(s); size = ARR.b(s); text = ARR.str(s, size + 1);
            }

            public override void Write(Stream s)
            {
                // Mirrors Read: the type byte OID.TEXT, the size byte, then the text in size + 1
                // bytes. Each ARR call returns the stream that the next call writes to.
                ARR.str(ARR.b(ARR.b(s, OID.TEXT), size), text, size + 1);
            }

            public override void Prepare(ref int off)
            {
                // Counts the type byte, the size byte and size + 1 text bytes, so size 10 advances
                // off by 13. It must stay in step with Write.
                off += 1 + 1 + 1 + size;
            }

            public override string ToString()
            {
                // Returns the text itself, so lists and editors show the content.
                return text;
            }

            public void ReadXml(XmlReader rd)
            {
                // When the reader is not on an element, its raw value is stored without
                // normalization, capping or a size update.
                if (rd.NodeType != XmlNodeType.Element) { text = rd.Value; return; }
                // Attributes are applied before the content so that any size they carry is already
                // set when the Text setter decides whether to resize. A loaded size of 10 with
                // empty text is kept when "Hi" arrives, instead of shrinking to 2.
                XmlPropsAttribute.ReadAttrs(rd, this);
                Text = rd.ReadElementContentAsString();
            }

            public void WriteXml(XmlWriter wr)
            {
                // Attributes are written first, then the text as element content, the same order
                // ReadXml reads them.
                XmlPropsAttribute.WriteAttrs(wr, this);
                wr.WriteString(text);
            }

            XmlSchema IXmlSerializable.GetSchema()
            {
                // Returns null, as IXmlSerializable implementations conventionally do.
                return null;
            }
            #endregion
        }

        /// <summary>
        /// A list of UserText owned by a C7. As a descriptor it has no text value and cannot be
        /// deleted, moved or given siblings; it only allows adding items inside it. Members for the
        /// unsupported operations throw NotSupportedException.
        /// </summary>
        [Display("User Texts", "Uživatelské texty")]
        [XmlItem(typeof(UserText))]
        [Props("")]
        [XmlProps("")]
        [TypeConverter(typeof(FireListConverter))]
        public class TextList : List<UserText, C7>, IDescriptor
        {
            internal TextList(C7 root) : base(root) { }

            bool IDescriptor.SupportsTextValue { get { return false; } }
            bool IDescriptor.IsReadOnly { get { return false; } }
            string IDescriptor.TextValue { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

            bool IDescriptor.CanDelete { get { return false; } }
            void IDescriptor.Delete() { throw new NotSupportedException(); }
            bool IDescriptor.IsMovable { get { return false; } }
            bool IDescriptor.CanMove(bool up) { return false; }
            void IDescriptor.Move(bool up) { throw new NotSupportedException(); }
            bool IDescriptor.CanAddSibling { get { return false; } }
            bool IDescriptor.CanAddInner { get { return true; } }
            /// <summary>
            /// The owning object is reported as the parent.
            /// </summary>
            object IDescriptor.Parent { get { return owner; } }
        }

        public interface IRef
        {
            /// <summary>
            /// Returns the Obj this object refers to.
            /// </summary>
            Obj GetTarget();
        }
    }
}
