// Stand-in of the game server (not the real server): the blood battle paths. An actor's blood_battle holds
// current_challenge_level (the level to fight, from 1 along config blood_battle), reset_times (the resets left), team,
// enter_time (while a fight goes on) and levels.<id> {pass, battle_score, max_battle_score, min_use_time, match}. A
// win scores the level's b_score and, for the time left of max_battle_time, that share of it once more; it gives the
// score, money by formula blood_money_factor_1..3 (the client's GetRewardMoney) and one of each drop item, and moves
// on to the next level. A reset starts again at level 1; a VIP buys resets (vip.buy_reset_blood_battle_times, up to
// its vip row's) for buy_resource's buy_reset_blood_battle diamonds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class BloodBattlePaths
    {
        const int ArmyCount = 3; // the other actors matched to a level

        public static void Register(Server server)
        {
            server.Add("blood_battle/checkAndMatchCurrentLevelArmy", CheckAndMatchCurrentLevelArmy);
            server.Add("blood_battle/enter", Enter);
            server.Add("blood_battle/leave", Leave);
            server.Add("blood_battle/reset", Reset);
            server.Add("blood_battle/updateTeam", UpdateTeam);
            server.Add("blood_battle/getTopScoreActorInfo", GetTopScoreActorInfo);
            server.Add("vip/buyResetBloodBattleTimes", BuyResetBloodBattleTimes);
        }

        // {} → {change_set}: the current level's match, when it has none, is the other actors nearest in level
        // {army_<n>: {name, level, arena {nobility}, hero {uid: {uid, id, level}}}}
        static JsonObject CheckAndMatchCurrentLevelArmy(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject cs = new JsonObject();
            if (!(Node(me, "blood_battle.levels." + Current(me) + ".match") is JsonObject)) Match(call.Store, me, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // the current level's match
        static void Match(Store store, Actor me, JsonObject changeSet)
        {
            JsonObject match = new JsonObject();
            int level = me.GetInt("level");
            IEnumerable<Actor> others = store.Accounts.Select(a => a.Actor)
                .Where(a => a != null && a != me && a.Props["hero"] is JsonObject heros && heros.Count > 0)
                .OrderBy(a => Math.Abs(a.GetInt("level") - level)).Take(ArmyCount);
            foreach (Actor other in others)
            {
                JsonObject heros = new JsonObject();
                foreach (KeyValuePair<string, JsonNode> hero in other.Props["hero"].AsObject())
                    heros[hero.Key] = new JsonObject { ["uid"] = hero.Key, ["id"] = hero.Value["id"]?.DeepClone(), ["level"] = hero.Value["level"]?.DeepClone() };
                match["army_" + (match.Count + 1)] = new JsonObject
                {
                    ["name"] = other.Name, ["level"] = other.GetInt("level"),
                    ["arena"] = new JsonObject { ["nobility"] = other.GetInt("arena.nobility") }, ["hero"] = heros,
                };
            }
            me.Set("blood_battle.levels." + Current(me) + ".match", match, changeSet);
        }

        // {team {heroUid: {}}} → {change_set}: the current level, activated by the actor's level, is fought by the team
        static JsonObject Enter(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject level = GameConfig.Row("blood_battle", Current(me).ToString());
            if (level == null || me.GetInt("level") < GameConfig.Int(level["activate_level"])) return call.Fail("s_reset_blood_battle_first");
            if (!(call.Req["team"] is JsonObject team) || team.Count < 1) return call.Fail("s_no_enough_team_hero");
            JsonObject cs = new JsonObject();
            me.Set("blood_battle.team", team, cs);
            me.Set("blood_battle.enter_time", Server.Time(DateTime.Now), cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // {result, dead_count} → {change_set, rewards {base_b_score, b_score, money, drop_items {id: count}}, use_time,
        // min_use_time (the level's best time before this one, else this one)}
        static JsonObject Leave(Call call)
        {
            Actor me = call.Account.Actor;
            int current = Current(me);
            JsonObject level = GameConfig.Row("blood_battle", current.ToString());
            if (level == null || !(Node(me, "blood_battle.enter_time") is JsonNode enterTime)) return call.Fail("s_reset_blood_battle_first");
            JsonObject cs = new JsonObject();
            me.Set("blood_battle.enter_time", null, cs);
            if (call.GetString("result") != "success") return new JsonObject { ["change_set"] = cs };

            int maxTime = GameConfig.Int(level["max_battle_time"]);
            DateTime entered = DateTime.ParseExact(enterTime.ToString(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            int useTime = Math.Max(1, (int)Math.Ceiling((DateTime.Now - entered).TotalSeconds));
            int baseScore = GameConfig.Int(level["b_score"]);
            int addScore = maxTime > 0 ? baseScore * Math.Max(0, maxTime - useTime) / maxTime : 0;
            int score = baseScore + addScore;

            string path = "blood_battle.levels." + current;
            int minUseTime = GameConfig.Int(Node(me, path + ".min_use_time"));
            me.Set(path + ".pass", true, cs);
            me.Set(path + ".battle_score", score, cs);
            me.Set(path + ".max_battle_score", Math.Max(score, GameConfig.Int(Node(me, path + ".max_battle_score"))), cs);
            me.Set(path + ".min_use_time", minUseTime > 0 ? Math.Min(minUseTime, useTime) : useTime, cs);
            me.Set("blood_battle.current_challenge_level", current + 1, cs);

            int money = RewardMoney(me.GetInt("level"), current);
            JsonObject items = new JsonObject();
            JsonArray itemList = new JsonArray();
            foreach (string id in CavePaths.Strings(level["drop_item_ids"]))
            {
                items[id] = GameConfig.Int(items[id]) + 1;
                itemList.Add(id);
                itemList.Add(1);
            }
            Rewards.Add(me, "b_score", score, cs);
            Rewards.Give(me, new JsonObject { ["money"] = money, ["item_list"] = itemList }, cs);
            JsonObject rewards = new JsonObject { ["base_b_score"] = baseScore, ["b_score"] = addScore, ["money"] = money, ["drop_items"] = items };
            return new JsonObject { ["change_set"] = cs, ["rewards"] = rewards, ["use_time"] = useTime, ["min_use_time"] = minUseTime > 0 ? minUseTime : useTime };
        }

        // {} → {change_set}: one reset less, back to level 1 with every level to fight again (best scores and times kept)
        // against a new match
        static JsonObject Reset(Call call)
        {
            Actor me = call.Account.Actor;
            int resetTimes = me.GetInt("blood_battle.reset_times");
            if (resetTimes < 1) return call.Fail("s_blood_battle_reset_time_use_up");
            JsonObject cs = new JsonObject();
            me.Set("blood_battle.reset_times", resetTimes - 1, cs);
            me.Set("blood_battle.current_challenge_level", 1, cs);
            foreach (string id in (Node(me, "blood_battle.levels") as JsonObject ?? new JsonObject()).Select(kv => kv.Key).ToList())
            {
                me.Set("blood_battle.levels." + id + ".pass", false, cs);
                me.Set("blood_battle.levels." + id + ".battle_score", 0, cs);
                me.Set("blood_battle.levels." + id + ".match", null, cs);
            }
            Match(call.Store, me, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // {team {heroUid: {}}} → {change_set}
        static JsonObject UpdateTeam(Call call)
        {
            if (!(call.Req["team"] is JsonObject team) || team.Count < 1) return call.Fail("s_at_last_select_a_hero");
            JsonObject cs = new JsonObject();
            call.Account.Actor.Set("blood_battle.team", team, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // {level_id} → {name, level, score} of the actor with the best score of the level, {} when nobody scored
        static JsonObject GetTopScoreActorInfo(Call call)
        {
            string path = "blood_battle.levels." + call.GetString("level_id") + ".max_battle_score";
            Actor top = call.Store.Accounts.Select(a => a.Actor).Where(a => a != null && a.GetInt(path) > 0)
                .OrderByDescending(a => a.GetInt(path)).FirstOrDefault();
            if (top == null) return new JsonObject();
            return new JsonObject { ["name"] = top.Name, ["level"] = top.GetInt("level"), ["score"] = top.GetInt(path) };
        }

        // {} → {change_set}: one reset more for the diamonds of the times bought (the client's GetBuyResourceCfg)
        static JsonObject BuyResetBloodBattleTimes(Call call)
        {
            Actor me = call.Account.Actor;
            int times = me.GetInt("vip.buy_reset_blood_battle_times");
            if (times >= GameConfig.Int(GameConfig.Row("vip", me.GetInt("vip_level").ToString())?["buy_reset_blood_battle_times"])) return call.Fail("s_buy_times_used_up");
            JsonObject price = null;
            for (int t = times; price == null && t >= 0; --t) price = GameConfig.Row("buy_resource", t.ToString());
            JsonObject cs = new JsonObject();
            if (!Rewards.Pay(me, "diamond", GameConfig.Int(price?["buy_reset_blood_battle"]), cs)) return call.Fail(Rewards.NotEnough("diamond"));
            me.Set("vip.buy_reset_blood_battle_times", times + 1, cs);
            Rewards.Add(me, "blood_battle.reset_times", 1, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        static int Current(Actor actor)
        {
            return actor.GetInt("blood_battle.current_challenge_level");
        }

        // the client's BloodBattleController.GetRewardMoney
        static int RewardMoney(int actorLevel, int challengeLevel)
        {
            JsonObject formula = GameConfig.Table("formula");
            float factor1 = 1 + actorLevel / Float(formula["blood_money_factor_2"]);
            float factor2 = 1 + challengeLevel / Float(formula["blood_money_factor_3"]);
            return Convert.ToInt32(Float(formula["blood_money_factor_1"]) * factor1 * factor2);
        }

        static float Float(JsonNode node)
        {
            return node != null && float.TryParse(node.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0;
        }

        static JsonNode Node(Actor actor, string path)
        {
            JsonNode node = actor.Props;
            foreach (string key in path.Split('.')) node = node is JsonObject o ? o[key] : null;
            return node;
        }
    }
}
