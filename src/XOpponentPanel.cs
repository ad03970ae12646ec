/*
 * Setting opponent stores the arena opponent data and redraws the name, level, nobility and the
 * defense team's power. The fight button is wired once in Awake and starts an arena combat with
 * whichever opponent is current when it is clicked. Team power is computed from the hero entries
 * named by the keys of arena.defense_team, and each entry gets its object config as prototype when
 * it has none.
 */
using System.Collections.Generic;

// 竞技场的一个对手：名字、等级、爵位、防守队伍的战斗力；点 fight 挑战他
// 设置 opponent 时刷新
//
// 子节点:
//   name           UILabel
//   level          UILabel
//   icon_nobility  UISprite  爵位图标
//   nobility_name  UILabel   爵位名
//   combat_power   UILabel   防守队伍战斗力
//   fight          UIButton
public class XOpponentPanel : XUIBehaviour
{
    private JsonTree m_opponent;

    // 对手的 actor 数据（arena.match.opponents 中的一个）
    public JsonTree opponent
    {
        get { return m_opponent; }
        set
        {
            m_opponent = value;
            // Assigning null leaves the previous labels showing, because UpdateUI returns early.
            UpdateUI();
        }
    }

    void Awake()
    {
        xButton("fight").SetListener(() =>
        {
            if (m_opponent != null)
            {
                GlobalManager.main_actor.GetArenaController().StartCombat(m_opponent);
            }
        });
    }

    private void UpdateUI()
    {
        if (m_opponent == null)
        {
            return;
        }

        xLabel("name").text = m_opponent.GetString("name");
        xLabel("level").text = m_opponent.GetString("level");

        JsonTree nobility = ConfigManager.GetConfig("nobility", m_opponent.GetString("arena.nobility"));
        // An unknown nobility key leaves the icon and nobility name from the previous opponent in
        // place.
        if (nobility != null)
        {
            xWidget<UISprite>("icon_nobility").SetSpriteName(nobility.GetString("icon"));
            xLabel("nobility_name").SetTextKey(nobility.GetString("name"));
        }

        xLabel("combat_power").text = HeroController.GetTeamCombatPower(GetTeamHeros()).ToString();
    }

    // 防守队伍的英雄，以英雄配置为原型
    private List<JsonTree> GetTeamHeros()
    {
        List<JsonTree> heros = new List<JsonTree>();
        JsonTree team = m_opponent.GetSubJsonTree("arena.defense_team");
        if (team == null)
        {
            return heros;
        }

        // Only the team's keys are used. Each key is looked up as hero.<key> in the opponent data,
        // and keys without a hero entry are skipped.
        foreach (KeyValuePair<string, object> kv in team)
        {
            JsonTree hero = m_opponent.GetSubJsonTree("hero." + kv.Key);
            if (hero == null)
            {
                continue;
            }
            // The prototype is set on the opponent's own hero tree, so the config lookup happens
            // only for heroes that have none yet.
            if (hero.prototype == null)
            {
                hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
            }
            heros.Add(hero);
        }
        return heros;
    }
}
