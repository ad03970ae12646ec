/*
 * Purchase dialog for one shop item. Show packs the item and a buy callback into the context.
 * OnShow stores them and fills in the icon, name, owned count, currency icon, total price,
 * description and the bundle size. The buy button runs the callback and closes the dialog.
 */
using System;
using UnityEngine;

public class UIBuy : XUI
{
    public UIBuy()
    {

    }

    EventDelegate.Callback m_buyCB;
	JsonTree m_context;

    protected override void OnStart()
    {
        base.OnStart();

        xButton("buy").SetListener(delegate ()
        {
            // With no callback, a click does nothing and the dialog stays open.
            if(m_buyCB != null)
            {
                m_buyCB();
                CloseUI();
            }
        });
    }

    protected override void OnShow(XEvent ev)
    {
        try
        {
            base.OnShow(ev);
            m_context = ev.ps;
            m_buyCB = m_context.GetObject("cb") as EventDelegate.Callback;
            UpdateUI();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    void UpdateUI()
    {
        var item = m_context.GetObject("item") as JsonTree;
        xWidget<XViewBox>("vb").SetItem(item);
        xWidget<UILabel>("name").SetTextKey(item.GetString("name"));
        // The owned count comes from the main actor's item controller, so it shows the player's
        // holdings at the moment the dialog opens.
        xLabel("ItemCount").text = string.Format(Localization.Get("s_has_item_count"),
            GameObjectComponentEx.GetItemController(GlobalManager.main_actor).GetItemCount(item.GetString("id")));

        GameObject priceArea = gameObject.FindSubObjectRecursive("price_area");
        // The price icon is taken from the currency config that the item names.
        priceArea.GetWidget<UISprite>("icon").SetSpriteName(ConfigManager.GetConfig("currency", item.GetString("currency")).GetString("icon"));
        priceArea.GetWidget<UILabel>("total_price").text = "X " + item.GetString("total_price");

        xWidget<UILabel>("desc").SetTextKey(item.GetString("desc"));

        xWidget<UILabel>("buy_desc").text = string.Format(Localization.Get("s_buy_n_item"), item.GetInt("count"));
    }

    public static void Show(JsonTree item, EventDelegate.Callback cb)
    {
		var context = JsonTree.Create("item", item, "cb", cb);
        UIMgr.instance.ShowUI("BuyUI", context);
    }

}
