/*
 * Battle report popup with two tabs, the player's own reports and world reports. Selecting a tab
 * fires a request for that tab's report list, and the reply fills a shared list view, telling the
 * two sources apart by which cached list it was given. Every row has a replay button that passes
 * its report to the playback manager.
 */
using UnityEngine;
using System.Collections.Generic;


public class UIArenaReport : XUI
{

	private GameObject 				m_master;
	private ArenaController			m_arenaCtrl;

	private List<JsonTree>			m_worldReport;
	private List<JsonTree>  		m_myReport;
	
	private UIToggleEx				m_reportTab;

	private UIArenaReport()
	{
		isNeedGoBack	= false;
		modal			= MODAL_TYPE.MODAL_WITH_DARK;
	}
	
	protected override void OnStart()
	{
		try
		{
			base.OnStart();

			// The tab listener is attached once; every tab change, including the one set in
			// OnShow, triggers a fresh request.
			m_reportTab = this.xWidget<UIToggleEx>("report_tab");
			m_reportTab.SetListener(delegate() {
				ShowReport();
			});
		}
		catch (System.Exception e)
		{
			GlobalManager.LogException(e);
		}
	}
	
	protected override void OnShow(XEvent e)
	{
		try
		{
			base.OnShow(e);
			m_master = GlobalManager.main_actor;
			m_arenaCtrl = m_master.GetArenaController();
			// Selecting the player's own tab on every show starts the download for that tab
			// through the listener.
			m_reportTab.SetTab("my_report");
		}
		catch (System.Exception ex)
		{
		    GlobalManager.LogException(ex);
		}
	}
	
	private void ShowReport()
	{
		try
		{
			UIToggleEx reportTab = this.xWidget<UIToggleEx>("report_tab");
			// Any tab other than world_report is treated as the player's own reports.
			if (reportTab.currentTab.name == "world_report")
			{
				GlobalManager.requestMgr.Request("arena/getWorldReports", new JsonTree(), delegate(string url, JsonTree req, string error, JsonTree ret) {
					m_worldReport = ret.GetSubJsonTreeList("reports");
					UpdateReport(m_worldReport);
				}, true, false);
			}
			else 
			{
				GlobalManager.requestMgr.Request("arena/getMyReports", new JsonTree(), delegate(string url, JsonTree req, string error, JsonTree ret) {
					m_myReport = ret.GetSubJsonTreeList("reports");
					UpdateReport(m_myReport);
				}, true, false);
			}
		}
		catch (System.Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}
	
	private void UpdateReport(List<JsonTree> reports)
	{
		XList listView = this.xWidget<XList>("report_list");
		listView.Resize(reports.Count);
		int no = 0;
		// Rows are filled from the end of the list, so the last report received appears in the
		// first row.
		for (int i = reports.Count - 1; i >= 0; i--)
		{
			UIWidget item = listView[no++];
			JsonTree rec = reports[i];
			
			// The reference comparison against m_worldReport decides the layout; world rows always
			// show a victory icon with the a_ fields.
			if (reports == m_worldReport)
			{
				item.GetWidget<UISprite>("icon_nobility").SetSpriteName(ConfigManager.GetConfig("nobility", rec.GetString("a_nobility")).GetString("icon"));
				item.GetWidget<UISprite>("result").SetSpriteName("victory");
				item.GetWidget<UILabel>("name").text = rec.GetString("a_name");
				item.GetWidget<UILabel>("consec_wins").text = " X " + rec.GetString("a_consec_wins");
				item.GetWidget<UILabel>("stars_reward").text = " X " + rec.GetString("a_reward_stars");
			}
			else
			{
				// Own-report rows take the icon and name from the b_ fields, and the result icon
				// follows the "result" field, any value other than "success" showing defeat.
				item.GetWidget<UISprite>("icon_nobility").SetSpriteName(ConfigManager.GetConfig("nobility", rec.GetString("b_nobility")).GetString("icon"));
				item.GetWidget<UILabel>("name").text = rec.GetString("b_name");
				item.GetWidget<UILabel>("consec_wins").text = " X " + rec.GetString("a_consec_wins");
				item.GetWidget<UILabel>("stars_reward").text = " X " + rec.GetString("a_reward_stars");
				if (rec.GetString("result") == "success")
				{
					item.GetWidget<UISprite>("result").SetSpriteName("victory");
				}
				else
				{
					item.GetWidget<UISprite>("result").SetSpriteName("defeat");
				}
			}
			
			// The lambda captures this iteration's rec, so each replay button plays its own
			// report.
			item.GetWidget<UIButton>("play_back").SetListener(delegate() {
				// 战报界面不随战斗场景关闭
				CloseUI();
				PlaybackMgr.instance.StartPlayback(rec);
			});
		}
	}

	public static void Show()
	{
		UIMgr.instance.ShowUI("ArenaReportUI");
	}

	private void __Playback(JsonTree report)
	{
		PlaybackMgr.instance.StartPlayback(report);
	}
}
