// Stand-in for NGUI's UIWidget (not NGUI): a rectangle of width x height placed on its transform by its pivot, with
// a color (whose alpha is the widget's alpha) and a depth that orders widgets; a box collider can follow its size.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] Color m_color = Color.white;
    [SerializeField] Pivot m_pivot = Pivot.Center;
    [SerializeField] int m_width = 100;
    [SerializeField] int m_height = 100;
    [SerializeField] int m_depth;

    // when set, the BoxCollider on this object follows the widget's size
    public bool autoResizeBoxCollider;

    public Color color { get { return m_color; } set { m_color = value; } }

    public override float alpha
    {
        get { return m_color.a; }
        set { m_color.a = Mathf.Clamp01(value); }
    }

    public Pivot pivot { get { return m_pivot; } set { m_pivot = value; } }

    public int depth { get { return m_depth; } set { m_depth = value; } }

    public virtual int minWidth { get { return 2; } }
    public virtual int minHeight { get { return 2; } }

    public int width
    {
        get { return m_width; }
        set
        {
            m_width = Mathf.Max(value, minWidth);
            if (autoResizeBoxCollider) ResizeCollider();
        }
    }

    public int height
    {
        get { return m_height; }
        set
        {
            m_height = Mathf.Max(value, minHeight);
            if (autoResizeBoxCollider) ResizeCollider();
        }
    }

    public Vector2 localSize { get { return new Vector2(m_width, m_height); } }

    // where the transform sits in the rectangle: x 0 left .. 1 right, y 0 bottom .. 1 top
    public Vector2 pivotOffset
    {
        get
        {
            int column = (int)m_pivot % 3;
            int row = (int)m_pivot / 3;
            return new Vector2(column * 0.5f, 1f - row * 0.5f);
        }
    }

    // bottom-left, top-left, top-right, bottom-right in the widget's own space
    internal Vector3[] LocalCorners()
    {
        Vector2 offset = pivotOffset;
        float x0 = -offset.x * m_width;
        float y0 = -offset.y * m_height;
        float x1 = x0 + m_width;
        float y1 = y0 + m_height;
        return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
    }

    // bottom-left, top-left, top-right, bottom-right in world space
    public Vector3[] worldCorners
    {
        get
        {
            Vector3[] corners = LocalCorners();
            for (int i = 0; i < corners.Length; ++i) corners[i] = transform.TransformPoint(corners[i]);
            return corners;
        }
    }

    // fits the BoxCollider on this object, if any, to the widget's rectangle
    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null) return;
        Vector3[] corners = LocalCorners();
        Vector3 center = (corners[0] + corners[2]) * 0.5f;
        box.center = new Vector3(center.x, center.y, box.center.z);
        box.size = new Vector3(m_width, m_height, box.size.z);
    }
}
