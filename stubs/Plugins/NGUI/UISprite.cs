// Stand-in for NGUI's UISprite (not NGUI): a widget showing one named sprite of an atlas.
using UnityEngine;

public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas m_atlas;
    [SerializeField] string m_spriteName;

    public UIAtlas atlas { get { return m_atlas; } set { m_atlas = value; } }

    public string spriteName { get { return m_spriteName; } set { m_spriteName = value; } }

    // the atlas's texture
    public Texture mainTexture { get { return m_atlas != null ? m_atlas.texture : null; } }

    // the atlas's entry for spriteName, or null
    public UISpriteData GetAtlasSprite()
    {
        return m_atlas != null && !string.IsNullOrEmpty(m_spriteName) ? m_atlas.GetSprite(m_spriteName) : null;
    }

    // takes the sprite's own size in pixels
    public void MakePixelPerfect()
    {
        UISpriteData data = GetAtlasSprite();
        if (data == null) return;
        width = data.width;
        height = data.height;
    }
}
