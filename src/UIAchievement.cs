/*
 * Shows the player's achievements for one category at a time, with a tab strip to switch
 * categories and guide markers on tabs that still need attention. Picking a tab refreshes the
 * achievement list for that tab's name. On show the view selects tab "1", subscribes to guide
 * events under "actor.achievement" so the markers can be refreshed, and then fills the list and
 * the markers. Each row shows the achievement's current task config, its progress and rewards, and
 * a button that either leads to the task or claims the reward.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIAchievement : XUI {
    private UIAchievement() {
        modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
        isNeedGoBack = true;
    }

    private UIToggleEx m_categoryTab;

    protected override void OnStart() {
        base.OnStart();

        try {
            // The tab strip is looked up once here and reused later, so OnShow and UpdateUI rely
            // on OnStart having run first.
            m_categoryTab = xWidget<UIToggleEx>("category");
            m_categoryTab.SetListener(delegate () {
                UpdateAchievements(m_categoryTab.currentTab.name);
            });
        }
        catch (Exception e) {
            GlobalManager.LogException(e);
        }
    }

    private void UpdateGuidePointState() {
        GuideController guideCtrl = GlobalManager.main_actor.GetGuideController();

        // Each child of the tab strip is one category tab, and its name doubles as the guide key
        // suffix, for example "actor.achievement.1".
        var tabs = m_categoryTab.gameObject.GetSubObjects();
        foreach (GameObject tab in tabs) {
            NGUIEx.SetGuidePoint(tab, guideCtrl.IsNeedHandle("actor.achievement."+tab.name));
        }
    }

    protected override void OnShow(XEvent e) {
        base.OnShow(e);
        // A tab is selected before UpdateUI runs because UpdateUI reads the current tab's name.
        m_categoryTab.SetTab("1");

        // Registered with this view as owner; any guide event under "actor.achievement" refreshes
        // only the tab markers, not the list.
        GlobalManager.main_actor.GetGuideController().SetEventListener("actor.achievement", this, (XEvent xe) => {
            UpdateGuidePointState();
        });

        UpdateUI();
    }

    private void UpdateUI() {
        UpdateAchievements(m_categoryTab.currentTab.name);
        UpdateGuidePointState();
    }

    private void UpdateAchievements(string sub_category) {
        try {
            List<JsonTree> achs = GlobalManager.main_actor.GetTaskController().GetAchievements(sub_category);

            XList task_list = xWidget<XList>("task_list");
            // The list is sized to the achievement count, and each row i is filled from
            // achievement i.
            task_list.Resize(achs.Count);

            for (int i = 0; i < task_list.count; i++) {
                UIWidget widget = task_list[i];

                JsonTree task = achs[i];
                // Display text and targets come from the task config named by the achievement's
                // "cur_task", while the progress value comes from the achievement itself.
                JsonTree task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));

                widget.GetWidget<UILabel>("name").SetTextKey(task_cfg.GetString("name"));
                widget.GetWidget<UILabel>("desc").text = TaskController.FormatTaskDesc(task_cfg.GetString("desc"), task, task_cfg);

                widget.GetWidget<XViewBox>("vb").SetReward(task_cfg);
                // Shown as current/target, for example "3/5".
                widget.GetWidget<UILabel>("counter").text = task.GetString("value") + "/" + task_cfg.GetString("target_value");

                // 奖励信息
                XLayout reward_ly = widget.GetWidget<XLayout>("reward_layout");
                // The layout is cleared first because rows are reused across refreshes, so rewards
                // would otherwise pile up.
                reward_ly.Clear();
                reward_ly.auto_adjust_size = false;
                reward_ly.SetCSSTag("daily_task");
                reward_ly.align = UIWidget.Pivot.Left;
                reward_ly.dir = XLayout.Direction.Horizontal;
                reward_ly.AddRewards(task_cfg);
                reward_ly.Layout();

                // 任务按钮
                UIButton action = widget.GetWidget<UIButton>("action");
                // Finished means progress has reached or passed the target: value 3 with target 5
                // gives "s_goto" and a jump to the task, while 5 or more gives "s_take" and the
                // reward dialog.
                bool finish = (task.GetInt("value") >= task_cfg.GetInt("target_value"));
                if (!finish) {
                    action.SetTextKey("s_goto");
                    action.SetListener(delegate () {
                        TaskController.GotoTask(task, task_cfg);
                    });
                } else {
                    action.SetTextKey("s_take");
                    action.SetListener(delegate () {
                        UITakeTaskReward.Show(task);
                    });
                }

                // The "finish" marker follows the same test, so it is visible exactly when the
                // button claims the reward.
                widget.gameObject.FindSubObject("finish").SetActive(finish);
            }
        }
        catch (Exception e) {
            GlobalManager.LogException(e);
        }
    }
}
