// Stand-in for NGUI's UIAtlas and UISpriteData (not NGUI): a texture holding named sprites, each a rectangle of
// pixels measured from the texture's top-left corner, with the borders a sliced sprite keeps.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UISpriteData
{
    public string name;
    public int x;
    public int y;
    public int width;
    public int height;
    public int borderLeft;
    public int borderRight;
    public int borderTop;
    public int borderBottom;

    public bool hasBorder { get { return (borderLeft | borderRight | borderTop | borderBottom) != 0; } }
}

public class UIAtlas : MonoBehaviour
{
    public Texture texture;
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    // the sprite of that name, or null
    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (UISpriteData sprite in spriteList)
            if (sprite.name == name) return sprite;
        return null;
    }
}
