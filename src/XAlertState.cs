/*
 * Each frame, while the battle has started and the hero is alive, this state picks a skill and
 * then does one of four things: move toward an enemy outside the alert radius, fire the active
 * skill, walk to attack range, or stand and hand the skill and target to the SkillPrepare state
 * once the attack-speed timer allows. OnEvent remembers the last damage source so that Advance can
 * head for it when no enemy is in view. ChooseSkill reads the per-skill cooldown table, and only
 * Update writes to that table, when it starts an attack.
 */
using System.Collections.Generic;
using UnityEngine;

// 警戒（战斗中）：找视野内的敌人，走到攻击距离内，按攻击速度出手；视野内没有敌人就向最近的敌人前进
public class XAlertState : XBehaviorState
{
    /// <summary>
    /// Time.time before which no new attack starts. It is zero at construction, so the first attack
    /// is not delayed.
    /// </summary>
    private float m_nextAttackTime;
    // 打过自己的对手：视野内没有敌人时去打它
    private GameObject m_attacker;
    /// <summary>
    /// Maps a skill ID to the Time.time at which its cooldown ends. Update writes it when an attack
    /// starts, and ChooseSkill reads it for auto skills only.
    /// </summary>
    private Dictionary<string, float> m_skillCDs = new Dictionary<string, float>();

    public XAlertState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override bool IsCanUseActivateSkill()
    {
        return true;
    }

    public override void OnEvent(JsonTree e)
    {
        // Any other event name leaves the remembered attacker unchanged. An attacker value that is
        // not a GameObject becomes null through the as cast.
        if (e.GetString("name") == "damage")
        {
            m_attacker = e.GetObject("attacker") as GameObject;
        }
    }

    public override void Update()
    {
        BattleState battle = GlobalManager.instance.currentBattleState;
        if (battle == null || battle.battleState != BATTLE_STATE.START || gameObject.IsDead())
        {
            return;
        }

        BehaviorController bc = behaviorCtrl;
        GameObject target = battle.FindEnemy(gameObject, bc.behaviorCfg.GetFloat("alert_radius"));
        string skillID = ChooseSkill();
        // The default distance of 1 applies when no skill is usable, and also when the skill
        // config lacks attack_dist.
        int dist = 1;
        if (skillID != null)
        {
            dist = gameObject.GetCombatController().GetSkillProp(skillID).GetInt("attack_dist", 1);
        }

        if (target == null)
        {
            // With no enemy inside alert_radius, go to the remembered attacker if it is still
            // alive, otherwise to the nearest enemy at any range. The chosen skill's reach sets
            // how close to get.
            Advance(!m_attacker.IsNullOrDead() ? m_attacker : battle.FindEnemy(gameObject, float.MaxValue), dist);
            return;
        }

        // The active skill takes priority over moving and normal attacks, and the early return
        // stops anything else from running this frame.
        if (bc.isAutoUseSkill && gameObject.GetActiveSkillController().IsCanUseActiveSkill())
        {
            gameObject.GetActiveSkillController().UseActiveSkill();
            return;
        }

        if (moveCtrl.CanMoveForward(target, dist) != FIND_GRID_RESULT.OK)
        {
            // No new path is issued while already moving or when movement is disabled, so a move
            // in progress is not restarted every frame.
            if (bc.isNoMove || moveCtrl.state == MoveController.STATE.MOVING)
            {
                return;
            }
            if (moveCtrl.MoveToFrontLine(target, dist))
            {
                gameObject.GetAnimationController().Play("Run");
            }
            return;
        }

        // In range: stop and idle. Idle also plays while waiting for the attack-speed timer or
        // when no skill is usable.
        StopMove();
        gameObject.GetAnimationController().Play("Idle");
        if (skillID == null || Time.time < m_nextAttackTime)
        {
            return;
        }

        JsonTree skill = gameObject.GetCombatController().GetSkillProp(skillID);
        // Both timers are set before switching state, so later frames of this state find the
        // cooldown and attack interval already running. Example: cd 5 at Time.time 10 makes the
        // skill selectable again at 15.
        m_skillCDs[skillID] = Time.time + skill.GetFloat("cd");
        m_nextAttackTime = Time.time + DamageObject.GetAttackSpeed(gameObject.GetCombatController().GetCombatProps().GetFloat("attack_speed"));
        bc.GotoState("SkillPrepare", JsonTree.Create("skill_id", skillID, "target", target));
    }

    // 视野外的敌人（或打过自己的对手）：走到它附近的空格
    void Advance(GameObject enemy, int dist)
    {
        // A null enemy means no enemy was found at any range. With movement disabled the hero also
        // just stands.
        if (enemy == null || behaviorCtrl.isNoMove)
        {
            StopMove();
            gameObject.GetAnimationController().Play("Idle");
            return;
        }

        if (moveCtrl.state == MoveController.STATE.MOVING)
        {
            return;
        }

        // Run plays only when an empty grid near the enemy was found and the move actually
        // started. Otherwise the current animation keeps playing.
        FindGridResult ret = GridManager.instance.FindEmptyGridToGo(gameObject, enemy, dist);
        if (ret.result == FIND_GRID_RESULT.FOUND && moveCtrl.MoveToFixedPos(GridManager.instance.GetGridCenter(ret.grid_id)))
        {
            gameObject.GetAnimationController().Play("Run");
        }
    }

    // 自动技能冷却好了先放自动技能，否则普通攻击；被禁用的技能不放
    string ChooseSkill()
    {
        CombatController combatCtrl = gameObject.GetCombatController();
        // Auto skills are tried first, in GetSkillIDs order, and the first one that is not
        // forbidden and is off cooldown wins. A skill never used has no entry and counts as ready.
        if (behaviorCtrl.isAutoUseAutoSkill)
        {
            foreach (string id in combatCtrl.GetSkillIDs(SKILL_TYPE.AUTO_SKILL))
            {
                float cd;
                if (!combatCtrl.IsSkillForbidden(id) && (!m_skillCDs.TryGetValue(id, out cd) || Time.time >= cd))
                {
                    return id;
                }
            }
        }

        // General skills get no cooldown check here; their pace comes only from m_nextAttackTime.
        // Null is returned when every skill is forbidden.
        foreach (string id in combatCtrl.GetSkillIDs(SKILL_TYPE.GENERAL_SKILL))
        {
            if (!combatCtrl.IsSkillForbidden(id))
            {
                return id;
            }
        }
        return null;
    }
}
