// Stand-in of the game server (not the real server): the cave paths (enter and leave a cave level, the cave team). A
// cave (config caves) has its levels (level_ids of config cave_levels) kept at cave.caves.<cave>.levels.<level>
// {activate, pass}: a level is activated once the actor's level reaches its activate_level. Entering takes the
// level's stamina and cave scrolls (the cave's cave_scroll_id); a win gives the level's money, actor exp, hero exp to
// each hero of the team and one of each drop item.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class CavePaths
    {
        public static void Register(Server server)
        {
            server.Add("cave/enter", Enter);
            server.Add("cave/leave", Leave);
            server.Add("cave/updateTeam", UpdateTeam);
        }

        // the cave levels the actor may open now, activated
        public static void Activate(Actor actor, JsonObject changeSet)
        {
            int level = Rewards.Int(actor, "level");
            foreach (KeyValuePair<string, JsonNode> cave in GameConfig.Table("caves"))
            {
                foreach (string id in Strings(cave.Value["level_ids"]))
                {
                    JsonObject row = GameConfig.Row("cave_levels", id);
                    string path = LevelPath(cave.Key, id);
                    if (row != null && !Bool(actor, path + ".activate") && level >= GameConfig.Int(row["activate_level"]))
                    {
                        actor.Set(path + ".activate", true, changeSet);
                    }
                }
            }
        }

        // {cave_id, cave_level_id, team} → {change_set, drop_info}: the team is kept (a retry sends none); drop_info is
        // what each monster of the level's spawn drops, in their order ("0", "1", ...): the level's money shared out,
        // its items with the last
        static JsonObject Enter(Call call)
        {
            Actor me = call.Account.Actor;
            string caveID = call.GetString("cave_id"), levelID = call.GetString("cave_level_id");
            JsonObject cave = GameConfig.Row("caves", caveID);
            JsonObject level = GameConfig.Row("cave_levels", levelID);
            if (cave == null || level == null || !Strings(cave["level_ids"]).Contains(levelID) || !Bool(me, LevelPath(caveID, levelID) + ".activate"))
                return call.Fail("s_cave_level_not_activated");
            string scroll = (string)cave["cave_scroll_id"];
            int needScrolls = GameConfig.Int(level["need_cave_scrolls"]);
            if (ItemCount(me, scroll) < needScrolls) return call.Fail("s_cave_scrolls_not_enough");

            JsonObject cs = new JsonObject();
            if (!Rewards.Pay(me, "stamina", GameConfig.Int(level["need_stamina"]), cs)) return call.Fail(Rewards.NotEnough("stamina"));
            TakeItem(me, scroll, needScrolls, cs);
            if (call.Req["team"] is JsonObject team && team.Count > 0) me.Set("cave.team", team, cs);
            return new JsonObject { ["change_set"] = cs, ["drop_info"] = DropInfo(level) };
        }

        // {result, cave_id, cave_level_id, dead_count} → {change_set, rewards {money, actor_exp, hero_exp, drop_items
        // {id: count}}}: a win passes the level, gives its rewards and activates what a level up opens
        static JsonObject Leave(Call call)
        {
            Actor me = call.Account.Actor;
            string caveID = call.GetString("cave_id"), levelID = call.GetString("cave_level_id");
            JsonObject level = GameConfig.Row("cave_levels", levelID);
            if (level == null || !Bool(me, LevelPath(caveID, levelID) + ".activate")) return call.Fail("s_cave_level_not_activated");
            JsonObject cs = new JsonObject();
            JsonObject rewards = new JsonObject();
            if (call.GetString("result") == "success")
            {
                me.Set(LevelPath(caveID, levelID) + ".pass", true, cs);
                JsonObject items = new JsonObject();
                JsonArray itemList = new JsonArray();
                foreach (string id in Strings(level["drop_item_ids"]))
                {
                    items[id] = GameConfig.Int(items[id]) + 1;
                    itemList.Add(id);
                    itemList.Add(1);
                }
                Rewards.Give(me, new JsonObject { ["money"] = level["money"]?.DeepClone(), ["exp"] = level["actor_exp"]?.DeepClone(), ["item_list"] = itemList }, cs);
                int heroExp = GameConfig.Int(level["hero_exp"]);
                foreach (KeyValuePair<string, JsonNode> hero in me.Props["cave"]?["team"] as JsonObject ?? new JsonObject())
                {
                    if (me.Props["hero"]?[hero.Key] is JsonObject) HeroPaths.AddExp(me, hero.Key, heroExp, cs);
                }
                Activate(me, cs);
                rewards = new JsonObject { ["money"] = GameConfig.Int(level["money"]), ["actor_exp"] = GameConfig.Int(level["actor_exp"]), ["hero_exp"] = heroExp, ["drop_items"] = items };
            }
            return new JsonObject { ["change_set"] = cs, ["rewards"] = rewards };
        }

        // {team {heroUid: {}}} → {change_set}
        static JsonObject UpdateTeam(Call call)
        {
            if (!(call.Req["team"] is JsonObject team) || team.Count < 1) return call.Fail("s_at_last_select_a_hero");
            JsonObject cs = new JsonObject();
            call.Account.Actor.Set("cave.team", team, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        static JsonObject DropInfo(JsonObject level)
        {
            int monsters = 0;
            JsonObject spawn = GameConfig.Row("spawn", (string)level["spawn_id"]) ?? new JsonObject();
            for (int wave = 1; spawn["wave_" + wave + "_heros"] is JsonArray heros; ++wave)
            {
                for (int i = 1; i < heros.Count; i += 2) monsters += GameConfig.Int(heros[i]);
            }
            JsonObject dropInfo = new JsonObject();
            int money = GameConfig.Int(level["money"]);
            for (int i = 0; i < monsters; ++i)
            {
                JsonObject items = new JsonObject();
                if (i == monsters - 1)
                {
                    foreach (string id in Strings(level["drop_item_ids"])) items[items.Count.ToString()] = new JsonObject { ["id"] = id, ["count"] = 1 };
                }
                dropInfo[i.ToString()] = new JsonObject { ["money"] = money / monsters + (i == monsters - 1 ? money % monsters : 0), ["items"] = items };
            }
            return dropInfo;
        }

        static string LevelPath(string caveID, string levelID)
        {
            return "cave.caves." + caveID + ".levels." + levelID;
        }

        static bool Bool(Actor actor, string path)
        {
            JsonNode node = actor.Props;
            foreach (string key in path.Split('.')) node = node is JsonObject o ? o[key] : null;
            return node is JsonValue v && v.TryGetValue(out bool b) && b;
        }

        static int ItemCount(Actor actor, string id)
        {
            return (actor.Props["items"] as JsonObject ?? new JsonObject()).Where(kv => (string)kv.Value["id"] == id).Sum(kv => GameConfig.Int(kv.Value["count"]));
        }

        // takes count of the item from its stacks; an emptied stack is removed
        static void TakeItem(Actor actor, string id, int count, JsonObject changeSet)
        {
            foreach (KeyValuePair<string, JsonNode> kv in (actor.Props["items"] as JsonObject ?? new JsonObject()).ToList())
            {
                if (count == 0) break;
                if ((string)kv.Value["id"] != id) continue;
                int have = GameConfig.Int(kv.Value["count"]), take = System.Math.Min(have, count);
                count -= take;
                if (take == have) actor.Set("items." + kv.Key, null, changeSet);
                else actor.Set("items." + kv.Key + ".count", have - take, changeSet);
            }
        }

        public static string[] Strings(JsonNode node)
        {
            return node is JsonArray list ? list.Select(n => n.ToString()).ToArray() : new string[0];
        }
    }
}
