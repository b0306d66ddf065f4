/*
 * Logs text packets from a link, blue when sent and black when received, timestamping each line
 * start.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Solvario;

namespace Level
{
  [DesignerCategory("Code")]
  public class TerminalView : DebugLog
  {
    protected ILink? link;
    [DefaultValue(null)]
    public ILink? Link {
      get => link; 
      // Removal matches the earlier handler because both delegates wrap this object's Process.
      set {
        if (link == value) return;
        var evt = new Packet.Event(Process);
        if (link != null) { link.Rx -= evt; link.Tx -= evt; }
        link = value;
        if (value != null) { value.Rx += evt; value.Tx += evt; }
      }
    }
    protected const uint stWasLine = 1;
    protected Flags32 state = new(stWasLine);

    /// <summary>
    /// The stamp follows a packet that ended a line, or the leading newline of an nlBefore packet;
    /// the flag starts set.
    /// </summary>
    public virtual void Process(object? s, Packet a) {
      if (a is not TxtPacket t) return;
      Push(
        t.Incomming ? Color.Black : Color.Blue,
        t.nlAfter ? (state[stWasLine] ? "{0:HH:mm:ss.ff}: {1}\n" : t.nlBefore ? "\n{0:HH:mm:ss.ff}: {1}\n" : "{1}\n") : state[stWasLine] ? "{0:HH:mm:ss.ff}: {1}" : t.nlBefore ? "\n{0:HH:mm:ss.ff}: {1}" : "{1}",
        t.Created.ToLocalTime(), t.text
      );
      state[stWasLine] = t.nlAfter;
    }
  }
}
