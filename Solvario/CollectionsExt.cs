using System.Collections.Generic;
using System.Collections;
using System.Linq;
using STR = Solvario.STR;

namespace Solvario
{
    /// <summary>
    /// Implemented by collections that can be emptied through a common call.
    /// </summary>
    public interface IClearable
    {
        void Clear();
    }

    /// <summary>
    /// A rozhraní jenž zaručuje poskytování vyšších funkcí kolekce.
    /// </summary>
    public interface IFireList : IList, IClearable
    {
        /// <summary>
        /// Returns the moved item.
        /// </summary>
        object Move(int from, int to);
        void Sort(IComparer cmp);
    }

    /// <summary>
    /// A rozhraní jenž zaručuje poskytování vyšších funkcí generické kolekce.
    /// </summary>
    public interface IFireList<T> : IList<T>, IClearable
    {
        T Move(int from, int to);
        void Sort(IComparer<T> cmp);
    }

    /// <summary>
    /// A rozhraní popisující synchronizovaný slovník.
    /// </summary>
    public interface ISyncDict : IDictionary
    {
        /// <summary>
        /// Returns the value now stored under the key, whether it was the existing one or the newly
        /// added one.
        /// </summary>
        object TryAdd(object key, object value);
        bool Remove(object key, object value);
        bool Remove(object key, out object value);
        /// <summary>
        /// Replaces the value only if the current one equals oldValue (compare-and-swap).
        /// </summary>
        bool Exchange(object key, object newValue, object oldValue);
    }

    /// <summary>
    /// A rozhraní popisující synchronizovaný a striktní slovník.
    /// </summary>
    public interface ISyncDict<K, V> : IDictionary<K, V>
    {
        V TryAdd(K key, V value);
        bool Remove(K key, V value);
        bool Remove(K key, out V value);
        bool Exchange(K key, V newValue, V oldValue);
    }
}
