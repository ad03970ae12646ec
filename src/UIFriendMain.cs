/*
 * Full-screen friend hub: a tab bar opens the friend list, request or add-friend panel, and a
 * brokerage amount can be collected with a button. OnStart wires the tab and button listeners
 * once. OnShow gets the controllers, selects the friend list tab, refreshes the brokerage and
 * subscribes to actor.friend guide events so the tabs' guide points stay current.
 */
using UnityEngine;

//好友系统界面
public class UIFriendMain : XUI
{

    private UIToggleEx m_funcTab = null;
    private FriendController m_friendCtrl = null;
    private GuideController m_guideCtrl = null;

    private UIFriendMain()
    {
        isNeedGoBack = true;
        uiType = UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart()
    {
        base.OnStart();

        m_funcTab = xWidget<UIToggleEx>("FuncBtns");
        // Each tab change opens the panel named after the selected tab.
        m_funcTab.SetListener(delegate { PopupDetailUI(); });

        xButton("TakeBrokerage").SetListener(delegate
        {
            // Collecting is requested only when there is brokerage; the label refreshes once the
            // controller reports completion.
            if (m_friendCtrl.brokerage > 0)
            {
                m_friendCtrl.TakeBrokerage(delegate { UpdateBrokerage(); });
            }
        });

    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_friendCtrl = GlobalManager.main_actor.GetFriendController();
        m_guideCtrl = GlobalManager.main_actor.GetGuideController();

        UISystemBar.ShowSystemBar();

        // The friend list tab is selected each time the hub is shown.
        m_funcTab.SetTab("FriendList");
        UpdateBrokerage();

        m_guideCtrl = GlobalManager.main_actor.GetGuideController();
        // Registered with this UI as owner; each actor.friend guide event re-evaluates the three
        // tab points.
        m_guideCtrl.SetEventListener("actor.friend", this, delegate(XEvent xe)
                {
                    UpdateGuidePointState();
                });

        UpdateGuidePointState();
    }

    private void UpdateGuidePointState()
    {
        // Each tab's guide point is shown when its guide key still needs handling.
        m_funcTab.gameObject.FindSubObject("FriendList").SetGuidePoint(m_guideCtrl.IsNeedHandle("actor.friend.friendList"));
        m_funcTab.gameObject.FindSubObject("Request").SetGuidePoint(m_guideCtrl.IsNeedHandle("actor.friend.requset"));
        m_funcTab.gameObject.FindSubObject("AddFriend").SetGuidePoint(m_guideCtrl.IsNeedHandle("actor.friend.addFriend"));
    }

    //更新佣金
    private void UpdateBrokerage()
    {
        xWidget<UILabel>("Money").text = m_friendCtrl.brokerage.ToString();

        // The button is disabled while brokerage is zero.
        xButton("TakeBrokerage").isEnabled = m_friendCtrl.brokerage > 0;
    }

    //弹出申请界面 
    private void PopupDetailUI()
    {
        // Tab names that match none of these open nothing.
        if (m_funcTab.currentTab.name == "FriendList")
        {
            UIMgr.instance.ShowUI("FriendListUI");
        }
        else if (m_funcTab.currentTab.name == "Request")
        {
            UIMgr.instance.ShowUI("FriendRequestUI");
        }
        else if (m_funcTab.currentTab.name == "AddFriend")
        {
            UIMgr.instance.ShowUI("AddFriendUI");
        }
    }
}
