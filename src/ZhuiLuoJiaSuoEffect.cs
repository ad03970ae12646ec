/*
 * Runs an effect between the attacker and a master object. Start plays an optional start fx on the
 * attacker, and when that fx hits, it plays a second fx from attacker to master and attaches the
 * listed effects to the master. While started, each Update checks the z grid distance between them
 * and stops when either side is gone or dead or the distance grows. Stop destroys the fx objects
 * created here and removes the attached effects from a living master.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZhuiLuoJiaSuoEffect : XEffect
{
	GameObject m_master;
	string m_startFxID;
	string m_fxID;
	string m_effectID;
	List<GameObject> m_fxObjs = new List<GameObject>();
	List<string> m_effectUIDs = new List<string>();
	/// <summary>
	/// Last z grid distance seen, starting at infinity so the first check cannot stop the effect.
	/// </summary>
	float m_dist;

	public ZhuiLuoJiaSuoEffect(JsonTree prop) : base(prop)
	{
		m_master = prop.GetObject("master") as GameObject;
		m_startFxID = prop.GetString("start_fx_id");
		m_fxID = prop.GetString("fx_id");
		m_effectID = prop.GetString("attach_effect_id");
		m_effectUIDs.Clear();
		m_dist = float.PositiveInfinity;
	}

	public override bool Start()
	{
		if (!string.IsNullOrEmpty(m_startFxID))
		{
			JsonTree prop = new JsonTree();
			prop.SetString("fx_id", m_startFxID);
			prop.SetObject("sender", m_attacker);
			prop.SetObject("src_object", m_attacker);
			prop.SetObject("target_object", m_attacker);
			prop.SetEventCallback("on_hit", (e) =>
			{
				if (!string.IsNullOrEmpty(m_fxID))
				{
					JsonTree sprop = JsonTree.AllocateJsonTree();
					sprop.SetString("fx_id", m_fxID);
					sprop.SetObject("sender", m_attacker);
					sprop.SetObject("src_object", m_attacker);
					sprop.SetObject("target_object", m_master);
					m_fxObjs.Add(ObjectBuilder.CreateFxEffect(sprop));

					// attach_effect
					string attackerID = m_prop.GetString("attacker_id");
					JsonTree skill_prop = m_prop.GetSubJsonTree("skill_prop");
					string camp = m_prop.GetString("camp");
					JsonTree attackerNakedNcp = m_prop.GetSubJsonTree("attacker_naked_ncp");
					int attackerLevel = m_prop.GetInt("attacker_level");
					JsonTree ecp = m_prop.GetSubJsonTree("effect_ecp");
					JsonTree ecpPercent = m_prop.GetSubJsonTree("effect_ecp_p");
					List<string> attachEffectIDs = m_prop.GetStringList("attach_effect_id");
					if (attachEffectIDs != null)
					{
						foreach (string eid in attachEffectIDs)
						{
							string uid = EffectBuilder.AddXObjectEffect(m_attacker, m_master, eid, skill_prop, camp, attackerID, attackerNakedNcp, ecp, ecpPercent, attackerLevel);
							// The uids are kept so Stop can remove these effects from the master.
							m_effectUIDs.Add(uid);
						}
					}
				}
			});
			m_fxObjs.Add(ObjectBuilder.CreateFxEffect(prop));

		}

		base.Start();

		return true;
	}

	public override void Update()
	{
		if (state != STATE.STARTED) return;
		base.Update();

		CheckDist();
	}

	void CheckDist()
	{
		if (m_master == null || m_master.IsDead() || m_attacker == null || m_attacker.IsDead())
		{
			Stop();
			return;
		}

		var gm = GridManager.instance;
		int x1, z1, x2, z2;
		gm.GetGridXZ(m_attacker, out x1, out z1);
		gm.GetGridXZ(m_master, out x2, out z2);
		// Only the z grid difference counts, e.g. z 3 and 7 give 4. Once 4 is stored, a later 5
		// stops the effect, while 4 or less keeps it running.
		int dist = Mathf.Abs(z2 - z1);

		if (m_dist < dist)
		{
			Stop();
			return;
		}

		m_dist = dist;
	}

	public override void Stop()
	{
		foreach (var fx in m_fxObjs)
		{
			if (fx != null)
			{
				ObjectBuilder.DestroyFxEffect(fx.GetComponent<FxEffect>());
			}
		}

		// Effects are removed only from a master that is still present and alive.
		if (m_master != null && m_master.IsDead() == false)
		{
			foreach (string uid in m_effectUIDs)
			{
				m_master.GetEffectController().RemoveEffect(uid);
			}
		}

		base.Stop();
	}

	public override void Resume()
	{
		base.Resume();
	}
}
