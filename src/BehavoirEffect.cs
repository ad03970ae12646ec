/*
 * Switches the master into the behavior state named by the prop's effect_type and passes the whole
 * prop along. If the controller has no state with that key, the effect stops at once and Start
 * reports failure.
 */
using UnityEngine;

using System.Linq;

public class BehavoirEffect : XObjectEffect {

	private string m_fx_uid;
    private bool m_haveState;
	public BehavoirEffect (JsonTree prop) : base (prop)
	{
		
	}

	public override bool Start ()
	{
        BehaviorController bc = m_master.GetBehaviorController();

        if (bc.Any(o => o.Key == behavior_name))
        {
            m_haveState = true;
            bc.GotoState(behavior_name, m_prop);
        }
        else
        {
			// Stop is reached here before base.Start has run.
			Stop ();
			return false;
		}
		base.Start ();
		return true;
	}

	public override void Stop ()
	{
        // Stop goes on to base.Stop only from the STARTED state.
        if (state != XEffect.STATE.STARTED)
        {
            return;
        }

		base.Stop ();
	}

	/// <summary>
	/// Overridden with an empty body so that this effect attaches no fx.
	/// </summary>
	protected override void AddFx()
	{
	}

	public float keep_time {
		get {
			return m_prop.GetFloat ("keep_time");
		}
	}

	public string behavior_name {
		get {
			return m_prop.GetString ("effect_type");
		}
	}
}
