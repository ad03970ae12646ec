// 主线关卡类型（配置 levels.type）
public enum MAINLINE_LEVEL_TYPE
{
    Normal,
    Boss,
    Treasure,
}
