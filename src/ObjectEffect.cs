/*
 * Applies timed changes to a master object. NoMoveEffect and WudiEffect set a flag on the master's
 * behavior controller and clear it again. NightmareEffect is a curse that ends on the master's
 * first damage_modify event. StealNumericEffect moves a stat from the master to the attacker in
 * installments. ObjectNumericEffect adds a flat or percent stat amount. Each class does its work
 * after the base Start and undoes it in Stop, so a Start must be paired with a Stop for the
 * master's stat tables and flags to return to their earlier values.
 */
using UnityEngine;

public class NoMoveEffect : XObjectEffect 
{
    public NoMoveEffect(JsonTree prop) : base(prop)
    {
    }

    public override bool Start()
    {
        base.Start();
        m_master.GetBehaviorController().SetNoMove( true );

        return true;
    }

    public override void Stop()
    {
        base.Stop();
        m_master.GetBehaviorController().SetNoMove( false );
    }   
}

public class NightmareEffect : CurseEffect
{
    public NightmareEffect(JsonTree prop) : base(prop)
    {
    }

    public override bool Start()
    {
        base.Start();
        // Any damage_modify event on the master ends the effect through Broken, before keep_time
        // runs out.
        GameObjectComponentEx.GetEventController(m_master).SetEventListener("damage_modify", null, Broken);

        return true;
    }

    private void Broken(XEvent e)
    {
        Stop();
    }

    public override void Stop()
    {
        // Removing the listener here also covers the case where Stop is reached through Broken
        // itself.
        GameObjectComponentEx.GetEventController(m_master).RemoveEventListener("damage_modify", null, Broken);
        base.Stop();
    }
}

public class WudiEffect : XObjectEffect
{
    public WudiEffect(JsonTree prop) : base(prop)
    {
    }

    public override bool Start()
    {
        base.Start();
        m_master.GetBehaviorController().SetWudi(true);

        return true;
    }

    public override void Stop()
    {
        m_master.GetBehaviorController().SetWudi(false);
        base.Stop();
    }
}

/// <summary>
/// Moves one stat from master to attacker in count installments spread over keep_time, capped in
/// total by value_added_limit times the master's current value of that stat; Stop returns the whole
/// amount taken.
/// </summary>
public class StealNumericEffect : XObjectEffect 
{
    /// <summary>
    /// The master's flat and percent ECP tables, captured in Start; AddValue subtracts from them
    /// and Stop adds back.
    /// </summary>
    private JsonTree m_masterEcp;
    private JsonTree m_masterEcpPercent;

    /// <summary>
    /// Amount that may still be taken; each installment shrinks it.
    /// </summary>
    private float m_limit;
    /// <summary>
    /// Total taken so far, which Stop hands back to both sides.
    /// </summary>
    private float m_added;
    
    /// <summary>
    /// Zero at Start, so the first Update after Start takes an installment at once.
    /// </summary>
    private float m_nextStealTime;
    private int m_count;
    private float m_intervalTime;

    public StealNumericEffect(JsonTree prop) : base(prop)
    {
    }
     
    public override bool Start()
    {
        base.Start();

        // Both sides must be present and alive; otherwise Start reports failure and no tables are
        // captured.
        if ( m_master == null || m_attacker == null ||
            m_master.IsDead() || m_attacker.IsDead() ) 
        {
            return false;
        }

        m_masterEcp = m_master.GetCombatController().GetEcp();
        m_masterEcpPercent = m_master.GetCombatController().GetEcpPercent();

        m_added = 0.0f;
        m_nextStealTime = 0.0f;
        m_count = m_prop.GetInt("count");
        // Example: keep_time 6 and count 3 give an interval of 2, so installments fall at 0, 2 and
        // 4 seconds after the first Update.
        m_intervalTime = this.keep_time / m_count;
      
        var numericType = m_prop.GetString("numeric_type");
        // Example: value_added_limit 0.2 with the master's combat prop at 500 allows 100 in total.
        m_limit = m_prop.GetFloat( "value_added_limit" ) * m_master.GetCombatController().GetCombatProps().GetFloat(numericType);

        return true;
    }

    /// <summary>
    /// Does not call the base Update, so keep_time expiry is not applied here; after the last
    /// installment, the next due tick sees m_count at 0 and calls Stop.
    /// </summary>
    public override void Update()
    {
        if (state != STATE.STARTED)
        {
            return;
        }
            
        if (GetTime () >= m_nextStealTime)
        {
            if (m_master == null || m_master.IsDead() || m_count <= 0)
            {
                Stop ();
                return;
            }

            m_nextStealTime = GetTime() + m_intervalTime;
            --m_count;
            AddValue();
        }
    }

    protected void AddValue()
    {
        bool isPercent = (m_prop.GetInt("unit") == (int)UNIT.PERCENT);
        // Per-installment amount: base_value_added plus level growth at effect_level.
        float value = ObjectNumericEffect.GetAddValue(m_prop, effect_level);

        if (m_limit <= 0)
        {
            return;
        }

        // Example: limit 100 and installments of 30 take 30, 30, 30, then 10; after that m_limit
        // is 0 and later calls return early.
        if (value > m_limit)
        {
            value = m_limit;
        }

        m_added += value;
        m_limit -= value;

        var numericType = m_prop.GetString("numeric_type");

        if (isPercent)
        {
            m_masterEcpPercent.AddFloat(numericType, -value);
            // The attacker side writes to the effect_ecp tables passed in the prop, not to tables
            // read from the attacker's combat controller.
            m_attackerEcpPercent.AddFloat(numericType, value);
        }
        else
        {
            m_masterEcp.AddFloat(numericType, -value);
            m_attackerEcp.AddFloat(numericType, value);
        }

        m_master.GetEventController().FireEvent("e_cp", JsonTree.Empty);
        m_attacker.GetEventController().FireEvent("e_cp", JsonTree.Empty);

        var flowTip = ConfigManager.GetConfig("effect_flow_tip", numericType);

        if (!m_prop.GetBool("not_flow_tip"))
        {
            m_master.GetAvatarController().FlowBuffText(numericType, false);
            m_attacker.GetAvatarController().FlowBuffText(numericType, true);
        }
    }

    public override void Stop()
    {
        base.Stop();
        var numericType = m_prop.GetString("numeric_type");
        bool isPercent = (m_prop.GetInt("unit") == (int)UNIT.PERCENT);

        // Each side is restored only if it is still alive; a dead side keeps the change.
        if (m_master != null && !m_master.IsDead())
        {
            if (isPercent)
            {
                m_masterEcpPercent.AddFloat(numericType, m_added);
            }
            else
            {
                m_masterEcp.AddFloat(numericType, m_added);
            }

            m_master.GetEventController().FireEvent("e_cp", JsonTree.Empty);
        }

        if (m_attacker != null && !m_attacker.IsDead())
        {
            if (isPercent)
            {
                m_attackerEcpPercent.AddFloat(numericType, -m_added);
            }
            else
            {
                m_attackerEcp.AddFloat(numericType, -m_added);
            }

            m_attacker.GetEventController().FireEvent("e_cp", JsonTree.Empty);
        }
    }
}

/// <summary>
/// Adds a flat or percent amount of one stat to the master while active and removes it in Stop,
/// except hp and rage, which are changed once at Start and not restored.
/// </summary>
public class ObjectNumericEffect : XObjectEffect 
{
    protected JsonTree m_effect_add;
    protected JsonTree m_effect_add_percent;

    public ObjectNumericEffect(JsonTree prop) : base(prop)
    {
    }
     
    public override bool Start()
    {
        // Checked before base Start, so on failure the state stays IDLE and no fx or tip is shown.
        if ( m_master == null || m_master.IsDead() )  
        {
            return false;
        }

        base.Start();

        m_effect_add = m_master.GetCombatController().GetEcp();
        m_effect_add_percent = m_master.GetCombatController().GetEcpPercent();
        AddValue(true);

        return true;
    }

    protected override void FlowTip()
    {
        if (m_prop.GetBool("not_flow_tip"))
        {
            return;
        }
			
        var numericType = m_prop.GetString("numeric_type");

        if (numericType == "blood_absorb")
        {
            GlobalManager.Assert(numericType == "blood_absorb");
        }

        // buff_type defaults to 1 when absent; only DEBUFF passes false to the buff text, all
        // other types pass true.
        if (m_prop.GetInt("buff_type", 1) == (int)ECP_TYPE.DEBUFF) 
        {
			m_master.GetAvatarController().FlowBuffText(numericType, false);
        } 
        else 
        {
			m_master.GetAvatarController().FlowBuffText(numericType, true);
        }
    }

    protected void AddValue(bool add)
    {
        var numericType = m_prop.GetString("numeric_type");
        bool isDebuff = (m_prop.GetInt("buff_type", 1) == (int)ECP_TYPE.DEBUFF);
        bool isPercent = m_prop.GetEnum<UNIT>("unit") == UNIT.PERCENT;

        float value = GetAddValue(m_prop, effect_level);

        // Flat values can also grow with the attacker's base stat: base_percent_added 0.1 and an
        // attacker base value of 200 add 20.
        float percentAdded = m_prop.GetFloat("base_percent_added");
        if (!isPercent && percentAdded > 0)
        {
            value += m_attackerNakedNcp.GetFloat(numericType) * percentAdded;
        }

        // The two negations combine: a buff starts positive and a debuff negative, and removal
        // flips either, so Stop subtracts exactly what Start added.
        if (!add)
        {
            value = -value;
        }

        if (isDebuff)
        {
            value = -value;
        }

        // hp and rage are applied directly to the master's current value once, floored at 0; the
        // removal call returns here without restoring them.
        if (numericType == "hp" || numericType == "rage")
        {
            if (!add)
            {
                return;
            }

            float numericValue = m_master.GetPropController().GetFloat(numericType);
            if (isPercent)
            {
                // Percent scales the current value: hp 800 with value -0.25 gives 600.
                numericValue += numericValue * value;
            }
            else
            {
                numericValue += value;
            }
            m_master.GetPropController().SetFloat(numericType, Mathf.Max(0, numericValue), true);
            return;
        }

        if (isPercent)
        {
            m_effect_add_percent.AddFloat(numericType, value);
        }
        else 
        {
            m_effect_add.AddFloat(numericType, value); 
        }

        // Event names carry the stat, as e_cp_p.<type> for percent changes or e_cp.<type> for flat
        // ones, so listeners can react to one stat.
        if (isPercent)
        {
            m_master.GetEventController().FireEvent("e_cp_p." + numericType, JsonTree.Empty);
        }
        else
        {
            m_master.GetEventController().FireEvent("e_cp." + numericType, JsonTree.Empty);
        }
    }

    public override void Stop()
    {
        base.Stop();
        AddValue(false);
    }

    public static float GetAddValue(JsonTree prop, int skillLevel)
    {
        return SkillNumericEffect.GetAddValue(prop, skillLevel);
    }
}
