/*
 * Pools objects that a caller-supplied factory creates on demand, keyed by a type string, through
 * the instance registered in Awake. Allocate tries that type's cache first. On a miss it falls
 * back to create_f and tags the new object with a PoolController tied to the cache, so a later
 * Free returns it there.
 */
using UnityEngine;
using System.Collections.Generic;

public class EmptyObjectPool : ObjectPool
{
    private static EmptyObjectPool _instance;
    void Awake()
    {
        _instance = this;
    }

    Dictionary<string, CacheObjectList> m_pools = new Dictionary<string, CacheObjectList>();

    protected override void OnStart()
    {
        base.OnStart();
        // This must run before any Allocate, since each cache takes this node when it is first
        // created.
        pool_node = GlobalManager.pool_node.CheckCreateChildObject("empty");
    }

	public static EmptyObjectPool instance
	{
		get
		{
			return _instance;
		}
	}

    public GameObject Allocate(GameObject parent, string type, Vector3 pos, Quaternion orient, ObjectCreateCallback create_f)
    {
        GameObject go = null;
        CacheObjectList cache = __GetOrCreateCache(type);
        go = cache.Allocate( parent, pos, orient );
        if (go == null)
        {
            go = create_f();
            PoolController poolCtrl = go.CheckAddComponent<PoolController>();
            poolCtrl.Init(type, cache);
        }

        if (parent != null)
        {
            // The flag passed here is true only when pos and orient are both defaults.
            go.SetParent(parent, pos == Vector3.zero && orient == Quaternion.identity);
        }
        return go;
    }

    public void Free( GameObject go )
    {
        Free( go, 0 );
    }

    public void Free(GameObject go, float delay)
    {
        PoolController ctrl = go.GetComponent<PoolController>();
        if (ctrl == null)
        {
            Debug.LogError("game object not allocated by pool");
            // Objects without a PoolController are destroyed after the delay instead of being
            // pooled.
            GameObject.Destroy(go,delay);
        }
        else
        {
            if ( delay == 0 )
            {
                ctrl.Free();
            }
            else
            {
                ctrl.DelayFree(delay);
            }
        }
    }
}
