
/*
 * Routes selections in the property grid to the rest of the main window. A grid row change
 * refreshes the help box, tool strip and both page previews. A middle click resolves the row's
 * value to a model object, and a left double-click collapses command lists. Both `select`
 * overloads turn a value into a tree node, grid row or property row, then record it in `HIST`.
 * Helpers map model types to shared icons and turn XML text into RTF. The window's controls are
 * static fields, so every method here reads and drives the same set of controls.
 */
using System;
using System.Collections.Generic;

using Solvario;

using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;

using Level;

using static Level.C7;
using System.Net.NetworkInformation;
using System.Threading;


[System.ComponentModel.DesignerCategory("Code")]
public partial class QuateRix :FireForm,ILangAware,IMessageFilter {

    #region Getters

    static Con.List CONS;
    static Con CON;

    static TreeNode CONN;
    #region C7Settings

    /// <summary>
    /// These properties always read the `it` of the matching bar, so they follow whatever object
    /// each bar currently holds.
    /// </summary>
    static C7      CFG =>  C7BAR.it;
    static IntCfg7 ICFG => ICBAR.it;
    static D7      DCFG => D7BAR.it;
    #endregion
    #region Stt
    static TreeBase TCUR => TreeBase.CUR;
    #endregion
    #endregion
    #region Args

    string cmdLineFile=null;
    bool updatingBounds;
    bool conArgWaterMark;
    bool conArgNeedMark;
    bool conArgBadFormat;
    #endregion

    #region

    static Terminal TERM;
    static F _FAST;
    #endregion
    #region Images

    static object CUROBJ;
    static IStateView CURSTA;
    #endregion

    #region Controls

    static MainStyle STYLE;
    static FireSplit MDIV;
    static FireSplit TDIV;
    static FireSplit GDIV;
    static FireSplit CDIV;
    static FireSplit IDIV;
    static FireSplit RDIV;
    static FireSplit DIV;
    static FireSplit DDIV;
    static FireSplit HDIV;
    static FireSplit XDIV;
    static FireSplit VDIV;
    static MainMenu MENU;
    static Panel CONP;
    static Button CONB;
    static ComboBox CONC;
    static Label CONL;
    static TextBox CONE;
    static ViewBar VIEWBAR;
    static IdeTree TSTA;
    static TreeBase TCON;
    static TreeBase TINT;
    static CfgTree TCFG;
    static TreeBase TACT;
    static IntCfgBar ICBAR;
    static ConfigBar C7BAR;
    static DisplayBar D7BAR;
    static ReportBar LOGBAR;
    static ReportMap REPORT;
    static FireMemo MEMO;
    static TextBox UTXBOX;
    static FireMemo SMEMO;
    static Panel SMPNL;
    static WebBrowser HTML;
    static D7.PageView DISP;
    static D7.PageView DISP2;
    static Props PROPS;
    static Tools TOOLS;
    static HelpBox HELP;
    static DebugLog DLOG;
    static DataGrid FGRID;
    static ExtraBox XBOX;
    static History HIST;
    static EventBar EVTBAR;
    static Stt STT;
    static UIStt UISTT;
    static LogStt LOGSTT;
    static string szConnOpen;
    static string szConnClose;
    #endregion

    #region General
    
    private static QuateRix IDE;
    
    /// <summary>
    /// While set, grid row changes are ignored, so code can move `PROPS.Selected` without
    /// refreshing help, tools and page previews.
    /// </summary>
    private bool inhibitPropsSelection;

    /// <summary>
    /// Runs on every grid row change, including a null `e.Row`; in that case tools are built from
    /// the grid root and both previews get a null page.
    /// </summary>
    private void PropsSelection(object sender,Grid.RowArgs e) {

        if(inhibitPropsSelection) {
            return;
        }

        HELP.Fill(e.Row);
        TOOLS.Build((e.Row ?? PROPS.Root) as Grid.Reflected);

        var row=e.Row;

        // Walks up from the selected row to the nearest ancestor whose value is a `D7.Page`, so
        // selecting a field deep inside a page still previews that page.
        while(row!=null && !(row.Value is D7.Page)) {
            row=row.Parent;
        }

        var page=row?.Value as D7.Page;


        // The preview panel is shown only while the grid is editing the display bar's object.
        DDIV.Panel2Collapsed=PROPS.It!=D7BAR.it;
        DISP.SetDefinition(D7BAR.it,page);
        DISP2.SetDefinition(D7BAR.it,page);
    }


    private void PropsNavigate(object sender,Grid.ActionArgs e) {

        Grid.Row SEL;

        // A left double-click on a command list collapses it and every sibling row under the same
        // parent.
        if(e.Clicks==2 && e.Button==MouseButtons.Left && e.Row.Value is C7.CmdList) {
            foreach(Grid.Row row in e.Row.Parent) {
                row.Expanded=false;
            }
        }else
        if(e.Button==MouseButtons.Middle && e.Clicks==1 && (SEL=PROPS.Selected)!=null) {

            // A middle click jumps to the object behind the selected row. A reference that is not
            // itself an `Obj` is followed through `IRef.GetTarget`.
            object o=SEL.Value;
            Obj O=o as Obj;

                 if(O==null && o is IRef R)O=R.GetTarget();

            if(O!=null) {

                // The first middle click on a command goes to its owning program. If that program
                // is already shown, as the current object or as the parent row's value, a second
                // click goes to the command's target.
                if(O is Command A) {
                    O=(Obj) A.Parent;

                    if(CUROBJ==A.Parent || (SEL.Parent!=null && SEL.Parent.Value==A.Parent)) {
                        O = A.GetTarget();

                        // A command with no target leaves the selection unchanged and adds nothing
                        // to the history.
                        if (O == null)
                            return;

                        // The command is recorded before jumping, so going back in history returns
                        // to it.
                        HIST.Add(A);
                    }
                }

                o=O;
            }

            select(o);
        }
    }


    #endregion
    #region Converters

    /// <summary>
    /// The regex passes run innermost first: curly, then special, then element, then attribute
    /// replacements. The result is wrapped in an RTF header and closing brace before
    /// `STR.Escape4Rtf` runs on the whole string.
    /// </summary>
    internal static string Xml2Rtf(string xml) => STR.Escape4Rtf("{\\rtf1\\ansi "+
                           XmlAttrs.Replace(
                           XmlElems.Replace(
                           XmlSpecs.Replace(
                           XmlCurly.Replace(
                                xml.ToString(),
                                XmlCurlyReplace),
                                XmlSpecsReplace),
                                XmlElemsReplace),
                                XmlAttrsReplace) +"}");
    #endregion
    #region Selection

    /// <summary>
    /// Unwraps the two reference kinds into an object plus the property to focus. Any other value
    /// is selected with no property.
    /// </summary>
    internal void select(object value) {
        if(value is RefList.Ref) {
            RefList.Ref r=(RefList.Ref) value;
            select(r.Object,r.PropertyName);
        }else
        if(value is GroupRef) {
            GroupRef r=(GroupRef) value;
            select(r.Object,r.Property);
        }else {
            select(value,null);
        }
    }
    // HIST.Add performed only if success
    internal void select(object obj,string prop) {

        if(obj==null) {
            return;
        }

        // A tree node stands for its tagged object. For an `Obj`, its own `node` then replaces the
        // one passed in.
        TreeNode node=obj as TreeNode;
                 if(node!=null)obj=node.Tag;

        if(obj is Obj)node=((Obj) obj).node;

        if(obj is UserText) {
            // User texts have no tree node of their own. The texts page is opened and the cell in
            // grid column 2 at the text's index is selected.
            TCFG.Select(TCFG.nTexts); FGRID.Selected=FGRID[2,((UserText) obj).Index];
            HIST.Add(obj); return;
        }else
        if(obj is GsmAddr) {
            TCFG.Select(TCFG.nBook); PROPS.Selected=PROPS.Root[((GsmAddr) obj).Index];
            PROPS.Focus();
            HIST.Add(obj); return;
        }else
        if(obj is Command) {
            Command A=(Command) obj;

            node=A.node;
            C7.Program P=(C7.Program) A.Parent;

            node=P.node; ((TreeBase) node.TreeView).Select(node);
            Grid.Row root=PROPS.Root;
            // A program's commands fill the last rows of the grid, so the rows before them are
            // skipped. For example, with 7 root rows and 4 commands the offset is 3, and command
            // index 1 lands on row 4.
            PROPS.Selected=root[A.Index+(root.Count-P.Commands.Count)];
            PROPS.Focus();
            HIST.Add(obj);
            return;
        }else
        if(node==null) {
            // Objects without a node can still be reached if they are the config bar's object or
            // an `ExtIo`. Anything else returns without selecting or recording history.
            if(obj==C7BAR.it)node=C7BAR.node; else
            if(obj is ExtIo) {
                ExtIo ext=(ExtIo) obj;
                IoExpander exp=(IoExpander) ext.Parent;
                node=exp.node; ((TreeBase) node.TreeView).Select(node);
                Grid.Row root=PROPS.Root;
                // Uses the same tail-of-grid offset as commands, with the expander's `Count` as
                // the number of trailing rows.
                PROPS.Selected=root[ext.Index+(root.Count-exp.Count)];
                PROPS.Focus();
                HIST.Add(obj);
                return;
            }else return;
        }

        // History is recorded before the tree selection, which rebuilds the grid that the property
        // search below reads.
        HIST.Add(obj);

        ((TreeBase) node.TreeView).Select(node);

        // The property row is matched by descriptor name. If no row matches, the node stays
        // selected with no particular row.
        if(prop!=null && PROPS.Visible && PROPS.Root is Grid.Reflected.Root) {
            foreach(Grid.Reflected row in PROPS.Root) {

                System.ComponentModel.PropertyDescriptor pd=row.Descriptor;
                if(pd!=null && pd.Name==prop) {
                    PROPS.Selected=row; return;
                }
            }
        }
    }
    #endregion
    /// <summary>
    /// Many types reuse one bitmap by reading an earlier entry. Each such line must stay below the
    /// line that sets the entry it reads, or the indexer throws `KeyNotFoundException`.
    /// </summary>
    private static Dictionary<Type,Image> CreateImageDict() {

        Dictionary<Type,Image> imgs=new Dictionary<Type,Image>();
        imgs[typeof(C7.Program)]    = Images.Action.ToBitmap();
        ///// UI
        imgs[typeof(Phone)]      = Images.Phone.ToBitmap();
        imgs[typeof(PhoneGroup)] = imgs[typeof(Phone)];
        imgs[typeof(Sender)]     = Images.Sender.ToBitmap();
        //// IO
        imgs[typeof(HwIn)]       = Images.Input.ToBitmap();
        imgs[typeof(HwIn55)]     = imgs[typeof(HwIn)];
        imgs[typeof(HwOut)]      = Images.Output.ToBitmap();
        imgs[typeof(HwOut2)]     = imgs[typeof(HwOut)];
        imgs[typeof(HwVOut)]     = Images.Analog.ToBitmap();
        ///// Virtual IO
        imgs[typeof(LogicInput)] = Images.Logic.ToBitmap();
        imgs[typeof(IoExpander)] = Images.InOut.ToBitmap();
        imgs[typeof(C7.Dallas)]     = imgs[typeof(Device)]=Images.Device.ToBitmap();
        imgs[typeof(SysAins)]    = Images.Unit.ToBitmap();
        imgs[typeof(Analog)]     = Images.Analog.ToBitmap();
        imgs[typeof(Thermo)]     = Images.ThermoMeter.ToBitmap();
        ///// RFID
    
        imgs[typeof(C7.IdButton.Multi)]=imgs[typeof(IdButton)]=Images.IdButton.ToBitmap();
        imgs[typeof(C7.NrfCard)]=Images.IdCard.ToBitmap();
        imgs[typeof(C7.NrfSensor)]=Images.MiSensor.ToBitmap();
        imgs[typeof(C7.BleDoor)]=imgs[typeof(C7.NrfSensor)];
        imgs[typeof(C7.BleBeacons)]=imgs[typeof(C7.NrfCard)];
        imgs[typeof(C7.BleThermo)]=imgs[typeof(C7.NrfCard)];
        imgs[typeof(C7.BleFuel)]=imgs[typeof(C7.NrfSensor)];
        imgs[typeof(C7.EyeSensor)]=imgs[typeof(C7.NrfSensor)];
        imgs[typeof(C7.BleMultiSense)]=imgs[typeof(C7.NrfSensor)];
        imgs[typeof(C7.BleFilter)] = imgs[typeof(C7.NrfSensor)];
        imgs[typeof(QuadAnalog)] = Images.QuadAnalog.ToBitmap();
        imgs[typeof(BatteryMonitor)] = Images.BattMon.ToBitmap();
        imgs[typeof(CntMon)] = Images.CntMon.ToBitmap();
        imgs[typeof(AinMon)] = Images.AinMon.ToBitmap();
        imgs[typeof(Comparator)] = Images.Comparator.ToBitmap();
        imgs[typeof(AnalogSwitch)] = Images.AnalogSwitch.ToBitmap();
        imgs[typeof(AnalogFunc)] = Images.AnalogFunc.ToBitmap();
        imgs[typeof(C7.Timer)] = Images.Timer2.ToBitmap();
        imgs[typeof(Schedule)] = Images.Scheduler.ToBitmap();
        imgs[typeof(Blinker)] = Images.Bulb.ToBitmap();
        imgs[typeof(TimeSwitch)] = Images.TimeSwitch.ToBitmap();
        imgs[typeof(ThermoSched)] = Images.ThermoSched.ToBitmap();
        imgs[typeof(PidRegul)] = Images.PidRegul.ToBitmap();
        imgs[typeof(Filter)] = Images.Filter.ToBitmap();
        imgs[typeof(FlowMeter)] = Images.FuelMeter.ToBitmap();
        imgs[typeof(SunRise)] = Images.TimeSwitch.ToBitmap();
        imgs[typeof(GpsPoint)] = Images.Point.ToBitmap();
        imgs[typeof(GpsTracer)] = Images.Tracer.ToBitmap();
        imgs[typeof(GpsMonitor)] = imgs[typeof(GpsTracer)];
        imgs[typeof(GpsPoly)] = Images.Poly.ToBitmap();

        imgs[typeof(EnableGroup)] = Images.Switch.ToBitmap();
        imgs[typeof(EnableObject)] = imgs[typeof(C7.Program)];
        imgs[typeof(SetOutput)]  = Images.Output.ToBitmap();
        imgs[typeof(EnterSleep)] = FireImgs.SysMonitor;
        imgs[typeof(SysCmd)] = FireImgs.SysMonitor;
        imgs[typeof(RecLog)] = Images.FlashDrive.ToBitmap();
        imgs[typeof(SendPkt)] = imgs[typeof(Sender)];
        imgs[typeof(SendSms)] = imgs[typeof(Phone)];
        imgs[typeof(Call)] = imgs[typeof(Phone)];
        imgs[typeof(Hang)] = imgs[typeof(Call)];
        imgs[typeof(RunAction)] = imgs[typeof(C7.Program)];
        imgs[typeof(RunTimer)] = imgs[typeof(C7.Timer)];
        imgs[typeof(C7.Wait)] = Images.AlarmClock.ToBitmap();
        imgs[typeof(LogoutKey)] = imgs[typeof(C7.Program)];
        imgs[typeof(SetDpt)] = imgs[typeof(GpsPoint)];
        imgs[typeof(NetOp)] = imgs[typeof(Phone)];

        imgs[typeof(CopyAnalog)] = Images.Analog.ToBitmap(); imgs[typeof(SetAnalog)] = imgs[typeof(CopyAnalog)]; imgs[typeof(AinCompare)] = imgs[typeof(CopyAnalog)];
        return imgs;
    }
    private static Image GetImageForType(Type type ) {
        Image img;
        // The lookup is by exact type, so a subclass without its own entry gets null, as does a
        // null type.
        if(type!=null && IMG.TryGetValue(type,out img)) {
            return img;
        }
        return null;
    }
    /// <summary>
    /// Returns the type's `XmlItemAttribute` attributes after `NoInternals` filtering.
    /// </summary>
    private static Solvario.XmlItemAttribute[] GetItems(Type type) {
        return Solvario.XmlItemAttribute.NoInternals<Solvario.XmlItemAttribute>(Solvario.TYPE.GetAttributes<Solvario.XmlItemAttribute>(type));
    }
}
