/*
 * Camera-side MonoBehaviour that owns a finite state machine of CameraState objects and routes
 * everything through whichever state is current. Start registers nine states, names
 * FormationFollow as the default and immediately enters Idle with an empty config. After that,
 * other code switches states by name through the GotoState overloads or ResumeLastState.
 * LateUpdate ticks the machine and input callbacks go to the current state, so both rely on the
 * Idle switch in Start having made a state current.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    private FSM<CameraState> m_fsm = new FSM<CameraState>();

    void Start()
    {
        m_fsm.AddState(new CameraFollowFormationState("FormationFollow", this));
        m_fsm.AddState(new CameraCloseupState("Closeup", this));
        m_fsm.AddState(new CameraShakeState("Shake", this));
        m_fsm.AddState(new CameraIdleState("Idle", this));
        m_fsm.AddState(new CameraCityState("City", this));
        m_fsm.AddState(new CameraBuildingState("CityBuilding", this));
        m_fsm.AddState(new CameraExploreState("Explore", this));
        m_fsm.AddState(new CameraFollowObjectState("FollowObject", this));
        m_fsm.AddState(new CameraNewbieState("Newbie", this));
        m_fsm.SetDefaultState("FormationFollow");

        GotoState("Idle", new JsonTree());
    }

    public void GotoState(string name)
    {
        GotoState(name, null);
    }

    public void GotoState(string name, JsonTree cfg)
    {
        GotoState(name, false, false, cfg);
    }
    
    public void GotoState(string name, bool restartSame, bool pauseCurrent, JsonTree cfg)
    {
        m_fsm.GotoState(name, restartSame, pauseCurrent, cfg);
    }

    public void ResumeLastState()
    {
        m_fsm.ResumeLastState();
    }

    public string current_state_name
    {
        get { return m_fsm.current.name; }
    }

    public CameraState current_state
    {
        get { return m_fsm.current; }
    }

    /// <summary>
    /// LateUpdate runs after every Update in the frame, so states that follow moving objects read
    /// positions already set this frame.
    /// </summary>
    void LateUpdate()
    {
        m_fsm.Update();
    }

    public void OnDrag(Vector2 delta)
    {
        current_state.OnDrag(delta);
    }

    public void OnScroll(float delta)
    {
        current_state.OnScroll(delta);
    }

    public void OnDrawGizmos()
    {
        current_state.OnDrawGizmos();
    }

    void OnPress(bool pressed) 
    {
        current_state.OnPress(pressed);
    }

    void OnClick()
    {
        current_state.OnClick();
    }

    public void StartBlur()
    {
        BlurEffect blurEffect = this.gameObject.GetComponent<BlurEffect>();
        if (blurEffect != null) {
            blurEffect.enabled = true;
        }
    }

    public void StopBlur()
    {
        BlurEffect blurEffect = this.gameObject.GetComponent<BlurEffect>();
        if (blurEffect != null) {
            blurEffect.enabled = false;
        }
    }

    /// <summary>
    /// Editor context-menu check that offsetting a lerp equals lerping offset points: Lerp(v1, v2,
    /// 0.2) is (10,0,20.8), so p1 is (110,0,220.8), and lerping (110,0,220) toward (110,0,224) by
    /// 0.2 gives the same p4.
    /// </summary>
    [ContextMenu("Test")]
    void Test()
    {
        var o = new Vector3(100, 0, 200);
        var v1 = new Vector3(10, 0, 20);
        var v2 = new Vector3(10, 0, 24);
        var p1 = o + Vector3.Lerp(v1, v2, 0.2f);
        var p2 = o + v1;
        var p3 = o + v2;
        var p4 = Vector3.Lerp(p2, p3, 0.2f);

        GlobalManager.Assert(p1.x == p4.x && p1.z == p4.z && p1.y == p4.y);
    }
}
