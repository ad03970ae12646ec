using System.Collections.Generic;
using UnityEngine;

// 新手战斗：还没有角色的玩家用新手英雄（misc newbie_guide_heros）打一波怪（misc newbie_guide_spawn），
// 打完（输赢都一样）进入新手引导（选大陆、国家，创建角色）
public class NewbieGuideBattleState : SpawnBattleState
{
    public NewbieGuideBattleState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    // ps: seed
    public override void Start(JsonTree ps)
    {
        JsonTree misc = ConfigManager.misc;
        JsonTree heros = new JsonTree();
        JsonTree team = new JsonTree();
        int i = 0;
        foreach (string id in misc.GetStringList("newbie_guide_heros"))
        {
            string uid = "newbie_" + (++i);
            heros.SetSubJsonTree(uid, JsonTree.Create("id", id, "uid", uid, "level", 1));
            team.SetSubJsonTree(uid, new JsonTree());
        }
        // 场景加载时不能被销毁，战斗结束时（End）销毁
        GameObject player = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE,
            JsonTree.Create("uid", "newbie", "hero", heros, name, JsonTree.Create("team", team)));

        ps.SetString("scene_name", misc.GetString("newbie_guide_scene", "battle_1"));
        ps.SetString("spawn_group_name", misc.GetString("newbie_guide_spawn"));
        ps.SetObject("a_player", player);
        ps.SetInt("max_battle_time", misc.GetInt("newbie_guide_battle_time", 90));
        ps.SetObject("on_over", new XEventHandler(e => GlobalManager.instance.GotoState("newbieGuide", new JsonTree())));
        base.Start(ps);
    }

    public override void End()
    {
        GameObject player = m_aPlayer;
        base.End();
        if (player != null)
        {
            Object.Destroy(player);
        }
    }
}
