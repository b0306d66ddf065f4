/*
 * A RichTextBox subclass that turns URL detection off by default, exposes scroll positions and a
 * line-and-column selection, and swaps content without losing the user's view. BeginUpdate and
 * EndUpdate must be called in pairs. They share the _susp record, which counts the nesting depth
 * and holds the scroll point, selection and redraw state saved by the outermost BeginUpdate.
 * ReplaceText and ReplaceRtf wrap a content change in that pair, so the selection comes back by
 * line and column and the view returns to where it was.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Solvario
    {
    [DesignerCategory("Code")]
    public class FireMemo : RichTextBox
        {
        private const int EM_GETFIRSTVISIBLELINE = 0xCE;
        private const int EM_LINESCROLL          = 0xB6;
        private const int WM_VSCROLL             = 0x115;
        /// <summary>
        /// A selection expressed as line and column pairs. Line -1 marks a position at the very end
        /// of the text, and its column is then 0.
        /// </summary>
        public struct SEL
            {
            public int     StartLine;
            public int     StartChar;
            public int     EndLine;
            public int     EndChar;
            public bool    IsEmpty { get { return StartLine == EndLine && StartChar == EndChar; } }
            }
        /// <summary>
        /// State saved by BeginUpdate. n is the nesting depth, so only the outermost Begin/End pair
        /// saves or restores anything.
        /// </summary>
        protected struct SUSP
            {
            public int     n;
            public bool    redraw;
            public Point   scr;
            public SEL     sel;
            }
        protected SUSP  _susp;
        /// <summary>
        /// Sized to match the system message box font, and used as the control font on Win9x.
        /// </summary>
        public static Font ArialUnicode = new Font("Arial Unicode MS", SystemFonts.MessageBoxFont.SizeInPoints);
        /// <summary>
        /// Picks where EndUpdate scrolls when the saved selection sat at the end of the text: to
        /// the top when true, otherwise to the bottom.
        /// </summary>
        public bool DefaultScrollUp;
        public FireMemo()
            {
			base.DetectUrls = false;
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            if(WinApi.WinVer == WinVer.Win9x)
                Font = ArialUnicode;
            }
        /// <summary>
        /// Converts between the two scroll bar enums by numeric value.
        /// </summary>
        public new ScrollBars ScrollBars { get { return (ScrollBars)base.ScrollBars; } set { base.ScrollBars = (RichTextBoxScrollBars)value; } }
        public RichTextBoxScrollBars  RichScrollBars { get { return base.ScrollBars; } set { base.ScrollBars = value; } }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int HScrollPos { get { return WinApi.GetScrollPos(Handle, Orientation.Horizontal); } set { WinApi.SetScrollPos(Handle, Orientation.Horizontal, value, true); } }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int VScrollPos
            {
            // Returns the index of the first visible line, so this is a line number rather than a
            // pixel offset.
            get { return (int)WinApi.SendMessage(this, EM_GETFIRSTVISIBLELINE); }
            set { WinApi.SendMessage(this, EM_LINESCROLL, 0, value - VScrollPos); }
            }
        [DefaultValue(false)]
        public new bool DetectUrls { get { return base.DetectUrls; } set { base.DetectUrls = value; } }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SEL Selection
            {
            get
                {
                // A position equal to TextLength is reported as line -1 rather than as a real
                // line. This keeps a caret at the end of the text at the end after the text grows.
                var n = TextLength;
                var i = SelectionStart;
                var k = i + SelectionLength;
                var li = i == n ? -1 : GetLineFromCharIndex(i);
                var lk = k == n ? -1 : GetLineFromCharIndex(k);
                var ci = li < 0 ? 0 : i - GetFirstCharIndexFromLine(li);
                var ck = lk < 0 ? 0 : k - GetFirstCharIndexFromLine(lk);
                return new SEL { StartLine = li, StartChar = ci, EndLine = lk, EndChar = ck };
                }
            set
                {
                var n = TextLength;
                var t = GetLineFromCharIndex(n);
                var l1 = value.StartLine < 0 ? -1 : Math.Min(value.StartLine, t);
                var l2 = value.EndLine < 0 ? -1 : Math.Min(value.EndLine, t);
                var i = l1 <  0 ? n : l1 > t ? n : Math.Min(GetFirstCharIndexFromLine(l1) + value.StartChar, l1 == t ? n : GetFirstCharIndexFromLine(l1+1)-1);
                var k = l2 <  0 ? n : l2 > t ? n : Math.Min(GetFirstCharIndexFromLine(l2) + value.EndChar,   l2 == t ? n : GetFirstCharIndexFromLine(l2+1)-1);
                Select(i, k-i);
                }
            }
        public void BeginUpdate()
            {
            // Nested calls only raise the counter; the outermost call saves the state.
            if(_susp.n++ > 0) return;
            // Saving the scroll point and suppressing redraw need a window handle and version 5 or
            // later. Otherwise only the selection is saved.
            if((int)WinApi.WinVer >= 5 && IsHandleCreated)
                {
                WinApi.SendMessage(this, WinApi.EM_GETSCROLLPOS, 0, ref _susp.scr);
                // The assignment is deliberate. Redraw is switched off only for a visible control,
                // and the flag tells EndUpdate whether to switch it back on.
                if(_susp.redraw = Visible)
                    WinApi.SendMessage(this, WinApi.WM_SETREDRAW, 0, IntPtr.Zero);
                }
            _susp.sel = Selection;
            }
        public void EndUpdate(bool pos)
            {
            // Only the call that brings the depth back to zero restores the state.
            if(--_susp.n > 0) return;
            if((int)WinApi.WinVer >= 5 && IsHandleCreated)
                {
                if(pos) Selection = _susp.sel;
                // When the saved selection was at the end of the text, the view jumps to the top
                // or bottom instead of the old scroll point. 6 and 7 are the standard
                // scroll-to-top and scroll-to-bottom codes.
                if(pos && _susp.sel.EndLine < 0)
                    WinApi.SendMessage(this, WM_VSCROLL, DefaultScrollUp ? 6 : 7);
                else
                    WinApi.SendMessage(this, WinApi.EM_SETSCROLLPOS, 0, ref _susp.scr);
                if(_susp.redraw)
                    {
                    WinApi.SendMessage(this, WinApi.WM_SETREDRAW, 1, IntPtr.Zero);
                    // Repaints whatever changed while redraw was off.
                    Invalidate();
                    }
                }
            else
                {
                // On this path nothing is restored unless pos is set. ScrollToCaret stands in for
                // scrolling to the bottom.
                if(!pos) return;
                Selection = _susp.sel;
                if(_susp.sel.EndLine < 0 && !DefaultScrollUp)
                    ScrollToCaret();
                }
            }
        public void ReplaceText(string text)
            {
            BeginUpdate();
            Text = text;
            EndUpdate(true);
            }
        public void ReplaceRtf(string rtf)
            {
            BeginUpdate();
            Rtf = rtf;
            EndUpdate(true);
            }
        }
}
