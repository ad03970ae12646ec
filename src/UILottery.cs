/*
 * Builds the lottery screen with two panels: lottery 1 reads the main actor's "lottery.money"
 * state and lottery 2 reads "lottery.diamond". Each panel combines that state with its config
 * entry (name, price, ten-draw discount, free cooldown). UpdateMoneyLottery and
 * UpdateDiamondLottery fill the labels, pick the free or cooldown branch, and start a countdown
 * that re-runs the same method when it ends. Each panel's two buy buttons call the static
 * StartLottery. It decides whether a single draw is free, checks that the player can pay, requests
 * "/lottery/drop" and opens the reward box with the response.
 */
using UnityEngine;
using System;

public class UILottery : XUI
{
    /// <summary>
    /// The private constructor only sets presentation flags: full screen, a dark modal backdrop and
    /// back-navigation support.
    /// </summary>
    private UILottery()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        uiType = UI_TYPE.FULL_SCREEN;
		isNeedGoBack = true;
    }

    protected override void OnStart()
    {
        try
        {
            base.OnStart();
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnShow(XEvent ev)
    {
        try
        {
            base.OnShow(ev);

			// The system bar is shown over this screen each time it opens, before the two panels
			// are refreshed.
			UIMgr.instance.ShowUI("SystemBar");
            UpdateUI();
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void UpdateUI()
    {
        UpdateMoneyLottery();
        UpdateDiamondLottery();
    }

    /// <summary>
    /// Looked up again from the main actor's properties on every access, so each refresh sees the
    /// current free_times and free_lottery_time.
    /// </summary>
    public  JsonTree money_lottery
    {
        get
        {
            return GlobalManager.main_actor.GetPropController().GetSubJsonTree("lottery.money");
        }
    }
    public JsonTree diamond_lottery
    {
        get
        {
            return GlobalManager.main_actor.GetPropController().GetSubJsonTree("lottery.diamond");
        }
    }

    private void UpdateMoneyLottery()
    {
        try
        {
            var lottery_money = xWidget<UIWidget>("lottery_money");
            
            JsonTree lottery_config = ConfigManager.GetConfig("lottery", "1");

            lottery_money.GetWidget<UILabel>("lottery_name").SetTextKey(lottery_config.GetString("name"));
            lottery_money.GetWidget<UILabel>("lottery_desc").SetTextKey(lottery_config.GetString("desc"));

            lottery_money.GetWidget<UILabel>("lbl_money_count_once").text = lottery_config.GetString("need_currency");
            // The ten-draw price is ten single prices scaled by consec_discount and rounded, e.g.
            // need_currency 100 and discount 0.9 give Math.Round(900.0) = 900.
            lottery_money.GetWidget<UILabel>("lbl_money_count_ten").text = Math.Round(10 * lottery_config.GetFloat("consec_discount") * lottery_config.GetInt("need_currency")).ToString();

            var free_area = lottery_money.gameObject.FindSubObject("free_area");
            int free_times = money_lottery.GetInt("free_times");
            // With no free draws left, the panel shows times_used_up and the single-draw label
            // keeps the paid price set above.
            if (free_times <= 0)
            {
                free_area.MutualActivate("times_used_up");
            }
            else
            {
                var cd_area = free_area.MutualActivate("cd_area");

                var last_time = money_lottery.GetTime("free_lottery_time");
                TimeSpan ts = GlobalManager.serverTime - last_time;
                int free_cd = lottery_config.GetInt("free_cd") * 60; //转换为秒
                // Seconds until the next free draw, e.g. free_cd 10 gives 600 s, and a last free
                // draw 450 s ago leaves times = 150, which becomes the countdown length.
                double times = free_cd - ts.TotalSeconds;

                // Values below 1 are treated as ready; casting them to int for the countdown would
                // give 0.
                if (times < 1)
                {
                    var no_cd = cd_area.MutualActivate("no_cd");

                    // A ready free draw shows the remaining free draws against the misc limit and
                    // replaces the single-draw price with 0; each refresh first resets that label
                    // from config.
                    no_cd.GetWidget<UILabel>("free_times").text = free_times + "/" + ConfigManager.misc.GetInt("max_lottery_money_free_times");
                    lottery_money.GetWidget<UILabel>("lbl_money_count_once").text = "0";
                }
                else
                {
                    var in_cd = cd_area.MutualActivate("in_cd");

                    // When the countdown ends, the panel is rebuilt only if the screen is still
                    // active, so its branch is chosen again from fresh data.
                    in_cd.GetWidget<XCountdown>("times_cd").StartCountdown((int)times, XCountdown.MODE.H_M_S, delegate ()
                    {
                        if (IsActive())
                        {
                            UpdateMoneyLottery();
                        }
                    });
                }           
            }      
   
            // Listeners are set again on every refresh; passing false requests a single draw and
            // true a ten-draw.
            lottery_money.GetWidget<UIButton>("buy").SetListener(
                delegate ()
                {
                    StartLottery("1", false);
                });

            lottery_money.GetWidget<UIButton>("buy_ten").SetListener(
                delegate ()
                {
                    StartLottery("1", true);
                });
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void UpdateDiamondLottery()
    {
        try
        {
            var lottery_diamond = xWidget<UIWidget>("lottery_diamond");

            JsonTree lottery_config = ConfigManager.GetConfig("lottery", "2");

            lottery_diamond.GetWidget<UILabel>("lottery_name").SetTextKey(lottery_config.GetString("name"));
            lottery_diamond.GetWidget<UILabel>("lottery_desc").SetTextKey(lottery_config.GetString("desc"));

            lottery_diamond.GetWidget<UILabel>("lbl_money_count_once").text = lottery_config.GetString("need_currency");
            lottery_diamond.GetWidget<UILabel>("lbl_money_count_ten").text = Math.Round(10 * lottery_config.GetFloat("consec_discount") * lottery_config.GetInt("need_currency")).ToString();

            // The first-draw tip is visible exactly while the diamond state's first flag is true.
            lottery_diamond.gameObject.FindSubObject("first_lottery_tip").SetActive(diamond_lottery.GetBool("first"));

            var free_area = lottery_diamond.gameObject.FindSubObject("free_area");
            {
                // Unlike the money panel, there is no free-times limit here: the cooldown alone
                // chooses between no_cd (single price shown as 0) and in_cd.
                var last_time = diamond_lottery.GetTime("free_lottery_time");
                TimeSpan ts = GlobalManager.serverTime - last_time;
                int free_cd = lottery_config.GetInt("free_cd") * 60; //转换为秒
                double times = free_cd - ts.TotalSeconds;

                if (times < 1)
                {
                    var no_cd = free_area.MutualActivate("no_cd");
                        
                    lottery_diamond.GetWidget<UILabel>("lbl_money_count_once").text = "0";
                }
                else
                {
                    var in_cd = free_area.MutualActivate("in_cd");

                    in_cd.GetWidget<XCountdown>("times_cd").StartCountdown((int)times, XCountdown.MODE.H_M_S, delegate ()
                    {
                        if (IsActive())
                        {
                            UpdateDiamondLottery();
                        }
                    });
                }
            }

            lottery_diamond.GetWidget<UIButton>("buy").SetListener(
                delegate ()
                {
                    StartLottery("2", false);
                });

            lottery_diamond.GetWidget<UIButton>("buy_ten").SetListener(
                delegate ()
                {
                    StartLottery("2", true);
                });           
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// Static entry point for the buy buttons; lottery_id selects the config entry and which
    /// controller check decides a free draw.
    /// </summary>
    public static void StartLottery(string lottery_id,bool consec_ten)
    {
        JsonTree lottery_config = ConfigManager.GetConfig("lottery", lottery_id);

        // 免费的单抽不用付钱
        LotteryController lotteryCtrl = GlobalManager.main_actor.GetComponent<LotteryController>();
        // A ten-draw is never free; a single draw of lottery 1 is free only with free times left
        // and no cooldown, and one of lottery 2 whenever its cooldown is over.
        bool free = !consec_ten && (lottery_id == "1" ? lotteryCtrl.moneyLotteryFreeTimes > 0 && !lotteryCtrl.IsMoneyLotteryInCD() : !lotteryCtrl.IsDiamondLotteryInCD());

        //判断是否有钱
        if (!free && lottery_config.GetInt("need_money") != 0)
        {
            int total_money = lottery_config.GetInt("need_money");
            if(consec_ten)
            {
                // Uses the same formula as the labels, e.g. need_money 200 with discount 0.9 gives
                // RoundToInt(1800.0) = 1800.
                total_money = Mathf.RoundToInt(10 * lottery_config.GetFloat("consec_discount") * total_money);
            }
            if (UIMgr.CheckHaveMoney(total_money) == false)
            {
                // A failed money check returns before the diamond check and before any request is
                // sent.
                return;
            }
        }

        //判断是否有钻石
        if (!free && lottery_config.GetInt("need_diamond") != 0)
        {
            // The diamond cost is checked on its own, so a config with both need_money and
            // need_diamond non-zero requires both.
            int total_diamond = lottery_config.GetInt("need_diamond");
            if (consec_ten)
            {
                total_diamond = Mathf.RoundToInt(10 * lottery_config.GetFloat("consec_discount") * total_diamond);
            }
            if (UIMgr.CheckHaveDiamond(total_diamond) == false)
            {
                return;
            }
        }

        // The draw is requested with the id and ten-draw flag; the callback opens the reward box
        // with the returned drops, passing lottery_id, consec_ten and gifts as extra data.
        GlobalManager.requestMgr.Request(
                "/lottery/drop",
                JsonTree.Create(
                    "lottery_id", lottery_id,
                    "consec_ten",consec_ten
                ),        
                delegate (string url, JsonTree req, string error, JsonTree res)
                {
                    // Sends an UpdateUI event to the UI registered as LotteryUI, the name the main
                    // screen uses to open this lottery screen.
                    UIMgr.instance.OnEvent("LotteryUI", "UpdateUI", null);
                    UIBoxReward.OpenBoxRewardUI(
                        "lottery",
                        res.GetSubJsonTreeList("drops"),
                        null,
                        JsonTree.Create(
                            "lottery_id",lottery_id,
                            "consec_ten",consec_ten,
                            "gifts",res.GetSubJsonTreeList("gifts")
                        )                     
                    );
                },
                true,
                false
            );
    }
}
