/*
 * Final step of a firmware transfer: it ends the chain of steps and, when reconnect is set, sends
 * one flag byte asking the device to reconnect.
 */
using System.IO;
using Solvario;
using SU = Solvario.STR;

namespace Level
{
  public class FirmClose :FirmTx
  {
    public override SERVICE SERVICE { get { return SERVICE.closeFWS; } }

    protected internal bool connect;

    public bool ReConnect
    {
      get { return connect; }
      set { connect = value; }
    }

    public FirmClose () :base ()
    {
    }

    public FirmClose (bool reconnect) :base ()
    {
      connect = reconnect;
    }

    public FirmClose (FirmFile file) :base ()
    {
      SetFile (file);
    }

    public FirmClose (FirmFile file, bool reconnect) :base ()
    {
      SetFile (file);
      connect = reconnect;
    }

    public override void Build(Stream s)
    {
      // Marks the transfer as complete by setting offset and size to the whole file size; this is
      // skipped when no file is attached.
      if (file != null)
        offset = size = file.Size;

      // With connect false the payload is empty.
      if (connect)
        s.WriteByte (1);
    }

    public override FirmTx CreateNext ()
    {
      return null;
    }

    public override string ToString ()
    {
      return connect ? "reconnect" : string.Empty;
    }
  }
}
