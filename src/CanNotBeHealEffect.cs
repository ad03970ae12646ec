/*
 * Sets the master's can_not_be_heal prop to true while the effect runs and back to false after
 * base.Stop.
 */
using UnityEngine;

public class CanNotBeHealEffect : XObjectEffect {

	public CanNotBeHealEffect (JsonTree prop) : base (prop)
	{

	}

	public override bool Start ()
	{
		base.Start ();

		m_master.GetPropController().SetBool("can_not_be_heal", true, true);

		return true;
	}

	public override void Stop ()
	{
		base.Stop ();

		m_master.GetPropController().SetBool("can_not_be_heal", false, true);
	}
}
