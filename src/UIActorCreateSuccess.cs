/*
 * Full-screen message shown after the actor is created. It greets the player by actor name and
 * nation, and its ok button closes it and reopens the last recorded UI.
 */
using UnityEngine;

public class UIActorCreateSuccess : XUI {
    private UIActorCreateSuccess() {
        uiType = XUI.UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart() {
        base.OnStart();
        // 看完后回到它替换掉的主界面
        xButton("ok").SetListener(delegate() {
            CloseUI();
            UIOpenRecordMgr.instance.ShowLastUI();
        });
    }

    protected override void OnShow(XEvent e) {
        base.OnShow(e);

        NationController nc = GlobalManager.main_actor.GetNationCotroller();
        PropController pc = GlobalManager.main_actor.GetPropController();

        xLabel("words").text = string.Format(Localization.Get("s_newbie_guide_word_2"), pc.GetString("name"), nc.nationName);
    }
}
