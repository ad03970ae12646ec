// 英雄的行为状态（待机、警戒、技能、受击……）
public class XBehaviorState : IStateWithCoroutine
{
    public XBehaviorState(string name, XSmartBehaviour owner)
        : base(owner)
    {
        this.name = name;
    }

    // 战斗冻结时是否可以暂停动画（自己控制动画的状态返回 false）
    public virtual bool IsCanPauseAnimation()
    {
        return true;
    }
}
