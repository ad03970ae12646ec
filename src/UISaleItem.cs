/*
 * Dark modal for selling an owned item, opened by ShowSaleItemUI with the item JsonTree that
 * OnShow keeps as m_item. The header shows the name, owned count and icon. The number selector
 * runs from 1 to the owned count and reprices CurPrice on each change. The sell button sends the
 * chosen number to the item controller and closes the dialog when its callback runs; tapping
 * outside also closes it.
 */
using UnityEngine;

public class UISaleItem : XUI 
{
    private JsonTree m_item;
    private ItemController m_itemCtrl;

    UISaleItem()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.ALPHA;
    }

    protected override void OnStart()
    {
        base.OnStart();

        xButton("SaleBtn").SetListener(()=>{
            XSelectNumWidget select = xWidget<XSelectNumWidget>("SelectNum");
            m_itemCtrl.SaleItem(m_item.GetString("id"),select.GetNum(),(
                () => {CloseUI();}
                ));
            
        });
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_itemCtrl = GlobalManager.main_actor.GetItemController();
        m_item = e.ps;
        UpdateUI();
    }

    void UpdateUI()
    {
        UpdateHeader();
        UpdateContent();
    }

    void UpdateHeader()
    {
        xLabel("EquipName").SetTextKey(m_item.GetString("name"));
        xLabel("ItemCount").text = string.Format(Localization.Get("s_has_item_count"),m_itemCtrl.GetItemCount(m_item.GetString("id")));
        xWidget<XViewBox>("Header").SetItem(m_item);
    }

    void UpdateContent()
    {
        GameObject CurAmount = GameObjectEx.FindSubObjectRecursive(gameObject, "Price");
        GameObject CurPrice = GameObjectEx.FindSubObjectRecursive(gameObject, "CurPrice");
        // The Price panel appears only for items whose can_sale flag is set.
        if (m_item.GetBool("can_sale"))
        {
            CurAmount.SetActive(true);
            CurAmount.GetComponent<XItemPricePanel>().SetPrice(m_item);
        }else{
            CurAmount.SetActive(false);
        }
        XSelectNumWidget select_widget = xWidget<XSelectNumWidget>("SelectNum");
		// The selector's callback carries the chosen amount under num, which goes to the price
		// panel along with the item.
		select_widget.SetSelectNumWidget(1, m_itemCtrl.GetItemCount (m_item.GetString ("id")),new UIEventCallback((JsonTree e) => {
            int num = e.GetInt("num");
            CurPrice.GetComponent<XItemPricePanel>().SetPrice(m_item,num);
        }));
    }

    public static void ShowSaleItemUI(JsonTree item)
    {
        UIMgr.instance.ShowUI("SaleItemUI", item);
    }

    protected override void OnClickScreen ()
    {
        base.OnClickScreen ();
        CloseUI ();
    }
}
