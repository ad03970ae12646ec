/*
 * Places a static effect at the configured src_pos, facing the way its sender faces when there is
 * a sender. It then allocates the visual under itself and finishes with LaterInit.
 */
using System.Text;
using UnityEngine;

public class SceneFxEffect : FxEffect
{
    public SceneFxEffect() : base() {
    }

    public override void Init(JsonTree ps){
        base.Init(ps);
        gameObject.SetPosition(position);
        if (m_sender != null)
        {
            gameObject.SetOrientation(m_sender.GetOrientation());
        }
        // The visual gets zero position and identity rotation, leaving placement to this object,
        // which was set above.
        m_fx = ResourceObjectPool.instance.Allocate(gameObject, m_prop.GetString("res_path"), Vector3.zero, Quaternion.identity);
        base.LaterInit(ps);
    }

    public Vector3 position 
    {
        get{
            // src_pos must be present, since it is unboxed directly to Vector3.
            return (Vector3)m_prop.GetObject("src_pos");
        }
    }
}
