/*
 * These tests exercise client UI pieces after booting to the login screen, or after entering the
 * city as a new actor. They cover message box callbacks, the ui_show event that ShowUI fires,
 * close and back buttons, and XList cell placement. They also check nation bonuses written into
 * config in memory, and the main screen's resource bar after a logout and a new entry. Checks read
 * the screen dump from Type("ui") or ask UIMgr whether a screen is active, and WaitFor polls until
 * a condition holds.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class UITests : Game
    {
        [Fact]
        public void MessageBoxButtonsReachTheCallbackWithTheirIndex()
        {
            BootToLogin();
            List<string> results = new List<string>();
            // This callback gets the pressed button's index in its parameters, while the OK/Cancel
            // form below takes a callback with no arguments.
            UIMgr.instance.ShowMessageBox("s_any_key", MessageBoxMode.OK_CANCEL, ps => results.Add(ps.GetString("btnIndex")));
            Type("wait 0.2");
            Assert.Contains("MessageBoxUI/UI/cancel button enabled", Type("ui"));
            Type("click MessageBoxUI/UI/cancel");

            UIMgr.instance.ShowOKCancelMessageBox("plain text", () => results.Add("ok"));
            Type("wait 0.2");
            Assert.Contains("\"plain text\"", Type("ui"));
            Type("click MessageBoxUI/UI/ok");

            // The cancel button reports index "0", and both callbacks run in click order.
            Assert.Equal(new[] { "0", "ok" }, results);
            Assert.False(UIMgr.instance.IsUIActive("MessageBoxUI"));
        }

        [Fact]
        public void ShowUIFiresUiShowWithItsParameters()
        {
            BootToLogin();
            Type("wait 0.1");
            string msg = null;
            // The listener must be set before ShowMessage, because the event fires while the
            // screen is shown.
            UIMgr.instance.eventService.SetEventListener("ui_show.AutoHiddenMessageUI", null, e => msg = e.ps.GetString("msg"));
            UIMgr.instance.ShowMessage("hello");
            Type("wait 0.2");

            Assert.Equal("hello", msg);
            Assert.Contains("AutoHiddenMessageUI/UI/Label \"hello\"", Type("ui"));
            // The message screen hides itself within 3.5 seconds.
            Type("wait 3.5");
            Assert.False(UIMgr.instance.IsUIActive("AutoHiddenMessageUI"));
        }
    
        [Fact]
        public void CloseButtonOfAWindowClosesIt()
        {
            BootToLogin();
            UIMgr.instance.ShowUI("RegisterUI");
            Type("wait 0.2");
            Assert.True(UIMgr.instance.IsUIActive("RegisterUI"));

            Type("click RegisterUI/UI/Close");
            // Closing takes effect at once, so no wait is needed before the check.
            Assert.False(UIMgr.instance.IsUIActive("RegisterUI"));
        }

        [Fact]
        public void XListLaysOutClonesOfItsTemplateInColumns()
        {
            BootToLogin();
            GameObject root = new GameObject("list");
            root.AddComponent<UIWidget>();
            XList list = root.AddComponent<XList>();
            GameObject template = new GameObject("item");
            UIWidget cell = template.AddComponent<UIWidget>();
            cell.width = 100;
            cell.height = 50;
            // The template is inactive, and XList clones it into the cells it names "0", "1" and
            // so on.
            template.SetActive(false);
            list.m_element = template;
            list.m_columns = 2;
            list.x_padding = 10;
            list.y_padding = 5;

            // With 2 columns, cell 2 starts a second row under cell 0.
            list.Resize(3);
            Type("wait 0.1");

            Assert.Equal(new[] { "0", "1", "2" }, new[] { list.transform.Find("0").name, list.transform.Find("1").name, list.transform.Find("2").name });
            Vector3 first = list.transform.Find("0").localPosition;
            // The column step is width plus x padding, 100 + 10 = 110, checked to 3 decimal
            // places.
            Assert.Equal(110f, list.transform.Find("1").localPosition.x - first.x, 3);
            Assert.Equal(first.x, list.transform.Find("2").localPosition.x, 3);
            // The row step goes down by height plus y padding: -(50 + 5) = -55.
            Assert.Equal(-55f, list.transform.Find("2").localPosition.y - first.y, 3);
        }
    
        [Fact]
        public void ClosingAFullScreenUIGoesBackToTheMainScreen()
        {
            EnterCityAs("back_nav_user", "Walker");
            Type("click MainUI/UI/Friend");
            // The friend screen is full screen, so it hides the main screen while it is open.
            WaitFor(() => UIMgr.instance.IsUIActive("FriendMainUI"));
            Type("wait 0.2");
            Assert.False(UIMgr.instance.IsUIActive("MainUI"));

            // Back closes the full-screen UI and shows the main screen again.
            Type("click SystemBar/UI/Back");
            WaitFor(() => UIMgr.instance.IsUIActive("MainUI"));
            Assert.False(UIMgr.instance.IsUIActive("FriendMainUI"));
        }

        [Fact]
        public void TheNationButtonShowsTheNationsLevelPowerAndTheBonusesOfItsLevel()
        {
            EnterCityAs("nation_user", "Citizen", a => a.Props["guide"] = System.Text.Json.Nodes.JsonNode.Parse("{\"first_level\": true}"));
            JsonTree level1 = ConfigManager.GetConfig("nation_grow", "1");
            string[] bonuses = { "stamina", "energy", "money", "nobility_honor", "nobility_money" };
            // Writes bonuses 0.01 to 0.05 into level 1 of nation_grow in memory; for i = 0, 1 /
            // 100 = 0.01 shows as "+1%".
            for (int i = 0; i < bonuses.Length; ++i) level1.SetFloat(bonuses[i], (i + 1) / 100f);

            Type("click MainUI/UI/nation");
            WaitFor(() => UIMgr.instance.IsUIActive("NationDetailUI"));
            Type("wait 0.5");
            string ui = Type("ui");
            Assert.Contains("NationDetailUI/UI/Name \"Kingdom of Dawn\"", ui);
            Assert.Contains("NationDetailUI/UI/Level \"Lv.1\"", ui);
            Assert.Contains("NationDetailUI/UI/Power \"1\"", ui);
            Assert.Contains("NationDetailUI/UI/StaminaAdd \"+1%\"", ui);
            Assert.Contains("NationDetailUI/UI/EnergyAdd \"+2%\"", ui);
            Assert.Contains("NationDetailUI/UI/MoneyAdd \"+3%\"", ui);
            Assert.Contains("NationDetailUI/UI/NobilityHonorAdd \"+4%\"", ui);
            Assert.Contains("NationDetailUI/UI/NobilityMoneyAdd \"+5%\"", ui);
            Type("click NationDetailUI/UI/Close");
            Type("wait 0.5");
            Assert.False(UIMgr.instance.IsUIActive("NationDetailUI"));
        }

        // the main screen is shown again, not started again, after a logout and a new entry: its resource bar follows
        // the new main actor
        [Fact]
        public void TheMainScreensResourceBarFollowsTheActorOfANewEntry()
        {
            EnterCityAs("bar_user", "Buyer", a => a.Props["guide"] = System.Text.Json.Nodes.JsonNode.Parse("{\"first_level\": true}"));
            Type("wait 1");
            // Logs out and enters the same account again, so the main screen is shown again
            // instead of being built anew.
            LogOut();
            Type("wait 0.5");
            Type("click PlatformLoginUI/UI/enter_game");
            WaitFor(() => UIMgr.instance.IsUIActive("MainUI") && GlobalManager.instance.currentState.name == "City");

            Type("click MainUI/UI/ResourceBar/add_stamina");
            WaitFor(() => UIMgr.instance.IsUIActive("MessageBoxUI"));
            Type("wait 0.5");
            Type("click MessageBoxUI/UI/ok");
            // The purchase through the bar's stamina button must show in the bar, with stamina at
            // 120 and diamonds at 80.
            WaitFor(() => Type("ui").Contains("MainUI/UI/ResourceBar/stamina \"120\""));
            Assert.Contains("MainUI/UI/ResourceBar/diamond \"80\"", Type("ui"));
        }
    }
}
