/*
 * Shows update progress for each device as a stack of rows in a scrolling panel.
 * UpdaterProgressTable takes progress events, creates one UpdaterProgressControl per non-zero
 * device id and passes each event on to that row. The row turns the progress state into text and a
 * bar style. It remembers the last state and which parts were written, so a Delay can name the
 * stage being retried and Done can sum up the run. Rows leave either through ClearDone, which
 * picks rows whose last state was Done and resets those devices on the master Updater, or through
 * the row's X button, which schedules doreset half a second later.
 */
using Solvario;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Level
{
  [DesignerCategory("Code")]
  public class UpdaterProgressTable : Panel
  {
    /// <summary>
    /// Maps each device id to its row. Rows are added to both dict and Controls and removed from
    /// both, so a device with an entry never gets a second row.
    /// </summary>
    internal Dictionary<uint, UpdaterProgressControl> dict = new();
    public UpdaterProgressTable() {
      BorderStyle = BorderStyle.Fixed3D;
    }
    public void Clear() { dict.Clear(); Controls.Clear(); }
    /// <summary>
    /// Device id 0 is ignored. The first progress event for a device creates its row, labelled with
    /// the local port when the packet came over a Link.
    /// </summary>
    public void Update(object? s, Updater.ProgressArgs a) {
      AutoScroll = true;
      Updater? up = s as Updater;
      // The sender may be an Updater, whose Ctx is used, or a ContextBase passed directly.
      var ctx = up == null ? s as Updater.ContextBase : up.Ctx;
      var did = a.DeviceId;
      if (did == 0) return;
      if (!dict.TryGetValue(did, out var upc)) {
        ushort port = 0;
        if (a.Packet != null && a.Packet.Link is Link lnk) port = lnk.LocalPort;
        Controls.Add(upc = new UpdaterProgressControl(ctx, did, port));
        dict.Add(did, upc);
      }
      // The row's Update ignores its sender, so passing a null up here changes nothing.
      upc.Update(up, a);
    }
    public void ClearDone() {
      var done = new List<UpdaterProgressControl>();
      // Only rows whose last state was SUSPEND count as finished.
      foreach (var upc in dict.Values) if (upc.lastState == Updater.ProgressState.Done) done.Add(upc);
      if (done.Count == 0) return;
      Updater? up = null;
      using (new LayoutSuspender(this)) foreach (var upc in done) {
          // The master updater is taken from the first finished row and reused for the rest.
          if (up == null) up = upc.up.Master as Updater;
          if (up != null) up.Reset(upc.devid);
          dict.Remove(upc.devid);
          Controls.Remove(upc);
        }
    }
  }

  [DesignerCategory("Code")]
  public class UpdaterProgressControl : Control
  {
    /// <summary>
    /// These styles are static and shared by every row, so changing one affects all rows from their
    /// next update on.
    /// </summary>
    public static ProgressStyle WorkStyle = ProgressStyle.Custom;
    public static ProgressStyle WaitStyle = ProgressStyle.CustomMarquee;
    public static ProgressStyle DoneStyle = ProgressStyle.CustomLabel;
    public static ProgressStyle FailStyle = ProgressStyle.CustomError;
    public uint devid;
    public Updater.ContextBase up;
    public ILink link;
    public Label lbl = new()
    {
      Dock = DockStyle.Left, TextAlign = ContentAlignment.MiddleCenter,
      Size = new(130, 20)
    };
    public ProgressLabel bar = new() { Dock = DockStyle.Fill };
    public Button rst;
    /// <summary>
    /// Set by the X button and cleared only when a Done event arrives.
    /// </summary>
    protected bool inReset;
    public UpdaterProgressControl(Updater.ContextBase upctx, uint devid, ushort port) {
      up = upctx;
      this.devid = devid;
      Dock = DockStyle.Top;
      // The device id is right-aligned in 8 characters and the port left-aligned in 5 after '@',
      // e.g. id 42 and port 5000 give "      42 @5000 ".
      lbl.Text = port != 0 ? STR.Invariant("{0,8:D} @{1,-5:D}", devid, port) : STR.Invariant("{0,8:D}", devid);
      if (up.Master is Updater) {
        UI.AddControls(this, bar, lbl, rst = new Button
        {
          Text = "X", Visible = true, Dock = DockStyle.Right, Size = new(20, 20),
          FlatStyle = FlatStyle.Popup
        });
        // The row is removed half a second later; until then inReset blocks further progress,
        // except SUSPEND.
        rst.Click += (c, e) => {
          // Master is checked again at click time; without a master Updater the click does
          // nothing.
          if (up.Master is not Updater master) return;
          master.Reset(devid);
          // Done runs before inReset is set, because Done returns early once inReset is true and
          // the reset text would not be shown.
          Scheduler.It.Schedule(.5, doreset, this);
          Done("* RESET *");
          inReset = true;
        };
      }
      else UI.AddControls(this, bar, lbl);
      Size = new(100, 20);
    }
    private void doreset(object? s, object? a) {
      // If a Done event arrived during the half second, inReset is false again and the row stays.
      if (!inReset) return;
      // Removing the row from the table's dictionary lets a later event for this device create a
      // new row.
      if (Parent is UpdaterProgressTable tp) tp.dict.Remove(devid);
      // Setting Parent to null takes the row out of the table's Controls.
      Parent = null;
    }
    public void Update(uint value, uint total) {
      // A total of zero means the size is unknown; the bar shows the waiting marquee and the value
      // is ignored.
      if (total == 0) { bar.Style = WaitStyle; return; }
      bar.Style = WorkStyle;
      if (value > total) value = total;
      // Large totals are shown in 1 KB or 256-byte steps to keep Maximum within int. Example:
      // total 204800 gives Maximum 200.
      if (total >= (100 << 10)) { bar.Maximum = (int)(total >> 10); bar.Value = (int)(value >> 10); }
      else if (total >= (1 << 10)) { bar.Maximum = (int)(total >> 8); bar.Value = (int)(value >> 8); }
      else { bar.Maximum = (int)total; bar.Value = (int)value; }
    }
    public void Done(string text) {
      // While a reset is pending, the "* RESET *" text is kept.
      if (inReset) return;
      bar.Text = text;
      bar.Style = DoneStyle;
    }

    internal protected Updater.ProgressState lastState;
    protected bool wasFw, wasCfg, wasGps;
    public void Update(object? s, Updater.ProgressArgs a) {
      // Done events still pass, and the Done case clears inReset.
      if (inReset && a.State != Updater.ProgressState.Done) return;
      var p = a.Packet;
      var l = p?.Link;
      // A corrupted packet is not used for its payload or confirmation code, but its link is still
      // used for the label.
      if (p != null && p.Corrupted) p = null;
      // The label changes only when progress arrives over a different link.
      if (l == null || l == link) l = link;
      else {
        link = l;
        if (l is Link rl) lbl.Text = STR.Invariant("{0,8:D} @{1,-5:D}", devid, rl.LocalPort);
      }

      // States with no size leave max at 0, which puts the bar into the waiting style.
      uint max = 0;
      switch (a.State) {
      case Updater.ProgressState.Idle: bar.Text = ""; break;

      case Updater.ProgressState.QueryVersion: bar.Text = "versions"; break;
      case Updater.ProgressState.FirmOpen: bar.Text = "open firmware"; break;
      // The was flags are never cleared here, so they build up over the life of the row and decide
      // what the Done summary lists.
      case Updater.ProgressState.FirmWrite: bar.Text = "firmware"; max = a.Size; wasFw = true; break;
      case Updater.ProgressState.FirmClose: bar.Text = "close firmware"; break;
      case Updater.ProgressState.FirmReconnect: bar.Text = "firmware reconnect"; max = a.Size; wasFw = true; break;
      case Updater.ProgressState.CfgOpen: bar.Text = "open cfg"; break;
      case Updater.ProgressState.CfgWrite: bar.Text = "configuration"; max = a.Size; wasCfg = true; break;
      case Updater.ProgressState.CfgClose: bar.Text = "close cfg"; break;
      case Updater.ProgressState.GpsIGPSVer: bar.Text = "GPS version (proto)"; break;
      case Updater.ProgressState.GpsTerminal: bar.Text = "terminal"; break;
      case Updater.ProgressState.GpsLogin: bar.Text = "terminal login"; break;
      case Updater.ProgressState.GpsAccess: bar.Text = "GPS access"; break;
      case Updater.ProgressState.GpsVersion: bar.Text = "GPS version (ubx)"; break;
      case Updater.ProgressState.GpsOpen: bar.Text = "GPS open"; break;
      case Updater.ProgressState.GpsErase: bar.Text = "GPS erase"; max = a.Size; break;
      case Updater.ProgressState.GpsWrite: bar.Text = "GPS write"; max = a.Size; wasGps = true; break;
      case Updater.ProgressState.GpsClose: bar.Text = "GPS close"; break;
      // The failure text comes from the state before the failure. lastState is not updated here,
      // so repeated failures keep the same text.
      case Updater.ProgressState.Delay:
        switch (lastState) {
        case Updater.ProgressState.GpsError:
        case Updater.ProgressState.GpsTerminal:
        case Updater.ProgressState.GpsLogin:
        case Updater.ProgressState.GpsOpen:
        case Updater.ProgressState.GpsErase:
        case Updater.ProgressState.GpsWrite: bar.Text = "retry - GPS"; break;
        case Updater.ProgressState.CfgError:
        case Updater.ProgressState.CfgOpen:
        case Updater.ProgressState.CfgWrite:
        case Updater.ProgressState.CfgClose: bar.Text = "retry - cfg"; break;
        case Updater.ProgressState.FirmError:
        case Updater.ProgressState.FirmOpen:
        case Updater.ProgressState.FirmWrite: bar.Text = "retry - firmware"; break;
        case Updater.ProgressState.QueryVersion: bar.Text = "retry - version"; break;
        case Updater.ProgressState.FirmClose: bar.Text = "reset"; break;
        case Updater.ProgressState.GpsIGPSVer: bar.Text = "GPS version (proto)"; break;
        case Updater.ProgressState.GpsVersion: bar.Text = "GPS version (ubx)"; break;
        default: bar.Text = ""; break;
        }
        // Delay passes a.Size directly and returns before lastState is set.
        Update(a.Offset, a.Size);
        return;

      case Updater.ProgressState.Done:
        inReset = false;
        // A Versions payload in the final packet is used for the firmware-only summary in place of
        // the stored firmware's version.
        var ver = p?.Payload as Versions;
        var sb = new StringBuilder();
        // The summary lists only the parts that exist and were written in this run; the GPS part
        // needs a Link.Com link.
        if (up.GetGpsFirm(devid) != null && wasGps && l is Link.Com) {
          if (up.GetFirmware(devid) != null && wasFw) STR.add(STR.add(sb, up.GetFirmware(devid).FirmVerStr()), " + ");
          if (up.GetConfig(devid) != null && wasCfg) STR.add(sb, " cfg + ");
          // By this format string, Major 3 and Minor 7 print as "GPS 3.07".
          STR.add(sb, "GPS {0}.{1:D2}", up.GetGpsFirm(devid).Major, up.GetGpsFirm(devid).Minor);
        }
        else if (up.GetConfig(devid) != null && wasCfg) {
          if (up.GetFirmware(devid) != null && wasFw) STR.add(STR.add(sb, up.GetFirmware(devid).FirmVerStr()), " + ");
          STR.add(sb, "configured");
        }
        else if (up.GetFirmware(devid) != null && wasFw) STR.add(sb, ver == null ? up.GetFirmware(devid).FirmVerStr() : ver.FirmVerStr());
        else STR.add(sb, "nothing to do");
        // Recording Done is what lets ClearDone remove this row later.
        lastState = a.State; Done(sb.ToString()); return;
      case Updater.ProgressState.Fail:
        var txt = "! FAILED !";
        // Only positive confirmation codes get a specific message.
        if (p != null && p.ConfCode > 0) {
          if (p.ConfCode == PacketCode.Denied) txt = "! BAD PASSWORD !";
          else if (p.ConfCode == PacketCode.Blocked) txt = "! ACCESS BLOCKED !";
        }
        // Fail is not Done, so ClearDone leaves failed rows in place.
        lastState = a.State;
        bar.Text = txt; bar.Style = FailStyle;
        return;
      default: bar.Text = ""; break;
      }
      // Recorded after the text is set, so a following Delay can name this stage.
      lastState = a.State;
      Update(a.Offset, max);
    }
  }
}
