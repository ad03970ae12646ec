/*
 * Battle follow camera. Each frame it picks the front-most living hero of the player's formation
 * and derives a look-at point on the attack axis from that hero's depth and row. It then orbits
 * the camera around that point using the eased yaw, see and distance values.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraFollowFormationState : CameraFollowState
{
    public CameraFollowFormationState(string name, CameraController ctrl)
        : base(name, ctrl)
    {

    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);

        // Replaces any offset left by an earlier state, shifting the look-at point one unit
        // against the attack direction.
        m_targetOffset = new Vector3(0, 0, -1);
    }

    public override void End()
    {
        base.End();
    }

    /// <summary>
    /// Chooses the hero with the smallest z in the grid reference transform's local space, skipping
    /// null, dead and summoned units; a null result makes UpdateCameraTransform skip the frame.
    /// </summary>
    public override GameObject GetCameraTarget()
    {
        GameObject firstTarget = null;
        GridManager gm = GridManager.instance;
        float dist = float.MaxValue;

        List<GameObject> heroes = GlobalManager.instance.currentBattleState.GetAPlayer().GetFormationController().GetHeros();
        var refTf = gm.GetRefTransform();
        foreach (var h in heroes)
        {
            if (h == null || h.IsDead() || h.IsSummonMonster())
                continue;

            var localP = refTf.InverseTransformPoint(h.transform.position);
            if (localP.z < dist)
            {
                dist = localP.z;
                firstTarget = h;
            }
        }

        return firstTarget;
    }

    protected override void UpdateCameraTransform()
    {
        if (GlobalManager.isQuitting)
            return;

        var forth = GlobalManager.GetAttackDirection();
        var right = GlobalManager.instance.GetRightDirection();
        var up = GlobalManager.instance.GetUpDirection();
        GameObject target = GetCameraTarget();
        if (target == null)
            return;

        Vector3 midOrigin = GlobalManager.instance.GetMidLineOrigin();
        m_targetPos = target.GetPosition();
        // Keeps only the target's offset along the attack axis from the mid-line origin, so
        // sideways hero movement does not move the camera.
        Vector3 deltaPos = forth * Vector3.Dot(forth, m_targetPos - midOrigin);

        // offset器，当前ForthNum, 已及调整过的camera偏移值
        int forthNum = target.GetPropController().GetInt("formation_row");
        // Each formation row adds 1.2 units: row 2 with offset z -1 gives 1.4 along the attack
        // axis.
        Vector3 t1 = forth * (m_targetOffset.z + forthNum*1.2f);
        deltaPos += t1;
        deltaPos += right * m_targetOffset.x;

        // y坐标需要重新计算
        deltaPos.y = GlobalManager.GetHeight(deltaPos.x, deltaPos.z);

        m_targetPos = deltaPos +  midOrigin;

        if (m_lookat_pos == Vector3.zero) {
            m_lookat_pos = m_targetPos;
        } else {
            m_lookat_pos = Vector3.Lerp(m_lookat_pos, m_targetPos, Time.deltaTime * base.m_followSpeed);
        }

        m_cur.distance.val = Mathf.Lerp(m_cur.distance.val, m_to.distance.val, Time.deltaTime * base.m_pitchSpeed);
        m_cur.yaw.val = Mathf.Lerp(m_cur.yaw.val, m_to.yaw.val, Time.deltaTime * base.m_yawSpeed);
        m_cur.see.val = Mathf.Lerp(m_cur.see.val, m_to.see.val, Time.deltaTime * base.m_seeAngleSpeed);

        // Distance grows as yaw leaves zero: with factor 0.5 it is 1x at yaw 0, 1.5x at 90 and 2x
        // at 180. The see angle splits it into an up part (cos) and a right part (sin), which is
        // rotated by yaw about up; at see 60 those are 0.5 and 0.87 of the distance.
        var distance_fixed = m_cur.distance.val * (1 + m_distanceYawFactor * (1 - Mathf.Cos(Mathf.Deg2Rad * m_cur.yaw.val)));
        var d1 = distance_fixed * Mathf.Cos(m_cur.see.val * Mathf.Deg2Rad) * up;
        var d2 = distance_fixed * Mathf.Sin(m_cur.see.val * Mathf.Deg2Rad) * right;
        Quaternion rotation = Quaternion.AngleAxis(m_cur.yaw.val, up);
        d2 = rotation * d2;
        var v = d1 + d2 + m_lookat_pos;
        m_camTransform.position = v;
        m_camTransform.LookAt(m_lookat_pos);
    }
}
