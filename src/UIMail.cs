/*
 * Shows one mail passed in by ShowMail through the "mail" parameter: title, sender and text
 * labels, a layout of its rewards, and a take button that claims it through the mail controller.
 * After a successful take, the screen closes. It then reopens the mail box from the controller's
 * local list, or closes the box when no mail remains.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIMail : XUI
{
    /// <summary>
    /// The mail shown last; it is set in OnShow and read both by the display code and by the take
    /// listener when clicked.
    /// </summary>
    private JsonTree m_mail;

    private UIMail() 
    {
		modal = MODAL_TYPE.MODAL_WITH_DARK;
		animationMode = ANIMATION_MODE.ALPHA;
	}

	protected override void OnStart()
	{
		try
		{
			base.OnStart();

            // Registered once in OnStart; the listener reads m_mail at click time, so it always
            // takes the mail currently shown.
            xButton("take").SetListener(
                delegate ()
                {
                    var mailCtrl = GlobalManager.main_actor.GetMailController();
                    mailCtrl.TakeMail(m_mail,delegate ()
                    {
                        CloseUI();

                        if(mailCtrl.mailList.Count>0)
                        {
                            // Passing false reopens the box without a server fetch, using the list
                            // the controller holds after the take.
                            UIMailBox.ShowMailBox(false);
                        }
                        else
                        {
                            UIMgr.instance.CloseUI("MailBoxUI");
                        }
                        
                    });
                });

        }
		catch (System.Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	protected override void OnShow(XEvent ev)
	{
		try
		{
			base.OnShow(ev);

			m_mail = ev.ps.GetObject("mail") as JsonTree;

			UpdateUI();
		}
		catch (System.Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	private void UpdateUI()
	{
        this.xWidget<UILabel>("title_text").SetTextKey( m_mail.GetString("title"));
        this.xWidget<UILabel>("sender_name").SetTextKey(m_mail.GetString("sender_name"));
        this.xWidget<UILabel>("text_text").SetTextKey(m_mail.GetString("text"));

        UpdateRewardInfo();
	}

    //奖励物品展示
    private void UpdateRewardInfo()
    {
        try
        {
            var reward_layout = this.xWidget<XLayout>("reward_layout");
            reward_layout.auto_adjust_size = false;
            reward_layout.pivot = UIWidget.Pivot.TopLeft;
            // Cleared first so that showing another mail keeps no old rows; each present reward
            // then gets its own horizontal row in a fixed order: skill points, diamond, money,
            // honor, items.
            reward_layout.Clear();

            XLayout one_line = null;

            string max_skill_points = m_mail.GetString("max_skill_points");
            if (max_skill_points!=string.Empty)
            {
                one_line = reward_layout.AddHorizontal();
                one_line.AddHorizontal().AddTextKey("s_max_skill_points");
                one_line.AddHorizontal().AddText(max_skill_points);
            }

            //钻石
            if (m_mail.GetInt("diamond") != 0)
            {
                one_line = reward_layout.AddHorizontal();
                one_line.AddDiamond(m_mail.GetInt("diamond"));
            }

            //金钱
            if (m_mail.GetInt("money") != 0)
            {
                one_line = reward_layout.AddHorizontal();
                one_line.AddMoney(m_mail.GetInt("money"));
            }

            //荣誉
            if (m_mail.GetInt("honor") != 0)
            {
                one_line = reward_layout.AddHorizontal();
                one_line.AddHonor(m_mail.GetInt("honor"));
            }

            List<string> id_count_list = m_mail.GetStringList("item_list");
            if(id_count_list.Count != 0)
            {
                one_line = reward_layout.AddHorizontal();
                // The item_list strings are converted by JsonTree.ToID_CountArray before being
                // shown as one item row.
                one_line.AddItemList(JsonTree.ToID_CountArray(id_count_list));
            }

            reward_layout.Layout();
        }
        catch(System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// Tapping anywhere on the screen closes the mail without taking it.
    /// </summary>
    protected override void OnClickScreen()
    {
        base.OnClickScreen();
        CloseUI();
    }

    public static void ShowMail(JsonTree mail)
    {
		UIMgr.instance.ShowUI("MailUI",JsonTree.Create("mail",mail));
    }
}
