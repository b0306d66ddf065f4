// LinkExample: the example of Level.dll's host side. Its form derives LinkForm<Settings,Task>, shows the
// link's text in a TerminalView, reads the unit's reports into a DemoReportStore and, started with a
// firmware (.fw) and/or a configuration file, writes them to the unit through an Updater.
// Usage: LinkExample.exe [file.fw] [file.gc7]
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Solvario;

namespace Level {
  [DesignerCategory("Code")]
  public class LinkExample: LinkForm<LinkExample.Settings, LinkExample.Task> {
    [XmlFile("link-example", "LEVEL/link-example.cfg")]
    public class Settings: SettingsBase {}

    public class Task: TaskBase<LinkExample> {
      volatile bool read;
      bool denied;
      public Task(LinkExample form) {
        this.form = form;
        dlog = form.term;
        Link = form.link;
      }
      // Called on the link's thread: the form shows the version, Core reads the reports.
      protected override void verChange() {
        read = true;
        form.BeginInvoke(new EventHandler(form.linkOn), link, EventArgs.Empty);
      }
      // The version asked every 2 s shows a new firmware or unit, and the Updater on the link hears the unit by it.
      protected override void Core() {
        while (!IsDisposed) {
          if (LinkIsOn) {
            SetAccess();
            var rx = Send(SERVICE.version);
            bool no = rx != null && rx.ConfCode == PacketCode.Denied;
            if (no && !denied) Print(-1, "{0:D8}: bad password", rx.DeviceId);
            denied = no;
            if (read) { read = false; readReports(); }
          }
          Thread.Sleep(2000);
        }
      }
      // From where the store ends for this unit up to the unit's newest record.
      void readReports() {
        if (PacketUtils.GetPayload(Send(SERVICE.llInfo)) is not ReportState st) return;
        for (uint top = Math.Max(form.store.GetReportTop(devid), st.begin); top < st.end; ) {
          if (PacketUtils.GetPayload(Send(new ReportRequest(top, st.end))) is not ReportBulk rb || rb.Size == 0) return;
          form.store.StoreRecords(devid, rb.Offset, rb.Size, rb.Records);
          top = rb.Top;
        }
      }
    }

    readonly TerminalView term = new TerminalView { Dock = DockStyle.Fill };
    readonly TextBox edCmd = new TextBox { Dock = DockStyle.Bottom };
    readonly DemoReportStore store = new DemoReportStore { Dock = DockStyle.Fill };
    readonly UpdaterProgressTable updates = new UpdaterProgressTable { Dock = DockStyle.Top, Height = 80 };
    Updater updater;
    readonly string fw, cfg;

    public LinkExample(string[] files): base("Level Link Example") {
      foreach (var f in files) if (f.EndsWith(".fw", StringComparison.OrdinalIgnoreCase)) fw = f; else cfg = f;
      var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, Size = ClientSize, SplitterDistance = 300 };
      UI.AddControls(split.Panel1, term, edCmd);
      UI.AddControls(split.Panel2, store);
      if (fw != null || cfg != null) split.Panel2.AddControl(updates);
      UI.AddItems(tools, btOpen, edPort, edPsw, edFwVer);
      UI.AddControls(this, split, tools);
      edCmd.KeyDown += (s, e) => {
        if (e.KeyCode != Keys.Enter || link == null) return;
        link.Send(new TxtPacket(edCmd.Text));
        edCmd.Clear();
      };
    }
    protected override bool updateSettings() => UpdateBaseSettings(settings);
    protected override Task createTask() => new Task(this);
    protected override void start() {
      base.start();
      term.Link = link;
      if (fw == null && cfg == null) return;
      updates.Clear();
      updater = new Updater(fw, cfg) { Link = link, DebugLog = term };
      updater.Progress += updates.Update;
    }
    protected override void stop() {
      term.Link = null;
      if (updater != null) { updater.Dispose(); updater = null; }
      base.stop();
    }
    [STAThread]
    static void Main(string[] args) {
      UI.Init(false);
      UI.Run(new LinkExample(args));
    }
  }
}
