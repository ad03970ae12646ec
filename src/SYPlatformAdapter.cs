/*
 * Turns SYLoginMgr's callback-based login and payment into coroutines that wait for the answer.
 * Each Start method sets a state field and passes itself to SYLoginMgr as listener. It then yields
 * null once per frame until the matching On...Return callback sets the state to its "over" value.
 * Then it resets the state to READY and yields the result. Login and pay have separate state
 * fields, so one of each can be pending at the same time.
 */
using UnityEngine;
using System.Collections;

public class SYPlatformAdapter : ISyPlatformListener, ILoginAdapter, IPayAdapter
{
    JsonTree m_loginResult = JsonTree.Create();
    string m_payError;
    PAY_ADAPTER_STATE m_state;
    LOGIN_ADAPTER_STATE m_loginState;

    public SYPlatformAdapter()
    {
        m_loginState = LOGIN_ADAPTER_STATE.READY;
        m_state = PAY_ADAPTER_STATE.READY;

    }

    public IEnumerator StartLogin(JsonTree ps)
    {
        // If a login is already pending, the caller gets a JsonTree whose error is "state_error"
        // and the pending login is left alone.
        if (m_loginState != LOGIN_ADAPTER_STATE.READY)
        {
            yield return JsonTree.Create("error", "state_error");
            yield break;
        }

        m_loginState = LOGIN_ADAPTER_STATE.LOGINING;
        SYLoginMgr.instance.StartLogin(this);

        while (m_loginState != LOGIN_ADAPTER_STATE.LOGIN_OVER)
        {
            yield return null;
        }

        // Going back to READY lets a later StartLogin run. The same m_loginResult tree is yielded
        // each time, so a later callback writes into the object earlier callers hold.
        m_loginState = LOGIN_ADAPTER_STATE.READY;
        yield return m_loginResult;
    }

    public IEnumerator StartLogout()
    {
        yield return GlobalManager.instance.StartCoroutine(SYLoginMgr.instance.Logout());
        GlobalManager.instance.GotoState("UserPlatformLogin");
    }

    public IEnumerator StartExitGame()
    {
        GlobalManager.instance.AskQuit(null);
        yield return null;
    }

    public void OnLoginReturn(string error, string userID, string token)
    {
        m_loginState = LOGIN_ADAPTER_STATE.LOGIN_OVER;

        m_loginResult.SetString("userID", userID);
        m_loginResult.SetString("token", token);
        m_loginResult.SetString("error", error);
    }

    public IEnumerator StartPay(JsonTree req)
    {
        // Unlike StartLogin, there is no READY check here. m_payError is replaced by OnPayReturn
        // before the wait loop can end.
        m_payError = "ok";
        m_state = PAY_ADAPTER_STATE.PURCHASING;

        // The whole request is serialized, Base64-encoded and then URL-encoded into "userdata";
        // only "price" is sent as a separate field.
        JsonTree syReq = JsonTree.Create(
            "userdata", XUtil.UrlEncode(XUtil.Base64Encode(req.ToString())),
            "price", req.GetInt("price"));

        SYLoginMgr.instance.StartPay(syReq, this);

        while (m_state != PAY_ADAPTER_STATE.PURCHASE_OVER)
        {
            yield return null;
        }

        m_state = PAY_ADAPTER_STATE.READY;
        // The callback's error is written into the caller's own req, which is yielded back.
        req.SetString("error", m_payError);
        yield return req;
    }

    public void OnPayReturn(string userID, string error)
    {
        m_state = PAY_ADAPTER_STATE.PURCHASE_OVER;
        m_payError = error;
    }
}
