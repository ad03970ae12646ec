/*
 * Damages the master in count equal ticks spread across keep_time. Each tick builds a
 * DamageContext from the stored attacker data and the prop's damage_type, and scales the damage by
 * depth.
 */
using UnityEngine;

public class CurseEffect : XObjectEffect {

	protected int m_count;
	protected float m_intervalTime;
	protected float m_depth;

	protected float m_nextTime;

	protected string m_fxID;

	public CurseEffect (JsonTree prop) : base (prop)
	{
		m_count = prop.GetInt ("count");
		// Example: keep_time 3 and count 6 give a tick every 0.5 seconds.
		m_intervalTime = keep_time / m_count;
		m_depth = prop.GetFloat ("depth", 1.0f);

		// Starting at zero lets the first tick fire on the first started Update, provided GetTime
		// is not negative.
		m_nextTime = 0.0f;
	}

	

	public override bool Start ()
	{
		base.Start ();
		return true;
	}

	public override void Update ()
	{
		if (state != XEffect.STATE.STARTED) {
			return;
		}

		float cur_time = GetTime ();
		if (cur_time >= m_nextTime) {

			// Death is checked only when a tick is due; a dead or missing master ends the effect
			// without taking damage.
			if (m_master == null || m_master.IsDead ()) {
				Stop ();
				return;
			}

			m_nextTime = cur_time + m_intervalTime;
			m_count -= 1;

			DamageContext damage_context;
			damage_context.attackerID 		= m_attackerID;
			damage_context.attacker 		= m_attacker;
			damage_context.attackerLevel	= m_attackerLevel;
			damage_context.attackerNcp 		= m_attackerNakedNcp;
			damage_context.camp				= m_camp;
			damage_context.damageType		= m_prop.GetEnum<DAMAGE_TYPE>("damage_type");
			damage_context.attackerEcp 		= m_attackerEcp;
			damage_context.attackerEcpPercent 	= m_attackerEcpPercent;
			damage_context.skillProp			= m_skillProp;
			CombatController.DoDamage(m_master, damage_context, m_depth);
		}

		// Checked on every Update, so the effect stops right after the tick that brings count to
		// zero.
		if (m_count <= 0) {
			Stop();
		}
	}

	public override void Stop ()
	{
		base.Stop ();
	}
}
