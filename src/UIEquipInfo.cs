/*
 * Shows one equipment item's details in a dark modal popup and chooses which single action button
 * the "FuncBtn" group displays. OnShow reads the item, soul equip, hero and slot id from the show
 * parameters and caches the main actor's item and soul-equip controllers. UpdateUI then sets the
 * button, name, owned count, level limit and property list. An "item_compound" event reruns
 * UpdateUI so the counts follow compounding. Equipping goes through the soul-equip controller,
 * whose callback closes this popup and notifies "SoulEquipCompoundUI". Closing also closes
 * "EquipCompoundUI".
 */
using System;
using UnityEngine;

public class UIEquipInfo : XUI
{
    private UIEquipInfo()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.ALPHA;

        // Registers the four buttons as alternatives in the "FuncBtn" switch group, so each
        // SwitchUI call in UpdateUI shows exactly one of them.
        AddSwitchUI("FuncBtn", "EquipOnBtn");
        AddSwitchUI("FuncBtn", "OpenCompoundUI");
        AddSwitchUI("FuncBtn", "DetailBtn");
        AddSwitchUI("FuncBtn", "OkBtn");
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Reruns UpdateUI with the fields OnShow last stored, so the owned count and the
        // equip/compound choice update after compounding.
        UIMgr.instance.eventService.SetEventListener(
            "item_compound",
            this,
            (XEvent e) =>
            {
                UpdateUI();
            }
        );
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_itemCtrl = GlobalManager.main_actor.GetItemController();
        m_soulEquipCtrl = GlobalManager.main_actor.GetSoulEquipController();

        // Any of these may be absent; UpdateUI branches on whether m_hero is null.
        m_item = e.ps.GetSubJsonTree("equip");
        m_soulEquip = e.ps.GetSubJsonTree("soulEquip");
        m_hero = e.ps.GetSubJsonTree("hero");
        m_slot_id = e.ps.GetInt("slot_id");

        UpdateUI();
    }

    private void UpdateUI()
    {
        // With a hero and an item whose "slot_id" is empty, shows Equip or Compound; with a hero
        // and a non-empty slot_id, shows only OK; without a hero, shows the Detail button.
        if (m_hero != null)
        {
            var slot_id = m_item.GetString("slot_id");
            if (string.IsNullOrEmpty(slot_id))
            {
                // Owning at least one copy allows equipping. With zero, the button opens
                // EquipCompoundUI, labelled "compound" when the item lists required items and
                // "item source" otherwise.
                if (m_itemCtrl.GetItemCount(m_item.GetString("id")) > 0)
                {
                    ShowEquipBtn();
                }
                else
                {
                    SwitchUI("FuncBtn", "OpenCompoundUI");

                    var need_item = m_item.GetStringList("need_item");

                    if (need_item.Count > 0)
                    {
                        xLabel("OpenCompoundUI").SetTextKey("s_compound");
                    }
                    else
                    {
                        xLabel("OpenCompoundUI").SetTextKey("s_item_source");
                    }

                    xButton("OpenCompoundUI").SetListener(() =>
                    {
                        UIMgr.instance.ShowUI("EquipCompoundUI", JsonTree.Create("hero", m_hero, "item", m_item));
                    });
                }
            }
            else
            {
                SwitchUI("FuncBtn", "OkBtn");

                xButton("OkBtn").SetListener(() =>
                {
                    CloseUI();
                });
            }
        }
        else
        {
            SwitchUI("FuncBtn", "DetailBtn");

            xButton("DetailBtn").SetListener(() =>
            {
            });
        }

        // Runs for every button branch.
        xLabel("EquipName").SetTextKey(m_item.GetString("name"));
        xLabel("ItemCount").text = string.Format(Localization.Get("s_has_item_count"), m_itemCtrl.GetItemCount(m_item.GetString("id")));
        var limit_level = m_item.GetInt("limit_level");
        xLabel("LimitLevel").text = string.Format(Localization.Get("s_on_equip_limit_level"), limit_level.ToString());

        // The limit turns red only when a hero is given and its level is below limit_level, e.g.
        // level 9 against limit 10. Equal levels, or no hero, show green.
        if (m_hero != null && heroLevel < limit_level)
        {
            xLabel("LimitLevel").color = Color.red;
        }
        else
        {
            xLabel("LimitLevel").color = Color.green;
        }

        xWidget<XViewBox>("Header").SetItem(m_item);
        UpdateEquipDetail();
    }

    //显示道具属性
    private void UpdateEquipDetail()
    {
        // Rebuilds the "BaseProperty" layout from scratch each call; any exception is logged and
        // the rest of the rebuild is skipped.
        try
        {
            GameObject desc = gameObject.FindSubObjectRecursive("Desc");
            XLayout layout = xWidget<XLayout>("BaseProperty");
            layout.Clear();
            layout.auto_adjust_size = false;
            layout.SetCSSTag("equip");

            string desc_key = m_item.GetString("desc");
            JsonTree num_cfg = m_item.GetSubJsonTree("n_cp");
            // With an "n_cp" table, each key becomes a row with a localized name and its value,
            // and the description goes to the separate "Desc" label. Without one, "Desc" is hidden
            // and the localized description becomes a layout row.
            if (num_cfg != null)
            {
                foreach (var value in num_cfg)
                {
                    XLayout w_horizontalLayout = layout.AddHorizontal();
                    w_horizontalLayout.AddHorizontal().SetCSSTag("equip/prop_name").AddTextKey(value.Key);
                    w_horizontalLayout.AddHorizontal().SetCSSTag("equip/prop_value").AddText(value.Value.ToString());
                }

                desc.SetActive(true);
                desc.GetComponent<UILabel>().SetTextKey(desc_key);
            }
            else
            {
                desc.SetActive(false);
                layout.AddHorizontal().SetCSSTag("equip/item_desc").AddText(Localization.Get(desc_key));
            }

            layout.Layout();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void ShowEquipBtn()
    {
        SwitchUI("FuncBtn", "EquipOnBtn");

        //道具装备按钮监听
        xButton("EquipOnBtn").SetListener(() =>
        {
            // Runs after the controller finishes the equip call: this popup closes first, then
            // SoulEquipCompoundUI learns which slot received which item.
            UIEventCallback callback = (JsonTree o) =>
            {
                CloseUI();

                UIMgr.instance.OnEvent("SoulEquipCompoundUI", "NotifyOnEquip",
                    JsonTree.Create(
                        "slot_id", m_slot_id,
                        "item", m_item
                    ));
            };

            // Uses m_hero and m_soulEquip from OnShow; this button is only shown when m_hero is
            // non-null.
            m_soulEquipCtrl.OnEquip(m_hero, m_soulEquip.GetString("id"), m_item.GetString("id"), m_slot_id, callback);
        });
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
        // Also closes EquipCompoundUI, which the compound button may have opened on top.
        UIMgr.instance.CloseUI("EquipCompoundUI");
    }

    protected override void OnClickScreen()
    {
        CloseUI();
    }

    private int heroLevel
    {
        get
        {
            // Only read when m_hero is non-null, as checked in UpdateUI.
            return m_hero.GetInt("level");
        }
    }

    private JsonTree m_item;
    private JsonTree m_soulEquip;
    private JsonTree m_hero;
    private int m_slot_id;
    private ItemController m_itemCtrl;
    private SoulEquipController m_soulEquipCtrl; 
}
