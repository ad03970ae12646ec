/*
 * Shows one hero's details in two tabs: a position tab with the role text, intro text and three
 * talent bars, and a detail tab listing growth values and combat properties. The hero arrives as
 * the show event's data and is stored before the remembered tab is selected again. The tab
 * listener records the choice and calls UpdateUI, which picks the panel from the current tab. Both
 * property views write into the same PropertyLayout widget.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIHeroDetail : XUI
{
	private UIHeroDetail()
	{
		animationMode = XUI.ANIMATION_MODE.ALPHA;
		mutexGroup = "Hero";
	}

	/////////////////////////////////////////
	protected override void OnStart()
	{
		base.OnStart();

		try {
			m_tab = xWidget<UIToggleEx>("panel_tab");
			// The listener is the only caller of UpdateUI here, so every redraw goes through a tab
			// change. Storing the tab name lets the next show reopen the same tab.
			m_tab.SetListener( () => {
				m_tabMemory = m_tab.currentTab.name;
				UpdateUI();
			});
			// Starts on the position tab until the player picks another one.
			m_tabMemory = "tab_position";
		} catch (Exception e) {
			GlobalManager.LogException(e);
		}
	}

	/////////////////////////////////////////
	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		// The hero must be stored before SetTab, because the panel refresh reached through the tab
		// listener reads m_hero.
		m_hero = e.ps;
		m_tab.SetTab(m_tabMemory);
	}

	/////////////////////////////////////////
	private void UpdateUI()
	{
		try {
			UIToggleEx tab = xWidget<UIToggleEx>("panel_tab");
			if (tab.currentTab.name == "tab_position") {
				UpdatePositionPanel();
			} else {
				UpdateDetailPanel();
			}
		} catch (Exception e) {
			GlobalManager.LogException(e);
		}
	}

	private void UpdateGrowInfo()
	{
		XLayout layout = xWidget<XLayout>("PropertyLayout")
			.SetCSSTag("memory");
		layout.Clear();
		layout.auto_adjust_size = false;

		// Growth values are shown multiplied by ten, e.g. a normalized grow of 0.35 is formatted
		// from 3.5. Zero entries and properties the localization marks as hidden are skipped.
		JsonTree totalGrow = MemoryController.NormalizeGrowValue(m_hero.GetSubJsonTree("n_cp_grow"));

		if (totalGrow != null) {
			foreach (var e in totalGrow) {
				float grow = Convert.ToSingle(e.Value);
				if (grow == 0.0f) continue;
				if (!LocalizationMgr.IsShowProp(e.Key, true)) continue;

				XLayout l = layout.AddHorizontal();
				l.AddHorizontal().SetCSSTag("grow_detail/prop_name").AddTextKey(e.Key + "_grow");
				l.AddHorizontal().SetCSSTag("grow_detail/prop_value")
					.AddText(LocalizationMgr.FormatPropValue(e.Key, grow * 10.0f, true));
			}
		}

		layout.Layout();
	}

	private void UpdatePropertyInfo()
	{
		XLayout layout = xWidget<XLayout>("PropertyLayout").SetCSSTag("hero/prop");
		layout.auto_adjust_size = false;
		JsonTree cp = m_hero.GetSubJsonTree("n_cp");
		JsonTree memoryCp = GlobalManager.main_actor.GetSoulEquipController().GetEquipCp(m_hero);
		int level = m_hero.GetInt("level");

		if (cp != null) {
			List<string>  cpNames = cp.GetKeys();
			LocalizationMgr.SortPropNameList(cpNames);
			foreach (string s in cpNames) {
				string n = s;
				if (!LocalizationMgr.IsShowProp(n, false)) continue;
				float value = cp.GetFloat(s);	// value of hero cp
				if (LocalizationMgr.IsValueTooSmall(n, false, value)) continue;
				float mcp = memoryCp.GetFloat(n);	// value of memory cp (show in other color).
				// The hero's own part is the total minus the memory equipment part, cut to an int
				// and floored at zero. For example, 150.7 total with 30 from memory shows 120
				// followed by a green "+ 30".
				int this_cp = (int) (cp.GetFloat(n) - mcp);
				if (this_cp < 0) this_cp = 0;
				
				XLayout l = layout.AddHorizontal();
				l.AddHorizontal().SetCSSTag("hero/prop_name").AddTextKey(n);
				l.AddHorizontal().SetCSSTag("hero/prop_value_detail").AddText(LocalizationMgr.FormatPropValue(n, this_cp));
				if (mcp != 0.0f) {
					l.AddHorizontal().BeginColor("green").SetCSSTag("hero/prop_value_detail").AddText("  +  " + LocalizationMgr.FormatPropValue(n, mcp));
				}
				// limit rate
				string rate = LocalizationMgr.GetPropRate(n, value, level);
				if (!string.IsNullOrEmpty(rate)) {
					l.AddHorizontal().BeginColor("green").SetCSSTag("hero/prop_value_detail").AddText("  ( " + rate + " )");
				}
			}
		}

		layout.Layout();
	}

	private void UpdateDetailPanel()
	{
		UpdateGrowInfo();
		UpdatePropertyInfo();
	}

	private void UpdatePositionPanel()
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

	private JsonTree m_hero;

	private UIToggleEx m_tab;

	private string m_tabMemory;
}
