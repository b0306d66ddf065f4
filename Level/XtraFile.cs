/*
 * Holds an extra file's bytes, either loaded from a path or given directly, without parsing them;
 * Size is the length cast to 16 bits.
 */
using Solvario;
using SU = Solvario.STR;

namespace Level
{
  public class XtraFile :FirmBase
  {
    public ushort Size { get { return (ushort) data.Length; } }

    public XtraFile () :base ()
    {
    }

    public XtraFile (string path) :base ()
    {
      Load (path);
    }

    public XtraFile (byte [] data) :base ()
    {
      this.data = data;
    }

    protected override void Parse () {}
  }
}
