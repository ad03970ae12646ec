/*
 * Reward dialog for one collection book box. From the book id and box type it shows the box's name
 * and icon, the number of findings needed, and the money, diamond, medal and item rewards. The
 * exchange button is enabled only when the player has collected enough findings. Pressing it
 * closes the dialog and sends the exchange request, then shows the rewards returned by the server.
 */
using UnityEngine;
using System;

public class UIHandbookExchange : XUI
{
    UIHandbookExchange()
    {

    }

    /// <summary>
    /// Box type "1" to "3". It becomes part of config keys such as "box_1_money" in the book
    /// config, and it is also used as the key into "hand_book_box".
    /// </summary>
    string m_box_type;
    string m_hand_book_id;

    protected override void OnStart()
    {
        base.OnStart();
        try
        {
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);
            m_hand_book_id = e.ps.GetString("hand_book_id");
            m_box_type = e.ps.GetString("box_type");
            UpdateUI();
        }
        catch (Exception e1)
        {
            GlobalManager.LogException(e1);
        }
    }

    void UpdateUI()
    {
        var hand_book_cfg = ConfigManager.GetConfig("hand_book", m_hand_book_id);
        var box_cfg = ConfigManager.GetConfig("hand_book_box", m_box_type);

        // update widgets
        xLabel("name").SetTextKey(box_cfg.GetString("name"));
        xWidget<UISprite>("icon_box").SetSpriteName(box_cfg.GetString("icon"));
        xLabel("need_findings").text = " X " + hand_book_cfg.GetInt("box_" + m_box_type + "_need_kinds");

        // add reward
        var layout = xWidget<XLayout>("reward_layout");
        layout.Clear();
        layout.auto_adjust_size = false;
        layout.align = UIWidget.Pivot.Left;
        var l = layout.AddHorizontal();
        // Zero amounts are left out, so only the non-empty rewards appear in the first row.
        var box_money = hand_book_cfg.GetInt("box_" + m_box_type + "_money");
        if (box_money != 0)
            l.AddMoney(box_money);
        var box_diamond = hand_book_cfg.GetInt("box_" + m_box_type + "_diamond");
        if (box_diamond != 0)
            l.AddDiamond(box_diamond);
        var box_emedal = hand_book_cfg.GetInt("box_" + m_box_type + "_e_medal");
        if (box_emedal != 0)
            l.AddEMedal(box_emedal);
        var box_items = hand_book_cfg.GetStringList("box_" + m_box_type + "_item_list");
        if (box_items.Count != 0)
        {
            // Items go on their own row, after a 12-unit gap, and only when the list is not empty.
            layout.AddEmptyRow(12);
            l = layout.AddHorizontal();
            l.AddItemList(box_items);
        }
        layout.Layout();

        // check have collect all
        var need_count = hand_book_cfg.GetInt("box_" + m_box_type + "_need_kinds");
        var finding_list = GlobalManager.main_actor.GetItemController().GetFindingList(m_hand_book_id);
        // Too few findings disables the button and returns before any listener is added. A
        // listener from an earlier show can still remain on the button.
        if (finding_list.Count < need_count)
        {
            xButton("exchange").isEnabled = false;
            return;
        }
        else
        {
            xButton("exchange").isEnabled = true;
        }

        // request exchange
        xButton("exchange").SetListener(delegate ()
        {
            // The dialog closes before the request is sent. The returned "rewards" are then shown
            // as flowing tips from the origin.
            CloseUI();
            GlobalManager.requestMgr.Request("/hand_book/exchange",
                JsonTree.Create("hand_book_id", m_hand_book_id, "box_type", m_box_type),
                (url, req, error, res) =>
                {
                    UIFlowTip.FlowGetRewards(Vector3.zero, res.GetSubJsonTree("rewards"));
                }, true);
        });
    }

    public static void Exchange(string hand_book_id, string box_type)
    {
        UIMgr.instance.ShowUI("ExchangeUI", JsonTree.Create("hand_book_id", hand_book_id, "box_type", box_type));
    }
}
