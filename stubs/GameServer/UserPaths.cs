// Stand-in of the game server (not the real server): the userMgr paths (sign-in to the world, random name, new role).
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class UserPaths
    {
        static readonly string[] s_names = { "林远", "苏青", "韩烈", "陆云", "沈星", "顾峰", "叶川", "秦岳", "白霜", "江离", "楚河", "萧然" };
        static readonly Random s_random = new Random();

        public static void Register(Server server)
        {
            server.Add("userMgr/enterWorld", EnterWorld, false);
            server.Add("userMgr/getRandomActorName", GetRandomActorName);
            server.Add("userMgr/newRole", NewRole);
        }

        // {userID, login_platform_id} → the actor's properties (none before newRole) + session_id, uid, node_id
        static JsonObject EnterWorld(Call call)
        {
            Account account = call.Store.Login(call.GetString("login_platform_id"), call.GetString("userID"));
            if (account.Actor != null) account.Actor.Pending.Clear(); // the whole actor goes with this answer
            JsonObject body = account.Actor != null ? (JsonObject)account.Actor.Props.DeepClone() : new JsonObject();
            body["session_id"] = account.SessionId;
            body["uid"] = account.Actor != null ? account.Actor.Uid : "";
            body["node_id"] = Server.NodeId;
            return body;
        }

        // {locale} → {name}: a name of the list that no actor has, else one with a number added
        static JsonObject GetRandomActorName(Call call)
        {
            int start = s_random.Next(s_names.Length);
            string name = null;
            for (int i = 0; i < s_names.Length && name == null; ++i)
            {
                string n = s_names[(start + i) % s_names.Length];
                if (call.Store.ActorByName(n) == null) name = n;
            }
            if (name == null) name = s_names[start] + s_random.Next(100, 1000);
            return new JsonObject { ["name"] = name };
        }

        // {name, mainland_id, nation_id} → the new actor's properties
        static JsonObject NewRole(Call call)
        {
            string name = call.GetString("name").Trim();
            if (call.Account.Actor != null) return call.Fail("s_error_actor_exists");
            if (name == "") return call.Fail("s_actor_name_can_not_empty");
            if (call.Store.ActorByName(name) != null) return call.Fail("s_error_actor_name_taken");
            Actor actor = call.Store.NewActor(call.Account, name, call.GetString("mainland_id"), call.GetString("nation_id"));
            return (JsonObject)actor.Props.DeepClone();
        }
    }
}
