/*
 * Computes and applies a heal from one attacker to one target. HealContext snapshots the attacker
 * the same way DamageContext does, minus the damage type. A HealObject built from it resolves the
 * target's controllers in its constructor. DoHeal builds the attacker's effective stats, scales
 * them by a heal ratio and a random spread, heals the target and shows the amount. Unlike
 * DamageObject, HealObject is created with new rather than taken from a pool, and cureValue keeps
 * the last amount healed.
 */
using System;
using UnityEngine;

public struct HealContext
{
    public string attackerID;
    public UnityEngine.GameObject attacker;
    public int attackerLevel;
    public JsonTree attackerNcp; 
    public JsonTree attackerEcp; 
    public JsonTree attackerEcpPercent; 
    public JsonTree skillProp;       
    public string camp;         

    public void Init(UnityEngine.GameObject attacker, JsonTree skillProp)
    {
        GlobalManager.Assert(!attacker.IsNullOrDead());

        PropController prop = attacker.GetPropController();

        this.attackerID = prop.GetString("id");
        this.attacker = attacker;
        this.attackerLevel = prop.GetInt("level");
        this.attackerNcp = prop.GetSubJsonTree("n_cp"); 
        this.camp = prop.GetString("camp");

        this.attackerEcp = prop.GetSubJsonTree("e_cp");          
        this.attackerEcpPercent = prop.GetSubJsonTree("e_cp_p"); 
        this.skillProp = skillProp;
    }

}

public class HealObject
{
    #region member variables
    UnityEngine.GameObject gameObject;
    private JsonTree m_attacker_naked_ncp;            // 裸攻击力
    private JsonTree m_effect_cp;                     // 攻击增幅
    private JsonTree m_effect_cp_p;                   // 攻击百分比增幅
    private int m_attackerLevel;                        // 攻击者角色等级
    
    PropController m_t_psCtrl;
    CombatController m_t_combatCtrl;


    #endregion

    #region constructor & init 
    /// <summary>
    /// target must be non-null because its controllers are looked up here; cureValue stays 0 until
    /// DoHeal runs.
    /// </summary>
    public HealObject(UnityEngine.GameObject target, HealContext healCxt)
    {
        gameObject = healCxt.attacker;

        this.target = target;
        this.skillProp = healCxt.skillProp;

        m_attacker_naked_ncp = healCxt.attackerNcp;
        m_effect_cp = healCxt.attackerEcp;
        m_effect_cp_p = healCxt.attackerEcpPercent;
        m_attackerLevel = healCxt.attackerLevel;
        this.cureValue = 0;

        m_t_psCtrl = target.GetPropController();
        m_t_combatCtrl = target.GetCombatController();
    }

    #endregion

    #region member property

    public UnityEngine.GameObject target { get; set; }
    public JsonTree skillProp { get; set; }
    public UnityEngine.GameObject source
    {
        get { return gameObject; }
    }

    public int cureValue { get; set; } // 治疗生命量

    #endregion

    #region member method Heal
    public void DoHeal()
    {
        this.DoHeal(1.0f);
    }

    public void DoHeal(float depth)
    {

        // A null or dead target, or one with can_not_be_heal set, leaves cureValue unchanged.
        if (target == null || target.IsDead())
            return;

        if (target.GetPropController().GetBool("can_not_be_heal"))
        {
            target.GetAvatarController().FlowTextByID("flow_can_not_be_heal", String.Empty);
            return;
        }

        // Uses the same stat build as the damage paths: naked stats as the prototype, the summed
        // percent bonuses applied, then the flat bonuses added.
        JsonTree s_cp = JsonTree.AllocateJsonTree();
        s_cp.prototype = m_attacker_naked_ncp;

        JsonTree ratio = JsonTree.AllocateJsonTree();
        ratio.AddNumberic(skillProp.GetSubJsonTree("e_cp_p"));
        ratio.AddNumberic(m_effect_cp_p);

        s_cp.AddByPercent(ratio);

        s_cp.AddNumberic(skillProp.GetSubJsonTree("e_cp"));
        s_cp.AddNumberic(m_effect_cp);

        JsonTree.FreeJsonTree(ratio);
        ratio = null;
        
        JsonTree t_combatProp = m_t_combatCtrl.GetCombatProps();

        JsonTree t_ecp = m_t_psCtrl.GetSubJsonTree("e_cp");
        JsonTree t_ecp_p = m_t_psCtrl.GetSubJsonTree("e_cp_p");


        int s_level = this.m_attackerLevel;
        int t_level = m_t_psCtrl.GetInt("level");

        JsonTree t = ConfigManager.formula;

        float s_healF1 = t.GetFloat("heal_factor_1");
        float s_healF2 = t.GetFloat("heal_factor_2");
        float s_healF3 = t.GetFloat("heal_factor_3");
        float s_healF4 = t.GetFloat("heal_factor_4");

        float s_healRd1 = t.GetFloat("heal_round_min");
        float s_healRd2 = t.GetFloat("heal_round_max");

        float s_healOutput = s_cp.GetFloat("heal_output");
        float t_healInput = t_combatProp.GetFloat("heal_input");
        float s_atk = s_cp.GetFloat("attack");
        float skillHealAdd = s_cp.GetFloat("skill_heal_add");
        float s_atk_after_skill = s_atk * depth + skillHealAdd;

        // For example, heal_output 100, heal_input 0.2, factor1 100, level 10, factor4 1 and
        // factor2 10 give 120/300 = 0.4. factor3 0.5 then makes addition 1.2, so an effective
        // attack of 500 at depth 1 heals about 600 times the spread roll.
        float s_ratio = s_healOutput * (1.0f +  t_healInput) / (s_healOutput + s_healF1 + Mathf.Pow(s_level,s_healF4) * s_healF2);

        float addition = 1.0f + s_ratio * s_healF3;

        // Keeps the multiplier from going below 0 however low heal_input is.
        float positiveFactor = Mathf.Max(addition,0.0f);

        // The amount is truncated to int, and that same value is both healed and shown.
        cureValue = (int)(s_atk_after_skill * positiveFactor * GlobalManager.combatRandom.Range(s_healRd1,s_healRd2));

        m_t_combatCtrl.HealHP(cureValue);

        JsonTree.FreeJsonTree(s_cp);

        target.GetAvatarController().FlowTextByID("flow_cure", "+" + cureValue);
    }

    #endregion

    #region util
    public static HealContext GetHealContext(AttackContext attackCxt)
    {
        HealContext hxt;
        FillHealContext(attackCxt, out hxt);
        return hxt;

    }
    /// <summary>
    /// Assigns all eight fields, as an out parameter requires.
    /// </summary>
    public static void FillHealContext(AttackContext attackCxt, out HealContext healCxt)
    {
        healCxt.attackerID = attackCxt.attackerID;
        healCxt.attacker = attackCxt.attacker;
        healCxt.attackerLevel = attackCxt.attackerLevel;

        healCxt.attackerNcp = attackCxt.attackerNakedNcp;

        healCxt.attackerEcp = attackCxt.effectEcp;
        healCxt.attackerEcpPercent = attackCxt.effectEcpPercent;

        healCxt.skillProp = attackCxt.skillProp;

        healCxt.camp = attackCxt.camp;
    }
    #endregion
}
