/*
 * Lists the nations of one mainland in pages so the player can pick one, carrying a callback
 * along. OnShow stores the page size, the mainland id, its config and the "cb" callback; UpdateUI
 * then fills the header and builds the page tabs. Selecting a tab limits UpdateNationList to one
 * zero-based range of the list. Open nations show icon, border, king name or a fallback text, the
 * growth name from nation_grow at the nation's level, power and a 1-based number; nations that are
 * not open are hidden. Confirming a nation saves both ids in PlayerPrefs, closes this screen and
 * runs the callback, while Back reopens the mainland screen with the same callback.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UISelectNation : XUI 
{
	private JsonTree m_mainlandCfg;
	private string m_mainlandID;
	private int m_nationEachPageCount;
	/// <summary>
	/// Callback from the show parameters. It runs after a confirmed choice and is handed back to
	/// UISelectMainland on Back, so it survives a round trip between the two screens.
	/// </summary>
	private EventDelegate.Callback m_cb;
	
	private UISelectNation()
	{
		uiType = UI_TYPE.FULL_SCREEN;
	}

	protected override void OnStart ()
	{
		base.OnStart ();
		xButton("Back").SetListener (()=>{
			UISelectMainland.Show(m_cb);
		});
	}

	protected override void OnShow (XEvent e)
	{
		base.OnShow (e);
		
		// Nations per page, defaulting to 10 when the key is missing. It divides the nation count,
		// so it must be positive.
		m_nationEachPageCount = ConfigManager.misc.GetInt("nation_each_page_count",10);
		m_mainlandID = e.ps.GetString("mainland_id");
		m_mainlandCfg = ConfigManager.GetConfig("mainland",m_mainlandID);
		m_cb = e.ps.GetObject("cb") as EventDelegate.Callback;

		UpdateUI();
	}

	private void UpdateUI()
	{
		JsonTree cfg = NationMgr.instance.GetNationList(m_mainlandID,true);
		UpdateMainlandInfo();
		UpdateNationAreaList(cfg);
	}

	private void UpdateMainlandInfo()
	{
		xWidget<UILabel>("MainlandName").SetTextKey(m_mainlandCfg.GetString ("name"));
		xWidget<UILabel>("MainlandDesc").SetTextKey(m_mainlandCfg.GetString ("desc"));
		xWidget<UISprite>("MainlandIcon").SetSpriteName(m_mainlandCfg.GetString ("icon"));
	}

	private void UpdateNationList(JsonTree nationList, int beginOrderIdx, int endOrderIdx)
	{
		XList nationViewList = xWidget<XList> ("NationList");
		// Slots are sized for the whole range. Nations that are not open stay in the range but
		// have their slot hidden, so a page can show fewer entries than its range.
		nationViewList.Resize(endOrderIdx - beginOrderIdx +1);

		xWidget<UIScrollView>("NationListPanel").ResetPosition();
		int orderIdx = 0;
		// Counts positions over the whole tree and draws only those in [begin, end], placing each
		// in slot orderIdx - begin. For example, at 10 per page, page 2 puts position 23 into slot
		// 3.
		foreach(KeyValuePair<string,object> p in nationList)
		{
			if(orderIdx < beginOrderIdx || orderIdx > endOrderIdx)
			{
				orderIdx++;
				continue;
			}
			JsonTree nation = p.Value as JsonTree;
			int nation_power = nation.GetInt("nation_power");
			int level = nation.GetInt("level");
			UIWidget uiSelectNationItem = nationViewList[orderIdx-beginOrderIdx];
			GameObject objIcon = uiSelectNationItem.gameObject.FindSubObjectRecursive("Icon");
			GameObject objIconBorder = uiSelectNationItem.gameObject.FindSubObjectRecursive("IconBorder");
			GameObject objIconLock = uiSelectNationItem.gameObject.FindSubObjectRecursive("LockIcon");
			bool isOpen = nation.GetBool("is_open");
			if(isOpen)
			{
				uiSelectNationItem.gameObject.SetActive(true);
				objIcon.GetComponent<UISprite>().SetSpriteName(nation.GetString("icon"));
				objIconBorder.GetComponent<UISprite>().SetSpriteName(nation.GetString("border"));
				objIconLock.SetActive(false);

				string king_name = nation.GetString("king_name");
				if(!string.IsNullOrEmpty(king_name))
				{
					uiSelectNationItem.GetWidget<XTitleLable>("King").SetText(king_name);
				}
				else
				{
					uiSelectNationItem.GetWidget<XTitleLable>("King").SetText(Localization.Get("s_nation_has_not_king"));
				}

				// Growth info is looked up by the nation's level, which gives the displayed growth
				// name.
				JsonTree nationGrowCfg = ConfigManager.GetConfig("nation_grow",level);
				uiSelectNationItem.GetWidget<UILabel>("GrowName").SetTextKey(nationGrowCfg.GetString("name"));
				uiSelectNationItem.GetWidget<XTitleLable>("NationPower").SetText(nation_power.ToString());
				uiSelectNationItem.GetWidget<UILabel>("Name").SetTextKey(nation.GetString("name"));
				// Shows the position in the list plus one rather than any stored id, so numbering
				// follows the enumeration order.
				uiSelectNationItem.GetWidget<UILabel>("ID").text = (orderIdx+1).ToString();
				uiSelectNationItem.GetComponent<UIButton>().SetListener(()=>{
					if(isOpen)
					{
						string tips = string.Format(Localization.Get("s_make_sure_select_nation"), Localization.Get(nation.GetString("name")));
						UIMgr.instance.ShowMessageBox(tips, MessageBoxMode.OK_CANCEL, (e)=>{
							if(e.GetInt("btnIndex") == 1)
							{
								string nation_id = nation.GetString("nation_id");
								PlayerPrefs.SetString("mainland_id",m_mainlandID);
								PlayerPrefs.SetString("nation_id",nation_id);
								// The screen closes before the callback runs, and the callback is
								// skipped when none was supplied.
								CloseUI();
								if(m_cb != null)
									m_cb();
							}
						});
					}
					else
					{
						UIMgr.instance.ShowMessage("s_nation_not_activate");
					}
				});
			}
			else
			{
				uiSelectNationItem.gameObject.SetActive(false);
			}

			orderIdx++;
		}
	}

	private void UpdateNationAreaList(JsonTree nationList)
	{
		// The page count rounds up. For example, 11 nations at 10 per page give 2 tabs labelled
		// 1-10 and 11-20.
		int toggleCount = Mathf.CeilToInt((float)nationList.Count / m_nationEachPageCount);
		XList nationAreaViewList = xWidget<XList>("NationAreaList");
		nationAreaViewList.Resize(toggleCount);
		for(int i=0; i < toggleCount; i++)
		{
			int from = i*m_nationEachPageCount + 1;
			int to = (i+1) * m_nationEachPageCount;
			nationAreaViewList[i].GetComponentInChildren<UILabel>().text = from + "-" + to;
		}
		
		UIToggleEx xToggle = xWidget<UIToggleEx> ("NationAreaList");
		xToggle.SetListener (()=>{
			
			// The tab object's name must be its numeric page index, matching SetTab("0") below.
			int selectIdx = Convert.ToInt32(xToggle.currentTab.name);
			int beginOrderIdx = selectIdx * m_nationEachPageCount;
			// Clamps the end to the last entry. For example, page 1 with 10 per page and 14
			// nations gives begin 10 and end 13.
			int endOrderIdx = Mathf.Min((selectIdx + 1) * m_nationEachPageCount -1, nationList.Count -1);
			UpdateNationList(nationList,beginOrderIdx,endOrderIdx);
		});
		
		if(toggleCount > 0)
			xToggle.SetTab("0");
	}

	[ContextMenu("Test")]
	private void Test()
	{
		Show ();
	}

	/// <summary>
	/// Opens the screen with no parameters, so no mainland id or callback is supplied.
	/// </summary>
	public static void Show()
	{
		UIMgr.instance.ShowUI ("SelectNationUI");
	}
}
