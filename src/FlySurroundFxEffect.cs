/*
 * Extends the projectile so that, on reaching its target, it orbits the target instead of
 * disappearing. The inherited flight runs until the overridden OnHit fires the hit effect and the
 * callback. OnHit sets m_hit to stop the base movement and switches this class's own state to
 * SURROUND for surround_time seconds. UpdateSurround then rotates the object about the target each
 * frame around a configured axis, and FlyEnd disposes the effect once time runs out or the target
 * bone is gone.
 */
using SysInt = System.Int32;
using System.Text;
using System.IO;
using UnityEngine;

public class FlySurroundFxEffect : FlyFxEffect
{
    float m_surroundOverTime = 0.0f;
    float m_surroundSpeed = 0.0f;

    protected enum SurroundCoordinates
    {
        Y,
        X,
        Z,
        XY
    };

    SurroundCoordinates m_surroundCoor;

    /// <summary>
    /// Separate from the base class's private state; only this copy drives the orbit.
    /// </summary>
    private STATE m_state = STATE.END;
    enum STATE
    {
        FLY,
        SURROUND,
        END,
    }

    /// <summary>
    /// 相当于配置准备组合到effect_template配置上
    ///     "surround_radius": 1,
    ///     "surround_time": 4,
    ///     "surround_speed": 0.1,
    /// </summary>
    public override void Init(JsonTree ps)
    {
        base.Init(ps);
        // Reuses the hit threshold as the orbit start distance. It is compared to a squared
        // distance, so a radius of 4 starts the orbit at 2 units.
        m_minDist = m_prop.GetFloat("surround_radius");
        m_surroundSpeed = m_prop.GetFloat("surround_speed");
        m_surroundCoor = m_prop.GetEnum<SurroundCoordinates>("surround_coor");
        m_state = STATE.FLY;
    }

    protected override void OnFrameUpdate()
    {
        try
        {
            // The base update moves the projectile until m_hit is set and then returns early;
            // after that only the surround branch acts.
            base.OnFrameUpdate();
            if (IsPaused())
            {
                return;
            }
            if (m_state == STATE.SURROUND)
            {
                UpdateSurround();
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
            FlyEnd();
        }
    }

    void UpdateSurround()
    {
        if (GetTime() > m_surroundOverTime)
        {
            FlyEnd();
            return;
        }
        if (m_mode == MODE.LINE_LOCK_TARGET && m_lockedBone == null)
        {
            FlyEnd();
            return;
        }

        // RotateAround turns the object by surround_speed degrees per second about a world axis
        // through targetPosition, keeping its current distance.
        if (m_surroundCoor == SurroundCoordinates.Y)
        {
            transform.RotateAround(targetPosition, Vector3.up, m_surroundSpeed * Time.deltaTime);
        }
        else if (m_surroundCoor == SurroundCoordinates.X)
        {
            transform.RotateAround(targetPosition, Vector3.right, m_surroundSpeed * Time.deltaTime);
        }
        else if (m_surroundCoor == SurroundCoordinates.Z)
        {
            transform.RotateAround(targetPosition, Vector3.forward, m_surroundSpeed * Time.deltaTime);
        }
        else if (m_surroundCoor == SurroundCoordinates.XY)
        {
            // In XY mode the axis lies in the XY plane and turns one radian per second with the
            // remaining time; for example, 0 seconds remaining gives the X axis.
            float time = m_surroundOverTime - GetTime();
            Vector3 axis = new Vector3(Mathf.Cos(time), Mathf.Sin(time));
            transform.RotateAround(targetPosition, axis, m_surroundSpeed * Time.deltaTime);
        }
    }

    protected override void OnHit()
    {
        string hit_fx = m_prop.GetString("hit_fx");
        if (hit_fx != string.Empty)
        {
            var fx_prop = JsonTree.Create(
                "sender", m_sender,
                "src_pos", transform.position,
                "fx_id", hit_fx,
                "src_object", m_lockedTarget,
                "src_bone", m_prop.GetString("tgt_bone", "Attach_HitPoint"));
            ObjectBuilder.CreateFxEffect(fx_prop);
        }

        m_hit = true;
        if (m_hit_call_back != null)
        {
            m_hit_call_back(XEvent.Create("on_hit", "userdata", m_userdata));
        }
        // The orbit end time is set at the hit. Unlike the base OnHit, this method does not
        // dispose the effect.
        m_surroundOverTime = m_prop.GetFloat("surround_time") + GetTime();
        m_state = STATE.SURROUND;
    }

    protected override void FlyEnd()
    {
        m_state = STATE.END;
        // Skips the callback if OnHit already sent it, so on_hit fires only once.
        if (m_hit_call_back != null && !m_hit)
        {
            m_hit_call_back(XEvent.Create("on_hit", "userdata", m_userdata));
        }
        Dispose();
    }

    /// <summary>
    /// The point being orbited: the stored position in point and arc modes, the live bone
    /// otherwise.
    /// </summary>
    private Vector3 targetPosition
    {
        get {
            if (m_mode == MODE.LINE_LOCK_POS || m_mode == MODE.SPLINE_LOCK_POS)
            {
                return m_lockedPos;
            }
            return m_lockedBone.GetPosition();
        }
    }
}
