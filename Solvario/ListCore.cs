/*
 * An abstract array-backed list whose live elements are the first `size` slots of `items`, with
 * protected building blocks that subclasses expose: construction from arrays and collections,
 * growth, insert and remove, search, sort, move and copy. Every mutating method checks indexes
 * against `size`, not against the array length, and shifts the tail with Array.Copy to keep the
 * used range contiguous. Removal paths clear the freed slots to default(T), so the spare capacity
 * holds no stale references. `items` and `size` are protected internal, so subclasses share them
 * directly and must keep `size <= items.Length`.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Solvario {

  public abstract class ListCore<T> {

    /// <summary>
    /// Growth never yields less than this, and sources of unknown length start with a buffer this
    /// big: an empty list grows 0 → 4 → 8 → 16.
    /// </summary>
    public const int DefaultCapacity = 4;

    /// <summary>
    /// Shared zero-length array that several paths assign so an empty list allocates nothing;
    /// because its length is 0, any add grows before writing, so it is never written to.
    /// </summary>
    public static readonly T[] EmptyArray = TYPE<T>.EmptyArray;

    /// <summary>
    /// Backing store; only indexes below `size` are valid, and the array may be longer than `size`,
    /// or may be the caller's own array after a swallowing construction.
    /// </summary>
    protected internal T[] items;

    /// <summary>
    /// Number of valid elements, always between 0 and items.Length.
    /// </summary>
    protected internal int size;

    /// <summary>
    /// Starts with the shared empty array; the first AddCore grows it to DefaultCapacity.
    /// </summary>
    public ListCore() {
      items = EmptyArray;
    }

    public ListCore(int capacity) {
      // A capacity of 0 allocates a fresh zero-length array rather than reusing EmptyArray.
      if (capacity < 0) throw new ArgumentOutOfRangeException("capacity");
      items = new T[capacity];
    }

    public ListCore(ICollection<T> src) {
      if (src == null) throw new ArgumentNullException("src");
      init(src);
    }

    public ListCore(IEnumerable<T> src) {
      if (src == null) throw new ArgumentNullException("src");
      init(src);
    }

    public ListCore(IEnumerable src) {
      if (src == null) throw new ArgumentNullException("src");
      init(src);
    }

    /// <summary>
    /// With swallow set, the caller's array is adopted without copying, so writes through either
    /// reference are seen by both until a growth reallocates `items`.
    /// </summary>
    public ListCore(T[] src, bool swallow) {
      if (src == null) throw new ArgumentNullException("src");
      if (swallow) {
        items = src;
        size = src.Length;
      }
      else init(src);
    }

    public ListCore(T[] src, int from) {
      if (src == null) throw new ArgumentNullException("src");
      // from equal to the length is tested before the range check, so it yields an empty list;
      // e.g. length 5 and from 2 copies elements 2..4 and sets size 3.
      if (from == src.Length) items = EmptyArray;
      else if (from < 0 || from > src.Length) throw new ArgumentOutOfRangeException("from");
      else {
        items = new T[size = src.Length - from];
        Array.Copy(src, from, items, 0, items.Length);
      }
    }

    public ListCore(T[] src, int from, int count) {
      // A zero count returns before the null and range checks, so a null src with count 0 still
      // builds an empty list.
      if (count == 0) items = EmptyArray;
      else {
        if (src == null) throw new ArgumentNullException("src");
        if (from < 0 || from > src.Length) throw new ArgumentOutOfRangeException("from");
        if (count < 0 || count > src.Length - from) throw new ArgumentOutOfRangeException("count");
        items = new T[size = count];
        Array.Copy(src, from, items, 0, items.Length);
      }
    }

    /// <summary>
    /// Sized exactly to Count, so no spare capacity is left.
    /// </summary>
    private void init(ICollection<T> src) {
      items = new T[size = src.Count];
      src.CopyTo(items, 0);
    }

    /// <summary>
    /// Collections take the exact-size path; other sequences are streamed through AddCore with
    /// doubling growth.
    /// </summary>
    private void init(IEnumerable<T> src) {
      if (src is ICollection<T> col) init(col);
      else {
        items = new T[DefaultCapacity];
        foreach (var item in src) AddCore(item);
      }
    }

    private void init(IEnumerable src) {
      if (src is ICollection col) {
        items = new T[size = col.Count];
        col.CopyTo(items, 0);
      }
      else {
        items = new T[DefaultCapacity];
        // The foreach casts each element to T, so a non-T element throws InvalidCastException
        // partway through.
        foreach (T item in src) AddCore(item);
      }
    }

    protected void EnsureCapacityCore(int min) {
      if (items.Length >= min) return;
      // New capacity is the largest of twice the old length, DefaultCapacity and min; e.g. length
      // 4 and min 11 gives 8, then 11.
      int num = items.Length << 1; if (num < DefaultCapacity) num = DefaultCapacity; if (num < min) num = min;
      T[] dst = new T[num];
      Array.Copy(items, 0, dst, 0, size);
      items = dst;
    }

    /// <summary>
    /// Unconditional doubling used when the array is full; a zero-length array becomes
    /// DefaultCapacity.
    /// </summary>
    protected void GrowCore() {
      int num = items.Length << 1; if (num < DefaultCapacity) num = DefaultCapacity;
      T[] dst = new T[num];
      Array.Copy(items, 0, dst, 0, size);
      items = dst;
    }

    protected int CapacityCore {
      get { return items.Length; }
      set {
        if (value == items.Length) return;
        // Capacity cannot drop below the element count; 0 switches back to the shared empty array,
        // any other value reallocates to exactly that length.
        if (value < size) throw new ArgumentOutOfRangeException("value");
        if (value == 0) { items = EmptyArray; return; }
        var dst = new T[value];
        Array.Copy(items, 0, dst, 0, size);
        items = dst;
      }
    }

    protected int CountCore {
      get { return size; }
      set {
        if (value == size) return;
        // Growing exposes slots past the old size that the removal paths have cleared, so they
        // normally read as default(T); shrinking clears the dropped tail. The negative check only
        // sits on the shrinking branch, but a negative value always lands there.
        if (value > size) EnsureCapacityCore(value);
        else { if (value < 0) throw new ArgumentOutOfRangeException("value"); Array.Clear(items, value, size - value); }
        size = value;
      }
    }

    protected T GetCore(int index) {
      if (index < 0 || index >= size) throw new ArgumentOutOfRangeException("index");
      return items[index];
    }

    protected void SetCore(int index, T value) {
      if (index < 0 || index >= size) throw new ArgumentOutOfRangeException("index");
      items[index] = value;
    }

    /// <summary>
    /// Being an iterator, it captures the array and size when enumeration starts; a later
    /// reallocation or size change is not seen, while in-place writes below the captured size are.
    /// </summary>
    protected IEnumerator<T> GetEnumeratorCore() {
      var a = items;
      for (int i = 0, n = size; i < n; i++) yield return a[i];
    }

    protected void AddCore(T item) {
      if (size == items.Length) GrowCore();
      items[size++] = item;
    }

    protected void InsertCore(int index, T item) {
      if (index < 0 || index > size) throw new ArgumentOutOfRangeException("index");
      // index equal to size appends; otherwise the tail shifts right by one to open the slot.
      if (size == items.Length) GrowCore();
      if (index < size) Array.Copy(items, index, items, index + 1, size - index);
      items[index] = item;
      size++;
    }

    protected T TryAddCore(T item) {
      // Returns the already stored equal element, found through IndexOfCore, instead of adding a
      // duplicate, so callers get the instance kept in the list.
      int i = IndexOfCore(item);
      if (i >=0 ) return items[i];
      AddCore(item);
      return item;
    }

    protected void AddRangeCore(T[] src) {
      if (src == null) throw new ArgumentNullException("src");
      int count = src.Length;
      // Capacity is reserved once for the whole range before copying.
      EnsureCapacityCore(size + count);
      Array.Copy(src, 0, items, size, count);
      size += count;
    }

    protected void InsertRangeCore(int index, T[] src) {
      if (src == null) throw new ArgumentNullException("src");
      if (index < 0 || index > size) throw new ArgumentOutOfRangeException("index");
      int count = src.Length;
      EnsureCapacityCore(size + count);
      // Opens a gap of count slots at index; e.g. size 5, index 2, count 3 moves elements 2..4 to
      // 5..7, then src fills 2..4.
      if (index < size) Array.Copy(items, index, items, index + count, size - index);
      Array.Copy(src, 0, items, index, count);
      size += count;
    }

    protected void AddRangeCore(ICollection<T> src) {
      if (src == null) throw new ArgumentNullException("src");
      // Capacity is reserved from Count, then elements are written during enumeration, so Count
      // must match the number enumerated.
      EnsureCapacityCore(size + src.Count);
      foreach (var elem in src) items[size++] = elem;
    }

    protected void InsertRangeCore(int index, ICollection<T> src) {
      if (src == null) throw new ArgumentNullException("src");
      if (index < 0 || index > size) throw new ArgumentOutOfRangeException("index");
      int count = src.Count;
      EnsureCapacityCore(size + count);
      if (index < size) Array.Copy(items, index, items, index + count, size - index);
      foreach (var elem in src) items[index++] = elem;
      size += count;
    }

    protected void AddRangeCore2(ICollection src) {
      if (src == null) throw new ArgumentNullException("src");
      EnsureCapacityCore(size + src.Count);
      // Each element is cast to T, so a wrong-typed element throws after earlier ones have already
      // been written and counted.
      foreach (T elem in src) items[size++] = elem;
    }

    protected void InsertRangeCore2(int index, ICollection src) {
      if (src == null) throw new ArgumentNullException("src");
      if (index < 0 || index > size) throw new ArgumentOutOfRangeException("index");
      int count = src.Count;
      EnsureCapacityCore(size + count);
      if (index < size) Array.Copy(items, index, items, index + count, size - index);
      foreach (T elem in src) items[index++] = elem;
      size += count;
    }

    protected void AddRangeCore(T[] src, int from) {
      if (src == null) throw new ArgumentNullException("src");
      // count is computed before validation, so from equal to the length is a no-op, and from
      // beyond the length gives a negative count and throws.
      int count = src.Length - from;
      if (count == 0) return;
      if (count < 0 || from < 0) throw new ArgumentOutOfRangeException("from");
      EnsureCapacityCore(size + count);
      Array.Copy(src, from, items, size, count);
      size += count;
    }

    protected void InsertRangeCore(int index, T[] src, int from) {
      if (src == null) throw new ArgumentNullException("src");
      if (index < 0 || index > size) throw new ArgumentOutOfRangeException("index");
      int count = src.Length - from;
      if (count == 0) return;
      if (count < 0 || from < 0) throw new ArgumentOutOfRangeException("from");
      EnsureCapacityCore(size + count);
      if (index < size) Array.Copy(items, index, items, index + count, size - index);
      Array.Copy(src, from, items, index, count);
      size += count;
    }

    protected void AddRangeCore(T[] src, int from, int count) {
      // A zero count returns before any check, including the null check.
      if (count == 0) return;
      if (src == null) throw new ArgumentNullException("src");
      if (from < 0 || from > src.Length) throw new ArgumentOutOfRangeException("from");
      if (count < 0 || count > src.Length - from) throw new ArgumentOutOfRangeException("count");
      EnsureCapacityCore(size + count);
      Array.Copy(src, from, items, size, count);
      size += count;
    }

    protected void InsertRangeCore(int index, T[] src, int from, int count) {
      if (count == 0) return;
      if (src == null) throw new ArgumentNullException("src");
      if (index < 0 || index > size) throw new ArgumentOutOfRangeException("index");
      if (from < 0 || from > src.Length) throw new ArgumentOutOfRangeException("from");
      if (count < 0 || count > src.Length - from) throw new ArgumentOutOfRangeException("count");
      EnsureCapacityCore(size + count);
      if (index < size) Array.Copy(items, index, items, index + count, size - index);
      Array.Copy(src, from, items, index, count);
      size += count;
    }

    protected void ClearCore() {
      if (size == 0) return;
      // Only the used range is cleared; spare capacity is already default.
      Array.Clear(items, 0, size);
      size = 0;
    }

    protected bool RemoveCore(T item) {
      // Only the first match is removed, found with Array.IndexOf over the used range; false means
      // nothing changed.
      int index = Array.IndexOf(items, item, 0, size);
      if (index < 0) return false;
      // Shifts the tail left over the hole, then clears the now-unused last slot.
      if (index < --size) Array.Copy(items, index + 1, items, index, size - index);
      items[size] = default(T);
      return true;
    }

    protected void RemoveAtCore(int index) {
      if (index < 0 || index >= size) throw new ArgumentOutOfRangeException("index");
      // size is decremented before the comparison; e.g. size 5 removing index 4 leaves size 4,
      // skips the copy and clears items[4].
      if (--size > index) Array.Copy(items, index + 1, items, index, size - index);
      items[size] = default(T);
    }

    protected T RemoveAndGetCore(int index) {
      if (index < 0 || index >= size) throw new ArgumentOutOfRangeException("index");
      T item = items[index];
      if (--size > index) Array.Copy(items, index + 1, items, index, size - index);
      items[size] = default(T);
      return item;
    }

    protected void RemoveRangeCore(int from, int count) {
      if (count == 0) return;
      if (from < 0 || from > size) throw new ArgumentOutOfRangeException("from");
      if (count < 0 || count > size - from) throw new ArgumentOutOfRangeException("count");
      // size shrinks inside the condition; e.g. size 10, from 3, count 4: size becomes 6, elements
      // 7..9 move to 3..5, and slots 6..9 are cleared.
      if (from < (size -= count)) Array.Copy(items, from + count, items, from, size - from);
      Array.Clear(items, size, count);
    }

    protected T MoveCore(int from, int to) {
      if (from < 0 || from >= size) throw new ArgumentOutOfRangeException("from");
      if (to < 0 || to >= size) throw new ArgumentOutOfRangeException("to");
      // Both indexes are checked against size before the array Move helper runs, and its result is
      // returned.
      return items.Move(from, to);
    }

    protected int SetIndexCore(T item, int to) {
      int from = IndexOfCore(item);
      // When the item is absent, Throw.Arg is called with "Not in list".
      if (from < 0) Throw.Arg("item", "Not in list");
      if (to < 0 || to >= size) throw new ArgumentOutOfRangeException("to");
      items.Move(from, to);
      // Returns the item's former index, not the target.
      return from;
    }

    protected int MoveRelativeCore(T item, int move) {
      int from = IndexOfCore(item);
      if (from < 0) Throw.Arg("item", "Not in list");
      // The target is relative; e.g. an item at 2 with move -3 gives -1 and throws.
      int to = from + move;
      if (to < 0 || to >= size) throw new ArgumentOutOfRangeException("move");
      items.Move(from, to);
      return to;
    }

    protected void SwapCore(int a, int b) {
      if (a < 0 || a >= size) throw new ArgumentOutOfRangeException("a");
      if (b < 0 || b >= size) throw new ArgumentOutOfRangeException("b");
      var tmp = items[a];
      items[a] = items[b];
      items[b] = tmp;
    }

    /// <summary>
    /// Searches only the used range, so default values in spare capacity never match.
    /// </summary>
    protected bool ContainsCore(T item) {
      return items.Contains(item, 0, size);
    }

    protected int IndexOfCore(T item) {
      return items.IndexOf(item, 0, size);
    }

    protected int IndexOfCore(T item, int startIndex) {
      // startIndex equal to size is accepted and searches zero elements.
      if (startIndex < 0 || startIndex > size) throw new ArgumentOutOfRangeException("startIndex");
      return items.IndexOf(item, startIndex, size - startIndex);
    }

    protected int IndexOfCore(T item, int startIndex, int count) {
      if (startIndex < 0 || startIndex > size) throw new ArgumentOutOfRangeException("startIndex");
      if (count < 0 || count > size - startIndex) throw new ArgumentOutOfRangeException("count");
      return items.IndexOf(item, startIndex, count);
    }

    protected int LastIndexOfCore(T item) {
      // An empty list returns -1 before the call, since a start of size - 1 would be -1.
      if (size == 0) return -1;
      return items.LastIndexOf(item, size - 1, size);
    }

    protected int LastIndexOfCore(T item, int startIndex) {
      if (startIndex < 0 || startIndex >= size) throw new ArgumentOutOfRangeException("startIndex");
      // Searches backward from startIndex down to index 0, hence count startIndex + 1.
      return items.LastIndexOf(item, startIndex, startIndex + 1);
    }

    protected int LastIndexOfCore(T item, int startIndex, int count) {
      if (startIndex < 0 || startIndex >= size) throw new ArgumentOutOfRangeException("startIndex");
      if (count < 0 || count > startIndex + 1) throw new ArgumentOutOfRangeException("count");
      return items.LastIndexOf(item, startIndex, count);
    }

    protected int SearchCore(T item) {
      // The used range must already be sorted; as with Array.BinarySearch, a negative result is
      // the bitwise complement of the insertion point.
      return Array.BinarySearch(items, 0, size, item);
    }

    protected int SearchCore(T item, int index, int count) {
      if (index < 0 || index > size) throw new ArgumentOutOfRangeException("index");
      if (count < 0 || count > size - index) throw new ArgumentOutOfRangeException("count");
      return Array.BinarySearch(items, index, count, item);
    }

    protected int SearchCore(T item, IComparer<T> cmp) {
      return Array.BinarySearch(items, 0, size, item, cmp);
    }

    protected int SearchCore(T item, int index, int count, IComparer<T> cmp) {
      if (index < 0 || index > size) throw new ArgumentOutOfRangeException("index");
      if (count < 0 || count > size - index) throw new ArgumentOutOfRangeException("count");
      return Array.BinarySearch(items, index, count, item, cmp);
    }

    protected int SearchCore(T item, IComparer cmp) {
      return Array.BinarySearch(items, 0, size, item, cmp);
    }

    protected int SearchCore(T item, int index, int count, IComparer cmp) {
      if (index < 0 || index > size) throw new ArgumentOutOfRangeException("index");
      if (count < 0 || count > size - index) throw new ArgumentOutOfRangeException("count");
      return Array.BinarySearch(items, index, count, item, cmp);
    }

    protected T[] ToArrayCore() {
      // Always returns a new array of exactly size elements, even when empty.
      T[] dst = new T[size];
      ARR.CopyTo(items, dst, 0, size);
      return dst;
    }

    protected void CopyToCore(T[] array) {
      ARR.CopyTo(items, array, 0, size);
    }

    protected void CopyToCore(T[] array, int index) {
      ARR.CopyTo(items, array, index, size);
    }

    protected void CopyToCore(Array array) {
      ARR.CopyTo(items, array, 0, size);
    }

    protected void CopyToCore(Array array, int index) {
      ARR.CopyTo(items, array, index, size);
    }

    protected T[] SubArrayCore(int from, int count) {
      if (from < 0) throw new ArgumentOutOfRangeException("from");
      // from beyond size makes size - from negative, so any count fails this check.
      if (count < 0 || size - from < count) throw new ArgumentOutOfRangeException("count");
      return ARR.SubArray<T>(items, from, count);
    }

    protected void SortCore() {
      // Sorts only the used range, leaving spare capacity untouched.
      ARR.Sort(items, 0, size);
    }

    protected void SortCore(IComparer<T> cmp) {
      ARR.Sort<T>(items, 0, size, cmp);
    }

    protected void SortCore(int from, int count) {
      if (from < 0) throw new ArgumentOutOfRangeException("from");
      if (count < 0 || size - from < count) throw new ArgumentOutOfRangeException("count");
      ARR.Sort(items, from, count);
    }

    protected void SortCore(int from, int count, IComparer<T> cmp) {
      if (from < 0) throw new ArgumentOutOfRangeException("from");
      if (count < 0 || size - from < count) throw new ArgumentOutOfRangeException("count");
      ARR.Sort<T>(items, from, count, cmp);
    }

    protected void ReverseCore() {
      int a = 0;
      int b = size - 1;
      // size / 2 swaps of mirrored pairs; e.g. size 5 swaps (0,4) and (1,3) and leaves index 2 in
      // place.
      int n = size >> 1;
      while (a < n) {
        var tmp = items[a];
        items[a] = items[b];
        items[b] = tmp;
        a++;
        b--;
      }
    }

    /// <summary>
    /// Compares size and then each element with object.Equals; capacities may differ.
    /// </summary>
    protected bool EqualsCore(ListCore<T> other) {
      if (other == null) return false;
      if (other == this) return true;
      if (other.size != size) return false;
      var arr0 = this.items;
      var arr1 = other.items;
      for (int i = 0, n = size; i < n; i++) {
        if (!object.Equals(arr0[i], arr1[i])) return false;
      }
      return true;
    }

    protected static bool IsGood(object item) {
      // null passes only when T is a reference type or Nullable; e.g. for int, null fails and 5
      // passes, while for int? null passes.
      return item == null && (!typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null) || item is T;
    }

    protected static void Verify(object item) {
      if (!IsGood(item)) throw new ArgumentException("Wrong type", "item");
    }

  }

}
