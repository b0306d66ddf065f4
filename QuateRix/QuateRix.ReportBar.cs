/*
 * Adds three parts to the main form: text syncing and parameter insertion for a grid's user-text
 * editor, a report toolbar, and a bottom event bar. The grid mirrors its inline editor into a
 * separate memo and writes memo edits back to the selected row's parent user-text value, with a
 * shared textUpdating flag stopping the two change handlers from echoing each other. The report
 * toolbar reflects and changes stored load, fold, time and map settings, and lists known units. It
 * shows buffer progress for the current unit and imports CSV records per device. The event bar
 * keeps the last 64 messages in a ring and styles or blinks the label by message kind. Callers get
 * a token from each push that later drives percent updates or dismissal.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Linq;
using Solvario;
using Level;
using UCT = System.Windows.Forms.UICues;

public partial class QuateRix : FireForm, ILangAware, IMessageFilter
{
   partial class DataGrid : Grid
   {
      /// <summary>
      /// Mirrors the inline editor into UTXBOX only while textSelected is set and the selected row
      /// is at level 1, index 2. If the selection has moved elsewhere, textSelected is cleared so
      /// later edits stop mirroring. textUpdating is held across the copy so that
      /// UserTextMemoChanged ignores the change it causes.
      /// </summary>
      void UserTextEditorChanged(object sender, EventArgs e)
      {
         if (textUpdating || !textSelected) return;
         var sel = this.Selected;
         if (sel == null || sel.Level != 1 || sel.Index != 2) { textSelected = false; return; }
         textUpdating = true;
         UTXBOX.Text = this.EditorText;
         this.AcceptEditor();
         textUpdating = false;
      }

      void UserTextMemoChanged(object sender, EventArgs e)
      {
         if(!textUpdating) this.AcceptUserText();
      }

      /// <summary>
      /// Writes the memo text into the user-text value held by the selected row's parent. It does
      /// nothing when the grid is hidden, nothing is selected or the text is unchanged. Focus and
      /// selection are captured before the write and restored after it, clamped to the new length.
      /// For example, start 10 and length 5 on a new 12-character text become start 10 and length
      /// 2.
      /// </summary>
      internal void AcceptUserText()
      {
         if (!this.Visible) return;
         var row = this.Selected; if (row==null) return;
         var par = row.Parent; if (par==null) return;
         var utx = par.Value as Level.C7.UserText; if(utx==null) return;
         var newtxt = UTXBOX.Text;
         if (utx.Text == newtxt) return;

         var hadfocus = UTXBOX.Focused;
         var start = UTXBOX.SelectionStart;
         var length = UTXBOX.SelectionLength;

         textUpdating = true;
         utx.Text = newtxt;
         textUpdating = false;

         if (hadfocus) UTXBOX.Focus();
         var newlen = newtxt.Length;
         if (start > newlen) start = newlen;
         if (length > newlen - start) length = newlen - start;
         UTXBOX.Select(start, length);
      }

      /// <summary>
      /// Inserts a parameter at the caret, only while the texts object is current. The target is
      /// UTXBOX, or the grid editor when the memo is unfocused and the editor is showing a child
      /// row. Scanning back from the caret, an unclosed '&lt;' means the caret is already inside a
      /// tag, so p is inserted bare. For example, with "Hi &lt;na|" the result is "Hi &lt;nap", and
      /// with "Hi |" it is "Hi &lt;p&gt;".
      /// </summary>
      internal void InjectParamString(string p)
      {
         if (!this.Visible || CUROBJ != C7BAR.it.Texts) return;
         TextBoxBase box = UTXBOX;
         if (!box.Focused && this.EditorVisible)
         {
            Grid.Row row = this.Selected;
            if (row != null && row.Parent != null) box = this.Editor;
         }

         var start = box.SelectionStart;
         var txt = box.Text;
         var lt = false;

         // Pre-decrement starts at the character before the caret. With the caret at 0 the loop
         // never runs and the parameter is wrapped.
         while (--start >= 0)
         {
            if (txt[start] == '>') break;
            if (txt[start] == '<') { lt = true; break;}
         }
         box.SelectedText = lt ? p : STR.Invariant("<{0}>", p);
      }

      protected override void ClickAction(Point hit, MouseEventArgs e)
      {
         // The pending edit is committed before the context menu opens, so menu actions see the
         // edited value.
         if (e.Button == MouseButtons.Right && hit.Y == int.MinValue)
         {
            this.AcceptEditor();
            var m = new CtxMenu(CFG.Texts, CFG.Texts, CFG.Texts, null);
            m.Show(this, e.Location);
            return;
         }
         base.ClickAction(hit, e);
      }
   }

   public partial class ReportBar : Strip, IStateView
   {
      public Strip.DropButton btUnit = new Strip.DropButton(UnitDataBmp, "No Unit", "Žádná")
      { AutoSize = false, Width = 100, ImageAlign = ContentAlignment.MiddleLeft };
      public Strip.Button btAllUnits = new Strip.Button("All Units", "Všechny") { Tag = 0u };
      /// <summary>
      /// Stays hidden until unitsOpening adds at least one unit below it.
      /// </summary>
      public Strip.Break brUnits = new Strip.Break {Visible = false};
      public Strip.Label lbLoad = new Strip.Label("Load: ", "Čti: ");
      public Strip.Button btTen = new Strip.Button("10 kB");
      public Strip.Button btFifty = new Strip.Button("50 kB");
      public Strip.Button btTriple = new Strip.Button("150 kB");
      public Strip.Button btAll = new Strip.Button("All", "Vše");
      public Strip.Label lbKB = new Strip.Label("KB");
      public Strip.Button btFast = new Strip.Button("Fast", "Rychle") { CheckOnClick = true,
         EnTip = "Use big bulks to speed loading up", CzTip = "Používat velké dávky k urychlení vyčítání" };
      public Strip.Button btFold = new Strip.Button("Fold", "Jízdy", Images.TreeView.ToBitmap())
      { EnTip = "Fold / join nodes to rides", CzTip = "Slučovat uzly záznamů v jízdy" };
      public Strip.Button btUTC = new Strip.Button("UTC", Images.WallClock.ToBitmap())
      { EnTip = "All times in UTC (local time otherwise)", CzTip = "Časy v UTC (jinak v lokálním čase)" };
      public Strip.DropButton btOther = new Strip.DropButton(UnitDataBmp, "Other Tools", "Další nástroje") { Alignment = ToolStripItemAlignment.Right };
      /// <summary>
      /// These two stay disabled until RefreshView finds a buffer for the unit.
      /// </summary>
      public Strip.Button btExportAll = new Strip.Button("Export ALL", "Exportuj vše") { Enabled = false };
      public Strip.Button btExportSel = new Strip.Button("Export Selected", "Exportuj vybranou") { Enabled = false };
      public Strip.Button btDelHere = new Strip.Button("Delete in IDE/CP", "Smaž v IDE/CP");
      public Strip.Button btDelete = new Strip.Button("Delete in unit", "Smaž v jednotce") { Enabled = false };
      SaveFileDialog dlgExport = new SaveFileDialog { DefaultExt = "csv", Filter = "CSV File (*.csv)|*.csv|GPX File (*.gpx)|*.gpx" };
      OpenFileDialog ImportDlg;

      public Strip.Button MapsXb { get; } = new Strip.Button("Maps", "Mapy", Images.Gps.ToBitmap()) {
         CzTip = "Zobraz/skryj Open Street Mapy", EnTip = "Show/Hide Open Street Maps" };
      public Strip.Button GmapXb { get; } = new Strip.Button("2x GMap", Images.GoogleMaps)
      {  CzTip = "Povol/Zakaž dvojklik pro přechod na Google Mapy",
         EnTip = "Enable/Disable Double-Click to Google Maps" };

      /// <summary>
      /// Builds the strip and its two drop-downs in display order, and checks buttons to match the
      /// stored load, time, fast and fold settings. It then wires the click handlers, with the
      /// remaining wiring done in Init2.
      /// </summary>
      public ReportBar()
      {
         UI.AddItems(this, btUnit, new ToolStripControlHost(Progress), Progress.Label, new Strip.Break(),
         lbLoad, btTen, btFifty, btTriple, btAll, new Strip.Break(), btFast, new Strip.Break(),
         btFold, btUTC, new Strip.Break(), MapsXb, GmapXb, btOther, new Strip.RBreak());

         // btAllUnits and brUnits must stay the first two drop-down items, because unitsOpening
         // removes everything after them.
         UI.AddItems(btUnit.DropDown, btAllUnits, brUnits);
         UI.AddItems(btOther.DropDown, btExportAll, btExportSel, ImportBtn, new Strip.Break(), btDelHere, new Strip.Break(), btDelete);

         btTen.Checked = LOGSTT.Load == LogStt.LOAD.Ten;
         btFifty.Checked = LOGSTT.Load == LogStt.LOAD.Fifty;
         btTriple.Checked = LOGSTT.Load == LogStt.LOAD.Triple;
         btAll.Checked = LOGSTT.Load == LogStt.LOAD.All;
         // Checked means times are not converted to local time.
         btUTC.Checked = !UISTT.ConvertTime;
         btFast.Checked = LOGSTT.Fast;
         btFold.Checked = LOGSTT.Fold;

         btAll.Click += allClick;
         btTen.Click += tenClick;
         btFifty.Click += fiftyClick;
         btTriple.Click += tripleClick;
         btFast.Click += fastClick;
         btFold.Click += foldClick;
         btUTC.Click += utcClick;
         btDelHere.Click += delHereClick;
         btDelete.Click += deleteClick;
         btExportAll.Click += exportClick;
         btExportSel.Click += exportClick;
         btUnit.DropDown.Opening += unitsOpening;
         btAllUnits.Click += switchUnit;
         btOther.DropDown.Opening += (s,e) => Lang.notify(btOther);

         Init2();
      }

      void Init2()
      {
         MapsXb.Checked = UISTT.Maps != null;
         // Each click flips the check state and sets Maps to the OSM provider instance when
         // checked, or to null when unchecked.
         MapsXb.Click += (s, e) => UISTT.Maps = (MapsXb.Checked = !MapsXb.Checked) ? GMapLevelOsmProvider.Instance : null;
         GmapXb.Checked = UISTT.GoGoogleLatLon;
         GmapXb.Click += (s, e) => UISTT.GoGoogleLatLon = !UISTT.GoGoogleLatLon;
         ImportBtn.Click += ImportClick;
      }

      public LoadProgress Progress { get; } = new LoadProgress();

      readonly Strip.Button ImportBtn = new Strip.Button("Import Records", "Importuj záznamy");

      internal void linksClosed()
      {
         btDelete.Enabled = false;
      }

      internal void linksOpened()
      {
         btDelete.Enabled = true;
      }

      /// <summary>
      /// While all units are shown the single-unit choice is ignored. Otherwise the label shows the
      /// id as eight zero-padded digits, so 1234 becomes "00001234".
      /// </summary>
      internal void setcurr(uint devid)
      {
         if (btAllUnits.Checked) return; // showing all, can NOT change to single
         REPORT.DeviceId = devid;
         btUnit.Text = STR.ToInvariantString(devid, "D8");
      }

      /// <summary>
      /// Rebuilds the unit list on every opening from the sorted DBASE keys. The current unit is
      /// checked and drawn with the data bitmap.
      /// </summary>
      void unitsOpening(object sender, CancelEventArgs e)
      {
         var items = btUnit.DropDown.Items;
         while (items.Count > 2) items.RemoveAt(items.Count - 1);

         var unitIds = DBASE.Keys.ToArray();
         ARR.Sort(unitIds);
         foreach (var unitid in unitIds)
         {
            var curr = unitid == REPORT.DeviceId;
            var item = new Strip.Button(STR.ToInvariantString(unitid, "D8"), curr ? UnitDataBmp : UnitBmp) {Tag=unitid};
            item.Click += switchUnit;
            item.Checked = curr;
            items.Add(item);
         }
         brUnits.Visible = items.Count > 2;
      }

      /// <summary>
      /// With no current unit (id 0), this falls back to the last known unit and returns if there
      /// is none or it has no buffer. Offsets are read under the buffer lock and made relative to
      /// begin, with Math.Max clamping offsets below begin to 0. For example, begin 1000, end 5000,
      /// TopStart 1500 and EndOffset 3000 give total 4000, regular 500 and load 2000, so 1500 is
      /// passed as loaded.
      /// </summary>
      public void RefreshView(StateViewRefresh reason)
      {
         var u = REPORT.DeviceId;
         if (u == 0)
         {
            var last = UNITS.Last;
            if (last == null) return;
            u = last.DeviceId;
         }
         ReportView.Buffer rb;
         if (!DBASE.TryGetValue(u, out rb)) return;
         // Records held in the IDE can be exported from now on.
         btExportAll.Enabled = btExportSel.Enabled = true;

         var downKB = LOGSTT.LimitBytes(false);
         // RSpace defaults to 524288 unless the buffer info is a MemoryState carrying its own
         // ReportSpace.
         uint RSpace = 524288, total, count, regular, load, records;
         lock (rb)
         {
            var i = rb.info; if (i == null) return;
            var begin = i.begin;
            total = i.end - begin;
            count = i.count;
            regular = Math.Max(begin, rb.TopStart) - begin;
            load = Math.Max(begin, rb.EndOffset) - begin;
            var mem = i as MemoryState; if (mem != null) RSpace = mem.ReportSpace;
         }
         Progress.Update(load - regular, downKB , total, RSpace, count);
      }

      /// <summary>
      /// Reads lines of the form device;kind;"yyyy-MM-dd HH:mm:ss";...;payload and skips any line
      /// whose first three fields fail to parse. Records are grouped per device. The dictionary is
      /// created only when a second device appears, and the first list is moved into it then. After
      /// reading, the lists are stored as imported records, the first device becomes current and
      /// the report is refreshed.
      /// </summary>
      public void ImportClick(object @object, EventArgs eventArgs)
      {
         if (ImportDlg == null) ImportDlg = new OpenFileDialog { DefaultExt = "csv", Filter = "CSV File (*.csv)|*.csv" };
         if (ImportDlg.ShowDialog() != DialogResult.OK) return;

         Dictionary<uint, List<Record>> sets = null;
         List<Record> curr = null;
         uint dev = 0, first = 0;
         var last = Packet.Year2000;
         int desc=0, asc=0;

         using (var sr = new StreamReader(ImportDlg.OpenFile()))
         {
            for (; ; )
            {
               var txt = sr.ReadLine(); if (txt == null) break;

               var semi = txt.IndexOf(';'); if (semi < 0) continue;
               uint devid;
               if (!uint.TryParse(txt.Substring(0, semi), out devid)) continue;

               var semib = semi + 1;
               semi = txt.IndexOf(';', semib); if (semi < 0) continue;
               byte kind;
               if (!byte.TryParse(txt.Substring(semib, semi - semib), out kind)) continue;

               semib = semi + 1;
               semi = txt.IndexOf(';', semib); if (semi < 0) continue;
               DateTime when;
               if (!DateTime.TryParseExact(txt.Substring(semib, semi - semib), "yyyy-MM-dd HH:mm:ss",
                  Lang.XxInfo, System.Globalization.DateTimeStyles.None, out when)) continue;

               var lastsemi = txt.LastIndexOf(';');
               // A payload field must exist after the timestamp field. The converted text starts
               // at the last ';'.
               if (lastsemi <= semi) continue;
               var pkt = ByteArrayConverter.Convert(txt.Substring(lastsemi));

               if (curr == null)
               {
                  curr = new List<Record>();
                  first = dev = devid;
               }
               if (dev != devid)
               {
                  if (sets == null)
                  {
                     sets = new Dictionary<uint, List<Record>>();
                     if (dev != 0 && curr != null) sets[dev] = curr;
                  }
                  dev = devid;
                  // A first device id of 0 is replaced by the next device seen, so setcurr gets a
                  // real id.
                  if (first == 0) first = dev;
                  if (!sets.TryGetValue(dev, out curr)) sets[dev] = curr = new List<Record>();
               }

               // Record layout: byte 0 holds the length minus one, byte 1 holds the kind, bytes
               // 2–5 hold the converted time and the payload follows. A 10-byte payload gives 16
               // bytes with byte 0 set to 15.
               var bytes = new byte[pkt.Length + 6];
               bytes[0] =(byte)( bytes.Length - 1);
               bytes[1] = kind;
               ARR.bigu(bytes, 2, Packet.ConvertP2Time(when));
               pkt.CopyTo(bytes, 6);
               curr.Add(Record.ParseRecord(bytes, 0, bytes.Length, 0));

               // Compares consecutive distinct timestamps after 2000 across the whole file. Each
               // step later in time adds to desc and each step earlier adds to asc. The decision
               // is then applied to every device.
               if (when.Year > 2000 && when != last)
               {
                  if (last.Year > 2000)
                  {
                     if (when > last) desc++; else asc++;
                  }
                  last = when;
               }
            }
         }

         // A file with no valid line changes nothing.
         if (curr == null) return;
         if(sets == null)
         {
            // Lists are reversed unless later-time steps outnumber earlier ones. For example,
            // 10:00, 10:01, 10:02 gives desc 2 and is kept, a reversed file gives asc 2 and is
            // reversed, and a single record (0 to 0) is reversed.
            if (desc <= asc) curr.Reverse();
            DBASE[dev].imported = curr.ToArray();
            EVTBAR.push(0, Lang.cz ? "{0:D8}: Importováno {1} záznamů" : "{0:D8}: Imported {1} record(s)", dev, curr.Count);
         }
         else
         {
            var dasc = new StringBuilder();
            int sum = 0;
            foreach (var p in sets)
            {
               if (desc <= asc) p.Value.Reverse();
               DBASE[p.Key].imported = p.Value.ToArray();
               sum += p.Value.Count;
               if (dasc.Length > 0) dasc.Append(", ");
               dasc.AppendFormat("{0:D8}", p.Key);
            }
            EVTBAR.push(0, Lang.cz ? "Importováno {0} záznamů z {1}" : "Imported {0} records from {1}", sum, dasc.ToString());
         }

         setcurr(first);
         REPORT.RefreshView(StateViewRefresh.UnitChange);
      }
   }

   public class EventBar : Control
   {
      FireMemo Box;
      bool Big;
      bool Upreq;

      /// <summary>
      /// Height comes from the label's preferred height, and both buttons are made square at that
      /// height.
      /// </summary>
      internal EventBar()
      {
         Dock = DockStyle.Bottom;
         Style = ProgressStyle.CustomLabel;
         UI.AddControls(Pnl, Lbl, Dis, Exp);
         this.Controls.Add(Pnl);
         Lbl.Click += ProgressClick;
         Exp.Click += ProgressClick;
         Dis.Click += DismissClick;
         var h = Lbl.GetPreferredSize(Size.Empty).Height;
         Size = Pnl.Size = new Size(100, h);
         Dis.Size = Exp.Size = new Size(h, h);
      }

      #region Icons

      static Bitmap ExpImg1 = Images.Raise.ToBitmap();
      static Bitmap ExpImg2 = Images.Fall.ToBitmap();

      #endregion

      #region Strezafy

      /// <summary>
      /// Reports the preferred size of its second child when it has more than one.
      /// </summary>
      class LblPanel : Control
      {
         public override Size GetPreferredSize(Size size)
         {
            if (Controls.Count > 1) return Controls[1].GetPreferredSize(size);
            return base.GetPreferredSize(size);
         }
      }

      LblPanel Pnl = new LblPanel { Dock = DockStyle.Top };
      ProgressLabel Lbl = new ProgressLabel { Dock = DockStyle.Fill };
      Button Dis = new Button { Image = Images.Delete.ToBitmap(), Dock = DockStyle.Left, FlatStyle = FlatStyle.Popup, Width = 24 };
      Button Exp = new Button { Image = ExpImg1, Dock = DockStyle.Right, FlatStyle = FlatStyle.Popup, Width = 24 };

      public new ProgressStyle Style { get { return Lbl.Style; } set { Lbl.Style = value; } }
      public override string Text { get { return Lbl.Text; } set { Lbl.Text = value; } }

      #endregion // Strefafy

      #region API

      /// <summary>
      /// Negative kinds are error and warning, 0 is plain info, and positive kinds are good,
      /// marquee and the blinking variants.
      /// </summary>
      public const int ERROR = -1, WARN = -2, INFO = 0, GOOD = 1, MARQUEE = 2, BLINK = 3, IBLINK = 4, GBLINK = 5;

      /// <summary>
      /// When expanded, the bar is four label lines tall to make room for the history box.
      /// </summary>
      public override Size GetPreferredSize(Size size)
      {
         if (Big)
         {
            size = Lbl.GetPreferredSize(new Size(size.Width, 0));
            return new Size(size.Width, size.Height * 4);
         }
         return Lbl.GetPreferredSize(size);
      }
      #endregion

      #region Callbacks

      /// <summary>
      /// An empty message clears the label, and _update then disables this button.
      /// </summary>
      void DismissClick(object @object, EventArgs eventArgs) { Push(INFO, ""); }

      void ProgressClick(object @object, EventArgs eventArgs)
      {
         if (Big)
         {
            Big = false;
            Box.Visible = false;
            Size = Lbl.GetPreferredSize(new Size(Width, 0));
            Exp.Image = ExpImg1;
            return;
         }
         Exp.Image = ExpImg2;
         // The box is created on first expand and inserted at index 0. Docking then gives it the
         // space left under the top-docked panel.
         if (Box == null) ListUtil.Insert(this.Controls, Box = new FireMemo { Dock = DockStyle.Fill, ReadOnly = true, BorderStyle = BorderStyle.None }, 0);
         Box.Visible = true;
         Big = true;
         Size = GetPreferredSize(Size);
         _updateBig();
      }
      #endregion

      #region Push

      internal int push(int kind, string evt, params object[] args) { return Push(kind, string.Format(evt, args)); }
      internal int Push(int kind, string evt, params object[] args) { return Push(kind, string.Format(evt, args)); }
      internal int push(int kind, string evt) { return Push(kind, evt); }
      /// <summary>
      /// Stores the message in the ring. The slot only advances when the current one holds a
      /// non-empty message, so an empty (dismiss) entry is overwritten rather than taking a slot.
      /// Each push returns a new token and ends percent mode. From the UI thread it redraws at
      /// once. Other threads post at most one pending _update, so bursts are merged into a single
      /// redraw of the newest message.
      /// </summary>
      internal int Push(int kind, string evt)
      {
         int num;
         lock (Evts)
         {
            if (Evts[Eidx] == null || Evts[Eidx].Length > 0) Eidx = (Eidx + 1) & 63;
            // Empty messages are stored without a timestamp, so the emptiness checks elsewhere
            // still match.
            Evts[Eidx] = evt == "" ? evt : string.Format("{0:HH:mm:ss}: {1}", DateTime.Now, evt);
            Eknd[Eidx] = kind;
            num = ++PcToken;
            PcUpdate = false;
         }

         if (!InvokeRequired) _update();
         else if (!Upreq) { Upreq = true; BeginInvoke(new Action(this._update)); }

         return num;
      }

      public void Drop(int token)
      {
         // Clears the bar only if no newer push has happened since the token was issued.
         lock (Evts) { if (token == PcToken) Push(INFO, ""); }
      }

      /// <summary>
      /// Percent from a stale token is ignored, so an older task cannot overwrite a newer message.
      /// </summary>
      public void Update(int token, int percent)
      {
         lock (Evts)
         {
            if (token != PcToken) return;
            Percent = percent;
            PcUpdate = true;
         }

         if (!InvokeRequired) _update();
         else if (!Upreq) { Upreq = true; BeginInvoke(new Action(this._update)); }
      }
      #endregion

      readonly string[] Evts = new string[64];
      readonly int[] Eknd = new int[64];
      /// <summary>
      /// Starting at 63 makes the first push wrap to slot 0.
      /// </summary>
      int Eidx = 63;
      StringBuilder Sb; GuiTimer Tmr; bool Flip;

      int Topkind;
      DateTime BlinkStart;
      int PcToken;
      static readonly ProgressStyle CustomWarn = new ProgressStyle("CustomWarn", ProgressStyle.CustomLabel) { FillColor = Color.Orange };

      int Percent;
      bool PcUpdate;

      /// <summary>
      /// Snapshots the newest slot and percent state under the lock, then styles the label outside
      /// it. Clearing Upreq lets the next off-thread push post again.
      /// </summary>
      public void _update()
      {
         string evt;
         bool pcState;
         int kindIndex, pcValue;

         lock (Evts)
         {
            Upreq = false;
            Topkind = kindIndex = Eknd[Eidx];
            evt = Evts[Eidx];
            pcState = PcUpdate;
            pcValue = Percent;
         }

         Dis.Enabled = true;
         if (evt == null || evt.Length == 0) { kindIndex = INFO; Dis.Enabled = false;}

         // Percent mode shows a progress fill and stops any blinking. The label text is left as it
         // was.
         if (pcState && pcValue >= 0)
         {
            Style = ProgressStyle.Custom;
            Lbl.Percent = pcValue;
            if (Tmr != null) Tmr.Enabled = false;
         }
         else
         {
            // GOOD and GBLINK map to green, and BLINK maps to orange. MARQUEE and other positive
            // kinds map to marquee. INFO and IBLINK map to plain, ERROR maps to red, and WARN or
            // other negative kinds map to orange.
            Style =
               kindIndex > 0 ?
               (kindIndex == GOOD || kindIndex == GBLINK ?
                  ProgressStyle.CustomGood : (kindIndex == BLINK ? CustomWarn : ProgressStyle.CustomMarquee)) :
               (kindIndex == INFO || kindIndex == IBLINK ? ProgressStyle.CustomLabel :
               (kindIndex == ERROR ? ProgressStyle.CustomError : CustomWarn));

            // Line breaks are flattened to " --- " so the message stays on one label line.
            Text = evt == null ? "" : evt.Replace("\r\n", " --- ");

            // Blinking kinds start a 500 ms timer and reset BlinkStart, so Tick measures from this
            // message.
            if (kindIndex == ERROR || kindIndex == WARN ||
               kindIndex == BLINK || kindIndex == IBLINK || kindIndex == GBLINK)
            {
               if (Tmr == null) Tmr = new GuiTimer(500, Tick, false);
               BlinkStart = DateTime.UtcNow;
               Flip = false;
               Tmr.Enabled = true;
            }
            else if (Tmr != null) Tmr.Enabled = false;
         }

         _updateBig();
      }

      /// <summary>
      /// Builds RTF history by walking the ring backwards from the slot before Eidx, wrapping 0 to
      /// 63. It stops at an unused slot or after a full circle, so the message shown in the label
      /// is not repeated. A colour switch is written only when the colour changes. For example,
      /// ERROR, ERROR, INFO gives "\cf1 a", "b", then "\cf0 c".
      /// </summary>
      public void _updateBig()
      {
         if (!Big) return;

         if (Sb == null) Sb = new StringBuilder();
         Sb.Length = 0;

         lock (Evts)
         {
            int last = 0, scan = Eidx;
            while (--scan >= 0 || (scan = 63) >= 0)
            {
               if (scan == Eidx) break;
               var s = Evts[scan]; var t = Eknd[scan];
               if (s == null) break;

               if (Sb.Length == 0) Sb.Append("{\\rtf1\\ansi{\\colortbl;\\red255\\green0\\blue0;\\red0\\green128\\blue0;\\red0\\green0\\blue255;\\red255\\green165\\blue0;}"); else Sb.Append("\n");

               // Colour indices into the table: 0 default for INFO, 1 red for other negative
               // kinds, 2 green for GOOD, 4 orange for BLINK, and 3 blue for MARQUEE, IBLINK and
               // GBLINK.
               int code = t <= 0 ? (t == INFO ? 0 : 1) : (t < MARQUEE ? 2 : (t == BLINK ? 4 : 3));
               if (code != last)
               {
                  switch (last = code)
                  {
                     case 1: Sb.Append("\\cf1 "); break;
                     case 2: Sb.Append("\\cf2 "); break;
                     case 3: Sb.Append("\\cf3 "); break;
                     case 4: Sb.Append("\\cf4 "); break;
                     default: Sb.Append("\\cf0 "); break;
                  }
               }
               Sb.Append(s);
            }
            // Box exists here because Big is only set after the box is created.
            if (Sb.Length == 0) { Box.Text = ""; return; }
            Box.Rtf = STR.Escape4Rtf(Sb.Append("}").ToString());
         }
      }

      /// <summary>
      /// Runs every 500 ms. BLINK alternates green and orange until another kind arrives. Other
      /// kinds are time-limited: 1.2 s for GBLINK and IBLINK, 10.2 s for WARN and 20.2 s for ERROR.
      /// When the limit passes, GBLINK settles on green and the rest settle on the plain label.
      /// </summary>
      public void Tick(object @object, EventArgs eventArgs)
      {
         if (Topkind != ERROR && Topkind != WARN && Topkind != BLINK && Topkind != IBLINK && Topkind != GBLINK) { Tmr.Enabled = false; return; }

         bool b;
         if (Topkind == BLINK) { Flip = b = !Flip; Style = b ? ProgressStyle.CustomGood : CustomWarn; return; }

         var dur = (DateTime.UtcNow - BlinkStart).TotalSeconds;

         if (dur > (((Topkind == GBLINK || Topkind == IBLINK) ? 1.2 : (Topkind == ERROR) ? 20.2 : 10.2)))
         {
            Style = Topkind == GBLINK ? ProgressStyle.CustomGood : ProgressStyle.CustomLabel;
            Tmr.Enabled = false;
            return;
         }

         // WARN does not flash; it only stays orange until its limit.
         if (Topkind == WARN) return;
         if (Topkind == GBLINK) { Flip = b = !Flip; Style = b ? ProgressStyle.CustomLabel : ProgressStyle.CustomGood; return; }
         if (Topkind == IBLINK) { Flip = b = !Flip; Style = b ? ProgressStyle.CustomGood : ProgressStyle.CustomLabel; return; }

         // ERROR flashes orange and red for 0.7 s, then stays red until 10.2 s and orange until
         // 20.2 s. For example, a 5 s duration shows red and 15 s shows orange.
         if (dur > 10.2) { Style = CustomWarn; return; }
         if (dur > 0.7) { Style = ProgressStyle.CustomError; return; }

         Flip = b = !Flip; Style = b ? CustomWarn : ProgressStyle.CustomError;
      }
   }
}
