/*
 * On entry, copies the transform of zhucheng_logic/city_camera_newbie_pos onto the camera through
 * SyncTransform, then holds it still and ignores input.
 */
using UnityEngine;

public class CameraNewbieState : CameraState
{
    float m_overTime;

    public CameraNewbieState(string name, CameraController ctrl)
        : base(name, ctrl)
    {

    }

	public override void Start(JsonTree cfg) { 
		base.Start(cfg); 

        GameObject gameObj = GameObject.Find("zhucheng_logic/city_camera_newbie_pos");
        gameObject.SyncTransform(gameObj);
    }

	public override void Update() { 
	}

    public override void End()
    {
        base.End();
    }
}
