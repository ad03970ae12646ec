// 目标阵营
public enum TARGET_CAMP
{
    /// <summary>
    /// Values follow declaration order from 0, so ENEMY is 0 and CORPSE is 2.
    /// </summary>
    ENEMY,
    ENEMY_AND_SELF_TREAM,
    CORPSE,
}
