/*
 * Singleton that merges live nation records from the global "nation" data with their static
 * "nation" config, and lists a mainland's nations keyed by nation id.
 */
using UnityEngine;

public class NationMgr
{
	private static NationMgr s_instance = new NationMgr();
	public static NationMgr instance{
		get{
			return s_instance;
		}
	}

	/// <summary>
	/// When notIncludeNotOpen is true, nations whose "is_open" is false are left out. The order
	/// follows the mainland's "nation_ids".
	/// </summary>
	public JsonTree GetNationList(string mainland_id, bool notIncludeNotOpen = false){
		JsonTree tree = new JsonTree();
		var mainland = ConfigManager.GetConfig("mainland", mainland_id);
		var nationList = mainland.GetStringList("nation_ids");
		foreach(string nation_id in nationList){
			JsonTree nation = GetNationData(nation_id);
			if(notIncludeNotOpen && nation.GetBool("is_open") == false){
				continue;
			}
			tree.SetSubJsonTree(nation_id, nation);
		}

		return tree;
	}

	/// <summary>
	/// Scans the global records for a matching "nation_id". A match gets the config set as its
	/// prototype and is returned; otherwise the config tree itself is returned.
	/// </summary>
	public JsonTree GetNationData(string nation_id)
	{
		var list = GlobalDataMgr.instance.GetData("nation");
		var nationConf = ConfigManager.GetConfig("nation", nation_id);
		foreach(var pair in list){
			JsonTree n = pair.Value as JsonTree;
			if(nation_id == n.GetString("nation_id")){
				n.prototype = nationConf;
				return n;
			}
		}
		return nationConf;//not found
	}

}
