/*
 * Start reads the skill and target from cfg, plays the skill animation and registers two animation
 * events: OnHit at hit_time, and a flag at 1.0 that Update watches. When the flag is set, Update
 * fires attack_end and returns to Alert. OnHit either applies the skill at once or, for flying
 * effects, delays it until the effect's on_hit callback. DoSkill builds an attack context over the
 * targets FindTargets chooses, then damages enemies or heals allies depending on the damage type.
 * Finally it attaches the configured effects to every target it affected.
 */
using System.Collections.Generic;
using UnityEngine;

// 放技能：播技能动作，到出手时刻（hit_time）对敌人造成伤害、给己方治疗，并给他们附加技能的特效（attach_effect_id），动作播完触发 attack_end
// 技能有特效（fx_id）时：飞行特效（fly、fly_surround）从自己飞向目标，打中时才造成伤害；其他特效出现在目标（身上）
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
        // cfg must be non-null and carry skill_id. A missing target leaves m_target null, which
        // OnHit and FindTargets both allow for.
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
        // A caster who died before the hit does nothing here, but the end event still finishes the
        // state.
        if (gameObject.IsDead())
        {
            return;
        }

        JsonTree skill = gameObject.GetCombatController().GetSkillProp(skillID);
        string fxID = skill.GetString("fx_id");
        JsonTree fxCfg = string.IsNullOrEmpty(fxID) ? null : ConfigManager.GetConfig("fx", fxID);
        // When there is no effect config, or the target is already gone, the skill applies
        // immediately and FindTargets decides who is hit.
        if (fxCfg == null || m_target.IsNullOrDead())
        {
            DoSkill(skill, m_target);
            return;
        }

        // The target is copied into a local so that the delayed on_hit closure keeps the target of
        // this hit even if m_target changes later.
        GameObject target = m_target;
        // The fly prefix covers both fly and fly_surround. Flying effects start at the caster;
        // other effects start at the target.
        bool fly = fxCfg.GetString("type").StartsWith("fly");
        JsonTree fx = JsonTree.Create("fx_id", fxID, "sender", gameObject, "belong_skill_id", skillID,
            "src_object", fly ? gameObject : target, "target_object", target, "src_pos", target.GetPosition(), "tgt_pos", target.GetPosition());
        if (fly)
        {
            fx.SetEventCallback("on_hit", ev =>
            {
                // The caster is checked again on landing because it may have died during the
                // flight. The target is not rechecked here.
                if (!gameObject.IsNullOrDead())
                {
                    DoSkill(skill, target);
                }
            });
        }
        ObjectBuilder.CreateFxEffect(fx);
        if (!fly)
        {
            // A non-flying effect is created first, and the skill then applies within the same
            // call.
            DoSkill(skill, target);
        }
    }

    void DoSkill(JsonTree skill, GameObject target)
    {
        AttackContext attackCxt = new AttackContext(gameObject, skill, FindTargets(skill, target));
        float depth = skill.GetFloat("depth", 1.0f);
        // Example: PHYSICAL_AND_HEAL both damages enemies and heals allies, HEAL only heals, and
        // every other type only damages.
        bool damage = attackCxt.damageType != DAMAGE_TYPE.HEAL;
        bool heal = attackCxt.damageType == DAMAGE_TYPE.HEAL || attackCxt.damageType == DAMAGE_TYPE.PHYSICAL_AND_HEAL
            || attackCxt.damageType == DAMAGE_TYPE.MAGICAL_AND_HEAL;

        foreach (GameObject t in attackCxt.targets)
        {
            // Camp is decided per target. A target that is neither damaged nor healed is skipped,
            // so it also gets no attached effects.
            bool enemy = t.GetCombatController().camp != attackCxt.camp;
            if (enemy && damage)
            {
                CombatController.DoDamage(t, DamageObject.GetDamageContext(attackCxt), depth);
            }
            else if (!enemy && heal)
            {
                CombatController.DoHeal(t, HealObject.GetHealContext(attackCxt), depth);
            }
            else
            {
                continue;
            }

            foreach (string effectID in skill.GetStringList("attach_effect_id"))
            {
                // Death is checked before each effect because the damage just dealt may have
                // killed the target.
                if (!t.IsDead())
                {
                    EffectBuilder.AddXObjectEffect(gameObject, t, attackCxt, effectID);
                }
            }
        }
    }

    // 有 radius（[近, 远] 格）时取目标周围一条线上的单位，否则只打目标（治疗技能治自己）
    List<GameObject> FindTargets(JsonTree skill, GameObject target)
    {
        DAMAGE_TYPE type = skill.GetEnum<DAMAGE_TYPE>("damage_type");
        List<int> radius = skill.GetIntList("radius");
        string camp = gameObject.GetCombatController().camp;
        // Only the first two radius entries are used. With fewer than two, the single-target rules
        // below apply.
        if (radius.Count >= 2)
        {
            // The search is centered on the target while it is alive, otherwise on the caster.
            Vector3 center = !target.IsNullOrDead() ? target.GetPosition() : gameObject.GetPosition();
            // Pure physical or magical attacks gather enemies only. Every other damage type uses
            // ENEMY_AND_SELF_TREAM, so DoSkill can also heal allies found in the line.
            TARGET_CAMP targetCamp = type == DAMAGE_TYPE.PHYSICAL_ATTACK || type == DAMAGE_TYPE.MAGICAL_ATTACK
                ? TARGET_CAMP.ENEMY : TARGET_CAMP.ENEMY_AND_SELF_TREAM;
            return GlobalManager.instance.FindXObjectsByLineMode(camp, targetCamp, center, radius[0], radius[1]);
        }

        List<GameObject> targets = new List<GameObject>();
        // A heal without radius targets the caster alone and ignores the passed target.
        if (type == DAMAGE_TYPE.HEAL)
        {
            targets.Add(gameObject);
        }
        else if (!target.IsNullOrDead())
        {
            targets.Add(target);
        }
        return targets;
    }
}
