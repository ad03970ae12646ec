// 战斗倒计时：和战斗的时钟一样，战斗暂停（battle_pause）时停走，继续（battle_resume）时接着走
public class XBattleTimeCountDown : XCountdown
{
    void Awake()
    {
        // Both listeners are registered in Awake with this component as owner, so pauses apply
        // from the moment the object wakes.
        GlobalManager.instance.eventService.SetEventListener("battle_pause", this, (e) =>
        {
            Pause();
        });
        GlobalManager.instance.eventService.SetEventListener("battle_resume", this, (e) =>
        {
            Resume();
        });
    }
}
