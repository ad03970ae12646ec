/*
 * Handles skill-side effects. SkillNumericEffect adds a level-scaled amount to a skill's own e_cp
 * or e_cp_p table and removes it on stop; its static GetAddValue is the level-growth formula that
 * object effects also use. TakeSoulEffect consumes corpses near its master and sends an fx from
 * each toward the attacker; on hit it attaches a configured effect to the master. It ends when the
 * master finishes the named skill, destroying its fx and removing every effect it attached.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SkillNumericEffect : XEffect 
{
    protected JsonTree m_skillEffectAdd;
    protected JsonTree m_skillEffecAddPercent;

    public SkillNumericEffect(JsonTree prop) : base(prop)
    {
        // Both tables come from the prop subtree; if either is missing the error is only logged
        // and construction continues.
        var skillProp = prop.GetSubJsonTree("prop");
        m_skillEffectAdd = skillProp.GetSubJsonTree("e_cp");
        m_skillEffecAddPercent = skillProp.GetSubJsonTree("e_cp_p");

        if (m_skillEffecAddPercent == null || m_skillEffectAdd == null)
        {
            GlobalManager.LogException(new Exception("skill effect e_cp or e_cp_p error."));
        }
    }

    /// <summary>
    /// Sign rules match ObjectNumericEffect: debuffs negate, removal negates again, so a Start and
    /// Stop pair cancels out.
    /// </summary>
    protected virtual void AddValue(bool add)
    {
        var numericType = m_prop.GetString("numeric_type");
        bool isDebuff = (m_prop.GetInt("buff_type", 1) == (int)ECP_TYPE.DEBUFF);
        bool isPercent = m_prop.GetEnum<UNIT>("unit") == UNIT.PERCENT;
       

        float value = GetAddValue(m_prop, effect_level);

        if (!add)
        {
            value = -value;
        }

        if (isDebuff)
        {
            value = -value;
        }

        if (isPercent)
        {
            m_skillEffecAddPercent.AddFloat(numericType, value);
        }
        else
        {
            m_skillEffectAdd.AddFloat(numericType, value);
        }
    }

    public override bool Start()
    {
        base.Start();
        AddValue(true);
        return true;
    }

    public override void Stop()
    {
        // Only a started effect subtracts its amount; calling Stop while idle, paused or already
        // stopped does nothing and leaves the state as it was.
        if (this.state != XEffect.STATE.STARTED)
        {
            return;
        }

        AddValue(false);
        base.Stop();
    }

    /// <summary>
    /// Requires at least two entries and level at or above the first; the upper bound is not
    /// checked here, GetAddValue clamps to it instead.
    /// </summary>
    protected static bool IsLevelInRange(JsonTree prop, string name, int level)
    {
        List<int> range = prop.GetIntList(name);
        if (range.Count < 2)
        {
            return false;
        }

        if (level < range[0])
        {
            return false;
        }

        return true;
    }

    public static float GetSkillEffectValue(JsonTree effectProp, int level)
    {
        return GetAddValue(effectProp, level);
    }

    /// <summary>
    /// Starts from base_value_added and, for ranges 1 to 9 in order, adds grow times the levels
    /// covered up to skillLevel; the loop stops at the first range that is missing or not yet
    /// reached. Example: base 10, range_1 [1,5] grow 2, range_2 [6,10] grow 3, level 7 gives 10 +
    /// 2*5 + 3*2 = 26.
    /// </summary>
    public static float GetAddValue(JsonTree effectProp, int skillLevel)
    {
        float value = effectProp.GetFloat("base_value_added");

        for (int i = 1; i < 10; ++i)
        {
            string rangeName = "value_added_range_" + i;
            string growName = "value_added_range_" + i + "_grow";

            List<int> range = effectProp.GetIntList(rangeName);
            // Exactly two entries are required; this check comes before IsLevelInRange, which
            // would accept longer lists.
            if (range.Count != 2)
            {
                break;
            }

            if (!IsLevelInRange(effectProp, rangeName, skillLevel))
            {
                break;
            }

            int curLevel = Mathf.Min(skillLevel, range[1]);
            int level1 = curLevel - range[0] + 1;
            value += effectProp.GetFloat(growName) * level1;
        }

        return value;
    }
}

public class TakeSoulEffect : XEffect
{
    private GameObject m_master;
    private string m_skillID;
    /// <summary>
    /// Fx objects created per consumed corpse, destroyed in Stop.
    /// </summary>
    private List<GameObject> m_fxObjs = new List<GameObject>();
    /// <summary>
    /// UIDs of effects attached on hit, removed from the master in Stop.
    /// </summary>
    private List<string> m_effectUIDs = new List<string>();

    public TakeSoulEffect(JsonTree prop) : base(prop)
    {
        m_master = prop.GetObject("master") as GameObject;
        m_skillID = prop.GetString("skill_id");
    }

    public override bool Start()
    {
        base.Start();

        // Both lists must still be empty; Start is expected once per instance.
        GlobalManager.Assert(m_fxObjs.Count == 0);

        // Ends the effect at once when the master is missing or dead.
        if (m_master == null || m_master.IsDead())
        {
            Stop();
            return false;
        }

        AddEffect();
        GameObjectComponentEx.GetEventController(m_master).SetEventListener("attack_end", null, UseSkill);

        return true;
    }

    /// <summary>
    /// attack_end events for other skills are ignored; only the end of skill_id ends this effect.
    /// </summary>
    private void UseSkill(XEvent e)
    {
        if (e.ps.GetString("skill_id") == m_skillID) 
        {
            Stop();
        }
    }

    private void AddEffect()
    {
        var attachEffectIDs = m_prop.GetStringList("attach_effect_id");
        if (attachEffectIDs.Count == 0)
        {
            return;
        }

        // Only the first id is attached; effect_count_limit caps the copies the master may hold,
        // counting copies already present plus corpses taken in this call.
        var effectID = attachEffectIDs[0];

        int maxCount = m_prop.GetInt("effect_count_limit");
        int count = m_master.GetEffectController().GetEffectCount(effectID);
        if (count >= maxCount)
        {
            return;
        }

        string fxID = m_prop.GetString("fx_id");
        List<int> radius = m_prop.GetIntList("radius");
        int limit = m_prop.GetInt("effect_once_limit");

        // radius supplies two entries as the search bounds, and effect_once_limit caps how many
        // corpses one call collects.
        List<GameObject> objs = GlobalManager.instance.FindXObjectsByLineMode(m_master.GetCombatController().camp, TARGET_CAMP.CORPSE, m_master.GetPosition(), radius[0], radius[1], null, limit);
        foreach (GameObject obj in objs)
        {
            if (count >= maxCount)
            {
                return;
            }

            {
                var startArgs = JsonTree.AllocateJsonTree();
                startArgs.SetString("fx_id", m_prop.GetString("start_fx_id"));
                startArgs.SetObject("src_pos", obj.GetPosition());
                startArgs.SetObject("sender", m_attacker);
                ObjectBuilder.CreateFxEffect(startArgs);
            }

            {
                var args = JsonTree.AllocateJsonTree();
                args.SetString("fx_id", fxID);
                args.SetObject("sender", m_attacker);
                args.SetObject("src_pos", obj.GetPosition());
                args.SetObject("target_object", m_attacker);
                // Runs when the fx reaches the attacker; the effect is attached only if the master
                // is still alive then.
                args.SetEventCallback("on_hit", (XEvent e) =>
                    {
                        if (m_master != null && !m_master.IsDead())
                        {
                            string attckerID = m_prop.GetString("attacker_id");
                            string camp = m_prop.GetString("camp");
                            int attackerLevel = m_prop.GetInt("attacker_level");
                            JsonTree skillProp = m_prop.GetSubJsonTree("skill_prop");
                            JsonTree attackerNcp = m_prop.GetSubJsonTree("attacker_naked_ncp");
                            JsonTree attackerEcp = m_prop.GetSubJsonTree("effect_ecp");
                            JsonTree attackerEcpPercent = m_prop.GetSubJsonTree("effect_ecp_p");
                            string uid = EffectBuilder.AddXObjectEffect( m_attacker, m_master, effectID, skillProp, camp, attckerID, attackerNcp, attackerEcp, attackerEcpPercent, attackerLevel, false);
                            m_effectUIDs.Add(uid);
                        }
                    });
                m_fxObjs.Add( ObjectBuilder.CreateFxEffect(args) );
            }

            // The corpse is destroyed immediately, whether or not its fx later hits.
            GlobalManager.instance.currentBattleState.DestroyCorpse(obj);
            ++count;
        }
    }

    public override void Stop()
    {
        if (m_master != null)
        {
            GameObjectComponentEx.GetEventController(m_master).RemoveEventListener("attack_end", null, UseSkill);
        }
        base.Stop();

        foreach (GameObject obj in m_fxObjs)
        {
            if (obj != null)
            {
                ObjectBuilder.DestroyFxEffect(obj.GetComponent<FxEffect>());
            }
        }
        m_fxObjs.Clear();

        // Attached effects are removed only while the master is alive; otherwise the UID list is
        // left as it is.
        if (m_master != null && !m_master.IsDead())
        {
            foreach (var uid in m_effectUIDs)
            {
                m_master.GetEffectController().RemoveEffect(uid);
            }

            m_effectUIDs.Clear();
        }
    }
}
