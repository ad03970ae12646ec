/*
 * Shows a hero box with an icon, a level label and a quality border, each found as a child by name
 * and cached. SetHero takes a config id from the "object" table or a hero JsonTree, sets all three
 * parts and logs any exception. SetIconGray swaps the icon for a separate UITexture child that
 * shows the same atlas region, and Clear hides every part.
 */
using System;
using UnityEngine;

public class XHeroViewBox : XUIBehaviour
{
	private GameObject m_iconGray;

	private GameObject m_icon;

	private GameObject m_level;

	private GameObject m_border;

	private JsonTree m_hero;

	public GameObject icon_gray
	{
		get
		{
			// The cache test uses Unity's object truthiness, so a destroyed child counts as
			// missing and is searched for again.
			if (this.m_iconGray)
			{
				return this.m_iconGray;
			}
			this.m_iconGray = base.gameObject.FindSubObjectRecursive("icon_gray");
			return this.m_iconGray;
		}
	}

	public GameObject icon
	{
		get
		{
			if (this.m_icon)
			{
				return this.m_icon;
			}
			this.m_icon = base.gameObject.FindSubObjectRecursive("Icon");
			return this.m_icon;
		}
	}

	public GameObject border
	{
		get
		{
			if (this.m_border != null)
			{
				return this.m_border;
			}
			this.m_border = base.gameObject.FindSubObjectRecursive("Border");
			return this.m_border;
		}
	}

	public GameObject lbl_level
	{
		get
		{
			if (this.m_level)
			{
				return this.m_level;
			}
			this.m_level = base.gameObject.FindSubObjectRecursive("level");
			return this.m_level;
		}
	}

	private void Start()
	{
	}

	public void SetHero(string heroID)
	{
		JsonTree config = ConfigManager.GetConfig("object", heroID);
		this.SetHero(config);
	}

	public void SetHero(JsonTree heroProp)
	{
		this.m_hero = heroProp;
		try
		{
			this.SetIcon(this.m_hero.GetString("icon"));
			this.lbl_level.SetActive(true);
			this.lbl_level.GetComponent<UILabel>().text = "Lv " + heroProp.GetString("level");
			this.border.SetActive(true);
			this.border.GetComponent<UISprite>().SetSpriteName(XViewBox.GetHeroQualityBorder(MemoryController.GetQualitySN(this.m_hero)));
		}
		catch (Exception exception)
		{
			GlobalManager.LogException(exception);
		}
	}

	public void SetListener(JsonTree userdata, UIEventCallback cb)
	{
	}

	public void SetIcon(string spriteName)
	{
		this.icon.SetActive(true);
		this.icon.GetComponent<UISprite>().SetSpriteName(spriteName);
	}

	public void SetIconGray(bool b)
	{
		if (b)
		{
			UISprite iconSprite = this.icon.GetComponent<UISprite>();
			Texture mainTexture = iconSprite.mainTexture;
			// Without a texture there is no atlas region to copy, so the colored icon stays as it
			// is.
			if (mainTexture == null)
			{
				return;
			}
			UISpriteData atlasSprite = iconSprite.GetAtlasSprite();
			// The sprite's pixel rectangle in the atlas becomes 0–1 texture coordinates, so the
			// gray texture shows only this icon's part of the atlas.
			Rect rect = new Rect((float)atlasSprite.x, (float)atlasSprite.y, (float)atlasSprite.width, (float)atlasSprite.height);
			rect = NGUIMath.ConvertToTexCoords(rect, mainTexture.width, mainTexture.height);
			this.icon.SetActive(false);
			this.icon_gray.SetActive(true);
			this.icon_gray.GetComponent<UITexture>().uvRect = rect;
		}
		else
		{
			this.icon.SetActive(true);
			if (this.icon_gray != null)
			{
				this.icon_gray.SetActive(false);
			}
		}
	}

	public void Clear()
	{
		this.lbl_level.SetActive(false);
		this.border.SetActive(false);
		this.icon.SetActive(false);
		this.icon_gray.SetActive(false);
	}
}
