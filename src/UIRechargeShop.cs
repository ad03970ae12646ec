/*
 * Dark modal recharge screen that shows two views in the same area: the list of diamond packages
 * and the VIP rights table. OnShow subscribes to the actor's recharge_diamond property and calls
 * UpdateUI. UpdateUI fills the VIP header and progress bar, binds the rights button to toggle
 * views, then always returns to the package list through SetShowRule(false). The rights view steps
 * through VIP levels with its own counter, and each package button sends its SKU to the pay
 * controller.
 */
using UnityEngine;
using System;

public class UIRechargeShop : XUI
{
    UIRechargeShop()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        try
        {
            base.OnStart();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);

            GlobalManager.main_actor.GetPropController().SetPropertyChangeEventListener(
                "recharge_diamond",
                this,
                (XEvent ev) => {
                // Refreshes only while the screen is active, and each refresh also switches back
                // to the package list.
                if (IsActive())
                {
                    UpdateUI();
                }
            });


            UpdateUI();
        }
        catch (Exception exp)
        {
            GlobalManager.LogException(exp);
        }
    }

    void UpdateUI()
    {
        PropController prop = GlobalManager.main_actor.GetPropController();

		JsonTree vip_table = ConfigManager.GetConfig ("vip");
		int current_vip = prop.GetInt ("vip_level");
		int next_vip = prop.GetInt ("vip_level") + 1;
		// The VIP table is keyed by level as a string; a missing next entry means the actor is at
		// the last level.
		JsonTree next_json = vip_table.GetSubJsonTree (string.Empty + next_vip);

        // 当前vip显示
        xLabel("cur_vip").text = current_vip.ToString();
        
        if (next_json == null)
        {
            // At the last level, the label shows the raw recharged total and the bar is full.
            xLabel("next_vip").text = string.Empty;
            xLabel("vip_progress").text = prop.GetString("recharge_diamond");
            xWidget<UISlider>("vip_progress").value = 1f;
        }
        else
        {
            // 下一vip显示
            xLabel("next_vip").text = next_vip.ToString();
            xLabel("vip_progress").text = prop.GetInt("recharge_diamond") + "/" + next_json.GetInt("diamond");
            // Progress is recharged diamonds over the next level's requirement: 300 recharged with
            // 1000 required shows 300/1000 and fills the bar to 0.3.
            xWidget<UISlider>("vip_progress").value = (float)prop.GetInt("recharge_diamond") / (float)next_json.GetInt("diamond");
        }
        xButton("vip_rights").SetListener(() => {
            SetShowRule(!m_showRule);
        });
        SetShowRule(false);
    }

    private bool m_showRule = false;
    void SetShowRule(bool b)
    {
        m_showRule = b;
        // Opening the rights view resets the browsed level to the actor's VIP level from the main
        // actor controller.
        if (m_showRule)
        {
            xLabel("vip_rights").SetTextKey("s_recharge");
            m_curVipLevel = GlobalManager.main_actor.GetMainActorController().vip_level;
            UpdateRule();
        }
        else
        {
            xLabel("vip_rights").SetTextKey("s_vip_rights");
            UpdateInventory();
        }
    }

    /// <summary>
    /// The level shown in the rights view. Only the prev and next buttons change it, and it is
    /// reset each time the view opens.
    /// </summary>
    int m_curVipLevel = 0;

	void UpdateRule()
    {
        MainActorController mac = GlobalManager.main_actor.GetMainActorController();
        GameObject areaRule = xSubObject("switch").MutualActivate("vip_rule_area");
        areaRule.GetWidget<UILabel>("cur_vip_title").text = string.Format(
            Localization.Get("s_vip_right_title"), m_curVipLevel).ToString();
        // The previous button hides at level 0 and the next button hides at max_vip_level or
        // above, so browsing stays within 0 to max_vip_level.
        if (m_curVipLevel == 0)
        {
            areaRule.FindSubObject("prev_vip_btn").SetActive(false);
        }
        else
        {
            areaRule.FindSubObject("prev_vip_btn").SetActive(true);
            areaRule.GetWidget<UILabel>("prev_vip_btn").text = "VIP " + (m_curVipLevel - 1);
			areaRule.GetWidget<UIButton>("prev_vip_btn").SetListener(()=> {
                m_curVipLevel--;
                UpdateRule();
            });
        }
        
        if (m_curVipLevel >= mac.max_vip_level)
        {
            areaRule.FindSubObject("next_vip_btn").SetActive(false);
        }
        else
        {
            areaRule.FindSubObject("next_vip_btn").SetActive(true);
            areaRule.GetWidget<UILabel>("next_vip_btn").text = "VIP " + (m_curVipLevel+1);
			areaRule.GetWidget<UIButton>("next_vip_btn").SetListener(()=> {
                m_curVipLevel++;
                UpdateRule();
            });
        }

        XLayout content = areaRule.GetWidget<XLayout>("vip_rule_desc");
        // The description is cleared and rebuilt as six rows, each a localized label next to the
        // value from this level's vip config.
        content.Clear();
        content.SetCSSTag("vip_rule_desc");
        content.auto_adjust_size = false;
        JsonTree data = ConfigManager.GetConfig("vip", m_curVipLevel);
		System.Text.StringBuilder sb = new System.Text.StringBuilder ();
        XLayout layout = content.AddHorizontal();
        layout.AddHorizontal().AddText(Localization.Get("s_vip_buy_stamina_times"));
        layout.AddHorizontal().AddText(data.GetString("buy_stamina_times"));

        layout = content.AddHorizontal();
        layout.AddHorizontal().AddText(Localization.Get("s_vip_buy_energy_times"));
        layout.AddHorizontal().AddText(data.GetString("buy_energy_times"));

        layout = content.AddHorizontal();
        layout.AddHorizontal().AddText(Localization.Get("s_vip_buy_money_times"));
        layout.AddHorizontal().AddText(data.GetString("buy_money_times"));
        
        layout = content.AddHorizontal();
        layout.AddHorizontal().AddText(Localization.Get("s_vip_sweep_item_count"));
        layout.AddHorizontal().AddText(data.GetString("sweep_item_count"));
        
        layout = content.AddHorizontal();
        layout.AddHorizontal().AddText(Localization.Get("s_vip_buy_skill_point_times"));
        layout.AddHorizontal().AddText(data.GetString("buy_sp_times"));

        layout = content.AddHorizontal();
        layout.AddHorizontal().AddText(Localization.Get("s_vip_buy_arena_times"));
        layout.AddHorizontal().AddText(data.GetString("buy_arena_times"));

        content.Layout();
	}

	void UpdateInventory()
    {
		PropController prop = GlobalManager.main_actor.GetPropController ();
	    GameObject area = xSubObject("switch").MutualActivate("inventory_area");

	    var shoplist = PayController.GetActiveSkuList();
        XList xlist = xWidget<XList>("inventory");

        // The list is resized to the number of active SKUs, so it grows and shrinks with the shop.
        xlist.Resize(shoplist.Count);
	    int i = 0;
		foreach (JsonTree item in shoplist)
	    {
            var widget = xlist[i++];
            widget.GetWidget<UISprite>("item_icon").SetSpriteName(item.GetString("icon"));
            widget.GetWidget<UILabel>("money_count").text = " X " + item.GetString("diamond");

	        string gift_plan = item.GetString("gift_plan");
	        JsonTree gift_plan_config = ConfigManager.GetConfig("gift_plan", gift_plan);
            GameObject extra_area = widget.gameObject.FindSubObject("extra_area");
	        // A SKU with a gift plan config shows the plan name; any other SKU shows the bonus
	        // diamonds area instead.
	        if (gift_plan_config != null)
	        {
                GameObject area_plan = extra_area.MutualActivate("gift_plan_desc");
	            area_plan.GetComponentInChildren<UILabel>().SetTextKey(gift_plan_config.GetString("name"));
	        }
	        else
	        {
                GameObject area_gift = extra_area.MutualActivate("gift_money_area");
	            bool showGift = false;
	            // The bonus text appears only when gift_diamond is above 0 and the pay history has
	            // no entry for this id or records zero purchases, so it disappears after the first
	            // buy.
	            if (item.GetInt("gift_diamond") > 0)
	            {
					JsonTree historyJson = prop.GetSubJsonTree("pay.history." + item.GetString("id"));
	                if (historyJson == null || historyJson.GetInt("times") == 0)
	                    showGift = true;
	            }
	            if (showGift)
	            {
	                area_gift.GetWidget<UILabel>("gift_desc").text = string.Format(Localization.Get("s_give_as_gift"),
	                    item.GetInt("gift_diamond")).ToString();
	            }
	            else
	            {
	                area_gift.GetWidget<UILabel>("gift_desc").text = string.Empty;
	            }
	        }
	        widget.GetWidget<UILabel>("recharge_value").text = item.GetString("price");

	        UIButton button = widget.gameObject.GetComponent<UIButton>();
	        if (gift_plan_config != null)
	        {
				int remain_days = GlobalManager.main_actor.GetPayController().GetGiftPlanRemainingDays(gift_plan);
	            // A gift plan with days remaining is shown as bought and its button is disabled;
	            // SKUs without a plan are always enabled.
	            if (remain_days > 0)
	            {
                    button.isEnabled = false;
					widget.gameObject.FindSubObject("bought").SetActive(true);
	            }
				else
				{
					widget.gameObject.FindSubObject("bought").SetActive(false);
                    button.isEnabled = true;
				}
	        }
	        else
	        {
	            widget.gameObject.FindSubObject("bought").SetActive(false);
	            button.isEnabled = true;
	        }
	        // Only enabled buttons get a listener, and each one captures its own sku, so a press
	        // requests payment for that row's package.
	        if (button.isEnabled)
	        {
	            JsonTree sku = item;
                button.SetListener(() =>{
					GlobalManager.main_actor.GetPayController().RequestPay(sku);
	            });
	        }
	    }
	}

    public static void Show()
    {
        UIMgr.instance.ShowUI("RechargeShopUI");
    }
}
