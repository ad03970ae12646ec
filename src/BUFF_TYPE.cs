// 特效的增益类型（配置 buff_type）
public enum BUFF_TYPE
{
    BUFF = 1,
}
