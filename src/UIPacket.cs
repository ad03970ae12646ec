/*
 * Shows the main actor's bag as a grid of view boxes, with one tab per item category. OnStart
 * binds the category toggle so that each tab sets m_type and rebuilds the grid. OnShow caches the
 * item controller and the actor level, subscribes to item changes and selects the consumable tab.
 * UpdateCurrentCategory gets every configured item of the current type from GetItemsByType and
 * fills or clears each slot. Clicking a slot either reports the level it needs or highlights it
 * and opens the item detail screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIPacket : XUI
{
    private XViewBox m_selected = null;

    private UIToggleEx m_toggle = null;
    private ItemController m_itemCtrl = null;
    /// <summary>
    /// Read once per OnShow, so level locks reflect the level at show time and not later level-ups.
    /// </summary>
    private int m_actorLevel = 0;

    private UIPacket()
    {
        isNeedGoBack = true;
		uiType = UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart()
    {
        base.OnStart();

        try
        {
            m_toggle = xWidget<UIToggleEx>("Category");
            m_toggle.SetListener(() => {
                // Tab names map to item categories; a tab with any other name leaves m_type and
                // the grid unchanged.
                switch (m_toggle.currentTab.name)
                {
                case "consumable":
                    m_type = ITEM_TYPE.CONSUMABLE;
                    UpdateCurrentCategory();
                    break;
                case "material":
                    m_type = ITEM_TYPE.MATERIAL;
                    UpdateCurrentCategory();
                    break;
                case "equip":
                    m_type = ITEM_TYPE.EQUIP;
                    UpdateCurrentCategory();
                    break;
                case "hero_memory":
                    m_type = ITEM_TYPE.HERO_MEMORY;
                    UpdateCurrentCategory();
                    break;
                }
            });
        }
        catch(Exception e)
        {
            GlobalManager.LogException(e);
        }
        
    }

    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);

            // 监听物品变化
            GlobalManager.main_actor.GetPropController().SetPropertyChangeEventListener(
                "items",
                this,
                (XEvent xe) => {
                    // Rebuilds the whole current category on any change to the actor's items, so
                    // counts, grey state and order follow gains and losses while the bag is open.
                    UpdateCurrentCategory();
                });

            // 缓存
            m_itemCtrl = GlobalManager.main_actor.GetItemController();
            m_actorLevel = GlobalManager.main_actor.GetMainActorController().level;

            // 显示系统导航栏
            UIMgr.instance.ShowUI("SystemBar", JsonTree.Create("bk_type", "default"));

            // 显示消耗品分类
            m_toggle.SetTab("consumable");
        }
        catch(Exception exp)
        {
            GlobalManager.LogException(exp);
        }
        
    }

/*******  以下是具体实现  ***********/
    private void UpdateUI()
    {
        try
        {
            UpdateCurrentCategory();
        }
        catch(Exception e)
        {
            GlobalManager.LogException(e);
        }   
    }

    // 刷新当前分类下所有物品
    void UpdateCurrentCategory()
    {
        // 滚动到第一个位置
        xWidget<UIScrollView>("Packet").ResetPosition();

        List<JsonTree> items = GetItemsByType (m_type);
        
        XList list = xWidget<XList> ("list");
        // The list only grows. Switching to a smaller category keeps the extra slots and clears
        // them below, so 8 slots with 5 items leaves slots 5 to 7 empty.
        if(list.count < items.Count)	
        {
            list.Resize(items.Count);
        }
        for (int a = 0; a < list.count; ++a)
		{
            XViewBox viewBox = list[a].GetComponentInChildren<XViewBox>();
            viewBox.showTip = false;
            if(a<items.Count)
            {
                JsonTree item = items[a];
                string item_id = item.GetString("id");
                JsonTree config = ConfigManager.GetConfig("item", item_id);
                int itemLimitLevel = config.GetInt("limit_level");
                viewBox.SetItem (item);
                // The count comes from the controller, so a slot built from the config of an
                // unowned item shows grey with no count text.
                int item_count = m_itemCtrl.GetItemCount(item_id);
                if (item_count > 0)
                {
                    viewBox.SetGray(false);
                    viewBox.SetRbText(item_count.ToString ());
                }
                else
                {
                    viewBox.SetGray(true);
                    ITEM_TYPE itemtype = item.GetEnum<ITEM_TYPE > ("type");
                    // Only equipment and materials get the level lock. An unowned equip that can
                    // be compounded shows the plus marker instead, even below its level.
                    if(itemtype == ITEM_TYPE.EQUIP)
                    {
                        if (m_itemCtrl.IsCanCompound(item_id))
                        {
                            viewBox.SetRTPlus(true);
                        }
                        else if (m_actorLevel < itemLimitLevel)
                        {
                            viewBox.ShowIcon(false);
                            viewBox.SetLock(true);
                            viewBox.SetMidText(string.Format(Localization.Get("s_packet_s_n_level_activate"), itemLimitLevel));
                        }
                    }
                    else if(itemtype == ITEM_TYPE.MATERIAL)
                    {
                        if (m_actorLevel < itemLimitLevel)
                        {
                            viewBox.ShowIcon(false);
                            viewBox.SetLock(true);
                            viewBox.SetMidText(string.Format(Localization.Get("s_packet_s_n_level_activate"), itemLimitLevel));
                        }
                    }

                }

                // The closure captures item_count and itemLimitLevel as they were at this refresh;
                // the next refresh rebinds every slot.
                viewBox.SetListener(null, (JsonTree e) => {
                    // Blocks only items that are both unowned and above the actor's level; owned
                    // items open at any level.
                    if (item_count <= 0 && m_actorLevel < itemLimitLevel)
                    {
                        UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_item_no_activate"),itemLimitLevel));
                        return ;
                    }

                    // XViewBox.s_current is taken as the box just clicked; the old highlight is
                    // cleared first, so at most one slot stays selected.
                    if (m_selected != XViewBox.s_current)
					{
						if (m_selected != null)
							m_selected.SetSelected (false);
						m_selected = XViewBox.s_current;
						if (m_selected != null)
							m_selected.SetSelected (true);
					}
					UIMgr.instance.ShowUI ("ItemDetailUI", JsonTree.Create ("item", item));
				});

            }
            else
            {
                viewBox.Clear();
            }
        }

    }

    // 获得指定物品分类各种状态下的物品
    List<JsonTree> GetItemsByType(ITEM_TYPE type)
    {
        List<JsonTree> arrlist_item = new List<JsonTree>();    // 已获得物品
        List<JsonTree> arrlist_compounded = new List<JsonTree>();    // 可合成物品
        List<JsonTree> arrlist_not = new List<JsonTree>();    // 未获得物品

        JsonTree configs = ConfigManager.GetConfig("item");
        foreach (KeyValuePair<string, object> pair in configs)
        {
            JsonTree config = pair.Value as JsonTree;
            ITEM_TYPE item_type = config.GetEnum<ITEM_TYPE>("type");
            if(item_type == type)
            {
                string item_id = pair.Key;
                JsonTree item = m_itemCtrl.GetItemByID(item_id);
                // No controller entry means not owned. Only equipment is checked for compounding;
                // other types go straight to the missing group.
                if (item == null)
                {
                    if (item_type == ITEM_TYPE.EQUIP)
                    {
                        if (m_itemCtrl.IsCanCompound(item_id))
                        {
                            arrlist_compounded.Add (config);
                        }
                        else
                        {
                            arrlist_not.Add (config);
                        }
                    }
                    else
                    {
                        arrlist_not.Add(config);
                    }
                }
                else
                {
                    arrlist_item.Add(item);
                }
            }
        }
        // Each group is sorted on its own and then appended, so a low-level missing item still
        // comes after every owned one.
        arrlist_item.Sort(Comparison);

        arrlist_compounded.Sort (Comparison);
        
        arrlist_not.Sort(Comparison);
        List<JsonTree> retlist = new List<JsonTree> ();
        retlist.AddRange (arrlist_item);
        retlist.AddRange (arrlist_compounded);
        retlist.AddRange (arrlist_not);
        return retlist;
    }

    private ITEM_TYPE m_type = ITEM_TYPE.ANY;

    /// <summary>
    /// Orders by limit_level ascending: 5 against 10 gives -1, so level 5 comes first. Ties return
    /// 0, and List.Sort is not stable, so items with equal levels may come out in any order.
    /// </summary>
    private int Comparison(JsonTree x, JsonTree y)
    {
        int a = x.GetInt("limit_level");
        int b = y.GetInt("limit_level");
        if (a == b){
            return 0;
        }
        else if (a > b){
            return 1;
        }else{
            return -1;
        }
    }

/*******  事件监听  **********/
    private void NotifyUpdateUI()
    {
        UpdateCurrentCategory();
    }
}
