/*
 * Maps one analog value between its editable properties, the XML attributes and a fixed 60-byte
 * image record. Read and Write walk the record's fields in the same order, and Prepare reserves
 * the record's place by advancing the running offset. Each property setter goes through Set with
 * the property's name, and the flag-backed properties share the single flg byte. GlobalList gives
 * every analog of the configuration a position, starting with the SysAins owner's values and
 * followed by those of the other devices.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Solvario;

namespace Level {
  public partial class C7 {
    /// <summary>
    /// One analog value of a device (sensor, system value, free value). Its 60-byte record (RAW)
    /// is embedded in the device record; the global list indexes every analog of the
    /// configuration, and that index is what references write to the image.
    /// </summary>
    [XmlName("ain")]
    [Props("Name,Val,Width,Precision,Add,Mul,_VALID,From,To,_Inv,Stay,_ACTIONS,OnInvalid,SettleInv,FirstInv,OnValid,SettleVal,FirstVal")]
    [XmlProps("Name,Val,Width,Precision,Add,Mul,From,To,Stay,OnInvalidName,SettleInv,FirstInv,OnValidName,SettleVal,FirstVal")]
    public class Analog : Named {
      /// <summary>
      /// FirstVal and FirstInv read Valid and Error inverted: a set bit means that "after reset"
      /// option is off.
      /// </summary>
      [Flags] public enum F : byte { None = 0, Valid = 1, IntMpy = 2, Stay = 4, Error = 8 }

      /// <summary>Image record: name[9], kind, idx, flg, prec, width, bits, pad, from, to, mul, add, value, ival, itmo, vtmo, onInvalid, onValid, 12 bytes of unit state.</summary>
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public unsafe struct RAW {
        /// <summary>
        /// 9 name bytes, 7 single bytes, 6 floats (24), 4 ushorts (8) and 12 state bytes sum to 60,
        /// with no padding because of Pack = 1.
        /// </summary>
        public const int SIZE = 60;
        public fixed sbyte name[9];
        public byte kind, idx, flg, prec, width, bits, pad;
        public float from, to, mul, add, value, ival;
        public ushort itmo, vtmo, onInvalid, onValid;
        public fixed byte state[12];
      }

      /// <summary>
      /// These initial values match the Default attributes on the properties (To 100, Mul 1, Val
      /// NaN, Width 5).
      /// </summary>
      protected internal float from, to = 100, mul = 1, add, value = float.NaN, ival = float.NaN;
      protected internal byte prec, bits, kind, width = 5, idx;
      /// <summary>
      /// Settle times are kept in milliseconds: 60000 shows as 60 s and 6000 as 6 s. A ushort caps
      /// the shown value at 65.535 s.
      /// </summary>
      protected internal ushort itmo = 60000, vtmo = 6000;
      protected internal F flg;
      [NonSerialized] protected internal Device device;
      protected readonly Ref<Program> onInvalid, onValid;

      protected override string acronym => "ain";

      public Analog() {
        onInvalid = new Ref<Program>(this, "OnInvalid");
        onValid = new Ref<Program>(this, "OnValid");
      }
      public Analog(Device device) : this() { this.device = device; }

      [XmlA("val"), Display("Value", "Hodnota"), Default(float.NaN)]
      public float Val { get => value; set => Set("Val", ref this.value, value); }

      [XmlA("width"), Display("Width [chars]", "Šířka [znaků]"), Default((byte)5)]
      public byte Width { get => width; set => Set("Width", ref width, value); }

      [XmlA("prec"), Display("Precision [decimals]", "Přesnost [desetinná místa]"), Default((byte)0), Grid(Odd = false)]
      public byte Precision { get => prec; set => Set("Precision", ref prec, value); }

      [XmlA("add"), Display("Addition (offset)", "Přičítání (posun)"), Default(0f)]
      public virtual float Add { get => add; set => Set("Add", ref add, value); }

      [XmlA("mul"), Display("Multiplicator (direction)", "Multiplikátor (směrnice)"), Default(1f), Grid(Odd = false)]
      public virtual float Mul { get => mul; set => Set("Mul", ref mul, value); }

      [XmlA("from"), Display("Valid from", "Platné od"), Default(0f)]
      public float From { get => from; set => Set("From", ref from, value); }

      [XmlA("to"), Display("Valid to", "Platné do"), Default(100f), Grid(Odd = false)]
      public float To { get => to; set => Set("To", ref to, value); }

      [XmlNo, Display("Valid Range", "Rozsah platnosti"), Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Header = true)]
      public string _VALID => "";
      [XmlNo, Display(" "), Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Empty = true)]
      public string _Inv => "";
      [XmlNo, Display("Actions", "Akce"), Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), Grid(Header = true)]
      public string _ACTIONS => "";

      [XmlA("stay"), Display("Keep last value when invalid", "Držet poslední hodnotu při neplatnosti"), Default(false)]
      public bool Stay { get => (flg & F.Stay) != 0; set => Set("Stay", ref flg, value ? flg | F.Stay : flg & ~F.Stay); }

      [XmlNo, Default((object)null), Display("When invalid", "Při neplatnosti"), Grid(Ex = true)]
      public Program OnInvalid { get => onInvalid; set => onInvalid.Set(value); }
      [XmlA("iact"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string OnInvalidName { get => onInvalid.Name; set => onInvalid.Name = value; }

      /// <summary>
      /// The getter scales milliseconds to seconds, so an itmo of 1500 reads as 1.5.
      /// </summary>
      [XmlA("itmo"), Display("Settle invalid [s]", "Ustálení neplatnosti [s]"), Default(60f), Grid(Odd = false)]
      public float SettleInv { get => itmo * 0.001f; set => Set("SettleInv", ref itmo, value.w(1000)); }

      /// <summary>
      /// True while Error is clear. Setting true clears the bit and setting false sets it.
      /// </summary>
      [XmlA("ifst"), Display("After reset", "Po resetu"), Default(true)]
      public bool FirstInv { get => (flg & F.Error) == 0; set => Set("FirstInv", ref flg, value ? flg & ~F.Error : flg | F.Error); }

      [XmlNo, Default((object)null), Display("When valid", "Při platnosti"), Grid(Ex = true)]
      public Program OnValid { get => onValid; set => onValid.Set(value); }
      [XmlA("vact"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string OnValidName { get => onValid.Name; set => onValid.Name = value; }

      [XmlA("vtmo"), Display("Settle valid [s]", "Ustálení platnosti [s]"), Default(6f), Grid(Odd = false)]
      public float SettleVal { get => vtmo * 0.001f; set => Set("SettleVal", ref vtmo, value.w(1000)); }

      /// <summary>
      /// The Valid bit with the same inverted sense as FirstInv.
      /// </summary>
      [XmlA("vfst"), Display("After reset", "Po resetu"), Default(true)]
      public bool FirstVal { get => (flg & F.Valid) == 0; set => Set("FirstVal", ref flg, value ? flg & ~F.Valid : flg | F.Valid); }

      /// <summary>Called after Read with the stored index and kind; the kind of a device value is fixed by its constructor.</summary>
      protected virtual void PostRead(byte idx, byte kind) { this.idx = idx; }

      /// <summary>
      /// The field order must stay identical to Write. Kind and index are held in locals and handed
      /// to PostRead, so a subclass decides whether to keep them. The pad byte and the 12 state
      /// bytes are read and dropped.
      /// </summary>
      public override void Read(Stream s) {
        ReadName(s);
        byte k = s.b(), i = s.b();
        flg = (F)s.b(); prec = s.b(); width = s.b(); bits = s.b(); s.b();
        from = s.f(); to = s.f(); mul = s.f(); add = s.f(); value = s.f(); ival = s.f();
        itmo = s.w(); vtmo = s.w();
        onInvalid.Read(s); onValid.Read(s);
        s.skip(12);
        PostRead(i, k);
      }

      /// <summary>
      /// Records where this record starts and moves the running offset past it: an off of 120
      /// places the record at 120 and leaves 180 for the next one.
      /// </summary>
      public override void Prepare(ref int off) { this.off = off; off += RAW.SIZE; }

      public override void Write(Stream s) {
        // The pad byte goes out as 0, and the state area goes out as 12 zeros instead of any read
        // contents.
        s.str(name, 9).b(kind).b(idx).b((byte)flg).b(prec).b(width).b(bits).b((byte)0);
        s.f(from).f(to).f(mul).f(add).f(value).f(ival).w(itmo).w(vtmo);
        onInvalid.Write(s); onValid.Write(s);
        s.WriteZeros(12);
      }

      /// <summary>
      /// Values with no device or in SysAins keep the bare name, and others are qualified, such as
      /// "Tank.Level".
      /// </summary>
      public override string GetLongName() => device == null || device is SysAins ? Name : device.Name + "." + Name;

      /// <summary>Text of a linear conversion, e.g. "temp*0.0625+1".</summary>
      public static string Format(string name, float mul, float add) {
        // With mul 1 and add -2 this gives "temp-2", because a negative add brings its own sign.
        // With mul 1 and add 0 it gives just the name.
        var sb = new System.Text.StringBuilder(name);
        if (mul != 1) sb.Append('*').Append(mul.ToString("G6", System.Globalization.CultureInfo.InvariantCulture));
        if (add != 0) sb.Append(add > 0 ? "+" : "").Append(add.ToString("G6", System.Globalization.CultureInfo.InvariantCulture));
        return sb.ToString();
      }

      /// <summary>
      /// Every analog of the configuration, SysAins (system then free values) first and then each
      /// device's values in device order. Reset rebuilds that order, which is the index written to
      /// the image by analog references.
      /// </summary>
      public class GlobalList : FireList<Analog>.Binding {
        readonly SysAins owner;
        public GlobalList(SysAins owner) { this.owner = owner; }

        /// <summary>
        /// A duplicate entry is skipped, so an analog keeps the first position it was given.
        /// </summary>
        public void AddOnce(Analog item) { if (!Contains(item)) Add(item); }

        /// <summary>Rebuilds the order (done before every write and after every read); one reset is raised at the end.</summary>
        public void Reset() {
          C7 root = owner.root;
          // The previous Update value is restored afterwards, so a caller that already set Update
          // keeps it set.
          bool save = Update; Update = true;
          Clear();
          foreach (var a in owner) Add(a);
          // With no root, only the owner's values are listed. SysAins devices are skipped because
          // their values came from owner already.
          if (root != null) foreach (Device dev in root.devs) if (!(dev is SysAins)) foreach (var a in dev) AddOnce(a);
          Update = save;
        }
      }
    }
  }
}
