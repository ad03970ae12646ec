/*
 * Sets up and tears down the newbie battle. Start builds a temporary player actor from the
 * configured newbie heroes, fills the battle parameters and passes them to SpawnBattleState.
 * LateStart launches the combat guide if it is configured, and End destroys the actor.
 */
using UnityEngine;

// 新手战斗（newbieGuideBattle）：还没有角色的新玩家带新手英雄（misc newbie_guide_heros）在 newbie_guide_scene 打
// newbie_guide_spawn 的怪，有新手战斗引导（newbie_guide_type 的 newbie_combat_guide）时按引导进行；
// 打完（输赢一样）进入新手引导 newbieGuide
// ps: seed
public class NewbieGuideBattleState : SpawnBattleState
{
    public NewbieGuideBattleState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree ps)
    {
        JsonTree misc = ConfigManager.misc;
        JsonTree heros = new JsonTree();
        JsonTree team = new JsonTree();
        foreach (string id in misc.GetStringList("newbie_guide_heros"))
        {
            // The uid is prefixed, e.g. hero id 101 becomes newbie_101, and is used both as the
            // hero key and as the team member key.
            string uid = "newbie_" + id;
            heros.SetSubJsonTree(uid, JsonTree.Create("id", id, "uid", uid, "level", 1));
            team.SetSubJsonTree(uid, new JsonTree());
        }
        // 新手的队伍要留到场景加载之后，战斗结束（End）时销毁
        GameObject player = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE,
            JsonTree.Create("uid", "newbie", "hero", heros, name, JsonTree.Create("team", team)));

        ps.SetString("scene_name", misc.GetString("newbie_guide_scene"));
        ps.SetString("spawn_group_name", misc.GetString("newbie_guide_spawn"));
        ps.SetObject("a_player", player);
        // Whatever the outcome, the over callback switches to the newbieGuide state with empty
        // parameters.
        ps.SetObject("on_over", new XEventHandler(e => GlobalManager.instance.GotoState("newbieGuide", new JsonTree())));
        base.Start(ps);
    }

    public override void LateStart()
    {
        base.LateStart();

        JsonTree guide = ConfigManager.GetConfig("newbie_guide_type", "newbie_combat_guide");
        if (guide != null)
        {
            GlobalManager.instance.guideMgr.StartGuide(guide, JsonTree.Empty, null);
        }
    }

    public override void End()
    {
        // Captured first so that the same actor is destroyed after the base class has finished its
        // own cleanup.
        GameObject player = m_aPlayer;
        base.End();
        Object.Destroy(player);
    }
}
