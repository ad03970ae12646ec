/*
 * Passive camera state that leaves the camera wherever the previous state put it and reacts to no
 * input.
 */
using UnityEngine;

public class CameraIdleState : CameraState
{
    float m_overTime;

    public CameraIdleState(string name, CameraController ctrl)
        : base(name, ctrl)
    {

    }

	public override void Start(JsonTree cfg) {
		base.Start(cfg);

	}

	public override void Update() {
	}

    public override void End()
    {
        base.End();
    }

  

}
