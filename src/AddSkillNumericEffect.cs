/*
 * Attaches an extra effect to one of the master's skills while this effect runs. Start asks the
 * skill object to add the effect and keeps the UID it returns, and Stop removes the effect by that
 * UID.
 */
using UnityEngine;

public class AddSkillNumericEffect : XObjectEffect {
	private float oldValue;
	private string m_skillID;
	private string m_effectUID = string.Empty;
	public AddSkillNumericEffect (JsonTree prop) : base (prop)
	{

	}

	public override bool Start ()
	{
		base.Start ();


		if (m_master == null || m_master.IsDead ()) {
			Stop ();
			return false;
		}

		AddEffect (true);
		return true;
	}

	private void AddEffect (bool change)
	{

		// The UID returned here is the only handle Stop has for removing the added effect.
		if (change) {
			m_skillID = m_prop.GetString ("skill_id");
			SkillObject obj = m_master.GetCombatController ().GetSkillObject (m_skillID);
			m_effectUID = obj.AddEffect (m_attacker, m_belongSkillID, m_skillProp.GetInt ("level"), m_prop.GetString ("effect_id"));
		} else {
			SkillObject obj = m_master.GetCombatController ().GetSkillObject (m_skillID);
			obj.RemoveEffect (m_effectUID);
		}
	}

	public override void Stop ()
	{
		// m_skillID is set only on the adding path, so a Stop after a failed Start finds it null
		// and skips removal.
		if (m_master != null && !m_master.IsDead () && m_skillID != null) {
			AddEffect (false);
		}

		base.Stop ();
	}
}
