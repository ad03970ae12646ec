// Stand-in of the game server (not the real server): buying money, stamina and energy with diamonds, as many times a
// day as the actor's VIP level (config vip buy_*_times) allows. The price and the stamina and energy amounts are the
// config buy_resource row of the times bought (the last row once past them); money comes from the formula
// buy_money_factor_1 * (1 + level / buy_money_factor_2) * (1 + times / buy_money_factor_3). The nation adds its
// nation_grow share (the nations are at level 1, as globalData/startUp gives them).
using System;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class VipPaths
    {
        public static void Register(Server server)
        {
            server.Add("vip/buyMoney", call => Buy(call, "money", (me, times, row) => MoneyCount(me, times)));
            server.Add("vip/buyStamina", call => Buy(call, "stamina", (me, times, row) => GameConfig.Int(row["buy_stamina_count"])));
            server.Add("vip/buyEnergy", call => Buy(call, "energy", (me, times, row) => GameConfig.Int(row["buy_energy_count"])));
        }

        // {} → the resource for the diamonds of buy_resource's buy_<resource>, vip.buy_<resource>_times one more
        static JsonObject Buy(Call call, string resource, Func<Actor, int, JsonObject, int> count)
        {
            Actor me = call.Account.Actor;
            string timesPath = "vip.buy_" + resource + "_times";
            int times = Rewards.Int(me, timesPath);
            JsonObject vip = GameConfig.Row("vip", Rewards.Int(me, "vip_level").ToString());
            if (vip == null || times >= GameConfig.Int(vip["buy_" + resource + "_times"])) return call.Fail("s_buy_times_used_up");
            JsonObject row = BuyResource(times);
            JsonObject cs = new JsonObject();
            if (!Rewards.Pay(me, "diamond", GameConfig.Int(row["buy_" + resource]), cs)) return call.Fail(Rewards.NotEnough("diamond"));
            int n = count(me, times, row);
            Rewards.Add(me, resource, n + Convert.ToInt32(NationAdd(resource) * n), cs);
            me.Set(timesPath, times + 1, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        static JsonObject BuyResource(int times)
        {
            JsonObject row = null;
            for (; row == null && times >= 0; --times) row = GameConfig.Row("buy_resource", times.ToString());
            return row ?? new JsonObject();
        }

        static int MoneyCount(Actor me, int times)
        {
            JsonObject formula = GameConfig.Table("formula");
            float convert = Float(formula["buy_money_factor_1"]) * (1 + Rewards.Int(me, "level") / Float(formula["buy_money_factor_2"])) *
                            (1 + times / Float(formula["buy_money_factor_3"]));
            return Convert.ToInt32(convert);
        }

        static float NationAdd(string resource)
        {
            return Float(GameConfig.Row("nation_grow", "1")?[resource]);
        }

        static float Float(JsonNode node)
        {
            return node != null && float.TryParse(node.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0;
        }
    }
}
