/*
 * Weekly leaderboard popup: each show stores the main actor's name and arena controller, asks
 * SyncData whether the server list needs reloading, and draws whatever rank data is cached. The
 * server reply arrives in a callback that stores the list and redraws only if the screen is still
 * active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIArenaRank : XUI
{
	/// <summary>
	/// Last rank list from the server; it stays null until the first reply arrives, and the UI
	/// draws nothing while it is null.
	/// </summary>
	private List<JsonTree> m_rankData;
	/// <summary>
	/// Time.time at which the last request was sent, used to throttle reloads to one every 300
	/// seconds.
	/// </summary>
	private float m_lastSyncTime;
	private GameObject m_master;
	private ArenaController m_arenaCtrl;
	private string m_mainActorName;
	
	private UIArenaRank()
	{
		isNeedGoBack = false;
		modal		 = MODAL_TYPE.MODAL_WITH_DARK;
	}

	protected override void OnStart()
	{
		base.OnStart();
	}
	
	protected override void OnShow(XEvent e)
	{
		try
		{
			base.OnShow(e);
			m_master = GlobalManager.main_actor;
			m_arenaCtrl = m_master.GetArenaController();
			m_mainActorName = m_master.GetPropController().GetString("name");
			
			SyncData();
			// On the first open m_rankData is still null, so this returns at once and the request
			// callback does the drawing; on later opens inside the 300-second window it redraws
			// the cached list.
			UpdateUI();
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	private void UpdateUI()
	{
		try
		{
			if (m_rankData == null)
				return;
	
			GameObject self_area = xSubObject("self_area");
			self_area.GetWidget<UILabel>("rank_desc").text = m_arenaCtrl.rank_desc;
			self_area.GetWidget<UILabel>("stars_weekly").text = "X " + m_arenaCtrl.stars_weekly;
			
			XList list = this.xWidget<XList>("rank_list");
			list.Resize(m_rankData.Count);
			int no;
			for (no = 0; no < list.count; no++)
			{
				UIWidget item = list[no];
				JsonTree data = m_rankData[no];
				if (data != null)
				{
					item.GetWidget<XRankNo>("rankNo").SetNo(no + 1);
					UILabel name = item.GetWidget<UILabel>("name");
					name.text = data.GetString("name");
					
					// The player's own row is picked out by comparing display names, so any other
					// entry with the same name is highlighted yellow as well.
					if (name.text == m_mainActorName)
					{
						name.color = XColorTable.NameToColor("yellow");
					}
					else
					{
						name.color = XColorTable.NameToColor("white");
					}

					int nobilityID = data.GetInt("nobility");
					int level = data.GetInt("arena_level");
					// Rows carry only a nobility id; its name key and icon are looked up in the
					// nobility config.
					string nobilityName = ConfigManager.GetConfig("nobility", nobilityID).GetString("name");
					nobilityName = Localization.Get(nobilityName);
					item.GetWidget<UILabel>("nobility_level").text = nobilityName + "(LV" + level + ")";
					item.GetWidget<UILabel>("consec_wins").text = data.GetString("consec_wins");
					item.GetWidget<UILabel>("stars_weekly").text = "X " + data.GetString("stars_weekly");
					item.GetWidget<UISprite>("icon_nobility").SetSpriteName(ConfigManager.GetConfig("nobility", nobilityID).GetString("icon"));
				}
			}
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	private void SyncData()
	{
		bool reload = false;
		if (m_rankData == null)
		{
			reload = true;
		}
		else if (Time.time - m_lastSyncTime > 300)
		{
			reload = true;
		}
		
		if (reload)
		{
			// The timestamp is set before the request is sent, so reopening while the reply is
			// still pending does not send a second request.
			m_lastSyncTime = Time.time;
			GlobalManager.requestMgr.Request("arena/getRankList", new JsonTree(), delegate(string url, JsonTree req, string error, JsonTree ret) {
				m_rankData = ret.GetSubJsonTreeList("rank"); 
				
				// The reply may arrive after the popup has closed; in that case the data is only
				// cached for the next show.
				if (IsActive())
				{
					UpdateUI();
				}
			}, true, false);
		}
	}
}
