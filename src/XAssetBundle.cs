/*
 * Wraps a loaded bundle with its name, a reference count, a last access time and a free policy.
 * The policy starts as ON_LOAD_SCENE. IncRef and DecRef change the count atomically. Dispose
 * unloads the bundle and every object loaded from it. The asset loaders look up names with the
 * folder and extension removed.
 */
using System;
using UnityEngine;

public class XAssetBundle: IDisposable
{
	public enum FREE_POLICY
	{
		ON_LOAD_SCENE,
		NEVER,
	}

	FREE_POLICY m_freePolicy;

	AssetBundle m_bundle;
	string m_name;
	
	int m_refCount = 0;
	float m_lastAccessTime;
	
	public XAssetBundle(string name, AssetBundle bundle)
	{
		m_bundle = bundle;
		m_name = name;
		
		m_lastAccessTime = Time.time;

		m_freePolicy = FREE_POLICY.ON_LOAD_SCENE;
	}
	
	public float lastAccessTime
	{
		get
		{
			return m_lastAccessTime;
		}
	}
	
	public FREE_POLICY freePolicy
	{
		get
		{
			return m_freePolicy;
		}
		set
		{
			m_freePolicy = value;
		}
	}

    public void IncRef()
	{
		// Only IncRef updates the last access time. Releasing a reference leaves it unchanged.
		System.Threading.Interlocked.Increment(ref m_refCount);
		
		m_lastAccessTime = Time.time;
	}
	
	public void DecRef()
	{
        // Every release logs the count before and after.
        Debug.Log(m_name + " before now = " + m_refCount);
		int now = System.Threading.Interlocked.Decrement(ref m_refCount);
		GlobalManager.Assert(now >= 0);
        Debug.Log("now = " + now);
	}
	
	public int refCount
	{
		get
		{
			return m_refCount;
		}
	}
	
	public virtual void Dispose()
	{
		if (m_bundle != null)
		{
			Debug.Log("unload bundle " + m_name);
			// Passing true also destroys the objects already loaded from this bundle.
			m_bundle.Unload(true);
			m_bundle = null;
		}
	}
	
	public AssetBundleRequest LoadAssetAsync<T>(string name) where T: UnityEngine.Object
	{
		name = System.IO.Path.GetFileNameWithoutExtension(name);
		return m_bundle.LoadAsync(name, typeof(T));
	}
	
	public T LoadAsset<T>(string name) where T: UnityEngine.Object
	{
		name = System.IO.Path.GetFileNameWithoutExtension(name);
		return m_bundle.Load(name, typeof(T)) as T;
	}
}
