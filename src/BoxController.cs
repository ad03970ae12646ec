/*
 * Base for the box controllers: it holds the 1.5-second delay that subclasses wait before opening
 * on their own, and an OpenBox that does nothing until they override it.
 */
using UnityEngine;

public class BoxController : XObjectBehaviour
{
	protected float			m_keepTime = 1.5f;

	public virtual void OpenBox(){}
}
