using System;
using System.Text;

namespace Level
{
public abstract unsafe partial class Sms
{
  /// <summary>
  /// GSM 03.40 PDU codec on the unpacked PDU layout: addresses hold the digit count, the type of
  /// number and the swapped BCD digits (as buildAddr makes them), 7-bit user data holds one septet
  /// a byte after the header octets, 8-bit and UCS2 data hold the octets.
  /// </summary>
  public unsafe partial struct PDU
  {
    public static void clear(PDU* me)	{ byte* p = me->raw; for (int i = 0; i < SIZE; i++) p[i] = 0; }

    public static bool setAddr(PDU* me, string addr)	{ if (addr == null) return false; fixed (char* s = addr) return buildAddr(me->addr, s); }
    public static bool setSmsc(PDU* me, string smsc)	{ if (smsc == null) return false; fixed (char* s = smsc) return buildAddr(me->smsc, s); }

    static byte bcd(int v)		{ return (byte)(((v % 10) << 4) | ((v / 10) % 10)); }
    static int  dcb(byte b)		{ return (b & 0x0F) * 10 + (b >> 4); }

    /// <summary>Service centre time stamp: swapped BCD YY MM DD hh mm ss and zone 0 (UTC).</summary>
    public static void setScts(PDU* me, DateTime t)
    {
      t = t.ToUniversalTime();
      byte* s = me->scts;
      s[0] = bcd(t.Year % 100); s[1] = bcd(t.Month); s[2] = bcd(t.Day);
      s[3] = bcd(t.Hour); s[4] = bcd(t.Minute); s[5] = bcd(t.Second); s[6] = 0;
    }
    /// <summary>The time stamp as UTC: the zone (quarter hours, sign in bit 3) is taken off.</summary>
    public static DateTime getScts(PDU* me)
    {
      byte* s = me->scts;
      int mo = dcb(s[1]), dd = dcb(s[2]);
      if (mo < 1 || mo > 12 || dd < 1 || dd > 31) return DateTime.MinValue;
      var t = new DateTime(2000 + dcb(s[0]), mo, dd, dcb(s[3]) % 24, dcb(s[4]) % 60, dcb(s[5]) % 60, DateTimeKind.Utc);
      int tz = dcb((byte)(s[6] & 0xF7)) * 15;
      return (s[6] & 0x08) != 0 ? t.AddMinutes(tz) : t.AddMinutes(-tz);
    }

    /// <summary>The address as text: '+' for international numbers, alphanumeric ones decoded.</summary>
    public static string getAddr(byte* a)
    {
      int n = a[0]; if (n == 0) return null;
      byte* d = a + 2;
      if ((a[1] & 0x70) == 0x50) {
	byte* u = stackalloc byte[24];
	int k = unpack(d, 0, n * 4 / 7, u);
	char* c = stackalloc char[24];
	return new string(c, 0, GsmEncoding.UnsafeChars(u, k, c));
      }
      var sb = new StringBuilder(n + 1);
      if (a[1] == 0x91) sb.Append('+');
      for (int i = 0; i < n && i < 2 * addrSize - 4; i++) {
	int v = (i & 1) == 0 ? d[i >> 1] & 0x0F : d[i >> 1] >> 4;
	sb.Append(v < 10 ? (char)('0' + v) : "*#abc"[Math.Min(v - 10, 4)]);
      }
      return sb.ToString();
    }

    /// <summary>Unpacks cnt septets from src, starting at bit skip, one a byte into dst.</summary>
    static int unpack(byte* src, int skip, int cnt, byte* dst)
    {
      for (int i = 0; i < cnt; i++) {
	int bit = skip + i * 7;
	int v = src[bit >> 3] >> (bit & 7);
	if ((bit & 7) > 1) v |= src[(bit >> 3) + 1] << (8 - (bit & 7));
	dst[i] = (byte)(v & 0x7F);
      }
      return cnt;
    }

    /// <summary>Reads an address field: smsc counts octets, the others count digits.</summary>
    static int readAddr(byte* dst, byte* src, bool smsc)
    {
      int n = src[0];
      int octs = smsc ? n : (n + 1) / 2 + 1;
      if (octs == 0) return 1;
      if (octs > addrSize - 1) return BadAddr;
      for (int i = 0; i < octs; i++) dst[1 + i] = src[1 + i];
      if (smsc) { n = 2 * (octs - 1); if (octs > 1 && (src[octs] & 0xF0) == 0xF0) n--; }
      dst[0] = (byte)n;
      return 1 + octs;
    }

    /// <summary>
    /// Parses a received PDU (smsc, then SMS-DELIVER or SMS-SUBMIT) into me. Returns the octets read
    /// or BadType, BadLen, BadAddr, BadSmsc, BadHdr.
    /// </summary>
    public static int parse(PDU* me, byte* src)
    {
      clear(me);
      byte* p = src;
      int n = readAddr(me->smsc, p, true); if (n < 0) return BadSmsc; p += n;
      me->type = *p++;
      byte mt = (byte)(me->type & MT);
      if (mt != DELIVER && mt != SUBMIT) return BadType;
      if (mt == SUBMIT) me->mr = *p++;
      n = readAddr(me->addr, p, false); if (n < 0) return BadAddr; p += n;
      me->pid = *p++;
      me->dcs = *p++;
      if (mt == DELIVER) { for (int i = 0; i < tsSize; i++) me->scts[i] = *p++; }
      else if ((me->type & VP) == VPR) me->vpr = *p++;
      else if ((me->type & VP) != VPO) { for (int i = 0; i < 7; i++) me->vp[i] = *p++; }
      int len = me->len = *p++;
      bool sept = (me->dcs & ALPH) == TEXT;
      int hl = (me->type & UDH) != 0 ? p[0] + 1 : 0;
      if (sept) {
	if (len > max7bit) return BadLen;
	int hs = (hl * 8 + 6) / 7;
	if (hs > len) return BadHdr;
	for (int i = 0; i < hl; i++) me->data[i] = p[i];
	unpack(p, hs * 7, len - hs, me->data + hl);
	p += (len * 7 + 7) / 8;
      } else {
	if (len > max8bit) return BadLen;
	if (hl > len) return BadHdr;
	for (int i = 0; i < len; i++) me->data[i] = p[i];
	p += len;
      }
      return (int)(p - src);
    }

    /// <summary>The user text after the header: GSM 7-bit, UCS2 (big endian) or octets as chars.</summary>
    public static string getText(PDU* me)
    {
      int hl = (me->type & UDH) != 0 ? me->hdr + 1 : 0;
      byte alph = (byte)(me->dcs & ALPH);
      byte* d = me->data + hl;
      if (alph == TEXT) {
	int cnt = me->len - (hl * 8 + 6) / 7;
	if (cnt <= 0) return "";
	char* c = stackalloc char[max7bit];
	return new string(c, 0, GsmEncoding.UnsafeChars(d, cnt, c));
      }
      int len = me->len - hl;
      if (len <= 0) return "";
      var sb = new StringBuilder(len);
      if (alph == UCS2) for (int i = 0; i + 1 < len; i += 2) sb.Append((char)((d[i] << 8) | d[i + 1]));
      else for (int i = 0; i < len; i++) sb.Append((char)d[i]);
      return sb.ToString();
    }
  }

  /// <summary>Takes address, service centre, time stamp and the concatenation header from pdu.</summary>
  protected unsafe void From(PDU* pdu)
  {
    addr = PDU.getAddr(pdu->addr);
    smsc = PDU.getAddr(pdu->smsc);
    time = (pdu->type & PDU.MT) == PDU.DELIVER ? PDU.getScts(pdu) : DateTime.UtcNow;
    if ((pdu->type & PDU.UDH) != 0 && pdu->hdr >= 5 && pdu->iei == 0 && pdu->iel == 3) {
      cid = pdu->cid; ctn = pdu->ctn; cix = pdu->cix;
    }
  }
}

public partial class GsmEncoding
{
    public static unsafe char[] Chars(byte[] bytes)
    {
        if (bytes==null) throw new ArgumentNullException("bytes");
        char[] chars = new char[Count(bytes)];
        fixed (byte* b = bytes) fixed (char* c = chars) UnsafeChars(b, bytes.Length, c);
        return chars;
    }
    public static unsafe char[] Chars(byte[] bytes, int index, int count)
    {
        char[] chars = new char[Count(bytes,index,count)];
        fixed (byte* b = bytes) fixed (char* c = chars) UnsafeChars(b+index, count, c);
        return chars;
    }
}
}
