/*
 * Named events with JsonTree parameters, plus a dispatcher that calls listener callbacks,
 * optionally bound to a MonoBehaviour. EventController stores listeners per name. FireEvent walks
 * a dot-separated name from its first segment outward, so "a.b" reaches listeners of "a" and then
 * of "a.b". A handler whose behaviour is disabled is skipped but kept. A destroyed or flagged
 * handler is removed and pooled the next time its name is fired. Events and handlers come from
 * pools and implement Reset for them.
 */
using System;
using System.Collections.Generic;

public class XEvent : IResetable
{
    private static SimplePool<XEvent> s_pool = new SimplePool<XEvent>();
    private static XEvent s_empty = new XEvent();

    public string eventName;
    /// <summary>
    /// Defaults to the shared empty tree rather than null.
    /// </summary>
    public JsonTree ps = JsonTree.Empty;

    public static XEvent Empty
    {
        get { return s_empty; }
    }

    /// <summary>
    /// Creates a fresh event outside the pool, with kv turned into its parameter tree.
    /// </summary>
    public static XEvent Create(string name, params object[] kv)
    {
        XEvent e = new XEvent();
        e.eventName = name;
        e.ps = JsonTree.Create(kv);
        return e;
    }

    public static XEvent AllocateEvent()
    {
        return s_pool.Allocate();
    }

    public static void FreeEvent(XEvent e)
    {
        s_pool.Free(e);
    }

    public void Reset()
    {
        eventName = null;
        ps = JsonTree.Empty;
    }
}

public class XEventHandler : IResetable
{
    private static SimplePool<XEventHandler> s_eventPool;

    CsCallbackFunc m_csfunc;
    UnityEngine.MonoBehaviour m_behavior;
    /// <summary>
    /// Records whether a behaviour was given, so that a behaviour destroyed later makes the handler
    /// count as destroyed, while a handler without one depends only on its callback.
    /// </summary>
    bool m_use_behavior;

    public XEventHandler() {}
    public XEventHandler(CsCallbackFunc f)
    {
        m_csfunc = f;
        m_behavior = null;
        m_use_behavior = false;
    }

    public XEventHandler(CsCallbackFunc f, UnityEngine.MonoBehaviour behaviour) 
    {
        Init(behaviour, f);
    }

    static XEventHandler()
    {
        s_eventPool = new SimplePool<XEventHandler>();
    }

    public static XEventHandler AllocateHandler(UnityEngine.MonoBehaviour behaviour,
        CsCallbackFunc csfunc)
    {
        XEventHandler h = s_eventPool.Allocate();
        h.Init(behaviour, csfunc);

        return h;
    }

    public static void FreeHandler(XEventHandler h)
    {
        s_eventPool.Free(h);
    }

    public void Reset()
    {
        m_csfunc = null;
        m_behavior = null;
        m_use_behavior = false;
    }

    public UnityEngine.MonoBehaviour behavior
    {
        get 
        { 
            return m_behavior;
        }  
    }

    public CsCallbackFunc csfunc
    {
        get
        {
            return m_csfunc;
        }
    }

    public void Init(UnityEngine.MonoBehaviour behaviour, CsCallbackFunc f)
    {
        m_csfunc = f;
        m_behavior = behaviour;
        m_use_behavior = null != m_behavior;
    }

    public bool IsInvalid()
    {
        return IsDestroy() || IsDisenable();
    }

    public bool IsDestroy()
    {
        if(m_use_behavior)
        {
            // Unity's null comparison is true for a destroyed behaviour, so this catches listeners
            // whose object was destroyed.
            return null == m_behavior || null == m_csfunc;
        }
        return m_csfunc == null;
    }

    /// <summary>
    /// Nulling the callback makes IsDestroy true; the handler is removed the next time its event
    /// fires.
    /// </summary>
    public void FlagDestroy()
    {
        m_csfunc = null;
    }

    public bool IsDisenable()
    {
        if(m_use_behavior)
        {
            // Disabled or inactive listeners are skipped but not removed, so they are called again
            // once re-enabled.
            return !m_behavior.enabled || !m_behavior.gameObject.activeInHierarchy;
        }
        return false;
    }

    /// <summary>
    /// Returns false only when the handler is invalid; an exception from the callback is logged and
    /// still counts as called, so the handler stays.
    /// </summary>
    public bool OnCall(XEvent e)
    {
        try
        {
            if(IsInvalid())
            {
                return false;
            }
            
            m_csfunc(e);
        }
        catch(System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }

        return true;
    }

    public bool OnCall(string event_name, JsonTree ps)
    {
        // Builds an unpooled event for this single call.
        XEvent e = new XEvent();
        e.eventName = event_name;
        e.ps = ps;

        return OnCall(e);
    }
}

public partial class EventController : XSmartBehaviour
{
    private EventController() {}

    // 事件监听函数
    private void __AddEventListener(string name, XEventHandler handler)
    {
        // Registering the same behaviour and callback again flags the earlier handler destroyed
        // and appends the new one, so only the newest stays active; delegates compare equal when
        // target and method match.
        if (!m_eventMap.ContainsKey(name))
        {
            m_eventMap.Add(name, new List<XEventHandler>());
        }

        var handlers = m_eventMap[name];
        for(int i=handlers.Count-1; i>=0; --i)
        {
            var lst_h = handlers[i];
            if(lst_h.behavior == handler.behavior && lst_h.csfunc == handler.csfunc)
            {
                lst_h.FlagDestroy();
            }
        }

        handlers.Add(handler);
    }

    public void SetEventListener(string name, UnityEngine.MonoBehaviour behaviour,
        CsCallbackFunc csfunc)
    {
        __AddEventListener(name, XEventHandler.AllocateHandler(behaviour, csfunc));
    }

    // 触发事件并调用监听函数
    public void FireEvent(XEvent e)
    {
        // e.g. "ui.bag.item" fires listeners of "ui", then "ui.bag", then "ui.bag.item", all with
        // the same event.
        string[] names = e.eventName.Split('.');
        string firstName = string.Empty;
        for(int nameIdx=0; nameIdx<names.Length; ++nameIdx)
        {
            firstName += names[nameIdx];

            List<XEventHandler> handlers;
            if (m_eventMap.TryGetValue(firstName, out handlers))
            {
                List<XEventHandler> invalids = null;
                
                foreach (XEventHandler h in handlers)
                {
                    // Only destroyed handlers are collected; disabled ones fail OnCall but stay.
                    if(!h.OnCall(e) && h.IsDestroy())
                    {
                        if(null == invalids)
                        {
                            invalids = new List<XEventHandler>();
                        }

                        invalids.Add(h);   
                    }
                }
                
                // Removal waits until after the loop because the list cannot change while it is
                // being enumerated.
                if(null != invalids)
                {
                    foreach(var h in invalids)
                    {
                        handlers.Remove(h);
                        XEventHandler.FreeHandler(h);
                    }
                    invalids.Clear();
                }
            }

            firstName += ".";
        }
    }

    private void FireEventDirect(string name, JsonTree ps)
    {
        XEvent e = XEvent.AllocateEvent();
        e.eventName = name;
        e.ps = ps;
        FireEventDirect(e);
        XEvent.FreeEvent(e);
    }

    /// <summary>
    /// Exact name only, with no prefix walk.
    /// </summary>
    private void FireEventDirect(XEvent e)
    {
        string name = e.eventName;
        List<XEventHandler> handlers;
        if (m_eventMap.TryGetValue(name, out handlers))
        {
            List<XEventHandler> invalids = null;
            foreach (XEventHandler h in handlers)
            {
                if(!h.OnCall(e) && h.IsDestroy())
                {
                    if(null == invalids)
                    {
                        invalids = new List<XEventHandler>();
                    }

                    invalids.Add(h);   
                }
            }
            
            if(null != invalids)
            {
                foreach(var h in invalids)
                {
                    handlers.Remove(h);
                    XEventHandler.FreeHandler(h);
                }
                invalids.Clear();
            }
        }
    }

    public void FireEventTreeRecursive(JsonTree events)
    {
        FireEventTreeRecursive(events, string.Empty);
    }

    /// <summary>
    /// Fires children before their parent path with empty parameters; e.g. {a:{b:1}} fires "a.b"
    /// and then "a".
    /// </summary>
    public void FireEventTreeRecursive(JsonTree changeEvents, string pathPrefix)
    {
        var prefix = !string.IsNullOrEmpty(pathPrefix) ? pathPrefix + "." : string.Empty;
        foreach(var item in changeEvents)
        {
            if(changeEvents.IsSubJsonTree(item.Key))
            {
                FireEventTreeRecursive(item.Value as JsonTree, prefix + item.Key);
                FireEventDirect(prefix + item.Key, JsonTree.Empty);
            }
            else
            {
                FireEventDirect(prefix + item.Key, JsonTree.Empty);
            }
        }
    }

    // 监听了特定事件的UI部分
    public int GetEventHandlerCount(string name, UnityEngine.MonoBehaviour be, 
        bool includingInvalid)
    {
        // Counts handlers for the exact name bound to be; with includingInvalid false, disabled
        // and destroyed handlers are left out.
        List<XEventHandler> handlers;
        var count = 0;
        if (m_eventMap.TryGetValue(name, out handlers))
        {
            foreach (XEventHandler h in handlers)
            {
                if(h.behavior == be)
                {
                    if(includingInvalid || !h.IsInvalid())
                    {
                        ++count;
                    }
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Drops the whole list without returning its handlers to the pool.
    /// </summary>
    public void ClearEvent(string name)
    {
        m_eventMap.Remove(name);
    }

    public void FireEvent(string name, JsonTree ps)
    {
        // The pooled event is freed once dispatch returns, so handlers must not keep it.
        XEvent e = XEvent.AllocateEvent();
        e.eventName = name;
        e.ps = ps;

        FireEvent(e);

        XEvent.FreeEvent(e);
    }

    [UnityEngine.ContextMenu("Test")]
    public void _Test()
    {
        StartCoroutine(Test());
    }

    /// <summary>
    /// Checks that binding again leaves one valid handler, and that destroying the bound object
    /// makes its handler invalid and lets the next fire remove it.
    /// </summary>
    public override System.Collections.IEnumerator Test()
    {
        string ename = "test";
        ClearEvent(ename);

        // 单独触发
        SetEventListener(ename, null, __TestCallback);
        FireEvent(XEvent.Create(ename));
        GlobalManager.Assert(GetEventHandlerCount(ename, null, true) == 1);

        // 多次绑定
        SetEventListener(ename, null, __TestCallback);
        GlobalManager.Assert(GetEventHandlerCount(ename, null, true) == 2);

        // 移除绑定
        RemoveEventListener(ename, null, __TestCallback);
        GlobalManager.Assert(GetEventHandlerCount(ename, null, false) == 0);
        FireEvent(XEvent.Create(ename));
        GlobalManager.Assert(GetEventHandlerCount(ename, null, true) == 0);

        UnityEngine.GameObject go = new UnityEngine.GameObject();
        EventController ctrl = go.CheckAddComponent<EventController>();

        // 绑定UI控件
        SetEventListener(ename, ctrl, __TestCallback);
        FireEvent(XEvent.Create(ename));
        GlobalManager.Assert(GetEventHandlerCount(ename, ctrl, true) == 1);

        // 多次绑定
        SetEventListener(ename, ctrl, __TestCallback);
        GlobalManager.Assert(GetEventHandlerCount(ename, ctrl, false) == 1);

        UnityEngine.Object.DestroyImmediate(go);
        GlobalManager.Assert(GetEventHandlerCount(ename, ctrl, false) == 0);
        FireEvent(XEvent.Create(ename));
        GlobalManager.Assert(GetEventHandlerCount(ename, ctrl, true) == 0);

        yield break;
    }

    private void __TestCallback(XEvent ev)
    {
    }

    /// <summary>
    /// Handlers per exact event name, in registration order.
    /// </summary>
    private Dictionary<string, List<XEventHandler>> m_eventMap = new Dictionary<string, List<XEventHandler>>();
}
