/*
 * Three WinForms control subclasses. FireView fills its parent by default, moves the selection to
 * the node under the pointer on any mouse press, and turns on native double buffering once its
 * handle exists. MaskedBox starts in overwrite mode and lets Insert switch between modes.
 * FlowPanel replaces the flow layout with one shared engine that places visible children left to
 * right in wrapping rows, then scrolls the most recently added child into view after the next
 * layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using DEF=System.ComponentModel.DefaultValueAttribute;
using StringVec=System.Collections.Specialized.StringCollection;

#pragma warning disable 1591

namespace Solvario {
  #region TreeView
  /// <summary> FireView FireView FView</summary>
[DesignerCategory("Code")]
public class FireView: TreeView {
  /// <summary>
  /// Any mouse button, right included, moves the selection before base handling; a press on empty
  /// space leaves the selection unchanged.
  /// </summary>
  protected override void OnMouseDown(MouseEventArgs e) {
    TreeNode n=GetNodeAt(e.Location);
    if (n!=null) SelectedNode=n;
    base.OnMouseDown(e);
  }
  /// <summary>
  /// Matches the constructor's Fill, so the designer does not serialize the default.
  /// </summary>
  [DEF(System.Windows.Forms.DockStyle.Fill)]
  public override DockStyle Dock { get { return base.Dock; } set { base.Dock=value; } }
  public FireView(): base() {
    Dock=DockStyle.Fill;
    SetStyle(ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true);
  }
  protected override void OnHandleCreated(System.EventArgs e) {
    base.OnHandleCreated(e);
    // Native messages go out only when DoubleBuffered is set, and any exception from them is
    // swallowed so handle creation still completes.
    if (DoubleBuffered) try {
      WinApi.SendMessage(this,0x112C,4,4);   // TVM_SETEXTENDEDSTYLE with TVS_EX_DOUBLEBUFFER see https://msdn.microsoft.com/en-us/library/windows/desktop/bb761753%28v=vs.85%29.aspx
      if ((int)WinApi.WinVer>=6) WinApi.SendMessage(this,0x111D,0,ColorTranslator.ToWin32(BackColor));  //TVM_SETBKCOLOR see https://msdn.microsoft.com/en-us/library/windows/desktop/bb761193%28v=vs.85%29.aspx
    } catch { }

  }
}
#endregion
#region MaskedBox
/// <summary>Edytbox masked</summary>
[DesignerCategory("Code")]
public class MaskedBox: MaskedTextBox {
  public MaskedBox(): base() {InsertKeyMode=InsertKeyMode.Overwrite;}
  /// <summary>InsertKeyMode</summary>
  [DEF(InsertKeyMode.Overwrite)]
  public new InsertKeyMode InsertKeyMode {
    get { return base.InsertKeyMode; }
    set { base.InsertKeyMode=value; }
  }
  /// <summary>
  /// In overwrite mode, Delete and Backspace with no selection are swallowed before base handling,
  /// so single characters cannot be removed; with a selection they pass through.
  /// </summary>
  protected override void OnKeyDown(KeyEventArgs e) {
    if (InsertKeyMode==InsertKeyMode.Overwrite) {
      switch(e.KeyData) {
        case Keys.Insert: InsertKeyMode=InsertKeyMode.Insert; e.Handled=true; break;
        case Keys.Delete: if (SelectionLength==0) { e.Handled=e.SuppressKeyPress=true; return; } break;
        case Keys.Back:   if (SelectionLength==0) { e.Handled=e.SuppressKeyPress=true; return; }break;
      }
    } else if (InsertKeyMode==InsertKeyMode.Insert && e.KeyData==Keys.Insert) {
      InsertKeyMode=InsertKeyMode.Overwrite;
      e.Handled=true;
    }
    base.OnKeyDown(e);
  }
}
#endregion
#region FlowPanel
[DesignerCategory("Code")]
public class FlowPanel: FlowLayoutPanel {
  public FlowPanel(): base() {
    DoubleBuffered=true;
    SetStyle(ControlStyles.ResizeRedraw|ControlStyles.SupportsTransparentBackColor,true);
  }
  /// <summary>Custom layout engine</summary>
  public override LayoutEngine LayoutEngine {
    get { return engine; }
  }
  /// <summary>
  /// With left at 0, maxWidth 100 and controls 40 wide with margins of 3: the first goes at x=3 and
  /// x becomes 46; the second fits since 46+43=89, and x becomes 92; the third would need 135, so
  /// it starts a new row.
  /// </summary>
  private class Engine: LayoutEngine {
    public override bool Layout(Object container,LayoutEventArgs layoutEventArgs) {
      FlowPanel self=((FlowPanel)container);
      Rectangle client=self.ClientRectangle;
      Padding clientPadding=self.Padding;
      Point point=self.AutoScrollPosition;
      int left=clientPadding.Left+client.Left+point.X;
        int x=left,
            maxWidth=client.Width-clientPadding.Horizontal,
            y=clientPadding.Top+client.Top+point.Y,
        maxHeight=0;
      foreach(Control c in self.Controls) {
        if (!c.Visible) continue;
        Padding margin=c.Margin;
        int controlWidth=c.Width+margin.Left;
        // The maxHeight>0 guard keeps the first control of each row in place, even when it is
        // wider than the row or has a flow break.
        if (maxHeight>0 && (self.GetFlowBreak(c) || x+controlWidth>maxWidth)) { x=left; y+=maxHeight; maxHeight=0; }
        // Only the location is set; child sizes are left as they are.
        c.SetBounds(x+margin.Left,y+margin.Top,0,0,BoundsSpecified.Location);
        x+=controlWidth+margin.Right;
        maxHeight=Math.Max(maxHeight,c.Height+margin.Top+margin.Bottom);
      }
      // Returning AutoSize asks the parent to lay out again when this panel sizes itself.
      return self.AutoSize;
    }
  }
  /// <summary>
  /// One stateless engine instance serves every FlowPanel.
  /// </summary>
  static LayoutEngine engine=new Engine();
  /// <summary>
  /// If several controls are added before a layout, only the last one is scrolled into view.
  /// </summary>
  Control added;
  protected override void OnControlAdded(ControlEventArgs e) {
    added=e.Control; base.OnControlAdded(e);
  }
  protected override void OnLayout(LayoutEventArgs levent) {
    base.OnLayout(levent);
    if (added==null) return;
    ScrollControlIntoView(added);added=null;
  }
  protected override void OnScroll(ScrollEventArgs se) {
    // A transparent background is repainted on scroll so stale pixels do not remain.
    if (BackColor==Color.Transparent) Invalidate();
    base.OnScroll(se);
  }
}
#endregion
}
