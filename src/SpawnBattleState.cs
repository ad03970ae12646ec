using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 打怪的战斗（主线 mainline、洞穴 cave）：a 方是玩家的队伍，b 方是配置 spawn 中的各波怪，沿进攻方向摆在各自的距离上
// ps: scene_name, spawn_group_name, level_info, a_player, max_battle_time, on_over
// 结束时 on_over 得到 result（"success" / "fail"）、level_info、dead_count（a 方死了几个）
public class SpawnBattleState : BattleState
{
    protected string m_spawnID;
    protected JsonTree m_levelInfo;

    public SpawnBattleState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree ps)
    {
        base.Start(ps);
        m_spawnID = ps.GetString("spawn_group_name");
        m_levelInfo = ps.GetSubJsonTree("level_info");
        LoadScene(ps.GetString("scene_name"));
    }

    // 一波怪从队首格子起每排 3 个向后摆
    protected override IEnumerator InitBPlayerParty()
    {
        m_bPlayer = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.SCENE, JsonTree.Create("camp", bPlayerCamp));
        FormationController formation = m_bPlayer.GetFormationController();

        int waveCount = SpawnMgr.instance.GetWaveCount(m_spawnID);
        for (int wave = 0; wave < waveCount; ++wave)
        {
            WaveConfig wc = SpawnMgr.instance.GetSpawnList(m_spawnID, wave);
            int hx, hz;
            GridManager.instance.GetGridXZ(wc.head_grid, out hx, out hz);

            int i = 0;
            foreach (ID_Count idCount in wc.hero_ids)
            {
                JsonTree monster = ConfigManager.GetConfig("object", idCount.id);
                for (int n = 0; n < idCount.count; ++n, ++i)
                {
                    CreateHero(formation, monster, bPlayerCamp, wc.monster_factor,
                        GridManager.instance.ComposeGridID(hx + i % 3 - 1, hz + i / 3));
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
        }
    }

    // 一方全部死亡时结束：a 方先判，同时全灭算 a 方输
    void OnDie(XEvent e)
    {
        if (m_battleState == BATTLE_STATE.END)
        {
            return;
        }

        if (aPlayerFormation.IsAllDead())
        {
            OnBattleOver(m_bPlayer, m_aPlayer);
        }
        else if (bPlayerFormation.IsAllDead())
        {
            OnBattleOver(m_aPlayer, m_bPlayer);
        }
    }

    // 输的一方停下，赢的一方播完胜利动作后回调 on_over
    public override void OnBattleOver(GameObject winner, GameObject loser)
    {
        if (m_battleState == BATTLE_STATE.END)
        {
            return;
        }
        base.OnBattleOver(winner, loser);

        string result = winner == m_aPlayer ? "success" : "fail";
        loser.GetFormationController().GotoState("CombatOver", new JsonTree());
        winner.GetFormationController().PlayWinAnimation(ev =>
        {
            if (m_onOverCb != null)
            {
                m_onOverCb.OnCall("battle_over", GetBattleOverPs(winner, result));
            }
        });
    }

    protected virtual JsonTree GetBattleOverPs(GameObject winner, string result)
    {
        FormationController formation = aPlayerFormation;
        return JsonTree.Create("winner", winner, "result", result, "level_info", m_levelInfo,
            "dead_count", formation.HeroCount - formation.GetCurLivingHeroCount());
    }
}
