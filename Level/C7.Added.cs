using System;
using System.ComponentModel;
using Solvario;
namespace Level {
  public partial class C7 {
    /// <summary>Bits of geFlags (record options of the G-sensor events).</summary>
    internal static class GE { public const byte RecMore = 0x01, ZProtRec = 0x02; }
    event EventHandler INamed.NameChanged { add { } remove { } }
    public partial class Ref<T> {
      /// <summary>The reference shows its target's name, so it changes with the target's.</summary>
      event EventHandler INamed.NameChanged { add { if (obj is Named n) n.NameChanged += value; } remove { if (obj is Named n) n.NameChanged -= value; } }
    }
    public partial class RefList { public partial struct Ref {
      string INamed.Name { get => Name; set => throw new NotSupportedException(); }
      event EventHandler INamed.NameChanged { add { } remove { } }
    } }
    public partial class UserText { event EventHandler INamed.NameChanged { add { } remove { } } }
    public unsafe partial struct MAC {
      /// <summary>Parses "AA:BB:CC:DD:EE:FF" (also '-' or no separators).</summary>
      public MAC(string s) { this = default(MAC); var h = s.Replace(":", "").Replace("-", "").Trim(); if (h.Length != 12) throw new FormatException("Bad MAC '" + s + "'"); fixed (byte* p = mac) for (int i = 0; i < 6; i++) p[i] = Convert.ToByte(h.Substring(i * 2, 2), 16); }
      public MAC(System.IO.Stream s) { this = default(MAC); fixed (byte* p = mac) for (int i = 0; i < 6; i++) p[i] = ARR.b(s); }
      public void Write(System.IO.Stream s) { fixed (byte* p = mac) for (int i = 0; i < 6; i++) ARR.b(s, p[i]); }
      internal byte Get(int i) { fixed (byte* p = mac) return p[i]; }
      internal void Put(int i, byte v) { fixed (byte* p = mac) p[i] = v; }
      public bool Equals(MAC other) { fixed (byte* p = mac) for (int i = 0; i < 6; i++) if (p[i] != other.mac[i]) return false; return true; }
      public override int GetHashCode() { int h = 0; fixed (byte* p = mac) for (int i = 0; i < 6; i++) h = h * 31 + p[i]; return h; }
      public override string ToString() { var sb = new System.Text.StringBuilder(17); fixed (byte* p = mac) for (int i = 0; i < 6; i++) { if (i > 0) sb.Append(':'); sb.Append(p[i].ToString("X2")); } return sb.ToString(); }
    }
    public unsafe partial struct MacRange {
      /// <summary>Parses "AA:BB:CC:DD:EE:FF" or "AA:BB:CC:DD:EE:FF+N" (N more addresses after the first).</summary>
      public MacRange(string s) { this = default(MacRange); int i = s.IndexOf('+'); var m = new MAC(i < 0 ? s : s.Substring(0, i)); rng = i < 0 ? (ushort)0 : ushort.Parse(s.Substring(i + 1).Trim()); fixed (byte* p = mac) for (int j = 0; j < 6; j++) p[j] = m.Get(j); }
      public MacRange(System.IO.Stream s) { this = default(MacRange); fixed (byte* p = mac) for (int i = 0; i < 6; i++) p[i] = ARR.b(s); rng = ARR.w(s); }
      public void Write(System.IO.Stream s) { fixed (byte* p = mac) for (int i = 0; i < 6; i++) ARR.b(s, p[i]); ARR.w(s, rng); }
      public MAC Mac { get { var m = new MAC(); fixed (byte* p = mac) for (int i = 0; i < 6; i++) m.Put(i, p[i]); return m; } }
      public bool Equals(MacRange other) => rng == other.rng && Mac.Equals(other.Mac);
      public override int GetHashCode() => Mac.GetHashCode() ^ rng;
      public override string ToString() => rng == 0 ? Mac.ToString() : Mac.ToString() + "+" + rng.ToString();
    }
    public partial class PidRegul {
      /// <summary>Which optional fields follow in the image record (Prepare recomputes them).</summary>
      [Flags]
      public enum F : ushort { P = 1, I = 2, D = 4, DiffMax = 8, DiffMin = 0x10, AccuMax = 0x20, AccuMin = 0x40 }
      /// <summary>A scripted set point of the simulation: value from the step time on.</summary>
      public struct SetPair { public int time; public float value; }
      public partial class Editor { public partial class Dialog {
        /// <summary>Which traces of the simulation the view shows.</summary>
        public enum V : byte { All, SetPoint, Feed, Output }
        /// <summary>Tuning dialog: the simulated response of the regulator with editable Kp, Ki and Kd; OK takes them over.</summary>
        public Dialog(C7.PidRegul item) {
          pid = item; vsel = V.All;
          Text = Lang.cz ? "PID regulátor: " + item.Name : "PID Regulator: " + item.Name;
          ClientSize = new System.Drawing.Size(640, 400);
          view = new View(item) { Dock = System.Windows.Forms.DockStyle.Fill };
          view.Reload();
          var bar = new System.Windows.Forms.FlowLayoutPanel { Dock = System.Windows.Forms.DockStyle.Bottom, Height = 32 };
          bar.Controls.Add(Field("Kp", view.Kp, v => view.Kp = v)); bar.Controls.Add(Field("Ki", view.Ki, v => view.Ki = v)); bar.Controls.Add(Field("Kd", view.Kd, v => view.Kd = v));
          var ok = new System.Windows.Forms.Button { Text = "OK", DialogResult = System.Windows.Forms.DialogResult.OK };
          var cancel = new System.Windows.Forms.Button { Text = Lang.cz ? "Storno" : "Cancel", DialogResult = System.Windows.Forms.DialogResult.Cancel };
          bar.Controls.Add(ok); bar.Controls.Add(cancel); AcceptButton = ok; CancelButton = cancel;
          Controls.Add(view); Controls.Add(bar);
        }
        System.Windows.Forms.Control Field(string label, float value, Action<float> set) {
          var box = new System.Windows.Forms.TextBox { Width = 70, Text = value.ToString(System.Globalization.CultureInfo.InvariantCulture) };
          box.TextChanged += (s, e) => { if (!update && float.TryParse(box.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v)) set(v); };
          var p = new System.Windows.Forms.FlowLayoutPanel { AutoSize = true, Margin = new System.Windows.Forms.Padding(0) };
          p.Controls.Add(new System.Windows.Forms.Label { Text = label, AutoSize = true, Padding = new System.Windows.Forms.Padding(0, 6, 0, 0) }); p.Controls.Add(box);
          return p;
        }
      } }
    }
    public partial class TimeSwitch {
      /// <summary>Schedule type; it sets the size of the bit array (see ByteSizeForMode). The order gives the stored values.</summary>
      [TypeConverter(typeof(FireEnum))]
      public enum MODE : byte {
        [Display("Day, step 1 hour", "Denní, krok 1 hodina", "1h")] Hour,
        [Display("Day, step 30 minutes", "Denní, krok 30 minut", "30m")] Half,
        [Display("Day, step 15 minutes", "Denní, krok 15 minut", "15m")] Fifteen,
        [Display("Day, step 10 minutes", "Denní, krok 10 minut", "10m")] Ten,
        [Display("Week, step 1 hour", "Tydenní, krok 1 hodina", "week")] Week,
        [Display("Day of Week", "Den týdne", "dow")] DayOfWeek,
        [Display("Day of Month", "Den měsíce", "dom")] DayOfMonth,
        [Display("Day of Year", "Den v roce", "date")] Date,
        [Display("Month", "Měsíc", "month")] Month,
      }
      /// <summary>Low two bits: value after reset (Logic.I), then Active 0x04 and Invert 0x08.</summary>
      [Flags]
      public enum F : byte { Lo = 0, Hi = 1, Tri = 2, Silent = 3, Active = 4, Invert = 8 }
    }
    /// <summary>Menu order of the device types in DeviceList (XmlItem indexes).</summary>
    internal static class Tb {
      public const int NrfCard = 0, Button = 1, Button2 = 2, Beacons = 3, Bht2 = 4, BleFuel = 5, BleDoor = 6, BleEyeS = 7, Bht3 = 8, BleFlt = 9, Thermo = 10, QuadAnalog = 11, BatMonitor = 12;
    }
  }
}
namespace Level {
  /// <summary>The C7 transmit mode byte: 3 for meiga, 1 for udp, 2 for the standard NG/tcp (read back in C7.Read).</summary>
  public static class C7ProtocolExt {
    public static bool fire(this PROTOCOL p) => p == PROTOCOL.meiga;
    public static bool teltonika(this PROTOCOL p) => p == PROTOCOL.udp;
  }
}
