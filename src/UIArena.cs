/*
 * Main arena screen: each time it is shown it fetches the main actor's arena and property
 * controllers, then redraws the title, weekly rank, next-title rewards, challenge and match
 * counts, win streak and matched opponents. The button listeners are wired once in OnStart but
 * read the controllers stored by OnShow, so they rely on OnShow having run first. Matching
 * opponents goes through the arena controller, and its callback redraws only the counts and the
 * opponent list, since those are the parts a match changes.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * @brief 	竞技场
 */
public class UIArena : XUI
{
	private GameObject m_master;

	private ArenaController m_arenaCtrl;
	private PropController m_propCtrl;

	/// <summary>
	/// Private constructor: the screen is created through the UI manager by name, opens full screen
	/// with a blurred modal backdrop, and takes part in go-back navigation.
	/// </summary>
	private UIArena()
	{
		isNeedGoBack	= true;
		uiType 			= UI_TYPE.FULL_SCREEN;
		modal			= MODAL_TYPE.MODAL_WITH_BLUR;
	}

	protected override void OnStart()
	{
		base.OnStart();
		try
		{
			// Listeners are attached once here and not in OnShow, so showing the screen again does
			// not stack duplicate handlers.
			NGUIEx.SetListener(xButton("rule"), delegate() {
				UIMgr.instance.ShowUI("ArenaRuleUI");
			});

			NGUIEx.SetListener(xButton("rank"), delegate() {
				UIMgr.instance.ShowUI("ArenaRankUI");
			});

			NGUIEx.SetListener(xButton("report"), delegate() {
				UIArenaReport.Show();
			});

			NGUIEx.SetListener(xButton("shop"), delegate() {
				UIShop.ShowShop("honor");
			});

			NGUIEx.SetListener(xButton("buy_challenge_times"), delegate() {
				m_arenaCtrl.BuyChallengeTimes();
			});

			// 调整队伍（也是防守队伍）
			NGUIEx.SetListener(xButton("team"), delegate() {
				UIAdjustTeam.ShowAdjustTeamUI(m_arenaCtrl.team, delegate() {
					m_arenaCtrl.UpdateTeamConfig(UIAdjustTeam.GetTeam().GetKeys(), null);
				}, null);
			});
			
			NGUIEx.SetListener(xButton("match"), delegate() {
				// With no match attempts left, the player is offered a paid match instead; the
				// diamond price shown comes from the arena_match_cost setting.
				if (m_arenaCtrl.match_times > 0)
				{
					MatchActor();
				}
				else
				{
					int need_diamond = ConfigManager.misc.GetInt("arena_match_cost");
					string msg = string.Format(Localization.Get("s_buy_match_times_prompt"), need_diamond);
					// Only the button with index 1 goes on to match; any other choice just closes
					// the box.
					UIMgr.instance.ShowMessageBox(msg, MessageBoxMode.OK_CANCEL, delegate(JsonTree sel) {
						if (sel.GetInt("btnIndex") == 1)
						{
							MatchActor();
						}
					});
				}
			});
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);
		UIMgr.instance.ShowUI("SystemBar");
		// Controllers are re-read on every show rather than cached in OnStart, so they always
		// belong to the current main actor.
		m_master = GlobalManager.main_actor;
		m_arenaCtrl = m_master.GetArenaController();
		m_propCtrl = m_master.GetPropController();
		
		UpdateUI();
	}

	private void MatchActor()
	{
		// The callback runs after matching completes, which is when the match count and the
		// opponent list have new values to show.
		m_arenaCtrl.MatchOpponents(delegate() {
			UpdateTimesInfo();
			UpdateOpponentInfo();
		});
	}
	
	private void UpdateUI()
	{
		// Steps without their own try block (level, weekly, streak) abort the remaining steps if
		// they throw; the reward, times and opponent steps catch and log their own errors, so a
		// failure there leaves the other sections drawn.
		try
		{
			// 更新等级信息
			UpdateLevelInfo();
			
			// 更新排名、星星信息
			UpdateWeeklyInfo();
			
			// 更新下一等级奖励信息
			UpdateRewardInfo();
			
			// 更新挑战次数信息
			UpdateTimesInfo();
			
			// 更新连胜信息
			UpdateConsecWinInfo();
			
			// 更新对手信息
			UpdateOpponentInfo();
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}
	
	private void UpdateLevelInfo()
	{
		JsonTree nobility = m_arenaCtrl.nobility;
		
		// 爵位图标
		NGUIEx.SetSpriteName(this.xWidget<UISprite>("icon_nobility"), nobility.GetString("icon"));
		
		// 玩家姓名
		xLabel("actorName").text = m_propCtrl.GetString("name");
		
		// 爵位名称
		NGUIEx.SetTextKey(xLabel("nobilityName"), nobility.GetString("name"));
		
		// 玩家等级
		xLabel("actor_level").text = "Lv." + m_propCtrl.GetString("level");
		
		// 升级状态条
		UISlider progress = this.xWidget<UISlider>("nobility_progress");
		// Fill ratio is stars held over the title's needed stars, e.g. 3 of 10 gives 0.3 and the
		// label reads "3/10".
		progress.value = (float)m_propCtrl.GetInt("arena.stars") / (float)nobility.GetInt("need_stars");
		progress.gameObject.GetComponentInChildren<UILabel>().text = m_propCtrl.GetInt("arena.stars") + "/" + nobility.GetInt("need_stars");
	}
	
	private void UpdateWeeklyInfo()
	{
		UILabel label = xLabel("rank_desc");
		label.text = m_arenaCtrl.rank_desc;
		
		UILabel stars_label = xLabel("stars_weekly");
		stars_label.text = m_propCtrl.GetInt("arena.stars_weekly").ToString();
	}
	
	private void UpdateRewardInfo()
	{
		try
		{
			XLayout reward_panel = this.xWidget<XLayout>("reward");
			reward_panel.SetCSSTag("arena_nobility_reward");
			reward_panel.auto_adjust_size = false;
			// The panel is cleared before it is rebuilt so that showing the screen again does not
			// append a second set of reward rows.
			reward_panel.Clear();
			
			JsonTree nobility = m_arenaCtrl.nobility;
			UILabel nobility_reward_title = xLabel("nobility_reward");
			// The title names the next nobility, but the reward amounts below are read from the
			// current nobility's row.
			if (m_arenaCtrl.next_nobility != null)
			{
				nobility_reward_title.text = string.Format(Localization.Get("s_nobility_reward_title"), Localization.Get(m_arenaCtrl.next_nobility.GetString("name")));
			}
			else
			{
				NGUIEx.SetTextKey(nobility_reward_title, "s_nobility_highest_level");
				// At the top title the panel is left empty and Layout is skipped.
				return;
			}
			
			XLayout layout = null;
			
			// 发放技能点数
			int max_skill_points = nobility.GetInt("reward_max_skill_points");
			// Each reward kind gets a row only when its value is non-zero or its item list is
			// non-empty, so a title with no rewards produces an empty panel.
			if (max_skill_points != 0)
			{
				layout = reward_panel.AddHorizontal();
				layout.AddMaxSkillPoints(max_skill_points);
			}
			
			// 发放钻石
			if (nobility.GetInt("reward_diamonds") != 0)
			{
				layout = reward_panel.AddHorizontal();
				layout.AddHorizontal().AddTextKey("s_reward_diamonds");
				layout.AddDiamond(nobility.GetInt("reward_diamonds"));
			}
			
			// 发放物品
			List<string> item_id_list = nobility.GetStringList("reward_items");
			if (item_id_list.Count != 0)
			{
				layout = reward_panel.AddHorizontal();
				layout.AddHorizontal().AddTextKey("s_reward_items");
				layout.AddItemList(item_id_list);
			}
			
			reward_panel.Layout();
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}
	
    private void UpdateConsecWinInfo()
    {
        JsonTree arena_info = m_master.GetArenaController().GetArenaInfo();
        int consec_wins = arena_info.GetInt("consec_wins");
        int need_wins, consec_star_reward;
        // The controller returns, through out parameters, the win target for the current streak
        // and the stars it pays, e.g. 2 wins with a target of 3 shows "2/3".
        m_arenaCtrl.getConsecWinThreshold(consec_wins, out need_wins, out consec_star_reward);
        
        GameObject consec_win_area = xSubObject("consec_win_area");
        
        consec_win_area.GetWidget<UILabel>("times").text = string.Empty + consec_wins + "/" + need_wins;
        consec_win_area.GetWidget<XStarLevel>("consec_win_reward").SetStarLevel(consec_star_reward);
    }
	
	private void UpdateTimesInfo()
	{
		try
		{
			JsonTree nobility = m_arenaCtrl.nobility;
			
			// 战斗次数
			GameObject challenge_times_area = xSubObject("challenge_times_area");
			challenge_times_area.GetWidget<UILabel>("times").text = m_arenaCtrl.challenge_times + "/" + m_arenaCtrl.max_challenge_times;
			
			XCountdown cd = challenge_times_area.GetWidget<XCountdown>("times_cd");
			// The countdown starts from the remaining seconds of the "challenge_times" property
			// cooldown.
			cd.StartCountdown(m_master.GetPropertyCDController().GetRemainingSeconds("challenge_times"), XCountdown.MODE.M_S);
			
			xLabel("match_times").text = m_arenaCtrl.match_times + "/" + m_arenaCtrl.max_match_times;
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}
	
	private void UpdateOpponentInfo()
	{
		try
		{
			List<JsonTree> opponent_list = m_arenaCtrl.GetMatchedActors();
			XList o_list = this.xWidget<XList>("opponent_list");
			// Resizing to the number of matched actors keeps list rows and opponents in one-to-one
			// order; an empty list shows no rows.
			o_list.Resize(opponent_list.Count);
			int count = opponent_list.Count;
			for (int i = 0; i < o_list.count; ++i)
			{
				XOpponentPanel opponent = o_list[i].GetComponent<XOpponentPanel>();
				// Setting the panel's opponent is what fills that row with the opponent's data.
				opponent.opponent = opponent_list[i];
				GlobalManager.Assert(opponent.opponent != null);
			}
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}
	
	/// <summary>
	/// Test coroutine that only logs a start message and ends.
	/// </summary>
	public override IEnumerator Test()
	{
		Debug.Log("start arena ui test");
		yield break;
	}
}
