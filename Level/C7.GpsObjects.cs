/*
 * Defines C7 device configuration objects: Dallas-bus analog devices (a thermometer value with a
 * resolution enum, a four-channel analog input, a battery monitor) and GPS objects (point/circle,
 * monitor, tracer) plus the list that holds them. Each object copies itself to and from a binary
 * stream through ARR helpers, and its Read consumes fields in the same order its Write emits them,
 * after the leading OID byte. Prepare advances a running byte offset by the object's record size,
 * and composite devices hand the offset on to their channels in the same order they are written.
 * Property setters go through Set and convert between user units and the stored integers or scaled
 * floats.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using Solvario;
using static Solvario.Notifying;

using F = Solvario.ARR;
using S = Solvario.STR;

#endregion

namespace Level
{
  public partial class C7 : WithDirtyFlag, System.Runtime.Serialization.IDeserializationCallback, IMassUpdate, INamed, IC7
  {
    public partial class Thermo : C7.Dallas
    {
      /// <summary>
      /// Byte value of each member equals its bit count; the Display text pairs each resolution
      /// with a time figure and a short label.
      /// </summary>
      public enum B : byte
      {
        [Display("9 bits / 200ms", "9 bitů / 200ms", "9")]
        B9 = 9,
        [Display("10 bits / 300ms", "10 bitů / 300ms", "10")]
        B10 = 10,
        [Display("11 bits / 500ms", "11 bitů / 500ms", "11")]
        B11 = 11,
        [Display("12 bits / 900ms", "12 bitů / 900ms", "12")]
        B12 = 12,
      }

      public partial class Value : C7.Analog
      {
        [Display("Multiplicator (direction)", "Multiplikátor (směrnice)")]
        [XmlA("mul"), Default(1f), Grid(Odd = false)]
        public override float Mul
        {
          // With IntMpy on, mul is stored already scaled by the internal factor 0.0625, and Mul
          // reports it relative to that scale: setting Mul to 2 stores 0.125, and reading returns
          // 2 again.
          get { return IntMpy ? mul / 0.0625f : mul; }
          set { Set("Mul", ref mul, IntMpy ? value * 0.0625f : value); }
        }

        /// <summary>
        /// Shows the user-facing Mul, not the raw mul field, together with the name and offset.
        /// </summary>
        public override string ToString() { return Format(name, Mul, add); }
      }
    }

    [Display("Quad Analog", "Analogové vstupy")]
    public class QuadAnalog : C7.Dallas
    {
      /// <summary>
      /// Four channels, each created once in the constructor and never replaced; kind 0–3 tells the
      /// channels apart.
      /// </summary>
      protected Current i1;
      protected Current i2;
      protected Voltage u1;
      protected Voltage u2;

      protected override string acronym { get { return "qain"; } }

      /// <summary>
      /// The order here (currents first, then voltages) is the order used by GetEnumerator, Read,
      /// Write and Prepare, and the four must stay in step.
      /// </summary>
      public QuadAnalog()
      {
        i1 = new Current(this) { kind = 0 };
        i2 = new Current(this) { kind = 1 };
        u1 = new Voltage(this) { kind = 2 };
        u2 = new Voltage(this) { kind = 3 };
      }

      public override IEnumerator<C7.Analog> GetEnumerator()
      {
        yield return i1;
        yield return i2;
        yield return u1;
        yield return u2;
      }

      [XmlE("i1"), Display("Current #1", "Proud #1"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Current I1 { get { return i1; } }

      [XmlE("i2"), Display("Current #2", "Proud #2"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Current I2 { get { return i2; } }

      [XmlE("u1"), Display("Voltage #1", "Napětí #1"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Voltage U1 { get { return u1; } }

      [XmlE("u2"), Display("Voltage #2", "Napětí #2"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Voltage U2 { get { return u2; } }

      public override void Read(System.IO.Stream s)
      {
        // Takes 8 name bytes and then skips one, matching the 9-byte name field Write emits; the
        // OID byte that Write puts first is not read here.
        Name = ARR.str(s, 8);
        ARR.b(s);
        this.addr = ARR.q(s);
        i1.Read(s);
        i2.Read(s);
        u1.Read(s);
        u2.Read(s);
      }

      public override void Write(System.IO.Stream s)
      {
        // Header is the QAIN object id byte, the name in a 9-byte field, then addr, each ARR call
        // returning the stream for the next.
        ARR.q(ARR.str(ARR.b(s, OID.QAIN), name, 9), addr);
        i1.Write(s);
        i2.Write(s);
        u1.Write(s);
        u2.Write(s);
      }

      public override void Prepare(ref int off)
      {
        // Adds the fixed size of the device header before each channel adds its own size, in the
        // same order Write uses.
        off += 18;
        i1.Prepare(ref off);
        i2.Prepare(ref off);
        u1.Prepare(ref off);
        u2.Prepare(ref off);
      }

      protected override void SetNodeIndex()
      {
        // Passes node index 6 to the base overload.
        SetNodeIndex(6);
      }

      [Props("Name,Width,Precision,Add,Mul,IntMpy,..")]
      public class Current : C7.Analog
      {
        public Current(QuadAnalog quad)
          : base(quad)
        {
          // Defaults: range top 24, 1 decimal, 16 bits, with IntMpy on, so Mul reads 0.00038 /
          // 0.00038 = 1, matching the Default(1f) attribute.
          to = 24;
          mul = 0.00038f;
          flg = F.Valid | F.IntMpy | F.Stay;
          prec = 1;
          bits = 16;
        }

        [Display("Internal * 0.00038", "Interní * 0.00038")]
        [XmlA("intmpy"), Default(true), Grid(Odd = false, Refresh = "Mul"), RefreshProperties(RefreshProperties.Repaint)]
        public bool IntMpy
        {
          // IntMpy is a single bit in flg; the setter clears or sets only that bit and leaves
          // Valid and Stay as they were.
          get { return (flg & F.IntMpy) != 0; }
          // Toggling does not rescale mul, so the Mul shown in the grid changes (with mul 0.00038
          // and IntMpy off, Mul shows 0.00038); Refresh and RefreshProperties make the grid
          // repaint it.
          set { Set("IntMpy", ref flg, value ? flg | F.IntMpy : flg & ~F.IntMpy); }
        }

        [Display("Multiplicator (direction)", "Multiplikátor (směrnice)")]
        [XmlA("mul"), Default(1f), Grid(Odd = false)]
        public override float Mul
        {
          // Same scheme as Thermo.Value with factor 0.00038: setting Mul to 2 while IntMpy is on
          // stores 0.00076.
          get { return IntMpy ? mul / 0.00038f : mul; }
          set { Set("Mul", ref mul, IntMpy ? value * 0.00038f : value); }
        }
      }

      [Props("Name,Width,Precision,Add,Mul,IntMpy,..")]
      public class Voltage : C7.Analog
      {
        public Voltage(QuadAnalog quad)
          : base(quad)
        {
          // Same defaults as Current but with scale 0.00019, so Mul again starts at 1.
          to = 24;
          mul = 0.00019f;
          flg = F.Valid | F.IntMpy | F.Stay;
          prec = 1;
          bits = 16;
        }

        [Display("Internal * 0.00019", "Interní * 0.00019")]
        [XmlA("intmpy"), Default(true), Grid(Odd = false, Refresh = "Mul"), RefreshProperties(RefreshProperties.Repaint)]
        public bool IntMpy
        {
          get { return (flg & F.IntMpy) != 0; }
          set { Set("IntMpy", ref flg, value ? flg | F.IntMpy : flg & ~F.IntMpy); }
        }

        [Display("Multiplicator (direction)", "Multiplikátor (směrnice)")]
        [XmlA("mul"), Default(1f), Grid(Odd = false)]
        public override float Mul
        {
          // Setting Mul to 3 with IntMpy on stores 0.00057; with IntMpy off the value is stored
          // unchanged.
          get { return IntMpy ? mul / 0.00019f : mul; }
          set { Set("Mul", ref mul, IntMpy ? value * 0.00019f : value); }
        }
      }
    }

    [Display("Battery Monitor", "Monitor baterie")]
    public class BatteryMonitor : C7.Dallas
    {
      protected Device.Custom temp;
      protected Device.Custom volt;
      protected Device.Custom abs;
      protected Device.Custom rel;

      protected override string acronym { get { return "batm"; } }

      public BatteryMonitor()
      {
        // Four custom channels, kinds 0–3; only temperature sets a lower bound (-80 to 120), the
        // others set just the top of the range, and the relative capacity has no decimals.
        temp = new Device.Custom(this, "temp") { kind = 0, prec = 2, to = 120, @from = -80, flg = Analog.F.Valid | Analog.F.Stay };
        volt = new Device.Custom(this, "volt") { kind = 1, prec = 2, to = 50, flg = Analog.F.Valid | Analog.F.Stay };
        abs = new Device.Custom(this, "abs") { kind = 2, prec = 2, to = 100, flg = Analog.F.Valid | Analog.F.Stay };
        rel = new Device.Custom(this, "rel") { kind = 3, prec = 0, to = 100, flg = Analog.F.Valid | Analog.F.Stay };
      }

      /// <summary>
      /// Yields the channels in the same fixed order that Read, Write and Prepare use.
      /// </summary>
      public override IEnumerator<C7.Analog> GetEnumerator()
      {
        yield return temp;
        yield return volt;
        yield return abs;
        yield return rel;
      }

      [XmlE("temp"), Display("Temperature [°C]", "Teplota [°C]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Analog Temp { get { return temp; } }

      [XmlE("volt"), Display("Voltage [V]", "Napětí [V]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Analog Volt { get { return volt; } }

      [XmlE("abs"), Display("Absolute Capacity [Ah]", "Absolutní kapacita [Ah]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Analog Abs { get { return abs; } }

      [XmlE("rel"), Display("Relative Capacity [%]", "Relativní kapacita [%]"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Analog Rel { get { return rel; } }

      public override void Read(System.IO.Stream s)
      {
        // Same header layout as QuadAnalog: 8 name bytes, one skipped byte, then addr.
        Name = ARR.str(s, 8);
        ARR.b(s);
        this.addr = ARR.q(s);
        temp.Read(s);
        volt.Read(s);
        abs.Read(s);
        rel.Read(s);
      }

      public override void Write(System.IO.Stream s)
      {
        // Same header as QuadAnalog but tagged with the BATMON object id.
        ARR.q(ARR.str(ARR.b(s, OID.BATMON), name, 9), addr);
        temp.Write(s);
        volt.Write(s);
        abs.Write(s);
        rel.Write(s);
      }

      public override void Prepare(ref int off)
      {
        // Same fixed header size as QuadAnalog, then each channel in write order.
        off += 18;
        temp.Prepare(ref off);
        volt.Prepare(ref off);
        abs.Prepare(ref off);
        rel.Prepare(ref off);
      }

      protected override void SetNodeIndex()
      {
        // Passes node index 7 to the base overload.
        SetNodeIndex(7);
      }
    }

    public abstract class GpsObject : C7.Named
    {
      /// <summary>
      /// Protected constructor, so only the GPS subclasses can be created.
      /// </summary>
      protected GpsObject() { }
    }

    /// <summary>
    /// XmlItem maps indices 0–3 to point, monitor, tracer and polygon types.
    /// </summary>
    [Display("GPS Objects", "GPS objekty")]
    [Props("")]
    [TypeConverter(typeof(C7.GpsList.Converter))]
    [XmlItem(0, typeof(C7.GpsPoint)), XmlItem(1, typeof(C7.GpsMonitor)), XmlItem(2, typeof(C7.GpsTracer)), XmlItem(3, typeof(C7.GpsPoly))]
    public class GpsList : C7.NList<C7.GpsObject, C7>
    {
      public GpsList(C7 root)
        : base(root)
      {
      }

      public class Converter : C7.NListConverter
      {
        protected override void AdjustProperties(FireList<PropertyDescriptor> list)
        {
          // Descriptors are added in this fixed order, with EmptyDesc entries placed between the
          // monitor/timer pair and the in/out and device lists.
          list.Add(EmptyDesc);
          list.Add(MonitorListDesc);
          list.Add(TimerListDesc);
          list.Add(EmptyDesc);
          list.Add(InOutListDesc);
          list.Add(DeviceListDesc);
        }

        protected override PropertyDescriptor CreateDescriptor(System.Collections.IList list, int idx, C7.Named item) { return new Desc(list, idx, item); }

        public class Desc : NListConverter.Desc
        {
          /// <summary>
          /// Only polygon items are editable in the grid; every other GPS item is shown read-only.
          /// </summary>
          public override bool IsReadOnly { get { return item is GpsPoly == false; } }

          public Desc(System.Collections.IList it, int idx, Named item) : base(it, idx, item) { }
        }
      }
    }

    [Display("GPS Point/Circle", "GPS Bod/Kruh", EnNew = "[New Point/Circle]", CzNew = "[Nový bod/kruh]")]
    [SmsCmds(
      "*, .all", "\\f1\\i lat.fractN lon.fractE \\i0 in \\i m.ff \\i0 out \\i m.ff \\i0\\f0\\b(ReadOnly)\\b0 ", "\\f1\\i lat.fractN lon.fractE \\i0 in \\i m.ff \\i0 out \\i m.ff \\i0\\f0\\b(Pro čtení)\\b0 ",
      ".GPSD", "\\f1\\i lat.fractN lon.fractE \\i0\\f0\\b(ReadOnly)\\b0 ", "\\f1\\i lat.fractN lon.fractE \\i0\\f0\\b(Pro čtení)\\b0 "
      )]
    public class GpsPoint : C7.GpsObject
    {
      /// <summary>
      /// Latitude is stored in units of 1e-7 degrees, so 990000000 is 99°, outside the ±90° range,
      /// and marks an unset point; DBL_INVALID is the same marker in degrees.
      /// </summary>
      public const int INT_INVALID = 990000000;
      public const double DBL_INVALID = 99;

      protected readonly Ref<Program> enter;
      protected readonly Ref<Program> leave;
      /// <summary>
      /// Read from and written back to the stream unchanged; no property in this class touches it.
      /// </summary>
      protected byte flags;

      protected override string acronym { get { return "gpspt"; } }

      /// <summary>
      /// Defaults match the attributes: lon 1800000000 is 180°, inner 15000 and outer 20000 are
      /// centimetres (150 m and 200 m), and mode 1 means Dynamic is on.
      /// </summary>
      protected int lat = INT_INVALID;
      protected int lon = 1800000000;
      protected uint inner = 15000;
      protected uint outer = 20000;
      protected byte mode = 1;

      public GpsPoint()
      {
        enter = new Ref<Program>(this, "Enter");
        leave = new Ref<Program>(this, "Leave");
      }

      [Display("Dynamic", "Dynamický")]
      [XmlA("dynamic"), Default(true)]
      [Sms(".mode"), Help("Dynamic point will update itself whenever outer distance reached (RAM only).", "Dynamický bod aktualizuje sám sebe při každém opušťení vnějšího kruhu (pouze v RAM).")]
      public bool Dynamic
      {
        // Bit 1 of mode; Restore uses bit 2, and each setter changes only its own bit.
        get { return (mode & 1) != 0; }
        set { Set("Dynamic", ref mode, value ? (byte)(mode | 1) : (byte)(mode & (~1))); }
      }

      [Display("Restore from record", "Obnovit ze záznamu")]
      [XmlA("restore"), Default(false)]
      [Help("Will start with position from last trackpoint before reset (RAM only).", "Začne s pozicí z posledního záznamu před resetem (pouze v RAM).")]
      public bool Restore
      {
        get { return (mode & 2) != 0; }
        set { Set("Restore", ref mode, value ? (byte)(mode | 2) : (byte)(mode & (~2))); }
      }

      [Display("Latitude [°]", "Zeměpisná šířka [°]")]
      [XmlA("lat"), Default(DBL_INVALID), Sms(".lat")]
      public double Latitude
      {
        get { return lat * 0.0000001; }
        set
        {
          // Out-of-range input becomes the invalid marker, so 95 stores 990000000; a valid 50.0875
          // stores 500875000, truncated toward zero by the cast.
          if (value < -90 || value > 90)
            value = DBL_INVALID;
          Set("Latitude", ref lat, (int)(value * 10000000.0));
        }
      }

      [Display("Longitude [°]", "Zeměpisná délka [°]")]
      [XmlA("lon"), Default(180D), Sms(".lon"), Grid(Odd = false)]
      public double Longitude
      {
        get { return lon * 0.0000001; }
        set
        {
          // Out-of-range longitude falls back to 180, the default.
          if (value < -180 || value > 180)
            value = 180;
          Set("Longitude", ref lon, (int)(value * 10000000.0));
        }
      }

      [Display("Inner Radius [m]", "Vnitřní poloměr [m]")]
      [XmlA("inner"), Default(150D), Sms(".in")]
      public double Inner
      {
        get { return inner * 0.01; }
        set
        {
          // Negative radii are taken as their absolute value, and values are capped at 40,000,000
          // m so that the centimetre value (4,000,000,000) still fits in a uint.
          if (value < 0) value = -value;
          if (value > 40000000) value = 40000000;
          // Only when the value changed and now exceeds Outer is Outer raised to match; that
          // nested set does not recurse further because Inner > Outer is then false. Example:
          // inner 300 with outer 200 gives outer 300.
          if (Set("Inner", ref inner, (uint)Math.Round(value * 100)) && Inner > Outer)
            Outer = Inner;
        }
      }

      [Display("Outer Radius [m]", "Vnější poloměr [m]")]
      [XmlA("outer"), Default(200D), Sms(".out"), Grid(Odd = false)]
      public double Outer
      {
        get { return outer * 0.01; }
        set
        {
          if (value < 0) value = -value;
          if (value > 40000000) value = 40000000;
          // Mirror of Inner: shrinking Outer below Inner pulls Inner down with it, so inner ≤
          // outer holds after any setter call.
          if (Set("Outer", ref outer, (uint)Math.Round(value * 100)) && Inner > Outer)
            Inner = Outer;
        }
      }

      /// <summary>
      /// Not written to XML directly; the program is saved by name through EnterName and resolved
      /// through the Ref.
      /// </summary>
      [Display("Enter", "Vstup"), XmlNo]
      [Sms(".inAct"), Default(null)]
      public Program Enter { get { return (Program)enter; } set { enter.Set(value); } }

      [XmlA("enter"), Default(""), Browsable(false)]
      public string EnterName { get { return enter.Name; } set { enter.Name = value; } }

      [Display("Leave", "Opuštění"), XmlNo]
      [Sms(".outAct"), Default(null), Grid(Odd = false)]
      public Program Leave { get { return (Program)leave; } set { leave.Set(value); } }

      [XmlA("leave"), Default(""), Browsable(false)]
      public string LeaveName { get { return leave.Name; } set { leave.Name = value; } }

      protected override void SetNodeIndex()
      {
        SetNodeIndex(1);
      }

      public override void Read(System.IO.Stream s)
      {
        Name = ARR.str(s, 8);
        ARR.b(s);
        // Field order mirrors Write: mode, flags, a skipped 4-byte word (written as 0), then lat
        // and lon.
        mode = ARR.b(s);
        flags = ARR.b(s);
        ARR.u(s);
        lat = ARR.i(s);
        lon = ARR.i(s);
        // Out-of-range coordinates from the stream are replaced by the invalid markers; inner and
        // outer are taken as read with no clamping and no inner ≤ outer check.
        if (lat < -900000000 || lat > 900000000)
          lat = INT_INVALID;
        if (lon < -1800000000 || lon > 1800000000)
          lon = 1800000000;
        inner = ARR.u(s);
        outer = ARR.u(s);
        enter.Read(s);
        leave.Read(s);
      }

      public override void Prepare(ref int off)
      {
        // Fixed record size; the program references add nothing through Prepare.
        off += 36;
      }

      public override void Write(System.IO.Stream s)
      {
        // Writes the DPT object id, the name in 9 bytes, mode, flags and a zero word, nested so
        // each call returns the stream for the next.
        ARR.u(
          ARR.b(
            ARR.b(
              ARR.str(
                ARR.b(s, OID.DPT),
                name, 9),
              mode),
            flags), 0u);
        // Then the raw stored integers: lat and lon in 1e-7 degrees, and inner and outer in
        // centimetres.
        ARR.u(
          ARR.u(
            ARR.i(
              ARR.i(s, lat),
              lon),
            inner), outer);
        enter.Write(s);
        leave.Write(s);
      }

      public override string ToString()
      {
        var act1 = (Program)enter;
        var act2 = (Program)leave;
        var sb = new System.Text.StringBuilder();
        // Starts with the radii in metres, e.g. "150/200m", then appends the enter action after
        // "→" and the leave action after "←", adding a separating space only when there is no
        // enter action.
        STR.add(sb, "{0}/{1}m", Inner, Outer);
        if (act1 != null)
          STR.add(STR.space(sb, "→"), act1.Name);
        if (act2 != null)
          STR.add(STR.add(STR.cond(sb, act1 == null, " "), "←"), act2.Name);
        return sb.ToString();
      }

      [Browsable(false), XmlNo]
      public override ushort MinimalVersion { get { return (ushort)(Restore ? 521 : minver); } }
    }

    public abstract class GpsMonBase : C7.GpsObject
    {
      /// <summary>
      /// Shared by monitor and tracer; saved to XML by name under "run".
      /// </summary>
      protected readonly Ref<Program> action;

      public GpsMonBase()
      {
        action = new Ref<Program>(this, "Action");
      }

      [Display("Action", "Akce")]
      [Sms(".action"), Default(null), XmlNo]
      public Program Action { get { return (Program)action; } set { action.Set(value); } }

      [XmlA("run"), Default(""), Browsable(false)]
      public string ActionName { get { return action.Name; } set { action.Name = value; } }

      protected override void SetNodeIndex()
      {
        // Monitor and tracer share node index 2.
        SetNodeIndex(2);
      }
    }

    [DisplayName("GPS Monitor")]
    public class GpsMonitor : C7.GpsMonBase
    {
      protected override string acronym { get { return "gpstr"; } }

      [Display("Minimal Delay [s]", "Minimální prodleva [s]")]
      [XmlA("tmo"), Sms(".interval"), Default((ushort)30)]
      public ushort Delay { get { return tmo; } set { Set("Delay", ref tmo, value); } }

      [Display("Minimal Distance [m]", "Minimální vzdálenost [m]")]
      [XmlA("dist"), Sms(".difference"), Default(100U), Grid(Odd = false)]
      public uint Distance { get { return dist; } set { Set("Distance", ref dist, value < 20 ? 20U : value); } }

      protected ushort tmo = 30;
      protected uint dist = 100;

      public override void Read(System.IO.Stream s)
      {
        Name = ARR.str(s, 8);
        ARR.b(s);
        // Reads the delay as a 16-bit word and the distance as a 32-bit value, then skips the byte
        // that Write fills with a running counter.
        tmo = ARR.w(s);
        dist = ARR.u(s);
        ARR.b(s);
        action.Read(s);
      }

      public override void Prepare(ref int off)
      {
        // Fixed record size; the action reference adds nothing here.
        off += 19;
      }

      public override void Write(System.IO.Stream s)
      {
        // The last byte is root.wrctx.gpsmon, post-incremented, so each monitor written gets the
        // next number in a counter shared across the root; write order therefore decides which
        // number each monitor receives.
        ARR.b(
          ARR.u(
            ARR.w(
              ARR.str(
                ARR.b(s, OID.GPSMON),
                name, 9),
            tmo), dist), root.wrctx.gpsmon++);
        action.Write(s);
      }
    }

    [Display("GPS Tracer", "GPS Trasovač")]
    [SmsCmds(
      ".lspeed", "Low speed [km/h]", "Nízká rychlost [km/h]",
      ".ldist", "Minimal distance for low speed [m]", "Minimální vzálenost při nízké rychlosti [m]",
      ".ltime", "Minimal delay for low speed [s]", "Minimální prodleva při nízké rychlosti [s]",
      ".hdist", "Minimal distance for high speed [m]", "Minimální vzálenost při vysoké rychlosti [m]",
      ".htime", "Minimal delay for high speed [s]", "Minimální prodleva při vysoké rychlosti [s]",
      ".course1", "Or on course difference #1 [°]", "Nebo při změně směru #1 [°]",
      ".dist1", "Minimal distance for course difference #1 [m]", "Minimální vzálenost při změně směru #1 [m]",
      ".time1", "Minimal delay for course difference #1 [s]", "Minimální prodleva při změně směru #1 [s]",
      ".course2", "Or on course difference #2 [°]", "Nebo při změně směru #2 [°]",
      ".dist2", "Minimal distance for course difference #2 [m]", "Minimální vzálenost při změně směru #2 [m]",
      ".time2", "Minimal delay for course difference #2 [s]", "Minimální prodleva při změně směru #2 [s]"
      )]
    public partial class GpsTracer : C7.GpsMonBase, IUserCreated
    {
      protected override string acronym { get { return "xtr"; } }

      [Display("Use Max Course Delta", "Používat maximální změnu kurzu")]
      [XmlA("umc"), Default(true), TypeConverter(typeof(BoolYesNoConverter))]
      [Help("Uses maximal course difference since last execution if enabled. Uses current course difference if disabled.", "Použije maximální změnu kurzu od posledního vykonání, pokud je povoleno. Jinak bude používat okamžitý rozdíl.")]
      public bool UseMaxCourse { get { return (flg & 1) != 0; } set { Set("UseMaxCourse", ref flg, (byte)(value ? flg | 1 : flg & (~1))); } }

      [Display("Ignore Course For [s]", "Ignoruj změnu kurzu po [s]")]
      [XmlA("ic"), Default((byte)3), Grid(Odd = false)]
      [Help("Wait this amout of time to get reference course. Useful for junctions - to reduce points.", "Čekej dle nastavení na referenční směr. Užitečné v křižovatkách - k redukci bodů.")]
      public byte IgnoreCourse { get { return ic; } set { Set("IgnoreCourse", ref ic, value); } }

      protected byte flg = 1;
      protected byte ic = 3;
      /// <summary>
      /// Ten blocks, each created in the constructor with its index; the properties here expose
      /// blocks[0] through blocks[5].
      /// </summary>
      protected Block[] blocks = new Block[10];
      protected LowBlock low;

      /// <summary>
      /// After the base clone, copies properties between the low block and each indexed block of
      /// this tracer and the matching ones of `it`, so each tracer keeps its own block instances
      /// instead of sharing references.
      /// </summary>
      protected override void CloneCore(object it, Type type, object owner)
      {
        base.CloneCore(it, type, owner);
        var tr = (GpsTracer)it;
        Obj.CopyProps(low, tr.low, false);
        for (int i = 0; i < blocks.Length; i++)
          Obj.CopyProps(blocks[i], tr.blocks[i], false);
      }

      /// <summary>
      /// Initial settings for a tracer made by the user: low speed every 100 m or 60 s; the main
      /// block starts at 5 km/h with 100 m / 120 s, a 15° course change with 0 m / 30 s, and a 30°
      /// change with a 3 s delay.
      /// </summary>
      public void OnCreated(object sender)
      {
        low.Distance = 100;
        low.Delay = 60;
        blocks[0].Speed = 5;
        blocks[0].Distance = 100;
        blocks[0].Delay = 120;
        blocks[0].Course1 = 15;
        blocks[0].Distance1 = 0;
        blocks[0].Delay1 = 30;
        blocks[0].Course2 = 30;
        blocks[0].Delay2 = 3;
      }

      public GpsTracer()
      {
        // Creates the low block and all ten blocks up front, so none of the block properties or
        // CloneCore ever see null.
        low = new LowBlock(this);
        for (int i = 0; i < blocks.Length; i++)
          blocks[i] = new Block(this, i);
      }

      /// <summary>
      /// XML names are shifted by one from the array: block0 is the low-speed block, and block1 is
      /// blocks[0].
      /// </summary>
      [Display("Low Speed", "Při nízké rychlosti")]
      [XmlE("block0"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public LowBlock Block0 { get { return low; } }

      [Display("Main Block", "Hlavní blok")]
      [XmlE("block1"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Block Block1 { get { return blocks[0]; } }

      [Display("Block #2", "Blok #2")]
      [XmlE("block2"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Block Block2 { get { return blocks[1]; } }

      [Display("Block #3", "Blok #3")]
      [XmlE("block3"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Block Block3 { get { return blocks[2]; } }

      [Display("Block #4", "Blok #4")]
      [XmlE("block4"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Block Block4 { get { return blocks[3]; } }

      [Display("Block #5", "Blok #5")]
      [XmlE("block5"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Block Block5 { get { return blocks[4]; } }

      [Display("Block #6", "Blok #6")]
      [XmlE("block6"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Block Block6 { get { return blocks[5]; } }

    }
  }
}
