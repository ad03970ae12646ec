/*
 * Flies a spawned box to a random point near "BoxSpawnPointEnd" and opens it, either when the
 * flight ends (if auto-open is set) or when it is clicked. Opening toggles the child FCMain once,
 * reports the box through the callback, and returns the object to the pool after 3 seconds.
 */
using UnityEngine;

public class ExploreBoxController : BoxController
{
	private	STATE			m_state;
	private bool			m_isAutoOpen;
	private CsCallbackFunc	m_cb;

	public void Init(bool isAutoOpen, CsCallbackFunc cb)
	{
		m_isAutoOpen = isAutoOpen;
		m_cb = cb;
		m_state = STATE.IDLE;

		Vector3 to = GameObject.Find("BoxSpawnPointEnd").GetPosition();
		// The landing point is moved by a random amount in [-4, 4] along z so that several boxes
		// do not land on the same spot.
		to.z += GetEndPosZOffset();
		
		// iTween calls OnFlyFinish by name when the move ends. Renaming that method breaks
		// auto-open.
		iTween.MoveTo( this.gameObject, iTween.Hash("position", to, "speed", 20.0f, "oncomplete", "OnFlyFinish",
		                                            "orienttopath", false, "easetype", iTween.EaseType.linear));
	}

	void OnDestroyObject()
	{
		// Closing FCMain here leaves it in the closed state that OpenBox checks for when the
		// object is used again.
		FCMain fc = GetComponentInChildren<FCMain>();
		if (null != fc)
		{
			fc.Close();
		}
	}

	void OnFlyFinish()
	{
		if (m_isAutoOpen)
		{
			OpenBox();
		}
	}

	void OnClick()
	{
		OpenBox();
	}

	public override void OpenBox()
	{
		// The state guard makes a second click, or a click after auto-open, do nothing.
		if (m_state == STATE.OPEN)
		{
			return;
		}
		m_state = STATE.OPEN;
		
		FCMain fc = GetComponentInChildren<FCMain>();
		if (null != fc)
		{
			if( fc.IsClosed() )
			{
				fc.ToggleOpen();

				// The callback fires only when FCMain was found closed and was toggled open.
				if (null != m_cb)
				{
					m_cb(XEvent.Create("exploreBox", "box", this.gameObject));
				}

			}
			else
			{
				UnityEngine.Debug.Log("not close");
			}
		}

		// The object is freed even when no FCMain exists.
		ResourceObjectPool.instance.Free(this.gameObject, 3.0f);
	}
	
	void OnTriggerEnter( Collider col )
	{
	}

	private static float GetEndPosZOffset()
	{
		return GlobalManager.GetRandomRange(-4f, 4f);
	}

	enum STATE
	{
		IDLE = 0,
		OPEN,
	}
}
