// 目标筛选方式
public enum TARGET_FILTER_TYPE
{
    /// <summary>
    /// RANDOM is the only member and has the value 0.
    /// </summary>
    RANDOM,
}
