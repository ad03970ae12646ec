/*
 * Moves the camera in toward a city building and then hands control to that building's UI. Start
 * finds the building's "look_at" and "camera_pos" children. Update eases the camera toward the
 * anchor while it faces the target, and when close enough it goes idle and opens the building UI
 * once.
 */
using UnityEngine;

public class CameraBuildingState : CameraState
{
	private GameObject			m_building;
	private GameObject			m_target;
	private GameObject			m_cameraAnchor;
	private float				m_followSpeed = 3.0f;
	private CAM_STATE			m_camState;

	public CameraBuildingState(string name, CameraController ctrl) : base(name, ctrl)
	{

	}

	public override void Start(JsonTree cfg)
	{
		base.Start(cfg);

		m_building = cfg.GetGameObject("building");

		// Both children must exist under the building. A missing "camera_pos" is not checked here.
		m_target = m_building.FindSubObject("look_at");
		m_cameraAnchor = m_building.FindSubObject("camera_pos");

		m_camState = CAM_STATE.IN;
	}

	public  override void End()
	{
		GlobalManager.mainCamera.GetComponent<CameraController>().StopBlur();
		base.End();
	}

	/// <summary>
	/// Each frame closes about deltaTime × 3 of the remaining gap. At 60 fps that is 5% per frame,
	/// so the camera slows as it nears the anchor.
	/// </summary>
	public override void Update()
	{
		UpdateCameraTransform ();
	}

	private void UpdateCameraTransform()
	{
		if (null == m_target || m_camState == CAM_STATE.IDLE)
		{
			return;
		}

		// move to LookAt target
		m_camTransform.position = Vector3.Lerp(m_camTransform.position, m_cameraAnchor.transform.position, Time.deltaTime * m_followSpeed);

		// set look
		m_camTransform.LookAt( m_target.transform );

		// check done
		if(Vector3.Distance( m_camTransform.position, m_cameraAnchor.transform.position) < 0.1f)
		{
			// Going IDLE stops all further movement, so OpenUI is called only once per Start.
			m_camState = CAM_STATE.IDLE;

			m_building.GetComponent<CityBuildingController>().OpenUI();
		}
	}

	public override void OnDrawGizmos()
	{

	}

	enum CAM_STATE
	{
		IN = 0,
		IDLE,
	}
}
