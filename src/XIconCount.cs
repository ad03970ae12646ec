/*
 * Sets the "Icon" sprite and a " X count" label; Clear empties only the label and leaves the
 * sprite.
 */
using UnityEngine;

public class XIconCount : XUIBehaviour
{
	public void SetIconCount(string spriteName, int count)
	{
		this.xWidget<UISprite>("Icon").SetSpriteName(spriteName);
		this.xWidget<UILabel>("Value").text = " X " + count;
	}

	public void Clear()
	{
		this.xWidget<UILabel>("Value").text = string.Empty;
	}
}
