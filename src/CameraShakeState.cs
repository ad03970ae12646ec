/*
 * Temporary shake state. Start launches an iTween position shake on the camera for keep_time
 * seconds, and Update returns to the previously active state once that time has passed.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraShakeState : CameraState
{
    float m_overTime;

    public CameraShakeState(string name, CameraController ctrl)
        : base(name, ctrl)
    {

    }

	public override void Start(JsonTree cfg) { 
		base.Start(cfg); 

		m_overTime = Time.time + this.keep_time;

        Vector3 intensity = this.intensity_3d; 
        iTween.ShakePosition(gameObject, intensity, this.keep_time);
    }

	public override void Update() { 
        if (Time.time > m_overTime)
        {
            m_camCtrl.ResumeLastState();
        } 
	}

    public override void End()
    {
        base.End();
    }

    public float keep_time{ 
        // Defaults to one second when unset.
        get { return state_ps.GetFloat("keep_time", 1.0f); }}
    public float intensity{ 
        get { return state_ps.GetFloat("intensity"); }}
    /// <summary>
    /// One value shakes only vertically and three values give x, y and z; any other count asserts
    /// and falls back to no shake.
    /// </summary>
    public Vector3 intensity_3d
    { 
        get
        {
            List<float> list = state_ps.GetFloatList("intensity"); 
            if (list.Count == 1)
            {
                return new Vector3(0, list[0], 0);
            }
            else
            {
                GlobalManager.Assert(list.Count == 3);
                if (list.Count == 3)
                {
                    return new Vector3(list[0], list[1], list[2]);
                }
            }

            return Vector3.zero;
        } }
}
