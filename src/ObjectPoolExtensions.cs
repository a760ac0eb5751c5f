/*
 * Extension methods that let a PooledMonoBehaviour prefab or instance call the static ObjectPool
 * directly, with each method forwarding its arguments unchanged.
 */
using UnityEngine;

public static class ObjectPoolExtensions
{
    public static void CreatePool<T>(this T prefab) where T : PooledMonoBehaviour
    {
        ObjectPool.CreatePool<T>(prefab);
    }

    public static void RemovePool<T>(this T prefab) where T : PooledMonoBehaviour
    {
        ObjectPool.RemovePool<T>(prefab);
    }

    public static T Spawn<T>(this T prefab, Vector3 position, Quaternion rotation) where T : PooledMonoBehaviour
    {
        return ObjectPool.Spawn<T>(prefab, position, rotation);
    }

    /// <summary>
    /// A missing rotation defaults to the identity rotation.
    /// </summary>
    public static T Spawn<T>(this T prefab, Vector3 position) where T : PooledMonoBehaviour
    {
        return ObjectPool.Spawn<T>(prefab, position, Quaternion.identity);
    }

    /// <summary>
    /// Spawns at the world origin with the identity rotation.
    /// </summary>
    public static T Spawn<T>(this T prefab) where T : PooledMonoBehaviour
    {
        return ObjectPool.Spawn<T>(prefab, Vector3.zero, Quaternion.identity);
    }

    public static void Recycle<T>(this T obj) where T : PooledMonoBehaviour
    {
        ObjectPool.Recycle<T>(obj);
    }

    /// <summary>
    /// Count has no this modifier, so it is called as ObjectPoolExtensions.Count(prefab) rather
    /// than on the prefab.
    /// </summary>
    public static int Count<T>(T prefab) where T : PooledMonoBehaviour
    {
        return ObjectPool.Count<T>(prefab);
    }
}
