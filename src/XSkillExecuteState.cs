using System.Collections.Generic;
using UnityEngine;

// 放技能：播技能动作，到出手时刻（hit_time）对敌人造成伤害、给己方治疗，并给他们附加技能的特效（attach_effect_id），动作播完触发 attack_end
public class XSkillExecuteState : XBehaviorState
{
    public string skillID;

    private GameObject m_target;
    private bool m_over;

    public XSkillExecuteState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        skillID = cfg.GetString("skill_id");
        m_target = cfg.GetObject("target") as GameObject;
        m_over = false;

        JsonTree skill = gameObject.GetCombatController().GetSkillProp(skillID);
        AnimationController animCtrl = gameObject.GetAnimationController();
        animCtrl.Play(skill.GetString("anim", "Attack1"), true, skill);
        animCtrl.AddAnimationEvent(skill.GetFloat("hit_time", 0.5f), OnHit);
        animCtrl.AddAnimationEvent(1.0f, e => m_over = true);
    }

    public override void Update()
    {
        if (!m_over)
        {
            return;
        }

        gameObject.GetEventController().FireEvent("attack_end", JsonTree.Create("skill_id", skillID));
        behaviorCtrl.GotoState("Alert", null);
    }

    void OnHit(XEvent e)
    {
        if (gameObject.IsDead())
        {
            return;
        }

        JsonTree skill = gameObject.GetCombatController().GetSkillProp(skillID);
        AttackContext attackCxt = new AttackContext(gameObject, skill, FindTargets(skill));
        float depth = skill.GetFloat("depth", 1.0f);
        bool damage = attackCxt.damageType != DAMAGE_TYPE.HEAL;
        bool heal = attackCxt.damageType == DAMAGE_TYPE.HEAL || attackCxt.damageType == DAMAGE_TYPE.PHYSICAL_AND_HEAL
            || attackCxt.damageType == DAMAGE_TYPE.MAGICAL_AND_HEAL;

        foreach (GameObject target in attackCxt.targets)
        {
            bool enemy = target.GetCombatController().camp != attackCxt.camp;
            if (enemy && damage)
            {
                CombatController.DoDamage(target, DamageObject.GetDamageContext(attackCxt), depth);
            }
            else if (!enemy && heal)
            {
                CombatController.DoHeal(target, HealObject.GetHealContext(attackCxt), depth);
            }
            else
            {
                continue;
            }

            foreach (string effectID in skill.GetStringList("attach_effect_id"))
            {
                if (!target.IsDead())
                {
                    EffectBuilder.AddXObjectEffect(gameObject, target, attackCxt, effectID);
                }
            }
        }
    }

    // 有 radius（[近, 远] 格）时取目标周围一条线上的单位，否则只打目标（治疗技能治自己）
    List<GameObject> FindTargets(JsonTree skill)
    {
        DAMAGE_TYPE type = skill.GetEnum<DAMAGE_TYPE>("damage_type");
        List<int> radius = skill.GetIntList("radius");
        string camp = gameObject.GetCombatController().camp;
        if (radius.Count >= 2)
        {
            Vector3 center = !m_target.IsNullOrDead() ? m_target.GetPosition() : gameObject.GetPosition();
            TARGET_CAMP targetCamp = type == DAMAGE_TYPE.PHYSICAL_ATTACK || type == DAMAGE_TYPE.MAGICAL_ATTACK
                ? TARGET_CAMP.ENEMY : TARGET_CAMP.ENEMY_AND_SELF_TREAM;
            return GlobalManager.instance.FindXObjectsByLineMode(camp, targetCamp, center, radius[0], radius[1]);
        }

        List<GameObject> targets = new List<GameObject>();
        if (type == DAMAGE_TYPE.HEAL)
        {
            targets.Add(gameObject);
        }
        else if (!m_target.IsNullOrDead())
        {
            targets.Add(m_target);
        }
        return targets;
    }
}
