/*
 * Defines nested command classes of C7 that each convert one device command between a binary
 * stream, a property-grid editor and XML attributes. Read parses a command's parameters from the
 * stream. Prepare adds the command's encoded byte length to a running offset. Write emits
 * WriteHead, the command code byte and the same parameters in the same order and widths that Read
 * consumes. Links to other objects go through Ref-style fields: XML stores them by name, and the
 * binary form stores them as an Off word. Params builds the one-line summary text of each command.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Solvario;
using static Solvario.Notifying;

namespace Level
{
    public partial class C7 : WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7
    {
public partial class RunTimer : Command
{
    [XmlNo, Browsable(false)]
    public override string Params { get { return STR.Invariant("{0} {1}s", timer, period); } }
    public override void Read(Stream s)
    {
        timer.Read(s);
        // RunBigTimer stores whole seconds in a 4-byte word. The other codes store a 2-byte count
        // in hundredths (RunPrecTmr) or tenths. For example, RunPrecTmr word 250 reads as 2.5 s,
        // and Write turns it back into 250 by multiplying by 100 and rounding.
        period = Code == CMD.RunBigTimer ? ARR.u(s) : ARR.w(s) * (Code == CMD.RunPrecTmr ? 0.01 : 0.1);
    }
    public override void Prepare(ref int off)
    {
        Check();
        // The two sizes differ by 2 bytes because RunBigTimer writes a 4-byte period where the
        // other codes write a 2-byte one.
        off += Code == CMD.RunBigTimer ? 19 : 17;
    }
    public override void Write(Stream s)
    {
        WriteHead(s);
        // The code field is refreshed from Code before writing, so the branch below and the size
        // chosen in Prepare use the same code.
        ARR.b(s, code = Code);
        timer.Write(s);
        if (code == CMD.RunBigTimer)
            ARR.u(s, (uint)period);
        else
            ARR.w(s, (ushort)Math.Round(period * (code == CMD.RunPrecTmr ? 100 : 10)));
    }
    public override void OnDeserialization(object sender)
    {
        base.OnDeserialization(sender);
        // Check runs here as well as in Prepare, so objects loaded by deserialization pass the
        // same check as ones about to be written.
        Check();
    }
    [XmlNo]
    [Browsable(false)]
    public override ushort MinimalVersion { get { return Code == CMD.RunPrecTmr ? (ushort)608 : base.MinimalVersion; } }
}
[Display("Record", "Zapiš", EnWord = "command", CzWord = "příkaz"), XmlRoot("record")]
public class RecLog : Command
{
    /// <summary>
    /// Holds the last accepted code. The Code setter accepts only RecLog or Record, and the Code
    /// getter switches to Record by itself when a source or point is set.
    /// </summary>
    protected CMD code = CMD.RecLog;

    protected override string acronym { get { return "rec"; } }
    [Default(REC.Text)]
    [XmlA("rec"), Display("Type", "Typ"), Grid(Odd = false)]
    public REC Rec
    {
        // Text-based types (Text, Silent) are the negative values, and only they carry a text.
        // With a text present, a non-negative stored type is reported as Text. Without a text, a
        // negative one is reported as Gps. For example, rec=Silent reports Silent while a text is
        // set and Gps once it is cleared.
        get { return !text.IsEmpty ? (rec >= 0 ? REC.Text : rec) : (rec < 0 ? REC.Gps : rec); }
        // Choosing a non-negative type drops the linked text, because only negative types use one.
        set { if (Set("Rec", ref rec, value) && value >= 0) Text = null; }
    }

    [Default(SRC.LastGps)]
    [XmlA("src"), Display("Source", "Zdroj")]
    public SRC Src { get { return src; } set { Set("Src", ref src, value); } }

    [XmlNo, Default(null), Display("GPS Point", "GPS Bod"), Grid(Odd = false)]
    public GpsPoint Point { get { return pt; } set { pt.Set(value); } }

    [XmlA("pt"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public string PointName { get { return pt.Name; } set { pt.Name = value; } }

    [XmlNo, Default(null)]
    public UserText Text { get { return text; } set { if (text.Set(value)) Rec = Rec; } }

    [XmlA("text"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public string TextName { get { return text.Name; } set { text.Name = value; } }

    public override Obj GetTarget() { return text; }

    [XmlNo]
    [Browsable(false)]
    public override CMD Code { get { return (sbyte)src == 0 && Point == null ? code : CMD.Record; } set { if (value == CMD.RecLog || value == CMD.Record) code = value; } }
    [XmlNo]
    [Browsable(false)]
    public override ushort MinimalVersion
    {
        get
        {
            // Record types from Fms2 upward also clear the root's allow523 flag, so reading this
            // property has a side effect.
            if (rec >= REC.Fms2 && root != null) root.allow523 = false;
            // Compares the numeric enum values, not the display numbers, and takes the larger of
            // the result and minver. Examples: GpsBts (25) with LastGps gives 505, Measure (28)
            // gives 611, and Text (-1) with InternalGps gives 606.
            return (ushort)Math.Max(minver, rec >= REC.Gartenia ? rec >= REC.Measure ? rec >= REC.MsData ? 614 : 611 : 609 : src >= SRC.InternalGps ? 606 : rec >= REC.CanKey ? rec >= REC.TotalFinder ? rec >= REC.Fms2 ? 601 : 505 : 419 : 417);
        }
    }

    [XmlNo]
    [Browsable(false)]
    public override string Params
    {
        get
        {
            // A text record shows its 1-based text index after '$'. A point record shows the
            // point's name. Otherwise a non-LastGps source label is prefixed.
            string s = FireEnum.Convert(Rec);
            if (!text.IsEmpty)
                return STR.Invariant("{0} ${1} {2}", s, text.Obj.Index + 1, text.Obj.Text);
            if (pt.IsEmpty)
                return src == SRC.LastGps ? s : STR.Invariant("({0}) {1}", src == SRC.ExternalGps ? (Lang.cz ? "Externí" : "External") : src == SRC.InternalGps ? (Lang.cz ? "Interní" : "Internal") : (Lang.cz ? "Aktuální" : "Current"), s);
            return STR.Invariant("({0}) {1}", pt.Obj.name, s);
        }
    }

    /// <summary>
    /// Each Ref is created with this command and the property name it backs.
    /// </summary>
    public RecLog() { text = new Ref<UserText>(this, "Text"); pt = new Ref<GpsPoint>(this, "Point"); }
    public RecLog(CMD code) : this() { Code = code; }
    protected readonly Ref<UserText> text;
    protected readonly Ref<GpsPoint> pt;

    protected REC rec = REC.Gps;
    protected SRC src = SRC.LastGps;

    /// <summary>
    /// Format: one word whose bit 15 marks Silent and whose lower 15 bits hold a type under 256 or
    /// else a text offset. For example, 0x8120 gives Silent with text offset 0x120, and 0x0001
    /// gives Gps.
    /// </summary>
    public override void Read(Stream s)
    {
        ushort num = ARR.w(s);
        // Text and LastGps are reset first, so fields left over from a previous read do not
        // survive.
        rec = REC.Text;
        src = SRC.LastGps;
        if (num >= 32768) { rec = REC.Silent; num &= 32767; }
        if (num < 256) rec = (REC)(sbyte)num;
        else text.Off = num;
        // Uses the code field rather than Code, so it must already hold Record for the extra bytes
        // to be read.
        if (code != CMD.Record) return;
        // Skips the byte that Write fills with zero.
        ARR.b(s);
        // A count of source words follows. Only the first word is used: a value under 256 is an
        // SRC number, and anything larger is a point offset.
        byte n = ARR.b(s);
        if (n > 0)
        {
            ushort src = ARR.w(s);
            if (src < 256) this.src = (SRC)(sbyte)src; else pt.Off = src;
            // Skips the remaining n-1 words. For example, n=3 skips 4 bytes.
            ARR.skip(s, --n << 1);
        }
    }
    public override void OnDeserialization(object sender) { base.OnDeserialization(sender); }
    /// <summary>
    /// Record adds 4 bytes to the plain form: a zero byte, a count byte and one source word,
    /// matching Write.
    /// </summary>
    public override void Prepare(ref int off) { off += Code == CMD.RecLog ? 15 : 19; }
    public override void Write(Stream s)
    {
        WriteHead(s);
        Stream s1 = ARR.b(s, code = Code);
        ushort num;
        // Non-text types are written as their own numeric value, for example Gps as 1. Silent
        // reuses the text offset with bit 15 set, mirroring Read.
        switch (rec = Rec) { case REC.Text: num = (ushort)text.Off; break; case REC.Silent: num = (ushort)(text.Off | 32768); break; default: num = (ushort)(sbyte)rec; break; }
        ARR.w(s1, num);
        if (code != CMD.Record) return;
        // Writes the zero byte, a count of 1, and then either the point's offset (when the source
        // is LastGps or a point is linked) or the SRC number.
        ARR.w(ARR.b(ARR.b(s , 0), 1), src == 0 || Point != null ? pt.Off : (ushort)(sbyte)src);
    }

    /// <summary>
    /// The stored sbyte values are what go into the stream and into the MinimalVersion comparisons.
    /// They follow neither the display numbers nor the declaration order after CanHist. Negative
    /// values mark text-based types for Rec.
    /// </summary>
    [TypeConverter(typeof(FireEnum))]public enum REC : sbyte
{
    [Display("0: Text", XX = "")] Text = -1,
    [Display("14: GPS GB060", XX = "big")] Big,
    [Display("15: GPS", XX = "small")] Gps,
    [Display("16: Inputs/Outputs", "16: Vstupy/výstupy", XX = "io")] IO,
    [Display("18: GPS with Relative Time", "18: GPS s relativním časem", XX = "gsprel")] GpsRel,
    [Display("19: GPS Latitude and Longitude", "19: GPS šířka a délka", XX = "latlon")] LatLon,
    [Display("20: GPS, Inputs/Outputs", "20: GPS, vstupy/výstupy", XX = "gpsio")] GpsIo,
    [Display("21: GPS, Inputs/Outputs, Tachometer", "21: GPS, vstupy/výstupy, tachometer", XX = "gpstach")] GpsTach,
    [Display("22: GPS, I/O, Tachometer, Groups, Counters", "22: GPS, v/v, tachometer, skupiny, čítače", XX = "state")] State,
    [Display("23: GPS, I/O, Tachometer, Power, Counters 2&3", "23: GPS, v/v, tachometer, napětí, čítače 2&3", XX = "state2")] State2,
    [Display("24: 3D G-Sensor Data", "24: Data 3D G-senzoru", XX = "m3dta")] M3Data, //G-Force Sensor Data
    [Display("25: GPS, 3D G-Sensor Data", "25: GPS, data 3D G-senzoru", XX = "m3gps")] M3Gps, //Message: GPS and G-Force Sensor Data
    [Display("26: GPS, I/O, Tachometer, Power, 3D Data", "26: GPS, v/v, tachometer, napětí, 3D data", XX = "state3")] State3,
    [Display("27: GPRS Counters", "27: GPRS čítače", XX = "gprs")] GprsCnt,
    [Display("28: GPS, I/O, Tacho, Power, Cntrs, GPRS, 3D", "28: GPS, v/v, tacho, napětí, čítače, GPRS, 3D", XX = "state4")] State4,
    [Display("29: GPS, I/O, CAN Tacho, ..., CAN Fuel", "29: GPS, v/v, CAN tacho, ..., CAN spotřeba", XX = "fmskey")] FmsKey,
    [Display("30: GPS, 3D Data, CAN BUS Data", "30: GPS, 3D data, CAN BUS data", XX = "fmsgps")] FmsGps,
    [Display("31: GPS+alt, 3D", XX = "gps3d")] Gps3D,
    [Display("32: GPS+alt, 3D, Ex. FMS/CAN", XX = "fms3d")] Fms3D,
    [Display("33: GPS, I/O, 3D, power, CAN: tacho, fuel, hours", XX = "cankey")] CanKey,
    [Display("34: GPS, I/O, CAN: tacho, histograms", "34: GPS, v/v, CAN: tacho, histogramy", XX = "canhist")] CanHist,
    [Display("36: GPS + TotalFinder Data", XX = "tfpos", Alt = "tfsmall")] TotalFinder = 20, //GPS + TotalFinder Msgs
    [Display("37: GPS + Power + GSM", XX = "stpos")] StatusPos = 21, //GPS + Vcc + GSM
    [Display("38: TF Analog Values", "38: TF analogové hodnoty", XX = "measure")] Measure = 28, //GPS + TF Analog Inputs
    [Display("39: 80 Accelerometer Samples", "39: 80 vzorků akcelerometru")] AccmSmpl = 24,
    [Display("40: GPS + BTS")] GpsBts = 25, //GPS + Current BTS (+ TA)
    [Display("42: Alderio: GPS and CAN BUS Data", "42: Alderio: GPS a CAN BUS data", XX = "fms2")] Fms2 = 26,
    [Display("43: GPS + TotalFinder Data + Second GPS", "43: GPS + TotalFinder Data + druhá GPS", XX = "tfpos2")] DualFinder = 29, //GPS+TotalFinder+2 GPS
    [Display("44: MultiSensor Data", "44: Data MultiSensoru", XX = "msdata")] MsData = 30, //GPS + 4x SYS Record
    [Display("45: GPS + Bluetooth sensors", "45: GPS + Bluetooth sensory", XX = "blue")] Blue = 31,
    [Display("46: GPS + LTE", XX = "green")] Green = 32,
    [Display("66: GARTENIA-CZ", XX = "gartenia")] Gartenia = 27,
    [Display("89: GSM BTS List", "89: GSM seznam BTS", XX = "bts")] BtsList = 23, //GSM BTS List (ID Net List)
    [Display("90: Silent (Debug)", "90: Tichý (debug)", XX = "silent")] Silent = -2,
    [Display("96: GPS Sattelites", "96: GPS seznam satelitů", XX = "sat")] SatList = 22 //GPS Satellites List (PRNs List)
}
/// <summary>
/// LastGps is 0, the value that Code and Write test to decide between the plain and Record forms.
/// </summary>
[TypeConverter(typeof(FireEnum))]public enum SRC : sbyte
{
    [Display("Last Valid GPS Data", "Poslední platná GPS data", XX = "last")] LastGps,
    [Display("Current GPS Data", "Aktuální GPS data", XX = "curr", Alt = "current|now")] CurrentGps,
    [Display("Internal GPS Data", "Data interní GPS", XX = "int")] InternalGps,
    [Display("External GPS Data", "Data externí GPS", XX = "ext")] ExternalGps
}
}
[Display("Sleep", "Snížená spotřeba", EnWord = "command", CzWord = "příkaz")]
public class EnterSleep : Command
{
    protected MODE mode;
    protected byte delay;

    protected override string acronym { get { return "sleep"; } }
    [XmlNo]
    [Browsable(false)]
    public override CMD Code { get { return CMD.EnterSleep; } set { } }
    [XmlA("mode"), Default(MODE.Wake), Display("Mode", "Režim")]
    public MODE Mode { get { return mode; } set { Set("Mode", ref mode, value); } }
    [XmlA("delay"), Default((byte)0), Display("Delay [min]", "Prodleva [min]"), Grid(Odd = false)]
    public byte Delay { get { return delay; } set { Set("Delay", ref delay, value); } }

    [XmlNo]
    [Browsable(false)]
    public override string Params { get { string s = FireEnum.Convert(mode); return mode == MODE.Wake ? s : STR.Invariant("{0} {1} min", s, delay); } }
    public override void Read(Stream s)
    {
        // Two bytes follow the code: mode, then delay in minutes. Write emits them in the same
        // order.
        mode = (MODE)ARR.b(s);
        delay = ARR.b(s);
    }
    /// <summary>
    /// Two bytes more than LogoutKey's 13: the mode byte and the delay byte.
    /// </summary>
    public override void Prepare(ref int off) { off += 15; }
    public override void Write(Stream s)
    {
        WriteHead(s);
        ARR.b(ARR.b(ARR.b(s, CMD.EnterSleep), mode), delay);
    }

    [TypeConverter(typeof(FireEnum))] public enum MODE : int
    {
        [Display("Wake", "Vzbuď")] Wake, [Display("Sleep", "Usni")] Sleep
    }
}
[Display("Logout Key", "Odhlaš klíč", EnWord = "command", CzWord = "příkaz")]
public class LogoutKey : Command
{
    protected override string acronym { get { return "nokey"; } }
    [XmlNo]
    [Browsable(false)]
    public override CMD Code { get { return CMD.LogoutKey; } set { } }
    [XmlNo]
    [Browsable(false)]
    public override string Params { get { return ""; } }
    /// <summary>
    /// Nothing follows the code byte, so there is nothing to parse.
    /// </summary>
    public override void Read(Stream s) { }
    public override void Prepare(ref int off) { off += 13; }
    public override void Write(Stream s) { WriteHead(s); ARR.b(s, CMD.LogoutKey); }
}
[Display("Send SMS", "Odešli SMS", EnWord = "command", CzWord = "příkaz")]
public class SendSms : Command
{
    protected readonly RefPhnEx phone;
    protected readonly Ref<UserText> text;
    protected override string acronym { get { return "sms"; } }
    [XmlNo]
    [Browsable(false)]
    public override CMD Code { get { return CMD.SendSms; } set { } }
    public SendSms() { phone = new RefPhnEx(this, "Number"); text = new Ref<UserText>(this, "Text"); }
    [XmlNo, Display("Phone Number", "Telefonní číslo"), Default(null)]
    public PhoneBaseEx Number { get { return phone; } set { phone.Set(value); } }
    [XmlNo, Default(null), Grid(Odd = false)]
    public UserText Text { get { return text; } set { text.Set(value); } }
    [XmlA("text"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public string TextName { get { return text.Name; } set { text.Name = value; } }

    [XmlA("phone"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public string NumberName { get { return phone.Name; } set { phone.Name = value; } }

    [XmlNo]
    [Browsable(false)]
    public override string Params { get { Phone ph = phone.Obj as Phone; return ph != null && !STR.IsEmptyOrNull(ph.Addr) ? STR.Invariant("{0}({1}) {2}", ph, ph.Addr, text) : STR.Invariant("{0} {1}", phone, text); } }

    /// <summary>
    /// The phone reference comes before the text reference, the same order Write uses.
    /// </summary>
    public override void Read(Stream s) { phone.Read(s); text.Read(s); }
    public override void Prepare(ref int off) { off += 17; }
    public override void Write(Stream s) { WriteHead(s); ARR.b(s, CMD.SendSms); phone.Write(s); text.Write(s); }
    public override Obj GetTarget() { return phone;}
}
[Display("GSM Call", "GSM volání", EnWord = "command", CzWord = "příkaz")]
public class Call : Command
{
    [TypeConverter(typeof(ModeConverter))]
    public enum MODE : int
    {
        [Display("Ring", "Prozvonění")]  Ring,
        [Display("Voice", "Odposlech")]  Voice,
        [Display("Data", "Datové volání")]  Data = 4
    }

    protected override string acronym { get { return "call"; } }
    protected readonly RefPhn phone;
    protected MODE mode;
    /// <summary>
    /// C7 maximalni doba volani
    /// </summary>
    protected byte time;

    public Call() { phone = new RefPhn(this, "Number"); }
    [XmlNo]
    [Browsable(false)]
    public override CMD Code { get { return CMD.Call; } set {} }
    [XmlNo, Display("Phone Number", "Telefonní číslo"), Default(null)]
    public PhoneBase Number { get { return phone; } set { if (phone.Set(value)) { GsmAddr a = value as GsmAddr; if (a != null) { if (a.IsData) Mode = MODE.Data; else if (Mode != MODE.Voice) Mode = MODE.Ring; } else if (value != null) Mode = MODE.Ring; } } }
    [XmlA("mode"), Default(MODE.Ring), Display("Mode", "Režim"), Grid(Odd = false)]
    public MODE Mode { get { return mode; } set { if (!(phone.Obj is PhoneGroup)) Set("Mode", ref mode, value); } }
    [XmlA("time"), Default((byte)0), Display("Time", "Doba"), Grid(Odd = false)]
    public byte Time { get { return time; } set { Set("Time", ref time, value); } }

    [XmlA("phone"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public string NumberName { get { return phone.Name; } set { phone.Name = value; } }

    [XmlNo]
    [Browsable(false)]
    public override string Params { get { PhoneBase r = phone.Obj; Phone ph = r as Phone; return r != null ? ph != null ? STR.Invariant("{0} {1}({3}) {2}s", mode, phone, time, ph.Addr) : STR.Invariant("{0} {1} {2}s", mode, phone, time) : Lang.cz ? "Přijmi hovor" : "Accept call"; } }

    /// <summary>
    /// Format: phone reference, mode byte, time byte. Data mode travels as the value 4.
    /// </summary>
    public override void Read(Stream s) { phone.Read(s); mode = (MODE)ARR.b(s); time = ARR.b(s); }
    public override void Prepare(ref int off) { off += 17; }
    public override void Write(Stream s) { WriteHead(s); ARR.b(s, CMD.Call); phone.Write(s); ARR.b(ARR.b(s, mode), time); }


    public override Obj GetTarget() { return phone;}

    public class ModeConverter : FireEnum
    {
        public ModeConverter() : base(typeof(MODE)) { }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Voice is offered unless the edited object reaches a C7 root whose utype.IsStd() is
            // true.
            IC7 c = context.Instance as IC7;
            C7 root = c != null ? c.Root : null;
            return new StandardValuesCollection((ICollection)(root == null || !root.utype.IsStd() ? new MODE[] { MODE.Ring, MODE.Voice, MODE.Data } : new MODE[] { MODE.Ring, MODE.Data }));
        }
    }
}
[Display("Hang Call", "Zavěš", EnWord = "command", CzWord = "příkaz")]
public class Hang : Command
{
    /// <summary>
    /// Bit 0 selects voice calls and bit 1 data calls. Bit 2 set means all calls, so Current is its
    /// inverse. The default 7 therefore means voice and data, all calls.
    /// </summary>
    protected byte mode = 7;

    protected override string acronym { get { return "hang"; } }
    [XmlNo]
    [Browsable(false)]
    public override CMD Code { get { return CMD.HangCall; } set { } }
    [XmlA("voice"), Default(true), Display("Voice", "Hlasové"), TypeConverter(typeof(BoolYesNoConverter))]
    public bool Voice { get { return (mode & 1) != 0; } set { Set("Voice", ref mode, (byte)(value ? mode | 1 : mode & ~1)); } }
    [XmlA("data"), Default(true), Display("Data", "Datové"), Grid(Odd = false), TypeConverter(typeof(BoolYesNoConverter))]
    public bool Data { get { return (mode & 2) != 0; } set { Set("Data", ref mode, (byte)(value ? mode | 2 : mode & ~2)); } }
    [XmlA("curr"), Default(false), Display("Current Only", "Pouze současné"), Grid(Odd = false)]
    public bool Current { get { return (mode & 4) == 0; } set { Set("Current", ref mode, (byte)(value ? mode & ~4 : mode | 4)); } }

    [XmlNo]
    [Browsable(false)]
    public override string Params { get { string r = Lang.cz ? (Current ? "současné" : "všechny") : (Current ? "current" : "all"); if (Voice) { r += Lang.cz ? " hlasové" : " voice"; if (Data) r += Lang.cz ? " a" : " and"; } if (Data) r += Lang.cz ? " datové" : " data"; return r; } }

    public override void Read(Stream s) { mode = ARR.b(s); }
    public override void Prepare(ref int off) { off += 14; }
    public override void Write(Stream s) { WriteHead(s); ARR.b(ARR.b(s, CMD.HangCall), mode); }
}
#region X

[Display("Send Packet", "Pošli paket", EnWord = "command", CzWord = "příkaz")]
public partial class SendPkt : Command
{
    protected override string acronym { get { return "pkt"; } }
    protected readonly RefIp addr;
    protected PKT pkt = PKT.Report;
    protected byte rp;

    public SendPkt() { addr = new RefIp(this, "Addr"); }
    [XmlNo]
    [Browsable(false)]
    public override CMD Code { get { return CMD.SendPkt; } set { } }
    [XmlNo, Display("IP Address", "IP adresa"), Default(null)]
    public GsmAddr Addr { get { return addr; } set { addr.Set(value); } }
    [XmlA("addr"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public string AddrName { get { return addr.Name; } set { addr.Name = value; } }

    [XmlA("pkt"), Display("Format", "Formát"), Grid(Odd = false)]
    public PKT Format { get { return pkt; } set { Set("Format", ref pkt, value); } }
    [XmlA("roam"), Default(ROAM.Default), Display("Roaming"), Grid(Odd = false)]
    public ROAM Roam { get { return (ROAM)(rp >> 4); } set { Set("Roam", ref rp, (byte)(rp & 0xF | ((int)value << 4))); } }
    [XmlA("proto"), Default(IntCfg7.PROTO.Default), Display("Protocol", "Protokol"), Grid(Odd = false)]
    public IntCfg7.PROTO Protocol { get { return (IntCfg7.PROTO)(rp & 0xF); } set { Set("Protocol", ref rp, (byte)(rp & 0xF0 | (int)value & 0xF)); } }

    public override Obj GetTarget() { return addr;}
}
#endregion X

}
}
