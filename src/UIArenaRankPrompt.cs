/*
 * Popup that shows the player's highest and current weekly rank percentages, their difference, and
 * a diamond reward; Show packs the values into the event parameters that OnShow reads back.
 */
using System;
using UnityEngine;

public class UIArenaRankPrompt : XUI
{
    private UIArenaRankPrompt()
    {
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        
        float highestRankPercent = e.ps.GetFloat("highest_rank_percent");
        float currentRankPercent = e.ps.GetFloat("current_rank_percent");
        int diamonds = e.ps.GetInt("diamonds");
        
        // Values are rounded to two decimals and then printed with the "p" format, which
        // multiplies by 100, e.g. 0.1234 becomes 0.12 and reads as 12.00 %.
        this.xWidget<UILabel>("Highest").text = Math.Round(highestRankPercent, 2).ToString("p");
        this.xWidget<UILabel>("Current").text = Math.Round(currentRankPercent, 2).ToString("p");
        // The difference is current minus highest, e.g. 0.30 and 0.25 give 0.05, shown as 5.00 %.
        this.xWidget<UILabel>("UpValue").text = Math.Round(currentRankPercent - highestRankPercent, 2).ToString("p");
        this.xWidget<UILabel>("Diamonds").text = diamonds.ToString();
    }
    
    public static void Show(float highestRankPercent, float currentRankPercent, int diamonds)
    {
        UIMgr.instance.ShowUI("ArenaRankPromptUI", JsonTree.Create("highest_rank_percent", highestRankPercent, "current_rank_percent", currentRankPercent, "diamonds", diamonds));
    }
}
