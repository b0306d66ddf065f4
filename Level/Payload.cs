/*
 * Base class for all payloads. A subclass serialises through Build(Stream) and decodes through
 * Parse(byte[]), while the parameterless Build() and Parse() move data between those methods and
 * the stored pdata. Rx and Tx throw on the direction a payload cannot take, and Service falls back
 * to the payload's own SERVICE until a packet is attached.
 */
using System.IO;
using System.Text;

namespace Level
{
  public abstract class Payload
  {
    internal Packet pkt;
    internal byte[] pdata;

    /// <summary>
    /// Public and static, so replacing it changes text encoding for every payload built or set
    /// afterwards.
    /// </summary>
    public static Encoding Encoding = Encoding.UTF8;
    public object tag;

    public abstract class Rx : Payload
    {
      public override SERVICE SERVICE
      {
        get { throw new System.NotImplementedException("RX packet does not have default service number"); }
      }
      public override void Build(Stream s)
      {
        throw new System.NotImplementedException("RX packet cannot be built");
      }
    }
    public abstract class Tx : Payload
    {
      public override void Parse(byte[] data)
      {
        throw new System.NotImplementedException("TX packed cannot be parsed");
      }
    }

    public class X : Rx
    {
      public override void Parse(byte[] data) { }
      public override void Build(Stream s) { }
      public override string ToString()
      {
        byte[] data = Packet.data;
        if (data.Length == 0) return "";
        // Under AES a 13-byte all-zero body counts as empty rather than UNKNOWN.
        if (data.Length == 13)
        {
          LevelSecurity aes = Packet.lsec;
          if (aes != null && aes.Protocol == PROTOCOL.AES) {
            bool zero = true;
            for (int i = 0; i < 13; ++i)
              if (data[i] != 0)
              {
                zero = false;
                break;
              }
            if (zero)
              return "";
          }
        }
        return "UNKNOWN";
      }

    }

    public abstract SERVICE SERVICE { get; }
    public abstract void Parse(byte[] data);
    public abstract void Build(Stream s);

    public void Parse() { Parse(pdata); }

    /// <summary>
    /// Replaces pdata with a fresh serialisation, so call it again after changing any field.
    /// </summary>
    public void Build()
    {
      MemoryStream s = new MemoryStream(256);
      Build(s);
      pdata = s.ToArray();
    }

    public virtual bool Accepts(Packet rx)
    {
      return rx.Service == Service;
    }

    protected bool bad = false;
    public virtual bool Corrupted { get { return bad; } }

    public SERVICE Service { get { return pkt == null ? SERVICE : pkt.service; } }
    public Packet Packet { get { return pkt; } }
    public byte[] PayData { get { return pdata; } }
    public void ResetPayData() { pdata = null; }
  }
}
