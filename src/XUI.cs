/*
 * Base class for UI windows. Start subscribes to ui_show and ui_restore events named after the
 * game object, records the panel depth, wires a "Close" button and gives the top frame a collider.
 * It then calls the subclass OnStart, marks init as done and runs a one-shot start callback.
 * OnShow applies the modal shade and blur and brings the window forward, and OnClose, fired from
 * OnDisable after init, undoes this. Windows can also hold named groups of children in which only
 * one is shown, with an optional alpha fade.
 */
using UnityEngine;
using System.Collections.Generic;

public class XUI : XUIBehaviour  {
    /// <summary>
    /// Set only at the end of a successful Start; until then OnDisable skips OnClose and the base
    /// disable.
    /// </summary>
    bool m_initOver = false;
    MODAL_TYPE m_modal;
    bool m_isNeedGoBack;
    protected bool isSupportRestore;
    public enum MODAL_TYPE
    {
        NONE,
        MODAL,
        MODAL_WITH_DARK,
        MODAL_WITH_BLUR,
    }

    public enum UI_TYPE
    {
        POP,
        FULL_SCREEN,
        FULL_SCREEN_TAB,
    }

    public string uiName
    {
        get
        {
            return gameObject.name;
        }
    }

    public MODAL_TYPE modal
    {
        get
        {
            return m_modal;
        }

        protected set
        {
            m_modal = value;
        }
    }

    public bool isNeedGoBack
    {
        get
        {
            return m_isNeedGoBack;
        }

        protected set
        {
            m_isNeedGoBack = value;
        }
    }

    public UI_TYPE uiType
    {
        get
        {
            return m_uiType;
        }

        protected set
        {
            m_uiType = value;
        }
    }

    public bool isFullScreenType
    {
        get
        {
            return uiType == UI_TYPE.FULL_SCREEN || uiType == UI_TYPE.FULL_SCREEN_TAB;
        }
    }

    public enum ANIMATION_MODE
    {
        NONE,
        SCALE,
        ALPHA,
    }

    public ANIMATION_MODE animationMode
    {
        get
        {
            return m_animationMode;
        }

        protected set
        {
            m_animationMode = value;
        }
    }


    public string mutexGroup
    {
        get
        {
            return m_mutexGroup;
        }

        set
        {
            m_mutexGroup = value;
        }
    }

    protected bool m_autoBringFront = true;
    protected string m_mutexGroup = null;


    /// <summary>
    /// Maps a group name to child object names; AddSwitchUI does not check for duplicates.
    /// </summary>
    Dictionary<string, List<string>> m_switchUIs = new Dictionary<string, List<string>>();


    private GameObject m_topFrame;
    public void Start()
    {
        try
        {
            UIMgr.instance.eventService.SetEventListener("ui_show." + uiName, this, OnShow);
            // Windows that do not support restore rerun the full OnShow, including the modal
            // setup.
            UIMgr.instance.eventService.SetEventListener("ui_restore." + uiName, this, (e) =>
            {
                if (!isSupportRestore)
                {
                    OnShow(e);
                }
                else
                {
                    OnRestore(e);
                }
            });
            m_initDepth = depth;

            UIButton btnClose = xButton("Close");
            if (btnClose)
            {
                btnClose.SetListener(() => {
                    CloseUI();
                });
            }

            CheckAndInitPopWindow();
            OnStart();
            m_initOver = true;
            // The callback runs once and is then cleared; a callback set after Start has finished
            // is never run by this path.
            if (m_startCallback != null)
            {
                m_startCallback();
                m_startCallback = null;
            }
        }
        catch (System.Exception e)
        {
            // An exception anywhere above is logged, and m_initOver stays false, so OnClose will
            // not run on disable.
            GlobalManager.LogException(e);
        }
    }

    private EventDelegate.Callback m_startCallback;
    public void SetStartCallback(EventDelegate.Callback cb)
    {
        m_startCallback = cb;
    }
    protected override void OnStart()
    {

    }

    private void InitModalType(XUI.MODAL_TYPE modalType)
    {
        // MODAL_WITH_DARK gets a dark shade, while MODAL and MODAL_WITH_BLUR get a plain shade;
        // NONE leaves the shade untouched.
        if (modalType == XUI.MODAL_TYPE.MODAL_WITH_DARK)
        {
            SetModeBoxCollider(true, true);
        }
        else if (modalType == XUI.MODAL_TYPE.MODAL || modalType == XUI.MODAL_TYPE.MODAL_WITH_BLUR)
        {
            SetModeBoxCollider(true, false);
            if (modal == MODAL_TYPE.MODAL_WITH_BLUR)
            {
                // Blur starts here and is stopped in OnClose, so the two must stay paired for
                // MODAL_WITH_BLUR windows.
                GlobalManager.mainCamera.GetComponent<CameraController>().StartBlur();
            }
        }
    }

    private void CheckAndInitPopWindow()
    {
        // Gives the top frame an auto-resizing collider matching its widget size so it catches
        // input over the window. This is skipped when m_clickThrough is set.
        if (topFrame != null && !m_clickThrough)
        {
            var boxCollider = topFrame.CheckAddComponent<BoxCollider>();
            var widget = topFrame.GetComponent<UIWidget>();
            boxCollider.size = topFrame.GetComponent<UIWidget>().localSize;
            widget.autoResizeBoxCollider = true;
            widget.ResizeCollider();
        }
    }

    protected bool m_clickThrough = false;

    protected void OnDisable()
    {
        if (m_initOver)
        {
            OnClose(XEvent.Empty);
            base.OnDisable();
        }
    }
    protected virtual void OnShow(XEvent e)
    {
        InitModalType(modal);
        if (m_autoBringFront)
        {
            UIMgr.instance.BringFront(this);
        }
        if (uiType == UI_TYPE.FULL_SCREEN || uiType == UI_TYPE.FULL_SCREEN_TAB)
            UIOpenRecordMgr.instance.ShowSubUI(gameObject);
    }

    protected virtual void OnRestore(XEvent e)
    {
        if (m_autoBringFront)
        {
            UIMgr.instance.BringFront(this);
        }
        if (uiType == UI_TYPE.FULL_SCREEN || uiType == UI_TYPE.FULL_SCREEN_TAB)
            UIOpenRecordMgr.instance.ShowSubUI(gameObject);
    }

    protected virtual void OnClose(XEvent e)
    {
        // Skips all cleanup during application quit, so no manager or camera calls are made at
        // shutdown.
        if (GlobalManager.isQuitting)
        {
            return;
        }

        if (m_autoBringFront)
        {
            UIMgr.instance.BringBack(this);
        }

        if (modal == MODAL_TYPE.MODAL_WITH_BLUR)
        {
            GlobalManager.mainCamera.GetComponent<CameraController>().StopBlur();
        }
    }

    public bool IsInitOver()
    {
        return m_initOver;
    }

    protected void CloseUI()
    {
        UIMgr.instance.CloseUI(uiName);
    }
    private UI_TYPE m_uiType;
    private ANIMATION_MODE m_animationMode;
    protected void SetModeBoxCollider(bool isModal, bool isDark)
    {
        if (isModal)
        {
            XScreenModalShade.Show(gameObject, isDark, OnClickScreen);
        }
        else
        {
            XScreenModalShade.Hide(gameObject);
        }
    }

    public int depth
    {
        get
        {
            var panel = GetComponent<UIPanel>();
            if (panel)
            {
                return panel.depth;
            }
            // Falls back to the nearest parent panel, so the object or one of its parents must
            // have a UIPanel.
            return NGUITools.FindInParents<UIPanel>(gameObject).depth;
        }
    }

    public void SwitchUI(string group, string uiName)
    {
        SwitchUI(group, uiName, true);
    }

    public void SwitchUI(string group, string uiName, bool instant)
    {
        try
        {
            List<string> uis;
            bool hadFind = false;
            // Every entry in the group is visited: the matching name is activated and all others
            // are deactivated. An unknown group or name logs an error.
            if (m_switchUIs.TryGetValue(group, out uis))
            {
                foreach (var ui in uis)
                {
                    if (ui == uiName)
                    {
                        hadFind = true;
                        SetActiveUI(gameObject.FindSubObjectRecursive(ui), true, instant);
                    }
                    else
                    {
                        SetActiveUI(gameObject.FindSubObjectRecursive(ui), false, instant);
                    }
                }
            }
            if (!hadFind)
            {
                Debug.LogError("can find ui, name:" + uiName);
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }


    private void SetActiveUI(GameObject go, bool active, bool instant)
    {
        try
        {
            // Instant mode toggles directly. Otherwise a show fades in over 0.3s from alpha 0, and
            // a hide fades out over 0.2s before deactivating.
            if (instant)
            {
                NGUITools.SetActive(go, active);
            }
            else if (active)
            {
                NGUITools.SetActive(go, active);
                // Requires a UIRect somewhere under the object, because the fade-in starts from
                // its alpha.
                var rect = go.GetComponentInChildren<UIRect>();
                rect.alpha = 0f;
                var tween = TweenAlpha.Begin(go, 0.3f, 1f);
                tween.SetOnFinished(() =>
                {
                });
            }
            else if (go.activeInHierarchy)
            {
                var tween = TweenAlpha.Begin(go, 0.2f, 0f);
                tween.SetOnFinished(() =>
                {
                    NGUITools.SetActive(go, active);
                });
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public void AddSwitchUI(string group, string uiName)
    {
        List<string> uis;
        if (m_switchUIs.TryGetValue(group, out uis))
        {
            uis.Add(uiName);
            return;
        }
        var list = new List<string>();
        list.Add(uiName);
        m_switchUIs.Add(group, list);
    }

    public bool IsActive()
    {
        return gameObject.activeInHierarchy;
    }
    protected virtual void OnClickScreen()
    {
    }

    public void MoveTo(Vector3 pos)
    {
        if (topFrame != null)
        {
            topFrame.transform.position = pos;
        }
    }
    /// <summary>
    /// UI小写
    /// </summary>
    public GameObject topFrame
    {
        get
        {
            // Cached after the first lookup, which tries a child named "UI" and then "ui".
            if (m_topFrame != null)
            {
                return m_topFrame;
            }
            m_topFrame = gameObject.FindSubObject("UI");
            if (m_topFrame == null)
                m_topFrame = gameObject.FindSubObject("ui");
            return m_topFrame;
        }
    }

    public virtual void ScreenSizeChanged()
    {
        // Reapplies the modal shade so it matches the new screen size.
        InitModalType(modal);
    }
}
