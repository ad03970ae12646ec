/*
 * Reuses instantiated prefabs for each resource path. Allocate takes an object from that path's
 * CacheObjectList, or loads and instantiates the prefab and attaches a PoolController bound to the
 * path and cache. Free hands the object back to its PoolController, which returns it to the cache
 * either now or after a delay. PreAllocate fills a cache ahead of use, and callers reach the pool
 * through a single static instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResourceObjectPool : ObjectPool
{
    public ResourceObjectPool() : base()
    {
    }
    protected override void OnStart()
    {
        base.OnStart();
        // Pooled objects are kept under a child named resource of the global pool node, which is
        // created if it is absent.
        pool_node = GlobalManager.pool_node.CheckCreateChildObject("resource");
    }


    static ResourceObjectPool _instance;
    void Awake()
    {
        // The instance is whichever pool ran Awake last; it stays null until one has.
        _instance = this;
    }
    public static ResourceObjectPool instance
    {
        get
        {
            return _instance;
        }
    }
	public void PreAllocate(string path, int count)
	{
        CacheObjectList cache = __GetOrCreateCache(path);
		// count is a target total, not an amount to add: with 3 cached and count 10, 7 new objects
		// are made; with 12 cached, nothing happens.
		count -= cache.cache_size;
		if(count <= 0)
			return;
		GameObject prefab = ResourceManager.Load<GameObject>(path);
		if(!prefab)
			return;

		for(int i = 0; i < count; i++)
		{
			GameObject go = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			PoolController pc = go.CheckAddComponent<PoolController>();
			pc.Init(path, cache);
			// Freeing each fresh instance right away is what puts it into the cache.
			pc.Free();
		}
	}
	
    List<GameObject> m_tempList = new List<GameObject>();

	/// <summary>
	/// 分配一个目标对象
	/// </summary>
	/// <param name="parent"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public GameObject Allocate(GameObject parent, string path)
	{
		return Allocate(parent, path, Vector3.zero, Quaternion.identity);
	}

    public GameObject Allocate(GameObject parent, string path, Vector3 pos, Quaternion orient)
    {
        GameObject go = null;
        CacheObjectList cache = __GetOrCreateCache(path);

        go = cache.Allocate(parent, pos, orient);
        if (go == null)
        {
            GameObject prefab = ResourceManager.Load<GameObject>(path);
            if (!prefab)
            {
                Debug.LogError("fail to find prefab " + path);
                return null;
            }

            go = GameObject.Instantiate(prefab, pos, orient) as GameObject;
            PoolController pc = go.CheckAddComponent<PoolController>();
            pc.Init(path, cache);
        }

        if (parent != null)
        {
            // The flag is true only when the default position and rotation were asked for.
            go.SetParent(parent, pos == Vector3.zero && orient == Quaternion.identity);
        }
		return go;
	}

    public void Free(GameObject go)
    {
        Free(go, 0.0f);
    }
	
	public void Free(GameObject go, float delay)
	{
		PoolController pc = go.GetComponent<PoolController>();
		// Objects with no PoolController cannot be returned to a cache, so they are logged and
		// destroyed after the same delay.
		if(pc == null)
		{
			Debug.LogError("game object not allocated by resource pool");
			GameObject.Destroy(go, delay);
			return;
		}
        if (delay == 0.0f)
            pc.Free();
        else
            pc.DelayFree(delay);
	}

    [ContextMenu("Test")]
    void __Test()
    {
        StartCoroutine(Test());
    }
	public override IEnumerator Test()
	{
        string path = "bahamute/bahamute_1_attack_1";
        CacheObjectList cache = __GetOrCreateCache(path);

        UnloadUnusedObjects(true);
        GlobalManager.Assert(cache.cache_size == 0);
		List<GameObject> l = new List<GameObject>();
        int times = 10;
		for(int i = 0;i < times;i++)
		{
			GameObject go = Allocate(null, path);
            GlobalManager.Assert(go);
			l.Add(go);
		}
        foreach (GameObject o in l)
            Free(o);
		l.Clear();

        GlobalManager.Assert(cache.cache_size == times);
        UnloadUnusedObjects(true);
        GlobalManager.Assert(cache.cache_size == 0);
		yield break;
	}
}
