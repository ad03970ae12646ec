/*
 * Plays the client against the in-process server held by the Game base, reading its store under
 * the store's lock and adding paths to it. The tests click through the screens and read the `ui`
 * dump to check the text and state shown. The paths covered are the new player's story to a new
 * actor, an existing account entering the city, level and VIP changes, and a city building. The
 * request manager is checked on change sets, an expired session and a repeated request. Collect
 * turns a RequestAsync coroutine into a callback with its result.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // Entering the world: the new player's path to a new actor, an existing account straight to the city, the request
    // envelope and the server's replies that the request manager handles itself.
    public class EnterWorldTests : Game
    {
        /// <summary>
        /// Matches the id the tests pass to EnterCityAs, so signing in again on the login screen
        /// finds the same account and actor, as the expired-session and switch-account paths rely
        /// on.
        /// </summary>
        const string UserID = "local_test_user";

        public EnterWorldTests()
        {
            // the sign-in stand-in signs in with this id
            PlayerPrefs.SetString("sy_local_user_id", UserID);
        }

        static bool IsActive(string ui)
        {
            return UIMgr.instance.IsUIActive(ui);
        }

        static string StateName()
        {
            GameState state = GlobalManager.instance.currentState;
            // Null when no state has started yet.
            return state != null ? state.name : null;
        }

        // the value of the input at path, as `ui` prints it
        static string InputValue(string path)
        {
            // Matches the dump line that starts with the path and has `input "..."`, and takes the
            // quoted text. For example, a line `ActorCreateUI/UI/name input "Rook"` gives "Rook";
            // no match gives null.
            Match m = Regex.Match(Type("ui"), Regex.Escape(path) + " .*input \"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        [Fact]
        public void NewPlayerGoesThroughTheStoryAndTheChoicesToANewActorInTheCity()
        {
            BootToLogin();
            Type("click PlatformLoginUI/UI/enter_game");

            // the story, typed out, then Next
            WaitFor(() => IsActive("HistoricalBackgroundUI"));
            Assert.Equal("historical_background", StateName());
            string story = "HistoricalBackgroundUI/UI/words \"" + Localization.Get("s_historical_background") + "\"";
            // Waits both for the full localized story and for Next to be enabled before clicking
            // it.
            WaitFor(() => Type("ui").Contains(story) && Type("ui").Contains("HistoricalBackgroundUI/UI/Next button enabled"));
            Type("click HistoricalBackgroundUI/UI/Next");

            // the wanted poster, then the newbie battle, then the choice of mainland
            string poster = "WantedPosterUI/UI/content2 \"" + Localization.Get("s_wanted_poster_content2") + "\"";
            WaitFor(() => Type("ui").Contains(poster) && Type("ui").Contains("WantedPosterUI/UI/Next button enabled"));
            Type("click WantedPosterUI/UI/Next");
            // Leaving the poster stores "play" under play_newbie_combat before the battle state
            // starts.
            Assert.Equal("play", PlayerPrefs.GetString("play_newbie_combat"));
            WaitFor(() => StateName() == "newbieGuideBattle");
            // The longer limit of 120 seconds covers the newbie battle before the mainland choice
            // shows.
            WaitForText("SelectMainlandUI/UI/Mainland_1/MainlandName \"Eastern Realm\"", 120f);
            Assert.Equal("newbieGuide", StateName());
            string ui = Type("ui");
            Assert.Contains("SelectMainlandUI/UI/Mainland_1/MainlandName \"Eastern Realm\"", ui);
            // Mainland_3 carries a NotActivate child, which marks it as closed.
            Assert.Contains("SelectMainlandUI/UI/Mainland_3/NotActivate", ui);

            // a closed mainland only says so; an open one lists its nations
            Type("click SelectMainlandUI/UI/Mainland_3");
            Type("wait 0.2");
            Assert.Contains("\"" + Localization.Get("s_mainland_not_open") + "\"", Type("ui"));
            Type("click SelectMainlandUI/UI/Mainland_1");
            WaitForText("SelectNationUI/UI/NationListPanel/NationList/0/Name \"Kingdom of Dawn\"");
            ui = Type("ui");
            Assert.Contains("SelectNationUI/UI/NationListPanel/NationList/1/Name \"Kingdom of Storms\"", ui);

            Type("click SelectNationUI/UI/NationListPanel/NationList/1");
            WaitForText("MessageBoxUI/UI/msg \"Join Kingdom of Storms?\"");
            Type("click MessageBoxUI/UI/ok");
            // Index 1 of the nation list is nation id 2. Both ids are stored in PlayerPrefs before
            // any actor exists.
            Assert.Equal("1", PlayerPrefs.GetString("mainland_id"));
            Assert.Equal("2", PlayerPrefs.GetString("nation_id"));

            // the envoy flies in, then the actor creation
            WaitForText("Kingdom of Storms greets you");

            Type("click ActorCreateUI/UI/create");
            Type("wait 0.2");
            // An empty name is refused on the client, and the next line checks that the server
            // made no actor.
            Assert.Contains("\"" + Localization.Get("s_actor_name_can_not_empty") + "\"", Type("ui"));
            lock (server.Store) Assert.Null(server.Store.Accounts.Single().Actor);

            Type("click ActorCreateUI/UI/getRandomName");
            // The random name fills the input after a delay, so the test waits for it before
            // reading it.
            WaitFor(() => !string.IsNullOrEmpty(InputValue("ActorCreateUI/UI/name")));
            string name = InputValue("ActorCreateUI/UI/name");

            Type("click ActorCreateUI/UI/create");
            WaitForText(name + ", welcome to Kingdom of Storms!");
            Assert.Equal("City", StateName());

            JsonObject props;
            // Reads the record the server created, under the store's lock, to compare with the
            // name and choices made on screen.
            lock (server.Store) props = server.Store.Accounts.Single().Actor.Props;
            Assert.Equal(name, (string)props["name"]);
            Assert.Equal("1", (string)props["mainland_id"]);
            Assert.Equal("2", (string)props["nation_id"]);

            // the main screen shows the server's record
            Type("click ActorCreateSuccessUI/UI/ok");
            WaitForText("MainUI/UI/portrait_area/name");
            ui = Type("ui");
            Assert.Contains("MainUI/UI/portrait_area/name \"" + name + "\"", ui);
            // Concatenating a JSON node gives its JSON text, so numbers show as the main screen
            // prints them.
            Assert.Contains("MainUI/UI/portrait_area/level \"Lv " + props["level"] + "\"", ui);
            Assert.Contains("MainUI/UI/ResourceBar/money \"" + props["money"] + "\"", ui);
            Assert.Contains("MainUI/UI/ResourceBar/diamond \"" + props["diamond"] + "\"", ui);
            Assert.Contains("MainUI/UI/ResourceBar/stamina \"" + props["stamina"] + "\"", ui);
            Assert.Contains("PortableChatUI/UI/chat button enabled", ui);

            // the seed heroes and items reach the actor with their config rows
            HeroController heroCtrl = GlobalManager.main_actor.GetHeroController();
            // The seed hero h2 and item i1 carry their config rows, whose names are localization
            // keys.
            Assert.Equal("s_hero_name_2", heroCtrl.GetHeroByUID("h2").GetString("name"));
            Assert.Equal("s_item_name_exp_1", GlobalManager.main_actor.GetItemController().GetItem("i1").GetString("name"));

            // quitting and starting again with the same account goes straight to the main screen
            PlayerLoop.Reset();
            BootToLogin();
            Type("click PlatformLoginUI/UI/enter_game");
            WaitForText("MainUI/UI/portrait_area/name");
            Assert.False(IsActive("HistoricalBackgroundUI"));
            Assert.Contains("MainUI/UI/portrait_area/name \"" + name + "\"", Type("ui"));
        }

        [Fact]
        public void AnExistingAccountEntersTheCityAndSyncsOnItsTimers()
        {
            EnterCityAs(UserID, "Tester");
            Assert.Contains("MainUI/UI/portrait_area/name \"Tester\"", Type("ui"));
            Assert.False(IsActive("ActorCreateSuccessUI"));
            Assert.NotNull(GameObject.Find("zhucheng_logic/city_look_at"));

            // the session of the enter-world reply is kept, and the global data came with it
            Assert.False(string.IsNullOrEmpty(GlobalManager.instance.globalProperties.GetString("session_id")));
            JsonTree nation = NationMgr.instance.GetNationData("1");
            Assert.Equal("Tester", nation.GetString("king_name"));
            Assert.Equal("Kingdom of Dawn", GlobalManager.main_actor.GetNationCotroller().nationName);
            Assert.Contains("MainUI/UI/nation_power \"1\"", Type("ui"));

            int quick = 0, slow = 0;
            EventController events = GlobalManager.main_actor.GetEventController();
            events.SetEventListener("quick_sync", null, e => quick++);
            events.SetEventListener("slow_sync", null, e => slow++);
            // In 301 seconds the quick sync fires 10 or 11 times and the slow one once or twice.
            // The ranges allow one extra firing where a timer lands at the edge of the wait.
            Type("wait 301");
            Assert.InRange(quick, 10, 11);
            Assert.InRange(slow, 1, 2);

            // the actor detail: the actor's record, then logout back to the login screen
            Type("click MainUI/UI/portrait_area");
            WaitFor(() => Type("ui").Contains("ActorDetailUI/UI/name \"Tester\""));
            string ui = Type("ui");
            // A level-1 actor with no exp shows 0 of the 100 it needs.
            Assert.Contains("ActorDetailUI/UI/exp \"0/100\"", ui);
            Assert.Contains("ActorDetailUI/UI/nation \"Kingdom of Dawn\"", ui);

            Type("click ActorDetailUI/UI/category/setting");
            bool soundOn = SettingMgr.sound_on;
            Type("click ActorDetailUI/UI/sound_toggle");
            Assert.Equal(!soundOn, SettingMgr.sound_on);

            Type("click ActorDetailUI/UI/switch_account");
            WaitFor(() => IsActive("PlatformLoginUI"));
            Assert.Equal("UserPlatformLogin", StateName());
            Assert.False(IsActive("MainUI"));
            Assert.False(IsActive("PortableChatUI"));
            Type("wait 0.5");
            // Compared with == null, so a destroyed Unity object also counts. The half-second wait
            // lets the logout clear the main actor.
            Assert.True(GlobalManager.main_actor == null);
        }

        [Fact]
        public void ALevelChangeShowsTheLevelUpScreen()
        {
            EnterCityAs(UserID, "Tester");
            Assert.DoesNotContain("MainUI/UI/VipArea", Type("ui"));
            // The VIP area appears only once vip_level is set, here to 1.
            GlobalManager.main_actor.GetPropController().UpdatePropertySet(JsonTree.Create("vip_level", 1));
            WaitForText("MainUI/UI/VipArea/vip \"1\"");

            // A jump from level 1 to 3 shows both levels and raises need_exp from 100 to 300.
            GlobalManager.main_actor.GetPropController().UpdatePropertySet(JsonTree.Create("level", 3));
            WaitForText("LevelUpUI/UI/cur_level \"Lv 3\"");
            string ui = Type("ui");
            Assert.Contains("LevelUpUI/UI/last_level \"Lv 1\"", ui);
            Assert.Contains("LevelUpUI/UI/cur_level \"Lv 3\"", ui);
            Assert.Contains("MainUI/UI/portrait_area/level \"Lv 3\"", ui);
            Assert.Equal(300, GlobalManager.main_actor.GetPropController().GetInt("need_exp"));
        }

        [Fact]
        public void ACityBuildingOpensItsFeature()
        {
            EnterCityAs(UserID, "Tester");
            string opened = null;
            // UIMgr fires "ui_show." followed by the screen name when a screen opens.
            UIMgr.instance.eventService.SetEventListener("ui_show.ActorDetailUI", null, e => opened = "ActorDetailUI");
            GameObject building = GameObject.Find("zhucheng_logic/fuben");
            Assert.Equal("MainlineUI", building.GetComponent<CityBuildingController>().ui_name);

            // a building whose screen exists opens it once the camera has moved there
            building.GetComponent<CityBuildingController>().ui_name = "ActorDetailUI";
            Type("click /zhucheng_logic/fuben");
            WaitFor(() => opened != null, 10f);
        }

        [Fact]
        public void TheEnvelopeRoundTripsAndTheChangeSetReachesTheActorOnce()
        {
            // a path that changes the actor it keeps and answers the change in change_set
            server.Add("test/addMoney", call =>
            {
                JsonObject changeSet = new JsonObject();
                int money = (int)call.Account.Actor.Props["money"] + int.Parse(call.GetString("add"));
                call.Account.Actor.Set("money", money, changeSet);
                call.Account.Actor.Set("vip.buy_money_times", 2, changeSet);
                return new JsonObject { ["change_set"] = changeSet, ["got"] = call.GetString("add") };
            });
            EnterCityAs(UserID, "Tester");

            int changes = 0;
            GlobalManager.main_actor.GetEventController().SetEventListener("property_change.money", null, e => changes++);
            ReqResult result = default(ReqResult);
            bool over = false;
            // Collect runs the request inside a coroutine on the global manager and hands over its
            // ReqResult when it ends.
            GlobalManager.instance.StartCoroutine(Collect(GlobalManager.requestMgr.RequestAsync("test/addMoney", JsonTree.Create("add", 250)), r => { result = r; over = true; }));
            WaitFor(() => over);

            Assert.Equal("ok", result.error);
            Assert.Equal("250", result.res.GetString("got"));
            PropController props = GlobalManager.main_actor.GetPropController();
            Assert.Equal(1250, props.GetInt("money"));
            Assert.Equal(2, props.GetInt("vip.buy_money_times"));
            // The money change arrives once in the reply's change_set and fires
            // property_change.money exactly once.
            Assert.Equal(1, changes);
            lock (server.Store) Assert.Equal(1250, (int)server.Store.Accounts.Single().Actor.Props["money"]);
            Assert.Contains("MainUI/UI/ResourceBar/money", Type("ui"));
        }

        [Fact]
        public void AnExpiredSessionReturnsToTheLoginScreenAndEndsTheWait()
        {
            EnterCityAs(UserID, "Tester");
            // Changing the id on the server makes the client's stored session no longer match, so
            // the next request fails as expired.
            lock (server.Store) server.Store.Accounts.Single().SessionId = "expired";

            ReqResult result = default(ReqResult);
            bool over = false;
            GlobalManager.instance.StartCoroutine(Collect(GlobalManager.requestMgr.RequestAsync("/sync/syncActorData", new JsonTree()), r => { result = r; over = true; }));
            WaitForText("MessageBoxUI/UI/msg \"" + Localization.Get("s_error_session_expired") + "\"");
            // While the expiry message is shown, the request has not finished; it ends only after
            // OK returns to the login screen, with the localization key as its error.
            Assert.False(over);

            Type("click MessageBoxUI/UI/ok");
            WaitFor(() => IsActive("PlatformLoginUI"));
            Assert.Equal("UserPlatformLogin", StateName());
            WaitFor(() => over);
            Assert.Equal("s_error_session_expired", result.error);

            // signing in again gets a new session and the city
            Type("click PlatformLoginUI/UI/enter_game");
            WaitForText("MainUI/UI/portrait_area/name \"Tester\"");
        }

        [Fact]
        public void ARepeatedRequestReplyEndsTheWaitAndReloadsTheCity()
        {
            // A reply carrying repeat_req ends the request with an error other than "ok", and the
            // client goes back to the city with MainUI shown.
            server.Add("test/repeat", call => new JsonObject { ["repeat_req"] = true });
            EnterCityAs(UserID, "Tester");

            ReqResult result = default(ReqResult);
            bool over = false;
            GlobalManager.instance.StartCoroutine(Collect(GlobalManager.requestMgr.RequestAsync("test/repeat", new JsonTree()), r => { result = r; over = true; }));
            WaitFor(() => over);
            Assert.NotEqual("ok", result.error);
            WaitFor(() => IsActive("MainUI") && StateName() == "City");
        }

        // runs a RequestAsync and hands its result on
        static IEnumerator Collect(IEnumerator request, Action<ReqResult> done)
        {
            // Steps the inner coroutine by hand and yields each of its values up, so Unity waits
            // on them as usual. The first ReqResult it yields ends the loop and is passed to done
            // instead of being yielded.
            object last = null;
            while (request.MoveNext())
            {
                last = request.Current;
                if (last is ReqResult)
                {
                    break;
                }
                yield return last;
            }
            done((ReqResult)last);
        }
    }
}
