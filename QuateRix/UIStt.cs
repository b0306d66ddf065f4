/*
 * Holds user-interface preferences. Most setters go through Set and then push the value into a
 * static field or a control. That push only happens once the window objects (STT, TCFG, TSTA)
 * exist; before that the value is just stored. Several properties proxy existing statics such as
 * NListConverter.Sorting, Command.ShowLabels and ComStream, and so keep no field here. The
 * read-only empty-string properties serve as blank or header rows in the grid. Obsolete properties
 * accept old attributes while loading, and XmlNoWrite keeps them from being written.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Solvario;
using static Level.C7;
using static Solvario.Lang;
using static Solvario.UI;
using static QuateRix.Stt;

partial class QuateRix
{
	public partial class UIStt : Notifying
	{
		/// <summary>
		/// Each Display gives the English text, the Czech text and a short token.
		/// </summary>
		public enum ShowCfgBar
		{
			[Display("Automatically", "Automaticky", "auto")]    Auto,
			[Display("Always Show", "Vždy zobrazena", "always")] Always,
			[Display("Never Show", "Nezobrazovat", "never")]     Never,
		}

		[TypeConverter( typeof(FireEnum) )]
		public enum CMDJMP
		{
			[Display("Jump to Action", "Skoč na akci", XX="action")]   Action,
			[Display("Jump to Command", "Skoč na příkaz", XX="cmd")]    Command,
			[Display("Hide Commands", "Nezobrazuj příkazy", XX="hide")] Hide
		}

		[TypeConverter(typeof(FireEnum))]
		public enum LNG { [Display("Automatic", "Automatický", XX="auto")] Auto, [Display("English", "Angličtina", XX="en")] English, [Display("Czech", "Čeština", XX="cz")] Czech }

		[TypeConverter(typeof(FireEnum))]
		public enum ModeType { [Display("Basic (Control Panel)", "Základní (Control Panel)", "basic")] Basic, [Display("Full (Integrated Development Environment)", "Plný (IDE - Integrované vývojové prostředí)", "full")] Full }

		[Display("Version Checking", "Kontrola verze"), XmlE("vercheck"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Grid(Advanced=true)]
		public VerCheck VerCheck { get; } = new VerCheck();

		/// <summary>
		/// These are the property-grid dividers for configuration and state. The defaults of -350
		/// and -200 are negative, which by the Help text means a fixed width for the left part.
		/// </summary>
		internal float cfgDiv = -350f, staDiv = -200f;

		[Display( "Property Grid Tabs", "Odsazení v mřížce vlastností" ), XmlE("grid-tabs")]
		[Default("-350; -200; 40; 100:0:5; 40; 40; 200"), Solvario.Grid(Advanced=true)]
		[Help("CfgDiv; StaDiv; Tab1; Tab2; Tab3; Tab4 where Divider is for name-value separation and can either be 0.0-1.0 for relative size or bigger (negative) value for fixed size of left part. TabX is either one number for fixed width or fixed:minimal:rect-portion:full-portion (last zero values can be ommited).", "Rozdělovač; Tab1; Tab2; Tab3; Tab4 kde Rozdělovač je pro rozdělení jména a hodnoty, může být buď 0.0-1.0 pro relativní velikost nebo větší (záporné) číslo pro fixní šířku levé části. TabX je buď jedno číslo pro pevnou šířku nebo pevná:minimální:část-obdélníku:část-celkové (poslední nulové hodnoty nemusí být uvedeny).")]
		public string Tabs
		{
			// The getter is built from the live values, so the setter can compare against it and
			// skip input that would change nothing.
			get { return Lang.lfmt("{0}; {1}; {2}; {3}; {4}; {5}; {6}",
				cfgDiv, staDiv, Grid.DefaultTabs[0], Grid.DefaultTabs[1], Grid.DefaultTabs[2], Grid.DefaultTabs[3], Props.StateTabs[0] ); }
			set
			{
				// Input is ignored while Stt.ver is zero or negative.
				if (Stt.ver <= 0) return;
				// In Basic mode the default layout is forced, whatever value was given.
				if (mode == ModeType.Basic) value = "-350; -200; 40; 100:0:5; 40; 40; 200";
				if (value == Tabs) return;
				// The "; " separator is listed first, so "-350; -200; 40; 100:0:5; 40; 40; 200"
				// splits into seven clean parts.
				var a = value.Split(new[]{"; ", ";"}, StringSplitOptions.None);
				cfgDiv = Lang.pfloat(a[0]);
				// More than five parts is the layout that includes staDiv in a[1]. Five or fewer
				// is read without staDiv, which keeps its value. For example, "-300;40;100;40;40"
				// sets cfgDiv to -300 and DefaultTabs[0..3] from the remaining four parts.
				if (a.Length > 5)
				{
					staDiv = Lang.pfloat(a[1]);
					Grid.DefaultTabs[0] = new Grid.TabSpec(a[2]);
					Grid.DefaultTabs[1] = new Grid.TabSpec(a[3]);
					Grid.DefaultTabs[2] = new Grid.TabSpec(a[4]);
					Grid.DefaultTabs[3] = new Grid.TabSpec(a[5]);
					// A seventh part sets the first state tab.
					if (a.Length > 6) Props.StateTabs[0] = new Grid.TabSpec(a[6]);
				}
				else
				{
					if (a.Length > 1) Grid.DefaultTabs[0] = new Grid.TabSpec(a[1]);
					if (a.Length > 2) Grid.DefaultTabs[1] = new Grid.TabSpec(a[2]);
					if (a.Length > 3) Grid.DefaultTabs[2] = new Grid.TabSpec(a[3]);
					if (a.Length > 4) Grid.DefaultTabs[3] = new Grid.TabSpec(a[4]);
				}

				// The min, fix, rc and full fields of t2 become the sums of the matching fields of
				// tabs 2 and 3. With both at the default 40, fix becomes 80.
				Grid.TabSpec t2 = Props.PhoneTabs[2], t3 = Grid.DefaultTabs[2], t4 = Grid.DefaultTabs[3];
				t2.min=t3.min + t4.min;    t2.fix=t3.fix + t4.fix;    t2.rc=t3.rc + t4.rc;    t2.full=t3.full + t4.full;

				// The active divider follows PROPS.state: staDiv when it is set, cfgDiv otherwise.
				PROPS.Divider = PROPS.state ? staDiv : cfgDiv;
				OnPropertyChanged("Tabs");
			}
		}

		/// <summary>
		/// A blank separator row in the grid; it is never saved.
		/// </summary>
		[Grid(Empty=true, Advanced=true), Display(" ")]
		[XmlNo, Default(""), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
		public string _BEHAVE { get { return ""; } }


		[Display("Auto-synchronize time of units (to UTC)", "Automaticky synchronizovat čas jednotek (na UTC)"), XmlA("autoSync"), Grid(Advanced=true)]
		public bool AutoSyncTime { get { return autoSyncTime; } set { Set( "AutoSyncTime", ref autoSyncTime, value ); } }

		[XmlA("sort"), Display("Sort Objects By Name [F9]", "Řadit objekty dle jména [F9]"), Grid(Advanced=true)]
		public bool SortOjects
		{
			get { return NListConverter.Sorting; }
			set
			{
				// Sorting is a shared static field. The toolbar checkbox is only synced when Set
				// reports a change.
				if (!Set( "SortOjects", ref NListConverter.Sorting, value )) return;
				VIEWBAR.chSorting.Checked = NListConverter.Sorting;
			}
		}


		[Display("Create Object by New Name", "Vytváření objektů novým jménem"), Help("Enabling this will change the behaviour of Property Grid for object references. You will be able to create new objects by typing new name but on the other hand loose one-click dropdown comboboxes.", "Toto nastavení změní chování mřížky vlastností pro odkazy na objekty. Na jedné straně umožní vytvářet objekty zadáním nového jména, zároveň však přijdete o snadné rozbalování jedním kliknutím."), Grid(Ex=true, Advanced=true), XmlA("excl")]
		public bool CreateByNewName
		{
			get { return newByName; }
			set
			{
				if (!Set( "CreateByNewName", ref newByName, value )) return;
				if (BASIC || STT == null) return; // kdyz je Ide.STT==null, tak jeste neni iStt inicializovano

				// Turning this on makes the reference dropdowns non-exclusive. In Basic mode, or
				// before STT exists, only the flag is stored.
				RefConverter.StandardValuesAreExclusive = !(newByName);
			}
		}


		[Display("Add 1 to Generated Name", "Přidávat 1 za generovaná jména"), Grid(Advanced = true), Default(Level.C7.Named.AddOne.Selected)]
		public Level.C7.Named.AddOne AddOne
		{
			get { return addOne; }
			set
			{
				if (!Set( "AddOne", ref addOne, value )) return;
				if (BASIC || STT == null) return;
				// This follows the same rule: the global is updated only outside Basic mode and
				// once STT exists.
				Level.C7.Named.GlobalAddOne = addOne;
			}
		}


		[Display("Show command labels (names)", "Zobrazovat jména příkazů (v přehledu)"), XmlA("cmdlbl")]
		public bool ShowCommandLabels { get { return Command.ShowLabels; } set { Set( "ShowCommandLabels", ref Command.ShowLabels, value ); } }


		/// <summary>
		/// Always reads as Hide and discards writes. The attribute lets older files load without
		/// error.
		/// </summary>
		[Browsable(false), XmlA("cmdjmp"), XmlNoWrite, Default(CMDJMP.Hide), Grid(Advanced=true)]
		public CMDJMP CommandJump
		{
			get { return CMDJMP.Hide; }
			set {}
		}

		[Display("Read Int. Cfg. after Calibration", "Načíst int. konf. po kalibraci")]
		[Default(true), XmlA("crdicfg"), Grid(Advanced=true)]
		public bool ReadIntCfgAfterCalib
		{
			// Reads as false in Basic mode even when the stored flag is true. The stored flag
			// survives, so Full mode sees it again.
			get { return crdicfg && mode == ModeType.Full; }
			set { Set( "ReadIntCfgAfterCalib", ref crdicfg, value ); }
		}
		bool crdicfg = true;

		[Display("Long State for Single Unit", "Delší výpis stavu pro jednu jednotku")]
		[Default(true), XmlA("sta1long"), Grid(Advanced=true)]
		public bool LongStateForSingle { get { return sta1long || mode == ModeType.Basic; } set { Set( "LongStateForSingle", ref sta1long, value ); } }
		bool sta1long = true;

		bool oneConn = true, oneUnit = true, wizard = true, startHints = true, warnOnRename = true;
		ShowCfgBar cfgbar = ShowCfgBar.Always;
		bool llGoogle = true, showHelp = true;

		[Display("IDE/FW version of last displayed notice", "Verze IDE/FW při posledně zobrazené zprávě")]
		[Default(0), XmlA("noticeVersion"), Grid(Advanced=true)]
		public int NoticeVersion { get { return noticeVersion; } set { Set( "NoticeVersion", ref noticeVersion, value ); } }
		
		[ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlNo, Default(""), EditorBrowsable(EditorBrowsableState.Never), Grid(Empty=true, Advanced=true), Display(" ")]
		public string _TREESEP { get { return ""; } }

		[XmlA("xcon"), Grid(Advanced=true), Default(false), Display("Separate Connection Galery", "Oddělit galerii spojení")]
		public bool SeparateGalery { get { return xcon; } set { if (Set( "SeparateGalery", ref xcon, value ) && TSTA != null) ConTree.SeparationChanged( value ); } }

		[XmlA("xact"), Grid(Advanced=true, Odd=false), Default(false), Display("Separate Actions", "Oddělit akce")]
		public bool SeparateActions { get { return xact; } set { if (Set( "SeparateActions", ref xact, value ) && TCFG != null) ActionTree.SeparationChanged( value ); } }

		[XmlA("xnew"), Grid(Advanced=true, Odd=false), Default(false), Display("Separate New Configurations", "Oddělit další konfigurace")]
		public bool SeparateNewCfg { get { return xnew; } set { if (Set( "SeparateNewCfg", ref xnew, value ) && TCFG != null) IntTree.SeparationChanged( value ); } }


		[ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[XmlNo, Default(""), Grid(Empty=true, Advanced=true), Display(" ")]
		public string _WINSEP { get { return ""; } }

		[XmlE("winpos"), Grid(Advanced=true), Display("Window Position", "Pozice okna")]
		public Rectangle WindowPos
		{
			get { return winpos; }
			// winpos is stored either way. The window is only moved when STT exists and
			// UI.TestVisibleArea accepts the rectangle.
			set { if (Set( "WindowPos", ref winpos, value ) && STT != null && UI.TestVisibleArea(value)) IDE.Bounds = value; }
		}

		internal Rectangle winpos = Rectangle.Empty;

		[XmlA("winmax"), Grid(Advanced=true), Display("Window Maximized", "Okno maximalizováno")]
		public bool WindowMax { get { return winmax; } set { Set( "WindowMax", ref winmax, value );  if (STT != null) IDE.WindowState = winmax ? FormWindowState.Maximized : FormWindowState.Normal; } }

		[ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Grid(Empty=true, Advanced=true)]
		[XmlNo, Default(""), Display(" ")]
		public string _COMSEP { get { return ""; } }

		[ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Grid(Header=true, Advanced=true)]
		[XmlNo, Default(""), Display("USB/Serial Settings", "Nastavení USB/Sériového portu")]
		public string _COMLBL { get { return "USB/Serial Settings"; } }

		/// <summary>
		/// XmlNo: the value is not saved by this class and lives only in ComStream's statics.
		/// </summary>
		[XmlNo, Grid(Advanced=true), Display("Asynchronous Mode", "Asynchronní režim")]
		public bool ComAsync { get { return ComStream.UseAsync; } set { ComStream.UseAsync = value; } }
		
		[XmlNo, Grid(Advanced=true), Display("COM Port Implementation", "Implementace COM portů")]
		public ComStream.IMPL ComImpl { get { return ComStream.Implementation; } set { ComStream.Implementation = value; } }

		[ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Grid(Empty=true, Advanced=true)]
		[XmlNo, Default(""), Display(" ")]
		public string _PERSEP { get { return ""; } }

		[ReadOnly(true), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Grid(Empty=true, Advanced=true)]
		[XmlNo, Default(""), Display(" ")]
		public string _PERSEP2 { get { return ""; } }

		/// <summary>
		/// Buffers perspective values set before STT exists: index 0 holds Perspective and indexes
		/// 1 to 3 hold Perspective1 to Perspective3.
		/// </summary>
		internal byte[] savedPerspectives = { 1, 0x3F, 56, 35 };

		[XmlA("per"), Grid(Advanced = true), Display("Tab/Perspective", "Záložka/Pohled"), Default(VP.All)]
		public VP Perspective
		{
			// The getter always reads VIEWBAR.p[0]. The setter calls VIEWBAR.select once STT
			// exists and otherwise buffers into savedPerspectives[0].
			get { return (VP) VIEWBAR.p[0]; }
			set
			{
				if (STT != null) VIEWBAR.select( value );
				else savedPerspectives[0] = (byte) value;
			}
		}
		
		[XmlA("per1"), Grid(Advanced = true), Display("All", "Vše"), Default(VB.ALL)]
		public VB Perspective1
		{
			// The same buffering as Perspective, but through VIEWBAR.change on slot 1.
			// Perspective2 and Perspective3 use slots 2 and 3.
			get { return (VB) VIEWBAR.p[1]; }
			set
			{
				if (STT != null) VIEWBAR.change( 1, value );
				else savedPerspectives[1] = (byte) value;
			}
		}

		[XmlA("per2"), Grid(Advanced = true), Display("Configurations", "Konfigurace"), Default(VB.OLD | VB.ACT | VB.HIST)]
		public VB Perspective2
		{
			get { return (VB) VIEWBAR.p[2]; }
			set
			{
				if (STT != null) VIEWBAR.change( 2, value );
				else savedPerspectives[2] = (byte) value;
			}
		}

		[XmlA("per3"), Grid(Advanced = true), Display("Other", "Ostatní"), Default(VB.STA | VB.GAL | VB.HIST)]
		public VB Perspective3
		{
			get { return (VB) VIEWBAR.p[3]; }
			set
			{
				if (STT != null) VIEWBAR.change( 3, value );
				else savedPerspectives[3] = (byte) value;
			}
		}
		
		[Obsolete, XmlA("xpclick"), XmlNoWrite, Browsable(false)]
		public bool ExpandPropsOnClick
		{
			// Reads as true when the Single bit is set. Writing true selects Single clicks and
			// false selects Double clicks.
			get { return (Grid.Behave.User.ClickExpands & ClickMode.Single) != 0; }
			set { Grid.Behave.User.ClickExpands = value ? ClickMode.Single : ClickMode.Double; }
		}

		[Obsolete, XmlA("viewFirst"), XmlNoWrite, Browsable(false)]
		public bool ViewFirst { get { return false; } set {} }
	}
}
