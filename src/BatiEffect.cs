/*
 * Sets the master's behavior-controller Bati flag on Start and clears it again on Stop.
 */
using UnityEngine;

public class BatiEffect : XObjectEffect {

	public BatiEffect (JsonTree prop) : base (prop)
	{
		
	}

	public override bool Start ()
	{
		base.Start ();
		m_master.GetBehaviorController().SetBati(true);

		return true;
	}

	public override void Stop ()
	{
		m_master.GetBehaviorController().SetBati(false);
		base.Stop ();
	}
}
