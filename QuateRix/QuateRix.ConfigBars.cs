/*
 * Base toolbar for a configuration object of type T. It adds Read and Write buttons and matching
 * context-menu items to a file bar, and ties the object to a tree node. A write click commits the
 * pending editor, asks the subclass to prepare, disables the buttons, schedules a timeout signal
 * and attaches a one-shot handler to each participating unit. Each handler is expected to call
 * WriteFinished; when the count drops to zero, or the timeout fires first, EnableWrite colors
 * Write green or red from writeOk and re-enables both buttons if still connected. A property
 * change, hovering over Write or a visibility change clears that color.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Level;
using static Level.C7;
using Solvario;

partial class QuateRix {
    abstract partial class CfgBar<T> : FileBar where T : Notifying.WithDirtyFlag {
        /// <summary>
        /// The configuration object this bar edits. It is also stored as the node's Tag, so
        /// selecting the node in the tree leads back to it.
        /// </summary>
        protected internal readonly T it;
        /// <summary>
        /// xnode exists only when the constructor receives a non-null xtext, and its Tag points to
        /// itself.
        /// </summary>
        protected internal TreeNode node = new TreeNode(), xnode;
        protected ToolStripLabel label = new ToolStripLabel();
        /// <summary>
        /// Both buttons start disabled; linksOpened or EnableWrite turns them on.
        /// </summary>
        protected internal Strip.Button btRead = new Strip.Button(UploadImg, "Read", "Vyčti") { Enabled = false },
                                        btWrite = new Strip.Button(DownloadImg, "Write", "Zapiš") { Enabled = false };
        /// <summary>
        /// The menu items mirror the buttons, and OnMenuOpening copies the buttons' Enabled state
        /// to them each time the menu opens.
        /// </summary>
        protected internal Strip.MenuItem miRead = new Strip.MenuItem(UploadImg, "Read", "Vyčti"),
                                          miWrite = new Strip.MenuItem(DownloadImg, "Write", "Zapiš");

        protected CfgBar(T it, string xtext) {
            this.it = it; node.Tag = it; node.ContextMenuStrip = FileContextMenu;
            if (xtext != null) { xnode = new TreeNode(xtext); xnode.Tag = xnode; }
            label.AutoSize = false; label.Width = 100; label.ImageAlign = ContentAlignment.MiddleLeft;
            label.Margin = new Padding(4, 0, 0, 0);
            SuspendLayout();
            // Indexes 0 to 3 put the label, Read, Write and a separator ahead of the items the
            // base bar already holds.
            Items.Insert(0, label);
            Items.Insert(1, btRead);
            Items.Insert(2, btWrite);
            Items.Insert(3, new ToolStripSeparator());
            miNew.CzText = btNew.CzText = "Nová";
            miAsNew.CzText = btAsNew.CzText = "Jako nová";
            ResumeLayout();
            it.PropertyChanged += it_PropertyChanged;
            btWrite.Click += OnWriteClick;
            btRead.Click += OnReadClick;
            btWrite.MouseEnter += btWrite_MouseEnter;
            // The signals wrap EnableWrite and EnableRead so they can be handed to the scheduler
            // and to BeginInvoke.
            enableWrite = new Scheduler.Signal(EnableWrite);
            enableRead = new Scheduler.Signal(EnableRead);
        }

        protected override void CreateFileContextMenu() {
            base.CreateFileContextMenu();
            ctxmnu.Items.Insert(0, miRead);
            ctxmnu.Items.Insert(1, miWrite);
            ctxmnu.Items.Insert(2, new ToolStripSeparator());
            // The menu items share the button click handlers, so both paths run the same read and
            // write logic.
            miWrite.Click += OnWriteClick;
            miRead.Click += OnReadClick;
        }

        protected override void OnMenuOpening(object sender, CancelEventArgs e) {
            miRead.Enabled = btRead.Enabled; miWrite.Enabled = btWrite.Enabled;
            base.OnMenuOpening(sender, e);
        }

        public override bool CreateNew() {
            // The node is selected and the tools are rebuilt only when the base create succeeds.
            if (!base.CreateNew()) return false;
            ((TreeBase)node.TreeView).Select(node); TOOLS.Build();
            return true;
        }

        protected override void OnOpenClick(object sender, EventArgs e) {
            base.OnOpenClick(sender, e);
            ((TreeBase)node.TreeView).Select(node); TOOLS.Build();
        }

        protected override void OnSaveClick(object sender, EventArgs e) {
            // Commits any value still open in the editor so the saved file includes it.
            IDE.AcceptEditor();
            base.OnSaveClick(sender, e);
        }

        protected override void OnSaveAsClick(object sender, EventArgs e) {
            IDE.AcceptEditor();
            base.OnSaveAsClick(sender, e);
        }

        void resetWriteButton() {
            btWrite.BackColor = Color.Transparent; btWrite.ForeColor = SystemColors.ControlText;
        }

        void it_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            resetWriteButton(); ProcessPropertyChanged(sender, e);
        }

        void btWrite_MouseEnter(object sender, EventArgs e) { resetWriteButton(); }

        protected override void OnVisibleChanged(EventArgs e) { resetWriteButton(); base.OnVisibleChanged(e); }

        internal virtual void linksClosed() { resetWriteButton(); btRead.Enabled = btWrite.Enabled = false; }

        internal virtual void linksOpened() { resetWriteButton(); btRead.Enabled = btWrite.Enabled = true; }

        internal void OnWriteClick(object sender, EventArgs e) {
            IDE.AcceptEditor();
            // Writing needs a connection and a successful PrepareWrite; otherwise the click does
            // nothing.
            if (!CONNECTED) return;
            if (!PrepareWrite(sender, e)) return;
            miWrite.Enabled = btWrite.Enabled = miRead.Enabled = btRead.Enabled = false;
            // writeCount tracks outstanding unit handlers. writeOk starts false, so the button
            // turns red unless it is set before EnableWrite runs.
            writeCount = 0; writeOk = false;
            // The timeout lets EnableWrite run even if some unit never answers.
            Scheduler.It.Schedule(resched, enableWrite, this);
            foreach (Unit unit in UNITS) if (!unit.MultiSkip) {
                    // The count is raised before the handler is attached. Units with MultiSkip are
                    // passed over, and the loop stops after the unit marked MultiLast.
                    Interlocked.Increment(ref writeCount); unit.Once += GetWriteHandler(unit);
                    if (unit.MultiLast) break;
                }
        }

        internal virtual void EnableWrite(object s, object a) {
            // Returns at once if Write is already enabled, so the timeout and the last
            // WriteFinished can both arrive without repeating the work.
            if (btWrite.Enabled) return;
            // When the scheduler fired, the still-pending handlers are detached from the units;
            // when called from WriteFinished, the scheduled timeout is removed instead.
            if (s == Scheduler.It) foreach (Unit unit in UNITS.Values) unit.Once -= GetWriteHandler(unit);
            else Scheduler.It.Remove(this);
            writeCount = 0;
            btWrite.BackColor = writeOk ? Color.LightGreen : Color.Red;
            btWrite.ForeColor = writeOk ? Color.Black : Color.White;
            btRead.Enabled = btWrite.Enabled = CONNECTED;
        }

        /// <summary>
        /// BeginInvoke runs EnableWrite on the UI thread with a null sender and argument, which
        /// EnableWrite treats as normal completion rather than a timeout.
        /// </summary>
        internal void WriteFinished() { if (Interlocked.Decrement(ref writeCount) <= 0) BeginInvoke(enableWrite, new object[2]); }

        internal abstract EventHandler GetWriteHandler(Unit unit);
        internal abstract EventHandler GetReadHandler(Unit unit);
        internal int writeCount;
        internal bool writeOk;
        internal abstract bool PrepareRead(object sender, EventArgs e);
        internal abstract bool PrepareWrite(object sender, EventArgs e);
        internal readonly Scheduler.Signal enableWrite, enableRead;
        /// <summary>
        /// Delay given to the scheduler for the write timeout.
        /// </summary>
        internal double resched = 30.0;
    }
}
