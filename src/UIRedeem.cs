/*
 * Redeem code dialog. The button sends the typed code to /activity/redeem; on reply, it closes the
 * dialog and flows the returned rewards from screen position zero.
 */
using UnityEngine;

public class UIRedeem : XUI
{
    private UIRedeem()
    {
    }

    protected override void OnStart()
    {
		base.OnStart ();
        xButton("redeem").SetListener(() => {
            string code = xWidget<UIInput>("code").value;
			// An empty or null code sends nothing.
			if (string.IsNullOrEmpty (code))
				return;
            
            GlobalManager.requestMgr.Request(
                "/activity/redeem",
                JsonTree.Create(
                    "code", code
                ),
                (url, req, error, res) => {
                    CloseUI();
                    UIFlowTip.FlowGetRewards(Vector3.zero, res.GetSubJsonTree("rewards"));
                },
                true,
                false);

        });
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        UpdateUI();
    }

    void UpdateUI()
    {
    }
}
