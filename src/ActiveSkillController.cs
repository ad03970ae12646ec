// 英雄的主动技能
public class ActiveSkillController : XActorBehaviour
{
    // 正在放主动技能
    private bool m_inActiveSkill;

    // 战斗冻结（有英雄放主动技能）时，除了放技能的英雄，其他都冻结
    public bool IsShouldBeFreeze(string skillID)
    {
        return !m_inActiveSkill;
    }
}
