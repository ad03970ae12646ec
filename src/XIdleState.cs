// 站着不动（待机；战斗结束后的 CombatOver 也是它）
public class XIdleState : XBehaviorState
{
    public XIdleState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        // Movement is stopped before Idle plays, so entering this state mid-move leaves the hero
        // standing still.
        StopMove();
        gameObject.GetAnimationController().Play("Idle");
    }
}
