/*
 * Plays a slowed close-up on a target. The camera swings around the target at its own height
 * toward a point in front of the target, while it rises to just above the target's top. Start
 * multiplies Time.timeScale by 0.7 and OnAnimComplete divides it back. End calls OnAnimComplete if
 * the swing never finished, and m_triggered makes sure the scaling is undone exactly once.
 */
using UnityEngine;

public class CameraCloseupState : CameraState
{
	private enum MODE
	{
		ROTATE_TO_FRONT,
	}
	
	private MODE				m_mode;
	private GameObject			m_look_at;
	private float				m_radius;
	
	private Vector3				m_cam_target_pos;
	private Vector3				m_cam_target_lookat_pos;
	private Vector3				m_cam_rotate_origin;
	
	private float				m_speed = 1f;
	
	private	bool				m_triggered = false;
	
	public CameraCloseupState(string name, CameraController ctrl) : base(name, ctrl)
	{
		
	}
	
	public override void Start(JsonTree cfg)
	{
		base.Start(cfg);
		
		m_look_at = cfg.GetObject("target") as GameObject;
		
		// The goal lies in front of the target at half the current distance from this object, and
		// its height is the target's top attach point plus 1.
		Vector3 tf = GridManager.instance.GetForwardDirection(this.m_look_at);
		Vector3 dist = this.gameObject.transform.position - this.m_look_at.transform.position;
		
		m_cam_target_pos = tf * dist.magnitude / 2 + this.m_look_at.transform.position;
		m_cam_target_pos.y = this.m_look_at.GetAnimationController().attach_top.transform.position.y + 1;
		
		m_cam_target_lookat_pos = this.m_look_at.GetAnimationController().attach_hitpoint.GetPosition();
		
		m_cam_rotate_origin = this.m_look_at.GetPosition();
		
		// The pivot stays at the camera's height. The code below drops the vertical parts so that
		// the swing turns only in the horizontal plane.
		m_cam_rotate_origin.y = m_camTransform.position.y;
		
		m_triggered = false;
		
		Time.timeScale *= 0.7f;
	}
	
	public  override void End()
	{
		base.End();
		
		if (!m_triggered)
		{
			OnAnimComplete();
		}
	}
	
	public override void Update()
	{
		Vector3 rotDir = m_camTransform.position - m_cam_rotate_origin;
		Vector3 rotTarget = m_cam_target_pos - m_cam_rotate_origin;
		rotDir.y = 0;
		rotTarget.y = 0;

		// Direction is slerped and height is lerped, each by deltaTime × m_speed, so the camera
		// slows as it nears the goal.
		Vector3 end = m_cam_rotate_origin + Vector3.Slerp(rotDir, rotTarget, Time.deltaTime * m_speed);
		Vector3 origin = m_camTransform.position;
		end.y = Mathf.Lerp(origin.y, m_cam_target_pos.y, Time.deltaTime * m_speed);

		m_camTransform.position = (end);
		
		m_camTransform.LookAt(m_cam_target_lookat_pos);

		if (!m_triggered)
		{
			// A squared distance below 0.05 means the camera is within about 0.22 units of the
			// goal.
			if ((end - m_cam_target_pos).sqrMagnitude < 0.05f)
			{
				OnAnimComplete();
			}
		}
	}
	
	/// <summary>
	/// Only a transfer to "Shake" can be blocked, by setting can_transfer to false in the state
	/// params.
	/// </summary>
	public override bool CanTransferTo(string new_state, JsonTree ps)
	{
		if (new_state == "Shake")
		{
			return canTransfer;
		}
		return true;
	}
	
	void OnAnimComplete()
	{
		GlobalManager.Assert(!m_triggered);
		m_triggered = true;

		Time.timeScale /= 0.7f;

		if (null != complete_handler)
		{
			complete_handler(XEvent.Empty);
		}
	}
	
	CsCallbackFunc complete_handler
	{
		get
		{
			return state_ps.GetEventCallback("on_complete");
		}
	}
	
	bool canTransfer
	{
		get
		{
			return state_ps.GetBool("can_transfer", true);
		}
	}
}
