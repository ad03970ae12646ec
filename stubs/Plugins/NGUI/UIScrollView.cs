// Stand-in for NGUI's UIScrollView (not NGUI): the content under a clipping panel, scrolled by moving the panel's
// object while its clip region stays in place. There is no dragging here; ResetPosition and SetGameObjectOnView
// scroll it.
using System;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }

    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public float momentumAmount = 35f;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;
    [NonSerialized] public OnDragNotification onDragFinished;

    UIPanel m_panel;
    Vector3 m_momentum = Vector3.zero;

    public UIPanel panel
    {
        get
        {
            if (m_panel == null) m_panel = GetComponent<UIPanel>();
            return m_panel;
        }
    }

    public bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; } }
    public bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted; } }

    public Vector3 currentMomentum { get { return m_momentum; } set { m_momentum = value; } }

    // the box around the active widgets of the content, in the panel's space
    public Bounds bounds { get { return ContentBounds(gameObject, true); } }

    // scrolls back to the start: the content's left edge and top edge at those of the view
    public void ResetPosition()
    {
        if (panel == null) return;
        StopSpring();
        m_momentum = Vector3.zero;
        Bounds b = bounds;
        Vector2 min, max;
        panel.GetVisibleRect(out min, out max);
        Vector3 shift = Vector3.zero;
        if (canMoveHorizontally) shift.x = min.x - b.min.x;
        if (canMoveVertically) shift.y = max.y - b.max.y;
        panel.MoveContent(shift);
    }

    // scrolls as little as needed for go to lie inside the view (left / top edge first when it is larger than the
    // view): at once when instant, else springing there over the next frames
    public void SetGameObjectOnView(GameObject go, bool instant = false)
    {
        if (go == null || panel == null) return;
        Bounds b = ContentBounds(go, false);
        Vector2 min, max;
        panel.GetVisibleRect(out min, out max);
        Vector3 shift = Vector3.zero;
        if (canMoveHorizontally) shift.x = Fit(b.min.x, b.max.x, min.x, max.x, true);
        if (canMoveVertically) shift.y = Fit(b.min.y, b.max.y, min.y, max.y, false);
        m_momentum = Vector3.zero;
        if (instant)
        {
            StopSpring();
            panel.MoveContent(shift);
            return;
        }
        Transform t = panel.transform;
        SpringPanel.Begin(panel.gameObject, t.localPosition + t.localRotation * Vector3.Scale(t.localScale, shift), 8f);
    }

    // how far to move content spanning lo..hi so that it lies in viewLo..viewHi
    static float Fit(float lo, float hi, float viewLo, float viewHi, bool lowEdgeFirst)
    {
        if (hi - lo > viewHi - viewLo) return lowEdgeFirst ? viewLo - lo : viewHi - hi;
        if (lo < viewLo) return viewLo - lo;
        if (hi > viewHi) return viewHi - hi;
        return 0f;
    }

    void StopSpring()
    {
        SpringPanel sp = panel.GetComponent<SpringPanel>();
        if (sp != null) sp.enabled = false;
    }

    // the box around go's active widgets (or its position when it has none), in the panel's space
    Bounds ContentBounds(GameObject go, bool childrenOnly)
    {
        Transform panelTransform = panel.transform;
        bool any = false;
        Bounds b = new Bounds(panelTransform.InverseTransformPoint(go.transform.position), Vector3.zero);
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>())
        {
            if (childrenOnly && w.gameObject == go) continue;
            foreach (Vector3 corner in w.worldCorners)
            {
                Vector3 p = panelTransform.InverseTransformPoint(corner);
                if (!any) b = new Bounds(p, Vector3.zero);
                else b.Encapsulate(p);
                any = true;
            }
        }
        return b;
    }
}
