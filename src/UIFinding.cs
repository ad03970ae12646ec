/*
 * Shows a modal popup for one collected item: its icon box, its localized name and, for three
 * reward boxes, each box's name and how many findings of the item's hand book group are collected
 * against what that box needs. OnShow takes the item from the event payload and the item
 * controller from the main actor, then UpdateUI fills the widgets. Any exception while filling is
 * logged, not thrown. Closing the popup sends a resume-animation event to the box reward UI.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class UIFinding : XUI
{
    /// <summary>
    /// The item passed in the show event; every widget update reads from it.
    /// </summary>
    private JsonTree m_item = null;
    private ItemController m_itemCtrl = null;

    //构造
    private UIFinding()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        m_clickThrough = true;
        animationMode = ANIMATION_MODE.ALPHA;
    }
    //初始化
    protected override void OnStart()
    {
        base.OnStart();

    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_itemCtrl = GlobalManager.main_actor.GetItemController();
        // Must be assigned before UpdateUI, which reads name and hand_book_id from it.
        m_item = e.ps;
        UpdateUI();
    }
    //更新界面UI
    private void UpdateUI()
    {
        try
        {
            xWidget<XViewBox>("Finding").SetItem(m_item);
            xWidget<UILabel>("FindingName").SetTextKey(m_item.GetString("name"));

            UpdateFindingBoxProcess();
          
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    //更新奖励箱进度
    private void UpdateFindingBoxProcess()
    {
        // The item's hand book id selects both the list of findings and the hand_book config row
        // holding each box's required count.
        string findingID = m_item.GetString("hand_book_id");

        List<JsonTree> newFindingList = m_itemCtrl.GetFindingList(findingID);

        // Box names come from the hand_book_box config in its enumeration order; entry 0 labels
        // reward_1, and so on.
        List<string> boxNameList = new List<string>();     
        JsonTree box_config = ConfigManager.GetConfig("hand_book_box");
        foreach (KeyValuePair<string, System.Object> pair in box_config)
        {
             JsonTree subbox_config = pair.Value as JsonTree;
             boxNameList.Add(Localization.Get(subbox_config.GetString("name")));
        }
        // Runs i = 1 to 3 only, matching widgets reward_1..reward_3 and config keys
        // box_1..box_3_need_kinds. If boxNameList has fewer than three entries, indexing throws
        // and UpdateUI logs the exception.
        for(int i = 1; i < 4; ++i)
        {
            String str_name = "reward_" + i;

            GameObject go = gameObject.FindSubObjectRecursive(str_name);          
            UILabel boxName = go.GetWidget<UILabel>("BoxName");           
            boxName.text = boxNameList[i-1];

            int requiredCount = ConfigManager.GetConfig("hand_book", findingID).GetInt("box_" + i + "_need_kinds");
            string color = XColorTable.NameToBBCode("white");
            // Example: with 5 findings collected and a box needing 4, the progress shows in
            // yellow; with 3 collected it stays white.
            if (newFindingList.Count >= requiredCount)
            {
                //可领取
                color = XColorTable.NameToBBCode("yellow");
            }
            // The localized format receives the collected count, the required count and the colour
            // code, in that order.
            go.GetWidget<UILabel>("Process").text = string.Format(Localization.Get("s_hand_book_collect_process"), newFindingList.Count, requiredCount, color);        
        }
    }

    //界面关闭
    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
        // Sent after the base close so the reward box UI resumes its animation once this popup is
        // gone.
        UIMgr.instance.OnEvent("BoxRewardUI", "NotifyResumeAnimation", null);
    }

}
