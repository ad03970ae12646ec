/*
 * Show packs the area id, box index and remaining star count into the event parameters. OnShow
 * reads the star_box_<index> entry of that area from the mainline_area config, sets the tip, lays
 * out money and diamonds in one row, and fills one item box per reward entry. Any exception along
 * the way, such as an unknown area or box, is logged and leaves the popup partly filled.
 */
using System.Collections.Generic;

// 主线区域星级宝箱的奖励预览（MainlineAreaBoxRewardsUI）：显示区域第 boxIndex 个宝箱里有什么，
// 还差多少星能开；已经开过的（差 0 颗）显示已领取。点屏幕关闭
//
// 宝箱内容是配置 mainline_area[areaId].star_box_<boxIndex>，和开箱（/mainline/openAreaStarBox）
// 返回的 rewards 一样：items {id: count}、money、diamonds
public class UIMainlineAreaBoxRewards : XUI
{
    UIMainlineAreaBoxRewards()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.ALPHA;
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        try
        {
            JsonTree area = ConfigManager.GetConfig("mainline_area", e.ps.GetString("area_id"));
            JsonTree box = area.GetSubJsonTree("star_box_" + e.ps.GetInt("box_index"));
            int leftStars = e.ps.GetInt("left_stars");

            // Zero or a negative count of remaining stars both take the opened branch.
            if (leftStars > 0)
            {
                xLabel("Tip").text = string.Format(Localization.Get("s_mainline_area_box_need_stars"), leftStars);
            }
            else
            {
                xLabel("Tip").SetTextKey("s_mainline_area_box_opened");
            }

            // 金币、钻石
            int money = box.GetInt("money");
            int diamonds = box.GetInt("diamonds");

            XLayout xMainLayout = xWidget<XLayout>("Layout");
            // Clearing first removes widgets added by an earlier OnShow call. Turning off auto
            // sizing keeps the layout's own size fixed while rows are added.
            xMainLayout.Clear();
            xMainLayout.auto_adjust_size = false;
            // Money and diamonds each get their own horizontal cell inside this one shared row. A
            // zero amount adds no cell, so with both zero the row stays empty.
            XLayout line = xMainLayout.AddHorizontal();

            UIWidget moneyLabel;
            if (money > 0)
            {
                line.AddHorizontal().AddWidget("money_count", out moneyLabel);
                moneyLabel.GetComponentInChildren<UILabel>().text = "X " + money;
            }

            UIWidget diamondLabel;
            if (diamonds > 0)
            {
                line.AddHorizontal().AddWidget("diamond_count", out diamondLabel);
                diamondLabel.GetComponentInChildren<UILabel>().text = "X " + diamonds;
            }
            xMainLayout.Layout();

            // 物品：每种一个图标框，带数量
            List<ID_Count> items = JsonTree.ToID_CountArray(box.GetSubJsonTree("items"));
            XList itemList = xWidget<XList>("ItemList");
            // Resize matches the list to the entry count. For example, a box with two item kinds
            // shows exactly two boxes, each with its count visible.
            itemList.Resize(items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                XViewBox vb = itemList[i].GetComponent<XViewBox>();
                vb.showCount = true;
                vb.SetItem(items[i].id, items[i].count);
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
        CloseUI();
    }

    public static void Show(string areaId, int boxIndex, int leftStars)
    {
        UIMgr.instance.ShowUI("MainlineAreaBoxRewardsUI", JsonTree.Create("area_id", areaId, "box_index", boxIndex, "left_stars", leftStars));
    }
}
