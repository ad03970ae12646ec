#if NOT_UI_SCRIPT
using System.Collections.Generic;
using UnityEngine;

public class UIBloodBattle : XUI
{
    BloodBattleController m_bloodBattleCtrl;
    HeroController m_heroCtrl;
    MainActorController m_mainActorCtrl;

    JsonTree m_currentLevelProp;

    GameObject m_goNextBtn;

    UIBloodBattle()
    {
        isNeedGoBack = true;
        uiType = UI_TYPE.FULL_SCREEN;
        modal =  MODAL_TYPE.MODAL_WITH_BLUR;
    }

	// Use this for initialization
	protected override void OnStart ()
    {
        base.OnStart();

        m_goNextBtn = base.gameObject.FindSubObjectRecursive("GoNext");
        m_goNextBtn.GetComponent<UIButton>().SetListener(() =>
        {
            // for check the recover team option
            JsonTree team_ps = new JsonTree();
            JsonTree team = m_bloodBattleCtrl.team;
            foreach (KeyValuePair<string, object> kp in team)
            {
                JsonTree heroOrFriend;
                if(m_heroCtrl.IsOwnHeroByUID(kp.Key))
                {
                    heroOrFriend = m_heroCtrl.GetHeroByUID(kp.Key);
                }
                else
                {
                    heroOrFriend = FriendController.GetHiredFriendHero(m_bloodBattleCtrl.hiredFriends, kp.Key);
                }
                team_ps.SetSubJsonTree(heroOrFriend.GetString("uid"), heroOrFriend);
            }
            UIAdjustTeam.ShowAdjustTeamUIByHeroList(team_ps, m_bloodBattleCtrl.herosState, m_bloodBattleCtrl.hiredFriends, m_bloodBattleCtrl.hireHeroLimit, null, () =>
            {
                m_bloodBattleCtrl.ChallengeBloodBattle(UIAdjustTeam.GetTeam());
            });
        });

        xButton("Shop").SetListener(() =>
        {
            UIShop.ShowShop("blood_battle_shop");
        });
        xButton("Rule").SetListener(() =>
        {
            UIMgr.instance.ShowUI("BloodBattleRuleUI");
        });
    }

    protected override void OnShow(XEvent e)
    {
        m_bloodBattleCtrl = GlobalManager.main_actor.GetBloodBattleController();
        m_heroCtrl = GlobalManager.main_actor.GetHeroController();
        m_mainActorCtrl = GlobalManager.main_actor.GetMainActorController();

        base.OnShow(e);
        UIMgr.instance.ShowUI("SystemBar");

        m_bloodBattleCtrl.CheckInitCurrentLevel((JsonTree ps) =>
        {
            if(IsActive())
            {
                UpdateUI();
            }
        });
    }

    void UpdateUI()
    {
        UpdateLevelList();
    }

    void UpdateLevelList()
    {
        JsonTree configs = ConfigManager.GetConfig("blood_battle");
        XList xLevelList = this.xWidget<XList>("LevelList");
        xLevelList.Resize(configs.Count);

        int k = 0;
        foreach(KeyValuePair<string, object> kp in configs)
        {
            JsonTree cfg = kp.Value as JsonTree;
            JsonTree prop = m_bloodBattleCtrl.GetBloodBattleLevelProp(cfg.GetString("id"));
            
            XBloodBattleLevel xLevel = xLevelList[k].GetComponent<XBloodBattleLevel>();
            xLevel.SetLevel(prop);

            int level_id = prop.GetInt("id");
            if(m_bloodBattleCtrl.IsLevelActivate(prop))
            {
                //判定是否满足挑战成功的条件
                if(level_id <= m_bloodBattleCtrl.currentChallengeLevel)
                {
                    xLevel.SetEnable(true);
                    xLevel.SetGray(false);
                    xLevel.SetListener(null, (JsonTree o)=>{
                        UpdateContentPanel(xLevel.gameObject, prop);
                    });

                    if (level_id == m_bloodBattleCtrl.currentChallengeLevel - 1)
                    {
                        if (m_bloodBattleCtrl.currentChallengeLevel > m_bloodBattleCtrl.maxChallengeLevel)
                        {
                            UpdateContentPanel(xLevel.gameObject, prop);
                        }
                    }
                    else if (level_id == m_bloodBattleCtrl.currentChallengeLevel)
                    {
                        UpdateContentPanel(xLevel.gameObject, prop);
                    }
                }
                else //前一关未通过是不能挑战下一关
                {
                    xLevel.SetListener(null, (JsonTree o) =>
                    {
                        UIMgr.instance.ShowMessage("s_blood_battle_pass_last_level_first");
                    });

                    xLevel.SetGray(true);
                }
            }
            else
            {
                xLevel.SetListener(null, (JsonTree o) =>
                {
                    string tip = string.Format(Localization.Get("s_blood_battle_n_level_activate"), cfg.GetInt("activate_level"));
                    UIMgr.instance.ShowMessage(tip);
                });

                xLevel.SetGray(true);
            }

            k++;
        }
    }

    void UpdateContentPanel(GameObject xLevel, JsonTree prop)
    {
        m_currentLevelProp = prop;

        UIScrollView levelListArea = base.gameObject.GetWidget<UIScrollView>("LevelListArea");
        levelListArea.SetGameObjectOnView(xLevel, false);

        UpdatePreViewer(prop);
        UpdateRewardBox(prop);
        UpdateLevelInfo(prop);
        UpdateResetInfo();

        m_goNextBtn.GetComponent<UIButton>().isEnabled = prop.GetInt("id") == m_bloodBattleCtrl.currentChallengeLevel;
    }

    void UpdatePreViewer(JsonTree prop)
    {
        GameObject xBossView = base.gameObject.FindSubObjectRecursive("BossView");

        JsonTree boss_cfg = ConfigManager.GetConfig("object", prop.GetString("boss_id"));
        XModelPreviewer model_previewer = xBossView.GetWidget<XModelPreviewer>("ModelPreviewer");
        model_previewer.PreviewModel(boss_cfg.GetString("res_path"), boss_cfg.GetFloat("scale"));
    }

    void UpdateRewardBox(JsonTree prop)
    {
        GameObject xRewardBox = base.gameObject.FindSubObjectRecursive("RewardBox");
        
        if (m_bloodBattleCtrl.IsLevelPass(prop))
        {
            xRewardBox.GetComponentInChildren<UISprite>().SetSpriteName("box2_opened");
            xRewardBox.GetComponentInChildren<UIButton>().SetButtonSpriteName("box2_opened");
        }
        else
        {
            xRewardBox.GetComponentInChildren<UISprite>().SetSpriteName("box2");
            xRewardBox.GetComponentInChildren<UIButton>().SetButtonSpriteName("box2");
        }

        xRewardBox.GetComponent<UIButton>().SetListener(()=>
        {
            if(!m_bloodBattleCtrl.IsLevelPass(prop))
            {
                UIMgr.instance.ShowUI("BloodBattleRewardsUI", JsonTree.Create("money", m_bloodBattleCtrl.GetRewardMoney(prop)));
            }
        });
    }

    void UpdateLevelInfo(JsonTree prop)
    {
        GameObject infoArea = base.gameObject.FindSubObjectRecursive("InfoArea");

        int maxScore = prop.GetInt("max_battle_score");
        if (maxScore == 0)
        {
            infoArea.GetWidget<XTitleLable>("Score").SetText(Localization.Get("s_blood_battle_has_not_score"));
        }
        else
        {
            infoArea.GetWidget<XTitleLable>("Score").SetText(maxScore.ToString());
        }

        JsonTree boss_cfg = ConfigManager.GetConfig("object", prop.GetString("boss_id"));
        infoArea.GetWidget<UILabel>("BossName").text = string.Format(Localization.Get("s_blood_battle_boss_name"),
                                                                     Localization.Get(boss_cfg.GetString("name")));
        JsonTree skills = boss_cfg.GetSubJsonTree("skill");
        List<JsonTree> skillList = new List<JsonTree>();
        foreach (KeyValuePair<string, object> kp in skills)
        {
            //获取沒有被隐藏的技能
            JsonTree skillCfg = ConfigManager.GetConfig("skill", kp.Key);
            SKILL_TYPE skillType = skillCfg.GetEnum<SKILL_TYPE>("skill_type");
            if(skillType != SKILL_TYPE.GENERAL_SKILL)
            {
                skillList.Add(skillCfg);
            }
        }

        XList xSkillList = infoArea.GetWidget<XList>("Skills");
        xSkillList.Resize(skillList.Count);

        //显示技能列表
        int k = 0;
        foreach (JsonTree skill in skillList)
        {
            xSkillList[k].GetComponent<XViewBox>().SetSkill(skill);
            k++;
        }

        UpdateTopScoreArea(prop);
        UpdateArmy(prop);
    }

    void UpdateTopScoreArea(JsonTree prop)
    {
        string level_id = prop.GetString("id");
        GlobalManager.requestMgr.Request(
            url: "/blood_battle/getTopScoreActorInfo",
            req: JsonTree.Create("level_id", level_id),
            handler: (string url, JsonTree req, string e, JsonTree data) =>
            {
                if (!IsActive())
                {
                    return;
                }

                if (ReferenceEquals(prop, m_currentLevelProp))
                {
                    GameObject topScoreActorArea = base.gameObject.FindSubObjectRecursive("TopScoreActorArea");
                    if (data != null && !string.IsNullOrEmpty(data.GetString("name")))
                    {
                        topScoreActorArea.SetActive(true);
                        topScoreActorArea.GetWidget<UILabel>("ActorName").text = data.GetString("name") + "(Lv." + data.GetString("level") + ")";
                        topScoreActorArea.GetWidget<UILabel>("Score").text = data.GetString("score");
                    }
                    else
                    {
                        topScoreActorArea.SetActive(false);
                    }
                }
            });
    }

    void UpdateArmy(JsonTree prop)
    {
        JsonTree match = prop.GetSubJsonTree("match");
        XList xArmyList = this.xWidget<XList>("ArmyList");
        xArmyList.Resize(match.Count);

        //Army
        for(int i = 0; i < match.Count; i++)
        {
            string arm_key = "army_" + (i + 1);
            JsonTree army = match.GetSubJsonTree(arm_key);
            GameObject xArmy = xArmyList[i].gameObject;

            UISprite xNobilitySprite = xArmy.GetWidget<UISprite>("Nobility");
            xNobilitySprite.SetSpriteName(ConfigManager.GetConfig("nobility", army.GetString("arena.nobility")).GetString("icon"));

            UILabel xActorName = xArmy.GetWidget<UILabel>("ActorName");
            xActorName.text = army.GetString("name");
            xArmy.GetWidget<UILabel>("Level").text = "Lv."+army.GetString("level");

            JsonTree hero = army.GetSubJsonTree("hero");
            List<JsonTree> heroList= new List<JsonTree>();
            foreach(KeyValuePair<string, object> kp in hero)
            {
                JsonTree hero_data = kp.Value as JsonTree;
                JsonTree cfg = ConfigManager.GetConfig("object", hero_data.GetString("id"));
                hero_data.prototype = cfg;
                heroList.Add(hero_data);
            }

            xArmy.GetComponent<UIButton>().SetListener(()=>
            {
                UISimpleHeroList.ShowHeroListUI(xArmy.gameObject, heroList);
            });
        }
    }

    void UpdateResetInfo()
    {
        GameObject xResetArea = base.gameObject.FindSubObjectRecursive("Reset");

        if (m_bloodBattleCtrl.resetTimes < 1 &&
            m_mainActorCtrl.max_buy_reset_blood_battle_times > 0)
        {
            xResetArea.GetWidget<UILabel>("ResetBtn").SetTextKey("s_buy");
        }
        else
        {
            xResetArea.GetWidget<UILabel>("ResetBtn").SetTextKey("s_reset");
        }

        xResetArea.GetWidget<UILabel>("ResetTimes").text = m_bloodBattleCtrl.resetTimes.ToString() + "/" + m_bloodBattleCtrl.maxResetTimes.ToString();

        xResetArea.GetWidget<UIButton>("ResetBtn").SetListener(()=>
        {
            m_bloodBattleCtrl.Reset(() =>
            {
                UpdateUI();
            });
        });
    }
}

#endif //NOT_UI_SCRIPT
