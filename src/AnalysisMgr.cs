/*
 * Forwards game events to TalkingData analytics. Awake stores the static instance, and OnStart
 * opens a session with the platform taken from the server config and waits for the
 * main_player_create event. That event binds the account to the main actor's uid, nation and
 * level. Pausing ends the session and resuming restarts it. The remaining methods pass charge,
 * reward and mission events straight through.
 */
using UnityEngine;

public class AnalysisMgr : XSmartBehaviour {
    /// <summary>
    /// Null until Awake runs, so calls to instance before then get null.
    /// </summary>
    private static AnalysisMgr _inst;
    private TDGAAccount m_account;
    private void Awake()
    {
        _inst = this;
    }

    public static AnalysisMgr instance
    {
        get
        {
            return _inst;
        }
    }
    // Use this for initialization
    protected override void OnStart()
    {
        Debug.Log("init talking data");

        // The session platform comes from the server config's login_platform value, so
        // ResourceManager.serverConfig must be loaded before OnStart.
        TalkingDataGA.OnStart("YOUR_TALKINGDATA_APP_ID", ResourceManager.serverConfig.GetString("login_platform"));
        GlobalManager.instance.eventService.SetEventListener("main_player_create", this, (e) =>
        {
            OnActorLogin();
        });
    }

    public void OnActorLogin()
    {

        Debug.Log("main player login");
        var mainCtrl = GlobalManager.main_actor.GetMainActorController();
        m_account = TDGAAccount.SetAccount(mainCtrl.uid);
        m_account.SetGameServer(mainCtrl.nation_name);
        m_account.SetLevel(mainCtrl.level);

    }

    private void OnApplicationPause(bool pause)
    {
        if(pause)
        {
            TalkingDataGA.OnEnd();
        }
        else
        {
            // Resume restarts the session only once the server config exists, so a pause before
            // loading leaves the session closed.
            if(ResourceManager.serverConfig != null)
            {
                TalkingDataGA.OnStart("YOUR_TALKINGDATA_APP_ID", ResourceManager.serverConfig.GetString("login_platform"));
            }
        }
    }
    
    private void OnDestroy()
    {
        TalkingDataGA.OnEnd();
    }

    public void OnLevelChange(int level)
    {
        // m_account is set only by OnActorLogin, so level changes reported before the main player
        // exists are dropped.
        if (m_account != null)
        {
            m_account.SetLevel(level);
        }
    }
    public void OnChargeRequest(JsonTree req)
    {
        // The charge request is tagged with the client order id and the current pay channel;
        // OnChargeSuccess must later send the same c_order_id to close it.
        TDGAVirtualCurrency.OnChargeRequest(req.GetString("c_order_id"), req.GetString("recharge_id"), 
            req.GetFloat("price"), req.GetString("currency_type"), req.GetFloat("diamond"), UserPlatformMgr.instance.curPayChannelID);
    }

	public void OnChargeSuccess(JsonTree req)
    {
        TDGAVirtualCurrency.OnChargeSuccess(req.GetString("c_order_id"));
    }

    public void OnRewardDiamond(int count, string reason)
    {
        TDGAVirtualCurrency.OnReward(count, reason);
    }

    public void OnLevelBegin(string level_id)
    {
        TDGAMission.OnBegin(level_id);
    }

    public void OnLevelSuccess(string level_id)
    {
        TDGAMission.OnCompleted(level_id);
    }

    public void OnLevelFail(string level_id, string cause)
    {
        TDGAMission.OnFailed(level_id, cause);
    }
}
