/*
 * Paints the visible rows of a property grid and defines a style class for the grid's click and
 * editor behaviour. PaintProps works out which rows cross the clip rectangle and builds brushes
 * and pens from the current style. For each row it fills the label and value backgrounds, then
 * draws text through DrawString, the expand image, the editor button and the separator line. After
 * the loop it draws the navigation line from the selected row up through its ancestors, then
 * disposes what it created. DrawString splits tab-separated text into columns sized by GetTabs.
 * Behave takes each setting either from its Source style or from its own field, chosen by a bit in
 * its inherit mask.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Collections.Generic;

namespace Solvario
{
 public partial class Grid : Control, ILangAware, IServiceProvider, IWindowsFormsEditorService
 {
  #region Overrides
  protected virtual void PaintProps(PaintEventArgs pe)
  {
   if(root == null) return;
   var rows = Rows;
   if(rows == null || rows.Count == 0) return;
   var gra = pe.Graphics;
   var rc = pe.ClipRectangle;
   var fLabel = LabelFont;
   var fValue = ValueFont;
   var fHeader = HeaderFont;
   var fSelect = SelectionFont;

   fontmath(fLabel.GetHeight(gra), fValue.GetHeight(gra), fHeader.GetHeight(gra));
   int h, o;
   // o is the cell height used for fills; one pixel is kept for the separator when a line colour
   // is set, and h is one less again for text rectangles. Example: rowHeight 20 with a visible
   // line gives o = 19 and h = 18.
   o = rowHeight;
   var lineCol = style.LineColor;
   if(lineCol != Color.Transparent) -- o;
   h = o - 1;
   var outer = style.OuterBorder;
   var inner = style.InnerBorder;
   var colOuter = style.OuterColor;
   var colInner = style.InnerColor;
   int margin = xspace;
   // A negative xspace means the margin is not yet known: it becomes one pixel per visible border
   // and is stored back into xspace, so later paints skip this step. Both borders visible gives 2.
   if(margin < 0)
   {
    margin = 0;
    if(outer != Border.None && colOuter != Color.Transparent) ++ margin;
    if(inner != Border.None && colInner != Color.Transparent) ++ margin;
    xspace  = margin;
   }

   int count = rows.Count;
   int scroll = ScrollValue;
   int row, end;

   // Maps the clip rectangle to row indices below the scroll offset. Example: margin 2, rowHeight
   // 20, scroll 10, clip 45..90 gives row = 10 + 43/20 = 12 and end = 10 + 87/20 = 14, and end is
   // then clamped to the last row.
   row = scroll + Math.Max(0, rc.Top - margin) / rowHeight;
   end = scroll + (rc.Bottom - margin - 1) / rowHeight;
   if(end >= count) end = count - 1;

   // Nothing to paint when the clip area lies wholly below the last row.
   if(row > end) return;

   int indent = style.Indentation;
   // width is the usable row width, without the right margin or a visible vertical scrollbar;
   // x1..x2 is the horizontal fill span, clipped to both the clip rectangle and the margins.
   int width = Width - margin;
   if(vscroll != null && vscroll.Visible) width -= vscroll.Width;
   int x1 = Math.Max(rc.Left, margin);
   int x2 = Math.Min(rc.Right, Width - margin);

   int divide = DivPos;
   // y is an extra horizontal offset added to each label's x; it becomes 1 when a left-column line
   // is drawn.
   int y = margin;
   var exMode = style.ExMode;
   var htxt = style.FontHint;
   var hval = style.ValueHint;
   var hhdr = style.HeaderHint;
   var hsel = style.SelectHint;

   Color cFore, cOddFore, cEvenBack, cOddBack, cLeft, cLeftOdd, cLblFore, cLblOddFore, cLblBack, cLblOddBack, cHdrBack, cHdrFore;
   int iLblGrad, iLblGradEx, iHdrGrad, iSelGrad, iComboGrad;

   cFore = ForeColor;
   cOddFore = style.ForeOdd;
   cEvenBack = style.BackEven;
   cOddBack = style.BackOdd;
   cLeft = style.LeftColor;
   cLeftOdd = style.LeftOdd;
   cLblFore = style.LabelFore;
   cLblOddFore = style.OddLabelFore;
   cLblBack = style.LabelBack;
   cLblOddBack = style.OddLabelBack;
   cHdrFore = style.HeaderFore;
   cHdrBack = style.HeaderBack;
   iLblGrad = style.LabelGrad;
   iLblGradEx = style.LabelGradEx;
   iHdrGrad = style.HeaderGrad;
   iSelGrad = style.SelGrad;
   iComboGrad = style.ComboGrad;

   // rect only gives gradient brushes their one-row extent; its Y moves down one pixel per visible
   // border, like the margin.
   var rect = new Rectangle(0, -1, Width, rowHeight);
   if(outer != Border.None && colOuter != Color.Transparent) ++ rect.Y;
   if(inner != Border.None && colInner != Color.Transparent) ++ rect.Y;

   // Text colour for odd rows, falling back to the control's ForeColor when the style leaves it
   // transparent.
   var clrBackEven = cOddFore == Color.Transparent ? cFore : cOddFore;
   // A transparent colour means no fill: the brush stays null and the fills below skip it.
   var brEven = cEvenBack == Color.Transparent ? null : new SolidBrush(cEvenBack);
   var brOdd = cOddBack == Color.Transparent ? null : new SolidBrush(cOddBack);

   // Fallback chain for label text: the odd label colour falls back to the label colour, which
   // falls back to ForeColor.
   if(cLblFore == Color.Transparent) cLblFore = cFore;
   if(cLblOddFore == Color.Transparent) cLblOddFore = cLblFore;

   Brush brLblBack, brLblOddBack, brHdrBack, brComboEven = null, brComboOdd = null;
   brLblBack = cLblBack == Color.Transparent ? null : CreateBrush(cLblBack, iLblGrad, rect, StyleInherit.LblBack);
   brLblOddBack = cLblOddBack == Color.Transparent ? null : CreateBrush(cLblOddBack, iLblGrad, rect, StyleInherit.LblOddBack);
   brHdrBack = cHdrBack == Color.Transparent ? null : CreateBrush(cHdrBack, iHdrGrad, rect, StyleInherit.HdrBack);

   // Combo brushes are gradient copies of the even and odd backgrounds, made only when a combo
   // gradient is set.
   if(iComboGrad != 0)
   {
    if(brEven != null)  brComboEven = CreateBrush(cEvenBack, iComboGrad, rect, StyleInherit.BackEven|StyleInherit.ComboGrad);
    if(brOdd != null) brComboOdd = CreateBrush(cOddBack, iComboGrad, rect, StyleInherit.BackOdd|StyleInherit.ComboGrad);
   }

   var clrHdrFore = cHdrFore == Color.Transparent ? cFore : cHdrFore;

   Brush brLeftEven = null, brLeftOdd = null;
   Pen penLine = null, penLabel = null, penMiddle = null;

   if(lineCol != Color.Transparent)
    penLine = new Pen(lineCol);

   var midCol = style.MiddleLine;
   if(midCol != Color.Transparent)
    penMiddle = new Pen(midCol);

   var imgExpand = style.ExpandImage;
   var imgCollapse = style.CollapseImage;

   // These start as aliases of the normal brushes and colours and are replaced only in extra mode.
   // The disposal block at the end compares references so it does not dispose an alias as well as
   // its original.
   var brBackEven = brEven;
   var clrForeEven = cFore;
   var brBackOdd = brOdd;
   var clrForeOdd = clrBackEven;
   var brLbl = brLblBack;
   var clrLbl = cLblFore;
   var brLblOdd = brLblOddBack;
   var clrLblOdd = cLblOddFore;
   var brComboEvenEx = brComboEven;
   var brComboOddEx = brComboOdd;

   if(exMode != 0)
   {
    Color cBackEx, cForeEx, cBackExOdd, cForeExOdd;
    cBackEx = style.BackEx;
    cForeEx = style.ForeEx;
    cBackExOdd = style.BackExOdd;
    cForeExOdd = style.ForeExOdd;
    if(cBackEx != Color.Transparent)
    {
     brBackEven = new SolidBrush(cBackEx);
     // Odd extra rows reuse the even extra brush unless their own colour is set.
     brBackOdd = cBackExOdd != Color.Transparent ? new SolidBrush(cBackExOdd) : brBackEven;
     if(iComboGrad != 0)
     {
      brComboEvenEx = brComboOddEx = CreateBrush(cBackEx, iComboGrad, rect, StyleInherit.BackEx|StyleInherit.ComboGrad);
      if(cBackExOdd != Color.Transparent)
       brComboOddEx = CreateBrush(cBackExOdd, iComboGrad, rect, StyleInherit.BackExOdd|StyleInherit.ComboGrad);
     }
    }
    if(cForeEx != Color.Transparent)
    {
     clrForeEven = cForeEx;
     clrForeOdd = cForeExOdd != Color.Transparent ? cForeExOdd : clrForeEven;
    }

    cBackEx = style.LabelBackEx;
    cForeEx = style.LabelForeEx;
    cBackExOdd = style.OddLabelBackEx;
    cForeExOdd = style.OddLabelForeEx;
    if(cBackEx != Color.Transparent)
    {
     brLbl = CreateBrush(cBackEx, iLblGradEx, rect, StyleInherit.LblBackEx);
     brLblOdd = cBackExOdd == Color.Transparent ? brLbl : CreateBrush(cBackExOdd, iLblGradEx, rect, StyleInherit.LblOddBackEx);
    }
    if(cForeEx != Color.Transparent)
    {
     clrLbl = cForeEx;
     clrLblOdd = cForeExOdd != Color.Transparent ? cForeExOdd : clrLbl;
    }
   }

   bool shade = false;

   // The left column is filled once from the top margin down to the last row; the clip bounds the
   // actual drawing. A left-line colour adds a pen and shifts labels one pixel right so the line
   // at x - 1 does not overlap text.
   if(cLeft != Color.Transparent)
   {
    brLeftEven = brLeftOdd = new SolidBrush(cLeft);
    if(cLeftOdd != Color.Transparent)
     brLeftOdd = new SolidBrush(cLeftOdd);
    shade = true;
    gra.FillRectangle(brLeftEven, margin, margin, indent, (count - scroll) * rowHeight);
    var cLeftLine = style.LeftLine;
    if(cLeftLine != Color.Transparent)
    {
     penLabel = new Pen(cLeftLine);
     ++ y; 
    }
   }

   bool bLine = style.LineIndented;
   // Pixel top of the first painted row, counted from the scroll position.
   int top = margin + (row - scroll) * rowHeight;
   // Index of the selected row and of its parent, or -1 when there is none. These are compared
   // with loop row numbers to choose highlight colours.
   int selected = (this.selected != null) ? this.selected.index : -1;
   int selpar = selected >= 0 && this.selected.Parent != null ? this.selected.Parent.index : -1;
   // The first row is fetched before the loop, and each pass fetches the next one at its end so
   // the separator can use the next row's level.
   var rw = rows[row];

   while(row <= end)
   {
    // A row gets combo gradient brushes only if combo gradients are on, it has an editor button
    // and it is Exclusive.
    bool combo = iComboGrad != 0 && rw.Button != UITypeEditorEditStyle.None && rw.Exclusive;
    Color c;
    int level, self;

    level = rw.Level;
    bool sel = row == selected, par = row == selpar;

    self = level + 1;
    Rectangle r2;
    r2 = new Rectangle();
    // Label start: one indent per level plus one, plus y. Example: indent 16, level 1, y 0 gives x
    // = 32.
    int x = self * indent + y;
    var fore = cFore;
    var back = combo ? brComboEven : brEven;
    var fLbl = cLblFore;
    var bLbl = brLblBack;
    int left = x1;

    // With shading the row background starts at the label, and each ancestor band at margin + me *
    // indent is filled with the odd brush for odd me and the even brush for even me.
    if(shade)
    {
     left = x;
     for(int me = 1; me <= level; ++ me)
     {
      var br = (me & 1) != 0 ? brLeftOdd : brLeftEven;
      if(br != null)
       gra.FillRectangle(br, margin + me * indent, top, indent, rowHeight);
     }
    }

    // flags[4] marks a row that uses odd-row colours.
    if(rw.flags[4])
    {
     fore = clrBackEven;
     if(brOdd != null)
      back = combo ? brComboOdd : brOdd;
     fLbl = cLblOddFore;
     if(brLblOddBack != null)
      bLbl = brLblOddBack;
    }

    // Rows that count as extra for the current mode take the extra colours, with odd variants when
    // flags[4] is set.
    if(exMode != 0 && rw.IsExtra(exMode))
    {
     fore = clrForeEven;
     back = combo ? brComboEvenEx : brBackEven;
     fLbl = clrLbl;
     bLbl = brLbl;
     if(rw.flags[4])
     {
      fore = clrForeOdd;
      back = combo ? brComboOddEx : brBackOdd;
      fLbl = clrLblOdd;
      bLbl = brLblOdd;
     }
    }

    // The label runs from x to two pixels before the divider and the value from two pixels after
    // it to the usable width. Both skip the row's top pixel and are h tall.
    var lrect = new Rectangle(x, top + 1, divide - x - 2, h);
    var vrect = new Rectangle(divide + 2, top + 1, width - divide - 2, h);

    var bEmpty = rw.Empty;
    var bHeader = rw.Header;

    bool isLabel = false, isValue = false;

    // Label-only rows span the full width. Header rows use the header brush and colour; other rows
    // move the label brush into back so the whole row is filled once. Empty rows get no
    // background.
    if(rw.LabelOnly)
    {
     isLabel = true;
     lrect.Width = width;
     if(bHeader)
     {
      bLbl = null;
      back = brHdrBack;
      fore = clrHdrFore;
     }
     else
     {
      fore = fLbl;
      if(bLbl != null)
      {
       back = bLbl;
       bLbl = null;
      }
     }
     if(bEmpty) back = null;
    }
    // Value-only rows reuse the label rectangle's position at full width.
    if(rw.ValueOnly)
    {
     isValue = true;
     vrect = lrect;
     vrect.Width = width;
    }

    var btn = rw.Button;
    // Leaves a square of side o at the right for the editor button.
    if(btn != UITypeEditorEditStyle.None) vrect.Width -= o;

    // Selected rows get a selection fill across the whole row if it is single-part. Otherwise the
    // label part gets the selection brush and the value part gets SelValBack or the normal back.
    // If SelBack is transparent, painting falls through to the parent and normal cases.
    if(sel)
    {
     var clrSelect = style.SelBack;
     if(clrSelect != Color.Transparent)
     {
      using(var br = CreateBrush(clrSelect, iSelGrad, rect, StyleInherit.SelBack))
      {
       if(isLabel | isValue)
       {
        gra.FillRectangle(br, left, top, x2 - left, o);
        goto SkipBack;
       }

       gra.FillRectangle(br, left, top, divide - left, o);
       clrSelect = style.SelValBack;
       if(clrSelect != Color.Transparent)
        using(var br2 = CreateBrush(clrSelect, combo ? iComboGrad : 0, rect, combo ? StyleInherit.SelValBack|StyleInherit.ComboGrad : StyleInherit.SelValBack))
         gra.FillRectangle(br2, divide, top, x2 - divide, o);
       else if(back != null)
        gra.FillRectangle(back, divide, top, x2 - divide, o);
      }
      goto SkipBack;
     }
    }

    // Same as the selection case, but for the selected row's parent, using the SelP colours.
    if(par)
    {
     var clrSelPar = style.SelPBack;
     if(clrSelPar != Color.Transparent)
     {
      using(var br = CreateBrush(clrSelPar, iSelGrad, rect, StyleInherit.SelPBack))
      {
       if(isLabel | isValue)
       {
        gra.FillRectangle(br, left, top, x2 - left, o);
        goto SkipBack;
       }

       gra.FillRectangle(br, left, top, divide - left, o);
       clrSelPar = style.SelPValBack;
       if(clrSelPar != Color.Transparent)
        using(var br2 = CreateBrush(clrSelPar, combo ? iComboGrad : 0, rect, combo ? StyleInherit.SelPValBack|StyleInherit.ComboGrad : StyleInherit.SelPValBack))
         gra.FillRectangle(br2, divide, top, x2 - divide, o);
       else if(back != null)
        gra.FillRectangle(back, divide, top, x2 - divide, o);
      }
      goto SkipBack;
     }
    }

    // Normal fill: the label brush left of the divider and the back brush right of it, or the back
    // brush across the whole row.
    if(back != null)
    {
     if(bLbl != null)
     {
      gra.FillRectangle(bLbl, left, top, divide - left, o);
      gra.FillRectangle(back, divide, top, x2 - divide, o);
     }
     else gra.FillRectangle(back, left, top, x2 - left, o);
    }
    else if(bLbl != null)
     gra.FillRectangle(bLbl, left, top, divide - left, o);

    SkipBack:

    if(penLabel != null)
     gra.DrawLine(penLabel, x - 1, top - 1, x - 1, top + rowHeight - 1);

    // The divider line is drawn only on rows that have both a label part and a value part.
    if(!(isLabel | isValue) && penMiddle != null)
     gra.DrawLine(penMiddle, divide - 1, top - 1, divide - 1, top + rowHeight - 1);

    // The label rectangle gets text unless the row is value-only. A row that is both label-only
    // and value-only shows its Text here.
    if(!isValue || isLabel)
    {
     gra.TextRenderingHint = htxt;

     string s;

     // An exception from a Label or Text getter is shown as its message instead of stopping the
     // paint.
     try
     {
      s = isValue ? rw.Text : rw.Label;
     }
     catch(Exception ex)
     {
      s = ex.Message;
     }

     // A negative fntDiff moves the label text down and shortens it. Example: -3 gives Y + 3 and
     // Height - 3. Header rows shift by hfntDiff too.
     if(fntDiff < 0) { lrect.Y -= fntDiff ; lrect.Height += fntDiff; }
     if(bHeader) { lrect.Y -= hfntDiff; lrect.Height += hfntDiff; }

     if(sel)
     {
      if((c = style.SelFore) != Color.Transparent)
      {
       DrawString(gra, s, fSelect, c, lrect, rw, true);
       goto SkipFore;
      }
     }

     if(par)
     {
      if((c = style.SelPFore) != Color.Transparent)
      {
       DrawString(gra, s, fSelect, c, lrect, rw, true);
       goto SkipFore;
      }
     }

     // Also reached when the selection colour is transparent; the selected or parent row then
     // keeps the selection font but uses the normal label colour.
     DrawString(gra, s, sel | par ? fSelect : bHeader ? fHeader : fLabel, fLbl, lrect, rw, true);
    }

    SkipFore:

    if(!isLabel)
    {
     gra.TextRenderingHint = hval;

     string s;

     try
     {
      s = rw.Text;
     }
     catch(Exception ex)
     {
      s = ex.Message;
     }

     // Normal values use the value font and a positive fntDiff shift. AsLabel values use the label
     // font and a negative fntDiff shift, the same as labels.
     if(!rw.AsLabel)
     {
      if(fntDiff > 0) { vrect.Y += fntDiff ; vrect.Height -= fntDiff; }
      if(sel)
      {
       if((c = style.SelValFore) != Color.Transparent)
       {
        DrawString(gra, s, fValue, c, vrect, rw, false);
        goto SkipFore2;
       }
      }

      if(par)
      {
       if((c = style.SelPValFore) != Color.Transparent)
       {
        DrawString(gra, s, fValue, c, vrect, rw, false);
        goto SkipFore2;
       }
      }

      DrawString(gra, s, fValue, fore, vrect, rw, false);
     }
     else
     {
      if(fntDiff < 0) { vrect.Y -= fntDiff ; vrect.Height += fntDiff; }
      if(sel)
      {
       if((c = style.SelValFore) != Color.Transparent)
       {
        DrawString(gra, s, fLabel, c, vrect, rw, false);
        goto SkipFore2;
       }
      }

      if(par)
      {
       if((c = style.SelPValFore) != Color.Transparent)
       {
        DrawString(gra, s, fLabel, c, vrect, rw, false);
        goto SkipFore2;
       }
      }

      DrawString(gra, s, fLabel, fore, vrect, rw, false);
     }
    }

    SkipFore2:

    if(rw.Expandable)
    {
     var bExpand = rw.Expanded;
     var img = bExpand ? imgCollapse : imgExpand;
     if(img != null)
     {
      int wx = indent, wy;
      r2.Width = wx = img.Width;
      wx = indent - wx;
      if(penLabel != null) -- wx;
      r2.X = x - indent + (wx >> 1);
      wy = rowHeight - img.Height;
      r2.Y = top + (wy >> 1);
      r2.Height = rowHeight - wy;
      gra.DrawImage(img, r2);
     }
     if(shade && bExpand)
     {
      r2.X = x;
      r2.Y = top + rowHeight;
      r2.Width = indent;
      r2.Height = rw.Count;
     }
    }

    // The button is a square of side o at the right edge of the usable width.
    if(btn != UITypeEditorEditStyle.None)
    {
     r2 = new Rectangle(width - o, top, o, o);
     DrawButton(gra, r2, btn, fLabel);
    }

    top += rowHeight;

    // The separator sits on the row's last pixel. With LineIndented it starts at this row's label
    // x, moved left one indent per level the next row goes up; otherwise it starts at x1. After
    // the last row, its line is drawn and the loop ends.
    if(++ row < count)
    {
     rw = rows[row];
     if(penLine != null)
     {
      if(!bLine)
       x = x1;
      else if(rw.Level < level)
       x -= (indent * (level - rw.Level));
      gra.DrawLine(penLine, x, top - 1, x2, top - 1);
     }
    }
    else
    {
     if(penLine != null) gra.DrawLine(penLine, x, top - 1, x2, top - 1);
     break;
    }
   }

   // Runs only when the selected row's parent has an index above 0. Each step draws a vertical
   // line in the parent's indent column, from below the parent row to the middle of the child row,
   // then a short tick toward the child, and then moves one level up until the root.
   if(selpar > 0 && style.NavLineWidth > 0 && style.NavLineColor != Color.Transparent)
   {
    var child = this.selected;
    var par = child.Parent;
    int thick = style.NavLineWidth;
    using(Pen pen = new Pen(style.NavLineColor, thick))
    while(par != null && par != root)
    {
     // Centres the line in the indent column by integer division. Example: indent 16, thick 2
     // gives (16 - 2 + 1) / 2 = 7.
     float fx = margin + par.Level * indent + y + (indent - thick + 1) / 2;
     float fy = margin + (par.index - scroll + 1) * rowHeight;
     float ty = fy + (child.index - par.index) * rowHeight - rowHeight / 2 - (thick & 1);
     gra.DrawLine(pen, fx, fy, fx, ty);
     gra.DrawLine(pen, fx - thick / 2, ty, fx + (indent + thick) / 2 - 2, ty);
     child = par;
     par = child.Parent;
    }
   }

   // The base brushes are disposed directly. Brushes made from them are disposed only when they
   // are not references to a base brush or to a sibling they may share.
   if(brHdrBack != null) brHdrBack.Dispose();
   if(brLblBack != null) brLblBack.Dispose();
   if(brLblOddBack != null) brLblOddBack.Dispose();
   if(brComboEven != null) brComboEven.Dispose();
   if(brComboOdd != null) brComboOdd.Dispose();
   if(brComboOddEx != brComboOdd && brComboOddEx != brComboEvenEx) brComboOddEx.Dispose();
   if(brComboEvenEx != brComboEven) brComboEvenEx.Dispose();
   if(brLbl != brLblBack) brLbl.Dispose();
   if(brLblOdd != brLbl && brLblOdd != brLblOddBack) brLblOdd.Dispose();
   if(brBackEven != brEven) brBackEven.Dispose();
   if(brBackOdd != brBackEven && brBackOdd != brOdd) brBackOdd.Dispose();
   if(brOdd != null) brOdd.Dispose();
   if(brEven != null) brEven.Dispose();
   if(brLeftEven != null)
   {
    if(brLeftEven != brLeftOdd)
     brLeftOdd.Dispose();
    brLeftEven.Dispose();
   }
   if(penLine != null) penLine.Dispose();
   if(penLabel != null) penLabel.Dispose();
   if(penMiddle != null) penMiddle.Dispose();
  }

  /// <summary>
  /// Builds a vertical gradient brush over rc through Draw.ToBrush. The hint is not used here and
  /// is left for overrides.
  /// </summary>
  protected virtual Brush CreateBrush(Color c, int grad, Rectangle rc, StyleInherit hint)
  {
   return Draw.ToBrush(c, grad, rc, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
  }

  /// <summary>
  /// With visual styles, drop-down editors get the combo drop-down button. Every other case gets a
  /// push button, enlarged by one pixel when styles are on, labelled "v" or "..." in the centre.
  /// </summary>
  protected virtual void DrawButton(Graphics gra, Rectangle rc, UITypeEditorEditStyle style, Font fnt)
  {
   if(ComboBoxRenderer.IsSupported)
   {
    if(style == UITypeEditorEditStyle.DropDown)
    {
     ComboBoxRenderer.DrawDropDownButton(gra, rc, System.Windows.Forms.VisualStyles.ComboBoxState.Normal);
     return;
    }
    rc.Inflate(1,1);
   }
   ButtonRenderer.DrawButton(gra, rc, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
   gra.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
   gra.DrawString(style == UITypeEditorEditStyle.DropDown ? "v" : "...", fnt, SystemBrushes.ControlText, rc, Draw.sfCenter);
  }

  /// <summary>
  /// Values get no tab spec, so tabbed value text is split into equal columns; labels use
  /// DefaultTabs.
  /// </summary>
  protected virtual TabSpec[] GetTabs(Row row, bool label)
  {
   if(!label) return null;
   return DefaultTabs;
  }

  /// <summary>
  /// Draws single-line text with no prefix handling, centred vertically. Text containing tabs is
  /// split into columns.
  /// </summary>
  protected virtual void DrawString(Graphics gra, string text, Font fnt, Color color, Rectangle rc, Row row, bool label, HorizontalAlignment align = HorizontalAlignment.Left)
  {
   if(text == null || text.Length == 0) return;

   TextFormatFlags fmt = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
   if(align == HorizontalAlignment.Center) fmt |= TextFormatFlags.HorizontalCenter;
   else if(align == HorizontalAlignment.Right) fmt |= TextFormatFlags.Right;

   // Empty text draws nothing; without a row or a tab, the text is drawn in one piece.
   if(row == null || text.IndexOf('\t') < 0)
   {
    TextRenderer.DrawText(gra, text, fnt, rc, color, fmt);
    return;
   }

   string[] tabs = text.Split('\t');
   var tabspec = GetTabs(row, label);
   int n;

   // Without specs each part gets an equal share. Example: 300 pixels and 3 parts gives 100 each.
   if(tabspec == null || tabspec.Length == 0)
   {
    for(n = 0;n < tabs.Length;++ n)
     TextRenderer.DrawText(gra, tabs[n], fnt, new Rectangle(rc.X + n * rc.Width / tabs.Length, rc.Y, rc.Width / tabs.Length, rc.Height), color, fmt);
    return;
   }

   int x1, x2;
   x1 = rc.X;

   float remain, total, percent, fixd;
   remain = rc.Width;
   total = Width;
   percent = fixd = 0.0F;
   // Fixed widths are subtracted from the rectangle width and from the control width. The rest is
   // then divided by the summed rc and full weights, giving pixels per unit of each weight.
   for(int i = 0;i < tabs.Length && i < tabspec.Length;++ i)
   {
    remain -= tabspec[i].fix;
    total -= tabspec[i].fix;
    percent += tabspec[i].rc;
    fixd += tabspec[i].full;
   }

   if(remain <= 0.0F)
    remain = 0.0F;
   else if(percent != 0.0F)
    remain /= percent;

   if(total <= 0.0F)
    total = 0.0F;
   else if(fixd != 0.0F)
    total /= fixd;

   for(int i = 0;i < tabs.Length;++ i)
   {
    x2 = x1;
    // Each specified column gets the larger of its min and fix + remain * rc + total * full. Extra
    // parts share the remaining space evenly, and a column is drawn only if it has any width after
    // clamping to the right edge.
    if(i < tabspec.Length)
     x1 += (int)Math.Round(Math.Max(tabspec[i].min, tabspec[i].fix + remain * tabspec[i].rc + total * tabspec[i].full));
    else
     x1 += (rc.Width - x1) / (tabs.Length - i);
    if(x1 > rc.X + rc.Width) x1 = rc.X + rc.Width;
    if(x2 < x1)
     TextRenderer.DrawText(gra, tabs[i], fnt, new Rectangle(x2, rc.Y, x1 - x2, rc.Height), color, fmt);
   }
  }
  #endregion

  public static readonly Dictionary<Type, Type> ConverterOverrides = CreateDefaultConverterOverrides();
  public static readonly Dictionary<Type, UITypeEditor> EditorOverrides = CreateDefaultEditorOverrides();
  public static readonly AttributeOverrideDictionary<GridAttribute> GridAttributeOverrides = CreateDefaultGridAttributeOverrides();
  /// <summary>
  /// Static and writable, so a change here affects the label columns of every grid that does not
  /// override GetTabs.
  /// </summary>
  public static TabSpec[] DefaultTabs = new TabSpec[] { new TabSpec(40), new TabSpec(100, 0, 5f, 0f), new TabSpec(40), new TabSpec(40) };

  [PropsAttribute("Source,Inherit,Specialize,ClickExpands,ClickDropDown,ClickPropagate,AutoComplete,ComboBoxes,LessEditors")]
  [XmlPropsAttribute("SourceName,ClickExpands,ClickDropDown,ClickPropagate,AutoComplete,ComboBoxes,LessEditors")]
  public partial class Behave : Style<Behave, Grid>
  {
   /// <summary>
   /// These own values apply only while the matching inherit bit is clear.
   /// </summary>
   private ClickMode expand;
   private ClickMode drop;
   private AutoCompleteMode auto;
   private bool propag;
   private bool combos;
   private bool less;

   [DisplayAttribute("Inherit", "Převezmi")]
   [XmlNo]
   [RefreshPropertiesAttribute(RefreshProperties.Repaint)]
   [DefaultAttribute(BehaveInherit.All)]
   [GridAttribute(AsLabel = true, Refresh = "*")]
   [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
   public BehaveInherit Inherit
   {
    // Does nothing if the value is unchanged or there is no Source. The null property name reports
    // that every property may have changed.
    get { return (BehaveInherit)inherit; }
    set
    {
     if(inherit == (uint)value || Source == null) return;
     SetInherit((uint)value);
     OnPropertyChanged((string)null);
    }
   }

   [DisplayAttribute("Specialize", "Vlastní")]
   [XmlNo]
   [RefreshPropertiesAttribute(RefreshProperties.Repaint)]
   [DefaultAttribute(BehaveInherit.None)]
   [GridAttribute(AsLabel = true, Odd = false, Refresh = "*")]
   [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
   public BehaveInherit Specialize
   {
    // Specialize is the bitwise complement of the inherit mask.
    get { return (BehaveInherit)~inherit; }
    set { Inherit = (BehaveInherit)~(uint)value; }
   }

   public bool Inherits(BehaveInherit flags)
   {
    // True only with a Source and every requested bit set.
    return Source != null && (inherit & (uint)flags) == (uint)flags;
   }

   public void Inherits(BehaveInherit flags, bool value)
   {
    Inherit = value ? Inherit | flags : Inherit & ~flags;
   }

   protected override void SetSource(Behave value)
   {
    // Detaching clears inheritance while the old Source is still set, so SetInherit copies the
    // inherited values into the own fields first.
    if(value == null) Inherit = BehaveInherit.None;
    base.SetSource(value);
   }

   protected virtual void SetInherit(uint value)
   {
    var src = Source;
    if(src == null) return;
    // changed holds the bits being switched off. For each one the current source value is copied
    // into the own field, so the effective value stays the same when inheritance stops.
    uint changed = inherit & ~value;
    if((changed & 1u) != 0) expand = src.ClickExpands;
    if((changed & 2u) != 0) drop = src.ClickDropDown;
    if((changed & 4u) != 0) propag = src.ClickPropagate;
    if((changed & 8u) != 0) auto = src.AutoComplete;
    if((changed & Grid.fFstEven) != 0) combos = src.ComboBoxes;
    if((changed & Grid.fOddBack) != 0) less = src.LessEditors;
    inherit = value;
   }

   /// <summary>
   /// Behave has nothing to refresh.
   /// </summary>
   public override void Refresh()
   {
   }

   [XmlA("expand")]
   [DisplayAttribute("Label Click Expand Mode", "Rozbalení při kliknutí na popisek")]
   [GridAttribute(Refresh = "Inherit,Specialize")]
   public ClickMode ClickExpands
   {
    // The getter reads Source while inheriting. The setter first stops inheriting so the stored
    // value takes effect; ShouldSerialize and Reset serialize only an own value and return the
    // setting to inheritance.
    get { return Inherits(BehaveInherit.ClickExpands) ? Source.ClickExpands : expand; }
    set
    {
     Inherits(BehaveInherit.ClickExpands, false);
     Set("ClickExpands", ref expand, value);
    }
   }
   private bool ShouldSerializeClickExpands() { return !Inherits(BehaveInherit.ClickExpands); }
   private void ResetClickExpands() { Inherits(BehaveInherit.ClickExpands, true); }

   [XmlA("drop")]
   [DisplayAttribute("Value Click Drop/Dialog Mode", "Vysunutí/dialog při kliknutí na hodnotu")]
   [GridAttribute(Refresh = "Inherit,Specialize")]
   public ClickMode ClickDropDown
   {
    get { return Inherits(BehaveInherit.ClickDropDown) ? Source.ClickDropDown : drop; }
    set
    {
     Inherits(BehaveInherit.ClickDropDown, false);
     Set("ClickDropDown", ref drop, value);
    }
   }
   private bool ShouldSerializeClickDropDown() { return !Inherits(BehaveInherit.ClickDropDown); }
   private void ResetClickDropDown() { Inherits(BehaveInherit.ClickDropDown, true); }

   [XmlA("propag")]
   [DisplayAttribute("Value Click Propagation", "Propagovat kliknutí na hodnotu")]
   [GridAttribute(Refresh = "Inherit,Specialize")]
   public bool ClickPropagate
   {
    get { return Inherits(BehaveInherit.ClickPropagate) ? Source.ClickPropagate : propag; }
    set
    {
     Inherits(BehaveInherit.ClickPropagate, false);
     Set("ClickPropagate", ref propag, value);
    }
   }
   private bool ShouldSerializeClickPropagate() { return !Inherits(BehaveInherit.ClickPropagate); }
   private void ResetClickPropagate() { Inherits(BehaveInherit.ClickPropagate, true); }

   [XmlA("suggest")]
   [DisplayAttribute("Auto-Complete Mode", "Režim našeptávače")]
   [GridAttribute(Refresh = "Inherit,Specialize")]
   public AutoCompleteMode AutoComplete
   {
    get { return Inherits(BehaveInherit.AutoComplete) ? Source.AutoComplete : auto; }
    set
    {
     Inherits(BehaveInherit.AutoComplete, false);
     Set("AutoComplete", ref auto, value);
    }
   }
   private bool ShouldSerializeAutoComplete() { return !Inherits(BehaveInherit.AutoComplete); }
   private void ResetAutoComplete() { Inherits(BehaveInherit.AutoComplete, true); }
  }
 }
}
