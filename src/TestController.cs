/*
 * Runs developer test commands and test arena fights against other players. ExecTestCmd posts cmd
 * to /test/<name> and returns the answer through cb. TestCombat fetches an opponent from
 * /test/getActor, creates it as an actor, starts an arena battle with this actor as side a and
 * waits for on_over. It enters the city afterwards only if at least one fight ran. One opponent is
 * kept at a time, and it is destroyed when the next fetch succeeds.
 */
using System.Collections;
using UnityEngine;

// 开发测试：测试命令交给服务器（/test/<命令名>），测试战斗为竞技场战斗
public class TestController : XActorBehaviour
{
    // 测试战斗的对手，下一场开始时销毁
    private GameObject m_opponentActor;

    // 执行测试命令 cmd {name, 参数...}，服务器按 change_set 改主角
    public void ExecTestCmd(JsonTree cmd)
    {
        ExecTestCmd(cmd, null);
    }

    public void ExecTestCmd(JsonTree cmd, UIEventCallback cb)
    {
        // cb receives the answer whatever the error value is.
        GlobalManager.requestMgr.Request("/test/" + cmd.GetString("name"), cmd, (url, req, error, res) =>
        {
            if (cb != null)
            {
                cb(res);
            }
        });
    }

    // 与 id 为 actorID 的玩家打一场
    public IEnumerator TestCombat(string actorID)
    {
        Coroutine<bool> combat = this.StartCoroutine<bool>(__TestCombat(actorID));
        yield return combat.coroutine;
        // 没打成（如没有这个玩家）就留在原处，拒绝的提示还在
        if (combat.Value)
        {
            CityMgr.instance.EnterCity();
        }
    }

    // 连续打 times 场，对手由服务器挑
    public IEnumerator TestCombat(int times)
    {
        int fought = 0;
        // fought counts finished fights, so a failed first fetch leaves it at 0 and the city is
        // not entered.
        for (; fought < times; ++fought)
        {
            Coroutine<bool> combat = this.StartCoroutine<bool>(__TestCombat(string.Empty));
            yield return combat.coroutine;
            if (!combat.Value)
            {
                break;
            }
        }
        if (fought > 0)
        {
            CityMgr.instance.EnterCity();
        }
    }

    // 取对手，打一场竞技场战斗，等到结束；结果为是否打完
    IEnumerator __TestCombat(string actorID)
    {
        var r = this.StartCoroutine<ReqResult>(GlobalManager.requestMgr.RequestAsync("/test/getActor", JsonTree.Create("actor_id", actorID), true));
        yield return r.coroutine;
        if (r.Value.error != "ok")
        {
            UIMgr.instance.ShowMessage(r.Value.error);
            // false tells callers the fetch failed, and the error message stays on screen.
            yield return false;
            yield break;
        }

        // The previous opponent is destroyed only after a successful fetch, so a failed fetch
        // leaves it in place.
        if (m_opponentActor)
        {
            Destroy(m_opponentActor);
        }
        // The opponent is built from the actor tree in the answer and kept so the next fight can
        // destroy it.
        m_opponentActor = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, r.Value.res.GetSubJsonTree("actor"));

        bool over = false;
        GlobalManager.instance.StartBattle("arena", JsonTree.Create("a_player", gameObject, "b_player", m_opponentActor,
            "max_battle_time", ConfigManager.misc.GetInt("arena_max_battle_time"),
            "on_over", new XEventHandler((e) =>
            {
                GameObject winner = e.ps.GetObject("winner") as GameObject;
                Debug.Log("test combat over, winner: " + (winner != null ? winner.name : "none"));
                over = true;
            })));

        // Polls once per frame until the on_over handler sets over.
        while (!over)
        {
            yield return null;
        }
        yield return true;
    }
}
