/*
 * Shows a mall made of several shops, one per tab. ShowShopAsync first asks the server to open the
 * mall and opens ShopUI with the mall name only on "ok". OnShow registers a slow-sync listener,
 * caches the prop controller and labels tabs from the mall's shop_list, selecting the first shop.
 * Tab changes pass through OnOpenShop, which checks level or VIP level before UpdateShop draws the
 * shop's items from the player's "shop.<id>" property tree, colouring prices against currency
 * holdings. Buying marks an item sold; a restock or a server refresh notice for the current shop
 * redraws it through UpdateShop.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIShop : XUI
{
	/// <summary>
	/// Mall id from the "mall" show parameter. It selects the mall config, is sent with purchases,
	/// and decides which extra currency counter UpdateShop shows.
	/// </summary>
	private string m_mall;
	/// <summary>
	/// Id of the shop being shown, reset to empty on each show until UpdateShopTab picks the first
	/// listed shop. It is also the key for "shop.&lt;id&gt;" in the player properties and for the
	/// restock request.
	/// </summary>
	private string m_curShopID;
	private UIToggleEx m_shopTab;
	private PropController m_propCtrl;

	private UIShop()
	{
		isNeedGoBack = true;
		modal = MODAL_TYPE.MODAL_WITH_BLUR;
		uiType = UI_TYPE.FULL_SCREEN;
	}

	protected override void OnStart()
	{
		base.OnStart();

		m_shopTab = this.xWidget<UIToggleEx>("shop_tab");

		m_shopTab.SetListener(() => {
			OnOpenShop();
		});

		this.xButton("restock").SetListener(() => {

			List<int> cost_refreshlist = cur_shop.GetIntList("refresh_cost");
			// Indexes refresh_cost by restock_times, capped at the last entry, so the list must
			// not be empty. For example, [10, 20, 50] with 5 restocks uses index 2, a cost of 50.
			int current_restock_time = Math.Min(cost_refreshlist.Count - 1, cur_shop.GetInt("restock_times"));
			int restock_cost = cost_refreshlist[current_restock_time];

			string restockname = ConfigManager.GetConfig("currency", cur_shop.GetString("refresh_currency")).GetString("name");
			restockname = Localization.Get(restockname);
			string msg = string.Format(Localization.Get("s_restock_prompt"), restock_cost, restockname, cur_shop.GetInt("restock_times"));

			UIMgr.instance.ShowMessageBox(msg, MessageBoxMode.OK_CANCEL, (result) => {
				int op = result.GetInt("btnIndex");
				if (op == 1) 
					__Restock();
			});
		});
	}

	/// <summary>
	/// Re-reads the player's tree for the current shop on every access. It attaches the shop config
	/// as prototype only when none is set, the same way items get their config below.
	/// </summary>
	JsonTree cur_shop
	{
		get
		{
			JsonTree shop = GlobalManager.main_actor.GetPropController().GetSubJsonTree("shop." + m_curShopID);
			if (shop.prototype == null)
				shop.prototype = ConfigManager.GetConfig("shop", m_curShopID);
			return shop;
		}
	}


	protected override void OnShow(XEvent ev)
	{
		try
		{
			// Registered with this screen as owner each time it is shown. Only slow syncs carrying
			// a "shop" part matter to __OnSlowSync.
			GlobalManager.main_actor.GetSyncController().SetSlowSyncListener(this, (e) => {
				__OnSlowSync(e.ps);
			});

			m_propCtrl = GlobalManager.main_actor.GetPropController();
			base.OnShow(ev);
			UISystemBar.ShowSystemBar();

			m_mall = ev.ps.GetString("mall");
			// Cleared so UpdateShopTab picks the first shop of the mall on every show instead of
			// keeping the previous selection.
			m_curShopID = string.Empty;
			UpdateUI();
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	private void UpdateUI()
	{
		try
		{
			UpdateShopTab();
			// Tabs are named after shop ids in UpdateShopTab, so this selects the first shop's
			// tab; with an empty shop_list the id stays empty.
			m_shopTab.SetTab(m_curShopID);
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	private void UpdateShopTab()
	{
		try
		{
			m_curShopID = string.Empty;
			JsonTree mallInfo = ConfigManager.GetConfig("mall", m_mall);

			this.xLabel("Title").SetTextKey(mallInfo.GetString("mall_name"));
			List<string> shopList = mallInfo.GetStringList("shop_list");

			// Walks the existing tab children. Children beyond shop_list are hidden, and shops
			// beyond the child count get no tab. For example, 5 children and 3 shops show tabs 0-2
			// and hide 3-4.
			for (int i = 0; i < m_shopTab.transform.childCount; ++i)
			{
				GameObject xToggleObj = m_shopTab.transform.GetChild(i).gameObject;
				if (i >= shopList.Count)
				{
					xToggleObj.SetActive(false);
					continue;
				}

				string shopID = shopList[i];
				JsonTree shopCfg = ConfigManager.GetConfig("shop", shopID);

				xToggleObj.SetActive(true);
				xToggleObj.GetComponentInChildren<UILabel>().SetTextKey(shopCfg.GetString("name"));
				// OnOpenShop reads this name back through currentTab.name to learn which shop was
				// picked.
				xToggleObj.name = shopID;
				if (m_curShopID == string.Empty)
					m_curShopID = shopID;
			}
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	private void OnOpenShop()
	{
		string nextShopID = m_shopTab.currentTab.name;
		// For a locked shop, m_curShopID and the drawn items stay as they were; only the
		// open-level message appears.
		if (IsOpen(nextShopID))
		{
			m_curShopID = nextShopID;
			UpdateShop();
		}
		else
		{
			JsonTree cfg = ConfigManager.GetConfig("shop", nextShopID);
			UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_shop_open_level_prompt"), cfg.GetInt("open_level"), cfg.GetInt("vip_open_level")));
		}
	}

	private void UpdateShop() 
	{
		try
		{
			JsonTree shop = GlobalManager.main_actor.GetPropController().GetSubJsonTree("shop." + m_curShopID);
			if (shop == null)
			{
				CloseUI();
				return;
			}

			// Unlike cur_shop, this always replaces the prototype with the current config.
			shop.prototype = ConfigManager.GetConfig("shop", m_curShopID);

			JsonTree items = shop.GetSubJsonTree("items");
			XList itemsList = this.xWidget<XList>("inventory"); 
			itemsList.Resize(items.Count);

			int i = 0;
			foreach (KeyValuePair<string, object> pair in items)
			{
				JsonTree item = pair.Value as JsonTree;

				//这里对物品对象的原型赋源，以便能够访问完整的属性
				if (item.prototype == null)
					item.prototype = ConfigManager.GetConfig("item", item.GetString("id"));

				UIWidget ui = itemsList[i];
				// Each slot's listener captures that iteration's item and widget, so a buy acts on
				// the item drawn in that slot.
				ui.gameObject.SetListener(() => {
					UIBuy.Show(item, () => {
						__BuyItem(ui, item);
					});
				});

				ui.GetWidget<UILabel>("name").SetTextKey(item.GetString("name"));

				GameObject currency_count = ui.gameObject.FindSubObject("money_count");
				JsonTree currency = ConfigManager.GetConfig("currency", item.GetString("currency"));

				currency_count.GetWidget<UISprite>("icon").SetSpriteName(currency.GetString("icon"));

				int have_count = this.m_propCtrl.GetInt(currency.GetString("property"));
				int need_count = item.GetInt("total_price");

				UILabel v = currency_count.GetWidget<UILabel>("value");
				v.text = need_count.ToString();
				// Colour is decided at draw time only. For example, holding 80 against a price of
				// 100 shows red.
				if (have_count >= need_count)
					v.color = XColorTable.NameToColor("white");
				else
					v.color = XColorTable.NameToColor("red");

				XViewBox xViewBox = ui.GetWidget<XViewBox>("item");
				xViewBox.showTip = false;
				xViewBox.showCount = true;
				xViewBox.SetItem(item);

				ui.gameObject.FindSubObject("sold_out").SetActive(item.GetBool("sold"));

				++i;
			}

			this.xLabel("desc").SetTextKey(shop.GetString("desc"));

			GameObject obj_currency_count = this.xSubObject("currency_count");
			// Only the honor and blood_battle_shop malls show a currency counter, with a fixed
			// icon and property each; every other mall hides it.
			if (m_mall == "honor")
			{
				obj_currency_count.SetActive(true);
				obj_currency_count.GetWidget<UISprite>("icon").SetSpriteName("arena_honor");
				obj_currency_count.GetWidget<UILabel>("value").text = m_propCtrl.GetInt("honor").ToString();
			}
			else if (m_mall == "blood_battle_shop")
			{
				obj_currency_count.SetActive(true);
				obj_currency_count.GetWidget<UISprite>("icon").SetSpriteName("blood_battle_score");
				obj_currency_count.GetWidget<UILabel>("value").text = m_propCtrl.GetInt("b_score").ToString();
			}
			else
				obj_currency_count.SetActive(false);

			//scroll到最上面
			this.xWidget<UIScrollView>("inventory_panel").ResetPosition();
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	public static void ShowShop(string mall)
	{
		GlobalManager.instance.StartCoroutine(ShowShopAsync(mall));
	}

	public static IEnumerator ShowShopAsync(string mall)
	{
		var cxt = JsonTree.Create("mall", mall);
		var r = GlobalManager.instance.StartCoroutine<ReqResult>(GlobalManager.requestMgr.RequestAsync("/shop/openShop", cxt));
		yield return r.coroutine;
		var res = r.Value;
		// Any error other than "ok" is shown as a message and the shop UI is not opened.
		if (res.error != "ok")
		{
			UIMgr.instance.ShowMessage(r.Value.error);
		}
		else
		{
			yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync("ShopUI", cxt, false));
		}
	}

	private void __BuyItem(UIWidget panel, JsonTree item)
	{
		JsonTree cfg = ConfigManager.GetConfig("currency", item.GetString("currency"));
		string prop = cfg.GetString("property");
		int price = item.GetInt("total_price");

		PropController prop_ctrl = GlobalManager.main_actor.GetPropController();
		// Checks the balance locally before sending a request, naming the currency in the message
		// when it falls short.
		if (prop_ctrl.GetInt(prop) < price)
		{
			UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_no_enough_some_currency"), Localization.Get(cfg.GetString("name"))));
			return;
		}

		var cxt = JsonTree.Create("mall", m_mall, "shop_id", m_curShopID, "item_id", item.GetString("id"));

		GlobalManager.requestMgr.Request("/shop/buyItem", cxt, (string url, JsonTree req, string error, JsonTree res) => {
			// A true result only turns on this slot's sold_out mark; prices and other slots are
			// not redrawn.
			if (res.GetBool("result"))
			{
				GameObject sold_out = panel.gameObject.FindSubObject("sold_out");
				sold_out.SetActive(true);
			}
		});
	}

	private void __OnSlowSync(JsonTree res)
	{
		var shop = res.GetSubJsonTree("shop");
		if (shop == null)
			return;

		// Syncs arriving while the screen is inactive are ignored, and only a refresh of the shop
		// currently shown triggers a message and redraw.
		if (IsActive())
		{
			List<string> refreshed_shop_list = shop.GetStringList("refreshed_shop_list");
			foreach (string shop_id in refreshed_shop_list)
			{
				if (shop_id == this.m_curShopID)
				{
					UIMgr.instance.ShowMessage("s_shop_stock_refreshed");
					UpdateShop();
				}
			}
		}
	}


	private void __Restock()
	{
		// The callback does not read error or res; it always shows the refreshed message and
		// redraws the current shop.
		GlobalManager.requestMgr.Request("/shop/restock", JsonTree.Create("shop_id", m_curShopID), (url, req, error, res) => {
			UIMgr.instance.ShowMessage("s_shop_stock_refreshed");
			UpdateShop();
		});
	}

	bool IsOpen(string shop_id)
	{
		JsonTree cfg = ConfigManager.GetConfig("shop", shop_id);
		MainActorController actor = GlobalManager.main_actor.GetMainActorController();
		// Meeting either threshold opens the shop. For example, level 20 against an open_level of
		// 30 still opens it if vip_level 5 meets a vip_open_level of 4.
		if (actor.level >= cfg.GetInt("open_level") || actor.vip_level >= cfg.GetInt("vip_open_level"))
			return true;
		return false;
	}
}
