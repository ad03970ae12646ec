/*
 * Modal player profile with two tabs. The "account" tab shows the actor's name, level, nobility,
 * id, nation, experience and max hero level. Any other tab shows settings: a sound switch and, for
 * testers only, an entry to the test UI. The switch-account and exit-game buttons appear only when
 * server config allows them, and both close this view before starting their coroutine on the
 * global object.
 */
using UnityEngine;
using System;

public class UIActorDetail : XUI {
    UnityEngine.GameObject m_master;
    UIToggleEx m_category;

    NationController m_nationCtrl;

    private UIActorDetail() {
        modal = XUI.MODAL_TYPE.MODAL;
    }

    protected override void OnStart() {
        try{
            base.OnStart();
            m_category = xWidget<UIToggleEx>("category");
            // Every tab other than "account" is treated as the settings tab.
            m_category.SetListener(delegate() {
                if (m_category.currentTab.name == "account") {
                    UpdateActorInfo();
                } else {
                    UpdateSettingInfo();
                }
            });

            UnityEngine.GameObject switch_account = xSubObject("switch_account");
            // Both flags default to true, so the buttons are shown unless server config turns them
            // off.
            if (ResourceManager.serverConfig.GetBool("show_switch_account_ui", true)) {
                switch_account.SetActive(true);
                NGUIEx.SetListener(xButton("switch_account"), delegate() {
                    CloseUI();
                    GlobalManager.instance.StartCoroutine(UserPlatformMgr.instance.StartLogout());
                });
            }else{
                switch_account.SetActive(false);
            }

            UnityEngine.GameObject exit_game = xSubObject("exit_game");
            if (ResourceManager.serverConfig.GetBool("show_exit_game_ui", true)) {
                exit_game.SetActive(true);
                NGUIEx.SetListener(xButton("exit_game"), delegate {
                    CloseUI();
                    GlobalManager.instance.StartCoroutine(UserPlatformMgr.instance.StartExitGame());
                });
            } else {
                exit_game.SetActive(false);
            }
        }catch(Exception e){
            GlobalManager.LogException(e);
        }
    }

    protected override void OnShow(XEvent e) {
        base.OnShow(e);
        // The actor and nation controller are cached before the tab is set, because the update
        // methods read them.
        m_master = GlobalManager.main_actor;
        m_nationCtrl = m_master.GetNationCotroller();

        // The view always opens on the account tab.
        m_category.SetTab("account");
    }

    private void UpdateActorInfo() {
        try {
            PropController pc = m_master.GetPropController();
            xLabel("name").text = pc.GetString("name");
            xLabel("team_level").text = pc.GetString("level");

            // The nobility icon comes from the main actor controller, while the nobility name
            // comes from the arena controller.
            NGUIEx.SetSpriteName(xWidget<UISprite>("icon_nobility"), m_master.GetMainActorController().nobiltiy.GetString("icon"));
            NGUIEx.SetTextKey(xLabel("nobility_name"), m_master.GetArenaController().nobility.GetString("name"));
            xLabel("id").text = pc.GetString("id");
            xLabel("nation").text = m_nationCtrl.nationName;

            int exp = pc.GetInt("exp");
            int need_exp = pc.GetInt("need_exp");
            xLabel("exp").text = exp + "/" + need_exp;
            // The fill is the fraction of experience needed: exp 30 with need_exp 120 shows
            // "30/120" and a 0.25 slider.
            xWidget<UISlider>("exp_progress").value = (float)exp / (float)need_exp;

            xLabel("max_hero_level").text = pc.GetString("max_hero_level");
        }catch(Exception e){
            GlobalManager.LogException(e);
        }
    }

    private void UpdateSettingInfo() {
        try{
            XCheckBox cb = xWidget<XCheckBox>("sound_toggle");
            // The checkbox starts from the stored setting, and each toggle writes straight back to
            // SettingMgr.sound_on.
            cb.SetCheck(SettingMgr.sound_on);
            cb.SetListener(delegate(bool on) {
                SettingMgr.sound_on = on;
            });

            // 是否显示测试帐号
            UnityEngine.GameObject test = xSubObject("test");
            // The test entry is shown only when the actor's "is_tester" flag is set.
            if (GlobalManager.main_actor.GetPropController().GetBool("is_tester")) {
                test.SetActive(true);
                NGUIEx.SetListener(test, delegate(){
                    // The test UI is opened before this view closes.
                    UITest.Show();
                    CloseUI();
                });
            } else {
                test.SetActive(false);
            }
        }catch(Exception e){
            GlobalManager.LogException(e);
        }
    }
}
