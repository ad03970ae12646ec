// Stand-in of the game server (not the real server): the handbook exchange. A handbook (config hand_book) collects the
// findings (items of type 6) of its hand_book_id; its box N is exchanged for one each of box_N_need_kinds kinds held,
// the first by limit_level, and gives box_N_money, _diamond, _e_medal and _item_list.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class HandbookPaths
    {
        static readonly string[] s_rewards = { "money", "diamond", "e_medal" };

        public static void Register(Server server)
        {
            server.Add("hand_book/exchange", Exchange);
        }

        // {hand_book_id, box_type} → {rewards: {money, diamond, e_medal, item_list}}, the ones the box gives
        static JsonObject Exchange(Call call)
        {
            Actor me = call.Account.Actor;
            string id = call.GetString("hand_book_id");
            string box = "box_" + call.GetString("box_type") + "_";
            JsonObject row = GameConfig.Row("hand_book", id);
            if (row == null || row[box + "need_kinds"] == null) return call.Fail("s_error_hand_book_not_found");
            int need = GameConfig.Int(row[box + "need_kinds"]);
            List<string> held = GameConfig.Table("item").Select(kv => kv.Value.AsObject())
                .Where(item => GameConfig.Int(item["type"]) == 6 && item["hand_book_id"]?.ToString() == id && ItemPaths.Count(me, item["id"].ToString()) > 0)
                .OrderBy(item => GameConfig.Int(item["limit_level"])).Select(item => item["id"].ToString()).ToList();
            if (held.Count < need) return call.Fail("s_not_enough_items");

            JsonObject cs = new JsonObject();
            foreach (string finding in held.Take(need)) ItemPaths.Take(me, finding, 1, cs);
            JsonObject rewards = new JsonObject();
            foreach (string key in s_rewards)
            {
                if (GameConfig.Int(row[box + key]) != 0) rewards[key] = GameConfig.Int(row[box + key]);
            }
            if (row[box + "item_list"] is JsonArray items && items.Count > 0) rewards["item_list"] = items.DeepClone();
            Rewards.Give(me, rewards, cs);
            return new JsonObject { ["rewards"] = rewards, ["change_set"] = cs };
        }
    }
}
