/*
 * Shows pending friend requests with their count. Each row offers accept, and refuse after
 * confirmation; a button clears all requests. Every action goes through FriendController with
 * UpdateUI as its completion callback, so the list is rebuilt afterward. It shares the "Friend"
 * mutex group with the friend list panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//好友申请界面
public class UIFriendRequest : XUI
{
    private FriendController m_friendCtrl = null;

    private UIFriendRequest()
    {
        animationMode = ANIMATION_MODE.ALPHA;
        mutexGroup = "Friend";
    }

    protected override void OnStart()
    {
        base.OnStart();

        // Wired once in OnStart but uses m_friendCtrl, which OnShow assigns, so it relies on the
        // panel having been shown.
        xButton("DelAll").SetListener(delegate
        {
            m_friendCtrl.ClearAllRequest(delegate {
                UpdateUI();
            });
        });
    }

    protected override void OnShow(XEvent e)
    {
        // Assigned before base.OnShow so UpdateUI has the controller.
        m_friendCtrl = GlobalManager.main_actor.GetFriendController();

        base.OnShow(e);

        UpdateUI();
    }

    //更新Ui界面
    private void UpdateUI()
    {
        JsonTree requestList = m_friendCtrl.GetFriendRequestList();
        // Only the count is shown here; there is no maximum.
        xWidget<XTitleLable>("RequestInfo").SetText(requestList.Count.ToString());

        if(requestList.Count > 0)
        {
            //有请求
            gameObject.FindSubObjectRecursive("Tips").SetActive(false);
        }
        else
        {
            gameObject.FindSubObjectRecursive("Tips").SetActive(true);
        }

        XList requestListWidget = xWidget<XList>("RequestList");
        // Resized to the request count so index lines up with each entry.
        requestListWidget.Resize(requestList.Count);

        int index = 0;
        foreach (KeyValuePair<string, System.Object> pair in requestList)
        {
            JsonTree request = pair.Value as JsonTree;
            // The requester's uid is captured per row for the button delegates.
            string uid = pair.Key;
            UIWidget item = requestListWidget[index];

            item.GetWidget<UISprite>("Nobility").SetSpriteName(ConfigManager.GetConfig("nobility", request.GetString("nobility")).GetString("icon"));
            item.GetWidget<UILabel>("ActorName").text = request.GetString("name") + "(Lv." + request.GetString("level") + ")";
            item.GetWidget<UILabel>("CombatPower").text = request.GetString("combat_power");


            GameObject requestFuncBtns = item.gameObject.FindSubObject("RequestFuncBtns");
            // Activated on every row, including rows reused from a previous rebuild.
            requestFuncBtns.SetActive(true);

            requestFuncBtns.GetWidget<UIButton>("OK").SetListener(delegate
            {
                // Accepting needs no confirmation; the list refreshes when the controller
                // finishes.
                m_friendCtrl.AgreeAddFriend(uid, delegate
                    {
                        UpdateUI();
                    });
            });

            requestFuncBtns.GetWidget<UIButton>("Refuse").SetListener(delegate
            {
                UIMgr.instance.ShowMessageBox(string.Format(Localization.Get("s_make_sure_refuse_friend_request"), request.GetString("name")), MessageBoxMode.OK_CANCEL, delegate(JsonTree sel)
                        {
                            // Button index 1 confirms the refusal; any other choice keeps the
                            // request.
                            if (sel.GetInt("btnIndex") == 1)
                            {
                                m_friendCtrl.RefuseAddFriend(uid, delegate
                                    {
                                        UpdateUI();
                                    });
                            }
                        });
            });

            index++;
        }
    }

}
