using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // The arena as a player reaches it: the city's arena building, its screen, the battle and the screens after it; the
    // server stand-in's record of the actor and of the reports.
    public class ArenaTests : Game
    {
        // the actor as the arena's fights see it: uid, name, level, arena {nobility, <team>} and those heroes of the actor
        static JsonObject Side(Actor actor, string uid, string team, params string[] heroUids)
        {
            // members marks each hero uid as a team entry with an empty object, and heroes holds
            // that hero's props. DeepClone is needed because a System.Text.Json node can have only
            // one parent, and attaching the actor's own node here would throw.
            JsonObject members = new JsonObject(), heroes = new JsonObject();
            foreach (string hero in heroUids)
            {
                members[hero] = new JsonObject();
                heroes[hero] = actor.Props["hero"][hero].DeepClone();
            }
            // The team key is chosen by the caller: "defense_team" for an opponent, or "team" when
            // the side is the attacker, as in the replay test.
            return new JsonObject
            {
                ["uid"] = uid, ["name"] = uid, ["level"] = 1, ["hero"] = heroes,
                ["arena"] = new JsonObject { ["nobility"] = 1, [team] = members },
            };
        }

        // the actor's only opponent: "rival", defending with copies of those of the actor's heroes
        static void MatchRival(Actor actor, params string[] heroUids)
        {
            // This replaces the whole opponents object, so "rival" is the single entry and the
            // tests reach it as opponent_list/0.
            actor.Set("arena.match.opponents", new JsonObject { ["rival"] = Side(actor, "rival", "defense_team", heroUids) }, new JsonObject());
        }

        /// <summary>
        /// userId is used both as the user id and as the actor name. setup runs before the city is
        /// entered and may be null, as the team test passes. The method returns only once ArenaUI
        /// is active.
        /// </summary>
        Actor EnterArena(string userId, Action<Actor> setup)
        {
            Actor actor = EnterCityAs(userId, userId, setup);
            Type("click /zhucheng_logic/arena");
            WaitFor(() => UIMgr.instance.IsUIActive("ArenaUI"));
            return actor;
        }

        /// <summary>
        /// The tenth-of-a-second wait lets the client show the auto-hidden message before its label
        /// text is read.
        /// </summary>
        static string Message()
        {
            Type("wait 0.1");
            return UIMgr.instance.FindUI("AutoHiddenMessageUI").GetWidget<UILabel>("Label").text;
        }

        [Fact]
        public void AWinShowsItsRewardsAndTheStarsItBringsRaiseTheNobility()
        {
            Actor actor = EnterArena("winner", a =>
            {
                // With 2 stars the screen shows "2/3", so one more star completes the step. The
                // win's "+ 1" medal below brings the actor to that third star.
                a.Set("arena.stars", 2, new JsonObject());
                MatchRival(a, "h1");
            });
            Assert.Contains("ArenaUI/UI/nobility_progress/Label \"2/3\"", Type("ui"));

            Type("click ArenaUI/UI/opponent_list/0/fight");
            // The 150-second limit covers the whole fight, because the reward screen's Back button
            // becomes enabled only after the battle has ended.
            WaitForText("ArenaRewardUI/UI/FuncBtns/Back button enabled", 150f);
            string ui = Type("ui");
            Assert.Contains("ArenaRewardUI/UI/Result/Success \"Victory\"", ui);
            Assert.Contains("ArenaRewardUI/UI/Nobility/AddMedal/Value \"+ 1\"", ui);
            Assert.Contains("ArenaRewardUI/UI/Content/ConsecWin/Value \"1\"", ui);
            Assert.Contains("ArenaRewardUI/UI/Items/ItemList/list/0/vb", ui);

            // the third star makes a Baron, with the Commoner's rewards
            WaitForText("NobilityLevelupUI/UI/nobilityName \"Baron\"");
            // Every read of the server's actor or reports in these tests is taken under this same
            // lock on server.Store.
            lock (server.Store)
            {
                Assert.Equal(2, actor.GetInt("arena.nobility"));
                // After the step to nobility 2, the stars count starts again from 0.
                Assert.Equal(0, actor.GetInt("arena.stars"));
                Assert.Equal(15, actor.GetInt("max_skill_points"));
                Assert.Equal(4, actor.GetInt("arena.challenge_times"));
                Assert.Equal("success", (string)server.Store.ArenaReports.Single()["result"]);
            }
            // This checks that the client's own copy of the actor also carries the new nobility,
            // not just the server's.
            Assert.Equal(2, GlobalManager.main_actor.GetPropController().GetInt("arena.nobility"));

            // Clicking the shade closes the nobility popup, which has to go before the reward
            // screen's Back can be clicked.
            Type("click NobilityLevelupUI/ModalShade");
            // back in the city, on the arena screen the fight started from
            Type("click ArenaRewardUI/UI/FuncBtns/Back");
            // Both conditions are needed: the client must have left the battle state for City and
            // must have reopened the arena screen.
            WaitFor(() => UIMgr.instance.IsUIActive("ArenaUI") && GlobalManager.instance.currentState.name == "City");
        }

        [Fact]
        public void LeavingAnArenaBattleReportsTheLossWithItsSeedFromTheCity()
        {
            Actor actor = EnterArena("leaver", a =>
            {
                // Three consecutive wins are seeded so the loss can be seen to reset the count to
                // 0.
                a.Set("arena.consec_wins", 3, new JsonObject());
                MatchRival(a, "h1", "h2", "h3");
            });
            Type("click ArenaUI/UI/opponent_list/0/fight");
            // The test waits for START before reading combatSeed, because that is the seed the
            // loss report must carry.
            WaitFor(() => GlobalManager.instance.currentBattleState != null && GlobalManager.instance.currentBattleState.battleState == BATTLE_STATE.START);
            uint seed = GlobalManager.instance.currentBattleState.combatSeed;

            Type("click CombatMainUI/UI/PauseBtn");
            // The short wait lets the pause screen appear before its Exit button is clicked.
            Type("wait 0.1");
            Type("click BattlePauseUI/UI/ExitBtn");
            WaitForText("ArenaRewardUI/UI/Result/Fail \"Defeat\"");
            // The defeat screen shows after the client is already back in City, which is the "from
            // the city" in the test's name.
            Assert.Equal("City", GlobalManager.instance.currentState.name);
            lock (server.Store)
            {
                JsonObject report = server.Store.ArenaReports.Single();
                Assert.Equal("fail", (string)report["result"]);
                Assert.Equal(seed, (uint)report["seed"]);
                Assert.Equal(0, actor.GetInt("arena.consec_wins"));
            }

            // The Back button on the reward screen is enabled only after a delay, so the test
            // waits for it before clicking.
            WaitForText("ArenaRewardUI/UI/FuncBtns/Back button enabled");
            Type("click ArenaRewardUI/UI/FuncBtns/Back");
            WaitFor(() => !UIMgr.instance.IsUIActive("ArenaRewardUI") && UIMgr.instance.IsUIActive("ArenaUI"));
        }

        [Fact]
        public void MatchesAndChallengesRunOutAndAreBoughtWithDiamondsUpToTheVipLimit()
        {
            Actor actor = EnterArena("buyer", a =>
            {
                // With both counters at zero, each of the two actions must first ask for diamonds.
                a.Set("arena.challenge_times", 0, new JsonObject());
                a.Set("arena.match_times", 0, new JsonObject());
            });

            // no free match left: a match costs misc arena_match_cost
            Type("click ArenaUI/UI/match");
            WaitForText("MessageBoxUI/UI/msg \"No free matches left. Match for 10 diamonds?\"");
            Type("click MessageBoxUI/UI/ok");
            // The purchased match brings a fresh opponent list with at least three rows. The third
            // row's enabled fight button marks that the list has loaded.
            WaitForText("ArenaUI/UI/opponent_list/2/fight button enabled");

            // no challenge left: the fight is refused before any request
            Type("click ArenaUI/UI/opponent_list/0/fight");
            Assert.Equal(Localization.Get("s_arena_no_challenge_times"), Message());
            // Still being in City shows that no battle was started for the refused fight.
            Assert.Equal("City", GlobalManager.instance.currentState.name);

            // VIP 0 buys once, at buy_resource[0]
            Type("click ArenaUI/UI/challenge_times_area/buy_challenge_times");
            WaitForText("MessageBoxUI/UI/msg \"Buy 5 challenges for 20 diamonds? (bought 0 times today)\"");
            Type("click MessageBoxUI/UI/ok");
            WaitForText("ArenaUI/UI/challenge_times_area/times \"5/5\"");
            lock (server.Store)
            {
                // 70 is the balance left after both the 10-diamond match and the 20-diamond
                // challenge purchase.
                Assert.Equal(70, actor.GetInt("diamond"));
                Assert.Equal(1, actor.GetInt("vip.buy_arena_times"));
            }
            Type("click ArenaUI/UI/challenge_times_area/buy_challenge_times");
            // The second purchase is refused on the client because VIP 0 allows only one.
            Assert.Equal(Localization.Get("s_buy_times_used_up"), Message());
        }

        [Fact]
        public void TheTeamChosenOnTheArenaScreenDefendsToo()
        {
            Actor actor = EnterArena("captain", null);
            Type("click ArenaUI/UI/team");
            // The test waits for the third hero entry to be clickable before acting. One click on
            // the first hero then leaves a team of two.
            WaitForText("AdjustTeamUI/UI/heros_panel/MyHeroList/2/vb clickable");
            Type("click AdjustTeamUI/UI/heros_panel/MyHeroList/0/vb");
            Type("click AdjustTeamUI/UI/OK/btn");
            WaitFor(() => GlobalManager.main_actor.GetArenaController().team.Count == 2);
            lock (server.Store)
            {
                Assert.Equal(2, actor.Props["arena"]["team"].AsObject().Count);
                // Saving the arena team writes the same JSON to defense_team, so the team that
                // attacks is also the team that defends.
                Assert.Equal(actor.Props["arena"]["team"].ToJsonString(), actor.Props["arena"]["defense_team"].ToJsonString());
            }
        }

        [Fact]
        public void ReplayingAReportEndsAsItsFightDidAndGoesBackToTheCity()
        {
            Actor actor = EnterCityAs("watcher", "watcher");
            JsonObject a, b;
            // Side reads actor.Props, so both sides are built under the server lock.
            lock (server.Store)
            {
                // The attacker uses the actor's own uid under "team", and the defender uses
                // "defense_team". These are the keys the arena battle reads for each side.
                a = Side(actor, actor.Uid, "team", "h1", "h2", "h3");
                b = Side(actor, "rival", "defense_team", "h1", "h2");
            }

            // the fight, with a seed past int
            const uint seed = 3000000000;
            // 3000000000 is above int.MaxValue (2147483647). The uint must therefore survive
            // unchanged through StartBattle, the stored report and the playback.
            GlobalManager.instance.StartBattle("arena", JsonTree.Create("a_player", ActorObject(a), "b_player", ActorObject(b), "seed", seed));
            BattleState battle = GlobalManager.instance.currentBattleState;
            WaitFor(() => battle.battleState == BATTLE_STATE.START);
            WaitFor(() => battle.battleState == BATTLE_STATE.END, 150f);
            // The fight counts as won when every hero in the defending formation is dead.
            bool won = battle.bPlayerFormation.IsAllDead();
            // The attacker's HPs are recorded in formation order so the replay can be compared
            // hero by hero.
            List<int> hps = battle.aPlayerFormation.GetHeros().ConvertAll(h => h.GetCombatController().GetHP());
            lock (server.Store)
            {
                // The report is built by hand with the fields the report screen lists: names,
                // nobilities, consecutive wins and reward stars, alongside both sides, the seed
                // and the result.
                server.Store.ArenaReports.Add(new JsonObject
                {
                    ["a_player"] = a, ["b_player"] = b, ["seed"] = seed, ["result"] = won ? "success" : "fail",
                    ["a_name"] = "watcher", ["a_nobility"] = 1, ["a_consec_wins"] = 0, ["a_reward_stars"] = 0, ["b_name"] = "rival", ["b_nobility"] = 1,
                });
            }

            // This fight was started directly rather than from the arena screen, so the test sends
            // the client back into the city itself before opening the reports.
            CityMgr.instance.EnterCity();
            WaitFor(() => UIMgr.instance.IsUIActive("MainUI"));
            Type("click /zhucheng_logic/arena");
            WaitFor(() => UIMgr.instance.IsUIActive("ArenaUI"));
            Type("click ArenaUI/UI/report");
            WaitForText("ArenaReportUI/UI/report_list/0/name \"rival\"");
            Type("click ArenaReportUI/UI/report_list/0/play_back");
            WaitFor(() => GlobalManager.instance.currentBattleState != null && GlobalManager.instance.currentBattleState.battleState == BATTLE_STATE.START);
            battle = GlobalManager.instance.currentBattleState;
            Assert.Equal("playback", battle.name);
            WaitFor(() => battle.battleState == BATTLE_STATE.END, 150f);
            // Replaying the same sides with the same seed must give the same winner and the same
            // per-hero HP list, in the same order.
            Assert.Equal(won, battle.bPlayerFormation.IsAllDead());
            Assert.Equal(hps, battle.aPlayerFormation.GetHeros().ConvertAll(h => h.GetCombatController().GetHP()));

            // When playback ends, the client goes to the city's main screen and the report screen
            // is no longer shown.
            WaitFor(() => GlobalManager.instance.currentState.name == "City" && UIMgr.instance.IsUIActive("MainUI"));
            Assert.False(UIMgr.instance.IsUIActive("ArenaReportUI"));
        }

        /// <summary>
        /// The side's JsonObject is turned into its JSON string and loaded into a JsonTree. That
        /// tree becomes an actor object the battle accepts as a_player or b_player.
        /// </summary>
        static GameObject ActorObject(JsonObject side)
        {
            JsonTree tree = new JsonTree();
            tree.SetJsonString(side.ToJsonString());
            return ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, tree);
        }
    }
}
