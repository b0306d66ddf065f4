using System;
using System.ComponentModel;
using System.Windows.Forms;
using Solvario;
using Level;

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
			public bool G { get { return g; } set { Set("G", ref g, value); } }
			public bool M { get { return m; } set { Set("M", ref m, value); } }
			public bool S { get { return s; } set { Set("S", ref s, value); } }
			public bool F { get { return f; } set { Set("F", ref f, value); } }
			[ReadOnly(true)] public string _1 { get { return ""; } }
			[ReadOnly(true)] public string Name { get { return name; } set { Set("Name", ref name, value); } }
			[ReadOnly(true)] public string State { get { return state; } set { Set("State", ref state, value); } }
			[ReadOnly(true)] public uint? Counter { get { return counter; } set { Set("Counter", ref counter, value); } }
			[ReadOnly(true)] public string _2 { get { return ""; } }
			[ReadOnly(true)] public string Analog { get { return analog; } set { Set("Analog", ref analog, value); } }
			[ReadOnly(true)] public string Value { get { return value; } set { Set("Value", ref this.value, value); } }
			public override string ToString() { return idx.ToInvariantString(); }
		}

		/// <summary>Fills the rows from the current unit's last I/O state and analog values.</summary>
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
		}

		/// <summary>A left click on the State column of a hardware output toggles it on the current unit.</summary>
		void CellMouseClick(object sender, Grid.CellClickArgs e)
		{
			Unit unit = UNITS.Current;
			menuCol = e.ColumnIndex; menuRow = e.RowIndex;
			if (unit?.io == null || e.Button != MouseButtons.Left || e.ColumnIndex != 7 || e.RowIndex < 0 || e.RowIndex >= 8) return;
			unit.setOutIdx = e.RowIndex;
			unit.setOutVal = ((unit.io.hw >> e.RowIndex) & 1) == 0;
			unit.Once += unit.setOut;
		}

		/// <summary>The extra box under the grid is shown only while connected.</summary>
		void GridMouseMove(object sender, MouseEventArgs e)
		{
			XBOX.Visible = CONNECTED;
		}
	}
}
