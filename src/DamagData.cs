/*
 * Computes and applies pooled damage from one attacker to one target. A DamageContext snapshot of
 * the attacker goes to DamageObject.AllocateDamage, which fills a pooled DamageObject. DoDamage
 * then rolls a physical or magical result into a pooled DamageCalContext, fires the target's
 * damage events and applies rage and HP loss. It copies the result into a DamageCalResult before
 * the context returns to its pool. The Get*Rate helpers share one shape, value / (value + f1 +
 * level^f4 * f2) * f3, with factors read from ConfigManager.formula, and GetAttackSpeed uses a
 * reduced form.
 */
using System;
using UnityEngine;

#region Context
//-----------------------------------------------------------------------
// DamageCalContext
//-----------------------------------------------------------------------
public class DamageCalContext : IResetable
{
    public DamageCalContext(float val, DMG_RESULT type, DAMAGE_TYPE damageType)
    {
        this.value = val;
        this.type = type;
        this.damageType = damageType;
    }

    /// <summary>
    /// The parameterless constructor starts from the same values Reset gives: value 0, NORMAL and
    /// NONE.
    /// </summary>
    public DamageCalContext()
    {
        Reset();
    }

    // 静态池相关 -----------------------------
    private static SimplePool<DamageCalContext> s_pool = new SimplePool<DamageCalContext>();
    /// <summary>
    /// Allocate and Free go through one static pool shared by every caller, so a context must not
    /// be touched after Free, since the pool may hand it out again.
    /// </summary>
    public static DamageCalContext Allocate()
    {
        return s_pool.Allocate();
    }

    public static void Free(DamageCalContext cxt)
    {
        s_pool.Free(cxt);
    }

    // ----------------------------------------

    public void Reset()
    {
        value = 0;
        type = DMG_RESULT.NORMAL;
        damageType = DAMAGE_TYPE.NONE;
    }

    public float value; 
    public DMG_RESULT type; 
    public DAMAGE_TYPE damageType;
}

//-----------------------------------------------------------------------
// DamageCalResult
//-----------------------------------------------------------------------

public struct DamageCalResult
{
    public DamageCalResult(float val, DMG_RESULT type, DAMAGE_TYPE damageType)
    {
        this.value = val;
        this.type = type;
        this.damageType = damageType;
    }

    /// <summary>
    /// Copies the three value fields, so the result stays valid after the pooled context is freed.
    /// </summary>
    public DamageCalResult(DamageCalContext cxt)
    {
        this.value = cxt.value;
        this.type = cxt.type;
        this.damageType = cxt.damageType;
    }

    /// <summary>
    /// Returned by DoDamage when no damage is computed.
    /// </summary>
    public static DamageCalResult EMPTY = new DamageCalResult(0, DMG_RESULT.NORMAL, DAMAGE_TYPE.NONE);
    public float value;
    public DMG_RESULT type;
    public DAMAGE_TYPE damageType;
}

#endregion // Context

#region DamageProcess


//-----------------------------------------------------------------------
// DamageObject
//-----------------------------------------------------------------------
public class DamageObject : IResetable
{
    UnityEngine.GameObject gameObject;

    private JsonTree m_attacker_naked_ncp;            // 裸攻击力

    private JsonTree m_effect_cp;                     // 攻击增幅
    private JsonTree m_effect_cp_p;                   // 攻击百分比增幅

    private int m_attackerLevel;                        // 攻击者角色等级

    /// <summary>
    /// The target's controllers are looked up once in Init and reused by both damage formulas.
    /// </summary>
    PropController m_t_psCtrl;
    CombatController m_t_combatCtrl;


    #region member property
    /// <summary>
    /// Copies the attacker snapshot from dmgCxt and resolves the target's controllers, so target
    /// must be non-null here. leanBackRate becomes 1 - lean_back/100 from the target's combat
    /// props, so lean_back 30 gives 0.7.
    /// </summary>
    void Init(UnityEngine.GameObject target, DamageContext dmgCxt)
    {
        gameObject = dmgCxt.attacker;

        this.target = target;
        this.skillProp = dmgCxt.skillProp;
        this.damageType = dmgCxt.damageType;

        leanBackRate = 0;
        m_attacker_naked_ncp = dmgCxt.attackerNcp;
        m_effect_cp = dmgCxt.attackerEcp;
        m_effect_cp_p = dmgCxt.attackerEcpPercent;
        m_attackerLevel = dmgCxt.attackerLevel;

        m_t_psCtrl = target.GetPropController();
        m_t_combatCtrl = target.GetCombatController();

        JsonTree t_combatProp = m_t_combatCtrl.GetCombatProps();
        leanBackRate = 1.0f - t_combatProp.GetFloat("lean_back")/100.0f;
    }

    #endregion

    #region static method

    // 静态池相关 -----------------------------
    private static SimplePool<DamageObject> s_dmgPool = new SimplePool<DamageObject>();
    /// <summary>
    /// Every DamageObject comes from this pool. Init overwrites the attacker fields, target,
    /// skillProp, damageType and leanBackRate, so none of these values carries over from an earlier
    /// use.
    /// </summary>
    public static DamageObject AllocateDamage(UnityEngine.GameObject target, DamageContext dmgCxt)
    {
        DamageObject dmg = s_dmgPool.Allocate();
        dmg.Init(target, dmgCxt);
        return dmg;
    }

    public static void FreeDamage(DamageObject dmg)
    {
        s_dmgPool.Free(dmg);
    }

    // ----------------------------------------
    public virtual void Reset()
    {
        gameObject = null;
        m_attacker_naked_ncp = null;
        m_effect_cp = null;
        m_effect_cp_p = null;
        m_attackerLevel = 0;
        m_t_psCtrl = null;
        m_t_combatCtrl = null;
    }


    //--- member properties -------------------
    public UnityEngine.GameObject target { get; private set; }  // 被攻击目标
    public JsonTree skillProp { get; private set; }
    public DAMAGE_TYPE damageType { get; private set; }
    
    public UnityEngine.GameObject source
    {
        get { return gameObject; }
    }

    /// <summary>
    /// Reads the skill's level key, passing 1 as the default.
    /// </summary>
    public int skillLevel
    {
        get
        {
            return skillProp.GetInt("level", 1);
        }
    }

    /// <summary>
    /// Derived in Init: lean_back 0 gives 1, and a value of 0 or less means LeanBack never
    /// triggers.
    /// </summary>
    public float leanBackRate { get; private set; } // 被攻击目标被击退概率
    //-----------------------------------------

    void OnDeath()
    {
        if (gameObject != null && !gameObject.IsDead())
        {
            gameObject.GetCombatController().KillRecoverRage(target);
        }

        target.GetBehaviorController().OnDeath(gameObject);
    }

    void LeanBack()
    {
        // The target never leans back while in its active skill state. Otherwise one
        // combatRandom.value draw at or below leanBackRate triggers it.
        if (!target.GetActiveSkillController().IsActiveSkillState() && (leanBackRate > 0 && leanBackRate >= GlobalManager.combatRandom.value))
            target.GetBehaviorController().LeanBack();
    }

    #endregion

    /// <summary>
    /// Deals damage at full depth and discards the result.
    /// </summary>
    public void DoDamage()
    {
        this.DoDamage(1.0f);
    }

    /// <summary>
    /// depth scales the attacker's attack before the flat skill bonus is added. A null, dead or
    /// isWudi target returns EMPTY without rolling anything or taking a context from the pool.
    /// </summary>
    public DamageCalResult DoDamage(float depth)
    {
        DamageCalResult dr = DamageCalResult.EMPTY;

        if (target == null || target.IsDead())
            return dr;

        // wudi
        if (target.GetBehaviorController().isWudi)
        {
            target.GetAvatarController().FlowTextByID("flow_wudi", String.Empty);
            return dr;
        }

        DamageCalContext cxt;

        // Only PHYSICAL_ATTACK and PHYSICAL_AND_HEAL use the physical formula; every other type,
        // NONE included, takes the magical one.
        if (damageType == DAMAGE_TYPE.PHYSICAL_ATTACK || damageType == DAMAGE_TYPE.PHYSICAL_AND_HEAL)
        {
            cxt = DoPhysicalDamage(this.target,depth);
        }
        else
        {
            cxt = DoMagicalDamage(this.target,depth);
        }

        // 闪避
        if (cxt.type == DMG_RESULT.MISS)
        {
            target.GetAvatarController().FlowTextByID("flow_miss", String.Empty);
        }
        else
        {
            // The event carries the pooled cxt itself and fires before rage and HP read cxt.value,
            // so listeners see the context first.
            target.GetEventController().FireEvent(XEvent.Create("damage_modify",
                    "damage_result", cxt,
                    "attacker", source
                    ));

            // Rage uses the value truncated to int, so 37.8 gives 37.
            target.GetCombatController().BeHitRecoverRage((int)cxt.value);

            target.GetBehaviorController().OnDamage(this);
            target.GetEventController().FireEvent("be_damage", JsonTree.Create("attacker",source));
            // __DamageHP returns the remaining HP. A return of 0 means the hit killed the target,
            // and OnDeath runs only after lean-back has been tried.
            int rstHp = target.GetCombatController().__DamageHP(cxt);

            LeanBack();

            if (rstHp == 0)
            {
                OnDeath(); 
            }
        }


        // The result is copied out before Free because cxt goes back to the shared pool and may be
        // reused. A miss also comes through here, with value 0 and type MISS.
        dr = new DamageCalResult(cxt);
        DamageCalContext.Free(cxt);
        return dr;

    }

    /// <summary>
    /// Builds the attacker's effective stats, rolls for a miss, then computes damage, critical and
    /// life steal. A miss returns early with value 0, so no critical or life steal is rolled for
    /// it.
    /// </summary>
    DamageCalContext DoPhysicalDamage(UnityEngine.GameObject target, float depth)
    {
        JsonTree t1 = ConfigManager.formula;

        DamageCalContext cxt = DamageCalContext.Allocate();
        cxt.value = 0;
        cxt.damageType = DAMAGE_TYPE.PHYSICAL_ATTACK;

        float dmg = 0.0f;

        // 均为技能的静态加成,在计算中已作为技能参数传入了
        JsonTree s_cp = JsonTree.AllocateJsonTree();
        // s_cp starts with the naked stats as its prototype. The summed skill and attacker percent
        // bonuses are applied first and the flat skill and attacker bonuses are added after, so
        // the order of these calls decides what the percentages act on.
        s_cp.prototype = m_attacker_naked_ncp;

        JsonTree ratio = JsonTree.AllocateJsonTree();
        ratio.AddNumberic(skillProp.GetSubJsonTree("e_cp_p"));
        ratio.AddNumberic(m_effect_cp_p);

        s_cp.AddByPercent(ratio);
        JsonTree.FreeJsonTree(ratio);

        s_cp.AddNumberic(skillProp.GetSubJsonTree("e_cp"));
        s_cp.AddNumberic(m_effect_cp);

        ratio = null;

        JsonTree t_combatProp = m_t_combatCtrl.GetCombatProps();

        int s_level = this.m_attackerLevel;
        int t_level = m_t_psCtrl.GetInt("level");
        // 闪避计算
        float s_miss = s_cp.GetFloat("miss");
        // The miss chance uses the attacker's own miss stat against the target's level; one random
        // draw at or below it means a miss.
        float missRate = GetMissRate(s_miss, t_level);
        if (missRate > 0 && missRate >= GlobalManager.combatRandom.value)
        {
            cxt.type = DMG_RESULT.MISS;
            return cxt;
        }
        
        float t_physicalFactor1 = t1.GetFloat("physical_damage_factor_1");
        float t_physicalFactor2 = t1.GetFloat("physical_damage_factor_2");
        float s_physicalRd1 = t1.GetFloat("physical_damage_round_min");
        float s_physicalRd2 = t1.GetFloat("physical_damage_round_max");

        float t_def = t_combatProp.GetFloat("physical_defense");
        float s_atk = s_cp.GetFloat("attack");
        float s_phyThrough = s_cp.GetFloat("physical_through");
        float s_skillAtkAdd = s_cp.GetFloat("skill_damage_add");

        float s_atk_after_skill = s_atk * depth + s_skillAtkAdd;
        // Defence reduction: t_def 100, through 0.2, factor1 50, level 10 and factor2 5 give 1 -
        // 80/200 = 0.6 of the damage, and Max keeps the result from going negative.
        float dmgDecrease = Mathf.Max(1.0f - (t_def * (1.0f - s_phyThrough) / (t_def + t_physicalFactor1 + s_level * t_physicalFactor2)), 0.0f);
        // A combatRandom.Range roll between the two configured round bounds scales the result.
        dmg = s_atk_after_skill * dmgDecrease * GlobalManager.combatRandom.Range(s_physicalRd1, s_physicalRd2);
        float addition = 1.0f;

        // 计算暴击
        float s_critical = s_cp.GetFloat("critical_attack");
        float critical = GetCriticalRate(s_critical, t_level);
        // A critical doubles the damage; otherwise type is set to NORMAL.
        if (critical > 0 && critical >= GlobalManager.combatRandom.value)
        {
            addition = 2.0f;
            cxt.type = DMG_RESULT.CRITICAL;
        }
        else
        {
            addition = 1.0f;
            cxt.type = DMG_RESULT.NORMAL;
        }

        dmg *= addition;
        float bloodAbsorb = s_cp.GetFloat("blood_absorb");
        float bloodAbsorbRate = GetBloodAbsorbRate(bloodAbsorb, t_level);
        // Life steal is taken from the final damage, critical included, and truncated: rate 0.1 on
        // 255 heals 25. The attacker heals only if it exists, is alive and the amount is above 0.
        int absorbCure = (int)(bloodAbsorbRate * dmg);
        
        if (absorbCure > 0 && this.gameObject != null && !this.gameObject.IsDead())
        {
            this.gameObject.GetCombatController().HealHP(absorbCure);

            this.gameObject.GetAvatarController().FlowTextByID("flow_absorb_blood", "+" + absorbCure);
        }
        
        cxt.value = dmg;

        JsonTree.FreeJsonTree(s_cp);

        return cxt;
    }

    /// <summary>
    /// Uses the same stat build and defence formula as the physical path with the magical keys, and
    /// has no miss or life-steal step.
    /// </summary>
    DamageCalContext DoMagicalDamage(UnityEngine.GameObject target, float depth)
    {
        DamageCalContext cxt = DamageCalContext.Allocate();
        cxt.value = 0;
        cxt.damageType = DAMAGE_TYPE.MAGICAL_ATTACK;

        float dmg = 0.0f;

        // 均为技能的静态加成,在计算中已作为技能参数传入了
        JsonTree s_cp = JsonTree.AllocateJsonTree();
        s_cp.prototype = m_attacker_naked_ncp;

        JsonTree ratio = JsonTree.AllocateJsonTree();
        ratio.AddNumberic(skillProp.GetSubJsonTree("e_cp_p"));
        ratio.AddNumberic(m_effect_cp_p);

        s_cp.AddByPercent(ratio);
        
        JsonTree.FreeJsonTree(ratio);
        ratio = null;

        s_cp.AddNumberic(skillProp.GetSubJsonTree("e_cp"));
        s_cp.AddNumberic(m_effect_cp);

        int s_level = this.m_attackerLevel;
        
        JsonTree t_combatProp = m_t_combatCtrl.GetCombatProps();
        int t_level = m_t_psCtrl.GetInt("level");

        JsonTree t = ConfigManager.formula;

        float t_magicFactor1 = t.GetFloat("magical_damage_factor_1");
        float t_magicFactor2 = t.GetFloat("magical_damage_factor_2");
        float s_magicalRd1 = t.GetFloat("magical_damage_round_min");
        float s_magicalRd2 = t.GetFloat("magical_damage_round_max");

        // 魔防
        float t_def = t_combatProp.GetFloat("magical_defense");
        // 魔攻
        float s_atk = s_cp.GetFloat("attack");
        // 魔法穿透
        float s_magicThrough = s_cp.GetFloat("magical_through");
        // 技能增幅
        float s_skillAtkAdd = s_cp.GetFloat("skill_damage_add");

        float s_atk_after_skill = s_atk * depth + s_skillAtkAdd;
        float dmgDecrease = Mathf.Max(1.0f - (t_def * (1.0f - s_magicThrough) / (t_def + t_magicFactor1 + s_level * t_magicFactor2)), 0.0f);
        float s_magicalGap = GlobalManager.combatRandom.Range(s_magicalRd1, s_magicalRd2);
        dmg = s_atk_after_skill * dmgDecrease * s_magicalGap;

        // 计算暴击
        if (s_magicalGap > 1.1f)
        {
            cxt.type = DMG_RESULT.CRITICAL;
        }
        else
        {
            cxt.type = DMG_RESULT.NORMAL;
        }

        JsonTree.FreeJsonTree(s_cp);
        cxt.value = dmg;
        return cxt;
    }

    #region static util method
    public static DamageContext GetDamageContext(AttackContext attackCxt)
    {
        DamageContext dxt;

        FillDamageContext(attackCxt, out dxt);

        return dxt;

    }
    
    /// <summary>
    /// Assigns every field of the struct, which C# requires before an out parameter can be
    /// returned.
    /// </summary>
    static void FillDamageContext(AttackContext attackCxt, out DamageContext dmgCxt)
    {
        dmgCxt.attackerID = attackCxt.attackerID;
        dmgCxt.attacker = attackCxt.attacker;
        dmgCxt.attackerLevel = attackCxt.attackerLevel;

        dmgCxt.attackerNcp = attackCxt.attackerNakedNcp;

        dmgCxt.attackerEcp = attackCxt.effectEcp;
        dmgCxt.attackerEcpPercent = attackCxt.effectEcpPercent;
        
        dmgCxt.skillProp = attackCxt.skillProp;
        
        dmgCxt.damageType = attackCxt.damageType;
        dmgCxt.camp = attackCxt.camp;
    }
    
    // 闪避计算公式
    public static float GetMissRate(float s_miss, float t_level)
    {
        JsonTree f = ConfigManager.formula;
        float factor1 = f.GetFloat("miss_factor_1");
        float factor2 = f.GetFloat("miss_factor_2");
        float factor3 = f.GetFloat("miss_factor_3");
        float factor4 = f.GetFloat("miss_factor_4");
        // For example, s_miss 100, factor1 100, level 10, factor4 1 and factor2 10 give 100/300,
        // and factor3 0.5 scales that to about 0.167. With positive factors, a higher target level
        // grows the denominator and lowers the rate.
        float rate = s_miss / (s_miss + factor1 + Mathf.Pow(t_level, factor4) * factor2);
        float missRate = rate * factor3;
        return missRate;
    }

    /// <summary>
    /// Same shape as GetMissRate with the critical_attack factors; the physical path calls it with
    /// the target's level.
    /// </summary>
    public static float GetCriticalRate(float criticalVal, int t_level)
    {
        JsonTree f = ConfigManager.formula;
        float factor1 = f.GetFloat("critical_attack_factor_1");
        float factor2 = f.GetFloat("critical_attack_factor_2");
        float factor3 = f.GetFloat("critical_attack_factor_3");
        float factor4 = f.GetFloat("critical_attack_factor_4");
        float rate = criticalVal / (criticalVal + factor1 + Mathf.Pow(t_level, factor4) * factor2);
        float criticalRate = rate * factor3;
        return criticalRate;
    }

    /// <summary>
    /// Same shape with the blood_absorb factors; the physical path multiplies its result by the
    /// final damage.
    /// </summary>
    public static float GetBloodAbsorbRate(float bloodAbsorbValue, int t_level)
    {
        JsonTree f = ConfigManager.formula;
        float factor1 = f.GetFloat("blood_absorb_factor_1");
        float factor2 = f.GetFloat("blood_absorb_factor_2");
        float factor3 = f.GetFloat("blood_absorb_factor_3");
        float factor4 = f.GetFloat("blood_absorb_factor_4");
        float rate = bloodAbsorbValue / (bloodAbsorbValue + factor1 + Mathf.Pow(t_level, factor4) * factor2);
        float bloodAbsorbRate = rate * factor3;
        return bloodAbsorbRate;
    }

    /// <summary>
    /// Same shape with the hp_auto_recover factors, taking a level argument named for the source.
    /// </summary>
    public static float GetHpRecoverRate(float hpRecoverValue, int s_level)
    {
        JsonTree f = ConfigManager.formula;
        float factor1 = f.GetFloat("hp_auto_recover_factor_1");
        float factor2 = f.GetFloat("hp_auto_recover_factor_2");
        float factor3 = f.GetFloat("hp_auto_recover_factor_3");
        float factor4 = f.GetFloat("hp_auto_recover_factor_4");
        float rate  = hpRecoverValue / (hpRecoverValue + factor1 + Mathf.Pow(s_level,factor4) * factor2);
        float hpRecoverRate = rate * factor3;
        return hpRecoverRate;
    }

    /// <summary>
    /// Same shape with the rage_auto_recover factors.
    /// </summary>
    public static float GetRageRecoverRate(float rageRecoverVal, int s_level)
    {
        JsonTree f = ConfigManager.formula;
        float factor1 = f.GetFloat("rage_auto_recover_factor_1");
        float factor2 = f.GetFloat("rage_auto_recover_factor_2");
        float factor3 = f.GetFloat("rage_auto_recover_factor_3");
        float factor4 = f.GetFloat("rage_auto_recover_factor_4");
        float rate = rageRecoverVal / (rageRecoverVal + factor1 + Mathf.Pow(s_level, factor4) * factor2);
        float rageRecoverRate = rate * factor3;
        return rageRecoverRate;
    }

    /// <summary>
    /// Returns a cooldown that falls from attack_speed_cd_max as the stat rises: value 100, factor1
    /// 100, factor2 1 and a max of 2 give 2 - 0.5 = 1.5. For positive values the subtracted part
    /// approaches factor2 but never reaches it.
    /// </summary>
    public static float GetAttackSpeed(float attackSpeedValue)
    {
        JsonTree f = ConfigManager.formula;
        float factor1 = f.GetFloat("attack_speed_factor_1");
        float factor2 = f.GetFloat("attack_speed_factor_2");
        float factor3 = f.GetFloat("attack_speed_cd_max");
        float value = attackSpeedValue / (attackSpeedValue + factor1) * factor2;
        float attackSpeed = factor3 - value;
        return attackSpeed;
    }

    /// <summary>
    /// Same shape with the heal factors; DoHeal computes a similar ratio inline and adds the
    /// target's heal_input to it.
    /// </summary>
    public static float GetHealUpgradeRate(float s_healOutput, int s_level)
    {
        JsonTree f = ConfigManager.formula;
        
        float factor1 = f.GetFloat("heal_factor_1");
        float factor2 = f.GetFloat("heal_factor_2");
        float factor3 = f.GetFloat("heal_factor_3");
        float factor4 = f.GetFloat("heal_factor_4");
        float value = s_healOutput + factor1 + Mathf.Pow(s_level, factor4) * factor2;
        float ratio = s_healOutput / value;
        float ret = ratio * factor3;

        return ret;
    }
#endregion
}
#endregion // DamageProcess
