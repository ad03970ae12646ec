/*
 * Behavior state that prepares a skill: on Start it reads skill_id, stops moving and faces a live
 * target, and on its first Update it switches to Alert if the combat controller forbids the skill
 * or to SkillExecute otherwise.
 */
using UnityEngine;

// 准备放技能：转向目标；技能被禁用就回到警戒，否则下一次更新时放出
public class XSkillPrepareState : XBehaviorState
{
    public string skillID;

    public XSkillPrepareState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        skillID = cfg.GetString("skill_id");

        StopMove();
        GameObject target = cfg.GetObject("target") as GameObject;
        if (!target.IsNullOrDead())
        {
            gameObject.LookAt(target);
        }
    }

    public override void Update()
    {
        if (gameObject.GetCombatController().IsSkillForbidden(skillID))
        {
            behaviorCtrl.GotoState("Alert", null);
        }
        else
        {
            // state_ps is forwarded to the execute state, while the Alert branch passes null.
            behaviorCtrl.GotoState("SkillExecute", state_ps);
        }
    }
}
