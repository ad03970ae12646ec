/*
 * Battle HUD whose panels depend on the current state's name: "mainline" and "cave" show monster,
 * chest and gold counters, "arena" and "playback" show both players, and "newbieGuideBattle" and
 * "playback" hide the auto and pause buttons. OnStart registers lasting listeners for skill freeze
 * dimming, reward drops and boss health; each OnShow reads the combat actor's heroes and the
 * battle parameters, then rebuilds the panels. Up to five skill buttons are bound to hero events
 * for health, rage and death, moved onto a layout, and polled in SmartUpdate for skill readiness.
 * Drops fly as boxes and loot toward the counters, which update on arrival.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// 战斗主界面
/// </summary>
public class UICombatMain : XUI
{
	/// <summary>
	/// Hero list from the combat actor's formation; hero index i is bound to skill button i.
	/// </summary>
	private List<GameObject>						m_heros;						///所有英雄
	private XMultiSmoothSlideBar					m_bossBloodBar;					///目标血条
	private string									m_curLayout;					///当前UI模式

	MainlineController 								m_mainlineCtrl;
	CaveController 									m_caveCtrl;
	BloodBattleController							m_bloodBattleCtrl;
	/// <summary>
	/// Running gold total shown by the Money counter; reset to zero on every show.
	/// </summary>
	private int										m_rewardMoney = 0;				///获得的奖励金币

	private string m_battleType;													///战斗类型
	private JsonTree m_battleConfig;												///战斗的配置

  /// <summary>
  /// Holds the component of every child of SkillBtnList, including buttons left hidden, so
  /// SmartUpdate and OnDie walk all of them.
  /// </summary>
  private List<XActiveSkillButton>				m_skillBtnList						///技能按钮列表
    = new List<XActiveSkillButton>();
  /// <summary>
  /// One entry per opened chest; the Box label shows this list's count.
  /// </summary>
  private List<JsonTree>							m_rewardItems = new List<JsonTree>();///获得的道具奖励

	private UICombatMain() : base()
	{
		uiType = XUI.UI_TYPE.FULL_SCREEN;
	}

	protected override void OnStart()
	{
		base.OnStart();
		GlobalManager.instance.eventService.SetEventListener("freeze_combat_state_start", this, ActiveSkillStart);
		GlobalManager.instance.eventService.SetEventListener("freeze_combat_state_end", this, ActiveSkillEnd);

		// The refresh_reward payload carries a "drop" subtree and the dying unit under "go", both
		// read by UpdateDropInfo.
		UIMgr.instance.eventService.SetEventListener("refresh_reward", this, (XEvent xevent) =>
		{
			UpdateMonsterNumInfo();
			UpdateDropInfo(xevent.ps);
		});

		//boss相关更新
		var boss_area = gameObject.FindSubObjectRecursive("boss_area");
		UIMgr.instance.eventService.SetEventListener("boss_hp_change", this, (XEvent e) =>
		{
			GameObject boss = e.ps.GetObject("boss") as GameObject;
			if (boss == null) return;

			int hp = boss.GetCombatController().GetHP();
			int maxhp = boss.GetCombatController().GetMaxHP();
			// Example: hp 3000 of maxhp 12000 gives 0.25.
			float pct = (float)hp/maxhp;

			int block_num = boss.GetPropController().GetInt("blood_bar_count", 1);

			// The first hit while the area is hidden shows it, snaps the bar without animation and
			// attaches a listener that hides the area once the bar reaches 0; later hits only
			// animate. InitUI hides the area on every show, so this setup repeats each battle.
			if (!boss_area.activeSelf)
			{
				boss_area.SetActive(true);
				boss_blood_bar.SetTargetValue(pct, false, block_num);
				boss_blood_bar.ShowBarInfo(true);

				//当boss血量为0时关闭血条
				boss_blood_bar.SetListenter((xe) =>
				{
					if (xe.ps.GetFloat("value") <= 0f)
					{
						boss_area.SetActive(false);
					}
				});
			}

			boss_blood_bar.SetTargetValue(pct, true, block_num);
		});


		m_curLayout = "layout_right";


        // With free camera rotation enabled, input on the "input" object is forwarded to the main
        // camera; otherwise it has no target.
        if (ConfigManager.misc.GetBool("free_rotate_cam"))
        {
            xSubObject("input").GetComponent<UIForwardEvents>().target = GlobalManager.mainCamera.gameObject;
        }
        else
        {
            xSubObject("input").GetComponent<UIForwardEvents>().target = null;
        }

		m_waitInterval = 0.2f;
		StartSmartUpdate();
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		m_mainlineCtrl				= GlobalManager.main_combat_actor.GetComponent<MainlineController>();
		m_caveCtrl 					= GlobalManager.main_combat_actor.GetComponent<CaveController>();
		m_bloodBattleCtrl			= GlobalManager.main_combat_actor.GetComponent<BloodBattleController>();
		
		m_heros			 			= GlobalManager.main_combat_actor.GetComponent<FormationController>().GetHeros();
		// The show parameters are the battle config, read later for arena players and the mainline
		// level id.
		m_battleConfig				= e.ps;
		m_battleType				= GlobalManager.instance.currentState.name;
        m_rewardItems.Clear();

		m_rewardMoney				= 0;
		// Order matters: InitUI needs the battle type and config set above, UpdateSkillBtn needs
		// m_heros, and SwitchLayout moves the buttons UpdateSkillBtn just enabled.
		InitUI();
        UpdateSkillBtn();
        m_curLayout = "layout_center";
        SwitchLayout(false, false);
		UpdateTimeInfo(e.ps);
		UpdateMonsterNumInfo();
	}

	/// <summary>
	/// 初始化UI
	/// </summary>
	private void InitUI()
	{
		var monsterNumGo = gameObject.FindSubObjectRecursive("MonsterNum");
		var boxNumGo	 = gameObject.FindSubObjectRecursive("Box");
		var moneyGo		 = gameObject.FindSubObjectRecursive("Money");
		gameObject.FindSubObjectRecursive("boss_area").SetActive(false);
		if (m_battleType == "mainline" || m_battleType == "cave")
		{
			monsterNumGo.SetActive(true);
			boxNumGo.SetActive(true);
			moneyGo.SetActive(true);

			monsterNumGo.GetComponentInChildren<UILabel>().text = "0/0";
			boxNumGo.GetComponentInChildren<UILabel>().text = "0";
			moneyGo.GetComponentInChildren<UILabel>().text = "0";
		}
		else
		{
			monsterNumGo.SetActive(false);
			boxNumGo.SetActive(false);
			moneyGo.SetActive(false);
		}

		//竞技场信息
		UpdateArenaInfo();


		var autoBattleBtn = gameObject.FindSubObjectRecursive("AutoBattle");
		var PauseBtn	  = gameObject.FindSubObjectRecursive("PauseBtn");
		
		if (m_battleType != "newbieGuideBattle" && m_battleType != "playback")
		{
			autoBattleBtn.SetActive(true);
			// The button starts from the current auto-skill state; each click toggles it and shows
			// the returned state.
			bool autoBattle = GlobalManager.instance.currentBattleState.IsTeamAutoUseActiveSkill();
			autoBattleBtn.FindSubObject("Auto").SetActive(autoBattle);
			SetClickListener(autoBattleBtn.GetComponentInChildren<UIButton>(), () =>
             {
                 autoBattle = GlobalManager.instance.currentBattleState.SwitchTeamAutoUseActiveSkill();
                 autoBattleBtn.FindSubObject("Auto").SetActive(autoBattle);
             });

			PauseBtn.SetActive(true);
			SetClickListener(PauseBtn.GetComponent<UIButton>(),()=>
             {
                   UIBattlePause.Show();
             });

        }
		else
		{
			autoBattleBtn.SetActive(false);
			PauseBtn.SetActive(false);
		}
	}
	
	/// <summary>
	/// 更新竞技场UI
	/// </summary>
	private void UpdateArenaInfo()
	{
		try
		{
			//竞技场信息
			if (m_battleType != "arena" && m_battleType != "playback")
			{
				xSubObject("arena_info").SetActive(false);
			}
			else
			{
				GameObject arena_info = xSubObject("arena_info");
				arena_info.SetActive(true);
				
				GameObject a_player_panel	= arena_info.FindSubObject("a_player");
				// Both arena sides come from the battle config as GameObjects under "a_player" and
				// "b_player".
				GameObject a_player			= m_battleConfig.GetObject("a_player") as GameObject;
				UpdateArenaPlayerUI(a_player_panel, a_player);
				
				GameObject b_player_panel	= arena_info.FindSubObject("b_player");
				GameObject b_player			= m_battleConfig.GetObject("b_player") as GameObject;
				UpdateArenaPlayerUI(b_player_panel, b_player);
			}
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	/// <summary>
	/// 更新竞技场单边UI
	/// </summary>
	/// <param name="panel">对方信息面板</param>
	/// <param name="player">对方玩家对象</param>
	private void UpdateArenaPlayerUI(GameObject panel, GameObject player)
	{
		PropController propCtrl	= player.GetPropController();
		
		
		var name = panel.GetWidget<UILabel>("actor_name");
		name.text = propCtrl.GetString("name");
		
		var nobility = panel.GetWidget<UISprite>("icon_nobility");
		// The crest comes from the nobility config entry named by the player's "arena.nobility"
		// property.
		JsonTree config = ConfigManager.GetConfig("nobility", propCtrl.GetString("arena.nobility"));
		nobility.SetSpriteName(config.GetString("icon"));
	}

  /// <summary>
  /// 更新技能按钮数据
  /// </summary>
  private void UpdateSkillBtn()
  {
    XList skillBtnList = xWidget<XList>("SkillBtnList");
    m_skillBtnList.Clear();
    int i = 0;
    // Every button is collected and hidden first; the loop below re-enables only those bound to a
    // hero.
    foreach (var item in skillBtnList)
    {
      m_skillBtnList.Add(item.GetComponent<XActiveSkillButton>());
      item.gameObject.SetActive(false);
    }
    for (i = 0; i < m_heros.Count; i++)
    {
      int no = i;
      // At most five heroes get buttons; towers are skipped, leaving their slot hidden.
      if (no >= 5)
        break;
      GameObject hero = m_heros[no];
      if (hero.IsTower())
        continue;
      JsonTree skill_cfg = hero.GetPropController().__GetJsonTree();
      skillBtnList[no].gameObject.SetActive(true);
      skillBtnList[no].gameObject.name = hero.GetPropController().GetString("id");
      var rage = skillBtnList[no].gameObject.GetWidget<UIWidget>("Rage");

      XActiveSkillButton skillBtnCp = skillBtnList[no].GetComponent<XActiveSkillButton>();
      skillBtnCp.SetSkill(skill_cfg);
      skillBtnCp.SetHeroObj(hero);
      // A click is ignored unless the hero can use its skill; otherwise it plays the rage effect,
      // disables the button and fires the skill.
      skillBtnCp.SetListener(null, (o) =>
      {
        if (!hero.GetActiveSkillController().IsCanUseActiveSkill())
          return;


        UIMgr.instance.PlayFX(rage, "ui/ui_fx_nuqi02", 1.0f);
        skillBtnCp.SetEnable(false);
        ActiveSkillController skillCtrl = hero.GetActiveSkillController();
        skillCtrl.UseActiveSkill();
      });
      CombatController combatCtrl = hero.GetCombatController();


      //处理英雄血量相关事件
      EventController eventCtrl = hero.GetEventController();
      // The starting bars and max-health changes update without animation; the hp and rage change
      // events use the button's default.
      skillBtnCp.SetHpBar((float)combatCtrl.GetHP() / (float)combatCtrl.GetMaxHP(), false);
      eventCtrl.SetEventListener("e_cp.max_hp", this, (XEvent evt) =>
      {
        skillBtnCp.SetHpBar((float)combatCtrl.GetHP() / (float)combatCtrl.GetMaxHP(), false);
      });

      eventCtrl.SetEventListener("property_change.hp", this, (XEvent evt) =>
      {
        skillBtnCp.SetHpBar((float)combatCtrl.GetHP() / (float)combatCtrl.GetMaxHP());
      });

      skillBtnCp.SetRageBar((float)combatCtrl.GetRage() / (float)combatCtrl.GetMaxRage(), false);
      eventCtrl.SetEventListener("property_change.rage", this, (XEvent evt) =>
      {
        skillBtnCp.SetRageBar((float)combatCtrl.GetRage() / (float)combatCtrl.GetMaxRage());
      });
      
      //当英雄死亡时置技能变灰
      eventCtrl.SetEventListener("die", this, OnDie);
    }
  }


	/// <summary>
	/// 更新怪数据
	/// </summary>
	private void UpdateMonsterNumInfo()
	{
		if (m_battleType == "mainline" || m_battleType == "cave")
		{
            // The second formation holds the enemies, so the label reads living over total, such
            // as "3/8".
            FormationController monsterForm = GlobalManager.instance.currentBattleState.bPlayerFormation;
            xLabel("MonsterNum").text = monsterForm.GetCurLivingHeroCount().ToString()
                + "/" + monsterForm.HeroCount.ToString();
		}
	}

    /// <summary>
    /// 更新奖励数据
    /// </summary>
    /// <param name="dropData">死亡的单位及获得的奖励内容</param>
    private void UpdateDropInfo(JsonTree dropData)
    {
        JsonTree drop = dropData.GetSubJsonTree("drop");

        int money = drop.GetInt("money");
        if (money != 0)
        {
            var target = xLabel("Money").cachedTransform.position;
            var go = dropData.GetObject("go") as GameObject;
            Vector3 startPos = go.GetAnimationController().attach_bottom.GetPosition();
            // The money box spawns at the dead unit's bottom attach point; its callback flies the
            // gold to the Money label, and on arrival the counter runs from the old to the new
            // total, such as 120 to 150 for a 30-gold drop. The IsActive check skips updates once
            // the HUD is closed.
            ObjectBuilder.CreateMoneyBox(startPos, Quaternion.identity, "money/money_box", money, new EventDelegate.Callback(delegate()
            {
                HudMgr.instance.LootMoney(startPos, money, target, new EventDelegate.Callback(() =>
                    {
                        if (!IsActive())
                            return;
                        int oldReward = m_rewardMoney;
                        m_rewardMoney += money;
                        xWidget<XCounter>("Money").StartCount(oldReward, m_rewardMoney);
                    }));
            }));
        }

        JsonTree items = drop.GetSubJsonTree("items");
        if (items != null && items.Count != 0)
        {
            List<GameObject> boxes = new List<GameObject>();
            var target = xLabel("Box").cachedTransform.position;
            var go = dropData.GetObject("go") as GameObject;
            foreach (var it in items)
            {
                var item = it.Value as JsonTree;
                int count = item.GetInt("count");
                // Each unit of an item's count becomes its own chest, so a count of 3 gives three
                // chests and, when all are opened, raises the Box label by 3.
                for (int i = 0; i < count; i++)
                {
                    var box = ObjectBuilder.CreateBox(go.transform.position, go.GetOrientation(), "chest", item);
                    box.GetComponent<ItemBoxController>().SetOpenBoxCB(new EventDelegate.Callback(() =>
                      {
                          var position = box.GetPosition();
                          HudMgr.instance.LootItem(position, item.GetString("id"), 1, target, new EventDelegate.Callback(() =>
                              {
                                  if (!IsActive())
                                      return;
                                  m_rewardItems.Add(item);
                                  xLabel("Box").text = m_rewardItems.Count.ToString();
                              }));
                      }));
                    if (box != null)
                        boxes.Add(box);
                }
            }
            // All chests from this drop are thrown together in one batch.
            HudMgr.BatchThrow(boxes, 45f, 2.0f, 5, 2.0f);
        }
    }

	/// <summary>
	/// 转换UI显示
	/// </summary>
	/// <param name="anim">是否显示过渡动画</param>
	/// <param name="change_cam">是否转换视角</param>
	public void SwitchLayout(bool anim, bool change_cam)
	{

		var layout = gameObject.FindSubObjectRecursive(m_curLayout);

		//这个需要在创建完UI后才做布局
		float delay = anim ? 0.1f : 0;
		var skilllist = gameObject.FindSubObjectRecursive("SkillBtnList");

		// Clearing the reused sequence keeps repeated layout switches from stacking moves.
		var ts = skilllist.CheckAddComponent<TimeSequence>();
		ts.Clear();
		for (int i = 0; i < skilllist.transform.childCount; i++)
		{
			var skill = skilllist.transform.GetChild(i).gameObject;
			int no = i;
			ts.AddDelayedAction(delay * i, null, (__userdata, __no) =>
				{
					// Button i moves to the world position of layout child i, so the layout needs
					// at least as many children as SkillBtnList.
					var target = layout.transform.GetChild(no).gameObject;
					var sequence = skill.CheckAddComponent<UITweenSequence>();

					Vector3 pos = target.transform.position;

					var tween = TweenPosition.Begin(skill, delay, pos, true);
				});
		}
		ts.Begin();

		// 缩放视角
		if (change_cam)
		{
			CameraController cam_ctrl = Camera.main.gameObject.CheckAddComponent<CameraController>();
			// The right layout uses the tilted camera angle; any other layout uses the horizontal
			// one.
			string cam_mode = m_curLayout == "layout_right" ? "tilt" : "horizontal";
			cam_ctrl.current_state.OnEvent(JsonTree.Create("name", "changeViewAngle", "mode", cam_mode));
		}

	}
	
	/// <summary>
	/// boss血条
	/// </summary>
	public XMultiSmoothSlideBar boss_blood_bar
	{
		get
		{
			if (m_bossBloodBar != null) return m_bossBloodBar;
			
			m_bossBloodBar = xWidget<XMultiSmoothSlideBar>("blood");
			return m_bossBloodBar;
		}
	}
    /// <summary>
    /// 更新
    /// </summary>
    protected override void SmartUpdate()
    {
        try
        {
            // Each tick refreshes every button's usable state; buttons with no hero are skipped.
            foreach (XActiveSkillButton activeSkillButton in m_skillBtnList)
            {
                GameObject heroObj = activeSkillButton.GetHeroObj() as GameObject;
                if (heroObj != null)
                {
                    activeSkillButton.SetCanUseSkill(heroObj.GetActiveSkillController().IsCanUseActiveSkill());
                }
            }
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// 处理英雄死亡
    /// </summary>
    /// <param name="e"></param>
    private void OnDie(XEvent e)
    {
        // The dying unit arrives under "gameObject" and is matched against each button's hero.
        GameObject heroObj = e.ps.GetObject("gameObject") as GameObject;
        foreach (XActiveSkillButton activeSkillButton in m_skillBtnList)
        {
            if ((activeSkillButton.GetHeroObj() as GameObject) == heroObj)
            {
                activeSkillButton.SetGray();
            }
        }
    }

	/// <summary>
	/// 更新战斗相关时间信息
	/// </summary>
	/// <param name="ps">战斗参数</param>
	void UpdateTimeInfo(JsonTree ps)
	{
		// 更新战斗倒计时器
		var MaxTime = gameObject.FindSubObjectRecursive("Time");
		int maxBattleTime = GlobalManager.instance.currentBattleState.maxBattleTime;
		// A positive limit starts a flashing minutes:seconds countdown; zero or less hides the
		// timer.
		if (maxBattleTime > 0)
		{
			MaxTime.SetActive(true);
			XBattleTimeCountDown count = MaxTime.GetWidget<XBattleTimeCountDown>("MaxTime");
			count.flash = true;
			count.StartCountdown(maxBattleTime, XCountdown.MODE.M_S);

		}
		else
		{
			MaxTime.SetActive(false);
		}

		// 寻宝的提示
		if (m_battleType == "mainline")
		{
			JsonTree level_info = ps.GetSubJsonTree("level_info");

			JsonTree level_config = ConfigManager.GetConfig("levels", level_info.GetString("level_id"));
			// Treasure levels also show a countdown prompt that flies toward this timer.
			if(level_config.GetEnum<MAINLINE_LEVEL_TYPE>("type") == MAINLINE_LEVEL_TYPE.Treasure) {
				UICountDownPrompt.Show(maxBattleTime, MaxTime);
			}
		}
	}

	void ActiveSkillStart(XEvent e)
	{
		// The screen stays dimmed between the freeze start and end events.
		ScreenEffectManager.instance.ShowScreenDimmed(true);
	}

	void ActiveSkillEnd(XEvent e)
	{
		ScreenEffectManager.instance.ShowScreenDimmed(false);
	}

}
