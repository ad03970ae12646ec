#if NOT_UI_SCRIPT
using UnityEngine;

public class UIBloodBattleSuccessBox : XUI
{
    JsonTree m_ps;

    UIBloodBattleSuccessBox()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_ps = e.ps;

        GameObject box = base.gameObject.FindSubObjectRecursive("Box");
        GameObject result = base.gameObject.FindSubObjectRecursive("Result");
        box.SetActive(false);

        UIMgr.StampEffect(result, ()=>{
            box.SetActive(true);
            xButton("Box").SetListener(()=>{
                OpenBox();
            });
        });
    }

    void OpenBox()
    {
        CloseUI();
        UIMgr.instance.ShowUI("BloodBattleSuccessUI", m_ps);
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();

        OpenBox();
    }

    public static void Show(JsonTree ps)
    {
        UIMgr.instance.ShowUI("BloodBattleSuccessBoxUI", ps);
    }
}

#endif //NOT_UI_SCRIPT
