/*
 * Tests the explore screen, entered from the city's explore building by an actor the server's
 * store keeps in m_actor. Each test can change that actor's record before entering, through the
 * setup callback. The checks compare the server record (Record, TodaysItems) with the labels and
 * lists the screen shows. The rank tests give the actor a week's medals, and in one case a second
 * explorer made straight in the store.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // Explore, entered from the city's explore building by an actor made as /userMgr/newRole makes it (its record first
    // changed by `setup`): exploring once and many times, the box event, the week's rank, the rules and today's items.
    public class ExploreTests : Game
    {
        Actor m_actor;

        void EnterExplore(Action<JsonObject> setup = null)
        {
            // setup gets the new actor's Props before the city is entered, so the changed record
            // is what the client loads.
            m_actor = EnterCityAs("u1", "Tester", a => setup?.Invoke(a.Props));
            Type("click /zhucheng_logic/explore");
            WaitFor(() => Type("ui").Contains("ExploreUI/UI/Explore/Cost"));
        }

        int Record(string path)
        {
            // Reads a dotted path of the record, such as "explore.times", under the store's lock.
            lock (server.Store) return Rewards.Int(m_actor, path);
        }

        // the count of today's items the record keeps
        int TodaysItems()
        {
            // Adds up the counts stored under explore.today_get_items; { "material_1": 2 } gives
            // 2.
            lock (server.Store) return ((JsonObject)m_actor.Props["explore"]["today_get_items"]).Sum(kv => (int)kv.Value);
        }

        // the number a label of the explore screen shows
        static int Count(string label)
        {
            return int.Parse(UIMgr.instance.FindUI("ExploreUI").GetWidget<UILabel>(label).text);
        }

        static string ThisWeek()
        {
            DateTime d = DateTime.Now.Date;
            // Goes back to this week's Monday: Sunday (0) gives (0 + 6) % 7 = 6 days back, and
            // Wednesday (3) gives 2.
            return d.AddDays(-(((int)d.DayOfWeek + 6) % 7)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ExploringOnceAndTenTimesPaysEnergyAndTheRewardsReachTheActor()
        {
            EnterExplore();
            Assert.Contains("ExploreUI/UI/Grade/Label \"Novice grounds\"", Type("ui"));
            Assert.Contains("ExploreUI/UI/SelectGrade/2 button disabled", Type("ui"));

            // once: the wait screen, then the small chests fly their loot to the counters
            Type("click ExploreUI/UI/Explore");
            Type("wait 0.5");
            Assert.True(UIMgr.instance.IsUIActive("ExploreProcessUI"));
            WaitFor(() => Type("ui").Contains("ExploreUI/UI/Medal/Value \"10\""));
            Type("wait 3");
            // One exploration costs 5 energy from 60 and gives 10 medals, 20 exp and 2 items.
            Assert.Equal(55, Record("energy"));
            Assert.Equal(10, Record("e_medal"));
            Assert.Equal(20, Record("exp"));
            Assert.Equal(2, TodaysItems());
            Assert.Equal(2, Count("Items") + Count("Findings"));
            Assert.Contains("ExploreUI/UI/ActorExp/Label \"20/100(Lv.1)\"", Type("ui"));
            // With no other explorer this week, the actor is ahead of all of them.
            Assert.Contains("\"This week you are ahead of 100% of explorers.\"", Type("ui"));

            // ten times: one row an exploration; explorations 3, 6 and 9 are box events with 3 items, the others 2
            Type("click ExploreUI/UI/MultiExplore");
            WaitFor(() => UIMgr.instance.IsUIActive("ExploreRewardUI"));
            string ui = Type("ui");
            Assert.Contains("ExploreRewardUI/UI/AddMedal \"+ 100\"", ui);
            Assert.Contains("ExploreRewardUI/UI/AddActorExp \"+ 200\"", ui);
            Assert.Contains("RewardList/9/No \"No.10\"", ui);
            // Ten more cost 50 energy (55 to 5) and give 100 medals (10 to 110) and 200 exp (20 to
            // 220), enough for level 2. The items are 2 + 7 × 2 + 3 × 3 = 25.
            Assert.Equal(5, Record("energy"));
            Assert.Equal(110, Record("e_medal"));
            Assert.Equal(110, Record("max_e_medal"));
            Assert.Equal(2, Record("level"));
            Assert.Equal(25, TodaysItems());
            Assert.Equal(110, GlobalManager.main_actor.GetPropController().GetInt("e_medal"));

            Type("click ExploreRewardUI/UI/Close");
            Type("wait 0.5");
            Assert.Contains("ExploreUI/UI/Medal/Value \"110\"", Type("ui"));
            Assert.Equal(25, Count("Items") + Count("Findings"));

            // the system bar's Back leaves for the city
            Type("click SystemBar/UI/Back");
            WaitFor(() => GlobalManager.instance.currentState.name == "City" && UIMgr.instance.IsUIActive("MainUI"));
        }

        [Fact]
        public void TooLittleEnergyIsRefusedByTheGameAndByTheServer()
        {
            // 8 energy is less than the 50 that ten explorations cost, so the game refuses without
            // asking the server.
            EnterExplore(p => p["energy"] = 8);
            Type("click ExploreUI/UI/MultiExplore");
            Type("wait 0.2");
            Assert.Contains("AutoHiddenMessageUI/UI/Label \"Not enough energy.\"", Type("ui"));

            // the server's record has less than the game knows of
            lock (server.Store) m_actor.Props["energy"] = 2;
            Type("click ExploreUI/UI/Explore");
            WaitFor(() => Type("ui").Contains("MessageBoxUI/UI/msg \"Not enough energy.\""));
            Assert.Equal(2, Record("energy"));
            Assert.Equal(0, Record("e_medal"));
            Assert.Equal(0, Record("explore.times"));
        }

        [Fact]
        public void ABoxEventThatPassesAnotherExplorerPromptsTheRankAndTheRankListsEachOnesNobility()
        {
            Actor bob;
            lock (server.Store)
            {
                // Bob is in the same mainland and nation, with nobility 2 and 5 medals this week,
                // one more than the actor's 4.
                bob = server.Store.NewActor(server.Store.Login("quavenor", "u2"), "Bob", "1", "1");
                bob.Props["arena"]["nobility"] = "2";
                bob.Props["explore"]["week"] = ThisWeek();
                bob.Props["explore"]["medal_weekly"] = 5;
            }
            // the actor's third exploration is a box event; this week it is behind Bob, its highest share was 50%
            EnterExplore(p =>
            {
                p["explore"]["times"] = 2;
                p["explore"]["week"] = ThisWeek();
                p["explore"]["medal_weekly"] = 4;
                p["explore"]["highest_rank_percent"] = 0.5;
            });
            Type("click ExploreUI/UI/Explore");
            WaitFor(() => Type("ui").Contains("ExploreUI/UI/Medal/Value \"10\""));
            // The third exploration is a box event, so it brings 3 items instead of 2.
            Assert.Equal(3, TodaysItems());

            // the big chest waits for a tap; its rewards come one by one, then the rank prompt
            Type("click /SceneRoot/chest_big");
            WaitFor(() => Type("ui").Contains("ExploreRankPromptUI/UI/Diamonds \"300\""));
            string ui = Type("ui");
            Assert.Contains("BoxRewardUI/UI/ResourceReward/AddMedal/Value \"+ 10\"", ui);
            Assert.Contains("ExploreRankPromptUI/UI/AddMedal \"+ 10\"", ui);
            Assert.Equal(0, Record("explore.rank"));
            // The actor's own rank stays 0 on the record, while Bob's pending record gets
            // explore.rank 1.
            lock (server.Store) Assert.Equal(1, bob.Pending["explore.rank"].GetValue<int>());

            Type("click ExploreRankPromptUI/UI/Close");
            // Waits up to 20 half-second steps for the OK button, closing any finding screen that
            // opens between rewards.
            for (int i = 0; i < 20 && !Type("ui").Contains("BoxRewardUI/UI/FuncBtn/OK"); ++i)
            {
                if (UIMgr.instance.IsUIActive("FindingUI")) Type("click FindingUI/UI/Close");
                Type("wait 0.5");
            }
            Type("click BoxRewardUI/UI/FuncBtn/OK");

            Type("click ExploreUI/UI/Rank");
            WaitFor(() => Type("ui").Contains("RankList/1/name"));
            ui = Type("ui");
            Assert.Contains("ExploreRankUI/UI/RankPanel/RankList/0/name \"Tester(LV.1)\"", ui);
            // The actor's 4 medals plus the 10 just won make 14, which puts it above Bob's 5.
            Assert.Contains("ExploreRankUI/UI/RankPanel/RankList/0/Medal \"X 14\"", ui);
            Assert.Contains("ExploreRankUI/UI/RankPanel/RankList/1/name \"Bob(LV.1)\"", ui);
            XList list = UIMgr.instance.FindUI("ExploreRankUI").GetWidget<XList>("RankList");
            Assert.Equal("nobility_1", list[0].GetWidget<UISprite>("icon_nobility").spriteName);
            Assert.Equal("nobility_2", list[1].GetWidget<UISprite>("icon_nobility").spriteName);
        }

        [Fact]
        public void TheRulesShowTheRanksRewardAndTodaysItemsAreSortedByKind()
        {
            EnterExplore(p =>
            {
                p["explore"]["rank"] = 4;
                p["explore"]["rank_size"] = 20;
                p["explore"]["last_explore_time"] = Server.Time(DateTime.Now);
                p["explore"]["today_get_items"] = new JsonObject { ["material_1"] = 2 };
            });
            // Rank 4 of 20 leaves 16 explorers behind: 16 / 20 = 80%.
            Assert.Contains("\"This week you are ahead of 80% of explorers.\"", Type("ui"));

            Type("click ExploreUI/UI/Rule");
            Type("wait 0.5");
            string ui = Type("ui");
            Assert.Contains("ExploreRuleUI/UI/nobility_rewards/XLayout/money_count/Value \" X 100\"", ui);
            // Rows 3 and 5 of the reward list show a span of ranks and a span of shares.
            Assert.Contains("ExploreRuleUI/UI/RewardPanel/reward_list/3/RankNo \"No.4-No.10\"", ui);
            Assert.Contains("ExploreRuleUI/UI/RewardPanel/reward_list/5/RankNo \"20%-100%\"", ui);
            Type("click ExploreRuleUI/UI/Close");

            Type("click ExploreUI/UI/Items");
            Type("wait 0.5");
            Assert.Contains("ExploreTodayGetItems/UI/Items/ItemList/list/0/RbText \"2\"", Type("ui"));
            Type("click ExploreTodayGetItems/UI/FuncBtns/finding");
            // The finding tab has nothing to list here, because today's items hold only
            // material_1.
            Assert.Contains("ExploreTodayGetItems/UI/Items/Tips/Label \"No findings today.\"", Type("ui"));
        }

        [Fact]
        public void TheRankTextWantsARankAndARankSize()
        {
            EnterExplore(p =>
            {
                p["explore"]["rank"] = 0;
                ((JsonObject)p["explore"]).Remove("rank_size");
            });
            // With rank 0 and no rank_size, the screen shows the no-rank text instead of a share.
            Assert.Contains("ExploreUI/UI/RankInfo \"No rank this week yet.\"", Type("ui"));
        }
    }
}
