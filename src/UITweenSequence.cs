/*
 * Plays a queue of tween configs one after another on this object through a shared UITweenMonitor,
 * then runs the finish callbacks after the last one. Begin restarts from the first config, and
 * each completion advances m_current and starts the next.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITweenSequence : MonoBehaviour
{
	private int m_current;
	
	private List<JsonTree> m_tweeners = new List<JsonTree>();
	
	private UITweenMonitor m_currentTweenMonitor = new UITweenMonitor();
	
	private List<EventDelegate> onFinished = new List<EventDelegate>();

	public void Begin()
	{
		enabled = true;
		
		m_current = 0;
		if (m_tweeners.Count > 0)
		{
			BeginTween(m_tweeners[0]);
		}
	}
	
	private void BeginTween(JsonTree cfg)
	{
		m_currentTweenMonitor.Clear();
		m_currentTweenMonitor.Start(gameObject, cfg, OnTweenFinished);
	}

	public void Clear()
	{
		m_currentTweenMonitor.Clear();
		
		m_tweeners.Clear();
		m_current = 0;
		onFinished.Clear();
	}

	private void OnEnable()
    {
	}

	private void OnDisable()
	{
		// Disabling, including the enabled = false after the last tween, clears the queue and the
		// callbacks, so configs must be added again before the next Begin.
		Clear();
	}

	public void AddTweener(JsonTree tweener)
	{
		m_tweeners.Add(tweener);
	}

	private void OnTweenFinished()
	{
		m_current++;
		// Example: with 3 configs, the third completion makes m_current 3, which is past index 2.
		if (m_current > m_tweeners.Count - 1) //所有动画播放完毕
		{
			if (onFinished != null)
			{
				EventDelegate.Execute(onFinished);
			}
			
			enabled = false;
		}
		else //还有后续动画要播
		{
			// A null entry stops the sequence there, and the finish callbacks do not run.
			if (m_tweeners[m_current] != null)
			{
				BeginTween(m_tweeners[m_current]);
			}
		}
	}

	public void SetOnFinished(EventDelegate.Callback cb)
	{
		onFinished.Clear();
		onFinished.Add(new EventDelegate(cb));
	}
}
