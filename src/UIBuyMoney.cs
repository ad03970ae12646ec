/*
 * Screen for buying money with diamonds, limited to a set number of purchases. Show refuses to
 * open once the limit is reached. UpdateUI reads the actor's counters and the price config for the
 * current purchase count, then wires the buy button to a server request that refreshes the screen
 * afterwards.
 */
using System;
using UnityEngine;

public class UIBuyMoney : XUI
{
    private UIBuyMoney ()
    {

    }

    protected override void OnStart ()
    {
        try
        {
            base.OnStart();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);
            UpdateUI();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    void UpdateUI()
    {
        try
        {
            PropController propCtrl = GameObjectComponentEx.GetPropController(GlobalManager.main_actor);
            MainActorController actorCtrl = GameObjectComponentEx.GetMainActorController(GlobalManager.main_actor);

            // Shown as used/max, for example "2/5".
            xLabel("buy_times").text = actorCtrl.buy_money_times + "/" + actorCtrl.max_buy_money_times;
            int buyTimes = actorCtrl.buy_money_times;
            // The price row depends on how many purchases have already been made, so every
            // purchase can cost a different amount.
            JsonTree cfg = actorCtrl.GetBuyResourceCfg(buyTimes);

            xLabel("diamond_count").text = cfg.GetString("buy_money");

            int nationAddCount = actorCtrl.GetNationAddMoneyCount();
            // The nation bonus line is blank unless the bonus is positive.
            if(nationAddCount > 0)
            {
                xLabel("nation_add").text = string.Format(Localization.Get("s_nation_buy_money_added"), nationAddCount);
            }
            else
            {
                xLabel("nation_add").text = string.Empty;
            }

            // This amount is captured by the button delegate and used for the floating tip after
            // the purchase.
            int buy_money_count = actorCtrl.CalulateBuyMoneyCount();
            xLabel("money_count").text = buy_money_count.ToString();

            xButton("buy").SetListener(delegate ()
            {

                GlobalManager.requestMgr.Request("/vip/buyMoney", new JsonTree(), delegate (string url, JsonTree req, string error, JsonTree res)
                {
                    UIFlowTip.FlowGetResourceTip("money", Vector3.zero, buy_money_count);
                    // The refresh recomputes the counters and prices and registers the button
                    // again with the new amount, but only while the screen is still active.
                    if (IsActive())
                    {
                        UpdateUI();
                    }
                }, true, false);
            });
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    public static void Show()
    {
        MainActorController actorCtrl = GameObjectComponentEx.GetMainActorController(GlobalManager.main_actor);
        // When the used count has reached the maximum, a message appears instead of the screen.
        if(actorCtrl.buy_money_times >= actorCtrl.max_buy_money_times)
        {
            UIMgr.instance.ShowMessage("s_buy_times_used_up");
        }
        else
        {
            UIMgr.instance.ShowUI("BuyMoneyUI");
        }
    }
}
