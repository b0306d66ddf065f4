/*
 * Builds and drives the main menu's "add" commands and customises the property grid. Dallas
 * devices found by the tools are listed under three menus. Parameter placeholders are grouped by
 * topic and injected into the grid editor. Event rows are added to the current page. The nested
 * Props grid routes right-clicks to a context menu found by climbing the row tree. It toggles
 * CAN-data cells, splits CAN values into columns, offers a localized "new" entry that creates an
 * object, and reorders list items by dragging one step at a time.
 */
using Solvario;
using GMap.NET;
using GMap.NET.WindowsForms;
using Level;
using static Level.C7;
using static Level.D7;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

public partial class QuateRix : FireForm, ILangAware, System.Windows.Forms.IMessageFilter {

	// SUBCLASSES

	public partial class MainMenu : System.Windows.Forms.MenuStrip, ILangAware {

		// DALLAS

		public void DallasUpdate() {
			// FoundDallas is emptied completely, but the other two menus keep every item up to and
			// including their search marker and lose only what follows it; if a marker is absent,
			// IndexOf gives -1, so i is 0 and the whole menu is cleared.
			var toolsCollection = FoundDallas.DropDownItems;
			var inOutCollection = AddInOut.DropDownItems;
			var addCollection = AddDevice.DropDownItems;
			toolsCollection.Clear();
			int i = inOutCollection.IndexOf(SearchDallas2) + 1;
			while (inOutCollection.Count > i) inOutCollection.RemoveAt(i);
			i = addCollection.IndexOf(SearchDallas3) + 1;
			while (addCollection.Count > i) addCollection.RemoveAt(i);
			// Every found address goes into the tools menu and into exactly one of the add menus:
			// IoExpander types into the in/out menu, all others, including unknown types, into the
			// device menu. All three items share one tag instance.
			foreach (var pair in TOOLS.Found) {
				var type = Dallas.TypeFromAddress(pair.Key);
				string name = type == null ? Lang.cz ? "Neznámé" : "Unknown" : TYPE.GetDisplayName(type);
				string text = Lang.lfmt("{0} {1}", Dallas.AddressConverter.Convert(pair.Key), name);
				var image = GetImageForType(type ?? typeof(Dallas));
				var tag = new AddDallasTag(pair.Key, type);
				toolsCollection.Add(text, image, AddDallasClick).Tag = tag;
				if (type == typeof(IoExpander))
					inOutCollection.Add(text, image, AddDallasClick).Tag = tag;
				else
					addCollection.Add(text, image, AddDallasClick).Tag = tag;
			}
		}

		/// <summary>
		/// Tag carried by each found-Dallas menu item; Type is null when the address did not map to
		/// a known type.
		/// </summary>
		public class AddDallasTag {
			public ulong Addr { get; }
			public Type Type { get; }

			public AddDallasTag(ulong @ulong, Type type) {
				Addr = @ulong;
				Type = type;
			}
		}

		/// <summary>
		/// Creates an instance of the tag's type, stamps it with the found address and stores it in
		/// the in/out list for IoExpander, otherwise in the device list as a Dallas, then selects
		/// it.
		/// </summary>
		public void AddDallasClick(object @object, System.EventArgs eventArgs) {
			var tag = (AddDallasTag)(@object as ToolStripItem).Tag;
			var row = UserCreated(TYPE.New(tag.Type));
			if (row is IoExpander ioe) {
				ioe.Address = tag.Addr;
				CFG.InOuts.Add(ioe);
			} else {
				var d = (Dallas)row;
				d.Address = tag.Addr;
				CFG.Devices.Add(d);
			}
			IDE.select(row);
		}

		// TEXTS

		public void AddTextClick(object @object, EventArgs eventArgs) {
			// Any pending edit is committed before the selection moves to the new text.
			IDE.AcceptEditor();
			IDE.select(UserCreated(CFG.Texts.AddNew()));
		}

		// PARAMETERS

		public class XpGroup {
			public string En { get; set; }
			public string Cz { get; set; }
			public XpParam[] Items { get; set; }
			/// <summary>
			/// A missing Czech name falls back to the English one, as for the OWB/Dallas group.
			/// </summary>
			public XpGroup(string en, string cz, XpParam[] items) { En = en; Cz = cz ?? en; Items = items; }
		}

		public class XpParam {
			public string En { get; set; }
			public string Cz { get; set; }
			public string Param { get; set; }
			public ushort Minfw { get; set; }
			/// <summary>
			/// Both captions are prefixed with the parameter name, and the Czech caption reuses the
			/// English one when none is given. A nonzero minfw is shown as a firmware suffix: 505
			/// becomes " [FW 5.05]", since 505/100 is 5 and 505%100 is 5, padded to two digits.
			/// </summary>
			public XpParam(string param, string en, string cz = null, ushort minfw = 0) {
				En = param + ": " + en;
				Cz = cz == null ? En : param + ": " + cz;
				Param = param;
				Minfw = minfw;
				if (minfw != 0) {
					var suffix = STR.Invariant(" [FW {0:D}.{1:D2}]", minfw / 100, minfw % 100);
					En += suffix;
					Cz += suffix;
				}
			}
		}

		/// <summary>
		/// Static catalogue shared by every menu instance; group and item order here is the order
		/// shown in the menu.
		/// </summary>
		public static XpGroup[] XpGroups { get; } = new[] {
			new XpGroup("Printouts", "Výpisy", new[] {
				new XpParam("info", "Summary", "souhrn"),
				new XpParam("product", "Versions", "verze"),
				new XpParam("devid", "Serial Number", "výrobní číslo"),
				new XpParam("rtc", "time - DD-MM-YY hh:mm:ss", "čas - DD-MM-YY HH:mm:ss"),
				new XpParam("time", "hh:mm:ss DD-MM-YYYY", "čas - HH:mm:ss DD-MM-YYYY", 505),
				new XpParam("dateSlash", "date - DD/MM/YY", "datum - DD/MM/YY"),
				new XpParam("timeHHMM", "time - hh:mm", "čas - HH:mm"),
				new XpParam("ltime", "local time - hh:mm:ss", "lokální čas - HH:mm:ss", 505),
				new XpParam("ldate", "local date - DD-MM-YYYY", "lokální datum - DD-MM-YYYY", 505),
			}),
			new XpGroup("GSM Info", "Stav GSM", new[] {
				new XpParam("gsm", "GSM State", "stav GSM"),
				new XpParam("gsmsig", "Signal Strength", "síla signálu"),
				new XpParam("signal", "Signal Strength", "síla signálu", 508),
				new XpParam("bts", "BTS Code", "kód BTS"),
				new XpParam("lac", "Location Area Code"),
				new XpParam("operName", "Operator Name", "jméno operátora"),
				new XpParam("operId", "Operator ID/Code", "kód operátora"),
				new XpParam("imei", "International Mobile Equipment Identity", "Identifikátor GSM modulu", 601),
				new XpParam("imsi", "International Mobile Subscriber Identity", "Identifikátor SIM", 601),
				new XpParam("iccid", "Integrated Circuit Card Identifier (ICCID / SIM ID)", "Výrobní číslo SIM (ICCID / SIM ID)", 601),
			}),
			new XpGroup("GPS/CAN Data", "Stav GPS/CAN", new[] {
				new XpParam("tacho","Odometer", "tachometr"),
				new XpParam("lat","Latitude", "šířka"),
				new XpParam("lon","Longitude", "délka"),
				new XpParam("gps","deg min.xxx SNWE", "stupně minuty.xxx SNWE"),
				new XpParam("gpsd","degrees.xxxSNWE", "stupně.xxxSNWE"),
				new XpParam("rmc","NMEA $GPRMC"),
				new XpParam("gga","NMEA $GPGGA"),
				new XpParam("gpslt","MIN:SEC From Last Valid", "minut:vteřin od poslední platné"),
				new XpParam("fuelc","fuel consumption counter [L]", "čítač spotřeby paliva [L]", 508),
				new XpParam("fuell","fuel tank level [%/L]", "obsah nádrže [%/L]", 508),
			}),
			new XpGroup("OWB/Dallas", null, new[] {
				new XpParam("key", "ID Object Name", "jméno objektu identifikace"),
				new XpParam("key6", "Address (w/o Family and CRC)", "adresa (bez family a CRC)"),
				new XpParam("lastkey", "Last Logged-in Key", "posledně přihlášený"),
				new XpParam("lastkey6","Last Address", "poslední adresa"),
				new XpParam("prevkey","Previous Logged-in Key", "předchozí přihlášený"),
				new XpParam("prevkey6","Previous Address", "předchozí adresa"),
				new XpParam("connkey","Connected Key", "přiložený klíč"),
				new XpParam("connkey6","Connected Address", "přiložená adresa"),
			}),
		};

		/// <summary>
		/// Items are created with the bare parameter name, and group items are created with no
		/// text; the localized captions are filled in by the Opening handlers, so a language switch
		/// shows up the next time a menu opens.
		/// </summary>
		public void PrepareAddParam() {
			AddParam.DropDown.Opening += AddParamOpening;
			var toolItems = AddParam.DropDownItems;
			foreach (var xp in XpGroups) {
				var item = new ToolStripMenuItem();
				toolItems.Add(item);
				var itemItems = item.DropDownItems;
				foreach (var pn in xp.Items)
					itemItems.Add(pn.Param, null, AddParamClick).Tag = pn;
				item.Tag = xp;
				item.DropDown.Opening += ParamOpening;
			}
		}
		public void AddParamOpening(object @object, EventArgs eventArgs) {
			foreach (ToolStripItem item in ((ToolStripDropDownMenu)@object).Items) {
				var xp = (XpGroup)item.Tag;
				item.Text = Lang.cz ? xp.Cz : xp.En;
			}
		}
		public void ParamOpening(object @object, EventArgs eventArgs) {
			var menu = (ToolStripDropDownMenu)@object;
			// The submenu mirrors the enabled state of the parent Add Parameter item at the moment
			// it opens.
			menu.Enabled = AddParam.Enabled;
			foreach (ToolStripItem item in menu.Items) {
				var pn = (XpParam)item.Tag;
				item.Text = Lang.cz ? pn.Cz : pn.En;
			}
		}
		public void AddParamClick(object @object, EventArgs eventArgs) {
			var pn = (XpParam)((ToolStripItem)@object).Tag;
			// Only the raw parameter name is passed on, not the caption.
			FGRID.InjectParamString(pn.Param);
		}

		// EVENT ROWS

		public void PrepareAddRow() {
			var toolItems = AddRow.DropDownItems;
			// One entry per item type declared for the event-row container, in declaration order;
			// a separator is inserted before any entry whose attribute sets Separe.
			foreach (XmlItemAttribute attr in GetItems(typeof(Level.D7.Container))) {
				var type = attr.Type;
				var image = GetImageForType(type);
				if (attr.Separe) toolItems.Add(new ToolStripSeparator());
				toolItems.Add(TYPE.GetDisplayName(type), image, AddRowClick).Tag = attr;
			}
			AddRow.DropDown.Opening += AddRowOpening;
		}

		public void AddRowOpening(object @object, System.EventArgs eventArgs) {
			foreach (ToolStripItem item in ((ToolStripDropDownMenu)@object).Items) {
				// Separators carry no tag and are skipped by the pattern test.
				if (item.Tag is XmlItemAttribute attr)
					item.ToolTipText = TYPE.GetDescription(attr.Type);
			}
		}

		public void AddPageClick(object @object, EventArgs eventArgs) {
			// The new page is selected through its tree node rather than through IDE.select.
			TINT.Select((UserCreated(DCFG.Pages.AddNew()) as Level.D7.Named).node);
		}

		public class AddButtonTag {
			public XmlItemAttribute Attr { get; }
			public IFireList List { get; }
			public AddButtonTag(XmlItemAttribute attr, IFireList list) { Attr = attr; List = list; }
		}

		public void AddRowClick(object @object, EventArgs eventArgs) {
			// The target page is the current object if it is a Page, otherwise the parent of a
			// selected row; anything else leaves the click without effect.
			var page = CUROBJ as Page;
			if (page == null) {
				if (!(CUROBJ is Level.D7.Obj obj)) return;
				page = obj.Parent as Page;
				if (page == null) return;
			}
			var row = (Level.D7.Obj)UserCreated(TYPE.New(((XmlArrayItemAttribute)((ToolStripMenuItem)@object).Tag).Type));
			page.Rows.Add(row);
			IDE.select(row);
		}
	}
	// CLASSES

	partial class Props : Grid {
		internal bool state;
		internal bool gendata;
		internal bool candata;
		private static Bitmap linkBitmap;

		protected override void SetIt(object @it) {
			// The divider is switched only for a non-null object, so clearing the grid keeps the
			// previous divider width.
			state = it is IStateView; if (it != null) divider = state ? UISTT.staDiv : UISTT.cfgDiv;
			// Generated-data and CAN-data layouts apply only to state views.
			gendata = state && it is GenData;
			candata = state && it is CanData;
			base.SetIt(it);
		}

		protected override void ClickAction(Point hit, MouseEventArgs e) {
			// A left click with a fast-command mode active runs the fast command and then
			// continues with normal click handling.
			if (e.Button == MouseButtons.Left && FAST != F.None) FastComm();
			// A right click on the label column or on empty space below the rows opens a context
			// menu; empty space means the root row.
			if (e.Button == MouseButtons.Right && (hit.X == 1 || hit.Y == int.MinValue)) {
				AcceptEditor();
				var row = hit.Y != int.MinValue ? Selected = rows[hit.Y] : Root;
				if (!(row is Reflected rrow)) return;
				// A row that is not itself a descriptor but whose parent is starts the search from
				// the parent.
				if (!(rrow.Descriptor is IDescriptor) && rrow.Parent is IDescriptor) rrow = (Reflected)(object)rrow.Parent;
				for (int lp = 0; lp < 3; lp++) { // climb up to three levels
					var @value = rrow.Value; // get the row object
					var c1 = @value as IListSource;
					// A list is taken from an IListSource that holds a collection, otherwise from
					// the value itself if it is an IList.
					var l1 = c1 != null && c1.ContainsListCollection ? c1.GetList() as IList : @value as IList; // test for a list interface.
					var descriptor = rrow?.Descriptor as IDescriptor ?? @value as IDescriptor;
					bool can_del = descriptor?.CanDelete ?? false;
					bool can_add = descriptor != null && l1 != null && descriptor.CanAddInner;
					if (can_del || can_add) {
						// The first level that allows delete or add gets the menu, and base
						// handling is skipped.
						new CtxMenu(@value, descriptor, l1, rrow).Show(this, e.Location);
						return;
					}
					if (rrow.Parent == null) return;
					rrow = (Reflected)(object)rrow.Parent; // else try again
				}
			}
			// Clicks in empty space of a CAN view may hit the toggle cells drawn below the rows:
			// 12 rows of height h+2 and two columns of width h*2+6 to the right of a box at least
			// 132 wide. With h=16, the area starts 162 px below the last row, rows are 18 px
			// apart, and the box is 572 wide.
			if (candata && hit.X == int.MinValue && hit.Y == int.MinValue) {
				var rc = RowRectInternal(Rows[ItemsCount - 1]);
				int h = rc.Height;
				rc.X += rc.Height - 4; rc.Y += h * 10 + 2;
				if (e.Y >= rc.Y && e.Y <= rc.Y + 12 * (h + 2)) {
					int rmot = (e.Y - rc.Y) / (h + 2);
					rc.Width = Math.Max(132, h * 5 * 7 + 12);
					// Integer division truncates toward zero, so clicks slightly left of the first
					// column also give 0; the rectangle test below rejects them and clicks in the
					// gaps.
					int cmot = (e.X - (rc.X + rc.Width)) / (h * 2 + 6);
					if (cmot >= 0 && cmot <= 1) {
						var rcm = new Rectangle(rc.X + rc.Width + 8 + cmot * (h * 2 + 6), rc.Y + rmot * (h + 2), h * 2, h);
						if (rcm.Contains(e.Location)) {
							// Each cell owns one flag bit, rmot + cmot*12; row 3 of the second
							// column toggles bit 15.
							motDraw ^= (Props.MotDraw)(1 << (rmot + cmot * 12));
							Invalidate();
						}
					}
				}
			}
			base.ClickAction(hit, e);
		}

		protected override string[] Enumerate(Row row) {
			var res = base.Enumerate(row);
			// When the property type has a "new" text, it is offered as the first choice, ahead of
			// the base choices; AcceptEditor recognises that text.
			if (!(row is Reflected rr) || rr.Descriptor == null) return res;
			var attr = TYPE.GetAttribute<DisplayAttribute>(rr.Descriptor.PropertyType);
			if (attr == null || attr.EnNew == null) return res;
			var newtext = Lang.cz ? attr.CzNew : attr.EnNew;
			var array = new string[res.Length + 1];
			array[0] = newtext;
			res.CopyTo(array, 1);
			return array;
		}

		/// <summary>
		/// Extra blank lines reserve room below the rows for the generated-data and CAN-data
		/// drawings.
		/// </summary>
		protected override int LinesCount => gendata ? ItemsCount + 9 : candata ? ItemsCount + 24 : ItemsCount;

		public override void AcceptEditor(bool force) {
			if (!force && !EditorDirty) return;
			if (Selected is Reflected r && r.Descriptor != null) {
				var type = r.Descriptor.PropertyType; // zjistíme typ sloupce
				var attr = TYPE.GetAttribute<DisplayAttribute>(type); // zjistíme, jestli dovoluje vytvořit prázdný prvek
				if (attr != null && attr.EnNew != null) {
					// Choosing the localized "new" text creates an object of the column type and
					// assigns it instead of parsing the text. If creation returns null, base
					// handling runs.
					if (EditorText == (Lang.cz ? attr.CzNew : attr.EnNew)) {
						var row = new RefConverter(type).CreateNew(C7BAR.it, null);
						if (row != null) {
							r.Value = row;
							PROPS.SelectInner();
							return;
						}
					}
				}
			}
			base.AcceptEditor(force);
		}

		public void SelectInner() {
			var row = Selected;
			if (row != null && row.Expandable) {
				row.Expanded = true; // expand it, the only way to create a new object
				var value = row.Value; // is to type a zero-length string
				// EnsureRows builds the child rows before indexing into them. A UserText jumps to
				// its third child, and a Command to its fourth if it has one, otherwise to its
				// first; other values get the default action.
				if (value is UserText) { EnsureRows(); Selected = row[2]; } else
				if (value is Command) { EnsureRows(); Selected = row.Count > 3 ? row[3] : row[0]; } else
				PROPS.AsyncMessage(MSG.DefaultAction);
			}
		}

		protected override TabSpec[] GetTabs(Row row, bool label) {
			// Value columns use state or configuration tabs; labels of phones and groups get their
			// own tabs.
			if (!label) return state ? StateTabs : ValueTabs;
			if (label) {
				var o = row.Value;
				if (o is PhoneBase) return PhoneTabs;
				if (o is Group) return GroupTabs;
			}
			return base.GetTabs(row, label);
		}

		protected override void DrawString(Graphics gra, string text, Font fnt, Color color, Rectangle rc, Row row, bool label, HorizontalAlignment align) {
			// In CAN views, values of the single-letter properties G, X, Y and Z are split into
			// columns. Characters 0-4 and 6-10 go first, then the text from 11 up to and including
			// ']', then the rest after "] ", split at '['. For "ABCDE FGHIJ k] 12 [m]" the columns
			// read "ABCDE", "FGHIJ", " k]", "12" and "[m]".
			if (candata && !label && text.Length >= 10) {
				var rv = (row as Reflected)?.Descriptor?.Name;
				if (rv?.Length == 1) {
					switch (rv) {
						case "G": case "X": case "Y": case "Z":
							base.DrawString(gra, text.Substring(0, 5), fnt, color, new Rectangle(rc.X, rc.Y, 40, rc.Height), row, label, HorizontalAlignment.Right);
							if (text.Length <= 5) return;
							// Texts of exactly 10 characters pass the checks above, so the
							// second column takes at most the characters that remain.
							base.DrawString(gra, text.Substring(6, Math.Min(5, text.Length - 6)), fnt, color, new Rectangle(rc.X + 50, rc.Y, 50, rc.Height), row, label, HorizontalAlignment.Right);
							if (text.Length <= 11) return;
							int ifw = text.IndexOf(']');
							if (ifw >= 10) base.DrawString(gra, text.Substring(11, ifw - 10), fnt, color, new Rectangle(rc.X + 100, rc.Y, 50, rc.Height), row, label, HorizontalAlignment.Left);
							if (ifw + 2 >= text.Length) return;
							text = text.Substring(ifw + 2);
							ifw = text.IndexOf('[');
							// A '[' too near the start or end leaves the remainder in one column.
							if (ifw <= 2 || ifw + 2 >= text.Length) {
								base.DrawString(gra, text, fnt, color, new Rectangle(rc.X + 150, rc.Y, 50, rc.Height), row, label, HorizontalAlignment.Right);
								return;
							}
							base.DrawString(gra, text.Substring(0, ifw - 1), fnt, color, new Rectangle(rc.X + 150, rc.Y, 50, rc.Height), row, label, HorizontalAlignment.Right);
							base.DrawString(gra, text.Substring(ifw), fnt, color, new Rectangle(rc.X + 200, rc.Y, 60, rc.Height), row, label, HorizontalAlignment.Right);
							return;
					}
				}
			}
			// List entries of typed objects show their type icon at the right edge. Referenced
			// commands used by any RunAction also get a small link mark; its bitmap is loaded once
			// and cached in the static field.
			if (label && row.Extra && row.Value is Level.C7.Obj obj && (row as Reflected).Descriptor is NListConverter.Desc && IMG.TryGetValue(obj.GetType(), out Image imm)) {
				gra.DrawImage(imm, rc.X + rc.Width - 16, (float)Math.Round(rc.Y + (rc.Height - 16) * .5f), 16, 16);
				rc.Width -= 16; if (obj.IsReferenced && obj is Command) {
					bool run = false; foreach (var rf in obj.GetRefs()) if (rf.Object is RunAction) { run = true; break; }
					if (run) {
						if (linkBitmap == null) linkBitmap = Images.Link;
						gra.DrawImage(linkBitmap, rc.X + rc.Width - 8, (float)Math.Round(rc.Y + (rc.Height - 7) * .5f), 7, 7);
					}
				}
			}
			base.DrawString(gra, text, fnt, color, rc, row, label, align);
		}

		protected override void OnError(Exception ex) {
			// The error is logged to the event bar before base handling.
			EVTBAR.push(-1, Lang.cz ? "Chybná hodnota: {0}" : "Bad Value: {0}", ex.Message);
			base.OnError(ex);
		}

		// draggable

		protected override bool CanDrag() {
			return ((((Selected as Reflected)?.Descriptor) as IDescriptor)?.IsMovable).GetValueOrDefault();
		}

		/// <summary>
		/// Dragging is accepted only between siblings of the same list that the parent value
		/// exposes, directly or through IListSource.
		/// </summary>
		protected override void DragTo(Row to) {
			if (to.Level != Selected.Level || to.Index == Selected.Index) return;
			if (!(to is Reflected rto)) return;
			var rdesc = rto.Descriptor as IDescriptor;
			if (rdesc == null || !rdesc.IsMovable) return;
			var rparr = rto.Parent as Reflected;
			var vparr = rdesc.Parent;
			if (rparr == null || to.Parent != rparr || vparr != rparr.Value) return;
			var plist = vparr as IListSource;
			if ((plist != null && plist.ContainsListCollection ? plist.GetList() as IList : vparr as IList) == null) return;
			// Grid selection updates are held off during the moves and always released in finally,
			// even on an early return.
			IDE.inhibitPropsSelection = true;
			try {
				// A negative distance means moving up; block is then true. From index 5 to index
				// 2, block is true and up to three single steps are made.
				int index = to.Index, distance = to.Index - Selected.Index; bool block = distance < 0; if (block) distance = -distance;
				do {
					var rrow = Selected as Reflected;
					rdesc = rrow?.Descriptor as IDescriptor;
					if (rdesc == null || !rdesc.CanMove(block)) return; // will throw an exception
					var rval = rrow.Value;
					IDE.AcceptEditor();
					rdesc.Move(block);
					// The moved value is reselected under its parent, so Selected follows the item
					// for the next step.
					if (rparr != null) Tools.select(rval, rparr);
				} while (--distance > 0 && Selected.Index != index);
			} finally { IDE.inhibitPropsSelection = false; }
		}
	}
}
