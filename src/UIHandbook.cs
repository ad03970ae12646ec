/*
 * Collection book window. A top tab row selects a category, a second tab row lists the books of
 * that category, and the selected book fills a paged list of collectible items, a progress bar and
 * three reward boxes. Selecting a category rebuilds the sub-tabs and registers a sub-tab listener
 * that pages through the chosen book. Boxes open UIHandbookExchange with box type "1" to "3".
 * Guide markers on the category buttons are refreshed on show and on every "actor.handbook" guide
 * event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIHandbook : XUI
{
    private UIHandbook()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    /// <summary>
    /// Items shown per page in the finding list.
    /// </summary>
    const int HAND_PAGE_SIZE = 12;
    UIToggleEx m_typeTab = null;
    UIToggleEx m_subTypeTab = null;
    /// <summary>
    /// Current and last page, zero based. The prev and next buttons read them so they can page
    /// without rebuilding their closures.
    /// </summary>
    int m_pageNo = 0;
    int m_maxPageNo = 0;
    GuideController m_guideCtrl;

    protected override void OnStart()
    {
        base.OnStart();
        try
        {
            // 配置切换页的tab中的按钮
            m_typeTab = xWidget<UIToggleEx>("type_category");

            m_subTypeTab = xWidget<UIToggleEx>("sub_type_category");

            // 大类切换唤起的函数
            m_typeTab.SetListener(delegate()
            {
                InitSubtypeButtons(m_typeTab.currentTab.name);
            });
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        // Each show starts from category "1".
        m_typeTab.SetTab("1");

        // listen for guide event
        m_guideCtrl = GlobalManager.main_actor.GetGuideController();
        m_guideCtrl.SetEventListener("actor.handbook", this, delegate (XEvent xe) {
            UpdateGuidePointState();
        });
        UpdateGuidePointState();

    }

    void UpdateGuidePointState()
    {
        var btns = m_typeTab.gameObject.GetSubObjects();
        foreach (var btn in btns)
        {
            // A category button gets a guide point when "actor.handbook.box." plus the button's
            // object name still needs handling.
            btn.SetGuidePoint(m_guideCtrl.IsNeedHandle("actor.handbook.box." + btn.name));
        }
    }

    void UpdateUI()
    {
    }

    /// <summary>
    /// Scans every "hand_book" config entry and keeps those whose "type" matches, in the order the
    /// config is enumerated. Returns an empty list when nothing matches.
    /// </summary>
    public static List<JsonTree> GetHandbooksByType(string type)
    {
        List<JsonTree> handlist = new List<JsonTree>();
        var cfgs = ConfigManager.GetConfig("hand_book");
        foreach (var kv in cfgs)
        {
            var sub_cfg = kv.Value as JsonTree;
            if (sub_cfg.GetString("type") == type)
            {
                handlist.Add(sub_cfg);
            }
        }
        return handlist;
    }

    void InitSubtypeButtons(string type)
    {

        var handlist = UIHandbook.GetHandbooksByType(type);

        // activate type button container
        for (int i = 0; i < m_subTypeTab.transform.childCount; i++)
        {
            var child = m_subTypeTab.transform.GetChild(i).gameObject;
            if (i >= handlist.Count)
            {
                child.SetActive(false);
            }
            else
            {
                var cfg = handlist[i];
                child.SetActive(true);
                child.GetComponentInChildren<UILabel>().SetTextKey(cfg.GetString("sub_type_name"));
                // The child is renamed to the book id, so that currentTab.name in the sub-tab
                // listener yields the id that UpdateHandbook expects.
                child.name = cfg.GetString("id");
            }
        }

        // 子类切换按钮按下的callback
        m_subTypeTab.SetListener(delegate()
        {
            UpdateHandbook(m_subTypeTab.currentTab.name, 0);
        });

        // 切换子类 设置默认的第一个按钮
        m_subTypeTab.SetTab(m_subTypeTab.transform.GetChild(0).name);
    }

    void UpdateHandbook(string hand_book_id, int page_no)
    {
        var resList = xWidget<XList>("finding_list");

        List<JsonTree> findingList = ItemController.GetAllFindingItems(hand_book_id);
        // Page count from the item count, for example 25 items give 24 / 12 = 2, so there are
        // pages 0 to 2, and page 2 covers items 24 to 24. With no items, (0 - 1) / 12 truncates to
        // 0. A requested page past the end is clamped to the last page.
        int maxPageNo = (findingList.Count - 1) / HAND_PAGE_SIZE;
        if (page_no > maxPageNo)
        {
            page_no = maxPageNo;
        }
        m_maxPageNo = maxPageNo;
        m_pageNo = page_no;
        int start = page_no * HAND_PAGE_SIZE;
        int end = Math.Min(start + HAND_PAGE_SIZE, findingList.Count);

        // update page no
        resList.Resize(end - start);
        xLabel("pages").text = "(" + (page_no + 1) + "/" + (maxPageNo + 1) + ")";

        // Both page listeners are registered again on every call, so they always capture the
        // current book id.
        xButton("prev_page").SetListener(delegate()
        {
            if (m_pageNo > 0)
            {
                m_pageNo--;
                UpdateHandbook(hand_book_id, m_pageNo);
            }
        });
        xButton("next_page").SetListener(delegate()
        {
            if (m_pageNo < m_maxPageNo)
            {
                m_pageNo++;
                UpdateHandbook(hand_book_id, m_pageNo);
            }
        });

        var level = GlobalManager.main_actor.GetPropController().GetInt("level");
        var myItem = GlobalManager.main_actor.GetItemController();
        for (int i = start; i < end; i++)
        {
            var widget = resList[i - start];
            var cfg = findingList[i];
            var vb = widget.GetWidget<XViewBox>("vb");
            var label = widget.GetWidget<UILabel>("name");
            vb.Clear();
            var count = myItem.GetItemCount(cfg.GetString("id"));
            // An item is shown unlocked if the player owns any, or if the player's level has
            // reached its "limit_level". Its star level is the owned count. Otherwise it is
            // locked, and the label shows the level required.
            if (count > 0 || cfg.GetInt("limit_level") <= level)
            {
                vb.SetLock(false);
                vb.SetItem(cfg);
                vb.SetStarLevel(count);
                label.SetTextKey(cfg.GetString("name"));
            }
            else
            {
                vb.SetLock(true);
                label.text = string.Format(Localization.Get("s_finding_level_start"), cfg.GetInt("limit_level"));
            }
        }

        // Progress counts the book's findings the player has collected against the total number of
        // items in the book.
        List<JsonTree> myHandbook = myItem.GetFindingList(hand_book_id);
        int have = myHandbook.Count;
        // update handbook progress
        var progress = xWidget<UISlider>("finding_progress");
        progress.GetComponentInChildren<UILabel>().text = have.ToString() + "/" + findingList.Count.ToString();
        progress.value = (float)have / (float)findingList.Count;

        //update box's count label
        for (int i = 1; i < 4; i++)
        {
            // The loop variable is copied because the button delegate runs later, and every
            // closure would otherwise share the one loop variable and its final value.
            int k = i;
            var box_name = "reward_" + i;
            var reward = xWidget<UIWidget>(box_name);
            var boxInfo = ConfigManager.GetConfig("hand_book", hand_book_id);
            var need_kinds = boxInfo.GetInt("box_" + i + "_need_kinds");
            reward.GetComponentInChildren<XBox>().SetBoxOpen(false);
            // A box is highlighted once the collected count reaches that box's "box_N_need_kinds".
            // It is always shown as closed here.
            if (have >= need_kinds)
                reward.GetComponentInChildren<XBox>().SetHighlight(true);
            else
                reward.GetComponentInChildren<XBox>().SetHighlight(false);
            reward.GetComponentInChildren<UILabel>().text = have.ToString() + "/" + need_kinds.ToString();

            reward.GetComponentInChildren<UIButton>().SetListener(delegate
            {
                UIHandbookExchange.Exchange(hand_book_id, k.ToString());
            });

        }
    }
}
