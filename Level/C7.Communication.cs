/*
 * Exposes the communication settings of a C7 configuration as grid-editable properties. These
 * cover access passwords, SIM and GPRS data, the VIP and national roaming number lists, phone
 * prefixes, the server protocol and key, online-server thresholds and a confirmed-report server.
 * Most setters pass the property name and backing field to Set or SetExt, and several properties
 * are single bits packed into the flag fields f1, F and S. The VIP and national roaming properties
 * share one list, vips, whose first nroamNum entries are the roaming partners and whose remaining
 * entries are VIP numbers. MinimalVersion reads nearly all of these fields to derive the lowest
 * firmware version the configuration needs.
 */
using Solvario;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using static Solvario.Notifying;

namespace Level
{
	public partial class C7: WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7
    {
        /// <summary>
		/// Minimal firmware version according to the handle current content.
		/// If zero returns standard constant.
		/// </summary>
		[XmlNo, Browsable(false)]
		public ushort MinimalVersion
		{
			// Each later check overwrites the version rather than taking a maximum, so the order
			// matters. A later rule yielding a lower number would win, so the accmPrec/accmRate
			// rule (0x204) only applies when the value is still lower and keeps the 0x205 from
			// the hit-wake and battery rule.
			get
			{
				// Holds the instance lock for the whole evaluation, so the many field reads below
				// and the write to allow523 happen together under one lock.
				lock (this)
				{
					// allow523 is reset on every call and cleared only by the geHoriz rule or by a
					// final version above 0x25D, so it always reflects the most recent evaluation.
					allow523 = true;
                    // The starting version depends only on the unit type: MI200 or later starts at
                    // 0x1A3, and earlier types start at 0x1A1.
                    ushort v = (ushort) (utype>=UT.MI200? 0x1A3: 0x1A1);
                    if(can.CanPassive || canmde>=7) v = 0x1A4;
                    if(can.CanSpdSrc!=CSS.Old) v = 0x1A8;
                    if(canmde>=10 || crIp!=0 || ucmd.Length>0 || nroamNum>0 || timeDst!=0 || timeOff!=0) v = 0x1F5;
                    if(utype>=UT.MI250) v = 0x1F6;
                    if(!sysact.smsSending.IsEmpty || !sysact.smsSent.IsEmpty || !sysact.smsError.IsEmpty || canmde>=12) v = 0x1F8;
                    if(utype>=UT.MI300 || !sysact.motWake.IsEmpty || !sysact.nrfFirst.IsEmpty || !sysact.nrfSecond.IsEmpty || !sysact.nrfLost.IsEmpty || !sysact.canBusOn.IsEmpty || !sysact.canBusOff.IsEmpty || canmde>=14 || can.CanForce) v = 0x1F9;
                    if(crHomeConfig.first!=0 || crVipConfig.first!=0 || crRoamConfig.first!=0 || crNatConfig.first!=0 ||
                        crHomeConfig.maximal!=0 || crVipConfig.maximal!=0 || crRoamConfig.maximal!=0 || crNatConfig.maximal!=0 || ServerAccess)
                        v = 0x1FA;
                    if((canflg&CF.HybridTacho)!=0 || !sysact.gotCredit.IsEmpty) v = 0x1FC;
                    if(BsMotNow) v = 0x1FD;
                    // Counts dynamic objects the same way DynamicSizeStr does, as non-stable io
                    // entries plus timers, gps, devs and mons; reaching 0x100 objects raises the
                    // requirement. For example, 250 io with 10 stable plus 16 timers gives 256.
                    if(io.Count-io.StableCount+timers.Count+gps.Count+devs.Count+mons.Count>=0x100) v = 0x1FE;
                    if(forceExt || !ext.IsDefault(this)) v = 0x201;
                    // A gpsFreq or gpsFreq2 outside the range 0 to 1 needs 0x205, as do any
                    // hit-wake or second battery setting.
                    if(ext.hitWakeCnt!=0 || ext.hitWakeThs!=0 || !sysact.hitWake.IsEmpty || ext.gpsFreq<0 || ext.gpsFreq>1 || ext.gpsFreq2<0 || ext.gpsFreq2>1 || ext.batChrg2!=0 || ext.batOk2!=0) v = 0x205;
                    if((ext.accmPrec!=0 || ext.accmRate!=0) && v<0x204) v = 0x204;
                    if(!sysact.highG3.IsEmpty || !sysact.highG4.IsEmpty || !sysact.jamEarly.IsEmpty || !sysact.jamSure.IsEmpty || !sysact.jamMaybe.IsEmpty || ext.hiGTmo1!=0 || ext.hiGTmo2!=0 || ext.hiGTmo3!=0 || ext.hiGTmo4!=0)
                        v = 0x205;
                    if(bsmSnap>200 || canmde>=17) v = 0x207;
                    if(ext.loadGroups!=0 || !sysact.noMotWake.IsEmpty || !sysact.writeReset.IsEmpty) v = 0x209;
                    if((ext.opts&XO.AmpsIn38)!=0 || !sysact.gpsNoComm.IsEmpty) v = 0x20A;
                    // An accmRate of 5 or more needs 0x25C, whatever the earlier rules produced.
                    if(ext.accmRate>=5) v = 0x25C;
                    if(utype >= UT.MI400) v = 0x25C;
                    if((F&F2.ForgetGps)!=0) v = 0x25D;
                    // The geHoriz settings and actions need 0x25D and also clear allow523, even
                    // though 0x25D alone would not clear it at the check further down.
                    if(ext.gpsInvAge!=0 || ext.geHoriz1!=0 || ext.geHoriz2!=0 || ext.geHoriz3!=0 || 
                       !sysact.geHoriz1.IsEmpty || !sysact.geHoriz2.IsEmpty || !sysact.geHoriz3.IsEmpty)
                        {v=0x25D; allow523=false;}
                    if(!sysact.canProfile.IsEmpty) v = 0x25E;
                    if(!sysact.pwrReset.IsEmpty || !sysact.alarm.IsEmpty || !sysact.alarm2.IsEmpty || ext.alarm2min!=0) v = 0x25F;
                    if(ext.ainAvgCnt!=0 || ext.ainAvgSel!=0 || ext.netScanSeq[0]!=0 || ext.netGsmBands!=0 || 
                        ext.netM1Bands[0]!=0 || ext.netM1Bands[1]!=0 || ext.netM1Bands[2]!=0 || ext.netNBBands[0]!=0 || ext.netNBBands[1]!=0 || ext.netNBBands[2]!=0)
                        v = 0x267;
                    // Versions above 0x25D clear allow523. A result of exactly 0x25D, for example
                    // from ForgetGps alone, leaves it true.
                    if(v>0x25D) allow523 = false;
                    // This is the only step that takes a maximum: each named object in space can
                    // raise the result through its own MinimalVersion. It runs after the allow523
                    // check, so a higher version coming from a named object does not clear the
                    // flag.
                    foreach(Named n in space.Values) v = Math.Max(v, n.MinimalVersion);
					return v;
				}
			}
		}
        /// <summary>
        /// Human readable Size of Dynamic Part.
        /// </summary>
        [XmlNo, Display("Size of Dynamic Part", "Velikost dynamické části")]
        [Help("The capacity was doubled in VT/GC079, so you can go upto 200% for these devices.", "Kapacita paměti VT/GC079 je dvojnásobná, takže u těchto zařízení můžete jít až na 200%.")]
        public string DynamicSizeStr
        {
            // n counts the same objects as the 0x100 rule in MinimalVersion, plus one when ains
            // has free entries and one when extended parameters are exported.
            get
            {
                ushort sz = DynamicSize;
                int n = io.Count-io.StableCount+timers.Count+gps.Count+devs.Count+mons.Count;
                if(ains.FreeCount>0) n++;
                if(forceExt || !ext.IsDefault(this)) n++;
                // Capacity is 32 KB for MI400 and later and 16 KB otherwise, so dividing sz by
                // capacity×10.24 gives a percentage. For example, sz=8192 on a 16 KB type gives
                // 8192/163.84 = 50%, shown as "8.0 KB (50%, …)". The Czech plural uses "objekt"
                // for 1, "objekty" for 2 to 4, and "objektů" for 0 or more than 4; English uses
                // the singular only for 1.
                return Lang.lfmt("{0:F1} KB ({1:F0}%, {2} {3})", sz/1024f, sz/(((int)utype>=(int)UT.MI400?32:16)*10.24f), n, 
                    Lang.cz? (n>4 || n==0?"objektů": n==1?"objekt":"objekty"): (n==1?"object":"objects"));
            }
        }

        #region Extend Parameters
		/// <summary>
		/// Flag whether to export extended parameters even when default.
		/// </summary>
		[Display("Extend Parameters", "Rozšiř parametry")]
		[Grid(Ex=true, Refresh="MinimalFirmware,DynamicSizeStr")]
        [Default(false), Help("New parameters since FW 5.12. Set this to true if using default values but want to change them later (e.g. by SMS).", "Nové parametry od FW 5.12. Nastavte na Ano, pokud chcete umožnit pozdější změnu (třeba pomocí SMS) i v případě, že necháte běžné hodnoty."), XmlA("ext")]
		public bool Extend
		{
			// Extend is a view of forceExt. The grid refreshes MinimalFirmware and DynamicSizeStr
			// because forceExt feeds both the 0x201 rule and the object count.
			get{ return forceExt; }
			set{ SetExt("Extend", ref forceExt, value); }
        }
        #endregion

        #region Access Password and Related Settings

		/// <summary>
		/// Do not use this access parameters for "empty block".
		/// </summary>
		[XmlNo, Display(" "), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Default(""), Grid(Empty=true), EditorBrowsable(EditorBrowsableState.Never)]
		public string _ACCESS { get{ return ""; } }
		/// <summary>
		/// Do not use this access parameters for block with header.
		/// </summary>
		[XmlNo, Display("Access Password and Related Settings", "Přístupové heslo a příbuzná nastavení"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Default(""), ReadOnly(true), Grid(Header=true), EditorBrowsable(EditorBrowsableState.Never)]
		public string _ACCESS_HDR { get{ return ""; } }

		[Display("Use Password (not PIN)", "Používat heslo (ne PIN)")]
		[XmlA("usepsw"), Default(true), Sms("accessPsw"), Help("Password is always checked since FW 5.21. Both (password or pin) can be used if this option is off. Firmwares prior 5.21 will use only the one selected.", "Od FW 5.21 lze vždy použít heslo. Pokud tuto volbu vypnete, pak půjde použít obojí (heslo nebo pin). Starší firmware použije pouze to vybrané.")]
		public bool UsePsw
		{
			// The getter tests F1.AccessPsw, while the setter sets or clears bit 0x0002 of f1 and
			// leaves the other bits unchanged.
			get{ return (f1&F1.AccessPsw) != 0; }
			set{ Set("UsePsw", ref f1, (F1) (value? (int)f1|0x0002 : (int)f1&~0x0002)); }
		}
		/// <summary>
		/// Single bit meaining that password is required for communication
		/// in the direct mode.
		/// </summary>
		[Display("Requiere Password in USB Connection", "Vyžadovat heslo i po USB")]
		[XmlA("needpsw"), Default(false), Sms("localAccess"), Grid(Odd=false)]
		public bool NeedPsw
		{
			// The getter tests F1.LocalAccess, while the setter sets or clears bit 0x0004 of f1.
			get{ return (f1&F1.LocalAccess) != 0; }
			set{ Set("NeedPsw", ref f1, (F1) (value? (int)f1|0x0004 : (int)f1&~0x0004)); }
		}

		/// <summary>
		/// This message states the limits that CheckPsw enforces, so it must change whenever those
		/// limits change.
		/// </summary>
		string BadPswMessage
		{get{return Lang.cz? "Heslo musí mít minimálně 4 znaky, maximálně 15 a nesmí obsahovat mezery" : "Password must be of at least 4 characters, at most of 15 and cannot contain space";}}

		[Display("Access Password", "Přístupové heslo"), XmlA("psw")]
		[Default("picola"), Sms("psw"), Grid(Ex=true), Help("Used as SMS password and (optionaly) as access/protocol password (UDP/USB).", "Použito jako SMS heslo a (volitelně) jako přístupové heslo (UDP/USB).")]
		public string Psw
		{
			get{ return psw; }
			set{ Set("Psw", ref psw, CheckPsw(value)); }
		}
		/// <summary>
		/// A null or empty password is returned unchanged. Any other value must be 4 to 15
		/// characters with no character from STR.WhiteChars, otherwise an ArgumentException is
		/// thrown. The value is returned so callers can validate inline while passing it to Set.
		/// </summary>
		string CheckPsw(string psw)
		{
			if(psw!=null && psw.Length>0)
				if(psw.Length<4 || psw.Length>15 || STR.ContainsAny(psw, STR.WhiteChars))
					throw new ArgumentException(BadPswMessage);
			return psw;
		}

		[Display("User Passwords", "Uživatelská hesla"), Help("Password for limited SMS access.", "Heslo pro omezený SMS přístup."), Default(""), XmlA("upsw"), Sms("upsw"), Grid(Refresh="MinimalFirmware")]
		public string User
		{
			// Up to three user passwords are kept in three slots, upsw, ext.upsw2 and ext.upsw3,
			// and are shown joined by spaces with empty slots skipped.
			get{ return STR.JoinNonEmpty(" ", upsw, ext.upsw2, ext.upsw3); }
			set
			{
				// The old joined value is captured first, so a notification is raised only when
				// the visible result changes. The method notifies by hand because the slots live
				// in two objects and cannot go through a single Set call.
				string oldv = User;
				string[] pass = STR.SplitByWhite(value);
				// Every word is checked before any slot is written, so one bad password leaves all
				// three slots unchanged. Words beyond the third are checked but then dropped.
				foreach(string s in pass) CheckPsw(s);
				upsw = pass.Length>0? pass[0]: "";
				ext.upsw2 = pass.Length>1? pass[1]: "";
				ext.upsw3 = pass.Length>2? pass[2]: "";
				if(oldv!=User) OnPropertyChanged("User");
			}
		}

        [Default(""), Display("User Commands", "Uživatelské příkazy"), XmlE("ucmd"), Grid(Odd=false), Help("Commands and objects allowed in limited SMS access.\nNOTE: Actions have special flag for this.", "Příkazy a objekty dostupné i s omezeným přístupem.\nPOZNÁMKA: Akce pro toto mají vlastní přepínač.")]
		public string UserCmds
		{
			get{ return ucmd; }
			set{ Set("UserCmds", ref ucmd, value); }
		}
        #endregion

        #region GSM/GPRS
		/// <summary>
		/// Group parameter for GSM block.
		/// </summary>
		[XmlNo, Display("GSM/GPRS"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Default(""), ReadOnly(true), Grid(Header=true), EditorBrowsable(EditorBrowsableState.Never)]
		public string _GSM_GPRS_HDR { get{ return ""; } }
		[XmlNo, Display(" "), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Default(""), Grid(Empty=true), EditorBrowsable(EditorBrowsableState.Never)]
		public string _GSM_GPRS { get{ return ""; } }

		[Display("SIM PIN"), Default("1234"), XmlA("pin"), Grid(Ex=true), Help("Used to access SIM and optionaly as access/protocol password (UDP/USB).", "Použito k přístupu do SIM a volitelně jako přístupové heslo (UDP/USB).")]
		public string Pin { get{ return pin; } set{ Set("Pin", ref pin, value, @"^!?\d{4,6}$", true); } }

		[Display("GPRS APN"), Default(""), Sms("APN, cont"), XmlA("apn")]
		public string Apn { get{ return apn; } set{ Set("Apn", ref apn, value); } }

		[Display("GPRS User", "GPRS Uživatel"), Default(""), Sms("gprsName"), XmlA("gusr"), Grid(Odd=false)]
		public string GUsr { get{ return gusr; } set{ Set("GUsr", ref gusr, value); } }

		[Display("GPRS Password", "GPRS Heslo"), Default(""), Sms("gprsPsw"), XmlA("gpsw"), Grid(Odd=false)]
		public string GPsw { get{ return gpsw; } set{ Set("GPsw", ref gpsw, value); } }

		[Display("VIP List")]
        [Grid(Ex=true), Default(""), XmlE("vip"), Help("Typing '!' (exclamation mark) in the list switches from White-List to Black-List mode.", "Uvedení '!' (vykřičníku) uvnitř seznamu změní režim z White-listu na Black-list.")]
		public string Vip
		{
			get
			{
				// The list starts with "!" when F2.InvVIP is set, which marks black-list mode. The
				// first nroamNum entries of vips are skipped because they belong to NatRoam.
				StringBuilder sb = new StringBuilder();
				if((F&F2.InvVIP)!=0) sb.add("!");
				int i = nroamNum;
				foreach(uint u in vips)
				{
					if(i>0){ i--; continue; }
					sb.cs().add("{0}", u);
				}
				return sb.ToString();
			}
			set
			{
				uint n = 0;
                // Setting Count to nroamNum keeps only the roaming partners at the front of vips,
                // and the InvVIP flag is reset before the text is parsed again.
                vips.Count = nroamNum;
                F &= ~F2.InvVIP;
				// Digits build up a number in n, and any other character except '!' ends it.
				// Numbers below 10000 are dropped. For example, "!123456, 99" sets InvVIP, adds
				// 123456 and drops 99. A '!' anywhere in the text switches to black-list mode.
				foreach(char c in value)
				{
					if(c=='!') F |= F2.InvVIP;
					else if(c>='0' && c<='9') n = n*10 + (uint)(c-'0');
					else
					{
						if(n>=10000) vips.Add(n);
						n = 0;
					}
				}
				// The loop only stores a number when a separator follows it, so the last number is
				// stored here.
				if(n>=10000) vips.Add(n);
			}
		}
		[Display("National Roaming", "Národní roaming"), Default(""), Help("List of National Roaming Partners", "Seznam partnerů národního roamingu"), XmlE("natroam")]
		public string NatRoam
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				// Only the first nroamNum entries of vips are listed, which is the roaming-partner
				// part of the shared list.
				int i = nroamNum;
				foreach(uint u in vips)
				{
					if(i==0) break;
					i--;
					sb.cs().add("{0}", u);
				}
				return sb.ToString();
			}
			set
			{
                uint n = 0;
                // The old partner entries are removed from the front of vips, and the VIP numbers
                // after them stay in place.
                vips.RemoveRange(0, nroamNum);
                nroamNum = 0;
				foreach(char c in value)
				{
					if(c>='0' && c<='9') n = n*10 + (uint)(c-'0');
					else
					{
						// Each number is inserted at position nroamNum and the counter is then
						// incremented, so partners stay in input order ahead of the VIP numbers.
						// For example, "23001 23002" goes to positions 0 and 1 with nroamNum=2.
						// Here '!' is an ordinary separator.
						if(n>=10000) vips.Insert((int)nroamNum++, n);
						n = 0;
					}
				}
				if(n>=10000) vips.Insert((int)nroamNum++, n);
			}
		}
        #endregion

        #region Roaming
		[Display("International Prefix", "Mezinárodní prefix"), Default(""), Help("International Phone Number Prefix without '+' or 00 (e.g. '44' for UK, '1' for USA, '1202' for Washington)", "Prefix mezinárodního formátu tel. čísel bez '+' či 00 (např. '420' pro ČR, '421' pro SK, '44' pro UK)")]
		[XmlA("interPfx")]
		public string InterPrefix
		{
			get{ return interPfx; }
			set
			{
				// A null value becomes empty. One leading '+' or "00" is removed, and the rest is
				// cut to 7 characters. For example, "+420" becomes "420", and "00441234567890"
				// becomes "4412345".
				if(value==null) value = "";
				if(value.Length>0)
				{
					if(value[0]=='+') value = value.Substring(1);
					else if(value.StartsWith("00")) value = value.Substring(2);
					if(value.Length>7) value = value.Substring(0, 7);
				}
				Set("InterPrefix", ref interPfx, value);
			}
		}
		[Display("Local Prefix", "Lokální prefix"), Default(""), Help("Local Phone Number Prefix (e.g. '0' for UK, mostly empty)", "Prefix lokálního formátu tel. čísel (např. '0' pro UK, většinou prázdné)")]
		[XmlA("localPfx"), Grid(Odd=false)]
		public string LocalPrefix
		{
			get{ return localPfx; }
			set
			{
				// A null value becomes empty, and anything longer than 6 characters is cut to its
				// first 6.
				if(value==null) value = "";
				if(value.Length>6) value = value.Substring(0, 6);
				Set("LocalPrefix", ref localPfx, value);
			}
		}
		[Display("GPRS Roaming", "GPRS roaming"), XmlA("roam")]
        [Default(RoamFlag.Home), Help("This parameter is used whenever roaming flag is missing (e.g. when using confirmed server in commands) and for answers to packets from unknown source (e.g. direct connection from IDE, Link Server or any other server that is not in configuration).", "Tento parameter se použije vždy, když není uveden roamingový příznak (např. při použití potvrzovaného serveru v příkazech) a pro odpovědi na pakety z neznámého zdroje (např. přímé spojení z IDE nebo Link Serveru či jakéhokoliv jiného serveru neuvedeného v konfiguraci)."), Sms("gprsRoam,udpRoam"), Grid(Ex=true)]
		public RoamFlag GprsRoam
		{
			// This is stored in udpRoamFlg, matching its "udpRoam" SMS name.
			get{ return udpRoamFlg; }
			set{ Set("GprsRoam", ref udpRoamFlg, value); }
		}

        #endregion

        #region Server Communitacion Server Parameters
		/// <summary>
		/// Do not use this serveraccess parameters for "empty block".
		/// </summary>
		[XmlNo, Display(" "), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Default(""), Grid(Empty=true), EditorBrowsable(EditorBrowsableState.Never)]
		public string _SERVER { get{ return ""; } }

		/// <summary>
		/// Do not use this serveraccess parameters for block with header.
		/// </summary>	
		[XmlNo, Display("Communication with Server", "Komunikace se serverem"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Default(""), ReadOnly(true), Grid(Header=true), EditorBrowsable(EditorBrowsableState.Never)]
		public string _SERVER_HDR { get{ return ""; } }
		[Display("Protocol (Packet Coding Type)", "Protokol (typ kódování paketů)")]
		[XmlA("proto"), Default(PROTOCOL.p00p07), Sms("proto, udpProto"), Grid(Ex=true), Help("Recommended protocol is AES (Ciphered Protocol #2). Packet = Protocol #2 Plain, Stream = Protocol #1 (GB060).", "Doporučený protokol je AES (šifrovaný protokol #2). Paket = protokol #2 nešifrovaný, Proud = protokol #1 (GB060).")]
        public PROTOCOL Proto
        {
            get { return proto; }
            set { Set("Proto", ref proto, value); }
        }

		[Display("Cipher Key (for AES)", "Šifrovací klíč (pro AES)"), Default(typeof(Solvario.Key128), "00000000000000000000000000000000"), XmlE("key"), Help("Delete the value and press enter to generate new random key.\nIt is not recommended to use 00000000000000000000000000000000 as cipher key. It could result in various errors as this value could also mean 'do not use encryption'.", "Vymažte hodnotu a odentrujte pro vygenerování nového náhodného klíče.\nNedoporučujeme používat 00000000000000000000000000000000 jako šifrovací klíč. Mohlo by docházet k různým chybám, protože tato hodnota může být též brána jako 'nešifruj'."), Sms("cipkey"), Grid(Ex=true, Odd=false)]
		public Solvario.Key128 Key { get{ return key; } set{ Set("Key", ref key, value); } }
		[Display("Access Granted to Server", "Přístup serveru bez hesla"), XmlA("oracc"), Default(false), Sms("serverAccess"), Grid(Refresh="MinimalFirmware")]
		public bool ServerAccess { get{ return (F&F2.OrAcc)!=0; } set{ Set("ServerAccess", ref F, (F2) (value? (int)F |(1<<23) : (int)F & ~(1<<23))); } }
		[Display("Requiere Device ID Prefix", "Vyžadovat prefix s výrobním číslem"), XmlA("needMark"), Default(false), Grid(Odd=false)]
		public bool NeedMark { get{ return (F&F2.NeedMark)!=0; } set{ Set("NeedMark", ref F, (F2) (value? (int)F |(1<<22) : (int)F & ~(1<<22))); } }
		[Display("Automatic report sending","Odesílat report automaticky"), XmlA("autoReport"), Default(true), Grid(Odd=false)]
		public bool AutoReport { get{ return (S&SF.NoReport)==0; } set{ Set("AutoReport", ref S, (SF) (value? (int)S & ~(1<<29) : (int)S |(1<<29))); } }
        #endregion

        #region Online server settings
		[XmlNo, Display(" "), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Default(""), Grid(Empty=true), EditorBrowsable(EditorBrowsableState.Never)]
		public string _ORSERVER { get{ return ""; } }

		[XmlNo, Sms("orServer"), Display("Online Server", "Online server"), Default(null), Grid(Ex=true)]
        [TypeConverter(typeof(RefConverter.Server))]
		public GsmAddr Server
		{
			get{ return server;	}
			// The value is copied into the existing server object through server.Set, and the
			// field is never replaced. Server is XmlNo, so it is saved through ServerName instead.
			set{ server.Set(value); }
		}

		[XmlA("server"), Default("")]
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public string ServerName
		{
			// Only the server's name is stored in XML, under the "server" attribute.
			get{ return server.Name; }
			set { server.Name = value; }
		}

		[Display("Minimal delay [s]", "Minimální prodleva [s]"), XmlA("orTime")]
		[Sms("orTime"), Grid(Odd=false)]
		public ushort OrTime { get{ return orTime; } set{ Set("OrTime", ref orTime, value); } }

		[Display("Minimal data size", "Minimální velikost dat"), XmlA("orLimit")]
		[Sms("orLimit"), Grid(Odd=false)]
		public uint OrLimit { get{ return orLimit+1; } set{ Set("OrLimit", ref orLimit, value==0?0:value-1); } }
        #endregion

        #region Additional Server Settings
		/// <summary>
		/// Do not use this serveraccess parameters for "empty block".
		/// </summary>
		[XmlNo, Display(" "), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Default(""), Grid(Empty=true), EditorBrowsable(EditorBrowsableState.Never)]
		public string _CNFLOG { get{ return ""; } }
		[Display("Conf. Report Server", "Server potvrzovaného reportu"), Sms("crServer"), XmlNo]
		[Default(""), Grid(Ex=true)]
        public string CrServer
        {
            // A zero crIp means no confirmed-report server is set, and an empty string is shown.
            // Otherwise the address and crPort are formatted together.
            get { return crIp!=0? IpAddressConverter.Convert(crIp, crPort): ""; }
            set
            {
                if(value==null) value = "";
                value = value.Trim();
                // The text is trimmed first. Entering the text already shown returns early, so
                // nothing is cleared and no notification is raised.
                if(CrServer==value) return;
                byte a=0, b=0, c=0, e=0;
                // If only four numbers are given, the port defaults to 0x8000. Empty text sets
                // both address and port to zero, which clears the server.
                ushort d = 0x8000;
                if(value.Length==0) { d = 0; }
                else
                {
                    // Separators come from GsmAddr.AddressSeparators and empty parts are removed.
                    // The first four parts must parse as bytes and the optional fifth as a ushort
                    // port; any further parts are ignored. Each failure goes to Throw.Arg.
                    string[] ip = value.Split(GsmAddr.AddressSeparators, StringSplitOptions.RemoveEmptyEntries);
                    if(ip.Length<4) Throw.Arg("IP Address", "Less than four numbers");
                    if(!byte.TryParse(ip[0], out a)) Throw.Arg("IP Address", "Could not parse first number");
                    if(!byte.TryParse(ip[1], out b)) Throw.Arg("IP Address", "Could not parse second number");
                    if(!byte.TryParse(ip[2], out c)) Throw.Arg("IP Address", "Could not parse third number");
                    if(!byte.TryParse(ip[3], out e)) Throw.Arg("IP Address", "Could not parse fourth number");
                    if(ip.Length>4 && !ushort.TryParse(ip[4], out d)) Throw.Arg("IP Port");
                }
                // first must be computed before crIp and crPort are overwritten. It is true only
                // when no confirmed server existed and all three checked configs are empty, and in
                // that case CrClear(false) runs after the new address is stored.
                bool first = crIp==0 && crPort==0 && crHomeConfig.IsEmpty && crVipConfig.IsEmpty && crRoamConfig.IsEmpty;
                crIp = (uint) a<<24 | (uint) b<<16 | (uint) c<<8 | e;
                crPort = d;
                if(first) CrClear(false);
                OnPropertyChanged("CrServer");
            }
        }
        
        #endregion
    }
}
