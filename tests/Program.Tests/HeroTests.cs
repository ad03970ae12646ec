/*
 * Exercises hero features through the roster reached from the main screen's Heroes button: each
 * test seeds an actor's server props, drives the UI with typed clicks and waits on screen text,
 * then checks the server's record under the store lock. EnterRoster, UseFromTheBag and
 * OpenTheFirstLevelsTeamEditor are fixed click paths shared by several tests, Message reads the
 * message label shown after an action, and Count sums item stacks by id. Where a test changes
 * state behind the UI, it writes both the server record and the client's prop controller, so the
 * two sides agree. The last test calls the combat power formula directly, with no UI or server.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // The heroes as a player reaches them from the main screen's Heroes button: the roster and its panels, the locked
    // heroes, exp items, quality, skills and soul equipment; the server stand-in's record of the actor.
    public class HeroTests : Game
    {
        // the actor (changed by setup first) in the city, on the roster with hero h1 (hero_1) picked
        Actor EnterRoster(string userId, Action<Actor> setup = null)
        {
            // The user id doubles as the actor's name.
            Actor actor = EnterCityAs(userId, userId, setup);
            Type("click MainUI/UI/Hero");
            // Waiting for the entry to be clickable keeps the click from landing before the roster
            // has filled.
            WaitForText("HeroListUI/UI/XScrollView/MyHeroList/hero_1 clickable");
            Type("click HeroListUI/UI/XScrollView/MyHeroList/hero_1");
            Type("wait 0.1");
            return actor;
        }

        /// <summary>
        /// The short wait lets the message label be set after the action that raised it before its
        /// text is read.
        /// </summary>
        static string Message()
        {
            Type("wait 0.1");
            return UIMgr.instance.FindUI("AutoHiddenMessageUI").GetWidget<UILabel>("Label").text;
        }

        // the bag's consumable at index, its detail, its use
        static void UseFromTheBag(int index, string name)
        {
            // The bag is opened from the main screen's Item button.
            Type("click MainUI/UI/Item");
            WaitForText("PacketUI/UI/Packet/list/" + index + "/vb");
            Type("click PacketUI/UI/Packet/list/" + index + "/vb");
            // Checking the detail's item name makes sure the entry at index is the expected item
            // before FuncBtn uses it.
            WaitForText("ItemDetailUI/UI/EquipName \"" + name + "\"");
            Type("click ItemDetailUI/UI/FuncBtn");
        }

        static int Count(Actor actor, string itemId)
        {
            // One item id can span several entries keyed by uid, so the counts of all matching
            // entries are summed; no match gives 0. An items object must exist on the actor.
            return actor.Props["items"].AsObject().Where(kv => (string)kv.Value["id"] == itemId).Sum(kv => (int)kv.Value["count"]);
        }

        [Fact]
        public void ALockedHeroIsActivatedWithItsStonesAndOneShortOfThemIsNot()
        {
            Actor actor = EnterRoster("collector");
            // The actor starts owning 3 of the 5 heroes.
            Assert.Contains("HeroListUI/UI/hero_count \"3/5\"", Type("ui"));

            // hero_5 is locked with 5 of its 20 stones, and the click's reply reports the activate
            // button disabled.
            Type("click HeroListUI/UI/XScrollView/OtherHeroList/hero_5/vb");
            WaitForText("HeroIntroUI/UI/gather_progress \"5/20\"");
            Assert.Equal("click: HeroIntroUI/UI/activate_hero is disabled", Type("click HeroIntroUI/UI/activate_hero"));
            Type("click HeroIntroUI/UI/Close");

            // hero_4 has exactly the 10 stones it needs, so it can be activated.
            Type("click HeroListUI/UI/XScrollView/OtherHeroList/hero_4/vb");
            WaitForText("HeroIntroUI/UI/gather_progress \"10/10\"");
            Type("click HeroIntroUI/UI/activate_hero");
            WaitForText("GetHeroUI/UI/Content/HeroName \"Archer(Sela)\"");
            Assert.Contains("HeroListUI/UI/hero_count \"4/5\"", Type("ui"));
            lock (server.Store)
            {
                JsonObject hero = actor.Props["hero"]["h4"].AsObject();
                Assert.Equal("hero_4", (string)hero["id"]);
                Assert.Equal(1, (int)hero["level"]);
                Assert.True((bool)hero["skill"]["fireball_1"]["usable"]);
                // All of hero_4's stones were spent on the activation.
                Assert.Equal(0, Count(actor, "hero_4_stone"));
            }
        }

        [Fact]
        public void ExpItemsRaiseAHeroUpToTheActorsHeroLevelCap()
        {
            // h2 (level 3) comes first in the list; at actor level 3 heroes go up to level 6 (actor_grow)
            Actor actor = EnterCityAs("trainer", "trainer", a => { a.Props["level"] = 3; a.Props["hero"]["h2"]["level"] = 3; });
            // Index 1 of the bag holds the large potion.
            UseFromTheBag(1, "Large Exp Potion");
            // h2 is listed first, as row 0, so the clicks below feed it.
            WaitForText("AddHeroExpUI/UI/HeroList/0/NameArea/HeroName \"Mage\"");

            // 500 exp from level 3: past 150 and 200 to level 5; the second passes 250 to level 6, fills it (300) and stops there
            Type("click AddHeroExpUI/UI/HeroList/0");
            Assert.Contains("AddHeroExpUI/UI/HeroList/0/Level \"Lv.5\"", Type("ui"));
            Type("click AddHeroExpUI/UI/HeroList/0");
            Assert.Contains("AddHeroExpUI/UI/HeroList/0/FullExpTips \"Full\"", Type("ui"));
            Type("click AddHeroExpUI/UI/Close");
            // The client's copy of h2 reaches level 6 only after the panel is closed.
            WaitFor(() => GlobalManager.main_actor.GetHeroController().GetHeroByUID("h2").GetInt("level") == 6);
            lock (server.Store)
            {
                // 300 is the full exp of level 6, where the cap stopped the second potion.
                Assert.Equal(300, (int)actor.Props["hero"]["h2"]["exp"]);
                // The two uses used up the whole exp_item_2 stack.
                Assert.Equal(0, Count(actor, "exp_item_2"));
                // the grow of 3 levels: hero_2's n_cp_grow attack 15 a level
                Assert.Equal(150 + 45, (double)actor.Props["hero"]["h2"]["n_cp"]["attack"]);
            }

            // a full hero takes no more
            Type("click ItemDetailUI/UI/Close");
            // Index 0 of the bag holds the small potion.
            UseFromTheBag(0, "Small Exp Potion");
            WaitForText("AddHeroExpUI/UI/HeroList/0/FullExpTips");
            Type("click AddHeroExpUI/UI/HeroList/0");
            // h2 is already full, so using it is refused with the localized s_error_hero_exp_max
            // text.
            Assert.Equal(Localization.Get("s_error_hero_exp_max"), Message());
        }

        [Fact]
        public void RaisingAQualityPaysTheMemoryAndShowsWhatGrew()
        {
            Actor actor = EnterRoster("elder");
            Type("click HeroListUI/UI/FuncTab/Memory");
            // "5/2" shows 5 stones held against 2 needed for the next quality.
            WaitForText("MemoryUI/UI/next/need_items/0/count \"5/2\"");
            Type("click MemoryUI/UI/next/activate");
            WaitForText("HeroQualityLevelupUI/UI/lbl_next_quality \"Common +1\"");
            Assert.Contains("MemoryUI/UI/cur_quality \"Common +1\"", Type("ui"));
            Assert.Contains("HeroQualityLevelupUI/UI/grow_info/XLayout/XLayout/lbl_default \"Attack growth\"", Type("ui"));
            lock (server.Store)
            {
                Assert.Equal(1, (int)actor.Props["hero"]["h1"]["sub_quality"]);
                // The raise also costs money, leaving 900.
                Assert.Equal(900, (int)actor.Props["money"]);
                // 5 stones minus the 2 needed leaves 3.
                Assert.Equal(3, Count(actor, "hero_1_stone"));
                // The attack growth grows by a factor of 1.1; the product is compared to four
                // decimal places because it is not exact in binary floating point.
                Assert.Equal(12 * 1.1, (double)actor.Props["hero"]["h1"]["n_cp_grow"]["attack"], 4);
            }
        }

        [Fact]
        public void ASkillLevelsUpAndPointsAreBoughtWhenShort()
        {
            // With no skill points the first level-up has to offer the purchase.
            Actor actor = EnterRoster("scholar", a => a.Props["skill_points"] = 0);
            Type("click HeroListUI/UI/FuncTab/Skill");
            WaitForText("SkillUI/UI/skill_points \"0/10\"");

            Type("click SkillUI/UI/skill_list/0/HadActivate/CanAdd/level_up");
            WaitForText("MessageBoxUI/UI/msg \"Buy 10 skill points for 20 diamonds? (bought 0 times today)\"");
            Type("click MessageBoxUI/UI/ok");
            // Buying fills the points to 10 of 10.
            WaitForText("SkillUI/UI/skill_points \"10/10\"");

            Type("click SkillUI/UI/skill_list/0/HadActivate/CanAdd/level_up");
            WaitForText("SkillUI/UI/skill_list/0/HadActivate/level \"Lv.2\"");
            lock (server.Store)
            {
                Assert.Equal(2, (int)actor.Props["hero"]["h1"]["skill"]["attack_1"]["level"]);
                // 10 bought and 1 spent on the level-up leaves 9.
                Assert.Equal(9, (int)actor.Props["skill_points"]);
                Assert.Equal(950, (int)actor.Props["money"]);
                // The 20 diamonds shown in the offer were paid, leaving 80.
                Assert.Equal(80, (int)actor.Props["diamond"]);
                // The buy is counted once for the day.
                Assert.Equal(1, (int)actor.Props["vip"]["buy_sp_times"]);
            }

            // a VIP 0 actor buys once a day
            actor.Props["skill_points"] = 0;
            GlobalManager.main_actor.GetPropController().SetInt("skill_points", 0, true);
            Type("click SkillUI/UI/skill_list/0/HadActivate/CanAdd/level_up");
            // The second purchase of the day is refused with the localized s_buy_times_used_up
            // text.
            Assert.Equal(Localization.Get("s_buy_times_used_up"), Message());
        }

        [Fact]
        public void ASpentSkillPointComesBackWhenItsCountdownEnds()
        {
            // 9 of 10 points means one is missing, so a restore countdown runs and starts in its
            // fourth minute.
            Actor actor = EnterRoster("patient", a => a.Props["skill_points"] = 9);
            Type("click HeroListUI/UI/FuncTab/Skill");
            WaitForText("SkillUI/UI/restore_time \"04:");

            // five minutes later, on both sides
            string past = Server.Time(DateTime.Now.AddSeconds(-301));
            // 301 seconds back is just past five minutes, so the pending point is due at once.
            lock (server.Store) actor.Props["property_cd"]["skill_points"]["restore_time"] = past;
            GlobalManager.main_actor.GetPropController().SetString("property_cd.skill_points.restore_time", past, false);
            WaitForText("SkillUI/UI/skill_points \"10/10\"");
        }

        [Fact]
        public void SkillPointsActivateALockedSkillOnceItHasThemAll()
        {
            // The third skill in the list starts locked and needs 3 points.
            Actor actor = EnterRoster("apprentice");
            Type("click HeroListUI/UI/FuncTab/Skill");
            WaitForText("SkillUI/UI/skill_list/2/NotActivate/CanAdd/progress/Label \"0/3\"");
            for (int i = 1; i <= 3; ++i)
            {
                Type("click SkillUI/UI/skill_list/2/NotActivate/CanAdd/AddPoint");
                // Each AddPoint spends one point: 10 becomes 9, 8, then 7, and each spend is
                // awaited before the next click.
                WaitFor(() => GlobalManager.main_actor.GetPropController().GetInt("skill_points") == 10 - i);
            }
            WaitForText("SkillUI/UI/skill_list/2/HadActivate/level \"Lv.1\"");
            lock (server.Store) Assert.True((bool)actor.Props["hero"]["h1"]["skill"]["ice_strike_1"]["usable"]);
        }

        [Fact]
        public void AtItsQualityEndASkillWaitsForTheSoulEquipmentStarItNames()
        {
            // fireball_1 goes past level 10 (skill_quality 1) once soul_equip_1 has 2 stars
            EnterRoster("sage", a => a.Props["hero"]["h1"]["skill"]["fireball_1"]["level"] = 10);
            Type("click HeroListUI/UI/FuncTab/Skill");
            // At level 10 the skill offers only the soul equipment upgrade, not a level-up.
            WaitForText("SkillUI/UI/skill_list/1/HadActivate/CanNotAdd/UpgradeSoulEquipQuality/title \"To reach Fine, raise this soul equipment:\"");
            Assert.DoesNotContain("SkillUI/UI/skill_list/1/HadActivate/CanAdd", Type("ui"));
        }

        [Fact]
        public void FilledSlotsRaiseASoulEquipmentStarAndItsCpShowsApartInTheDetail()
        {
            // Two soul equipment items go into the bag, one for each of the two slots filled
            // below.
            Actor actor = EnterRoster("smith", a =>
            {
                a.Props["items"]["e1"] = new JsonObject { ["uid"] = "e1", ["id"] = "hero_equip_1", ["count"] = 1 };
                a.Props["items"]["e2"] = new JsonObject { ["uid"] = "e2", ["id"] = "hero_equip_2", ["count"] = 1 };
            });
            WaitForText("SoulEquipMainUI/UI/soul_equip_list/0/quality \"Not activated\"");
            for (int slot = 0; slot < 2; ++slot)
            {
                Type("click SoulEquipMainUI/UI/soul_equip_list/0/slots/slot_" + slot);
                // The equip button must be enabled before each slot is filled.
                WaitForText("EquipInfoUI/UI/FuncBtn/EquipOnBtn button enabled");
                Type("click EquipInfoUI/UI/FuncBtn/EquipOnBtn");
                WaitForText("SoulEquipMainUI/UI/soul_equip_list/0/slots/slot_" + slot + "/Tick");
            }
            // With both slots ticked the star can be raised.
            Type("click SoulEquipMainUI/UI/soul_equip_list/0/star_up");
            WaitForText("SoulEquipMainUI/UI/soul_equip_list/0/quality \"One star\"");
            Type("click SoulEquipMainUI/UI/soul_equip_list/0/enchant");
            WaitForText("EnchantLevelUpUI/UI/CombatPower/curValue \"385\"");
            lock (server.Store)
            {
                JsonObject soulEquip = actor.Props["hero"]["h1"]["soul_equips"]["soul_equip_1"].AsObject();
                Assert.Equal(1, (int)soulEquip["star_level"]);
                Assert.Equal(1, (int)soulEquip["enchant_level"]);
                // Raising the star used up the filled slots.
                Assert.Empty(soulEquip["slots"].AsObject());
                // 120, with 20 from the first star, 5 from the enchant
                Assert.Equal(145, (double)actor.Props["hero"]["h1"]["n_cp"]["attack"]);
            }

            // Closing the enchant panel through its shade leads back to the roster, whose detail
            // tab shows the hero's properties.
            Type("click EnchantLevelUpUI/ModalShade");
            Type("click HeroListUI/UI/FuncTab/Detail");
            WaitForText("HeroDetailUI/UI/position_desc \"Front");
            Type("click HeroDetailUI/UI/panel_tab/tab_property");
            // The attack shows its base of 120 with the 25 from star and enchant after it in
            // green.
            WaitForText("\"120\"\n  HeroDetailUI/UI/PropertyLayout/XLayout/XLayout/lbl_default \"[00ff00]  +  25[-]\"");
        }

        static void OpenTheFirstLevelsTeamEditor()
        {
            // From the city's campaign gate to area 101, its first level and that level's team
            // button.
            Type("click /zhucheng_logic/fuben");
            WaitForText("MainlineUI/UI/Areas/SubPanel/AreaList/0/101");
            Type("click MainlineUI/UI/Areas/SubPanel/AreaList/0/101");
            WaitForText("DungeonUI/UI/Levels/LevelList/0");
            Type("click DungeonUI/UI/Levels/LevelList/0");
            WaitForText("LevelInfoUI/UI/Name \"Wolf Trail\"");
            Type("click LevelInfoUI/UI/Team");
        }

        [Fact]
        public void TheMainlineTeamChosenInTheTeamEditorFightsTheNextBattle()
        {
            // h1 (level 2) comes first in the editor's list
            Actor actor = EnterCityAs("leader", "leader", a => a.Props["hero"]["h1"]["level"] = 2);
            OpenTheFirstLevelsTeamEditor();
            WaitForText("AdjustTeamUI/UI/heros_panel/MyHeroList/0/vb/level \"Lv 2\"");

            // Clicking h1, the first row, takes it out of the team, leaving two members.
            Type("click AdjustTeamUI/UI/heros_panel/MyHeroList/0/vb");
            Type("click AdjustTeamUI/UI/OK/btn");
            WaitFor(() => GlobalManager.main_actor.GetMainlineController().team.Count == 2);
            // The keys are sorted so the check does not depend on the order of the JSON object.
            lock (server.Store) Assert.Equal(new[] { "h2", "h3" }, actor.Props["mainline"]["team"].AsObject().Select(kv => kv.Key).OrderBy(k => k));

            Type("click AdjustTeamUI/UI/Close");
            Type("click LevelInfoUI/UI/Fight");
            // Waits until the battle's player formation has heroes before reading them.
            WaitFor(() => GlobalManager.instance.currentBattleState != null && GlobalManager.instance.currentBattleState.aPlayerFormation != null
                && GlobalManager.instance.currentBattleState.aPlayerFormation.HeroCount > 0);
            // The battle fights with the same two heroes the editor left in the team.
            Assert.Equal(new[] { "h2", "h3" }, GlobalManager.instance.currentBattleState.aPlayerFormation.GetHeros()
                .Select(h => h.GetPropController().GetString("uid")).OrderBy(k => k));
        }

        [Fact]
        public void FourBackRowHeroesAllStandInTheTeamEditorsFormation()
        {
            EnterCityAs("rearguard", "rearguard", a =>
            {
                // h4 is a copy of h1 under its own uid and joins the team, so four team heroes all
                // ask for the last row.
                a.Props["hero"]["h4"] = a.Props["hero"]["h1"].DeepClone();
                a.Props["hero"]["h4"]["uid"] = "h4";
                a.Props["mainline"]["team"]["h4"] = new JsonObject();
                foreach (var hero in a.Props["hero"].AsObject()) hero.Value["formation_row"] = FormationController.FORMATION_LENGTH;
            });
            OpenTheFirstLevelsTeamEditor();
            WaitForText("AdjustTeamUI/UI/heros_panel/MyHeroList/3/vb");
            // slots 0, 1, 2, 0 of the last row: the crowded slot sends a hero to the row before
            Assert.Equal(new[] { "12", "15", "16", "17" }, Type("ui").Split('\n')
                .Where(l => l.StartsWith("  AdjustTeamUI/UI/my_team/")).Select(l => l.Split('/')[3].Split(' ')[0]));
        }

        [Fact]
        public void CombatPowerCountsPropertiesByTheirUnitAndUsableSkillsByLevel()
        {
            // The hero JSON is built inline and passed straight to the formula.
            JsonTree hero = JsonTree.Create(
                "n_cp", JsonTree.Create("max_hp", 1000, "attack", 120, "max_rage", 100),
                "skill", JsonTree.Create("a", JsonTree.Create("level", 2, "usable", true), "b", JsonTree.Create("level", 3, "usable", false)));
            // max_hp by 10, attack by 1, max_rage not at all (property_desc); a usable level 2 skill 40 (skill_levelup)
            Assert.Equal(100 + 120 + 40, HeroController.GetCombatPower(hero));
        }
    }
}
