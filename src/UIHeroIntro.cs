/*
 * Locked-hero intro shown when a hero that is not yet activated is picked. It previews the hero
 * model and shows the quality-coloured name, the role and talent bars, and the stone collection
 * progress. Show passes the hero config through the UI manager, and OnShow stores it and then
 * fills the name, position and stone parts in turn. Activating sends the hero id to the hero
 * controller and closes the screen; tapping anywhere on the screen also closes it.
 */
using System;
using UnityEngine;

/// <summary>
/// hero intro detail.
/// </summary>
public class UIHeroIntro : XUI
{
	private UIHeroIntro()
	{
		animationMode = XUI.ANIMATION_MODE.NONE;
	}

	/////////////////////////////////////////
	protected override void OnStart()
	{
		try {
			base.OnStart();
			m_modelPreviewer = xWidget<XModelPreviewer>("ModelPreviewer");
			m_modelPreviewer.rttNo = 1;
		} catch (Exception e) {
			GlobalManager.LogException(e);
		}
	}

	/////////////////////////////////////////
	protected override void OnShow(XEvent e)
	{
		try {
			base.OnShow(e);
			m_hero = e.ps;
			UpdateName();
			UpdatePosition();
			UpdateStone();
		} catch (Exception ex) {
			GlobalManager.LogException(ex);
		}
	}

	private void UpdateName()
	{
		m_modelPreviewer.prefixAnimName = "Win";
		m_modelPreviewer.PreviewModel(m_hero.GetString("res_path"), m_hero.GetFloat("scale", 1.0f));

		UILabel lbl = xLabel("HeroName");
		lbl.SetTextKey(m_hero.GetString("name"));
		lbl.color = XColorTable.QualityToColor(m_hero.GetInt("quality"));
	}

	private void UpdatePosition()
	{
		try {
			xLabel("position_desc").SetTextKey(m_hero.GetString("position_desc"));
			xLabel("hero_intro").SetTextKey(m_hero.GetString("desc"));
			xWidget<XSmoothSlideBar>("Magical").SetTargetValue(m_hero.GetFloat("magical_talent"));
			xWidget<XSmoothSlideBar>("Physical").SetTargetValue(m_hero.GetFloat("physical_talent"));
			xWidget<XSmoothSlideBar>("Life").SetTargetValue(m_hero.GetFloat("life_talent"));
		} catch (Exception e) {
			GlobalManager.LogException(e);
		}
	}

	private void UpdateStone()
	{
		ItemController itemCtrl = GlobalManager.main_actor.GetItemController();
		int itemCount = itemCtrl.GetItemCount(m_hero.GetString("activate_item_id"));
		int needCount = m_hero.GetInt("activate_item_count");

		xLabel("gather_progress").text = itemCount + "/" + needCount;
		// Progress is the stones held over the stones needed, e.g. 7 of 10 gives "7/10" and a
		// slider at 0.7.
		xWidget<UISlider>("gather_progress").value = (float) itemCount / (float) needCount;

		// The activate button is enabled and given its handler only once enough stones are held.
		// The handler closes this screen right after sending the request.
		if (itemCount >= needCount) {
			UIButton btnAct = xButton("activate_hero");
			btnAct.isEnabled = true;
			btnAct.SetListener(() => {
				GlobalManager.main_actor.GetHeroController().ActivateHero(m_hero.GetString("id"));
				CloseUI();
			});
		} else {
			UIButton btnAct = xButton("activate_hero");
			btnAct.isEnabled = false;
		}

		// Opens the item output screen for the stone item, whether or not activation is possible.
		xButton("gather_method").SetListener(() => {
			UIItemOutput.ShowItemOutputUI(m_hero.GetString("activate_item_id"));
		});
	}

	public static void Show(JsonTree hero)
	{
		UIMgr.instance.ShowUI("HeroIntroUI", hero);
	}

	protected override void OnClickScreen()
	{
		base.OnClickScreen();

		CloseUI();
	}

	private XModelPreviewer m_modelPreviewer;

	private JsonTree m_hero;
}
