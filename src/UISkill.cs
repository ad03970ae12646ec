/*
 * Skill panel for one hero, whose data arrives as the show event's parameters. OnShow caches the
 * hero and the main actor's controllers, subscribes to the property-CD sync so the skill point bar
 * refreshes on its own, and then draws. Each skill row shows one of two panels. An activated panel
 * levels the skill up for money and skill points and, at a quality tier's last level, may require
 * an artifact star level. An inactive panel adds skill points one at a time toward activation.
 * Server callbacks and property events trigger the redraws, and a per-skill click counter decides
 * when the add-max shortcut appears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISkill : XUI
{
    JsonTree m_hero;
    GameObject m_master;
    PropController m_psCtrl;
    SkillController m_skillCtrl;

    /// <summary>
    /// Counts single add-point clicks per skill id since the panel was shown. After three clicks
    /// the add-max button may appear.
    /// </summary>
    JsonTree m_skillBtnClickCount = new JsonTree();

    UISkill()
    {
        animationMode = ANIMATION_MODE.ALPHA;
        mutexGroup = "Hero";
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_hero = e.ps;
        m_master = GlobalManager.main_actor;

        m_psCtrl = GlobalManager.main_actor.GetPropController();
        m_skillCtrl = m_master.GetSkillController();

        // Reset on every show, so the add-max button has to be earned again each time the panel
        // opens.
        m_skillBtnClickCount.Clear();

        // A property-CD sync refreshes only the skill point bar. Skill rows are redrawn through
        // UpdateUI.
        m_master.GetEventController().SetEventListener("property_cd.refresh", this, delegate(XEvent ev)
        {
            UpdateSkillPoints();
        });

        UpdateUI();
    }

    void UpdateUI()
    {
        try
        {
            UpdateSkillPoints();
            UpdateSkillsPanel();
        }
        catch (Exception _e)
        {
            GlobalManager.LogException(_e);
        }
    }

    void UpdateSkillPoints()
    {
        int _skillPoint = m_psCtrl.GetInt("skill_points");
        int _maxSkillPoint = m_psCtrl.GetInt("max_skill_points");

        xLabel("skill_points").text = _skillPoint + "/" + _maxSkillPoint;

        // Fraction of the bar to fill. For example, 30 of 60 points gives 0.5.
        this.xWidget<UISlider>("skill_points_progress").value = (float)_skillPoint / (float)_maxSkillPoint;

        // Time until the next skill point is restored, shown in minutes and seconds.
        int remainingSeconds = m_master.GetPropertyCDController().GetRemainingSeconds("skill_points");

        this.xWidget<XCountdown>("restore_time").StartCountdown(remainingSeconds, XCountdown.MODE.M_S);   
    }

    void UpdateSkillsPanel()
    {
        XList xList = this.xWidget<XList>("skill_list");

        List<JsonTree> skillList = m_skillCtrl.GetSkillList(m_hero);

        xList.Resize(skillList.Count);

        // After Resize, xList.count equals skillList.Count, so row i shows skill i.
        for (int i = 0; i < xList.count; i++)
        {
            UIWidget widget = xList[i];

            JsonTree skill = skillList[i];

            XViewBox xViewBox = widget.GetWidget<XViewBox>("skill_vb");
            xViewBox.SetSkill(skill);

            bool usable = skill.GetBool("usable");
            xViewBox.SetGray(!usable);

            UILabel nameLabel = widget.GetWidget<UILabel>("name");
            string _skillName = Localization.Get(skill.GetString("name"));

            SKILL_ATTRIBUTE skillAttr = skill.GetEnum<SKILL_ATTRIBUTE>("skill_attr");

            // The attribute suffix is appended to the localized name. An unknown attribute is
            // logged and the name is kept without a suffix.
            if(skillAttr == SKILL_ATTRIBUTE.MAGICAL) {
                _skillName += Localization.Get("s_skill_attr_magical");
            } else if(skillAttr == SKILL_ATTRIBUTE.PHYSICAL) {
                _skillName += Localization.Get("s_skill_attr_physical");
            } else {
                GlobalManager.LogException(new Exception("unknown skill attr skill id:" + skill.GetString("id")));
            }

            nameLabel.text = _skillName;

            // Usable skills take their name color from their quality tier; locked skills are gray.
            if(usable)
            {
                JsonTree qualityConfig = SkillController.GetSkillQualityConfig(skill);

                nameLabel.color = XColorTable.QualityToColor(qualityConfig.GetInt("quality"));
            }
            else
            {
                nameLabel.color = XColorTable.NameToColor("gray");
            }
             
            GameObject hadActivatePanel = widget.gameObject.FindSubObject("HadActivate");
            GameObject notActivatePanel = widget.gameObject.FindSubObject("NotActivate");

            hadActivatePanel.SetActive(usable);
            notActivatePanel.SetActive(!usable);

            if(usable)
            {
                UpdateHadActivatePanel(skill, hadActivatePanel);
            }
            else
            {
                UpdateNotActivatePanel(skill, notActivatePanel);
            }
        }
    }

    void UpdateHadActivatePanel(JsonTree skill, GameObject panel)
    {
        JsonTree skillQualityConfig = SkillController.GetSkillQualityConfig(skill);

        int level = skill.GetInt("level");

        int startLevel = skillQualityConfig.GetInt("start_level");

        // The level is counted within the current quality tier. With start_level 11 and level 13,
        // the label reads Lv.3.
        int _level = level - startLevel + 1;

        panel.GetWidget<UILabel>("level").text = "Lv." + _level;

        bool reach_max_level = false;

        bool canUpgradeByEquipQuality = false;

        // Only at the tier's end_level is the next tier checked. Below that level, the level-up
        // controls are shown directly.
        reach_max_level = level == skillQualityConfig.GetInt("end_level");

        GameObject canAddPanel = panel.FindSubObject("CanAdd");
        GameObject canNotAddPanel = panel.FindSubObject("CanNotAdd");

        if(reach_max_level)
        {
            JsonTree nextQualityConfig = SkillController.GetSkillNextQualityCfg(skill);

            // No next tier means the skill is fully maxed. The max-level tip is shown and no
            // upgrade controls appear.
            if(nextQualityConfig == null)
            {
                canNotAddPanel.SetActive(true);

                canNotAddPanel.FindSubObject("UpgradeSoulEquipQuality").SetActive(false);
                canNotAddPanel.FindSubObject("MaxLevelTips").SetActive(true);

                canAddPanel.SetActive(false);

                return;
            }

            JsonTree upgradeNeededSoulEquipInfo = m_skillCtrl.GetUpgradeNeededSoulEquipInfo(m_hero, skill);

            string soulEquipID = upgradeNeededSoulEquipInfo.GetString("soul_equip_id");
            int starLevel = upgradeNeededSoulEquipInfo.GetInt("star_level");

            if(string.IsNullOrEmpty(soulEquipID))
            {
                // 神器ID为空 无需满足条件
                canUpgradeByEquipQuality = true;
            }
            else
            {
                JsonTree soulEquipInfo = SoulEquipController.GetSoulEquip(m_hero, soulEquipID);

                // The hero's artifact must reach the required star level. For example, if star 3
                // is needed and the artifact has star 2, the upgrade is blocked.
                canUpgradeByEquipQuality = SoulEquipController.GetSoulEquipStarLevel(soulEquipInfo) >= starLevel;
            }


            if(!canUpgradeByEquipQuality)
            {
                canAddPanel.SetActive(false);
                canNotAddPanel.SetActive(true);

                canNotAddPanel.FindSubObject("MaxLevelTips").SetActive(false);

                // 神器信息
                JsonTree _soulEquipInfo = SoulEquipController.GetSoulEquip(m_hero, soulEquipID);

                GameObject upgradeSoulEquipQualityGO = canNotAddPanel.FindSubObject("UpgradeSoulEquipQuality");

                upgradeSoulEquipQualityGO.SetActive(true);

                XViewBox xViewBox = upgradeSoulEquipQualityGO.GetComponentInChildren<XViewBox>();
                xViewBox.showTip = true;
                // Shows the artifact at the required star level and names the next quality tier in
                // the title.
                xViewBox.SetSoulEquip(_soulEquipInfo, false, starLevel);
                xViewBox.SetSoulEquipStarLevel(starLevel);

                upgradeSoulEquipQualityGO.GetWidget<UILabel>("title").text = string.Format(Localization.Get("s_skill_upgrade_need"), XColorTable.QualityToName(nextQualityConfig.GetInt("quality")));

                return;
            }
        }

        canNotAddPanel.SetActive(false);
        canAddPanel.SetActive(true);

        // Costs are looked up by the skill's absolute level, not by the tier-relative level in the
        // label.
        JsonTree skillLevelUpCfg = ConfigManager.GetConfig("skill_levelup", level);

        int needMoney = skillLevelUpCfg.GetInt("need_money");
        int needSkillPoints = skillLevelUpCfg.GetInt("need_skill_points");

        XMoneyNeed moneyNeed = canAddPanel.GetWidget<XMoneyNeed>("need_money");
        moneyNeed.SetMoneyCount(needMoney);

        XMoneyNeed skillPointsNeed = canAddPanel.GetWidget<XMoneyNeed>("need_skill_points");
        skillPointsNeed.SetMoneyCount("skill_points", needSkillPoints);

        canAddPanel.FindSubObject("level_up").SetActive(true);

        // 升级
        UIButton levelUpButton = panel.GetWidget<UIButton>("level_up");

        // Checks run in order. Missing money offers to buy money, and missing skill points start a
        // skill point purchase. The upgrade is sent only when both suffice.
        levelUpButton.SetListener(delegate
        {
            if(m_psCtrl.GetInt("money") < needMoney)
            {
                UIMgr.instance.ShowMessageBox("s_not_enough_money_make_sure_buy_money", MessageBoxMode.OK_CANCEL, delegate (JsonTree data)
                {
                    if (data.GetInt("btnIndex") == 1)
                    {
                        UIBuyMoney.Show();
                    }
                });

                return;
            }

            if(m_psCtrl.GetInt("skill_points") < needSkillPoints)
            {
                m_skillCtrl.BuySkillPoints();
                return;
            }

            m_skillCtrl.UpgradeSkill(m_hero.GetString("uid"), skill.GetString("id"), delegate
            {
                UIFlowTip.FlowTip(panel.transform.position, TagParser.instance.ParseSkillDesc(skill, Localization.Get(skill.GetString("levelup_desc"))), "flow_tip", "sound/ui_skill_upgrade");

                // The callback can arrive after the panel has closed, so it redraws only while the
                // panel is active.
                if (IsActive())
                {
                    UpdateUI();
                }
            });
        });
    }

    void UpdateNotActivatePanel(JsonTree skill, GameObject panel)
    {
        string skillID = skill.GetString("id");

        GameObject canAddPanel = panel.FindSubObject("CanAdd");
        GameObject canNotAddPanel = panel.FindSubObject("CanNotAdd");

        int requireLevel = skill.GetInt("activate_level");
        int needActivePoint = skill.GetInt("activate_need_point");

        bool canAddActivatePoint = m_skillCtrl.IsSkillCanAddActivatePoint(m_hero, skill);

        canAddPanel.SetActive(canAddActivatePoint);
        canNotAddPanel.SetActive(!canAddActivatePoint);

        if(canAddActivatePoint)
        {
            int activateSkillPoint = skill.GetInt("activate_skill_point");

            XSmoothSlideBar slideBar = canAddPanel.GetComponentInChildren<XSmoothSlideBar>();
            // Progress toward activation. For example, 4 of 10 points fills 0.4 of the bar and
            // reads 4/10.
            slideBar.SetTargetValue((float)activateSkillPoint / (float)needActivePoint);
            slideBar.SetText(activateSkillPoint + "/" + needActivePoint);

            GameObject addBtn = canAddPanel.FindSubObject("AddPoint");

            addBtn.SetListener(delegate
            {
                // With no skill point left, a click starts a purchase instead. Each single add
                // counts toward the add-max button.
                if (m_psCtrl.GetInt("skill_points") < 1)
                {
                    m_skillCtrl.BuySkillPoints();
                }
                else
                {
                    m_skillCtrl.AddActivateSkillPoint(m_hero, skill, 1);
                    m_skillBtnClickCount.AddInt(skillID, 1);
                }
            });

            UpdateActivateSkillPointMaxBtn(canAddPanel, skill);
        }
        else
        {
            UILabel Tips = canNotAddPanel.GetWidget<UILabel>("Tips");

            // The hero level is below activate_level, so the tip names the required level.
            // Otherwise it shows the s_activate_last_skill text.
            if (requireLevel > m_hero.GetInt("level") )
            {
                Tips.text = string.Format(Localization.Get("s_n_level_can_activate_skill"), requireLevel);
            }
            else
            {
                Tips.SetTextKey("s_activate_last_skill");
            }
        }
    }

    void UpdateActivateSkillPointMaxBtn(GameObject panel, JsonTree skill)
    {
        GameObject maxBtn = panel.FindSubObject("AddPointMax");

        string skillID = skill.GetString("id");

        int clickCount = m_skillBtnClickCount.GetInt(skillID);

        // The add-max button stays hidden until this skill has had three single clicks.
        if (clickCount < 3)
        {
            maxBtn.SetActive(false);
            return;
        }

        int activate_need_point = skill.GetInt("activate_need_point");
        int activate_skill_point = skill.GetInt("activate_skill_point");

        int skillPoint = m_psCtrl.GetInt("skill_points");

        // Adds as many points as the player has, capped at what activation still needs. With 7
        // owned and 10 - 4 = 6 missing, this gives 6. Below 2 the button stays hidden.
        int canAddSkillPoint = Mathf.Min(skillPoint, activate_need_point - activate_skill_point);

        if (canAddSkillPoint < 2)
        {
            maxBtn.SetActive(false);
        }
        else
        {
            maxBtn.SetActive(true);

            maxBtn.SetListener(delegate
            {
                // The amount is fixed when the row is drawn, and the player confirms it before it
                // is sent.
                UIMgr.instance.ShowOKCancelMessageBox(string.Format( Localization.Get("s_add_activate_skill_point_prompt"), canAddSkillPoint ), delegate
                {
                    m_skillCtrl.AddActivateSkillPoint(m_hero, skill, canAddSkillPoint);
                }, null);
            });
        }
    }
}
