// Stand-in of the game server (not the real server): the periodic sync paths and the server time.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class SyncPaths
    {
        public static void Register(Server server)
        {
            server.Add("sync/quickSync", QuickSync);
            server.Add("sync/slowSync", SlowSync);
            server.Add("sync/syncActorData", SyncActorData);
            server.Add("property_cd/sync", PropertyCdSync);
        }

        // {first} → {sync: {chat: {world, nation, private}}}: the chat messages pending, and in change_set the changes
        // other actors made to this one since and the cave levels its level opened
        static JsonObject QuickSync(Call call)
        {
            Actor me = call.Account.Actor;
            if (me == null) return new JsonObject { ["sync"] = new JsonObject() };
            JsonObject chat = ChatPaths.Sync(call.Store, me, call.GetString("first") == "true");
            JsonObject changeSet = me.Pending;
            me.Pending = new JsonObject();
            CavePaths.Activate(me, changeSet);
            return new JsonObject { ["sync"] = new JsonObject { ["chat"] = chat }, ["change_set"] = changeSet };
        }

        // {first} → {sync: {shop: {refreshed_shop_list}}}: the shops stocked again since, their stock in change_set
        static JsonObject SlowSync(Call call)
        {
            JsonObject cs = new JsonObject();
            JsonArray refreshed = call.Account.Actor != null ? ShopPaths.Refresh(call.Account.Actor, cs) : new JsonArray();
            return new JsonObject { ["sync"] = new JsonObject { ["shop"] = new JsonObject { ["refreshed_shop_list"] = refreshed } }, ["change_set"] = cs };
        }

        // {} → {actor_data, server_time}
        static JsonObject SyncActorData(Call call)
        {
            JsonObject actorData = call.Account.Actor != null ? (JsonObject)call.Account.Actor.Props.DeepClone() : new JsonObject();
            return new JsonObject { ["actor_data"] = actorData, ["server_time"] = Server.Time(DateTime.Now) };
        }

        // {} → {server_time}, and in change_set what the property cds restored
        static JsonObject PropertyCdSync(Call call)
        {
            JsonObject cs = new JsonObject();
            if (call.Account.Actor != null) RestoreProperties(call.Account.Actor, cs);
            return new JsonObject { ["server_time"] = Server.Time(DateTime.Now), ["change_set"] = cs };
        }

        // property_cd.<name> {property, max_value, cd, restore_time, full_state}: a property that fell below max_value
        // starts its cd, and each cd passed since restore_time adds one to it, until max_value
        static void RestoreProperties(Actor actor, JsonObject changeSet)
        {
            if (!(actor.Props["property_cd"] is JsonObject cds)) return;
            DateTime now = DateTime.Now;
            foreach (string name in cds.Select(kv => kv.Key).ToList())
            {
                JsonObject cd = cds[name].AsObject();
                string path = "property_cd." + name, property = (string)cd["property"];
                int max = GameConfig.Int(cd["max_value"]), seconds = GameConfig.Int(cd["cd"]), value = actor.GetInt(property);
                bool full = cd["full_state"]?.GetValue<bool>() == true;
                if (value >= max)
                {
                    if (!full) actor.Set(path + ".full_state", true, changeSet);
                    continue;
                }
                if (seconds <= 0) continue;
                if (full)
                {
                    actor.Set(path + ".full_state", false, changeSet);
                    actor.Set(path + ".restore_time", Server.Time(now), changeSet);
                    continue;
                }
                DateTime restored = DateTime.ParseExact((string)cd["restore_time"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                int n = (int)((now - restored).TotalSeconds / seconds);
                if (n <= 0) continue;
                actor.Set(property, Math.Min(max, value + n), changeSet);
                if (value + n >= max) actor.Set(path + ".full_state", true, changeSet);
                else actor.Set(path + ".restore_time", Server.Time(restored.AddSeconds(n * seconds)), changeSet);
            }
        }
    }
}
