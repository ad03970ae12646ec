/*
 * Acts as a one-shot spawner. On Update it adds each effect in attach_effect_id to the master with
 * this effect's attacker context, then stops itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class CompositeEffect : XObjectEffect {

	public CompositeEffect (JsonTree prop) : base (prop)
	{

	}

	public override bool Start ()
	{
		// Returns success without calling base.Start.
		return true;
	}

	public override void Update ()
	{
		base.Update ();
		List<string> attach_list = m_prop.GetStringList ("attach_effect_id");
		foreach(string effect_id in attach_list)
		{
			EffectBuilder.AddXObjectEffect(m_attacker, m_master, effect_id, m_skillProp, 
			                            m_camp, m_attackerID, m_attackerNakedNcp, m_attackerEcp, m_attackerEcpPercent, m_attackerLevel, true);
		}
		Stop ();
	}
}
