// Stand-in of the game server (not the real server): the mainline paths (enter and leave a level, the team, the area
// star boxes, sweeps, the boss level's reset). Costs and rewards come from the game's config: levels (need_stamina,
// free_times, money, actor_exp, hero_exp, drop_item_ids), mainline_area (star_box_<k>), misc, vip and buy_resource.
// A level's progress is kept at mainline.areas.<area>.dungeons.<dungeon>.levels.<level>; daily counts are kept with
// the day's reset time (06:00), as MainlineController reads them.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class MainlinePaths
    {
        const int BOSS = 1;     // MAINLINE_LEVEL_TYPE.Boss
        const int TREASURE = 2; // MAINLINE_LEVEL_TYPE.Treasure
        const int MAX_STARS = 3;

        public static void Register(Server server)
        {
            server.Add("mainline/enter", Enter);
            server.Add("mainline/leave", Leave);
            server.Add("mainline/updateTeam", UpdateTeam);
            server.Add("mainline/openAreaStarBox", OpenAreaStarBox);
            server.Add("mainline/sweepsLevel", SweepsLevel);
            server.Add("mainline/resetBossLevelTimes", ResetBossLevelTimes);
        }

        // {area_id, dungeon_id, level_id, team} → {change_set, drop_info}: pays the stamina, counts a boss level's
        // time, keeps the team when one is sent (a retry sends none); drop_info is what a win gives, on the last monster
        static JsonObject Enter(Call call)
        {
            Actor actor = call.Account.Actor;
            JsonObject level = GameConfig.Row("levels", call.GetString("level_id"));
            if (level == null) return call.Fail("s_level_not_activate");
            string path = LevelPath(level);
            int stamina = Int(Get(actor.Props, "stamina"));
            int needStamina = Int(level["need_stamina"]);
            if (stamina < needStamina) return call.Fail("s_stamina_not_enough");

            JsonObject changes = new JsonObject();
            if (Int(level["type"]) == BOSS)
            {
                int times = TodayCount(actor, path + ".cur_times", path + ".cur_times_reset_time");
                if (times >= Int(level["free_times"])) return call.Fail("s_mainline_not_enough_times");
                SetTodayCount(actor, path + ".cur_times", path + ".cur_times_reset_time", times + 1, changes);
            }
            actor.Set("stamina", stamina - needStamina, changes);
            if (call.Req["team"] is JsonObject team && team.Count > 0)
            {
                actor.Set("mainline.team", team, changes);
            }

            JsonObject items = new JsonObject();
            foreach (string id in Strings(level["drop_item_ids"]))
            {
                items[id] = new JsonObject { ["id"] = id, ["count"] = 1 };
            }
            // the battle drops it, by monster order (waves in turn, from "0"), from the level's last monster
            JsonObject dropInfo = new JsonObject
            {
                [(MonsterCount((string)level["spawn_id"]) - 1).ToString()] = new JsonObject { ["money"] = Int(level["money"]), ["items"] = items }
            };
            return new JsonObject { ["change_set"] = changes, ["drop_info"] = dropInfo };
        }

        // the monsters of all the waves of a spawn group (config spawn: wave_N_heros [id, count, ...])
        static int MonsterCount(string spawnID)
        {
            JsonObject spawn = GameConfig.Row("spawn", spawnID);
            int count = 0;
            for (int wave = 1; spawn != null && spawn["wave_" + wave + "_heros"] is JsonArray heros; ++wave)
            {
                for (int i = 1; i < heros.Count; i += 2)
                {
                    count += Int(heros[i]);
                }
            }
            return count;
        }

        // {result, area_id, dungeon_id, level_id, dead_count} → {change_set, rewards}: a win keeps the level's stars
        // (3 less one for each hero lost, at least 1; the best so far is kept) and gives the level's money, actor exp,
        // exp to each hero of the team and one of each drop item; rewards {star_level, money, actor_exp, hero_exp,
        // drop_items {id: count}}
        static JsonObject Leave(Call call)
        {
            Actor actor = call.Account.Actor;
            JsonObject level = GameConfig.Row("levels", call.GetString("level_id"));
            if (level == null) return call.Fail("s_level_not_activate");
            JsonObject changes = new JsonObject();
            JsonObject rewards = new JsonObject();
            if (call.GetString("result") == "success")
            {
                string path = LevelPath(level);
                int stars = Math.Max(1, MAX_STARS - Int(call.Req["dead_count"]));
                if (stars > Int(Get(actor.Props, path + ".star_level"))) actor.Set(path + ".star_level", stars, changes);
                actor.Set(path + ".pass", true, changes);
                actor.Set(path + ".pass_count", Int(Get(actor.Props, path + ".pass_count")) + 1, changes);
                if (Int(level["type"]) == TREASURE) actor.Set(path + ".once", true, changes);

                rewards = GiveLevelRewards(actor, level, changes);
                rewards["star_level"] = stars;
                int heroExp = Int(level["hero_exp"]);
                if (Get(actor.Props, "mainline.team") is JsonObject team)
                {
                    foreach (var member in team)
                    {
                        if (Get(actor.Props, "hero." + member.Key) == null) continue;
                        HeroPaths.AddExp(actor, member.Key, heroExp, changes);
                    }
                }
                rewards["hero_exp"] = heroExp;
            }
            return new JsonObject { ["change_set"] = changes, ["rewards"] = rewards };
        }

        // {team {heroUid: {}}} → {change_set}
        static JsonObject UpdateTeam(Call call)
        {
            if (!(call.Req["team"] is JsonObject team) || team.Count < 1) return call.Fail("s_at_last_select_a_hero");
            JsonObject changes = new JsonObject();
            call.Account.Actor.Set("mainline.team", team, changes);
            return new JsonObject { ["change_set"] = changes };
        }

        // {area_id, box_index "1".."3"} → {change_set, rewards {items {id: count}, money, diamonds}}: box k opens once the
        // area's stars reach k thirds of its total (3 a level, treasure levels included)
        static JsonObject OpenAreaStarBox(Call call)
        {
            Actor actor = call.Account.Actor;
            string areaID = call.GetString("area_id");
            string boxIndex = call.GetString("box_index");
            JsonObject area = GameConfig.Row("mainline_area", areaID);
            JsonObject box = area == null ? null : area["star_box_" + boxIndex] as JsonObject;
            if (box == null) return call.Fail("s_mainline_area_box_not_enough_stars");
            string openedPath = "mainline.areas." + areaID + ".open_star_box_" + boxIndex;
            if (Get(actor.Props, openedPath) is JsonValue opened && opened.GetValue<bool>()) return call.Fail("s_mainline_area_box_opened");

            int stars = 0;
            int count = 0;
            foreach (string dungeonID in Strings(area["dungeon_ids"]))
            {
                JsonObject dungeon = GameConfig.Row("dungeons", dungeonID);
                foreach (string key in new[] { "level_ids", "treasure_level_ids" })
                {
                    foreach (string levelID in Strings(dungeon[key]))
                    {
                        stars += Int(Get(actor.Props, "mainline.areas." + areaID + ".dungeons." + dungeonID + ".levels." + levelID + ".star_level"));
                        ++count;
                    }
                }
            }
            if (stars * 3 < count * MAX_STARS * int.Parse(boxIndex)) return call.Fail("s_mainline_area_box_not_enough_stars");

            JsonObject changes = new JsonObject();
            actor.Set(openedPath, true, changes);
            AddInt(actor, "money", Int(box["money"]), changes);
            AddInt(actor, "diamond", Int(box["diamonds"]), changes);
            JsonObject items = box["items"] as JsonObject ?? new JsonObject();
            foreach (var item in items)
            {
                AddItem(actor, item.Key, Int(item.Value), changes);
            }
            JsonObject rewards = new JsonObject { ["items"] = items.DeepClone(), ["money"] = Int(box["money"]), ["diamonds"] = Int(box["diamonds"]) };
            return new JsonObject { ["change_set"] = changes, ["rewards"] = rewards };
        }

        // {area_id, dungeon_id, level_id, multi} → {change_set, rewards [{money, actor_exp, drop_items {id: count}}, ...]}:
        // a level of full stars is swept once, or misc.mainline_multi_sweeps_times times (a boss level: its times
        // left) from VIP misc.mainline_multi_sweeps_vip; each sweep takes a ticket (misc.sweeps_use_item_id), the
        // stamina and a boss level's time, and gives the level's rewards
        static JsonObject SweepsLevel(Call call)
        {
            Actor actor = call.Account.Actor;
            JsonObject misc = GameConfig.Table("misc");
            JsonObject level = GameConfig.Row("levels", call.GetString("level_id"));
            if (level == null) return call.Fail("s_level_not_activate");
            string path = LevelPath(level);
            if (Int(Get(actor.Props, path + ".star_level")) < MAX_STARS) return call.Fail("s_sweeps_need_full_stars");
            bool multi = call.Req["multi"] is JsonValue m && m.GetValue<bool>();
            if (multi && Int(Get(actor.Props, "vip_level")) < Int(misc["mainline_multi_sweeps_vip"])) return call.Fail("s_error_multi_sweep_need_vip");

            bool boss = Int(level["type"]) == BOSS;
            int bossTimes = boss ? TodayCount(actor, path + ".cur_times", path + ".cur_times_reset_time") : 0;
            int times = 1;
            if (multi) times = boss ? Int(level["free_times"]) - bossTimes : (misc["mainline_multi_sweeps_times"] == null ? 10 : Int(misc["mainline_multi_sweeps_times"]));
            if (times < 1 || (boss && bossTimes + times > Int(level["free_times"]))) return call.Fail("s_mainline_not_enough_times");
            string ticket = (string)misc["sweeps_use_item_id"];
            if (ItemCount(actor, ticket) < times) return call.Fail("s_sweeps_ticket_not_enough");
            int stamina = Int(Get(actor.Props, "stamina"));
            int needStamina = Int(level["need_stamina"]) * times;
            if (stamina < needStamina) return call.Fail("s_stamina_not_enough");

            JsonObject changes = new JsonObject();
            TakeItem(actor, ticket, times, changes);
            actor.Set("stamina", stamina - needStamina, changes);
            if (boss) SetTodayCount(actor, path + ".cur_times", path + ".cur_times_reset_time", bossTimes + times, changes);
            JsonArray rewards = new JsonArray();
            for (int i = 0; i < times; ++i)
            {
                rewards.Add(GiveLevelRewards(actor, level, changes));
            }
            return new JsonObject { ["change_set"] = changes, ["rewards"] = rewards };
        }

        // {area_id, dungeon_id, level_id} → {change_set}: gives a boss level its times back, up to
        // vip[vip_level].reset_mainline_boss_level_times a day, for buy_resource[times reset today].reset_mainline_boss_level
        // diamonds
        static JsonObject ResetBossLevelTimes(Call call)
        {
            Actor actor = call.Account.Actor;
            JsonObject level = GameConfig.Row("levels", call.GetString("level_id"));
            if (level == null) return call.Fail("s_level_not_activate");
            string path = LevelPath(level);
            int resetTimes = TodayCount(actor, path + ".reset_times", path + ".reset_times_reset_time");
            JsonObject vip = GameConfig.Row("vip", Int(Get(actor.Props, "vip_level")).ToString());
            if (vip == null || resetTimes >= Int(vip["reset_mainline_boss_level_times"])) return call.Fail("s_buy_times_used_up");
            int price = Int(BuyResource(resetTimes)?["reset_mainline_boss_level"]);
            int diamond = Int(Get(actor.Props, "diamond"));
            if (diamond < price) return call.Fail("s_error_no_enough_diamond");

            JsonObject changes = new JsonObject();
            actor.Set("diamond", diamond - price, changes);
            SetTodayCount(actor, path + ".cur_times", path + ".cur_times_reset_time", 0, changes);
            SetTodayCount(actor, path + ".reset_times", path + ".reset_times_reset_time", resetTimes + 1, changes);
            return new JsonObject { ["change_set"] = changes };
        }

        // the level's money, actor exp and one of each drop item, given to the actor; {money, actor_exp, drop_items}
        static JsonObject GiveLevelRewards(Actor actor, JsonObject level, JsonObject changes)
        {
            int money = Int(level["money"]);
            int actorExp = Int(level["actor_exp"]);
            Rewards.Give(actor, new JsonObject { ["money"] = money, ["exp"] = actorExp }, changes);
            JsonObject items = new JsonObject();
            foreach (string id in Strings(level["drop_item_ids"]))
            {
                AddItem(actor, id, 1, changes);
                items[id] = Int(items[id]) + 1;
            }
            return new JsonObject { ["money"] = money, ["actor_exp"] = actorExp, ["drop_items"] = items };
        }

        static string LevelPath(JsonObject level)
        {
            return "mainline.areas." + (string)level["area_id"] + ".dungeons." + (string)level["dungeon_id"] + ".levels." + (string)level["id"];
        }

        // the price row of the n-th purchase (the last row for more), as MainActorController.GetBuyResourceCfg
        static JsonObject BuyResource(int times)
        {
            JsonObject row = GameConfig.Row("buy_resource", times.ToString());
            while (row == null && times > 0)
            {
                row = GameConfig.Row("buy_resource", (--times).ToString());
            }
            return row;
        }

        // a count kept for the day: 0 once its reset time is not today's
        static int TodayCount(Actor actor, string countPath, string timePath)
        {
            return (string)Get(actor.Props, timePath) == Server.Time(TodayResetTime()) ? Int(Get(actor.Props, countPath)) : 0;
        }

        static void SetTodayCount(Actor actor, string countPath, string timePath, int count, JsonObject changes)
        {
            actor.Set(countPath, count, changes);
            actor.Set(timePath, Server.Time(TodayResetTime()), changes);
        }

        static DateTime TodayResetTime()
        {
            return DateTime.Today.AddHours(6);
        }

        static void AddInt(Actor actor, string path, int value, JsonObject changes)
        {
            if (value != 0) actor.Set(path, Int(Get(actor.Props, path)) + value, changes);
        }

        static int ItemCount(Actor actor, string id)
        {
            int count = 0;
            if (actor.Props["items"] is JsonObject items)
            {
                foreach (var item in items)
                {
                    if ((string)item.Value["id"] == id) count += Int(item.Value["count"]);
                }
            }
            return count;
        }

        // adds to the first stack of that item, or makes a new one
        static void AddItem(Actor actor, string id, int count, JsonObject changes)
        {
            if (actor.Props["items"] is JsonObject items)
            {
                foreach (var item in items)
                {
                    if ((string)item.Value["id"] != id) continue;
                    actor.Set("items." + item.Key + ".count", Int(item.Value["count"]) + count, changes);
                    return;
                }
            }
            string uid = Guid.NewGuid().ToString("N").Substring(0, 12);
            actor.Set("items." + uid, new JsonObject { ["uid"] = uid, ["id"] = id, ["count"] = count }, changes);
        }

        // takes from the stacks of that item; an emptied stack is removed
        static void TakeItem(Actor actor, string id, int count, JsonObject changes)
        {
            JsonObject items = (JsonObject)actor.Props["items"];
            foreach (var item in items.DeepClone().AsObject())
            {
                if (count == 0) break;
                if ((string)item.Value["id"] != id) continue;
                int have = Int(item.Value["count"]);
                int take = Math.Min(have, count);
                count -= take;
                if (take == have) actor.Set("items." + item.Key, null, changes);
                else actor.Set("items." + item.Key + ".count", have - take, changes);
            }
        }

        static JsonNode Get(JsonObject root, string path)
        {
            JsonNode node = root;
            foreach (string key in path.Split('.'))
            {
                node = (node as JsonObject)?[key];
                if (node == null) return null;
            }
            return node;
        }

        static int Int(JsonNode node)
        {
            if (node is JsonValue v)
            {
                if (v.TryGetValue(out int i)) return i;
                if (v.TryGetValue(out double d)) return (int)d;
                if (v.TryGetValue(out string s) && int.TryParse(s, out i)) return i;
            }
            return 0;
        }

        static string[] Strings(JsonNode node)
        {
            if (!(node is JsonArray list)) return new string[0];
            string[] ret = new string[list.Count];
            for (int i = 0; i < list.Count; ++i)
            {
                ret[i] = list[i].ToString();
            }
            return ret;
        }
    }
}
