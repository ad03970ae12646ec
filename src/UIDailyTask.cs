/*
 * Builds the daily task list each time the screen opens. OnShow calls UpdateUI, which rebuilds
 * every row by joining the actor's daily tasks with their task config entries. Each row gets a
 * name, description, rewards, a progress counter and one action button. The button's label,
 * enabled state and handler depend on the task's status, its progress and whether the task is in
 * its time window. Errors are logged instead of thrown, so an exception partway through stops the
 * loop and leaves the later rows untouched.
 */
using System;
using System.Collections.Generic;

public class UIDailyTask : XUI
{

    private UIDailyTask()
    {
        this.modal = MODAL_TYPE.MODAL_WITH_DARK;
        this.isNeedGoBack = true;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        try
        {
            this.UpdateUI();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    void UpdateUI()
    {
        this.UpdateDailyTasks();
    }

    void UpdateDailyTasks()
    {
        try
        {
            List<JsonTree> taskList = GlobalManager.main_actor.GetTaskController().GetDailyTasks();

            var xTaskList = this.xWidget<XList>("task_list");
            int n = taskList.Count;

            xTaskList.Resize(n);
            for (int i = 0; i < xTaskList.count; ++i)
            {
                var xTask = xTaskList[i];
                JsonTree task = taskList[i];
                // The runtime entry names its current task through cur_task. Static text, target
                // and rewards come from that config entry, while value and status come from the
                // runtime entry.
                JsonTree task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));

                xTask.name = task_cfg.GetString("id");
                xTask.GetWidget<UILabel>("name").SetTextKey(task_cfg.GetString("name"));
                xTask.GetWidget<UILabel>("desc").SetTextKey(task_cfg.GetString("desc"));
				xTask.GetWidget<XViewBox>("vb").SetReward(task_cfg);

                if (!TaskController.IsRightTime(task_cfg))
                {
                    xTask.GetWidget<UILabel>("counter").SetTextKey("s_not_right_time");
                }
                else
                {
                    int fullValue = task_cfg.GetInt("target_value");
                    // A target of zero or less shows no counter. For example, value 3 with target
                    // 5 shows "3/5", but target 0 shows nothing.
                    if (fullValue > 0)
                    {
                        xTask.GetWidget<UILabel>("counter").text = task.GetString("value") + "/" + task_cfg.GetString("target_value");
                    }
                    else
                    {
                        xTask.GetWidget<UILabel>("counter").text = string.Empty;
                    }
                }

                var xItemLayout = xTask.GetWidget<XLayout>("reward_layout");
                // Cleared first so that repeated shows rebuild the rewards instead of appending to
                // the old ones.
                xItemLayout.Clear();
                xItemLayout.auto_adjust_size = false;
                xItemLayout.SetCSSTag("daily_task");
                xItemLayout.align = UIWidget.Pivot.Left;
                xItemLayout.dir = XLayout.Direction.Horizontal;
                xItemLayout.AddRewards(task_cfg);
                xItemLayout.Layout();

                var actionBtn = xTask.GetWidget<UIButton>("action");
                // Reset to enabled and unmarked before the branches below, which can only disable
                // the button or show the marker.
                actionBtn.isEnabled = true;
                xTask.gameObject.FindSubObject("finish").SetActive(false);
                // Any status other than open counts as already claimed: the button is locked and
                // the finish marker is shown.
                if (task.GetString("status") != "open")
                {
                    actionBtn.SetTextKey("s_taken");
                    actionBtn.isEnabled = false;
                    xTask.gameObject.FindSubObject("finish").SetActive(true);
                }
                else
                {
                    // Progress at or past the target counts as finished, e.g. value 5 with target
                    // 5. With a target of 0 the task is finished at once.
                    bool isFinish = task.GetInt("value") >= task_cfg.GetInt("target_value");
                    if (!isFinish)
                    {
                        actionBtn.SetTextKey("s_goto");
                        actionBtn.SetListener(() =>
                        {
                            TaskController.GotoTask(task, task_cfg);
                        });
                    }
                    else
                    {
						actionBtn.SetTextKey("s_take");
						bool isRightTime = TaskController.IsRightTime(task_cfg);
						// A finished task outside its time window keeps the take label but cannot
						// be claimed.
						if(!isRightTime)
						{
			                actionBtn.isEnabled = false;                            
						}
                        else
						{
							xTask.gameObject.FindSubObject("finish").SetActive(false);
	                        actionBtn.SetListener(() =>
	                        {
	                            UITakeTaskReward.Show(task);
	                        });                            
						}
				    }
                }
            }
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }
}
