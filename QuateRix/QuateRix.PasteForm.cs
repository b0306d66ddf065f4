/*
 * Turns a Dallas device search result into address buttons on the tools table, and keeps their
 * colours and order in step with the devices already configured. It also sends a run command for
 * the selected program to the units, and opens a single paste window for phone numbers.
 * EnableDallasSearch builds one DlsBtn per found address, sorts them and inserts them right after
 * SearchDallasButton. ColorizeDallasButtons restyles and reorders that run, and
 * DeleteDallasButtons removes it. In PasteForm, PropsSelection picks the phone book target (idx,
 * phgi) from the property grid, and PasteClick re-parses the memo and writes the numbers there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Solvario;
using static Solvario.Grid;
using static Solvario.Strip;
using Level;
using static Level.C7;

partial class QuateRix
{
	private partial class Tools : Table
	{
		internal void EnableDallasSearch(object s, object a)
		{
			// Returns at once while the search button is still enabled, so only the first result
			// callback after the button was disabled does any work.
			if (SearchDallasButton.Enabled)
				return;

			SearchDallasButton.Enabled = CONNECTED;

			// A call whose sender is the scheduler itself counts as a failed search: each unit's
			// pending searchDallas handler is unhooked and no buttons are built.
			if (s == Scheduler.It)
			{
				foreach (Unit u in UNITS.Values)
					u.Once -= u.searchDallas;

				EVTBAR.push(-1, Lang.cz ? "Vyhledávání zařízení selhalo" : "Dallas search failed");
				return;
			}

			//Delete Scheduler
			Scheduler.It.Remove(this);

			//Get found devices
			var found = a as Dictionary<ulong, DallasFound>;
			// A null argument means the search finished with no devices, so nothing is stored or
			// shown.
			if (a == null)
			{
				EVTBAR.push(-2, Lang.cz ? "Nebylo nalezeno žádné zařízení" : "No device found");
				return;
			}

			//Store found devices
			Found = found;

			//Status Bar
			EVTBAR.push(1, Lang.cz ? "{1} {0} zařízení (viz hlavní menu / nástroje)" : "Found {0} {1} (see main menu / tools)", found.Count, Lang.cz ? (found.Count>=2 && found.Count<=4 ? "Nalezena" : "Nalezeno") : (found.Count<=1 ? "device":"devices"));

			//Main Menu Update
			MENU.DallasUpdate();

			// The list context decides the sort index of expander buttons inside DlsBtn, and which
			// buttons get the bold font below.
			bool dev = parent is DeviceList;

			foreach (ulong adr in found.Keys)
				DallasButtons.Add(new DlsBtn(adr, dev, OnAddDallas));

			// Sorting uses DlsBtn.CompareTo, by idx and then by address. In a device list an
			// expander (idx 100) lands after a thermometer (idx 2); elsewhere an expander (idx -1)
			// comes first.
			DallasButtons.Sort();

			// Each insert uses ++index, so the sorted buttons sit one after another right below
			// the search button.
			int index = Items.IndexOf(SearchDallasButton);

			foreach (DlsBtn b in DallasButtons)
			{
				bool ex = false;
				// Expanders are matched against the InOuts list and every other type against
				// Devices, each by its Dallas address.
				if (b.type == typeof(IoExpander))
				{
					foreach (InOut device in C7BAR.it.InOuts)
						if (device is IoExpander && ((IoExpander)device).Address == b.addr) { ex = true; break; }
				}
				else
				{
					foreach (Device device in C7BAR.it.Devices)
						if (device is Dallas && ((Dallas)device).Address == b.addr) { ex = true; break; }
				}
				if (ex)
					b.BackColor = Color.LightGreen;
				else
					if (dev ? b.idx < 100 : b.idx < 0)
						b.Font = Strip.BoldFont;

				Items.Insert(++index, b);
			}
		}

		public void ColorizeDallasButtons()
		{
			if (DallasButtons.Count == 0)
				return;

			// Unlike EnableDallasSearch, the context here is taken from root.
			bool dev = root is DeviceList;
			bool hasExpanders = false;
			bool hasDallas = false;

			foreach (DlsBtn b in DallasButtons)
			{
				bool ex = false;
				if (b.type == typeof(IoExpander))
				{
					hasExpanders = true;

					foreach (InOut device in C7BAR.it.InOuts)
						if (device is IoExpander && ((IoExpander)device).Address == b.addr) { ex = true; break; }
				}
				else
				{
					hasDallas = true;

					foreach (Device device in C7BAR.it.Devices)
						if (device is Dallas && ((Dallas)device).Address == b.addr) { ex = true; break; }
				}

				if (ex)
				{
					b.BackColor = Color.LightGreen;
					b.Font = null;
				}
				else
				{
					// A device list bolds only idx 1 to 99, so IdButton and unknown types (idx 0)
					// stay plain. Elsewhere expanders are bolded whether their idx is -1 or 100.
					if (dev ? b.idx < 100 && b.idx > 0 : b.idx < 0 || b.idx == 100)
					{
						b.BackColor = Color.Transparent;
						b.Font = Strip.BoldFont;
					}
					else
					{
						b.BackColor = Color.Transparent;
						b.Font = null;
					}
				}
			}

			// The comparison reads (first is expander) == dev. It asks for a reorder when a device
			// list begins with expanders, or another list begins with non-expanders.
			if (hasExpanders && hasDallas && DallasButtons[0].type == typeof(IoExpander) == dev)
			{
				int index = Items.IndexOf(SearchDallasButton) + 1;
				int count = DallasButtons.Count - 1;

				SuspendLayout();
				// Moves the first button to the end until the other kind leads. It ends because
				// both kinds are present, checked above.
				while (DallasButtons[0].type == typeof(IoExpander) == dev)
				{
					DallasButtons.Move(0, count);
					// The same move is made in Items, over the span that starts right after the
					// search button.
					ListUtil.Move(Items, index, index + count);
				}
				ResumeLayout();
			}
		}

		/// <summary>
		/// odstranit tlacitka Dallas zarizeni
		/// </summary>
		public void DeleteDallasButtons()
		{
			if (DallasButtons.Count == 0)
				return;

			foreach (DlsBtn b in DallasButtons)
				Items.Remove(b);

			// Once the list is empty, ColorizeDallasButtons and a second call here return at once.
			DallasButtons.Clear();
		}

		public class AddList : FireList<AddBtn>
		{
			public int used;
			public XmlItemAttribute[] attrs;
			public Label label;
			public BoldButton button;

			public IList tag;

			public AddList() : this(false) { }

			public Separator sep = new Separator();

			/// <summary>
			/// With addins true the list gets a BoldButton; otherwise it gets a bold Label, and the
			/// other field stays null.
			/// </summary>
			public AddList(bool addins)
			{
				if (addins)
					button = new BoldButton();
				else
					label = new Label { Font = Strip.BoldFont, Margin = new Padding(2, 1, 1, 2) };
			}
		}

		public class AddBtn : Strip.Table.Button
		{
			public AddBtn() {}

			public AddList list;
			public int idx;
		}

		//COMMAND RUNNER
		internal void OnRunAction(object sender, EventArgs e)
		{
			if (!CONNECTED)
				return;

			// Commits any open editor change before the selected value is read.
			IDE.AcceptEditor();

			// The program is either the selected value or the parent of a selected command;
			// anything else aborts.
			var prog = value as Program ?? (value as Command)?.Parent as Program;
			if (prog == null)
				return;

			foreach (Unit u in UNITS)
			{
				if (u.MultiSkip)
					continue;

				// Each unit not skipped gets the command "<program name> 1" and a one-shot runact
				// handler. The loop stops after the unit flagged MultiLast.
				u.actcmd = prog.Name + " 1";
				u.Once += u.runact;
				if (u.MultiLast)
					return;
			}
		}

		private void OnPaste(object sender, EventArgs e)
		{
			// The paste button toggles: it closes an open window or opens a new one owned by the
			// IDE.
			if (PasteForm.ME != null)
				PasteForm.ME.Close();
			else
				new PasteForm().Show(IDE);
		}

		public class DlsBtn : SplitButton, IComparable<DlsBtn>, IComparable
		{
			public ulong addr;
			public Type type;
			public int idx;
			EventHandler add;

			public int CompareTo(DlsBtn other)
			{
				// A null other returns -1, so a real button sorts before null.
				if (other == null)
					return -1;

				int res = idx.CompareTo(other.idx);
				return res == 0 ? addr.CompareTo(other.addr) : res;
			}

			int IComparable.CompareTo(object obj)
			{
				return CompareTo(obj as DlsBtn);
			}

			public DlsBtn(ulong addr, bool devs, EventHandler add)
			{
				DropDownButtonWidth = 19;

				this.addr = addr;
				this.add = add;

				// The low byte of the 64-bit address picks the device type and sort index. For
				// example, an address ending in 0x28 becomes Thermo with idx 2. Any byte not
				// listed leaves type null and idx 0.
				switch ((byte)addr)
				{
					case 0x01:
					case 0x14:
					case 0x81:
						type = typeof(IdButton);
						break;

					case 0x20:
						type = typeof(QuadAnalog);
						idx = 1;
						break;

					case 0x10:
					case 0x28:
						type = typeof(Thermo);
						idx = 2;
						break;

					case 0x29:
						type = typeof(IoExpander);
						// Expanders sort last in a device list (100) and first elsewhere (-1).
						idx = devs ? 100 : -1;
						break;

					case 0x32:
						type = typeof(BatteryMonitor);
						idx = 3;
						break;
				}

				// The button shows two lines, the converted address and then the type name, or
				// "Unknown" in the chosen language.
				Text = STR.Invariant("{0}\n{1}", Dallas.AddressConverter.Convert(addr),
					type != null ? TYPE.GetDisplayName(type) : (Lang.cz ? "Neznámé" : "Unknown"));
				// A plain click and the first drop-down item both call the same add handler with
				// this button as sender.
				ButtonClick += add;

				//=> Add <type>
				DropDownItems.Add(new Strip.MenuItem(
					type != null ? "Add " + TYPE.GetDisplayName(type) : "Add",
					type != null ? "Přidej " + TYPE.GetDisplayName(type) : "Přidej",
					(s, e) => this.add(this, e)));

				//=> Add to Multi
				IdButton.Multi multi = FindMultiBtn();

				// The "Add to" item exists only if a Multi was found when the button was made. The
				// Opening handler below relies on it being DropDownItems[1].
				if (multi != null)
				{
					DropDownItems.Add(new Strip.MenuItem("Add to " + multi.Name, "Přidej do " + multi.Name, (s, e) =>
					{
						//find free id and add new id button to multi
						IdButton.Multi m = FindMultiBtn();
						// Looks up the Multi again at click time, since the selection may have
						// changed since the button was built.
						if (m == null)
							return;

						ulong[] ids = m.Addresses;
						// Writes the address into the first empty (zero) slot. If no slot is free,
						// nothing changes.
						for (int i = 0; i < ids.Length; ++i)
							if (ids[i] == 0)
							{
								m.SetAddress(i, this.addr);
								break;
							}
					}));

					// Before each opening, the item is renamed for the current Multi, hidden if
					// none exists, and disabled when the address is already one of its slots.
					DropDown.Opening += (s, e) =>
					{
						Strip.MenuItem m = DropDownItems[1] as Strip.MenuItem;
						IdButton.Multi u = FindMultiBtn();
						if (u == null)
						{
							m.Visible = false;
							return;
						}

						m.EnText = "Add to " + u.Name;
						m.CzText = "Přidej do " + u.Name;
						m.Enabled = true;
						m.Visible = true;

						foreach (ulong id in u.Addresses)
							if (id == this.addr)
							{
								m.Enabled = false;
								break;
							}
					};
				}

				//=> Copy Address
				DropDownItems.Add(new Strip.MenuItem("Copy Address", "Kopíruj adresu", (s, e) =>
				{
					Clipboard.SetText(Dallas.AddressConverter.Convert(addr));
				}));

				DropDown.Font = MainFont;
			}

			static IdButton.Multi FindMultiBtn()
			{
				// Lookup order is the tools value, then the tools parent, then the first Multi in
				// the device list.
				IdButton.Multi multi = TOOLS.value as IdButton.Multi;
				if (multi != null)
					return multi;

				multi = TOOLS.parent as IdButton.Multi;
				if (multi != null)
					return multi;

				foreach (Device d in C7BAR.it.Devices)
					if ((multi = d as IdButton.Multi) != null)
						return multi;

				return null;
			}
		}

		private class PasteForm : FireForm
		{
			/// <summary>
			/// Holds the open instance. It is set in the constructor, cleared in OnClosed, and used
			/// by OnPaste to toggle the window.
			/// </summary>
			internal static PasteForm ME;

			/// <summary>
			/// Result of the last parse; null when the memo held no number characters.
			/// </summary>
			string[] list;

			FireMemo memo = new FireMemo { Dock = DockStyle.Fill };

			Table tools = new Table();

			Button btParse = new Button("Parse Text", "Rozbor textu");

			Label lbPhone = new Label("Phone/IP:", "Telefon/IP:") { Font = BoldFont };

			Button
				btOverwrite		= new Button("Overwrite from ", "Přepiš od "),
				btInsertBefore	= new Button("Insert before ", "Vlož před "),
				btInsertAfter	= new Button("Insert after ", "Vlož za ");

			Break brPhoneGroup = new Break();

			Label lbPhoneGroup = new Label("Phone Group:", "Tel. čísla:") { Font = BoldFont };

			Button
				btPhgWrite = new Button("Overwrite from ", "Přepiš od "),
				btPhgBefore = new Button("Insert before ", "Vlož před "),
				btPhgAfter = new Button("Insert after ", "Vlož za ");

			CheckBox chAllowSpaces = new CheckBox { Dock = DockStyle.Bottom };

			FireSplit split = new FireSplit { Weight = 0.7 };

			/// <summary>
			/// Phone book index of the target entry, or -1 when the book is empty.
			/// </summary>
			int idx = -1;
			/// <summary>
			/// Zero-based slot inside the target phone group, or -1 when no slot is selected.
			/// </summary>
			int phgi = -1;

			internal PasteForm()
			{
				ME = this;
				TOOLS.PasteButton.Checked = true;

				//Window
				CzText = "IDE: Vkládání tel. čísel";
				EnText = "IDE: Phone Book Paste";

				ShowInTaskbar = false;
				FormBorderStyle = FormBorderStyle.SizableToolWindow;
				split.Size = ClientSize = new Size(400, 400);

				// Space collapsing is preset only when the clipboard text has both spaces and line
				// breaks. The text is parsed at once, so the memo opens with one number per line.
				if (Clipboard.ContainsText())
				{
					string txt = Clipboard.GetText();
					if (txt.Contains(" "))
					//spaces inside numbers possibly enabled
					{
						if (txt.Contains("\r") || txt.Contains("\n"))
							chAllowSpaces.Checked = true;
					}

					memo.Text = txt;

					//Parse clipboard
					ParseClick(null, null);
				}

				// Unhooked in OnClosed, so a closed form no longer reacts to grid selection.
				PROPS.Selection += PropsSelection;
				
				//Controls
				tools.AddItems(
					btParse,
					new Break(),
					lbPhone,
					btOverwrite,
					btInsertBefore,
					btInsertAfter,
					brPhoneGroup,
					lbPhoneGroup,
					btPhgWrite,
					btPhgBefore,
					btPhgAfter
				);

				chAllowSpaces.Text = Lang.cz ? "Povolit mezery" : "Allow spaces";

				split.Add1(memo);
				split.Add2(chAllowSpaces, tools);

				this.AddControl(split);

				//Init
				PropsSelection(this, null);

				//Events
				btParse.Click += ParseClick;

				// One delegate serves all six paste buttons; PasteClick tells them apart by
				// sender.
				EventHandler PasteClick = new EventHandler(this.PasteClick);
				btOverwrite.Click += PasteClick;
				btInsertBefore.Click += PasteClick;
				btInsertAfter.Click += PasteClick;
				btPhgWrite.Click += PasteClick;
				btPhgBefore.Click += PasteClick;
				btPhgAfter.Click += PasteClick;
			}

			protected override void OnClosed(EventArgs e)
			{
				PROPS.Selection -= PropsSelection;

				ME = null;
				TOOLS.PasteButton.Checked = false;

				base.OnClosed(e);
			}

			/// <summary>
			/// Tools props selection changed.
			/// </summary>
			private void PropsSelection(object sender, RowArgs e)
			{
				// Targets are only resolved while the configuration tree is the current tree.
				bool enable = TreeBase.CUR == TCFG;

				bool enableBook		= enable && TCFG.nBook.IsSelected;
				bool enablePhgBtns	= enable && (TCFG.SelectedNode?.Parent == TCFG.nBook);

				Row row = PROPS.Selected;
				if (row != null)
				{
					// With the book node selected, the row climbs to its top-level ancestor.
					// Otherwise it climbs to the nearest PhoneBase row, or stops at top level.
					if (enableBook)
						while (row.Parent != null && row.Parent != PROPS.Root)
							row = row.Parent;
					else
						while (!(row.Value is PhoneBase) &&
							row.Parent != null && row.Parent != PROPS.Root)
						{
							row = row.Parent;
						}
				}

				PhoneBase phg = row == null ? null : row.Value as PhoneBase;
				Book book = C7BAR.it.PhoneBook;

				// With no phone entry selected, the first book entry becomes the default target,
				// or idx stays -1 when the book is empty.
				if (phg != null)
					idx = book.IndexOf(phg);
				else
				{
					idx = -1;
					if (book.Count != 0)
						phg = book[idx = 0];
				}

				phgi = 0;

				SuspendLayout();

				if (phg == null)
				{
					//Book is empty
					btOverwrite.EnText = "Overwrite\nfrom top";
					btOverwrite.CzText = "Přepiš\nod začátku";

					btInsertBefore.EnText = "Insert\nfrom top";
					btInsertBefore.CzText = "Vlož\nod začátku";

					btInsertAfter.EnText = "Insert\nat end";
					btInsertAfter.CzText = "Vlož\nna konec";

					btOverwrite.Visible = true;

					brPhoneGroup	.Visible = false;
					lbPhoneGroup	.Visible = false;
					btPhgWrite		.Visible = false;
					btPhgBefore		.Visible = false;
					btPhgAfter		.Visible = false;
				}
				else
				{
					string name = phg.Name;

					btOverwrite.EnText = "Overwrite\nfrom " + name;
					btOverwrite.CzText = "Přepiš\nod " + name;

					btInsertBefore.EnText = "Insert\nbefore " + name;
					btInsertBefore.CzText = "Vlož\npřed " + name;

					btInsertAfter.EnText = "Insert\nafter " + name;
					btInsertAfter.CzText = "Vlož\nza " + name;

					if (!(phg is PhoneGroup))
					{
						btOverwrite.Visible = true;

						brPhoneGroup	.Visible = false;
						lbPhoneGroup	.Visible = false;
						btPhgWrite		.Visible = false;
						btPhgBefore		.Visible = false;
						btPhgAfter		.Visible = false;
					}
					else
					{
						btOverwrite.Visible = false;

						Reflected refl = PROPS.Selected as Reflected;
						RefConverter.PhgDesc desc;
						// A slot is known only when the selected grid row is a direct child of the
						// group row and carries a PhgDesc.
						if (refl != null && refl.Parent == row)
							desc = refl.Descriptor as RefConverter.PhgDesc;
						else
							desc = null;

						phgi = -1;
						if (desc != null)
						{
							// Captions are 1-based: a descriptor Index of 0 shows as "Name.1",
							// while phgi stores 0.
							name = STR.Invariant("{0}.{1}", name, (phgi = desc.Index)+1);
							btPhgWrite.EnText = "Overwrite from\n" + name;
							btPhgWrite.CzText = "Přepiš od\n" + name;

							btPhgBefore.EnText = "Insert before\n" + name;
							btPhgBefore.CzText = "Vlož před\n" + name;

							btPhgAfter.EnText = "Insert after\n" + name;
							btPhgAfter.CzText = "Vlož za\n" + name;
						}
						else
						{
							btPhgWrite.EnText = STR.Invariant("Overwrite from\n{0}.1", name);
							btPhgWrite.CzText = STR.Invariant("Přepiš od\n{0}.1", name);

							btPhgBefore.EnText = STR.Invariant("Insert before\n{0}.1", name);
							btPhgBefore.CzText = STR.Invariant("Vlož před\n{0}.1", name);

							btPhgAfter.EnText = "Insert after\nend of " + name;
							btPhgAfter.CzText = "Vlož za\nkonec " + name;
						}

						brPhoneGroup	.Visible = true;
						lbPhoneGroup	.Visible = true;
						btPhgWrite		.Visible = true;
						btPhgBefore		.Visible = true;
						btPhgAfter		.Visible = true;
					}
				}

				ResumeLayout();
			}

			void ParseClick(object sender, EventArgs e)
			{
				string text = memo.Text;
				// The memo is cleared and refilled with one parsed number per line, so a later
				// paste reads the normalized list.
				memo.Text = "";

				list = Parse(text, chAllowSpaces.Checked);

				if (list == null)
					return;

				foreach (string str in list)
				{
					memo.AppendText(str);
					memo.AppendText("\r\n");
				}
			}

			/// <summary>
			/// Parse string into array for phone numbers
			/// </summary>
			/// <param name="text">String</param>
			/// <param name="allowSpaces">Allow spaces between digits</param>
			static string[] Parse(string text, bool allowSpaces = false)
			{
				FireList<string> list = new FireList<string>();

				if (allowSpaces)
				{
					//collapse spaces into numbers - not used with IP addresses
					StringBuilder b = new StringBuilder(text);
					// Removes every space unless a '+' follows it. For example, "+420 123 456"
					// becomes "+420123456", while "1 +2" keeps its space.
					for (int i = 0; i < b.Length; )
						if (b[i] != ' ' || ((i + 1 < b.Length) && b[i + 1] == '+')) // + means big gap left
							++i;
						else
							b.Remove(i, 1);

					text = b.ToString();
				}

				// Collects each run of digits, '+' and '?'. Any other character ends the run, so
				// "tel: 12-34" gives "12" and "34".
				for (int i = 0; i < text.Length; ++i)
				{
					char c = text[i];

					if ((c < '0' || c > '9') && c != '+' && c!='?') // Digit, + or ?(don't know)
						continue;

					//get number
					int k = i;
					while (++i < text.Length)
					{
						c = text[i];
						if ((c >= '0' && c <= '9') || c == '+' || c=='?')
							continue;
						
						break;
					}

					list.Add(text.Substring(k, i - k));
				}

				return list.Count == 0 ? null : list.ToArray();
			}

			//Pasting
			void PasteClick(object sender, EventArgs e)
			{
				// Re-parses first, so edits made in the memo since the last parse are used.
				ParseClick(null, null);
				if (list == null)
					return;

				Book book = C7BAR.it.PhoneBook;
				bool over = sender == btOverwrite || sender == btPhgWrite;

				// With no target, "Insert after" goes to the end of the book and the other buttons
				// to index 0. Otherwise "Insert after" moves one past the target, so idx 3 becomes
				// 4.
				var i = idx;
				if (i < 0)
					i = sender == btInsertAfter ? book.Count : 0;

				else if (sender == btInsertAfter)
					++i;

				try
				{
					if (sender == btPhgWrite || sender == btPhgBefore || sender == btPhgAfter)
					{
						// For the group buttons, i still points at the target book entry, which is
						// cast to a group before i becomes the slot index.
						PhoneGroup phg = (PhoneGroup)book[i];
						i = phgi;

						if (i < 0)
						{
							// With no slot selected, "Insert after" overwrites from just past the
							// last non-empty number. If numbers fill slots 0 to 2 of 8, writing
							// starts at 3.
							if (sender == btPhgAfter)
							{
								over = true;
								i = phg.Count;
								while (i > 0 && STR.IsEmptyOrNull(phg.Numbers[i - 1])) --i;
							}
							else
								i = 0;
						}
						else if (sender == btPhgAfter)
							++i;

						for (int j = 0; j < list.Length; ++j)
						{
							string str = list[j];
							if (!over)
							{
								// On the first number in insert mode, a new array with room for
								// the remaining numbers is built. The slots before i are copied to
								// the front and the rest are shifted right by that count, so the
								// later writes fill the gap.
								var n = new string[phg.Count + (list.Length - j)];
								ARR.CopyTo(phg.Numbers, n, 0, i);
								ARR.CopyTo(phg.Numbers, n, i + list.Length - j, phg.Count - i);
								phg.Numbers = n;

								over = true;
							}

							// Past the end, i snaps to the current Count, and Count grows by the
							// numbers still to write.
							if (i >= phg.Count)
								phg.Count = (i = phg.Count) + (list.Length - j);

							phg.Numbers[i++] = str;
						}

						// Observers are notified once, after all numbers are written.
						phg.NotifyNumbers();
					}
					else
					{
						foreach (string str in list)
						{
							// Overwrite replaces the address of each existing non-IP Phone in
							// turn. At the end of the book, or at an IP or non-Phone entry, it
							// switches to inserting for the remaining numbers.
							if (over)
							{
								if (i >= book.Count)
									i = book.Count;
								else
								{
									Phone p = book[i] as Phone;
									if (p != null && !p.IsIp)
									{
										p.Addr = str;
										++i;
										continue;
									}
								}

								over = false;
							}

							Phone t = new Phone { Addr = str };
							
							// The index is advanced after each insert, so the pasted numbers keep
							// their order.
							book.Insert(i++, t);
						}
					}
				}
				catch (Exception ex)
				{
					// Any failure replaces the memo text with the error message; numbers already
					// written stay.
					memo.Text = STR.GetLongMessage(ex);
				}
			}
		}
	}
}
