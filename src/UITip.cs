/*
 * Shows one pop-up tip next to the widget the player is pressing. The static Show* helpers read
 * the pressed object from NGUI's current touch. They bundle it with the data object, a "type"
 * string and options for that type into a JsonTree, then open "TipUI" with it. OnShow keeps that
 * tree in m_context, and UpdateUI reads it back: "type" picks which sub-panel (item, hero, skill
 * or soulEquip) is switched on and which branch fills it. The tip is placed at a corner of the
 * pressed widget, and it closes itself if that object is gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

public class UITip : XUI
{
    protected override void OnStart()
    {
        base.OnStart();
        // Registers each sub-panel in the "tip" group. The names must match the "type" strings
        // that SwitchUI and FindSubObject receive in UpdateUI.
        AddSwitchUI("tip", "item");
        AddSwitchUI("tip", "hero");
        AddSwitchUI("tip", "skill");
        AddSwitchUI("tip", "soulEquip");
    }

    /// <summary>
    /// Parameter tree from the latest OnShow. It always holds pos_object, object and type, plus
    /// keys that depend on the type, such as level, starLevel or showCanOnEquipHeroList.
    /// </summary>
    JsonTree m_context;

    protected override void OnShow(XEvent ev)
    {
        try
        {
            base.OnShow(ev);
            m_context = ev.ps;        
            UpdateUI();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    void UpdateUI()
    {
        GameObject go = m_context.GetObject("pos_object") as GameObject;
        // Unity's overloaded null check also treats a destroyed pressed object as null, so the tip
        // closes instead of being placed.
        if (go == null)
        {
            Close();
            return;
        }
   
        string theme = m_context.GetString("type");
        SwitchUI("tip", theme);
        GameObject tipGO = topFrame.FindSubObject(theme);

        UIWidget widget = go.GetComponent<UIWidget>();
        // NGUI orders worldCorners bottom-left, top-left, top-right, bottom-right, so index 2
        // anchors the tip at the widget's top-right corner. The pressed object needs a UIWidget
        // component for this to work.
        Vector3[] corners = widget.worldCorners;
        Vector3 pos = corners[2];


        tipGO.transform.position = pos;
        // Runs after the position is set, so the screen-bounds check sees where the tip really
        // sits.
        UIMgr.EnsureUIInDesktop(tipGO);

        switch (theme)
        {
            case "item":
                {
                    ItemController mItemController = GlobalManager.main_actor.GetItemController();
                    SoulEquipController mSoulEquipController = GlobalManager.main_actor.GetSoulEquipController();
                    HeroController mHeroController = GlobalManager.main_actor.GetHeroController();

                    JsonTree item = m_context.GetObject("object") as JsonTree;
                    string id = item.GetString("id");
                    bool showCanOnEquipHeroList = m_context.GetBool("showCanOnEquipHeroList");

                    // show item
                    tipGO.GetWidget<XViewBox>("vb").SetItem(item);

                    NGUIEx.SetTextKey(tipGO.GetWidget<UILabel>("name"), item.GetString("name"));

                    // Shows how many of this item id the player owns, read from the item
                    // controller and put into the localized format string.
                    tipGO.GetWidget<UILabel>("ItemCount").text = string.Format(Localization.Get("s_has_item_count"), mItemController.GetItemCount(id).ToString());

                    ITEM_TYPE type = item.GetEnum<ITEM_TYPE>("type");
                    // FINDING items hide the level area and show a type tag. Other items clear the
                    // tag and show limit_level, which falls back to "0" when the key is missing.
                    if (type == ITEM_TYPE.FINDING)
                    {
                        xSubObject("level_area").SetActive(false);
                        xLabel("type_tag").text = Localization.Get("s_finding");
                    }
                    else
                    {
                        xSubObject("level_area").SetActive(true);
                        xLabel("type_tag").text = string.Empty;
                        tipGO.GetWidget<UILabel>("level").text = item.GetString("limit_level", "0");
                    }

                    XLayout desc = xWidget<XLayout>("desc");
                    // The description layout is rebuilt on every show: it is cleared, rows are
                    // appended, and Layout at the end sizes it.
                    desc.auto_adjust_size = true;
                    desc.SetCSSTag("tip/item/desc");

                    desc.Clear();

                    // Equipment lists each n_cp property as its own row. For example, a key "atk"
                    // with value 12 becomes the localized "atk" name, then " +", then 12 formatted
                    // by LocalizationMgr. Other item types show one localized description instead.
                    if (type == ITEM_TYPE.EQUIP)
                    {
                        JsonTree ncp = item.GetSubJsonTree("n_cp");
                        if (ncp != null)
                        {
                            foreach (KeyValuePair<string, object> pair in ncp)
                            {
                                string key = Localization.Get(pair.Key) + " +" + LocalizationMgr.FormatPropValue(pair.Key, ncp.GetFloat(pair.Key));
                                desc.AddVertical().SetCSSTag("tip/item/ncp").AddText(key);
                            }
                        }
                    }
                    else
                    {
                        desc.AddText(Localization.Get(item.GetString("desc")));
                    }

                    // The list of heroes who can wear the item appears only when the caller asked
                    // for it and the soul-equip controller returns at least one hero id.
                    if (showCanOnEquipHeroList)
                    {
                        List<string> heroList = mSoulEquipController.GetItemCanOnEquipHeroList(id);
                        if (heroList != null && heroList.Count > 0)
                        {
                            // title
                            desc.AddVertical().SetCSSTag("tip/item/hero_list_title").AddTextKey("s_tip_can_on_equip_hero");

                            // hero list
                            UIWidget listWidget;
                            desc.AddVertical().SetCSSTag("tip/item/hero_list").AddWidget("tip_item_hero_list", out listWidget);
                            XList list = listWidget.GetComponentInChildren<XList>();
                            // Grows or shrinks the list to one entry per hero id, then fills each
                            // entry. A hero at or above the item's "level" gets the plus marker,
                            // and one below it gets the gray marker. For example, with an item
                            // level of 30, a level-30 hero gets the plus and a level-29 hero gets
                            // gray.
                            list.Resize(heroList.Count);
                            for (int i = 0; i < heroList.Count; i++)
                            {
                                JsonTree hero = mHeroController.GetHeroByID(heroList[i]);
                                list[i].GetComponent<XViewBox>().SetHero(hero);
                                int level = hero.GetInt("level");
                                int itemLevelLimit = item.GetInt("level");
                                if (level >= itemLevelLimit)
                                {
                                    list[i].GetComponent<XViewBox>().SetRTPlus(true);
                                }
                                else
                                {
                                    list[i].GetComponent<XViewBox>().SetRTPlusGray(true);
                                }
                            }
                        }
                    }
                    desc.Layout();
                }
                break;
            case "hero":
                {
                    // set object
                    JsonTree hero = m_context.GetObject("object") as JsonTree;
                    tipGO.GetWidget<XViewBox>("vb").SetHero(hero);

                    GameObject cpArea = tipGO.FindSubObjectRecursive("cp_area");
                    // 特殊展示的等级，默认取英雄等级
                    int level = m_context.GetInt("level");
                    // Combat power is computed and shown only for objects whose type is "hero".
                    // Any other type hides the cp area.
                    if (hero.GetString("type") == "hero")
                    {
                        int cp = HeroController.GetCombatPower(hero);
                        cpArea.SetActive(true);
                        cpArea.GetWidget<UILabel>("cp").text = cp.ToString();
                    }
                    else
                    {
                        cpArea.SetActive(false);
                    }
                    UILabel nameLabel = tipGO.GetWidget<UILabel>("name");
                    NGUIEx.SetTextKey(nameLabel, hero.GetString("name"));
                    // The name's color follows the hero's quality through the shared
                    // quality-to-color table.
                    nameLabel.color = XColorTable.QualityToColor(hero.GetInt("quality"));

                    tipGO.GetWidget<UILabel>("level").text = "Lv " + hero.GetInt("level", level).ToString();
                    NGUIEx.SetTextKey(tipGO.GetWidget<UILabel>("position_desc"), hero.GetString("position_desc"));

                    NGUIEx.SetSpriteName(tipGO.GetWidget<UISprite>("icon_talent"), HeroController.GetTalentSpriteName(hero));
                    NGUIEx.SetTextKey(tipGO.GetWidget<UILabel>("desc"), hero.GetString("desc"));
                }
                break;
            case "skill":
                {
                    JsonTree skill = m_context.GetObject("object") as JsonTree;
                    tipGO.GetWidget<XViewBox>("vb").SetSkill(skill);
                    UILabel name = tipGO.GetWidget<UILabel>("name");
                    NGUIEx.SetTextKey(name, skill.GetString("name"));

                    JsonTree quality = SkillController.GetSkillQualityConfig(skill);
                    name.color = XColorTable.QualityToColor(quality.GetInt("quality"));

                    // The shown level counts from the first level of the skill's current quality
                    // band. For example, level 12 with a start_level of 10 shows "Lv 3". A skill
                    // that is not usable always shows "Lv 0".
                    int skillLevel = skill.GetInt("level");
                    int qualityLevel = 0;
                    if (skill.GetBool("usable"))
                    {
                        qualityLevel = skillLevel - quality.GetInt("start_level") + 1;
                    }
                    // 显示技能等级
                    tipGO.GetWidget<UILabel>("level").text = "Lv " + qualityLevel;

                    // 技能配置在skill表
                    NGUIEx.SetTextKey(tipGO.GetWidget<UILabel>("desc"), skill.GetString("desc"));

                    // 技能升级效果
                    UILabel levelupDesc = tipGO.GetWidget<UILabel>("levelup_desc");
                    // TagParser fills the skill's values into the localized level-up text, which
                    // is then shown in green.
                    levelupDesc.text = TagParser.instance.ParseSkillDesc(skill, Localization.Get(skill.GetString("levelup_desc")));
                    levelupDesc.color = XColorTable.NameToColor("green");
                }
                break;
            case "soulEquip":
                {
                    JsonTree soulEquip = m_context.GetObject("object") as JsonTree;

                    int starLevel = SoulEquipController.GetSoulEquipStarLevel(soulEquip);
                    // ShowSoulEquipTip passes -1 by default, which keeps the equipment's own star
                    // level. Any other value previews that star level instead.
                    int specialStarLevel = m_context.GetInt("starLevel");
                    if (specialStarLevel != -1)
                    {
                        starLevel = specialStarLevel;
                    }

                    // 装备本身详情
                    tipGO.GetWidget<XViewBox>("vb").SetSoulEquip(soulEquip, false, starLevel);

                    // 名称
                    string name = string.Format(Localization.Get("s_tips_soul_equip_name"), Localization.Get(soulEquip.GetString("name")));
                    tipGO.GetWidget<UILabel>("name").text = name;

                    // 品质
                    JsonTree qualityConfig = ConfigManager.GetConfig("soul_equip_quality", starLevel.ToString());
                    string qualityName = Localization.Get(qualityConfig.GetString("name"));
                    tipGO.GetWidget<UILabel>("quality").text = string.Format(Localization.Get("s_cur_soul_equip_quality"), qualityName);
                    

                    // 英雄名
                    string heroId = soulEquip.GetString("hero_id");
                    JsonTree heroConfig = ConfigManager.GetConfig("object", heroId);
                    NGUIEx.SetTextKey(tipGO.GetWidget<UILabel>("ownerName"), heroConfig.GetString("name"));

                    // 描述
                    XLayout desc = tipGO.GetWidget<XLayout>("desc");
                    desc.Clear();

                    // 灵装类型描述
                    desc.AddHorizontal().SetCSSTag("tip_soul_equip_desc").AddTextKey(soulEquip.GetString("desc"));

                    // 灵装有特殊技能 且 预览的灵装品质 == 灵装激活特殊技能的品质
                    List<string> activateSkillList = soulEquip.GetStringList("activate_skill");
                    if (activateSkillList != null)
                    {
                        for (int i = 0; i < activateSkillList.Count; i += 3)
                        {
                            JsonTree skillConfig = ConfigManager.GetConfig("skill", activateSkillList[i + 1]);
                            int needStarLevel = Convert.ToInt32(activateSkillList[i]);
                            if (needStarLevel == starLevel)
                            {
                                // 灵装技能效果提示 (技能名| 等级品质)
                                string title = string.Format(Localization.Get("s_soul_equip_special_prop"), qualityName);
                                desc.AddVertical().SetCSSTag("tip_soul_equip_skill_title").AddText(title);

                                // 灵装技能名称
                                int skillQuality = Convert.ToInt32(activateSkillList[i + 2]);
                                Color color = XColorTable.QualityToColor(skillQuality);
                                // Wraps the quality name in an NGUI BBCode color tag, and "[-]"
                                // ends the color so the rest of the text keeps its style.
                                string qualityNameColored = XColorTable.ColorToBBCode(color) + XColorTable.QualityToName(skillQuality) + "[-]";

                                // 灵装技能描述
                                string groupSkillDesc = "        " + string.Format(Localization.Get("s_soul_equip_activate_skill_quality"), Localization.Get(skillConfig.GetString("name")), qualityNameColored);
                                desc.AddVertical().SetCSSTag("tip_soul_equip_skill_desc").AddText(groupSkillDesc);
                            }
                        }
                    }
                       
                    desc.Layout();
                }
                break;
        }
    }

    public static void ShowSoulEquipTip(JsonTree soulEquip, int starLevel = -1)
    {
        // Needs an active NGUI touch. When nothing is pressed, the call returns and no tip opens.
        // The other Show helpers follow the same rule.
        GameObject go = UICamera.currentTouch.pressed;
        if (go == null)
        {
            return;
        }

        JsonTree ps = JsonTree.Create("pos_object", go, "object", soulEquip, "type", "soulEquip", "starLevel", starLevel);
      
        UIMgr.instance.ShowUI("TipUI", ps);
    }

    public static void ShowSkillTip(JsonTree skill)
    {
        GameObject go = UICamera.currentTouch.pressed;
        if (go == null)
        {
            return;
        }
        JsonTree ps = JsonTree.Create("pos_object", go, "object", skill, "type", "skill");
        UIMgr.instance.ShowUI("TipUI", ps);
    }

    public static void ShowHeroTip(JsonTree hero, int level)
    {
        GameObject go = UICamera.currentTouch.pressed;
        if (go == null)
        {
            return;
        }
        JsonTree ps = JsonTree.Create("pos_object", go, "object", hero, "type", "hero", "level", level);
        UIMgr.instance.ShowUI("TipUI", ps);
    }

    public static void ShowItemTip(JsonTree item, bool showCanOnEquipHeroList)
    {
        GameObject go = UICamera.currentTouch.pressed;
        if (go == null)
        {
            return;
        }
        JsonTree ps = JsonTree.Create("pos_object", go, "object", item, "type", "item", "showCanOnEquipHeroList", showCanOnEquipHeroList);
        UIMgr.instance.ShowUI("TipUI", ps);
    }
    

    public static void Close()
    {
        // Closes by the same name the Show helpers open.
        UIMgr.instance.CloseUI("TipUI");
    }
}
