/*
 * Flags free lottery draws for the guide controller on a periodic SmartUpdate, skipping the check
 * while a scene's state is not City. The "lottery" property subtree holds a "diamond" and a
 * "money" entry, each with the time of its last free draw; a draw is off cooldown once free_cd
 * minutes from the matching lottery config have passed on the server clock. The money draw is
 * flagged only while free draws also remain.
 */
using System;
using UnityEngine;

public class LotteryController : XActorBehaviour
{
    private GuideController m_guideCtrl;
    private JsonTree m_lottery;

    protected override void OnStart()
    {   
        base.OnStart();


        m_lottery = GlobalManager.main_actor.GetPropController().GetSubJsonTree("lottery");

        m_guideCtrl = GlobalManager.main_actor.GetGuideController();
        // Sets the SmartUpdate interval before the cycle is started.
        m_waitInterval = 5;
        StartSmartUpdate();
    }

    protected override void SmartUpdate()
    {
        base.SmartUpdate();

        // Returns early when a scene is loaded and the current state is not "City"; with no scene
        // the check still runs.
        if (GlobalManager.instance.currentScene != null && GlobalManager.instance.currentState.name != "City")
        {
            return;
        }
        CheckIsLotteryNeedHandle();
    }

    private void CheckIsLotteryNeedHandle()
    {
        m_guideCtrl.SetHandleState("actor.lottery.diamond", !IsDiamondLotteryInCD());
        m_guideCtrl.SetHandleState("actor.lottery.money", ((moneyLotteryFreeTimes > 0) && !IsMoneyLotteryInCD()));
    }

    /// <summary>
    /// 元宝抽是否在CD内
    /// </summary>
    public bool IsDiamondLotteryInCD()
    {
        JsonTree lotteryConfig = ConfigManager.GetConfig("lottery","2");
        DateTime lotteryCdStart = diamond_lottery.GetTime("free_lottery_time");

        TimeSpan freeLotteryCD = GlobalManager.serverTime - lotteryCdStart;

        // free_cd is in minutes; e.g. 10 gives 600 seconds, and after 599.5 seconds 0.5 remains,
        // under 1, so the draw already counts as free.
        int totalFreeCD = lotteryConfig.GetInt("free_cd") * 60;
        double remainFreeCD = totalFreeCD - freeLotteryCD.TotalSeconds;
        return remainFreeCD >= 1;
    }

    /// <summary>
    /// 金币抽是否在CD内
    /// </summary>
    public bool IsMoneyLotteryInCD()
    {
        // Same rule as the diamond draw, using lottery config "1" and the money entry.
        JsonTree lotteryConfig = ConfigManager.GetConfig("lottery","1");
        DateTime lotteryCdStart = money_lottery.GetTime("free_lottery_time");

        TimeSpan freeLotteryCD = GlobalManager.serverTime - lotteryCdStart;

        int totalFreeCD = lotteryConfig.GetInt("free_cd") * 60;
        double remainFreeCD = totalFreeCD - freeLotteryCD.TotalSeconds;
        return remainFreeCD >= 1;
    }

    /// <summary>
    /// Gets the money lottery free times.
    /// </summary>
    public int moneyLotteryFreeTimes
    {
        get
        {
            return this.money_lottery.GetInt("free_times");
        }
    }


    public JsonTree money_lottery
    {
        get
        {
            return this.m_lottery.GetSubJsonTree("money");
        }
    }

    public JsonTree diamond_lottery
    {
        get
        {
            return this.m_lottery.GetSubJsonTree("diamond");
        }
    }
}
