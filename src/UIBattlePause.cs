#if NOT_UI_SCRIPT
using UnityEngine;

public class UIBattlePause : XUI
{
	UIBattlePause()
    { 
       modal = MODAL_TYPE.MODAL_WITH_DARK;
    }
	
	protected override void OnStart()
	{
		base.OnStart();
		
		NGUIEx.SetListener(xButton("ContinueBtn"),new EventDelegate.Callback(OnContinue));
		NGUIEx.SetListener(xButton("ExitBtn"),new EventDelegate.Callback(OnExit));
        NGUIEx.SetListener(xButton("SettingSounds"),new EventDelegate.Callback(OnSettingSounds));
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        GlobalManager.instance.currentBattleState.Pause();
        UpdateUI();
    }

    void UpdateUI()
    {
        if (SettingMgr.sound_on)
        {
            xLabel("SettingSounds").text = Localization.Get("s_close_sounds");
        }
        else
        {
            xLabel("SettingSounds").text = Localization.Get("s_open_sounds");
        }
    }
	
	void OnContinue()
	{
        GlobalManager.instance.currentBattleState.Resume();
        CloseUI();
    }
    
    void OnSettingSounds()
    {
        SettingMgr.SwitchSounds();
        UpdateUI();
    }

	void OnExit()
	{
        GlobalManager.instance.currentBattleState.Resume();
        
        GlobalManager.instance.currentBattleState.ForceLeaveBattlefield();

        GlobalManager.instance.ResumeBackGroundMusic();
 
        CloseUI();

        CityMgr.instance.EnterCity();
    }

    public static void Show()
    {
        if (GlobalManager.instance.currentBattleState.battleState != BATTLE_STATE.START)
        {
            return;
        }

        UIMgr.instance.ShowUI("BattlePauseUI");
    }

}

#endif //NOT_UI_SCRIPT
