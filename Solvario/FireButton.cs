namespace Solvario {
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

/// <summary>
/// Custom painted button with a ButtonStyle (normal, Hover, Press, Focus, Disabled), an optional
/// label beside or above the button face, and check/radio behaviour.
/// </summary>
[DesignerCategory("Code")]
public class FireButton : Control, ILangAware {

  /// <summary>Where the label sits relative to the button face.</summary>
  public enum Position { Top, Right }

  /// <summary>Text is drawn by TextRenderer (GDI) instead of Graphics.DrawString (GDI+).</summary>
  public static bool UseTextRenderer;

  protected ButtonStyle style = ButtonStyle.Default;
  string enText, czText, label;
  bool check, checking, over, down;
  FireButton nextRadio, nextCheck;
  Position lpos;
  int lpad;
  float lsplit;

  public FireButton() {
    SetStyle(
      ControlStyles.UserPaint |
      ControlStyles.AllPaintingInWmPaint |
      ControlStyles.OptimizedDoubleBuffer |
      ControlStyles.ResizeRedraw |
      ControlStyles.SupportsTransparentBackColor,
      true);
    // Clicks are raised by OnMouseUp, only for a press that started on the button face.
    SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, false);
  }

  [Category("Appearance")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  public ButtonStyle Style {
    // As in ProgressLabel: reading gives a style owned by this button, so edits reach only it.
    get {
      if (style.Owner != this)
        style = new ButtonStyle(this, style);
      return style;
    }
    set {
      if (style == value || value == null || value.Owner != null)
        return;
      if (style.Owner == this)
        style.Source = value;
      else
        style = value;
      Invalidate();
    }
  }

  #region Text, language, label

  [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public override string Text {
    get { return base.Text; }
    // Setting Text replaces both language variants with the same string.
    set { base.Text = czText = enText = value; }
  }
  [DefaultValue("")]
  public string CzText {
    get { return czText; }
    set {
      if (value == czText) return;
      czText = value;
      if (Lang.cz) base.Text = czText;
    }
  }
  [DefaultValue("")]
  public string EnText {
    get { return enText; }
    set {
      if (value == enText) return;
      enText = value;
      if (!Lang.cz) base.Text = enText;
    }
  }
  public bool LangRecursiveNotify { get { return false; } }
  public virtual void OnLangChanged(object sender, EventArgs e) {
    base.Text = Lang.cz ? czText : enText;
  }
  protected override void OnTextChanged(EventArgs e) {
    Invalidate();
    base.OnTextChanged(e);
  }

  /// <summary>Caption drawn outside the button face (see LabelPosition, SetLabelWidth).</summary>
  [DefaultValue("")]
  public string Label {
    get { return label ?? ""; }
    set {
      if (value == label) return;
      label = value;
      Invalidate();
    }
  }
  [DefaultValue(Position.Top)]
  public Position LabelPosition {
    get { return lpos; }
    set {
      if (value == lpos) return;
      lpos = value;
      Invalidate();
    }
  }
  /// <summary>
  /// The label takes split of the client width (Right) or height (Top) less pad, and pad separates
  /// it from the button face; split 0 gives the whole client area to the button.
  /// </summary>
  public void SetLabelWidth(int pad, float split) {
    if (pad == lpad && split == lsplit) return;
    lpad = pad;
    lsplit = split;
    Invalidate();
  }
  int LabelSize(int extent) {
    return lsplit <= 0 ? 0 : Math.Max(0, (int)Math.Round((extent - lpad) * lsplit));
  }
  /// <summary>The button face: the client area without the label part.</summary>
  public Rectangle GetButtonRect() {
    Rectangle rc = ClientRectangle;
    if (lpos == Position.Top) {
      int l = LabelSize(rc.Height);
      if (l > 0) { rc.Y += l + lpad; rc.Height -= l + lpad; }
    }
    else {
      int l = LabelSize(rc.Width);
      if (l > 0) rc.Width -= l + lpad;
    }
    return rc;
  }
  Rectangle GetLabelRect() {
    Rectangle rc = ClientRectangle;
    if (lpos == Position.Top) rc.Height = LabelSize(rc.Height);
    else { int l = LabelSize(rc.Width); rc.X = rc.Right - l; rc.Width = l; }
    return rc;
  }

  #endregion

  #region Check, radio

  /// <summary>Checked buttons are drawn pressed.</summary>
  [DefaultValue(false)]
  public bool Checked {
    get { return check; }
    set {
      if (value == check) return;
      check = value;
      // Checking one button of a ring unchecks the others.
      if (value)
        for (FireButton b = Next; b != null && b != this; b = b.Next)
          b.Checked = false;
      Invalidate();
    }
  }
  /// <summary>A click toggles Checked.</summary>
  [DefaultValue(false)]
  public bool Checking {
    get { return checking; }
    set { checking = value; }
  }
  /// <summary>Next button of a radio ring: a click checks this one, the rest of the ring unchecks.</summary>
  [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public FireButton NextRadio {
    get { return nextRadio; }
    set { nextRadio = value; }
  }
  /// <summary>Next button of a check ring: a click toggles this one, at most one of the ring is checked.</summary>
  [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public FireButton NextCheck {
    get { return nextCheck; }
    set { nextCheck = value; }
  }
  FireButton Next { get { return nextRadio ?? nextCheck; } }

  protected override void OnClick(EventArgs e) {
    if (nextRadio != null) Checked = true;
    else if (checking || nextCheck != null) Checked = !check;
    base.OnClick(e);
  }
  /// <summary>Clicks the button as the mouse would (if it can be selected: visible and enabled).</summary>
  public void PerformClick() {
    if (CanSelect) OnClick(EventArgs.Empty);
  }

  #endregion

  #region Mouse, state

  protected override void OnMouseDown(MouseEventArgs e) {
    if (e.Button == MouseButtons.Left) {
      down = true;
      Invalidate();
    }
    base.OnMouseDown(e);
  }
  protected override void OnMouseUp(MouseEventArgs e) {
    bool click = down && e.Button == MouseButtons.Left && GetButtonRect().Contains(e.Location);
    if (e.Button == MouseButtons.Left && down) {
      down = false;
      Invalidate();
    }
    if (click) {
      OnClick(e);
      OnMouseClick(e);
    }
    base.OnMouseUp(e);
  }
  protected override void OnMouseMove(MouseEventArgs e) {
    bool o = GetButtonRect().Contains(e.Location);
    if (o != over) {
      over = o;
      Invalidate();
    }
    base.OnMouseMove(e);
  }
  protected override void OnMouseLeave(EventArgs e) {
    if (over) {
      over = false;
      Invalidate();
    }
    base.OnMouseLeave(e);
  }
  protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
  protected override void OnLostFocus(EventArgs e) { down = false; Invalidate(); base.OnLostFocus(e); }
  protected override void OnEnabledChanged(EventArgs e) { down = over = false; Invalidate(); base.OnEnabledChanged(e); }

  /// <summary>Style of the current state: Disabled, Press (held down or checked), Hover, Focus, else the style.</summary>
  protected virtual ButtonStyle GetStateStyle() {
    if (!Enabled) return style.Disabled;
    if ((down && over) || check) return style.Press;
    if (over || down) return style.Hover;
    if (Focused) return style.Focus;
    return style;
  }

  #endregion

  #region Painting

  protected override void OnPaint(PaintEventArgs e) {
    ButtonStyle st = GetStateStyle();
    if (label != null && label.Length > 0) {
      Rectangle lr = GetLabelRect();
      if (lr.Width > 0 && lr.Height > 0) {
        Font font = st.Font ?? Font;
        e.Graphics.TextRenderingHint = TextHint(st.Render);
        if (UseTextRenderer) TextRenderer.DrawText(e.Graphics, label, font, lr, st.LabelColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
        else Draw.DrawString(e.Graphics, label, font, st.LabelColor, lr, Draw.sfEllipsis);
      }
    }
    Rectangle rc = GetButtonRect();
    PaintButton(e, ref rc, st);
    PaintText(e, rc, st, Text);
    base.OnPaint(e);
  }

  static TextRenderingHint TextHint(ButtonRender render) {
    return render < ButtonRender.ClearType ? TextRenderingHint.SingleBitPerPixelGridFit :
      render == ButtonRender.ClearType ? TextRenderingHint.ClearTypeGridFit : TextRenderingHint.AntiAlias;
  }

  /// <summary>
  /// Paints the button face of the style into rc, and leaves in rc the area inside the borders,
  /// where the text goes.
  /// </summary>
  protected virtual void PaintButton(PaintEventArgs e, ref Rectangle rc, ButtonStyle style) {
    Graphics g = e.Graphics;
    if (rc.Width <= 0 || rc.Height <= 0) return;
    bool pushed = style == this.style.Press, hot = style == this.style.Hover || style == this.style.Focus;
    switch (style.Render) {
    case ButtonRender.System:
      ControlPaint.DrawButton(g, rc, !Enabled ? ButtonState.Inactive : pushed ? ButtonState.Pushed : ButtonState.Normal);
      rc.Inflate(-2, -2);
      return;
    case ButtonRender.Theme:
      ButtonRenderer.DrawButton(g, rc, !Enabled ? PushButtonState.Disabled : pushed ? PushButtonState.Pressed :
        hot ? PushButtonState.Hot : Focused ? PushButtonState.Default : PushButtonState.Normal);
      rc.Inflate(-3, -3);
      return;
    }
    g.SmoothingMode = style.Render == ButtonRender.Clean ? SmoothingMode.None : SmoothingMode.AntiAlias;
    int space = style.OuterSpace;
    rc.Inflate(-space, -space);
    float r = style.OuterRadius;
    Color fill = style.FillColor;
    if (fill.A != 0)
      g.FillRoundRect(fill, rc, r, style.FillGradient, style.FillSplit);
    // Outer, middle and inner border each take a one pixel ring, drawn from the outside in.
    Border b = style.OuterBorder;
    if (b != Border.None) { g.RoundRect(rc, b, style.OuterColor, r); r = Draw.ReduceRadius(g, r, ref rc); }
    b = style.MiddleBorder;
    if (b != Border.None) { g.RoundRect(rc, b, style.MiddleColor, r); r = Draw.ReduceRadius(g, r, ref rc); }
    b = style.InnerBorder;
    if (b != Border.None) { g.RoundRect(rc, b, style.InnerColor, r); Draw.ReduceRadius(g, r, ref rc); }
    g.SmoothingMode = SmoothingMode.None;
  }

  /// <summary>Paints text centred in rc with the style's font, colours, glow and text offset.</summary>
  protected void PaintText(PaintEventArgs e, Rectangle rc, ButtonStyle style, string text) {
    if (text == null || text.Length == 0 || rc.Width <= 0 || rc.Height <= 0) return;
    Graphics g = e.Graphics;
    Font font = style.Font ?? Font;
    Point off = style.TextOffset;
    rc.Offset(off.X, off.Y);
    g.TextRenderingHint = TextHint(style.Render);
    Color blur = style.BlurColor;
    byte alpha = style.BlurAlpha;
    const TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
    if (alpha > 0 && blur != Color.Transparent) {
      if (UseTextRenderer) Draw.Blur(g, text, font, Color.FromArgb(alpha, blur), rc, flags);
      else Draw.Blur(g, text, font, Color.FromArgb(alpha, blur), rc, Draw.sfCenterElli);
    }
    if (UseTextRenderer) TextRenderer.DrawText(g, text, font, rc, style.ForeColor, flags);
    else Draw.DrawString(g, text, font, style.ForeColor, rc, Draw.sfCenterElli);
  }

  #endregion
}

}
