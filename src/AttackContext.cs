/*
 * Gathers an attacker's id, level, camp and property trees, plus the skill's damage type, at the
 * moment an attack is made. Later damage, heal and effect code can then read them from one object
 * instead of from the attacker.
 */
using System.Collections.Generic;
using UnityEngine;

// 一次攻击的上下文：攻击者当时的属性表与技能，供伤害、治疗和附加特效使用
public class AttackContext
{
    public GameObject attacker;
    public string attackerID;
    public int attackerLevel;
    public JsonTree attackerNakedNcp;
    public JsonTree effectEcp;
    public JsonTree effectEcpPercent;
    public JsonTree skillProp;
    public DAMAGE_TYPE damageType;
    public string camp;
    public List<GameObject> targets;

    public AttackContext(GameObject attacker, JsonTree skillProp, List<GameObject> targets)
    {
        CombatController combatCtrl = attacker.GetCombatController();
        PropController propCtrl = attacker.GetPropController();

        this.attacker = attacker;
        this.attackerID = propCtrl.GetString("id");
        this.attackerLevel = propCtrl.GetInt("level");
        this.attackerNakedNcp = combatCtrl.GetNakedCp();
        this.effectEcp = combatCtrl.GetEcp();
        this.effectEcpPercent = combatCtrl.GetEcpPercent();
        this.skillProp = skillProp;
        // damage_type is read through skillProp, so skillProp must not be null.
        this.damageType = skillProp.GetEnum<DAMAGE_TYPE>("damage_type");
        this.camp = combatCtrl.camp;
        this.targets = targets;
    }
}
