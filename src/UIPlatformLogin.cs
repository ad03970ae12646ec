/*
 * Login screen opened through Show with a UserPlatformLoginState. OnShow stores that state, and
 * both buttons bound in OnStart hand control back to it through EnterGame, so they depend on
 * OnShow having run. Switching account first runs the current login adapter's logout coroutine to
 * the end.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class UIPlatformLogin : XUI
{
    private UpdateState m_updateState = null;
    private UserPlatformLoginState m_state = null;

    private UILabel m_copyright = null;

	private UIPlatformLogin()
    {
		uiType = UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart()
    {
        base.OnStart();

        m_copyright = xLabel("copyright");
        xButton("enter_game").SetListener(()=>{
            m_state.EnterGame();
        });

        xButton("switch_account").SetListener(() => {
            GlobalManager.instance.StartCoroutine(SwitchAccount());
        });
    }


    IEnumerator SwitchAccount()
    {
        ILoginAdapter adapter = UserPlatformMgr.instance.currentLoginAdapter;
        // With no current adapter, the coroutine ends without calling EnterGame.
        if (adapter != null)
        {
            yield return StartCoroutine(adapter.StartLogout());
            m_state.EnterGame();
        }

        yield break;
    }

    protected override void OnShow(XEvent xe)
    {
        try
        {
            base.OnShow(xe);

            m_state = xe.ps.GetObject("state") as UserPlatformLoginState;
            
            // 显示版本号
            xLabel("core_version").text = VersionNo.core_version_string;
            GameObject logo = GameObjectEx.FindSubObjectRecursive(gameObject, "logo");
            UITweenSequence seq = logo.CheckAddComponent<UITweenSequence>();
            // The logo starts at double size, and the sequence shrinks it back to normal over 0.3
            // s before playing the logo effect.
            logo.transform.localScale = Vector3.one * 2;
            seq.Clear();
            seq.AddTweener(JsonTree.Create(
                "type", "scale",
                "duration", 0.3f,
                "scale", Vector3.one
            ));
            seq.SetOnFinished(() => {
                logo.GetComponent<XLogo>().ShowFx();
            });
            seq.Begin();
            

            // The switch account button is shown unless the server config sets
            // show_switch_account_ui to false; a missing key counts as true.
            if (ResourceManager.serverConfig.GetBool("show_switch_account_ui", true))
            {
                xSubObject("switch_account").SetActive(true);
            }
            else
            {
                xSubObject("switch_account").SetActive(false);
            }
        }
        catch(Exception e)
        {
            GlobalManager.LogException(e);
        }
    }


    public static void Show(UserPlatformLoginState state)
    {
        UIMgr.instance.ShowUI("PlatformLoginUI", JsonTree.Create("state", state));
    }
}
