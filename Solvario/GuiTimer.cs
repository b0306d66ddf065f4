/*
 * Windows Forms timer whose constructors set the interval, attach a tick handler and enable it,
 * either at once or as the start flag says.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Solvario {
	[DesignerCategory("Code")]
	public class GuiTimer: Timer {
		public GuiTimer() {}
		public GuiTimer( int tmo ) { Interval=tmo; }
		public GuiTimer( int tmo, EventHandler tick ) {
			Interval=tmo;
			Tick+=tick;
			Enabled=true;
		}
		public GuiTimer( int tmo, EventHandler tick, bool start ) {
			Interval=tmo;
			Tick+=tick;
			Enabled=start;
		}
	}
}
