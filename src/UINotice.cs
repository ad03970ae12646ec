/*
 * Shows a server notice. A missing status counts as ok, and only an ok status shows the button
 * that closes the notice and moves to the UserPlatformLogin state.
 */
using UnityEngine;

// 公告（NoticeUI）：停服状态公告或更新公告，title、content；状态允许时确定进入登录
public class UINotice : XUI
{
    bool m_canEnter;

    UINotice()
    {
        uiType = UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart()
    {
        base.OnStart();
        xButton("ok").SetListener(() =>
        {
            // The flag is checked again at click time and uses the value set by the latest OnShow.
            if (m_canEnter)
            {
                CloseUI();
                GlobalManager.instance.GotoState("UserPlatformLogin", new JsonTree());
            }
        });
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_canEnter = e.ps.GetString("status", "ok") == "ok";
        xLabel("title").text = e.ps.GetString("title");
        xLabel("content").text = e.ps.GetString("content");
        xButton("ok").gameObject.SetActive(m_canEnter);
    }

    public static void Show(JsonTree notice)
    {
        UIMgr.instance.ShowUI("NoticeUI", notice);
    }
}
