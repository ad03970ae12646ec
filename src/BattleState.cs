using UnityEngine;

// 战斗状态的基类：a、b 两方玩家
public class BattleState : GameState
{
    protected GameObject m_aPlayer;
    protected GameObject m_bPlayer;

    public BattleState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree ps)
    {
        base.Start(ps);
        m_aPlayer = ps.GetObject("a_player") as GameObject;
        m_bPlayer = ps.GetObject("b_player") as GameObject;
    }

    // 两方的阵营
    public string aPlayerCamp
    {
        get { return "1"; }
    }

    public string bPlayerCamp
    {
        get { return "2"; }
    }

    public GameObject GetAPlayer()
    {
        return m_aPlayer;
    }
}
