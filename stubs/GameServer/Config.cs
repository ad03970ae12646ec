// Stand-in of the game server (not the real server): the game's own config tables, Resources/config/<table>.json
// (copied beside the program as config/), each read when first asked for.
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class Config
    {
        static string s_folder;
        static readonly Dictionary<string, JsonObject> s_tables = new Dictionary<string, JsonObject>();

        public static void Load(string folder)
        {
            lock (s_tables)
            {
                s_folder = folder;
                s_tables.Clear();
            }
        }

        // the table (rows keyed by id, or the keys of misc), or null
        public static JsonObject Table(string name)
        {
            lock (s_tables)
            {
                if (!s_tables.TryGetValue(name, out JsonObject table))
                {
                    string file = Path.Combine(s_folder, name + ".json");
                    table = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : null;
                    s_tables[name] = table;
                }
                return table;
            }
        }

        // a row of a table, or null
        public static JsonObject Row(string table, string id)
        {
            JsonObject t = Table(table);
            return t == null || id == null ? null : t[id] as JsonObject;
        }
    }
}
