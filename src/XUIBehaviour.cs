/*
 * Base class giving UI components short helpers to find child widgets, buttons, labels and sub
 * objects by name, attach click listeners and add components, each delegating to a GameObject
 * extension method.
 */
using UnityEngine;

// UI 组件的基类：按名字查找子控件
public class XUIBehaviour : XSmartBehaviour
{
    // 初始的 panel 深度（UIMgr.BringBack 时恢复）
    protected internal int m_initDepth;

    // 按名字查找子孙节点上的组件，找不到返回 null
    public T xWidget<T>(string name) where T : Component
    {
        return gameObject.GetWidget<T>(name);
    }

    public UIButton xButton(string name)
    {
        return xWidget<UIButton>(name);
    }

    public UILabel xLabel(string name)
    {
        return xWidget<UILabel>(name);
    }

    public GameObject xSubObject(string name)
    {
        return gameObject.FindSubObjectRecursive(name);
    }

    protected void SetClickListener(UIButton btn, EventDelegate.Callback cb)
    {
        btn.SetListener(cb);
    }

    protected static T CheckAddComponent<T>(GameObject go) where T : Component
    {
        return go.CheckAddComponent<T>();
    }
}
