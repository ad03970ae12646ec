/*
 * Keeps a hero's combat numbers on top of its property tree. Hp and rage are plain properties, and
 * the three property trees are combined into combat values on demand. Skills are read from the
 * skill subtree at start, and forbid counts per skill attribute gate skill use. The static
 * DoDamage and DoHeal apply results to a target; the reflect overload changes hp and rage
 * directly, gives the killer kill rage and sends the target into death when hp reaches 0.
 */
using System.Collections.Generic;
using UnityEngine;

// 英雄的战斗数据：生命、怒气、属性表（n_cp 裸属性、e_cp 数值加成、e_cp_p 百分比加成）、技能
public class CombatController : XActorBehaviour
{
    private PropController m_propCtrl;
    private Dictionary<string, SkillObject> m_skills = new Dictionary<string, SkillObject>();
    // 被禁用的技能属性及禁用次数
    private Dictionary<SKILL_ATTRIBUTE, int> m_forbidSkills = new Dictionary<SKILL_ATTRIBUTE, int>();
    private JsonTree m_combatProps = new JsonTree();

    protected override void OnStart()
    {
        base.OnStart();
        m_propCtrl = gameObject.GetPropController();

        JsonTree skills = m_propCtrl.GetSubJsonTree("skill");
        if (skills != null)
        {
            foreach (var kv in skills)
            {
                JsonTree skill = kv.Value as JsonTree;
                // Only tree entries with usable set to false are skipped; a non-tree entry still
                // becomes a skill at level 1, as does a tree without a level.
                if (skill != null && !skill.GetBool("usable", true))
                {
                    continue;
                }
                m_skills[kv.Key] = new SkillObject(kv.Key, skill != null ? skill.GetInt("level", 1) : 1);
            }
        }
    }

    public string camp
    {
        get { return propCtrl.GetString("camp"); }
    }

    PropController propCtrl
    {
        get
        {
            // The lookup is lazy so that camp and the other reads work even before OnStart has
            // run.
            if (m_propCtrl == null)
            {
                m_propCtrl = gameObject.GetPropController();
            }
            return m_propCtrl;
        }
    }

    //////////////////////////属性//////////////////////////

    public JsonTree GetNakedCp()
    {
        return propCtrl.GetSubJsonTree("n_cp");
    }

    public JsonTree GetEcp()
    {
        return propCtrl.GetSubJsonTree("e_cp");
    }

    public JsonTree GetEcpPercent()
    {
        return propCtrl.GetSubJsonTree("e_cp_p");
    }

    // 当前的战斗属性：裸属性 ×(1 + 百分比加成) + 数值加成；返回的表下次调用时重算
    public JsonTree GetCombatProps()
    {
        // One tree is cleared and reused, so each result is overwritten by the next call,
        // including the calls made by GetMaxHP and GetMaxRage.
        m_combatProps.Clear();
        m_combatProps.prototype = GetNakedCp();
        m_combatProps.AddByPercent(GetEcpPercent());
        m_combatProps.AddNumberic(GetEcp());
        return m_combatProps;
    }

    public int GetHP()
    {
        return propCtrl.GetInt("hp");
    }

    public int GetMaxHP()
    {
        return (int)GetCombatProps().GetFloat("max_hp");
    }

    public int GetRage()
    {
        return propCtrl.GetInt("rage");
    }

    public int GetMaxRage()
    {
        return (int)GetCombatProps().GetFloat("max_rage");
    }

    public void HealHP(int value)
    {
        if (gameObject.IsDead())
        {
            return;
        }
        // Healing is capped at the combat max_hp; for example, 900 hp healed by 300 with a max of
        // 1000 ends at 1000.
        propCtrl.SetInt("hp", Mathf.Min(GetHP() + value, GetMaxHP()), true);
    }

    // 扣血，返回剩余生命（0 为死亡）
    public int __DamageHP(DamageCalContext cxt)
    {
        // Damage is truncated to int and hp is floored at 0; for example, 50 hp hit for 80.7
        // leaves 0 and shows -80.
        int hp = Mathf.Max(GetHP() - (int)cxt.value, 0);
        propCtrl.SetInt("hp", hp, true);

        gameObject.GetAvatarController().FlowText("-" + (int)cxt.value,
            cxt.type == DMG_RESULT.CRITICAL ? "flow_critical" : "flow_damage", string.Empty, 24);
        return hp;
    }

    public void FillHp(bool fireEvent)
    {
        propCtrl.SetInt("hp", GetMaxHP(), fireEvent);
    }

    public void FillRage(bool fireEvent)
    {
        propCtrl.SetInt("rage", GetMaxRage(), fireEvent);
    }

    void AddRage(int value)
    {
        if (value <= 0 || gameObject.IsDead())
        {
            return;
        }
        // Rage never goes above the combat max_rage; for example, 90 + 25 with a max of 100 gives
        // 100.
        propCtrl.SetInt("rage", Mathf.Min(GetRage() + value, GetMaxRage()), true);
    }

    // 受击回怒：按损失生命占上限的比例
    public void BeHitRecoverRage(int dmg)
    {
        int maxHP = GetMaxHP();
        // Skipped when max hp is 0, which avoids dividing by zero.
        if (maxHP > 0)
        {
            // For example, ratio 0.5, max rage 100, 200 damage and 1000 max hp give 0.5 × 100 ×
            // 200 / 1000 = 10 rage, with the result truncated to int.
            AddRage((int)(ConfigManager.misc.GetFloat("be_hit_recover_rage") * GetMaxRage() * dmg / maxHP));
        }
    }

    // 击杀回怒
    public void KillRecoverRage(GameObject victim)
    {
        AddRage(ConfigManager.misc.GetInt("kill_recover_rage"));
    }

    //////////////////////////技能//////////////////////////

    // 技能用到的特效资源
    public void GetPreLoadSkillFxResource(Dictionary<string, bool> preloads)
    {
        foreach (var kv in m_skills)
        {
            // Each usable skill adds its fx_id to the preload set; skills without one are skipped.
            string fx_id = GetSkillProp(kv.Key).GetString("fx_id");
            if (!string.IsNullOrEmpty(fx_id))
            {
                FxEffect.GetPreLoadResource(fx_id, preloads);
            }
        }
    }

    public SkillObject GetSkillObject(string skillID)
    {
        SkillObject skill;
        m_skills.TryGetValue(skillID, out skill);
        return skill;
    }

    public JsonTree GetSkillProp(string skillID)
    {
        SkillObject skill = GetSkillObject(skillID);
        return skill != null ? skill.prop : null;
    }

    // 指定类型的技能
    public List<string> GetSkillIDs(SKILL_TYPE type)
    {
        List<string> ids = new List<string>();
        foreach (var kv in m_skills)
        {
            // The ids come out in dictionary enumeration order, and ActiveSkillController takes
            // the first one from this list.
            if (kv.Value.prop.GetEnum<SKILL_TYPE>("skill_type") == type)
            {
                ids.Add(kv.Key);
            }
        }
        return ids;
    }

    public void ForbidSkill(SKILL_ATTRIBUTE attr)
    {
        int count;
        m_forbidSkills.TryGetValue(attr, out count);
        // Forbids nest: two ForbidSkill calls on an attribute need two UnForbidSkill calls before
        // it is allowed again.
        m_forbidSkills[attr] = count + 1;
    }

    public void UnForbidSkill(SKILL_ATTRIBUTE attr)
    {
        int count;
        if (m_forbidSkills.TryGetValue(attr, out count))
        {
            // The count never drops below 0, so an extra unforbid has no lasting effect.
            m_forbidSkills[attr] = Mathf.Max(count - 1, 0);
        }
    }

    public bool IsSkillForbidden(string skillID)
    {
        JsonTree skill = GetSkillProp(skillID);
        int count;
        // A skill this hero does not have counts as forbidden.
        return skill == null
            || m_forbidSkills.TryGetValue(skill.GetEnum<SKILL_ATTRIBUTE>("skill_attr"), out count) && count > 0;
    }

    // 引导中强制放技能
    public void ForceUseSkill(string skillID)
    {
        // The target is the nearest living enemy at any range, and it may be null.
        GameObject target = GlobalManager.instance.currentBattleState.FindEnemy(gameObject, float.MaxValue);
        gameObject.GetBehaviorController().GotoState("SkillPrepare", JsonTree.Create("skill_id", skillID, "target", target));
    }

    //////////////////////////伤害与治疗//////////////////////////

    public static DamageCalResult DoDamage(GameObject target, DamageContext ctx, float depth)
    {
        // The damage object is freed right after its result is read, so only the result leaves
        // this method.
        DamageObject dmg = DamageObject.AllocateDamage(target, ctx);
        DamageCalResult result = dmg.DoDamage(depth);
        DamageObject.FreeDamage(dmg);
        return result;
    }

    // 固定数值的伤害（反弹），不经过伤害公式，也不再触发 damage_modify
    public static void DoDamage(GameObject source, GameObject target, JsonTree skillProp, DamageCalContext cxt)
    {
        if (target.IsNullOrDead())
        {
            return;
        }

        // Rage for being hit is added before hp is reduced.
        target.GetCombatController().BeHitRecoverRage((int)cxt.value);
        if (target.GetCombatController().__DamageHP(cxt) == 0)
        {
            if (!source.IsNullOrDead())
            {
                source.GetCombatController().KillRecoverRage(target);
            }
            // The killer gets its rage first, then the target enters Death and fires die.
            target.GetBehaviorController().OnDeath(source);
        }
    }

    public static void DoHeal(GameObject target, HealContext ctx, float depth)
    {
        new HealObject(target, ctx).DoHeal(depth);
    }
}
