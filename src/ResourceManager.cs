/*
 * Loads prefabs by name from Resources, or takes them ready-made, and pools their instances so a
 * spawn reuses a despawned object before instantiating a new one. ResourceManager is a lazily
 * created singleton holding one ResourceEntry per name, and each entry holds its prefab, its
 * active instances and its inactive recycled ones. Spawn and Despawn find the entry by name and
 * keep a per-name spawn counter, and a name that is unknown or fails to load falls back to the
 * junk widget's entry. A change of active scene unloads every entry, destroys their objects and
 * starts Resources.UnloadUnusedAssets, which IsUnloading polls.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;


/// <summary>
/// One named prefab and its pool: a spawned instance is kept in instances while active and in
/// recycled while inactive.
/// </summary>
public class ResourceEntry
{
	public UnityEngine.Object prefab;
	/// <summary>
	/// True for prefabs loaded through Resources, false for ones given through ResourceManager.Add,
	/// which UnloadAll destroys instead of just dropping.
	/// </summary>
	public bool isResource;

	public string assetPath = string.Empty;
	public string assetName = string.Empty;
	/// <summary>
	/// Group name matched by ResourceManager.Unload(pool) and DespawnPool; an empty pool is matched
	/// by every such call.
	/// </summary>
	public string pool      = string.Empty;
	
	// Unity resource.Load
	public ResourceEntry( string _pool )
	{
		pool = _pool;
	}

	public bool IsLoaded()
	{
		return (prefab != null);
	}

	public bool LoadAsset( string spawnable, string dir )
	{
		isResource = true;

		assetName = spawnable;
		// Resources paths use forward slashes, e.g. spawnable "Gear" in dir "Spawnable" loads
		// "Spawnable/Gear".
		assetPath = dir + "/" + assetName;
		
		// Resources.Load returns null when nothing is at the path, which IsLoaded then reports as
		// false.
		prefab = Resources.Load( assetPath );
		return IsLoaded();
	}

	public bool LoadAsset<T>( string spawnable, string dir ) where T:UnityEngine.Object
	{
		isResource = true;

		assetName = spawnable;
		assetPath = dir + "/" + assetName;

		// The typed overload also returns null when the asset at the path is not a T.
		prefab = Resources.Load<T>( assetPath );
		return IsLoaded();
	}


	public List<PooledMonoBehaviour> instances = new List<PooledMonoBehaviour>();
	public List<PooledMonoBehaviour> recycled  = new List<PooledMonoBehaviour>();

	// Unity instantiate!
	public GameObject SpawnInstance( Vector3 position )
	{
		if( !IsLoaded() ) {
			return null;
		}

		GameObject go = null;
		PooledMonoBehaviour comp = null;

		// Recycled objects are reused oldest first from index 0; only their position is reset, and
		// rotation and other state keep what they had when despawned unless OnSpawn resets them.
		if( recycled.Count > 0 ) {
			comp = recycled[0];
			go = comp.gameObject;

			recycled.RemoveAt( 0 );
	
			go.transform.position = position;
		}
		else {
			// The prefab must carry a PooledMonoBehaviour on its root, otherwise comp is null and
			// the OnInstantiate call throws.
			go = GameObject.Instantiate( prefab, position, Quaternion.identity ) as GameObject;
			comp = go.GetComponent<PooledMonoBehaviour>();
			comp.OnInstantiate();
		}

		// OnSpawn runs on every spawn, fresh or reused, and before the object is activated.
		comp.OnSpawn();

		go.SetActive( true );

		instances.Add( comp );
		return go;
	}

	public void DespawnInstance( PooledMonoBehaviour inst )
	{
		if( inst == null ) {
			return;
		}

		// Remove returns false for an instance this entry does not track, so despawning twice or
		// through the wrong entry does nothing.
		if( instances.Remove( inst ) ) {
			recycled.Add( inst );

			// OnRecycle runs while the object is still active; it then stays inactive until the
			// next SpawnInstance picks it.
			inst.OnRecycle();
			inst.gameObject.SetActive( false );
		}
	}

	public void UnloadAll()
	{
		while( recycled.Count > 0 ) {
			// Unity's null check is false for objects already destroyed elsewhere, so those are
			// only dropped from the list.
			if( recycled[0] ) {
				GameObject.Destroy( recycled[0].gameObject );
			}

			recycled.RemoveAt( 0 );
		}

		while( instances.Count > 0 ) {
			if( instances[0] ) {	
				GameObject.Destroy( instances[0].gameObject );
			}

			instances.RemoveAt( 0 );
		}

		Debug.Log( "UnloadAll called on "+((isResource) ? assetPath : "[GENERATED PREFAB]") + "!  prefab:("+((prefab == null ) ? "NULL" : prefab.ToString()) + ")" );
		// Resources assets are only dereferenced and left to Resources.UnloadUnusedAssets; added
		// prefabs are destroyed outright.
		if( IsLoaded() ) {
			if( isResource ) {
				prefab = null;
			}
			else {
				GameObject.Destroy( prefab );
			}
		}

		assetPath = string.Empty;
	}
}


public class ResourceManager
{
	/// <summary>
	/// Keyed by the resource name alone, so the same name in two directories can be loaded only
	/// once.
	/// </summary>
	Dictionary<string, ResourceEntry> loadedResources = new Dictionary<string, ResourceEntry>();
	/// <summary>
	/// Per-name spawn counts raised by Spawn and lowered by Despawn; cleared by
	/// ResetSpawnedWidgetsCounter and Unload().
	/// </summary>
	Dictionary<string, int> spawnedWidgets = new Dictionary<string, int>();

	// Constructor
	public ResourceManager()
	{
		// Every active-scene change unloads all entries, so each scene must load its resources
		// again after the switch.
		SceneManager.activeSceneChanged += OnSceneReset;
	}

	// Singleton
	protected static ResourceManager _instance = null;
	/// <summary>
	/// Created on first use, and with it the scene-change subscription.
	/// </summary>
	public static ResourceManager Get()
	{
		if( _instance == null ) {
			_instance = new ResourceManager();
		}

		return _instance;
	}

	public void OnSceneReset( Scene from, Scene to )
	{
		Unload();
	}

	public int NumWidgetsSpawned()
	{
		int numSpawned = 0;
		foreach( var item in spawnedWidgets ) {
			numSpawned += item.Value;
		}

		return numSpawned;
	}

	/// <summary>
	/// A name passed twice is counted twice: with "A" at 3, ("A","A") gives 6; unknown names add
	/// nothing.
	/// </summary>
	public int NumWidgetsSpawnedOfName( params string[] spawnables )
	{
		int numSpawned = 0;
		for( int i = 0; i < spawnables.Length; ++i ) {
			if( spawnedWidgets.ContainsKey( spawnables[i] ) ) {
				numSpawned += spawnedWidgets[ spawnables[i] ];
			}
		}

		return numSpawned;
	}

	/// <summary>
	/// True as soon as one listed name has a positive count.
	/// </summary>
	public bool HasWidgetsSpawnedOfName( params string[] spawnables )
	{
		for( int i = 0; i < spawnables.Length; ++i ) {
			if( spawnedWidgets.ContainsKey( spawnables[i] ) && spawnedWidgets[ spawnables[i] ] > 0 ) {
				return true;
			}
		}

		return false;
	}

	public void ResetSpawnedWidgetsCounter()
	{
		spawnedWidgets.Clear();
	}

	protected AsyncOperation unloadOp;
	/// <summary>
	/// Polls the operation started by the last Unload, dropping it once done so later calls return
	/// false without asking it again.
	/// </summary>
	public bool IsUnloading()
	{
		if( unloadOp != null ) {
			if( unloadOp.isDone ) {
				unloadOp = null;
			}
			else {
				return true;
			}
		}

		return false;
	}

	public bool Load( string resName, string dir )
	{
		return Load( resName, dir, string.Empty );
	}
	/// <summary>
	/// Returns false without reloading when the name is already present, and adds nothing when the
	/// asset is missing or loading throws.
	/// </summary>
	public bool Load( string resName, string dir, string pool )
	{
		if( !loadedResources.ContainsKey( resName ) ) {
			try {
				ResourceEntry entry = new ResourceEntry( pool );
				if( entry.LoadAsset( resName, dir ) ) {
					loadedResources.Add( resName, entry );
					return true;
				}
			}
			catch( System.Exception e ) {
				Debug.LogWarning( "Unable to load resource at path "+dir+"/"+resName+"!  Reason: [" + e.ToString() + "]" );
			}
		}

		return false;
	}

	public bool Load<T>( string resName, string dir, string pool ) where T:UnityEngine.Object
	{
		if( !loadedResources.ContainsKey( resName ) ) {
			try {
				ResourceEntry entry = new ResourceEntry( pool );
				if( entry.LoadAsset<T>( resName, dir ) ) {
					loadedResources.Add( resName, entry );
					return true;
				}
			}
			catch( System.Exception e ) {
				Debug.LogWarning( "Unable to load resource at path "+dir+"/"+resName+"!  Reason: [" + e.ToString() + "]" );
			}
		}

		return false;
	}

	/// <summary>
	/// Registers an object that did not come through Resources; isResource stays false, so
	/// UnloadAll destroys obj itself.
	/// </summary>
	public bool Add( string resName, string pool, UnityEngine.Object obj )
	{
		if( !loadedResources.ContainsKey( resName ) ) {
			ResourceEntry entry = new ResourceEntry( pool );
			entry.assetName = resName;
			entry.prefab = obj;

			loadedResources.Add( resName, entry );
			return true;
		}
		
		return false;
	}
	public void Unload()
	{
		foreach( var kvp in loadedResources ) {
			kvp.Value.UnloadAll();
		}

		loadedResources.Clear();
		// Unlike Unload(pool), this also resets every spawn count.
		spawnedWidgets.Clear();
		unloadOp = Resources.UnloadUnusedAssets();
	}

	public void Unload( string pool )
	{
		// Keys are gathered first because the dictionary cannot be changed while it is enumerated.
		List<string> unloadedResources = new List<string>();
		foreach( var kvp in loadedResources ) {
			// Entries with no pool are unloaded by every pool-specific call as well.
			if( kvp.Value.pool.Equals(pool) || string.IsNullOrEmpty( kvp.Value.pool )) {
				if( string.IsNullOrEmpty( kvp.Value.pool ) ) {
					Debug.LogWarning( "No pool assigned to "+kvp.Value.assetName + " so just killing it now."  );
				}

				kvp.Value.UnloadAll();
				unloadedResources.Add( kvp.Key );
			}
		}


		foreach( var item in unloadedResources ) {
			loadedResources.Remove( item );
		}
		
		unloadOp = Resources.UnloadUnusedAssets();
	}

	public void DespawnPool( string pool )
	{
		foreach( var kvp in loadedResources ) {
			if( kvp.Value.pool.Equals(pool) || string.IsNullOrEmpty( kvp.Value.pool ) ) {
				if( string.IsNullOrEmpty( kvp.Value.pool ) ) {
					Debug.LogWarning( "No pool assigned to "+kvp.Value.assetName + " so just despawning pool now."  );
				}

				// A copy is walked because DespawnInstance removes each instance from
				// entry.instances; spawn counts are left unchanged.
				List<PooledMonoBehaviour> listOfInstances = new List<PooledMonoBehaviour>();
				for( int i = 0; i < kvp.Value.instances.Count; ++i ) {
					listOfInstances.Add( kvp.Value.instances[i] );
				}

				while( listOfInstances.Count > 0 ) {
					kvp.Value.DespawnInstance( listOfInstances[0] );
					listOfInstances.RemoveAt( 0 );
				}
			}
		}

	}


	/// <summary>
	/// Returns null when the name is unknown, not loaded, or its prefab is not a T.
	/// </summary>
	public T FindPrefab<T>( string spawnable ) where T:UnityEngine.Object
	{
		if( loadedResources.ContainsKey( spawnable ) ) {
			ResourceEntry entry = loadedResources[spawnable];
			if( entry.IsLoaded() ) {
				return entry.prefab as T;
			}
			else {
				Debug.LogWarning( "ResourceEntry " + spawnable + " not loaded!  Skipping...", null );
			}
		}
		else {
			Debug.LogWarning( "ResourceEntry " + spawnable + " not part of this level!  Skipping...", null );
		}

		return null;
	}

	/// <summary>
	/// Spawns the junk widget at pos through Spawn, so it is counted under the junk name, then
	/// marks it as junk, plays its bad-job effect and shocks the logic cell under pos.
	/// </summary>
	public GameObject SpawnJunk( Vector3 pos )
	{
		// Screenshake whenever a piece of junk is placed
		Screenshake.ShakeMain(Screenshake.ShakeDir.RAND, 0.25f, 0.01f);

		// This feels like a hack, but we just can't do a better check right now.
		if( GameStateManager.Get(false) != null ) {
			GameStateManager.Get(false).TriggerOnJunkMade();
		}
		
		GameObject go = Spawn( GameStateManager.Get(false).JunkWidget, pos );
		if( GameStateManager.Get(false) != null ) {
			GameStateManager.Get(false).InformHiroOfJunk(go);

			if (LevelBuilder.Get() != null)
			{
				LogicCell cell = LevelBuilder.Get().GetCellAtPos( pos );

				if (cell != null)
				{
					cell.TriggerMistakeShockwave(5.0f);
				}
			}

			Widget w = go.GetComponent<Widget>();
			if( w != null ) {
				w.IsJunk = true;		// Mark it as Junk!

				if (w.badJobFx != null)
				{
					w.badJobFx.Play();
				}
			}
			else
			{
				GameStateManager.LogError("Couldn't find Widget attached to new Junk, " + go.ToString()+"!", go);
			}

			Screenshake.ShakeMain(Screenshake.ShakeDir.RAND, 0.25f, 0.01f);
		}

		return go;
	}

    public GameObject Spawn( string spawnable, Vector3 pos )
	{
		// Nothing is spawned or counted in preview mode; SpawnInPreviewMode covers that mode.
		if( GameStateManager.Get(false).IsInPreviewMode ) {
			return null;
		}

		if( loadedResources.ContainsKey( spawnable ) ) {
			ResourceEntry entry = loadedResources[spawnable];
			if( !entry.IsLoaded() ) {
				Debug.LogWarning( "Calling spawn on "+ spawnable +", but it's not loaded yet!  Let me just do that for you...");

				// An entry whose prefab was dropped is reloaded from the "Spawnable" folder; if
				// that fails, the junk entry stands in.
				if( !entry.LoadAsset( spawnable, "Spawnable" ) ) {
					Debug.LogError("Oh shit!  I couldn't load "+ spawnable +", THAT'S why it wasn't loaded yet!  Spawning JUNK!");
					entry = loadedResources[	GameStateManager.Get(false).JunkWidget];
				}
			}


			// The count goes under the requested name even when the junk entry stands in; the
			// unknown-name path below is not counted.
			if( spawnedWidgets.ContainsKey( spawnable ) ) {
				spawnedWidgets[ spawnable ]++;
			}
			else {
				spawnedWidgets.Add( spawnable, 1 );
			}
			return entry.SpawnInstance( pos );
		}

		Debug.LogError("Spawnable element " + spawnable + " not found in ResourceManager.  Spawning JUNK");
		return loadedResources[	GameStateManager.Get(false).JunkWidget].SpawnInstance( pos );
	}

	/// <summary>
	/// Mirror of Spawn for preview mode only, and it leaves spawnedWidgets unchanged.
	/// </summary>
	public GameObject SpawnInPreviewMode( string spawnable, Vector3 pos )
	{
		if( !GameStateManager.Get(false).IsInPreviewMode ) {
			return null;
		}

		if( loadedResources.ContainsKey( spawnable ) ) {
			ResourceEntry entry = loadedResources[spawnable];
			if( !entry.IsLoaded() ) {
				Debug.LogWarning( "Calling spawn on "+ spawnable +", but it's not loaded yet!  Let me just do that for you...");

				if( !entry.LoadAsset( spawnable, "Spawnable" ) ) {
					GameStateManager.LogError("Oh shit!  I couldn't load "+ spawnable +", THAT'S why it wasn't loaded yet!  Spawning JUNK!");
					entry = loadedResources[	GameStateManager.Get(false).JunkWidget];
				}
			}


			return entry.SpawnInstance( pos );
		}

		GameStateManager.LogError("Spawnable element " + spawnable + " not found in ResourceManager.  Spawning JUNK");
		return loadedResources[	GameStateManager.Get(false).JunkWidget].SpawnInstance( pos );
	}


	public void Despawn( string spawnable, PooledMonoBehaviour comp )
	{
		try {
			// An unknown name throws KeyNotFoundException here, caught below.
			ResourceEntry entry = loadedResources[spawnable];
			if( !entry.IsLoaded() ) {
				Debug.LogWarning( "Calling despawn on "+spawnable + ", but it's not loaded yet!  Ignoring...");
				return; // Cannot despawn something not spawned
			}

			entry.DespawnInstance( comp );
			// The count is lowered whether or not DespawnInstance found comp among the active
			// instances.
			if( spawnedWidgets.ContainsKey( spawnable ) ) {
				spawnedWidgets[ spawnable ]--;
			}
			else {
				Debug.LogWarning( "Trying to remove spawnable " + spawnable + ", which has not been spawned.  Ignoring...");
			}
		}
		catch( System.Collections.Generic.KeyNotFoundException ) {
			Debug.LogError( "Couldn't despawn \"" + spawnable + "\" for go [" + comp.name + "]", comp );
		}
	}
}
