// Stand-in of the game server (not the real server): what an actor is given and what it pays, for the shop, sign-in,
// task, redeem and pay paths. A reward is a config row's amounts (money, diamond, exp, ...) and item_list
// [id, count, ...]; items are kept as items.<uid> {uid, id, count}, a new one with uid = id; exp raises the level by actor_grow's need_exp.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class Rewards
    {
        static readonly string[] s_amounts = { "money", "diamond", "exp", "honor", "energy", "stamina", "e_medal" };

        // the number at the dotted path of the actor's properties (0 when there is none)
        public static int Int(Actor actor, string path)
        {
            JsonNode node = actor.Props;
            foreach (string key in path.Split('.')) node = node is JsonObject o ? o[key] : null;
            return GameConfig.Int(node);
        }

        public static void Add(Actor actor, string path, int n, JsonObject changeSet)
        {
            actor.Set(path, Int(actor, path) + n, changeSet);
        }

        public static void Give(Actor actor, JsonObject row, JsonObject changeSet)
        {
            foreach (string key in s_amounts)
            {
                int n = GameConfig.Int(row[key]);
                if (n != 0) Add(actor, key, n, changeSet);
            }
            JsonArray items = row["item_list"] as JsonArray ?? new JsonArray();
            for (int i = 0; i + 1 < items.Count; i += 2) AddItem(actor, items[i].ToString(), GameConfig.Int(items[i + 1]), changeSet);
            LevelUp(actor, changeSet);
        }

        public static void AddItem(Actor actor, string id, int count, JsonObject changeSet)
        {
            // a stack the actor already holds under another uid (as the seed actor's) grows
            string uid = (actor.Props["items"] as JsonObject)?.FirstOrDefault(kv => (string)kv.Value?["id"] == id).Key ?? id;
            actor.Set("items." + uid, new JsonObject { ["uid"] = uid, ["id"] = id, ["count"] = Int(actor, "items." + uid + ".count") + count }, changeSet);
        }

        // takes price of the currency (config currency: its property holds the amount); false when the actor has less
        public static bool Pay(Actor actor, string currency, int price, JsonObject changeSet)
        {
            string property = (string)GameConfig.Row("currency", currency)?["property"] ?? currency;
            if (Int(actor, property) < price) return false;
            Add(actor, property, -price, changeSet);
            return true;
        }

        // the error code of a currency the actor has too little of
        public static string NotEnough(string currency)
        {
            return "s_not_enough_" + currency;
        }

        static void LevelUp(Actor actor, JsonObject changeSet)
        {
            int level = Int(actor, "level"), exp = Int(actor, "exp");
            JsonObject grow = GameConfig.Table("actor_grow");
            int need;
            while (grow[(level + 1).ToString()] != null && (need = GameConfig.Int(grow[level.ToString()]?["need_exp"])) > 0 && exp >= need)
            {
                exp -= need;
                ++level;
            }
            if (level == Int(actor, "level")) return;
            actor.Set("exp", exp, changeSet);
            actor.Set("level", level, changeSet);
        }
    }
}
