/*
 * Full-screen hero roster listing owned heroes and not yet activated heroes in two lists, filtered
 * by lineup position. Beside the lists it shows the selected hero's model, name, quality, level,
 * combat power and experience. OnShow resets the filter to all and rebuilds the lists, which also
 * picks a current hero when none is set. Only after that does it update the guide markers and the
 * hero view, both of which read that hero. A function tab opens the equipment, memory, detail or
 * skill screen for the selected hero, and that screen reopens whenever the tab or the selected
 * hero changes. Guide and hero property events rebuild the lists while the screen is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIHeroList : XUI
{
	private UIHeroList()
	{
		isNeedGoBack = true;
		uiType = XUI.UI_TYPE.FULL_SCREEN;
	}

	/////////////////////////////////////////
	protected override void OnStart()
	{
		try {
			base.OnStart();
			m_modelPreviewer = xWidget<XModelPreviewer>("ModelPreviewer");			
			m_funcTab = xWidget<UIToggleEx>("FuncTab");
			m_funcTab.SetListener( () => {
				PopupDetailUI();
			});
			m_heroCountLbl = xLabel("hero_count");
			m_heroFilterTab = xWidget<UIToggleEx>("filter_area");
			m_heroFilterTab.SetListener( () => {
				string n = m_heroFilterTab.currentTab.name;
				// "front", "mid" and "rear" narrow the lists to one lineup type. Any other tab
				// name shows every hero, and the old lineup type is then ignored because
				// m_selectAll short-circuits the filter.
				m_selectAll = false;

				if (n == "front") {
					m_lineupType = HERO_LINEUP_TYPE.FRONT;
				} else if (n == "mid") {
					m_lineupType = HERO_LINEUP_TYPE.MIDDLE;
				} else if (n == "rear") {
					m_lineupType = HERO_LINEUP_TYPE.BACK;
				} else {
					m_selectAll = true;
				}

				UpdateHeroList();
			});
		} catch (Exception e) {
			GlobalManager.LogException(e);
		}
	}

	/////////////////////////////////////////
	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		m_selectAll = true;
		m_heroFilterTab.SetTab("all", false);
		UpdateHeroList();
		UpdateFuncBtnPointState();
		UpdateHeroView();

		// The sub-screen tab to reopen comes from the event's param_1 and falls back to Equip when
		// that is empty.
		string last_subview = e.ps.GetString("param_1");
		if (string.IsNullOrEmpty(last_subview)) {
			last_subview = "Equip";
		}

		m_funcTab.SetTab(last_subview);

		GameObject main_actor = GlobalManager.main_actor;
		GuideController guideCtrl = main_actor.GetGuideController();
		PropController propCtrl = main_actor.GetPropController();

		guideCtrl.SetEventListener("actor.hero", this, (XEvent xe) => {
			UpdateHeroList();
			UpdateFuncBtnPointState();
		});
		propCtrl.SetPropertyChangeEventListener("hero", this, (XEvent xe) => {
			UpdateHeroList();
		});

		UISystemBar.ShowSystemBar();
	}

	protected override void OnClose(XEvent e)
	{
		try {
			base.OnClose(e);
		} catch (Exception ex) {
			GlobalManager.LogException(ex);
		}
	}

	/////////////////////////////////////////
	private void UpdateHeroList()
	{
		try {
			HeroController heroCtrl = GlobalManager.main_actor.GetHeroController();
			GuideController _guideCtrl = GlobalManager.main_actor.GetComponent<GuideController>();

			// Owned heroes
			List<JsonTree> ownHeroes = heroCtrl.GetOwnHeros( (JsonTree o) => {
				// Owned and locked heroes go through the same filter, so the count label shows
				// owned over total within the current filter. For example, it shows "3/5" when
				// three of five front heroes are owned.
				if (m_selectAll || (m_lineupType == heroCtrl.GetHeroLineUpType(o))) {
					return true;
				} else {
					return false;
				}
			});
			ownHeroes.Sort( (JsonTree h1, JsonTree h2) => {	// order by quality & level
				// The sort key is level times 100 plus quality, highest first, so level decides
				// and quality breaks ties. Level 12 quality 3 gives 1203 and ranks above level 11
				// quality 5 at 1105.
				int p1 = h1.GetInt("level") * 100 + h1.GetInt("quality");
				int p2 = h2.GetInt("level") * 100 + h2.GetInt("quality");
				return p2.CompareTo(p1);
			});

			// Not activated heroes
			List<JsonTree> noActiveHeroes = heroCtrl.GetNoActivateHeros( o => {
				if (m_selectAll || (m_lineupType == heroCtrl.GetHeroLineUpType(o))) {
					return true;
				} else {
					return false;
				}
			});

			// show hero count
			m_heroCountLbl.text = ownHeroes.Count + "/" + (ownHeroes.Count + noActiveHeroes.Count);
			xLabel("cur_filter_name").text = m_heroFilterTab.currentTab.GetComponentInChildren<UILabel>().text;

			// sort not activated heroes
			ItemController itemCtrl = GlobalManager.main_actor.GetItemController();
			noActiveHeroes.Sort((JsonTree h1, JsonTree h2) => {
				// Locked heroes with the largest share of their stones collected come first, e.g.
				// 8/10 at 0.8 before 5/10 at 0.5. Equal shares put the smaller stone requirement
				// first.
				float f1 = (float) itemCtrl.GetItemCount(h1.GetString("activate_item_id")) / h1.GetInt("activate_item_count");
				float f2 = (float) itemCtrl.GetItemCount(h2.GetString("activate_item_id")) / h2.GetInt("activate_item_count");
				int rc = f2.CompareTo(f1);
				return (rc == 0) ? (h1.GetInt("activate_item_count").CompareTo(h2.GetInt("activate_item_count"))) : rc;
			});

			// My Heroes
			XList myHeroList = xWidget<XList>("MyHeroList");
			myHeroList.Resize(ownHeroes.Count);

			int i = 0;
			for(i = 0; i < ownHeroes.Count; i++){
				JsonTree hero = ownHeroes[i];	
				UIWidget wgItem =  myHeroList[i];
				XViewBox hero_vb = wgItem.GetComponent<XViewBox>();

				// set hero
				hero_vb.showTip = false;
				hero_vb.clear_flag = XViewBox.CLEAR_FLAG.SKIP_TEXT;
				hero_vb.SetHero(hero);
				hero_vb.name = hero.GetString("id");
				hero_vb.SetListener(hero, new UIEventCallback(OnSetCurrentHero));

				// update point state.
				string hero_uid = hero.GetString("uid");
				hero_vb.SetGuidePoint(_guideCtrl.IsHeroNeedHandle(hero_uid));

				// current hero
				PreSelectedHero(hero, hero_vb);
			}

			// Other Heroes
			XList otherHeroList = xWidget<XList>("OtherHeroList");
			otherHeroList.Resize(noActiveHeroes.Count);

			// The loop runs over the list's own count. Any slot beyond the locked heroes has its
			// stone area hidden and its box cleared.
			for(i = 0; i < otherHeroList.count; ++i){
				UIWidget wgItem = otherHeroList[i];
				XViewBox hero_vb = wgItem.GetComponentInChildren<XViewBox>();

				if (i < noActiveHeroes.Count) {
					JsonTree hero = noActiveHeroes[i];	
					string hero_id = hero.GetString("id");
					wgItem.name = hero_id;

					int itemCount = itemCtrl.GetItemCount(hero.GetString("activate_item_id"));
					int needCount = hero.GetInt("activate_item_count");
					// Heroes with enough stones get the highlight and a yellow count, and the rest
					// are grayed with a white count. Clicking either kind opens the intro screen
					// instead of selecting the hero.
					bool canActivate = itemCount >= needCount;

					wgItem.gameObject.FindSubObject("stone_area").SetActive(true);
					wgItem.gameObject.FindSubObject("hightLight").SetActive(canActivate);

					// set hero
					hero_vb.showTip = false;
					hero_vb.clear_flag = XViewBox.CLEAR_FLAG.SKIP_TEXT;
					hero_vb.SetHero(hero);
					hero_vb.SetGray(!canActivate);	// can not activate, gray
					if (canActivate) {
						wgItem.GetWidget<UILabel>("stone_progress").color = XColorTable.NameToColor("yellow");
					} else {
						wgItem.GetWidget<UILabel>("stone_progress").color = XColorTable.NameToColor("white");
					}
					wgItem.GetWidget<UILabel>("stone_progress").text = itemCount + "/" + needCount;
					hero_vb.SetListener(hero, new UIEventCallback((JsonTree userdata) => {
						UIHeroIntro.Show(hero);
					}));

					hero_vb.SetGuidePoint(_guideCtrl.IsNeedHandle("actor.hero." + hero_id + ".activate"));

					// current hero
					PreSelectedHero(hero, hero_vb);
				} else {
					wgItem.gameObject.FindSubObject("stone_area").SetActive(false);
					hero_vb.Clear();
				}
			}

			// After the rebuild the scroll view moves to the selected box, or back to its start
			// when nothing is selected.
			if (m_selected != null) {
				xWidget<UIScrollView>("XScrollView").SetGameObjectOnView(m_selected.gameObject);
			} else {
				xWidget<UIScrollView>("XScrollView").ResetPosition();
			}
		} catch (Exception e) {
			GlobalManager.LogException(e);
		}
	}

	private void UpdateFuncBtnPointState()
	{
		GuideController _guideCtrl = GlobalManager.main_actor.GetComponent<GuideController>();
		// Reads m_hero, so it must run after UpdateHeroList has picked a current hero.
		string hero_uid = m_hero.GetString("uid");

		GameObject funcTab = base.gameObject.FindSubObjectRecursive("FuncTab");
		
		UIButton soulEquipBtn = funcTab.GetWidget<UIButton>("Equip");
		soulEquipBtn.SetGuidePoint(_guideCtrl.IsHeroSoulEquipsNeedHandle(hero_uid));
				
		UIButton memoryBtn = funcTab.GetWidget<UIButton>("Memory");
		memoryBtn.SetGuidePoint(_guideCtrl.IsHeroMemorysNeedHandle(hero_uid));

		UIButton skillBtn = funcTab.GetWidget<UIButton>("Skill");
		skillBtn.SetGuidePoint(_guideCtrl.IsHeroSkillNeedHandle(hero_uid));
	}

	private void OnSetCurrentHero(JsonTree hero)
	{
		// Selection state is taken from XViewBox.s_current. The stored hero, model view, guide
		// markers and open sub-screen then all follow the clicked hero.
		UpdateSelectState();

		m_hero = hero;

		UpdateHeroView();
		UpdateFuncBtnPointState();
		PopupDetailUI();
	}

	private void UpdateSelectState()
	{
		// Deselects the previously selected box and selects the shared current one. When they are
		// the same box, the selected look is only applied again.
		if (m_selected != XViewBox.s_current) {
			if (m_selected != null) {
				m_selected.SetSelected(false);
			}

			m_selected = XViewBox.s_current;

			if (m_selected != null) {
				m_selected.SetSelected(true);
			}
		} else {
			m_selected.SetSelected(true);
		}
	}

	private void PreSelectedHero(JsonTree hero, XViewBox hero_vb)
	{
		// Matches the stored hero by reference. If no hero is stored yet, the first hero passed in
		// becomes current, which is the top owned hero because owned heroes are visited first.
		if (m_hero != null && (object)(m_hero) == (object)(hero)) {
			XViewBox.s_current = hero_vb;
			UpdateSelectState();
		} else if (m_hero == null) {
			m_hero = hero;
			XViewBox.s_current = hero_vb;
			UpdateSelectState();
		}
	}

	private void PopupDetailUI()
	{
		// The intro screen is closed first. A tab name other than the four listed opens nothing.
		UIMgr.instance.CloseUI("HeroIntroUI");

		if (m_funcTab.currentTab.name == "Memory") {
			UIMgr.instance.ShowUI("MemoryUI", m_hero);
		} else if (m_funcTab.currentTab.name == "Equip") {
			UIMgr.instance.ShowUI("SoulEquipMainUI", m_hero);
		} else if (m_funcTab.currentTab.name == "Detail") {
			UIMgr.instance.ShowUI("HeroDetailUI", m_hero);
		} else if (m_funcTab.currentTab.name == "Skill") {
			UIMgr.instance.ShowUI("SkillUI", m_hero);
		}
	}

	private void UpdateHeroView()
	{
		try {
			m_modelPreviewer.prefixAnimName = "Win";
			m_modelPreviewer.PreviewModel(m_hero.GetString("res_path"), m_hero.GetFloat("scale", 1.0f));

			XHeroNameLabel t_HeroName = xWidget<XHeroNameLabel>("HeroName");
			t_HeroName.hero = m_hero;
			t_HeroName.showQuality = false;
			xWidget<UILabel>("HeroTitle").SetTextKey(m_hero.GetString("name"));

			xWidget<UISprite>("TalentIcon").SetSpriteName(HeroController.GetTalentSpriteName(m_hero));

			xWidget<UILabel>("tl_level").text = "Lv." + m_hero.GetString("level");
			XHeroQualityLabel t_HeroQuality = xWidget<XHeroQualityLabel>("HeroQuality");
			t_HeroQuality.hero = m_hero;

			// additional attribute
			int heroCombatPower = HeroController.GetCombatPower(m_hero);
			GameObject combatPowerWidget = gameObject.FindSubObjectRecursive("tl_combat_power");

			combatPowerWidget.GetComponentInChildren<UILabel>().text = heroCombatPower.ToString();

			GlobalManager.main_actor.GetPropController()
				.SetPropertyChangeEventListener(
					"hero",
					this,
					(e) => {
						// Each property change recomputes combat power. When it differs, the
						// counter animates from the last value to the new one, e.g. 1500 to 1620,
						// and the new value is kept for the next change.
						int n = HeroController.GetCombatPower(m_hero);
						if (heroCombatPower != n) {
							combatPowerWidget.GetComponentInChildren<XCounter>().StartCount(heroCombatPower, n);
							heroCombatPower = n;
						}
					});


			UIWidget expWg = xWidget<UIWidget>("exp_progress");
			int curExp = m_hero.GetInt("exp");
			int maxExp = HeroController.GetHeroLevelupNeedExp(m_hero);
			// The experience bar is the current experience over the amount needed for the next
			// level, e.g. 40/200 fills to 0.2.
			expWg.GetComponentInChildren<UISlider>().value = curExp / (float) maxExp;
			expWg.GetComponentInChildren<UILabel>().text = curExp + "/" + maxExp;
		} catch (Exception e) {
			GlobalManager.LogException(e);
		}
	}

	/// <summary>
	/// Editor context menu entry that runs the model previewer's own test coroutine.
	/// </summary>
	[ContextMenu("Start Test")]
	private void StartTest()
	{
		StartCoroutine(Test());
	}

	public override IEnumerator Test()
	{
		yield return StartCoroutine(m_modelPreviewer.Test());
	}

	private UIToggleEx m_funcTab;
	private UIToggleEx m_heroFilterTab;
	private HERO_LINEUP_TYPE m_lineupType;
	private bool m_selectAll = true;
	private JsonTree m_hero;
	private XModelPreviewer m_modelPreviewer;
	private XViewBox m_selected;
	private UILabel m_heroCountLbl;
}
