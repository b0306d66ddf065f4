/*
 * A ProgressBar that either lets the native control draw the bar or paints it itself, and overlays
 * a label built from Text, a formatted percentage and an optional right-hand ExtraText. Each range
 * or position message passing through WndProc recomputes progress as a percent and as a 0..1024
 * "kilo" fraction and clears the cached label strings. A Win32 timer moves marqueeCounter, either
 * easing it toward kilo or cycling it for marquee mode, and OnPaint sizes or places the bar from
 * that counter. Refresh re-reads the style, resets the counter and caches, and restarts the timer.
 */
namespace Solvario {
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

[DesignerCategory("Code")]
[ToolboxBitmap(typeof(ProgressLabel), "Fire.img.progress")]
[PropsAttribute("Text,BackColor,Size,Style")]
public class ProgressLabel : ProgressBar {

  /// <summary>
  /// kilo is progress scaled to 0..1024 and percent to 0..100; e.g. Minimum 0, Maximum 200, Value
  /// 50 gives kilo 256 and percent 25.
  /// </summary>
  private int kilo, percent;
  /// <summary>
  /// percentString and progressString are caches that are rebuilt lazily once set back to null;
  /// extraText holds null rather than an empty string.
  /// </summary>
  protected string text, percentString, progressString, extraText;
  /// <summary>
  /// In fill modes this is the drawn fill in kilo units, trailing kilo during animation; in Marquee
  /// mode it is a cycle position wrapping at MarqueeRestart.
  /// </summary>
  protected int marqueeCounter;
  /// <summary>
  /// True while the timer with progressTimerId is set, so SetTimer and KillTimer are each issued
  /// only once.
  /// </summary>
  private bool timer;
  protected const int progressTimerId = 7;
  private const int WM_PAINT = 0x000F;
  private const int PBM_SETRANGE = 0x0401, PBM_SETPOS = 0x0402, PBM_SETRANGE32 = 0x0406;
  protected ProgressStyle style = ProgressStyle.Default;

  public ProgressLabel() {
    SetStyle(
      ControlStyles.UserPaint |
      ControlStyles.SupportsTransparentBackColor |
      ControlStyles.CacheText,
      true);
    DoubleBuffered = true;
  }

  [Category("Appearance")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  public ProgressStyle Style {
    // A style owned by another control is copied with this control as owner, so callers can edit
    // the returned style without affecting the other control.
    get {
      if (style.Owner != this)
        style = new ProgressStyle(this, style);
      return style;
    }
    // Styles that are null, identical or already owned elsewhere are ignored; an owned style takes
    // the new one as its Source instead of being replaced.
    set {
      if (style == value || value == null || value.Owner != null)
        return;
      if (style.Owner == this) {
        style.Source = value;
      }
      else {
        style = value;
      }
      Refresh();
    }
  }
  /// <summary>
  /// Value is assigned last so it is checked against the new Minimum and Maximum.
  /// </summary>
  public void Update(int value, int min, int max, ProgressStyle style, string text) {
    this.Maximum = max;
    this.Minimum = min;
    this.Value = value;
    this.Style = style;
    this.Text = text;
  }
  public void Update(int value, int min, int max, ProgressStyle style) {
    this.Maximum = max;
    this.Minimum = min;
    this.Value = value;
    this.Style = style;
  }
  public void Update(int value, int min, int max) {
    this.Maximum = max;
    this.Minimum = min;
    this.Value = value;
  }
  
  /// <summary>
  /// Without force, no timer runs for native rendering, for Label mode, or in fill modes whose
  /// counter has already reached kilo. A speed of zero or less skips animation by jumping the
  /// counter straight to kilo.
  /// </summary>
  protected void StartTimer(bool force) {
    if (timer)
      return;
    int speed;
    if (!force) {
      if (style.Render == 0)
        return;
      ProgressMode mode = style.Mode;
      if (mode == ProgressMode.Label)
        return;
      if (mode < ProgressMode.Marquee && marqueeCounter == kilo)
        return;
    }
    speed = style.AnimationSpeed;
    if (speed <= 0) {
      marqueeCounter = kilo;
      return;
    }
    WinApi.SetTimer(Handle, progressTimerId, speed, IntPtr.Zero);
    timer = true;
  }
  protected void StopTimer() {
    if (!timer)
      return;
    WinApi.KillTimer(Handle, progressTimerId);
    timer = false;
  }
  /// <summary>
  /// Clearing progressString makes the first paint rebuild the label.
  /// </summary>
  protected override void OnCreateControl() {
    StartTimer(false);
    progressString = null;
    base.OnCreateControl();
  }
  /// <summary>
  /// The timer belongs to the window handle, so it is killed while the handle still exists.
  /// </summary>
  protected override void DestroyHandle() {
    StopTimer();
    base.DestroyHandle();
  }
  
  /// <summary>
  /// Format placeholders are {0} percent, {1} the control's Value, {2} Maximum - Minimum and {3}
  /// kilo.
  /// </summary>
  protected virtual string FormatPercentString(string format, int percent, int value, int range, int kilo) {
    return string.Format(format, percent, Value, Maximum - Minimum, kilo);
  }
  protected string ProgressString {
    get {
      if (progressString == null) {
        progressString = Text;
        string format = style.PercentFormat;
        // A percent part is only added in modes below Marquee with a non-empty PercentFormat; e.g.
        // Text "Copying" and percent "45%" give "Copying: 45%", and empty Text gives just "45%".
        if (style.Mode < ProgressMode.Marquee && format.Length > 0) {
          if (percentString == null)
            percentString = FormatPercentString(format, percent, Value, Maximum - Minimum, kilo);
          progressString = progressString.Length == 0 ? percentString :
            string.Format("{0}: {1}", progressString, percentString);
        }
      }
      return progressString;
    }
  }
  public override void Refresh() {
    StopTimer();
    percentString = null;
    progressString = null;
    // Resetting the counter makes a custom-drawn fill animate up from empty again.
    marqueeCounter = 0;
    // User painting is on whenever this class draws the bar (custom render or Label mode and
    // beyond); otherwise the native Style is taken from the mode's numeric value.
    SetStyle(ControlStyles.UserPaint, style.Render != 0 || (style.Mode >= ProgressMode.Label));
    base.MarqueeAnimationSpeed = style.AnimationSpeed;
    base.Style = style.Render != 0 || style.Mode >= ProgressMode.Label ? 
      ProgressBarStyle.Blocks : (ProgressBarStyle)style.Mode;
    StartTimer(false);
    base.Refresh();
  }
  protected override void WndProc(ref Message m) {
    uint range, val;
    switch (m.Msg) {
      case PBM_SETRANGE:
      case PBM_SETPOS:
      case PBM_SETRANGE32:
        range = (uint)(Maximum - Minimum);
        val = (uint)(Value - Minimum);
        // Large ranges are shifted down by 10 bits first so val << 10 still fits in a uint; e.g.
        // range 0x400000 becomes 0x1000.
        if (range >= 0x400000) {
          val >>= 10;
          range >>= 10;
        }
        kilo = (int)(range == 0 ? 0 : (val << 10) / range);
        percent = (int)(range == 0 ? 0 : val * 100 / range);
        percentString = null;
        progressString = null;
        StartTimer(false);
        Invalidate();
        base.WndProc(ref m);
        return;
      case WM_PAINT:
        // With native rendering and a non-empty label, the native control paints first and the
        // label is then drawn over it through OnPaint. Because Render is 0, OnPaint draws no bar,
        // so only ForeColor text appears.
        if (ProgressString.Length > 0 && style.Render == 0 && style.Mode != ProgressMode.Label) {
          // Invalidating first makes the native paint cover the whole client area beneath the
          // overlay.
          Invalidate();
          DefWndProc(ref m);
          using (Graphics graphics = CreateGraphics()) {
            using (PaintEventArgs e = new PaintEventArgs(graphics, ClientRectangle)) {
              OnPaint(e);
            }
          }
          return;
        }
        break;
      case WinApi.WM_TIMER:
        // Only this class's timer is consumed, and only for custom rendering; other timer messages
        // go to the native control.
        if (style.Render != 0 && m.WParam == (IntPtr)progressTimerId) {
          OnTimer(EventArgs.Empty);
          return;
        }
        break;
    }
    base.WndProc(ref m);
  }
  /// <summary>
  /// Fill modes ease toward kilo by a quarter of the remaining gap plus 4, capped at 50, snapping
  /// and stopping within 5. E.g. kilo 512 from 500 steps to 507, then 512, then stops. A kilo below
  /// the counter snaps down at once.
  /// </summary>
  protected virtual void OnTimer(EventArgs e) {
    if (style.Mode == ProgressMode.Marquee) {
      if (++marqueeCounter >= style.MarqueeRestart)
        marqueeCounter = 0;
    }
    else {
      if (kilo < (marqueeCounter + 5)) {
        marqueeCounter = kilo;
        StopTimer();
      }
      else
        marqueeCounter += Math.Min(50, 4 + ((kilo - marqueeCounter) >> 2));
    }
    Invalidate();
  }
  protected override void OnPaintBackground(PaintEventArgs e) {
    // With theme rendering the themed empty track is drawn in place of the normal background.
    if (style.Render == ProgressRender.Theme && ProgressBarRenderer.IsSupported) {
      ProgressBarRenderer.DrawHorizontalBar(e.Graphics, ClientRectangle);
      return;
    }
    base.OnPaintBackground(e);
  }
  protected override void OnPaint(PaintEventArgs e) {
    Graphics g = e.Graphics;
    Rectangle client = ClientRectangle;
    Rectangle bounds = client;
    Rectangle barBounds = new Rectangle(client.Left, client.Top, 0, client.Height);
    Color barColor = style.BarColor;
    ProgressMode mode = style.Mode;
    ProgressRender render = style.Render;
    // Theme rendering falls back to Custom where visual styles are unavailable.
    if (render == ProgressRender.Theme && !ProgressBarRenderer.IsSupported)
      render = ProgressRender.Custom;
    if (render != 0) {
      // Styles above Theme draw their own rounded frame and fill, then shrink the bar area by 1px
      // for each visible border plus InnerSpace.
      if (render > ProgressRender.Theme) {
        if (render != ProgressRender.Clean)
          g.SmoothingMode = SmoothingMode.AntiAlias;
        Border outerBorder, innerBorder;
        Color outerColor, innerColor, fillColor;
        outerBorder = style.OuterBorder;
        innerBorder = style.InnerBorder;
        outerColor = style.OuterColor;
        innerColor = style.InnerColor;
        fillColor = style.FillColor;
        Draw.RoundRect(g, client, 
          outerBorder, outerColor, innerBorder, innerColor, 
          style.OuterRadius, fillColor, style.FillGradient, style.FillSplit);
        if (outerBorder != 0 && outerColor != Color.Transparent)
          bounds.Inflate(-1, -1);
        if (innerBorder != 0 && innerColor != Color.Transparent)
          bounds.Inflate(-1, -1);
        int space = style.InnerSpace;
        bounds.Inflate(-space, -space);
      }
      else if (WinApi.WinVer <= WinVer.NT) {
        bounds.X += 3;
        bounds.Y += 3;
        bounds.Width -= 5;
        bounds.Height -= 5;
      }
      else
        bounds.Inflate(-1, -1);
    }
    if (render != 0) {
      if (mode != ProgressMode.Marquee)
      {
        // Fill width is counter/1024 of the area; e.g. counter 512 and width 200 give 100px.
        barBounds = new Rectangle(bounds.Left, bounds.Top, (marqueeCounter * bounds.Width) >> 10, bounds.Height);
      } else {
        int m = marqueeCounter;
        // The counter is folded into a triangle wave over 0..restart, where restart is half of
        // MarqueeRestart. With MarqueeRestart 400, counter 0, 100, 200, 300 maps to 100, 200, 100,
        // 0, so the bar moves centre, right end, centre, left end.
        int restart = style.MarqueeRestart >> 1;
        int restartDiv2 = restart >> 1;
        if (m > restartDiv2)
          m = restart - m;
        if (m < -restartDiv2)
          m = -restart - m;
        m += restartDiv2;
        int w = bounds.Width;
        int d = style.MarqueeLeave;
        int bw = style.MarqueeWidth;
        // Positive MarqueeLeave and MarqueeWidth are percentages of the width and negative ones
        // are pixels. The leave margin is capped at two thirds of the width and split between both
        // ends, and a zero width uses the bar height.
        d = Math.Min(w * 2 / 3, d > 0 ? w * d / 100 : -d);
        w -= d;
        bw = bw > 0 ? w * bw / 100 : bw < 0 ? -bw : bounds.Height;
        if (render == ProgressRender.Theme && WinApi.WinVer <= WinVer.NT) {
          int b = 8, s = 2, bs = b + s;
          // Themed chunks on NT-era systems are 8px with 2px gaps, so the width is rounded up to
          // whole chunks minus the last gap; e.g. 25 becomes 28.
          bw = (((bw + bs - 1) / bs) * bs) - s;
        }
        w -= bw;
        barBounds = new Rectangle(bounds.Left + d / 2 + (w * m / restart), bounds.Top, bw, bounds.Height);
      }
      if (barBounds.Width > 0) {
        if (render == ProgressRender.Theme) {
          ProgressBarRenderer.DrawHorizontalChunks(g, barBounds);
        } else if (mode != ProgressMode.Label) {
          Border barBorder = style.BarBorder;
          float barRadius = style.BarRadius;
          int barGradient = style.BarGradient;
          int barSplit = style.BarSplit;
          // Blocks of BlockWidth are laid out left to right with BlockSpace gaps, and the last
          // block is clipped at the bar's right edge.
          if (mode == ProgressMode.Blocks && style.BlockSpace > 0) {
            g.SmoothingMode = SmoothingMode.None;
            Rectangle block = new Rectangle(barBounds.Left, barBounds.Top, style.BlockWidth, barBounds.Height);
            if (barBounds.Width > 0) {
              int blockSpace = style.BlockSpace; 
              if (blockSpace <= 0) {
                Draw.RoundRect(g, barBounds, 
                  barBorder, barColor, 
                  0, Color.Transparent, barRadius, 
                  barColor, barGradient, barSplit);
              } else {
                // Plain blocks without border, radius, gradient or split are filled with one solid
                // brush instead of RoundRect.
                if (barBorder == 0 && barRadius <= 0 && barGradient == 0 && barSplit == 0) {
                  using (Brush brush = new SolidBrush(barColor)) {
                    for (; ; ) {
                      if (block.Right > barBounds.Right)
                        block.Width = barBounds.Right - block.X;
                      if (block.Width <= 0)
                        break;
                      g.FillRectangle(brush, block);
                      block.X = block.Right + blockSpace;
                    }
                  }
                }
                else {
                  for (; ; ) {
                    if (block.Right > barBounds.Right)
                      block.Width = barBounds.Right - block.X;
                    if (block.Width <= 0)
                      break;
                    Draw.RoundRect(g, block, 
                      barBorder, barColor, 
                      0, Color.Transparent, barRadius, 
                      barColor, barGradient, barSplit);
                    block.X = block.Right + blockSpace;
                  }
                }
              }
            }
          }
          else {
            if (render != ProgressRender.Clean)
              g.SmoothingMode = SmoothingMode.AntiAlias;
            Draw.RoundRect(g, barBounds, 
              barBorder, barColor, 
              0, Color.Transparent, barRadius, 
              barColor, barGradient, barSplit);
          }
        }
      }
    }
    g.SmoothingMode = SmoothingMode.None;
    // The progressString field is filled because WndProc reads ProgressString at the start of
    // every WM_PAINT.
    if (extraText != null || (progressString != null && (progressString.Length > 0))) {
      Rectangle textRect = new Rectangle(client.Left, client.Top, client.Width, client.Height);
      Region clip = g.Clip;
      Color foreColor, barForeColor, blurColor, barBlurColor;
      foreColor = style.ForeColor;
      barForeColor = style.BarForeColor;
      Font font = style.Font;
      if (font == null)
        font = Font;
      Rectangle barRect = new Rectangle(barBounds.Left, client.Top, barBounds.Width, client.Height);
      blurColor = style.BlurColor;
      barBlurColor = style.BarBlurColor;
      byte blurAlpha, barBlurAlpha;
      blurAlpha = style.BlurAlpha;
      barBlurAlpha = style.BarBlurAlpha;
      g.TextRenderingHint = render < ProgressRender.ClearType ? System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit :
        render == ProgressRender.ClearType ? System.Drawing.Text.TextRenderingHint.ClearTypeGridFit : System.Drawing.Text.TextRenderingHint.AntiAlias;
      // With ExtraText present, the main text loses horizontal centering so it does not collide
      // with the right-aligned ExtraText.
      TextFormatFlags flagsCenter = (extraText == null ? 
          TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter : 
          TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
      TextFormatFlags flagsRight = TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
      StringFormat formatCenter = Draw.sfCenterElli;
      StringFormat formatRight = Draw.sfRight;
      HorizontalAlignment align = style.Align;
      if (align == HorizontalAlignment.Left) {
        flagsCenter = TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter;
        formatCenter = Draw.sfEllipsis;
      }
      else if (align == HorizontalAlignment.Right) {
        flagsCenter = TextFormatFlags.EndEllipsis | TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
        formatCenter = Draw.sfRightElli;
        flagsRight = TextFormatFlags.VerticalCenter;
        formatRight = Draw.sfLeft;
      }
      if (barRect.Width > 0) {
        // Only if the bar and non-bar blur settings differ is a separate blur drawn clipped to the
        // bar. The bar is then excluded so the general blur only lands outside it.
        if (blurColor != barBlurColor || blurAlpha != barBlurAlpha) {
          if (barBlurAlpha > 0 && barBlurColor != Color.Transparent) {
            g.SetClip(barRect, CombineMode.Intersect);
            if (progressString != null) {
              if (FireButton.UseTextRenderer) {
                Draw.Blur(g, progressString, font, Color.FromArgb(barBlurAlpha, barBlurColor), textRect, flagsCenter);
              }
              else {
                Draw.Blur(g, progressString, font, Color.FromArgb(barBlurAlpha, barBlurColor), textRect, formatCenter);
              }
            }
            if (extraText != null) {
              if (FireButton.UseTextRenderer) {
                Draw.Blur(g, extraText, font, Color.FromArgb(barBlurAlpha, barBlurColor), textRect, flagsRight);
              }
              else {
                Draw.Blur(g, extraText, font, Color.FromArgb(barBlurAlpha, barBlurColor), textRect, formatRight);
              }
            }
            g.Clip = clip;
          }
          g.SetClip(barRect, CombineMode.Exclude);
        }
      }
      // Halo passes come before the text so the glyphs are drawn on top of them.
      if (blurAlpha > 0 && blurColor != Color.Transparent) {
        if (progressString != null) {
          if (FireButton.UseTextRenderer) {
            Draw.Blur(g, progressString, font, Color.FromArgb(blurAlpha, blurColor), textRect, flagsCenter);
          }
          else {
            Draw.Blur(g, progressString, font, Color.FromArgb(blurAlpha, blurColor), textRect, formatCenter);
          }
        }
        if (extraText != null) {
          if (FireButton.UseTextRenderer) {
            Draw.Blur(g, extraText, font, Color.FromArgb(blurAlpha, blurColor), textRect, flagsRight);
          }
          else {
            Draw.Blur(g, extraText, font, Color.FromArgb(blurAlpha, blurColor), textRect, formatRight);
          }
        }
      }
      g.Clip = clip;
      // Text over the filled bar uses BarForeColor, clipped to the bar, and the bar is then
      // excluded so the ForeColor pass only colours the rest.
      if (barRect.Width > 0 && foreColor != barForeColor) {
        g.SetClip(barRect, CombineMode.Intersect);
        if (FireButton.UseTextRenderer) {
          if (progressString != null) {
            TextRenderer.DrawText(g, progressString, font, textRect, barForeColor, flagsCenter);
          }
          if (extraText != null) {
            TextRenderer.DrawText(g, extraText, font, textRect, barForeColor, flagsRight);
          }
        } else {
          using (Brush brush = new SolidBrush(barForeColor)) {
            if (progressString != null) {
              g.DrawString(progressString, font, brush, textRect, formatCenter);
            }
            if (extraText != null) {
              g.DrawString(extraText, font, brush, textRect, formatRight);
            }
          }
        }
        g.Clip = clip;
        g.SetClip(barRect, CombineMode.Exclude);
      }
      if (FireButton.UseTextRenderer) {
        if (progressString != null) {
          TextRenderer.DrawText(g, progressString, font, textRect, foreColor, flagsCenter);
        }
        if (extraText != null) {
          TextRenderer.DrawText(g, extraText, font, textRect, foreColor, flagsRight);
        }
      } else {
        using (Brush brush = new SolidBrush(foreColor)) {
          if (progressString != null) {
            g.DrawString(progressString, font, brush, textRect, formatCenter);
          }
          if (extraText != null) {
            g.DrawString(extraText, font, brush, textRect, formatRight);
          }
        }
      }
      g.Clip = clip;
    }
    base.OnPaint(e);
  }
  [Browsable(false)]
  [Category("Behavior")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public int Percent {
    get {
      return percent;
    }
    set {
      // Ranges above 0x2800000 are divided by 100 before multiplying so the product fits in a
      // uint; e.g. range 0..1000 with Percent 30 sets Value 300.
      uint range = (uint)(Maximum - Minimum), val = (uint)value;
      Value = Minimum + (int)(range > 0x2800000 ? (range / 100) * val : (range * val) / 100);
    }
  }
  [Browsable(false)]
  [Category("Behavior")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public int Kilo {
    get {
      return kilo;
    }
    set {
      // Same idea in kilo units, dividing by 1024 first for large ranges; e.g. range 0..2048 with
      // Kilo 512 sets Value 1024.
      uint range = (uint)(Maximum - Minimum), val = (uint)value;
      Value = Minimum + (int)(range > 0x400000 ? ((range >> 10) * val) : ((range * val) >> 10));
    }
  }
  [Browsable(true)]
  public override string Text {
    get {
      if (text == null)
        text = base.Text;
      return text;
    }
    // Null becomes empty, and a change clears the cached label so the next paint rebuilds it.
    set {
      if (value == null)
        value = string.Empty;
      if (text == value)
        return;
      base.Text = text = value;
      progressString = null;
      Invalidate();
    }
  }
  public string ExtraText {
    get {
      return extraText ?? "";
    }
    // Empty input is stored as null, which the painting code treats as no extra text; the getter
    // turns null back into "".
    set {
      if (value == null)
        value = "";
      if (value.Length == 0)
        value = null;
      if (value == extraText)
        return;
      extraText = value;
      Invalidate();
    }
  }
   [Browsable(true)]
   public override Font Font {
     get {
       return base.Font;
     }
     set {
       base.Font = value;
     }
   }
   [Browsable(false)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [EditorBrowsable(EditorBrowsableState.Never)]
   public new int MarqueeAnimationSpeed {
     // Reads return the style's speed; Refresh copies that speed onto the base property.
     get {
       return style.AnimationSpeed;
     }
     set {
       base.MarqueeAnimationSpeed = value;
     }
   }
}

}
