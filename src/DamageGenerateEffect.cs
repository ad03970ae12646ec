/*
 * Pulses an area effect centered on the master count times across keep_time. Each due pulse finds
 * objects through FindXObjectsByLineMode, using the master's camp and the first two radius values.
 * It spawns the optional hit_fx_id fx at the master, then damages, heals or does both according to
 * damage_type, comparing each object's camp with m_camp. DoDamage and DoHeal copy the stored
 * attacker data into a context and pass it, with depth, to CombatController.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageGenerateEffect : XObjectEffect {


	protected string m_fxID;
	protected int m_count;
	protected float m_intervalTime;
	protected float m_depth;
	protected List<int> m_range;
	protected DAMAGE_TYPE m_damageType;

	private float m_nextTime;
	
	
	public DamageGenerateEffect (JsonTree prop) : base (prop)
	{
		m_depth = m_prop.GetFloat ("depth", 1.0f);
		m_count = m_prop.GetInt ("count");
		m_fxID = m_prop.GetString ("fx_id");
		m_range = m_prop.GetIntList ("radius");
		m_damageType = m_prop.GetEnum<DAMAGE_TYPE> ("damage_type");
		m_nextTime = 0.0f;
		// Example: keep_time 2 and count 4 give a pulse every 0.5 seconds; with m_nextTime at
		// zero, the first pulse fires on the first started Update.
		m_intervalTime = keep_time / m_count;
	}

	/// <summary>
	/// Read on each use, so the search area and fx follow the master as it moves.
	/// </summary>
	protected Vector3 pos { get {
				return m_master.GetPosition ();
		}}



	public override void Update ()
	{
		if (state != XEffect.STATE.STARTED) {
			return;
		}

		if (GetTime () >= m_nextTime) {

			if (m_master == null || m_master.IsDead ()) {
				// Calls base.Stop directly, so a missing or dead master ends the effect with no
				// pulse.
				base.Stop();
				return;
			}

			m_nextTime = GetTime () + m_intervalTime;
			m_count --;

			// 判定范围
			List<GameObject> find_list = GlobalManager.instance.FindXObjectsByLineMode(m_master.GetCombatController().camp, TARGET_CAMP.ENEMY_AND_SELF_TREAM, 
				                                              pos, m_range[0], m_range[1], null);

			string fx_id = m_prop.GetString("hit_fx_id");
            if (!string.IsNullOrEmpty(fx_id))
            {
                JsonTree jEffect = JsonTree.AllocateJsonTree();
                jEffect.SetString("fx_id", fx_id);
                jEffect.SetObject("src_pos", pos);
                jEffect.SetObject("sender", m_attacker);
                ObjectBuilder.CreateFxEffect(jEffect);
            }
            
            // Pure damage types affect only objects outside m_camp; any damage_type not handled
            // below still uses up a pulse and shows the fx, but touches no object.
            if (m_damageType == DAMAGE_TYPE.MAGICAL_ATTACK || m_damageType == DAMAGE_TYPE.PHYSICAL_ATTACK)
            {
				foreach (GameObject obj in find_list)
				{
					if (obj.GetCombatController().camp != m_camp) {
						DoDamage(obj);
					}
				}

			}
			else if (m_damageType == DAMAGE_TYPE.HEAL)
			{
				// Healing applies only to objects in m_camp.
				foreach (GameObject obj in find_list)
				{
					if ( obj.GetCombatController().camp == m_camp) {
						DoHeal(obj);
					}
				}
				
			}
			else if (m_damageType == DAMAGE_TYPE.PHYSICAL_AND_HEAL || m_damageType == DAMAGE_TYPE.MAGICAL_AND_HEAL)
			{
				// Mixed types damage other camps and heal m_camp within the same pulse.
				foreach (GameObject obj in find_list)
				{
					if (obj.GetCombatController().camp != m_camp) {
						DoDamage(obj);
					}
					else {
						DoHeal(obj);
					}
				}
				
			}
		}

		// Checked on every Update, so the effect stops right after the pulse that brings count to
		// zero.
		if (m_count <= 0) {
			Stop ();
		}
	}

	private void DoHeal(GameObject go)
	{
		HealContext heal_context;
		heal_context.attackerID = m_attackerID;
		heal_context.attacker = m_attacker;
		heal_context.attackerLevel = m_attackerLevel;
		
		heal_context.attackerNcp = m_attackerNakedNcp;
		heal_context.camp = m_camp;

		heal_context.attackerEcp = m_attackerEcp;
		heal_context.attackerEcpPercent = m_attackerEcpPercent;

		heal_context.skillProp = m_skillProp;

		CombatController.DoHeal (go, heal_context, m_depth);
	}



	private void DoDamage(GameObject go)
	{
		DamageContext damage_context;
		damage_context.attackerID 		= m_attackerID;
		damage_context.attacker 		= m_attacker;
		damage_context.attackerLevel 	= m_attackerLevel;
		
		damage_context.attackerNcp 		= m_attackerNakedNcp;
		damage_context.camp				= m_camp;
		damage_context.damageType 		= m_damageType;

		damage_context.attackerEcp 		= m_attackerEcp;
		damage_context.attackerEcpPercent 	= m_attackerEcpPercent;

		damage_context.skillProp		= m_skillProp;
		
		CombatController.DoDamage (go, damage_context, m_depth);
	}
}
