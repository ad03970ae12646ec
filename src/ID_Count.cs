/// <summary>
/// 物品ID与数量
/// </summary>
public class ID_Count
{
    public string id;
    public int count;

    /// <summary>
    /// Stores id and count exactly as given; neither is validated.
    /// </summary>
    public ID_Count(string id, int count)
    {
        this.id = id;
        this.count = count;
    }
}
