/*
 * Shows one item's details: its name, owned count, icon header, stat rows or description, a sell
 * button with its price, and a context button whose label and target depend on the item. OnShow
 * stores the item tree from the show parameters and the item controller, then calls UpdateUI,
 * which also reruns whenever the player's items property changes. UpdateUI rebuilds the property
 * layout through UpdateItemDetail partway through, then sets up the sell and function buttons from
 * the current owned count.
 */
using UnityEngine;

using System;


public class UIItemDetail : XUI
{
#region INNER
    private JsonTree    m_item;
    /// <summary>
    /// Read from the main actor on every show; UpdateUI uses it for the owned count and the
    /// compound check.
    /// </summary>
    private ItemController m_itemCtrl;
#endregion //INNER

#region CONSTRUCTOR
    UIItemDetail()
    {
        animationMode = ANIMATION_MODE.NONE;
    }
#endregion //CONSTRUCTOR

    protected override void OnStart()
    {
        base.OnStart();
    }


    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_itemCtrl = GlobalManager.main_actor.GetItemController();
        // Every later step reads from this tree, and it stays fixed while the screen is shown.
        m_item = e.ps.GetSubJsonTree("item");

        // 物品变化时，更新UI
        {
            var propCtrl = GlobalManager.main_actor.GetPropController();
            // The callback reruns the whole UpdateUI, so the count, sell button and function
            // button all follow the new item totals.
            propCtrl.SetPropertyChangeEventListener("items", this, (xe) => {UpdateUI();});
        }

        UpdateUI();
    }

    private void UpdateUI()
    {
        // 装备名称
        NGUIEx.SetTextKey(xLabel("EquipName"), m_item.GetString("name"));

        // 已拥有数量
        var cnt = m_itemCtrl.GetItemCount(m_item.GetString("id"));
        xLabel("ItemCount").text = string.Format(Localization.Get("s_has_item_count"), cnt);

        this.xWidget<XViewBox>("Header").SetItem(m_item);

        UpdateItemDetail();

        // 出售
        var saleBtn = GameObjectEx.FindSubObjectRecursive(gameObject, "SaleBtn");
        var priceObj = GameObjectEx.FindSubObjectRecursive(gameObject, "Price");

        if (m_item.GetBool("can_sale"))
        {

            priceObj.SetActive(true);
            priceObj.GetComponentInChildren<XItemPricePanel>().SetPrice(m_item);

            saleBtn.SetActive(true);
            // With none owned the button stays visible but disabled, and this branch sets no click
            // listener.
            if( cnt == 0)
            {
                saleBtn.GetComponentInChildren<UIButton>().isEnabled = false;
            }
            else
            {
                saleBtn.GetComponentInChildren<UIButton>().isEnabled = true;
                NGUIEx.SetListener(saleBtn.GetComponent<UIButton>(),
                                   () => { UISaleItem.ShowSaleItemUI(m_item); });
            }
        }
        else
        {
            priceObj.SetActive(false);
            saleBtn.SetActive(false);
        }

        // 功能按钮
        var btnObj = GameObjectEx.FindSubObjectRecursive(gameObject, "FuncBtn");
        // Reset to enabled on every pass because only the sub_type 1 branch disables it; without
        // this, a button disabled at zero count would stay disabled after items are gained and
        // UpdateUI reruns.
        btnObj.GetComponent<UIButton>().isEnabled = true;

        ITEM_TYPE type = m_item.GetEnum<ITEM_TYPE>("type");

        // 装备
        if (type == ITEM_TYPE.EQUIP && m_itemCtrl.IsCanCompoundByOthers(m_item))
        {
            NGUIEx.SetTextKey(btnObj.GetComponentInChildren<UILabel>(), "s_compound");
            NGUIEx.SetListener(btnObj.GetComponent<UIButton>(), 
                               () => { UIMgr.instance.ShowUI("EquipCompoundUI", JsonTree.Create("item", m_item)); });
        }
        // 扩展物品
        else if (m_item.GetInt("sub_type") == 1)
        {
            NGUIEx.SetTextKey(btnObj.GetComponentInChildren<UILabel>(), "s_use");
            NGUIEx.SetListener(btnObj.GetComponent<UIButton>(), 
                               () => { UIMgr.instance.ShowUI("AddHeroExpUI", JsonTree.Create("item", m_item)); });

            // Using needs at least one owned; the listener is still set but the button is
            // disabled.
            if (cnt == 0)
            {
                btnObj.GetComponent<UIButton>().isEnabled = false;
            }
        }
        else
        {
            NGUIEx.SetTextKey(btnObj.GetComponentInChildren<UILabel>(), "s_detail");
            NGUIEx.SetListener(btnObj.GetComponent<UIButton>(), 
                               () => { UIMgr.instance.ShowUI("EquipCompoundUI", JsonTree.Create("item", m_item)); });
        }
    }

    /// <summary>
    /// 1、如果是属性物品，显示属性，并将详情置为属性类型
    /// 2、不是属性物品，只显示详情
    /// <summary>
    private void UpdateItemDetail()
    {
        // Any failure is logged and swallowed, so UpdateUI still goes on to set up the sell and
        // function buttons.
        try
        {
            var detailObj = GameObjectEx.FindSubObjectRecursive(gameObject, "Desc");
            var props     = this.xWidget<XLayout>("BaseProperty");

            // Cleared first because UpdateUI reruns on item changes and would otherwise append
            // duplicate rows.
            props.Clear();
            props.auto_adjust_size = false;

            string desc = m_item.GetString("desc");
            var nps = m_item.GetSubJsonTree("n_cp");

            // 属性类物品
            if (nps != null && nps.Count > 0)
            {
                foreach (var v in nps)
                {
                    // Values are converted to float and zeros are skipped; for example, entries
                    // with values 12 and 0 yield a single row showing 12.
                    var value = Convert.ToSingle(v.Value);
                    if (value == 0)
                    {
                        continue;
                    }

                    var hlayout = props.AddHorizontal();
                    hlayout.AddHorizontal().SetCSSTag("equip/prop_name").AddTextKey(v.Key);
                    hlayout.AddHorizontal().SetCSSTag("equip/prop_value").AddText(value.ToString());
                }

                // When stat rows exist, the description goes to the separate Desc label; otherwise
                // it is localized and added as the only layout row.
                detailObj.SetActive(true);
                NGUIEx.SetTextKey(detailObj.GetComponent<UILabel>(), desc);
            }
            else
            {
                detailObj.SetActive(false);
                props.AddHorizontal().SetCSSTag("equip/item_desc").AddText(Localization.Get(desc));
            }

            props.Layout();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

#region EVENT HANDLERS
    protected override void OnClose(XEvent e) {
        base.OnClose(e);
    }
#endregion //EVENT HANDLERS
}
