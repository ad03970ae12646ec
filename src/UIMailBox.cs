/*
 * Lists the mail controller's mails, one row per mail with title, reward preview, sender and short
 * date; tapping a row opens the mail screen. ShowMailBox either refreshes the list from the server
 * first or shows the list already held.
 */
using UnityEngine;
using System;

public class UIMailBox : XUI
{
    private MailController m_mailCtrl;

    private UIMailBox()
    {
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow(XEvent ev)
	{
		try
		{
			base.OnShow(ev);

            m_mailCtrl = GlobalManager.main_actor.GetMailController();

            var mail_list = this.xWidget<XList>("mail_list");
            mail_list.autoScrollMode = XList.AUTO_SCROLL_MODE.FIRST;

            UpdateUI();
		}
		catch (System.Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	private void UpdateUI()
	{
        XList mail_list = this.xWidget<XList>("mail_list");
        // The list is resized to the mail count and every row is rebound, so the rows follow the
        // controller's current list.
        mail_list.Resize(m_mailCtrl.mailList.Count);
        for (int i = 0; i < mail_list.count; ++i)
        {
            // mail is declared inside the loop, so each row's listener captures its own mail.
            JsonTree mail = m_mailCtrl.mailList[i];

            var widget = mail_list[i];
            widget.GetWidget<UILabel>("title").SetTextKey(mail.GetString("title"));

            widget.GetWidget<XViewBox>("vb").SetReward(mail);

            widget.GetWidget<UILabel>("sender_name").SetTextKey(mail.GetString("sender_name"));
            // Format "d" is the short date pattern of the current culture.
            widget.GetWidget<UILabel>("send_time").text = mail.GetTime("time").ToString("d");
            widget.gameObject.SetListener(
                delegate ()
                {
                    UIMail.ShowMail(mail);
                }
                );
        }

        mail_list.UpdateScroll();
    }   

    public static void ShowMailBox(bool sync_with_server)
    {
        if(sync_with_server)
        {
            GlobalManager.main_actor.GetMailController().GetMailList(delegate ()
            {
                UIMgr.instance.ShowUI("MailBoxUI");
            });
        }
        else
        {
            UIMgr.instance.ShowUI("MailBoxUI");
        }    
    }
}
