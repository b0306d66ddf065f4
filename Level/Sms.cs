/*
 * Models an SMS as plain fields (addresses, time, concatenation numbers) plus a fixed 196-byte PDU
 * struct whose overlapping fields map the wire layout by offset. Build clears a PDU and fills the
 * submit type, destination, optional service centre and, for multi-part messages, a concatenation
 * header. Raw routes Build through its own stored PDU copy. Parse turns a parsed PDU into Text or
 * Raw by its data coding alphabet. Constructors taking a PDU run From on it in the base
 * constructor, and Raw and Text run From again.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Solvario;

namespace Level
{
public abstract unsafe partial class Sms : EventArgs
{
  static public Encoding GSM7	= GsmEncoding.GSM7;

  public string			addr;
  public string			smsc;
  public DateTime		time;
  public byte			cid, ctn, cix, idx;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe partial struct PDU
  {
    /// <summary>
    /// Offsets: 0–11 service-centre address (length, format, 10 digit bytes), 12 type, 13 message
    /// reference, 14–25 destination address, 26 pid, 27 dcs, 28–34 validity period or timestamp, 35
    /// user data length, user data from 36.
    /// </summary>
    [FieldOffset(0)] public fixed byte smsc[addrSize];
    [FieldOffset(0)] public fixed byte raw[SIZE];
    [FieldOffset(0)] public byte	 smscLen;
    [FieldOffset(1)] public byte	 smscFmt;
    [FieldOffset(2)] public fixed byte smscDgt[10];
    [FieldOffset(12)] public byte	 type;
    [FieldOffset(13)] public byte	 mr;
    [FieldOffset(14)] public fixed byte addr[addrSize];
    [FieldOffset(14)] public byte	 addrLen;
    [FieldOffset(15)] public byte	 addrFmt;
    [FieldOffset(16)] public fixed byte addrDgt[10];
    [FieldOffset(26)] public byte	 pid;
    [FieldOffset(27)] public byte	 dcs;
    [FieldOffset(28)] public byte	 vpr;
    /// <summary>
    /// vpr, scts and vp all start at offset 28; vpr is just the first of those bytes.
    /// </summary>
    [FieldOffset(28)] public fixed byte scts[tsSize];
    [FieldOffset(28)] public fixed byte vp[7];
    [FieldOffset(35)] public byte	 len;
    /// <summary>
    /// hdr through cix overlay the first six user-data bytes as a concatenation header, so cdta at
    /// 42 starts right after it.
    /// </summary>
    [FieldOffset(36)] public byte	 hdr;
    [FieldOffset(37)] public byte	 iei;
    [FieldOffset(38)] public byte	 iel;
    [FieldOffset(39)] public byte	 cid;
    [FieldOffset(40)] public byte	 ctn;
    [FieldOffset(41)] public byte	 cix;
    [FieldOffset(42)] public fixed byte cdta[max7con];
    /// <summary>
    /// data runs from 36 to 196, so 36 + max7bit equals SIZE exactly; cdta ends at 42 + 153 = 195.
    /// </summary>
    [FieldOffset(36)] public fixed byte data[max7bit];

    public const int SIZE = 196;
    public const int bufsize = 172;

    public const int max7bit = 160;
    /// <summary>
    /// A 6-byte header takes 48 bits, which costs 7 septets, so a concatenated 7-bit part holds 160
    /// − 7 = 153; the 8-bit limit drops the same 6 bytes (134), which holds 67 two-byte units.
    /// </summary>
    public const int max7con = 153;
    public const int max8bit = 140;
    public const int max8con = 134;
    public const int max16bit = 70;
    public const int max16con = 67;

    public const int addrSize = 12;
    public const int tsSize = 7;

    /// <summary>
    /// Masks and values for the type byte: MT selects the direction bits, VP the validity-format
    /// bits, and SR, UDH and RP are single flags.
    /// </summary>
    public const byte MT		= 0x03;
    public const byte DELIVER		= 0x00;
    public const byte SUBMIT		= 0x01;
    public const byte MMS		= 0x04;

    public const byte VP		= 0x18;
    public const byte VPO		= 0x00;
    public const byte VPR		= 0x10;
    public const byte VPE		= 0x08;
    public const byte VPA		= 0x18;
    public const byte SR		= 0x20;
    public const byte UDH		= 0x40;
    public const byte RP		= 0x80;

    /// <summary>
    /// Masks and values for the dcs byte; ALPH selects the alphabet bits that Parse uses to choose
    /// Text or Raw.
    /// </summary>
    public const byte MCLS	  = 0x03;
    public const byte ALPH	  = 0x0C;
    public const byte TEXT	  = 0x00;
    public const byte DATA	  = 0x04;
    public const byte UCS2	  = 0x08;
    public const byte CGRP	  = 0xF0;
    public const byte CGMC	  = 0x10;
    public const byte CGEN	  = 0x00;
    public const byte CCOM	  = 0x20;
    public const byte CDTA	  = 0xF0;

    /// <summary>
    /// As in the GSM relative validity period, a value minus its range's offset counts that range's
    /// unit: VPDEFAULT 170 − 166 = 4 days.
    /// </summary>
    public const byte VP5Mmin	=    0;
    public const byte VP5Mmax	=  143;
    public const int  VP5Moff	=   -1;
    public const byte VP30Mmin	=  144;
    public const byte VP30Mmax	=  167;
    public const int  VP30Moff	=  119;
    public const byte VPDAYmin	=  168;
    public const byte VPDAYmax	=  196;
    public const int  VPDAYoff	=  166;
    public const byte VPWEEKmin	=  197;
    public const byte VPWEEKmax	=  255;
    public const int  VPWEEKoff	=  192;
    public const byte VPDEFAULT	=  170;

    public const int BadType	= -1;
    public const int BadLen	= -2;
    public const int BadAddr	= -3;
    public const int BadSmsc	= -4;
    public const int BadHdr	= -5;

    /// <summary>
    /// Both overloads call clear before setting type; the second also sets the destination and
    /// ignores setAddr's result.
    /// </summary>
    public static void init(PDU* me, byte type)
    {
      clear(me);
      me->type = type;
    }
    public static void init(PDU* me, byte type, string addr)
    {
      clear(me);
      me->type = type;
      setAddr(me, addr);
    }

    public static void setScts(PDU* me)	{ setScts(me, DateTime.UtcNow); }

    /// <summary>
    /// Writes an address as length byte, format byte and packed digits. The length is the digit
    /// count, not the byte count.
    /// </summary>
    public static bool buildAddr(byte* dst, char* str)
    {
      // The length byte is reserved first and filled in at the end.
      byte* blen = dst;	*dst++ = 0;
      // Leading spaces and control characters are skipped. A blank or empty string leaves length 0
      // and returns false.
      for (	   ; *str != 0 && *str <= ' ';	  str++) ;
      if  (*str == 0) return false;

      *dst = 0x91;
      if (*str == '+') str++;
      else if (str[0] == '0' && str[1] == '0') str += 2;
      else *dst = 0x81;

      dst++;
      int n = 0;
      // At most 22 digits fit in the 11 bytes after the format byte. Non-digits are skipped
      // without being counted.
      for (	   ;   n < 2 * addrSize - 2;	      str++) {
	char c = *str; if (c == 0) break;
	if (c < '0' || c > '9') continue;
	// Even-position digits fill the low nibble; odd ones go into the high nibble and dst advances.
	// The byte cast keeps only the digit's low four bits.
	if ((n & 1) == 0) *dst = (byte)( c & 0x0F);
	else *dst++ |= (byte)(c	   << 4);
	n++;
      }
      // An odd count pads the final high nibble with 0xF, so "+123" becomes 03 91 21 F3.
      if ((n & 1) != 0) *dst |= 0xF0;
      *blen = (byte)n;

      return true;
    }

    /// <summary>
    /// Up to 160 bytes is one part. Longer input is cut every 153 bytes, and a cut moves back one
    /// byte if it would end a part on an escape byte. Example: 300 bytes cut at 153, then 306
    /// passes the end, giving 2 parts.
    /// </summary>
    public static int split7cnt(byte[] all)
    {
      int ret = 1;
      if (all.Length > max7bit)
	for (int at = 0;;) {
	  if ((at += max7con) >= all.Length) break;
	  if (all[at - 1] == GsmEncoding.Escape) at--;
	  ret++;
	}
      return ret;
    }
    /// <summary>
    /// Returns where the part starting at at ends, with the same escape rule; the last part ends at
    /// all.Length.
    /// </summary>
    public static int split7at(byte[] all, int at)
    {
      if ((at += max7con) >= all.Length) return all.Length;
      if (all[at - 1] == GsmEncoding.Escape) at--;
      return at;
    }
  }

  public class Raw : Sms
  {
    /// <summary>
    /// The stored PDU sits inside a heap object, so each pointer use pins it with fixed.
    /// </summary>
    public PDU pdu;

    public Raw() {}
    /// <summary>
    /// base(pdu) runs From on the caller's PDU; the body copies it into this.pdu and runs From
    /// again on the copy.
    /// </summary>
    public unsafe Raw(PDU* pdu)    : base(pdu)	    { fixed (PDU* p = &this.pdu) { ARR.copy(pdu, p, sizeof(PDU)); From(p); } }
    /// <summary>
    /// base.Build rewrites this.pdu, and the whole struct is then copied into the caller's buffer.
    /// </summary>
    public override unsafe void Build(PDU* pdu) { fixed (PDU* p = &this.pdu) { base.Build(p); ARR.copy(p, pdu, sizeof(PDU)); } }
  }
  public class Text : Sms
  {
    public	string text;

    public	Text() {}
    public	Text (string addr, string text)	    { this.addr = addr; this.text = text; }
    /// <summary>
    /// After From, the text is decoded from the PDU; Parse picks this for TEXT and UCS2 coding.
    /// </summary>
    public unsafe Text(PDU* pdu)    : base(pdu){ From(pdu); text = PDU.getText(pdu); }
  }

  /// <summary>
  /// The out struct is pinned so its address can be passed to the pointer overload.
  /// </summary>
  public	       unsafe void Build(out PDU pdu) { fixed (PDU* p = &pdu) Build(p); }

  /// <summary>
  /// Always builds a SUBMIT. DBG.Verify wraps the address results, and a null smsc skips setSmsc.
  /// </summary>
  public virtual unsafe void Build(PDU* pdu)
  {
    PDU.clear(pdu);
    pdu->type = PDU.SUBMIT;
    DBG.Verify(PDU.setAddr(pdu, addr));
    if (smsc != null)
      DBG.Verify(PDU.setSmsc(pdu, smsc));
    // With more than one part, the UDH flag is set and a 5-byte header (iei, iel, cid, ctn, cix)
    // with iel 3 goes at the start of user data.
    if (ctn > 1) {
      pdu->type = PDU.UDH | PDU.SUBMIT;
      pdu->hdr	= 5;
      pdu->iel	= 3;
      pdu->cid	= cid;
      pdu->ctn	= ctn;
      pdu->cix	= cix;
    }
  }

  public static unsafe Sms Parse(PDU* pdu)
  {
    // TEXT and UCS2 give a Text; DATA and the remaining alphabet value give a Raw.
    byte alph = (byte)(pdu->dcs & PDU.ALPH);
    if (alph == PDU.TEXT || alph == PDU.UCS2) return new Text(pdu);
    return new Raw(pdu);
  }
  public static unsafe Sms Parse(byte[] raw)
  {
    // The PDU exists only on the stack for this call; raw stays pinned while PDU.parse fills it
    // and the result object is built.
    PDU* pdu = stackalloc PDU[1];
    fixed (byte* p = raw) {  PDU.parse(pdu, p);
			     return Parse(pdu);		}
  }

  public unsafe Sms(PDU* pdu) {	 From(pdu); }
  protected	Sms() {}
}
}
