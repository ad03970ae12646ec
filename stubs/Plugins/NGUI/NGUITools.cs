// Stand-in for NGUI's NGUITools (not NGUI): adding children and widgets, depths, activation, destruction, and
// finding parents and cameras.
using UnityEngine;

public static class NGUITools
{
    // a copy of prefab under parent, at local position zero, rotation identity, scale one, named as the prefab
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab, parent.transform);
        go.name = prefab.name;
        Transform t = go.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        return go;
    }

    // a new child object of go, in its layer, carrying a T drawn above every widget under go
    public static T AddWidget<T>(GameObject go) where T : UIWidget
    {
        int depth = CalculateNextDepth(go);
        GameObject child = new GameObject(typeof(T).Name);
        child.layer = go.layer;
        child.transform.SetParent(go.transform, false);
        T widget = child.AddComponent<T>();
        widget.depth = depth;
        return widget;
    }

    // a new sprite child of go showing that sprite of the atlas at its own size (sliced when it has borders)
    public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
    {
        UISpriteData data = atlas != null ? atlas.GetSprite(spriteName) : null;
        UISprite sprite = AddWidget<UISprite>(go);
        sprite.type = data != null && data.hasBorder ? UIBasicSprite.Type.Sliced : UIBasicSprite.Type.Simple;
        sprite.atlas = atlas;
        sprite.spriteName = spriteName;
        sprite.MakePixelPerfect();
        return sprite;
    }

    // one more than the highest depth of the widgets under go (go's own included, inactive ones too); 0 if none
    public static int CalculateNextDepth(GameObject go)
    {
        int depth = -1;
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true)) depth = Mathf.Max(depth, w.depth);
        return depth + 1;
    }

    // Turns a GameObject off and takes it out of its parent at once (so the parent's children are right in the same
    // frame), then destroys it at the end of the frame, as Object.Destroy does with anything else.
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        GameObject go = obj as GameObject;
        if (go != null)
        {
            go.SetActive(false);
            go.transform.SetParent(null, false);
        }
        Object.Destroy(obj);
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    // the first T on go or its parents
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go != null ? FindInParents<T>(go.transform) : null;
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (Transform t = trans; t != null; t = t.parent)
        {
            T c = t.GetComponent<T>();
            if (c != null) return c;
        }
        return null;
    }

    // the first enabled camera that draws that layer
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (Camera cam in Object.FindObjectsOfType<Camera>())
            if (cam.enabled && (cam.cullingMask & mask) != 0) return cam;
        return null;
    }
}
