// Stand-in of the game server (not the real server): the task paths. An actor's tasks.<task_type> {cur_task, value,
// status} counts the event its config task_type names ("signin", "shop_buy") while open; taking the reward of a
// finished task moves it to its task's next_task, or closes it ("over") when there is none.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class TaskPaths
    {
        public static void Register(Server server)
        {
            server.Add("task/takeReward", TakeReward);
        }

        // one more of the event for each open task that counts it
        public static void Progress(Actor actor, string eventName, JsonObject changeSet)
        {
            if (!(actor.Props["tasks"] is JsonObject tasks)) return;
            foreach (KeyValuePair<string, JsonNode> kv in tasks)
            {
                if ((string)GameConfig.Row("task_type", kv.Key)?["event"] != eventName || (string)kv.Value["status"] != "open") continue;
                Rewards.Add(actor, "tasks." + kv.Key + ".value", 1, changeSet);
            }
        }

        // {task_type} (the type of its config task_type row) → the current task's rewards
        static JsonObject TakeReward(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject tasks = me.Props["tasks"] as JsonObject ?? new JsonObject();
            foreach (KeyValuePair<string, JsonNode> kv in tasks)
            {
                JsonObject type = GameConfig.Row("task_type", kv.Key);
                JsonObject task = GameConfig.Row("task", (string)kv.Value["cur_task"]);
                if (type == null || task == null || type["type"]?.ToString() != call.GetString("task_type") || (string)kv.Value["status"] != "open") continue;
                if (GameConfig.Int(kv.Value["value"]) < GameConfig.Int(task["target_value"])) return call.Fail("s_error_task_not_finished");
                JsonObject cs = new JsonObject();
                string next = (string)task["next_task"];
                if (string.IsNullOrEmpty(next)) me.Set("tasks." + kv.Key + ".status", "over", cs);
                else me.Set("tasks." + kv.Key + ".cur_task", next, cs);
                Rewards.Give(me, task, cs);
                return new JsonObject { ["change_set"] = cs };
            }
            return call.Fail("s_error_task_not_found");
        }
    }
}
