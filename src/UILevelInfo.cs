/*
 * Shows one mainline level beside the dungeon screen and drives its actions through
 * MainlineController. OnShow keeps the level id, dungeon and area, and UpdateUI re-reads the level
 * by id to fill name, stars, stamina cost, drops, boss times and the sweep buttons. Fight, Sweep
 * and Reset send area, dungeon and level ids that levelInfo builds on demand. Reset passes
 * UpdateUI as its callback, and the sweep callback ends with UpdateUI. Team opens the team editor
 * with an action that sends UIAdjustTeam.GetTeam() to UpdateTeam.
 */
using System.Collections.Generic;

// 关卡信息（LevelInfoUI）：关卡场景界面（DungeonUI）选中一个关卡时显示在旁边，DungeonUI 关闭时一起关闭
// 显示名称、星级、体力消耗、掉落物品；Boss 关卡显示今天剩余的挑战次数和重置按钮
// Fight 用主线队伍进入关卡；Team 调整主线队伍；三星通关后可以扫荡一次或多次（Sweep / SweepMulti），
// 扫荡得到的奖励用提示显示
//
// ps:
//   level    关卡（玩家的关卡数据，原型为配置 levels）
//   dungeon  所在的副本
//   area     所在的区域
public class UILevelInfo : XUI
{
    private MainlineController m_mainlineCtrl;
    private string m_levelID;
    private JsonTree m_dungeon;
    private JsonTree m_area;

    protected override void OnStart()
    {
        base.OnStart();

        xButton("Fight").SetListener(() =>
        {
            // m_mainlineCtrl is set only in OnShow, so the buttons rely on the screen having been
            // shown first.
            m_mainlineCtrl.EnterMainlineLevel(levelInfo, m_mainlineCtrl.team);
        });

        xButton("Team").SetListener(() =>
        {
            UIAdjustTeam.ShowAdjustTeamUI(m_mainlineCtrl.team, () =>
            {
                m_mainlineCtrl.UpdateTeam(UIAdjustTeam.GetTeam(), null);
            }, null);
        });

        xButton("Sweep").SetListener(() => { Sweep(false); });
        xButton("SweepMulti").SetListener(() => { Sweep(true); });

        xButton("Reset").SetListener(() =>
        {
            // UpdateUI is the callback, so the times label refreshes after the reset.
            m_mainlineCtrl.ResetBossLevel(m_area.GetString("id"), m_dungeon.GetString("id"), m_levelID, UpdateUI);
        });
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_mainlineCtrl = GlobalManager.main_actor.GetMainlineController();
        // Only the id is kept from the level tree; UpdateUI fetches the data by id each time.
        m_levelID = e.ps.GetSubJsonTree("level").GetString("id");
        m_dungeon = e.ps.GetSubJsonTree("dungeon");
        m_area = e.ps.GetSubJsonTree("area");

        UpdateUI();
    }

    private JsonTree levelInfo
    {
        get
        {
            // Built on each use from the current fields, so it follows the latest OnShow.
            return JsonTree.Create("area_id", m_area.GetString("id"), "dungeon_id", m_dungeon.GetString("id"), "level_id", m_levelID);
        }
    }

    // 关卡数据每次重新取：打过之后玩家才有这一关的数据
    private void UpdateUI()
    {
        try
        {
            JsonTree level = m_mainlineCtrl.GetLevel(m_levelID);

            xLabel("Name").SetTextKey(level.GetString("name"));
            xWidget<XStarLevel>("StarLevel").SetStarLevel(level.GetInt("star_level"));
            xLabel("Stamina").text = string.Format(Localization.Get("s_level_need_stamina"), level.GetInt("need_stamina"));

            List<string> drops = level.GetStringList("drop_item_ids");
            XList dropList = xWidget<XList>("DropList");
            dropList.Resize(drops.Count);
            for (int i = 0; i < drops.Count; i++)
            {
                dropList[i].GetComponentInChildren<XViewBox>().SetItem(drops[i]);
            }

            // Boss 关卡：今天剩余次数
            bool isBoss = level.GetEnum<MAINLINE_LEVEL_TYPE>("type") == MAINLINE_LEVEL_TYPE.Boss;
            // BossTimes is hidden for other level types instead of keeping old text.
            xSubObject("BossTimes").SetActive(isBoss);
            if (isBoss)
            {
                xLabel("Times").text = string.Format(Localization.Get("s_level_times_today"),
                    m_mainlineCtrl.GetSurplusTimes(level), level.GetInt("free_times"));
            }

            // 扫荡：三星通关后
            bool canSweep = m_mainlineCtrl.IsLevelMaxStarPass(m_levelID);
            xButton("Sweep").gameObject.SetActive(canSweep);
            xButton("SweepMulti").gameObject.SetActive(canSweep);
            xLabel("Tickets").gameObject.SetActive(canSweep);
            if (canSweep)
            {
                // For a boss level, the multi sweep count is the times left today; otherwise it is
                // the controller's multiSweepsTimes.
                int times = isBoss ? m_mainlineCtrl.GetSurplusTimes(level) : m_mainlineCtrl.multiSweepsTimes;
                xButton("SweepMulti").GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("s_sweeps_times"), times);

                JsonTree ticket = ConfigManager.GetConfig("item", m_mainlineCtrl.sweepsTicketItemID);
                // Shows the ticket's localized name and the count owned, e.g. name X 12.
                xLabel("Tickets").text = Localization.Get(ticket.GetString("name")) + " X " +
                    GlobalManager.main_actor.GetItemController().GetItemCount(m_mainlineCtrl.sweepsTicketItemID);
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    // 扫荡的奖励：rewards 为每次扫荡的 {money, actor_exp, drop_items {id: count}}
    private void Sweep(bool multi)
    {
        m_mainlineCtrl.SweepsLevel(levelInfo, multi, (JsonTree body) =>
        {
            List<JsonTree> rewards = body.GetSubJsonTreeList("rewards");
            int money = 0;
            int exp = 0;
            Dictionary<string, int> items = new Dictionary<string, int>();
            foreach (JsonTree reward in rewards)
            {
                money += reward.GetInt("money");
                exp += reward.GetInt("actor_exp");
                foreach (ID_Count item in JsonTree.ToID_CountArray(reward.GetSubJsonTree("drop_items")))
                {
                    int count;
                    // TryGetValue leaves count at 0 for a new id, so amounts merge across sweeps:
                    // 2 and then 3 of one item give 5.
                    items.TryGetValue(item.id, out count);
                    items[item.id] = count + item.count;
                }
            }

            // Each item adds a leading ", ", so the text is empty when nothing dropped and
            // otherwise starts with a comma.
            string itemText = "";
            foreach (KeyValuePair<string, int> item in items)
            {
                itemText += ", " + Localization.Get(ConfigManager.GetConfig("item", item.Key).GetString("name")) + " X " + item.Value;
            }
            // The s_sweeps_rewards arguments are the sweep count, money, exp, then the item text.
            UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_sweeps_rewards"), rewards.Count, money, exp, itemText));
            // Re-reads the level and ticket count after the sweep.
            UpdateUI();
        });
    }
}
