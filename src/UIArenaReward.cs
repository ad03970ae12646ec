/*
 * Post-battle summary for the arena. OnShow reads the results from the event parameters, picks the
 * success or failure background, and hides the content panels; a stamp effect then plays, and when
 * it ends the content is revealed. A TimeSequence then shows, in this order: the title progress,
 * the combat stars, the win-streak stars, the dropped items one by one, and the buttons. Panel
 * references are looked up lazily by child name and cached. Closing the screen returns the game
 * state to the previous UI.
 */
using System;
using UnityEngine;

/**
 * @brief  竞技场战斗结算界面
 */
public class UIArenaReward : XUI
{
	private UIArenaReward()
	{
		// Opens as a modal over a darkened backdrop.
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}
	
	/// <summary>
	/// Battle result as sent by the caller; only the value "success" counts as a win.
	/// </summary>
	private string m_result;
	/// <summary>
	/// Signed star change shown on the nobility panel; it also sets how long the combat-reward step
	/// waits before the next step.
	/// </summary>
	private int m_reward_stars;
	private int m_combat_rewards;
	/// <summary>
	/// Win-streak stars; zero or less shows the empty text, and the value also adds delay before
	/// the items.
	/// </summary>
	private int m_consecStars;
	/// <summary>
	/// Single drop entry with an "id" and a "count"; count copies of that one item are shown.
	/// </summary>
	private JsonTree m_dropItems;
	
    /// <summary>
    /// Diamonds for weekly rank progress; the rank prompt only appears when this is above zero.
    /// </summary>
    private int m_rankPercentDiamonds;
    private float m_highRankPercent;
    private float m_currentRankPercent;
	
	private PropController m_psCtrl;
	private HeroController m_heroCtrl;
	private ArenaController m_arenaCtrl;
	
	private GameObject m_xResultObj;
	private GameObject m_xContentObj;
	
	private GameObject m_xNobility;
	private GameObject m_xCombatRewards;
	private GameObject m_xConsecRewards;
	private GameObject m_xConsecWin;
	private GameObject m_xItems;
	private GameObject m_xItemList;
	private GameObject m_xItemTitle;
	private GameObject m_xFuncBtns;
	private GameObject m_xSuccessBg;
	private GameObject m_xFailBg;

	/// <summary>
	/// Lazily finds and caches the "Content" child; the combat, streak and streak-win panels are
	/// looked up under it.
	/// </summary>
	private GameObject xContentObj
	{
		get
		{
			if (m_xContentObj == null)
			{
				m_xContentObj = GameObjectEx.FindSubObjectRecursive(gameObject, "Content");
			}
			return m_xContentObj;
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
	}
	
	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);
		
		m_result = e.ps.GetString("result");
		m_reward_stars = e.ps.GetInt("reward_stars");
		m_combat_rewards = e.ps.GetInt("combat_rewards");
		m_consecStars = e.ps.GetInt("consec_stars");
		m_dropItems = e.ps.GetSubJsonTree("drop_item");
		
		m_rankPercentDiamonds = e.ps.GetInt("arena_rank_weekly_diamonds");
		m_highRankPercent = e.ps.GetFloat("highest_rank_percent");
		m_currentRankPercent = e.ps.GetFloat("current_rank_percent");
		
		m_psCtrl = GlobalManager.main_actor.GetPropController();
		m_heroCtrl = GlobalManager.main_actor.GetHeroController();
		m_arenaCtrl = GlobalManager.main_actor.GetArenaController();
		
		m_xResultObj = GameObjectEx.FindSubObjectRecursive(gameObject, "Result");
		m_xResultObj.SetActive(false);
		
		// The background is chosen before the animation starts, so it is visible during the stamp
		// effect.
		if (m_result == "success")
		{
            xSuccessBg.SetActive(true);
            xFailBg.SetActive(false);
		}
		else
		{
            xSuccessBg.SetActive(false);
            xFailBg.SetActive(true);
		}
		StartAnimation();
	}

	private void StartAnimation()
	{
		ClearContent();
		
		ShowResult(m_result, delegate() {
			// If the screen was closed while the stamp played, the content timeline is not
			// started.
			if (!gameObject.activeInHierarchy)
				return;
			
			ShowContent();
		});
	}

	private void ShowResult(string result, EventDelegate.Callback cb)
	{
		m_xResultObj.SetActive(true);
		GameObject success = GameObjectEx.FindSubObject(m_xResultObj,"Success");
		GameObject fail = GameObjectEx.FindSubObject(m_xResultObj, "Fail");
		if (result == "success")
		{
			success.SetActive(true);
			fail.SetActive(false);
		}
		else
		{
			success.SetActive(false);
			fail.SetActive(true);
		}
		// The stamp effect on the result object runs cb when it finishes, which is what starts
		// ShowContent.
		UIMgr.StampEffect(m_xResultObj, cb);
	}

	private void ShowContent()
	{
		UpdateUI();
	}

	private void ClearContent()
	{
		xNobilityPanel.SetActive(false);
		xCombatRewards.SetActive(false);
		xConsecRewards.SetActive(false);
		GameObjectEx.FindSubObject(xItemPanel, "ItemTitle").SetActive(false);

		GameObjectEx.FindSubObjectRecursive(xItemPanel, "ItemList").SetActive(false);
		xConsecWin.SetActive(false);
		xFuncBtns.SetActive(false);
	}

    private void UpdateUI()
    {
        try
        {
			// The same TimeSequence component is reused across shows and cleared here, so actions
			// left from an earlier show do not fire again.
			TimeSequence ts = gameObject.CheckAddComponent<TimeSequence>();
    		ts.Clear();

			float curState = 0;

			UpdateNobility();

			// Timeline in seconds: combat rewards at 0.5, streak rewards after a further 0.5 per
			// reward star, items after a further 0.5 per streak star. Example: 2 reward stars and
			// 1 streak star put combat at 0.5, streak at 1.5, and the item base at 2.0.
			curState += 0.5f;
			UpdateCombatRewards(ts, curState);

			curState += (float)Mathf.Abs(m_reward_stars) * 0.5f;
			UpdateConsecRewards(ts, curState);

			curState += (float)m_consecStars * 0.5f ;
            
            // The list is activated only so GetComponentInChildren can find the XList, which Unity
            // skips on inactive objects. Rows are then sized and hidden, and the list is hidden
            // again until the first item appears.
            xItemList.SetActive(true);
            XList listV = xItemList.GetComponentInChildren<XList>();
            int count = m_dropItems.GetInt("count");
            listV.Resize(count);
            foreach (UIWidget item in listV)
            {
                item.gameObject.SetActive(false);
            }
            xItemList.SetActive(false);

			string itemID  = m_dropItems.GetString("id");
            for (int i = 0; i < count; i = i + 1 )
            {
                UIWidget xItem = listV[i];
                // Item i appears at base + 0.2 × (i + 1), e.g. base 2.0 with 3 items gives 2.2,
                // 2.4 and 2.6. xItem is declared inside the loop, so each delegate captures its
                // own row.
                ts.AddDelayedAction(curState + (float)0.2 * (i+1), null, delegate{
                    AddItem(xItem, itemID);
                });
            }    

			// Buttons appear at base + 0.5, e.g. 2.5 in the example above, and the rank prompt
			// check runs at the same moment.
			ts.AddDelayedAction(curState + 0.5f, null, delegate {
				xFuncBtns.SetActive(true);
				NGUIEx.SetListener(xFuncBtns.GetWidget<UIButton>("Back"), delegate(){
					CloseUI();
				});
                CheckShowRankPercentRewardsUI();
			});

			ts.Begin();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void CheckShowRankPercentRewardsUI()
    {
        // Shown only when some rank diamonds were earned; zero or negative skips the prompt.
        if (m_rankPercentDiamonds > 0)
        {
            UIArenaRankPrompt.Show(m_highRankPercent, m_currentRankPercent, m_rankPercentDiamonds);
        }
    }

    private GameObject xNobilityPanel
    {
        get
        {
            if (m_xNobility == null)
            {
                m_xNobility = GameObjectEx.FindSubObjectRecursive(gameObject, "Nobility");
            }
            return m_xNobility;
        }
    }

    private void UpdateNobility()
    {
        JsonTree nobility = m_arenaCtrl.nobility;

        xNobilityPanel.SetActive(true);
        GameObjectEx.FindSubObject(xNobilityPanel, "NobilityName").GetComponent<UILabel>().SetTextKey(nobility.GetString("name"));
        XSmoothSlideBar slice = xNobilityPanel.GetComponentInChildren<XSmoothSlideBar>();
        // The bar targets stars over needed stars, e.g. 4 of 10 gives 0.4 and the label reads
        // "4/10"; the false argument is passed to SetTargetValue unchanged.
        slice.SetTargetValue((float)m_psCtrl.GetInt("arena.stars") / (float)nobility.GetInt("need_stars"), false);
        slice.SetText(m_psCtrl.GetInt("arena.stars") + "/" + nobility.GetInt("need_stars"));
        // A negative change shows SubMedal, e.g. -2 reads "- 2"; zero and above show AddMedal, so
        // no change reads "+ 0".
        if (m_reward_stars < 0)
        {
            GameObjectEx.FindSubObject(xNobilityPanel, "AddMedal").SetActive(false);
            GameObject sub = GameObjectEx.FindSubObject(xNobilityPanel, "SubMedal");
            sub.SetActive(true);
            sub.GetComponentInChildren<UILabel>().text = "- " + Mathf.Abs(m_reward_stars);
        }
        else
        {
            GameObjectEx.FindSubObject(xNobilityPanel, "SubMedal").SetActive(false);
            GameObject sub = GameObjectEx.FindSubObject(xNobilityPanel, "AddMedal");
            sub.SetActive(true);
            sub.GetComponentInChildren<UILabel>().text = "+ " + Mathf.Abs(m_reward_stars);
        }
    }

    private GameObject xCombatRewards
    {
        get
        {
            if (m_xCombatRewards == null)
            {
                m_xCombatRewards = GameObjectEx.FindSubObject(xContentObj, "CombatRewards");
            }
            return m_xCombatRewards;
        }
    }

    private void UpdateCombatRewards(TimeSequence seq, float time)
    {
        seq.AddDelayedAction(time, null, delegate {
            xCombatRewards.SetActive(true);
            
            // Zero goes to the add branch; both branches pass the absolute value, so the sign is
            // carried only by which star object is shown.
            if (m_combat_rewards >= 0)
            {
                GameObjectEx.FindSubObject(xCombatRewards, "SubStarLevel").SetActive(false);
                GameObject obj = GameObjectEx.FindSubObject(xCombatRewards, "AddStarLevel");
                obj.SetActive(true);
                obj.GetComponentInChildren<XStarLevel>().SetStarLevel(Mathf.Abs(m_combat_rewards), "1");
            }
            else
            {
                GameObjectEx.FindSubObject(xCombatRewards, "AddStarLevel").SetActive(false);
                GameObject obj = GameObjectEx.FindSubObject(xCombatRewards, "SubStarLevel");
                obj.SetActive(true);
                obj.GetComponentInChildren<XStarLevel>().SetStarLevel(Mathf.Abs(m_combat_rewards), "1");
            }
        });
    }

    private GameObject xConsecRewards
    {
        get
        {
            if (m_xConsecRewards == null)
            {
                m_xConsecRewards = GameObjectEx.FindSubObject(xContentObj, "ConsecRewards");
            }
            return m_xConsecRewards;
        }
    }

    private GameObject xConsecWin
    {
        get
        {
            if (m_xConsecWin == null)
            {
                m_xConsecWin = GameObjectEx.FindSubObject(xContentObj, "ConsecWin");
            }
            return m_xConsecWin;
        }
    }

    private void UpdateConsecRewards(TimeSequence seq, float time)
    {
        seq.AddDelayedAction(time, null, delegate {
            xConsecRewards.SetActive(true);
            xConsecWin.SetActive(true);
            XTitleLable ctrl = xConsecWin.GetComponent<XTitleLable>();
            ctrl.SetText(m_psCtrl.GetString("arena.consec_wins"));

            // 有星级奖励
            if (m_consecStars > 0)
            {
                GameObjectEx.FindSubObject(xConsecRewards, "Desc").SetActive(false);
                GameObject sum = GameObjectEx.FindSubObject(xConsecRewards, "AddStarLevel");
                sum.SetActive(true);
                sum.GetComponentInChildren<XStarLevel>().SetStarLevel(m_consecStars, "1");
                ctrl.SetValueColor(XColorTable.NameToColor("yellow"));
            }
            else
            {
                GameObjectEx.FindSubObject(xConsecRewards, "AddStarLevel").SetActive(false);
                GameObject desc = GameObjectEx.FindSubObject(xConsecRewards, "Desc");
                desc.SetActive(true);
                desc.GetComponentInChildren<UILabel>().SetTextKey("s_empty");
                ctrl.SetValueColor(XColorTable.NameToColor("red"));
            }
        });
    }

    private GameObject xItemPanel
    {
        get
        {
            if (m_xItems == null)
            {
                m_xItems = GameObjectEx.FindSubObjectRecursive(gameObject, "Items");
            }
            return m_xItems;
        }
    }

    private GameObject xItemList
    {
        get
        {
            if (m_xItemList == null)
            {
                m_xItemList = GameObjectEx.FindSubObjectRecursive(gameObject, "ItemList");
            }
            return m_xItemList;
        }
    }

    private GameObject xItemTitle
    {
        get
        {
            if (m_xItemTitle == null)
            {
                m_xItemTitle = GameObjectEx.FindSubObjectRecursive(gameObject, "ItemTitle");
            }
            return m_xItemTitle;
        }
    }

    private GameObject xFuncBtns
    {
        get
        {
            if (m_xFuncBtns == null)
            {
                m_xFuncBtns = GameObjectEx.FindSubObjectRecursive(gameObject, "FuncBtns");
            }
            return m_xFuncBtns;
        }
    }

    private GameObject xSuccessBg
    {
        get
        {
            if (m_xSuccessBg == null)
            {
                m_xSuccessBg = GameObjectEx.FindSubObjectRecursive(gameObject, "SuccessBg");
            }
            return m_xSuccessBg;
        }
    }

    private GameObject xFailBg
    {
        get
        {
            if (m_xFailBg == null)
            {
                m_xFailBg = GameObjectEx.FindSubObjectRecursive(gameObject, "FailBg");
            }
            return m_xFailBg;
        }
    }

    private void AddItem(UIWidget xItem, string itemID)
    {
        // The first item to appear reveals the title and the list; the activeSelf checks make
        // later items leave them alone.
        if (!xItemTitle.activeSelf)
        {
            xItemTitle.SetActive(true);
        }
		
		if(!xItemList.activeSelf)
		{
			xItemList.SetActive(true);
		}

        xItem.gameObject.SetActive(true);
        XViewBox viewbox = xItem.GetComponentInChildren<XViewBox>();
		
        viewbox.SetItem(itemID);

        // One frame after SetItem, the box is set to twice its resting scale and tweened back to
        // that scale over 0.2 seconds.
        NextFrame(delegate(XEvent o)
        {
            Vector3 scale = viewbox.transform.localScale;
            Vector3 scale2 = scale * 2f;
            viewbox.transform.localScale = scale2;
            TweenScale.Begin(viewbox.gameObject, 0.2f, scale);
        });
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
		// Closing hands control back to the game's current state so it restores the UI that was
		// open before.
		GlobalManager.instance.currentState.ReturnToLastUI();
	}
}
