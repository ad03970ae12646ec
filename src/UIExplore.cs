/*
 * Full-screen exploration screen showing the selected grade and its energy cost, actor experience,
 * medal rank, and today's item and finding counts; it also runs single and multi explorations.
 * OnShow caches the explore, property and main-actor controllers plus three world positions that
 * loot animations fly toward. It then calls UpdateUI, which sets the grade tabs, the info panels
 * and the cost label. The Explore button only checks feasibility, plays an effect and opens
 * ExploreProcessUI. DoExplore sends the single request and animates the returned reward. Multi
 * explore skips the animation and passes the whole result to ExploreRewardUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIExplore : XUI
{
    private UIExplore()
    {
        uiType = UI_TYPE.FULL_SCREEN;
        m_clickThrough = true;
    }

    protected override void OnStart()
    {
        base.OnStart();

        xButton("Rank").SetListener(() =>
        {
            UIMgr.instance.ShowUI("ExploreRankUI");
        });

        xButton("Rule").SetListener(() =>
        {
            UIMgr.instance.ShowUI("ExploreRuleUI");
        });

        xButton("Explore").SetListener(() =>
        {
            StartExplore();
        });

        xButton("MultiExplore").SetListener(() =>
        {
            DoMultiExplore();
        });

        xButton("Items").SetListener(() =>
        {
            UIMgr.instance.ShowUI("ExploreTodayGetItems", JsonTree.Create("type", "item"));
        });

        xButton("Findings").SetListener(() =>
        {
            UIMgr.instance.ShowUI("ExploreTodayGetItems", JsonTree.Create("type", "finding"));
        });
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        UIMgr.instance.ShowUI("SystemBar");

        GlobalManager.main_actor.GetEventController().SetEventListener(
     "property_change.energy",
     this,
     (XEvent ev) =>
     {
     }
     );

        m_exploreCtrl = GlobalManager.main_actor.GetExploreController();
        m_psCtrl = GlobalManager.main_actor.GetPropController();
        m_actorCtrl = GlobalManager.main_actor.GetMainActorController();

        // Captured once per show; loot fly-outs for items, findings and experience use these
        // positions as their targets.
        m_itemLootTargetPos = gameObject.FindSubObjectRecursive("itemFlowPos").transform.position;
        m_findingLootTargetPos = gameObject.FindSubObjectRecursive("findingFlowPos").transform.position;
        m_actorExpLootTargetPos = gameObject.FindSubObjectRecursive("actorExpFlowPos").transform.position;

        UISystemBar.ShowSystemBar();
        UpdateUI();
    }

    private void UpdateUI()
    {
        // UpdateExploreBtnState reads m_exploreGradeProp, which is only set through the grade tab
        // listener, so the grade update runs first.
        UpdateExploreGrade();
        UpdateExploreInfo(false);
        UpdateExploreBtnState();
    }

    private void UpdateExploreGrade()
    {
        var w_selectGrade = xWidget<UIToggleEx>("SelectGrade");

        w_selectGrade.SetListener(() =>
        {
            SetCurExploreGrade(w_selectGrade.currentTab.name);
            UpdateExploreBtnState();
        });

        // Each child of the toggle is a grade tab named by its grade id; a tab is enabled only if
        // its grade prop is activated.
        IEnumerable<GameObject> objs = w_selectGrade.gameObject.GetSubObjects();

        foreach (GameObject w_selectG in objs)
        {
            JsonTree propType = m_exploreCtrl.GetExploreGradeProp(w_selectG.name);

            if (m_exploreCtrl.IsExploreGradePropActivate(propType))
            {
                w_selectGrade.SetTabEnable(w_selectG.name, true);
            }
            else
            {
                w_selectGrade.SetTabEnable(w_selectG.name, false);
            }
        }

        // The last activated grade is selected only when no grade has been chosen yet, so later
        // shows keep the player's selection.
        if (m_exploreGradeProp == null)
        {
            w_selectGrade.SetTab(m_exploreCtrl.lastActivateGradeID);
        }
    }

    private void UpdateExploreInfo(bool isAnimation)
    {
        UpdateActorExpInfo(isAnimation);
        UpdateMedalInfo();
        UpdateGetItemInfo();
        UpdateGetFindingInfo();
    }

    private void UpdateExploreBtnState()
    {
        GameObject w_startExplore = gameObject.FindSubObjectRecursive("Explore");
        // Shows the grade's "need_energy" value as stored in config, without formatting.
        w_startExplore.GetWidget<UILabel>("Cost").text = m_exploreGradeProp.GetString("need_energy");
    }

    private void UpdateActorExpInfo(bool isAnimation)
    {
        var w_actorExp = xWidget<XSmoothSlideBar>("ActorExp");
        int level = m_psCtrl.GetInt("level");
        int exp = m_psCtrl.GetInt("exp");
        // The float cast avoids integer division. For example, exp 150 with needExp 600 fills to
        // 0.25 and reads "150/600(Lv.5)".
        w_actorExp.SetTargetValue((float)exp / m_actorCtrl.needExp, isAnimation);
        w_actorExp.SetText(exp + "/" + m_actorCtrl.needExp + "(Lv." + level + ")");
    }

    private void UpdateMedalInfo()
    {
        xWidget<XTitleLable>("Medal").SetText(m_exploreCtrl.exploreMedal.ToString());
        xWidget<UILabel>("RankInfo").text = m_exploreCtrl.rankDesc;
    }

    private void UpdateGetItemInfo()
    {
        // Sums the quantities of today's entries whose configured type is not FINDING.
        // UpdateGetFindingInfo counts the complement, so {a:3 item, b:2 finding} shows Items 3 and
        // Findings 2.
        int count = 0;
        JsonTree actorTodayGetItems = m_exploreCtrl.GetTodayGetItems();
        JsonTree itemConfig = ConfigManager.GetConfig("item");

        foreach (var value in actorTodayGetItems)
        {
            JsonTree itemTypeCfg = itemConfig.GetSubJsonTree(value.Key);

            if (itemTypeCfg.GetEnum<ITEM_TYPE>("type") != ITEM_TYPE.FINDING)
            {
                count = count + Convert.ToInt32(value.Value);
            }
        }
        xWidget<UILabel>("Items").text = count.ToString();
    }

    private void UpdateGetFindingInfo()
    {
        int count = 0;
        JsonTree actorTodayGetItems = m_exploreCtrl.GetTodayGetItems();
        JsonTree itemConfig = ConfigManager.GetConfig("item");

        foreach (var value in actorTodayGetItems)
        {
            JsonTree itemTypeCfg = itemConfig.GetSubJsonTree(value.Key);

            if (itemTypeCfg.GetEnum<ITEM_TYPE>("type") == ITEM_TYPE.FINDING)
            {
                count = count + Convert.ToInt32(value.Value);
            }
        }

        xWidget<UILabel>("Findings").text = count.ToString();
    }

    private void SetCurExploreGrade(string gradeID)
    {
        // Stores the chosen grade config, which the cost label, explore requests and box reward UI
        // all read.
        m_exploreGradeProp = m_exploreCtrl.GetExploreGradeProp(gradeID);
        var w_setGrade = xButton("Grade");
        w_setGrade.SetTextKey(m_exploreGradeProp.GetString("name"));
    }

    private void DoExplore()
    {
        // Handles the single-explore result. It keeps the rank percentages and weekly diamonds for
        // the rank prompt and uses only the first entry of "rewards".
        UIEventCallback callback = (JsonTree o) =>
        {
            var highest_rank_percent = o.GetFloat("highest_rank_percent");
            var current_rank_percent = o.GetFloat("current_rank_percent");
            var explore_rank_weekly_diamonds = o.GetInt("explore_rank_weekly_diamonds");

            JsonTree reward = o.GetSubJsonTree("rewards.0");

            string rewardTypeID = reward.GetString("event");

            GameObject sp = GameObject.Find("BoxSpawnPoint");

            // Without a "BoxSpawnPoint" in the scene, no chest is spawned and the info panels are
            // not refreshed by this callback.
            if (sp == null)
            {
                return;
            }

            GameObject quan = GameObject.Find("quan");
            GameObject exprode = quan.FindSubObject("mofazhen_exprode");
            FxEffect.AwakeAllParticleSystems(exprode, true);

            int medal = reward.GetInt("medal");
            string type = reward.GetString("event");
            int actorExp = reward.GetInt("actor_exp");

            // Event "1" spawns one chest per dropped unit, staggered over time, then an experience
            // chest. Any other event spawns one big chest that opens the reward UI.
            if (type == "1")
            {
                // Reuses the single TimeSequence on this object; Clear drops actions still pending
                // from an earlier run.
                var ts = gameObject.CheckAddComponent<TimeSequence>();
                ts.Clear();

                // The delay grows 0.2 s per item id, not per unit, so all units of one item share
                // a delay. Drops {a:2, b:1} give two chests at 0.2 s and one at 0.4 s, and the
                // experience chest also comes at 0.4 s.
                float delayTime = 0;

                JsonTree items = reward.GetSubJsonTree("drop_items");

                if (items.Count > 0)
                {
                    foreach (var itemCfg in items)
                    {
                        delayTime += 0.2f;
                        string item_id = itemCfg.Key;
                        int count = Convert.ToInt32(itemCfg.Value);

                        JsonTree itemTypeCfg = ConfigManager.GetConfig("item", item_id);

                        for (int i = 0; i < count; i++)
                        {
                            ts.AddDelayedAction(delayTime, null, (data, _no) =>
                            {
                                ObjectBuilder.CreateExploreBox(sp.GetPosition(), sp.GetOrientation(), "chest", true, (xe) =>
                                {
                                    GameObject box = (xe.ps.GetObject("box") as GameObject);
                                    Vector3 pos = box.GetPosition();

                                    if (itemTypeCfg.GetEnum<ITEM_TYPE>("type") == ITEM_TYPE.FINDING)
                                    {
                                        HudMgr.instance.LootItem(pos, itemTypeCfg, m_findingLootTargetPos, () =>
                                        {
                                            // The screen may close before the fly-out ends, so the
                                            // counter is refreshed only while it is still active.
                                            if (IsActive())
                                            {
                                                UpdateGetFindingInfo();
                                            }
                                        });
                                    }
                                    else
                                    {
                                        HudMgr.instance.LootItem(pos, itemTypeCfg, m_itemLootTargetPos, () =>
                                        {
                                            if (IsActive())
                                            {
                                                UpdateGetItemInfo();
                                            }
                                        });
                                    }
                                });
                            });
                        }
                    }
                }

                // The last chest flies an "EXP +n" tip to the experience bar, then refreshes
                // experience (animated) and medals.
                ts.AddDelayedAction(delayTime, null, (data, _no) =>
                {
                    ObjectBuilder.CreateExploreBox(sp.GetPosition(), sp.GetOrientation(), "chest", true, (xe) =>
                            {
                                GameObject box = (xe.ps.GetObject("box") as GameObject);
                                Vector3 pos = box.GetPosition();
                                GameObject movingObj;

                                HudMgr.instance.LootWidget(pos, m_actorExpLootTargetPos, "flow_tip", out movingObj, () =>
                                {
                                    if (IsActive())
                                    {
                                        UpdateActorExpInfo(true);
                                        UpdateMedalInfo();
                                    }
                                });

                                // movingObj is filled by LootWidget's out parameter, which this
                                // line relies on to set the tip text.
                                movingObj.GetComponentInChildren<UILabel>().text = "EXP +" + actorExp;
                            });
                });

                ts.Begin();
            }
            else
            {
                // Shows a prompt and refreshes the info panels right away with animated
                // experience, before the big chest spawns.
                GameObject w_boxEventFlowPos = gameObject.FindSubObjectRecursive("boxEventFlowPos");
                UIFlowTip.FlowTip(w_boxEventFlowPos.GetPosition(), Localization.Get("s_explore_box_event_prompt"), "flow_tip", string.Empty);
                UpdateExploreInfo(true);

                ObjectBuilder.CreateExploreBox(sp.GetPosition(), sp.GetOrientation(), "chest_big", false, (xe) =>
                {
                    OpenBoxReward(reward);

                    JsonTree items = reward.GetSubJsonTree("drop_items");


                    // The rank prompt appears only when this exploration earned weekly rank
                    // diamonds.
                    if (explore_rank_weekly_diamonds > 0)
                    {
                        UIExploreRankPrompt.Show(highest_rank_percent, current_rank_percent, explore_rank_weekly_diamonds, medal);
                    }
                });
            }


        };

        // false selects a single exploration; DoMultiExplore passes true.
        m_exploreCtrl.DoExplore(m_exploreGradeProp.GetString("id"), false, callback);
    }

    private void OpenBoxReward(JsonTree reward)
    {
        // Converts the drop table into an id/count list; medal and actor experience go separately
        // as the change summary.
        List<ID_Count> items = JsonTree.ToID_CountArray(reward.GetSubJsonTree("drop_items"));

        JsonTree rewardChange = JsonTree.Create("medal", reward.GetInt("medal"),
                                                     "actor_exp", reward.GetInt("actor_exp"));

        UIBoxReward.OpenBoxRewardUI("explore", items, rewardChange, m_exploreGradeProp);
    }

    private void DoMultiExplore()
    {
        UIEventCallback callback = (JsonTree o) =>
        {
            UIMgr.instance.ShowUI("ExploreRewardUI", o);
        };

        m_exploreCtrl.DoExplore(m_exploreGradeProp.GetString("id"), true, callback);
    }

    private void StartExplore()
    {
        string message;
        // Checks feasibility for one exploration; on failure, shows the controller's message and
        // stops before any effect or popup.
        if (!m_exploreCtrl.IsCanDoExplore(m_exploreGradeProp, 1, out message))
        {
            UIMgr.instance.ShowMessage(message);
            return;
        }

        GameObject quan = GameObject.Find("quan");
        GameObject w_light = quan.FindSubObject("mofazhen_lightning");
        FxEffect.AwakeAllParticleSystems(w_light, true);

        // No request is sent here; the explore request is made later by DoExplore.
        UIMgr.instance.ShowUI("ExploreProcessUI");
    }

    ExploreController m_exploreCtrl;
    JsonTree m_exploreGradeProp;
    PropController m_psCtrl;
    MainActorController m_actorCtrl;
    Vector3 m_itemLootTargetPos;
    Vector3 m_findingLootTargetPos;
    Vector3 m_actorExpLootTargetPos;
}
