/*
 * Downloads a list of asset bundles and waits for all of them. StartLoad asks
 * ResourceManager.DownloadAssetBundle for each name, which schedules each download, and keeps only
 * those not yet over. It then polls them once per frame, recounting finished downloads and the
 * bytes of loaded ones, until every tracked download is over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaitForDownloadAssetBundles : IWaitForLoad
{
    private List<string> m_bundleNames;
    private List<WaitForDownloadAssetBundle> m_deps = new List<WaitForDownloadAssetBundle>(); 
	private int m_totalSize = 0;
	private int m_bytesDownloaded = 0;
    private float m_startTime = 0f;
    private int m_finished = 0;
  
    public WaitForDownloadAssetBundles(List<string> names)
    {
        // The error starts as "ok", so a successful run reports "ok", which callers compare
        // against.
        m_error = "ok";
        m_bundleNames = names;
        m_state = STATE.UNLOADED;
    }

    public override IEnumerator StartLoad()
    {
        m_error = "ok";
        m_state = STATE.LOADING;

        m_startTime = Time.realtimeSinceStartup;
        m_totalSize = 0;
        foreach (var n in m_bundleNames)
        {        
            var w = ResourceManager.DownloadAssetBundle(n);
            // An unknown bundle name fails the whole request and stops scheduling the remaining
            // names; downloads already scheduled keep running.
            if (w == null)
            {
                m_error = n + " not found";
                m_state = STATE.ERROR;
                break;
            }

			if (!w.isLoadOver)
			{
                m_deps.Add(w);
                m_totalSize += w.fileSize;
			}
        }
		
        if (m_state == STATE.ERROR)
        {
            yield break;
        }

        while (true)    // wait for dep finish
        {
			m_finished = 0;
			m_bytesDownloaded = 0;
			foreach (var w in m_deps)
			{
				if (w.isLoadOver)
				{
                    ++m_finished;
				}
				if (w.state == STATE.LOADED)
				{
					m_bytesDownloaded += w.fileSize;
				}
			}
			
			if (m_finished == m_deps.Count)
			{
				break;
			}
			
			yield return false;
        }

        // Becomes LOADED once all tracked downloads are over, whatever their individual states.
        m_state = STATE.LOADED;
        yield break;
    }
    
    private int GetDepsFinishedCount()
    {
		int c = 0;
		foreach (WaitForDownloadAssetBundle w in m_deps)
		{
			if (w.isLoadOver)
			{
                ++c;
			}
		}
        return c;
    }

    public override float progress
    {
        get 
        { 
            float progress = 0f;
            switch (m_state)
            {
	            case STATE.UNLOADED:
	                progress = 0f;
	                break;
                case STATE.LOADING:
                    if (m_totalSize != 0)
                    {
                        // Fraction of tracked downloads finished, so 3 of 4 gives 0.75; it stays 0
                        // while loading if nothing needed downloading.
                        progress = ((float)m_finished / m_deps.Count);
                    }
                    break;
                default:
                    progress = 1f;
                    break;
            }
            return progress;
        }
    }

	public override string loading_desc
	{
		get { 
			if (count != 0)
			{
                return string.Format(Localization.Get("s_update_desc"), XUtil.FormatM(totalSize), finished + "/" + count);
			}
			return string.Empty;
		}
	}

	public int totalSize
	{
		get { return m_totalSize; }
	}

	public int finished
	{
		get { return m_finished; }
	}

	public int count
	{
		get { return m_deps.Count; }
	}

	/// <summary>
	/// Bytes of completed bundles per second of real time since StartLoad, so 6,000,000 bytes in 4
	/// s gives 1,500,000.
	/// </summary>
	public int downSpeed
	{
		get {
			float time_used = Time.realtimeSinceStartup - m_startTime;
			if (time_used > 0)
			{
				return (int)(m_bytesDownloaded / time_used);
			}
			return 0;
		}
	}

    public string error
    {
        get { return m_error; }
    }
}
