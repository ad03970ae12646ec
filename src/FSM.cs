/*
 * Runs one active state at a time out of a set registered by name, and remembers the previous
 * state so it can be returned to. GotoState asks the current state's CanTransferTo before it ends
 * or pauses that state and starts the new one. ResumeLastState swaps current and previous. Update
 * and OnFrameUpdate reach the current state only while it is in STATE.START. When a state reaches
 * STOP by itself, Update falls back to the default state, if one is set.
 */
using System.Collections.Generic;

// 有限状态机：按名字管理状态，切换时结束（或暂停）当前状态并启动新状态
public class FSM<T> where T : IState
{
    /// <summary>
    /// Keyed by state.name; adding a second state with the same name replaces the first.
    /// </summary>
    private Dictionary<string, T> m_states = new Dictionary<string, T>();
    private T m_current;
    /// <summary>
    /// The state left by the latest switch, paused or ended; it stays null until a second state has
    /// been entered, because the first switch copies a null current.
    /// </summary>
    private T m_last;
    private string m_defaultState;

    public T current
    {
        get { return m_current; }
    }

    public void AddState(T state)
    {
        m_states[state.name] = state;
    }

    public void SetDefaultState(string name)
    {
        m_defaultState = name;
    }

    public bool HaveState(string name)
    {
        return m_states.ContainsKey(name);
    }

    public bool IsCurrentState(string name)
    {
        return m_current != null && m_current.name == name;
    }

    public bool GotoState(string name)
    {
        return GotoState(name, false, false, null);
    }

    // restartSame: 目标即当前状态时重新开始; pauseCurrent: 暂停当前状态以便 ResumeLastState 恢复
    // 没有给参数 (cfg) 时，状态得到一个空的参数表
    public bool GotoState(string name, bool restartSame, bool pauseCurrent, JsonTree cfg)
    {
        // Normalised first, so Restart, CanTransferTo and Start never receive null from this
        // method.
        cfg = cfg ?? new JsonTree();
        T next;
        if (!m_states.TryGetValue(name, out next))
        {
            return false;
        }

        if (m_current != null)
        {
            // Same instance: without restartSame nothing happens and false is returned; with it
            // the state restarts in place and m_last is left unchanged.
            if (ReferenceEquals(m_current, next))
            {
                if (!restartSame)
                {
                    return false;
                }

                m_current.Restart(cfg);
                return true;
            }

            // The current state can veto the switch; it then keeps running and nothing else
            // changes.
            if (!m_current.CanTransferTo(name, cfg))
            {
                return false;
            }

            if (pauseCurrent)
            {
                m_current.Pause();
            }
            else
            {
                m_current.End();
            }
        }

        // On the very first switch m_current is null, so no state is ended or paused and m_last
        // becomes null.
        m_last = m_current;
        m_current = next;
        m_current.Start(cfg);
        return true;
    }

    // 回到上一个状态：暂停的恢复，结束的重新开始
    public void ResumeLastState()
    {
        if (m_last == null)
        {
            return;
        }

        T last = m_last;
        // The state being left is always ended here, never paused, so a later return to it goes
        // through Start, not Resume.
        m_current.End();
        m_last = m_current;
        m_current = last;
        if (m_current.IsPause())
        {
            m_current.Resume();
        }
        else
        {
            // Unlike GotoState, this passes null to Start rather than an empty table.
            m_current.Start(null);
        }
    }

    public void PauseCurrentState()
    {
        if (m_current != null)
        {
            m_current.Pause();
        }
    }

    public void ResumeCurrentState()
    {
        if (m_current != null)
        {
            m_current.Resume();
        }
    }

    public void Update()
    {
        if (m_current == null)
        {
            return;
        }

        // Paused and stopped states get no Update.
        if (m_current.state == IState.STATE.START)
        {
            m_current.Update();
        }

        // 当前状态自行结束后回到默认状态
        if (m_current.state == IState.STATE.STOP && !string.IsNullOrEmpty(m_defaultState))
        {
            // restartSame is true, so a stopped state that is itself the default starts again.
            GotoState(m_defaultState, true, false, null);
        }
    }

    public void OnFrameUpdate()
    {
        if (m_current != null && m_current.state == IState.STATE.START)
        {
            m_current.OnFrameUpdate();
        }
    }
}
