/*
 * Sets the Image child's sprite by name and tints it dark gray or plain white to show a grayed or
 * normal state, caching the child once it is found.
 */
using UnityEngine;

// 带遮罩的图片：图片由图集中的 sprite 给出，可以置灰
//
// 子节点:
//   Image  UISprite  图片（遮罩形状由界面给出）
public class XTextureWithMask : XUIBehaviour
{
    static readonly Color GRAY = new Color(0.35f, 0.35f, 0.35f);

    private UISprite m_image;

    private UISprite image
    {
        get
        {
            if (m_image == null)
            {
                m_image = xWidget<UISprite>("Image");
            }
            return m_image;
        }
    }

    public void SetTextureBySpriteName(string spriteName)
    {
        image.SetSpriteName(spriteName);
    }

    public void SetGray(bool b)
    {
        image.color = b ? GRAY : Color.white;
    }
}
