/*
 * Waits for a list of bundles, requested by name from the shared manager. A reference is kept only
 * on bundles that are still loading. It then polls each frame, counting the finished ones until
 * all held bundles are done. Dispose releases those references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WaitForLoadAssetBundles : IWaitForLoad, IDisposable
{
	List<string> m_bundleNames;

	int m_finished;

	public WaitForLoadAssetBundles(List<string> names)
	{
		m_bundleNames = names;
		m_state = STATE.UNLOADED;
	}
	
	List<WaitForLoadAssetBundle> m_deps = new List<WaitForLoadAssetBundle>();
	
	public void Dispose()
	{
		foreach (WaitForLoadAssetBundle w in m_deps)
		{
			w.DecRef();
		}
		
		m_deps.Clear();
	}

	public override IEnumerator StartLoad()
	{
		m_state = STATE.LOADING;
		foreach (string n in m_bundleNames)
		{		
			WaitForLoadAssetBundle w = AssetBundleManager.instance.LoadAssetBundleAsync(n);
			// A bundle that has already finished when requested is skipped. It gets no reference
			// and does not count towards progress.
			if (w.isLoadOver == false)
			{
				w.IncRef();
				m_deps.Add(w);
			}
		}

		while (true)
		{
			m_finished = GetDepsFinishedCount();
			if (m_finished != m_deps.Count)
			{
				yield return false;
			}
			else
			{
				break;
			}
		}

		m_state = STATE.LOADED;
		// The last value yielded is true, after the state has become LOADED.
		yield return true;
	}

	int GetDepsFinishedCount()
	{
		int v = 0;
		foreach (WaitForLoadAssetBundle w in m_deps)
		{
			if (w.isLoadOver)
			{
				v ++;
			}
		}

		return v;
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
				if (count != 0)
				{
					// For example, 3 finished out of 4 held gives 0.75. With nothing held,
					// progress stays 0 until the state becomes LOADED.
					v = (float)m_finished / (float)count;
				}
				break;
			default:
				v = 1;
				break;
			}
			
			return v;
		}
	}

	public int finished
	{
		get { return m_finished; }
	}

	public int count
	{
		get { return m_deps.Count; }
	}

	public override string loading_desc
	{
		get
		{
			return Localization.Get("s_loading_bundles");
		}
	}
}
