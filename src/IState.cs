/*
 * Base class for named states with a stop/start/pause lifecycle. Start stores the config, End
 * frees it when it carries "auto_free", and Pause and Resume reach the base class only on an
 * actual change. Transition and composition queries default to allowing any transition and no
 * composition. IStateWithCoroutine lets a state run coroutines on its owner behaviour.
 */
using UnityEngine;

public abstract class IState : XPauseable
{
    public IState()
    {
        state = STATE.STOP;
    }

    public enum STATE
    {
        STOP,
        START,
        PAUSE
    }

    public STATE state
    {
        get;
        private set;
    }

    private string m_name;
    public string name
    { 
        get
        {
            return m_name;
        }
        set
        {
            m_name = value;
        }
    }

    protected JsonTree m_statePs;
    protected JsonTree state_ps
    {
        get
        {
            return m_statePs;
        }
    }

    public virtual void Start(JsonTree cfg)
    {
		// Init runs before the state is marked started and before the new config is stored.
		Init ();

        state = STATE.START;
        m_statePs = cfg;
    }

    /// <summary>
    /// Ends first so the old config can be freed before the new one is stored.
    /// </summary>
    public virtual void Restart(JsonTree cfg)
    {
        End();
        Start(cfg);
    }

    public virtual void End()
    {
        state = STATE.STOP;

        if (null != m_statePs)
        {
            // The config is released only when it asks for it with auto_free; otherwise the
            // reference stays.
            if (m_statePs.GetBool("auto_free"))
            {
                JsonTree.FreeJsonTree(m_statePs);
                m_statePs = null;
            }
        }
    }

    public override void Pause()
    {
        // Repeated pauses are ignored, so base.Pause is not called twice.
        if(IsPause())
            return;
        
        base.Pause();
        state = STATE.PAUSE;
    }

    public override void Resume()
    {
        if(!IsPause())
            return;

        base.Resume();
        state = STATE.START;
    }

    public override bool IsPause()
    {
        return state == STATE.PAUSE;
    }

    public virtual void Update()
    {
    }

    public virtual void OnFrameUpdate()
    {
    }


    // 是否可以转到指定状态
    public virtual bool CanTransferTo(string new_state, JsonTree ps)
    {
        return true;
    }

    // 是否可以作为指定状态的复合状态
    public virtual bool CanComposite(string new_state, JsonTree ps)
    {
        return false;
    }

    // 添加可复合状态
    public virtual void AddCompatibleState(JsonTree cfg) {}

    // 移除可复合状态
    public virtual void RemoveCompatibleState(string name) {}

    public virtual string desc
    {
        get
        {
            return m_name;
        }
    }

    public virtual void OnEvent(JsonTree e)
    {        
    }

    public virtual void OnDrawGizmos() {}
}
public class IStateWithCoroutine : IState
{
    protected XSmartBehaviour m_owner;

    public IStateWithCoroutine(XSmartBehaviour owner)
    {
        m_owner = owner;
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
    }

    /// <summary>
    /// Requires an owner; the coroutine runs on the owner behaviour.
    /// </summary>
    protected Coroutine StartCoroutine(CoRoutineDelegate cb)
    {
        GlobalManager.Assert(null != m_owner);
        return m_owner.StartCoroutine(cb());
    }
}
