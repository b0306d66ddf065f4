using Solvario;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Level
{
  partial class D7
  {
    /// <summary>
    /// Represents views of application row objects.
    /// </summary>
    public interface IView : IEnumerable<IView>
    {
      /// <summary>
      /// Used to check if mouse drag should be handled by this view.
      /// </summary>
      void CheckMouseDrag(bool move);

      /// <summary>
      /// Gets master (or current) configuration design mode flag.
      /// </summary>
      bool Design { get; }

      /// <summary>
      /// Gets master (or current) configuration mobile mode flag.
      /// </summary>
      bool Mobile { get; }

      /// <summary>
      /// Gets current dimension styles including fonts, paddings and the like.
      /// </summary>
      D7.Styles Styles { get; }

      /// <summary>
      /// Called when master or current styles have changed.
      /// </summary>
      /// <param name="what">Changed properties. Comma and space separated list.</param>
      void OnStylesChanged(string what);

      /// <summary>
      /// Gets definition of this object.
      /// </summary>
      D7.Obj Definition { get; }

      /// <summary>
      /// Gets or sets value indicating, whether this item is disabled.
      /// </summary>
      bool Disable { get; set; }

      /// <summary>
      /// Gets number of grid columns this item spans.
      /// </summary>
      int ColumnSpan { get; }
    }

    /// <summary>
    /// Represents the whole page at running with support of moving over back button.
    /// The background is black, so this form should be filled to the bottom.
    /// </summary>
    public partial class ExecForm : FireForm, IView
    {
      /// <summary>This form size in pixels on desktop application.</summary>
      public static Size DefSize = new Size(800, 480);

      /// <summary>
      /// Only a left-button press arms dragging; the sentinel int.MinValue point means no drag is
      /// in progress.
      /// </summary>
      protected void ViewMouseDown(object sender, MouseEventArgs e) { pt = MouseButtons == MouseButtons.Left ? MousePosition : new Point(int.MinValue, int.MinValue); }
      protected void ViewMouseUp(object sender, MouseEventArgs e) { pt = new Point(int.MinValue, int.MinValue); }
      protected void ViewMouseMove(object sender, MouseEventArgs e)
      {
        // No drag armed, either because the press was not left-button or the button was released.
        if (pt.X == int.MinValue) return;

        // The offset is taken in screen coordinates, so moving the form does not change the
        // reference; the new mouse position becomes the reference for the next move.
        var p1 = MousePosition; var p2 = p1;
        p2.Offset(-pt.X, -pt.Y);

        // Zero movement is skipped to avoid setting Location and raising a relayout for nothing.
        if (p2.X == 0 && p2.Y == 0) return;

        var loc = Location; loc.Offset(p2); Location = loc; pt = p1;
      }

      /// <summary>Process dialog key (called by OS) [F5] = flip width / height.</summary>
      /// <param name="keyData">Key data.</param>
      /// <returns>True if the key was processed.</returns>
      protected override bool ProcessDialogKey(Keys keyData)
      {
        if (keyData == Keys.F5)
        {
          // Swaps width and height around the same centre: for 800x480 at (0,0) the new bounds are
          // (160,-160) sized 480x800.
          var p = Location; var s = Size; SetBounds(p.X + (s.Width - s.Height) / 2, p.Y + (s.Height - s.Width) / 2, s.Height, s.Width);
          return true;
        }
        return base.ProcessDialogKey(keyData);
      }

      protected void Exit(object sender, EventArgs e) { Close(); }
      protected override void OnClosed(EventArgs e)
      {
        // Detaches the receiver so polling stops feeding values into controls of a closed form.
        view.SetReceiver((OnlineReceiver)null);
        base.OnClosed(e);
      }
      #region IView impl.

      /// <summary>Gets master configuration design mode flag.</summary>
      public bool Design { get { return view.Design; } }

      /// <summary>Gets master (or current) configuration mobile mode flag.</summary>
      public bool Mobile { get { return view.Mobile; } }

      /// <summary>Gets current dimension styles including fonts, paddings and the like.</summary>
      public D7.Styles Styles { get { return view.Styles; } }

      /// <summary>Gets definition of this object.</summary>
      public D7.Obj Definition { get { return view.Definition; } }

      /// <summary>Gets or sets value indicating, whether this form is disabled.</summary>
      bool IView.Disable { get { return !Enabled; } set { Enabled = !value; } }

      /// <summary>Gets column span of this form.</summary>
      int IView.ColumnSpan { get { return 0; } }

      /// <summary>Used to check if mouse drag should be handled by this form.</summary>
      void IView.CheckMouseDrag(bool move) { }

      #endregion
      #region IView notifications


      /// <summary>Called when application styles have changed.</summary>
      /// <param name="what">Changed properties. Comma and space separated list.</param>
      void IView.OnStylesChanged(string what) { }
      /// <summary>
      /// The form exposes only the hosted page view as its child, so walking the view tree from the
      /// form reaches every row through it.
      /// </summary>
      IEnumerator<IView> IEnumerable<IView>.GetEnumerator() { yield return view; }
      IEnumerator IEnumerable.GetEnumerator() { yield return view; }
      #endregion
    }

    /// <summary>
    /// Represents the whole page at running with support of moving over back button.
    /// The background is black, so this control should be filled to the bottom.
    /// </summary>
    public class ExecView : Control, IView
    {
      /// <summary>Bar (header) with quick buttons managed by app.</summary>
      protected BarView bar;
      /// <summary>Main view.</summary>
      protected PageView view = new MyPageView();
      /// <summary>Exit button.</summary>
      protected FireButton btExit;
      /// <summary>Back button.</summary>
      protected FireButton btBack;
      /// <summary>Label to show current page caption.</summary>
      protected ViewLabelBase lbCaption;
      /// <summary>Main page to go when the back button is hit and there is no more history.</summary>
      protected D7.Page main;
      /// <summary>Simple or online receiver with remote unit to monitor over all the time.</summary>
      protected OnlineReceiver unit;
      /// <summary>Command not waiting for response to be sent.</summary>
      protected string command;
      /// <summary>View instance to be disabled at communication.</summary>
      IView target;
      /// <summary>Value monitoring: short and long interval query list current indexes.</summary>
      protected int shortIdx, longIdx;
      /// <summary>Value monitoring: special care list current index.</summary>
      protected int specIdx;
      /// <summary>Used to prepare query from shortIdx-th element members.</summary>
      System.Text.StringBuilder qbld;
      /// <summary>Analog scheduler waiting for data transfer.</summary>
      private ViewAnalogSched asch;
      /// <summary>Time switch waiting for data transfer.</summary>
      private ViewTimeSwitch tsw;

      /// <summary>Recently visited pages. Used to track where to go at Back button.</summary>
      protected readonly FireList<Page> recent = new FireList<Page>();
      /// <summary>Data items fast value monitoring list.</summary>
      protected QueryList shortQuery = new QueryList();
      /// <summary>Data items slow value monitoring list.</summary>
      protected QueryList longQuery = new QueryList();
      /// <summary>Data items special care monitoring list.</summary>
      protected FireList<IView> specialCare = new FireList<IView>();

      /// <summary>Constructs default instance.</summary>
      public ExecView()
      {
        // Layout is suspended while the child controls are added and bounds are set, so one layout
        // pass runs at the end.
        SuspendLayout();
        Dock = DockStyle.Fill;
        SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor |
          ControlStyles.AllPaintingInWmPaint, true);
        DoubleBuffered = true;
        BackColor = Color.Transparent;
        BackgroundImage = DispImgs.Background;
        BackgroundImageLayout = ImageLayout.Stretch;
        // Design mode stays on until an online receiver is set, so no command or query is sent
        // without a unit.
        Styles.Design = true;
        Font = Styles.DefFont;
        UI.AddControls(this,
          view,
          btExit = new FireButton { Style = Styles.Button, EnText = "Exit", CzText = "Konec" },
          lbCaption = new ViewLabelBase() { Align = Row.A.Center },
          btBack = new FireButton { Style = Styles.Button, EnText = "Back", CzText = "Zpět" }
          );
        ResumeLayout();
        // The back handler is wired after the controls exist; the exit button is wired through the
        // Exit event by the host.
        btBack.Click += backClick;
      }

      /// <summary>Constructs instance with given root.</summary>
      /// <param name="cfg">Configuration to set.</param>
      public ExecView(D7 cfg) : this() { Configuration = cfg; }

      /// <summary>Constructs view for given configuration.</summary>
      /// <param name="cfg">Configuration of this guide.</param>
      /// <param name="def">Activated page to be displayed.</param>
      public ExecView(D7 cfg, D7.Page def)
        : this()
      {
        Configuration = cfg;
        // The starting page is not put into history, so Back from it goes to the main page.
        GoTo(def, false);
      }

      /// <summary>Constructs view for given configuration and online.</summary>
      /// <param name="cfg">Configuration to set.</param>
      /// <param name="def">Default controlled page.</param>
      /// <param name="unit">Online unit.</param>
      public ExecView(D7 cfg, D7.Page def, OnlineReceiver unit)
        : this()
      {
        this.unit = unit;
        // A null unit keeps design mode; a given unit switches to run mode before the first page
        // is prepared, so PrepareExec wires the remote handlers.
        Styles.Design = unit == null;
        Configuration = cfg;
        if (unit != null) unit.Fast += ExecQuery;
        GoTo(def, false);
      }

      /// <summary>Sets and inits on-line data unit.</summary>
      /// <param name="rx">Receiver to set.</param>
      public void SetReceiver(Packet rx) { SetReceiver(new OnlineReceiver { DeviceId = rx.DeviceId, Link = rx.Link }); }

      /// <summary>Sets and inits on-line data unit.</summary>
      /// <param name="rx">Receiver to set.</param>
      public void SetReceiver(OnlineReceiver rx)
      {
        if (rx != null)
        {
          // Removing first keeps the handlers from being attached twice when the same receiver is
          // set again.
          rx.Once -= ExecCommand;
          rx.Fast -= ExecQuery;
        }
        // Assigns the unit and derives design mode from it in one step: a null receiver means
        // design mode.
        bool design = unit == null;
        Styles.Design = (unit = rx) == null;
        OnStylesChanged("Design");
        // Only the fast polling is attached here; one-shot handlers are attached per user action.
        if (rx != null) rx.Fast += ExecQuery;
        if (rx != null && design) GoTo(Definition as D7.Page, false);
      }

      /// <summary>Gets or sets configuration to display and use. May be null.</summary>
      public D7 Configuration
      {
        get { return view.Configuration; }
        set
        {
          // Setting the same configuration again keeps history and the current page untouched.
          if (value == view.Configuration)
            return;
          SuspendLayout();
          // The lock on the history list is the shared lock for all state also touched from the
          // receiver callbacks.
          lock (this.recent)
          {
            recent.Clear();
            main = null;
            if (value != null)
            {
              // Main page choice: "menu", then "main", then the first page whose name does not
              // start with '$'; it stays null when the configuration has only '$' pages.
              if ((main = value["menu"] as D7.Page) == null)
                main = value["main"] as D7.Page;
              if (main == null)
                foreach (D7.Page page in value.Pages)
                  if (page.Name.Length == 0 || page.Name[0] != '$')
                  {
                    main = page;
                    break;
                  }
              D7.Page topbar = value["$topbar"] as D7.Page;
              // The top bar control is created once and then only hidden or redefined for later
              // configurations.
              if (topbar != null && bar == null)
                Controls.Add(bar = new BarView());
              if (bar != null)
              {
                bar.Visible = topbar != null;
                bar.SetDefinition(value, topbar);
              }
            }
            view.SetDefinition(value, null);
            // The page view must get the new configuration before GoTo, which reads
            // view.Configuration to resolve the page.
            GoTo(main, false);
          }
          ResumeLayout(false);
          PerformLayout();
        }
      }

      /// <summary>Navigate to given page.</summary>
      /// <param name="page">Page to navigate to. If null, the main is assumed.</param>
      public void GoTo(D7.Page page) { GoTo(page, true); }

      /// <summary>Navigate to given page.</summary>
      /// <param name="page">Page to navigate to. If null, the main is assumed.</param>
      /// <param name="back">If true, current page is remembered in history list.</param>
      public void GoTo(D7.Page page, bool back)
      {
        lock (this.recent)
        {
          // A null page means the main page; reaching the main page clears history so Back from
          // main raises the Main event.
          if (page == null)
            page = main;
          if (page == main)
            recent.Clear();
          else if (back && Definition != null)
          {
            // AddOnce keeps a page in history at most once; the list is capped at 16, dropping the
            // oldest entry.
            recent.AddOnce(Definition);
            if (recent.Count > 16)
              recent.RemoveAt(0);
          }
          lbCaption.Text = page != null ? page.Caption : "";
          view.SetDefinition(view.Configuration, page);
          // no values to monitor, no query to battle with unit
          shortQuery.Clear(); longQuery.Clear(); specialCare.Clear(); specIdx = longIdx = shortIdx = 0;
          // Bar items are prepared first so their queries come before the page ones in the short
          // list; the page view is prepared on its own, so the bar is not walked a second time.
          if (bar != null && bar.Definition != null)
            PrepareExec(bar);
          PrepareExec(view);
        }
      }

      /// <summary>Exec action of Back button.</summary>
      void backClick(object sender, EventArgs e)
      {
        // Back pops the last visited page; with no history on a non-main page it goes to main, and
        // on main it raises Main instead.
        D7.Page back = null;
        if (recent.Count > 0)
        {
          back = recent[recent.Count - 1];
          recent.RemoveAt(recent.Count - 1);
        }
        else if (Definition == main)
        {
          if (Main != null) Main(this, EventArgs.Empty);
          return;
        }
        if (back == null)
          back = main;
        // Going to the page already shown is skipped so its query lists are not rebuilt.
        if (back != Definition)
          GoTo(back, false);
      }

      /// <summary>Resize component event.</summary>
      /// <param name="e">Resize event parameters.</param>
      protected override void OnResize(EventArgs e)
      { if (view != null) { view.UpdateStyles(ClientSize); Font = Styles.DefFont; } base.OnResize(e); }
      /// <summary>Layout event.</summary>
      /// <param name="levent">Layout event parameters.</param>
      protected override void OnLayout(LayoutEventArgs levent)
      {
        // The bar takes its preferred height at the top, or collapses to empty bounds when it has
        // no definition.
        int barHeight = 0;
        if (bar != null)
        {
          if (bar.Definition != null)
            bar.SetBounds(Styles.PAD, Styles.PAD, Width - Styles.PAD * 2, barHeight = bar.GetPreferredSize(Size).Height);
          else
            bar.SetBounds(0, 0, 0, 0);
        }
        int pad = Styles.PAD;
        int bh = Styles.BH;
        // dy is the top of the bottom button strip; the page view fills the space between the bar
        // and that strip.
        int dy = Height - bh - pad;
        {
          // Button width is 6 or 10 style units depending on mobile mode; the caption fills what
          // is left between both buttons.
          int bw = Styles.AW * (Styles.Mobile ? 6 : 10);
          view.SetBounds(0, barHeight, Width, dy - barHeight - pad);
          btExit.SetBounds(pad, dy, bw, bh);
          btBack.SetBounds(Width - pad - bw, dy, bw, bh);
          lbCaption.SetBounds(bw + pad * 2, dy, Width - (pad * 2 + bw) * 2, bh);
        }
      }

      /// <summary>Registers event handler to be called when some key is pressed or control clicked.</summary>
      public event MouseEventHandler MouseDown
      {
        // The caption label covers part of the bottom strip, so it forwards mouse events to let
        // the host drag over it too.
        add { base.MouseDown += value; lbCaption.MouseDown += value; }
        remove { base.MouseDown -= value; lbCaption.MouseDown -= value; }
      }

      /// <summary>Registers event handler to be called when mouse is moving over any control over this form.</summary>
      public event MouseEventHandler MouseMove
      {
        add { base.MouseMove += value; lbCaption.MouseMove += value; }
        remove { base.MouseMove -= value; lbCaption.MouseMove -= value; }
      }

      /// <summary>Registers event handler to be called when some key is released or control unclicked.</summary>
      public event MouseEventHandler MouseUp
      {
        add { base.MouseUp += value; lbCaption.MouseUp += value; }
        remove { base.MouseUp -= value; lbCaption.MouseUp -= value; }
      }

      /// <summary>Event occurs when exit button is clicked.</summary>
      public event EventHandler Exit
      {
        add { this.btExit.Click += value; }
        remove { this.btExit.Click -= value; }
      }

      /// <summary>Event occurs when the main button is clicked.</summary>
      public event EventHandler Main;

      /// <summary>Paints translucent background strips of the bottom part and of the top bar.</summary>
      /// <param name="e">Paint event parameters.</param>
      protected override void OnPaint(PaintEventArgs e)
      {
        base.OnPaint(e);
        // The bottom strip height is one line plus padding, painted at half opacity black behind
        // the buttons.
        int height = Styles.LN + Styles.PAD;
        var gr = e.Graphics;
        using (Brush bgb = new SolidBrush(Color.FromArgb(128, 0, 0, 0)))
        {
          gr.FillRectangle(bgb, 0, Height - height, Width, height);
          if (bar != null && bar.Definition != null)
            gr.FillRectangle(bgb, 0, 0, Width, bar.GetPreferredSize(Size).Height);
        }
      }

      /// <summary>Executes command by calling command of the unit assigned.</summary>
      /// <param name="sender">Calling unit.</param>
      /// <param name="e">Event parameters.</param>
      void ExecCommand(object sender, EventArgs e)
      {
        // Command and target are taken and cleared under the lock, so each command is sent once
        // even when several one-shot events fire.
        OnlineReceiver comm; string cmd; IView view;
        lock (this.recent)
        {
          if ((comm = unit) == null)
            return;
          cmd = command; command = null; view = target; target = null;
        }
        if (cmd == null)
          return;
        // The command is sent without waiting for its reply text; the view is re-enabled on the UI
        // thread because this runs from the receiver.
        comm.Send(new TextLoad(cmd));
        if (view != null)
          BeginInvoke(new Action<IView>(EnableView), view);
      }

      /// <summary>Enables given view.</summary>
      /// <param name="view">View to be enabled.</param>
      private void EnableView(IView view) { view.Disable = false; }

      /// <summary>Executes query by calling query of the unit assigned.</summary>
      /// <param name="sender">Calling unit.</param>
      /// <param name="e">Event parameters.</param>
      void ExecQuery(object sender, EventArgs e)
      {
        // Each fast tick sends one query: up to 16 short items, else one long item, else one
        // special-care load; after all lists are done the short and long indexes restart.
        OnlineReceiver comm;
        string qry;
        lock (this.recent)
        {
          if ((comm = unit) == null)
            return;
          if (shortIdx < shortQuery.Count)
          {
            // compose query: short   
            if (qbld == null) qbld = new System.Text.StringBuilder();
            // Names are joined as "name ? " pairs, e.g. "a ? b ? ", at most 16 per request.
            for (int jx = 0; jx < 16 && (shortIdx < shortQuery.Count); jx++)
              qbld.AppendFormat("{0} ? ", shortQuery[shortIdx++].Key);
            qry = qbld.ToString(); qbld.Length = 0;
          }
          else if (longIdx < longQuery.Count)
          {
            // compose query: long
            qry = longQuery[longIdx++].Key + " ? ";
          }
          else if (specIdx < specialCare.Count)
          {
            // special care
            var view = specialCare[specIdx++];
            // analog scheduler
            if (view is ViewAnalogSched) { LoadData((ViewAnalogSched)view); return; }
            // time switch
            if (view is ViewTimeSwitch) { LoadData((ViewTimeSwitch)view); return; }
            // default
            return;
          }
          else
          {
            // clear query indexes to continue
            shortIdx = longIdx = 0;
            // The special-care index is not reset, so each schedule or time switch is loaded only
            // once per page visit.
            return;
          }
        }
        // The unit is called outside the lock so a slow reply does not block the UI thread's
        // navigation.
        TextLoad load = comm.Send(new TextLoad(qry)).GetPayload() as TextLoad;
        if (load != null)
          PassValues(load.text);
      }

      /// <summary>Event handler loading scheduler data, from ViewAnalogSched etc.</summary>
      /// <param name="sender">The object.</param>
      /// <param name="e">Event arguments.</param>
      private void LoadData(object sender, EventArgs e)
      {
        // First call (from a view's click) remembers the view, disables it and waits for the next
        // one-shot tick; the tick call with another sender then does the transfer.
        if (unit == null) return;
        if (sender is ViewAnalogSched)
        {
          asch = (ViewAnalogSched)sender; asch.Disable = true;
          unit.Once += LoadData;
          return;
        }
        if (sender is ViewTimeSwitch)
        {
          tsw = (ViewTimeSwitch)sender; tsw.Disable = true;
          unit.Once += LoadData;
          return;
        }
        if (asch != null) { LoadData(asch); asch = null; }
        if (tsw != null) { LoadData(tsw); tsw = null; }
      }

      /// <summary>
      /// Reads a 2-byte header first; its two bytes give the count of points and values per point
      /// for the size of the full read: 70 + b0 * (1 + 2 * b1).
      /// </summary>
      private void LoadData(ViewAnalogSched asch)
      {
        string item = asch.Definition.Item;
        var GetInfo = unit.Send(new GetObject(33, 10, 2, item)).GetPayload() as GetObject;
        if (GetInfo == null) return;
        var GetData = unit.Send(new GetObject(33, 10, 70 + GetInfo.data.getb(0) * (1 + 2 * GetInfo.data.getb(1)), item)).GetPayload() as GetObject;
        if (GetData != null) BeginInvoke(new Action<ViewAnalogSched, byte[]>(PassData), asch, GetData.data);
      }
      /// <summary>
      /// Reads a 2-byte header; its second byte is the mode which gives the data size, plus 8
      /// bytes.
      /// </summary>
      private void LoadData(ViewTimeSwitch tsw)
      {
        string item = tsw.Definition.Item;
        var GetInfo = unit.Send(new GetObject(31, 10, 2, item)).GetPayload() as GetObject;
        if (GetInfo == null) return;
        var GetData = unit.Send(new GetObject(31, 10, 8 + C7.TimeSwitch.ByteSizeForMode((C7.TimeSwitch.MODE)GetInfo.data.getb(1)), item)).GetPayload() as GetObject;
        if (GetData != null) BeginInvoke(new Action<ViewTimeSwitch, byte[]>(PassData), tsw, GetData.data);
      }

      /// <summary>
      /// Runs on the UI thread; the view is re-enabled only when data came back, otherwise it stays
      /// disabled.
      /// </summary>
      private void PassData(ViewAnalogSched asch, byte[] data) { asch.Data = data; asch.Disable = false; }
      private void PassData(ViewTimeSwitch tsw, byte[] data) { tsw.Data = data; tsw.Disable = false; }

      /// <summary>
      /// Same two-step pattern as LoadData; only one pending item is written per tick, the analog
      /// scheduler first.
      /// </summary>
      private void SaveData(object sender, EventArgs e)
      {
        if (unit == null) return;
        if (sender is ViewAnalogSched)
        {
          asch = (ViewAnalogSched)sender; asch.Disable = true;
          unit.Once += SaveData;
          return;
        }
        if (sender is ViewTimeSwitch)
        {
          tsw = (ViewTimeSwitch)sender; tsw.Disable = true;
          unit.Once += SaveData;
          return;
        }
        if (asch != null)
        {
          // The unit's reply carries the stored data back, which is shown again in the view.
          var GetData = unit.Send(new SetObject(33, asch.Definition.Item, 10, asch.Data)).GetPayload() as GetObject;
          if (GetData != null) BeginInvoke(new Action<ViewAnalogSched, byte[]>(PassData), asch, GetData.data);
          asch = null;
          return;
        }
        if (tsw != null)
        {
          var GetData = unit.Send(new SetObject(31, tsw.Definition.Item, 10, tsw.Data)).GetPayload() as GetObject;
          if (GetData != null) BeginInvoke(new Action<ViewTimeSwitch, byte[]>(PassData), tsw, GetData.data);
          tsw = null;
          return;
        }
      }

      /// <summary>Passes queried data.</summary>
      /// <param name="text">Raw received text.</param>
      private void PassValues(string text)
      {
        // Replies may arrive on the receiver thread, so parsing is moved to the UI thread.
        if (STR.IsEmptyOrNull(text)) return;
        if (InvokeRequired)
        {
          BeginInvoke(new Action<string>(PassValues), text);
          return;
        }
        // Parses "name value" pairs separated by whitespace; values may be quoted with backslash
        // escapes and may contain spaces inside quotes.
        for (int ix = 0; ix < text.Length; )
        {
          int end = ix; for (; end < text.Length && !char.IsWhiteSpace(text, end); end++) ;
          var name = text.Substring(ix, end - ix);
          for (end++; end < text.Length && char.IsWhiteSpace(text, end); end++) ;
          // A trailing name without a value ends the parse.
          if (end >= text.Length) break;
          int nx = end;
          while (nx < text.Length && !char.IsWhiteSpace(text, nx))
          {
            if (text[nx++] != '\"') continue;
            while (nx < text.Length && text[nx] != '\"') if (text[nx++] == '\\' && nx < text.Length) nx++;
            nx++;
          }
          // An unclosed quote runs the index one past the end, so it is clamped.
          if (nx > text.Length) nx = text.Length;
          string value = text.Substring(end, nx - end);
          ix = nx + 1;
          // A lone "." stands for an empty value; surrounding quotes are stripped, and a missing
          // closing quote keeps the rest of the text.
          if (value == ".") value = "";
          else
          {
            if (value.Length > 0 && value[0] == '\"')
              value = (value[value.Length - 1] == '\"') ? value.Substring(1, Math.Max(0, value.Length - 2)) : value.Substring(1, value.Length - 1);
          }
          // The same name can be in both lists, so both receive the value; an unknown name gives a
          // null list and is ignored.
          PassValue(name, value, shortQuery[name]);
          PassValue(name, value, longQuery[name]);
        } // for
      }

      private void PassValue(string name, string value, IEnumerable<IView> list)
      {
        if (list == null)
          return;
        foreach (IView view in list)
          PassValue(name, value, view);
      }

      private void PassValue(string name, string value, IView view)
      {
        // A disabled view is waiting for its own command, so polled values would overwrite the
        // user's pending change.
        if (view.Disable)
          return;
        if (view is ViewAlter)
        {
          var vva = (ViewAlter)view;
          var def = vva.Definition;
          double numeric;
          // Non-numeric values are dropped; Mul and Add apply only when set (NaN means unset),
          // scaling before offset.
          if (!double.TryParse(value, System.Globalization.NumberStyles.Float, Lang.XxInfo, out numeric))
            return;
          if (!double.IsNaN(def.Mul)) numeric *= def.Mul;
          if (!double.IsNaN(def.Add)) numeric += def.Add;
          if (name.EqualsOIC(vva.first))
            vva.setval1 = numeric;
          if (name.EqualsOIC(vva.second))
            vva.setval2 = numeric;
          return;
        }
        Editor editor = view.Definition as Editor;
        if (view is ViewSwitch)
        {
          var vsw = (ViewSwitch)view;
          int numeric;
          if (int.TryParse(value, out numeric))
            vsw.Value = numeric != (vsw.Definition.Invert ? 1 : 0);
        }
        else if (view is ViewEditBox)
        {
          var     edt = (ViewEditBox)view;
          // A focused editor is not overwritten while the user types, except for state editors
          // that are not numeric.
          if ((!(editor is State) || editor is Numeric) && edt.Focused)
            return;
          edt.SetItemValue(name, value);
        }
      }

      /// <summary>Prepares unit communication for given view and its subordinates.</summary>
      private void PrepareExec(IView view)
      {
        D7.Obj obj = view.Definition;
        // page stuff
        if (unit == null)
        {
          // In design mode only menu navigation is wired, so pages can be browsed without a unit.
          if (obj is D7.Menu) ((Control)view).Click += MenuClick;
        }
        else
        {
          #region      Remote page
          // buttons exec, menu goto
          if (obj is ButtonBase)
          {
            Control ctrl = view as Control;
            if (obj is D7.Menu)
              ctrl.Click += MenuClick;
            else if (obj is D7.Button)
              ctrl.Click += ButtonClick;
            else if (obj is Alter)
            {
              ViewAlter option = (ViewAlter)ctrl;
              if (!STR.IsEmptyOrNull(option.first))
              {
                ctrl.Click += AlterClick;
                // Alteration items without a first name get no click handler and no polling.
                shortQuery.Add(option.first, option);
                if (option.second != null) shortQuery.Add(option.second, option);
              }
            }
          }
          else if (obj is Editor)
          {
            D7.Editor editor = (D7.Editor)obj;
            if (editor.Item.Length > 0)
            {
              var ebox = view as ViewEditBox;
              // An edit box with its own item list polls every item in the short list; otherwise
              // the Long flag picks the slow list.
              if (ebox == null || ebox.Items == null)
                (editor.Long ? longQuery : shortQuery).Add(editor.Item, view);
              else
                foreach (var item in ebox.Items)
                  shortQuery.Add(item, view);

              #region   add-on content support
              if (ebox != null)
              {
                if (!ebox.ReadOnly)
                  ebox.SetValue += SetValue;
              }
              else
              {
                var vsw = view as ViewSwitch;
                if (vsw != null && !vsw.Definition.ReadOnly)
                  vsw.Click += SwitchClick;
              }
              #endregion
            }
          }
          else if (obj is D7.AnalogSched)
          {
            var vib = (ViewAnalogSched)view;
            // Schedules start disabled and are enabled only after their data has been loaded.
            vib.Disable = true;
            vib.LoadClick += LoadData;
            vib.SaveClick += SaveData;
            specialCare.Add(view);
          }
          else if (obj is D7.TimeSwitch)
          {
            var vib = (ViewTimeSwitch)view;
            vib.Disable = true;
            vib.LoadClick += LoadData;
            vib.SaveClick += SaveData;
            specialCare.Add(view);
          }
          #endregion
        }
        // Recurses into children so every nested row of the page gets wired.
        foreach (IView child in view)
          PrepareExec(child);
      }

      /// <summary>Handles click event of menu button unit replacement.</summary>
      private void MenuClick(object sender, EventArgs e)
      {
        // Targets starting with '$' are keywords; "$main" and unknown keywords fall through to the
        // main page, as does an unknown page name.
        string goto1 = ((Menu)((IView)sender).Definition).GoTo;
        D7.Page page = null;
        if (goto1.Length > 0)
          if (goto1[0] == '$')
          {
            if (goto1 == "$main")
              ; // main
            else if (goto1 == "$exit")
              btExit.PerformClick();
            else if (goto1 == "$back")
            {
              backClick(this, EventArgs.Empty);
              return;
            }
          }
          else
            page = Configuration[goto1] as D7.Page;
        if (page == null)
          page = main;
        if (page != Definition) GoTo(page);
      }

      /// <summary>Handles click event of Exec button.</summary>
      private void ButtonClick(object sender, EventArgs e)
      {
        if (unit == null) return; // design
        // Only one pending command is kept; a second click before the next tick replaces the
        // first.
        this.target = (IView)sender;
        this.target.Disable = true;
        this.command = ((Button)target.Definition).Exec;
        unit.Once += ExecCommand;
      }

      /// <summary>Handles user click event of alteration item.</summary>
      private void AlterClick(object sender, EventArgs e)
      {
        if (unit == null) return; // design
        ViewAlter view = (ViewAlter)sender;
        D7.Alter def = view.Definition;
        // Nothing is sent until a value has been polled for the alteration.
        if (double.IsNaN(view.setval1)) return;
        target = view; view.Disable = true;
        // Values use G14 invariant format, e.g. "a 1.5" or "a 1.5 b 2".
        this.command = view.second == null ?
          STR.Invariant("{0} {1:G14}", view.first, view.setval1) :
          STR.Invariant("{0} {1:G14} {2} {3:G14}", view.first, view.setval1, view.second, view.setval2);
        unit.Once += ExecCommand;
      }

      /// <summary>Handles user edit event of editor item.</summary>
      private void SetValue(object sender, EventArgs e)
      {
        if (unit == null) return; // design
        ViewEditBox view = (ViewEditBox)sender;
        D7.Editor information = view.Definition;
        target = view; view.Disable = true;
        this.command = STR.Invariant("{0} {1}", information.Item, view.Value);
        unit.Once += ExecCommand;
      }

      /// <summary>Handles user click event of switch item.</summary>
      private void SwitchClick(object sender, EventArgs e)
      {
        if (unit == null) return; // design
        ViewSwitch view = (ViewSwitch)sender;
        target = view; view.Disable = true;
        this.command = STR.Invariant("{0} {1}", view.Definition.Item, view.Value != view.Definition.Invert ? "1" : "0");
        unit.Once += ExecCommand;
      }

      /// <summary>Used to check if mouse drag should be handled by this view.</summary>
      void IView.CheckMouseDrag(bool move) { }

      #region IView impl.
      /// <summary>Gets master (or current) configuration design mode flag.</summary>
      public bool Design { get { return view.Design; } }

      /// <summary>Gets master (or current) configuration mobile mode flag.</summary>
      public bool Mobile { get { return view.Mobile; } }

      /// <summary>Gets current dimension styles including fonts, paddings and the like.</summary>
      public D7.Styles Styles { get { return view.Styles; } }

      /// <summary>Gets definition of this object.</summary>
      public D7.Obj Definition { get { return view.Definition; } }

      /// <summary>Gets number of grid columns this item spans.</summary>
      int IView.ColumnSpan { get { return 0; } }

      // disbles/enables this control and prevents user control
      bool IView.Disable { get { return !Enabled; } set { Enabled = !value; } }

      #endregion
      #region IView notifications


      /// <summary>Called when application styles have changed.</summary>
      /// <param name="what">Changed properties. Comma and space separated list.</param>
      public virtual void OnStylesChanged(string what) { if (bar != null) bar.OnStylesChanged(what); }

      /// <summary>
      /// The page view comes first, so page items precede bar items when walked.
      /// </summary>
      public IEnumerator<IView> GetEnumerator()
      {
        yield return view;
        if (bar != null) yield return bar;
      }
      IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
      #endregion
      #region          myPageView

      class MyPageView : PageView
      {
        public MyPageView() { DynamicFontSize = false; }
        public override void OnStylesChanged(string what)
        {
          // Style changes are forwarded to the host first so the bar follows the page view's
          // styles.
          if (Parent is IView)
            ((IView)Parent).OnStylesChanged(what);
          base.OnStylesChanged(what);
        }
      }
      #endregion
      #region          QueryList
      /// <summary>
      /// Query names map to all views showing them; names compare ignoring case, and lookup is
      /// linear.
      /// </summary>
      protected class QueryList : ListCore<KeyValuePair<string, FireList<IView>>>
      {
        public int IndexOf(string query)
        {
          for (int kx = 0; kx < size; kx++)
            if (STR.EqualsOIC(items[kx].Key, query)) return kx;
          return -1;
        }

        /// <summary>
        /// A name already present reuses its list, so each name is queried once however many views
        /// show it.
        /// </summary>
        public void Add(string query, IView view)
        {
          var idx = IndexOf(query);
          FireList<IView> list;
          if (idx >= 0)
            list = items[idx].Value;
          else
            AddCore(new KeyValuePair<string, FireList<IView>>(query, list = new FireList<IView>()));
          list.Add(view);
        }

        public new KeyValuePair<string, FireList<IView>> this[int idx] { get { return base.GetCore(idx); } }
        public FireList<IView> this[string query] { get { int idx = IndexOf(query); return idx < 0 ? null : items[idx].Value; } }
        public void Clear() { base.ClearCore(); }
        public int Count { get { return size; } }
      }
      #endregion  
    }
  }
}
