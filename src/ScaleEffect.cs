/*
 * ScaleEffect resizes the master's avatar to scale times its size at construction while active,
 * then scales it back to that base on stop, at scale_speed (default 1).
 */
using UnityEngine;

public class ScaleEffect : XObjectEffect
{
	private float m_baseScale;
    private float m_targetScale;
    private float m_speed;
    private string m_uid;

    public ScaleEffect(JsonTree prop) : base(prop)
    {
        m_baseScale = m_master.transform.localScale.x;
        m_targetScale = m_prop.GetFloat("scale") * m_baseScale;
        m_speed = m_prop.GetFloat("scale_speed", 1.0f);
    }

    public override bool Start()
    {
        base.Start();
        m_uid = m_master.GetAvatarController().Scale(m_targetScale, m_speed);
        return true;
    }

    public override void Stop()
    {
        base.Stop();
        m_master.GetAvatarController().CancelScale(m_uid);
		m_master.GetAvatarController().Scale(m_baseScale, m_speed);
    }
}
