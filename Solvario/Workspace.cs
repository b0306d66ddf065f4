/*
 * Workspace is a scrolling panel that holds "cards". Each card is a control with a caption strip,
 * which carries close, flow-break and label items, above an editor for one data source. Add picks
 * the card kind: lists, list sources and ObjEd-attributed types get a WideCard, and other objects
 * get a PropsCard. Setting a card's DataSource goes through the subclass's SetDataSourceCore,
 * fills an empty caption with the value's display name, and watches a component source so that
 * disposing it closes the card. ListCard and ListWithProps resize themselves when their item
 * property grid is shown or hidden, and WideCard opens new cards for objects reached through its
 * ObjEditor.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Collections;
using System.Windows.Forms;

namespace Solvario {
  using StringToStringMap = System.Collections.Generic.IDictionary<string,string>;

  [DesignerCategory("Code")]
  public class Workspace: FlowPanel {

    /// <summary>
    /// These shared defaults are read when a workspace or card is built, so changing them affects
    /// only controls created afterwards.
    /// </summary>
    public static Font DefaultFont = FireForm.MonoFont;
    public static Font DefaultToolsFont = ObjEditor.DefaultToolsFont;
    public static Size DefaultToolsImageSize = new Size(22,22);
    /// <summary>
    /// ListCard shows items by this member, and falls back to it when the list box reports an empty
    /// DisplayMember.
    /// </summary>
    public static string DefaultDisplayMember = "Name";

    public Workspace() {
      Font = DefaultFont;
      AutoScroll = true;
    }

    /// <summary>
    /// A Card passed in is returned as it is and is not added to Controls. As an example, an
    /// ArrayList gets a WideCard because it is an IList, while a plain object with no ObjEd
    /// attribute gets a PropsCard.
    /// </summary>
    public Card Add(object o) {
      Card card = o as Card;
      if(card != null)
        return card;

      ObjEdAttribute attr = TYPE.GetAttribute<ObjEdAttribute>(o.GetType());
      card = ((o is IList) || (o is IListSource) || (attr != null)? (Card)(new WideCard(o)):
        (Card)(new PropsCard(o)));
      // The card must be parented before FlowBreak is set below, because the break button forwards
      // the change to its Workspace parent.
      Controls.Add(card);
      if(attr != null) {
        if(attr.NoClose) card.CloseButton.Visible = false;
        if(attr.FlowBreak) card.FlowBreak = true;
      }
      return card;
    }

    /// <summary>
    /// Returning the current position stops the panel from scrolling to a card whenever one of its
    /// controls takes focus.
    /// </summary>
    protected override Point ScrollToControl(Control activeControl) {
      return AutoScrollPosition;
    }

    public abstract class Card: Control {
      protected ToolStrip caption;
      protected ToolStripButton flowBreakButton, closeButton;
      protected ToolStripLabel captionLabel;
      protected object dataSource;

      /// <summary>
      /// Each card gets its own BindingContext, so currency positions in one card's bindings are
      /// kept apart from those of other cards.
      /// </summary>
      protected Card() {
        SuspendLayout();
        Size = new Size(250, 300);
        BindingContext = new BindingContext();
        caption = new ToolStrip(
          closeButton = new ToolStripButton("Close", FireImgs.FrameClose, (s,e) => {
            CancelEventArgs cancel = new CancelEventArgs();
            OnClosing(cancel);
            if(cancel.Cancel) return;
            Parent = null;
            OnClosed(EventArgs.Empty);
          }) { ToolTipText = "Close Card", DisplayStyle = ToolStripItemDisplayStyle.Image,
            ImageScaling = ToolStripItemImageScaling.None,
            Alignment = ToolStripItemAlignment.Right },
          flowBreakButton = new ToolStripButton("Break", FireImgs.FlowBreak, (s,e) => {
            // The checked state toggles first and then the parent is told. This requires the
            // card's parent to be a Workspace.
            flowBreakButton.Checked = !flowBreakButton.Checked;
            ((Workspace)Parent).SetFlowBreak(this, flowBreakButton.Checked);
          }) { ToolTipText = "Set/Clear Flow Break", ImageScaling = ToolStripItemImageScaling.None,
            DisplayStyle = ToolStripItemDisplayStyle.Image },
          captionLabel = new ToolStripLabel()
        ) { Font = DefaultToolsFont, ImageScalingSize = DefaultToolsImageSize,
              GripStyle = ToolStripGripStyle.Hidden };
        caption.SuspendLayout();
        Controls.Add(caption);
        caption.ResumeLayout(false);
        ResumeLayout(false);
      }

        /// <summary>
        /// The setter goes through PerformClick so the button's checked state and the parent's flow
        /// break stay in step. An equal value returns early so the state is not toggled.
        /// </summary>
        public bool FlowBreak {
        get { return flowBreakButton.Checked; }
        set { if(flowBreakButton.Checked == value) return; flowBreakButton.PerformClick(); }
      }
      public override string Text {
        get { return captionLabel.Text; } set { captionLabel.Text = value; }
      }
      [TypeConverter(typeof(ComponentConverter)), ReadOnly(true)]
      public ToolStrip CaptionTools { get { return caption; } }
      [TypeConverter(typeof(ComponentConverter)), ReadOnly(true)]
      public ToolStripButton FlowBreakButton { get { return flowBreakButton; } }
      [TypeConverter(typeof(ComponentConverter)), ReadOnly(true)]
      public ToolStripButton CloseButton { get { return closeButton; } }
      [TypeConverter(typeof(ComponentConverter)), ReadOnly(true)]
      public ToolStripLabel CaptionLabel { get { return captionLabel; } }
      [DefaultValue(null), Category("Data")]
      [AttributeProvider(typeof(IListSource))]
      [RefreshProperties(RefreshProperties.Repaint)]
      public object DataSource {
        get { return dataSource; }
        // The same reference returns at once. The old source's Disposed hook is removed before the
        // subclass swaps data, and the new source is hooked afterwards. A caption that is already
        // set is kept, so only an empty label takes the type's display name.
        set {
          if(dataSource == value) return;
          IComponent cDataSource = dataSource as IComponent;
          if(cDataSource != null) cDataSource.Disposed -= DataSourceDisposed;
          SetDataSourceCore(value);
          if(value != null && captionLabel.Text == "")
            captionLabel.Text = TYPE.GetDisplayName(value);
          cDataSource = dataSource as IComponent;
          if(cDataSource != null) cDataSource.Disposed += DataSourceDisposed;
        }
      }

      /// <summary>
      /// Implementations must store the value in dataSource, because the DataSource setter reads
      /// that field after this call to attach the Disposed hook.
      /// </summary>
      protected abstract void SetDataSourceCore(object value);

      /// <summary>
      /// Disposing the data source closes the card through the normal close path, so Closing
      /// handlers can still cancel it.
      /// </summary>
      private void DataSourceDisposed(object sender, EventArgs e) { closeButton.PerformClick(); }

      /// <summary>
      /// These keys index the handlers in the control's Events list, so the events cost no fields
      /// until they are subscribed.
      /// </summary>
      private static readonly object EVENT_CLOSING = new object();
      public event CancelEventHandler Closing {
        add { Events.AddHandler(EVENT_CLOSING, value); }
        remove { Events.RemoveHandler(EVENT_CLOSING, value); }
      }
      private static readonly object EVENT_CLOSED = new object();
      public event EventHandler Closed {
        add { Events.AddHandler(EVENT_CLOSED, value); }
        remove { Events.RemoveHandler(EVENT_CLOSED, value); }
      }
      protected virtual void OnClosing(CancelEventArgs e) {
        CancelEventHandler handler = Events[EVENT_CLOSING] as CancelEventHandler;
        if(handler != null) handler(this, e);
      }
      protected virtual void OnClosed(EventArgs e) {
        EventHandler handler = Events[EVENT_CLOSED] as EventHandler;
        if(handler != null) handler(this, e);
      }
    }

    public class PropsCard: Card {
      protected PropGrid grid;

      /// <summary>
      /// The data is set before the card joins the parent, so it arrives already showing its
      /// object.
      /// </summary>
      public PropsCard(object editedObject, Control parent): this() {
        DataSource = editedObject;
        parent.Controls.Add(this);
      }
      public PropsCard(object editedObject): this() { DataSource = editedObject; }
      public PropsCard() {
        SuspendLayout();
        grid = new PropGrid();
        grid.Dock = DockStyle.Fill;
        caption.SuspendLayout();
        grid.SuspendLayout();
        Controls.Add(grid);
        // Re-adding the caption moves it to the back of the z-order. It is then docked first and
        // keeps the top strip, while the Fill grid takes the rest.
        Controls.Add(caption);
        grid.ResumeLayout(false);
        caption.ResumeLayout(false);
        ResumeLayout(false);
      }
      protected override void SetDataSourceCore(object data) {
        dataSource = data;
        grid.SelectedObject = data;
      }
      public PropertyGrid Grid { get { return grid; } }
    }

    /// <summary>
    /// Shows a list in a list box, with list tools docked right and an item property grid that is
    /// created on first use.
    /// </summary>
    public class ListCard: Card {
      protected ListBox listBox;
      protected ListTools listTools;
      protected PropGrid itemGrid;
      protected ToolStripButton expandButton, splitButton;

      public ListCard(IList list, Control parent): this() { DataSource = list; parent.Controls.Add(this); }
      public ListCard(IList list): this() { DataSource = list; }
      public ListCard() {
        listBox = new ListBox {
          Dock = DockStyle.Fill, IntegralHeight = false,
          DisplayMember = Workspace.DefaultDisplayMember
        };
        listTools = new ListTools { Dock = DockStyle.Right, Font = DefaultToolsFont,
          ImageScalingSize = DefaultToolsImageSize, GripStyle = ToolStripGripStyle.Hidden };
        expandButton = new ToolStripButton("Expand Card", FireImgs.FrameExpand) {
          ToolTipText = "Show property grid", DisplayStyle = ToolStripItemDisplayStyle.Image,
          Alignment = ToolStripItemAlignment.Right, Visible = false };
        // Hides the side grid, then inserts a PropsCard for the selected item directly after this
        // card. Both the parent and this card suspend layout so the move is laid out in one pass.
        splitButton = new ToolStripButton("Split Card", FireImgs.FrameSplit, (s,e) => {
          Parent.SuspendLayout();
          SuspendLayout();
          HideItemGrid();
          ListUtil.AddAfter(Parent.Controls, new PropsCard(listBox.SelectedValue), this);
          ResumeLayout();
          Parent.ResumeLayout();
        }) { ToolTipText = "Separate property grid", DisplayStyle = ToolStripItemDisplayStyle.Image,
          Alignment = ToolStripItemAlignment.Right, Visible = false };
        SuspendLayout();
        caption.SuspendLayout();
        Controls.Add(listBox);
        Controls.Add(listTools);
        Controls.Add(caption);
        caption.Items.Add(expandButton);
        caption.Items.Add(splitButton);
        caption.ResumeLayout(false);
        ResumeLayout(false);
        listBox.DoubleClick += (o,e) => {
          // A double-click on empty space first adds a new item through the list tools, then shows
          // it in the grid.
          if(listBox.SelectedValue == null) listTools.AddNew();
          ShowItemGrid();
        };
        listTools.AddNewClick += (o,e) => ShowItemGrid();
        // Expand and split only make sense for a selected item, so they are visible only while an
        // index is selected.
        listBox.SelectedValueChanged += (o,e) => splitButton.Visible = expandButton.Visible =
          (listBox.SelectedIndex >= 0);
        expandButton.Click += (o,e) => ItemGridVisible = !ItemGridVisible;
      }
      protected override void SetDataSourceCore(object value) {
        dataSource = value;
        listBox.DataSource = value;
        if(listBox.DisplayMember == "") listBox.DisplayMember = DefaultDisplayMember;
        listTools.DataSource = value;
        // An item grid that already exists follows the new source. One that does not exist yet
        // picks it up when it is created.
        if(itemGrid != null) itemGrid.DataSource = value;
      }

      [TypeConverter(typeof(ComponentConverter))]
      public ListBox ListBox { get { return listBox; } }
      [TypeConverter(typeof(ComponentConverter))]
      public ListTools ListTools { get { return listTools; } }
      public string DisplayMember {
        get { return listBox.DisplayMember; } set { listBox.DisplayMember = value; }
      }
      [TypeConverter(typeof(ComponentConverter))]
      public PropertyGrid ItemGrid { get {
        // The grid is created hidden and docked right. The caption is re-added so it stays docked
        // first, above both the list and the grid.
        if(itemGrid == null) {
          SuspendLayout();
          caption.SuspendLayout();
          itemGrid = new PropGrid { Dock = DockStyle.Right, Visible = false };
          Controls.Add(itemGrid);
          Controls.Add(caption);
          itemGrid.DataSource = dataSource;
          ResumeLayout();
          caption.ResumeLayout();
        }
        return itemGrid;
      } }
      public virtual void ShowItemGrid() {
        if(itemGrid == null || !itemGrid.Visible) {
          SuspendLayout();
          caption.SuspendLayout();
          expandButton.Image = FireImgs.FrameShrink;
          expandButton.Text = "Shrink Card";
          expandButton.ToolTipText = "Hide property grid";
          // The card roughly doubles so the grid gets its own half. For example, width 250 with
          // margins 3 and 3 becomes 250 + 256 = 506, and OnLayout then gives the grid (506+1)/2 =
          // 253.
          Width = Width + (Width + Margin.Left + Margin.Right);
          ItemGrid.Visible = true;
          itemGrid.DataSource = dataSource;
          caption.ResumeLayout();
          ResumeLayout();
        }
        // Focus moves to the grid even when it was already visible.
        itemGrid.Focus();
      }
      public virtual void HideItemGrid() {
        if(itemGrid != null && itemGrid.Visible) {
          SuspendLayout();
          // This reverses the growth in ShowItemGrid: (506 - 6) / 2 = 250. The grid's DataSource
          // is cleared so a hidden grid holds no binding.
          Width = (Width - Margin.Left - Margin.Right) / 2;
          itemGrid.Visible = false;
          itemGrid.DataSource = null;
          caption.SuspendLayout();
          expandButton.Text = "Expand Card";
          expandButton.Image = FireImgs.FrameExpand;
          expandButton.ToolTipText = "Show property grid";
          ResumeLayout();
          caption.ResumeLayout();
        }
      }
      public bool ItemGridVisible {
        get { return itemGrid != null && itemGrid.Visible; }
        set { if(value) ShowItemGrid(); else HideItemGrid(); }
      }
      protected override void OnLayout(LayoutEventArgs levent) {
        // Keeps the item grid at half the card, rounded up, on every layout pass.
        if(itemGrid != null) itemGrid.Width = (Width + 1) / 2;
        base.OnLayout(levent);
      }
      /// <summary>
      /// Lets a derived class run Control's layout while skipping ListCard's half-width rule.
      /// </summary>
      protected void CallLayoutEvent(LayoutEventArgs levent) { base.OnLayout(levent); }
    }

    /// <summary>
    /// Adds a property grid on the left for the list object itself, beside the item list.
    /// </summary>
    public class ListWithProps: ListCard {
      protected PropGrid listGrid;

      public ListWithProps(IList list, Control parent): this() { DataSource = list; parent.Controls.Add(this); }
      public ListWithProps(IList list): this() { DataSource = list; }
      public ListWithProps() {
        SuspendLayout();
        // Doubles the base width to make room for the list grid, so 250 becomes 500.
        Width += Width;
        listGrid = new PropGrid { Dock = DockStyle.Left };
        ListUtil.AddBefore(Controls, listGrid, caption);
        ResumeLayout(false);
      }
      protected override void SetDataSourceCore(object value) {
        // listGrid is set before the base call. It already exists here because every constructor
        // that sets DataSource runs this() first.
        listGrid.SelectedObject = value;
        base.SetDataSourceCore(value);
      }
      [TypeConverter(typeof(ComponentConverter))]
      public PropGrid ListGrid { get { return listGrid; } }
      protected override void OnLayout(LayoutEventArgs levent) {
        // With the item grid shown, the card is split into thirds. Otherwise the list grid takes
        // half. The null check covers layout passes that run before this constructor assigns
        // listGrid.
        if(ItemGridVisible) {
          listGrid.Width = Width / 3;
          itemGrid.Width = (Width + 2) / 3;
        }
        else if(listGrid != null) listGrid.Width = (Width + 1) / 2;
        CallLayoutEvent(levent);
      }
      public override void ShowItemGrid() {
        int width = Width;
        using(new LayoutSuspender(this)) {
          base.ShowItemGrid();
          // The width changes only if the grid was hidden. From 500 the base would make 1006, and
          // this override sets 500 + 250 = 750, giving three columns of 250.
          if(width != Width) Width = width + width / 2;
        }
      }
      public override void HideItemGrid() {
        int width = Width;
        using(new LayoutSuspender(this)) {
          base.HideItemGrid();
          // From 750 the base gives (750 - 6) / 2 = 372, and this override sets 750 - 250 = 500,
          // back to two halves.
          if(width != Width) Width = width - width / 3;
        }
      }
    }

    /// <summary>
    /// Wraps an ObjEditor whose chain of child editors can be expanded, shrunk, or split off into
    /// new cards placed after this one.
    /// </summary>
    public class WideCard: Card {
      protected ObjEditor editor;
      protected ToolStripButton shrinkButton, expandButton;
      protected ToolStripSplitButton splitButton;

      public WideCard(object editedObject, Control parent): this() { DataSource = editedObject; parent.Controls.Add(this); }
      public WideCard(object editedObject): this() { DataSource = editedObject; }
      public WideCard() {
        SuspendLayout();
        caption.Items.AddRange(new ToolStripItem[] {
          expandButton = new ToolStripButton("Expand Card", FireImgs.FrameExpand, (s, e) => {
            using(new LayoutSuspender(this)) editor.Expand();
          }) { ToolTipText = "Expand Card", DisplayStyle = ToolStripItemDisplayStyle.Image,
            Alignment = ToolStripItemAlignment.Right, Visible = false },
          shrinkButton = new ToolStripButton("Shrink Card", FireImgs.FrameShrink, (s, e) => {
            using(new LayoutSuspender(this)) editor.Shrink();
          }) { ToolTipText = "Shrink Card", DisplayStyle = ToolStripItemDisplayStyle.Image,
            Alignment = ToolStripItemAlignment.Right, Visible = false },
          splitButton = new ToolStripSplitButton("Split Card", FireImgs.FrameSplit, (s, e) => {
            using(new LayoutSuspender(this)) {
              // A click on the arrow part only opens the menu. Only the main part opens a new card
              // for the child editor's object.
              if(splitButton.DropDownButtonPressed) return;
              ListUtil.AddAfter(Parent.Controls, new WideCard(editor.ChildEditor.EditedObject), this);
            }
          }) { ToolTipText = "Split Card", DisplayStyle = ToolStripItemDisplayStyle.Image,
            Alignment = ToolStripItemAlignment.Right, Visible = false, DropDownButtonWidth = 20 },
          captionLabel
        });
        // The menu is rebuilt on each opening. Old buttons are reused in order, and a separator
        // among them is not a button, so a new one is made in its place. It lists the child-editor
        // chain up to the first null object, then a separator and the list's items, with at most
        // 32 entries. For example, 3 children and a 40-item list give 3 entries, a separator and
        // 29 items.
        splitButton.DropDownOpening += (sender, ea) => {
          splitButton.DropDown.SuspendLayout();
          ToolStripItemCollection items = splitButton.DropDownItems;
          ToolStripItem[] btns = new ToolStripItem[items.Count];
          ToolStripButton btn;
          int ib = 0, n = 0;
          items.CopyTo(btns, 0);
          items.Clear();
          for(ObjEditor ed = editor.ChildEditor; ed != null; ed = ed.ChildEditor) {
            object obj = ed.EditedObject;
            if(obj == null) break;
            btn = null;
            if(ib < btns.Length) btn = btns[ib++] as ToolStripButton;
            items.Add(createSplitItem(obj, btn));
            ++n;
          }
          if(n < 32) {
            ListCtl lc = editor.ListCtl;
            IList objs = lc == null? null: lc.DataSource as IList;
            if(objs != null && objs.Count > 0) {
              items.Add(new ToolStripSeparator());
              foreach(object obj0 in objs) {
                btn = null;
                if(ib < btns.Length) btn = btns[ib++] as ToolStripButton;
                // Name/value pairs are unwrapped so the split opens the value itself.
                items.Add(createSplitItem(obj0 is ListCtl.NameValuePair?
                  ((ListCtl.NameValuePair)obj0).Value: obj0, btn));
                if(++n >= 32) break;
              }
            }
          }
          splitButton.DropDown.ResumeLayout(true);
          splitButton.DropDown.PerformLayout();
        };
        ListUtil.AddBefore(Controls, editor = new Solvario.ObjEditor {
          Dock = DockStyle.Fill }, caption);
        ResumeLayout(false);
        // The card's width follows the editor, so expanding or shrinking the editor resizes the
        // card.
        editor.Resize += (s,e) => { Width = editor.Width; };
        editor.CanExpandChanged += (s,e) => { expandButton.Visible = editor.CanExpand;
          caption.PerformLayout(); };
        editor.CanShrinkChanged += (s,e) => { splitButton.Visible = shrinkButton.Visible =
          editor.CanShrink; caption.PerformLayout(); };
        // Builds a caption such as "A - B - C" from the editor's object and its children's
        // objects, stopping at the first child that has none.
        editor.EditedChainChanged += (s,e) => {
          object obj = editor.EditedObject;
          if(obj == null) { captionLabel.Text = ""; return; }
          System.Text.StringBuilder caption = new System.Text.StringBuilder(
            TYPE.GetDisplayName(editor.EditedObject));
          foreach(ObjEditor ed in editor.ChildEditors) {
            obj = ed.EditedObject;
            if(obj == null) break;
            caption.Append(" - ").Append(TYPE.GetDisplayName(obj));
          }
          captionLabel.Text = caption.ToString();
        };
      }
      /// <summary>
      /// The click handler reads the sender's Tag instead of capturing obj, so a reused button with
      /// new Text and Tag opens its new object.
      /// </summary>
      ToolStripButton createSplitItem(object obj, ToolStripButton btn) {
        string name = TYPE.GetLongName(obj);
        if(btn == null)
          return new ToolStripButton(name, null, (s, e) => {
            using(new LayoutSuspender(this))
              ListUtil.AddAfter(Parent.Controls, new WideCard(((ToolStripButton)s).Tag), this);
           }) { DisplayStyle = ToolStripItemDisplayStyle.Text, Tag = obj };
        btn.Text = name;
        btn.Tag = obj;
        return btn;
      }
      [TypeConverter(typeof(ComponentConverter))]
      public ObjEditor Editor { get { return editor; } }

      protected override void SetDataSourceCore(object value) {
        dataSource = value;
        editor.EditedObject = value;
      }
    }
  }
}
