/*
 * Holds the effects running on one game object and drives them from its periodic SmartUpdate.
 * AddEffect rolls a level-based hit chance and applies bati and wudi blocking. An accepted effect
 * is queued under a fresh uid. The next update moves queued effects into the live set, starts
 * them, updates the rest and drops those in STOPPED state. A combat-freeze listener pauses or
 * resumes the controller and each live effect. Lookups, counts and enumeration see only live
 * effects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EffectController : XObjectBehaviour
{
    /// <summary>
    /// Live effects by uid; only __UpdateStateImmediately adds to or removes from this map.
    /// </summary>
    private Dictionary<string, XEffect> m_effects = new Dictionary<string, XEffect>();
    /// <summary>
    /// Effects accepted by AddEffect but not yet started. Queuing leaves m_effects unchanged while
    /// the update loop enumerates it. An effect's Update can itself add effects, and a Dictionary
    /// throws if it is modified during foreach.
    /// </summary>
    private Dictionary<string, XEffect> m_addEffects = new Dictionary<string, XEffect>();

    protected override void OnStart()
    {
        base.OnStart();
        // On each freeze event the controller pauses or resumes as a whole, then each live effect
        // decides for itself; queued effects are not touched.
        CombatFreezeController.instance.SetListener(this, delegate(XEvent xe)
       {
           if (CombatFreezeController.IsShouldBeFreeze(this.gameObject, null))
           {
               this.Pause();
           }
           else
           {
               this.Resume();
           }

           // 更新effect的freeze状态
           foreach (var p in this.m_effects)
           {
               XEffect effect = p.Value;
               if (effect.IsShouldBePause())
               {
                   effect.Pause();
               }
               else
               {
                   effect.Resume();
               }
           }
       });

        StartSmartUpdate();
    }

    public bool CanTriggerEffect(string effect_id, GameObject source, GameObject target)
    {
        return true;
    }

    public string AddEffect(GameObject source, JsonTree skillProp, string effect_id)
    {
        return AddEffect(source, skillProp, JsonTree.Create("effect_id", effect_id));
    }

    /// <summary>
    /// Fills the tree from the sender's own controllers rather than from an AttackContext, with
    /// this object as master. Unlike EffectBuilder.AddXObjectEffect, it sets no attacker_id,
    /// targets or must_be_hit entry.
    /// </summary>
    public string AddEffect(GameObject source, JsonTree skillProp, JsonTree effect_prop)
    {
        GlobalManager.Assert(source != null);

        PropController senderPropCtrlr = source.GetPropController();
        CombatController senderCombatCtrlr = source.GetCombatController();
        effect_prop.SetObject("sender", source);
        effect_prop.SetString("belong_skill_id", skillProp.GetString("id"));
        effect_prop.SetInt("level", skillProp.GetInt("level"));
        effect_prop.SetObject("master", this.gameObject);
        effect_prop.SetSubJsonTree("skill_prop", skillProp);
        effect_prop.SetString("camp", senderPropCtrlr.GetString("camp"));
        effect_prop.SetSubJsonTree("attacker_naked_ncp", senderCombatCtrlr.GetNakedCp());
        effect_prop.SetInt("attacker_level", senderPropCtrlr.GetInt("level"));
        effect_prop.SetSubJsonTree("effect_ecp", senderCombatCtrlr.GetEcp());
        effect_prop.SetSubJsonTree("effect_ecp_p", senderCombatCtrlr.GetEcpPercent());
        
        XEffect effect = EffectBuilder.CreateEffect(effect_prop);

        return AddEffect(effect);
    }

    /// <summary>
    /// Accepts or rejects an effect and returns its uid; a rejection returns an empty string, and
    /// so does null input.
    /// </summary>
    public string AddEffect(XEffect effect)
    {
        if (effect == null)
        {
            return string.Empty;
        }

        JsonTree formulaProp = ConfigManager.formula;
        PropController propCtrlr = (gameObject).GetPropController();
        BehaviorController attackerBhvCtrlr = this.gameObject.GetBehaviorController();

        int masterLevel = propCtrlr.GetInt("level");
        float thresholdLevel = formulaProp.GetFloat("effect_hit_rate_factor");
        // The float casts keep the ratio fractional; with ints, level 8 against 10 would give 0
        // and always miss. With floats, an effect of level 8 on a level-10 master gives 0.8, which
        // hits when the random value is at most 0.8.
        float hitRate = ((float)effect.effect_level / (float)masterLevel);
        // A hit is forced for must_be_hit effects and for effects the master applies to itself.
        // Non-hero masters whose level is below effect_hit_rate_factor are always hit as well.
        if(effect.mustBeHit || effect.sender == gameObject)
        {
            hitRate = 1.0f;
        }
        else if (propCtrlr.GetString("type") != "hero" && masterLevel < thresholdLevel)
        {
            hitRate = 1.0f;
        }

        // A zero rate rejects the effect even when the random value is also zero.
        if (hitRate == 0 || hitRate < GlobalManager.combatRandom.value)
        {
            return string.Empty;
        }
        
        // 如果拜提中，那么不能触发的特效。提示中
        if (attackerBhvCtrlr.isBati && EffectBuilder.IsBatiImmunityEffect(effect.effectID))
        {
            // The bati and wudi flags come from this object's own behavior controller; a blocked
            // effect shows a floating text and is dropped.
            gameObject.GetAvatarController().FlowTextByID("flow_bati", string.Empty);
            return String.Empty;
        }

        if (attackerBhvCtrlr.isWudi && !EffectBuilder.IsBufEffect(effect.effectID))
        {
            gameObject.GetAvatarController().FlowTextByID("flow_wudi", string.Empty);
            return String.Empty;
        }

        // The effect is queued, not started. It starts on the next update; until then RemoveEffect
        // can cancel it, but GetEffect does not find it.
        string uid = LocalUIDGenerator.NextUID();
        m_addEffects[uid] = effect;
        return uid;
    }

    /// <summary>
    /// Live effects are stopped and left for the next update to drop; queued ones are removed
    /// before they ever start. Empty or null uids, as returned for rejected effects, are ignored.
    /// </summary>
    public void RemoveEffect(string effect_uid)
    {
        if (string.IsNullOrEmpty(effect_uid))
        {
            return;
        }

        XEffect effect;
        if (m_effects.TryGetValue(effect_uid, out effect))
        {
            effect.Stop();
        }
        else
        {
            m_addEffects.Remove(effect_uid);
        }
    }

    public void RemoveAllEffect()
    {
        RemoveAllEffect(true);
    }

    /// <summary>
    /// Stops every live effect. Passing false for includeAdding keeps queued effects, so they still
    /// start on the next update.
    /// </summary>
    public void RemoveAllEffect(bool includeAdding)
    {
        if (m_effects != null)
        {
            foreach (var p in this.m_effects)
            {
                XEffect effect = p.Value;
                effect.Stop();
            }
        }

        if (includeAdding)
        {
            m_addEffects.Clear();
        }
    }

    public IEnumerator<XEffect> GetEnumerator()
    {
        foreach (var v in m_effects)
        {
            yield return v.Value;
        }
    }

    public int GetEffectCount()
    {
        return m_effects.Count;
    }

    /// <summary>
    /// Counts only live effects with this effect id; queued ones are not included.
    /// </summary>
    public int GetEffectCount(string effectid)
    {
        int count = 0;
        foreach (var p in m_effects)
        {
            var effect = p.Value;
            if(effectid == effect.effectID)
            {
                count++;
            }
        }
        return count;
    }

    public XEffect GetEffect(string uid)
    {
        XEffect effect = null;
        if (m_effects.TryGetValue(uid, out effect))
        {
            return effect;
        }

        return null;
    }

    protected override void SmartUpdate()
    {
        __UpdateStateImmediately();
    }

    /// <summary>
    /// Queued effects are promoted first. An effect added since the last update therefore starts
    /// and gets its first Update in the same pass, unless it is already in STOPPED state. Add
    /// throws if a uid is already live.
    /// </summary>
    public void __UpdateStateImmediately()
    {
        List<string> rm_list = null;

        foreach (var p in m_addEffects)
        {
            this.m_effects.Add(p.Key, p.Value);
            this.m_effects[p.Key].Start();
        }
        if (m_addEffects.Count > 0)
        {
            m_addEffects.Clear();
        }
        
        foreach (var p in m_effects)
        {
            var effect = p.Value;
            if (effect.state == XEffect.STATE.STOPPED)
            {
                // The removal list is allocated only when something has stopped. Removals wait
                // until the loop ends because removing inside the foreach would throw.
                if (rm_list == null)
                {
                    rm_list = new List<string>();
                }
                rm_list.Add(p.Key);
            }
            else
            {
                effect.Update();
            }
        }

        if (rm_list != null)
        {
            foreach (string uid in rm_list)
            {
                m_effects.Remove(uid);
            }
        }
    }

    /// <summary>
    /// The guards make repeated freeze events harmless, because the base is called only when the
    /// paused state actually changes.
    /// </summary>
    public override void Pause()
    {
        if (this.IsPaused())
        {
            return;
        }

        base.Pause();
    }

    public override void Resume()
    {
        if (!this.IsPaused())
        {
            return;
        }

        base.Resume();
    }
}
