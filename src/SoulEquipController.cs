/*
 * Keeps a guide hint for each activated soul equip of the main actor's heroes. On start, and on
 * every change to the "hero" or "items" properties, it walks all heroes and marks a piece when its
 * next star level still has an empty slot the hero could fill. The static helpers build each
 * hero's pieces from the soul_equip config and fall back to config-only trees. Star configs are
 * found by a linear scan of soul_equip_star. OnEquip only sends the request and hands the answer
 * to cb; GetEquipCp sums numeric stats from star, slot items and enchant level.
 */
using System.Collections.Generic;

// 主角英雄的灵装：每个英雄有配置 soul_equip 中 hero_id 为它的灵装
// 英雄的灵装记录在 hero.<uid>.soul_equips.<灵装id> {star_level, enchant_level, slots {<槽位>: 物品id}}，原型为配置 soul_equip
// 星级 0 为未激活；下一星级的配置（soul_equip_star）的 need_item 为每个槽位要穿的物品，穿上的物品记在 slots
public class SoulEquipController : XActorBehaviour
{
    private PropController m_psCtrl;
    private HeroController m_heroCtrl;
    private ItemController m_itemCtrl;
    private GuideController m_guideCtrl;

    protected override void OnStart()
    {
        base.OnStart();

        m_psCtrl = gameObject.GetPropController();
        m_heroCtrl = gameObject.GetHeroController();
        m_itemCtrl = gameObject.GetItemController();
        m_guideCtrl = gameObject.GetGuideController();

        // Either property changing re-runs the whole check, because both hero data (level, slots)
        // and item counts feed into it.
        m_psCtrl.SetPropertyChangeEventListener("hero", this, (e) => {
            CheckIsSoulEquipNeedHandle();
        });
        m_psCtrl.SetPropertyChangeEventListener("items", this, (e) => {
            CheckIsSoulEquipNeedHandle();
        });
        // Runs once at start so the hints are correct before any property changes.
        CheckIsSoulEquipNeedHandle();
    }

    // 英雄界面灵装按钮的提示点：灵装有空槽位可以穿上已有（或能合成）的物品
    void CheckIsSoulEquipNeedHandle()
    {
        foreach (var heroInfo in m_heroCtrl)
        {
            // A null entry ends the whole check with return, so heroes after it are not visited;
            // GetItemCanOnEquipHeroList stops the same way with break.
            if (heroInfo == null)
            {
                return;
            }
            var hero = m_heroCtrl.GetHeroByUID(heroInfo.GetString("uid"));
            foreach (JsonTree soulEquip in GetSoulEquipList(hero))
            {
                if (!IsActivate(soulEquip))
                {
                    continue;
                }
                // The key is actor.hero.<uid>.soul_equips.<id>, e.g. actor.hero.h1.soul_equips.se3
                // for uid h1 and id se3. Pieces that are not activated never have their state set
                // here.
                string nodeName = "actor.hero." + hero.GetString("uid") + ".soul_equips." + soulEquip.GetString("id");
                m_guideCtrl.SetHandleState(nodeName, IsCanOnEquipAnySlot(soulEquip, hero));
            }
        }
    }

    bool IsCanOnEquipAnySlot(JsonTree soulEquip, JsonTree hero)
    {
        // Slots are judged against the next star level, so a star 2 piece looks up the star 3 row.
        // When no such row exists, for example at the top star, nothing can be equipped.
        JsonTree starLevelCfg = GetStarLevelCfg(soulEquip.GetString("id"), GetSoulEquipStarLevel(soulEquip) + 1);
        if (starLevelCfg == null)
        {
            return false;
        }

        List<string> itemIDs = starLevelCfg.GetStringList("need_item");
        // Slot ids are need_item indexes written as strings, so need_item[0] goes to slot "0". A
        // slot is fillable when the item config exists, the hero meets limit_level, and the actor
        // owns at least one of the item or can compound one.
        for (int i = 0; i < itemIDs.Count; ++i)
        {
            if (IsOnEquip(soulEquip, i.ToString()))
            {
                continue;
            }
            JsonTree itemCfg = ConfigManager.GetConfig("item", itemIDs[i]);
            if (itemCfg != null && IsCanOnEquip(itemCfg, hero)
                && (m_itemCtrl.GetItemCount(itemIDs[i]) > 0 || m_itemCtrl.IsCanCompound(itemIDs[i])))
            {
                return true;
            }
        }
        return false;
    }

    // 已激活（星级大于 0）
    public bool IsActivate(JsonTree soulEquip)
    {
        return GetSoulEquipStarLevel(soulEquip) > 0;
    }

    // 槽位上已穿了下一星级的物品
    public bool IsOnEquip(JsonTree soulEquip, string slotID)
    {
        // Any non-empty id in slots.<slotID> counts as filled; the stored id is not compared with
        // need_item.
        return !string.IsNullOrEmpty(soulEquip.GetString("slots." + slotID));
    }

    // 英雄等级达到物品的 limit_level 才能穿
    public bool IsCanOnEquip(JsonTree itemCfg, JsonTree hero)
    {
        // Equal levels pass, so a level 20 hero can wear an item whose limit_level is 20.
        return hero.GetInt("level") >= itemCfg.GetInt("limit_level");
    }

    // 灵装某星级的配置（soul_equip_star 中 soul_equip_id、star_level 相同的一行），没有时为 null
    public JsonTree GetStarLevelCfg(string soulEquipID, int starLevel)
    {
        // Scans every soul_equip_star row on each call and returns the first match. If there are
        // duplicate (soul_equip_id, star_level) rows, the one met first in iteration wins.
        JsonTree starConfig = ConfigManager.GetConfig("soul_equip_star");
        foreach (var kv in starConfig)
        {
            JsonTree cfg = kv.Value as JsonTree;
            if (cfg.GetString("soul_equip_id") == soulEquipID && cfg.GetInt("star_level") == starLevel)
            {
                return cfg;
            }
        }
        return null;
    }

    // 下一星级还空着的槽位要这个物品的英雄（配置 id）
    public List<string> GetItemCanOnEquipHeroList(string itemID)
    {
        List<string> heroList = new List<string>();
        foreach (var heroInfo in m_heroCtrl)
        {
            if (heroInfo == null)
            {
                break;
            }
            var hero = m_heroCtrl.GetHeroByUID(heroInfo.GetString("uid"));
            // The hero's config id is added, not its uid, so two heroes with the same config id
            // give duplicate entries.
            if (IsHeroNeedItem(hero, itemID))
            {
                heroList.Add(hero.GetString("id"));
            }
        }
        return heroList;
    }

    bool IsHeroNeedItem(JsonTree hero, string itemID)
    {
        foreach (JsonTree soulEquip in GetSoulEquipList(hero))
        {
            if (!IsActivate(soulEquip))
            {
                continue;
            }
            JsonTree starLevelCfg = GetStarLevelCfg(soulEquip.GetString("id"), GetSoulEquipStarLevel(soulEquip) + 1);
            if (starLevelCfg == null)
            {
                continue;
            }
            List<string> itemIDs = starLevelCfg.GetStringList("need_item");
            for (int i = 0; i < itemIDs.Count; ++i)
            {
                // Matching the id alone is not enough; that index's slot must still be empty. For
                // example, with need_item [a, b, a] and slot 0 filled, the hero still needs a
                // through slot 2.
                if (itemIDs[i] == itemID && !IsOnEquip(soulEquip, i.ToString()))
                {
                    return true;
                }
            }
        }
        return false;
    }

    // 把物品穿到灵装的槽位上（用掉一个该物品）
    public void OnEquip(JsonTree hero, string soulEquipID, string itemID, int slotID, UIEventCallback cb)
    {
        // cb receives the response body whatever error says, since error is not checked here.
        GlobalManager.requestMgr.Request("/soul_equip/onEquip"
        , JsonTree.Create(
            "hero_uid", hero.GetString("uid"),
            "soul_equip_id", soulEquipID,
            "item_id", itemID,
            "slot_id", slotID)
        , (url, req, error, res) => {
            if (cb != null)
            {
                cb(res);
            }
        });
    }

    // 英雄的灵装带来的属性：当前星级的 n_cp，槽位上物品的 n_cp，附魔的加成
    public JsonTree GetEquipCp(JsonTree hero)
    {
        JsonTree cp = new JsonTree();
        foreach (JsonTree soulEquip in GetSoulEquipList(hero))
        {
            if (!IsActivate(soulEquip))
            {
                continue;
            }

            // Unlike the slot checks, stats come from the current star level, not the next one.
            JsonTree starLevelCfg = GetStarLevelCfg(soulEquip.GetString("id"), GetSoulEquipStarLevel(soulEquip));
            if (starLevelCfg != null)
            {
                cp.AddNumberic(starLevelCfg.GetSubJsonTree("n_cp"));
            }

            JsonTree slots = soulEquip.GetSubJsonTree("slots");
            if (slots != null)
            {
                // Every stored slot adds its item's n_cp, including items worn toward the next
                // star. Ids with no item config are skipped.
                foreach (var kv in slots)
                {
                    JsonTree itemCfg = ConfigManager.GetConfig("item", slots.GetString(kv.Key));
                    if (itemCfg != null)
                    {
                        cp.AddNumberic(itemCfg.GetSubJsonTree("n_cp"));
                    }
                }
            }

            // Passing -1 makes GetEnchantAddNcp read the piece's own enchant_level.
            cp.AddNumberic(GetEnchantAddNcp(soulEquip, -1));
        }
        return cp;
    }

    // 附魔加的属性：每个附魔等级加 enchant_n_cp；enchantLevel 为 -1 时取灵装当前的附魔等级
    public JsonTree GetEnchantAddNcp(JsonTree soulEquip, int enchantLevel)
    {
        // Any negative value falls back to the stored level, not only -1.
        if (enchantLevel < 0)
        {
            enchantLevel = soulEquip.GetInt("enchant_level");
        }

        JsonTree ret = new JsonTree();
        JsonTree levelNcp = soulEquip.GetSubJsonTree("enchant_n_cp");
        if (levelNcp != null)
        {
            foreach (var kv in levelNcp)
            {
                // Each key is scaled linearly, e.g. atk 12.5 at enchant level 4 gives atk 50, and
                // level 0 gives 0 for every key.
                ret.SetFloat(kv.Key, levelNcp.GetFloat(kv.Key) * enchantLevel);
            }
        }
        return ret;
    }

    /////////////////////////static function////////////////////////

    // 英雄的所有灵装（配置 soul_equip 的顺序）
    public static List<JsonTree> GetSoulEquipList(JsonTree hero)
    {
        List<JsonTree> soulEquipList = new List<JsonTree>();
        string heroID = hero.GetString("id");
        // Pieces the hero has no record of still appear, at star 0.
        foreach (var kv in ConfigManager.GetConfig("soul_equip"))
        {
            JsonTree cfg = kv.Value as JsonTree;
            if (cfg.GetString("hero_id") == heroID)
            {
                soulEquipList.Add(GetSoulEquip(hero, kv.Key));
            }
        }
        return soulEquipList;
    }

    // 英雄的一个灵装；英雄还没有它的记录时为只有配置的灵装（星级 0）
    public static JsonTree GetSoulEquip(JsonTree hero, string soulEquipID)
    {
        // The dotted path reads hero.soul_equips.<id>.
        JsonTree soulEquip = hero.GetSubJsonTree("soul_equips." + soulEquipID);
        if (soulEquip == null)
        {
            // The new tree is not attached to hero, so anything written to it is not kept on the
            // hero.
            soulEquip = new JsonTree();
        }
        // A prototype is also filled in on an existing record that lacks one.
        if (soulEquip.prototype == null)
        {
            soulEquip.prototype = ConfigManager.GetConfig("soul_equip", soulEquipID);
        }
        return soulEquip;
    }

    public static int GetSoulEquipStarLevel(JsonTree soulEquip)
    {
        // Star 0 means not activated, as IsActivate checks.
        return soulEquip.GetInt("star_level");
    }
}
