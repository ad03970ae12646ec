// Stand-ins for NGUI's tweens (not NGUI): TweenAlpha, TweenColor, TweenPosition, TweenRotation and TweenScale, each
// moving one value of its object in a straight line from `from` to `to` as its UITweener advances.
using UnityEngine;

// the alpha of the object's UIRect (widget or panel), or of the first one under it
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    UIRect m_rect;

    float value
    {
        get { return Rect() != null ? m_rect.alpha : 1f; }
        set { if (Rect() != null) m_rect.alpha = value; }
    }

    UIRect Rect()
    {
        if (m_rect == null) m_rect = GetComponentInChildren<UIRect>();
        return m_rect;
    }

    protected override void OnUpdate(float factor) { value = Mathf.Lerp(from, to, factor); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = Begin<TweenAlpha>(go, duration);
        tween.from = tween.value;
        tween.to = alpha;
        return FinishIfInstant(tween);
    }
}

// the color of the object's widget, or of the first one under it
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    UIWidget m_widget;

    Color value
    {
        get { return Widget() != null ? m_widget.color : Color.white; }
        set { if (Widget() != null) m_widget.color = value; }
    }

    UIWidget Widget()
    {
        if (m_widget == null) m_widget = GetComponentInChildren<UIWidget>();
        return m_widget;
    }

    protected override void OnUpdate(float factor) { value = Color.Lerp(from, to, factor); }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor tween = Begin<TweenColor>(go, duration);
        tween.from = tween.value;
        tween.to = color;
        return FinishIfInstant(tween);
    }
}

// the object's local position, or its world position when worldSpace
public class TweenPosition : UITweener
{
    public Vector3 from = Vector3.zero;
    public Vector3 to = Vector3.zero;
    public bool worldSpace;

    Vector3 value
    {
        get { return worldSpace ? transform.position : transform.localPosition; }
        set
        {
            if (worldSpace) transform.position = value;
            else transform.localPosition = value;
        }
    }

    protected override void OnUpdate(float factor) { value = Vector3.LerpUnclamped(from, to, factor); }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
    {
        TweenPosition tween = Begin<TweenPosition>(go, duration);
        tween.worldSpace = worldSpace;
        tween.from = tween.value;
        tween.to = pos;
        return FinishIfInstant(tween);
    }
}

// the object's local rotation, `from` and `to` as Euler angles, turning the short way
public class TweenRotation : UITweener
{
    public Vector3 from = Vector3.zero;
    public Vector3 to = Vector3.zero;

    Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }

    protected override void OnUpdate(float factor)
    {
        value = Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), factor);
    }

    public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
    {
        TweenRotation tween = Begin<TweenRotation>(go, duration);
        tween.from = tween.value.eulerAngles;
        tween.to = rot.eulerAngles;
        return FinishIfInstant(tween);
    }
}

// the object's local scale
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor) { value = Vector3.LerpUnclamped(from, to, factor); }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tween = Begin<TweenScale>(go, duration);
        tween.from = tween.value;
        tween.to = scale;
        return FinishIfInstant(tween);
    }
}
