/*
 * Guide dialog in which a hero speaks. It shows the hero's model and name on the player's side or
 * the enemy side, the dialog text, and an optional info panel that slides in. The config supplies
 * "camp", "words", "hero_id", "action_id" and "is_show_hero_intro". If no hero id is given, the
 * first hero found in that camp's battle formation is used, and if there is none the dialog
 * finishes at once. The next button, and the next frame during tests, close the window and invoke
 * the callback.
 */
using UnityEngine;

public class UIGuideHeroDialog : XUI {
	JsonTree m_cfg;
	CsCallbackFunc m_cb;
	
	UIGuideHeroDialog() {
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}
	
	protected override void OnShow (XEvent e) {
		base.OnShow (e);
		
		// init listener
		m_cfg = e.ps.GetSubJsonTree ("cfg");
		
		m_cb = e.ps.GetObject ("cb") as CsCallbackFunc;
		
		// set content
		UpdateUI ();
		
		// when testing, avoid to handle
		if (TestManager.instance.isTesting) {
			GlobalManager.instance.NextFrame (delegate(XEvent xe) {
				ClickCallBack();
			});
		}
	}
	
	void UpdateUI() {
		// update words
		var camp = m_cfg.GetString ("camp");
		var myHero = gameObject.FindSubObjectRecursive ("MyHero");
		var myHeroName = gameObject.FindSubObjectRecursive ("MyHeroName");
		var enemyHero = gameObject.FindSubObjectRecursive ("EnemyHero");
		var enemyHeroName = gameObject.FindSubObjectRecursive ("EnemyHeroName");
		var nextBtn = gameObject.FindSubObjectRecursive ("NextBtn");
		nextBtn.SetListener (delegate {
			ClickCallBack();
		});
		// All four hero widgets are hidden first, so only the side chosen by camp shows up. Camp
		// "1" is the player's side, and any other value is the enemy side.
		myHero.SetActive (false);
		myHeroName.SetActive (false);
		enemyHeroName.SetActive (false);
		enemyHero.SetActive (false);
		if (camp == "1") {
			UpdateHeroInfo (myHero, myHeroName, camp);
		} else {
			UpdateHeroInfo (enemyHero, enemyHeroName, camp);
		}

		gameObject.GetWidget<UILabel> ("Words").SetTextKey (m_cfg.GetString ("words"));
	}

	void UpdateHeroInfo(GameObject preview, GameObject heroName, string camp) {
		preview.SetActive (true);
		heroName.SetActive (true);

		var battleState = GlobalManager.instance.currentBattleState;

		// pick the first hero of the formation
		var hero_id = m_cfg.GetString ("hero_id");
		// With no "hero_id" in the config, the id comes from the first non-null member of
		// formation a for camp "1", or of formation b otherwise.
		if (string.IsNullOrEmpty (hero_id)) {
			FormationController memberList;
			if (camp == "1") {
				memberList = battleState.aPlayerFormation;
			} else {
				memberList = battleState.bPlayerFormation;
			}
			foreach (var go in memberList) {
				if (go != null) {
					hero_id = go.GetPropController().GetString ("id");
					break;
				}
			}
		}
		// If no hero could be found, the dialog skips itself: it closes and reports finished
		// without showing the words.
		if (string.IsNullOrEmpty (hero_id)) {
			ClickCallBack ();
			return;
		}

		// update name
		var heroCfg = ConfigManager.GetConfig ("object").GetSubJsonTree (hero_id);

		// update preview
		var res_path = heroCfg.GetString ("res_path");
		preview.SetActive (true);
		XModelPreviewer previewer = preview.GetComponent<XModelPreviewer> ();
		previewer.rttNo = 2;
		var actionId = m_cfg.GetString ("action_id");
		// "action_id" replaces the animation prefix only when present. Otherwise the previewer
		// keeps its existing prefix.
		if (!string.IsNullOrEmpty (actionId)) {
			previewer.prefixAnimName = actionId;
		}
		previewer.PreviewModel (res_path, heroCfg.GetFloat("scale"));

		// update hero name
		heroName.SetActive (true);
		heroName.GetComponentInChildren<UILabel> ().SetTextKey (heroCfg.GetString("name"));

		// init tip
		ShowTipPanel (hero_id, camp, m_cfg.GetBool("is_show_hero_intro"));
	}

	void ShowTipPanel(string heroID, string camp, bool isShow) {
		var tipPanel = gameObject.FindSubObjectRecursive ("TipPanel");
		tipPanel.SetActive (isShow);
		if(!isShow) return;
		var heroCfg = ConfigManager.GetConfig ("object").GetSubJsonTree (heroID);
		// show hero's info if want my team's info
		if (camp == "1") {
			var player = GlobalManager.instance.currentBattleState.GetAPlayer();
			HeroController heroCtrl = player.GetHeroController ();
			if (heroCtrl != null) {
				heroCfg = heroCtrl.GetHeroByID (heroID);
			}
		}

		var camp1 = Localization.Get ("s_corps_tianzai");
		if (GlobalManager.main_actor != null) {
			camp1 = GlobalManager.main_actor.GetPropController().GetString("name");
		}
		var camp2 = Localization.Get ("s_corps_wangling");

		// update hero's name
		var nameLabel = tipPanel.GetWidget<UILabel> ("name");
		var quality = 1;
		// Regular heroes without "newbie_flag" take "quality" directly. Anything else maps
		// "quality_level_show" to a quality through QualityLevelToQuality.
		if (heroCfg.GetString ("type") == "hero" && !heroCfg.GetBool ("newbie_flag")) {
			quality = heroCfg.GetInt ("quality");
		} else {
			var q = HeroController.QualityLevelToQuality(heroCfg.GetInt ("quality_level_show"));
			quality = q.GetInt ("quality");
		}
		var color = XColorTable.QualityToColor (quality);
		var bbColor = XColorTable.ColorToBBCode (color);
		// The name and the quality text are wrapped in the quality colour as a BBCode tag, and
		// "[-]" closes it so that the "(name2)" part keeps the default colour.
		var h_name1 = bbColor + Localization.Get (heroCfg.GetString ("name")) + "[-]";
		var h_name2 = Localization.Get (heroCfg.GetString ("name2"));
		nameLabel.text = h_name1 + "(" + h_name2 + ")";
		tipPanel.GetWidget<UILabel> ("HeroQuality").text = bbColor + HeroController.QualityToName (quality) + "[-]";
		tipPanel.GetWidget<UILabel> ("position_desc").SetTextKey (heroCfg.GetString ("position_desc"));
		tipPanel.GetWidget<UISprite>("icon_talent").SetSpriteName(HeroController.GetTalentSpriteName(heroCfg));
		tipPanel.GetWidget<UILabel> ("desc").SetTextKey (heroCfg.GetString ("desc"));
		var vb = tipPanel.GetWidget<XViewBox> ("vb");
		vb.SetHero (heroCfg);

		var left = gameObject.FindSubObjectRecursive ("LeftTipPos");
		var right = gameObject.FindSubObjectRecursive ("RightTipPos");
		Vector3 pos;
		UIMgr.UISlideType type;
		// The player's side uses the right marker and slides right to left, labelled with the main
		// actor's name when there is one. The enemy side uses the left marker, slides left to
		// right and uses the second localized camp name.
		if (camp == "1") {
			pos = right.GetPosition ();
			type = UIMgr.UISlideType.RIGHT_TO_LEFT;
			tipPanel.GetWidget<UILabel>("camp").text = camp1;
		} else {
			pos = left.GetPosition ();
			type = UIMgr.UISlideType.LEFT_TO_RIGHT;
			tipPanel.GetWidget<UILabel>("camp").text = camp2;
		}
		tipPanel.SetPosition (pos);
		UIMgr.SlideOutEffect (tipPanel, type, delegate {});
	}
	
	void ClickCallBack() {
		CloseUI ();
		// notify finish
		if (m_cb != null) {
			m_cb.Invoke(XEvent.Empty);
		}
	}
	
	public static void Say(JsonTree cfg, CsCallbackFunc cb) {
		UIMgr.instance.ShowUI ("HeroDialogUI", JsonTree.Create("cfg", cfg, "cb", cb));
	}
	
	[ContextMenu("Test")]
	void Test() {
		UIGuideHeroDialog.Say (JsonTree.Create(
			"hero_id", "100", "words", "xxxx"
		), (e) => {
			Debug.Log("dialog finish");
		});
	}
}
