/*
 * Builds and runs the main menu strip of the QuateRix form: connection, unit control, device
 * configuration, mobile application and settings menus, plus a right-aligned link item. The
 * constructor fills every menu once and wires its handlers. File and transfer commands are
 * forwarded to C7BAR or D7BAR. The Opening handlers work out enabled, checked and visible states
 * again each time a drop-down opens, from shared form state such as CUROBJ, TOOLS.value, CFG,
 * DCFG, UISTT and CONNECTED. The "add" submenus are built from GetItems metadata, and their tags
 * carry the type to create and the list to put it in.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Net.Sockets;
using System.Collections;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Xml.Serialization;
using Level;
using Solvario;

	public partial class QuateRix : FireForm, ILangAware, IMessageFilter
	{
		public partial class MainMenu : MenuStrip, ILangAware
		{
			/// <summary>
			/// Conn and Ctrl get whole drop-downs assigned in the constructor (Con.MenuBase and
			/// StateTools.CtxMenu) instead of item lists built here.
			/// </summary>
			public ToolStripMenuItem Conn { get; } = new ToolStripMenuItem();
			public ToolStripMenuItem Ctrl { get; } = new ToolStripMenuItem();
			/// <summary>
			/// There are three search items because a ToolStripItem can sit in only one drop-down
			/// at a time, and they are shown under Ctrl, AddInOut and AddDevice. All start
			/// disabled, and DallasOpening enables them together.
			/// </summary>
			public ToolStripMenuItem SearchDallas1 { get; } = new ToolStripMenuItem() { Enabled = false };
			public ToolStripMenuItem SearchDallas2 { get; } = new ToolStripMenuItem() { Enabled = false };
			public ToolStripMenuItem SearchDallas3 { get; } = new ToolStripMenuItem() { Enabled = false };
			public ToolStripMenuItem FoundDallas { get; } = new ToolStripMenuItem() { Enabled = false };
			public ToolStripMenuItem CfgMenu { get; } = new ToolStripMenuItem();
			/// <summary>
			/// Configuration icons come from ConfigBar, so menu entries match the toolbar buttons
			/// that do the same job.
			/// </summary>
			public ToolStripMenuItem CfgNew { get; } = new ToolStripMenuItem("", ConfigBar.NewImg);
			public ToolStripMenuItem CfgOpen { get; } = new ToolStripMenuItem("", ConfigBar.OpenImg);
			public ToolStripMenuItem CfgAsNew { get; } = new ToolStripMenuItem("", ConfigBar.AsNewImg);
			public ToolStripMenuItem CfgSave { get; } = new ToolStripMenuItem("", ConfigBar.SaveImg);
			public ToolStripMenuItem CfgSaveAs { get; } = new ToolStripMenuItem("", ConfigBar.SaveImg);
			public ToolStripMenuItem CfgRead { get; } = new ToolStripMenuItem("", ConfigBar.UploadImg);
			public ToolStripMenuItem CfgWrite { get; } = new ToolStripMenuItem("", ConfigBar.DownloadImg);
			public ToolStripMenuItem CfgWrite2 { get; } = new ToolStripMenuItem("", ConfigBar.SyncImg);
			public ToolStripMenuItem CfgLast { get; } = new ToolStripMenuItem("", ConfigBar.OpenImg);
			public ToolStripMenuItem AddAction { get; } = new ToolStripMenuItem("", CtxMenu.NewActBitmap);
			public ToolStripMenuItem AddCommand { get; } = new ToolStripMenuItem();
			public ToolStripMenuItem AddText { get; } = new ToolStripMenuItem("", Images.Text.ToBitmap());
			public ToolStripMenuItem AddParam { get; } = new ToolStripMenuItem();
			public ToolStripMenuItem AddPhone { get; } = new ToolStripMenuItem("", Images.Phone.ToBitmap());
			public ToolStripMenuItem AddInOut { get; } = new ToolStripMenuItem("", Images.InOut.ToBitmap());
			public ToolStripMenuItem AddDevice { get; } = new ToolStripMenuItem("", Images.Device.ToBitmap());
			public ToolStripMenuItem AddMonitor { get; } = new ToolStripMenuItem("", Images.ValueMonitor.ToBitmap());
			public ToolStripMenuItem AddTimeObj { get; } = new ToolStripMenuItem("", Images.Timer.ToBitmap());
			public ToolStripMenuItem AddGpsObj { get; } = new ToolStripMenuItem("", Images.Gps.ToBitmap());
			public ToolStripMenuItem DspMenu { get; } = new ToolStripMenuItem();
			/// <summary>
			/// Mobile application entries mirror the configuration ones, minus the second write,
			/// with icons from FireImgs and CfgBar&lt;Level.D7&gt;.
			/// </summary>
			public ToolStripMenuItem DspNew { get; } = new ToolStripMenuItem("", FireImgs.New);
			public ToolStripMenuItem DspOpen { get; } = new ToolStripMenuItem("", FireImgs.Open);
			public ToolStripMenuItem DspAsNew { get; } = new ToolStripMenuItem("", FireImgs.AsNew);
			public ToolStripMenuItem DspSave { get; } = new ToolStripMenuItem("", FireImgs.Save);
			public ToolStripMenuItem DspSaveAs { get; } = new ToolStripMenuItem("", FireImgs.SaveAs);
			public ToolStripMenuItem DspRead { get; } = new ToolStripMenuItem("", CfgBar<Level.D7>.UploadImg);
			public ToolStripMenuItem DspWrite { get; } = new ToolStripMenuItem("", CfgBar<Level.D7>.DownloadImg);
			public ToolStripMenuItem DspLast { get; } = new ToolStripMenuItem("", FireImgs.Open);
			public ToolStripMenuItem AddPage { get; } = new ToolStripMenuItem("", Images.Display.ToBitmap());
			public ToolStripMenuItem AddRow { get; } = new ToolStripMenuItem();
			public ToolStripMenuItem MoveOut { get; } = new ToolStripMenuItem("", FireImgs.MoveLeft);
			public ToolStripMenuItem MoveInto { get; } = new ToolStripMenuItem("", FireImgs.MoveRight);
			public ToolStripMenuItem Stts { get; } = new ToolStripMenuItem();
			/// <summary>
			/// Language names are fixed literals that OnLangChanged never touches, so each one
			/// reads in its own language.
			/// </summary>
			public ToolStripMenuItem SttCzech { get; } = new ToolStripMenuItem("Čeština");
			public ToolStripMenuItem SttEnglish { get; } = new ToolStripMenuItem("English");
			public ToolStripMenuItem SttBasicMode { get; } = new ToolStripMenuItem();
			public ToolStripMenuItem SttFullMode { get; } = new ToolStripMenuItem();
			/// <summary>
			/// Right alignment puts this item at the far end of the strip. OnLangChanged leaves its
			/// text as set here.
			/// </summary>
			public ToolStripMenuItem Lsys { get; } = new ToolStripMenuItem("Brightline Controls") { Alignment = ToolStripItemAlignment.Right };

			/// <summary>
			/// Top-level items and submenus are added between SuspendLayout and ResumeLayout so the
			/// strip lays out once, and the event handlers are attached afterwards.
			/// </summary>
			public MainMenu()
			{
				this.SuspendLayout();
				this.Items.AddRange(new ToolStripItem[]
				{
					Conn,
					Ctrl,
					CfgMenu,
					DspMenu,
					Stts,
					Lsys
				});
				this.CfgMenu.DropDownItems.AddRange(new ToolStripItem[]
				{
					CfgNew,
					CfgOpen,
					CfgAsNew,
					CfgSave,
					CfgSaveAs,
					new ToolStripSeparator(),
					CfgRead,
					CfgWrite,
					CfgWrite2,
					new ToolStripSeparator(),
					CfgLast,
					new ToolStripSeparator(),
					AddAction,
					AddCommand,
					new ToolStripSeparator(),
					AddText,
					AddParam,
					new ToolStripSeparator(),
					AddPhone,
					AddInOut,
					AddDevice,
					AddMonitor,
					AddTimeObj,
					AddGpsObj
				});
				this.DspMenu.DropDownItems.AddRange(new ToolStripItem[]
				{
					DspNew,
					DspOpen,
					DspAsNew,
					DspSave,
					DspSaveAs,
					new ToolStripSeparator(),
					DspRead,
					DspWrite,
					new ToolStripSeparator(),
					DspLast,
					new ToolStripSeparator(),
					AddPage,
					AddRow,
					new ToolStripSeparator(),
					MoveOut,
					MoveInto
				});
				// Conn and Ctrl take ready-made drop-downs. The Dallas entries added to Ctrl
				// further down are appended to the end of this CtxMenu.
				Conn.DropDown = new Con.MenuBase();
				Ctrl.DropDown = new StateTools.CtxMenu();
				this.Stts.DropDownItems.AddRange(new ToolStripItem[]
				{
					SttCzech,
					SttEnglish,
					new ToolStripSeparator(),
					SttBasicMode,
					SttFullMode
				});
				ResumeLayout();
				CfgMenu.DropDown.Opening += CfgOpening;
				DspMenu.DropDown.Opening += DspOpening;
				Stts.DropDown.Opening += SttOpening;
				Stts.DropDown.Closing += SttClosing;
				SttCzech.Click += LangClick;
				SttEnglish.Click += LangClick;
				SttBasicMode.Click += ModeClick;
				SttFullMode.Click += ModeClick;
				CfgNew.Click += CfgNewClick;
				CfgAsNew.Click += CfgAsNewClick;
				CfgOpen.Click += CfgOpenClick;
				CfgSave.Click += CfgSaveClick;
				CfgSaveAs.Click += CfgSaveAsClick;
				CfgRead.Click += CfgReadClick;
				CfgWrite.Click += CfgWriteClick;
				CfgWrite2.Click += CfgWrite2Click;
				// A placeholder child makes CfgLast a submenu, so its drop-down exists and Opening
				// fires. CfgLastOpening clears it and rebuilds the list.
				CfgLast.DropDownItems.Add("none");
				CfgLast.DropDown.Opening += CfgLastOpening;
				DspNew.Click += DspNewClick;
				DspAsNew.Click += DspAsNewClick;
				DspOpen.Click += DspOpenClick;
				DspSave.Click += DspSaveClick;
				DspSaveAs.Click += DspSaveAsClick;
				DspRead.Click += DspReadClick;
				DspWrite.Click += DspWriteClick;
				DspLast.DropDownItems.Add("none");
				DspLast.DropDown.Opening += DspLastOpening;
				AddAction.Click += AddActionClick;
				AddText.Click += new System.EventHandler(AddTextClick);
				// The command, parameter and type submenus are filled before the Dallas items are
				// appended. In AddInOut and AddDevice the separator and search item therefore come
				// after the type entries.
				PrepareAddCommand();
				PrepareAddParam();
				// Each CFG list is both the source of the offered types, through its runtime type,
				// and the list that new objects are added to.
				PrepareAddButton(AddPhone, CFG.PhoneBook);
				PrepareAddButton(AddInOut, CFG.InOuts);
				PrepareAddButton(AddDevice, CFG.Devices);
				PrepareAddButton(AddMonitor, CFG.Monitors);
				PrepareAddButton(AddTimeObj, CFG.Timers);
				PrepareAddButton(AddGpsObj, CFG.Gps);
				AddPage.Click += new System.EventHandler(AddPageClick);
				PrepareAddRow();
				// Container moves are handled by TOOLS directly; DspOpening only decides whether
				// they are enabled.
				MoveOut.Click += TOOLS.MoveOutClick;
				MoveInto.Click += TOOLS.MoveIntoClick;
				Ctrl.DropDownItems.AddRange(new ToolStripItem[]
				{
					new ToolStripSeparator(),
					SearchDallas1,
					FoundDallas
				});
				AddInOut.DropDownItems.AddRange(new ToolStripItem[]
				{
					new ToolStripSeparator(),
					SearchDallas2
				});
				AddDevice.DropDownItems.AddRange(new ToolStripItem[]
				{
					new ToolStripSeparator(),
					SearchDallas3
				});
				// One handler serves all three drop-downs, so every search item shares the same
				// enabled state wherever it is opened.
				Ctrl.DropDown.Opening += DallasOpening;
				AddInOut.DropDown.Opening += DallasOpening;
				AddDevice.DropDown.Opening += DallasOpening;
				SearchDallas1.Click += TOOLS.OnDallasSearch;
				SearchDallas2.Click += TOOLS.OnDallasSearch;
				SearchDallas3.Click += TOOLS.OnDallasSearch;
				// The click starts the link through Process.Start, which hands it to the system's
				// default handler.
				Lsys.Click += (s, e) => System.Diagnostics.Process.Start("https://www.brightline.example/");
			}

			public bool LangRecursiveNotify { get => false; }

			/// <summary>
			/// Literal texts come from one of two fixed branches chosen by Lang.cz. SttBasicMode
			/// and SttFullMode are named in SttOpening instead, and the language entries keep their
			/// fixed names.
			/// </summary>
			public void OnLangChanged(object @object, EventArgs eventArgs)
			{
				if (Lang.cz)
				{
					this.Conn.Text = "Spojení";
					this.Ctrl.Text = "Ovládání jednotky";
					// Chained assignment gives all three search items the same text.
					this.SearchDallas2.Text = this.SearchDallas1.Text = this.SearchDallas3.Text = "Najdi Dallas zařízení";
					this.FoundDallas.Text = "Nalezená zařízení";
					this.CfgMenu.Text = "Konfigurace jednotky";
					this.CfgNew.Text = "Nová konfigurace jednotky";
					this.CfgAsNew.Text = "Konfigurace jednotky jako nová";
					this.CfgOpen.Text = "Otevři konfiguraci jednotky";
					this.CfgSave.Text = "Ulož konfiguraci jednotky";
					this.CfgSaveAs.Text = "Ulož konfiguraci jednotky jako...";
					this.CfgSaveAs.Text = "Ulož konfiguraci jednotky jako...";
					this.CfgRead.Text = "Vyčti konfiguraci z jednotky";
					this.CfgWrite.Text = "Zapiš konfiguraci do jednotky";
					this.CfgWrite2.Text = "Synchronizuj konfiguraci v jednotce";
					this.CfgLast.Text = "Posledně otevřené konfigurace jednotky";
					this.DspMenu.Text = "Mobilní aplikace";
					this.DspNew.Text = "Nová mobilní aplikace";
					this.DspAsNew.Text = "Mobilní aplikace jako nová";
					this.DspOpen.Text = "Otevři mobilní aplikaci";
					this.DspSave.Text = "Ulož mobilní aplikaci";
					this.DspSaveAs.Text = "Ulož mobilní aplikaci jako...";
					this.DspRead.Text = "Vyčti mobilní aplikaci z jednotky";
					this.DspWrite.Text = "Zapiš mobilní aplikaci do jednotky";
					this.DspLast.Text = "Posledně otevřené mobilní aplikace";
					this.AddAction.Text = "Nová akce";
					this.AddCommand.Text = "Nový příkaz";
					this.AddText.Text = "Nový text";
					this.AddParam.Text = "Vlož parametr";
					this.AddPage.Text = "Nová stránka";
					this.AddRow.Text = "Nový řádek";
					this.MoveOut.Text = "Ven z kontejneru";
					this.MoveInto.Text = "Do kontejneru";
					this.Stts.Text = "Nastavení aplikace";
				}
				else
				{
					this.Conn.Text = "Connection";
					this.Ctrl.Text = "Unit Control";
					this.SearchDallas2.Text = this.SearchDallas1.Text = this.SearchDallas3.Text = "Search for Dallas device";
					this.FoundDallas.Text = "Found devices";
					this.CfgMenu.Text = "Device Configuration";
					this.CfgNew.Text = "New Device Configuration";
					this.CfgAsNew.Text = "Device Configuration as new";
					this.CfgOpen.Text = "Open Device Configuration";
					this.CfgSave.Text = "Save Device Configuration";
					this.CfgSaveAs.Text = "Save Device Configuration as...";
					this.CfgRead.Text = "Read Device Configuration from the unit";
					this.CfgWrite.Text = "Write Device Configuration to the unit";
					this.CfgWrite2.Text = "Synchronize Device Configuration in the unit";
					this.CfgLast.Text = "Last Opened Device Configuration";
					this.DspMenu.Text = "Mobile Application";
					this.DspNew.Text = "New Mobile Application";
					this.DspAsNew.Text = "Mobile Application as new";
					this.DspOpen.Text = "Open Mobile Application";
					this.DspSave.Text = "Save Mobile Application";
					this.DspSaveAs.Text = "Save Mobile Application as...";
					this.DspRead.Text = "Read Mobile Application from the unit";
					this.DspWrite.Text = "Write Mobile Application to the unit";
					this.DspLast.Text = "Last Opened Mobile Application";
					this.AddAction.Text = "New Action";
					this.AddCommand.Text = "New Command";
					this.AddText.Text = "New Text";
					this.AddParam.Text = "Insert Parameter";
					this.AddPage.Text = "New Page";
					this.AddRow.Text = "New Row";
					this.MoveOut.Text = "Move Out of Container";
					this.MoveInto.Text = "Move Into Container";
					this.Stts.Text = "Application Settings";
				}

				// Object-list entries take their names from TYPE.GetDisplayName outside the
				// language branch, so both languages use the same lookup.
				AddPhone.Text = TYPE.GetDisplayName(typeof(C7.Book));
				AddInOut.Text = TYPE.GetDisplayName(typeof(C7.IOList));
				AddDevice.Text = TYPE.GetDisplayName(typeof(C7.DeviceList));
				AddMonitor.Text = TYPE.GetDisplayName(typeof(C7.MonitorList));
				AddTimeObj.Text = TYPE.GetDisplayName(typeof(C7.TimerList));
				AddGpsObj.Text = TYPE.GetDisplayName(typeof(C7.GpsList));
			}

			/// <summary>
			/// IDE.AcceptEditor runs first so an edit still open in the IDE is accepted before
			/// CFG.IsDirty and CUROBJ are read.
			/// </summary>
			public void CfgOpening(object @object, EventArgs eventArgs)
			{
				IDE.AcceptEditor();
				// "As new" needs a configuration that has a file. An empty FilePath leaves it
				// disabled.
				this.CfgAsNew.Enabled = C7BAR.FilePath != "";
				this.CfgSave.Enabled = CFG.IsDirty;
				// Both the item and its drop-down are disabled unless a Program or Command is
				// selected, matching the two cases AddCommandClick can handle.
				this.AddCommand.DropDown.Enabled = this.AddCommand.Enabled = CUROBJ is Level.C7.Program || CUROBJ is Level.C7.Command;
				// Parameters can only be inserted while a TextList is selected.
				this.AddParam.DropDown.Enabled = this.AddParam.Enabled = CUROBJ is Level.C7.TextList;
			}

			public void DspOpening(object @object, EventArgs eventArgs)
			{
				IDE.AcceptEditor();
				// Same rules as CfgOpening, applied to the mobile application bar and DCFG.
				this.DspAsNew.Enabled = D7BAR.FilePath != "";
				this.DspSave.Enabled = DCFG.IsDirty;
				this.AddRow.DropDown.Enabled = this.AddRow.Enabled = CUROBJ is Level.D7.Obj;
				// Moves are offered only for a D7 object that is neither a Page nor a SysMenu. The
				// test reads TOOLS.value, not CUROBJ.
				if (TOOLS.value is Level.D7.Obj obj && !(obj is Level.D7.Page) && !(obj is Level.D7.SysMenu)) 
				{
					MoveOut.Visible = true;
					MoveInto.Visible = true;
					var parent = (Level.D7.Container)obj.Parent;
					// Moving out needs a parent that is itself nested. A direct child of a Page
					// cannot go further out.
					this.MoveOut.Enabled = !(parent is Level.D7.Page);
					// The item right after obj must be a container. Example: obj at index 2 of 5
					// rows gives index 3, enabled only if Rows[3] is a Container. Obj at index 4
					// gives 5, which is not below 5, so it is disabled.
					int index = parent.Rows.IndexOf(obj) + 1;
					this.MoveInto.Enabled = index < parent.Rows.Count && parent.Rows[index] is Level.D7.Container;
				}
				else
				{
					// For any other selection both move items stay disabled.
					MoveOut.Enabled = false;
					MoveInto.Enabled = false;
				}
			}

			/// <summary>
			/// Configuration commands only forward to C7BAR, so the menu and the toolbar share one
			/// implementation.
			/// </summary>
			public void CfgNewClick(object @object, EventArgs eventArgs) => C7BAR.PerformNewClick();
            public void CfgAsNewClick(object @object, EventArgs eventArgs) => C7BAR.PerformAsNewClick();
            public void CfgOpenClick(object @object, EventArgs eventArgs) => C7BAR.PerformOpenClick();
            public void CfgSaveClick(object @object, EventArgs eventArgs) => C7BAR.PerformSaveClick();
            public void CfgSaveAsClick(object @object, EventArgs eventArgs) => C7BAR.PerformSaveAsClick();
            public void CfgReadClick(object @object, EventArgs eventArgs) => C7BAR.PerformReadClick();
            public void CfgWriteClick(object @object, EventArgs eventArgs) => C7BAR.PerformWriteClick();
            public void CfgWrite2Click(object @object, EventArgs eventArgs) => C7BAR.PerformWrite2Click();

            /// <summary>
            /// Mobile application commands forward to D7BAR in the same way.
            /// </summary>
            public void DspNewClick(object @object, EventArgs eventArgs) => D7BAR.PerformNewClick();
            public void DspAsNewClick(object @object, EventArgs eventArgs) => D7BAR.PerformAsNewClick();
            public void DspOpenClick(object @object, EventArgs eventArgs) => D7BAR.PerformOpenClick();
            public void DspSaveClick(object @object, EventArgs eventArgs) => D7BAR.PerformSaveClick();
            public void DspSaveAsClick(object @object, EventArgs eventArgs) => D7BAR.PerformSaveAsClick();
			public void DspReadClick(object @object, EventArgs eventArgs) => D7BAR.PerformReadClick();
            public void DspWriteClick(object @object, EventArgs eventArgs) => D7BAR.PerformWriteClick();

            /// <summary>
            /// The list is rebuilt from C7BAR.MruItems on every opening, so it is never stale. Each
            /// entry's Tag holds its index. An empty list gives a single entry with no click
            /// handler.
            /// </summary>
            public void CfgLastOpening(object @object, EventArgs eventArgs)
			{
				var items = CfgLast.DropDownItems;
				var mru = C7BAR.MruItems;
				items.Clear();
				int count = mru.Count;
				if (count == 0)
				{
					items.Add(Lang.cz ? "Žádná" : "None");
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						// Each MRU element is cast to string, so MruItems must hold strings, or
						// opening the menu throws.
						items.Add((string)mru[i], null, CfgLastClick).Tag = i;
					}
				}
			}
			/// <summary>
			/// The chosen entry goes back to C7BAR by index. Example: the third entry has Tag 2 and
			/// sets MruSelectedIndex to 2.
			/// </summary>
			public void CfgLastClick(object @object, EventArgs eventArgs) => C7BAR.MruSelectedIndex = (int)((ToolStripMenuItem)@object).Tag;

			/// <summary>
			/// Mirrors CfgLastOpening for D7BAR's list of recently opened mobile applications.
			/// </summary>
			public void DspLastOpening(object @object, EventArgs eventArgs)
			{
				var items = DspLast.DropDownItems;
				var mru = D7BAR.MruItems;
				items.Clear();
				int count = mru.Count;
				if (count == 0)
				{
					items.Add(Lang.cz ? "Žádná" : "None");
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						items.Add((string)mru[i], null, DspLastClick).Tag = i;
					}
				}
			}
			public void DspLastClick(object @object, EventArgs eventArgs) => D7BAR.MruSelectedIndex = (int)((ToolStripMenuItem)@object).Tag;

            /// <summary>
            /// F10 is put on whichever language is not current, so F10 switches language while this
            /// drop-down is open. SttClosing removes both shortcuts again.
            /// </summary>
            public void SttOpening(object @object, EventArgs eventArgs)
			{
				this.SttCzech.ShortcutKeys = Lang.cz ? Keys.None : Keys.F10;
				// Enabled compares against UISTT.Language while Checked reads Lang.cz. The current
				// language is both checked and disabled.
				this.SttCzech.Enabled = UISTT.Language != UIStt.LNG.Czech;
				this.SttCzech.Checked = Lang.cz;
				this.SttEnglish.ShortcutKeys = Lang.cz ? Keys.F10 : Keys.None;
				this.SttEnglish.Enabled = UISTT.Language != UIStt.LNG.English;
				this.SttEnglish.Checked = !Lang.cz;
				// Exactly one mode is checked, taken from QuateRix.BASIC.
				this.SttBasicMode.Checked = QuateRix.BASIC;
				this.SttFullMode.Checked = !QuateRix.BASIC;
				if (Lang.cz)
				{
					SttBasicMode.Text = "Základní režim (Control Panel)";
					SttFullMode.Text = "Plný režim (IDE - Integrované vývojové prostředí)";
				}
				else
				{
					SttBasicMode.Text = "Basic Mode (Control Panel)";
					SttFullMode.Text = "Full Mode (Integrated Development Environment)";
				}
			}
			/// <summary>
			/// With both shortcuts cleared, F10 does nothing here while the drop-down is closed.
			/// </summary>
			public void SttClosing(object @object, EventArgs eventArgs)
			{
				this.SttCzech.ShortcutKeys = Keys.None;
				this.SttEnglish.ShortcutKeys = Keys.None;
			}
			/// <summary>
			/// The sender is compared by reference with SttCzech. Any other sender selects English.
			/// </summary>
			public void LangClick(object @object, EventArgs eventArgs) => UISTT.Language = @object == SttCzech ? UIStt.LNG.Czech : UIStt.LNG.English;
			/// <summary>
			/// As with LangClick, anything other than SttBasicMode selects full mode.
			/// </summary>
			public void ModeClick(object @object, EventArgs eventArgs) => UISTT.Mode = @object == SttBasicMode ? UIStt.ModeType.Basic : UIStt.ModeType.Full;

            /// <summary>
            /// Each entry from GetItems becomes a menu item, preceded by a separator when Separe is
            /// set. Its AddButtonTag pairs the attribute with the target list, so AddObjectClick
            /// knows what to create and where to add it.
            /// </summary>
            public void PrepareAddButton(ToolStripMenuItem button, IFireList list)
			{
				var items = button.DropDownItems;
				foreach (var item in GetItems(list.GetType()))
				{
					Type type = item.Type;
					Image image = GetImageForType(type);
					if (item.Separe)
						items.Add(new ToolStripSeparator());
					items.Add(TYPE.GetDisplayName(type), image, AddObjectClick).Tag = new MainMenu.AddButtonTag(item, list);
				}
				button.DropDown.Opening += AddButtonOpening;
			}
			/// <summary>
			/// Command types always come from Level.C7.Program, whatever program is selected. The
			/// tag is the attribute itself, which AddCommandClick casts back.
			/// </summary>
			public void PrepareAddCommand()
			{
				var items = AddCommand.DropDownItems;
				foreach (var item in GetItems(typeof(Level.C7.Program)))
				{
					Type type = item.Type;
					Image image = GetImageForType(type);
					if (item.Separe)
						items.Add(new ToolStripSeparator());
					items.Add(TYPE.GetDisplayName(type), image, AddCommandClick).Tag = item;
				}
				AddCommand.DropDown.Opening += AddCommandOpening;
			}

			/// <summary>
			/// Display names are read again on each opening, so entries follow later changes to
			/// TYPE.GetDisplayName. Separators have no AddButtonTag and are skipped.
			/// </summary>
			public void AddButtonOpening(object @object, EventArgs eventArgs)
            {
                foreach (ToolStripItem item in ((ToolStripDropDownMenu)@object).Items)
                {
                    if (item.Tag is AddButtonTag tag)
                        item.Text = TYPE.GetDisplayName(tag.Attr.Type);
                }
            }
			/// <summary>
			/// Same refresh for command entries, identified by an XmlItemAttribute tag.
			/// </summary>
			public void AddCommandOpening(object @object, EventArgs eventArgs)
			{
				foreach (ToolStripItem item in ((ToolStripDropDownMenu)@object).Items)
				{
					if (item.Tag is XmlItemAttribute attr)
						item.Text = TYPE.GetDisplayName(attr.Type);
				}
			}

			/// <summary>
			/// OnCreated(IDE) runs only for objects that implement IUserCreated. The same instance
			/// is returned so callers can chain the call.
			/// </summary>
			public static T UserCreated<T>(T it)
			{
				if (it is IUserCreated ic)
				{
					ic.OnCreated(IDE);
				}
				return it;
			}
			/// <summary>
			/// The object is built from the attribute's type and added through IList, so tag.List
			/// must implement IList. It is then selected in the IDE.
			/// </summary>
			public void AddObjectClick(object @object, EventArgs eventArgs)
			{
				var tag = (AddButtonTag)((ToolStripItem)@object).Tag;
				object it = UserCreated(TYPE.New(tag.Attr.Type));
				((IList)tag.List).Add(it);
				IDE.select(it);
			}

			/// <summary>
			/// The new action is added by CFG.Actions.AddNew and passed through UserCreated, then
			/// its node is selected in TACT.
			/// </summary>
			public void AddActionClick(object @object, EventArgs eventArgs) => TACT.Select(UserCreated(CFG.Actions.AddNew()).node);

            /// <summary>
            /// The target is the selected Program, or the Program that owns the selected Command.
            /// Any other selection, or a Command without a Program parent, returns without adding.
            /// </summary>
            public void AddCommandClick(object @object, EventArgs eventArgs)
			{
				if (!(CUROBJ is Level.C7.Program prog))
				{
					if (!(CUROBJ is Level.C7.Command c))
						return;
					prog = c.Parent as Level.C7.Program;
					if (prog == null)
						return;
				}
				// The type from the clicked item's attribute must produce a Level.C7.Command, or
				// the cast throws.
				var cmd = (Level.C7.Command)UserCreated(TYPE.New(((XmlItemAttribute)((ToolStripMenuItem)@object).Tag).Type));
				prog.Commands.Add(cmd);
				IDE.select(cmd);
			}

			/// <summary>
			/// One condition drives every Dallas item: connected, and TOOLS.SearchDallasButton
			/// enabled. FoundDallas follows the same value.
			/// </summary>
			public void DallasOpening(object @object, EventArgs eventArgs)
			{
				bool dallas;
				this.SearchDallas2.Enabled = dallas = this.SearchDallas3.Enabled = CONNECTED && TOOLS.SearchDallasButton.Enabled;
				this.FoundDallas.Enabled = this.SearchDallas1.Enabled = dallas;
			}
		}
	}
