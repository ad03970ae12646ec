using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    // The engine stand-in is one process-wide world: each test starts from a cleared one, with a fresh game server
    // stand-in at the address Resources/server.json names. The test run points that setting at a free port of this
    // machine, so runs side by side don't meet.
    public abstract class Game : IDisposable
    {
        protected static readonly string ServerUrl = PointSettingsAtAFreePort();

        protected readonly GameServer.Server server = new GameServer.Server();

        static string PointSettingsAtAFreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "server.json");
            JsonNode settings = JsonNode.Parse(File.ReadAllText(file));
            settings["server_url"] = url;
            settings["down_url"] = url + "down";
            File.WriteAllText(file, settings.ToJsonString());
            return url;
        }

        protected Game()
        {
            PlayerLoop.Reset();
            // the flow texts kept for reuse belonged to the world just cleared
            ((System.Collections.IDictionary)typeof(FlowTextController).GetField("s_freeCache",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "program-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(Application.persistentDataPath);
            PlayerPrefs.DeleteAll();
            server.Start(ServerUrl);
        }

        public void Dispose()
        {
            server.Stop();
        }

        protected static GameObject Boot() { return global::Boot.Start(); }

        // The start as a player sees it: update check and download, then the login screen.
        protected static void BootToLogin()
        {
            Boot();
            for (int i = 0; i < 100 && (GlobalManager.instance.currentState == null || GlobalManager.instance.currentState.name != "UserPlatformLogin"); ++i)
            {
                Type("wait 0.1");
            }
            Assert.Equal("UserPlatformLogin", GlobalManager.instance.currentState.name);
        }

        protected static string Type(string line) { return PlayerLoop.Execute(line); }

        // runs the game until cond holds (at most maxSeconds of game time)
        protected static void WaitFor(Func<bool> cond, float maxSeconds = 30f)
        {
            for (float t = 0; t < maxSeconds && !cond(); t += 0.1f)
            {
                Type("wait 0.1");
            }
            Assert.True(cond(), "timed out; screen:\n" + Type("ui"));
        }

        // runs the game until the screen shows text
        protected static void WaitForText(string text, float maxSeconds = 30f)
        {
            WaitFor(() => Type("ui").Contains(text), maxSeconds);
        }

        // The actor detail's settings, switch_account: back on the login screen.
        protected static void LogOut()
        {
            Type("click MainUI/UI/portrait_area");
            WaitFor(() => UIMgr.instance.IsUIActive("ActorDetailUI"));
            Type("wait 0.5");
            Type("click ActorDetailUI/UI/category/setting");
            Type("click ActorDetailUI/UI/switch_account");
            WaitFor(() => UIMgr.instance.IsUIActive("PlatformLoginUI"));
        }

        // An account with an actor on the server (changed by setup first), signed in through the login screen, in the
        // city on the main screen.
        protected GameServer.Actor EnterCityAs(string userId, string name, Action<GameServer.Actor> setup = null)
        {
            GameServer.Actor actor;
            lock (server.Store)
            {
                actor = server.Store.NewActor(server.Store.Login("quavenor", userId), name, "1", "1");
                if (setup != null) setup(actor);
            }
            PlayerPrefs.SetString("sy_local_user_id", userId);
            BootToLogin();
            Type("click PlatformLoginUI/UI/enter_game");
            WaitFor(() => UIMgr.instance.IsUIActive("MainUI") && GlobalManager.instance.currentState.name == "City");
            return actor;
        }
    }
}
