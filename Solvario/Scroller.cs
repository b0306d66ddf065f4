/*
 * A container control that arranges its visible children in equal-width columns and stacks them in
 * rows. The user scrolls the rows vertically with the wheel or by dragging with the left button.
 * The layout engine places children from the offset hscroll and derives range, the largest allowed
 * offset, from the content height. HScrollPos clamps to that range and runs the layout again. A
 * single shared message filter sends wheel messages to the Scroller the mouse last entered, so the
 * wheel works without focus.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Layout;

namespace Solvario
{
    [DesignerCategory("Code")]
    public class Scroller : Control
    {
        /// <summary>
        /// A singleton that captures wheel messages for the active Scroller. The base's Enabled
        /// flag marks a recent wheel turn. If the mouse leaves during that time, only fading is
        /// set, and OnTick releases the hook later, so a scroll in progress is not cut off at an
        /// edge.
        /// </summary>
        private class MouseWheelHook : GuiTimer, IMessageFilter // Hooked
        {
            internal static MouseWheelHook It = new MouseWheelHook();

            private Scroller active;
            private bool fading;

            internal MouseWheelHook() : base(500) { }

            public Scroller Active
                {
                get { return active; }
                set
                    {
                    fading = false;
                    Enabled = false;
                    // The filter is added only when going from no active control to one, and
                    // removed only when going back to none, so it is registered at most once.
                    if(active == value) return;
                    if(active != null && value == null) Application.RemoveMessageFilter(this);
                    if(value != null && active == null) Application.AddMessageFilter(this);
                    active = value;
                    }
                }
            public void Unhook(Scroller who, bool force)
                {
                if(active != who) return;
                if(force || !Enabled)
                    Active = null;
                else fading = true;
                }

            protected override void OnTick(EventArgs e)
                {
                Enabled = false;
                if(fading)
                    Active = null;
                }
            public bool PreFilterMessage(ref Message m)
                {
                if(m.Msg != WinApi.WM_MOUSEWHEEL) return false;
                if(active == null) return false;
                if(active.range <= 0) return false;
                // The wheel delta sits in the high word of WParam. Because + binds tighter than
                // >>, this shifts by 18, which keeps the sign and divides the delta by 4. One
                // notch forward (120) moves 30 pixels toward the top.
                active.HScrollPos -= (int)(long)(IntPtr)m.WParam >> 16+2;
                Enabled = true;
                // Returning true consumes the message, so no other control also scrolls.
                return true;
                }
            }
        private class Engine : LayoutEngine // Layout
        {
            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
                {
                var gr = (Scroller)container;
                var rect = gr.ClientRectangle;
                var Padding = gr.Padding;
                var space = gr.Space;
                // Repeats when the offset exceeds the newly computed range, for example after
                // children shrank. The second pass then lays out with the clamped offset.
                for(;;)
                    {
                    int left = Padding.Left + rect.Left;
                    int top = Padding.Top + rect.Top - gr.hscroll;
                    int xleft = left, col=0;
                    int max = 0;
                    int width = rect.Width - Padding.Horizontal;
                    int columns = gr.maxCols;
                    int minWidth = gr.minWidth;
                    int Height = gr.uniHeight;

                    // No more space - choose a ssmaller count
                    while(columns > 1 && (columns * (minWidth + space.Width) - space.Width) > width)
                        columns--;

                    // The column width after spacing. Leftover pixels are counted in toppos, and
                    // each of the first toppos columns pushes later columns one pixel right.
                    // Example: width 411, spacing 8 and 2 columns give dx = 419/2 - 8 = 201 and
                    // toppos = 411 - 410 = 1.
                    int dx = (width+space.Width)/columns - space.Width;
                    int toppos = width - (columns * (dx + space.Width) - space.Width);

                    // Set position & size, calculate columns
                    foreach(Control ctrl in gr.Controls)
                        {
                        if(!ctrl.Visible) continue;
                        // A SameHeight above zero forces every child's height; otherwise each
                        // child keeps its own.
                        ctrl.SetBounds(xleft, top, dx, Height > 0 ? Height : ctrl.Height);
                        max = Math.Max(max, ctrl.Height);
                        xleft += dx + space.Width;
                        if(col < toppos)
                            xleft++;
                        col++;
                        // When a row is full, go back to the left edge and move down by the
                        // tallest child plus the vertical spacing.
                        if(col >= columns)
                            {
                            col = 0;
                            xleft = left;
                            top += max + space.Height;
                            max = 0;
                            }
                        }
                    // Leaves top at the content bottom. It drops the spacing added after a
                    // complete last row, or adds the height of a partial one.
                    if(col == 0)
                        top -= space.Height;
                    else
                        top += max;
                    // top already had hscroll subtracted, so adding it back gives the content
                    // height, and the visible height is taken off. Content ending at 900 in a
                    // 300-pixel control gives range 600.
                    gr.Range = gr.hscroll + top - gr.Height;
                    if(gr.hscroll <= gr.range)
                        break;
                    gr.hscroll = gr.range;
                    }
                // Asks the parent to lay out again only when AutoSize is on.
                return gr.AutoSize;
                }
            }
            /// <summary>
            /// One engine instance serves all Scrollers, since it keeps no state of its own.
            /// </summary>
            private static LayoutEngine engine = new Engine();
        /// <summary>
        /// hscroll is the vertical offset subtracted from every row's top; range is its largest
        /// allowed value.
        /// </summary>
        protected int hscroll, range;
        public          override LayoutEngine LayoutEngine { get { return engine; } }

        public Scroller()
            {
            DoubleBuffered = true;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            }

        /* Layout options */

        private int minWidth = 200;
        [DefaultValue(200)]
        public int MinWidth     { get { return minWidth; } set { if(minWidth == value) return; minWidth = value; if(IsHandleCreated) PerformLayout(this, nameof(MinWidth)); } }

        private Size space = new Size(8, 8);
        [DefaultValue(typeof(Size), "8; 8")]
        public Size Space       { get { return space; } set { if(space == value) return; space = value; if(IsHandleCreated) PerformLayout(this, nameof(Space)); } }

        private int maxCols = 1;
        [DefaultValue(1)]
        public int MaxColumns   { get { return maxCols; } set { if(maxCols == value) return; maxCols = value; if(IsHandleCreated) PerformLayout(this, nameof(MaxColumns)); } }

        private int uniHeight = -1;
        [DefaultValue(-1)]
        public int SameHeight   { get { return uniHeight; } set { if(uniHeight == value) return; uniHeight = value; if(IsHandleCreated) PerformLayout(this, "SameHight"); } }

        /* Control settings */

        [DefaultValue(0)]
        public int HScrollPos
            {
            get { return hscroll; }
            set
                {
                // Clamped to 0..range, so a request past either end stops at that end.
                value = Math.Max(0, Math.Min(range, value));
                if(hscroll == value) return;
                hscroll = value;
                // Update paints at once, so wheel and drag scrolling follow the input without
                // delay.
                if(IsHandleCreated) { PerformLayout(this, nameof(Scroll)); Update(); }
                if(Scroll != null) Scroll(this, EventArgs.Empty);
                }
            }
        public int Range
            {
            get { return range; }
            protected set
                {
                // Content that fits gives a negative value, stored as 0, which turns off wheel and
                // drag scrolling.
                if(value < 0) value = 0;
                if(range == value) return;
                range = value;
                if(Scroll != null) Scroll(this, EventArgs.Empty);
                }
            }
        public bool Hooked
            {
            get { return MouseWheelHook.It.Active == this; }
            set
                {
                // Hooking is refused while there is nothing to scroll. Unhooking waits for the
                // fade delay.
                if(value)
                    { if(range>0) MouseWheelHook.It.Active = this; }
                else MouseWheelHook.It.Unhook(this, false);
                }
            }
        protected override void Dispose(bool disposing)
            {
            // Forced, so the shared hook never keeps a disposed control active.
            MouseWheelHook.It.Unhook(this, true);
            base.Dispose(disposing);
            }
        protected override void OnMouseEnter(EventArgs e)
            {
            if(range > 0) MouseWheelHook.It.Active = this;
            base.OnMouseEnter(e);
            }
        protected override void OnMouseLeave(EventArgs e)
            {
            MouseWheelHook.It.Unhook(this, false);
            base.OnMouseLeave(e);
            }

        /* Smooth scrolling */
        public event EventHandler Scroll;
        /// <summary>
        /// int.MinValue marks that no left-button drag is in progress.
        /// </summary>
        private Point start = new Point(int.MinValue, int.MinValue);
        protected override void OnMouseDown(MouseEventArgs e)
            {
            start = (e.Button == MouseButtons.Left)
                ?   e.Location
                :   new Point(int.MinValue, int.MinValue)
                ;
            base.OnMouseDown(e);
            }
        protected override void OnMouseUp(MouseEventArgs e)
            {
            start = new Point(int.MinValue, int.MinValue);
            base.OnMouseUp(e);
            }
        protected override void OnMouseMove(MouseEventArgs e)
            {
            if(range > 0 && start.X != int.MinValue && start != e.Location)
                {
                // Dragging up raises the offset, so the content follows the pointer. start moves
                // each time, so each step counts only the new distance.
                HScrollPos = hscroll + (start.Y - e.Location.Y);
                start = e.Location;
                }
            base.OnMouseMove(e);
            }

        }
}
