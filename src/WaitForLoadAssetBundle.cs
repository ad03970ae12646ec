/*
 * Loads one content bundle as a coroutine. It first asks the shared manager for each bundle it
 * depends on, takes a reference on each, and polls once per frame until all of them have finished.
 * Then it fetches its own bundle from the cache or by download, keyed by version. The reference
 * count and last access time are read by the manager. Dispose releases the dependency references
 * and unloads the bundle. The LoadAsset methods need the LOADED state, because the bundle is null
 * before then and after Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using UnityEngine;
using System.Text;

public class WaitForLoadAssetBundle : IWaitForLoad
{
	protected AssetBundle m_bundle;
	protected string m_downRoot;
	protected JsonTree m_bi;
	protected string m_resourceUrl;
	protected string m_bundleName;

	private int m_refCount = 0;
	private float m_lastAccessTime;

	protected int m_version;
	
	public WaitForLoadAssetBundle(string root, JsonTree bi)
	{
		m_bi = bi;
		m_downRoot = root;
		// The URL is the download root joined to the descriptor's "file" entry. The "version"
		// entry decides whether a cached copy can be reused.
		m_resourceUrl = m_downRoot + "/" + bi.GetString("file");
		m_version = bi.GetInt("version");
		m_bundleName = bi.GetString("name");
		m_state = STATE.UNLOADED;
	}

	public void IncRef()
	{
        m_refCount++;

		m_lastAccessTime = Time.time;
	}

	public void DecRef()
	{
        int now = --m_refCount;
        GlobalManager.Assert(now >= 0);
	}

	public int refCount
	{
		get
		{
			return m_refCount;
		}
	}

	public float lastAccessTime
	{
		get
		{
			return m_lastAccessTime;
		}
	}

	List<WaitForLoadAssetBundle> m_deps = new List<WaitForLoadAssetBundle>();

	public override IEnumerator StartLoad()
	{
		GlobalManager.Assert(m_state == STATE.UNLOADED);
		m_state = STATE.LOADING;

		List<string> dep_list = m_bi.GetStringList("deps_bundle");
		foreach (string d in dep_list)
		{
			WaitForLoadAssetBundle w = AssetBundleManager.instance.LoadAssetBundleAsync(d);

			GlobalManager.Assert(w != null);
			// Each dependency keeps this reference for as long as this bundle is loaded. Dispose
			// gives it back with DecRef.
			w.IncRef();
			m_deps.Add(w);
		}
		
		while (true)
		{
			bool all_over = true;
			foreach (WaitForLoadAssetBundle w in m_deps)
			{
				if (w.isLoadOver == false)
				{
					all_over = false;
					break;
				}
			}

			if (all_over)
			{
				break;
			}
			
			// The dependencies load side by side. This only waits one frame before checking them
			// again.
			yield return false;
		}

		using (WWW www = WWW.LoadFromCacheOrDownload(resourceDownUrl,
			m_version))
		{
			// On error the state becomes ERROR and m_bundle stays null, so the LoadAsset calls
			// cannot be used.
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				m_bundle = www.assetBundle;
				m_state = STATE.LOADED;
			}
			else
			{
				m_state = STATE.ERROR;
				m_error = www.error;
				Debug.LogError(m_error);
			}
		}

	}

	string resourceDownUrl
	{
		get
		{
			return m_resourceUrl;
		}
	}

	public override float progress
	{
		get
		{
			float v = 0;
			switch (m_state)
			{
			case STATE.UNLOADED:
				v = 0;
				break;
			case STATE.LOADING:
				// While loading, progress stays at 0, so it jumps from 0 straight to 1. LOADED and
				// ERROR both report 1.
				break;
			default:
				v = 1;
				break;
			}
			
			return v;
		}
	}

	public int fileSize
	{
		get
		{
			return m_bi.GetInt("size");
		}
	}

	public virtual void Dispose()
	{
		GlobalManager.Assert (m_state != STATE.LOADING);
	
		if (m_bundle != null)
		{
			// Dependencies are released before this bundle itself is unloaded.
			foreach (WaitForLoadAssetBundle w in m_deps)
			{
				w.DecRef();
			}
			m_deps.Clear();
			
			Debug.Log("unload bundle " + m_bundleName);
			m_bundle.Unload(true);
			m_bundle = null;
		}
	}

	public AssetBundleRequest LoadAssetAsync<T>(string name) where T: UnityEngine.Object
	{
		// Only the bare name is looked up, so "ui/icon.png" becomes "icon".
		name = Path.GetFileNameWithoutExtension(name);
		return m_bundle.LoadAsync(name, typeof(T));
	}

	public T LoadAsset<T>(string name) where T: UnityEngine.Object
	{
		name = Path.GetFileNameWithoutExtension(name);
		return m_bundle.Load(name, typeof(T)) as T;
	}

}
