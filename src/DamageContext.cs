/// <summary>
/// Snapshot of an attacker taken for one damage calculation. Init asserts that the attacker exists
/// and is alive, then reads its id, level, camp and the n_cp, e_cp and e_cp_p subtrees from its
/// PropController, along with the given damage type and skill props. DamageObject copies these
/// fields into its own state.
/// </summary>
public struct DamageContext
{
    public string attackerID;
    public UnityEngine.GameObject attacker;
    public int attackerLevel;
    public JsonTree attackerNcp; 
    public JsonTree attackerEcp; 
    public JsonTree attackerEcpPercent; 
    public JsonTree skillProp;                
    
    public DAMAGE_TYPE damageType;
    public string camp;

    public void Init(UnityEngine.GameObject attacker, DAMAGE_TYPE dmgType, JsonTree skillProp)
    {
        GlobalManager.Assert(!attacker.IsNullOrDead());

        PropController prop = attacker.GetPropController();

        this.attackerID = prop.GetString("id");
        this.attacker = attacker;
        this.attackerLevel = prop.GetInt("level");
        this.attackerNcp = prop.GetSubJsonTree("n_cp"); 
        this.camp = prop.GetString("camp");

        this.damageType = dmgType;

        this.attackerEcp = prop.GetSubJsonTree("e_cp");          
        this.attackerEcpPercent = prop.GetSubJsonTree("e_cp_p"); 
        this.skillProp = skillProp;
    }
}
