/*
 * Drives the right-hand layout from whichever tree view is current. Selecting a node runs
 * doselect(bool), which stores the selection in shared statics (CUR, CUROBJ, CURSTA). It then asks
 * the concrete tree's doselect(object) for a Flags32 of visible regions and shows or hides panels,
 * bars and grids while layout is suspended. Mouse, drag and window-message handlers route back
 * through refocus and doselect, so focus lands on the visible property grid, field grid or HTML
 * pane. Right-clicking the selected node builds a CtxMenu from the item's type and IDescriptor
 * permissions, and ViewBar picks user views and stores tree separation and sorting settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Solvario;
using static Level.C7;

public partial class QuateRix : FireForm, ILangAware, IMessageFilter {
	abstract partial class TreeBase: FireView {
		/// <summary>
		/// Index into divpos of the layout whose divider weight is in use; -1 before the first
		/// selection, so the comparison at the end of doselect differs and a weight gets applied.
		/// </summary>
		static internal int    curdiv =-1;  // current layout
		/// <summary>
		/// One stored divider weight per layout index; doselect saves the current weight into the
		/// outgoing layout's slot and restores the incoming layout's weight.
		/// </summary>
		static internal double[] divpos = { 0.75, 0.5, 0.25, 0.75 }; //divider weights

		///<summary>Select given item and perform other layout actions. Return visible regions.</summary>
		internal abstract Flags32 doselect(object tag);

		/// <summary>
		/// Applies the selected node to the whole UI; force re-runs the layout even when the node
		/// equals prev, as after a sort change. Returns early while inhibit or HIST.Freeze is set,
		/// so a drag-over does not re-layout.
		/// </summary>
		internal void doselect(bool force) {
			if (inhibit || HIST.Freeze) { return; }
			TreeNode node = SelectedNode;
			if (node==null) { return; }
			node.EnsureVisible();
			CUR = this;
			// EnsureVisible and CUR run even for a repeated selection, so clicking back into this
			// tree makes it current without rebuilding panels.
			if (!force && node==prev) { return; }
			CUROBJ = node.Tag;
			// Cleared here; the concrete doselect(object) may set it, which later triggers a state
			// view refresh.
			CURSTA = null;
			// Resets the old node's colors; deselect lets its tree release the old item, and a Con
			// item then reapplies its own node coloring over the defaults.
			if (prev!=null && prev!=node) {
				prev.BackColor = Color.Empty;
				prev.ForeColor = SystemColors.ControlText;
				(prev.TreeView as TreeBase)?.deselect(prev.Tag);
				(prev.Tag as Con)?.ColorizeNode();
			}
			node.BackColor = SystemColors.Highlight;
			node.ForeColor = SystemColors.HighlightText;
			if (FAST!=0 || this==TSTA || this==TCON) { FAST = F.None; }
			// pix keeps the outgoing layout index; its weight is saved only while the second
			// splitter panel is shown.
			int pix = curdiv;
			if (!DIV.Panel2Collapsed) { divpos[curdiv] = DIV.Weight; }
			// Reset to 0; the concrete doselect may pick another layout by assigning curdiv.
			curdiv = 0;
			// Grids are unbound before the concrete doselect runs so no object from the previous
			// node stays attached.
			PROPS.It = null;
			FGRID.It = null;
			FGRID.TableMode = false;
			FGRID.Columns.Clear();
			// Layout stays suspended on all four containers until every visibility change is done,
			// then is resumed in the same set below.
			MDIV.Panel2.SuspendLayout();
			DIV.SuspendLayout();
			DIV.Panel1.SuspendLayout();
			DIV.Panel2.SuspendLayout();
			Flags32 p = doselect(CUROBJ);
			// When the concrete tree requested none of the flags in mask 0x4E0, the config bar is
			// shown by default.
			if (p.Any(0x4E0)==false) { p[SHOW_C7BAR] = true; }
			// Hiding panel 1 forces bit 0x01, which keeps panel 2 expanded, so the splitter never
			// has both panels collapsed.
			if (p[HIDE_DIVP1]) { p[0x01] = true; }
			DIV. Panel2Collapsed = !p[0x01];
			DIV. Panel1Collapsed = p[HIDE_DIVP1];
			XBOX.Visible = p[0x08];
			MEMO.Visible = p[SHOW_MEMO];
			UTXBOX.Visible = p[SHOW_UTXBOX];
			SMEMO.Visible = p[SHOW_SMEMO];
			SMPNL.Visible = p[SHOW_SMEMO];
			HTML.Visible = p[SHOW_HTML];
			// Setting Always shows the bar, Never hides it, anything else follows the flag; e.g.
			// CfgBar Never with SHOW_C7BAR set still hides C7BAR.
			C7BAR.Visible = UISTT.CfgBar ==UIStt.ShowCfgBar.Always  || UISTT.CfgBar !=UIStt.ShowCfgBar.Never  && p[SHOW_C7BAR];
			D7BAR.Visible = UISTT.DispBar==UIStt.ShowCfgBar.Always  || UISTT.DispBar!=UIStt.ShowCfgBar.Never  && p[SHOW_D7BAR];
			ICBAR.Visible = p[SHOW_ICBAR];
			DLOG .Visible = p[SHOW_DLOG];
			// Report mode shows the log bar and report and hides the whole DIV splitter.
			LOGBAR.Visible= p[SHOW_REPORT];
			REPORT.Visible= p[SHOW_REPORT];
			DIV.Visible = !p[SHOW_REPORT];
			// Bit 0x2 governs the property pane; it gets CUROBJ only when the concrete doselect
			// did not already bind another object.
			if (!p[0x2]) {
				HDIV.Visible = false;
				PROPS.It = null;
			} else {
				HDIV.Visible = true;
				if (PROPS.It==null) { PROPS.It = CUROBJ; }
			}
			// Bit 0x04 governs FGRID; when hidden its object is unbound.
			if (!p[0x04]) {
				FGRID.Visible = false;
				FGRID.It = null;
			} else {
				FGRID.Visible = true;
			}
			// The weight is restored only when the layout index changed, so a divider the user
			// dragged keeps its place within one layout.
			if (curdiv!=pix) { DIV.Weight = divpos[curdiv]; }
			if (CURSTA!=null) {
				CURSTA.RefreshView(StateViewRefresh.ViewChange);
				Tools.STATE.Visible = true;
			} else if (this==TCON || this==TSTA) {
				Tools.STATE.Visible = true;
			}
			Tools.TEXT.Visible = false;
			// The texts node swaps the state tool for the text tool.
			if (node==TCFG.nTexts) {
				Tools.TEXT.Visible = true;
				Tools.STATE.Visible = false;
			}
			// Help collapses when the flags ask for it, or when not BASIC and the help setting is
			// off.
			HDIV.Panel2Collapsed = p[HIDE_HELP] || !BASIC && !UISTT.ShowHelp;
			flags = p;
			UI.ResumeAndPerformLayout(MDIV.Panel2);
			UI.ResumeAndPerformLayout(DIV);
			UI.ResumeAndPerformLayout(DIV.Panel1);
			UI.ResumeAndPerformLayout(DIV.Panel2);
			// prev is updated only after layout so the next call can restore this node's colors.
			prev = node;
			// If a sibling view in other holds focus, focus is pulled back to this tree.
			foreach (var vw in this.other) { if (vw.Focused) { Focus(); } }
			HIST.Add(node); // uloz historii v konci
			VIEWBAR.ensure(vb);
			refocus(false);
		}

		/// <summary>
		/// Message 0x400 (WM_USER) is the one refocus(true) posts, giving a second refocus after
		/// the current mouse handling has finished.
		/// </summary>
		protected override void WndProc(ref Message m) {
			if (m.Msg == 0x400) { refocus(false); }
			base.WndProc(ref m);
		}
		/// <summary>
		/// Makes this tree current if it is not, then focuses the first visible pane in the order
		/// PROPS, FGRID, HTML; post also queues 0x400 to repeat this later.
		/// </summary>
		void refocus(bool post) {
			if (inhibit) { return; }
			if (CUR != this) { doselect(false); }
			if (PROPS.Visible) { PROPS.Focus(); // tady focusuj
			} else if (FGRID.Visible) { FGRID.Focus();
			} else if (HTML .Visible) { HTML.Focus(); }
			if (post) { WinApi.PostMessage(this,0x400); }
		}
		protected override void OnAfterSelect(TreeViewEventArgs e) {
			if (inhibit) { return; }
			doselect(false);
			base.OnAfterSelect(e);
		}
		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			refocus(true);
		}
		protected override void OnMouseUp(MouseEventArgs e) {
			refocus(true);
			base.OnMouseUp(e);
			if (e.Button==MouseButtons.Right) {
				// The menu opens only when no button is still held, this tree is current and the
				// click landed on the selected node.
				if (Control.MouseButtons != 0 || CUR!=this || SelectedNode != GetNodeAt(e.Location)) { return; }
				var mn = BuildContextMenu();
				if (mn!=null) { mn.Show(this, e.Location); }
			} else if (e.Button==MouseButtons.Left && (FAST!=0 || this==TSTA || this==TCON)) {
				FastComm(); // musi byt az po base
			}
		}
		/// <summary>
		/// Drag starts only with the left button on a node of this tree; selecting it first makes
		/// it the SelectedNode that OnDragOver reads as the source.
		/// </summary>
		protected override void OnItemDrag(ItemDragEventArgs e) {
			if (e.Button != MouseButtons.Left) { return; }
			var node = e.Item as TreeNode;
			if (node==null || node.TreeView!=this) { return; }
			SelectedNode = node;
			var tag = node.Tag;
			if (candrag(tag)) { DoDragDrop(node, DragDropEffects.Move); }
		}
		protected override void OnDragEnter(DragEventArgs drgevent) {
			// Accepts whatever effect the source allows.
			drgevent.Effect = drgevent.AllowedEffect;
		}
		/// <summary>
		/// drag is called on every move over another node; HIST.Freeze makes doselect return early
		/// meanwhile, so reordering adds no history or relayout.
		/// </summary>
		protected override void OnDragOver(DragEventArgs e) {
			TreeNode src = SelectedNode, dst = GetNodeAt(PointToClient(new Point(e.X, e.Y)));
			if (src==dst || src==null || dst==null) { return; }
			HIST.Freeze = true;
			try {
				drag(src.Tag, dst.Tag);
			} finally { HIST.Freeze = false; }
		}
		/// <summary>
		/// Commits pending edits, then returns null unless the item is an IDescriptor that can be
		/// deleted or can take inner items.
		/// </summary>
		protected virtual ContextMenuStrip BuildContextMenu() {
			IDE.AcceptEditor();
			object actual = SelectedNode.Tag;
			IDescriptor dsc = actual as IDescriptor;
			if (dsc==null) { return null; }
			var lst = actual as IListSource;
			// The inner collection is IListSource.GetList when it holds a list collection,
			// otherwise the item itself as IList.
			var col = lst!=null && lst.ContainsListCollection ? lst.GetList() : actual as IList;
			bool can = dsc.CanDelete;
			bool canadd = col!=null && dsc.CanAddInner;
			if (can==false && canadd==false) { return null; }
			return new CtxMenu(actual,dsc,col);
		}
	}
	sealed class CtxMenu: ContextMenuStrip {
		/// <summary>
		/// Shared images; NewActBitmap reuses the run bitmap.
		/// </summary>
		internal static Image
			DeleteBitmap = Level.Images.Delete.ToBitmap(),
			RunActBitmap = Level.Images.Action.ToBitmap(),
			NewActBitmap = RunActBitmap,
			CloneBitmap  = Level.Images.CloneCopy.ToBitmap();
		protected object it;
		protected IDescriptor dsc;
		protected IList lst;
		/// <summary>
		/// Set when the menu belongs to a grid row; OnCreateItem then selects the new item inside
		/// that row instead of in a tree.
		/// </summary>
		protected Grid.Reflected row;
		/// <summary>
		/// Addresses parsed from the clipboard at construction; null when none parsed.
		/// </summary>
		ulong[] btns;
		internal CtxMenu(object it, IDescriptor dsc, IList lst, Grid.Reflected row = null) {
			this.it = it;
			this.dsc = dsc;
			this.lst = lst;
			this.row = row;
			bool can = dsc.CanDelete;
			bool canadd = lst!=null && dsc.CanAddInner;
			string name = Tools.GetName(it);

			SuspendLayout();
			// An ActList gets only New Action and returns here, so it has no delete entry even
			// when CanDelete is true.
			if (it is ActList) { // interni operace na : seznam akci (+akci, klonuj)
				Items.Add(new ToolStripMenuItem(Lang.cz?"Nová akce":"New Action", NewActBitmap, OnNewAction));
				ResumeLayout();
				return;
			}
			if (it is Program) {
				Items.Add(new ToolStripMenuItem((Lang.cz?"Spusť ":"Run ")+name, RunActBitmap, OnRunAction) { Font = BoldFont, ShortcutKeyDisplayString="F5", Enabled=CONNECTED });
				Items.Add(new ToolStripSeparator());
				Items.Add(new ToolStripMenuItem(Lang.cz?"Nová akce":"New Action", NewActBitmap, OnNewAction));
				Items.Add(new ToolStripMenuItem((Lang.cz?"Klonuj akci ":"Clone Action ")+name, CloneBitmap, OnClone));
				Items.Add(new ToolStripSeparator());
				Items.Add(new ToolStripSeparator()); //shortcut line for gui accel
			} else if (it is Level.C7.Named) { // : klonuj
				Items.Add(new ToolStripMenuItem((Lang.cz?"Klonuj ":"Clone ")+name, CloneBitmap, OnClone));
				Items.Add(new ToolStripSeparator());
				Items.Add(new ToolStripSeparator()); //shortcut line for gui accel
			}
			if (it is TextList) { // : novy text
				Items.Add(new ToolStripMenuItem(Lang.cz?"Nový text":"New Text", Level.Images.Text.ToBitmap(), OnCreateText) { Tag = typeof(UserText) });
			} else if (canadd) {
				Items.Add(new ToolStripMenuItem(STR.Invariant(Lang.cz?"Přidej do {0}:":"Add to {0}:",name)) { Font = BoldFont });
				Items.Add(new ToolStripSeparator());
				// One entry per non-internal XmlItem attribute; Tag holds the type for
				// OnCreateItem, and Separe adds a separator before the entry.
				foreach (XmlItemAttribute att in XmlItemAttribute.NoInternals<XmlItemAttribute>(it.GetType().GetAttributes<XmlItemAttribute>())) {
					if (att.Separe) { Items.Add(new ToolStripSeparator()); }
					Items.Add(new ToolStripMenuItem(TYPE.GetDisplayName(att.Type),GetImageForType(att.Type), OnCreateItem) { Tag=att.Type });
				}
			}
			#region button selsen from multi
			if (it is IdButton.Multi) {
				btns = null;
				// Each clipboard line goes through AddressConverter; lines that throw are skipped,
				// and the paste entry is enabled only if at least one converted.
				if (Clipboard.ContainsText()) {
					var buty = new FireList<ulong>();
					foreach (string linka in Clipboard.GetText().SplitLines()) {
						try { buty.Add(Dallas.AddressConverter.Convert(linka,1)); }
						catch { }
					}
					if (buty.Count>0) { btns = buty.ToArray(); }
				}
				Items.Add(new ToolStripMenuItem(Lang.cz?"Vlož ze schránky":"Paste from Clipboard",null,OnPasteButton) { Enabled = btns!=null });
				if (can) { Items.Add(new ToolStripSeparator()); }
			}
			#endregion
			if (can) { // MUST BE LAST : delete
				// The extra separators appear only when add entries sit above the delete entry.
				if (canadd) {
					Items.Add(new ToolStripSeparator());
					Items.Add(new ToolStripSeparator()); //shortcut line for gui accel
				}
				Items.Add(new ToolStripMenuItem((Lang.cz?"Smaž ":"Delete ")+name, DeleteBitmap, OnDeleteItem) { ShortcutKeyDisplayString="DEL" });
			}
			ResumeLayout();
		}
		void OnDeleteItem(object sender, EventArgs e) {
			Tools.Delete(it,dsc);
		}
		/// <summary>
		/// Every unit not marked MultiSkip gets the program name followed by " 1" as its command
		/// and runact queued on Once; the loop stops after a unit marked MultiLast.
		/// </summary>
		void OnRunAction(object sender, EventArgs e) {
			if (CONNECTED==false) { return; }
			foreach (var u in UNITS) {
				if (u.MultiSkip) { continue; }
				u.actcmd = ((Program)it).Name+" 1";
				u.Once += u.runact;
				if (u.MultiLast) { break; }
			}
		}
		void OnNewAction(object sender, EventArgs e) {
			TACT.Select(CFG.Actions.AddNew().node);
		}
		void OnClone(object sender, EventArgs e) {
			IDE.select(((Obj)it).Clone());
		}
		void OnCreateText(object sender, EventArgs e) {
			IDE.AcceptEditor();
			IDE.select(CFG.Texts.AddNew());
		}
		/// <summary>
		/// Creates the tagged type, lets an IUserCreated item initialize with IDE, appends it to
		/// lst, then selects it: in the grid row, in its tree, under its parent program for a
		/// Command, or in the PROPS root.
		/// </summary>
		void OnCreateItem(object sender, EventArgs e) {
			object ret = TYPE.New((Type)((ToolStripItem)sender).Tag);
			var ic   = ret as IUserCreated;
			if (ic!=null) { ic.OnCreated(IDE); }
			lst.Add(ret);
			if (row!=null) {
				row.Expanded = true;
				int len = row.Count;
				for (int i=0; i<len; i++) { if (Equals(row[i].Value,ret)) { PROPS.Selected = row[i]; break; } }
				var sel = PROPS.Selected;
				if (sel!=null && sel.Expandable) { sel.Expanded = true; }
			} else {
				var named = ret as Level.C7.Named;
				if (named!=null && named.node!=null) {
					if (named is Command) { // fce ma vlastni
						TACT.Select(((Program)named.Parent).node);
					} else {
						named.node.TreeView.SelectedNode = named.node;
					}
				} else if (PROPS.Visible) {
					foreach (Grid.Row fr in PROPS.Root) {
						if (fr.Value==ret) {
							PROPS.Selected = fr;
							PROPS.SelectInner();
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Merges pasted addresses into a copy of Addresses: each nonzero one not yet present takes
		/// the first zero slot, else it is dropped. E.g. {5,0,0} with paste {5,7} gives {5,7,0}.
		/// </summary>
		void OnPasteButton(object sender, EventArgs args) {
			var btn = it as IdButton.Multi;
			if (btn==null || btns==null) { return; }
			var cur = btn.Addresses;
			var mod = new ulong[cur.Length];
			cur.CopyTo(mod,0);
			foreach (var btn2 in btns) {
				if (btn2==0) { continue; }
				int free = -1;
				for (int i=0; i<mod.Length; i++) {
					// A duplicate resets free before breaking, so the address is skipped even if a
					// zero slot was seen earlier.
					if (mod[i]==btn2) { free = -1;
						break;
					} if (free<0 && mod[i]==0) { free = i; }
				}
				if (free>=0) { mod[free] = btn2; }
			}
			btn.Addresses = mod;
		}
	}
	sealed partial class ViewBar: Strip {
		bool inhibit;
		/// <summary>
		/// p[0] is the active user view (1-3) and p[1..3] hold each view's VB flag byte; with
		/// p[0]=1, flags reads 0x3F.
		/// </summary>
		internal byte[] p = new byte[] { 1,0x3F,0x38,35 };

		/// <summary>
		/// Tag is the view index passed to select on click.
		/// </summary>
		internal Strip.Button    chUser1 = new Strip.Button("All","Vše") { Tag=(byte)1, Checked=true };
		internal Strip.Button    chUser2 = new Strip.Button("Configs","Konfigurace") { Tag=(byte)2 };
		internal Strip.Button    chUser3 = new Strip.Button("Other","Ostatní") { Tag=(byte)3 };
		internal Strip.DropButton dbMore = new Strip.DropButton((Image)Level.Images.Wrench.ToBitmap(),"") { Alignment=ToolStripItemAlignment.Right, DisplayStyle=ToolStripItemDisplayStyle.Image };
		internal Strip.Ctx       ddMore = new Strip.Ctx();
		internal Strip.MenuItem  chState = new Strip.MenuItem(FireImgs.State,"State, Report and Settings","Stav, report a nastavení") { CheckOnClick=true, Checked=true };
		internal Strip.MenuItem  chGalery= new Strip.MenuItem(Level.Images.DownFolder.ToBitmap(),"Gallery of Connections","Galerie spojení")          { CheckOnClick=true, Checked=true };
		internal Strip.MenuItem  chNewCfg= new Strip.MenuItem(Level.Images.Intern.ToBitmap(),"Other Configurations","Další konfigurace")            { CheckOnClick=true, Checked=true };
		internal Strip.MenuItem  chOldCfg= new Strip.MenuItem(Level.Images.Param.ToBitmap(),"Configuration","Konfigurace")                          { CheckOnClick=true, Checked=true };
		internal Strip.MenuItem  chActions=new Strip.MenuItem(Level.Images.Action.ToBitmap(),"Actions","Akce")                                      { CheckOnClick=true, Checked=true };
		internal Strip.MenuItem  chHistory= new Strip.MenuItem(Level.Images.Dial.ToBitmap(),"History, Tools, Units and Terminal","Historie, nástroje, jednotky a terminál") { CheckOnClick=true, Checked=true };
		internal Strip.MenuItem  chSepGal= new Strip.MenuItem(Level.Images.Dial.ToBitmap(),"Separate Connection Galery","Oddělit galerii spojení")    { CheckOnClick=true };
		internal Strip.MenuItem  chSepAct= new Strip.MenuItem(Level.Images.Action.ToBitmap(),"Separate Actions (Programs)","Oddělit akce (programy)")      { CheckOnClick=true };
		internal Strip.MenuItem  chSepNew= new Strip.MenuItem(Level.Images.Intern.ToBitmap(),"Separate Other Configurations","Oddělit další konfigurace")        { CheckOnClick=true };
		internal Strip.MenuItem  chSorting= new Strip.MenuItem(FireImgs.AlphaSort,"Sort By Name","Řadit dle jména") { CheckOnClick=true, Checked=true, ShortcutKeyDisplayString="F9" };

		///<summary>Current flags.</summary>
		internal VB flags { get { return (VB)p[p[0]]; } }
		internal bool firstTime;

		internal ViewBar() {
			Dock = DockStyle.Top;
			#region UI creation
			UI.AddItems(this, chUser1, chUser2, chUser3, dbMore);
			dbMore.DropDown = ddMore;
			UI.AddItems(ddMore, chState, chGalery, chNewCfg, chOldCfg, chActions, new Strip.Break(), chHistory,
				new Strip.Break(), chSepGal, chSepAct, chSepNew, new Strip.Break(), chSorting);
			ddMore.Opening += MoreOpening;
			EventHandler ch = CheckedChanged;
			chState.CheckedChanged += ch;
			chGalery.CheckedChanged += ch;
			chNewCfg.CheckedChanged += ch;
			chOldCfg.CheckedChanged += ch;
			chActions.CheckedChanged += ch;
			chHistory.CheckedChanged += ch;
			chSepGal.CheckedChanged += ch;
			chSepAct.CheckedChanged += ch;
			chSepNew.CheckedChanged += ch;
			chSorting.CheckedChanged += ch;
			chUser1.Click += UserClick;
			chUser2.Click += UserClick;
			chUser3.Click += UserClick;
			#endregion
		}
		void MoreOpening(object sender, System.ComponentModel.CancelEventArgs e) {
			// Each separation check mirrors whether the two trees are distinct instances, and the
			// matching view entry is visible only then; checked entries are drawn bold.
			chSepGal.Font = (chSepGal.Checked=chGalery.Visible= TCON!=TSTA) ? BoldFont : MenuFont;
			chSepAct.Font = (chSepAct.Checked=chActions.Visible= TACT!=TCFG) ? BoldFont : MenuFont;
			chSepNew.Font = (chSepNew.Checked=chNewCfg.Visible= TINT!=TCFG) ? BoldFont : MenuFont;
			chState.Font = chState.Checked ? BoldFont : MenuFont;
			chGalery. Font = chGalery.Checked ? BoldFont : MenuFont;
			chNewCfg.Font = chNewCfg.Checked ? BoldFont : MenuFont;
			chOldCfg.Font = chOldCfg.Checked ? BoldFont : MenuFont;
			chActions.Font = chActions.Checked ? BoldFont : MenuFont;
			chHistory.Font = chHistory.Checked ? BoldFont : MenuFont;
			chSorting.Font = chSorting.Checked ? BoldFont : MenuFont;
		}
		void UserClick(object sender, EventArgs e) { select((byte)((Strip.Button)sender).Tag); }
		/// <summary>
		/// Sorting stores the setting and, once TCFG exists, forces the current tree to reselect;
		/// separation checks only store settings; other checks update the active view's flag byte
		/// unless inhibit.
		/// </summary>
		void CheckedChanged(object sender, EventArgs e) {
			if (sender==chSorting) {
				UISTT.SortOjects = chSorting.Checked;
				if (TCFG!=null) { TreeBase.CUR.doselect(true); }
			} else if (sender==chSepGal) {
				UISTT.SeparateGalery = chSepGal.Checked;
			} else if (sender==chSepAct) {
				UISTT.SeparateActions = chSepAct.Checked;
			} else if (sender==chSepNew) {
				UISTT.SeparateNewCfg = chSepNew.Checked;
			} else if (!inhibit) { update(ref p[p[0]]); }
		}
		/// <summary>
		/// The overloads all funnel into select(int,bool,bool), with false for any omitted flags.
		/// </summary>
		internal void select(VP n) {
			select((byte)n);
		}
		internal void select(int n) {
			select(n,false,false);
		}
		internal void select(VP n, bool force) {
			select((byte)n, force);
		}
		internal void select(int n, bool force) {
			select(n,force,false);
		}
	}
}
