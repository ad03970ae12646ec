/*
 * Moves a projectile effect from a source bone or point toward a target, then reports the hit and
 * cleans up. Init reads the config tree, places the object, allocates the visual and picks one of
 * three modes: straight toward a fixed point, straight toward a live bone, or an arc handed to
 * iTween when a fire angle is set. Each frame OnFrameUpdate waits out the delay and steps the
 * chosen mode, optionally adding a sine-based wobble. Reaching the target calls OnHit, which
 * spawns the hit effect and always ends in FlyEnd. FlyEnd sets m_hit and m_state so no further
 * movement runs, fires the on_hit callback and disposes the effect, possibly after a delay.
 */
using SysInt = System.Int32;
using System.Text;
using System.IO;
using UnityEngine;

public class FlyFxEffect : FxEffect
{
    /// <summary>
    /// Chosen once in Init. An angle of 0 gives one of the two LINE modes, depending on whether a
    /// target object was given; any other angle gives SPLINE_LOCK_POS.
    /// </summary>
    protected enum MODE
    {
        LINE_LOCK_POS,
        LINE_LOCK_TARGET,
        SPLINE_LOCK_POS,
    }

    /// <summary>
    /// Plane in which the wobble offset is laid out. XYZ also fills Z with half the sum of the two
    /// offsets, signed by randomDirection1.
    /// </summary>
    protected enum RandomMoveCoordinates
    {
        XY,
        XZ,
        YZ,
        XYZ
    };

    private STATE m_state = STATE.FLY;
    enum STATE
    {
        FLY,
        END,
    }

    protected MODE m_mode;
    private float m_speed = 0.0f;
    private float m_delay = 0.0f; //飞行技能特效的延时时间
    protected Vector3 m_lockedPos;
    protected GameObject m_lockedTarget;
    protected GameObject m_lockedBone;
    private float m_fireAngle;
    /// <summary>
    /// Set once the arc tween has been started, so the tween is issued only once.
    /// </summary>
    private bool m_fired;
    protected CsCallbackFunc m_hit_call_back;
    protected object m_userdata;
    /// <summary>
    /// Compared against a squared distance, so the default 0.01 means the projectile hits within
    /// 0.1 units.
    /// </summary>
    protected float m_minDist = 0.01f;
    /// <summary>
    /// Set by FlyEnd and by subclasses on hit; once true, OnFrameUpdate no longer moves the object.
    /// </summary>
    protected bool m_hit = false;

    // Fly Random Config
    private RandomMoveCoordinates randomMoveCoordinates;
    private float randomMoveRadius;
    private float randomMoveSpeed;
    private float randomRange;
    private float deltaSpeed = 0;
    private float startTime = 0;
    private float randomSpeed = 0;
    private float randomRadiusX = 0;
    private float randomRadiusY = 0;
    private Vector3 smootRandomPos = new Vector3();
    private Vector3 oldSmootRandomPos = new Vector3();
    private Transform tRoot;
    private Transform tTarget;
    private int randomDirection1;
    private int randomDirection2;
    private int randomDirection3;

    /// <summary>
    /// Any exception thrown while reading config or placing the object is logged and routed to
    /// FlyEnd, so the on_hit callback still fires and the object is released.
    /// </summary>
    public override void Init(JsonTree ps)
    {
        try
        {
            base.Init(ps);
            m_hit = false;
            m_hit_call_back = m_prop.GetEventCallback("on_hit");
            m_userdata = m_prop.GetObject("userdata");
            randomMoveRadius = m_prop.GetFloat("fly_random_radius");
            randomMoveSpeed = m_prop.GetFloat("fly_random_speed");
            randomRange = m_prop.GetFloat("fly_random_range");
            randomMoveCoordinates = m_prop.GetEnum<RandomMoveCoordinates>("fly_random_coor");
            InitRandomVariables();
            var src_obj = m_prop.GetObject("src_object") as GameObject;
            string src_bone = m_prop.GetString("src_bone", "Attach_HitPoint");
            if (src_obj != null)
            {
                // The projectile starts at the source's attach bone and takes that bone's
                // transform.
                var hit_point = src_obj.GetAnimationController().CheckFindAttach(src_bone);
                GameObjectEx.SyncTransform(gameObject, hit_point);
            }
            else
            {
                // Without a source object, src_pos must be present, since it is unboxed directly
                // to Vector3.
                Vector3 pos = (Vector3)m_prop.GetObject("src_pos");
                transform.position = pos;
            }

            m_fx = ResourceObjectPool.instance.Allocate(gameObject, m_prop.GetString("res_path"), gameObject.GetPosition(), gameObject.GetOrientation());
            GlobalManager.Assert(m_fx != null, "flyFxEffect allocate fail");

            m_fireAngle = m_prop.GetFloat("angle");
            var target_obj = m_prop.GetObject("target_object") as GameObject;
            string tgt_bone = m_prop.GetString("tgt_bone", "Attach_HitPoint");
            if (target_obj != null)
            {
                m_lockedTarget = target_obj;
                m_lockedBone = target_obj.GetAnimationController().CheckFindAttach(tgt_bone);
                
                if (m_fireAngle == 0.0f)
                {
                    m_mode = MODE.LINE_LOCK_TARGET;
                }
                else
                {
                    m_mode = MODE.SPLINE_LOCK_POS;
                    m_fired = false;
                    // An arc with a target object still aims at a snapshot of the bone's position
                    // taken now, so later movement of the target is not followed.
                    m_lockedPos = m_lockedBone.GetPosition();
                }
            }
            else
            {
                Vector3 tgt_pos = (Vector3)m_prop.GetObject("tgt_pos");
                if (m_fireAngle == 0.0f)
                {
                    m_mode = MODE.LINE_LOCK_POS;
                }
                else
                {
                    m_mode = MODE.SPLINE_LOCK_POS;
                    m_fired = false;
                }

                m_lockedPos = tgt_pos;
                string hit_fx = m_prop.GetString("hit_fx");
                if (!string.IsNullOrEmpty(hit_fx))
                {
                    // A flight aimed at a bare point gives the hit effect no src_object, so the
                    // hit effect's config is required to be a scene effect, which places itself
                    // from src_pos.
                    GlobalManager.Assert(ConfigManager.GetConfig("fx", hit_fx).GetString("type") == "scene", "hit fx id type isnot scene, fxid:" + m_prop.GetString("fx_id"));
                }
            }

            // Speed in units per second, defaulting to 8; in arc mode it is also passed to iTween
            // as the tween speed.
            m_speed = m_prop.GetFloat("speed", 8);
            // Absolute time before which the projectile does not move. For example, fly_delay 0.5
            // at time 10 holds it until 10.5.
            m_delay = m_prop.GetFloat("fly_delay") + GetTime();
            base.LaterInit(ps);
            m_state = STATE.FLY;
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
            FlyEnd();
        }
    }

    /// <summary>
    /// Does not call the base update, so FxEffect's keep_time expiry does not apply here; the
    /// flight ends only through FlyEnd.
    /// </summary>
    protected override void OnFrameUpdate()
    {
        if (IsPaused())
        {
            return;
        }

        if (GetTime() < m_delay)
        {
            return;
        }
        if (m_hit)
        {
            return;
        }
        if (m_state == STATE.END)
        {
            return;
        }
        switch (m_mode)
        {
            case MODE.LINE_LOCK_POS:
                UpdateLockedPos();
                break;
            case MODE.LINE_LOCK_TARGET:
                UpdateLockTarget();
                break;
            case MODE.SPLINE_LOCK_POS:
                UpdateSplineLockedPos();
                break;
        }
    }

    /// <summary>
    /// Chases the bone each frame, so a moving target is followed. A destroyed target ends the
    /// flight without spawning a hit effect.
    /// </summary>
    void UpdateLockTarget()
    {
        if (m_lockedTarget == null)
        {
            FlyEnd();
            return;
        }
        // MoveTowards never overshoots, so the last step lands exactly on the bone when deltaDist
        // exceeds the remaining distance.
        float deltaDist = m_speed * Time.deltaTime;
        var nextPos = Vector3.MoveTowards(transform.position, m_lockedBone.transform.position, deltaDist);
        if (randomMoveRadius > 0)
        {
            nextPos += GetSmootRandomPosDelta();
        }
        gameObject.transform.position = nextPos;
        gameObject.transform.LookAt(m_lockedBone.transform.position);
        var sqrDist = Vector3.SqrMagnitude(transform.position - m_lockedBone.transform.position);
        if (sqrDist < m_minDist)
        {
            OnHit();
        }
    }

    /// <summary>
    /// Same steps as UpdateLockTarget, but aimed at the fixed m_lockedPos.
    /// </summary>
    void UpdateLockedPos()
    {
        float deltaDist = m_speed * Time.deltaTime;
        var nextPos = Vector3.MoveTowards(transform.position, m_lockedPos, deltaDist);
        if (randomMoveRadius > 0)
        {
            nextPos += GetSmootRandomPosDelta();
        }
        gameObject.transform.position = nextPos;
        gameObject.transform.LookAt(m_lockedPos);
        var sqrDist = Vector3.SqrMagnitude(transform.position - m_lockedPos);
        if (sqrDist < m_minDist)
        {
            OnHit();
        }
    }

    void UpdateSplineLockedPos()
    {
        // Runs only on the first active frame; after that iTween drives the motion and this method
        // does nothing.
        if (!m_fired)
        {
            Vector3 dir = m_lockedPos - transform.position;
            Vector3 halfVect = dir / 2.0f;
            // The middle point sits above the halfway point by tan(angle) times half the distance.
            // For example, 45 degrees over 10 units gives a peak 5 units up.
            float h = Mathf.Tan(m_fireAngle * Mathf.Deg2Rad) * halfVect.magnitude;
            Vector3 up = Vector3.up * h;
            Vector3 mid = transform.position + (halfVect + up);
            Vector3[] path = { transform.position, mid, m_lockedPos };
            // iTween calls OnHit by name when the path completes, so that method name must stay as
            // it is.
            iTween.MoveTo(gameObject, iTween.Hash("position", path[2], "path", path, "speed", m_speed, "oncomplete", "OnHit", "orienttopath", true, "easetype", iTween.EaseType.linear));
            m_fired = true;
        }
    }

    /// <summary>
    /// Parents to the bone only in LINE_LOCK_TARGET mode, spawns the configured hit effect at the
    /// current position and optionally creates a corpse. The finally block always runs FlyEnd, even
    /// if one of those steps throws.
    /// </summary>
    protected virtual void OnHit()
    {
        try
        {
            if (m_prop.GetBool("is_attach_after_hit"))
            {
                if (m_mode == MODE.LINE_LOCK_TARGET && m_lockedBone != null)
                {
                    gameObject.SetParent(m_lockedBone);
                }
            }
            string hit_fx = m_prop.GetString("hit_fx");
            if (!string.IsNullOrEmpty(hit_fx))
            {
                // The hit effect is anchored to the target's tgt_bone, the same bone this
                // projectile flew at; m_lockedTarget is null for point targets.
                var fx_prop = JsonTree.Create(
                        "sender", m_sender,
                        "src_pos", transform.position,
                        "fx_id", hit_fx,
                        "src_object", m_lockedTarget,
                        "src_bone", m_prop.GetString("tgt_bone", "Attach_HitPoint")
                        );
                ObjectBuilder.CreateFxEffect(fx_prop);
            }
            if (m_prop.GetBool("is_create_corpse"))
            {
                GlobalManager.instance.currentBattleState.CreateCorpse(gameObject.GetPosition());
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
        finally
        {
            FlyEnd();
        }
    }

    protected virtual void FlyEnd()
    {
        m_state = STATE.END;

        m_hit = true;

        if (m_hit_call_back != null)
        {
            m_hit_call_back(XEvent.Create("on_hit", "userdata", m_userdata));
        }
        else
        {
            Debug.LogWarning("not hit callback , fx id:" + m_prop.GetString("id"));
        }

        // With hit_delay_hidden_time above 0, the object lingers that many seconds before Dispose;
        // m_hit already stops movement meanwhile.
        var delayHiddenTime = m_prop.GetFloat("hit_delay_hidden_time");
        if (delayHiddenTime > 0)
        {
            DelayCall(delayHiddenTime, (XEvent e) => { Dispose(); });
        }
        else
        {
            Dispose();
        }
        
    }

    #region Random
    /// <summary>
    /// Resets the wobble so the first delta starts from zero, then draws per-flight radii and
    /// speed.
    /// </summary>
    private void InitRandomVariables()
    {
        smootRandomPos = default(Vector3);
        oldSmootRandomPos = default(Vector3);
        deltaSpeed = randomMoveSpeed;
        startTime = GetTime ();

        var random = GlobalManager.combatRandom;
        // Each draw lies between one twentieth and a hundred times the configured amount and is
        // then divided by 100. For a radius of 1 the result lies between 0.0005 and 1.
        randomRadiusX = random.Range (randomMoveRadius / 20, randomMoveRadius * 100) / 100;
        randomRadiusY = random.Range (randomMoveRadius / 20, randomMoveRadius * 100) / 100;
        randomSpeed = random.Range (randomMoveSpeed / 20, randomMoveSpeed * 100) / 100;
        // Each sign is 1 or -1 and flips one term of the wobble.
        randomDirection1 = random.Range(0f, 2f) > 1 ? 1 : -1;
        randomDirection2 = random.Range(0f, 2f) > 1 ? 1 : -1;
        randomDirection3 = random.Range(0f, 2f) > 1 ? 1 : -1;
    }

    /// <summary>
    /// The offset depends only on time since InitRandomVariables. X is a sine of elapsed time times
    /// randomSpeed; Y is a sine whose phase also drifts with time and with a second sine driven by
    /// the configured speed.
    /// </summary>
    private void UpdateSmootRandomhPos()
    {
        float randomX = 0, randomY = 0;
        var currentTime = GetTime () - startTime;
        var currentRandomSpeed = currentTime * randomSpeed;
        var currentSpeed = currentTime * deltaSpeed;

        randomX = randomDirection2 * Mathf.Sin(currentRandomSpeed)* randomRadiusX;
        randomY = randomDirection3
            * Mathf.Sin(currentRandomSpeed + (randomDirection1 * Mathf.PI / 2 * currentTime + Mathf.Sin(currentSpeed)))
                    * randomRadiusY;

        if (randomMoveCoordinates == RandomMoveCoordinates.XY)
            smootRandomPos = new Vector3(randomX, randomY, 0);

        if (randomMoveCoordinates == RandomMoveCoordinates.XZ)
            smootRandomPos = new Vector3(randomX, 0, randomY);

        if (randomMoveCoordinates == RandomMoveCoordinates.YZ)
            smootRandomPos = new Vector3(0, randomX, randomY);

        if (randomMoveCoordinates == RandomMoveCoordinates.XYZ)
            smootRandomPos = new Vector3(randomX, randomY, (randomX + randomY) / 2 * randomDirection1);
    }

    /// <summary>
    /// Returns only the change since the last call. Because the previous offset starts at zero, the
    /// deltas added across frames sum to the current offset, so the wobble stays bounded around the
    /// straight path.
    /// </summary>
    private Vector3 GetSmootRandomPosDelta()
    {
        UpdateSmootRandomhPos();

        var delte = smootRandomPos - oldSmootRandomPos;
        oldSmootRandomPos = smootRandomPos;

        return delte;
    }
    #endregion

    /// <summary>
    /// Editor context-menu helper that logs whether the effect is paused.
    /// </summary>
    [ContextMenu("ShowState")]
    void __ShowCurrentState()
    {
        if (IsPaused())
        {
            Debug.Log("pause");
        }
        else
        {
            Debug.Log("Idle");
        }
    }
}
