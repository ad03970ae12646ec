/*
 * Follow camera aimed at the single object passed as the config's "target", using the same orbit
 * placement as the formation camera but without a row offset. When the eased look-at point first
 * comes close to the target point, it calls the on_complete callback once per Start.
 */
using UnityEngine;

public class CameraFollowObjectState : CameraFollowState
{
    GameObject m_go;
    bool m_triggered;

    public CameraFollowObjectState(string name, CameraController ctrl)
        : base(name, ctrl)
    {

    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        m_triggered = false;
        // Slower look-at easing than the 2.0 default.
        m_followSpeed = 1.5f;

        m_go = cfg.GetObject("target") as GameObject;
    }

    public override GameObject GetCameraTarget()
    {
        return m_go;
    }

    protected override void UpdateCameraTransform()
    {
        var forth = GlobalManager.GetAttackDirection();
        var right = GlobalManager.instance.GetRightDirection();
        var up = GlobalManager.instance.GetUpDirection();
        GameObject target = GetCameraTarget();
        if (target == null)
            return;

        Vector3 midOrigin = GlobalManager.instance.GetMidLineOrigin();
        m_targetPos = target.GetPosition();
        Vector3 deltaPos = forth * Vector3.Dot(forth, m_targetPos - midOrigin);

        Vector3 t1 = forth * (m_targetOffset.z);
        deltaPos += t1;
        deltaPos += right * m_targetOffset.x;

        // y坐标需要重新计算
        deltaPos.y = GlobalManager.GetHeight(deltaPos.x, deltaPos.z);

        m_targetPos = deltaPos + midOrigin;

        if (m_lookat_pos == Vector3.zero) {
            m_lookat_pos = m_targetPos;
        } else {
            m_lookat_pos = Vector3.Lerp(m_lookat_pos, m_targetPos, Time.deltaTime * base.m_followSpeed);
        }

        m_cur.distance.val = Mathf.Lerp(m_cur.distance.val, m_to.distance.val, Time.deltaTime * base.m_pitchSpeed);
        m_cur.yaw.val = Mathf.Lerp(m_cur.yaw.val, m_to.yaw.val, Time.deltaTime * base.m_yawSpeed);
        m_cur.see.val = Mathf.Lerp(m_cur.see.val, m_to.see.val, Time.deltaTime * base.m_seeAngleSpeed);

        var distance_fixed = m_cur.distance * (1 + m_distanceYawFactor * (1 - Mathf.Cos(Mathf.Deg2Rad * m_cur.yaw)));
        var d1 = distance_fixed * Mathf.Cos(m_cur.see.val * Mathf.Deg2Rad) * up;
        var d2 = distance_fixed * Mathf.Sin(m_cur.see.val * Mathf.Deg2Rad) * right;
        Quaternion rotation = Quaternion.AngleAxis(m_cur.yaw.val, up);
        d2 = rotation * d2;
        var v = d1 + d2 + m_lookat_pos;

        m_camTransform.position = v;
        m_camTransform.LookAt(m_lookat_pos);

        if (!m_triggered)
        {
            // A squared threshold of 0.05 means within about 0.22 units; the lerp easing only
            // approaches the target, so a tolerance is needed for the callback to fire at all.
            if ((m_lookat_pos - m_targetPos).sqrMagnitude < 0.05f)
            {
                m_triggered = true;
                if (complete_handler != null)
                    complete_handler(XEvent.Empty);
            }
        }
    }

    /// <summary>
    /// Looked up from the state parameters on every access; a null result skips the call.
    /// </summary>
    CsCallbackFunc complete_handler
    {
        get { return state_ps.GetEventCallback("on_complete"); }
    }
}
