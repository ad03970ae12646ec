// 死亡：停下，去掉身上的特效，播死亡动作；不再转到其他状态
public class XDeathState : XBehaviorState
{
    public XDeathState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        // This calls StopMove directly rather than the base helper, so the stop is requested even
        // when already idle.
        moveCtrl.StopMove();
        gameObject.GetEffectController().RemoveAllEffect(false);
        gameObject.GetAnimationController().Play("Death");
    }

    public override bool CanTransferTo(string new_state, JsonTree ps)
    {
        // Only Relive is accepted, so every other transition is refused while dead.
        return new_state == "Relive";
    }
}
