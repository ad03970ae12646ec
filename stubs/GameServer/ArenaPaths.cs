// Stand-in of the game server (not the real server): the arena paths. An actor's arena subtree holds its nobility
// (a row of config nobility), stars (toward the next nobility), stars_weekly, consec_wins, challenge_times (restored by
// its property cd), match_times, team and defense_team (hero uids), match.opponents.<uid> (the actors matched, as
// Opponent makes them), rank / rank_size (its place among the actors with weekly stars; -1 without) and
// highest_rank_percent. Opponents are the other actors with a defense team and the store's arena bots, made from the
// seed actor file; a fight started is kept until its result comes, which makes a report.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class ArenaPaths
    {
        static readonly string[] s_botNames = { "铁卫", "石拳", "赤狼", "青锋", "玄甲" };   // one bot each
        const int ListSize = 20;   // the rows of the rank list and of each report list
        static readonly Random s_random = new Random();

        public static void Register(Server server)
        {
            server.Add("arena/matchOpponents", MatchOpponents);
            server.Add("arena/startCombat", StartCombat);
            server.Add("arena/endCombat", EndCombat);
            server.Add("arena/updateTeam", UpdateTeam);
            server.Add("arena/getRankList", GetRankList);
            server.Add("arena/getMyReports", GetMyReports);
            server.Add("arena/getWorldReports", GetWorldReports);
            server.Add("vip/buyArenaChallengeTimes", BuyChallengeTimes);
        }

        static JsonObject Sub(Actor a, string path)
        {
            JsonNode node = a.Props;
            foreach (string key in path.Split('.')) node = node is JsonObject o ? o[key] : null;
            return node as JsonObject ?? new JsonObject();
        }

        static JsonObject Nobility(Actor a)
        {
            return GameConfig.Row("nobility", a.GetInt("arena.nobility").ToString()) ?? new JsonObject();
        }

        // bot k (1..) defends with the first k heroes of the seed actor (at most all of them)
        static List<Actor> Bots(Store store)
        {
            for (int k = store.ArenaBots.Count + 1; k <= s_botNames.Length; ++k)
            {
                JsonObject props = JsonNode.Parse(File.ReadAllText(store.SeedFile)).AsObject();
                props["uid"] = "bot" + k;
                props["id"] = "bot" + k;
                props["name"] = s_botNames[k - 1];
                props["level"] = k;
                props["arena"]["stars_weekly"] = k;
                JsonObject team = new JsonObject();
                foreach (string uid in props["hero"].AsObject().Select(kv => kv.Key).Take(k)) team[uid] = new JsonObject();
                props["arena"]["defense_team"] = team;
                store.ArenaBots.Add(new Actor { Props = props });
            }
            return store.ArenaBots;
        }

        // every actor of the arena: the players with a role and the bots
        internal static List<Actor> Actors(Store store)
        {
            return store.Accounts.Where(a => a.Actor != null).Select(a => a.Actor).Concat(Bots(store)).ToList();
        }

        // the actor as its opponents and reports see it: uid, name, level, arena {nobility, <team>} and the team's heroes
        internal static JsonObject Opponent(Actor a, string team)
        {
            JsonObject heroes = new JsonObject();
            foreach (var kv in Sub(a, "arena." + team)) heroes[kv.Key] = Sub(a, "hero." + kv.Key).DeepClone();
            return new JsonObject
            {
                ["uid"] = a.Uid, ["name"] = a.Name, ["level"] = a.GetInt("level"),
                ["arena"] = new JsonObject { ["nobility"] = a.GetInt("arena.nobility"), [team] = Sub(a, "arena." + team).DeepClone() },
                ["hero"] = heroes,
            };
        }

        // the actors with weekly stars, most first
        static List<Actor> Ranked(Store store)
        {
            return Actors(store).Where(a => a.GetInt("arena.stars_weekly") > 0).OrderByDescending(a => a.GetInt("arena.stars_weekly")).ToList();
        }

        // sets the actor's rank and rank_size; the share of the ranked it is ahead of (0 unranked)
        static float UpdateRank(Store store, Actor me, JsonObject cs)
        {
            List<Actor> ranked = Ranked(store);
            int rank = ranked.IndexOf(me) + 1;
            me.Set("arena.rank", rank > 0 ? rank : -1, cs);
            me.Set("arena.rank_size", ranked.Count, cs);
            return rank > 0 ? (float)(ranked.Count - rank) / ranked.Count : 0;
        }

        // {} → misc max_match_times free matches, then each for misc arena_match_cost diamonds: misc arena_match_count
        // other actors with a defense team in arena.match.opponents
        static JsonObject MatchOpponents(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject misc = GameConfig.Table("misc");
            JsonObject cs = new JsonObject();
            if (me.GetInt("arena.match_times") > 0) me.Set("arena.match_times", me.GetInt("arena.match_times") - 1, cs);
            else if (!Rewards.Pay(me, "diamond", GameConfig.Int(misc["arena_match_cost"]), cs)) return call.Fail(Rewards.NotEnough("diamond"));
            JsonObject opponents = new JsonObject();
            foreach (Actor a in Actors(call.Store).Where(a => a != me && Sub(a, "arena.defense_team").Count > 0)
                .OrderBy(a => s_random.Next()).Take(GameConfig.Int(misc["arena_match_count"], 3)))
            {
                opponents[a.Uid] = Opponent(a, "defense_team");
            }
            me.Set("arena.match.opponents", opponents, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // {opponent_uid} → a challenge taken; the fight is kept until endCombat
        static JsonObject StartCombat(Call call)
        {
            Actor me = call.Account.Actor;
            string uid = call.GetString("opponent_uid");
            if (Sub(me, "arena.match.opponents")[uid] == null) return call.Fail("s_error_no_such_actor");
            if (me.GetInt("arena.challenge_times") <= 0) return call.Fail("s_arena_no_challenge_times");
            if (Sub(me, "arena.team").Count == 0) return call.Fail("s_no_enough_team_hero");
            JsonObject cs = new JsonObject();
            me.Set("arena.challenge_times", me.GetInt("arena.challenge_times") - 1, cs);
            call.Store.ArenaFights[me.Uid] = uid;
            return new JsonObject { ["change_set"] = cs };
        }

        // {result, seed, opponent_uid} → the fight's stars: a win gives 1 and the win streak's stars (the last pair of
        // nobility reward_consec_wins_stars [wins, stars, ...] reached) and the nobility's drop_item, a loss takes 1;
        // enough stars raise the nobility (giving the rewards of the one left); a better weekly rank than the week's
        // best gives misc arena_rank_up_diamonds a percent. A result without its fight: {repeat_request}
        static JsonObject EndCombat(Call call)
        {
            Actor me = call.Account.Actor;
            string uid = call.GetString("opponent_uid");
            JsonNode matched = Sub(me, "arena.match.opponents")[uid];
            if (!call.Store.ArenaFights.TryGetValue(me.Uid, out string fought) || fought != uid || matched == null) return new JsonObject { ["repeat_request"] = true };
            call.Store.ArenaFights.Remove(me.Uid);
            JsonObject opponent = matched.DeepClone().AsObject();
            JsonObject misc = GameConfig.Table("misc");
            JsonObject nobility = Nobility(me);
            JsonObject cs = new JsonObject();

            bool win = call.GetString("result") == "success";
            int consecWins = win ? me.GetInt("arena.consec_wins") + 1 : 0;
            int combatStars = win ? 1 : -Math.Min(1, me.GetInt("arena.stars"));
            int consecStars = 0;
            JsonArray pairs = nobility["reward_consec_wins_stars"] as JsonArray ?? new JsonArray();
            for (int i = 0; win && i + 1 < pairs.Count && consecWins >= GameConfig.Int(pairs[i]); i += 2) consecStars = GameConfig.Int(pairs[i + 1]);
            JsonObject drop = new JsonObject { ["id"] = "", ["count"] = 0 };
            if (win && nobility["drop_item"] is JsonObject d)
            {
                drop = (JsonObject)d.DeepClone();
                Rewards.AddItem(me, (string)drop["id"], GameConfig.Int(drop["count"]), cs);
            }
            int rewardStars = combatStars + consecStars;
            me.Set("arena.consec_wins", consecWins, cs);
            if (rewardStars > 0) me.Set("arena.stars_weekly", me.GetInt("arena.stars_weekly") + rewardStars, cs);

            int stars = me.GetInt("arena.stars") + rewardStars;
            while (GameConfig.Int(nobility["need_stars"]) > 0 && stars >= GameConfig.Int(nobility["need_stars"])
                && me.GetInt("arena.nobility") < GameConfig.Int(misc["max_nobility"]))
            {
                stars -= GameConfig.Int(nobility["need_stars"]);
                Rewards.Add(me, "max_skill_points", GameConfig.Int(nobility["reward_max_skill_points"]), cs);
                me.Set("property_cd.skill_points.max_value", me.GetInt("max_skill_points"), cs);
                Rewards.Give(me, new JsonObject { ["diamond"] = GameConfig.Int(nobility["reward_diamonds"]), ["item_list"] = nobility["reward_items"]?.DeepClone() }, cs);
                me.Set("arena.nobility", (me.GetInt("arena.nobility") + 1).ToString(), cs);
                nobility = Nobility(me);
                me.Set("property_cd.challenge_times.max_value", GameConfig.Int(nobility["max_challenge_times"]), cs);
            }
            me.Set("arena.stars", stars, cs);

            float highest = float.Parse(me.Props["arena"]["highest_rank_percent"]?.ToString() ?? "0", CultureInfo.InvariantCulture);
            float current = UpdateRank(call.Store, me, cs);
            int diamonds = 0;
            if (current > highest)
            {
                diamonds = (int)Math.Round((current - highest) * 100) * GameConfig.Int(misc["arena_rank_up_diamonds"]);
                Rewards.Add(me, "diamond", diamonds, cs);
                me.Set("arena.highest_rank_percent", current, cs);
            }

            call.Store.ArenaReports.Add(new JsonObject
            {
                ["a_player"] = Opponent(me, "team"), ["b_player"] = opponent, ["seed"] = call.Req["seed"]?.DeepClone(),
                ["result"] = win ? "success" : "fail", ["time"] = Server.Time(DateTime.Now),
                ["a_name"] = me.Name, ["a_nobility"] = me.GetInt("arena.nobility"), ["a_consec_wins"] = consecWins, ["a_reward_stars"] = rewardStars,
                ["b_name"] = (string)opponent["name"], ["b_nobility"] = opponent["arena"]["nobility"].DeepClone(),
            });
            me.Set("arena.match.opponents." + uid, null, cs);
            return new JsonObject
            {
                ["result"] = win ? "success" : "fail", ["reward_stars"] = rewardStars, ["combat_rewards"] = combatStars,
                ["consec_stars"] = consecStars, ["drop_item"] = drop, ["arena_rank_weekly_diamonds"] = diamonds,
                ["highest_rank_percent"] = highest, ["current_rank_percent"] = current, ["change_set"] = cs,
            };
        }

        // {team {uid: {}}} → the actor's team, which defends it too (1 to misc max_team_hero_count of its heroes)
        static JsonObject UpdateTeam(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject team = call.Req["team"] as JsonObject ?? new JsonObject();
            if (team.Count == 0 || team.Count > GameConfig.Int(GameConfig.Table("misc")["max_team_hero_count"])) return call.Fail("s_no_enough_team_hero");
            if (team.Any(kv => Sub(me, "hero")[kv.Key] == null)) return call.Fail("s_error_no_such_hero");
            JsonObject cs = new JsonObject();
            me.Set("arena.team", team, cs);
            me.Set("arena.defense_team", team, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // {} → {rank: [{name, nobility, arena_level, consec_wins, stars_weekly}]}, the actor's rank in change_set
        static JsonObject GetRankList(Call call)
        {
            JsonArray rank = new JsonArray();
            foreach (Actor a in Ranked(call.Store).Take(ListSize))
            {
                rank.Add(new JsonObject
                {
                    ["name"] = a.Name, ["nobility"] = a.GetInt("arena.nobility"), ["arena_level"] = a.GetInt("level"),
                    ["consec_wins"] = a.GetInt("arena.consec_wins"), ["stars_weekly"] = a.GetInt("arena.stars_weekly"),
                });
            }
            JsonObject cs = new JsonObject();
            UpdateRank(call.Store, call.Account.Actor, cs);
            return new JsonObject { ["rank"] = rank, ["change_set"] = cs };
        }

        static JsonObject Reports(IEnumerable<JsonObject> reports)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject r in reports.TakeLast(ListSize)) list.Add(r.DeepClone());
            return new JsonObject { ["reports"] = list };
        }

        // {} → {reports}: the actor's own challenges, oldest first
        static JsonObject GetMyReports(Call call)
        {
            return Reports(call.Store.ArenaReports.Where(r => (string)r["a_player"]["uid"] == call.Account.Actor.Uid));
        }

        // {} → {reports}: everyone's won challenges, oldest first
        static JsonObject GetWorldReports(Call call)
        {
            return Reports(call.Store.ArenaReports.Where(r => (string)r["result"] == "success"));
        }

        // {} → buy_resource[times bought].buy_arena_times diamonds for buy_arena_times_count challenges, up to
        // vip[vip_level].buy_arena_times purchases
        static JsonObject BuyChallengeTimes(Call call)
        {
            Actor me = call.Account.Actor;
            int bought = me.GetInt("vip.buy_arena_times");
            if (bought >= GameConfig.Int(GameConfig.Row("vip", me.GetInt("vip_level").ToString())?["buy_arena_times"])) return call.Fail("s_buy_times_used_up");
            JsonObject price = null;
            for (int t = bought; price == null && t >= 0; --t) price = GameConfig.Row("buy_resource", t.ToString());
            if (price == null) return call.Fail("s_buy_times_used_up");
            JsonObject cs = new JsonObject();
            if (!Rewards.Pay(me, "diamond", GameConfig.Int(price["buy_arena_times"]), cs)) return call.Fail(Rewards.NotEnough("diamond"));
            me.Set("arena.challenge_times", me.GetInt("arena.challenge_times") + GameConfig.Int(price["buy_arena_times_count"]), cs);
            me.Set("vip.buy_arena_times", bought + 1, cs);
            return new JsonObject { ["change_set"] = cs };
        }
    }
}
