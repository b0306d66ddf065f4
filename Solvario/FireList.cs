using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Solvario {

  /// <summary>
  /// List on ListCore whose changes all pass through the virtual OnItem* methods, so that the nested
  /// Binding raises ListChanged and Hooking follows the items' own property changes.
  /// </summary>
  public class FireList<T>: ListCore<T>, IList<T>, IList, IFireList<T>, IFireList {

    public static readonly FireList<T> Empty = new FireList<T>();

    public FireList() {}

    public FireList(IEnumerable<T> src): base(src) {}

    public FireList(T[] src, int from, int count): base(src, from, count) {}

    /// <summary>
    /// Setting a smaller count removes the items past it from the end; a larger one adds new
    /// items.
    /// </summary>
    [XmlNo, Browsable(false)]
    public int Count {
      // Reads the size field directly; the setter walks it one item at a time, so every removal
      // and addition raises its own notification.
      get { return size; }
      set {
        while (size > value) RemoveAt(size - 1);
        while (size < value) AddNew();
      }
    }

    public virtual T AddNew() {
      T item = CreateNew();
      Add(item);
      return item;
    }

    /// <summary>
    /// Passing true lets a non-public parameterless constructor be used. A type with no
    /// parameterless constructor makes AddNew, and a larger Count, throw.
    /// </summary>
    protected virtual T CreateNew() { return (T)Activator.CreateInstance(typeof(T), true); }

    public T this[int index] {
      get { return GetCore(index); }
      set {
        // The outgoing item is read before it is overwritten so that OnItemReplaced receives it;
        // Hooking unhooks it there.
        T old = GetCore(index);
        SetCore(index, value);
        OnItemReplaced(value, index, old);
      }
    }

    public void Add(T item) {
      AddCore(item);
      // After AddCore the new item is the last one, at size - 1.
      OnItemInserted(item, size - 1);
    }

    public void AddRange(IEnumerable<T> src) {
      foreach (var item in src) Add(item);
    }

    public void Insert(int index, T item) {
      InsertCore(index, item);
      OnItemInserted(item, index);
    }

    public void RemoveRange(int index, int count) {
      // All arguments are checked before anything is removed, so a bad range removes nothing.
      // Comparing count with size - index avoids overflow in index + count. Removing repeatedly at
      // the same index works because later items shift down.
      if (index < 0 || count < 0 || count > size - index) throw new ArgumentOutOfRangeException("count");
      while (count-- > 0) RemoveAt(index);
    }

    public bool Remove(T item) {
      int index = IndexOfCore(item);
      if (index < 0) return false;
      RemoveAt(index);
      return true;
    }

    public void RemoveAt(int index) {
      T item = RemoveAndGetCore(index);
      OnItemRemoved(item, index);
    }

    public virtual void Clear() {
      // Clearing an empty list raises no reset.
      if (size == 0) return;
      // The snapshot is taken before ClearCore so that OnCleared still has the items; Hooking
      // unhooks them from it.
      T[] old = ToArrayCore();
      ClearCore();
      OnCleared(old);
    }

    public T Move(int from, int to) {
      T item = MoveCore(from, to);
      // A move onto the same position raises nothing. The handler takes the new index before the
      // old one.
      if (from != to) OnItemMoved(item, to, from);
      return item;
    }

    public void Sort(IComparer<T> cmp) {
      SortCore(cmp);
      // A sort reports one reset instead of a move per item.
      ResetBindings();
    }

    public void Sort() {
      SortCore();
      ResetBindings();
    }

    public bool Contains(T item) => ContainsCore(item);

    public int IndexOf(T item) => IndexOfCore(item);

    public T[] ToArray() => ToArrayCore();

    public void CopyTo(T[] array, int index) => CopyToCore(array, index);

    public void CopyTo(Array array, int index) => CopyToCore(array, index);

    public IEnumerator<T> GetEnumerator() => GetEnumeratorCore();

    /// <summary>
    /// Raises the reset notification; the base list has no listeners.
    /// </summary>
    public virtual void ResetBindings() {}

    /// <summary>
    /// The OnItemInserted, OnItemRemoved and OnItemReplaced layer is where Hooking attaches. The
    /// OnItemAdded, OnItemDeleted and OnItemChanged layer is where Binding notifies. Keeping them
    /// apart lets hooking finish before listeners hear of the change.
    /// </summary>
    protected virtual void OnItemInserted(T item, int index) { OnItemAdded(item, index); }

    protected virtual void OnItemRemoved(T item, int index) { OnItemDeleted(item, index); }

    protected virtual void OnItemReplaced(T item, int index, T old) { OnItemChanged(item, index, old); }

    protected virtual void OnCleared(T[] old) { ResetBindings(); }

    protected virtual void OnItemAdded(T item, int index) {}

    protected virtual void OnItemDeleted(T item, int index) {}

    protected virtual void OnItemChanged(T item, int index, T old) {}

    protected virtual void OnItemMoved(T item, int index, int from) {}

    bool ICollection<T>.IsReadOnly => false;
    IEnumerator IEnumerable.GetEnumerator() => GetEnumeratorCore();
    bool IList.IsReadOnly => false;
    bool IList.IsFixedSize => false;
    object ICollection.SyncRoot => this;
    bool ICollection.IsSynchronized => false;
    object IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
    /// <summary>
    /// Add always appends, so the new index is size - 1.
    /// </summary>
    int IList.Add(object value) { Add((T)value); return size - 1; }
    /// <summary>
    /// The cast is done only when IsGood accepts the value; otherwise the value counts as absent.
    /// </summary>
    bool IList.Contains(object value) => IsGood(value) && Contains((T)value);
    int IList.IndexOf(object value) => IsGood(value) ? IndexOf((T)value) : -1;
    void IList.Insert(int index, object value) => Insert(index, (T)value);
    void IList.Remove(object value) { if (IsGood(value)) Remove((T)value); }
    object IFireList.Move(int from, int to) => Move(from, to);
    /// <summary>
    /// A non-generic comparer is wrapped as IComparer&lt;T&gt;. A null comparer is passed on as
    /// null.
    /// </summary>
    void IFireList.Sort(IComparer cmp) { SortCore(0, size, cmp == null ? null : Comparer<T>.Create((a, b) => cmp.Compare(a, b))); ResetBindings(); }

    /// <summary>
    /// A data source: every change raises ListChanged, except while Update is set, which ends with
    /// one reset.
    /// </summary>
    public class Binding: FireList<T>, IBindingList, IMassUpdate {

      /// <summary>
      /// Handlers and the update flag are not serialized, so a deserialized list starts with no
      /// listeners and not updating.
      /// </summary>
      [NonSerialized] protected ListChangedEventHandler listHandler;

      [NonSerialized] bool updating;

      public event ListChangedEventHandler ListChanged { add { listHandler += value; } remove { listHandler -= value; } }

      [XmlNo, Browsable(false)]
      public bool Update { get { return updating; } set { SetUpdate(value); } }

      protected virtual void SetUpdate(bool value) { BasicSetUpdate(value); }

      protected void BasicSetUpdate(bool value) {
        // Setting the same value again does nothing, so only a true-to-false change raises the
        // closing reset.
        if (updating == value) return;
        updating = value;
        if (!value) ResetBindings();
      }

      protected virtual void OnListChanged(ListChangedEventArgs e) {
        // While updating, every notification is dropped, resets included; the reset raised when
        // Update ends covers them.
        if (updating) return;
        listHandler?.Invoke(this, e);
      }

      public override void ResetBindings() { OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1)); }

      protected override void OnItemAdded(T item, int index) { OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index)); }

      protected override void OnItemDeleted(T item, int index) { OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index)); }

      protected override void OnItemChanged(T item, int index, T old) { OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index)); }

      protected override void OnItemMoved(T item, int index, int from) { OnListChanged(new ListChangedEventArgs(ListChangedType.ItemMoved, index, from)); }

      object IBindingList.AddNew() => AddNew();
      bool IBindingList.AllowNew => true;
      bool IBindingList.AllowEdit => true;
      bool IBindingList.AllowRemove => true;
      bool IBindingList.SupportsChangeNotification => true;
      bool IBindingList.SupportsSearching => false;
      bool IBindingList.SupportsSorting => false;
      bool IBindingList.IsSorted => false;
      PropertyDescriptor IBindingList.SortProperty => null;
      ListSortDirection IBindingList.SortDirection => ListSortDirection.Ascending;
      /// <summary>
      /// Searching is not supported, so index requests are ignored rather than rejected.
      /// </summary>
      void IBindingList.AddIndex(PropertyDescriptor property) {}
      void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) { throw new NotSupportedException(); }
      int IBindingList.Find(PropertyDescriptor property, object key) { throw new NotSupportedException(); }
      void IBindingList.RemoveIndex(PropertyDescriptor property) {}
      void IBindingList.RemoveSort() { throw new NotSupportedException(); }
    }

    /// <summary>
    /// A Binding that hooks each item while it is in the list: HookItem on entry, UnhookItem on
    /// leaving, and the item's PropertyChanged raised as ItemChanged.
    /// </summary>
    public class Hooking: Binding {

      protected virtual void HookItem(T item) {
        // Disposal is hooked as well, so a disposed component removes itself from the list.
        DisposedHook(item);
        PropChangedHook(item);
      }

      protected virtual void UnhookItem(T item) {
        DisposedUnhook(item);
        PropChangedUnhook(item);
      }

      protected void PropChangedHook(T item) {
        if (item is INotifyPropertyChanged n) n.PropertyChanged += ItemPropertyChanged;
      }

      protected void PropChangedUnhook(T item) {
        if (item is INotifyPropertyChanged n) n.PropertyChanged -= ItemPropertyChanged;
      }

      /// <summary>
      /// A component that is disposed while in the list leaves it.
      /// </summary>
      protected void DisposedHook(T item) {
        if (item is IComponent c) c.Disposed += ItemDisposed;
      }

      protected void DisposedUnhook(T item) {
        if (item is IComponent c) c.Disposed -= ItemDisposed;
      }

      /// <summary>
      /// Remove goes through OnItemRemoved, which also unhooks the item.
      /// </summary>
      void ItemDisposed(object sender, EventArgs e) { Remove((T)sender); }

      protected virtual void ItemPropertyChanged(object sender, PropertyChangedEventArgs a) {
        // The position is looked up at event time. An item no longer in the list raises nothing.
        int index = IndexOf((T)sender);
        if (index >= 0) OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
      }

      /// <summary>
      /// The item is hooked before listeners are notified.
      /// </summary>
      protected override void OnItemInserted(T item, int index) { HookItem(item); base.OnItemInserted(item, index); }

      protected override void OnItemRemoved(T item, int index) { UnhookItem(item); base.OnItemRemoved(item, index); }

      protected override void OnItemReplaced(T item, int index, T old) {
        // Unhooking before hooking leaves exactly one subscription when an item replaces itself.
        UnhookItem(old);
        HookItem(item);
        base.OnItemReplaced(item, index, old);
      }

      protected override void OnCleared(T[] old) {
        // The list is already empty here, so the snapshot is the only source of the items to
        // unhook.
        foreach (var item in old) UnhookItem(item);
        base.OnCleared(old);
      }
    }
  }
}
