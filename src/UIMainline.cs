/*
 * Shows the mainline map as pages of areas, each page listing that area's dungeons with star
 * progress. A center-on-scroll view reports the current page. Its listener updates the title, the
 * area's star bar and reward boxes, and hides the previous and next buttons at the ends. Activated
 * dungeons open DungeonUI. Star boxes open once the area's star ratio reaches their third;
 * otherwise they show their contents and how many stars are still missing.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class UIMainline : XUI
{
	private MainlineController m_mainlineCtrl;
	private PropController m_psCtrl;

    private UICenterXListOnScrollView m_centerXlist;
    private GameObject preBtn;
    private GameObject nextBtn;

	private UIMainline()
    {
		isNeedGoBack = true;
		uiType = UI_TYPE.FULL_SCREEN;
		modal = MODAL_TYPE.MODAL_WITH_BLUR;
    }

	protected override void OnStart()
	{
		base.OnStart();

        preBtn = xSubObject("PreBtn");
        nextBtn = xSubObject("NextBtn");

        // The null checks cover clicks that arrive before OnShow has assigned m_centerXlist.
        preBtn.GetComponent<UIButton>().SetListener(() => {
            if (m_centerXlist != null)
            {
                m_centerXlist.CenterPre();
            }
        });

        nextBtn.GetComponent<UIButton>().SetListener(() =>
        {
            if (m_centerXlist != null)
            {
                m_centerXlist.CenterNext();
            }
        });
    }

	protected override void OnShow(XEvent e)
    {
		base.OnShow(e);

		UIMgr.instance.ShowUI("SystemBar");

		m_mainlineCtrl = GlobalManager.main_actor.GetMainlineController();
		m_psCtrl = GlobalManager.main_actor.GetPropController();

        var guideCtrl = GlobalManager.main_actor.GetGuideController();

        m_centerXlist = this.xWidget<UICenterXListOnScrollView>("SubPanel");

        UpdateUI();

        guideCtrl.OnMainlineUIShow();
	}

	private void UpdateUI()
	{
		try
		{
			var areaList = xWidget<XList>("AreaList");
			var list = m_mainlineCtrl.GetAreaList();

			areaList.Resize(list.Count);

			for (int index = 0; index < list.Count; index++)
			{
				JsonTree area = list[index];
                UIWidget xarea = areaList[index];
				UpdateDungeons(area, xarea);
			}

            // The listener is set before Recenter; pageIndex indexes the same area list used to
            // build the pages.
            m_centerXlist.SetListener((child, pageCount, pageIndex) =>
            {
                UpdateTitle(list[pageIndex]);
                UpdateAchievement(list[pageIndex]);

                // Next hides on the last page and previous on the first; with a single page, both
                // are hidden.
                if (pageIndex == (pageCount-1))
                {
                    nextBtn.SetActive(false);
                }
                else
                {
                    nextBtn.SetActive(true);
                }

                if (pageIndex == 0)
                {
                    preBtn.SetActive(false);
                }
                else
                {
                    preBtn.SetActive(true);
                }
            });

            m_centerXlist.Recenter();
		}
		catch (System.Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

    private void UpdateTitle(JsonTree area)
    {
        xLabel("Title").SetTextKey(area.GetString("name"));
    }

	private void UpdateDungeons(JsonTree area, UIWidget xarea)
	{
		var dungeons = m_mainlineCtrl.GetDungeonList(area);
		var offDungeonList = xarea.GetComponent<XList>();
		offDungeonList.Resize(dungeons.Count);

		for (int i = 0; i < dungeons.Count; i++)
		{
			var xdungeon = offDungeonList[i].GetComponent<XDungeon>();

			JsonTree dungeon = dungeons[i];
			xdungeon.SetDungeon(dungeon);
            xdungeon.name = dungeon.GetString("id");

			// Activated dungeons open DungeonUI with area and dungeon ids and show current and
			// total stars; the others are grayed and disabled.
			if (m_mainlineCtrl.IsDungeonActivate(area.GetString("id"), dungeon.GetString("id")))
			{
                xdungeon.SetListener(null, (o) =>
                    {
						UIMgr.instance.ShowUI("DungeonUI",JsonTree.Create("areaID",area.GetString("id"), "dungeonID", dungeon.GetString("id")));
					});
                 xdungeon.SetProcess(
                    m_mainlineCtrl.GetDungeonCurStarNum(area,dungeon),
                    m_mainlineCtrl.GetDungeonStarCount(area,dungeon));
			}
			else
			{
                xdungeon.SetGray(true);
                xdungeon.SetEnable(false);
            }
		}
	}

    private void UpdateAchievement(JsonTree area)
	{
        int curStar = m_mainlineCtrl.GetAreaCurStarNum(area);
        int starCount = m_mainlineCtrl.GetAreaStarCount(area);

        // Float division keeps fractions, e.g. 7 of 20 stars gives 0.35; with starCount 0 and
        // curStar 0 the result is NaN, so no closed box passes the threshold below.
        float process = (float)curStar / starCount;

        xLabel("AdventureExp").text = curStar.ToString() + "/" + starCount.ToString();
        xWidget<XSmoothSlideBar>("StarProcessBar").SetTargetValue(process);

        var boxList = GameObjectEx.FindSubObjectRecursive(gameObject, "BoxList");

        int boxNum = 3;
        // Objects Box0 to Box2 map to box indices 1 to 3.
        for (int i = 0; i < boxNum; i++)
        {
            var xBox = boxList.FindSubObject("Box" + i).GetComponent<XBox>();
            int boxIndex = i + 1;

            if (m_mainlineCtrl.IsAreaBoxOpened(area, boxIndex))
            {
                xBox.SetBoxOpen(true);
                xBox.GetComponent<UIButton>().SetListener(() => {
                    // Opened boxes show their rewards with 0 stars needed.
                    UIMainlineAreaBoxRewards.Show(area.GetString("id"), boxIndex, 0);
                });
            }
            else
            {
                xBox.SetBoxOpen(false);

                // Box k unlocks at k/3 of the area's stars: one third, two thirds and all of them.
                if (process >= (float)boxIndex / boxNum)
                {
                    xBox.SetHighlight(true);
                    xBox.GetComponent<UIButton>().SetListener(() =>
                    {
                        m_mainlineCtrl.OpenAreaStarBox(area, boxIndex, delegate (JsonTree rewards)
                        {
                            // After opening, the rewards are shown and the boxes are redrawn from
                            // the controller's state.
                            UIMgr.instance.ShowUI("AreaStarBoxRewardUI", rewards);
                            UpdateAchievement(area);                           
                        });
                    });
                }
                else
                {
                    xBox.GetComponent<UIButton>().SetListener(() => {
                        // Integer ceiling of starCount*boxIndex/3 minus the current stars, e.g. 20
                        // stars, box 2 and 10 collected give (40+2)/3 = 14, so 4 more are needed.
                        int left_star_needed = (starCount * boxIndex + boxNum - 1) / boxNum - curStar;
                        UIMainlineAreaBoxRewards.Show(area.GetString("id"), boxIndex, left_star_needed);                        
                    });
                }
            }
        }
	}
};
