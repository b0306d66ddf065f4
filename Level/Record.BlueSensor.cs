using System;
using System.Runtime.InteropServices;
using Solvario;

namespace Level
{
  public partial class Record
  {
    public partial class Blue
    {
      public partial class Sensor
      {
        /// <summary>
        /// Reads one sensor at data[at]: mac, rssi, type, dlen and dlen bytes (at most the 23 the
        /// view holds); at moves past the whole sensor.
        /// </summary>
        public unsafe Sensor(byte[] data, ref int at)
        {
          int n = Math.Min(Math.Min(data.Length - at, Marshal.SizeOf(typeof(RawData))), at + 8 < data.Length ? 9 + data[at + 8] : 9);
          fixed (RawData* r = &raw) { byte* p = (byte*)r; for (int i = 0; i < n; i++) p[i] = data[at + i]; }
          at += at + 8 < data.Length ? 9 + data[at + 8] : data.Length - at;
        }

        public override unsafe string ToString()
        {
          using (var g = sbc.Get()) {
            fixed (RawData* r = &raw) {
              g.Invariant($"{r->mac[5]:X2}:{r->mac[4]:X2}:{r->mac[3]:X2}:{r->mac[2]:X2}:{r->mac[1]:X2}:{r->mac[0]:X2} {r->rssi}dBm {r->type:X2}:");
              for (int i = 0; i < r->dlen && i < 23; i++) g.Append(r->data[i].ToString("X2"));
            }
            return g.ToString();
          }
        }
      }
    }
  }
}
