/*
 * Kills its master outright on start when the master's HP fraction is below the configured
 * percent, then stops itself, so it acts only once.
 */
using UnityEngine;

public class KillPercentEffect : XObjectEffect
{
    public KillPercentEffect(JsonTree prop) : base(prop)
    {
    }

    public override bool Start()
    {
        CombatController masterCombatCtrlr = m_master.GetCombatController();
        // This is a strict test with float division. HP 150 of 1000 gives 0.15, which kills at a
        // percent of 0.2, while exactly 0.2 does not.
        if (((float)masterCombatCtrlr.GetHP() / (float)masterCombatCtrlr.GetMaxHP()) < kill_percent)
        {
            // The damage equals the current HP, and the pooled context is returned with Free after
            // use.
            DamageCalContext context = DamageCalContext.Allocate();
            context.value = masterCombatCtrlr.GetHP();
            context.type = DMG_RESULT.NORMAL;
            context.damageType = m_skillProp.GetEnum<DAMAGE_TYPE>("damage_type");
            masterCombatCtrlr.__DamageHP(context);
            m_master.GetBehaviorController().OnDeath(m_attacker);
            DamageCalContext.Free(context);
            this.FlowTip();
        }

        // The effect stops itself here whether or not the kill happened.
        base.Stop();

        return true;
    }

    public float kill_percent
    {
        get
        {
            return m_prop.GetFloat("percent");
        }
    }
}
