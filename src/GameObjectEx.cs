/*
 * Extends GameObject with helpers for hierarchy search and creation, reparenting, transform
 * copying and battle queries. Searches go one level deep through Transform.Find, recursively depth
 * first, or segment by segment along a path; the creation helper reuses an existing child before
 * making a new one. The battle queries read the unit's PropController values (hp, type, camp) and
 * GridManager's grid to tell whether a unit is dead, a summon, a tower or on the local side, and
 * which grid lies ahead of it.
 */
using System.Collections.Generic;
using UnityEngine;

// GameObject 的层级与变换辅助
public static class GameObjectEx
{
    // 直接子节点
    public static GameObject FindSubObject(this GameObject go, string name)
    {
        // Transform.Find also accepts a slash path relative to this object, and it finds inactive
        // children.
        Transform t = go.transform.Find(name);
        return t != null ? t.gameObject : null;
    }

    // 子孙节点（深度优先，含未激活的）
    public static GameObject FindSubObjectRecursive(this GameObject go, string name)
    {
        // Each child and then its whole subtree are checked before the next sibling: under A with
        // children B (holding C) and D, a search for C finds it before D is looked at, and the
        // first match in that order wins.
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

    // 按路径查找，每一段在上一段之下递归查找
    public static GameObject FindSubObjectRecursiveByPath(this GameObject go, string path)
    {
        GameObject cur = go;
        foreach (string name in path.Split('/'))
        {
            // Empty segments from leading, trailing or doubled slashes are skipped, so an empty
            // path returns go itself.
            if (name.Length == 0)
            {
                continue;
            }
            // Each segment only has to lie somewhere below the previous match, not directly under
            // it.
            cur = cur.FindSubObjectRecursive(name);
            if (cur == null)
            {
                return null;
            }
        }
        return cur;
    }

    // 显示名为 name 的子节点，隐藏其他子节点，返回显示的子节点
    public static GameObject MutualActivate(this GameObject go, string name)
    {
        GameObject shown = null;
        foreach (GameObject child in go.GetSubObjects())
        {
            // If no child has the name, all children are hidden and null is returned; with
            // duplicate names every match is shown and the last one is returned.
            child.SetActive(child.name == name);
            if (child.name == name)
            {
                shown = child;
            }
        }
        return shown;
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
        // Iterates a copied list; Destroy takes effect only at the end of the frame, so the
        // children are still present until then.
        foreach (GameObject child in go.GetSubObjects())
        {
            Object.Destroy(child);
        }
    }

    public static void SetScale(this GameObject go, Vector3 scale)
    {
        go.transform.localScale = scale;
    }

    public static void SetScale(this GameObject go, float scale)
    {
        go.transform.localScale = Vector3.one * scale;
    }

    // 查找或创建子节点
    public static GameObject CheckCreateChildObject(this GameObject go, string name)
    {
        GameObject child = go.FindSubObject(name);
        if (child == null)
        {
            child = new GameObject(name);
            // A new child is placed at the parent's origin with identity rotation and unit scale.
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
        // worldPositionStays is the inverse of resetLocal: with resetLocal the object is moved to
        // the parent's local origin, otherwise it keeps its world pose; a null parent moves it to
        // the scene root.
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
        // The source's world scale goes into localScale, so the sizes match only when go's parent
        // has unit scale.
        go.transform.localScale = src.transform.lossyScale;
    }

    // 生命值为 0
    public static bool IsDead(this GameObject go)
    {
        // hp at or below 0 counts as dead; the object needs a PropController.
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

    public static bool IsNullOrDead(this GameObject go)
    {
        // The null test runs first, so a null or destroyed object never reaches GetPropController.
        return go == null || go.IsDead();
    }

    // 塔（不动，不放技能）
    public static bool IsTower(this GameObject go)
    {
        return go.GetPropController().GetString("type") == "tower";
    }

    // 本机玩家一方（a 方）的英雄
    public static bool IsMainPlayerHero(this GameObject go)
    {
        BattleState battle = GlobalManager.instance.currentBattleState;
        // Always false outside battle; in battle it compares the unit's camp string with the a
        // side's camp.
        return battle != null && go.GetPropController().GetString("camp") == battle.aPlayerCamp;
    }

    // 身上的脚本都已开始更新
    public static bool IsStarted(this GameObject go)
    {
        // Also true for an object that has no XSmartBehaviour at all.
        foreach (XSmartBehaviour b in go.GetComponents<XSmartBehaviour>())
        {
            if (!b.isStarted)
            {
                return false;
            }
        }
        return true;
    }

    // 水平转向目标
    public static void LookAt(this GameObject go, GameObject target)
    {
        Vector3 pos = target.GetPosition();
        // Flattening the target to the unit's own height keeps the turn horizontal; equal
        // positions are skipped because there is then no direction to look along.
        pos.y = go.GetPosition().y;
        if (pos != go.GetPosition())
        {
            go.transform.LookAt(pos);
        }
    }

    // 前方（进攻方向）第 n 格的中心；那里有人时为 null
    public static Vector3? GetFrontGridPosition(this GameObject go, int n)
    {
        GridManager grid = GridManager.instance;
        int x, z;
        grid.GetGridXZ(go, out x, out z);
        // A positive dot means the unit's forward matches the reference forward, so ahead is z +
        // n; otherwise ahead is z - n. At x 1, z 2 and n 1, a unit facing that way checks the grid
        // at x 1, z 3.
        bool forward = Vector3.Dot(grid.GetForwardDirection(go), grid.GetRefTransform().forward) > 0;
        int gridID = grid.ComposeGridID(x, forward ? z + n : z - n);
        // IsGridFree is given go itself, and any grid it reports as not free gives null.
        if (!grid.IsGridFree(gridID, go))
        {
            return null;
        }
        return grid.GetGridCenter(gridID);
    }

    // 显示在最上层（放主动技能时的特效）
    public static void SetOverlay(this GameObject go, bool overlay)
    {
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
        {
            // Renderer.material makes a per-renderer copy, so shared materials are not changed;
            // 4000 and 3000 are Unity's Overlay and Transparent queue values, and inactive
            // children are included.
            r.material.renderQueue = overlay ? OVERLAY_RENDER_QUEUE : TRANSPARENT_RENDER_QUEUE;
        }
    }

    const int OVERLAY_RENDER_QUEUE = 4000;
    const int TRANSPARENT_RENDER_QUEUE = 3000;
}
