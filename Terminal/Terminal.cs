/*
 * Builds a terminal panel that opens a serial or TCP link, shows every sent and received text
 * packet in a timestamped console, and sends what the user types or picks from history, macros and
 * command buttons. start() builds the link from the port box and routes both Rx and Tx packets
 * through process(), which writes to the console and, when enabled, to the GSM MUX view.
 * linkOn/linkOff enable the line edit only while the link is up and keep the unsent text across
 * drops. Two instances cooperate through `main`, `second` and `other`, mirroring the shared
 * toggles (sync, implementation, debug) onto each other. The `settings` field must be assigned
 * before start, updateFromSettings or writeToSettings run.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

using Solvario;

namespace Level
{
    /// <summary>
    /// DesignerCategory("Code") makes Visual Studio open this class in the code editor instead of
    /// the forms designer.
    /// </summary>
    [DesignerCategory("Code")]
    public class Terminal : UserControl
    {
        /// <summary>
        /// Static because the instance field initializers below use it, and field initializers
        /// cannot read instance members; it sets the height of the bottom panel, the AC box and the
        /// command buttons.
        /// </summary>
        private static int H { get { return FireForm.H + 6; } }
        /// <summary>
        /// Starts true so the first packet printed gets a timestamp; process() sets it to whether
        /// the last packet ended its line.
        /// </summary>
        private bool wasnewline = true;

        // Sliding Console
        private DebugLog box = new DebugLog
        {
            Font = FireForm.MonoFont,
            Dock = DockStyle.Fill,
            ReadOnly = true
        };

        private Panel bottom = new Panel {
            Dock = DockStyle.Bottom,
            Size = new Size(400, H)
        };

        // Line edit of the terminal
        private ComboBox line = new ComboBox
        {
            Font = FireForm.MonoFont,
            Dock = DockStyle.Fill,
            Enabled = false
        };

        /// <summary>
        /// Holds the line text while the link is down, so "LINK DOWN" can be shown in its place and
        /// the text restored on reconnect.
        /// </summary>
        private string prevCmdText = "";

        // Line management
        private CheckBox lineAC = new CheckBox
        {
            Font = FireForm.MenuFont,
            Text = "AC",
            Checked = true,
            Dock = DockStyle.Right,
            Size = new Size(FireForm.AW * 3 + 28, H)
        };

        /// <summary>
        /// Top toolbar, filled in the constructor in the numbered groups below.
        /// </summary>
        private Strip tools = new Strip   { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };

        // 1. Port Number, Baud rate, Open/Close
        private Strip.Button    btOpen = new Strip.BoldButton("Open") { Wx = 7, ToolTipText = "Open/Close the port" };
        /// <summary>
        /// Holds either a COM port number or an address text; start() decides which by checking
        /// whether the text is all digits.
        /// </summary>
        internal Strip.MonoBox  edPort = new Strip.MonoBox  { Text = "3" , Wx = 3 , ToolTipText = "Port Number" };
        internal Strip.Combo    edRate = new Strip.Combo    { Size = new Size(FireForm.AW * 7 + 26, H),
                                                              Text = "115200", ToolTipText = "Baud Rate" };
        // 2. Sync, IFS, DrtsCTS, Dbg
        internal Strip.Button btSync = new Strip.Button("SY") { Wx = 2, CheckOnClick = true, ToolTipText = "Synchronous/Asynchronous Mode" };
        /// <summary>
        /// The label cycles NI → FS → SP → NI on click, and updateFromSettings sets it from the
        /// ComStream flags.
        /// </summary>
        internal Strip.Button btIFS  = new Strip.Button("FS") { Wx = 2, ToolTipText = "NI = Native Implementation\r\nFS = .NET FileStreams\r\nSP = .NET SerialPort" };
        internal Strip.Button btFlow = new Strip.Button("FC") { Wx = 2, CheckOnClick = true, ToolTipText = "Use HW RTS-CTS Flow Control" };
        internal Strip.Button btDbg  = new Strip.Button("DP") { Wx = 2, CheckOnClick = true, ToolTipText = "Debug printouts" };

        // 3. Dual
        internal Strip.Button btDual = new Strip.Button("Dual") { Wx = 6, ToolTipText = "Single/Dual View" };

        // 4. Clear buffer, log, clear button
        private Strip.Button    btClear = new Strip.Button("Clear") { ToolTipText = "Clear the view" };
        /// <summary>
        /// Acts as a toggle: when checked, the console is writing to the file named in edLog.
        /// </summary>
        private Strip.Button    btLog = new Strip.Button("Log") { ToolTipText = "Start/Stop logging to file" };
        private Strip.TextBox   edLog = new Strip.TextBox { Wx = 24 };

        // 5. GSM MUX
        private Strip.Button    btGsmMux = new Strip.Button("MUX") { ToolTipText = "Show/Hide GSM MUX View" };

        // 6. File, Qfota Tx
        private Strip.DropButton btFile = new Strip.DropButton("File") { Alignment = ToolStripItemAlignment.Right };
        private Strip.MenuItem miQFota = new Strip.MenuItem("QFOTADL");
        private OpenFileDialog qfotadlg;

        // Commands
        private Strip cmds = new Strip   { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden };
        /// <summary>
        /// Extra toolbars created for macros marked Split; stays null when no macro splits.
        /// </summary>
        private ToolStrip[] cmdx;
        // - atd*001
        private Strip.Button cmdAtd001 = new Strip.Button("atd*001")
        {
            Font = FireForm.MonoFont,
            AutoSize = false,
            Size = new Size(FireForm.W * 7 + 6, H),
            ToolTipText = "Enter internal terminal"
        };
        // - SET_ACCESS
        private Strip.Button cmdLogin = new Strip.Button("login")
        {
            Font = FireForm.MonoFont,
            AutoSize = false,
            Size = new Size(FireForm.W * 5 + 6, H),
            ToolTipText = "Login into terminal / send SET_ACCESS"
        };
        /// <summary>
        /// Its text is stored in settings.Psw whenever login is clicked, even with no link open.
        /// </summary>
        private Strip.MonoBox edLogin = new Strip.MonoBox { Text = "password", Wx = 8, ToolTipText = "Password" };
        // - callr
        private Strip.Button cmdCallR = new Strip.Button("callr")
        {
            Font = FireForm.MonoFont,
            AutoSize = false,
            Size = new Size(FireForm.W * 5 + 6, H),
            ToolTipText = "Request GPRS connection"
        };
        /// <summary>
        /// Its text is copied into settings.CallR before sending, and an empty text sends nothing.
        /// </summary>
        private Strip.MonoBox edCallR = new Strip.MonoBox { Wx = 21, ToolTipText = "IP address, port [, [protocol], roaming flag]" };
        // - macros
        internal SubSettings settings;
        internal Macros macros;


        /// <summary>
        /// Null whenever no port is open; every send path checks it first.
        /// </summary>
        private Link link;
        /// <summary>
        /// Puts one button per macro on the command strip; a macro with Split starts a new bottom
        /// toolbar, and it and the following macros go there until the next Split.
        /// </summary>
        private void AddMacros()
        {
            // The local `cmds` shadows the field so it can be switched to each new strip; the
            // field itself keeps the first strip.
            ToolStrip cmds = this.cmds; FireList<ToolStrip> xcmds = null;
            foreach (Macro m in macros)
            {
                // Tag carries the Macro so MacroClick can recover it from the sender.
                ToolStripButton b = new ToolStripButton(m.Name) { Font = Solvario.FireForm.MonoFont, ToolTipText = m.ToolTip, Tag = m };
                b.Click += new EventHandler(MacroClick);
                if (m.Split)
                {
                    if (xcmds == null) xcmds = new FireList<ToolStrip>();
                    xcmds.Add(cmds = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden });
                }
                cmds.Items.Add(b);
            }
            // cmdx is filled only if at least one split happened, so the constructor can skip it
            // when null.
            if (xcmds != null) cmdx = xcmds.ToArray();
        }

        internal SplitContainer split;
        /// <summary>
        /// main and second are the two halves of the split view; other is the opposite terminal,
        /// whose buttons and link get the same settings on sync, implementation and debug clicks.
        /// </summary>
        internal Terminal main, second, other;
        internal TerminalForm form;
        private SaveFileDialog fdlg;
        internal GsmMuxView mux;
        internal Terminal()
        {
            // Macros come from the shared form settings, so both terminals show the same set.
            macros = TerminalForm.settings.Macros;
            edRate.Items.AddRange(new object[] { "115200",  "9600", "19200", "57600" });
            // These controls are suspended, added and resumed as one group to avoid repeated
            // layout while the toolbars are filled.
            Control[] visoff = new Control[] { box, tools, cmds, bottom };
            UI.SuspendLayout(this, visoff);

            btFile.DropDownItems.Add(miQFota);

            UI.AddItems(tools, btOpen, edPort, edRate, new ToolStripSeparator(),
                               btSync, btIFS, btFlow, btDbg, new ToolStripSeparator(),
                               btDual, btClear, btGsmMux, new ToolStripSeparator(), btLog, edLog, btFile);

            // The callr items added after AddMacros go to this first strip (the field), not to any
            // split strip.
            UI.AddItems(cmds, cmdAtd001, cmdLogin, edLogin, new ToolStripSeparator());
            AddMacros();
            UI.AddItems(cmds, new ToolStripSeparator(), cmdCallR, edCallR);

            UI.AddControls(bottom, line, lineAC);
            UI.AddControls(this, visoff);

            // Split macro strips become controls only here, placed against the bottom panel.
            if (cmdx != null) foreach (ToolStrip cmd in cmdx) UI.AddControlBefore(this, cmd, bottom);

            UI.ResumeAndPerformLayout(this, visoff);

            btOpen.Click += new EventHandler(start);
            btOpen.MouseDown += new MouseEventHandler(openMouseDown);
            line.KeyPress += new KeyPressEventHandler(lineKeyPress);
            line.KeyDown += new KeyEventHandler(lineKeyDown);

            btDual.Click += new EventHandler(DualClick);
            btClear.Click += new EventHandler(ClearClick);
            btLog.Click += new EventHandler(LogClick);

            cmdAtd001.Click += new EventHandler(cmdAtd001Click);
            cmdLogin.Click += new EventHandler(cmdLoginClick);
            cmdCallR.Click += new EventHandler(cmdCallRClick);
            btSync.Click += new EventHandler(SyncClick);
            btIFS.Click += new EventHandler(IFSClick);
            btDbg.Click += new EventHandler(DbgClick);
            btGsmMux.Click += new EventHandler(GsmMuxClick);
            miQFota.Click += new EventHandler(QFotaClick);
            // The line edit starts disabled, so this only shows "LINK DOWN" and leaves prevCmdText
            // empty.
            linkOff(this, EventArgs.Empty);
        }

        /// <summary>
        /// A normal macro sends each of its lines as its own packet; a template instead puts its
        /// lines into the line edit for editing before sending.
        /// </summary>
        private void MacroClick(object sender, EventArgs e)
        {
            if (link == null) return;
            line.Focus();
            Macro m = (sender as ToolStripItem).Tag as Macro;
            if (!m.Template) foreach (string l in m) link.Send(new TxtPacket(l));
            else
            {
                StringBuilder sb = new StringBuilder();
                // Lines are joined with the four-character text `\r\n` so a multi-line template
                // fits in the single-line edit; the caret is then put at the end.
                foreach (string l in m) { if (sb.Length > 0) sb.add("\\r\\n"); sb.add(l); }
                line.Text = sb.ToString();
                line.Select(sb.Length, 0);
            }
        }
        /// <summary>
        /// Lets the user pick a file and hands its bytes to a QFota transfer that runs on its own
        /// thread; nothing happens without an open link.
        /// </summary>
        private void QFotaClick(object sender, EventArgs e)
        {
            if (link == null) return;
            if (qfotadlg == null) qfotadlg = new OpenFileDialog { Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*", DefaultExt = "bin" };
            if (qfotadlg.ShowDialog() != DialogResult.OK) return;
            new QFota(link, File.ReadAllBytes(qfotadlg.FileName));
        }
        /// <summary>
        /// Background transfer: announce the data length, wait for a "CONNECT" reply, then send the
        /// whole file as one binary packet. The running thread keeps the object alive after the
        /// caller drops its reference.
        /// </summary>
        class QFota
        {
            private Link link;
            private byte[] data;
            private Thread thread;
            public QFota(Link link, byte[] data)
            {
                this.link = link;
                this.data = data;
                thread = new Thread(Run) { Name = "QFota", IsBackground = true };
                thread.Start();
            }
            private readonly AutoResetEvent wait = new AutoResetEvent(false);

            private void Run()
            {
                // Subscribed before the announcement is sent, so a fast "CONNECT" reply cannot
                // arrive before the handler is attached.
                link.Rx += new Packet.Event(Process);
                try
                {
                    link.Send(new TxtQFota(data.Length));
                    // Gives up after 3000 ms without a "CONNECT"; the data is then never sent.
                    if (!wait.WaitOne(3000)) return;

                    link.Send(new BinaryPacket(data));
                }
                catch { }
                finally { link.Rx -= new Packet.Event(Process); }
            }

            private void Process(object s, Packet a)
            {
                TxtPacket tx = a as TxtPacket;
                if (tx == null) return;
                if (tx.text == "CONNECT") wait.Set();
            }
        } 

        /// <summary>
        /// Closes and drops the link, resets the button to "Open" and disables the line edit.
        /// </summary>
        internal void stop()
        {
            if (link != null)
            {
                link.Close();
                link = null;
            }
            btOpen.Text = "Open";
            linkOff(this, EventArgs.Empty);
        }
        /// <summary>
        /// Works as a toggle: the button text read before stop() tells whether to open again. A
        /// text that is all digits opens a COM port; anything else is parsed as an IP endpoint for
        /// TCP.
        /// </summary>
        internal void start(object s, EventArgs a)
        {
            bool start = btOpen.Text == "Open";
            stop();
            if (!start) return;
            try
            {
                string str = edPort.Text.Trim();
                if (str.IsAllDigit())
                {
                    ushort port;
                    // Digits that do not fit a ushort (e.g. "70000") select the box for correction
                    // instead of opening.
                    if (!ushort.TryParse(str, out port))
                    {
                        edPort.Focus();
                        edPort.SelectAll();
                        return;
                    }
                    settings.Port = port;
                    Link.Com com = new Link.Com
                    {
                        LocalPort = port,
                        AutoKeep = false,
                        Handshake = (btFlow.Checked ? Handshake.RequestToSend : Handshake.None)
                    };
                    uint rate;
                    // An unparseable rate leaves the link's default baud rate and keeps the stored
                    // rate unchanged.
                    if (uint.TryParse(edRate.Text, out rate))
                    {
                        com.BaudRate = rate;
                        settings.Rate = rate;
                    }
                    link = com;

                }
                else try
                {
                    IPEndPoint endPoint = IPEndPointConverter.Convert(str);
                    link = new Link.Tcp { Address = endPoint, AutoKeep = false };
                }
                catch
                {
                    edPort.Focus();
                    edPort.SelectAll();
                    return;
                }

                // One handler serves both directions, so sent text is echoed in the console too,
                // in blue.
                Packet.Event onRx = new Packet.Event(process);
                link.Rx += onRx;
                link.Tx += onRx;
                link.On += new EventHandler(linkOn);
                link.Off += new EventHandler(linkOff);
                // Debug logging is wired only if enabled at open time; DbgClick switches it later.
                if (TerminalForm.settings.DebugPrints) link.log = box;
                link.Open();
                btOpen.Text = "Close";
            }
            catch { }
        }
        /// <summary>
        /// Writes a text packet to the console, black if incoming and blue if outgoing. A timestamp
        /// is added only at the start of a line: after a packet that ended its line, or after a
        /// forced newline when nlBefore is set; otherwise the text is appended to the current line.
        /// </summary>
        private void process(object s, Packet a)
        {
            TxtPacket p = a as TxtPacket;
            if (p == null) return;
            box.Push(p.Incomming ? Color.Black : Color.Blue, 
                     p.nlAfter ? (wasnewline ? "{0:HH:mm:ss.ff}: {1}\n" : p.nlBefore ? "\n{0:HH:mm:ss.ff}: {1}\n" : "{1}\n") : (wasnewline ? "{0:HH:mm:ss.ff}: {1}" : p.nlBefore ? "\n{0:HH:mm:ss.ff}: {1}" : "{1}"), p.Created.ToLocalTime(), p.text);
            wasnewline = p.nlAfter;

            // The MUX view sees packets only while it is shown, since GsmMuxClick toggles Enabled
            // with visibility.
            if (mux != null && mux.Enabled) mux.Process(p);
        }

        private void linkOn(object sender, EventArgs e)
        {
            line.Text = prevCmdText;
            line.SelectionStart = prevCmdText.Length;
            line.Enabled = true;
        }
        private void linkOff(object sender, EventArgs e)
        {
            // The check keeps "LINK DOWN" from being saved as the user's text when linkOff runs
            // twice.
            if (line.Enabled) prevCmdText = line.Text;
            line.Enabled = false;
            line.Text = "LINK DOWN";
        }

        // Settings
        internal void updateFromSettings()
        {
            edPort.Text = settings.Port.ToString();
            edRate.Text = settings.Rate.ToString();
            edLogin.Text = settings.Psw;
            edLog.Text = settings.Log;
            edLog.Select(edLog.TextLength, 0);
            edLog.ScrollToCaret();
            edCallR.Text = settings.CallR;
            btSync.Checked = !ComStream.UseAsync;
            btIFS.Text = ComStream.UseFileStream ? "FS" : ComStream.UseSerialPort ? "SP" : "NI";
            btDbg.Checked = settings.Parent.DebugPrints;

            // Stored history is one command per line; leading spaces, which writeToSettings adds
            // for indentation, are trimmed and blank lines skipped.
            string commands = settings.Commands;
            if (commands != null) using (StringReader reader = new StringReader(commands))
            {
                for (; ; )
                {
                    string cmd = reader.ReadLine();
                    if (cmd == null) break;
                    cmd = cmd.TrimStart();
                    if (cmd.Length > 0) line.Items.Add(cmd);
                }
            }
        }
        /// <summary>
        /// Port and rate are not written here; start() stores them when a link is opened.
        /// </summary>
        internal void writeToSettings()
        {
            settings.Psw = edLogin.Text;
            settings.Log = edLog.Text;
            settings.CallR = edCallR.Text;
            // An empty history leaves the stored command list unchanged.
            if (line.Items.Count > 0)
            {
                StringBuilder sb = new StringBuilder(); sb.AppendLine();
                // Each command gets six leading spaces and its own line; the trailing four spaces
                // only lay out the stored text and are dropped on reading.
                for (int i = 0; i < line.Items.Count; i++) sb.add("      ").add(line.Items[i].ToString()).AppendLine();
                sb.add("    ");
                settings.Commands = sb.ToString();
            }
        }

        // Events handlers
        private void openMouseDown(object sender, MouseEventArgs e)
        {
            // A right click on Open hides or shows the rate box, widening the port box to 12
            // characters while the rate is hidden.
            if (e.Button == MouseButtons.Right)
                edPort.Wx = (edRate.Visible = !edRate.Visible) ? 3 : 12;
        }
        private void lineKeyDown(object sender, KeyEventArgs e)
        {
            // Up moves to older history (index 0 is newest), stopping at the last item; with an
            // empty history Min(0, -1) gives -1, no selection.
            if (e.KeyData == Keys.Up)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
                line.SelectedIndex = Math.Min(line.SelectedIndex + 1, line.Items.Count - 1);
                line.SelectAll();
            }
            else if (e.KeyData == Keys.Down)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
                // Down moves toward newer entries; from index 0 it goes to -1, clearing the
                // selection rather than wrapping.
                line.SelectedIndex = Math.Min(Math.Max(-1, line.SelectedIndex - 1), line.Items.Count - 1);
                line.SelectAll();
            }
        }
        /// <summary>
        /// Creates the MUX view on first use, then swaps it with the console on each click; Enabled
        /// follows visibility so process() feeds it only while shown.
        /// </summary>
        private void GsmMuxClick(object sender, EventArgs e)
        {
            if (mux == null)
            {
                mux = new GsmMuxView { Dock = DockStyle.Fill, Visible = false };
                ListUtil.Insert(Controls, mux, 0);
            }
            if (btGsmMux.Checked = !btGsmMux.Checked)
            {
                btGsmMux.Font      = FireForm.BoldFont;
                mux.Enabled = true;
                mux.Show();
                box.Hide();
            }
            else
            {
                btGsmMux.Font      = FireForm.MenuFont;
                mux.Enabled = false;
				mux.Hide();
                box.Show();
            }
        }

        /// <summary>
        /// The chosen implementation is shown on both terminals and stored in the shared settings.
        /// </summary>
        private void IFSClick(object sender, EventArgs e)
        {
            if (btIFS.Text == "NI") { other.btIFS.Text = btIFS.Text = "FS"; TerminalForm.settings.ComImpl = ComStream.IMPL.STREAM; }
            else if (btIFS.Text == "FS") { other.btIFS.Text = btIFS.Text = "SP"; TerminalForm.settings.ComImpl = ComStream.IMPL.SERIAL; }
            else { other.btIFS.Text = btIFS.Text = "NI"; TerminalForm.settings.ComImpl = ComStream.IMPL.NATIVE; }
        }
        private void SyncClick(object sender, EventArgs e)
        {
            // Chained assignment: the shared setting and the other terminal's button all take this
            // button's checked state.
            bool sync = TerminalForm.settings.Sync = other.btSync.Checked = btSync.Checked;
            ComStream.UseAsync = !sync;
        }
        private void DbgClick(object sender, EventArgs e)
        {
            // Switches logging for both terminals' links, each to its own console, matching the
            // shared debug flag.
            bool debug = TerminalForm.settings.DebugPrints = other.btDbg.Checked = btDbg.Checked;
            if (debug)
            {
                if (link != null) link.log = box;
                if (other.link != null) other.link.log = other.box;
            }
            else
            {
                if (link != null) link.log = null;
                if (other.link != null) other.link.log = null;
            }
        }
        private void cmdCallRClick(object sender, EventArgs e)
        {
            settings.CallR = edCallR.Text;
            // The text is saved even when nothing can be sent; the packet uses settings.CallRStr,
            // not the raw box text.
            if (link == null || settings.CallR.Length == 0) return;
            link.Send(new TxtPacket(settings.CallRStr));
            line.Focus();
        }
        /// <summary>
        /// When logging is on, a click stops it by clearing the path. Otherwise an empty path or an
        /// existing file goes through the save dialog first, while a new file name is used
        /// directly.
        /// </summary>
        private void LogClick(object sender, EventArgs e)
        {
            if (btLog.Checked)
            {
                btLog.Checked = false;
                box.LogPath = "";
            }
            else try
            {
                if (edLog.TextLength == 0 || File.Exists(edLog.Text))
                {
                    if (fdlg == null) fdlg = new SaveFileDialog
                    {
                        Filter = "Text files (*.txt)|*.txt|Log files (*.log)|*.log|All files (*.*)|*.*",
                        DefaultExt = "txt"
                    };
                    try
                    {
                        fdlg.FileName = edLog.Text;
                        // An invalid path makes GetDirectoryName throw; that is ignored and the
                        // dialog opens anyway.
                        fdlg.InitialDirectory = Path.GetDirectoryName(fdlg.FileName);
                    }
                    catch { }
                    // Cancelling leaves logging off.
                    if (fdlg.ShowDialog() != DialogResult.OK) return;
                    edLog.Text = fdlg.FileName;
                    edLog.Select(edLog.TextLength, 0);
                    edLog.ScrollToCaret();
                }
                settings.Log = box.LogPath = edLog.Text;

                btLog.Checked = true;
            }
            catch
            {
                edLog.Focus();
            }
        }
        private void ClearClick(object sender, EventArgs e)
        {
            box.Clear();
            if (mux != null) mux.Clear();
        }
        private void cmdLoginClick(object sender, EventArgs e)
        {
            settings.Psw = edLogin.Text;
            if (link == null) return;
            link.Send(new TxtPacket("login " + settings.Psw));
            line.Focus();
        }
        /// <summary>
        /// Tries to open the port first when none is open; if there is still no link, nothing is
        /// sent.
        /// </summary>
        private void cmdAtd001Click(object sender, EventArgs e)
        {
            if (link == null) start(this, EventArgs.Empty);
            if (link == null) return;
            link.Send(new TxtPacket("atd*001"));
            line.Focus();
        }
        /// <summary>
        /// If either half is collapsed, both are shown and both buttons read "Single". Otherwise
        /// the other half is hidden: main collapses Panel2, second collapses Panel1.
        /// </summary>
        private void DualClick(object sender, EventArgs e)
        {
            if (split.Panel2Collapsed || split.Panel1Collapsed)
            {
                split.Panel1Collapsed = false;
                split.Panel2Collapsed = false;
                main.btDual.Text = second.btDual.Text = "Single";
            }
            else
            {
                btDual.Text = "Dual";
                if (Object.ReferenceEquals(this, main)) split.Panel2Collapsed = true;
                else                                    split.Panel1Collapsed = true;
            }
        }

        /// <summary>
        /// Sends on Enter, Ctrl+Z (26), Esc (27), or Ctrl+C (3) only when nothing is selected,
        /// since &amp;&amp; binds tighter than ||. Keys other than Enter are appended to the sent
        /// text as characters.
        /// </summary>
        private void lineKeyPress(object sender, KeyPressEventArgs e)
        {
            if (link != null && link.IsOn &&
               (e.KeyChar == '\r' || e.KeyChar == 26 || e.KeyChar == 27 || e.KeyChar == 3 && line.SelectionLength == 0))
            {
                string s = line.Text;
                e.Handled = true;
                bool nlAfter = true;
                if (s.Length > 0)
                {
                    // History holds at most 100 entries, newest first; a repeated command moves to
                    // the front instead of being added twice.
                    if (!line.Items.Contains(s))
                    {
                        if (line.Items.Count >= 100) line.Items.RemoveAt(99);
                        line.Items.Insert(0, s);
                    }
                    else ListUtil.MakeFirst(line.Items, s);
                    line.SelectedIndex = 0;
                }
                s = STR.Unescape(s);
                if (e.KeyChar != '\r') s += e.KeyChar;
                else if (s.StartsWith("$PMTK") && s.LastIndexOf('*') != s.Length - 3)
                {
                    byte check = 0;
                    int spos = s.Length;
                    // A trailing '*' the user typed is kept but left out of the XOR, and then no
                    // second '*' is added.
                    if (s[spos - 1] == '*') spos--;
                    for (int i = 1; i < spos; i++) check ^= (byte)s[i];
                    s += STR.Invariant(spos == s.Length ? "*{0:X2}\r\n" : "{0:X2}\r\n", check);
                    // The CRLF is already part of the text, so the packet is not flagged as ending
                    // a line.
                    nlAfter = false;
                }
                // These three exact texts are sent without the end-of-line flag.
                link.Send(new TxtPacket(s) { nlAfter = nlAfter && (s != "+++" && s != "~+++" && s != "$$$") });
                // With AC unchecked the text stays in the line for resending.
                if (lineAC.Checked) line.Text = "";
            }
        }
    }


}
