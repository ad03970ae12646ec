/*
 * Starts one or more NGUI tweens on a GameObject from a JSON config and calls a single callback
 * once all of them have finished. Start first clears any previous run. It then builds tweens from
 * each entry under "value" when the type is "group", or from the config itself otherwise.
 * __BeginTweener maps the type string to a position, alpha, scale or rotation tween. Each enabled
 * tween reports to OnTweenFinished, which fires the callback only once no tween in the list is
 * still enabled.
 */
using UnityEngine; // Vector3
using System.Collections.Generic;

public class UITweenMonitor
{
	private GameObject	m_gameObject;
	
	private List<UITweener> m_tweenList = new List<UITweener>();
	
	private EventDelegate.Callback m_cb;
	
	public GameObject gameObject
	{
		get { return m_gameObject; }
	}

	public void Start(GameObject gameObject, JsonTree cfg, EventDelegate.Callback cb)
	{
		Clear();
		
		m_gameObject = gameObject;
		m_cb = cb;
		
		string type = cfg.GetString("type");
		switch(type)
		{
		case "group":
		{
			var elements = cfg.GetObject("value") as JsonTree;
			foreach(var pair in elements)
			{
				var element = pair.Value as JsonTree;
				UITweener tweener = __BeginTweener(element);
				if (tweener != null)
				{
					m_tweenList.Add(tweener);
				}
			}
		}
			break;
			
		default:
			{
				UITweener tweener = __BeginTweener(cfg);
				if (tweener != null)
				{
					m_tweenList.Add(tweener);
				}
			}
			break;
		}

		// When no tween starts enabled, as with an empty group or only unknown types, no finish
		// event will ever come, so the callback runs at once.
		bool doneImmediately = true;
		
		foreach(var tween in m_tweenList)
		{
			if (tween.enabled == true)
			{
				tween.SetOnFinished(OnTweenFinished);
				doneImmediately = false;
			}
		}

		if (doneImmediately == true)
		{
			if (m_cb != null)
			{
				m_cb();
			}
		}
	}

	private UITweener __BeginTweener(JsonTree cfg)
	{
		UITweener tweener = null;
		string type = cfg.GetString("type");
		switch(type)
		{
		case "position":
			tweener = TweenPosition.Begin(
				m_gameObject,
				cfg.GetFloat("duration"),
				(Vector3)cfg.GetObject("position"),
				cfg.GetBool("world_space", false));
			break;
			
		case "alpha":
			tweener = TweenAlpha.Begin(
				m_gameObject,
				cfg.GetFloat("duration"),
				cfg.GetFloat("alpha"));
			break;
			
		case "scale":
			tweener = TweenScale.Begin(
				m_gameObject,
				cfg.GetFloat("duration"),
				(Vector3)cfg.GetObject("scale"));
			break;
			
		case "rot":
			tweener = TweenRotation.Begin(
				m_gameObject,
				cfg.GetFloat("duration"),
				(Quaternion)cfg.GetObject("rot"));
			break;
		}
		
		if (tweener != null)
		{
			tweener.tweenGroup = 1;
		}
		
		return tweener;
	}

	public void Clear()
	{
		foreach(var tween in m_tweenList)
		{
			// Destroys the tweener components gathered by the last Start before the list is
			// emptied.
			Object.Destroy(tween);
		}
		
		m_tweenList.Clear();
		m_gameObject = null;
		// With the callback cleared, a finish that arrives late calls nothing, because
		// OnTweenFinished checks for null.
		m_cb = null;
	}

	private bool IsAllFinished()
	{
		foreach(var tweener in m_tweenList)
		{
			if (tweener.enabled)
			{
				return false;
			}
		}
		
		return true;
	}

	private void OnTweenFinished()
	{
		if (IsAllFinished() && m_cb != null)
		{
			m_cb();
		}
	}
}
