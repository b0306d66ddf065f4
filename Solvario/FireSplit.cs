using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using DEF=System.ComponentModel.DefaultValueAttribute;

#pragma warning disable 1717

namespace Solvario {
/// Implementace SplitContaineru. Je bc Control a ne SplitContainer,
/// aby se pri Layoutu neposilaly nove subpanely, kvuli cemu by se ztracel layout
[DesignerCategory("Code")]
public class FireSplit: Control {
  #region Variables
  protected Panel p1,p2;
  protected bool horiz;
  protected double ratio=0.5;
  protected int swidth=4;
  #endregion
  #region Constructors
    ///  <summary> Nizkourovnova metoda vytvoreni panelu, ktera je volana z konstruktoru pro vytvoreni panelu 1-2</summary>
    ///  <param name="idx">Cislo panelu 0-1</param>
  protected virtual Panel CreatePanel(int idx) {
    return new Panel(this, idx);
  }
    ///  <summary> Vychozi konstruktor. Je volan z ostatnich konstruktoru</summary>
  public FireSplit() {
    // Both panels must exist before any constructor below sets Horizontal, Weight or Fixed,
    // because those setters read p1 and p2.
    Dock=DockStyle.Fill;
    UI.AddControls(this, p1=CreatePanel(0),p2=CreatePanel(1));
  }
  public FireSplit(bool horizontal): this() {
    Horizontal=horizontal;
  }
  public FireSplit(bool horizontal,double weight): this(horizontal) {
    Weight=weight;
  }
  /// <summary>
  /// Fixed is set before Weight because the Fixed setter calls CalcRatio, which overwrites ratio.
  /// Once a panel is fixed, Weight is also no longer capped at 1, so a pixel size can be passed as
  /// weight.
  /// </summary>
  public FireSplit(bool horizontal,double weight,int fix): this(horizontal) {
    if (fix==1) Panel1Fixed=true;
    else if (fix==2) Panel2Fixed=true;
    Weight=weight;
  }
  public FireSplit(double weight): this() {
    Weight=weight;
  }
  #endregion
  #region Layout
  /// <summary>
  /// ratio holds the pixel size of the fixed panel above its MinSize when a panel is fixed.
  /// Otherwise it holds the fraction of free space given to panel 1. The splitter is the
  /// swidth-wide gap between the panels, and a hidden panel gives the other one the whole client
  /// area.
  /// </summary>
  protected override void OnLayout(LayoutEventArgs e) {
    if (p1.Hidden) p2.SetBounds(0,0,Width,Height);
    else if (p2.Hidden) p1.SetBounds(0,0,Width,Height);
    else if (horiz) {
      // m is the room left for panel 2 after the splitter and panel 1's minimum. x is the free
      // space once both minimums are met.
      int m=Height-swidth-p1.MinSize, x=m-p2.MinSize;
      // When the minimums do not fit, panel 1 gives up half of the shortfall. For example, Height
      // 100, swidth 4 and minimums 60 and 50 give x=-14, so panel 1 gets 53 and panel 2 starts at
      // 57 with height 43.
      if (x<0) {
        int v=p1.MinSize-(-x>>1);
        p1.SetBounds(0,0,Width,v);
        v+=swidth;
        p2.SetBounds(0,v,Width,Math.Max(0,Height-v));
      } else if (p2.Fixed) {
        // The fixed panel 2 is its minimum plus ratio pixels, but never more than m, so panel 1
        // keeps at least its own minimum.
        int z=Math.Min(m,p2.MinSize+(int)Math.Round(ratio));
          p1.SetBounds(0,0,Width,Math.Max(0,Height-z-swidth));
          p2.SetBounds(0,Height-z,Width,z);
      } else {
        // With Height 204, swidth 4, both minimums 0 and ratio 0.5, x is 200, so panel 1 gets 100
        // and panel 2 starts at 104 with height 100. A fixed panel 1 takes ratio pixels, capped at
        // x.
        int v=p1.MinSize +Math.Min(x,(int)Math.Round(p1.Fixed? ratio : x*ratio));
        p1.SetBounds(0,0,Width,v);
        v+=swidth;
        p2.SetBounds(0,v,Width,Math.Max(0,Height-v));
      }
    } else {
      // This is the same computation along the width for the side-by-side orientation.
      int m=Width-swidth-p1.MinSize,
            x=m-p2.MinSize;
      if (x<0) {
        int v=p1.MinSize-(-x>>1);
        p1.SetBounds(0,0,v,Height);
        v+=swidth;
        p2.SetBounds(v,0,Math.Max(0,Width-v),Height);
      } else if (p2.Fixed) {
        int z=Math.Min(m,p2.MinSize+(int)Math.Round(ratio));
          p1.SetBounds(0,0,Math.Max(0,Width-z-swidth),Height);
          p2.SetBounds(Width-z,0,z,Height);
      } else {
        int v=p1.MinSize +Math.Min(x,(int)Math.Round(p1.Fixed? ratio : x*ratio));
        p1.SetBounds(0,0,v,Height);
        v+=swidth;
        p2.SetBounds(v,0,Math.Max(0,Width-v),Height);
      }
    }
    base.OnLayout(e);
  }
  #endregion
  #region Size and Ratio

  /// <summary>
  /// Dragging with the left button moves the split, and only while both panels are shown. Half the
  /// splitter width is subtracted so the splitter stays centred on the cursor. The result is in the
  /// same units as ratio: pixels above the minimum for a fixed panel, otherwise a fraction of the
  /// free space.
  /// </summary>
  protected override void OnMouseMove(MouseEventArgs e) {
    if (((e.Button & MouseButtons.Left)!=0)
        && !(p1.Hidden||p2.Hidden)
      ){
      double r=
        horiz ? p1.Fixed ? e.Y-(swidth>>1) - p1.MinSize
                : p2.Fixed ? Height-e.Y-(swidth>>1) - p2.MinSize
                : (e.Y-(swidth>>1) - p1.MinSize)/(double)(Height-swidth-p1.MinSize-p2.MinSize)
              : p1.Fixed ? e.X-(swidth>>1) - p1.MinSize
                : p2.Fixed ? Width-e.X-(swidth>>1) - p2.MinSize
                : (e.X-(swidth>>1) - p1.MinSize)/(double)(Width-swidth-p1.MinSize-p2.MinSize);
      // The event fires when the raw position differs from ratio, before the Weight setter clamps
      // it.
      if (r!=ratio) {
        Weight=r;
        InvokeUtils.Invoke(Events,EVT_SplitterMoved,this,EventArgs.Empty);
      }
    }
    base.OnMouseMove(e);
  }
  /// <summary>
  /// This converts the current panel sizes into the ratio form that matches the current Fixed
  /// state, so changing Fixed keeps the splitter where it is. With a width of 204, swidth 4, no
  /// minimums and panel 1 width 50, unfixed panels give 0.25.
  /// </summary>
  protected internal void CalcRatio() {
    if (p1.Fixed) ratio=Math.Max(0, (horiz ? p1.Height : p1.Width) - p1.MinSize);
    else if (p2.Fixed) ratio=Math.Max(0, (horiz ? p2.Height : p2.Width) - p2.MinSize);
    else {
      int min=p1.MinSize + p2.MinSize + swidth;
      int total=horiz ? Height : Width;
      // When the minimums fill the whole control, the fraction falls back to one half.
      ratio= min>=total? 0.5 : Math.Max(0, ((horiz ? p1.Height : p1.Width) - p1.MinSize)/(double)(total - min));
    }
  }
    ///  <summary> Sirka oddelovace panelu.</summary>
  [DEF(4)]
  public int SplitterWidth {
    get { return swidth; }
    set {
      // Only 0 to 1024 is accepted.
      if (value<0 || value>1024) Throw.Range("SplitterWidth");
      if (swidth==value) return;
      swidth=value;
      PerformLayout(this,"SplitterWidth");
    }
  }
    ///  <summary> Pomer obou panelu - 0-1 = 1.panel, 1-2 = 2.panel. Pri zmene dojde k prepocitani Layoutu</summary>
  [DEF(0.5)]
  public double Weight {
    get { return ratio; }
    set {
      // Values above 1 are kept only when a panel is fixed, because ratio is then a pixel size.
      if (value<0) value=0;

      if (value>1 && !p1.Fixed && !p2.Fixed) value=1;
      if (ratio==value) return;
      ratio=value;
      PerformLayout(this,"Weight");
    }
  }
    ///  <summary> Prepina orientaci splitu. Pri zmene dojde k prepocitani Layoutu</summary>
  [DEF(false)]
  public bool Horizontal {
    get { return horiz; }
    set {
      if (horiz==value) return;
      horiz=value;
      PerformLayout(this,"Horizontal");
    }
  }
  #endregion
  #region Subpanels
    ///  <summary> Panel 1</summary>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  public Panel Panel1 { get { return p1; } }
    ///  <summary> Panel 2</summary>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  public Panel Panel2 { get { return p2; } }
    ///  <summary> Vrati panel podle zadaneho indexu 0-1</summary>
	public Panel Get(int idx) { switch(idx) { case 1:return p2; case 0:return p1; } return null; }
  #region Controls
    ///  <summary> Prida ovladacek v parametru do panelu 1 a vrati jeho hodnoto. </summary>
  public C Add1 <C> (C ctl) where C:Control { p1.Controls.Add(ctl); return ctl; }
    ///  <summary> Prida ovladacek v parametru do panelu 2 a vrati jeho hodnoto. </summary>
  public C Add2 <C> (C ctl) where C:Control { p2.Controls.Add(ctl); return ctl; }
    ///  <summary> Prida pole ovladacku v parametru do panelu 1 a vrati jeho hodnotu.</summary>
  [ SuppressMessage("Microsoft.Design","CA1062:Validate arguments of public methods", MessageId="0")
  ] public Control[] Add1(params Control[] ctls) { p1.Controls.AddRange(ctls); return ctls; }
    ///  <summary> Prida pole ovladacku v parametru do panelu 2 a vrati jeho hodnotu.</summary>
  [ SuppressMessage("Microsoft.Design","CA1062:Validate arguments of public methods", MessageId="0")
  ] public Control[] Add2(params Control[] ctls) { p2.Controls.AddRange(ctls); return ctls; }
  #endregion
  #endregion
  #region Properties
    ///  <summary> Kurzor zavisejici na Horizontal </summary>
  [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public override Cursor Cursor {
    // The control itself is only visible in the gap between the panels, so its cursor is the
    // splitter cursor for the current orientation.
    get { return UseWaitCursor ? Cursors.WaitCursor : horiz ? Cursors.HSplit : Cursors.VSplit; }
    set { base.Cursor=value; }
  }
    ///  <summary> Dock se vztahuje na cely splitter. </summary>
  [DEF(DockStyle.Fill)]
  public override DockStyle Dock {
    get { return base.Dock; }
    set { base.Dock=value; }
  }
    ///  <summary> Event Splitteru vyvolany pri zmene Weight (na rozdil od ostatnich eventu na obou panelech) </summary>
  public event EventHandler SplitterMoved {
    add {    Events.AddHandler(EVT_SplitterMoved,value); }
    remove { Events.RemoveHandler(EVT_SplitterMoved,value); }
  }

    ///  <summary> Neni potreba pouzivat, protoze ty pouzivat primo pro panel.
    ///  Je dana presunem kvuli kompatibilite. </summary>
  [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public bool Panel1Collapsed {
    get { return p1.Hidden; }
    set { p1.Hidden=value; }
  }
    ///  <summary> Neni potreba pouzivat, protoze ty pouzivat primo pro panel.
    ///  Je dana presunem kvuli kompatibilite. </summary>
  [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public bool Panel2Collapsed {
    get { return p2.Hidden; }
    set { p2.Hidden=value; }
  }
    ///  <summary> Neni potreba pouzivat, protoze ty pouzivat primo pro panel.
    ///  Je dana presunem kvuli kompatibilite. </summary>
  [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public bool Panel1Fixed {
    get { return p1.Fixed; }
    set { p1.Fixed=value; }
  }
    ///  <summary> Neni potreba pouzivat, protoze ty pouzivat primo pro panel.
    ///  Je dana presunem kvuli kompatibilite. </summary>
  [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public bool Panel2Fixed {
    get { return p2.Fixed; }
    set { p2.Fixed=value; }
  }
    ///  <summary> Neni potreba pouzivat, protoze ty pouzivat primo pro panel.
    ///  Je dana presunem kvuli kompatibilite. </summary>
  [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public FixedPanel FixedPanel {
    get { return p1.Fixed ? FixedPanel.Panel1 : p2.Fixed ? FixedPanel.Panel2 : FixedPanel.None; }
    // Setting Panel1 or Panel2 unfixes the other panel through Panel.Fixed. Only None clears both.
    set { if (value==FixedPanel.Panel1) p1.Fixed=true;
        else if (value==FixedPanel.Panel2) p2.Fixed=true;
        else { p1.Fixed=false; p2.Fixed=false; } }
  }
    ///  <summary> Neni potreba pouzivat, protoze ty pouzivat primo pro panel.
    ///  Je dana presunem kvuli kompatibilite. </summary>
  [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public int Panel1MinSize {
    get { return p1.MinSize; }
    set { p1.MinSize=value; }
  }
    ///  <summary> Neni potreba pouzivat, protoze ty pouzivat primo pro panel.
    ///  Je dana presunem kvuli kompatibilite. </summary>
  [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public int Panel2MinSize {
    get { return p2.MinSize; }
    set { p2.MinSize=value; }
  }
  #endregion
  #region Subclass: Panel
  private static object EVT_SplitterMoved=new object();
    ///  <summary> Zakladni trida panelu. Ma typove odlisne (disabled) AutoScroll, Size a Dock</summary>
  public class Panel: System.Windows.Forms.Panel {
    private FireSplit owner;
    protected int min;
    protected bool hide,fix,
        second;
      ///  <summary> Konstruktor. Zadani vlastnika a indexu panelu</summary>
    protected internal Panel(FireSplit owner,int idx) {
      this.owner=owner;
      second=(idx==1);
    }
    #region Properties
      ///  <summary> Vlastnik tridy - FireSplit.</summary>
    [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public FireSplit Owner { get { return owner; } }
      ///  <summary> Minimalni velikost panelu. </summary>
    [DEF(0)]
    public int MinSize {
      get { return min; }
      set {
        if (min==value) return;
        min=value;
        // Layout is redone only when the panel is currently smaller than the new minimum. A larger
        // minimum on an already larger panel waits for the next layout.
        if ((Owner.horiz ? Height : Width) < value) Parent.PerformLayout(this,"MinSize");
      }
    }
      ///  <summary> Skryti panelu</summary>
    [DEF(false)]
    public bool Hidden {
      get { return hide; }
      set {
        if (hide==value) return;
        Visible=!(hide=value);
        // Hiding one panel always shows the other.
        if (value) Other.Hidden=false;
        Owner.PerformLayout(this,"Visible");
      }
    }
      ///  <summary> Panel ma pevnou velikost</summary>
    [DEF(false)]
    public bool Fixed {
      get { return fix; }
      set {
        if (fix==value) return;
        fix=value;
        // Only one panel may be fixed, and ratio is recomputed into the new units.
        if (value) Other.Fixed=false;
        Owner.CalcRatio();
      }
    }
      ///  <summary> Je to prvni panel. </summary>
    [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IsFirst { get { return Owner.p1==this; } }
      ///  <summary> Neni to prvni panel. </summary>
    [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IsSecond { get { return Owner.p2==this; } }
      ///  <summary> Druhy panel pro tento panel - pokud je toto panel 1, vraci panel 2 a naopak </summary>
    [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Panel Other {
      get {
        // This returns p1 unless this panel is p1.
        FireSplit o=Owner; Panel pan=o.p1;
        return pan!=this ? pan : o.p2;
      }
    }
    #endregion
    #region Hidden Properties
      ///  <summary> Kurzor zavisejici na stavu</summary>
    [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public override Cursor Cursor {
      get { return UseWaitCursor ? Cursors.WaitCursor : Cursors.Default; }
      set { base.Cursor=value; }
    }
      ///  <summary> Panel je primo potomek splitteru FireSplit</summary>
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public new Control Parent {
      get { return base.Parent; }
      set { base.Parent=value; }
    }
      ///  <summary> Viditelnost se nastavuje prostrednictvim Hidden</summary>
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public new bool Visible {
      get { return base.Visible; }
      set { base.Visible=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> Zmena viditelnosti se nastavuje prostrednictvim Hidden</summary>
    public new event EventHandler VisibleChanged {
      add { base.VisibleChanged+=value; }
      remove { base.VisibleChanged-=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> U panelu nema smysl jmeno </summary>
    public new string Name {
      get { return base.Name; }
      set { base.Name=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> Velikost je definovana automaticky </summary>
    public new System.Drawing.Size Size {
      // A hidden panel reports an empty size.
      get { return hide ? Size.Empty : base.Size; }
      set { base.Size=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> Anchor je definovana automaticky </summary>
    public new AnchorStyles Anchor {
      get { return base.Anchor; }
      set { base.Anchor=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> Pozice je definovana automaticky </summary>
    public new System.Drawing.Point Location {
      get { return base.Location; }
      set { base.Location=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> Pozice je definovana automaticky </summary>
    public new event EventHandler LocationChanged {
      add { base.LocationChanged+=value; }
      remove { base.LocationChanged-=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> Dock je definovana automaticky </summary>
    public new DockStyle Dock {
      get { return base.Dock; }
      set { base.Dock=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> Dock je definovana automaticky </summary>
    public new event EventHandler DockChanged {
      add { base.DockChanged+=value; }
      remove { base.DockChanged-=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> MinimumSize je definovana automaticky </summary>
    public new System.Drawing.Size MinimumSize {
      get { return base.MinimumSize; }
      set { base.MinimumSize=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> MaximumSize je definovana automaticky </summary>
    public new System.Drawing.Size MaximumSize {
      get { return base.MaximumSize; }
      set { base.MaximumSize=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> AutoSize je definovana automaticky </summary>
    public new bool AutoSize {
      get { return base.AutoSize; }
      set { base.AutoSize=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> AutoSize je definovana automaticky  </summary>
    public new event EventHandler AutoSizeChanged {
      add { base.AutoSizeChanged+=value; }
      remove { base.AutoSizeChanged-=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      ///  <summary> AutoSizeMode je definovana automaticky  </summary>
    public override AutoSizeMode AutoSizeMode {
      get { return base.AutoSizeMode; }
      set { base.AutoSizeMode=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    ///  <summary> TabStop neni k dispozici </summary>
    public new bool TabStop {
      get { return base.TabStop; }
      set { base.TabStop=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    ///  <summary> TabStopChanged neni k dispozici </summary>
    public new event EventHandler TabStopChanged {
      add { base.TabStopChanged+=value; }
      remove { base.TabStopChanged-=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    ///  <summary> TabIndex neni k dispozici </summary>
    public new int TabIndex {
      get { return base.TabIndex; }
      set { base.TabIndex=value; }
    }
    [Browsable(false),EditorBrowsable(EditorBrowsableState.Never),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    ///  <summary> TabIndexChanged neni k dispozici </summary>
    public new event EventHandler TabIndexChanged {
      add { base.TabIndexChanged+=value; }
      remove { base.TabIndexChanged-=value; }
    }
    #endregion
  }
  #endregion
}}
#pragma warning restore 1717
