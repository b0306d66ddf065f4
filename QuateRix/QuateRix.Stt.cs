using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using GMap.NET.MapProviders;
using Solvario;
using Level;

partial class QuateRix
{
	/// <summary>Settings root: the XML settings file of the IDE (connections, UI, log, style, recent files).</summary>
	[XmlFile("level-quaterix", "LEVEL/quaterix.cfg")]
	internal class Stt : XmlSettingsBase
	{
		/// <summary>Version of the settings format read from the file; 0 until a versioned file is read.</summary>
		internal static int ver;
		internal const int VER = 1;
		/// <summary>Explicit settings path; null means the default one.</summary>
		internal static string path;

		[XmlA("ver"), Browsable(false)] public int Version { get { return ver; } set { ver = value; } }
		[XmlE("ui"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] public UIStt UI { get; } = new UIStt();
		[XmlE("log"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] public LogStt Log { get; } = new LogStt();
		[XmlE("style"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] public MainStyle Style { get { return STYLE; } }
		[XmlE("grid-style"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] public Grid.StyleDef GridStyle { get { return Grid.StyleDef.User; } }
		[XmlE("grid-behave"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] public Grid.Behave GridBehave { get { return Grid.Behave.User; } }
		[XmlE("connections"), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] public Con.List Connections { get { return CONS; } }
		[XmlE("icfg-mru")] public FileBar.XmlMruList IntCfgMru { get { return icmru; } set { Set("IntCfgMru", ref icmru, value); } }
		[XmlE("disp-mru")] public FileBar.XmlMruList DisplayMru { get { return dmru; } set { Set("DisplayMru", ref dmru, value); } }
		[XmlE("cfg-mru")] public FileBar.XmlMruList ConfigMru { get { return cmru; } set { Set("ConfigMru", ref cmru, value); } }
		FileBar.XmlMruList icmru, dmru, cmru;

		/// <summary>Reads the settings file (a fresh default when missing or unreadable) and assigns STT, UISTT and LOGSTT.</summary>
		internal static void load()
		{
			// While the file is read the setters see no settings yet, as at the first start.
			ver = 0; STT = null;
			var it = XmlDeserialize<Stt>(path);
			UISTT = it.UI; LOGSTT = it.Log;
			STT = it;
		}

		/// <summary>Writes the settings file with the current format version.</summary>
		internal void save()
		{
			ver = VER;
			XmlSerialize(path);
		}
	}

	public partial class UIStt
	{
		internal bool autoSyncTime, newByName, xcon, xact, xnew, winmax, convertTime, loadConfigs = true;
		Level.C7.Named.AddOne addOne = Level.C7.Named.AddOne.Selected;
		int noticeVersion;
		ModeType mode = ModeType.Basic;
		LNG lang = LNG.Auto;
		ShowCfgBar dispbar = ShowCfgBar.Auto;
		GMapProvider maps;

		/// <summary>Raises PropertyChanged for a property changed from outside (view bar perspectives).</summary>
		internal void notify(string prop) { OnPropertyChanged(prop); }

		[Display("Show Help Pane", "Zobrazovat nápovědu"), XmlA("help"), Default(true)]
		public bool ShowHelp { get { return showHelp; } set { if (Set("ShowHelp", ref showHelp, value) && STT != null) { TOOLS.ShowItemToolTips = !showHelp; TreeBase.CUR?.doselect(true); } } }

		[Display("One Connection at a Time", "Jen jedno spojení současně"), XmlA("oneConn"), Default(true), Grid(Advanced=true)]
		public bool OneConn { get { return oneConn; } set { Set("OneConn", ref oneConn, value); } }

		[Display("One Unit at a Time", "Jen jedna jednotka současně"), XmlA("oneUnit"), Default(true), Grid(Advanced=true)]
		public bool OneUnit { get { return oneUnit; } set { if (Set("OneUnit", ref oneUnit, value) && STT != null) TERM?.OneUnitChanged(); } }

		[Display("Configuration Bar", "Lišta konfigurace"), XmlA("cfgbar"), Default(ShowCfgBar.Always), Grid(Advanced=true)]
		public ShowCfgBar CfgBar { get { return cfgbar; } set { if (Set("CfgBar", ref cfgbar, value) && STT != null) TreeBase.CUR?.doselect(true); } }

		[Display("Display Configuration Bar", "Lišta konfigurace zobrazení"), XmlA("dispbar"), Default(ShowCfgBar.Auto), Grid(Advanced=true)]
		public ShowCfgBar DispBar { get { return dispbar; } set { if (Set("DispBar", ref dispbar, value) && STT != null) TreeBase.CUR?.doselect(true); } }

		[Display("Mode", "Režim"), XmlA("mode"), Default(ModeType.Basic)]
		public ModeType Mode
		{
			get { return mode; }
			set
			{
				if (!Set("Mode", ref mode, value) || STT == null) return;
				// A mode chosen by the user replaces the startup menu on the next start.
				wizard = false;
				if (mode == ModeType.Basic) IDE.BasicMode(); else IDE.FullMode();
			}
		}

		[Display("Open Last Configurations on Start", "Otevřít poslední konfigurace při startu"), XmlA("loadcfg"), Default(true), Grid(Advanced=true)]
		public bool LoadConfigs { get { return loadConfigs; } set { Set("LoadConfigs", ref loadConfigs, value); } }

		[Display("Show Startup Menu", "Zobrazit úvodní nabídku"), XmlA("wizard"), Default(true), Grid(Advanced=true)]
		public bool ShowStartupMenu { get { return wizard; } set { Set("ShowStartupMenu", ref wizard, value); } }

		[Display("Map", "Mapa"), XmlA("maps"), Default(null), TypeConverter(typeof(GMapProviderConverter)), Grid(Advanced=true)]
		public GMapProvider Maps { get { return maps; } set { if (Set("Maps", ref maps, value)) REPORT.MapProvider = value; } }

		[XmlNo, Browsable(false)]
		public Grid.StyleDef GridStyle { get { return Grid.StyleDef.User; } set { Grid.StyleDef.User.Source = value; OnPropertyChanged("GridStyle"); } }

		[XmlNo, Browsable(false)]
		public Grid.Behave GridBehave { get { return Grid.Behave.User; } set { Grid.Behave.User.Source = value; OnPropertyChanged("GridBehave"); } }

		[Display("Report Time in Local Time", "Čas reportů v místním čase"), XmlA("localTime"), Default(false), Grid(Advanced=true)]
		public bool ConvertTime { get { return convertTime; } set { Set("ConvertTime", ref convertTime, value); } }

		[Display("Open Positions in Google Maps", "Otevírat pozice v Google Maps"), XmlA("llGoogle"), Default(true), Grid(Advanced=true)]
		public bool GoGoogleLatLon { get { return llGoogle; } set { Set("GoGoogleLatLon", ref llGoogle, value); } }

		[Display("Language", "Jazyk"), XmlA("lang"), Default(LNG.Auto)]
		public LNG Language
		{
			get { return lang; }
			set { Set("Language", ref lang, value); Lang.Info = lang == LNG.Czech ? Lang.CzInfo : lang == LNG.English ? Lang.EnInfo : Lang.UiInfo; }
		}

		[Display("Warn on Rename", "Varovat při přejmenování"), XmlA("warnRename"), Default(true), Grid(Advanced=true)]
		public bool WarnOnRename { get { return warnOnRename; } set { Set("WarnOnRename", ref warnOnRename, value); } }
	}

	internal partial class Unit
	{
		internal Con con;
		internal ILink mylink;
		internal StatusControl ctrl;
		internal bool local, active, updVer, updText1, binCritical, cfgInhibit, afterWrite;
		internal OPN open;
		Last last;
		internal DateTime round, lastUtcSync;
		internal int minspan, slowdown, badpsw, denied, _a2u_cd, _sta_restarts;
		private static uint _log_fmt_switch_counter;

		/// <summary>Last replies of the unit, shown by the state views.</summary>
		internal Versions ver;
		internal Status sta;
		internal GetGsm gsm;
		internal GPS gps;
		internal IGPS igps;
		internal CanState can;
		internal IoState io;
		internal AnalogValues ains;
		internal string[][] xains;
		internal RunLog run;
		internal MemoryState mem;
		internal DallasKeys key;
		internal MotionState msta;
		internal ReportState lli;
		internal Status.BleDetect[] bledet;
		internal Status.DefectFlags defects;
		internal string text1;

		/// <summary>Pending configuration write (under cfgLock).</summary>
		internal CfgFile cfgFile;
		internal EventHandler cfgHandler;
		internal int cfgToken;
		internal C7.FwVersion cfgMinFw;
		internal bool cfgLikeInit, asnew, wrsmall, rdsmall;
		/// <summary>Pending display configuration write (under dispLock).</summary>
		internal XtraFile dispFile;
		internal int dispToken;
		internal IntCfgWrite icfgWrite;

		/// <summary>I/O grid requests for setGrp, setOut and setCntr.</summary>
		internal int setGrpIdx, setOutIdx, setCntrIdx;
		internal bool setGrpVal, setOutVal;
		internal uint setCntrVal;

		/// <summary>Queued action and terminal text commands.</summary>
		internal string actcmd, txtcmd;
		byte _txt_term_id;
		bool _txt_term_await;

		/// <summary>Firmware upgrade request (under fwLock).</summary>
		internal FirmFile fw;
		internal bool fwForce, fwSmall, fwNoCopy;
		internal int fwToken;

		/// <summary>3D calibration: gw is set by each unit when done, uw releases the units for the next step.</summary>
		internal static readonly AutoResetEvent _cal3d_gw = new AutoResetEvent(false);
		internal static readonly ManualResetEvent _cal3d_uw = new ManualResetEvent(false);
		internal static int _cal3d_err, _cal3d_ok;
		internal static bool _cal3d_truck;
		internal IntCfg7 _cal3d_ic7;
	}

	/// <summary>Product ids (low byte of Versions.ptid): GC055 and BlueWire (the CAN id of ProductId.nonCan) as Versions.ProductId has them.</summary>
	internal static class PTID
	{
		public const byte GC055 = 55, EL51BT = GC055, BlueHw = 0xC0, BlueWire = 0xC5, LG_BZP = 0xD1, LG_FOX = 0xD2, EL22M = 0xD3, EL22AM = 0xD4, EM01BTG = 0xD5;
	}

	/// <summary>Debug log kinds.</summary>
	internal static class LogDetail { public const int Debug = -3, Error = -1, Sys = 0, Info = 1; }

	internal static class BleUtils
	{
		public const string BleFormat = "{5:X2}:{4:X2}:{3:X2}:{2:X2}:{1:X2}:{0:X2}";
		public static unsafe string Format(Status.BleDetect d) { return STR.Invariant(BleFormat, d.mac[0], d.mac[1], d.mac[2], d.mac[3], d.mac[4], d.mac[5]); }
	}

	/// <summary>The configuration being read or written, innermost last.</summary>
	internal static class ValueSource
	{
		[ThreadStatic] static Stack<object> stack;
		public static object Current { get { return stack != null && stack.Count > 0 ? stack.Peek() : null; } }
		public static void Push(object it) { (stack ?? (stack = new Stack<object>())).Push(it); }
		public static void Pop() { if (stack != null && stack.Count > 0) stack.Pop(); }
	}

	/// <summary>The configuration being edited, innermost last.</summary>
	internal static class EditStack
	{
		[ThreadStatic] static Stack<object> stack;
		public static object Current { get { return stack != null && stack.Count > 0 ? stack.Peek() : null; } }
		public static void Push(object it) { (stack ?? (stack = new Stack<object>())).Push(it); }
		public static void Pop() { if (stack != null && stack.Count > 0) stack.Pop(); }
	}
}
