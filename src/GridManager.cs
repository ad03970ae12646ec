/*
 * Maps world positions onto a square grid laid out around a scene object found by name, and tracks
 * which units stand on or have reserved each cell. Cell coordinates convert between (x, z) pairs,
 * packed integer IDs and world centers, all relative to the reference transform, which is looked
 * up lazily and again after Reset. Units record reservations through SetWantGo and ClearWantGo and
 * their current cell through SetStandPos. IsGridFree consults both maps and skips dead units, and
 * FindEmptyGridToGo uses it to pick an attack cell near a target.
 */
using System.Collections.Generic;
using UnityEngine;

// 战场格子：以场景中的参考点（GridRef）为原点，x 沿参考点右方，z 沿参考点前方（a 方的进攻方向）
// 一个格子只站（或预定）一个活着的单位
public class GridManager
{
    /// <summary>
    /// A single shared instance, so both maps persist until Reset clears them.
    /// </summary>
    static GridManager s_instance = new GridManager();
    public static GridManager instance
    {
        get { return s_instance; }
    }

    // 格子边长
    public const float GRID_SIZE = 2.0f;
    // 每排的格子数；参考点所在格子的坐标
    const int GRID_WIDTH = 32;
    const int REF_GX = 16;
    const int REF_GZ = 16;

    private Transform m_ref;
    // 格子 -> 预定要去的单位
    private Dictionary<int, GameObject> m_wantGo = new Dictionary<int, GameObject>();
    // 单位 -> 站着的格子
    private Dictionary<GameObject, int> m_standPos = new Dictionary<GameObject, int>();

    // 场景加载后重新找参考点
    public void Reset()
    {
        GameObject go = GameObject.Find("GridRef");
        m_ref = go != null ? go.transform : null;
        m_wantGo.Clear();
        m_standPos.Clear();
    }

    public Transform GetRefTransform()
    {
        if (m_ref == null)
        {
            // A missing reference triggers a full Reset, which also empties both maps, so losing
            // the reference object drops every reservation and standing record.
            Reset();
        }
        return m_ref;
    }

    // 该单位的进攻方向
    public Vector3 GetForwardDirection(GameObject go)
    {
        Vector3 dir = GlobalManager.GetAttackDirection();
        // Units whose camp property is "2" attack opposite to the global direction; every other
        // camp value uses it unchanged.
        return go.GetPropController().GetString("camp") == "2" ? -dir : dir;
    }

    public int GetRefPosGX()
    {
        return REF_GX;
    }

    public int GetRefPosGZ()
    {
        return REF_GZ;
    }

    public int ComposeGridID(int x, int z)
    {
        // Row-major packing: x=3, z=17 gives 17*32+3 = 547. An x outside 0..31 would collide with
        // another cell's ID.
        return z * GRID_WIDTH + x;
    }

    public void GetGridXZ(int gridID, out int x, out int z)
    {
        x = gridID % GRID_WIDTH;
        z = gridID / GRID_WIDTH;
    }

    public void GetGridXZ(Vector3 pos, out int x, out int z)
    {
        Transform t = GetRefTransform();
        Vector3 d = pos - t.position;
        // The offset is projected onto the reference's right and forward axes and rounded to the
        // nearest cell, so a point 3.1 units to the right gives x = 16 + round(1.55) = 18.
        x = REF_GX + Mathf.RoundToInt(Vector3.Dot(d, t.right) / GRID_SIZE);
        z = REF_GZ + Mathf.RoundToInt(Vector3.Dot(d, t.forward) / GRID_SIZE);
    }

    public void GetGridXZ(GameObject go, out int x, out int z)
    {
        GetGridXZ(go.GetPosition(), out x, out z);
    }

    public Vector3 GetGridCenter(int gridID)
    {
        int x, z;
        GetGridXZ(gridID, out x, out z);
        Transform t = GetRefTransform();
        Vector3 pos = t.position + t.right * ((x - REF_GX) * GRID_SIZE) + t.forward * ((z - REF_GZ) * GRID_SIZE);
        // Height comes from GlobalManager.GetHeight at the cell's x/z instead of from the
        // reference plane.
        pos.y = GlobalManager.GetHeight(pos.x, pos.z);
        return pos;
    }

    public static float SqrDistanceXZ(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return dx * dx + dz * dz;
    }

    //////////////////////////占位//////////////////////////

    public void SetWantGo(GameObject go, int gridID)
    {
        // Overwrites any existing reservation on the cell, so the last caller wins.
        m_wantGo[gridID] = go;
    }

    public void ClearWantGo(GameObject go, int gridID)
    {
        GameObject owner;
        // Only the reserving unit can release the cell, so a late release from a unit that lost
        // the reservation leaves the new owner's claim intact.
        if (m_wantGo.TryGetValue(gridID, out owner) && owner == go)
        {
            m_wantGo.Remove(gridID);
        }
    }

    // 记下单位现在站的格子
    public void SetStandPos(GameObject go)
    {
        int x, z;
        GetGridXZ(go, out x, out z);
        // One entry per unit, and a later call moves it. Nothing here removes entries, which is
        // why IsGridFree skips dead keys.
        m_standPos[go] = ComposeGridID(x, z);
    }

    // 没有别的活着的单位站着或预定
    public bool IsGridFree(int gridID, GameObject self)
    {
        GameObject owner;
        if (m_wantGo.TryGetValue(gridID, out owner) && owner != self && !owner.IsNullOrDead())
        {
            return false;
        }
        // A linear scan over every recorded unit, so its cost grows with the number of entries.
        foreach (var kv in m_standPos)
        {
            if (kv.Value == gridID && kv.Key != self && !kv.Key.IsNullOrDead())
            {
                return false;
            }
        }
        return true;
    }

    // 去攻击 target 要站的格子：z 方向距离 dist 以内即到位（OK）；否则找离自己最近的空格（FOUND）
    public FindGridResult FindEmptyGridToGo(GameObject self, GameObject target, int dist)
    {
        int sx, sz, tx, tz;
        GetGridXZ(self, out sx, out sz);
        GetGridXZ(target, out tx, out tz);
        // Already within dist rows of the target, so the current cell is returned as OK without
        // checking whether it is occupied.
        if (Mathf.Abs(sz - tz) <= dist)
        {
            return new FindGridResult(FIND_GRID_RESULT.OK, ComposeGridID(sx, sz));
        }

        // side is the side of the target the unit is on. Rows are tried from dist down toward the
        // target, so with dist=0 only the adjacent row d=1 is searched.
        int side = sz < tz ? -1 : 1;
        for (int d = Mathf.Max(dist, 1); d >= 1; --d)
        {
            int z = tz + side * d;
            // Column offsets from the unit's own column are tried as 0, -1, +1, -2, +2 and so on.
            // The 64 steps reach offsets -32 to +31, which covers all 32 columns from any in-range
            // start.
            for (int i = 0; i < GRID_WIDTH * 2; ++i)
            {
                // 0, +1, -1, +2, -2 ...：先找自己这一列
                int x = sx + (i % 2 == 0 ? i / 2 : -(i / 2 + 1));
                // Columns off the grid are skipped because their IDs would alias into another row.
                if (x < 0 || x >= GRID_WIDTH)
                {
                    continue;
                }
                int id = ComposeGridID(x, z);
                if (IsGridFree(id, self))
                {
                    return new FindGridResult(FIND_GRID_RESULT.FOUND, id);
                }
            }
        }
        // Every row from dist down to 1 on the unit's side was full.
        return new FindGridResult(FIND_GRID_RESULT.NO_SPACE, -1);
    }
}
