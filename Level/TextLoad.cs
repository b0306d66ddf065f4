/*
 * Text payload whose id chooses its service: a nonzero id means terminal with an id byte before
 * the text, and zero means plain txt.
 */
using System.IO;
using Solvario;

namespace Level
{
  public class TextLoad: Payload
  {
    public string text;
    public byte id;

    public string   Text { get { return text; }  set { text = value; } }
    public byte     Id { get { return id; }  set { id = value; } }

    public override SERVICE SERVICE { get { return id != 0 ? SERVICE.terminal : SERVICE.txt; } }
    public override string ToString()
    {
      return id != 0 ? STR.Invariant("{0} [ID#{1}]", text, id) : text;
    }

    public override void Build(Stream s)
    {
      // Once the payload is attached to a packet, the packet's service rather than id decides
      // whether the id byte is written, and Parse decides the same way.
      if (pkt==null ? id!=0 : pkt.service==SERVICE.terminal)
        s.b(id);
      ARR.str(s, text);
    }

    public override void Parse(byte[] data)
    {
      if (pkt == null || pkt.service != SERVICE.terminal)
        text = ARR.str(data);
      else
      {
        id   = ARR.getb(data, 0);
        text = ARR.str(data, 1);
      }
    }
    public TextLoad() { }
    public TextLoad(string text) { this.text = text; }
    public TextLoad(string text, byte id) { this.text = text; this.id = id; }
    public TextLoad(byte id, string text) { this.text = text; this.id = id; }
  }
}
