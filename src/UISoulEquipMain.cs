/*
 * Lists a hero's soul equips with the item slots for each one's next star level, plus the star-up
 * and enchant buttons. OnShow stores the hero, clears any pending enchant, and subscribes to
 * changes of the hero and items properties; both kinds of change rebuild the list through
 * UpdateUI. Enchanting records the equip id, its enchant level and the hero's combat power before
 * the request is sent. OnHeroChange compares against these values to decide whether to open
 * EnchantLevelUpUI.
 */
using System.Collections.Generic;
using UnityEngine;

// 英雄的灵装：英雄列表界面 Equip 页签打开，ps 为英雄
// 每个灵装显示星级、品质和下一星级的槽位（soul_equip_star 的 need_item），点槽位打开 EquipInfoUI 穿上物品；
// 槽位穿满后升星（EquipController.UpgradeStarLevel），已激活的灵装可以附魔（EquipController.UpgradeRank），
// 附魔等级上升后显示 EnchantLevelUpUI
public class UISoulEquipMain : XUI
{
    // 每个灵装最多的槽位数（视图中的槽位 0..n-1）
    const int MAX_SLOT_COUNT = 3;

    private JsonTree m_hero;

    // 附魔中的灵装 id，及附魔前的附魔等级和英雄战力
    private string m_enchantingID;
    private int m_lastEnchantLevel;
    private int m_lastCombatPower;

    private UISoulEquipMain()
    {
        animationMode = ANIMATION_MODE.ALPHA;
        mutexGroup = "Hero";
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_hero = e.ps;
        // This reset stops an enchant started during an earlier showing from triggering the
        // level-up popup for this hero.
        m_enchantingID = null;

        PropController propCtrl = GlobalManager.main_actor.GetPropController();
        propCtrl.SetPropertyChangeEventListener("hero", this, OnHeroChange);
        propCtrl.SetPropertyChangeEventListener("items", this, (ev) => { UpdateUI(); });

        UpdateUI();
    }

    private void OnHeroChange(XEvent e)
    {
        if (m_enchantingID != null)
        {
            JsonTree soulEquip = SoulEquipController.GetSoulEquip(m_hero, m_enchantingID);
            // Only a rise clears the pending id. For example, going from level 2 to 3 opens the
            // popup once, while a hero change that leaves the level at 2 keeps waiting.
            if (soulEquip.GetInt("enchant_level") > m_lastEnchantLevel)
            {
                m_enchantingID = null;
                UIMgr.instance.ShowUI("EnchantLevelUpUI", JsonTree.Create(
                    "hero", m_hero,
                    "soulEquip", soulEquip,
                    "lastCombatPower", m_lastCombatPower.ToString(),
                    "curCombatPower", HeroController.GetCombatPower(m_hero).ToString(),
                    "lastEnchantLevel", m_lastEnchantLevel));
            }
        }
        UpdateUI();
    }

    private void UpdateUI()
    {
        SoulEquipController soulEquipCtrl = GlobalManager.main_actor.GetSoulEquipController();
        List<JsonTree> soulEquips = SoulEquipController.GetSoulEquipList(m_hero);
        XList list = xWidget<XList>("soul_equip_list");
        list.Resize(soulEquips.Count);
        for (int i = 0; i < soulEquips.Count; ++i)
        {
            UpdateSoulEquip(list[i].gameObject, soulEquips[i], soulEquipCtrl);
        }
    }

    private void UpdateSoulEquip(GameObject panel, JsonTree soulEquip, SoulEquipController soulEquipCtrl)
    {
        string soulEquipID = soulEquip.GetString("id");
        int starLevel = SoulEquipController.GetSoulEquipStarLevel(soulEquip);

        XViewBox vb = panel.GetWidget<XViewBox>("vb");
        vb.SetSoulEquip(soulEquip, true, -1);
        vb.SetSoulEquipStarLevel(starLevel);
        panel.GetWidget<UILabel>("name").SetTextKey(soulEquip.GetString("name"));
        JsonTree qualityCfg = ConfigManager.GetConfig("soul_equip_quality", starLevel);
        panel.GetWidget<UILabel>("quality").SetTextKey(qualityCfg != null ? qualityCfg.GetString("name") : string.Empty);

        // 下一星级的槽位
        JsonTree starLevelCfg = soulEquipCtrl.GetStarLevelCfg(soulEquipID, starLevel + 1);
        List<string> needItems = starLevelCfg != null ? starLevelCfg.GetStringList("need_item") : new List<string>();
        // This starts true only when the next star level needs items, so a missing star config or
        // an empty need list keeps star-up disabled. Each shown slot then ANDs in its own worn
        // state.
        bool isAllOn = needItems.Count > 0;
        for (int i = 0; i < MAX_SLOT_COUNT; ++i)
        {
            GameObject slot = panel.FindSubObjectRecursive("slot_" + i);
            // Slots beyond the needed count are hidden. For example, two needed items show slot_0
            // and slot_1 and hide slot_2.
            slot.SetActive(i < needItems.Count);
            if (i >= needItems.Count)
            {
                continue;
            }

            // The index is copied into a loop-local variable so each listener keeps its own slot
            // index instead of the loop variable's final value.
            int slotID = i;
            bool isOn = soulEquipCtrl.IsOnEquip(soulEquip, slotID.ToString());
            isAllOn = isAllOn && isOn;
            JsonTree itemCfg = ConfigManager.GetConfig("item", needItems[i]);
            XViewBox slotVb = slot.GetComponent<XViewBox>();
            slotVb.showTip = false;
            slotVb.SetItem(itemCfg);
            slotVb.SetTick(isOn);
            slotVb.SetListener(itemCfg, (cfg) =>
            {
                // 已穿上的物品带上它的槽位
                JsonTree equip = cfg;
                if (isOn)
                {
                    equip = JsonTree.Create("slot_id", slotID);
                    // A worn item is wrapped in a new tree that carries slot_id and uses the item
                    // config as its prototype, so EquipInfoUI receives both.
                    equip.prototype = cfg;
                }
                UIMgr.instance.ShowUI("EquipInfoUI", JsonTree.Create("equip", equip, "soulEquip", soulEquip, "hero", m_hero, "slot_id", slotID));
            });
        }

        UIButton starUp = panel.GetWidget<UIButton>("star_up");
        starUp.isEnabled = isAllOn;
        starUp.SetListener(() =>
        {
            GlobalManager.main_actor.GetComponent<EquipController>().UpgradeStarLevel(soulEquipID);
        });

        UIButton enchant = panel.GetWidget<UIButton>("enchant");
        enchant.isEnabled = soulEquipCtrl.IsActivate(soulEquip);
        enchant.SetListener(() =>
        {
            m_enchantingID = soulEquipID;
            // The snapshot is taken from the soulEquip tree captured in this rebuild, before the
            // upgrade request goes out.
            m_lastEnchantLevel = soulEquip.GetInt("enchant_level");
            m_lastCombatPower = HeroController.GetCombatPower(m_hero);
            GlobalManager.main_actor.GetComponent<EquipController>().UpgradeRank(soulEquipID);
        });
    }
}
