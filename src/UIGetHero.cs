/*
 * Shows a newly obtained hero: a 3D preview of the hero's model, followed by a panel with its
 * name, quality and either its talents or the hero stones it turned into. OnShow caches the child
 * objects and the parameters, then UpdateUI hides the panel and the close button. With "instant"
 * set, the model is placed at its end position and UpdateContent runs at once. Otherwise the model
 * starts enlarged at the begin position, and a delayed MovePreview tweens it into place before
 * calling UpdateContent, which reveals the panel and the close button last.
 */
using System;
using UnityEngine;

public class UIGetHero : XUI {
	bool  m_isInstant;
	GameObject m_xPreviewer;
	GameObject m_closeBtn;
	Vector3 m_endPos;
	Vector3 m_beginPos;

	UIGetHero() {
		modal = MODAL_TYPE.MODAL_WITH_DARK;
		animationMode = ANIMATION_MODE.ALPHA;
	}

	protected override void OnStart() {
		base.OnStart();
	}
	
	/// <summary>
	/// Parameters from the show event: "id", "instant", "type" and "decompose_item". Both UpdateUI
	/// and UpdateContent read them.
	/// </summary>
	JsonTree m_ps;
	protected override void OnShow (XEvent e) {
		base.OnShow (e);
		m_ps = e.ps;
		m_xPreviewer = gameObject.FindSubObjectRecursive("Previewer");
		m_closeBtn = gameObject.FindSubObjectRecursive("Close");
		m_beginPos = gameObject.FindSubObjectRecursive("PreviewBeginPos").transform.localPosition;
		m_endPos = gameObject.FindSubObjectRecursive("PreviewEndPos").transform.localPosition;
		m_isInstant = m_ps.GetBool("instant");
		UpdateUI();
	}

	void UpdateUI() {
		// The panel and the close button stay hidden until UpdateContent runs, so the player
		// cannot close the window while the intro is playing.
		gameObject.FindSubObjectRecursive("Content").SetActive(false);
		m_closeBtn.SetActive(false);
		var hero_id = m_ps.GetString("id");
		var cfg = ConfigManager.GetConfig("object", hero_id);
		if (m_isInstant) {
			m_xPreviewer.transform.localPosition = m_endPos;
			var previewComp = m_xPreviewer.GetComponent<XModelPreviewer>();
			previewComp.prefixAnimName = "Win";
			previewComp.rttNo = 1;
			previewComp.PreviewModel(cfg.GetString("res_path"), cfg.GetFloat("scale"));
			UpdateContent();
		} else {
			// In the animated path the model starts at the begin marker at 1.5 times normal scale,
			// and MovePreview brings it back to scale one at the end marker.
			m_xPreviewer.transform.localPosition = m_beginPos;
			m_xPreviewer.SetScale(Vector3.one * 1.5f);

			var previewComp = m_xPreviewer.GetComponent<XModelPreviewer>();
			previewComp.prefixAnimName = "Win";
			previewComp.rttNo = 1;
			previewComp.PreviewModel(cfg.GetString("res_path"), cfg.GetFloat("scale"));

			// start seq
			var seq = gameObject.CheckAddComponent<TimeSequence>();
			seq.Clear();
			seq.AddDelayedAction(3, null, delegate(object _no, int usedata) {
				MovePreview();
			});
			seq.Begin();
			
		}
	}

	void MovePreview() {
		// Scale and position tweens of 0.2 each run on a reused UITweenSequence, which is cleared
		// first. Its finish callback reveals the content.
		UITweenSequence ani = m_xPreviewer.CheckAddComponent<UITweenSequence>();
		ani.Clear();
		ani.AddTweener(JsonTree.Create("type", "scale", "duration", 0.2f, "scale", Vector3.one));
		ani.AddTweener(JsonTree.Create("type", "position", "duration", 0.2f, "position", m_endPos));
		ani.SetOnFinished(UpdateContent);
		ani.Begin();
	}

	void UpdateContent() {
		var content = gameObject.FindSubObjectRecursive("Content");
		content.SetActive(true);
		var ps = m_ps;
		var type = ps.GetString("type");
		var hero_id = m_ps.GetString("id");
		var cfg = ConfigManager.GetConfig("object", hero_id);
		// update desc
		var hc = GlobalManager.main_actor.GetHeroController();
		var heroData = hc.GetHeroByID(hero_id);
		this.xWidget<XViewBox> ("HeroVb").SetHero(heroData);
		var name = xLabel ("HeroName").GetComponent<UILabel> ();
		var name1 = Localization.Get (cfg.GetString ("name"));
		var name2 = Localization.Get (cfg.GetString ("name2"));
		// Shown as "name1(name2)", with both parts localized from the hero's config. The label
		// colour follows the config quality.
		name.text = name1 + "(" + name2 + ")";
		var quality = cfg.GetInt ("quality");
		name.color = XColorTable.QualityToColor (quality);
		xLabel ("HeroQuality").text = HeroController.QualityToName (quality);
		var heroStoneTip = content.gameObject.FindSubObjectRecursive ("HeroStoneTip");
		var position = content.gameObject.FindSubObjectRecursive ("Position");
		// "hero_stone" means the hero came as stones. "decompose_item" holds the item id at index
		// 0 and the count, as a string, at index 1. The count is formatted into the tip text and
		// converted to an int for the item box.
		if (type == "hero_stone") {
			heroStoneTip.SetActive (true);
			position.SetActive (false);
			var decompose_item = ps.GetStringList ("decompose_item");
			var item_id = decompose_item [0];
			var count = decompose_item [1];
			xLabel ("Tips").text = string.Format(Localization.Get ("s_hero_to_hero_stone"), Localization.Get (cfg.GetString ("name")), count);
			var vb = heroStoneTip.GetWidget<XViewBox>("vb");
			vb.showCount = true;
			vb.SetItem (item_id, Convert.ToInt32 (count));
		} else {
			heroStoneTip.SetActive (false);
			position.SetActive (true);
			xLabel ("position_desc").SetTextKey (cfg.GetString ("position_desc"));
			this.xWidget<XSmoothSlideBar> ("Magical").SetTargetValue (cfg.GetFloat ("magical_talent"), true);
			this.xWidget<XSmoothSlideBar> ("Physical").SetTargetValue (cfg.GetFloat ("physical_talent"), true);
			this.xWidget<XSmoothSlideBar> ("Life").SetTargetValue (cfg.GetFloat ("life_talent"), true);
		}
		m_closeBtn.SetActive(true);
	}


	protected override void OnClose (XEvent e) {
		base.OnClose(e);
		// Tells the BoxRewardUI window to resume its animation once this window closes.
		UIMgr.instance.OnEvent ("BoxRewardUI", "NotifyResumeAnimation");
	}

	/// <summary>
	/// ps: id, instant
	/// </summary>
	public static void Show(JsonTree ps) {
		UIMgr.instance.ShowUI("GetHeroUI", ps);
	}
	
	[ContextMenu("Show")]
	void Test() {
		UIMgr.instance.ShowUI("GetHeroUI", JsonTree.Create("id", "100", "instant", false));
	}
}
