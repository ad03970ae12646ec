/*
 * Fills the XViewBox children of the XList on the same object from a list of heroes whenever
 * hero_list is assigned. Slot i gets hero i and its click listener. With showArenaCD it also gets
 * an arena cooldown countdown in minutes and seconds. Slots beyond the list are cleared, and
 * errors are logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class XHeroViewList : XUIBehaviour
{
	private List<JsonTree> m_hero_list = new List<JsonTree>();

	private UIEventCallback m_viewboxCB;

	public bool showTips = true;

	public bool reverseShow;

	public UIEventCallback viewbox_cb
	{
		get
		{
			return this.m_viewboxCB;
		}
		set
		{
			this.m_viewboxCB = value;
		}
	}

	public bool showArenaCD
	{
		get;
		set;
	}

	private XHeroViewList()
	{
		this.showArenaCD = false;
	}

	public List<JsonTree> hero_list
	{
		get
		{
			return this.m_hero_list;
		}
		set
		{
			this.m_hero_list = value;
			// Only assigning the list refreshes the view; changing the returned list in place or
			// changing the flags does not.
			this.UpdateUI();
		}
	}

	private void UpdateUI()
	{
		try
		{
			XList list = base.GetComponent<XList>();
			int count = this.m_hero_list.Count;
			for (int i = 0; i < list.count; i++)
			{
				XViewBox xViewBox;
				if (this.reverseShow)
				{
					// Reversing picks the box, not the hero. With 5 slots and 2 heroes, heroes 0
					// and 1 go to slots 4 and 3, and slots 2 to 0 are cleared.
					xViewBox = list[list.count - i - 1].GetComponent<XViewBox>();
				}
				else
				{
					xViewBox = list[i].GetComponent<XViewBox>();
				}
				xViewBox.showTip = this.showTips;
				if (i < count)
				{
					JsonTree hero = this.m_hero_list[i];
					xViewBox.SetHero(hero);
					if (this.m_viewboxCB != null)
					{
						xViewBox.SetListener(hero, this.m_viewboxCB);
					}
					if (this.showArenaCD)
					{
						int heroCD = GlobalManager.main_actor.GetArenaController().GetHeroCD(hero);
						if (heroCD > 0)
						{
							xViewBox.StartCD(heroCD, XCountdown.MODE.M_S);
						}
						else
						{
							xViewBox.EndCD();
						}
					}
				}
				else
				{
					xViewBox.Clear();
				}
			}
		}
		catch (Exception exception)
		{
			GlobalManager.LogException(exception);
		}
	}
}
