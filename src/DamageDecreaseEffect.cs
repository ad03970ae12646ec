/*
 * Gives the master a shield against one damage type by handling damage_modify events and
 * subtracting up to m_decreaseValue from each matching hit. When is_decrease_has_not_limit is
 * false, the value is a pool that drains with each absorbed hit, and Update stops the effect once
 * the pool is empty. When it is true, every hit loses up to the full value. The flow text shown
 * says absorb for the pool form and block for the unlimited form.
 */
using UnityEngine;

public class DamageDecreaseEffect : XObjectEffect {

	protected float m_decreaseValue;
	protected bool m_isDecreaseHasNotLimit;

	public DamageDecreaseEffect (JsonTree prop) : base (prop)
	{
		m_decreaseValue = ObjectNumericEffect.GetAddValue (m_prop, effect_level);
		m_isDecreaseHasNotLimit = m_prop.GetBool ("is_decrease_has_not_limit");
	}
	
	public override bool Start ()
	{
		base.Start ();

		m_master.GetEventController ().SetEventListener ("damage_modify", null, DoDamageDecrease);
		return true;
	}

	public void DoDamageDecrease (XEvent xev)
	{
		if (m_decreaseValue <= 0.0f)
		{
			return ;
		}

		DamageCalContext context = xev.ps.GetObject("damage_result") as DamageCalContext;

		string numericType = m_prop.GetString ("numeric_type");
		// Only physical_decrease_damage with physical attacks, or magical_decrease_damage with
		// magical attacks, gets through; any other combination leaves the hit untouched.
		if (!(numericType == "physical_decrease_damage" && context.damageType == DAMAGE_TYPE.PHYSICAL_ATTACK)
			&& !(numericType == "magical_decrease_damage" && context.damageType == DAMAGE_TYPE.MAGICAL_ATTACK)) {
			return ;
		}

		float decrease = 0.0f;
		// Example: with a pool of 100, a hit of 30 becomes 0 and the pool drops to 70; a next hit
		// of 90 becomes 20 and the pool drops to 0.
		if (context.value < m_decreaseValue) {
			decrease = context.value;
			context.value = 0.0f;
		}
		else
		{
			decrease = m_decreaseValue;
			context.value -= m_decreaseValue;
		}

		if (!m_isDecreaseHasNotLimit)
		{
			m_decreaseValue -= decrease;
			if(m_decreaseValue < 0.0f) m_decreaseValue = 0.0f;
		}

        if (!m_isDecreaseHasNotLimit)
        {
            if (numericType == "physical_decrease_damage")
            {
                m_master.GetAvatarController().FlowTextByID("flow_absorb_physical_dmg");
            }
            else
            {
                m_master.GetAvatarController().FlowTextByID("flow_absorb_magic_dmg");
            }
        }
        else
        {
            if (numericType == "physical_decrease_damage")
            {
                m_master.GetAvatarController().FlowTextByID("flow_block_physical_dmg");
            }
            else
            {
                m_master.GetAvatarController().FlowTextByID("flow_block_magic_dmg");
            }
        }
	}

	public override void Stop ()
	{
		base.Stop ();
		m_master.GetEventController ().RemoveEventListener ("damage_modify", null, DoDamageDecrease);
	}

	public override void Update ()
	{
		if (state != XEffect.STATE.STARTED) {
			return ;
		}



		// An emptied pool ends the effect on the next Update, while an unlimited shield is never
		// stopped here.
		if(!m_isDecreaseHasNotLimit && m_decreaseValue <= 0.0f)
		{
			Stop();
			return ;
		}

		base.Update ();
	}
}
