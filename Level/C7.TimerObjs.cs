/*
 * Defines three time-driven objects of the C7 configuration and part of a sun rise/set switch,
 * each exposing its settings as attributed properties for the property editor and for XML. Links
 * to sources, outputs, targets and programs are held in readonly reference fields created in the
 * constructor. The editable object property retargets the reference, and a hidden string property
 * carries its name for XML. ThermoSched, Filter and FlowMeter serialize to fixed-size binary
 * records: Read and Write must visit the fields in the same order, and Prepare advances the layout
 * offset by the record size. Property setters clamp or wrap values before handing them to Set.
 */
using System;
using System.ComponentModel;
using System.IO;
using Solvario;

namespace Level {
  public partial class C7 {
    /// <summary>
    /// Thermostat with a day and a night set point: drives the output while the source is below the
    /// set point of the current time (less the hysteresis) and releases it above it.
    /// Record: OID, name[9], source, output, day, night, hysteresis, day from, day to (26 bytes).
    /// </summary>
    [Display("Thermostat Schedule", "Termostat s rozvrhem", EnNew = "[New Thermostat]", CzNew = "[Nový termostat]")]
    [Props("Name,Source,Output,OutputGroup,Day,Night,Hysteresis,DayFrom,DayTo")]
    [XmlProps("Name,SourceName,OutputName,OutputGroup,Day,Night,Hysteresis,DayFrom,DayTo")]
    public class ThermoSched : TimeObj {
      protected readonly Monitor.AnalogRef src;
      protected readonly RefOutput output;
      /// <summary>
      /// Defaults match the Default attributes of Day, Night and Hysteresis (21, 18, 0.5), so a new
      /// object holds the values the editor treats as default.
      /// </summary>
      protected float day = 21, night = 18, hyst = 0.5f;
      /// <summary>
      /// Start and end hour of the day interval, kept in 0..23 by the DayFrom and DayTo setters.
      /// </summary>
      protected byte from = 6, to = 22;
      protected override string acronym => "tsched";
      /// <summary>
      /// Each reference is created with the name of the property that exposes it, so the fields
      /// stay readonly while Set and Name change what they point at.
      /// </summary>
      public ThermoSched() { src = new Monitor.AnalogRef(this, "Source"); output = new RefOutput(this, "Output", true); }

      [Display("Temperature Source", "Zdroj teploty"), XmlNo, Default(null)]
      public Analog Source { get => src; set => src.Set(value); }
      /// <summary>
      /// Hidden string twin of Source: XML stores the reference by name under "src", while Source
      /// itself is marked XmlNo.
      /// </summary>
      [XmlA("src"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string SourceName { get => src.Name; set => src.Name = value; }
      [Display("Output", "Výstup"), RefOutput.Direct(true), XmlNo, Default(null), Grid(Refresh = "OutputGroup")]
      public InOut Output { get => output; set => output.Set(value); }
      [XmlA("output"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string OutputName { get => output.Name; set => output.Name = value; }
      /// <summary>
      /// Reads and writes the group held by the same RefOutput as Output, which is why each of the
      /// two properties names the other for refresh; 255 is the default.
      /// </summary>
      [Display("Output To Group", "Výstup do skupiny"), XmlA("outgrp"), Default((byte)255), TypeConverter(typeof(GroupConverter)), Grid(Refresh = "Output", Odd = false), GroupOutputWarning]
      public byte OutputGroup { get => output.Group; set => output.Group = value; }
      [Display("Day Set Point", "Denní teplota"), XmlA("day"), Default(21f)]
      public float Day { get => day; set => Set("Day", ref day, value); }
      [Display("Night Set Point", "Noční teplota"), XmlA("night"), Default(18f), Grid(Odd = false)]
      public float Night { get => night; set => Set("Night", ref night, value); }
      /// <summary>
      /// Negative input is stored as 0, so the hysteresis band never inverts.
      /// </summary>
      [Display("Hysteresis", "Hystereze"), XmlA("hyst"), Default(0.5f)]
      public float Hysteresis { get => hyst; set => Set("Hysteresis", ref hyst, Math.Max(0, value)); }
      /// <summary>
      /// Wraps rather than clamps: 24 becomes 0 and 30 becomes 6.
      /// </summary>
      [Display("Day From [h]", "Den od [h]"), XmlA("from"), Default((byte)6)]
      public byte DayFrom { get => from; set => Set("DayFrom", ref from, (byte)(value % 24)); }
      [Display("Day To [h]", "Den do [h]"), XmlA("to"), Default((byte)22), Grid(Odd = false)]
      public byte DayTo { get => to; set => Set("DayTo", ref to, (byte)(value % 24)); }

      /// <summary>
      /// Detach runs while this.root still holds the old root, and Attach runs only after
      /// base.SetRoot has installed the new one; a null old or new root skips that side.
      /// </summary>
      protected override void SetRoot(C7 root) { if (this.root != null) output.Detach(); base.SetRoot(root); if (root != null) output.Attach(); }
      /// <summary>
      /// Field order must mirror Write after its head: name, source, output, day, night,
      /// hysteresis, from, to.
      /// </summary>
      public override void Read(Stream s) { ReadName(s); src.Read(s); output.Read(s); day = s.f(); night = s.f(); hyst = s.f(); from = s.b(); to = s.b(); }
      public override void Prepare(ref int off) { off += 26; }
      public override void Write(Stream s) { WriteHead(s, OID.TSCHED); src.Write(s); output.Write(s); s.f(day).f(night).f(hyst).b(from).b(to); }
      /// <summary>
      /// With the defaults this gives "21/18 ±0.5 6-22h".
      /// </summary>
      public override string ToString() => STR.Invariant("{0}/{1} ±{2} {3}-{4}h", day, night, hyst, from, to);
    }

    /// <summary>
    /// Periodic filter of an analog value into a free value: every period it takes the average,
    /// minimum or maximum of the last samples. Record: OID, name[9], period, source, target, samples, mode (16 bytes).
    /// </summary>
    [Display("Analog Filter", "Analogový filtr", EnNew = "[New Filter]", CzNew = "[Nový filtr]")]
    [Props("Name,Source,Target,Period,Samples,Mode")]
    [XmlProps("Name,SourceName,TargetName,Period,Samples,Mode")]
    public class Filter : TimeObj {
      [TypeConverter(typeof(FireEnum))]
      public enum MODE : byte {
        [Display("Average", "Průměr", "avg")] Average,
        [Display("Minimum", "Minimum", "min")] Min,
        [Display("Maximum", "Maximum", "max")] Max,
      }
      protected readonly Monitor.AnalogRef src;
      protected readonly Monitor.AnalogRef<SysAins.FreeValue> dst;
      /// <summary>
      /// Kept in tenths of a second, since the getter scales by 0.1: the default 10 reads as 1 s,
      /// matching Period's Default attribute.
      /// </summary>
      protected ushort period = 10;
      protected byte samples = 10;
      protected MODE mode;
      protected override string acronym => "filter";
      public Filter() { src = new Monitor.AnalogRef(this, "Source"); dst = new Monitor.AnalogRef<SysAins.FreeValue>(this, "Target"); }

      [Display("Source", "Zdroj"), XmlNo, Default(null)]
      public Analog Source { get => src; set => src.Set(value); }
      [XmlA("src"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string SourceName { get => src.Name; set => src.Name = value; }
      [Display("Target", "Cíl"), XmlNo, Default(null)]
      public SysAins.FreeValue Target { get => dst; set => dst.Set(value); }
      [XmlA("dst"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string TargetName { get => dst.Name; set => dst.Name = value; }
      [Display("Sample Period [s]", "Perioda vzorkování [s]"), XmlA("period"), Default(1f)]
      public float Period { get => period * 0.1f; set => Set("Period", ref period, value.w(10)); }
      /// <summary>
      /// Zero is raised to 1, so the filter always works over at least one sample.
      /// </summary>
      [Display("Samples", "Vzorků"), XmlA("samples"), Default((byte)10), Grid(Odd = false)]
      public byte Samples { get => samples; set => Set("Samples", ref samples, Math.Max((byte)1, value)); }
      [Display("Mode", "Režim"), XmlA("mode"), Default(MODE.Average)]
      public MODE Mode { get => mode; set => Set("Mode", ref mode, value); }

      /// <summary>
      /// Unlike ThermoSched, the period comes before the references here, and Write emits it right
      /// after the head; the two orders must stay in step.
      /// </summary>
      public override void Read(Stream s) { ReadName(s); period = s.w(); src.Read(s); dst.Read(s); samples = s.b(); mode = (MODE)s.b(); }
      public override void Prepare(ref int off) { off += 16; }
      public override void Write(Stream s) { WriteHead(s, OID.FILTER).w(period); src.Write(s); dst.Write(s); s.b(samples).b((byte)mode); }
      /// <summary>
      /// Shows the mode, source name, sample count and target name, for example an average of 10
      /// samples as mode, source, x10 and the target after the arrow.
      /// </summary>
      public override string ToString() => STR.Invariant("{0} {1} x{2} -> {3}", FireEnum.Convert(mode), src.Name, samples, dst.Name);
    }

    /// <summary>
    /// Flow meter on a counter input: pulses over each period divided by pulses per unit give the
    /// flow written to a free value. Record: OID, name[9], period, input, target, pulses per unit (18 bytes).
    /// </summary>
    [Display("Flow Meter", "Průtokoměr", EnNew = "[New Flow Meter]", CzNew = "[Nový průtokoměr]")]
    [Props("Name,Input,Target,Period,Pulses")]
    [XmlProps("Name,Input,TargetName,Period,Pulses")]
    public class FlowMeter : TimeObj {
      /// <summary>
      /// Zero-based counter index 0..7, which Input presents as 1..8.
      /// </summary>
      protected byte input;
      protected readonly Monitor.AnalogRef<SysAins.FreeValue> dst;
      /// <summary>
      /// Tenths of a second like Filter.period: 600 reads as 60 s, the Default of Period.
      /// </summary>
      protected ushort period = 600;
      protected float ppu = 1;
      protected override string acronym => "flow";
      public FlowMeter() { dst = new Monitor.AnalogRef<SysAins.FreeValue>(this, "Target"); }

      /// <summary>
      /// Clamps to 1..8 before subtracting one: 0 is stored as 0 (input 1), and 12 is stored as 7
      /// (input 8).
      /// </summary>
      [Display("Counter Input [1-8]", "Čítačový vstup [1-8]"), XmlA("input"), Default((byte)1)]
      public byte Input { get => (byte)(input + 1); set => Set("Input", ref input, (byte)(Math.Min(8, Math.Max(1, (int)value)) - 1)); }
      [Display("Target", "Cíl"), XmlNo, Default(null)]
      public SysAins.FreeValue Target { get => dst; set => dst.Set(value); }
      [XmlA("dst"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string TargetName { get => dst.Name; set => dst.Name = value; }
      [Display("Period [s]", "Perioda [s]"), XmlA("period"), Default(60f)]
      public float Period { get => period * 0.1f; set => Set("Period", ref period, value.w(10)); }
      [Display("Pulses per Unit", "Pulzů na jednotku"), XmlA("ppu"), Default(1f), Grid(Odd = false)]
      public float Pulses { get => ppu; set => Set("Pulses", ref ppu, value); }

      /// <summary>
      /// Order is name, period, input, target, pulses per unit; Write must keep the same sequence
      /// after its head.
      /// </summary>
      public override void Read(Stream s) { ReadName(s); period = s.w(); input = s.b(); dst.Read(s); ppu = s.f(); }
      public override void Prepare(ref int off) { off += 18; }
      public override void Write(Stream s) { WriteHead(s, OID.FCM).w(period); s.b(input); dst.Write(s); s.f(ppu); }
      /// <summary>
      /// Shows the one-based input, e.g. "in1/1 -&gt; " followed by the target name for the
      /// defaults.
      /// </summary>
      public override string ToString() => STR.Invariant("in{0}/{1} -> {2}", input + 1, ppu, dst.Name);
    }

    /// <summary>Sun rise/set switch: drives the output between sun rise and sun set (shifted by AddLo/AddHi) at the given place, and runs OnRise/OnSet.</summary>
    [Display("Sun Rise/Set", "Východ/západ slunce", EnNew = "[New Sun Switch]", CzNew = "[Nový sluneční spínač]")]
    [Props("Name,Latitude,Longitude,CurrLL,LastLL,_ZEN,Angle,AddLo,AddHi,_OUT,Output,OutputGroup,Active,Invert,OnRise,OnSet")]
    [XmlProps("Name,Latitude,Longitude,CurrLL,LastLL,Angle,AddLo,AddHi,OutputName,OutputGroup,Active,Invert,OnRiseName,OnSetName")]
    public partial class SunRise {
      protected F flg = F.Tri | F.Active;
      protected readonly RefOutput output;
      /// <summary>
      /// Latitude is kept in units of 1e-7 degree: 500000000 reads as 50.0, the Default of
      /// Latitude.
      /// </summary>
      protected int lat = 500000000, lon = 1800000000;
      /// <summary>Sine of the sun elevation that counts as rise/set (-0.833° = the standard horizon).</summary>
      protected float czeni = -0.01454f;
      protected short addLo, addHi;
      /// <summary>
      /// Programs run at rise and at set, persisted by name through OnRiseName and OnSetName.
      /// </summary>
      protected readonly Ref<Program> rise, set;
      protected override string acronym => "sun";

      public SunRise() {
        // Uses nameof instead of literals, so renaming a property keeps the reference name in
        // step.
        output = new RefOutput(this, nameof(Output), true);
        rise = new Ref<Program>(this, nameof(OnRise));
        set = new Ref<Program>(this, nameof(OnSet));
      }

      /// <summary>
      /// Same order as ThermoSched.SetRoot: detach from the old root before the switch, attach to
      /// the new one after it.
      /// </summary>
      protected override void SetRoot(C7 root) { if (this.root != null) output.Detach(); base.SetRoot(root); if (root != null) output.Attach(); }

      [Display("Latitude [°]", "Zeměpisná šířka [°]"), Default(50.0), XmlA("lat")]
      public double Latitude {
        get => lat * 0.0000001;
        // An out-of-range latitude is not rejected but stored as 99.0 (990000000), a value outside
        // the valid range; for example, 120 gives 99.0.
        set { if (value < -90.0 || value > 90.0) value = 99.0; Set(nameof(Latitude), ref lat, (int)(value * 10000000)); }
      }
      [Display("At sun rise", "Při východu"), XmlNo, Default((Program)null)]
      public Program OnRise { get => rise; set => rise.Set(value); }
      [XmlA("rise"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string OnRiseName { get => rise.Name; set => rise.Name = value; }
      [Display("At sun set", "Při západu"), XmlNo, Default((Program)null), Grid(Odd = false)]
      public Program OnSet { get => set; set => set.Set(value); }
      [XmlA("set"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string OnSetName { get => set.Name; set => set.Name = value; }

      /// <summary>
      /// When no output is set, the arrow and the output are left out; both coordinates show four
      /// decimals.
      /// </summary>
      public override string ToString() => STR.Invariant(output.IsEmpty ? "{0:F4} {1:F4}" : "{0:F4} {1:F4} -> {2}", Latitude, Longitude, output);
    }
  }
}
