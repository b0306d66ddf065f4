/*
 * Carries one line of UTF-8 text as a packet, with text, raw and data describing the same bytes.
 * The constructors cover three cases: a line received from a link (marked Received), an outgoing
 * command (newline after it), and a received slice of a larger buffer. Each one sets the TEXT
 * service, text security and the TEXT name.
 */
using System;
using System.Text;
using Solvario;

namespace Level
{
public class TxtPacket : Packet
{
  /// <summary>
  /// Shared by all constructors, so changing it changes both decoding and encoding.
  /// </summary>
  static public Encoding ENC = Encoding.UTF8;

  public string   text;
  public bool	  nlAfter;
  public bool	  nlBefore;

  public string Text		  { get { return text;	    } set { text	= value; } }

  public bool NewLineAfter	  { get { return nlAfter;   } set { nlAfter	= value; } }
  public bool NewLineBefore	  { get { return nlBefore;  } set { nlBefore	= value; } }

  public override Packet    Clone()  { return new TxtPacket(this); }
  /// <summary>
  /// Adds the text and both newline flags to what the base copy constructor copies.
  /// </summary>
  public	    TxtPacket(TxtPacket	    src) : base(src)  {	text = src.text; nlAfter = src.nlAfter; nlBefore = src.nlBefore; }

  public TxtPacket(ILink link, byte[] raw)
  {  time = stime = DateTime.UtcNow; data = this.raw = raw;
     this.state	= PacketState.Received; this.link = link; sname = "TEXT";
     lsec = LevelSecurity.Text;     service = SERVICE.TEXT;
     text = ARR.str(data, ENC, 0, raw.Length);
  }

  public TxtPacket(string str)	// always TX
  {  time = stime = DateTime.UtcNow; data = raw = ENC.GetBytes(text = str);
     lsec = LevelSecurity.Text;	    service = SERVICE.TEXT;
     sname = "TEXT";   nlAfter = true;
  }

  public TxtPacket(byte[] rawstr, int index, int count)	 // always RX!
  {
    // Unlike the link constructor, state and link are not set here.
    time = stime = DateTime.UtcNow;
    lsec = LevelSecurity.Text;	service = SERVICE.TEXT;
    sname = "TEXT";
    data = raw = ARR.SubArray(rawstr, index, count);
    text = ENC.GetString(raw);
  }

  /// <summary>
  /// Text packets create no payload object.
  /// </summary>
  protected override void CreatePayload() {}

  public override bool Corrupted	    { get { return false; } }

  public override string HeaderString()	    { return " TXT " + text; }
}
}
