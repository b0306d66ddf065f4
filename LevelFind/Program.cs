/*
 * Scans serial ports for connected units and logs each one's version reply. Loading the form
 * starts a search right away by calling RestartClick. That search runs on a background thread and
 * probes one port at a time, waiting for each MyTx to finish before moving to the next. When all
 * ports are done, the Restart button is enabled again on the UI thread.
 */
using Solvario;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Level {
	class LevelFindForm:FireForm {
		[STAThread]
		static void Main() {
			UI.Init(compatibleTextRendering:false);
			UI.Run(new LevelFindForm());
		}
		DebugLog log = new DebugLog { Dock = DockStyle.Fill, Font = MonoFont };
		Button btRestart = new Button { Text = "Restart", Dock = DockStyle.Top };
		Button btExit = new Button { Text = "Exit", Dock = DockStyle.Bottom };
		Thread main;

		LevelSecurity lsec = new LevelSecurity("<device-password>",PROTOCOL.Packet);

		internal LevelFindForm() {
			EnText = "Level COM/USB Unit Finder";
			CzText = "Level COM/USB Prohledávač";
			UI.AddControls(this, log, btRestart, btExit);
			btRestart.Click += RestartClick;
			btExit.Click += ExitClick;
		}
		protected override void OnLoad(EventArgs e) {
			RestartClick(this,EventArgs.Empty);
			base.OnLoad(e);
		}
		void ExitClick(object sender,EventArgs e) {
			Close();
		}
		void RestartClick(object sender,EventArgs e) {
			log.Clear();
			// Restart stays disabled while a search runs, so only one search thread exists at a
			// time; finished re-enables it.
			btRestart.Enabled = false;
			main = new Thread(search) { Name="Search",IsBackground=true };
			main.Start();
		}


		private void finished() {
			btRestart.Enabled = true;
		}

		private void search() {
			if(WinApi.WinVer==WinVer.Unix) {
				// On Unix, only /dev/ttyACM0 to /dev/ttyACM19 are checked, and only the ones that
				// exist are probed.
				for(int N=0;N<20;N++) {
					if(!System.IO.File.Exists("/dev/ttyACM"+N))
						continue;
					try {
						new MyTx(log,new Link.Com(new ComStream(N+20)) { SecurityProvider=lsec }).Join();
					} catch {

					}
				}
			} else {
				foreach(string N in System.IO.Ports.SerialPort.GetPortNames()) {
					try {
						// Drops the first three characters of the port name, so "COM7" gives 7.
						// Any exception only skips that port.
						new MyTx(log,new Link.Com(new ComStream(int.Parse(N.Substring(3)))) { SecurityProvider=lsec }).Join();
					} catch {

					}
				}
			}
			// search runs off the UI thread, so finished is marshalled back to the form.
			BeginInvoke(new Action(finished));
		}


		class MyTx:Transmitter.Closing {
			DebugLog log;
			internal MyTx(DebugLog log,Link.Com link) {
				this.log=log;
				Link=link;
				Start(this,EventArgs.Empty);
			}
			protected override void Core() {
				Packet pck=Send(SERVICE.version);
				if(pck!=null) {
					// After a denial, SetAccess is called and the request is tried once more. If
					// the retry gets no reply, the denied packet is kept and logged as access
					// denied.
					if(pck.ConfCode==PacketCode.Denied) {
						SetAccess();
						Packet pk2=Send(SERVICE.version);
						if(pk2!=null)
							pck=pk2;
					}
					if(pck.Payload is Versions v)
						log.Push(Color.Blue,"COM{0,-2:D} HW {2:D4}.{3:D2} FW {1}\r\n",((Link.Com)Link).LocalPort,v.FirmVerStr(),v.hwmajor,v.hwminor);
					else {
						if(pck.ConfCode==PacketCode.Denied) {
							log.Push(Color.Black,Lang.cz ? "COM{0,-2:D} - Přístup odepřen\r\n" : "COM{0,-2:D} - Access denied\r\n",((Link.Com)Link).LocalPort);
						} else {
							log.Push(Color.Black,Lang.cz ? "COM{0,-2:D} - Neznámá odpověď: {1:D} {2}\r\n" : "COM{0,-2:D} - Unknown answer: {1:D} {2}\r\n",((Link.Com)Link).LocalPort,pck.ConfCode,pck.ServiceName);
						}
					}
				} else
					log.Push(Color.Red,Lang.cz ? "COM{0,-2:D} - Neodpovídá\r\n" : "COM{0,-2:D} - Not responding\r\n",((Link.Com)Link).LocalPort);
				// The link is closed after each probe, so the port is released before the next one
				// is tried.
				Link.Close();
				Link=null;
			}
		}



	}
}
