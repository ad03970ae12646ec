/*
 * Lets the player craft an item by walking down its recipe tree. A stack holds the path from the
 * requested item to the one being viewed, and the header draws that path. A craftable item shows
 * its materials, owned counts and money cost; a plain material shows the levels that drop it or a
 * text source. Clicks only edit the stack and set m_needUpdate, and SmartUpdate then rebuilds
 * everything through UpdateUI. A successful craft plays a flying animation and then steps back up
 * one level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIEquipCompound : XUI
{
    private JsonTree m_curItem;
    private JsonTree m_hero;
    private JsonTree m_targetItem;

    private ItemController         m_itemCtrl;
    private MainlineController     m_mainlineCtrl;
    private PropController         m_psCtrl;

    /// <summary>
    /// The bottom entry is the item the screen was opened for, and the top is m_curItem.
    /// BackToLastItem never pops the bottom entry.
    /// </summary>
    private Stack<JsonTree>    m_itemStack = new Stack<JsonTree>();

    /// <summary>
    /// Set by every click handler and by the craft animation; SmartUpdate rebuilds the UI once and
    /// clears it.
    /// </summary>
    public bool m_needUpdate;

    private UIEquipCompound()
    {
        this.AddSwitchUI("subPanel", "CompoundContent");
        this.AddSwitchUI("subPanel", "SourceContent");
        this.animationMode = ANIMATION_MODE.ALPHA;

        this.m_needUpdate = false;
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Starts the SmartUpdate calls that act on m_needUpdate.
        this.StartSmartUpdate();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        this.m_itemCtrl = GlobalManager.main_actor.GetItemController();
        this.m_mainlineCtrl = GlobalManager.main_actor.GetMainlineController();
        this.m_psCtrl = GlobalManager.main_actor.GetPropController();

        this.m_targetItem = e.ps.GetSubJsonTree("item");
        this.SetCurItem(m_targetItem);
        this.m_hero = e.ps.GetSubJsonTree("hero");

        // The stack is reset on every show, so navigation from an earlier opening does not carry
        // over.
        this.m_itemStack.Clear();
        this.m_itemStack.Push(this.m_curItem);
        this.UpdateUI();
    }

    private void UpdateUI()
    {
        try
        {
            // 更新ItemHeader
            {
                var itemList = this.xWidget<XList>("HeaderItemList");
                itemList.Resize(this.m_itemStack.Count);

                var seperatorList = this.xWidget<XList>("HeaderSymbolList");
                // Separators sit between header items, so there is one fewer than the stack depth.
                seperatorList.Resize(this.m_itemStack.Count - 1);

                // A Stack enumerates from the top, so the counter runs backwards. For [target, A,
                // B] with B on top, B fills slot 2, A slot 1 and target slot 0, and only slot 2,
                // the current item, gets the select border.
                int xIndex = this.m_itemStack.Count - 1;
                foreach (JsonTree itemCfg in m_itemStack)
                {
                    {
                        
                        var item = itemCfg;
                        var xItem = itemList[xIndex].GetComponentInChildren<XViewBox>();
                        xItem.SetItem(item);
                        xItem.showTip = false;
                        if (xIndex == this.m_itemStack.Count - 1)
                        {
                            itemList[xIndex].gameObject.FindSubObjectRecursive("selectBorder").SetActive(true);
                        }
                        else
                        {
                            itemList[xIndex].gameObject.FindSubObjectRecursive("selectBorder").SetActive(false);
                        }

                        xItem.SetListener(null, (u) =>
                        {
                            this.SetCurItem(item);
                            // Clicking a header item pops everything above it, making it the
                            // current item again. The comparison is by reference, so the item must
                            // be the same instance that was pushed.
                            while (this.m_itemStack.Peek() != item)
                            {
                                this.m_itemStack.Pop();
                            }
                            this.m_needUpdate = true;
                        });
                    }
                    --xIndex;
                }
            }

            // need_item is a flat list of id and count pairs. For example, [a, 3, b, 1] gives two
            // materials, 3 of a and 1 of b, and the tree sprite equip_craft_2.
            List<string> needItemList = this.m_curItem.GetStringList("need_item");
            int needItemCount = needItemList.Count / 2;

            // An item with no materials cannot be crafted here, so the source panel is shown
            // instead.
            if (needItemCount > 0)
            {
                this.SwitchUI("subPanel", "CompoundContent", false);
                
                this.xWidget<UILabel>("EquipName").SetTextKey(this.m_curItem.GetString("name"));
                this.xWidget<XViewBox>("Equip").SetItem(this.m_curItem);
                this.xWidget<UISprite>("TreeLine").SetSpriteName("equip_craft_" + needItemCount);
                this.xWidget<UISprite>("TreeLine").MakePixelPerfect();

                var xMaterialItemList = this.xWidget<XList>("MaterialItemList");
                xMaterialItemList.Resize(needItemCount);
                for (int i = 0; i < needItemCount; ++i)
                {
                    int index = i * 2;

                    JsonTree item = ConfigManager.GetConfig("item", needItemList[index]);
                    var xItem = xMaterialItemList[i].GetComponentInChildren<XViewBox>();
                    xItem.showTip = false;
                    xItem.SetItem(item);
                    // Picking a material makes it current and pushes the handler's argument,
                    // moving one level down the tree.
                    xItem.SetListener(item, (o) =>
                    {
						this.SetCurItem(item);
                        this.m_itemStack.Push(o);
                        this.m_needUpdate = true;
                    });

                    int ownCount = this.m_itemCtrl.GetItemCount(needItemList[index]);
                    // Shown as owned over required, e.g. 2/3.
                    xMaterialItemList[i].GetWidget<UILabel>("num").text = ownCount.ToString() + "/" + needItemList[index + 1].ToString();
                }

                // Crafts whatever item is current when the button is pressed. The animation starts
                // only from OnCompound's callback.
                this.xButton("CompoundBtn").SetListener(() =>
                {
                    JsonTree item = this.m_curItem;
                    this.m_itemCtrl.OnCompound(item, (o) =>
                    {
                        PlayCompoundAnimation(item);                        
                        
                    });
                });

                int price = this.m_curItem.GetInt("need_money");
                var xPrice = this.xWidget<XTitleLable>("Price");
                xPrice.SetText(price.ToString());
                // The price turns red when current money is below it.
                if (this.m_psCtrl.GetInt("money") < price)
                {
                    xPrice.SetValueColor(XColorTable.NameToColor("red"));
                }
                else
                {
                    xPrice.SetValueColor(XColorTable.NameToColor("white"));
                }
            }
            else
            {
                this.SwitchUI("subPanel", "SourceContent", false);

                this.xWidget<UILabel>("ItemName").SetTextKey(this.m_curItem.GetString("name"));
                this.xWidget<XViewBox>("Item").SetItem(this.m_curItem);

                GameObject dropLevelListNode = this.gameObject.FindSubObjectRecursive("DropLevelList");
                GameObject dropSourceDescNode = this.gameObject.FindSubObjectRecursive("DropSourceDesc");

                JsonTree dropLevelList = m_curItem.GetSubJsonTree("drop_levels");
                string dropSourceDescKey = m_curItem.GetString("drop_source_desc");
                // Drop levels take precedence; the description key is used only when the item has
                // no drop_levels tree.
                if (dropLevelList != null)
                {
                    dropLevelListNode.SetActive(true);
                    dropSourceDescNode.SetActive(false);

                    var dropLevelXList = dropLevelListNode.GetComponent<XList>();
                    dropLevelXList.Resize(dropLevelList.Count);

                    int i = 0;
                    // Each child of drop_levels is a level record. Its row shows that level and
                    // opens the level's UI when tapped.
                    foreach (var kv in dropLevelList)
                    {
                        JsonTree dropLevel = kv.Value as JsonTree;
                        string areaID = dropLevel.GetString("area_id");
                        string dungeonID = dropLevel.GetString("dungeon_id");
                        string levelID = dropLevel.GetString("level_id");

                        dropLevelXList[i].GetComponent<XOutputLevel>().SetLevel(levelID);
                        dropLevelXList[i].GetComponent<XOutputLevel>().SetListener(null, (o) =>
                        {
                            this.m_mainlineCtrl.ShowLevelUI(levelID, true);
                        });
                        ++i;
                    }
                }
                else
                {
                    dropLevelListNode.SetActive(false);
                    dropSourceDescNode.SetActive(true);

                    dropSourceDescNode.GetComponent<UILabel>().SetTextKey(dropSourceDescKey);
                }

                this.xButton("GoBackBtn").SetListener(() =>
                {
                    // Back moves up one recipe level and closes the screen only when the requested
                    // item is current.
                    if (this.m_itemStack.Count > 1)
                    {
                        this.BackToLastItem();
                    }
                    else
                    {
                        this.CloseUI();
                    }
                });
            }

        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void BackToLastItem()
    {
        if(this.m_itemStack.Count > 1)
        {
            this.m_itemStack.Pop();
            this.SetCurItem(this.m_itemStack.Peek());
            this.m_needUpdate = true;
        }
    }

    /// <summary>
    /// Rebuilds once, however many times the flag was set since the last call.
    /// </summary>
    protected override void SmartUpdate()
    {
        if (this.m_needUpdate)
        {
            this.UpdateUI();
            this.m_needUpdate = false;
        }
    }

    private void SetCurItem(JsonTree item)
    {
        this.m_curItem = item;
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e); 
        // Closing this screen also closes EquipUI.
        UIMgr.instance.CloseUI("EquipUI");
    }

    /// <summary>
    /// Flies clones of the current material views onto the Equip view. When they land, the previous
    /// recipe level, if any, becomes current again and the UI is rebuilt. The item_compound event
    /// fires only when the crafted item is the instance the screen was opened for, not an
    /// intermediate material.
    /// </summary>
    private void PlayCompoundAnimation(JsonTree item)
    {
        var xEquip = gameObject.FindSubObjectRecursive("Equip");
        var materialItemList = gameObject.FindSubObjectRecursive("MaterialItemList").GetSubObjects();
        var flyItemList = new List<GameObject>();
        foreach (var materialItem in materialItemList)
        {
            flyItemList.Add(materialItem.GetComponentInChildren<XViewBox>().gameObject);
        }

        UIFlyGameObjectList.FlyToClone(flyItemList, xEquip.transform.position, 0.5f, 0, 1.0f, 
            delegate () 
            {
                this.m_needUpdate = true;
                this.BackToLastItem();
                UIMgr.instance.ShowMessage("s_compound_success");
                if (item == this.m_targetItem)
                {
                    UIMgr.instance.eventService.FireEvent("item_compound", JsonTree.Create("item", item));
                }
            });
    }
}
