// Stand-in for NGUI's SpringPanel (not NGUI): moves a panel's object toward a target local position a little each
// frame (faster with more strength, in real time), keeping its clip region in place, then calls onFinished.
using System;
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    [NonSerialized] public OnFinished onFinished;

    UIPanel m_panel;

    // starts (or redirects) the spring on go, with no onFinished yet
    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        Transform t = transform;
        Vector3 before = t.localPosition;
        Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Time.unscaledDeltaTime));
        bool arrived = (target - after).sqrMagnitude < 0.0001f;
        if (arrived) after = target;
        Move(after - before);
        if (!arrived) return;
        enabled = false;
        if (onFinished != null) onFinished();
    }

    // moves the object by delta (in its parent's space); a panel's clip region stays where it was
    void Move(Vector3 delta)
    {
        if (m_panel == null) m_panel = GetComponent<UIPanel>();
        Transform t = transform;
        if (m_panel == null)
        {
            t.localPosition += delta;
            return;
        }
        Vector3 local = Quaternion.Inverse(t.localRotation) * delta;
        Vector3 s = t.localScale;
        m_panel.MoveContent(new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z)));
    }

    static float Div(float a, float b) { return b == 0f ? a : a / b; }
}
