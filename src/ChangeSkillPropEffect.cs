/*
 * Temporarily overwrites one numeric field, named by numeric_type, in a skill prop of the master.
 * Start saves the current value and writes the computed one. Stop writes the saved value back
 * while the master is alive.
 */
using UnityEngine;

public class ChangeSkillPropEffect : XObjectEffect {
	private float oldValue;
	public ChangeSkillPropEffect (JsonTree prop) : base (prop)
	{

	}

	public override bool Start ()
	{
		base.Start ();


		if (m_master == null || m_master.IsDead ()) {
			Stop ();
			return false;
		}

		ChangeSkillProp (true);
		return true;
	}

	private void ChangeSkillProp (bool change)
	{
		if (change) {
			float value = ObjectNumericEffect.GetAddValue (m_prop, effect_level);
			JsonTree skill_prop = m_master.GetCombatController ().GetSkillProp (m_prop.GetString ("skill_id"));
			if (skill_prop != null) {
				string type = m_prop.GetString ("numeric_type");
				oldValue = skill_prop.GetFloat (type);
				// The computed value replaces the field rather than adding to it; for example, a
				// field at 2.0 with a computed 3.5 becomes 3.5, and Stop restores 2.0.
				skill_prop.SetFloat (type, value);
			} else {
				Debug.LogError ("fail to find skill " + m_prop.GetString ("skill_id"));
			}
		} else {
			JsonTree skill_prop = m_master.GetCombatController ().GetSkillProp (m_prop.GetString ("skill_id"));
			string type = m_prop.GetString ("numeric_type");
			if (skill_prop != null) {
				skill_prop.SetFloat (type, oldValue);
			} else {
				Debug.LogError ("fail to find skill " + m_prop.GetString ("skill_id"));
			}
		}
	}

	public override void Stop ()
	{
		// A dead or missing master gets no restore.
		if (m_master != null && !m_master.IsDead ()) {
			ChangeSkillProp (false);
		}

		base.Stop ();
	}
}
