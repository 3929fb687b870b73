using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps deactivated copies of prefabs and hands them out again instead of making new ones.
/// </summary>
public class PoolManager : MonoBehaviour
{
    private static PoolManager instance;

    private readonly Dictionary<GameObject, Queue<GameObject>> pools = new Dictionary<GameObject, Queue<GameObject>>();
    private readonly Dictionary<GameObject, Queue<GameObject>> poolOfCopy = new Dictionary<GameObject, Queue<GameObject>>();

    /// <summary>
    /// The one in the scene, made on first use when there is none.
    /// </summary>
    public static PoolManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<PoolManager>();
            }

            if (instance == null)
            {
                instance = new GameObject(nameof(PoolManager)).AddComponent<PoolManager>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Makes size copies of the prefab; a prefab that already has a pool gets no second one.
    /// </summary>
    public static void CreatePool(GameObject prefab, int size)
    {
        if (Instance.pools.ContainsKey(prefab))
        {
            return;
        }

        var pool = Instance.GetPool(prefab);
        for (int i = 0; i < size; i++)
        {
            pool.Enqueue(Instance.MakeCopy(prefab, pool));
        }
    }

    public static GameObject GetObject(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return Instance.HandOut(prefab, position);
    }

    public static GameObject GetObject(GameObject prefab)
    {
        return Instance.HandOut(prefab, null);
    }

    public void ReturnObjectToQueue(GameObject go)
    {
        go.SetActive(false);
        if (poolOfCopy.TryGetValue(go, out var pool))
        {
            pool.Enqueue(go);
        }
    }

    /// <summary>
    /// A free copy, or a new one when none is free, activated and re-initialised.
    /// </summary>
    private GameObject HandOut(GameObject prefab, Vector3? position)
    {
        var pool = GetPool(prefab);
        var go = pool.Count > 0 ? pool.Dequeue() : MakeCopy(prefab, pool);
        if (position != null)
        {
            go.transform.position = position.Value;
        }

        go.SetActive(true);
        foreach (var poolObject in go.GetComponents<PoolObject>())
        {
            poolObject.Reactivated();
        }

        return go;
    }

    private Queue<GameObject> GetPool(GameObject prefab)
    {
        if (!pools.TryGetValue(prefab, out var pool))
        {
            pool = pools[prefab] = new Queue<GameObject>();
        }

        return pool;
    }

    /// <summary>
    /// Each copy is deactivated once before its first use.
    /// </summary>
    private GameObject MakeCopy(GameObject prefab, Queue<GameObject> pool)
    {
        var go = Instantiate(prefab);
        go.SetActive(false);
        poolOfCopy[go] = pool;
        return go;
    }
}
