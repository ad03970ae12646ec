/*
 * Full-screen speech bubble that shows the localized text whose key arrives as "words" in the show
 * parameters.
 */
using UnityEngine;

public class UIBubbleDialog : XUI
{
    private UIBubbleDialog()
    {
        this.uiType = XUI.UI_TYPE.FULL_SCREEN;
    }
 
    protected override void OnStart ()
    {
        base.OnStart ();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        xLabel("words").SetTextKey(e.ps.GetString("words"));
    }

}
