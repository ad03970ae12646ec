/*
 * Shows the daily sign-in grid and the consecutive sign-in chest. All state comes from the main
 * actor's sign-in and property controllers, which OnShow fetches. OnShow must run before anything
 * else, because UpdateUI and every click handler it installs use those controllers. UpdateUI
 * redraws both parts. It runs again from the server callbacks after a sign-in or a chest claim, so
 * the ticks, the selected day and the chest animation follow the controller's latest counts.
 * Clicking a day opens a tip, except today's slot, which first tries a normal or VIP sign-in and
 * may send the player to the recharge shop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISignIn : XUI
{
    /// <summary>
    /// Set in OnShow. Supplies today's slot index, the signed-day count and the consecutive count
    /// that both redraws read.
    /// </summary>
    SignInController m_signInCtrl;
    PropController m_propCtrl;
    /// <summary>
    /// Created on the first redraw and reused afterwards, so later redraws only switch it on or off
    /// instead of adding another tween.
    /// </summary>
    TweenScale m_boxTweenScale;

    UISignIn()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);

            m_signInCtrl = GlobalManager.main_actor.GetSignInController();
            m_propCtrl = GlobalManager.main_actor.GetPropController();

            UpdateUI();
        }
        catch (Exception _e)
        {
            GlobalManager.LogException(_e);
        }
    }

    void UpdateUI()
    {
        UpdateSignListUI();
        UpdateConsecSignIn();
    }

    void UpdateSignListUI()
    {
        List<JsonTree> signInList = m_signInCtrl.GetSignInList();
        int mainActorVipLevel = GlobalManager.main_actor.GetMainActorController().vip_level;
        int todaySignInDate = m_signInCtrl.todaySignInDate;
        int signInCount = m_signInCtrl.signInCount;

        // Resize makes one slot per configured day, and slot i stands for day i + 1. For example,
        // slot 0 shows day 1.
        XList xList = this.gameObject.GetWidget<XList>("ItemList");
        xList.Resize(signInList.Count);

        for (int i = 0; i < signInList.Count; i++)
        {
            UIWidget item = xList[i];
            XViewBox xViewBox = item.GetComponent<XViewBox>();
            xViewBox.showTip = false;
            xViewBox.showCount = true;

            int day = i + 1;

            JsonTree signInCfg = signInList[i];

            string heroID = signInCfg.GetString("hero_id");

            // A day grants a hero when hero_id is set. Otherwise it grants the item in rewards,
            // whose first entry is the item id and whose second is the count, so [id, "5"] shows
            // five of that item.
            if(!string.IsNullOrEmpty(heroID))
            {
                JsonTree heroData = ConfigManager.GetConfig("object", heroID);

                xViewBox.SetHero( heroData );
            }
            else
            {
                List<string> rewards = signInCfg.GetStringList("rewards");

                string itemID = rewards[0];
                int count = System.Convert.ToInt32(rewards[1]);

                xViewBox.SetItem(itemID, count);
            }

            int vip = signInCfg.GetInt("vip");

            // vip is the level that doubles this day's reward and is formatted into the badge
            // text. A value of 0 or less hides the badge.
            if(vip > 0)
            {
                GameObject vipChild = item.gameObject.FindSubObject("vip");
                vipChild.SetActive(true);
                vipChild.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("s_vip_signin_get_double_rewards"), vip);
            }
            else
            {
                item.gameObject.FindSubObject("vip").SetActive(false);
            }

            // The first signInCount slots are ticked. With a count of 3, days 1 to 3 show ticks.
            if (i < signInCount)
            {
                item.GetComponent<XViewBox>().SetTick(true);
            }
            else
            {
                item.GetComponent<XViewBox>().SetTick(false);
            }

            // todaySignInDate is a zero-based slot index. Only the matching slot is selected and
            // gets the sign-in handler; every other slot only opens a tip.
            if(i == todaySignInDate)
            {
                xViewBox.SetSelected(true);

                item.gameObject.SetListener(delegate
                {
                    // These checks run at click time rather than at draw time, so they use the VIP
                    // level held when the player taps.
                    bool canNormalSignIn = m_signInCtrl.IsCanNormalSignIn();
                    bool canVipSignin = m_signInCtrl.IsCanVipSignIn(m_propCtrl.GetInt("vip_level"));
                    bool canPromptVipSignin = m_signInCtrl.IsCanPromptVipSignIn();

                    // Either allowed sign-in goes to the controller. Its reply is passed on as
                    // rewards together with this day's config, which the rewards popup reads to
                    // show the VIP level for a day without a VIP reward.
                    if (canNormalSignIn || canVipSignin)
                    {
                        m_signInCtrl.SignIn(delegate(JsonTree data)
                        {
                            UIMgr.instance.ShowUI("SignInRewardsUI", JsonTree.Create(
                                "rewards", data,
                                "signInCfg", signInCfg
                                ));

                            UIMgr.instance.PlaySound("sound/ui_signin_success");

                            UpdateUI();
                        });
                    }
                    else if(canPromptVipSignin)
                    {
                        // Sign-in is not allowed yet, but a VIP sign-in could be prompted. The
                        // message names the day's VIP level, and OK opens the recharge shop.
                        UIMgr.instance.ShowOKCancelMessageBox(
                            string.Format(Localization.Get("s_signin_recharge_vip_tip"), signInCfg.GetInt("vip")),
                            delegate
                        {
                            UIMgr.instance.ShowUI("RechargeShopUI");
                        },
                            null);
                    }
                    else
                    {
                        // Nothing can be claimed, so the slot only describes its reward.
                        ShowSignTip(signInCfg, day);
                    }
                });
            }
            else
            {
                xViewBox.SetSelected(false);

                item.gameObject.SetListener(delegate
                {
                    ShowSignTip(signInCfg, day);
                });
            }
        }
    }

    /// <summary>
    /// Picks the reward the same way UpdateSignListUI does, so the tip describes exactly what the
    /// slot shows.
    /// </summary>
    void ShowSignTip(JsonTree signInCfg, int day)
    {
        string heroID = signInCfg.GetString("hero_id");

        if (!string.IsNullOrEmpty(heroID))
        {
            UISignInTip.ShowSignTip(heroID, "hero", day);
        }
        else
        {
            List<string> rewards = signInCfg.GetStringList("rewards");

            string itemID = rewards[0];
            UISignInTip.ShowSignTip(itemID, "item", day);
        }
    }

    void UpdateConsecSignIn()
    {
        GameObject consecSigninGO = this.gameObject.FindSubObjectRecursive("ConsecSignin");

        int childCount = consecSigninGO.transform.childCount;
        int count = m_signInCtrl.consecSignInCount;

        // Each child of ConsecSignin is one step. The first consecSignInCount children show their
        // checked mark, so a count of 2 checks the first two.
        for (int i = 0; i < childCount; i++)
        {
            Transform t = consecSigninGO.transform.GetChild(i);

            GameObject tickGO = t.gameObject.FindSubObjectRecursive("checked");

            if (count > i)
            {
                tickGO.SetActive(true);
            }
            else
            {
                tickGO.SetActive(false);
            }
        }

        GameObject boxGO = this.gameObject.FindSubObjectRecursive("box");

        if (m_boxTweenScale == null)
        {
            m_boxTweenScale = boxGO.CheckAddComponent<TweenScale>();
            m_boxTweenScale.enabled = false;
        }

        // From three consecutive sign-ins, the chest scales between its size and 1.1 times that
        // size every half second. Below three, the tween is stopped and the scale is reset to
        // normal.
        if (m_signInCtrl.consecSignInCount >= 3)
        {
            m_boxTweenScale.enabled = true;

            TweenScale ts = TweenScale.Begin(boxGO, 0.5f, Vector3.one * 1.1f);
            ts.style = UITweener.Style.PingPong;
        }
        else
        {
            m_boxTweenScale.enabled = false;
            boxGO.SetScale(Vector3.one);
        }

        // The chest is clickable at every count. The controller decides the outcome, and its
        // callback redraws before the rewards popup opens.
        boxGO.SetListener(delegate
        {
            m_signInCtrl.GetConsecSignInRewards(delegate(JsonTree data)
            {
                UpdateUI();

                UIMgr.instance.ShowUI("ConsecSignInRewardsUI", data);
            });
        });
    }
}
