/*
 * Picks a loading tip when entering a level, in two random steps: first a category weighted by
 * "prob" in the "tip_category" config, then a uniform pick among that category's tips. Init must
 * run first. It sums the weights and groups the "tip" config by t_type. It then builds category
 * "3" from every soul equipment entry and category "4" from items of quality 4, 6 or 8, each
 * wrapped in a JsonTree whose prototype is the source config.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;

// 进入关卡时Tip选择
public class TipManager : XSmartBehaviour
{
	private static TipManager s_instance;
	Dictionary<string, List<JsonTree>> m_tipMap = new Dictionary<string, List<JsonTree>>();
	int m_totalProb = 0;

	void Awake()
	{
		// The static instance is the most recent TipManager to wake, and stays null until one
		// does.
		s_instance = this;
	}

	public void Init()
	{
		m_tipMap.Clear();
		JsonTree typeConfig = ConfigManager.GetConfig("tip_category");
		m_totalProb = 0;
		foreach (var pair in typeConfig)
		{
			JsonTree config = pair.Value as JsonTree;
			m_totalProb += config.GetInt("prob");
		}

		// 加入普通tip
		JsonTree tipConfig = ConfigManager.GetConfig("tip");
		foreach (var pair in tipConfig)
		{
			JsonTree config = pair.Value as JsonTree;
			var type = config.GetString("t_type");
			if (!m_tipMap.ContainsKey(type))
			{
				var val = new List<JsonTree>();
				val.Add(config);
				m_tipMap[type] = val;
			}
			else
			{
				m_tipMap[type].Add(config);
			}
		}

		// 加入魂装tip
		m_tipMap["3"] = new List<JsonTree>();
		JsonTree soulEquipTipConfig = ConfigManager.GetConfig("soul_equip");
		foreach (var pair in soulEquipTipConfig)
		{
			JsonTree cfg = JsonTree.Create("t_type", "3");
			cfg.prototype = pair.Value as JsonTree;
			m_tipMap["3"].Add(cfg);
		}

		// 加入稀有物品tip
		m_tipMap["4"] = new List<JsonTree>();
		JsonTree itemConfig = ConfigManager.GetConfig("item");
		foreach (var pair in itemConfig)
		{
			JsonTree cfg = pair.Value as JsonTree;
			var quality = cfg.GetString("quality");
			if (quality == "4" || quality == "6" || quality == "8")
			{
				JsonTree cfgGood = JsonTree.Create("t_type", "4");
				cfgGood.prototype = pair.Value as JsonTree;
				m_tipMap["4"].Add(cfgGood);
			}
		}
	}

	public static TipManager instance
	{
		get
		{
			return s_instance;
		}
	}

	// 选择一个tip
	public JsonTree SelectOneTip()
	{
		JsonTree typeConfig = ConfigManager.GetConfig("tip_category");
		// Walks the cumulative weights: with weights 10, 20 and 70, a dice of 25 passes 10, falls
		// under 30 and selects the second category.
		var dice = GlobalManager.GetRandomRangeInt(0, m_totalProb - 1);
		int sum = 0;
		JsonTree topType = null;
		// 先根据概率选择tip类型
		foreach (var pair in typeConfig)
		{
			var config = pair.Value as JsonTree;
			sum += config.GetInt("prob");
			if (dice < sum)
			{
				topType = config;
				break;
			}
		}
		// 再随机选择此类型中的一个tip
		var type = topType.GetString("t_type");
		// Every t_type listed in tip_category needs a non-empty list in m_tipMap for this lookup
		// and pick to succeed.
		var list = m_tipMap[type];
		return list[GlobalManager.GetRandomRangeInt(0, list.Count - 1)];
	}
}
