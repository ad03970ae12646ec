using UnityEngine;

// GameObject 的层级与变换辅助
public static class GameObjectEx
{
    // 直接子节点
    public static GameObject FindSubObject(this GameObject go, string name)
    {
        Transform t = go.transform.Find(name);
        return t != null ? t.gameObject : null;
    }

    // 查找或创建子节点
    public static GameObject CheckCreateChildObject(this GameObject go, string name)
    {
        GameObject child = go.FindSubObject(name);
        if (child == null)
        {
            child = new GameObject(name);
            child.SetParent(go, true);
        }
        return child;
    }

    public static void SetParent(this GameObject go, GameObject parent)
    {
        go.SetParent(parent, false);
    }

    // resetLocal: 放在父节点原点（未指定位置时）；否则保持世界坐标
    public static void SetParent(this GameObject go, GameObject parent, bool resetLocal)
    {
        go.transform.SetParent(parent != null ? parent.transform : null, !resetLocal);
        if (resetLocal)
        {
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
        }
    }

    public static Vector3 GetPosition(this GameObject go)
    {
        return go.transform.position;
    }

    public static void SetPosition(this GameObject go, Vector3 pos)
    {
        go.transform.position = pos;
    }

    public static Quaternion GetOrientation(this GameObject go)
    {
        return go.transform.rotation;
    }

    public static void SetOrientation(this GameObject go, Quaternion orient)
    {
        go.transform.rotation = orient;
    }
}
