/*
 * Modal wait popup. On show, it waits the configured "explore_wait_seconds", then sends a
 * "DoExplore" event to "ExploreUI" and closes itself.
 */
using UnityEngine;

public class UIExploreProcess : XUI
{
    private UIExploreProcess() 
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

        int waitTime = ConfigManager.misc.GetInt("explore_wait_seconds");

        var ts = gameObject.CheckAddComponent<TimeSequence>();
        ts.AddDelayedAction(waitTime, null, (data, _no) =>
            {
                UIMgr.instance.OnEvent("ExploreUI", "DoExplore", null);

                CloseUI();
            });

        ts.Begin();
    }
}
