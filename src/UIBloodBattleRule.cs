#if NOT_UI_SCRIPT
using UnityEngine;

public class UIBloodBattleRule : XUI
{
    UIBloodBattleRule()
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
        base.OnShow(e);
    }
}

#endif //NOT_UI_SCRIPT
