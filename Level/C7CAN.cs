/*
 * Exposes a device configuration held in the shared `root` structure as editable, XML-serializable
 * properties with bilingual labels. Each getter turns a raw byte, signed byte or flag bit into
 * user units (rpm, km/h, seconds, g) by a fixed factor. Each setter converts back and either
 * stores through Set or assigns the fields directly and raises OnPropertyChanged itself. Threshold
 * groups travel as whitespace-separated strings that are split, parsed per token and scaled, and
 * the four G-force detectors share SetHighG for validation and defaults. Choosing a 3D sensor
 * calibration mode can overwrite the dependent sensor settings.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;
using Solvario;
using static Solvario.Notifying;
using Disp = Solvario.DisplayAttribute;
using Def = Solvario.DefaultAttribute;

namespace Level
{
partial class C7
  {
  public partial class CanParams : Params
    {
    #region (3D) Acceleration, brake, time
    /// <summary>
    /// Stored in units of 50 rpm, so one byte covers 0 to 12750 rpm. The setter adds 25 before the
    /// integer division to round to the nearest step: 1424 gives 1449/50 = 28 (1400 rpm) and 1425
    /// gives 1450/50 = 29 (1450 rpm).
    /// </summary>
    [Disp("...and revolutions under [rpm]", "...a otáčky pod [rpm]")]
    [XmlA("accelRpm"), Def((UInt16)1400), Grid(Odd=false)]
    public UInt16 AccelRpm     { get { return (UInt16)(root.deAccelRpm * 50); } set { Set<byte>("AccelRpm", ref root.deAccelRpm, (byte)((value + 25) / 50)); } }

    /// <summary>
    /// Stored in tenths of a second. The getter multiplies by 0.1 and the setter passes factor 10
    /// to FireMath.b, so the default 0.5 s is stored as 5 and a byte reaches 25.5 s.
    /// </summary>
    [Disp("...and time above [s]", "...po dobu nejméně [s]")]
    [XmlA("accelTime"), Def(0.5f)]
    [Grid(Odd=false)]
    public Single AccelTime     { get { return root.deAccelTime * 0.1f; } set { Set<byte>("AccelTime", ref root.deAccelTime, FireMath.b(value, 10)); } }

    /// <summary>
    /// Same tenth-of-second encoding as AccelTime, so the default of 5.0 s is stored as 50.
    /// </summary>
    [Disp("...restart after [s]", "...znovu kontrolovat za [s]")]
    [XmlA("accelDelay"), Def(5.0f)]
    [Grid(Odd=false)]
    public Single AccelDelay { get { return root.deAccelDelay * 0.1f; } set { Set<byte>("AccelDelay", ref root.deAccelDelay, FireMath.b(value, 10)); } }

    /// <summary>
    /// Kept as a raw km/h byte with no scaling, so the value written is the value read back.
    /// </summary>
    [Disp("High speed above [km/h]", "Vysoká rychlost nad [km/h]")]
    [XmlA("hiSpeed"), Def((byte)85)]
    [Help("RDE 5: With CAN BUS enabled also requieres pressed accelerator pedal. Disable by zero or 255.",
    "RDE 5: Při zapnutém CAN BUS též vyžaduje sešlápnutý plynový pedál. Vypnete nulou nebo 255.")]
    public byte HiSpeed     { get { return root.deHiSpeed; } set { Set<byte>("HiSpeed", ref root.deHiSpeed, value); } }

    /// <summary>
    /// Tenth-of-second byte, the same encoding as AccelTime but in the speed-event field.
    /// </summary>
    [Disp("...and time above [s]", "...po dobu nejméně [s]")]
    [XmlA("speedTime"), Def(0.5f)]
    [Grid(Odd=false)]
    public Single SpeedTime   { get { return root.deSpeedTime * 0.1f; } set { Set<byte>("SpeedTime", ref root.deSpeedTime, FireMath.b(value, 10)); } }

    /// <summary>
    /// Tenth-of-second byte, so the default 5.0 s is stored as 50.
    /// </summary>
    [Disp("...restart after [s]", "...znovu kontrolovat za [s]")]
    [XmlA("speedDelay"), Def(5.0f)]
    [Grid(Odd=false)]
    public Single SpeedDelay { get { return root.deSpeedDelay * 0.1f; } set { Set<byte>("SpeedDelay",ref root.deSpeedDelay, FireMath.b(value, 10)); } }

    /// <summary>
    /// Raw byte in km/h. Per its help text, 255 switches the event off.
    /// </summary>
    [Disp("Start above [km/h]", "Rozjezd nad [km/h]")]
    [XmlA("startSpeed"), Def((byte)0)]
    [Help("RDE#102. Disable by value 255", "RDE#102. Vypnete hodnotou 255")]
    public byte StartSpeed { get { return root.deStartSpeed; } set { Set<byte>("StartSpeed", ref root.deStartSpeed, value); } }

    /// <summary>
    /// Raw km/h byte that pairs with StartSpeed, passed through unscaled.
    /// </summary>
    [Disp("...stop at [km/h]", "...zastavení [km/h]")]
    [XmlA("stopSpeed"), Def((byte)0)]
    [Grid(Odd=false)]
    public byte StopSpeed  { get { return root.deStopSpeed; } set { Set<byte>("StopSpeed",ref root.deStopSpeed, value); } }

    /// <summary>
    /// Unlike the other times in this region, this is a raw byte with no 0.1 factor, so each unit
    /// is a whole second as the label states.
    /// </summary>
    [Disp("...start time [s]", "...rozjezd nejméně [s]")]
    [XmlA("startTime"), Def((byte)0)]
    [Grid(Odd=false)]
    public byte StartTime { get { return root.deStartTime; } set { Set<byte>("StartTime", ref root.deStartTime, value); } }

    /// <summary>
    /// Whole-second raw byte, the same as StartTime.
    /// </summary>
    [Disp("...stop time [s]", "...zastavení nejméně [s]")]
    [XmlA("stopTime"), Def((byte)0)]
    [Grid(Odd=false)]
    public byte StopTime  { get { return root.deStopTime; } set { Set<byte>("StopTime", ref root.deStopTime, value); } }

    /// <summary>
    /// Raw km/h byte. Per its help text, 255 switches the neutral-ride event off.
    /// </summary>
    [Disp("Ride with neutral above [km/h]", "Jízda na neutrál nad [km/h]")]
    [XmlA("nrStSpeed"), Def((byte)0)]
    [Help("RDE#6: Disable by value 255", "RDE#6: Vypnete hodnotou 255")]
    public byte NrStartSpeed { get { return root.deNrStSpeed; } set { Set<byte>("NrStartSpeed", ref root.deNrStSpeed, value); } }

    /// <summary>
    /// Raw km/h byte paired with NrStartSpeed.
    /// </summary>
    [Disp("...stop at [km/h]", "...ukončit při [km/h]")]
    [XmlA("nrSpSpeed"), Def((byte)0)]
    [Grid(Odd=false)]
    public byte NrStopSpeed { get { return root.deNrSpSpeed; } set { Set<byte>("NrStopSpeed", ref root.deNrSpSpeed, value); } }

    /// <summary>
    /// Whole-second raw byte, not tenths.
    /// </summary>
    [Disp("... start at least [s]", "...začátek nejméně [s]")]
    [XmlA("nrStTime"), Def((byte)0)]
    [Grid(Odd=false)]
    public byte NrStartTime { get { return root.deNrStTime; } set { Set<byte>("NrStartTime", ref root.deNrStTime, value); } }

    /// <summary>
    /// Whole-second raw byte, not tenths.
    /// </summary>
    [Disp("...stop at least [s]", "...konec nejméně [s]")]
    [XmlA("nrSpTime"), Def((byte)0)]
    [Grid(Odd=false)]
    public byte NrStopTime { get { return root.deNrSpTime; } set { Set<byte>("NrStopTime", ref root.deNrSpTime, value); } }
    #endregion

    #region 3D Params...
    /// <summary>
    /// Holds no data: it has no setter and the getter always returns an empty string, so only its
    /// attributes carry meaning to whatever reads them.
    /// </summary>
    [XmlNo, Disp(" "), Def(""), ReadOnly(true), Grid(Empty = true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public string _3DEVT { get { return ""; } }

    // Minimal speed to take 3D sensor in account.
    // 255 - disables following events (FW 5.14)
    [Disp("Minimal speed for 3D sensor [km/h]", "Minimální rychlost pro 3D senzor [km/h]")]
    [XmlA("minSpeed"), Def((byte)10), Grid(Odd=false, Ex=true)]
    [Help("Value 255 disables following events (FW 5.14)",
    "Hodnota 255 vypne následující události (FW 5.14)")]
    public byte     MinSpeed    { get { return root.geMinSpeed; } set { Set<byte>("MinSpeed",ref root.geMinSpeed, value); } }

    /// <summary>
    /// Tenth-of-second byte, so the default 0.5 s is stored as 5.
    /// </summary>
    [Disp("3D sensor record delay [s]", "Zpozdit záznam 3D sensoru [s]")]
    [XmlA("delay3D"), Def(0.5f)]
    [Help("Prevents records of different levels of same event type in short time.",
    "Zamezuje zápisům různých úrovní stejného typu záznamu těsně po sobě.")]
    public Single   Delay3D   { get { return root.geDelay * 0.1f; } set { Set<byte>("Delay3D",ref root.geDelay, FireMath.b(value,10)); } }

    /// <summary>
    /// Tenth-of-second byte, so the default of 3 s is stored as 30.
    /// </summary>
    [Disp("Restart after [s]", "Minimální doba pro restart [s]")]
    [XmlA("fall3D"), Def(3f), Grid(Odd = false)]
    public Single   Fall3D    { get { return root.geFallTime * 0.1f; } set { Set<byte>("Fall3D",ref root.geFallTime, FireMath.b(value,10)); } }

    /// <summary>
    /// Three signed bytes in 0.02 g units. The default "0.40 0.50 0.60" is stored as 20, 25 and 30
    /// and formatted back with two decimals.
    /// </summary>
    [Disp("Intervals for decceleration [g]", "Intervaly pro brždění [g]")]
    [XmlE("brake"), Def("0.40 0.50 0.60")]
    [Help("RDE 50-52 X+ (0.40 0.50 0.60)")]
    public String   Brake     { get { return Lang.lfmt("{0:F2} {1:F2} {2:F2}", root.geBrake1 * 0.02, root.geBrake2 * 0.02, root.geBrake3 * 0.02); }
                                // Missing tokens store zero: "0.40" alone sets the second and
                                // third levels to 0, and tokens after the third are ignored. This
                                // setter bypasses Set and raises the notification even when
                                // nothing changed.
                                set { var a = STR.SplitByWhite(value);
                                      root.geBrake1 = a.Length < 1 ? (sbyte)0 : FireMath.sb(Lang.pfloat(a[0]), 50);
                                      root.geBrake2 = a.Length < 2 ? (sbyte)0 : FireMath.sb(Lang.pfloat(a[1]), 50);
                                      root.geBrake3 = a.Length < 3 ? (sbyte)0 : FireMath.sb(Lang.pfloat(a[2]), 50); OnPropertyChanged("Brake"); } }

    /// <summary>
    /// Acceleration levels are stored negated, so users type positive g. With factor -50, 0.34 is
    /// stored as -17, and the getter's -0.02 turns it back into 0.34.
    /// </summary>
    [Disp("Intervals for acceleration [g]", "Intervaly pro zrychlení [g]")]
    [XmlE("accel"), Def("0.34 0.42 0.50"), Grid(Odd = false)]
    [Help("RDE 53-55 X- (0.34 0.42 0.50)")]
    public String   Accel     { get { return Lang.lfmt("{0:F2} {1:F2} {2:F2}", root.geAccel1 * -0.02, root.geAccel2 * -0.02, root.geAccel3 * -0.02); }
                                set { var a = STR.SplitByWhite(value);
                                      root.geAccel1 = a.Length < 1 ? (sbyte)0 : FireMath.sb(Lang.pfloat(a[0]), -50);
                                      root.geAccel2 = a.Length < 2 ? (sbyte)0 : FireMath.sb(Lang.pfloat(a[1]), -50);
                                      root.geAccel3 = a.Length < 3 ? (sbyte)0 : FireMath.sb(Lang.pfloat(a[2]), -50); OnPropertyChanged("Accel"); } }

    /// <summary>
    /// Positive-factor signed-byte encoding, the same as Brake.
    /// </summary>
    [Disp("Intervals for left-turns [g]", "Intervaly pro levotočivé zatáčky [g]")]
    [XmlE("left"), Def("0.60 0.74 0.90"), Grid(Odd = false)]
    [Help("RDE 56-58 Y+ (0.60 0.74 0.90)")]
    public String   Left      { get { return Lang.lfmt("{0:F2} {1:F2} {2:F2}", root.geLeft1 * 0.02, root.geLeft2 * 0.02, root.geLeft3 * 0.02); }
                                set { var a = STR.SplitByWhite(value);
                                      root.geLeft1 = a.Length < 1 ? (sbyte)0 : FireMath.sb(Lang.pfloat(a[0]), 50);
                                      root.geLeft2 = a.Length < 2 ? (sbyte)0 : FireMath.sb(Lang.pfloat(a[1]), 50);
                                      root.geLeft3 = a.Length < 3 ? (sbyte)0 : FireMath.sb(Lang.pfloat(a[2]), 50); OnPropertyChanged("Left"); } }

    /// <summary>
    /// Negated encoding like Accel: 0.60 is stored as -30 and displayed as 0.60.
    /// </summary>
    [Disp("Intervals for right-turns [g]", "Intervaly pro pravotočivé zatáčky [g]")]
    [XmlE("right"), Def("0.60 0.74 0.90"), Grid(Odd = false)]
    [Help("RDE 59-61 Y- (0.60 0.74 0.90)")]
    public String   Right     { get { return Lang.lfmt("{0:F2} {1:F2} {2:F2}", root.geRight1 * -0.02, root.geRight2 * -0.02, root.geRight3 * -0.02); }
                                set { var a = STR.SplitByWhite(value);
                                      root.geRight1 = a.Length < 1 ? (sbyte)0 : FireMath.sb(Lang.pfloat(a[0]), -50);
                                      root.geRight2 = a.Length < 2 ? (sbyte)0 : FireMath.sb(Lang.pfloat(a[1]), -50);
                                      root.geRight3 = a.Length < 3 ? (sbyte)0 : FireMath.sb(Lang.pfloat(a[2]), -50); OnPropertyChanged("Right"); } }

    /// <summary>
    /// These levels live in `root.ext` as unsigned bytes through FireMath.b, so they cannot hold
    /// negative values, unlike the signed directional levels above.
    /// </summary>
    [Disp("Intervals for horizontal force [g]", "Intervaly pro horizontální sílu [g]")]
    [XmlE("horiz"), Def("0.00 0.00 0.00")]
    [Help("RDE 77-79 XY")]
    public String   Horiz     { get { return Lang.lfmt("{0:F2} {1:F2} {2:F2}", root.ext.geHoriz1 * 0.02, root.ext.geHoriz2 * 0.02, root.ext.geHoriz3 * 0.02); }
                                set { var a = STR.SplitByWhite(value);
                                      root.ext.geHoriz1 = a.Length < 1 ? (byte)0 : FireMath.b(Lang.pfloat(a[0]), 50);
                                      root.ext.geHoriz2 = a.Length < 2 ? (byte)0 : FireMath.b(Lang.pfloat(a[1]), 50);
                                      root.ext.geHoriz3 = a.Length < 3 ? (byte)0 : FireMath.b(Lang.pfloat(a[2]), 50); OnPropertyChanged("Horiz"); } }

    /// <summary>
    /// The displayed values are offsets from 1 g. High shows geZHi*0.02+1 and low shows
    /// geZLo*-0.02-1, so stored -20 and -80 both display as 0.60.
    /// </summary>
    [Disp("Roadway bump [Z:hi/lo:g]", "Nerovnost vozovky [Z:hi/lo:g]")]
    [XmlE("bump"), Def("0.60 0.60"), Grid(Odd = false)]
    [Help("RDE 62 Z (0.60 0.60 ~ -0.40 -1.60)")]
    public String   Bump      { get { return Lang.lfmt("{0:F2} {1:F2}", (double)root.geZHi * 0.02 + 1, (double)root.geZLo * -0.02 - 1); }
                                set { var a = STR.SplitByWhite(value);
                                      // With one token the low value copies the high, and with
                                      // none both start at 0.
                                      Single h = a.Length < 1 ? 0f : Lang.pfloat(a[0]), l = a.Length < 2 ? h : Lang.pfloat(a[1]);
                                      // When both values are negative they are taken as raw g and
                                      // stored directly: "-0.40 -1.60" gives -20 and -80.
                                      // Otherwise the magnitude form applies: "0.60 0.60" gives
                                      // 0.60*50-50 = -20 and 0.60*-50-50 = -80. Both forms end
                                      // with the same stored pair.
                                      if (h < 0 && l < 0) { root.geZHi = FireMath.sb(h, 50); root.geZLo = FireMath.sb(l, 50); }
                                      else { root.geZHi = FireMath.sb(h * 50 - 50); root.geZLo = FireMath.sb(l * -50 - 50); }
                                      // Enforces geZHi >= geZLo whatever order the user typed. For
                                      // example, "-1.60 -0.40" first stores -80 and -20, then the
                                      // two are swapped to -20 and -80.
                                      if (root.geZHi < root.geZLo) { var t = root.geZHi; root.geZHi = root.geZLo; root.geZLo = t; }
                                      OnPropertyChanged("Bump"); } }

    /// <summary>
    /// Stored in 0.02 g units, so the default 0.34 is stored as 17. Per its help text, zero turns
    /// the protection off.
    /// </summary>
    [Disp("Z-frontier for protection [g]", "Z-hranice ochrany [g]")]
    [XmlA("zprot"), Def(0.34f)]
    [Help("This will temporarily disable XY-events when Z is out of bounds. Zero disables protection (FW 5.14).",
    "Toto dočasně vypne události os X a Y, pokud Z překročí stanovené meze. Nula vypne ochranu (FW 5.14).")]
    public Single   ZProt   { get { return root.geProtMag * 0.02f; } set { Set<byte>("ZProt", ref root.geProtMag, FireMath.b(value, 50)); } }

    /// <summary>
    /// Tenth-of-second byte, so the default 1 s is stored as 10.
    /// </summary>
    [Disp("Protection time [s]", "Chránit po dobu [s]")]
    [XmlA("zprott"), Def(1f), Grid(Odd = false)]
    public Single ZProtTm   { get { return root.geProtTm * 0.1f; } set { Set<byte>("ZprotTm", ref root.geProtTm, FireMath.b(value,10)); } }

    /// <summary>
    /// A single bit of geFlags. The setter ORs the GE.ZProtRec mask in or masks it out, leaving the
    /// other flag bits untouched.
    /// </summary>
    [Disp("Record protection event", "Zapsat dobu ochrany")]
    [XmlA("zprotrec"), Def(false), Grid(Odd = false)]
    [Help("RDE 49")]
    public Boolean  ZProtRec    { get { return (root.geFlags & GE.ZProtRec) != 0; } set { Set<byte>("ZProtRec", ref root.geFlags, (byte)(value ? root.geFlags | GE.ZProtRec : root.geFlags & ~GE.ZProtRec)); } }

    /// <summary>
    /// The stored bit has inverted sense: the events are on while XO.NoXYRde is clear. Setting true
    /// clears the bit and setting false sets it, with the enum round-tripped through uint for the
    /// bit operations.
    /// </summary>
    [Disp("X and Y axis events", "Události os X a Y")]
    [XmlA("enaXYrde"), Sms("xyEvts"), Def(true), Help("RDE 50-61 X/Y")]
    public Boolean  EnaXYrde   { get { return (root.ext.opts & XO.NoXYRde) == 0; }
                                 set { Set<XO>("EnaXYrde",ref root.ext.opts, (XO)(value ? (uint)root.ext.opts &~ (uint)XO.NoXYRde : (uint)root.ext.opts | (uint)XO.NoXYRde)); } }

    /// <summary>
    /// Inverted flag like EnaXYrde, using the XO.NoHorizRde bit.
    /// </summary>
    [Disp("Horizontal events", "Horizontální události")]
    [XmlA("enaHorizRde"), Sms("horizEvts"), Def(true), Grid(Odd=false), Help("RDE 77-79 XY")]
    public Boolean  EnaHorizRde { get { return (root.ext.opts & XO.NoHorizRde) == 0; }
                                 set { Set<XO>("EnaHorizRde",ref root.ext.opts, (XO)(value ? (uint)root.ext.opts &~ (uint)XO.NoHorizRde : (uint)root.ext.opts | (uint)XO.NoHorizRde)); } }

    /// <summary>
    /// Another data-less read-only entry that always returns an empty string and exists only for
    /// its attributes.
    /// </summary>
    [XmlNo, Disp(" "), Def(""), ReadOnly(true), Grid(Empty = true, Advanced = true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public string _3DMORE { get { return ""; } }

    /// <summary>
    /// Shared parser for the HighG properties. It writes the high and low thresholds and the
    /// timeout through the refs, then notifies under `name`. `dbl` switches the scale from 50 to 25
    /// units per g, matching the getters' 0.04 factor and doubling the reachable range.
    /// </summary>
    void SetHighG(String value, String name, ref byte hi, ref byte lo, ref UInt16 tmo, bool dbl = false)
    {
    var pp = STR.SplitByWhite(value);
    // Anything other than one to three tokens is rejected, including an empty string. In that case
    // nothing is written.
    if (pp.Length > 3 || pp.Length == 0) throw new ArgumentException("One to three numbers expected");
    var gg = (byte)(dbl ? 25 : 50);
    var nh = FireMath.b(Lang.pfloat(pp[0]), gg);
    // A nonzero level under 1 g is read as relative to gravity and gets 1 g added: 0.5 with scale
    // 50 gives 25, which becomes 75 and displays as 1.50. Zero stays zero and disables the
    // detector.
    if (nh < gg && nh != 0) nh += gg;
    // When no low value is given, it defaults to the larger of 1.2 g and halfway between 1 g and
    // the high level. A high of 3 g (150) gives max(60, 50+50) = 100, which is 2.00 g. A high of 0
    // gives max(60, 25) = 60, which is 1.20 g.
    var nl = pp.Length > 1 ? FireMath.b(Lang.pfloat(pp[1]), gg) : (byte)Math.Max(gg + gg / 5, gg + (nh - gg) / 2);
    if (nl < gg && nl != 0) nl += gg;
    // The low restart level is clamped to the high level unless the high level is zero.
    if (nl > nh && nh != 0) nl = nh;
    hi = nh; lo = nl;
    // The third token is in seconds and is stored in tenths through FireMath.w. If it is absent,
    // the timeout becomes 0.
    tmo = pp.Length > 2 ? FireMath.w(Lang.pfloat(pp[2]), 10) : (UInt16)0;
    OnPropertyChanged(name);
    }

    /// <summary>
    /// Displays the root-level pair at 0.02 g per unit and the timeout at 0.1 s per unit, using the
    /// single-scale encoding.
    /// </summary>
    [Disp("Unfiltered G-force [hi/lo:g tmo-s; max 5g]", "Nefiltrované přetížení [hi/lo:g tmo-s; max 5g]")]
    [XmlE("highG"), Def("0.00 0.00 0.0")]
    [Help("Good for crash detection, value includes gravity, zero disables the detection. Second value should be lower and is used to restart the detector. Main processor must be running for this detection to work.",
    "Vhodné pro detekci nárazu, hodnota včetně gravitace, nula vypne detekci. Druhá hodnota by měla být nižší a používá se k restartování detekce. Hlavní procesor musí běžet aby tato detekce fungovala.")]
    public String   HighG     { get { return Lang.lfmt("{0:F2} {1:F2} {2:F1}", root.highG * 0.02, root.lowG * 0.02, root.ext.hiGTmo1 * 0.1); }
                                set { SetHighG(value, "HighG", ref root.highG, ref root.lowG, ref root.ext.hiGTmo1); } }

    /// <summary>
    /// The second single-scale detector, with its pair on root and its timeout in `root.ext`.
    /// </summary>
    [XmlE("highG2"), Def("0.00 0.00 0.0"), Grid(Odd = false)]
    [Disp("Unfiltered G-force #2 [hi/lo:g tmo-s; max 5g]", "Nefiltrované přetížení #2 [hi/lo:g tmo-s; max 5g]")]
    [Help("Good for crash detection, value includes gravity, zero disables the detection. Second value should be lower and is used to restart the detector. Main processor must be running for this detection to work.",
    "Vhodné pro detekci nárazu, hodnota včetně gravitace, nula vypne detekci. Druhá hodnota by měla být nižší a používá se k restartování detekce. Hlavní procesor musí běžet aby tato detekce fungovala.")]
    public String   HighG2    { get { return Lang.lfmt("{0:F2} {1:F2} {2:F1}", root.highG2 * 0.02, root.lowG2 * 0.02, root.ext.hiGTmo2 * 0.1); }
                                set { SetHighG(value, "HighG2", ref root.highG2, ref root.lowG2, ref root.ext.hiGTmo2); } }

    /// <summary>
    /// Passes dbl = true, so all three fields use 0.04 g units, matching the getter.
    /// </summary>
    [Disp("Unfiltered G-force #3 [hi/lo:g tmo-s; max 10g]", "Nefiltrované přetížení #3 [hi/lo:g tmo-s; max 10g]")]
    [XmlE("highG3"), Def("0.00 0.00 0.0")]
    [Help("Good for crash detection, value includes gravity, zero disables the detection. Second value should be lower and is used to restart the detector. Main processor must be running for this detection to work.",
    "Vhodné pro detekci nárazu, hodnota včetně gravitace, nula vypne detekci. Druhá hodnota by měla být nižší a používá se k restartování detekce. Hlavní procesor musí běžet aby tato detekce fungovala.")]
    public String   HighG3    { get { return Lang.lfmt("{0:F2} {1:F2} {2:F1}", root.ext.highG3 * 0.04, root.ext.lowG3 * 0.04, root.ext.hiGTmo3 * 0.1); }
                                set { SetHighG(value, "HighG3", ref root.ext.highG3, ref root.ext.lowG3, ref root.ext.hiGTmo3, true); } }

    /// <summary>
    /// The double-scale encoding, the same as HighG3.
    /// </summary>
    [XmlE("highG4"), Def("0.00 0.00 0.0"), Grid(Odd = false)]
    [Disp("Unfiltered G-force #4 [hi/lo:g tmo-s; max 10g]", "Nefiltrované přetížení #4 [hi/lo:g tmo-s; max 10g]")]
    [Help("Good for crash detection, value includes gravity, zero disables the detection. Second value should be lower and is used to restart the detector. Main processor must be running for this detection to work.",
    "Vhodné pro detekci nárazu, hodnota včetně gravitace, nula vypne detekci. Druhá hodnota by měla být nižší a používá se k restartování detekce. Hlavní procesor musí běžet aby tato detekce fungovala.")]
    public String   HighG4    { get { return Lang.lfmt("{0:F2} {1:F2} {2:F1}", root.ext.highG4 * 0.04, root.ext.lowG4 * 0.04, root.ext.hiGTmo4 * 0.1); }
                                set { SetHighG(value, "HighG4", ref root.ext.highG4, ref root.ext.lowG4, ref root.ext.hiGTmo4, true); } }

    /// <summary>
    /// Stored in 1/16 g units: the setter uses factor 16 and the getter 0.0625, so 0.5 g is stored
    /// as 8.
    /// </summary>
    [XmlA("hitWakeThs"), Def(0f)]
    [Disp("Wakeup by hit/tilt [g]", "Probuzení nárazem/náklonem [g]")]
    [Help("Uses only two axes (no gravity), those that are atmost 0.05g from zero. Won't work if different number of axes meet the criteria when going to backup mode. This detection works only when main processor is shut down.",
    "Používá právě dvě osy (bez gravitace), ty které jsou nanejvýše 0.05g od nuly. Nebude fungovat pokud tuto podmínku, při přechodu do záložního režimu, splňuje jiný počet os. Tato detekce je zapnuta pouze když neběží hlavní procesor.")]
    public Single   HitWakeThs { get { return root.ext.hitWakeThs * 0.0625f; } set {
        // Returns early when the converted byte is unchanged, so the notification only fires on a
        // real change.
        Byte n = FireMath.b(value, 16, 0, 8); if (root.ext.hitWakeThs == n) return; root.ext.hitWakeThs = n; OnPropertyChanged("HitWakeThs");
    } }

    /// <summary>
    /// Stored in 0.02 s units. Factor 50 with the 5.1 passed to FireMath.b corresponds to 255, the
    /// byte maximum, and 0.1 s is stored as 5.
    /// </summary>
    [XmlA("hitWakeTmo"), Def(0f), Grid(Odd = false)]
    [Disp("Hit/tilt wakeup debounce time [s]", "Časový filtr buzení nárazem/náklonem [s]")]
    [Help("Low value (zero) makes it sensitive to hit, higher value is more suitable for tilt detection. This detection works only when main processor is shut down.",
    "Nízká hodnota (nula) je vhodná pro detekci nárazu, vysoká pro detekci náklonu. Tato detekce je zapnuta pouze když neběží hlavní procesor.")]
    public Single   HitWakeTmo { get { return root.ext.hitWakeCnt * 0.02f; } set {
        // Compares after conversion, so two inputs that round to the same count do not notify.
        Byte n = FireMath.b(value, 50, 0, 5.1f); if (root.ext.hitWakeCnt == n) return; root.ext.hitWakeCnt = n; OnPropertyChanged("HitWakeCnt");
    } }

    /// <summary>
    /// Unlike the XY and horizontal event flags, this bit is set when the option is on.
    /// </summary>
    [XmlA("hitAsMotion"), Def(false), Grid(Odd=false)]
    [Disp("Hit/tilt wakeup as motion wakeup", "Probuzení nárazem/náklononem jako pohyb")]
    [Help("This option not only changes which action is executed after reset as third, it also allows immediate sleep if minimal sleep time was not reached.",
    "Tato volba nejen mění která akce se po vzbuzení spustí jako třetí, ale také umožňuje okamžitý spánek, pokud nebyla dodržena minimální doba spánku.")]
    public Boolean  HitAsMotion
	{ get { return (root.ext.opts & XO.HitAsMotion) != 0; } set { Set<XO>("HitAsMotion",ref root.ext.opts, (XO)(value ? (uint)root.ext.opts | (uint)XO.HitAsMotion : (uint)root.ext.opts &~ (uint)XO.HitAsMotion)); } }
	#endregion

    #region 3D Calibrace
    /// <summary>
    /// A third data-less read-only entry that always returns an empty string.
    /// </summary>
    [XmlNo, Disp(" "), Def(""), ReadOnly(true), Grid(Empty = true, Advanced = true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public string _3DCAL { get { return ""; } }

    /// <summary>
    /// The enum is stored as its byte value in `root.ext` and cast back on read.
    /// </summary>
    [Disp("3D Sensor Resolution", "Rozlišení 3D senzoru"), XmlA("accmPrec"), Def(AP.Default), Grid(Advanced = true)]
    public AP AccmPrec { get { return (AP)root.ext.accmPrec; } set { Set<byte>("AccmPrec", ref root.ext.accmPrec, (byte)value); } }

    /// <summary>
    /// Byte-backed enum, the same as AccmPrec.
    /// </summary>
    [Disp("3D Sensor Rate", "Frekvence 3D senzoru"), XmlA("accmRate"), Def(AR.Default), Grid(Advanced = true)]
    public AR AccmRate { get { return (AR)root.ext.accmRate; } set { Set<byte>("AccmRate", ref root.ext.accmRate, (byte)value); } }

	/// <summary>
	/// The presets run only when Set returns true; a false return exits before the switch. LIS3DH
	/// applies 5 and 50, MMA8452Q applies 2 and 0, and every other mode leaves M3CVal and M3CTime
	/// as they were. The presets go through the property setters rather than the raw fields.
	/// </summary>
	[Disp("3D Sensor Calibration", "Kalibrace 3D senzoru"), XmlA("m3mode"), Def(IntCfg7.M3M.Default), Grid(Advanced = true)]
    [Help("3D Sensor Overrides (when Custom selected).", "Přenastavení 3D sensoru (pokud je vybráno Vlastní).")]
    public IntCfg7.M3M M3Mode { get { return (IntCfg7.M3M)root.m3mode; } set { if (!Set<byte>("M3Mode", ref root.m3mode, (byte)value)) return; switch (value) {
    case IntCfg7.M3M.LIS3DH:  M3CVal = 5; M3CTime = 50; break;
    case IntCfg7.M3M.MMA8452Q:M3CVal = 2; M3CTime = 0; break; } } }

    /// <summary>
    /// Set also receives 0, 15 and true alongside the value. Both preset values written by M3Mode,
    /// 5 and 2, lie within 0 to 15.
    /// </summary>
    [Disp("3D: Click/Transient Threshold", "3D: Citlivost na otřes"), XmlA("m3cval"), Def((byte)5), Grid(Advanced = true)]
    [Help("Minimal acceleration (per axis) to recognise click. Lower value mean more sensitive.",
    "Minimální zrychlení (na osu) k identifikaci otřesu. Nižší hodnota znamená vyšší citlivost.")]
    public byte M3CVal      { get { return root.m3cval; } set { Set("M3CVal", ref root.m3cval, value, 0, 15, true); } }
	#endregion
    }
  }
}
