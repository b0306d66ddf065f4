/*
 * Configures a sunrise/sunset object. It stores position, a sun angle, delays after rise and set,
 * flags, and an output, which is either an I/O or a group. Properties convert between editor units
 * and the stored raw fields: longitude in units of 1e-7 degree, and the angle kept as its sine.
 * Read, Prepare and Write share one fixed binary record whose layout is RAW, 32 bytes in all.
 */
using System;
using System.ComponentModel;
using System.IO;
using Solvario;

namespace Level {
  public partial class C7 {
    public partial class SunRise: TimeObj {
      [Flags]
      public enum F: byte {
        State = 0x1,
        Tri = 0x2,
        Active = 0x4,
        Invert = 0x8,
        /// <summary>
        /// Silent and PosSel are multi-bit masks. PosSel covers the two position-source flags.
        /// </summary>
        Silent = State | Tri,
        CurrLL = 0x10,
        LastLL = 0x20,
        PosSel = CurrLL | LastLL
      }
      
      /// <summary>
      /// The fields fill 1 + 9 + 1 + 1 = 12 bytes, then lat and lon start at offset 12. The total
      /// is 32 bytes, which matches SIZE and the step taken in Prepare.
      /// </summary>
      public unsafe struct RAW {
        public const int SIZE = 32;
        public byte oid;
        public fixed sbyte name[9];
        public byte flg;
        public byte output;
        public int lat;
        public int lon;
        public float czeni;
        public short addLo;
        public short addHi;
        public ushort rise;
        public ushort set;
      }

      [Display("Longitude [°]", @"Zeměpisná délka [°]")]
      [Default(180.0)]
      [XmlA("lon")]
      [Grid(Odd = false)]
      public double Longitude {
        // The stored value is in units of 1e-7 degree, so a stored 143000000 reads as 14.3°.
        get => lon * 0.0000001;
        set {
          // Values outside -180..180 are not rejected but stored as 180.
          if (value < -180.0 || value > 180.0) value = 180.0;
          Set(nameof(Longitude), ref lon, (int) (value * 10000000));
        }
      }

      [Display("Use current position", @"Použít aktuální pozici")]
      [XmlA("curr")]
      [Default(false)]
      public bool CurrLL {
        get => (flg & F.CurrLL) != 0;
        // The two position sources are mutually exclusive. Turning one on clears the other, and
        // turning one off leaves the other unchanged.
        set => Set(nameof(CurrLL), ref flg, (F) (value ? (flg & ~F.LastLL) | F.CurrLL: (flg & ~F.CurrLL)));
      }

      [Display("Use last known position", @"Použít poslední známou pozici")]
      [XmlA("last")]
      [Default(false)]
      [Grid(Odd = false)]
      public bool LastLL {
        get => (flg & F.LastLL) != 0;
        set => Set(nameof(LastLL), ref flg, (F) (value ? (flg & ~F.CurrLL) | F.LastLL: (flg & ~F.LastLL)));
      }
      
      [Display(@" ")]
      [XmlNo]
      [Default("")]
      [ReadOnly(true)]
      [EditorBrowsable(EditorBrowsableState.Never)]
      [Grid(Empty = true)]
      public String _ZEN => "";
      
      [Display("Angle above horizon", @"Úhel nad obzorem")]
      public float Angle {
        // The angle is stored as its sine, so 30° is stored as 0.5 and reads back through Asin as
        // 30°.
        get => (float) (Math.Asin(czeni) * (180 / Math.PI));
        set => Set(nameof(Angle), ref czeni, (float) Math.Sin(value * (Math.PI / 180)));
      }
      
      [Display("After sun rise [s]", @"Zpozdit východ [s]")]
      public short AddLo { get => addLo; set => Set(nameof(AddLo), ref addLo, value); }

      [Display("After sun set [s]", @"Zpozdit západ [s]")]
      public short AddHi { get => addHi; set => Set(nameof(AddHi), ref addHi, value); }
      
      [Display(@" ")]
      [XmlNo]
      [Default("")]
      [ReadOnly(true)]
      [EditorBrowsable(EditorBrowsableState.Never)]
      [Grid(Empty = true)]
      public String _OUT => "";
      
      /// <summary>
      /// Output and OutputGroup refresh each other in the grid because they share one reference.
      /// Choosing a group drops the output object.
      /// </summary>
      [Display("Output", @"Výstup")]
      [RefOutput.Direct(true)]
      [XmlNo]
      [Default(null)]
      [Grid(Refresh = nameof(OutputGroup))]
      public InOut Output { get => output; set => output.Set(value); }

      [XmlA("output")]
      [Browsable(false)]
      [EditorBrowsable(EditorBrowsableState.Never)]
      [Default("")]
      public String OutputName { get => output.Name; set => output.Name = value; }

      [Display("Output To Group", @"Výstup do skupiny")]
      [XmlA("outgrp")]
      [Grid(Refresh = nameof(Output), Odd = false)]
      [GroupOutputWarning]
      [Default((byte) 255)]
      [TypeConverter(typeof(GroupConverter))]
      public byte OutputGroup { get => output.Group; set => output.Group = value; }

      [Display("Use Active Level", @"Dle aktivní úrovně")]
      [XmlA("active")]
      [Default(true)]
      [Grid(Odd = false)]
      public bool Active {
        get => (flg & F.Active) != 0;
        set => Set(nameof(Active), ref flg, (F)(value ? flg | F.Active : (flg & ~F.Active)));
      }
      
      [Display("Invert Output", @"Negovaný výstup")]
      [XmlA("invert")]
      [Default(false)]
      [Grid(Odd = false)]
      public bool Invert {
        get => (flg & F.Invert) != 0;
        set => Set(nameof(Invert), ref flg, (F)(value ? flg | F.Invert : (flg & ~F.Invert)));
      }



      public override void Read(Stream s) {
        Name = s.str(8);
        // The name is taken from eight bytes and the following byte is skipped, then the flags and
        // the one-byte output code are read.
        s.b();
        flg = (F) s.b();
        output.Read(s);
        lat = s.i();
        lon = s.i();
        // Coordinates outside ±90° for latitude and ±180° for longitude, in 1e-7 degree units, are
        // replaced by fixed values instead of being rejected.
        if (lat < -900000000 || lat > 900000000) lat = 990000000;
        if (lon < -1800000000 || lon > 1800000000) lon = 1800000000;
        czeni = s.f();
        addLo = (short) s.w();
        addHi = (short) s.w();
        rise.Read(s);
        set.Read(s);
      }

      public override void Prepare(ref int off) {
        // The offset is first adjusted through PrepareAdjust4. The record then takes RAW.SIZE
        // bytes.
        PrepareAdjust4(ref off);
        off += 32;
      }

      public override void Write(Stream s) {
        s.b(OID.SUN_RISE)
          .str(name, 9);
        s.b(flg);
        // The output is written as a single code byte, between the flags and the 4-byte latitude,
        // which matches RAW's output field.
        output.Write(s);
        s.i(lat)
          .i(lon);
        s.f(czeni);
        s.w(addLo)
          .w(addHi);
        rise.Write(s);
        set.Write(s);
      }
    }
  }
}
