/*
 * Loads JSON config tables from Resources the first time each is asked for, then caches the parsed
 * JsonTree per table name in one static dictionary that all callers share. Row lookups go through
 * the whole-table lookup, so reading any row loads its table. ReloadConfig and Preload drop cached
 * tables, and the next access reads the asset again.
 */
using System.Collections.Generic;
using UnityEngine;

// 配置表：Resources/config/<table>.json，每个表是以 id 为键的行（misc、formula、server 为键值表）
public class ConfigManager
{
    static ConfigManager s_instance = new ConfigManager();
    public static ConfigManager instance
    {
        get { return s_instance; }
    }

    static Dictionary<string, JsonTree> s_tables = new Dictionary<string, JsonTree>();

    public static JsonTree misc
    {
        get { return GetConfig("misc"); }
    }

    public static JsonTree formula
    {
        get { return GetConfig("formula"); }
    }

    // 整个表，没有时返回 null
    public static JsonTree GetConfig(string table)
    {
        JsonTree tree;
        if (s_tables.TryGetValue(table, out tree))
        {
            return tree;
        }

        // The server table sits at the Resources root, and every other table sits under config/.
        TextAsset text = Resources.Load<TextAsset>(table == "server" ? "server" : "config/" + table);
        // Missing or unparsable tables are never stored in the cache, so each later call tries the
        // load again.
        if (text == null)
        {
            return null;
        }

        tree = new JsonTree();
        if (!tree.SetJsonString(text.text))
        {
            Debug.LogError("bad config " + table);
            return null;
        }
        s_tables[table] = tree;
        return tree;
    }

    // 表中的一行，没有时返回 null
    public static JsonTree GetConfig(string table, string id)
    {
        JsonTree tree = GetConfig(table);
        object row;
        // A row that exists but is not an object also gives null, because of the as-cast.
        return tree != null && tree.TryGetValue(id, out row) ? row as JsonTree : null;
    }

    public static JsonTree GetConfig(string table, int id)
    {
        return GetConfig(table, id.ToString());
    }

    // 丢弃缓存，下次读取时重新加载
    public static void ReloadConfig(string table)
    {
        s_tables.Remove(table);
    }

    // 更新之后，丢弃所有已读的表
    public void Preload()
    {
        s_tables.Clear();
    }
}
