/*
 * Loads one asset asynchronously. When the resource path maps to a bundle, it loads that bundle
 * through AssetBundleManager, holds a reference to it and then runs an asset request on it;
 * otherwise it reads the asset synchronously from Resources. Dispose drops the bundle reference
 * and may only be called once loading has ended.
 */
using System.Collections;
using UnityEngine;

public class WaitForLoadAsset<T> : IWaitForLoad, System.IDisposable where T : UnityEngine.Object
{
	protected WaitForLoadAssetBundle m_bundleAsync;

	AssetBundleRequest m_asyncBundleLoad;
	ResourceRequest m_asyncResourceLoad;

	private T m_obj;
	private string m_resPath;
	private string m_bundleName;
	
	public WaitForLoadAsset(string res_path)
	{
		m_state = STATE.UNLOADED; 
		m_resPath = res_path;
	}

	public void Dispose()
	{
		GlobalManager.Assert(m_state != STATE.LOADING);
		if (m_bundleAsync != null)
		{
			m_bundleAsync.DecRef();
		}
	}

	public override IEnumerator StartLoad()
	{
		m_state = STATE.LOADING;

		m_bundleName = ResourceManager.GetBundleNameByResPath(m_resPath);
		if (!string.IsNullOrEmpty(m_bundleName))
		{
			m_bundleAsync = AssetBundleManager.instance.LoadAssetBundleAsync(m_bundleName);
			GlobalManager.Assert(m_bundleAsync != null);
			m_bundleAsync.IncRef();
			
			foreach (var itr in m_bundleAsync)
			{
				yield return null;
			}
			// On bundle failure the object stays null, and the bundle reference taken above is
			// still held until Dispose.
			if (m_bundleAsync.state == STATE.ERROR)
			{
				m_error = m_bundleAsync.error;
				m_state = STATE.ERROR;
				yield break;
			}
			
			m_asyncBundleLoad = m_bundleAsync.LoadAssetAsync<T>(m_resPath);
            yield return m_asyncBundleLoad;
			m_obj = m_asyncBundleLoad.asset as T;
		}
		else
		{
			// Resources.Load returns null when nothing of type T is at the path, and the request
			// still ends LOADED.
			m_obj = Resources.Load(m_resPath, typeof(T)) as T;
		}
		
		m_state = STATE.LOADED;
		
		yield return 0;
	}
	
	public T GetObject() { return m_obj; }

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
                    // With a bundle, each half of the range belongs to one stage, so a finished
                    // bundle with the asset request at 0.4 gives 0.5 + 0.2 = 0.7.
                    if (m_bundleName != null)
                    {
                        if (m_bundleAsync != null)
                        {
                            progress = m_bundleAsync.progress * .5f;
                        }
                        if (m_asyncBundleLoad != null)
                        {
                            progress += m_asyncBundleLoad.progress * .5f;
                        }
                    }
                    else if (m_asyncResourceLoad != null)
                    {
                        progress = m_asyncBundleLoad.progress;
                    }
                    break;
                default:
                    progress = 1f;
                    break;
            }
            return progress;
		}	
	}
}
