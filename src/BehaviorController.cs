/*
 * Holds a hero's behaviour state machine and its combat flags. OnStart registers every state by
 * name, enters Idle and subscribes to combat freeze changes, pausing both this behaviour and its
 * current state whenever the hero should be frozen. SmartUpdate and OnFrameUpdate forward ticks to
 * the machine. Damage reaches the current state as an event, and death switches to Death and fires
 * die. The no-move flag lives in the property tree, while Wudi, Bati and the two auto-skill
 * switches are plain fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 英雄的行为控制：行为状态机（待机、警戒、技能、受控、死亡）和无敌、霸体、定身等标志
public class BehaviorController : XActorBehaviour, IEnumerable<KeyValuePair<string, XBehaviorState>>
{
    private FSM<XBehaviorState> m_fsm = new FSM<XBehaviorState>();
    private Dictionary<string, XBehaviorState> m_states = new Dictionary<string, XBehaviorState>();
    private bool m_isWudi;
    private bool m_isBati;
    private bool m_autoUseSkill;
    /// <summary>
    /// Automatic skills are on by default; active skills stay off until LateStart or the team
    /// toggle turns them on.
    /// </summary>
    private bool m_autoUseAutoSkill = true;

    protected override void OnStart()
    {
        base.OnStart();

        AddState(new XIdleState("Idle", this));
        AddState(new XIdleState("CombatOver", this));
        AddState(new XAlertState("Alert", this));
        AddState(new XSkillPrepareState("SkillPrepare", this));
        AddState(new XSkillExecuteState("SkillExecute", this));
        AddState(new XDeathState("Death", this));
        // 特效造成的受控状态
        AddState(new XControlledState("LeanBack", this, "Damage"));
        AddState(new XControlledState("HitBack", this, "Damage"));
        AddState(new XControlledState("Bounce", this, "Damage"));
        AddState(new XControlledState("HitFly", this, "Damage"));
        AddState(new XControlledState("LeanBackAndDizzy", this, "Stun"));
        AddState(new XControlledState("Dizzy", this, "Stun"));
        AddState(new XControlledState("Frozen", this, "Stun"));
        GotoState("Idle", null);

        CombatFreezeController.instance.SetListener(this, delegate(XEvent e)
        {
            if (CombatFreezeController.IsShouldBeFreeze(gameObject, null))
            {
                Pause();
                m_fsm.PauseCurrentState();
            }
            else
            {
                Resume();
                m_fsm.ResumeCurrentState();
            }
        });

        StartSmartUpdate();
    }

    void AddState(XBehaviorState state)
    {
        m_fsm.AddState(state);
        // A second state with the same name would replace the earlier dictionary entry.
        m_states[state.name] = state;
    }

    public IEnumerator<KeyValuePair<string, XBehaviorState>> GetEnumerator()
    {
        return m_states.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    protected override void SmartUpdate()
    {
        m_fsm.Update();
    }

    protected override void OnFrameUpdate()
    {
        m_fsm.OnFrameUpdate();
    }

    public XBehaviorState currentState
    {
        get { return m_fsm.current; }
    }

    // 行为配置（alert_radius 视野）
    public JsonTree behaviorCfg
    {
        // Falls back to an empty tree so that callers can read keys without null checks.
        get { return gameObject.GetPropController().GetSubJsonTree("behavior") ?? JsonTree.Empty; }
    }

    public bool GotoState(string name, JsonTree cfg)
    {
        // This short form does not restart a state that is already running and does not pause the
        // current one.
        return GotoState(name, false, false, cfg);
    }

    public bool GotoState(string name, bool restartSame, bool pauseCurrent, JsonTree cfg)
    {
        return m_fsm.GotoState(name, restartSame, pauseCurrent, cfg);
    }

    public bool IsCanPauseAnimation()
    {
        // With no state yet, animation may be paused.
        return currentState == null || currentState.IsCanPauseAnimation();
    }

    //////////////////////////受击与死亡//////////////////////////

    public void OnDamage(DamageObject dmg)
    {
        if (currentState != null)
        {
            // Only the attacker object is passed; states react through OnEvent with the name
            // "damage".
            currentState.OnEvent(JsonTree.Create("name", "damage", "attacker", dmg.source));
        }
    }

    // 死亡：进入 Death 并触发 die
    public void OnDeath(GameObject killer)
    {
        // This guard stops a hero from dying twice, so die fires once per death.
        if (currentState is XDeathState)
        {
            return;
        }

        // The state switches before die fires, so listeners already see Death as the current
        // state.
        m_fsm.GotoState("Death");
        gameObject.GetEventController().FireEvent("die", JsonTree.Create("gameObject", gameObject, "killer", killer));
    }

    public void LeanBack()
    {
        GotoState("LeanBack", null);
    }

    //////////////////////////标志//////////////////////////

    // 定身：不能移动
    public void SetNoMove(bool value)
    {
        // The flag is written to the property tree with its change event fired, unlike Wudi and
        // Bati, which are kept in fields.
        gameObject.GetPropController().SetBool("no_move", value, true);
    }

    public bool isNoMove
    {
        get { return gameObject.GetPropController().GetBool("no_move"); }
    }

    // 无敌：不受伤害和减益
    public void SetWudi(bool value)
    {
        m_isWudi = value;
    }

    public bool isWudi
    {
        get { return m_isWudi; }
    }

    // 霸体：免疫受控
    public void SetBati(bool value)
    {
        m_isBati = value;
    }

    public bool isBati
    {
        get { return m_isBati; }
    }

    // 自动放主动技能
    public void SetAutoUseSkill(bool value)
    {
        m_autoUseSkill = value;
    }

    public bool isAutoUseSkill
    {
        get { return m_autoUseSkill; }
    }

    // 自动放自动技能
    public void SetAutoUseAutoSkill(bool value)
    {
        m_autoUseAutoSkill = value;
    }

    public bool isAutoUseAutoSkill
    {
        get { return m_autoUseAutoSkill; }
    }
}
