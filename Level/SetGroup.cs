/*
 * Group-setting payload derived from Payload directly, so it both builds and parses the same two
 * bytes, group then value; ToString numbers groups from one.
 */
using System.IO;
using Solvario;

namespace Level
{
  public class SetGroup: Payload
  {
    public byte grp = 0;
    public byte val;

    public override SERVICE SERVICE { get { return SERVICE.setGroup; } }

    public SetGroup() {}
    /// <summary>
    /// true is sent as 1 and false as 0.
    /// </summary>
    public SetGroup(int grp, bool val) : this(grp, (byte)(val ? 1 : 0)) { }
    public SetGroup(int grp, byte val) { this.grp = (byte)grp;  this.val = val; }

    public override void Build(Stream s)
    {
      s.b(grp).b(val);
    }
    public override void Parse(byte[] data)
    {
      grp = ARR.getb(data, 0);
      val = ARR.getb(data, 1);
    }
    public override string ToString()
    {
      return STR.Invariant("grp{0} = {1}", grp+1, val);
    }
  }
}
