/*
 * Fills one icon box from item, hero, skill, soul equip or reward data: each content setter first
 * resets every part, then sets icon, border and badges, and records the content kind and data. The
 * recorded content decides which tip a press shows, while SetListener's callback handles clicks
 * and s_current records the clicked box. Parts are looked up by name on each call and missing
 * parts are skipped, so one class serves prefabs with different children.
 */
using System.Collections.Generic;
using UnityEngine;

// 图标框：显示物品、英雄、技能、灵装或奖励的图标和品质边框，以及各种角标
// 点击调用 SetListener 的回调（先设置 s_current）；showTip 时按住显示 TipUI
//
// 子节点（都可以没有）:
//   Icon          UISprite   图标
//   Border        UISprite   品质边框
//   level         UILabel    英雄等级 "Lv N"
//   RbText        UILabel    右下角文字（showCount 时的数量）
//   MidText       UILabel    中间文字
//   EnchantLevel  UILabel    灵装强化等级 "+N"
//   StarLevel     XStarLevel 星级
//   RTPlus        UISprite   右上角加号
//   Lock                     锁
//   Tick                     勾
//   Selected                 选中框
//   Glow                     发光
//   CD            XCountdown + UILabel  冷却倒计时
//   GuidePoint               红点（直接子节点，见 NGUIEx.SetGuidePoint）
public class XViewBox : XUIBehaviour
{
    /// <summary>
    /// Decides whether __Reset also blanks the level, RbText, MidText and EnchantLevel labels.
    /// </summary>
    public enum CLEAR_FLAG
    {
        ALL,
        SKIP_TEXT,      // 清除时保留文字
    }

    /// <summary>
    /// Set by the last content setter and read by __OnPress to pick a tip; NONE after a reset means
    /// no tip.
    /// </summary>
    private enum CONTENT
    {
        NONE,
        ITEM,
        HERO,
        SKILL,
        SOUL_EQUIP,
    }

    static readonly Color GRAY = new Color(0.35f, 0.35f, 0.35f);

    // 物品品质边框，下标为品质
    public static string[] s_itemQualityBorders =
    {
        "border_item_0", "border_item_1", "border_item_2", "border_item_3",
        "border_item_4", "border_item_5", "border_item_6", "border_item_7",
    };

    // 发现物品质边框，下标为品质
    public static string[] s_findingQualityBorders =
    {
        "border_finding_0", "border_finding_1", "border_finding_2", "border_finding_3",
        "border_finding_4", "border_finding_5", "border_finding_6", "border_finding_7",
    };

    // 奖励的资源键，按 XLayout.AddRewards 的顺序
    static readonly string[] s_rewardKeys = { "money", "diamond", "exp", "honor", "energy", "stamina", "e_medal" };

    // 最后一次被点击的图标框
    public static XViewBox s_current;

    /// <summary>
    /// Read by __Reset, so it must be set before a content setter runs for text to survive it.
    /// </summary>
    public CLEAR_FLAG clear_flag = CLEAR_FLAG.ALL;

    // 按住时显示内容的 tip
    public bool showTip = true;

    // SetItem 时在右下角显示数量
    public bool showCount = false;

    /// <summary>
    /// The setters assign the kind and the data together, and __Reset clears them together.
    /// </summary>
    private CONTENT m_contentType = CONTENT.NONE;
    private JsonTree m_content;
    /// <summary>
    /// Passed to the soul equip tip exactly as SetSoulEquip received it.
    /// </summary>
    private int m_soulEquipStarLevel = -1;

    /// <summary>
    /// The click data survives content changes; only Clear drops it.
    /// </summary>
    private JsonTree m_userdata;
    private UIEventCallback m_cb;

    // 英雄品质边框，qualitySN 为 MemoryController.GetQualitySN
    public static string GetHeroQualityBorder(int qualitySN)
    {
        // E.g. qualitySN 3 gives border_hero_3; unlike the item tables, no range is enforced.
        return "border_hero_" + qualitySN;
    }

    // 技能品质边框
    public static string GetSkillQualityBoder(int quality)
    {
        return "border_skill_" + quality;
    }

    void Awake()
    {
        // The press listener is registered once for the object's lifetime, so tips work without
        // SetListener.
        gameObject.SetPressListener(__OnPress);
    }

    //
    // 内容
    //

    public void SetItem(string id)
    {
        JsonTree cfg = ConfigManager.GetConfig("item", id);
        if (cfg == null)
        {
            // A missing config leaves the box empty with no content, so no tip shows.
            Debug.LogError("cannot found the item config, itemID:" + id);
            __Reset();
            return;
        }
        SetItem(cfg);
    }

    public void SetItem(string id, int count)
    {
        SetItem(id);
        // m_content is null after a failed lookup, so the count is written only for a found item,
        // replacing any count SetItem(cfg) took from the config.
        if (showCount && m_content != null)
        {
            __SetCount(count);
        }
    }

    // item: 物品配置，或带 id（和 count）的物品数据，图标等从配置中取
    public void SetItem(JsonTree item)
    {
        __Reset();

        JsonTree cfg = item;
        // Data without an icon is resolved through its id; if that lookup fails, the given tree is
        // used as is.
        if (string.IsNullOrEmpty(item.GetString("icon")))
        {
            JsonTree itemCfg = ConfigManager.GetConfig("item", item.GetString("id"));
            if (itemCfg != null)
            {
                cfg = itemCfg;
            }
        }

        SetIcon(cfg.GetString("icon"));
        SetBorder(__QualityBorder(s_itemQualityBorders, cfg.GetInt("quality")));
        if (showCount)
        {
            // The count comes from the given tree, not the resolved config, so item data keeps its
            // own count.
            __SetCount(item.GetInt("count"));
        }

        m_contentType = CONTENT.ITEM;
        // The tip receives the resolved config rather than the item data.
        m_content = cfg;
    }

    public void SetHero(JsonTree hero)
    {
        __Reset();

        SetIcon(hero.GetString("icon"));
        SetBorder(GetHeroQualityBorder(MemoryController.GetQualitySN(hero)));

        int level = hero.GetInt("level");
        // A level of 0 or a missing level leaves the level label blank and hidden.
        if (level > 0)
        {
            __SetText("level", "Lv " + level);
        }

        m_contentType = CONTENT.HERO;
        m_content = hero;
    }

    public void SetSkill(JsonTree skill)
    {
        __Reset();

        SetIcon(skill.GetString("icon"));
        JsonTree quality = SkillController.GetSkillQualityConfig(skill);
        SetBorder(GetSkillQualityBoder(quality.GetInt("quality")));

        m_contentType = CONTENT.SKILL;
        m_content = skill;
    }

    // starLevel: 按这个星级显示（tip 也按它），-1 为灵装自己的星级
    public void SetSoulEquip(JsonTree soulEquip, bool showEnchantLevel, int starLevel)
    {
        __Reset();

        SetIcon(soulEquip.GetString("icon"));

        // 灵装的品质即星级
        int quality = starLevel >= 0 ? starLevel : SoulEquipController.GetSoulEquipStarLevel(soulEquip);
        // Soul equips share the item border table; e.g. star level 9 clamps to border_item_7.
        SetBorder(__QualityBorder(s_itemQualityBorders, quality));

        if (showEnchantLevel)
        {
            SetSoulEquipEnchantLevel(soulEquip.GetInt("enchant_level"));
        }

        m_contentType = CONTENT.SOUL_EQUIP;
        m_content = soulEquip;
        // The argument is kept rather than the computed quality, so -1 still reaches the tip.
        m_soulEquipStarLevel = starLevel;
    }

    public void SetSoulEquipStarLevel(int starLevel)
    {
        SetStarLevel(starLevel);
    }

    public void SetSoulEquipEnchantLevel(int enchantLevel)
    {
        // Zero or a negative level hides the label through __SetText.
        __SetText("EnchantLevel", enchantLevel > 0 ? "+" + enchantLevel : string.Empty);
    }

    public void SetStarLevel(int starLevel)
    {
        XStarLevel stars = xWidget<XStarLevel>("StarLevel");
        if (stars != null)
        {
            // Activated here because __Reset hides the stars.
            stars.gameObject.SetActive(true);
            stars.SetStarLevel(starLevel);
        }
    }

    // 邮件、任务的奖励：显示第一项（资源或 item_list 中的第一个物品）和数量
    public void SetReward(JsonTree cfg)
    {
        __Reset();

        // Keys are tried in order and only the first nonzero one is shown; e.g. money 1000 and
        // diamond 100 shows money 1000.
        foreach (string key in s_rewardKeys)
        {
            int count = cfg.GetInt(key);
            if (count != 0)
            {
                // A resource reward records no content, so pressing it shows no tip.
                SetIcon(UIMgr.GetResourceIcon(key));
                __SetCount(count);
                return;
            }
        }

        // item_list is read as id then count; only the first id and the entry after it are used,
        // and the count shows even when showCount is off.
        List<string> itemList = cfg.GetStringList("item_list");
        if (itemList.Count > 0)
        {
            SetItem(itemList[0]);
            // E.g. an id followed by 2 shows 2, while a lone id shows 1.
            __SetCount(itemList.Count > 1 ? System.Convert.ToInt32(itemList[1]) : 1);
        }
    }

    //
    // 各部分
    //

    public void SetIcon(string spriteName)
    {
        UISprite icon = xWidget<UISprite>("Icon");
        if (icon != null)
        {
            // Activated before the sprite is set because __Reset hides the icon.
            icon.gameObject.SetActive(true);
            icon.SetSpriteName(spriteName);
        }
    }

    public void SetBorder(string spriteName)
    {
        UISprite border = xWidget<UISprite>("Border");
        if (border != null)
        {
            border.gameObject.SetActive(true);
            border.SetSpriteName(spriteName);
        }
    }

    public void ShowIcon(bool b)
    {
        __SetActive("Icon", b);
    }

    public void SetGray(bool b)
    {
        // Only Icon and Border are tinted; other parts keep their color.
        Color color = b ? GRAY : Color.white;
        __SetColor("Icon", color);
        __SetColor("Border", color);
    }

    public void SetLock(bool b)
    {
        __SetActive("Lock", b);
    }

    public void SetTick(bool b)
    {
        __SetActive("Tick", b);
    }

    public void SetSelected(bool b)
    {
        __SetActive("Selected", b);
    }

    public void SetMidText(string text)
    {
        __SetText("MidText", text);
    }

    public void SetRbText(string text)
    {
        __SetText("RbText", text);
    }

    public void SetRTPlus(bool b)
    {
        __SetActive("RTPlus", b);
        // White is set each time because SetRTPlusGray tints the same part gray.
        __SetColor("RTPlus", Color.white);
    }

    // 灰色的加号
    public void SetRTPlusGray(bool b)
    {
        __SetActive("RTPlus", b);
        __SetColor("RTPlus", GRAY);
    }

    public void SetGuidePoint(bool b)
    {
        gameObject.SetGuidePoint(b);
    }

    //
    // 冷却、发光
    //

    public void StartCD(int seconds, XCountdown.MODE mode)
    {
        XCountdown cd = xWidget<XCountdown>("CD");
        if (cd != null)
        {
            cd.gameObject.SetActive(true);
            // EndCD is the finish callback, so the CD part stops and hides itself when the
            // countdown ends.
            cd.StartCountdown(seconds, mode, EndCD);
        }
    }

    public void EndCD()
    {
        XCountdown cd = xWidget<XCountdown>("CD");
        if (cd != null)
        {
            cd.StopCountDown();
            cd.gameObject.SetActive(false);
        }
    }

    // UIMgr 没有 PlayFX，发光为显示子节点 Glow，fxName 不用
    public void StartGlow(string fxName)
    {
        __SetActive("Glow", true);
    }

    public void EndGlow()
    {
        __SetActive("Glow", false);
    }

    //
    // 点击、按住
    //

    // 点击时设置 s_current，再调用 cb(userdata)
    public void SetListener(JsonTree userdata, UIEventCallback cb)
    {
        // The data and callback are read at click time, so calling again changes what later clicks
        // do.
        m_userdata = userdata;
        m_cb = cb;
        gameObject.SetListener(__OnClick);
    }

    private void __OnClick()
    {
        // Without a callback a click does nothing and s_current keeps its old value.
        if (m_cb == null)
        {
            return;
        }
        // Set before the callback so it can tell which box was clicked.
        s_current = this;
        m_cb(m_userdata);
    }

    private void __OnPress(GameObject go, bool pressed)
    {
        // With showTip off or no content, a press neither opens nor closes a tip.
        if (!showTip || m_content == null)
        {
            return;
        }

        if (!pressed)
        {
            // Releasing closes whichever tip is open.
            UITip.Close();
            return;
        }

        switch (m_contentType)
        {
            case CONTENT.ITEM:
                UITip.ShowItemTip(m_content, false);
                break;
            case CONTENT.HERO:
                // The hero tip takes its level from the hero data.
                UITip.ShowHeroTip(m_content, m_content.GetInt("level"));
                break;
            case CONTENT.SKILL:
                UITip.ShowSkillTip(m_content);
                break;
            case CONTENT.SOUL_EQUIP:
                UITip.ShowSoulEquipTip(m_content, m_soulEquipStarLevel);
                break;
        }
    }

    //
    // 清除
    //

    // 清除内容、各部分和点击回调；clear_flag 为 SKIP_TEXT 时保留文字
    public void Clear()
    {
        __Reset();
        m_userdata = null;
        // Unlike __Reset, this also drops the callback, so the click listener registered on the
        // object then does nothing.
        m_cb = null;
    }

    // 设置新内容前清除各部分
    private void __Reset()
    {
        m_contentType = CONTENT.NONE;
        m_content = null;
        m_soulEquipStarLevel = -1;

        __SetActive("Icon", false);
        __SetActive("Border", false);
        // Restores white on Icon and Border so a grayed box is not carried over to new content.
        SetGray(false);
        __SetActive("StarLevel", false);
        __SetActive("RTPlus", false);
        __SetActive("Lock", false);
        __SetActive("Tick", false);
        __SetActive("Selected", false);
        __SetActive("Glow", false);
        SetGuidePoint(false);
        // Stops any running countdown as well as hiding the CD part.
        EndCD();

        if (clear_flag != CLEAR_FLAG.SKIP_TEXT)
        {
            __SetText("level", string.Empty);
            __SetText("RbText", string.Empty);
            __SetText("MidText", string.Empty);
            __SetText("EnchantLevel", string.Empty);
        }
    }

    // 数量为 0 时不显示
    private void __SetCount(int count)
    {
        // Negative counts are hidden too; e.g. 0 or -3 clears RbText.
        __SetText("RbText", count > 0 ? count.ToString() : string.Empty);
    }

    private static string __QualityBorder(string[] borders, int quality)
    {
        // Out-of-range quality is clamped; e.g. -1 maps to index 0 and 12 to index 7 of the
        // eight-entry tables.
        return borders[Mathf.Clamp(quality, 0, borders.Length - 1)];
    }

    private void __SetActive(string partName, bool b)
    {
        // A plain sub-object search, so parts without a component, such as Lock or Tick, can be
        // toggled.
        GameObject part = xSubObject(partName);
        if (part != null)
        {
            part.SetActive(b);
        }
    }

    private void __SetColor(string partName, Color color)
    {
        // UIWidget covers both sprites and labels, so either kind of part can be tinted.
        UIWidget part = xWidget<UIWidget>(partName);
        if (part != null)
        {
            part.color = color;
        }
    }

    // 文字为空时隐藏
    private void __SetText(string partName, string text)
    {
        UILabel label = xLabel(partName);
        if (label != null)
        {
            label.text = text;
            // Null or empty text hides the label, so clearing the text also hides the part.
            label.gameObject.SetActive(!string.IsNullOrEmpty(text));
        }
    }
}
