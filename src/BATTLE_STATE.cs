// 战斗的进行状态
public enum BATTLE_STATE
{
    /// <summary>
    /// LateStart sets this value, and both the battle time limit and active skills require it.
    /// </summary>
    START,
    END,
}
