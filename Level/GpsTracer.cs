/*
 * Holds a tracer's speed-dependent recording rules, a low-speed block plus an array of speed
 * blocks, and reads, sizes and writes them in a fixed binary layout. The first block whose speed
 * is 0 ends the list: Read, Prepare and Write stop after it, and Read clears every block that
 * follows. Blocks report edits to the tracer through IC7.Notify under names like "Block1".
 * ToString labels each speed band from the block's own speed and the previous block's speed.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.IO;

using Solvario;

namespace Level
{
  partial class C7
  {

    public partial class GpsTracer: GpsMonBase, IUserCreated
    {

      #region /// Blocks ///

      /// <summary>
      /// Exposes array slot 6 read-only to the property grid and XML; the next three properties do
      /// the same for slots 7 to 9.
      /// </summary>
      [Display("Block #7", "Blok #7")]
      [XmlE("block7")]
      [ReadOnly(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Block Block7 { get { return blocks[6]; } }

      [Display("Block #8", "Blok #8")]
      [XmlE("block8")]
      [ReadOnly(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Block Block8 { get { return blocks[7]; } }

      [Display("Block #9", "Blok #9")]
      [XmlE("block9")]
      [ReadOnly(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Block Block9 { get { return blocks[8]; } }

      [Display("Block #10", "Blok #10")]
      [XmlE("block10")]
      [ReadOnly(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Block Block10 { get { return blocks[9]; } }

      #endregion

      #region /// I/O ///

      public override void Read(Stream s)
      {
        Name = s.str(8);
        s.b(); //res
        s.b(); //mvarea
        action.Read(s);
        flg = s.b();
        ic = s.b();
        low.Read(s);
        // Blocks are read up to and including the first with speed 0. If the loop breaks there,
        // ++i starts clearing after that block; if no such block exists, i already equals the
        // length and nothing is cleared.
        int i = 0;
        for(; i<blocks.Length; i++) {
          blocks[i].Read(s);
          if(blocks[i].speed == 0) break;
        }
        while(++i < blocks.Length) blocks[i].Clear();
      }

      public override void Prepare(ref int off)
      {
        // Fixed 0x13 bytes plus 15 per block through the terminator, matching Block.Write's three
        // groups of 1+2+2 bytes. A terminator in slot 2 gives 0x13 + 3*0xF = 64.
        off += /*NEWSZ*/0x13;
        for(int i=0; i<blocks.Length; i++) {
          off += /*BLSZ*/0xF;
          if(blocks[i].speed == 0) break;
        }
      }

      public override void Write(Stream s)
      {
        // The byte after the 9-character name is a counter on the write context, so each tracer
        // written gets the next number.
        s.b(OID.XTR).str(name, 9).b(root.wrctx.gpsmon++);
        action.Write(s);
        s.b(flg);
        s.b(ic);
        low.Write(s);
        // Uses the same stop rule as Prepare, so the bytes written match the size counted there.
        for(int i=0; i<blocks.Length; i++) {
          blocks[i].Write(s);
          if(blocks[i].speed == 0) break;
        }
      }

      #endregion

      #region /// Classes ///

      [Props(".")]
      public class LowBlock: IXmlOptional
      {
        /// <summary>
        /// Owning tracer: it receives change notifications, and its blocks[0].speed appears in this
        /// block's text.
        /// </summary>
        protected readonly GpsTracer parent;
        protected ushort dist;
        protected ushort time;

        protected internal LowBlock(GpsTracer tr) { parent = tr; }
        /// <summary>
        /// Assigns only when the value differs and reports whether it changed; on a change it
        /// notifies "Block0".
        /// </summary>
        protected bool Set<T>(string prop, ref T field, T value) {
          if(Equals(field, value)) return false;
          field = value; ((IC7)parent).Notify("Block0"); return true;
        }
        [Display("Minimal Distance [m]", "Minimální vzálenost [m]")]
        [XmlA("dist"), Sms("ldist"), Default((ushort)0)]
        public ushort Distance {
          get { return dist; }
          // Also notifies "Block1", which is the notification name of blocks[0].
          set { if(Set("Distance", ref dist, value)) ((IC7)parent).Notify("Block1"); }
        }
        [Display("Minimal Delay [s]", "Minimální prodleva [s]")]
        [XmlA("delay"), Sms("ltime"), Default((ushort)0), Grid(Odd = false)]
        public ushort Delay {
          get { return time; }
          set { Set("Delay", ref time, value); }
        }
        public override string ToString() {
          // Covers speeds up to blocks[0].speed, for example "<= 30 km/h: 100m 10s".
          return STR.Invariant("<= {0} km/h: {1}m {2}s", parent.blocks[0].speed, dist, time); }

        /// <summary>
        /// 4 bytes: a distance word, then a delay word.
        /// </summary>
        public virtual void Read(Stream s) { dist = s.w(); time = s.w(); }
        public virtual void Write(Stream s) { s.w(dist).w(time); }

        [XmlNo, Browsable(false)]
        public bool IsDefault { get { return dist == 0 && time == 0; } }
        TriState IXmlOptional.IsPropDefault(string name) { return TriState.Unspecified; }
      } //class LowBlock

      [Props("Speed,Distance,Delay,...")]
      public class Block: LowBlock, IXmlOptional, IClearable
      {
        /// <summary>
        /// Position in the tracer's array. Index 0 is the first band, whose speed also appears in
        /// the low block's text.
        /// </summary>
        protected int index;
        protected string name;
        protected internal byte speed;
        protected byte course1;
        protected byte course2;
        protected ushort dist1;
        protected ushort time1;
        protected ushort dist2;
        protected ushort time2;

        protected internal Block(GpsTracer tr, int idx)
        : base(tr)
        {
          index = idx;
          // Names are 1-based, so blocks[0] notifies as "Block1".
          name = "Block" + (idx + 1);
        }
        /// <summary>
        /// Hides LowBlock.Set to notify this block's own name. Distance and Delay do not use it,
        /// since they go through LowBlock's setters.
        /// </summary>
        protected bool Set<T>(string prop, ref T field, T value) {
          if(Equals(field, value)) return false;
          field = value; ((IC7)parent).Notify(name); return true;
        }
        [Display("Speed [km/h]", "Rychlost [km/h]")]
        [XmlA("speed"), Sms("lspeed"), Default((byte)0)]
        public byte Speed {
          get { return speed; }
          // A new speed on blocks[0] also refreshes the low block, which shows that speed.
          set { if(Set("Speed", ref speed, value) && index == 0) ((IC7)parent).Notify("Block0"); }
        }
        [Display("Minimal Distance [m]", "Minimální vzálenost [m]")]
        [XmlA("dist"), Sms("hdist"), Default((ushort)0)]
        public new ushort Distance {
          get { return dist; }
          set { base.Distance = value; }
        }
        [Display("Minimal Delay [s]", "Minimální prodleva [s]")]
        [XmlA("delay"), Sms("htime"), Default((ushort)0), Grid(Odd = false)]
        public new ushort Delay {
          get { return time; }
          set { base.Delay = value; }
        }
        [Display("Or On Course Difference [°]", "Nebo při změně směru [°]")]
        [XmlA("course1"), Sms("course1"), Default((byte)0)]
        public byte Course1 {
          get { return course1; }
          set { Set("Course1", ref course1, value); }
        }
        [Display("Minimal Distance [m]", "Minimální vzálenost [m]")]
        [XmlA("dist1"), Sms("dist1"), Default((ushort)0), Grid(Odd = false)]
        public ushort Distance1 {
          get { return dist1; }
          set { Set("Distance1", ref dist1, value); }
        }
        [Display("Minimal Delay [s]", "Minimální prodleva [s]")]
        [XmlA("delay1"), Sms("time1"), Default((ushort)0), Grid(Odd = false)]
        public ushort Delay1 {
          get { return time1; }
          set { Set("Delay1", ref time1, value); }
        }
        [Display("Or On Course Difference [°]", "Nebo při změně směru [°]")]
        [XmlA("course2"), Sms("course2"), Default((byte)0)]
        public byte Course2 {
          get { return course2; }
          set { Set("Course2", ref course2, value); }
        }
        [Display("Minimal Distance [m]", "Minimální vzálenost [m]")]
        [XmlA("dist2"), Sms("dist2"), Default((ushort)0), Grid(Odd = false)]
        public ushort Distance2 {
          get { return dist2; }
          set { Set("Distance2", ref dist2, value); }
        }
        [Display("Minimal Delay [s]", "Minimální prodleva [s]")]
        [XmlA("delay2"), Sms("time2"), Default((ushort)0), Grid(Odd = false)]
        public ushort Delay2 {
          get { return time2; }
          set { Set("Delay2", ref time2, value); }
        }
        public override string ToString() {
          string x; char c;
          // blocks[0] reads "> speed". Later blocks read "(previous, own]", or "> previous" when
          // their own speed is 0. They read "(unused)" when the previous speed is 0 or every field
          // is 0.
          if(index == 0) x = STR.Invariant("> {0} km/h", speed);
          else {
            byte n = parent.blocks[index-1].speed;
            if(n == 0 || IsDefault) return Lang.cz? "(nepoužit)": "(unused)";
            x = STR.Invariant(speed == 0? "> {0} km/h": "({0}, {1}] km/h", n, speed);
          }
          // ':' comes before the first rule and ';' before later ones. Speeds 30 then 60 with 100
          // m, 10 s and course1 45 give "(30, 60] km/h: 100m 10s; 45° 0m 0s".
          c = ':';
          if(dist != 0 || time != 0) {
            x = STR.Invariant("{0}: {1}m {2}s", x, dist, time); c = ';'; }
          if(course1 != 0 || time1 != 0 || dist1 != 0) {
            x = STR.Invariant("{0}{1} {2}° {3}m {4}s", x, c, course1, dist1, time1); c = ';'; }
          if(course2 != 0 || time2 != 0 || dist2 != 0)
            x = STR.Invariant("{0}{1} {2}° {3}m {4}s", x, c, course2, dist2, time2);
          return x;
        }
        public override void Read(Stream s)
        {
          // 15 bytes in three groups of a speed or course byte, a distance word and a delay word,
          // in the same order as Write.
          speed = s.b();
          dist = s.w(); time = s.w();
          course1 = s.b();
          dist1 = s.w(); time1 = s.w();
          course2 = s.b();
          dist2 = s.w(); time2 = s.w();
        }
        public override void Write(Stream s)
        {
          s.b(speed).w(dist).w(time);
          s.b(course1).w(dist1).w(time1);
          s.b(course2).w(dist2).w(time2);
        }
        /// <summary>
        /// Zeroing speed also makes this block a terminator; GpsTracer.Read calls this for the
        /// blocks after the first terminator.
        /// </summary>
        public void Clear() {
          speed = 0; course1 = course2 = 0;
          dist = dist2 = dist1 = 0; time = time2 = time1 = 0;
        }
        [XmlNo, Browsable(false)]
        public new bool IsDefault {
          get {
            return
              speed == 0 && course1 == 0 && course2 == 0 &&
              dist == 0 && time == 0 && dist1 == 0 && time1 == 0 && dist2 == 0 && time2 == 0;
          }
        }
        TriState IXmlOptional.IsPropDefault(string name) { return TriState.Unspecified; }
      } //class Block

      #endregion

    } //class GpsTracer

  } //class C7
}
