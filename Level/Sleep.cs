/*
 * Outgoing sleep or wake command, sent as a flag byte (1 for sleep) followed by the delay byte.
 */
using System.IO;
using Solvario;

namespace Level
{
  public class Sleep: Payload.Tx
  {
    public bool sleep;
    public byte delay;

    public override SERVICE SERVICE { get { return SERVICE.sleep; } }

    public override string ToString()
    {
      // A delay of 0 means immediate sleep, and the text ignores the delay when waking.
      return sleep ? (delay == 0 ? "sleep" : STR.Invariant("sleep after {0} minutes", delay)) : "wake";
    }
    public override void Build(Stream s)
    {
      s.WriteByte(sleep ? (byte)1 : (byte)0);
      s.WriteByte(delay);
    }
    public Sleep() {}
    public Sleep(bool sleep) { this.sleep   = sleep; }
    public Sleep(bool sleep, byte delay) { this.sleep = sleep;  this.delay = delay; }
  }
}
