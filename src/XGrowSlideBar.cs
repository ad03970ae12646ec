/*
 * Shows a leveling bar: a running total is spread across levels, and growList maps each level to
 * the amount needed to finish it. SetTargetValue sets the total, starting level, cap and table,
 * while AddValue and ReduceValue shift the total. Update either jumps straight to the target or,
 * with anim, eases toward it. Each step turns the total into a fill fraction through
 * GetSlideBarValue, which also tracks the current level, updates the "val/need" label and reports
 * level changes through the callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class XGrowSlideBar : XUIBehaviour
{
	private enum STATE
	{
		START_SLIDE,
		STOP_SLIDE
	}

	private XGrowSlideBar.STATE m_state = XGrowSlideBar.STATE.STOP_SLIDE;

	public float speed = 30f;

	private Dictionary<int, int> m_growList;

	private int m_targetValue;

	private int m_initLevel;

	private int m_maxLevel = int.MaxValue;

	private float m_curValue;

	private int m_curLevel;

	private UISlider m_sliderBar;

	private bool m_anim;

	private UIEventCallback m_levelChangeCb;

	private GameObject m_label;

	private GameObject labelObj
	{
		get
		{
			if (this.m_label != null)
			{
				return this.m_label;
			}
			this.m_label = base.gameObject.FindSubObjectRecursive("Label");
			return this.m_label;
		}
	}

	public int curLevel
	{
		get
		{
			return this.m_curLevel;
		}
	}

	private void Start()
	{
		base.Start();
		this.m_sliderBar = base.gameObject.GetComponentInChildren<UISlider>();
	}

	private void Update()
	{
		if (this.m_state == XGrowSlideBar.STATE.STOP_SLIDE)
		{
			return;
		}
		if (!this.m_anim)
		{
			this.m_curValue = (float)this.m_targetValue;
			this.m_sliderBar.value = this.GetSlideBarValue(this.m_curValue, this.m_initLevel, this.m_maxLevel);
			this.m_state = XGrowSlideBar.STATE.STOP_SLIDE;
			return;
		}
		float current = this.m_curValue;
		float distance = Mathf.Abs(current - (float)this.m_targetValue);
		if (distance <= 0.0001f)
		{
			this.m_state = XGrowSlideBar.STATE.STOP_SLIDE;
			return;
		}
		// With speed 30 at 60 fps, t is 0.5, so each frame closes half the remaining gap; a t of 1
		// or more lands on the target at once.
		float t = this.speed * Time.deltaTime;
		this.m_curValue = Mathf.Lerp(current, (float)this.m_targetValue, t);
		this.m_sliderBar.value = this.GetSlideBarValue(this.m_curValue, this.m_initLevel, this.m_maxLevel);
	}

	private void SetBarInfo(int val, int maxValue)
	{
		this.labelObj.GetComponent<UILabel>().text = val.ToString() + "/" + maxValue.ToString();
	}

	private float GetSlideBarValue(float val, int level, int maxLevel)
	{
		// Walks up from the starting level, subtracting each level's need while the value covers
		// it. E.g. start level 1 with needs {1:100, 2:150} and value 180: 100 goes to level 1,
		// leaving 80 in level 2, so the fill is 80/150.
		for (int i = level; i <= maxLevel; i++)
		{
			int need = this.m_growList[i];
			// level is the loop's running level, so this fires only at the cap. There the value is
			// held at that level's full need and sliding stops, so a full last level reads as full
			// instead of spilling over.
			if (val >= (float)need && level == maxLevel)
			{
				val = (float)need;
				this.m_state = XGrowSlideBar.STATE.STOP_SLIDE;
				break;
			}
			if (val < (float)need)
			{
				break;
			}
			val -= (float)need;
			level++;
		}
		// The callback gets a JsonTree with key "level" whenever the computed level differs from
		// the one stored last time.
		if (this.m_curLevel != level && this.m_levelChangeCb != null)
		{
			this.m_levelChangeCb(JsonTree.Create("level", level));
		}
		this.m_curLevel = level;
		if (this.labelObj != null && this.labelObj.activeSelf)
		{
			this.SetBarInfo((int)val, this.m_growList[level]);
		}
		// growList must hold every level the walk reaches; a missing key throws from the
		// dictionary lookup.
		return val / (float)this.m_growList[level];
	}

	public void SetTargetValue(int val, int level, int maxLevel, Dictionary<int, int> growList)
	{
		this.SetTargetValue(val, level, false, maxLevel, growList);
	}

	public void SetTargetValue(int value, int level, bool anim, int maxLevel, Dictionary<int, int> growList)
	{
		this.m_growList = growList;
		this.m_targetValue = value;
		this.m_initLevel = level;
		this.m_maxLevel = maxLevel;
		this.m_anim = anim;
		this.m_state = XGrowSlideBar.STATE.START_SLIDE;
	}

	public void SetLevelChangeCallback(UIEventCallback cb)
	{
		this.m_levelChangeCb = cb;
	}

	public void AddValue(int value, bool anim)
	{
		this.m_anim = anim;
		this.m_targetValue += value;
		this.m_state = XGrowSlideBar.STATE.START_SLIDE;
	}

	public void ReduceValue(int value, bool anim)
	{
		this.m_anim = anim;
		this.m_targetValue -= value;
		// The target total is floored at zero.
		if (this.m_targetValue < 0)
		{
			this.m_targetValue = 0;
		}
		this.m_state = XGrowSlideBar.STATE.START_SLIDE;
	}

	public void SetTextKey(string text)
	{
		GameObject label = base.gameObject.FindSubObjectRecursive("Label");
		label.SetActive(true);
		label.GetComponent<UILabel>().SetTextKey(text);
	}

	public void SetText(string text)
	{
		GameObject label = base.gameObject.FindSubObjectRecursive("Label");
		label.SetActive(true);
		label.GetComponent<UILabel>().text = text;
	}

	public void SetBarColor(string colorName)
	{
		GameObject foreground = base.gameObject.FindSubObject("Foreground");
		foreground.GetComponent<UISprite>().SetSpriteName("Bar_" + colorName);
	}
}
