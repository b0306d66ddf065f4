/*
 * Implements a property and table editor control: mouse points are hit-tested into rows and zones,
 * rows are selected, and a text box is laid over the selected row to edit its value. Values can
 * also be edited through a UITypeEditor or a list of choices, which appear in a drop-down host
 * positioned next to the row. Keys and clicks are mostly not acted on at once: they are posted to
 * the control as ASYNCMSG window messages, and WndProc passes them to OnMessage, which accepts
 * edits, moves the selection, expands rows or opens popups. While the text box is hidden, its text
 * is cached in _editorText. Accepting an edit writes that text to the selected row inside an
 * InSetValue bracket, which keeps ValueChange quiet and holds any requested refresh until the
 * bracket closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using DC = System.ComponentModel.DescriptionAttribute;

using Solvario;

namespace Solvario {
	[DesignerCategory("Code"), ToolboxBitmap(typeof(Grid), "Solvario.img.grid.bmp"), Props("Style,Behavior,Divider")]
	public partial class Grid : Control, ILangAware, IServiceProvider, IWindowsFormsEditorService
	{
		/// <summary>
		/// Holds the editor text while the edit box is hidden or not yet created. EditorText reads
		/// and writes this field instead of the box in that case, and EnsureEditor seeds a new box
		/// from it.
		/// </summary>
		string _editorText;
		bool _editorVisible;
		/// <summary>
		/// Nesting counter behind noSelectAll, so nested true/false pairs balance. While it is
		/// above zero, UpdateEditor leaves the box's selection alone instead of selecting all the
		/// text.
		/// </summary>
		int _noSelectAll;
		#region Misc

		/// <summary>
		/// Private message id (the WM_USER value) that AsyncMessage posts to this control. WndProc
		/// intercepts it and reads wParam as the MSG and lParam as its argument.
		/// </summary>
		protected const int ASYNCMSG = 0x400;

		/// <summary>
		/// Zone codes returned in the X of HitTest(x, y) in tree mode. In table mode X is a column
		/// index instead, so values of 0 and above overlap with column numbers.
		/// </summary>
		protected const int HitNone = int.MinValue, HitSpace = -1, HitExpand = 0, HitLabel = 1, HitDivider = 2,
			HitValue = 3, HitButton = 4;

		/// <summary>
		/// Used only in Hybrid expand mode. A single click that expands a row stores its hit here,
		/// so the double click that follows on the same spot is swallowed instead of collapsing the
		/// row again.
		/// </summary>
		Point lastHybridExpandHit = new Point(HitNone,HitNone); 

		/// <summary>
		/// Last hit seen while dragging. OnMouseMove calls DragTo only when this changes, and
		/// OnMouseDown resets it to INVALID_POINT so the first move is always compared against a
		/// fresh value.
		/// </summary>
		Point dragHit;

		#endregion

		#region Felder

		protected object it; // Object, in welches editiert wird
		/// <summary>
		/// Top row of the tree. ExpandCollapse on it collapses the rows enumerated from it instead
		/// of toggling it, and ShowContextMenu never offers to remove it.
		/// </summary>
		protected Row root;
		protected ScrollBar vscroll;
		protected Grid.EditBox editor;
		protected DropDownHost dropdown;
		protected Grid.ListBox listbox;
		protected Strip tools;

		ColumnCollection cols;
		/// <summary>
		/// Currently selected row. Most methods read this field directly, while changes go through
		/// Selected or Select.
		/// </summary>
		Row selected;
		
		#endregion

		#region Flags

		/// <summary>
		/// Bit set indexed by the single-bit f* masks below.
		/// </summary>
		Flags32 flags;

		/// <summary>
		/// fSetValue and fRefresh work as a pair: a refresh requested while a value is being set
		/// waits in fRefresh and runs when InSetValue goes false. fGetRows lets AsyncMessage queue
		/// only one RefreshRows at a time.
		/// </summary>
		const uint
			fGetRows = 0x1,	// die Zeilen müssen neu gezählt werden
			fSetValue = 0x2, // editiert gerade
			fIsOdd = 0x4,    // berechnetes Odd/Even sind flags[bOdd]
			fReadOnly = 0x8, // wenn das mehr als das einzelne Editier-Kontrollkästchen betrifft
			fFstEven = 0x1 << 4,     // die oberste gleiche Zeile ist ungerade
			fOddBack = 0x1 << 5,     // zum besseren Prüfen
			fForceOdd = 0x1 << 6,    // nur für die Entwicklung/das Testen
			fNoBackOdd = 0x1 << 7,   // nur für die Entwicklung/das Testen
			fRefresh = 0x1 << 8,	// Das Grid muss heftig aufgefrischt werden
			fHeader = 0x1 << 9,	// Die Überschriften werden angezeigt
			fTable = 0x1 << 10,	// Es wird im Tabellenmodus angezeigt
			fFullRow = 0x1 << 11,	// Jede Zeile wird voll angezeigt: im Tab-Mode heißt das alle Zellen, im Baummodus nur die Ebene 1
			fDragging = 0x1 << 12,	// Ziehen für den "Spaltenbreitensetzer"
			fRepaint = 0x1 << 13,	// markiert den akustischen Repaint
			fSelNotVis = 0x1 << 14,	// die markierte Zeile ist außerhalb des sichtbaren Bereichs
			fFullRows = 0x1 << 15,  // alle innerliste bis zur letzten Ebene aufklappen
			fBasicMode = 0x1 << 16,  // Im einfchen Darstellungsmodus: kein Button
			fScrollBar = 0x1 << 17;   // Es ist eine Scrollbar gezeigt

		#endregion

		#region Eigenschaften

		/// <summary>
		/// LayEditor uses fntDiff as a vertical offset: positive values move a value editor down,
		/// and the sign is flipped for label rows. Only positive results are applied.
		/// </summary>
		int fntDiff, hfntDiff;

		Size prevSize;
		bool _hidingEditor;

		protected const TextFormatFlags DefaultTextFormatFlags = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;

		/// <summary>
		/// When true, a right click on a label first tries ShowContextMenu before DefaultAction is
		/// posted.
		/// </summary>
		public bool AutoContextMenu { get; set; }

		// liefert true, wenn ein Menü gezeigt wird und deshalb kein Recoginition Event ausgelöst werden darf.

		public virtual bool ShowContextMenu(Point hit, MouseEventArgs e) {
			if (selected == null)
				return false;

			// Tries three menus in order. First, an add menu for the XmlArrayItem types declared
			// on the selected value's list type. Second, an add-new menu if the list is a binding
			// list that allows new items. Last, a menu to remove the selected value from its
			// parent's list. An IListSource whose ContainsListCollection is true is replaced by
			// its GetList result.
			object obj = selected.Value;
			var src = obj as IListSource;

			var list = src != null && src.ContainsListCollection ? src.GetList() : obj as IList;

			if (list == null || list.IsReadOnly)
				return false;

			// Attributes are read from the list's own type, without inherited ones (false).
			XmlArrayItemAttribute[] atts = TYPE.GetAttributes<XmlArrayItemAttribute>(list.GetType(), false);
			if (atts != null && atts.Length > 0) {
				new AddXmlItemsMenu(list, atts).Show(this, e.Location);
				return true;
			}

			var bl = list as IBindingList;

			// A binding list that forbids new items ends here with false; it does not fall through
			// to the parent's remove menu.
			if (bl != null) {
				if (!bl.AllowNew)
					return false;
				new AddNewMenu(bl).Show(this, e.Location);
				return true;
			}

			// Removal needs a parent list, and the root has none.
			if (selected == root)
				return false;

			object owner = selected.Parent.Value;

			src = owner as IListSource;

			list = src != null && src.ContainsListCollection ? src.GetList() : owner as IList;


			if (list == null || list.IsReadOnly)
				return false;

			bl = list as IBindingList;

			// Only a binding list can refuse removal, through AllowRemove. Any other writable
			// IList always gets the remove menu.
			if (bl != null) {
				if (!bl.AllowRemove)
					return false;
			}

			new RemoveMenu(list, obj).Show(this, e.Location);
			return true;
		}

		#endregion

		#region Dropdown

		/// <summary>
		/// Control currently hosted in the drop-down, or null if the host was never created.
		/// </summary>
		public Control DropDownControl {
			get {
				return dropdown == null ? null : dropdown.It;
			}
		}

		protected virtual DropDownHost CreateDropDown() {
			return new DropDownHost(this);
		}

		protected DropDownHost DropDown {
			get {
				return EnsureDropDown();
			}
		}

		/// <summary>
		/// Creates the host once through the overridable CreateDropDown and caches it. The DropDown
		/// property always goes through here.
		/// </summary>
		protected DropDownHost EnsureDropDown() {
			return dropdown == null ? (dropdown = CreateDropDown()) : dropdown;
		}

		/// <summary>
		/// Unlike DropDown, this check never creates the host.
		/// </summary>
		protected bool DropDownVisible {
			get {
				return dropdown != null && dropdown.Visible;
			}
		}

		/// <summary>
		/// Closes any open drop-down, selects the row, and stops if the row is read-only. A
		/// UITypeEditor whose edit style is not None takes priority; its EditValue receives this
		/// grid as the service provider. Otherwise, an enumerable row gets the list box, filled
		/// with Enumerate's choices and given the current text.
		/// </summary>
		protected virtual void Popup(Row row) {
			Drop(null);
			if (row == null) return;
			Selected = row;
			if (row.ReadOnly) return;

			UITypeEditor editor = row.Editor;

			if (editor != null && editor.GetEditStyle() != UITypeEditorEditStyle.None) {
				bool set = false;
				try {
					object val = editor.EditValue(row as ITypeDescriptorContext, this, row.Value);
					// The value is written with InSetValue open, so OnValueChange stays silent and
					// refreshes wait. 'set' records that the bracket was opened, so it is closed
					// even if the setter throws, but is never closed if EditValue threw first.
					InSetValue = set = true;
					row.Value = val;
				} catch (Exception ex) {
					OnError(ex);
				}
				if (set) {
					InSetValue = false;
					UpdateEditor(true);
				}
			} else if (row.Enumerable) {
				string text = row.Text;
				string[] items = Enumerate(row);
				if (items == null || items.Length == 0)
					return;
				Drop(EnumBox.Fill(items, text));
			}
		}

		// liefert die erzeugbaren Argumente, bzw. die Auswahl

		protected virtual string[] Enumerate(Row row) {
			return row.Enumerate();
		}

		/// <summary>
		/// Dropping null, or the control already shown, hides the host and returns focus to the
		/// editor. Otherwise, pending editor text is accepted first, and the host is then sized and
		/// placed against the selected row's value cell.
		/// </summary>
		protected virtual void Drop(Control ctl) {
			AcceptEditor();

			if (ctl == null || (dropdown != null && dropdown.It == ctl)) {
				if (dropdown != null) {
					// The owner stays: under Mono a host whose owner was cleared is shown again
					// inside a hidden parent window, off the screen.
					dropdown.Visible = false;
					dropdown.It = null;
				}

				if (editor != null) {
					editor.Mouse = true;
					editor.Focus();
				}
				return;
			}

			EditorMouse = false;
			DropDown.Visible = false;
			dropdown.It = null;

			// Relies on a row being selected; its AsLabel flag chooses the font.
			ctl.Font = selected.AsLabel ? LabelFont : ValueFont;
			ctl.BackColor = ListBack;
			ctl.ForeColor = ListFore;

			 Rectangle rect = GetValueRect(selected);

			Rectangle screen = Screen.FromControl(this).WorkingArea;

			// Sonderfälle, damit soll es auch im Übergang noch passen
			screen.X = this.PointToScreen(new Point(0, 0)).X;
			// The available area is narrowed horizontally to the grid's own span on screen, while
			// its height still comes from the working area of the grid's screen.
			screen.Width = Width;

			if (!ScrollBarVisible && InnerSpace > 0) { // bisweilen fehlt ein bischen Platz
				rect.Width++;
			}

			ctl.CreateControl();

			// The 2 pixels are the host border, added back in withBorder. The preferred width is
			// kept between the cell width and the screen width, and the height is capped at the
			// screen height.
			Size want = new Size(rect.Width - 2, screen.Height - 2);
			Size size = ctl.GetPreferredSize(want);

			if (size.Width < rect.Width - 2)
				size.Width = rect.Width - 2;

			if (size.Width > screen.Width - 2)
				size.Width = screen.Width - 2;

			if (size.Height > screen.Height - 2)
				size.Height = screen.Height - 2;

			Size withBorder = ctl.Size = size;
			withBorder.Width += 2; withBorder.Height += 2;
			Point pt = PointToScreen(new Point(0, 0));

			// Right-aligns the host with the cell's right edge, then clamps it inside the area.
			// Example: grid at screen x=100 and 300 wide, cell X=120 and 180 wide, host 250 wide
			// gives 100+120+180-250=150, which is within both bounds [100, 150].
			pt.X = Math.Min(screen.X + screen.Width - withBorder.Width, Math.Max(screen.X, pt.X + rect.X + rect.Width - withBorder.Width));
			pt.Y += rect.Y;

			TriState ab = TriState.Unspecified;
			// If the host does not fit below the row, it is placed above the row top. Example:
			// area 0..1000, row at y=900 and 20 high, host 200 high gives 900+200+20>1000, so the
			// host goes to y=700.
			if (pt.Y + withBorder.Height + rect.Height > screen.Y + screen.Height) {
				// oben hat Vorrang!
				pt.Y -= withBorder.Height;
				ab = TriState.Yes;
			} else
				pt.Y += rect.Height;

			// If placing the host above ran past the area's top, the height shrinks by the
			// overshoot, the top is pinned, and the direction is marked No.
			if (pt.Y <= screen.Y) {
				withBorder.Height += pt.Y - screen.Y;
				pt.Y = screen.Y;
				ab = TriState.No;
			}

			// If the host still overflows the bottom, its height is cut to fit. The direction
			// becomes Yes unless the host was pinned to the top.
			if (pt.Y + withBorder.Height > screen.Bottom) {
				withBorder.Height = screen.Bottom - pt.Y;
				if (ab != TriState.No)
					ab = TriState.Yes;
			}

			// Up is true exactly when ab ended as Yes.
			dropdown.Up = ab == TriState.Yes;
			dropdown.SetBounds(pt.X, pt.Y, withBorder.Width, withBorder.Height);
			dropdown.It = ctl;
			dropdown.Show(FindForm());
			ctl.PerformLayout();
		}

		#endregion

		#region Inplace-editor 

		protected virtual EditBox CreateEditor() {
			return new EditBox(this);
		}

		// gibt immer die Instanz zurück, ruft, falls nötig EnsureEditor auf.

		protected EditBox Editor {
			get {
                EnsureEditor();
                return editor;
			}
		}

		// das text-field - auf das nur sichtbar zugegrifen werden darf.

		public TextBox EditorBox {
			get { return Editor; }
		}

		// der Text im Inplace-Editor

		public string EditorText {
			get {
				if (!_editorVisible)
					return _editorText;
				return editor.Text;
			}
			set {
				_editorText = value;
				if (_editorVisible)
					editor.Text = value;
			}
		}

		/// <summary>
		/// The getter never creates the editor. The setter returns early when nothing changes, so
		/// it creates the box only when setting dirty to true.
		/// </summary>
		public bool EditorDirty {
			get {
				return editor != null && editor.dirty;
			}

			set {
				if (value == EditorDirty) return;
				Editor.dirty = value;
			}
		}

		/// <summary>
		/// Subscribing or unsubscribing creates the edit box if needed.
		/// </summary>
		public event EventHandler EditorTextChanged {
			add { Editor.TextChanged += value; }
			remove { Editor.TextChanged -= value; }
		}


		/// <summary>
		/// Reports true when no editor exists yet.
		/// </summary>
		protected bool EditorMouse {
			get { return editor == null || editor.Mouse; }
			set {
				if (editor != null)
					editor.Mouse = value;
			}
		}


		/// <summary>
		/// Creates the box hidden, carries over the cached text, marks it clean, and adds it to
		/// Controls.
		/// </summary>
		protected void EnsureEditor() {
			if (editor != null) return;

			editor = CreateEditor();
			editor.Visible = false;
			_editorVisible = false;
			editor.Text = _editorText;
			editor.dirty = false;
			this.Controls.Add(editor);
		}

		public bool EditorVisible {
			get { return _editorVisible; }
			// Hiding, or asking to show with no selected row, saves the box's text into the cache
			// and clears dirty. Showing keeps the box hidden while it is laid out and filled with
			// updating set, then makes it visible and focuses it.
			protected set {
				if (!value || selected == null) {
					if (!_editorVisible) return;
					_editorText = editor.Text;
					_editorVisible = false;
					editor.Visible = false;
                    editor.dirty = false;
                    return;
				}

				EnsureEditor();
				_editorVisible = false;
				editor.Visible = false;

                LayEditor();

				editor.updating = true;
				UpdateEditor(false);
				editor.updating = false;

				_editorVisible = true;
				editor.Visible = true;
				editor.Focus();
			}
		}



		/// <summary>
		/// In tree mode the box runs from 4 px right of the divider to the row's end. In table mode
		/// it covers the cell, inset by 2 px on each side and aligned like its column. A square the
		/// height of the row is kept free for a button, and one pixel is left for the grid line.
		/// Without a visible row rectangle, the box collapses to zero size at the divider.
		/// </summary>
		protected virtual void LayEditor() {
			if (editor == null) return;

			int left = DivPos + 4;
			int extra = style.ExtraSpacing;

			if (selected != null) {
				bool label = selected.AsLabel;
				editor.Font = label ? LabelFont : ValueFont;
				editor.BackColor = BackOf(selected);
				editor.ForeColor = ForeOf(selected);

				Rectangle rect = GetRowRect(selected);

				if (rect.Width > 0 && rect.Height > 0) {
					if (selected.Button != UITypeEditorEditStyle.None)
						rect.Width -= rect.Height;

					if (style.LineColor != Color.Transparent)
						rect.Height--;

					int top = fntDiff;

					if (label)
						top = -top;
					if (top > 0) {
						rect.Y += top;
						rect.Height -= top;
					}

					if (TableMode == false) {
						rect.Width -= rect.X + left;
						rect.X = left;

						editor.TextAlign = HorizontalAlignment.Left;
					} else {
						rect.X += 2;
						rect.Width -= 4;
						// Cells with no parent, or with an index past the last column, default to
						// left alignment.
						if (selected.Parent == null || selected.index >= Columns.Count)
							editor.TextAlign = HorizontalAlignment.Left;
						else
							editor.TextAlign = cols[selected.index].Align;
					}

					// Half of ExtraSpacing is added at the top and all of it is taken from the
					// height. Example: extra 4 and a row at Y 40, 20 high gives Y 42 and height
					// 17.
					editor.SetBounds(rect.X + 1, rect.Y + (extra >> 1), rect.Width, rect.Height - (extra) + 1);
					return;
				}
			}

			editor.SetBounds(left, 0, 0, 0);
			editor.TextAlign = HorizontalAlignment.Left;
		}

		protected bool noSelectAll {
			get { return _noSelectAll > 0; }
			set {
				if (value)
					_noSelectAll++;
				else
					_noSelectAll--;
			}
		}

		/// <summary>
		/// Copies the selected row's text into the cache and the box; with refreshValue, the row
		/// re-reads its value first. While InSetValue is open only the cache changes. The
		/// autocomplete list is rebuilt from Enumerate when the behaviour enables it, and the box
		/// is read-only if the grid or the row is.
		/// </summary>
		protected virtual void UpdateEditor(bool refreshValue) {
			// With no selection the cache and box are emptied and the box is made read-only.
			if (selected == null) {
				_editorText = "";
				if (editor == null)
					return;

				editor.Text = "";
				editor.ReadOnly = true;
				editor.dirty = false;
				return;
			}

			if (refreshValue)
				selected.RefreshValue();

			_editorText = selected.Text;
			if (editor == null || InSetValue)
				return;

			editor.AutoCompleteMode = AutoCompleteMode.None;
			editor.AutoCompleteCustomSource.Clear();

			AutoCompleteMode ac = behave.AutoComplete;
			if (ac != 0 && selected.Enumerable) {
				editor.AutoCompleteSource = AutoCompleteSource.CustomSource;
				editor.AutoCompleteCustomSource.AddRange(selected.Enumerate());
				editor.AutoCompleteMode = ac;
			}

			editor.ReadOnly = this.ReadOnly || selected.ReadOnly;
			editor.Text = _editorText;
			if (!noSelectAll)
				editor.SelectAll();
			editor.dirty = false;
			editor.Mouse = true;
		}


		public void AcceptEditor() {
			AcceptEditor(false);
		}
		// nimmt ggf. die Eingaben in Editor an

		public virtual void AcceptEditor(bool force) {
			// Dirty is cleared before the read-only checks, so text refused here is not retried by
			// a later call without force.
			if (!force && !EditorDirty) return;
			EditorDirty = false;
			if (ReadOnly || selected == null || selected.ReadOnly) return;

			// For level-1 cells in table mode, the column's own ReadOnly flag also blocks the
			// write.
			if (TableMode && (selected.Level == 1 && cols != null && selected != null && selected.index >= 0 && selected.index < cols.Count)) {
				if (cols[selected.index].ReadOnly) return;
			}

			// The text is written inside the InSetValue bracket with noSelectAll raised, so
			// reloading keeps the caret. Setter exceptions go to OnError; the box is then reloaded
			// from the row, and ValueChange is still raised.
			noSelectAll = true;
            InSetValue = true;
			try {
				selected.Text = EditorText;
			} catch (Exception ex) {
				OnError(ex);
			}
			InSetValue = false;

			LayEditor();
			UpdateEditor(true);
			noSelectAll = false;

			OnValueChange(selected);
		}

		/// <summary>
		/// By default errors from editing are swallowed.
		/// </summary>
		protected virtual void OnError(Exception ex) {
		}

		protected internal bool InSetValue {
			get {
				return flags[fSetValue];
			}
			set {
                // The flag must toggle: setting it to the value it already has calls Throw.InvOp.
                // Clearing it runs any refresh that was requested meanwhile.
                if (value == InSetValue)
                    Throw.InvOp(value ? "Already in set-value" : "Not in set-value");
                flags[fSetValue] = value;

                if (!value && flags[fRefresh]) {
                    flags[fRefresh] = false;
                    Refresh();
                }
			}
		}

		protected internal bool DoRefresh {
			get { return flags[fRefresh]; }
			set {
				// A refresh may only be requested (true) while InSetValue is open, and only
				// cancelled (false) outside it.
				if (value != InSetValue)
					Throw.InvOp(value ? "Cannot cancel the refresh in set-value" : "Can only request refresh in set-value");
				flags[fRefresh] = value;
			}
		}

		#endregion

		#region Tasten
		/// <summary>
		/// Navigation keys are posted as messages, so they are handled after the current key
		/// processing finishes. Ctrl+Space toggles expansion with or without Alt.
		/// </summary>
		protected override bool ProcessDialogKey(Keys data) {
			if ((data & ~Keys.Alt) == (Keys.Control | Keys.Space)) {
				AsyncMessage(MSG.ExpandCollapse);
				return true;
			}

			if (data == Keys.Tab) {
				AsyncMessage(MSG.SelectRightOrNext);
				return true;
			}

			if (data == (Keys.Tab | Keys.Shift)) {
				AsyncMessage(MSG.SelectLeftOrPrev);
				return true;
			}

			if (data == Keys.Down || data == Keys.Up) {
				AsyncMessage(data == Keys.Up ? MSG.SelectPrev : MSG.SelectNext);
				return true;
			}

			if (data == (Keys.Control | Keys.Down) || data == (Keys.Control | Keys.Up)) {
				AsyncMessage(data == (Keys.Control | Keys.Up) ? MSG.PrevValue : MSG.NextValue);
				return true;
			}

			// In table mode, Left and Right move between the cells of a row.
			if (TableMode) {
				switch (data) {
					case Keys.Left:
					case Keys.Control | Keys.Left:
					case Keys.Tab | Keys.Shift:
						AsyncMessage(MSG.SelectLeft);
						return true;
					case Keys.Right:
					case Keys.Control | Keys.Right:
					case Keys.Tab:
						AsyncMessage(MSG.SelectRight);
						return true;
				}
			}

			return base.ProcessDialogKey(data);
		}

		protected virtual ListBox CreateListBox() {
			ListBox listbox = new ListBox(this);
			listbox.Font = ValueFont;
			// The list box handle is created right away, before the box is first dropped.
			listbox.CreateControl();
			return listbox;
		}

		protected ListBox EnumBox {
			get {
				EnsureEnumBox();
				return listbox;
			}
		}

		protected void EnsureEnumBox() {
			if (listbox == null)
				listbox = CreateListBox();
		}

		#endregion Tasten

		#region Nachrichtenverteiler

		/// <summary>
		/// queues a message for asynchronous processing
		/// </summary>
		/// <param name="what">the message to process</param>
		public void AsyncMessage(MSG what) {
			AsyncMessage(what, 0);
		}

		protected override void WndProc(ref Message m) {
			// Async messages are handled here and never reach the base procedure. After the base
			// handles a left button press, AfterLeftMouseDown may forward it to the editor.
			if (m.Msg == ASYNCMSG) {
				OnMessage((MSG)(int)m.WParam, (int)m.LParam);
				return;
			} else {
				base.WndProc(ref m);

				if (m.Msg == WM.LBUTTONDOWN) // reflektieren, wenn der Innere der gewinnt
					AfterLeftMouseDown(ref m);
			}
		}

		public void AsyncMessage(MSG what, int arg) {
			// Repeated refresh requests are coalesced: while fGetRows is set, further RefreshRows
			// calls post nothing.
			if (what == MSG.RefreshRows) {
				if (flags[fGetRows])
					return;
				flags[fGetRows] = true;
			}
			WinApi.PostMessage(this, ASYNCMSG, (int)what, arg);
		}

		protected virtual void OnMessage(MSG what, int arg) {
			// Every message, RefreshRows included, is ignored while nothing is selected.
			if (Selected == null) return;

			switch (what) {
				// Only when there was pending input is the text accepted and then fully selected
				// again.
				case MSG.AcceptAndSelect:
					if (EditorDirty) {
						AcceptEditor(false);
						editor.SelectAll();
					}
					break;
				case MSG.AcceptEdit:
					AcceptEditor(false);
					break;
				case MSG.CancelEdit:
					Drop(null);
					UpdateEditor(false);
					break;
				case MSG.Popup:
					Popup(selected);
					break;
				case MSG.AcceptPopup:
					Drop(null);
					AcceptEditor(false);
					break;
				case MSG.NextValue:
					if (selected.Enumerable)
						selected.NextValue(false);
					break;
				case MSG.PrevValue:
					if (selected.Enumerable)
						selected.NextValue(true);
					break;
				case MSG.ExpandCollapse:
					if (!selected.Expandable)
						break;

					AcceptEditor(false);
					if (selected != root)
						selected.Expanded = !selected.Expanded;
					else {
						// With the root selected, every row enumerated from it is collapsed.
						foreach (Grid.Row row in root)
							row.Expanded = false;
					}

					EnsureRows();

					break;
				case MSG.DefaultAction:
					// arg holds the mouse button in the high bits and the click count in the low
					// 16, as packed by ClickAction. Example: a left double click gives
					// MouseButtons.Left|2, which splits into Left and 2.
					MouseButtons btn = (MouseButtons)(arg & ~0xffff);
					int clicks = arg & 0xffff;

					// The row's own DefaultAction goes first; the Action event fires only if that
					// returns false.
					if (selected.DefaultAction(btn, clicks))
						break;

					if (Action != null)
						InvokeUtils.TestedInvoke(Action, new object[] { this, new ActionArgs(selected, btn, clicks) });
					break;
				case MSG.SelectNext:
					AcceptEditor(false);
					int i = selected.index + 1;
					// For a cell, whose parent row is not the root, the move keeps the same column
					// in the next parent row.
					if (TableMode && selected.Parent != null && selected.Parent != root) {
						i = selected.Parent.index + 1;
						if (i < Rows.Count)
							Selected = rows[i][selected.index];
						break;
					}
					if (i < Rows.Count)
						Selected = rows[i];
					break;
				case MSG.SelectPrev:
					AcceptEditor(false);
					int j = selected.index - 1;
					if (TableMode && selected.Parent != null && selected.Parent != root) {
						j = selected.Parent.index - 1;
						if (j > 0)
							Selected = rows[j][selected.index];
						break;
					}
					if (j >= 0)
						Selected = rows[j];
					break;
				case MSG.SelectRight:
					AcceptEditor(false);
					if (TableMode && selected.Parent != null && selected.Parent != root) {
						int k = selected.index + 1;
						if (k < selected.Parent.Count)
							Selected = selected.Parent[k];
					}
					break;
				case MSG.SelectLeft:
					AcceptEditor(false);
					if (TableMode && selected.Parent != null && selected.Parent != root) {
						int k = selected.index - 1;
						if (k >= 0)
							Selected = selected.Parent[k];
					}
					break;
				case MSG.SelectRightOrNext:
					// In tree mode this acts as SelectNext. In table mode, moving right past the
					// last cell wraps to the first cell of the next row.
					if (!TableMode) goto case MSG.SelectNext;
					AcceptEditor(false);
					if (selected.Parent != null && selected.Parent != root) {
						int k = selected.index + 1;
						if (k < selected.Parent.Count)
							Selected = selected.Parent[k];
						else {
							k = selected.Parent.index + 1;
							if (k < Rows.Count)
								Selected = rows[k][0];
						}
					}
					break;
				case MSG.SelectLeftOrPrev:
					// Moving left past the first cell wraps to the last cell of the previous row.
					if (!TableMode) goto case MSG.SelectPrev;
					AcceptEditor(false);
					if (selected.Parent != null && selected.Parent != root) {
						int k = selected.index - 1;
						if (k >= 0)
							Selected = selected.Parent[k];
						else {
							k = selected.Parent.index - 1;
							if (k > 0)
								Selected = rows[k][rows[k].Count - 1];
						}
					}
					break;
				case MSG.RefreshRows:
					// siehe AsyncMessage
					break;
			}
		}
		#endregion MsgDispatcher
		#region Events

		public event EventHandler<RowArgs> Selection, ValueChange;
		public event EventHandler<ActionArgs> Action;

		protected internal virtual void OnSelect() {
			// Handlers are called through InvokeUtils.TestedInvoke with the selected row.
			if (Selection != null)
				InvokeUtils.TestedInvoke(Selection, new object[] { this, new RowArgs(selected) });
		}

		protected internal virtual void OnValueChange(Row row) {
			// Stays silent while InSetValue is open; AcceptEditor raises it after closing the
			// bracket.
			if (InSetValue)
				return;
			if (ValueChange != null)
				InvokeUtils.TestedInvoke(ValueChange, new object[] { this, new RowArgs(row) });
		}

		#endregion Events
		#region Hit- Testing

        /// <summary>
        /// liefert die Zeile unter den Koordinaten
        /// </summary>
        protected Row HitTest(int y) {
			// Subtracts one pixel for each visible border line, then divides by the row height.
			// Example: both borders and RowHeight 18 map y=40 to 38/18 = row 2.
			if ((byte)style.OuterBorder != 0 && style.OuterColor != Color.Transparent) {
				y--;
			}

			if ((byte)style.InnerBorder != 0 && style.InnerColor != Color.Transparent) {
				y--;
			}

			y /= RowHeight;

			if (y >= 0 && y < Rows.Count)
				return rows[y];

			return null;
		}


		/// <summary>
		/// Liefert Aufschluß über die Verhältnisse am Gitter-Punkt
		/// </summary>
		/// <param name="x,y">Koordinaten des Punktes</param>
		/// <returns>
		/// die zweite Koordinate ist die Zeile, die im Punkt liegt.
		/// Die erste ist eine Einordnung, eins aus HitXXX
		/// </returns>
		public Point HitTest(int x, int y) {
			// Points outside InnerRect or below the last row give INVALID_POINT, and Y is a
			// scroll-adjusted index into rows. In tree mode a 4 px band around DivPos is the
			// divider. To its right is the value zone, except that the last RowHeight pixels are
			// the button zone when the row has a button. To its left, each level indents by
			// Indentation. Example: Indentation 16 at level 2 gives space below x 32, expand for
			// 32..47, and label from 48.
			Rectangle rect = InnerRect;

			if (!rect.Contains(x, y))
				return INVALID_POINT;

			y = ((y - rect.Y) / RowHeight) + ScrollValue;
			if (y >= Rows.Count)
				return INVALID_POINT;

			int wdt, k;

			if (!TableMode) {
				int div = DivPos - 2;

				if (x >= div && x < div + 4)
					return new Point(HitDivider, y);

				Row row = rows[y];

				if (x >= div)
					return new Point(x < rect.X + rect.Width - RowHeight || row.Button == UITypeEditorEditStyle.None ? (row.LabelOnly ? HitLabel : HitValue) : HitButton, y);

				int lvl = row.Level;
				int ind = rect.X + (lvl) * style.Indentation;

				if (x < ind)
					return new Point(HitSpace, y);

				return new Point(x < ind + style.Indentation ? HitExpand : HitLabel, y);
			} else {
				if (cols == null)
					return new Point(HitSpace, y);

				// In table mode X is the first column whose running width passes x; points past
				// all columns map to the last column.
				wdt = rect.X; k = 0;
				foreach (ColumnHeader hdr in cols) {
					if (x < (wdt += hdr.Width))
						return new Point(k, y);
					k++;
				}

				return new Point(cols.Count - 1, y);
			}
		}

		public Point HitTest(Point pt) {
			return HitTest(pt.X, pt.Y);
		}

		public Point HitTest(MouseEventArgs e) {
			return HitTest(e.X, e.Y);
		}
		#endregion Hit- Testing

		#region Maussteuerung

		/// <summary>
		/// Selects the clicked row, keeping the caret when the click was on the value. Click modes
		/// are bit masks: bit 1 allows single clicks and bit 2 double clicks. Hybrid is handled
		/// separately, as described at lastHybridExpandHit.
		/// </summary>
		protected virtual void ClickAction(Point hit, MouseEventArgs e) {
			if (hit.Y == Grid.HitNone)
				return;

			if (TableMode) {
				TableClick(hit, e);
				return;
			}

			noSelectAll = hit.X == HitValue;
			Selected = rows[hit.Y];
			noSelectAll = false;

			if (e.Button == MouseButtons.Left) {
				// dn is true for an even click count, that is, the second click of a double click.
				bool dn = ((e.Clicks & 0x1) == 0);

				if (hit.X <= HitLabel || hit.X == HitValue && !EditorVisible && selected.Expandable && selected.Button == UITypeEditorEditStyle.None) {
					ClickMode expands = behave.ClickExpands;

					if (hit.X == HitExpand || expands != 0) {
						if (selected.Expandable) {
							if (hit.X != HitExpand) {
								if (expands == ClickMode.Hybrid) {
									bool lastWasClicked = lastHybridExpandHit == hit;
									lastHybridExpandHit = new Point(Grid.HitNone, Grid.HitNone);

									if (dn != selected.Expanded)
										return;
									else if (!dn)
										lastHybridExpandHit = hit;
									else if (lastWasClicked)
										return;
								} else if (((int)expands & (dn ? 2 : 1)) == 0)
									return;
							}

							AsyncMessage(MSG.ExpandCollapse);
							return;
						}
					}
				}

                if (hit.X >= HitValue) {
                    // In the button zone any click pops up, as long as EditorMouse is set. In the
                    // value zone ClickDropDown decides; in Hybrid mode a single click pops up only
                    // for Exclusive rows.
                    ClickMode dropDown = hit.X == HitButton ? (EditorMouse ? ClickMode.Any : ClickMode.None) : behave.ClickDropDown;
                    if (dropDown != ClickMode.None && selected.Button != UITypeEditorEditStyle.None) {
                        if (dropDown == ClickMode.Hybrid) {
                            if (!dn && !Selected.Exclusive)
                                return;
                        } else if (((int)dropDown & (dn ? 2 : 1)) == 0)
                            return;

                        AsyncMessage(MSG.Popup);
                        return;
                    }
				}
			}
            // Label clicks that did not expand are posted as DefaultAction. A right click can open
            // the context menu instead.
            if (hit.X == HitLabel) {
                if (e.Button == MouseButtons.Right && AutoContextMenu) {
                    if (ShowContextMenu(hit, e))
                        return;
                }
                AsyncMessage(MSG.DefaultAction, (int)e.Button | e.Clicks);
            }
		}

		/// <summary>
		/// When ClickPropagate is on and the editor has focus, a left press on the value zone, or
		/// anywhere in table mode, is sent again to the edit box. lParam holds signed 16-bit x and
		/// y, which are moved into the box's coordinates.
		/// </summary>
		protected void AfterLeftMouseDown(ref Message m) {
			if (!behave.ClickPropagate)
				return;
			
			if (!EditorVisible || !editor.Focused)
				return;

			int x = (short)(m.LParam.ToInt32() & 0xffff), y = (short)(m.LParam.ToInt32() >> 16 & 0xffff);
			Point hit = HitTest(x, y);

			if (!TableMode && hit.X != Grid.HitValue)
				return;
			
			x -= editor.Left;
			y -= editor.Top;

			WinApi.SendMessage(editor, WM.LBUTTONDOWN, m.WParam, (IntPtr)(unchecked((ushort)x) | ((ushort)(y) << 16)));
		}

        /// <summary>
        /// The row or cell under the pointer is selected on press, so a following click finds it
        /// selected. A left press on a label starts a drag when CanDrag allows it, and a press
        /// outside the rows only moves focus.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            Point hit = HitTest(e);
            if (hit.X >= 0) {
				Row row = (TableMode && hit.Y > 0) ? rows[hit.Y][hit.X] : rows[hit.Y];

                if (row != selected) {
                    noSelectAll = TableMode || hit.X == HitValue;
                    Select(row);
                    noSelectAll = false;
                }
                if (!TableMode && hit.X == HitLabel && e.Button == MouseButtons.Left && CanDrag()) {
                    flags[fDragging] = true;
                    dragHit = INVALID_POINT;
                }
            } else if (EditorVisible)
                editor.Focus();
            else
                Focus();
			base.OnMouseDown(e);
        }

        protected override void OnMouseClick(MouseEventArgs e) {
            Point hit = HitTest(e);
            // A click reaches ClickAction when its Y equals INVALID_POINT's Y, or when a zone or
            // column at 0 or above is hit and, in tree mode, it lies on the selected row and is
            // not the divider.
            if (hit.Y == INVALID_POINT.Y || (selected != null && hit.X >= 0 && (TableMode || hit.Y == selected.index && hit.X != HitDivider)))
                ClickAction(hit, e);

            base.OnMouseClick(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e) {
            Point hit = HitTest(e);
            if (hit.Y == INVALID_POINT.Y || (selected != null && hit.X >= 0 && (TableMode || hit.Y == selected.index && hit.X != HitDivider)))
                ClickAction(hit, e);

            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Dragging is off unless a subclass overrides this.
        /// </summary>
        protected virtual bool CanDrag() {
            return false;
        }

        protected virtual void DragTo(Grid.Row to) {
            /* sollte ein Grid sich selber ziehen können, wird das hier promeniert */
        }

        /// <summary>
        /// Releasing the button scrolls the selection into view and ends any drag.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e) {
            if (selected != null)
                EnsureVisible(selected);

            flags[fDragging] = false;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            if (flags[fDragging]) {
                if (selected == null || TableMode) {
                    // bucht unter Windows CE normalerweise mit, hat die Maus aber gerade nicht
                    flags[fDragging] = true;
                } else {
                    Point hit = HitTest(e);

                    // DragTo is called once for each new row the pointer enters, never for the
                    // selected row itself.
                    if (hit != dragHit) {
                        dragHit = hit;
                        if (hit.X >= 0 && hit.Y != selected.index)
                            DragTo(rows[hit.Y]);
                    }
                }
            }

            base.OnMouseMove(e);
        }
        #endregion Maussteuerung
    }

}
