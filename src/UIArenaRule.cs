#if NOT_UI_SCRIPT
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIArenaRule : XUI
{
    UIArenaRule()
    {
        isNeedGoBack = false;
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        try
        {
            UpdateUI();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    void UpdateUI()
    {
        ArenaController arenaCtrl = GlobalManager.main_actor.GetArenaController();
        xLabel("nobility_name").SetTextKey(arenaCtrl.nobility.GetString("name"));
        UpdateNobilityReward();
        UpdateRewardList();
    }

    void AddMailRewards(XLayout layout, JsonTree mail)
    {
        if (mail.GetInt("diamond") != 0)
        {
            layout.AddDiamond(mail.GetInt("diamond"));
        }
        if (mail.GetInt("money") != 0)
        {
            layout.AddMoney(mail.GetInt("money"));
        }
        if (mail.GetInt("honor") != 0)
        {
            layout.AddHonor(mail.GetInt("honor"));
        }
        List<string> items = mail.GetStringList("item_list");
        if (items.Count != 0)
        {
            layout.AddItemList(items);
        }
    }

    void UpdateNobilityReward()
    {
        ArenaController arenaCtrl = GlobalManager.main_actor.GetArenaController();
        XLayout xRewards = this.xWidget<XLayout>("nobility_rewards");
        xRewards.dir = XLayout.Direction.Horizontal;
        xRewards.Clear();

        string mail_id = arenaCtrl.nobility.GetString("daily_mail_id");
        if (string.IsNullOrEmpty(mail_id))
        {
            xRewards.AddTextKey("s_cur_nobility_not_reward");
        }
        else
        {
            AddMailRewards(xRewards, ConfigManager.GetConfig("mail_template", mail_id));
        }

        xRewards.Layout();
    }

    void UpdateRewardList()
    {
        XList xRewardList = this.xWidget<XList>("reward_list");
        List<string> rewards = ConfigManager.GetConfig("weekly_reward", "arena").GetStringList("reward");

        float lastPercent = 0.01f;
        int lastRank = 0;
        xRewardList.Resize(rewards.Count / 2);

        for (int i = 0; i < rewards.Count - 1; i += 2)
        {
            UIWidget xItem = xRewardList[i / 2];
            GameObject rankIcon = xItem.gameObject.FindSubObjectRecursive("RankNoIcon");
            rankIcon.SetActive(false);

            float value = Convert.ToSingle(rewards[i], System.Globalization.CultureInfo.InvariantCulture);
            if (value >= 1f && i != rewards.Count - 2)
            {
                int rank = (int)value;
                if (rank <= 3)
                {
                    rankIcon.SetActive(true);
                    rankIcon.GetComponent<UISprite>().SetSpriteName("Rank_No" + rank);
                    xItem.GetWidget<UILabel>("RankNo").text = string.Empty;
                }
                else if (rank != lastRank + 1)
                {
                    xItem.GetWidget<UILabel>("RankNo").text = "No." + (lastRank + 1) + "-No." + rank;
                }
                else
                {
                    xItem.GetWidget<UILabel>("RankNo").text = "No." + rank;
                }
                lastRank = rank;
            }
            else
            {
                xItem.GetWidget<UILabel>("RankNo").text = Mathf.RoundToInt(lastPercent * 100f) + "%-" + Mathf.RoundToInt(value * 100f) + "%";
                lastPercent = value;
            }

            XLayout xRewards = xItem.GetWidget<XLayout>("rewards");
            xRewards.dir = XLayout.Direction.Horizontal;
            xRewards.Clear();
            AddMailRewards(xRewards, ConfigManager.GetConfig("mail_template", rewards[i + 1]));
            xRewards.Layout();
        }
    }
}

#endif //NOT_UI_SCRIPT
