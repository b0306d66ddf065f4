/*
 * Draws motion-sensor sample traces for the property grid, and builds the tree views that list the
 * C7 configuration, its actions and the internal and display configurations. The DrawMotSamples
 * overloads turn a sample array into line segments inside a rectangle: ring-buffer traces walk
 * back from the newest sample, and spectrum-style traces use the first half of the array. CfgTree
 * builds one shared image list and links each configuration list to its node in both directions.
 * ActionTree and IntTree can move the action node, or the internal and display nodes, out of
 * CfgTree into their own panels and back again. The trees work through shared globals such as
 * TCFG, TACT, TINT, MEMO and the C7BAR, ICBAR and D7BAR bars.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Solvario;
using Level;
using static Level.C7;

public partial class QuateRix : FireForm {
    partial class Props : Grid {

    #region Tabs
        public static TabSpec[] PhoneTabs = { DefaultTabs[0], DefaultTabs[1], new TabSpec(60) };
        /// <summary>
        /// PhoneTabs must be declared above this line: static field initializers run in textual
        /// order, so PhoneTabs[2] is already set here. GroupTabs shares that same 60-wide TabSpec
        /// instance.
        /// </summary>
        public static TabSpec[] GroupTabs = { PhoneTabs[2], DefaultTabs[1], DefaultTabs[2] };
        public static TabSpec[] ValueTabs = { new TabSpec(80), new TabSpec(100, 0, 5, 0) };
        public static TabSpec[] StateTabs = { new TabSpec(200), new TabSpec(100, 0, 5, 0) };
    #endregion

    #region Motion samples drawing
        /// <summary>
        /// Four bits per channel (X, Y, Z, G) for each drawing mode: raw in bits 0-3, Avg2 in 4-7,
        /// F in 8-11, Avg3 in 12-15, Avg4 in 16-19. The four zoom bits are 20-23. The combined
        /// masks test a whole mode at once.
        /// </summary>
        [Flags] enum MotDraw {
            X =  1 << 0, X2 =  1 << 4, X3 = 1 << 12, X4 = 1 << 16, FX = 1 << 8, M2  = 1 << 20,
            Y =  1 << 1, Y2 =  1 << 5, Y3 = 1 << 13, Y4 = 1 << 17, FY = 1 << 9, M4  = 1 << 21,
            Z =  1 << 2, Z2 =  1 << 6, Z3 = 1 << 14, Z4 = 1 << 18, FZ = 1 << 10, M16 = 1 << 22,
            G =  1 << 3, G2 =  1 << 7, G3 = 1 << 15, G4 = 1 << 19, FG = 1 << 11, MXX = 1 << 23,
            XYZG = X|Y|Z|G, FXYZG = FX|FY|FZ|FG, Avg2 = X2|Y2|Z2|G2, Avg3 = X3|Y3|Z3|G3,
            Avg4 = X4|Y4|Z4|G4, AnyAvg = Avg2 | Avg3 | Avg4, AnyZoom = M2 | M4 | M16
        }
        MotDraw motDraw = MotDraw.XYZG;
        /// <summary>
        /// Only the byte ring-buffer overload reads this. Each unit raises the baseline by 100 of
        /// the 255 steps.
        /// </summary>
        int mpy = 1;

        /// <summary>
        /// x is a ring buffer whose newest sample is at i. The walk goes backwards from i-1, wraps
        /// to the end, and stops on reaching i again, so it draws x.Length-1 segments. Together
        /// they span rc.Width exactly. Zero lies at mid-height and positive values rise.
        /// </summary>
        void DrawMotSamples(short[] x, int i, Pen pen, Graphics gra, Rectangle rc, Level.MotionState.P prec, int avg=0) {
            // Precision 4 and above uses the 16-bit full scale, lower ones the 12-bit scale.
            // Example: hy=4095 gives hy2=2047, so sample 0 maps to 2047*H/4095, about H/2, and
            // sample 2047 maps to the top edge.
            int hy = ((int) prec >= 4) ? 65535 : 4095, hy2 = hy / 2;
            int j = 0, y = (hy2 - xclamp(x[i], hy2)) * rc.Height / hy;
            int c3 = 0, m = 0, n = i;
            while (true) {
                if (0 == n) n = x.Length;
                if (--n == i) break;
                int c2 = xclamp(x[n], hy2);
                // Smoothing averages the current raw sample with raw neighbours. c3 holds the
                // previous sample in walk order and m the one before it. tmp keeps the unsmoothed
                // value, so the averages never feed on earlier averages.
                if (avg > 1) {
                    int tmp = c2;
                    if (j > 0) {
                        // The first sample has no neighbour yet and stays raw. The second has only
                        // c3, so it gets a 2-point average even in 3 or 4 mode. Any avg above 3
                        // adds the next older sample, x[n-1], which wraps to the last element when
                        // n is 0.
                        if (avg == 2 || j == 1)
                            c2 = (c2 + c3) / 2;
                        else if (avg == 3 || j == x.Length - 1)
                            c2 = (c2 + c3 + m) / 3;
                        else
                            c2 = (c2 + c3 + m + xclamp(x[n == 0 ? x.Length - 1 : n - 1], hy2)) / 4;
                    }
                    m = c3; c3 = tmp;
                }
                int y2 = (hy2 - c2) * rc.Height / hy;
                // Segment j runs from x = j*W/(Length-1) to (j+1)*W/(Length-1). The rounding is
                // integer, so the last end point lands on rc.Right exactly.
                gra.DrawLine(pen, rc.X + j * rc.Width / (x.Length - 1), rc.Y + y, rc.X + (j + 1) * rc.Width / (x.Length - 1), rc.Y + y2);
                y = y2;
                j++;
            }
        }

        /// <summary>
        /// Byte ring-buffer trace with the same backward walk from i as the signed overload. The
        /// horizontal step is fixed at rc.Width/127, so the trace fills the width only when the
        /// buffer has 128 entries.
        /// </summary>
        void DrawMotSamples(byte[] x, int i, Pen pen, Graphics gra, Rectangle rc) {
            // The baseline sits at 127 + 100*mpy. With mpy=1 that is 227: a sample of 227 reaches
            // the top, and sample 0 maps to 227*H/255, about 0.89H. Math.Max keeps values above
            // the baseline at the top edge.
            int hy = 255, hy2 = hy / 2 + 100 * mpy;
            int j = 0, y = Math.Max(0, hy2 - xclamp(x[i], hy)) * rc.Height / hy;
            int n = i;
            while (true) {
                if (0 == n) n = x.Length;
                if (--n == i) break;
                int y2 = Math.Max(0, hy2 - xclamp(x[n], hy)) * rc.Height / hy;
                gra.DrawLine(pen, rc.X + j * rc.Width / 127, rc.Y + y, rc.X + (j + 1) * rc.Width / 127, rc.Y + y2);
                y = y2;
                j++;
            }
        }

        /// <summary>
        /// Unsigned ring-buffer trace with the same walk and the same 2/3/4-point smoothing as the
        /// signed overload. The horizontal step is fixed at 127 segments, and values are limited
        /// against the full scale hy.
        /// </summary>
        void DrawMotSamples(ushort[] x, int i, Pen pen, Graphics gra, Rectangle rc, Level.MotionState.P prec, int avg=0) {
            // The top edge sits three eighths above half scale. For hy=4095: 2047 + 512*3 = 3583,
            // so sample 0 maps to 3583*H/4095, about 0.875H. For hy=65535 the top is 57343. Larger
            // samples clip to the top through Math.Max.
            int hy = ((int) prec >= 4) ? 65535 : 4095, hy2 = hy / 2 + (hy + 1) / 8 * 3;
            int j = 0, y = Math.Max(0, hy2 - xclamp(x[i], hy)) * rc.Height / hy;
            int c3 = 0, m = 0, n = i;
            while (true) {
                if (0 == n) n = x.Length;
                if (--n == i) break;
                int c2 = xclamp(x[n], hy);
                if (avg > 1) {
                    int tmp = c2;
                    if (j > 0) {
                        if (avg == 2 || j == 1)
                            c2 = (c2 + c3) / 2;
                        else if (avg == 3 || j == x.Length - 1)
                            c2 = (c2 + c3 + m) / 3;
                        else
                            c2 = (c2 + c3 + m + xclamp(x[n == 0 ? x.Length - 1 : n - 1], hy)) / 4;
                    }
                    m = c3; c3 = tmp;
                }
                int y2 = Math.Max(0, hy2 - c2) * rc.Height / hy;
                gra.DrawLine(pen, rc.X + j * rc.Width / 127, rc.Y + y, rc.X + (j + 1) * rc.Width / 127, rc.Y + y2);
                y = y2;
                j++;
            }
        }

        /// <summary>
        /// Draws the first half of x as a curve rising from the bottom edge, starting at index 1.
        /// Index 0 is skipped and the second half is ignored. Example: Length 260 gives l=130 and
        /// l2=128, so indices 1 to 129 make 128 segments across the width.
        /// </summary>
        void DrawMotSamples(byte[] x, Pen pen, Graphics gra, Rectangle rc) {
            int hy = 255, j = 0, y = x[1] * rc.Height / hy;
            int l = x.Length / 2, l2 = l - 2;
            for (int i = 2; i < l; i++, j++) {
                int y2 = x[i] * rc.Height / hy;
                // A segment with both ends on zero is not drawn, so empty stretches leave the
                // baseline blank.
                if (y2 != 0 || y != 0)
                    gra.DrawLine(pen, rc.X + j * rc.Width / l2, rc.Bottom - 1 - y, rc.X + (j + 1) * rc.Width / l2, rc.Bottom - 1 - y2);
                y = y2;
            }
        }

        /// <summary>
        /// Same half-array curve as the byte version. Its scale is 32767 or 2047 depending on
        /// precision, and Math.Min caps samples so they stay inside the rectangle.
        /// </summary>
        void DrawMotSamples(ushort[] x, Pen pen, Graphics gra, Rectangle rc, Level.MotionState.P prec) {
            int hy = ((int) prec >= 4) ? 32767 : 2047, j = 0, y = x[1] * rc.Height / hy;
            int l = x.Length / 2, l2 = l - 2;
            for (int i = 2; i < l; i++, j++) {
                int y2 = Math.Min(hy, x[i]) * rc.Height / hy;
                if (y2 != 0 || y != 0)
                    gra.DrawLine(pen, rc.X + j * rc.Width / l2, rc.Bottom - 1 - y, rc.X + (j + 1) * rc.Width / l2, rc.Bottom - 1 - y2);
                y = y2;
            }
        }
    #endregion

    }

    abstract class CfgTreeBase : TreeBase {
        /// <summary>
        /// A middle click on a program node in the action tree, while connected, sets inhibit and
        /// remembers the current selection, so the release can run the program and then restore the
        /// view.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            inhibit = false;
            if (this == TACT && CONNECTED && e.Button == MouseButtons.Middle) {
                TreeNode node = GetNodeAt(e.Location);
                if (node != null && node.Tag is Level.C7.Program) {
                    inhibit = true;
                    curr = SelectedNode;
                }
            }
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e) {
            // On release the program is taken from SelectedNode, not from the node under the
            // pointer. Its name plus " 1" becomes each unit's action command, and runact is
            // attached to the unit's Once event. Units marked MultiSkip are passed over, and the
            // loop ends after a unit marked MultiLast.
            if (inhibit && e.Button == MouseButtons.Middle && CONNECTED) {
                TreeNode node = SelectedNode;
                if (node != null && node.Tag is Level.C7.Program) {
                    string act = ((Level.C7.Named) (Level.C7.Program) node.Tag).Name + " 1";
                    foreach (Unit ut in UNITS) {
                        if (ut.MultiSkip)
                            continue;
                        ut.actcmd = act;
                        ut.Once += ut.runact;
                        if (ut.MultiLast)
                            break;
                    }
                }
            }
            base.OnMouseUp(e);
            // After the base handler, focus returns to the CUR tree and its old selection is put
            // back, so starting a program does not leave the program node selected.
            if (inhibit) {
                ((Control) CUR).Focus();
                if (curr != null) {
                    CUR.SelectedNode = curr;
                }
                inhibit = false;
            }
        }

        TreeNode curr;
    }

    [DesignerCategory("Code")]
    class CfgTree : CfgTreeBase, ILangAware {
        bool ILangAware.LangRecursiveNotify { get { return false; } }
        /// <summary>
        /// nNotes, nBook, nIos, nDevs and nGps are reached from other classes, which is why they
        /// are internal.
        /// </summary>
        internal TreeNode nNotes = new TreeNode(), nCan = new TreeNode(),
            nSys = new TreeNode(), nExt = new TreeNode(), nSysActs = new TreeNode(), nBook = new TreeNode(),
            nTexts = new TreeNode(), nGroups = new TreeNode(), nIos = new TreeNode(), nDevs = new TreeNode(),
            nMons = new TreeNode(), nTimers = new TreeNode(), nGps = new TreeNode();

        /// <summary>
        /// Builds the root layout. C7BAR's node gets the system, CAN, extended, system-action,
        /// notes and XML children. The lists follow at top level: book, texts, groups, actions,
        /// I/O, devices, monitors, timers and GPS.
        /// </summary>
        public CfgTree() {
            vb = VB.OLD;
            C7 cfg = C7BAR.it;
            BeginUpdate();
            AllowDrop = true;
            // Image indexes follow the order of Add: 0 Param, 1 Intern, 2 Display, 3 XmlFile, 4
            // Action, 5 Text, 6 Phone, 8 Switch, 9 InOut, 14 Timer, 23 Gps, 27 Device, 36
            // ValueMonitor. Inserting or removing an entry shifts every SetImageIndex below and
            // the images that other trees use. ActionTree and IntTree reuse this list through
            // TCFG.ImageList.
            ImageList IL = new ImageList();
            ImageList.ImageCollection IC = IL.Images;
            IC.Add(Images.Param);
            IC.Add(Images.Intern);
            IC.Add(Images.Display);
            IC.Add(Images.XmlFile);
            IC.Add(Images.Action);
            IC.Add(Images.Text);
            IC.Add(Images.Phone);
            IC.Add(Images.Sender);
            IC.Add(Images.Switch);
            IC.Add(Images.InOut);
            IC.Add(Images.Input);
            IC.Add(Images.CntMon);
            IC.Add(Images.Output);
            IC.Add(Images.Logic);
            IC.Add(Images.Timer);
            IC.Add(Images.Timer2);
            IC.Add(Images.Scheduler);
            IC.Add(Images.Bulb);
            IC.Add(Images.TimeSwitch);
            IC.Add(Images.ThermoSched);
            IC.Add(Images.PidRegul);
            IC.Add(Images.Filter);
            IC.Add(Images.FuelMeter);
            IC.Add(Images.Gps);
            IC.Add(Images.Point);
            IC.Add(Images.Tracer);
            IC.Add(Images.Poly);
            IC.Add(Images.Device);
            IC.Add(Images.Unit);
            IC.Add(Images.Analog);
            IC.Add(Images.ThermoMeter);
            IC.Add(Images.IdButton);
            IC.Add(Images.IdCard);
            IC.Add(Images.QuadAnalog);
            IC.Add(Images.BattMon);
            IC.Add(Images.MiSensor);
            IC.Add(Images.ValueMonitor);
            IC.Add(Images.CntMon);
            IC.Add(Images.AinMon);
            IC.Add(Images.Comparator);
            IC.Add(Images.AnalogSwitch);
            IC.Add(Images.AnalogFunc);
            ImageList = IL;
            ICBAR.node.SetImageIndex(1);
            D7BAR.node.SetImageIndex(2);
            ICBAR.xnode.SetImageIndex(3);
            C7BAR.xnode.SetImageIndex(3);
            ICBAR.node.Nodes.Add(ICBAR.xnode);
            nNotes.SetImageIndex(5);
            nSysActs.SetImageIndex(4);
            // Each list node carries the list as its Tag, and most lists keep their node in
            // return. That lets selection find the list from the node and the list find its node.
            nSysActs.Tag = cfg.SysActs;
            cfg.SysActs.node = nSysActs;
            nTexts.SetImageIndex(5);
            nTexts.Tag = cfg.Texts;
            nBook.SetImageIndex(6);
            nBook.Tag = cfg.PhoneBook;
            cfg.PhoneBook.Node = nBook;
            nGroups.SetImageIndex(8);
            nGroups.Tag = cfg.Groups;
            nActs.SetImageIndex(4);
            nActs.Tag = cfg.Actions;
            cfg.Actions.Node = nActs;
            nIos.SetImageIndex(9);
            nIos.Tag = cfg.InOuts;
            cfg.InOuts.Node = nIos;
            nTimers.SetImageIndex(14);
            nTimers.Tag = cfg.Timers;
            cfg.Timers.Node = nTimers;
            nGps.SetImageIndex(23);
            nGps.Tag = cfg.Gps;
            cfg.Gps.Node = nGps;
            nDevs.SetImageIndex(27);
            nDevs.Tag = cfg.Devices;
            cfg.Devices.Node = nDevs;
            nMons.SetImageIndex(36);
            nMons.Tag = cfg.Monitors;
            cfg.Monitors.Node = nMons;
            C7BAR.node.Nodes.Add(nSys);
            nSys.Tag = cfg.SysOptions;
            cfg.SysOptions.node = nSys;
            C7BAR.node.Nodes.Add(nCan);
            nCan.Tag = cfg.Can3D;
            cfg.Can3D.node = nCan;
            C7BAR.node.Nodes.Add(nExt);
            nExt.Tag = cfg.Extended;
            cfg.Extended.node = nExt;
            C7BAR.node.Nodes.Add(nSysActs);
            C7BAR.node.Nodes.Add(nNotes);
            // The notes node tags itself, because no config object stands behind it. doselect and
            // deselect recognise it by this reference.
            nNotes.Tag = nNotes;
            C7BAR.node.Nodes.Add(C7BAR.xnode);

            Nodes.Add(C7BAR.node);
            // When the new configuration or the actions are separated, their nodes stay out of
            // this tree. IntTree or ActionTree holds them instead.
            if (!UISTT.SeparateNewCfg) {
                Nodes.Add(ICBAR.node);
                Nodes.Add(D7BAR.node);
            }
            Nodes.Add(nBook);
            Nodes.Add(nTexts);
            Nodes.Add(nGroups);
            if (!UISTT.SeparateActions) {
                Nodes.Add(nActs);
            }
            Nodes.Add(nIos);
            Nodes.Add(nDevs);
            Nodes.Add(nMons);
            Nodes.Add(nTimers);
            Nodes.Add(nGps);
            EndUpdate();
        }

        public void OnLangChanged(object sender, EventArgs e) {
            C7BAR.node.Text = TYPE.GetDisplayName(typeof(C7));
            nCan.Text = TYPE.GetDisplayName(typeof(CanParams));
            nSysActs.Text = TYPE.GetDisplayName(typeof(SystemActions));
            nBook.Text = TYPE.GetDisplayName(typeof(Book));
            nTexts.Text = TYPE.GetDisplayName(typeof(TextList));
            nGroups.Text = TYPE.GetDisplayName(typeof(GroupList));
            nIos.Text = TYPE.GetDisplayName(typeof(IOList));
            nSys.Text = TYPE.GetDisplayName(typeof(SysOpts));
            nExt.Text = TYPE.GetDisplayName(typeof(ExParams));
            nActs.Text = TYPE.GetDisplayName(typeof(ActList));
            nTimers.Text = TYPE.GetDisplayName(typeof(TimerList));
            nGps.Text = TYPE.GetDisplayName(typeof(GpsList));
            nDevs.Text = TYPE.GetDisplayName(typeof(DeviceList));
            // Monitors take their display name from the list instance in Tag, not from a static
            // type as the other nodes do.
            nMons.Text = TYPE.GetDisplayName(nMons.Tag);
            nNotes.Text = Lang.cz ? "Poznámky" : "Notes";
        }

        /// <summary>
        /// Maps the selected node's Tag to a Flags32 result. Tags of the internal and display
        /// configuration go to IntTree's static selectors, so selection behaves the same whether
        /// those nodes sit here or in a separate IntTree.
        /// </summary>
        internal override Flags32 doselect(object tag) {
            if (tag == ICBAR.it) {
                return IntTree.IntCfgSelect();
            } else if (tag == D7BAR.it) {
                return IntTree.DisplaySelect();
            } else if (tag == ICBAR.xnode) {
                return IntTree.IntXmlSelect();
            } else if (tag is Level.D7.Obj) {
                return new Flags32(66u);
            } else if (tag == C7BAR.xnode) {
                StringBuilder sb = new StringBuilder();
                // Lang.Serializing is set only for the time C7BAR.it is written as XML. The writer
                // is closed before sb is read, so the whole document is in the builder.
                using (XmlWriter xw = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true })) {
                    Lang.Serializing = true;
                    xw.WriteStartDocument();
                    xw.WriteStartElement("level-config7");
                    XmlPropsAttribute.Write(xw, C7BAR.it);
                    Lang.Serializing = false;
                    xw.Close();
                }
                MEMO.ReadOnly = true;
                MEMO.Font = MonoFont;
                MEMO.Rtf = Xml2Rtf(sb.ToString());
                return new Flags32(528u);
            } else if (tag == nNotes) {
                MEMO.ReadOnly = false;
                MEMO.Font = MonoFont;
                MEMO.Text = C7BAR.notes ?? "";
                // Removing the handler before adding it keeps one subscription when the notes node
                // is selected again without a deselect in between.
                MEMO.TextChanged -= NotesChanged;
                MEMO.TextChanged += NotesChanged;
                return new Flags32(528u);
            }
            Flags32 rslt = new Flags32(34u);
            C7 cfg = C7BAR.it;
            if (tag == cfg.Texts) {
                curdiv = 3;
                UTXBOX.Font = MonoFont;
                rslt = new Flags32(16421u);
                FGRID.AttachTextView();
            }
            return rslt;
        }

        void NotesChanged(object sender, EventArgs e) {
            C7BAR.MarkDirty();
        }

        internal override void deselect(object tag) {
            C7 cfg = C7BAR.it;
            if (tag == cfg.Texts) {
                FGRID.DetachTextView();
            } else if (tag == nNotes) {
                // An empty memo stores null while no notes were saved, so opening and leaving
                // empty notes does not mark the config dirty. Otherwise the text is normalized and
                // compared with the saved value.
                C7BAR.notes = (MEMO.TextLength == 0 && C7BAR.savedNotes == null) ? null : MEMO.Text.NormalizeLines();
                if (C7BAR.notes != C7BAR.savedNotes) {
                    C7BAR.MarkDirty();
                }
                MEMO.TextChanged -= NotesChanged;
            }
        }

        /// <summary>
        /// Hardware I/O and SysAins entries cannot be dragged, and neither can nodes whose Tag is
        /// not an Obj, such as the list nodes.
        /// </summary>
        internal override bool candrag(object tag) {
            Obj obj = tag as Obj;
            if (obj == null) return false;
            if (obj is HwInOut) return false;
            if (obj is SysAins) return false;

            return true;
        }

        /// <summary>
        /// Reorders only inside one container: the dragged object moves to the target's index.
        /// Hardware I/O and SysAins never move. IoExpander and Logic items may only land on an item
        /// of the same kind.
        /// </summary>
        internal override void drag(object it, object to) {
            Obj iit = it as Obj, tto = to as Obj;
            if (iit == null || tto == null) return;

            IFireList list = iit.Container;
            if (list == null || tto.Container != list) return;

            if (it is HwInOut || to is HwInOut) return;
            if (it is IoExpander && !(to is IoExpander)) return;
            if (it is Logic && !(to is Logic)) return;
            if (it is SysAins || to is SysAins) return;

             list.SetIndex(it, list.IndexOf(to));
        }
    }


    [DesignerCategory("Code")]
    class ActionTree : CfgTreeBase {
        /// <summary>
        /// Moves the action node between CfgTree and its own ActionTree in CDIV.Panel2. Nothing
        /// happens before TCFG exists. Selection is cleared before the node is removed and set
        /// again through selected.TreeView afterwards, which by then is the tree that holds the
        /// node.
        /// </summary>
        internal static void SeparationChanged(bool sep) {
            if (TCFG == null)
                return;

            TreeNode selected = TACT.SelectedNode;
            TACT.SelectedNode = null;
            TACT.Nodes.Remove(nActs);
            if (sep) {
                TACT = new ActionTree();
                CDIV.Panel2.AddControl(TACT);
            } else {
                CDIV.Panel2.Controls.Remove(TACT);
                CfgTree cfg = TCFG;
                TACT = cfg;
                // Inserting at nIos's index puts actions back between groups and I/O, as in the
                // CfgTree constructor.
                cfg.Nodes.Insert(TCFG.nIos.Index, nActs);
            }
            if (selected != null) {
                selected.TreeView.SelectedNode = selected;
            }
            FillOther();
            VIEWBAR.update();
        }

        internal ActionTree() {
            // inhibit stays set from construction until OnHandleCreated clears it, covering the
            // selection made in this constructor.
            vb = VB.ACT; inhibit = true;
            AllowDrop = true;
            ImageList = TCFG.ImageList;
            Nodes.Add(nActs);
            SelectedNode = nActs;
        }

        internal override void deselect(object tag) { }

        /// <summary>
        /// Every action-tree selection gets the same result and sets curdiv to 2.
        /// </summary>
        internal override Flags32 doselect(object tag) {
            curdiv = 2;
            return new Flags32(34u);
        }

        internal override bool candrag(object tag) {
            return tag is Obj;
        }

        internal override void drag(object it, object to) {
            Obj iit = it as Obj, tto = to as Obj;
            if (iit == null || tto == null) return;

            IFireList list = iit.Container;
            if (list == null || tto.Container != list) return;

            list.SetIndex(it, list.IndexOf(to));
        }

        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            inhibit = false;
        }
    }


    [DesignerCategory("Code")]
    class IntTree : TreeBase {
        /// <summary>
        /// Moves the internal and display configuration nodes between CfgTree and their own IntTree
        /// in IDIV.Panel1, with the same guard and selection restore as
        /// ActionTree.SeparationChanged.
        /// </summary>
        internal static void SeparationChanged(bool sep) {
            if (TCFG == null)
                return;

            TreeNode selected = TINT.SelectedNode;
            TINT.SelectedNode = null;
            TINT.Nodes.Remove(ICBAR.node);
            TINT.Nodes.Remove(D7BAR.node);
            if (sep) {
                TINT = new IntTree();
                IDIV.Panel1.AddControl(TINT);
            } else {
                IDIV.Panel1.Controls.Remove(TINT);
                CfgTree cfg = TCFG;
                TINT = cfg;
                // Each insert uses nBook's current index. If nBook is at 1, ICBAR's node goes to 1
                // and pushes the book to 2, then D7BAR's node goes to 2. The order becomes C7,
                // internal, display, book, as in CfgTree.
                cfg.Nodes.Insert(TCFG.nBook.Index, ICBAR.node);
                TCFG.Nodes.Insert(TCFG.nBook.Index, D7BAR.node);
            }
            if (selected != null) {
                selected.TreeView.SelectedNode = selected;
            }
            FillOther();
            VIEWBAR.update();
        }

        internal IntTree() {
            vb = VB.NEW;
            BeginUpdate();
            ImageList = TCFG.ImageList;
            Nodes.Add(ICBAR.node);
            Nodes.Add(D7BAR.node);
            EndUpdate();
        }

        internal override bool candrag(object tag) {
            return false;
        }

        internal override void drag(object it, object to) { }

        internal override void deselect(object tag) { }

        /// <summary>
        /// Makes ICBAR the current bar and sets FAST to F.CAN.
        /// </summary>
        internal static Flags32 IntCfgSelect() {
            FAST = F.CAN;
            CURSTA = ICBAR;
            return new Flags32(130u);
        }

        internal static Flags32 DisplaySelect() {
            MEMO.ReadOnly = true;
            MEMO.Font = MonoFont;
            MEMO.Rtf = Xml2Rtf(D7BAR.it.ToXml());
            return new Flags32(83u);
        }

        /// <summary>
        /// Same XML view as the C7 config in CfgTree, written from ICBAR.it under its own root
        /// element. It also makes ICBAR the current bar.
        /// </summary>
        internal static Flags32 IntXmlSelect() {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xw = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true })) {
                Lang.Serializing = true;
                xw.WriteStartDocument();
                xw.WriteStartElement("level-int-config7");
                XmlPropsAttribute.Write(xw, ICBAR.it);
                Lang.Serializing = false;
                xw.Close();
            }
            MEMO.ReadOnly = true;
            MEMO.Font = MonoFont;
            MEMO.Rtf = Xml2Rtf(sb.ToString());
            CURSTA = ICBAR;
            return new Flags32(656u);
        }

        internal override Flags32 doselect(object tag) {
            if (tag == ICBAR.it) {
                return IntCfgSelect();
            } else if (tag == D7BAR.it) {
                return DisplaySelect();
            } else if (tag == ICBAR.xnode) {
                return IntXmlSelect();
            } else {
                // Any tag other than the three known ones gets the same result that CfgTree gives
                // D7 objects.
                return new Flags32(66u);
            }
        }
    }


    partial class ConfigBar : CfgBar<C7> {
        /// <summary>
        /// notes holds the text being edited and savedNotes the last saved text. CfgTree's deselect
        /// compares the two to decide whether to mark the config dirty.
        /// </summary>
        internal string notes, savedNotes;
        bool nocopy;
        C7.FwVersion minfw;
        int token;
        byte[] cfgRaw;

        internal void fini() {
            // Stores the current MRU list in the settings.
            STT.ConfigMru = GetMruList();
        }

        public void PerformWrite2Click() {
            btWrite2.PerformClick();
        }
    }
}
