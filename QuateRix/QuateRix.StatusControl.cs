/*
 * Holds nested UI and state types of the main form. StatusControl turns progress, error and
 * marquee steps reported from any thread into the look of a status bar, and carries one shared
 * context menu. Terminal sends unescaped text commands to units and picks the multi-unit write
 * mode. Units is a lock-guarded dictionary that keeps a current and a last unit and lists the
 * current one first. ConTree shows connections either in the shared tree or in a tree of its own.
 * VerCheck downloads a version string and compares it with VERNUM.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Net;
using System.Security.AccessControl;
using System.Windows.Forms;
using Solvario;
using Level;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using GMap.NET;

#pragma warning disable 436
public partial class QuateRix : FireForm, ILangAware, IMessageFilter
{
  private enum F { None, Report, CAN, RunLog, IO, GSM, GPS }

  internal partial class StatusControl : Control
  {
    /// <summary>
    /// Step codes: negative values are errors, 200 starts a marquee, 0 arms the bar and a second 0
    /// marks it online, and values from 1000 up use step % 1000 as the percent. Steps 0 to 22 scale
    /// to 0 to 100, so step 11 shows 50%.
    /// </summary>
    internal void update(int step, string what)
    {
      if (SHUTDOWN) return;

      bool a = unit.active;
      if (step >= 0)
      {
        // Active units that have no error skip progress updates before any thread switch.
        if (a && !err) return;
        // After a -3 error, progress is held off for 3 seconds so the error text stays visible.
        // The lock guards err2from, which is written on the UI thread.
        if (err2) lock (this) if ((DateTime.Now - err2from).TotalSeconds < 3) return;
      }

      // Adding 77000 carries the active flag sampled here across BeginInvoke. The UI thread then
      // decodes it instead of reading unit.active again.
      if (IDE.InvokeRequired) { IDE.BeginInvoke(new Action<int, string>(this.update), a && step >= 0 ? step + 77000 : step, what); return; }

      if (step < 0)
      {
        // -2 only shows the text in the plain style. Any other negative step is an error, and -3
        // also starts the hold-off window.
        if (step == -2) bar.Style = Custom;
        else { err = true; bar.Style = Error; if (step == -3) lock (this) { err2 = true; err2from = DateTime.Now; }}
        arm = good = false;
        bar.Text = what;
        IDE.updateConColor();
        updateLabels();
        return;
      }
      if (step >= 77000)
      {
        step -= 77000;
        a = true;
      }

      if (step == 200)
      {
        bar.Style = CleanMarquee;
        bar.Text = what;
        marquee = true;
        updateLabels();
        return;
      }
      // Leaving a marquee puts back the online style or the plain style.
      if (marquee)
      {
        marquee = false;
        if (good) signalOnline(); else bar.Style = Custom;  // restore
      }

      // Any non-zero step clears both error flags. A step of 0 keeps the error shown.
      if (err && step != 0)
      {
        err = err2 = false;
        bar.Style = Custom;
        IDE.updateConColor();
      }
      // For an active unit only the labels refresh, and the bar text and percent are left as they
      // are.
      if (a) { updateLabels(); return; }

      if (step == 0)
      {
        if (!arm) arm = true;
        else if (!good) { evergood = good = true; signalOnline(); IDE.updateConColor(); }
      }
      // Crossing the 1000 line in either direction switches between the plain style and the online
      // style.
      if ((step >= 1000) ^ (this.step >= 1000))
      {
        if (step >= 1000) bar.Style = Custom; else if (good) signalOnline();
      }
      this.step = step;

      // Once online, steps below 1000 do not overwrite the "online" text.
      if (err || good && step < 1000) { if (good) signalOnline(); updateLabels(); return; }

      bar.Text = what;
      // Step 1042 shows 42%.
      bar.Percent = step <= 22 ? step * 100 / 22 : step % 1000;
      updateLabels();
    }

    private void signalOnline()
    {
      // Shutdown or defect wins over online and uses the orange style. Otherwise a slowdown above
      // 20 shows "slowed".
      if (shutdown || defect)
      {
        bar.Style = Shutdown;
        bar.Text = shutdown ? "shutdown!" : "defect!";
      }
      else
      {
        int slow = unit.slowdown;
        bar.Style = Good;
        bar.Text = slow > 20 ? "slowed" : "online";
      }
    }

    private static ProgressStyle Custom = new ProgressStyle("", ProgressStyle.Custom) { Align = HorizontalAlignment.Left };
    private static ProgressStyle Error = new ProgressStyle("", ProgressStyle.Error) { Align = HorizontalAlignment.Left };
    private static ProgressStyle Good = new ProgressStyle("", ProgressStyle.Good) { Align = HorizontalAlignment.Left };
    /// <summary>
    /// Built on the Good style, with an orange fill.
    /// </summary>
    private static ProgressStyle Shutdown = new ProgressStyle("", Good) { FillColor = Color.DarkOrange };
    private static ProgressStyle CleanMarquee = new ProgressStyle("", ProgressStyle.CleanMarquee) { Align = HorizontalAlignment.Left };
    /// <summary>
    /// One menu instance serves every status control. OnOpening sets owner before any item can be
    /// clicked.
    /// </summary>
    private static UnitMenu menu = new UnitMenu();

    private class UnitMenu : Strip.Ctx
    {
      internal StatusControl owner;
      private Strip.MenuItem btIgnore = new Strip.MenuItem(Level.Images.BadMark.ToBitmap(), "Ignore Unit", "Ignoruj jednotku");
      private Strip.MenuItem btClose  = new Strip.MenuItem(Level.Images.Cancel.ToBitmap(), "Close Connection", "Uzavři spojení");

      internal UnitMenu()
      {
        Items.AddRange(new ToolStripItem[] { btIgnore, btClose });
        btIgnore.Click += IgnoreClick;
        btClose.Click  += CloseClick;
      }

      protected override void OnOpening(CancelEventArgs e)
      {
        Control src = SourceControl;
        // The menu may open over a child control, so the parent is tried next. The opening is
        // cancelled when neither is a StatusControl.
        if (src is StatusControl) owner = (StatusControl) src; else owner = src.Parent as StatusControl;
        if (owner == null) e.Cancel = true;
        base.OnOpening(e);
      }

      private void IgnoreClick(object sender, EventArgs e) { owner.disableUnit(); }
      private void CloseClick (object sender, EventArgs e) { owner.unit.con.Close(); }
    }
  }

  /// <summary>
  /// Quick command line.
  /// </summary>
  [DesignerCategory("Code")]
  private class Terminal : Control, ILangAware
  {
    public Control    modeSep1 = new Control()      { Dock=DockStyle.Top, Height=3 };
    public Control    modeSep2 = new Control()      { Dock=DockStyle.Top, Height=1, BackColor=Color.Black };
    public Label      modeLbl  = new Label()        { Dock=DockStyle.Top, AutoSize=false, AutoEllipsis=true, TextAlign=ContentAlignment.MiddleLeft, Size=new Size(130,20), Font=BoldFont };
    public ComboBox   modeCombo= new ComboBox()     { Dock=DockStyle.Top, DropDownStyle=ComboBoxStyle.DropDownList };

    public Control    cmdSep1 = new Control()       { Dock=DockStyle.Top, Height=3 };
    public Control    cmdSep2 = new Control()       { Dock=DockStyle.Top, Height=1, BackColor=Color.Black };
    public Label      cmdLbl  = new Label()         { Dock=DockStyle.Top, AutoSize=false, AutoEllipsis=true, TextAlign=ContentAlignment.BottomLeft, Padding=new Padding(0,4,0,0), Size=new Size(130,20), Font=BoldFont };
    public TextBox    cmd     = new TextBox()       { Dock=DockStyle.Top };
    public DebugLog   box     = new DebugLog("TERM"){ Dock = DockStyle.Fill };

    public Terminal()
    {
      SuspendLayout();
      this.Size = new Size(130, 160);
      this.Dock = DockStyle.Bottom;
      OnLangChanged(this, EventArgs.Empty);
      cmd.KeyPress += cmdKeyPress;
      modeCombo.SelectedIndexChanged += modeChanged;
      UI.AddControls(this, box, cmd, cmdLbl, cmdSep2, cmdSep1, modeCombo, modeLbl, modeSep2, modeSep1);
      OneUnitChanged();
      UI.ResumeAndPerformLayout(this);
    }

    internal void OneUnitChanged()
    {
      this.SuspendLayout();
      ComboBox igui = modeCombo;
      Label iguilbl = modeLbl;
      modeLbl.Visible = modeSep1.Visible = modeSep2.Visible = !UISTT.OneUnit;
      iguilbl.Visible = igui.Visible = !UISTT.OneUnit;

      int cLblH = cmdLbl.GetPreferredSize(Size.Empty).Height;
      // In one-unit mode the mode row is hidden. With a 20 px label and a 20 px text box the
      // height is 84+20+20 = 124.
      Height = 84 + cLblH + cmd.GetPreferredSize(Size.Empty).Height + (UISTT.OneUnit ? 0 : cLblH + 4 + modeCombo.GetPreferredSize(Size.Empty).Height);
      this.ResumeLayout();
    }

    private void cmdKeyPress(object sender, KeyPressEventArgs e)
    {
      // Only Enter sends. It is marked handled so the text box does not beep.
      if (e.KeyChar != '\r') return;
      e.Handled = true;
      string s = STR.Unescape(cmd.Text);
      box.Clear();
      // Each unit not marked MultiSkip gets the text and a queued sendtxt. A unit flagged
      // MultiLast ends the loop after it has been queued.
      foreach (Unit it in UNITS)
        if (!it.MultiSkip)
        {
          it.txtcmd = s;
          it.Once += it.sendtxt;
          if (it.MultiLast) break;
        }
    }

    private void modeChanged(object sender, EventArgs e)
    {
      int ix = modeCombo.SelectedIndex;
      // The index is cast straight to Multi, so the combo items must keep the order in which
      // OnLangChanged adds them.
      if (ix >= 0) MULTI = (Multi) ix;
    }

    public void OnLangChanged(object sender, EventArgs e)
    {
      modeLbl.Text = Lang.cz ? "Zápis do více jednotek?" : "Write to multiple units?";
      cmdLbl.Text = Lang.cz ? "Textové příkazy" : "Text commands";
      // The items are rebuilt in the current language and the selection is restored from MULTI.
      modeCombo.BeginUpdate();
      modeCombo.Items.Clear();
      foreach (FireEnum.ValueInfo it in FireEnum.GetInfos(typeof(Multi))) modeCombo.Items.Add(it.display.DisplayName);
      modeCombo.SelectedIndex = (int) MULTI;
      modeCombo.EndUpdate();
    }

    bool ILangAware.LangRecursiveNotify { get { return false; } }
  }

  private class Units : Solvario.SyncDict<uint, Unit>, IEnumerable<Unit>
  {
    public int open;
    private Unit curr;
    private Unit last;

    /// <summary>
    /// The getter returns null for an unknown id instead of throwing.
    /// </summary>
    public new Unit this[uint did]
    {
      get { Unit it; return TryGetValue(did, out it) ? it : null; }
      set
      {
        // Storing, subscribing to Closed and choosing the current unit all happen under one write
        // lock.
        using (var g = sync.Write())
        {
          impl[did] = value;
          value.Closed += Closed;
          Con con = value.con;
          // A new unit becomes current when none is current, or when it shares the current unit's
          // link and the current unit is local. In BASIC, one-unit or single-unit-connection mode
          // the old current unit is closed first.
          if (curr == null || curr.mylink == value.mylink && curr.local)
          {
            if (curr != null) if (BASIC || UISTT.OneUnit || con.SingleUnit) curr.Close();
            setcurr(value);
          }
        }
      }
    }

    private void Closed(object sender, EventArgs e)
    {
      // This is checked again inside the lock because curr may change between the first test and
      // taking the lock.
      if (sender == curr)
      {
        using (var g = sync.Write())
        {
          if (sender == curr) setcurr(null);
        }
      }
    }

    /// <summary>
    /// The caller must hold the write lock. Clearing the current unit falls back to the first unit
    /// whose open is 0. last only ever takes non-null values.
    /// </summary>
    private void setcurr(Unit value)
    {
      if (curr == value) return;
      if (curr != null && !SHUTDOWN) curr.ctrl.current(false);
      if (value == null) foreach (Unit it in impl.Values) if (it.open == 0) { value = it; break; }
      curr = value;
      if (value != null)
      {
        last = value;
        if (!SHUTDOWN) value.ctrl.current(true);
      }
      if (SHUTDOWN) return;

      updateIDE();
    }

    private void updateIDE()
    {
      // Redraws are marshalled to the UI thread because setcurr can run on any thread.
      if (IDE.InvokeRequired) { IDE.BeginInvoke(new Action(updateIDE)); return; }

      IDE.updateConColor();
      if (CURSTA != null) CURSTA.RefreshView(StateViewRefresh.UnitChange);
    }

    public Unit Current
    {
      get { return curr; }
      set { if (curr != value) using (var g = sync.Write()) setcurr(value); }
    }

    public Unit Last { get { return last; } }

    /// <summary>
    /// The read lock is held until the enumeration ends or is disposed. With no current unit only
    /// last is returned, and otherwise the current unit comes first, then the others whose open is
    /// 0.
    /// </summary>
    public IEnumerator<Unit> GetEnumerator()
    {
      using (var g = sync.Read())
      {
        if (last == null) yield break;
        if (curr == null) { yield return last; yield break; }
        yield return curr;
        foreach (Unit it in Values) if (it != curr && it.open == 0) yield return it;
      }
    }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  [DesignerCategory("Code")]
  private abstract class IdeTreeBase : TreeBase
  {
    internal override bool candrag(object tag)                    { return tag is Con; }
    /// <summary>
    /// A dragged connection takes the index of the connection it is dropped on. Drops onto anything
    /// else are ignored.
    /// </summary>
    internal override void drag   (object it, object to)   { Con conit = it as Con, conto;           if (conit != null) { if ((conto = to as Con) == null) return; CONS.SetIndex(conit, CONS.IndexOf(conto)); } }
  }

  [DesignerCategory("Code")]
  private class ConTree : IdeTreeBase
  {
    internal static void SeparationChanged(bool sep)
    {
      if (TSTA == null) return;
      // The selection is cleared before CONN is moved so the tree does not act on a node that is
      // leaving it, and it is restored afterwards through the node's new TreeView.
      TreeNode hold = TSTA.SelectedNode; TSTA.SelectedNode = null;
      TSTA.Nodes.Remove(CONN);
      // When separated, a new ConTree is added to GDIV. Otherwise that tree is removed and TSTA
      // serves as TCON again, taking the CONN root back.
      if (sep) { TCON = new ConTree(); GDIV.Add2(TCON); } else { GDIV.Panel2.Controls.Remove(TCON); (TCON = TSTA).Nodes.Add(CONN); }
      if (hold != null) hold.TreeView.SelectedNode = hold;
      FillOther();
      VIEWBAR.update();
    }

    internal ConTree()
    {
      vb = VB.GAL;
      AllowDrop = true;
      ImageList = TSTA.ImageList;
      Nodes.Add(CONN);
    }

    internal static Flags32 ConSelect(Con con)
    {
      CONC.SelectedIndex = CONS.IndexOf(con);
      curdiv = 1;
      // The packet view is created on first selection and reused afterwards. It replaces DDIV in
      // DIV.Panel2.
      if (con.view == null) con.view = new PacketView(con.Name);
      con.view.Parent = DIV.Panel2;
      con.view.Visible = true;
      DDIV.Visible = false;
      return new Flags32(3u);
    }

    internal override Flags32 doselect(object tag)
    {
      Con it = tag as Con;
      if (it != null) return ConSelect(it);
      return new Flags32(SHOW_DLOG);
    }

    /// <summary>
    /// Hides the connection's packet view and shows DDIV again.
    /// </summary>
    internal override void deselect(object tag) { Con it = tag as Con; if (it != null && it.view != null) it.view.Visible = false; DDIV.Visible = true; }
  }

  public class VerCheck : Notifying
  {
    private string _url = "http://updates.example/idever.txt";
    private byte _days = 7;
    private DateTime _last;
    private string _value;

    [Display("URL")]
    public string Url
    {
      get { return _url; }
      set { Set("Url", ref _url, value); }
    }
    [Display("Check [days]", "Zjišťovat [dnů]")]
    public byte Days
    {
      get { return _days; }
      set { Set("Days", ref _days, value); }
    }
    [Display("Last Checked", "Naposled zjištěno")]
    public DateTime Last
    {
      get { return _last; }
      set { Set("Last", ref _last, value); }
    }
    [Display("Available Version", "Dostupná verze")]
    public string Value
    {
      get { return _value; }
      set { Set("Value", ref _value, value); }
    }
    public override string ToString()
    {
      return $"{Value ?? ""} [{Url ?? ""}] {Last} ({Days})";
    }

    public void Check()
    {
      // A Days value of 0 or an empty URL turns checking off.
      if (STR.IsNullOrEmpty(Url) || Days == 0) return;
      // Any Last before 2017, including the default, counts as never checked. GotVer calls Check
      // again once the download finishes.
      if (Last.Year < 2017 || (DateTime.UtcNow - Last).TotalDays > Days)
      {
        WebClient wc = new WebClient();
        wc.DownloadStringCompleted += GotVer;
        wc.DownloadStringAsync(new Uri(Url));
      }
      string nv = Value;
      if (STR.IsNullOrEmpty(nv)) return;
      // Each version is read as a number before the first '.', the digits right after it, and the
      // next run of digits after any non-digits. "3.12 b5" against "3.12 b7" gives 3, 12, 5
      // against 3, 12, 7, so the new version is reported.
      int p1a = VERNUM.IndexOf('.'); if (p1a < 0) return;
      int p2a = nv.IndexOf('.');     if (p2a < 0) return;
      // int.Parse throws on a non-numeric part. Only the call from GotVer catches this.
      int fa = int.Parse(VERNUM.Substring(0, p1a++));
      int fb = int.Parse(nv.Substring(0, p2a++));
      int p1b = p1a; while (p1b < VERNUM.Length && char.IsDigit(VERNUM[p1b])) p1b++;
      int p2b = p2a; while (p2b < nv.Length && char.IsDigit(nv[p2b])) p2b++;
      int ca = int.Parse(VERNUM.Substring(p1a, p1b - p1a));
      int cb = int.Parse(nv.Substring(p2a, p2b - p2a));
      int p1c = p1b; while (p1c < VERNUM.Length && !char.IsDigit(VERNUM, p1c)) p1c++;
      int p2c = p2b; while (p2c < nv.Length && !char.IsDigit(nv, p2c)) p2c++;
      int c1 = 0, c2 = 0;
      if (p1c < VERNUM.Length && char.IsDigit(VERNUM, p1c))
      {
        int e1 = p1c; while (e1 < VERNUM.Length && char.IsDigit(VERNUM, e1)) e1++;
        c1 = int.Parse(VERNUM.Substring(p1c, e1 - p1c));
      }
      if (p2c < nv.Length && char.IsDigit(nv, p2c))
      {
        int e2 = p2c; while (e2 < nv.Length && char.IsDigit(nv, e2)) e2++;
        c2 = int.Parse(nv.Substring(p2c, e2 - p2c));
      }
      // Major, then minor, then the third number are compared. A missing third number counts as 0.
      if (fb > fa || (fb == fa && (cb > ca || (cb == ca && c2 > c1))))
      {
        EVTBAR.Push(0, (Lang.Cz ? "Vydána nová verze: " : "New version available: ") + nv);
      }
    }

    public void GotVer(object sender, DownloadStringCompletedEventArgs e)
    {
      if (e.Cancelled || e.Error != null) return;
      string val = e.Result;
      if (STR.IsNullOrEmpty(val)) return;
      // Only the first line of the download is kept.
      for (int p = 0; p < val.Length; p++) if (val[p] == '\r' || val[p] == '\n') { val = val.Substring(0, p); break; }
      Value = val;
      Last = DateTime.UtcNow;
      try { Check(); } catch { }
    }
  }

  public enum StateViewRefresh { Generic, Periodic, ViewChange, UnitChange, LinksOpened, LinksClosed }
  public enum Multi { [Display("Active unit only", "Pouze aktivní jednotka", "one", "no|single")] Single, [Display("Firmware to all", "Firmware hromadně", "fw", "yes")] Firmware, [Display("All to USB", "Do všech na USB")] USB, [Display("All to all", "Vše do všech")] All }
  public enum VP : byte { [Display("All", "Vše", "1")] All = 1, [Display("Configs", "Konfigurace", "2")] Config, [Display("Other", "Ostatní", "3")] Other }
  /// <summary>
  /// ALL is 63, the union of all six flags.
  /// </summary>
  [Flags] public enum VB : byte { STA = 1, GAL = 2, NEW = 4, OLD = 8, ACT = 16, HIST = 32, ALL = 63 };

  public interface IStateView
  {
    void RefreshView(StateViewRefresh reason);
  }
}
#pragma warning restore 436
