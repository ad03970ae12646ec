// 领取任务奖励（TakeTaskRewardUI）：显示任务的名字和奖励，点 take 发领取请求，
// 领到后关闭，并刷新打开着的每日任务、成就列表；Close 按钮不领取直接关闭
//
// ps:
//   task  任务（actor 的 tasks.<task_type>）
public class UITakeTaskReward : XUI
{
    /// <summary>
    /// This holds the task tree from the latest OnShow; the take listener sends whatever it holds
    /// at click time.
    /// </summary>
    private JsonTree m_task;

    UITakeTaskReward()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.SCALE;
    }

    protected override void OnStart()
    {
        base.OnStart();

        xButton("take").SetListener(() =>
        {
            // The popup closes only inside the callback passed to TakeTaskReward, so it stays open
            // until that callback runs.
            GlobalManager.main_actor.GetTaskController().TakeTaskReward(m_task, () =>
            {
                CloseUI();
                UIMgr.instance.OnEvent("DailyTaskUI", "UpdateUI");
                UIMgr.instance.OnEvent("AchievementUI", "UpdateUI");
            });
        });
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_task = e.ps.GetSubJsonTree("task");
        // The task's cur_task id selects the task config entry whose name and rewards are shown.
        JsonTree task_cfg = ConfigManager.GetConfig("task", m_task.GetString("cur_task"));

        xLabel("name").SetTextKey(task_cfg.GetString("name"));

        XLayout rewards = xWidget<XLayout>("rewards");
        rewards.Clear();
        rewards.SetCSSTag("daily_task");
        // The layout is cleared and set to horizontal before AddRewards, so the previous task's
        // rewards do not remain.
        rewards.dir = XLayout.Direction.Horizontal;
        rewards.AddRewards(task_cfg);
        rewards.Layout();
    }

    public static void Show(JsonTree task)
    {
        UIMgr.instance.ShowUI("TakeTaskRewardUI", JsonTree.Create("task", task));
    }
}
