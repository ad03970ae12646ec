// Stand-in for NGUI's UIBasicSprite (not NGUI): the base of the sprite and texture widgets, with how the image
// fills the rectangle.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled }

    [SerializeField] Type m_type = Type.Simple;

    public Type type { get { return m_type; } set { m_type = value; } }
}
