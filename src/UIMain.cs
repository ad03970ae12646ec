/*
 * Drives the main hub screen: buttons that open other screens, a portrait area with name, level
 * and nobility icon, a VIP badge, a mail box button, nation power and guide markers. OnShow
 * registers property listeners and guide listeners so those parts refresh when data changes. It
 * also points the top frame's forwarded events at the main camera, opens the portable chat and
 * moves the camera to its City state. UpdateUI depends on m_propCtrl, which is assigned in OnShow,
 * so it cannot run before the first show.
 */
using UnityEngine;
using System;

public class UIMain : XUI
{
    /// <summary>
    /// Main actor's property controller, assigned in OnShow and read by UpdateUI and UpdateMailBox.
    /// </summary>
    private PropController m_propCtrl;

    private UIMain()
    {
		isNeedGoBack = true;
		uiType = UI_TYPE.FULL_SCREEN;
    }

	protected override void OnStart()
	{
		base.OnStart();
        try
        {
            // Button listeners are wired once in OnStart; each one only opens the named UI.
            xButton("portrait_area").SetListener(
                delegate ()
                {
                    UIMgr.instance.ShowUI("ActorDetailUI");
                }
            );

            xButton("Friend").SetListener(
                delegate ()
                {
                    UIMgr.instance.ShowUI("FriendMainUI");
                }
                );

            xButton("Lottery").SetListener(
                delegate ()
                {
                    UIMgr.instance.ShowUI("LotteryUI");
                }            
        );

            xButton("hand_book").SetListener(
                delegate ()
                {
                    UIMgr.instance.ShowUI("HandbookUI");
                }
                );

            var btnDaily = xButton("Daily");
            btnDaily.SetListener(
                delegate ()
                {
                    UIMgr.instance.ShowUI("DailyTaskUI");
                }
            );

            var btnTarget = xButton("Target");
            btnTarget.SetListener(
                delegate ()
                {
                    UIMgr.instance.ShowUI("AchievementUI");
                }
            );

            xButton("Hero").SetListener(
                delegate ()
                {
                    UIMgr.instance.ShowUI("HeroListUI");
                }
                );

            xButton("Item").SetListener(
                delegate ()
                {
                    UIMgr.instance.ShowUI("PacketUI");
                }
                );  

            xButton("nation").SetListener(
                delegate ()
                {
                    UIMgr.instance.ShowUI("NationDetailUI");
                }
                );

            xButton("SignIn").SetListener(
                delegate ()
                {
                    UIMgr.instance.ShowUI("SignInUI");
                }
                ); 
            
            xButton("Activity").SetListener(
                delegate ()
                {
                    UIMgr.instance.ShowUI("ActivityUI");
                }
                );           
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void SetGuidePointListener()
    {
        GuideController guide = GlobalManager.main_actor.GetComponent<GuideController>();

        // Guide events for actor, signin and mail all trigger the same full recheck of guide
        // markers.
        guide.SetEventListener("actor", this, (e) =>
        {
            CheckGuidePoint();
        });
        guide.SetEventListener("signin", this, (e) =>
        {
            CheckGuidePoint();
        });
        guide.SetEventListener("mail", this, (e) =>
        {
            CheckGuidePoint();
        });
    }

    protected override void OnShow(XEvent ev)
	{
		try
		{
			base.OnShow(ev);

            m_propCtrl = GlobalManager.main_actor.GetPropController();

            // A vip_level change updates only the VIP badge, and a mail_count change only the mail
            // box.
            m_propCtrl.SetPropertyChangeEventListener("vip_level", this,
                (e) =>
                {
                    UpdateVip();
                });

            m_propCtrl.SetPropertyChangeEventListener("mail_count", this,
                (e) =>
                {
                    UpdateMailBox();
                });

            // A level change reruns the whole UpdateUI, which also refreshes the mail box, the VIP
            // badge and the guide markers.
            m_propCtrl.SetPropertyChangeEventListener("level", this,
                (e) =>
                {
                    UpdateUI();
                });

            SetGuidePointListener();

			// Events reaching the top frame are forwarded to the main camera's object.
			topFrame.GetComponent<UIForwardEvents>().target = GlobalManager.mainCamera.gameObject;
            UIChatPortable.Show();
			this.xWidget<XResourceBar>("ResourceBar").UpdateUI();			
			GlobalManager.mainCamera.GetComponent<CameraController>().GotoState("City",new JsonTree());

            UpdateUI();

		    // The guide controller is notified last, after the screen content is filled.
		    GlobalManager.main_actor.GetGuideController().OnMainUIShow();
        }
        catch (System.Exception e)
		{
			GlobalManager.LogException(e);
		}		
	}

	protected override void OnClose(XEvent ev)
	{
		try
		{
			base.OnClose(ev);
			// 聊天条属于主界面，随主界面关闭（再显示主界面时重新打开）
			UIMgr.instance.CloseUI("PortableChatUI");
		}
		catch (System.Exception e)
		{
			GlobalManager.LogException(e);
		}		
	}

	/// <summary>
	/// Fills the children of name_area, named "1", "2" and so on, with team heroes in order;
	/// children beyond the team size are hidden and missing children are skipped.
	/// </summary>
	private void InitSceneHeros()
	{
		var mainlineCtrl = GlobalManager.main_actor.GetComponent<MainlineController>();

		var teamList = mainlineCtrl.GetTeamHeros();
		var heroName = GameObjectEx.FindSubObjectRecursive(gameObject, "name_area");
		for (int i = 0; i < heroName.transform.childCount; i++ )
		{
            var childHero = heroName.FindSubObject(string.Empty + (i + 1));
            if (childHero == null)
            {
                continue;
            }

			if (i < teamList.Count)
			{
				JsonTree theHero = teamList[i];
                childHero.gameObject.SetActive(true);

                var heroNameLabel = childHero.GetWidget<XHeroNameLabel>("name");
                heroNameLabel.hero = theHero;

                var heroModel = childHero.GetWidget<XModelPreviewer>("model");
                // Each previewer gets its slot index as rttNo; scale defaults to 1 when the hero
                // has none.
                heroModel.rttNo = i;
                heroModel.PreviewModel(theHero.GetString("res_path"),theHero.GetFloat("scale",1f));            
			}
			else
			{
                childHero.gameObject.SetActive(false);
			}
		}
	}

	private void UpdateUI()
	{
		try
		{
            var mainActor = GameObjectEx.FindSubObjectRecursive(gameObject, "portrait_area");

            mainActor.GetWidget<UILabel>("name").text = m_propCtrl.GetString("name");        
            // The level is shown with a prefix, e.g. level 12 becomes "Lv 12".
            mainActor.GetWidget<UILabel>("level").text = "Lv " + m_propCtrl.GetString("level");
            mainActor.GetWidget<UISprite>("Icon").SetSpriteName( GlobalManager.main_actor.GetMainActorController().nobiltiy.GetString("icon"));

            UpdateMailBox(); 
            UpdateVip();

			xLabel("nation_power").text = GlobalManager.main_actor.GetNationCotroller().nationPower.ToString();

            CheckGuidePoint();           
        }
		catch (System.Exception e)
		{
			GlobalManager.LogException(e);
		}		
	}

    private void UpdateMailBox()
    {
        // The mail box appears only when mail_count is positive; opening it asks the server for
        // the list first.
        if (m_propCtrl.GetInt("mail_count") > 0)
        {
            xSubObject("mail_box").SetActive(true);
            xButton("mail_box").SetListener(
                delegate ()
                {
                    UIMailBox.ShowMailBox(true);
                });
        }
        else
        {
            xSubObject("mail_box").SetActive(false);
        }
    }

    private void UpdateVip()
    {
        int vip_level = GlobalManager.main_actor.GetMainActorController().vip_level;

        var vipArea = GameObjectEx.FindSubObjectRecursive(gameObject, "VipArea");
        // The VIP badge shows only for levels above 0, using the first label found under VipArea.
        if (vip_level > 0)
        {
            vipArea.SetActive(true);
            vipArea.GetComponentInChildren<UILabel>().text = vip_level.ToString();
        }
        else
        {
            vipArea.SetActive(false);
        }
    }

    /// <summary>
    /// Each guide key maps to one marker: the actor sub-keys mark the individual feature buttons,
    /// and mail marks the mail box object.
    /// </summary>
    private void CheckGuidePoint()
    {
        GuideController guide = GlobalManager.main_actor.GetComponent<GuideController>();

        xButton("Basic").SetGuidePoint( guide.IsNeedHandle("actor"));
        xButton("Hero").SetGuidePoint(guide.IsNeedHandle("actor.hero"));
        xButton("Item").SetGuidePoint(guide.IsNeedHandle("actor.item"));
        xButton("Target").SetGuidePoint(guide.IsNeedHandle("actor.achievement"));
        xButton("Daily").SetGuidePoint(guide.IsNeedHandle("actor.daily"));
        xButton("Friend").SetGuidePoint(guide.IsNeedHandle("actor.friend"));
        xButton("hand_book").SetGuidePoint( guide.IsNeedHandle("actor.handbook"));
        xButton("Lottery").SetGuidePoint(guide.IsNeedHandle("actor.lottery"));
        xButton("SignIn").SetGuidePoint(guide.IsNeedHandle("signin"));
        xSubObject("mail_box").SetGuidePoint(guide.IsNeedHandle("mail"));
    }    
};
