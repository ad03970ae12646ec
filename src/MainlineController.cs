/*
 * Tracks the player's progress through mainline areas, dungeons and levels, and sends the matching
 * enter, leave, sweep, reset, star-box and team requests to the server. Each lookup combines a
 * static config tree ("mainline_area", "dungeons", "levels") with the player's saved state from
 * the "mainline" props. Unlock checks chain backwards, each asking whether the last level of the
 * previous entry is passed. Entering a level validates it, posts /mainline/enter, and in the reply
 * starts a battle whose on_over handler posts /mainline/leave, whose reply shows the result UI.
 * OnStart must run before the lookups, since it fills the two prop fields they read. Enumerating
 * the controller yields the current team's heroes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class MainlineController : XActorBehaviour, IEnumerable, IEnumerable<JsonTree>
{
	public const int MAX_MAINLINE_TEAM_HERO_COUNT = 5;

	/// <summary>
	/// Non-generic enumeration forwards to the generic GetEnumerator, so a plain foreach over the
	/// controller also yields team heroes.
	/// </summary>
	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
	
	/// <summary>
	/// Holds the level info from the last enter request the server answered; OnLeaveMainlineReturn
	/// reads its level_id.
	/// </summary>
	public JsonTree levelInfo
	{
		get{return m_levelInfo;}
	}

	/// <summary>
	/// The "mainline" subtree of this object's own props, holding per-player area, dungeon and
	/// level state; null until OnStart runs.
	/// </summary>
	JsonTree m_mainlineProp;
	/// <summary>
	/// The main actor's prop controller, read for stamina, player level, diamond, vip_level and the
	/// "mainline.team" subtree.
	/// </summary>
	PropController m_propCtrl;
	
	protected override void OnStart()
	{
		base.OnStart();
		// GetArea and GetLevel(string) dereference m_mainlineProp, so calling them before this
		// line throws.
		m_mainlineProp = gameObject.GetPropController().GetSubJsonTree("mainline");
		m_propCtrl = GlobalManager.main_actor.GetPropController();
	}
	
	JsonTree m_levelInfo;
	
	/// <summary>
	/// Validates the level, then posts /mainline/enter with its area, dungeon and level ids and the
	/// given team. The battle starts only inside the response callback.
	/// </summary>
	public void EnterMainlineLevel(JsonTree levelInfo, JsonTree team)
	{
		string levelID = levelInfo.GetString("level_id");
		string dungeonID = levelInfo.GetString("dungeon_id");
		string areaID = levelInfo.GetString("area_id");
		
		// Looked up before validation and captured by the callback, so the battle's map, spawn
		// group and time limit come from this merged level tree.
		JsonTree levelProp = GetLevel(levelID);

		string error = null;
		// On failure, error holds a localization key that is shown to the player, and no request
		// is sent.
		if (!IsCanEnterLevel(levelInfo, out error))
		{
			UIMgr.instance.ShowMessage(Localization.Get(error));
			return;
		}
		
		JsonTree request = new JsonTree();
		request.SetString("area_id", areaID);
		request.SetString("dungeon_id", dungeonID);
		request.SetString("level_id", levelID);
		request.SetSubJsonTree("team", team);
		
		GlobalManager.requestMgr.Request("/mainline/enter", request, delegate(string url, JsonTree req, string requestError, JsonTree data)
		{
			// Stored only once the response arrives, so the leave handler later sees the level
			// that actually started.
			m_levelInfo = levelInfo;
			AnalysisMgr.instance.OnLevelBegin(levelID);
			// on_over wires the end of the battle to RequestLeaveLevel, which closes the level on
			// the server. drop_info comes from the enter response.
			GlobalManager.instance.StartBattle("mainline", 
			                                JsonTree.Create(
												"scene_name", levelProp.GetString("map"),
												"spawn_group_name", levelProp.GetString("spawn_id"),
												"max_battle_time", levelProp.GetInt("max_battle_time"),
												"level_info",levelInfo,
												"a_player", gameObject,
												"drop_info",data.GetSubJsonTree("drop_info"),
												"on_over", new XEventHandler(RequestLeaveLevel)
												));
		});
	}
	
	/// <summary>
	/// Runs the checks in a fixed order (activation, boss times, stamina, team, spawn config), and
	/// the first one that fails decides the error key. On success error is "ok".
	/// </summary>
	public bool IsCanEnterLevel(JsonTree levelInfo, out string error)
	{
		string levelID = levelInfo.GetString("level_id");
		JsonTree levelProp = GetLevel(levelID);
		
		if (!IsMainlineLevelActivate(levelID))
		{
			error = "s_level_not_activate";
			return false;
		}
		
		// Boss levels are capped by free_times per daily window. Example: free_times 3 and
		// cur_times 3 give 0 remaining, so entry fails. Once GetCurTimes treats the stored count
		// as reset, 3 remain.
		if (levelProp.GetInt("type") == (int)MAINLINE_LEVEL_TYPE.Boss)
		{
			int remainTimes = GetSurplusBattleTimes(levelProp.GetTime("cur_times_reset_time"),
			                                        levelProp.GetInt("cur_times"),
			                                        levelProp.GetInt("free_times"));
			if (remainTimes < 1)
			{
				error = "s_mainline_not_enough_times";
				return false;
			}
		}
		
		if (m_propCtrl.GetInt("stamina") < levelProp.GetInt("need_stamina"))
		{
			error = "s_stamina_not_enough";
			return false;
		}
		
		// Reads the team from the main actor's props; a team with no entries blocks entry.
		if (this.team.Count < 1)
		{
			error = "s_no_enough_team_hero";
			return false;
		}
		
		string spawnID = levelProp.GetString("spawn_id");
		// A missing spawn setup is logged as an exception as well as reported to the player,
		// because it points at level config rather than player state.
		if(SpawnMgr.IsSpawnNotConfigOrNull(spawnID))
		{
			error = "s_error_no_spawn_monster";
			GlobalManager.LogException(new Exception("mainline level id:" + levelID + " not config spawn monster"));
			return false;
		}
		
		error = "ok";
		return true;
	}

	/// <summary>
	/// Handler for the battle's on_over event. It copies result, dead_count and the level ids from
	/// the event's level_info into the /mainline/leave request.
	/// </summary>
	void RequestLeaveLevel(XEvent e)
	{
		string result = e.ps.GetString("result");
		JsonTree _levelInfo = e.ps.GetSubJsonTree("level_info");
		int deadCount = e.ps.GetInt("dead_count");

		JsonTree request = new JsonTree();
		request.SetString("result", result);
		request.SetString("area_id", _levelInfo.GetString("area_id"));
		request.SetString("dungeon_id", _levelInfo.GetString("dungeon_id"));
		request.SetString("level_id", _levelInfo.GetString("level_id"));
		request.SetInt("dead_count", deadCount);
		GlobalManager.requestMgr.Request("/mainline/leave", request, OnLeaveMainlineReturn);
	}
	
	/// <summary>
	/// levelID comes from the stored levelInfo, while result is read back from the echoed request
	/// tree.
	/// </summary>
	void OnLeaveMainlineReturn(string url, JsonTree req, string error, JsonTree msg)
	{
		string levelID = levelInfo.GetString("level_id");
		string result = req.GetString("result");

		// A repeated leave request sends the player back to the city, skipping both the result
		// screens and the mainline_combat_over event.
		if (msg.GetBool("repeat_request"))
		{
			CityMgr.instance.EnterCity();
			return;
		}

		// Only the exact string "success" counts as a win; any other result takes the fail path
		// with reason "unknown".
		if (result == "success")
		{
			AnalysisMgr.instance.OnLevelSuccess(levelID);
			UILevelCombatSuccess.ShowCombatLevelSuccessUI("mainline", msg.GetSubJsonTree("rewards"), this.team);
			gameObject.GetGuideController().OnMainlineLevelWin();
		}
		else
		{
			AnalysisMgr.instance.OnLevelFail(levelID , "unknown");
			UILevelCombatFail.ShowCombatLevelFail("mainline");
		}

		// Fired after both wins and losses, carrying the same result string that was sent to the
		// server.
		UIMgr.instance.eventService.FireEvent(
			"mainline_combat_over",
			JsonTree.Create("result", result)
		);
	}

	/// <summary>
	/// Rejects a null or empty team before sending anything. cb runs when the response arrives; no
	/// local team state is changed here.
	/// </summary>
	public void UpdateTeam(JsonTree team, EventDelegate.Callback cb)
	{
        if (team == null || team.Count < 1)
        {
            UIMgr.instance.ShowMessage("s_at_last_select_a_hero");
            return;
        }
		GlobalManager.requestMgr.Request("/mainline/updateTeam", JsonTree.Create("team", team), delegate(string url, JsonTree req, string error, JsonTree msg)
		                                 {
            if (cb != null)
                cb();
        });
	}

	/// <summary>
	/// Reads team keys from this object's props and resolves each key as a hero uid. Uids without a
	/// hero are skipped, and no team yields nothing.
	/// </summary>
	public IEnumerator<JsonTree> GetEnumerator()
	{
		JsonTree mainline_team = this.gameObject.GetPropController().GetSubJsonTree("mainline.team");
		
		if(mainline_team == null)
			yield break;
			
		foreach(var o in mainline_team)
		{
			JsonTree hero = this.gameObject.GetHeroController().GetHeroByUID(o.Key);
			
			if(hero == null)
			{
				continue;
			}

            yield return hero;
        }
    }

	/// <summary>
	/// Casts the raw integer "type" from level config straight to the enum.
	/// </summary>
	public MAINLINE_LEVEL_TYPE GetLevelType(string levelID)
	{
		return (MAINLINE_LEVEL_TYPE)ConfigManager.GetConfig("levels", levelID).GetInt("type");
	}

	#region area
	
	/// <summary>
	/// Keeps the order of "big_areas". An unknown id adds a null entry, because GetArea returns
	/// null for it.
	/// </summary>
	public List<JsonTree> GetAreaList()
	{
		List<JsonTree> areas = new List<JsonTree>();
		
		List<string> ids = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
		
		foreach(string id in ids)
		{
			JsonTree area = GetArea(id);
			areas.Add(area);
		}

		return areas;
	}

	/// <summary>
	/// Returns the player's area state with the config attached as its prototype, so config fields
	/// such as dungeon_ids can be read through it. An area with no saved state gets the bare
	/// config. Unknown ids log an error and return null.
	/// </summary>
	public JsonTree GetArea(string areaID)
	{
		JsonTree info = ConfigManager.GetConfig("mainline_area", areaID);
		
		if(info == null)
		{
			Debug.LogError("unknown area , id:" + areaID);
			return null;
		}
		
		JsonTree areas = m_mainlineProp.GetSubJsonTree("areas");
		
		if(areas != null)
		{
			JsonTree area = areas.GetSubJsonTree(areaID);
			
			if (area != null)
			{
				// The prototype is reassigned on every call, which changes the stored state tree
				// itself.
				area.prototype = info;
				return area;
			}
		}
		
		return info;
	}
	
	/// <summary>
	/// Earned stars: the sum of star_level over every normal and treasure level in each dungeon of
	/// the area.
	/// </summary>
	public int GetAreaCurStarNum(JsonTree area)
	{
		List<JsonTree> dungeons = GetDungeonList(area);
		
		int num = 0;
		foreach(JsonTree dungeon in dungeons)
		{
			num += GetDungeonCurStarNum(area, dungeon);
		}
		
		return num;
	}

	/// <summary>
	/// Maximum stars: 3 per level. Example: an area with two dungeons of 5 normal and 1 treasure
	/// level each gives 36.
	/// </summary>
	public int GetAreaStarCount(JsonTree area)
	{
		List<JsonTree> dungeons = GetDungeonList(area);
		
		int count = 0;
		foreach(JsonTree dungeon in dungeons)
		{
			count += GetDungeonStarCount(area, dungeon);
		}
		
		return count;
	}

	/// <summary>
	/// Sends the box index as a string and hands the response's rewards subtree to cb.
	/// </summary>
	public void OpenAreaStarBox(JsonTree area, int boxIndex, UIEventCallback cb)
	{
		JsonTree req = new JsonTree();
		req.SetString("area_id", area.GetString("id"));
		req.SetString("box_index", boxIndex.ToString());

		GlobalManager.requestMgr.Request("/mainline/openAreaStarBox", req, 
		                                 delegate(string url, JsonTree request, string error, JsonTree data)
		                                 {
			JsonTree rewards = data.GetSubJsonTree("rewards");

            if (cb != null)
                cb(rewards);
        });
	}

	/// <summary>
	/// Each box has its own flag, e.g. index 2 reads "open_star_box_2"; a missing flag counts as
	/// not opened.
	/// </summary>
	public bool IsAreaBoxOpened(JsonTree area, int boxIndex)
	{
		return area.GetBool("open_star_box_" + boxIndex, false);
	}
	
	#endregion
	
	#region dungeon
		
	/// <summary>
	/// Same merge as GetArea, but the state is looked up under the given area tree's "dungeons".
	/// Any exception, such as a null area, is logged and gives null.
	/// </summary>
	public JsonTree GetDungeon(JsonTree area, string dungeonID)
	{
		try
		{
			JsonTree info = ConfigManager.GetConfig("dungeons", dungeonID);
			
			if(info == null)
			{
				Debug.LogError("unknown dungeons , id:" + dungeonID);
				return null;
			}
			
			JsonTree _dungeons = area.GetSubJsonTree("dungeons");
			
			if(_dungeons != null)
			{
				JsonTree dungeon = _dungeons.GetSubJsonTree(dungeonID);
				
				if (dungeon != null)
				{
					dungeon.prototype = info;
					return dungeon;
				}
			}
			
			return info;
		}
		catch(Exception e)
		{
			GlobalManager.LogException(e);
			return null;
		}
	}
	
	/// <summary>
	/// Reads star_level from each merged level, so a level with no saved state contributes whatever
	/// its config holds, or 0.
	/// </summary>
	public int GetDungeonCurStarNum(JsonTree area, JsonTree dungeon)
	{
		List<JsonTree> levels = GetLevelList(area, dungeon);

		int num = 0;
		foreach(JsonTree level in levels)
		{
			num += level.GetInt("star_level");
		}
		
		levels = GetTreasureLevelList(area, dungeon);
		foreach(JsonTree level in levels)
		{
			num += level.GetInt("star_level");
		}
		
		return num;
	}

	/// <summary>
	/// Counts 3 per normal and treasure level without reading any level data.
	/// </summary>
	public int GetDungeonStarCount(JsonTree area, JsonTree dungeon)
	{
		List<JsonTree> levels = GetLevelList(area, dungeon);
		
		int count = 0;
		foreach(JsonTree level in levels)
		{
			count += 3;
		}
		
		levels = GetTreasureLevelList(area, dungeon);
		foreach(JsonTree level in levels)
		{
			count += 3;
		}
		
		return count;
	}

	/// <summary>
	/// Keeps the order of the area's "dungeon_ids", which the unlock checks rely on when they look
	/// at index - 1.
	/// </summary>
	public List<JsonTree> GetDungeonList(JsonTree area)
	{
		List<JsonTree> dungeons = new List<JsonTree>();
		
		List<string> ids = area.GetStringList("dungeon_ids");
		for(int i=0; i < ids.Count; i++)
		{
			JsonTree dungeon = GetDungeon(area, ids[i]);
			dungeons.Add(dungeon);
		}
		
		return dungeons;
	}
	
	#endregion
	
	#region level

	/// <summary>
	/// Finds the level's area and dungeon from its config, then reads the state at the path
	/// "areas.&lt;area&gt;.dungeons.&lt;dungeon&gt;.levels.&lt;level&gt;" in m_mainlineProp.
	/// </summary>
	public JsonTree GetLevel(string levelID)
	{
		JsonTree info = ConfigManager.GetConfig("levels", levelID);
		
		if(info == null)
		{
			Debug.LogError("unknown level, id:" + levelID);
			return null;
		}
		
		string dungeonID = info.GetString("dungeon_id");
		string areaID = info.GetString("area_id");
		
		JsonTree level = m_mainlineProp.GetSubJsonTree("areas." + areaID + ".dungeons." + dungeonID + ".levels." + levelID);
		
		if (level != null)
		{
			level.prototype = info;
			return level;
		}
		
		return info;			
	}

	/// <summary>
	/// The same merge, but the state is looked up in the given dungeon tree's "levels" subtree
	/// instead of by a full path.
	/// </summary>
	public JsonTree GetLevel(JsonTree dungeon, string levelID)
	{
		JsonTree info = ConfigManager.GetConfig("levels", levelID);
		
		if(info == null)
		{
			Debug.LogError("unknown level, id:" + levelID);
			return null;
		}
		
		JsonTree levels = dungeon.GetSubJsonTree("levels");
		
		if(levels != null)
		{
			JsonTree level = levels.GetSubJsonTree(levelID);
			
			if (level != null)
			{
				level.prototype = info;
				return level;
			}
		}
		
		return info;			
	}

	/// <summary>
	/// The first area in "big_areas" is always open, and an unlisted id never is. Any other area
	/// needs the player level to reach its activate_level and the final level of the previous
	/// area's final dungeon to be passed. Example: for big_areas [A, B, C], C checks the last level
	/// of B's last dungeon. Exceptions give false.
	/// </summary>
	public bool IsAreaActivate(string areaID)
	{
		try
		{
			List<string> areaIDs = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
			int index = areaIDs.IndexOf(areaID);
			
			if(index == 0)
				return true;
			
			if(index == -1)
				return false;
			
			JsonTree curArea = ConfigManager.GetConfig("mainline_area").GetSubJsonTree(areaID);
			if (curArea.GetInt("activate_level") > m_propCtrl.GetInt("level"))
				return false;
			
			string preAreaID = areaIDs[index - 1];
			
			JsonTree area = GetArea(preAreaID);
			List<string> dungeonIDs = area.GetStringList("dungeon_ids");
			string dungeonID = dungeonIDs[dungeonIDs.Count - 1];
			
			JsonTree dungeon = GetDungeon(area, dungeonID);
			List<string> levelIDs = dungeon.GetStringList("level_ids");
			string levelID = levelIDs[levelIDs.Count - 1];
			
			JsonTree level = GetLevel(dungeon, levelID);
			
			return IsLevelPass(level);
		}
		catch(Exception e)
		{
			GlobalManager.LogException(e);
			return false;
		}
	}
	
	/// <summary>
	/// The area must be active. The first dungeon listed is then open, and any later one needs the
	/// previous dungeon's final level passed.
	/// </summary>
	public bool IsDungeonActivate(string areaID, string dungeonID)
	{
		try
		{
			if (!IsAreaActivate(areaID))
				return false;
			
			JsonTree area = GetArea(areaID);
			
			List<string> dungeonIDs = area.GetStringList("dungeon_ids");
			int index = dungeonIDs.IndexOf(dungeonID);
			
			if(index == -1)
				return false;
			
			if(index == 0)
				return true;
			
			JsonTree dungeon = GetDungeon(area, dungeonIDs[index - 1]);
			List<string> levelIDs = dungeon.GetStringList("level_ids");
			string levelID = levelIDs[levelIDs.Count - 1];
			
			return IsLevelPass(GetLevel(dungeon, levelID));
		}
		catch(Exception e)
		{
			GlobalManager.LogException(e);
			return false;
		}
	}
	
	/// <summary>
	/// A level counts as passed if any one of the three holds: a pass flag, at least one star, or a
	/// once flag.
	/// </summary>
	public bool IsLevelPass(JsonTree level)
	{
		return level.GetBool("pass") || level.GetInt("star_level") > 0 || level.GetBool("once");
	}
	
	public int GetLevelPassCount(string levelID)
	{
		JsonTree level = GetLevel(levelID);
		return level.GetInt("pass_count");
	}

	/// <summary>
	/// Three stars is the maximum, matching the 3 per level counted in GetDungeonStarCount.
	/// </summary>
	public bool IsLevelMaxStarPass(string levelID)
	{
		JsonTree level = GetLevel(levelID);
		return level.GetInt("star_level") == 3;
	}
	
	/// <summary>
	/// Treasure levels depend only on their condition level being passed and skip the area and
	/// dungeon checks. A condition id that is empty or equal to the level itself is logged as a
	/// config error and gives false. A normal level needs its dungeon active, and then the previous
	/// entry in level_ids passed.
	/// </summary>
	public bool IsMainlineLevelActivate(string levelID)
	{
		try
		{
			JsonTree levelCfg = ConfigManager.GetConfig("levels", levelID);
			string areaID = levelCfg.GetString("area_id");
			string dungeonID = levelCfg.GetString("dungeon_id");
			
			JsonTree area = GetArea(areaID);
			JsonTree dungeon = GetDungeon(area, dungeonID);
			JsonTree self = GetLevel(dungeon, levelID);
			
			if(self.GetEnum<MAINLINE_LEVEL_TYPE>("type") == MAINLINE_LEVEL_TYPE.Treasure)
			{
				string conditionLevelID = self.GetString("condition_level_id");
				JsonTree conditionLevel = GetLevel(dungeon, conditionLevelID);

				if(levelID == conditionLevelID || string.IsNullOrEmpty(conditionLevelID))
				{
					GlobalManager.LogException(new Exception("mainline condition_level_id config error, level id" + 
						areaID + "_" + dungeonID + "__" + levelID));
					return false;
				}

				return IsLevelPass(conditionLevel);
			}
			
			if(!IsDungeonActivate(areaID, dungeonID))
				return false;
			
			List<string> levelIDs = dungeon.GetStringList("level_ids");
			int index = levelIDs.IndexOf(levelID);
			
			if (index == -1)
				return false;
			
			if (index == 0)
				return true;
			
			// The previous level is fetched through the full-path GetLevel(string) rather than
			// through the dungeon tree.
			JsonTree preLevel = GetLevel(levelIDs[index - 1]);
			
			return IsLevelPass(preLevel);
		}
		catch(Exception e)
		{
			GlobalManager.LogException(e);
			return false;
		}
	}

	public List<JsonTree> GetLevelList(JsonTree area, JsonTree dungeon)
	{
		List<JsonTree> levels = new List<JsonTree>();
		
		List<string> ids = dungeon.GetStringList("level_ids");
		for(int i=0; i < ids.Count; i++)
		{
			string id = ids[i];
			JsonTree level = GetLevel(dungeon, id);
			levels.Add(level);
		}
		
		return levels;
	}
	
	public List<JsonTree> GetTreasureLevelList(JsonTree area, JsonTree dungeon)
	{
		List<JsonTree> levels = new List<JsonTree>();
		
		List<string> ids = dungeon.GetStringList("treasure_level_ids");
		for(int i=0; i < ids.Count; i++)
		{
			string id = ids[i];
			JsonTree level = GetLevel(dungeon, id);
			levels.Add(level);
		}
		
		return levels;
	}
	
	/// <summary>
	/// Checks the resets already bought today against the maximum, then the diamond price of the
	/// next reset against the balance. It then asks for confirmation and sends the request only
	/// when button index 1 is pressed. cb runs after the server responds.
	/// </summary>
	public void ResetBossLevel(string areaID, string dungeonID, string levelID, EventDelegate.Callback cb)
	{
		JsonTree levelProp = GetLevel(levelID);
		int curTimes = GetBossLevelCurResetTimes(levelProp);
		int maxTimes = GetBossLevelMaxResetTimes();

		if (curTimes >= maxTimes)
		{
			UIMgr.instance.ShowMessage("s_buy_times_used_up");
			return;
		}

		int needDiamond = GetResetBossLevelNeedDiamond(curTimes);

		if (m_propCtrl.GetInt("diamond") < needDiamond)
		{
			UIMgr.instance.ShowMessage("s_error_no_enough_diamond");
			return;
		}
		
		UIMgr.instance.ShowMessageBox(
			string.Format(Localization.Get("s_buy_mainline_boss_level_times_tips"), needDiamond, curTimes),
			MessageBoxMode.OK_CANCEL,
			delegate (JsonTree buttonRet)
			    {
				int clickButtonIdx = buttonRet.GetInt("btnIndex");
				if(clickButtonIdx == 1)
				{
					JsonTree req = new JsonTree();
					req.SetString("area_id", areaID);
					req.SetString("dungeon_id", dungeonID);
					req.SetString("level_id", levelID);
					GlobalManager.requestMgr.Request("/mainline/resetBossLevelTimes", req,
					                                 delegate (string url, JsonTree request, string error_, JsonTree data)
					                                 {
						if (cb != null)
							cb.Invoke();
					});
				}
			});
	}

	/// <summary>
	/// The price depends on how many resets were already bought: with 0 bought, the cost comes from
	/// GetBuyResourceCfg(0).
	/// </summary>
	public int GetResetBossLevelNeedDiamond(int times)
	{
		JsonTree buyResourceCfg = GlobalManager.main_actor.GetMainActorController().GetBuyResourceCfg(times);
		return buyResourceCfg.GetInt("reset_mainline_boss_level");
	}

	/// <summary>
	/// Returns the stored reset_times, or 0 once GetCurTimes treats its reset window as past.
	/// </summary>
	public int GetBossLevelCurResetTimes(JsonTree levelprop)
	{
		DateTime lastResetTime = levelprop.GetTime("reset_times_reset_time");
		int curTimes = levelprop.GetInt("reset_times");
		int maxTimes = GetBossLevelMaxResetTimes();
		return GetCurTimes(lastResetTime, curTimes);
	}

	public int GetBossLevelMaxResetTimes()
	{
		return GlobalManager.main_actor.GetMainActorController().max_reset_mainline_boss_level_times;
	}

	/// <summary>
	/// 获取指定LEVEL的剩余可挑战次数
	/// </summary>
	/// <returns>The surplus battle times.</returns>
	/// <param name="lastResetTime">Last reset time.</param>
	/// <param name="curTimes">Current times.</param>
	/// <param name="maxTimes">Max times.</param>
	public int GetSurplusBattleTimes(DateTime lastResetTime, int curTimes, int maxTimes)
	{
		// Clamps at zero. Example: with maxTimes 5, cur 2 gives 3 and cur 7 gives 0.
		int cur = GetCurTimes(lastResetTime, curTimes);
		if(cur >= maxTimes)
			return 0;
		
		return maxTimes - cur;
	}

	public int GetSurplusTimes(JsonTree prop)
	{
		DateTime cur_times_reset_time = prop.GetTime("cur_times_reset_time");
		int cur_times = prop.GetInt("cur_times");
		int free_times = prop.GetInt("free_times");

		return GetSurplusBattleTimes(cur_times_reset_time, cur_times, free_times);
	}
	
	/// <summary>
	/// 获取当前已挑战次数
	/// </summary>
	/// <returns>The current times.</returns>
	/// <param name="lastResetTime">Last reset time.</param>
	/// <param name="curTimes">Current times.</param>
	public int GetCurTimes(DateTime lastResetTime, int curTimes)
	{
		// The stored count is dropped to 0 when XDateEx.GetHoursBetween reports at least 24 hours
		// between the stored reset time and today's 6:00 reset. Otherwise the stored count stands.
		if (XDateEx.GetHoursBetween(lastResetTime, this.todayResetTime) >= 24)
		{
			return 0;
		}
		else
		{
			return curTimes;
		}
	}
	
	/// <summary>
	/// 今天FB重置时间
	/// </summary>
	/// <value>The today reset time.</value>
	public DateTime todayResetTime
	{
		get
		{
			// The daily boundary for all battle and reset counters, hour 6, minute 0, as built by
			// XDateEx.
			return XDateEx.GetSpecifiedHourTime(6, 0);
		}
	}
	
	#endregion
	
	#region sweeps
	
	public int multiExploreTimes
	{
		// This and the other two sweep values come from "misc" config, and both counts default to
		// 10 when the key is missing.
		get{return ConfigManager.GetConfig("misc").GetInt("mainline_multi_explore_times", 10);}
	}
	
	public int multiSweepsTimes
	{
		get{return ConfigManager.GetConfig("misc").GetInt("mainline_multi_sweeps_times", 10);}
	}

	public string sweepsTicketItemID
	{
		get{return ConfigManager.GetConfig("misc").GetString("sweeps_use_item_id");}
	}
	
	/// <summary>
	/// The order of checks is team, VIP level for multi-sweep, then count, then tickets. A single
	/// sweep costs 1 ticket. A multi-sweep uses multiSweepsTimes, except on Boss levels, where it
	/// uses the remaining boss times. Example: a multi-sweep on a boss level with 2 tries left
	/// needs 2 tickets.
	/// </summary>
	public void SweepsLevel(JsonTree levelInfo, bool multi, UIEventCallback callback)
	{
		if(this.team.Count < 1)
		{
			UIMgr.instance.ShowMessage("s_not_enough_team_hero");
			return;
		}

		int needVipLevel = ConfigManager.misc.GetInt("mainline_multi_sweeps_vip");
		if (multi && m_propCtrl.GetInt("vip_level") < needVipLevel)
		{
			string message = string.Format(Localization.Get("s_error_multi_sweep_need_vip"), needVipLevel);
            UIMgr.instance.ShowMessage(message);
            return;
        }
		
		JsonTree levelProp = GetLevel(levelInfo.GetString("level_id"));

		int times = 1;
		if (multi)
		{
			times = multiSweepsTimes;
			
			if(levelProp.GetEnum<MAINLINE_LEVEL_TYPE>("type") == MAINLINE_LEVEL_TYPE.Boss)
			{
				times = this.GetSurplusTimes(levelProp);
			}
		}
		
		if (times <= 0)
		{
			UIMgr.instance.ShowMessage("s_mainline_not_enough_times");
			return;
		}
		
		if (GlobalManager.main_actor.GetItemController().GetItemCount(this.sweepsTicketItemID) < times)
		{
			JsonTree item = ConfigManager.GetConfig("item", sweepsTicketItemID);
            UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_sweeps_ticket_not_enough"), Localization.Get(item.GetString("name"))));
            return;
        }
		
		JsonTree request = new JsonTree();
		request.SetString("area_id", levelInfo.GetString("area_id"));
		request.SetString("dungeon_id", levelInfo.GetString("dungeon_id"));
		request.SetString("level_id", levelInfo.GetString("level_id"));
		request.SetBool("multi", multi);
		GlobalManager.requestMgr.Request("/mainline/sweepsLevel", request,
		                              delegate (string url, JsonTree body, string error, JsonTree retmsg)
                                      {
			// Any server error other than "ok" is shown. The VIP error is reformatted with the
			// locally read needVipLevel, so the message carries the number.
			if (error != "ok")
			{
				if (error == "s_error_multi_sweep_need_vip")
				{
                    string message = string.Format(Localization.Get("s_error_multi_sweep_need_vip"), needVipLevel);
                    UIMgr.instance.ShowMessage(message);
				}
				else
				{
					UIMgr.instance.ShowMessage(error);
				}
				return;
			}
			
			if (callback != null)
				callback(retmsg);
		}, true, true);
	}
	#endregion
	
	#region team

	/// <summary>
	/// Team keys are hero uids, so membership is a key match against the hero's "uid".
	/// </summary>
	public bool IsInTeam(JsonTree hero)
	{
		foreach(var o in this.team)
		{
			if (o.Key == hero.GetString("uid"))
				return true;
		}
		
		return false;
	}

	public JsonTree team
	{
		// May be null when the player has no mainline team stored.
		get{return m_propCtrl.GetSubJsonTree("mainline.team");}
	}

    /// <summary>
    /// Unlike the enumerator, every key is resolved without skipping unknown uids. The result is
    /// then sorted with FormationController.SortHeros.
    /// </summary>
    public List<JsonTree> GetTeamHeros()
    {
        List<JsonTree> teams = new List<JsonTree>();
		JsonTree team = this.team;

		if(team == null)
		{
			// 上阵队列为空
			return teams;
		}
		
		HeroController heroCtrl = this.gameObject.GetHeroController();
        foreach(var o in this.team)
        {
            teams.Add(heroCtrl.GetHeroByUID(o.Key));
        }

        FormationController.SortHeros(teams);

        return teams;
    }

    /// <summary>
    /// Sums HeroController.GetCombatPower over the sorted team from GetTeamHeros.
    /// </summary>
    public int GetTeamCombatPower()
    {
        List<JsonTree> teams = GetTeamHeros();
        
        int combatPower = 0;
        foreach (JsonTree hero in teams)
        {
            combatPower += HeroController.GetCombatPower(hero);
        }
        
        return combatPower;
    }

	#endregion

	#region ui
	
	/// <summary>
	/// Walks areas in order and stops at the first inactive one, then does the same for that area's
	/// dungeons and then its levels. It returns the deepest unlocked level, or null if none of that
	/// dungeon's levels is active.
	/// </summary>
	string GetLastActivateLevelID()
	{
		List<string> areaIDs = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
		
		string activateAreaID = null;
		
		foreach(var areaID in areaIDs)
		{
			if(IsAreaActivate(areaID))
			{
				activateAreaID = areaID;
			}
			else
			{
				break;
			}
		}
		
		JsonTree area = GetArea(activateAreaID);
		List<string> dungeonIDs = area.GetStringList("dungeon_ids");
		
		string activateDungeonID = null;
		
		foreach(var dungeonID in dungeonIDs)
		{
			if(IsDungeonActivate(activateAreaID, dungeonID))
			{
				activateDungeonID = dungeonID;
			}
			else
			{
				break;
			}
		}
		
		JsonTree dungeon = GetDungeon(area, activateDungeonID);
		List<string> levelIDs = dungeon.GetStringList("level_ids");
		
		string activateLevelID = null;
		
		foreach(var levelID in levelIDs)
		{
			if(IsMainlineLevelActivate(levelID))
			{
				activateLevelID = levelID;
			}
			else
			{
				break;
			}
		}
		
		return activateLevelID;
	}
	
	public void ShowLevelUI(string levelID, bool isCheckLevelActivate = false)
	{
		// Starts the coroutine and returns at once, so callers are not told when the UI has
		// opened.
		StartCoroutine(ShowLevelUIAsync(levelID, isCheckLevelActivate));
	}
	
	// 显示相应的关卡界面
	public IEnumerator ShowLevelUIAsync(string levelID, bool isCheckLevelActivate = false)
	{
		// "0" means open the player's latest unlocked level.
		if(levelID == "0")
		{
			levelID = GetLastActivateLevelID();
		}
		
		JsonTree levelCfg = ConfigManager.GetConfig("levels", levelID);
		if(levelCfg == null)
		{
			GlobalManager.LogException(new Exception("level not exist.level id:" + levelID));
			yield break;
		}
		string areaID = levelCfg.GetString("area_id");
		string dungeonID = levelCfg.GetString("dungeon_id");
		bool levelActivate = IsMainlineLevelActivate(levelID);
		//检测是否激活
		if(!levelActivate)
		{
			// An inactive level is blocked only when isCheckLevelActivate is set; otherwise the UI
			// still opens for it.
			if(isCheckLevelActivate)
			{
				UIMgr.instance.ShowMessage("s_level_not_activate");
				yield break;
			}
		}

		// Opens DungeonUI at the level's area and dungeon with the level as sub_ui, and waits
		// until that UI's own coroutine finishes.
		yield return StartCoroutine(UIMgr.instance.ShowUIAsync("DungeonUI",
			JsonTree.Create("areaID", areaID, "dungeonID", dungeonID, "sub_ui", levelID),
			false));
	}
	#endregion
}
