/*
 * Text commands that open firmware-update or GPS access sessions, each deciding in Accepts which
 * received packet answers it. TxtGpsAccess and TxtLeonUpdate report through ProcessAccepts and
 * have copy constructors for Clone.
 */
using System;
using Solvario;

namespace Level
{
public class TxtGpsAccess : TxtPacket
{
  public TxtGpsAccess() : base("gpsa") { }

  public override bool Accepts(Packet rx)
  {
    // Any UBX frame counts as an answer; a text answer must be exactly "GPS" or start with '$'.
    if	(rx is UbxPacket) return ProcessAccepts(rx, true);
    TxtPacket txr = rx as TxtPacket;
    if (txr == null) return false;
    string str = txr.text;
    return ProcessAccepts(rx, str.Equals("GPS") || (str.Length > 0 && str[0] == '$'));
  }

  public	TxtGpsAccess(TxtGpsAccess    src) : base(src)  {  }
  public override Packet Clone()    {  return new TxtGpsAccess(this);  }
}
public class TxtLeonUpdate : TxtPacket
{
  public uint rate;

  public  TxtLeonUpdate()  : base("at+ufwupd=0") { }
  /// <summary>
  /// Rate 0 sends the same command as the parameterless form; otherwise the rate is appended, e.g.
  /// 115200 gives at+ufwupd=0,115200.
  /// </summary>
  public  TxtLeonUpdate (uint rate) : base	    (rate == 0 ? "at+ufwupd=0" : STR.Invariant("at+ufwupd=0,{0}", rate))  { this.rate = rate; }
  public override bool	Accepts(Packet rx)
  {
    TxtPacket txr = rx as TxtPacket;
    // An XModem packet is accepted directly, without ProcessAccepts.
    if (txr == null) return rx is XModemPkt;
    string str = txr.text;
    return ProcessAccepts(rx, str.StartsWith("+UFWUPD:", StringComparison.OrdinalIgnoreCase) ||
			      str.StartsWith("+NFWUPD:", StringComparison.OrdinalIgnoreCase));
  }
  public	TxtLeonUpdate(TxtLeonUpdate  src) : base(src)  {  }
  public override Packet Clone()    {  return new TxtLeonUpdate(this);  }
}
public class TxtQFota : TxtPacket
{
  /// <summary>
  /// A size of 1024 gives at+qfotadl="COM:",1024.
  /// </summary>
  public TxtQFota(int size) : base(FormattableString.Invariant($"at+qfotadl=\"COM:\",{size}")) {}

  /// <summary>
  /// Only the exact, case-sensitive text CONNECT is accepted.
  /// </summary>
  public override bool Accepts(Packet rx)	=> rx is TxtPacket txt && txt.text == "CONNECT";
}
}
