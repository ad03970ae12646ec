/*
 * Shows what a star reward box gave: one row with the coin and diamond counts, each only when
 * above zero, and a list with one item box per unit of every item received. Any click on the
 * screen closes both OpenBoxUI and this screen.
 */
using System.Collections.Generic;

public class UIAreaStarBoxReward : XUI
{
    private UIAreaStarBoxReward() {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.ALPHA;
    }

    protected override void OnShow(XEvent e) 
    {
        base.OnShow(e);

        try
        {
            //list item转换为数组
            List<ID_Count> itemArr = JsonTree.ToID_CountArray(e.ps.GetSubJsonTree("items")); 
            int money = e.ps.GetInt("money");
            int diamonds = e.ps.GetInt("diamonds");

            XLayout xMainLayout = xWidget<XLayout>("Layout");
            xMainLayout.Clear();
            xMainLayout.auto_adjust_size = false; // 这样写，能保证一行有两个以上的物品出现的时候水平间隔准确
            XLayout line = xMainLayout.AddHorizontal();

            // 金币
            UIWidget moneyLabel;
            // A zero or negative amount adds no cell, so the row can be empty.
            if (money > 0)
            {
                line.AddHorizontal().AddWidget("money_count", out moneyLabel);
                moneyLabel.GetComponentInChildren<UILabel>().text = "X " + money;
            }

            // 钻石
            UIWidget diamondLabel;
            if (diamonds > 0)
            {
                line.AddHorizontal().AddWidget("diamond_count", out diamondLabel);
                diamondLabel.GetComponentInChildren<UILabel>().text = "X " + diamonds;
            }
            // Layout runs once, after all cells have been added.
            xMainLayout.Layout();

            // 物品
            List<string> items = new List<string>();
            // Expands the counts into one entry per unit; e.g. id A with count 3 and id B with
            // count 1 become A, A, A, B, which gives four boxes.
            foreach (ID_Count itemCount in itemArr)
            {
                ID_Count itemCot = itemCount;
                for (int i = 0; i < itemCot.count; i++)
                {
                    items.Add(itemCot.id);
                }
            }
            XList itemList = xWidget<XList>("ItemList");
            itemList.Resize(items.Count);
            for (int j = 0; j < items.Count; j++)
            {
                UIWidget listItem = itemList[j];
                listItem.GetComponent<XViewBox>().SetItem(items[j]);
            }
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();
        // Closes the box screen too, so one click dismisses both.
        UIMgr.instance.CloseUI("OpenBoxUI");
        CloseUI();
    }
}
