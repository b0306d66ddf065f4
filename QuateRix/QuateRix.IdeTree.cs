/*
 * Builds the state, report and help branch of the IDE's left tree and maps each node to the
 * content it shows. The constructor registers the tree as TreeBase.CUR, loads the icon list, gives
 * every node an image index and a Tag, fills in texts, then adds the branches and, when the
 * gallery is not a separate tree, the CONN node. When a node is selected, doselect reads its Tag,
 * points the shared panes (MEMO, HTML, CURSTA, FAST) at that content and returns Flags32 bits
 * saying which panes to show. deselect undoes the per-tag state when the selection leaves a node.
 * OnLangChanged relabels the nodes and redisplays help pages that are open.
 */
using System;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Solvario;
using Level;

public partial class QuateRix : FireForm, ILangAware, IMessageFilter
{
	#region IDE Blocks
	private partial class IdeTree : IdeTreeBase, ILangAware, IStateView
	{
		private StringBuilder state = new StringBuilder();
		/// <summary>
		/// Set back to true each time the old overview node is selected, just before this tree
		/// refreshes itself as the current state view.
		/// </summary>
		private bool stateFirst = true;
		/// <summary>
		/// Nodes are created once per tree; OnLangChanged sets their Text, except the three state
		/// children below, which keep their constructor captions.
		/// </summary>
		internal TreeNode nHelp = new TreeNode();
		internal TreeNode nHelpChLog = new TreeNode();
		internal TreeNode nHelpRecords = new TreeNode();
		internal TreeNode nHelpTextCmd = new TreeNode();
		internal TreeNode nHelpSmsCmd = new TreeNode();
		internal TreeNode nStt = new TreeNode();
		internal TreeNode nSta = new TreeNode();
		/// <summary>
		/// OnLangChanged never renames GSM, GPS and CAN/3D, so these captions stay the same in both
		/// languages.
		/// </summary>
		internal TreeNode nStaGsm = new TreeNode("GSM");
		internal TreeNode nStaGps = new TreeNode("GPS");
		internal TreeNode nStaCan = new TreeNode("CAN/3D");
		internal TreeNode nStaOld = new TreeNode("Přehled");
		internal TreeNode nLog = new TreeNode();
		internal TreeNode nRun = new TreeNode();
		internal TreeNode nIo = new TreeNode();

		internal IdeTree()
		{
			BeginUpdate();
			TreeBase.CUR = this;
			// The hidden property tests VIEWBAR.flags against this bit, so the tree counts as
			// hidden whenever the STA bit is clear.
			vb = VB.STA;
			// The order of Add calls fixes the indices used by SetImageIndex below: Dial is 0,
			// DownFolder 1, State 4, Database 7, Help 9, Phone 10, Gps 11 and Engine 12. Inserting
			// an image shifts every index after it.
			ImageList images = new ImageList();
			ImageList.ImageCollection list = images.Images;
			list.Add(Images.Dial);
			list.Add(Images.DownFolder);
			list.Add(Images.BookMark);
			list.Add(Images.Fall);
			list.Add((Image)FireImgs.State);
			list.Add(Images.Action);
			list.Add(Images.Logic);
			list.Add(Images.Database);
			list.Add(Images.Tune);
			list.Add(Images.Help);
			list.Add(Images.Phone);
			list.Add(Images.Gps);
			list.Add(Images.Engine);
			ImageList = images;
			UI.SetImageIndex(nLog, 7);
			UI.SetImageIndex(nSta, 4);
			UI.SetImageIndex(nStaGsm, 10);
			UI.SetImageIndex(nStaGps, 11);
			UI.SetImageIndex(nStaCan, 12);
			UI.SetImageIndex(nStaOld, 4);
			UI.SetImageIndex(nRun, 5);
			UI.SetImageIndex(nIo, 6);
			UI.SetImageIndex(nStt, 8);
			UI.SetImageIndex(nHelp, 9);
			UI.SetImageIndex(nHelpChLog, 9);
			UI.SetImageIndex(nHelpTextCmd, 9);
			UI.SetImageIndex(nHelpSmsCmd, 9);
			UI.SetImageIndex(nHelpRecords, 9);
			// CONN gets its icon here even when it is later left out of this tree.
			UI.SetImageIndex(CONN, 1);
			// doselect and deselect dispatch on Tag. Plain nodes tag themselves, while the state
			// and settings nodes carry the objects they display (UISTT, GENSTA, GSMSTA, GPSSTA,
			// CANSTA).
			nLog.Tag = nLog;
			nRun.Tag = nRun;
			nIo.Tag = nIo;
			nStt.Tag = UISTT;
			nSta.Tag = GENSTA;
			nStaGsm.Tag = GSMSTA;
			nStaGps.Tag = GPSSTA;
			nStaCan.Tag = CANSTA;
			nStaOld.Tag = nStaOld;
			nHelp.Tag = nHelp;
			nHelpChLog.Tag = nHelpChLog;
			nHelpRecords.Tag = nHelpRecords;
			nHelpTextCmd.Tag = nHelpTextCmd;
			nHelpSmsCmd.Tag = nHelpSmsCmd;
			// Runs before the nodes are added, so no node is selected yet and the doselect at its
			// end is skipped.
			OnLangChanged(this, EventArgs.Empty);
			Nodes.AddRange(new TreeNode[] { nLog, nSta, nRun, nIo, nStt, nHelp });
			nSta.Nodes.AddRange(new TreeNode[] { nStaGsm, nStaGps, nStaCan, nStaOld });
			nHelp.Nodes.AddRange(new TreeNode[] { nHelpChLog, nHelpRecords, nHelpTextCmd, nHelpSmsCmd });
			// The connection gallery joins this tree only when it is not a separate tree, and only
			// then is dropping enabled.
			if (!UISTT.SeparateGalery)
			{
				Nodes.Add(CONN);
				AllowDrop = true;
			}
			EndUpdate();
			// Help pages link to each other through about: URLs. This handler turns those links
			// into tree selections.
			HTML.Navigating += (s, e) =>
			{
				string url = e.Url.OriginalString;
				if (!url.StartsWith("about:")) return;
				int hash = url.IndexOf("#");
				// Index 6 skips the "about:" prefix. For example, "about:text.html#x" has its hash
				// at 15, so page = Substring(6, 9) = "text.html". That becomes "text" after .html
				// is stripped, and the handler selects the text-commands node.
				string page = url.Substring(6, (hash < 0 ? url.Length : hash) - 6);
				// about:blank is let through, so pages loaded via DocumentStream and all other
				// about: or non-about URLs navigate normally.
				if (page == "blank") return;
				if (page.EndsWith(".html")) page = page.Substring(0, page.Length - 5);
				if (page != "text") return;
				Select(nHelpTextCmd);
				// Cancelling stops the browser from opening the about: page. The tree selection
				// supplies the content instead.
				e.Cancel = true;
			};
		}

		/// <summary>
		/// Lang.cz picks the Czech caption, otherwise the English one. nLog reads "Report" in both
		/// languages.
		/// </summary>
		public void OnLangChanged(object sender, EventArgs e)
		{
			nHelp.Text			= Lang.cz ? "Nápověda"			: "Help";
			nHelpChLog.Text		= Lang.cz ? "Změny FW"			: "FW Changes";
			nHelpRecords.Text	= Lang.cz ? "Záznamy"			: "Records";
			nHelpTextCmd.Text	= Lang.cz ? "Textové příkazy"	: "Text Commands";
			nHelpSmsCmd.Text	= Lang.cz ? "Seznam parametrů"	: "Parameter List";
			nStt.Text			= Lang.cz ? "Nastavení"			: "Settings";
			nSta.Text			= Lang.cz ? "Stav"				: "State";
			nStaOld.Text		= Lang.cz ? "Přehled (starší)"	: "Overview (old)";
			nLog.Text			= "Report";
			nRun.Text			= Lang.cz ? "Akce a časovače"	: "Actions and Timers";
			nIo.Text			= Lang.cz ? "Vstupy, výstupy, skupiny" : "Inputs, Outputs, Groups";
			// If one of nHelp, nHelpChLog, nHelpTextCmd or nHelpSmsCmd is selected, doselect(true)
			// runs again after the relabelling.
			TreeNode node = SelectedNode;
			if (node == nHelp || node == nHelpChLog || node == nHelpTextCmd || node == nHelpSmsCmd)
				doselect(true);
		}

		/// <summary>
		/// Reverses what doselect set up for the node being left. Each branch returns, so a tag is
		/// handled by at most one case.
		/// </summary>
		internal override void deselect(object tag)
		{
			if (tag == nHelp || tag == nStaOld)
			{
				// doselect clears MEMO.Font for help RTF, so leaving nHelp or nStaOld restores the
				// monospace font.
				MEMO.Font = MonoFont;
				return;
			}
			if (tag == nIo)
			{
				// The IO and run-log grids are detached when their nodes lose the selection.
				// doselect calls Init on them again when they are reselected.
				GIOSTA.Detach();
				return;
			}
			if (tag == nRun)
			{
				RUNLOG.Detach();
				return;
			}
			Con con = tag as Con;
			if (con != null)
			{
				// A connection's own view is hidden and DDIV is shown again. The DLOG case below
				// also shows DDIV.
				if (con.view != null) con.view.Visible = false;
				DDIV.Visible = true;
				return;
			}
			if (tag == DLOG) DDIV.Visible = true;
		}

		/// <summary>
		/// Returns Flags32 bits telling the container which panes to show or hide. The specific
		/// node tags are tested before the generic IStateView branch, and anything unmatched gets
		/// the property grid alone.
		/// </summary>
		internal override Flags32 doselect(object tag)
		{
			// Connection tags are handed entirely to ConTree.ConSelect.
			if (tag is Con) return ConTree.ConSelect((Con)tag);
			if (tag == DLOG) return new Flags32(SHOW_DLOG);
			if (tag == nHelp)
			{
				MEMO.ReadOnly = true;
				// The font is cleared before the RTF is loaded, and deselect sets MonoFont again
				// afterwards.
				MEMO.Font = null;
				MEMO.Rtf = Lang.cz ? czHelp : enHelp;
				return new Flags32(HIDE_DIVP1 | SHOW_MEMO);
			}
			if (tag == nHelpChLog)
			{
				// Each help page is an embedded resource named Level.help.<lang>_<page>.html, read
				// from the calling assembly. The cz_ or en_ variant is chosen by Lang.cz.
				HTML.DocumentStream = Assembly.GetCallingAssembly().GetManifestResourceStream(Lang.cz ? "Level.help.cz_chglog.html" : "Level.help.en_chglog.html");
				return new Flags32(HIDE_DIVP1 | SHOW_HTML);
			}
			if (tag == nHelpRecords)
			{
				HTML.DocumentStream = Assembly.GetCallingAssembly().GetManifestResourceStream(Lang.cz ? "Level.help.cz_records.html" : "Level.help.en_records.html");
				return new Flags32(HIDE_DIVP1 | SHOW_HTML);
			}
			if (tag == nHelpTextCmd)
			{
				HTML.DocumentStream = Assembly.GetCallingAssembly().GetManifestResourceStream(Lang.cz ? "Level.help.cz_text.html" : "Level.help.en_text.html");
				return new Flags32(HIDE_DIVP1 | SHOW_HTML);
			}
			if (tag == nHelpSmsCmd)
			{
				MEMO.ReadOnly = true;
				MEMO.Font = null;
				// The parameter list comes from HelpCmdRtf, so unlike nHelp it has no separate
				// Czech and English texts here.
				MEMO.Rtf = HelpCmdRtf;
				return new Flags32(HIDE_DIVP1 | SHOW_MEMO);
			}
			if (tag == nStaOld)
			{
				// The old overview is rendered by this tree itself as the current state view, in
				// the SMEMO pane.
				stateFirst = true;
				CURSTA = this;
				RefreshView(StateViewRefresh.ViewChange);
				return new Flags32(HIDE_DIVP1 | SHOW_SMEMO);
			}
			if (tag == nLog)
			{
				FAST = F.Report;
				Unit last = UNITS.Last;
				// When at least one unit exists, LOGBAR is set to the last unit's DeviceId before
				// the report refreshes. With no units, LOGBAR keeps its previous value.
				if (last != null) LOGBAR.setcurr(last.DeviceId);
				CURSTA = REPORT;
				REPORT.RefreshView(StateViewRefresh.ViewChange);
				return new Flags32(HIDE_DIVP1 | SHOW_REPORT);
			}
			if (tag == nRun)
			{
				FAST = F.RunLog;
				// Init comes before making RUNLOG the current view and refreshing it, pairing with
				// the Detach in deselect. GIOSTA below follows the same order.
				RUNLOG.Init();
				CURSTA = RUNLOG;
				RUNLOG.RefreshView(StateViewRefresh.ViewChange);
				return new Flags32(SHOW_DGRID);
			}
			if (tag == nIo)
			{
				FAST = F.IO;
				GIOSTA.Init();
				CURSTA = GIOSTA;
				GIOSTA.RefreshView(StateViewRefresh.ViewChange);
				return new Flags32(SHOW_DGRID | SHOW_XBOX);
			}
			if (tag is IStateView)
			{
				CURSTA = (IStateView)tag;
				// Only the GSM, GPS and CAN views change FAST. Other state views leave the
				// previous fast mode in place.
				if (tag == GSMSTA) FAST = F.GSM;
				else if (tag == GPSSTA) FAST = F.GPS;
				else if (tag == CANSTA) FAST = F.CAN;
				CURSTA.RefreshView(StateViewRefresh.ViewChange);
				// State views show the property grid with the integrated help strip hidden.
				return new Flags32(SHOW_PROPS | HIDE_HELP);
			}
			return new Flags32(SHOW_PROPS);
		}

		protected override ContextMenuStrip BuildContextMenu()
		{
			TreeNode node = SelectedNode;
			// All state-related nodes share one StateTools.CtxMenu, created on first use and kept
			// in ctxState. Help, report and settings nodes fall back to the base menu.
			if (node == nSta || node == nStaGsm || node == nStaGps || node == nStaCan || node == nStaOld || node == nRun || node == nIo)
			{
				if (ctxState == null) ctxState = new StateTools.CtxMenu();
				return ctxState;
			}
			return base.BuildContextMenu();
		}

		/// <summary>
		/// Built once per process with VERNUM inserted into the heading, then passed through
		/// STR.Escape4Rtf. doselect shows it for nHelp when Lang.cz is set.
		/// </summary>
		private static readonly string czHelp = STR.Escape4Rtf("{\\rtf1\\ansi\\ul\\b IDE / Control Panel " + VERNUM + "\\b0\\ul0\n\n{\\b Začněte} vytvořením nového spojení buď z hlavního menu (vlevo nahoře) nebo pravým tlačítkem myši na \"\\b Galerie spojení\\b0 \" (levý horní strom pod nápovědou), vyberte z menu \"\\b Vytvoř nové\\b0 \" a zadejte \"\\b Lokální port(y)\\b0 \" (jedno spojení se vytváří automaticky po čisté instalaci a je často schopné si samo najít správný port).\n\nJednotky se zpravidla instalují automaticky buď jako \\b GPS Camera Detect \\b0 (ve Windows 7) nebo jako \\b Bossa Program Port \\b0 (ve Windows 10) a nejčastěji jako COM3. Od \\b Windows 10 \\b0 lze navíc použít standardní driver pro sériový port (\\\\Windows\\\\INF\\\\Usbser.inf).\n\n{\\b\\ul Klávesové zkratky, užití tlačítek myši:}\n* {\\b Prostřední tlačítko na akci} (vlevo) spustí tuto akci\n  (aniž by změnilo pohled - velmi užitečné na kartě {\\b Vše} při zobrazení stavu).\n* {\\b F5}: Spusť akci / Test konfigurace zobrazení (druhý stisk otočí okno).\n* {\\b F12} nebo {\\b prostřední tlačítko} na popisku vlastnosti: Skoč na objekt. (Funguje i ve stavech: {\\i Akce a časovače}.)\n* {\\b F11}: Přepne pohled ({\\b Vše, Konfigurace, Ostatní}).\n* {\\b F10}: Přepne jazyk ({\\b Čeština, Angličtina}) - avšak pouze dočasně (do zavření aplikace).\n- pro permanentní změnu jazyka použijte {\\b nastavení}.\n* {\\b F9}: Přepne řazení (řadit/neřadit objekty dle jména - při zobrazení celého seznamu objektů, např. {\\i Akce}).\n* {\\b Alt+Šipka}: Pohyb v levém stromě (další/předchozí uzel/objekt).\n* Levý {\\b Alt+Mezerník} či dvojklik v levém stromě: Rozbal/Sbal větev.\n* {\\b Ctrl+Mezerník} (či pravý Alt+Mezerník) či dvojklik/kliknutí (dle nastavení) na popisku vlastnosti: Rozbal/Sbal větev.\n* Obecně levý Alt funguje na stromy vlevo, pravý Alt a/nebo Control (či bez modifikačních kláves) na mřížku vlastností (krom Alt+Šipka).\n* Nahoru/Dolů: Předchozí/Další řádek.\n* Ctrl+Nahoru/Dolů: Předchozí/Další hodnota.\n* Dvojklik na popisku vlastnosti s předdefinovanými hodnotami: Vyber další možnost.\n* Přidržení klávesy {\\b SHIFT} mění chování některých tlačítek. Při zápise konfigurace mění přepis adres zařízení, při update firmware přeskočí kontrolu verzí.\n* {\\b Shift+F1}: Ukaž/Skryj intergrovanou nápovědu (pruh s textem pod mřížkou vlastností; v základním režimu vždy zobrazena). \n\n{\\b\\ul Tipy a triky:} (mnohé pouze pro plný režim)\n* V {\\b nastavení} můžete změnit nejen {\\b vzhled} ale i {\\b\\ul chování} ({\\i Styl a chování mřížky vlastností}, pouze v plném režimu).\n* Kromě {\\b kontextového menu} najdete mnohá tlačítka na vytváření objektů apod. vpravo uprostřed (pod historií - pouze v plném režimu). Seznam tlačítek se dynamicky mění podle aktuálního výběru. Tlačítko {\\b Přidej do} lze přepnout do režimu {\\b vkládání}.\n* {\\b Novou akci} nejjednodušeji vytvoříte přímo z místa, kde ji chcete použít - buď ze seznamu vyberete [Nová akce] nebo zadáte nové jméno (druhou možnost je nutné povolit v nastavení). Totéž platí i pro časovače a další objekty.\n* {\\b Reference} na daný objekt zobrazíte rozkliknutím jména objektu. Skupiny mají vlastní sekci.\n* Malé editační pole vpravo dole (po spojení) slouží jako {\\b terminál}, můžete se jím dotazovat a spouštět akce.\n+ Výše je pak přepínač pro zápis do všech / do jedné jednotky.\n* Při spojení s více jednotkami si je můžete seřadit tažením (vpravo dole), vybraná je tučně a podbarvená.\n* {\\b Řazení tažením} funguje na mnoha místech - třeba v seznamu akcí (vlevo dole).\n* Prostředním tlačítkem zakážete komunikaci s danou jednotkou.\n* Všechny tři záložky/pohledy (vlevo nahoře) jsou samostatně nastavitelné (ikonou klíče).}");
		/// <summary>
		/// English counterpart of czHelp, shown for nHelp when Lang.cz is false.
		/// </summary>
		private static readonly string enHelp = STR.Escape4Rtf("{\\rtf1\\ansi\\ul\\b IDE / Control Panel " + VERNUM + "\\b0\\ul0\n\n{\\b Start} by creating new connection either from main menu (top-left) or by right-clicking on \"\\b Connections\\b0 \" (left top tree, below help), select \"\\b Add New\\b0 \" from the menu and fill in \"\\b Local Port(s)\\b0 \" (one is already created for you after fresh installation, often able to auto-detect the port).\n\nUnits are most often detected automatically either as \\b GPS Camera Detect \\b0 (in Windows 7) or as \\b Bossa Program Port \\b0 (in Windows 10) and most often as COM3. Generic serial driver (\\\\Windows\\\\INF\\\\Usbser.inf) in \\b Windows 10 \\b0 can be used as well.\n\n{\\b\\ul Hot Keys, Mouse Buttons Usage:}\n* {\\b Middle Mouse Button on Action} (left) runs the action\n  (without changing the view, very useful on {\\b All} perspective/card and states).\n* {\\b F5}: Run Action / Test display configuration (second press will switch landscape view to portrait).\n* {\\b F12} or {\\b Middle Mouse Button} on Property Label: Jump to object. (Works in State: {\\i Actions and Timers} as well.)\n* {\\b F11}: Next perspective ({\\b All, Configuration, Other}).\n* {\\b F10}: Switch language ({\\b Czech, English}) - but only temporarily (until application close).\n- use {\\b Settings} for permanent change.\n* {\\b F9}: Switch sorting (of objects by name - when full list is selected e.g. {\\i Actions}).\n* {\\b Alt+Arrow}: Move in left tree (next/previous node/object).\n* Left {\\b Alt+Space} or Double Click in left tree: Expand/Collapse branch.\n* {\\b Ctrl+Space} (or Right Alt+Space) or Double/Single Click (according to settings) on Property Label: Expand/Collapse branch.\n* Generally Left Alt works on left trees, Right Alt and/or Control (or no modifier key) on Property Grid (except Alt+Arrow).\n* Up/Down: Previous/Next row.\n* Ctrl+Up/Down: Previous/Next value.\n* Double Click on Property Label with Predefined Values: Select next choice.\n* Holding {\\b SHIFT} while pressing some buttons changes their behaviour. Will not copy device addresses in configuration write, will skip version check in firmware update.\n* {\\b Shift+F1}: Show/Hide integrated Help (text box under property grid; always visible in basic mode).\n\n{\\b\\ul Tips and Tricks:} (most for full mode only)\n* You can change {\\b colors} and {\\b\\ul behavior} in {\\b settings} ({\\i Style and Behavior of Property Grid}, in full mode only).\n* Many buttons from {\\b context menu} (e.g. for creating objects) are also placed on right-middle panel (under history box - in full mode only). This button panel is changed dynamicly according to your selection. Button {\\b Add into} can be switched to {\\b insert mode}.\n* Easiest way to {\\b create new action} is in the place you want it - either select [New Action] from the list or type new name (second option must be enabled in settings). Same apply to timers and other objects.\n* {\\b References} to object can be seen after expanding name of the object. Groups have separate section.\n* That tiny text box at bottom right (after connected) is {\\b terminal}, use it to query info or run actions.\n+ The buttons/labels above will switch between writes to one and writes to multiple units.\n* Drag units to sort them in multi-connection (bottom right), active is in bold and coloured.\n* {\\b Sorting by dragging} works on many places - e.g. in the list of actions (bottom left).\n* Middle Mouse Button will disable communication with the unit.\n* All three tabs/perspectives (top left) are configurable (wrench icon).}");
	}
	#endregion
}
