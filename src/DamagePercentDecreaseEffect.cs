/*
 * Scales down matching hits on the master by a percentage while active, by handling damage_modify
 * events. Unlike the flat shield, the value never drains, so nothing in this class ends the effect
 * early.
 */
using UnityEngine;

public class DamagePercentDecreaseEffect : XObjectEffect {

	protected float m_decreasePercent;

	public DamagePercentDecreaseEffect (JsonTree prop) : base (prop)
	{
		m_decreasePercent = ObjectNumericEffect.GetAddValue (m_prop, effect_level);
	}
	
	public override bool Start ()
	{
		base.Start ();
		
		m_master.GetEventController ().SetEventListener ("damage_modify", null, DoDamageDecrease);
		return true;
	}
	
	public void DoDamageDecrease (XEvent xev)
	{


		DamageCalContext context = xev.ps.GetObject("damage_result") as DamageCalContext;
		
		string numericType = m_prop.GetString ("numeric_type");
		// Only physical_decrease_damage with physical attacks, or magical_decrease_damage with
		// magical attacks, is reduced.
		if (!(numericType == "physical_decrease_damage" && context.damageType == DAMAGE_TYPE.PHYSICAL_ATTACK)
			&& !(numericType == "magical_decrease_damage" && context.damageType == DAMAGE_TYPE.MAGICAL_ATTACK)) {
			return ;
		}
		
		// Example: a percent of 0.3 turns a 100 hit into 70, a percent of 1 or more makes it 0,
		// and a negative percent clamps to a factor of 1 and leaves the hit unchanged.
		context.value *= Mathf.Clamp01 (1.0f - m_decreasePercent);

        // Below 1 the text reads absorb, and at 1 or above it reads block; the else branch can
        // only be magical, since the filter above admits just the two types.
        if (m_decreasePercent < 1.0f)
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
		// Uses the same event name, key and method as Start so that the listener registered there
		// is the one removed.
		m_master.GetEventController ().RemoveEventListener ("damage_modify", null, DoDamageDecrease);
	}
}
