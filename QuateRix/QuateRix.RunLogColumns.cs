/*
 * Rebuilds the FGRID columns for the run log. It first detaches the list and leaves table mode. It
 * then adds nine columns sized from ColWidth[0..8], marks the third as a header and applies
 * language texts. Finally it reattaches the list and hooks cell clicks.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Solvario;
using static Level.C7;
using static Solvario.Grid;
using static Solvario.Lang;

partial class QuateRix
{
	[TypeConverter(typeof(FireListConverter))]
	private partial class RunLogData : FireList<RunLogData.Data>.Hooking, IStateView, ILangAware
	{
		public void Init()
		{
			// The grid is detached before its columns are cleared, so it never shows this list
			// against a half-built column set.
			FGRID.It = null;
			FGRID.TableMode = false;

			Grid.ColumnCollection cc = FGRID.Columns;
			cc.Clear();
			cc.Add("Time", ColWidth[0]);
			cc.Add("Action", ColWidth[1]);
			(cc.Add(" ", ColWidth[2])).Header = true;
			cc.Add("Timer", ColWidth[3]);
			cc.Add("Remains", ColWidth[4]);
			cc.Add("Started", ColWidth[5]);
			cc.Add("Delay", ColWidth[6]);
			cc.Add("Action", ColWidth[7]);
			cc.Add("Enabled", ColWidth[8]);

			// Called after the columns exist, so the header texts can be set for the current
			// language.
			OnLangChanged( this, EventArgs.Empty );

			FGRID.TableMode = true;
			FGRID.It = this;

			FGRID.CellClick += CellMouseClick;
		}

		const long CSTICKS = 10000*10;

		bool ILangAware.LangRecursiveNotify { get { return false; } }
	}
}
