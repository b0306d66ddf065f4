/*
 * Maintains the grid's flattened list of displayed rows and everything that depends on it:
 * scrolling, selection, banding colours and the editor services. Setting It, or marking the rows
 * invalid, leads to EnsureRows. EnsureRows walks the Row tree depth-first into the rows list and
 * assigns each row its index and odd/even flag. It then sizes the lazily created scroll bar and
 * restores the selection. Select, EnsureVisible, the colour helpers and GetTableRowRect all rely
 * on those indexes. They share the flags bit set, rows, root, selected and vscroll, so rows must
 * be rebuilt before any index-based lookup.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Collections.Generic;
using System.Drawing.Design;

namespace Solvario {
  public partial class Grid : Control, ILangAware, IServiceProvider, IWindowsFormsEditorService {
    /// <summary>
    /// Keys into the flags bit set. fInvalid marks the rows list as stale. fOdd is used both as the
    /// running banding state on the grid and as each Row's stored odd/even mark.
    /// </summary>
    private const uint fInvalid = 1u, fOdd = 4u;

    #region overrides

    #region Created to enforce only-wheel scroll request
    /// <summary>
    /// Scrolls only when the bar is shown, Shift and Alt are up, no mouse button is held and no
    /// earlier handler has consumed the event; it then marks the event handled.
    /// </summary>
    protected override void OnMouseWheel(MouseEventArgs e) {
      if(this.ScrollBarVisible && (ModifierKeys & (Keys.Shift | Keys.Alt)) == Keys.None && MouseButtons == MouseButtons.None) {
        HandledMouseEventArgs he = e as HandledMouseEventArgs;
        if(he == null || !he.Handled) {
          if(he != null) he.Handled = true;
          int sl = SystemInformation.MouseWheelScrollLines;
          if(sl <= 0) sl = 3;
          // Wheel delta is scaled by the system lines-per-notch: Delta 120 with 3 lines gives sc
          // 3, moving the value up 3 lines; Delta -240 gives -6, moving it down 6.
          int sc = e.Delta * sl / 120;
          // High-resolution wheels send small deltas such as 30, which give 30*3/120 = 0; without
          // this step they would never scroll, so they move a full sl lines in the delta's
          // direction.
          if(sc == 0) sc = Math.Sign(e.Delta) * sl;
          // Clamps to the last value the user can reach, Maximum - LargeChange + 1, so the final
          // page stays full: Maximum 20 with LargeChange 8 caps the value at 13.
          this.vscroll.Value = Math.Max(0,Math.Min(this.vscroll.Value - sc,this.vscroll.Maximum - this.vscroll.LargeChange + 1));
        }
      }
      // Always forwarded, so MouseWheel subscribers still see the event even when the grid
      // scrolled.
      base.OnMouseWheel(e);
    }
    #endregion

    #endregion

    #region settings

    /// <summary>Create a new IDictionary<Type,Type> for default converters, it contains mappings for TypeConverter, ComponentConverter and EnumConverter to FireConverter counterparts.Override these to make the further changes</summary>
    public static Dictionary<Type,Type> CreateDefaultConverterOverrides() {
      // Builds a new dictionary on every call, so a caller can change its copy before handing it
      // on; keys are the stock converter types and values their replacements.
      Dictionary<Type,Type> md = new Dictionary<Type, Type>();
      md[typeof(ComponentConverter)] = typeof(FireConverter);
      md[typeof(TypeConverter)] = typeof(FireConverter);
      md[typeof(EnumConverter)] = typeof(FireEnum);
      md[typeof(FontConverter)] = typeof(FireFontConverter);
      md[typeof(BooleanConverter)] = typeof(BoolYesNoConverter);
      md[typeof(SingleConverter)] = typeof(FltConverter);
      md[typeof(DoubleConverter)] = typeof(DblConverter);

      return md;
    }

    /// <summary>Create a new IDictionary<Type,UITypeEditor> for default editors. This is currently empty, only place-holder for future.</summary>
    public static Dictionary<Type,UITypeEditor> CreateDefaultEditorOverrides() {
      return new Dictionary<Type, UITypeEditor>();
    }

    /// <summary>Create a new <see cref="Grid.AttributeOverrideDictionary<GridAttribute>">AttributeOverrideDictionary</see> and initialize it to put some new GridAttributes with Odd set to false for some <see cref="System.Drawing.Font">Font</see> and <see cref="System.Drawing.Size">Size</see> members.</summary>
    public static AttributeOverrideDictionary<GridAttribute> CreateDefaultGridAttributeOverrides() {
      AttributeOverrideDictionary<GridAttribute> d = new AttributeOverrideDictionary<GridAttribute>();
      // One shared GridAttribute instance serves as the value for all six entries below.
      GridAttribute nbo = new GridAttribute() { Odd = false };
      // Entries are keyed by declaring type and member name.
      d[typeof(Font),"Name"] = nbo; d[typeof(Font),"Unit"] = nbo; d[typeof(Font),"Italic"] = nbo;
      d[typeof(Font),"Underline"] = nbo; d[typeof(Font),"Strikeout"] = nbo;
      d[typeof(Size),"Height"] = nbo;
      return d;
    }
    #endregion settings

    #region view
    /* view */

    /// <summary>Protected ScrollBar that lazy creates and returns a and monitors changes</summary>
    protected ScrollBar ScrollBar { get { return this.EnsureScrollBar(); } }
    /// <summary>Returns width of created ScrollBar even if it's not visible, 0 otherwise</summary>
    protected int ScrollBarWidth { get { return this.flags[fScrollBar] ? this.vscroll.Width : 0; } }
    /// <summary>True if created ScrollBar is visible</summary>
    protected bool ScrollBarVisible { get { return this.flags[fScrollBar]; } }

    /// <summary>Creates the scrollbar if not created</summary>
    protected ScrollBar EnsureScrollBar() {
      // Created only once thanks to the null check, so the ValueChanged handler is never attached
      // twice. It starts hidden; UpdateScrollBar decides when it is shown.
      if(this.vscroll == null) {
        this.vscroll = this.CreateScrollBar();
        this.vscroll.Visible = false;
        this.Controls.Add(this.vscroll);
        this.LayScrollBar();
        this.vscroll.ValueChanged += new EventHandler(this.OnScroll);
      }
      return this.vscroll;
    }

    /// <summary>Creates an <see cref="System.Windows.Forms.VSCrollBar">VScrollBar</see> and returns it</summary>
    protected virtual ScrollBar CreateScrollBar() {
      return new VScrollBar();
    }

    /// <summary>Invalidates itself, fixes editor possition and selected not-visible flag</summary>
    protected virtual void OnScroll(object sender,EventArgs e) {
      // Scrolling moves every row, so the whole control is repainted and the editor is
      // repositioned. The selection is flagged as off-screen when its rectangle collapses to zero
      // height.
      this.Invalidate();
      this.LayEditor();
      this.flags[fSelNotVis] = this.GetRowRect(this.selected).Height == 0;
    }

    /// <summary>Lays out the ScrollBar</summary>
    protected virtual void LayScrollBar() {
      if(this.vscroll == null) return;
      int inner = this.InnerSpace;
      int w = this.vscroll.Width;
      // Docked to the right edge inside the InnerSpace margin, spanning the full height less the
      // margin at top and bottom.
      this.vscroll.SetBounds(this.Width - w - inner , inner, w, this.Height - inner - inner);
    }

    /// <summary>Gets or sets the Value of the the ScrollBar, 0 if none</summary>
    public int ScrollValue {
      get { return this.vscroll != null ? this.vscroll.Value : 0; }
      set {
        // Ignored while the bar is hidden; otherwise the value is clamped to the range 0 to
        // Maximum before it is assigned.
        if(!this.ScrollBarVisible) return;
        if(value < 0) value = 0;
        int mx = this.vscroll.Maximum;
        if(value > mx) value = mx;
        this.vscroll.Value = value;
      }
    }

    /// <summary>Ensures that item is visible, scrolling the view if needed.</summary>
    public virtual void EnsureVisible(Row item) {
      this.EnsureRows();
      if(item == this.selected) this.flags[fSelNotVis] = false;
      if(!this.ScrollBarVisible || item == null) return;
      // i is the item's position in scroll units, which is its index in the rows list outside
      // table mode.
      int i = item.index;
      // In table mode a data row (level 0) maps to its own index minus one, a cell (level 1) to
      // its parent row's index minus one, and anything else to the top. The minus one offsets the
      // fixed header row.
      if(this.TableMode) i = item.Level == 0 ? item.index - 1 : item.Level == 1 ? item.Parent.index - 1 : 0;
      // A negative position is the root row, which never scrolls, so nothing is done.
      if(i < 0) return;
      int v = this.vscroll.Value;
      int l = this.vscroll.LargeChange;
      if(i < v) { this.vscroll.Value = i; return; }
      if(i >= v + l) this.vscroll.Value = i - l + 1;
    }

    /// <summary>Updates the scrollbar position</summary>
    protected virtual void UpdateScrollBar() {
      // Counts the whole rows that fit: Height 200, InnerSpace 2 and RowHeight 16 give 196/16 =
      // 12. With LinesCount 30, max is 29; in table mode the fixed first row takes one place,
      // giving 11 and 28.
      int items = (this.Height - 2 * this.InnerSpace) / this.RowHeight;
      int max = this.LinesCount - 1;
      if(this.TableMode) { items--; max--; }

      // The bar is needed only when the lines outnumber the visible slots and at least one slot
      // fits.
      if(max >= items && items > 0) {
        this.EnsureScrollBar();
        this.vscroll.Maximum = max;
        this.vscroll.LargeChange = items;
        if(!this.flags[fScrollBar]) {
          this.flags[fScrollBar] = true;
          // Showing the bar narrows the inner area, so the cached inner rectangle is reset and the
          // editor and bar are laid out again.
          this.inner.X = int.MinValue; // reset inner rect pre-computed data
          this.vscroll.Visible = true;
          this.Invalidate();
          this.LayEditor();
          this.LayScrollBar();
        }
      }
      else if(this.vscroll != null) {
        if(this.flags[fScrollBar]) {
          this.flags[fScrollBar] = false;
          // Hiding the bar widens the inner area again, so the same cache reset and relayout
          // apply.
          this.inner.X = int.MinValue; // reset inner rect pre-computed data
          this.vscroll.Visible = false;
          this.Invalidate();
          this.LayEditor();
          this.LayScrollBar();
        }
        // Shrinking Maximum to 0 also pulls the scroll bar's Value back to 0, so a later
        // ScrollValue read reports the top.
        this.vscroll.Maximum = 0;
      }
    }
    #endregion

    #region data methods

    [TypeConverter(typeof(ReferenceConverter))]
    public object It {
      get { return this.it; } set {
        // Assigning the same reference again skips the costly rebuild.
        if(this.it == value) return; this.SetIt(value);
      }
    }

    /// <summary>
    /// Order matters: the pending edit is committed and the editor hidden before the old tree is
    /// detached. Then the rows are rebuilt from the new object and the first row is selected, or
    /// nothing when the list is empty.
    /// </summary>
    protected virtual void SetIt(object it) {
      this.AcceptEditor(false);
      this.EditorVisible = false;
      if(this.root != null) this.root.Detach();
      this.it = it; this.root = null;
      this.flags[fInvalid] = true;
      this.EnsureRows();
      this.Select(this.rows.Count > 0 ? this.rows[0] : null);
    }

    protected virtual void CreateRoot() {
      // A Row passed in becomes the root directly, any other object is wrapped in a
      // Reflected.Root, and null yields an empty Row.
      this.root = this.it != null ? ((this.it is Row) ? (Row)this.it : new Reflected.Root(this.it, this)) : new Row(this);
    }

    /// <summary>
    /// Created lazily, so reading Root never returns null.
    /// </summary>
    public Row Root { get { if(this.root == null) this.CreateRoot(); return this.root; } }

    public FireList<Row> Rows { get { this.EnsureRows(); return this.rows; } }
    /// <summary>Gets or sets a value indicating that the rows are OK - when setted 'false' queue message for refresh of rows.</summary>
    [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool RowsValid { get { return !this.flags[fInvalid]; } set { if(!value) this.AsyncMessage(MSG.RefreshRows); } }

    protected int GetRowIndex(Row row) {
      return row.index;
    }

    protected void DetachRow(Row row) {
      row.Detach();
    }

    protected virtual void OnItemExpand(Row row) {
      this.AsyncMessage(MSG.RefreshRows);
    }

    /// <summary>
    /// When the rows are already invalid, nothing is done here because the next EnsureRows call
    /// rebuilds them anyway.
    /// </summary>
    public void RefreshRows() {
      if(!this.RowsValid) return;
      this.flags[fInvalid] = true;
      this.EnsureRows();
    }

    protected void EnsureRows() {
      if(this.flags[fInvalid]) {
        // fRepaint guards nested rebuilds: the previous state is kept in noinv, and only the
        // outermost call clears it and repaints.
        bool noinv = this.flags[fRepaint]; this.flags[fRepaint] = true;
        this.rows.Clear();
        // Resets the banding state from the style before the walk: fOdd starts as the inverse of
        // FirstAsEven.
        this.flags[fForceOdd] = this.style.ForceOddEven; this.flags[fNoBackOdd] = this.style.PreserveOddEven; this.flags[fOdd] = !(this.flags[fFstEven] = this.style.FirstAsEven);
        if(this.root == null) this.CreateRoot();
        // The root occupies index 0 of the list when a header is shown or in table mode; otherwise
        // it gets index -1 and is not listed.
        if(this.ShowHeader || this.TableMode) {
          this.root.index = 0; this.rows.Add(this.root);
        }
        else this.root.index = -1;
        this._add(this.root);
        this.flags[fInvalid] = false;
        this.UpdateScrollBar();
        // Passing true returns at once, because _add has already set every row's banding.
        this.Colorize(true);

        // When the selected row no longer belongs to this grid, a replacement is picked at the
        // same index, clamped to the last row.
        if(this.selected != null && this.selected.Grid != this) {
          if(!this.TableMode) {
            int ind = this.selected.index;
            int cnt = this.rows.Count;
            if(ind >= cnt) ind = cnt - 1;
            if(ind >= 0) this.Select(this.rows[ind]);
          }
          else {
            Row r = this.selected, p = this.selected.Parent;
            // A parent that is the grid's own root counts as no parent, so r is then a whole data
            // row and not a cell.
            if(p != null && p.Parent == null && p.Grid != null) p = null;
            if(this.flags[fFullRows] && p != null) { r = p; p = null; }
            if(p == null) {
              int ind = r.index; int cnt = this.rows.Count; if(ind >= cnt) ind = cnt - 1;
              this.Select(ind >= 0 ? this.rows[ind] : null);
            }
            else {
              int ind = p.index; int cnt = this.rows.Count; if(ind >= cnt) ind = cnt - 1;
              // Picks the cell at the old column index inside the row at the old parent's index,
              // or the row itself when that column no longer exists.
              if(ind >= 0) { p = this.rows[ind]; this.Select(r.index >= 0 && r.index < p.Count ? p[r.index] : p); }
            }
          }
        }
        // noSelectAll is raised only around this UpdateEditor call and lowered straight after.
        this.noSelectAll = true; this.UpdateEditor(false); this.noSelectAll = false;
        if(noinv) return;
        this.flags[fRepaint] = false;
        this.Invalidate();
      }
    }

    /// <summary>
    /// Recursive depth-first walk that appends each visible child right after its parent, so a
    /// row's index equals its position in rows.
    /// </summary>
    private void _add(Row item) {
      if(!item.Expanded) {
        // A collapsed item adds nothing, but in table mode its children are numbered 0 to Count-1,
        // which later serve as column indexes.
        if(this.TableMode) for(int i = 0,e=item.Count; i<e; i++) item[i].index = i;
        return;
      }
      bool first = true;
      this.flags[fOddBack] = false;
      bool oddb = this.flags[fOdd];
      if(this.flags[fFstEven]) this.flags[fOdd] = false;

      foreach(Row i in item) {
        // In basic mode Advanced rows are skipped; otherwise BasicOnly rows are skipped.
        if(!(this.BasicMode ? i.Advanced : i.BasicOnly)) {
          // Empty rows never flip the band. Other rows flip it after a sibling's expanded subtree
          // (fOddBack), or when they ask for banding or ForceOdd is on, except for the first child
          // when FirstAsEven is set. With ForceOdd on and FirstAsEven off, fOdd starts true and
          // three siblings come out false, true, false.
          if(!i.Empty) 
            if(this.flags[fOddBack] || ((!first || !this.flags[fFstEven]) && (i.OddEven || this.flags[fForceOdd]))) this.flags[fOdd] = !this.flags[fOdd];
          this.flags[fOddBack] = false; first = false;
          i.flags[fOdd] = this.flags[fOdd];
          i.index = this.rows.Count;
          this.rows.Add(i);
          this._add(i);
        }
      }
      // Outside table mode, every expanded non-root item is followed by its EmptyRow.
      if(!this.TableMode && item != this.root && this.style.AddEmpty) {
        Row r = item.EmptyRow;
        r.index = this.rows.Count;
        this.rows.Add(r);
      }

      // With PreserveOddEven, the parity from before the subtree is restored; otherwise fOddBack
      // forces the next sibling to flip.
      if(this.flags[fNoBackOdd]) this.flags[fOdd] = oddb;
      else this.flags[fOddBack] = true;
    }

    /// <summary>Refreshes ofColours and things depending on StyleDef, clears fOddBack</summary>
    protected virtual void Colorize(bool fresh = false) {
      // Recomputes banding over the whole tree without rebuilding the list, using the same rule as
      // _add.
      if(fresh) return;
      this.flags[fForceOdd] = this.style.ForceOddEven; this.flags[fNoBackOdd] = this.style.PreserveOddEven; this.flags[fOdd] = !(this.flags[fFstEven] = this.style.FirstAsEven);
      this._odd(this.root);
    }

    /// <summary>Forces one item to have odd/even value</summary>
    protected void SetOdd(Row item,bool value) {
      item.flags[fOdd] = value;
    }

    /// <summary>
    /// Unlike _add, this walk does no BasicMode filtering, assigns no indexes and adds no empty
    /// rows.
    /// </summary>
    private void _odd(Row item) {
      if(!item.Expanded) return;
      bool first = true;
      this.flags[fOddBack] = false;
      bool oddb = this.flags[fOdd];
      if(this.flags[fFstEven]) this.flags[fOdd] = false;

      foreach(Row i in item) {
        if(!i.Empty) 
          if(this.flags[fOddBack] || ((!first || !this.flags[fFstEven]) && (i.OddEven || this.flags[fForceOdd]))) this.flags[fOdd] = !this.flags[fOdd];
        this.flags[fOddBack] = false; first = false;
        i.flags[fOdd] = this.flags[fOdd];
        // In table mode only the root's children are descended into, so cells get no banding of
        // their own.
        if(!this.TableMode || item == this.root) this._odd(i);
      }

      if(this.flags[fNoBackOdd]) this.flags[fOdd] = oddb;
      else this.flags[fOddBack] = true;
    }

    [Browsable(false)]
    public Row Selected {
      get { this.EnsureRows(); return this.selected; } set {
        if(value != this.selected) this.Select(value);
        if(value != null) this.EnsureVisible(value);
      }
    }

    protected virtual void Select(Row row) {
      // Rejects rows from another grid. It then closes any drop-down and commits the edit; if the
      // editor has focus, focus returns to the grid with _hidingEditor raised around the move. The
      // editor is then hidden.
      if(row != null && row.Grid != this) Throw.Arg("row"); this.Drop(null); this.AcceptEditor(false); if(this.EditorVisible && this.Editor.Focused) { this._hidingEditor = true; this.Focus(); this._hidingEditor = false; } this.EditorVisible = false;

      if(!this.TableMode) {
        // When a navigation line is drawn, the whole control is repainted instead of single row
        // rectangles.
        bool linesel = !this.TableMode && this.style.NavLineColor != Color.Transparent && this.style.NavLineWidth > 0;
        // Parent highlighting is active when any of the four parent-selection colours is set.
        bool parentSel = this.style.SelPBack != Color.Transparent || this.style.SelPFore != Color.Transparent || this.style.SelPValBack != Color.Transparent || this.style.SelPValFore != Color.Transparent;
        if(!linesel && this.selected != null) {
          this.Invalidate(this.GetRowRect(this.selected),false);
          if(parentSel && this.selected.Parent != null) this.Invalidate(this.GetRowRect(this.selected.Parent), false);
        }
        if(row == null) this.selected = null;
        else {
          // Taken from Rows, which rebuilds the list first, so the index lookup sees current data.
          this.selected = this.Rows[row.index];
          // Every collapsed ancestor is expanded so the new selection can be shown.
          for(Row p = row.Parent;p != null ;p = p.Parent) if(!p.Expanded) p.Expanded = true;
          if(!linesel) {
            this.Invalidate(this.GetRowRect(row),false);
            if(parentSel && row.Parent != null) this.Invalidate(this.GetRowRect(row.Parent), false);
          }
        }
        if(linesel) this.Invalidate();

        // No editor is shown for nothing selected, label-only rows, exclusive enumerables when
        // combo boxes are used, or read-only rows when LessEditors is on.
        if(row == null || row.LabelOnly || (this.behave.ComboBoxes && row.Enumerable && row.Exclusive) || (this.behave.LessEditors && row.ReadOnly)) {
          this.EditorVisible = false;
          this.Focus();
        }
        else this.EditorVisible = true;
      }
      else { // table mode
        if(this.selected != null) this.Invalidate(this.GetRowRect(this.selected), false);
        this.selected = row;
        Row r = null; // if set - row should be the row AND its parent - column has been selected.
        if(row != null) {
          r = row.Parent;
          // A parent with no parent of its own is the root, so row is then a data row and not a
          // cell.
          if(r != null && r.Parent == null) r = null;
          // In full-row mode a selected cell is widened to its whole row.
          if(this.flags[fFullRows] && r != null) { this.selected = row = r; r = null; }
          this.Invalidate(this.GetRowRect(row), false);
        }
        // GetRowRect reads fFullRow to choose between a row rectangle and a cell rectangle.
        this.flags[fFullRow] = r == null; // pass info to the GetRowRect !
        // The cell is resolved from the freshly built list through the parent row's index and the
        // cell's column index.
        if(r != null) this.selected = this.rows[r.index][row.index];
        else if(row != null) this.selected = this.rows[row.index];

        // Whole rows never get an editor; a cell gets one only when its column and the cell are
        // both editable.
        if(r == null || this.cols[row.index].ReadOnlyOrLabel || row.ReadOnly) {
          this.EditorVisible = false;
          this.Focus();
        }
        else this.EditorVisible = true;
      }
      this.OnSelect(); 
      // Update paints the invalidated rectangles at once, before the method returns.
      this.Update();
    }

    #region outside-of-app changes
    protected virtual void OnLangChanged(object sender,EventArgs e) {
      // Skipped when a rebuild is pending or there is no tree, because the rebuild produces fresh
      // texts anyway.
      if(this.flags[fInvalid] || this.root == null) return;
      this._refresh(this.root);
      this.Invalidate();
    }

    private void _refresh(Row item) {
      item.RefreshValue(); item.RefreshText();
      // Only children that already exist are visited, so a language change never forces child
      // creation.
      if(item.Expandable && item.ItemsCreated) foreach(Row r in item) this._refresh(r);
    }
    #region ILangAware
    void ILangAware.OnLangChanged(object sender,EventArgs e) { this.OnLangChanged(sender,e); }

    bool ILangAware.LangRecursiveNotify { get { return false; } }
    #endregion
    #endregion
    #endregion

    #region services
    protected override object GetService(Type service) {
      // Supplies the grid itself as the editor service, so UITypeEditors use its drop-down and
      // dialog handling.
      if(service == typeof(IWindowsFormsEditorService)) return this;
      return base.GetService(service);
    }

    #region service: IServiceProvider
    /// <summary>
    /// The explicit interface member forwards to the protected override, so both routes give the
    /// same answers.
    /// </summary>
    object IServiceProvider.GetService(Type serviceType) { return this.GetService(serviceType); }
    #endregion service: IServiceProvider

    #region service: IWindowsFormsEditorService
    /// <summary>Implements <see cref="IWindowsFormsEditorService.CloseDropDown">CloseDropDown</see> through internal Drop()</summary>
    void IWindowsFormsEditorService.CloseDropDown() { this.Drop(null); }
    /// <summary>Implements <see cref="IWindowsFormsEditorService.DropDownControl">DropDownControl</see> through internal Drop() and then waits for the drop control to close</summary>
    void IWindowsFormsEditorService.DropDownControl(Control control) { this.Drop(control); while(this.dropdown.Visible) Application.DoEvents(); }
    /// <summary>Implements <see cref="IWindowsFormsEditorService.ShowDialog">ShowDialog</see> by <see cref="Form.ShowDialog">Form.ShowDialog()</see> forwarded to this.FindForm()</summary>
    DialogResult IWindowsFormsEditorService.ShowDialog(Form dialog) { return dialog.ShowDialog(this.FindForm()); }
    #endregion service: IWindowsFormsEditorService

    #endregion

    #region display methods
    /* display */

    [DefaultColor(KnownColor.Window)]
    public override Color BackColor { get { Color c = this.style.BackColor; return c != Color.Transparent ? c : base.BackColor; } set { base.BackColor = value; } }
    [DefaultColor(KnownColor.WindowText)]
    public override Color ForeColor { get { Color c = this.style.ForeColor; return c != Color.Transparent ? c : base.ForeColor; } set { base.ForeColor = value; } }
    protected Font LabelFont { get { return this.style.Font ?? base.Font; } }
    protected Font ValueFont { get { return this.style.ValueFont ?? this.LabelFont; } }
    protected Font HeaderFont { get { return this.style.HeaderFont ?? this.LabelFont; } }
    protected Font SelectionFont { get { return this.style.Selected ?? this.LabelFont; } }

    /// <summary>
    /// Precedence: selection colours (property mode only), then header, label, row, parent and
    /// column colours (table mode), then the odd/even style, then the control's BackColor, and
    /// finally the Extra colours.
    /// </summary>
    protected Color BackOf(Row item) {
      if(!this.TableMode) if(item == this.selected || item == this.selected.Parent) { Color cs = item == this.selected ? this.style.SelValBack : this.style.SelPValBack; if(cs != Color.Transparent) return cs; }
      // pr is the owning data row when item is a table cell below a non-root row; otherwise it is
      // null.
      Row pr = this.TableMode && this.root != item.Parent && item.Parent != null ? item.Parent : null;
      bool o = this.IsOdd(pr ?? item);
      Color c = o ? this.style.BackOdd : this.style.BackEven;
      // For a cell, hdr is the column at the cell's index, so column settings apply to every cell
      // in that column.
      var hdr = pr == null ? null : this.cols[item.index];
      if(item.Header || ((hdr != null) && hdr.Header) || ((pr != null) && pr.Header)) {
        // In table mode a header colour wins outright; in property mode it can still be replaced
        // by the Extra colour below.
        Color h = this.style.HeaderBack; if(h != Color.Transparent) { c = h; if(this.TableMode) return c; }
      } else if(this.TableMode) { 
        if(item.AsLabel || (hdr != null && hdr.AsLabel) || (pr != null && pr.AsLabel)) { return (o ? this.style.OddLabelBack : this.style.LabelBack);}
        if(item.BackColor != Color.Transparent) return item.BackColor;
        if(pr != null && pr.BackColor != Color.Transparent) return pr.BackColor;
        if(hdr != null && hdr.EvenBack != Color.Transparent) return o && hdr.OddBack != Color.Transparent ? hdr.OddBack : hdr.EvenBack;
      }

      // Transparent means unset at each level, so the lookup falls back through the style to the
      // control's colour.
      if(c == Color.Transparent) { c = this.style.BackColor; if(c == Color.Transparent) c = this.BackColor; }
      StyleExMode m = this.style.ExMode;
      if(m != StyleExMode.Off) {
        if(this.TableMode ? (hdr != null && hdr.Extra) : item.IsExtra(m)) {
          // Odd Extra rows use BackExOdd when set and BackEx otherwise.
          Color ce = o ? this.style.BackExOdd : this.style.BackEx; if(o && ce == Color.Transparent) ce = this.style.BackEx;
          if(ce != Color.Transparent) c = ce;
        }
      }
      return c;
    }

    /// <summary>
    /// Mirrors BackOf, but table cells only take the header override, and odd rows use ForeOdd
    /// while even rows use the style's ForeColor.
    /// </summary>
    protected Color ForeOf(Row item) {
      if(!this.TableMode) if(item == this.selected || item == this.selected.Parent) { Color cs = item == this.selected ? this.style.SelValFore : this.style.SelPValFore; if(cs != Color.Transparent) return cs; }
      Row pr = this.TableMode && this.root != item.Parent && item.Parent != null ? item.Parent : null;
      bool o = this.IsOdd(pr ?? item);
      Color c = o ? this.style.ForeOdd : this.style.ForeColor;
      var hdr = pr == null ? null : this.cols[item.index];
      if(item.Header || hdr != null && hdr.Header) { Color h = this.style.HeaderFore; if(h != Color.Transparent) c = h; }

      if(c == Color.Transparent) { c = this.style.ForeColor; if(c == Color.Transparent) c = this.ForeColor; }
      StyleExMode m = this.style.ExMode;
      if(m != StyleExMode.Off) {
        if(this.TableMode ? (hdr != null && hdr.Extra) : item.IsExtra(m)) {
          Color ce = o ? this.style.ForeExOdd : this.style.ForeEx; if(o && ce == Color.Transparent) ce = this.style.ForeEx;
          if(ce != Color.Transparent) c = ce;
        }
      }
      return c;
    }

    protected Color ListBack { get { Color c = this.style.ListBack; return c != Color.Transparent ? c : this.BackColor; } }
    protected Color ListFore { get { Color c = this.style.ListFore; return c != Color.Transparent ? c : this.ForeColor; } }
    #endregion display

    #region more view

    [Display("Table Columns","Sloupce tabulky")]
    public ColumnCollection Columns { get { return this.cols == null ? (this.cols = new ColumnCollection(this)) : this.cols; } }

    [Display("Table Mode","Režim tabulky")]
    public bool TableMode {
      get { return this.flags[fTable]; } set {
        if(value == this.TableMode) return;
        this.flags[fTable] = value;
        // Only posts a rebuild when an object is shown; the list is built later, not at once.
        if(this.it != null) this.AsyncMessage(MSG.RefreshRows);
      }
  }
    [Display("Table Row Select","Vybírat řádky tabulky")]
    public bool TableFullRows {
      get { return this.flags[fFullRows]; } set {
        // Turning full-row selection on while something deeper than level 1 is selected moves the
        // selection to its parent.
        if((this.flags[fFullRows] = value) && this.selected != null && this.selected.Level > 1) this.Selected = this.selected.Parent;
      }
    }

    /// <summary>Returns the rows or cell at [col,row], where row = -1 for header, col = -1 for label and row data otherwise. Ensures the collection of rows to be valid using EnsureRows()</summary>
    public Row this[int col,int row] { get { return this.Rows[row+1][col]; } }

    #region clicking
    public event EventHandler<CellClickArgs> CellClick = null;

    private void TableClick(Point hit,MouseEventArgs e) {
      // A hit in the label column (X < 0) or on the first row (Y == 0) selects the whole row;
      // anything else selects the cell at [Y][X].
      this.Selected = hit.X < 0 || hit.Y == 0 ? this.rows[hit.Y] : this.rows[hit.Y][hit.X];
      if(this.CellClick != null) this.CellClick(this,new CellClickArgs(hit,e,this.GetRowRect(this.selected)));
    }

    private Rectangle GetTableRowRect(Row row) {
      // For a data row, ri is its own index and rw becomes -1 for full width; for a cell, ri is
      // its parent row's index and rw is the column index.
      Row pr = row.Parent; int rw = row.index;
      int ri;
      if(pr == null || pr.Parent == null) {
        ri = rw; rw = -1;
      } else ri = pr.index;

      /* note: this x,y,w,h boundaries are duplicite to the inner x,y,w,h, especially to CalcInner()*/
      int sv = this.ScrollValue;
      // Only lines inside the scroll window get a rectangle: with ScrollValue 4, row 6 and
      // rowHeight 16, Y moves down 32 pixels.
      if(ri >= sv && ri < sv + this.ItemsVisible) {
        Rectangle rc = this.InnerRect;
        rc.Y += (ri - sv) * this.rowHeight;
        rc.Height = this.rowHeight;
        if(rw < 0 || this.cols == null) return rc;
        // Adds the widths of all columns before rw: for rw 2, columns 0 and 1 are added and the
        // width of column 2 is used. The last column stretches to the right edge, less xspace and
        // the scroll bar.
        for(int i = 0;;) {
          ColumnHeader ch = this.cols[i];
          if(++i <= rw) rc.X += ch.Width;
          else { rc.Width = i < this.cols.Count ? ch.Width : Math.Max(0,this.Width - rc.X - this.xspace - this.ScrollBarWidth); return rc; }
        }
      }
      // Off-screen rows get a zero-size rectangle at HitNone, which OnScroll reads as not visible.
      return new Rectangle(HitNone,HitNone,0,0);
    }
    #endregion
    #endregion
  }
}
