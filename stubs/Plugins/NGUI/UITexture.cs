// Stand-in for NGUI's UITexture (not NGUI): a widget showing the part uvRect (0..1) of a texture.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    [SerializeField] Rect m_uvRect = new Rect(0f, 0f, 1f, 1f);

    public Rect uvRect { get { return m_uvRect; } set { m_uvRect = value; } }
}
