/*
 * Full-screen list of dungeons that can be paged with previous and next arrows. OnShow takes the
 * cave and cooldown controllers from the main actor, builds the list and hooks the centering
 * scroll view so the arrows hide at either end. Only activated dungeons respond to clicks; a click
 * opens the level screen for that dungeon. A dungeon on cooldown shows a countdown that rebuilds
 * the list when it ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICave : XUI
{
    private UICave ()
    {
        isNeedGoBack = true;
        uiType = XUI.UI_TYPE.FULL_SCREEN;
        modal = XUI.MODAL_TYPE.MODAL_WITH_BLUR;
    }

    List<JsonTree> m_caveList;
    CaveController m_caveCtrl;
    PropertyCDController m_propertyCdCtrl;
    UICenterXListOnScrollView m_centerXlist;

    GameObject preBtn;
    GameObject nextBtn;

    protected override void OnStart ()
    {
        base.OnStart();
        preBtn = xSubObject("PreBtn");
        nextBtn = xSubObject("NextBtn");
        
        // Both arrows do nothing until OnShow has found the centering scroll view.
        preBtn.GetComponent<UIButton>().SetListener(delegate()
        {
            if (m_centerXlist != null)
            {
                m_centerXlist.CenterPre();
            }
        });

        nextBtn.GetComponent<UIButton>().SetListener(delegate()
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
        m_centerXlist = this.xWidget<UICenterXListOnScrollView>("SubPanel");
        try
        {
            m_caveCtrl = GameObjectComponentEx.GetCaveController(GlobalManager.main_actor);
            m_propertyCdCtrl = GameObjectComponentEx.GetPropertyCDController(GlobalManager.main_actor);
            m_caveList = m_caveCtrl.GetCaveList();
            UpdateUI();
            // Hides Next on the last page and Pre on the first. With a single page (count 1, index
            // 0) both arrows are hidden.
            m_centerXlist.SetListener(delegate(GameObject child, int pageCount, int pageIndex)
            {
                if (pageIndex == pageCount - 1)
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
            // The page listener is registered before Recenter, so it is in place when the list is
            // recentred.
            m_centerXlist.Recenter();
        
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    void UpdateUI()
    {
        XList xl = this.xWidget<XList>("CaveList");
        xl.Resize(m_caveList.Count);
        for (int i = 0; i < m_caveList.Count; ++i)
        {
            JsonTree cave = m_caveList[i];
            XCave xCave = xl[i].GetComponentInChildren<XCave>();
            xCave.SetCave(cave);

            // Dungeons that are not activated get neither a click handler nor a cooldown.
            if (m_caveCtrl.IsCaveActivated(cave))
            {
                xCave.SetListener(null, delegate (JsonTree o)
                {
                    ShowCaveInfo(cave);
                });

                int cave_player_cd = m_caveCtrl.GetCaveCD(cave);
                if (cave_player_cd > 0)
                {
                    // When the countdown ends, the whole list is rebuilt, but only if this screen
                    // is still in the active hierarchy.
                    xCave.StartCD(cave_player_cd, XCountdown.MODE.M_S, delegate ()
                    {
                        if (gameObject.activeInHierarchy)
                        {
                            UpdateUI();
                        }
                    });
                }
            }

        }
    }

    void ShowCaveInfo(JsonTree cave)
    {
        UIMgr.instance.ShowUI("CaveLevelInfoUI", JsonTree.Create("cave", cave));
    }
}
