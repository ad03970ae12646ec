/*
 * Runs the player's blood battle mode: it checks the chosen team, enters a level through a server
 * request, starts the battle and sends the leave request when the battle is over. Player progress
 * lives in the "blood_battle" subtree of the main actor's props, and most properties below read
 * from it, so OnStart must run before any of them. Level data is built by GetBloodBattleLevelProp,
 * which joins the static config with the player's per-level subtree. The rest covers reset, team
 * updates, rewards and combat power.
 */
using UnityEngine;
using System.Collections.Generic;

public class BloodBattleController : XActorBehaviour
{
	/// <summary>
	/// The player's blood battle state. Current level, reset count, team, hired friends, hero state
	/// and per-level subtrees are all read from here.
	/// </summary>
	private JsonTree			m_bloodBattleProp;

	private PropController 		m_propCtrl;

	/// <summary>
	/// Caches the prop controller and its blood battle subtree, which every later member depends
	/// on.
	/// </summary>
	protected override void OnStart()
	{
		base.OnStart();
		m_propCtrl = GlobalManager.main_actor.GetPropController();
		m_bloodBattleProp = m_propCtrl.GetSubJsonTree("blood_battle");
	}

	public void ChallengeBloodBattle(JsonTree team)
	{
		string error;
		if (!IsCanCombat(team, out error))
		{
			UIMgr.instance.ShowMessage(error);
			return;
		}

		JsonTree req = new JsonTree();
		req.SetSubJsonTree("team", team);
		// The level prop is read when the server replies, so currentChallengeLevel has whatever
		// value it holds at that moment.
		GlobalManager.requestMgr.Request("/blood_battle/enter", req, (string url, JsonTree rsp_req, string e, JsonTree msg)=>{
			JsonTree levelProp = GetBloodBattleLevelProp(currentChallengeLevel.ToString());

			// For example, a level whose id is "3" uses the spawn group "blood_battle_3".
			string spawnGroupName = "blood_battle_" + levelProp.GetString("id");

			// The on_over handler sends the end-of-battle payload to the server through
			// RequestLeaveLevel.
			GlobalManager.instance.StartBattle("blood_battle", JsonTree.Create (
				"scene_name", levelProp.GetString("map"),
				"spawn_group_name", spawnGroupName,
				"level_prop", levelProp,
				"max_battle_time", levelProp.GetInt("max_battle_time"),
				"a_player", this.gameObject,
				"on_over", new XEventHandler(RequestLeaveLevel)));

		}, true, false);
	}

	/// <summary>
	/// When the current level already has a non-empty "match" subtree, cb runs at once. Otherwise
	/// cb runs after the server match request returns. Either way cb gets JsonTree.Empty.
	/// </summary>
	public void CheckInitCurrentLevel(UIEventCallback cb)
	{
		JsonTree levelProp = GetBloodBattleLevelProp(currentChallengeLevel.ToString());
		JsonTree js = levelProp.GetSubJsonTree("match");
		if (null != js && 0 < js.Count)
		{
			if(null != cb)
			{
				cb(JsonTree.Empty); 
			}
			return;
		}

		GlobalManager.requestMgr.Request ("/blood_battle/checkAndMatchCurrentLevelArmy", new JsonTree (), (string url, JsonTree req, string e, JsonTree msg) => {
			if(null != cb)
			{
				cb(JsonTree.Empty);
			}
		}, true, false);
	}
	
	public void Reset(EventDelegate.Callback cb)
	{
		// This local shadows the maxResetTimes property. It holds how many reset purchases are
		// still allowed.
		int maxResetTimes = GlobalManager.main_actor.GetMainActorController().max_buy_reset_blood_battle_times;

		// With no resets left, the player is offered a purchase if any remain; otherwise a message
		// is shown. With resets left, the reset is sent only after the player confirms.
		if (resetTimes < 1) 
		{
			if(0 < maxResetTimes)
			{
				 GlobalManager.main_actor.GetMainActorController().BuyResetBloodBattleTimes(cb);
			}
			else
			{
				UIMgr.instance.ShowMessage(Localization.Get("s_blood_battle_reset_time_use_up"));
			}
		}
		else
		{
			UIMgr.instance.ShowOKCancelMessageBox("s_make_sure_reset_blood_battle", delegate() {
				GlobalManager.requestMgr.Request("/blood_battle/reset", JsonTree.Create(), (string url, JsonTree rsp_req, string e, JsonTree msg)=>{
					UIMgr.instance.ShowMessage("s_blood_battle_reset_success");
					if(null != cb)
					{
						cb();
					}
				}, true, false);
			}, null);
		}
	}

	public void UpdateTeam(JsonTree team, EventDelegate.Callback cb)
	{
		// A null or empty team is rejected before any request is sent.
		if (null == team || 1 > team.Count) 
		{
			UIMgr.instance.ShowMessage("s_at_last_select_a_hero");
			return;
		}
		
		GlobalManager.requestMgr.Request ("/blood_battle/updateTeam",
		                                  JsonTree.Create("team", team),
		                                  (string url, JsonTree req, string error, JsonTree msg) => {
			                                  if(null != cb)
			                                  {
				                                  cb();
			                                  }
		                                  }, true, false);
	}

	private void RequestLeaveLevel(XEvent e)
	{
		// The "msg" subtree of the battle-over event becomes the leave request body.
		JsonTree req = e.ps.GetSubJsonTree("msg");
		GlobalManager.requestMgr.Request ( "/blood_battle/leave", req, OnLeaveReturn, true, false);
	}

	private void OnLeaveReturn(string url, JsonTree req, string error, JsonTree msg)
	{
		// When the server flags a repeated request, the player goes straight back to the city and
		// no result box is shown.
		if (msg.GetBool("repeat_request")) 
		{
			CityMgr.instance.EnterCity();
			return;
		}

		// The result comes from the request that was sent, not from the reply; the reply only
		// supplies the data for the success box.
		if (req.GetString("result") == "success") 
		{
			UIBloodBattleSuccessBox.Show (msg);
		} 
		else 
		{
			UILevelCombatFail.ShowCombatLevelFail("blood_battle");
		}
	}
	
	public bool IsCanCombat(JsonTree team, out string error)
	{
		// An empty team is checked first. A current level above the highest activated level then
		// means the run must be reset.
		error = string.Empty;
		if (0 == team.Count)
		{
			error = "s_no_enough_team_hero";
			return false;
		}

		if (currentChallengeLevel > maxChallengeLevel)
		{
			error = "s_reset_blood_battle_first";
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Returns null, after logging, when the level id has no config. Otherwise it returns the
	/// player's per-level subtree with the static config set as its prototype, or the static config
	/// alone when there is no such subtree.
	/// </summary>
	public JsonTree GetBloodBattleLevelProp(string id)
	{
		JsonTree levelConfigProp = ConfigManager.GetConfig("blood_battle", id);
		if (null == levelConfigProp)
		{
			Debug.LogError("unknown blood battle level , id:" + id);
			return null;
		}

		JsonTree levelsProp = m_bloodBattleProp.GetSubJsonTree("levels");
		if (null != levelsProp) 
		{					
			JsonTree replaceProp = levelsProp.GetSubJsonTree(id);
			if(null != replaceProp)
			{
				replaceProp.prototype = levelConfigProp;
				return replaceProp;
			}
		}

		return levelConfigProp;
	}

	public int GetRewardMoney(JsonTree prop)
	{
		JsonTree formulaTree = ConfigManager.formula;
		
		float blood_money_factor_1 = formulaTree.GetFloat ("blood_money_factor_1");
		float blood_money_factor_2 = formulaTree.GetFloat ("blood_money_factor_2");
		float blood_money_factor_3 = formulaTree.GetFloat ("blood_money_factor_3");
		
		// The division is done in floats because each factor is a float. For example, player level
		// 20, factor_2 = 40, challenge level 5, factor_3 = 10 and factor_1 = 100 give 100 × 1.5 ×
		// 1.5 = 225.
		float factor1 = 1 + m_propCtrl.GetInt ("level") / blood_money_factor_2;
		float factor2 = 1 + currentChallengeLevel / blood_money_factor_3;
		
		float reward = blood_money_factor_1 * factor1 * factor2;
		// Convert.ToInt32 rounds to the nearest integer, and an exact .5 goes to the even
		// neighbour.
		return System.Convert.ToInt32(reward);
	}

	public bool IsLevelActivate(JsonTree prop)
	{
		return m_propCtrl.GetInt ("level") >= prop.GetInt ("activate_level");
	}

	public bool IsLevelPass(JsonTree prop)
	{
		return prop.GetBool ("pass", false);
	}

	public int maxResetTimes
	{
		get
		{
			JsonTree configTree = ConfigManager.GetConfig("misc");
			return configTree.GetInt("blood_battle_max_reset_times");
		}
	}

	public int currentChallengeLevel
	{
		get
		{
			return m_bloodBattleProp.GetInt("current_challenge_level");
		}
	}

	public int maxChallengeLevel
	{
		get
		{
			// Walks the levels in the order the config lists them and keeps the last key that is
			// activated. It stops at the first level that is not, so it relies on that order. For
			// example, activation levels 1, 10 and 20 with player level 15 give 2.
			string levelID = string.Empty;
			JsonTree levelListProp = ConfigManager.GetConfig("blood_battle");
			foreach( KeyValuePair<string, object> item in levelListProp)
			{
				JsonTree levelProp = GetBloodBattleLevelProp(item.Key);
				if(IsLevelActivate(levelProp))
				{
					levelID = item.Key;
				}
				else
				{
					break;
				}
			}
			return int.Parse(levelID);
		}
	}

	public int resetTimes
	{
		get
		{
			return m_bloodBattleProp.GetInt("reset_times");
		}
	}

	public JsonTree team
	{
		get{
			return m_bloodBattleProp.GetSubJsonTree("team");
		}
	}

	public JsonTree hiredFriends
	{
		get
		{
			return m_bloodBattleProp.GetSubJsonTree("hired_friends");
		}
	}

	public int hireHeroLimit
	{
		get
		{
			// Reads the static config directly, so a per-level player subtree has no effect on
			// this limit.
			JsonTree levelConfigProp = ConfigManager.GetConfig("blood_battle", currentChallengeLevel.ToString());

			return levelConfigProp.GetInt("use_friend_hero_limit");
		}
	}

	public JsonTree herosState
	{
		get
		{
			return m_bloodBattleProp.GetSubJsonTree("hero_state");
		}
	}
	
	public int GetTeamCombatPower ()
	{
		int power = 0;
		HeroController heroController = GlobalManager.main_actor.GetHeroController ();
		// Team keys are hero UIDs. Heroes the player owns are scored from the hero controller. Any
		// other UID is looked up among the hired friends.
		foreach(KeyValuePair<string, object> item in team) 
		{
			string hero_uid = item.Key;
			if(heroController.IsOwnHeroByUID(hero_uid))
			{
				JsonTree heroJson = heroController.GetHeroByUID (hero_uid);
				power += HeroController.GetCombatPower (heroJson);
			}
			else
			{
				JsonTree hiredFriendsProp = (GlobalManager.main_actor.GetBloodBattleController ()).hiredFriends;
				JsonTree heroProp = FriendController.GetHiredFriendHero(hiredFriendsProp, hero_uid);
				power += HeroController.GetCombatPower(heroProp);
			}
		}
		return power;
	}
}
