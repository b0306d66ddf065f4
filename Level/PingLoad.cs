/*
 * Decodes and encodes a ping record: a fixed head with time, position, speed, course, io and
 * tacho, then optional sections that Parse fills only as far as the payload reaches. Build writes
 * the same sections back and stops where a marker shows one absent: hasReportState for the block
 * inherited from ReportState, a NaN pwr1 for the power and GSM block, and a null imsi for the
 * identity strings. Those strings travel as packed nibbles through bcd2str and str2bcd.
 */
using System;
using System.Text;
using System.IO;
using Solvario;

namespace Level
{
  public class PingLoad: ReportState
  {
    public DateTime time;
    public bool     valid;
    public bool     hasReportState;
    public byte     io;
    public byte     signal;
    public double   lat;
    public double   lon;
    public float    speed;
    public float    course;
    public UInt32   tacho;
    public float    pwr1;
    public float    pwr2;
    public UInt16   lac;
    public UInt16   bts;
    public UInt32   groups;
    public UInt32   markers;
    public UInt32   oper;
    public byte     battperc;
    public byte     reg;
    public UInt16   alt;
    public string   imsi;
    public string   scid;

    public PingLoad() { }

    public PingLoad(PingLoad src)
    {
      pdata = src.pdata;
      Parse(src.PayData);
    }
    public override void Parse(byte[] data)
    {
      time = Packet.ConvertP2Time(ARR.bigu(data, 0));
      Int32 lat32 = ARR.big3i(data, 4);
      Int32 lon32 = ARR.big3i(data, 7);
      // The valid flag makes the raw value negative. When bit 22 is clear, the mask keeps the low
      // 23 bits, so a flagged positive latitude becomes positive again.
      valid = lat32 < 0;
      if(valid && ((uint)(lat32 & 0x00400000))==0)
        lat32 &= 0x007fffff;
      // One unit is 2.5e-5 degree, so a raw 2000000 gives 50.0.
      lat     = lat32 * 2.5e-5;
      lon     = lon32 * 2.5e-5;
      speed   = ARR.getb(data, 10);
      // Course comes in two-degree steps: a byte of 90 means 180 degrees, and Build halves it
      // back.
      course  = (uint)(ARR.getb(data, 11) << 1);
      io      = ARR.getb(data, 12);
      tacho   = ARR.bigu(data, 13);
      begin   = ARR.bigu(data, 17);
      end     = ARR.bigu(data, 21);
      count   = ARR.bigu(data, 25);
      hasReportState = data.Length >= 25;
      pwr2 = pwr1 = Single.NaN;
      if(data.Length <= 29) return;
      pwr1        = ARR.bigw(data, 29) * .01f;
      pwr2        = ARR.bigw(data, 31) * .01f;
      lac         = ARR.bigw(data, 33);  bts = ARR.bigw(data, 35);  signal = ARR.getb(data, 37);
      groups      = ARR.bigu(data, 38);
      markers     = ARR.bigu(data, 42);
      battperc    = ARR.getb(data, 46);
      // Three bytes carry reg in the top four bits and oper in the low 20, so 0x312345 yields reg
      // 3 and oper 0x12345.
      UInt32 o    = ARR.big3u(data, 47);  reg = (byte)(o >> 20);   oper = o & 0x000FFFFF;
      alt         = ARR.bigw(data, 50);
      if(data.Length <= 52) return;
      StringBuilder sb = new StringBuilder();
      imsi = bcd2str(data, 52, 8, sb);  scid = bcd2str(data, 60, 12, sb);
    }
    public override void Build(Stream s)
    {
      ARR.bigu(s, Packet.ConvertP2Time(time));
      Level.Record.LatLon.BuildLatLonValid(s, valid, lat, lon);
      s.b((byte)speed).b((byte)(course*.5));
      s.b(io).bigu(tacho);
      if (!hasReportState)  return;
      s.bigu(begin).bigu(end).bigu(count);
      if (Single.IsNaN(pwr1))  return;
      s.bigw((UInt16)(pwr1*100)).bigw((UInt16)(pwr2*100));
      s.bigw(lac).bigw(bts).b(signal);
      s.bigu(groups).bigu(markers);
      s.b(battperc).big3(oper | ((UInt32)reg << 20));
      s.bigw(alt);
      if (imsi == null)  return;
      ARR.Write(s, str2bcd(imsi, false, null, 0, 8));  ARR.Write(s, str2bcd(scid, false, null, 0, 12));
    }
    public override string ToString()
    {
      if(!Single.IsNaN(pwr1))
        return STR.Invariant("{0:yyyy-MM-dd HH:mm:ss} {6:X2} {2:F6}°{1} {3:F6}°{1} {4:F1} km/h {5:F0}° {7:F3} km {8:X}-{9:X}#{10:D}\n{11:F2}V/{12:F2}V/{13}% bts:{14:X4}:{15:X4} sq:{16} op:{17} reg:{18} imsi:{19} scid:{20}", time, valid ? "" : "?", lat, lon, speed, course, io, tacho*.001, begin, end, count, pwr1, pwr2, battperc, lac, bts, signal, oper, Status.GsmRegStr(reg), imsi ?? "?", scid ?? "?");
      return STR.Invariant("{0:yyyy-MM-dd HH:mm:ss} {6:X2} {2:F6}°{1} {3:F6}°{1} {4:F1} km/h {5:F0}° {7:F3} km {8:X}-{9:X}#{10:D}", time, valid ? "" : "?", lat, lon, speed, course, io, tacho*.001, begin, end, count);
    }

    /// <summary>
    /// Turns packed nibbles into text, high nibble first, and stops at an 0xF nibble, after n bytes
    /// or at the array end. Nibbles 0xE, 0xD, 0xC and 0xB become +, D, * and #, but a first byte of
    /// 0xBF gives a minus sign; bytes 12 3F give 123.
    /// </summary>
    public static string bcd2str(byte[] data, int i, int n, StringBuilder sb = null)
    {
      if(sb == null) sb = new StringBuilder();
      sb.Length = 0;
      n = Math.Min(i + n, data.Length);
      while(i < n)
      {
        byte b = data[i++],  v = (byte)(b >> 4);
        b &= 0xF;
        if(v < 10)    sb.Append((char)(v + '0'));
        else if(v==0xF) break;
        else if(v==0xE) sb.Append('+');
        else if(v==0xD) sb.Append('D');
        else if(v==0xC) sb.Append('*');
        else if(v==0xB) sb.Append(b==0xF && sb.Length==0 ? '-' : '#');
        else            sb.Append('?');
        if(b < 10)    sb.Append((char)(b + '0'));
        else if(b==0xF) break;
        else if(b==0xE) sb.Append('+');
        else if(b==0xD) sb.Append('D');
        else if(b==0xC) sb.Append('*');
        else if(b==0xB) sb.Append('#');
        else            sb.Append('?');
      }
      return sb.ToString();
    }
    /// <summary>
    /// Packs text into nibbles, high first, skips characters that have no code, and pads the rest
    /// of the n bytes with 0xFF. Without a buffer it allocates n bytes, or half the string length
    /// rounded up when n is not positive; 123 becomes 12 3F.
    /// </summary>
    public static byte[] str2bcd(string s, bool phone=false, byte[] buf=null, int i=0, int n=-1)
    {
      if(buf == null) buf = new byte[n <= 0 ? (s.Length + 1) >> 1 : n];
      if(n < 0)  n = buf.Length;
      else       n += i;
      int pos = 0;
      int second = phone ? -1 : 1;
      while(i < n && pos < s.Length)
      {
        char c = s[pos++];
        byte b;
        // second is -1 only before the first nibble, so the phone codes apply to the first
        // character alone: a leading 00 becomes + and a lone - becomes 0xB.
        if(second < 0 && c=='0' && pos < s.Length && s[pos]=='0')  { b=0xE;  pos++; }  // '00' == '+'
        else if(second < 0 && (c=='D' || c=='d'))  b=0xD;
        else if(second < 0 && c=='-' && pos==s.Length)  b=0xB;
        else if(c >= '0' && c <= '9')  b = (byte)(c - '0');
        else if(c=='?')  b=0xA;
        else if(c=='#')  b=0xB;
        else if(c=='*')  b=0xC;
        else if(c=='+')  b=0xE;
        else continue;
        if(second == 0)
        {
          second = 1;
          buf[i++] &= (byte)(b | 0xF0);
        }
        else
        {
          second = 0;
          buf[i] = (byte)((b << 4) | 0xF);
        }
      }
      if(second == 0) i++;
      while(i < n)
        buf[i++] = 0xFF;
      return buf;
    }
  }
}
