/*
 * Waits for a list of assets of type T. It makes one loader per name, hands each to
 * ResourceManager's scheduler, and keeps the ones not yet finished. It then polls each frame until
 * every kept loader is done. Dispose may not run mid-load, and it disposes each kept loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WaitForLoadAssets<T> : IWaitForLoad, IDisposable where T: UnityEngine.Object
{
	List<string> m_assetNames;
	
	int m_finished;
	
	public WaitForLoadAssets(List<string> names)
	{
		m_assetNames = names;
		m_state = STATE.UNLOADED;
	}
	
	List<WaitForLoadAsset<T>> m_deps = new List<WaitForLoadAsset<T>>();
	
	public void Dispose()
	{
		GlobalManager.Assert (m_state != STATE.LOADING);
		foreach (WaitForLoadAsset<T> w in m_deps)
		{
			w.Dispose();
		}
		
		m_deps.Clear();
	}
	
	public override IEnumerator StartLoad()
	{
		m_state = STATE.LOADING;

		for (int k = 0; k < m_assetNames.Count; k++)
		{
			string n = m_assetNames[k];
	
			WaitForLoadAsset<T> w = new WaitForLoadAsset<T>(n);
			ResourceManager.ScheduleWaitForRequest(w);
			// A loader that is finished right after scheduling is not kept. It is then never
			// disposed here and is left out of the progress count.
			if (w.isLoadOver == false)
			{
				m_deps.Add(w);
			}
		}
		
		while (true)
		{
			m_finished = GetDepsFinishedCount();
			if (m_finished != m_deps.Count)
			{
				// Yields null so the caller waits one frame between checks.
				yield return null;
			}
			else
			{
				break;
			}
		}

		
		m_state = STATE.LOADED;
		// The last value yielded is this object itself.
		yield return this;
	}
	
	int GetDepsFinishedCount()
	{
		int v = 0;
		foreach (WaitForLoadAsset<T> w in m_deps)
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
