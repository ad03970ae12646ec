/*
 * Modal popup, scaling in over a dark backdrop, listing the rewards passed as show parameters: a
 * title row, then one row per "items" entry mapping an item id to a count, each with the item's
 * icon, localized name and "X count". The layout is cleared first, so each show replaces the
 * previous list.
 */
using UnityEngine;
using System;

public class UIConsecSignInRewards : XUI
{
    private UIConsecSignInRewards() : base() 
	{
		modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
		animationMode = XUI.ANIMATION_MODE.SCALE;
	}

    SignInController				m_signInCtrl;
    JsonTree						m_rewards;
    JsonTree						m_signInCfg;

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);
            m_rewards					= e.ps;
            m_signInCtrl				= GlobalManager.main_actor.GetSignInController();
            UpdateUI();
        }
        catch(Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }
    

    /// <summary>
    /// 更新UI
    /// </summary>
    private void UpdateUI()
    {
    	var rewardsLayoutWidget = xWidget<XLayout>("Rewards");
    	rewardsLayoutWidget.Clear();
    	rewardsLayoutWidget.AddVertical().SetCSSTag("signin_title").AddTextKey("s_signin_rewards");
		
		JsonTree items = m_rewards.GetSubJsonTree("items");
		
		if (items != null)
		{
			foreach (var i in items)
			{
				string key = i.Key;
				// The count must convert to an integer; a failure throws here and is logged by
				// OnShow's catch.
				int value = Convert.ToInt32(i.Value);
				UIWidget item;
				rewardsLayoutWidget.AddVertical().SetCSSTag("signin_item_count").AddWidget("signin_item_name_count", out item);
				JsonTree itemCfg = ConfigManager.GetConfig("item", key);
				
				var viewbox = item.GetWidget<XViewBox>("vb");
				viewbox.SetItem(key);
				
				var nameWidget = item.GetWidget<UILabel>("name");
				nameWidget.SetTextKey(itemCfg.GetString("name"));
				
				var valueWidget = item.GetWidget<UILabel>("value");
				valueWidget.text = "X " + value;
			}
		}
        
        // Layout runs once after every row is added.
        rewardsLayoutWidget.Layout();
    }
}
