/*
 * Tracks the main actor's tasks: it filters them for display, sorts them, and runs their actions
 * and rewards. m_tasks is the actor's "tasks" property subtree, keyed by task type, and each
 * entry's current step rules are read from the "task" config through "cur_task". Whenever level or
 * tasks change, CheckIsHasTaskFinish recomputes which guide markers show a finished daily task or
 * achievement. The static level, VIP, weekday and hour checks are shared by the list filter,
 * IsTaskOpen and IsTaskCanShow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TaskController : XActorBehaviour
{
	/// <summary>
	/// Scratch map from achievement sub-category to whether any of its shown achievements is
	/// complete; it is cleared on every check.
	/// </summary>
	private Dictionary<string, bool> m_tempAchievementFinishState = new Dictionary<string, bool>();
	private GuideController m_guideCtrl;

	protected override void OnStart()
	{
		base.OnStart();

		// Must be set before the listeners or CheckIsHasTaskFinish run, because every list query
		// iterates it.
		m_tasks = GlobalManager.main_actor.GetPropController().GetSubJsonTree("tasks");
		m_guideCtrl = GlobalManager.main_actor.GetGuideController();

		gameObject.GetPropController().SetPropertyChangeEventListener("level", this, (e) =>
		{
			CheckIsHasTaskFinish();
		});

		gameObject.GetPropController().SetPropertyChangeEventListener("tasks", this, (e) =>
		{
			CheckIsHasTaskFinish();
		});

		CheckIsHasTaskFinish();
	}

	void CheckIsHasTaskFinish()
	{
		// Only open daily tasks in sub-category "1" count, and the first one whose value reaches
		// target_value turns the daily marker on.
		var dailies = GetTaskShowList(TASK_CATEGORY.DAILY_TASK, "1", false, false);
		var hasFinish = false;
		JsonTree task, taskConfig;
		int task_value, target_value;

		foreach (var sub_t in dailies)
		{
			task = sub_t;
			taskConfig = ConfigManager.GetConfig("task", task.GetString("cur_task"));
			task_value = task.GetInt("value");
			target_value = taskConfig.GetInt("target_value");
			bool complete = (task_value >= target_value);

			if (complete)
			{
				hasFinish = true;
				break;
			}
		}

		m_guideCtrl.SetHandleState("actor.daily", hasFinish);

		// 成就
		var achievements = GetTaskShowList(TASK_CATEGORY.ACHIEVEMENT, string.Empty, false, false);
		m_tempAchievementFinishState.Clear();
		foreach (var sub_t in achievements)
		{
            task = sub_t;
			taskConfig = ConfigManager.GetConfig("task", task.GetString("cur_task"));
			task_value = task.GetInt("value");
			target_value = taskConfig.GetInt("target_value");
			bool complete = (task_value >= target_value);
			string subCategory = task.GetString("sub_category");

			// Once a sub-category is true it stays true. For example, achievements that are
			// incomplete, complete, then incomplete in sub-category "2" give false, then true,
			// then stay true.
			if (m_tempAchievementFinishState.ContainsKey(subCategory))
			{
				if (!m_tempAchievementFinishState[subCategory]) // 只有在判断为false时才设置值
				{
					m_tempAchievementFinishState[subCategory] = complete;
				}
			}
			else
			{
				m_tempAchievementFinishState.Add(subCategory, complete);
			}
		}

		// Only sub-categories with at least one shown achievement get a marker update here; others
		// keep their previous state.
		foreach (var pair in m_tempAchievementFinishState)
		{
			m_guideCtrl.SetHandleState("actor.achievement." + pair.Key, pair.Value);
		}
	}

	public List<JsonTree> GetDailyTasks()
	{
		return GetTaskShowList(TASK_CATEGORY.DAILY_TASK, "1", true, true);
	}
	#region 任务列表相关

	/// <summary>
	/// Fills a missing prototype from the "task_type" config, keyed by the task key. It then drops
	/// tasks with no step config, another category, an unqualified actor, or the wrong weekday or
	/// hour. Unless includeClosed is set, it also drops tasks whose status is not "open". A
	/// non-empty sub_category drops tasks from other sub-categories; an empty one matches all.
	/// </summary>
	public List<JsonTree> GetTaskShowList(TASK_CATEGORY category, string sub_category, bool isSort, bool includeClosed)
	{
		List<JsonTree> list = new List<JsonTree>();

		foreach (var pair in m_tasks)
		{
			JsonTree task = pair.Value as JsonTree;
			if (task.prototype == null)
				task.prototype = ConfigManager.GetConfig("task_type", pair.Key);

			JsonTree task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));
			if (task_cfg == null)
				continue;
			
			if (task.GetEnum<TASK_CATEGORY>("category") != category)
				continue;
			
			if (!IsActorQualified(task_cfg)) // 不满足调价的
				continue;

			if (!includeClosed && task.GetString("status") != "open")
				continue;

			if (!string.IsNullOrEmpty(sub_category) && task.GetString("sub_category") != sub_category)
				continue;

			if (!IsRightWeekDay(task_cfg) || !IsRightShowTime(task_cfg))
				continue;

			list.Add(task);
		}
		if (isSort)
			SortTasks(list);

		return list;
	}

	/// <summary>
	/// Unlike IsRightShowTime, this window opens two hours early: with open_time [10, 14] it
	/// accepts server hours 8 to 13, while IsRightShowTime accepts 10 to 13. Any list length other
	/// than two means no limit.
	/// </summary>
	public static bool IsRightTime(JsonTree task_cfg)
	{
		List<int> open_time_list = task_cfg.GetIntList("open_time");
		if (open_time_list.Count == 2)
		{
			var open_time = open_time_list[0];
			var close_time = open_time_list[1];
			return GlobalManager.serverTime.Hour >= open_time - 2 && GlobalManager.serverTime.Hour < close_time;
		}
		return true;
	}

	public static bool IsRightShowTime(JsonTree task_cfg)
	{
		List<int> open_time_list = task_cfg.GetIntList("open_time");
		if (open_time_list.Count == 2)
		{
			var open_time = open_time_list[0];
			var close_time = open_time_list[1];
			return GlobalManager.serverTime.Hour >= open_time && GlobalManager.serverTime.Hour < close_time;
		}
		return true;
	}

	/// <summary>
	/// An empty open_week_day list means every day is allowed.
	/// </summary>
	public static bool IsRightWeekDay(JsonTree task_cfg)
	{
		List<int> week_day_lst = task_cfg.GetIntList("open_week_day");
		if (week_day_lst.Count != 0)
		{
			int weekDay = GlobalManager.serverTime.GetWeekDay(); // 0:星期天 1~6:周一至周六
			for (int i = 0; i < week_day_lst.Count; i++)
			{
				if (weekDay == week_day_lst[i])
					return true;
			}
			return false;
		}
		return true;
	}

	public List<JsonTree> GetAchievements(string sub_category)
	{
		return GetTaskShowList(TASK_CATEGORY.ACHIEVEMENT, sub_category, true, false);
	}

	#endregion

	#region 操作

	/// <summary>
	/// Sorts by a key in descending order. Closed tasks get int.MinValue and go last, open tasks
	/// that reached their target get int.MaxValue and go first, and the rest use show_order with
	/// the higher value first. For example, an open unfinished task with show_order 5 sorts before
	/// one with show_order 2.
	/// </summary>
	static void SortTasks(List<JsonTree> l)
	{
		l.Sort(
			(JsonTree t1, JsonTree t2) =>
			{
				JsonTree task_cfg = ConfigManager.GetConfig("task", t1.GetString("cur_task"));
				int value = t1.GetInt("value");
				if (t1.GetString("status") != "open")
				{
					value = int.MinValue;
				}
				else if (value >= task_cfg.GetInt("target_value"))
				{
					value = int.MaxValue;
				}
				else
				{
					value = t1.GetInt("show_order");
				}

				task_cfg = ConfigManager.GetConfig("task", t2.GetString("cur_task"));
				int value2 = t2.GetInt("value");
				if (t2.GetString("status") != "open")
				{
					value2 = int.MinValue;
				}
				else if (value2 >= task_cfg.GetInt("target_value"))
				{
					value2 = int.MaxValue;
				}
				else
				{
					value2 = t2.GetInt("show_order");
				}

				return value2.CompareTo(value);
			});
	}

	public static void GotoTask(JsonTree task, JsonTree task_cfg)
	{
		GlobalManager.main_actor.GetTaskController().StartCoroutine(GotoTaskAsync(task, task_cfg));
	}


	/// <summary>
	/// Does nothing when the task has no action_script. An empty param_1 is filled with the step's
	/// target_id, or "0" when that is absent, before the action runs on the task controller's
	/// coroutine.
	/// </summary>
	public static System.Collections.IEnumerator GotoTaskAsync(JsonTree task, JsonTree task_cfg)
	{
		string action_s = task.GetString("action_script");
		if (string.IsNullOrEmpty(action_s))
			yield break;

		var action = new JsonTree();
		action.SetJsonString(action_s);
		if (action.GetString("param_1") == string.Empty)
		{
			action.SetString("param_1", task_cfg.GetString("target_id", "0"));
			yield return GlobalManager.main_actor.GetTaskController().StartCoroutine(GlobalManager.main_actor.GetMainActorController().ExecuteActionAsync(action));
		}
		else
		{
			yield return GlobalManager.main_actor.GetTaskController().StartCoroutine(GlobalManager.main_actor.GetMainActorController().ExecuteActionAsync(action));
		}
	}

	/// <summary>
	/// Task type "3" fills the localized text with the level name and target value. Types "1", "7",
	/// "8" and "9" use the level name only, and every other type uses the target value only.
	/// </summary>
	public static string FormatTaskDesc(string desc, JsonTree task, JsonTree task_cfg)
	{
		var type = task.GetString("type");
		switch (type)
		{
			case "3":
				return string.Format(Localization.Get(desc), GetLevelName(task_cfg.GetString("target_id")), task_cfg.GetString("target_value"));
				
			case "1":
			case "7":
			case "8":
			case "9":
				return string.Format(Localization.Get(desc), GetLevelName(task_cfg.GetString("target_id")));
		}
		return string.Format(Localization.Get(desc), task_cfg.GetString("target_value"));
	}

	static string GetLevelName(string level_id)
	{
		var levelConfig = ConfigManager.GetConfig("levels", level_id);
		var nameKey = levelConfig.GetString("name");
		return Localization.Get(nameKey);
	}

	[ContextMenu("Test")]
	void __Test()
	{
		StartCoroutine(Test());
	}

	/// <summary>
	/// Debug run started from the context menu. It claims every task's reward at 0.1-second
	/// intervals, then enters the "City" state and runs each task's action in turn, ending back in
	/// "City".
	/// </summary>
	public override System.Collections.IEnumerator Test()
	{
		yield return StartCoroutine(TestTakeReward());

		var tasks = GlobalManager.main_actor.GetPropController().GetSubJsonTree("tasks");
		foreach (var pair in tasks)
		{
			var task = pair.Value as JsonTree;
			var task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));
			Debug.Log("test " + task_cfg.GetString("id"));
			yield return StartCoroutine(GlobalManager.instance.GotoStateAsync("City", null));
			Debug.Log("test 2");
			yield return StartCoroutine(GotoTaskAsync(task, task_cfg));
			Debug.Log("test 3");
		}
		yield return StartCoroutine(GlobalManager.instance.GotoStateAsync("City", null));
	}

	IEnumerator TestTakeReward()
	{
		Debug.Log("test take reward");
		var tasks = GlobalManager.main_actor.GetPropController().GetSubJsonTree("tasks");
		foreach (var pair in tasks)
		{
			var task = pair.Value as JsonTree;
			TakeTaskReward(task, null);
			yield return new WaitForSeconds(.1f);
		}
	}
	#endregion

	JsonTree m_tasks;

	/// <summary>
	/// Returns false for unknown task types or tasks that are not open; otherwise returns whether
	/// the current value has reached the step's target.
	/// </summary>
	public bool IsCanTakeReward(string task_type)
	{
		var task = m_tasks.GetSubJsonTree(task_type);
		if (task == null)
			return false;
		if (task.prototype == null)
			task.prototype = ConfigManager.GetConfig("task_type", task_type);

		if (!IsTaskOpen(task))
			return false;

		var task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));

		return task.GetInt("value") >= task_cfg.GetInt("target_value");
	}

	public bool IsTaskOpen(string task_type)
	{
		var task = m_tasks.GetSubJsonTree(task_type);
		if (task == null)
			return false;
		if (task.prototype == null)
		{
			task.prototype = ConfigManager.GetConfig("task_type", task_type);
		}

		return IsTaskOpen(task);
	}

	/// <summary>
	/// open_level must not exceed the actor's level. A two-entry open_vip_level_range is inclusive
	/// at both ends, so [1, 3] admits VIP 1, 2 and 3; other list lengths skip the VIP check.
	/// </summary>
	public static bool IsActorQualified(JsonTree task_cfg)
	{
		/* check target actor's level and vip_level */
		int actorLevel = GlobalManager.main_actor.GetPropController().GetInt("level");
		if (task_cfg.GetInt("open_level") > actorLevel)
		{
			return false;
		}

		int actorVipLevel = GlobalManager.main_actor.GetMainActorController().vip_level;
		var recordRange = task_cfg.GetIntList("open_vip_level_range");
		if (recordRange.Count == 2)
		{
			if (actorVipLevel < recordRange[0] || actorVipLevel > recordRange[1])
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// A status of "over" closes the task. This check uses IsRightTime with its two-hour early
	/// window, while IsTaskCanShow below uses the exact display hours.
	/// </summary>
	public static bool IsTaskOpen(JsonTree task)
	{
		var task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));

		if (!IsActorQualified(task_cfg))
			return false;

		if (task.GetString("status") == "over")
			return false;

		if (!IsRightWeekDay(task_cfg))
			return false;

		if (!IsRightTime(task_cfg))
			return false;

		return true;
	}

	public static bool IsTaskCanShow(JsonTree task)
	{
		var task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));

		if (!IsActorQualified(task_cfg))
			return false;

		if (task.GetString("status") == "over")
			return false;

		if (!IsRightWeekDay(task_cfg))
			return false;

		if (!IsRightShowTime(task_cfg))
			return false;

		return true;
	}

	/// <summary>
	/// When the server replies, this reports the step's diamonds to analytics if above zero, shows
	/// the reward float tip, and then calls cb if one was given.
	/// </summary>
	public void TakeTaskReward(JsonTree task, EventDelegate.Callback cb)
	{
		var task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));
		GlobalManager.requestMgr.Request("/task/takeReward", JsonTree.Create(
			"task_type", task.GetString("type")),
			(url, req, error, res) =>
			{
				if (task_cfg.GetInt("diamond") > 0)
				{
					AnalysisMgr.instance.OnRewardDiamond(task_cfg.GetInt("diamond"), "task_" + task_cfg.GetString("type"));
				}
				UIFlowTip.FlowGetRewards(Vector3.zero, task_cfg);
				if (cb != null)
				{
					cb();
				}
			},true,false); 
	}
}
