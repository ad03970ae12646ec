/*
 * Extension helpers for NGUI widgets: finding components on descendants by name, wiring click and
 * press callbacks, setting localized text and sprite names, and toggling a GuidePoint child. The
 * Component and UIButton overloads forward to the GameObject versions.
 */
using UnityEngine;

// NGUI 控件的辅助扩展
public static class NGUIEx
{
    // 按名字查找子孙节点上的组件，找不到返回 null
    public static T GetWidget<T>(this GameObject go, string name) where T : Component
    {
        GameObject child = go.FindSubObjectRecursive(name);
        return child != null ? child.GetComponent<T>() : null;
    }

    public static T GetWidget<T>(this Component c, string name) where T : Component
    {
        return c.gameObject.GetWidget<T>(name);
    }

    // 设置（替换）按钮的点击回调
    public static void SetListener(this UIButton btn, EventDelegate.Callback cb)
    {
        // Clearing first makes this replace any earlier onClick delegates instead of adding
        // another one.
        btn.onClick.Clear();
        btn.onClick.Add(new EventDelegate(cb));
    }

    // 任意对象的点击回调
    public static void SetListener(this GameObject go, EventDelegate.Callback cb)
    {
        // Assigning rather than adding replaces any previous click handler, and the clicked object
        // argument is dropped.
        UIEventListener.Get(go).onClick = delegate(GameObject g) { cb(); };
    }

    public static void SetPressListener(this GameObject go, UIEventListener.BoolDelegate cb)
    {
        UIEventListener.Get(go).onPress = cb;
    }

    public static void SetTextKey(this UILabel label, string key)
    {
        label.text = Localization.Get(key);
    }

    public static void SetTextKey(this UIButton btn, string key)
    {
        // Uses the first UILabel found on the button itself or its children.
        btn.GetComponentInChildren<UILabel>().SetTextKey(key);
    }

    public static void SetSpriteName(this UISprite sprite, string spriteName)
    {
        sprite.spriteName = spriteName;
    }

    public static void SetButtonSpriteName(this UIButton btn, string spriteName)
    {
        // The button's own UISprite, if it has one, gets the same name as the normal-state sprite.
        btn.normalSprite = spriteName;
        UISprite sprite = btn.GetComponent<UISprite>();
        if (sprite != null)
        {
            sprite.SetSpriteName(spriteName);
        }
    }

    // 显示/隐藏提示玩家注意的红点（子节点 GuidePoint）
    public static void SetGuidePoint(this GameObject go, bool show)
    {
        // A missing GuidePoint child is ignored.
        GameObject point = go.FindSubObject("GuidePoint");
        if (point != null)
        {
            point.SetActive(show);
        }
    }

    public static void SetGuidePoint(this UIButton btn, bool show)
    {
        btn.gameObject.SetGuidePoint(show);
    }
}
