// 伤害类型（技能、特效的 damage_type；物理、法术与 SKILL_ATTRIBUTE 同值，skill_attr 也按本枚举读）
public enum DAMAGE_TYPE
{
    NONE = 0,
    PHYSICAL_ATTACK = 1,
    MAGICAL_ATTACK = 2,
    HEAL = 3,
    PHYSICAL_AND_HEAL = 4,
    MAGICAL_AND_HEAL = 5,
}
