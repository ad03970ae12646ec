/*
 * Sets up both sides of an arena battle from the players' arena team lists and places them at
 * grids taken from spawn marker objects in the scene. Once the fight starts, each hero on both
 * sides gets a die listener. GetTeamHeros picks the defense list only for the b player, so it
 * depends on m_bPlayer having been set by Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 竞技场战斗的另一半：a 方（队伍 arena.team）站在 HeroSpawnPoint，b 方（防守队伍 arena.defense_team）站在
// OpponentSpawnPoint；开战时给每个英雄注册 OnDie
public partial class ArenaBattleState
{
    protected override IEnumerator InitAPlayerParty()
    {
        InitParty(m_aPlayer, aPlayerCamp, GetTeamHeros(m_aPlayer), GetSpawnGrid(MP_SPAWN_POINT));
        yield break;
    }

    protected override IEnumerator InitBPlayerParty()
    {
        InitParty(m_bPlayer, bPlayerCamp, GetTeamHeros(m_bPlayer), GetSpawnGrid(OPP_SPAWN_POINT));
        yield break;
    }

    protected override List<JsonTree> GetTeamHeros(GameObject player)
    {
        List<JsonTree> heros = new List<JsonTree>();
        PropController propCtrl = player.GetPropController();
        JsonTree team = propCtrl.GetSubJsonTree(player == m_bPlayer ? "arena.defense_team" : "arena.team");
        if (team != null)
        {
            foreach (var kv in team)
            {
                heros.Add(propCtrl.GetHero(kv.Key));
            }
        }
        return heros;
    }

    // 出生点所在的格子
    int GetSpawnGrid(string path)
    {
        int x, z;
        // The marker's world position is snapped to grid coordinates, so the marker object must
        // exist in the loaded scene.
        GridManager.instance.GetGridXZ(GameObject.Find(path).GetPosition(), out x, out z);
        return GridManager.instance.ComposeGridID(x, z);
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
}
