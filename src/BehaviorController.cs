// 英雄的行为控制：行为状态机
public class BehaviorController : XActorBehaviour
{
    private FSM<XBehaviorState> m_fsm = new FSM<XBehaviorState>();

    public XBehaviorState currentState
    {
        get { return m_fsm.current; }
    }

    public bool IsCanPauseAnimation()
    {
        return currentState == null || currentState.IsCanPauseAnimation();
    }
}
