/*
 * Holds one skill's property tree, which reads through to the "skill" config row for its id, plus
 * the effects started on it. AddEffect builds an effect from a parameter tree that carries this
 * property tree, and stores it under a fresh uid only after Start succeeds. RemoveEffect stops the
 * effect and drops it by that uid.
 */
using System.Collections.Generic;
using UnityEngine;

// 战斗中英雄的一个技能：技能属性（原型为配置 skill）与加在技能上的数值特效
public class SkillObject
{
    private JsonTree m_prop;
    private Dictionary<string, XEffect> m_effects = new Dictionary<string, XEffect>();

    public SkillObject(string skillID, int level)
    {
        m_prop = new JsonTree();
        m_prop.prototype = ConfigManager.GetConfig("skill", skillID);
        m_prop.SetString("id", skillID);
        m_prop.SetInt("level", level);
        // Both subtrees are created in the constructor, so they exist before AddEffect ever hands
        // this tree to an effect.
        m_prop.SetSubJsonTree("e_cp", new JsonTree());
        m_prop.SetSubJsonTree("e_cp_p", new JsonTree());
    }

    public string id
    {
        get { return m_prop.GetString("id"); }
    }

    public JsonTree prop
    {
        get { return m_prop; }
    }

    // 在技能的 e_cp / e_cp_p 上加一个数值特效，返回其 uid
    public string AddEffect(GameObject sender, string belongSkillID, int level, string effectID)
    {
        JsonTree ps = JsonTree.Create("effect_id", effectID, "prop", m_prop, "level", level,
            "sender", sender, "belong_skill_id", belongSkillID);
        XEffect effect = EffectBuilder.CreateSkillEffect(ps);
        // A failed build or a failed Start returns an empty string and stores nothing, so passing
        // that result to RemoveEffect does nothing.
        if (effect == null || !effect.Start())
        {
            return string.Empty;
        }

        string uid = LocalUIDGenerator.NextUID();
        m_effects[uid] = effect;
        return uid;
    }

    public void RemoveEffect(string uid)
    {
        XEffect effect;
        if (!string.IsNullOrEmpty(uid) && m_effects.TryGetValue(uid, out effect))
        {
            effect.Stop();
            m_effects.Remove(uid);
        }
    }
}
