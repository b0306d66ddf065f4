using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Solvario;
using static Solvario.Notifying;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Level;

/// <summary>
/// Class C7
/// </summary>
public partial class C7 : WithDirtyFlag, System.Runtime.Serialization.IDeserializationCallback, IMassUpdate, INamed, IC7
{
	/// <summary>
	/// Poslat zprávu.
	/// </summary>
	public partial class SendPkt : C7.Command
	{
		/// <summary>
		/// Co poslat.
		/// </summary>
		[TypeConverter(typeof(FireEnum))]
		public enum PKT
		{
			/// <summary>
			/// The XX names are used by FireEnum.Convert when building Params text, and Alt gives
			/// another accepted name.
			/// </summary>
			[Display("72/6F: Report (Confirmed and/or Online)", "72/6F: Report (potvrzovaný a/nebo online)", XX = "report")]
			Report = 10,
			[Display("2E: Unit Ping", "2E: Unit Ping", XX = "ping")]
			Ping = 5,
			[Display("2E: Unit Ping - without reset", "2E: Unit Ping - bez resetu", XX = "nping", Alt = "nrstp")]
			NoRstPing = 6,
			[Display("--: ICMP Ping", XX = "icmp")]
			Icmp = 7,
			[Display("--: ICMP Ping - without reset", "--: ICMP Ping - bez resetu", XX = "nicmp")]
			NoRstIcmp = 8,
			[Display("72: Confirmed Report", "72: Potvrzovaný report", XX = "cr")]
			CR = 9,
			[Display("6F: Online Report", XX = "or")]
			OR = 3,
			[Display("21: Access (Login)", "21: Login (Access)", XX = "login", Alt = "access")]
			Access = 4,
			[Display("8F: GPS (Small)", "8F: GPS (zkrácený)", XX = "small")]
			Small = 2,
			[Display("8A: Big GPS (GB060)", "8A: Velký GPS (GB060)", XX = "big")]
			Big = 0,
			[Display("69: Log Loader (GB060)", "69: Obsah logu (GB060)", XX = "ll")]
			LL = 1
		}

		/// <summary>
		/// Jak se má chovat v roamingu.
		/// </summary>
		[TypeConverter(typeof(FireEnum))]
		public enum ROAM
		{
			[Display("According to Address", "Dle adresy", XX = "default")]
			Default = 0,
			[Display("Home Network Only", "Jen v domácí síť", XX = "home")]
			Home = 1,
			[Display("Home/National Roaming", "V domácí / národním roamingu", "nation")]
			Nation = 4,
			[Display("VIP/Home Network Only", "Jen VIP/domácí síť", XX = "vip")]
			VIP = 2,
			[Display("Any Network", "Jakákoliv síť", XX = "any")]
			Any = 3
		}


		/// <summary>
		/// Parametry pro úložiště.
		/// </summary>
		[XmlNo, Browsable(false)]
		public override string Params
		{
			get
			{
				// Format slot {2} is the protocol and {3} is the roaming mode. Each is left out
				// while it is Default, so with both at Default only packet and address appear.
				return STR.Invariant(Roam==ROAM.Default ? Protocol==IntCfg7.PROTO.Default ?
					"{0} {1}" : "{0} {1} {2}" : Protocol==IntCfg7.PROTO.Default ?
					"{0} {1} {3}" : "{0} {1} {2} {3}", FireEnum.Convert(pkt), addr, FireEnum.Convert(this.Protocol),
					FireEnum.Convert(this.Roam) );
			}
		}


		/// <summary>
		/// Nahraj do paměti.
		/// </summary>
		/// <param name="s">Proud.</param>
		public override void Read(Stream s)
		{
			// Binary layout: address, packet kind byte, then the rp byte. Write emits the same
			// order after the head and command byte.
			this.addr.Read(s);
			this.pkt = (PKT)s.b();
			this.rp = s.b();
		}


		/// <summary>
		/// Vlož do paměti.
		/// </summary>
		/// <param name="off"></param>
		public override void Prepare(ref int off)
		{
			// Reserves 17 bytes for this command. This must stay equal to what Write produces.
			off += 17;
		}


		/// <summary>
		/// Ulož do proudu.
		/// </summary>
		/// <param name="s">Proud.</param>
		public override void Write(Stream s)
		{
			WriteHead(s);
			s.b(C7.CMD.SendPkt);
			this.addr.Write(s);
			// pkt is written as its enum value, so these numeric values are part of the stored
			// format and must not be renumbered.
			s.b(pkt).b(rp);
		}


		/// <summary>
		/// Minimální verze.
		/// </summary>
		[XmlNo, Browsable(false)]
		public override ushort MinimalVersion
		{
			get	{
				// Packet kinds numbered up to CR (9) need firmware 417. Higher values, such as
				// Report (10), need 509. The address may raise this further: with Report and an
				// address needing 520, the result is 520.
				return Math.Max((int)this.pkt<=(int)PKT.CR ? (ushort)417 : (ushort)509, 
					this.addr.MinimalVersion );
			}
		}

	}; // SendPkt

	/// <summary>
	/// Čekání/zpoždění, možnost čekat buďto než něco nastane (nebo taky čekat stále než něco nastane), přes příkaz
	/// automaty na ostatní, příjem příchozí aktivity a další věci v menu Čekat &lt; příkazy.
	/// </summary>
	[Display("Wait","Čekej", EnWord="command", CzWord="příkaz")]
	public class Wait : C7.Command
	{
		/// <summary>
		/// Na co se čeká.
		/// </summary>
		[Flags, TypeConverter(typeof(FireEnum))]
		public enum WHAT
		{
			/// <summary>
			/// Pasivě čeká na stav.
			/// </summary>
			[Display("Passive", "Pasivní")]
			Passive = 0x8000,
			/// <summary>
			/// Čekej až do dokončení zápisů do reportu.
			/// </summary>
			[Display("Log Writes", "Zápisy do reportu")]
			Log	= 0x0001,
			/// <summary>
			/// Čekej až do doběhnutí SMS automatu.
			/// </summary>
			[Display("SMS Engine", "SMS automat")]
			Sms	= 0x0002,
			/// <summary>
			/// Čekej až do doběhnutí UDP automatu.
			/// </summary>
			[Display("UDP Engine", "UDP automat")]
			Pkt	= 0x0004,
			/// <summary>
			/// Čekej až do doběhnutí přenosu logu.
			/// </summary>
			[Display("Log Transmit", "Přenos reportu")]
			LL	= 0x0008,
			/// <summary>
			/// Čekej až do doběhnutí volacího automatu.
			/// </summary>
			[Display("Call Engine", "Volací automat")]
			Call = 0x0010,
			/// <summary>
			/// Pingni operátorskou síť.
			/// </summary>
			[Display("PING Test", "PING Test")]
			PING = 0x0020,
			/// <summary>
			/// Čekej dokud nebude neaktivní příjem příchozí aktivity.
			/// </summary>
			[Display("Receiver Inactive", "Příchozí neaktivita")]
			InInact	= 0x0040,
			/// <summary>
			/// Čekej dokud není příjem příchozí aktivity aktvní.
			/// </summary>
			[Display("Receiver Active", "Přichozí aktivita")]
			InActive = 0x0080,
			/// <summary>
			/// Dokud není zrušeno Povolení přístupu (pečeti).
			/// </summary>
			[Display("Access Cleared", "Zrušení přístupu")]
			NoAccess = 0x0100,
			/// <summary>
			/// Dokud není vydáno Povolení přístupu (pečetí).
			/// </summary>
			[Display("Access Granted", "Povolení přístupu")]
			Access = 0x0200,
			/// <summary>
			/// Dokud se nepřihlásí do GPRS sítě.
			/// </summary>
			[Display("GPRS Activated", "GPRS aktivováno")]
			GprsCtx	= 0x0400,
			/// <summary>
			/// Dokud se nezíská platná GPS pozice.
			/// </summary>
			[Display("GPS Valid", "Platná GPS")]
			GpsValid = 0x0800,
			/// <summary>
			/// Dokud se neověří že je v síti.
			/// </summary>
			[Display("GSM Registered", "GSM v síti")]
			GsmReg = 0x1000,
			/// <summary>
			/// Dokud není tato funkce zakázána (přes disable skupiny nebo příkaz nebo nějak).
			/// </summary>
			[Display("Until Disabled", "Dokud není zakázán")]
			Disabled = 0x2000,
			/// <summary>
			/// Dokud to ukncě automat nerozhodne.
			/// </summary>
			[Display("Forever", "Stále")]
			Never = 0x4000
		}

		/// <summary>
		/// Registr ve vzdáleném zařízení.
		/// </summary>
		protected readonly C7.RefIp addr;

		/// <summary>
		/// Až bude podmínka splněna, tak nastaví konkrétní výstup na platnou hodnotu 1, při vypršení času nastaví hodnotu
		/// na 0. Nastaví jen daný výstup, ale pro skupinu nastaví na 1 pokud je podmínka splněna, na 0 pokud vyprší čas.
		/// Jako deaktivovaný, prázdný, je tady 0 nebo 255.
		/// </summary>
		protected ushort output;


		/// <summary>
		/// Acronym
		/// </summary>
		protected override string acronym
		{	get { return "wait"; }
		}



		/// <summary>
		/// Zamez zápisu do dokumentu.
		/// </summary>
		[XmlNo, Browsable(false)]
		public override C7.CMD Code
		{
			get	{
				// The short Wait code is used only when all three extras are empty. Any address,
				// output or timeout of 0 or more switches to WaitTmo, which also carries those
				// fields.
				return this.addr.IsEmpty && this.output==0 && this.tmo<0 ? C7.CMD.Wait : C7.CMD.WaitTmo; 
			}
				
			set	{
				// Only a request for the short form changes anything. It clears address, output
				// and timeout, which is exactly the state the getter maps back to Wait.
				if (value != C7.CMD.Wait)
					return;
				this.Addr = null;
				this.Output = 255;
				this.Timeout = -1;
			}
		}


		/// <summary>
		/// Internal.
		/// </summary>
		protected WHAT what = WHAT.Passive;

		/// <summary>
		/// Časovač v rozmezí od -1 do 6553.5 s.
		/// </summary>
		protected int tmo = 300;


		/// <summary>
		/// Konstruktor.
		/// </summary>
		public Wait()
		{
			// The address is bound to this command under the property name "Addr", so it can
			// report changes under that name.
			addr = new C7.RefIp(this, "Addr");
		}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="code">Kód.</param>
		public Wait(C7.CMD code) : this() {
			// The short Wait form starts with no time limit. Every other code keeps the default of
			// 300 tenths, which is 30 s.
			if (code == C7.CMD.Wait)
				tmo = -1;
		}


		/// <summary>
		/// Časovač v rozmezí od -1 do 6553.5 s, -1 je nekonečno.
		/// </summary>
		[Display("Maximal time [s]", "Maximální čas [s]"), Help("-1 for unrestricted timeout (Wait Without Timeout). This "+
			"command is most often used in passive-forever mode which creates some delay before next command is executed "+
			"(while allowing other actions to execute in the meantime - that replaces the usage of Timer and is easier to write).", "-1 pro "+
			"neomezené čekání (Čekání bez limitu). Tento příkaz se nejčastěji používá v režimu pasivní-stále což vytvoří prodlevu před "+
			"spuštěním následujícího příkazu (s tím, že se během čekání mohou vykonávat ostatní akce - tak se dá snadno nahradit časovač "+
			"a je to čitelnější).")]
		[XmlA("tmo")]
		public double Timeout
		{	get { return this.tmo<0 ? -1d : this.tmo*0.1; }
			// Stored in tenths of a second. For example, 2.5 s becomes 25, and any negative value
			// becomes -1, meaning no limit. Fractions below 0.1 s are truncated.
			set	{	var v = value<0 ? -1 : (int)(value*10);
					// Capped so the value fits the 16-bit field written by Write: 65535 tenths is
					// 6553.5 s.
					if(v>65535)
						v = 65535;
					this.Set<int>("Timeout", ref this.tmo, v);   }
		}


		/// <summary>
		/// Skupina nebu právě tento výstup, algebraik 0 až 255 (tady jen s nemnícím se významem).
		/// </summary>
		[Display("Output", "Výstup"), Default((byte)255)]
		[XmlA("out"), TypeConverter(typeof(C7.GroupConverter))]
		[Help("Will set output or group to 1 = condition met, 0 = maximal time reached. Usefull with zero maximal "+
			"time for simple test, e.g. for valid GPS position.", "Nastaví výstup/skupinu do 1 = podmínka " +
			"splněna, 0 = vypršel maximální čas. Užitečné s nulovým maximálním časem pro prostý test, např. " +
			"na platnou GPS pozici.")]
		public byte Output
		{	get { return this.output==0 ? (byte)255 : (byte)(this.output&127); }
			set {
				// Stored encoding: 0 means no output, otherwise 0x80 | index. Output 5 is stored
				// as 0x85, and 127 or 255 is stored as 0. The getter reports 255 for none.
				value &= 127;
				if(value==127)
					value = 0;
				else
					value |= 128;
				if (this.output == value)
					return;

				// o and n are the old and new group indexes, with 127 standing for none, so a
				// group list is touched only when the index really changes.
				int o = this.output<=127 ? 127 : this.output&127;
				int n = value<=127 ? 127 : value&127;

				this.output = value;

				// Group membership is kept in step only while attached to a root. A detached
				// command just stores the value.
				if (this.root != null && o != n)
				{
					// The command leaves the old group before joining the new one, so it is never
					// listed in both.
					if (o < 127)
						this.root.grps[o].Remove(this, "Output");
					if (n < 127)
						this.root.grps[n].Add(this, "Output");
				}
				this.OnPropertyChanged("Output");
			}
		}



		/// <summary>
		/// Mimo zadrátovat na Wait - jen si pamatovat v polích parametrů.
		/// </summary>
		[Browsable(false), XmlA("passive"), XmlNoWrite, Default(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Passive
		{	get { return (this.what & WHAT.Passive) != 0; }
			// Passive and Active are the same bit seen from opposite sides. Setting one to true
			// clears the other.
			set { Set<WHAT>("Passive", ref this.what, value ? this.what|WHAT.Passive : this.what&~WHAT.Passive); }
		}


		/// <summary>
		/// Mimo zadrátovat na Wait - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("Active Waiting", "Aktivní čekání"), Default(false), XmlA("active"), TypeConverter(typeof(BoolYesNoConverter))]
		[Help("Active Waiting would stop the execution of all actions until the waiting is done. This is usually not "+
			"wanted. Passive / Background Waiting will allow other actions to execute in the meantime. Note that calling "+
			"actions containing passive/background waiting (as sub-program) will return to caller upon putting the calle "+
			"into background (waiting).", " Aktivní čekání zabrání všem akcím ve vykonávání, dokud tento příkaz neskončí. To většínou není "+
			"vhodné chování. Pasivní / V pozadí umožní vykonávání dalších akcí během čekání.  Vezměte na vědomí, "+
			"že volání akce s pasivním čekáním (jako podprogram) se vrátí k volající akci, jakmile se volaná "+
			"přesune do pozadí (čeká).")]
		public bool Active
		{	get { return (this.what & WHAT.Passive) == 0; }
			set { Set<WHAT>("Active", ref this.what, value ? this.what&~WHAT.Passive : this.what|WHAT.Passive); }
		}


		/// <summary>
		/// Mimo zadrátovat na Disable - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("Until Disabled", "Dokud není zakázaný"), Default(false), XmlA("disabled"), TypeConverter(typeof(BoolYesNoConverter))]
		[Help("The waiting is terminated if the command is disabled (by group or disabling command).", "Čekání je ukončeno, pokud je příkaz zakázán (skupinou či příkazem).")]
		public bool Disabled
		{	get { return (this.what & WHAT.Disabled) != 0; }
			set { Set<WHAT>("Disabled", ref this.what, value ? this.what|WHAT.Disabled : this.what&~WHAT.Disabled); }
		}


		/// <summary>
		/// Mimo zadrátovat na Forever - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("Wait Forever", "Čekat Stále"), Default(false), XmlA("forever"), TypeConverter(typeof(BoolYesNoConverter))]
		[Help("This option is automatically selected if no other option below is selected. This produces simple delay.", "Tato volba je automaticky "+
			"vybrána, pokud není níže vybrána žádná jiná. To vytvoří prostou prodlevu.")]
		public bool Forever
		{	get { return (this.what & WHAT.Never) != 0; }
			set { Set<WHAT>("Forever", ref this.what, value ? this.what|WHAT.Never : this.what&~WHAT.Never); }
		}


		/// <summary>
		/// A fancy one...
		/// </summary>
		[Grid(Empty=true), Display(" "), XmlNo, Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never)]
		public string _BASIC
		{	get { return ""; }
		}


		/// <summary>
		/// Mimo zadrátovat na Sms1 - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("SMS Engine", "SMS automat"), Default(false), XmlA("sms"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool Sms
		{	get { return (this.what & WHAT.Sms) != 0; }
			set { Set<WHAT>("Sms", ref this.what, value ? this.what|WHAT.Sms : this.what&~WHAT.Sms); }
		}
		/// <summary>
		/// Mimo zadrátovat na VC1 - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("Call Engine", "Volací automat"), Default(false), XmlA("call"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool Call
		{	get { return (this.what & WHAT.Call) != 0; }
			set { Set<WHAT>("Call", ref this.what, value ? this.what|WHAT.Call : this.what&~WHAT.Call); }
		}
		/// <summary>
		/// Mimo zadrátovat na UDP1 - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("UDP Engine", "UDP automat"), Default(false), XmlA("pkt"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool Pkt
		{	get { return (this.what & WHAT.Pkt) != 0; }
			set { Set<WHAT>("Pkt", ref this.what, value ? this.what|WHAT.Pkt : this.what&~WHAT.Pkt); }
		}
		/// <summary>
		/// Mimo zadrátovat na Log1 - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("Log Writes", "Zápisy do reportu"), Default(false), XmlA("log"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool LogWrite
		{	get { return (this.what & WHAT.Log) != 0; }
			set { Set<WHAT>("LogWrite", ref this.what, value ? this.what|WHAT.Log : this.what&~WHAT.Log); }
		}
		/// <summary>
		/// Mimo zadrátovat na LL1 - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("Log Transmit", "Přenos reportu"), Default(false), XmlA("ll"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool LogTrans
		{	get { return (this.what & WHAT.LL)!=0; }
			set { Set<WHAT>("LogTrans", ref this.what, value ? this.what|WHAT.LL : this.what&~WHAT.LL); }
		}


		/// <summary>
		/// A fancy one...
		/// </summary>
		[Grid(Empty=true), Display(" "), XmlNo, Default(""), ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never)]
		public string _MORE
		{	get { return ""; }
		}



		/// <summary>
		/// Mimo zadrátovat na GSM - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("GSM Registered", "GSM v síti"), Default(false), XmlA("gsm"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool Gsm
		{	get { return (this.what & WHAT.GsmReg) != 0; }
			set { Set<WHAT>("Gsm", ref this.what, value ? this.what|WHAT.GsmReg : this.what&~WHAT.GsmReg); }
		}
		/// <summary>
		/// Mimo zadrátovat na GPR - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("GPRS Activated", "GPRS aktivováno"), Default(false), XmlA("gprs"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool Gprs
		{	get { return (this.what & WHAT.GprsCtx) != 0; }
			set { Set<WHAT>("Gprs", ref this.what, value ? this.what|WHAT.GprsCtx : this.what&~WHAT.GprsCtx); }
		}
		/// <summary>
		/// Ping operátorské sítě - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("PING Test", "PING Test"), Default(false), XmlA("ping"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool Ping
		{	get { return (this.what & WHAT.PING) != 0; }
			set { Set<WHAT>("Ping", ref this.what, value ? this.what|WHAT.PING : this.what&~WHAT.PING); }
		}
		/// <summary>
		/// Mimo zadrátovat na GpsNo - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("GPS Valid", "Platná GPS"), Default(false), XmlA("gps"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool Gps
		{	get { return (this.what & WHAT.GpsValid) != 0; }
			set { Set<WHAT>("Gps", ref this.what, value ? this.what|WHAT.GpsValid : this.what&~WHAT.GpsValid); }
		}
		/// <summary>
		/// Mimo zadrátovat na Inactive - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("Receiver Inactive", "Příchozí neaktivita"), Default(false), XmlA("inactive"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool Inactive
		{	get { return (this.what & WHAT.InInact) != 0; }
			set { Set<WHAT>("Inactive", ref this.what, value ? this.what|WHAT.InInact : this.what&~WHAT.InInact); }
		}
		/// <summary>
		/// Mimo zadrátovat na Active - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("Receiver Activity", "Přichozí aktivita"), Default(false), XmlA("activity"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool Activity
		{	get { return (this.what & WHAT.InActive) != 0; }
			set { Set<WHAT>("Active", ref this.what, value ? this.what|WHAT.InActive : this.what&~WHAT.InActive); }
		}
		/// <summary>
		/// Mimo zadrátovat na NoAccess - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("Access Cleared", "Zrušení přístupu"), Default(false), XmlA("noacc"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool NoAccess
		{	get { return (this.what & WHAT.NoAccess) != 0; }
			set { Set<WHAT>("NoAccess", ref this.what, value ? this.what|WHAT.NoAccess : this.what&~WHAT.NoAccess); }
		}
		/// <summary>
		/// Mimo zadrátovat na Access - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("Access Granted", "Povolení přístupu"), Default(false), XmlA("access"), TypeConverter(typeof(BoolYesNoConverter))]
		public bool Access
		{	get { return (this.what & WHAT.Access) != 0; }
			set { Set<WHAT>("Access", ref this.what, value ? this.what|WHAT.Access : this.what&~WHAT.Access); }
		}
		/// <summary>
		/// Registr ve vzdáleném zařízení, pokud není prázdný.
		/// </summary>
		[XmlNo, Display("IP Address", "IP adresa"), Default(null)]
		public C7.GsmAddr Addr
		{	get { return this.addr; }
			// The reference object itself is kept and only its target changes. Null clears it,
			// which Code treats as empty.
			set { this.addr.Set(value); }
		}
		/// <summary>
		/// Registr ve vzdáleném zařízení, pokud není prázdný.
		/// </summary>
		[XmlA("addr"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public string AddrName
		{	get { return this.addr.Name; }
			set { this.addr.Name = value; }
		}
		/// <summary>
		/// Výchozí cíl.
		/// </summary>
		/// <returns>Objekt.</returns>
		public override C7.Obj GetTarget() { return (C7.GsmAddr)this.addr; }


		/// <summary>
		/// Parametry pro úložiště.
		/// </summary>
		[XmlNo, Browsable(false)]
		public override string Params
		{	get
			{
				var sb = new System.Text.StringBuilder();

				if (this.tmo >= 0)
					sb.add("{0}s ", this.tmo * 0.1);
				if (!this.addr.IsEmpty)
					sb.add(this.addr.ToString()).add(" ");
				if (Active)
					sb.add(Lang.cz ? "(Aktivní) " : "(Active) ");
				// Forever suppresses the condition list. The list is also skipped when no bit
				// other than Passive is set.
				if (!this.Forever && (this.what & ~WHAT.Passive)!=0)
				{
					// co records that an item was already written, so ", " separators go only
					// between items.
					bool co = false; // někdo tam je

					if (Disabled)
					{	co = true;
						sb.add(FireEnum.Convert(WHAT.Disabled));
					}
					if (this.Sms)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.Sms));
					}
					if (this.Call)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.Call));
					}
					if (this.Pkt)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.Pkt));
					}
					if (this.LogWrite)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.Log));
					}
					if (this.LogTrans)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.LL));
					}
					if (this.Gsm)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.GsmReg));
					}
					if (this.Gprs)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.GprsCtx));
					}
					if (this.Ping)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.PING));
					}
					if (this.Gps)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.GpsValid));
					}
					if (this.Inactive)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.InInact));
					}
					if (this.Activity)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.InActive));
					}
					if (this.NoAccess)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.NoAccess));
					}
					if (this.Access)
					{
						if (co)
							sb.add(", ");
						co = true;
						sb.add(FireEnum.Convert(WHAT.Access));
					}
				}
				// Output 0 means no output is set, so the "=>" suffix appears only when a group or
				// output was chosen.
				if (this.output != 0)
					sb.add(" => ").add(C7.Group.Format(Output));

				return sb.ToString();
			}
		}


		/// <summary>
		/// Nahraj do paměti.
		/// </summary>
		/// <param name="s">Proud.</param>
		public override void Read(Stream s)
		{
			this.what = (WHAT)s.w();
			// The stream does not say which form follows; the current tmo does. A negative tmo
			// (set by the Wait(C7.CMD.Wait) constructor) means the short form with no address,
			// timeout or output bytes, so tmo must be set up before Read is called.
			if(this.tmo<0)
			{	this.addr.Off = 0;
				this.tmo = -1;
				this.output = 0;
			}
			else
			{	
				// Long form order: address, then timeout in tenths of a second, then output word.
				// This must mirror Write.
				this.addr.Read(s);
				this.tmo = s.w();
				this.output = s.w();
			}
		}



		/// <summary>
		/// Vlož do paměti.
		/// </summary>
		/// <param name="off"></param>
		public override void Prepare(ref int off)
		{
			// Advances the offset by the size Write will produce: 21 for the long WaitTmo form and
			// 15 for the short Wait form.
			off += this.Code==C7.CMD.WaitTmo ? 21 : 15;
		}


		/// <summary>
		/// Ulož do proudu.
		/// </summary>
		/// <param name="s">Proud.</param>
		public override void Write(Stream s)
		{
			WriteHead(s);
			// Code is evaluated from the current fields, so the same Code that chose the command
			// byte also decides whether the tail below is written; Prepare relies on the same
			// test, so the reserved size and the written bytes agree.
			s.b(Code).w((ushort)this.what);
			if (Code==C7.CMD.WaitTmo)
			{	this.addr.Write(s);
				// A negative timeout goes out as 0xFFFF. Otherwise the value is tenths of a
				// second, e.g. 300 means 30 s.
				s.w(this.tmo<0 ? (ushort)0xFFFF : (ushort)this.tmo).w(this.output);
			}
		}


		/// <summary>
		/// Minimální verze.
		/// </summary>
		[Browsable(false)]
		public override ushort MinimalVersion
		{	get { return (ushort)((this.what&(WHAT.GsmReg | WHAT.Disabled))!=0 ? 517 : this.minver); }
		}
	}; // Wait

	/// <summary>
	/// Test/volba sítě, hledá daný operátor ve viditelných sítích.
	/// </summary>
	[Display("Network Test/Set","Test/volba sítě", EnWord="command", CzWord="příkaz")]
	public partial class NetOp : C7.Command
	{
		/// <summary>
		/// Výstup.
		/// </summary>
		protected ushort output;
		/// <summary>
		/// ID operátora.
		/// </summary>
		protected uint opid;
		
		/// <summary>
		/// Acronym
		/// </summary>
		protected override string acronym
		{	get { return "netop"; }
		}

		/// <summary>
		/// Zamez zápisu do dokumentu.
		/// </summary>
		[XmlNo, Browsable(false)]
		public override C7.CMD Code
		{	get { return C7.CMD.NetOp; }
			set	{ /* nemelo by sem prijit */ }
		}




		/// <summary>
		/// ID operátora.
		/// </summary>
		[Display("Operator ID", "ID operátora"), Default(0), XmlA("opid")]
		public uint OperId
		{	get { return this.opid; }
			set { Set<uint>("OperId", ref this.opid, value); }
		}
		/// <summary>
		/// Režim vyhledávání.
		/// </summary>
		[Display("Mode","Režim"), Default(MODE.Leave), XmlA("mode"), Grid(Odd=false)]
		public MODE Mode
		{	get { return (MODE)(this.mode & 0x03); }
			// The mode byte packs several fields. Bits 0-1 hold Mode, bits 2-3 Test, bits 4-5 Tech
			// and bit 7 Passive. Each setter masks out only its own bits.
			set { Set<byte>("Mode", ref this.mode, (byte)((this.mode & 0xFC) | (byte)value)); }
		}

		/// <summary>
		/// Technologie.
		/// </summary>
		[Display("Technology","Technologie")]
		public TECH Tech
		{	get { return (TECH)(this.mode>>4 & 0x03); }		set { Set<byte>("Tech", ref this.mode, (byte)((this.mode & 0xCF) | ((byte)value<<4))); }
		}



		/// <summary>
		/// Režim vyhledání.
		/// </summary>
		[Display("Test","Test"), Default(TEST.No), XmlA("test"), Grid(Odd=false)]
		public TEST Test
		{	get { return (TEST)(this.mode>>2 & 0x03); }
			// 0xF3 clears bits 2-3 only, and the new Test value is shifted into them.
			set { Set<byte>("Test", ref this.mode, (byte)((this.mode & 0xf3) | ((byte)value<<2))); }
		}
		/// <summary>
		/// Skupina nebu právě tento výstup, algebraik 0 až 255 (tady jen s nemnícím se významem).
		/// </summary>
		[Display("Output", "Výstup"), Default((byte)255)]
		[XmlA("out"), TypeConverter(typeof(C7.GroupConverter))]
		public byte Output
		{	get { return this.output==0 ? (byte)255 : (byte)(this.output&0x7F); }
			set {
				// Same encoding as Wait.Output: 0 means none, otherwise 0x80 | index. For example,
				// 3 is stored as 0x83 and 127 or 255 as 0.
				value &= 0x7F;
				if(value==0x7f)
					value = 0;
				else
					value |= 0x80;
				if (this.output == value)
					return;

				// 127 marks no group here, so group lists change only when the effective index
				// differs.
				int o = this.output<=127 ? 127 : this.output&0x7F;
				int n = value<=127 ? 127 : value&0x7F;

				this.output = value;

				if (this.root != null && o != n)
				{
					if (o < 127)
						this.root.grps[o].Remove(this, "Output");
					if (n < 127)
						this.root.grps[n].Add(this, "Output");
				}
				this.OnPropertyChanged("Output");
			}
		}
		/// <summary>
		/// Mimo zadrátovat na Passive - jen si pamatovat v polích parametrů.
		/// </summary>
		[Display("Passive","Pasivní"), Default(true), XmlA("passive"), Grid(Odd=false), TypeConverter(typeof(BoolYesNoConverter))]
		public bool Passive
		{	get { return (this.mode & 0x80) != 0; }
			// Bit 7 of the same mode byte. Setting or clearing it leaves Mode, Test and Tech
			// intact.
			set { Set<byte>("Passive", ref this.mode, value ? (byte)(this.mode | 0x80) : (byte)(this.mode & 0x7f)); }
		}


		/// <summary>
		/// Parametry pro úložiště.
		/// </summary>
		[XmlNo, Browsable(false)]
		public override string Params
		{	get
			{
				var r = this.opid.ToString();
				var mod = Mode;
				var tes = Test;
				// Describes the command in short form. With Mode left as is, only the test is
				// shown; with no test, only the mode; otherwise it reads "mode if test".
				if (mod == MODE.Leave)
					r += ' ' + FireEnum.Convert(tes);
				else if (tes == TEST.No)
					r += ' ' + FireEnum.Convert(mod);
				else
					r = STR.Invariant("{0} {1} {2} {3}", r, FireEnum.Convert(mod), Lang.cz ? "pokud" : "if", FireEnum.Convert(tes));
				if (this.output != 0)
					r = STR.Invariant("{0} ({1})", r, (this.output & 0x7f) + 1);
				return r;
			}
		}


		/// <summary>
		/// Nahraj do paměti.
		/// </summary>
		/// <param name="s">Proud.</param>
		public override void Read(Stream s)
		{
			// Binary layout after the command byte: mode byte, output word, then the 32-bit
			// operator ID. This must mirror Write.
			this.mode = s.b();
			this.output = s.w();
			this.opid = s.u();
		}


		/// <summary>
		/// Vlož do paměti.
		/// </summary>
		/// <param name="off"></param>
		public override void Prepare(ref int off)
		{
			// Reserves 20 bytes for this command. This must match what Write emits.
			off += 20;
		}


		/// <summary>
		/// Ulož do proudu.
		/// </summary>
		/// <param name="s">Proud.</param>
		public override void Write(Stream s)
		{
			WriteHead(s);
			// The field order must stay in step with Read.
			s.b(C7.CMD.NetOp).b(this.mode).w(this.output).u(this.opid);
		}

	}; // NetOp

}; // class C7
