/*
 * Shows the live state of one device and collects its stored reports. Connect creates a Link.Com
 * and a Task whose Core thread repeats a handshake, then polls version, status, IO, GPS, analog,
 * CAN and report requests. The worker writes formatted text into the sta, mod and dev slot arrays
 * and the buffers in db. It then queues psta, pmod, pdev or prep on the UI thread through
 * BeginInvoke to redraw. Link drops and firmware changes set restart, which sends Core back to its
 * handshake. Export writes the collected reports to CSV.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;
using Solvario;
using Status = Level.Status;
using GPS = Level.GPS;
using IoState = Level.IoState;
using Versions = Level.Versions;
using AnalogValues = Level.AnalogValues;
using CanState = Level.CanState;
using ReportState = Level.ReportState;
using ReportBulk = Level.ReportBulk;
using ReportRequest = Level.ReportRequest;

namespace Level
{
  [DesignerCategory("Code")]
  internal partial class StateForm:FireForm
  {
    public static string VerStr = "Level State 1.1";
    /// <summary>
    /// Holds the port and password. They are loaded in the constructor and written back in
    /// OnFormClosed only when IsDirty.
    /// </summary>
    [XmlFile("level-state-view","LEVEL/state-view.cfg")] private class Settings:XmlSettingsBase
    { [XmlAttribute("port")] public ushort Port { get { return port; } set { Set<ushort>(nameof(Port),ref port,value); } }
      [XmlAttribute("psw")] [DefaultValue("changeme")] public string Password { get { return psw; } set { Set(nameof(Password),ref psw,value); } }
      public Settings() { }
      private ushort port = 3;
      private string psw = "changeme"; }
    /// <summary>
    /// One text slot per STA value. The panes skip null slots, so clearing a slot removes its
    /// lines.
    /// </summary>
    private string[] sta = new string[2];
    /// <summary>
    /// These arrays are sized to MOD.MAX and DEV.MAX. The worker fills them and pmod and pdev read
    /// them.
    /// </summary>
    private string[] mod = new string[4];
    private string[] dev = new string[3];

    /// <summary>
    /// Scratch builder shared by psta, pmod and pdev. Each empties it after use, and all three run
    /// on the UI thread through BeginInvoke.
    /// </summary>
    private StringBuilder sb = new StringBuilder();
    /// <summary>
    /// Assigned once in the constructor and reused by usta, umod, udev and urep for every update.
    /// </summary>
    private Action dsta,dmod,ddev,drep;
    /// <summary>
    /// Each MAX value is the slot count of its array, and Core clears slots 0 to MAX-1.
    /// </summary>
    private enum STA { VER=0,IO=1,MAX=2 }
    private enum MOD { GPSVER=0,GPSSTA=1,GSMVER=2,GSMSTA=3,MAX=4 }
    private enum DEV { CAN=0,FMS=1,AIN=2,MAX=3 }
    private const int S1=400;
    /// <summary>
    /// S2 is the client height set in the constructor.
    /// </summary>
    private const int S2=700;

    Strip tools = new Strip();
    Strip.Button btOpen = new Strip.BoldButton("Connect","Připoj") { Wx = 7, EnTip = "Open/Close the port", CzTip = "Otevři/zavři port" };
    Strip.MonoBox edPort = new Strip.MonoBox() { Text = "3", Wx = 3, EnTip = "Port Number", CzTip = "Číslo portu" };
    Strip.MonoBox edPsw = new Strip.MonoBox() { Text = "changeme", Wx = 6, EnTip = "Password", CzTip = "Heslo" };
    Strip.MonoBox edFwVer = new Strip.MonoBox() { Text = "OFF", Wx = 5, BackColor = Color.LightGray, ReadOnly = true, TextBoxTextAlign = HorizontalAlignment.Center,
      EnTip = "Firmware Version / Link State", CzTip = "Verze firmware / stav připojení" };
    Strip.Button btExport = new Strip.BoldButton("Export Report","Export Reportu") { EnTip = "Export report to CSV file", CzTip = "Exportuj report do CSV souboru" };
    SaveFileDialog dlgSave = new SaveFileDialog();
    FireSplit vmain,main,left;
    TextBox xsta;
    TextBox xmod;
    TextBox xdev;
    ReportView repw;
    readonly ReportView.DBase db = new ReportView.DBase();
    Settings settings;

    /// <summary>
    /// Called from the worker thread. The cast selects the BeginInvoke(Delegate) overload, which
    /// queues the redraw on the UI thread without waiting.
    /// </summary>
    private void usta() { BeginInvoke((Delegate)dsta); }
    private void umod() { BeginInvoke((Delegate)dmod); }
    private void udev() { BeginInvoke((Delegate)ddev); }
    private void urep() { BeginInvoke((Delegate)drep); }
    /// <summary>
    /// Joins the non-null slots, each followed by CRLF. For example, slots {"A", null} give
    /// "A\r\n".
    /// </summary>
    private void psta()
    { for(int i=0;i<sta.Length;i++) if(sta[i]!=null) sb.Append(sta[i]).Append("\r\n");
      xsta.Text = sb.ToString();
      sb.Length = 0; }
    private void pmod()
    { for(int i=0;i<mod.Length;i++) if(mod[i]!=null) sb.Append(mod[i]).Append("\r\n");
      xmod.Text = sb.ToString();
      sb.Length = 0; }
    private void pdev()
    { for(int i=0;i<dev.Length;i++) if(dev[i]!=null) sb.Append(dev[i]).Append("\r\n");
      xdev.Text = sb.ToString();
      sb.Length = 0; }
    /// <summary>
    /// Redraws the report view from every buffer in db.
    /// </summary>
    private void prep()
    { repw.RefreshNodes(db.Values,false);
    }

    internal StateForm()
    { 
      // Loaded before the toolbar is filled, so edPort and edPsw show the saved values.
      settings = XmlSettingsBase.XmlDeserialize<Settings>();
      
      Text = VerStr; ClientSize = new Size(900,S2);
      
      btExport.Alignment = ToolStripItemAlignment.Right;

      dlgSave.DefaultExt = "csv";
      dlgSave.Filter = "CSV File (*.csv)|*.csv";
      
      // vmain splits evenly between main and the report view. Within main, two thirds go to left,
      // which holds xsta and xmod, and the rest to xdev.
      vmain = new FireSplit(true);
      vmain.Weight = 0.5;
      main = new FireSplit();
      main.Weight = 0.6666666666666666;
      left = new FireSplit();
      
      xsta = new TextBox();
      xsta.Multiline = true;
      xsta.Font = MonoFont;
      xsta.Dock = DockStyle.Fill;
      
      xmod = new TextBox();
      xmod.Multiline = true;    
      xmod.Font = MonoFont;      
      xmod.Dock = DockStyle.Fill;

      xdev = new TextBox();
      xdev.Multiline = true;
      xdev.Font = MonoFont;
      xdev.Dock = DockStyle.Fill;

      repw = new ReportView();
      repw.Font = MonoFont;
      repw.Dock = DockStyle.Fill;

      UI.AddItems(tools,new ToolStripItem[] { btExport,btOpen,edPort,edPsw,edFwVer});  
      edPort.Text = settings.Port.ToString();
      edPsw.Text = settings.Password;
      UI.AddControl(left.Panel1,xsta);
      UI.AddControl(left.Panel2,xmod);
      UI.AddControl(main.Panel1,left);
      UI.AddControl(main.Panel2,xdev);
      UI.AddControl(vmain.Panel1,main);
      UI.AddControl(vmain.Panel2,repw);
      UI.AddControls(this,vmain,tools);

      dsta = psta;
      dmod = pmod;
      ddev = pdev;
      drep = prep;

      btExport.Click += xprep;
      btOpen.Click += start;
    }
    
    protected override void OnFormClosed(FormClosedEventArgs e)
    { if(settings.IsDirty) { settings.XmlSerialize(); }
      base.OnFormClosed(e);
    }

    private void xprep(object sender,EventArgs e)
    { var r = dlgSave.ShowDialog();
      if(r!=System.Windows.Forms.DialogResult.OK)
        return;
      // The StreamWriter in export closes the stream when it is disposed, and this using then
      // disposes the same stream.
      using(var file=dlgSave.OpenFile()) export(file);
    }
    /// <summary>
    /// Writes the reports held in db as CSV, one line per record.
    /// </summary>
    internal void export(Stream file)
    {
      var sb = new StringBuilder();
      using(var wr=new StreamWriter(file))
      { wr.WriteLine("dev;type;time;data;raw");
        foreach(ReportView.Buffer buf in db.Values)
        { var recs = buf.TopRecords;
          // Records are written from the last index of TopRecords to the first.
          for(int i=recs.Length-1;i>=0;i--)
          { var rec = recs[i];
            // For example, devid 42 and type 5 start the line with "0000042;  5;", followed by the
            // time and the quoted escaped data.
            wr.Write("{0:D7};{1,3:D};{2:yyyy-MM-dd HH:mm:ss};\"{3}\";",buf.devid,(byte)rec.type,rec.time,rec.Data.Escape('x',sb));
            // The raw column holds the bytes from hdrlen2 onward as two-digit upper hex. For
            // example, 0x0A,0xFF gives "0AFF", and the column is empty when hdrlen2 is at or past
            // the end.
            for(int j=rec.hdrlen2;j<rec.data.Length;j++) wr.Write("{0:X2}",rec.data[j]);
            wr.WriteLine(); } } }
    }

    [STAThread] static void Main() { UI.Init(false); UI.Run(new StateForm()); }

    internal Task task;
    internal void start(object s,EventArgs a)
    { bool open = btOpen.EnText == "Connect";
      // Runs in both cases, so opening always drops any earlier task and link first.
      stop();
      if(!open) return;
      try
      { ushort port;
        // With an unparsable port nothing is opened. The button still reads Connect because stop
        // already reset it.
        if(!ushort.TryParse(edPort.Text,out port))
        { edPort.Focus();
          edPort.SelectAll();
          return;
        }
        settings.Port = port;
        settings.Password = edPsw.Text;
        link = new Link.Com() { LocalPort = port, SecurityProvider = new LevelSecurity(edPsw.Text,PROTOCOL.Packet) };
        edFwVer.Text = "OFF";
        // A red OFF means opened but not yet linked.
        edFwVer.BackColor = Color.Red;
        link.On += linkOn;
        link.Off += linkOff;
        // The task is created and started before link.Open, so it already exists when the link
        // comes up. linkOn ignores events while task is null.
        task = new Task(this);
        task.Start(this,EventArgs.Empty);
        link.Open();
        btOpen.EnText = "Close";
        btOpen.CzText = "Odpoj";
      }
      catch(Exception ex) { MessageBox.Show(ex.GetLongMessage(),"Open Exception",MessageBoxButtons.OK,MessageBoxIcon.Stop); }
    
    }
    internal void stop()
    { if(task!=null) { task.Dispose(); task = null; }
      if(link!=null) { link.Close(); link = null; }
      btOpen.EnText = "Connect";
      btOpen.CzText = "Připoj";
      edFwVer.Text = "OFF";
      edFwVer.BackColor = Color.LightGray;
    }

    internal Link.Com link;
    /// <summary>
    /// Also queued by Process when a new version arrives. The box turns green with the firmware
    /// version then, and shows a red ON while no version is known.
    /// </summary>
    internal void linkOn(object sender,EventArgs e)
    { if(task==null) return;
      var ver = task.ver;
      if(ver ==null) { edFwVer.Text = "ON"; edFwVer.BackColor = Color.Red; }
      else { edFwVer.Text = ver.FirmVerStr(); edFwVer.BackColor = Color.LightGreen; }       
    }
    private void linkOff(object sender,EventArgs e)
    { edFwVer.Text = "OFF";
      // Grey means the user closed the port, and red means the link dropped while it was still
      // open.
      edFwVer.BackColor = btOpen.EnText=="Connect"?Color.LightGray:Color.Red;
      // This makes Core leave its polling loop and redo the handshake.
      if(task!=null) task.restart = true;
    }

    internal partial class Task:Transmitter.Closing
    { private StateForm m;
      /// <summary>
      /// Set by linkOff and by Process on a new version. Core clears it after a successful
      /// handshake and checks it between requests.
      /// </summary>
      internal bool restart;
      /// <summary>
      /// The last Versions payload. Core sets it to null before each handshake.
      /// </summary>
      internal Versions ver;
      /// <summary>
      /// Start time of the current polling round, used for the throttle.
      /// </summary>
      private DateTime round;
      /// <summary>
      /// Sets a minimum of one third of a second per polling round.
      /// </summary>
      private static TimeSpan minspan = TimeSpan.FromTicks(TimeSpan.TicksPerSecond/3);
      private StringBuilder sb = new StringBuilder();
      protected override void Process(object s,Packet pkt)
      { if(pkt.Link.IsLocal)
        { var txt = pkt as TxtPacket;
          // A single 0x80 byte framed by newlines on a local link gets a reply of "atz".
          if(txt!=null && txt.Data.Length==1 && txt.Data[0]==0x80 && txt.nlBefore && txt.nlAfter)
            pkt.Link.Send(new TxtPacket("atz") { nlBefore = true }); }
        var ver = pkt.Payload as Versions;
        if(ver!=null)
        { if(this.ver==null
            || pkt.DeviceId != this.ver.Packet.DeviceId
            || ver.fwmajor!=this.ver.fwmajor || ver.fwminor!=this.ver.fwminor || ver.fwbeta!=this.ver.fwbeta)
          { DeviceId = pkt.DeviceId;
            this.ver = ver;
            restart = true;
            m.BeginInvoke(new EventHandler(m.linkOn),this,EventArgs.Empty); }
          this.ver = ver;
          // HW uses decimal below ptid 192 and hex from 192 up. For example, ptid 17 gives "17"
          // and ptid 200 gives "C8".
          m.sta[(int)STA.VER] = STR.Invariant("DID:  {0:D8}\r\nFW:   {1}\r\n"
            + ((byte)ver.ptid<192 ? "HW:   {2:D2}/{3:D4}.{4:D2}\r\n" : "HW:   {2:X2}/{3:D4}.{4:D2}\r\n")
            + "BOOT: {5:D}.{6:D2}\r\n",
            devid,ver.FirmVerStr(),ver.ptid,ver.hwmajor,ver.hwminor,ver.bootmajor,ver.bootminor);
          m.usta();
          if(ver.v4)
          { if(ver.gpsHw!=0)
              m.mod[(int)MOD.GPSVER] = STR.Invariant(ver.gpsEx==0 ? "GPS:  {0:D}.{1:D2}/{2:D}.{3:D2}" : "GPS:  {0:D}.{1:D2}/{2:D}.{3:D2}/{4:D}.{5:D2}",
                ver.gpsSw>>8,ver.gpsSw&255,ver.gpsHw>>8,ver.gpsHw&255,ver.gpsEx>>8,ver.gpsEx&255);
            if(!STR.IsEmptyOrNull(ver.gmi))
              m.mod[(int)MOD.GSMVER] = STR.Invariant("GSM:  {0} {1} {2}",ver.gmi,ver.gmm,ver.gmr);
            m.umod(); } }
        // The packet is then handled by the base class as well.
        base.Process(s,pkt); }
  
      protected override void Core()
      { while(!IsDisposed)
        { while(!link.IsOn) { Thread.Sleep(1000); if(IsDisposed) return; }
          ver = null;
          // All panes are cleared before each handshake, so stale values do not survive a
          // reconnect.
          for(int i=0;i<(int)STA.MAX;i++) m.sta[i]=null;
          for(int i=0;i<(int)MOD.MAX;i++) m.mod[i]=null;
          for(int i=0;i<(int)DEV.MAX;i++) m.dev[i]=null;
          SetAccess();
          Send(SERVICE.version);
          // Without a version reply, the outer loop waits and retries the handshake.
          if(ver!=null)
          { restart = false;
            round = DateTime.UtcNow;
            while(!IsDisposed)
            { if(restart) break;
              var st = PacketUtils.GetPayload(Send(SERVICE.status)) as Status;
              if(st!=null)
              { string gsm = st.gsm switch { 0=>"off", 1=>"ready", 2=>"ring", 3=>"dialing", 4=>"connected", _=>STR.ToInvariantString(st.gsm) };
                string sim = st.sim switch { 0=>"unk", 1=>"none", 2=>"ok", 3=>"PIN", 4=>"PIN2", 5=>"PUK", 6=>"ERR", 7=>"PIC1", _=>STR.ToInvariantString(st.sim) };
                string reg = st.reg switch { 0=>"none", 1=>"home", 2=>"srch", 3=>"deni", 4=>"errr", 5=>"roam", _=>STR.ToInvariantString(st.reg) };
                string gprs = st.gprs switch { 0=>"off", 1=>"attach", 2=>"online", _=>STR.ToInvariantString(st.gprs) };
                m.mod[(int)MOD.GSMSTA] = STR.Invariant("state:  {0,-6}  sim: {1}\r\nreg:    {2,-6}  sig: {3,2} BTS:{4:X4}\r\ngprs:   {5,-6}  lim: {6,6:D}\r\n",
                  gsm,sim,reg,st.sig,st.bts,gprs,st.bytes);
                m.umod(); }
              if(restart) break;
              var io = PacketUtils.GetPayload(Send(SERVICE.getIO)) as IoState;
              if(io!=null)
              { m.sta[(int)STA.IO] = STR.Invariant("IO:   {0:D}{1:D}{2:D}{3:D}{4:D}-{5:D}{6:D}-{7:D}\r\nHW:   {8:D}{9:D}{10:D}{11:D}{12:D}-{13:D}{14:D}-{15:D}\r\n",
                  io.io&1,io.io>>1&1,io.io>>2&1,io.io>>3&1,io.io>>4&1,io.io>>5&1,io.io>>6&1,io.io>>7&1,
                  io.hw&1,io.hw>>1&1,io.hw>>2&1,io.hw>>3&1,io.hw>>4&1,io.hw>>5&1,io.hw>>6&1,io.hw>>7&1);
                m.usta(); }
              if(restart) break;
              var gps = PacketUtils.GetPayload(Send(SERVICE.getGps)) as GPS;
              if(gps!=null)
              { m.mod[(int)MOD.GPSSTA] = !gps.valid ? "pos:    N/A\r\n" : STR.Invariant("time:   {0:yyyy-MM-dd HH:mm:ss}\r\npos:    {1:F6}° {2:F6}°\r\nalt:    {3,4:0} m ({4,4:0} m)\r\nspeed:  {5,5:F1} km/h course: {6,2:0}°\r\nfix:    {7} sat: {8} hdop: {9,4:F2}\r\n",
                  gps.time,gps.lat,gps.lon,gps.alt,gps.geo,gps.speed,gps.course,gps.fix,gps.sat,gps.hdop);
                m.umod(); }
              if(restart) break;
              var ai = PacketUtils.GetPayload(Send(SERVICE.getAIN)) as AnalogValues;
              if(ai!=null)
              { for(int i=0;i<ai.ains.Length;i++)
                { if(i>0) sb.Append((i&1)==0?"\r\n":"    ");
                  STR.add(sb,"A{0:D2}={1,9:G6}",i,ai.ains[i]); }
                sb.Append("\r\n");
                m.dev[(int)DEV.AIN] = sb.ToString();
                sb.Length = 0;
                m.udev(); }
              if(restart) break;
              var can = PacketUtils.GetPayload(Send(SERVICE.canState)) as CanState;
              if(can!=null)
              { m.dev[(int)DEV.CAN] = STR.Invariant("CAN:  {0} @ {1}",
                  (can.mode&1u)==0u ? "DIS" : (can.mode&4u)!=0u ? "ABM" : "ENA",
                  can.rate==3u ? "500 kbps" : can.rate==2u ? "250 kbps" : can.rate==1u ? "100 kbps" : STR.ToInvariantString(can.rate));
                // The FMS block is shown only when mode&5 equals 1, meaning bit 0 is set and bit 2
                // is clear; otherwise the slot is empty. 0.001953125 is 1/512, and speed uses the
                // high byte.
                m.dev[(int)DEV.FMS] = (can.mode&5u)!=1u ? "" : STR.Invariant("tacho:  {0,10:F3} km (rx: {1:X2}/{2:X2}/{3:X2})\r\nfuel:   {4,10:F3} L ({5,2:D}/{6,4:F1})\r\negine:  {7,6:F0} rpm; speed: {8,3:D} km/h\r\nclutch: {9:D} brake={10:D} p.brake={11:D} tempo={12:D}\r\npedal: {13,3:F0}% load: {14,3:D}% cool: {15,3:D}°C\r\nbrake: {19,3:F0}% hours: {18:F2}\r\nweight: {20,5:D} kg gear: {21:D}\r\nfrate:  {16:F1} L/h; fecon: {17:F2} km/L\r\n",
                  can.tacho*0.001,can.lastTacho,can.lastFuelC,can.lastFuelL,can.fuelc*0.001,can.fuell,can.fuell*0.4,
                  FireMath.xmul(can.erpm,0.125,(ushort)65534),can.speed>>8,can.clutch,can.isbrake,can.pbrake,can.tempo,
                  can.pedal*0.4,can.load,can.ectemp-40,can.frate*0.05,can.fecon*0.001953125,can.hours*0.05,can.brake*0.4,can.weight*10,can.gear);
                m.udev(); }
              if(restart) break;
              var rep = PacketUtils.GetPayload(Send(SERVICE.llInfo)) as ReportState;
              // Up to eight requests of at most 512 bytes each are made per round, within the
              // device range rep.begin to rep.end.
              if(rep!=null) { for(int i=8;i>0;i--)
                              { var b = m.db[devid];
                                const uint bulksize = 512;
                                uint topoff = b.EndOffset;
                                // A buffer end below rep.begin is raised to rep.begin.
                                if(topoff < rep.begin) { topoff = rep.begin; }
                                if(topoff < rep.end)
                                { uint len = Math.Min(rep.end - topoff,bulksize);
                                  var rrq = new ReportRequest(rep.end-len,rep.end);
                                  var bulk = PacketUtils.GetPayload(Send(rrq)) as ReportBulk;
                                  // A missing reply ends this batch until the next round.
                                  if(bulk==null) break;
                                  b.Add(bulk,rep);
                                  m.urep(); }
                                else
                                { uint botoff = b.TopStart;
                                  // At or below rep.begin there is nothing older to fetch.
                                  if(botoff <= rep.begin) break;
                                  // A compact buffer has no block below its top: the gap reaches down to rep.begin.
                                  uint gapoff = b.IsCompact ? rep.begin : Math.Max(rep.begin,b.TopGapOff);
                                  uint len = Math.Min(botoff - gapoff,bulksize);
                                  var rrq = new ReportRequest(botoff-len,botoff);
                                  var bulk = PacketUtils.GetPayload(Send(rrq)) as ReportBulk;
                                  if(bulk==null) break;
                                  b.Add(bulk,rep);
                                  m.urep(); }}}
              if(restart) break;
              var now = DateTime.UtcNow;
              // For example, a 100 ms round sleeps about 233 ms, and a round of a third of a
              // second or longer does not sleep.
              var sleep = minspan - (now-round);
              if(sleep>TimeSpan.Zero) Thread.Sleep(sleep);
              round = DateTime.UtcNow;
              if(restart) break;
              // The version request in each round lets Process detect a device or firmware change.
              Send(SERVICE.version); } } }
      }

      protected override void Finish(Exception x)
      { if(x == null || IsDisposed) return;
        m.BeginInvoke(new Action(m.stop));
      }

    }

  }
}
