/*
 * Sets the render queue on this object's child renderers from a widget's panel on each physics
 * step, so they draw just in front of or just behind that widget.
 */
using UnityEngine;

public class UIFXRenderQueueModifier : MonoBehaviour
{
	public UIWidget m_target;
	public RenderType m_type;
	Renderer[] m_renderers;
	int m_lastQueue;

	void Start()
	{
		m_renderers = GetComponentsInChildren<Renderer>();
	}

	void FixedUpdate()
	{
		int newQueue = 0;
		if (m_target == null)
		{
			newQueue = 3000;
		}
		else
		{
			newQueue = UIMgr.FindMaxRenderQueue(m_target.gameObject);
		}
		
		// Example: a target panel at depth 5 gives 3006 for FRONT and 3004 for BACK; with no
		// target the queue is 3001 or 2999.
		newQueue += (m_type == RenderType.FRONT ? 1 : -1);
		
		if (m_lastQueue != newQueue)
		{
			m_lastQueue = newQueue;
		
			foreach(Renderer r in m_renderers)
			{
				r.material.renderQueue = m_lastQueue;
			}
		}
	}

	public enum RenderType
	{
		FRONT = 0,
		BACK = 1,
	}
}
