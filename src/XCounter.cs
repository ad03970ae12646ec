/*
 * Animates the number in the UILabel on the same object from a start value to a target over a
 * duration in seconds, with fixed text before and after. StartCount records the start time and
 * switches to RUN. Update interpolates by elapsed time and stops once the rounded value equals the
 * target.
 */
using UnityEngine;

public class XCounter : MonoBehaviour
{
	private enum STATE
	{
		IDLE,
		RUN,
		OVER
	}

	private string m_before_string = string.Empty;

	private string m_after_string = string.Empty;

	private int m_initValue;

	private int m_targetValue;

	private float m_duration;

	private float m_startTime;

	private UILabel m_label;

	private XCounter.STATE m_state;

	public string before_string
	{
		get
		{
			return this.m_before_string;
		}
		set
		{
			this.m_before_string = value;
		}
	}

	public string after_string
	{
		get
		{
			return this.m_after_string;
		}
		set
		{
			this.m_after_string = value;
		}
	}

	public void StartCount(int initValue, int targetValue, float duration = 1f)
	{
		this.m_initValue = initValue;
		this.m_targetValue = targetValue;
		this.m_duration = duration;
		this.m_startTime = Time.time;
		this.m_label = base.GetComponent<UILabel>();
		this.m_state = XCounter.STATE.RUN;
	}

	private void Update()
	{
		if (this.m_state != XCounter.STATE.RUN)
		{
			return;
		}
		// E.g. counting from 0 to 200 over 2 seconds shows 50 after 0.5 seconds. Clamping holds
		// the value at the target once time runs past the duration.
		float t = (Time.time - this.m_startTime) / this.m_duration;
		t = Mathf.Clamp01(t);
		int value = Mathf.RoundToInt(Mathf.Lerp((float)this.m_initValue, (float)this.m_targetValue, t));
		this.m_label.text = this.before_string + value.ToString() + this.after_string;
		if (value == this.m_targetValue)
		{
			this.m_state = XCounter.STATE.OVER;
		}
	}
}
