// Stand-in of the game server (not the real server): the activity paths. Redeem codes are the short list below, each
// good once for an actor (kept in its redeem_codes.<code>); any other code is refused.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class ActivityPaths
    {
        static readonly Dictionary<string, string> s_codes = new Dictionary<string, string>
        {
            ["WELCOME"] = "{\"diamond\": 100, \"money\": 1000}",
            ["POTIONS"] = "{\"money\": 200, \"item_list\": [\"stamina_potion\", 2]}",
        };

        public static void Register(Server server)
        {
            server.Add("activity/redeem", Redeem);
        }

        // {code} → {rewards}
        static JsonObject Redeem(Call call)
        {
            Actor me = call.Account.Actor;
            string code = call.GetString("code").Trim().ToUpperInvariant();
            if (!s_codes.TryGetValue(code, out string rewards)) return call.Fail("s_error_redeem_code_invalid");
            if (me.Props["redeem_codes"]?[code] != null) return call.Fail("s_error_redeem_code_used");
            JsonObject row = JsonNode.Parse(rewards).AsObject(), cs = new JsonObject();
            Rewards.Give(me, row, cs);
            me.Set("redeem_codes." + code, Server.Time(DateTime.Now), cs);
            return new JsonObject { ["rewards"] = row, ["change_set"] = cs };
        }
    }
}
