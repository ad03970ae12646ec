/*
 * Shows the level-up popup. OnShow reads the previous and new level from the event parameters and
 * looks up the actor_grow row for the new level. When that row is missing, the three limit labels
 * are set to empty text instead of keeping old values.
 */
using UnityEngine;

// 主角升级：显示升级前后的等级和新等级的上限（体力、精力、英雄等级）
// ps: lastLevel, curLevel
public class UILevelUp : XUI
{
    private UILevelUp()
    {
        modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        int lastLevel = e.ps.GetInt("lastLevel");
        int curLevel = e.ps.GetInt("curLevel");
        JsonTree grow = ConfigManager.GetConfig("actor_grow", curLevel);

        xLabel("last_level").text = "Lv " + lastLevel;
        xLabel("cur_level").text = "Lv " + curLevel;
        xLabel("max_stamina").text = grow != null ? grow.GetString("max_stamina") : string.Empty;
        xLabel("max_energy").text = grow != null ? grow.GetString("max_energy") : string.Empty;
        xLabel("max_hero_level").text = grow != null ? grow.GetString("max_hero_level") : string.Empty;
    }
}
