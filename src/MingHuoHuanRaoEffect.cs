/*
 * Extends the damage generator effect with one burst of attached effects. On the first update
 * after each start, it finds enemy objects through FindXObjectsByLineMode from pos within m_range.
 * It then adds every attach_effect_id to each living target, using the stored attacker data. The
 * base update runs on every update as usual.
 */
using UnityEngine;
using System.Collections.Generic;

public class MingHuoHuanRaoEffect : DamageGenerateEffect
{
    /// <summary>
    /// Reset in Start, so a restarted effect applies its attached effects again.
    /// </summary>
    private bool dizzy = false;

    public MingHuoHuanRaoEffect(JsonTree prop) : base(prop)
    {
    }

    public override bool Start()
    {
        dizzy = false;
        return base.Start();
    }

    public override void Update()
    {
        if (!dizzy)
        {
            dizzy = true;

            List<GameObject> targets = GlobalManager.instance.FindXObjectsByLineMode(m_master.GetCombatController().camp, TARGET_CAMP.ENEMY, pos, m_range[0], m_range[1]);
            List<string> effectIDList = m_prop.GetStringList("attach_effect_id");

            for (int j = 0; j < effectIDList.Count; ++j)
            {
                string effectID = effectIDList[j];
                for (int k = 0; k < targets.Count; ++k)
                {
                    GameObject target = targets[k];
                    if (target.IsNullOrDead())
                        continue;

                    // No mustBeHit argument is passed, so each attached effect still goes through
                    // the target's hit roll and its bati and wudi checks.
                    EffectBuilder.AddXObjectEffect(m_attacker, target, effectID, m_skillProp, m_camp, m_attackerID, m_attackerNakedNcp, m_attackerEcp, m_attackerEcpPercent, m_attackerLevel);
                }
            }
        }

        base.Update();
    }
}
