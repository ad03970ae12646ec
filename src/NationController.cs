/*
 * Exposes the actor's nation data. Level, power and localized name come from the record NationMgr
 * returns for the actor's "nation_id". Each resource bonus percentage is read from the
 * "nation_grow" config entry for the current nation level. OnStart must run before any property is
 * read, since they all use the record it stores.
 */
using UnityEngine;

public class NationController : XActorBehaviour 
{
    private JsonTree m_nationProp;
    private JsonTree m_myNationProp;

    protected override void OnStart()
    {
        base.OnStart();
        var nation_id = gameObject.GetPropController().GetString("nation_id");
        m_nationProp = NationMgr.instance.GetNationData(nation_id);
        m_myNationProp = gameObject.GetPropController().GetSubJsonTree("nation");
    }

    public int nationLevel{
        get{
            return m_nationProp.GetInt("level");
        }
    }

    public int nationPower{
        get{
            return m_nationProp.GetInt("nation_power");
        }
    }

    public string nationName{
        get{
            return Localization.Get(m_nationProp.GetString("name"));
        }
    }

    public float staminaAddPercent{
        get{
            return GetResourceAddpercent("stamina");
        }
    }
    
    public float energyAddPercent{
        get{
            return GetResourceAddpercent("energy");
        }
    }

    public float moneyAddPercent{
        get{
            return GetResourceAddpercent("money");
        }
    }

    public float nobilityHonorAddPercent{
        get{
            return GetResourceAddpercent("nobility_honor");
        }
    }

    public float nobilityMoneyAddPercent{
        get{
            return GetResourceAddpercent("nobility_money");
        }
    }
    
    /// <summary>
    /// Looked up on every read, keyed by nationLevel. For example, level 3 reads "nation_grow"
    /// entry 3 and returns the field named after the resource.
    /// </summary>
    private float GetResourceAddpercent(string resourceName){
        var nationLevelDesc = ConfigManager.GetConfig("nation_grow", this.nationLevel);
        return nationLevelDesc.GetFloat(resourceName);
    }
}
