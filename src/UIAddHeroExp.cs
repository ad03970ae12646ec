/*
 * Lets the player spend one kind of experience item across all owned heroes, and previews the
 * result without committing it. OnShow reads the item and its stock, lists every owned hero in
 * HeroController order, and snapshots each hero's maximum addable exp by uid. UpdateUI wires each
 * hero panel to a tap handler and a hold handler, and both go through UseExpItem. UseExpItem only
 * changes local counters and the panel's bar, level and count label. The per-hero item counts go
 * to ItemController.UseExpItem once, in OnClose, and only if at least one item was spent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class UIAddHeroExp : XUI
{
    /// <summary>
    /// Owned heroes in display order; each index matches the XList panel at the same index.
    /// </summary>
    private List<JsonTree> m_heroList;
    private JsonTree m_item;

    /// <summary>
    /// Stock when the screen opened; OnClose compares m_itemCount with it to decide whether
    /// anything must be committed.
    /// </summary>
    private int m_itemMaxCount;
    /// <summary>
    /// Items left in this session; it drops by one per use without touching ItemController until
    /// the screen closes.
    /// </summary>
    private int m_itemCount;
    /// <summary>
    /// Exp that one item adds; every exp preview is an item count times this, e.g. 3 items of 200
    /// give 600.
    /// </summary>
    private int m_itemAddExp;

    private HeroController m_heroCtrl;
    private ItemController m_itemCtrl;

    // 记录每个英雄已使用的道具数
    private JsonTree m_heroUseItemInfo = new JsonTree();
    /// <summary>
    /// Exp already queued for the held hero when the current hold began, or the value at which the
    /// last hold was cut off; UseExpItem compares it with the threshold so that a hold stops only
    /// once at that point.
    /// </summary>
    private int m_heroLastAddExpCount;
    /// <summary>
    /// Maps uid to the most exp the hero could take, captured in OnShow and not refreshed while the
    /// screen is open.
    /// </summary>
    private JsonTree m_heroCanAddMaxExp = new JsonTree();
    /// <summary>
    /// Grow-list entry at the main actor's level; UseExpItem subtracts it from a hero's addable
    /// maximum to get the point where holding stops.
    /// </summary>
    private int m_heroMaxLevelNeedExp;
    
    private UIAddHeroExp() 
    {
        animationMode = ANIMATION_MODE.ALPHA;
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart() 
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e) 
    {
        var mainActorGo = GlobalManager.main_actor;
        m_heroCtrl = mainActorGo.GetHeroController();
        m_itemCtrl = mainActorGo.GetItemController();
        int maxHeroLevel = mainActorGo.GetMainActorController().level;
        m_heroMaxLevelNeedExp = HeroController.s_heroGrowList[maxHeroLevel];

        base.OnShow(e);

        m_item = e.ps.GetSubJsonTree("item");
        m_itemCount = m_itemCtrl.GetItemCount(m_item.GetString("id"));
        m_itemMaxCount = m_itemCount;
        m_itemAddExp = m_item.GetInt("exp");

        // Counts from an earlier opening must not carry over, because OnClose sends the whole
        // tree.
        m_heroUseItemInfo.Clear();
        // 可以加经验的英雄
        m_heroList = m_heroCtrl.GetOwnHeros((JsonTree o) => {
            return true;
        });
        // 排序
        HeroController.SortHeros(m_heroList);

        m_heroCanAddMaxExp.Clear();
        foreach (var o in m_heroList)
        {
            m_heroCanAddMaxExp.SetInt(o.GetString("uid"), m_heroCtrl.GetHeroCanAddMaxExp(o));
        }
        UpdateUI();
    }

    private void UpdateUI()
    {
        XList list = xWidget<XList>("HeroList");
        list.Resize(m_heroList.Count);
        int i = 0;
        foreach (var hero in m_heroList)
        {
            var panel = list[i];
            UpdateHeroPanel(panel, hero);
            panel.GetComponent<UIButton>().SetListener(() =>
            {
                UseExpItem(hero, panel, false);
            });
            // Hold handler. A clickCount of 1 is the first repeat of a new hold, so the baseline
            // is taken from this hero's own count rather than from the hero held before.
            panel.GetComponent<XRepeatButton>().SetListener((int clickCount) =>
            {
                if (clickCount == 1)
                {
                    string uid = hero.GetString("uid");
                    int heroUseItemCount = m_heroUseItemInfo.GetInt(uid);
                    // 为0时，表示当前点击的英雄还没有使用过道具
                    m_heroLastAddExpCount = heroUseItemCount * m_itemAddExp;
                }

                UseExpItem(hero, panel, true);
            });
            i++;
        }
    }

    private void UpdateHeroPanel(UIWidget panel, JsonTree hero)
    {
        // 英雄头像
        XViewBox viewBox = panel.GetComponentInChildren<XViewBox>();
        viewBox.SetHero(hero);
        viewBox.showTip = false;

        GameObject nameArea = panel.gameObject.FindSubObject("NameArea");
        
        // 英雄名称
        nameArea.GetWidget<UILabel>("HeroName").SetTextKey(hero.GetString("name"));

        // 天赋
        string key = HeroController.GetTalentSpriteName(hero);
        nameArea.GetWidget<UISprite>("Talent").SetSpriteName(key);

        // 等级
        panel.GetWidget<UILabel>("Level").text = "Lv." + hero.GetString("level");

        // 经验条
        panel.GetComponentInChildren<XGrowSlideBar>().SetTargetValue(
            hero.GetInt("exp"), 
            hero.GetInt("level"), 
            m_heroCtrl.maxHeroLevel,
            HeroController.s_heroGrowList);

        string uid = hero.GetString("uid");
        int heroCanAddMaxExp = m_heroCanAddMaxExp.GetInt(uid);
        // A zero snapshot means the hero can take no exp, so the full tip shows from the start.
        if (heroCanAddMaxExp == 0)
            panel.gameObject.FindSubObject("FullExpTips").SetActive(true);
        else
            panel.gameObject.FindSubObject("FullExpTips").SetActive(false);
    }

    private void UseExpItem(JsonTree hero, UIWidget panel, bool pressed)
    {
        if (m_itemCount == 0) // 道具不足
        {
            UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_error_item_use_up"), Localization.Get(m_item.GetString("name"))));
            return;
        }

        string uid = hero.GetString("uid");
        // NOTE. 注意为英雄赋经验时，使用打开界面时记录的最大经验
        int heroCanAddMaxExp = m_heroCanAddMaxExp.GetInt(uid);

        int heroUseItemCount = m_heroUseItemInfo.GetInt(uid);
        // Exp queued for this hero so far, e.g. 2 items of 200 queue 400. With a maximum of 500
        // the third item is still allowed (400 < 500) and the fourth is refused (500 <= 600), so
        // queued exp can pass the maximum by less than one item.
        int heroAddExpCount = heroUseItemCount * m_itemAddExp;
        // NOTE. 当已经使用的道具数量etc点击到底，则表示已经满足
        if (heroCanAddMaxExp <= heroAddExpCount)
        {
            UIMgr.instance.ShowMessage("s_error_hero_exp_max");
            return;
        }

        if (pressed)
        {
            // Only holds are throttled. For example, a maximum of 1000, a grow entry of 300 and
            // items of 200 give a threshold of 700. Holding adds items up to 800; the next repeat
            // sees 800 > 700 with a baseline below 700, so it records 800 and cancels the press. A
            // new hold reads 800 as its baseline and goes on, and taps skip this check.
            int processMaxNeedExp = heroCanAddMaxExp - m_heroMaxLevelNeedExp;
            if (heroAddExpCount > processMaxNeedExp // 点击当前英雄升级到可以升级的最大经验之后会出现满级情况
                && m_heroLastAddExpCount < processMaxNeedExp)   // 且上一次点击英雄后还未到达上界
            {
                m_heroLastAddExpCount = heroAddExpCount;
                panel.GetComponent<XRepeatButton>().CancelPress();
                return;
            }
        }

        // Only local state changes from here on; the real items are used in OnClose.
        m_itemCount--;
        heroUseItemCount++;
        m_heroUseItemInfo.SetInt(hero.GetString("uid"), heroUseItemCount);
        
        panel.GetComponentInChildren<XGrowSlideBar>().AddValue(m_itemAddExp, true);
        // 动态显示英雄经验等级变化
        panel.GetWidget<UILabel>("Level").text = "Lv." + m_heroCtrl.GetAddExpHeroLevel(hero, heroUseItemCount * m_itemAddExp);
        // Shows the full tip as soon as queued exp reaches the snapshot maximum, matching the
        // refusal check above.
        if (heroCanAddMaxExp <= heroUseItemCount * m_itemAddExp) // 觉得使用此道具会有经验溢出
        {
            panel.gameObject.FindSubObject("FullExpTips").SetActive(true);
        }

        // 显示使用英雄道具数
        var obj = panel.gameObject.FindSubObject("HadAddItem");
        obj.SetActive(true);
        obj.GetComponent<UILabel>().text = "X " + heroUseItemCount.ToString();

        obj.GetComponent<UIWidget>().alpha = 1;
        // Fades the count label out over one second; the alpha reset above restarts the fade on
        // every use.
        TweenAlpha.Begin(obj, 1, 0);
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);

        // An unchanged count means nothing was queued, so no request is made.
        if (m_itemCount != m_itemMaxCount)
        {
            m_itemCtrl.UseExpItem(m_item, m_heroUseItemInfo);
        }
    }
}
