/*
 * Runs a Windows Forms window that switches between three full-size panels: a connection list, a
 * loading panel and the configuration view. When the connection panel raises Connect, the list is
 * hidden, the loading panel is shown and a Task is started for that connection. Loaded then gives
 * the task and the received D7 configuration to the view, and Restart disposes the task and
 * returns to the list. The list and its editor share one Con.List taken from the settings: the
 * list mirrors it as buttons, and the editor validates, creates or alters its entries. Settings
 * are saved when the window closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.Serialization;
using Solvario;

namespace Level
{
	partial class D7
	{
		public partial class App: ExecForm, IView, IEnumerable<IView>, IEnumerable
		{

			#region Members

			ConsPanel cons;
			LoadPanel load;
			/// <summary>
			/// The task for the current connection, null while the connection list is shown;
			/// disposed on Restart and on close, and handed to the view as its receiver once
			/// loading ends.
			/// </summary>
			Task task;

			#endregion

			#region Startup

			/// <summary>
			/// Windows Forms needs a single-threaded apartment on the UI thread.
			/// </summary>
			[STAThread]
			public static void Main(string[] args)
			{
				UI.Init(false);
				UI.Run(new App());
			}

			#endregion

			#region Settings

			/// <summary>
			/// Field initializers run before the constructor body, so Connections is already loaded
			/// when the constructor builds ConsPanel.
			/// </summary>
			Settings settings = XmlSettingsBase.XmlDeserialize<Settings>();

			#endregion

			#region Constructor

			public App(): base(new MyExecView())
			{
				// The view starts hidden, so the connection panel is the first thing shown.
				view.Visible = false;
				UI.AddControls(this,
					cons = new ConsPanel(settings.Connections),
					load = new LoadPanel { Visible = false }
				);
				cons.MouseDown += ViewMouseDown; load.MouseDown += ViewMouseDown;
				cons.MouseMove += ViewMouseMove; load.MouseMove += ViewMouseMove;
				cons.MouseUp   += ViewMouseUp;   load.MouseUp   += ViewMouseUp;
				cons.Exit      += Exit;
				cons.Connect   += Connect;
				load.Exit      += Exit;
				load.Main      += Restart;
				// Swaps the view's Main handler, so leaving the view goes back to the connection
				// list through Restart instead of calling Exit; removing a handler that was never
				// added does nothing.
				view.Main  -= Exit;
				view.Main  += Restart;
			}

			#endregion

			#region Form

			protected override void OnClosed(EventArgs e)
			{
				// The task is disposed before the settings are written and before base close
				// handling runs.
				if (task != null)
					task.Dispose();
				settings.XmlSerializeDirty();
				base.OnClosed(e);
			}

			protected override void OnLayout(LayoutEventArgs levent)
			{
				var size = ClientSize;
				// OnLayout can run before the constructor has assigned these fields, so each check
				// stops at the first panel not yet created. All panels fill the whole client area,
				// and only visibility decides which one is seen.
				if (view == null) return;
				view.SetBounds(0, 0, size.Width, size.Height);
				if (cons == null) return;
				cons.SetBounds(0, 0, size.Width, size.Height);
				if (load == null) return;
				load.SetBounds(0, 0, size.Width, size.Height);
			}

			void IView.OnStylesChanged(string what)
			{
				// Applies the new default font and passes the change to both panels before
				// repainting.
				Font = Styles.DefFont;
				cons.OnStylesChanged(what);
				load.OnStylesChanged(what);
				Refresh();
			}

			protected void Restart(object sender, EventArgs e)
			{
				if (task != null)
					task.Dispose();
				// The cast picks which SetReceiver overload gets the null. The same expression
				// clears task after disposal, so a later Restart or close does not dispose it
				// again.
				view.SetReceiver((OnlineReceiver)(task = null));
				// Clearing the configuration and hiding the view and loader leaves only the
				// connection panel visible.
				view.Configuration = null;
				view.Visible = false;
				load.Visible = false;
				cons.Visible = true;
			}

			#endregion

			#region Connection

			protected void Connect(Con con)
			{
				cons.Visible = false;
				// Log lines from an earlier attempt are removed before the loading panel appears.
				load.log.Clear();
				load.Visible = true;
				// The task gets the form and the chosen connection; the view stays hidden until
				// Loaded runs.
				task = new Task(this, con);
			}

			protected void Loaded(D7 cfg)
			{
				// Ends the loading step. The receiver is set before the configuration is assigned,
				// and then the view replaces the loading panel.
				load.Visible = false;
				view.SetReceiver(task);
				view.Configuration = cfg;
				view.Visible = true;
			}

			#endregion

			/// <summary>
			/// A button for one connection. Its text follows the connection's name through
			/// NameChanged, and the click handler passed by the list is attached once.
			/// </summary>
			public class ConBtn: ViewButtonBase
			{

				public readonly Con con;

				public ConBtn(Con con, EventHandler click)
				: base()
				{
					Text = (this.con = con).Name;
					con.NameChanged += NameChanged;
					Click += click;
				}

				void NameChanged(object sender, EventArgs e)
					{ Text = con.Name; }

			}

			/// <summary>
			/// Keeps one ConBtn per connection in Controls, in the same order as the Con.List, so
			/// list indices and control indices can be used for each other.
			/// </summary>
			public class ConList: Scroller
			{

				protected Con.List cons;

				public ConList(Con.List list, EventHandler bclick): base()
				{
					cons = list;
					this.bclick = bclick;
					list.ListChanged += ConsChanged;
					// Null args send ConsChanged into the Reset branch, which builds the initial
					// buttons.
					ConsChanged(this, null);
				}

				/// <summary>
				/// Yields null when the control at idx is not a ConBtn; an index outside Controls
				/// throws.
				/// </summary>
				public ConBtn this[int idx] { get { return Controls[idx] as ConBtn; } }

				/// <summary>
				/// Holds the click handlers given to each new button. Delegates are immutable, so a
				/// new button gets only the handlers subscribed so far; ButtonClick therefore also
				/// updates the buttons already present.
				/// </summary>
				private event EventHandler bclick;
				public event EventHandler ButtonClick {
					add {
						bclick += value;
						foreach (var c in Controls)
							(c as Control).Click += value;
					}
					remove {
						bclick -= value;
						foreach (var c in Controls)
							(c as Control).Click -= value;
					}
				}

				private void ConsChanged(object sender, ListChangedEventArgs e)
				{
					// Null args give 0, which is ListChangedType.Reset. Change types not listed
					// here leave the buttons as they are.
					switch (e?.ListChangedType ?? 0) {
					case ListChangedType.ItemAdded:
						// The button goes to the same index the connection got, keeping both
						// sequences aligned.
						ListUtil.Insert(Controls, e.NewIndex, new ConBtn(cons[e.NewIndex], bclick));
						break;
					case ListChangedType.ItemDeleted:
						// For a deletion, the removed position is reported in NewIndex.
						Controls.RemoveAt(e.NewIndex);
						break;
					case ListChangedType.ItemMoved:
						ListUtil.Move(Controls, e.OldIndex, e.NewIndex);
						break;
					case ListChangedType.ItemChanged:
						// A morphed connection replaced the old one, so its button is replaced too.
						if (this[e.NewIndex].con != cons[e.NewIndex]) Controls.ReplaceAt(e.NewIndex, new ConBtn(cons[e.NewIndex], bclick));
						break;
					case ListChangedType.Reset:
						// Layout is suspended while all buttons are rebuilt, so the scroller lays
						// out once at ResumeLayout.
						SuspendLayout();
						Controls.Clear();
						foreach (var c in cons)
							Controls.Add(new ConBtn(c, bclick));
						ResumeLayout();
						break;
					}
				}

			}

			/// <summary>
			/// Editor for one connection. With Connection null it creates a new Con; otherwise it
			/// edits or morphs the assigned one, and it reports the result through Done. The
			/// checked type button decides which fields are shown, validated and laid out.
			/// </summary>
			public class ConAttrs: Scroller, ILangAware
			{

				protected Con con;
				protected Con.List cons;
				public event Action<Con> Done;

				protected ViewLabelBase lbName = new ViewLabelBase();
				protected EditBox edName = new EditBox();
				protected ViewButtonBase btServer = new ViewButtonBase { Text = "Server" };
				protected ViewButtonBase btUsb = new ViewButtonBase { Text = "USB" };
				protected ViewButtonBase btTcp = new ViewButtonBase { Text = "TCP" };
				protected ViewButtonBase btUdp = new ViewButtonBase { Text = "UDP" };
				protected ViewLabelBase lbUser = new ViewLabelBase();
				protected EditBox edUser = new EditBox();
				protected ViewLabelBase lbPass = new ViewLabelBase();
				protected EditBox edPass = new EditBox();
				protected ViewLabelBase lbDevId = new ViewLabelBase();
				protected EditBox edDevId = new EditBox();
				protected ViewLabelBase lbAddress = new ViewLabelBase { Visible = false };
				protected EditBox edAddress = new EditBox { Visible = false };
				protected ViewLabelBase lbKey = new ViewLabelBase { Visible = false };
				protected EditBox edKey = new EditBox { Visible = false };
				protected ViewLabelBase lbPort = new ViewLabelBase { Visible = false };
				protected EditBox edPort = new EditBox { Visible = false };
				protected ViewButtonBase btCreate = new ViewButtonBase();
				protected ViewButtonBase btDelete = new ViewButtonBase { Visible = false };

				public ConAttrs(Con.List cons, Action<Con> done): base()
				{
					this.cons = cons;
					Done = done;
					SuspendLayout();
					// Fills the label texts once before the controls are added.
					OnLangChanged(this, EventArgs.Empty);
					// Server is the default type, and NextRadio links the four type buttons into a
					// closed ring: Server, USB, TCP, UDP and back to Server.
					btServer.Checked = true;
					btServer.NextRadio = btUsb;
					btUsb.NextRadio = btTcp;
					btTcp.NextRadio = btUdp;
					btUdp.NextRadio = btServer;
					UI.AddControls(this, lbName, edName, btServer, btUsb, btTcp, btUdp,
						lbUser, edUser, lbPass, edPass, lbDevId, edDevId,
						lbAddress, edAddress, lbKey, edKey, lbPort, edPort,
						btCreate, btDelete
					);
					EventHandler ev = TypeClick;
					btServer.Click += ev;
					btUsb.Click += ev;
					btTcp.Click += ev;
					btUdp.Click += ev;
					btCreate.Click += CreateClick;
					btDelete.Click += DeleteClick;
					ResumeLayout();
				}

				#region ILangAware

				bool ILangAware.LangRecursiveNotify
					{ get { return false; } }

				public virtual void OnLangChanged(object sender, EventArgs e)
				{
					lbName.Text = Lang.cz ? "Název spojení:" : "Connection Name:";
					lbUser.Text = Lang.cz ? "Uživatelské jméno:" : "User Name:";
					lbPass.Text = Lang.cz ? "Heslo:" : "Password:";
					lbDevId.Text = Lang.cz ? "Výrobní číslo:" : "Device ID:";
					lbAddress.Text = Lang.cz ? "IP Adresa : TCP Port:" : "IP Address : TCP Port:";
					lbKey.Text = Lang.cz ? "Šifrovací klíč:" : "Cipher Key:";
					// The port label depends on the type: USB uses a COM port and UDP a UDP port.
					// This text has no Czech variant.
					lbPort.Text = btUsb.Checked ? "COM Port:" : "UDP Port:";
					// Shows Create when no connection is being edited and Save when one is.
					btCreate.Text = con == null ? Lang.cz ? "Přidej" : "Create" : Lang.cz ? "Ulož" : "Save";
					btDelete.Text = Lang.cz ? "Smaž" : "Delete";
				}

				#endregion

				#region Layout

				/// <summary>
				/// Runs on each type change and after Connection is set. It shows only the fields
				/// of the checked type, refreshes the texts that depend on type and con, and lays
				/// out once.
				/// </summary>
				private void TypeClick(object sender, EventArgs e)
				{
					SuspendLayout();
					UpdateRange();
					bool server = btServer.Checked;
					bool tcp = btTcp.Checked;
					bool udp = btUdp.Checked;
					// The port field serves both USB and UDP; the password field stays visible for
					// every type.
					bool port = udp || btUsb.Checked;
					lbUser.Visible = server;
					edUser.Visible = server;
					lbDevId.Visible = server;
					edDevId.Visible = server;
					lbAddress.Visible = tcp;
					edAddress.Visible = tcp;
					lbKey.Visible = udp;
					edKey.Visible = udp;
					lbPort.Visible = port;
					edPort.Visible = port;
					// Runs again so the port label and the Create/Save text match the current type
					// and con.
					OnLangChanged(this, EventArgs.Empty);
					// ResumeLayout(false) skips the pending layout, and PerformLayout then runs it
					// once, after all visibilities are set.
					ResumeLayout(false);
					PerformLayout();
				}

				#endregion

				private void DeleteClick(object sender, EventArgs e)
				{
					// Only an edited connection can be deleted. The entry is removed from the
					// list, Done receives null, and the editor drops back to create mode.
					if (con == null) return;
					SuspendLayout();
					btDelete.Visible = false;
					cons.Remove(con);
					Done(con = null);
					ResumeLayout(false);
					PerformLayout();
				}

				#region Values

				public Con Connection {
					get { return con; }
					set {
						// Assigning the same instance again returns early, so the fields are not
						// reloaded.
						if (ReferenceEquals(con, value)) return;
						con = value;
						// Assigning null leaves the edit boxes' text as it was; only the delete
						// button and the type-dependent fields are updated.
						if (con != null) {
							edName.Text = con.Name;
							switch (con.Type) {
							case Con.T.Server:
								btServer.Checked = true;
								var server = (Con.Server)con;
								edUser.Text = server.UserName;
								edPass.Text = server.Password;
								edDevId.Text = STR.ToInvariantString(server.DeviceId);
								break;
							case Con.T.USB:
								btUsb.Checked = true;
								var usb = (Con.Usb)con;
								edPass.Text = usb.Password;
								edPort.Text = STR.ToInvariantString(usb.Port);
								break;
							case Con.T.TCP:
								btTcp.Checked = true;
								var tcp = (Con.Tcp)con;
								edPass.Text = tcp.Password;
								edAddress.Text = tcp.Address;
								break;
							case Con.T.UDP:
								btUdp.Checked = true;
								var udp = (Con.Udp)con;
								edPass.Text = udp.Password;
								// The key box is filled only for AES; any other protocol shows an
								// empty key.
								edKey.Text = udp.Protocol == PROTOCOL.AES ? udp.Key.ToString() : "";
								edPort.Text = STR.ToInvariantString(udp.Port);
								break;
							}
						}
						btDelete.Visible = con != null;
						TypeClick(this, EventArgs.Empty);
					}
				}

				private void CreateClick(object sender, EventArgs e)
				{
                    // Checks the fields of the checked type in order. The first invalid field gets
                    // focus, and the method returns without calling Done. On success it either
                    // builds a new connection when con is null, or morphs the edited one into the
                    // checked type and overwrites its fields.
                    if (edName.TextLength == 0)  { edName.Focus(); return; }
					if (btServer.Checked) {
                        if (edUser.TextLength == 0)     { edUser.Focus(); return; }
                        if (edPass.TextLength == 0)     { edPass.Focus(); return; }
                        uint devId;
                        // The device ID must parse as an unsigned integer from 7560000 to 7999999
                        // inclusive; 7559999 and 8000000 are both rejected.
                        if (edDevId.TextLength == 0 ||
                            !uint.TryParse(edDevId.Text, NumberStyles.Integer, Lang.XxInfo, out devId) ||
                            devId < 7560000 || devId > 7999999
                        )    { edDevId.Focus(); return; }
						if (con == null)
							Done(new Con.Server(edName.Text, edUser.Text, edPass.Text, devId));
						else {
							// The result of Morph is cast to the checked type, and all of its
							// fields are rewritten from the form.
							var server = (Con.Server)con.Morph(Con.T.Server);
                            server.Name = edName.Text;
							server.UserName = edUser.Text;
							server.Password = edPass.Text;
							server.DeviceId = devId;
							Done(server);
						}
					} else if (btUsb.Checked) {
                        if (edPass.TextLength == 0)     { edPass.Focus(); return; }
                        byte port;
                        // The COM port must be 1 to 99. Inputs of 0 and 100 fail the range check,
                        // and 300 fails to parse as a byte.
                        if (edPort.TextLength == 0 ||
                            !byte.TryParse(edPort.Text, NumberStyles.Integer, Lang.XxInfo, out port) ||
                            port == 0 || port > 99
                        )    { edPort.Focus(); return; }
						if (con == null)
							Done(new Con.Usb(edName.Text, edPass.Text, port));
						else {
							var usb = (Con.Usb)con.Morph(Con.T.USB);
                            usb.Name = edName.Text;
							usb.Password = edPass.Text;
							usb.Port = port;
							Done(usb);
						}
					} else if (btTcp.Checked) {
                        if (edPass.TextLength == 0)     { edPass.Focus(); return; }
                        if (edAddress.TextLength == 0 || edAddress.Text.Split(':').Length != 2)
                                                        { edAddress.Focus(); return; }
						if (con == null)
							Done(new Con.Tcp(edName.Text, edPass.Text, edAddress.Text));
						else {
							var tcp = (Con.Tcp)con.Morph(Con.T.TCP);
                            tcp.Name = edName.Text;
							tcp.Password = edPass.Text;
							tcp.Address = edAddress.Text;
							Done(tcp);
						}
					} else if (btUdp.Checked) {
                        // UDP needs either a password or a key; one of them alone is enough.
                        if (edPass.TextLength == 0 && edKey.TextLength == 0) { edPass.Focus(); return; }
						Key128 key = Key128.Empty;
						if (edKey.TextLength > 0) {
							// A key text that Key128 cannot parse throws, and focus moves to the
							// key box.
							try { key = new Key128(edKey.Text); }
							catch { edKey.Focus(); return; }
						}
                        ushort port;
                        // Any port from 1 to 65535 passes; 0 and values too large for ushort fail.
                        if (edPort.TextLength == 0 ||
                            !ushort.TryParse(edPort.Text, NumberStyles.Integer, Lang.XxInfo, out port) ||
                            port == 0
                        )    { edPort.Focus(); return; }
						if (con == null)
							Done(edKey.TextLength == 0
								? new Con.Udp(edName.Text, edPass.Text, port)
								: new Con.Udp(edName.Text, edPass.Text, key, port)
							);
						else {
							var udp = (Con.Udp)con.Morph(Con.T.UDP);
                            udp.Name = edName.Text;
							udp.Password = edPass.Text;
							// A key switches the protocol to AES. Without one the protocol is
							// Packet and the key is Key128.Empty.
							udp.Protocol = edKey.TextLength > 0 ? PROTOCOL.AES : PROTOCOL.Packet;
							udp.Key = key;
							udp.Port = port;
							Done(udp);
						}
					}
                }

				#endregion

				#region Styles

				public override Size GetPreferredSize(Size proposedSize)
				{
					// Returns the height OnLayout uses: the bottom of Create plus pad, plus one
					// gap when Delete shows. With pad 4 and BH 20 (gap 24), a desktop TCP form
					// needs 6*24+4 = 148, since Create starts at 4+5*24 = 124 and ends at 144.
					// Server and UDP each need a second extra field, which adds a row.
					var st = Styles;
					int pad = st.PAD, bh = st.BH, gap = bh + pad, sumH;
					if (Styles.Mobile) {
						sumH = 9 * gap + 2 * bh;
						if (btServer.Checked || btUdp.Checked) sumH += bh + gap;
					}
					else {
						sumH = 6 * gap + pad;
						if (btServer.Checked || btUdp.Checked) sumH += gap;
					}
					if (con != null) sumH += gap;
					return new Size(proposedSize.Width, sumH);
				}

				protected override void OnLayout(LayoutEventArgs levent)
				{
					var st = Styles;
					// y starts at pad minus the scroll offset hscroll, so the whole form scrolls
					// as one.
					int pad = st.PAD, y = pad - hscroll, width = Width - 2 * pad, bh = st.BH, gap = bh + pad;
					bool server = btServer.Checked, tcp = btTcp.Checked, udp = btUdp.Checked, port = udp || btUsb.Checked;
					// Mobile stacks each label above its edit box in one column; desktop puts
					// label and edit box side by side on one row.
					if (Styles.Mobile) {
						lbName.SetBounds(pad, y, width, bh);
						y += bh;
						edName.SetBounds(pad, y, width, bh);
						y += gap;
						btServer.SetBounds(pad, y, width, bh);
						y += gap;
						btUsb.SetBounds(pad, y, width, bh);
						y += gap;
						btTcp.SetBounds(pad, y, width, bh);
						y += gap;
						btUdp.SetBounds(pad, y, width, bh);
						y += gap;
						if (server) {
							lbUser.SetBounds(pad, y, width, bh);
							y += bh;
							edUser.SetBounds(pad, y, width, bh);
							y += gap;
						}
						lbPass.SetBounds(pad, y, width, bh);
						y += bh;
						edPass.SetBounds(pad, y, width, bh);
						y += gap;
						if (server) {
							lbDevId.SetBounds(pad, y, width, bh);
							y += bh;
							edDevId.SetBounds(pad, y, width, bh);
							y += gap;
						}
						if (tcp) {
							lbAddress.SetBounds(pad, y, width, bh);
							y += bh;
							edAddress.SetBounds(pad, y, width, bh);
							y += gap;
						}
						if (udp) {
							lbKey.SetBounds(pad, y, width, bh);
							y += bh;
							edKey.SetBounds(pad, y, width, bh);
							y += gap;
						}
						if (port) {
							lbPort.SetBounds(pad, y, width, bh);
							y += bh;
							edPort.SetBounds(pad, y, width, bh);
							y += gap;
						}
					}
					else {
						// Splits the width minus the middle pad into two columns, and the right
						// column takes the odd pixel. With width 101 and pad 4, the left column is
						// 48 wide at x 4 and the right is 49 wide at x 56, ending at 105, which is
						// pad plus width.
						int width2 = (width - pad) / 2, width3 = (width - pad + 1) / 2, x = width2 + pad * 2;
						lbName.SetBounds(pad, y, width2, bh);
						edName.SetBounds(x, y, width3, bh);
						y += gap;
						btServer.SetBounds(pad, y, width2, bh);
						btUsb.SetBounds(x, y, width3, bh);
						y += gap;
						btTcp.SetBounds(pad, y, width2, bh);
						btUdp.SetBounds(x, y, width3, bh);
						y += gap;
						if (server) {
							lbUser.SetBounds(pad, y, width2, bh);
							edUser.SetBounds(x, y, width3, bh);
							y += gap;
						}
						lbPass.SetBounds(pad, y, width2, bh);
						edPass.SetBounds(x, y, width3, bh);
						y += gap;
						if (server) {
							lbDevId.SetBounds(pad, y, width2, bh);
							edDevId.SetBounds(x, y, width3, bh);
							y += gap;
						}
						if (tcp) {
							lbAddress.SetBounds(pad, y, width2, bh);
							edAddress.SetBounds(x, y, width3, bh);
							y += gap;
						}
						if (udp) {
							lbKey.SetBounds(pad, y, width2, bh);
							edKey.SetBounds(x, y, width3, bh);
							y += gap;
						}
						if (port) {
							lbPort.SetBounds(pad, y, width2, bh);
							edPort.SetBounds(x, y, width3, bh);
							y += gap;
						}
					}
					// Create and Delete span the full width below the fields. Delete is placed
					// even while hidden.
					btCreate.SetBounds(pad, y, width, bh);
					y += gap;
					btDelete.SetBounds(pad, y, width, bh);
				}

				#endregion

			}
			
			public partial class ConsPanel: Panel
			{

				/// <summary>
				/// Holds the connection list, the editor, and the New, Alter and Move mode buttons,
				/// plus Up and Down for reordering.
				/// </summary>
				protected ConList list;
				protected ConAttrs attrs;
				protected Con.List cons;
				public event Action<Con> Connect;

				protected ViewButtonBase btNew = new ViewButtonBase { EnText = "New", CzText = "Nové" };
				protected ViewButtonBase btChg = new ViewButtonBase { EnText = "Alter", CzText = "Uprav" };
				protected ViewButtonBase btMove = new ViewButtonBase { EnText = "Move", CzText = "Posuň" };
				protected ViewButtonBase btUp = new ViewButtonBase { EnText = "Up", CzText = "Nahoru", Visible = false };
				protected ViewButtonBase btDown = new ViewButtonBase { EnText = "Down", CzText = "Dolů", Visible = false };

				public ConsPanel(Con.List list): base()
				{
					// Links the three mode buttons into a ring.
					btNew.NextCheck = btChg;
					btChg.NextCheck = btMove;
					btMove.NextCheck = btNew;
					// The list and the editor share the same Con.List.
					UI.AddControls(this,
						this.list = new ConList(cons = list, ConClick),
						attrs = new ConAttrs(list, AttrsDone) { Visible = false },
						btExit, btNew, btChg, btMove, btUp, btDown
					);
					EventHandler ev = ModClick;
					btNew.Click += ev;
					btChg.Click += ev;
					btMove.Click += ev;
					btUp.Click += MoveUpClick;
					btDown.Click += MoveDownClick;
				}

				private void MoveUpClick(object sender, EventArgs e)
				{
					// Moves the selected connection one place up. At index 0 nothing happens.
					int idx = cons.IndexOf(moving.con);
					if (idx > 0)
						cons.Move(idx, idx - 1);
				}

				private void MoveDownClick(object sender, EventArgs e)
				{
					int idx = cons.IndexOf(moving.con);
					// Moves the selected connection one place down. The last entry stays where it
					// is.
					if (idx < cons.Count - 1)
						cons.Move(idx, idx + 1);
				}

				/// <summary>
				/// The connection button picked for moving, marked by its Checked state. It is
				/// cleared whenever a mode button is clicked.
				/// </summary>
				private ConBtn moving;

				private void ModClick(object sender, EventArgs e)
				{
					// Runs on every mode button click. A checked New shows the editor; otherwise
					// the list is shown. The editor is reset to create mode and the move selection
					// is cleared.
					SuspendLayout();
					list.Visible = !btNew.Checked;
					attrs.Visible = btNew.Checked;
					attrs.Connection = null;
					btUp.Visible = false;
					btDown.Visible = false;
					btNew.Visible = true;
					btChg.Visible = true;
					if (moving != null) {
						moving.Checked = false;
						moving = null;
					}
					ResumeLayout(false);
				}

				private void AttrsDone(Con con)
				{
					// Receives the editor's result. In New mode the connection is added to the
					// list; in Alter mode it is not added again. Both modes return to the list,
					// and in other modes nothing changes.
					if (btNew.Checked) {
						cons.Add(con);
						btNew.Checked = false;
						attrs.Visible = false;
						list.Visible = true;
					} else if (btChg.Checked) {
						btChg.Checked = false;
						attrs.Visible = false;
						list.Visible = true;
					}
				}

			}

		}
	}
}
