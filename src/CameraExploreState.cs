/*
 * Scripted camera move inside the scene object tansuo_logic. Start places the camera at
 * camera_pos_1 looking at look_at, and Update slides it to camera_pos_2 over m_runTime seconds,
 * then stops and fires exploreCameraOk once. End turns the main camera's blur off.
 */
using UnityEngine;

public class CameraExploreState : CameraState
{
    GameObject m_logic;
    GameObject m_target;
    GameObject m_cameraPos1;
    GameObject m_cameraPos2;
    float m_startTime;

    enum CAM_STATE
    {
        IN, // 镜头向后拉近
        IDLE,
    }

    CAM_STATE m_camState;
    float m_runTime = 2.5f;

    public CameraExploreState(string name, CameraController ctrl)
        : base(name, ctrl)
    {

    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);

        m_logic = GameObject.Find("tansuo_logic");
        m_target = GameObjectEx.FindSubObject(m_logic, "look_at");
        m_cameraPos1 = GameObjectEx.FindSubObject(m_logic, "camera_pos_1");
        m_cameraPos2 = GameObjectEx.FindSubObject(m_logic, "camera_pos_2");

        m_camTransform.position = m_cameraPos1.transform.position;
        m_camTransform.LookAt(m_target.transform);

        m_camState = CAM_STATE.IN;
        m_startTime = Time.time;
    }

    public override void End()
    {
        GlobalManager.mainCamera.GetComponent<CameraController>().StopBlur();
        base.End();
    }

    public override void Update()
    {
        UpdateCameraTransform();
    }

    void UpdateCameraTransform()
    {
        if (m_target == null || m_camState == CAM_STATE.IDLE) {
            return;
        }

        var t = Time.time;
        // Vector3.Lerp clamps its fraction to 0..1, so at 1.25 s the camera is halfway, and from
        // 2.5 s on it sits exactly on camera_pos_2, which lets the distance check below pass.
        m_camTransform.position = Vector3.Lerp(m_cameraPos1.transform.position, m_cameraPos2.transform.position, (t - m_startTime) / m_runTime);
        m_camTransform.LookAt(m_target.transform);


        if (Vector3.Distance(m_camTransform.position, m_cameraPos2.transform.position) < 0.1f) {
            // Switching to IDLE makes the early return above skip later frames, so the event fires
            // only once per Start.
            m_camState = CAM_STATE.IDLE;

            GlobalManager.instance.eventService.FireEvent("exploreCameraOk", JsonTree.Empty);
        }
    }
    
    


    public override void OnDrawGizmos()
    {

    }
}
