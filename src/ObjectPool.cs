using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pools of PooledMonoBehaviour instances keyed by their prefab. Recycled instances are switched
/// off and parked under one root until a Spawn of the same prefab takes them back.
/// </summary>
public static class ObjectPool
{
    static Dictionary<PooledMonoBehaviour, List<PooledMonoBehaviour>> pooledObjects = new Dictionary<PooledMonoBehaviour, List<PooledMonoBehaviour>>();
    static Dictionary<PooledMonoBehaviour, PooledMonoBehaviour> spawnedObjects = new Dictionary<PooledMonoBehaviour, PooledMonoBehaviour>();
    static GameObject root;

    static Transform Root
    {
        get
        {
            if (root == null)
            {
                root = new GameObject("ObjectPool");
            }
            return root.transform;
        }
    }

    public static void CreatePool<T>(T prefab) where T : PooledMonoBehaviour
    {
        if (prefab != null && !pooledObjects.ContainsKey(prefab))
        {
            pooledObjects.Add(prefab, new List<PooledMonoBehaviour>());
        }
    }

    public static bool HasPool<T>(T prefab) where T : PooledMonoBehaviour
    {
        return prefab != null && pooledObjects.ContainsKey(prefab);
    }

    /// <summary>
    /// Destroys the parked instances; spawned ones are destroyed when they are recycled.
    /// </summary>
    public static void RemovePool<T>(T prefab) where T : PooledMonoBehaviour
    {
        List<PooledMonoBehaviour> list;
        if (prefab != null && pooledObjects.TryGetValue(prefab, out list))
        {
            foreach (PooledMonoBehaviour obj in list)
            {
                if (obj != null)
                {
                    Object.Destroy(obj.gameObject);
                }
            }
            pooledObjects.Remove(prefab);
        }
    }

    public static T Spawn<T>(T prefab) where T : PooledMonoBehaviour
    {
        return Spawn<T>(prefab, Vector3.zero, Quaternion.identity);
    }

    public static T Spawn<T>(T prefab, Vector3 position) where T : PooledMonoBehaviour
    {
        return Spawn<T>(prefab, position, Quaternion.identity);
    }

    public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation) where T : PooledMonoBehaviour
    {
        if (prefab == null)
        {
            return null;
        }
        CreatePool<T>(prefab);

        List<PooledMonoBehaviour> list = pooledObjects[prefab];
        T obj = null;
        // Parked instances destroyed since (a scene change) are dropped.
        while (obj == null && list.Count > 0)
        {
            obj = (T)list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
        }

        if (obj != null)
        {
            obj.transform.SetParent(null);
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            obj.gameObject.SetActive(true);
        }
        else
        {
            obj = Object.Instantiate<T>(prefab, position, rotation);
            obj.gameObject.SetActive(true);
            obj.OnInstantiate();
        }
        spawnedObjects[obj] = prefab;
        obj.OnSpawn();
        return obj;
    }

    /// <summary>
    /// Takes an instance back into its pool; an instance that came from no pool is destroyed.
    /// Recycling twice, or an instance already switched off, is harmless.
    /// </summary>
    public static void Recycle<T>(T obj) where T : PooledMonoBehaviour
    {
        if (obj == null)
        {
            return;
        }

        PooledMonoBehaviour prefab;
        if (spawnedObjects.TryGetValue(obj, out prefab))
        {
            spawnedObjects.Remove(obj);
            obj.OnRecycle();
            obj.gameObject.SetActive(false);
            obj.transform.SetParent(Root, false);
            if (!pooledObjects.ContainsKey(prefab))
            {
                Object.Destroy(obj.gameObject);
                return;
            }
            pooledObjects[prefab].Add(obj);
        }
        else if (!IsParked(obj))
        {
            Object.Destroy(obj.gameObject);
        }
    }

    /// <summary>
    /// Instances of the prefab that are out in the scene.
    /// </summary>
    public static int Count<T>(T prefab) where T : PooledMonoBehaviour
    {
        int count = 0;
        foreach (KeyValuePair<PooledMonoBehaviour, PooledMonoBehaviour> pair in spawnedObjects)
        {
            if (pair.Value == prefab && pair.Key != null)
            {
                ++count;
            }
        }
        return count;
    }

    static bool IsParked(PooledMonoBehaviour obj)
    {
        foreach (List<PooledMonoBehaviour> list in pooledObjects.Values)
        {
            if (list.Contains(obj))
            {
                return true;
            }
        }
        return false;
    }
}
