/*
 * Animates a UISlider between full and empty over a given number of seconds and fires a finish
 * callback once. It can also show "current/max" text in a child named "BarInfo". StartCountDown
 * resets the bar and sets the target and speed. Update then moves the value each frame until it is
 * within 0.0001 of the target, stops, and invokes the callback from SetOnFinish. BarInfo is hidden
 * in Start, so its text shows only once something activates it, and FormatBarInfoText can replace
 * the default text.
 */
using System;
using UnityEngine;

public class XCountDownSlideBar : XUIBehaviour
{
	private enum STATE
	{
		START_SLIDE,
		STOP_SLIDE
	}

	public delegate string XCountDownTextFormat(int cur, int max);

	private XCountDownSlideBar.STATE m_state = XCountDownSlideBar.STATE.STOP_SLIDE;

	private UISlider m_sliderBar;

	private float m_speed = 1f;

	private float m_targetValue;

	private int m_seconds;

	private GameObject m_barInfo;

	private EventDelegate.Callback m_cb;

	private XCountDownSlideBar.XCountDownTextFormat m_formatCb;

	private UISlider slideBar
	{
		get
		{
			if (this.m_sliderBar == null)
			{
				this.m_sliderBar = base.gameObject.GetComponentInChildren<UISlider>();
			}
			return this.m_sliderBar;
		}
	}

	private void Start()
	{
		base.Start();
		this.m_barInfo = base.gameObject.FindSubObjectRecursive("BarInfo");
		if (this.m_barInfo != null)
		{
			this.m_barInfo.SetActive(false);
		}
	}

	private void Update()
	{
		if (this.m_state == XCountDownSlideBar.STATE.STOP_SLIDE)
		{
			return;
		}
		float slideValue = this.GetSlideValue();
		float distance = Mathf.Abs(this.m_targetValue - slideValue);
		if (distance < 0.0001f)
		{
			this.m_state = XCountDownSlideBar.STATE.STOP_SLIDE;
			if (this.m_cb != null)
			{
				this.m_cb();
			}
			return;
		}
		// Dividing by the remaining distance makes the Lerp move exactly speed·deltaTime in slider
		// units, so the bar moves 1/seconds per second: with seconds 10 and a 0.02 s frame it
		// moves 0.002. When that step exceeds the distance, Lerp clamps t to 1 and lands on the
		// target.
		float t = this.m_speed * Time.deltaTime / distance;
		float newValue = Mathf.Lerp(slideValue, this.m_targetValue, t);
		this.SetSlideValue(newValue);
		if (this.m_barInfo != null && this.m_barInfo.activeSelf)
		{
			if (this.m_formatCb != null)
			{
				// The count is seconds scaled by the bar value, e.g. 30 seconds at value 0.5 shows
				// 15/30.
				this.m_barInfo.GetComponentInChildren<UILabel>().text = this.m_formatCb(Convert.ToInt32((float)this.m_seconds * newValue), this.m_seconds);
			}
			else
			{
				this.m_barInfo.GetComponentInChildren<UILabel>().text = Convert.ToInt32((float)this.m_seconds * newValue) + "/" + this.m_seconds;
			}
		}
	}

	protected virtual void SetSlideValue(float value)
	{
		this.slideBar.value = value;
	}

	protected virtual float GetSlideValue()
	{
		return this.slideBar.value;
	}

	public void StartCountDown(int seconds)
	{
		this.StartCountDown(seconds, true);
	}

	public void StartCountDown(int seconds, bool isCountDown)
	{
		// seconds must be positive, since the speed below is its reciprocal.
		GlobalManager.Assert(seconds > 0);
		if (isCountDown)
		{
			this.SetSlideValue(1f);
			this.m_targetValue = 0f;
		}
		else
		{
			this.SetSlideValue(0f);
			this.m_targetValue = 1f;
		}
		this.m_seconds = seconds;
		this.m_speed = 1f / (float)seconds;
		this.m_state = XCountDownSlideBar.STATE.START_SLIDE;
	}

	public void SetOnFinish(EventDelegate.Callback cb)
	{
		this.m_cb = cb;
	}

	public void FormatBarInfoText(XCountDownSlideBar.XCountDownTextFormat cb)
	{
		this.m_formatCb = cb;
	}
}
