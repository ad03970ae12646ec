/*
 * Explore rules popup. It shows the historic and current medal counts, this week's reward from the
 * controller's mail id, and the full weekly reward ladder from the "weekly_reward" config. OnShow
 * wraps UpdateUI in a try, so config errors are logged. Both reward sections fill horizontal
 * layouts from a "mail_template" entry: diamonds, money and honor are added only when nonzero, and
 * items only when the list is non-empty.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UIExploreRule : XUI
{
    private UIExploreRule()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.ALPHA;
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
        catch (System.Exception err)
        {
            GlobalManager.LogException(err);
        }
    }

    private void UpdateUI()
    {
        ExploreController exploreCtrl = GlobalManager.main_actor.GetExploreController();
        xWidget<XTitleLable>("HistoryMaxEMedal").SetText("X " + exploreCtrl.historyMaxExploreMedal);
        xWidget<XTitleLable>("CurEMedal").SetText("X " + exploreCtrl.exploreMedal);

        UpdateExploreReward();
        UpdateRewardList();
    }

    private void UpdateExploreReward()
    {
        ExploreController exploreCtrl = GlobalManager.main_actor.GetExploreController();

        //公告
        XLayout bulletinLayout = xWidget<XLayout>("nobility_rewards");
        bulletinLayout.dir = XLayout.Direction.Horizontal;
        bulletinLayout.Clear();

        string rewardID = exploreCtrl.weeklyRewardMailID;

        // A null mail id shows the empty-reward text and skips the config lookup.
        if (rewardID == null)//不存在奖励
        {
            bulletinLayout.AddTextKey("s_explore_cur_reward_is_empty");
            bulletinLayout.Layout();
            return;
        }

        //显示本周奖励
        JsonTree rewardData = ConfigManager.GetConfig("mail_template", rewardID);
        if (rewardData.GetInt("diamond") != 0)
        {
            bulletinLayout.AddDiamond(rewardData.GetInt("diamond"));
        }

        if (rewardData.GetInt("money") != 0)
        {
            bulletinLayout.AddMoney(rewardData.GetInt("money"));
        }

        if (rewardData.GetInt("honor") != 0)
        {
            bulletinLayout.AddHonor(rewardData.GetInt("honor"));
        }

        List<string> idArray = rewardData.GetStringList("item_list");

        if (idArray.Count != 0)
        {
            bulletinLayout.AddItemList(idArray);
        }

        bulletinLayout.Layout();
    }

    private void UpdateRewardList()
    {
        XList w_rewardList = xWidget<XList>("reward_list");
        // The "reward" list alternates threshold and mail template id, e.g. [1, m1, 3, m2, 0.05,
        // m3], giving Count/2 rows; a trailing odd element is ignored.
        List<string> rewardsData = ConfigManager.GetConfig("weekly_reward", "explore").GetStringList("reward");
        float lastPercent = 0.01f;
        int lastRank = 0;
        int curRank = 0;
        w_rewardList.Resize(rewardsData.Count / 2);

        for (int i = 0; i < rewardsData.Count - 1; i += 2)
        {
            UIWidget subItem = w_rewardList[i / 2];

            GameObject w_rankIcon = subItem.gameObject.FindSubObjectRecursive("RankNoIcon");
            w_rankIcon.SetActive(false);

            // Parsed with invariant culture, so "0.05" reads the same under any locale.
            float rank = Convert.ToSingle(rewardsData[i], System.Globalization.CultureInfo.InvariantCulture);

            // Thresholds of 1 or more are absolute ranks and thresholds below 1 are fractions. The
            // last pair always uses the percent format, whatever its threshold.
            if (rank >= 1 && i != rewardsData.Count - 2)
            {
                curRank = (int)rank;

                // The top three ranks show a medal icon instead of text.
                if (curRank <= 3)
                {
                    w_rankIcon.SetActive(true);
                    w_rankIcon.GetComponent<UISprite>().SetSpriteName("Rank_No" + curRank);
                    subItem.GetWidget<UILabel>("RankNo").text = string.Empty;
                }
                else if (curRank != lastRank + 1)
                {
                    // A gap from the previous rank shows a range, e.g. threshold 10 after 3 gives
                    // "No.4-No.10"; threshold 4 after 3 gives "No.4".
                    subItem.GetWidget<UILabel>("RankNo").text = "No." + (lastRank + 1) + "-No." + curRank;
                }
                else
                {
                    subItem.GetWidget<UILabel>("RankNo").text = "No." + curRank;
                }

                lastRank = curRank;
            }
            else
            {
                // Percent rows start from the previous fraction, beginning at 0.01. Thresholds
                // 0.05 then 0.2 give "1%-5%" and "5%-20%".
                subItem.GetWidget<UILabel>("RankNo").text = Mathf.RoundToInt(lastPercent * 100) + "%-" + Mathf.RoundToInt(rank * 100) + "%";
                lastPercent = rank;
            }

            XLayout rewardLayout = subItem.GetWidget<XLayout>("rewards");
            rewardLayout.dir = XLayout.Direction.Horizontal;
            rewardLayout.Clear();

            string rewardID = rewardsData[i + 1];
            JsonTree rewardData = ConfigManager.GetConfig("mail_template", rewardID);

            if (rewardData.GetInt("diamond") != 0)
            {
                rewardLayout.AddDiamond(rewardData.GetInt("diamond"));
            }

            if (rewardData.GetInt("money") != 0)
            {
                rewardLayout.AddMoney(rewardData.GetInt("money"));
            }

            if (rewardData.GetInt("honor") != 0)
            {
                rewardLayout.AddHonor(rewardData.GetInt("honor"));
            }

            List<string> idArray = rewardData.GetStringList("item_list");

            if (idArray.Count != 0)
            {
                rewardLayout.AddItemList(idArray);
            }

            rewardLayout.Layout();
        }
    }
}
