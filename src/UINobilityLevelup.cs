/*
 * Show opens the popup with no parameters. OnShow reads the current nobility level from the
 * actor's arena.nobility property and shows that level's icon and name from the nobility config.
 * It then builds reward rows from the previous level's entry. Exceptions are logged, so a missing
 * config entry leaves the popup partly filled.
 */
using System.Collections.Generic;

// 爵位提升（NobilityLevelupUI）：竞技场爵位（arena.nobility）变化后显示新爵位的图标和名字，
// 以及升到这一级发放的奖励（竞技场界面在上一级时预告的：技能点上限、钻石、物品，取上一级的配置）
// 点屏幕关闭
public class UINobilityLevelup : XUI
{
    UINobilityLevelup()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.SCALE;
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        try
        {
            PropController propCtrl = GlobalManager.main_actor.GetPropController();
            int level = propCtrl.GetInt("arena.nobility");
            JsonTree nobility = ConfigManager.GetConfig("nobility", level);

            xWidget<UISprite>("icon_nobility").SetSpriteName(nobility.GetString("icon"));
            xLabel("nobilityName").SetTextKey(nobility.GetString("name"));

            XLayout reward_panel = xWidget<XLayout>("reward");
            reward_panel.SetCSSTag("arena_nobility_reward");
            reward_panel.auto_adjust_size = false;
            reward_panel.Clear();

            // When the previous level has no config entry, no reward rows are added, but Layout
            // still runs on the cleared panel.
            JsonTree last = ConfigManager.GetConfig("nobility", level - 1);
            if (last != null)
            {
                XLayout layout;

                // 发放技能点数
                int max_skill_points = last.GetInt("reward_max_skill_points");
                // Each reward kind adds its own row only when it is nonzero or non-empty. The rows
                // stack in the order skill points, diamonds, items, so for example a level that
                // gives only items shows a single row.
                if (max_skill_points != 0)
                {
                    layout = reward_panel.AddHorizontal();
                    layout.AddMaxSkillPoints(max_skill_points);
                }

                // 发放钻石
                if (last.GetInt("reward_diamonds") != 0)
                {
                    layout = reward_panel.AddHorizontal();
                    layout.AddHorizontal().AddTextKey("s_reward_diamonds");
                    layout.AddDiamond(last.GetInt("reward_diamonds"));
                }

                // 发放物品
                List<string> item_id_list = last.GetStringList("reward_items");
                if (item_id_list.Count != 0)
                {
                    layout = reward_panel.AddHorizontal();
                    layout.AddHorizontal().AddTextKey("s_reward_items");
                    layout.AddItemList(item_id_list);
                }
            }
            reward_panel.Layout();
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();
        CloseUI();
    }

    public static void Show()
    {
        UIMgr.instance.ShowUI("NobilityLevelupUI");
    }
}
