using System;
using System.Collections;
using System.Collections.Generic;

namespace Solvario
{
   /// <summary>
   /// A List&#60;T> that can be inherited.
   /// SyncList is fully synchronized.
   /// </summary>
   public class SyncList<T>
      : SyncListBase<T>, IFireList<T>, IList<T>, IClearable, IFireList, IList, ICollection
   {
      #region IFireList Members

      /// <summary>
      /// Sorts the list in place.
      /// </summary>
      /// <param name="cmp">The comparer.</param>
      public void Sort(IComparer<T> cmp)
      {
         // The whole sort runs under the write lock, so no reader sees a half-sorted list.
         using (var _ = sync.Write()) {
            list.Sort(cmp);
         }
      }

      /// <summary>
      /// Moves the element within the list.
      /// </summary>
      /// <param name="from">The index to move item from.</param>
      /// <param name="to">The index to move item to.</param>
      /// <returns>The moved item. e.g. the (from) item.</returns>
      public T Move(int from, int to)
      {
         using (var _ = sync.Write()) {
            // Remove and reinsert happen under one write lock, so no other thread sees the list
            // with the item missing.
            return list.Move(from, to);
         }
      }

      #endregion

      #region IList<T> members

      /// <summary>
      /// Inserts the specified item at the specified 0-based index.
      /// </summary>
      /// <param name="index">The zero-based index.</param>
      /// <param name="item">The item.</param>
      public void Insert(int index, T item)
      {
         using (var _ = sync.Write()) {
            list.Insert(index, item);
         }
      }

      /// <summary>
      /// Removes the item at index.
      /// </summary>
      /// <param name="index">The 0-based index of item to remove.</param>
      public void RemoveAt(int index)
      {
         using (var _ = sync.Write()) {
            list.RemoveAt(index);
         }
      }

      /// <summary>
      /// Gets or sets the item at the specified index.
      /// </summary>
      /// <param name="index">The 0-based index.</param>
      /// <value>The item associated with the given index.</value>
      public T this[int index]
      {
         // Reads take the shared lock; a bad index throws from inside the lock and the using block
         // still releases it.
         get { using (var _ = sync.Read()) { return list[index]; } }
         set { using (var _ = sync.Write()) { list[index] = value; } }
      }

      #endregion

      #region ICollection<T> members

      /// <summary>
      /// Adds an item to the <see cref="ICollection{T}"/>.
      /// </summary>
      /// <param name="item">The object to add to the <see cref="ICollection{T}"/>.</param>
      public void Add(T item)
      {
         using (var _ = sync.Write()) {
            list.Add(item);
         }
      }

      /// <summary>
      /// Removes all items from the <see cref="ICollection{T}"/>.
      /// </summary>
      public void Clear()
      {
         using (var _ = sync.Write()) {
            list.Clear();
         }
      }

      /// <summary>
      /// Removes the first occurrence of the specific object from the <see cref="ICollection{T}"/>.
      /// </summary>
      /// <param name="item">The object to remove from the <see cref="ICollection{T}"/>.</param>
      /// <returns>
      /// true if item was successfully removed from the <see cref="ICollection{T}"/>; otherwise, false. This method also returns false if item is not found in the <see cref="ICollection{T}"/>.
      /// </returns>
      public bool Remove(T item)
      {
         using (var _ = sync.Write()) {
            return list.Remove(item);
         }
      }

      #endregion

      #region IEnumerable members

      /// <summary>
      /// Returns an enumerator that iterates through the collection.
      /// </summary>
      /// <returns>
      /// A <see cref="T:System.Collections.IEnumerator"/> that can be used to iterate through the collection.
      /// </returns>
      IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

      #endregion

      #region ICollection members

      /// <summary>
      /// Reports true because every member here takes the lock itself; SyncRoot is the lock object,
      /// not the list.
      /// </summary>
      bool ICollection.IsSynchronized { get { return true; } }
      object ICollection.SyncRoot { get { return sync; } }

      #endregion

      #region IList members

      bool IList.IsFixedSize { get { return false; } }

      bool IList.IsReadOnly { get { return false; } }

      bool ICollection<T>.IsReadOnly { get { return false; } }

      /// <summary>
      /// Verify runs before the lock, so a value of the wrong type throws without ever taking the
      /// write lock.
      /// </summary>
      int IList.Add(object item)
      {
         SyncListBase<T>.Verify(item);
         using (var _ = sync.Write()) {
            // The count is read under the same write lock as the Add, so the returned index is
            // where the item really landed.
            int ridx = list.Count;
            list.Add((T)item);
            return ridx;
         }
      }

      bool IList.Contains(object item)
      {
         // Values that IsGood rejects give false rather than a cast exception, as the non-generic
         // IList contract expects.
         return IsGood(item) && Contains((T)item);
      }

      int IList.IndexOf(object item)
      {
         return IsGood(item) ? IndexOf((T)item) : -1;
      }

      void IList.Insert(int index, object item)
      {
         // Verify guards the cast below; the insert then locks through the typed Insert.
         SyncListBase<T>.Verify(item);
         this.Insert(index, (T)item);
      }

      void IList.Remove(object item)
      {
         if (IsGood(item)) Remove((T)item);
      }

      object IList.this[int index]
      {
         get { return this[index]; }
         set { SyncListBase<T>.Verify(value); this[index] = (T)value; }
      }
      #endregion

      #region IFireList Members

      /// <summary>
      /// Goes to the inner list's non-generic Sort, still under the write lock.
      /// </summary>
      void IFireList.Sort(IComparer cmp)
      {
         using (var _ = sync.Write()) {
            ((IFireList)list).Sort(cmp);
         }
      }

      object IFireList.Move(int from, int to)
      {
         return Move(from, to);
      }

      #endregion
   }
}
