/*
 * A money box made of three child models: born, on the ground and open. It opens itself m_keepTime
 * seconds after Init or when clicked. Opening swaps the ground model for the open one, always runs
 * the callback and returns the object to the pool 3 seconds later.
 */
using UnityEngine;

public class MoneyBoxController : BoxController
{
	private	STATE			m_state;
	private GameObject		m_box_born;
	private GameObject		m_box_ground;
	private GameObject		m_box_open;
	private int				m_count;
	private EventDelegate.Callback		m_cb;

	public void Init(int count, EventDelegate.Callback cb)
	{
		m_count = count;
		m_cb = cb;
		
		// Calling OpenBox by name through Invoke depends on the method keeping that name.
		Invoke("OpenBox", m_keepTime);
		m_state = STATE.IDLE;
	}

	protected override void OnStart()
	{
		OnCreateObject();
	}

	void OnCreateObject()
	{
		// These three children must exist. SetActive below would throw if any of them is missing.
		m_box_born = this.gameObject.FindSubObject("money_box_1");
		m_box_ground = this.gameObject.FindSubObject("money_box_2");
		m_box_open = this.gameObject.FindSubObject("money_box_3");
		
		m_box_born.SetActive(true);
		m_box_ground.SetActive(true);
		m_box_open.SetActive(false);

		m_state = STATE.IDLE;
	}

	void OnDestroyObject()
	{
		// A non-null m_box_born shows that OnCreateObject has run, so all three children are set.
		if (m_box_born)
		{
			m_box_born.SetActive(false);
			m_box_ground.SetActive(false);
			m_box_open.SetActive(false);
		}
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

		m_box_open.SetActive(true);
		m_box_ground.SetActive(false);

		// Unlike the other boxes, this callback does not depend on an FCMain state.
		if (null != m_cb)
		{
			m_cb();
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
