// Stand-in for NGUI's UITweener (not NGUI): the base of the tweens. An enabled tween advances each frame by real
// time (Time.unscaledDeltaTime, so a paused game still animates its screens) from 0 to 1 over `duration`, once,
// looping or back and forth, and samples its value; when a Once tween ends it turns itself off and then runs
// onFinished.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    public Style style = Style.Once;
    public float duration = 1f;
    // tweens started by Begin reuse only components of group 0
    public int tweenGroup;

    [NonSerialized] public List<EventDelegate> onFinished = new List<EventDelegate>();

    float m_factor;
    float m_direction = 1f;

    // onFinished then holds only this callback
    public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }

    void Update()
    {
        float step = duration > 0f ? Time.unscaledDeltaTime / duration : 1f;
        m_factor += step * m_direction;
        if (style == Style.Loop)
        {
            if (m_factor > 1f) m_factor -= Mathf.Floor(m_factor);
        }
        else if (style == Style.PingPong)
        {
            if (m_factor > 1f) { m_factor = 2f - m_factor; m_direction = -1f; }
            if (m_factor < 0f) { m_factor = -m_factor; m_direction = 1f; }
            m_factor = Mathf.Clamp01(m_factor);
        }
        if (style == Style.Once && m_factor >= 1f)
        {
            Finish();
            return;
        }
        OnUpdate(m_factor);
    }

    void Finish()
    {
        m_factor = 1f;
        OnUpdate(1f);
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    // sets the tweened value at that point (0..1) of the tween
    protected abstract void OnUpdate(float factor);

    // A tween of go, from its value now, over that duration, once, without finished callbacks yet: a T of go whose
    // tweenGroup is 0 is reused, else a new one is added. Each Begin of a tween type sets `to` after this.
    // A duration of 0 or less ends at once (turned off, without running onFinished).
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = null;
        foreach (T t in go.GetComponents<T>())
        {
            if (t.tweenGroup == 0) { tween = t; break; }
        }
        if (tween == null) tween = go.AddComponent<T>();
        tween.style = Style.Once;
        tween.duration = duration;
        tween.m_factor = 0f;
        tween.m_direction = 1f;
        tween.onFinished.Clear();
        tween.enabled = true;
        return tween;
    }

    // ends a tween whose duration is 0 or less, once its target value is set
    protected static T FinishIfInstant<T>(T tween) where T : UITweener
    {
        if (tween.duration <= 0f)
        {
            tween.m_factor = 1f;
            tween.OnUpdate(1f);
            tween.enabled = false;
        }
        return tween;
    }
}
