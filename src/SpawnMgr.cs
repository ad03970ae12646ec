/*
 * Turns "spawn" config entries into lists of waves, cached per spawn id. Each wave has a head grid
 * and (monster id, count) pairs. Every instance getter first calls __CheckInit, which parses a
 * spawn id on its first use and then reuses the result. The static helpers read the config
 * directly and do not use the cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpawnMgr
{
    /// <summary>
    /// The cache is keyed by spawn id. An entry is added only when its config exists, so a missing
    /// config is looked up again on every call.
    /// </summary>
    private Dictionary<string, List<WaveConfig>> m_spawns = new Dictionary<string, List<WaveConfig>>();

    private static SpawnMgr _instance = new SpawnMgr();

    public static SpawnMgr instance
    {
        get { return _instance; }
    }

    public int GetWaveCount(string spawn_id)
    {
        __CheckInit(spawn_id);

        List<WaveConfig> l;
        if (m_spawns.TryGetValue(spawn_id, out l))
        {
            return l.Count;
        }

        return 0;
    }

    private void __CheckInit(string spawn_id)
    {
        List<WaveConfig> l;
        if(m_spawns.TryGetValue(spawn_id, out l))
        {
            // only init once
            return;
        }

        JsonTree conf = ConfigManager.GetConfig("spawn", spawn_id);
        if (conf == null)
        {
            return;
        }

        l = new List<WaveConfig>();
        m_spawns[spawn_id] = l;

        // Waves are numbered from 1 in the config keys. Parsing stops at the first wave whose dist
        // is 0.
        int wave_index = 0;
        while(true)
        {
            WaveConfig wc = new WaveConfig();

            // dist
            int dist = conf.GetInt("wave_" + (wave_index + 1) + "_dist");
            if(dist == 0)
            {
                break;
            }

            List<string> heros = conf.GetStringList("wave_" + (wave_index + 1) + "_heros");

            // get start grid x z from the reference position
            int start_grid_x = GridManager.instance.GetRefPosGX();
            // The head grid is measured from the grid reference position at the time of first
            // parsing. That value is then cached along with the rest of the wave.
            int start_grid_z = GridManager.instance.GetRefPosGZ() + dist;
            wc.head_grid = GridManager.instance.ComposeGridID(start_grid_x, start_grid_z);

            // The hero list is flat id/count pairs. For example, ["m1","3","m2","2"] gives (m1,3)
            // and (m2,2). A trailing id with no count is skipped.
            for (int i = 0; i < heros.Count - 1; i+=2)
            {
                wc.hero_ids.Add(new ID_Count(heros[i], int.Parse(heros[i + 1])));
            }

            wc.monster_factor = conf.GetSubJsonTree("wave_" + (wave_index + 1) + "_monster_factor");

            l.Add(wc);

            ++wave_index;
        }

    }

    public WaveConfig GetSpawnList(string spawn_id, int wave_index)
    {
        __CheckInit(spawn_id);

        List<WaveConfig> l;
        if(m_spawns.TryGetValue(spawn_id, out l))
        {
            // Throws if wave_index is outside 0..Count-1. Returns null only when the spawn id has
            // no config.
            return l[wave_index];
        }
        return null;
    }

    /// <summary>
    /// Adds up the counts of every pair in every cached wave. The result is 0 for an unknown spawn
    /// id.
    /// </summary>
    public int GetHeroCount(string spawn_id)
    {
        int heroCount = 0;
        __CheckInit(spawn_id);
        List<WaveConfig> l;
        if (m_spawns.TryGetValue(spawn_id, out l))
        {
            foreach (WaveConfig waveConfig in l)
            {
                foreach (var id_count in waveConfig.hero_ids )
                {
                    heroCount += id_count.count;
                }
            }
        }
        return heroCount;
    }


    /// <summary>
    /// Returns the z part of the wave's head grid, which is the reference z plus that wave's dist,
    /// or -1 when the spawn id has no config.
    /// </summary>
    public int GetWaveDistHeadGridZ(string spawn_id, int wave_index)
    {
        __CheckInit(spawn_id);

        List<WaveConfig> l;
        if(m_spawns.TryGetValue(spawn_id, out l))
        {
            int _, z;
            GridManager.instance.GetGridXZ(l[wave_index].head_grid, out _, out z);
            return z;
        }

        return -1;
    }

	public static bool IsSpawnNotConfigOrNull(string spawnID)
	{
		JsonTree spawnConfig = ConfigManager.GetConfig ("spawn", spawnID);
		// Only wave 1 is checked. A config with an empty first wave counts as not configured.
		return spawnConfig == null || spawnConfig.GetStringList("wave_1_heros").Count == 0;
	}

	public static Dictionary<string, int> GetSpawnMonsterIDCountList(string spawnID)
	{
		Dictionary<string, int> spawnMonsterIDCountList = new Dictionary<string, int>();
		JsonTree spawnConfig = ConfigManager.GetConfig ("spawn", spawnID);
		if (spawnConfig != null) 
		{
			// Unlike __CheckInit, this loop stops at the first wave with an empty hero list, not
			// at a zero dist.
			for (int waveIndex = 1; ; waveIndex++) 
			{
				List<string> heroes = spawnConfig.GetStringList("wave_" + waveIndex + "_heros");
				if (heroes.Count == 0) 
				{
					break;
				}

				for (int index = 0; index < heroes.Count; index+=2) 
				{
					string monsterID = heroes[index];
					int monsterCount = Convert.ToInt32(heroes[index + 1]);
					// The same monster id in different pairs or waves is added into one total. For
					// example, (m1,3) in wave 1 and (m1,2) in wave 2 give m1 = 5.
					if (spawnMonsterIDCountList.ContainsKey(monsterID)) 
					{
						spawnMonsterIDCountList[monsterID] += monsterCount;
					}
					else
					{
						spawnMonsterIDCountList.Add(monsterID, monsterCount);
					}
				}
			}
		}
		return spawnMonsterIDCountList;
	}
}
