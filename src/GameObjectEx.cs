using System.Collections.Generic;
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

    // 子孙节点（深度优先，含未激活的）
    public static GameObject FindSubObjectRecursive(this GameObject go, string name)
    {
        foreach (Transform child in go.transform)
        {
            if (child.name == name)
            {
                return child.gameObject;
            }
            GameObject found = child.gameObject.FindSubObjectRecursive(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    // 直接子节点
    public static List<GameObject> GetSubObjects(this GameObject go)
    {
        List<GameObject> children = new List<GameObject>();
        foreach (Transform child in go.transform)
        {
            children.Add(child.gameObject);
        }
        return children;
    }

    public static void DestroyAllChildren(this GameObject go)
    {
        foreach (GameObject child in go.GetSubObjects())
        {
            Object.Destroy(child);
        }
    }

    public static void SetScale(this GameObject go, Vector3 scale)
    {
        go.transform.localScale = scale;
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

    // 同步位置、朝向和缩放
    public static void SyncTransform(this GameObject go, GameObject src)
    {
        go.transform.position = src.transform.position;
        go.transform.rotation = src.transform.rotation;
        go.transform.localScale = src.transform.lossyScale;
    }

    // 生命值为 0
    public static bool IsDead(this GameObject go)
    {
        return go.GetPropController().GetInt("hp") <= 0;
    }

    // 召唤出来的怪物
    public static bool IsSummonMonster(this GameObject go)
    {
        return go.GetPropController().GetString("type") == "summon_monster";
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
