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
            Boot();
            List<string> results = new List<string>();
            UIMgr.instance.ShowMessageBox("s_any_key", MessageBoxMode.OK_CANCEL, ps => results.Add(ps.GetString("btnIndex")));
            Type("wait 0.2");
            Assert.Contains("MessageBoxUI/UI/cancel button enabled", Type("ui"));
            Type("click MessageBoxUI/UI/cancel");

            UIMgr.instance.ShowOKCancelMessageBox("plain text", () => results.Add("ok"));
            Type("wait 0.2");
            Assert.Contains("\"plain text\"", Type("ui"));
            Type("click MessageBoxUI/UI/ok");

            Assert.Equal(new[] { "0", "ok" }, results);
            Assert.False(UIMgr.instance.IsUIActive("MessageBoxUI"));
        }

        [Fact]
        public void ShowUIFiresUiShowWithItsParameters()
        {
            Boot();
            Type("wait 0.1");
            string msg = null;
            UIMgr.instance.eventService.SetEventListener("ui_show.AutoHiddenMessageUI", null, e => msg = e.ps.GetString("msg"));
            UIMgr.instance.ShowMessage("hello");
            Type("wait 0.2");

            Assert.Equal("hello", msg);
            Assert.Contains("AutoHiddenMessageUI/UI/Label \"hello\"", Type("ui"));
            Type("wait 3.5");
            Assert.False(UIMgr.instance.IsUIActive("AutoHiddenMessageUI"));
        }
    }
}
