/*
 * Loads game resources and runs the startup sequence that prepares them. Awake reads the bundled
 * server config and builds per-platform download roots. Startup then chains coroutines that fetch
 * the update config, the notices and the script bundle, download the pre-update bundles, load the
 * shared bundles and hand over to other managers, while progress and loading_desc report the
 * current phase from m_state and m_curStartStage. Every asynchronous request goes through
 * ScheduleWaitForRequest, which starts it at once and keeps it in a static waiting list that
 * SmartUpdate prunes each tick. Load and its wrappers resolve a resource path through the index
 * from the update config, reading from a loaded asset bundle when one maps to it and from
 * Resources otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

//
// 游戏资源管理者
//
public class ResourceManager : XSmartBehaviour
{
    public const string S_WEBGL = "WebGL";
    public const string S_WEBPLAYER = "WebPlayer";
    public const string S_IOS = "IOS";
    public const string S_ANDROID = "Android";
    public const string S_WP8 = "WP8Player";
    public const string S_WSA = "MetroPlayer";

	/// <summary>
	/// Holds requests that have been scheduled but not yet seen as finished; SmartUpdate starts any
	/// that are still UNLOADED and removes the ones in ERROR or LOADED.
	/// </summary>
	private static List<IWaitForLoad> m_waitingList = new List<IWaitForLoad>();
	/// <summary>
	/// Scratch list, so finished requests are removed after the scan of m_waitingList rather than
	/// while it is being iterated.
	/// </summary>
	private static List<IWaitForLoad> m_toDeletes = new List<IWaitForLoad>();
	/// <summary>
	/// Holds the parsed update config. DownloadUpdateConfig replaces m_bundleIndex and
	/// m_bundleVersions with its "index" and "bundles" subtrees, so both are empty new trees until
	/// that step succeeds.
	/// </summary>
	private static JsonTree m_buildInfo = new JsonTree();
	private static JsonTree m_bundleVersions = new JsonTree();
	private static JsonTree m_bundleIndex = new JsonTree();
    private static JsonTree m_updateNotice = new JsonTree();
    private static JsonTree m_statusNotice = new JsonTree();
	private static JsonTree m_serverConfig = new JsonTree();
	private static string m_serverNodeUrl;
	private static string m_downRootUrl;
	private static string m_bundleDownRootUrl;
	private static string m_playerRootUrl;
	private static string m_startupDesc;
	private static float m_threshold = float.MaxValue;
	private static ResourceManager _inst;


	void Awake()
	{
		// Static members start coroutines through _inst, so this component must have run Awake
		// before any of them schedules a request.
		_inst = this;

        // Requires a "server" text asset in Resources; its JSON supplies server_url and down_url.
        TextAsset ta = Resources.Load<TextAsset>("server");
		m_serverConfig.SetJsonString(ta.text);
        Debug.Log(ta.text);
        Resources.UnloadAsset(ta);

		m_serverNodeUrl = m_serverConfig.GetString ("server_url");
		m_downRootUrl = m_serverConfig.GetString("down_url");
		// Both roots hang off down_url and the platform folder: a root on Android gives
		// root/Android/bundles for bundle files and root/Android/<core version> for the update
		// config and notice files.
		m_bundleDownRootUrl = m_downRootUrl + "/" + GetBundleType () + "/" + "bundles";
        m_playerRootUrl = m_downRootUrl + "/" + GetBundleType() + "/" + VersionNo.core_version_string;
		Debug.Log (m_serverNodeUrl);
		Debug.Log (m_downRootUrl);
	}

    public static ResourceManager instance 
    { 
        get { return _inst; } 
    }

    public static JsonTree serverConfig 
    { 
        get { return m_serverConfig; } 
    }

    protected override void OnStart() 
    {
        StartSmartUpdate();
    }

    /// <summary>
    /// Runs each smart-update tick and starts any request still UNLOADED. The assert requires
    /// StartLoad to leave UNLOADED before its first yield, so the same request is not started again
    /// on the next tick.
    /// </summary>
    protected override void SmartUpdate()
    {
        for (int i = 0; i < m_waitingList.Count; i++)
        {
            IWaitForLoad wait = m_waitingList[i];
            if (wait.state == IWaitForLoad.STATE.UNLOADED) // not start load
            {
                StartCoroutine(wait.StartLoad());            
                GlobalManager.Assert(wait.state != IWaitForLoad.STATE.UNLOADED);
            }
            else if (wait.state == IWaitForLoad.STATE.ERROR || wait.state == IWaitForLoad.STATE.LOADED) // fail or ok
            {
                m_toDeletes.Add(wait);
            }
        }

        foreach (IWaitForLoad wait in m_toDeletes)
        {
            m_waitingList.Remove(wait);
        }
        m_toDeletes.Clear();
    }

    public static JsonTree bundleVersions
	{ 
		get { return m_bundleVersions; } 
	}
    
    public static string bundleDownRootUrl
    {
        get { return m_bundleDownRootUrl; }
    }

	public static string GetServerNodeUrl()
	{
        // Set only in Awake from server_url.
        GlobalManager.Assert(m_serverNodeUrl != null);
		return m_serverNodeUrl;
	}

    public static JsonTree statusNotice
    {
        get { return m_statusNotice; }
    }

    public static JsonTree updateNotice
    {
        get { return m_updateNotice; }
    }

    /// <summary>
    /// Logs an error and returns string.Empty when the asset is found neither in a bundle nor in
    /// Resources.
    /// </summary>
    public static string LoadTextAsset(string path)
	{
		TextAsset ta = Load<TextAsset> (path);
		if (ta == null)
		{
			Debug.LogError("fail to find resource " + path);
			return string.Empty;
		}
		return ta.text;	
	}

    /// <summary>
    /// Returns null without logging when the texture is not found; LoadAudioClip behaves the same
    /// way.
    /// </summary>
    public static Texture LoadTexture(string path)
    {
        Texture tex = Load<Texture>(path);
        if (tex == null)
        {
            return null;
        }

        return tex;
    }

    public static AudioClip LoadAudioClip(string path)
    {
        AudioClip clip = Load<AudioClip>(path);
        if (clip == null)
        {
            return null;
        }

        return clip;
    }

	/// <summary>
	/// Looks the bare file name up in the bundle index, so "ui/icons/sword.png" gives the key
	/// "sword". A bundle is used only when the manager already has it and it is not in ERROR, and
	/// it must then be fully loaded, which is asserted. Every other case falls back to
	/// Resources.Load with the same path.
	/// </summary>
	public static T Load<T>(string res_path) where T : UnityEngine.Object
	{
		string bundle_name = GetBundleNameByResPath (res_path);
		if (!string.IsNullOrEmpty(bundle_name))
		{
			WaitForLoadAssetBundle asset_bundle = AssetBundleManager.instance.GetAssetBundle (bundle_name);
			if (asset_bundle != null && asset_bundle.state != IWaitForLoad.STATE.ERROR)
			{
                GlobalManager.Assert(asset_bundle.isLoadOver);
				return asset_bundle.LoadAsset<T> (res_path);
			}
		}

		return Resources.Load(res_path, typeof(T)) as T;
	}
	
	public  static void SetWatchLoadTime(float threshhold)
	{
		m_threshold = threshhold;
	}

	/// <summary>
	/// Yields the request's intermediate steps, then disposes it, which releases its bundle
	/// reference, and yields the loaded object, or null, as its last value.
	/// </summary>
	public static IEnumerator LoadAssetAsync<T>(string res_path) where T : UnityEngine.Object
	{
		WaitForLoadAsset<T> w = new WaitForLoadAsset<T>(res_path);
        ScheduleWaitForRequest(w);
		foreach (var o in w)
		{
			yield return o;
		}
		w.Dispose();
		yield return w.GetObject ();
	}
	
	/// <summary>
	/// Unlike LoadAssetAsync, the last value yielded is the request itself, and the request is not
	/// disposed here.
	/// </summary>
	public static IEnumerator LoadAssetsAsync<T>(HashSet<string> assets) where T : UnityEngine.Object
	{
		WaitForLoadAssets<T> w = new WaitForLoadAssets<T>(assets.ToList());
		ScheduleWaitForRequest(w);
		
		foreach (var o in w)
		{
			yield return o;
		}
		
		yield return w;
	}

	/// <summary>
	/// Returns a request that has already been started, so the caller can poll it or iterate it;
	/// the callbacks are passed through unchanged.
	/// </summary>
	public static WaitForLoadLevel LoadLevelAsync(string path, ILoadLevelCallback on_progress, LoadCallback on_over)
	{
		WaitForLoadLevel w = new WaitForLoadLevel(path, on_progress, on_over);
		ScheduleWaitForRequest(w);
        return w;
	}

    public static WaitForDownloadFile DownloadFile(string url)
    {
        WaitForDownloadFile w = new WaitForDownloadFile(url);
        ScheduleWaitForRequest(w);
        return w;
    }

    /// <summary>
    /// Startup phases in the order they run; progress and loading_desc switch on the current one.
    /// </summary>
    private enum STATE
    {
        IDLE,
        DOWNING_BASIC_SCRIPT,
        DOWNING_BUNDLES,
        LOADING_SHARED_BUNDLES,
        STARTED,
    }

    private static STATE m_state = STATE.IDLE;
    /// <summary>
    /// Shares of the overall progress bar: 0.1 for basic config, 0.7 for bundle download and 0.2
    /// for shared bundle loading, which sum to 1.
    /// </summary>
    private static float m_perDownBasicScript = 0.1f;
    private static float m_perDownloadBundles = 0.7f;
    private static float m_perLoadSharedBundles = 0.2f;
    /// <summary>
    /// Sum of the shares of completed phases; Startup adds each share when its phase succeeds.
    /// </summary>
    private static float m_progressBase = 0f;
    /// <summary>
    /// Request of the phase now running, read by progress and loading_desc; each startup step
    /// overwrites it.
    /// </summary>
    private static IWaitForLoad m_curStartStage;

    
    /// <summary>
    /// Sums the "size" field of each named bundle's version entry. Names without an entry add
    /// nothing, so an empty list gives 0.
    /// </summary>
    private static int GetTotalSize(List<string> bundles)
    {
        int t = 0;
        foreach (var itr in bundles)
        {
            JsonTree bi = m_bundleVersions.GetSubJsonTree(itr);
            if (bi == null)
            {
                continue;
            }
            t += bi.GetInt("size");
        }
        return t;
    }

    /// <summary>
    /// Returns null when the name has no entry in the version table. Otherwise it schedules the
    /// request, unless that version is already cached, and returns it.
    /// </summary>
    public static WaitForDownloadAssetBundle DownloadAssetBundle(string bundle_name)
    {
        JsonTree bi = m_bundleVersions.GetSubJsonTree(bundle_name);
        if (bi == null)
        {
            return null;
        }

        WaitForDownloadAssetBundle w = new WaitForDownloadAssetBundle(m_bundleDownRootUrl, bi);
        ScheduleWaitForRequest(w);
        return w;
    }

    /// <summary>
    /// Downloads the pre-update list. When the total exceeds the misc threshold (default
    /// 5*1024*1024 = 5,242,880 bytes) and the device is off a local-area network, it asks first;
    /// the prompt shows whole megabytes, so 12,582,912 bytes shows as 12.
    /// </summary>
    static IEnumerator DownloadPreupdateAssetBundles()
    {
        // 询问下载资源
        List<string> bundle_names = ResourceManager.GetPreUpdateList();
        int size = GetTotalSize(bundle_names);
        if (size > ConfigManager.misc.GetInt("download_size_prompt_threshold", 5*1024*1024))
        {
            if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork) // not wifi
            {
                string prompt = string.Format(Localization.Get("s_no_wifi_prompt"), size /1024/1024);
                Coroutine<string> w_prompt = _inst.StartCoroutine<string>(UIMgr.instance.ShowOKCancelMessageBoxAsync(prompt));
                yield return w_prompt.coroutine;
                // Any answer other than "ok" quits the application and ends the coroutine with
                // that answer as its result, so Startup goes no further.
                if (w_prompt.Value != "ok")
                {
                    GlobalManager.instance.Quit();
                    yield return w_prompt.Value;
                    yield break;
                }
            }
        }

        WaitForDownloadAssetBundles w = new WaitForDownloadAssetBundles(bundle_names);
        ResourceManager.ScheduleWaitForRequest(w);

        // This is set only after the prompt, so while the prompt is open progress and loading_desc
        // still read the script bundle request left by InitBasicConfig.
        m_curStartStage = w;
        foreach (var itr in w)
        {
            yield return itr;
        }

        // The aggregate's error is "ok" on success, which is the value Startup compares against.
        yield return w.error;
    }
   
    /// <summary>
    /// Runs the config steps in order, and only a failed update config stops it early with that
    /// error. The results of the status notice, update notice and script bundle steps are not
    /// checked, so it yields "ok" once the config has loaded.
    /// </summary>
    public static IEnumerator InitBasicConfig()
    {
        m_state = STATE.DOWNING_BASIC_SCRIPT;
        m_startupDesc = "s_checking_update";
        string error = "ok";


        Coroutine<string> wf = _inst.StartCoroutine<string>(ResourceManager.DownloadUpdateConfig());
        yield return wf.coroutine;
        if (wf.Value != "ok")
        {
            error = wf.Value;
            yield return error;
            yield break;
        }

        wf = _inst.StartCoroutine<string>(ResourceManager.DownloadStatusNotice());
        yield return wf.coroutine;

        wf = _inst.StartCoroutine<string>(ResourceManager.DownloadUpdateNotice());
        yield return wf.coroutine;

        wf = _inst.StartCoroutine<string>(ResourceManager.LoadScriptBundle());
        yield return wf.coroutine;

        yield return error;
    }

    /// <summary>
    /// Fetches &lt;version&gt;_update.json from the player root, for example 1.2_update.json for
    /// core version 1.2. On success it replaces the build info, bundle index and bundle version
    /// tables, which Load, GetPreUpdateList and DownloadAssetBundle read, so this must run first.
    /// </summary>
    public static IEnumerator DownloadUpdateConfig()
    {
        WaitForDownloadFile wf = DownloadFile(m_playerRootUrl + "/" + VersionNo.core_version_string + "_update.json");
        m_curStartStage = wf;

        // Each step yields the request itself; the caller only waits for the loop to end.
        foreach (var itr in wf)
        {
            yield return wf;
        }
        if (wf.state != IWaitForLoad.STATE.ERROR)
        {
            m_buildInfo.SetJsonString(wf.text);
            m_bundleIndex = m_buildInfo.GetSubJsonTree("index");
            m_bundleVersions = m_buildInfo.GetSubJsonTree("bundles");
            yield return "ok";
        }
        else
        {
            yield return wf.error;
        }
    }

    public static IEnumerator DownloadStatusNotice()
    {
        // The file name carries the current language, for example status_en.json for language en.
        string status_file_name = "status_" + LocalizationMgr.language + ".json";
        WaitForDownloadFile wf = DownloadFile(m_playerRootUrl + "/" + status_file_name);
        m_curStartStage = wf;

        foreach (var itr in wf)
        {
            yield return wf;
        }
        // 无论成功或失败, 都去加载脚本
        if (wf.state != IWaitForLoad.STATE.ERROR)
        {
            m_statusNotice.SetJsonString(wf.text);
            yield return "ok";
        }
        else
        {
            yield return wf.error;
        }
    }

    /// <summary>
    /// Loads the "script" bundle through AssetBundleManager rather than the download queue, and
    /// yields "ok" or the bundle's error.
    /// </summary>
    public static IEnumerator LoadScriptBundle()
    {
        WaitForLoadAssetBundle wf = AssetBundleManager.instance.LoadAssetBundleAsync("script");
        m_curStartStage = wf;

        foreach (var itr in wf)
        {
            yield return wf;
        }
        if (wf.state != IWaitForLoad.STATE.ERROR)
        {
            yield return "ok";
        }
        else
        {
            yield return wf.error;
        }
    }

    static private IEnumerator DownloadUpdateNotice()
    {
        string notice_file_name = "notice_" + LocalizationMgr.language + ".txt";
        WaitForDownloadFile wf = DownloadFile(m_playerRootUrl + "/" + notice_file_name);
        m_curStartStage = wf;

        foreach (var itr in wf)
        {
            yield return wf;
        }
        if (wf.state != IWaitForLoad.STATE.ERROR)
        {
           // The first line becomes the title, and every later line is appended with a trailing
           // newline: "T\nA\nB" gives title T and content "A\nB\n". An empty file sets no title
           // and an empty content.
           using(TextReader reader = new StringReader(wf.text))
            {
                StringBuilder sb = new StringBuilder();

                int line_no = 0;
                string line;
                 while ((line = reader.ReadLine()) != null)
                 {                
                     if (line_no == 0)
                     {
                         m_updateNotice.SetString("title", line);
                     }
                     else
                     {
                       sb.Append(line);
                       sb.Append('\n');
                     }
    
                     line_no++;
                 }
                
                 m_updateNotice.SetString("content", sb.ToString());
            }

            yield return "ok";
        }
        else
        {
            yield return wf.error;
        }
    }

	/// <summary>
	/// The index is keyed by file name without extension, so resources with the same file name in
	/// different folders share one entry. Callers treat a null or empty result as no bundle and
	/// fall back to Resources.
	/// </summary>
	public static string GetBundleNameByResPath(string path)
	{
		string res_name = Path.GetFileNameWithoutExtension(path);
        string bundle_name = m_bundleIndex.GetString(res_name);
        return bundle_name;
	}

    private static JsonTree FindBundleByResPath(string path)
    {
        string res_name = Path.GetFileNameWithoutExtension(path);
        string bundle_name = m_bundleIndex.GetString(res_name);
        JsonTree bundle_info = m_bundleVersions.GetSubJsonTree(bundle_name);
        return bundle_info;
    }

    private static bool IsMobilePlatform()
    {
        return Application.isMobilePlatform;
    }

    /// <summary>
    /// On mobile, every bundle in the version table is pre-downloaded; on other platforms only
    /// "script" is.
    /// </summary>
    public static List<string> GetPreUpdateList()
    {
        List<string> bundle_names = new List<string>();
        if (IsMobilePlatform())
        {
            foreach (var item in m_bundleVersions)
            {
                bundle_names.Add(item.Key);
            }
        }
        else
        {
            bundle_names.Add("script");
        }

        return bundle_names;
    }

    /// <summary>
    /// Only "script" is loaded and held as a shared bundle during startup.
    /// </summary>
    private static List<string> GetSharedBundleList()
    {
        List<string> bundle_names = new List<string>();
        bundle_names.Add("script");

        return bundle_names;
    }


    /// <summary>
    /// Combines the completed shares with the running phase. Halfway through bundle download gives
    /// 0.1 + 0.5 * 0.7 = 0.45, and halfway through shared loading gives 0.8 + 0.5 * 0.2 = 0.9. The
    /// basic config phase reports a fixed 0.05, and STARTED reports 1.
    /// </summary>
    public static float progress
    {
        get
        {
            float progress = 0f;
            switch (m_state)
            {
                case STATE.IDLE:
                    progress = 0f;
                    break;
                case STATE.DOWNING_BASIC_SCRIPT:
                    progress = m_perDownBasicScript / 2f;
                    break;
                case STATE.DOWNING_BUNDLES:
                    progress = m_progressBase + m_curStartStage.progress * m_perDownloadBundles;
                    break;
                case STATE.LOADING_SHARED_BUNDLES:
                    progress = m_progressBase + m_curStartStage.progress * m_perLoadSharedBundles;
                    break;
                default:
                    progress = 1f;
                    break;
            }
            return progress;
        }
    }

    /// <summary>
    /// Uses the running request's description during download and shared loading; IDLE and STARTED
    /// give an empty string.
    /// </summary>
    public static string loading_desc
    {
        get
        {
            string desc = string.Empty;
            switch (m_state)
            {
                case STATE.IDLE:
                    desc = string.Empty;
                    break;
                case STATE.DOWNING_BASIC_SCRIPT:
                    desc = Localization.Get("s_checking_update");
                    break;
                case STATE.DOWNING_BUNDLES:
                    desc = m_curStartStage.loading_desc;
                    break;
                case STATE.LOADING_SHARED_BUNDLES:
                    desc = m_curStartStage.loading_desc;
                    break;
            }
            return desc;
        }
    }

    /// <summary>
    /// Drives the whole startup and yields the last step's result as its final value, which is "ok"
    /// only when every step succeeded. A failing step ends the chain and leaves m_state in that
    /// phase. With no network, it shows a message, quits and yields the message box's answer.
    /// </summary>
    public IEnumerator Startup()
    {
        m_state = STATE.IDLE;
        m_progressBase = 0f;
        Debug.Log("resource manager start...");

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Coroutine<string> w_prompt = this.StartCoroutine<string>(UIMgr.instance.ShowOKMessageBoxAsync("s_no_internet"));
            yield return w_prompt.coroutine;
            
            GlobalManager.instance.Quit();
            yield return w_prompt.Value;
            yield break;
        }

        Coroutine<string> w = this.StartCoroutine<string>(InitBasicConfig());
        yield return w.coroutine;
        if (w.Value == "ok")
        {
            m_progressBase += m_perDownBasicScript;

            m_state = STATE.DOWNING_BUNDLES;
            w = this.StartCoroutine<string>(DownloadPreupdateAssetBundles());
            yield return w.coroutine;
            if (w.Value == "ok")
            {
                m_progressBase += m_perDownloadBundles;

                m_state = STATE.LOADING_SHARED_BUNDLES;
                yield return StartCoroutine(LoadSharedBundles());

                ConfigManager.instance.Preload();
                yield return StartCoroutine(GlobalManager.instance.LateInit());

                // Startup finishes only when the platform init returns "ok": the stage is cleared,
                // progress is pinned at 1, and the frame rate is set from misc max_frame_rate,
                // default 30.
                w = this.StartCoroutine<string>(UserPlatformMgr.instance.Init());
                yield return w.coroutine;
                if (w.Value == "ok")
                {
                    Debug.Log("resource manager start ok");

                    m_curStartStage = null;
                    m_state = STATE.STARTED;
                    m_progressBase = 1f;
                    Application.targetFrameRate = ConfigManager.misc.GetInt("max_frame_rate", 30);
                }
            }
        }

        yield return w.Value;
    }

    /// <summary>
    /// Loads the shared bundles, then takes an extra reference on each one the manager holds before
    /// disposing the aggregate, so those bundles stay referenced after this coroutine. It yields
    /// "ok" without checking the aggregate's state.
    /// </summary>
    static IEnumerator LoadSharedBundles()
    {
        List<string> l = GetSharedBundleList();
        WaitForLoadAssetBundles w = new WaitForLoadAssetBundles(l);
        m_curStartStage = w;
        ScheduleWaitForRequest(w);

        foreach (var itr in m_curStartStage)
        {
            yield return itr;
        }

        // all ok
        foreach (var name in l)
        {
            WaitForLoadAssetBundle bundle = AssetBundleManager.instance.GetAssetBundle(name);
            if (bundle != null)
            {
                bundle.IncRef();
            }
        }

        w.Dispose();
        yield return "ok";
    }

    /// <summary>
    /// Starts a request at once and tracks it in the waiting list. A request that is already
    /// LOADED, such as a cached bundle download, is neither started nor tracked, and scheduling a
    /// request that is still LOADING is asserted against.
    /// </summary>
    public static void ScheduleWaitForRequest(IWaitForLoad w)
    {
        GlobalManager.Assert(w.state != IWaitForLoad.STATE.LOADING);
        if (w.state != IWaitForLoad.STATE.LOADED)
        {
            m_waitingList.Add(w);
            _inst.StartCoroutine(w.StartLoad());            
            GlobalManager.Assert(w.state != IWaitForLoad.STATE.UNLOADED);
        }
    }

    /// <summary>
    /// Frees unused Unity assets, then both object pools, then unused bundles, and finally forces a
    /// garbage collection.
    /// </summary>
    public static void UnloadUnusedResources()
    {
        Resources.UnloadUnusedAssets();

        ResourceObjectPool.instance.UnloadUnusedObjects(false);
        EmptyObjectPool.instance.UnloadUnusedObjects(false);

        AssetBundleManager.instance.UnloadUnusedBundles();

        System.GC.Collect();
    }

    public override IEnumerator Test()
    {
        yield return 0;
    }

    /// <summary>
    /// Maps the runtime platform to the server folder name. Any platform not listed, including
    /// desktop builds and the editor, falls back to the WebPlayer folder.
    /// </summary>
    private static string GetBundleType()
    {
        if (Application.platform == RuntimePlatform.OSXWebPlayer 
            || Application.platform == RuntimePlatform.WindowsWebPlayer)
        {
            return S_WEBPLAYER;
        }
        else if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            return S_WEBGL;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return S_IOS;
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            return S_ANDROID;
        }
        else if (Application.platform == RuntimePlatform.WP8Player)
        {
            return S_WP8;
        }
        else if (Application.platform == RuntimePlatform.WSAPlayerARM
            || Application.platform == RuntimePlatform.WSAPlayerX64
            || Application.platform == RuntimePlatform.WSAPlayerX86)
        {
            return S_WSA;
        }

        return S_WEBPLAYER;    
    }
}
