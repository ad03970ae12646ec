/*
 * Shows what a many-times exploration gave: one row per exploration with its medals, exp and
 * items, and the sums of medals and exp above. ps is the /explore/doExplore answer (rewards is
 * the list of the explorations). On close the explore screen shows the new counts.
 */
using System.Collections.Generic;

public class UIExploreReward : XUI
{
    private UIExploreReward()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.ALPHA;
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        try
        {
            List<JsonTree> rewards = e.ps.GetSubJsonTreeList("rewards");
            int medal = 0;
            int actorExp = 0;

            XList w_rewardList = xWidget<XList>("RewardList");
            w_rewardList.Resize(rewards.Count);
            for (int i = 0; i < rewards.Count; ++i)
            {
                JsonTree reward = rewards[i];
                medal += reward.GetInt("medal");
                actorExp += reward.GetInt("actor_exp");

                UIWidget row = w_rewardList[i];
                row.GetWidget<UILabel>("No").text = "No." + (i + 1);

                XLayout rewardLayout = row.GetWidget<XLayout>("rewards");
                rewardLayout.dir = XLayout.Direction.Horizontal;
                rewardLayout.Clear();
                rewardLayout.AddEMedal(reward.GetInt("medal"));
                rewardLayout.AddExp(reward.GetInt("actor_exp"));
                rewardLayout.AddItemList(JsonTree.ToID_CountArray(reward.GetSubJsonTree("drop_items")));
                rewardLayout.Layout();
            }

            xLabel("AddMedal").text = "+ " + medal;
            xLabel("AddActorExp").text = "+ " + actorExp;
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
        UIMgr.instance.OnEvent("ExploreUI", "UpdateUI", null);
    }
}
