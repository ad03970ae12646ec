/*
 * A startup state that shows the update screen, which reads progress and update_desc from
 * ResourceManager, and runs ResourceManager's Startup coroutine. A result other than "ok" goes to
 * OnNetworkError. On success, a status notice whose status is not "ok" is shown first; otherwise a
 * non-empty update notice is shown. Only when the update notice is empty does the game move to
 * UserPlatformLogin.
 */
using UnityEngine;
using System.Collections;

public class UpdateState : GameState
{
    public UpdateState(string name, XSmartBehaviour owner)
    : base(name, owner)
	{
	}

	// implements
	public override void Start(JsonTree cfg)
    {
        base.Start(cfg);

        UIUpdate.Show(this);

        m_owner.StartCoroutine(StartServer());
    }

    public float progress
    {
        get { return ResourceManager.progress; }
    }

    public string update_desc
    {
        get { return ResourceManager.loading_desc; }
    }

    // private
    private void CheckCoreUpdate()
    {
    }

    private IEnumerator StartServer()
    {
        var w = m_owner.StartCoroutine<string>(ResourceManager.instance.Startup());
        yield return w.coroutine;
        if (w.Value != "ok")
        {
            OnNetworkError(JsonTree.Create("error", w.Value), null);
            yield break;
        }
        
        CheckNotice();
    }

    private void CheckNotice()
    {
        var notice = ResourceManager.statusNotice;
        // A missing "status" defaults to "ok", so a notice without one is treated as normal.
        if (notice.GetString("status", "ok") != "ok")
        {
            UINotice.Show(notice);
        }
        else
        {
            notice = ResourceManager.updateNotice;
            if (notice.IsEmpty())
            {
                GlobalManager.instance.GotoState("UserPlatformLogin", new JsonTree());
            }
            else
            {
                UINotice.Show(notice);
            }
        }
    }
}
