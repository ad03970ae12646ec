// Stand-in of the game server (not the real server): the developer test commands (test/<name>) of the test panel, for
// actors whose is_tester is true (the names the server was started with, see Program.cs). Each makes the plain change
// its name asks for: heroes of config object (type hero) given, levelled, raised in quality, their soul equips (config
// soul_equip) and skills (their object row's skill list) raised; items given; every other actor made a friend; the
// mainline levels (config dungeons) won with 3 stars, or its treasure levels reset; the actor deleted or swapped with
// the account of another actor; and the actor a test combat fights.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class TestPaths
    {
        const int TREASURE = 2; // MAINLINE_LEVEL_TYPE.Treasure
        static readonly Random s_random = new Random();

        public static void Register(Server server)
        {
            Add(server, "activateAllHeros", ActivateAllHeros);
            Add(server, "setHeroLevel", SetHeroLevel);
            Add(server, "setHeroQuality", SetHeroQuality);
            Add(server, "activateAllSoulEquips", ActivateAllSoulEquips);
            Add(server, "activateAllSkills", ActivateAllSkills);
            Add(server, "delActor", DelActor);
            Add(server, "forceAddFriend", ForceAddFriend);
            Add(server, "addItem", AddItem);
            Add(server, "rebindActorUID", RebindActorUID);
            Add(server, "resetAllTreasureLevel", ResetAllTreasureLevel);
            Add(server, "activateAllMainline", ActivateAllMainline);
            Add(server, "getActor", GetActor);
        }

        // a test path answers testers alone
        static void Add(Server server, string name, PathHandler handler)
        {
            server.Add("test/" + name, call =>
            {
                if (call.Account.Actor == null || call.Account.Actor.Props["is_tester"]?.GetValue<bool>() != true) return call.Fail("s_error_not_tester");
                return handler(call);
            });
        }

        static IEnumerable<KeyValuePair<string, JsonNode>> Heroes(Actor a)
        {
            return (a.Props["hero"] as JsonObject ?? new JsonObject()).ToList();
        }

        static JsonNode Node(Actor a, string path)
        {
            JsonNode node = a.Props;
            foreach (string key in path.Split('.')) node = node is JsonObject o ? o[key] : null;
            return node;
        }

        static JsonObject Changed(JsonObject cs)
        {
            return new JsonObject { ["change_set"] = cs };
        }

        // {} → hero.h_<id> for each hero row not yet held, as its row makes it (level 1, usable skills)
        static JsonObject ActivateAllHeros(Call call)
        {
            Actor me = call.Account.Actor;
            HashSet<string> held = new HashSet<string>(Heroes(me).Select(kv => (string)kv.Value["id"]));
            JsonObject cs = new JsonObject();
            foreach (var kv in GameConfig.Table("object"))
            {
                JsonObject row = kv.Value.AsObject();
                if ((string)row["type"] != "hero" || row["open"]?.GetValue<bool>() == false || held.Contains(kv.Key)) continue;
                JsonObject skills = new JsonObject();
                foreach (var s in row["skill"] as JsonObject ?? new JsonObject())
                    skills[s.Key] = new JsonObject { ["level"] = GameConfig.Int(s.Value["level"], 1), ["usable"] = true };
                string uid = "h_" + kv.Key;
                me.Set("hero." + uid, new JsonObject
                {
                    ["uid"] = uid, ["id"] = kv.Key, ["level"] = 1, ["exp"] = 0, ["quality"] = GameConfig.Int(row["quality"], 1),
                    ["sub_quality"] = 0, ["n_cp"] = row["n_cp"]?.DeepClone(), ["skill"] = skills, ["equip"] = new JsonObject(),
                }, cs);
            }
            return Changed(cs);
        }

        // {level} → each hero's level
        static JsonObject SetHeroLevel(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject cs = new JsonObject();
            foreach (var kv in Heroes(me)) me.Set("hero." + kv.Key + ".level", GameConfig.Int(call.Req["level"]), cs);
            return Changed(cs);
        }

        // {quality, sub_quality} → each hero's quality and sub_quality
        static JsonObject SetHeroQuality(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject cs = new JsonObject();
            foreach (var kv in Heroes(me))
            {
                me.Set("hero." + kv.Key + ".quality", GameConfig.Int(call.Req["quality"]), cs);
                me.Set("hero." + kv.Key + ".sub_quality", GameConfig.Int(call.Req["sub_quality"]), cs);
            }
            return Changed(cs);
        }

        // {star_level} → the star level of each soul equip of each hero
        static JsonObject ActivateAllSoulEquips(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject cs = new JsonObject();
            JsonObject equips = GameConfig.Table("soul_equip");
            foreach (var hero in Heroes(me))
                foreach (var equip in equips.Where(e => (string)e.Value["hero_id"] == (string)hero.Value["id"]))
                    me.Set("hero." + hero.Key + ".soul_equips." + equip.Key + ".star_level", GameConfig.Int(call.Req["star_level"]), cs);
            return Changed(cs);
        }

        // {level} → each skill of each hero's object row usable at that level
        static JsonObject ActivateAllSkills(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject cs = new JsonObject();
            foreach (var hero in Heroes(me))
            {
                JsonObject skills = GameConfig.Row("object", (string)hero.Value["id"])?["skill"] as JsonObject ?? new JsonObject();
                foreach (var skill in skills)
                {
                    string path = "hero." + hero.Key + ".skill." + skill.Key;
                    me.Set(path + ".level", GameConfig.Int(call.Req["level"]), cs);
                    me.Set(path + ".usable", true, cs);
                }
            }
            return Changed(cs);
        }

        // {} → the account has no actor any more (its next sign-in makes a new one)
        static JsonObject DelActor(Call call)
        {
            call.Account.Actor = null;
            return new JsonObject();
        }

        // {} → every other actor with a role is my friend, and I am theirs
        static JsonObject ForceAddFriend(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject cs = new JsonObject();
            foreach (Account a in call.Store.Accounts.Where(a => a.Actor != null && a.Actor != me))
            {
                me.Set("friend.friends." + a.Actor.Uid, FriendPaths.Friend(a.Actor), cs);
                a.Actor.Set("friend.friends." + me.Uid, FriendPaths.Friend(me), a.Actor.Pending);
            }
            return Changed(cs);
        }

        // {id, count} → count more of the item
        static JsonObject AddItem(Call call)
        {
            string id = call.GetString("id");
            if (GameConfig.Row("item", id) == null) return call.Fail("s_error_no_such_item");
            JsonObject cs = new JsonObject();
            Rewards.AddItem(call.Account.Actor, id, GameConfig.Int(call.Req["count"]), cs);
            return Changed(cs);
        }

        // {actor_name} → the account plays the actor of that name, whose account gets this one's actor
        static JsonObject RebindActorUID(Call call)
        {
            Account other = call.Store.Accounts.FirstOrDefault(a => a.Actor != null && a.Actor.Name == call.GetString("actor_name"));
            if (other == null) return call.Fail("s_error_no_such_actor");
            Actor mine = call.Account.Actor;
            call.Account.Actor = other.Actor;
            other.Actor = mine;
            return new JsonObject();
        }

        // each level of the mainline's dungeons with its progress path
        static IEnumerable<(JsonObject level, string path)> Levels()
        {
            foreach (var dungeon in GameConfig.Table("dungeons"))
            {
                IEnumerable<JsonNode> ids = (dungeon.Value["level_ids"] as JsonArray ?? new JsonArray())
                    .Concat(dungeon.Value["treasure_level_ids"] as JsonArray ?? new JsonArray());
                foreach (JsonNode id in ids)
                {
                    JsonObject level = GameConfig.Row("levels", id.ToString());
                    if (level == null) continue;
                    yield return (level, "mainline.areas." + level["area_id"] + ".dungeons." + dungeon.Key + ".levels." + id);
                }
            }
        }

        // {} → every level passed with 3 stars
        static JsonObject ActivateAllMainline(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject cs = new JsonObject();
            foreach (var (level, path) in Levels())
            {
                me.Set(path + ".star_level", 3, cs);
                me.Set(path + ".pass", true, cs);
            }
            return Changed(cs);
        }

        // {} → the treasure levels' progress is gone
        static JsonObject ResetAllTreasureLevel(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject cs = new JsonObject();
            foreach (var (level, path) in Levels())
            {
                if (GameConfig.Int(level["type"]) == TREASURE && Node(me, path) != null) me.Set(path, null, cs);
            }
            return Changed(cs);
        }

        // {actor_id} → {actor}: the actor of that uid (any other with a defense team, or a bot, when empty) as the arena
        // shows an opponent
        static JsonObject GetActor(Call call)
        {
            Actor me = call.Account.Actor;
            string id = call.GetString("actor_id");
            List<Actor> actors = ArenaPaths.Actors(call.Store);
            Actor other = id != "" ? actors.FirstOrDefault(a => a.Uid == id)
                : actors.Where(a => a != me && (a.Props["arena"]?["defense_team"] as JsonObject)?.Count > 0).OrderBy(a => s_random.Next()).FirstOrDefault();
            if (other == null) return call.Fail("s_error_no_such_actor");
            return new JsonObject { ["actor"] = ArenaPaths.Opponent(other, "defense_team") };
        }
    }
}
