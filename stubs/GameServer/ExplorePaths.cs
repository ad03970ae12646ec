// Stand-in of the game server (not the real server): the explore paths. An exploration of a grade (config explore)
// costs its need_energy and gives its medal (e_medal, and the week's explore.medal_weekly), its actor_exp as exp and
// drop_count items drawn from its drop_items; each box_every-th exploration of an actor is a box event (event "2")
// with box_drop_count items. The actor's explore subtree keeps: grade.<id>.activate (its level reaches the grade's
// activate_level), times, today_get_items {id: count} (started anew at the first exploration after 06:00),
// last_explore_time, week (its Monday), medal_weekly, highest_rank_percent, and rank (from 0; -1 unranked) among the
// rank_size actors with medals this week. When the rank's share passes the week's highest, the answer names the
// diamonds of that rank's weekly reward mail (config weekly_reward.explore, mail_template).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class ExplorePaths
    {
        static readonly Random s_random = new Random();

        public static void Register(Server server)
        {
            server.Add("explore/doExplore", DoExplore);
            server.Add("explore/getRankList", GetRankList);
        }

        // {grade_id, multi} → {rewards: [{event, medal, actor_exp, drop_items {id: count}}], highest_rank_percent,
        // current_rank_percent, explore_rank_weekly_diamonds}: once, or misc multi_explore_times times when multi
        static JsonObject DoExplore(Call call)
        {
            Actor me = call.Account.Actor;
            string gradeId = call.GetString("grade_id");
            JsonObject grade = GameConfig.Row("explore", gradeId);
            JsonObject cs = new JsonObject();
            NewDayAndWeek(me, cs);
            if (grade == null || !(bool)(me.Props["explore"]?["grade"]?[gradeId]?["activate"] ?? false)) return call.Fail("s_error_explore_grade_not_activate");
            int times = call.GetString("multi") == "true" ? GameConfig.Int(GameConfig.Table("misc")["multi_explore_times"], 1) : 1;
            if (!Rewards.Pay(me, "energy", GameConfig.Int(grade["need_energy"]) * times, cs)) return call.Fail("s_not_enough_energy");

            JsonArray rewards = new JsonArray();
            JsonObject today = me.Props["explore"]?["today_get_items"]?.DeepClone() as JsonObject ?? new JsonObject();
            JsonArray dropList = grade["drop_items"] as JsonArray ?? new JsonArray();
            int exploreTimes = Rewards.Int(me, "explore.times");
            int medal = 0, actorExp = 0;
            JsonArray itemList = new JsonArray();
            for (int i = 0; i < times; ++i)
            {
                ++exploreTimes;
                bool box = exploreTimes % Math.Max(1, GameConfig.Int(grade["box_every"])) == 0;
                JsonObject drops = new JsonObject();
                for (int k = GameConfig.Int(grade[box ? "box_drop_count" : "drop_count"]); k > 0 && dropList.Count > 0; --k)
                {
                    string id = dropList[s_random.Next(dropList.Count)].ToString();
                    drops[id] = GameConfig.Int(drops[id]) + 1;
                    today[id] = GameConfig.Int(today[id]) + 1;
                    itemList.Add(id);
                    itemList.Add(1);
                }
                medal += GameConfig.Int(grade["medal"]);
                actorExp += GameConfig.Int(grade["actor_exp"]);
                rewards.Add(new JsonObject
                {
                    ["event"] = box ? "2" : "1", ["medal"] = grade["medal"]?.DeepClone(), ["actor_exp"] = grade["actor_exp"]?.DeepClone(), ["drop_items"] = drops,
                });
            }

            Rewards.Give(me, new JsonObject { ["e_medal"] = medal, ["exp"] = actorExp, ["item_list"] = itemList }, cs);
            if (Rewards.Int(me, "e_medal") > Rewards.Int(me, "max_e_medal")) me.Set("max_e_medal", Rewards.Int(me, "e_medal"), cs);
            Rewards.Add(me, "explore.medal_weekly", medal, cs);
            me.Set("explore.times", exploreTimes, cs);
            me.Set("explore.today_get_items", today, cs);
            me.Set("explore.last_explore_time", Server.Time(DateTime.Now), cs);
            ActivateGrades(me, cs);
            Rank(call.Store, me, cs);

            double highest = Percent(me, "explore.highest_rank_percent");
            int rank = Rewards.Int(me, "explore.rank"), size = Rewards.Int(me, "explore.rank_size");
            double current = size > 0 ? (double)(size - rank) / size : 0;
            int diamonds = 0;
            if (current > highest)
            {
                string mailId = WeeklyRewardMailId(rank, size);
                if (mailId != null) diamonds = GameConfig.Int(GameConfig.Row("mail_template", mailId)?["diamond"]);
                me.Set("explore.highest_rank_percent", current, cs);
            }
            return new JsonObject
            {
                ["rewards"] = rewards, ["highest_rank_percent"] = highest, ["current_rank_percent"] = current,
                ["explore_rank_weekly_diamonds"] = diamonds, ["change_set"] = cs,
            };
        }

        // {} → {rank: [{name, level, nobility, medal_weekly}]}: this week's first misc explore_rank_list_size actors
        static JsonObject GetRankList(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject cs = new JsonObject();
            NewDayAndWeek(me, cs);
            List<Actor> ranked = Rank(call.Store, me, cs);
            JsonArray list = new JsonArray();
            foreach (Actor a in ranked.Take(GameConfig.Int(GameConfig.Table("misc")["explore_rank_list_size"], 50)))
            {
                list.Add(new JsonObject
                {
                    ["name"] = a.Name, ["level"] = a.GetInt("level"), ["nobility"] = a.GetInt("arena.nobility"), ["medal_weekly"] = a.GetInt("explore.medal_weekly"),
                });
            }
            return new JsonObject { ["rank"] = list, ["change_set"] = cs };
        }

        // a new day starts today's items anew, a new week the week's medals and highest rank
        static void NewDayAndWeek(Actor me, JsonObject cs)
        {
            DateTime now = DateTime.Now;
            DateTime reset = now.Date.AddHours(now.Hour < 6 ? -18 : 6);
            string last = (string)me.Props["explore"]?["last_explore_time"];
            if (last != null && DateTime.ParseExact(last, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) < reset && me.Props["explore"]?["today_get_items"] is JsonObject items && items.Count > 0)
                me.Set("explore.today_get_items", new JsonObject(), cs);
            string week = Week(now);
            if ((string)me.Props["explore"]?["week"] == week) return;
            me.Set("explore.week", week, cs);
            me.Set("explore.medal_weekly", 0, cs);
            me.Set("explore.highest_rank_percent", 0, cs);
        }

        static string Week(DateTime t)
        {
            return t.Date.AddDays(-(((int)t.DayOfWeek + 6) % 7)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        static void ActivateGrades(Actor me, JsonObject cs)
        {
            foreach (KeyValuePair<string, JsonNode> kv in GameConfig.Table("explore"))
            {
                bool activate = Rewards.Int(me, "level") >= GameConfig.Int(kv.Value["activate_level"]);
                if (activate != (bool)(me.Props["explore"]?["grade"]?[kv.Key]?["activate"] ?? false))
                    me.Set("explore.grade." + kv.Key + ".activate", activate, cs);
            }
        }

        // the actors with medals this week, most first; each one's explore.rank and rank_size set (me in cs, the others
        // in their Pending set)
        static List<Actor> Rank(Store store, Actor me, JsonObject cs)
        {
            string week = Week(DateTime.Now);
            List<Actor> ranked = store.Accounts.Select(a => a.Actor)
                .Where(a => a != null && (string)a.Props["explore"]?["week"] == week && a.GetInt("explore.medal_weekly") > 0)
                .OrderByDescending(a => a.GetInt("explore.medal_weekly")).ThenBy(a => a.Uid).ToList();
            foreach (Actor a in store.Accounts.Select(a => a.Actor).Where(a => a != null && a.Props["explore"] is JsonObject))
            {
                int rank = ranked.IndexOf(a), size = rank < 0 ? 0 : ranked.Count;
                if (a != me && a.GetInt("explore.rank") == rank && a.GetInt("explore.rank_size") == size) continue;
                a.Set("explore.rank", rank, a == me ? cs : a.Pending);
                a.Set("explore.rank_size", size, a == me ? cs : a.Pending);
            }
            return ranked;
        }

        // the client's rule (ExploreController.weeklyRewardMailID): [upper, mail id, ...], an upper of 1 or more is a
        // rank number, else (and always the last) a share of rank_size
        static string WeeklyRewardMailId(int rank, int size)
        {
            JsonArray reward = GameConfig.Row("weekly_reward", "explore")?["reward"] as JsonArray ?? new JsonArray();
            for (int i = 0; i + 1 < reward.Count; i += 2)
            {
                double upper = double.Parse(reward[i].ToString(), CultureInfo.InvariantCulture);
                int upLevel = upper >= 1 && i != reward.Count - 2 ? (int)upper - 1 : (int)Math.Round(upper * size, MidpointRounding.ToEven);
                if (rank <= upLevel) return reward[i + 1].ToString();
            }
            return null;
        }

        static double Percent(Actor me, string path)
        {
            JsonNode node = me.Props;
            foreach (string key in path.Split('.')) node = node is JsonObject o ? o[key] : null;
            return node == null ? 0 : double.Parse(node.ToString(), CultureInfo.InvariantCulture);
        }
    }
}
