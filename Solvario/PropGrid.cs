/*
 * Extends the WinForms PropertyGrid with data binding, label-click handling and reflective access
 * to the grid's private view. The constructor hides the toolbar, turns sorting off, and uses
 * reflection to reach the internal grid view and its edit box, then hooks click handlers on both.
 * Reflected members are cached in static fields shared by every instance. DataSource is resolved
 * to a CurrencyManager whose current item becomes SelectedObject, and selected objects that raise
 * change or morph notifications are subscribed so the grid refreshes or swaps them. Property lists
 * come through the nested Tab, which delegates to GetProperties here.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Solvario
{

    /// <summary>
    /// DesignerCategory("Code") makes Visual Studio open this class in the code editor rather than
    /// the form designer.
    /// </summary>
    [DesignerCategory("Code")]
    public class PropGrid: PropertyGrid, ILangAware
    {
        /// <summary>
        /// Key under which Navigate handlers are stored in the inherited Events list.
        /// </summary>
        private static readonly object   EVT_NAVIGATE    = new object();
        /// <summary>
        /// Sentinel that FindPosition returns for a location that maps to no valid row.
        /// </summary>
        private static readonly Point    INVALID_POINT   = new Point(int.MinValue, int.MinValue);

        /// <summary>
        /// Parameter type lists used to select the one-int and two-int overloads when looking up
        /// view methods by reflection.
        /// </summary>
        private static readonly Type[] ONE_INT = new Type[] { typeof(int) };
        private static readonly Type[] TWO_INTS = new Type[] { typeof(int), typeof(int) };

        /// <summary>
        /// Keys for DataSourceChanged and DataMemberChanged in the Events list.
        /// </summary>
        private static readonly object EVENT_DATASOURCECHANGED = new object();
        private static readonly object EVENT_DATAMEMBERCHANGED = new object();

        /// <summary>
        /// Only one of FLD_gridView and GET_gridView ends up set: the field is tried first and the
        /// getter method only if no field is found. If neither is found, both stay null and the
        /// next constructor searches again.
        /// </summary>
        private static FieldInfo  FLD_gridView;
        private static MethodInfo GET_gridView;
        private static MethodInfo GET_gridView_Edit;
        private static MethodInfo GET_LabelWidth;
        private static MethodInfo GET_EntryHeight;
        private static FieldInfo  FLD_TotalProps;
        private static MethodInfo MTD_FindPosition;
        private static MethodInfo GET_ScrollOffset;
        private static FieldInfo  FLD_peMain;
        private static MethodInfo GET_DefaultGridEntry;
        private static MethodInfo GET_GridFromOff;
        
        /// <summary>
        /// Private grid view reached by reflection. It is null when it could not be reached, and
        /// LabelWidth, EntryHeight, TotalProps and RootItem then return fallback values.
        /// </summary>
        private Control   view;
        private TextBox   edit;

        /// <summary>
        /// CurrencyManager resolved from dataSource. Its CurrentChanged event drives SelectedObject
        /// through DataChanged.
        /// </summary>
        protected CurrencyManager dataManager;
        protected object          dataSource;

        /// <summary>
        /// Selection seen at the last OnSelectedObjectsChanged, kept so its handlers can be
        /// detached when the selection changes again.
        /// </summary>
        private object[]  prevSelectedObjects;
        /// <summary>
        /// Backs ExpandOnClick. When true, a left click on a label toggles expansion.
        /// </summary>
        private bool      xonclick = true;

        public PropGrid()
        {
            // Any exception during setup is swallowed. The grid then works as a plain
            // PropertyGrid, with view or edit left null.
            try
            {
                // These values match the DefaultAttribute declared on the redeclared properties
                // further down.
                ToolbarVisible = false;
                PropertySort   = PropertySort.NoSort;
            
                Type type = typeof(PropertyGrid);
            
                // Lookup runs only while neither member has been cached.
                if (FLD_gridView == null && GET_gridView == null)
                {
                    try
                    {
                        // The DeclaredOnly search finds PropertyGrid's own field. The second
                        // search widens to inherited members.
                        FLD_gridView = type.GetField("gridView", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);  
                        if (FLD_gridView == null)
                        {
                            FLD_gridView = type.GetField("gridView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); 
                        }
                    }
                    catch
                    {
                        FLD_gridView = null;
                    }
                    if (FLD_gridView == null)
                    {
                        try
                        {
                            GET_gridView = type.GetMethod("GetPropertyGridView", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);
                            if (GET_gridView == null)
                            {
                                GET_gridView = type.GetMethod("GetPropertyGridView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            }
                        }
                        catch
                        {
                            GET_gridView = null;
                        }
                        if (GET_gridView == null)
                        {
                            // Returning here leaves view and edit null.
                            return;
                        }
                    }
                }
            
                // Reads the view through whichever member was found. A result that is not a
                // Control also leaves view null.
                if ((view = (FLD_gridView != null? FLD_gridView.GetValue(this) : GET_gridView.Invoke(this, null)) as Control) == null) 
                {
                    return;
                }
            
                // Mouse clicks on the view go to viewClick, which decides whether the click landed
                // on a label.
                view.MouseClick += new MouseEventHandler(viewClick);

                if (GET_gridView_Edit == null)
                {
                    // Looked up on the runtime type of the view, since the edit box belongs to
                    // that class and not to PropertyGrid.
                    GET_gridView_Edit = view.GetType().GetMethod("get_Edit", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (GET_gridView_Edit == null)
                    {
                        GET_gridView_Edit = view.GetType().GetMethod("get_Edit", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    }
                }

                // If the result is not a TextBox, the next line throws and the outer catch ends
                // construction with edit null.
                edit = GET_gridView_Edit.Invoke(view, null) as TextBox;
                edit.Click += new EventHandler(editorClick);
            }
            catch
            {}
        }
        
        /// <summary>
        /// Called by Tab for each component the grid lists. A converter taken from the parent
        /// descriptor (for nested entries) or from the component itself wins, unless it is exactly
        /// ComponentConverter. For example, an ExpandableObjectConverter on a nested property
        /// supplies that property's children. A top-level component whose converter is
        /// ComponentConverter falls through to PropsAttribute.GetProps for its type.
        /// </summary>
        public virtual PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attributes) 
        {
            if (attributes == null) 
            {
                attributes = new Attribute[]{BrowsableAttribute.Yes};
            }

            PropertyDescriptor parentDescriptor = null;
            // Context is null when Tab's two-argument overload is used, so the component's own
            // converter is taken.
            if (context != null) 
            {
                parentDescriptor = context.PropertyDescriptor;
            }
            TypeConverter converter = (parentDescriptor != null) ?
                parentDescriptor.Converter : TypeDescriptor.GetConverter(component);
            if (converter != null && converter.GetType() != typeof(ComponentConverter)) 
            {
                return converter.GetProperties(context, component);
            }
            
            return PropsAttribute.GetProps(component.GetType());
        }
       
        // introduce our data binding capabilities (from System.Windows.Forms.ListControl)
        //
        [
        DefaultValue(null),
        Category("Data"),
        AttributeProvider(typeof(IListSource)),
        RefreshProperties(RefreshProperties.Repaint)
        ]
        public object DataSource 
        {
            // The setter passes force as false, so assigning the source already held does nothing.
            get 
            { 
                return dataSource;
            }
            set 
            {
                SetDataSource(value, false);
            }
        }

        // ListControl.SetDataSource
        private void SetDataSource(object newSource, bool force) 
        {
            // Reference comparison. Force lets DataSourceInitialized rerun resolution for the same
            // source.
            bool changed = (dataSource != newSource);
            if (force || changed) 
            {
                if (changed) 
                {
                    // Unhooks Disposed and Initialized from the old source before replacing it, so
                    // a discarded source can no longer call back into this grid.
                    IComponent comp = dataSource as IComponent;
                    if (comp != null) 
                    {
                        comp.Disposed -= new EventHandler(this.DataSourceDisposed);
                    }
                    ISupportInitializeNotification currInitNotification = dataSource as ISupportInitializeNotification;
                    if (currInitNotification != null) 
                    {
                        currInitNotification.Initialized -= new EventHandler(this.DataSourceInitialized);
                    }
                    this.dataSource = newSource;
                    comp = newSource as IComponent;
                    if (comp != null) 
                    {
                        comp.Disposed += new EventHandler(this.DataSourceDisposed);
                    }
                }
                // A source that is not yet initialized is not resolved now; resolution waits for
                // its Initialized event. The handler is attached only when the source changed, so
                // a forced rerun does not subscribe twice.
                ISupportInitializeNotification initNotification = newSource as ISupportInitializeNotification;
                if (initNotification != null && !initNotification.IsInitialized) 
                {
                    if (changed) 
                    {
                        initNotification.Initialized += new EventHandler(this.DataSourceInitialized);
                    }
                } 
                else 
                {
                    CurrencyManager currencyManager = null;
                    // DBNull is treated like null: no currency manager, and the source itself
                    // becomes SelectedObject.
                    if (newSource != null && newSource != Convert.DBNull) 
                    {
                        // Resolution order is a CurrencyManager passed directly, then one supplied
                        // by ICurrencyManagerProvider, then the BindingContext. For a plain object
                        // the BindingContext yields a PropertyManager, so the cast gives null and
                        // the object is shown directly.
                        if (newSource is CurrencyManager) 
                        {
                            currencyManager = (CurrencyManager)newSource;
                        } 
                        else 
                        {
                            if (newSource is ICurrencyManagerProvider) 
                            {
                                currencyManager = ((ICurrencyManagerProvider)newSource).CurrencyManager;
                            }
                            if (currencyManager == null) 
                            {
                                BindingContext bindingContext = this.BindingContext;
                                if (bindingContext != null) 
                                {
                                    currencyManager = bindingContext[newSource] as CurrencyManager;
                                }
                            }
                        }
                    }
                    // Moves the CurrentChanged subscription from the old manager to the new one,
                    // so only one manager drives the selection.
                    if (dataManager != currencyManager) 
                    {
                        if (dataManager != null) 
                        {
                            dataManager.CurrentChanged -= new EventHandler(this.DataChanged);
                        }
                        this.dataManager = currencyManager;
                        if (currencyManager != null) 
                        {
                            currencyManager.CurrentChanged += new EventHandler(this.DataChanged);
                        }
                    }
                    // With no manager, the source itself is shown. With a manager, its current
                    // item is shown via DataChanged.
                    if (currencyManager == null) 
                    {
                        SelectedObject = newSource;
                    } 
                    else 
                    {
                        DataChanged(this.dataManager, EventArgs.Empty);
                    }
                }
                // The event fires only for a new source, not for a forced rerun on the same one.
                if (changed) 
                {
                    OnDataSourceChanged(EventArgs.Empty);
                }
            }
        }

        // our data changed notification
        //
        private void DataChanged(object sender, EventArgs e) 
        {
            // Also used as the PropertyChanged handler of selected objects and called directly
            // with null arguments. It reads only dataManager, so the arguments never matter.
            if (dataManager != null) 
            {
                // Position is negative when the list is empty or has no current item, and the
                // selection is then cleared.
                if (dataManager.Position >= 0) 
                {
                    SelectedObject = dataManager.Current;
                } 
                else 
                {
                    SelectedObject = null;
                }
            }
            // Refresh runs even without a manager, so property changes on a directly shown object
            // still repaint.
            Refresh();
        }
        
        // our data source disposed
        //
        private void DataSourceDisposed(object sender, EventArgs e) 
        {
            // Clearing the source empties the selection and detaches every handler the old source
            // held.
            SetDataSource(null, false);
        }

        // our ISupportedNotificationNotification Initialized event handler
        //
        private void DataSourceInitialized(object sender, EventArgs e) 
        {
            // Forced, because dataSource is unchanged and only its readiness has changed.
            SetDataSource(dataSource, true);
        }
        
        // when one our selected items changes we want to notify our host object
        //
        protected override void OnSelectedObjectsChanged(EventArgs e)
        {
            // Handlers must be removed from the old selection before prevSelectedObjects is
            // overwritten, or the old objects would keep notifying this grid.
            if (prevSelectedObjects != null)
            {
                foreach (object o in prevSelectedObjects)
                {
                    if (o is IMorphable)
                    {
                        ((IMorphable) o).Morphed -= new MorphEventHandler(DataMorphed);
                    }
                    if (o is INotifyPropertyChanged)
                    {
                        ((INotifyPropertyChanged) o).PropertyChanged -= new PropertyChangedEventHandler(DataChanged);
                    }
                }
            }

            // Keeps the new selection so DataMorphed can replace its members and the next change
            // can unhook them.
            prevSelectedObjects = SelectedObjects;

            if (prevSelectedObjects != null)
            {
                foreach (object o in prevSelectedObjects)
                {
                    if (o is IMorphable)
                    {
                        ((IMorphable) o).Morphed += new MorphEventHandler(DataMorphed);
                    }
                    if (o is INotifyPropertyChanged)
                    {
                        ((INotifyPropertyChanged) o).PropertyChanged += new PropertyChangedEventHandler(DataChanged);
                    }
                }
            }

            base.OnSelectedObjectsChanged(e);
        }
        
        private void DataMorphed(object sender, MorphEventArgs e)
        {
            // A null sender means no particular object changed, so the view is only refreshed from
            // the data manager.
            if (sender == null) 
            {
                DataChanged(null, null);
                return;
            }

            // A morph to null clears the whole selection, not just the morphed slot.
            if (e.NewValue == null) 
            {
                SelectedObject = null;
                return;
            }
            
            // Builds a copy so a new array is assigned. Every slot equal to sender takes the
            // replacement. For a selection [a, b] where a morphs into a2, the result is [a2, b].
            // The assignment runs OnSelectedObjectsChanged, which moves the handlers from a to a2.
            object[] objs = prevSelectedObjects != null ? (object[]) prevSelectedObjects.Clone() : null;
            if (objs != null)
            {
                for (int i = 0; i < objs.Length; i++)
                {
                    if (objs[i].Equals(sender))
                    {
                        objs[i] = e.NewValue;
                    }
                }
            }

            SelectedObjects = objs;
        }

        protected override void OnPropertyValueChanged(PropertyValueChangedEventArgs e)
        {
            // After an edit, reselects the data manager's current item and repaints before the
            // base class raises PropertyValueChanged.
            DataChanged(null, null);
            base.OnPropertyValueChanged(e);
        }

        public event EventHandler DataSourceChanged
        {
            add    { Events.AddHandler   (EVENT_DATASOURCECHANGED, value); }
            remove { Events.RemoveHandler(EVENT_DATASOURCECHANGED, value); }
        }

        public event EventHandler DataMemberChanged
        {
            add    { Events.AddHandler   (EVENT_DATAMEMBERCHANGED, value); }
            remove { Events.RemoveHandler(EVENT_DATAMEMBERCHANGED, value); }
        }

        /// <summary>
        /// Handlers are read from the Events list at call time, so one added or removed during
        /// dispatch takes effect on the next raise.
        /// </summary>
        protected virtual void OnDataSourceChanged(EventArgs e) 
        {
            EventHandler handler = Events[EVENT_DATASOURCECHANGED] as EventHandler;
            if (handler != null) 
            {
                handler(this, e);
            }
        }

        protected virtual void OnDataMemberChanged(EventArgs e) 
        {
            EventHandler handler = Events[EVENT_DATAMEMBERCHANGED] as EventHandler;
            if (handler != null) 
            {
                handler(this, e);
            }
        }
        
        // introduce ILangAware
        //
        bool ILangAware.LangRecursiveNotify
        {
            get { return false; }
        }
        
        void ILangAware.OnLangChanged(object sender, EventArgs e)
        {
            OnLangChanged(sender, e);
        }

        /// <summary>
        /// A language change repaints the grid so displayed names and values are read again.
        /// </summary>
        protected virtual void OnLangChanged(object sender, EventArgs e)
        {
            Refresh();    
        }
        
        // introduce our own tab for the properties because the "old" properties tab did not
        // cache the class so we did not have access to our custom defined properties
        //
        protected override PropertyTab CreatePropertyTab(Type tabType) 
        {
            // Only Tab is supported. Any other requested tab type yields no tab.
            if (tabType != typeof(PropGrid.Tab)) 
            {
                return null;
            }
            return new PropGrid.Tab(this);
        }

        /// <summary>
        /// Making Tab the default routes every property listing through GetProperties above.
        /// </summary>
        protected override Type DefaultTabType 
        {
            get 
            {
                return typeof(PropGrid.Tab);
            }
        }

        /// <summary>
        /// Raised from OnLabelClick on a middle-button click over a label.
        /// </summary>
        public event EventHandler Navigate
        {
            add    { Events.AddHandler   (EVT_NAVIGATE, value); }
            remove { Events.RemoveHandler(EVT_NAVIGATE, value); }
        }
        
        /// <summary>
        /// Redeclared only to carry the default that the constructor sets. Get and set pass
        /// straight to the base property.
        /// </summary>
        [DefaultAttribute(typeof(PropertySort), "NoSort")]
        public new PropertySort PropertySort
        {
            get 
            {  
                return base.PropertySort;
            }
            set 
            { 
                base.PropertySort = value;
            }
        }
        
        [DefaultAttribute(false)]
        public new bool ToolbarVisible
        {
            get 
            { 
                return base.ToolbarVisible;
            }
            set 
            { 
                base.ToolbarVisible = value;
            }
        }
        
        /// <summary>
        /// Read by OnLabelClick to decide whether a left click on a label toggles expansion.
        /// </summary>
        [DefaultAttribute(true)]
        public bool ExpandOnClick
        {
            get 
            { 
                return xonclick;
            }
            set 
            { 
                xonclick = value;
            }
        }
        
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Control GridView
        {
            get 
            { 
                return view;
            }
        }
    
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TextBox EditBox 
        {
            get 
            { 
                return edit;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int LabelWidth
        {
            get
            {
                // Without the view, half the control width is assumed.
                if (view == null)
                {
                    return Width / 2;
                }

                if (GET_LabelWidth == null)
                {
                    GET_LabelWidth = view.GetType().GetMethod("GetLabelWidth",  BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, 
                        null, TYPE<System.Type>.EmptyArray, (ParameterModifier[]) null);
                }
                // The method is looked up once by exact empty signature and then invoked on every
                // read.
                return (int) GET_LabelWidth.Invoke(view, null);
            }
        }
        
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int EntryHeight
        {
            get
            {
                if (view == null)
                {
                    return 19;
                }

                if (GET_EntryHeight == null)
                {
                    GET_EntryHeight = view.GetType().GetMethod("GetGridEntryHeight",  BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, TYPE<System.Type>.EmptyArray, (ParameterModifier[]) null);
                }
                // Adds one to the reflected entry height. If the view is missing, a fixed value is
                // returned instead.
                return (int) GET_EntryHeight.Invoke(view, null) + 1;
            }
        }
        
        /// <summary>
        /// Number of rows the view holds. FindPosition uses it as the upper bound for a row index.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int TotalProps
        {
            get  
            { 
                if (view == null)
                {
                    return 0;
                }
                
                if (FLD_TotalProps == null)
                {
                    FLD_TotalProps = view.GetType().GetField("totalProps", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); 
                }
                return (int)FLD_TotalProps.GetValue(view);
            }
        }
        
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GridItem RootItem 
        {
            get 
            { 
                if (view == null)
                {
                    return null;
                }
            
                // The peMain field is tried first. Without it, the root is reached as the parent
                // of the default grid entry.
                if (FLD_peMain == null && GET_DefaultGridEntry == null)
                {
                    FLD_peMain = typeof(PropertyGrid).GetField   ("peMain",               BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (FLD_peMain == null)
                    {
                        GET_DefaultGridEntry = typeof(PropertyGrid).GetMethod("GetDefaultGridEntry", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, TYPE<System.Type>.EmptyArray, (ParameterModifier[]) null);
                    }
                }
            
                if (FLD_peMain != null)
                {
                    return (GridItem) FLD_peMain.GetValue(this);
                }
                else
                {
                    return ((GridItem) GET_DefaultGridEntry.Invoke(this, null)).Parent;
                }                    
            }        
        }
        
        /// <summary>
        /// Maps a point in the view's coordinates to a cell position. A negative X from the view
        /// means no cell was hit. Y is turned from a visible row into an absolute row by adding the
        /// scroll offset. For example, visible row 2 with offset 5 gives row 7, which is kept only
        /// if TotalProps exceeds 7.
        /// </summary>
        public Point FindPosition(int x, int y)
        {
            if (MTD_FindPosition == null)
            {
                MTD_FindPosition = view.GetType().GetMethod("FindPosition", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, TWO_INTS, (ParameterModifier[]) null);
            }
            Point result = (Point) MTD_FindPosition.Invoke(view, new object [] { x, y });
            
            if (result.X < 0)
            {
                return INVALID_POINT;
            }
            
            if (GET_ScrollOffset == null)
            {
                GET_ScrollOffset = view.GetType().GetMethod("GetScrollOffset", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, TYPE<System.Type>.EmptyArray, (ParameterModifier[]) null);
            }
            result = new Point(result.X, result.Y + (int)GET_ScrollOffset.Invoke(view, null));
            if (result.Y < 0 || result.Y >= TotalProps)
            {
                return INVALID_POINT;
            }
            
            return result;
        }
        
        /// <summary>
        /// Returns the view's entry at the given offset, cast to GridItem.
        /// </summary>
        public GridItem GetItem(int y)
        {
            if (GET_GridFromOff == null)
            {
                GET_GridFromOff   = view.GetType().GetMethod("GetGridEntryFromOffset",   BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, ONE_INT, (ParameterModifier[]) null);
            }
            return (GridItem) GET_GridFromOff.Invoke(view, new object [] { y });
        }
        
        /// <summary>
        /// Decides whether a click on the view landed on the text of a label. The hit must be in
        /// column 1 and more than 4 pixels left of LabelWidth.
        /// </summary>
        private void viewClick(object s, MouseEventArgs e)
        {
            GridItem item1 = SelectedGridItem;

            if(item1 == null)
            {
                return;
            }

            Point position = FindPosition(e.X, e.Y);

            if(position.X != 1
                || e.X >= LabelWidth -4)
            {
                return;
            }

            // Adds 16 for each ancestor of the selected item, including the root. For an item with
            // two ancestors, depth is 32, so clicks at x below 32 are ignored.
            int depth = 0;
            GridItem item = item1;
            while ((item = item.Parent) != null)
            {
                depth += 16;
            }

            if(e.X >= depth)
            {
                OnLabelClick(e);
            }
        }

        /// <summary>
        /// viewClick has already checked that a grid item is selected, so SelectedGridItem is not
        /// null-checked here.
        /// </summary>
        protected virtual void OnLabelClick(MouseEventArgs e)
        {
            if(e.Button == MouseButtons.Middle)
            {
                // InvokeUtils.Invoke raises Navigate with this grid as sender and the mouse
                // arguments.
                InvokeUtils.Invoke(Events, EVT_NAVIGATE, this, e);
            }
            else if(xonclick && e.Button == MouseButtons.Left)
            {
                GridItem item = SelectedGridItem;
                
                if(item.Expandable)
                {
                    item.Expanded = !item.Expanded;
                }
            }
        }
        
        /// <summary>
        /// Click handler on the edit box, forwarding to the overridable OnEditorClick.
        /// </summary>
        private void editorClick(object s, EventArgs e)
        {
            OnEditorClick(e);
        }

        protected virtual void OnEditorClick(EventArgs e)
        {
            GridItem item = SelectedGridItem;
            
            // A click that selected text is taken as text editing, and no drop-down is opened.
            if(item == null || edit.SelectionLength != 0)
            {
                return;
            }

            object             val      = item.Value;
            PropertyDescriptor prop     = item.PropertyDescriptor;
            // The converter comes from the value's runtime type, or from the property type when
            // the value is null. If both are null, no converter is checked and the drop-down is
            // requested anyway.
            if(val != null || prop != null)
            {
                TypeConverter  tconv    = val != null? 
                                          TypeDescriptor.GetConverter(val)        : 
                                          TypeDescriptor.GetConverter(prop.PropertyType);
                                                            
                // Only properties whose standard values are supported and exclusive open the list.
                // A free-text property, such as one with non-exclusive suggestions, is left alone.
                if(tconv != null && (! tconv.GetStandardValuesSupported() || ! tconv.GetStandardValuesExclusive()))
                {
                    return;
                }
            }

            // WM_KEYDOWN with VK_F4 opens the drop-down list
            WinApi.PostMessage(edit, 0x0100, new IntPtr(0x73), IntPtr.Zero);
        }

        /// <summary>
        /// Property tab that sends every listing request to the owning grid's GetProperties.
        /// </summary>
        public class Tab : PropertyTab 
        {
            protected PropGrid grid;

            public Tab(PropGrid grid) 
            {
                this.grid = grid;
            }

            public override PropertyDescriptorCollection GetProperties(object component, Attribute[] attributes)
            {
                // Passes a null context, so GetProperties takes the component's own converter.
                return GetProperties(null, component, attributes);
            }

            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attributes) 
            {
                return grid.GetProperties(context, component, attributes);
            }

            public override string TabName 
            {
                get 
                {
                    return "Properties";
                }
            }

            public override Bitmap Bitmap 
            {
                get 
                {
                    return FireImgs.State;
                }
            }
        }
    }
}
