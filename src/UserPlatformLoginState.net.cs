/*
 * The login state. Start destroys any existing main actor, cancels the running guide, closes its
 * dialogs and shows the platform login UI, which calls EnterGame. __EnterGame logs in through the
 * current platform adapter and sends enterWorld with the result. It then starts the global data,
 * stores the session and node ids, and routes by uid: an empty uid leads to actor creation, and
 * any other uid enters the city.
 */
using UnityEngine;
using System.Collections;

public class UserPlatformLoginState : GameState
{
    public UserPlatformLoginState(string name, XSmartBehaviour owner)
    : base(name, owner)
    {
    }

    // implements
    public override void Start(JsonTree cfg)
    {
		base.Start(cfg);

		if (GlobalManager.main_actor)
		{
			UnityEngine.Object.Destroy(GlobalManager.main_actor);
		}
		// 退出登录：进行中的新手引导取消（不算完成，进入后从它的触发重新开始），关掉它的界面
		GlobalManager.instance.guideMgr.CancelGuide();
		foreach (string guideUI in new[] { "GuideDialogUI", "HeroDialogUI", "GuideClickUI" })
		{
			UIMgr.instance.SystemCloseUI(guideUI);
		}
        UIPlatformLogin.Show(this);
    }

    public void EnterGame()
    {
        m_owner.StartCoroutine(__EnterGame());
    }

    private IEnumerator __EnterGame()
    {
        // platform login
        var w = m_owner.StartCoroutine<JsonTree>(UserPlatformMgr.instance.currentLoginAdapter.StartLogin(JsonTree.Create()));
        yield return w.coroutine;
        JsonTree res = w.Value;
        string error = res.GetString("error");
        if (error != "ok")
        {
            // On a failure, Start(null) is called again to return to a fresh login screen before
            // the error is shown.
            Start(null);
            UIMgr.instance.ShowMessage(error);
            yield break;
        }
		// The channel id is added before res is stored as userInfo and sent with enterWorld.
		res.SetString("login_platform_id", UserPlatformMgr.instance.curLoginChannelID);
        // user login
        GlobalManager.instance.userInfo = res;
		var w_enter = m_owner.StartCoroutine <ReqResult > (GlobalManager.requestMgr.RequestAsync("userMgr/enterWorld", res, true));
		yield return w_enter.coroutine;
		ReqResult enterResult = w_enter.Value;
		if (enterResult.error != "ok")
		{
			Start(null);
			UIMgr.instance.ShowMessage(enterResult.error);
			yield break;
		}

		// global data manager
		var wait = m_owner.StartCoroutine(GlobalDataMgr.instance.GlobalDataStartUp());
        // Global data startup has finished before the world info is read and the next state is
        // chosen.
        yield return wait;

        JsonTree actorData = enterResult.res;

        // world info
        string session_id = actorData.GetString("session_id");
        string uid = actorData.GetString("uid");
        string node_id = actorData.GetString("node_id");
        GlobalManager.instance.globalProperties.SetString("session_id", session_id, false);
        GlobalManager.instance.globalProperties.SetString("node_id", node_id, false);

        if (uid == string.Empty)
        {
            // create actor
            bool isShowNewbieCombat = PlayerPrefs.GetString("play_newbie_combat") == "play";
            if (isShowNewbieCombat)
            {
                UIMgr.instance.ShowOKCancelMessageBox(Localization.Get("s_is_skip_newbie_combat"), () =>
                {
                    GlobalManager.instance.GotoState("newbieGuide", new JsonTree());
                }, () =>
                {
                    GlobalManager.instance.GotoState("historical_background");
                });
            }
            else
            {
                GlobalManager.instance.GotoState("historical_background");
            }
        }
        else
        {
            // city
            m_owner.StartCoroutine(CityMgr.instance.EnterWorldAsync(actorData, new JsonTree()));
        }
    }
}
