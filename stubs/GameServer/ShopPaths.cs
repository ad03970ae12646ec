// Stand-in of the game server (not the real server): the shop paths. A mall (config mall) lists shops (config shop);
// an actor's shop.<id> holds its stock, items.<n> {id, count, currency, total_price, sold} from the shop's goods, the
// times it was restocked and when it was stocked; a shop is stocked again refresh_interval seconds later.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class ShopPaths
    {
        public static void Register(Server server)
        {
            server.Add("shop/openShop", OpenShop);
            server.Add("shop/buyItem", BuyItem);
            server.Add("shop/restock", Restock);
        }

        // {mall} → the mall's open shops stocked (shop.<id> in change_set)
        static JsonObject OpenShop(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject mall = GameConfig.Row("mall", call.GetString("mall"));
            if (mall == null) return call.Fail("s_error_mall_not_found");
            JsonObject cs = new JsonObject();
            foreach (JsonNode id in mall["shop_list"] as JsonArray ?? new JsonArray())
            {
                JsonObject shop = GameConfig.Row("shop", id.ToString());
                if (shop != null && IsOpen(me, shop) && !(me.Props["shop"]?[id.ToString()] is JsonObject)) Stock(me, id.ToString(), 0, cs);
            }
            return new JsonObject { ["change_set"] = cs };
        }

        // {mall, shop_id, item_id} → {result}: the first unsold item of that id is paid for and given
        static JsonObject BuyItem(Call call)
        {
            Actor me = call.Account.Actor;
            string shopId = call.GetString("shop_id");
            JsonObject items = me.Props["shop"]?[shopId]?["items"] as JsonObject;
            if (items == null) return call.Fail("s_error_shop_not_open");
            foreach (KeyValuePair<string, JsonNode> kv in items)
            {
                JsonObject item = kv.Value.AsObject();
                if ((string)item["id"] != call.GetString("item_id") || (bool)item["sold"]) continue;
                JsonObject cs = new JsonObject();
                string currency = (string)item["currency"];
                if (!Rewards.Pay(me, currency, GameConfig.Int(item["total_price"]), cs)) return call.Fail(Rewards.NotEnough(currency));
                me.Set("shop." + shopId + ".items." + kv.Key + ".sold", true, cs);
                Rewards.AddItem(me, (string)item["id"], GameConfig.Int(item["count"]), cs);
                TaskPaths.Progress(me, "shop_buy", cs);
                return new JsonObject { ["result"] = true, ["change_set"] = cs };
            }
            return call.Fail("s_error_item_sold_out");
        }

        // {shop_id} → the shop stocked again for refresh_cost[restock_times] (the last cost once past the list)
        static JsonObject Restock(Call call)
        {
            Actor me = call.Account.Actor;
            string shopId = call.GetString("shop_id");
            JsonObject shop = GameConfig.Row("shop", shopId);
            if (shop == null || !(me.Props["shop"]?[shopId] is JsonObject)) return call.Fail("s_error_shop_not_open");
            JsonArray costs = shop["refresh_cost"] as JsonArray ?? new JsonArray { 0 };
            int times = Rewards.Int(me, "shop." + shopId + ".restock_times");
            string currency = (string)shop["refresh_currency"];
            JsonObject cs = new JsonObject();
            if (!Rewards.Pay(me, currency, GameConfig.Int(costs[Math.Min(costs.Count - 1, times)]), cs)) return call.Fail(Rewards.NotEnough(currency));
            Stock(me, shopId, times + 1, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // the actor's shops whose refresh_interval has passed, stocked again (for the slow sync); their ids
        public static JsonArray Refresh(Actor actor, JsonObject changeSet)
        {
            JsonArray refreshed = new JsonArray();
            if (!(actor.Props["shop"] is JsonObject shops)) return refreshed;
            foreach (string id in shops.Select(kv => kv.Key).ToList())
            {
                int interval = GameConfig.Int(GameConfig.Row("shop", id)?["refresh_interval"]);
                DateTime stocked = DateTime.ParseExact((string)shops[id]["refresh_time"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                if (interval <= 0 || DateTime.Now < stocked.AddSeconds(interval)) continue;
                Stock(actor, id, Rewards.Int(actor, "shop." + id + ".restock_times"), changeSet);
                refreshed.Add(id);
            }
            return refreshed;
        }

        // the shop's goods, none sold
        static void Stock(Actor actor, string shopId, int restockTimes, JsonObject changeSet)
        {
            JsonObject items = new JsonObject();
            JsonArray goods = GameConfig.Row("shop", shopId)["goods"] as JsonArray ?? new JsonArray();
            for (int i = 0; i < goods.Count; ++i)
            {
                JsonObject item = goods[i].DeepClone().AsObject();
                item["sold"] = false;
                items[(i + 1).ToString()] = item;
            }
            actor.Set("shop." + shopId, new JsonObject { ["items"] = items, ["restock_times"] = restockTimes, ["refresh_time"] = Server.Time(DateTime.Now) }, changeSet);
        }

        // the client's rule (UIShop.IsOpen): the level or the VIP level reaches the shop's
        static bool IsOpen(Actor actor, JsonObject shop)
        {
            return Rewards.Int(actor, "level") >= GameConfig.Int(shop["open_level"]) || Rewards.Int(actor, "vip_level") >= GameConfig.Int(shop["vip_open_level"]);
        }
    }
}
