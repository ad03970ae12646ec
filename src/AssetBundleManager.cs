/*
 * Caches asset bundle loaders by name and frees the ones nothing references. LoadAssetBundleAsync
 * checks the name against ResourceManager's version tree and returns the cached loader if there is
 * one. Otherwise it creates a loader, schedules it with ResourceManager and caches it.
 * UnloadUnusedBundles disposes loaders with no references, and waits longer before doing so on
 * devices with more memory.
 */
using UnityEngine;
using System.Collections.Generic;

public class AssetBundleManager : XSmartBehaviour
{
    Dictionary<string, WaitForLoadAssetBundle> m_bundleMap = new Dictionary<string, WaitForLoadAssetBundle>();
    public AssetBundleManager() : base()
    {
    }

    float m_clearInterval;
    
    static AssetBundleManager _inst;
    void Awake()
    {
        _inst = this;
    }

    protected override void OnStart()
    {
        uint mem = (uint)SystemInfo.systemMemorySize;
        if (mem > 800)
        {
            // SystemInfo reports megabytes and the division is integer: 2048 MB gives 2 * 5 * 60 =
            // 600 seconds, and 1000 MB gives 300.
            m_clearInterval = (mem / 800) * 5 * 60;
        }
        else
        {
            // At 800 MB or less the wait is zero, so unreferenced bundles are disposed on the
            // first sweep.
            m_clearInterval = 0.0f;
        }
        Debug.Log(" bundle mgr clear interval " + m_clearInterval);
    }
    
    public static AssetBundleManager instance
    {
        get
        {
            return _inst;
        }
    }
    List<string> m_tempList = new List<string>();
    // 没有对字典排序，过程有点慢
    public void UnloadUnusedBundles()
    {
        float cur_time = Time.time;
        foreach(KeyValuePair<string, WaitForLoadAssetBundle> kv in m_bundleMap)
        {
            WaitForLoadAssetBundle bundle = kv.Value;
            if (bundle.refCount == 0)
            {
                if (m_clearInterval > 0.0f)
                {
                    float space_time = cur_time - bundle.lastAccessTime;
                    // Bundles idle for less than the interval survive this sweep.
                    if (space_time < m_clearInterval)
                    {
                        continue;
                    }
                }
                bundle.Dispose();
                // Keys are collected and removed after the loop because a Dictionary cannot be
                // modified while it is being enumerated.
                m_tempList.Add(kv.Key);
            }
        }
        foreach(string k in m_tempList)
        {
            m_bundleMap.Remove(k);
        }
        m_tempList.Clear();
    }

    public WaitForLoadAssetBundle GetAssetBundle(string name)
	{
		WaitForLoadAssetBundle bundle;
		if(m_bundleMap.TryGetValue(name, out bundle))
			return bundle;
		return null;
	}
	
    /// <param name="bundle_name"></param>
    /// <returns></returns>
    public WaitForLoadAssetBundle LoadAssetBundleAsync(string bundle_name)
    {
		JsonTree bundle_node = ResourceManager.bundleVersions.GetSubJsonTree(bundle_name);
		
		// A name that is absent from the version tree is rejected before the cache is checked.
		if(bundle_node == null)
		{
			Debug.LogError("fail to find bundle " + bundle_name);
			return null;
		}
		WaitForLoadAssetBundle bundle = GetAssetBundle(bundle_name);
		if(bundle != null)
			return bundle;
		// A version node with no name gets the bundle name written into it in place before the
		// loader is built from it.
		if(string.IsNullOrEmpty(bundle_node.GetString("name")))
			bundle_node.SetString("name", bundle_name);
		
		bundle = new WaitForLoadAssetBundle(ResourceManager.bundleDownRootUrl, bundle_node);
		ResourceManager.ScheduleWaitForRequest(bundle);
		m_bundleMap[bundle_name] = bundle;

        return bundle;
    }
}
