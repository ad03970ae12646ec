// Stand-in of the game server (not the real server): the periodic sync paths and the server time.
using System;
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

        // {} → {server_time}
        static JsonObject PropertyCdSync(Call call)
        {
            return new JsonObject { ["server_time"] = Server.Time(DateTime.Now) };
        }
    }
}
