/*
 * Builds XEffect objects from JsonTree parameter sets and classifies configured effects as buffs
 * or as blocked during bati. A static table maps each effect_type string to a factory.
 * CreateEffect attaches the effect's config prototype, checks that a master object is present,
 * then dispatches through that table. The AddXObjectEffect helpers assemble the parameter tree
 * from attack data, call CreateEffect and pass the result to the target's EffectController,
 * returning the uid it assigns. IsBufEffect and IsBatiImmunityEffect decide by effect type and
 * recurse into composite effects.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Factory signature stored in s_createFuncs; a factory may return null to signal a failed build,
/// and CreateEffect passes that null on.
/// </summary>
public delegate XEffect CreateEffectMethod(JsonTree ps);

public class EffectBuilder
{
    /// <summary>
    /// Keyed by effect_type, filled once by the static constructor before any static member runs,
    /// and only read afterwards.
    /// </summary>
    private static Dictionary<string, CreateEffectMethod> s_createFuncs;

    static EffectBuilder()
    {
        s_createFuncs = new Dictionary<string, CreateEffectMethod>();

        // Eleven behavior types share one factory, so they all produce BehavoirEffect and differ
        // only through the data in ps.
        s_createFuncs["LeanBack"] = CreateBehaviorEffect;
        s_createFuncs["LeanBackAndDizzy"] = CreateBehaviorEffect;
        s_createFuncs["HitBack"] = CreateBehaviorEffect;
        s_createFuncs["Dizzy"] = CreateBehaviorEffect;
        s_createFuncs["Bounce"] = CreateBehaviorEffect;
        s_createFuncs["Frozen"] = CreateBehaviorEffect;
        s_createFuncs["Charge"] = CreateBehaviorEffect;
        s_createFuncs["Hidden"] = CreateBehaviorEffect;
        s_createFuncs["HitFly"] = CreateBehaviorEffect;
        s_createFuncs["Nightmare"] = CreateBehaviorEffect;
        s_createFuncs["TongXinYiTi"] = CreateBehaviorEffect;

        // Each remaining key maps to a lambda that constructs the matching effect class; a type
        // with no key here is logged by CreateEffect as unknown and yields null.
        s_createFuncs["Kill_Percent"] = ps =>
        {
            return new KillPercentEffect(ps);
        };

        s_createFuncs["StealNumeric"] = ps =>
        {
            return new StealNumericEffect(ps);
        };

        s_createFuncs["ObjectNumeric"] = ps =>
        {
            return new ObjectNumericEffect(ps);
        };

        s_createFuncs["Curse"] = ps =>
        {
            return new CurseEffect(ps);
        };

        s_createFuncs["Heal"] = ps =>
        {
            return new HealEffect(ps);
        };

        s_createFuncs["Scale"] = ps => 
        {
            return new ScaleEffect(ps);
        };

        s_createFuncs["DamageDecrease"] = ps =>
        {
            return new DamageDecreaseEffect(ps);
        };

        s_createFuncs["DamagePercentDecrease"] = ps =>
        {
            return new DamagePercentDecreaseEffect(ps);
        };

        s_createFuncs["DamageGenerator"] = ps =>
        {
            return new DamageGenerateEffect(ps);
        };

        s_createFuncs["ForbidSkill"] = ps =>
        {
            return new ForbidSkillEffect(ps);
        };

        s_createFuncs["Thorn"] = ps =>
        {
            return new ThornEffect(ps);
        };

        s_createFuncs["MoNengYongDong"] = ps => 
        {
            return new MoNengYongDongEffect(ps);
        };

        s_createFuncs["Teleport"] = ps => 
        {
            return new TeleportEffect(ps);
        };

        s_createFuncs["NoMove"] = ps =>
        {
            return new NoMoveEffect(ps);
        };

        s_createFuncs["DamageToHp"] = ps => 
        {
            return new DamageToHpEffect(ps);
        };

        s_createFuncs["CanNotBeHeal"] = ps => 
        {
            return new CanNotBeHealEffect(ps);
        };

        s_createFuncs["ChangeSkillProp"] = ps => 
        {
            return new ChangeSkillPropEffect(ps);
        };

        s_createFuncs["AddSkillNumeric"] = ps => 
        {
            return new AddSkillNumericEffect(ps);
        };

        s_createFuncs["Composite"] = ps => 
        {
            return new CompositeEffect(ps);
        };

        s_createFuncs["Reflect"] = ps => 
        {
            return new ReflectEffect(ps);
        };

        s_createFuncs["Bati"] = ps => 
        {
            return new BatiEffect(ps);
        };

        s_createFuncs["Wudi"] = ps =>
        {
            return new WudiEffect(ps);
        };

        s_createFuncs["ZhuiLuoJiaSuo"] = ps => 
        {
            return new ZhuiLuoJiaSuoEffect(ps);
        };

        s_createFuncs["ZengHenZhiDun"] = ps => 
        {
            return new ZengHenZhiDunEffect(ps);
        };

        s_createFuncs["TakeSoul"] = ps =>
        {
            return new TakeSoulEffect(ps);
        };

        s_createFuncs["MingHuoHuanRao"] = ps =>
        {
            return new MingHuoHuanRaoEffect(ps);
        };
    }

    /// <summary>
    /// Builds a SkillNumericEffect outside the type table. A missing prop subtree aborts with null,
    /// while a missing effect config is tolerated and leaves any existing prototype in place.
    /// </summary>
    public static XEffect CreateSkillEffect(JsonTree ps)
    {
        string effectId = ps.GetString("effect_id");
        JsonTree prop = ps.GetSubJsonTree("prop");
        if (prop == null)
        {
            Debug.LogError("create effect failed effect_id" + effectId);
            return null;
        }

        var effect = ConfigManager.GetConfig("effect", effectId);
        if (effect != null)
        {
            ps.prototype = effect;
        }

        return new SkillNumericEffect(ps);
    }

    /// <summary>
    /// Shared factory for the behavior types; returns null when master is absent or is not a
    /// GameObject.
    /// </summary>
    static XEffect CreateBehaviorEffect(JsonTree ps)
    {
        string effect_id = ps.GetString("effect_id");
        GameObject master = ps.GetObject("master") as GameObject;
        if (master == null)
        {
            Debug.LogError("create effect failed effect_id " + effect_id);
            return null;
        }

        return new BehavoirEffect(ps);
    }

    /// <summary>
    /// Central entry point. The prototype is looked up only when unset, so a caller that preset one
    /// keeps it. A missing master or an unregistered effect_type returns null, and
    /// EffectController.AddEffect turns null into an empty uid.
    /// </summary>
    public static XEffect CreateEffect(JsonTree ps)
    {
        XEffect effect = null;
        string effect_id = ps.GetString("effect_id");
        if (ps.prototype == null)
        {
            ps.prototype = ConfigManager.GetConfig("effect", effect_id);
        }
        GameObject master = ps.GetObject("master") as GameObject;
        if (master == null)
        {
            Debug.LogError("create effect master is null");
            return null;
        }
        
        // The callers in this file set effect_id but never effect_type, so this value is read from
        // ps after the prototype step above.
        string effect_type = ps.GetString("effect_type");
        if (s_createFuncs.ContainsKey(effect_type))
        {
            CreateEffectMethod method = s_createFuncs[effect_type];
            effect = method(ps);
        }
        else
        {
            Debug.LogError("unknown effect type, effect id :" + effect_id);
        }
        return effect;
    }

    /// <summary>
    /// Returns true when the effect counts as a buff. Object-numeric effects decide per config
    /// through buff_type. Composites are buffs only if every attached effect is one, so an empty
    /// attach list yields true and a composite of a buff and a debuff returns false at the second
    /// child. Every other type is looked up by type name in the effect_buf_type table.
    /// </summary>
    public static bool IsBufEffect(string effectID)
    {
        JsonTree effectProp = ConfigManager.GetConfig("effect", effectID);
        string effectType = effectProp.GetString("effect_type");

        if (effectType == "ObjectNumeric")
        {
            // 对于对象数值 buff也是debuff
            return effectProp.GetInt("buff_type") == (int)BUFF_TYPE.BUFF;
        }
        else if (effectType == "Composite")
        {
            List<string> effectIDs = effectProp.GetStringList("attach_effect_id");
            foreach (string effectID2 in effectIDs)
            {
                if (!IsBufEffect(effectID2))
                {
                    return false;
                }
            }
            return true;
        }

        // A type with no entry in this table is reported through LogException and treated as not a
        // buff, so EffectController rejects it while the master is wudi.
        JsonTree effectBufTypeProp = ConfigManager.GetConfig("effect_buf_type");
        JsonTree bufTypeProp = effectBufTypeProp.GetSubJsonTree(effectType);
        if (bufTypeProp != null)
        {
            return bufTypeProp.GetString("buf_type") == "buf";
        }
        GlobalManager.LogException(new Exception("unknown effect type :" + effectType + " effect id:" + effectID));
        return false;
    }

    /// <summary>
    /// Mirror of IsBufEffect for bati. Object-numeric effects are blocked when they are not buffs.
    /// A composite is blocked if any attached effect is, so an empty list gives false. Other types
    /// read bati_immunity from the same table, and unknown types are logged and not blocked.
    /// </summary>
    public static bool IsBatiImmunityEffect(string effectID)
    {
        JsonTree effectProp = ConfigManager.GetConfig("effect", effectID);
        string effectType = effectProp.GetString("effect_type");

        if (effectType == "ObjectNumeric")
        {
            // 对于对象数值 buff也是debuff
            return effectProp.GetInt("buff_type") != (int)BUFF_TYPE.BUFF;
        }
        else if (effectType == "Composite")
        {
            List<string> effectIDs = effectProp.GetStringList("attach_effect_id");
            foreach (string effectID2 in effectIDs)
            {
                if (IsBatiImmunityEffect(effectID2))
                {
                    return true;
                }
            }
            return false;
        }

        JsonTree effectBufTypeProp = ConfigManager.GetConfig("effect_buf_type");
        JsonTree bufTypeProp = effectBufTypeProp.GetSubJsonTree(effectType);
        if (bufTypeProp != null)
        {
            return bufTypeProp.GetBool("bati_immunity");
        }
        GlobalManager.LogException(new Exception("unknown effect type :" + effectType + " effect id:" + effectID));
        return false;
    }

    /// <summary>
    /// Builds the parameter tree from an AttackContext, including its targets, and adds the effect
    /// to target. must_be_hit is not set here, so the hit roll in EffectController.AddEffect
    /// applies. Returns the new uid, or an empty string when the effect was not built or was
    /// rejected.
    /// </summary>
    public static string AddXObjectEffect(GameObject source, GameObject target, AttackContext attackCxt, string effectID)
    {
        JsonTree props = new JsonTree();
        props.SetObject("sender", source);
        props.SetString("effect_id", effectID);
        props.SetString("belong_skill_id", attackCxt.skillProp.GetString("id"));
        props.SetInt("level", attackCxt.skillProp.GetInt("level"));
        props.SetObject("master", target);
        props.SetSubJsonTree("skill_prop", attackCxt.skillProp);
        props.SetString("camp", attackCxt.camp);
        props.SetString("attacker_id", attackCxt.attackerID);
        props.SetSubJsonTree("attacker_naked_ncp", attackCxt.attackerNakedNcp);
        props.SetInt("attacker_level", attackCxt.attackerLevel);
        props.SetSubJsonTree("effect_ecp", attackCxt.effectEcp);
        props.SetSubJsonTree("effect_ecp_p", attackCxt.effectEcpPercent);
        props.SetObject("targets", attackCxt.targets);
        XEffect effect = EffectBuilder.CreateEffect(props);
        return target.GetEffectController().AddEffect(effect);
    }

    /// <summary>
    /// Same steps as the AttackContext overload, but each value is passed in and no targets entry
    /// is written. Setting mustBeHit to true makes the effect skip the hit roll and the level check
    /// on the target.
    /// </summary>
    public static string AddXObjectEffect(GameObject source, GameObject target, string effectID, JsonTree skillProp, string camp, string attackerID, JsonTree attackerNakedNcp, JsonTree effectEcp, JsonTree effectEcpPercent, int attackerLevel, bool mustBeHit = false)
    {
        JsonTree props = new JsonTree();
        props.SetObject("sender", source);
        props.SetString("effect_id", effectID);
        props.SetString("belong_skill_id", skillProp.GetString("id"));
        props.SetInt("level", skillProp.GetInt("level"));
        props.SetObject("master", target);
        props.SetSubJsonTree("skill_prop", skillProp);
        props.SetString("camp", camp);
        props.SetString("attacker_id", attackerID);
        props.SetSubJsonTree("attacker_naked_ncp", attackerNakedNcp);
        props.SetInt("attacker_level", attackerLevel);
        props.SetSubJsonTree("effect_ecp", effectEcp);
        props.SetSubJsonTree("effect_ecp_p", effectEcpPercent);
        props.SetBool("must_be_hit", mustBeHit);
        XEffect effect = EffectBuilder.CreateEffect(props);
        return target.GetEffectController().AddEffect(effect);
    }
}
