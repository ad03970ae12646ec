/*
 * Drives one hero's active skill, which is the first ACTIVE_SKILL entry from its CombatController.
 * UseActiveSkill checks readiness, empties rage, announces a combat freeze under the hero's uid
 * and sends the behaviour machine to SkillPrepare. SmartUpdate watches the behaviour state and
 * announces the end of the freeze once the hero dies or leaves that skill's prepare and execute
 * states. m_inActiveSkill is the flag the two share, and IsShouldBeFreeze reads it to exempt the
 * caster.
 */
using System.Collections.Generic;
using UnityEngine;

// 英雄的主动技能：怒气满时释放；释放期间战斗冻结，只有放技能的英雄和这个技能的特效继续
public class ActiveSkillController : XActorBehaviour
{
    // 正在放主动技能
    private bool m_inActiveSkill;
    private string m_activeSkillID;

    protected override void OnStart()
    {
        base.OnStart();

        List<string> skills = gameObject.GetCombatController().GetSkillIDs(SKILL_TYPE.ACTIVE_SKILL);
        // With no active skill the id stays null, so IsCanUseActiveSkill is always false for this
        // hero.
        m_activeSkillID = skills.Count > 0 ? skills[0] : null;
        StartSmartUpdate();
    }

    public bool IsActiveSkillState()
    {
        return m_inActiveSkill;
    }

    public bool IsCanUseActiveSkill()
    {
        BattleState battle = GlobalManager.instance.currentBattleState;
        CombatController combatCtrl = gameObject.GetCombatController();
        XBehaviorState state = gameObject.GetBehaviorController().currentState;

        return !string.IsNullOrEmpty(m_activeSkillID) && !m_inActiveSkill && !gameObject.IsDead()
            && battle != null && battle.battleState == BATTLE_STATE.START && !battle.IsPause()
            && combatCtrl.GetMaxRage() > 0 && combatCtrl.GetRage() >= combatCtrl.GetMaxRage()
            && !combatCtrl.IsSkillForbidden(m_activeSkillID)
            && state != null && state.IsCanUseActivateSkill();
    }

    public void UseActiveSkill()
    {
        if (!IsCanUseActiveSkill())
        {
            return;
        }

        // The flag is set before the notification, so IsShouldBeFreeze already exempts this hero
        // while the freeze is announced.
        m_inActiveSkill = true;
        gameObject.GetPropController().SetInt("rage", 0, true);
        CombatFreezeController.instance.NotifyEnterCombatFreezeState(gameObject.GetPropController().GetString("uid"));

        // FindEnemy squares float.MaxValue, which overflows to infinity, so the range is
        // unlimited; the target is null when no enemy is alive.
        GameObject target = GlobalManager.instance.currentBattleState.FindEnemy(gameObject, float.MaxValue);
        gameObject.GetBehaviorController().GotoState("SkillPrepare",
            JsonTree.Create("skill_id", m_activeSkillID, "target", target));
    }

    // 战斗冻结（有英雄放主动技能）时，除了放技能的英雄和它这个技能的效果，其他都冻结
    public bool IsShouldBeFreeze(string skillID)
    {
        return !m_inActiveSkill || (!string.IsNullOrEmpty(skillID) && skillID != m_activeSkillID);
    }

    // 技能放完（或被打断、死亡）后解除冻结
    protected override void SmartUpdate()
    {
        if (!m_inActiveSkill)
        {
            return;
        }

        XBehaviorState state = gameObject.GetBehaviorController().currentState;
        // This parses as dead || (neither state holds this skill), because && binds tighter than
        // ||.
        if (gameObject.IsDead() || !IsInSkill(state as XSkillPrepareState) && !IsInSkill(state as XSkillExecuteState))
        {
            m_inActiveSkill = false;
            CombatFreezeController.instance.NotifyLeaveCombatFreezeState(gameObject.GetPropController().GetString("uid"));
        }
    }

    bool IsInSkill(XSkillPrepareState state)
    {
        return state != null && state.skillID == m_activeSkillID;
    }

    bool IsInSkill(XSkillExecuteState state)
    {
        return state != null && state.skillID == m_activeSkillID;
    }
}
