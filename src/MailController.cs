/*
 * Flags unread mail for the guide controller from the "mail_count" property and fetches, sorts and
 * claims mail through server requests. The count check runs once at start and again whenever
 * "mail_count" changes. The mail list stays null until a GetMailList reply arrives, so TakeMail
 * and mailList rely on that call having completed.
 */
using System.Collections.Generic;

public class MailController : XActorBehaviour
{
    List<JsonTree> m_mailList;
    GuideController m_guideCtrl;

    protected override void OnStart()
    {
        base.OnStart();
        var syncControl = gameObject.GetSyncController();
        syncControl.SetSlowSyncListener(this, delegate(XEvent e){
        });

        m_guideCtrl = gameObject.GetGuideController();

        var propControl = gameObject.GetPropController();
        propControl.SetPropertyChangeEventListener("mail_count", this, delegate(XEvent e)
        {
            CheckIsHasMail();
        });

        CheckIsHasMail();
    }

    private void CheckIsHasMail()
    {
        var propControl = GlobalManager.main_actor.GetPropController();
        int mailCount = propControl.GetInt("mail_count");
        // Any positive count raises the "mail" flag; zero clears it.
        bool isHaveMail = mailCount > 0;
        m_guideCtrl.SetHandleState("mail",isHaveMail);
    }


    //邮箱列表
    public List<JsonTree> mailList
    {
        get
        {
            return m_mailList;
        }
    }

    // 收取邮箱内容
    public void TakeMail(JsonTree mail,EventDelegate.Callback cb)
    {
        GlobalManager.requestMgr.Request("/mail/takeMail", JsonTree.Create("mail_uid", mail.GetString("uid")),
            (url, req, error, res) =>
            {
                if(mail.GetInt("diamond",0) > 0)
                {
                    AnalysisMgr.instance.OnRewardDiamond(mail.GetInt("diamond"),"mail_" + mail.GetString("id"));
                }
                // Drops the claimed mail from the cached list after reporting its diamonds, if
                // any, to analytics.
                m_mailList.Remove(mail);

                if(cb != null)
                {
                    cb();
                }
            });
    }

    // 获取邮箱信息
    public void GetMailList(EventDelegate.Callback cb)
    {
        GlobalManager.requestMgr.Request("/mail/getMails", new JsonTree(),
            (url, req, error, res) =>
            {
                m_mailList = res.GetSubJsonTreeList("mails");

                //邮件加载模板
                foreach (var item in m_mailList)
                {
                    // Each mail's "id" selects its mail_template entry, set as that mail's
                    // prototype.
                    item.prototype = ConfigManager.GetConfig("mail_template", item.GetString("id"));
                }

                //排序
                m_mailList.Sort((m1, m2) =>
                {
                    var time1 = m1.GetTime("time");
                    var time2 = m2.GetTime("time");

                    var timeDifference = (time1 - time2);
                    // Orders by "time" ascending, the comparer returning the difference in whole
                    // seconds, so the oldest mail comes first.
                    return (int)timeDifference.TotalSeconds;
                });


                if(cb != null)
                {
                    cb();
                }
            });
    }
}
