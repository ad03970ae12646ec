/*
 * Holds plain data; hero_ids starts as an empty list rather than null.
 */
using System.Collections.Generic;

// 一波怪：队首所在的格子、怪的 id 与数量、属性系数
public class WaveConfig
{
    public int head_grid;
    public List<ID_Count> hero_ids = new List<ID_Count>();
    public JsonTree monster_factor;
}
