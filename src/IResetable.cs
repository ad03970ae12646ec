// 可被对象池回收重用的对象
public interface IResetable
{
    /// <summary>
    /// Implementations must leave the object ready for reuse by the pool.
    /// </summary>
    void Reset();
}
