/*
 * Collects the actor's activity entries from its property tree and keeps those whose display
 * window contains the server time. Each entry gets its config prototype attached the first time it
 * is seen. IsActivityShowTime widens the start–end window by the pre-show and after-show day
 * counts, while IsActivityTime checks only start to end. Test is a context-menu helper that plays
 * the reward flow tip with sample money, diamond and item values.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
public class ActivityController : XActorBehaviour {

    // Use this for initialization
	protected override void OnStart () {
        base.OnStart();
	}

    /** 
     * @return 活动数组
     * 1. 时间在活动之前 并且 在开始显示之后
     * 2. 活动之中
     * 3. 活动结束之后 并且 在结束显示之前
     */
    public List<JsonTree> GetActivityList()
    {
        List<JsonTree> activityList = new List<JsonTree>();

        var propCtrl = gameObject.GetPropController();
        var campaigns = propCtrl.GetSubJsonTree("activity");
        foreach (var campaign in campaigns)
        {
            var activity = campaign.Value as JsonTree;
            // The prototype is filled from the "activity" config keyed by the campaign key only
            // when it is missing, so later calls reuse it.
            if (activity.prototype == null)
            {
                activity.prototype = ConfigManager.GetConfig("activity", campaign.Key);
            }
            if (IsActivityShowTime(activity))
            {
                activityList.Add(activity);
            }
        }

        return activityList;
    }

    public static bool IsActivityTime(JsonTree act)
    {
        DateTime start_time = act.GetTime("start_time");
        DateTime end_time = act.GetTime("end_time");
        DateTime curTime = GlobalManager.serverTime;
        return start_time <= curTime && curTime <= end_time;

    }

    public static bool IsActivityShowTime(JsonTree act)
    {
        DateTime start_time = act.GetTime("start_time");
        DateTime end_time = act.GetTime("end_time");
        // Example: start on day 10 with pre_show_time 3 and end on day 20 with after_show_time 2
        // shows the activity from day 7 to day 22, with both bounds inclusive.
        start_time = start_time.AddDays(-act.GetInt("pre_show_time"));
        end_time = end_time.AddDays(act.GetInt("after_show_time"));
        DateTime curTime = GlobalManager.serverTime;
        return start_time <= curTime && curTime <= end_time;
    }

    [ContextMenu("Test")]
    private void __Test()
    {
        StartCoroutine(Test());
    }

    public override IEnumerator Test()
    {
        var value = new List<string>() { "20001", "240", "5006", "100" };
        var msg = JsonTree.Create(
            "money", 200,
            "diamond", 200,
            "item_list", value);

        UIFlowTip.FlowGetRewards(Vector3.zero, msg);
        yield break;
    }
}
