/*
 * Hands out one SolidBrush per color, keeping at most 16 alive and disposing them on Dispose;
 * system colors come from SystemBrushes instead and are never stored.
 */
using System.Drawing;

namespace Solvario {
	// === Cache of brushes ===
	// =========================
	public class BrushCache: Disposable {
		SolidBrush[] Cache;
		int Count;
		protected override void Dispose( bool disposing ) {
			if (disposing && Cache!=null) {
				for (int i=0; i<Count; i++) Cache[i].Dispose();
				Cache=null; Count=0;
			}
		}

		public Brush this[Color color] {
			get {
				if (color.IsSystemColor) return SystemBrushes.FromSystemColor(color);
				if (Cache==null) Cache=new SolidBrush[16];
				else {
					for (int i=0; i<Count; i++) if (Cache[i].Color==color) return Cache[i];
					// With sixteen brushes held, the oldest eight are disposed, the newer eight
					// move to slots 0 to 7, and the new brush takes slot 8.
					if (Count>=16) {
						for (int i=0; i<8; i++) {
							Cache[i].Dispose(); Cache[i]=Cache[i+8]; Cache[i+8]=null;
						}
						Count=8;
					}
				}
				return Cache[Count++]=new SolidBrush(color);
			}
		}
	}
}
