/*
 * Outgoing access request carrying a password. The setter encodes it once with the shared
 * Payload.Encoding, and Build copies those cached bytes to the stream.
 */
using System.IO;
using Solvario;

namespace Level
{
  public class Access: Payload.Tx
  {
    private string psw;
    private byte[] bytes;

    public override SERVICE SERVICE { get { return SERVICE.access; } }

    public string Password
    {
      get { return psw; }
      set
      {
        if (psw == value)
          return;
        psw = value;
        bytes = Encoding.GetBytes(value);
      }
    }

    public override void Build(Stream s)
    {
      s.Write(bytes, 0, bytes.Length);
      // A zero terminator follows only under GB060; other protocols get the bare bytes.
      if (Packet.lsec.Protocol == PROTOCOL.GB060)
        s.WriteByte(0);
    }

    public Access(string psw) { Password = psw; }

    public Access() {}
    public override string ToString()
    {
      return "psw:    " + psw;
    }
  }
}
