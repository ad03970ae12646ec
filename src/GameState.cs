// 游戏状态（更新、登录、主城、战斗……），由 GlobalManager 的状态机按名字切换
public class GameState : IStateWithCoroutine
{
    public GameState(string name, XSmartBehaviour owner)
        : base(owner)
    {
        this.name = name;
    }
}
