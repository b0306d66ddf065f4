/*
 * Implements the nested rows of a property grid control and a few supporting types. `Row` is a
 * tree node whose state lives in a bitmask `flags` indexed by mask: expanded, read-only,
 * expandable, enumerable, exclusive, dirty, and a "rows not yet created" bit. Its child rows are
 * built lazily on first access. `Reflected` binds a row to an object value. It uses a
 * `TypeConverter` to get the value's text, standard values and sub-properties, and turns each
 * `PropertyDescriptor` into a child `Reflected` row. `SetValue` is the central path: it writes
 * through the descriptor, rehooks change events, recomputes flags and then notifies the parent,
 * siblings and grid. `TabSpec` parses and prints colon-separated column specs, and the enums carry
 * grid behaviour options and internal message codes.
 */
#region ι Using ✭ //////////////////////////////////////////////////////////////////////////////
using System;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Threading;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Collections.Generic;
using Microsoft.Win32;
using static Solvario.Throw;
using static System.Threading.Timeout;
#endregion

namespace Solvario {

  public partial class Grid :  System.Windows.Forms.Control,  ILangAware, IServiceProvider,  IWindowsFormsEditorService {

    #region ι Row ✭ ///////////////////////////////////////////////////////////////////////////
    public partial class Row : ListCore<Row>, IEnumerable<Row> {

      #region ι Common ✭ ////////////////////////////////////////////////////////////////////

      #region ι Common overrides ꜛ //////////////////////////////////////////////////////////

      #region ι .fn Expand/SetReadOnlye

      /// <summary>
      /// Setting the expanded bit notifies the grid before children are touched. When the row is
      /// expanded and its children already exist, every child is collapsed, so a newly opened row
      /// shows only one level. Children are not created here just to collapse them.
      /// </summary>
      protected virtual void Expand(bool expand) {
        if(Expanded == expand) return;
        flags[32] = expand;
        if(grid != null) grid.OnItemExpand(this);
        if(!expand || !ItemsCreated) return;
        foreach(Row row in this)
          row.Expanded = false;
     }

      /// <summary>
      /// Stores the read-only bit and repaints only this row; no children are affected.
      /// </summary>
      protected virtual void SetReadOnly(bool value) {
        flags[8] = value;
        RefreshGridRow();
      }
      #endregion

      #endregion

      #region ι Utilities ꜛ /////////////////////////////////////////////////////////////////

      #region ι .fn RefreshGridRow/Rows/ParentRow

      /// <summary>
      /// Posted asynchronously through the grid's message queue rather than repainting at once;
      /// rows without a grid are ignored.
      /// </summary>
      protected void RefreshGridRows() {
        if (grid != null) grid.AsyncMessage(MSG.RefreshRows);
      }

      protected void RefreshGridRow() {
        if(grid != null) grid.RefreshRow(this);
      }

      protected void RefreshGridRow(Row row) {
        if(grid != null) grid.RefreshRow(row);
      }

      /// <summary>
      /// Repaints the parent row through the grid; a no-op while the row is not attached to a grid.
      /// </summary>
      protected void RefreshParentRow() {
        if(grid != null) grid.RefreshRow(parent);
      }
      
      #endregion

      #region ι .fn NotifyValueChange

      /// <summary>
      /// Forwards value changes to the grid so it can raise its own change handling; detached rows
      /// stay silent.
      /// </summary>
      protected void NotifyValueChange() {
        if (grid != null) grid.OnValueChange(this);
      }

      protected void NotifyValueChange(Row row) {
        if (grid != null) grid.OnValueChange(row);
      }

      #endregion

      #endregion

      #region ι Grid ꜛ /////////////////////////////////////////////////////////////////////////
      [Browsable(false)]
      public    Grid  Grid { get { return grid; } }
      #endregion

      #region ι Parent/Level ꜛ /////////////////////////////////////////////////////////////////
      /// <summary>
      /// Depth in the tree: -1 when detached, otherwise one more than the parent's level, set in
      /// SetParent.
      /// </summary>
      [Browsable(false)]
      public int   Level { 
        get { return level; }
      }

      [Browsable(false)]
      public Row Parent {
        get { return parent; }
        // Only an actual change of reference reaches SetParent, so reassigning the same parent
        // causes no refresh.
        set {
          if(!ReferenceEquals(parent,value))
            SetParent(value);
        }
      } 

      #region ι .fn SetParent/ClearParentOf
      /// <summary>
      /// Attaching takes the level and grid from the new parent and then asks for a row refresh;
      /// detaching refreshes first, while the grid is still known, and only then drops it. The old
      /// parent has ItemsCreated reset so its child list is rebuilt lazily on the next access
      /// instead of keeping this row.
      /// </summary>
      protected virtual void SetParent(Row parent) {
        var oldParent = this.parent;
        if(ReferenceEquals(oldParent, parent)) return;
        this.parent = parent; 
        if(oldParent != null) oldParent.ItemsCreated = false;
        if(parent == null) {
          level = -1;
          RefreshGridRows();
          grid = null;
        }
        else {
          level = parent.Level+1;
          grid = parent.grid;
          RefreshGridRows();
        }
      }

      /// <summary>
      /// Used while a parent discards its children: it sets the fields directly instead of going
      /// through SetParent, so no grid refresh or ItemsCreated reset is triggered per child. It
      /// throws when the row belongs to another parent.
      /// </summary>
      protected void ClearParentOf(Row row) {
        if(!ReferenceEquals(row.parent,this)) 
          Throw.InvOp("Row not ours");
        row.parent = null;
        row.level = -1;
        row.Detach();
      }
      /// <summary>
      /// Recurses only when children exist, because enumerating would otherwise force EnsureRows to
      /// build rows just to detach them.
      /// </summary>
      internal protected virtual void Detach() {
        if(grid == null) return;
        grid = null;
        if(ItemsCreated)
          foreach(var row in this)
            row.Detach();
      }
      #endregion

      #endregion

      #region ι Expand & Exclusive & enumerable ꜛ ////////////////////////////////////////////

      [Browsable(false)]
      public bool  Expandable { 
        get { return flags[16]; } 
      }

      [Browsable(false)]
      public    bool  Exclusive { get { return flags[128]; }}
      protected void  SetExpandable(bool value) { flags[16] = value; }
      protected void  SetEnumerable(bool value) { flags[64] = value; }
      protected void  SetExclusive (bool value) { flags[128] = value;}
      #endregion

      #region ι ItemsCreated/Descriptor/Text ꜛ //////////////////////////////////////////////////

      #region ι Items ∇

      /// <summary>
      /// True when flag bit 1 is clear; that bit means "children not yet built". Setting true
      /// builds the rows first and then toggles the bit. Setting false only toggles the bit, so the
      /// rows are rebuilt on the next access.
      /// </summary>
      [Browsable(false)]
      public bool ItemsCreated { 
        get { return !flags[1]; }
        set { 
          if(value == ItemsCreated) return;
          if(!ItemsCreated) CreateRows();
          flags ^= 1u; 
          RefreshGridRows();
        }
      }
      /// <summary>
      /// Both accessors build the rows first, so the count always reflects created children.
      /// </summary>
      public virtual int Count {
        get { EnsureRows(); return size; }
        set { EnsureRows(); base.CountCore = value; }
      }
      /// <summary>
      /// Lazy creation point used by Count, the enumerator and the indexer; after CreateRows the
      /// bit is cleared so later calls return immediately.
      /// </summary>
      protected void EnsureRows() { 
        if(!flags[1]) return;
        CreateRows();
        flags[1] = false;
      }

      public IEnumerator<Row> GetEnumerator() { 
        EnsureRows(); 
        return base.GetEnumeratorCore(); 
      }
      IEnumerator IEnumerable.GetEnumerator() { 
        return GetEnumerator(); 
      }
      public Row this[int idx] { 
        get { 
          EnsureRows(); 
          return base.GetCore(idx);
        } 
      }
      #endregion

      #region ι Enumerate();
      [Browsable(false)]
      public bool  Enumerable { 
        get { return flags[64]; } 
      }

      public virtual string[] Enumerate() { 
        return TYPE.EmptyStringArray; 
      }

      /// <summary>
      /// Cycles through the standard values, wrapping at both ends. With [A,B,C] and current text
      /// B, up gives A and down gives C; from A, up wraps to C; from C, down wraps to A. If the
      /// current text is not in the list, nothing changes.
      /// </summary>
      public virtual void NextValue(bool up) {
        if(!Enumerable) return;
        var val = Text; 
        var arr = Enumerate();
        for(int i = 0; i < arr.Length; i++) 
          if(arr[i].Equals(val)) {
            Text = arr[up  
              ? i == 0            ? arr.Length-1      : i-1
              : i == arr.Length-1 ? 0                 : i+1];
            return;
          }
      }
      #endregion

      #region ι Button
      // valueEdit has a button unless handled otherwise
      public  virtual bool DefaultAction(MouseButtons button, int clicks) {
        // Only the left button counts, and only for an even click count such as a double click; a
        // single click returns false and leaves default handling to the caller.
        if(button != System.Windows.Forms.MouseButtons.Left)      return false;
        if(ReadOnly || (clicks & 1) != 0)     return false;
        // A boolean value is flipped and written back, while an enumerable value advances to the
        // next standard value.
        var val = Value as bool?;
        if(val != null) {
          SetValue(!val, true);
          return true; 
        }
        if(Enumerable) {
          NextValue(false);
          return true;
        } 
        return false;
      }

      public virtual string Description {
        get { return null; }
        set {}
      }

      public virtual UITypeEditor Editor {
        get { return null; }
        set {}
      }
      /// <summary>
      /// Decides the button drawn next to the value: none for read-only rows; the editor's style
      /// when it has one; a drop-down for enumerable rows; otherwise none.
      /// </summary>
      public UITypeEditorEditStyle Button { 
        get { 
          if(ReadOnly) return UITypeEditorEditStyle.None;
          var edit = Editor;
          if(edit != null) {
            var ret = edit.GetEditStyle();
            if(ret != UITypeEditorEditStyle.None)
              return ret;             
          }
          if(Enumerable) return UITypeEditorEditStyle.DropDown;
          return UITypeEditorEditStyle.None;
        }
      }
      #endregion

      #region ι Dirty 
      /// <summary>
      /// Set for the whole duration of SetValue and checked by SetValue and RefreshValue, so a
      /// change that echoes back through events or sibling refreshes does not re-enter the same
      /// row.
      /// </summary>
      protected bool Dirty { 
        get { return flags[2];  }
        set { flags[2] = value; }
      }
      protected bool IsDirty(Row row) { return row.Dirty; }
      #endregion      
   
      #region ι FindOrCreateEmpty
      /// <summary>
      /// Created on first use and attached to this row, so it takes this row's level and grid
      /// through SetParent.
      /// </summary>
      protected internal Row EmptyRow {
        get {
          if(_emptyRow == null) {
            _emptyRow = CreateEmpty();
            _emptyRow.Parent = this;
          }
          return _emptyRow;
        }
      }

      protected virtual Row CreateEmpty() {
        return new Row(grid) { Empty = true };
      }
      #endregion
          
      #region ι Colors
      /// <summary>
      /// Repaints only on an actual change, so assigning the same color costs nothing.
      /// </summary>
      public Color ForeColor { 
        get { return _foreColor; }
        set { 
          if(_foreColor == value) return;
          _foreColor = value;
          RefreshGridRow();
        }
      }
      public Color BackColor { 
        get { return _backColor; }
        set { 
          if(_backColor == value) return;
          _backColor = value;
          RefreshGridRow();
        }
      }
      #endregion
      #endregion

      #region ι TRACING ꜛ /////////////////////////////////////////////
      /// <summary>
      /// The Conditional attribute removes every call site from builds without DEBUG; the body only
      /// reads the grid.
      /// </summary>
      [System.Diagnostics.Conditional("DEBUG")]
      internal void dbg(string fmt, params object [] arg) {
        var grid = this.grid;
      }
      [System.Diagnostics.Conditional("DEBUG")]
      internal void dbg(string msg) {
        var grid = this.grid;
      }
      #endregion

    }
    #endregion

    #region ι TabSpec ✭ ///////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Column width spec with fields min, fix, rc and full, written as "min:fix:rc:full".
    /// </summary>
    public struct           TabSpec {
      public int            min;
      public int            fix;
      public float          rc;
      public float          full;
      /// <summary>
      /// A single number makes min and fix equal and the float parts zero, so ToString prints just
      /// that number.
      /// </summary>
      public TabSpec(int fix) { this.fix = min = fix; full = rc = 0; }
      public TabSpec(int min, int fix, float rc, float full) {
        this.min = min; this.fix = fix; this.rc = rc; this.full = full;
      }
      /// <summary>
      /// Prints the shortest form that loses no data: four fields if full is set, three if rc is
      /// set, two if fix differs from min, otherwise one. For example min 10, fix 20, rc 0, full 0
      /// gives "10:20".
      /// </summary>
      public override string ToString() {
        return string.Format(Lang.Info, full != 0 
                                      ? "{0}:{1}:{2}:{3}" : rc != 0  
                                      ? "{0}:{1}:{2}"     : fix != min
                                      ? "{0}:{1}"         : "{0}" , min, fix, rc,full);
      }
      /// <summary>
      /// Inverse of ToString. Missing or empty fields take defaults: fix falls back to min, and rc
      /// and full to zero. For example "10::0.5" gives min 10, fix 10, rc 0.5, full 0. A
      /// non-numeric first field makes int.Parse throw.
      /// </summary>
      public TabSpec(string spec) {
        var a = spec.Split(':');
        min   = int.Parse(a[0]);
        fix   = a.Length > 1 && a[1].Length > 0 ? int.Parse(a[1])   : min;
        rc    = a.Length > 2 && a[2].Length > 0 ? Lang.pfloat(a[2]) : 0;
        full  = a.Length > 3 && a[3].Length > 0 ? Lang.pfloat(a[3]) : 0;
      }
    }
    #endregion

    #region ι Reflected ✭ //////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Row bound to an object value. The value's converter supplies text, standard values and
    /// sub-properties, and each sub-property becomes a child Reflected row that writes back into
    /// this row's value. It also serves as the ITypeDescriptorContext passed to its own converter
    /// and editor calls.
    /// </summary>
    public class Reflected : Row, 
                             ITypeDescriptorContext, 
                             IServiceProvider 
    {               

      #region ι Core ꜛ /////////////////////////////////////////////////////////////////////////
      protected PropertyDescriptor       descriptor;  // For reflected props 
      protected TypeConverter            converter;   // My converter
      /// <summary>
      /// Property descriptors of the current value, one per child row in the same order; CreateRows
      /// diffs against this list.
      /// </summary>
      protected IList                    props;       // My subrows
      protected UITypeEditor             editor;      // Editor for     
      /// <summary>
      /// Either a list of sibling property names to re-read after this value changes, or one of the
      /// GridAttribute AllNew or Repaint arrays, which are recognised by reference.
      /// </summary>
      protected string[]                 refresh;     // Refresh stuff
      #endregion

      #region ι setup ꜛ /////////////////////////////////////////////////////////////////////////
      public Reflected(object value, Grid grid) {
        this.grid = grid;
        initValue(value);
      }
      public Reflected(object value, Grid grid, PropertyDescriptor desc) {
        this.grid = grid; descriptor = desc;
        initValue(value);
      }
      /// <summary>
      /// Assigning Parent first gives the row its grid and level before the value is set, so
      /// SetValue can notify the grid.
      /// </summary>
      public Reflected(object value, Row parent) {
        Parent = parent;
        initValue(value);
      }
      public Reflected(object value, Row parent, PropertyDescriptor desc) {
        Parent = parent; descriptor = desc;
        initValue(value);
      }
      /// <summary>
      /// A null value is first replaced by a marker so that SetValue's equality check does not see
      /// null equal to null and skip the initial setup of flags, converter and hooks.
      /// </summary>
      void initValue(object it) {
        if(it == null) this.value = DefaultAttribute.None;
        SetValue(it, false);
      }
      #endregion

      #region ι .pi Descriptor/Converter ✭ //
      public    PropertyDescriptor  Descriptor { 
        get { return descriptor; } 
      }
      public    TypeConverter       Converter { 
        get { return converter; }
      }

      /// <summary>
      /// A row without a descriptor has nothing to write into, so it is marked read-only. A
      /// converter type listed in ConverterOverrides is replaced by its mapped type. That type
      /// receives the value's runtime type if it has a constructor matching TYPE.TypeArg, otherwise
      /// it is built without arguments.
      /// </summary>
      protected virtual void CreateConverter() {
        if(descriptor != null) 
          converter = descriptor.Converter;
        else {
          converter = TypeDescriptor.GetConverter(value);
          flags[8] = true; // readonly
        }
        Type type;
        if(ConverterOverrides.TryGetValue(converter.GetType(), out type)) {
          if(type.GetConstructor(TYPE.TypeArg) != null)
            converter = (TypeConverter) TypeDescriptor.CreateInstance(null, type, TYPE.TypeArg, new object[]{value.GetType()});
          else converter = (TypeConverter) TypeDescriptor.CreateInstance(null, type, null, null);
        }
      }
      #endregion

      #region ι Editor ⇣  ✭ 
      /// <summary>
      /// Resolved lazily from the descriptor and cached; a null result is looked up again on the
      /// next access. [Flags] enums without an editor get a FlagsEditor, and editor types listed in
      /// EditorOverrides are swapped for the mapped instance.
      /// </summary>
      public override UITypeEditor Editor {
        get { 
          if(editor == null && descriptor != null) {
            editor = (UITypeEditor)descriptor.GetEditor(typeof(UITypeEditor));
            if(editor == null && descriptor.PropertyType.IsEnum
                              && descriptor.PropertyType.IsDefined(typeof(FlagsAttribute), false))
              editor = new FlagsEditor();

            UITypeEditor ed;
            if(editor != null && EditorOverrides.TryGetValue(editor.GetType(), out ed))
              editor = ed;
          }
          return editor;
        }
        set {
          editor = value;
        }
      }
      #endregion

      #region ι Description ⇣  ✭ 
      /// <summary>
      /// Falls back to the DescriptionAttribute of the property's type when the property itself has
      /// no description.
      /// </summary>
      public override string Description {
        get { 
          string  desc = null;
          if(descriptor != null) {
            desc = descriptor.Description; 
            if(desc.IsEmptyOrNull()) {
              DescriptionAttribute attr = TYPE.GetAttribute<DescriptionAttribute>(descriptor.PropertyType);
              if(attr != null)
                desc = attr.Description; 
            }
          }
          return desc;
        }
        set {}
      }
      #endregion
      #endregion

      #region ι Value & Text ꜛ ///////////////////////////////////////////////////////////////
      /// <summary>
      /// Re-reads the value from the parent's object. The root, which has nothing to read from, and
      /// a row in the middle of its own SetValue are skipped. When the value is unchanged SetValue
      /// returns false, but the row is still repainted because its cached text was cleared.
      /// </summary>
      public override void RefreshValue() {
        if(parent == null || descriptor == null || Dirty) return;
        text = null;
        if(!SetValue(descriptor.GetValue(parent.Value), false))
          RefreshGridRow();
      }

      /// <summary>
      /// Descriptors that handle text themselves take the string directly. The value is then
      /// re-read, and every ancestor's cached text and label are cleared and repainted, since their
      /// display may be built from this value. Other rows convert the string with the current
      /// culture and write it through SetValue.
      /// </summary>
      protected override void SetText(string value) {
        var pdc = descriptor as IDescriptor ?? Value as IDescriptor;
        if(pdc == null || !pdc.SupportsTextValue) {
          SetValue(converter.ConvertFrom(this, System.Globalization.CultureInfo.CurrentCulture, value), true);
          return;
        }
        if(pdc.IsReadOnly) return;
        pdc.TextValue = value;
        SetValue(descriptor.GetValue(parent.Value), false);
        for(var o = parent; o != null; o = o.Parent) { 
          o.Text  = null;
          o.Label = null;
          RefreshGridRow(o);
        }
        NotifyValueChange(this);
      }
      #endregion

      #region ι .fn ToString/hook ::ObjectEvents/unhook 

      /// <summary>
      /// Gives "#index/name" for property rows and "Root" for the descriptor-less top row.
      /// </summary>
      public override string ToString() {
        return descriptor != null ? STR.Invariant("#{0}/{1}",index, descriptor.Name) : "Root";
      }
      /// <summary>
      /// Subscribes to property and list change events of the value, including the list behind an
      /// IListSource that reports a list collection; Unhook must mirror this exactly so that
      /// handlers are removed from the same objects.
      /// </summary>
      protected virtual void Hook(object value) {
        if(value is INotifyPropertyChanged)
           ((INotifyPropertyChanged)value).PropertyChanged += OnPropertyChanged;
        IBindingList list = value as IBindingList;
        if(list == null) {
          var src = value as IListSource;
          if(src != null && src.ContainsListCollection)
             list = src.GetList() as IBindingList;
        }
        if(list != null)
          list.ListChanged += OnListChanged;
      } 
      protected virtual void Unhook(object value) { 
        if(value is INotifyPropertyChanged)
           ((INotifyPropertyChanged)value).PropertyChanged -= OnPropertyChanged;
        IBindingList list = value as IBindingList;
        if(list == null) {
          var src = value as IListSource;
          if(src != null && src.ContainsListCollection)
             list = src.GetList() as IBindingList;
        }
        if(list != null)
          list.ListChanged -= OnListChanged;
      }

      /// <summary>
      /// Unhooks the value so its events no longer reach a row that has left the grid; children are
      /// detached first, and only when they exist.
      /// </summary>
      internal protected override void Detach() {
        if(grid == null) return; 
        if(ItemsCreated) foreach(var row in this)
          row.Detach();
        Unhook(value);
        grid = null;
      }
      #endregion

      #region ι .ev OnPropertyChanged/OnListChanged ꜛ ////////////////////////////////////////////////////
      /// <summary>
      /// An empty property name means "everything changed" and rebuilds the child list; a named
      /// change re-reads only the child with that descriptor name.
      /// </summary>
      protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
        text = null;
        if(e.PropertyName.IsEmptyOrNull()) RefreshRows();
        else if(ItemsCreated) 
          foreach(var row in this) {
            var item = row as Reflected;
            if(item != null && item.descriptor != null && item.descriptor.Name == e.PropertyName)
              item.RefreshValue();
          }
        RefreshGridRow();
      }

      /// <summary>
      /// Returns false and does nothing when the value is equal or the row is already inside
      /// SetValue. The expanded state is captured in "was" so it can survive the flag reset below
      /// and be compared at the end to detect an expand change.
      /// </summary>
      protected override bool SetValue(object value, bool write) {
        if(Dirty || Equals(this.value, value)) return false;
        Dirty = true; bool was = Expanded;
        try {
          if(write) {
            if(ReadOnly) return false;
            var owner = parent.Value;

            // A read-only property cannot be set in place, so the parent object is rebuilt through
            // its converter's CreateInstance. Every sibling's current value is collected by name,
            // this row's name maps to the new value, and the result is assigned to the parent,
            // which repeats the process one level up if needed.
            if(descriptor.IsReadOnly) {
              var pref = (Reflected)parent;
              var col = new Dictionary<string,object>();
              foreach(Row row in parent) {
                var refl = row as Reflected;
                if(refl != null && refl.descriptor != null)
                  col[refl.descriptor.Name] = refl == this ? value : refl.descriptor.GetValue(owner);
              }
              pref.Value = pref.converter.CreateInstance(col);
            } else {
              descriptor.SetValue(owner, value);
            }
            // The value is read back through the descriptor instead of using the one passed in,
            // and each ancestor's text and label are invalidated.
            value = descriptor.GetValue(owner);
            for(var li = parent; li != null; li = li.Parent) { 
              li.Text  = null;
              li.Label = null;
              RefreshGridRow(li);
            }
            NotifyValueChange(this);
          }

          Unhook(this.value);
          Hook(this.value = value);
          text = null;
          // Mask 121 covers bits 64, 32, 16, 8 and 1, so enumerable, expanded, expandable and
          // read-only are cleared for recomputation below. It also clears the "rows not created"
          // bit, which together with the emptied array leaves the row with no children.
          flags[121] = false; // [Defs] --RC Exclusive & Enumerable --Editor this[]
          if(size > 0) {
            for(int i = 0; i < size; i++) 
              ClearParentOf(items[i]);
            Array.Clear(items, 0,size);
            size = 0;
          }
          props = null;
          // The converter is created once and kept for later values of this row.
          if(converter == null) CreateConverter();
          if(!ReadOnly) {
            var pdc = descriptor as IDescriptor ?? value as IDescriptor;
            // With a text-aware descriptor only its IsReadOnly counts; otherwise the row is
            // read-only if the property is read-only or strings cannot be converted. It stays
            // editable when a writable Reflected parent can rebuild itself through CreateInstance.
            if(pdc != null && pdc.SupportsTextValue 
               ? pdc.IsReadOnly 
               : descriptor.IsReadOnly || !converter.CanConvertFrom(this, typeof(string))) {
              var par = parent as Reflected;
              if(par == null || par.ReadOnly || !par.converter.GetCreateInstanceSupported(this))
                flags[8] = true; // readonly
            }
          }

          if( !ReadOnly 
           && converter.GetStandardValuesSupported(this)) {
            flags[64] = true;
            if(converter.GetStandardValuesExclusive(this))
              flags[128] = true;
          }
          if(value != null) {
            if(converter.GetPropertiesSupported(this)) props = converter.GetProperties(this, value);
            if(props == null)        props = FireList<PropertyDescriptor>.Empty;
            // Mask 17 marks the row expandable and its rows as not yet created, so children are
            // built lazily; a row that was expanded stays expanded.
            if(props.Count > 0) { 
              flags[17] = true;  // Create & RC Expandable
              if(was) flags[32] = true; // Stay expanded
            }
          }

          if(parent != null) {
            parent.Label = null;
            parent.Text  = null;
            RefreshParentRow();
            // AllNew rebuilds the parent's rows and then also re-reads every sibling as Repaint
            // does. A name list re-reads only the siblings with those names. The row itself and
            // dirty rows are skipped so nothing re-enters a SetValue in progress.
            var mode = refresh;
            if(ReferenceEquals(mode, GridAttribute.AllNew)) { 
              ((Reflected)parent).RefreshRows(); 
              mode = GridAttribute.Repaint;
            }
            if(mode != null && parent.ItemsCreated) {
              if(ReferenceEquals(mode, GridAttribute.Repaint)) {
                for(int i=0; i<parent.Count; i++) {
                  var row = parent[i];
                  if(row == null || ReferenceEquals(row, this) || IsDirty(row)) continue;
                  row.RefreshValue();
                }
              } 
              else {
                foreach(var prop in refresh) {
                  if(prop == null || prop.Length == 0) continue;
                  for(int i=0; i<parent.Count; i++) {
                    var row = parent[i] as Reflected;
                    if(row == null || ReferenceEquals(row, this) || row.Dirty) continue;
                    if(row.descriptor.Name == prop) 
                      row.RefreshValue();
                  }
                }
              }
            }
          }
        } finally {
          Dirty = false;
        }
        // The grid is told after Dirty is cleared. An expanded row repaints all rows because its
        // children changed, and OnItemExpand fires only when the expanded state differs from the
        // one captured at the start.
        if(grid != null) {
          if(!Expanded) RefreshGridRow();  
          else          RefreshGridRows();
          bool exp = was != Expanded;
          grid.OnValueChange(this);
          if(exp) grid.OnItemExpand(this);
        }
        return true;
      }

      protected virtual void OnListChanged(object sender, ListChangedEventArgs e) {
        // Relies on ListChangedType ordering: values above ItemChanged are the PropertyDescriptor
        // added, deleted and changed events, which do not change the items and are ignored.
        if(e.ListChangedType > ListChangedType.ItemChanged) return;
        text = null;
        if(e.ListChangedType == ListChangedType.ItemMoved) {
          for(int i = 0; i < size; i++) 
            ClearParentOf(items[i]);
          Array.Clear(items, 0, size);
          size = 0;
        }
        bool fullRefresh = false;
        if(e.ListChangedType == ListChangedType.ItemChanged 
        && ItemsCreated && props != null && sender is IList) {
          var list = (IList)sender;
          // Maps the list index to a child row on the basis that the list's items are the last
          // list.Count properties. With 7 properties, 5 list items and NewIndex 2, the index is 4.
          // Any other case, or an index out of range, falls back to a full refresh.
          var idx  = e.NewIndex + props.Count - list.Count;
          if(idx >= 0 && idx < items.Length)
             items[idx].RefreshValue(); 
          else fullRefresh = true;
        } else fullRefresh = true;
        if(fullRefresh) RefreshRows();
        else 
          foreach(var row in this) row.RefreshText();
        RefreshGridRow();
      }
      #endregion

      #region ι Rows & creation ✭
      /// <summary>
      /// Only recomputes the property list and marks the rows for lazy recreation; CreateRows later
      /// keeps the rows that still match. With no properties the row stops being expandable,
      /// collapses and drops its children at once.
      /// </summary>
      public override void RefreshRows() {
        props = value != null && converter.GetPropertiesSupported(this) 
              ? converter.GetProperties(this, value) : null;
        if(props == null) props = FireList<PropertyDescriptor>.Empty;
        if(props.Count == 0) {
          flags[17] = false; // Expandable
          if(Expanded) Expand(false);
          if(size == 0) return;
          for(int i = 0; i < size; i++) 
            ClearParentOf(items[i]);
          Array.Clear(items, 0, size);
          size = 0;
          RefreshGridRows();
          return;
        }
        flags[17] = true; // Expandable
        RefreshGridRows();
      }

      /// <summary>
      /// Keeps matching rows at both ends and rebuilds only the middle. For example, with 5 rows
      /// and 6 properties where the first 2 and last 2 match, c is 2 and r ends at 2 after the
      /// decrement. Row 2 is detached, rows 3–4 move to slots 4–5, and new rows fill slots 2–3.
      /// </summary>
      protected override void CreateRows() {
        int c = 0; // first difference index
        while(c < size 
           && c < props.Count 
           && ((Reflected)items[c]).descriptor.Equals(props[c])
           && Equals(((Reflected)items[c]).value, ((PropertyDescriptor)props[c]).GetValue(value))) {
          items[c].RefreshRows(); 
          items[c++].RefreshText();
        }
        if(c == size && c == props.Count) return;
 
        int r = 1; // last different row index from end
        // The bounds r <= size - c and r <= props.Count - c keep the suffix from overlapping the
        // prefix already matched.
        while(r <= size - c 
           && r <= props.Count - c 
           && ((Reflected)items[size-r]).descriptor.Equals(props[props.Count-r])
           && Equals(((Reflected)items[size-r]).value, ((PropertyDescriptor)props[props.Count-r]).GetValue(value))) {
          items[size-r].RefreshRows(); 
          items[size-r++].RefreshText();
        }
        r--;

        for(int i=c; i < size - r; i++) 
          ClearParentOf(items[i]);

        EnsureCapacityCore(props.Count);
        Array.Copy(items,size-r,items,props.Count-r,r);
        if(size > props.Count) Array.Clear(items,props.Count,size - props.Count);
        size = props.Count;

        var vt = Value.GetType();
        for(int i = c; i < size - r; i++) 
          items[i] = CreateRow((PropertyDescriptor) props[i], vt );
      }

      /// <summary>
      /// A getter that throws gives a row whose value is the exception message, so one failing
      /// property does not stop the rest. A GridAttributeOverrides entry for the value type and
      /// property name takes precedence over a GridAttribute on the descriptor.
      /// </summary>
      protected virtual Reflected CreateRow(PropertyDescriptor desc, Type valueType) {
        object value = null;
        try            { value = desc.GetValue(this.value); }
        catch(Exception e) { value = e.Message; }
        var row = new Reflected(value, this, desc);                             
        GridAttribute attr;
        if(!GridAttributeOverrides.TryGet(valueType, desc.Name, out attr))
          attr = (GridAttribute) desc.Attributes[typeof(GridAttribute)];
        if(attr != null) {
          row.OddEven   = attr.Odd;
          row.Extra     = attr.Ex;
          row.AsLabel   = attr.AsLabel;
          row.LabelOnly = attr.LabelOnly;
          row.ValueOnly = attr.ValueOnly;
          row.Empty     = attr.Empty;
          row.Header    = attr.Header;
          row.Advanced  = attr.Advanced;
          row.BasicOnly = attr.BasicOnly;
          row.refresh   = attr.RefreshArray;
        } 
        // RefreshProperties.All and Repaint are used only when no GridAttribute set a refresh
        // list; other settings leave it null, so no sibling is refreshed.
        if(row.refresh == null) {
          RefreshPropertiesAttribute rp = (RefreshPropertiesAttribute)desc.Attributes[typeof(RefreshPropertiesAttribute)];
          if(rp != null) switch(rp.RefreshProperties) {
            case RefreshProperties.All:       row.refresh = GridAttribute.AllNew;  break;
            case RefreshProperties.Repaint:   row.refresh = GridAttribute.Repaint; break;
          }
        }
        return row;
      }

      /// <summary>
      /// Before the rows are built the property count is returned, so callers see the real size
      /// without forcing creation. The setter ignores counts below the property count, so property
      /// rows are never truncated.
      /// </summary>
      public override int Count {
        // Return real number even before ItemsCreated
        get { return flags[1] ? props.Count : size; }
        set { 
          if(value < props.Count) return;
          base.Count = value;
        }
      }
      #endregion

      #region ι Binding overrides ꜛ
      protected override string GetLabel() {
        if(descriptor == null) 
          return TYPE.GetDisplayName(Value);
        else
          return descriptor.DisplayName;
      }
      /// <summary>
      /// A text-aware descriptor supplies the text itself; otherwise the converter formats the
      /// value, and the base text is used only when the converter cannot produce a string.
      /// </summary>
      protected override string GetText() {  
        // Check converter vs. custom text value editing 
        var pdc = descriptor as IDescriptor ?? Value as IDescriptor;
        bool pdcv = pdc != null && pdc.SupportsTextValue;
        if(pdcv) return pdc.TextValue;
        if(converter.CanConvertTo(this, typeof(string)))
          return converter.ConvertToString(this, Value);
        else 
          return base.GetText();
      }

      /// <summary>
      /// A read-only descriptor blocks clearing read-only, but setting it always goes through.
      /// </summary>
      protected override void SetReadOnly(bool value) {
        if(!value && descriptor != null && descriptor.IsReadOnly)
          return;
        base.SetReadOnly(value);
      }

      /// <summary>
      /// Standard values are turned into the same strings that GetText produces, so NextValue can
      /// find the current text in this array.
      /// </summary>
      public override string[] Enumerate() {
        var coll = converter.GetStandardValues(this);
        if(coll == null || coll.Count == 0) return TYPE.EmptyStringArray;
        else {
          string[] a = new string[coll.Count];
          for(int i = 0; i < a.Length; i++)
            a[i] = converter.ConvertToString(this,coll[i]);
          return a;
        }
      }
      #endregion

      #region ι ITypeDescriptorContext/IServiceProvider ꜛ
      /// <summary>
      /// Converters and editors see the parent's object as the instance, that is, the object that
      /// owns this property.
      /// </summary>
      object ITypeDescriptorContext.Instance { get { return parent != null ? parent.Value : null; }}
      PropertyDescriptor ITypeDescriptorContext.PropertyDescriptor { get { return descriptor; }}
      /// <summary>
      /// Services come from the grid, which implements IServiceProvider and
      /// IWindowsFormsEditorService; a detached row returns null.
      /// </summary>
      object IServiceProvider.GetService(Type serviceType) {
        IServiceProvider sp = grid;
        return sp == null ? null : sp.GetService(serviceType); 
      }
      IContainer ITypeDescriptorContext.Container { get { return null; }}
      void ITypeDescriptorContext.OnComponentChanged() { }
      /// <summary>
      /// Always allows the change.
      /// </summary>
      bool ITypeDescriptorContext.OnComponentChanging() { return true; }
      #endregion

      #region ι Misc ⇣ ✭

      #region ι IdleRow & Root
      /// <summary>
      /// Top-level row for the object given to the grid. It starts expanded when expandable,
      /// re-expands after each rebuild, and ignores collapse requests because Expand always passes
      /// true.
      /// </summary>
      public class Root : Reflected {
        public Root(object it, Grid grid) : base(it,grid) {
          flags[16384] = true;
          if(flags[16]) flags[32] = true; // Start with expanded roots
        }
        public override void RefreshRows() {
          base.RefreshRows();
          if(flags[16]) base.Expand(true);
        }

        protected override void Expand(bool expand) {
          base.Expand(true);
        }

        /// <summary>
        /// A plain CollectionConverter is replaced by FireListConverter.
        /// </summary>
        protected override void CreateConverter() {
          base.CreateConverter();
          if(converter != null && converter.GetType() == typeof(CollectionConverter))
            converter = new FireListConverter();
        }

        /// <summary>
        /// Besides the base lookup, the root falls back to a DescriptionAttribute on the runtime
        /// type of its own value, since it has no descriptor.
        /// </summary>
        public override string Description {
          get {
            var desc = base.Description;
            if(string.IsNullOrEmpty(desc))
              desc = value.GetType().GetCustomAttributes<DescriptionAttribute>()?.FirstOrDefault()?.Description;
            return desc;
          }
          set {}
        }
      }
      #endregion
      #endregion
    }
    #endregion
    #region ι --no-lang-xml --no-typographer

    #region ι AllFlags inheritance ꜛ ////////////////////////////////////////////////////
    [Flags]
    public enum BehaveInherit : uint {
      None         =    0, 
      ClickExpands =    1, 
      ClickDropDown =   2, 
      ClickPropagate =  4, 
      AutoComplete =    8,
      ComboBoxes =      16,
      LessEditors =     32,

      /// <summary>
      /// The six named options use bits 0 to 5 (sum 63), and Future covers all higher bits, so 63 +
      /// 4294967232 equals All.
      /// </summary>
      Future = 4294967232u, // UInt32.MaxValue << 6
      All    = 4294967295u, 
    }
    #endregion

    #region ι Private enumeration ⇣ ✭ //////////////////////////////////////////////////////
    /// <summary>
    /// Codes posted to the grid, for example RefreshRows through AsyncMessage from RefreshGridRows.
    /// </summary>
    public enum MSG { 
      AcceptEdit, 
      CancelEdit, 
      Popup,
      AcceptPopup,
      SelectNext,
      SelectPrev,
      SelectRight,
      SelectLeft,
      SelectRightOrNext,
      SelectLeftOrPrev,
      NextValue,
      PrevValue,
      ExpandCollapse,
      DefaultAction,
      RefreshRows,
      AcceptAndSelect
    }
    #endregion

    #region ι StyleExMode ⇣ ✭ //////////////////////////////////////////////////////
    [TypeConverter(typeof(FireEnum))]
    public enum StyleExMode : byte {
      [DisplayAttribute("Off", "Vypnut", "off")]
      Off = 0,
      [DisplayAttribute("Selected", "Vybrané", "sel")]
      Selected = 1,
      [DisplayAttribute("Expandable", "Rozbalitelné", "expandable")]
      Expandable = 2,
      [DisplayAttribute("Expanded", "Rozbalené", "expaned")]
      Expanded = 3,
      [DisplayAttribute("Expandable Only", "Pouze rozbalitelné", "expandable!")]
      ExpandableOnly = 4,
      [DisplayAttribute("Expanded Only", "Pouze rozbalené", "expanded!")]
      ExpandedOnly = 5,
    }
    #endregion
    #endregion
  }
}
