/*
 * Builds an item's sale-price row in the "CanGetPanel" layout. Each positive currency reward gets
 * an icon-and-count widget, multiplied by the quantity. An item widget is added when sale_get_item
 * is set. SetPrice stores the item and quantity and rebuilds the row from scratch.
 */
using System;
using System.Collections.Generic;

public class XItemPricePanel : XUIBehaviour
{
	private ItemController m_itemCtrl;

	private JsonTree m_item;

	private int m_num = 1;

	private void UpdateUI()
	{
		XLayout xLayout = this.xWidget<XLayout>("CanGetPanel");
		// Clearing first stops widgets from an earlier item or quantity from piling up.
		xLayout.Clear();
		int money = this.m_item.GetInt("sale_get_money");
		int diamond = this.m_item.GetInt("sale_get_diamond");
		int stamina = this.m_item.GetInt("sale_get_stamina");
		int energy = this.m_item.GetInt("sale_get_energy");
		XLayout priceRow = xLayout.AddHorizontal().SetCSSTag("item_price");
		if (money > 0)
		{
			UIWidget widget;
			priceRow.AddWidget("Icon_value", out widget);
			// E.g. sale_get_money 20 with num 3 shows 60 coins.
			widget.GetComponentInChildren<XIconCount>().SetIconCount("Icon_coin", money * this.m_num);
		}
		if (diamond > 0)
		{
			UIWidget widget;
			priceRow.AddWidget("Icon_value", out widget);
			widget.GetComponentInChildren<XIconCount>().SetIconCount("Icon_diamond", diamond * this.m_num);
		}
		if (stamina > 0)
		{
			UIWidget widget;
			priceRow.AddWidget("Icon_value", out widget);
			widget.GetComponentInChildren<XIconCount>().SetIconCount("Icon_stamina", stamina * this.m_num);
		}
		if (energy > 0)
		{
			UIWidget widget;
			priceRow.AddWidget("Icon_value", out widget);
			widget.GetComponentInChildren<XIconCount>().SetIconCount("icon_energy", energy * this.m_num);
		}
		List<string> saleItem = this.m_item.GetStringList("sale_get_item");
		// sale_get_item is read as an id followed by a count; any other length adds no item
		// widget, and the count is shown as configured, not multiplied by num.
		if (saleItem.Count == 2)
		{
			UIWidget widget;
			priceRow.AddWidget("item_count", out widget);
			widget.GetComponentInChildren<XItemCount>().SetItemCount(saleItem[0], Convert.ToInt32(saleItem[1]));
		}
		xLayout.Layout();
	}

	public void SetPrice(JsonTree item, int num)
	{
		this.m_num = num;
		this.m_item = item;
		this.UpdateUI();
	}

	public void SetPrice(JsonTree item)
	{
		this.SetPrice(item, 1);
	}
}
