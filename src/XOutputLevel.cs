/*
 * Fills one item-source row from the levels config and from the dungeon that level belongs to, and
 * passes clicks on with caller-supplied data.
 */
using UnityEngine;

// 物品的掉落关卡（物品来源列表中的一行）：关卡图标、名字和所在副本的名字，点击调用监听
//
// 子节点:
//   Icon         UISprite  关卡图标
//   Name         UILabel   关卡名
//   DungeonName  UILabel   副本名
//   UIButton 在本节点或子节点上
public class XOutputLevel : XUIBehaviour
{
    public void SetLevel(string levelId)
    {
        JsonTree level = ConfigManager.GetConfig("levels", levelId);
        if (level == null)
        {
            // An unknown level id logs an error and leaves the row's previous contents unchanged.
            Debug.LogError("unknown level, id:" + levelId);
            return;
        }

        xWidget<UISprite>("Icon").SetSpriteName(level.GetString("icon"));
        xLabel("Name").SetTextKey(level.GetString("name"));

        JsonTree dungeon = ConfigManager.GetConfig("dungeons", level.GetString("dungeon_id"));
        // A missing dungeon config shows an empty dungeon name instead of stopping.
        xLabel("DungeonName").SetTextKey(dungeon != null ? dungeon.GetString("name") : string.Empty);
    }

    // 点击调用 cb(userdata)
    public void SetListener(JsonTree userdata, UIEventCallback cb)
    {
        GetComponentInChildren<UIButton>().SetListener(() =>
        {
            cb(userdata);
        });
    }
}
