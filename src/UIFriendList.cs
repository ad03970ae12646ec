/*
 * Lists the player's friends with a count against the maximum. Each row offers taking stamina,
 * giving stamina or a disabled give button, plus deletion after confirmation. All data and actions
 * go through FriendController, and each action passes UpdateUI as its completion callback so the
 * whole list is rebuilt afterward. It shares the "Friend" mutex group with the request panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//好友列表信息界面
public class UIFriendList : XUI
{
    private FriendController m_friendCtrl = null;

    private UIFriendList()
    {
        animationMode = ANIMATION_MODE.ALPHA;
        mutexGroup = "Friend";
    }

    protected override void OnStart()
    {
        base.OnStart();

    }

    protected override void OnShow(XEvent e)
    {
        // Fetched before base.OnShow so the controller is ready before UpdateUI runs.
        m_friendCtrl = GlobalManager.main_actor.GetFriendController();

        base.OnShow(e);

        UpdateUI();
    }

    //更新Ui界面
    private void UpdateUI()
    {
        JsonTree friendList = m_friendCtrl.GetFriendList();
        // Example: 12 friends with a maximum of 50 shows "12/50".
        xWidget<XTitleLable>("FriendListInfo").SetText(friendList.Count.ToString() + "/" + m_friendCtrl.maxFriendCount.ToString());

        if(friendList.Count == 0)
        {
            //没有好友
            gameObject.FindSubObjectRecursive("Tips").SetActive(true);
        }
        else
        {
            gameObject.FindSubObjectRecursive("Tips").SetActive(false);
        }

        XList friendListWidget = xWidget<XList>("FriendList");
        // Resized to the entry count so index matches each friend during the loop.
        friendListWidget.Resize(friendList.Count);

        int index = 0;
        foreach (KeyValuePair<string, System.Object> pair in friendList)
        {
            JsonTree friend = pair.Value as JsonTree;
            // The uid key is captured per iteration so each row's delegates act on their own
            // friend.
            string uid = pair.Key;
            UIWidget item = friendListWidget[index];

            // The nobility id selects a nobility config row whose icon name is shown.
            item.GetWidget<UISprite>("Nobility").SetSpriteName(ConfigManager.GetConfig("nobility", friend.GetString("nobility")).GetString("icon"));
            item.GetWidget<UILabel>("ActorName").text = friend.GetString("name") + "(Lv." + friend.GetString("level") + ")";
            item.GetWidget<UILabel>("CombatPower").text = friend.GetString("combat_power");

            //是否可领取体力/是否可赠送体力
            GameObject giveStaminaGo = item.gameObject.FindSubObject("GiveStamina");
            GameObject takeStaminaGo = item.gameObject.FindSubObject("TakeStamina");
            // Take is checked before give, so a friend allowing both shows only the take button.
            if(m_friendCtrl.IsCanTakeStamina(friend))
            {
                giveStaminaGo.SetActive(false);
                takeStaminaGo.SetActive(true);

                takeStaminaGo.GetComponentInChildren<UIButton>().SetListener(delegate
                {
                    m_friendCtrl.TakeStamina(uid, delegate
                        {
                            UpdateUI();
                        });
                });
            }
            else if(m_friendCtrl.IsCanGiveStamina(friend))
            {
                giveStaminaGo.SetActive(true);
                takeStaminaGo.SetActive(false);

                // Re-enabled explicitly because a row reused on rebuild may have been disabled
                // earlier.
                giveStaminaGo.GetComponentInChildren<UIButton>().isEnabled = true;
                giveStaminaGo.GetComponentInChildren<UIButton>().SetListener(delegate
                    {
                        m_friendCtrl.GiveStamina(uid, delegate
                            {
                                UpdateUI();
                            });
                    });
            }
            else
            {
                // Neither action is possible: the give button stays visible but disabled.
                giveStaminaGo.SetActive(true);
                takeStaminaGo.SetActive(false);

                giveStaminaGo.GetComponentInChildren<UIButton>().isEnabled = false;//用户领过或者赠送过
            }
            
            item.GetWidget<UIButton>("DelFriend").SetListener(delegate
                {
                    UIMgr.instance.ShowMessageBox(string.Format(Localization.Get("s_make_sure_del_friend"), friend.GetString("name")), MessageBoxMode.OK_CANCEL, delegate(JsonTree sel)
                            {
                                // Button index 1 is the confirming choice; any other choice leaves
                                // the friend in place.
                                if (sel.GetInt("btnIndex") == 1)
                                {
                                    m_friendCtrl.DelFriend(uid, delegate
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
