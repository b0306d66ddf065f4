/*
 * Holds the terminal application's saved configuration: the dual-pane layout choice, synchronous
 * I/O, the serial stream implementation, debug printing, two SubSettings blocks for the main and
 * second terminal, and a macro list. Each property maps to an XML attribute or element, and every
 * setter goes through Set, whose result ComImpl uses to detect a real change. XmlDeserialize loads
 * the file and adds standard debug macros when none were stored. The SubSettings instances take
 * their parent as an argument, and a field initializer cannot use this, so they are created in the
 * constructor.
 */
using Solvario;
using System.ComponentModel;
using System;

namespace Level {
    [XmlFile("level-terminal", "LEVEL/terminal.cfg")]
    class MainSettings : XmlSettingsBase {
        YesNoSecond dual = YesNoSecond.no;
        internal MainSettings() {
            main = new SubSettings(this); 
            // The second terminal starts on port 5 while the main one keeps the field default of
            // 3, so the two panes do not default to the same port.
            second = new SubSettings(this) { Port =5 };
        }
        [XmlA("dual")]
        [DefaultValue(YesNoSecond.no)]
        public YesNoSecond Dual {
            get => dual;
            set
                => Set(nameof(Dual), ref dual, value);
        }
        [XmlA("sync")]
        public bool Sync { get => sync; set => Set(nameof(Sync), ref sync, value); }
        /// <summary>
        /// Defaults to the inverse of the current ComStream.UseAsync; TerminalForm writes UseAsync
        /// back as !Sync, so an unchanged value round-trips.
        /// </summary>
        bool sync = !Solvario.ComStream.UseAsync;
        [XmlA("impl")]
        public ComStream.IMPL ComImpl {
            get => csi;
            set {
                // The global ComStream.Implementation is updated only when Set returns true, so
                // assigning the same value again leaves it untouched.
                if(Set(nameof(ComImpl), ref csi, value)) {
                    ComStream.Implementation = csi;
                }
            }
        }
        /// <summary>
        /// Parsed from XML but not written back; true selects STREAM and false selects SERIAL
        /// through ComImpl, so setting it also updates ComStream.Implementation, and any
        /// implementation other than STREAM reads as false.
        /// </summary>
        [XmlA("ifs")]
        [XmlNoWriteAttribute]
        public bool IntFileStream {
            get => csi == ComStream.IMPL.STREAM;
            set => ComImpl = value? ComStream.IMPL.STREAM : ComStream.IMPL.SERIAL;
        }
        [XmlA("dbg")]
        public bool DebugPrints {
            get => dbg;
            set => Set(nameof(DebugPrints), ref dbg, value);
        }
        bool dbg = true;
        ComStream.IMPL csi = Solvario.ComStream.Implementation;


        [XmlE("main")]
        [ReadOnly(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SubSettings Main {
            get => main;
        }
        SubSettings main;

        [XmlE("second")]
        [ReadOnly(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SubSettings Second {
            get => second;
        }
        SubSettings second;

        [XmlE("macros")]
        [ReadOnly(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Macros Macros { get => macros; }
        Macros macros = new Macros();
        public new static MainSettings XmlDeserialize() {
            MainSettings result = XmlDeserialize<MainSettings>();
            // An empty macro list, such as a file with no macros element, gets the six standard
            // debug macros; a file holding even one macro keeps only its own.
            if(result.Macros.Count == 0) {
                result.stdmacro();
            }
            return result;
        }
        internal void stdmacro() {
            macros.Add("dbg", "Enable debug on USB", 
                "dbg 1");
            macros.Add("nodbg", "Disable debug", 
                "dbg 0");
            macros.Add("act", "Enable main automat debug", 
                "dbg.act 1 dbg.diag 1 dbg.log 1");
            macros.Add("gsm", "Enable GSM engine debug",
                "dbg.at 1 dbg.diag 1" +
                " dbg.gsm 1 dbg.switch 1 dbg.gprs 1" +
                " dbg.sms 1 dbg.call 1");
            macros.Add("gprs", "Enable GPRS engine debug",
                "dbg.gprs 1 dbg.ppp 1" +
                " dbg.udp 1 dbg.icmp 1 dbg.dns 1");
            macros.Add("gps", "Enable GPS engine debug",
                "dbg.gpspkt 1 dbg.gps 1" +
                " dbg.diag 1 dbg.gpswdt 1");
        }
        public enum YesNoSecond {
            no, yes, second
        }
    }

    /// <summary>
    /// Per-terminal connection settings, tied to the owning MainSettings through the base Sub
    /// class.
    /// </summary>
    class SubSettings : XmlSettingsBase.Sub<MainSettings> {
        internal SubSettings(MainSettings parent) : base(parent) {
        }
        [XmlA("port")]
        public ushort Port {
            get => port;
            set => Set(nameof(Port), ref port, value); }
        [NonSerialized]
        ushort port = 3;
        [XmlA("rate")]
        [Default((uint)115200)]
        public uint Rate {
            get => rate;
            set => Set(nameof(Rate), ref rate, value); }
        uint rate = 115200;
        [XmlA("psw")]
        [Default("<password>")]
        public string Psw {
            get => psw;
            set => Set(nameof(Psw), ref psw, value); }
        string psw = "<password>";
        [XmlA("log")]
        [Default("")]
        public string Log {
            get => log;
            set => Set(nameof(Log), ref log, value); }
        string log = string.Empty;
        [XmlA("callr")]
        [Default("")]
        public string CallR {
            get => callr;
            set => Set(nameof(CallR), ref callr, value); }
        string callr = string.Empty;
        [XmlNo]
        public string CallRStr {
            get => STR.IsEmptyOrNull(callr) ? string.Empty :
                callr[0] != '@' ? "callr @" + callr
                : "callr " + callr; }
        [XmlE("commands")]
        [Default(null)]
        public string Commands {
            get => cmds;
            set => Set(nameof(Commands), ref cmds, value); }
        string cmds;
    }
}
