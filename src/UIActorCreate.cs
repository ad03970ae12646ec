/*
 * Character creation screen. It reads the mainland and nation picked earlier from PlayerPrefs when
 * shown, and uses the nation's name in the envoy greeting. The create button sends the typed name,
 * both ids and the account's user id and platform id to "/userMgr/newRole", then enters the world
 * with the returned actor data. A second button asks the server for a random name in the current
 * locale.
 */
using UnityEngine;
using System;

public class UIActorCreate : XUI {
    /// <summary>
    /// Both ids are loaded in OnShow and read when create is clicked, so they reflect the most
    /// recent show.
    /// </summary>
    private string m_mainlandID;
    private string m_nationID;

    private UIActorCreate() {
        uiType = XUI.UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart() {
        base.OnStart();

        try {
            NGUIEx.SetListener(xButton("create"), delegate() {
                JsonTree acc = GlobalManager.instance.userInfo;
                string name = xWidget<UIInput>("name").value;
                JsonTree req1 = JsonTree.Create(
                    "name", name,
                    "mainland_id", m_mainlandID,
                    "nation_id", m_nationID,
                    "userID", acc.GetString("userID"),
                    "login_platform_id", acc.GetString("login_platform_id")
                );

                // An empty name stops the click with a message, and no request is sent.
                if (string.IsNullOrEmpty(name)) {
                    UIMgr.instance.ShowMessage("s_actor_name_can_not_empty");
                    return;
                }

                GlobalManager.requestMgr.Request("/userMgr/newRole", req1, delegate(string url1, JsonTree req2, string error, JsonTree actorData) {
                    // 在全局对象上运行：切换场景时本界面会被关闭
                    GlobalManager.instance.StartCoroutine(CityMgr.instance.EnterWorldAsync(actorData, JsonTree.Create(
                        "reset", false,
                        "new_actor", true
                    )));
                }, true, false);
            });

            NGUIEx.SetListener(xButton("getRandomName"), delegate(){
                JsonTree req = JsonTree.Create(
                    "locale", LocalizationMgr.language
                );

                GlobalManager.requestMgr.Request("/userMgr/getRandomActorName", req, delegate(string url, JsonTree req2, string error, JsonTree data){
                    // The reply can come after the screen has closed, so the name is filled in
                    // only while this view is still active.
                    if (this.IsActive()) {
                        this.xWidget<UIInput>("name").value = data.GetString("name");
                    }
                }, true, false);
            });
        }catch(Exception e){
            GlobalManager.LogException(e);
        }
    }

    protected override void OnShow(XEvent e) {
        base.OnShow(e);

        m_mainlandID = PlayerPrefs.GetString("mainland_id");
        m_nationID = PlayerPrefs.GetString("nation_id");

        // 使者的话按这次选的国家
        JsonTree nation = NationMgr.instance.GetNationData(m_nationID);
        string nationName = Localization.Get(nation.GetString("name"));
        xLabel("envoyWords").text = string.Format(Localization.Get("s_newbie_guide_word_1"), nationName, nationName);
    }
}
