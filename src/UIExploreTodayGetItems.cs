/*
 * Dark modal listing today's exploration gains under two tabs: "finding", and every other tab
 * showing the rest. OnShow selects the tab named by the "type" show parameter. The tab listener
 * rebuilds the list from the explore controller's today totals, using each item's configured type
 * to separate findings from other items.
 */
using UnityEngine;
using System;

public class UIExploreTodayGetItems : XUI
{
    private UIExploreTodayGetItems()
    {
        animationMode = ANIMATION_MODE.ALPHA;
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_exploreCtrl = GlobalManager.main_actor.GetExploreController();

        var w_funcBtns = xWidget<UIToggleEx>("FuncBtns");

        w_funcBtns.SetListener(() =>
        {
            UpdateItems(w_funcBtns.currentTab.name);
        });

        string type = e.ps.GetString("type");
        w_funcBtns.SetTab(type);
    }

    private void UpdateItems(string type)
    {
        JsonTree toShowItems = new JsonTree();

        JsonTree actorTodayGetItems = m_exploreCtrl.GetTodayGetItems();
        JsonTree itemConfig = ConfigManager.GetConfig("item");

        foreach (var value in actorTodayGetItems)
        {
            JsonTree itemTypeCfg = itemConfig.GetSubJsonTree(value.Key);

            int count = Convert.ToInt32(value.Value);

            // Keeps only findings on the "finding" tab and only non-findings on any other tab.
            if ((type == "finding" && itemTypeCfg.GetEnum<ITEM_TYPE>("type") != ITEM_TYPE.FINDING)
                || (type != "finding" && itemTypeCfg.GetEnum<ITEM_TYPE>("type") == ITEM_TYPE.FINDING))
            {
                continue;
            }

            toShowItems.AddInt(value.Key, count);
        }

        GameObject panel = gameObject.FindSubObjectRecursive("Items");

        // The empty-list message depends on the tab.
        if (type == "finding")
        {
            ShowItemList(panel, toShowItems, Localization.Get("s_today_not_get_findings"));
        }
        else
        {
            ShowItemList(panel, toShowItems, Localization.Get("s_today_not_get_items"));
        }
    }

    private void ShowItemList(GameObject panel, JsonTree items, string tips)
    {
        // An empty list hides ItemList and shows Tips with the given localized message.
        if (items.Count == 0)
        {
            panel.FindSubObject("ItemList").SetActive(false);
            GameObject tipObject = panel.FindSubObject("Tips");
            tipObject.SetActive(true);
            tipObject.GetComponentInChildren<UILabel>().text = tips;
            return;
        }

        GameObject itemList = panel.FindSubObject("ItemList");
        itemList.SetActive(true);
        panel.FindSubObject("Tips").SetActive(false);
        XList list = itemList.GetComponentInChildren<XList>();

        // The list is resized to the entry count first; boxes are filled in the JsonTree's
        // enumeration order, with their counts shown.
        list.Resize(items.Count);
        int index = 0;

        foreach (var value in items)
        {
            var box = list[index++].GetComponent<XViewBox>();

            box.showCount = true;
            box.SetItem(value.Key, Convert.ToInt32(value.Value));
        }
    }

    ExploreController m_exploreCtrl;
}
