using UnityEngine;

// 战场格子：以场景中的参考点（GridRef）为原点，a 方沿参考点的前方进攻
public class GridManager
{
    static GridManager s_instance = new GridManager();
    public static GridManager instance
    {
        get { return s_instance; }
    }

    private Transform m_ref;

    // 场景加载后重新找参考点
    public void Reset()
    {
        GameObject go = GameObject.Find("GridRef");
        m_ref = go != null ? go.transform : null;
    }

    public Transform GetRefTransform()
    {
        if (m_ref == null)
        {
            Reset();
        }
        return m_ref;
    }

    // 该单位的进攻方向
    public Vector3 GetForwardDirection(GameObject go)
    {
        Vector3 dir = GlobalManager.GetAttackDirection();
        return go.GetPropController().GetString("camp") == "2" ? -dir : dir;
    }
}
