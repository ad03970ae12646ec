/*
 * Drives the newbie guide end to end through typed player commands. Each test signs an actor in
 * with EnterCityAs, sometimes seeding its server props first, then advances game time with clicks
 * and waits while checking which UIs are active and what the screen dump says. A finished guide is
 * checked on two sides: GuideFinished reads the server's record of the actor, while the client's
 * prop controller is polled on its own. Two tests build small guides by writing guide_list rows
 * into the loaded config and start them with StartGuide, counting how often the end callback
 * fires.
 */
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // The newbie guide as the shipped newbie_guide_type and guide_list rows run it, and the developer test panel.
    public class GuideTests : Game
    {
        /// <summary>
        /// True only when the server record holds a boolean true under guide.&lt;typeID&gt;; a
        /// missing guide object or key yields null through the ?. chain and so false. The read
        /// takes the same lock on server.Store that the other server-side reads here take.
        /// </summary>
        bool GuideFinished(GameServer.Actor actor, string typeID)
        {
            lock (server.Store) return actor.Props["guide"]?[typeID]?.GetValue<bool>() == true;
        }

        /// <summary>
        /// The trailing space makes the dump show the path as a whole entry, so ".../Btn" is not
        /// matched by a longer name such as ".../BtnX"; then half a second of game time passes
        /// before the click.
        /// </summary>
        static void Click(string path)
        {
            WaitFor(() => Type("ui").Contains(path + " "));
            Type("wait 0.5");
            Type("click " + path);
        }

        [Fact]
        public void ANewActorIsGuidedFromTheCityToItsFirstBattleAndTheGuideIsMarkedFinished()
        {
            // Only mainline is seeded: a team of h1 and no areas, so no region has a level won
            // yet.
            GameServer.Actor actor = EnterCityAs("u1", "Guided", a => a.Props["mainline"] = JsonNode.Parse("{\"team\": {\"h1\": {}}, \"areas\": {}}"));

            // The welcome dialog comes up by itself once the city is entered.
            WaitFor(() => UIMgr.instance.IsUIActive("GuideDialogUI"));
            Assert.Contains("\"Welcome to your city, commander! Your heroes are waiting for orders.\"", Type("ui"));
            Click("GuideDialogUI/UI/SayArea");
            Click("HeroDialogUI/UI/NextBtn");
            // the campaign gate of the city scene, the first region, the first battle, and fight
            Click("GuideClickUI/UI/Btn");
            // Waiting for both the next screen and a fresh GuideClickUI keeps the next Click from
            // pressing the previous step's button before the guide has moved on.
            WaitFor(() => UIMgr.instance.IsUIActive("MainlineUI") && UIMgr.instance.IsUIActive("GuideClickUI"));
            Click("GuideClickUI/UI/Btn");
            WaitFor(() => UIMgr.instance.IsUIActive("DungeonUI") && UIMgr.instance.IsUIActive("GuideClickUI"));
            Click("GuideClickUI/UI/Btn");
            WaitFor(() => UIMgr.instance.IsUIActive("LevelInfoUI") && UIMgr.instance.IsUIActive("GuideClickUI"));
            // Before the last fight click the server must not yet record first_level, so the
            // finish is tied to that click.
            Assert.False(GuideFinished(actor, "first_level"));
            Click("GuideClickUI/UI/Btn");

            WaitFor(() => GuideFinished(actor, "first_level"));
            // The client's own prop copy is polled after the server record, since it may catch up
            // later.
            WaitFor(() => GlobalManager.main_actor.GetPropController().GetBool("guide.first_level"));
            Assert.Equal("mainline", GlobalManager.instance.currentState.name);
        }

        [Fact]
        public void AGuideStartsOnlyWhileUnfinishedAndItsCheckPasses()
        {
            // finished: the city shows no guide
            EnterCityAs("u1", "Veteran", a => a.Props["guide"] = JsonNode.Parse("{\"first_level\": true}"));
            // The actor's props already mark first_level finished, so two seconds in the city must
            // pass with no dialog.
            Type("wait 2");
            Assert.False(UIMgr.instance.IsUIActive("GuideDialogUI"));

            // the second region's guide waits for its region to open: nothing while the first region's levels are not won
            UIMgr.instance.ShowUI("MainlineUI");
            Type("wait 2");
            Assert.False(UIMgr.instance.IsUIActive("GuideClickUI"));
            UIMgr.instance.CloseUI("MainlineUI");

            // The three levels of dungeon 101 are marked won with three stars only on the client's
            // prop controller, as a change set of dotted keys; the server record stays as it was,
            // and this alone lets the second region's guide start.
            JsonObject cs = new JsonObject();
            foreach (string id in new[] { "10101", "10102", "10103" })
                cs["mainline.areas.1.dungeons.101.levels." + id] = JsonNode.Parse("{\"star_level\": 3, \"pass\": true}");
            JsonTree changes = new JsonTree();
            changes.SetJsonString(cs.ToJsonString());
            GlobalManager.main_actor.GetPropController().UpdatePropertySet(changes);
            UIMgr.instance.ShowUI("MainlineUI");
            WaitFor(() => UIMgr.instance.IsUIActive("GuideClickUI"));
            Assert.Contains("\"A new region is open. Tap it to go on.\"", Type("ui"));
            Type("click GuideClickUI/UI/Btn");
            WaitFor(() => Type("ui").Contains("DungeonUI/UI/Title \"Old Mill\""));
        }

        [Fact]
        public void CheckAndGotoGoesOnAtItsGotoStepAndACancelledGuideIsNotFinished()
        {
            EnterCityAs("u1", "Steps", a => a.Props["guide"] = JsonNode.Parse("{\"first_level\": true}"));
            // The rows are written into the loaded guide_list config in place, so StartGuide below
            // finds them by id.
            JsonTree steps = ConfigManager.GetConfig("guide_list");
            // no task of type "none" can be taken, so the step goes to 903
            steps.SetObject("901", JsonTree.Create("command", "check_and_goto", "goto_condition", "daily_task_cave_scroll_had_get", "widget_path", "none", "goto_id", 903));
            // Row 902 is what a step without a goto would reach next; had it shown, the dialog
            // would read s_guide_click_fight, not the welcome text waited for below.
            steps.SetObject("902", JsonTree.Create("command", "guide_ui_say", "ui", "MainUI", "words", "s_guide_click_fight"));
            steps.SetObject("903", JsonTree.Create("command", "guide_ui_say", "ui", "MainUI", "words", "s_guide_welcome"));
            // A click step on a widget path that MainUI does not have.
            steps.SetObject("911", JsonTree.Create("command", "guide_ui_click", "ui", "MainUI", "widget_path", "NoSuchButton"));
            // Counts the end callbacks of both guides started below.
            int over = 0;

            GlobalManager.instance.guideMgr.StartGuide(JsonTree.Create("id", "t1", "first_id", 901), null, () => ++over);
            // Seeing the welcome text of 903 shows that 901 jumped past 902.
            WaitFor(() => Type("ui").Contains("GuideDialogUI/UI/SayArea/Words \"Welcome to your city"));
            Type("click GuideDialogUI/UI/SayArea");
            // Tapping the dialog ends the guide, so the callback fires exactly once.
            WaitFor(() => over == 1);

            // a click guide whose widget is missing closes at once: the guide is cancelled and its end is not reported
            GlobalManager.instance.guideMgr.StartGuide(JsonTree.Create("id", "t2", "first_id", 911), null, () => ++over);
            Type("wait 1");
            // Still 1: the second guide's end callback was not called.
            Assert.Equal(1, over);
            Assert.False(UIMgr.instance.IsUIActive("GuideClickUI"));
        }

        [Fact]
        public void ATesterRunsTheTestPanelsCommandsFromTheActorDetail()
        {
            // The is_tester flag is seeded so that the setting category offers the test button
            // clicked below.
            GameServer.Actor actor = EnterCityAs("u1", "Tess", a => a.Props["is_tester"] = true);
            Type("click MainUI/UI/portrait_area");
            Click("ActorDetailUI/UI/category/setting");
            Click("ActorDetailUI/UI/test");
            Type("wait 0.5");
            // The item id and count are typed into the panel's fields before add_item sends them.
            Type("type TestUI/UI/item_id material_1");
            Type("type TestUI/UI/item_count 7");
            Click("TestUI/UI/add_item");
            Type("click TestUI/UI/get_all_heros");
            // 17 is the 7 typed on top of what the new actor already holds of material_1.
            WaitFor(() => GlobalManager.main_actor.GetItemController().GetItemCount("material_1") == 17);
            // After get_all_heros the server record holds 5 heroes, the roster's full count.
            lock (server.Store) Assert.Equal(5, actor.Props["hero"].AsObject().Count);
        }

        [Fact]
        public void ALogoutCancelsTheRunningGuideUnfinishedAndItRunsAgainAfterTheNextEntry()
        {
            GameServer.Actor actor = EnterCityAs("u1", "Leaver");
            WaitFor(() => UIMgr.instance.IsUIActive("GuideDialogUI"));
            // The logout goes through the actor detail while the guide's dialog is still up.
            LogOut();
            Type("wait 1");
            Assert.False(UIMgr.instance.IsUIActive("GuideDialogUI"));
            Assert.False(UIMgr.instance.IsUIActive("HeroDialogUI"));
            // The guide was cut off, so the server must not record it finished.
            Assert.False(GuideFinished(actor, "first_level"));

            // PlayerPrefs still holds the same user id, so this enters the same account again.
            Type("click PlatformLoginUI/UI/enter_game");
            WaitFor(() => UIMgr.instance.IsUIActive("MainUI") && UIMgr.instance.IsUIActive("GuideDialogUI"));
            // The guide starts over from its first dialog and goes on to the hero dialog as on a
            // first entry.
            Click("GuideDialogUI/UI/SayArea");
            WaitFor(() => UIMgr.instance.IsUIActive("HeroDialogUI"));
        }
    }
}
