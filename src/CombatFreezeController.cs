/*
 * Tracks which casters hold the battle in a combat-freeze state and broadcasts each change over
 * the global event service. NotifyEnterCombatFreezeState and NotifyLeaveCombatFreezeState add and
 * remove caster uids, switch between IDLE and FREEZE_STATE, and fire start, end and change events.
 * Battle pause and resume events also fire the change event. The static IsShouldBeFreeze combines
 * the battle pause flag with the freeze state, and it reads the instance that OnStart sets, so
 * OnStart must run before any static caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CombatFreezeController : XActorBehaviour
{
    enum STATE
    {
        IDLE,
        FREEZE_STATE,
    }

    private static CombatFreezeController s_instance;
    
    private STATE m_state;
    /// <summary>
    /// Used as a set of caster uids: every stored value is true and only the keys are read.
    /// </summary>
    private Dictionary<string, bool> m_freezeCasterUIDs = new Dictionary<string, bool>();
    protected override void OnStart()
    {
        base.OnStart();

        CombatFreezeController.s_instance = this;

        // Each listener is registered with this behaviour as its owner; battle_start clears all
        // casters so a new battle starts IDLE.
        GlobalManager.instance.eventService.SetEventListener("battle_pause", this, delegate(XEvent e) {
            Pause();
            FireCombatFreezeStateChange();
        });

        GlobalManager.instance.eventService.SetEventListener("battle_resume", this, delegate(XEvent e) {
            Resume();
            FireCombatFreezeStateChange();
        });

        GlobalManager.instance.eventService.SetEventListener("battle_start", this, delegate(XEvent e) {
            Init();
        });

        Init();

    }
    
    private void Init()
    {
        m_freezeCasterUIDs.Clear();

        m_state = STATE.IDLE;
    }
    
    
    public static CombatFreezeController instance
    {
        get
        {
            return s_instance;
        }
    }
    
    public void NotifyEnterCombatFreezeState(string uid)
    {
        if (!m_freezeCasterUIDs.ContainsKey(uid))
            m_freezeCasterUIDs.Add(uid, true);
        else
            GlobalManager.LogException(new Exception("use active skill multi times uid:" + uid));

        if (m_state != STATE.FREEZE_STATE)
        {
            // Leaving IDLE is expected to happen with only the uid just added in the set.
            GlobalManager.Assert(m_freezeCasterUIDs.Count == 1);

            m_state = STATE.FREEZE_STATE;

            GlobalManager.instance.eventService.FireEvent(XEvent.Create("freeze_combat_state_start"));
        }

        FireCombatFreezeStateChange();

    }
    
    public void NotifyLeaveCombatFreezeState(string uid)
    {
        if (m_freezeCasterUIDs.ContainsKey(uid))
            m_freezeCasterUIDs.Remove(uid);
        else
            GlobalManager.LogException(new Exception("use active skill multi times uid:" + uid));

        // IDLE and the end event follow whenever the set is empty after the removal attempt, so
        // the last caster to leave ends the freeze.
        if (m_freezeCasterUIDs.Count == 0)
        {
            m_state = STATE.IDLE;
            GlobalManager.instance.eventService.FireEvent(XEvent.Create("freeze_combat_state_end"));
        }
        FireCombatFreezeStateChange();

    }
    
    public bool IsCombatFreezeState()
    {
        return m_state == STATE.FREEZE_STATE;

    }


    public static bool IsShouldBeFreeze(GameObject sender, string skillID)
    {
        // Pause wins over freeze: while the battle is paused, every sender and skill is frozen.
        // During a freeze a null sender is frozen, and otherwise the sender's active skill
        // controller decides for that skillID.
        if (GlobalManager.instance.currentBattleState.IsPause())
        {
            return true;
        }

        if (CombatFreezeController.instance.IsCombatFreezeState())
        {
            if (sender == null)
                return true;

            return sender.GetActiveSkillController().IsShouldBeFreeze(skillID);
        }

        return false;
    }

    public void SetListener(MonoBehaviour behaviour, CsCallbackFunc cb)
    {
        GlobalManager.instance.eventService.SetEventListener("combat_freeze_state_change", behaviour, cb);
    }
    
    void FireCombatFreezeStateChange()
    {
        GlobalManager.instance.eventService.FireEvent(XEvent.Create("combat_freeze_state_change"));
    }
}
