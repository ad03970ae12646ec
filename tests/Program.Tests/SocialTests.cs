/*
 * These tests play several accounts in turn against one server store. Each actor is created
 * directly in the store, then entered through the login screen by EnterAs, which picks the account
 * by a PlayerPrefs key. Between entries, actions go through the UI with Type or straight through
 * the client's friend and chat controllers. Toast text is read with Message. Results are checked
 * in the current client's props through props, and in the server actors under the store lock,
 * where Card builds and At reads the JSON shape of friend entries.
 */
using System;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // Friends, mail and chat between the accounts of one server stand-in: each account signs in through the login
    // screen (the sign-in stand-in's local user id), the screens open as their main-screen buttons open them.
    public class SocialTests : Game
    {
        /// <summary>
        /// False at the start of each test, since xUnit makes a new instance per test, so the first
        /// EnterAs of a test does the full boot.
        /// </summary>
        bool m_booted;

        Actor NewActor(string userId, string name)
        {
            // Logs the user id into the "quavenor" platform and makes the actor on that account.
            // The actor must exist before EnterAs, so the login finds it instead of starting a new
            // role.
            lock (server.Store) { return server.Store.NewActor(server.Store.Login("quavenor", userId), name, "1", "1"); }
        }

        void EnterAs(string userId)
        {
            // Written before entry so the login screen enters as this account.
            PlayerPrefs.SetString("sy_local_user_id", userId);
            if (!m_booted) BootToLogin();
            else { GlobalManager.instance.GotoState("UserPlatformLogin"); Type("wait 0.2"); }
            m_booted = true;
            Type("click PlatformLoginUI/UI/enter_game");
            // Polls up to 100 times at 0.1 s for a main actor in the City state. It does not fail
            // when this runs out; the assertions that follow do.
            for (int i = 0; i < 100 && (GlobalManager.main_actor == null || GlobalManager.instance.currentState.name != "City"); ++i)
            {
                Type("wait 0.1");
            }
            Type("wait 0.5");
        }

        /// <summary>
        /// Re-read on each use, so after every EnterAs it refers to the newly entered actor.
        /// </summary>
        static PropController props { get { return GlobalManager.main_actor.GetPropController(); } }

        static string Message()
        {
            // A short wait lets the message screen take the latest toast before its label is read.
            Type("wait 0.1");
            return UIMgr.instance.FindUI("AutoHiddenMessageUI").GetWidget<UILabel>("Label").text;
        }

        // the card of a, as the friend lists show it
        static JsonObject Card(Actor a)
        {
            // Level 1 and nobility 1 match a new actor, and stamina 0 means there is no stamina to
            // take from the entry yet.
            return new JsonObject { ["uid"] = a.Uid, ["name"] = a.Name, ["level"] = 1, ["nobility"] = 1, ["stamina"] = 0 };
        }

        static JsonNode At(Actor a, string path)
        {
            JsonNode n = a.Props;
            // Each step uses ?. so a missing key anywhere in the path yields null instead of
            // throwing, which the Assert.Null checks depend on.
            foreach (string key in path.Split('.')) n = n?[key];
            return n;
        }

        [Fact]
        public void AskedFriendAgreesAndBothListTheOther()
        {
            // Both actors exist before Alice enters, so the name search can find Bob.
            Actor alice = NewActor("userA", "Alice"), bob = NewActor("userB", "Bob");
            EnterAs("userA");
            UIMgr.instance.ShowUI("FriendMainUI");
            Type("wait 0.5");
            Type("click FriendMainUI/UI/FuncBtns/AddFriend");
            Type("wait 0.5");
            Type("type AddFriendUI/UI/FriendName Nobody");
            Type("click AddFriendUI/UI/Search");
            Type("wait 0.5");
            Assert.Equal("No player named \"Nobody\" was found.", Message());

            Type("type AddFriendUI/UI/FriendName Bob");
            Type("click AddFriendUI/UI/Search");
            Type("wait 0.5");
            // Confirms the friend request, after which Bob shows in Alice's sent list.
            Type("click MessageBoxUI/UI/ok");
            Type("wait 0.5");
            Assert.Contains("AddFriendUI/UI/Content/RequsetFriendList/list/0/ActorName \"Bob(Lv.1)\"", Type("ui"));

            // Switches to Bob's account to answer the request Alice sent.
            EnterAs("userB");
            UIMgr.instance.ShowUI("FriendMainUI");
            Type("wait 0.5");
            Type("click FriendMainUI/UI/FuncBtns/Request");
            Type("wait 0.5");
            Assert.Contains("FriendRequestUI/UI/RequestList/0/ActorName \"Alice(Lv.1)\"", Type("ui"));
            Type("click FriendRequestUI/UI/RequestList/0/RequestFuncBtns/OK");
            Type("wait 0.5");
            string ui = Type("ui");
            // After accepting, the received count is 0, the empty-list tip is shown, and the
            // client's request list is empty.
            Assert.Contains("FriendRequestUI/UI/RequestInfo/Value \"0\"", ui);
            Assert.Contains("FriendRequestUI/UI/Tips", ui);
            Assert.Empty(GlobalManager.main_actor.GetFriendController().GetFriendRequestList());
            Type("click FriendMainUI/UI/FuncBtns/FriendList");
            Type("wait 0.5");
            Assert.Contains("FriendListUI/UI/FriendList/0/ActorName \"Alice(Lv.1)\"", Type("ui"));
            lock (server.Store)
            {
                // Acceptance also reaches Alice's server record: Bob is in her friends and her
                // sent request to him is gone.
                Assert.Equal("Bob", (string)At(alice, "friend.friends." + bob.Uid + ".name"));
                Assert.Null(At(alice, "friend.my_requests." + bob.Uid));
            }
        }

        // "Clear all" on the requests screen clears the requests received, though none were sent
        [Fact]
        public void ClearAllRefusesEveryRequestReceived()
        {
            Actor alice = NewActor("userA", "Alice"), bob = NewActor("userB", "Bob");
            lock (server.Store)
            {
                // Seeds one pending request in both directions of the record: Alice's sent entry
                // and Bob's received entry.
                alice.Set("friend.my_requests." + bob.Uid, Card(bob), new JsonObject());
                bob.Set("friend.requests." + alice.Uid, Card(alice), new JsonObject());
            }
            EnterAs("userB");
            UIMgr.instance.ShowUI("FriendMainUI");
            Type("wait 0.5");
            Type("click FriendMainUI/UI/FuncBtns/Request");
            Type("wait 0.5");
            // Refusing all clears Bob's received entry and Alice's matching sent entry.
            Type("click FriendRequestUI/UI/DelAll");
            Type("wait 0.5");

            Assert.Contains("FriendRequestUI/UI/RequestInfo/Value \"0\"", Type("ui"));
            lock (server.Store)
            {
                Assert.Null(At(bob, "friend.requests." + alice.Uid));
                Assert.Null(At(alice, "friend.my_requests." + bob.Uid));
            }
        }

        [Fact]
        public void StaminaIsGivenOnceADayAndTakenOnce()
        {
            Actor alice = NewActor("userA", "Alice"), bob = NewActor("userB", "Bob");
            lock (server.Store)
            {
                // Makes the two actors friends on both sides without going through the request
                // flow.
                alice.Set("friend.friends." + bob.Uid, Card(bob), new JsonObject());
                bob.Set("friend.friends." + alice.Uid, Card(alice), new JsonObject());
            }
            EnterAs("userB");
            FriendController friends = GlobalManager.main_actor.GetFriendController();
            UIMgr.instance.ShowUI("FriendMainUI");
            Type("wait 0.5");
            // Alice is Bob's only friend, so she is row 0; after giving, that row's give button
            // turns disabled.
            Type("click FriendListUI/UI/FriendList/0/GiveStamina/btn");
            Type("wait 0.5");
            Assert.Contains("FriendListUI/UI/FriendList/0/GiveStamina/btn button disabled", Type("ui"));
            // A second give through the controller is refused with a toast; the null callback is
            // never needed.
            friends.GiveStamina(alice.Uid, null);
            Assert.Equal("You already gave stamina to this friend today.", Message());
            string given = "friend.give_stamina_list." + alice.Uid + ".give_stamina_time";
            // Steps the reset time back a day when it lies after the server time, giving the most
            // recent reset at or before now. For example, a reset at 05:00 tomorrow with the
            // server at 10:00 becomes 05:00 today.
            DateTime dayStart = friends.giveStaminaResetTime;
            if (dayStart > GlobalManager.serverTime) dayStart = dayStart.AddDays(-1);
            // A give stamped exactly at the day's start still counts as today's give, so giving
            // stays blocked.
            props.SetTime(given, dayStart, false);
            Assert.False(friends.IsCanGiveStamina(friends.GetFriend(alice.Uid)));
            // One minute before the day's start counts as the previous day, so the reopened list
            // enables giving again. Only the client props change here.
            props.SetTime(given, dayStart.AddMinutes(-1), false);
            Type("click FriendMainUI/UI/FuncBtns/FriendList");
            Type("wait 0.5");
            Assert.Contains("FriendListUI/UI/FriendList/0/GiveStamina/btn button enabled", Type("ui"));

            EnterAs("userA");
            UIMgr.instance.ShowUI("FriendMainUI");
            Type("wait 0.5");
            Type("click FriendListUI/UI/FriendList/0/TakeStamina/btn");
            Type("wait 0.5");
            // Taking Bob's stamina raises Alice's stamina to 61, and taking does not block her own
            // give to Bob.
            Assert.Equal(61, props.GetInt("stamina"));
            Assert.Contains("FriendListUI/UI/FriendList/0/GiveStamina/btn button enabled", Type("ui"));
            // A second take finds the entry's stamina already at 0 and is refused with a toast.
            GlobalManager.main_actor.GetFriendController().TakeStamina(bob.Uid, null);
            Assert.Equal("There is no stamina to take from this friend.", Message());
            lock (server.Store)
            {
                // The server record agrees: Alice has 61 and Bob's entry in her friends is back to
                // 0.
                Assert.Equal(61, alice.GetInt("stamina"));
                Assert.Equal(0, alice.GetInt("friend.friends." + bob.Uid + ".stamina"));
            }
        }

        [Fact]
        public void SuggestionsRefreshNotTooOften()
        {
            NewActor("userA", "Alice");
            NewActor("userB", "Bob");
            EnterAs("userA");
            UIMgr.instance.ShowUI("FriendMainUI");
            Type("wait 0.5");
            Type("click FriendMainUI/UI/FuncBtns/AddFriend");
            Type("wait 0.5");
            Type("click AddFriendUI/UI/Refresh");
            Type("wait 0.5");
            // The first refresh lists Bob, the only other actor, as a suggestion.
            Assert.Contains("AddFriendUI/UI/Content/SuggestFriendList/0/ActorName \"Bob(Lv.1)\"", Type("ui"));
            Type("click AddFriendUI/UI/Refresh");
            // A refresh right after the first is refused with a toast, without any wait between
            // the two.
            Assert.Equal("Please try refreshing again later.", Message());
        }

        [Fact]
        public void TakenMailsRewardsReachTheActorAndTheBoxClosesWhenEmpty()
        {
            Actor alice = NewActor("userA", "Alice");
            EnterAs("userA");
            // A new actor starts with the mail guide pending and two mails in the box.
            Assert.True(GlobalManager.main_actor.GetGuideController().IsNeedHandle("mail"));
            UIMailBox.ShowMailBox(true);
            Type("wait 0.5");
            Assert.Contains("MailBoxUI/UI/mail_list/1/title \"A token of honour\"", Type("ui"));
            Type("click MailBoxUI/UI/mail_list/0");
            Type("wait 0.5");
            string ui = Type("ui");
            Assert.Contains("MailUI/UI/title_text \"Welcome!\"", ui);
            // The opened mail is the one at row 0, and its money line shows 1000.
            Assert.Contains("/money_count/Value \" X 1000\"", ui);
            Type("click MailUI/UI/take");
            Type("wait 0.5");
            Assert.Equal(2000, props.GetInt("money"));
            Assert.Equal(150, props.GetInt("diamond"));
            // Taking moves money to 2000 and diamonds to 150, and removes the mail, so row 1 no
            // longer exists.
            Assert.DoesNotContain("MailBoxUI/UI/mail_list/1", Type("ui"));

            Type("click MailBoxUI/UI/mail_list/0");
            Type("wait 0.5");
            // The remaining mail is now at row 0; taking it gives honour, closes the empty box and
            // clears the mail guide.
            Type("click MailUI/UI/take");
            Type("wait 0.5");
            Assert.Equal(200, props.GetInt("honor"));
            Assert.False(UIMgr.instance.IsUIActive("MailBoxUI"));
            Assert.False(GlobalManager.main_actor.GetGuideController().IsNeedHandle("mail"));
            // The server actor keeps no mail after both are taken.
            lock (server.Store) { Assert.Empty(alice.Mails); }
        }

        [Fact]
        public void SpeakingInTheWorldRefusesEmptyWords()
        {
            NewActor("userA", "Alice");
            EnterAs("userA");
            UIChatPortable.Show();
            Type("wait 0.5");
            Type("click PortableChatUI/UI/chat");
            Type("wait 0.5");
            // Words made only of spaces are refused with a toast before anything is sent.
            Type("type ChatMainUI/UI/speak_area/words   ");
            Type("click ChatMainUI/UI/send");
            Assert.Equal("Please type something first.", Message());
            Type("type ChatMainUI/UI/speak_area/words Hello all");
            Type("click ChatMainUI/UI/send");
            Type("wait 0.5");

            string ui = Type("ui");
            Assert.Contains("ChatMainUI/UI/chat_list/0/words \"Hello all\"", ui);
            // After a send, the input and its shown text are both cleared.
            Assert.Contains("ChatMainUI/UI/speak_area/words \"\", input \"\"", ui);
            // Assert.Single also proves the spaces-only attempt stored no chat.
            lock (server.Store) { Assert.Equal("Hello all", (string)Assert.Single(server.Store.Chats)["words"]); }
            Type("wait 5");
            // After 5 seconds the small chat panel on the main screen shows the line with the
            // speaker's name in front.
            Assert.Contains("PortableChatUI/UI/Message/Label \"Alice: Hello all\"", Type("ui"));
        }

        [Fact]
        public void PrivateChatStartsFromAPlayersCard()
        {
            NewActor("userA", "Alice");
            NewActor("userB", "Bob");
            EnterAs("userA");
            // Speaks through the controller, so Bob's world list has Alice's line at row 0 to
            // click.
            GlobalManager.main_actor.GetChatController().SpeakWorld("Anyone there?");
            Type("wait 0.5");

            EnterAs("userB");
            UIMgr.instance.ShowUI("ChatMainUI");
            Type("wait 0.5");
            // Clicking a chat line opens the speaker's card, and its private chat button makes the
            // speaker the private target.
            Type("click ChatMainUI/UI/chat_list/0");
            Type("wait 0.5");
            Assert.Contains("ChatTargetUI/UI/name \"Alice\"", Type("ui"));
            Type("click ChatTargetUI/UI/private_chat");
            Type("wait 0.5");
            Assert.Contains("ChatMainUI/UI/private_target \"Alice\"", Type("ui"));
            Type("type ChatMainUI/UI/speak_area/words Hi Alice");
            Type("click ChatMainUI/UI/send");
            Type("wait 0.5");

            EnterAs("userA");
            UIMgr.instance.ShowUI("ChatMainUI");
            Type("wait 0.5");
            // The private category lists Bob's message once Alice enters again; it is read with no
            // wait after the click.
            Type("click ChatMainUI/UI/category/private");
            Assert.Contains("ChatMainUI/UI/chat_list/0/words \"Hi Alice\"", Type("ui"));
        }
    }
}
