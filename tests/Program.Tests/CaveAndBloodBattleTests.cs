/*
 * Each test seeds the "cave_user" actor, named Digger, with dotted-path changes and enters the
 * city. Open then clicks a building and waits for its screen, and Fight presses the team editor's
 * GoNext and waits through the battle to the given end screen. The results are checked twice: in
 * the rendered UI text from Type("ui"), and in the server's copy of the actor through Int, which
 * reads m_actor under the lock on server.Store. The last tests call the client's cave and blood
 * battle controllers directly and count their callbacks instead of clicking.
 */
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // The cave and the blood battle as a player reaches them: the city's buildings, their screens, the team editor's
    // Fight, the battle to its end screen and back to the city; the server's record of what each step paid and gave.
    public class CaveAndBloodBattleTests : Game
    {
        /// <summary>
        /// EnterCity sets this field, and Int reads it. Every test therefore calls EnterCity first.
        /// </summary>
        Actor m_actor;

        // an existing actor (the seed's, with changes at dotted paths) in the city
        void EnterCity(params (string path, JsonNode value)[] changes)
        {
            m_actor = EnterCityAs("cave_user", "Digger", actor =>
            {
                // The changes are applied in order and each value is passed to Set as it is. The
                // stamina test sets items.cave_scroll to null, and the actor is then refused for
                // lack of cave scrolls.
                foreach (var change in changes) actor.Set(change.path, change.value, new JsonObject());
            });
            // The one-second wait lets the city settle before the first click.
            Type("wait 1");
        }

        static void Open(string building, string ui)
        {
            Type("click /zhucheng_logic/" + building);
            // After the screen becomes active, the half-second wait lets its contents fill in
            // before they are read or clicked.
            WaitFor(() => UIMgr.instance.IsUIActive(ui), 10);
            Type("wait 0.5");
        }

        // the team editor's Fight, then the battle to its end screen
        static void Fight(string endScreen)
        {
            Type("click AdjustTeamUI/UI/GoNext/btn");
            // The first wait, up to 10 seconds, is for the battle state to take over. The second,
            // up to 120 seconds, lets the fight run to its end screen.
            WaitFor(() => GlobalManager.instance.currentState is BattleState, 10);
            WaitFor(() => UIMgr.instance.IsUIActive(endScreen), 120f);
            Type("wait 1");
        }

        static string Message()
        {
            Type("wait 0.5");
            return UIMgr.instance.FindUI("AutoHiddenMessageUI").GetWidget<UILabel>("Label").text;
        }

        int Int(string path)
        {
            lock (server.Store) return m_actor.GetInt(path);
        }

        /// <summary>
        /// This is the first row of the level list. The pass flag checked below shows that it is
        /// level 1_1 of cave 1.
        /// </summary>
        const string Level1 = "CaveLevelInfoUI/UI/StageLevelList/0";

        [Fact]
        public void ACaveLevelWonPaysStaminaAndAScrollAndGivesItsRewards()
        {
            EnterCity();
            Open("cave", "CaveUI");
            string ui = Type("ui");
            // The second cave is locked for this level-1 actor.
            Assert.Contains("CaveUI/UI/Caves/SubPanel/CaveList/1/cave/Tip \"Opens at level 20\"", ui);
            Type("click CaveUI/UI/Caves/SubPanel/CaveList/0/cave");
            Type("wait 0.5");
            ui = Type("ui");
            Assert.Contains("CaveLevelInfoUI/UI/Title \"Goblin Cave\"", ui);
            // The "X6" shown here is the stamina the win below takes: 60 - 6.
            Assert.Contains(Level1 + "/Info/Stamina \"X6\"", ui);
            Assert.Contains("CaveLevelInfoUI/UI/StageLevelList/2/Tip/Label \"Opens at level 10\"", ui);

            Type("click " + Level1);
            Type("wait 0.5");
            Fight("LevelCombatSuccessUI");
            // By the time the end screen shows, the team editor has closed.
            Assert.False(UIMgr.instance.IsUIActive("AdjustTeamUI"));
            ui = Type("ui");
            // The 300 money on the screen is the same 300 added to the server's 1000 below.
            // Likewise, the third hero row's "EXP +30" matches hero h3's exp of 30.
            Assert.Contains("LevelCombatSuccessUI/UI/Content/Money \"300\"", ui);
            Assert.Contains("LevelCombatSuccessUI/UI/Content/HeroList/2/Exp \"EXP +30\"", ui);
            Assert.Equal(60 - 6, Int("stamina"));
            Assert.Equal(3 - 1, Int("items.cave_scroll.count"));
            Assert.Equal(1000 + 300, Int("money"));
            Assert.Equal(20, Int("exp"));
            Assert.Equal(30, Int("hero.h3.exp"));
            Assert.Equal(10 + 1, Int("items.i3.count"));
            // The pass flag is checked in the client's props, not just the server's.
            Assert.True(GlobalManager.main_actor.GetPropController().GetBool("cave.caves.1.levels.1_1.pass"));

            // back in the city, on the cave screen the fight started from (the level list is not a screen to go back to)
            Type("click LevelCombatSuccessUI/UI/Back");
            WaitFor(() => UIMgr.instance.IsUIActive("CaveUI") && GlobalManager.instance.currentState.name == "City", 10);
            Assert.False(UIMgr.instance.IsUIActive("LevelCombatSuccessUI"));
        }

        [Fact]
        public void ACaveLevelLostGivesNothingAndItsFailScreenStaysInTheBattle()
        {
            EnterCity();
            Open("cave", "CaveUI");
            Type("click CaveUI/UI/Caves/SubPanel/CaveList/0/cave");
            Type("wait 0.5");
            // The second row is level 1_2, which costs 8 stamina and is lost here. The loss still
            // takes the stamina and one scroll, but it brings no money.
            Type("click CaveLevelInfoUI/UI/StageLevelList/1");
            Type("wait 0.5");
            Fight("LevelCombatFailUI");
            Assert.Equal(60 - 8, Int("stamina"));
            Assert.Equal(3 - 1, Int("items.cave_scroll.count"));
            Assert.Equal(1000, Int("money"));

            Type("click LevelCombatFailUI/UI/Back");
            WaitFor(() => UIMgr.instance.IsUIActive("CaveUI") && GlobalManager.instance.currentState.name == "City", 10);
            Assert.False(UIMgr.instance.IsUIActive("LevelCombatFailUI"));
            // A lost level is not marked as passed.
            Assert.False(GlobalManager.main_actor.GetPropController().GetBool("cave.caves.1.levels.1_2.pass"));
        }

        [Fact]
        public void ACaveLevelAsksForStaminaFirstThenScrollsAndALockedOneForItsLevel()
        {
            // 5 stamina is below the first level's cost of 6, and with the scrolls removed, both
            // checks fail.
            EnterCity(("stamina", 5), ("items.cave_scroll", null));
            Open("cave", "CaveUI");
            Type("click CaveUI/UI/Caves/SubPanel/CaveList/0/cave");
            Type("wait 0.5");

            Type("click " + Level1);
            Type("wait 0.5");
            Assert.Contains("MessageBoxUI/UI/msg \"Not enough stamina. Buy some?\"", Type("ui"));
            // Accepting the stamina prompt leads to the purchase offer, and cancelling that offer
            // leaves nothing bought.
            Type("click MessageBoxUI/UI/ok");
            Type("wait 0.5");
            Assert.Contains("MessageBoxUI/UI/msg \"Buy 60 stamina for 20 diamonds? (nation bonus 0, bought 0 times today)\"", Type("ui"));
            Type("click MessageBoxUI/UI/cancel");

            // the stamina reaches the client with the next quick sync; the screen reads it when it shows
            lock (server.Store) m_actor.Set("stamina", 60, m_actor.Pending);
            // The 31-second wait lets the quick sync deliver the new stamina. The test then leaves
            // and reopens the cave screen so it reads that stamina when it shows.
            Type("wait 31");
            Type("click SystemBar/UI/Back");
            WaitFor(() => UIMgr.instance.IsUIActive("MainUI"), 10);
            Open("cave", "CaveUI");
            Type("click CaveUI/UI/Caves/SubPanel/CaveList/0/cave");
            Type("wait 0.5");
            Type("click " + Level1);
            // Now that stamina is enough, the same level reaches the scroll check, which shows
            // that stamina is checked first.
            Assert.Equal("Not enough cave scrolls.", Message());
            Type("click CaveLevelInfoUI/UI/StageLevelList/2");
            Assert.Equal("Opens at level 10", Message());
            // None of the refused levels opened the team editor.
            Assert.False(UIMgr.instance.IsUIActive("AdjustTeamUI"));
        }

        [Fact]
        public void ABloodBattleLevelWonScoresAndMovesOnToTheNext()
        {
            EnterCity();
            Open("blood_battle", "BloodBattleUI");
            string ui = Type("ui");
            Assert.Contains("BloodBattleUI/UI/InfoArea/Score/Value \"No score yet\"", ui);
            Assert.Contains("BloodBattleUI/UI/InfoArea/BossName \"Boss: Blood Warlord\"", ui);
            Assert.Contains("BloodBattleUI/UI/Reset/ResetTimes \"1/1\"", ui);
            Type("click BloodBattleUI/UI/RewardBox");
            Type("wait 0.5");
            // 500 * (1 + 1 / 10) * (1 + 1 / 5)
            Assert.Contains("BloodBattleRewardsUI/UI/Money \"X 660\"", Type("ui"));
            Type("click BloodBattleRewardsUI/ModalShade");

            Type("click BloodBattleUI/UI/GoNext");
            Type("wait 0.5");
            Fight("BloodBattleSuccessBoxUI");
            Type("click BloodBattleSuccessBoxUI/UI/Box");
            Type("wait 0.5");
            int score = Int("blood_battle.levels.1.battle_score");
            // The score for level 1 falls between 101 and 200.
            Assert.InRange(score, 101, 200);
            ui = Type("ui");
            // The label shows 100, then the rest of the score inside a green [00ff00] colour tag.
            // A score of 137, for example, reads "100 + [00ff00]37".
            Assert.Contains("BloodBattleSuccessUI/UI/b_score \"100 + [00ff00]" + (score - 100) + "\"", ui);
            Assert.Contains("BloodBattleSuccessUI/UI/money \"660\"", ui);
            // The actor's b_score equals the score stored for the level, and the money shown, 660,
            // is added to the 1000.
            Assert.Equal(score, Int("b_score"));
            Assert.Equal(1000 + 660, Int("money"));
            Assert.Equal(2, Int("blood_battle.current_challenge_level"));

            Type("click BloodBattleSuccessUI/UI/Close");
            WaitFor(() => UIMgr.instance.IsUIActive("BloodBattleUI") && GlobalManager.instance.currentState.name == "City", 10);
            Type("wait 0.5");
            ui = Type("ui");
            // Back on the screen, the current level is now 2, which has no score yet and no top
            // scorer. Selecting the first level then shows its score and Digger at level 1, with
            // GoNext disabled for that already-passed level.
            Assert.Contains("BloodBattleUI/UI/InfoArea/Score/Value \"No score yet\"", ui);
            Assert.DoesNotContain("TopScoreActorArea", ui);
            Type("click BloodBattleUI/UI/LevelListArea/LevelList/0");
            Type("wait 0.5");
            ui = Type("ui");
            Assert.Contains("BloodBattleUI/UI/InfoArea/Score/Value \"" + score + "\"", ui);
            Assert.Contains("BloodBattleUI/UI/TopScoreActorArea/ActorName \"Digger(Lv.1)\"", ui);
            Assert.Contains("BloodBattleUI/UI/GoNext button disabled", ui);
        }

        [Fact]
        public void TheBloodBattleResetsWhileItHasResetsThenBuysThemUpToTheVipLimit()
        {
            // The actor is seeded at level 3 with level 2 already passed at a best score of 170.
            EnterCity(("blood_battle.current_challenge_level", 3), ("blood_battle.levels.2", new JsonObject { ["pass"] = true, ["max_battle_score"] = 170, ["match"] = new JsonObject() }));
            Open("blood_battle", "BloodBattleUI");
            string ui = Type("ui");
            Assert.Contains("BloodBattleUI/UI/GoNext button disabled", ui);
            Assert.Contains("BloodBattleUI/UI/InfoArea/Score/Value \"170\"", ui);

            // The single free reset sets the counter to 0/1 and turns the button into "Buy". It
            // also sends the challenge back to level 1 with GoNext enabled again.
            Type("click BloodBattleUI/UI/Reset/ResetBtn");
            Type("wait 0.5");
            Type("click MessageBoxUI/UI/ok");
            Assert.Equal("The blood battle is reset.", Message());
            ui = Type("ui");
            Assert.Contains("BloodBattleUI/UI/Reset/ResetTimes \"0/1\"", ui);
            Assert.Contains("BloodBattleUI/UI/Reset/ResetBtn \"Buy\"", ui);
            Assert.Contains("BloodBattleUI/UI/GoNext button enabled", ui);
            Assert.Equal(1, Int("blood_battle.current_challenge_level"));

            Type("click BloodBattleUI/UI/Reset/ResetBtn");
            Type("wait 0.5");
            Assert.Contains("MessageBoxUI/UI/msg \"Buy a reset for 50 diamonds? Bought today: 0\"", Type("ui"));
            Type("click MessageBoxUI/UI/ok");
            Type("wait 0.5");
            Assert.Contains("BloodBattleUI/UI/Reset/ResetTimes \"1/1\"", Type("ui"));
            // The bought reset costs 50 diamonds, taken from 100.
            Assert.Equal(100 - 50, Int("diamond"));

            // The bought reset is used here. The next click would be a second purchase, which the
            // VIP limit refuses.
            Type("click BloodBattleUI/UI/Reset/ResetBtn");
            Type("wait 0.5");
            Type("click MessageBoxUI/UI/ok");
            Type("wait 0.5");
            Type("click BloodBattleUI/UI/Reset/ResetBtn");
            Assert.Equal("No purchases left today.", Message());
            // At the end, no resets are left and one has been bought.
            Assert.Equal(0, Int("blood_battle.reset_times"));
            Assert.Equal(1, Int("vip.buy_reset_blood_battle_times"));
        }

        [Fact]
        public void TheCaveAndBloodBattleTeamsAreSavedAndAnEmptyOneIsRefused()
        {
            EnterCity();
            int saved = 0;
            // Each callback adds one to saved when its update completes, and the half-second wait
            // gives both requests time to answer.
            GlobalManager.main_actor.GetCaveController().UpdateTeam(JsonTree.Create("h2", new JsonTree()), () => saved++);
            GlobalManager.main_actor.GetBloodBattleController().UpdateTeam(JsonTree.Create("h1", new JsonTree(), "h3", new JsonTree()), () => saved++);
            Type("wait 0.5");
            Assert.Equal(2, saved);
            Assert.Equal(new[] { "h2" }, GlobalManager.main_actor.GetCaveController().team.GetKeys());
            // The team keys keep the order in which they were given: h1, then h3.
            Assert.Equal(new[] { "h1", "h3" }, GlobalManager.main_actor.GetBloodBattleController().team.GetKeys());
            // The server stores the cave team as the hero uid mapped to an empty object.
            lock (server.Store) Assert.Equal("{\"h2\":{}}", m_actor.Props["cave"]["team"].ToJsonString());

            // An empty team is refused on the client with a message, and its callback never runs,
            // so saved stays at 2.
            GlobalManager.main_actor.GetCaveController().UpdateTeam(new JsonTree(), () => saved++);
            Assert.Equal("Select at least one hero.", Message());
            Assert.Equal(2, saved);
        }

        [Fact]
        public void TheBloodBattleScreenIsDrawnOnceWhenItsLevelHasItsArmy()
        {
            // The first level is seeded with a ready opponent army, whose nobility is given as the
            // string "1".
            EnterCity(("blood_battle.levels.1.match", new JsonObject { ["army_1"] = new JsonObject { ["name"] = "Rival", ["level"] = 3, ["arena"] = new JsonObject { ["nobility"] = "1" }, ["hero"] = new JsonObject() } }));
            int drawn = 0;
            GlobalManager.main_actor.GetBloodBattleController().CheckInitCurrentLevel(ps => drawn++);
            Type("wait 1");
            // With the army already present, the draw callback runs exactly once within the
            // second.
            Assert.Equal(1, drawn);
        }
    }
}
