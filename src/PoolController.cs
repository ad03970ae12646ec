/*
 * Tags a pooled object with its type, its owning cache and a FREE or IN_USE state, which is
 * asserted on each transfer.
 */
using UnityEngine;

public class PoolController : MonoBehaviour
{
    public enum STATE
    {
        FREE,
        IN_USE,
    };

    public STATE m_state;
	public string m_type;
    private CacheObjectList m_pool = null;
    public STATE state
    {
        get { return m_state; }
    }

    public CacheObjectList pool
    {
        get { return m_pool; }
    }

    public string type
    {
        get { return m_type; }
    }

    public void Init(string type, CacheObjectList cache)
    {
        // A new component starts FREE, the enum's first value, so Init passes exactly once per
        // object.
        GlobalManager.Assert(state == STATE.FREE);
        m_type = type;
        m_pool = cache;
        m_state = STATE.IN_USE;

    }
    public void Reuse()
    {
        GlobalManager.Assert(state == STATE.FREE);
        m_state = STATE.IN_USE;
    }

    public void DelayFree(float delay)
    {
        Invoke("Free", delay);
    }
    public void Free()
    {
        GlobalManager.Assert(state == STATE.IN_USE);
        // The state flips to FREE only after the cache's Free runs, because that method asserts
        // IN_USE.
        pool.Free(gameObject);
        m_state = STATE.FREE;
    }

    void OnDestroy()
    {
    }
}
