/*
 * Boots the game through the Game base class, drives it with typed commands such as "wait" and
 * "quit", and checks the core services. The checks cover the global manager and its roots, the
 * event controller's dispatch and cleanup, the DES request envelope, the server clock and delayed
 * calls. Time moves only through "wait", so each check that depends on frames or seconds comes
 * after one.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class CoreTests : Game
    {
        [Fact]
        public void StartCreatesGlobalManagerWithItsRootsAndRunsUntilQuit()
        {
            // Half a second of the loop lets the boot object finish starting before its statics
            // are read.
            GameObject boot = Boot();
            Type("wait 0.5");

            Assert.Same(boot.GetComponent<GlobalManager>(), GlobalManager.instance);
            // Unity objects convert to bool as true only while they exist and are not destroyed,
            // so this checks all three roots at once.
            Assert.True(GlobalManager.pool_node && GlobalManager.hudRoot && GlobalManager.sceneRoot);
            Assert.NotNull(GlobalManager.instance.eventService);
            Assert.True(EmptyObjectPool.instance.pool_node);
            Assert.False(PlayerLoop.isQuitting);
            Type("quit");
            Assert.True(PlayerLoop.isQuitting);
        }

        [Fact]
        public void EventFiresEveryPrefixAndHonoursRemoveAndReplace()
        {
            Boot();
            EventController events = GlobalManager.instance.eventService;
            List<string> heard = new List<string>();
            CsCallbackFunc a = e => heard.Add("a");
            CsCallbackFunc ab = e => heard.Add("a.b");
            CsCallbackFunc abc = e => heard.Add("a.b.c:" + e.ps.GetInt("n"));
            events.SetEventListener("a", null, a);
            events.SetEventListener("a.b", null, ab);
            events.SetEventListener("a.b.c", null, abc);
            // The second registration of the same callback must not add a second call: the
            // expected list has "a.b.c:3" only once.
            events.SetEventListener("a.b.c", null, abc);

            // Firing "a.b.c" reaches the listeners of each prefix in turn, "a" then "a.b" then
            // "a.b.c", and each gets the same parameters.
            events.FireEvent("a.b.c", JsonTree.Create("n", 3));
            Assert.Equal(new[] { "a", "a.b", "a.b.c:3" }, heard);

            heard.Clear();
            events.RemoveEventListener("a.b", null, ab);
            // Firing "a.b" reaches only "a" here: the removed "a.b" listener is gone, and the
            // longer name "a.b.c" is not reached from its prefix.
            events.FireEvent("a.b", JsonTree.Empty);
            Assert.Equal(new[] { "a" }, heard);
        }

        [Fact]
        public void ListenerOfADestroyedBehaviourIsDropped()
        {
            Boot();
            EventController events = GlobalManager.instance.eventService;
            GameObject owner = new GameObject("owner");
            EventController listener = owner.AddComponent<EventController>();
            int calls = 0;
            // The listener is tied to a component on owner, so its lifetime follows that game
            // object.
            events.SetEventListener("tick", listener, e => calls++);
            events.FireEvent("tick", JsonTree.Empty);
            Object.Destroy(owner);
            // Unity destroys objects at the end of the frame, so the loop runs before the second
            // fire.
            Type("wait 0.1");
            events.FireEvent("tick", JsonTree.Empty);

            Assert.Equal(1, calls);
            // The handler was called once and its entry is gone, so the destroyed owner's listener
            // was removed, not just skipped.
            Assert.Equal(0, events.GetEventHandlerCount("tick", listener, true));
        }

        [Fact]
        public void DesEnvelopeRoundTripsTheRequestText()
        {
            string body = JsonTree.Create("session_id", "s1", "name", "勇者").ToString();
            // The body carries a non-ASCII name, so the round trip also checks that the text
            // encoding survives.
            string cipher = XUtil.DesCipher(body, "XXXXXXXX", "XXXXXXXX");

            Assert.NotEqual(body, cipher);
            Assert.Equal(body, XUtil.DesDecipher(cipher, "XXXXXXXX", "XXXXXXXX"));
        }

        // The server time the lottery, arena, task and activity callers read is the main actor's, as a sync sets it;
        // before there is a main actor, the local clock.
        [Fact]
        public void ServerTimeFollowsTheMainActorsSync()
        {
            // No actor has entered yet, so the server time is within a second of the local clock.
            Assert.InRange((GlobalManager.serverTime - System.DateTime.Now).TotalSeconds, -1, 1);
            EnterCityAs("clock", "clock");
            GlobalManager.main_actor.GetPropertyCDController().SyncServerTime(System.DateTime.Now.AddHours(2));
            Assert.InRange((GlobalManager.serverTime - System.DateTime.Now.AddHours(2)).TotalSeconds, -1, 1);
        }

        /// <summary>
        /// Records the frame number at which each queued callback runs, so the test can tell the
        /// next-frame call from the timed one.
        /// </summary>
        class Delayed : XSmartBehaviour
        {
            public readonly List<string> calls = new List<string>();
            public void After(float seconds) { DelayCall(seconds, e => calls.Add("delay@" + Time.frameCount)); }
        }

        [Fact]
        public void DelayCallAndNextFrameRunThroughThePlayerLoop()
        {
            Delayed d = new GameObject("d").AddComponent<Delayed>();
            Type("wait 0.1");
            // The frame is read after the wait so the next-frame callback can be checked against
            // exactly frame + 1.
            int frame = Time.frameCount;
            d.After(1f);
            d.NextFrame(e => d.calls.Add("next@" + Time.frameCount));

            Type("wait 0.5");
            // After 0.5 seconds only the next-frame call has run; the one-second delay has not.
            Assert.Equal(new[] { "next@" + (frame + 1) }, d.calls);
            Type("wait 0.6");
            // After 1.1 seconds in all, the delayed call has run as the second entry.
            Assert.Equal(2, d.calls.Count);
            Assert.StartsWith("delay@", d.calls[1]);
        }
    }
}
