/*
 * Shows where an item comes from: its name, icon, a count line, and either a clickable list of
 * drop levels or a plain source description. OnShow caches the mainline and item controllers and
 * the item tree from the show parameters, then builds everything in UpdateUI. The static
 * ShowItemOutputUI overloads open it from an item tree or from an item id looked up in config, and
 * clicking the screen closes it.
 */
using UnityEngine;



public class UIItemOutput : XUI
{
#region INNER
    private JsonTree m_curItem;

    private MainlineController m_mainlineCtrl;
    private ItemController m_itemCtrl;
#endregion //INNER

#region CONSTRUCTOR
    UIItemOutput()
    {
        // Modal with a darkened backdrop and a fade animation.
        modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.ALPHA;
    }
#endregion //CONSTRUCTOR

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_mainlineCtrl = GlobalManager.main_actor.GetMainlineController();
        m_itemCtrl = GlobalManager.main_actor.GetItemController();

        m_curItem = e.ps.GetSubJsonTree("item");
        UpdateUI();
    }

    private void UpdateUI()
    {
        // ItemName
        NGUIEx.SetTextKey(this.xWidget<UILabel>("ItemName"), m_curItem.GetString("name"));

        // Item
        this.xWidget<XViewBox>("Item").SetItem(m_curItem);

        // Count
        var itemId = m_curItem.GetString("id");
        var itemCount = m_itemCtrl.GetItemCount(itemId);
        var heroCtrl = GlobalManager.main_actor.GetHeroController();
        // Hero memory items show the owned count against a target count; other types show only the
        // owned count.
        if (m_curItem.GetEnum<ITEM_TYPE>("type") == ITEM_TYPE.HERO_MEMORY) // 回忆碎片
        {
            int activeCount = 0;
            var heroId = m_curItem.GetString("hero_id");
            if (heroId == string.Empty) // 只要拥有即可
            {
                this.xWidget<UILabel>("Count").text = string.Format(Localization.Get("s_has_item_count"), itemCount);
            }
            else
            {
                // 英雄亲密度数量
                var hero = heroCtrl.GetHeroByID(heroId);
                // For a hero not yet owned, the target is activate_item_count from the hero's
                // object config.
                if (hero == null)
                {
                    var config = ConfigManager.GetConfig("object", heroId);
                    // 只取第一个回忆激活
                    activeCount = config.GetInt("activate_item_count");
                }
                else // 未激活回忆
                {
                    // For an owned hero the target is this item's entry in the next memory's
                    // need_item list; for example, needs of 3 of another item and 5 of this one
                    // give 5. With no next memory or no matching entry the target stays 0, and if
                    // the id appears twice the last entry wins.
                    var needActivateMemoryConfig = MemoryController.GetNextMemoryNeedActivate(hero);
                    if (needActivateMemoryConfig != null)
                    {
                        var needItems = needActivateMemoryConfig.GetStringList("need_item");
                        var needItemIdCountArray = JsonTree.ToID_CountArray(needItems);
                        for (int i = 0; i < needItemIdCountArray.Count; i++)
                        {
                            if (needItemIdCountArray[i].id == itemId)
                            {
                                activeCount = needItemIdCountArray[i].count;
                            }
                        }
                    }
                }
 
                this.xWidget<UILabel>("Count").text = string.Format(Localization.Get("s_item_n_and_max_count"), itemCount, activeCount);
            }
        }
        else
        {
            this.xWidget<UILabel>("Count").text = string.Format(Localization.Get("s_has_item_count"), itemCount);
        }

        // 掉落LevelList
        var droplist = GameObjectEx.FindSubObjectRecursive(gameObject, "DropLevelList");
        var dropDesc = GameObjectEx.FindSubObjectRecursive(gameObject, "DropSourceDesc");
        var dropLevels = m_curItem.GetSubJsonTree("drop_levels");
        var dropSourceDesc = m_curItem.GetString("drop_source_desc");
        // A present drop_levels tree shows the level list and hides the description; otherwise
        // only the description label is shown.
        if (dropLevels != null)
        {
            droplist.SetActive(true);
            dropDesc.SetActive(false);
            var xlist = droplist.GetComponent<XList>();
            // Sized to the entry count so index i matches each slot.
            xlist.Resize(dropLevels.Count);
            int i = 0;

            foreach (var kv in dropLevels)
            {
                var jt = kv.Value as JsonTree;
                var areaId = jt.GetString("area_id");
                var dungeonId = jt.GetString("dungeon_id");
                var levelID = jt.GetString("level_id");

                xlist[i].GetComponent<XOutputLevel>().SetLevel(levelID);
                // levelID is declared inside the loop, so each listener captures its own level and
                // opens it through the mainline controller.
                xlist[i].GetComponent<XOutputLevel>().SetListener(null, (o) =>
                {
                    m_mainlineCtrl.ShowLevelUI(levelID, true);
                });
                ++i;
            }
        }
        else
        {
            droplist.SetActive(false);
            dropDesc.SetActive(true);
            NGUIEx.SetTextKey(dropDesc.GetComponent<UILabel>(), dropSourceDesc);
        }
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();
        CloseUI();
    }

    public static void ShowItemOutputUI(JsonTree item)
    {
        UIMgr.instance.ShowUI("ItemOutputUI", JsonTree.Create("item", item));
    }

    public static void ShowItemOutputUI(string id)
    {
        UIMgr.instance.ShowUI("ItemOutputUI", JsonTree.Create("item", ConfigManager.GetConfig("item", id)));
    }
}
