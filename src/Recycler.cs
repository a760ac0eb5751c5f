/*
 * Keeps one prefab and its component type, and passes the prefab to ObjectPool.CreatePool;
 * RecycleAllChildren does nothing until Init has stored a prefab.
 */
using UnityEngine;
using System;

public class Recycler : MonoBehaviour
{
	Type _type;
	PooledMonoBehaviour _prefab;


	public void Init<T>( T newPrefab ) where T:PooledMonoBehaviour
	{
		if( newPrefab != null ) {
			_type = typeof(T);
			_prefab = newPrefab;
			ObjectPool.CreatePool<T>( newPrefab );
		}
		else {
			Debug.LogWarning( "Trying to pipe a null prefab into Recycler!", gameObject );
		}
	}

	public void RecycleAllChildren()
	{
		if( _prefab == null ) {
			return;
		}

		// Walks children from the last index down to 0.
		for( int i = transform.childCount; i > 0; --i ) {
			Transform t = transform.GetChild( i-1 );
			PooledMonoBehaviour p = t.GetComponent( _type ) as PooledMonoBehaviour;
			p.Recycle();
		}
	}
}
