// Stand-in of the game server (not the real server): the newbie guide's path. An actor's guide.<type id> is true once
// the guide of that newbie_guide_type row has run to its end.
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class GuidePaths
    {
        public static void Register(Server server)
        {
            server.Add("guide/setFinishFlag", SetFinishFlag);
        }

        // {type_id} → guide.<type_id> = true
        static JsonObject SetFinishFlag(Call call)
        {
            string typeID = call.GetString("type_id");
            if (GameConfig.Row("newbie_guide_type", typeID) == null) return call.Fail("s_error_guide_not_found");
            JsonObject cs = new JsonObject();
            call.Account.Actor.Set("guide." + typeID, true, cs);
            return new JsonObject { ["change_set"] = cs };
        }
    }
}
