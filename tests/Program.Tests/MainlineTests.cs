/*
 * Tests the mainline map on the client against an in-process server: entering levels, winning and
 * losing, sweeps, boss tries and their paid resets, area star boxes, and map navigation.
 * EnterWorld builds the actor directly in the server store, writes props and won levels as dotted
 * paths, then hands the client the session and a JSON snapshot of the record to enter the world
 * with. Checks read the client's PropController and MainlineController, and sometimes the server's
 * record under the store lock.
 */
using System;
using System.Text.Json.Nodes;
using Xunit;

namespace Program.Tests
{
    // Area 1: dungeon 101 (10101, 10102, boss 10103, treasure 10104 after 10102), dungeon 102 (10201, boss 10202);
    // area 2: dungeon 201 (20101, boss 20102). Config levels, dungeons, mainline_area, misc, vip, buy_resource.
    public class MainlineTests : Game
    {
        GameServer.Actor m_actor;

        /// <summary>
        /// Six o'clock today in the server's time text; used as a reset time so the stored boss
        /// tries count as today's.
        /// </summary>
        static string Today { get { return GameServer.Server.Time(DateTime.Today.AddHours(6)); } }

        // The world entered with an actor the server keeps: hero u1 in the mainline team, the props given (dotted
        // paths), the levels given won with 3 stars.
        void EnterWorld(string props, params string[] wonLevels)
        {
            BootToLogin();
            string session;
            string actorData;
            lock (server.Store)
            {
                GameServer.Account account = server.Store.Login("test", "player");
                m_actor = server.Store.NewActor(account, "tester", "1", "1");
                m_actor.Props["hero"] = JsonNode.Parse("{\"u1\": {\"uid\": \"u1\", \"id\": \"hero_1\", \"level\": 1}}");
                m_actor.Props["mainline"] = JsonNode.Parse("{\"team\": {\"u1\": {}}, \"areas\": {}}");
                // Each key of props is a dotted path, written into the record through Set.
                foreach (var kv in JsonNode.Parse(props).AsObject()) m_actor.Set(kv.Key, kv.Value, new JsonObject());
                // Each level named is stored as passed with 3 stars, at the path its config gives.
                foreach (string id in wonLevels) m_actor.Set(LevelPath(id), JsonNode.Parse("{\"star_level\": 3, \"pass\": true}"), new JsonObject());
                session = account.SessionId;
                // The snapshot is taken inside the lock and parsed by the client outside it.
                actorData = m_actor.Props.ToJsonString();
            }
            GlobalManager.instance.globalProperties.SetString("session_id", session, false);
            // The session and node tell the client's requests which server actor to act on.
            GlobalManager.instance.globalProperties.SetString("node_id", GameServer.Server.NodeId, false);
            JsonTree data = new JsonTree();
            data.SetJsonString(actorData);
            GlobalManager.instance.StartCoroutine(CityMgr.instance.EnterWorldAsync(data, new JsonTree()));
            Type("wait 1");
        }

        static string LevelPath(string id)
        {
            JsonTree level = ConfigManager.GetConfig("levels", id);
            // Builds the record path from the level's config, for example 10103 gives
            // mainline.areas.1.dungeons.101.levels.10103.
            return "mainline.areas." + level.GetString("area_id") + ".dungeons." + level.GetString("dungeon_id") + ".levels." + id;
        }

        static PropController Props { get { return GlobalManager.main_actor.GetPropController(); } }

        static MainlineController Mainline { get { return GlobalManager.main_actor.GetMainlineController(); } }

        static JsonTree LevelInfo(string id)
        {
            JsonTree level = ConfigManager.GetConfig("levels", id);
            // Has the shape EnterMainlineLevel and IsCanEnterLevel take.
            return JsonTree.Create("area_id", level.GetString("area_id"), "dungeon_id", level.GetString("dungeon_id"), "level_id", id);
        }

        // the map, a dungeon of it and its level
        static void OpenLevel(string dungeonID, string levelRow)
        {
            UIMgr.instance.ShowUI("MainlineUI");
            Type("wait 0.5");
            // The dungeon is picked from the first area's list on the map.
            Type("click MainlineUI/UI/Areas/SubPanel/AreaList/0/" + dungeonID);
            Type("wait 0.5");
            Type("click DungeonUI/UI/Levels/" + levelRow);
            Type("wait 0.5");
        }

        [Fact]
        public void WinningALevelPaysStaminaAndKeepsItsStarsAndRewards()
        {
            EnterWorld("{}");
            OpenLevel("101", "LevelList/0");
            Assert.Contains("LevelInfoUI/UI/Name \"Wolf Trail\"", Type("ui"));

            Type("click LevelInfoUI/UI/Fight");
            Type("wait 0.5");
            // Stamina is charged when the fight starts: 60 - 6.
            Assert.Equal(60 - 6, Props.GetInt("stamina"));
            // Sixty seconds let the battle play out before its result is checked.
            Type("wait 60");

            Assert.Equal(3, Mainline.GetLevel("10101").GetInt("star_level"));
            Assert.True(Mainline.IsMainlineLevelActivate("10102"));
            // The win pays 100 money, 10 actor exp, 20 exp to hero u1 and a Rough Stone.
            Assert.Equal(1000 + 100, Props.GetInt("money"));
            Assert.Equal(10, Props.GetInt("exp"));
            Assert.Equal(20, GlobalManager.main_actor.GetHeroController().GetHeroByUID("u1").GetInt("exp"));
            Assert.Equal(1, GlobalManager.main_actor.GetItemController().GetItemCount("stone_1"));
            lock (server.Store)
            {
                // The server record agrees with the client.
                Assert.Equal(54, (int)m_actor.Props["stamina"]);
                Assert.Equal(3, (int)m_actor.Props["mainline"]["areas"]["1"]["dungeons"]["101"]["levels"]["10101"]["star_level"]);
            }
        }

        [Fact]
        public void ALostLevelGivesNothingAndItsRetryKeepsTheTeam()
        {
            EnterWorld("{}", "10101", "10102");
            Mainline.EnterMainlineLevel(LevelInfo("10104"), Mainline.team);
            Type("wait 90");
            // The 90-second battle at the treasure level ends without a pass, and only its 8
            // stamina is taken.
            Assert.False(Mainline.IsLevelPass(Mainline.GetLevel("10104")));
            Assert.Equal(60 - 8, Props.GetInt("stamina"));
            Assert.Equal(1000, Props.GetInt("money"));

            // the fail screen's retry sends no team
            Mainline.EnterMainlineLevel(Mainline.levelInfo, null);
            Type("wait 2");
            Assert.Equal("mainline", GlobalManager.instance.currentBattleState.name);
            // A null team makes the retry reuse the previous team, here the single hero u1, and
            // stamina is charged a second time: 60 - 16.
            Assert.Equal(1, GlobalManager.instance.currentBattleState.aPlayerFormation.HeroCount);
            Assert.Equal(60 - 16, Props.GetInt("stamina"));
            Assert.True(Mainline.IsInTeam(JsonTree.Create("uid", "u1")));
        }

        [Fact]
        public void LeavingAFightFromThePauseScreenSendsTheLeaveAsALoss()
        {
            EnterCityAs("leaver", "Leaver", a => a.Props["guide"] = JsonNode.Parse("{\"first_level\": true}"));
            string result = null;
            // Captures the result sent with the end of the fight.
            UIMgr.instance.eventService.SetEventListener("mainline_combat_over", null, e => result = e.ps.GetString("result"));
            Mainline.EnterMainlineLevel(LevelInfo("10101"), Mainline.team);
            WaitFor(() => UIMgr.instance.IsUIActive("CombatMainUI"));

            Type("click CombatMainUI/UI/PauseBtn");
            Type("wait 0.5");
            Type("click BattlePauseUI/UI/ExitBtn");
            WaitFor(() => result != null);
            // Leaving is reported as a loss, the level stays unpassed, and the 6 stamina is not
            // returned.
            Assert.Equal("fail", result);
            Assert.False(Mainline.IsLevelPass(Mainline.GetLevel("10101")));
            Assert.Equal(60 - 6, Props.GetInt("stamina"));
        }

        [Fact]
        public void EntryRulesCheckActivationStaminaAndTheBossTimesOfTheDay()
        {
            EnterWorld("{\"stamina\": 8, \"" + LevelPath("10103") + "\": {\"cur_times\": 3, \"cur_times_reset_time\": \"" + Today + "\"}}", "10101", "10102");
            string error;

            // 10201 is not yet activated because dungeon 102 has no won level before it.
            Assert.False(Mainline.IsCanEnterLevel(LevelInfo("10201"), out error));
            Assert.Equal("s_level_not_activate", error);
            // Treasure level 10104 is open after 10102 and costs 8, which the 8 stamina covers.
            Assert.True(Mainline.IsCanEnterLevel(LevelInfo("10104"), out error));
            Assert.False(Mainline.IsCanEnterLevel(LevelInfo("10103"), out error));
            // Three boss tries stamped today use up the day's three.
            Assert.Equal("s_mainline_not_enough_times", error);

            // yesterday's tries don't count; 10 stamina needed
            Props.SetString(LevelPath("10103") + ".cur_times_reset_time", GameServer.Server.Time(DateTime.Today.AddHours(6 - 24)), false);
            Assert.False(Mainline.IsCanEnterLevel(LevelInfo("10103"), out error));
            Assert.Equal("s_stamina_not_enough", error);

            Mainline.EnterMainlineLevel(LevelInfo("10103"), Mainline.team);
            Type("wait 0.5");
            Assert.Contains("AutoHiddenMessageUI/UI/Label \"Not enough stamina.\"", Type("ui"));
            // A refused entry shows the message and starts no battle.
            Assert.Null(GlobalManager.instance.currentBattleState);
        }

        [Fact]
        public void SweepTakesATicketAndGivesTheRewardsAndManySweepsWantVip()
        {
            EnterWorld("{\"items\": {\"t1\": {\"uid\": \"t1\", \"id\": \"sweep_ticket\", \"count\": 3}}}", "10101");
            OpenLevel("101", "LevelList/0");
            Assert.Contains("LevelInfoUI/UI/Tickets \"Sweep ticket X 3\"", Type("ui"));

            Type("click LevelInfoUI/UI/Sweep");
            Type("wait 0.5");
            string screen = Type("ui");
            Assert.Contains("AutoHiddenMessageUI/UI/Label \"Swept 1 times: money +100, exp +10, Rough Stone X 1", screen);
            Assert.Contains("LevelInfoUI/UI/Tickets \"Sweep ticket X 2\"", screen);
            // A sweep costs the level's stamina, 6, pays the level's rewards and takes one ticket
            // (3 to 2).
            Assert.Equal(54, Props.GetInt("stamina"));
            Assert.Equal(1100, Props.GetInt("money"));

            // Lets the auto-hidden message go before the next one is checked.
            Type("wait 4");
            Type("click LevelInfoUI/UI/SweepMulti");
            Type("wait 0.5");
            Assert.Contains("AutoHiddenMessageUI/UI/Label \"Multiple sweeps need VIP 1.\"", Type("ui"));
            // The refused multiple sweep takes no ticket.
            Assert.Equal(2, GlobalManager.main_actor.GetItemController().GetItemCount("sweep_ticket"));
        }

        [Fact]
        public void BossResetIsPricedByTheResetsBoughtTodayUpToTheVipLimit()
        {
            EnterWorld("{\"vip_level\": 1, \"" + LevelPath("10103") + "\": {\"star_level\": 3, \"cur_times\": 3, \"cur_times_reset_time\": \"" + Today + "\"}}", "10101", "10102");
            OpenLevel("101", "LevelList/2");
            // Three tries stamped today show as 0 of 3 left.
            Assert.Contains("LevelInfoUI/UI/BossTimes/Times \"Tries today: 0/3\"", Type("ui"));

            Type("click LevelInfoUI/UI/BossTimes/Reset");
            Type("wait 0.2");
            // The first reset costs 20 diamonds.
            Assert.Contains("MessageBoxUI/UI/msg \"Spend 20 diamonds to reset today's tries? (reset 0 times today)\"", Type("ui"));
            Type("click MessageBoxUI/UI/ok");
            Type("wait 0.5");
            Assert.Contains("LevelInfoUI/UI/BossTimes/Times \"Tries today: 3/3\"", Type("ui"));

            Type("click LevelInfoUI/UI/BossTimes/Reset");
            Type("wait 0.2");
            // The price grows with the resets bought: the second costs 40, leaving 100 - 20 - 40 =
            // 40 diamonds.
            Assert.Contains("\"Spend 40 diamonds to reset today's tries? (reset 1 times today)\"", Type("ui"));
            Type("click MessageBoxUI/UI/ok");
            Type("wait 0.5");
            Assert.Equal(100 - 20 - 40, Props.GetInt("diamond"));

            Type("wait 4");
            Type("click LevelInfoUI/UI/BossTimes/Reset");
            Type("wait 0.2");
            // At VIP 1 two resets are the limit, so the third is refused.
            Assert.Contains("AutoHiddenMessageUI/UI/Label \"No purchases left today.\"", Type("ui"));
        }

        [Fact]
        public void AreaStarBoxOpensOnceItsThirdOfTheStarsIsWon()
        {
            EnterWorld("{}", "10101", "10102");
            UIMgr.instance.ShowUI("MainlineUI");
            Type("wait 0.5");
            // Two levels at 3 stars give 6 of the area's 18 stars.
            Assert.Contains("MainlineUI/UI/AdventureExp \"6/18\"", Type("ui"));

            Type("click MainlineUI/UI/BoxList/Box1");
            Type("wait 0.2");
            // Box1 opens at 12 stars, 6 more than held.
            Assert.Contains("MainlineAreaBoxRewardsUI/UI/Tip \"6 more stars open this box.\"", Type("ui"));
            Type("click MainlineAreaBoxRewardsUI/ModalShade");

            Type("click MainlineUI/UI/BoxList/Box0");
            Type("wait 0.5");
            // Box0 opens at 6 stars and pays 200 money plus sweep tickets.
            Assert.Contains("AreaStarBoxRewardUI/UI/Layout/XLayout/XLayout/money_count/Value \"X 200\"", Type("ui"));
            Assert.Equal(5, GlobalManager.main_actor.GetItemController().GetItemCount("sweep_ticket"));
            Assert.True(Mainline.IsAreaBoxOpened(Mainline.GetArea("1"), 1));
            Type("click AreaStarBoxRewardUI/ModalShade");

            Type("click MainlineUI/UI/BoxList/Box0");
            Type("wait 0.2");
            // A box opens only once.
            Assert.Contains("MainlineAreaBoxRewardsUI/UI/Tip \"This box has been opened.\"", Type("ui"));
        }

        [Fact]
        public void ActionsOpenTheMapAndTheLastOpenLevel()
        {
            EnterWorld("{}", "10101", "10102", "10103");
            MainActorController actor = GlobalManager.main_actor.GetMainActorController();
            actor.ExecuteAction(JsonTree.Create("open_ui", "MainlineUI"));
            Type("wait 0.5");
            Assert.Contains("MainlineUI/UI/Title \"Misty Forest\"", Type("ui"));

            // The level command opens the dungeon holding the newest open level, with its info
            // panel.
            actor.ExecuteAction(JsonTree.Create("cmd", "level", "param_1", "0"));
            Type("wait 0.5");
            string screen = Type("ui");
            Assert.Contains("DungeonUI/UI/Title \"Old Mill\"", screen);
            Assert.Contains("LevelInfoUI/UI/Name \"Mill Yard\"", screen);
        }

        [Fact]
        public void GoingBackFromAnAreasFirstDungeonLandsOnThePreviousAreasLastDungeon()
        {
            EnterWorld("{}", "10101", "10102", "10103", "10201", "10202");
            UIMgr.instance.ShowUI("DungeonUI", JsonTree.Create("areaID", "2", "dungeonID", "201"));
            Type("wait 0.5");
            Assert.Contains("DungeonUI/UI/Title \"Valley Gate\"", Type("ui"));

            Type("click DungeonUI/UI/PreBtn");
            // From area 2's first dungeon, PreBtn goes to the last dungeon of area 1.
            Assert.Contains("DungeonUI/UI/Title \"Old Mill\"", Type("ui"));
        }
    }
}
