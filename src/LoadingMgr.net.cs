/*
 * A singleton that tracks one asynchronous level load. LoadScene replaces the stored handle, and
 * isLoadOver and GetLoadProgress report on it. When no load has been started, they report finished
 * and progress 1.
 */
using UnityEngine;

public class LoadingMgr : XSmartBehaviour
{
    // attributes
    private WaitForLoadLevel m_asyncLoad;

	// operations
	protected override void OnStart()
	{
		base.OnStart();
	}

    public void LoadScene(string scene_name, ILoadLevelCallback onCreateHeros, LoadCallback on_over)
    {
        m_asyncLoad = ResourceManager.LoadLevelAsync(scene_name, onCreateHeros, on_over);
    }

    // 场景加载连同它的完成回调都做完了
    public bool isLoadOver
    {
        get { return m_asyncLoad == null || m_asyncLoad.isLoadOver; }
    }

    public float GetLoadProgress()
    {
        if (m_asyncLoad != null)
        {
            return m_asyncLoad.progress;
        }
        else
        {
            return 1;
        }
    }

    // Singleton
    private static LoadingMgr s_instance;
    /// <summary>
    /// The static instance stays null until this component's Awake has run, and a later instance
    /// replaces it.
    /// </summary>
    private void Awake()
    {
        s_instance = this;
    }
    public static LoadingMgr instance
    {
        get { return s_instance; }
    }
}
