/*
 * Fills a dungeon entry with an icon, a localized name, a star progress bar and a "Perfect" mark,
 * each found as a child by name and cached on first use. SetDungeon looks up the "dungeons" config
 * by id, resets the entry with Clear, then sets the icon and name. Any exception is logged rather
 * than thrown. SetProcess shows the progress bar and shows the perfect mark when every star is
 * earned.
 */
using System;
using UnityEngine;

public class XDungeon : XUIBehaviour
{
	private GameObject m_icon;

	private GameObject m_nameLbl;

	private GameObject m_processBar;

	private GameObject m_xPerfect;

	public GameObject icon
	{
		get
		{
			// Once found, the child is reused; if the search finds nothing, it is repeated on
			// every access.
			if (this.m_icon != null)
			{
				return this.m_icon;
			}
			this.m_icon = base.gameObject.FindSubObjectRecursive("Icon");
			return this.m_icon;
		}
	}

	public GameObject nameLbl
	{
		get
		{
			if (this.m_nameLbl != null)
			{
				return this.m_nameLbl;
			}
			this.m_nameLbl = base.gameObject.FindSubObjectRecursive("Name");
			return this.m_nameLbl;
		}
	}

	public GameObject processBar
	{
		get
		{
			if (this.m_processBar != null)
			{
				return this.m_processBar;
			}
			this.m_processBar = base.gameObject.FindSubObjectRecursive("Process");
			return this.m_processBar;
		}
	}

	public GameObject xPerfect
	{
		get
		{
			if (this.m_xPerfect != null)
			{
				return this.m_xPerfect;
			}
			this.m_xPerfect = base.gameObject.FindSubObject("Perfect");
			return this.m_xPerfect;
		}
	}

	public void SetEnable(bool b)
	{
		base.gameObject.GetComponentInChildren<UIButton>().isEnabled = b;
	}

	public void SetGray(bool b)
	{
		this.icon.GetComponent<XTextureWithMask>().SetGray(b);
	}

	public void Clear()
	{
		this.SetGray(false);
		this.processBar.SetActive(false);
		this.xPerfect.SetActive(false);
		this.SetEnable(true);
	}

	public void SetDungeon(string dungeonID)
	{
		try
		{
			JsonTree config = ConfigManager.GetConfig("dungeons", dungeonID);
			this.SetDungeon(config);
		}
		catch (Exception exception)
		{
			GlobalManager.LogException(exception);
		}
	}

	public void SetDungeon(JsonTree dungeon)
	{
		try
		{
			this.Clear();
			this.icon.SetActive(true);
			this.icon.GetComponent<XTextureWithMask>().SetTextureBySpriteName(dungeon.GetString("icon"));
			this.nameLbl.GetComponent<UILabel>().SetTextKey(dungeon.GetString("name"));
		}
		catch (Exception exception)
		{
			GlobalManager.LogException(exception);
		}
	}

	public void SetListener(JsonTree userdata, UIEventCallback cb)
	{
		// userdata is captured by the closure and passed to cb whenever the button's listener
		// fires.
		base.gameObject.GetComponentInChildren<UIButton>().SetListener(delegate
		{
			cb(userdata);
		});
	}

	public void SetProcess(int curStar, int countStar)
	{
		this.processBar.SetActive(true);
		// E.g. 2 of 3 stars sets the bar to about 0.67 and the text to "2/3"; the perfect mark
		// appears only at 3/3.
		this.processBar.GetComponent<XSmoothSlideBar>().SetTargetValue((float)curStar / (float)countStar);
		this.processBar.GetComponent<XSmoothSlideBar>().SetText(curStar + "/" + countStar);
		if (curStar == countStar)
		{
			this.xPerfect.SetActive(true);
		}
	}
}
