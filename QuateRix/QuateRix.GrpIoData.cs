using System;
using System.ComponentModel;
using System.Windows.Forms;
using Solvario;
using Level;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Level.Tests")]

partial class QuateRix
{
	partial class GrpIoData
	{
		/// <summary>One grid row: group bits, I/O state and counter, analog value; idx is the row index (group/IO/counter/analog number).</summary>
		[Props("Idx,G,M,S,F,_1,Name,State,Counter,_2,Analog,Value")]
		public class Data : Notifying
		{
			internal int idx;
			bool g, m, s, f;
			string name = "", state = "", analog = "", value = "";
			uint? counter;
			[ReadOnly(true)] public string Idx { get { return idx.ToInvariantString(); } }
			[ReadOnly(true)] public bool G { get { return g; } set { Set("G", ref g, value); } }
			[ReadOnly(true)] public bool M { get { return m; } set { Set("M", ref m, value); } }
			[ReadOnly(true)] public bool S { get { return s; } set { Set("S", ref s, value); } }
			[ReadOnly(true)] public bool F { get { return f; } set { Set("F", ref f, value); } }
			[ReadOnly(true)] public string _1 { get { return ""; } }
			[ReadOnly(true)] public string Name { get { return name; } set { Set("Name", ref name, value); } }
			[ReadOnly(true)] public string State { get { return state; } set { Set("State", ref state, value); } }
			[ReadOnly(true)] public uint? Counter { get { return counter; } set { Set("Counter", ref counter, value); } }
			[ReadOnly(true)] public string _2 { get { return ""; } }
			[ReadOnly(true)] public string Analog { get { return analog; } set { Set("Analog", ref analog, value); } }
			[ReadOnly(true)] public string Value { get { return value; } set { Set("Value", ref this.value, value); } }
			public override string ToString() { return idx.ToInvariantString(); }
		}

		/// <summary>Fills the rows from the current unit's last I/O state and analog values; the box under the grid shows the raw I/O bytes.</summary>
		public void RefreshView(StateViewRefresh reason)
		{
			Unit unit = UNITS.Current;
			IoState io = unit?.io;
			float[] ains = unit?.ains?.ains;
			string[][] xains = unit?.xains;
			for (int i = 0; i < Count; i++)
			{
				Data d = this[i];
				uint bit = 1u << i;
				d.G = io != null && io.G[bit]; d.M = io != null && io.M[bit]; d.S = io != null && io.S[bit]; d.F = io != null && io.F[bit];
				d.Name = i < 8 ? (Lang.cz ? "Výstup " : "Output ") + (i + 1).ToInvariantString() : "";
				d.State = io == null || i >= 8 ? "" : ((io.hw >> i) & 1).ToInvariantString();
				d.Counter = io == null || i >= io.cntr.Length ? (uint?)null : io.cntr[i];
				d.Analog = xains != null && i < xains[1].Length ? xains[1][i] : ains != null && i < ains.Length ? "AIN" + i.ToInvariantString() : "";
				d.Value = xains != null && i < xains[2].Length ? xains[2][i] : ains != null && i < ains.Length ? ains[i].ToString("F2") : "";
			}
			xbox(io);
		}

		/// <summary>A left click on the State column of a hardware output toggles it on the current unit; a right click
		/// on State, Counter or G opens the menu that sets that output, counter or group.</summary>
		void CellMouseClick(object sender, Grid.CellClickArgs e)
		{
			Unit unit = UNITS.Current;
			menuCol = e.ColumnIndex; menuRow = e.RowIndex;
			if (unit?.io == null || e.RowIndex < 0 || e.RowIndex >= Count) return;
			if (e.Button == MouseButtons.Left && e.ColumnIndex == 7 && e.RowIndex < 8) { SetOut(((unit.io.hw >> e.RowIndex) & 1) == 0); return; }
			if (e.Button != MouseButtons.Right) return;
			if (OutMenu == null) menus();
			Strip.Ctx menu = e.ColumnIndex == 7 && e.RowIndex < 8 ? OutMenu : e.ColumnIndex == 8 && e.RowIndex < unit.io.cntr.Length ? CntMenu : e.ColumnIndex == 1 ? GrpMenu : null;
			if (menu == null) return;
			if (menu == CntMenu) cntBox.Value = unit.io.cntr[e.RowIndex];
			menu.Show(Cursor.Position);
		}

		Strip.ValueBox<uint> cntBox;
		/// <summary>Output on/off, counter value and group set/clear, each for the row the menu was opened on.</summary>
		void menus()
		{
			OutMenu = new Strip.Ctx(); CntMenu = new Strip.Ctx(); GrpMenu = new Strip.Ctx();
			Strip.MenuItem on = new Strip.MenuItem("Switch On", "Zapnout"), off = new Strip.MenuItem("Switch Off", "Vypnout");
			on.Click += (s, e) => SetOut(true); off.Click += (s, e) => SetOut(false);
			OutMenu.Items.AddRange(new ToolStripItem[] { on, off });
			cntBox = new Strip.ValueBox<uint>();
			cntBox.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { CntMenu.Close(); SetCntr(); } };
			Strip.MenuItem set = new Strip.MenuItem("Set Counter", "Nastavit čítač"), zero = new Strip.MenuItem("Reset Counter", "Vynulovat čítač");
			set.Click += (s, e) => SetCntr(); zero.Click += (s, e) => { cntBox.Value = 0; SetCntr(); };
			CntMenu.Items.AddRange(new ToolStripItem[] { cntBox, set, zero });
			Strip.MenuItem gon = new Strip.MenuItem("Set Group", "Nastavit skupinu"), goff = new Strip.MenuItem("Clear Group", "Zrušit skupinu");
			gon.Click += (s, e) => SetGrp(true); goff.Click += (s, e) => SetGrp(false);
			GrpMenu.Items.AddRange(new ToolStripItem[] { gon, goff });
		}

		/// <summary>Queues the output, counter or group of the menu's row on the current unit; the next I/O state shows it.</summary>
		internal void SetOut(bool val) { Unit u = UNITS.Current; if (u == null) return; u.setOutIdx = menuRow; u.setOutVal = val; u.Once += u.setOut; }
		internal void SetCntr() { Unit u = UNITS.Current; uint v; if (u == null || !cntBox.TryGetValue(out v)) return; u.setCntrIdx = menuRow; u.setCntrVal = v; u.Once += u.setCntr; }
		internal void SetGrp(bool val) { Unit u = UNITS.Current; if (u == null) return; u.setGrpIdx = menuRow; u.setGrpVal = val; u.Once += u.setGrp; }

		/// <summary>The box under the grid tells what a right click does in the column under the mouse, under the raw I/O bytes.</summary>
		void GridMouseMove(object sender, MouseEventArgs e)
		{
			XBOX.Visible = CONNECTED;
			int col = FGRID.HitTest(e).X;
			hint = col == 7 ? (Lang.cz ? "Klik: přepne výstup; pravé tlačítko: zapnout/vypnout" : "Click: toggles the output; right button: on/off")
				: col == 8 ? (Lang.cz ? "Pravé tlačítko: nastavit čítač" : "Right button: set the counter")
				: col == 1 ? (Lang.cz ? "Pravé tlačítko: nastavit/zrušit skupinu" : "Right button: set/clear the group") : "";
			xbox(UNITS.Current?.io);
		}
		string hint = "";
		void xbox(IoState io) { XBOX.StateText((io == null ? "" : io.ToString().Replace("\r\n", "   ") + "   ") + hint); }
	}
}
