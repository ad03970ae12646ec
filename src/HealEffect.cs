/*
 * Heals its master a fixed number of times spread over the effect's keep time, and stops early if
 * the master dies.
 */
using UnityEngine;

public class HealEffect : XObjectEffect
{
    private int m_count;
    private float m_intervalTime;
    private float m_depth;
    private float m_nextTime;

    public HealEffect(JsonTree prop) : base(prop)
    {
        m_count = prop.GetInt("count");
        m_depth = prop.GetFloat("depth", 1);
        m_nextTime = 0;
        // For example, a keep_time of 3 and a count of 6 give one heal every 0.5. m_nextTime
        // starts at 0, so the first heal lands on the first update.
        m_intervalTime = this.keep_time / m_count;
    }

    public override void Update()
    {
        if (this.state != XEffect.STATE.STARTED)
        {
            return;
        }

        if (GetTime() >= m_nextTime)
        {
            if (m_master == null || m_master.IsDead())
            {
                this.Stop();
                return;
            }

            // The next tick is scheduled from the current time, so a late update shifts every
            // later tick.
            m_nextTime = GetTime() + m_intervalTime;
            --m_count;

            HealContext context;
            context.attackerID = m_attackerID;
            context.attacker = m_attacker;
            context.attackerLevel = m_attackerLevel;
            context.attackerNcp = m_attackerNakedNcp;
            context.camp = m_camp;
            context.attackerEcp = m_attackerEcp;
            context.attackerEcpPercent = m_attackerEcpPercent;
            context.skillProp = this.m_skillProp;

            CombatController.DoHeal(m_master, context, m_depth);
        }

        // This check runs after the heal, so a count of 6 yields six heals and the stop follows
        // the sixth.
        if (m_count <= 0)
        {
            Stop();
        }
    }
}
