using System;
using System.IO;
using Solvario;

namespace Level {
  public partial class C7 {
    public partial class RefOutput: Ref<InOut> {
      protected bool direct;

      internal RefOutput(IC7 owner, String prop, bool direct)
        : base(owner, prop) {
        // 0x3F is the offset used for an empty reference, both at construction and after Clear.
        off = 0x3F;
        this.direct = direct;
      }

      public override void Clear() {
        base.Clear();
        off = 0x3F;
      }

      public override void Read(Stream s) {
        // Only the raw offset is kept. The object and name are left unresolved.
        obj = null;
        off = s.b();
        name = null;
      }

      /// <summary>One byte: 0..0x3E an I/O of the root list by index, 0x40+n the n-th expander channel, 0x80|g output to group g, 0x3F none.</summary>
      public override void Write(Stream s) { s.b((byte)Code()); }

      int Code() {
        if (obj == null) return off;
        C7 rt = Root; if (rt == null) return 0x3F;
        int i = rt.io.IndexOf(obj); if (i >= 0) return i;
        int n = 0x40;
        foreach (InOut io in rt.io) if (io is IoExpander dex) foreach (ExtIo ex in dex) { if (ex == obj) return n; n++; }
        return 0x3F;
      }

      public override void OnDeserialization(object sender) {
        if (name != null || off >= 0x3F) { if (name != null) base.OnDeserialization(sender); return; }
        C7 rt = Root; if (rt == null) return;
        InOut o = null;
        if (off < 0x40) { if (off < rt.io.Count) o = rt.io[off]; }
        else { int n = 0x40; foreach (InOut io in rt.io) if (io is IoExpander dex) foreach (ExtIo ex in dex) { if (n++ == off) o = ex; } }
        if (o == null) { rt.Error(ErrorCode.Reference, "Bad Output {0} in {1}.{2}", off, TYPE.GetLongName(owner), prop); return; }
        obj = o; off = 0; Hook();
      }

      /// <summary>Output to group: 0..126, 255 when none. Choosing a group drops the output object.</summary>
      public byte Group {
        get => obj == null && off >= 0x80 ? (byte)(off & 127) : (byte)255;
        set {
          value &= 127;
          byte old = Group;
          if (old == (value == 127 ? 255 : value)) return;
          Detach();
          if (value == 127) { if (obj == null) off = 0x3F; }
          else { if (obj != null) Set(null); off = 0x80 | value; }
          Attach();
          Notify();
        }
      }

      /// <summary>Joins the root's group list of the group written to (called when the owner gets a root).</summary>
      internal void Attach() { C7 rt = Root; byte g = Group; if (rt != null && g != 255) rt.grps[g].Add(owner as Obj, prop); }
      internal void Detach() { C7 rt = Root; byte g = Group; if (rt != null && g != 255) rt.grps[g].Remove(owner as Obj, prop); }

      protected override void Hook() { base.Hook(); if (obj != null) { if (direct) obj.dirRefs++; else obj.cmdRefs++; } }
      protected override void Unhook() { if (obj != null) { if (direct) obj.dirRefs--; else obj.cmdRefs--; } base.Unhook(); }

      public override bool Set(InOut value) {
        if (obj == value) return false;
        if (value != null) { Detach(); }
        bool r = base.Set(value);
        if (obj == null && off == 0) off = 0x3F;
        return r;
      }

      /// <summary>Marks an output property: true for owners that drive the output directly (their list hides outputs taken by commands too).</summary>
      [AttributeUsage(AttributeTargets.Property)]
      public class DirectAttribute: Attribute {
        public bool Direct { get; }
        public DirectAttribute(bool direct) { Direct = direct; }
      }
    }
  }
}
