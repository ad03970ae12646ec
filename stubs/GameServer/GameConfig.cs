// Stand-in of the game server (not the real server): the game's own config tables (Resources/config/<table>.json,
// copied beside the program as config/), read where a path needs a price, a reward or a limit.
using System;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class GameConfig
    {
        // the folder holding <table>.json; Server.Start points it at config/ of its data folder
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "config");

        // the table (rows by id, or key/value for misc), empty when there is none
        public static JsonObject Table(string table)
        {
            string file = Path.Combine(Folder, table + ".json");
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject();
        }

        // the row of the table by id, null when there is none
        public static JsonObject Row(string table, string id)
        {
            return Table(table)[id] as JsonObject;
        }

        public static int Int(JsonNode node, int def = 0)
        {
            if (node == null) return def;
            return int.TryParse(node.ToString(), out int n) ? n : def;
        }
    }
}
