/*
 * OnShow picks the topmost active full-screen UI as the owner and shows the requested background.
 * SmartUpdate, started in OnStart, closes the bar once that owner is gone or inactive. The
 * resource listeners are registered in OnStart and refresh the resource bar only while the bar is
 * active. The Back button closes the bar before asking the current state to return to the previous
 * UI.
 */
using UnityEngine;

// 系统栏（SystemBar）：全屏界面上方的资源栏和返回按钮
// 显示它的全屏界面（最上面的那个）关闭后，系统栏跟着关闭；返回按钮回到上一个界面
//
// ps:
//   bk_type  背景：显示 Bk 下同名的子节点，没有时不显示背景
public class UISystemBar : XUI
{
    // 资源栏显示的属性，变化时刷新
    static readonly string[] s_resourceProps = { "money", "diamond", "stamina" };

    // 显示系统栏的全屏界面；m_follow: 显示时有这个界面，系统栏跟随它
    private XUI m_owner;
    private bool m_follow;

    UISystemBar()
    {
        m_clickThrough = true;
    }

    protected override void OnStart()
    {
        base.OnStart();

        xButton("Back").SetListener(() =>
        {
            // 先关掉自己，上一个界面需要时会再显示系统栏
            CloseUI();
            GlobalManager.instance.currentState.ReturnToLastUI();
        });

        PropController propCtrl = GlobalManager.main_actor.GetPropController();
        foreach (string prop in s_resourceProps)
        {
            propCtrl.SetPropertyChangeEventListener(prop, this, (e) =>
            {
                if (IsActive())
                {
                    xWidget<XResourceBar>("ResourceBar").UpdateUI();
                }
            });
        }

        StartSmartUpdate();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_owner = FindOwner();
        // When no full-screen UI is open, following is off and SmartUpdate never closes the bar.
        m_follow = m_owner != null;

        string bkType = e.ps.GetString("bk_type");
        GameObject bk = xSubObject("Bk");
        if (bk != null)
        {
            foreach (GameObject child in bk.GetSubObjects())
            {
                // An empty or unknown bk_type matches no child, so every background child is
                // hidden.
                child.SetActive(child.name == bkType);
            }
        }

        xWidget<XResourceBar>("ResourceBar").UpdateUI();
    }

    protected override void SmartUpdate()
    {
        if (m_follow && (m_owner == null || !m_owner.IsActive()))
        {
            CloseUI();
        }
    }

    // 关闭后不再跟随：再显示时，OnShow 之前的 SmartUpdate 不能按上一个界面关掉自己
    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
        m_follow = false;
    }

    // 打开着的全屏界面中最上面的一个
    private XUI FindOwner()
    {
        XUI owner = null;
        // Only a strictly greater depth replaces the current owner, so on a tie the UI found first
        // is kept. A UI without a UIPanel counts as depth 0.
        int ownerDepth = int.MinValue;
        foreach (GameObject ui in UIMgr.instance.uiRoot.GetSubObjects())
        {
            XUI xui = ui.GetComponent<XUI>();
            if (xui == null || xui == this || !ui.activeSelf || !xui.isFullScreenType)
            {
                continue;
            }

            UIPanel panel = ui.GetComponent<UIPanel>();
            int depth = panel != null ? panel.depth : 0;
            if (owner == null || depth > ownerDepth)
            {
                owner = xui;
                ownerDepth = depth;
            }
        }
        return owner;
    }

    public static void ShowSystemBar()
    {
        UIMgr.instance.ShowUI("SystemBar");
    }
}
