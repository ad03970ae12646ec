// 技能类型（配置 skill_type）：普通攻击、自动释放的技能、怒气满后释放的主动技能
public enum SKILL_TYPE
{
    /// <summary>
    /// Implicit values 0, 1 and 2 in declaration order; reordering the members changes them.
    /// </summary>
    GENERAL_SKILL,
    AUTO_SKILL,
    ACTIVE_SKILL,
}
