// Stand-in for NGUI's UIPanel (not NGUI): the group of widgets under it, with an alpha, a depth among panels and,
// when clipping, the region it shows: baseClipRegion (center x, y and size z, w in the panel's space) moved by
// clipOffset. An unclipped panel shows what the camera that draws its layer sees.
using UnityEngine;

public class UIPanel : UIRect
{
    [SerializeField] float m_alpha = 1f;
    [SerializeField] int m_depth;
    [SerializeField] UIDrawCall.Clipping m_clipping = UIDrawCall.Clipping.None;
    [SerializeField] Vector4 m_clipRegion = Vector4.zero;
    [SerializeField] Vector2 m_clipOffset = Vector2.zero;
    [SerializeField] Vector2 m_clipSoftness = new Vector2(4f, 4f);

    public override float alpha
    {
        get { return m_alpha; }
        set { m_alpha = Mathf.Clamp01(value); }
    }

    public int depth { get { return m_depth; } set { m_depth = value; } }

    public UIDrawCall.Clipping clipping { get { return m_clipping; } set { m_clipping = value; } }

    public Vector4 baseClipRegion { get { return m_clipRegion; } set { m_clipRegion = value; } }

    public Vector2 clipOffset { get { return m_clipOffset; } set { m_clipOffset = value; } }

    // the soft edge inside the clip region, on each side
    public Vector2 clipSoftness { get { return m_clipSoftness; } set { m_clipSoftness = value; } }

    // width and height of what the panel shows, in its own space
    public Vector2 GetViewSize()
    {
        Vector3[] corners = LocalCorners();
        return new Vector2(corners[2].x - corners[0].x, corners[2].y - corners[0].y);
    }

    // bottom-left, top-left, top-right, bottom-right of what the panel shows, in world space
    public Vector3[] worldCorners
    {
        get
        {
            Vector3[] corners = LocalCorners();
            for (int i = 0; i < corners.Length; ++i) corners[i] = transform.TransformPoint(corners[i]);
            return corners;
        }
    }

    // bottom-left, top-left, top-right, bottom-right of what the panel shows, in its own space
    internal Vector3[] LocalCorners()
    {
        if (m_clipping != UIDrawCall.Clipping.None)
        {
            float cx = m_clipRegion.x + m_clipOffset.x;
            float cy = m_clipRegion.y + m_clipOffset.y;
            float hw = m_clipRegion.z * 0.5f;
            float hh = m_clipRegion.w * 0.5f;
            return new[] { new Vector3(cx - hw, cy - hh), new Vector3(cx - hw, cy + hh), new Vector3(cx + hw, cy + hh), new Vector3(cx + hw, cy - hh) };
        }
        Vector3[] corners = new Vector3[4];
        Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
        if (cam == null) return corners;
        float distance = Vector3.Dot(transform.position - cam.transform.position, cam.transform.forward);
        corners[0] = cam.ViewportToWorldPoint(new Vector3(0f, 0f, distance));
        corners[1] = cam.ViewportToWorldPoint(new Vector3(0f, 1f, distance));
        corners[2] = cam.ViewportToWorldPoint(new Vector3(1f, 1f, distance));
        corners[3] = cam.ViewportToWorldPoint(new Vector3(1f, 0f, distance));
        for (int i = 0; i < corners.Length; ++i) corners[i] = transform.InverseTransformPoint(corners[i]);
        return corners;
    }

    // the part of the view where content is fully shown (inside the soft edge), in the panel's space
    internal void GetVisibleRect(out Vector2 min, out Vector2 max)
    {
        Vector3[] corners = LocalCorners();
        min = corners[0];
        max = corners[2];
        if (m_clipping == UIDrawCall.Clipping.SoftClip)
        {
            min += m_clipSoftness;
            max -= m_clipSoftness;
        }
    }

    // moves the content by `shift` (in the panel's space) while the clip region stays where it is on screen
    internal void MoveContent(Vector3 shift)
    {
        Transform t = transform;
        t.localPosition += t.localRotation * Vector3.Scale(t.localScale, shift);
        m_clipOffset -= new Vector2(shift.x, shift.y);
    }
}
