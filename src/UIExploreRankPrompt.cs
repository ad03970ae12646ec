/*
 * Popup shown after an exploration that earned weekly rank diamonds, comparing the highest and
 * current rank percentages. Show packs the four values into show parameters, and OnShow reads them
 * back.
 */
using UnityEngine;
using System;

public class UIExploreRankPrompt : XUI
{
    private UIExploreRankPrompt()
    {

    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        var highest_rank_percent = e.ps.GetFloat("highest_rank_percent");
        var current_rank_percent = e.ps.GetFloat("current_rank_percent");
        var diamonds = e.ps.GetInt("diamonds");
        var medal = e.ps.GetInt("medal");
        var medalInBank = GlobalManager.main_actor.GetPropController().GetInt("e_medal");

        // Shows the medal balance before this gain, e.g. a bank "e_medal" of 120 with medal 20
        // shows 100 and "+ 20".
        xLabel("Medal").text = (medalInBank - medal).ToString();
        xLabel("AddMedal").text = "+ " + medal;

        // Rounds to two decimals before "p" formatting, so 0.12345 is formatted as 0.12, that is,
        // 12 percent.
        xLabel("Highest").text = Math.Round(highest_rank_percent, 2).ToString("p");
        xLabel("Current").text =  Math.Round(current_rank_percent, 2).ToString("p");
        // UpValue is current minus highest, rounded the same way.
        xLabel("UpValue").text = Math.Round((current_rank_percent - highest_rank_percent), 2).ToString("p");
        xLabel("Diamonds").text = diamonds.ToString();
    }

    static public void Show(float highestRankPercent, float currentRankPercent, int diamonds, int medal)
    {
        UIMgr.instance.ShowUI("ExploreRankPromptUI", JsonTree.Create("highest_rank_percent", highestRankPercent,
                                                 "current_rank_percent", currentRankPercent,
                                                 "diamonds", diamonds,
                                                 "medal", medal));
    }


    
}
