/*
 * Runs a two-panel CAN bus tester: each CanPanel opens a link to a device on a local port and
 * starts a background Task that configures the device's receive filters and polls it for CAN
 * frames. The Task thread queues each batch of received frames in the panel's toproc list under a
 * lock. The UI thread drains that list in process(), keeping a per-identifier history in two
 * 1024-slot rings per MSG, and shows one row per identifier with its raw bytes and decoded
 * J1939/FMS values. A time slider replays any past second of that history, and the two panels can
 * open, close and move their sliders together. Histories can be saved and loaded as a binary .lct
 * file or a CAN LAB text log, and the port, rate and view settings persist in an XML settings
 * file.
 */
namespace Level
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    using Solvario;

    [DesignerCategory("Code")]
    partial class CanbusForm : FireForm
    {
        /// <summary>
        /// Used as the main window title and as the caption of the unsupported-firmware message
        /// box.
        /// </summary>
        public static string VerStr = "Level CAN BUS Tester 6.12";

        /// <summary>
        /// Height of toolbar items; H2 is the width of the narrow buttons and the height of a
        /// Message row. Task.Core also uses CanbusForm.H2 as its limit of 20 read-back polls after
        /// a box write.
        /// </summary>
        const int H = 22;
        const int H2 = 20;

        /// <summary>
        /// The panel's vehicle selects which colorize(V, ...) overloads keep their colors. With Any
        /// every vehicle-specific color applies; with another value, colors meant for a different
        /// vehicle fall back to grey.
        /// </summary>
        public enum V
        {
            Any = 0,
            FMS,
            VW,
            Volvo,
            Toyota,
            Citroen,
            Mercedes,
            Ford,
            NewVW,
        }

        /////////////////////////////////////////////////////////////////////////////////////////////

        static Font fMono = new Font("Courier New", 8);
        /// <summary>
        /// The tool, bold and mono fonts are static and shared by every control of both panels.
        /// </summary>
        static Font fTool = new Font(SystemFonts.MenuFont.FontFamily, 8);
        static Font fBold = new Font(fTool, FontStyle.Bold);

        /// <summary>Displays a single CAN message and allows to configure a Mask/Id combo</summary>
        internal class CanBoxTools : ToolStrip
        {
            /// <summary>
            /// One row of eight acceptance-filter boxes: R reads a box from the device, W writes
            /// it, and the text fields hold mask, id, length and data. The row keeps its own parse
            /// cache, and the owning panel (m) coordinates onebox mode and the Task mailbox.
            /// </summary>
            CanPanel m;
            /// <summary>
            /// Zero-based box index. It is shown plus one in the label and is also the device box
            /// number used by ReadClick and by makecfg when onebox is off.
            /// </summary>
            internal int idx;
            internal ToolStripButton lbl;
            ToolStripButton btRead = new ToolStripButton("R") { Font = fBold, AutoSize = false, Size = new Size(H2, H) };
            ToolStripButton btWrite = new ToolStripButton("W") { Font = fBold, AutoSize = false, Size = new Size(H2, H) };
            /// <summary>
            /// Checked marks a standard 11-bit identifier: boxgot checks it when the extended flag
            /// 0x20000000 is clear, and makecfg then shifts three-digit entries into bits 18 to 28.
            /// </summary>
            ToolStripButton chIDA = new ToolStripButton("A") { Font = fTool, AutoSize = false, Size = new Size(H2, H), CheckOnClick = true }; // istd only
            ToolStripTextBox edMsk = new ToolStripTextBox() { Text = "00000000", Font = fMono, Size = new Size(62, H) };
            ToolStripTextBox edId = new ToolStripTextBox() { Text = "00000000", Font = fMono, Size = new Size(62, H) };
            ToolStripTextBox edLen = new ToolStripTextBox() { Text = "8", Font = fMono, Size = new Size(H2, H) };
            ToolStripTextBox edDta = new ToolStripTextBox() { Text = "0000000000000000", Font = fMono, Size = new Size(120, H) };
            /// <summary>
            /// Dirty flags for the receive (cfg) and transmit (tx) forms of this box. They start
            /// true so the first makecfg call parses the fields, and any edit sets both again.
            /// </summary>
            bool cfgchg = true;
            bool txchg = true;
            /// <summary>
            /// Last objects built by makecfg. They are returned as they are while the matching
            /// dirty flag is clear, so repeated Task reconfigurations do not reparse the text.
            /// </summary>
            CanMessage lastcfg;
            CanMessage lasttx;

            /////////////////////////////////////////////////////////////////////////////////////////

            public CanBoxTools(CanPanel m, int idx)
            {
                this.m = m;
                this.idx = idx;
                this.Dock = DockStyle.Top;
                this.GripStyle = ToolStripGripStyle.Hidden;
                this.Font = fTool;
                // The label shows the 1-based box number and acts as the onebox toggle. In onebox
                // mode box 0's label reads "8x" instead.
                lbl = new ToolStripButton(STR.Invariant("{0:D}.", idx + 1)) { Font = fTool, AutoSize = false, Size = new Size(H2, H) };
                // The item order here is the left-to-right order on screen: label, R, W, A, mask,
                // id, length, data.
                UI.AddItems(this, new ToolStripItem[] { lbl, btRead, btWrite, chIDA, edMsk, edId, edLen, edDta });
                lbl.Click += SingleClick;
                btRead.Click += ReadClick;
                btWrite.Click += WriteClick;
                // A single handler serves the A button and all four text boxes, so any edit marks
                // both cached configs stale.
                EventHandler change = new EventHandler(this.change);
                chIDA.Click += change;
                edMsk.TextChanged += change;
                edId.TextChanged += change;
                edLen.TextChanged += change;
                edDta.TextChanged += change;
            }

            /// <summary>
            /// Toggles onebox mode for the whole panel. Entering it copies this box's fields into
            /// every other box and hides all but box 0. Leaving it shows all eight again. Layout is
            /// suspended so the eight visibility changes cause one relayout.
            /// </summary>
            private void SingleClick(object sender, EventArgs e)
            {
                m.suspl();
                if (!m.onebox)
                {
                    m.onebox = true;
                    foreach (var it in m.cantools)
                    {
                        if (it != this)
                        {
                            // The A state is copied only here; later edits in onebox mode are
                            // mirrored by change(), which copies just the four text fields.
                            it.chIDA.Checked = this.chIDA.Checked;
                            it.edMsk.Text = this.edMsk.Text;
                            it.edId.Text = this.edId.Text;
                            it.edLen.Text = this.edLen.Text;
                            it.edDta.Text = this.edDta.Text;
                            it.Visible = it.idx == 0;
                        }
                    }
                    // "8x" tells the user that box 0 now stands for all eight boxes.
                    m.cantools[0].lbl.Text = "8x";
                }
                else
                {
                    m.onebox = false;
                    m.cantools[0].lbl.Text = "1.";
                    foreach (var it in m.cantools)
                    {
                        it.Visible = true;
                    }
                }
                // The box index makecfg puts into its result depends on onebox (0xFF or 7 instead
                // of idx), so both caches must be rebuilt after a mode switch.
                cfgchg = true;
                txchg = true;
                m.resumel();
            }

            /// <summary>
            /// Without an open Task there is nobody to send the box to. The config is handed over
            /// through the task's setbox mailbox, and Core picks it up on its next inner loop pass.
            /// </summary>
            private void WriteClick(object sender, EventArgs e)
            {
                if (m.task == null) return;
                // Every box of the panel stays disabled until the Task posts boxset back on the UI
                // thread, so only one box request is outstanding at a time.
                disable();
                // makecfg returns null when a field does not parse; nothing is queued then, so the
                // boxes are re-enabled at once.
                if ((m.task.setbox = makecfg(true)) == null) enable();
            }

            /// <summary>
            /// Puts this box's index into the getbox mailbox; Core reads the box back from the
            /// device and calls boxgot on the UI thread with the reply.
            /// </summary>
            private void ReadClick(object sender, EventArgs e)
            {
                if (m.task == null) return;
                disable();
                m.task.getbox = idx;
            }

            /// <summary>
            /// Acts on all eight rows of the owning panel, not just this one, because the Task
            /// handles one box request at a time.
            /// </summary>
            internal void disable()
            {
                foreach (var it in m.cantools)
                {
                    it.Enabled = false;
                }
            }

            internal void enable()
            {
                foreach (var it in m.cantools)
                {
                    it.Enabled = true;
                }
            }

            /// <summary>
            /// Called on the UI thread through BeginInvoke from Task.Core after a write, whatever
            /// the reply was.
            /// </summary>
            internal void boxset(object sender, Packet args)
            {
                enable();
            }

            /// <summary>
            /// Fills this row from a box read back by the Task. A missing reply or a payload that
            /// is not a CanMessage returns before any field or enable state is touched.
            /// </summary>
            internal void boxgot(object sender, Packet args)
            {
                if (args == null) return;
                CanMessage msg = args.Payload as CanMessage;
                if (msg == null) return;
                // A clear extended flag means a standard identifier. Its 11 bits live in bits 18
                // to 28 and are shown as three hex digits; for example id 0x018C0000 shifted right
                // by 18 gives 0x063, shown as "063".
                if ((chIDA.Checked = (msg.id & 0x20000000) == 0))
                {
                    edMsk.Text = ((msg.msk & 0x1FFC0000) >> 18).ToString("X3");
                    edId.Text = ((msg.id & 0x1FFC0000) >> 18).ToString("X3");
                }
                else
                {
                    // Extended identifiers are shown as 8 hex digits with the flag bit 0x20000000
                    // masked off.
                    edMsk.Text = (msg.msk & 0x1FFFFFFF).ToString("X8");
                    edId.Text = (msg.id & 0x1FFFFFFF).ToString("X8");
                }
                edLen.Text = msg.len.ToString("D");
                // The data is always shown as all 16 hex digits of the 64-bit value, whatever the
                // length says.
                edDta.Text = msg.dta.ToString("X16");
                enable();
            }

            /// <summary>
            /// Marks both caches stale. In onebox mode only box 0 is visible, so its four text
            /// fields are mirrored into the hidden boxes to keep all eight equal.
            /// </summary>
            private void change(object sender, EventArgs e)
            {
                cfgchg = true;
                txchg = true;
                if (m.onebox && this == m.cantools[0])
                {
                    foreach (var it in m.cantools)
                    {
                        if (it != this)
                        {
                            it.edMsk.Text = edMsk.Text;
                            it.edId.Text = edId.Text;
                            it.edLen.Text = edLen.Text;
                            it.edDta.Text = edDta.Text;
                        }
                    }
                }
            }

            /// <summary>
            /// Builds the device message for this box from the text fields: the receive-filter form
            /// when rx is true, the transmit form otherwise. Task.Core calls it from its worker
            /// thread, so the call is marshalled to the UI thread before any control is read.
            /// </summary>
            internal CanMessage makecfg(bool rx)
            {
                if (InvokeRequired) return (CanMessage)Invoke(new Func<bool, CanMessage>(makecfg), rx);

                CanMessage last = rx ? lastcfg : lasttx;
                // Only a stale cache is reparsed. A parse failure returns null and leaves the
                // dirty flag set, so the next call tries again.
                if (rx ? cfgchg : txchg)
                {
                    try
                    {
                        string sMask = edMsk.Text;
                        string sId = edId.Text;
                        uint Mask = uint.Parse(sMask, System.Globalization.NumberStyles.HexNumber);
                        uint Id = uint.Parse(sId, System.Globalization.NumberStyles.HexNumber);
                        if (chIDA.Checked)
                        {
                            // Only a three-digit entry counts as a bare 11-bit identifier and is
                            // moved into bits 18 to 28; for example "7FF" becomes 0x7FF << 18 =
                            // 0x1FFC0000. Longer entries are taken as already placed.
                            if (sMask.Length == 3) Mask <<= 18;
                            if (sId.Length == 3) Id <<= 18;
                        }
                        else
                        {
                            // An unchecked A marks the identifier as extended with the flag bit
                            // 0x20000000.
                            Id |= 0x20000000;
                        }
                        // The flag bit is always set in the mask. Below, a receive mask with
                        // nothing else set is turned into 0; for example mask text "000" parses to
                        // 0, becomes 0x20000000 here and then 0 again.
                        Mask |= 0x20000000;
                        // The two constructor arguments are the box index and 1 for receive or 3
                        // for transmit; Task.Core treats 3 as a write that must be polled for
                        // confirmation. In onebox mode the index is 0xFF for receive and 7 for
                        // transmit instead of this row's idx.
                        last = new CanMessage(m.onebox ? (rx ? 0xFF : 7) : idx, rx ? (byte)1 : (byte)3)
                        {
                            msk = Mask,
                            id = Id,
                            dta = ulong.Parse(edDta.Text, System.Globalization.NumberStyles.HexNumber),
                            len = byte.Parse(edLen.Text),
                        };
                        if (rx && last.msk == 0x20000000) last.msk = 0;
                    }
                    catch
                    {
                        return null;
                    }
                }
                // The result, new or reused, is stored as the cache for its direction and that
                // direction's dirty flag is cleared.
                if (rx)
                {
                    lastcfg = last;
                    cfgchg = false;
                }
                else
                {
                    lasttx = last;
                    txchg = false;
                }
                return last;
            }
        }

        ////////////////////////////////////////////////////////////////

        internal class CanPanel : UserControl
        {
            /// <summary>
            /// Analyze shows or hides the analysis toolbar and the time slider; it starts checked,
            /// so both are visible.
            /// </summary>
            Strip.Button chAnalyze = new Strip.Button("Analyze") { CheckOnClick = true, Checked = true, Font = fTool, Wx = 6 };
            Strip tsAnalyze = new Strip() { Font = fTool, Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            /// <summary>
            /// BE switches the value column, the detail box and CSV output to first-byte-first
            /// order. Toggling it also clears every cached decoded line.
            /// </summary>
            internal Strip.Button chBE = new Strip.Button("BE") { CheckOnClick = true, Font = fBold, Wx = 3, ToolTipText = "Big-Endian Coding" };
            /// <summary>
            /// CSV makes updateBox write the shown identifier's history as semicolon-separated byte
            /// columns instead of decoded RTF lines.
            /// </summary>
            Strip.Button chCSV = new Strip.Button("CSV") { CheckOnClick = true, Font = fTool, Wx = 3, ToolTipText = "CSV (Excel) Reports" };
            Strip.Button btAll = new Strip.Button("All") { Font = fTool, Wx = 3, ToolTipText = "Show all messages" };
            Strip.Button btKnown = new Strip.Button("Known") { Font = fTool, Wx = 5, ToolTipText = "Show known messages only" };
            Strip.Button btChanging = new Strip.Button("Chng") { Font = fTool, Wx = 4, ToolTipText = "Show changing messages only" };
            /// <summary>
            /// Shows the time picked on the slider, which is the latest receive time when the
            /// slider sits at its maximum.
            /// </summary>
            ToolStripLabel lbTime = new ToolStripLabel("Time: -") { Font = fTool, AutoSize = false, Size = new Size(140, H), TextAlign = ContentAlignment.MiddleLeft };
            /// <summary>
            /// The slider value is whole seconds after dtFirst. process() keeps its maximum at the
            /// span of received data capped at 3600, and the maximum position means the live, most
            /// recent state.
            /// </summary>
            TrackBar tbTime = new TrackBar() { Dock = DockStyle.Top, AutoSize = false, Size = new Size(100, 30), Maximum = 0 };
            ToolStripLabel lbHex = new ToolStripLabel("Hex:") { Font = fTool, AutoSize = false, Size = new Size(28, H) };
            /// <summary>
            /// The hex field, factor and result field form a small calculator: ConvertHex
            /// multiplies the hex value by the factor.
            /// </summary>
            ToolStripTextBox edHex = new ToolStripTextBox() { Font = fMono, Size = new Size(62, H), ToolTipText = "Hex value to convert" };
            ToolStripLabel lbMul = new ToolStripLabel("*") { Font = fTool, AutoSize = false, Size = new Size(12, H), TextAlign = ContentAlignment.MiddleCenter };
            ToolStripTextBox edMul = new ToolStripTextBox() { Text = "1", Font = fMono, Size = new Size(62, H), ToolTipText = "Mulptiplicator (factor)" };
            ToolStripLabel lbDecimal = new ToolStripLabel("=") { Font = fTool, AutoSize = false, Size = new Size(12, H), TextAlign = ContentAlignment.MiddleCenter };
            ToolStripTextBox edDecimal = new ToolStripTextBox() { Font = fMono, Size = new Size(62, H), ToolTipText = "Decimal result", ReadOnly = true };

            /// <summary>
            /// Earliest receive time, rounded down to a whole second, and latest receive time of
            /// any frame in this panel. They start at the extreme values so the first frame sets
            /// both.
            /// </summary>
            DateTime dtFirst = DateTime.MaxValue;
            DateTime dtLast = DateTime.MinValue;
            /// <summary>
            /// True while the slider sits at its maximum. process() then keeps the slider at the
            /// newest data, and TimeChanged skips redrawing when both the old and the new position
            /// are at the maximum.
            /// </summary>
            bool timeWasMax = true;
            /// <summary>
            /// The time last picked by TimeChanged; "Add SEL" stamps a new note row with it.
            /// </summary>
            DateTime mytime;

            /// <summary>
            /// Note rows and free notes for this panel. The list box shows the rows, and a .lct
            /// file stores both after the message history.
            /// </summary>
            readonly DataInfo info = new DataInfo();
            Strip.Button chNotes = new Strip.Button("Notes") { Font = fTool, CheckOnClick = true, Wx = 6 };
            FireSplit s2notes = new FireSplit(true);
            TextBox edNotes = new TextBox() { Multiline = true, Dock = DockStyle.Fill };
            ListBox edVals = new ListBox() { Dock = DockStyle.Fill };
            Strip tsInfoName = new Strip();
            Strip.Label lbInfoName = new Strip.Label("What:") { Wx = 5 };
            Strip.Combo edInfoName = new Strip.Combo(new[] { "tacho", "erpm", "speed" }) { Fill = true };
            Strip tsInfoValue = new Strip();
            Strip.Label lbInfoValue = new Strip.Label("Value:") { Wx = 5 };
            Strip.TextBox edInfoValue = new Strip.TextBox() { Fill = true };
            Strip tsInfoTime = new Strip();
            Strip.Button btInfoTime = new Strip.Button("Time:") { Wx = 5 };
            Strip.ValueBox<DateTime> edInfoTime = new Strip.ValueBox<DateTime>() { Fill = true };
            Strip tsInfoBtns = new Strip();
            Strip.Button btInfoAdd = new Strip.Button("Add Row");
            Strip.Button btInfoAddNow = new Strip.Button("Add NOW");
            Strip.Button btInfoAddSel = new Strip.Button("Add SEL");
            Strip.Button btInfoDelete = new Strip.Button("DELETE") { Alignment = ToolStripItemAlignment.Right };

            /// <summary>
            /// One MSG per identifier-and-length key from MSG.GetHash. The sorted order is the
            /// on-screen order, because process() reorders the row controls by it whenever a new
            /// key appears.
            /// </summary>
            internal SortedDictionary<ulong, MSG> byidm = new SortedDictionary<ulong, MSG>();
            /// <summary>
            /// Hand-over queue between the Task thread and the loaders on one side and the UI
            /// thread on the other. Every access that adds or clears is made while holding a lock
            /// on this list.
            /// </summary>
            internal readonly List<MA> toproc = new List<MA>();
            /// <summary>
            /// UI-thread work list: process(true) fills it from toproc and getByTime fills it for a
            /// replay, and process() empties it when done.
            /// </summary>
            readonly List<MA> mylist = new List<MA>();
            /// <summary>
            /// Reusable builders. Each user sets Length to 0 afterwards, and updateBox relies on sb
            /// being empty when it starts.
            /// </summary>
            readonly StringBuilder sb = new StringBuilder();
            readonly StringBuilder ob = new StringBuilder();

            internal Link.Com link = null;
            /// <summary>
            /// Non-null while the panel is open. The box buttons, FocusClick and linkOn all check
            /// it before using the Task.
            /// </summary>
            internal Task task = null;
            /// <summary>
            /// Re-entry guard for start(): with Link on, start() calls start() on the other panel,
            /// which would otherwise call back into this one.
            /// </summary>
            bool inevent = false;

            protected internal V vehicle = V.Any;

            /// <summary>
            /// Identifier whose row has F pressed, or -1 for none. While set, Task.Core installs a
            /// single filter for it instead of the eight boxes.
            /// </summary>
            internal int focusId = -1;
            internal Message focusMsg = null;
            /// <summary>
            /// Key of the row whose history fills the detail box, or 0 when the box is closed.
            /// </summary>
            internal ulong showHash = 0;

            SaveFileDialog svdlg = null;
            OpenFileDialog lddlg = null;
            /// <summary>
            /// The filter order fixes the file kind: FilterIndex 1 is .lct and 2 is a CAN LAB log,
            /// and save and load switch on that index.
            /// </summary>
            static string fileFilter = "Level CAN Tester Log (*.lct)|*.lct|CAN LAB Log (*.log)|*.log";
            /// <summary>
            /// RTF shell whose color table gives \cf1 blue, \cf2 green and \cf3 orange to the
            /// decoded lines. Counting its characters, index 89 falls after the table's closing
            /// brace and the first newline, before the final brace, so rtfTempIdx must move if the
            /// template text changes.
            /// </summary>
            static string rtfTemplate = "{\\rtf1\\ansi{\\colortbl;\\red0\\green0\\blue255;\\red0\\green128\\blue0;\\red255\\green165\\blue0;}\n\n}";
            static int rtfTempIdx = 89;

            /// <summary>
            /// This panel's port, rate and password entry inside the shared Settings object.
            /// </summary>
            internal Settings.Terminal settings;

            internal FireSplit split;
            /// <summary>
            /// Set by the form constructor: main and second are the two panels, other is the
            /// opposite one. DualClick uses main to choose which half to hide.
            /// </summary>
            internal CanPanel main, second, other; // opposite
            /// <summary>
            /// onebox: all eight boxes are edited and configured as one. nocfg: Task.Core sends
            /// only a bare CanConfig with no rate and no filters.
            /// </summary>
            internal bool onebox, intxall, nocfg;

            ToolStrip tools = new ToolStrip() { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            ToolStripButton btOpen = new ToolStripButton("Open") { Font = fBold, AutoSize = false, Size = new Size(40, H), ToolTipText = "Open/Close the port" };
            internal ToolStripTextBox edPort = new ToolStripTextBox() { Font = fMono, Size = new Size(30, H), Text = "3", ToolTipText = "Port Number" };
            /// <summary>
            /// Parsed as hex by start(), so "A" becomes rate 10; the tooltip lists the other codes.
            /// </summary>
            internal ToolStripTextBox edRate = new ToolStripTextBox() { Font = fMono, Size = new Size(30, H), Text = "A", ToolTipText = "Baud Rate\n1 = 100 kb/s\n2 = 250 kb/s\n3 = 500 kb/s\n4 = 125 kb/s\nA = autobauding" };
            internal ToolStripTextBox edPsw = new ToolStripTextBox() { Text = "PASSWORD", Font = fMono, Size = new Size(50, H), ToolTipText = "Password" };
            internal ToolStripButton btDual = new ToolStripButton("Dual") { Font = fTool, AutoSize = false, Size = new Size(40, H), ToolTipText = "Single/Dual View" };
            internal ToolStripButton chLinked = new ToolStripButton("Link") { Font = fTool, AutoSize = false, Size = new Size(40, H), Checked = true, CheckOnClick = true, ToolTipText = "Simultaneous Open/Close in Dual View" };
            internal ToolStripButton chNoCfg = new ToolStripButton("NoCfg") { Font = fTool, AutoSize = false, Size = new Size(40, H), CheckOnClick = true, ToolTipText = "Skip configuration/setup" };
            internal ToolStripTextBox edFwVer = new ToolStripTextBox() { Text = "OFF", Font = fMono, Size = new Size(60, H), ReadOnly = true, TextBoxTextAlign = HorizontalAlignment.Center, ToolTipText = "Firmware Version / Link State" };
            ToolStripButton btSave = new ToolStripButton("Save") { Font = fBold, AutoSize = false, Size = new Size(40, H), ToolTipText = "Save current state" };
            ToolStripButton btLoad = new ToolStripButton("Load") { Font = fBold, AutoSize = false, Size = new Size(40, H), ToolTipText = "Load saved state" };
            ToolStripButton btClear = new ToolStripButton("Clear") { Font = fTool, AutoSize = false, Size = new Size(35, H), ToolTipText = "Clear all data" };
            /// <summary>
            /// Splits the message view on the left from the notes panel on the right; the notes
            /// half stays collapsed until Notes is checked.
            /// </summary>
            internal FireSplit snote = new FireSplit() { Size = new Size(800, 600), Weight = 2.0 / 3, Panel2Collapsed = true };
            /// <summary>
            /// The top half holds the identifier rows and the bottom half the detail box, which
            /// stays collapsed until a row's S button is pressed.
            /// </summary>
            internal FireSplit boxes = new FireSplit(true) { Size = new Size(800, 600), Panel2Collapsed = true };
            internal FlowPanel byid = new FlowPanel() { Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(1), AutoScroll = true };
            /// <summary>
            /// RTF detail box of the row selected by showHash, rebuilt as a whole by updateBox.
            /// </summary>
            internal DebugLog box = null;
            /// <summary>
            /// The eight filter rows, created by the constructor in index order.
            /// </summary>
            internal CanBoxTools[] cantools;

            /// <summary>
            /// Shows every row, then asks TimeChanged to redraw them for the picked time; at the
            /// live position TimeChanged returns early and the rows keep their current text.
            /// </summary>
            private void ShowAllClick(object sender, EventArgs e)
            {
                suspl();

                foreach (var it in byidm.Values)
                {
                    it.c.Visible = true;
                }
                TimeChanged(sender, e);

                resumel();
            }

            /// <summary>
            /// Keeps visible only identifiers whose history holds at least one data value different
            /// from the current one. For example a history of 0x01, 0x01, 0x02 against a current
            /// value of 0x02 counts as changing.
            /// </summary>
            private void ChangingClick(object sender, EventArgs e)
            {
                suspl();

                foreach (var it in byidm.Values)
                {
                    ulong last = it.m.dta;
                    bool chg = false;
                    foreach (var it2 in it)
                    {
                        if (it2.dta != last)
                        {
                            chg = true;
                            break;
                        }
                    }
                    it.c.Visible = chg;
                }
                TimeChanged(sender, e);

                resumel();
            }

            private void CreateAnalyzeTool()
            {
                UI.AddItems(tsAnalyze, new ToolStripItem[] { chBE, chCSV, new ToolStripSeparator(), btAll, btKnown, btChanging, new ToolStripSeparator(), lbTime, new ToolStripSeparator(), lbHex, edHex, lbMul, edMul, lbDecimal, edDecimal });
                tbTime.ValueChanged += new EventHandler(TimeChanged);
                edHex.TextChanged += new EventHandler(ConvertHex);
                edMul.TextChanged += new EventHandler(ConvertHex);
                chBE.Click += new EventHandler(BigEndianClick);
                chCSV.Click += new EventHandler(CsvClick);
            }

            private void CsvClick(object sender, EventArgs e)
            {
                updateBox();
            }

            /// <summary>
            /// Parses the hex field and multiplies by the factor, for example "1F4" times 0.125
            /// gives 500 * 0.125 = 62.5. An entry that does not parse leaves the result field as it
            /// was. The factor is parsed with the current culture.
            /// </summary>
            private void ConvertHex(object sender, EventArgs e)
            {
                try
                {
                    edDecimal.Text = (ulong.Parse(edHex.Text, System.Globalization.NumberStyles.HexNumber) * double.Parse(edMul.Text)).ToString();
                }
                catch
                {
                }
            }

            /// <summary>
            /// Layout is suspended around the two visibility changes so the panel is laid out once.
            /// </summary>
            private void AnalyzeClick(object sender, EventArgs e)
            {
                UI.SuspendLayout(this, suspend);
                tbTime.Visible = tsAnalyze.Visible = chAnalyze.Checked;
                UI.ResumeAndPerformLayout(this, suspend);
            }

            private void getByTime(DateTime tm, IList<MA> list)
            {
                getByTime(tm, list, false);
            }

            /// <summary>
            /// For each visible identifier, walks its history from newest to oldest and stops at
            /// the first entry first seen at or before tm. When none qualifies, the oldest entry is
            /// used. Each pick is added to list as a one-frame MA whose time is the entry's
            /// last-seen time for the live view (endTime) or its first-seen time for a replay.
            /// </summary>
            private void getByTime(DateTime tm, IList<MA> list, bool endTime)
            {
                // Received times are stored in UTC, so a local time is converted before it is
                // compared with them.
                if (tm.Kind == DateTimeKind.Local) tm = tm.ToUniversalTime();
                foreach (var it in byidm.Values)
                {
                    if (!it.c.Visible) continue;
                    var el = new MA() { it = it.m };
                    var its = it.GetEnumerator();
                    if (its.MoveNext())
                    {
                        MD x;
                        do
                        {
                            x = its.Current;
                        }
                        while (its.MoveNext() && !(x.ft <= tm));
                        el.it = (CanReceive.M)x;
                        el.ft = el.tm = endTime ? x.tm : x.ft;
                        list.Add(el);
                    }
                }
            }

            /// <summary>
            /// Redraws every visible row as it was at the slider time. The maximum position maps to
            /// dtLast; other positions map to dtFirst plus that many seconds, so value 90 with
            /// dtFirst 10:00:00 gives 10:01:30. process(false) then redraws from the picked entries
            /// without adding them to history.
            /// </summary>
            private void TimeChanged(object sender, EventArgs a)
            {
                // Moving from the maximum to the maximum again changes nothing, since the rows
                // already show the newest data.
                if (timeWasMax && tbTime.Value == tbTime.Maximum) return;
                timeWasMax = tbTime.Value == tbTime.Maximum;
                var tm = mytime = timeWasMax ? dtLast : dtFirst.AddSeconds(tbTime.Value);
                lbTime.Text = STR.Invariant("Time: {0:HH:mm:ss dd.MM.yyyy}", tm);

                getByTime(tm, mylist, timeWasMax);
                process(false);

                // Only a change made on this slider is passed on, and only when the two panels'
                // time ranges overlap. The other slider gets the same moment as seconds after its
                // own dtFirst, rounded and clamped to its range, or 0 or its maximum when the
                // moment is outside it.
                if (chLinked.Checked && sender == tbTime && other.dtFirst < dtLast && dtFirst < other.dtLast)
                {
                    other.tbTime.Value = tm <= other.dtFirst ? 0 : tm >= other.dtLast ? other.tbTime.Maximum : Math.Min(other.tbTime.Maximum, (int)Math.Round((tm - other.dtFirst).TotalSeconds));
                }
            }

            /// <summary>
            /// Aligns values left in BE mode and right otherwise, and drops every cached decoded
            /// line so the detail box is rebuilt in the new byte order.
            /// </summary>
            private void BigEndianClick(object sender, EventArgs e)
            {
                var alig = chBE.Checked ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                foreach (var it in byidm.Values)
                {
                    it.c.edVal.TextAlign = alig;
                    foreach (var md in it)
                    {
                        md.dec = null;
                    }
                }
                // Flipping timeWasMax stops TimeChanged from returning early: at the maximum it
                // becomes false and the redraw runs, elsewhere it becomes true but the value is
                // below the maximum. TimeChanged then sets the flag from the slider again.
                timeWasMax = !timeWasMax;
                TimeChanged(sender, e);
            }

            /// <summary>
            /// The notes text and the list of rows share a split; the name, value, time and button
            /// strips are stacked below it inside the given panel.
            /// </summary>
            private void CreateNotesPanel(Control p)
            {
                edVals.DataSource = info;

                UI.AddItems(tsInfoName, new ToolStripItem[] { lbInfoName, edInfoName });
                UI.AddItems(tsInfoValue, new ToolStripItem[] { lbInfoValue, edInfoValue });
                UI.AddItems(tsInfoTime, new ToolStripItem[] { btInfoTime, edInfoTime });
                UI.AddItems(tsInfoBtns, new ToolStripItem[] { btInfoAdd, btInfoAddNow, btInfoAddSel, btInfoDelete });
                s2notes.Add1(edNotes);
                s2notes.Add2(edVals);
                UI.AddControls(p, new Control[] { s2notes, tsInfoBtns, tsInfoTime, tsInfoValue, tsInfoName });

                // All three add buttons share InfoAddClick, which tells them apart by sender.
                btInfoDelete.Click += InfoDeleteClick;
                btInfoAdd.Click += InfoAddClick;
                btInfoAddNow.Click += InfoAddClick;
                btInfoAddSel.Click += InfoAddClick;
                btInfoTime.Click += InfoTimeClick;
                chNotes.Click += NotesClick;
            }

            /// <summary>
            /// Removes the selected row; nothing happens when no row is selected.
            /// </summary>
            private void InfoDeleteClick(object sender, EventArgs e)
            {
                int idx = edVals.SelectedIndex;
                if (idx >= 0)
                {
                    info.RemoveAt(idx);
                }
            }

            /// <summary>
            /// "Add Row" uses the time typed in the time box. "Add NOW" uses the current time and
            /// "Add SEL" the slider time, and both also write that time back into the box. The
            /// notes text is copied into info afterwards, so it is current for the next save.
            /// </summary>
            private void InfoAddClick(object sender, EventArgs e)
            {
                DateTime tm;
                if (sender == btInfoAdd)
                {
                    tm = edInfoTime.Value;
                }
                else
                {
                    tm = edInfoTime.Value = sender == btInfoAddSel ? mytime : DateTime.Now;
                }
                info.Add(new ValueInfo() { time = tm, name = edInfoName.Text, value = edInfoValue.Text });
                NotesUpdate(false);
            }

            /// <summary>
            /// Fills the time box with the current local time without adding a row.
            /// </summary>
            private void InfoTimeClick(object sender, EventArgs e)
            {
                edInfoTime.Value = DateTime.Now;
            }

            private void NotesClick(object sender, EventArgs e)
            {
                snote.Panel2Collapsed = !chNotes.Checked;
            }

            /// <summary>
            /// One note row: a time, a name picked from the combo or typed, and a free value.
            /// </summary>
            internal class ValueInfo
            {
                public DateTime time;
                public string name;
                public string value;

                public override string ToString()
                {
                    // This is the text the list box shows for each row, for example "10:01:30:
                    // speed=80".
                    return STR.Invariant("{0:HH:mm:ss}: {1}={2}", time, name, value);
                }
            }

            /// <summary>
            /// Adds the free notes text to the bound row list so save and load can keep both
            /// together.
            /// </summary>
            internal class DataInfo : FireList<ValueInfo>.Binding
            {
                public string notes;
            }

            /// <summary>
            /// With load false the text box is copied into info (before save and after adding a
            /// row); with load true info is shown in the text box (after a file load), with null
            /// shown as empty.
            /// </summary>
            private void NotesUpdate(bool load)
            {
                if (!load)
                {
                    info.notes = edNotes.Text;
                    return;
                }
                edNotes.Text = info.notes ?? "";
            }

            /// <summary>
            /// Shows only rows whose key is below 0x7000000000000000. The group marks H7
            /// (connection management) and H8 (unrecognized group) put the key at or above that
            /// after the shift by 8 in GetHash. Standard identifiers, marks H1 to H6 and the
            /// unmarked recognized groups stay visible.
            /// </summary>
            private void ShowKnownClick(object sender, EventArgs e)
            {
                suspl();

                foreach (var it in byidm.Values)
                {
                    it.c.Visible = it.hash < 0x7000000000000000;
                }
                TimeChanged(sender, e);

                resumel();
            }

            /// <summary>
            /// Entry point used by the Task through BeginInvoke and by load(): takes whatever is
            /// queued in toproc.
            /// </summary>
            internal void process()
            {
                process(true);
            }

            /// <summary>
            /// With add true, drains toproc into the history rings and updates the time range; with
            /// add false, just redraws the entries getByTime picked. Each frame is then written to
            /// its row, and extended identifiers of a recognized group also get a decoded second
            /// line.
            /// </summary>
            internal void process(bool add)
            {
                if (add)
                {
                    // The count is read without the lock only to skip an empty queue; the copy and
                    // clear happen under the lock so frames added meanwhile by the Task are not
                    // lost.
                    if (toproc.Count == 0)
                        return;
                    lock (toproc)
                    {
                        mylist.AddRange(toproc);
                        toproc.Clear();
                    }
                }
                else if (mylist.Count == 0)
                {
                    return;
                }
                byid.SuspendLayout();
                bool newmsg = false;
                int tmax = tbTime.Maximum;
                // New data arriving while the user looks at a past moment still goes into the
                // history, but the rows are not redrawn, so the past view stays.
                bool viewingPast = add && tbTime.Value < tmax;
                foreach (var it in mylist)
                {
                    foreach (var itm in it)
                    {
                        // Frames with the same identifier but a different length get different
                        // keys, and so separate rows.
                        ulong hash = MSG.GetHash(itm.id, itm.len, vehicle);
                        MSG md;
                        uint hi, lo;
                        ulong dta;
                        if (add)
                        {
                            bool newdt = false;
                            if (it.tm < dtFirst)
                            {
                                newdt = true;
                                // The start is rounded down to a whole second so slider positions
                                // land on whole seconds; 10:00:00.750 becomes 10:00:00.
                                dtFirst = new DateTime(it.tm.Ticks - it.tm.Ticks % TimeSpan.TicksPerSecond);
                            }
                            if (it.tm > dtLast)
                            {
                                newdt = true;
                                dtLast = it.tm;
                            }
                            if (newdt)
                            {
                                // The slider spans the data in seconds, capped at 3600; with a
                                // first time of 10:00:00 and a last of 10:02:05.4 the maximum
                                // becomes 125.
                                tmax = (int)Math.Min(3600, (dtLast - dtFirst).TotalSeconds);
                            }
                        }
                        if (!byidm.ContainsKey(hash))
                        {
                            // A new identifier starts with its first frame in slot 0 of the main
                            // ring (mi 1 is the next slot, mn 1 the count) and an empty thinned
                            // ring.
                            md = new MSG() { m = itm, mq = new MD[1024], tq = new MD[1024], mi = 1, mn = 1, ti = 0, tn = 0 };
                            md.mq[0] = new MD() { st = itm.st, id = itm.id, dta = itm.dta, tm = it.tm, ft = it.ft, rep = it.rc };
                            // The row control is created with the key, so its S button can later
                            // find this MSG in byidm.
                            UI.AddControl(byid, md.c = new Message(this) { id = (int)itm.id, hash = hash });
                            md.colorize();
                            byidm[hash] = md;
                            newmsg = true;
                        }
                        else
                        {
                            md = byidm[hash];
                            md.m = itm;
                            if (add)
                            {
                                // m1 is the slot to write next and m0 the newest written slot,
                                // wrapping from 0 to 1023. A frame with the same data as the
                                // newest entry only stretches it: the last-seen time moves forward
                                // and rep grows by the frame's own repeats plus one, so a value
                                // seen three times in a row has rep 2.
                                int m1 = md.mi, m0 = md.mi == 0 ? 1023 : md.mi - 1;
                                if (md.mq[m0].lo == itm.lo && md.mq[m0].hi == itm.hi)
                                {
                                    md.mq[m0].tm = it.tm;
                                    md.mq[m0].rep += it.rc + 1;
                                    // The cached detail line holds the repeat count and time span,
                                    // so it must be rebuilt.
                                    md.mq[m0].dec = null;
                                }
                                else
                                {
                                    m0 = md.ti == 0 ? 1023 : md.ti - 1;
                                    // With the main ring full, the slot about to be overwritten
                                    // holds the oldest entry. It moves into the thinned ring only
                                    // if its first-seen second differs from that of the newest
                                    // thinned entry, so that ring keeps at most one entry per
                                    // second of older history; entries first seen at 10:00:05.2
                                    // and 10:00:05.9 end up as one.
                                    if (md.mn == 1024)
                                    {
                                        if (md.tn == 0 || md.tq[m0].ft.Ticks / TimeSpan.TicksPerSecond != md.mq[m1].ft.Ticks / TimeSpan.TicksPerSecond)
                                        {
                                            md.tq[md.ti++] = md.mq[m1];
                                            if (md.ti >= 1024) { md.ti = 0; }
                                            if (md.tn < 1024) { md.tn++; }
                                        }
                                    }
                                    md.mq[m1] = new MD() { st = itm.st, id = itm.id, dta = itm.dta, tm = it.tm, ft = it.ft, rep = it.rc, dec = null };
                                    // Advance and wrap the write index; the count stops at 1024
                                    // once the ring is full.
                                    m1 = ++md.mi; if (m1 >= 1024) { md.mi = m1 = 0; }
                                    if (md.mn < 1024) { md.mn++; }
                                }
                            }
                        }
                        if (viewingPast) continue;
                        hi = itm.hi;
                        lo = itm.lo;
                        dta = itm.dta;
                        // Built once per identifier: extended ones as 8 hex digits, standard ones
                        // as the 11-bit value in hex and decimal, so 0x7FF shows as "7FF/2047".
                        if (md.idstr == null)
                            md.idstr = ((itm.id & 0x20000000) != 0) ? STR.Invariant("{0:X8}", itm.id & 0x1FFFFFFF) : STR.Invariant("{0:X3}/{0:D4}", itm.id >> 18);
                        // Shows only seconds and tenths of the receive time, for example "05.3".
                        md.c.lbTime.Text = it.tm.ToString("ss.f");
                        md.c.edId.Text = md.idstr;
                        // Shows len bytes as 2*len hex digits, and nothing for length 0. In BE
                        // mode the byte-swapped value is shifted right by (8 - len) bytes so only
                        // the len data bytes remain; with len 2 that is a shift of 48 bits.
                        md.c.edVal.Text = itm.len == 0 ? "" : STR.Invariant("{0:X" + (itm.len << 1) + "}", chBE.Checked ? FireMath.swap(itm.dta) >> ((8 - itm.len) << 3) : itm.dta);
                        // Standard identifiers get no decoded line.
                        if ((itm.id & 0x20000000) == 0) continue;
                        // The group number is bits 8 to 25 of the identifier. For example
                        // 0x18FEF100 shifted right by 8 is 0x18FEF1, and masked with 0x3FFFF gives
                        // 0xFEF1 = 65265.
                        switch ((itm.id >> 8) & 0x03ffff)
                        {
                            case 65265:// 0xFEF1 - CCVS1 - Cruise Control/Vehicle Speed
                                {
                                    // Frames too short for the decoded bytes are skipped with
                                    // continue, which moves on to the next frame, not just out of
                                    // the switch.
                                    if (itm.len < 3) continue;
                                    ushort d = (ushort)(lo >> 8);
                                    byte c = (byte)(lo >> 24), p = (byte)(c >> 6), b = (byte)((c >> 4) & 3), a = (byte)(c & 3), e = (byte)((lo >> 2) & 3);
                                    // Speed is bytes 1 to 2 in units of 1/256 km/h, so a raw
                                    // 0x3200 (12800) is 50 km/h. Raw 0xFFFF is shown as NaN. The
                                    // two-bit status fields come from byte 3 and from bits 2 to 3
                                    // of byte 0.
                                    md.c.vals("speed={0,6:F2} km/h cl={1} br{2} cc{3} pb{4}", d == 0xffff ? double.NaN : d * 0.00390625, p, b, a, e);
                                }
                                break;

                            case 61443: //0xF003 EEC2  Electronic Engine Controller 2
                                {
                                    if (itm.len < 2) continue;
                                    byte c = (byte)(lo >> 8), p = (byte)(lo >> 16);
                                    // Pedal position is byte 1 at 0.4 % per bit and load is byte 2
                                    // in whole percent. Raw 0xFF is shown as NaN for either.
                                    md.c.vals("pedal={0,4:F1}% load={1,3:F0}%", c == 0xff ? double.NaN : c * 0.4, p == 0xff ? double.NaN : p);
                                }
                                break;

                            case 65257://0xFEE9 VD  Vehicle Distance / Trip Fuel
                                {
                                    if (itm.len != 8) continue;
                                    // The upper four bytes count fuel in half litres, so a raw
                                    // 1000 shows 500.0 L.
                                    md.c.vals("fuel-cons={0:F1} L", hi == 0xffffffff ? double.NaN : hi * 0.5);
                                }
                                break;

                            case 65276://0xFEFC DD  Dash Display
                            case 130812://0x1FEFC
                                {
                                    if (itm.len < 2) continue;
                                    byte c = FireMath.b1(lo);
                                    md.c.vals("fuel-level={0:F1}% (CAR: {1:D} L)", FireMath.xmul(c, 0.4, 0xfa), c);
                                }
                                break;

                            case 61444: //0xF004 EEC1  Electronic Engine Controller 1
                                {
                                    if (itm.len < 5) continue;
                                    // Engine speed is bytes 3 to 4 at 0.125 rpm per bit: a raw
                                    // 0x1F40 (8000) is 1000 rpm. The torque byte is offset by 125,
                                    // so a raw 150 shows 25 %, and it is left out when 0xFF.
                                    ushort a = (ushort)((lo >> 24) | (hi << 8));
                                    byte t = FireMath.b2(lo);
                                    ob.Length = 0;
                                    STR.add(ob, "engine={0,7:F2} rpm", a == 0xffff ? double.NaN : a * 0.125);
                                    if (t != 0xff) STR.add(ob, "; torque={0:F0}%", t - 125);
                                    md.c.vals(ob.ToString());
                                    ob.Length = 0;
                                }
                                break;

                            case 65258: //0xFEEA VW  Vehicle Weight
                                {
                                    if (itm.len < 3) continue;
                                    ushort a = (ushort)(lo >> 8);
                                    // Byte 0 is shown as the axle or tire code, and bytes 1 to 2
                                    // give the weight in half kilograms.
                                    md.c.vals("ax/tr={0:X2}: {1,7:F1} kg", FireMath.b0(lo), a == 0xffff ? double.NaN : a * 0.5);
                                }
                                break;

                            case 65136: //0xFEB0 vw VW  Vehicle Weight
                                {
                                    if (itm.len < 4) continue;
                                    // The upper 16 bits of the first four bytes count tens of
                                    // kilograms.
                                    md.c.vals("weight={0,5:F0} kg", FireMath.hi(lo) == 0xffff ? double.NaN : FireMath.hi(lo) * 10);
                                }
                                break;

                            case 65253: //0xFEE5 HOURS  Engine Hours
                                {
                                    if (itm.len < 4) continue;
                                    // The first four bytes count 0.05 h steps, so a raw 20000
                                    // shows 1000.00 h.
                                    md.c.vals("engine-hours={0,12:F2} h", lo == 0xffffffff ? double.NaN : lo * 0.05);
                                }
                                break;

                            case 65260: //0xFEEC VI  Vehicle Identification
                                {
                                    sb.Length = 0;
                                    sb.Append("VID: ");
                                    // Bytes become characters in order until the length runs out
                                    // or a byte of 0xFF is met.
                                    for (int n = 0; n < itm.len && ((byte)dta) != 0xff; dta >>= 8, n++) sb.Append((char)(byte)dta);
                                    md.c.vals(sb.ToString()); sb.Length = 0;
                                }
                                break;

                            case 64977://0xFE11
                                {
                                    if (itm.len < 5) continue;
                                    // Byte 0 is shown in hex and bytes 1 to 4 as characters, with
                                    // a dot before the last one.
                                    md.c.vals("FMS: {0:X2} {1}{2}.{3}{4}",
                                        FireMath.b0(lo),
                                        (char)FireMath.b1(lo), (char)FireMath.b2(lo), (char)FireMath.b3(lo),
                                        (char)FireMath.b0(hi));
                                }
                                break;

                            case 65217://0xFEC1  - HRVD High Resolution Vehicle Distance 
                                {
                                    if (itm.len < 4) continue;
                                    ob.Length = 0;
                                    // The first four bytes count 5 m steps, so a raw 200000 shows
                                    // 1000.000 km; the upper four bytes are added in brackets when
                                    // the frame has all 8 bytes and they are not 0xFFFFFFFF.
                                    STR.add(ob, "tacho={0:F3} km", lo == 0xffffffff ? double.NaN : lo * 0.005);
                                    if (itm.len == 8 && hi != 0xffffffff) STR.add(ob, " ({0:F3} km)", hi * 0.005);
                                    md.c.vals(ob.ToString());
                                    ob.Length = 0;
                                }
                                break;

                            case 65216://0xFEC0  VDHR High Resolution Vehicle Distance 
                                {
                                    if (itm.len < 3) continue;
                                    ushort time = (ushort)(lo >> 8);
                                    // Bytes 1 to 2 are shown as raw * 5 - 160635 km; for example a
                                    // raw 40000 gives 39365 km.
                                    md.c.vals("service={0:F0} km", time == 0xffff ? double.NaN : time * 5d - 160635d);
                                }
                                break;

                            case 65132://FEAC   SPD1-EH  Seal Program Data 1 – Extended High Security 
                                {
                                    if (itm.len != 8) continue;
                                    // Speed is the top two bytes at 1/256 km/h per bit.
                                    ushort rpm = (ushort)(hi >> 16);
                                    sb.Length = 0;
                                    STR.add(sb, "speed={0,6:F2} km/h", rpm == 0xffff ? double.NaN : rpm * 0.00390625);

                                    // The first-driver fields are shown only when bits 12 to 13
                                    // equal 1. The state is bits 0 to 2 and the time code bits 8
                                    // to 11; codes 0 and 0xF add no text, and an unknown code is
                                    // printed as its number between question marks.
                                    if (((lo >> 12) & 3) == 1)
                                    {
                                        sb.Append(" D1:");
                                        switch (lo & 0x7)
                                        {
                                            case 0: sb.Append("rest"); break;
                                            case 1: sb.Append("avail"); break;
                                            case 2: sb.Append("work"); break;
                                            case 3: sb.Append("drive"); break;
                                            case 6: sb.Append("error"); break;
                                            case 7: sb.Append("N/A"); break;
                                            default: sb.AppendFormat("?{0:D}?", lo & 0x7); break;
                                        }
                                        switch ((lo >> 8) & 0xf)
                                        {
                                            case 0x1: sb.Append("~4,5"); break;
                                            case 0x2: sb.Append("!4,5"); break;
                                            case 0x3: sb.Append("~9h"); break;
                                            case 0x4: sb.Append("!9h"); break;
                                            case 0x5: sb.Append("~16h"); break;
                                            case 0x6: sb.Append("!16h"); break;
                                            case 0xe: sb.Append("error"); break;
                                            case 0x0: break;
                                            case 0xf: break;
                                            default: sb.AppendFormat("??{0:D}?", (lo >> 8) & 0xf); break;
                                        }
                                    }
                                    md.c.vals(sb.ToString());
                                    sb.Length = 0;
                                }
                                break;

                            case 65262://0xFEEE  ET1  Engine Temperature 1
                                {
                                    if (itm.len < 1) continue;
                                    byte c = FireMath.b0(lo), p = FireMath.b1(lo);
                                    ushort a = FireMath.hi(lo);
                                    ob.Length = 0;
                                    // Coolant and fuel temperatures are bytes 0 and 1 with an
                                    // offset of -40, so a raw 90 is 50 °C. Oil is bytes 2 to 3 at
                                    // 1/32 °C per bit minus 273. Fuel and oil are added only when
                                    // the frame is long enough and the raw value is not all ones.
                                    STR.add(ob, "coolant={0,3:F0}°C", c == 0xff ? double.NaN : c - 40d);
                                    if (itm.len >= 2 && p != 0xff) STR.add(ob, " fuel={0,3:F0}°C", p - 40d);
                                    if (itm.len >= 4 && a != 0xffff) STR.add(ob, " oil={0,4:F1}°C", a * 0.03125 - 273d);
                                    md.c.vals(ob.ToString());
                                    ob.Length = 0;
                                }
                                break;

                            case 65269://0xFEF5  AMBC  Ambient Conditions
                                {
                                    if (itm.len < 5) continue;
                                    ushort a = (ushort)((lo >> 24) | (hi << 8));
                                    byte b = FireMath.b0(lo);
                                    // Air temperature is bytes 3 to 4 at 1/32 °C per bit minus
                                    // 273; byte 0 is shown times 0.05.
                                    md.c.vals("air={0,5:F2}°C bar={1,4:F2}", a == 0xffff ? double.NaN : a * 0.03125 - 273d, b == 0xff ? double.NaN : b * 0.05);
                                }
                                break;

                            case 65266://0xFEF2  LFE  Fuel Economy
                                {
                                    if (itm.len < 2) continue;
                                    ushort l = FireMath.lo(lo), c = FireMath.hi(lo);
                                    // The low 16 bits are fuel rate at 0.05 L/h per bit, also
                                    // shown times 0.001 in the CAR column; the high 16 bits are
                                    // economy at 1/512 km/L per bit.
                                    md.c.vals("{0,5:F2} L/h; {1,5:F1} km/L; (CAR: {2,6:F3} L)", l == 0xffff ? double.NaN : l * 0.05, c == 0xffff ? double.NaN : c * 0.001953125, l == 0xffff ? double.NaN : l * 0.001);
                                }
                                break;

                            case 64777://0xFD09 HFC  Fuel Consumption
                                {
                                    if (itm.len != 8) continue;
                                    md.c.vals("hires-fcons={0:F3} L", hi == 0xffffffff ? double.NaN : hi * 0.001);
                                }
                                break;

                            case 60671:////0xED00 CM  Connection Management
                                {
                                    // Only frames whose byte 0 is 0x20 are decoded: the shown
                                    // group is the top three bytes, the count is byte 3 and the
                                    // size is bytes 1 to 2.
                                    if (itm.len != 8 || FireMath.b0(lo) != 0x20) continue;
                                    md.c.vals("BAM:{0:X6} x{1:D} sz={2:D}", hi >> 8, FireMath.b3(lo), (ushort)(lo >> 8));
                                }
                                break;

                            case 61442: // F002 - EEC3 - Electronic Engine Controller 3
                                md.c.vals("slip={0,4:F1}%; {1,7:F2} / {2,7:F2} rpm", FireMath.xmul(FireMath.b3(lo), 0.4, 0xfa), FireMath.xmul(FireMath.w1(hi), 0.125), FireMath.xmul(FireMath.w1(lo), 0.125));
                                break;

                            case 61445: // F005
                                md.c.vals("gear={0:X2}/{1:X2}; ratio={2,6:F3}", FireMath.b3(lo), FireMath.b0(lo), FireMath.xmul(FireMath.w1(lo), 0.001, 0xfaff));
                                break;

                            case 61441:// F001
                                md.c.vals("brake={0,4:F1}% abs={1:D} ebs={2:D} asr={3:D}/{4:D}", FireMath.xmul(FireMath.b1(lo), 0.4, 0xfa), FireMath.b0(lo) >> 4 & 3, FireMath.b0(lo) >> 6 & 3, FireMath.b0(lo) >> 2 & 3, FireMath.b0(lo) & 3);
                                break;

                            case 65254:// FEE6 - TD - Time Date
                                // Seconds, day and date come from the raw bytes shifted right by
                                // 2; the year counts from 1985; and the two offset bytes are shown
                                // relative to 125.
                                md.c.vals("{0,2:D}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2} {6:+00;-00}:{7:D2}", FireMath.b0(hi) >> 2, FireMath.b3(lo), FireMath.b1(hi) + 1985, FireMath.b2(lo), FireMath.b1(lo), FireMath.b0(lo) >> 2, FireMath.b2(hi) - 125, FireMath.b2(hi) >= 125 ? FireMath.b3(hi) - 125 : 125 - FireMath.b3(hi));
                                break;

                            case 61440: //F000 - Retarder Controller #1
                                md.c.vals("retarder={0:X}/br{1:D} {2,4:D}%/{3,4:D}%/{4,4:D}%", FireMath.b0(lo) & 0xf, FireMath.b0(lo) >> 4 & 3, FireMath.b1(lo) - 125, FireMath.b1(hi) - 125, FireMath.b3(hi) - 125);
                                break;

                            case 65131:// FEAB - 0xBE8B
                                md.c.vals("{0}", FireMath.lo(lo) == 0x2a2a ? "**" : "??");
                                break;

                            case 65091: // FE83 - PTO1/P1
                                md.c.vals("rear PTO: {0:F2} rpm", FireMath.xmul(FireMath.lo(lo), 0.125));
                                break;
                            case 65092: // FE84 - PTO2/P2
                                md.c.vals("front PTO: {0:F2} rpm", FireMath.xmul(FireMath.lo(lo), 0.125));
                                break;
                            case 65093: // FE85 - TBZ1/T1
                                md.c.vals("back TBZ ActH: {0:F1}%", FireMath.xmul(FireMath.b0(lo), 0.4, 0xfa));
                                break;

                            case 65504: // FF20 - Proprietary A
                                md.c.vals("PD: GB={0} HYD={1}; VPH={2}", (FireMath.b1(lo) >> 1) & 1, (FireMath.b3(lo) >> 2) & 1, (FireMath.b0(hi) >> 5) & 1);
                                break;

                            case 65506:// FF22 - Proprietary B
                                md.c.vals("H={0} M={1} L={2}", (FireMath.b1(lo)) & 1, (FireMath.b1(lo) >> 1) & 1, (FireMath.b1(lo) >> 2) & 1);
                                break;

                        }
                    }
                }
                // The work list is emptied for both modes so the next call starts clean.
                mylist.Clear();
                // New rows are added at the end, so when any identifier is new every row is
                // reordered to follow the sorted key order of byidm.
                if (newmsg)
                {
                    int i = 0;
                    foreach (var it in byidm.Values)
                    {
                        byid.Controls.SetChildIndex(it.c, i++);
                    }
                }
                // In live mode the slider follows the growing maximum; otherwise it keeps its
                // position inside the new range.
                tbTime.Maximum = tmax;
                if (timeWasMax)
                {
                    tbTime.Value = tmax;
                }
                byid.ResumeLayout();

                // The detail box follows new data only while a row is selected for it.
                if (showHash != 0)
                {
                    updateBox();
                }
            }

            /// <summary>
            /// Writes the history of the selected identifier, newest first, into the RTF detail
            /// box: as CSV byte columns when CSV is checked, otherwise as decoded lines. Decoded
            /// lines are cached in each entry's dec and reused until a repeat update or a BE toggle
            /// clears them.
            /// </summary>
            internal void updateBox()
            {
                if (showHash == 0) return;
                MSG mq = byidm[showHash];
                if (chCSV.Checked)
                {
                    // RTF needs \par for line breaks, so the CSV rows are emitted as RTF
                    // paragraphs too.
                    sb.Append("time;b0;b1;b2;b3;b4;b5;b6;b7\\par\n");
                    foreach (MD it in mq)
                    {
                        // With BE the columns run from the first data byte (low byte of lo)
                        // upward; otherwise they run from the last byte down, matching the hex
                        // value column.
                        if (chBE.Checked) sb.AppendFormat("{0:HH:mm:ss};{1,3:D};{2,3:D};{3,3:D};{4,3:D};{5,3:D};{6,3:D};{7,3:D};{8,3:D}\\par\n", it.ft, FireMath.b0(it.lo), FireMath.b1(it.lo), FireMath.b2(it.lo), FireMath.b3(it.lo), FireMath.b0(it.hi), FireMath.b1(it.hi), FireMath.b2(it.hi), FireMath.b3(it.hi));
                        else sb.AppendFormat("{0:HH:mm:ss};{1,3:D};{2,3:D};{3,3:D};{4,3:D};{5,3:D};{6,3:D};{7,3:D};{8,3:D}\\par\n", it.ft, FireMath.b3(it.hi), FireMath.b2(it.hi), FireMath.b1(it.hi), FireMath.b0(it.hi), FireMath.b3(it.lo), FireMath.b2(it.lo), FireMath.b1(it.lo), FireMath.b0(it.lo));
                    }
                }
                else
                {
                    sb.Append(chBE.Checked ? "               b0b1b2b3b4b5b6b7\\par\ntime      rep. \\i B7B6B5B4B3B2B1B0\\i0\\par\n" : "time      rep. B7B6B5B4B3B2B1B0\\par\n");
                    foreach (MD it in mq)
                    {
                        var txt = it.dec;
                        if (txt == null)
                        {
                            // A repeated entry shows its first-seen minute and second, the seconds
                            // until it was last seen, and how many times it arrived, each capped
                            // at 999. For example a value first seen at 10:00:01 and last seen at
                            // 10:00:31 with rep 5 shows as 00:01, +30 and 6x. A single entry shows
                            // milliseconds instead.
                            string ts = STR.Invariant(it.rep > 0 ? "{0:mm:ss}\\b +{1,3:F0} {2,3:D}x \\b0 " : "{0:mm:ss.fff}      ", it.ft, Math.Min(999, (it.tm - it.ft).TotalSeconds), Math.Min(999, it.rep + 1));
                            uint hi = it.hi, lo = it.lo, lo2 = FireMath.swap(lo), hi2 = FireMath.swap(hi);
                            // The raw part is the eight bytes in the chosen order; in BE mode it
                            // is italic and uses the byte-swapped halves.
                            txt = chBE.Checked ? STR.Invariant("{0}\\i {1:X8}{2:X8}\\i0 ", ts, lo2, hi2) : STR.Invariant("{0}{1:X8}{2:X8}", ts, hi, lo);
                            try
                            {
                                // Only extended identifiers are decoded. The \cfN and \b codes
                                // color and bold the raw bytes that make up each decoded field, in
                                // the same color as the field's name.
                                if ((it.id & 0x20000000) != 0)
                                    switch ((it.id >> 8) & 0x03ffff)
                                    {
                                        case 65265: //0xFEF1 - CCVS1 - Cruise Control/Vehicle Speed
                                            if (it.len < 3) break;
                                            uint speed = (lo >> 8) & 0xffff;
                                            // A raw speed of 0xFFFF leaves the plain hex line;
                                            // status fields equal to 1 are shown in bold.
                                            if (speed == 0xffff) break;
                                            byte v3 = (byte)(lo >> 24), cl = (byte)(v3 >> 6), br = (byte)((v3 >> 4) & 3), cc = (byte)(v3 & 3), pb = (byte)((lo >> 2) & 3);
                                            txt = ts + STR.Invariant("{0:X8}\\cf2 {1:X2}\\cf1\\b {2:X4}\\cf0\\b0 {3:X2} FMS: speed={4,5:F1} km/h" + (cl == 1 ? " \\b cl={5:D}\\b0 " : " cl={5:D}") + (br == 1 ? " \\b br={6:D}\\b0 " : " br={6:D}") + (cc == 1 ? " \\b cc={7:D}\\b0 " : " cc={7:D}") + " MAN:" + (pb == 1 ? " \\b pb={8:D}\\b0" : " pb={8:D}"), hi, lo >> 24, speed, (byte)lo, speed * 0.00390625, cl, br, cc, pb);
                                            break;

                                        case 61443: //0xF003 EEC2  Electronic Engine Controller 2
                                            if (it.len < 2) break;
                                            byte pedal = (byte)(lo >> 8), load = (byte)(lo >> 16);
                                            if (pedal == 0xff && load == 0xff) break;
                                            txt = ts + STR.Invariant("{0:X8}{1:X2}\\b\\cf2 {2:X2}\\cf1 {3:X2}\\cf0\\b0 {4:X} FMS: \\cf1 pedal\\cf0 ={5,4:F1}% \\cf2 load\\cf0 ={2,3:D}%", hi, lo >> 24, load, pedal, (byte)lo, pedal == 0xff ? double.NaN : pedal * 0.4);
                                            break;

                                        case 65257://0xFEE9 VD  Vehicle Distance / Trip Fuel
                                            if (it.len != 8 || hi == 0xffffffff) break;
                                            txt = ts + STR.Invariant("\\cf1\\b {0:X8}\\cf0\\b0 {1:X8} FMS: fcons={2:F1} L", hi, lo, hi * 0.5);
                                            break;

                                        case 65276://0xFEFC  DD  Dash Display
                                        case 130812://0x1FEFC
                                            if (it.len < 2) break;
                                            int fuel = (int)((lo >> 8) & 0xff);
                                            if (fuel == 0xff) break;
                                            txt = ts + STR.Invariant("{0:X8}{1:X4}\\cf1\\b {2:X2}\\cf0\\b0 {3:X2} FMS: fuel-level={4,5:F1}% CAR:{2,3:D} L", hi, lo >> 16, fuel, (byte)lo, fuel * 0.4);
                                            break;

                                        case 61444: //0xF004 EEC1  Electronic Engine Controller 1
                                            if (it.len < 5) break;
                                            int rpm = (int)((lo >> 24) | ((hi << 8) & 0xff00));
                                            if (rpm == 0xffff) break;
                                            txt = ts + STR.Invariant("{0:X6}\\cf1\\b {1:X4}\\cf2\\b0 {2:X2}\\cf0 {3:X4} FMS: \\cf1 engsp\\cf0 ={4,7:F2} rpm MAN: \\cf2 torque\\cf0 ={5:D}%", hi >> 8, rpm, FireMath.b2(lo), FireMath.lo(lo), rpm * 0.125, FireMath.b2(lo) - 125);
                                            break;

                                        case 65258://0xFEEA  VW Si  Vehicle Weight - Axle Weight
                                            if (it.len < 3) break;
                                            int tw = (int)((lo >> 8) & 0xffff);
                                            if (tw == 0xffff) break;
                                            txt = ts + STR.Invariant("{0:X8}{1:X2}\\cf1\\b {2:X4}\\b0\\cf2 {3:X2}\\cf0  FMS: \\cf2 axle/tire\\cf0 ={3:X2} \\b\\cf1 weight\\b0\\cf0 ={4,7:F1} kg", hi, lo >> 24, tw, FireMath.b0(lo), tw * 0.5);
                                            break;

                                        case 65136://0xFEB0 VW Axle Weight (Vehicle Weight Liftable)
                                            if (it.len < 4) break;
                                            ushort tw2 = (ushort)(lo >> 16);
                                            txt = ts + STR.Invariant("{0:X8}\\cf1\\b {1:X4}\\b0\\cf0 {2:X4} DAF: \\cf1\\b weight\\b0\\cf0 ={3,5:F0} kg", hi, tw2, lo & 0xffff, tw2 == 0xffff ? double.NaN : (lo >> 16) * 10);
                                            break;

                                        case 65253: //0xFEE5 HOURS  Engine Hours
                                            if (it.len < 4 || (lo == 0xffffffff)) break;
                                            txt = ts + STR.Invariant("{0:X8}\\cf1\\b {1:X8}\\cf0\\b0 FMS: \\cf1\\bengine-hours\\cf0\\b0 ={2,12:F2} h", hi, lo, lo * 0.05);
                                            break;

                                        case 65260: //0xFEEC VI  Vehicle Identification
                                            ob.Length = 0;
                                            STR.add(ob, "{0:X8}{1:X8} FMS: VID=\\'", hi, lo);
                                            var t = it.dta;
                                            // Same character rule as the row decoder: stop at the
                                            // length or at a byte of 0xFF, with the text written
                                            // between quotes.
                                            for (int n = 0; n < it.len && ((byte)t) != 0xff; t >>= 8, n++) ob.Append((char)(byte)t);
                                            ob.Append('\'');
                                            txt = ob.ToString();
                                            ob.Length = 0;
                                            break;

                                        case 64977://0xFE11
                                            if (it.len < 5) break;
                                            txt = ts + STR.Invariant("{0:X6}\\b\\cf1 {1:X2}{2:X6}\\b\\cf2 {3:X2}\\b0\\cf0  FMS: \\cf2 {3:X2} \\cf1\\b{4}{5}.{6}{7}\\b0\\cf0",
                                                hi >> 8, FireMath.b0(hi), lo >> 8, FireMath.b0(lo),
                                                (char)FireMath.b1(lo), (char)FireMath.b2(lo), (char)FireMath.b3(lo), (char)FireMath.b0(hi));
                                            break;

                                        case 65217://0xFEC1  - HRVD High Resolution Vehicle Distance 
                                            // Only the first four bytes are required; the trip
                                            // value from the upper four bytes is appended only for
                                            // full 8-byte frames.
                                            if (it.len < 4 || (lo == 0xffffffff)) break; // hrvds/hrtrs
                                            txt = ts + STR.Invariant("{0:X8}\\cf1\\b {1:X8}\\cf0\\b0  FMS: \\cf1\\b tacho\\cf0\\b0 ={2:F3} km", hi, lo, lo * 0.005);
                                            if (it.len != 8 || hi == 0xffffffff) break; // hrtds 
                                            txt += STR.Invariant("; MAN: dtrip={0:F3} km", hi * 0.005);
                                            break;

                                        case 65216://0xFEC0  VDHR High Resolution Vehicle Distance 
                                            if (it.len < 3) break;
                                            ushort time = (ushort)(lo >> 8);
                                            if (time == 0xffff) break;
                                            txt = ts + STR.Invariant("{0:X8}{1:X2}\\b\\cf1 {2:X4}\\b0\\cf0 {3:X2} FMS: service={4:D} km", hi, lo >> 24, time, FireMath.b0(lo), (time * 5) - 160635);
                                            break;

                                        case 65132://FEAC   SPD1-EH  Seal Program Data 1 – Extended High Security 
                                            if (it.len != 8) break;
                                            ushort spd = (ushort)(hi >> 16);
                                            if (spd == 0xffff) break;
                                            ob.Length = 0;
                                            STR.add(STR.add(ob, ts), "\\cf1\\b {0:X4}\\cf0\\b0 {1:X4}\\cf2\\b {2:X8}\\cf0\\b0  FMS: \\cf1\\b speed\\cf0\\b0 ={3,5:F1} km/h", spd, (hi) & 0xffff, lo, spd * 0.00390625);

                                            // Same status decoding as in process() for the first
                                            // driver, followed by the second driver from bits 3 to
                                            // 5, 16 to 19 and the flag in bits 20 to 21.
                                            if (((lo >> 12) & 3) == 1)
                                            {
                                                STR.add(ob, " D1:");
                                                switch (lo & 0x7)
                                                {
                                                    case 0: STR.add(ob, "rest"); break;
                                                    case 1: STR.add(ob, "avail"); break;
                                                    case 2: STR.add(ob, "work"); break;
                                                    case 3: STR.add(ob, "drive"); break;
                                                    case 6: STR.add(ob, "error"); break;
                                                    case 7: STR.add(ob, "N/A"); break;
                                                    default: STR.add(ob, "?{0:D}?", lo & 0x7); break;
                                                }
                                                switch ((lo >> 8) & 0xf)
                                                {
                                                    case 0x1: STR.add(ob, "~4,5"); break;
                                                    case 0x2: STR.add(ob, "!4,5"); break;
                                                    case 0x3: STR.add(ob, "~9h"); break;
                                                    case 0x4: STR.add(ob, "!9h"); break;
                                                    case 0x5: STR.add(ob, "~16h"); break;
                                                    case 0x6: STR.add(ob, "!16h"); break;
                                                    case 0xe: STR.add(ob, "error"); break;
                                                    case 0x0: break;
                                                    case 0xf: break;
                                                    default: STR.add(ob, "??{0:D}?", (lo >> 8) & 0xf); break;
                                                }
                                            }
                                            if (((lo >> 20) & 3) == 1)
                                            {
                                                STR.add(ob, " D2:");
                                                switch ((lo >> 3) & 0x7)
                                                {
                                                    case 0: STR.add(ob, "rest"); break;
                                                    case 1: STR.add(ob, "avail"); break;
                                                    case 2: STR.add(ob, "work"); break;
                                                    case 3: STR.add(ob, "drive"); break;
                                                    case 6: STR.add(ob, "error"); break;
                                                    case 7: STR.add(ob, "N/A"); break;
                                                    default: STR.add(ob, "?{0:D}?", (lo >> 3) & 0x7); break;
                                                }
                                                switch ((lo >> 16) & 0xf)
                                                {
                                                    case 0x1: STR.add(ob, "~4,5"); break;
                                                    case 0x2: STR.add(ob, "!4,5"); break;
                                                    case 0x3: STR.add(ob, "~9h"); break;
                                                    case 0x4: STR.add(ob, "!9h"); break;
                                                    case 0x5: STR.add(ob, "~16h"); break;
                                                    case 0x6: STR.add(ob, "!16h"); break;
                                                    case 0xe: STR.add(ob, "error"); break;
                                                    case 0x0: break;
                                                    case 0xf: break;
                                                    default: STR.add(ob, "??{0:D}?", (lo >> 16) & 0xf); break;
                                                }
                                            }
                                            txt = ob.ToString();
                                            ob.Length = 0;
                                            break;

                                        case 65262://0xFEEE  ET1  Engine Temperature 1
                                            if (it.len < 1) break;
                                            byte c = FireMath.b0(lo), p = FireMath.b1(lo);
                                            ushort a = FireMath.hi(lo);
                                            txt = ts + STR.Invariant("{0:X8}\\cf3 {1:X4}\\cf2 {2:X2}\\cf1\\b {3:X2}\\cf0\\b0  FMS: \\cf1\\b coolant\\cf0\\b0 ={4,3:F0}°C MAN: \\cf2 fuel\\cf0 ={5,3:F0}°C \\cf3 oil\\cf0 ={6,4:F1}°C", hi, a, p, c, c == 0xff ? double.NaN : c - 40, it.len < 2 || p == 0xff ? double.NaN : p - 40, it.len < 4 || a == 0xffff ? double.NaN : a * 0.03125 - 273);
                                            break;

                                        case 65269://0xFEF5  AMBC  Ambient Conditions
                                            if (it.len < 5) break;
                                            ushort a2 = (ushort)((lo >> 24) | (hi << 8));
                                            txt = ts + STR.Invariant("{0:X6}\\cf1\\b {1:X4}\\cf0\\b0 {2:X6} FMS: T={3,4:F1}°C", hi >> 8, a2, lo & 0xffffff, a2 * 0.03125 - 273);
                                            break;

                                        case 65266://0xFEF2  LFE  Fuel Economy
                                            if (it.len < 2) break;
                                            var l = lo & 0xffff;
                                            var c2 = lo >> 16;
                                            if (l == 0xffff && c2 == 0xffff) break;
                                            txt = ts + STR.Invariant(c2 != 0xffff ? "{0:X8}\\cf2 {1:X4}\\cf1\\b {2:X4}\\cf0\\b0  FMS: \\cf1 {4,5:F2} L/h \\cf2 {3,5:F1} km/L \\cf0 (CAR: \\cf1 {5:F3} L\\cf0 )" : "{0:X8}{1:X4}\\cf1\\b {2:X4}\\cf0\\b0  FMS: frate={4,6:F2} L/h (CAR: {5:F3} L)", hi, c2, l, c2 * 0.001953125, l * 0.05, l * 0.001);
                                            break;

                                        case 64777://0xFD09 HFC  Fuel Consumption
                                            if (it.len != 8 || hi == 0xffffffff) break;
                                            txt = ts + STR.Invariant("\\cf1\\b {0:X8}\\cf0\\b0 {1:X8} FMS: fcons={2:F3} L", hi, lo, hi * 0.001);
                                            break;

                                        case 60671: //0xED00 CM  Connection Management
                                            if (it.len != 8 || FireMath.b0(lo) != 0x20) break;
                                            txt = ts + STR.Invariant("\\cf1\\b {0:X6}\\cf0\\b0 {1:X2}\\cf2 {2:X2}\\cf3\\b {3:X4}\\b0\\cf0 {4:X2} BAM:\\cf1\\b {0:X6}\\b0\\cf2  x{2:D}\\cf3\\b  sz\\b0\\cf0 ={3:D}", hi >> 8, FireMath.b0(hi), FireMath.b3(lo), (ushort)(lo >> 8), FireMath.b0(lo));
                                            break;

                                        case 61442: // F002 - EEC3 - Electronic Engine Controller 3
                                            txt = STR.Invariant("{0}{1:X2}\\cf1\\b {2:X4}\\cf0\\b0 {3:X2}\\cf2 {4:X2}\\cf3 {5:X4}\\cf0 {6:X2} \\cf2 slip={7,4:F1}%; \\cf1\\b {8,7:F2} \\cf0\\b0 / \\cf3 {9,7:F2} \\cf0 rpm",
                                                ts,
                                                FireMath.b3(hi), FireMath.w1(hi), FireMath.b0(hi),
                                                FireMath.b3(lo), FireMath.w1(lo), FireMath.b0(lo), FireMath.xmul(FireMath.b3(lo), 0.4, 0xfa), FireMath.xmul(FireMath.w1(hi), 0.125), FireMath.xmul(FireMath.w1(lo), 0.125));
                                            break;

                                        case 61445: // F005
                                            txt = STR.Invariant("{0}{1:X8}\\cf1\\b {2:X2}\\cf2\\b0 {3:X4}\\cf3 {4:X2}\\cf0  gear=\\cf1\\b {2:X2}\\cf0\\b0 /\\cf3 {4:X2}\\cf0 ; \\cf2 ratio={5,6:F2}\\cf0",
                                            ts,
                                            hi, FireMath.b3(lo), FireMath.w1(lo), FireMath.b0(lo),
                                            FireMath.xmul(FireMath.w1(lo), 0.001, 0xfaff));
                                            break;

                                        case 61441://0xF001 ETC-1 Electronic Engine Controller 1
                                            txt = STR.Invariant("{0}{1:X8}{2:X4}\\cf1\\b {3:X2}\\cf2\\b0 {4:X2}\\cf0  \\cf1\\b brake={5,4:F1}% \\b0\\cf2 abs={6:D} ebs={7:D} asr={8:D}/{9:D}\\cf0",
                                            ts,
                                            hi, FireMath.hi(lo), FireMath.b1(lo), FireMath.b0(lo),
                                            FireMath.xmul(FireMath.b1(lo), 0.4, 0xfa), FireMath.b0(lo) >> 4 & 3,
                                            FireMath.b0(lo) >> 6 & 3, FireMath.b0(lo) >> 2 & 3, FireMath.b0(lo) & 3);
                                            break;

                                        case 61440: //F000 - Retarder Controller #1
                                            txt = STR.Invariant("{0}\\cf3 {1:X2}\\cf0 {2:X2}\\cf3\\i {3:X2}\\cf0\\i0 {4:X2}{5:X4}\\cf2 {6:X2}\\cf1 {7:X2}\\cf0  retarder: \\cf1 {13}mode={8:X}{14} {15}brake-assist={9:D}{16} \\cf2 torque={10,4:D}% \\cf3\\i demand={11,4:D}% \\i0 max={12,4:D}% \\cf0",
                                                ts, FireMath.b3(hi), FireMath.b2(hi), FireMath.b1(hi), FireMath.b0(hi),
                                                FireMath.hi(lo), FireMath.b1(lo), FireMath.b0(lo),
                                                FireMath.b0(lo) & 0xf, (FireMath.b0(lo) >> 4) & 3, FireMath.b1(lo) - 125, FireMath.b1(hi) - 125, FireMath.b3(hi) - 125,
                                                (FireMath.b0(lo) & 0xf) == 0 ? "" : "\\b ", (FireMath.b0(lo) & 0xf) == 0 ? "" : " \\b0", ((FireMath.b0(lo) >> 4) & 3) == 0 ? "" : "\\b ", ((FireMath.b0(lo) >> 4) & 3) == 0 ? "" : " \\b0");
                                            break;

                                        // Bits 5 to 7 of byte 0 are the kind, bit 4 a flag and
                                        // bits 0 to 3 an index. Kind 0 with index 1 to 6 shows
                                        // bytes 1 to 7 as UTF-8 text. Kind 1 index 0 shows a time
                                        // and date from bytes 1 to 6; indexes 1 and 2 show a
                                        // 0.125-scaled word and a 0.005 km distance from byte 3
                                        // and the upper bytes.
                                        case 65131://0xFEAB FMS1 FMS standard interface 1
                                            {
                                                byte kind = (byte)((lo >> 5) & 7);
                                                byte qual = (byte)((lo >> 4) & 1);
                                                byte index = (byte)(lo & 0xf);
                                                ob.Length = 0;
                                                STR.add(ob, "{0}{1:X8}{2:X6}\\cf1\\b {3:X2}\\cf0\\b0 ", ts, hi, lo >> 8, FireMath.b0(lo));
                                                STR.add(ob, " CAR2FMS T{0}I{1}Q{2}", kind, index, qual);
                                                switch (kind)
                                                {
                                                    case 0:
                                                        if (index != 0 && index <= 6)
                                                            STR.add(ob, " DID{0}.{1} {2}", index >> 2, (index - 1) % 3 + 1, Encoding.UTF8.GetString(new byte[] { FireMath.b1(lo), FireMath.b2(lo), FireMath.b3(lo), FireMath.b0(hi), FireMath.b1(hi), FireMath.b2(hi), FireMath.b3(hi) }));
                                                        break;
                                                    case 1:
                                                        switch (index)
                                                        {
                                                            case 0:
                                                                STR.add(ob, " TIME: {0:D2}:{1:D2}:{2:D2} {3}.{4}. 20{5:D2}", FireMath.b1(lo), FireMath.b2(lo), FireMath.b3(lo), FireMath.b0(hi), FireMath.b1(hi), FireMath.b2(hi));
                                                                break;
                                                            case 1:
                                                                STR.add(ob, " {0:F2}rpm {1:F3}km", FireMath.xmul(FireMath.w1(lo), 0.125, 0xfeff), (FireMath.b3(lo) | hi << 8) * 0.005);
                                                                break;
                                                            case 2:
                                                                STR.add(ob, " {0:F2}km/h {1:F3}km", FireMath.xmul(FireMath.w1(lo), 0.125, 0xfeff), (FireMath.b3(lo) | hi << 8) * 0.005);
                                                                break;
                                                        }
                                                        break;
                                                }
                                                txt = ob.ToString();
                                                ob.Length = 0;
                                            }
                                            break;
                                    }
                            }
                            catch (Exception x)
                            {
                                txt = STR.Invariant("{0}{1:X8}{2:X8} !! ", ts, it.hi, it.lo, x.Message);
                            }
                            // The line is cached even when no group matched, so the next refresh
                            // only appends it.
                            it.dec = txt;
                        }
                        sb.Append(txt).Append("\\par\n");
                    }
                }
                // The whole box is replaced on every update, and sb is then emptied for the next
                // user.
                box.Rtf = rtfTemplate.Insert(rtfTempIdx, sb.ToString());
                sb.Length = 0;
            }

            /// <summary>
            /// Asks the Task to end by setting shutdown and drops this panel's references; Core
            /// returns when it sees the flag, and Task.Finish closes the link it holds.
            /// </summary>
            internal void stop()
            {
                if (task != null)
                {
                    task.shutdown = true;
                    task = null;
                }
                link = null;
                btOpen.Text = "Open";
            }

            /// <summary>
            /// Opens the panel when the button reads "Open" and closes it otherwise; the old Task
            /// is always stopped first. The password and the hex-parsed rate (-1 when the text is
            /// not hex, 10 for "A") go into the settings before the link is created.
            /// </summary>
            internal void start(object s, EventArgs a)
            {
                if (inevent) return;
                inevent = true;
                bool openit = btOpen.Text == "Open";
                stop();
                if (openit)
                {
                    try
                    {
                        ushort port;
                        // A port that is not a number opens nothing; the field is selected for
                        // correction and the button keeps reading "Open".
                        if (!ushort.TryParse(edPort.Text, out port))
                        {
                            edPort.Focus();
                            edPort.SelectAll();
                        }
                        else
                        {
                            settings.Port = port;
                            settings.Password = edPsw.Text;
                            int rate;
                            settings.Rate = int.TryParse(edRate.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out rate) ? rate : -1;
                            link = new Link.Com
                            {
                                LocalPort = port,
                                SecurityProvider = new LevelSecurity(edPsw.Text, PROTOCOL.Packet),
                            };
                            // The handlers are attached and the Task is started before link.Open
                            // is called.
                            link.On += linkOn;
                            link.Off += linkOff;

                            task = new Task(this);
                            task.Start(this, EventArgs.Empty);

                            link.Open();
                            btOpen.Text = "Close";
                        }
                    }
                    catch (Exception x)
                    {
                        MessageBox.Show(STR.GetLongMessage(x), "Open Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // With Link checked and both halves shown (the button then reads "Single"),
                // closing this panel closes the other too, and opening it opens the other if that
                // one is closed.
                if (chLinked.Checked && btDual.Text != "Dual")
                {
                    if (!openit)
                    {
                        other.stop();
                    }
                    else if (other.btOpen.Text == "Open")
                    {
                        other.start(s, a);
                    }
                }
                inevent = false;
            }

            /// <summary>
            /// Runs on the UI thread when the link comes up and, through BeginInvoke, when the Task
            /// sees a new version reply. restart makes Core reconfigure the device. Firmware below
            /// 4.10 is refused, and so is any hardware type other than 1 or 197, except type 75 at
            /// exactly 4.10; for example firmware 4.09 stops the panel with an error box.
            /// </summary>
            internal void linkOn(object sender, EventArgs e)
            {
                if (task == null) return;
                task.restart = true;
                var ver = task.ver;
                edFwVer.Text = ver != null ? ver.FirmVerStr() : "ON";
                if (ver == null) return;
                if (ver.fwmajor < 4 || ver.fwmajor == 4 && ver.fwminor < 10 || ((byte)ver.ptid != 1 && (byte)ver.ptid != 197 && ((byte)ver.ptid != 75 || ver.fwmajor != 4 || ver.fwminor != 10)))
                {
                    stop();
                    MessageBox.Show(this, STR.Invariant("Unsupported FW {0:D}.{1:D2} or HW {2}/{3:D4}.{4:D2}", ver.fwmajor, ver.fwminor, ver.ptid, ver.hwmajor, ver.hwminor), VerStr, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            /// <summary>
            /// The version field shows OFF only while the control still exists, and the Task is
            /// told to reconfigure once the link is back.
            /// </summary>
            private void linkOff(object sender, EventArgs e)
            {
                if (!IsDisposed)
                {
                    edFwVer.Text = "OFF";
                }
                if (task != null)
                {
                    task.restart = true;
                }
            }

            /// <summary>
            /// Keeps the Link button of both panels in the same state.
            /// </summary>
            private void LinkedClick(object sender, EventArgs e)
            {
                other.chLinked.Checked = chLinked.Checked;
            }

            /// <summary>
            /// When one half is hidden, both are shown and both buttons read "Single". Otherwise
            /// this button reads "Dual" and the other half is hidden: the main panel hides the
            /// second half, the second panel hides the first.
            /// </summary>
            private void DualClick(object sender, EventArgs e)
            {
                if (split.Panel2.Hidden || split.Panel1.Hidden)
                {
                    split.Panel1.Hidden = false;
                    split.Panel2.Hidden = false;
                    main.btDual.Text = second.btDual.Text = "Single";
                }
                else
                {
                    btDual.Text = "Dual";
                    if (this == main)
                    {
                        split.Panel2.Hidden = true;
                    }
                    else
                    {
                        split.Panel1.Hidden = true;
                    }
                }
            }

            /// <summary>
            /// Resets the highlight of the selected row's S button before clearing showHash,
            /// because the lookup needs the old key.
            /// </summary>
            private void clearBox(bool collapse)
            {
                if (showHash != 0)
                {
                    Message m = byidm[showHash].c;
                    m.btShow.BackColor = SystemColors.Control;
                    m.btShow.ForeColor = SystemColors.ControlText;
                }
                box.Clear();
                boxes.Panel2Collapsed = collapse;
                showHash = 0;
            }

            private void SaveClick(object sender, EventArgs e)
            {
                if (svdlg == null)
                {
                    svdlg = new SaveFileDialog() { Filter = fileFilter, DefaultExt = "lct" };
                }
                if (svdlg.ShowDialog() != DialogResult.OK) return;
                save(svdlg.FileName, svdlg.FilterIndex);
            }

            /// <summary>
            /// Saves the view as a .lct file (kind 1) or a CAN LAB log (kind 2).
            /// </summary>
            internal void save(string path, int kind)
            {
                // The notes text is copied into info first so the saved notes match the text box.
                NotesUpdate(false);
                btSave.Enabled = false;
                btLoad.Enabled = false;
                System.IO.FileStream fs = null;
                try
                {
                    fs = new System.IO.FileStream(path, System.IO.FileMode.Create);
                    // CAN LAB export: every stored entry is expanded back into single frames. An
                    // entry with rep repeats gives rep extra frames spread evenly from first-seen
                    // to last-seen time, plus the entry itself at its last-seen time: ft 0 s, tm 3
                    // s and rep 2 give frames at 0 s, 1 s and 3 s.
                    if (kind == 2) // CANLab
                    {
                        StringBuilder sb = new StringBuilder();
                        int idx = 0;
                        var l = new List<MD>();
                        foreach (var it in byidm.Values)
                        {
                            // Walks the main ring back from mi and then the thinned ring back from
                            // ti, the same newest-first order as MSG.GetEnumerator.
                            int tot = it.mn + it.tn, i = it.mi;
                            for (; tot > 0; tot--)
                            {
                                if (tot == it.tn) i = it.ti;
                                if (--i < 0) i = 1023;
                                MD m = tot > it.tn ? it.mq[i] : it.tq[i];
                                for (int rep = 0; rep < m.rep; rep++)
                                {
                                    l.Add(new MD() { st = m.st, id = m.id, lo = m.lo, hi = m.hi, tm = m.ft.AddSeconds((m.tm - m.ft).TotalSeconds * rep / (m.rep + 1)), ft = m.ft });
                                }
                                l.Add(m);
                            }
                        }
                        // All frames of all identifiers are merged into one time-ordered list,
                        // with equal times ordered by identifier.
                        l.Sort(delegate (MD x, MD y) { int n = x.tm.CompareTo(y.tm); if (n != 0) return n; return x.id.CompareTo(y.id); });
                        foreach (MD m in l)
                        {
                            // Standard identifiers are written as their 11-bit value with "-" in
                            // the extended column; extended ones are split into bits 18 to 28 and
                            // the low 18 bits, which load() joins again. Data bytes are written in
                            // decimal, first byte first.
                            STR.ln(STR.add(sb, (m.id & 0x20000000) == 0
                                ? ">\t{0}\t{1:H:mm:ss.fff}\tStd\t{2}\t-\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}"
                                : ">\t{0}\t{1:H:mm:ss.fff}\tExt\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}",
                                idx++, m.tm, (m.id >> 18) & 0x7ff, m.id & 0x3ffff, m.len, FireMath.b0(m.lo), FireMath.b1(m.lo), FireMath.b2(m.lo), FireMath.b3(m.lo), FireMath.b0(m.hi), FireMath.b1(m.hi), FireMath.b2(m.hi), FireMath.b3(m.hi)
                            ));
                        }
                        ARR.Write(fs, Encoding.UTF8.GetBytes(sb.ToString()));
                    }
                    else
                    {
                        // The .lct layout is read back by load() in the same order and must change
                        // together with it: the header values 0xF1 and 0xCC, the identifier count,
                        // then for each identifier its id, length, hidden flag and record count.
                        ARR.w(ARR.b(ARR.b(fs, 0xF1), 0xCC), byidm.Count);
                        foreach (var it in byidm.Values)
                        {
                            Application.DoEvents();
                            // Each identifier stores whether its row is hidden, so a load can
                            // restore the filter.
                            ARR.w(ARR.b(ARR.b(ARR.u(fs, it.m.id), it.m.len), !it.c.Visible), it.mn + it.tn);
                            int tot = it.mn + it.tn, i = it.mi;
                            for (; tot > 0; tot--)
                            {
                                if (tot == it.tn) i = it.ti;
                                if (--i < 0) i = 1023;
                                MD m = tot > it.tn ? it.mq[i] : it.tq[i];
                                // Each record holds lo, hi, the last-seen and first-seen ticks and
                                // the repeat count, newest first.
                                ARR.u(ARR.l(ARR.l(ARR.u(ARR.u(fs, m.lo), m.hi), m.tm.Ticks), m.ft.Ticks), m.rep);
                            }
                        }
                        // The notes part is written only when there is something in it; load()
                        // detects it by finding bytes left after the history.
                        if (info.Count > 0 || !STR.IsEmptyOrNull(info.notes))
                        {
                            ARR.i(ARR.pstr(fs, info.notes), info.Count);
                            foreach (var it in info)
                            {
                                // Row times are stored as UTC ticks; load() turns them back into
                                // local time.
                                ARR.pstr(ARR.pstr(ARR.l(fs, it.time.ToUniversalTime().Ticks), it.name), it.value);
                            }
                        }
                    }
                    fs.Close();
                    fs = null;
                    btSave.Enabled = true;
                    btLoad.Enabled = true;
                }
                catch (Exception x)
                {
                    MessageBox.Show(this, STR.GetLongMessage(x), "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    btSave.Enabled = true;
                    btLoad.Enabled = true;
                    // On error the stream is closed without a second exception, and both buttons
                    // are enabled again.
                    if (fs != null) try { fs.Close(); } catch { }
                }
            }

            private void LoadClick(object sender, EventArgs e)
            {
                if (lddlg == null)
                {
                    lddlg = new OpenFileDialog() { Filter = fileFilter, DefaultExt = "lct" };
                }
                if (lddlg.ShowDialog() != DialogResult.OK) return;
                load(lddlg.FileName, lddlg.FilterIndex);
            }

            /// <summary>
            /// Loads a saved .lct file (kind 1) or a CAN LAB log (kind 2) into the view.
            /// </summary>
            internal void load(string path, int kind)
            {
                // Keys of rows saved as hidden; they are hidden again after the loaded frames have
                // been processed.
                List<ulong> hides = null;
                btSave.Enabled = false;
                btLoad.Enabled = false;
                System.IO.FileStream fs = null;
                try
                {
                    fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    if (kind == 2) // CANLab
                    {
                        // CAN LAB import: fields are split by white space; field 2 is the time, 3
                        // "Std" or "Ext", 4 the bits 18 to 28 part, 5 the low 18 bits for Ext, 6
                        // the length, and up to eight decimal data bytes follow. Lines not
                        // starting with '>' or with too few fields are skipped.
                        string ln;
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                        {
                            // The log holds only a time of day, so each frame gets today's UTC
                            // date.
                            var n = DateTime.UtcNow;
                            var d = n.Date;
                            var l = toproc;
                            // The queue stays locked for the whole read, so the Task thread cannot
                            // add live frames in between; it is cleared first so only file frames
                            // get processed.
                            lock (l)
                            {
                                toproc.Clear();
                                while ((ln = sr.ReadLine()) != null)
                                {
                                    Application.DoEvents();
                                    if (ln.Length < 9 || ln[0] != '>') continue;
                                    var s = STR.SplitByWhite(ln);
                                    if (s.Length < 6) continue;
                                    if (s[3] != "Std" && s[3] != "Ext") continue;
                                    var t = DateTime.ParseExact(s[2], "H:mm:ss.fff", Lang.XxInfo);
                                    t = new DateTime(d.Year, d.Month, d.Day, t.Hour, t.Minute, t.Second, t.Millisecond, DateTimeKind.Utc);

                                    uint f = uint.Parse(s[4]) << 18;
                                    if (s[3] == "Ext") f |= 0x20000000 | uint.Parse(s[5]);

                                    byte k = byte.Parse(s[6]);
                                    ulong p = 0;
                                    for (int i = 0; i < 8 && i + 7 < s.Length; i++)
                                    {
                                        p |= ulong.Parse(s[i + 7]) << (i << 3);
                                    }

                                    // The length goes into bits 16 to 19 of st, where MD.len reads
                                    // it, and the data bytes sit first byte lowest in lo and hi.
                                    var it = new MA() { it = new CanReceive.M() { id = f, st = (uint)k << 16, lo = (uint)p, hi = (uint)(p >> 32), }, tm = n = t, ft = n };
                                    toproc.Add(it);
                                }
                            }
                        }
                    }
                    else
                    {
                        byte ver = 0;
                        // Only header 0xF1 followed by 0xCC or 0xCB is accepted. Any other file
                        // returns at once without clearing the current view.
                        if (ARR.b(fs) != 0xF1 || ((ver = ARR.b(fs)) != 0xcc && ver != 0xcb))
                        {
                            fs.Close();
                            btSave.Enabled = true;
                            btLoad.Enabled = true;
                            return;
                        }
                        lock (toproc)
                        {
                            toproc.Clear();
                            var l = new List<MA>();
                            // Records are stored newest first; each identifier's list is reversed
                            // so process() sees them oldest first and rebuilds the rings in the
                            // right order.
                            for (int cnt = ARR.w(fs); cnt-- > 0;)
                            {
                                Application.DoEvents();
                                uint id = ARR.u(fs);
                                byte len = ARR.b(fs);
                                bool hide = (ARR.b(fs) & 1) != 0;
                                if (hide)
                                {
                                    if (hides == null) hides = new List<ulong>();
                                    hides.Add(MSG.GetHash(id, len, vehicle));
                                }
                                for (int n = ARR.w(fs); n-- > 0;)
                                {
                                    var it = new MA() { it = new CanReceive.M() { id = id, st = (uint)len << 16, lo = ARR.u(fs), hi = ARR.u(fs) } };
                                    it.tm = new DateTime(ARR.l(fs), DateTimeKind.Utc);
                                    // Header 0xCB files have no first-seen time or repeat count
                                    // per record, so the first-seen time equals the last-seen time
                                    // and rep stays 0.
                                    if (ver == 0xcb)
                                    {
                                        it.ft = it.tm;
                                    }
                                    else
                                    {
                                        it.ft = new DateTime(ARR.l(fs), DateTimeKind.Utc);
                                        it.rc = ARR.u(fs);
                                    }
                                    l.Add(it);
                                }
                                l.Reverse();
                                toproc.AddRange(l);
                                l.Clear();
                            }
                        }

                        // Update is set during the bulk reload of the note rows and cleared after,
                        // and the old notes and rows are dropped even if the file has none.
                        info.Update = true;
                        info.notes = null;
                        info.Clear();
                        if (fs.Position < fs.Length)
                        {
                            info.notes = ARR.pstr(fs);
                            for (int cnt = ARR.i(fs); cnt-- > 0;)
                            {
                                info.Add(new ValueInfo() { time = new DateTime(ARR.l(fs)).ToLocalTime(), name = ARR.pstr(fs), value = ARR.pstr(fs) });
                            }
                        }
                        info.Update = false;
                        NotesUpdate(true);
                    }
                    fs.Close();
                    fs = null;
                    btSave.Enabled = true;
                    btLoad.Enabled = true;
                }
                catch (Exception x)
                {
                    MessageBox.Show(this, STR.GetLongMessage(x), "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    btSave.Enabled = true;
                    btLoad.Enabled = true;
                    if (fs != null) try { fs.Close(); } catch { }
                }
                // Runs after success and after an error alike: the view and its time range are
                // reset, whatever got queued is processed, and rows saved as hidden are hidden
                // again.
                fs = null;
                suspl();
                clearView();
                process();
                if (hides != null)
                {
                    foreach (ulong id in hides)
                    {
                        byidm[id].c.Visible = false;
                    }
                }
                resumel();
            }

            /// <summary>
            /// The rate is shown in hex, so the default 10 appears as "A", the form start() parses
            /// back.
            /// </summary>
            internal void updateFromSettings()
            {
                edPort.Text = settings.Port.ToString();
                edRate.Text = settings.Rate.ToString("X");
                edPsw.Text = settings.Password;
            }

            internal void storeToSettings()
            {
            }

            /// <summary>
            /// showHash is cleared before clearBox runs, so clearBox skips its byidm lookup on the
            /// map that was just emptied. Resetting the time range and timeWasMax puts the slider
            /// back to the live position for the next data.
            /// </summary>
            internal void clearView()
            {
                showHash = 0;
                focusId = -1;
                focusMsg = null;
                box.Clear();
                byid.Controls.Clear();
                byidm.Clear();
                dtFirst = DateTime.MaxValue;
                dtLast = DateTime.MinValue;
                timeWasMax = true;
                clearBox(true);
            }

            /// <summary>
            /// Controls whose layout suspl and resumel suspend and resume together around bulk
            /// changes.
            /// </summary>
            Control[] suspend;

            internal void suspl()
            {
                UI.SuspendLayout(this, suspend);
            }

            internal void resumel()
            {
                UI.ResumeLayout(this, suspend);
            }

            internal CanPanel(bool main)
            {
                // Eight filter rows, one per device box, with idx 0 to 7.
                cantools = new CanBoxTools[8] { new CanBoxTools(this, 0), new CanBoxTools(this, 1), new CanBoxTools(this, 2), new CanBoxTools(this, 3), new CanBoxTools(this, 4), new CanBoxTools(this, 5), new CanBoxTools(this, 6), new CanBoxTools(this, 7) };
                CreateAnalyzeTool();
                suspend = new Control[] { tools, tsAnalyze, boxes, byid };
                UI.SuspendLayout(this, suspend);
                UI.AddItems(tools, new ToolStripItem[] { btOpen, edPort, edRate, edPsw, edFwVer, new ToolStripSeparator(), btSave, btLoad, btClear, new ToolStripSeparator(), btDual, chLinked, new ToolStripSeparator(), chNoCfg, new ToolStripSeparator(), chAnalyze, chNotes });
                UI.AddControl(boxes.Panel1, byid);
                UI.AddControl(boxes.Panel2, box = new DebugLog(main ? "MainBox" : "SecondBox") { Dock = DockStyle.Fill, Font = fMono, ReadOnly = true, MaxLines = 2100 });
                UI.AddControl(snote.Panel1, boxes);
                CreateNotesPanel(snote.Panel2);
                UI.AddControls(this, new Control[] { snote, tbTime, tsAnalyze, cantools[7], cantools[6], cantools[5], cantools[4], cantools[3], cantools[2], cantools[1], cantools[0], tools });
                this.Size = new Size(600, 500);
                UI.ResumeAndPerformLayout(this, suspend);
                btOpen.Click += start;
                btDual.Click += DualClick;
                btSave.Click += SaveClick;
                btLoad.Click += LoadClick;
                btAll.Click += ShowAllClick;
                btKnown.Click += ShowKnownClick;
                btChanging.Click += ChangingClick;
                chAnalyze.Click += AnalyzeClick;
                chLinked.Click += LinkedClick;
                btClear.Click += delegate (object s, EventArgs e) { clearView(); };
                chNoCfg.CheckedChanged += delegate (object s, EventArgs e) { nocfg = chNoCfg.Checked; };
                // The last step performs a click on box 0's label; on a fresh panel onebox is
                // false, so SingleClick switches the panel into single-box mode.
                cantools[0].lbl.PerformClick();
            }
        }

        /// <summary>
        /// One batch of received frames sharing one receive time. Task.Core fills m with a whole
        /// poll result, while the loaders and getByTime use the single frame it. ft is the
        /// first-seen time and rc the repeat count a frame carries from a saved file.
        /// </summary>
        internal class MA : IEnumerable<CanReceive.M>
        {
            public DateTime tm;
            public CanReceive.M? it;
            public CanReceive.M[] m;
            public DateTime ft;
            public uint rc;

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public IEnumerator<CanReceive.M> GetEnumerator()
            {
                // The single frame comes first, then the array, so either form can be walked the
                // same way.
                if (it != null) yield return it.Value;
                if (m != null)
                {
                    foreach (var it2 in m)
                    {
                        yield return it2;
                    }
                }
            }
        }

        /// <summary>
        /// Explicit layout makes dta share its bytes with lo and hi: on the little-endian platforms
        /// used here lo is the low 32 bits of dta and hi the high 32 bits, so writing one form
        /// changes the other.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal class MD
        {
            [FieldOffset(0)]
            public uint st;
            [FieldOffset(4)]
            public uint id;
            [FieldOffset(8)]
            public ulong dta;
            [FieldOffset(8)]
            public uint lo;
            [FieldOffset(12)]
            public uint hi;
            /// <summary>
            /// Number of extra arrivals of the same data merged into this entry; 0 means it was
            /// seen once.
            /// </summary>
            [FieldOffset(16)]
            public uint rep;
            [FieldOffset(24)]
            public DateTime tm;
            [FieldOffset(32)]
            public DateTime ft;
            /// <summary>
            /// Cached RTF line built by updateBox; null means it must be rebuilt.
            /// </summary>
            [FieldOffset(40)]
            public string dec;

            public byte len
            {
                // The length lives in bits 16 to 19 of st, so st 0x00080000 gives 8.
                get { return (byte)((st >> 16) & 0x0f); }
            }

            /// <summary>
            /// Only status, id and data are carried over; times and repeat count are lost.
            /// getByTime uses this conversion to hand an entry back to process().
            /// </summary>
            public static implicit operator CanReceive.M(MD it)
            {
                return new CanReceive.M()
                {
                    st = it.st,
                    id = it.id,
                    dta = it.dta
                };
            }
        }

        /////////////////////////////////////////////////////////////////////////

        internal class MSG : IEnumerable<MD>
        {
            /// <summary>
            /// Row control of this identifier. It also tells which panel, and so which vehicle
            /// setting, the entry belongs to.
            /// </summary>
            internal Message c = null;
            public string idstr;

            /// <summary>
            /// The newest frame received for this key; process() writes it again on every frame.
            /// </summary>
            public CanReceive.M m;

            /// <summary>
            /// Main ring of the last 1024 data changes, each with its repeat count and time span.
            /// </summary>
            public MD[] mq;
            /// <summary>
            /// Thinned ring that receives entries pushed out of the full main ring, at most one per
            /// first-seen second.
            /// </summary>
            public MD[] tq;
            /// <summary>
            /// mi is the next slot to write in the main ring and mn the number of used slots, up to
            /// 1024; ti and tn are the same for the thinned ring.
            /// </summary>
            public int mi, mn;
            public int ti, tn;
            /// <summary>
            /// Matches the literal 1024 and 1023 used in process(), save(), first and the
            /// enumerator, so they must change together.
            /// </summary>
            public const int max = 1024;

            /// <summary>
            /// Group marks placed in bits 52 to 55 before GetHash shifts left by 8, so they end up
            /// as the top nibble of the key and decide the sort order. Recognized groups without a
            /// mark sort first, then H1 to H6, then connection management (H7) and unrecognized
            /// groups (H8).
            /// </summary>
            const ulong H1 = 0x0010000000000000;
            const ulong H2 = 0x0020000000000000;
            const ulong H3 = 0x0030000000000000;
            const ulong H4 = 0x0040000000000000;
            const ulong H5 = 0x0050000000000000;
            const ulong H6 = 0x0060000000000000;
            const ulong H7 = 0x0070000000000000;
            const ulong H8 = 0x0080000000000000;

            public int total
            {
                get { return mn + tn; }
            }

            public ulong hash
            {
                get { return GetHash(m.id, m.len, mvehicle); }
            }

            /// <summary>
            /// Builds the sort and lookup key of a frame. For an extended id it keeps the flag
            /// bits, moves bits 0 to 23 up by 5 and bits 24 to 28 down to 0 to 4, and adds the
            /// group mark. For example 0x18FEF100 with the flag becomes 0x3FDE2018 with H2, then
            /// 0x2000003FDE201808 after the shift with length 8. A standard id is its 11-bit value,
            /// so it sorts before every extended one. Equal ids with another length give another
            /// key.
            /// </summary>
            public static ulong GetHash(uint id, byte len, V vehicle)
            {
                ulong hash;
                if ((id & 0x20000000) != 0)
                {
                    hash = (id & 0xFFFFFFFFE0000000) | ((id & 0xFFFFFF) << 5) | ((id & 0x1F000000) >> 24);
                    switch ((id >> 8) & 0x3ffff)
                    {
                        case 61444: //0xF004 EEC1  Electronic Engine Controller 1
                            hash |= H1;
                            break;

                        case 65265: //0xFEF1 - CCVS1 - Cruise Control/Vehicle Speed
                            hash |= H2;
                            break;

                        case 61440: //F000 - Retarder Controller #1
                        case 61441:// F001 ETC-1 Electronic Engine Controller 1
                        case 61443: //0xF003 EEC2  Electronic Engine Controller 2
                        case 65266://0xFEF2  LFE  Fuel Economy
                            hash |= H3;
                            break;

                        case 65131://0xFEAB FMS1 - FMS standard interface 1
                        case 65132://FEAC   SPD1-EH  Seal Program Data 1 – Extended High Security 
                            hash |= H4;
                            break;

                        case 65262://0xFEEE  ET1  Engine Temperature 1
                        case 65269://0xFEF5  AMBC  Ambient Conditions
                            hash |= H5;
                            break;

                        case 61442: // F002 - EEC3 - Electronic Engine Controller 3
                        case 61445: // F005 - ETC-4 - Electronic Transmission Controller 4
                        case 64932://0xFDA4
                        case 64977://0xFE11
                        case 65091: // FE83 - PTO1/P1
                        case 65092: // FE84 - PTO2/P2
                        case 65093: // FE85 - TBZ1/T1
                        case 65136: //0xFEB0 vw VW  Vehicle Weight
                        case 65216://0xFEC0  VDHR High Resolution Vehicle Distance 
                        case 65253: //0xFEE5 HOURS  Engine Hours
                        case 65254:// FEE6 - TD - Time Date
                        case 65258://0xFEEA  VW Si  Vehicle Weight - Axle Weight
                        case 65260: //0xFEEC VI  Vehicle Identification
                        case 65504: // FF20 - Proprietary A
                        case 65506:// FF22 - Proprietary B
                            hash |= H6;
                            break;

                        case 60415: //0xEC00 TP  Transport Protocol - Connection Management
                        case 60671://0xED00 CM  Connection Management
                            // Connection-management frames are keyed with the source byte in bits
                            // 21 to 28 and the inverted bits 8 to 23 below it, so they group by
                            // source.
                            hash = H7 | (id & 0xFFFFFFFFE0000000) | ((~id & 0xFFFF00) >> 3) | ((id & 0xFF) << 21) | ((id & 0x1F000000) >> 24);
                            break;

                        case 64777://0xFD09 HFC  Fuel Consumption
                        case 65217://0xFEC1  - HRVD High Resolution Vehicle Distance 
                        case 65257://0xFEE9 VD  Vehicle Distance / Trip Fuel
                        case 65276://0xFEFC  DD  Dash Display
                        case 130812://0x1FEFC
                            break;

                        default:
                            hash |= H8;
                            break;
                    }
                }
                else
                {
                    hash = (id >> 18);
                }
                // The length takes the low byte, which is why ShowKnownClick compares against the
                // shifted mark 0x7000000000000000.
                return (hash << 8) | len;
            }

            /// <summary>
            /// IsA is true for standard identifiers and IsB for extended ones.
            /// </summary>
            public bool IsA
            {
                get { return (m.id & 0x20000000) == 0; }
            }

            public bool IsB
            {
                get { return (m.id & 0x20000000) != 0; }
            }

            internal CanPanel master
            {
                get { return c == null ? null : c.m; }
            }

            /// <summary>
            /// Without a row control there is no panel, so such an entry counts as Any.
            /// </summary>
            internal V mvehicle
            {
                get { return c == null ? V.Any : c.m.vehicle; }
            }

            static readonly Color bgTacho = Color.YellowGreen;
            static readonly Color fgTacho = Color.Black;
            static readonly Color bgLevel = Color.LightBlue;
            static readonly Color fgLevel = Color.Black;
            static readonly Color fgRate = Color.White;
            static readonly Color bgConsum = Color.Navy;
            static readonly Color fgConsum = Color.WhiteSmoke;
            static readonly Color bgSpeed = Color.Orange;
            static readonly Color fgSpeed = Color.Black;
            static readonly Color fgAccel = Color.White;
            static readonly Color bgOther = Color.Brown;
            static readonly Color fgOther = Color.LightGray;
            static readonly Color bgUnknown = Color.LightGray;
            static readonly Color fgUnknown = Color.Black;
            /// <summary>
            /// Applies the colors only when the panel's vehicle is Any or equals v; for a different
            /// vehicle the row is grey.
            /// </summary>
            public void colorize(V v, Color bId, Color fId, Color bVal, Color fVal)
            {
                var mv = mvehicle;
                if (mv != V.Any && mv != v)
                {
                    colorize(bgUnknown, fgUnknown);
                    return;
                }
                c.colorize(bId, fId, bVal, fVal);
            }

            public void colorize(V v, Color bg, Color fg)
            {
                var mv = mvehicle;
                if (mv != V.Any && mv != v)
                {
                    colorize(bgUnknown, fgUnknown);
                    return;
                }
                c.colorize(bg, fg, bg, fg);
            }

            public void colorize(Color bId, Color fId, Color bVal, Color fVal)
            {
                c.colorize(bId, fId, bVal, fVal);
            }

            public void colorize(Color bg, Color fg)
            {
                c.colorize(bg, fg, bg, fg);
            }

            /// <summary>
            /// Picks the row colors from the group number of the newest frame; id and value fields
            /// can differ. Standard identifiers keep the default control colors.
            /// </summary>
            public void colorize()
            {
                if ((m.id & 0x20000000) != 0)
                {
                    switch ((m.id >> 8) & 0x3ffff)
                    {
                        case 65217://0xFEC1  - HRVD High Resolution Vehicle Distance 
                            colorize(bgTacho, fgTacho);
                            break;

                        case 64777://0xFD09 HFC  Fuel Consumption
                        case 65257://0xFEE9 VD  Vehicle Distance / Trip Fuel
                            colorize(bgConsum, fgConsum);
                            break;

                        case 65266://0xFEF2  LFE  Fuel Economy
                            colorize(bgConsum, fgRate);
                            break;

                        case 65265: //0xFEF1 - CCVS1 - Cruise Control/Vehicle Speed
                            colorize(bgSpeed, fgSpeed);
                            break;

                        case 61444: //0xF004 EEC1  Electronic Engine Controller 1
                            colorize(bgSpeed, fgAccel);
                            break;

                        case 65132: //FEAC   SPD1-EH  Seal Program Data 1 – Extended High Security 
                            colorize(bgOther, fgOther, bgSpeed, fgSpeed);
                            break;

                        case 65216://0xFEC0  VDHR High Resolution Vehicle Distance 
                            colorize(bgTacho, fgTacho, bgOther, fgOther);
                            break;

                        case 64933://0xFDA5
                        case 65131://0xFEAB FMS1
                        case 65253: //0xFEE5 HOURS  Engine Hours
                        case 65254:// FEE6 - TD - Time Date
                        case 65262://0xFEEE  ET1  Engine Temperature 1
                        case 65269://0xFEF5  AMBC  Ambient Conditions
                            colorize(bgOther, fgOther);
                            break;

                        case 61440: //F000 - Retarder Controller #1
                            colorize(bgOther, fgOther, bgSpeed, fgAccel);
                            break;

                        case 61441://0xF001 ETC-1 Electronic Engine Controller 1
                        case 61443: //0xF003 EEC2  Electronic Engine Controller 2
                        case 61445: // F005
                            colorize(bgSpeed, fgAccel, bgOther, fgOther);
                            break;

                        case 61442: // F002 - EEC3 - Electronic Engine Controller 3
                            colorize(bgSpeed, fgAccel, bgSpeed, fgSpeed);
                            break;

                        case 64932://0xFDA4
                        case 65091: // FE83 - PTO1/P1
                        case 65092: // FE84 - PTO2/P2
                        case 65093: // FE85 - TBZ1/T1
                        case 65198://0xFEAE
                        case 65223://0xFEC7
                        case 65263://0xFEEF
                        case 65441://0xFFA1
                        case 65504: // FF20 - Proprietary A
                        case 65506:// FF22 - Proprietary B
                            colorize(bgOther, fgOther, bgUnknown, fgUnknown);
                            break;

                        case 65276://0xFEFC  DD  Dash Display
                        case 130812://0x1FEFC
                            colorize(bgLevel, fgLevel);
                            break;

                        default:
                            colorize(bgUnknown, fgUnknown);
                            break;
                    }
                }
            }

            public MD first
            {
                // Returns the most recently written main-ring entry (the slot before mi), or null
                // when the ring is empty.
                get { return mn > 0 ? mq[(mi == 0 ? 1023 : mi - 1)] : null; }
            }

            /// <summary>
            /// Yields the whole history newest first: the main ring backward from mi, then the
            /// thinned ring backward from ti. With mn 3, mi 3 and tn 0 that is mq[2], mq[1], mq[0].
            /// </summary>
            public IEnumerator<MD> GetEnumerator()
            {
                for (int n = mn + tn, i = mi; n > 0; n--)
                {
                    if (n == tn)
                        i = ti;
                    if (--i < 0)
                        i = 1023;
                    yield return n > tn ? mq[i] : tq[i];
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// One on-screen row per key: S opens its history in the detail box, F focuses the device
        /// filter on it, and the time label shows when it was last updated. A second text line for
        /// decoded values is added on first use.
        /// </summary>
        internal class Message : UserControl
        {
            internal CanPanel m;
            internal int id;
            internal ulong hash;
            internal Button btShow = new Button() { Text = "S", Font = fTool, FlatStyle = FlatStyle.Popup, Dock = DockStyle.Left, Size = new Size(15, H2), TabStop = false };
            internal TextBox edId = new TextBox() { Font = fMono, ReadOnly = true, Dock = DockStyle.Left, Size = new Size(62, H2), TextAlign = HorizontalAlignment.Center };
            internal TextBox edVal = new TextBox() { Font = fMono, Dock = DockStyle.Fill, Size = new Size(120, H2), TextAlign = HorizontalAlignment.Right };
            internal Button btFocus = new Button() { Text = "F", Font = fTool, FlatStyle = FlatStyle.Popup, Dock = DockStyle.Right, Size = new Size(15, H2), TabStop = false };
            internal Label lbTime = new Label() { Font = fTool, Dock = DockStyle.Right, Size = new Size(30, H2), AutoSize = false, TextAlign = ContentAlignment.MiddleCenter };
            TextBox edVals = null;
            public Message(CanPanel m)
            {
                this.m = m;
                this.Dock = DockStyle.Top;
                if (m.chBE.Checked) edVal.TextAlign = HorizontalAlignment.Left;
                this.Size = new Size(240, H2);
                this.Margin = new Padding(1, 1, 5, 1);
                Control[] suspend = new Control[] { edVal, btFocus, lbTime, edId, btShow };
                UI.SuspendLayout(this, suspend);
                UI.AddControls(this, suspend);
                UI.ResumeAndPerformLayout(this, suspend);
                btShow.Click += ShowClick;
                btFocus.Click += FocusClick;
            }

            internal void colorize(Color bId, Color fId, Color bVal, Color fVal)
            {
                edId.BackColor = bId;
                edId.ForeColor = fId;
                edVal.BackColor = bVal;
                edVal.ForeColor = fVal;
            }

            /// <summary>
            /// A null text hides the decoded line and shrinks the row to one line; any text makes
            /// the row 40 pixels high and shows the line, created on first need.
            /// </summary>
            internal void vals(string ln)
            {
                if (ln == null)
                {
                    if (edVals != null) edVals.Visible = false;
                    this.Size = new Size(240, H2);
                    return;
                }
                if (edVals == null || !edVals.Visible)
                {
                    if (edVals == null) edVals = new TextBox() { Font = fMono, Dock = DockStyle.Bottom, Size = new Size(240, H2) };
                    edVals.Visible = true;
                    this.Size = new Size(240, 40);
                    this.Controls.Add(edVals);
                }
                edVals.Text = ln;
            }

            /// <summary>
            /// When the format or its arguments fail, the format text itself is shown after "!! ".
            /// </summary>
            internal void vals(string fmt, params object[] args)
            {
                try
                {
                    vals(STR.Invariant(fmt, args));
                }
                catch
                {
                    vals("!! " + fmt);
                }
            }

            /// <summary>
            /// Toggles the focus on this identifier. Only one row can hold it, and the previous
            /// row's highlight is reset first. restart makes Task.Core reconfigure the device with
            /// a single filter for it, or with the eight boxes again.
            /// </summary>
            private void FocusClick(object sender, EventArgs e)
            {
                if (m.focusMsg != null)
                {
                    m.focusMsg.btFocus.BackColor = SystemColors.Control;
                    m.focusMsg.btFocus.ForeColor = SystemColors.ControlText;
                    m.focusMsg = null;
                }
                if ((m.focusId = m.focusId == id ? -1 : id) >= 0)
                {
                    m.focusMsg = this;
                    btFocus.BackColor = SystemColors.ControlText;
                    btFocus.ForeColor = SystemColors.Control;
                }
                if (m.task != null)
                {
                    m.task.restart = true;
                }
            }

            /// <summary>
            /// Pressing S on the shown row closes the detail box. Pressing it on another row moves
            /// the highlight there and fills the box with that row's history.
            /// </summary>
            private void ShowClick(object sender, EventArgs e)
            {
                if (m.showHash == hash)
                {
                    m.showHash = 0;
                    m.boxes.Panel2Collapsed = true;
                    m.box.Clear();
                    btShow.BackColor = SystemColors.Control;
                    btShow.ForeColor = SystemColors.ControlText;
                }
                else
                {
                    if (m.showHash != 0)
                    {
                        Message v = m.byidm[m.showHash].c;
                        v.btShow.BackColor = SystemColors.Control;
                        v.btShow.ForeColor = SystemColors.ControlText;
                    }
                    m.box.Clear();
                    m.boxes.Panel2Collapsed = false;
                    m.showHash = hash;
                    m.updateBox();
                    btShow.BackColor = SystemColors.ControlText;
                    btShow.ForeColor = SystemColors.Control;
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////

        internal partial class Task : Transmitter.Closing
        {
            /// <summary>
            /// Background worker of one panel: Core configures the device and polls it, and the
            /// UI-thread controls reach it only through the fields below. Results go back to the UI
            /// thread with BeginInvoke.
            /// </summary>
            CanPanel m;
            /// <summary>
            /// Device version reply; null until the device has answered.
            /// </summary>
            internal Versions ver = null;
            /// <summary>
            /// restart ends the inner polling loop so Core reconfigures the device; shutdown ends
            /// Core.
            /// </summary>
            internal bool restart = false, shutdown = false;
            /// <summary>
            /// Mailboxes filled on the UI thread and emptied by Core: setbox holds a box to write,
            /// getbox a box index to read, or -1 for none.
            /// </summary>
            internal CanMessage setbox = null;
            internal int getbox = -1;

            /// <summary>
            /// Looks at each incoming packet before the base handling. A one-byte text line of 0x80
            /// framed by newlines on a local link is answered with "atz". A version reply updates
            /// ver and DeviceId, and only a first reply, another device or another firmware string
            /// raises linkOn and a restart.
            /// </summary>
            protected override void Process(object s, Packet pkt)
            {
                // link
                if (pkt.Link.IsLocal)
                {
                    TxtPacket txt = pkt as TxtPacket;
                    if (txt != null && txt.Data.Length == 1 && txt.Data[0] == 0x80 && txt.nlAfter && txt.nlBefore)
                    {
                        pkt.Link.Send(new TxtPacket("atz") { nlBefore = true });
                    }
                }
                Versions v = pkt.Payload as Versions;
                if (v != null)
                {
                    bool raise = ver == null || pkt.DeviceId != ver.Packet.DeviceId || v.FirmVerStr() != ver.FirmVerStr();
                    ver = (Versions)pkt.Payload;
                    this.DeviceId = pkt.DeviceId;
                    if (raise)
                    {
                        m.BeginInvoke((EventHandler)m.linkOn, this, EventArgs.Empty);
                        restart = true;
                    }
                }
                base.Process(s, pkt);
            }

            /// <summary>
            /// Outer loop: waits while the link is off, then queries the version, sends the CAN
            /// config with either the focus filter or the box filters, and enters the polling loop
            /// until restart or shutdown.
            /// </summary>
            protected override void Core()
            {
                DateTime lastgot = DateTime.UtcNow;
                TimeSpan gotpoll = TimeSpan.FromSeconds(333.0 / 1000.0);
                bool idle = false;
                while (!IsDisposed && !shutdown)
                {
                    if (!link.IsOn)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    restart = false;
                    SetAccess();
                    // comm
                    if (ver == null)
                    {
                        Send(SERVICE.version);
                        // Without a version reply nothing is configured; the loop starts over.
                        if (ver == null)
                        {
                            restart = true;
                            continue;
                        }
                    }
                    if (m.nocfg)
                    {
                        Send(new CanConfig() { handle = 0, delay = 100 });
                    }
                    else
                    {
                        // A stored rate of 5 is sent as 3; other rates go out as they are.
                        Send(new CanConfig() { handle = 0, delay = 100, rate = m.settings.Rate == 5 ? 3 : m.settings.Rate });
                        if (m.focusId >= 0)
                        {
                            // The focus filter matches the full extended identifier with its flag
                            // (mask 0x3FFFFFFF), or only the 11 standard-id bits (mask
                            // 0x1FFC0000).
                            Send(new CanMessage() { idx = 0xff, mode = 1, id = (uint)m.focusId, msk = (uint)((m.focusId & 0x20000000) != 0 ? 0x3FFFFFFF : 0x1FFC0000) });
                        }
                        else foreach (var l in m.cantools)
                            {
                                if (l.makecfg(true) is CanMessage c) Send(c);
                                // In onebox mode only the first row is sent, since its config
                                // addresses every box with index 0xFF.
                                if (m.onebox) break;
                            }
                    }

                    while (!(IsDisposed || restart || shutdown))
                    {
                        // The mailbox is read and cleared in one pass so a box queued on the UI
                        // thread is taken only once.
                        var set = setbox;
                        setbox = null;
                        if (set != null && !shutdown)
                        {
                            var t = set.mode == 3;
                            var idx = set.idx;
                            var x = Send(set);
                            if (IsDisposed) return;
                            // A mode 3 box write is read back up to 20 times (CanbusForm.H2) until
                            // the reply's st has bit 0x800000 set; after that the device is
                            // reconfigured. The box's receive config is then sent again.
                            if (t)
                            {
                                // boxwrite
                                for (int h = 0; ;)
                                {
                                    if (++h > CanbusForm.H2)
                                    {
                                        restart = true;
                                        break;
                                    }
                                    x = Send(new CanMessage((int)idx));
                                    if (IsDisposed) return;
                                    if (x != null)
                                    {
                                        if ((set = x.Payload as CanMessage) != null)
                                            if ((set.st & 0x800000) != 0)
                                                break;
                                    }
                                }
                                // boxread
                                set = m.cantools[idx].makecfg(true);
                                set.idx = idx;
                                Send(set);
                            }
                            // Index 0xFF from onebox mode is sent back to row 0, so boxset always
                            // finds a row.
                            m.BeginInvoke((Packet.Event)m.cantools[idx < 8 ? idx : 0].boxset, this, x);
                            if (restart) continue;
                        }

                        if (getbox >= 0 && !shutdown)
                        {
                            // boxread
                            set = new CanMessage(getbox);
                            var x = Send(set);
                            getbox = -1;
                            if (IsDisposed) return;
                            m.BeginInvoke((Packet.Event)m.cantools[set.idx].boxgot, this, x);
                        }

                        if (IsDisposed || shutdown) return;
                        // Each poll result becomes one MA stamped with the current UTC time,
                        // queued under the lock.
                        var y = Send(SERVICE.canReceive);
                        if (IsDisposed || shutdown) return;
                        var z = y == null ? null : y.Payload as CanReceive;
                        if (z != null && z.boxes != 0)
                        {
                            var it = new MA() { m = z.msg, tm = DateTime.UtcNow };
                            it.ft = it.tm;
                            lock (m.toproc)
                            {
                                m.toproc.Add(it);
                            }
                            idle = true;
                        }
                        // The UI is asked to process at most once every 333 ms, and only after new
                        // frames arrived; frames that come in between wait in toproc.
                        if (idle && DateTime.UtcNow - lastgot >= gotpoll)
                        {
                            idle = false;
                            lastgot = DateTime.UtcNow;
                            m.BeginInvoke((Action)m.process);
                        }
                    }
                }
            }

            /// <summary>
            /// A default CanConfig is sent before the base class clears access.
            /// </summary>
            protected override Packet ClearAccess()
            {
                Send(new CanConfig());
                return base.ClearAccess();
            }

            /// <summary>
            /// The link is closed whatever the reason. An error while not disposed is printed into
            /// the detail box, and the panel is stopped on the UI thread.
            /// </summary>
            protected override void Finish(Exception x)
            {
                if (link != null)
                {
                    link.Close();
                }

                // Ignore exception if it's disposed
                if (x == null || IsDisposed) return;

                m.box.Print(this, -1, STR.GetLongMessage(x));
                m.BeginInvoke((Action)m.stop);
            }
        }

        /////////////////////////////////////

        [XmlFile("level-canbus-tester", "LEVEL/canbus-tester.cfg")]
        internal class Settings : XmlSettingsBase
        {
            /// <summary>
            /// no shows only the main panel, second only the second panel, yes both.
            /// </summary>
            public enum YesNoSecond
            {
                no,
                yes,
                second,
            }

            public class Terminal : XmlSettingsBase.Sub<Settings>
            {
                /// <summary>
                /// Defaults: port 3, rate 10 (shown as "A"), password "PASSWORD"; the second
                /// panel's port is changed to 5 in the Settings constructor.
                /// </summary>
                ushort port = 3;
                int rate = 10;
                string psw = "PASSWORD";

                public Terminal(Settings parent) : base(parent)
                {
                }

                [XmlAttribute("port")]
                public ushort Port { get { return port; } set { Set("Port", ref port, value); } }
                [XmlAttribute("rate"), DefaultValue(10)]
                public int Rate { get { return rate; } set { Set("Rate", ref rate, value); } }
                [XmlAttribute("psw"), DefaultValue("PASSWORD")]
                public string Password { get { return psw; } set { Set("Password", ref psw, value); } }
            }

            /// <summary>
            /// Divider is the split weight between the panels, 0.5 by default.
            /// </summary>
            YesNoSecond dual = YesNoSecond.no;
            readonly Terminal main, second;
            float div = 0.5f;

            [XmlAttribute("dual"), DefaultValue(typeof(YesNoSecond), "no")]
            public YesNoSecond Dual { get { return dual; } set { Set("Dual", ref dual, value); } }
            [XmlElement("main"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), ReadOnly(true)]
            public Terminal Main { get { return main; } }
            [XmlElement("second"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), ReadOnly(true)]
            public Terminal Second { get { return second; } }
            [XmlAttribute("div"), DefaultValue(0.5f)]
            public float Divider { get { return div; } set { Set("Divider", ref div, value); } }

            public Settings()
            {
                main = new Terminal(this);
                second = new Terminal(this) { Port = 5 };
                // The dirty flag is cleared after the defaults are set, so a fresh settings object
                // is written only when something changes.
                IsDirty = false;
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////////

        [STAThread]
        static void Main()
        {
            // The form is shown by UI.Run after UI.Init.
            UI.Init(false);
            UI.Run(new CanbusForm());
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////////

        FireSplit split = new FireSplit();
        /// <summary>
        /// Both panels and the settings are created as fields, before the constructor links them
        /// together.
        /// </summary>
        CanPanel main = new CanPanel(true) { Dock = DockStyle.Fill }, second = new CanPanel(false) { Dock = DockStyle.Fill };
        Settings settings = XmlSettingsBase.XmlDeserialize<Settings>();

        public CanbusForm()
        {
            // Each panel needs split, main, second and other before any button is used; DualClick
            // and start rely on them.
            main.split = second.split = split;
            main.main = main;
            main.second = second;
            main.other = second;
            second.main = main;
            second.second = second;
            second.other = main;

            main.settings = settings.Main;
            second.settings = settings.Second;

            Control[] suspend = new Control[] { split, main, second };
            UI.SuspendLayout(this, suspend);

            split.Weight = settings.Divider;
            main.updateFromSettings();
            second.updateFromSettings();
            // Restores which halves were visible; with both shown both Dual buttons read "Single".
            if (settings.Dual == Settings.YesNoSecond.no)
            {
                split.Panel2.Hidden = true;
            }
            else if (settings.Dual == Settings.YesNoSecond.second)
            {
                split.Panel1.Hidden = true;
            }
            else
            {
                main.btDual.Text = "Single";
                second.btDual.Text = "Single";
            }
            UI.AddControl(split.Panel1, main);
            UI.AddControl(split.Panel2, second);
            UI.AddControl(this, split);
            Text = VerStr;
            ClientSize = new Size(900, 700);

            UI.ResumeAndPerformLayout(this, suspend);
        }

        /// <summary>
        /// Both Tasks are told to stop. The visibility of the halves is stored as the Dual value
        /// and the split weight as Divider. The file is written only when something changed.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            main.stop();
            second.stop();
            if (!split.Panel1.Hidden)
            {
                main.storeToSettings();
            }
            if (!split.Panel2.Hidden)
            {
                second.storeToSettings();
            }
            Settings.YesNoSecond dual = Settings.YesNoSecond.yes;
            if (split.Panel2.Hidden)
            {
                dual = Settings.YesNoSecond.no;
            }
            else if (split.Panel1.Hidden)
            {
                dual = Settings.YesNoSecond.second;
            }
            settings.Divider = (float)split.Weight;
            settings.Dual = dual;
            if (settings.IsDirty) settings.XmlSerialize();
            base.OnFormClosed(e);
        }
    }
}
