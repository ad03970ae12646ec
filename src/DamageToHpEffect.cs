/*
 * Turns part of the incoming damage on the master into healing. On each matching damage_modify
 * event it absorbs up to m_decreaseValue, heals percent of the absorbed amount, and shows the heal
 * as flow text. When is_decrease_damage_limit is true (the default), the absorb value drains as a
 * pool, and Update stops the effect once the pool is empty.
 */
using UnityEngine;

public class DamageToHpEffect : XObjectEffect {

	private float m_decreaseValue;
	private float m_percent;
	private bool m_isDecreaseDamageLimit ;

	private XEventHandler m_handler;

	public DamageToHpEffect (JsonTree prop) : base (prop)
	{
		m_decreaseValue = ObjectNumericEffect.GetAddValue (m_prop, effect_level);
		m_isDecreaseDamageLimit = m_prop.GetBool ("is_decrease_damage_limit", true);
		m_percent = m_prop.GetFloat ("percent");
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

		DamageCalContext context = (DamageCalContext)xev.ps.GetObject("damage_result");
		
		string numericType = m_prop.GetString ("numeric_type");
		// damage_to_hp matches any damage type, while the other two names require their matching
		// attack type.
		if (!(numericType == "physical_damage_to_hp" && context.damageType == DAMAGE_TYPE.PHYSICAL_ATTACK)
			&& !(numericType == "magical_damage_to_hp" && context.damageType == DAMAGE_TYPE.MAGICAL_ATTACK)
			&& numericType != "damage_to_hp") {
			return ;
		}

		float decrease = 0.0f;

		int addHp = 0;
		// Example: with a pool of 100 and percent 0.5, a hit of 40 becomes 0, heals 20 and leaves
		// the pool at 60; a next hit of 150 becomes 90, heals 30 and empties the pool.
		if (context.value < m_decreaseValue) {
			decrease = context.value;
			// Convert.ToInt32 rounds to the nearest integer, and exact halves go to the even
			// neighbour.
			addHp = System.Convert.ToInt32(context.value * m_percent);
			context.value = 0.0f;
		}
		else
		{
			decrease = m_decreaseValue;
			context.value -= m_decreaseValue;
			addHp = System.Convert.ToInt32(m_decreaseValue * m_percent);
		}
		
		
		
		
		// A small absorb or a zero percent can round to 0, which gives no heal and no text.
		if(addHp > 0)
		{
			m_master.GetCombatController().HealHP(addHp);
			m_master.GetAvatarController().FlowTextByID("flow_damage_to_hp", "+" + addHp.ToString());
		}
		
		
		if (m_isDecreaseDamageLimit)
		{
			m_decreaseValue -= decrease;
			if(m_decreaseValue < 0.0f) m_decreaseValue = 0.0f;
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
		
		
		
		// An emptied pool ends the effect on the next Update, while an unlimited form is never
		// stopped here.
		if(m_isDecreaseDamageLimit && m_decreaseValue <= 0.0f)
		{
			Stop();
			return ;
		}
		
		base.Update ();
	}
}
