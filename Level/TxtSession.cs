/*
 * Text commands that open a terminal session and log in. Each matches replies by text in Accepts
 * and reports through ProcessAccepts. A failure reply still counts as the answer, with rx.conf
 * recording the outcome. Unrelated lines return false and are not taken as the answer.
 */
using System;
using Solvario;

namespace Level
{
public class TxtGetTerminal : TxtPacket
{
  public TxtGetTerminal() : base("atd*001") { }

  public override bool Accepts(Packet rx)
  {
    TxtPacket txr = rx as TxtPacket;
    if (txr == null) return false;
    string str = txr.text;
    // Case-insensitive. CONNECT and the three denial texts all answer the request and leave conf
    // unchanged.
    if (str.Equals("CONNECT",	     StringComparison.OrdinalIgnoreCase) ||
	str.Equals("DENIED",	     StringComparison.OrdinalIgnoreCase) ||
	str.Equals("Login denied",   StringComparison.OrdinalIgnoreCase) ||
	str.Equals("Access denied",  StringComparison.OrdinalIgnoreCase)) return ProcessAccepts(rx, true);
    // ERROR also answers the request, but marks the received packet False.
    if (str.Equals("ERROR", StringComparison.OrdinalIgnoreCase)) {
      rx.conf = PacketCode.False;
      return ProcessAccepts(rx, true);
    }
    return false;
  }

  public	TxtGetTerminal(TxtGetTerminal	src) : base(src)  {	 }
  public override Packet Clone() { return new TxtGetTerminal(this); }
}
public class TxtLogin : TxtPacket
{
  /// <summary>
  /// The command is "login " followed by the given or default argument.
  /// </summary>
  public TxtLogin(string psw = "<password>") : base("login " + psw) { }

  public override bool Accepts(Packet rx)
  {
    TxtPacket txr = rx as TxtPacket;
    if (txr == null) return false;
    string str = txr.text;
    if (str.Equals("WELCOME",    StringComparison.OrdinalIgnoreCase) ||
	str.Equals("Login done", StringComparison.OrdinalIgnoreCase)) return ProcessAccepts(rx, true);
    // Denial replies answer the request with conf set to Denied, whereas TxtGetTerminal leaves
    // conf as it is for these.
    if (str.Equals("DENIED",	    StringComparison.OrdinalIgnoreCase) ||
	str.Equals("Login denied",  StringComparison.OrdinalIgnoreCase) ||
	str.Equals("Access denied", StringComparison.OrdinalIgnoreCase))     { rx.conf = PacketCode.Denied;
					    return ProcessAccepts(rx, true);  }
    return false;
  }

  public	TxtLogin(TxtLogin    src) : base(src)  {  }
  public override Packet Clone()    {  return new TxtLogin(this);  }
}
}
