// 一次伤害的结果
public enum DMG_RESULT
{
    /// <summary>
    /// Declared in order with no explicit values, so NORMAL, CRITICAL and MISS are 0, 1 and 2.
    /// </summary>
    NORMAL,
    CRITICAL,
    MISS,
}
