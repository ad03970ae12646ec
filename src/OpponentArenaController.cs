/*
 * Reads an opponent actor's arena data from that actor's own property controller: the heroes in
 * its defense team, its nobility config and the summed combat power of that team.
 */
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

// 竞技场的对手
public class OpponentArenaController : XSmartBehaviour
{

    public OpponentArenaController()
    {
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    //取团队有的hero
	public List<JsonTree> GetTeamHeros()
	{
		var heros = new List<JsonTree>();
		var team = this.gameObject.GetPropController().GetSubJsonTree("arena.defense_team");
		
		if (team == null)
		{
			return heros;
		}
		
		foreach (var it in team)
		{
			heros.Add(GetHero(it.Key));
		}
		
		return heros;
	}

	public JsonTree nobility
	{
		//取当前
		get
        {
            return ConfigManager.GetConfig("nobility", this.gameObject.GetPropController().GetString("arena.nobility"));
        }
    }

	public JsonTree GetHero(string uid)
	{
		var hero = this.gameObject.GetPropController().GetSubJsonTree("hero." + uid);

		// Sets the object config for the hero's id as the prototype only when the hero tree has
		// none yet.
		if (hero.prototype == null)
		{
			hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
		}

		return hero;
	}

    //team战斗力
    public int GetTeamCombatPower()
    {
        var heros = this.GetTeamHeros();
        return HeroController.GetTeamCombatPower(heros);
    }
}
