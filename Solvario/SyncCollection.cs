/*
 * Wraps a list in a reader-writer lock. Each read operation holds the read lock for its own
 * duration. Lock, ReadLock and WriteLock hand out guards, so callers can keep the lock across
 * several calls. SyncList fixes the element type to object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Solvario {
#region SyncList
public class SyncList : SyncList<object> { }
#endregion


public class SyncListBase<T>
{
	protected readonly FireList<T> list = new FireList<T>();
	protected readonly RWLock sync = new RWLock();

	public RWLock.UpgradeableGuard Lock()
		{ return sync.Upgradeable(); }
	public RWLock.ReadGuard ReadLock()
		{ return sync.Read(); }
	public RWLock.WriteGuard WriteLock()
		{ return sync.Write(); }

	#region Operations
	public int IndexOf( T item )
	{
		using ( sync.Read() )
			return list.IndexOf( item );
	}

	public T this[ int index ] {
		get {
			using ( sync.Read() )
				return list[ index ];
		}
	}

	public bool Contains( T item )
	{
		using ( sync.Read() )
			return list.Contains( item );
	}

	public void CopyTo( T[] array, int arrayIndex )
	{
		using ( sync.Read() )
			list.CopyTo( array, arrayIndex );
	}

	public void CopyTo( Array array, int index )
	{
		using ( sync.Read() )
			list.CopyTo( array, index );
	}

	public int Count => list.Count;

	/// <summary>
	/// The read lock stays held while the caller iterates. It is released when the loop finishes or
	/// the enumerator is disposed.
	/// </summary>
	public IEnumerator<T> GetEnumerator()
	{
		using ( sync.Read() ) {
			foreach ( var item in list )
				yield return item;
		}
	}

	/// <summary>
	/// null passes only when T is a reference type.
	/// </summary>
	protected static bool IsGood( object item )
		 => (item == null && !typeof( T ).IsValueType)
		 || item is T;

	protected static void Verify( object item )
	{
		if ( !IsGood( item ) )
			throw new ArgumentException( "Wrong type", "item" );
	}
	#endregion
}
}
