/*
 * Defines nested types of C7 for analog values and for timed objects. SysAins is a binding list
 * over two inner lists, SysList and FreeList, which share one global list, one tree node and one
 * change event. Timer and Blinker each keep their settings in fields that Read fills from a binary
 * stream and Write serializes back in the same field order, with Prepare reserving the byte count.
 * The property attributes drive the grid display, XML names and SMS commands. RTC converts the
 * device's byte-packed date and time to and from DateTime.
 */
using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Runtime.Serialization;

using Solvario;

namespace Level
{
public partial class C7 : Solvario.Notifying.WithDirtyFlag, IDeserializationCallback,Solvario.IMassUpdate,Solvario.INamed, IC7
{
  public partial class SysAins : Device, System.ComponentModel.IBindingList
  {
    /// <summary>
    /// Merges the change events of both inner lists into one event for binders. Free items come
    /// after the sys items, so their indices from free are shifted by sys.Count. For example, with
    /// 4 sys items, a free item added at index 1 is reported as ItemAdded at 5. Other change types
    /// and events from sys pass through unchanged.
    /// </summary>
    private void listEvent(object sender,System.ComponentModel.ListChangedEventArgs e)
    {
      // Clears the cached property descriptors because the list contents changed.
      props = null;
      // Kept in step with sys.Count on every event so the tree indices of free items follow the
      // sys items.
      free.nodeIndexDelta = sys.Count;
      if (ListChanged != null)
      {
       if (sender == free)
         switch (e.ListChangedType)
         {
          case System.ComponentModel.ListChangedType.ItemAdded: e = new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemAdded,e.NewIndex + sys.Count); break;
          case System.ComponentModel.ListChangedType.ItemDeleted: e = new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemDeleted,e.NewIndex + sys.Count); break;
          case System.ComponentModel.ListChangedType.ItemChanged: e = new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemChanged,e.NewIndex + sys.Count); break;
          // A move shifts both indices so the old and new positions stay in the combined
          // numbering.
          case System.ComponentModel.ListChangedType.ItemMoved: e = new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemMoved,e.NewIndex + sys.Count,e.OldIndex + sys.Count); break;
         }
       ListChanged(this,e);
      }
    }

    /// <summary>
    /// Explicit IBindingList members let grids add rows and edit values. Sorting, searching and
    /// indexing are not offered, and their methods throw NotSupportedException.
    /// </summary>
    object System.ComponentModel.IBindingList.AddNew()
    {
      return AddNew();
    }

    bool System.ComponentModel.IBindingList.AllowEdit
    {
      get {return true;}
    }

    bool System.ComponentModel.IBindingList.AllowNew
    {
      get {return true;}
    }

    bool System.ComponentModel.IBindingList.AllowRemove
    {
      get {return true;}
    }

    bool System.ComponentModel.IBindingList.SupportsChangeNotification
    {
      get {return true;}
    }

    bool System.ComponentModel.IBindingList.SupportsSearching
    {
      get {return false;}
    }

    bool System.ComponentModel.IBindingList.SupportsSorting
    {
      get {return false;}
    }

    bool System.ComponentModel.IBindingList.IsSorted
    {
      get {return false;}
    }

    System.ComponentModel.ListSortDirection System.ComponentModel.IBindingList.SortDirection
    {
      get {return System.ComponentModel.ListSortDirection.Ascending;}
    }

    System.ComponentModel.PropertyDescriptor System.ComponentModel.IBindingList.SortProperty
    {
      get {return null;}
    }

    void System.ComponentModel.IBindingList.AddIndex(System.ComponentModel.PropertyDescriptor property)
    {
      throw new NotSupportedException();
    }

    void System.ComponentModel.IBindingList.RemoveIndex(System.ComponentModel.PropertyDescriptor property)
    {
      throw new NotSupportedException();
    }

    void System.ComponentModel.IBindingList.ApplySort(System.ComponentModel.PropertyDescriptor property,System.ComponentModel.ListSortDirection direction)
    {
      throw new NotSupportedException();
    }

    void System.ComponentModel.IBindingList.RemoveSort()
    {
      throw new NotSupportedException();
    }

    int System.ComponentModel.IBindingList.Find(System.ComponentModel.PropertyDescriptor property,object key)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Read-only list of the system analog values. Hooking an item sets its back-references,
    /// subscribes to its events, marks the document dirty and adds it to the owner's global list.
    /// </summary>
    protected internal class SysList : AinList<Analog,SysAins>.ReadOnly
    {
      public SysList(SysAins owner) : base(owner) {}

      public override C7 Root{get{return owner.root;}}

      /// <summary>
      /// Forwards the bulk-update flag to the global list, so both leave update mode together.
      /// </summary>
      protected override void SetUpdate(bool value)
      {
        base.BasicSetUpdate(value);
        owner.Global.Update = value;
      }

      protected override void HookItem(Analog item)
      {
        var rt = owner.root;
        item.root = rt;
        item.list = this;
        item.device = owner;
        // The back-references are assigned before the hooks, so a handler that runs from here
        // already sees the item's root, list and device.
        base.DisposedHook(item);
        base.PropChangedHook(item);
        // A detached list (root null) changes nothing that needs saving, so no dirty flag is
        // raised.
        if (rt != null) rt.IsDirty = true;
        // AddOnce keeps the global list free of duplicates if the same item is hooked again.
        Solvario.ListUtil.AddOnce(owner.global,item);
      }

      protected override void UnhookItem(Analog item)
      {
        var rt = owner.root;
        // Marks the document dirty first, while the root is still reachable through the owner.
        if (rt != null) rt.IsDirty = true;
        owner.Global.Remove(item);
        item.device = null;
        item.root = null;
        item.list = null;
        base.DisposedUnhook(item);
        base.PropChangedUnhook(item);
      }

      /// <summary>
      /// Rebuilds the child tree nodes from scratch, one per value the owner enumerates, and links
      /// each value and its node both ways through Tag and ain.node. This does nothing when no tree
      /// node is attached.
      /// </summary>
      protected override void ResetNode()
      {
        if (Node == null) return;
        var tv = node.TreeView;
        // BeginUpdate and EndUpdate bracket the rebuild so the tree view does not redraw once per
        // added node.
        if (tv != null) tv.BeginUpdate();
        node.Nodes.Clear();
        foreach (var ain in owner)
        {
          var nod = node.Nodes.Add(ain.GetLongName());
          nod.Tag = ain;
          ain.node = nod;
          ain.UpdateNode();
        }
        if (tv != null) tv.EndUpdate();
      }

      /// <summary>
      /// Makes the protected ResetNode reachable for FreeList, which shares the same tree node.
      /// </summary>
      internal void ResetNodeInternal()
      {
        this.ResetNode();
      }
    }

    /// <summary>
    /// A user-defined analog value with no preset range.
    /// </summary>
    [XmlName("value")]
    [Props("Name,Val,Width,Precision,_VALID,From,To,_Inv,Stay,_ACTIONS,OnInvalid,SettleInv,FirstInv,OnValid,SettleVal,FirstVal")]
    public class FreeValue : Analog
    {
      protected override string acronym
      {
        get {return "value";}
      }

      public FreeValue(SysAins ains) : base(ains)
      {
        // Sets the kind code to 250, the range from and to infinity, and ival to NaN, so a new
        // free value has no limits or initial value set.
        kind = 250;
        from = float.NegativeInfinity;
        to   = float.PositiveInfinity;
        ival = float.NaN;
      }

      [XmlA("val")]
      [Display("Value","Hodnota")]
      [Solvario.GridAttribute(Ex = true)]
      public new float Val
      {
        get {return value;}
        set {base.Val = value;}
      }

      public override string ToString()
      {
        // Formats as name=value with up to six significant digits, such as "level=12.5".
        return Solvario.Lang.lfmt("{0}={1:G6}",name,value);
      }
    }

    /// <summary>
    /// Editable list of free values. It shares the update flag with the global list, as SysList
    /// does.
    /// </summary>
    protected internal class FreeList : AinList<FreeValue,SysAins>
    {
      public FreeList(SysAins owner) : base(owner) {}

      public override C7 Root{get{return owner.root;}}

      protected override void SetUpdate(bool value)
      {
        base.BasicSetUpdate(value);
        owner.Global.Update = value;
      }

      /// <summary>
      /// Free values have no tree node of their own, so the rebuild is delegated to the sys list,
      /// which redraws the shared node.
      /// </summary>
      protected override void ResetNode()
      {
        owner.sys.ResetNodeInternal();
      }
    }   
  }

  public abstract class TimeObj : Named
  {
    protected TimeObj() {}
  }

  [Display("Timers and Automats","Časovače a automaty")]
  [Props(""),TypeConverter(typeof(Converter))]
  [XmlItem(0,typeof(Timer))]
  [XmlItem(1,typeof(Blinker))]
  [XmlItem(2,typeof(Schedule))]
  [XmlItem(3,typeof(SunRise))]
  [XmlItem(4,typeof(TimeSwitch))]
  [XmlItem(5,typeof(ThermoSched))]
  [XmlItem(6,typeof(PidRegul))]
  [XmlItem(7,typeof(Filter)),XmlItem(7,typeof(FlowMeter))]
  public class TimerList : GlobalObjectList<Named>
  {
    public class Converter : NListConverter
    {
      /// <summary>
      /// Adds property descriptors in a fixed order, with EmptyDesc entries placed as separators
      /// around the monitor, GPS, in/out and device lists.
      /// </summary>
      protected override void AdjustProperties(Solvario.FireList<System.ComponentModel.PropertyDescriptor> list)
      {
        list.Add(EmptyDesc);
        list.Add(MonitorListDesc);
        list.Add(GpsListDesc);
        list.Add(EmptyDesc);
        list.Add(InOutListDesc);
        list.Add(DeviceListDesc);
      }
    }

    internal TimerList(C7 root) : base(root) {}
  }

  [Display("Timer","Časovač",EnNew = "[New Timer]",CzNew = "[Nový časovač]")]
  [Props(   "Name,Mode,Restart,Period,Action")]
  [XmlProps("Name,Mode,Restart,Period,ActionName")]
  [SmsCmds("*",
           "Period [s; FW 5.10]","Interval [s; FW 5.10]",
           ".period",
           "Period [Resolution according to mode - 0.1s or 1s]","Interval [rozlišení dle typu - 0.1s nebo 1s]",
           ".restart",
           "Restartable (by command)","Restartovatelný (příkazem)",
           ".action",
           "Action","Akce")]
  public class Timer : TimeObj
  {
    /// <summary>
    /// The numeric values do not follow the declaration order. Precise is 2, Small 0 and Big 1, and
    /// these numbers are what the enum holds.
    /// </summary>
    [TypeConverter(typeof(Solvario.FireEnum))]
    public enum MODE : byte
    {
        [Display("Precise (0.01s, max 655.35s)","Precizní (0.01s, max 655.35s)",XX="tiny",Alt="precise")]
        Precise = 2,

        [Display("Small (0.1s, max 6553.5s)","Malý (0.1s, max 6553.5s)",XX="small")]
        Small = 0,

        [Display("Big (1s, max 300000000s)","Velký (1s, max 300000000s)",XX="sec",Alt="big")]
        Big = 1,
    }

    /// <summary>
    /// The mode decides the unit, range and encoded width of period, so Read, Write, Prepare and
    /// Check all branch on it.
    /// </summary>
    protected MODE mode;
    protected bool restart = true;
    protected double period;
    protected readonly Ref<Program> action;

    protected override string acronym
    {
      get {return "timer";}
    }

    public Timer()
    {
      action = new Ref<Program>(this,"Action");
    }

    public Timer(MODE mode) : this()
    {
      this.mode = mode;
    }

    [XmlNo]
    [System.ComponentModel.Browsable(false)]
    public override ushort MinimalVersion    
    {
      get {
          // Precise timers report a minimal version of 608, and the other modes use the base
          // value.
          return (mode == MODE.Precise)? (ushort)608 : base.MinimalVersion;
          }
    }

    [Display("Mode","Režim")]
    [XmlA("mode")]
    [Default(MODE.Small)]
    [Help("The mode changes units (0.01s, 0.1s or 1s), range (max. 655.35s, 6553.5s or 300000000s) and source of the clock (internal processor tick or RTC). Big timers (seconds) are not synchronized with other modes. First big timer is also running in extra low power mode (but not in shutdown).",
          "Režim ovlivňuje jednotky (0.01s, 0.1s nebo 1s), rozsah (max. 655.35s, 6553.5s nebo 300000000s) a zdroj hodin (interní takt procesoru nebo RTC). Velký časovač není synchronizován s ostatními typy. První velký časovač běží i v extra snížené spotřebě (ne však při vypnutí).")]
    public MODE Mode
    {
      get {return mode;}
      // After a mode change, Check clamps and rounds the period for the new mode. UpdateNode then
      // runs because the tree group depends on the mode (see SetNodeIndex).
      set {if (Set("Mode",ref mode,value)) {Check();UpdateNode();}}
    }

    [Display("Restartable (by command)","Restartovatelný (příkazem)")]
    [XmlA("restart")]
    [Sms(".restart")]
    [Default(true),Grid(Odd = false)]
    [Help("This attribute will only take effect when you try to start the timer by command (in action) when it is already running. Non-restartable will ignore such attempt (command not executed).",
          "Tato vlastnost se používá pouze pokud se pokusíte spustit časovač příkazem (v akci) a časovač již běží. Nerestartovatelný bude takový pokus ignorovat (příkaz se neprovede).")]
    public bool Restart
    {
      get {return restart;}
      set {Set("Restart",ref restart,value);}
    }

    [Display("Period [s]","Interval [s]")]
    [XmlA("period")]
    [Sms("*","Period [s; FW 5.10]","Interval [s; FW 5.10]",
         ".period",
         "Period [Resolution according to mode - 0.1s or 1s]","Interval [rozlišení dle typu - 0.1s nebo 1s]",
         InSummary = false)]
    [Default(0d),Grid(Odd = false)]
    [Help("Timers can either be one-shot (when period is set to zero) or periodic (free running). Timers automatically restart with this period whenever they reach its time-point or are reset by run-timer command with zero value (and after reset of the unit).",
          "Časovače mohou být buď jednorázové (pokud je interval nulový) nebo periodické (volně běžící). Časovače se automaticky restartují s tímto intervalem kdykoliv doběhnou nebo jsou resetovány příkazem Spusť Časovač s nulovou hodnotou (a také po resetu jednotky).")]
    public double Period
    {
      get {return period;}
      set {if (Set("Period",ref period,value)) Check();}
    }

    [Display("Action","Akce")]
    [XmlNo]
    [Sms(".action")]
    [Default(null)]
    [Help("Every timer is closely bound to its action, sharing group and action-enable flag. Timer will automatically be stopped whenever its action is disabled (usually by a group). This can be used nicely with periodic timers which can be started and stopped by the group assigned to the action.",
          "Každý časovač je úzce svázán se svou akcí a sdílí její skupinu a povolení. Časovač se automaticky vypne, když je jeho akce zakázána (většinou skupinou). Toho se dá krásně využít s periodickým časovačem, který lze pak spouštět i zastavovat skupinou přiřazenou akci.")]
    public Program Action
    {
      get {return (Program)action;}
      set {action.Set(value);}
    }

    [XmlA("action")]
    [Default("")]
    [System.ComponentModel.Browsable(false)]
    public string ActionName
    {
      get {return action.Name;}
      set {action.Name = value;}
    }

    /// <summary>
    /// Clamps period to zero or above and to the mode's maximum, then rounds it to the mode's
    /// resolution. It raises a Period change only when the value was altered. For example, Small
    /// 12.345 becomes 12.3, Precise 700 becomes 655.35, Big 2.6 becomes 3, and -1 becomes 0.
    /// </summary>
    protected void Check()
    {
      double pp = period;
      // Negative values go straight to zero without rounding, which is already exact.
      if (period < 0) period = 0;
      else
        if (mode == MODE.Big){if (period > 300000000) period = 300000000;period = Math.Round(period);}
        else
          if (mode == MODE.Precise) { if (period > 655.35) period = 655.35; period = Math.Round(period, 2); }
          else { if (period > 6553.5) period = 6553.5; period = Math.Round(period, 1); }
      if (period != pp) OnPropertyChanged("Period");
    }

    /// <summary>
    /// The mode must already be set before Read, because the period encoding depends on it. The
    /// read takes an 8-byte name, skips two bytes, reads the restart byte, then the period, then
    /// the action reference.
    /// </summary>
    public override void Read(Stream s)
    {
      Name = ARR.str(s,8);
      ARR.b(s);
      ARR.b(s);
      restart = ARR.b(s) != 0;
      if (mode == MODE.Big)
        period = ARR.u(s);
      else
        period = ARR.w(s) * ((mode == MODE.Precise)? 0.01 : 0.1);
      action.Read(s);
    }

    public override void Prepare(ref int off)
    {
      // Big timers need two more bytes, matching their 4-byte period against the 2-byte word of
      // the other modes.
      off += (mode == MODE.Big)? 18 : 16;
    }

    public override void Write(Stream s)
    {
      // The object type code is chosen by mode: SECTMR for Big, PTIMER for Precise and TIMER for
      // Small.
      ARR.b(s,(mode == MODE.Big)? OID.SECTMR : Mode == MODE.Precise? OID.PTIMER : OID.TIMER);
      var d = ARR.str(s,name,9);
      // Writes a running index into the byte after the name. Big timers and the other modes each
      // count separately, and each count rises once per timer written, so the order of writing
      // sets the numbers.
      ARR.b(d,(mode != MODE.Big)? root.wrctx.stmidx++ : root.wrctx.btmidx++);
      ARR.b(s,restart? 1 : 0);
      if (mode == MODE.Big)
        ARR.u(s,(uint)period);
      else
        ARR.w(s,(ushort)Math.Round(period * ((mode == MODE.Precise)? 100 : 10)));
      action.Write(s);
    }

    protected override void SetNodeIndex()
    {
      // Big timers go under tree group 1, and Precise and Small timers under group 0.
      SetNodeIndex((mode == MODE.Big)? 1 : 0);
    }

    /// <summary>
    /// Builds a short summary, for example "5s norestart: Main", where the suffix appears only when
    /// not restartable and the action name only when one is set.
    /// </summary>
    public override string ToString()
    {
      var sb = new StringBuilder();
      STR.cond(STR.add(sb,"{0:G}s",period),!restart," norestart");
      if (action.obj != null) STR.add(STR.add(sb,": "),action.Obj.LongName);
      return sb.ToString();
    }
  }

  [Display("Blinking Automat","Blikací automat",EnNew = "[New Blinking Automat]",CzNew = "[Nový blikací automat]")]
  [Props(   "Name,Total,Odd,Period,HiTime,LoTime,Next,Output,OutputGroup,Active,Invert,Restart,Run,Start,Done,OnHi,OnLo")]
  [XmlProps("Name,Total,Odd,Period,HiTime,LoTime,NextName,OutputName,OutputGroup,Active,Invert,Restart,Run,StartName,DoneName,OnHiName,OnLoName")]
  public class Blinker : TimeObj
  {
    /// <summary>
    /// Packs two settings into one byte. Bit 0 is the Odd (leave lit) flag and the higher bits hold
    /// the Total count.
    /// </summary>
    private byte num;
    /// <summary>
    /// hi, lo and period are stored in hundredths of a second. The defaults of 10, 10 and 300 match
    /// the 0.1s, 0.1s and 3s defaults in the attributes.
    /// </summary>
    private byte hi;
    private byte lo;
    private ushort period;
    /// <summary>
    /// This initial value matches the Default(true) attributes on Restart and Active.
    /// </summary>
    private F flg = F.Rst|F.Active;
    private readonly Ref<Blinker> chain;
    private readonly RefOutput output;
    private readonly Ref<Program> start,done;
    private readonly Ref<Program> ahi,alo;

    protected override string acronym
    {
      get {return "blink";}
    }

    [Flags]
    public enum F : byte
    {
      Run    = 0x01,
      Rst    = 0x02,
      Active = 0x04,
      Invert = 0x08
    }

    public Blinker()
    {
      // Sets the minimal version to 501. num = 2 means Total 1 with Odd cleared.
      minver = 501;
      num = 2;
      hi = 10;
      lo = 10;
      period = 300;
      chain = new Ref<Blinker>(this,"Next");
      output = new RefOutput(this,"Output",false);
      start = new Ref<Program>(this,"Start");
      done = new Ref<Program>(this,"Done");
      ahi = new Ref<Program>(this,"OnHi");
      alo = new Ref<Program>(this,"OnLo");
    }

    /// <summary>
    /// The output reference is detached from the old root before the switch and attached again only
    /// when a new root exists, so the output never stays registered under two roots.
    /// </summary>
    protected override void SetRoot(C7 root)
    {
      if (this.root != null) output.Detach();
      base.SetRoot(root);
      if (root == null) return;
      output.Attach();
    }

    public override string GetUniqueName<T>(System.Collections.Generic.Dictionary<string,T> space)
    {
      return GetUniqueName(space,AddOne.Yes);
    }

    [XmlA("num")]
    [Display("Total Blinks","Celkem bliknutí")]
    public byte Total
    {
      // Shifts out the Odd bit, so the count ranges from 0 to 127.
      get {return (byte)(num >> 1);}
      // Keeps the Odd bit while replacing the count. Total 5 with Odd set stores 11. Bits shifted
      // past the byte are lost, so 130 is stored as 2.
      set {Set("Total",ref num,(byte)((value << 1) | (num & 1)));}
    }

    [XmlA("odd")]
    [Default(false),Display("Leave Lit","Nechat rozsvíceno"),Grid(Odd = false)]
    public bool Odd
    {
      get {return (num & 1) != 0;}
      // Only bit 0 changes, and Total is left intact.
      set {Set("Odd",ref num,value? (byte)(num | 1) : (byte)(num & ~1));}
    }

    [XmlA("tm")]
    [Default(3f),Display("Period [s]","Perioda [s]")]
    public float Period
    {
      get {return period * 0.01f;}
      // The seconds value is converted to a 16-bit count of hundredths through FireMath.w. The On
      // and Off times below use FireMath.b for a single byte.
      set {Set("Period",ref period,FireMath.w(value,100f));}
    }

    [XmlA("hi")]
    [Default(0.1f),Display("On Time [s]","Rozsvíceno [s]")]
    public float HiTime
    {
      get {return hi * 0.01f;}
      set {Set("HiTime",ref hi,FireMath.b(value,100f));}
    }

    [XmlA("lo")]
    [Default(0.1f),Display("Off Time [s]","Zhasnuto [s]"),Grid(Odd = false)]
    public float LoTime
    {
      get {return lo * 0.01f;}
      set {Set("LoTime",ref lo,FireMath.b(value,100f));}
    }

    [XmlNo]
    [Display("Run Next","Spusť pak")]
    [Default(null)]
    public Blinker Next
    {
      get {return (Blinker)chain;}
      set {chain.Set(value);}
    }

    [XmlA("next")]
    [Default("")]
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public string NextName
    {
      get {return chain.Name;}
      set {chain.Name = value;}
    }

    [XmlNo]
    [Display("Output","Výstup")]
    [RefOutput.Direct(false)]
    [Default(null),Grid(Refresh = "OutputGroup")]
    public InOut Output
    {
      get {return (InOut)(Ref<InOut>)output;}
      set {output.Set(value);}
    }

    [XmlA("output")]
    [Default("")]
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public string OutputName
    {
      get {return output.Name;}
      set {output.Name = value;}
    }

    [XmlA("outgrp")]
    [Display("Output To Group","Výstup do skupiny"),Grid(Refresh = "Output",Odd = false)]
    [GroupOutputWarning,Default((byte)255),TypeConverter(typeof(GroupConverter))]
    public byte OutputGroup
    {
      get {return output.Group;}
      set {output.Group = value;}
    }

    [XmlA("active")]
    [Default(true),Display("Use Active Level","Dle aktivní úrovně"),Grid(Odd = false)]
    public bool Active
    {
      get {return (flg & F.Active) != 0;}
      // Each flag property sets or clears just its own bit in flg and leaves the others unchanged.
      set {Set("Active",ref flg,(F)(value? (byte)flg | (byte)F.Active : (byte)flg & ~(byte)F.Active));}
    }

    [XmlA("invert")]
    [Default(false),Display("Invert Output","Negovaný výstup"),Grid(Odd = false)]
    public bool Invert
    {
      get {return (flg & F.Invert) != 0;}
      set {Set("Invert",ref flg,(F)(value? (byte)flg | (byte)F.Invert : (byte)flg & ~(byte)F.Invert));}
    }

    [XmlA("restart")]
    [Default(true),Display("Restartable","Restartovatelný")]
    public bool Restart
    {
      get {return (flg & F.Rst) != 0;}
      set {Set("Restart",ref flg,(F)(value? (byte)flg | (byte)F.Rst : (byte)flg & ~(byte)F.Rst));}
    }

    [XmlA("run")]
    [Default(false),Display("Run At Reset","Spustit po resetu"),Grid(Odd = false)]
    [Help("Blinking Automats can be started and stopped by Enable Object Command.","Blikací automaty se startují a zastavují přákazem Povolení objektu.")]
    public bool Run
    {
      get {return (flg & F.Run) != 0;}
      set {Set("Run",ref flg,(F)(value? (byte)flg | (byte)F.Run : (byte)flg & ~(byte)F.Run));}
    }

    [Display("On Start","Při spuštění")]
    [Default(null)]
    [XmlNo]
    public Program Start
    {
      get {return (Program)start;}
      set {start.Set(value);}
    }

    [XmlA("start")]
    [Default("")]
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public string StartName
    {
      get {return start.Name;}
      set {start.Name = value;}
    }

    [Display("On Done","Při dokončení")]
    [Default(null),XmlNo,Grid(Odd = false)]
    public Program Done
    {
      get {return (Program)done;}
      set {done.Set(value);}
    }

    [XmlA("done")]
    [Default("")]
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public string DoneName
    {
      get {return done.Name;}
      set {done.Name = value;}
    }

    [Display("When On","Při rozsvícení")]
    [Default(null)]
    [XmlNo]
    public Program OnHi
    {
      get {return (Program)ahi;}
      set {ahi.Set(value);}
    }

    [XmlA("ahi")]
    [Default("")]
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public string OnHiName
    {
      get {return ahi.Name;}
      set {ahi.Name = value;}
    }

    [Display("When Off","Při zhasnutí")]
    [Default(null),XmlNo,Grid(Odd = false)]
    public Program OnLo
    {
      get {return (Program)alo;}
      set {alo.Set(value);}
    }

    [XmlA("alo")]
    [Default("")]
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public string OnLoName
    {
      get {return alo.Name;}
      set {alo.Name = value;}
    }

    /// <summary>
    /// Reads an 8-byte name and one skipped byte, then the flags byte, the count byte, another
    /// skipped byte, the output and chain references, a skipped 32-bit value, the period word, the
    /// On and Off bytes, and then the four action references. This field order mirrors Write.
    /// </summary>
    public override void Read(Stream s)
    {
      Name = ARR.str(s,8);
      ARR.b(s);
      flg = (F)ARR.b(s);
      num = ARR.b(s);
      ARR.b(s);
      output.Read(s);
      chain.Read(s);
      ARR.u(s);
      period = ARR.w(s);
      hi = ARR.b(s);
      lo = ARR.b(s);
      start.Read(s);
      done.Read(s);
      ahi.Read(s);
      alo.Read(s);
    }

    public override void Prepare(ref int off)
    {
      // After PrepareAdjust4 adjusts the offset, a fixed 32 bytes are reserved for the record.
      PrepareAdjust4(ref off);
      off += 32;
    }

    public override void Write(Stream s)
    {
      // Writes the BLINKER type code, then the name in 9 bytes, then the flags byte.
      ARR.b(ARR.str(ARR.b(s,OID.BLINKER),name,9),(byte)flg);
      // After the count, a zero byte fills the slot that Read skips.
      ARR.b(ARR.b(s,num),0);
      output.Write(s);
      chain.Write(s);
      // A zero 32-bit value fills the field that Read ignores.
      ARR.u(s,0u);
      ARR.b(ARR.b(ARR.w(s,period),hi),lo);
      start.Write(s);
      done.Write(s);
      ahi.Write(s);
      alo.Write(s);
    }

    protected override void SetNodeIndex()
    {
      // All blinking automats go under tree group 3.
      SetNodeIndex(3);
    }
  }

  public abstract partial class SchedBase : TimeObj
  {
    protected SchedBase() {}

    /// <summary>
    /// Holds a date and time as the device stores them, with a two-digit year. Day or month set to
    /// zero marks an empty value.
    /// </summary>
    public struct RTC : IFormattable
    {
      public byte day;
      public byte month;
      public byte year;
      public byte hour;
      public byte minute;
      public byte second;

      public static implicit operator DateTime(RTC rtc)
      {
        // An empty value becomes DateTime.MinValue. Any other value goes to the DateTime
        // constructor, which throws on out-of-range fields such as month 13.
        if (rtc.day == 0 || rtc.month == 0) return DateTime.MinValue;
        // The year byte is counted from 2000, so a byte of 5 gives year 2005.
        return new DateTime(rtc.year + 2000,rtc.month,rtc.day,rtc.hour,rtc.minute,rtc.second);
      }

      public static implicit operator RTC(DateTime dt)
      {
        // MinValue turns back into an all-zero RTC, so empty values survive a round trip. Other
        // dates keep only Year % 100.
        if (dt == DateTime.MinValue) return new RTC();
        return new RTC {day = (byte)dt.Day,month = (byte)dt.Month,year = (byte)(dt.Year % 100),
                        hour = (byte)dt.Hour,minute = (byte)dt.Minute,second = (byte)dt.Second};
      }

      public override string ToString()
      {
        // Every format overload goes through DateTime, so an empty RTC is shown as
        // DateTime.MinValue.
        return ((DateTime)this).ToString();
      }

      public string ToString(string format)
      {
        return ((DateTime)this).ToString(format);
      }

      public string ToString(string format,IFormatProvider formatProvider)
      {
        return ((DateTime)this).ToString(format,formatProvider);
      }
    }
  }
}
}
