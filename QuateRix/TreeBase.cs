/*
 * Abstract base for the left-side trees. It holds each tree's view-bar bit, the selection flags
 * shared by all trees, and the pane bits that doselect returns. FillOther links every tree present
 * in the current layout to its peers through the other arrays.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Solvario;

partial class QuateRix
{
	#region tree nodes displayed
	[DesignerCategory("Code")]
	private abstract partial class TreeBase : FireView
	{
		/// <summary>
		/// A tree is hidden when VIEWBAR.flags shares no bit with vb. The default ALL keeps it
		/// visible under any view-bar bit.
		/// </summary>
		internal VB vb = VB.ALL;
		private bool hidden { get { return ( (VIEWBAR.flags & vb) == 0); } }
		internal static TreeNode prev;
		/// <summary>
		/// SelectedNode is assigned only when it differs, but doselect(false) is called either way,
		/// so selecting the current node still runs it.
		/// </summary>
		public void Select(TreeNode node){ if (SelectedNode != node) SelectedNode = node; doselect(false); }

		/// <summary>
		/// The tree that was registered most recently. QuateRix's tree sets it in its constructor.
		/// </summary>
		internal static TreeBase CUR;
		/// <summary>
		/// The style's tree background is applied unless it is Transparent, in which case the
		/// control keeps its default colour.
		/// </summary>
		protected TreeBase(){ Color c = STYLE.TreeBackground; if (c != Color.Transparent) BackColor = c; }
		internal abstract bool candrag(object tag);
		internal abstract void drag(object it, object to);
#region ABS & slaughterhouse
		internal abstract void deselect(object tag);
		internal const int DIV_GEN = 0;
		internal const int DIV_PKT = 1;
		internal const int DIV_ACT = 2;
		internal const int DIV_TXT = 3;
#endregion
#region COMMON
		/// <summary>
		/// Static, so every tree reads and writes the same flag set.
		/// </summary>
		internal static Flags32 flags;
		internal TreeBase[] other = null;
		protected bool inhibit = false;

		/// <summary>
		/// Each constant is a distinct power of two, so doselect can OR them together. For example,
		/// HIDE_DIVP1 | SHOW_MEMO = 512 + 16 = 528.
		/// </summary>
		internal const uint SHOW_DIVP2 = 1u;
		internal const uint SHOW_PROPS = 2u;
		internal const uint SHOW_DGRID = 4u;
		internal const uint SHOW_XBOX = 8u;
		internal const uint SHOW_MEMO = 16u;
		internal const uint SHOW_C7BAR = 32u;
		internal const uint SHOW_D7BAR = 64u;
		internal const uint SHOW_ICBAR = 128u;
		internal const uint SHOW_DLOG = 256u;
		internal const uint HIDE_DIVP1 = 512u;
		internal const uint SHOW_REPORT = 1024u;
		internal const uint SHOW_HTML = 2048u;
		internal const uint SHOW_SMEMO = 4096u;
		internal const uint HIDE_HELP = 8192u;
		internal const uint SHOW_UTXBOX = 16384u;

		/// <summary>
		/// TSTA and TCFG always take part. TCON joins when SeparateGalery is set, TINT when
		/// SeparateNewCfg is set, and TACT when SeparateActions is set. Each participating tree
		/// gets every other participant in the order STA, CON, INT, CFG, ACT. Trees outside the
		/// current combination are not reassigned, so their other arrays keep whatever they held
		/// before.
		/// </summary>
		internal static void FillOther ()
		{
			{
			if (UISTT.SeparateGalery)
				{
				if (UISTT.SeparateNewCfg)
					{
					if (UISTT.SeparateActions)
						{
						TSTA.other = new TreeBase[] { TCON, TINT, TCFG, TACT };
						TCON.other = new TreeBase[] { TSTA, TINT, TCFG, TACT };
						TINT.other = new TreeBase[] { TSTA, TCON, TCFG, TACT };
						TCFG.other = new TreeBase[] { TSTA, TCON, TINT, TACT };
						TACT.other = new TreeBase[] { TSTA, TCON, TINT, TCFG };
						}
					else
						{
						TSTA.other = new TreeBase[] { TCON, TINT, TCFG };
						TCON.other = new TreeBase[] { TSTA, TINT, TCFG };
						TINT.other = new TreeBase[] { TSTA, TCON, TCFG };
						TCFG.other = new TreeBase[] { TSTA, TCON, TINT };
						}
					}
				else
					{
					if (UISTT.SeparateActions)
						{
						TSTA.other = new TreeBase[] { TCON, TCFG, TACT };
						TCON.other = new TreeBase[] { TSTA, TCFG, TACT };
						TCFG.other = new TreeBase[] { TSTA, TCON, TACT };
						TACT.other = new TreeBase[] { TSTA, TCON, TCFG };
						}
					else
						{
						TSTA.other = new TreeBase[] { TCON, TCFG };
						TCON.other = new TreeBase[] { TSTA, TCFG };
						TCFG.other = new TreeBase[] { TSTA, TCON };
						}
					}
				}
			else
				{
				if (UISTT.SeparateNewCfg)
					{
					if (UISTT.SeparateActions)
						{
						TSTA.other = new TreeBase[] { TINT, TCFG, TACT };
						TINT.other = new TreeBase[] { TSTA, TCFG, TACT };
						TCFG.other = new TreeBase[] { TSTA, TINT, TACT };
						TACT.other = new TreeBase[] { TSTA, TINT, TCFG };
						}
					else
						{
						TSTA.other = new TreeBase[] { TINT, TCFG };
						TINT.other = new TreeBase[] { TSTA, TCFG };
						TCFG.other = new TreeBase[] { TSTA, TINT };
						}
					}
				else
					{
					if (UISTT.SeparateActions)
						{
						TSTA.other = new TreeBase[] { TCFG, TACT };
						TCFG.other = new TreeBase[] { TSTA, TACT };
						TACT.other = new TreeBase[] { TSTA, TCFG };
						}
					else
						{
						TSTA.other = new TreeBase[] { TCFG };
						TCFG.other = new TreeBase[] { TSTA };
						}
					}
				}
			}
		}
#endregion
	}
	#endregion
}
