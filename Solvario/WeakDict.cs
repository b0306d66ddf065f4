/*
 * Dictionary and set whose keys are held weakly, so an entry does not keep its key object alive.
 * Each key is wrapped in a WeakRef<K> whose hash is fixed at construction and whose equality
 * compares targets, so a fresh wrapper made on each call can find an existing entry. WeakDict<K,V>
 * maps K-based calls onto its SyncDict base. Several of those calls trigger Purge, which drops
 * entries with collected keys at most once per change in the generation-0 collection count, and
 * enumeration and copying skip dead keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Reflection.Emit;


namespace Solvario
{
    /// <summary>
    /// The hash is taken when the wrapper is built, so it stays the same after the target is
    /// collected and the entry can still be found in a hash table; the key must be non-null, since
    /// its GetHashCode is called.
    /// </summary>
    public class WeakRef : WeakReference
    {
        protected int hash;
        public WeakRef(object o) : base(o)
        {
            hash = o.GetHashCode();
        }

        public override int GetHashCode()
        {
            return hash;
        }

        /// <summary>
        /// The reference check comes before the liveness check, so a wrapper whose target is gone
        /// still equals itself; this lets Purge remove dead entries through the stored key objects.
        /// Otherwise, live wrappers are equal when their targets are equal, and a wrapper also
        /// equals its own target object.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == null)
                return false;
            if (object.ReferenceEquals(this, o))
                return true;
            object at = Target;
            if (at == null)
                return false;
            if (object.ReferenceEquals(at, o))
                return true;
            if (o is WeakRef wr)
            {
                // Different stored hashes rule out equality before the targets' Equals is called.
                if (hash != wr.hash)
                    return false;
                return at.Equals(wr.Target);
            }
            if (o is WeakReference wr0)
                return at.Equals(wr0.Target);
            return false;

        }

    }

    public class WeakRef<K>: WeakRef
    {
        public WeakRef(K key) : base(key) { }

        public override int GetHashCode()
        {
            return hash;
        }

        public override bool Equals(object o)
        {
            if (o is WeakRef<K> wrk && hash != wrk.hash) return false;
            return base.Equals(o);
        }

        /// <summary>
        /// Typed view of the target; for a reference-type K it reads null once the object has been
        /// collected.
        /// </summary>
        public new K Target
        {
            get { return (K)base.Target; }
            set { base.Target = value; }
        }
    }

    /// <summary>
    /// Set built on WeakDict in which each wrapper is both the key and the value.
    /// </summary>
    public class WeakSet<K> : WeakDict<K,WeakRef<K>>
    {
        public void Add(K key)
        {
            var wr = new WeakRef<K>(key);
            Add(wr, wr);
        }

        public K TryAdd(K key)
        {
            var wr = new WeakRef<K>(key);
            // Returns the target of the wrapper the dictionary holds for key after the call, so
            // when an equal key is already present its existing instance is returned instead of
            // the argument.
            return TryAdd(wr, wr).Target;
        }
    }

    /// <summary>
    /// A generic representation of a dictionary of weak references.
    /// </summary>
    public class WeakDict<K, V> : SyncDict<WeakRef<K>, V>, ISyncDict<K, V>, IDictionary<K, V>, ICollection<K>
    {
        /// <summary>
        /// Generation-0 collection count seen by the last purge attempt; until it changes, no key
        /// can have been collected since then.
        /// </summary>
        int _lcc; // last collection count
        public void Purge()
        {
            int comp = _lcc;
            int curr = GC.CollectionCount(0);
            if (comp == curr)
                return;
            // CompareExchange lets only one thread claim a given count change. With _lcc 4 and a
            // count of 5, the first caller stores 5 and purges, while a concurrent caller finds
            // _lcc no longer 4 and returns.
            if (Interlocked.CompareExchange(ref _lcc, curr, comp) != comp)
                return;

            sync.EnterUpgradeableReadLock();
            try
            {
                // Dictionaries with fewer than 10 entries are not scanned; _lcc has already moved
                // on, so the next attempt waits for another collection.
                if (impl.Count < 10)
                    return;

                // Dead keys are gathered under the upgradeable read lock and removed under a write
                // lock taken only if any were found, so readers are not blocked when nothing has
                // died.
                List<WeakRef<K>> list = null;
                foreach (var pair in impl)
                    if (!pair.Key.IsAlive)
                        (list ?? (list = new List<WeakRef<K>>()))
                        .Add(pair.Key);

                if (list != null)
                {
                    sync.EnterWriteLock();
                    try
                    {
                        foreach (var k in list)
                            impl.Remove(k);
                    }
                    finally { sync.ExitWriteLock(); }
                }
            }
            finally
            { 
                sync.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Adds <paramref name="value"/> to the dictionary under <paramref name="key"/> if dict does not
        /// contain it already. In either way returns the value of the dictionary under <paramref name="key"/>
        /// after the method returns.
        /// </summary>
        public V TryAdd(K key, V value)
        {
            // Each call wraps the key in a fresh WeakRef<K>; because hashing and Equals go by the
            // target, the new wrapper finds an entry stored under an earlier one.
            Purge();
            return base.TryAdd(new WeakRef<K>(key), value);
        }

        public bool Remove(K key, V value)
        {
            // Here Purge runs after the removal, whereas TryAdd, Exchange, Add and Contains run it
            // before their work.
            bool result = base.Remove(new WeakRef<K>(key), value);
            Purge();
            return result;
        }

        public bool Remove(K key, out V value)
        {
            bool result = base.Remove(new WeakRef<K>(key), out value);
            Purge();
            return result;
        }

        /// <summary>
        /// Compares existing value for the specified key with expected value (<paramref name="oldValue"/>),
        /// and, if they are the same, replaces it with new value (<paramref name="newValue"/>).
        /// </summary>
        public bool Exchange(K key, V newValue, V oldValue)
        {
            Purge();
            return base.Exchange(new WeakRef<K>(key), newValue, oldValue);
        }

        public void Add(K key, V value)
        {
            Purge();
            base.Add(new WeakRef<K>(key), value);
        }

        public void Add(K key)
        {
            Purge();
            base.Add(new WeakRef<K>(key), default);
        }

        public bool Contains(K key)
        {
            Purge();
            return base.Contains(new WeakRef<K>(key));
        }

        bool IDictionary<K, V>.ContainsKey(K key)
        {
            return Contains(key);
        }

        public bool Remove(K key)
        {
            return base.Remove(new WeakRef<K>(key));
        }

        bool IDictionary<K, V>.TryGetValue(K key, out V value)
        {
            return base.TryGetValue(new WeakRef<K>(key), out value);
        }

        new public V this[K key]
        {
            // A missing or collected key gives default(V) instead of throwing.
            get { TryGetValue(new WeakRef<K>(key), out V v); return v; }
            set { base[new WeakRef<K>(key)] = value; }
        }

        public void Add(KeyValuePair<K, V> item)
        {
            base.Add(new WeakRef<K>(item.Key), item.Value);
        }

        bool ICollection<KeyValuePair<K, V>>.Contains(KeyValuePair<K, V> item)
        {
            return Contains(item.Key);
        }

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            foreach (var pair in (IEnumerable<KeyValuePair<WeakRef<K>, V>>)this)
            {
                WeakRef<K> k = pair.Key;
                // The target is read into a local before IsAlive is tested, so the local keeps the
                // object alive and a true IsAlive means key is usable. Dead keys are skipped, so
                // fewer items than the entry count may be written.
                K key = k.Target;
                if (k.IsAlive)
                    array[arrayIndex++] = new KeyValuePair<K, V>(key, pair.Value);
            }
        }

        bool ICollection<KeyValuePair<K, V>>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<KeyValuePair<K, V>>.Remove(KeyValuePair<K, V> item)
        {
            return Remove(item.Key, item.Value);
        }

        public new IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            foreach (var pair in (IEnumerable<KeyValuePair<WeakRef<K>, V>>)this)
            {
                WeakRef<K> k = pair.Key;
                K key = k.Target;
                if (k.IsAlive)
                    yield return new KeyValuePair<K, V>(key, pair.Value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        ICollection<K> IDictionary<K, V>.Keys
        {
            // The dictionary itself serves as the key collection, through its ICollection<K>
            // implementation.
            get { return this; }
        }

        ICollection<V> IDictionary<K, V>.Values
        {
            get { return Values; }
        }

        public void CopyTo(K[] array, int arrayIndex)
        {
            foreach (var pair in (IEnumerable<KeyValuePair<WeakRef<K>, V>>)this)
            {
                WeakRef<K> k = pair.Key;
                K key = k.Target;
                if (k.IsAlive)
                    array[arrayIndex++] = key;
            }
        }

        bool ICollection<K>.IsReadOnly
        {
            get { return false; }
        }

        IEnumerator<K> IEnumerable<K>.GetEnumerator()
        {
            foreach (var pair in (IEnumerable<KeyValuePair<WeakRef<K>, V>>)this)
            {
                WeakRef<K> k = pair.Key;
                K key = k.Target;
                if (k.IsAlive)
                    yield return key;
            }
        }
    }
}
