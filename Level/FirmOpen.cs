/*
 * Starts a firmware transfer by sending the file size, then hands over to the first write block at
 * offset zero, carrying the same device state and block limit.
 */
using System.IO;
using Solvario;
using SU = Solvario.STR;

namespace Level
{
  public class FirmOpen :FirmTx
  {
    public override SERVICE SERVICE { get { return SERVICE.openFWS; } }

    public FirmOpen () :base ()
    {
    }

    public FirmOpen (FirmFile file) :base ()
    {
      SetFile (file);
    }

    public override void Build (Stream s)
    {
      s.bigu (Size);
    }

    public override string ToString ()
    {
      return SU.Invariant ("size:   {0}", Size);
    }

    public override FirmTx CreateNext ()
    {
      return new FirmWrite (file, 0) { fwState = this.fwState, maxlen = this.maxlen };
    }
  }
}
