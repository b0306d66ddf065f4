/*
 * The main IDE window. The constructor builds the shared panels, trees, bars and split containers
 * into global fields, loads settings and restores the window bounds. It then nests the splits into
 * a fixed layout and applies language texts before choosing the basic or full perspective. OnShown
 * reopens the remembered configurations or a file passed on the command line. linksOpened and
 * linksClosed start and stop a 250 ms Win32 timer, which WndProc turns into periodic caption and
 * state-view refreshes. Moving or resizing the window writes its bounds back to UISTT, and closing
 * checks for unsaved work and pending writes before closing connections and saving settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Solvario;
using Level;
using static Level.D7;

	public partial class QuateRix: FireForm, ILangAware, IMessageFilter {
		/// <summary>
		/// Hidden until a connection exists. updateCaption toggles both controls and fills the box
		/// with the current unit's text1, and OnLangChanged sets the label text.
		/// </summary>
		readonly Label
			CfgVerLbl=new Label{ AutoSize=false, TextAlign=System.Drawing.ContentAlignment.MiddleRight, AutoEllipsis=true, Visible=false };
		readonly TextBox
			CfgVerBox=new TextBox{ AutoSize=false, ReadOnly=true, BackColor=System.Drawing.SystemColors.Window, Visible=false };

		internal QuateRix(string[] args) {
			UI.ApplicationThreadExceptionCaption="IDE Exception";
			UI.DomainUnhandledExceptionCaption="IDE Domain Exception";
			IDE=this;
			STYLE=new MainStyle();
			this.Font=STYLE.MainFont;
			this.Text=IDEVER;
			this.MinimumSize=new System.Drawing.Size(600,400);
			Rectangle workingArea=Screen.PrimaryScreen.WorkingArea;
			// The size is 7/8 of the primary working area, clamped to 600–1000 by 450–900. For
			// 1920x1040 it gives min(1000,1680)=1000 by min(900,910)=900, and for 800x600 it gives
			// 700 by 525.
			this.ClientSize=new Size(Math.Max(600,Math.Min(1000,workingArea.Width*7/8)),Math.Max(450,Math.Min(900,workingArea.Height*7/8)));
			this.StartPosition=FormStartPosition.CenterScreen;

			DLOG=new DebugLog{ Dock=DockStyle.Fill, Visible=false };
			CONS=new Con.List();
			CONN=new TreeNode();
			CONC=new ComboBox{ Font=this.Font, Width=150, DropDownStyle=ComboBoxStyle.DropDownList };
			// The combo height is fixed from PreferredHeight so that CONP, sized from it next,
			// fits exactly one combo row.
			CONC.Height=CONC.PreferredHeight;
			CONP=new Panel{ Font=this.Font, Dock=DockStyle.Top, Height=CONC.Height };
			CONE=new TextBox{ Width=150 };
			CONE.Height=CONE.PreferredHeight;
			PROPS=new Props{ Dock=DockStyle.Fill, Divider=-350 };
			TOOLS=new Tools();
			Tools.STATE=new StateTools();
			Tools.TEXT=new TextTools();

			MDIV=new FireSplit(false,100,1){ Size=new Size(1000,900), Panel1MinSize=120 };
			TDIV=new FireSplit(true,0.3){ Size=new Size(220,900), Panel1MinSize=120, Panel2MinSize=160 };
			GDIV=new FireSplit(true,0.4){ Size=new Size(220,270), Panel1MinSize=80, Panel2MinSize=30 };
			IDIV=new FireSplit(true,0.2){ Size=new Size(220,630), Panel1MinSize=30, Panel2MinSize=100 };
			CDIV=new FireSplit(true,0.3){ Size=new Size(220,500), Panel1MinSize=80, Panel2MinSize=80 };
			RDIV=new FireSplit(false,60,2){ Size=new Size(776,500), Panel2MinSize=100 };
			XDIV=new FireSplit(true,0.2){ Size=new Size(145,500) };
			DIV=new FireSplit(true,0.5){ Size=new Size(700,900) };    // prop: Props, Text, HelpBox
			DDIV=new FireSplit(false,0.4){ Size=new Size(700,448) };
			HDIV=new FireSplit(true,22,2){ Size=new Size(700,448), Panel2MinSize=22 };
			VDIV=new FireSplit(false,0.6666666666666666){ Size=new Size(200,500) };
			XBOX=new ExtraBox{ Dock=DockStyle.Bottom, Visible=false, Font=MonoFont };
			FGRID=new DataGrid{ Dock=DockStyle.Fill, Visible=false };
			MEMO=new FireMemo{ Dock=DockStyle.Fill, BorderStyle=BorderStyle.FixedSingle, ScrollBars=ScrollBars.Vertical, BackColor=STYLE.MainBackground };
			UTXBOX=new TextBox{ Dock=DockStyle.Fill, BorderStyle=BorderStyle.FixedSingle, ScrollBars=ScrollBars.Vertical, BackColor=STYLE.MainBackground, Visible=false, Font=MonoFont, Multiline=true };
			SMEMO=new FireMemo{ Dock=DockStyle.Fill, BorderStyle=BorderStyle.FixedSingle, ScrollBars=ScrollBars.Vertical, BackColor=STYLE.MainBackground,
				DefaultScrollUp=true };
			SMPNL=new CompositingPanel(SMEMO);
			HTML=new WebBrowser{ Dock=DockStyle.Fill, Visible=false, AllowWebBrowserDrop=false, IsWebBrowserContextMenuEnabled=false, WebBrowserShortcutsEnabled=false };
			DISP=new PageView{ Design=true, Dock=DockStyle.Fill, DynamicOrientation=false, BackgroundImage=DispImgs.Background, BackgroundImageLayout=ImageLayout.Stretch };
			DISP2=new PageView{ Design=true, Dock=DockStyle.Fill, DynamicOrientation=false, BackgroundImage=DispImgs.Background, BackgroundImageLayout=ImageLayout.Stretch };
			REPORT=new ReportMap{ LoadLimit=10*1024 };
			HELP=new HelpBox{ Dock=DockStyle.Fill };
			HIST=new History{ Dock=DockStyle.Fill };
			VIEWBAR=new ViewBar();
			EVTBAR=new EventBar();

			// Stored settings are loaded here, before the window position, bar visibility and tree
			// layout are read from UISTT below.
			Stt.load();

			// updatingBounds makes checkWinPos ignore the resize and move events raised while the
			// saved bounds are applied, so restoring them does not mark settings dirty.
			updatingBounds=true;
			Rectangle pos=UISTT.WindowPos;
			// Saved bounds are used only if UI.TestVisibleArea accepts them; otherwise the window
			// stays centred with the size computed above.
			if (UI.TestVisibleArea(pos)) {
				this.StartPosition=FormStartPosition.Manual;
				this.Bounds=pos;
			}
			if (UISTT.WindowMax) this.WindowState=FormWindowState.Maximized;
			updatingBounds=false;

			ICBAR=new IntCfgBar{ Visible=false };
			D7BAR=new DisplayBar{ Visible=false };
			C7BAR=new ConfigBar{ Visible=UISTT.CfgBar==UIStt.ShowCfgBar.Always};
			D7BAR.it.RelatedConfig=C7BAR.it;
			LOGBAR=new ReportBar{ Visible=false };

			// When a Separate flag is off, one tree instance fills several roles. For example,
			// SeparateNewCfg false with SeparateActions true makes TINT and TCFG the same CfgTree
			// and gives TACT its own ActionTree. The reference checks in the layout below rely on
			// this sharing.
			if (UISTT.SeparateGalery) {
				TSTA=new IdeTree(); TCON=new ConTree();
			} else TCON=TSTA=new IdeTree();
			if (UISTT.SeparateNewCfg) {
				if (UISTT.SeparateActions) { TCFG=new CfgTree(); TINT=new IntTree(); TACT=new ActionTree(); }
				else { TACT=TCFG=new CfgTree(); TINT=new IntTree(); }
			} else {
				if (UISTT.SeparateActions) { TINT=TCFG=new CfgTree(); TACT=new ActionTree(); }
				else TACT=TINT=TCFG=new CfgTree();
			}
			TreeBase.FillOther();

			// Computed before initConnections runs, from the connection count at this point.
			VIEWBAR.firstTime=CONS.Count==0;
			initConnections();

			ICBAR.SetMruList(STT.IntCfgMru,true);
			D7BAR.SetMruList(STT.DisplayMru,true);
			C7BAR.SetMruList(STT.ConfigMru,true);

			if (CONS.expand) CONN.Expand();

			TDIV.Add1(GDIV);    // Galery
			GDIV.Add1(TSTA);
			// A shared TSTA/TCON instance can sit in only one panel, so the second Galery panel is
			// collapsed instead.
			if (TCON!=TSTA) GDIV.Add2(TCON); else GDIV.Panel2Collapsed=true;
			TDIV.Add2(IDIV);
			// A shared TINT and TCFG means there is no separate interface tree, so the upper panel
			// of IDIV is collapsed.
			if (TINT!=TCFG) IDIV.Add1(TINT); else IDIV.Panel1Collapsed=true;
			IDIV.Add2(CDIV);
			CDIV.Add1(TCFG);
			// As with IDIV, a shared TACT/TCFG instance leaves the lower CDIV panel collapsed.
			if (TACT!=TCFG) CDIV.Add2(TACT); else CDIV.Panel2Collapsed=true;

			DIV.Panel2Collapsed=true;
			DDIV.Panel2Collapsed=true;
			UI.AddControl(HDIV.Panel1,PROPS);
			UI.AddControl(HDIV.Panel2,HELP);
			HDIV.Panel2.BorderStyle=BorderStyle.FixedSingle;
			UI.AddControls(DIV.Panel1,HDIV,FGRID,DLOG,XBOX);
			UI.AddControls(DDIV.Panel1,UTXBOX,MEMO,SMPNL,HTML);
			UI.AddControl(VDIV.Panel1,DISP);
			UI.AddControl(VDIV.Panel2,DISP2);
			UI.AddControl(DDIV.Panel2,VDIV);
			VDIV.Resize+=DispViewResize;
			UI.AddControl(DIV.Panel2,DDIV);
			UI.AddControls(RDIV.Panel1,DIV,REPORT,EVTBAR);
			UI.AddControl(RDIV.Panel2,XDIV);
			UI.AddControl(XDIV.Panel1,HIST);
			UI.AddControl(XDIV.Panel2,new ToolsContainer());
			UI.AddControls(MDIV.Panel1,TDIV,VIEWBAR);
			UI.AddControls(MDIV.Panel2,RDIV,LOGBAR,ICBAR,D7BAR,C7BAR); // only RDIV is visible but LOGBAR must process keyboard command
			UI.AddControls(this,   // last
				MDIV,CONP,this.MainMenuStrip=MENU=new MainMenu()
			);

			// OnLangChanged calls ConSel and PropsSelection, which touch CONN, PROPS and FGRID, so
			// it runs only after all of them are created and placed.
			OnLangChanged(this,EventArgs.Empty);

			MENU.OnLangChanged(this,EventArgs.Empty);
			TCFG.OnLangChanged(this,EventArgs.Empty);
			Lang.notify(TOOLS);
			Lang.notify(Tools.STATE);
			Lang.notify(Tools.TEXT);

			// The handlers are attached after the initial PropsSelection call made by
			// OnLangChanged.
			PROPS.Action+=PropsNavigate;
			PROPS.Selection+=PropsSelection;

			// Without the startup menu, the saved mode is restored. Full mode reloads perspectives
			// 1–3 from savedPerspectives and calls FullMode(false), so HIST is not added to them.
			// savedPerspectives[0] holds the index to select. With the startup menu, basic mode is
			// forced and the help node is selected.
			if (!UISTT.ShowStartupMenu) {
				if (UISTT.Mode==UIStt.ModeType.Basic) BasicMode(); else {
					VIEWBAR.change(1,(VB)UISTT.savedPerspectives[1]);
					VIEWBAR.change(2,(VB)UISTT.savedPerspectives[2]);
					VIEWBAR.change(3,(VB)UISTT.savedPerspectives[3]);
					FullMode(false);
				}
				VIEWBAR.select((int)UISTT.savedPerspectives[0],true);
			} else {
				BasicMode();
				TSTA.Select(TSTA.nHelp);
			}

			Application.AddMessageFilter(this);
			EVTBAR.push(0,Lang.cz?"Aplikace spuštěna":"Application started");

			// Only a single argument with a .gc7 or .xc7 extension is remembered. The catch
			// swallows exceptions from GetExtension on a malformed path.
			if (args.Length==1) {
				try {
					String extension=Path.GetExtension(args[0]);
					if (STR.EqualsOIC(extension,".gc7") || STR.EqualsOIC(extension,".xc7")) cmdLineFile=args[0];
				} catch {}
			}
		}

		/// <summary>
		/// The remembered selections are reopened only when LoadConfigs is set. The config MRU is
		/// skipped when a command-line file exists so that file opens instead, and a failing
		/// version check is ignored.
		/// </summary>
		protected override void OnShown(EventArgs e) {
			if (UISTT.LoadConfigs) {
				if (STT.IntCfgMru!=null) ICBAR.Select(STT.IntCfgMru.select);
				if (STT.DisplayMru!=null) D7BAR.Select(STT.DisplayMru.select);
				if (STT.ConfigMru!=null && cmdLineFile==null) C7BAR.Select(STT.ConfigMru.select);
			}
			if (cmdLineFile!=null) C7BAR.Open(cmdLineFile);
			try { UISTT.VerCheck.Check(); } catch {}
			base.OnShown(e);
		}

		#region Perspective
		/// <summary>
		/// Overwrites user settings in UISTT with fixed basic-mode values: merged trees, preset
		/// perspectives and an always-visible config bar. It also detaches the ICBAR nodes and
		/// C7BAR.xnode from their trees. A map provider other than OpenStreetMap is cleared.
		/// </summary>
		void BasicMode() {
			BASIC=true;
			STYLE.Reset();
			PROPS.BasicMode=true;
			UISTT.ShowHelp=true;
			UISTT.Perspective1=VB.STA|VB.GAL|VB.NEW|VB.OLD|VB.ACT;
			UISTT.Perspective2=VB.OLD|VB.ACT;
			UISTT.Perspective3=VB.STA|VB.GAL;
			UISTT.SeparateGalery=false;
			UISTT.SeparateActions=false;
			UISTT.SeparateNewCfg=false;
			VIEWBAR.dbMore.Visible=false;
			VIEWBAR.chUser1.Alignment=ToolStripItemAlignment.Right;
			if (ICBAR.node.TreeView!=null) ICBAR.node.TreeView.Nodes.Remove(ICBAR.node);
			if (ICBAR.xnode.TreeView!=null) ICBAR.xnode.TreeView.Nodes.Remove(ICBAR.xnode);
			if (C7BAR.xnode.TreeView!=null) C7BAR.xnode.TreeView.Nodes.Remove(C7BAR.xnode);
			C7.Named.GlobalAddOne=C7.Named.AddOne.No;
			C7.RefConverter.StandardValuesAreExclusive=true;
			UISTT.CfgBar=UIStt.ShowCfgBar.Always;
			if (UISTT.Maps!=GMap.NET.MapProviders.GMapProviders.OpenStreetMap) UISTT.Maps=null;
			HIST.Items.Clear();
			UISTT.GridStyle=Grid.StyleDef.Default;
			UISTT.GridBehave=Grid.Behave.Default;
			UISTT.Tabs="-350; 40; 100:0:5; 40; 40";
			updateCaption();
		}

		/// <summary>
		/// Reattaches the nodes BasicMode removed, inserting ICBAR.node into TINT just before
		/// D7BAR.node. When repair is true, HIST is OR-ed into each perspective. The constructor
		/// passes false so saved perspectives stay as stored.
		/// </summary>
		void FullMode(bool repair=true) {
			BASIC=false;
			if (repair) {
				UISTT.Perspective1|=VB.HIST;
				UISTT.Perspective2|=VB.HIST;
				UISTT.Perspective3|=VB.HIST;
			}
			VIEWBAR.chUser1.Alignment=ToolStripItemAlignment.Left;
			VIEWBAR.dbMore.Visible=true;
			if (ICBAR.node.TreeView==null) TINT.Nodes.Insert(TINT.Nodes.IndexOf(D7BAR.node),ICBAR.node);
			if (ICBAR.xnode.TreeView==null) ICBAR.node.Nodes.Add(ICBAR.xnode);
			if (C7BAR.xnode.TreeView==null) C7BAR.node.Nodes.Add(C7BAR.xnode);
			C7.Named.GlobalAddOne=UISTT.AddOne;
			C7.RefConverter.StandardValuesAreExclusive=!UISTT.CreateByNewName;
			PROPS.BasicMode=false;
			updateCaption();
		}
		#endregion

		bool ILangAware.LangRecursiveNotify { get { return true; } }
		public override void OnLangChanged(object sender,EventArgs e) {
			if (Lang.cz) {
				CONN.Text="Galerie spojení";
				szConnOpen="Spoj"; szConnClose="Rozpoj";
				CfgVerLbl.Text="V jednotce:";
			} else {
				CONN.Text="Connections";
				szConnOpen="Open"; szConnClose="Close";
				CfgVerLbl.Text="In Unit:";
			}
			((ILangAware)CONN.ContextMenuStrip).OnLangChanged(sender,e);
			((ILangAware)CONS.imnu).OnLangChanged(sender,e);
			// The selection handlers are re-run so texts that depend on the current connection and
			// property row are rebuilt in the new language.
			ConSel(this,EventArgs.Empty);
			if (CURSTA is ILangAware) ((ILangAware)CURSTA).OnLangChanged(this,EventArgs.Empty);
			PropsSelection(PROPS,new Grid.RowArgs(PROPS.Selected));
			// The text grid is relocalized only when it currently shows the configuration texts.
			if (CUROBJ==C7BAR.it.Texts) FGRID.LocalizeTextView();
			updateCaption();
		}

		void DispViewResize(object sender,EventArgs e) {
			// Portrait means narrower than tall. A 200x500 view gives Horizontal=true and DISP in
			// mobile layout, while DISP2 takes the opposite layout.
			Boolean portrait=VDIV.Width<VDIV.Height;
			VDIV.Horizontal=portrait;
			DISP.Mobile=portrait;
			DISP2.Mobile=!portrait;
		}

		public void AcceptEditor() {
			// Commits pending cell edits in whichever grids are visible. Notes are taken from MEMO
			// only while the Notes node is selected. An empty memo over notes that were never
			// saved keeps notes null rather than an empty string.
			if (PROPS.Visible) PROPS.AcceptEditor(false); if (FGRID.Visible) FGRID.AcceptEditor(false);
			if (TreeBase.CUR.SelectedNode==TCFG.nNotes)
				C7BAR.notes=MEMO.TextLength==0 && C7BAR.savedNotes==null? null : STR.NormalizeLines(MEMO.Text);
		}

		protected override void OnResize(EventArgs e) {
			checkWinPos();
			base.OnResize(e);
		}
		protected override void OnMove(EventArgs e) {
			checkWinPos();
			base.OnMove(e);
		}

		void checkWinPos() {
			// Records only real changes. The maximized flag is stored whenever the window is not
			// minimized, and bounds are stored only in Normal state. A maximized or minimized
			// window therefore keeps the last normal position for the next start.
			if (UISTT!=null && !updatingBounds &&
				(WindowState!=FormWindowState.Minimized && UISTT.winmax!=(WindowState==FormWindowState.Maximized) ||
					WindowState==FormWindowState.Normal && UISTT.winpos!=this.Bounds)) {
				if (WindowState!=FormWindowState.Minimized) UISTT.winmax=WindowState==FormWindowState.Maximized;
				if (WindowState==FormWindowState.Normal) UISTT.winpos=this.Bounds;
				STT.IsDirty=true;
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e) {
			// A cancel already set by others is kept. The checks short-circuit in order, so a
			// later bar is not asked once an earlier one refuses, and CheckWrites runs last.
			if (e.Cancel || !ICBAR.CheckSaved() || !D7BAR.CheckSaved() || !C7BAR.CheckSaved() || !CheckWrites()) e.Cancel=true;
			base.OnFormClosing(e);
			if (e.Cancel) return;
			// SHUTDOWN is set before connections close so that linksClosed returns early instead
			// of refreshing the hidden UI.
			SHUTDOWN=true;
			this.Visible=false;
			foreach (Con con in CONS) if (con.IsOpen) con.Close();
		}

		Boolean CheckWrites() {
			// Quits silently only when no firmware update and no bar write is in progress;
			// otherwise the user must confirm with Yes.
			if (Unit.fwUpdates==0 && C7BAR.writeCount==0 && D7BAR.writeCount==0 && ICBAR.writeCount==0) return true;
			return MessageBox.Show(Lang.cz?"Opravdu chcete ukončit aplikaci během zápisu/upgrade?\r\n":
				"Do you really want to quit the application during write/upgrade?",Lang.cz?"Ukončení aplikace":"Application Quit",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)==DialogResult.Yes;
		}

		protected override void OnFormClosed(FormClosedEventArgs e) {
			// The DIV weight is stored only while its second panel is shown, into the slot for the
			// current tree's layout.
			if (!DIV.Panel2Collapsed)
				TreeBase.divpos[TreeBase.curdiv]=DIV.Weight;
			// The bars are finished and connections closed before STT.save so that their final
			// state is included in the saved settings.
			ICBAR.fini(); D7BAR.fini(); C7BAR.fini();
			finiConnections();
			STT.save();
			REPORT.CancelTileCaching();
			base.OnFormClosed(e);
		}

		#region Links
		internal void linksClosed() {
			// A guard makes repeated calls no-ops and suppresses the teardown during shutdown.
			if (!CONNECTED || SHUTDOWN) return;
			CONNECTED=false;
			// Timer id 1 is the one WndProc matches for periodic refresh.
			WinApi.KillTimer(this.Handle,1);
			ICBAR.linksClosed(); C7BAR.linksClosed(); D7BAR.linksClosed(); TOOLS.linksClosed(); LOGBAR.linksClosed();
			if (CURSTA!=null) CURSTA.RefreshView(StateViewRefresh.LinksClosed);
			updateCaption();
			updateConColor();
		}

		internal void linksOpened() {
			if (CONNECTED) return;
			CONNECTED=true;
			// A 250 ms timer with id 1 drives the caption and state-view refresh in WndProc while
			// connected.
			WinApi.SetTimer(this.Handle,1,250,IntPtr.Zero);
			ICBAR.linksOpened(); C7BAR.linksOpened(); D7BAR.linksOpened(); TOOLS.linksOpened(); LOGBAR.linksOpened();
			if (CURSTA!=null) CURSTA.RefreshView(StateViewRefresh.LinksOpened);
			updateCaption();
			updateConColor();
		}
		#endregion

		// state cyklická obnova
		protected override void WndProc(ref Message m) {
			// Only the connection timer, id 1, triggers the refresh. State tools refresh only
			// while a state view is current.
			if (m.Msg==0x113 && m.WParam==(IntPtr)1) {    // WM_TIMER
				updateCaption();
				if (CURSTA!=null) {
					CURSTA.RefreshView(StateViewRefresh.Periodic);
					Tools.STATE.RefreshView(StateViewRefresh.Periodic);
				}
			}
			base.WndProc(ref m);
			// Checked after base processing so that a minimize, maximize or restore from the
			// system menu is already applied when the state is read.
			if (m.Msg==0x112) checkWinPos();   // WM_SYSCOMMAND
		}

		Boolean IMessageFilter.PreFilterMessage(ref Message m) {
			// On Windows versions before 10, the wheel message is forwarded to the control under
			// the cursor rather than the focused one. Returning true consumes the original;
			// otherwise it passes through unchanged.
			if (WinApi.WinVer<WinVer.Ten) {
				if (m.Msg==0x20A) {  // WM_MOUSEWHEEL
					int value=m.LParam.ToInt32();
					// LParam packs screen x in the low 16 bits and y in the high bits. The Int16
					// cast and the arithmetic shift keep negative coordinates on monitors left of
					// or above the primary.
					IntPtr hWnd=WinApi.WindowFromPoint(new Point((Int16)value,value>>16));
					if (hWnd!=IntPtr.Zero && hWnd!=m.HWnd) {
						Control control=Control.FromHandle(hWnd);
						if (control!=null) {
							WinApi.SendMessage(control,m.Msg,m.WParam,m.LParam);
							return true;
						}
					}
				}
			}
			return false;
		}

		#region Shared
		internal void updateCaption() {
			// Basic mode uses CPVER as the caption prefix, and full mode uses IDEVER.
			String prefix=BASIC?CPVER:IDEVER;
			// Layout is suspended so the visibility changes of the two CfgVer controls cause a
			// single layout pass.
			CONP.SuspendLayout();
			if (!CONNECTED) {
				this.Text=prefix;
				CfgVerBox.Text="";
				CfgVerBox.Visible=false;
				CfgVerLbl.Visible=false;
			} else {
				// The shared builder is reused and cleared by setting Length to zero.
				UISBLD.Length=0;
				UISBLD.add(prefix);
				Unit unit=UNITS.Current;
				CfgVerBox.Text=unit!=null?unit.text1:"";
				CfgVerBox.Visible=true;
				CfgVerLbl.Visible=true;
				if (unit!=null) {
					// The serial number is padded to eight digits, e.g. 1234 becomes "00001234".
					// FW and CFG are appended only when the unit's version is known, giving a
					// caption like prefix + "  -  S.N.: 00001234; FW: …; CFG: …".
					UISBLD.add("  -  ").add(Lang.cz?"V.Č.: ":"S.N.: ")
						.add(unit.DeviceId.ToInvariantString("D8"));
					if (unit.ver!=null) {
						UISBLD.add("; FW: ").add(unit.ver.FirmVerStr());
						if (unit.text1!=null) UISBLD.add("; CFG: ").add(unit.text1);
					}
				}
				this.Text=UISBLD.ToString();
			}
			CONP.ResumeLayout();
		}
		#endregion
	}
