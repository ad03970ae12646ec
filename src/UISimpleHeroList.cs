/*
 * Small popup that shows a given list of heroes beside the widget that opened it. ShowHeroListUI
 * passes the list and the anchor object. OnShow binds the list and, when an anchor is given, moves
 * the top frame to the anchor's top-right corner before handing it to UIMgr. Any click on the
 * screen closes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISimpleHeroList : XUI
{
    List<JsonTree> m_heroList;

    UISimpleHeroList()
    {
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);

            // The list arrives as a plain object, so a value of another type becomes null after
            // the cast.
            m_heroList = e.ps.GetObject("hero_list") as List<JsonTree>;

            UpdateUI();

            GameObject posObject = e.ps.GetObject("pos_object") as GameObject;

            if (posObject == null)
                return;

            GameObject _topFrame = this.topFrame;

            UIWidget posObjectWidget = posObject.GetComponent<UIWidget>();

            Vector3[] corners = posObjectWidget.worldCorners;

            // NGUI orders world corners bottom-left, top-left, top-right, bottom-right, so index 2
            // is the top-right corner.
            Vector3 posCorner = corners[2];

            _topFrame.transform.position = posCorner;

            // Runs after the frame has moved, so it acts on the final position.
            UIMgr.EnsureUIInDesktop(_topFrame);
        }
        catch (Exception _e)
        {
            GlobalManager.LogException(_e);
        }
    }

    void UpdateUI()
    {
        try
        {
            XHeroViewList xHeroViewList = this.xWidget<XHeroViewList>("hero_list");
            xHeroViewList.hero_list = m_heroList;
        }
        catch(Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public static void ShowHeroListUI(GameObject pos_object, List<JsonTree> heroList)
    {
        UIMgr.instance.ShowUI("SimpleHeroListUI", JsonTree.Create(
            "pos_object", pos_object,
            "hero_list", heroList));
    }

    protected override void OnClickScreen()
    {
        CloseUI();
    }
}
