/*
 * Shows an item box with a " X count" label. SetItemCount checks the "item" config first; for an
 * unknown id it logs an error and leaves the widgets unchanged. SetCount changes only the number.
 */
using UnityEngine;

public class XItemCount : XUIBehaviour
{
	public void SetItemCount(string itemID, int count)
	{
		JsonTree config = ConfigManager.GetConfig("item", itemID);
		if (config == null)
		{
			Debug.LogError("cannot found the item config, itemID:" + itemID);
			return;
		}
		this.xWidget<XViewBox>("vb").SetItem(itemID, count);
		this.xWidget<UILabel>("value").text = " X " + count;
	}

	public void SetCount(int count)
	{
		this.xWidget<UILabel>("value").text = " X " + count;
	}

	public void Clear()
	{
		this.xWidget<XViewBox>("vb").Clear();
		this.xWidget<UILabel>("value").text = string.Empty;
	}
}
