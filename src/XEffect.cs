/*
 * Gives every effect its lifecycle. An effect is built from a JSON prop, moves from IDLE to
 * STARTED in Start, can go to PAUSE and back, and ends STOPPED in Stop. Update stops an effect
 * once keep_time has passed; a keep_time of 0 means it lasts until stopped explicitly.
 * XObjectEffect adds the master object and the attacker's stat tables read from the prop. It also
 * shows an optional fx and floating text on start and removes the fx on stop.
 */
using UnityEngine;

public class XEffect : XPauseable
{
    public enum STATE
    {
        IDLE,
        PAUSE,
        STARTED,
        STOPPED
    };

    protected GameObject m_attacker;
    protected string m_belongSkillID;
    protected JsonTree m_prop;
    protected float m_overTime;
    private string m_effectID;
    private string m_effectType;

    public XEffect(JsonTree prop)
    {
        m_prop = prop;
        m_attacker = m_prop.GetObject("sender") as GameObject;
        m_belongSkillID = m_prop.GetString("belong_skill_id");
        m_effectID = m_prop.GetString("effect_id");
        m_effectType = m_prop.GetString("effect_type");

        // level defaults to 1 when absent, so this warns only when a prop sets it to 0.
        if (effect_level == 0) 
        {
            Debug.LogWarning("effect skill level == 0");
        }

        state = STATE.IDLE;
    }

    public GameObject sender
    {
        get { return m_attacker; }
    }

    public string effectID
    {
        get { return m_effectID; }
    }

    public string effectType
    {
        get { return m_effectType; }
    }

    public STATE state 
    { 
        get; 
        private set; 
    }

    public virtual bool Start()
    {
        Init();

        // Absolute expiry time, compared against GetTime in Update.
        m_overTime = GetTime() + keep_time;

        // Starting an effect that is already started is a caller error.
        GlobalManager.Assert(state != STATE.STARTED);
        state = STATE.STARTED;

        return true;
    }

    public virtual void Stop()
    {
        state = STATE.STOPPED;
    }

    public virtual void Update()
    {
        // Updating a stopped effect is a caller error; owners must drop effects once stopped.
        GlobalManager.Assert(state != STATE.STOPPED);

        if (state != STATE.STARTED)
        {
            return;
        }

        float currentTime = GetTime();
        // Strictly later than expiry: keep_time 3 started at time 10 stops on the first Update
        // after 13.
        if (IsNeedSelfDestroy() && currentTime > m_overTime)
        {
            Stop();
        }
    }

    public override bool IsPause()
    {
        return state == STATE.PAUSE;
    }

    /// <summary>
    /// Pauses only when the freeze controller reports the attacker's owning skill as frozen; a
    /// stopped effect is never paused.
    /// </summary>
    public override void Pause()
    {
        if (!IsShouldBePause())
        {
            return;
        }

        base.Pause();
        state = STATE.PAUSE;
    }

    /// <summary>
    /// Only a paused effect resumes, back to STARTED.
    /// </summary>
    public override void Resume()
    {
        if (!IsPause())
        {
            return;
        }

        base.Resume();
        state = STATE.STARTED;
    }

    public int effect_level
    {
        get
        {
            return m_prop.GetInt("level", 1);
        }
    }

    public float keep_time
    {
        get 
        {
            return m_prop.GetFloat("keep_time");
        }
    }

    public bool IsNeedSelfDestroy()
    {
        return keep_time != 0;
    }

    public bool IsShouldBePause()
    {
        if (state == STATE.STOPPED)
        {
            return false;
        }

        return CombatFreezeController.IsShouldBeFreeze(m_attacker, m_belongSkillID);
    }

    public bool mustBeHit
    {
        get 
        { 
            return m_prop.GetBool("must_be_hit");   
        }
    }
}

/// <summary>
/// Holds the attacker snapshot from the prop (naked NCP, effect ECP tables, level, skill prop,
/// camp), which damage and stat subclasses reuse without rereading the attacker.
/// </summary>
public abstract class XObjectEffect : XEffect
{
    protected string m_attackerID;
    protected GameObject m_master;
    protected JsonTree m_attackerNakedNcp;
    protected JsonTree m_attackerEcp;
    protected JsonTree m_attackerEcpPercent;
    protected int m_attackerLevel;
    protected JsonTree m_skillProp;
    protected string m_camp;
    private string m_fxUID = string.Empty;

    public XObjectEffect(JsonTree prop) : base(prop)
    {
        m_master = prop.GetObject("master") as GameObject;
        m_attackerID = prop.GetString("attacker_id");
        m_attackerNakedNcp = prop.GetSubJsonTree("attacker_naked_ncp");
        m_attackerEcp = prop.GetSubJsonTree("effect_ecp");
        m_attackerEcpPercent = prop.GetSubJsonTree("effect_ecp_p");
        m_attackerLevel = prop.GetInt("attacker_level");
        m_skillProp = prop.GetSubJsonTree("skill_prop");
        m_camp = prop.GetString("camp");
    }

    public override bool Start()
    {
        // Subclasses depend on this order: the fx and tip appear only after a successful base
        // Start.
        if (!base.Start())
        {
            return false;
        }

        AddFx();
        FlowTip();

        return true;
    }

    protected virtual void AddFx()
    {
        string fxID = m_prop.GetString("fx_id");
        if (!string.IsNullOrEmpty(fxID))
        {
            // The fx gets the same keep_time as the effect, and its UID is kept so Stop can remove
            // it.
            m_fxUID = m_master.GetAvatarController().AddFX(m_attacker, fxID, m_belongSkillID);
            var fx = m_master.GetAvatarController().GetFx(m_fxUID);
            fx.keep_time = keep_time;
        }
    }

    public override void Stop()
    {
        if (!string.IsNullOrEmpty(m_fxUID))
        {
            m_master.GetAvatarController().RemoveFX(m_fxUID);
        }

        base.Stop();
    }

    /// <summary>
    /// Shows the localized flow_tip text on the master unless not_flow_tip is set or no tip is
    /// configured.
    /// </summary>
    protected virtual void FlowTip()
    {
        bool notFlowTip = m_prop.GetBool("not_flow_tip");
        if (notFlowTip)
        {
            return;
        }

        string flowTip = m_prop.GetString("flow_tip");
        
        if (!string.IsNullOrEmpty(flowTip))
        {
            string color = m_prop.GetString("flow_color");
            m_master.GetAvatarController().FlowText(Localization.Get(flowTip), "flow_buf", color, 24);
        }
    }
}
