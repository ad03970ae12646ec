// GridManager.FindEmptyGridToGo 的结果
public struct FindGridResult
{
    public FIND_GRID_RESULT result;
    /// <summary>
    /// Grid id paired with result; its meaning depends on which result is set.
    /// </summary>
    public int grid_id;

    public FindGridResult(FIND_GRID_RESULT result, int grid_id)
    {
        this.result = result;
        this.grid_id = grid_id;
    }
}
