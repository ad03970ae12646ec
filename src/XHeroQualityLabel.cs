/*
 * Every frame, writes the assigned hero's quality name into the UILabel on the same object and
 * colors it by quality. "+n" is appended when sub_quality is positive. Nothing happens until both
 * the hero and the label are set.
 */
using UnityEngine;

public class XHeroQualityLabel : XUIBehaviour
{
	private JsonTree m_hero;

	private UILabel m_label;

	protected override void OnStart()
	{
		base.OnStart();
		this.m_label = base.GetComponent<UILabel>();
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
		if (subQuality > 0)
		{
			this.m_label.text = string.Format("{0}+{1}", HeroController.QualityToName(quality), subQuality);
		}
		else
		{
			this.m_label.text = string.Format("{0}", HeroController.QualityToName(quality));
		}
		this.m_label.color = XColorTable.QualityToColor(this.m_hero.GetInt("quality"));
	}
}
