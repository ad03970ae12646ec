/*
 * Shows how many of an item the player holds against how many are needed, as "(have/need)". The
 * text is red when short and white otherwise. The item tip shows while the object is pressed.
 * Setting need_count triggers the refresh, so item_id must be set first.
 */
using System.Text;
using UnityEngine;

public class XItemNeed : XUIBehaviour
{
	private ItemController m_itemCtrl;

	private string m_itemId;

	private int m_needCount;

	public string item_id
	{
		get
		{
			return this.m_itemId;
		}
		set
		{
			this.m_itemId = value;
		}
	}

	public int need_count
	{
		get
		{
			return this.m_needCount;
		}
		set
		{
			this.m_needCount = value;
			this.UpdateUI();
		}
	}

	public void Start()
	{
		base.gameObject.SetPressListener(new UIEventListener.BoolDelegate(delegate(GameObject go, bool pressed)
		{
			if (pressed)
			{
				JsonTree config = ConfigManager.GetConfig("item", this.m_itemId);
				if (config != null)
				{
					UITip.ShowItemTip(config, false);
				}
			}
			else
			{
				UITip.Close();
			}
		}));
	}

	private void UpdateUI()
	{
		// Without a main actor there is no item count, so the view is left as it was.
		if (GlobalManager.main_actor == null)
		{
			return;
		}
		this.m_itemCtrl = GlobalManager.main_actor.GetItemController();
		StringBuilder stringBuilder = new StringBuilder();
		int itemCount = this.m_itemCtrl.GetItemCount(this.item_id);
		stringBuilder.AppendFormat("({0}/{1})", itemCount, this.need_count);
		base.xLabel("value").text = stringBuilder.ToString();
		// E.g. holding 3 of 5 needed shows "(3/5)" in red; holding 5 or more shows it in white.
		base.xLabel("value").color = ((itemCount >= this.need_count) ? Color.white : Color.red);
		XViewBox xViewBox = this.xWidget<XViewBox>("vb");
		if (xViewBox != null)
		{
			xViewBox.SetItem(this.m_itemId);
		}
	}
}
