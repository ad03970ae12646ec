/*
 * Registration form that needs both a username and a password and then passes them to SYLoginMgr
 * with the "sy" tag. The username is checked first, so when both fields are empty only the
 * username message shows. Show opens it as "RegisterUI".
 */
using UnityEngine;
using System;

public class UIQuavenorRegister : XUI {
    private UIQuavenorRegister() {
        modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart() {
        base.OnStart();

        try {
            NGUIEx.SetListener(xButton("register"), delegate () {
                string username = xWidget<UIInput>("username").value;
                string password = xWidget<UIInput>("password").value;
                if (string.IsNullOrEmpty(username)) {
                    UIMgr.instance.ShowMessage("s_username_can_not_empty");
                    return;
                }

                if (string.IsNullOrEmpty(password)) {
                    UIMgr.instance.ShowMessage("s_password_can_not_empty");
                    return;
                }
                // Only called once both fields are non-empty.
                SYLoginMgr.instance.SYRequestRegister(username, password, "sy");
            });
        }
        catch (Exception e) {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnShow(XEvent e) {
        base.OnShow(e);
        UpdateUI();
    }

    private void UpdateUI() {
        try {
        }
        catch (Exception e) {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// Opens the view by its UI name, "RegisterUI".
    /// </summary>
    public static void Show() {
        UIMgr.instance.ShowUI("RegisterUI");
    }
}
