#if NOT_UI_SCRIPT
using UnityEngine;

public class UIBloodBattleRewards : XUI
{
    UIBloodBattleRewards()
    {
        modal = MODAL_TYPE.MODAL;
        animationMode = ANIMATION_MODE.ALPHA;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        string money = e.ps.GetString("money");
        xLabel("Money").text = "X "+money;
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();
        CloseUI();
    }
}

#endif //NOT_UI_SCRIPT
