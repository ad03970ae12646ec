// Stand-in of the game server (not the real server): the pay path. An order is credited once the billing service has
// reported it paid (Store.PaidOrders): the diamonds of its config recharge row, the gift diamonds on the first buy of
// that row, the recharge total with the VIP level it reaches (config vip), and a gift plan's days.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class PayPaths
    {
        public static void Register(Server server)
        {
            server.Add("pay/queryOrderResult", QueryOrderResult);
        }

        // {c_order_id, ...} → {} once credited
        static JsonObject QueryOrderResult(Call call)
        {
            Actor me = call.Account.Actor;
            string order = call.GetString("c_order_id");
            if (!call.Store.PaidOrders.TryGetValue(order, out string id)) return call.Fail("s_error_order_not_paid");
            JsonObject sku = GameConfig.Row("recharge", id);
            if (sku == null) return call.Fail("s_error_order_not_paid");
            call.Store.PaidOrders.Remove(order);
            JsonObject cs = new JsonObject();
            int diamond = GameConfig.Int(sku["diamond"]);
            int times = Rewards.Int(me, "pay.history." + id + ".times");
            Rewards.Add(me, "diamond", diamond + (times == 0 ? GameConfig.Int(sku["gift_diamond"]) : 0), cs);
            me.Set("pay.history." + id + ".times", times + 1, cs);
            Rewards.Add(me, "recharge_diamond", diamond, cs);
            int vip = 0;
            foreach (KeyValuePair<string, JsonNode> kv in GameConfig.Table("vip"))
                if (Rewards.Int(me, "recharge_diamond") >= GameConfig.Int(kv.Value["diamond"])) vip = System.Math.Max(vip, GameConfig.Int(kv.Value["id"]));
            if (vip != Rewards.Int(me, "vip_level")) me.Set("vip_level", vip, cs);
            JsonObject plan = GameConfig.Row("gift_plan", (string)sku["gift_plan"] ?? "");
            if (plan != null) me.Set("gift_plan." + sku["gift_plan"] + ".days", GameConfig.Int(plan["days"]), cs);
            return new JsonObject { ["change_set"] = cs };
        }
    }
}
