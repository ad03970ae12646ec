/*
 * Builds the blood battle result from the base battle-over parameters. It returns the winner plus
 * a msg tree holding only the result and the dead_count read from the base parameters.
 */
using UnityEngine;

// 血战（blood_battle）：同打怪的战斗；on_over 的 msg 即离开血战的请求（result、dead_count）
public class BloodBattleState : SpawnBattleState
{
    public BloodBattleState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    protected override JsonTree GetBattleOverPs(GameObject winner, string result)
    {
        JsonTree ps = base.GetBattleOverPs(winner, result);
        return JsonTree.Create("winner", winner, "msg", JsonTree.Create("result", result, "dead_count", ps.GetInt("dead_count")));
    }
}
