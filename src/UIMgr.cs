/*
 * Manages UI screens by name. Each screen is loaded once from Resources "ui/<name>" and parented
 * under a persistent UIRoot, which also holds the orthographic UI camera; after that it is cached
 * and only shown or hidden. ShowUI closes conflicting screens, plays an opening animation and
 * fires "ui_show.<name>" through the EventController, holding the event back until the screen's
 * XUI has finished initialising. UIOpenRecordMgr logs screens whose XUI sets isNeedGoBack in a
 * two-level history, where each full-screen record holds a stack of sub-screen records, and
 * CloseUI walks back through that history. The other helpers cover message boxes, effects, sound,
 * panel depth and coordinate conversion.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One history entry: a screen's name and show parameters, plus, for a full-screen entry, the
/// sub-screens opened over it in order, newest last.
/// </summary>
class UIOpenRecord
{
    public string               uiName; // maybe "" empty;
    public JsonTree             cfg;    // maybe null;

    /// <summary>
    /// Created when the first sub-screen is added and null until then; PopUIOpenRecord and the
    /// static RemoveUIOpenRecord both accept a null list.
    /// </summary>
    public List<UIOpenRecord>   m_subUIOpenRecords;

    public UIOpenRecord(string name, JsonTree cfg)
    {
        this.uiName = name;
        this.cfg = cfg;
    }

    public void AddSubUIOpenRecord(string name, JsonTree cfg)
    {
        if (m_subUIOpenRecords == null)
        {
            m_subUIOpenRecords = new List<UIOpenRecord>();
        }
        UIOpenRecord.AddUIOpenRecord(m_subUIOpenRecords, name, cfg);
    }

    public void RemoveUIOpenRecord(string uiName)
    {
        UIOpenRecord.RemoveUIOpenRecord(m_subUIOpenRecords, uiName);
    }

    /// <summary>
    /// Removes and returns the newest sub-screen entry, or returns null when there is none; callers
    /// read null as meaning the full-screen entry itself is the top of the history.
    /// </summary>
    public UIOpenRecord PopUIOpenRecord()
    {
        if (m_subUIOpenRecords == null || m_subUIOpenRecords.Count == 0)
        {
            return null;
        }

        int lastIndex = m_subUIOpenRecords.Count;
        UIOpenRecord last = m_subUIOpenRecords[lastIndex - 1];
        m_subUIOpenRecords.RemoveAt(lastIndex - 1);

        return last;
    }

    /// <summary>
    /// Pushes a new record unless the top record already has the same name, in which case only that
    /// record's cfg is replaced. Showing the screen on top again therefore updates it in place and
    /// adds no duplicate: showing "Bag" twice in a row leaves one "Bag" record holding the second
    /// call's parameters.
    /// </summary>
    public static void AddUIOpenRecord(List<UIOpenRecord> recordList, string uiName, JsonTree cfg)
    {
        int count = recordList.Count;
        if (count == 0)
        {
            recordList.Add(new UIOpenRecord(uiName, cfg));
        }
        else
        {
            var last = recordList[count - 1];
            if (last.uiName == uiName)
            {
                last.cfg = cfg;
            }
            else
            {
	            recordList.Add(new UIOpenRecord(uiName, cfg));
            }
        }
    }

    /// <summary>
    /// Removes only the top record, and only when its name matches; a matching name deeper in the
    /// list, a null list or an empty list leaves everything unchanged.
    /// </summary>
    public static void RemoveUIOpenRecord(List<UIOpenRecord> recordList, string uiName)
    {
        if (recordList == null || recordList.Count == 0)
        {
            return;
        }

        UIOpenRecord last = recordList[recordList.Count - 1];
        if (last.uiName == uiName)
        {
            recordList.RemoveAt(recordList.Count - 1);
        }
    }
};

/// <summary>
/// Global back-navigation history. ShowUI adds to it through AddUIRecord, and BackToLastUI and
/// ShowLastUI unwind it, with their coroutines hosted on GlobalManager.
/// </summary>
public class UIOpenRecordMgr
{
	/// <summary>
	/// Stack of full-screen records, newest last; each sub-screen is filed under whichever
	/// full-screen record is on top when it opens.
	/// </summary>
	private List<UIOpenRecord> m_fullScreenUIRecordList = new List<UIOpenRecord>();
	// 单例模式
	// instance
	static UIOpenRecordMgr m_instance = new UIOpenRecordMgr();
    public static UIOpenRecordMgr instance
    {
        get { return m_instance; }
    }

    void Awake()
    {
        m_instance = this;
    }

	/// <summary>
	/// Empties the history; after this, ShowLastUI falls back to "MainUI".
	/// </summary>
	public void Init()
	{
		m_fullScreenUIRecordList.Clear();
	}
	
	/// <summary>
	/// Screens without an XUI are not tracked. A full-screen screen goes on the top-level stack;
	/// any other screen is attached to the current top full-screen record.
	/// </summary>
	public void AddUIRecord(GameObject ui, JsonTree cfg)
	{
		var xui = ui.GetComponent<XUI>();
		if (xui == null)
		{
			return;
		}
		
		if (m_fullScreenUIRecordList == null)
		{
			m_fullScreenUIRecordList = new List<UIOpenRecord>();
		}
		if (xui.isFullScreenType)
		{
            UIOpenRecord.AddUIOpenRecord(m_fullScreenUIRecordList, xui.uiName, cfg);

		}
		else
		{
			if (m_fullScreenUIRecordList.Count == 0) // 防止没有fullScreenUI打开，就开了子UI
			{
                // The placeholder's name is empty, and ShowUI rejects empty names, so replaying
                // this level later opens nothing.
                UIOpenRecord.AddUIOpenRecord(m_fullScreenUIRecordList, string.Empty, null);
			}

			var fullScreenRecord = m_fullScreenUIRecordList[m_fullScreenUIRecordList.Count - 1];
            fullScreenRecord.AddSubUIOpenRecord(xui.uiName, cfg);
		}
	}
	
	/// <summary>
	/// Works like AddUIRecord in reverse, but only pops when the named screen is the newest entry
	/// at its level; closing an older screen leaves its record where it is.
	/// </summary>
	public void RemoveUIRecord(GameObject ui)
	{
		var xui = ui.GetComponent<XUI>();
		if (xui == null)
		{
			return;
		}
		
		if (m_fullScreenUIRecordList == null || m_fullScreenUIRecordList.Count == 0)
		{
			//可能 m_fullScreenUIRecordList 被 PopLastUI 给 Remove 调了
			return;
		}

		if (xui.isFullScreenType)
		{
            UIOpenRecord.RemoveUIOpenRecord(m_fullScreenUIRecordList, xui.uiName);
		}
		else
		{
			var fullScreenRecord = m_fullScreenUIRecordList[m_fullScreenUIRecordList.Count - 1];
			fullScreenRecord.RemoveUIOpenRecord(xui.uiName);
		}
	}

	/// <summary>
	/// Takes the single newest entry off the history: the top full-screen record's newest
	/// sub-screen if there is one, otherwise the full-screen record itself. For a history of A with
	/// subs x and y, successive calls return y, then x, then A, and the list is left empty.
	/// </summary>
	private UIOpenRecord PopLastUI()
	{
		if (m_fullScreenUIRecordList == null || m_fullScreenUIRecordList.Count == 0)
		{
			return null;
		}

		int fullScreenUICount = m_fullScreenUIRecordList.Count;
		UIOpenRecord lastFullScreenUIRecord = m_fullScreenUIRecordList[fullScreenUICount - 1];
		UIOpenRecord lastSubUIRecord = lastFullScreenUIRecord.PopUIOpenRecord();
		if (lastSubUIRecord == null)
		{
			// 没有子UI打开
			// 把fullScreenUI删掉
			m_fullScreenUIRecordList.RemoveAt(fullScreenUICount - 1);
			return lastFullScreenUIRecord;
		}
		else
		{
			// 先把最后一个SubUI 弹出来
			return lastSubUIRecord;
		}
	}

    /// <summary>
    /// Reopens the newest sub-screen recorded under the given full-screen screen; it does nothing
    /// unless that screen is the top full-screen entry.
    /// </summary>
    public void ShowSubUI(GameObject fullScreenUI)
	{
		if (m_fullScreenUIRecordList == null || m_fullScreenUIRecordList.Count == 0)
		{
			return;
		}

		var xui = fullScreenUI.GetComponent<XUI>();
		if (xui == null)
		{
			return;
		}

		int fullScreenUICount = m_fullScreenUIRecordList.Count;
		UIOpenRecord lastFullScreenUIRecord = m_fullScreenUIRecordList[fullScreenUICount - 1];

		if (lastFullScreenUIRecord.uiName == xui.uiName)
		{
			UIOpenRecord lastSubUIRecord = lastFullScreenUIRecord.PopUIOpenRecord();
			if (lastSubUIRecord != null)
			{
				// The record was popped just above, and showing the screen through ShowUIAsync
				// files it again under this full-screen record.
				GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync(lastSubUIRecord.uiName, lastSubUIRecord.cfg, false));
			}
		}
	}

	/// <summary>
	/// Hides the newest entry's screen with SystemCloseUI, which leaves the records alone, so the
	/// pop is the only change to the history; it then reshows whatever is now on top.
	/// </summary>
	private IEnumerator _BackToLastUIAsync()
	{
		var lastRecord = PopLastUI();
		if (lastRecord != null)
		{
			UIMgr.instance.SystemCloseUI(lastRecord.uiName);
		}
		yield return GlobalManager.instance.StartCoroutine(ShowLastUIAsync());
	}

	// 返回到上一个UI
	public void BackToLastUI()
	{
		// Fire-and-forget form. Yield on BackToLastUIAsync instead when the caller must wait until
		// the previous screen has initialised.
		GlobalManager.instance.StartCoroutine(_BackToLastUIAsync());
	}
	
	public IEnumerator BackToLastUIAsync()
	{
		yield return GlobalManager.instance.StartCoroutine(_BackToLastUIAsync());
	}

	/// <summary>
	/// Reshows the top of the history without losing it: the record is popped here and added back
	/// when ShowUI records the screen again.
	/// </summary>
	private IEnumerator _ShowLastUIAsync()
	{
		if (m_fullScreenUIRecordList == null || m_fullScreenUIRecordList.Count == 0)
		{
			// With nothing left to go back to, the main screen is opened.
			yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync("MainUI", null, false));
			yield break;
		}

		int fullScreenUICount = m_fullScreenUIRecordList.Count;
		UIOpenRecord lastFullScreenUIRecord = m_fullScreenUIRecordList[fullScreenUICount - 1];
		UIOpenRecord lastSubUIRecord = lastFullScreenUIRecord.PopUIOpenRecord();
		if (lastSubUIRecord == null)
		{
			// 没有子UI打开
			// 把fullScreenUI删掉
			m_fullScreenUIRecordList.RemoveAt(fullScreenUICount - 1);
		
			// The full-screen entry was removed just above; showing the screen pushes it back with
			// its saved cfg.
			yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync(lastFullScreenUIRecord.uiName, lastFullScreenUIRecord.cfg, false));
		}
		else
		{
			// A full-screen screen is only reshown when something has closed it. It must be shown
			// before the sub-screen, because a full-screen show closes every other screen. Its
			// record is not duplicated, since AddUIOpenRecord only updates the cfg of a top record
			// with the same name.
			if (!UIMgr.instance.IsUIActive(lastFullScreenUIRecord.uiName))
			{
				yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync(lastFullScreenUIRecord.uiName, lastFullScreenUIRecord.cfg, false));
			}
			 
			// Shown after the full-screen screen, so that screen's record is on top when this
			// sub-screen is filed under it again.
			yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync(lastSubUIRecord.uiName, lastSubUIRecord.cfg, false));
		}
	}

	// 显示上一个UI(不关闭)
	public void ShowLastUI()
	{
		GlobalManager.instance.StartCoroutine(_ShowLastUIAsync());
	}
	
	public IEnumerator ShowLastUIAsync()
	{
		yield return GlobalManager.instance.StartCoroutine(_ShowLastUIAsync());
	}
}

/// <summary>
/// Sent to MessageBoxUI as a name string, "OK" or "OK_CANCEL".
/// </summary>
public enum MessageBoxMode
{
    OK,
    OK_CANCEL,
}

// UI 管理：按名字显示/关闭界面（界面来自 Resources/ui/<name>），消息框，界面事件
public class UIMgr : MonoBehaviour
{
    /// <summary>
    /// Gap left between the highest active panel depth and a panel brought to the front.
    /// </summary>
    const int FRONT_DEPTH_STEP = 10;

    // 界面的设计尺寸（UI 根节点下一个单位为一个像素）
    const float DESKTOP_WIDTH = 960f;
    const float DESKTOP_HEIGHT = 640f;

    public enum UISlideType
    {
        RIGHT_TO_LEFT,
        LEFT_TO_RIGHT,
    }

    /// <summary>
    /// Set in Awake, and null until that Awake has run.
    /// </summary>
    static UIMgr s_instance;
    public static UIMgr instance
    {
        get { return s_instance; }
    }

    private GameObject m_uiRoot;
    /// <summary>
    /// Loaded screens by name. Entries stay after a screen is hidden so it can be reused; a screen
    /// destroyed elsewhere reads as missing in FindUI.
    /// </summary>
    private Dictionary<string, GameObject> m_uis = new Dictionary<string, GameObject>();
    /// <summary>
    /// Highest depth handed out by BringFront; the value only ever grows.
    /// </summary>
    private int m_frontDepth;

    // 界面事件：ui_show.<name>, ui_restore.<name> ...
    public EventController eventService
    {
        get;
        private set;
    }

    public GameObject uiRoot
    {
        get { return m_uiRoot; }
    }

    public Camera uiCamera
    {
        get;
        private set;
    }

    /// <summary>
    /// Builds the UI root and camera. The root survives scene loads, so the screens parented under
    /// it persist too.
    /// </summary>
    void Awake()
    {
        s_instance = this;

        // UI 根节点：界面与 UI 摄像机同级
        m_uiRoot = new GameObject("UIRoot");
        DontDestroyOnLoad(m_uiRoot);
        eventService = m_uiRoot.AddComponent<EventController>();
        GameObject cam = m_uiRoot.CheckCreateChildObject("UICamera");
        uiCamera = cam.AddComponent<Camera>();
        uiCamera.orthographic = true;
        // Half of the 640 design height, so the view spans 640 world units vertically and, at the
        // set aspect, 960 horizontally.
        uiCamera.orthographicSize = DESKTOP_HEIGHT / 2;
        uiCamera.aspect = DESKTOP_WIDTH / DESKTOP_HEIGHT;
        uiCamera.pixelHeight = DESKTOP_HEIGHT;
        cam.AddComponent<UICamera>();
    }

    public GameObject FindUI(string name)
    {
        GameObject ui;
        // The second test uses Unity's overloaded null check, so a destroyed screen is treated as
        // not loaded.
        if (m_uis.TryGetValue(name, out ui) && ui != null)
        {
            return ui;
        }
        return null;
    }

    public bool IsUIActive(string name)
    {
        GameObject ui = FindUI(name);
        return ui != null && ui.activeSelf;
    }

    /// <summary>
    /// A screen without an XUI counts as started at once.
    /// </summary>
    public bool IsUIStarted(GameObject ui)
    {
        if (ui == null)
        {
            return false;
        }
        XUI xui = ui.GetComponent<XUI>();
        return xui == null || xui.IsInitOver();
    }

    /// <summary>
    /// Returns the cached instance when there is one. Otherwise the prefab is instantiated once and
    /// cached, so later shows reuse the same object and its state; a missing prefab is logged and
    /// nothing is cached.
    /// </summary>
    private GameObject LoadUI(string name)
    {
        GameObject ui = FindUI(name);
        if (ui != null)
        {
            return ui;
        }

        GameObject prefab = Resources.Load<GameObject>("ui/" + name);
        if (prefab == null)
        {
            Debug.LogError("ui not found: " + name);
            return null;
        }

        ui = NGUITools.AddChild(m_uiRoot, prefab);
        ui.name = name;
        m_uis[name] = ui;
        return ui;
    }

    public void ShowUI(string name)
    {
        ShowUI(name, null);
    }

    public void ShowUI(string name, JsonTree ps)
    {
        ShowUI(name, ps, false);
    }

    // restore: 触发 ui_restore 而不是 ui_show
    private XUI ShowUI(string name, JsonTree ps, bool restore)
    {
        // A null or empty name is rejected before any loading, which is also how the empty-named
        // placeholder history record ends up ignored.
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        GameObject ui = LoadUI(name);
        if (ui == null)
        {
            return null;
        }

        // Listeners always receive a JsonTree, never null.
        if (ps == null)
        {
            ps = new JsonTree();
        }

        XUI xui = ui.GetComponent<XUI>();
        if (xui != null)
        {
            // Recorded before the other screens are closed below; those closes go through
            // SystemCloseUI, so they leave the history untouched.
            if (xui.isNeedGoBack)
            {
                UIOpenRecordMgr.instance.AddUIRecord(ui, ps);
            }

            // 同一互斥组的界面只开一个，全屏界面关掉其他所有界面（它显示时再打开它自己的附属界面）
            foreach (GameObject other in new List<GameObject>(m_uis.Values))
            {
                XUI otherUI = other != null ? other.GetComponent<XUI>() : null;
                // Skips destroyed entries, screens without an XUI, this screen itself and screens
                // that are already hidden.
                if (otherUI == null || otherUI == xui || !other.activeSelf)
                {
                    continue;
                }
                // 新手引导的界面留在界面之上（引导等着它们的点击）
                if (otherUI is UIGuideClick || otherUI is UIGuideDialog || otherUI is UIGuideHeroDialog)
                {
                    continue;
                }
                // Two screens conflict only when both have the same non-empty mutexGroup; a
                // full-screen screen closes every other active screen whatever its group, except
                // the guide screens.
                bool sameGroup = !string.IsNullOrEmpty(xui.mutexGroup) && otherUI.mutexGroup == xui.mutexGroup;
                if (sameGroup || xui.isFullScreenType)
                {
                    SystemCloseUI(otherUI.uiName);
                }
            }
        }

        // The opening animation plays only when the screen goes from hidden to shown; showing a
        // screen that is already visible only fires the event again.
        bool wasActive = ui.activeSelf;
        ui.SetActive(true);
        if (!wasActive && xui != null)
        {
            PlayShowAnimation(ui, xui.animationMode);
        }

        string eventName = (restore ? "ui_restore." : "ui_show.") + name;
        // While the XUI is still initialising, the event is queued as its start callback, so it
        // fires only once initialisation completes; the lambda captures eventName and ps.
        if (xui != null && !xui.IsInitOver())
        {
            xui.SetStartCallback(() => eventService.FireEvent(eventName, ps));
        }
        else
        {
            eventService.FireEvent(eventName, ps);
        }
        return xui;
    }

    /// <summary>
    /// SCALE grows the root from half size to full over 0.2 s. ALPHA fades from 0 to 1 over 0.2 s
    /// and is skipped when the root has no UIRect. Any other mode shows the screen with no
    /// animation.
    /// </summary>
    private void PlayShowAnimation(GameObject ui, XUI.ANIMATION_MODE mode)
    {
        if (mode == XUI.ANIMATION_MODE.SCALE)
        {
            ui.transform.localScale = Vector3.one * 0.5f;
            TweenScale.Begin(ui, 0.2f, Vector3.one);
        }
        else if (mode == XUI.ANIMATION_MODE.ALPHA)
        {
            UIRect rect = ui.GetComponent<UIRect>();
            if (rect != null)
            {
                rect.alpha = 0f;
                TweenAlpha.Begin(ui, 0.2f, 1f);
            }
        }
    }

    public IEnumerator ShowUIAsync(string name, JsonTree ps)
    {
        return ShowUIAsync(name, ps, false);
    }

    // 显示界面，等到界面初始化完成
    public IEnumerator ShowUIAsync(string name, JsonTree ps, bool restore)
    {
        XUI xui = ShowUI(name, ps, restore);
        // Polls once per frame until initialisation completes; a failed load or a screen without
        // an XUI ends the wait at once.
        while (xui != null && !xui.IsInitOver())
        {
            yield return null;
        }
    }

    // 关闭界面；需要返回的界面回到上一个界面
    public void CloseUI(string name)
    {
        // Does nothing for a screen that is not loaded or is already hidden.
        GameObject ui = FindUI(name);
        if (ui == null || !ui.activeSelf)
        {
            return;
        }

        XUI xui = ui.GetComponent<XUI>();
        if (xui != null && xui.isNeedGoBack)
        {
            // BackToLastUI hides the newest history entry whatever its name, so this screen closes
            // here only when it is that entry; the previous screen is then reshown.
            UIOpenRecordMgr.instance.BackToLastUI();
        }
        else
        {
            SystemCloseUI(name);
        }
    }

    // 关闭界面，不改动返回记录
    public void SystemCloseUI(string name)
    {
        // Only deactivates the screen; the object stays cached for the next ShowUI and the history
        // is left as it is.
        GameObject ui = FindUI(name);
        if (ui != null)
        {
            ui.SetActive(false);
        }
    }

    // 调用界面上的方法
    public void OnEvent(string uiName, string method)
    {
        OnEvent(uiName, method, null);
    }

    public void OnEvent(string uiName, string method, JsonTree ps)
    {
        GameObject ui = FindUI(uiName);
        if (ui != null && ui.activeInHierarchy)
        {
            // Reaches only screens that are active in the hierarchy; if no component has the
            // method, SendMessage does nothing.
            ui.SendMessage(method, ps, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Raises the panel above every other active loaded screen. Example: with m_frontDepth at 0 and
    /// other panels at depths 3 and 12, the depth becomes 22; calling again straight away gives 32,
    /// because the stored depth keeps growing.
    /// </summary>
    public void BringFront(XUI xui)
    {
        UIPanel panel = xui.GetComponent<UIPanel>();
        if (panel == null)
        {
            return;
        }

        foreach (GameObject ui in m_uis.Values)
        {
            UIPanel other = ui != null && ui.activeSelf ? ui.GetComponent<UIPanel>() : null;
            if (other != null && other != panel)
            {
                m_frontDepth = Mathf.Max(m_frontDepth, other.depth);
            }
        }
        m_frontDepth += FRONT_DEPTH_STEP;
        panel.depth = m_frontDepth;
    }

    /// <summary>
    /// Restores the depth the XUI stored in m_initDepth, undoing BringFront; m_frontDepth is not
    /// lowered.
    /// </summary>
    public void BringBack(XUI xui)
    {
        UIPanel panel = xui.GetComponent<UIPanel>();
        if (panel != null)
        {
            panel.depth = xui.m_initDepth;
        }
    }

    //////////////////////////消息//////////////////////////

    // 自动消失的提示：s_ 开头的是文本键
    public void ShowMessage(string msg)
    {
        // The text is passed as "msg"; as the note above says, strings starting with s_ are text
        // keys.
        ShowUI("AutoHiddenMessageUI", JsonTree.Create("msg", msg));
    }

    public void ShowMessageBox(string msg)
    {
        ShowMessageBox(msg, MessageBoxMode.OK, null);
    }

    // 消息框：回调参数 btnIndex 为 1 表示确定，0 表示取消
    public void ShowMessageBox(string msg, MessageBoxMode mode, UIEventCallback cb)
    {
        // The callback travels inside the parameters as "cb", and the mode is sent by name.
        ShowUI("MessageBoxUI", JsonTree.Create("msg", msg, "mode", mode.ToString(), "cb", cb));
    }

    public void ShowOKCancelMessageBox(string msg, EventDelegate.Callback ok)
    {
        ShowOKCancelMessageBox(msg, ok, null);
    }

    public void ShowOKCancelMessageBox(string msg, EventDelegate.Callback ok, EventDelegate.Callback cancel)
    {
        ShowMessageBox(msg, MessageBoxMode.OK_CANCEL, (JsonTree ps) =>
        {
            // Any btnIndex other than 1 takes the cancel path; a null ok or cancel callback is
            // skipped.
            if (ps.GetInt("btnIndex") == 1)
            {
                if (ok != null)
                {
                    ok();
                }
            }
            else if (cancel != null)
            {
                cancel();
            }
        });
    }

    // 等待消息框关闭，结果为 "ok" 或 "cancel"
    public IEnumerator ShowOKMessageBoxAsync(string msg)
    {
        return WaitMessageBox(msg, MessageBoxMode.OK);
    }

    public IEnumerator ShowOKCancelMessageBoxAsync(string msg)
    {
        return WaitMessageBox(msg, MessageBoxMode.OK_CANCEL);
    }

    /// <summary>
    /// Turns the callback into a coroutine. It yields null each frame until the box answers, then
    /// yields the string "ok" or "cancel" as its final value, which a caller driving the enumerator
    /// reads from Current. If the callback never fires, the wait never ends.
    /// </summary>
    private IEnumerator WaitMessageBox(string msg, MessageBoxMode mode)
    {
        string result = null;
        ShowMessageBox(msg, mode, (JsonTree ps) =>
        {
            result = ps.GetInt("btnIndex") == 1 ? "ok" : "cancel";
        });
        while (result == null)
        {
            yield return null;
        }
        yield return result;
    }

    //////////////////////////特效、声音//////////////////////////

    public GameObject PlayFX(UIWidget target, string fxPath, float duration)
    {
        return PlayFX(target, fxPath, duration, null);
    }

    // 在控件处播放 UI 特效，显示在控件之前；duration 为 0 时一直保留
    public GameObject PlayFX(UIWidget target, string fxPath, float duration, GameObject parent)
    {
        // The prefab is loaded on every call; a missing one is logged and null is returned.
        GameObject prefab = Resources.Load<GameObject>(fxPath);
        if (prefab == null)
        {
            Debug.LogError("fx not found: " + fxPath);
            return null;
        }

        // Parented under parent when one is given, otherwise under the target widget, then moved
        // to the target's world position.
        GameObject fx = NGUITools.AddChild(parent != null ? parent : target.gameObject, prefab);
        fx.SetPosition(target.transform.position);
        // With the default FRONT type, the modifier keeps the effect's renderers one queue above
        // the target's panel, so the effect draws over the target.
        fx.CheckAddComponent<UIFXRenderQueueModifier>().m_target = target;
        // A duration of 0 or less keeps the effect until something else destroys it.
        if (duration > 0f)
        {
            Destroy(fx, duration);
        }
        return fx;
    }

    // 界面声音
    public AudioSource PlaySound(string path)
    {
        // Sets the new clip on the AudioSource obtained from the UI root and plays it once, with
        // looping turned off.
        AudioSource source = m_uiRoot.CheckAddComponent<AudioSource>();
        source.clip = Resources.Load<AudioClip>(path);
        source.loop = false;
        source.Play();
        return source;
    }

    // 控件所在 panel 的渲染队列（NGUI 从 3000 开始按 panel 深度排）
    public static int FindMaxRenderQueue(GameObject go)
    {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(go);
        // Example: a nearest parent panel at depth 7 gives 3007; with no panel, the base of 3000
        // is returned.
        return 3000 + (panel != null ? panel.depth : 0);
    }

    //////////////////////////工具//////////////////////////

    public void RemoveAllChildren(GameObject go)
    {
        go.DestroyAllChildren();
    }

    public static void AdjustDepthRecursive(GameObject go)
    {
        AdjustDepthRecursive(go, false);
    }

    // 子孙控件的深度依次排在 go 的父控件之上
    public static void AdjustDepthRecursive(GameObject go, bool includeInactive)
    {
        // Numbering starts just above the nearest UIWidget at or above go's parent, or at 0 when
        // there is none.
        UIWidget parent = go.transform.parent != null ? NGUITools.FindInParents<UIWidget>(go.transform.parent.gameObject) : null;
        int depth = parent != null ? parent.depth : 0;
        // GetComponentsInChildren includes go's own widget and lists widgets in hierarchy order;
        // inactive widgets are skipped unless includeInactive is true.
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(includeInactive))
        {
            // Example: with a parent widget at depth 4 and three widgets under go, they get depths
            // 5, 6 and 7.
            w.depth = ++depth;
        }
    }

    // 盖章效果：放大显示后缩回原大小
    public static void StampEffect(GameObject go, EventDelegate.Callback cb)
    {
        // Activated first so the tween can run; the object starts at three times its current
        // scale, shrinks back over 0.2 s, and then cb runs.
        go.SetActive(true);
        Vector3 scale = go.transform.localScale;
        go.transform.localScale = scale * 3f;
        TweenScale.Begin(go, 0.2f, scale).SetOnFinished(cb);
    }

    // 面板从屏幕一侧滑入到当前位置
    public static void SlideOutEffect(GameObject go, UISlideType type, EventDelegate.Callback cb)
    {
        Vector3 pos = go.transform.localPosition;
        // Starts one design width (960) to the right for RIGHT_TO_LEFT or to the left for
        // LEFT_TO_RIGHT, then tweens back to the original local position over 0.3 s.
        go.transform.localPosition = pos + new Vector3(type == UISlideType.RIGHT_TO_LEFT ? DESKTOP_WIDTH : -DESKTOP_WIDTH, 0f, 0f);
        TweenPosition.Begin(go, 0.3f, pos, false).SetOnFinished(cb);
    }

    // 移动对象，使其控件都在屏幕内
    public static void EnsureUIInDesktop(GameObject go)
    {
        // The bounds are ±480 by ±320 around the UI camera position, and world positions are
        // compared directly against these design-size half extents.
        Vector3 center = GlobalManager.uiCamera.transform.position;
        Vector2 half = new Vector2(DESKTOP_WIDTH / 2f, DESKTOP_HEIGHT / 2f);
        Vector3 offset = Vector3.zero;
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>())
        {
            foreach (Vector3 corner in w.worldCorners)
            {
                // The offset found so far is already applied, so each corner is tested at its
                // shifted place. Example: a corner 500 right of centre moves the offset by −20.
                // When the content is larger than the bounds, later corners can undo earlier
                // shifts.
                Vector3 p = corner + offset - center;
                if (p.x > half.x) offset.x -= p.x - half.x;
                if (p.x < -half.x) offset.x += -half.x - p.x;
                if (p.y > half.y) offset.y -= p.y - half.y;
                if (p.y < -half.y) offset.y += -half.y - p.y;
            }
        }
        go.transform.position += offset;
    }

    // 场景中的位置 → UI 中对应的位置
    public static Vector3 WorldPosToUIWorldPos(Vector3 worldPos)
    {
        // Projects through the main camera into viewport space, maps that point into the UI
        // camera's world space, then sets z to 0.
        Vector3 viewport = GlobalManager.mainCamera.WorldToViewportPoint(worldPos);
        Vector3 pos = GlobalManager.uiCamera.ViewportToWorldPoint(viewport);
        pos.z = 0f;
        return pos;
    }

    // 场景中的位置 → HUD 根节点下的位置
    public static Vector3 WorldPosToDesktopPos(Vector3 worldPos)
    {
        return UIWorldPosToDesktopPos(WorldPosToUIWorldPos(worldPos));
    }

    public static Vector3 UIWorldPosToDesktopPos(Vector3 uiWorldPos)
    {
        // The result is in hudRoot's local space.
        return GlobalManager.hudRoot.transform.InverseTransformPoint(uiWorldPos);
    }

    // 把 w 放在参考控件的上方（上方放不下时放在下方）
    public static void SetWidgetPosNearRef(UIWidget w, UIWidget refWidget)
    {
        // NGUI world corners run bottom-left, top-left, top-right, bottom-right, so these are the
        // midpoints of the top and bottom edges.
        Vector3[] corners = refWidget.worldCorners;
        Vector3 top = (corners[1] + corners[2]) / 2f;
        Vector3 bottom = (corners[0] + corners[3]) / 2f;
        float halfHeight = w.height / 2f;
        Vector3 pos = top + new Vector3(0f, halfHeight, 0f);
        // Flips w below the reference when its top edge would pass 320 above the UI camera.
        // Example: a top edge 250 above the camera and a height of 200 put the centre at 350 and
        // the top at 450, so w goes below.
        if (pos.y + halfHeight - GlobalManager.uiCamera.transform.position.y > DESKTOP_HEIGHT / 2f)
        {
            pos = bottom - new Vector3(0f, halfHeight, 0f);
        }
        w.transform.position = pos;
        EnsureUIInDesktop(w.gameObject);
    }

    // 金币是否足够，不够时提示
    public static bool CheckHaveMoney(int money)
    {
        // Shows the not-enough message and returns false when the main actor's "money" property is
        // below the amount; an equal amount counts as enough.
        if (GlobalManager.main_actor.GetPropController().GetInt("money") < money)
        {
            instance.ShowMessage("s_not_enough_money");
            return false;
        }
        return true;
    }

    public static bool CheckHaveDiamond(int diamond)
    {
        if (GlobalManager.main_actor.GetPropController().GetInt("diamond") < diamond)
        {
            instance.ShowMessage("s_not_enough_diamond");
            return false;
        }
        return true;
    }

    // 资源（奖励键）对应的图标
    public static string GetResourceIcon(string resourceKey)
    {
        // Keys not listed here return null.
        switch (resourceKey)
        {
            case "money": return "Icon_coin";
            case "diamond": return "Icon_diamond";
            case "honor": return "arena_honor";
            case "e_medal": return "icon_adventure_medal";
            case "energy": return "icon_energy";
            case "exp": return "EXP";
            case "stamina": return "Icon_stamina";
        }
        return null;
    }
}
