/*
 * Shared base for the orbiting follow cameras, plus the value types they tune. CVal holds one
 * configurable number with its limits, and CameraProp groups the yaw, see and distance values.
 * CameraFollowState keeps a target set m_to, which drag and scroll input change within limits, and
 * a current set m_cur, which subclasses ease toward m_to in UpdateCameraTransform each frame.
 * m_cur and the look-at and target positions are static, so every follow state shares them and
 * they survive a state switch unless Start overwrites them.
 */
using UnityEngine;

public struct CVal
{
    public float val;
    public float minVal;
    public float maxVal;

    /// <summary>
    /// Applies the upper limit first, then the lower: with val 12, min 5, max 10 the result is 10;
    /// if minVal exceeds maxVal the result is always minVal.
    /// </summary>
    public void ClampValue()
    {
        val = Mathf.Min(val, maxVal);
        val = Mathf.Max(minVal, val);
    }

    /// <summary>
    /// Both limits default to the base value, so a config with only the base key gives a fixed
    /// value that clamping never moves.
    /// </summary>
    public void Init(string name, JsonTree ps)
    {
        val = ps.GetFloat(name);
        minVal = ps.GetFloat("min_" + name, val);
        maxVal = ps.GetFloat("max_" + name, val);
    }

    public static implicit operator float(CVal v)
    {
        return v.val;
    }
}

public struct CameraProp
{
    public CVal yaw;
    public CVal see;
    public CVal distance;

    public void Init(JsonTree p)
    {
        yaw.Init("yaw", p);
        see.Init("see", p);
        distance.Init("distance", p);
    }
}

/// <summary>
/// 镜头两种模式
///     - 手动控制 上次结束后
///     - 自动跟随 战斗开始，战斗中
/// </summary>
public abstract class CameraFollowState : CameraState
{
    public static Vector3 m_lookat_pos = Vector3.zero;
    public static Vector3 m_targetPos = Vector3.zero;
    
    protected static CameraProp m_cur;
    protected CameraProp m_to;
    

    protected bool m_shiftDown;
    
    // 先确定水平偏移量，然后根据距离计算高度
    // 然后根据权重按比例调整无穷范围的方向上的位置
    public float m_distanceYawFactor = 0.5f; // system_constant target distance yaw factor
    public Vector3 m_targetOffset = Vector3.zero; // system_constant target offset
    public float m_pitchSpeed = 2.0f; // system_constant pitch speed
    public float m_yawSpeed = 0.7f; // system_constant yaw speed
    public float m_seeAngleSpeed = 0.7f; // system_constant see angle speed

    public float m_followSpeed = 2.0f;

    public CameraFollowState(string name, CameraController ctrl)
        : base(name, ctrl)
    {

    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);

        // A missing "to" block leaves m_to as this state last held it; a missing "from" block
        // copies the targets into the current values (a struct copy), so the camera starts already
        // settled.
        var to = cfg.GetSubJsonTree("to");
        if (to != null)
            m_to.Init(to);

        var from = cfg.GetSubJsonTree("from");
        if (from != null)
            m_cur.Init(from);
        else
            m_cur = m_to;

        // Zeroing matters because subclasses treat a zero look-at position as unset and snap to
        // the target instead of easing toward it.
        if (!cfg.GetBool("not_reset_look_at"))
        {
            m_lookat_pos = Vector3.zero;
            m_targetPos = Vector3.zero;
        }
    }

    public override void End()
    {
        base.End();
    }

    public override void Update()
    {
        TestKeyDown();
        UpdateCameraTransform();
    }

    void TestKeyDown()
    {
        if (Input.GetKeyDown(KeyCode.LeftShift))
        {
            m_shiftDown = true;
        }
        else if (Input.GetKeyUp(KeyCode.LeftShift))
        {
            m_shiftDown = false;
        }

        // Arrow keys change the current values directly and unclamped; subclasses that ease m_cur
        // toward m_to pull them back over the following frames.
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            m_cur.yaw.val += 5.0f;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            m_cur.yaw.val -= 5.0f;
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            m_cur.see.val += 1.0f;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            m_cur.see.val -= 1.0f;
        }
        else if (Input.GetKeyDown(KeyCode.X))
        {
            if (m_shiftDown)
                m_targetOffset.x += 0.25f;
            else
                m_targetOffset.x -= 0.25f;
        }
    }

    // CONTRACT:    CameraState
    public virtual GameObject GetCameraTarget() { return null; }
    protected virtual void UpdateCameraTransform() { }

    public override void OnDrag(Vector2 delta)
    {
        Yaw(delta.x * m_yawSpeed);
        AdjustSeeAngle(delta.y * m_seeAngleSpeed);
    }

    public override void OnScroll(float delta)
    {
        Pitch(delta * m_pitchSpeed);
    }

    public override void OnPress(bool pressed)
    {
        // 给箱子专门加的逻辑
        if (pressed)
        {
            var o = GlobalManager.RaycastByScreenPos("Box");
            if (o != null)
            {
                var box = o.GetComponent<BoxController>();
                if (box != null)
                {
                    box.OpenBox();
                }
            }
        }
    }

    public float yawAngle
    {
        get { return m_cur.yaw.val; }
    }

    void Yaw(float angle)
    {
        m_to.yaw.val += angle;
        m_to.yaw.ClampValue();
    }

    /// <summary>
    /// Scrolling changes the distance value, not an angle.
    /// </summary>
    void Pitch(float delta)
    {
        m_to.distance.val += delta;
        m_to.distance.ClampValue();
    }

    void AdjustSeeAngle(float delta)
    {
        m_to.see.val += delta;
        m_to.see.ClampValue();
    }

    public override void OnDrawGizmos()
    {
        Gizmos.DrawSphere(m_lookat_pos, 0.5f);
    }

}
