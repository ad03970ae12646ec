/*
 * Reads and checks the player's explore state using the explore subtree of this actor's props, the
 * main actor's medals and energy, and the explore config. GetExploreGradeProp joins the player's
 * per-grade state with the grade's config entry, and lastActivateGradeID and IsCanDoExplore read
 * activation from that result. DoExplore checks activation and energy locally, then sends the
 * request and passes the server reply to the caller's callback. OnStart must run before any other
 * member, since every cached tree and controller is set there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ExploreController : XActorBehaviour
{
    /// <summary>
    /// Player's explore subtree, read for rank, rank_size, per-grade state, last explore time and
    /// today's items.
    /// </summary>
    JsonTree m_exploreProp;
    PropController m_propCtrl;
    ItemController m_itemCtrl;

    protected override void OnStart()
    {
        base.OnStart();

        m_exploreProp = gameObject.GetPropController().GetSubJsonTree("explore");
        // Medal and energy counts come from the global main actor, not from this game object.
        m_propCtrl = GlobalManager.main_actor.GetPropController();
        m_itemCtrl = gameObject.GetItemController();
    }

    // get properties
    public int multiExploreTimes { get { return ConfigManager.GetConfig("misc").GetInt("multi_explore_times"); } }
    public int exploreMedal { get { return m_propCtrl.GetInt("e_medal"); } }
    public int historyMaxExploreMedal { get { return m_propCtrl.GetInt("max_e_medal"); } }
    /// <summary>
    /// A value of -1 means the player has no rank, and rankDesc and weeklyRewardMailID both test
    /// for it.
    /// </summary>
    public int exploreRank { get { return m_exploreProp.GetInt("rank", -1); } }
    public int exploreRankCount { get { return m_exploreProp.GetInt("rank_size"); } }

    public string lastActivateGradeID
    {
        get
        {
            string ret = null;
            JsonTree gradeIDProp = ConfigManager.GetConfig("explore");
            // ret is overwritten on every match, so the result is the last activated grade in the
            // config's iteration order, or null if none is activated.
            foreach (var kvp in gradeIDProp)
            {
                string gradeID = kvp.Key;
                JsonTree gradeProp = GetExploreGradeProp(gradeID);
                if (IsExploreGradePropActivate(gradeProp))
                {
                    ret = gradeID;
                }
            }

            return ret;
        }
    }

    public string rankDesc
    {
        get
        {
            if (exploreRank != -1 && exploreRankCount > 0)
            {
                int totalRankCount = m_propCtrl.GetInt("explore.rank_size");
                int rank = m_propCtrl.GetInt("explore.rank");
                // Integer percent, e.g. rank_size 200 and rank 10 give 100*190/200 = 95.
                int percent = 100 * (totalRankCount - rank) / totalRankCount;
                return string.Format(Localization.Get("s_explore_rank_desc_have_rank"), percent);
            }
            else
            {
                return Localization.Get("s_explore_rank_desc_not_rank");
            }
        }
    }

    // return weekly reward mail by rank
    public string weeklyRewardMailID
    {
        get
        {
            string rewardMailID = null;
            if (exploreRank == -1) return rewardMailID; // do not have rank
            // get config
            List<string> rankRewards = ConfigManager.GetConfig("weekly_reward", "explore").GetStringList("reward");
            int downLevel = 0, upLevel = 0;
            // The reward list is flat pairs of upper bound and mail id. downLevel stays 0, so the
            // first pair whose upper bound covers exploreRank wins.
            for (int i = 0; i < rankRewards.Count - 1; i += 2)
            {
                float upper = Convert.ToSingle(rankRewards[i], System.Globalization.CultureInfo.InvariantCulture);
                string rewardID = rankRewards[i + 1];
                // An upper value of 1 or more is a 1-based rank, so 1 is subtracted, e.g. 10 gives
                // 9. A fraction, or any value in the last pair, is scaled by rank_size, e.g. 0.5
                // with 300 gives 150.
                if (upper >= 1 && i != rankRewards.Count - 2)
                {
                    upLevel = (int)upper - 1;
                }
                else
                {
                    upLevel = Mathf.RoundToInt(upper * exploreRankCount);
                }

                if (exploreRank >= downLevel && exploreRank <= upLevel)
                {
                    rewardMailID = rewardID;
                    break;
                }
            }
            return rewardMailID;
        }
    }

    // today's 6am
    public DateTime todayResetTime { get { return XDateEx.GetSpecifiedHourTime(6, 0); } }

    // explore it self
    public void EnterExplore()
    {
        GlobalManager.instance.GotoState("Explore");
    }

    public IEnumerator EnterExploreAsync()
    {
        yield return StartCoroutine(GlobalManager.instance.GotoStateAsync("Explore"));
    }

    public void DoExplore(string gradeID, bool multi, UIEventCallback cb)
    {
        int times = 1;
        // times only scales the energy check, and the request sends just the multi flag.
        if (multi) times = multiExploreTimes;
        
        JsonTree gradeProp = GetExploreGradeProp(gradeID);
        string error;
        // On failure the localized error is shown, and neither the request nor cb runs.
        if (IsCanDoExplore(gradeProp, times, out error) == false)
        {
            UIMgr.instance.ShowMessage(error);
            return;
        }

        JsonTree msgBody = new JsonTree();
        msgBody.SetString("grade_id", gradeID);
        msgBody.SetBool("multi", multi);

        GlobalManager.requestMgr.Request("/explore/doExplore", msgBody,
            (string url, JsonTree send, string err, JsonTree data) =>
        {
            // cb receives the reply data whatever err holds.
            cb(data);
        }, true);
    }

    public JsonTree GetTodayGetItems()
    {
        var last_explore_time = m_exploreProp.GetTime("last_explore_time", DateTime.MinValue);
        DateTime lastResetTime = todayResetTime;
        // Before 6am the latest reset is yesterday's 6am.
        if (GlobalManager.serverTime < lastResetTime) lastResetTime = lastResetTime.AddDays(-1);
        if (last_explore_time < lastResetTime)
        {
            // 如果上次探险时间早于最近一次重置时间,今天产生的物品返回为空
            return JsonTree.Empty;
        }

        return m_exploreProp.GetSubJsonTree("today_get_items");
    }

    /// <summary>
    /// Returns null for an unknown grade. Otherwise it returns the player's grade subtree with the
    /// config entry set as its prototype, or the bare config entry when the player has no state for
    /// that grade.
    /// </summary>
    public JsonTree GetExploreGradeProp(string gradeID)
    {
        JsonTree prototype = ConfigManager.GetConfig("explore", gradeID);
        if (prototype == null)
        {
            Debug.LogError("unknown explore grade, gradeID:" + gradeID);
            return null;
        }

        string path = "grade." + gradeID;
        JsonTree director = m_exploreProp.GetSubJsonTree(path);

        if (director != null)
        {
            director.prototype = prototype;
            return director;
        }
        return prototype;
    }

    public bool IsExploreGradePropActivate(JsonTree gradeProp)
    {
        return gradeProp != null && gradeProp.GetBool("activate", false);
    }

    public bool IsCanDoExplore(JsonTree gradeProp, int exploreTime, out string error)
    {
        error = string.Empty;

        if (IsExploreGradePropActivate(gradeProp) == false)
        {
            error = string.Format(Localization.Get("s_n_level_activate_explore_grade"), gradeProp.GetInt("activate_level"));
            return false;
        }

        // Required energy scales with the count, e.g. need_energy 6 over 5 explores needs at least
        // 30.
        if (m_propCtrl.GetInt("energy") < gradeProp.GetInt("need_energy") * exploreTime)
        {
            error = Localization.Get("s_not_enough_energy");
            return false;
        }

        return true;
    }
}
