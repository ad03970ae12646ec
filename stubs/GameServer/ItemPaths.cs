// Stand-in of the game server (not the real server): the item paths. An actor's items.<key> {id, count} are stacks of
// the config item <id>; an id's count is the sum of its stacks. Selling gives the item's sale_get_* for each one sold;
// crafting takes the item's need_money and need_item [id, count, ...], and crafts a material that is short from its own
// need_item at no cost, as the client's check (ItemController.OnCompound, IsCanCompound) counts it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class ItemPaths
    {
        static readonly string[] s_saleGets = { "money", "diamond", "stamina", "energy" };

        public static void Register(Server server)
        {
            server.Add("item/saleItem", SaleItem);
            server.Add("item/compound", Compound);
        }

        // {item_id, count} → the items taken, their price given
        static JsonObject SaleItem(Call call)
        {
            Actor me = call.Account.Actor;
            string id = call.GetString("item_id");
            int count = GameConfig.Int(call.Req["count"]);
            JsonObject row = GameConfig.Row("item", id);
            if (row == null || row["can_sale"]?.ToString() != "true") return call.Fail("s_error_item_can_not_sale");
            if (count <= 0 || Count(me, id) < count) return call.Fail("s_not_enough_items");
            JsonObject cs = new JsonObject();
            Take(me, id, count, cs);
            foreach (string key in s_saleGets)
            {
                int n = GameConfig.Int(row["sale_get_" + key]) * count;
                if (n != 0) Rewards.Add(me, key, n, cs);
            }
            if (row["sale_get_item"] is JsonArray item && item.Count == 2) Rewards.AddItem(me, item[0].ToString(), GameConfig.Int(item[1]) * count, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // {item_id} → one item made from its materials; nothing changes when one is short
        static JsonObject Compound(Call call)
        {
            Actor me = call.Account.Actor;
            string id = call.GetString("item_id");
            JsonObject props = (JsonObject)me.Props.DeepClone(), pending = (JsonObject)me.Pending.DeepClone();
            JsonObject cs = new JsonObject();
            string error = Rewards.Pay(me, "money", GameConfig.Int(GameConfig.Row("item", id)?["need_money"]), cs) ? TakeMaterials(me, id, cs) : "s_not_enough_money";
            if (error != null)
            {
                me.Props = props;
                me.Pending = pending;
                return call.Fail(error);
            }
            Rewards.AddItem(me, id, 1, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // takes what one item of id is made of, crafting each unit of a material that is short; the error code of
        // what is missing, or null
        static string TakeMaterials(Actor me, string id, JsonObject cs)
        {
            JsonArray need = GameConfig.Row("item", id)?["need_item"] as JsonArray;
            if (need == null || need.Count < 2) return "s_not_enough_items";
            for (int i = 0; i + 1 < need.Count; i += 2)
            {
                string material = need[i].ToString();
                int needCount = GameConfig.Int(need[i + 1]);
                int held = Math.Min(Count(me, material), needCount);
                Take(me, material, held, cs);
                for (int n = held; n < needCount; ++n)
                {
                    string error = TakeMaterials(me, material, cs);
                    if (error != null) return error;
                }
            }
            return null;
        }

        // the number of the item id the actor holds, over all its stacks
        public static int Count(Actor actor, string id)
        {
            return Stacks(actor, id).Sum(key => Rewards.Int(actor, "items." + key + ".count"));
        }

        // takes count of the item id from its stacks, first to last; a stack taken whole is removed
        public static void Take(Actor actor, string id, int count, JsonObject changeSet)
        {
            foreach (string key in Stacks(actor, id))
            {
                if (count <= 0) return;
                int held = Rewards.Int(actor, "items." + key + ".count");
                if (held <= count) actor.Set("items." + key, null, changeSet);
                else actor.Set("items." + key + ".count", held - count, changeSet);
                count -= held;
            }
        }

        static List<string> Stacks(Actor actor, string id)
        {
            JsonObject items = actor.Props["items"] as JsonObject ?? new JsonObject();
            return items.Where(kv => kv.Value?["id"]?.ToString() == id).Select(kv => kv.Key).ToList();
        }
    }
}
