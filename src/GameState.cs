// 游戏状态（更新、登录、主城、战斗……），由 GlobalManager 的状态机按名字切换
public class GameState : IStateWithCoroutine
{
    public GameState(string name, XSmartBehaviour owner)
        : base(owner)
    {
        this.name = name;
    }

    // 网络错误：提示后重发请求；没有请求时（如启动更新失败）重新进入本状态
    public virtual void OnNetworkError(JsonTree info, EventDelegate.Callback onDone)
    {
        // The localized text gets the error string inserted; the box offers only OK, and its
        // callback chooses between retrying the request and restarting the state.
        UIMgr.instance.ShowMessageBox(string.Format(Localization.Get("s_network_error"), info.GetString("error")), MessageBoxMode.OK, (JsonTree ps) =>
        {
            JsonTree req = info.GetObject("req") as JsonTree;
            if (req != null)
            {
                GlobalManager.requestMgr.RetryRequest(req);
            }
            else
            {
                // Re-enters this same state with its saved parameters; GlobalManager's GotoState
                // restarts a state that is already current instead of ignoring it.
                GlobalManager.instance.GotoState(name, m_statePs);
            }

            if (onDone != null)
            {
                // onDone runs only after the retry or the restart has been requested.
                onDone();
            }
        });
    }

    // 回到上一个界面
    public virtual void ReturnToLastUI()
    {
        UIOpenRecordMgr.instance.BackToLastUI();
    }

    // 服务器返回的错误码是文本键
    public virtual void OnServerReturnError(string errorCode, JsonTree data)
    {
        UIMgr.instance.ShowMessageBox(errorCode);
    }
}
