/*
 * Provides four UI pieces nested in the main form: a text toolbar, a scrolling host for tool
 * panels, a GSM state view, and a per-unit status strip. The text toolbar adds or deletes user
 * texts in the C7 text list and pushes parameter strings into FGRID through collapsible button
 * groups. The tools host stacks its three panels at the top and shows one shared vertical
 * scrollbar when a panel's preferred height exceeds the client height. The GSM view reads the last
 * unit in UNITS on every property get and returns "?" when the needed data block is missing.
 * Status controls are attached to a side panel on show, kept in order by link text, and share a
 * static count that decides whether the header and terminal stay visible.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Solvario;
using static Solvario.UI;
using static Solvario.STR;
using static Solvario.Grid;
using static Solvario.Strip;




/*----------------------------------------------------------------------------*/


/*============================================================================*/
public partial class QuateRix: FireForm, ILangAware, IMessageFilter
{
  /*==========================================================================*/
  private class TextTools: Table
  {
    /// <summary>
    /// Both fixed buttons come first in the strip, ahead of a break and the generated parameter
    /// groups.
    /// </summary>
    private Table.Button btNewText = new BoldButton("New User Text", "Nový uživatelský text");
    private Table.Button btDelete  = new BoldButton("Delete User Text", "Smaž uživatelský text");

    internal TextTools()
    {
      Visible    = false;
      GripStyle  = ToolStripGripStyle.Hidden;
      LayoutStyle = ToolStripLayoutStyle.Table;

      btNewText.Click  += NewTextClick;
      btDelete.Click   += DeleteClick;

      EventHandler check  = ButtonGroupCheckedChanged;
      EventHandler click  = ButtonClick;

      // Layout is suspended so the many Items.Add calls below cause one layout pass at
      // ResumeLayout.
      SuspendLayout();

      Items.Add(btNewText);
      Items.Add(btDelete);
      Items.Add(new Strip.Break());

      // Each group adds a checkable header button, then its parameter buttons, then a closing
      // break. The parameter buttons and the break start hidden and appear only when the header is
      // checked.
      foreach (MainMenu.XpGroup g in MainMenu.XpGroups)
      {
        var items = g.Items;

        // One slot more than the group has items; the last slot holds the closing break so it is
        // shown and hidden together with the buttons.
        var strip = new ToolStripItem[items.Length+1];

        var b = new BoldButton(g.En, g.Cz) {CheckOnClick=true};
        Items.Add(b);
        for (int i=0;i<items.Length; i++)
        {
          MainMenu.XpParam p = items[i];
          // Tag carries the parameter string that ButtonClick passes to FGRID.
          var c = new Strip.Table.Button(p.En, p.Cz) { Tag    = p.Param,
                                                       Visible= false};
          Items.Add(strip[i] = c);
          c.Click += click;
        }
        Items.Add(strip[items.Length] = new Strip.Break() {Visible=false});

        // The header's Tag keeps the array of items it controls; ButtonGroupCheckedChanged reads
        // it back.
        b.Tag = strip;
        b.CheckedChanged += check;
      }
      ResumeLayout();
    }

    private void DeleteClick(object sender, EventArgs e)
    {
      // A selected child row is replaced by its parent, so deletion always works on a top-level
      // row.
      Grid.Row  row = FGRID.Selected;
      if (row == null)
        return;
      if (row.Parent != null)
        row = row.Parent;
      // Row 0 is never deleted, and rows whose value is not a UserText are ignored.
      if (row.Index == 0)
        return;
      var t = row.Value as Level.C7.UserText;
      if (t == null)
        return;
      // Only a referenced text asks for confirmation, listing the name of each reference; an
      // unreferenced one is disposed at once.
      if (t.IsReferenced)
      {
        StringBuilder  s = new StringBuilder();
        // The number passed is the zero-based Index plus one, so the first text is shown as 1.
        s.add(Lang.cz? "Na ${0} existují následující odkazy:": "There are references to ${0}", t.Index + 1).ln();
        foreach (Level.C7.RefList.Ref p in t.GetRefs())
          s.add(p.Name).ln();
        s.ln();
        s.add(Lang.cz ? "Skutečně chcete tento objekt smazat?" : "Do you really want to delete it?");
        if (MessageBox.Show(IDE, s.ToString(), Lang.cz ? "QuateRix: Potvrzení smazání" : "QuateRix: Delete Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
          return;
      }

      // Disposing the text is the whole delete step here; no list removal happens in this method.
      t.Dispose();
    }

    private void NewTextClick(object sender, EventArgs e)
    {
      // The pending grid editor is accepted before the list grows and the selection moves.
      IDE.AcceptEditor();
      Level.C7.TextList list = C7BAR.it.Texts;
      list.Add(new Level.C7.UserText());
      // The new text sits at the end of the list, so its index is Count-1 after the Add. For
      // example, 4 texts give index 3.
      FGRID.Selected = FGRID[2, list.Count-1];
    }

    private void ButtonGroupCheckedChanged(object sender, EventArgs e)
    {
      // Checking the header makes every item in its Tag array visible, and unchecking hides them
      // all.
      var b = (BoldButton)sender;
      var c = b.Checked;
      SuspendLayout();
      foreach (var i in (ToolStripItem[])b.Tag)
        i.Visible = c;
      ResumeLayout();
    }

    private void ButtonClick(object sender, EventArgs e)
    {
      // The sender's Tag is the parameter string set in the constructor.
      FGRID.InjectParamString((string)((Strip.Table.Button)sender).Tag);
    }
  }


  /*==========================================================================*/
  private class ToolsContainer : Control
  {
    /// <summary>
    /// The scrollbar is created on the first overflow and then kept. It is only hidden, not
    /// removed, when the content fits again.
    /// </summary>
    private VScrollBar vs;

    internal ToolsContainer()
    {
      Dock = DockStyle.Fill;
      UI.AddControls(this, QuateRix.TOOLS, QuateRix.Tools.STATE, QuateRix.Tools.TEXT);
    }

    /// <summary>
    /// Each visible panel is laid out against the full client size, starting at the top. They share
    /// one scrollbar, so the last visible panel laid out sets its final range and position.
    /// </summary>
    protected override void OnLayout(LayoutEventArgs levent)
    {
      Size size = ClientSize;
      Lay(QuateRix.TOOLS, size);
      Lay(QuateRix.Tools.STATE, size);
      Lay(QuateRix.Tools.TEXT,  size);
    }

    private void Lay(Control c, Size sz)
    {
      if (!c.Visible)
        return;
      Size pref = c.GetPreferredSize(sz);
      // The panel fits, so it fills the whole client area and the scrollbar is hidden.
      if (pref.Height <= sz.Height)
      {
        c.SetBounds(0, 0, sz.Width, sz.Height);
        if (vs != null)
          vs.Visible = false;
        return;
      }
      if (vs == null)
      {
        Controls.Add(vs = new VScrollBar());
        vs.Scroll += Scroll;
      }
      int w = SystemInformation.VerticalScrollBarWidth;
      vs.SetBounds(sz.Width - w, 0, w, sz.Height);
      vs.Minimum = 0;
      // The range runs from 0 to the preferred height, and one page equals the visible height.
      // SmallChange is a twentieth of the height, for example 400 gives 20.
      vs.Maximum = pref.Height;
      vs.LargeChange = sz.Height;
      vs.SmallChange = sz.Height / 20;
      vs.Visible = true;
      w = sz.Width - vs.Width;
      // Scrolling works by moving the panel up by the bar's value. The panel keeps its full
      // preferred height and loses the bar's width.
      c.SetBounds(0, -vs.Value, w, pref.Height);
    }

    private void Scroll(object sender, ScrollEventArgs e)
    {
      // Any scroll just runs layout again, which reads vs.Value and moves the panel.
      PerformLayout();
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
      if (vs == null || !vs.Visible)
        return;
      // One wheel notch (Delta 120) moves one SmallChange, and a positive delta scrolls up. The
      // value is clamped between 0 and Maximum minus LargeChange: with preferred height 1000 and
      // client height 400 it stops at 600.
      vs.Value = Math.Min(Math.Max(vs.Value - (e.Delta * vs.SmallChange / 120), 0), vs.Maximum - vs.LargeChange);
      PerformLayout();
    }
  }


  /*==========================================================================*/
  [Display("GSM State", "Stav GSM")]
  private class GsmData: IStateView
  {
    /*------------------------------------------------------------------------*/
    private Unit      unit {get {return QuateRix.UNITS.Last;}}
    /// <summary>
    /// Each v-flag is true only when a last unit exists and it holds the matching data block. Most
    /// properties check the flag for the blocks they read.
    /// </summary>
    private bool      valid{get {return QuateRix.UNITS.Last != null;}}
    private Level.GetGsm gsm{get {return unit?.gsm;}}
    private bool      vgsm{get {return valid && unit.gsm != null;}}
    private Level.Status sta{get {return unit?.sta;}}
    private bool      vsta{get {return valid && unit.sta != null;}}
    private Level.Versions ver{get {return unit?.ver;}}
    private bool      vver{get {return valid && unit.ver != null;}}

    /*------------------------------------------------------------------------*/
    [Display("State", "Stav")]
    public string Power {get
    {
      if (!vsta || !vgsm)
        return "?";
      // staGsm 0 means power off and 2 means starting, with the SIM state added when sta.sim is
      // nonzero. Any other value counts as running, and bit value 4 of slp switches the text to
      // sleeping.
      switch (gsm.staGsm)
      {
      case 2:
        return sta.sim != 0? (Lang.cz? "Startuje, SIM: ": "Starting, SIM: ")+SimStaStr(sta.sim): Lang.cz? "Startuje": "Starting";
      case 0:
        return Lang.cz? "Vypnuto": "Power Off";
      default:
        return (sta.slp & 4) == 0? Lang.cz? "Normální spotřeba": "Running": Lang.cz? "Snížená spotřeba": "Sleeping";
      }
    }}

    /*------------------------------------------------------------------------*/
    [Display("Operator Name", "Jméno operátora")]
    public string OperName {get
    {
      return !vgsm? "?": gsm.operName;
    }}

    [Display("Operator ID", "ID operátora")]
    public string OperId {get
    {
      return !vgsm? "?": gsm.operId.ToString();
    }}

    [Display("Registration Status", "Stav registrace")]
    public string RegSta {get
    {
      // When sta.S[2] is set, the disabled text replaces the registration code.
      string s = !vsta? "?": sta.S[2]? (Lang.cz? "GSM Zakázáno": "GSM Disabled"): RegStaStr(sta.reg);
      if (vsta)
      {
        Level.Status.GsmExtras ex = sta.gsmex;
        // When extras exist, technology and band are added: tech 0, 1, 2 give GSM, NB, M1. For GSM
        // the band codes 0, 1, 2 and any other give 850, 900, 1800 and 1900; other techs show the
        // raw band, so tech 1 with band 20 gives "Home (NB@20)".
        if (ex != null)
          s = STR.Invariant("{0} ({1}@{2})", s, ex.tech == 0? "GSM": ex.tech == 1? "NB": ex.tech == 2? "M1": "???", ex.tech == 0? ex.band < 2? ex.band == 0? 850: 900: ex.band == 2? 1800: 1900: ex.band);
      }
      return s;
    }}

    public static string RegStaStr(byte reg)
    {
      switch (reg)
      {
      case 1: return Lang.cz? "Domácí": "Home";
      case 0: return Lang.cz? "Není": "None";
      case 2: return Lang.cz? "Hledá": "Searching";
      case 3: return Lang.cz? "Odmítnuto": "Denied";
      case 4: return "Error";
      case 5: return Lang.cz? "Roaming": "Roaming";
      // An unmapped code is shown as its decimal value; GprsStaStr and SimStaStr follow the same
      // rule.
      default:return STR.Invariant("{0:D}", reg);
      }
    }

    [Display("GPRS")]
    public string Gprs {get
    {
      return !vsta? "?": GprsStaStr(sta.gprs);
    }}

    public static string GprsStaStr(byte gprs)
    {
      switch (gprs)
      {
      case 1: return Lang.cz? "Připojuje": "Attaching";
      case 0: return "OFF";
      case 2: return "Online";
      default:return STR.Invariant("{0:D}", gprs);
      }
    }

    [Display("GPRS Limit")]
    public string GprsLimit {get
    {
      if (!vgsm || !vsta)
        return "?";
      uint  sum = sta.bytes;
      // The limit comes first from the status, then from the GSM block, and otherwise defaults to
      // 5 MiB. It is therefore never zero for the division below.
      uint limit = sta.glimit != 0? sta.glimit: (gsm != null && gsm.glimit != 0)? gsm.glimit: 5 * 1024*1024;
      // Integer percent. Example: 1048576 bytes of a 5242880 limit gives 20. Note that sum*100 is
      // computed as ulong, so it does not wrap for any uint sum.
      return Lang.lfmt("{0:D}% ({1:D})", (ulong)sum * 100 / limit, sum, limit);
    }}
    /*------------------------------------------------------------------------*/
    [Display("Signal Strength", "Síla signálu")]
    public string Signal {get
    {
      // Unlike the other properties, this one needs only one of the two blocks. The level is
      // sta.sig, else gsm.signal, else 0. The dBm value is the extras' rssi when present,
      // otherwise (level - 57) * 2, so 20 gives -74.
      if (!vsta && !vgsm)
        return "?";
      const string fmt = "{0} ({1} dBm)";
      return string.Format(fmt, sta?.sig ?? gsm?.signal ?? 0, sta?.gsmex?.rssi ?? (((sta?.sig ?? gsm?.signal ?? 0) - 57) * 2));
    }}

    [Display("Location / BTS", "Oblast / BTS")]
    public string LacBts {get
    {
      Level.Status.GsmExtras ex = sta?.gsmex;
      // LAC always comes from the GSM block. BTS is taken from the extras when it is present and
      // nonzero, else from the GSM block. Each is printed as four hex digits and then in decimal,
      // so 0x1A2B appears as 1A2B and 6699.
      return !vgsm? "?": Lang.lfmt("{0:X4} / {1:X4} ({0:0} / {1:0})", gsm.lac, ex != null && ex.bts != 0? ex.bts: gsm.bts);
    }}

    /*------------------------------------------------------------------------*/
    [Display(" "), Grid(Empty=true)]
    public string _MODULE {get {return "";}}

    [Display("Module", "Modul")]
    public string Module {get
    {
      return !vgsm? "?": gsm.gmm;
    }}

    [Display("Manufacturer", "Výrobce")]
    public string ModuleMan {get
    {
      return !vgsm? "?": gsm.gmi;
    }}

    [Display("Revision", "Revize")]
    public string ModuleRev {get
    {
      return !vgsm? "?": gsm.gmr;
    }}
    /*------------------------------------------------------------------------*/
    public string IMEI {get {return !vgsm? "?": gsm.imei;}}
    public string IMSI {get {return !vgsm? "?": gsm.imsi;}}
    [Display("ICCID")]
    public string SimId{get {return !vgsm? "?": gsm.scid;}}
    [Display("SIM State", "Stav SIM")]
    public string SimState {get
    {
      // The no-PIN wording is used only when the version block passes AtLeast(5, 3), GSM data is
      // present, and bit value 2 of gsm.ind is set.
      return !vsta? "?": SimStaStr(sta.sim, vver && ver.AtLeast(5, 3) && vgsm && (gsm.ind & 2) != 0);
    }}

    public static string SimStaStr(byte sim, bool nopin)
    {
      // Only the OK state (2) is reworded; every other code goes to the plain mapping.
      if (!(nopin && sim == 2))
        return SimStaStr(sim);
      return Lang.cz ? "OK (Nevyžaduje PIN)" : "OK (No PIN Required)";
    }

    public static string SimStaStr(byte sim)
    {
      switch (sim)
      {
      case 2 : return Lang.cz? "OK"                : "OK";
      case 3 : return Lang.cz? "Vyžaduje PIN"      : "Requires PIN";
      case 4 : return Lang.cz? "Vyžaduje PIN2"     : "Requires PIN2";
      case 5 : return Lang.cz? "Vyžaduje PUK"      : "Requires PUK";
      case 1 : return Lang.cz? "Není"              : "None";
      case 0 : return Lang.cz? "Neznámé"           : "Unknown";
      case 6 : return "Error";
      case 8 : return Lang.cz? "Chybný PIN": "Wrong PIN";
      case 7 : return Lang.cz? "Poslední pokus pro PIN": "Last Attempt for PIN";
      case 9 : return Lang.cz? "Vyžaduje heslo": "Requires password";
      default            : return STR.Invariant("{0:D}", sim);
      }
    }
    /*------------------------------------------------------------------------*/
    [Display(" "), Grid(Empty=true)]
    public string _GPRS {get {return "";}}

    [Display("IP Address", "IP adresa")]
    public string IpAddress {get
    {
      // The first octet is held in the top byte of ip, so 0xC0A80001 prints as 192.168.0.1.
      return !vgsm? "?": Lang.lfmt("{0:D}.{1:D}.{2:D}.{3:D}", (byte)(gsm.ip >> 24), (byte)(gsm.ip >> 16), (byte)(gsm.ip >> 8), (byte)gsm.ip);
    }}

    [Display("UDP Data (tx+rx=sum)", "UDP dat (tx+rx=sum)")]
    public string UdpData {get
    {
      return !vgsm? "?": Lang.lfmt("{0:N0} + {1:N0} = {2:N0}", gsm.udpTx, gsm.udpRx, gsm.udpTx + gsm.udpRx);
    }}

    [Display("UDP Packets (tx+rx=sum)", "UDP paketů (tx+rx=sum)")]
    public string UdpPackets {get
    {
      return !vgsm? "?": Lang.lfmt("{0:N0} + {1:N0} = {2:N0}", gsm.pktTx, gsm.pktRx, gsm.pktTx + gsm.pktRx);
    }}

    [Display("PPP Pakets (tx+rx=sum)", "PPP paketů (tx+rx=sum)")]
    public string PppPackets {get
    {
      return !vgsm? "?": Lang.lfmt("{0:N0} + {1:N0} = {2:N0}", gsm.pppTx, gsm.pppRx, gsm.pppTx + gsm.pppRx);
    }}

    [Display("Contexts (good+bad=sum)", "Kontextů (ok+err=sum)")]
    public string Contexts {get
    {
      return !vgsm? "?": Lang.lfmt("{0:N0} + {1:N0} = {2:N0}", gsm.ctxGood, gsm.ctxBad, gsm.ctxGood + gsm.ctxBad);
    }}
    /*------------------------------------------------------------------------*/
    [Display(" "), Grid(Empty=true)]
    public string _DRIVER {get {return "";}}

    [Display("Driver State", "Stav ovladače")]
    public string DriverState {get
    {
      // The sub stage is padded to two digits, so main 3 and sub 5 give "3.05". The GSM, SIM and
      // registration state codes follow it.
      return !vgsm? "?": Lang.lfmt("{0:D}.{1:D2} {2:D}/{3:D}/{4:D}", gsm.mstg, gsm.sstg, gsm.staGsm, gsm.staSim, gsm.staReg);
    }}
    [Display("SubSys State", "Stav podsystémů")]
    public string SubSysState {get
    {
      return !vgsm? "?": Lang.lfmt("{0:D}:{1:D},{2:D},{3:D}:{4:D},{5:D},{6:D};{7:X2}", gsm.at0id, gsm.at0stg, gsm.at1stg, gsm.at2stg, gsm.at0res, gsm.at1res, gsm.at2res, gsm.muxsig);
    }}
    [Display("Watchdogs", "Hlídací časovače")]
    public string Watchdogs {get
    {
      // Both counters are scaled by 0.01 and shown with two decimals, so 1234 gives 12.34.
      return !vgsm? "?": Lang.lfmt("ok:{0:F2} eng:{1:F2}", gsm.okwdt * 0.01, gsm.engwdt * 0.01);
    }}

    /*------------------------------------------------------------------------*/
    public void RefreshView(StateViewRefresh reason)
    {
      // The reason is not used; every row enumerated from the PROPS root re-reads its value.
      foreach (Grid.Row row in QuateRix.PROPS.Root)
        row.RefreshValue();
    }

    /*------------------------------------------------------------------------*/
  }


  /*==========================================================================*/
  [DesignerCategory("Code")]
  [DebuggerDisplay("{bar.ExtraText}: {lbl.Text}")]
  internal partial class StatusControl : Control
  {
    internal  Unit  unit;
    internal  int   step;
    private DateTime err2from; //konec ignorování chyby
    internal  bool  err;      //chyba diagnostiky
    internal  bool  arm;      //relé po diagnostice
    internal  bool  good;     //všechno ok
    internal  bool  evergood; //všechno ok alespoň jednou po spuštění
    internal  bool  marquee;  //animace času
    internal  bool  err2;     //ignorování chyby
    internal  bool  no;       //neplatný přístroj
    internal  bool  shutdown; //přístroj se vypíná
    internal  bool  defect;   //detekována závada při startu

    internal  static   int    nshown;    //počítadlo otevřených záložek
    /// <summary>
    /// These hold the last strings applied by updateLabels, so the label text is rewritten only
    /// when the firmware string changes.
    /// </summary>
    private   string prevFwVer;
    private   string prevCfgVer;

    public Solvario.LangLabel lbl = new LangLabel("", "")
    { Dock = DockStyle.Top
    , Size = new Size(130, 20)
    , AutoEllipsis = true
    };
    public ProgressLabel bar = new ProgressLabel()
    { Dock = DockStyle.Fill
    , Style = StatusControl.Custom
    };

    /*------------------------------------------------------------------------*/
    static internal  Solvario.LangLabel  HDR;

    /*------------------------------------------------------------------------*/
    internal StatusControl(Unit unit)
    {
      this.unit = unit;
      Dock = DockStyle.Bottom;
      Font = MainFont;
      // Until a firmware version is known the label shows only the serial number; updateLabels
      // adds the firmware later.
      lbl.CzText = STR.Invariant("v.č.: {0:D}", unit.DeviceId);
      lbl.EnText = STR.Invariant("s.n.: {0:D}", unit.DeviceId);
      Size = new Size(130, 36);

      UI.AddControls(this, bar, lbl);
      lbl.MouseDown += lblMouseDown;
      lbl.MouseMove += lblMouseMove;
      bar.MouseDown += lblMouseDown;
      bar.MouseMove += lblMouseMove;
      // One shared context menu serves the label, the bar and the control itself.
      lbl.ContextMenuStrip = menu;
      bar.ContextMenuStrip = menu;
      ContextMenuStrip     = menu;

      // The lower-cased link text is the sort key that AutoReorder compares ordinally.
      bar.ExtraText = unit.mylink.ToString().ToLowerInvariant();
    }

    internal void disableUnit()
    {
      // The control shrinks to label height, sets no, and moves to the last child index. Because
      // no blocks selection here and in current, a disabled entry stays inactive.
      unit.Disable();
      bar.Visible = false;
      lbl.BackColor = Color.DarkGray;
      lbl.ForeColor = Color.LightGray;
      lbl.Font = QuateRix.BoldFont;
      Height = 20;
      no = true;
      Parent.Controls.SetChildIndex(this, Parent.Controls.Count - 1);
    }

    private void lblMouseDown(object sender, MouseEventArgs e)
    {
      // A middle click disables the unit; any other button makes it current, unless it is already
      // disabled.
      if (e.Button == MouseButtons.Middle)
      {
        disableUnit();
      }
      else
      {
        if (!no)
          QuateRix.UNITS.Current = unit;
      }
    }

    private void lblMouseMove(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Left)
        return;
      // The point is converted from the sender's coordinates to screen and then to parent client
      // coordinates, because the event comes from the child label or bar.
      var other = Parent.GetChildAtPoint(Parent.PointToClient(((Control)sender).PointToScreen(e.Location))) as StatusControl;
      // Reordering happens only onto another status control of the same enabled or disabled kind,
      // which keeps the two kinds apart.
      if (other == null || other == this || other.no != no)
        return;
      Parent.Controls.SetChildIndex(this, Parent.Controls.IndexOf(other));
    }

    internal void updateLabels()
    {
      var nfv = unit.ver?.FirmVerStr();
      var ncv = unit.text1;
      if (nfv != prevFwVer)
      {
        prevFwVer = nfv;
        // A null firmware string means no version block yet, so the label falls back to the serial
        // number alone.
        if (nfv == null)
        {
          lbl.CzText = STR.Invariant("v.č.: {0:D}", unit.DeviceId);
          lbl.EnText = STR.Invariant("s.n.: {0:D}", unit.DeviceId);

        }
        else
        {
          lbl.CzText = STR.Invariant("v.č.: {0:D}, FW: {1}", unit.DeviceId, nfv);
          lbl.EnText = STR.Invariant("s.n.: {0:D}, FW: {1}", unit.DeviceId, nfv);
        }
      }
      if (ncv != prevCfgVer)
      {
        prevCfgVer = ncv;
      }
    }

    /*------------------------------------------------------------------------*/
    internal void show()
    {
      // Only units whose open state is No get a status control shown.
      if (unit.open != Unit.OPN.No)
        return;

      // A call from another thread is re-posted to the UI thread, so the code below runs only
      // there.
      if (QuateRix.IDE.InvokeRequired)
      {
        QuateRix.IDE.BeginInvoke(new Action(show));
        return;
      }


      // A control that is already placed returns here, so nshown is not counted twice.
      if (Parent != null)
        return;
      nshown++;
      updateLabels();

      // The header is static and created once, then shared by all status controls.
      if (HDR == null)
        HDR = new LangLabel("Connection State", "Stav spojení"){Dock = DockStyle.Bottom, Size = new Size(130, 20), Font = QuateRix.STYLE.BoldFont, Visible = false};

      // When RDIV's second panel is collapsed, controls go into MDIV's first panel. Otherwise they
      // go into XDIV's second panel with the terminal, which is created when first needed, and
      // each control is inserted before it.
      if (QuateRix.RDIV.Panel2Collapsed)
      {
        QuateRix.MDIV.Panel1.SuspendLayout();
        HDR.Visible = nshown > 0;
        if (HDR.Parent == null)
          QuateRix.MDIV.Panel1.AddControl(HDR);
        QuateRix.MDIV.Panel1.AddControl(this);
        AutoReorder();
        QuateRix.MDIV.Panel1.ResumeLayout();
      }
      else
      {
        if (QuateRix.TERM == null) QuateRix.TERM = new QuateRix.Terminal();

        QuateRix.XDIV.Panel2.SuspendLayout();
        HDR.Visible = nshown > 0;
        QuateRix.TERM.Visible = nshown > 0;
        if (HDR.Parent == null)
          QuateRix.XDIV.Panel2.AddControl(HDR);
        if (QuateRix.TERM.Parent == null)
          QuateRix.XDIV.Panel2.AddControl(QuateRix.TERM);
        QuateRix.XDIV.Panel2.AddControlBefore(this, QuateRix.TERM);
        AutoReorder();
        QuateRix.XDIV.Panel2.ResumeLayout();
      }
    }

    private void AutoReorder()
    {
      int n = -1;
      // The index counts every child, including the header and terminal, so it matches positions
      // in Controls. The control moves to the first status control whose key sorts after its own,
      // or stays where it was added if none does. For example, "com5" goes in front of "com7".
      foreach (var s in Parent.Controls)
      {
        ++n;
        var q = s as StatusControl;
        if (q != null && string.CompareOrdinal(bar.ExtraText, q.bar.ExtraText)<0)
        {
          Parent.Controls.SetChildIndex(this, n);
          break;
        }
      }
    }

    /*------------------------------------------------------------------------*/
    internal void hide()
    {
      // Hiding is skipped during shutdown.
      if (QuateRix.SHUTDOWN) return;
      if (QuateRix.IDE.InvokeRequired)
      {
        QuateRix.IDE.BeginInvoke(new Action(hide));
        return;
      }
      if (Parent == null)
        return;
      // Detaching decrements the shared count. When the last control goes, the header and terminal
      // are hidden.
      Parent = null;
      if (--nshown == 0)
      {
        if (HDR != null)
          HDR.Visible = false;
        if (QuateRix.TERM != null)
          QuateRix.TERM.Visible = false;
      }
    }

    /*------------------------------------------------------------------------*/
    internal void current(bool a)
    {
      if (no || QuateRix.SHUTDOWN)
        return;
      if (QuateRix.IDE.InvokeRequired)
      {
        QuateRix.IDE.BeginInvoke(new Action<bool>(current), a);
        return;
      }
      // The current unit is marked with a bold font and a blue background.
      lbl.Font = a ? QuateRix.BoldFont : QuateRix.MainFont;
      lbl.BackColor = a? Color.LightSkyBlue: Color.Transparent;
      // When made current with open state No, the unit tells the log bar and shows itself. In
      // every other case, including a current unit in another open state, it hides only in basic
      // mode, one-unit UI or on a single-unit connection.
      if (a && unit.open == Unit.OPN.No)
      {
        QuateRix.LOGBAR.setcurr(unit.DeviceId);
        show();
      }
      else if (QuateRix.BASIC || QuateRix.UISTT.OneUnit || unit.con.SingleUnit)
      {
        hide();
      }
    }

    /*------------------------------------------------------------------------*/
  }


  /*==========================================================================*/
}
