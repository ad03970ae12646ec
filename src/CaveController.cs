/*
 * Client side of the cave mode for the main player. Static cave and level definitions from config
 * are combined with the player's own cave data, which OnStart reads from the main actor's
 * properties. The lookups return the player entry linked to its config prototype when one exists,
 * and otherwise the config entry. Entering a level is checked locally and sent to the server; the
 * reply starts a battle whose over handler posts the result back and then shows the success or
 * failure screen. Team membership and cooldowns come from the same player properties.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System;

//! player.controller
public class CaveController : XActorBehaviour
{
    public JsonTree levelInfo
    {
        get { return m_levelInfo; }
    }

    /// <summary>
    /// Must run before the lookups below, since most of them read these fields.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();
        m_propCtrl = GlobalManager.main_actor.GetPropController();
        m_caveList = m_propCtrl.GetSubJsonTree("cave");
        m_propertyCdCtrl = GlobalManager.main_actor.GetPropertyCDController();
    }

    public void EnterCaveLevel(JsonTree levelInfo, JsonTree team)
    {
        string cave_id = levelInfo.GetString("cave_id");
        string cave_level_id = levelInfo.GetString("cave_level_id");
        var cave = GetCave(cave_id);
        var caveLevelProp = GetCaveLevel(cave, cave_level_id);

        string error;
        // error holds a localization key; the method aborts without sending any request.
        if (!IsCanEnterCaveLevel(cave, caveLevelProp, team, out error)) {
            UIMgr.instance.ShowMessage(Localization.Get(error));
            return;
        }

        JsonTree req = new JsonTree();
        req.SetString("cave_id", cave_id);
        req.SetString("cave_level_id", cave_level_id);
        req.SetSubJsonTree("team", team);

        GlobalManager.requestMgr.Request("/cave/enter", req, (url, req1, e, data) =>
        {
            // The current level is stored only once the server replies.
            m_levelInfo = levelInfo;
            
            // The battle config carries the map and spawn group from the level data and the drop
            // info from the reply. It also sets RequestLeaveLevel as the over handler, which
            // closes the enter, battle, leave loop.
            GlobalManager.instance.StartBattle("cave", JsonTree.Create("scene_name", caveLevelProp.GetString("map"), "spawn_group_name", caveLevelProp.GetString("spawn_id"),
                    "level_info", levelInfo, "max_battle_time", caveLevelProp.GetInt("max_battle_time"), "drop_info", data.GetSubJsonTree("drop_info"),
                    "a_player", gameObject, "on_over", new XEventHandler(RequestLeaveLevel)));

        }, true, false);
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: level activated, at least one team entry,
    /// spawn group configured. error becomes a localization key, or "ok" on success.
    /// </summary>
    public bool IsCanEnterCaveLevel(JsonTree cave, JsonTree caveLevel, JsonTree newTeam, out string error)
    {
        error = string.Empty;
        if (!IsCaveLevelActivated(caveLevel)) {
            error = "s_cave_level_not_activated";
            return false;
        }

        if (newTeam.Count < 1) {
            error = "s_no_enough_team_hero";
            return false;
        }

        var spawnId = caveLevel.GetString("spawn_id");
        if (SpawnMgr.IsSpawnNotConfigOrNull(spawnId)) {
            error = "s_error_no_spawn_monster";
            GlobalManager.LogException(new Exception("cave level id:" + caveLevel.GetString("id") + " not config spawn monster"));
            return false;
        }

        error = "ok";
        return true;
    }

    void RequestLeaveLevel(XEvent e)
    {
        string result = e.ps.GetString("result");
        JsonTree levelInfo = e.ps.GetSubJsonTree("level_info");
        int dead_count = e.ps.GetInt("dead_count");
        JsonTree req = new JsonTree();
        req.SetString("result", result);
        req.SetString("cave_id", levelInfo.GetString("cave_id"));
        req.SetString("cave_level_id", levelInfo.GetString("cave_level_id"));
        req.SetInt("dead_count", dead_count);
        GlobalManager.requestMgr.Request("/cave/leave", req, OnLeaveLevelReturn, true, false);
    }

    void OnLeaveLevelReturn(string url, JsonTree req, string error, JsonTree msg)
    {
        // A repeated request sends the player straight back to the city without any result screen.
        if (msg.GetBool("repeat_request")) {
            CityMgr.instance.EnterCity();
            return;
        }

        // Success is judged by the result string this client sent, not by the reply.
        if (req.GetString("result") == "success") {
            UILevelCombatSuccess.ShowCombatLevelSuccessUI("cave", msg.GetSubJsonTree("rewards"), team);
        } else {
            UILevelCombatFail.ShowCombatLevelFail("cave");
        }
    }

    public void UpdateTeam(JsonTree team, EventDelegate.Callback cb)
    {
        // Rejects a null or empty team locally; cb runs only after the server replies.
        if (team == null || team.Count < 1) {
            UIMgr.instance.ShowMessage("s_at_last_select_a_hero");
            return;
        }

        GlobalManager.requestMgr.Request("/cave/updateTeam", JsonTree.Create("team", team), (url, req, error, msg) => {
            if (cb != null) {
                cb();
            }
        }, true, false);
    }

    public JsonTree GetCave(string caveID)
    {
        JsonTree prototypeCave = ConfigManager.GetConfig("caves", caveID);
        if (prototypeCave == null) {
            Debug.LogError("unknown cave, id:" + caveID);
            return null;
        }
        
        JsonTree caves = m_caveList.GetSubJsonTree("caves");
        if (caves != null) {
            JsonTree cave = caves.GetSubJsonTree(caveID);
            if (cave != null) {
                // Sets the config entry as the player entry's prototype on every call, then
                // returns the player entry.
                cave.prototype = prototypeCave;
                return cave;
            }
        }

        // With no player data for this cave, the config definition itself is returned.
        return prototypeCave;
    }

    public JsonTree GetCaveLevel(JsonTree cave, string caveLevelID)
    {
        JsonTree prototypeCaveLevel = ConfigManager.GetConfig("cave_levels", caveLevelID);
        if (prototypeCaveLevel == null) {
            Debug.LogError("unknown cave level , id:" + caveLevelID);
            return null;
        }

        JsonTree levels = cave.GetSubJsonTree("levels"); 
        if (levels != null) {
            JsonTree level = levels.GetSubJsonTree(caveLevelID);
            if (level != null) {
                level.prototype = prototypeCaveLevel;
                return level;
            }
        }

        return prototypeCaveLevel;
    }

    /// <summary>
    /// A cave's activation level and activation state both come from its first entry in level_ids.
    /// </summary>
    public int GetCaveActivateLevel(JsonTree cave)
    {
        var levelJson = GetFirstCaveLevel(cave);
        return GetCaveLevelActivateLevel(levelJson);
    }

    public int GetCaveLevelActivateLevel(JsonTree caveLevel)
    {
        return caveLevel.GetInt("activate_level");
    }

    public JsonTree GetFirstCaveLevel(JsonTree cave)
    {
        var levelIds = cave.GetStringList("level_ids");
        return GetCaveLevel(cave, levelIds[0]);
    }

    public List<JsonTree> GetCaveList()
    {
        List<JsonTree> result = new List<JsonTree>();
        JsonTree caveCfg = ConfigManager.GetConfig("caves");
        List<string> keys = caveCfg.GetKeys();
        // Sorts ascending by the sort field: sort 3 against 1 gives 2, so the key with sort 1
        // comes first.
        keys.Sort((a, b) => {
            return caveCfg.GetSubJsonTree(a).GetInt("sort") - caveCfg.GetSubJsonTree(b).GetInt("sort");
        });
        foreach (string key in keys) {
            result.Add(GetCave(key));
        }

        return result;
    }

    public List<JsonTree> GetCaveLevelList(JsonTree cave)
    {
        List<JsonTree> result = new List<JsonTree>();
        List<string> cavelevelids = cave.GetStringList("level_ids"); 
        for (int i = 0; i < cavelevelids.Count; i++) {
            result.Add(GetCaveLevel(cave, cavelevelids[i]));
        }

        return result;
    }

    public bool IsCaveActivated(JsonTree cave)
    {
        return IsCaveLevelActivated(GetFirstCaveLevel(cave));
    }

    public bool IsCaveLevelActivated(JsonTree caveLevel)
    {
        // A missing activate flag counts as not activated.
        return caveLevel.GetBool("activate", false);
    }

    public int GetCaveCD(JsonTree cave)
    {
        string caveId = cave.GetString("id");
        // Cooldowns are keyed per cave as cave_cd_ plus the cave id.
        return m_propertyCdCtrl.GetRemainingSeconds("cave_cd_" + caveId);
    }

    public JsonTree team
    {
        get { return m_propCtrl.GetSubJsonTree("cave.team"); }
    }

    public List<JsonTree> GetTeamHeros()
    {
        List<JsonTree> team_heros = new List<JsonTree>();
        if (team == null) {
            return team_heros;
        }

        var heroCtrl = gameObject.GetHeroController();
        // Team keys are hero UIDs; each is resolved to that hero's data before the list is sorted
        // by line-up type in enum order.
        foreach (var item in team) {
            team_heros.Add(heroCtrl.GetHeroByUID(item.Key));
        }

        team_heros.Sort((e1, e2) => {
            HERO_LINEUP_TYPE t1 = heroCtrl.GetHeroLineUpType(e1);
            HERO_LINEUP_TYPE t2 = heroCtrl.GetHeroLineUpType(e2);
            return t1.CompareTo(t2);
        });

        return team_heros;
    }

    public int GetTeamCombatPower()
    {
        var team_heros = GetTeamHeros();
        int power = 0;
        foreach (var hero in team_heros) {
            power += HeroController.GetCombatPower(hero);
        }

        return power;
    }

    private JsonTree m_caveList;
    private JsonTree m_levelInfo;    // 当前关卡．
    private PropController m_propCtrl;
    private PropertyCDController m_propertyCdCtrl;
}
