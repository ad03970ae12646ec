/*
 * Runs one purchase at a time through a small state machine. RequestPay refuses while another
 * purchase is in progress. Otherwise a coroutine builds the order, hands it to the platform pay
 * adapter and waits for the result. After success, SmartUpdate polls "/pay/queryOrderResult" until
 * the server answers "ok", the retry limit is passed, or 30 seconds pass since the phase began;
 * each of these returns the controller to IDLE.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PayController : XActorBehaviour 
{
    public const float RETRY_TIME = 5f;
    public const int MAX_RETRY_TIMES = 5;
    public const float MAX_TIME_OUT = 30f;

    /// <summary>
    /// IDLE accepts a new purchase. REQUEST waits for the adapter. POLL waits for the next query
    /// time. POLL_WAIT waits for a query response.
    /// </summary>
    private enum STATE
    {
        IDLE,
        REQUEST,
        POLL,
        POLL_WAIT,
    };

    STATE m_state = STATE.IDLE;
    JsonTree m_curPayReq;
    float m_nextPollTime = 0;
    int m_retryTimes = 0;
    float m_timeOut = 0;

    protected override void OnStart()
    {
        StartSmartUpdate();
    }

    public void RequestPay(JsonTree sku)
    {
        if(m_state != STATE.IDLE)
        {
            UIMgr.instance.ShowMessage("s_last_pay_not_finished");
            return;
        }
        if(UserPlatformMgr.instance.currentPayAdapter == null){
            UIMgr.instance.ShowMessage("s_recharge_not_open");
            return;
        }
        // StartCoroutine runs the coroutine at once up to its first yield. The state is therefore
        // already REQUEST when this returns, and a second call is refused.
        StartCoroutine(__RequestPay(sku));
    }

    IEnumerator __RequestPay(JsonTree sku)
    {
        var psCtrl = gameObject.GetPropController();
        // The client order id joins the actor uid and a locally generated id with "_". This same
        // tree is later sent as every poll request and identifies the current order.
        m_curPayReq = JsonTree.Create(
                "userID", GlobalManager.instance.userInfo.GetString("userID"),
                "recharge_id", sku.GetString("id"), 
                "actor_uid", psCtrl.GetString("uid"), 
                "actor_name", psCtrl.GetString("name"),
                "price", sku.GetInt("price"), 
                "diamond",sku.GetInt("diamond"),
                "currency_type", sku.GetString("currency_type"),
                "c_order_id", psCtrl.GetString("uid") + "_" + LocalUIDGenerator.NextUID()
        );
        
        AnalysisMgr.instance.OnChargeRequest(m_curPayReq);
        m_state = STATE.REQUEST;
        // The 30 second deadline also covers the adapter's payment flow. If it passes, SmartUpdate
        // sets IDLE while this coroutine is still waiting.
        m_timeOut = Time.realtimeSinceStartup + MAX_TIME_OUT;
        var w = this.StartCoroutine<JsonTree>(UserPlatformMgr.instance.currentPayAdapter.StartPay(m_curPayReq));
        yield return w.coroutine;
        JsonTree res = w.Value;
        // Both "ok" and "purchase_cancelled" go on to the success analytics and to polling. Any
        // other error returns to IDLE and the error text is shown.
        if(res.GetString("error") != "ok" && res.GetString("error") != "purchase_cancelled"){
            m_state = STATE.IDLE;
            UIMgr.instance.ShowMessage(res.GetString("error"));
        }
        else
        {
            AnalysisMgr.instance.OnChargeSuccess(m_curPayReq);
            StartPoll();
        }
        yield return null;
    }

    private void StartPoll()
    {
        m_state = STATE.POLL;
        // The first query goes out on the next update, and the deadline restarts for the polling
        // phase.
        m_nextPollTime = Time.realtimeSinceStartup;
        m_retryTimes = 0;
        m_timeOut = Time.realtimeSinceStartup + MAX_TIME_OUT;
    }

    protected override void SmartUpdate()
    {
        float cur = Time.realtimeSinceStartup;
        // Checked before polling, so once the deadline passes no further query is sent and any
        // late response is dropped by OnPollReturn.
        if(m_state != STATE.IDLE && cur > m_timeOut)
        {
            m_state = STATE.IDLE;
        }

        if(m_state == STATE.POLL)
        {
            if(cur > m_nextPollTime){
                // Moving to POLL_WAIT before sending keeps later updates from sending a second
                // query while one is outstanding.
                m_state = STATE.POLL_WAIT;
                GlobalManager.requestMgr.Request("/pay/queryOrderResult", m_curPayReq, OnPollReturn, true, true);
            }
        }
        
    }

    private void OnPollReturn(string url, JsonTree req, string error, JsonTree res)
    {
        // A response is dropped when the controller is no longer waiting, or when it belongs to an
        // earlier order tree, compared by reference.
        if(m_state != STATE.POLL_WAIT || !object.ReferenceEquals(req, m_curPayReq)){
            return;
        }
        if(error == "ok"){
            m_state = STATE.IDLE;
            m_curPayReq = null;
            return;
        }
        // Failed queries are spaced 5 seconds apart. The sixth failed query makes the count 6,
        // which exceeds 5, so polling stops.
        m_retryTimes ++;
        if(m_retryTimes > MAX_RETRY_TIMES){
            Debug.LogError("fail to get server pay response, over max times");
            m_state = STATE.IDLE;
            return;
        }
        m_nextPollTime = Time.realtimeSinceStartup + RETRY_TIME;
        m_state = STATE.POLL;
    }

    /// <summary>
    /// Lists the "recharge" entries whose "recharge_shop_id" equals the platform's current shop,
    /// sorted by "price" from lowest to highest.
    /// </summary>
    public static List<JsonTree> GetActiveSkuList()
    {
        List<JsonTree> lst = new List<JsonTree>();
        var config = ConfigManager.GetConfig("recharge");
        var shopID = UserPlatformMgr.instance.curRechargeShopID;
        PropController psCtrl = GlobalManager.main_actor.GetPropController();
        foreach(var kv in config)
        {
            var child = kv.Value as JsonTree;
            if(child.GetString("recharge_shop_id") == shopID){
                lst.Add(child);
            }
        }
        lst.Sort((o1, o2)=>{
            return o1.GetInt("price").CompareTo(o2.GetInt("price"));
        });
        return lst;
    }
    
    /// <summary>
    /// Returns the "days" of the actor's gift plan with this id. Returns 0 when the actor has no
    /// gift plans or none with that id.
    /// </summary>
    public int GetGiftPlanRemainingDays(string gift_plan_id)
    {
        JsonTree gift_plans = gameObject.GetPropController().GetSubJsonTree("gift_plan");
        if(gift_plans == null){
            return 0;
        }
        JsonTree gift_plan = gift_plans.GetSubJsonTree(gift_plan_id);
        if(gift_plan == null){
            return 0;
        }
        return gift_plan.GetInt("days");
    }
}
