// 数值单位（配置 unit）；不填（0）为数值
public enum UNIT
{
    PERCENT = 1,
}
