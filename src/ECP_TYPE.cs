// 属性加成的方向（配置 buff_type，不填按增益）
public enum ECP_TYPE
{
    DEBUFF = 2,
}
