/*
 * Holds a device configuration and loads it either from an XML document or from a binary image
 * made of a fixed-size basic block and a variable-size extension block. Every loader sets Update
 * and the reading flag, calls Clear, then fills the fields. Afterwards it calls OnDeserialization
 * and drops Update; the binary loaders also raise a property change with an empty name. The file
 * loader checks a text signature, a version and both block lengths first, while ReadBasic checks
 * its own magic word and version and reads fields in strict sequence, stopping early when the
 * block ends. Errors either throw or, with Recover set, collect in ErrorList, and renames are
 * queued during a load or raised through EditRenamed otherwise.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using Solvario;
using static Solvario.Notifying;
using System.Xml;

namespace Level
{
  [PropsAttribute(".")]
  [DisplayAttribute("Basic Parameters", "Základní parametry")]
  public partial class C7: WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7
  {
    /// <summary>
    /// When true, LogRenamed returns at once; ReadBasic sets it while it converts and renames I/O
    /// entries so those renames are never recorded or raised.
    /// </summary>
    internal bool ignoreRenaming;
    private TABLE xtab;
    /// <summary>
    /// Taken straight from the basic block; _ucmdoff instead starts at zero in ReadBasic and is
    /// only overwritten when the block is long enough to reach its later slot.
    /// </summary>
    private ushort _out55names;
    private ushort _ucmdoff;
    [NonSerialized]
    internal WriteContext wrctx;
    [NonSerialized]
    internal bool _dirtySize;
    [NonSerialized]
    internal bool _dirtySizeWhenUpdating;
    [NonSerialized]
    internal ushort _dynaSize;
    /// <summary>
    /// Chosen by ReadBasic: VaR4 unless the I/O layout conversion or the unit-type byte in the last
    /// section selects another value.
    /// </summary>
    private UT utype;
    private string pin;
    private string psw;
    private string upsw;
    private string ucmd;
    private string apn;
    private string gusr;
    private string gpsw;
    private Key128 key;
    private PROTOCOL proto;
    private int logLimit;
    private int logModulo;
    /// <summary>
    /// Readonly, so the server reference is never replaced; ReadBasic has it read itself from the
    /// stream in place.
    /// </summary>
    private readonly RefIp server;
    private uint orLimit;
    private ushort orTime;
    private byte outs;
    private F1 f1;
    private uint G;
    private uint M;
    private SF S;
    private F2 F;
    private ushort adcInt;
    private ushort pwr1lo;
    private ushort pwr1ok;
    private ushort pwr2lo;
    private ushort pwr2ok;
    private ushort ringTmo;
    private byte m3mode;
    private byte m3cval;
    private byte m3ctime;
    private byte m3gval;
    private sbyte m3xc;
    private sbyte m3yc;
    private sbyte m3zc;
    private sbyte m3gc;
    private byte canbus;
    private byte canmde;
    private byte canforce;
    private CF canflg;
    private uint gprsLimit;
    private uint glRdAmount;
    private uint glResetDec;
    private ushort glRdTime10s;
    private ushort glHomeCtx;
    private ushort glVipCtx;
    private ushort glRoamCtx;
    private ushort glResetMin;
    private byte glWarnMark;
    private byte glGoodMark;
    private byte iqOpBadVal;
    private byte iqOpSysInc;
    private ushort iqOpMinRun;
    private ushort iqOpIncTmo;
    private ushort iqOpDearm;
    private ushort iqOpClean;
    private ushort batOk;
    private ushort batChrg;
    private ushort batOn;
    private ushort batOff;
    private ushort llsMax;
    private byte wiegand;
    private byte llsGra;
    private byte deBrakeTime;
    private byte deBrakeSpd;
    private byte deIdleTime;
    private byte deHighRpm;
    private byte deRpmTime;
    private byte deRpmDelay;
    private byte deClutchTm;
    private byte deMinAccel;
    private byte deAccelRpm;
    private byte deAccelTime;
    private byte deAccelDelay;
    private byte deHiSpeed;
    private byte deSpeedTime;
    private byte deSpeedDelay;
    private byte geDelay;
    private byte geFallTime;
    private byte geMinSpeed;
    private byte geProtMag;
    private byte geProtTm;
    private byte geFlags;
    private sbyte geBrake1;
    private sbyte geBrake2;
    private sbyte geBrake3;
    private sbyte geAccel1;
    private sbyte geAccel2;
    private sbyte geAccel3;
    private sbyte geLeft1;
    private sbyte geLeft2;
    private sbyte geLeft3;
    private sbyte geRight1;
    private sbyte geRight2;
    private sbyte geRight3;
    private uint tco1mask;
    private uint crIp;
    private uint bcrIp;
    private ushort crPort;
    private ushort crPktSize;
    private ushort crBadSize;
    private ushort bcrPort;
    private byte crBadAfter;
    private byte bcrAfter;
    /// <summary>
    /// Each of the four CrConfig values is filled in two places: its main body in middle sections
    /// and its first and maximal limits in the last section.
    /// </summary>
    private CrConfig crHomeConfig;
    private CrConfig crVipConfig;
    private CrConfig crRoamConfig;
    private CrConfig crNatConfig;
    private ushort srcF004;
    private ushort srcFEC1;
    private ushort srcFEFC;
    private ushort srcFEE9;
    private ushort srcFEF1;
    private ushort srcF001;
    private ushort srcF003;
    private ushort srcFEF2;
    private ushort srcFEE5;
    private ushort srcFE70;
    private ushort srcFEEE;
    private ushort srcF005;
    private ushort srcFE6C;
    private ushort srcF000;
    private ushort srcFEF5;
    private uint erc1lo;
    private uint erc1hi;
    private byte deStartSpeed;
    private byte deStopSpeed;
    private byte deStartTime;
    private byte deStopTime;
    private byte deNrStSpeed;
    private byte deNrSpSpeed;
    private byte deNrStTime;
    private byte deNrSpTime;
    private byte deHiRpmPedal;
    private sbyte geZHi;
    private sbyte geZLo;
    private byte highG;
    private byte lowG;
    private byte highG2;
    private byte lowG2;
    private byte sdHiSpeed;
    private byte sdLoSpeed;
    private byte sdNoSpeed;
    private byte sdHiDecc1;
    private byte sdHiDecc2;
    private byte sdHiAcc1;
    private byte sdHiAcc2;
    private byte sdMiDecc1;
    private byte sdMiDecc2;
    private byte sdMiAcc1;
    private byte sdMiAcc2;
    private byte sdLoDecc1;
    private byte sdLoDecc2;
    private byte sdLoAcc1;
    private byte sdLoAcc2;
    private sbyte timeOff;
    private TimeDst timeDst;
    private byte nroamNum;
    private string interPfx;
    private string localPfx;
    private ushort srcFE43;
    private ushort srcFE44;
    private ushort srcFE45;
    private ushort srcFFE0;
    private ushort srcFFE2;
    private byte bswake;
    private byte bsmSnap;
    private sbyte bsoff;
    private ushort bsRandom;
    private RoamFlag udpRoamFlg;
    private uint me700lo;
    private uint me700hi;
    private uint me760lo;
    private uint me760hi;
    private uint me727lo;
    private uint me727hi;
    private CFGEXT ext;
    private bool forceExt;
    /// <summary>
    /// These sub-objects are readonly, so the loaders fill them in place through their own Read
    /// calls instead of assigning new instances.
    /// </summary>
    private readonly SystemActions sysact;
    private readonly SysOpts opts;
    private readonly CanParams can;
    private readonly ExParams ex;
    internal readonly SysAins ains;
    private readonly GroupList grps;
    private readonly ActList acts;
    private readonly Book book;
    private readonly TextList texts;
    private readonly IOList io;
    private readonly DeviceList devs;
    private readonly MonitorList mons;
    private readonly TimerList timers;
    private readonly GpsList gps;
    internal bool allow523;

    /// <summary>
    /// Backing flag for Recover; Error reads it to decide between throwing and collecting.
    /// </summary>
    private bool _recover;
    /// <summary>
    /// <para xml:lang="en">Ignored errors</para>
    /// <para xml:lang="cs">Potlačené chyby</para>
    /// </summary>
    [XmlNo][System.ComponentModel.Browsable(false)]
    public bool Recover
    {
      get { return _recover; }
      set
      {
        // Returning on an unchanged value keeps an existing ErrorList when Recover is set to true
        // a second time.
        if (_recover == value) return;
        _recover = value;
        // Turning recovery on starts with no recorded errors; turning it off leaves the list as it
        // was.
        if (value) ErrorList = null;
      }
    }

    /// <summary>
    /// <para xml:lang="en">Detected errors</para>
    /// <para xml:lang="cs">Zjištěné chyby</para>
    /// </summary>
    [XmlNo][System.ComponentModel.Browsable(false)][ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public List<ErrorInfo> ErrorList { get; private set; }

    /// <summary>
    /// Seznam přejmenovaných prvků při načítání konfigurace z XML.
    /// </summary>
    [XmlNo][System.ComponentModel.Browsable(false)][ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public List<KeyValuePair<string, Named>> Renamed { get; private set; }

    /// <summary>
    /// <para xml:lang="en">Event allows to rename referenced instances</para>
    /// <para xml:lang="cs">Událost umožní přejmenovat referencované instance</para>
    /// </summary>
    public event Action<string, Named> EditRenamed;

    /// <summary>
    /// Drops both the collected errors and the rename log; the next Error or LogRenamed call
    /// recreates the list it needs.
    /// </summary>
    public void ClearErrors()
    {
      ErrorList = null;
      Renamed = null;
    }

    /// <summary>
    /// Builds the error and, without Recover, throws it at once, so callers only get a return value
    /// in recovery mode; there it is appended to a lazily created ErrorList and returned so reading
    /// can go on.
    /// </summary>
    internal ErrorInfo Error(ErrorCode code, string format, params object[] args)
    {
      var e = new ErrorInfo(code, format, args);
      if (!Recover) throw e;
      if (ErrorList == null) ErrorList = new List<ErrorInfo>();
      ErrorList.Add(e);
      return e;
    }

    /// <summary>
    /// Same as the overload above, with the name of the affected item passed on to ErrorInfo.
    /// </summary>
    internal ErrorInfo Error(string name, ErrorCode code, string format, params object[] args)
    {
      var e = new ErrorInfo(name, code, format, args);
      if (!Recover) throw e;
      if (ErrorList == null) ErrorList = new List<ErrorInfo>();
      ErrorList.Add(e);
      return e;
    }

    /// <summary>
    /// While a load is running, the old name and the renamed item are queued in Renamed; outside a
    /// load the rename goes to EditRenamed subscribers so references elsewhere can follow it.
    /// </summary>
    public void LogRenamed(string oldName, Named named)
    {
      if (ignoreRenaming) return;
      if (Reading)
      {
        if (Renamed == null) Renamed = new List<KeyValuePair<string, Named>>();
        Renamed.Add(new KeyValuePair<string, Named>(oldName, named));
      }
      else
      {
        // Copying the delegate to a local first means a handler removed between the null test and
        // the call cannot lead to invoking null.
        var e = EditRenamed;
        if (e != null) e(oldName, named);
      }
    }

    /// <summary>
    /// The finally block always resets the reading flag and Update, but on failure the fields stay
    /// as far as the XML got, since this path does not call Clear again.
    /// </summary>
    public void Read(XmlReader rd)
    {
      Update = true;
      try
      {
        _reading = true;
        Clear();

        // Properties are filled through the attribute-driven reader while _reading is true, so any
        // LogRenamed call it triggers lands in Renamed.
        XmlPropsAttribute.Read(rd, this);

        OnDeserialization(this);
      }
      finally
      {
        _reading = false;
        Update = false;
      }
    }

    public void Write(XmlWriter wr)
    {
      wr.WriteStartDocument();
      wr.WriteStartElement("level-config7");
      XmlPropsAttribute.Write(wr, this);
    }

    /// <summary>
    /// True only while a loader is filling fields; LogRenamed uses it to choose between queuing and
    /// raising EditRenamed.
    /// </summary>
    private bool _reading;
    private bool Reading { get { return _reading; } }

    /// <summary>
    /// Layout: an 8-character signature, a version word, an unsigned length followed by that many
    /// bytes of basic block, then a second length and the extension block.
    /// </summary>
    public void Read(Stream file)
    {
      {
        var s = ARR.str(file, 8);
        // Only the start of the eight characters is compared, so anything after the prefix is
        // accepted.
        if (!s.StartsWith("GC072-")) throw new BadSignature();
      }

      {
        var n = ARR.w(file);
        // Only versions 11 and 12 pass; ReadBasic repeats the same check on the version stored
        // inside the block.
        if (n < 11 || n > 12) throw new BadVersion(n);
      }

      var length = ARR.u(file);
      // The basic block must be 422 to 1024 bytes; a length of 300 throws StaticTooSmall before
      // any field is touched.
      if (length < 422) throw new StaticTooSmall(length);
      if (length > 1024) throw new StaticTooBig(length);

      Update = true;
      try
      {
        // ReadBasic receives this block rather than the file, so its Position and Length tests are
        // made against the block object.
        var basic = new StreamBlock(file, (int) length);

        _reading = true;
        Clear();
        ReadBasic(basic);
        basic.ReadRest();

        var lgtex = ARR.u(file);
        if (lgtex < 20) throw new DynamicTooSmall(lgtex);
        // The extension length must be 20 to 65536; the block is then reused with 0x100 added to
        // the length and 0x100 as the last argument, so 1000 gives Reset(file, 1256, 256).
        if (lgtex > 65536) throw new DynamicTooBig(lgtex);
        basic.Reset(file, (int) lgtex + 0x100, 0x100);

        ReadExt(basic);

        _reading = false;
      }
      catch (Exception)
      {
        _reading = false;
        Clear();
        OnDeserialization(this);
        Update = false;
        OnPropertyChanged("");
        throw;
      }

      OnDeserialization(this);
      Update = false;
      OnPropertyChanged("");
    }

    /// <summary>
    /// Loads from two separate streams without signature, version-word or length checks; basic is
    /// read directly, so ReadBasic's end tests use that stream's own Position and Length.
    /// </summary>
    public void Read(Stream basic, Stream ext)
    {
      Update = true;
      try
      {
        _reading = true;
        Clear();

        ReadBasic(basic);
        // ext must support Length, which is cast to int and given the same 0x100 offsets as the
        // file path; a 500-byte ext gives 756 and 256.
        ReadExt(new StreamBlock(ext, (int) ext.Length + 0x100, 0x100));

        _reading = false;
      }
      catch (Exception)
      {
        _reading = false;
        Clear();
        OnDeserialization(this);
        Update = false;
        OnPropertyChanged("");
        throw;
      }

      OnDeserialization(this);
      Update = false;
      OnPropertyChanged("");
    }

    /// <summary>
    /// Reads fields in the exact order of the binary layout; each ARR call advances the stream, so
    /// adding or removing one read shifts every later field. Sections after each end-of-stream test
    /// are optional, and a shorter block leaves the later fields as they were after Clear.
    /// </summary>
    protected void ReadBasic(Stream s)
    {
      {
        var n = ARR.w(s);
        // The magic word must equal 26277 exactly, otherwise nothing is read.
        if (n != 26277) throw new BadMagicNumber();
      }

      {
        var n = ARR.w(s);
        if (n < 11 || n > 12) throw new BadVersion(n);
      }

      // Each fixed-width string is followed by one skipped byte, so the 7-character pin takes 8
      // bytes and the 15-character psw takes 16.
      pin = ARR.str(s, 7);
      ARR.b(s);

      psw = ARR.str(s, 15);
      ARR.b(s);

      // crd is true only for the value 2; 0, 1 and every other byte give false. The byte after it
      // is skipped.
      ex.crd = (ARR.b(s) == 2);
      ARR.b(s);

      ex.crdInt = ARR.w(s);

      ex.crdLow = ARR.f(s);

      ex.crdCmd = ARR.str(s, 15);
      ARR.b(s);

      apn = ARR.str(s, 47);
      ARR.b(s);

      gusr = ARR.str(s, 47);
      ARR.b(s);

      gpsw = ARR.str(s, 47);
      ARR.b(s);

      key = new Key128(ARR.U(s), ARR.U(s), ARR.U(s), ARR.U(s));
      // Only 1 and 3 map to udp and meiga; every other byte, including 0 and 2, falls back to tcp.
      proto = ARR.b(s) switch {
        1 => PROTOCOL.udp,
        3 => PROTOCOL.meiga,
        _ => PROTOCOL.tcp,
      };

      // Three bytes are read and discarded to keep the following fields aligned.
      ARR.b(s);
      ARR.b(s);
      ARR.b(s);

      orTime = ARR.w(s);

      server.Read(s);

      orLimit = ARR.u(s);

      // The first seven I/O entries read themselves from the stream in index order.
      for (int n = 0; n < 7; n++) io[n].Read(s);

      utype = UT.VaR4;

      // When io[6] is in neither output mode, the I/O list is rebuilt into the shape chosen by the
      // modes of io[5] and io[6].
      var m = ((HwInOut) io[6]).mode;
      if (m != HwInOut.MODE.Output0 && m != HwInOut.MODE.Output1)
      {
        // The renames below must not reach Renamed or EditRenamed, so LogRenamed is muted until
        // the conversion ends.
        ignoreRenaming = true;
        HwOut2 o6 = null;
        // Appends out1 to out5, each copying the mode of io[0] to io[4]; o6 is left on out5, the
        // last one added, and only that entry is renamed below.
        for (int n = 0; n < 5; n++)
          io.Add(o6 = new HwOut2
          {
            name = STR.Invariant("out{0}", n + 1),
            mode = ((HwIn) io[n]).mode
          });

        // With io[6] as Input, an analog io[5] gives VaR3 and anything else VaR2; all seven
        // original entries are converted, and under VaR3 io[4] goes through toVOut instead of
        // toIn55.
        if (m == HwInOut.MODE.Input)
        {
          utype = ((HwInOut) io[5]).mode == HwInOut.MODE.Analog ? UT.VaR3 : UT.VaR2;
          for (int n = 0; n < 7; n++)
            io[n] = n == 4 && utype == UT.VaR3
              ? ((HwInOut) io[n]).toVOut()
              : (InOut) ((HwInOut) io[n]).toIn55();
          ains.xutype(utype, UT.VaR4);
          o6.Name = "led";
        }
        else if ((byte) ((HwInOut) io[5]).mode == 0)
        {
          utype = UT.VaR5;
          // Index 6 is removed before index 5; in the reverse order out1 would shift into index 6
          // and be deleted instead.
          io.RemoveAt(6);
          io.RemoveAt(5);
          o6.Name = "buzz";
        }
        else
        {
          // Any other io[5] mode gives VaR6: io[0] to io[4] are forced to Input, io[5] becomes an
          // input, io[6] is dropped and a sysled output is appended after out5.
          for (int n = 0; n < 5; n++) ((HwIn) io[n]).mode = HwInOut.MODE.Input;
          utype = UT.VaR6;
          io[5] = ((HwOut) io[5]).toIn();
          io.RemoveAt(6);
          o6.Name = "buzz";
          io.Add(
            new HwOut2 {name = "sysled"});
        }

        ignoreRenaming = false;
      }

      ex.minFix = ARR.b(s);

      ex.minSat = ARR.b(s);

      ex.maxDop = ARR.w(s);

      ex.maxAcc = ARR.w(s);

      _out55names = ARR.w(s);
      // Reset here because its stored value comes only in a late section that a short block may
      // never reach.
      _ucmdoff = 0;

      f1 = (F1) ARR.w(s);

      ARR.b(s);


      opts.ras = (RAS) ARR.b(s);

      logLimit = ARR.i(s);
      logModulo = ARR.i(s);

      adcInt = ARR.w(s);
      pwr1lo = ARR.w(s);
      pwr1ok = ARR.w(s);
      pwr2lo = ARR.w(s);
      pwr2ok = ARR.w(s);

      sysact.Read(s);

      if (s.Position >= s.Length) return;

      ex.volumeIn = ARR.b(s);

      ex.volumeOut = ARR.b(s);

      outs = ARR.b(s);
      ARR.b(s);

      ARR.w(s);

      G = ARR.u(s);
      M = ARR.u(s);
      // Bit 31 is cleared before the cast, so 0x80000005 is stored as 5.
      S = (SF) (ARR.u(s) & 0x7FFFFFFFu);
      F = (F2) ARR.u(s);

      sysact.badPing.Read(s);
      sysact.pingOk.Read(s);

      sysact.oper.Read(s);
      sysact.bts.Read(s);

      upsw = ARR.str(s, 15);
      ARR.b(s);

      ex.crdPfx = ARR.str(s, 31);
      ARR.b(s);

      // Six bytes are skipped without being stored.
      ARR.skip(s, 6);

      sysact.beOnRoad.Read(s);

      m3mode = ARR.b(s);
      m3cval = ARR.b(s);
      m3ctime = ARR.b(s);
      m3gval = ARR.b(s);

      ringTmo = ARR.w(s);

      sysact.ring.Read(s);

      m3xc = ARR.sb(s);
      m3yc = ARR.sb(s);
      m3zc = ARR.sb(s);
      m3gc = ARR.sb(s);

      canbus = ARR.b(s);
      canmde = ARR.b(s);
      canflg = (CF) ARR.w(s);

      sysact.gsmGood.Read(s);
      sysact.gsmBad.Read(s);
      sysact.gprsAtt.Read(s);
      sysact.gprsDet.Read(s);

      gprsLimit = ARR.u(s);
      glRdAmount = ARR.u(s);
      glRdTime10s = ARR.w(s);
      sysact.gprsLim.Read(s);
      glHomeCtx = ARR.w(s);
      glVipCtx = ARR.w(s);
      glRoamCtx = ARR.w(s);
      glWarnMark = ARR.b(s);
      glGoodMark = ARR.b(s);
      glResetMin = ARR.w(s);
      sysact.gprsWarn.Read(s);
      sysact.gprsGood.Read(s);
      sysact.gprsNoLim.Read(s);
      glResetDec = ARR.u(s);

      // Each test of this kind ends the read cleanly when the block holds no further section; the
      // pattern repeats down to the last section.
      if (s.Position >= s.Length) return;

      iqOpBadVal = ARR.b(s);
      iqOpSysInc = ARR.b(s);
      iqOpMinRun = ARR.w(s);
      iqOpIncTmo = ARR.w(s);
      iqOpDearm = ARR.w(s);
      iqOpClean = ARR.w(s);
      sysact.badOper.Read(s);
      sysact.voiceCon.Read(s);
      sysact.voiceDis.Read(s);

      if (s.Position >= s.Length) return;

      ARR.w(s);
      sysact.nrfBeat.Read(s);
      sysact.nrfReset.Read(s);
      sysact.nrfAdded.Read(s);

      batOk = ARR.w(s);
      batChrg = ARR.w(s);
      batOn = ARR.w(s);
      batOff = ARR.w(s);
      wiegand = ARR.b(s);
      llsGra = ARR.b(s);
      llsMax = ARR.w(s);
      deBrakeTime = ARR.b(s);
      deBrakeSpd = ARR.b(s);
      deIdleTime = ARR.b(s);
      deHighRpm = ARR.b(s);
      deRpmTime = ARR.b(s);
      deRpmDelay = ARR.b(s);
      deClutchTm = ARR.b(s);
      deMinAccel = ARR.b(s);
      deAccelRpm = ARR.b(s);
      deAccelTime = ARR.b(s);
      deAccelDelay = ARR.b(s);
      deHiSpeed = ARR.b(s);
      deSpeedTime = ARR.b(s);
      deSpeedDelay = ARR.b(s);
      geDelay = ARR.b(s);
      geFallTime = ARR.b(s);
      geMinSpeed = ARR.b(s);
      geBrake1 = ARR.sb(s);
      geBrake2 = ARR.sb(s);
      geBrake3 = ARR.sb(s);
      geAccel1 = ARR.sb(s);
      geAccel2 = ARR.sb(s);
      geAccel3 = ARR.sb(s);
      geLeft1 = ARR.sb(s);
      geLeft2 = ARR.sb(s);
      geLeft3 = ARR.sb(s);
      geRight1 = ARR.sb(s);
      geRight2 = ARR.sb(s);
      geRight3 = ARR.sb(s);
      geProtMag = ARR.b(s);
      geProtTm = ARR.b(s);
      geFlags = ARR.b(s);

      if (s.Position >= s.Length) return;

      sysact.deBrake.Read(s);
      sysact.deIdle.Read(s);
      sysact.deHighRpm.Read(s);
      sysact.deClutch.Read(s);
      sysact.deAccel.Read(s);
      sysact.deSpeed.Read(s);

      sysact.geBrake1.Read(s);
      sysact.geBrake2.Read(s);
      sysact.geBrake3.Read(s);
      sysact.geAccel1.Read(s);
      sysact.geAccel2.Read(s);
      sysact.geAccel3.Read(s);
      sysact.geLeft1.Read(s);
      sysact.geLeft2.Read(s);
      sysact.geLeft3.Read(s);
      sysact.geRight1.Read(s);
      sysact.geRight2.Read(s);
      sysact.geRight3.Read(s);

      sysact.geZProt.Read(s);

      sysact.obdCode.Read(s);

      if (s.Position >= s.Length) return;

      sysact.batChOff.Read(s);
      sysact.batChrg.Read(s);
      sysact.batOn.Read(s);
      sysact.batOff.Read(s);
      sysact.batCon.Read(s);
      sysact.batDis.Read(s);

      if (s.Position >= s.Length) return;

      crIp = ARR.u(s);
      crPort = ARR.w(s);
      crPktSize = ARR.w(s);
      crBadSize = ARR.w(s);
      crBadAfter = ARR.b(s);
      ARR.b(s);
      crHomeConfig.Read(s);
      crVipConfig.Read(s);
      crRoamConfig.Read(s);

      sysact.crSent.Read(s);
      sysact.crConf.Read(s);

      if (s.Position >= s.Length) return;

      tco1mask = ARR.u(s);
      srcF004 = ARR.w(s);
      srcFEC1 = ARR.w(s);
      srcFEFC = ARR.w(s);
      srcFEE9 = ARR.w(s);
      srcFEF1 = ARR.w(s);
      srcF001 = ARR.w(s);
      srcF003 = ARR.w(s);
      srcFEF2 = ARR.w(s);
      srcFEE5 = ARR.w(s);
      srcFE70 = ARR.w(s);
      srcFEEE = ARR.w(s);
      srcF005 = ARR.w(s);
      srcFE6C = ARR.w(s);
      srcF000 = ARR.w(s);

      erc1lo = ARR.u(s);
      erc1hi = ARR.u(s);

      if (s.Position >= s.Length) return;

      sysact.wizfi.Read(s);


      deStartSpeed = ARR.b(s);
      deStopSpeed = ARR.b(s);
      deStartTime = ARR.b(s);
      deStopTime = ARR.b(s);
      sysact.deStart.Read(s);
      sysact.deStop.Read(s);

      if (s.Position >= s.Length) return;

      deNrStSpeed = ARR.b(s);
      deNrSpSpeed = ARR.b(s);
      deNrStTime = ARR.b(s);
      deNrSpTime = ARR.b(s);
      sysact.deNrStart.Read(s);
      sysact.deNrStop.Read(s);

      if (s.Position >= s.Length) return;

      deHiRpmPedal = ARR.b(s);
      ARR.b(s);
      // The byte is reinterpreted as signed, so 0xF6 gives -10.
      geZHi = (sbyte) ARR.b(s);
      geZLo = (sbyte) ARR.b(s);
      sysact.geZBump.Read(s);
      highG = ARR.b(s);
      lowG = ARR.b(s);
      highG2 = ARR.b(s);
      lowG2 = ARR.b(s);
      sysact.highG.Read(s);
      sysact.highG2.Read(s);

      if (s.Position >= s.Length) return;

      srcFEF5 = ARR.w(s);
      // Only blocks reaching this section replace the zero set earlier.
      _ucmdoff = ARR.w(s);
      bcrIp = ARR.u(s);
      bcrPort = ARR.w(s);
      bcrAfter = ARR.b(s);

      sdNoSpeed = ARR.b(s);
      sdHiSpeed = ARR.b(s);
      sdLoSpeed = ARR.b(s);
      sdHiDecc1 = ARR.b(s);
      sdHiDecc2 = ARR.b(s);
      sdHiAcc1 = ARR.b(s);
      sdHiAcc2 = ARR.b(s);
      sdMiDecc1 = ARR.b(s);
      sdMiDecc2 = ARR.b(s);
      sdMiAcc1 = ARR.b(s);
      sdMiAcc2 = ARR.b(s);
      sdLoDecc1 = ARR.b(s);
      sdLoDecc2 = ARR.b(s);
      sdLoAcc1 = ARR.b(s);
      sdLoAcc2 = ARR.b(s);
      sysact.sdDecc1.Read(s);
      sysact.sdDecc2.Read(s);
      sysact.sdAcc1.Read(s);
      sysact.sdAcc2.Read(s);

      if (s.Position >= s.Length) return;

      timeOff = ARR.sb(s);
      timeDst = (TimeDst) ARR.b(s);
      // These two prefixes are read without a following skip byte, unlike the earlier strings.
      interPfx = ARR.str(s, 8);
      localPfx = ARR.str(s, 7);
      nroamNum = ARR.b(s);
      sysact.natRoam.Read(s);
      sysact.noNatRoam.Read(s);
      // The nat config is read here, several sections after the home, vip and roam configs.
      crNatConfig.Read(s);

      if (s.Position >= s.Length) return;

      srcFE43 = ARR.w(s);
      srcFE44 = ARR.w(s);
      srcFE45 = ARR.w(s);
      srcFFE0 = ARR.w(s);
      srcFFE2 = ARR.w(s);

      if (s.Position >= s.Length) return;

      sysact.smsSending.Read(s);
      sysact.smsSent.Read(s);
      sysact.smsError.Read(s);


      if (s.Position >= s.Length)
        return;
      // The last section starts with a word kept in LoadedMinVer, then a unit-type byte and one
      // skipped byte.
      LoadedMinVer = ARR.w(s);
      UT t = (UT) ARR.b(s);
      ARR.b(s);

      // The stored type is consulted only while utype still passes IsStd, so a type set by the
      // layout conversion is kept whenever it does not.
      if (utype.IsStd())
      {
        // A stored type that passes IsStd or is not a defined UT value falls back to VaR4;
        // otherwise it is adopted and InOuts is adjusted from VaR4 to it.
        if (t.IsStd() || !Enum.IsDefined(typeof(UT), t))
          utype = UT.VaR4;
        else
        {
          utype = t;
          InOuts.xutype(utype, UT.VaR4);
        }
      }

      bswake = ARR.b(s);
      bsoff = ARR.sb(s);
      sysact.gotCredit.Read(s);
      sysact.usbPwr.Read(s);
      sysact.usbOff.Read(s);
      sysact.usbOpen.Read(s);
      sysact.usbClose.Read(s);
      ex.dlsm = (DallasMode) ARR.b(s);
      bsmSnap = ARR.b(s);
      sysact.motWake.Read(s);
      sysact.nrfFirst.Read(s);
      sysact.nrfSecond.Read(s);
      sysact.nrfLost.Read(s);
      bsRandom = ARR.w(s);
      // The first and maximal limits of the four CrConfig values come in home, vip, roam, nat
      // order, apart from the main bodies read earlier.
      crHomeConfig.first = ARR.u(s);
      crVipConfig.first = ARR.u(s);
      crRoamConfig.first = ARR.u(s);
      crNatConfig.first = ARR.u(s);
      crHomeConfig.maximal = ARR.u(s);
      crVipConfig.maximal = ARR.u(s);
      crRoamConfig.maximal = ARR.u(s);
      crNatConfig.maximal = ARR.u(s);
      sysact.canBusOn.Read(s);
      sysact.canBusOff.Read(s);
      sysact.canBusWarn.Read(s);
      canforce = ARR.b(s);
      udpRoamFlg = (RoamFlag) ARR.b(s);
      me700lo = ARR.u(s);
      me700hi = ARR.u(s);
      me760lo = ARR.u(s);
      me760hi = ARR.u(s);
      me727lo = ARR.u(s);
      me727hi = ARR.u(s);
      sysact.drvIdChg.Read(s);
      sysact.drvId1Chg.Read(s);
      sysact.drvId2Chg.Read(s);
      sysact.writeReset.Read(s);
    }
  }
}
