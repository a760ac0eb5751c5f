using UnityEngine;

public class PooledMonoBehaviour : MonoBehaviour
{
	// Called when a fresh instance is created from the prefab
	public virtual void OnInstantiate() { }

	// Called every time it's spawned, after OnInstantiate on a fresh instance
	public virtual void OnSpawn() { }

	// Called when someone calls ResourceEntry.DespawnInstance 
	public virtual void OnRecycle() { }
}
