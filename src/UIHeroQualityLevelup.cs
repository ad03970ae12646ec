/*
 * Modal result screen for a hero quality upgrade. It shows the old and new quality names, hero
 * icons with quality borders, and the growth properties that rose. Show packs the hero and the
 * four quality numbers into one event tree under fixed keys, and OnShow reads them back by the
 * same keys before drawing, so the key names in both must match. Tapping the screen closes it.
 */
using System;
using UnityEngine;

public class UIHeroQualityLevelup : XUI
{
	private UIHeroQualityLevelup()
	{
		modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
		m_clickThrough = true;
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		try {
			// The hero is read as an object from the event tree rather than as a sub tree.
			m_hero = e.ps.GetObject("hero") as JsonTree;
			m_old_quality = e.ps.GetInt("old_quality");
			m_old_sub_quality = e.ps.GetInt("old_sub_quality");
			m_now_quality = e.ps.GetInt("now_quality");
			m_now_sub_quality = e.ps.GetInt("now_sub_quality");

			UpdateUpgradeInfo();
			UpdateGrowInfo();
		} catch (Exception ex) {
			GlobalManager.LogException(ex);
		}
	}

	protected override void OnClickScreen()
	{
		CloseUI();
	}

	private void UpdateUpgradeInfo()
	{
		// A sub quality above zero is appended to the quality name, e.g. the name followed by "
		// +2". Zero shows the name alone.
		if (m_old_sub_quality > 0) {
			xLabel("lbl_cur_quality").text = string.Format("{0} +{1}", 
			                                               HeroController.QualityToName(m_old_quality), 
			                                               m_old_sub_quality);
		} else {
			xLabel("lbl_cur_quality").text = string.Format("{0}", 
			                                               HeroController.QualityToName(m_old_quality));
		}
		xLabel("lbl_cur_quality").color = XColorTable.QualityToColor(m_old_quality);

		if (m_now_sub_quality > 0) {
			xLabel("lbl_next_quality").text = string.Format("{0} +{1}",
			                                                  HeroController.QualityToName(m_now_quality), 
			                                                  m_now_sub_quality);
		} else {
			xLabel("lbl_next_quality").text = string.Format("{0}",
			                                                  HeroController.QualityToName(m_now_quality));
		}
		xLabel("lbl_next_quality").color = XColorTable.QualityToColor(m_now_quality);

		XViewBox hero_ico = xWidget<XViewBox>("cur_quality");
		XViewBox next_ico = xWidget<XViewBox>("next_quality");
		hero_ico.Clear();
		next_ico.Clear();

		hero_ico.SetIcon(m_hero.GetString("icon"));
		next_ico.SetIcon(m_hero.GetString("icon"));

		// Both borders come from the stage number of the old quality, and the new icon uses the
		// next stage up.
		int quality_stage = MemoryController.GetQualitySN(
			m_hero.GetString("id"), 
			m_old_quality, 
			m_old_sub_quality
			);
		hero_ico.SetBorder(XViewBox.GetHeroQualityBorder(quality_stage));
		next_ico.SetBorder(XViewBox.GetHeroQualityBorder(quality_stage + 1));
	}

	private void UpdateGrowInfo()
	{
		XLayout layout = xWidget<XLayout>("grow_info");
		layout.Clear();
		layout.auto_adjust_size = false;
		layout.SetCSSTag("memory");

		XLayout r = layout.AddHorizontal().SetCSSTag("memory/header");

		JsonTree old_total_grow = MemoryController.GetQualityTotalGrow(m_hero, m_old_quality, m_old_sub_quality);
		JsonTree now_total_grow = MemoryController.GetQualityTotalGrow(m_hero, m_now_quality, m_now_sub_quality);
		// Only properties whose total grow at the new quality exceeds the old total are listed.
		// Properties with grow_hide set in their property_desc config, or with no grow_max there,
		// are skipped, and a missing config counts as empty.
		foreach (var e in now_total_grow) {
			JsonTree config = ConfigManager.GetConfig("property_desc", e.Key);
			if (config == null) config = JsonTree.Empty;
			if (config.GetBool("grow_hide", false)) continue;

			string n = e.Key + "_grow";
			float new_value = Convert.ToSingle(e.Value);
			float old_value = old_total_grow.GetFloat(e.Key);
			float diff = new_value - old_value;
			if (diff <= 0.0f) continue;
			float grow_max = config.GetFloat("grow_max");
			if (grow_max <= 0.0f) continue;

			r = layout.AddHorizontal();
			r.AddHorizontal().SetCSSTag("memory/prop_name").AddTextKey(n);
			// Shown grow values are scaled to grow_max times ten with one decimal, e.g. 0.5
			// against a grow_max of 2 shows 2.5.
			r.AddHorizontal().SetCSSTag("memory/prop_value_short").AddText((old_value * 10.0f / grow_max).ToString("F1"));
			r.AddHorizontal().SetCSSTag("memory/prop_value_short").AddSprite("arrow_right");
			r.AddHorizontal().SetCSSTag("memory/prop_value_short").AddText((new_value * 10.0f / grow_max).ToString("F1"));
			r.BeginColor("green");

			// The green figure is the grow increase times the levels gained beyond level 1. For
			// example, 0.2 more grow at level 11 shows "(+2.0)".
			float real_diff = diff * (m_hero.GetInt("level") - 1);
			string d = "(+" + real_diff.ToString("F1") + ")";
			r.AddHorizontal().BeginColor("green").SetCSSTag("memory/prop_value_short")
				.AddText(d);
		}

		layout.Layout();
	}

	public static void Show(JsonTree hero, int old_quality, int old_sub_quality, int now_quality, int now_sub_quality)
	{
		UIMgr.instance.ShowUI("HeroQualityLevelupUI", JsonTree.Create(
			"hero", hero,
			"old_quality", old_quality, "old_sub_quality", old_sub_quality, 
			"now_quality", now_quality, "now_sub_quality", now_sub_quality));
	}

	private JsonTree m_hero;
	private int m_old_quality;
	private int m_old_sub_quality;
	private int m_now_quality;
	private int m_now_sub_quality;
}
