/*
 * Lists what a sign-in just granted, in a normal section and a VIP section. The data is the reward
 * tree and day config passed in by the sign-in screen. OnShow stores both and builds the list
 * once. UpdateUI clears the layout, appends title and item rows, then calls Layout to position
 * them. A hero or hero-stone reward also opens the get-hero popup on top.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISignInRewards : XUI
{
    SignInController m_signInCtrl;
    JsonTree m_rewards;
    JsonTree m_signInCfg;

    UISignInRewards()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.SCALE;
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

            // rewards is the sign-in reply and signInCfg is that day's config row. Both are read
            // only by UpdateUI.
            m_rewards = e.ps.GetSubJsonTree("rewards");
            m_signInCfg = e.ps.GetSubJsonTree("signInCfg");

            m_signInCtrl = GlobalManager.main_actor.GetSignInController();

            UpdateUI();
        }
        catch (Exception _e)
        {
            GlobalManager.LogException(_e);
        }
    }

    void UpdateUI()
    {
        // Either part may be missing. A missing normal part adds no rows. A missing vip part is
        // replaced by a line naming the VIP level that would unlock it.
        JsonTree normalInfo = m_rewards.GetSubJsonTree("normal");
        JsonTree vipInfo = m_rewards.GetSubJsonTree("vip");

        XLayout rewardsLayout = this.xWidget<XLayout>("Rewards");

        rewardsLayout.Clear();

        if (normalInfo != null)
        {
            rewardsLayout.AddVertical().SetCSSTag("signin_title").AddTextKey("s_signin_rewards");

            JsonTree itemsInfo = normalInfo.GetSubJsonTree("items");

            JsonTree heroStoneInfo = normalInfo.GetSubJsonTree("hero_stone");

            string heroID = normalInfo.GetString("hero_id");
            
            // items is used when present and hero_stone otherwise. In both, each key is an item id
            // and each value is its count, so the value 3 shows "X 3".
            if(itemsInfo != null || heroStoneInfo != null)
            {
                JsonTree _itemsInfo = itemsInfo != null ? itemsInfo : heroStoneInfo;

                foreach (KeyValuePair<string, object> kv in _itemsInfo)
                {
                    string itemID = kv.Key;
                    int itemCount = System.Convert.ToInt32(kv.Value);

                    UIWidget itemWidget;
                    rewardsLayout.AddVertical().SetCSSTag("signin_item_count").AddWidget("signin_item_name_count", out itemWidget);

                    JsonTree itemConfig = ConfigManager.GetConfig("item", itemID);

                    XViewBox xViewBox = itemWidget.GetWidget<XViewBox>("vb");
                    xViewBox.SetItem(itemID);

                    itemWidget.GetWidget<UILabel>("name").SetTextKey(itemConfig.GetString("name"));
                    itemWidget.GetWidget<UILabel>("value").text = "X " + itemCount;

                    // For hero stones, each listed entry also opens the get-hero popup with the
                    // hero id and the stone item and count.
                    if(itemsInfo == null)
                    {
                        UIGetHero.Show(JsonTree.Create(
                            "id", heroID,
                            "type", "hero_stone",
                            "decompose_item", new List<string>() { itemID, itemCount.ToString() }));
                    }
                }
            }
            else if(!string.IsNullOrEmpty(heroID))
            {
                // A plain hero reward shows one row with count 1 and opens the get-hero popup for
                // that hero.
                UIWidget itemWidget;
                rewardsLayout.AddVertical().SetCSSTag("signin_item_count").AddWidget("signin_item_name_count", out itemWidget);

                JsonTree heroConfig = ConfigManager.GetConfig("object", heroID);

                XViewBox xViewBox = itemWidget.GetWidget<XViewBox>("vb");
                xViewBox.SetHero(heroConfig);

                itemWidget.GetWidget<UILabel>("name").SetTextKey(heroConfig.GetString("name"));
                itemWidget.GetWidget<UILabel>("value").text = "X 1";

                UIGetHero.Show(JsonTree.Create(
                            "id", heroID,
                            "type", "hero"));
            }
        }

        if (vipInfo != null)
        {
            rewardsLayout.AddVertical().SetCSSTag("signin_title").AddTextKey("s_vip_signin_rewards");

            JsonTree itemsInfo = vipInfo.GetSubJsonTree("items");

            // Only the first VIP item is shown, because the loop breaks after one row.
            foreach (KeyValuePair<string, object> kv in itemsInfo)
            {
                string itemID = kv.Key;
                int itemCount = System.Convert.ToInt32(kv.Value);

                UIWidget itemWidget;
                rewardsLayout.AddVertical().SetCSSTag("signin_item_count").AddWidget("signin_item_name_count", out itemWidget);

                JsonTree itemConfig = ConfigManager.GetConfig("item", itemID);

                XViewBox xViewBox = itemWidget.GetWidget<XViewBox>("vb");
                xViewBox.SetItem(itemID);

                itemWidget.GetWidget<UILabel>("name").SetTextKey(itemConfig.GetString("name"));
                itemWidget.GetWidget<UILabel>("value").text = "X " + itemCount;

                break;
            }
        }
        else
        {
            // There is no VIP reward. If this day's vip level is above 0, a line names it; at 0
            // nothing is added.
            int vip = m_signInCfg.GetInt("vip");

            if(vip > 0)
            {
                rewardsLayout.AddVertical().SetCSSTag("signin_title").AddText(string.Format(Localization.Get("s_vip_will_get_signin_rewards"), vip));
            }
        }

        // Must run after every row is appended so that the vertical stack is positioned correctly.
        rewardsLayout.Layout();
    }
}
