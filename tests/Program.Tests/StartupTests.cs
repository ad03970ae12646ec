/*
 * These tests boot the client against the local server and check four things. The update download
 * must finish and reach the login screen. A stopped server must show a network error, with a retry
 * working once the server is back. An asset mapped to a bundle the server lacks must end in error.
 * Config tables and rows are looked up directly.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class StartupTests : Game
    {
        [Fact]
        public void StartDownloadsTheUpdateAndReachesTheLoginScreen()
        {
            BootToLogin();

            Assert.NotNull(AssetBundleManager.instance.GetAssetBundle("script"));
            Assert.True(AssetBundleManager.instance.GetAssetBundle("script").isLoadOver);
            string screen = Type("ui");
            Assert.Contains("PlatformLoginUI/UI/enter_game button enabled", screen);
            Assert.Contains("PlatformLoginUI/UI/core_version \"0.11.0\"", screen);
            Assert.DoesNotContain("UpdateUI", screen);
        }

        [Fact]
        public void FailedUpdateDownloadShowsTheNetworkErrorAndRetries()
        {
            // With the server stopped before boot, the update download fails and the client stays
            // in the Update state.
            server.Stop();
            Boot();
            Type("wait 1");
            Assert.Contains("MessageBoxUI/UI/msg \"Network error:", Type("ui"));
            Assert.Equal("Update", GlobalManager.instance.currentState.name);

            // Restarts the server before the OK click, so the retry the OK starts can succeed and
            // move on to the login state.
            server.Start(ServerUrl);
            Type("click MessageBoxUI/UI/ok");
            Type("wait 2");
            Assert.Equal("UserPlatformLogin", GlobalManager.instance.currentState.name);
        }

        // An asset whose bundle the server lacks ends in error, as its bundle does, and is then not loaded from it.
        [Fact]
        public void AnAssetOfABundleThatFailsToDownloadEndsInError()
        {
            BootToLogin();
            // Registers a bundle whose zip the server does not have, with no dependencies.
            ResourceManager.bundleVersions.SetJsonString("lost", "{\"file\": \"lost.zip\", \"deps_bundle\": []}");
            ((JsonTree)typeof(ResourceManager).GetField("m_bundleIndex", BindingFlags.NonPublic | BindingFlags.Static)
                .GetValue(null)).SetString("lost_asset", "lost");

            WaitForLoadAsset<TextAsset> w = new WaitForLoadAsset<TextAsset>("lost_asset");
            ResourceManager.ScheduleWaitForRequest(w);
            // Waits at most 5 for the load to finish, whichever way it ends.
            WaitFor(() => w.isLoadOver, 5);
            Assert.Equal(IWaitForLoad.STATE.ERROR, w.state);
            Assert.Null(w.GetObject());
            // Once the load has failed, a direct load of the asset returns null too.
            Assert.Null(ResourceManager.Load<TextAsset>("lost_asset"));
        }

        [Fact]
        public void ConfigLooksUpTablesAndRows()
        {
            Assert.Equal("1", ConfigManager.GetConfig("tip_category", 1).GetString("t_type"));
            Assert.Equal("lbl_default", ConfigManager.GetConfig("css", "default").GetString("lbl_style"));
            // A missing row and a missing table each return null instead of throwing.
            Assert.Null(ConfigManager.GetConfig("css", "no_such_row"));
            Assert.Null(ConfigManager.GetConfig("no_such_table"));
        }
    }
}
