/*
 * Models the mobile app's saved connections and builds the user interface and background task that
 * connect to a unit and load its configuration. A Con is one connection (server tunnel, USB, TCP
 * or UDP). It can morph into another kind, and Con.List then swaps the new object into the old
 * one's slot. Settings owns that list and marks itself dirty on any list change. ConsPanel shows
 * the list and, depending on which mode button is checked, edits, reorders or connects a
 * connection. Task then opens the Con's link, waits for a first packet, reads the configuration in
 * chunks and passes the resulting D7 to the app on the UI thread. Shared controls (Panel, EditBox,
 * Scroller, ViewCtrl) supply styling, layout and drag scrolling, and ViewCtrl forwards mouse drags
 * up the parent chain until an IView such as Scroller handles them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.IO.Compression;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Serialization;
using Solvario;
using static Solvario.Notifying;

namespace Level
{
	public partial class D7 : WithDirtyFlag, IClearable , IListSource, IDescriptor
	{
		#region App

		/// <summary>
		/// Spouští mobilní aplikaci.
		/// </summary>
		public partial class App : ExecForm, D7.IView
		{
			#region Pohledy
			/// <summary>
			/// Spojení v seznamu spojení pro tunel
			/// </summary>
			public abstract class Con : Morphable<Con.T, Con>
			{
				/// <summary>
				/// Vytvořit odkaz
				/// </summary>
				public abstract ILink CreateLink();

				/// <summary>
				/// Konverze pro morphing
				/// </summary>
				protected override Con MorphCore(Con.T type)
				{
					// Each branch builds a fresh object of the requested kind that keeps only the
					// name. All other settings come from the new object's field initializers, so
					// even asking for the current kind resets them here.
					switch (type)
					{
						case T.Server: return new Server() { name = name };
						case T.USB: return new Usb() { name = name };
						case T.TCP: return new Tcp() { name = name };
						case T.UDP: return new Udp() { name = name };
					}
					// Reached only for a value outside the enum, in which case no conversion
					// happens.
					return this;
				}

				/// <summary>
				/// Typ spojení
				/// </summary>
				public enum T
				{
					/// <summary>
					/// The values 0–3 line up with the XmlItem indices 0–3 that List declares for
					/// Server, Usb, Tcp and Udp.
					/// </summary>
					Server,
					USB,
					TCP,
					UDP
				}

				/// <summary>
				/// Seznam
				/// </summary>
				[PropsAttribute(".")]
				[TypeConverter(typeof(FireListConverter))]
				[XmlItemAttribute(0, typeof(Server))]
				[XmlItemAttribute(1, typeof(Usb))]
				[XmlItemAttribute(2, typeof(Tcp))]
				[XmlItemAttribute(3, typeof(Udp))]
				public class List : FireList<Con>.Hooking
				{
					// A morphed connection takes the place of the old one (ConsPanel.AttrsDone relies on it).
					protected override void HookItem(Con item) { base.HookItem(item); item.Morphed += ItemMorphed; }
					/// <summary>
					/// Removes the handler before the base unhook, the reverse of the order
					/// HookItem uses.
					/// </summary>
					protected override void UnhookItem(Con item) { item.Morphed -= ItemMorphed; base.UnhookItem(item); }
					/// <summary>
					/// Looks up where the morphing item sits and writes its replacement into that
					/// same index, so the connection keeps its position. If the sender is no longer
					/// in the list (i is -1), or the new value is not a Con, nothing changes.
					/// </summary>
					void ItemMorphed(object sender, MorphEventArgs e) { int i = IndexOf((Con)sender); if (i >= 0 && e.NewValue is Con) this[i] = (Con)e.NewValue; }
				}

				/// <summary>
				/// Spojení přes server
				/// </summary>
				[PropsAttribute("Name,UserName,Password,DeviceId"), XmlProps("Name,Address,UserName,Password,DeviceId")]
				public class Server : Con
				{
					/// <summary>
					/// Adresa serveru
					/// </summary>
					[DisplayAttribute("Server")]
					[XmlA("addr"), Default("203.0.113.10:11235")]
					public string Address
					{
						get { return addr; }
						set { Set("Address", ref addr, value); }
					}

					/// <summary>
					/// Uživatelské jméno
					/// </summary>
					[DisplayAttribute("User Name", "Uživatelské jméno")]
					[XmlA("user")]
					public string UserName
					{
						get { return user; }
						set { Set("UserName", ref user, value); }
					}

					/// <summary>
					/// Přístupové heslo
					/// </summary>
					[DisplayAttribute("Password", "Heslo")]
					[XmlA("pass")]
					public string Password
					{
						get { return pass; }
						set { Set("Password", ref pass, value); }
					}

					/// <summary>
					/// Výrobní číslo jednotky
					/// </summary>
					[DisplayAttribute("Device ID", "Výrobní číslo")]
					[XmlA("device")]
					public uint DeviceId
					{
						get { return devid; }
						set { Set("DeviceId", ref devid, value); }
					}

					/// <summary>
					/// Typ
					/// </summary>
					protected override T GetMorphType() { return T.Server; }

					/// <summary>
					/// Provede navázání tohoto spojení
					/// </summary>
					public override ILink CreateLink()
					{
						// The tunnel's address is set through its Link.Tcp view from a "host:port"
						// string such as the default one above. The ID and key are hashes of the
						// user name and password rather than the plain strings, and Units lists
						// just this one device.
						Link.Tunnel tunnel = new Link.Tunnel();
						((Link.Tcp)tunnel).Address = IPEndPointConverter.Resolve(addr);
						tunnel.ID = Key128.UserHash(user);
						tunnel.Key = Key128.PassHash(pass);
						tunnel.Units = new uint[] { devid };
						return tunnel;
					}

					// --- pole ---

					/// <summary><inheritdoc/></summary>
					protected uint devid;
					/// <summary><inheritdoc/></summary>
					protected string addr = "203.0.113.10:11235";
					/// <summary><inheritdoc/></summary>
					protected string user = "demo";
					/// <summary><inheritdoc/></summary>
					protected string pass = "demo";

					/// <summary>
					/// Vytvořit server
					/// </summary>
					public Server() { }

					/// <summary>
					/// Vytvořit server
					/// </summary>
					public Server(string name, string user, string pass, uint devid)
					{
						// The address is not a parameter, so it keeps the initializer value of
						// addr.
						this.name = name;
						this.user = user;
						this.pass = pass;
						this.devid = devid;
					}
				}

				/// <summary>
				/// Šifrovaný síťový spoj
				/// </summary>
				public abstract class LSec : Con
				{
					/// <summary>
					/// Přístupové heslo
					/// </summary>
					[DisplayAttribute("Access Password", "Přístupové heslo")]
					[XmlA("psw")]
					[Default("")]
					public string Password
					{
						get { return psw; }
						// SetSec, not Set, so that a new password also drops the cached Security
						// object.
						set { SetSec("Password", ref psw, value); }
					}

					/// <summary>
					/// Protokol
					/// </summary>
					[DisplayAttribute("Protocol", "Protokol")]
					[XmlA("proto")]
					[Default(PROTOCOL.Packet)]
					public PROTOCOL Protocol
					{
						get { return proto; }
						set { SetSec("Protocol", ref proto, value); }
					}

					/// <summary>
					/// Šifrovací klíč
					/// </summary>
					[DisplayAttribute("Cipher Key", "Šifrovací klíč")]
					[XmlA("key")]
					[Default(typeof(Key128), "00000000000000000000000000000000")]
					public Key128 Key
					{
						get { return key; }
						set { SetSec("Key", ref key, value); }
					}

					/// <summary>
					/// Šifrování
					/// </summary>
					[XmlNo]
					[ReadOnly(true)]
					[Browsable(false)]
					[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
					public AES Cipher
					{
						// Getting the cipher builds Security on demand. Setting it copies only the
						// key, through the Key setter, which also invalidates the cache.
						get { return Security.Cipher; }
						set { Key = value.Key; }
					}

					/// <summary>
					/// Cache for Security, excluded from serialization. It is null until first read
					/// and reset to null by every SetSec change.
					/// </summary>
					[NonSerialized]
					private LevelSecurity lsec;
					
					/// <summary>
					/// Šifrování
					/// </summary>
					[XmlNo]
					[ReadOnly(true)]
					[Browsable(false)]
					[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
					public LevelSecurity Security
					{
						get
						{
							// Fast path: the cached object is returned without locking.
							LevelSecurity ls = lsec;
							if (ls != null) return ls;
							ls = LevelSecurity.Create(psw, proto, key);
							// If two threads build an object at once, CompareExchange stores only
							// the first one. The loser returns the stored instance, so every
							// caller sees the same object.
							LevelSecurity cmp = Interlocked.CompareExchange(ref lsec, ls, null);
							return cmp == null ? ls : cmp;
						}
						set
						{
							// The given object becomes the cache first. The fields are then
							// written directly rather than through SetSec, so the cache is not
							// cleared again.
							lsec = value;
							int d = 0;
							// Each differing field sets its own bit: 256 for Password, 512 for
							// Protocol, 1024 for Key. For example, if only protocol and key
							// differ, d is 512 + 1024 = 1536.
							if (psw != value.Password) d += 1 << 8;
							if (proto != value.Protocol) d += 2 << 8;
							if (key != value.Key) d += 4 << 8;
							if (d == 0) return;
							// All three fields are updated before any notification, so a
							// PropertyChanged handler sees a consistent set of values.
							psw = value.Password;
							proto = value.Protocol;
							key = value.Key;
							// Only properties whose bit is set are announced. For d = 1536 that is
							// Protocol and Key, but not Password.
							if ((d & (1 << 8)) != 0) OnPropertyChanged("Password");
							if ((d & (2 << 8)) != 0) OnPropertyChanged("Protocol");
							if ((d & (4 << 8)) != 0) OnPropertyChanged("Key");
						}
					}

					/// <summary>
					/// Konverze pro morphing
					/// </summary>
					protected override Con MorphCore(Con.T type)
					{
						// Unlike Con.MorphCore, a change to another encrypted kind also carries
						// the password. Protocol and key are not copied, and a Server target takes
						// only the name.
						switch (type)
						{
							case T.Server: return new Server() { name = name };
							case T.USB: return new Usb() { name = name, psw = psw };
							case T.TCP: return new Tcp() { name = name, psw = psw };
							case T.UDP: return new Udp() { name = name, psw = psw };
						}
						return this;
					}

					/// <summary><inheritdoc/></summary>
					protected bool SetSec<T>(string prop, ref T field, T value)
					{
						// The static object.Equals handles null on either side. An unchanged value
						// returns false with no event and no cache reset.
						if (Equals(field, value)) return false;
						field = value;
						lsec = null;
						OnPropertyChanged(prop);
						return true;
					}

					/// <summary><inheritdoc/></summary>
					protected bool SetSec(string prop, ref string field, string value)
					{
						// Null is stored as an empty string, so a string field written through
						// this overload never becomes null.
						if (value == null) value = string.Empty;
						if (field != null && field.Equals(value)) return false;
						field = value;
						lsec = null;
						OnPropertyChanged(prop);
						return true;
					}

					/// <summary><inheritdoc/></summary>
					protected string psw = string.Empty;
					/// <summary><inheritdoc/></summary>
					protected PROTOCOL proto;
					/// <summary><inheritdoc/></summary>
					protected Key128 key;
				}

				/// <summary>
				/// Binární stream
				/// </summary>
				public abstract class Stream : LSec
				{
					/// <summary><inheritdoc/></summary>
					public Stream() { proto = PROTOCOL.Stream; }

					/// <summary>
					/// Protokol
					/// </summary>
					[XmlNo]
					[Browsable(false)]
					[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
					public new PROTOCOL Protocol
					{ get { return PROTOCOL.Stream; } }

					/// <summary>
					/// Šifrovací klíč
					/// </summary>
					[XmlNo]
					[Browsable(false)]
					[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
					public new Key128 Key
					{ get { return Key128.Empty; } }
				}

				/// <summary>
				/// Spojení přes USB
				/// </summary>
				[PropsAttribute("Name,Port,Password")]
				public class Usb : Stream
				{
					/// <summary>
					/// Jméno portu
					/// </summary>
					[DisplayAttribute("Port")]
					[XmlA("port")]
					public byte Port
					{
						// The USB port is stored as a byte and passed unchanged as the link's
						// LocalPort.
						get { return port; }
						set { Set("Port", ref port, value); }
					}

					/// <summary>
					/// Typ
					/// </summary>
					protected override T GetMorphType() { return T.USB; }

					/// <summary>
					/// Vytvořit odkaz
					/// </summary>
					/// <returns></returns>
					public override ILink CreateLink()
					{
						// Security is read at link creation, so it reflects the password, protocol
						// and key current at that moment.
						return new Link.Com() { LocalPort = port, SecurityProvider = Security };
					}

					// --- pole ---

					/// <summary><inheritdoc/></summary>
					protected byte port;

					/// <summary>
					/// Vytvořit spojení
					/// </summary>
					public Usb() { }

					/// <summary>
					/// Vytvořit COM spojení
					/// </summary>
					public Usb(string name, string pass, byte port)
					{
						// The protocol stays at Stream, the value the Stream constructor set.
						this.name = name;
						this.psw = pass;
						this.port = port;
					}
				}

				/// <summary>
				/// Spojení přes TCP
				/// </summary>
				[PropsAttribute("Name,Address,Password")]
				public class Tcp : Stream
				{
					/// <summary>
					/// Adresa protější strany
					/// </summary>
					[DisplayAttribute("Address","Adresa")]
					[XmlA("addr")]
					public string Address
					{
						// The address string is stored as entered and only resolved to an endpoint
						// in CreateLink.
						get { return addr; }
						set { Set("Address", ref addr, value); }
					}
					
					/// <summary>
					/// Typ
					/// </summary>
					protected override T GetMorphType() { return T.TCP; }

					/// <summary>
					/// Vytvořit odkaz
					/// </summary>
					public override ILink CreateLink()
					{
						// The address is resolved each time a link is created, not when it is set.
						return new Link.Tcp() { Address = IPEndPointConverter.Resolve(addr), SecurityProvider = Security };
					}

					// --- pole ---

					/// <summary><inheritdoc/></summary>
					protected string addr;

					/// <summary>
					/// Vytvořit odkaz
					/// </summary>
					public Tcp() { }

					/// <summary>
					/// Vytvořit odkaz
					/// </summary>
					public Tcp(string name, string pass, string addr)
					{
						this.name = name;
						this.psw = pass;
						this.addr = addr;
					}
				}

				/// <summary>
				/// Spojení přes UDP
				/// </summary>
				[PropsAttribute("Name,Port,Password,Protocol,Key")]
				public class Udp : LSec
				{
					/// <summary>
					/// Port adaptéru
					/// </summary>
					[DisplayAttribute("Port")]
					[XmlA("port")]
					public ushort Port
					{
						// The UDP local port is a full 16-bit value, unlike the byte port of Usb.
						get { return port; }
						set { Set("Port", ref port, value); }
					}

					/// <summary>
					/// Typ
					/// </summary>
					protected override T GetMorphType() { return T.UDP; }

					/// <summary>
					/// Vytvořit odkaz
					/// </summary>
					public override ILink CreateLink()
					{
						// Like the other kinds, the link takes the lazily built Security object.
						return new Link.Udp() { LocalPort = port, SecurityProvider = Security };
					}

					// --- pole ---

					/// <summary><inheritdoc/></summary>
					protected ushort port;

					/// <summary>
					/// Vytvořit odkaz
					/// </summary>
					public Udp() { }

					/// <summary>
					/// Vytvořit odkaz
					/// </summary>
					public Udp(string name, string pass, ushort port)
					{
						// Without a key argument, proto keeps its field default.
						this.name = name;
						this.psw = pass;
						this.port = port;
					}

					/// <summary>
					/// Vytvořit odkaz
					/// </summary>
					public Udp(string name, string pass, Key128 key, ushort port)
					{
						// Supplying a key also switches the protocol to AES, so the key is the one
						// used by Security.
						this.name = name;
						this.psw = pass;
						this.key = key;
						this.port = port;
						this.proto = PROTOCOL.AES;
					}
				}
			}
			#endregion
			#region Nastavení

			/// <summary>
			/// Nastavení LEVEL Display.
			/// </summary>
			[XmlFileAttribute("level-display", "LEVEL/display.cfg")]
			public class Settings : XmlSettingsBase
			{
				/// <summary>
				/// Seznam spojení
				/// </summary>
				[ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), XmlE("connections")]
				public Con.List Connections { get { return cons; } }

				/// <summary>
				/// Created once with the settings object and exposed only through the read-only
				/// Connections property, so the ListChanged subscription below stays attached.
				/// </summary>
				private Con.List cons = new Con.List();

				/// <summary><inheritdoc/></summary>
				public Settings()
				{
					// Any change reported through ListChanged marks the settings dirty, whether an
					// edit, a reorder or a morph replacement at the same index.
					cons.ListChanged += changed;
				}

				private void changed(object sender, EventArgs e)
				{
					// The sender and event arguments are ignored; any list change counts as an
					// edit.
					IsDirty = true;
				}
			}
			#endregion

			#region Ovladací části
			#region Panel
			/// <summary>
			/// Ovládací panel
			/// </summary>
			public abstract class Panel : ViewCtrl
			{
				/// <summary>
				/// Klávesa Exit
				/// </summary>
				public event EventHandler Exit
				{
					// Subscriptions pass straight to the button's Click event, so handlers receive
					// the button as the sender.
					add { btExit.Click += value; }
					remove { btExit.Click -= value; }
				}

				/// <summary>
				/// Konstruktor
				/// </summary>
				protected Panel() { Dock = DockStyle.Fill; }

				/// <summary>
				/// Vykreslení
				/// </summary>
				protected override void OnPaint(PaintEventArgs e)
				{
					// After the base paint, a black band at alpha 128 is drawn across the bottom
					// LN + PAD pixels, behind the button row.
					base.OnPaint(e);
					var styl = Styles;
					int CY = styl.LN + styl.PAD;
					Draw.FillRectangle(e.Graphics, Color.FromArgb(128, 0, 0, 0), 0, Height - CY, Width, CY);
				}

				/// <summary><inheritdoc/></summary>
				protected ViewButtonBase btExit = new ViewButtonBase() { EnText = "Exit", CzText = "Konec" };
			}
			#endregion
			#region Con

			/// <summary>
			/// Seznam spojení
			/// </summary>
			public partial class ConsPanel : Panel
			{
				/// <summary>
				/// Připojit rozhraní
				/// </summary>
				protected override void OnLayout(LayoutEventArgs levent)
				{
					Styles styl = Styles;
					// The content area ends where the bottom band begins: Height minus LN + PAD,
					// the same band that Panel.OnPaint darkens.
					int h = Height - styl.LN - styl.PAD;
					int w = Width;
					// The list and the attribute editor share one rectangle. ConClick shows only
					// one of them at a time.
					list.SetBounds(0, 0, w, h);
					attrs.SetBounds(0, 0, w, h);

					int h1 = styl.PAD;
					int x = h1;
					// The row is split left to right, with each column taking a share of what
					// remains. For example, with w = 400 and PAD = 8: x = 8 and w4 = 98, then x =
					// 106 and w3 = 98, then x = 204 and w2 = 98, then x = 302 and w1 = 98. Each
					// button is 90 wide, and remainders from integer division go to later columns.
					int w4 = (w - x)/4;
					int y = Height - styl.LN;
					h = styl.BH;
					btExit.SetBounds(x, y, w4 - h1, h);
					x += w4;
					int w3 = (w - x)/3;
					// btNew and btUp take the same slot because ConClick makes only one of them
					// visible at a time; the same holds for btChg and btDown below.
					btNew.SetBounds(x, y, w3 - h1, h);
					btUp.SetBounds(x, y, w3 - h1, h);
					x += w3;
					int w2 = (w - x)/2;
					btChg.SetBounds(x, y, w2 - h1, h);
					btDown.SetBounds(x, y, w2 - h1, h);
					x += w2;
					int w1 = w - x;
					btMove.SetBounds(x, y, w1 - h1, h);
					base.OnLayout(levent);
				}

				/// <summary>
				/// Stisk spojení
				/// </summary>
				private void ConClick(object sender, EventArgs e)
				{
					// The action depends on the checked mode button: Chg opens the connection's
					// attributes, Move reorders, and with neither checked the click connects.
					ConBtn b = (ConBtn) sender;
					if (btChg.Checked)
					{
						// The attribute editor takes over the shared area, and the list is hidden.
						attrs.Connection = b.con;
						list.Visible = false;
						attrs.Visible = true;
					}
					else if (btMove.Checked) // changing order
					{
						if (moving != null) // from 1st selection
						{
							// Clicking the selected button again unchecks Move and hands restoring
							// the buttons to ModClick.
							if (moving == b) // click on itself cancels
							{
								btMove.Checked = false;
								ModClick(this, EventArgs.Empty);
								return;
							}
							// The selected connection moves to the clicked one's index. The button
							// now at that index becomes the selection, so later clicks continue
							// from the new position.
							int i = cons.IndexOf(b.con);
							cons.SetIndex(moving.con, i);
							moving = list[i];
							moving.Checked = true;
						}
						else // the first selection
						{
							// Layout is suspended while four buttons change visibility.
							// ResumeLayout(false) then avoids forcing an immediate layout, since
							// the buttons keep their shared bounds.
							SuspendLayout();
							(moving = b).Checked = true;
							// Up and Down appear in the slots of New and Change, which they share.
							btUp.Visible = btDown.Visible = true;
							btNew.Visible = btChg.Visible = false;
							ResumeLayout(false);
						}
					}
					else
					{
						// With no mode checked, the click starts a connection with that entry.
						Connect(b.con);
					}
				}
			}
			#endregion
			#region Load
			/// <summary>
			/// Panel pro postup načítání
			/// </summary>
			protected class LoadPanel : Panel
			{
				/// <summary>
				/// Záložka
				/// </summary>
				public readonly DebugLog log = new DebugLog()
				{
					BorderStyle = BorderStyle.None,
				};

				/// <summary>
				/// Klávesa zpět
				/// </summary>
				public event EventHandler Main
				{
					// As with Exit, handlers attach directly to the Back button's Click.
					add { btBack.Click += value; }
					remove { btBack.Click -= value; }
				}

				/// <summary>
				/// Styly nastaveny
				/// </summary>
				public override void OnStylesChanged(string what)
				{
					var s = Styles;
					// The log takes the label colors and default font from the current styles
					// before the base handler runs.
					log.Font = s.DefFont;
					log.BackColor = s.LblBack;
					log.ForeColor = s.LblFore;
					base.OnStylesChanged(what);
				}

				/// <summary>
				/// Rozmístění prvků
				/// </summary>
				protected override void OnLayout(LayoutEventArgs levent)
				{
					var s = Styles;
					// The log fills the area above the buttons with PAD margins. Exit takes the
					// leftmost quarter and Back the rightmost. For example, w = 400 and PAD = 8
					// gives w4 = 98, so Exit sits at x = 8 and Back at x = 302, each 90 wide.
					int PAD = s.PAD, y = Height - s.LN, w = Width, w4 = (w - PAD)/4, h = s.BH;
					log.SetBounds(PAD, PAD, w - 2*PAD, Height - h - 3*PAD);
					btExit.SetBounds(PAD, y, w4 - PAD, h);
					btBack.SetBounds(w - w4, y, w4 - PAD, h);
				}

				/// <summary><inheritdoc/></summary>
				protected ViewButtonBase btBack = new ViewButtonBase() { EnText = "Back", CzText = "Zpět" };

				/// <summary>
				/// Vytvořit
				/// </summary>
				public LoadPanel()
				{
					// All three children are added here. Layout positions them and OnStylesChanged
					// styles the log.
					UI.AddControls(this, btExit, btBack, log);
				}
			}
			#endregion

			#region Box
			/// <summary>
			/// Textové pole - asociační metoda
			/// </summary>
			public class EditBox : EditBox<TextBox>
			{
				/// <summary>
				/// Konstruktor
				/// </summary>
				public EditBox() : base(new TextBox()) { }

				/// <summary>
				/// Zarovnání textu
				/// </summary>
				public HorizontalAlignment TextAlign
				{
					// Alignment is read and written directly on the inner TextBox.
					get { return box.TextAlign; }
					set { box.TextAlign = value; }
				}
			}
			
			/// <summary>
			/// Ovládací textová část.
			/// </summary>
			public class EditBox<T> : ViewCtrl
				where T: TextBoxBase
			{
				/// <summary>
				/// Textová část
				/// </summary>
				public T Box { get { return box; } }

				/// <summary>
				/// Textové pole
				/// </summary>
				public override string Text
				{
					// The wrapper has no text of its own; it reads and writes the inner box's
					// text.
					get { return box.Text; }
					set { box.Text = value; }
				}

				/// <summary>
				/// ReadOnly
				/// </summary>
				public bool ReadOnly
				{
					get { return box.ReadOnly; }
					set
					{
						box.ReadOnly = value;
						// A read-only box gets BoxBack and an editable one gets BoxBack2.
						box.BackColor = value ? Styles.BoxBack : Styles.BoxBack2;
					}
				}

				/// <summary>
				/// Textová délka
				/// </summary>
				public int TextLength { get { return box.TextLength; } }

				/// <summary>
				/// Textové pole má focus
				/// </summary>
				public override bool Focused { get { return box.Focused; } }

				/// <summary>
				/// Vybrat vše
				/// </summary>
				public void SelectAll()
				{
					box.SelectAll();
				}

				/// <summary>
				/// Konstruktor
				/// </summary>
				/// <param name="box"></param>
				public EditBox(T box)
				{
					// A null box is stored and construction stops early. OnLayout checks for null,
					// but the members that forward to box do not.
					this.box = box;
					if (box == null) return;
					UI.AddControl<T>(this, box);
					// Focus and hover changes on the inner box repaint the wrapper, so its border
					// highlight follows the box state.
					var hnd = new EventHandler(Invalidate);
					box.GotFocus += hnd;
					box.LostFocus += hnd;
					box.MouseEnter += hnd;
					box.MouseLeave += hnd;
				}

				/// <summary>
				/// Dostal fokus
				/// </summary>
				protected override void OnGotFocus(EventArgs e)
				{
					// Focus given to the wrapper is passed on to the text box, where typing
					// happens.
					box.Focus();
					base.OnGotFocus(e);
				}

				/// <summary>
				/// Umístění
				/// </summary>
				protected override void OnClick(EventArgs e)
				{
					// A click on the frame around the box also puts the caret in the box.
					box.Focus();
					base.OnClick(e);
				}

				/// <summary>
				/// Překreslit
				/// </summary>
				protected void Invalidate(object sender, EventArgs e)
				{
					// Adapts the parameterless Invalidate to the EventHandler signature used by
					// the box subscriptions.
					Invalidate();
				}

				/// <summary>
				/// Last known hover state. It is compared against the live cursor position to
				/// detect changes.
				/// </summary>
				private bool _mouseOver;

				/// <summary>
				/// Myš je na panelu
				/// </summary>
				protected bool IsMouseOver
				{
					get
					{
						// The value is recomputed from the cursor on every read, so it stays right
						// while the pointer is over the inner box, where the panel itself receives
						// MouseLeave.
						CheckMouseOver(this, EventArgs.Empty);
						return _mouseOver;
					}
				}

				/// <summary>
				/// Myš na panelu
				/// </summary>
				protected override void OnMouseEnter(EventArgs e)
				{
					CheckMouseOver(this, EventArgs.Empty);
					base.OnMouseEnter(e);
				}

				/// <summary>
				/// Myš mimo panel
				/// </summary>
				protected override void OnMouseLeave(EventArgs e)
				{
					CheckMouseOver(this, EventArgs.Empty);
					base.OnMouseLeave(e);
				}

				/// <summary>
				/// Změna myševáho stavu
				/// </summary>
				private void CheckMouseOver(object sender, EventArgs e)
				{
					// The screen cursor position is converted to client coordinates. Repainting
					// happens only when the hover state actually flips.
					bool isMouseOver = ClientRectangle.Contains(PointToClient(Control.MousePosition));
					if (_mouseOver == isMouseOver) return;
					_mouseOver = !_mouseOver;
					Invalidate();
				}

				/// <summary>
				/// Preferovaná velikost
				/// </summary>
				public override Size GetPreferredSize(Size proposedSize)
				{
					// Width is taken as proposed. Height is fixed at the style's button height.
					return new Size(proposedSize.Width, Styles.BH);
				}

				/// <summary>
				/// Umístění
				/// </summary>
				protected override void OnLayout(LayoutEventArgs levent)
				{
					// The box sits 4 pixels inside each edge, and sizes are clamped so a tiny
					// panel never gets negative bounds. For example, a 200×30 client area puts the
					// box at (4,4) with size 192×22.
					if (box == null) return;
					Rectangle r = ClientRectangle;
					r.Inflate(-4, -4);
					box.SetBounds(r.X, r.Y, Math.Max(0, r.Width), Math.Max(0, r.Height));
				}

				/// <summary>
				/// Změna stylů
				/// </summary>
				public override void OnStylesChanged(string what)
				{
					box.ForeColor = Styles.BoxFore;
					box.BackColor = Styles.BoxBack;
					box.BorderStyle = BorderStyle.None;
				}

				/// <summary>
				/// Vykreslení
				/// </summary>
				protected override void OnPaint(PaintEventArgs e)
				{
					Graphics g = e.Graphics;
					Rectangle r = box.Bounds;

					// The border is highlighted while the box has focus or the cursor is anywhere
					// over the panel.
					bool mo = box.Focused || IsMouseOver;
					// A 1-pixel frame in the box's background color is drawn right around the box.
					// The rounded border is then drawn 3 pixels farther out, in the active color
					// when highlighted.
					using (Pen p = new Pen(Styles.BoxBack))
						g.DrawRectangle(p, r.X - 1, r.Y - 1, r.Width + 1, r.Height + 1);
					r.Inflate(3, 3);
					Draw.DrawRoundRect(g, mo ? Styles.BoxActive : Styles.BoxBorder, r, 4, 3);
				}

				/// <summary><inheritdoc/></summary>
				protected T box;
			}
			#endregion
			#endregion

			#region Panely
			/// <summary>
			/// Posouvací panel
			/// </summary>
			public class Scroller : ViewCtrl, D7.IView
			{
				/// <summary>
				/// Hodnota roztažení
				/// </summary>
				public int Scroll
				{
					// Returns the current vertical offset in pixels, which OnLayout subtracts from
					// each child's top.
					get { return hscroll; }
					set
					{
						// Values are clamped to 0..hsrange. Layout and repaint happen only when
						// the value actually changes.
						if (value > hsrange) value = hsrange;
						if (value < 0) value = 0;
						if (value == hscroll) return;
						hscroll = value;
						PerformLayout();
						Refresh();
					}
				}

				/// <summary>
				/// Výpočet roztažení
				/// </summary>
				/// <returns>true, pokud došlo ke změně hodnoty</returns>
				protected bool UpdateRange()
				{
					// The range is the preferred content height minus the visible height, floored
					// at 0. For example, content of 500 in a 300-high panel gives 200, and a
					// current scroll of 250 is pulled back to 200.
					var r = GetPreferredSize(new Size(Width, Height));
					hsrange = r.Height - Height;
					if (hsrange < 0) hsrange = 0;
					if (hscroll > hsrange)
					{
						Scroll = hsrange;
						return true;
					}
					return false;
				}

				/// <summary>
				/// Preferovaná velikost
				/// </summary>
				public override Size GetPreferredSize(Size proposedSize)
				{
					// Height is a PAD on top plus PAD and each child's preferred height. For
					// example, three 40-high children with PAD 8 give 8 + 3 × 48 = 152.
					Styles styles = Styles;
					int h = styles.PAD;
					foreach (Control item in Controls)
						h += styles.PAD + item.GetPreferredSize(proposedSize).Height;
					return new Size(proposedSize.Width, h);
				}

				/// <summary>
				/// Změna velikosti
				/// </summary>
				protected override void OnResize(EventArgs e)
				{
					// Resizing changes the visible height, so the scroll range is recomputed
					// before base handling.
					UpdateRange();
					base.OnResize(e);
				}

				/// <summary>
				/// Změna stylů
				/// </summary>
				public override void OnStylesChanged(string what)
				{
					// Style changes can alter PAD and child heights, which feed the scroll range.
					UpdateRange();
					base.OnStylesChanged(what);
				}

				/// <summary>
				/// Umístění obsahu
				/// </summary>
				protected override void OnLayout(LayoutEventArgs levent)
				{
					Styles styl = Styles;
					int D = styl.PAD;
					// Children are stacked from PAD downward and shifted up by the scroll offset.
					// Each is PAD from the sides and ends, with PAD between neighbors.
					int y = D - hscroll;
					Size sz = new Size(Width - D*2, styl.BH);
					foreach (Control item in Controls)
					{
						// Each child is offered a BH-high slot but keeps its own preferred height.
						int h = item.GetPreferredSize(sz).Height;
						item.SetBounds(D, y, sz.Width, h);
						y += h + D;
					}
				}

				/// <summary>
				/// Kontrola veškerého tahání myší
				/// </summary>
				public override void CheckMouseDrag(bool move)
				{
					if (move)
					{
						// A move is ignored when there is nothing to scroll or no drag has
						// started, which the int.MinValue sentinel marks.
						if (hsrange <= 0 || start.X == int.MinValue) return;
						Point cur = Control.MousePosition;
						if (start == cur) return;
						// The offset changes by the vertical cursor movement in screen
						// coordinates. Dragging up from Y = 300 to Y = 280 scrolls down by 20. The
						// Scroll setter keeps the result in range.
						Scroll = hscroll + (start.Y - cur.Y);
						// The start point moves with each step, so every step applies only the new
						// delta.
						start = cur;
					}
					else if (Control.MouseButtons == MouseButtons.Left)
					{
						// The mouse is captured while the left button is held, so drags keep
						// arriving even outside the panel.
						Capture = true;
						start = Control.MousePosition;
					}
					else
					{
						// Release (or any state without the left button) ends the drag and
						// restores the sentinel.
						Capture = false;
						start = new Point(int.MinValue, int.MinValue);
					}
				}

				/// <summary><inheritdoc/></summary>
				protected override void OnMouseDown(MouseEventArgs e)
				{
					// Child ViewCtrls forward their drags through the base CheckMouseDrag to this
					// override, so a drag started on a child also scrolls.
					CheckMouseDrag(false);
					base.OnMouseDown(e);
				}

				/// <summary><inheritdoc/></summary>
				protected override void OnMouseUp(MouseEventArgs e)
				{
					CheckMouseDrag(false);
					base.OnMouseUp(e);
				}

				/// <summary><inheritdoc/></summary>
				protected override void OnMouseMove(MouseEventArgs e)
				{
					CheckMouseDrag(true);
					base.OnMouseMove(e);
				}

				/// <summary>
				/// Sentinel meaning no drag is in progress.
				/// </summary>
				private Point start = new Point(int.MinValue, int.MinValue);

				// --- pole ---

				/// <summary><inheritdoc/></summary>
				protected int hscroll, hsrange;
			}
			#endregion

			#region Načítání
			/// <summary>
			/// Spojení s jednotkou a načtení konfigurace
			/// </summary>
			protected class Task : OnlineReceiver
			{
				/// <summary><inheritdoc/></summary>
				protected App app;
				/// <summary><inheritdoc/></summary>
				protected Con con;
				/// <summary><inheritdoc/></summary>
				protected IDebugLog log;

				/// <summary>
				/// Konstruktor
				/// </summary>
				public Task(App app, Con con)
				{
					this.app = app;
					this.con = con;
					// Progress goes to the load panel's log, and the link comes from the chosen
					// connection.
					log = app.load.log;
					Link = con.CreateLink();
					// Wait is registered through Once, and Wait registers Load the same way, so
					// connecting and loading run as consecutive steps.
					Once += Wait;
				}

				/// <summary>
				/// Uvolnění a uzavření spojení
				/// </summary>
				protected override void Dispose(bool disposing)
				{
					// An open link is closed before the base class releases its resources.
					if (link != null && link.IsOpen) link.Close();
					base.Dispose(disposing);
				}

				/// <summary>
				/// Čekání na paket z jednotky
				/// </summary>
				protected void Wait(object sender, EventArgs e)
				{
					log.Print(this, 0, Lang.cz ? "Čekám na paket z jednotky..." : "Waiting for packet from unit...");
					// The link is opened only now, in the first step, and then one packet is
					// awaited with a 15000 timeout.
					link.Open();
					Packet packet = Receive(15000);
					if (packet != null)
					{
						// The unit's ID is taken from the first packet and shown zero-padded to
						// eight digits.
						DeviceId = packet.DeviceId;
						log.Print(this, 1, Lang.cz ? "Kontaktována jednotka ID {0:D8}" : "Contacted unit ID {0:D8}", DeviceId);
						Once += Load;
						return;
					}
					log.Print(this, -1, Lang.cz ? "Žádný paket nepřišel" : "No packet received");
					// On timeout the link is dropped. After a 1000 ms pause the app is asked to
					// restart on its own thread, and BeginInvoke does not block this thread.
					Link = null;
					Thread.Sleep(1000);
					app.BeginInvoke(new EventHandler(app.Restart), this, EventArgs.Empty);
				}

				/// <summary>
				/// Načtení konfigurace z jednotky
				/// </summary>
				protected void Load(object sender, EventArgs e)
				{
					MemoryStream data = new MemoryStream();
					// Security for the contacted unit decides the chunk size: 512 bytes for the
					// stream protocol, otherwise 1024.
					LevelSecurity sec = ((ILevelSecurityProvider)link).GetLevelSecurity(devid);
					ushort offset = 0;
					ushort size = (ushort)(sec.Protocol == PROTOCOL.Stream ? 512 : 1024);
					XfRead read;
					do
					{
						log.Print(this, 0, Lang.cz ? "Načítám konfiguraci na offsetu {0}..." : "Loading configuration at offset {0}...", offset);
						// Each request asks for one chunk at the current offset. A reply that is
						// missing or not an XfRead aborts the load.
						read = PacketUtils.GetPayload(Send(new XfRead(offset, size))) as XfRead;
						if (read == null)
						{
							log.Print(this, -1, Lang.cz ? "Načtení selhalo" : "Loading failed");
							Thread.Sleep(1000);
							app.BeginInvoke(new EventHandler(app.Restart), this, EventArgs.Empty);
							return;
						}
						// Only the sz bytes actually returned are appended.
						data.Write(read.data, 0, (int)read.sz);
						offset += size;
					} while (read.sz == size);
					// The stream is rewound so the decoder reads from the start. Invoke then runs
					// Loaded synchronously on the UI thread with the decoded D7.
					data.Position = 0;
					app.Invoke(new Action<D7>(app.Loaded), new D7().LoadDeflated(data));
				}
			}
			#endregion

			#region Zprávy

			class MyExecView : ExecView
			{
				public override void OnStylesChanged(string what)
				{
					// Style changes are first passed to a parent that is a D7.IView, then handled
					// by the base view.
					if (Parent is D7.IView) ((D7.IView)Parent).OnStylesChanged(what);
					base.OnStylesChanged(what);
				}
			}
			#endregion
		}
		#endregion
		#region Pomocné prvky
		#region Row
		/// <summary>
		/// Záložka obsahující řádky objektů
		/// </summary>
		[XmlItem(0, typeof(Row))]
		[XmlItem(10, typeof(Menu))]
		[XmlItem(11, typeof(Button))]
		[XmlItem(12, typeof(Alter))]
		[XmlItem(20, typeof(State))]
		[XmlItem(21, typeof(StateIcon))]
		[XmlItem(22, typeof(Numeric))]
		[XmlItem(30, typeof(Editor))]
		[XmlItem(31, typeof(Converter), Alt = "convertor")]
		[PropsAttribute("Reference,Rows")]
		[XmlProps("Reference")]
		public class SysMenu : Container, IXmlOptional
		{
			#region Reference
			/// <summary><inheritdoc/></summary>
			protected string pgref = "";

			/// <summary>
			/// A page name whose system menu this one uses. It defaults to empty, which means no
			/// reference.
			/// </summary>
			[XmlA("ref")]
			[DisplayAttribute("Reference", "Odkaz")]
			[Help("Name of page whose sysmenu shall be used (merged in at the beginning).", "Jméno stránky, ze které se má použít systémové menu (popř. vlepit na začátek).")]
			[Default("")]
			public string Reference
			{
				get { return pgref; }
				set { Set("Reference", ref pgref, value); }
			}
			#endregion
			#region IXmlOptional
			/// <summary>
			/// Lze nahradit jednotným prvkem?
			/// </summary>
			bool IXmlOptional.IsDefault
			{
				// The menu counts as default only when it has no rows and an empty reference.
				get { return rows.Count == 0 && pgref == ""; }
			}

			/// <summary>
			/// Informace o vlastnosti
			/// </summary>
			/// <param name="name">jméno</param>
			/// <returns>výchozí</returns>
			TriState IXmlOptional.IsPropDefault(string name)
			{
				// No per-property answer is given; every property name reports Unspecified.
				return TriState.Unspecified;
			}
			#endregion

			/// <summary>
			/// Nelze smazat
			/// </summary>
			public override bool CanDelete { get { return false; } }

			/// <summary>
			/// Nelze ani přesouvat
			/// </summary>
			public override bool CanMove(bool up) { return false; }

			/// <see cref="SysMenu"/>
			internal SysMenu(Page owner){ this.owner = owner; }

			/// <summary><inheritdoc/></summary>
			protected internal Page owner;
		}
		#endregion
		#region ItemClasses
		/// <summary>
		/// Ovládací prvek ovladače. (nepatří do elementu)
		/// </summary>
		public abstract partial class ViewCtrl : Control, IView
		{
			/// <summary>
			/// Konstruktor
			/// </summary>
			protected ViewCtrl()
			{
				// Double buffering and painting only in WM_PAINT reduce flicker, ResizeRedraw
				// repaints on every resize, and transparent back color support must be enabled
				// before Transparent can be assigned.
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
				BackColor = Color.Transparent;
			}

			/// <summary>
			/// Kontrola veškerého tahání myší
			/// </summary>
			public virtual void CheckMouseDrag(bool move)
			{
				// Drag tracking is passed up the parent chain until an IView that overrides it,
				// such as Scroller, handles it.
				if (Parent is IView) ((IView) Parent).CheckMouseDrag(move);
			}

			/// <summary>
			/// Zjistit design režim z rodiče
			/// </summary>
			/// <returns></returns>
			protected bool GetParentDesign() { return Parent is IView ? ((IView)Parent).Design : Styles.Design; }

			/// <summary>
			/// Zsjitit mobilní režim z rodiče
			/// </summary>
			protected bool GetParentMobile() { return Parent is IView ? ((IView)Parent).Mobile : Styles.Mobile; }
		}
		#endregion

		#endregion
	}
}
