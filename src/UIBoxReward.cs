/*
 * Shows the items won from an opened box, an exploration or a lottery, one at a time, and then
 * offers OK and retry buttons. A static OpenBoxRewardUI packs the reward type, item list, resource
 * reward and userdata into the show event. OnShow unpacks them and starts StartAnimation. That
 * fills every slot, draws the top bar and the cost buttons, and then hides the slots again so a
 * TimeSequence can reveal them one by one. The sequence pauses on hero or type-6 items while a
 * separate screen opens, and it shows the buttons only after the last item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIBoxReward : XUI
{
    private UIBoxReward()
    {
        m_clickThrough = true;
        modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
    }

    /// <summary>
    /// World position each item's view box starts its reveal from; it is read in OnShow.
    /// </summary>
    private Vector3 m_itemDisplayPos;
    private TimeSequence m_timeSeq;
	private JsonTree m_resourceReward;

	/// <summary>
	/// One entry per slot, each with an "id", a "type" and, for plain items, a "count"; the
	/// shuffled overload below gives every entry a count of 1.
	/// </summary>
	private List<JsonTree> m_itemIDList;
	private JsonTree m_userdata;
    /// <summary>
    /// Either "explore" or "lottery"; it picks the top bar, the cost icon and what the retry button
    /// does.
    /// </summary>
    private string m_type;

    GameObject m_itemScrollPanel;
    /// <summary>
    /// Looked up on first use and cached.
    /// </summary>
    GameObject itemScrollPanel
    {
        get
        {
            if (m_itemScrollPanel == null)
            {
                m_itemScrollPanel = gameObject.FindSubObjectRecursive("ItemScrollPanel");
            }
            return m_itemScrollPanel;
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

	/// <summary>
	/// Hides both top-bar areas so that UpdateTopBar can show only the one that fits the current
	/// type.
	/// </summary>
	private void ClearUI()
	{
		gameObject.FindSubObjectRecursive("GiftItems").SetActive(false);
		gameObject.FindSubObjectRecursive("ResourceReward").SetActive(false);	
	}

	protected override void OnShow (XEvent ev)
    {
        try
        {
            base.OnShow(ev);

            m_itemIDList = ev.ps.GetObject("itemIDList") as List<JsonTree>;
            m_resourceReward = ev.ps.GetSubJsonTree("resourceReward");
			m_userdata = ev.ps.GetSubJsonTree("userdata");
            m_type = ev.ps.GetString("type");
            m_itemDisplayPos = gameObject.FindSubObjectRecursive("ItemDisplayPos").transform.position;
			ClearUI();
            StartAnimation();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    private void StartAnimation()
    {
		// SetItem turns every slot and its Info label on; StartItemAnimation then turns them off
		// again so the timed reveal starts from an empty list.
		UpdateTopBar ();
        XList xl = xWidget<XList>("ItemList");
        xl.Resize(m_itemIDList.Count);
        for (int i = 0; i < m_itemIDList.Count; ++i)
        {
            SetItem(m_itemIDList[i], xl[i]);
        }

        var funcBtn = gameObject.FindSubObjectRecursive("FuncBtn");
        // UpdateFuncBtns itself activates FuncBtn, so it must be hidden after this call; the
        // finish callback shows it again once the last item has appeared.
        UpdateFuncBtns();
        funcBtn.SetActive(false);
        StartItemAnimation(xl, delegate (object userdata, int __no)
        {
            funcBtn.SetActive(true);
        });
    }

    private void StartItemAnimation(XList xl, TimeSequenceCallBack finishCB)
    {
        foreach (UIWidget xItemPanel in xl)
        {
            xItemPanel.gameObject.SetActive(false);
            xItemPanel.gameObject.FindSubObject("Info").SetActive(false);
        }

        m_timeSeq = gameObject.CheckAddComponent<TimeSequence>();
        m_timeSeq.Clear();

        // Time grows as actions are added, so each one is scheduled after the one before. Three
        // plain items are shown at 0, 0.3 and 0.6, with finishCB at 0.9. A hero in the first slot
        // adds 0.1: its pause fires at 0.1, and the later items move to 0.4 and 0.7.
        float time = 0.0f;
        float itemInterval = 0.3f;
        float animationTime = 0.1f;

		itemScrollPanel.GetComponentInChildren<UIScrollView>().ResetPosition();
        int itemNo = 0;
        foreach (UIWidget xItemPanel in xl)
        {
			// A fresh local for each pass, so each delayed delegate reveals its own panel and not
			// the last one in the loop.
			UIWidget xItem = xItemPanel;

			m_timeSeq.AddDelayedAction(time, null, delegate (object userdata, int __no)
			{
				ShowItem(xItem, 0.1f);
			});

            var item = m_itemIDList[itemNo];

            string type;
            bool isHeroMemory;
            bool isHeroStone;

            type = item.GetString("type");
            isHeroMemory = type == "hero";
            isHeroStone = type == "hero_stone";

            if (isHeroMemory || isHeroStone)
            {
                string memoryID = item.GetString("id");
                time += animationTime;
                m_timeSeq.AddDelayedAction(time, null, delegate (object userdata, int __no)
				{
					// Holds the sequence while the hero screen is up; nothing after this point
					// runs until m_timeSeq.Resume is called.
					m_timeSeq.Pause();
					ShowGetHeroUI(item);
				});
            }
            else
            {
                JsonTree itemCfg = ConfigManager.GetConfig("item", item.GetString("id"));

                if (itemCfg.GetInt("type") == (int)ITEM_TYPE.FINDING)
                {
                    time += animationTime;
                    m_timeSeq.AddDelayedAction(time, null, delegate(object userdata, int __no)
                    {
                        m_timeSeq.Pause();
                        ShowFindingUI(itemCfg);
                    });
                }
            }

            time += itemInterval;

            itemNo++;
        }
        m_timeSeq.AddDelayedAction(time, null, finishCB);
        m_timeSeq.Begin();
    }

    /// <summary>
    /// Moves the view box to the shared display point, rotated by -180 degrees. On the next frame
    /// it shrinks it to 0.2 and tweens position, scale and rotation back to the slot over the given
    /// time. The Info label appears only when the position tween ends.
    /// </summary>
    private void ShowItem(UIWidget xItemPanel, float time)
    {
        xItemPanel.gameObject.SetActive(true);
        var xItem = xItemPanel.gameObject.FindSubObject("viewbox");
        var oldPos = xItem.transform.position;
        xItem.transform.position = m_itemDisplayPos;
        xItem.transform.localRotation = Quaternion.AngleAxis(-180, Vector3.forward);
        
        NextFrame(delegate (XEvent o)
        {
            xItem.transform.localScale = 0.2f * Vector3.one;
            // The last argument makes oldPos a world position, which matches the
            // transform.position it was read from.
            var tp = TweenPosition.Begin(xItem.gameObject, time, oldPos, true);
            tp.SetOnFinished(delegate()
            {
                xItemPanel.gameObject.FindSubObject("Info").SetActive(true);
            });
            TweenScale.Begin(xItem.gameObject, time, Vector3.one);
            TweenRotation.Begin(xItem.gameObject, time, Quaternion.AngleAxis(0, Vector3.forward));
        });
	}

    private void ShowFindingUI(JsonTree item)
    {
        UIMgr.instance.ShowUI ("FindingUI", item);
    }

    private void ShowGetHeroUI(JsonTree item)
    {
        UIGetHero.Show(item);
    }

    /// <summary>
    /// Continues a sequence that was paused for the hero or finding screen.
    /// </summary>
    private void NotifyResumeAnimation()
    {
        m_timeSeq.Resume ();
    }


    /// <summary>
    /// Fills one slot. Heroes take their config from "object", hero stones take theirs from the
    /// first decompose_item entry, and other items use their own id and count. The label shows the
    /// config's name key.
    /// </summary>
    private void SetItem(JsonTree item, UIWidget xItemPanel)
    {
        bool isMemory = item.GetString("type") == "hero";
        bool isHeroStone = item.GetString("type") == "hero_stone";

        xItemPanel.gameObject.SetActive(true);
        xItemPanel.gameObject.FindSubObject("Info").SetActive(true);
		var vb = xItemPanel.GetComponentInChildren<XViewBox> ();
		vb.showCount = true;

		JsonTree itemCfg;

        if (isMemory)
        {
			var memoryID = item.GetString ("id");
			itemCfg = ConfigManager.GetConfig ("object", memoryID);
			vb.SetHero (itemCfg);
        }
        else if (isHeroStone)
        {
            // 英雄碎片,类似气虚，补充了分解物数据, 所以显示的时候显示分解物
            var idcountlist = item.GetStringList("decompose_item");
            itemCfg = ConfigManager.GetConfig("item", idcountlist[0]);
            // decompose_item is read as [item id, count]; the count string is parsed as an int.
            vb.SetItem(idcountlist[0], Convert.ToInt32(idcountlist[1]));
        }
        else
        {
			var itemID = item.GetString ("id");
			int itemCount = item.GetInt ("count");

			itemCfg = ConfigManager.GetConfig ("item", itemID);
			vb.SetItem(itemID, itemCount);
        }

        xItemPanel.GetWidget<UILabel>("Info").SetTextKey(itemCfg.GetString("name"));
        
        if(isMemory || isHeroStone)
        {
            xItemPanel.gameObject.FindSubObjectRecursive("Highlight").SetActive(true);
        }
        else
        {
            // Besides heroes and hero stones, an item is highlighted when its quality is above 3
            // or its type is HERO_MEMORY or FINDING.
            ITEM_TYPE itemType = (ITEM_TYPE)(itemCfg.GetInt("type"));

            if (itemCfg.GetInt("quality") > 3 || itemType == ITEM_TYPE.HERO_MEMORY || itemType == ITEM_TYPE.FINDING)
            {
                xItemPanel.gameObject.FindSubObjectRecursive("Highlight").SetActive(true);
            }
            else
            {
                xItemPanel.gameObject.FindSubObjectRecursive("Highlight").SetActive(false);
            }
        }
    }
    
	/// <summary>
	/// For explore it shows the medal and actor-exp gains. For lottery it lists the extra "gifts"
	/// from userdata, each with its count. Any other type leaves both areas hidden by ClearUI.
	/// </summary>
	void UpdateTopBar ()
	{
        if (m_type == "explore")
        {
            UpdateResourceRewardInfo();
        }
        else if (m_type == "lottery")
        {
            var giftList = m_userdata.GetSubJsonTreeList("gifts");
            var giftItems = gameObject.FindSubObjectRecursive("GiftItems");
            giftItems.SetActive(true);
            var xList = giftItems.GetWidget<XList>("GiftItemList");
            xList.Resize(giftList.Count);
            for (int i = 0; i < giftList.Count; ++i)
            {
				var vb = xList[i].GetComponentInChildren<XViewBox> ();
				vb.showCount = true;
                var gift = giftList[i];
				vb.SetItem(gift.GetString ("id"), gift.GetInt ("count"));
            }
        }
	}

    private void UpdateResourceRewardInfo()
    {
        gameObject.FindSubObjectRecursive("ResourceReward").SetActive(true);
        SetResourceItem("AddMedal", m_resourceReward.GetInt("medal"), "+ " + m_resourceReward.GetString("medal"));
        SetResourceItem("AddActorExp", m_resourceReward.GetInt("actor_exp"), "+ " + m_resourceReward.GetString("actor_exp"));
    }

    /// <summary>
    /// A value of zero or less hides the row. For example, medal 50 shows "+ 50", while actor_exp 0
    /// hides AddActorExp.
    /// </summary>
    void SetResourceItem(string objName, int value, string str)
    {
        GameObject item = gameObject.FindSubObjectRecursive(objName);
        if (value > 0)
        {
            item.SetActive(true);
            item.GetWidget<UILabel>("Value").text = str;
        }
        else
        {
            item.SetActive(false);
        }
    }

    void UpdateFuncBtns()
    {
        GameObject funcBtn = gameObject.FindSubObjectRecursive("FuncBtn");
        funcBtn.SetActive(true);
        GameObject costResource = funcBtn.FindSubObject("CostResource");
        
        if (m_type == "explore")
        {
            // 标题
            xLabel("Title").SetTextKey("s_explore");

            costResource.GetWidget<UISprite>("Icon").SetSpriteName("icon_energy");

            costResource.GetWidget<UILabel>("Value").text = m_userdata.GetString("need_energy");

            funcBtn.GetWidget<UILabel>("TryAgain").SetTextKey("s_retry_explore");

            funcBtn.GetWidget<UIButton>("OK").SetListener(delegate ()
            {
                // For explore, closing also closes the open-box screen behind this one.
                CloseUI();
                UIOpenBox.CloseBox();
            });

            funcBtn.GetWidget<UIButton>("TryAgain").SetListener(delegate ()
            {
                CloseUI();
                UIOpenBox.CloseBox();
                // The retry closes both screens first and then asks ExploreUI to start a new
                // exploration.
                UIMgr.instance.OnEvent("ExploreUI", "StartExplore", null);
            });
        }
        else if (m_type == "lottery")
        {
            string lotteryID = m_userdata.GetString("lottery_id");
            // Decides both the retry label and whether the ten-draw price formula applies.
            bool consecTen = m_userdata.GetBool("consec_ten");
            if (consecTen)
            {
                funcBtn.GetWidget<UILabel>("TryAgain").SetTextKey("s_retry_buy_ten");
            }
            else
            {
                funcBtn.GetWidget<UILabel>("TryAgain").SetTextKey("s_retry_buy_once");
            }

            var cfg = ConfigManager.GetConfig("lottery", lotteryID);

            if (cfg.GetInt("currency") == 1)
            {
                // 标题
                xLabel("Title").SetTextKey("s_money_lottery");

                int moneyValue = cfg.GetInt("need_currency");

                if (consecTen)
                {
                    // Ten draws cost 10 × discount × single price, rounded. For example, a price
                    // of 100 with consec_discount 0.9 gives 900.
                    moneyValue = Mathf.RoundToInt(10 * cfg.GetFloat("consec_discount") * moneyValue);
                }
                costResource.GetWidget<UISprite>("Icon").SetSpriteName("Icon_coin");
                costResource.GetWidget<UILabel>("Value").text = moneyValue.ToString();
            }
            else
            {
                // 标题
                xLabel("Title").SetTextKey("s_diamond_lottery");

                int diamondValue = cfg.GetInt("need_currency");

                if (consecTen)
                {
                    diamondValue = Mathf.RoundToInt(10 * cfg.GetFloat("consec_discount") * diamondValue);
                }
                costResource.GetWidget<UISprite>("Icon").SetSpriteName("Icon_diamond");
                costResource.GetWidget<UILabel>("Value").text = diamondValue.ToString();
            }

            funcBtn.GetWidget<UIButton>("OK").SetListener(delegate ()
            {
                CloseUI();
            });

            funcBtn.GetWidget<UIButton>("TryAgain").SetListener(delegate ()
            {
                CloseUI();
                // Starts the same lottery again with the same one-or-ten choice.
                UILottery.StartLottery(lotteryID, consecTen);
            });
        }
    }

    /// <summary>
    /// Turns each ID_Count into that many single-count entries and then shuffles them. For example,
    /// {A,2} and {B,1} become A, A, B in a random order. A count of 0 adds nothing.
    /// </summary>
    public static void OpenBoxRewardUI(string type, List<ID_Count> itemIDCountList, JsonTree resourceReward, JsonTree userdata)
    {
        var itemIDList = new List<JsonTree>();
        foreach (var idCount in itemIDCountList)
        {
            for (int i = 0; i < idCount.count; ++i)
            {
                itemIDList.Add(JsonTree.Create("id", idCount.id, "count", 1));
            }
        }
        XUtil.Shuffle(itemIDList);
        OpenBoxRewardUI(type, itemIDList, resourceReward, userdata);
    }

	public static void OpenBoxRewardUI(string type, List<JsonTree> itemIDList, JsonTree resourceReward, JsonTree userdata)
    {
        // The key names here are the ones OnShow reads back from ev.ps.
        UIMgr.instance.ShowUI("BoxRewardUI", JsonTree.Create("type", type, "itemIDList", itemIDList, "resourceReward", resourceReward, "userdata", userdata));
    }
}
