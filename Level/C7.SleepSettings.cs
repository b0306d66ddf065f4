/*
 * Exposes the device's connection, sleep, wake-up, sensor-limit and lean-detection settings as
 * editable text, number and bool properties, and converts each value to and from packed storage.
 * That storage is IP addresses held as a uint plus a port, configuration records, bits in F and
 * ext.opts, and bytes scaled into fixed units. Most setters reject or normalise the input, return
 * early when nothing changes, and then raise OnPropertyChanged. Properties stored in ext go
 * through SetExt, which also marks the size as dirty. ConfReport joins the connection settings
 * into one semicolon-separated string and splits it back by calling the individual setters.
 * Constant-empty string properties serve only as spacer and header rows.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Solvario;
using static Solvario.Notifying;

namespace Level
{
    public partial class C7 : WithDirtyFlag, IDeserializationCallback, IMassUpdate, INamed, IC7
    {
        [Display("Backup C.R. Server", "Záložní server p.r.")]
        [XmlNo, Default("")]
        [Grid(Ex = true, Odd = false)]
        public string BcrServer
        {
            // A zero address means no backup server, so the getter returns an empty string and the
            // stored port is not shown.
            get { return (bcrIp != 0) ? IpAddressConverter.Convert(bcrIp, bcrPort) : ""; }
            set
            {
                // Null counts as empty, and surrounding whitespace is removed before the value is
                // compared with the current formatted value, so re-entering the same server
                // changes nothing and raises no event.
                if (value == null) value = ""; else value = value.Trim();
                if (BcrServer == value) return;
                byte a, b, c, d;
                // 32768 is the port used when the text gives only four numbers.
                ushort e = 32768;
                if (value.Length == 0)
                {
                    // Empty input clears both the address and the port. The code still falls
                    // through to the notification below.
                    a = b = c = d = 0;
                    e = 0;
                }
                else
                {
                    // Parts one to four are the address octets and an optional fifth part is the
                    // port. Any parts after the fifth are ignored, and empty pieces between
                    // separators are dropped.
                    string[] l = value.Split(GsmAddr.AddressSeparators, StringSplitOptions.RemoveEmptyEntries);
                    if (l.Length < 4) Throw.Arg("IP Address", "Less than four numbers");
                    if (!byte.TryParse(l[0], out a)) Throw.Arg("IP Address", "Could not parse first number");
                    if (!byte.TryParse(l[1], out b)) Throw.Arg("IP Address", "Could not parse second number");
                    if (!byte.TryParse(l[2], out c)) Throw.Arg("IP Address", "Could not parse third number");
                    if (!byte.TryParse(l[3], out d)) Throw.Arg("IP Address", "Could not parse fourth number");
                    if (l.Length > 4 && !ushort.TryParse(l[4], out e)) Throw.Arg("IP Port");
                }
                bcrIp = (uint)a << 24 | (uint)b << 16 | (uint)c << 8 | d;
                bcrPort = e;
                // Setting or clearing the backup server turns a zero ping count into 5, the same
                // value that CrSizes uses when its fourth number is left out.
                if (bcrAfter == 0) bcrAfter = 5;
                OnPropertyChanged("BcrServer");
            }
        }

        /// <summary>
        /// Restores the packet sizes, the backup ping count and all four network configurations to
        /// fixed values. Addresses and ports are zeroed only when ip is true, which allows the
        /// tuning to be reset while the configured servers are kept.
        /// </summary>
        void CrClear(bool ip)
        {
            if (ip)
            {
                crIp = bcrIp = 0;
                crPort = bcrPort = 0;
            }
            crPktSize = 1300;
            crBadSize = 100;
            crBadAfter = 3;
            bcrAfter = 5;
            crHomeConfig.Set(1, 200, 100, 100, 3000, 60000);
            crNatConfig.Set(1, 200, 100, 100, 3000, 60000);
            crVipConfig.Set(1, 200, 100, 100, 3000, 60000);
            crRoamConfig.Set(1, 200, 100, 100, 3000, 60000);
        }

        /// <summary>
        /// The four network-configuration properties share one pattern. Null or empty text becomes
        /// the same default string, and text equal to the current ToString output skips Parse and
        /// the notification.
        /// </summary>
        [Display("In Home Network", "V domácí síti")]
        [CrHelp, XmlNo, Default("")]
        [Grid(Refresh = "CrServer,MinimalFirmware")]
        [Editor(typeof(CrConfig.Editor), typeof(UITypeEditor))]
        public string CrHomeCfg
        {
            get { return crHomeConfig.ToString(); }
            set
            {
                if (STR.IsNullOrEmpty(value)) value = "1B 2s *1 **1 30s 600s";
                if (value == CrHomeCfg) return;
                crHomeConfig.Parse(value);
                OnPropertyChanged("CrHomeCfg");
            }
        }
        [Display("In National Roaming", "V národním roamingu")]
        [CrHelp, XmlNo, Default("")]
        [Grid(Refresh = "CrServer,MinimalFirmware", Odd = false)]
        [Editor(typeof(CrConfig.Editor), typeof(UITypeEditor))]
        public string CrNatCfg
        {
            get { return crNatConfig.ToString(); }
            set
            {
                if (STR.IsNullOrEmpty(value)) value = "1B 2s *1 **1 30s 600s";
                if (value == CrNatCfg) return;
                crNatConfig.Parse(value);
                OnPropertyChanged("CrNatCfg");
            }
        }

        [Display("In VIP Network", "Ve VIP síti")]
        [CrHelp, XmlNo, Default("")]
        [Grid(Refresh = "CrServer,MinimalFirmware")]
        [Editor(typeof(CrConfig.Editor), typeof(UITypeEditor))]
        public string CrVipCfg
        {
            get { return crVipConfig.ToString(); }
            set
            {
                if (STR.IsNullOrEmpty(value)) value = "1B 2s *1 **1 30s 600s";
                if (value == CrVipCfg) return;
                crVipConfig.Parse(value);
                OnPropertyChanged("CrVipCfg");
            }
        }
        [Display("In Other Roaming", "V ostatním roamingu")]
        [CrHelp, XmlNo, Default("")]
        [Grid(Refresh = "CrServer,MinimalFirmware", Odd = false)]
        [Editor(typeof(CrConfig.Editor), typeof(UITypeEditor))]
        public string CrRoamCfg
        {
            get { return crRoamConfig.ToString(); }
            set
            {
                if (STR.IsNullOrEmpty(value)) value = "1B 2s *1 **1 30s 600s";
                if (value == CrRoamCfg) return;
                crRoamConfig.Parse(value);
                OnPropertyChanged("CrRoamCfg");
            }
        }

        [Display("Packet Sizes", "Velikosti paketů")]
        [Help("Big Size, Number of Big Packets, Small Size, Backup Pings After Unconfirmed", "Základní velikost, počet velkých paketů, velikost malých, pingy na záložní po nepotrvzených")]
        [XmlNo, Default("")]
        [Grid(Refresh = "CrServer,BcrServer,MinimalFirmware")]
        public string CrSizes
        {
            // Formats packet size, big-packet count, small size and backup pings; for example
            // 1300, 3, 100, 5 gives "1300B x3 100B p5".
            get { return STR.Invariant("{0:D}B x{1:D} {2:D}B p{3:D}", crPktSize, crBadAfter, crBadSize, bcrAfter); }
            set
            {
                // Empty input falls back to the same text the getter would produce for the default
                // numbers 1300, 3, 100 and 5.
                if (STR.IsNullOrEmpty(value)) value = "1300B x3 100B p5";
                string[] v = STR.SplitByWhite(value);
                if (v.Length < 3 || v.Length > 4)
                    Throw.Arg("Three to four numbers expected [start size, good count, bad size, backup pings after]");
                // A single trailing unit letter is removed from the size tokens and a single
                // leading letter from the count tokens, so "1300B x3 100B p5" becomes 1300, 3, 100
                // and 5. Bare numbers are accepted as they are.
                if (Char.IsLetter(v[0], v[0].Length - 1)) v[0] = v[0].Substring(0, v[0].Length - 1);
                if (Char.IsLetter(v[1], 0)) v[1] = v[1].Substring(1);
                if (Char.IsLetter(v[2], v[2].Length - 1)) v[2] = v[2].Substring(0, v[2].Length - 1);
                // ushort.Parse and byte.Parse throw on non-numeric or out-of-range text, such as a
                // size above 65535 or a count above 255. Every value is parsed before any field is
                // assigned, so a failure leaves all four old values unchanged.
                ushort x = ushort.Parse(v[0]);
                byte p = byte.Parse(v[1]);
                ushort y = ushort.Parse(v[2]);
                // With only three tokens, the backup ping count resets to 5 and does not keep its
                // previous value.
                byte q = 5;
                if (v.Length == 4)
                {
                    if (Char.IsLetter(v[3], 0)) v[3] = v[3].Substring(1);
                    q = byte.Parse(v[3]);
                }
                // Unlike the other setters, this one has no equality check, so it raises the
                // notification even when the numbers are unchanged.
                crPktSize = x;
                crBadAfter = p;
                crBadSize = y;
                bcrAfter = q;
                OnPropertyChanged("CrSizes");
            }
        }

        [XmlE("conf-report"), Browsable(false)]
        [Default("")]
        public string ConfReport
        {
            // Returns empty when no primary server address is set. The field order is CrServer,
            // home, VIP, roaming, sizes, optional backup server, then national. The backup field
            // is included only when a backup address exists, giving six fields without it and
            // seven with it.
            get { return (crIp != 0) ? STR.Invariant(bcrIp == 0 ? "{0}; {1}; {2}; {3}; {4}; {6}" : "{0}; {1}; {2}; {3}; {4}; {5}; {6}", CrServer, CrHomeCfg, CrVipCfg, CrRoamCfg, CrSizes, BcrServer, CrNatCfg) : ""; }
            set
            {
                // The parts are not trimmed here, so each setter deals with its own spaces.
                // Assignments run in order, and each one raises its own notification.
                string[] a = value.Split(new[] { ';' });
                CrServer = a.Length > 0 ? a[0] : "";
                CrHomeCfg = a.Length > 1 ? a[1] : "";
                CrVipCfg = a.Length > 2 ? a[2] : "";
                CrRoamCfg = a.Length > 3 ? a[3] : "";
                CrSizes = a.Length > 4 ? a[4] : "";
                // Only a seven-part string carries a backup server. With six parts, a[5] is read
                // as the national configuration and the backup server is cleared, which mirrors
                // the getter's two layouts.
                BcrServer = a.Length > 6 ? a[5] : "";
                CrNatCfg = a.Length > 6 ? a[6] : a.Length > 5 ? a[5] : "";
            }
        }

        /// <summary>
        /// A read-only, always-empty property that only reserves a blank row before the wake-up
        /// group.
        /// </summary>
        [Display(" ")]
        [XmlNo, Default("")]
        [ReadOnly(true), Grid(Empty = true), EditorBrowsable(EditorBrowsableState.Never)]
        public string _BSLEEP { get { return ""; } }
        /// <summary>
        /// An always-empty property whose display name acts as the heading of the wake-up settings.
        /// </summary>
        [Display("Wake-up from Low Power Mode (92+)", "Probouzení z nízké spotřeby (92+)")]
        [Grid(Header = true), XmlNo, Default("")]
        [ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never)]
        public string _BSLEEPH { get { return ""; } }

        [Display("No Wake-up Delay", "Bez prodlevy probuzení")]
        [Help("'Yes' have the same meaning as filling zero in following period", "'Ano' má stejný efekt jako nastavit interval níže na nulu")]
        [XmlA("bsmnow"), Default(false)]
        [Grid(Odd = false, Refresh = "MinimalFirmware")]
        public bool BsMotNow { get { return (F & F2.BsMotNow) != 0; } set { Set("BsMotNow", ref F, (F2)(value ? F | F2.BsMotNow : F & ~F2.BsMotNow)); } }

        [Display("Motion Wake-up Period [minutes]", "Interval probouzení pohybem [minut]")]
        [XmlA("bsmSnap"), Default((ushort)0)]
        [Grid(Ex = true)]
        [Sms("profile \\i motion\\i0 ,\\i always\\i0 ,\\i start\\i0", "Change profile of universal configuration for GC092/95 (since FW 5.09)", "Nastavení profilu s univerzální konfigurací pro GC092/95 (od FW 5.09)", InSummary = false)]
        [Help(
            "Will re-schedule wakeup after motion detection:\n" +
            "1. To nearest time, that is multiple of this interval (Time Grid Mode).\n" +
            "2. If this minimal sleep-duration was not reached (Minimal Sleep Time Mode).\n" +
            "WARNING: 4B P2Time for records must be used if Minimal Time Mode is used.",
            "Přeplánuje probuzení po detekci pohybu:\n" +
            "1. Na nejbližší čas, který je násobkem tohoto intervalu (režim časové mřížky).\n" +
            "2. Pokud nebyla dosažena tato minimální doba spánku (režim minimální doby spánku).\n" +
            "VAROVÁNÍ: V režimu minimální doby spánku musí být pro záznamy použit 4B P2Time (zkrácený formát)."
        )]
        public ushort BsmSnap
        {
            // Two encodings share one byte. Stored values above 200 hold minutes directly with 200
            // added, and the rest count 5-minute steps. For example, stored 6 reads as 30 and
            // stored 207 reads as 7.
            get { return (ushort)(bsmSnap > 200 ? bsmSnap - 200 : bsmSnap * 5); }
            // Only values under 55 that are not multiples of 5 use the direct form: 7 is stored as
            // 207. All other values are divided by 5 with truncation and capped at 200 steps: 57
            // becomes 55, and anything from 1000 up reads back as 1000.
            set { Set("BsmSnap", ref bsmSnap, value < 55 && value % 5 != 0 ? (byte)(value + 200) : (byte)Math.Min(value / 5, 200)); }
        }

        [Display("RTC Alarm #2 [minutes] (UNI 2.0: GSM)", "Budík #2 [minut] (UNI 2.0: GSM)")]
        [XmlA("alarm2"), Default((ushort)0)]
        public ushort Alarm2 { get { return ext.alarm2min; } set { Set("Alarm2", ref ext.alarm2min, value); } }

        [Display("Wake-up Without Motion Period [h / h:m]", "Interval probouzení bez pohybu [h / h:m]")]
        [XmlA("bswake")]
        [Sms("profile \\i motion\\i0 ,\\i always\\i0 ,\\i start\\i0,\\i measure\\i0", "Change profile of universal configuration for GC092/95 (since FW 5.09, measure since 5.12)", "Nastavení profilu s univerzální konfigurací pro GC092/95 (od FW 5.09, měření od FW 5.12)")]
        [Help("Interval for positions without motion detection / maximal time between positions.", "Interval pro pozice bez detekce pohybu / maximální doba mezi pozicemi.")]
        public string BsWake
        {
            get
            {
                // A stored 0 means half an hour. Values from 1 to 127 are whole hours. When the
                // top bit is set, the low seven bits are minutes shown as h:mm; for example 218
                // gives 90 minutes, shown as "1:30".
                byte b = bswake;
                if (b == 0) return FltConverter.Convert(0.5f);
                if (b < 128) return FltConverter.Convert(b);
                b &= 127;
                return String.Format(Lang.Info, "{0}:{1:D2}", b / 60, b % 60);
            }
            set
            {
                int i = value.IndexOf(':');
                if (i < 0)
                {
                    float f;
                    if (!FltConverter.Convert(value, out f))
                        throw new FormatException();
                    // Without a colon the text is read as hours. Values at or below 0.7 store the
                    // half-hour code 0. Others are rounded with Math.Round's default to-even rule
                    // (2.5 gives 2, 2.6 gives 3) and capped at 24.
                    Set("BsWake", ref bswake, f <= 0.7f ? (byte)0 : (byte)Math.Round(Math.Min(24, f)));
                    return;
                }
                byte h = byte.Parse(value.Substring(0, i));
                byte m = byte.Parse(value.Substring(i + 1));
                // With a colon, hours under 2 are stored as total minutes with the top bit set, so
                // "1:30" stores 128 | 90. From 2 hours up the minutes are dropped and the hours
                // are capped at 24, so "3:45" stores 3. byte.Parse throws on parts outside 0–255.
                Set("BsWake", ref bswake, (byte)(h < 2 ? 128 | h * 60 + m : h < 24 ? h : 24));
            }
        }
        /// <summary>
        /// Follows the ShouldSerialize naming convention. It reports false only for stored 0, the
        /// half-hour setting.
        /// </summary>
        bool ShouldSerializeBsWake() { return bswake != 0; }

        [Display("Wake-up Offset [h]", "Posunutí probouzení [h]")]
        [Help("Time of first position", "Čas první pozice")]
        [XmlA("bsoff"), Default(0f)]
        [Sms("profile \\i motion\\i0 ,\\i always\\i0 ,\\i start\\i0", "Change profile of universal configuration for GC092/95 (since FW 5.09)", "Nastavení profilu od FW 5.09 s univerzální konfigurací pro GC092/95", InSummary = false)]
        public float BsOff { get { return bsoff * 0.25f; } set { Set("BsOff", ref bsoff, FireMath.sb(value, 4, -12, 24)); } }

        [Display("Wake-up Timing Mode (w/o motion)", "Režim časování probouzení (bez pohybu)")]
        [Help("Timing Mode for positions without motion detection", "Režim časování pro pozice bez detekce pohybu")]
        [XmlA("bsmode1")]
        [Default(BS1.Grid)]
        public BS1 BsMaxMode { get { return ((F & F2.BsMaxMode) != 0) ? BS1.Max : BS1.Grid; } set { Set("BsMaxMode", ref F, (F2)(value == BS1.Max ? F | F2.BsMaxMode : F & ~F2.BsMaxMode)); } }

        [Display("Motion Wake-up Timing Mode", "Režim časování probouzení pohybem")]
        [Help(
            "Timing Mode for positions after motion detection\n" +
            "WARNING: 4B P2Time for records must be used if Minimal Time Mode is used.",
            "Režim časování pro pozice po detekci pohybu\n" +
            "VAROVÁNÍ: V režimu minimální doby spánku musí být pro záznamy použit 4B P2Time (zkrácený formát)."
        )]
        [XmlA("bsmode2"), Default(BS2.Min)]
        [Grid(Odd = false)]
        public BS2 BsMinMode { get { return ((F & F2.BsMinMode) != 0) ? BS2.Min : BS2.Grid; } set { Set("BsMinMode", ref F, (F2)(value == BS2.Min ? F | F2.BsMinMode : F & ~F2.BsMinMode)); } }

        [Display("Randomized Wakeup [s]", "Náhodnost probouzení [s]")]
        [XmlA("bsRandom"), Default((ushort)300)]
        [Grid(Odd = false)]
        public ushort BsRandom { get { return bsRandom; } set { Set("BsRandom", ref bsRandom, value); } }

        [Display(" ")]
        [XmlNo, Default("")]
        [ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Grid(Empty = true)]
        public string _GC9X_MORE { get { return ""; } }

        [Display("Wakeup by external power (VT+)", "Probouzet externím napájením (VT+)")]
        [XmlA("wakeExtPwr"), Default(false)]
        [Grid(Refresh = "MinimalFirmware")]
        public bool WakeExtPwr { get { return (F & F2.ExtPwrWake) != 0; } set { Set("WakeExtPwr", ref F, (F2)(value ? F | F2.ExtPwrWake : F & ~F2.ExtPwrWake)); } }
        [Display("Wakeup from IN5 (GC095)", "Probouzet od IN5 (GC095)")]
        [XmlA("wakeBin5"), Default(false)]
        public bool WakeBin5 { get { return (F & F2.WakeBin5) != 0; } set { Set("WakeBin5", ref F, (F2)(value ? F | F2.WakeBin5 : F & ~F2.WakeBin5)); } }
        [Browsable(false), XmlNoWrite, EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool WakeBin1 { get { return WakeBin5; } set { WakeBin5 = value; } }
        [Display("Wake by log. 1", "Probouzet log. 1")]
        [XmlA("rising5"), Default(false)]
        [Grid(Odd = false)]
        public bool Rising5 { get { return (ext.opts & XO.InvBin5Wake) != 0; } set { Set("Rising5", ref ext.opts, (XO)(value ? ext.opts | XO.InvBin5Wake : ext.opts & ~XO.InvBin5Wake)); } }

        [Display("Measurement Period [minutes]", "Interval měření [minut]")]
        [XmlA("measure"), Default((byte)0)]
        [Sms("profile \\i motion\\i0 ,\\i always\\i0 ,\\i start\\i0,\\i measure\\i0", "Change profile of universal configuration for GC092/95 (since FW 5.12)", "Nastavení profilu s univerzální konfigurací pro GC092/95 (od FW 5.12)", InSummary = false)]
        [Grid(Refresh = "MinimalFirmware,DynamicSizeStr")]
        public byte Measure { get { return ext.measure; } set { SetExt("Measure", ref ext.measure, value); } }

        [Display("Minimal Acceptable Temperature [°C]", "Minimální přijatelná teplota [°C]")]
        [XmlA("lotemp"), Default((sbyte)(-128))]
        [Sms("lotemp")]
        [Grid(Refresh = "MinimalFirmware,DynamicSizeStr")]
        public sbyte LowTemp { get { return ext.lotemp; } set { SetExt("LowTemp", ref ext.lotemp, value); } }
        [Display("Maximal Acceptable Temperature [°C]", "Maximální přijatelná teplota [°C]")]
        [XmlA("hitemp"), Default((sbyte)127)]
        [Sms("hitemp")]
        [Grid(Refresh = "MinimalFirmware,DynamicSizeStr", Odd = false)]
        public sbyte HighTemp { get { return ext.hitemp; } set { SetExt("HighTemp", ref ext.hitemp, value); } }
        [Display("Minimal Acceptable Humidity [%]", "Minimální přijatelná vlhkost [%]")]
        [XmlA("lohumid"), Default((byte)0)]
        [Sms("lohumid")]
        [Grid(Refresh = "MinimalFirmware,DynamicSizeStr")]
        public float LowHumid { get { return ext.lohumid * (100f / 255f); } set { SetExt("LowHumid", ref ext.lohumid, FireMath.b(value, 255f / 100f)); } }
        [Display("Maximal Acceptable Humidity [%]", "Maximální přijatelná vlhkost [%]")]
        [XmlA("hihumid"), Default((byte)255)]
        [Sms("hihumid")]
        [Grid(Refresh = "MinimalFirmware,DynamicSizeStr", Odd = false)]
        public float HighHumid { get { return ext.hihumid * (100f / 255f); } set { SetExt("HighHumid", ref ext.hihumid, FireMath.b(value, 255f / 100f)); } }
        [Display("Add mAmps to REC 38", "Přidat mAmps do REC 38")]
        [XmlA("rec38amps"), Default(false)]
        [Grid(Refresh = "MinimalFirmware,DynamicSizeStr")]
        public bool Rec38Amps { get { return (ext.opts & XO.AmpsIn38) != 0; } set { SetExt("Rec38Amps", ref ext.opts, (XO)(value ? ext.opts | XO.AmpsIn38 : ext.opts & ~XO.AmpsIn38)); } }

        [Display(" ")]
        [XmlNo, Default("")]
        [ReadOnly(true), Grid(Empty = true), EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string _LEAN { get { return ""; } }
        [Display("Lean Detection Threshold [m/s^2]", "Citlivost detekce náklonu [m/s^2]")]
        [XmlA("leanDelta"), Default(0f)]
        [Sms("leanDelta")]
        [Grid(Refresh = "MinimalFirmware,DynamicSizeStr")]
        [Help("1 ~ 6°, 2 ~ 11°, 3 ~ 17°, 5 ~ 29°, 7 ~ 41°, 10 ~ 60°")]
        public float LeanDelta { get { return ext.leanDelta * (1f / 5f); } set { SetExt("LeanDelta", ref ext.leanDelta, FireMath.b(value, 5f)); } }
        [Display("Lean Detection Settle [s]", "Ustálení při detekci náklonu [s]")]
        [XmlA("leanSettle"), Default((byte)0)]
        [Sms("leanSettle")]
        [Grid(Refresh = "MinimalFirmware,DynamicSizeStr")]
        public byte LeanSettle { get { return ext.leanSettle; } set { SetExt("LeanSettle", ref ext.leanSettle, value); } }
        [Display("Lean Detection Restart [s]", "Restart detekce náklonu [s]")]
        [XmlA("leanAgain"), Default((ushort)0)]
        [Sms("leanAgain")]
        [Grid(Refresh = "MinimalFirmware,DynamicSizeStr", Odd = false)]
        public ushort LeanAgain { get { return ext.leanAgain; } set { SetExt("LeanAgain", ref ext.leanAgain, value); } }
        [Display("Save XYZ Before Shutdown", "Ulož XYZ před vypnutím")]
        [XmlA("leanBackup"), Default(false)]
        [Sms("leanBackup")]
        [Grid(Refresh = "MinimalFirmware,DynamicSizeStr")]
        public bool LeanBackup { get { return (ext.opts & XO.BackupLean) != 0; } set { SetExt("LeanBackup", ref ext.opts, (XO)(value ? ext.opts | XO.BackupLean : ext.opts & ~XO.BackupLean)); } }
        /// <summary>
        /// Object.Equals compares the old and new values, so an unchanged value returns false with
        /// no side effects. MarkSizeDirty runs before OnPropertyChanged, so the size is already
        /// marked dirty when change handlers run. The return value tells whether anything changed.
        /// </summary>
        protected bool SetExt<T>(string prop, ref T field, T value)
        {
            if (Object.Equals(field, value)) return false;
            field = value;
            MarkSizeDirty(true);
            OnPropertyChanged(prop);
            return true;
        }

        [Display(" ")]
        [XmlNo, Default("")]
        [ReadOnly(true), Grid(Empty = true), EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string _OTHER { get { return ""; } }

        [XmlE("sysopts"), ReadOnly(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Grid(Header = true)]
        public SysOpts SysOptions { get { return opts; } }
        [XmlE("can3d"), ReadOnly(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Grid(Header = true)]
        public CanParams Can3D { get { return can; } }
        [XmlE("extended"), ReadOnly(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Grid(Header = true)]
        public ExParams Extended { get { return ex; } }

        [Display(" ")]
        [XmlNo, Default("")]
        [ReadOnly(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Grid(Empty = true), EditorBrowsable(EditorBrowsableState.Never)]
        public string _SYSACTS { get { return ""; } }

        [XmlE("sysacts"), ReadOnly(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Grid(Header = true)]
        public SystemActions SysActs { get { return sysact; } }
        /// <summary>
        /// This and the lists after it are serialized as content like the groups above, but
        /// Browsable(false) keeps them out of the property grid.
        /// </summary>
        [XmlE("book"), ReadOnly(true), Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Book PhoneBook { get { return book; } }
        [XmlE("texts"), ReadOnly(true), Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TextList Texts { get { return texts; } }
        [XmlE("ios"), ReadOnly(true), Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public IOList InOuts { get { return io; } }
        [XmlE("timers"), ReadOnly(true), Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TimerList Timers { get { return timers; } }
        [XmlE("gps"), ReadOnly(true), Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GpsList Gps { get { return gps; } }
    }
}
