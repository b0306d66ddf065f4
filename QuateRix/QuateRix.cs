/*
 * Main form of the IDE. It holds shared static state (status data objects, units, connection
 * flags), handles global shortcuts and drives the connection bar. ProcessDialogKey maps keys to
 * deleting, moving through the stacked trees, help, language and view toggles, jumping from a
 * status grid row to the object it references, and running programs. The connection bar shows the
 * selected connection, an open/close button whose color sums up the current unit's state, and one
 * argument box. The box holds units, a cipher key, a phone number or a password, depending on the
 * connection type. ConSel, ConFillArg, SetConArgText and ConApplyArg keep the box and the
 * connection in step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Level;
using static Level.C7;
using static Level.D7;
using Solvario;
using static Solvario.Grid;

public partial class QuateRix : FireForm, ILangAware, IMessageFilter {
    static readonly string VERNUM = "6.16";
    static readonly byte IdeMajor = 6;
    static readonly byte IdeMinor = 15;
    static TreeNode nActs = new TreeNode();
    static string IDEVER = "IDE " + VERNUM, CPVER = "Control Panel " + VERNUM;
    static StringBuilder UISBLD = new StringBuilder();
    /// <summary>
    /// BASIC forces one open connection and single-unit mode in this file (ConClick, MULTI).
    /// CONNECTED gates writing and running.
    /// </summary>
    static bool BASIC = true, CONNECTED = false, SHUTDOWN = false;
    /// <summary>
    /// Full text of the connection argument; when masked, the box shows only a shortened prefix of
    /// it.
    /// </summary>
    static string CONARG = "";

    public static CanData CANSTA { get; } = new CanData();
    public static GenData GENSTA { get; } = new GenData();
    public static GpsData GPSSTA { get; } = new GpsData();
    static GrpIoData GIOSTA = new GrpIoData();
    static readonly ReportView.DBase DBASE = new ReportView.DBase();
    static RunLogData RUNLOG = new RunLogData();
    static GsmData GSMSTA = new GsmData();
    static readonly Units UNITS = new Units();

    protected override bool ProcessDialogKey(Keys keyData) {
        switch (keyData) {
        case Keys.Delete:
        case Keys.Delete | Keys.Shift:
        case Keys.Delete | Keys.Control:
            // Ctrl+Delete deletes at once. Plain and Shift+Delete act only when no property editor
            // or text box has focus, and plain Delete first asks for confirmation, with No as the
            // default.
            if (TOOLS.canDelete) {
                if (keyData == (Keys.Delete | Keys.Control) ||
                        (!PROPS.EditorVisible && !(ActiveControl is TextBoxBase))) {
                    // The prompt names the object with its kind word when adisp provides one,
                    // otherwise by name alone.
                    if (keyData == Keys.Delete && MessageBox.Show(this, STR.Invariant(Lang.cz ?
                            "Opravdu chcete smazat {0}?" :
                            "Do you really want to delete {0}?",
                            TOOLS.adisp == null || TOOLS.adisp.EnWord == null ?
                            TOOLS.name :
                            Lang.cz ?
                            TOOLS.adisp.CzWhat + " " + TOOLS.name :
                            TOOLS.adisp.EnWord + " " + TOOLS.name), Lang.cz ?
                                        "IDE: Mazání" :
                                        "IDE: Delete", MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) break;
                    TOOLS.OnDelete(this, EventArgs.Empty);
                    return true;
                }
            }
            // Unhandled cases break out to the base key processing at the end.
            break;
        case Keys.Up | Keys.Alt:
        case Keys.Down | Keys.Alt:
        case Keys.Up | Keys.Control | Keys.Alt:
        case Keys.Down | Keys.Control | Keys.Alt:
            // Alt+Up or Alt+Down moves to the previous or next visible node of the current tree.
            TreeNode n = TCUR.SelectedNode;
            if (n != null) {
                n = (keyData & Keys.KeyCode) == Keys.Up ? n.PrevVisibleNode : n.NextVisibleNode;
                if (n != null) {
                    TCUR.Select(n);
                    return true;
                }
                // At a tree's edge, movement crosses into the neighbouring tree only in the All
                // perspective. Up from TINT goes to the last node of TCON and down from TCON to
                // the first node of TINT; TSTA and TACT end the chain. The key is consumed either
                // way.
                if (UISTT.Perspective != VP.All) return true;
                if ((keyData & Keys.KeyCode) == Keys.Up) {
                    if (TCUR == TSTA) return true;
                    else if (TCUR == TINT) TCON.Select(TCON.LastVisibleNode());
                } else {
                    if (TCUR == TACT) return true;
                    else if (TCUR == TCON) TINT.Select(TINT.FirstVisibleNode());
                }
                return true;
            }
            break;
        case Keys.Space | Keys.Alt:
        case Keys.Space | Keys.Control | Keys.Alt:
            n = TCUR.SelectedNode;
            // Toggles expansion only for a node that has children.
            if (n != null && n.Nodes.Count > 0) {
                if (n.IsExpanded) n.Collapse(); else n.Expand();
                return true;
            }
            break;
        case Keys.F1:
            UISTT.ShowHelp = true;
            return true;
        case Keys.F1 | Keys.Shift:
            // Shift+F1 toggles help, except in BASIC mode, where it always turns help on.
            UISTT.ShowHelp = BASIC || !UISTT.ShowHelp;
            return true;
        case Keys.F12:
            if (PROPS.Visible) {
                // In the property view, F12 navigates from the selected property as if it were
                // middle-clicked.
                if (PROPS.Selected != null) PropsNavigate(PROPS, new ActionArgs(PROPS.Selected, MouseButtons.Middle, 1));
                return true;
            }
            if (FGRID.Visible) {
                // In the status grid, F12 acts only on a child of a top-level row of the current
                // status object; other cases still consume the key.
                if (CURSTA == null || FGRID.It != CURSTA || FGRID.Selected == null) return true;
                Grid.Row n1 = FGRID.Selected, n2 = n1.Parent;
                if (n2 == null || n2.Parent != FGRID.Root) return true;
                int n4;
                if (CURSTA == GIOSTA) {
                    // For group I/O, child rows at indexes 6 and 10 hold text whose first word is
                    // looked up in the C7 configuration and selected. For example, text "X12 on"
                    // looks up "X12".
                    switch (n4 = n1.Index) {
                    case 6: case 10:
                        string s = n1.Text;
                        if (s.Length == 0) break;
                        int i = s.IndexOf(' ');
                        if (i >= 0) s = s.Substring(0, i);
                        C7.Obj o = C7BAR.it[s];
                        if (o != null) select(o);
                        break;
                    }
                } else if (CURSTA == RUNLOG) {
                    switch (n4 = n1.Index) {
                    case 1:
                        // For the run log, the parent row's index minus one picks the log entry;
                        // for example, parent row 3 reads RUNLOG[2]. Child rows 1, 3 and 7 then
                        // select the object keyed by that entry's aoff, toff or taoff, if it has
                        // the expected type.
                        Executable exec = C7BAR.it[RUNLOG[n2.Index - 1].aoff] as Executable;
                        if (exec != null) select(exec);
                        break;
                    case 3:
                        Level.C7.Timer timer = C7BAR.it[RUNLOG[n2.Index - 1].toff] as Level.C7.Timer;
                        if (timer != null) select(timer);
                        break;
                    case 7:
                        exec = C7BAR.it[RUNLOG[n2.Index - 1].taoff] as Executable;
                        if (exec != null) select(exec);
                        break;
                    }
                }
                return true;
            }
            return true;
        case Keys.F11:
            // F11 cycles the view 1, 2, 3, 1: a current value of 3 selects 1, and any other value
            // selects the next one.
            VIEWBAR.select(VIEWBAR.p[0] == 3 ? 1 : VIEWBAR.p[0] + 1);
            return true;
        case Keys.F10:
            Lang.cz = !Lang.cz;
            return true;
        case Keys.F9:
            UISTT.SortOjects = !UISTT.SortOjects;
            return true;
        case Keys.F5:
            // F5 opens an ExecForm for the D7 definition from its property view even when offline.
            // When connected, it runs the selected program, or else opens an ExecForm over the D7
            // pages if there are any.
            if (PROPS.Visible && PROPS.It == D7BAR.it) {
                Form f = new ExecForm(D7BAR.it, DISP.Definition, UNITS.Current);
                f.ShowInTaskbar = false;
                f.Show(this);
                return true;
            } else if (CONNECTED) {
                if (TOOLS.value is Program) {
                    TOOLS.OnRunAction(this, EventArgs.Empty);
                    return true;
                } else if (D7BAR.it.Pages.Count > 0) {
                    Form f = new ExecForm(D7BAR.it, null, UNITS.Current);
                    f.ShowInTaskbar = false;
                    f.Show(this);
                    return true;
                }
            }
            break;
        case Keys.F5 | Keys.Shift:
        case Keys.F5 | Keys.Shift | Keys.Control:
            (new App()).Show(this);
            return true;
        }
        return base.ProcessDialogKey(keyData);
    }

    [STAThread]
    static void Main(string[] args) {
        // Startup failures are shown in a message box instead of escaping as unhandled exceptions.
        UI.Init(false); try { UI.Run(new QuateRix(args)); } catch (Exception e) {
            MessageBox.Show(e.GetLongMessage(), "IDE: Startup Exception",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    static readonly Dictionary<Type, System.Drawing.Image> IMG = CreateImageDict();

    /// <summary>
    /// These patterns turn XML text into RTF: element names become bold italic, attribute names
    /// bold, entities such as &amp;amp; bold italic, and braces are backslash-escaped because RTF
    /// uses them for groups.
    /// </summary>
    static readonly Regex XmlElems = new Regex(@"<([-.0-9A-Za-z]+)"),
        XmlAttrs = new Regex(@" ([-.0-9A-Za-z]+)="), XmlSpecs = new Regex(@"(&[A-Za-z]+;)"),
        XmlCurly = new Regex(@"([{}])");
    static readonly string XmlElemsReplace = @"<{\b\i $1}", XmlAttrsReplace = @" {\b $1}=",
        XmlSpecsReplace = @"{\b\i $1}", XmlCurlyReplace = @"\$1";

    static string HelpCmdRtf { get { return HelpBox.CmdRtf; } }

    void initConnections() {
        UI.AddControls(CONP, new Control[] {
            CONC,
            CONB = new System.Windows.Forms.Button {
                Enabled = false, AutoSize = false, Font = BoldFont, FlatStyle = FlatStyle.Popup
            },
            CONE,
            CONL = new System.Windows.Forms.Label {
                AutoSize = false, TextAlign = ContentAlignment.MiddleRight, AutoEllipsis = true
            },
            CfgVerLbl, CfgVerBox
        });
        CONN.ContextMenuStrip = new Con.RootMenu();
        CONN.Tag = DLOG;
        CONC.SelectedIndexChanged += ConSel;
        CONB.Click += ConClick;
        CONE.KeyPress += ConArgKeyPress;
        CONE.GotFocus += SetConArgText;
        CONE.LostFocus += SetConArgText;
        // With no stored connections, a default serial connection is created and selected, so the
        // combo always has a selection after init.
        if (CONS.Count > 0) CONC.SelectedIndex = CONS.selidx;
        else {
            CONS.Add(new Con.Serial { Ports = "3", AutoSearch = true });
            CONC.SelectedIndex = CONS.selidx = 0;
        }
        // Fixed layout: button at 0 to 70, combo at 70 to 200, label at 206 to 276, then the
        // argument box, vertically centred. Its width is (Width - 682) >> 1 clamped to 150..260; a
        // form width of 1000 gives 159. The version label and box fill the rest.
        CONP.Layout += delegate {
            var h = CONP.Height; var eh = CONE.PreferredHeight;
            CONB.SetBounds(0, 0, 70, h); CONC.SetBounds(70, 0, 130, h); CONL.SetBounds(206, 0, 70, h);
            var w = Math.Max(150, Math.Min(260, Width - 276 - 406 >> 1));
            CONE.SetBounds(276, h - eh >> 1, w, eh);
            var x = 276 + w + 2;
            CfgVerLbl.SetBounds(x, 0, 100, h); x += 100;
            CfgVerBox.SetBounds(x, h - eh >> 1, CONP.Width - x, eh);
        };
        CONP.PerformLayout();
    }

    void finiConnections() {
        // Saves the selected index, marking settings dirty only when it changed, then closes every
        // unit.
        var i = CONC.SelectedIndex; if (i < 0) i = 0;
        if (CONS.selidx != i) { CONS.selidx = i; STT.IsDirty = true; }
        foreach (Unit unit in UNITS.Values) unit.Close();
    }

    void ConClick(object sender, EventArgs e) {
        TreeBase.CUR.Focus();
        // The typed argument is applied before opening. After the toggle, BASIC or one-connection
        // mode closes every other open connection.
        if (CON == null) return;
        if (!CON.IsOpen) ConApplyArg();
        CON.Toggle();
        if (BASIC || UISTT.OneConn) foreach (Con c in CONS) if (c != CON && c.IsOpen) c.Close();
    }

    /// <summary>
    /// Masking applies only when conArgNeedMark is set and the box lacks focus. If apply is true
    /// and the box was unmasked before, its text is applied first, so losing focus commits what was
    /// typed.
    /// </summary>
    void SetConArgText(bool apply = true) {
        var old = conArgWaterMark;
        conArgWaterMark = conArgNeedMark && !CONE.Focused;
        conArgBadFormat = false;
        CONE.BackColor = SystemColors.Window;
        if (apply && !old) ConApplyArg(true);
        if (conArgWaterMark) {
            // The masked prefix is min(len/2, len, 8) - 2 characters, never negative; a
            // 20-character password shows 6 characters plus "...", and a 4-character one shows
            // just "...".
            var l = Math.Max(0, Math.Min(CONARG.Length / 2, Math.Min(CONARG.Length, 8)) - 2);
            CONE.Text = CONARG.Substring(0, l) + "...";
            CONE.ForeColor = Color.Gray;
        } else {
            CONE.Text = CONARG;
            CONE.ForeColor = SystemColors.WindowText;
        }
    }

    /// <summary>
    /// Sets the argument without applying it back, for use when the connection fills the box.
    /// </summary>
    void SetConArgText(string arg) {
        CONARG = arg;
        SetConArgText(false);
    }

    void SetConArgText(object sender, EventArgs e) { SetConArgText(); }

    void ConArgKeyPress(object sender, KeyPressEventArgs e) {
        if (e.KeyChar == '\r' /*Keys.Enter*/ ) ConApplyArg();
    }

    /// <summary>
    /// Writes the box text into the connection field that matches its type, checked in the same
    /// order as ConFillArg. A masked prefix is not read back unless skipCheck is set.
    /// </summary>
    void ConApplyArg(bool skipCheck = false) {
        if (skipCheck || !conArgWaterMark) CONARG = CONE.Text;
        conArgBadFormat = false;
        try {
            var type = CON.Type;
            // The tunnel case also covers a type-0 connection that has a tunnel name and a unit
            // list. Values are reassigned only when the text differs from the current one.
            if (type == Con.T.Tunnel || type == 0 && CON.Tunnel != "" && CON.TunnelUnits != null) {
                if (UIntArrayConverter.Convert(CON.TunnelUnits) != CONARG)
                    CON.TunnelUnits = UIntArrayConverter.Convert(CONARG);
            } else if (CON.Protocol == PROTOCOL.AES && (type == Con.T.Universal || type == Con.T.UDP
                                                        || type == Con.T.TunnelUdp)) {
                if (CON.Key.ToString() != CONARG) CON.Key = new Key128(CONARG);
            } else if (type == Con.T.Dial) CON.PhoneNumber = CONARG;
            else if (CON.Password != CONARG) CON.Password = CONARG;
            ConSel(this, EventArgs.Empty); // just redo coloring
        } catch { conArgBadFormat = true; }
        // Any exception thrown while converting or assigning leaves the box tinted orange-red.
        CONE.BackColor = conArgBadFormat ? Solvario.Draw.Lighter(Color.OrangeRed, 60) : SystemColors.Window;
    }

    /// <summary>
    /// Picks the label and text of the argument box from the connection type; key and password
    /// arguments are flagged for masking.
    /// </summary>
    void ConFillArg() {
        var type = CON.Type;
        conArgNeedMark = false;
        if (type == Con.T.Tunnel || type == 0 && CON.Tunnel != "" && CON.TunnelUnits != null) {
            CONL.Text = Lang.cz ? "Jednotky:" : "Units:";
            CONARG = UIntArrayConverter.Convert(CON.TunnelUnits);
        } else if (CON.Protocol == PROTOCOL.AES && (type == Con.T.Universal || type == Con.T.UDP ||
                                                    type == Con.T.TunnelUdp)) {
            CONL.Text = Lang.cz ? "Šifra:" : "Cipher:";
            CONARG = CON.Key.ToString();
            conArgNeedMark = true;
        } else if (type == Con.T.Dial) {
            CONL.Text = Lang.cz ? "Tel. č.:" : "Phone:";
            CONARG = CON.PhoneNumber;
        } else {
            CONL.Text = Lang.cz ? "Heslo:" : "Password:";
            CONARG = CON.Password; conArgNeedMark = true;
        }
        SetConArgText(false);
    }

    /// <summary>
    /// No open connection gives the system color; not connected or no unit gives orange. A control
    /// error or a link that is not on gives red; otherwise good gives light green, evergood dark
    /// orange, and anything else yellow-green.
    /// </summary>
    internal void updateConColor() {
        var u = UNITS.Current;
        bool f = u != null && u.Link?.IsOn == true;
        CONB.BackColor =
            Con.nOpened == 0 ?
            SystemColors.Control :
            !CONNECTED || u == null ?
            Color.Orange :
            u.ctrl.err || !f ?
            Color.Red :
            u.ctrl.good ?
            Color.LightGreen :
            u.ctrl.evergood ?
            Color.DarkOrange
            : Color.YellowGreen;
        CONB.ForeColor =
            CONB.BackColor == Color.Red ? Color.White :
            CONB.BackColor == SystemColors.Control ? SystemColors.ControlText :
            Color.Black;
    }

    internal void ConSel(object sender, EventArgs e) {
        var i = CONC.SelectedIndex;
        // With nothing selected, the button is disabled and shows the open text.
        if (i < 0) { CONB.Enabled = false; CONB.Text = szConnOpen; return; }
        var c = CON = CONS[i];
        var isOpen = c.IsOpen; CONB.Text = isOpen ? szConnClose : szConnOpen;
        // While a connection is closing, the button stays disabled, and focus moves back to the
        // tree if the button had it.
        if (!c.closing) CONB.Enabled = true;
        else {
            CONB.Enabled = false;
            if (CONB.Focused) TreeBase.CUR.Focus();
        }
        ConFillArg();
        updateConColor();
    }

    internal static Font MainFont { get { return STYLE?.MainFont ?? StyleDef.Arial; } }
    internal static Font BoldFont { get { return STYLE?.BoldFont ?? StyleDef.BoldArial; } }
    internal static Font MonoFont { get { return STYLE?.MonoFont ?? FireForm.MonoFont; } }

    #region Multi
    /// <summary>
    /// In BASIC or one-unit mode the getter returns Single whatever was last set.
    /// </summary>
    static Multi MULTI {
        get { return BASIC || UISTT.OneUnit ? Multi.Single : _multi; } set { _multi = value; }
    }

    static Multi _multi = Multi.Single;

    #endregion

    #region Fast comm

    /// <summary>
    /// Setting FAST signals every unit's refresh so each one is prompted to refresh.
    /// </summary>
    static F FAST { get { return _FAST; } set { _FAST = value; FastComm(); } }

    static void FastComm() {
        foreach (Unit u in UNITS) u.refresh.Set();
    }

    #endregion
}
