/*
 * Keeps one selected tab among the direct children. SetListener, SetTab and SetTabEnable each hook
 * every child again first, so tabs added or renamed later also respond to clicks. A click or a
 * SetTab call goes through __Select, which records the tab, shows only that tab's Selected marker,
 * and calls the listener when asked to notify.
 */
using UnityEngine;

// 页签栏：直接子节点就是各个页签（页签上有 UIButton，或没有按钮时可点击）
// 同一时间只有一个页签选中（currentTab）；点击页签或 SetTab 选中它并调用监听
//
// 页签的子节点（可选）:
//   Selected  选中标记，只在当前页签上显示
public class UIToggleEx : XUIBehaviour
{
    private GameObject m_currentTab;

    private EventDelegate.Callback m_cb;

    // 当前选中的页签
    public GameObject currentTab
    {
        get { return m_currentTab; }
    }

    // 选中页签后调用
    public void SetListener(EventDelegate.Callback cb)
    {
        m_cb = cb;
        __HookTabs();
    }

    public void SetTab(string tabName)
    {
        SetTab(tabName, true);
    }

    // 选中名为 tabName 的页签；notify 时调用监听
    public void SetTab(string tabName, bool notify)
    {
        __HookTabs();

        GameObject tab = gameObject.FindSubObject(tabName);
        if (tab == null)
        {
            // An unknown name leaves the current tab and the markers unchanged.
            Debug.LogWarning("UIToggleEx " + name + ": no tab " + tabName);
            return;
        }

        __Select(tab, notify);
    }

    // 页签按钮可用/不可用
    public void SetTabEnable(string tabName, bool enable)
    {
        __HookTabs();

        GameObject tab = gameObject.FindSubObject(tabName);
        if (tab == null)
        {
            return;
        }

        UIButton btn = tab.GetComponent<UIButton>();
        if (btn != null)
        {
            btn.isEnabled = enable;
        }
    }

    // 给每个页签设置点击回调（页签可能是运行时才加的，或被改了名字）
    private void __HookTabs()
    {
        foreach (GameObject child in gameObject.GetSubObjects())
        {
            // Each click closure captures this copy, so it selects its own tab.
            GameObject tab = child;
            UIButton btn = tab.GetComponent<UIButton>();
            if (btn != null)
            {
                btn.SetListener(() => __Select(tab, true));
            }
            else
            {
                // A tab without a UIButton gets the click listener on the object itself.
                tab.SetListener(() => __Select(tab, true));
            }
        }
    }

    private void __Select(GameObject tab, bool notify)
    {
        m_currentTab = tab;

        // 选中标记
        foreach (GameObject child in gameObject.GetSubObjects())
        {
            GameObject selected = child.FindSubObject("Selected");
            if (selected != null)
            {
                selected.SetActive(child == tab);
            }
        }

        // SetTab(name, false) updates the selection and markers without calling the listener.
        if (notify && m_cb != null)
        {
            m_cb();
        }
    }
}
