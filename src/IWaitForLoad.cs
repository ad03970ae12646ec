/*
 * Holds the state of an asynchronous load, which subclasses move from UNLOADED through LOADING to
 * LOADED or ERROR. Enumerating an instance waits one frame at a time until loading ends, then
 * yields the instance itself.
 */
using UnityEngine;
using System.Collections;

public class IWaitForLoad
{
	public enum STATE
	{
		UNLOADED = 0,
		LOADING,
		LOADED,
		ERROR
	}
	protected STATE m_state;
	protected string m_error = "ok";

    public IWaitForLoad()
    {

    }
	
	public virtual IEnumerator GetEnumerator()
	{
		while(m_state == STATE.UNLOADED || m_state == STATE.LOADING)
			yield return null;
		yield return this;
	}
	
	public virtual IEnumerator StartLoad()
	{
		yield return 0;
	}

	public virtual float progress
	{
		get
		{
			float progress = 0.0f;
			switch(m_state)
			{
			case STATE.UNLOADED:
				progress = 0.0f;
				break;
			case STATE.LOADING:
				// LOADING reports 0 in this base version.
				break;
			default:
				progress = 1.0f;
				break;
			}
			return progress;
		}
	}

	public virtual string loading_desc
	{
		get
		{
			return System.Enum.GetName(typeof(STATE), m_state);
		}
	}
    public STATE state
    { 
        get
        {
            return m_state;
        }
    }
    public bool isLoadOver
    { 
        get
        {
            // ERROR also counts as over, so check state or error to tell success from failure.
            return m_state == STATE.LOADED || m_state == STATE.ERROR;
        }
    }
    public string error
    { 
        get
        {
            return m_error;
        }
    }
}
