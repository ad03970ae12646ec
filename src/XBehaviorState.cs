/*
 * Base for hero behavior states. It exposes the owner's GameObject, the owner cast to
 * BehaviorController and the MoveController, plus virtual answers the controller can ask about
 * pausing animation and using the active skill.
 */
using UnityEngine;

// 英雄的行为状态（待机、警戒、技能、受击……）
public class XBehaviorState : IStateWithCoroutine
{
    public XBehaviorState(string name, XSmartBehaviour owner)
        : base(owner)
    {
        this.name = name;
    }

    protected GameObject gameObject
    {
        get { return m_owner.gameObject; }
    }

    protected BehaviorController behaviorCtrl
    {
        // This is a hard cast: an owner that is not a BehaviorController throws
        // InvalidCastException here.
        get { return (BehaviorController)m_owner; }
    }

    protected MoveController moveCtrl
    {
        // Looked up with GetComponent on every access rather than cached.
        get { return gameObject.GetComponent<MoveController>(); }
    }

    // 战斗冻结时是否可以暂停动画（自己控制动画的状态返回 false）
    public virtual bool IsCanPauseAnimation()
    {
        return true;
    }

    // 此状态下能否放主动技能
    public virtual bool IsCanUseActivateSkill()
    {
        return false;
    }

    // 停下，不再占着要去的格子
    protected void StopMove()
    {
        // Only a non-idle mover is told to stop, so repeated calls from states' Start do nothing
        // once the hero is stopped.
        if (moveCtrl.state != MoveController.STATE.IDLE)
        {
            moveCtrl.StopMove();
        }
    }
}
