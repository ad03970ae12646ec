/*
 * An item box that opens itself m_keepTime seconds after Init unless it is clicked first. The
 * first open toggles its FCMain and fires the callback, and the object goes back to the pool 3
 * seconds later.
 */
using UnityEngine;

public class ItemBoxController : BoxController
{
	private	STATE			m_state;
	private JsonTree		m_item;
	private EventDelegate.Callback		m_cb;

	public void Init(JsonTree item, EventDelegate.Callback cb)
	{
		m_item = item;
		m_cb = cb;
		m_state = STATE.IDLE;
		
		// If a click opens the box first, the state guard makes this delayed call do nothing.
		Invoke("OpenBox", m_keepTime);
	}

	void OnDestroyObject()
	{
		FCMain fc = this.GetComponent<FCMain>();
		if (null != fc)
		{
			fc.Close();
		}
	}

	/// <summary>
	/// Replaces the callback given to Init. It only matters if called before the box opens.
	/// </summary>
	public void SetOpenBoxCB(EventDelegate.Callback cb)
	{
		m_cb = cb;
	}

	void OnClick()
	{
		OpenBox();
	}

	public override void OpenBox()
	{
		if (m_state == STATE.OPEN)
		{
			return;
		}
		m_state = STATE.OPEN;

		FCMain fc = this.GetComponent<FCMain>();
		if (null != fc)
		{
			if( fc.IsClosed() )
			{
				fc.ToggleOpen();

				// Runs only when the FCMain on this object was closed and has just been toggled
				// open.
				if (null != m_cb)
				{
					m_cb();
				}
			}
		}

		ResourceObjectPool.instance.Free(this.gameObject, 3.0f);
	}
	
	void OnTriggerEnter( Collider col )
	{
	}

	enum STATE
	{
		IDLE = 0,
		OPEN,
	}
}
