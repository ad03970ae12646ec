/*
 * Every frame, writes the assigned hero's localized name into the UILabel on the same object,
 * optionally followed by its quality name and sub-quality, and colors it by quality. Nothing is
 * written until both the hero and the label are set; the label is fetched in OnStart.
 */
using UnityEngine;

public class XHeroNameLabel : XUIBehaviour
{
	private JsonTree m_hero;

	private UILabel m_label;

	private bool m_showQuality = true;

	protected override void OnStart()
	{
		base.OnStart();
		this.m_label = base.GetComponent<UILabel>();
	}

	public bool showQuality
	{
		get
		{
			return this.m_showQuality;
		}
		set
		{
			this.m_showQuality = value;
		}
	}

	public JsonTree hero
	{
		get
		{
			return this.m_hero;
		}
		set
		{
			this.m_hero = value;
		}
	}

	private void Update()
	{
		if (this.m_hero == null || this.m_label == null)
		{
			return;
		}
		int quality = this.m_hero.GetInt("quality");
		int subQuality = this.m_hero.GetInt("sub_quality");
		if (this.m_showQuality)
		{
			// E.g. with sub_quality 2 the text reads name(quality+2); at 0 the "+2" part is left
			// out.
			if (subQuality > 0)
			{
				this.m_label.text = string.Format("{0}({1}+{2})", Localization.Get(this.m_hero.GetString("name2")), HeroController.QualityToName(quality), subQuality);
			}
			else
			{
				this.m_label.text = string.Format("{0}({1})", Localization.Get(this.m_hero.GetString("name2")), HeroController.QualityToName(quality));
			}
		}
		else
		{
			this.m_label.text = Localization.Get(this.m_hero.GetString("name2"));
		}
		this.m_label.color = XColorTable.QualityToColor(this.m_hero.GetInt("quality"));
	}
}
