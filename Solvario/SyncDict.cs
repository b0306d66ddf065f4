/*
 * Keeps a Dictionary behind a reader-writer lock: lookups and copies take the read lock, and
 * changes take the write lock. The conditional operations (TryAdd, TryAddNew, Remove with a check,
 * Exchange) first test under the read lock, then test again under the write lock before changing
 * anything. The object-typed interface members check key and value types with the Verify helpers
 * before calling the typed members. Keys and Values are views created once and shared. Enumerators
 * hold the read lock from their first MoveNext until they finish or are disposed, so writers wait
 * for open enumerations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Solvario {
#region SyncDict
public class SyncDict : SyncDict<object, object> { }
#endregion


public class SyncDict<K, V> : ISyncDict<K, V>, IDictionary<K, V>, ISyncDict, IDictionary, ICollection<K>, IEnumerable
{
	#region Fields
	protected readonly RWLock sync = new RWLock();
	protected readonly Dictionary<K, V> impl = new Dictionary<K, V>();
	/// <summary>
	/// Created on first use by Keys and Values and then kept, so each property returns one instance
	/// per dictionary.
	/// </summary>
	protected KeyCollection keys;
	protected ValueCollection values;
	#endregion


	#region Lock Helpers
	/// <summary>
	/// Lets a caller hold the dictionary's lock across several calls, for example a lookup followed
	/// by an insert.
	/// </summary>
	public RWLock.UpgradeableGuard Lock()
		{ return sync.Upgradeable(); }
	
	public RWLock.ReadGuard ReadLock()
		{ return sync.Read(); }

	public RWLock.WriteGuard WriteLock()
	 { return sync.Write(); }
	#endregion


	#region Defaults and AutoCreate
	/// <summary>
	/// Value factory used by TryAddNew. Subclasses can override it to build values from the key,
	/// which this version ignores.
	/// </summary>
	protected virtual V Create( K key ) => (V) TYPE.New( typeof( V ) );

	/// <summary>
	/// Returns the stored value, or creates, stores and returns a new one. The read-locked check
	/// comes first. The write-locked check repeats it because another thread may insert between the
	/// two locks, so racing callers all get the value stored by whichever took the write lock
	/// first.
	/// </summary>
	public virtual V TryAddNew( K key )
	{
		V v;
		if ( TryGetValue( key, out v ) )
			return v;
		using ( var _ = sync.Write() )
			// somebody could jump in and do it before us
			if ( impl.TryGetValue( key, out v ) )
				return v;
			else
				return impl[ key ] = v = Create( key );
	}

	/// <summary>
	/// Reading a missing key inserts a newly created value instead of throwing.
	/// </summary>
	public class AutoCreate : SyncDict<K, V>
	{
		public override V this[ K key ] {
			get => TryAddNew( key );
			set {
				using ( var _ = sync.Write() )
					impl[ key ] = value;
			}
		}
	}

	/// <summary>
	/// Reading a missing key returns default(V) and stores nothing.
	/// </summary>
	public class WithDefault : SyncDict<K, V>
	{
		public override V this[ K key ] {
			get {
				TryGetValue( key, out var v ); return v;
			}
			set {
				using ( var _ = sync.Write() )
					impl[ key ] = value;
			}
		}
	}
	#endregion


	#region Add
	/// <summary>
	/// Returns the value already stored under key if there is one; otherwise stores value and
	/// returns it. Either way, the result is the value the dictionary holds for key.
	/// </summary>
	public V TryAdd( K key, V value )
	{
		V v;
		if ( TryGetValue( key, out v ) )
			return v;
		using ( var _ = sync.Write() )
			// somebody could jump in and do it before us
			if ( impl.TryGetValue( key, out v ) )
				return v;
			else
				impl[ key ] = value; return value;
	}

	/// <summary>
	/// Types are checked first, so a bad key or value raises an ArgumentException from the Verify
	/// helpers rather than an InvalidCastException.
	/// </summary>
	object ISyncDict.TryAdd( object key, object value )
	{
		VerifyPair( key, value );
		return TryAdd( (K) key, (V) value );
	}

	public void Add( K key, V value )
	{
		using ( var _ = sync.Write() )
			impl.Add( key, value );
	}

	/// <summary>
	/// Stores default(V) under the key. KeyCollection.Add goes through here, and like
	/// Dictionary.Add it throws for a key already present.
	/// </summary>
	public void Add( K key )
	{
		using ( var _ = sync.Write() )
			impl.Add( key, default );
	}

	void ICollection<KeyValuePair<K, V>>.Add( KeyValuePair<K, V> item )
	{
		using ( var _ = sync.Write() )
			impl.Add( item.Key, item.Value );
	}

	void IDictionary.Add( object key, object value )
	{
		VerifyPair( key, value );
		Add( (K) key, (V) value );
	}
	#endregion


	#region Contains
	public bool Contains( K key )
	{
		using ( var _ = sync.Read() )
			return impl.ContainsKey( key );
	}

	bool ICollection<KeyValuePair<K, V>>.Contains( KeyValuePair<K, V> item )
	{
		using ( var _ = sync.Read() )
			return ((ICollection<KeyValuePair<K, V>>) impl).Contains( item );
	}

	bool IDictionary<K, V>.ContainsKey( K key ) => Contains( key );

	/// <summary>
	/// A key of another type gives false, but a null key throws through IsCompatibleKey.
	/// </summary>
	bool IDictionary.Contains( object key )
		 => IsCompatibleKey( key ) && Contains( (K) key );
	#endregion


	#region Remove
	public void Clear()
	{
		using ( var _ = sync.Write() )
			impl.Clear();
	}

	public bool Remove( K key )
	{
		using ( var _ = sync.Write() )
			return impl.Remove( key );
	}

	bool ICollection<KeyValuePair<K, V>>.Remove( KeyValuePair<K, V> item )
	{
		using ( var _ = sync.Write() )
			return ((ICollection<KeyValuePair<K, V>>) impl).Remove( item );
	}

	/// <summary>
	/// Keys of another type are ignored without error; a null key still throws.
	/// </summary>
	void IDictionary.Remove( object key )
	{
		if ( IsCompatibleKey( key ) )
			Remove( (K) key );
	}

	/// <summary>
	/// Removes the entry only if its value equals check by object.Equals. The read-locked test
	/// avoids the write lock when nothing matches. The write-locked test repeats it because the
	/// value may have changed in between.
	/// </summary>
	public bool Remove( K key, V check )
	{
		V v;
		if(TryGetValue(key, out v) && Equals(v, check))
			using ( var _ = sync.Write() )
				if ( impl.TryGetValue( key, out v ) && Equals( v, check ) ) {
					impl.Remove( key );
					return true;
				}
		return false;
	}

	bool ISyncDict.Remove( object key, object oldValue )
	{
		VerifyPair( key, oldValue );
		return Remove( (K) key, (V) oldValue );
	}

	/// <summary>
	/// Reports the value that was stored at the moment of removal. On a miss, oldValue is
	/// default(V).
	/// </summary>
	public bool Remove( K key, out V oldValue )
	{
		V v;
		if ( TryGetValue( key, out v ) )
			using ( var _ = sync.Write() )
				if ( impl.TryGetValue( key, out v ) ) {
					impl.Remove( key );
					oldValue = v;
					return true;
				}
		oldValue = default;
		return false;
	}

	/// <summary>
	/// Only the key is verified, since the value is an output.
	/// </summary>
	bool ISyncDict.Remove( object key, out object oldValue ) {
		VerifyKey( key );
		var b = Remove( (K) key, out var v );
		oldValue = v;
		return b;
	}
	#endregion


	#region Exchange
	/// <summary>
	/// Compare-and-swap: newValue is stored only if the current value equals oldValue, with the
	/// same read-then-write double check as Remove. A missing key gives false and inserts nothing.
	/// </summary>
	public bool Exchange( K key, V newValue, V oldValue )
	{
		V v;
		if ( TryGetValue( key, out v ) && Equals( v, oldValue ) )
			using ( var _ = sync.Write() )
				if ( impl.TryGetValue( key, out v ) && Equals( v, oldValue ) ) {
					impl[ key ] = newValue;
					return true;
				}
		return false;
	}

	bool ISyncDict.Exchange( object key, object newValue, object oldValue )
	{
		VerifyPair( key, newValue );
		VerifyValue( oldValue );
		return Exchange( (K) key, (V) newValue, (V) oldValue );
	}
	#endregion


	#region TryGetValue and Indexer
	public bool TryGetValue( K key, out V value )
	{
		using ( var _ = sync.Read() )
			return impl.TryGetValue( key, out value );
	}

	public virtual V this[ K key ] {
		get {
			using ( var _ = sync.Read() )
				return impl[ key ];
		}
		set {
			using ( var _ = sync.Write() )
				impl[ key ] = value;
		}
	}

	/// <summary>
	/// Returns null for an absent key, and also for a key of another type. A null key throws from
	/// IsCompatibleKey.
	/// </summary>
	object IDictionary.this[ object key ] {
		get {
			if ( !IsCompatibleKey( key ) )
				return null;
			try { return this[ (K) key ]; }
			catch ( KeyNotFoundException ) { return null; }
		}
		set {
			VerifyPair( key, value );
			this[ (K) key ] = (V) value;
		}
	}
	#endregion


	#region Key, Value collections
	public void CopyTo( KeyValuePair<K, V>[] array, int arrayIndex )
	{
		using ( var _ = sync.Read() )
			((ICollection<KeyValuePair<K, V>>) impl).CopyTo( array, arrayIndex );
	}

	void ICollection.CopyTo( Array array, int index )
	{
		using ( var _ = sync.Read() )
			((ICollection) impl).CopyTo( array, index );
	}

	public void CopyTo( K[] a, int i )
	{
		using ( var _ = sync.Read() )
			impl.Keys.CopyTo( a, i );
	}

	public KeyValuePair<K, V>[] ToArray()
	{
		using ( var _ = sync.Read() ) {
			var array = new KeyValuePair<K, V>[ impl.Count ];
			((ICollection<KeyValuePair<K, V>>) impl).CopyTo( array, 0 );
			return array;
		}
	}
	#endregion


	#region Enumeration
	/// <summary>
	/// Read without taking the lock.
	/// </summary>
	public int Count => impl.Count;
	bool ICollection<KeyValuePair<K, V>>.IsReadOnly => false;
	bool ICollection<K>.IsReadOnly => false;
	bool IDictionary.IsReadOnly => false;
	bool IDictionary.IsFixedSize => false;
	bool ICollection.IsSynchronized => true;
	object ICollection.SyncRoot => sync;
	/// <summary>
	/// The default enumerator has Kind.Entry. Enumerating through the non-generic IEnumerable
	/// therefore yields DictionaryEntry objects, while the typed Current yields KeyValuePair.
	/// </summary>
	public Enumerator GetEnumerator() => new Enumerator( this );

	IEnumerator<KeyValuePair<K, V>> IEnumerable<KeyValuePair<K, V>>.GetEnumerator()
		 => GetEnumerator();

	IEnumerator<K> IEnumerable<K>.GetEnumerator()
		 => new Enumerator( this, Enumerator.Kind.Key );

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	IDictionaryEnumerator IDictionary.GetEnumerator()
		 => new Enumerator( this, Enumerator.Kind.Entry );
	#endregion


	#region Keys and Values collections
	/// <summary>
	/// Lazy single instance without a lock. If keys is null, CompareExchange installs a new
	/// collection only if the field is still null and returns the previous value. A null result
	/// means this call won, so the final ?? reads the collection just stored. A thread that loses
	/// the race gets the winner's instance, and its own is dropped.
	/// </summary>
	public KeyCollection Keys
		 => keys
		  ?? Interlocked.CompareExchange( ref keys, new KeyCollection( this ), null )
		  ?? keys;

	public ValueCollection Values
		 => values
		  ?? Interlocked.CompareExchange( ref values, new ValueCollection( this ), null )
		  ?? values;

	ICollection<K> IDictionary<K, V>.Keys => Keys;
	ICollection<V> IDictionary<K, V>.Values => Values;
	ICollection IDictionary.Keys => Keys;
	ICollection IDictionary.Values => Values;

	/// <summary>
	/// The 'Get only', 'Get readonly' property contract states that Keys
	/// and Values always return the same value for the same object.
	/// </summary>
	public sealed class KeyCollection : ICollection<K>, IEnumerable, ICollection
	{
		private readonly SyncDict<K, V> dict;

		public KeyCollection( SyncDict<K, V> dict )
		{
			if ( dict == null ) ThrowNull( nameof( dict ) );
			this.dict = dict;
		}

		/// <summary>
		/// Adding a key stores it with default(V); Remove drops the whole entry.
		/// </summary>
		public void Add( K item ) => dict.Add( item );
		public void Clear() => dict.Clear();
		public bool Contains( K item ) => dict.Contains( item );
		public int Count => dict.Count;
		public bool Remove( K item ) => dict.Remove( item );

		public IEnumerator<K> GetEnumerator()
			 => new Enumerator( dict, Enumerator.Kind.Key );

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		bool ICollection<K>.IsReadOnly => false;
		bool ICollection.IsSynchronized => true;
		object ICollection.SyncRoot => dict.sync;

		public void CopyTo( K[] a, int i )
		{
			using ( var _ = dict.sync.Read() )
				dict.impl.Keys.CopyTo( a, i );
		}

		void ICollection.CopyTo( Array array, int index )
		{
			using ( var _ = dict.sync.Read() )
				((ICollection) dict.impl.Keys).CopyTo( array, index );
		}

		public K[] ToArray()
		{
			using ( var _ = dict.sync.Read() ) {
				var array = new K[ dict.impl.Count ];
				dict.impl.Keys.CopyTo( array, 0 );
				return array;
			}
		}
	}

	/// <summary>
	/// Read-only view of the values: Add, Clear and Remove throw NotSupportedException, and lookups
	/// and copies take the dictionary's read lock.
	/// </summary>
	public sealed class ValueCollection : ICollection<V>, IEnumerable, ICollection
	{
		private readonly SyncDict<K, V> dict;

		public ValueCollection( SyncDict<K, V> dict )
		{
			if ( dict == null ) ThrowNull( nameof( dict ) );
			this.dict = dict;
		}

		private static void Throw()
			 => throw new NotSupportedException( "ValueCollection is read-only." );

		void ICollection<V>.Add( V item ) => Throw();
		void ICollection<V>.Clear() => Throw();

		/// <summary>
		/// ContainsValue scans every entry, so the read lock is held for time linear in Count.
		/// </summary>
		public bool Contains( V item )
		{
			using ( var _ = dict.sync.Read() )
				return dict.impl.ContainsValue( item );
		}

		bool ICollection<V>.Remove( V item ) { Throw(); return false; }
		public int Count => dict.Count;
		public Enumerator GetEnumerator() => new Enumerator( dict );

		IEnumerator<V> IEnumerable<V>.GetEnumerator()
			 => GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		bool ICollection<V>.IsReadOnly => true;
		bool ICollection.IsSynchronized => true;
		object ICollection.SyncRoot => dict.sync;

		public void CopyTo( V[] a, int i )
		{
			using ( var _ = dict.sync.Read() )
				dict.impl.Values.CopyTo( a, i );
		}

		void ICollection.CopyTo( Array array, int index )
		{
			using ( var _ = dict.sync.Read() )
				((ICollection) dict.impl.Values).CopyTo( array, index );
		}

		public V[] ToArray()
		{
			using ( var _ = dict.sync.Read() ) {
				var array = new V[ dict.impl.Count ];
				dict.impl.Values.CopyTo( array, 0 );
				return array;
			}
		}

		/// <summary>
		/// Same state machine as the dictionary's Enumerator, but yields only values.
		/// </summary>
		public struct Enumerator : IEnumerator<V>, IDictionaryEnumerator
		{
			private readonly SyncDict<K, V> dict;
			private IEnumerator<KeyValuePair<K, V>> e;
			/// <summary>
			/// Same states as the dictionary Enumerator: -1 before start, 0 while running with the
			/// read lock held, 1 when finished.
			/// </summary>
			private sbyte i;

			public Enumerator( SyncDict<K, V> dict )
			{
				this.dict = dict; e = null; i = -1;
			}

			/// <summary>
			/// Releases the read lock only while the enumeration is running. Disposing before the
			/// start or after the end does nothing.
			/// </summary>
			public void Dispose()
			{
				if ( i != 0 ) return;
				i = 1; dict.sync.ExitReadLock();
			}

			public bool MoveNext()
			{
				if ( i != 0 ) {
					if ( i > 0 ) return false;
					dict.sync.EnterReadLock();
					e = dict.impl.GetEnumerator();
					i = 0;
				}
				if ( e.MoveNext() )
					return true;
				e = null;
				dict.sync.ExitReadLock();
				i = 1;
				return false;
			}

			public V Current => e.Current.Value;

			object IEnumerator.Current {
				get {
					if ( i != 0 ) ThrowInvOp( "Enumerator is out" );
					return ((IDictionaryEnumerator) e).Value;
				}
			}

			void IEnumerator.Reset() {
				if ( i == 0 ) e.Reset();
			}

			DictionaryEntry IDictionaryEnumerator.Entry
				=> ((IDictionaryEnumerator) e).Entry;

			object IDictionaryEnumerator.Key
				=> ((IDictionaryEnumerator) e).Key;

			object IDictionaryEnumerator.Value
				=> ((IDictionaryEnumerator) e).Value;
		}
	}
	#endregion


	#region Enumerator (thread safe with lock)
	/// <summary>
	/// Struct enumerator that yields KeyValuePair through the typed Current and keys through
	/// IEnumerator&lt;K&gt;. Its Kind decides what the non-generic Current returns.
	/// </summary>
	public struct Enumerator : IEnumerator<KeyValuePair<K, V>>, IEnumerator<K>, IDictionaryEnumerator
	{
		/// <summary>
		/// Pair makes the non-generic Current a boxed KeyValuePair, Entry a DictionaryEntry, and
		/// Key the boxed key.
		/// </summary>
		public enum Kind : byte { Pair, Entry, Key }
		private readonly SyncDict<K, V> dict;
		private IEnumerator<KeyValuePair<K, V>> e;
		private readonly Kind k;
		/// <summary>
		/// i is -1 before the first MoveNext, 0 while iterating with the read lock held, and 1 once
		/// finished. Only state 0 owns the lock, which is why Dispose and MoveNext release it only
		/// from there.
		/// </summary>
		private sbyte i;

		public Enumerator( SyncDict<K, V> dict ) : this( dict, Kind.Entry ) { }

		public Enumerator( SyncDict<K, V> dict, Kind kind )
		{
			this.dict = dict; e = null; k = kind; i = -1;
		}

		public void Dispose()
		{
			if ( i != 0 ) return;
			e = null; i = 1; dict.sync.ExitReadLock();
		}

		/// <summary>
		/// The first call takes the read lock and opens the dictionary's enumerator. Reaching the
		/// end releases the lock and moves to state 1, after which every call returns false without
		/// locking again. For an empty dictionary, the lock is taken and released within the first
		/// call.
		/// </summary>
		public bool MoveNext()
		{
			if ( i != 0 ) {
				if ( i > 0 ) return false;
				dict.sync.EnterReadLock();
				e = dict.impl.GetEnumerator();
				i = 0;
			}
			if ( e.MoveNext() )
				return true;
			e = null;
			dict.sync.ExitReadLock();
			i = 1;
			return false;
		}

		public KeyValuePair<K, V> Current => e.Current;
		K IEnumerator<K>.Current => e.Current.Key;

		object IEnumerator.Current {
			get {
				if ( i != 0 ) ThrowInvOp( "Enumerator is out" );
				switch ( k ) {
				default: return ((IEnumerator) e).Current;
				// The boxed Dictionary enumerator also implements IDictionaryEnumerator, which
				// supplies Entry, Key and Value.
				case Kind.Entry: return ((IDictionaryEnumerator) (object) e).Entry;
				case Kind.Key: return ((IDictionaryEnumerator) (object) e).Key;
				}
			}
		}

		/// <summary>
		/// Rewinds the inner enumerator only while running. Before the start or after the end it
		/// does nothing, and the lock state never changes.
		/// </summary>
		void IEnumerator.Reset() {
			if ( i == 0 ) e.Reset();
		}

		public DictionaryEntry Entry
			=> ((IDictionaryEnumerator) (object) e).Entry;

		object IDictionaryEnumerator.Key
			=> ((IDictionaryEnumerator) (object) e).Key;

		object IDictionaryEnumerator.Value
			=> ((IDictionaryEnumerator) (object) e).Value;
	}
#endregion


	#region Validation
	/// <summary>
	/// Unlike VerifyKey, a non-null key of the wrong type gives false instead of throwing; null
	/// throws in both.
	/// </summary>
	protected static bool IsCompatibleKey( object key )
	 {
		 if ( key == null )
			 ThrowNull( "key" );
		 return key is K;
	 }

	protected static void VerifyKey( object key )
	{
		if ( key == null )
			ThrowNull( "key" );
		if ( key is K )
			return;
		ThrowBadKey( key );
	}

	/// <summary>
	/// Accepts any V, and accepts null when V is a reference type or a Nullable. With V as int a
	/// null throws; with V as int? it passes.
	/// </summary>
	protected static void VerifyValue( object value )
	{
		if ( value is V )
			return;
		if ( value == null && ( !typeof( V ).IsValueType || Nullable.GetUnderlyingType( typeof( V ) ) != null ) )
			return;
		ThrowBadValue( value );
	}

	protected static void VerifyPair( object key, object value )
	{
		VerifyKey( key ); VerifyValue( value );
	}

	protected static void ThrowNull( string arg )
		=> throw new ArgumentNullException( arg );

	protected static void ThrowArgNotType( string arg, Type type, object value )
		=> throw new ArgumentException( string.Format(
			"Argument {0} is not of type {1}. ({0}={2})", arg, type, value ), arg );

	protected static void ThrowBadKey( object key )
		=> ThrowArgNotType( "key", typeof( K ), key );

	protected static void ThrowBadValue( object value )
		=> ThrowArgNotType( "value", typeof( V ), value );

	protected static void ThrowBadArray()
		=> throw new ArgumentException( "Invalid type of array", "array" );

	protected static void ThrowNegIdx( int idx )
		=> throw new ArgumentOutOfRangeException(
			"index", idx, "Value of index must not be negative" );

	/// <summary>
	/// The message gives the range from idx to n - 1 and the array bounds. With idx 3, n 5 and a
	/// zero-based array of length 4, it reads "Range (3..4) does not fit to array (0..3)".
	/// </summary>
	protected static void ThrowBadIdx( int idx, int n, Array a )
		=> throw new ArgumentOutOfRangeException( "index", idx, string.Format(
			"Range ({0}..{1}) does not fit to array ({2}..{3})",
			idx, n - 1, a.GetLowerBound( 0 ), a.GetUpperBound( 0 ) ) );

	protected static void ThrowInvOp( string msg )
		=> throw new InvalidOperationException( msg );

	#endregion
}
}
