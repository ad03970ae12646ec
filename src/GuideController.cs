/*
 * Tracks which interface points need the player's attention and starts tutorial guides for the
 * local player. It also shows new-feature tips when the player reaches the required level. Point
 * states live in a dictionary keyed by dotted paths such as "actor.hero.<uid>.skill". Each set or
 * cleared path updates counters on every ancestor path, so a parent reports pending work while any
 * descendant does. Screen and level events call CheckGuideList with a check-time label, which
 * filters the guide type config and runs the matching condition check. It then starts at most one
 * unfinished guide and reports completion to the server from that guide's finish callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 指引控制器
/// </summary>
public class GuideController : XActorBehaviour
{
	// 角色属性控制器
	private PropController m_propCtrl;
	// 英雄控制器
	private HeroController m_heroCtrl;
    //道具控制器
    private ItemController m_itemCtrl;
    //任务控制器
    private TaskController m_taskCtrl;

    //指引属性
    private JsonTree m_guideProp;
    //节点可操作状态
    private Dictionary<string, int> m_nodeStates = new Dictionary<string, int>();
    //指引节点信息
    private JsonTree m_guideNodes;
    //指引触发方式描述配置
    private JsonTree m_guideTypeCfg;
    //指引列表配置
    private JsonTree m_guideListCfg;

    /// <summary>
    /// 执行开始
    /// </summary>
    protected override void OnStart()
	{
		// Runs the base start logic before this class reads the controllers attached to the same
		// game object.
		base.OnStart();

        // Point states start empty on every start, so all points read as not needing attention
        // until SetHandleState flags them again.
        m_nodeStates.Clear();
        m_guideNodes = new JsonTree();

        // The controllers are cached once here, so the check methods that use these fields depend
        // on OnStart having already run.
        m_propCtrl = gameObject.GetPropController();
		m_heroCtrl = gameObject.GetHeroController();
        m_itemCtrl = gameObject.GetItemController ();
        m_taskCtrl = gameObject.GetTaskController ();
        // Finish flags are read from the "guide" subtree of the player properties, keyed by each
        // guide type's config id.
        m_guideProp = m_propCtrl.GetSubJsonTree("guide");
        // Guide type entries are scanned in enumeration order by CheckGuideList, and that order
        // decides which guide wins when several qualify.
        m_guideTypeCfg = ConfigManager.GetConfig("newbie_guide_type");
        m_guideListCfg = ConfigManager.GetConfig("guide_list");
    }

    /// <summary>
    /// 节点是否要处理
    /// </summary>
    public bool IsNeedHandle(string fullNodeName)
    {
        // A stored value above zero means pending: 1 for a leaf that was set directly, or a count
        // of flagged descendants for an ancestor. Paths that were never set return false rather
        // than throwing.
        return m_nodeStates.ContainsKey(fullNodeName) && m_nodeStates[fullNodeName] > 0;
    }

    /// <summary>
    /// 节点是否要处理
    /// </summary>
    public bool IsHeroNeedHandle(string heroUID)
    {
        // These helpers only build paths in the dotted tree. Because SetHandleState counts
        // descendants, this returns true while any point under "actor.hero.<uid>" is flagged, such
        // as its skill or soul_equips node.
        string nodeName = "actor.hero." + heroUID;
        return IsNeedHandle(nodeName);
    }

    /// <summary>
    /// 节点是否要处理
    /// </summary>
    public bool IsHeroSoulEquipsNeedHandle(string heroUID)
    {
        // Pending while the soul equip node is set directly or while any
        // "actor.hero.<uid>.soul_equips.<id>" point beneath it is flagged.
        string nodeName = "actor.hero." + heroUID + ".soul_equips";
        return IsNeedHandle(nodeName);
    }

    public bool IsHeroMemorysNeedHandle(string heroUID)
    {
        string nodeName = "actor.hero." + heroUID + ".memory";
        return IsNeedHandle(nodeName);
    }

    /// <summary>
    /// 节点是否要处理
    /// </summary>
    public bool IsHeroSoulEquipNeedHandle(string heroUID, string soulEquipID)
    {
        // This is the leaf-level path, and flagging it also raises the ".soul_equips" node and the
        // hero node through SetHandleState.
        string nodeName = "actor.hero." + heroUID + ".soul_equips." + soulEquipID;
        return IsNeedHandle(nodeName);
    }

    /// <summary>
    /// 节点是否要处理
    /// </summary>
    public bool IsHeroSkillNeedHandle(string heroUID)
    {
        string nodeName = "actor.hero." + heroUID + ".skill";
        return IsNeedHandle(nodeName);
    }

    /// <summary>
    /// 设置节点事件监听
    /// </summary>
    /// <param name="fullNodeName">节点名</param>
    /// <param name="behaviour">监听脚本</param>
    /// <param name="csfunc">触发后回调函数</param>
    public void SetEventListener(string fullNodeName, MonoBehaviour behaviour, CsCallbackFunc csfunc)
    {
        EventController mainEvtCtrl = GlobalManager.main_actor.GetEventController();
        // The listener is registered under the same "ui_guide_point." prefix that SetHandleState
        // fires with, so a callback runs whenever that exact path changes state.
        mainEvtCtrl.SetEventListener("ui_guide_point." + fullNodeName, behaviour, csfunc);
    }

    /// <summary>
    /// 设置节点可处理状态
    /// </summary>
    /// <param name="fullNodeName">节点ID</param>
    /// <param name="state">可处理状态</param>
    public void SetHandleState(string fullNodeName, bool state)
    {
        bool ostate = false;
        if (m_nodeStates.ContainsKey(fullNodeName))
        {
            ostate = m_nodeStates[fullNodeName] > 0;
        }

        // A call that repeats the current state returns early, so ancestor counters are never
        // incremented or decremented twice for the same leaf.
        if (ostate == state)
        {
            // 相同状态
            return;
        }

        int value = state ? 1 : 0;
        // The path itself always holds 1 or 0, unlike its ancestors, which hold counts.
        m_nodeStates[fullNodeName] = value;

        int flag = state ? 1 : -1;
        // Walks every proper prefix of the path. For "actor.hero.7.skill" set to true, the loop
        // visits "actor", "actor.hero" and "actor.hero.7" and adds 1 to each, creating a missing
        // entry with 1.
        string[] parts = fullNodeName.Split(new char[] { '.' });
        string upNodeName = string.Empty;
        for (int i = 0; i < parts.Length - 1; ++i)
        {
            if (string.IsNullOrEmpty(upNodeName)) upNodeName = parts[i];
            else upNodeName = upNodeName + "." + parts[i];

            if (m_nodeStates.ContainsKey(upNodeName))
            {
                int cv = m_nodeStates[upNodeName];
                // On clearing, each existing ancestor loses 1 and is clamped at zero. Missing
                // ancestors are not created, since only a positive count matters to IsNeedHandle.
                int ov = Mathf.Max(0, cv + flag);
                m_nodeStates[upNodeName] = ov;
            }
            else
            {
                if (state) m_nodeStates.Add(upNodeName, 1);
            }
        }

        EventController mainEvtCtrl = gameObject.GetEventController();
        // Only the changed path fires an event, so listeners on an ancestor path are not notified
        // when its counter changes.
        mainEvtCtrl.FireEvent("ui_guide_point." + fullNodeName, JsonTree.Empty);
    }

    /// <summary>
    /// 检查是否有新功能开启提示
    /// </summary>
    public void CheckNewFunctionActivate()
    {
        JsonTree featrueCfg = ConfigManager.GetConfig("feature");
        // Reads the main actor's level, so this checks the local player even when called on
        // another actor.
        int level = GlobalManager.main_actor.GetPropController().GetInt("level");
        foreach (KeyValuePair<string, object> pair in featrueCfg)
        {
            JsonTree cfg = pair.Value as JsonTree;
            bool isClose = cfg.GetBool("is_close");
            if (!isClose)
            {
                // Only the first entry of limit_level is compared, and only by exact equality, so
                // a tip shows at exactly that level. A level of 10 with limit_level [10, 20] shows
                // the tip, while level 11 does not.
                int limitLevel = cfg.GetIntList("limit_level")[0];
                if (limitLevel == level)
                {
                    UINewFunction.ShowNewFunctionTip(pair.Key);
                }
            }
        }
    }

    /// <summary>
    /// 指引是否已经完成
    /// </summary>
    public bool GetGuideIsFinishFlag(JsonTree cfg)
    {
        string typeID = cfg.GetString("id");

        // A guide counts as finished only when the subtree holds a true value under its id.
        return m_guideProp.GetBool(typeID);
    }

    /// <summary>
    /// 设置指引完成标志
    /// </summary>
    private void SetGuideIsFinishFlag(string guideTypeID)
    {
        // Only sends the request. m_guideProp is not changed here, so the finished state seen by
        // GetGuideIsFinishFlag depends on the player properties being updated afterwards.
        GlobalManager.requestMgr.Request("/guide/setFinishFlag", JsonTree.Create("type_id", guideTypeID), null, true, false);
    }

    /// <summary>
    /// 检查指引列表
    /// </summary>
    private void CheckGuideList(string checkTimeType)
    {
        // Filters the guide type config by check_time, skips finished entries, and runs the
        // type-specific check. The first entry that needs a guide is started, and the break ends
        // the scan, so one call starts at most one guide.
        foreach(KeyValuePair<string, object> pair in m_guideTypeCfg)
        {
            JsonTree cfg = pair.Value as JsonTree;
            string checkTime = cfg.GetString("check_time");
            if (checkTime != checkTimeType)
            {
                continue;
            }

            string type = cfg.GetString("type");

            if (GetGuideIsFinishFlag(cfg))
            {
                continue;
            }

            // Each check fills data with the parameters handed to the guide manager, such as a
            // hero id and slot or skill index. It may leave data null when the guide needs no
            // parameters.
            JsonTree data = null;
            bool needGuide = false;
            switch (type)
            {
                case "first_on_equip":
                    needGuide = CheckOnEquipGuide(cfg, out data);
                    break;
                case "first_activate_skill":
                    needGuide = CheckCanActivateSkillGuide(cfg, out data);
                    break;
                case "new_mainline_dungeon":
                    needGuide = CheckNewDungeonActivateGuide(cfg, out data);
                    break;
                case "first_treasure_level":
                    needGuide = CheckFirstTreasureActivateGuide(cfg, out data);
                    break;
                case "activate_new_hero":
                    needGuide = CheckActivateNewHeroGuide(cfg, out data);
                    break;
                case "adjust_team":
                    needGuide = CheckAdjustTeamGuide(cfg, out data);
                    break;
                case "handbook":
                    needGuide = CheckHandBookGuide(cfg, out data);
                    break;
                case "daily_task_upgrade_skill":
                    needGuide = CheckDailyTaskUpgradeSkill(cfg, out data);
                    break;
                case "new_feature_open":
                    needGuide = CheckNewFeatureOpenGuide(cfg, out data);
                    break;
                case "activate_hero_memory":
                    needGuide = CheckActivateHeroMemory(cfg, out data);
                    break;
                default:
                    // Any type not listed falls to CheckGuide, which always returns true, so such
                    // a guide starts as soon as its check_time matches and it is unfinished.
                    needGuide = CheckGuide(cfg, out data);
                    break;
            }

            if (needGuide)
            {
                string guideTypeID = cfg.GetString("id");
                // The type id is copied into a local before the delegate captures it, and the
                // finish flag is only requested when the guide manager invokes the callback.
                GlobalManager.instance.guideMgr.StartGuide(cfg, data, delegate {
                    SetGuideIsFinishFlag(guideTypeID);
                });
                break;
            }
        }
    }

    /// <summary>
    /// 主线界面显示后
    /// </summary>
    public void OnMainlineUIShow()
    {
        // Each of these entry points only supplies the check_time label that guide type config
        // entries are matched against.
        CheckGuideList("mainline_ui_show");
    }

    /// <summary>
    /// 关卡场景面板show后
    /// </summary>
    public void OnMainlineDungeonUIShow()
    {
        CheckGuideList("dungeon_ui_show");
    }

    /// <summary>
    /// 关卡胜利
    /// </summary>
    public void OnMainlineLevelWin() {
        CheckGuideList("mainline_pass");
    }

    /// <summary>
    /// 游戏开始
    /// </summary>
    private void OnGameStart()
    {
        CheckGuideList("game_start");
    }

    public void OnMainUIShow(){
        CheckGuideList("city");
    }

    /// <summary>
    /// 新副本开启指引
    /// </summary>
    private bool CheckNewDungeonActivateGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        MainlineController mainlineCtrl = gameObject.GetMainlineController();
        
        List<string> areas = ConfigManager.GetConfig("mainline").GetStringList ("big_areas");
        // This condition is fixed to the first big area's second dungeon and that dungeon's first
        // level. It expects the first area to list at least two dungeon ids and that dungeon to
        // list at least one level.
        string firstAreaID = areas [0];
        JsonTree firstArea = mainlineCtrl.GetArea(firstAreaID);
        List<string> dungeonIDs = firstArea.GetStringList("dungeon_ids");
        string secondDungeonID = dungeonIDs[1];
        JsonTree secondDungeon = mainlineCtrl.GetDungeon(firstArea, secondDungeonID);
        List<string> levelIDs = secondDungeon.GetStringList("level_ids");

        // True only in the window after the second dungeon unlocks and before its first level is
        // cleared.
        if (mainlineCtrl.IsDungeonActivate(firstAreaID, secondDungeonID)
            && !mainlineCtrl.IsLevelPass(mainlineCtrl.GetLevel(levelIDs[0])))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 首次获得宝物激活指引
    /// </summary>
    private bool CheckFirstTreasureActivateGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        MainlineController mainlineCtrl = gameObject.GetMainlineController();

        List<string> areas = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
        string treasureLevelID = null;

        // Areas and dungeons are searched in config order, and the outer check stops the area loop
        // once an id has been found. The result is the first treasure level of the first dungeon
        // that has any.
        foreach (string areaID in areas)
        {
            if (!string.IsNullOrEmpty(treasureLevelID))
            {
                break;
            }

            JsonTree area = mainlineCtrl.GetArea(areaID);
            List<string> dungeonIDs = area.GetStringList("dungeon_ids");

            foreach (string dungeonID in dungeonIDs)
            {
                JsonTree dungeon = mainlineCtrl.GetDungeon(area, dungeonID);

                List<string> treasureIDs = dungeon.GetStringList("treasure_level_ids");

                if (treasureIDs.Count > 0)
                {
                    treasureLevelID = treasureIDs[0];
                    break;
                }
            }
        }

        // True when that treasure level is activated in the mainline but not yet passed.
        if (!mainlineCtrl.IsLevelPass(mainlineCtrl.GetLevel(treasureLevelID))
             && mainlineCtrl.IsMainlineLevelActivate(treasureLevelID))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 穿戴魂装
    /// </summary>
    private bool CheckOnEquipGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null; 

        string slotID;
        string heroID = GetCanOnEquipHeroID(out slotID);

        if (!string.IsNullOrEmpty(heroID))
        {
            // The guide receives the hero's config id, not its uid, together with the slot index
            // as a string.
            ps = JsonTree.Create("hero_id", heroID, "slot_id", slotID);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 获取可装备魂装英雄
    /// </summary>
    private string GetCanOnEquipHeroID(out string slotID)
    {
        HeroController heroCtrl = gameObject.GetHeroController();
        SoulEquipController soulEquipCtrl = gameObject.GetSoulEquipController();
        slotID = null;
        ItemController itemCtrl = gameObject.GetItemController();

        // For each hero and each activated soul equip, this looks up the config for the next star
        // level, whose need_item list gives one material per slot index. An equip with no next
        // star level config is skipped.
        foreach (JsonTree heroObj in heroCtrl)
        {
            string heroUID = heroObj.GetString("uid");
            string heroID = heroObj.GetString("id");
            JsonTree hero = heroCtrl.GetHeroByUID(heroUID);

            List<JsonTree> equipCfgs = SoulEquipController.GetSoulEquipList(hero);

            foreach (JsonTree equip in equipCfgs)
            {
                if (!soulEquipCtrl.IsActivate(equip))
                {
                    continue;
                }

                int starLevel = SoulEquipController.GetSoulEquipStarLevel(equip);
                int canAddStarLevel = starLevel + 1;
                //得到下星级材料ID列表
                JsonTree starLevelCfg = soulEquipCtrl.GetStarLevelCfg(equip.GetString("id"), canAddStarLevel);

                if (starLevelCfg == null)
                {
                    continue;
                }

                List<string> itemIDs = starLevelCfg.GetStringList("need_item");
                
                for (int i = 0; i < itemIDs.Count; ++i)
                {
                    // The first empty slot whose material this hero can wear and either owns or
                    // can compound is returned. If need_item is [a, b, c], slot 0 is filled and b
                    // has a count of 2, the result is slotID "1".
                    if (!soulEquipCtrl.IsOnEquip(equip, i.ToString()))
                    {
                        string itemID = itemIDs[i];
                        //得到材料配置
                        JsonTree itemCfg = ConfigManager.GetConfig("item", itemID);
                        //是否可穿戴
                        if (soulEquipCtrl.IsCanOnEquip(itemCfg, heroObj))
                        {
                            //可穿戴则剩余数量大于0或可合成
                            if(itemCtrl.GetItemCount(itemID) > 0 || itemCtrl.IsCanCompound(itemID))
                            {
                                slotID = i.ToString();
                                return heroID;
                            }
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// 激活技能
    /// </summary>
    private bool CheckCanActivateSkillGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        string heroID;
        int skillIdx;

        GetCanActivateSkillHeroInfo(out heroID, out skillIdx);

        // A skill index of -1 means nothing was found, and it is the only signal checked, since
        // heroID stays null in that case.
        if (skillIdx == -1)
        {
            return false;
        }
        ps = JsonTree.Create("hero_id", heroID, "skill_idx", skillIdx);
        return true;
    }

    /// <summary>
    /// 获取可激活技能英雄
    /// </summary>
    private void GetCanActivateSkillHeroInfo(out string heroID, out int skillIdx)
    {
        HeroController heroCtrl = gameObject.GetHeroController();
        SkillController skillCtrl = gameObject.GetSkillController();
        heroID = null;
        skillIdx = -1;

        // The inner break only leaves the skill loop, so later heroes are still scanned and
        // overwrite the result. The final result is the last hero in iteration order that has an
        // activatable skill, with the index of that hero's first such skill. A null hero entry
        // ends the scan and keeps whatever was found so far.
        foreach (JsonTree heroObj in heroCtrl)
        {
            if(heroObj == null)
            {
                return;
            }
            string heroUID = heroObj.GetString("uid");
            JsonTree hero = heroCtrl.GetHeroByUID(heroUID);

            List<JsonTree> skills = skillCtrl.GetSkillList(hero);
            int index = 0;
            foreach (JsonTree skill in skills)
            {
                if (skillCtrl.IsSkillCanAddActivatePoint(hero, skill))
                {
                    heroID = hero.GetString ("id");
                    skillIdx = index;
                    break;
                }
                ++index;
            }
        }
    }

    /// <summary>
    /// 激活新英雄指引
    /// </summary>
    private bool CheckActivateNewHeroGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        // The predicate accepts every hero, so all heroes that are not yet activated are
        // considered, in the order they are returned.
        List<JsonTree> heros = m_heroCtrl.GetNoActivateHeros(
            delegate(JsonTree o) { return true; }
        );

        foreach (JsonTree hero in heros)
        {
            string heroID = hero.GetString("id");
            int ownCount = m_itemCtrl.GetItemCount(hero.GetString("activate_item_id"));
            int needCount = hero.GetInt("activate_item_count");
            // Qualifies once the owned count reaches the requirement. Owning 10 items against a
            // need of 10 is enough.
            bool isOwn = ownCount >= needCount;
            if (isOwn)
            {
                ps = JsonTree.Create("hero_id", heroID);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 调整队伍引导
    /// </summary>
    private bool CheckAdjustTeamGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        // Triggers only when more than three heroes are owned, that is, from the fourth hero
        // onward. No parameters are passed.
        if(m_heroCtrl.ownHerosCount > 3)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 可领取图鉴奖励引导
    /// </summary>
    private bool CheckHandBookGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;
        HandbookController ctrl = GlobalManager.main_actor.GetHandbookController();
        // A null or empty type means no handbook reward can be taken.
        string handbookType = ctrl.GetCanTakeHandbookType();
        if (!string.IsNullOrEmpty(handbookType))
        {
            ps = JsonTree.Create("handbook_type", handbookType);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 新功能开启指引
    /// </summary>
    private bool CheckNewFeatureOpenGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;
        // For this guide type, the config's sub_type field is used as the feature id to test.
        string subTypeID = cfg.GetString("sub_type");
        FeatureController featureCtrl = gameObject.GetFeatureController();
        if (featureCtrl.IsFeatureOpen(subTypeID))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 武将回忆激活指引
    /// </summary>
    private bool CheckActivateHeroMemory(JsonTree cfg, out JsonTree ps)
    {
        ps = null;
        MemoryController memoryCtrl = gameObject.GetMemoryController();
        // Heroes are looked up by config id here, not uid. A null entry ends the scan with false,
        // and the first hero whose next memory can be activated is chosen.
        foreach (JsonTree heroObj in m_heroCtrl)
        {
            if (heroObj == null)
            {
                return false;
            }
            string heroID = heroObj.GetString("id");
            JsonTree hero = m_heroCtrl.GetHeroByID(heroID);
            JsonTree memory = MemoryController.GetNextMemoryNeedActivate(hero);
            bool canActivate = memoryCtrl.IsMemoryCanActivate(memory);
            if (canActivate)
            {
                ps = JsonTree.Create("hero_id", heroID);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 检查每日任务，提升技能点
    /// </summary>
    private bool CheckDailyTaskUpgradeSkill(JsonTree cfg, out JsonTree ps)
    {
        ps = null;
        string taskID = "1101";
        string heroID;
        int skillIdx;

        // Uses the same last-hero scan as GetCanActivateSkillHeroInfo, but tests whether a skill
        // point can be added rather than whether a skill can be activated.
        GetCanAddSkillPointHeroInfo(out heroID, out skillIdx);

        if (skillIdx == -1)
        {
            return false;
        }

        // Both a target skill and the open task are required. Parameters are only built when the
        // task is open, and the result follows the task state.
        bool isTaskOpen = m_taskCtrl.IsTaskOpen(taskID);
        if (isTaskOpen)
        {
            ps = JsonTree.Create("hero_id", heroID, "skill_idx", skillIdx);
        }

        return isTaskOpen;
    }

    /// <summary>
    /// 获取可加技能点英雄
    /// </summary>
    private void GetCanAddSkillPointHeroInfo(out string heroID, out int skillIdx)
    {
        HeroController heroCtrl = gameObject.GetHeroController();
        SkillController skillCtrl = gameObject.GetSkillController();
        heroID = null;
        skillIdx = -1;

        foreach (JsonTree heroObj in heroCtrl)
        {
            if (heroObj == null)
            {
                return;
            }
            string heroUID = heroObj.GetString("uid");
            JsonTree hero = heroCtrl.GetHeroByUID(heroUID);

            List<JsonTree> skills = skillCtrl.GetSkillList(hero);
            int index = 0;
            foreach (JsonTree skill in skills)
            {
                if (skillCtrl.IsSkillCanAddPoint(hero, skill))
                {
                    heroID = hero.GetString("id");
                    skillIdx = index;
                    break;
                }
                ++index;
            }
        }
    }

    /// <summary>
    /// 默认指引检查
    /// </summary>
    private bool CheckGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;
        // Always qualifies and passes no parameters, so the guide's finish flag and check_time
        // alone decide whether it starts.
        return true;
    }
}
