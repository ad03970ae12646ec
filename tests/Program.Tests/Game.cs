using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    // The engine stand-in is one process-wide world: each test starts from a cleared one, with a fresh game server
    // stand-in at the address Resources/server.json names.
    public abstract class Game : IDisposable
    {
        protected readonly GameServer.Server server = new GameServer.Server();

        protected Game()
        {
            PlayerLoop.Reset();
            // the flow texts kept for reuse belonged to the world just cleared
            ((System.Collections.IDictionary)typeof(FlowTextController).GetField("s_freeCache",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "program-tests");
            Directory.CreateDirectory(Application.persistentDataPath);
            PlayerPrefs.DeleteAll();
            server.Start(GameServer.Server.DefaultUrl);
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
    }
}
