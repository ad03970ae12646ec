/*
 * Holds two variants of existing effects. MoNengYongDongEffect delays thorn damage: when the
 * master is hit, it fires an fx from master to attacker and deals the ThornEffect damage only on
 * impact. ZengHenZhiDunEffect is a damage-decrease effect that, if stopped before its time runs
 * out, adds every attach_effect_id effect to the master.
 */
using UnityEngine;

public class MoNengYongDongEffect : ThornEffect
{
    public MoNengYongDongEffect(JsonTree prop)
        : base(prop)
    {

    }

    protected override void DoDamage(XEvent e)
    {
        GameObject attacker = e.ps.GetObject("attacker") as GameObject;
        if (attacker != null && !attacker.IsDead())
        {
            string hitFxID = m_prop.GetString("hit_fx_id");
            JsonTree args = JsonTree.AllocateJsonTree();
            args.SetString("fx_id", hitFxID);
            args.SetObject("sender", m_master);
            args.SetObject("src_object", m_master);
            args.SetObject("target_object", attacker);
            args.SetEventCallback("on_hit", (XEvent hitEvent) =>
                {
                    // A new be_damage event carries only the attacker, which is the only field
                    // ThornEffect's DoDamage reads.
                    BaseDoDamage(XEvent.Create("be_damage", "attacker", attacker));
                });
            ObjectBuilder.CreateFxEffect(args);
        }
    }

    private void BaseDoDamage(XEvent e)
    {
        base.DoDamage(e);
    }
}

public class ZengHenZhiDunEffect : DamageDecreaseEffect
{
    public ZengHenZhiDunEffect(JsonTree cfg)
        : base(cfg)
    {

    }

    public override void Stop()
    {
        base.Stop();

        // Only an early stop, before m_overTime, creates the follow-up effects; expiring by time
        // adds none.
        if (GetTime() < m_overTime)
        {
			var attachEffectIDS = m_prop.GetStringList("attach_effect_id");
			var attackerNakedNcp = m_prop.GetSubJsonTree("attacker_naked_ncp");
			var camp = m_prop.GetString("camp");
			int attackerLevel = m_prop.GetInt("attacker_level");
			var skillProp = m_prop.GetSubJsonTree("skill_prop");
			
			foreach (var id in attachEffectIDS)
			{
			var cfg = new JsonTree();
			cfg.SetObject("master", m_master);
			cfg.SetObject("sender", m_attacker);
			cfg.SetObject("attack_cxt", m_prop.GetObject("attack_cxt"));
			cfg.SetSubJsonTree("attacker_naked_ncp", attackerNakedNcp);
			cfg.SetString( "camp", camp);
			cfg.SetInt( "attacker_level", attackerLevel);
			cfg.SetString("effect_id", id);
			cfg.SetSubJsonTree("skill_prop", skillProp);

			XEffect effect = EffectBuilder.CreateEffect(cfg);
			m_master.GetEffectController().AddEffect(effect);
			
			}
        }
    }
}
