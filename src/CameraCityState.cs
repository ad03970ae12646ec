/*
 * Orbits the city camera around a fixed look-at object. Yaw, see angle and distance are clamped to
 * ranges from the "zhucheng" scene camera config. Drag changes yaw and see angle, scroll changes
 * distance, and a click picks a building under the pointer. Start keeps values already set, so the
 * camera keeps the player's view when the state is entered again.
 */
using UnityEngine;

public class CameraCityState : CameraState
{
	private float				MIN_YAW_ANGLE = 0;
	private float				MAX_YAW_ANGLE = 360;
	
	private float				MIN_SEE_ANGLE = 0;
	private float				MAX_SEE_ANGLE = 90;
	
	private float				T_MIN_DISTANCE;
	private float				T_MAX_DISTANCE;

	private Vector3				m_targetOffset = Vector3.zero;

	private float				m_distance = 0;
	private float				m_yawAngle = 0;
	private float				m_seeAngle	= 0;

	private float				m_pitchSpeed = 2.0f;
	private float				m_yawSpeed = 0.3f;
	private float				m_seeAngleSpeed = 0.1f;
	private float				m_followSpeed = 3.0f;
	private GameObject			m_target;
	private bool				m_shiftDown = false;
	private bool				m_reset = true;

	public CameraCityState(string name, CameraController ctrl) : base(name, ctrl)
	{

	}

	public override void Start(JsonTree cfg)
	{
		base.Start(cfg);

		JsonTree cameraData = ConfigManager.GetConfig("scene_camera", "zhucheng");
		// A zero value counts as not yet set. Yaw, see angle and distance each take their config
		// default only on first entry.
		if(m_yawAngle == 0){
			m_yawAngle = cameraData.GetFloat ("yaw", 273f);
		}
		MIN_YAW_ANGLE = cameraData.GetFloat ("min_yaw");
		MAX_YAW_ANGLE = cameraData.GetFloat ("max_yaw");
		MIN_SEE_ANGLE = cameraData.GetFloat ("min_see");
		MAX_SEE_ANGLE = cameraData.GetFloat ("max_see");
		T_MIN_DISTANCE= cameraData.GetFloat ("min_distance");
		T_MAX_DISTANCE= cameraData.GetFloat ("max_distance");
		if(m_seeAngle == 0){
			m_seeAngle = cameraData.GetFloat ("see", 80f);
		}
		if(m_distance < 0.1f){
			m_distance = cameraData.GetFloat ("distance", 80f);
		}

		m_target = GameObject.Find("zhucheng_logic/city_look_at");

		// When "reset" is false, the camera is not snapped and eases toward the orbit position
		// instead.
		m_reset = cfg.GetBool("reset", true);
		if (m_reset)
		{
			InitCameraPosition ();
		}
	}

	public  override void End()
	{
		base.End();
	}

	public override void Update()
	{
		UpdateCameraTransform ();
	}

	private void UpdateCameraTransform()
	{
		if (null == m_target)
		{
			return;
		}

		// get position
		Vector3 y = Vector3.right;
		Vector3 z = Vector3.up;
		
		Vector3 target  = m_target.transform.position;
		
		// A see angle of 0 puts the camera straight above the target, and 90 puts it level with
		// the target. For example, distance 80 at 60° gives 40 up and about 69.3 sideways before
		// the yaw rotation.
		Vector3 lengthPitch = m_distance * Mathf.Cos(m_seeAngle * Mathf.Deg2Rad) * z;
		Vector3 lengthYaw   = m_distance * Mathf.Sin(m_seeAngle * Mathf.Deg2Rad) * y;
		
		Quaternion rotationYaw = Quaternion.AngleAxis(m_yawAngle, z);
		
		lengthYaw = rotationYaw * lengthYaw;
		
		// move to LookAt target
		m_camTransform.position = target + Vector3.Slerp( m_camTransform.position - target, lengthPitch + lengthYaw, 0.5f);
		
		// set look
		m_camTransform.LookAt( target );
	}

	/// <summary>
	/// Same orbit position as UpdateCameraTransform, but it is set at once with no easing.
	/// </summary>
	private void InitCameraPosition()
	{
		if (null == m_target)
		{
			return;
		}
		
		// get position
		Vector3 y = Vector3.right;
		Vector3 z = Vector3.up;
		
		Vector3 target  = m_target.transform.position;
		
		Vector3 lengthPitch = m_distance * Mathf.Cos(m_seeAngle * Mathf.Deg2Rad) * z;
		Vector3 lengthYaw   = m_distance * Mathf.Sin(m_seeAngle * Mathf.Deg2Rad) * y;
		
		Quaternion rotationYaw = Quaternion.AngleAxis(m_yawAngle, z);
		
		lengthYaw = rotationYaw * lengthYaw;
		
		Vector3 pos = lengthPitch + lengthYaw + target;
		
		// move to LookAt target
		m_camTransform.position = pos;
		// set look
		m_camTransform.LookAt( target );
	}

	public override void OnDrag(Vector2 delta)
	{
		// Horizontal drag turns the camera around the target, and vertical drag tilts it.
		Yaw( delta.x * m_yawSpeed );
		AdjustSeeAngle( delta.y * m_seeAngleSpeed);
	}

	public override void OnScroll(float delta)
	{
		// Despite its name, Pitch changes the orbit distance.
		Pitch(delta * m_pitchSpeed);
	}
	
	void Yaw(float angle)
	{
		m_yawAngle += angle;
		if (m_yawAngle < MIN_YAW_ANGLE) 
		{
			m_yawAngle = MIN_YAW_ANGLE;
		}
		if (m_yawAngle > MAX_YAW_ANGLE) 
		{
			m_yawAngle = MAX_YAW_ANGLE;
		}
	}
	
	void Pitch(float delta)
	{
		m_distance += delta;
		if (m_distance < T_MIN_DISTANCE) 
		{
			m_distance = T_MIN_DISTANCE;
		}
		if (m_distance > T_MAX_DISTANCE) 
		{
			m_distance = T_MAX_DISTANCE;
		}
	}
	
	void AdjustSeeAngle(float delta)
	{
		m_seeAngle += delta;
		if (m_seeAngle < MIN_SEE_ANGLE) 
		{
			m_seeAngle = MIN_SEE_ANGLE;
		}
		if (m_seeAngle > MAX_SEE_ANGLE) 
		{
			m_seeAngle = MAX_SEE_ANGLE;
		}
	}
	
	public override void OnDrawGizmos()
	{
		
	}
	
	public override void OnPress(bool pressed)
	{

	}

	public override void OnClick()
	{
		// Only objects on the "3DUI" layer are tested, and only those with a
		// CityBuildingController react.
		GameObject go = GlobalManager.RaycastByScreenPos("3DUI");
		if (null != go) 
		{
			CityBuildingController ctrl = go.GetComponent<CityBuildingController>();
			if (null != ctrl)
			{
				ctrl.OnClick();
			}			
		}
	}
}
