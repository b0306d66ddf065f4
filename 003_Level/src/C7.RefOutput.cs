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
    }
  }
}
