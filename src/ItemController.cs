/*
 * Answers inventory queries over the player's "items" property subtree and sends crafting, selling
 * and experience-item requests to the server. Items are keyed by unique id, and lookups attach the
 * "item" config entry as prototype on first access. Crafting checks money first, then walks
 * recipes recursively, reserving material counts in a scratch tree so one stack is not counted for
 * two needs. Counts are summed over every stack sharing a config id.
 */
using System.Collections.Generic;
using System;

public class ItemController : XActorBehaviour
{

    /// <summary>
    /// Live inventory subtree keyed by item uid; its entries carry "id" and "count".
    /// </summary>
    private JsonTree m_items;
    private HeroController m_heroCtrl;

    protected override void OnStart()
    {
        base.OnStart();
        m_items = this.gameObject.GetPropController().GetSubJsonTree("items");
        m_heroCtrl = this.gameObject.GetHeroController();
    }

    /// <summary>
    /// Determines whether this instance is equip.
    /// </summary>
    public bool IsEquip(JsonTree item)
    {
        var type = (ITEM_TYPE)item.GetInt("type");
        return type == ITEM_TYPE.EQUIP;
    }

    /// <summary>
    /// 通过唯一的ID来获取物品，所有的物品栏字段都是从这个接口里获取得到的
    /// </summary>
    public JsonTree GetItem(string uid)
    {
        // Returns null for an unknown uid without logging; sets the prototype only when it is
        // still unset.
        JsonTree jt = m_items.GetSubJsonTree(uid);
        if (jt == null)
        {
            return null;
        }

        if (jt.prototype == null)
            jt.prototype = ConfigManager.GetConfig("item", jt.GetString("id"));
        return jt;
    }


    public void OnCompound(JsonTree item,UIEventCallback callback)
    {
        PropController propControl = GlobalManager.main_actor.GetPropController();
        // Money is checked before materials, so with both short the player sees only the money
        // message.
        if (propControl.GetInt("money") < item.GetInt("need_money"))
        {
            UIMgr.instance.ShowMessage("s_not_enough_money"); return;
        }

        if (!IsCanCompound(item.GetString("id")))
        {
            UIMgr.instance.ShowMessage("s_not_enough_items"); return;
        }

        JsonTree body = new JsonTree();
        //碎片的ID
        body.Add("item_id", item.GetString("id"));
        // The callback receives the passed item wrapped under "item" once the request returns.
        GlobalManager.requestMgr.Request("/item/compound",body,(url, body_b, error, retmsg)=>{
            if(callback!=null)
            {
                callback(JsonTree.Create("item", item));
            }
        });
    }

    public void SaleItem(string itemID,int count,EventDelegate.Callback cb)
    {
         JsonTree body = new JsonTree();
        //碎片的ID
        body.Add("item_id", itemID);
        body.Add("count",count);
        GlobalManager.requestMgr.Request("/item/saleItem",body,(url, body_b, error, retmsg)=>{
            JsonTree itemConfig = ConfigManager.GetConfig("item",itemID);
            // Diamonds are reported to analytics as sale_get_diamond times count, e.g. 5 per item
            // with 3 sold gives 15; items lacking the field or set to 0 report nothing.
            if(itemConfig != null && itemConfig.GetInt("sale_get_diamond",0) > 0)
            {
                AnalysisMgr.instance.OnRewardDiamond(itemConfig.GetInt("sale_get_diamond",0) * count,"sell_item_" + itemID);
            }
            

            if(cb != null)
            {
                cb();
            }
        });
    }

    public bool IsCanCompound(string itemID)
    {
        // A fresh scratch tree per top-level check, so reservations from an earlier check never
        // carry over.
        JsonTree itemsTemp = new JsonTree();
        return IsCanCompound(itemID,itemsTemp);
    }

    private bool IsCanCompound(string itemID,JsonTree jt)
    {
        JsonTree itemConfig = ConfigManager.GetConfig("item",itemID);
        // need_item is a flat list of id, count pairs, e.g. ["a","2","b","3"] means two of a and
        // three of b, which is why the loop steps by two.
        List<string> needItems = itemConfig.GetStringList("need_item");
        //如果第一个材料是原始材料，那么可以继续组合
        if (IsCanCompoundByOthers(itemConfig) == false) return false;
        //如果有任何的一个材料不足就返回false
        for (int i = 0; i < needItems.Count;i += 2)
        {
            
            string needitemID = needItems[i];
            int needCount = int.Parse(needItems[i + 1]);
            // Subtracts units already reserved in jt by earlier needs; e.g. holding 3 of a with 2
            // already reserved leaves 1.
            int haveCount = GetItemCount(needitemID) - jt.GetInt(needitemID);
            // When short, the units held are reserved and each missing unit must be craftable; a
            // material with no recipe, i.e. fewer than two need_item entries, makes the whole check
            // fail.
            if (haveCount < needCount)
            {
                jt.AddInt(needitemID,haveCount);
                //如果不满足合成条件，那么就看这个材料本身能不能合成
                for (int n = haveCount; n < needCount; ++n)
                {
                    if (IsCanCompound(needitemID,jt) == false)
                    {
                        //如果这个材料本身就不能合成，那么返回false
                        return false;
                    }
                }
            }
            else
            {
                // Reserves the counted units so later needs in this or a parent recipe cannot
                // count them again.
                jt.AddInt(needitemID,needCount);
            }
             
        }

        return true;
    }

    public bool IsCanCompoundByOthers(JsonTree item)
    {
        List<string> needItems = item.GetStringList("need_item");
        // True when the item has a recipe, meaning at least one id, count pair.
        return  needItems.Count >= 2;
    }

    //升级物品
    public void UseExpItem(JsonTree item,JsonTree heroUseInfo)
    {
         // Sends the item's config id together with the per-hero usage tree under "hero_use_info";
         // no reply handler is given.
         JsonTree jt = new JsonTree(); 
         jt.SetSubJsonTree("hero_use_info",heroUseInfo);
         jt.SetString("item_id",item.GetString("id"));

        GlobalManager.requestMgr.Request("/item/useExpItem",jt);
    }


    /// <summary>
    /// Gets the items.
    /// 按类型来拿物品都包括
    /// </summary>
    public List<JsonTree> GetItems(ITEM_TYPE type)
    {
        List<JsonTree> lstItems = new List<JsonTree>();
        foreach (var kv in m_items)
        {
            var jt = GetItem((kv.Value as JsonTree).GetString("uid"));
            // ITEM_TYPE.ANY matches every item; the type is read after GetItem has set the
            // prototype.
            if (type == ITEM_TYPE.ANY || jt.GetEnum<ITEM_TYPE>("type") == type)
                lstItems.Add(jt);
        }
        return lstItems;
    }

    /// <summary>
    /// Gets the item count.
    /// </summary>
    public int GetItemCount(string item_id)
    {
        int count = 0;
        foreach (var kv in m_items)
        {
            JsonTree item = kv.Value as JsonTree;
            // Sums "count" over all stacks with this config id; an id not held gives 0.
            if (item.GetString("id") == item_id)
                count += item.GetInt("count");
        }
        return count;
    }

    /// <summary>
    /// 物品是否足够
    /// </summary>
    public bool IsItemEnough(string itemID,int needCount)
    {
        return GetItemCount(itemID) >= needCount;
      
    }

    /// <summary>
    /// 通过道具ID获取走一个道具
    /// </summary>
    public JsonTree GetItemByID(string item_id)
    {
        // Returns the first stack whose id matches, in subtree order, or null when none does.
        JsonTree item = null;
        foreach (var kv in m_items)
        {
            var jt = kv.Value as JsonTree;
            if (jt.GetString("id") == item_id)
            {
                item = jt;
                break;
            }
        }
        if (item == null)
            return null;
        if (item.prototype == null)
            item.prototype = ConfigManager.GetConfig("item", item.GetString("id"));
        return item;
    }

    /// <summary>
    /// Gets the finding list.
    /// 获取英雄对应的碎片列表
    /// </summary>
    public List<JsonTree> GetFindingList(string hand_book_id)
    {
        // hand_book_id是英雄ID
        List<JsonTree> findingList = new List<JsonTree>();
        foreach (var kv in m_items)
        {
            var item = kv.Value as JsonTree;
            // The prototype is attached before type and hand_book_id are read in the filter.
            if (item.prototype == null)
                item.prototype = ConfigManager.GetConfig("item", item.GetString("id"));
            // Keeps only fragments for this hero of which the player still holds at least one.
            if (item.GetEnum<ITEM_TYPE>("type") == ITEM_TYPE.FINDING &&
                item.GetString("hand_book_id") == hand_book_id &&
                item.GetInt("count") > 0)
            {
                findingList.Add(item);
            }
        }
        return findingList;
    }

    /// <summary>
    /// 获取所有的碎片
    /// </summary>
    public static List<JsonTree> GetAllFindingItems(string hand_book_id)
    {
        List<JsonTree> findingList = new List<JsonTree>();
        // Reads the config table rather than the inventory, so it lists fragments whether owned or
        // not, sorted ascending by limit_level.
        JsonTree item_config = ConfigManager.GetConfig("item");
        foreach (var kv in item_config)
        {
            var item = kv.Value as JsonTree;
            if (item.GetEnum<ITEM_TYPE>("type") == ITEM_TYPE.FINDING &&
                item.GetString("hand_book_id") == hand_book_id)
            {
                findingList.Add(item);
            }
        }
        findingList.Sort((JsonTree o1, JsonTree o2) =>
        {
            int o1level = o1.GetInt("limit_level");
            int o2level = o2.GetInt("limit_level");
            return o1level.CompareTo(o2level);
        });
        return findingList;
    }
}
