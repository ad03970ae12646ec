/*
 * Tracks the actor's daily and VIP sign-in state from its "signin" property tree. It raises the
 * "signin" guide handle when a normal sign-in, a VIP sign-in or a consecutive-sign-in reward is
 * available. The check runs at start, on every "signin" property change, and on each smart update,
 * so the 24 hour windows can open without any property change. The month's calendar comes from the
 * "signin" and "signin_list" configs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class SignInController : XActorBehaviour 
{ 
    JsonTree m_signInProp;
    PropController m_propCtrl;

    protected override void OnStart()
    {
        m_signInProp = gameObject.GetPropController().GetSubJsonTree("signin");
        m_propCtrl = gameObject.GetPropController();
        CheckIsNeedHandle();
        m_propCtrl.SetPropertyChangeEventListener("signin", this, (e)=>{
            CheckIsNeedHandle();
        });
        m_waitInterval = 600;
        StartSmartUpdate();
    }

    void CheckIsNeedHandle()
    {
        var guideCtrl = gameObject.GetGuideController();
        bool needHandle = false;
        // The branches are alternatives, so the first condition that holds sets the state. The VIP
        // check uses the actor's own "vip_level".
        if( IsCanNormalSignIn())
        {
            needHandle |= true;
        }
        else if(IsCanVipSignIn(m_propCtrl.GetInt("vip_level")))
        {
            needHandle |= true;
        }
        else if(consecSignInCount >= 3)
        {
            needHandle |= true;
        }
        guideCtrl.SetHandleState("signin", needHandle);
    }
    
    protected override void SmartUpdate ()
    {
        base.SmartUpdate ();
        CheckIsNeedHandle();
    }

    /// <summary>
    /// Builds one "signin_list" entry per day of todayResetTime's month, starting at that month's
    /// "begin_id". With begin_id 60 and a 30 day month it returns ids 60 to 89. The config key
    /// joins year and month with an underscore, with the month unpadded. Before 06:00 on the first
    /// day, the previous month's list is used.
    /// </summary>
    public List<JsonTree> GetSignInList()
    {
        List<JsonTree> list = new List<JsonTree>();
        
        DateTime time = todayResetTime;
        int year = time.Year;
        int month = time.Month;
        string sn = year + "_" + month;
        var conf = ConfigManager.GetConfig("signin", sn);
        int id0 = conf.GetInt("begin_id");
        int monthDayCount = DateTime.DaysInMonth(year, month);
        int idmax = id0 + monthDayCount;
        var conf_list = ConfigManager.GetConfig("signin_list");
        for(int i = id0; i < idmax; ++ i)
        {
            JsonTree child = conf_list.GetSubJsonTree(i.ToString());
            list.Add(child);
        }
        return list;
    }

    public void SignIn(UIEventCallback cb)
    {
        var msg = JsonTree.AllocateJsonTree();
        msg.Clear();
        // The pooled request tree is returned to the pool in the response handler. cb receives the
        // response data whether or not an error came back.
        GlobalManager.requestMgr.Request("/signin/signin", msg, (string url, JsonTree req, string e, JsonTree data)=>{
            JsonTree.FreeJsonTree(msg);
            if(cb != null){
                cb(data);
            }
        }, true);
    }

    /// <summary>
    /// True once GetHoursBetween reports 24 or more hours since the stored "signin_time".
    /// </summary>
    public bool IsCanNormalSignIn()
    {
        DateTime lastSignInTime = m_signInProp.GetTime("signin_time", DateTime.MinValue);
        if(lastSignInTime.GetHoursBetween(DateTime.Now) >= 24) 
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Passing int.MaxValue meets any VIP level. This therefore only asks whether the timing allows
    /// a VIP sign-in and today's entry has a VIP requirement.
    /// </summary>
    public bool IsCanPromptVipSignIn()
    {
        return IsCanVipSignIn(int.MaxValue);
    }

    /// <summary>
    /// A VIP sign-in is offered only within 24 hours after a normal sign-in, and only when no VIP
    /// sign-in happened in the last 24 hours. Today's entry is begin_id plus signInCount minus 1,
    /// because the count already includes today's normal sign-in; begin_id 60 with a count of 5
    /// reads entry 64. A "vip" of 0 means the day has no VIP bonus.
    /// </summary>
    public bool IsCanVipSignIn(int myVipLevel)
    {
        DateTime now = DateTime.Now;
        DateTime normalSignInTime = m_signInProp.GetTime("signin_time", DateTime.MinValue);
        DateTime vipSignInTime = m_signInProp.GetTime("vip_signin_time", DateTime.MinValue);
        if(normalSignInTime.GetHoursBetween(now) <= 24 ){
            if(vipSignInTime.GetHoursBetween(now) <= 24)
            {
                return false;
            }else{
                int year = now.Year;
                int month = now.Month;
                string sn = year + "_" + month;
                var conf = ConfigManager.GetConfig("signin", sn);
                int id0 = conf.GetInt("begin_id");
                var thisConf = ConfigManager.GetConfig("signin_list", id0 + signInCount - 1);//signInCount is after signin
                int needVipLevel = thisConf.GetInt("vip");
                if(needVipLevel > 0 && myVipLevel >= needVipLevel)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        return false;
    }
    
    public void GetConsecSignInRewards(UIEventCallback cb)
    {
        // The reward needs at least 3 consecutive sign-ins this month. Otherwise a message is
        // shown and no request is sent.
        if(consecSignInCount < 3){
            UIMgr.instance.ShowMessage("s_error_consec_signin_count_no_enough");
            return;
        }
        var msg = JsonTree.AllocateJsonTree();
        msg.Clear();
        GlobalManager.requestMgr.Request("/signin/getConsecSigninRewards", msg, (string url, JsonTree req, string e, JsonTree data)=>{
            JsonTree.FreeJsonTree(msg);
            if(cb != null){
                cb(data);
            }
        }, true);
    }

    /// <summary>
    /// Counts this month's sign-ins. Returns 0 when the last "signin_time" falls in another
    /// calendar month or year, which also covers the DateTime.MinValue default when there has never
    /// been a sign-in.
    /// </summary>
    public int signInCount
    {
        get{
            int result = m_signInProp.GetInt("signin_count");
            var signInTime = m_signInProp.GetTime("signin_time", DateTime.MinValue);
            if(signInTime.Month != DateTime.Now.Month || signInTime.Year != DateTime.Now.Year) //month change
            {
                return 0; //new month. reset all data . status error. or server down
            }
            return result;
        }
    }

    /// <summary>
    /// Follows the same month rule as signInCount, applied to the consecutive count.
    /// </summary>
    public int consecSignInCount
    {
        get{
            int result = m_signInProp.GetInt("consec_signin_count");          
            var signInTime = m_signInProp.GetTime("signin_time", DateTime.MinValue);
            if(signInTime.Month != DateTime.Now.Month || signInTime.Year != DateTime.Now.Year) //month change
            {
                return 0; //new month. reset all data . status error. or server down
            }
            return result;
        }
    }

    /// <summary>
    /// Zero-based index of today's entry. After a sign-in within the last 24 hours the count
    /// already includes today, so one is taken off. Either way a player on the fifth day gets 4:
    /// count 4 before signing in, count 5 minus 1 after.
    /// </summary>
    public int todaySignInDate
    {
        get{
            var signInTime = m_signInProp.GetTime("signin_time", DateTime.MinValue);
            if(signInTime.GetHoursBetween(DateTime.Now) < 24){// have sign in
                return signInCount - 1;
            }
            return signInCount;
        }
    }

    /// <summary>
    /// The sign-in day starts at 06:00. Before that hour the time from GetSpecifiedHourTime(6, 0)
    /// is moved back one day; otherwise it is used as is.
    /// </summary>
    DateTime todayResetTime
    {
        get{
            DateTime sixOClock = XDateEx.GetSpecifiedHourTime(6, 0);
            return DateTime.Now.Hour < 6 ? sixOClock.AddDays(-1) : sixOClock;
        }
    }

}
