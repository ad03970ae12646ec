/*
 * Runs a battle against configured monster waves. Start records the spawn group and level info,
 * clears drops and loads the scene. InitBPlayerParty builds side b wave by wave and pairs each
 * monster with its drop entry by creation order. LateStart hooks die listeners on both sides and
 * boss hp events. Each death reports the dead monster's drop and checks whether a side is wiped
 * out; OnBattleOver stores the result, and CallOnOver passes it to on_over from whichever of the
 * win animation or End arrives first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 打怪的战斗（主线 mainline、洞穴 cave）：a 方是玩家的队伍，b 方是配置 spawn 中的各波怪，沿进攻方向摆在各自的距离上
// ps: scene_name, spawn_group_name, level_info, a_player, max_battle_time, on_over,
//     drop_info（进关时服务器给的掉落）：按怪的顺序（各波依次，从 "0" 起）{money, items {k: {id, count}}}
// 每死一个怪触发 UIMgr 的 refresh_reward {drop（它的掉落）, go}；类型为 boss 的怪出场时提示，血量变化时触发 boss_hp_change {boss}
// 结束时 on_over 得到 result（"success" / "fail"）、level_info、dead_count（a 方死了几个）
public class SpawnBattleState : BattleState
{
    protected string m_spawnID;
    protected JsonTree m_levelInfo;
    private Dictionary<GameObject, JsonTree> m_drops = new Dictionary<GameObject, JsonTree>();
    private JsonTree m_overPs;   // 战斗结束到回调 on_over 之间：on_over 的参数

    public SpawnBattleState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree ps)
    {
        base.Start(ps);
        m_spawnID = ps.GetString("spawn_group_name");
        m_levelInfo = ps.GetSubJsonTree("level_info");
        // Drops are keyed by GameObject, so entries from a previous run are cleared before new
        // monsters are created.
        m_drops.Clear();
        LoadScene(ps.GetString("scene_name"));
    }

    // 一波怪从队首格子起每排 3 个向后摆
    protected override IEnumerator InitBPlayerParty()
    {
        m_bPlayer = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.SCENE, JsonTree.Create("camp", bPlayerCamp));
        FormationController formation = m_bPlayer.GetFormationController();
        // When drop_info is missing, every monster falls back to money 0.
        JsonTree dropInfo = m_statePs.GetSubJsonTree("drop_info") ?? JsonTree.Empty;

        int waveCount = SpawnMgr.instance.GetWaveCount(m_spawnID);
        for (int wave = 0; wave < waveCount; ++wave)
        {
            WaveConfig wc = SpawnMgr.instance.GetSpawnList(m_spawnID, wave);
            int hx, hz;
            GridManager.instance.GetGridXZ(wc.head_grid, out hx, out hz);

            // i counts monsters across all entries of one wave and resets each wave, so the
            // three-per-row pattern continues across different monster ids.
            int i = 0;
            foreach (ID_Count idCount in wc.hero_ids)
            {
                JsonTree monster = ConfigManager.GetConfig("object", idCount.id);
                for (int n = 0; n < idCount.count; ++n, ++i)
                {
                    GameObject go = CreateHero(formation, monster, bPlayerCamp, wc.monster_factor,
                        GridManager.instance.ComposeGridID(hx + i % 3 - 1, hz + i / 3));
                    // m_drops.Count, read before this monster is added, numbers monsters across
                    // all waves, so the third monster created reads drop_info "2".
                    m_drops[go] = dropInfo.GetSubJsonTree(m_drops.Count.ToString()) ?? JsonTree.Create("money", 0);
                }
            }
        }
        yield break;
    }

    public override void LateStart()
    {
        base.LateStart();
        foreach (GameObject hero in aPlayerFormation)
        {
            hero.GetEventController().SetEventListener("die", null, OnDie);
        }
        foreach (GameObject hero in bPlayerFormation)
        {
            hero.GetEventController().SetEventListener("die", null, OnDie);
            if (hero.GetPropController().GetString("type") == "boss")
            {
                // The lambda captures this local, so each hp listener sends its own boss.
                GameObject boss = hero;
                UIMgr.instance.ShowUI("BossAppearPromptUI");
                hero.GetEventController().SetEventListener("property_change.hp", null, e =>
                    UIMgr.instance.eventService.FireEvent("boss_hp_change", JsonTree.Create("boss", boss)));
            }
        }
    }

    // 一方全部死亡时结束：a 方先判，同时全灭算 a 方输
    void OnDie(XEvent e)
    {
        if (m_battleState == BATTLE_STATE.END)
        {
            return;
        }

        GameObject dead = e.ps.GetObject("gameObject") as GameObject;
        JsonTree drop;
        // Only side b monsters have drop entries, so deaths on side a skip the reward event.
        if (m_drops.TryGetValue(dead, out drop))
        {
            UIMgr.instance.eventService.FireEvent("refresh_reward", JsonTree.Create("drop", drop, "go", dead));
        }

        // Side a is checked first, so if both sides are wiped out, side b wins.
        if (aPlayerFormation.IsAllDead())
        {
            OnBattleOver(m_bPlayer, m_aPlayer);
        }
        else if (bPlayerFormation.IsAllDead())
        {
            OnBattleOver(m_aPlayer, m_bPlayer);
        }
    }

    // 输的一方停下，赢的一方播完胜利动作后回调 on_over；播完之前战斗就结束了（中途退出回主城，赢的一方随场景销毁）时，下一帧回调
    public override void OnBattleOver(GameObject winner, GameObject loser)
    {
        if (m_battleState == BATTLE_STATE.END)
        {
            return;
        }
        base.OnBattleOver(winner, loser);

        // Stored rather than sent now. It is delivered when the win animation ends or, if End
        // comes first, on the next frame.
        m_overPs = GetBattleOverPs(winner, winner == m_aPlayer ? "success" : "fail");
        loser.GetFormationController().GotoState("CombatOver", new JsonTree());
        winner.GetFormationController().PlayWinAnimation(ev => CallOnOver());
    }

    public override void End()
    {
        base.End();
        // If the animation callback already ran, m_overPs is null and this call does nothing.
        m_owner.NextFrame(ev => CallOnOver());
    }

    // on_over 只回调一次
    void CallOnOver()
    {
        JsonTree ps = m_overPs;
        // Cleared before the callback, so a second path into CallOnOver finds nothing to send.
        m_overPs = null;
        if (ps != null && m_onOverCb != null)
        {
            m_onOverCb.OnCall("battle_over", ps);
        }
    }

    protected virtual JsonTree GetBattleOverPs(GameObject winner, string result)
    {
        FormationController formation = aPlayerFormation;
        return JsonTree.Create("winner", winner, "result", result, "level_info", m_levelInfo,
            "dead_count", formation.HeroCount - formation.GetCurLivingHeroCount());
    }
}
