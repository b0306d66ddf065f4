/*
 * Outgoing run-log request whose first byte counts how many limit bytes follow; Extended raises
 * both the count and the limits.
 */
using System.IO;
using Solvario;

namespace Level
{
  public class RunLogReq: Payload.Tx
  {
    public byte maxwait;

    public override SERVICE SERVICE { get { return SERVICE.runlog; } }

    public byte objs   = 2;
    public byte maxacts= 32;
    public byte maxtmrs= 16;

    public RunLogReq() {}
    public RunLogReq(bool ex) { if(ex) Extended(); }

    public RunLogReq Extended()
    {
      objs    = 3;
      maxacts = 48;
      maxtmrs = 48;
      maxwait = 48;
      return this;
    }
    /// <summary>
    /// With objs 0 only objs itself is sent, 1 adds maxacts, 2 adds maxtmrs, and 3 or more adds
    /// maxwait. So the default sends three bytes and Extended sends four.
    /// </summary>
    public override void Build(Stream s)
    {
      s.b(objs);
      if (objs == 0) return;
      s.b(maxacts);
      if (objs == 1) return;
      s.b(maxtmrs);
      if (objs == 2) return;
      s.b(maxwait);
    }
    public override string ToString()
    {
      return STR.Invariant("runlog  objs:{0:D} mxa:{1:D} mxt:{2:D} maxw:{3:D}", objs, maxacts, maxtmrs, maxwait);
    }
  }
}
