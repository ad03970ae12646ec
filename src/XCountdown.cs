/*
 * Shows a countdown in the UILabel on the same object, formatted by MODE with optional text before
 * and after. StartCountdown sets the remaining seconds and a one-second interval. The inherited
 * smart-update loop then calls SmartUpdate, which counts down by one and, when flash is set,
 * flashes the label red from five seconds left. At zero it stops and invokes the callback once.
 * StopCountDown clears the callback and the surrounding text.
 */
using UnityEngine;

public class XCountdown : XUIBehaviour
{
	public enum MODE
	{
		H_M_S,
		M_S,
		H_M
	}

	private enum STATE
	{
		RUN,
		OVER
	}

	private XCountdown.STATE m_state = XCountdown.STATE.OVER;

	private XCountdown.MODE m_mode;

	private int m_remainingSeconds;

	private TweenColor m_lblTweenColor;

	private UILabel m_label;

	private EventDelegate.Callback m_cb;

	public string before_string
	{
		get;
		set;
	}

	public string after_string
	{
		get;
		set;
	}

	public bool flash
	{
		get;
		set;
	}

	private void Start()
	{
		this.StartSmartUpdate();
	}

	public void StartCountdown(int seconds, XCountdown.MODE mode, EventDelegate.Callback cb)
	{
		this.m_remainingSeconds = seconds;
		this.m_mode = mode;
		// m_waitInterval is inherited; it is set to 1 here to match GetRemainingSeconds taking one
		// second off per SmartUpdate call.
		this.m_waitInterval = 1f;
		this.m_cb = cb;
		this.m_label = base.GetComponent<UILabel>();
		this.m_label.text = this.GetTimeString();
		this.m_label.color = Color.white;
		this.FlashLabel(false);
		this.m_state = XCountdown.STATE.RUN;
	}

	public void StartCountdown(int seconds, XCountdown.MODE mode)
	{
		this.StartCountdown(seconds, mode, null);
	}

	public void StopCountDown()
	{
		this.m_cb = null;
		this.before_string = string.Empty;
		this.after_string = string.Empty;
		this.FlashLabel(false);
		this.m_state = XCountdown.STATE.OVER;
	}

	protected override void SmartUpdate()
	{
		if (this.m_state == XCountdown.STATE.OVER)
		{
			return;
		}
		base.SmartUpdate();
		if (this.m_label == null)
		{
			this.m_label = base.GetComponent<UILabel>();
		}
		int remainingSeconds = this.GetRemainingSeconds();
		// Testing for exactly 5 starts the flash once, on the tick that reaches five, rather than
		// restarting it every tick.
		if (this.flash && remainingSeconds == 5)
		{
			this.FlashLabel(true);
		}
		if (remainingSeconds == 0)
		{
			this.m_state = XCountdown.STATE.OVER;
			if (this.m_cb != null)
			{
				// The callback is copied and the field cleared before the call, so a callback that
				// starts a new countdown keeps the new callback it set.
				EventDelegate.Callback cb = this.m_cb;
				this.m_cb = null;
				cb();
			}
		}
		// The label is refreshed even on the final tick, so it ends showing zero.
		this.m_label.text = this.GetTimeString();
	}

	protected virtual int GetRemainingSeconds()
	{
		// Stops decrementing at zero, so repeated calls after the end keep returning 0.
		if (this.m_remainingSeconds > 0)
		{
			this.m_remainingSeconds--;
		}
		return this.m_remainingSeconds;
	}

	protected void FlashLabel(bool b)
	{
		if (b)
		{
			if (this.m_lblTweenColor == null)
			{
				this.m_lblTweenColor = this.m_label.gameObject.CheckAddComponent<TweenColor>();
				this.m_lblTweenColor.enabled = false;
			}
			this.m_lblTweenColor.enabled = true;
			TweenColor tweenColor = TweenColor.Begin(this.m_label.gameObject, 0.5f, Color.red);
			tweenColor.style = UITweener.Style.PingPong;
		}
		else if (this.m_lblTweenColor != null)
		{
			this.m_lblTweenColor.enabled = false;
		}
	}

	private string GetTimeString()
	{
		int hours;
		int minutes;
		int seconds;
		XCountdown.GetTimeComponents(this.m_remainingSeconds, out hours, out minutes, out seconds);
		string result = string.Empty;
		switch (this.m_mode)
		{
		case XCountdown.MODE.H_M_S:
			result = string.Format(this.before_string + "{0:D2}:{1:D2}:{2:D2}" + this.after_string, hours, minutes, seconds);
			break;
		case XCountdown.MODE.M_S:
			result = string.Format(this.before_string + "{0:D2}:{1:D2}" + this.after_string, minutes, seconds);
			break;
		case XCountdown.MODE.H_M:
			result = string.Format(this.before_string + "{0:D2}:{1:D2}" + this.after_string, hours, minutes);
			break;
		}
		return result;
	}

	/// <summary>
	/// Splits seconds by division and remainder, e.g. 3725 gives 1 hour, 2 minutes, 5 seconds. In
	/// M_S mode the hours are dropped, so 3725 shows 02:05.
	/// </summary>
	public static void GetTimeComponents(int seconds, out int hours, out int mins, out int secs)
	{
		hours = seconds / 3600;
		int rest = seconds % 3600;
		mins = rest / 60;
		secs = rest % 60;
	}
}
