/*
 * Lets a form open and close a port-based link and show the link state, leaving subclasses to
 * supply settings checks and start/stop logic. The Connect button runs openClick, which always
 * resets through dostop and then, when opening, calls updateSettings and start. The generic
 * LinkForm<Settings> loads its settings from XML when it is built and saves them when the form
 * closes. LinkForm<Settings, Task> builds a Link.Hybrid and a task in start, and tears both down
 * in stop. The task records the last Versions payload it receives, which linkOn then shows.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Solvario;

namespace Level {
  public abstract class LinkForm: FireForm {
    protected Strip tools = new Strip();
    protected Strip.Button btOpen = new Strip.Button("Connect", "Připoj") {
      Font = BoldFont,
      AutoSize = false,
      Size = new Size(7*BW+8, H+6),
      EnTip = "Open/Close the port",
      CzTip = "Otevři/zavři port"
    };
    protected Strip.MonoBox edPort = new Strip.MonoBox() {
      Text = "3",
      AutoSize = false,
      Width = 3*W+8,
      EnTip = "Port Number",
      CzTip  = "Číslo portu"
    };
    protected Strip.MonoBox edPsw = new Strip.MonoBox() {
      Text = "<password>",
      AutoSize = false,
      Width = 8*W+8,
      EnTip = "Password", CzTip = "Heslo"
    };
    /// <summary>
    /// Read-only status box: LightGray "OFF" when closed, Red "OFF" when open but the link is down,
    /// Red "ON" when the link is up with no version yet, and LightGreen with the firmware string
    /// once a version is known.
    /// </summary>
    protected Strip.MonoBox edFwVer = new Strip.MonoBox() {
      Text = "OFF",
      Size = new Size(5*W, H),
      BackColor = Color.LightGray,
      ReadOnly = true,
      TextBoxTextAlign = HorizontalAlignment.Center,
      EnTip = "Firmware Version / Link State",
      CzTip = "Verze firmware / stav připojení"
    };

    protected const int DefaultClientWidth = 900;
    protected const int DefaultClientHeight = 700;

    protected abstract bool updateSettings();
    protected abstract void start();
    protected abstract void stop();

    protected LinkForm(string caption): this(caption, DefaultClientWidth, DefaultClientHeight) {}
    protected LinkForm(string caption, int cx, int cy) {
      Text = caption;
      ClientSize = new Size(cx, cy);
      btOpen.Click += openClick;
    }
    #region SettingsBase
    public class SettingsBase: XmlSettingsBase {
      private ushort port = 3;
      private string psw = "<password>";

      [XmlA("port")]
      public ushort Port { get => port; set => Set("Port", ref port, value); }

      [XmlA("psw"), Default("<password>")]
      public string Password { get => psw; set => Set("Password", ref psw, value); }
    }
    #endregion
    protected void UpdateFromBaseSettings(SettingsBase settings) {
      edPort.Text = settings.Port.ToString();
      edPsw.Text = settings.Password;
    }
    /// <summary>
    /// Returns false when the port text is not a ushort, for example "70000" (over 65535) or an
    /// empty box. Focus and selection then move to the port box, and neither setting changes, not
    /// even the password.
    /// </summary>
    protected bool UpdateBaseSettings(SettingsBase settings) {
      if (ushort.TryParse(edPort.Text, out ushort n)) settings.Port = n;
      else {
        edPort.Focus();
        edPort.SelectAll();
        return false;
      }
      settings.Password = edPsw.Text;
      return true;
    }
    protected static void fillLink(Link link, SettingsBase settings) {
      link.LocalPort = settings.Port;
      link.SecurityProvider = new LevelSecurity(settings.Password);
    }
    #region OpenClose
    protected bool opened;
    /// <summary>
    /// Clears opened and resets the button and status box before calling stop, so stop runs with
    /// opened already false.
    /// </summary>
    protected void dostop() {
      opened = false;
      btOpen.EnText = "Connect";
      btOpen.CzText = "Připoj";
      edFwVer.Text = "OFF";
      edFwVer.BackColor = Color.LightGray;
      stop();
    }
    /// <summary>
    /// Reads the wanted state before dostop clears opened. A click while open only closes. A click
    /// while closed first runs a cleanup stop, then opens.
    /// </summary>
    private void openClick(object sender, EventArgs e) {
      bool op = !opened;
      dostop();
      if (op) {
        try {
          // A false result leaves the form closed without showing an error.
          if (!updateSettings()) return;
          edFwVer.Text = "OFF";
          edFwVer.BackColor = Color.Red;
          start();
          opened = true;
          btOpen.EnText = "Close";
          btOpen.CzText = "Odpoj";
        } catch (Exception ex) {
          fail(ex);
          // Tears down whatever start had built before it threw.
          dostop();
        }
      }
    }
    protected virtual void fail(Exception ex) =>
        MessageBox.Show(ex.GetLongMessage(),
                        "Open Exception",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
    #endregion
  }
  public abstract class LinkForm<Settings>: LinkForm
  where Settings: LinkForm.SettingsBase {
    /// <summary>
    /// Field initializers run before the base constructor, so settings is already loaded when the
    /// constructor body copies it into the port and password boxes.
    /// </summary>
    protected Settings settings = XmlSettingsBase.XmlDeserialize<Settings>();

    protected LinkForm(string caption): this(caption, DefaultClientWidth, DefaultClientHeight) {}
    protected LinkForm(string caption, int cx, int cy): base(caption, cx, cy) {
      UpdateFromBaseSettings(settings);
    }
    protected override void OnFormClosed(FormClosedEventArgs e) {
      settings.XmlSerializeDirty();
      base.OnFormClosed(e);
    }
  }
  public abstract class LinkForm<Settings, Task>: LinkForm<Settings>
  where Settings: LinkForm.SettingsBase
  where Task: LinkForm<Settings,Task>.TaskBase {
    #region TaskBase
    public abstract class TaskBase: Transmitter.Closing {
      public Versions ver = null;
      public IDebugLog dlog;
      protected abstract void verChange();
      protected void Print(int kind, string msg) {
        dlog?.Print(this, kind, msg);
      }
      protected void Print(int kind, string fmt, params object[] args) {
        dlog?.Print(this, kind, fmt, args);
      }
      /// <summary>
      /// A Versions payload counts as a change when no version was held yet, when the device id
      /// differs, or when the firmware string differs. The same device resending the same firmware
      /// replaces ver but does not call verChange. Every packet, versions included, still goes to
      /// base.Process.
      /// </summary>
      protected override void Process(object s, Packet pkt) {
        if (pkt.Payload is Versions v) {
          bool changed = 
              ver == null ||
              pkt.DeviceId != ver.Packet.DeviceId ||
              v.FirmVerStr() != ver.FirmVerStr();
          ver = (Versions)pkt.Payload;
          DeviceId = pkt.DeviceId;
          if (changed) verChange();
        }
        base.Process(s, pkt);
      }
    }
    public abstract class TaskBase<Form>: TaskBase
    where Form: LinkForm<Settings,Task> {
      protected Form form;
    }
    #endregion
    protected Link.Hybrid link;
    protected Task task;

    protected abstract Task createTask();
    protected LinkForm(string caption): base(caption) {}
    protected LinkForm(string caption, int cx, int cy): base(caption, cx, cy) { }
    /// <summary>
    /// Disposes the task before closing the link. Both fields are nulled, so the stop that dostop
    /// runs when nothing is open does nothing.
    /// </summary>
    protected override void stop() {
      if (task != null) { task.Dispose(); task = null; }
      if (link != null) { link.Close(); link = null; }
    }
    protected override void start() {
      link = new Link.Hybrid {
        LocalPort = settings.Port,
        SecurityProvider = new LevelSecurity(settings.Password)
      };
      // Handlers are attached and the task is started before Open, so an On event raised during
      // Open finds them.
      link.On += linkOn;
      link.Off += linkOff;
      task = createTask();
      task.Start(this, EventArgs.Empty);
      link.Open();
    }
    protected virtual void linkOff(object sender, EventArgs e) {
      edFwVer.Text = "OFF";
      // Stays red while the user still wants the link open.
      edFwVer.BackColor = opened ? Color.Red : Color.LightGray;
    }
    protected virtual void linkOn(object sender, EventArgs e) {
      // Ignores On events that arrive after stop has cleared the task.
      if (task == null) return;
      Versions v = task.ver;
      if (v == null) {
        edFwVer.Text = "ON";
        edFwVer.BackColor = Color.Red;
        return;
      }
      edFwVer.Text = v.FirmVerStr();
      edFwVer.BackColor = Color.LightGreen;
    }
  }
}
