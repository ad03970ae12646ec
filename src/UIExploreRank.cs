/*
 * Weekly explore medal leaderboard in a dark modal. OnShow caches controllers and the main actor's
 * name. SyncData requests "explore/getRankList" when no list is cached or the last request is over
 * 300 seconds old. UpdateUI fills one row per entry. The response redraws only while this UI is
 * active; otherwise the cached list is shown on the next show. Exceptions are logged rather than
 * thrown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIExploreRank : XUI
{
    private UIExploreRank()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.ALPHA;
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

            m_master = GlobalManager.main_actor;
            m_exploreCtrl = m_master.GetExploreController();
            m_arenaCtrl = m_master.GetArenaController();
            m_propCtrl = m_master.GetPropController();
            m_mainActorName = m_propCtrl.GetString("name");

            SyncData();
            UpdateUI();
        }
        catch (Exception err)
        {
            GlobalManager.LogException(err);
        }
    }

    private void UpdateUI()
    {
        try
        {
            // Before the first response arrives there is nothing to draw; the request callback
            // calls UpdateUI again once data is stored.
            if (m_rankData == null)
            {
                return;
            }

            xLabel("RankDesc").text = m_exploreCtrl.rankDesc;
            xLabel("MedalCount").text = "X " + m_exploreCtrl.exploreMedal;
            XList w_rankList = xWidget<XList>("RankList");
            w_rankList.Resize(m_rankData.Count);

            for (int i = 0; i < w_rankList.count; ++i)
            {
                UIWidget childWidget = w_rankList[i];
                JsonTree rankData = m_rankData[i];
                // A null entry keeps its row, but that row's widgets are left as they were.
                if (rankData == null)
                {
                    continue;
                }


                // The rank shown is the entry's position in the server list plus one.
                childWidget.GetWidget<XRankNo>("rankNo").SetNo(i + 1);


                string name = rankData.GetString("name");
                UILabel w_name = childWidget.GetWidget<UILabel>("name");
                w_name.text = name + "(LV." + rankData.GetString("level") + ")";

                // Highlights rows by name equality with the main actor's name only.
                if (name == m_mainActorName)
                {
                    w_name.color = XColorTable.NameToColor("yellow");
                }
                else
                {
                    w_name.color = XColorTable.NameToColor("white");
                }


                childWidget.GetWidget<UISprite>("icon_nobility").SetSpriteName(ConfigManager.GetConfig("nobility", rankData.GetString("nobility")).GetString("icon"));
                childWidget.GetWidget<UILabel>("Medal").text = "X " + rankData.GetString("medal_weekly");


            }

        }
        catch (Exception err)
        {
            GlobalManager.LogException(err);
        }
    }

    private void SyncData()
    { 
        bool isSendReq = false;

        // The time is recorded when the request is sent, not when it is answered. For example, a
        // fetch at time 100 is reused on a show at 350 and refetched at 401.
        if (m_rankData == null || Time.time - m_lastSyncTime > 300)
        {
            isSendReq = true;
        }

        if (isSendReq)
        {
            m_lastSyncTime = Time.time;
            GlobalManager.requestMgr.Request("explore/getRankList", new JsonTree(), (url, req, error, ret) =>
            {
                m_rankData = ret.GetSubJsonTreeList("rank");

                if (IsActive())
                {
                    UpdateUI();
                }
            }, true, false);
        }
    }

    List<JsonTree> m_rankData;
    float m_lastSyncTime ;
    GameObject m_master;
    ExploreController m_exploreCtrl;
    ArenaController m_arenaCtrl;
    PropController m_propCtrl;
    string m_mainActorName;
}
