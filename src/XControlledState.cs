// 受控（击退、眩晕、冰冻……）：停下，播受控动作，持续 keep_time（没有时为动作长度），之后回到警戒
public class XControlledState : XBehaviorState
{
    private string m_anim;
    private float m_overTime;

    public XControlledState(string name, XSmartBehaviour owner, string anim)
        : base(name, owner)
    {
        m_anim = anim;
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        StopMove();

        AnimationController animCtrl = gameObject.GetAnimationController();
        animCtrl.Play(m_anim, true, null);
        // Example: keep_time 2 gives two seconds. A missing, zero or negative keep_time, or a null
        // cfg, falls back to the length of the controlled animation.
        float keepTime = cfg != null ? cfg.GetFloat("keep_time") : 0;
        m_overTime = GetTime() + (keepTime > 0 ? keepTime : animCtrl.GetAnimationLength(m_anim));
    }

    public override void Update()
    {
        // The comparison is strictly greater, so the state lasts the whole duration before
        // returning to Alert.
        if (GetTime() > m_overTime)
        {
            behaviorCtrl.GotoState("Alert", null);
        }
    }
}
