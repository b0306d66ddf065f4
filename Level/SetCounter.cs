/*
 * Outgoing command that sets one counter: Build sends the index byte and then the value, and
 * ToString numbers counters from one.
 */
using System;
using System.IO;
using Solvario;

namespace Level
{
  public class SetCounter: Payload.Tx
  {
    public byte idx = 0;
    public UInt32 val;

    public override SERVICE SERVICE { get { return SERVICE.setCounter; } }

    public SetCounter() {}
    public SetCounter(int idx, UInt32 val) { this.idx = (byte)idx;  this.val = val; }

    public override void Build(Stream s)
    {
      s.b(idx).bigu(val);
    }
    public override string ToString()
    {
      return STR.Invariant("cntr{0} = {1}", idx+1, val);
    }
  }
}
