/*
 * Handles the three user perspectives of the view bar: p[0] holds the active number 1 to 3, and
 * p[1] to p[3] hold each perspective's VB flag byte. select switches perspective, and change
 * stores the flags, mirroring them into the check boxes when that perspective is active. update
 * reads the check boxes back into flags, collapses splitter panels to match, and moves the status
 * controls between the main panel and the terminal panel.
 */
using System.Windows.Forms;
using Solvario;
using Level;

public partial class QuateRix : FireForm, ILangAware, IMessageFilter
{
////////////////////////////////////////////////////////////////////////////
//                                MEMBERS                                 //
////////////////////////////////////////////////////////////////////////////
#region "class ViewBar"
	partial class ViewBar : Strip
	{
		/// <summary>
		/// Without force, n must be 1 to 3 and differ from the active perspective. The stored flags
		/// p[n] are reapplied through change. Tree selection and node expansion are skipped while
		/// TCFG is null.
		/// </summary>
		internal void select (int n, bool force, bool skipsel)
		{
			if (!force)
			{
				if (n == p[0] || n>3 || n<=0)
					return;
			}
			chUser1 .Checked = (n == 1);
			chUser2 .Checked = (n == 2);
			chUser3 .Checked = (n == 3);
			change  ((byte) (p[0] = (byte)n), (VB)p[n]);
			if (TCFG == null)
				return;
			UISTT.notify ("Perspective");
			if (!skipsel)
			{
				if (firstTime && force && n==1 && chState.Checked)  // When firstTime of Win7 Aero Desing, select Help Page
					TSTA.Select (TSTA.SelectedNode ?? TSTA.nHelp);
				else if (chState   .Checked)
					TSTA.Select (TSTA.SelectedNode ?? TSTA.nSta);
				else if (chOldCfg  .Checked)
					TCFG.Select (TCFG.SelectedNode ?? C7BAR.node);
				else if (chNewCfg  .Checked)
					TINT.Select (TINT.SelectedNode ?? D7BAR.node);
				else if (chGalery  .Checked)
					TCON.Select (TCON.SelectedNode ?? CONN);
				else
					TSTA.Select (TSTA.SelectedNode ?? TSTA.nHelp);
			}
			if (n == 1)
			{
				if (!CONS.expand)
					CONN.Collapse ();
				TSTA.nSta .Expand ();
				TSTA.nHelp .Collapse ();
				C7BAR.node.Expand (); //"OLD"
			}
			else if (n == 2)
			{
				C7BAR.node.Expand (); //"OLD"
			}
			else if (n == 3)
			{
				CONN.Expand ();       //"GAL"
				TSTA.nSta .Expand ();
				TSTA.nHelp.Expand ();
			}
		}

		/// <summary>
		/// Only the active perspective updates the check boxes, with inhibit set during the
		/// updates. update then writes the normalized flags back into p[n], so history is dropped
		/// unless the mode is Full.
		/// </summary>
		internal void change (byte n, VB v)
		{
			p[n] = (byte)v;
			if (n != p[0])
				return;
			inhibit = true;
			chState   .Checked = ((v & VB.STA) != 0);
			chGalery  .Checked = ((v & VB.GAL) != 0);
			chNewCfg  .Checked = ((v & VB.NEW) != 0);
			chOldCfg  .Checked = ((v & VB.OLD) != 0);
			chActions .Checked = ((v & VB.ACT) != 0);
			chHistory .Checked = ((v & VB.HIST) != 0) && UISTT.Mode == UIStt.ModeType.Full;
			inhibit = false;
			update (ref p[n]);
			UISTT.notify ("Perspective"+(n+1));
		}
		internal void update () { update (ref p[p[0]]); }
		/// <summary>
		/// Each unchecked flag is XORed out of VB.ALL to give the stored byte.
		/// </summary>
		private void update (ref byte v)
		{
			bool nsta = !chState   .Checked;
			bool ngal = !chGalery  .Checked;
			bool nnew = !chNewCfg  .Checked;
			bool nold = !chOldCfg  .Checked;
			bool nact = !chActions .Checked;
			bool nhist= !chHistory .Checked || (UISTT.Mode == UIStt.ModeType.Basic);
			VB   vv = VB.ALL;
			if (nsta)   vv= vv ^ VB.STA;
			if (ngal)   vv= vv ^ VB.GAL;
			if (nnew)   vv= vv ^ VB.NEW;
			if (nold)   vv= vv ^ VB.OLD;
			if (nact)   vv= vv ^ VB.ACT;
			if (nhist)  vv= vv ^ VB.HIST;
			v= (byte) vv;
			// These come after v is stored, so they affect layout only: when two trees are the
			// same control, the duplicate pane counts as hidden.
			if (TCON == TSTA)   ngal = true;
			if (TACT == TCFG)   nact = true;
			if (TINT == TCFG)   nnew = true;

			// For example, with only OLD checked, TDIV.Panel1 and IDIV.Panel1 collapse and
			// CDIV.Panel2 collapses, leaving the OLD tree visible.
			TDIV.Panel1Collapsed  =  nsta && ngal && !(nnew && nold && nact);
			TDIV.Panel2Collapsed  =  nnew && nold && nact;
			GDIV.Panel1Collapsed  =  nsta && !ngal;
			GDIV.Panel2Collapsed  =  ngal;
			IDIV.Panel1Collapsed  =  nnew;
			IDIV.Panel2Collapsed  =  nold && nact && !nnew;
			CDIV.Panel1Collapsed  =  nold && !nact;
			CDIV.Panel2Collapsed  =  nact;
			RDIV.Panel2Collapsed  =  nhist;

			// musime ridit status a terminal jestli je v terminalu nebo v status page
			if (StatusControl.HDR != null && nhist != (StatusControl.HDR.Parent == MDIV.Panel1))
			{
				// Runs only when placement disagrees with nhist. Hidden history puts the header
				// and status controls into MDIV.Panel1. Otherwise they go into XDIV.Panel2 ahead
				// of the terminal, which is created on first need.
				MDIV.Panel1.SuspendLayout();
				XDIV.Panel2.SuspendLayout();
				if (nhist)
				{
					StatusControl.HDR.Parent = null;
					if (TERM != null)
					{
						TERM.Parent = null;
					}
					UI.AddControl<LangLabel> (MDIV.Panel1, StatusControl.HDR);
					StatusControl.HDR.Visible = StatusControl.nshown>0;
					// Iterates a copy, because reparenting removes controls from the collection
					// being walked.
					foreach (Control od in new System.Collections.ArrayList (XDIV.Panel2.Controls))
					{
						StatusControl sc = od as StatusControl;
						if (sc != null)
						{
							sc.Parent=null;
							UI.AddControl<StatusControl> (MDIV.Panel1, sc);
						}
					}
				}
				else
				{
					if (TERM == null)
						TERM = new Terminal();
					StatusControl.HDR.Parent = null;
					TERM             .Parent = null;
					StatusControl.HDR.Visible = StatusControl.nshown>0;
					TERM.Visible = StatusControl.nshown > 0;
					UI.AddControl<LangLabel> (XDIV.Panel2, StatusControl.HDR);
					UI.AddControl<Terminal> (XDIV.Panel2, TERM);
					foreach (Control od in new System.Collections.ArrayList (MDIV.Panel1.Controls))
					{
						StatusControl sc = od as StatusControl;
						if (sc != null)
						{
							sc.Parent=null;
							UI.AddControlBefore<StatusControl> (XDIV.Panel2, sc, TERM);
						}
					}
				}
				MDIV.Panel1.ResumeLayout();
				XDIV.Panel2.ResumeLayout();
			}
		}

		// helpers for different kinds of neat management
		internal void ensure (VB vb)
		{
			// Does nothing if vb is zero or already in flags. Otherwise it tries the other of
			// perspectives 2 and 3, then falls back to 1, without changing tree selection.
			if ((flags & vb)!=0 || ((byte)vb)==0)
				return;
			if (p[0] == 3)
				select (2, false, true);
			else if (p[0] == 2)
				select (3, false, true);
			if ((flags & vb)==0)
				select (1, false, true);
		}
	}
#endregion
}
