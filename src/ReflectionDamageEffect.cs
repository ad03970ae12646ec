/*
 * Returns damage to whoever hit the master. ReflectEffect hooks damage_modify, cancels the
 * incoming damage and deals depth times it back to the attacker. ThornEffect hooks be_damage and
 * leaves the incoming hit unchanged; it deals its own damage to the attacker through
 * CombatController, using depth as a factor and the attacker stats captured in the prop.
 */
using UnityEngine;

// be damaged effect
public class ReflectEffect : XObjectEffect 
{
    private float m_depth;
    private DAMAGE_TYPE m_damageType;

    public ReflectEffect(JsonTree prop) : base(prop)
    {
        m_depth = prop.GetFloat("depth");
        m_damageType = prop.GetEnum<DAMAGE_TYPE>("skill_attr");
    }

    public override bool Start()
    {
        base.Start();
        GameObjectComponentEx.GetEventController(m_master).SetEventListener("damage_modify", null, DoDamage);

        return true;
    }

    public override void Stop()
    {
        base.Stop();
        GameObjectComponentEx.GetEventController(m_master).RemoveEventListener("damage_modify", null, DoDamage); 
    }

    protected virtual void DoDamage(XEvent e)
    {
        var ctx = e.ps.GetObject("damage_result") as DamageCalContext;
        // Example: incoming 150 with depth 0.4 returns 60; Convert.ToInt32 rounds halves to the
        // nearest even integer.
        int damageValue = System.Convert.ToInt32(ctx.value * m_depth);
        GameObject obj = e.ps.GetObject("attacker") as GameObject;
        if (obj != null && !obj.IsDead())
        {
            // Pooled context, freed right after the damage call.
            DamageCalContext calctx = DamageCalContext.Allocate();
            calctx.value = damageValue;
            calctx.damageType = m_damageType;
            CombatController.DoDamage(m_master, obj, m_skillProp, calctx);
            DamageCalContext.Free(calctx);
        }

        // Incoming damage is zeroed even when the attacker is missing or dead and nothing is
        // returned.
        ctx.value = 0;

        m_master.GetAvatarController().FlowTextByID("flow_reflect_dmg", damageValue.ToString());
    }
}

public class ThornEffect : XObjectEffect
{
    private float m_depth;
    private DAMAGE_TYPE m_damageType;

    public ThornEffect(JsonTree prop) : base(prop)
    {
        m_depth = prop.GetFloat("depth");
        m_damageType = prop.GetEnum<DAMAGE_TYPE>("skill_attr");
    }

    public override bool Start()
    {
        base.Start();
        GameObjectComponentEx.GetEventController(m_master).SetEventListener("be_damage", null, DoDamage);

        return true;
    }

    public override void Stop()
    {
        base.Stop();
        GameObjectComponentEx.GetEventController(m_master).RemoveEventListener("be_damage", null, DoDamage);
    }

    protected virtual void DoDamage(XEvent e)
    {
        GameObject obj = e.ps.GetObject("attacker") as GameObject;
        if (obj != null && !obj.IsDead())
        {
            // ctx.attacker is the master, so the returned hit counts as the master attacking the
            // original attacker.
            DamageContext ctx = new DamageContext();
            ctx.attackerID = m_attackerID;
            ctx.attacker = m_master;
            ctx.attackerLevel = m_attackerLevel;
            ctx.attackerNcp = m_attackerNakedNcp;
            ctx.camp = m_camp;
            ctx.damageType = m_damageType;
            ctx.attackerEcp = m_attackerEcp;
            ctx.attackerEcpPercent = m_attackerEcpPercent;
            ctx.skillProp = m_skillProp;
            CombatController.DoDamage(obj, ctx, m_depth);
        }
    }
}
