/*
 * Base for pools that keep one CacheObjectList per type string, created lazily under pool_node. It
 * unloads caches that stay unused longer than a memory-scaled interval.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPool : XSmartBehaviour
{
    protected override void OnStart()
    {
        uint systemMemorySize = (uint)SystemInfo.systemMemorySize;
        if ( systemMemorySize > 800 )
        {
            // The interval scales with system memory in MB: 2048 MB gives 5 × 2 × 60 = 600
            // seconds. At 800 MB or less it is 0, so any cache not allocated from at the current
            // time is unloaded.
            m_clearInterval = 5 * ((float)systemMemorySize / 1024) * 60;
        }
        else 
        {
            m_clearInterval = 0;
        }
        Debug.Log("object pool clear interval " + m_clearInterval);
    }

    protected Dictionary<string, CacheObjectList> m_pools = new Dictionary<string, CacheObjectList>();
    private float m_clearInterval = 300;

    public GameObject pool_node
    {
        get;
        protected set;
    }

    public CacheObjectList __GetOrCreateCache(string type)
    {
        CacheObjectList cache;
        if (m_pools.TryGetValue(type, out cache))
        {
            return cache;
        }

        // The subclass must set pool_node before the first cache is created.
        cache = new CacheObjectList(pool_node);
        m_pools[type] = cache;
        return cache;
    }

    public void UnloadUnusedObjects(bool force)
    {
        float now = Time.time;
        foreach (KeyValuePair<string, CacheObjectList> tmp in m_pools)
        {
            CacheObjectList cache = tmp.Value;
            // A cache that was never allocated from has last_allocate_time 0, so it counts as idle
            // since startup.
            if (force || now - cache.last_allocate_time > m_clearInterval)
            {
                cache.UnloadObjects();
            }
        }
    }

    public void DebugLog()
    {
        System.Text.StringBuilder tmp = new System.Text.StringBuilder();
        foreach (KeyValuePair<string, CacheObjectList> pair in m_pools)
        {
            Debug.Log(tmp.AppendFormat("pool: {0}, size {1}", pair.Key, pair.Value.cache_size).ToString());
            tmp.Remove(0,tmp.Length);
        }
    }
}
