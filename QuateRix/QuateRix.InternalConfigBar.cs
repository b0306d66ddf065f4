/*
 * Adds several nested helpers to the QuateRix form: configuration bars that move display and
 * internal configuration to and from units, a most-recently-used navigation list, a help box, and
 * RTF label helpers for the IDE tree. DisplayBar serializes the display configuration once in
 * PrepareWrite and then gives each unit the same bytes and event token under that unit's lock.
 * History wraps visited tree nodes or named objects in HistNode entries, moves repeated visits to
 * the top and drops entries whose objects have left the tree. IntCfgBar stores the internal
 * configuration as binary or XML, parses data read back from a unit, and shows a one-line sensor
 * summary for connected units. HelpBox builds RTF text for the selected property and a cached
 * summary of text commands gathered from attributes.
 */
using Solvario;
using Level;
using static Solvario.Lang;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

public partial class QuateRix : FireForm, ILangAware, IMessageFilter
{
    partial class DisplayBar : CfgBar<D7>
    {
        internal override bool PrepareWrite(object sender, EventArgs e)
        {
            // Serializes the current display configuration once, so every unit later gets the same
            // bytes. If this throws, dispRaw keeps its previous value and the method returns false
            // after marking the write button red.
            try { dispRaw = D7BAR.it.ToArray(); }
            catch (Exception x)
            {
                EVTBAR.push(-1, cz ? "Chyba sestavení konfigurace" : "Configuration compilation error");
                DLOG.Print(this, -1, "Configuration compilation error: " + x.GetLongMessage());
                btWrite.BackColor = Color.Red;
                btWrite.ForeColor = Color.White;
                return false;
            }
            // The event-bar token is kept so that GetWriteHandler can attach the same progress
            // entry to each unit being written.
            token = EVTBAR.push(2, cz ? "Zapisuji konfiguraci zobrazení..." : "Writing display configuration...");
            return true;
        }

        internal override EventHandler GetWriteHandler(Unit unit)
        {
            // The file and its token are set together under the unit's display lock, so any code
            // taking the same lock sees a matching pair and never a new file with an old token.
            lock (unit.dispLock)
            {
                unit.dispFile = new XtraFile(dispRaw);
                unit.dispToken = token;
            }
            return unit.xfw;
        }
    }

    class HistNode
    {
        public object tag;

        /// <summary>
        /// When the item is a tree node whose Tag is a C7.Named object, the entry stores that
        /// object instead of the node. Node then finds the object's current node through
        /// C7.Obj.node, rather than keeping one fixed TreeNode.
        /// </summary>
        public HistNode(object it)
        {
            tag = it;
            TreeNode trn = it as TreeNode;
            if (trn == null)
                return;
            C7.Named nmd = trn.Tag as C7.Named;
            if (nmd != null)
                tag = nmd;
        }

        public TreeNode Node
        {
            // Returns the stored tag when it is a TreeNode. For a stored named object it reads the
            // node through its C7.Obj view. For anything else it returns null.
            get { return tag as TreeNode ?? (tag as C7.Named != null ? (((C7.Named)tag) as C7.Obj).node : null); }
        }

        public object Tag
        {
            // Resolves to the node's Tag when a node is available, so property hooks and
            // comparisons work on the underlying object and not on the TreeNode.
            get { TreeNode trn = Node; return trn == null ? tag : trn.Tag; }
        }

        public bool Dead
        {
            // An entry counts as dead when its tag is null, when its node has been detached from a
            // tree view, or when its C7.Obj has no container. Any other tag stays alive only if it
            // is ICBAR.it itself.
            get
            {
                if (tag == null)
                    return true;
                TreeNode trn = Node;
                if (trn != null)
                    return trn.TreeView == null;
                C7.Obj obj = tag as C7.Obj;
                return obj != null ? obj.Container == null : tag != ICBAR.it;
            }
        }

        public override string ToString()
        {
            TreeNode trn = tag as TreeNode;
            Object obj = trn == null ? tag : trn.Tag;
            INamed named = obj as INamed;
            ILongNamed lnmd = obj as ILongNamed;
            // Text is chosen in this order: the long name, then the short name, then the node's
            // text, and finally the tag's own ToString.
            return lnmd == null ? named == null ? trn == null ? tag.ToString() : trn.Text : named.Name : lnmd.GetLongName();
        }

        /// <summary>
        /// Equality is loose on purpose. An entry matches itself, its raw tag, its node or the
        /// node's Tag, or another HistNode that resolves to the same Tag. This lets a lookup with a
        /// raw tag find the wrapper already in the list.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;
            Object cmp = tag;
            if (obj == cmp)
                return true;
            TreeNode trn = Node;
            if (trn != null)
            {
                cmp = trn.Tag;
                if (obj == cmp || obj == trn)
                    return true;
            }
            HistNode hst = obj as HistNode;
            return hst != null && hst.Tag == cmp;
        }

        public override int GetHashCode() { return tag.GetHashCode(); }
    }

    [DesignerCategory("Code")]
    class History : ListBox, ILangAware
    {
        /// <summary>
        /// Nesting depth of Freeze. While it is above zero, Add ignores new entries.
        /// </summary>
        private int inh = 0;

        private readonly PropertyChangedEventHandler nchg;

        private bool dirty;

        /// <summary>
        /// Maximum number of entries. Zero turns Add off, and a negative value turns off trimming
        /// in Reduce.
        /// </summary>
        internal int max = 50;

        public bool Freeze
        {
            get { return inh > 0; }
            // Setting true increments the depth and setting false decrements it, so calls must be
            // paired. For example, true, true, false leaves the list frozen. A refresh runs only
            // when the depth falls back to zero and dirty is set.
            set
            {
                if (value)
                {
                    inh++;
                }
                else if (inh > 0)
                {
                    inh--;
                    if (inh == 0 && dirty)
                    {
                        RefreshNodes();
                        dirty = false;
                    }
                }
            }
        }

        public History() { nchg = new PropertyChangedEventHandler(changed); IntegralHeight = false; }

        /// <summary>
        /// Puts the visited object at the top of the list. Nothing happens when the list is
        /// disabled, frozen, in BASIC mode, or when the object is already first (idx 0). A known
        /// entry is moved to the top. An unknown one is wrapped, inserted and hooked for property
        /// changes.
        /// </summary>
        public void Add(object tag)
        {
            if (max == 0 || inh > 0) return;
            if (BASIC) return;
            int idx = Items.IndexOf(tag);
            if (idx == 0) return;

            BeginUpdate();
            if (idx < 0)
                insert(new HistNode(tag));
            else
            {
                HistNode obj = (HistNode)Items[idx];
                Items.RemoveAt(idx);
                Items.Insert(0, obj);
            }
            // Trims after every insert. With max 50 and 51 entries, the oldest entry, which is
            // last in the list, is unhooked and removed.
            Reduce();
            EndUpdate();
        }

        /// <summary>
        /// Selection change and click both navigate, so clicking the entry that is already selected
        /// still jumps to it.
        /// </summary>
        protected override void OnSelectedValueChanged(EventArgs e)
        {
            select();
            base.OnSelectedValueChanged(e);
        }

        protected override void OnClick(EventArgs e)
        {
            select();
            base.OnClick(e);
        }

        private void select()
        {
            HistNode sel = SelectedItem as HistNode;
            if (sel != null) IDE.select(sel.Node);
        }

        public void Reduce()
        {
            if (max < 0) return;
            while (Items.Count > max)
                remove(Items.Count - 1);
        }

        private void changed(object sender, PropertyChangedEventArgs e) { RefreshNodes(); }
        /// <summary>
        /// The handler is subscribed to the resolved Tag, so a rename or other property change on
        /// the object refreshes the list text. remove unsubscribes before removing the entry so the
        /// handler does not stay attached.
        /// </summary>
        private void hook(HistNode it) { INotifyPropertyChanged inp = it.Tag as INotifyPropertyChanged; if (inp != null) inp.PropertyChanged += nchg; }
        private void unhook(HistNode it) { INotifyPropertyChanged inp = it.Tag as INotifyPropertyChanged; if (inp != null) inp.PropertyChanged -= nchg; }
        private void insert(HistNode it) { Items.Insert(0, it); hook(it); }
        private void remove(int idx) { unhook(Items[idx] as HistNode); Items.RemoveAt(idx); }

        /// <summary>
        /// Removes dead entries and then re-reads the text of the rest. The index only advances
        /// when nothing was removed, because after RemoveAt the next entry moves into the same
        /// slot.
        /// </summary>
        public void RefreshNodes()
        {
            BeginUpdate();
            for (int itr = 0; itr < Items.Count; )
            {
                HistNode hst = Items[itr] as HistNode;
                if (hst == null || hst.Dead)
                    Items.RemoveAt(itr);
                else
                    itr++;
            }
            this.RefreshItems();
            EndUpdate();
            dirty = false;
        }

        /// <summary>
        /// Entry text can depend on language through display names, so a language change refreshes
        /// all entries.
        /// </summary>
        void ILangAware.OnLangChanged(object sender, EventArgs e) { RefreshNodes(); }
        bool ILangAware.LangRecursiveNotify { get { return false; } }
    }

    class IntCfgBar : CfgBar<IntCfg7>, IStateView
    {
        internal void fini()
        {
            // Saves the bar's recently used files into the persistent settings object. Meant for
            // shutdown.
            STT.IntCfgMru = GetMruList();
        }

        internal override EventHandler GetReadHandler(Unit unit) { return unit.icfgr; }

        internal override EventHandler GetWriteHandler(Unit unit)
        {
            // Each write builds a new IntCfgWrite from the current configuration, so the write
            // sends the state as it is when the write starts.
            unit.icfgWrite = new IntCfgWrite(ICBAR.it);
            return unit.icfgw;
        }

        public IntCfgBar()
            : base(new IntCfg7(), "Xml (int.)")
        {
            DefaultExt = "ic7";
            label.Image = (Image)Images.Intern.ToBitmap();
            BackColor = Draw.Darker(SystemColors.Control, 10);

            miRead.EnTip = btRead.EnTip = "Read internal configuration from first connected unit.";
            miRead.CzTip = btRead.CzTip = "Vyčti interní konfiguraci z první připojené jednotky.";
            miWrite.EnTip = btWrite.EnTip = "Write internal configuration to all connected units.";
            miWrite.CzTip = btWrite.CzTip = "Zapiš interní konfiguraci do všech připojených jednotek.";

            miNew.EnTip = btNew.EnTip = "Create new internal configuration.";
            miNew.CzTip = btNew.CzTip = "Vytvoř novou interní konfiguraci.";
            miOpen.EnTip = btOpen.EnTip = "Open file with internal configuration.";
            miOpen.CzTip = btOpen.CzTip = "Otevři soubor s interní konfigurací.";
            miAsNew.EnTip = btAsNew.EnTip = "Forget path to file with internal configuration.";
            miAsNew.CzTip = btAsNew.CzTip = "Zapomeň cestu k souboru s interní konfigurací.";
            miSave.EnTip = btSave.EnTip = "Save changed internal configuration to file.";
            miSave.CzTip = btSave.CzTip = "Ulož změněnou interní konfiguraci do souboru.";
            miSaveAs.EnTip = btSaveAs.EnTip = "Save internal configuration to selected file.";
            miSaveAs.CzTip = btSaveAs.CzTip = "Ulož interní konfiguraci do vybraného souboru.";
            // Called once here so the node text, label and file filters are set before the first
            // language change.
            OnLangChanged(this, EventArgs.Empty);
        }

        public override void OnLangChanged(object sender, EventArgs e)
        {
            node.Text = TYPE.GetDisplayName(typeof(IntCfg7));
            label.Text = cz ? "Int. konf.:" : "Int. Cfg.:";
            // The save filter offers binary .ic7 and XML .ix7. Save and Load choose the format
            // from the file extension, not from the filter index.
            Filter = cz ? "Interní konfigurace - binární (*.ic7)|*.ic7|GC07x Interní konfigurace - XML (*.ix7)|*.ix7"
                : "Internal Configuration - Binary (*.ic7)|*.ic7|GC07x Internal Configuration - XML (*.ix7)|*.ix7";
            OpenFilter = cz ? "Interní konfigurace (*.ic7;*.ix7)|*.ic7;*.ix7" : "Internal Configuration (*.ic7;*.ix7)|*.ic7;*.ix7";
            base.OnLangChanged(sender, e);
        }

        /// <summary>
        /// Builds one line describing every connected unit that has CAN state or at least 10 analog
        /// values, with units separated by "; ". The box is hidden when disconnected or when no
        /// unit qualifies.
        /// </summary>
        public void RefreshView(StateViewRefresh reason)
        {
            if (!CONNECTED)
            {
                XBOX.Visible = false;
                return;
            }
            // UISBLD is a shared builder, so it is reset before each use.
            UISBLD.Length = 0;
            foreach (Unit unit in UNITS)
            {
                AnalogValues ains = unit.ains;
                CanState can = unit.can;
                if (can == null && (ains == null || ains.ains == null || ains.ains.Length < 10))
                    continue;
                if (UISBLD.Length > 0)
                    UISBLD.add("; ");

                // Each unit starts with its device id as 8 digits and the second at which the
                // packet was created. The packet comes from CAN when present, otherwise from the
                // analog values.
                UISBLD.add("{0:D8}@{1,2:F0}:", unit.DeviceId, (can != null ? can.Packet : ains.Packet).Created.Second);

                if (can != null)
                {
                    // Roll comes from the y and z magnetic components, and pitch is
                    // tilt-compensated using that roll. The third angle uses atan(-my, mx).
                    // Multiplying by 57.29577951308232 turns radians into degrees.
                    if (can.mg != 0 || can.mx != 0 || can.my != 0 || can.mz != 0)         // rollp/pitch from magn vect, yaw from mgg
                    {
                        double rollP = FireMath.atan(-can.my, -can.mz, 16, 3), pitch = FireMath.atan(can.mx, -(can.mz * Math.Cos(rollP) + can.my * Math.Sin(rollP)), 16, 3);
                        UISBLD.add(" [{0,3:D};{1,3:D}/{2,3:D}/{3,3:D};{4,3:F0}°/{5,3:F0}°/{6,3:F0}°]", can.mg, can.mx, can.my, can.mz,
                            rollP * 57.29577951308232, pitch * 57.29577951308232, FireMath.atan(-can.my, can.mx, 16, 3) * 57.29577951308232);
                    }
                }
                if (ains != null)
                {
                    float[] buf = ains.ains;
                    if (buf != null && buf.Length >= 10)
                    {
                        // The bracketed scaled values appear only when there is no non-zero CAN
                        // magnetic data. They use analog channels 6 to 9 times 5, with 50 added to
                        // the first. For example, buf[6] = 2.0 shows as 60.
                        if (can == null || (can.mg == 0 && can.mx == 0 && can.my == 0 && can.mz == 0))
                            UISBLD.add(" <{0,3:F0};{1,3:F0}/{2,3:F0}/{3,3:F0}>", buf[6] * 5f + 50f, buf[7] * 5f, buf[8] * 5f, buf[9] * 5f);
                        UISBLD.add(" G={0,5:F1} X={1,5:F1} Y={2,5:F1} Z={3,5:F1}", buf[6], buf[7], buf[8], buf[9]);
                    }
                }
            }
            if (UISBLD.Length == 0)
            {
                XBOX.Visible = false;
                return;
            }
            XBOX.ReadOnly = true;
            XBOX.StateText(UISBLD.ToString());
            XBOX.Visible = true;
        }

        protected override void Save(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                // The format is chosen by a case-sensitive extension check. "a.ix7" and "a.xml"
                // are written as XML, while "a.IX7" or "a.ic7" go through the binary Write.
                if (!path.EndsWith(".ix7") && !path.EndsWith(".xml"))
                    it.Write(stream);
                else
                {
                    XmlWriter xwrt = XmlWriter.Create(stream, new XmlWriterSettings() { Indent = true });
                    try
                    {
                        // Lang.Serializing stays set only while the XML is written. The finally
                        // block clears it and closes the writer even after the early return,
                        // before the using block disposes the stream.
                        Lang.Serializing = true;
                        xwrt.WriteStartDocument();
                        xwrt.WriteStartElement("level-int-config7");
                        XmlPropsAttribute.Write(xwrt, it);
                        return;
                    }
                    finally
                    {
                        Lang.Serializing = false;
                        xwrt.Close();
                    }
                }
            }
        }

        protected override void Load(string path)
        {
            using (FileStream strm = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // Uses the same extension rule as Save. On the XML path the configuration is
                // cleared first, so properties missing from the file do not keep their old values.
                if (!path.EndsWith(".ix7") && !path.EndsWith(".xml"))
                    it.Read(strm);
                else
                using (XmlReader rdr = XmlReader.Create(strm))
                    try
                    {
                        Lang.Serializing = true;
                        it.Clear();
                        XmlPropsAttribute.Read(rdr, it);
                    }
                    finally
                    {
                        Lang.Serializing = false;
                    }
            }
            // Reselects the current tree node so views show the loaded or cleared data.
            TreeBase.CUR.doselect(true);
        }

        protected override void Clear()
        {
            it.Clear();
            TreeBase.CUR.doselect(true);
        }

        public override bool CheckSaved()
        {
            // Commits any open property editor first, so an edit still in progress counts toward
            // IsDirty. A clean configuration returns true without asking.
            IDE.AcceptEditor();
            return !it.IsDirty || base.CheckSaved();
        }

        protected override void NotDirty()
        {
            it.IsDirty = false;
            base.NotDirty();
        }

        protected override DialogResult AskToSave()
        {
            // The prompt includes the file path only when one is known, that is, when path is not
            // empty.
            return MessageBox.Show(this, path.Length > 0 ? (cz ? "Chcete uložit interní konfiguraci?\r\nCesta: " : "Do you want to save internal configuration?\r\nPath: ") + path
                : (cz ? "Chcete uložit interní konfiguraci?" : "Do you want to save internal configuration?"), cz ? "QuateRix: Int. konf. změněna" : "QuateRix: Int. Cfg. Changed",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

        internal override void ReadFinished(Object unit, Packet rx)
        {
            base.ReadFinished(unit, rx);
            // Only a GetFile payload carries configuration data. A null packet or any other
            // payload leaves the configuration unchanged.
            if (rx == null || !(rx.Payload is GetFile)) return;
            // Assigning Packed parses the received bytes. The dirty flag is cleared only after
            // parsing succeeds, and any parse exception is reported in the event bar.
            try { it.Packed = ((GetFile)rx.Payload).data; it.IsDirty = false; EVTBAR.push(1, cz ? "Interní konfigurace načtena" : "Internal Configuration loaded"); }
            catch (Exception x) { EVTBAR.push(-1, cz ? "Chyba parsování interní konfigurace: {0}" : "Error while parsing Internal Configuration: {0}", x); }
        }

        internal override bool PrepareRead(Object sender, EventArgs e)
        {
            EVTBAR.push(2, cz ? "Načítám interní konfiguraci..." : "Reading internal configuration...");
            return true;
        }

        internal override bool PrepareWrite(Object sender, EventArgs e)
        {
            EVTBAR.push(2, cz ? "Zapisuji interní konfiguraci..." : "Writing internal configuration...");
            return true;
        }

        internal override void EnableWrite(Object s, Object a)
        {
            // A call from the scheduler while the button is still disabled means the write did not
            // finish in time, so a warning is posted before re-enabling.
            if (!btWrite.Enabled && s == Scheduler.It)
                EVTBAR.push(-2, cz ? "Zápis interní konfigurace trval příliš dlouho" : "Writing of internal configuration was too long");
            base.EnableWrite(s, a);
        }

        internal override void EnableRead(Object s, Object a)
        {
            // Returns early when reading is already enabled, so the timeout warning appears only
            // when the scheduler re-enables a read that had not finished.
            if (btRead.Enabled) return;
            base.EnableRead(s, a);
            if (s == Scheduler.It)
                EVTBAR.push(-2, cz ? "Vyčtení interní konfigurace trvalo příliš dlouho" : "Reading of internal configuration was too long");
        }
    }

    class CompositingPanel : Panel
    {
        public CompositingPanel(Control content)
        {
            // Fills its parent and hosts a single control. It uses double buffering plus the
            // extended style flag below to reduce flicker while the content repaints.
            DoubleBuffered = true;
            Dock = DockStyle.Fill;
            Controls.Add(content);
        }

        protected override CreateParams CreateParams
        {
            // Adds one extended window style bit to the styles from the base class.
            get { CreateParams cp = base.CreateParams; cp.ExStyle |= 0x02000000; return cp; }
        }
    }

    class HelpBox : FireMemo
    {
        internal HelpBox() { BorderStyle = BorderStyle.None; ScrollBars = ScrollBars.Vertical; ReadOnly = true; }

        /// <summary>
        /// Shows help for the property grid's selected row only while the grid is visible.
        /// Otherwise it clears the box.
        /// </summary>
        public void Fill() { Fill(PROPS.Visible ? PROPS.Selected : null); }

        public void Fill(Grid.Row row)
        {
            Text = "";
            if (row == null) return;
            // Font 0 is the menu font and font 1 is the monospaced font. The text-command names
            // below use font 1.
            StringBuilder rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fnil ")
               .Append(MenuFont.Name).Append(";}{\\f1\\fmodern ").Append(MonoFont.Name).Append(";}}\\fs20 ");
            Grid.Reflected refl = row as Grid.Reflected;
            C7.SmsAttribute sms = null;
            if (refl != null)
            {
                var desc = refl.Descriptor;
                if (desc != null) sms = desc.Attributes[typeof(C7.SmsAttribute)] as C7.SmsAttribute;
            }
            if (sms != null)
            {
                string[] codes = sms.Codes;
                // Chooses singular or plural wording from the number of codes. The codes are
                // joined with ", ".
                rtf.Append("\\b\\i ")
                    .Append(cz ? codes.Length == 1 ? "Jméno pro textové příkazy" : "Jména pro textové příkazy" : codes.Length == 1 ? "Name for text commands" : "Names for text commands").Append(": \\b0\\i0\\f1 ");
                bool first = true;
                foreach (string cmd in codes) { rtf.cond(!first, ", ").add(cmd); first = false; }
            }
            string txt = row.Description ?? "";
            // Switches back to font 0 only when command names were written in the monospaced font
            // before the description.
            if (txt.Length > 0) rtf.cond(sms != null, "\\f0\n").Append(txt);
            rtf.Append("}");
            Rtf = (rtf.ToString().Escape4Rtf());
        }

        private struct SmsCmdPair { public PropertyDescriptor desc; public C7.SmsAttribute attr; }
        private struct SmsCmdList { public Type type; public SmsCmdPair[] list; }

        private static string czCmd, enCmd;
        private static SmsCmdPair[] basic, sysopts, expars, sysact;
        private static SmsCmdList[] ios, book, device, monitor, timer, gps;

        /// <summary>
        /// Collects the summary commands for one type into the shared buffer and returns them as an
        /// array. The buffer is then cleared so the caller can pass the same list again. A skip
        /// attribute declared directly on the type returns an empty array.
        /// </summary>
        private static SmsCmdPair[] GetCmds(Type type, FireList<SmsCmdPair> list)
        {
            C7.SmsCmdsSkipAttribute skip = TYPE.GetAttribute<C7.SmsCmdsSkipAttribute>(type, false);
            if (skip != null && skip.Skip) return TYPE<SmsCmdPair>.EmptyArray;
            C7.SmsCmdsAttribute cmd = TYPE.GetAttribute<C7.SmsCmdsAttribute>(type, true);
            if (cmd != null)
            {
                foreach (C7.SmsAttribute sms in cmd.Commands)
                    if (sms.InSummary) list.Add(new SmsCmdPair() { desc = null, attr = sms });
            }
            // Unless the command attribute sets NoProps, each property with an in-summary Sms
            // attribute adds an entry with its descriptor. Any entries in its More list follow it,
            // without a descriptor.
            if (cmd == null || !cmd.NoProps)
                foreach (PropertyDescriptor desc in PropsAttribute.GetDescs(type, null))
                {
                    C7.SmsAttribute sms = desc.Attributes[typeof(C7.SmsAttribute)] as C7.SmsAttribute;
                    if (sms == null || !sms.InSummary) continue;
                    list.Add(new SmsCmdPair() { desc = desc, attr = sms });
                    if (sms.More != null)
                        foreach (C7.SmsAttribute sms2 in sms.More)
                            if (sms.InSummary) list.Add(new SmsCmdPair() { desc = null, attr = sms2 });
                }
            SmsCmdPair[] ret = list.ToArray();
            list.Clear();
            return ret;
        }

        /// <summary>
        /// Sorts the type's XmlItem attributes and collects commands for each item type. Item types
        /// with no commands are dropped, so empty sections never reach the RTF.
        /// </summary>
        private static SmsCmdList[] GetListCmds(Type type, FireList<SmsCmdPair> list, FireList<SmsCmdList> list2)
        {
            XmlItemAttribute[] items = TYPE.GetAttributes<XmlItemAttribute>(type, false);
            ARR.Sort(items);
            foreach (XmlItemAttribute x in items)
            {
                SmsCmdPair[] sec = GetCmds(x.Type, list);
                if (sec.Length > 0) list2.Add(new SmsCmdList() { type = x.Type, list = sec });
            }
            SmsCmdList[] ret = list2.ToArray();
            list2.Clear();
            return ret;
        }

        private static void BuildCmds(Type type, SmsCmdPair[] arr, StringBuilder sb)
        {
            sb.add("\\fs24\\b ").add(TYPE.GetDisplayName(type)).add(":\\b0\\fs20\n");
            foreach (SmsCmdPair cmd in arr)
            {
                string code = cmd.attr.Code;
                // Codes longer than 15 characters push the label onto the next line. Shorter codes
                // are followed by a tab to the 2000-twip tab stop set in the CmdRtf header. The
                // label falls back to the property's display name.
                sb.add("\n{\\f1 ").add(code).add(code.Length > 15 ? "}\n\t" : "}\t").add(cmd.attr.Label ?? (cmd.desc == null ? null : cmd.desc.DisplayName));
            }
            sb.add("\n\n");
        }

        private static void BuildListCmds(Type type, SmsCmdList[] arr, StringBuilder sb)
        {
            sb.add("\n\n\\fs28\\b\\ul ").add(TYPE.GetDisplayName(type)).add("\\ul0\\b0\n\n");
            foreach (SmsCmdList cmd in arr)
                BuildCmds(cmd.type, cmd.list, sb);
        }

        internal static string CmdRtf
        {
            get
            {
                // Czech and English RTF are cached separately. The command arrays do not depend on
                // language and are built only once. For example, an English call builds the arrays
                // and enCmd, and a later Czech call reuses the arrays and builds only czCmd.
                string ret = cz ? czCmd : enCmd;
                if (ret != null) return ret;
                if (basic == null)
                {
                    // One buffer pair is shared by every collection call. This works because
                    // GetCmds and GetListCmds clear it after copying.
                    FireList<SmsCmdPair> list = new FireList<SmsCmdPair>();
                    basic = GetCmds(typeof(C7), list);
                    sysopts = GetCmds(typeof(C7.SysOpts), list);
                    expars = GetCmds(typeof(C7.ExParams), list);
                    sysact = GetCmds(typeof(C7.SystemActions), list);
                    FireList<SmsCmdList> list2 = new FireList<SmsCmdList>();
                    ios = GetListCmds(typeof(C7.IOList), list, list2);
                    book = GetListCmds(typeof(C7.Book), list, list2);
                    device = GetListCmds(typeof(C7.DeviceList), list, list2);
                    monitor = GetListCmds(typeof(C7.MonitorList), list, list2);
                    timer = GetListCmds(typeof(C7.TimerList), list, list2);
                    gps = GetListCmds(typeof(C7.GpsList), list, list2);
                }
                StringBuilder sb = new StringBuilder("{\\rtf1\\ansi\\tx2000\\deff0{\\fonttbl{\\f0\\fnil ")
                       .Append(MenuFont.Name).Append(";}{\\f1\\fmodern ").Append(MonoFont.Name).Append(";}}\\ul0\\b0");
                BuildCmds(typeof(C7), basic, sb);
                BuildCmds(typeof(C7.SysOpts), sysopts, sb);
                BuildCmds(typeof(C7.ExParams), expars, sb);
                BuildCmds(typeof(C7.SystemActions), sysact, sb);

                sb.add("\n\n\\fs48\\b\\ul ").add(cz ? "Objekty" : "Objects").add("\\ul0\\b0\n\\fs20\n{\\f1 * }")
                    .add(cz ? "označuje chování při použití pouze jména,\n" + 
                        "parametry objektů jsou přístupné zadáním {\\f1\\i jmeno{\\i0 .}param} (od FW 5.10 možno i {\\f1\\i jmeno{\\i0 #}param} nebo {\\f1\\i jmeno{\\i0 /}param}).\n\n" :
                            "marks the behaviour when name only is used,\n" + 
                            "object parameters are accessible using {\\f1\\i name{\\i0 .}param} (or {\\f1\\i jmeno{\\i0 #}param} or {\\f1\\i jmeno{\\i0 /}param} from FW 5.10).\n\n");
                BuildListCmds(typeof(C7.IOList), ios, sb);
                BuildListCmds(typeof(C7.Book), book, sb);
                BuildListCmds(typeof(C7.DeviceList), device, sb);
                BuildListCmds(typeof(C7.MonitorList), monitor, sb);
                BuildListCmds(typeof(C7.TimerList), timer, sb);
                BuildListCmds(typeof(C7.GpsList), gps, sb);
                sb.add("}");

                // Stores the result in the cache for the current language and returns it. Headings
                // and display names are rebuilt per language.
                return cz ? czCmd = sb.ToString().Escape4Rtf() : enCmd = sb.ToString().Escape4Rtf();
            }
        }
    }

    [DesignerCategory("Code")]
    partial class IdeTree : IdeTreeBase, ILangAware, IStateView
    {
        internal StateTools.CtxMenu ctxState;

        /// <summary>
        /// Appends a bold caption and a tab to the shared state builder. Colour 1 is used when
        /// disconnected. A null caption in the chosen language gives only a newline and a tab,
        /// which continues the previous row.
        /// </summary>
        private StringBuilder staLabel(string cz, string en)
        {
            string cap = Lang.cz ? cz : en;
            return cap == null ? state.add("\n\t") : state.add(CONNECTED ? "\n{\\b " : "\n{\\b\\cf1 ").add(cap).add(":}\t");
        }
        private StringBuilder staLabel(string cz, string en, string par)
        {
            string cap = Lang.cz ? cz : en;
            // Opens an RTF group and writes par before the caption. The caller must write the
            // closing brace.
            state.add("{\n").add(par);
            return cap == null ? state.add("\t") : state.add(CONNECTED ? "\n{\\b " : "\n{\\b\\cf1 ").add(cap).add(":}\t");
        }
        private StringBuilder staLabel(string czen) { return staLabel(czen, czen); }

        /// <summary>
        /// Writes an inline bold caption after sep, with a space after it by default. The colour
        /// rule is the same as for staLabel.
        /// </summary>
        private StringBuilder inlLabel(string sep, string cz, string en, string after = " ") { return state.add(sep).add(CONNECTED ? "{\\b " : "{\\b\\cf1 ").add(Lang.cz ? cz : en).add(":}").add(after); }
        private StringBuilder inlLabel(string sep, string czen) { return state.add(sep).add(CONNECTED ? "{\\b " : "{\\b\\cf1 ").add(czen).add(": } "); }
        private StringBuilder staBold(string czen) { return state.add(CONNECTED ? "{\\b " : "{\\b\\cf1 ").add(czen).add("}"); }
        /// <summary>
        /// Formats the bold text from the arguments. Otherwise it works like the plain staBold.
        /// </summary>
        private StringBuilder staBold(string czen, params object[] args) { return state.add(CONNECTED ? "{\\b " : "{\\b\\cf1 ").add(czen, args).add("}"); }

    }

}
