/*
 * Shows an object for editing: a property grid for plain objects, a list control for list objects,
 * or both side by side, chosen by the type's ObjEdAttribute or by whether the object is a list.
 * When a list is shown, a nested ObjEditor in the list's right-hand panel edits the selected item,
 * so editors form a chain that Expand lengthens and Shrink shortens. Each change is wrapped in a
 * ChangeHelper scope. When the outermost scope ends, the helper resizes the control if AutoSize is
 * on. It then raises change events only for values that differ from its last snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Solvario {
  [DesignerCategory("Code")]
  public class ObjEditor : Control, IEnumerable<ObjEditor> {
    public static Font DefaultToolsFont = FireForm.BoldFont;
    public static int DefaultHeight = 300;
    public static int DefaultListWidth = 150;
    public static int DefaultGridWidth = 400;
    /// <summary>
    /// Used as the minimum size of both panels in each split container this editor creates.
    /// </summary>
    public static int MinSplitDist = 100;
    /// <summary>
    /// Per-instance widths start from the static defaults and are replaced by ObjEdAttribute widths
    /// when the edited type sets them.
    /// </summary>
    protected int gridWidth = DefaultGridWidth;
    protected int listWidth = DefaultListWidth;
    /// <summary>
    /// The tools strip holds the label with the edited object's display name; EditedObject moves it
    /// into whichever container heads the current layout.
    /// </summary>
    protected ToolStrip tools;
    protected ToolStrip listTools;
    protected ToolStripLabel label;
    protected ToolStripLabel listLabel;
    /// <summary>
    /// plSplit puts the grid in Panel1 and lsSplit in Panel2; lsSplit puts the list in Panel1 and
    /// the child editor in Panel2.
    /// </summary>
    protected SplitContainer plSplit;
    protected SplitContainer lsSplit;
    protected PropGrid grid;
    protected ListCtl listCtl;
    /// <summary>
    /// A detached child editor (Parent null) is kept for reuse, but the public getters report it as
    /// absent.
    /// </summary>
    protected ObjEditor childEditor;
    protected Object editedObject;
    private readonly ChangeHelper ch;
    /// <summary>
    /// Keys into the Events handler list, one per public change event.
    /// </summary>
    private static readonly Object eEditedObject = new Object();
    private static readonly Object eEditedChain = new Object();
    private static readonly Object eChildEditorsCount = new Object();
    private static readonly Object ePartsCount = new Object();
    private static readonly Object eCanExpand = new Object();
    private static readonly Object eCanShrink = new Object();
    public ObjEditor() {
      ch = new ChangeHelper(this);
      Size = new Size(DefaultGridWidth, DefaultHeight);
      AutoSize = true;
      tools = new ToolStrip(label = new ToolStripLabel()) {
        Dock = DockStyle.Top,
        Font = DefaultToolsFont,
        GripStyle = ToolStripGripStyle.Hidden,
      };
      Controls.Add(tools);
    }
    public ObjEditor(Object editedObject) : this() { EditedObject = editedObject; }
    public ObjEditor(Object editedObject, Control parent) : this(editedObject) { parent.Controls.Add(this); }
    /// <summary>
    /// BindingContext is assigned before EditedObject so the setter finds it and does not create a
    /// new one.
    /// </summary>
    public ObjEditor(Object editedObject, BindingContext bctx) : this() {
      BindingContext = bctx;
      EditedObject = editedObject;
    }
    public ObjEditor(Object editedObject, Control parent, BindingContext bctx) : this(editedObject, bctx) { parent.Controls.Add(this); }
    /// <summary>
    /// Only the height of proposedSize is used; a height below DefaultHeight or at least
    /// Int16.MaxValue becomes DefaultHeight. With an attached list and grid and no child, the width
    /// is 150 + 4 + 400 = 554 for the default widths; an attached child adds 4 plus its own
    /// preferred width.
    /// </summary>
    public override Size GetPreferredSize(Size proposedSize) {
      var width = listWidth;
      var height = proposedSize.Height;
      if (height < DefaultHeight || height >= Int16.MaxValue) { height = DefaultHeight; }
      // With no attached list, the editor is a bare grid, so only the grid width counts.
      if (ListCtl == null) { return new Size(gridWidth, height); }
      if (Grid != null) { width += 4 + gridWidth; }

      if (ChildEditor != null) { width += 4 + childEditor.GetPreferredSize(new Size(0, 0)).Width; }
      return new Size(width, height);
    }
    /// <summary>
    /// Adds up the width that list, grid and the child's list need side by side. If the control is
    /// narrower, plSplit is switched to horizontal so the grid sits above the list. The splitter
    /// then goes at half the height when the height is under 604, e.g. 500 gives 250, and at
    /// DefaultHeight otherwise.
    /// </summary>
    private void SplitterMoved(Object sender, SplitterEventArgs e) {
      if (plSplit != null && lsSplit != null && ListCtl != null && Grid != null) {
        var w = plSplit.SplitterDistance + 4 + lsSplit.SplitterDistance + 4 + gridWidth;
        if (ChildEditor != null && childEditor.ListCtl != null && childEditor.lsSplit != null) {
          w += 4 + childEditor.lsSplit.SplitterDistance;
        }
        if (Width < w && plSplit.Orientation != Orientation.Horizontal) {
          UI.SetOrientationAndDistance(plSplit, Orientation.Horizontal, plSplit.Height < DefaultHeight * 2 + 4 ? plSplit.Height / 2 : DefaultHeight);
        }
      }
    }
    /// <summary>
    /// Re-checking on every layout lets the orientation switch also happen when the control is
    /// resized, not only when a splitter moves.
    /// </summary>
    protected override void OnLayout(LayoutEventArgs levent) {
      base.OnLayout(levent);
      SplitterMoved(this, null);
    }
    /// <summary>
    /// Always reads false; assignments are ignored.
    /// </summary>
    public bool SizeGrip {
      get { return false; }
      set {}
    }
    [DefaultValue(true), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
    public override bool AutoSize {
      get { return base.AutoSize; }
      set { base.AutoSize = value; }
    }
    public object EditedObject {
      get { return editedObject; }
      // Assigning the same reference does nothing. Otherwise every part is detached and cleared
      // first, so null leaves only the tools strip behind, and a new object rebuilds the layout
      // from reused parts.
      set {
        if (editedObject == value) { return; }
        using (ch.u()) {
          if (grid != null) {
            grid.Parent = null;
            grid.SelectedObject = null;
          }
          if (listCtl != null) {
            listCtl.Parent = null;
            listCtl.DataSource = null;
          }
          if (childEditor != null) {
            childEditor.Parent = null;
            childEditor.EditedObject = null;
          }
          if (plSplit != null) { plSplit.Parent = null; }
          if (lsSplit != null) { lsSplit.Parent = null; }
          if (listTools != null) { listTools.Parent = null; }
          editedObject = value;
          if (value == null) { return; }

          var gc = false;
          var wg = false;
          var lc = false;
          var lw = false;
          var k = ObjEdKind.Auto;
          // wg and lw record whether an attribute width differs from the current one, so that
          // existing splitters are moved only then.
          var a = TYPE.GetAttribute<ObjEdAttribute>(value.GetType());
          if (a != null) {
            k = a.Kind;
            if (a.IsGridWidthSet) {
              wg = gridWidth != a.GridWidth;
              gridWidth = a.GridWidth;
            }
            if (a.IsListWidthSet) {
              lw = listWidth != a.ListWidth;
              listWidth = a.ListWidth;
            }
          }
          // A shared BindingContext is created here if none was given, and the split containers
          // and child editors inherit it.
          if (BindingContext == null) {
            BindingContext = new BindingContext();
          }
          // In Auto mode a non-list object gets a grid. A list type marked with PropsAttribute
          // also gets one, and since the list test below matches it too, such a type shows both
          // grid and list.
          if ((k == ObjEdKind.Auto && ((!(value is IList) && !(value is IListSource)) || value.GetType().IsDefined(typeof(PropsAttribute), true))) || k == ObjEdKind.Grid || k == ObjEdKind.GridAndList) {
            if (grid == null) {
              grid = new PropGrid {
                Width = gridWidth,
                Dock = DockStyle.Fill,
              };
            }
            grid.SelectedObject = value;
            gc = true;
          }
          if ((k == ObjEdKind.Auto && (value is IList || value is IListSource)) || k == ObjEdKind.List || k == ObjEdKind.GridAndList) {
            if (listCtl == null) {
              listCtl = new ListCtl {
                Width = listWidth,
                Dock = DockStyle.Fill,
              };
              // Pressing add-new on the list expands the chain to edit the selected item.
              listCtl.AddNewClick += (o, e) => Expand();
              // Runs inside a change scope so the resulting child changes raise their events once.
              // An empty data source hides the child editor; otherwise the child is switched to
              // the new selection.
              listCtl.SelectedValueChanged += (o, e) => {
                using (ch.u()) {
                  if (ChildEditor == null) { return; }
                  if (listCtl.DataSource != null && ((IList)listCtl.DataSource).Count == 0) {
                    childEditor.Parent = null;
                    childEditor.EditedObject = null;
                    return;
                  }
                  childEditor.EditedObject = listCtl.SelectedValue;
                }
              };
            }
            listCtl.DataSource = editedObject;
            lc = true;
          }
          // Grid only: the tools strip is added after the fill-docked grid, so it is docked first
          // and the grid fills the space below it.
          if (!lc) {
            Controls.Add(grid);
            Controls.Add(tools);
          } else {
            if (lsSplit == null) {
              lsSplit = new SplitContainer {
                Width = listWidth + 4 + gridWidth,
                FixedPanel = FixedPanel.Panel1,
                Dock = DockStyle.Fill,
                Panel1MinSize = MinSplitDist,
                Panel2MinSize = MinSplitDist,
                BindingContext = BindingContext,
                SplitterDistance = listWidth,
              };
              lsSplit.SplitterMoved += SplitterMoved;
            }
            // An existing lsSplit keeps its splitter unless the attribute changed the list width.
            if (lw) { lsSplit.SplitterDistance = listWidth; }
            UI.AddControl(lsSplit.Panel1, listCtl);
            // List only: tools go above the list in lsSplit's left panel. With a grid as well,
            // grid and tools go in plSplit's left panel and lsSplit in its right panel.
            if (!gc) {
              UI.AddControl(lsSplit.Panel1, tools);
              Controls.Add(lsSplit);
            } else {
              if (plSplit == null) {
                plSplit = new SplitContainer {
                  Width = listWidth + 8 + 2 * gridWidth,
                  Height = Height,
                  FixedPanel = FixedPanel.Panel1,
                  Dock = DockStyle.Fill,
                  Panel1MinSize = MinSplitDist,
                  Panel2MinSize = MinSplitDist,
                  BindingContext = BindingContext,
                  SplitterDistance = gridWidth,
                };
                plSplit.SplitterMoved += SplitterMoved;
              }
              if (wg) { plSplit.SplitterDistance = gridWidth; }
              UI.AddControl(plSplit.Panel1, grid);
              UI.AddControl(plSplit.Panel1, tools);
              UI.AddControl(plSplit.Panel2, lsSplit);
              // A ListDesc from the attribute adds a second labelled strip above the list, created
              // once and reused.
              if (a != null && !STR.IsEmptyOrNull(a.ListDesc)) {
                if (listTools == null) {
                  listTools = new ToolStrip(listLabel = new ToolStripLabel()) {
                    Dock = DockStyle.Top,
                    Font = DefaultToolsFont,
                    GripStyle = ToolStripGripStyle.Hidden,
                  };
                }
                listLabel.Text = a.ListDesc;
                UI.AddControl(lsSplit.Panel1, listTools);
              }
              Controls.Add(plSplit);
            }
          }
          label.Text = TYPE.GetDisplayName(editedObject);
          // Opens a child editor for the list's current selection straight away, if there is one.
          Expand();
        }
      }
    }
    /// <summary>
    /// Delegates to the deepest attached child, so only the end of the chain grows. It returns
    /// false when there is no list or no selection, and true after showing a child for the selected
    /// value.
    /// </summary>
    public bool Expand() {
      if (ChildEditor != null) { return childEditor.Expand(); }
      if (listCtl == null || listCtl.SelectedValue == null) { return false; }
      using (ch.u()) {
        if (childEditor == null) {
          childEditor = new ObjEditor {
            AutoSize = AutoSize,
            Dock = DockStyle.Fill,
            BindingContext = BindingContext,
          };
          // The child's resize recomputes this editor's width only outside a change scope; inside
          // one, the helper's Dispose does the resizing.
          childEditor.Resize += (s, e) => { if (ch.refs > 0) { return; } if (AutoSize) { Width = GetPreferredSize(Size).Width; } };
        }
        childEditor.EditedObject = listCtl.SelectedValue;
        UI.AddControl(lsSplit.Panel2, childEditor);
      }
      return true;
    }
    /// <summary>
    /// Removes only the deepest attached child. For a chain A→B→C, A.Shrink calls B.Shrink, which
    /// calls C.Shrink (false, no child), so B detaches C and true returns up the chain. It returns
    /// false when this editor has no child.
    /// </summary>
    public bool Shrink() {
      if (ChildEditor == null) { return false; }
      if (childEditor.Shrink()) { return true; }
      using (ch.u()) {
        childEditor.Parent = null;
        childEditor.EditedObject = null;
      }
      return true;
    }
    /// <summary>
    /// Walks attached children in order and stops at the first detached one, so a reused but hidden
    /// child is not counted.
    /// </summary>
    IEnumerator<ObjEditor> IEnumerable<ObjEditor>.GetEnumerator() {
      for (var e = childEditor; e != null && e.Parent != null; e = e.childEditor) { yield return e; }
    }
    IEnumerator IEnumerable.GetEnumerator() { return ((IEnumerable<ObjEditor>)this).GetEnumerator(); }
    [Browsable(false)]
    public IEnumerable<ObjEditor> ChildEditors { get { return this; } }
    [Browsable(false)]
    public PropertyGrid Grid { get { return grid == null || grid.Parent == null ? null : grid; } }
    [Browsable(false)]
    public ListCtl ListCtl { get { return listCtl == null || listCtl.Parent == null ? null : listCtl; } }
    [Browsable(false)]
    public ListBox ListBox { get { return listCtl == null || listCtl.Parent == null ? null : listCtl.ListBox; } }
    [Browsable(false)]
    public ListTools ListTools { get { return listCtl == null || listCtl.Parent == null ? null : listCtl.ListTools; } }
    [Browsable(false)]
    public ObjEditor ChildEditor { get { return childEditor == null || childEditor.Parent == null ? null : childEditor; } }
    [Browsable(false)]
    public ObjEditor LastEditor { get { var e = this; for (; ; e = e.childEditor) { if (e.ChildEditor == null) { return e; } } } }
    [Browsable(false)]
    public int ChildEditorsCount {
      get {
        var n = 0;
        foreach (var e in this) { n++; }
        return n;
      }
    }
    [Browsable(false)]
    public int PartsCount {
      get {
        var n = 0;
        for (var e = this; ; e = e.childEditor) {
          if (e.Grid != null) { n++; }
          if (e.ListCtl != null) { n++; }
          if (e.childEditor == null || !(e.childEditor.Parent is ObjEditor)) { return n; }
        }
      }
    }
    [Browsable(false)]
    public bool CanExpand { get { return ChildEditor == null ? ListCtl != null && listCtl.SelectedValue != null : childEditor.CanExpand; } }
    [Browsable(false)]
    public bool CanShrink { get { return ChildEditor != null; } }

    /// <summary>
    /// Batches changes. Nested u() calls only increment refs, and the matching Dispose decrements
    /// it; the last Dispose compares current values against the snapshot fields and raises events
    /// for those that changed.
    /// </summary>
    private class ChangeHelper : IDisposable {
      private readonly ObjEditor editor;
      private ObjEditor parent;
      internal int refs;
      private Object editedObject;
      private int childEditorsCount;
      private int partsCount;
      private Boolean canExpand;
      private Boolean canShrink;
      public ChangeHelper(ObjEditor editor) {
        this.editor = editor;
        parent = null;
        refs = 0;
        editedObject = null;
        childEditorsCount = 0;
        partsCount = 0;
        canExpand = false;
        canShrink = false;
      }
      /// <summary>
      /// The first acquire also takes a scope on the parent editor, so the parent's events wait
      /// until this editor's batch ends.
      /// </summary>
      public IDisposable u() {
        if (refs++ == 0) {
          parent = editor.Parent as ObjEditor;
          if (parent != null) { parent.chUse(); }
        }
        return this;
      }
      /// <summary>
      /// EditedObject's setter calls Expand inside its own scope, so refs goes 1→2→1 with nothing
      /// raised, and only the final 1→0 raises events. The parent scope is released after this
      /// editor's events, so the parent reports after its child.
      /// </summary>
      public void Dispose() {
        if (editor.chDec() == 0) {
          var e = editor.editedObject;
          var m = editor.ChildEditorsCount;
          var n = editor.PartsCount;
          var a = editor.CanExpand;
          var b = editor.CanShrink;
          // GetPreferredSize ignores the proposed width and keeps only the height.
          if (editor.AutoSize) { editor.Width = editor.GetPreferredSize(new Size(n * (editor.listWidth + editor.gridWidth) / 2, editor.Height)).Width; }
          if (editedObject != e) { editor.OnEditedObjectChanged(EventArgs.Empty); }
          if (childEditorsCount != editor.ChildEditorsCount) { editor.OnChildEditorsCountChanged(EventArgs.Empty); }
          if (partsCount != editor.PartsCount) { editor.OnPartsCountChanged(EventArgs.Empty); }
          if (canExpand != editor.CanExpand) { editor.OnCanExpandChanged(EventArgs.Empty); }
          if (canShrink != editor.CanShrink) { editor.OnCanShrinkChanged(EventArgs.Empty); }
          editor.ResumeLayout();
          if (parent != null) { parent.chRel(); }
          editedObject = e;
          childEditorsCount = m;
          partsCount = n;
          canExpand = a;
          canShrink = b;
        }
      }
    }
    /// <summary>
    /// Lets a child's helper reach this editor's private helper to hold and release a scope on it.
    /// </summary>
    private IDisposable chUse() { return ch.u(); }
    private void chRel() { ch.Dispose(); }
    private int chDec() { return --ch.refs; }
    /// <summary>
    /// A new edited object also counts as a change to the edited chain.
    /// </summary>
    protected virtual void OnEditedObjectChanged(EventArgs e) {
      InvokeUtils.Invoke(Events, ObjEditor.eEditedObject, this, e);
      OnEditedChainChanged(e);
    }
    public event EventHandler EditedObjectChanged {
      add { Events.AddHandler(eEditedObject, value); }
      remove { Events.RemoveHandler(eEditedObject, value); }
    }
    /// <summary>
    /// Raises the event here and then on each ancestor ObjEditor in turn, so the top editor hears
    /// about changes anywhere below it.
    /// </summary>
    protected virtual void OnEditedChainChanged(EventArgs e) {
      InvokeUtils.Invoke(Events, ObjEditor.eEditedChain, this, e);
      var p = Parent as ObjEditor;
      if (p != null) { p.OnEditedChainChanged(e); }
    }
    public event EventHandler EditedChainChanged {
      add { Events.AddHandler(eEditedChain, value); }
      remove { Events.RemoveHandler(eEditedChain, value); }
    }
    protected virtual void OnChildEditorsCountChanged(EventArgs e) { InvokeUtils.Invoke(Events, ObjEditor.eChildEditorsCount, this, e); }
    public event EventHandler ChildEditorsCountChanged {
      add { Events.AddHandler(eChildEditorsCount, value); }
      remove { Events.RemoveHandler(eChildEditorsCount, value); }
    }
    protected virtual void OnPartsCountChanged(EventArgs e) { InvokeUtils.Invoke(Events, ObjEditor.ePartsCount, this, e); }
    public event EventHandler PartsCountChanged {
      add { Events.AddHandler(ePartsCount, value); }
      remove { Events.RemoveHandler(ePartsCount, value); }
    }
    protected virtual void OnCanExpandChanged(EventArgs e) { InvokeUtils.Invoke(Events, ObjEditor.eCanExpand, this, e); }
    public event EventHandler CanExpandChanged {
      add { Events.AddHandler(eCanExpand, value); }
      remove { Events.RemoveHandler(eCanExpand, value); }
    }
    protected virtual void OnCanShrinkChanged(EventArgs e) { InvokeUtils.Invoke(Events, ObjEditor.eCanShrink, this, e); }
    public event EventHandler CanShrinkChanged {
      add { Events.AddHandler(eCanShrink, value); }
      remove { Events.RemoveHandler(eCanShrink, value); }
    }
  }
}
