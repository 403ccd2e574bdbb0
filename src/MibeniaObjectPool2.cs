using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps copies of prefabs for reuse. A copy is free while it is inactive, so an effect returns
/// itself to the pool by deactivating when it ends.
/// </summary>
public class MibeniaObjectPool2
{
    private Transform _parent;
    private Dictionary<GameObject, List<GameObject>> _pools = new Dictionary<GameObject, List<GameObject>>();

    /// <summary>
    /// parent holds the copies of pools added without a parent of their own; null keeps them at
    /// the scene root.
    /// </summary>
    public MibeniaObjectPool2(Transform parent)
    {
        _parent = parent;
    }

    /// <summary>
    /// Makes count inactive copies of prefab under parent.
    /// </summary>
    public void addNewPool(GameObject prefab, Transform parent, int count)
    {
        List<GameObject> pool;
        if (!_pools.TryGetValue(prefab, out pool))
        {
            pool = new List<GameObject>();
            _pools.Add(prefab, pool);
        }

        Transform holder = parent != null ? parent : _parent;
        for (int i = 0; i < count; i++)
        {
            pool.Add(NewCopy(prefab, holder));
        }
    }

    /// <summary>
    /// Places a free copy of prefab and sets it active or not. When every copy is in use, the
    /// pool grows by one.
    /// </summary>
    public GameObject getObject(GameObject prefab, Vector3 position, Quaternion rotation, bool active)
    {
        List<GameObject> pool = _pools[prefab];
        GameObject obj = pool.Find(o => !o.activeSelf);
        if (obj == null)
        {
            obj = NewCopy(prefab, pool.Count > 0 ? pool[0].transform.parent : _parent);
            pool.Add(obj);
        }

        obj.transform.position = position;
        obj.transform.rotation = rotation;
        obj.SetActive(active);
        return obj;
    }

    private GameObject NewCopy(GameObject prefab, Transform parent)
    {
        GameObject obj = Object.Instantiate(prefab);
        obj.SetActive(false);
        if (parent != null)
        {
            obj.transform.SetParent(parent, false);
        }
        return obj;
    }
}
