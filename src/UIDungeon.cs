/*
 * Shows one dungeon of the mainline map as two rows of stages, ordinary and treasure, and lets the
 * player step to the neighbouring dungeon or area. OnShow resolves the area and dungeon from the
 * event. UpdateUI then reloads both level lists from the mainline controller, rebuilds their rows
 * and picks one level to select. SelectLevel highlights that level, scrolls it into view and opens
 * LevelInfoUI for it. The fields keep the current area, dungeon and selected level between calls,
 * and the previous and next buttons change them and rerun UpdateUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class UIDungeon : XUI
{
    JsonTree m_area;
    JsonTree m_dungeon;
    JsonTree m_curLevel;
    JsonTree m_preSelectLevel;
    /// <summary>
    /// Config entries in the same order as the rows of LevelList and TreasureLevelList. Row i of
    /// each XList is drawn from entry i, which SelectLevel relies on.
    /// </summary>
    List<JsonTree> m_levelList;
    List<JsonTree> m_treasureLevelList;

    ItemController       m_itemCtrl;
    MainlineController   m_mainlineCtrl;
    /// <summary>
    /// The level the screen falls back to selecting: the last activated ordinary level, or the
    /// first unpassed treasure level once that one is passed. It is rebuilt on every UpdateUI.
    /// </summary>
    JsonTree             m_lastActivateLevel;
    /// <summary>
    /// Level id passed as sub_ui. It is kept across navigation and looked up again in each newly
    /// shown dungeon.
    /// </summary>
    string m_preSelectLevelID;
	GuideController		m_guideCtrl;

    private UIDungeon()
    {
        this.isNeedGoBack = true;
        this.modal = MODAL_TYPE.MODAL_WITH_BLUR;
        this.uiType = UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent xevent)
    {
		m_guideCtrl = GlobalManager.main_actor.GetGuideController();
        base.OnShow(xevent);
		UIMgr.instance.ShowUI("SystemBar");
        try
        {
            string areaID = xevent.ps.GetString("areaID");
            string dungeonID = xevent.ps.GetString("dungeonID");
            m_preSelectLevelID = xevent.ps.GetString("sub_ui");

            // When either id is missing, the level config for sub_ui supplies both, so the screen
            // can be opened with a level id alone.
            if (string.IsNullOrEmpty(areaID) || string.IsNullOrEmpty(dungeonID))
            {
                JsonTree levelConfig = ConfigManager.GetConfig("levels", m_preSelectLevelID);
                areaID = levelConfig.GetString("area_id");
                dungeonID = levelConfig.GetString("dungeon_id");
            }

            m_itemCtrl = GlobalManager.main_actor.GetItemController();
            m_mainlineCtrl = GlobalManager.main_actor.GetMainlineController();
            m_area = m_mainlineCtrl.GetArea(areaID);
            var newDungeon = m_mainlineCtrl.GetDungeon(m_area, dungeonID);
            // The selected level is dropped only when the dungeon changes, so reopening the same
            // dungeon keeps the previous selection.
            if (m_dungeon != newDungeon)
            {
                m_curLevel = null;
                m_dungeon = newDungeon;
            }
            UpdateUI();
			
			// The guide controller is told only after the UI has been built; an exception above
			// skips this call.
			m_guideCtrl.OnMainlineDungeonUIShow();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void UpdateUI()
    {
        // Recomputed each time. It is non-null only if the sub_ui id resolves to a level of the
        // current dungeon.
        m_preSelectLevel = null;
        if (!string.IsNullOrEmpty(m_preSelectLevelID))
        {
            m_preSelectLevel = m_mainlineCtrl.GetLevel(m_dungeon, m_preSelectLevelID);
        }
        m_levelList = m_mainlineCtrl.GetLevelList(m_area, m_dungeon);
        m_treasureLevelList = m_mainlineCtrl.GetTreasureLevelList(m_area, m_dungeon);
        // Order matters: UpdateLevelList sets m_lastActivateLevel, UpdateTreasureLevelList may
        // replace it, and the selection below reads the result.
        UpdateLevelList();
        UpdateTreasureLevelList();
        UpdateSwitchBtns();

        // Selection priority: the requested level first. Next, the kept selection if the fallback
        // level is passed. Next, the first level if the fallback is passed. Otherwise, the
        // fallback itself. For example, with L1 and L2 activated, L2 unpassed and nothing kept, L2
        // is selected.
        if(m_preSelectLevel != null)
        {
            SelectLevel(m_preSelectLevelID);
        }
        else if (m_curLevel != null && m_mainlineCtrl.IsLevelPass(m_lastActivateLevel))
        {
            SelectLevel(m_curLevel.GetString("id"));
        }
        else
        {
            if (m_mainlineCtrl.IsLevelPass(m_lastActivateLevel))
            {
                SelectLevel(m_levelList[0].GetString("id"));
            }
            else
            {
                SelectLevel(m_lastActivateLevel.GetString("id"));
            }
        }
    }

    private void UpdateLevelList()
    {
        this.xLabel("Title").SetTextKey(m_dungeon.GetString("name"));

        XList levelList = this.xWidget<XList>("LevelList");
        levelList.Resize(m_levelList.Count);

        // Starts at the first level, so a fallback exists even when no level is activated.
        m_lastActivateLevel = m_levelList[0];

        for( int i = 0; i < m_levelList.Count; ++i)
        {
            JsonTree level = m_levelList[i];
            string levelID = level.GetString("id");
            XLevel xLevel = levelList[i].GetComponentInChildren<XLevel>();

            xLevel.SetStage(level, false);
            if (m_mainlineCtrl.IsMainlineLevelActivate(levelID))
            {
                xLevel.SetListener(null, (o) =>
                {
                    this.SelectLevel(level.GetString("id"));
                });

                xLevel.SetEnable(true);
                // Overwritten for every activated level in list order, which leaves the last
                // activated one.
                m_lastActivateLevel = level;
            }
            else
            {
                // Locked levels still get a listener, so a tap shows a message instead of doing
                // nothing.
                xLevel.SetListener(null, (o) =>
                {
                    UIMgr.instance.ShowMessage("s_level_not_activate");
                });

                xLevel.SetEnable(false);
            }
        }        
    }

    private void UpdateTreasureLevelList()
    {
        XList treasureLevelList = this.xWidget<XList>("TreasureLevelList");
        treasureLevelList.Resize(m_treasureLevelList.Count);

        for (int i = 0; i < m_treasureLevelList.Count; ++i)
        {
            JsonTree level = m_treasureLevelList[i];
            string levelID = level.GetString("id");
            XLevel xLevel = treasureLevelList[i].GetComponentInChildren<XLevel>();

            xLevel.SetStage(level, false);
            // Treasure levels are all enabled, and activation is checked at tap time. A locked one
            // names its condition level in the message.
            xLevel.SetListener(null, (o) =>
            {
                if (m_mainlineCtrl.IsMainlineLevelActivate(levelID))
                {
                    this.SelectLevel(level.GetString("id"));
                }
                else
                {
                    string conditionLevelID = level.GetString("condition_level_id");
                    JsonTree conditionLevelConfig = ConfigManager.GetConfig("levels", conditionLevelID);
                    UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_treasure_level_not_activate"), 
                                                             Localization.Get(conditionLevelConfig.GetString("name"))));
                }
            });
            xLevel.SetEnable(true);
            // Only a passed fallback is replaced, so the first unpassed treasure level wins. With
            // L2 passed and T1 and T2 unpassed, the fallback becomes T1. T2 then leaves it alone
            // because T1 is not passed.
            if (!m_mainlineCtrl.IsLevelPass(level) && m_mainlineCtrl.IsLevelPass(m_lastActivateLevel))
            {
                m_lastActivateLevel = level;
            }
        }        
    }

    private void UpdateSwitchBtns()
    {
        GameObject preBtn = gameObject.FindSubObjectRecursive("PreBtn");
        // Each button is shown only when its neighbour is activated, and it gets its listener only
        // while visible.
        preBtn.SetActive(IsCanGoPreDungeon());		
        if(preBtn.activeSelf)
        {
            preBtn.SetListener(GoPreDungeon);
        }
        GameObject nextBtn = gameObject.FindSubObjectRecursive("NextBtn");
        nextBtn.SetActive(IsCanGoNextDungeon());        
        if(nextBtn.activeSelf)
        {
            nextBtn.SetListener(GoNextDungeon);
        }
    }

    /// <summary>
    /// Scans both lists because the id may name either an ordinary or a treasure level, and every
    /// other row loses its highlight. An id that matches nothing leaves no row highlighted and
    /// leaves m_curLevel and LevelInfoUI unchanged.
    /// </summary>
    private void SelectLevel(string selectLevelID)
    {
        XList levelList = this.xWidget<XList>("LevelList");
        for (int i = 0; i < m_levelList.Count; ++i)
        {
            JsonTree level = m_levelList[i];
            XLevel xLevel = levelList[i].GetComponentInChildren<XLevel>();

            if (selectLevelID == level.GetString("id"))
            {
                xLevel.SetHighlight(true);
                this.gameObject.GetComponentInChildren<UIScrollView>()
                                .SetGameObjectOnView(xLevel.gameObject, false);
                m_curLevel = level;
                this.ShowLevelInfo();
            }
            else
            {
                xLevel.SetHighlight(false);
            }
        }

        XList treasureLevelList = this.xWidget<XList>("TreasureLevelList");
        // The treasure heading is hidden when the dungeon has no treasure levels.
        gameObject.FindSubObjectRecursive("TreasureLevelTitle").SetActive(m_treasureLevelList.Count > 0);
        for (int i = 0; i < m_treasureLevelList.Count; ++i)
        {
            JsonTree level = m_treasureLevelList[i];
            XLevel xLevel = treasureLevelList[i].GetComponentInChildren<XLevel>();

            if (selectLevelID == level.GetString("id"))
            {
                xLevel.SetHighlight(true);
                this.gameObject.GetComponentInChildren<UIScrollView>()
                                .SetGameObjectOnView(xLevel.gameObject, false);
                m_curLevel = level;
                this.ShowLevelInfo();
            }
            else
            {
                xLevel.SetHighlight(false);
            }
        }        
    }

    private void ShowLevelInfo()
    {
        // LevelInfoUI receives the selected level together with its dungeon and area; OnClose
        // closes it again.
        UIMgr.instance.ShowUI("LevelInfoUI", 
                              JsonTree.Create("level", m_curLevel,
                                              "dungeon", m_dungeon,
                                              "area", m_area)
                             );
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
        UIMgr.instance.CloseUI("LevelInfoUI");
    }

    /// <summary>
    /// Within the area, the next dungeon must be activated. From the area's last dungeon, the next
    /// entry of the mainline big_areas list must be activated instead. After the last area it
    /// returns false.
    /// </summary>
    bool IsCanGoNextDungeon()
    {
        List<string> dungeonIDList = m_area.GetStringList("dungeon_ids");
        string curDungeonID = m_dungeon.GetString("id");
        int index = dungeonIDList.IndexOf(curDungeonID);
        if (index != dungeonIDList.Count - 1)
        {
            return m_mainlineCtrl.IsDungeonActivate(m_area.GetString("id"), dungeonIDList[index + 1]);
        }
        else
        {
            List<string> areaIDList = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
            index = areaIDList.IndexOf(m_area.GetString("id"));
            if (index != areaIDList.Count - 1)
            {
                return m_mainlineCtrl.IsAreaActivate(areaIDList[index + 1]);
            }
            return false;
        }
    }
    /// <summary>
    /// Mirror of IsCanGoNextDungeon, stepping backwards through both lists.
    /// </summary>
    bool IsCanGoPreDungeon()
    {
        List<string> dungeonIDList = m_area.GetStringList("dungeon_ids");
        string curDungeonID = m_dungeon.GetString("id");
        int index = dungeonIDList.IndexOf(curDungeonID);
        if (index != 0)
        {
            return m_mainlineCtrl.IsDungeonActivate(m_area.GetString("id"), dungeonIDList[index - 1]);
        }
        else
        {
            List<string> areaIDList = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
            index = areaIDList.IndexOf(m_area.GetString("id"));
            if (index != 0)
            {
                return m_mainlineCtrl.IsAreaActivate(areaIDList[index - 1]);
            }

            return false;
        }
    }

    /// <summary>
    /// Moves to the next dungeon, or to the first dungeon of the next area after the area's last
    /// one. The button is shown only when IsCanGoNextDungeon allows it.
    /// </summary>
    void GoNextDungeon()
    {
        List<string> dungeonIDList = m_area.GetStringList("dungeon_ids");
        string curDungeonID = m_dungeon.GetString("id");
        int index = dungeonIDList.IndexOf(curDungeonID);
        if (index != dungeonIDList.Count - 1)
        {
            m_dungeon = m_mainlineCtrl.GetDungeon(m_area, dungeonIDList[index + 1]);
        }
        else
        {
            List<string> areaIDList = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
            index = areaIDList.IndexOf(m_area.GetString("id"));
            if (index != areaIDList.Count - 1)
            {
                m_area = m_mainlineCtrl.GetArea(areaIDList[index + 1]);
                m_dungeon = m_mainlineCtrl.GetDungeon(m_area, m_area.GetStringList("dungeon_ids")[0]);
            }
        }
        // With the kept selection cleared, UpdateUI picks by the fallback rules unless the sub_ui
        // id resolves in the new dungeon.
        m_curLevel = null;
        m_preSelectLevel = null;
        UpdateUI();
    }
    /// <summary>
    /// Steps back the same way; entering the previous area lands on its last dungeon.
    /// </summary>
    void GoPreDungeon()
    {
        List<string> dungeonIDList = m_area.GetStringList("dungeon_ids");
        string curDungeonID = m_dungeon.GetString("id");
        int index = dungeonIDList.IndexOf(curDungeonID);
        if (index != 0)
        {            
            m_dungeon = m_mainlineCtrl.GetDungeon(m_area, dungeonIDList[index - 1]);
        }
        else
        {
            List<string> areaIDList = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
            index = areaIDList.IndexOf(m_area.GetString("id"));
            if (index != 0)
            {
                m_area = m_mainlineCtrl.GetArea(areaIDList[index - 1]);
                dungeonIDList = m_area.GetStringList("dungeon_ids");
                m_dungeon = m_mainlineCtrl.GetDungeon(m_area, dungeonIDList[dungeonIDList.Count - 1]);
            }
        }
        m_curLevel = null;
        m_preSelectLevel = null;
        UpdateUI();
    }
}
