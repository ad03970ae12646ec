// 技能属性（配置 skill_attr），与 DAMAGE_TYPE 的物理、法术同值
public enum SKILL_ATTRIBUTE
{
    PHYSICAL = 1,
    MAGICAL = 2,
}
