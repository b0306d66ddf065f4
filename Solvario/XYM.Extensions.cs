/*
 * Struct for using blocks: suspends layout on a control and its parent when created, resumes both
 * on Dispose, and the control runs its pending layout only when perform is true.
 */
using System;
using System.Windows.Forms;

namespace Solvario {
	public struct LayoutSuspender: IDisposable {
		readonly Control control, parent;
		readonly bool perform;

		public LayoutSuspender( Control control ) {
			this.control=control;
			this.parent=null;
			this.perform=false;
			if (control!=null) {
				parent=control.Parent;
				// The one-argument form performs layout only if a parent was found and suspended.
				if (parent!=null) { parent.SuspendLayout(); perform=true; }
				control.SuspendLayout();
			}
		}

		public LayoutSuspender( Control control, bool perform ) {
			this.control=control;
			this.parent=null;
			this.perform=perform;
			if (control!=null) {
				parent=control.Parent;
				if (parent!=null) parent.SuspendLayout();
				control.SuspendLayout();
			}
		}

		public void Dispose() {
			if (control!=null) {
				if (parent!=null) parent.ResumeLayout();
				control.ResumeLayout(perform);
			}
		}
	}
}
